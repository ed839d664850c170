namespace ThresholdResults;

//We need to match BOTH the number used to generate the text for the column, AND the index
//of the column in the spreadsheet (via headerOrdinal)
//The names are those the schedule code uses; the number of names is the number of columns (Enum.GetNames).
public enum FloorScheduleFields {
    /// <summary>
    /// Values run from 0 to 18 with no gaps, so each value doubles as a column index. Inserting a
    /// name shifts every later column.
    /// </summary>
    levelName = 0,
    floorAreaIncluded = 1,
    totalFloorArea = 2,
    percentWithinAM = 3,
    areaWithIn = 4,
    percentAboveAM = 5,
    areaAbove = 6,
    percentBelowAM = 7,
    areaBelow = 8,
    percentWithinPM = 9,
    areaNamePM = 10,
    percentAbovePM = 11,
    areaAbovePM = 12,
    percentBelowPM = 13,
    areaBelowPM = 14,
    percentWithinBoth = 15,
    areaWithInBoth = 16,
    averageIllumAM = 17,
    averageIllumPM = 18,
}
