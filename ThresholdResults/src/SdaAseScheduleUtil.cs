/*
 * Builds and maintains a Revit room schedule that reports daylight analysis results per room, with
 * its columns grouped into sDA, ASE and combined sDA/ASE sections. GetOrCreateSchedule finds the
 * named schedule or creates one; when the schedule is new or a clear is requested, it adds the
 * columns and level filters inside one transaction. To build the columns it has
 * GetRoomScheduleFieldIds resolve room parameter ids, and GetRoomScheduleFields place the matching
 * schedulable fields in an array indexed by RoomScheduleFields. UpdateSdaAseRoomSchedule, the UI
 * entry point, asks for a cleared schedule, refreshes it and writes the run's name, location,
 * points and thresholds into the header rows in a second transaction. The enum order is shared by
 * the field array, the column layout and the header grouping, so all three must change together.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LAUtility;
using ThresholdResults;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ThresholdResults
{
    /// <summary>
    /// Methods for sDA and ASE schedule.
    /// </summary>
    public class SdaAseScheduleUtil : ScheduleUtilBase
    {
        #region member variables
        /// <summary>
        /// sDA 300 threshold.  Setting this as an integer to allow 'double' conversions.
        /// </summary>
        protected int sDA3PtThreshold;

        /// <summary>
        /// sDA 200 threshold.  Setting this as an integer to allow 'double' conversions.
        /// </summary>
        protected int sDA2PtThreshold;

        /// <summary>
        /// ASE fail threshold.  Setting this as an integer to allow 'double' conversions.
        /// </summary>
        protected int aSEFailThreshold;
        #endregion

        #region Construct
        /// <summary>
        /// Sets the document and the sDA/ASE thresholds.
        /// </summary>
        /// <param name="document">Active document.</param>
        /// <param name="runJobsInfo">Analysis run whose thresholds are used.</param>
        public SdaAseScheduleUtil(Document document, AnalysisRunInfoLive runJobsInfo)
            : base(document)
        {
            // Copies the run's sDA and ASE thresholds into the instance when it is built; the
            // header text further down reads the same thresholds straight from the run passed to
            // it instead.
            this.sDA3PtThreshold = runJobsInfo.SDA3PtThresh;
            this.sDA2PtThreshold = runJobsInfo.SDA2PtThresh;
            this.aSEFailThreshold = runJobsInfo.ASEArPctThresh;
        }
        #endregion

        #region public Fns
        /// <summary>
        /// Gets the sDA/ASE room schedule or creates it, and adds its fields
        /// when the schedule is new or is being cleared.
        /// </summary>
        /// <param name="runJobsInfo">Analysis run used for the level filter.</param>
        /// <param name="clearSchedule">Clears schedule of all entries in the schedule.</param>
        public ViewSchedule GetOrCreateSchedule(AnalysisRunInfoLive runJobsInfo, bool clearSchedule)
        {
            // Stays null if lookup and creation both fail or the column transaction rolls back,
            // and null is what the caller then receives.
            ViewSchedule roomSchedule = null;
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            try
            {
                // The schedule is found by name, so the resource format and the prefix together
                // form the identity of the schedule; changing either makes the next run create a
                // second schedule instead of reusing the old one.
                string sdaAseRoomScheduleName = string.Format(ThresholdResultsResources.SdaAseRoomScheduleName,
                       ThresholdResultsResources.ViewNamePrefix);
                // Passes the caller's clear flag through to the lookup; a null result means no
                // usable schedule with this name exists.
                roomSchedule = GetLARSchedule(this.revitDocument,
                    sdaAseRoomScheduleName, clearSchedule);
                if (roomSchedule == null)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "Creating new Room ViewSchedule.", 0);
                    roomSchedule = CreateRoomSchedule(sdaAseRoomScheduleName);
                    // Forcing the flag to true routes a freshly created schedule into the
                    // column-building branch below even when the caller did not ask for a clear.
                    clearSchedule = true;  // If we create a new schedule, we need to populate it.
                }
                // Columns, headings, groups and filters are only added on this path; an existing
                // schedule fetched without a clear is returned untouched.
                if(roomSchedule != null && clearSchedule)
                {
                    // Need to get these fields or create them...
                    using (Transaction schedThreshTrans = new Transaction(this.revitDocument,
                            ThresholdResultsResources.AddFieldsToSchedule))
                    {
                        try
                        {
                            // All column and filter edits happen inside this one transaction, so a
                            // failure part way rolls every one of them back together.
                            schedThreshTrans.Start();
                            IList<SchedulableField> schedulableFields = 
                                    roomSchedule.Definition.GetSchedulableFields();
                            RDALogger.LogMessage(RDALogger.MainLog,
                                    "SchedulableFields: " + schedulableFields.Count.ToString(), 0);
                            // The returned array has one slot per RoomScheduleFields value, so the
                            // loop index i is also the enum value of the field in that slot; slots
                            // whose parameter was not found are null.
                            SchedulableField[] schedFields = 
                                    GetRoomScheduleFields(schedulableFields);
                            // Defaults to field id 0 and is replaced only if a level column whose
                            // name equals the Level resource is added below; the level filters use
                            // whatever value it ends up holding.
                            ScheduleFieldId keyScheduleFieldId =
                                    new ScheduleFieldId(0);
                            int countSchedFields = schedFields.Count();
                            RDALogger.LogMessage(RDALogger.MainLog,
                                    "Adding " + countSchedFields.ToString() + " fields to schedule.", 0);
                            FormatOptions roomAreaFormatOpts =
                                    this.revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area);
                            // Adds the found fields in enum order, so the column order of the
                            // schedule follows the enum declaration order.
                            for(int i = 0; i < countSchedFields; i++)
                            {
                                var schedField = schedFields[i];
                                // Null slots are skipped, and the three value-percentage fields
                                // are located but never added as columns; this keeps columns 0 to
                                // 10 lined up with the enum only when every earlier field was
                                // found.
                                if (null != schedField
                                    && i != (int)RoomScheduleFields.percentValSDAPass
                                    && i != (int)RoomScheduleFields.percentValASEFail
                                    && i != (int)RoomScheduleFields.percentValBothPass
                                    )
                                {
                                    // Returns the new column so that its width, alignment and
                                    // heading can be set straight away.
                                    ScheduleField scheduleField = roomSchedule.Definition.AddField(schedField);
                                    
                                    // Looking to adjust column widths for certain columns. 
                                    if (i == (int)RoomScheduleFields.area
                                            || i == (int)RoomScheduleFields.number
                                            )
                                    {
                                        // Narrows the area and number columns to a fixed width in
                                        // Revit's internal length units; the other columns keep
                                        // their default width.
                                        scheduleField.GridColumnWidth = 0.06;
                                    }
                                    if (i == (int)RoomScheduleFields.includeInDaylighting)
                                    {
                                        // Gives the include-in-daylighting column a slightly wider
                                        // fixed width than area and number.
                                        scheduleField.GridColumnWidth = 0.07;
                                    }

                                    // Level and name are the only left-aligned columns; every
                                    // other added column ends up centered through one of the
                                    // switch branches below.
                                    if (i == (int)RoomScheduleFields.level
                                            || i == (int)RoomScheduleFields.name)
                                    {
                                        // Use the left alignment for the first two columns.
                                        scheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                                        // Captures the field id only when the column's name
                                        // exactly matches the Level resource string, so a renamed
                                        // or localized level parameter leaves the filter key at
                                        // its default id.
                                        if (scheduleField.GetName().CompareTo(ThresholdResultsResources.Level) == 0)
                                        {
                                            // Used for the level filter.
                                            keyScheduleFieldId = scheduleField.FieldId;
                                        }
                                    }
                                    else
                                    {
                                        // The first case group covers the flag and points columns
                                        // plus number, and the default branch covers area and the
                                        // three percent columns; both branches center their
                                        // columns.
                                        switch (i)
                                        {
                                            case (int)RoomScheduleFields.failedASE:
                                            case (int)RoomScheduleFields.includeInDaylighting:
                                            case (int)RoomScheduleFields.pointsSDA:
                                            case (int)RoomScheduleFields.pointsBoth:
                                            case (int)RoomScheduleFields.number:
                                                scheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                                // Both points columns share one sub-heading, so the
                                                // group headings added later are what tell them
                                                // apart.
                                                if (i == (int)RoomScheduleFields.pointsSDA
                                                       || i == (int)RoomScheduleFields.pointsBoth)
                                                {
                                                    // Subhead for points:
                                                    scheduleField.ColumnHeading = ThresholdResultsResources.ScheduleHeadingPoints;
                                                }
                                                // The ASE flag column is filled from the failedASE
                                                // parameter but is headed with the pass heading.
                                                if (i == (int)RoomScheduleFields.failedASE)
                                                {
                                                    scheduleField.ColumnHeading = ThresholdResultsResources.SchedulePassHeading;
                                                }
                                                break;
                                            // Reached by area and by the percent columns; only the
                                            // three percent columns also get their heading
                                            // replaced, while area keeps its parameter name.
                                            default:
                                                scheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                                switch (i)
                                                {
                                                    case (int)RoomScheduleFields.percentSDAPass:
                                                    case (int)RoomScheduleFields.percentASEFail:
                                                    case (int)RoomScheduleFields.percentBothPass:
                                                        // All three percent columns get the same heading
                                                        // text and are told apart only by their group
                                                        // heading.
                                                        scheduleField.ColumnHeading = ThresholdResultsResources.Percent;
                                                        scheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                                        break;
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                            // Each call passes the enum values of the first and last column of a
                            // pair, percent then points or flag, together with the heading that
                            // groups them; these values are treated as column positions, so they
                            // rely on the alignment described above.
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentSDAPass,
                                    (int)RoomScheduleFields.pointsSDA, ThresholdResultsResources.SDAScheduleHeading);
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentASEFail,
                                    (int)RoomScheduleFields.failedASE, ThresholdResultsResources.ASEScheduleHeading);
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentBothPass,
                                    (int)RoomScheduleFields.pointsBoth, ThresholdResultsResources.sDAASEScheduleHeading);

                            // Set up level filtering...
                            try
                            {
                                // Filters are added only when the inherited dataUtil is set;
                                // otherwise the schedule keeps every room and the miss is logged.
                                if (dataUtil != null)
                                {
                                    // Each level in this set gets a filter that hides its rooms,
                                    // so the schedule lists only rooms on levels that have
                                    // results.
                                    var levelIdsThatHaveNoResults = runJobsInfo.ResultsDataMgr.GetLevelIdsWithoutResults(true);
                                    if (levelIdsThatHaveNoResults.Count() > 0)
                                    {
                                        // The count is only logged here; the actual cap comes from
                                        // Take(8) below and from the filter count check inside the
                                        // loop.
                                        if (levelIdsThatHaveNoResults.Count() > 8)
                                        {
                                            RDALogger.LogMessage(RDALogger.MainLog, string.Format("{0} levelIds without results. Clipping level filter to 8 items",
                                                levelIdsThatHaveNoResults.Count()), 0);
                                        }
                                        // For example, with eleven level ids the message above is
                                        // logged and only the first eight are visited; with three
                                        // ids all three are visited.
                                        var levelIds = levelIdsThatHaveNoResults.Take(8);
                                        foreach (var levelId in levelIds)
                                        {
                                            Level level = this.revitDocument.GetElement(levelId) as Level;
                                            // A NotEqual filter on the level column removes every
                                            // room whose level equals this id, and each such
                                            // filter narrows the list further.
                                            ScheduleFilter levelFilter = new ScheduleFilter(
                                                keyScheduleFieldId, ScheduleFilterType.NotEqual, levelId);
                                            // Stops adding once the definition holds eight
                                            // filters, so filters that already exist reduce how
                                            // many levels can be excluded; for example, with two
                                            // existing filters only six more are added.
                                            if (roomSchedule.Definition.CanFilter() &&
                                                    roomSchedule.Definition.GetFilterCount() < 8)
                                            {
                                                roomSchedule.Definition.AddFilter(levelFilter);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "No results to create Room filter in " +
                                        MethodBase.GetCurrentMethod().Name, 0);
                                }

                            }
                            catch (Exception fEx)
                            {
                                // A failure while filtering is logged and swallowed here, so the
                                // columns and headings added above are still committed, only
                                // without the level filters.
                                RDALogger.LogMessage(RDALogger.MainLog, "**Inner2 Filter exception in " +
                                        MethodBase.GetCurrentMethod().Name, 0);
                                RDALogger.LogMessage(RDALogger.MainLog,
                                        string.Format(ThresholdResultsResources.ExceptionLogMessage,
                                                fEx.Message), 0, true);
                            }   // End of level filter creation.
                            // Commits the columns, group headings and any filters as one undoable
                            // change.
                            schedThreshTrans.Commit();
                        }
                        catch (Exception eX)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " +
                                    MethodBase.GetCurrentMethod().Name, 0);
                            RDALogger.LogMessage(RDALogger.MainLog,
                                    string.Format(ThresholdResultsResources.ExceptionLogMessage, eX.Message), 0, true);
                            // Rolls back every column and filter added in this pass and returns
                            // null instead of a half-built schedule.
                            schedThreshTrans.RollBack();
                            roomSchedule = null;
                        }
                    }
                }
                else
                {
                    // Have existing schedule and "clearSchedule" is 'false'
                    RDALogger.LogMessage(RDALogger.MainLog, "Existing schedule null or we're not clearing the " +
                            "schedule: " + roomSchedule?.Name, 0);
                }
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " +
                        MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog,
                        string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
            }
            // Exceptions are never passed on; callers must treat a null return as the only sign of
            // failure.
            return roomSchedule;
        }
        #endregion

        #region override protected methods
        /// <summary>
        /// Finds the schedulable fields needed for the schedule.
        /// </summary>
        /// <param name="schedulableFields">Schedulable fields of the schedule.</param>
        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            // Sizes the array by the number of enum names, fourteen here, so adding an enum member
            // grows the array automatically but still needs its own match below.
            int countOfscheduleFieldEnums = Enum.GetNames(typeof(RoomScheduleFields)).Length;
            SchedulableField[] schedFields = new SchedulableField[countOfscheduleFieldEnums];
            ElementId includeDaylightingId, percentValSDAPassId, percentSDAPassId, pointsSDAId,
                percentValASEFailId, percentASEFailId, passedASEId, percentValBothPassId,
                percentBothPassId, pointsBothId, 
                roomLevelId, roomNumberId,
                roomAreaId, roomNameId;

            // Every id that cannot be resolved comes back as InvalidElementId instead of null, so
            // the comparisons below never meet a null id.
            GetRoomScheduleFieldIds(out includeDaylightingId, out percentValSDAPassId, out percentSDAPassId,
                out pointsSDAId, out percentValASEFailId, out percentASEFailId, out passedASEId,
                out percentValBothPassId, out percentBothPassId, out pointsBothId,
                out roomLevelId, out roomNameId, out roomAreaId, out roomNumberId);
            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " +
                    schedulableFields.Count.ToString(), 0);
                // Walks every schedulable field and keeps those whose parameter id matches one of
                // the resolved ids; every non-matching field is ignored.
                foreach (var schedField in schedulableFields)
                {
                    string schedFieldName = schedField.GetName(this.revitDocument);
                    // The first match in this chain wins, so a field is stored in at most one
                    // slot; a later field with the same id overwrites the earlier one in that
                    // slot.
                    if(schedField.ParameterId == roomLevelId)
                    {
                        schedFields[(int)RoomScheduleFields.level] = schedField;
                    }
                    else if (schedField.ParameterId == roomNameId)
                    {
                        schedFields[(int)RoomScheduleFields.name] = schedField;
                    }
                    else if (schedField.ParameterId == roomNumberId)
                    {
                        schedFields[(int)RoomScheduleFields.number] = schedField;
                    }
                    else if (schedField.ParameterId == roomAreaId)
                    {
                        schedFields[(int)RoomScheduleFields.area] = schedField;
                    }
                    else if (schedField.ParameterId == includeDaylightingId)
                    {
                        schedFields[(int)RoomScheduleFields.includeInDaylighting] = schedField;
                    }
                    else if (schedField.ParameterId == percentValSDAPassId)
                    {
                        schedFields[(int)RoomScheduleFields.percentValSDAPass] = schedField;
                    }
                    else if (schedField.ParameterId == percentSDAPassId)
                    {
                        schedFields[(int)RoomScheduleFields.percentSDAPass] = schedField;
                    }
                    else if (schedField.ParameterId == pointsSDAId)
                    {
                        schedFields[(int)RoomScheduleFields.pointsSDA] = schedField;
                    }
                    else if (schedField.ParameterId == percentValASEFailId)
                    {
                        schedFields[(int)RoomScheduleFields.percentValASEFail] = schedField;
                    }
                    else if (schedField.ParameterId == percentASEFailId)
                    {
                        schedFields[(int)RoomScheduleFields.percentASEFail] = schedField;
                    }
                    else if (schedField.ParameterId == passedASEId)
                    {
                        // The id read through the failedASE GUID is stored as passedASEId and
                        // lands in the failedASE slot.
                        schedFields[(int)RoomScheduleFields.failedASE] = schedField;
                    }
                    else if (schedField.ParameterId == percentValBothPassId)
                    {
                        schedFields[(int)RoomScheduleFields.percentValBothPass] = schedField;
                    }
                    else if (schedField.ParameterId == percentBothPassId)
                    {
                        schedFields[(int)RoomScheduleFields.percentBothPass] = schedField;
                    }
                    else if (schedField.ParameterId == pointsBothId)
                    {
                        schedFields[(int)RoomScheduleFields.pointsBoth] = schedField;
                    }
                }
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in: " +
                        MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog,
                        string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
            }
            // May be partly filled: any slot whose parameter was not found, or that was not
            // reached before an exception, stays null and is skipped by the caller.
            return schedFields;
        }
        #endregion

        #region private Fns
        /// <summary>
        /// Get the schedule field ids 
        /// </summary>
        /// <param name="includeDaylightingId">Include in daylighting parameter.</param>
        /// <param name="percentValSDAPassId">Calc point percentages that pass sDA.</param>
        /// <param name="percentSDAPassId">Percent sDA pass in the room.</param>
        /// <param name="pointsSDAId">Percent points in the room.</param>
        /// <param name="percentValASEFailId">Calc point percentages that fail ASE.</param>
        /// <param name="percentASEFailId">Percent floor area failing due to annual sunlight exposure.</param>
        /// <param name="passedASEId">Boolean if room passes the ASE test.</param>
        /// <param name="percentValBothPassId">Combination of sDA and ASE point percentages.  ASE mainly due to direct light.</param>
        /// <param name="percentBothPassId">Combination of sDA and ASE pass percentages.</param>
        /// <param name="pointsBothId">Combination of sDA and ASE points percentages.</param>
        /// <param name="roomLevelId">Level ID of the room/space.</param>
        /// <param name="roomNameId">Built in room name parameter.</param>
        /// <param name="roomAreaId">Build in room area parameter.</param>
        /// <param name="roomNumberId">Built in room number parameter.</param>
        private void GetRoomScheduleFieldIds(out ElementId includeDaylightingId, out ElementId percentValSDAPassId,
                out ElementId percentSDAPassId, out ElementId pointsSDAId, out ElementId percentValASEFailId,
                out ElementId percentASEFailId, out ElementId passedASEId, out ElementId percentValBothPassId,
                out ElementId percentBothPassId, out ElementId pointsBothId, out ElementId roomLevelId,
                out ElementId roomNameId, out ElementId roomAreaId, out ElementId roomNumberId)
        {
            // Every out value starts as InvalidElementId, so the method always assigns all
            // fourteen even when no room exists or a parameter is missing.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            includeDaylightingId = ElementId.InvalidElementId;
            percentValSDAPassId = ElementId.InvalidElementId;
            percentSDAPassId = ElementId.InvalidElementId;
            pointsSDAId = ElementId.InvalidElementId;
            percentValASEFailId = ElementId.InvalidElementId;
            percentASEFailId = ElementId.InvalidElementId;
            passedASEId = ElementId.InvalidElementId;
            percentValBothPassId = ElementId.InvalidElementId;
            percentBothPassId = ElementId.InvalidElementId;
            pointsBothId = ElementId.InvalidElementId;
            roomLevelId = ElementId.InvalidElementId;
            roomNameId = ElementId.InvalidElementId;
            roomAreaId = ElementId.InvalidElementId;
            roomNumberId = ElementId.InvalidElementId;

            // Only the first room of the document is inspected; the shared parameter ids are
            // resolved only if that room has those parameters.
            FilteredElementCollector collector = new FilteredElementCollector(this.revitDocument);
            RoomFilter filter = new RoomFilter();
            ICollection<Element> collection = collector.WherePasses(filter).ToElements();
            // With no rooms in the document all ids stay invalid and the caller ends up with no
            // result columns.
            if (collection.Count > 0)
            {
                Room testRoom = collection.First() as Room;
                // Looks up the shared parameter by its GUID field on this class; a null result
                // means the parameter is not bound to rooms, and its id stays invalid.
                Parameter testParam = testRoom.get_Parameter(includeInDaylighting);
                if (null != testParam)
                {
                    includeDaylightingId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentValSDAPass);
                if (null != testParam)
                {
                    percentValSDAPassId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentSDAPass);
                if (null != testParam)
                {
                    percentSDAPassId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(pointsSDA);
                if (null != testParam)
                {
                    pointsSDAId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentValASEFail);
                if (null != testParam)
                {
                    percentValASEFailId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentASEFail);
                if (null != testParam)
                {
                    percentASEFailId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(failedASE);
                if (null != testParam)
                {
                    passedASEId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentValBothPass);
                if (null != testParam)
                {
                    percentValBothPassId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(percentBothPass);
                if (null != testParam)
                {
                    percentBothPassId = testParam.Id;
                }

                testParam = testRoom.get_Parameter(pointsBoth);
                if (null != testParam)
                {
                    pointsBothId = testParam.Id;
                }
                // The level, name, number and area ids come from built-in room parameters rather
                // than GUIDs, so they are present on any room.
                testParam = testRoom.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID);
                if (null != testParam)
                {
                    roomLevelId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(BuiltInParameter.ROOM_NAME);
                if (null != testParam)
                {
                    roomNameId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                if (null != testParam)
                {
                    roomNumberId = testParam.Id;
                }
                testParam = testRoom.get_Parameter(BuiltInParameter.ROOM_AREA);
                if (null != testParam)
                {
                    roomAreaId = testParam.Id;
                }
            }
        }
        #endregion

        #region schedule publics for UI
        /// <summary>
        /// Recreates the sDA/ASE room schedule and updates its header
        /// from the analysis run.
        /// </summary>
        /// <param name="percentPassed">Percent floor area with enough light.</param>
        /// <returns>False if updating the schedule failed.</returns>
        public bool UpdateSdaAseRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentPassed)
        {
            // Starts as true and turns false only if refreshing the data or writing the header
            // throws; GetOrCreateSchedule logs its own failures and returns null, which skips both
            // steps and still returns true.
            bool result = true;
            try
            {
                // Always requests a cleared schedule, so every update runs the full column and
                // filter setup again before the header is written.
                var analysisSchedule = GetOrCreateSchedule(runJobsInfo, true);
                if (analysisSchedule != null)
                {
                    // Refreshes the schedule's data before its header rows are rewritten.
                    analysisSchedule.RefreshData();
                    UpdateScheduleHeader(analysisSchedule, runJobsInfo, percentPassed);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes up to three text rows into the schedule header, below its first row, for sDA and
        /// sDAinsight runs; all edits happen in one transaction.
        /// </summary>
        private void UpdateScheduleHeader(ViewSchedule schedule, AnalysisRunInfoLive runJobsInfo, double percentPassed)
        {
            TableData tblData = schedule.GetTableData();

            using (Transaction schedThreshTrans = new Transaction(revitDocument, ThresholdResultsResources.UpdateThresholdResults))
            {
                schedThreshTrans.Start();
                TableSectionData sectionData = tblData.GetSectionData(SectionType.Header);
                // The header's first row is left alone; the new text goes into the three rows
                // below it, starting one row down.
                int masterInsertNumber = sectionData.FirstRowNumber + 1; 
                int masterInsertCellColumn = sectionData.FirstColumnNumber;
                // Rows are inserted only when the header is too short, so repeated updates
                // overwrite the same cells instead of stacking new rows; a one-row header grows to
                // two here and to four by the end.
                if(sectionData.NumberOfRows <= 1)
                {
                    // This first insert happens before the analysis type check, so other run types
                    // still get one empty header row added.
                    sectionData.InsertRow(masterInsertNumber);
                }
                // Formats with no decimals and US group separators regardless of the user's
                // culture, for example 57.4 becomes "57" and 1234.6 becomes "1,235".
                string percentPassedStr = percentPassed.ToString( "N0",
                        System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));  
                string locationEntry = string.Empty, passFailTest = string.Empty, sda3Pct = string.Empty;
                (object sDA2PctThreshold,
                    string sDAIllumThreshold,
                    string sDAPctHrThreshold,
                    string aSEIllumThreshold,
                    string aSENumHrThreshold,
                    object aSEArPctThreshold) = (0, string.Empty, string.Empty, string.Empty, string.Empty, 0);

                // Only sDA and sDAinsight runs get the name, location and threshold rows; for
                // every other type the transaction commits with no header text set.
                if (runJobsInfo.AnalysisType == AnalysisType.sDA || runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                {
                    string tempRunName = runJobsInfo.UserRunName;
                    // A non-empty run name gets a colon and two spaces appended so it reads as a
                    // prefix, for example "Run A" becomes "Run A:  "; a null or empty name is
                    // passed through as it is.
                    tempRunName = string.IsNullOrEmpty(tempRunName) ? tempRunName : tempRunName + ":  ";
                    string placeName = runJobsInfo.PlaceNameOnSubmit;
                    // A place given as exactly two comma-separated numbers is treated as a
                    // coordinate pair and shortened to two decimals, for example "12.345,-67.891"
                    // becomes "12.35, -67.89"; any other text is shown unchanged.
                    if (placeName.Split(',').Count() == 2 && double.TryParse(placeName.Split(',')[0], out var lat) && 
                            double.TryParse(placeName.Split(',')[1], out var lon))
                    {
                        placeName = lat.ToString("F2") + ", " + lon.ToString("F2");
                    }
                    // The two run types differ only in the format resource used for the location
                    // row.
                    if (runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                    {
                        locationEntry = string.Format(ThresholdResultsResources.SdaAseInsightNameLocnForSchedule,
                            tempRunName, placeName + " - " + runJobsInfo.WeatherStationOnSubmit);
                    }
                    else
                    {
                        locationEntry = string.Format(ThresholdResultsResources.SdaAseNameLocnForSchedule,
                            tempRunName, placeName + " - " + runJobsInfo.WeatherStationOnSubmit);
                    }
                    sectionData.SetCellText(masterInsertNumber, masterInsertCellColumn, locationEntry);
                    // Adds the second text row only if the header does not have one yet, matching
                    // the reuse rule above.
                    if (sectionData.NumberOfRows <= 2)
                    {
                        sectionData.InsertRow(masterInsertNumber + 1);
                    }
                    // Points are 3 at or above the sDA 3-point threshold, 2 at or above the
                    // 2-point threshold and otherwise 0; with thresholds of 55 and 75, 80 gives
                    // "3", 60 gives "2" and 40 gives "0".
                    string sdaPointsPass = percentPassed >= runJobsInfo.SDA2PtThresh ?
                            (percentPassed >= runJobsInfo.SDA3PtThresh ? "3" : "2") : "0";
                    passFailTest = string.Format(ThresholdResultsResources.SdaAseScheduleSubHeading2,
                            sdaPointsPass, percentPassedStr);
                    // The alternate points method is marked in the pass row and also selects a
                    // different format for the threshold row below.
                    if (runJobsInfo.AltPointsUse)
                    {
                        passFailTest += " (alt method)";
                    }
                    sectionData.SetCellText(masterInsertNumber + 1, masterInsertCellColumn, passFailTest);

                    if (sectionData.NumberOfRows <= 3)
                    {
                        sectionData.InsertRow(masterInsertNumber + 2);
                    }
                    // Both format resources receive the same six threshold values in the same
                    // order, so they must use the same placeholders.
                    string scheduleHeading3 = runJobsInfo.AltPointsUse ? 
                        ThresholdResultsResources.SdaAseScheduleSubHeading3alt : 
                        ThresholdResultsResources.SdaAseScheduleSubHeading3;
                    (sDA2PctThreshold, sDAIllumThreshold, sDAPctHrThreshold, aSEIllumThreshold,
                        aSENumHrThreshold, aSEArPctThreshold) =
                            (runJobsInfo.SDA2PtThresh, runJobsInfo.SDAIllumThresh.ToString(),
                            runJobsInfo.SDAPctHrThresh.ToString(), runJobsInfo.ASEIllumThresh.ToString(),
                            runJobsInfo.ASENumHrThresh.ToString(), runJobsInfo.ASEArPctThresh);
                    // The tuple holds two thresholds as boxed numbers and four as strings;
                    // string.Format accepts both and fills the six placeholders in order.
                    sda3Pct = string.Format(scheduleHeading3, sDA2PctThreshold, sDAIllumThreshold,
                            sDAPctHrThreshold, aSEIllumThreshold, aSENumHrThreshold, aSEArPctThreshold);
                    sectionData.SetCellText(masterInsertNumber + 2, masterInsertCellColumn, sda3Pct);
                }
                // Commits any inserted rows and cell text as one change to the header.
                schedThreshTrans.Commit();
            }
        }
        #endregion

        /// <summary>
        /// GUIDs of the shared room parameters that hold the analysis results;
        /// GetRoomScheduleFieldIds uses them to read each parameter from a room, and a GUID with no
        /// bound parameter leaves its field out of the schedule.
        /// </summary>
        public static Guid percentValSDAPass = new Guid("823bf047-a0e9-4110-9bd5-d6f769dbfe21");
        public static Guid percentSDAPass = new Guid("2b01dd79-0d2a-4770-80f1-e9e23f310acb");
        public static Guid pointsSDA = new Guid("06a7ce2d-7f9f-4377-a2cb-fd4973e8875e");
        public static Guid percentValASEFail = new Guid("8ffd66f0-5796-43c6-95c3-f1b60497f032");
        public static Guid percentASEFail = new Guid("3b21b1b8-de8a-4590-bbbf-ec8f11eb94a2");
        /// <summary>
        /// Read into passedASEId and stored in the failedASE slot of the field array.
        /// </summary>
        public static Guid failedASE = new Guid("81b69bd5-ee0f-40c8-8430-22f2ef0ae354");
        public static Guid percentValBothPass = new Guid("69068a30-0f58-4785-88e4-2bf2bbebe4ae");
        public static Guid percentBothPass = new Guid("f3f6af27-5f0c-4e8d-99fe-30a7802ca732");
        public static Guid pointsBoth = new Guid("f735fa02-5f60-46bb-9d62-378a6193312f");

        /// <summary>
        /// Array enumeration of each parameter
        /// in the ScheduleUtil created schedule.
        /// <para>level = 0, name = 1, number = 2, area = 3,</para>
        /// <para>includeInDaylighting = 4, percentSDAPass = 5,</para>
        /// <para>pointsSDA = 6, percentASEFail = 7, failedASE = 8,</para>
        /// <para>percentBothPass = 9, pointsBoth = 10, percentValSDAPass = 11,</para>
        /// <para>percentValASEFail = 12, percentValBothPass = 13</para>
        /// </summary>
        public enum RoomScheduleFields
        {
            /// <summary>
            /// The declaration order sets the array slot of each field, the column order and the
            /// ranges given to GroupHeaders; the first eleven members become columns, while the
            /// three value-percentage members at the end are located but never added, so reordering
            /// members changes the schedule layout.
            /// </summary>
            level, name, number, area, includeInDaylighting, percentSDAPass, pointsSDA,
            percentASEFail, failedASE, percentBothPass, pointsBoth, percentValSDAPass, 
            percentValASEFail, percentValBothPass
        }
    }
}
