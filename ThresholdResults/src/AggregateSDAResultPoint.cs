/*
 * Holds daylight results for one point: the hours simulated and the hours over the SDA and ASE
 * limits, which become percentages and pass/fail flags. Thresholds start with defaults and can be
 * replaced through InitSettings from an SDAResultSettings, which logs each value when it is built.
 * The SDA check compares a percentage of simulated hours directly. The ASE checks rescale both the
 * hour limit and the result to FullAnnualHours. PassesBoth is stored rather than derived, so the
 * caller must set it.
 */
using System;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    public class AggregateSDAResultPoint : ResultPointBase
    {
        // result
        private int hoursSimulated;
        private int hoursAboveASEThreshold;
        private int hoursAboveSDAThreshold;

        // settings, with defaults
        private int sdaPctHrsThresh = 50;
        private int aseNumHrsThresh = 250;
        private int fullAnnualHours = 3650;

        public AggregateSDAResultPoint(XYZ point) : base(point) { }

        /// <summary>
        /// Copies three of the settings; AseAraPctThresh is not kept on the point.
        /// </summary>
        public void InitSettings(SDAResultSettings settings)
        {
            sdaPctHrsThresh = settings.SdaPctHrsThresh;
            aseNumHrsThresh = settings.AseNumHrsThresh;
            fullAnnualHours = settings.FullAnnualHours;
        }

        public int SdaPctHrsThresh
        {
            get { return sdaPctHrsThresh; }
            set { sdaPctHrsThresh = value; }
        }

        public int AseNumHrsThresh
        {
            get { return aseNumHrsThresh; }
            set { aseNumHrsThresh = value; }
        }

        public int FullAnnualHours
        {
            get { return fullAnnualHours; }
            set { fullAnnualHours = value; }
        }

        public int HoursSimulated
        {
            get { return hoursSimulated; }
            set { hoursSimulated = value; }
        }

        public int HoursAboveASEThreshold
        {
            get { return hoursAboveASEThreshold; }
            set { hoursAboveASEThreshold = value; }
        }

        public int HoursAboveSDAThreshold
        {
            get { return hoursAboveSDAThreshold; }
            set { hoursAboveSDAThreshold = value; }
        }

        [DisplayAVF(Display3d = true)]
        public double PassingSDApct
        {
            // Divides as doubles and scales to a percentage. For example, 600 of 1000 hours gives
            // 60.
            get { return (double)hoursAboveSDAThreshold / (double)hoursSimulated * 100; }
        }

        [DisplayAVF(Display3d = true)]
        public double FailingASEpct
        {
            get { return (double)hoursAboveASEThreshold / (double)hoursSimulated * 100; }
        }

        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesSDA
        {
            // The comparison is inclusive, so a percentage exactly at the threshold passes.
            get { return PassingSDApct >= SdaPctHrsThresh; }
        }

        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesASE
        {
            // Turns the hour limit into a percentage of the year, e.g. 250 of 3650 is about 6.85,
            // and the failing percentage must be strictly lower.
            get { return FailingASEpct < ((double)AseNumHrsThresh / (double)FullAnnualHours * 100); }
        }

        public int FailsASEhours
        {
            // Scales the failing share to FullAnnualHours. For example, 20 of 1000 simulated hours
            // is 2 percent, which is 73 of 3650. Convert.ToInt16 rounds to the nearest value and
            // throws OverflowException above 32767.
            get { return Convert.ToInt16((FailingASEpct / 100) * FullAnnualHours); }
        }

        private bool passesBoth;

        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesBoth 
        { 
            get { return passesBoth; } 
            set { passesBoth = value; }
        }
    }

    public class SDAResultSettings
    {
        // settings
        public int SdaPctHrsThresh;
        public int AseNumHrsThresh;
        public int AseAraPctThresh;
        public int FullAnnualHours;

        /// <summary>
        /// fullHours defaults to 3650, the same default the point uses for FullAnnualHours.
        /// </summary>
        public SDAResultSettings(int sdaPctHrs, int aseNumHrs, int aseAraPct, int fullHours = 3650)
        {
            SdaPctHrsThresh = sdaPctHrs;
            AseNumHrsThresh = aseNumHrs;
            AseAraPctThresh = aseAraPct;
            FullAnnualHours = fullHours;

            RDALogger.LogMessage(RDALogger.MainLog, "- SdaPctHrsThresh: " + SdaPctHrsThresh, 2);
            RDALogger.LogMessage(RDALogger.MainLog, "- AseNumHrsThresh: " + AseNumHrsThresh, 2);
            RDALogger.LogMessage(RDALogger.MainLog, "- AseAraPctThresh: " + AseAraPctThresh, 2);
            RDALogger.LogMessage(RDALogger.MainLog, "- FullAnnualHours: " + FullAnnualHours, 2);
        }
    }
}
