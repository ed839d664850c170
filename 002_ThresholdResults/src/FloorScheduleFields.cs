namespace ThresholdResults;

//We need to match BOTH the number used to generate the text for the column, AND the index
//of the column in the spreadsheet (via headerOrdinal)
public enum FloorScheduleFields {
    name = 0,
    floorAreaIncluded = 1,
    totalFloorArea = 2,
    percentWithinAM = 3,
    areaWithinAM = 4,
    percentAboveAM = 5,
    areaAboveAM = 6,
    percentBelowAM = 7,
    areaBelowAM = 8,
    percentWithinPM = 9,
    areaWithinPM = 10,
    percentAbovePM = 11,
    areaAbovePM = 12,
    percentBelowPM = 13,
    areaBelowPM = 14,
    percentWithinBoth = 15,
    areaWithinBoth = 16,
    averageIllumAM = 17,
    averageIllumPM = 18,
}
