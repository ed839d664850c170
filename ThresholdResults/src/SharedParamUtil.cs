/*
 * Static helpers that read and write Revit parameters, looked up by the names held in ResourcesNL,
 * on rooms, floors and levels. They store analysis results in two forms: numeric integer or double
 * values, and text values such as formatted percentages and the Yes/No or point ratings from
 * ThresholdResultsResources. The Clear methods reset rooms to a "no result" state, with -1 for
 * numbers and empty strings for text, and the Get methods treat those values as missing. Every
 * write goes through Parameter.Set, so callers need an open Revit transaction, and a parameter the
 * element lacks is skipped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;

namespace ThresholdResults
{
    public class SharedParamUtil
    {
        /// <summary>
        /// A Yes/No parameter stores 1 for checked, so the room counts as included only when the
        /// parameter exists and reads exactly 1; a missing parameter gives false.
        /// </summary>
        public static bool IsRoomIncludedInDaylighting(Room room)
        {
            bool included = false;
            Parameter param = room.LookupParameter(ResourcesNL.DaylightingText);
            if (param != null && param.AsInteger() == 1)
                included = true;
            return included;
        }

        /// <summary>
        /// Returns whatever Parameter.Set reports, and false when the element has no parameter of
        /// that name.
        /// </summary>
        public static bool SetParameter(Element element, string paramName, double value)
        {
            bool result = false;
            Parameter param = element.LookupParameter(paramName);
            if (param != null)
                result = param.Set(value);
            return result;
        }

        /// <summary>
        /// The bool tells a missing parameter apart from a real zero, because value is 0.0 in both
        /// cases.
        /// </summary>
        public static bool GetParameter(Element element, string paramName, out double value)
        {
            bool result = false;
            value = 0.0;
            Parameter param = element.LookupParameter(paramName);
            if (param != null)
            {
                value = param.AsDouble();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Writes each percentage twice, as an integer parameter and as text formatted with "G" (42
        /// becomes "42"), then derives rating strings from the thresholds. It returns true whether
        /// or not any parameter was found.
        /// </summary>
        public static bool SetSDARoomResults(Room room, int percentSDApass, int percentASEfail, int percentBothpass, int sDATwoPoints, int sDAThreePoints, int aSENo)
        {
            bool result = true;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.RoomPercentValBothPass);
            if (param != null)
                param.Set(percentBothpass);

            param = room.LookupParameter(ResourcesNL.RoomPercentBothPass);
            if (param != null)
                param.Set(percentBothpass.ToString("G"));

            param = room.LookupParameter(ResourcesNL.RoomPercentValSDAPass);
            if (param != null)
                param.Set(percentSDApass);

            param = room.LookupParameter(ResourcesNL.RoomPercentSDAPass);
            if (param != null)
                param.Set(percentSDApass.ToString("G"));

            param = room.LookupParameter(ResourcesNL.RoomPercentValASEFail);
            if (param != null)
                param.Set(percentASEfail);

            param = room.LookupParameter(ResourcesNL.RoomPercentASEFail);
            if (param != null)
                param.Set(percentASEfail.ToString("G"));

            Parameter paramSDA = room.LookupParameter(ResourcesNL.SDAPass);
            if (paramSDA != null)
            {
                // Checked highest first: with sDATwoPoints 55 and sDAThreePoints 75, a pass of 80
                // gives ThreePt, 60 gives TwoPt and 40 gives NoPt.
                if (percentSDApass >= sDAThreePoints)
                    paramSDA.Set(ThresholdResultsResources.ThreePt);
                else if (percentSDApass >= sDATwoPoints)
                    paramSDA.Set(ThresholdResultsResources.TwoPt);
                else
                    paramSDA.Set(ThresholdResultsResources.NoPt);
            }
            // The combined rating is written only inside the ASE branch, so a room without the ASE
            // parameter gets no BothPass value at all.
            Parameter paramASE = room.LookupParameter(ResourcesNL.ASEFail);
            Parameter paramBothPass = room.LookupParameter(ResourcesNL.BothPass);
            if (paramASE != null)
            {
                // The test is strictly greater: with aSENo 10, a fail of 10 still counts as Yes
                // and only 11 or more counts as No.
                if (percentASEfail > aSENo)
                {
                    paramASE.Set(ThresholdResultsResources.No);
                    if (paramBothPass != null)
                        paramBothPass.Set(ThresholdResultsResources.NoPt);
                }
                else
                {
                    paramASE.Set(ThresholdResultsResources.Yes);
                    // BothPass copies the SDA rating by reading it back from the room, so the SDA
                    // parameter must already have been set above; if the SDA parameter is missing,
                    // BothPass is left unchanged.
                    if (paramBothPass != null && paramSDA != null)
                        paramBothPass.Set(paramSDA.AsString());
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the hour count as text and as an integer. The integer copy is the one
        /// GetNumHoursAboveThreshold reads back. The method always returns true.
        /// </summary>
        public static bool SetSolarAccessRoomResults(Room room, int numHoursPassed)
        {
            bool result = true;

            Parameter param = room.LookupParameter(ResourcesNL.RoomHoursAboveSolarAccess);
            if (param != null)
                param.Set(numHoursPassed.ToString("G"));

            param = room.LookupParameter(ResourcesNL.RoomHoursValAboveSolarAccess);
            if (param != null)
                param.Set(numHoursPassed);

            return result;
        }

        /// <summary>
        /// Writes the Yes or No resource string. GetRoomPassed later compares against Yes, so these
        /// must stay the same strings.
        /// </summary>
        public static void SetRoomPassed(Room room, bool passed)
        {
            Parameter param = room.LookupParameter(ResourcesNL.RoomPassedSolarAccess);
            if (param != null)
            {
                if (passed)
                    param.Set(ThresholdResultsResources.Yes);
                else
                    param.Set(ThresholdResultsResources.No);
            }
        }

        /// <summary>
        /// HOST_AREA_COMPUTED is held in Revit internal units, which are square feet. A floor
        /// without it yields 0.0, and every area derived from it is then 0.
        /// </summary>
        public static double GetFloorArea(Floor floor)
        {
            double area = 0.0;
            Parameter param = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            if (param != null)
                area = param.AsDouble();
            return area;
        }

        public static bool GetAutomatedShades(Room room)
        {
            bool autoShades = false;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.AutomatedShadesText);
            if (param != null && param.AsInteger() == 1)
                autoShades = true;

            return autoShades;
        }
          
        /// <summary>
        /// Scales a per-area parameter by the given area, for example 0.4 × 250 = 100. A missing
        /// parameter gives 0.0, the same result as a stored zero.
        /// </summary>
        public static double GetValueForArea(Element element, string paramName, double area)
        {
            double value = 0.0;
            Parameter param = element.LookupParameter(paramName);
            if (param != null)
                value = param.AsDouble() * area;
            return value;
        }

        public static void SetValueLevel(Level level, string valueParam, double value)
        {
            Parameter param = level.LookupParameter(valueParam);
            if (param != null)
                param.Set(value);
        }

        /// <summary>
        /// The area parameter is derived from the given area: area 200 with percent 25 stores 50. A
        /// percent of zero or below, including the -1 reset value, stores an area of 0.
        /// </summary>
        public static void SetPercentAndAreaValuesLevel(Level level, double area, string percentParam, string areaParam, double percent)
        {
            Parameter param = level.LookupParameter(percentParam);
            if (param != null)
                param.Set(percent);

            param = level.LookupParameter(areaParam);
            if (param != null)
            {
                // This guard stops a -1 "no result" percent from becoming a negative area.
                if (percent > 0.0)
                    param.Set(area * percent / 100.0);
                else
                    param.Set(0);
            }
        }

        public static void SetValueFloor(Floor floor, string valueParam, double value)
        {
            // The area is computed here but not used for the value written below.
            double area = GetFloorArea(floor);
            Parameter param = floor.LookupParameter(valueParam);
            if (param != null)
                param.Set(value);
        }

        /// <summary>
        /// Same rule as the level version, except that the area comes from the floor's computed
        /// area rather than from a caller-supplied value.
        /// </summary>
        public static void SetPercentAndAreaValuesFloor(Floor floor, string percentParam, string areaParam, double percent)
        {
            double area = GetFloorArea(floor);
            Parameter param = floor.LookupParameter(percentParam);
            if (param != null)
                param.Set(percent);

            param = floor.LookupParameter(areaParam);
            if (param != null)
            {
                if (percent > 0.0)
                    param.Set(area * percent / 100.0);
                else
                    param.Set(0);
            }
        }

        public static void SetValueRoom(Room room, string valueParam, double value)
        {
            Parameter param = room.LookupParameter(valueParam);
            if (param != null)
                param.Set(value);
        }

        /// <summary>
        /// Same percent-to-area rule, using Room.Area in internal units, so a room of 300 at 10
        /// percent stores 30.
        /// </summary>
        public static void SetPercentAndAreaValuesRoom(Room room, string percentParam, string areaParam, double percent)
        {
            Parameter param = room.LookupParameter(percentParam);
            if (param != null)
                param.Set(percent);

            param = room.LookupParameter(areaParam);
            if (param != null)
            {
                if (percent > 0.0)
                    param.Set(room.Area * percent / 100.0);
                else
                    param.Set(0);
            }
        }

        #region SDA
        /// <summary>
        /// Reads the integer copy written by SetSolarAccessRoomResults. A room cleared by
        /// ClearSolarAccessRoomResults returns -1, and a room without the parameter returns 0.
        /// </summary>
        public static int GetNumHoursAboveThreshold(Room room)
        {
            int numHoursPassed = 0;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.RoomHoursValAboveSolarAccess);
            if (param != null)
                numHoursPassed = param.AsInteger();

            return numHoursPassed;
        }

        /// <summary>
        /// Returns how many of the three text results are usable, from 0 to 3. Empty strings, which
        /// ClearSDARoomResults writes, count as missing.
        /// </summary>
        public static int GetSDARoomResults(Room room, out string passedSda, out bool passedAse, out string passedBoth)
        {
            passedSda = "";
            passedBoth = "";
            passedAse = false;
            int results = 0;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.SDAPass);
            if (param != null)
            {
                string temp = param.AsString();
                if (!string.IsNullOrEmpty(temp))
                {
                    passedSda = temp;
                    results++;
                }
            }

            param = room.LookupParameter(ResourcesNL.ASEFail);
            if (param != null)
            {
                string temp = param.AsString();
                if (!string.IsNullOrEmpty(temp))
                {
                    // The count is raised first and lowered again unless the text matches Yes or
                    // No exactly. For example, SDA "x", ASE "maybe" and an empty BothPass return
                    // 1, with passedAse false.
                    results++;
                    if (temp == ThresholdResultsResources.No)
                        passedAse = false;
                    else if (temp == ThresholdResultsResources.Yes)
                        passedAse = true;
                    else
                        results--;
                }
            }

            param = room.LookupParameter(ResourcesNL.BothPass);
            if (param != null)
            {
                string temp = param.AsString();
                if (!string.IsNullOrEmpty(temp))
                {
                    passedBoth = temp;
                    results++;
                }
            }

            return results;
        }

        /// <summary>
        /// Every out value starts at -1, the same value the Clear method stores, so a missing
        /// parameter and a cleared one both read as -1 and neither is counted.
        /// </summary>
        public static int GetSDARoomPercentVals(Room room, out int percentSdaP, out int percentAseF, out int percentBothP)
        {
            int results = 0;
            percentSdaP = percentAseF = percentBothP = -1;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.RoomPercentValSDAPass);
            if (param != null)
            {
                percentSdaP = param.AsInteger();
                // A genuine 0 percent still counts as a result; only -1 is excluded.
                if (percentSdaP != -1)
                    results++;
            }

            param = room.LookupParameter(ResourcesNL.RoomPercentValASEFail);
            if (param != null)
            {
                percentAseF = param.AsInteger();
                if (percentAseF != -1)
                    results++;
            }

            param = room.LookupParameter(ResourcesNL.RoomPercentValBothPass);
            if (param != null)
            {
                percentBothP = param.AsInteger();
                if (percentBothP != -1)
                    results++;
            }

            return results;
        }

        #endregion SDA

        #region LEED
        /// <summary>
        /// The foreach casts each Element to Room, so any non-room element throws. The catch then
        /// returns false, and rooms already processed stay cleared.
        /// </summary>
        public static bool ClearLeedRoomResults(ICollection<Element> rooms)
        {
            bool result = true;

            try
            {
                Parameter param;
                foreach (Room room in rooms)
                {
                    // Percent parameters are reset to -1 and area parameters to 0 for each of the
                    // AM, PM and combined groups.
                    param = room.LookupParameter(ResourcesNL.AMPercentWithin);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.AMPercentAbove);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.AMPercentBelow);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.AMAreaWithin);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.AMAreaAbove);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.AMAreaBelow);
                    if (param != null)
                        param.Set(0);

                    param = room.LookupParameter(ResourcesNL.PMPercentWithin);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.PMPercentAbove);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.PMPercentBelow);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.PMAreaWithin);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.PMAreaAbove);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.PMAreaBelow);
                    if (param != null)
                        param.Set(0);

                    param = room.LookupParameter(ResourcesNL.BothPercentWithin);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.EitherPercentAbove);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.EitherPercentBelow);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.BothAreaWithin);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.EitherAreaAbove);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.EitherAreaBelow);
                    if (param != null)
                        param.Set(0);

                    // The averages reset to 0 rather than -1, so a cleared average cannot be told
                    // apart from a real zero.
                    param = room.LookupParameter(ResourcesNL.AMAverage);
                    if (param != null)
                        param.Set(0);
                    param = room.LookupParameter(ResourcesNL.PMAverage);
                    if (param != null)
                        param.Set(0);
                }
            }
            catch
            {
                // Any exception from the cast or from Parameter.Set, such as having no open
                // transaction, ends the loop early.
                result = false;
            }

            return result;
        }
        #endregion LEED

        #region SDA
        /// <summary>
        /// Resets the same parameters that SetSDARoomResults writes, numeric copies to -1 and text
        /// copies to empty. This is the state that GetSDARoomPercentVals and GetSDARoomResults
        /// treat as missing. Non-room elements stop the loop as in the other Clear method.
        /// </summary>
        public static bool ClearSDARoomResults(ICollection<Element> rooms)
        {
            bool result = true;

            try
            {
                Parameter param;
                foreach (Room room in rooms)
                {
                    param = room.LookupParameter(ResourcesNL.RoomPercentValSDAPass);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.RoomPercentSDAPass);
                    if (param != null)
                        param.Set(string.Empty);

                    param = room.LookupParameter(ResourcesNL.RoomPercentValASEFail);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.RoomPercentASEFail);
                    if (param != null)
                        param.Set(string.Empty);

                    param = room.LookupParameter(ResourcesNL.RoomPercentValBothPass);
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.RoomPercentBothPass);
                    if (param != null)
                        param.Set(string.Empty);
                    // Clearing the rating strings makes GetSDARoomResults return 0 for this room.
                    param = room.LookupParameter(ResourcesNL.SDAPass);
                    if (param != null)
                        param.Set(string.Empty);
                    param = room.LookupParameter(ResourcesNL.ASEFail);
                    if (param != null)
                        param.Set(string.Empty);
                    param = room.LookupParameter(ResourcesNL.BothPass);
                    if (param != null)
                        param.Set(string.Empty);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
        #endregion SDA

        #region Solar Access
        /// <summary>
        /// Leaves the pass flag empty rather than No, so GetRoomPassed can report the room as
        /// unevaluated.
        /// </summary>
        public static bool ClearSolarAccessRoomResults(ICollection<Element> rooms)
        {
            bool result = true;

            try
            {
                Parameter param;
                foreach (Room room in rooms)
                {
                    param = room.LookupParameter(ResourcesNL.RoomPassedSolarAccess);
                    if (param != null)
                        param.Set(string.Empty);

                    param = room.LookupParameter(ResourcesNL.RoomHoursValAboveSolarAccess);
                    // The -1 here is what GetNumHoursAboveThreshold returns for a cleared room.
                    if (param != null)
                        param.Set(-1);
                    param = room.LookupParameter(ResourcesNL.RoomHoursAboveSolarAccess);
                    if (param != null)
                        param.Set(string.Empty);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false only when the parameter exists but is empty, meaning cleared or never set.
        /// A room lacking the parameter returns true with passed false. Any text other than an
        /// exact ordinal match with Yes, including No, leaves passed false.
        /// </summary>
        public static bool GetRoomPassed(Room room, out bool passed)
        {
            passed = false;
            bool result = true;
            Parameter param;

            param = room.LookupParameter(ResourcesNL.RoomPassedSolarAccess);
            if (param != null)
            {
                string temp = param.AsString();
                if (string.IsNullOrEmpty(temp))
                    result = false;
                else
                {
                    // CompareTo uses culture-sensitive comparison, so the text must equal the Yes
                    // resource string under the current culture.
                    if (temp.CompareTo(ThresholdResultsResources.Yes) == 0)
                        passed = true;
                }
            }

            return result;
        }

        #endregion Solar Access
    }
}
