// Stand-in for the cloud-credit meter's library (CCManager): the analysis qualities that grid density
// and price depend on. The real library cannot be had; the values are the ones the add-in's code uses.
namespace CCManager
{
    /// <summary>
    /// Quality of an analysis. Several generations of the add-in name one quality differently, so some
    /// names are aliases (Low = LOW = low, High = LEEDOption1 = high, SDA = sDA, SDA_Insight = sDAinsight).
    /// The add-in stores a run's quality as <c>quality.ToString()</c> and reads it back by comparing with
    /// "low", "high", "SolarAccess", "sDA" and "sDAinsight" (LARDataAccess/ExtensibleStorageUtil
    /// GetQualityFromString). The members are declared in value order with those names where
    /// Enum.ToString's search over the sorted names finds them, so ToString gives back the stored names.
    /// Keep that order when adding a member.
    /// </summary>
    public enum AnalysisQuality
    {
        LOW = 0,
        low = 0,
        Low = 0,
        high = 1,
        High = 1,
        LEEDOption1 = 1,
        Medium = 2,
        SolarAccess = 3,
        sDA = 4,
        SDA = 4,
        sDAinsight = 5,
        SDA_Insight = 5,
        SDA_HighRes = 6,
        SDA_Insight_HighRes = 7,
        FREE = 8,
        FULL = 9,
        HALF = 10,
        QUARTER = 11
    }
}
