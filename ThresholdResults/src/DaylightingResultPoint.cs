// The result of one analysis point of an
// illuminance analysis (Custom, DaylightFactor, LEED2009, LEEDv40): its location and the illuminance at the
// two analysis times (first and second environment).
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    /// <summary>
    /// Values are kept exactly as passed; no unit conversion happens here.
    /// </summary>
    public class DaylightingResultPoint : ResultPointBase
    {
        private double illuminance1;
        private double illuminance2;

        /// <summary>
        /// illuminanceTime1 belongs to the first environment and illuminanceTime2 to the second,
        /// matching planes 0 and 1 read by GetDaylightingResultsAMPMForLevel.
        /// </summary>
        public DaylightingResultPoint(XYZ point, double illuminanceTime1, double illuminanceTime2)
            : base(point)
        {
            illuminance1 = illuminanceTime1;
            illuminance2 = illuminanceTime2;
        }

        /// <summary>
        /// Illuminance at the first analysis time (lux, or % for a daylight factor)
        /// </summary>
        [DisplayAVF(Display3d = true, DisplayPlanA = true)]
        public double Illuminance1
        {
            get { return illuminance1; }
        }

        /// <summary>
        /// Illuminance at the second analysis time (lux, or % for a daylight factor)
        /// </summary>
        [DisplayAVF(Display3d = true, DisplayPlanA = true)]
        public double Illuminance2
        {
            get { return illuminance2; }
        }
    }
}
