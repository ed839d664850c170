namespace ThresholdResults;

/// <summary>
/// Encapsulates the basic types of analysis possible
/// </summary>
public enum AnalysisType {
    /// <summary>
    /// None is -1, so a default or zeroed AnalysisType reads as Custom (0), not None.
    /// </summary>
    None = -1,
    Custom = 0,
    DaylightFactor = 1,
    LEED2009 = 2,
    LEEDv40 = 3,
    SolarAccess = 4,
    sDA = 5,
    sDAinsight = 6,

    // Names used for these types elsewhere (LightThresholds and older storage): aliases.
    NoAnalysis = None,
    IncompleteCalc = None,
    Daylighting = Custom,
    DAYLIGHT = Custom,
    PointInTimeLighting = Custom,
    Daylight = Custom,
    IlluminanceStatic = Custom,
    Daylight_Factor = DaylightFactor,
    Point = DaylightFactor,
    IlluminanceDaylightFactor = DaylightFactor,
    Leed3 = LEED2009,
    IlluminanceIESSky = LEED2009,
    LEED4 = LEEDv40,
    Leed4 = LEEDv40,
    Contour = LEEDv40,
    IlluminanceDFFuture = LEEDv40,
    Leed4Cba = SolarAccess,
    SdaAse = sDA,
    ASE = sDA,
    SDA300_50 = sDA,
    DirectIlluminance = sDA,
    SDA = sDAinsight,
    SDA200_50_sDA300_05 = sDAinsight,
    DirectSunlight = sDAinsight,
    Daylight2 = sDAinsight,

    // Names that are not analysis types of a run (only compared or passed for sky generation).
    SPRING_SOLSTICE = 8,
    SUMMER_SOLSTICE = 9,
    SIMULATION = 10,
}
