// Marks the properties of a result point that
// AVFUtil shows through Revit's Analysis Visualization Framework, in 3D views and in plan views.
using System;

namespace ThresholdResults
{
    /// <summary>
    /// Only properties can carry this attribute. Both flags default to false unless set where it is
    /// applied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayAVFAttribute : Attribute
    {
        /// <summary>The value is shown in 3D views.</summary>
        public bool Display3d { get; set; }

        /// <summary>The value is shown in plan views.</summary>
        public bool DisplayPlanA { get; set; }
    }
}
