/*
 * Supplies fixed text through static read-only string properties, each returning a literal written
 * into its getter rather than looking anything up, so every call gives the same string regardless
 * of culture or state. The strings fall into groups: parameter-set keys whose values match their
 * property names, labels for area and percentage above, below and within a threshold at 9am, 3pm
 * or in total, per-room solar access and pass labels, sky model names, and a help context
 * identifier. There is no shared state and no required call order.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace ThresholdResults
{
    /// <summary>
    /// Holds no fields, so callers read text through the type name, e.g. ResourcesNL.PMAreaAbove
    /// gives "3pm Area above threshold".
    /// </summary>
    public class ResourcesNL
    {
        /// <summary>
        /// Returns a key equal to the property name, as LEEDParams, LEEDFloorParams and
        /// LEEDResultsParams do below, so the value stays fixed even if a property is renamed.
        /// </summary>
        public static string AggregateResultsParams
        {
            get
            {
                return "AggregateResultsParams";
            }
        }

        /// <summary>
        /// The AM labels start with 9am and the PM group further down starts with 3pm. The Either
        /// and Both labels use Total instead.
        /// </summary>
        public static string AMAreaAbove
        {
            get
            {
                return "9am Area above threshold";
            }
        }

        public static string AMAreaBelow
        {
            get
            {
                return "9am Area below threshold";
            }
        }

        public static string AMAreaWithin
        {
            get
            {
                return "9am Area within threshold";
            }
        }

        /// <summary>
        /// AMAverage returns Average2 while PMAverage returns Average1, so code matching on these
        /// values must keep that pairing and not infer the number from AM/PM order.
        /// </summary>
        public static string AMAverage
        {
            get
            {
                return "Average2";
            }
        }

        public static string AMPercentAbove
        {
            get
            {
                return "9am % above threshold";
            }
        }

        public static string AMPercentBelow
        {
            get
            {
                return "9am % below threshold";
            }
        }

        public static string AMPercentWithin
        {
            get
            {
                return "9am % within threshold";
            }
        }

        public static string ASEFail
        {
            get
            {
                return "ASE Fails";
            }
        }

        public static string AutomatedShadesText
        {
            get
            {
                return "Automated Shades";
            }
        }

        /// <summary>
        /// The prefix picks which total a label names: Within uses Both, while Above and Below use
        /// Either, though all four texts read Total.
        /// </summary>
        public static string BothAreaWithin
        {
            get
            {
                return "Total Area within threshold";
            }
        }

        /// <summary>
        /// BothPass, ASEFail and SDAPass are short labels. The Room-prefixed properties below give
        /// longer per-room wording on sDA and ASE.
        /// </summary>
        public static string BothPass
        {
            get
            {
                return "Both SDA and ASE pass";
            }
        }

        public static string BothPercentWithin
        {
            get
            {
                return "Total % within threshold";
            }
        }

        public static string DaylightingText
        {
            get
            {
                return "Include In Daylighting";
            }
        }

        public static string EitherAreaAbove
        {
            get
            {
                return "Total Area above threshold";
            }
        }

        public static string EitherAreaBelow
        {
            get
            {
                return "Total Area below threshold";
            }
        }

        public static string EitherPercentAbove
        {
            get
            {
                return "Total % above threshold";
            }
        }

        public static string EitherPercentBelow
        {
            get
            {
                return "Total % below threshold";
            }
        }

        public static string FloorAreaIncluded
        {
            get
            {
                return "Floor Area Included in Daylighting";
            }
        }

        public static string FloorAreaTotal
        {
            get
            {
                return "Total Floor Area";
            }
        }

        public static string LEEDFloorParams
        {
            get
            {
                return "LEEDFloorParams";
            }
        }

        public static string LEEDParams
        {
            get
            {
                return "LEEDParams";
            }
        }

        public static string LEEDResultsParams
        {
            get
            {
                return "LEEDResultsParams";
            }
        }

        /// <summary>
        /// These three labels carry no 9am, 3pm or Total prefix, unlike the AM, PM and Either/Both
        /// variants, so they name a threshold split without a time of day.
        /// </summary>
        public static string PercentAboveThreshold
        {
            get
            {
                return "% above threshold";
            }
        }

        public static string PercentBelowThreshold
        {
            get
            {
                return "% below threshold";
            }
        }

        public static string PercentWithinThreshold
        {
            get
            {
                return "% within threshold";
            }
        }

        public static string PMAreaAbove
        {
            get
            {
                return "3pm Area above threshold";
            }
        }

        public static string PMAreaBelow
        {
            get
            {
                return "3pm Area below threshold";
            }
        }

        public static string PMAreaWithin
        {
            get
            {
                return "3pm Area within threshold";
            }
        }

        public static string PMAverage
        {
            get
            {
                return "Average1";
            }
        }

        public static string PMPercentAbove
        {
            get
            {
                return "3pm % above threshold";
            }
        }

        public static string PMPercentBelow
        {
            get
            {
                return "3pm % below threshold";
            }
        }

        public static string PMPercentWithin
        {
            get
            {
                return "3pm % within threshold";
            }
        }

        /// <summary>
        /// Each Room property with a Val twin returns the same text prefixed by Value of. For
        /// example, RoomHoursAboveSolarAccess gives Hours Passing Solar Access and
        /// RoomHoursValAboveSolarAccess gives Value of Hours Passing Solar Access.
        /// </summary>
        public static string RoomHoursAboveSolarAccess
        {
            get
            {
                return "Hours Passing Solar Access";
            }
        }

        public static string RoomHoursValAboveSolarAccess
        {
            get
            {
                return "Value of Hours Passing Solar Access";
            }
        }

        public static string RoomPassedSolarAccess
        {
            get
            {
                return "Passed Solar Access";
            }
        }

        public static string RoomPercentASEFail
        {
            get
            {
                return "% area above ASE max hours threshold";
            }
        }

        public static string RoomPercentBothPass
        {
            get
            {
                return "% area that pass both sDA and ASE thresholds";
            }
        }

        public static string RoomPercentSDAPass
        {
            get
            {
                return "% area above sDA min hours threshold";
            }
        }

        public static string RoomPercentValASEFail
        {
            get
            {
                return "Value of % area above ASE max hours threshold";
            }
        }

        public static string RoomPercentValBothPass
        {
            get
            {
                return "Value of % area that pass both sDA and ASE thresholds";
            }
        }

        public static string RoomPercentValSDAPass
        {
            get
            {
                return "Value of % area above sDA min hours threshold";
            }
        }

        public static string RoomPerimeterArea
        {
            get
            {
                return "Perimeter Room Area";
            }
        }

        /// <summary>
        /// The returned text ends with a space, so an exact comparison or dictionary key built from
        /// it must include that space. Trimming it would stop such a match.
        /// </summary>
        public static string SDAPass
        {
            get
            {
                return "sDA Passes ";
            }
        }

        /// <summary>
        /// The sky model values are bare identifiers without spaces, each equal to the property
        /// name minus the SkyModel prefix, e.g. SkyModelCIEClear returns CIEClear.
        /// </summary>
        public static string SkyModelCIEClear
        {
            get
            {
                return "CIEClear";
            }
        }

        public static string SkyModelCIEIntermediate
        {
            get
            {
                return "CIEIntermediate";
            }
        }

        public static string SkyModelCIEOvercast
        {
            get
            {
                return "CIEOvercast";
            }
        }

        public static string SkyModelCIEUniform
        {
            get
            {
                return "CIEUniform";
            }
        }

        public static string SkyModelDaylightFactor
        {
            get
            {
                return "DaylightFactor";
            }
        }

        public static string SkyModelDefault
        {
            get
            {
                return "Default";
            }
        }

        public static string SkyModelPerez
        {
            get
            {
                return "Perez";
            }
        }

        /// <summary>
        /// Returns an uppercase, underscore-separated identifier rather than readable text. Any
        /// change to its spelling changes the key every caller receives.
        /// </summary>
        public static string WhatAreSDAAndASEHelpContextId
        {
            get
            {
                return "HID_LIGHTING_WHAT_ARE_SDA_AND_ASE";
            }
        }

        /// <summary>
        /// The constructor does nothing and no property reads instance state, so an instance offers
        /// nothing beyond the static members.
        /// </summary>
        public ResourcesNL()
        {
        }
    }
}
