namespace ThresholdResults;

/// <summary>
/// Encapsulates the basic types of analysis possible
/// </summary>
public enum AnalysisType {
    None = -1,
    Custom = 0,
    DaylightFactor = 1,
    LEED2009 = 2,
    LEEDv40 = 3,
    SolarAccess = 4,
    sDA = 5,
    sDAinsight = 6,
}
