/*
 * Builds and refreshes two Revit view schedules that show daylighting threshold results, one
 * listing rooms and one listing levels. Each GetOrCreate method fetches the schedule by its
 * formatted name or creates it. It then opens one transaction, matches the schedule's schedulable
 * fields against parameter ids read from the first room or level, adds the matches in enum order,
 * formats the percent, area and average columns, groups the column headers and adds row filters.
 * Each Update method calls its GetOrCreate method, refreshes the schedule's data and rewrites the
 * header rows with the location, the whole-building percentages and the sky or weather values
 * taken from the run info. Column order and formatting depend on the enum values doubling as array
 * slots and loop counters. The header captions change only when the run has exactly two
 * environments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using InsightRaaS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using Environment = InsightRaaS.Environment;

namespace ThresholdResults
{

    /// <summary>
    /// Extends ScheduleUtilBase and uses its revitDocument, dataUtil and schedule helpers. Every
    /// model change made here runs inside a Transaction that this class opens itself. The Revit API
    /// does not allow a second Transaction to start while another is open on the same document, so
    /// the public methods must be called outside any open transaction.
    /// </summary>
    public class DaylightingScheduleUtil : ScheduleUtilBase
    {
        /// <summary>
        /// Shared-parameter GUIDs, read with get_Parameter(Guid) from the first room or level
        /// collected. If no parameter with a given GUID exists on that element, its id stays
        /// InvalidElementId, its slot in the field array stays null, and no column is added for it.
        /// floorAreaIncluded and totalFloorArea are looked up only on levels.
        /// </summary>
        public static Guid floorAreaIncluded = new Guid("5fb30041-7647-4f23-96c8-be9e785f7ae3");
        public static Guid totalFloorArea = new Guid("9564064c-7fe9-4e3a-88b3-d0506839b2d9");
        public static Guid pmPercentWithin = new Guid("e29aaa53-30c9-4e4f-b7f9-53c0f39b8497");
        public static Guid amPercentWithin = new Guid("9d181a2b-534e-43cd-8ead-b311d3752424");
        public static Guid amPercentBelow = new Guid("be8744b2-d05f-4588-873d-c5fe1789f636");
        public static Guid pmPercentBelow = new Guid("be795e55-d2d3-4cad-b453-7f33e55dc140");
        public static Guid amPercentAbove = new Guid("1ab057f9-7e53-419c-8442-e7b96462e1ed");
        public static Guid pmPercentAbove = new Guid("ad9a777f-977f-462b-ac65-92645283ad47");
        public static Guid amAreaWithin = new Guid("30026057-24b9-43f2-88d2-a9442616779c");
        public static Guid pmAreaWithin = new Guid("06aadfb2-4926-44ee-9d74-b583285690ba");
        public static Guid amAreaBelow = new Guid("cd6564d2-ec57-4cd8-a47e-e93fc73a3277");
        public static Guid pmAreaBelow = new Guid("72d1b6b8-d880-40f6-b79a-83640472ed32");
        public static Guid amAreaAbove = new Guid("25e5c247-b2d9-4df5-9283-c585563cf00b");
        public static Guid pmAreaAbove = new Guid("5fcfd867-4a0a-4444-bfa3-04c756cfd434");
        public static Guid bothPercentWithin = new Guid("82b3f91d-8630-486e-9e32-0c96b6afbbff");
        public static Guid bothAreaWithin = new Guid("ba40dde4-2bc1-46ce-8921-ebb6f3a91d16");
        public static Guid eitherPercentBelow = new Guid("91dc9822-d4aa-4cb8-b077-574208687c58");
        public static Guid eitherAreaBelow = new Guid("841e809e-c03e-4c4d-9305-2ed3468d0318");
        public static Guid eitherPercentAbove = new Guid("39b2cc98-0eae-4541-ac4b-4e9eada3d5af");
        public static Guid eitherAreaAbove = new Guid("a455c06f-ef42-4c44-8d01-2ef17435e49a");
        /// <summary>
        /// These two GUIDs feed the ADF % columns. In the room schedule the loop count always stops
        /// before averageIllumPM, so at most the AM average becomes a column there.
        /// </summary>
        public static Guid amAverageIllum = new Guid("4f42d918-60c1-4095-b7f6-19f061245f66");
        public static Guid pmAverageIllum = new Guid("a2e58a72-5055-49a6-9873-76fdf8b1b786");

        /// <summary>
        /// Each value serves as a slot in the array built by GetRoomScheduleFields and as the loop
        /// counter in GetOrCreateDaylightingRoomSchedule. The values must therefore stay contiguous
        /// from 0. The array length is taken from the count of names, which is 22. Parity matters
        /// from 6 through 19: even values become percent columns and odd values become area
        /// columns.
        /// </summary>
        public enum RoomScheduleFields : int
        {
            /// <summary>
            /// Slots 0 and 1 are left aligned. Whichever of them has the localised Level name
            /// supplies the field id that the no-results level filters test against.
            /// </summary>
            level = 0,
            name = 1,
            number = 2,
            area = 3,
            /// <summary>
            /// Both parameters are read through GUIDs held by the base class. Their columns are
            /// centred and given width 0.07.
            /// </summary>
            includeInDaylighting = 4,
            automatedShades = 5,
            /// <summary>
            /// Slots 6 to 11 are grouped under the first time's header, 12 to 17 under the second,
            /// and 18 to 19 under the combined caption. DaylightFactor runs skip slots 12 through
            /// 19 entirely.
            /// </summary>
            percentWithinAM = 6,
            areaWithinAM = 7,
            percentAboveAM = 8,
            areaAboveAM = 9,
            percentBelowAM = 10,
            areaBelowAM = 11,
            percentWithinPM = 12,
            areaWithinPM = 13,
            percentAbovePM = 14,
            areaAbovePM = 15,
            percentBelowPM = 16,
            areaBelowPM = 17,
            percentWithinBoth = 18,
            areaWithinBoth = 19,
            /// <summary>
            /// Slot 20 is reached only in DaylightFactor runs, where it becomes the single ADF %
            /// column. Slot 21 lies past the loop count in both branches.
            /// </summary>
            averageIllumAM = 20,
            averageIllumPM = 21,
        }

        //includeInDaylighting is defined in ScheduleUtilBase

        public DaylightingScheduleUtil(Document document)
            : base(document)
        {

        }

        /// <summary>
        /// Returns the room schedule, creating it when the lookup finds none. Fields are rebuilt
        /// when clearSchedule is true or the schedule is new. If an existing schedule is found and
        /// clearSchedule is false, it is returned unchanged. If field setup throws, the transaction
        /// is rolled back and null is returned. An exception outside that block is logged, and
        /// whatever viewSchedule held at that point is returned.
        /// </summary>
        public ViewSchedule GetOrCreateDaylightingRoomSchedule(AnalysisRunInfoLive runJobsInfo, bool clearSchedule)
        {
            ViewSchedule viewSchedule = null;
            string viewScheduleName = string.Format(ThresholdResultsResources.ViewRoomScheduleName, ThresholdResultsResources.ViewNamePrefix);
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            // GetLARSchedule receives the clear flag along with the name. A null result is read as
            // "no schedule with this name exists".
            try
            {
                //get the schedule if it exists
                viewSchedule = ScheduleUtilBase.GetLARSchedule(revitDocument, viewScheduleName, clearSchedule);

                
                //if the schedule doesn't exist yet then create one
                if (viewSchedule == null)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, 
                                         "Creating new Room ViewSchedule.",
                                         (int)MessageType.Information, 
                                         false);

                    // A newly created schedule has none of this class's fields yet. clearSchedule
                    // is forced true so the new schedule goes through the field-setup block below.
                    viewSchedule = CreateRoomSchedule(viewScheduleName);
                    clearSchedule = true; // We cleared it when we created it... clear now
                }

                // now set the fields.
                if (viewSchedule != null &&
                    clearSchedule)
                {
                    // Adding fields, grouping headers and adding filters all share this one
                    // transaction. A failure anywhere except the filter step rolls all of it back
                    // and makes the method return null.
                    using (Transaction transaction = new Transaction(revitDocument,
                                                                     ThresholdResultsResources.AddFieldsToSchedule))
                    {
                        try
                        {
                            //start the schedule fields transaction here so that we don't bother with exceptions from trying to
                            //remove custom parameter from project if it still exists and fails to be removed
                            transaction.Start();


                            // The candidate fields come from this schedule's own definition.
                            // GetRoomScheduleFields then matches them by ParameterId and puts them
                            // in RoomScheduleFields order.
                            IList<SchedulableField> schedulableFields = viewSchedule.Definition.GetSchedulableFields();

                            RDALogger.LogMessage(RDALogger.MainLog,
                                                 "SchedulableFields: " + schedulableFields.Count.ToString(),
                                                 (int)MessageType.Information,
                                                 false);



                            // fields is indexed by RoomScheduleFields. A slot whose parameter was
                            // not found, or not offered as schedulable, stays null.
                            SchedulableField[] fields = GetRoomScheduleFields(schedulableFields);


                            // This stays field id 0 until a field named Level is added at slot 0
                            // or 1. If no such field appears, the level filters further down are
                            // built on id 0.
                            ScheduleFieldId levelScheduleFieldId = new ScheduleFieldId(0);

                            //note the last fields are not usually needed
                            int numFields = fields.Count();
                            // fields has 22 slots. DaylightFactor keeps 21, so the loop runs 0 to
                            // 20 and includes averageIllumAM. Other types keep 20, so the loop
                            // ends at areaWithinBoth (19). averageIllumPM (21) is left out in both
                            // cases.
                            if (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor)
                            {
                                numFields--;
                            }
                            else
                            {
                                numFields -= 2;
                            }
                            RDALogger.LogMessage(RDALogger.MainLog, 
                                                 "Adding " + numFields.ToString() + " fields to schedule.",
                                                 (int)MessageType.Information, 
                                                 false);

                            // The document's area format is read once, so every area column uses
                            // the project's area unit and symbol instead of a fixed unit.
                            FormatOptions areaFormatOptions = revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area);

                            for (int cc = 0; cc < numFields; ++cc)
                            {
                                // A null slot means no schedulable field matched that parameter.
                                // No column is added, and the next field found is appended in its
                                // place.
                                if (fields[cc] != null && null != fields[cc])
                                {
                                    // For DaylightFactor runs, slots 12 through 19 are skipped
                                    // even when their fields exist. The resulting columns are
                                    // slots 0–11 followed by slot 20.
                                    if( (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor) &&
                                        (cc >= (int)RoomScheduleFields.percentWithinPM &&
                                        cc < (int)RoomScheduleFields.averageIllumAM) )
                                    {
                                        //treat this field as though it doesn't exist because we don't need to output that info for DF analysis
                                        continue;
                                    }

                                    // AddField appends each field at the end, so column order
                                    // follows the slot order of this loop.
                                    ScheduleField field = viewSchedule.Definition.AddField(fields[cc]);

                                    // Slots 2 and 3 get width 0.060 and slots 4 and 5 get 0.07.
                                    // The result and average blocks below set their own widths.
                                    // Slots 0 and 1 keep the schedule's default width.
                                    if (cc == 2 || cc == 3)
                                    {
                                        field.GridColumnWidth = 0.060;
                                    }
                                    if (cc == 4 || cc == 5)
                                    {
                                        field.GridColumnWidth = 0.07;
                                    }
                                    // Slots 0 and 1 are left aligned. Slots 2, 4 and 5 are
                                    // centred. Every other slot is right aligned, including area
                                    // (3). The percent and ADF blocks below then change some of
                                    // these to centred.
                                    if (cc == 0 || cc == 1)
                                    {
                                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Left;

                                        // The Level field is recognised by its displayed name
                                        // matching the localised Level resource. A field with any
                                        // other name leaves the filter field id at its default.
                                        if (field.GetName().CompareTo(ThresholdResultsResources.Level) == 0)
                                        {
                                            levelScheduleFieldId = field.FieldId;
                                        }
                                    }
                                    else if (cc == 2 ||
                                             cc == 4 ||
                                             cc == 5)
                                    {
                                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                    }
                                    else
                                    {
                                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Right;
                                    }

                                    // Slots 6 to 19 alternate between percent and area. Even slots
                                    // (6, 8, … 18) are headed Percent, centred and shown as plain
                                    // fixed numbers. Odd slots (7, 9, … 19) are headed Area and
                                    // shown in the document's area unit and symbol. For example,
                                    // slot 13 (areaWithinPM) is odd, so it becomes an Area column.
                                    if (cc >= (int)RoomScheduleFields.percentWithinAM && 
                                        cc < (int)RoomScheduleFields.averageIllumAM)
                                    {
                                        field.GridColumnWidth = 0.05;
                                        FormatOptions formatOptions = field.GetFormatOptions();
                                        // UseDefault is turned off so that the field keeps the
                                        // unit, symbol and accuracy set below instead of following
                                        // the project's defaults.
                                        formatOptions.UseDefault = false;

                                        if (cc % 2 == 0)
                                        {
                                            field.ColumnHeading = ThresholdResultsResources.Percent;
                                            field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;

                                            formatOptions.SetUnitTypeId(UnitTypeId.Fixed);
                                        }
                                        else
                                        {
                                            field.ColumnHeading = ThresholdResultsResources.Area;

                                            formatOptions.SetUnitTypeId(areaFormatOptions.GetUnitTypeId());
                                            formatOptions.SetSymbolTypeId(areaFormatOptions.GetSymbolTypeId());
                                        }

                                        // Only some units allow trailing zeros to be suppressed,
                                        // so the setting is guarded by CanSuppressTrailingZeros.
                                        // Accuracy 1 rounds both the percent and the area values
                                        // to whole numbers.
                                        if (formatOptions.CanSuppressTrailingZeros())
                                        {
                                            formatOptions.SuppressTrailingZeros = true;
                                        }

                                        formatOptions.Accuracy = 1;
                                        field.SetFormatOptions(formatOptions);
                                    }
                                    // Slot 20 and above become ADF % columns: centred, width 0.07,
                                    // fixed unit, and one decimal place. Trailing zeros are kept,
                                    // so a value of 2 shows as 2.0. In this loop, such slots are
                                    // reached only in DaylightFactor runs.
                                    if(cc >= (int)RoomScheduleFields.averageIllumAM)
                                    {
                                        field.GridColumnWidth = 0.07;
                                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                        FormatOptions formatOptions = field.GetFormatOptions();
                                        formatOptions.UseDefault = false;

                                        field.ColumnHeading = "ADF %";

                                        formatOptions.SetUnitTypeId(UnitTypeId.Fixed);

                                        
                                        if (formatOptions.CanSuppressTrailingZeros())
                                        {
                                            formatOptions.SuppressTrailingZeros = false;
                                        }

                                        formatOptions.Accuracy = 0.1;
                                        field.SetFormatOptions(formatOptions);
                                    }
                                }
                            }

                            // These defaults appear in the headers unless the run has exactly two
                            // environments. When it does, index 0 supplies the first group's
                            // caption and index 1 the second.
                            int index1 = 0;
                            int index2 = 1;

                            string time1 = "9am";
                            string time2 = "3pm";
                            string timeCaption = "Both";

                            List<Environment> environments = runJobsInfo.Environments;

                            // With two environments, DaylightFactor runs label both groups "DF
                            // Sky" and the combined caption "ADF". Other types use each
                            // environment's Time, formatted by ResultsDataUtil.
                            if (environments.Count == 2)
                            {
                                Environment environment1 = environments[index1];
                                Environment environment2 = environments[index2];

                                if (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor)
                                {
                                    time1 = "DF Sky";
                                    time2 = "DF Sky";
                                    timeCaption = "ADF";
                                }
                                else
                                {
                                    time1 = ResultsDataUtil.GetTimeStringFormatted(environment1.Time, false, false);
                                    time2 = ResultsDataUtil.GetTimeStringFormatted(environment2.Time, false, false);
                                }
                            }

                            // Each header is the ThresholdResults resource filled with one
                            // caption. For example, with the defaults, the first header carries
                            // "9am" and the combined header carries "Both".
                            string headerStringAM = string.Empty;
                            string headerStringPM = string.Empty;
                            string headerStringBoth = string.Empty;

                            headerStringAM = string.Format(ThresholdResultsResources.ThresholdResults, time1);
                            headerStringPM = string.Format(ThresholdResultsResources.ThresholdResults, time2);
                            headerStringBoth = string.Format(ThresholdResultsResources.ThresholdResults, timeCaption);

                            // The first group spans percentWithinAM to areaBelowAM (6 to 11). The
                            // PM group (12 to 17) and the combined group (18 to 19) are added only
                            // when the run is not DaylightFactor, which matches the slots the loop
                            // skipped.
                            GroupHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinAM, (int)RoomScheduleFields.areaBelowAM, headerStringAM);
                            if (runJobsInfo.AnalysisType != AnalysisType.DaylightFactor)
                            {
                                GroupHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinPM, (int)RoomScheduleFields.areaBelowPM, headerStringPM);
                                GroupHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinBoth, (int)RoomScheduleFields.areaWithinBoth, headerStringBoth);
                            }

                            // Each sub-header pairs a percent slot with its area slot: 6–7 for
                            // within, 8–9 for above and 10–11 for below. The PM and combined
                            // blocks follow the same pattern when present.
                            GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinAM, (int)RoomScheduleFields.areaWithinAM, ThresholdResultsResources.WithinThreshold);
                            GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentAboveAM, (int)RoomScheduleFields.areaAboveAM, ThresholdResultsResources.AboveThreshold);
                            GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentBelowAM, (int)RoomScheduleFields.areaBelowAM, ThresholdResultsResources.BelowThreshold);

                            if (runJobsInfo.AnalysisType != AnalysisType.DaylightFactor)
                            {
                                GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinPM, (int)RoomScheduleFields.areaWithinPM, ThresholdResultsResources.WithinThreshold);
                                GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentAbovePM, (int)RoomScheduleFields.areaAbovePM, ThresholdResultsResources.AboveThreshold);
                                GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentBelowPM, (int)RoomScheduleFields.areaBelowPM, ThresholdResultsResources.BelowThreshold);

                                GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.percentWithinBoth, (int)RoomScheduleFields.areaWithinBoth, ThresholdResultsResources.WithinThreshold);
                            }
                            else
                            {
                                // DaylightFactor runs get a one-slot "ADF" sub-header over
                                // averageIllumAM in place of the PM and combined sub-headers.
                                GroupSubHeaders(ref viewSchedule, (int)RoomScheduleFields.averageIllumAM, (int)RoomScheduleFields.averageIllumAM, "ADF");
                            }

                            try
                            {
                                // Row filters are attempted only when the base class's dataUtil is
                                // set. Otherwise the missing data is logged and the schedule keeps
                                // every row.
                                if (dataUtil != null)
                                {
                                    // Use LevelIdsWithoutResults to create a filter to just hide rows in the schedule so you won't
                                    // see excess values representing no results. These rows are shifted to the bottom of the list
                                    // after sort.

                                    ICollection<ElementId> levelIds = runJobsInfo.ResultsDataMgr.GetLevelIdsWithoutResults(true);

                                    // The level ids come from the run's ResultsDataMgr. Each id
                                    // becomes a NotEqual filter on the Level field, which hides
                                    // the rooms on levels with no results. Only the first 8 ids
                                    // are used, and the check below also stops once the definition
                                    // holds 8 filters, so any filters already present reduce how
                                    // many fit. For example, 11 ids are logged and clipped to 8,
                                    // and with 2 filters already present only 6 are added.
                                    if (levelIds.Count() > 0)
                                    {
                                        if (levelIds.Count() > 8)
                                        {
                                            RDALogger.LogMessage(RDALogger.MainLog, $"{levelIds.Count()} levelIds without results. Clipping level filter to 8 items", (int)MessageType.Information, false);
                                        }
                                        foreach (ElementId levelId in levelIds.Take(8))  //Max number of filters is 8.
                                        {
                                            Level level = revitDocument.GetElement(levelId) as Level;

                                            ScheduleFilter scheduleFilter = new ScheduleFilter(levelScheduleFieldId,
                                                                                               ScheduleFilterType.NotEqual,
                                                                                               levelId);
                                            // CanFilter and the filter count are checked for each
                                            // level. When either check fails, AddFilter is skipped
                                            // rather than allowed to throw.
                                            if (viewSchedule.Definition.CanFilter() == true &&
                                                viewSchedule.Definition.GetFilterCount() < 8)
                                            {
                                                viewSchedule.Definition.AddFilter(scheduleFilter);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "No results to create Room filter in " + MethodBase.GetCurrentMethod().Name,
                                                         (int)MessageType.Information, false);
                                }
                            }
                            catch(Exception inner)
                            {
                                // A filter failure is logged and goes no further. The transaction
                                // still commits, keeping the fields and headers without some or
                                // all of the filters.
                                RDALogger.LogMessage(RDALogger.MainLog, "**Inner Filter exception in " + MethodBase.GetCurrentMethod().Name,
                                                     (int)MessageType.Information, false);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, inner.Message), (int)MessageType.Information, true);
                            }
                           
                            // Committing makes the fields, header groups and filters permanent
                            // together.
                            transaction.Commit();
                        }
                        catch (Exception inner)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name,
                                                 (int)MessageType.Information, false);
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, inner.Message), (int)MessageType.Information, true);
                            // Rolling back discards every field, header group and filter added in
                            // this attempt. viewSchedule is then set to null so the caller can see
                            // that setup failed.
                            transaction.RollBack();
                            viewSchedule = null;
                        }
                    }
                }
                else
                {
                    // Reached when an existing schedule is found and clearSchedule is false. Its
                    // fields, headers and filters are left as they are.
                    RDALogger.LogMessage(RDALogger.MainLog, "Existing schedule found: " + viewSchedule.Name,
                                         (int)MessageType.Information, false);
                }

            }
            catch (Exception outerException)
            {
                // Failures from the lookup, from creation or from the transaction itself land
                // here. The method then returns whatever viewSchedule held, which may be a
                // schedule whose fields were never set.
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name,
                                     (int)MessageType.Information, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, outerException.Message), (int)MessageType.Information, true);
            }

            return viewSchedule;
        }

        /// <summary>
        /// Builds an array with one slot per RoomScheduleFields value and fills each slot with the
        /// schedulable field whose ParameterId equals the id read from the first room. Slots with
        /// no match stay null. The else-if chain places each field in the first slot whose id
        /// matches. A later field with the same id overwrites the earlier one. An exception during
        /// the scan is logged, and the partly filled array is returned.
        /// </summary>
        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            // The array size is taken from the enum's name count, so adding an enum value grows
            // the array to match.
            int numDaylightingRoomScheduleFields = Enum.GetNames(typeof(RoomScheduleFields)).Length;
            SchedulableField[] schedulableFieldsToUse = new SchedulableField[numDaylightingRoomScheduleFields];

            ElementId includeDaylightingId, automatedShadesId,
                      amPercentWithinId, amAreaWithInId, amPercentAboveId, amAreaAboveId, amPercentBelowId, amAreaBelowId,
                      pmPercentWithinId, pmAreaWithInId, pmPercentAboveId, pmAreaAboveId, pmPercentBelowId, pmAreaBelowId,
                      bothPercentWithinId, bothAreaWithInId, amAverageIllumId, pmAverageIllumId;

            ElementId roomLevelId, roomNameId, roomAreaId, roomNumberId;

            // All ids come from a single room. Any parameter that room lacks stays
            // InvalidElementId here.
            GetRoomScheduleFieldIds(out includeDaylightingId, out automatedShadesId,
                                    out amPercentWithinId, out amAreaWithInId, out amPercentAboveId, out amAreaAboveId, out amPercentBelowId, out amAreaBelowId,
                                    out pmPercentWithinId, out pmAreaWithInId, out pmPercentAboveId, out pmAreaAboveId, out pmPercentBelowId, out pmAreaBelowId,
                                    out bothPercentWithinId, out bothAreaWithInId, out amAverageIllumId, out pmAverageIllumId,
                                    out roomLevelId, out roomNameId, out roomAreaId, out roomNumberId);

            try
            {
                //select the fields we want to show in the schedule and add them in the correct order
                RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(),
                                     (int)MessageType.Information, false);

                // The scan order of schedulableFields does not affect the result, because slots
                // are chosen by id rather than by position.
                foreach (SchedulableField sf in schedulableFields)
                {
                    string sfName = sf.GetName(revitDocument);

                    if (sf.ParameterId == roomLevelId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.level] = sf;
                    else if (sf.ParameterId == roomNameId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.name] = sf;
                    else if (sf.ParameterId == roomNumberId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.number] = sf;
                    else if (sf.ParameterId == roomAreaId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.area] = sf;
                    else if (sf.ParameterId == includeDaylightingId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.includeInDaylighting] = sf;
                    else if (sf.ParameterId == automatedShadesId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.automatedShades] = sf;
                    else if (sf.ParameterId == amPercentWithinId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentWithinAM] = sf;
                    else if (sf.ParameterId == amAreaWithInId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaWithinAM] = sf;
                    else if (sf.ParameterId == amPercentAboveId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentAboveAM] = sf;
                    else if (sf.ParameterId == amAreaAboveId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaAboveAM] = sf;
                    else if (sf.ParameterId == amPercentBelowId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentBelowAM] = sf;
                    else if (sf.ParameterId == amAreaBelowId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaBelowAM] = sf;
                    else if (sf.ParameterId == pmPercentWithinId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentWithinPM] = sf;
                    else if (sf.ParameterId == pmAreaWithInId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaWithinPM] = sf;
                    else if (sf.ParameterId == pmPercentAboveId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentAbovePM] = sf;
                    else if (sf.ParameterId == pmAreaAboveId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaAbovePM] = sf;
                    else if (sf.ParameterId == pmPercentBelowId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentBelowPM] = sf;
                    else if (sf.ParameterId == pmAreaBelowId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaBelowPM] = sf;
                    else if (sf.ParameterId == bothPercentWithinId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.percentWithinBoth] = sf;
                    else if (sf.ParameterId == bothAreaWithInId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.areaWithinBoth] = sf;
                    else if (sf.ParameterId == amAverageIllumId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.averageIllumAM] = sf;
                    else if (sf.ParameterId == pmAverageIllumId)
                        schedulableFieldsToUse[(int)RoomScheduleFields.averageIllumPM] = sf;
                }

            }
            catch (Exception innerException)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, innerException.Message), (int)MessageType.Information, true);
            }

            return schedulableFieldsToUse;
        }


        /// <summary>
        /// Sets every out id to InvalidElementId. If the document has at least one room, it then
        /// reads that first room's parameters: the two base-class GUIDs, this class's result GUIDs,
        /// and the built-in level, name, number and area parameters. An id is replaced only when
        /// the room returns that parameter, so an empty model, or a room without a given shared
        /// parameter, keeps the invalid default.
        /// </summary>
        private void GetRoomScheduleFieldIds(out ElementId includeDaylightingId, out ElementId automatedShadesId,
                                               out ElementId amPercentWithinId, out ElementId amAreaWithInId,
                                               out ElementId amPercentAboveId, out ElementId amAreaAboveId,
                                               out ElementId amPercentBelowId, out ElementId amAreaBelowId,
                                               out ElementId pmPercentWithinId, out ElementId pmAreaWithInId,
                                               out ElementId pmPercentAboveId, out ElementId pmAreaAboveId,
                                               out ElementId pmPercentBelowId, out ElementId pmAreaBelowId,
                                               out ElementId bothPercentWithinId, out ElementId bothAreaWithInId,
                                               out ElementId amAverageIllumId, out ElementId pmAverageIllumId,
                                               out ElementId roomLevelId, out ElementId roomNameId,
                                               out ElementId roomAreaId, out ElementId roomNumberId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            //Find a parameter to return for the name if one of our Location project parameters that should NEVER be hidden
            includeDaylightingId = ElementId.InvalidElementId;
            // Every out parameter must be assigned before the method can return. InvalidElementId
            // marks a parameter that is not found below.
            automatedShadesId = ElementId.InvalidElementId;
            amPercentWithinId = ElementId.InvalidElementId;
            amAreaWithInId = ElementId.InvalidElementId;
            amPercentAboveId = ElementId.InvalidElementId;
            amAreaAboveId = ElementId.InvalidElementId;
            amPercentBelowId = ElementId.InvalidElementId;
            amAreaBelowId = ElementId.InvalidElementId;
            pmPercentWithinId = ElementId.InvalidElementId;
            pmAreaWithInId = ElementId.InvalidElementId;
            pmPercentAboveId = ElementId.InvalidElementId;
            pmAreaAboveId = ElementId.InvalidElementId;
            pmPercentBelowId = ElementId.InvalidElementId;
            pmAreaBelowId = ElementId.InvalidElementId;
            bothPercentWithinId = ElementId.InvalidElementId;
            bothAreaWithInId = ElementId.InvalidElementId;
            roomLevelId = ElementId.InvalidElementId;
            roomNameId = ElementId.InvalidElementId;
            roomAreaId = ElementId.InvalidElementId;
            roomNumberId = ElementId.InvalidElementId;
            amAverageIllumId = ElementId.InvalidElementId;
            pmAverageIllumId = ElementId.InvalidElementId;

            // RoomFilter selects room elements, and only the first one returned is inspected. The
            // ids therefore reflect whatever parameters that particular room carries.
            FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
            RoomFilter roomFilter = new RoomFilter();
            ICollection<Element> rooms = collector.WherePasses(roomFilter).ToElements();

            if (rooms.Count > 0)
            {
                Room room = rooms.First() as Room;

                Parameter parameter;

                // get_Parameter with a Guid looks up a shared parameter on the element and returns
                // null when it is absent. The parameter's Id is the value that a SchedulableField
                // exposes as ParameterId.
                parameter = room.get_Parameter(ScheduleUtilBase.includeInDaylighting);
                if (null != parameter)
                {
                    includeDaylightingId = parameter.Id;
                }

                parameter = room.get_Parameter(ScheduleUtilBase.automatedShades);
                if (null != parameter)
                {
                    automatedShadesId = parameter.Id;
                }

                parameter = room.get_Parameter(amPercentWithin);
                if (null != parameter)
                {
                    amPercentWithinId = parameter.Id;
                }

                parameter = room.get_Parameter(amAreaWithin);
                if (null != parameter)
                {
                    amAreaWithInId = parameter.Id;
                }

                parameter = room.get_Parameter(amPercentAbove);
                if (null != parameter)
                {
                    amPercentAboveId = parameter.Id;
                }

                parameter = room.get_Parameter(amAreaAbove);
                if (null != parameter)
                {
                    amAreaAboveId = parameter.Id;
                }

                parameter = room.get_Parameter(amPercentBelow);
                if (null != parameter)
                {
                    amPercentBelowId = parameter.Id;
                }

                parameter = room.get_Parameter(amAreaBelow);
                if (null != parameter)
                {
                    amAreaBelowId = parameter.Id;
                }

                parameter = room.get_Parameter(pmPercentWithin);
                if (null != parameter)
                {
                    pmPercentWithinId = parameter.Id;
                }

                parameter = room.get_Parameter(pmAreaWithin);
                if (null != parameter)
                {
                    pmAreaWithInId = parameter.Id;
                }

                parameter = room.get_Parameter(pmPercentAbove);
                if (null != parameter)
                {
                    pmPercentAboveId = parameter.Id;
                }

                parameter = room.get_Parameter(pmAreaAbove);
                if (null != parameter)
                {
                    pmAreaAboveId = parameter.Id;
                }

                parameter = room.get_Parameter(pmPercentBelow);
                if (null != parameter)
                {
                    pmPercentBelowId = parameter.Id;
                }

                parameter = room.get_Parameter(pmAreaBelow);
                if (null != parameter)
                {
                    pmAreaBelowId = parameter.Id;
                }

                parameter = room.get_Parameter(bothPercentWithin);
                if (null != parameter)
                {
                    bothPercentWithinId = parameter.Id;
                }

                parameter = room.get_Parameter(bothAreaWithin);
                if (null != parameter)
                {
                    bothAreaWithInId = parameter.Id;
                }

                parameter = room.get_Parameter(amAverageIllum);
                if (null != parameter)
                {
                    amAverageIllumId = parameter.Id;
                }

                parameter = room.get_Parameter(pmAverageIllum);
                if (null != parameter)
                {
                    pmAverageIllumId = parameter.Id;
                }

                // The built-in parameters are looked up by enum. These are the ids behind the
                // standard room level, name, number and area columns.
                parameter = room.get_Parameter(BuiltInParameter.ROOM_LEVEL_NAME);
                if (null != parameter)
                {
                    roomLevelId = parameter.Id;
                }

                parameter = room.get_Parameter(BuiltInParameter.ROOM_NAME);
                if (null != parameter)
                {
                    roomNameId = parameter.Id;
                }

                parameter = room.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                if (null != parameter)
                {
                    roomNumberId = parameter.Id;
                }

                parameter = room.get_Parameter(BuiltInParameter.ROOM_AREA);
                if (null != parameter)
                {
                    roomAreaId = parameter.Id;
                }
            }
        }


        /// <summary>
        /// Rebuilds the room schedule with clearSchedule set to true, refreshes its data and
        /// rewrites the header rows. It returns false only when an exception reaches this method. A
        /// null schedule from GetOrCreateDaylightingRoomSchedule still returns true, whereas
        /// UpdateDaylightingLevelSchedule returns false in that case.
        /// </summary>
        public bool UpdateDaylightingRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            bool bSuccess = true;
            try
            {
                // UI update requires that the schedule's GetTableData() be called
                ViewSchedule viewSchedule = GetOrCreateDaylightingRoomSchedule(runJobsInfo, true);

                if (viewSchedule != null)
                {
                    // RefreshData brings the schedule's table up to date with the model before
                    // UpdateScheduleHeader reads its header section.
                    viewSchedule.RefreshData();

                    UpdateScheduleHeader(viewSchedule, runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);
                }
            }
            catch (Exception outerException)
            {
                bSuccess = false;
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, outerException.Message), (int)MessageType.Information, true);
            }
            return bSuccess;
        }

        /// <summary>
        /// For sDA, SolarAccess and sDAinsight runs, an existing level schedule is emptied and,
        /// unless it is the active view, deleted. For every other type, the schedule is fetched or
        /// created, and its fields are added on every call, because the lookup is always passed
        /// true for clearing. Returns null when field setup rolls back.
        /// </summary>
        public ViewSchedule GetOrCreateDaylightingLevelSchedule(AnalysisType analysisType)
        {
            ViewSchedule viewSchedule = null;

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            //viewScheduleName is the name of the schedule to find in the project
            string viewScheduleName = string.Format(ThresholdResultsResources.ViewFloorScheduleName, ThresholdResultsResources.ViewNamePrefix);
            try
            {
                //get the schedule if it exists
                viewSchedule = ScheduleUtilBase.GetLARSchedule(revitDocument, viewScheduleName, true);

                // The analysis type alone decides whether this method builds the level schedule or
                // removes it.
                if (analysisType != AnalysisType.sDA &&
                   analysisType != AnalysisType.SolarAccess &&
                   analysisType != AnalysisType.sDAinsight)
                {
                    //if the schedule doesn't exist yet then create one
                    if (viewSchedule == null)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, 
                                             "Creating new Floor ViewSchedule.",
                                             (int)MessageType.Information, 
                                             false);

                        // No clear flag is needed here, because this branch adds fields to any
                        // non-null schedule.
                        viewSchedule = CreateFloorSchedule(viewScheduleName);
                    }

                    if (viewSchedule != null)
                    {
                        using (Transaction transaction = new Transaction(revitDocument,
                                                                         ThresholdResultsResources.AddFieldsToSchedule))
                        {
                            try
                            {
                                //start the schedule fields transaction here so that we don't bother with exceptions from trying to
                                //remove custom parameter from project if it still exists and fails to be removed
                                transaction.Start();


                                //get the schedulable fields in the project and pick ones we want to add, name, level, and area at a minimum
                                IList<SchedulableField> schedulableFields = viewSchedule.Definition.GetSchedulableFields();

                                ScheduleFieldId floorScheduleFieldId = new ScheduleFieldId(0); //Id of Floor Area Included for the filter

                                // Uses the same trimming rule as the room schedule: DaylightFactor
                                // drops the last FloorScheduleFields entry and other types drop
                                // the last two.
                                int numFloorScheduleFields = Enum.GetNames(typeof(FloorScheduleFields)).Length;
                                numFloorScheduleFields = analysisType == AnalysisType.DaylightFactor ? numFloorScheduleFields - 1 : numFloorScheduleFields - 2;

                                SchedulableField[] fields = GetFloorScheduleFields(schedulableFields);

                                FormatOptions areaFormatOptions = revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area);

                                // Stays field id 0 unless a field named by
                                // ResourcesNL.FloorAreaIncluded is added. The GreaterThan filter
                                // after the loop is built on this id.
                                ScheduleFieldId floorAreaIncludedFieldId = new ScheduleFieldId(0);

                                for (int cc = 0; cc < numFloorScheduleFields; ++cc)
                                {
                                    if (fields[cc] != null && null != fields[cc])
                                    {
                                        // DaylightFactor runs skip slots from percentWithinPM up
                                        // to, but not including, averageIllumAM, as the room
                                        // schedule does.
                                        if (analysisType == AnalysisType.DaylightFactor && (cc >= (int)FloorScheduleFields.percentWithinPM && cc < (int)FloorScheduleFields.averageIllumAM))
                                        {
                                            //treat this field as though it doesn't exist because we don't need to out put that info for DF analysis
                                            continue;
                                        }

                                        ScheduleField field = viewSchedule.Definition.AddField(fields[cc]);
                                        // Every column except slot 0 is right aligned. The percent
                                        // and ADF columns below are then centred.
                                        if (cc != 0)
                                        {
                                            field.HorizontalAlignment = ScheduleHorizontalAlignment.Right;
                                        }

                                        // In this range the parity test is the reverse of the room
                                        // schedule's. Odd slots are headed Percent, centred and
                                        // shown as fixed numbers. Even slots are headed Area and
                                        // use the document's area unit. Both kinds get width 0.05
                                        // and whole-number accuracy.
                                        if (cc >= (int)FloorScheduleFields.percentWithinAM && cc < (int)FloorScheduleFields.averageIllumAM)
                                        {
                                            field.GridColumnWidth = 0.05;
                                            FormatOptions formatOptions = field.GetFormatOptions();
                                            formatOptions.UseDefault = false;

                                            if (cc % 2 == 1)
                                            {
                                                 field.ColumnHeading = ThresholdResultsResources.Percent;
                                                 field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                                 formatOptions.SetUnitTypeId(UnitTypeId.Fixed);
                                            }
                                            else
                                            {
                                                 field.ColumnHeading = ThresholdResultsResources.Area;
                                                 formatOptions.SetUnitTypeId(areaFormatOptions.GetUnitTypeId());
                                                 formatOptions.SetSymbolTypeId(areaFormatOptions.GetSymbolTypeId());
                                            }

                                            if (formatOptions.CanSuppressTrailingZeros())
                                            {
                                                formatOptions.SuppressTrailingZeros = true;
                                            }
                                            formatOptions.Accuracy = 1;
                                            field.SetFormatOptions(formatOptions);
                                        }
                                        // Slots from averageIllumAM onward become ADF % columns
                                        // with the same settings as in the room schedule: width
                                        // 0.07, centred, fixed unit, one decimal place and
                                        // trailing zeros kept.
                                        if (cc >= (int)FloorScheduleFields.averageIllumAM)
                                        {
                                            field.GridColumnWidth = 0.07;
                                            field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                            FormatOptions formatOptions = field.GetFormatOptions();
                                            formatOptions.UseDefault = false;

                                            field.ColumnHeading = "ADF %";

                                            formatOptions.SetUnitTypeId(UnitTypeId.Fixed);

                                            if (formatOptions.CanSuppressTrailingZeros())
                                            {
                                                formatOptions.SuppressTrailingZeros = false;
                                            }
                                            formatOptions.Accuracy = 0.1;
                                            field.SetFormatOptions(formatOptions);
                                        }

                                        // The included and total floor-area fields are recognised
                                        // by their localised names. They get the document's area
                                        // unit and symbol, and are rounded to whole units. The
                                        // included field also supplies the id for the row filter.
                                        if (field.GetName().CompareTo(ResourcesNL.FloorAreaIncluded) == 0 || field.GetName().CompareTo(ResourcesNL.FloorAreaTotal) == 0)
                                        {
                                            FormatOptions formatOptions = field.GetFormatOptions();
                                            formatOptions.UseDefault = false;

                                            formatOptions.SetUnitTypeId(areaFormatOptions.GetUnitTypeId());
                                            formatOptions.SetSymbolTypeId(areaFormatOptions.GetSymbolTypeId());

                                            if (formatOptions.CanSuppressTrailingZeros())
                                            {
                                                formatOptions.SuppressTrailingZeros = true;
                                            }
                                            formatOptions.Accuracy = 1;
                                            field.SetFormatOptions(formatOptions);

                                            if (field.GetName().CompareTo(ResourcesNL.FloorAreaIncluded) == 0)
                                            {
                                                floorAreaIncludedFieldId = field.FieldId;
                                            }
                                        }

                                    }
                                }

                                // The first header group spans percentWithinAM to areaBelow. The
                                // PM group and the combined group are skipped for DaylightFactor
                                // runs. The combined group covers percentWithinBoth and the slot
                                // after it.
                                GroupHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinAM, (int)FloorScheduleFields.areaBelow, ThresholdResultsResources.AMThresholdResults);

                                if (analysisType != AnalysisType.DaylightFactor)
                                {
                                    GroupHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinPM, (int)FloorScheduleFields.areaBelowPM, ThresholdResultsResources.PMThresholdResults);
                                    GroupHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinBoth, (int)FloorScheduleFields.percentWithinBoth+1, ThresholdResultsResources.BothThresholdResults);
                                }


                                // Sub-headers pair each percent slot with its matching area slot
                                // under within, above and below. The PM pairs use the slot named
                                // areaNamePM for the within area.
                                GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinAM, (int)FloorScheduleFields.areaWithIn, ThresholdResultsResources.WithinThreshold);
                                GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentAboveAM, (int)FloorScheduleFields.areaAbove, ThresholdResultsResources.AboveThreshold);
                                GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentBelowAM, (int)FloorScheduleFields.areaBelow, ThresholdResultsResources.BelowThreshold);

                                if (analysisType != AnalysisType.DaylightFactor)
                                {
                                    GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinPM, (int)FloorScheduleFields.areaNamePM, ThresholdResultsResources.WithinThreshold);
                                    GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentAbovePM, (int)FloorScheduleFields.areaAbovePM, ThresholdResultsResources.AboveThreshold);
                                    GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentBelowPM, (int)FloorScheduleFields.areaBelowPM, ThresholdResultsResources.BelowThreshold);

                                    GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.percentWithinBoth, (int)FloorScheduleFields.areaWithInBoth, ThresholdResultsResources.WithinThreshold);
                                }
                                else
                                {
                                    // DaylightFactor runs get a single "ADF" sub-header over
                                    // averageIllumAM instead of the PM and combined sub-headers.
                                    GroupSubHeaders(ref viewSchedule, (int)FloorScheduleFields.averageIllumAM, (int)FloorScheduleFields.averageIllumAM, "ADF");
                                }

                                //get the level we are filtering to just show our project AND that we only want daylighting visible
                                ScheduleFilter scheduleFilter = new ScheduleFilter(floorAreaIncludedFieldId,
                                                                                   ScheduleFilterType.GreaterThan,
                                                                                   0.0);

                                // The filter built above keeps only rows whose floor area included
                                // is greater than 0.0, which hides levels with no included area.
                                // It is added only when the definition allows filtering, and it is
                                // not checked against a filter limit.
                                if (viewSchedule.Definition.CanFilter() == true)
                                {
                                    viewSchedule.Definition.AddFilter(scheduleFilter);
                                }

                                // Committing saves the fields, header groups and filter together.
                                // Any exception before this point sends control to the rollback
                                // below.
                                transaction.Commit();
                            }
                            catch (Exception inner)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name,
                                                     (int)MessageType.Information, false);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, inner.Message), (int)MessageType.Information, true);
                                transaction.RollBack();
                                viewSchedule = null;
                            }
                        }
                    }
                    else
                    {
                        // Reached when both the lookup and CreateFloorSchedule return null. The
                        // method then returns null.
                        RDALogger.LogMessage(RDALogger.MainLog, 
                                             "Existing schedule null: " + viewScheduleName,
                                             (int)MessageType.Information, 
                                             false);
                    }
                }
                else if (analysisType == AnalysisType.sDA || analysisType == AnalysisType.SolarAccess || analysisType == AnalysisType.sDAinsight)
                {
                    // An existing level schedule first has all its fields cleared. It is deleted
                    // only when the active view's name differs from the schedule name, so the view
                    // open on screen is emptied rather than deleted.
                    if (viewSchedule != null)
                    {
                        using (Transaction transaction = new Transaction(revitDocument,
                                                                     ThresholdResultsResources.DeleteOldFloorSchedule))
                        {
                            transaction.Start();
                            viewSchedule.Definition.ClearFields();

                            if (revitDocument.ActiveView.Name.CompareTo(viewScheduleName) != 0)
                            {
                                // Requirement is to delete the schedule if it is not the active view.
                                revitDocument.Delete(viewSchedule.Id);
                            }

                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception outerException)
            {
                // Failures from the lookup, from creation or from the removal transaction are
                // logged here at Error level, whereas the room method logs the same kind of
                // failure as Information.
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name,
                                     (int)MessageType.Information, false);
                RDALogger.LogMessage(RDALogger.MainLog, outerException.Message, (int)MessageType.Error, true);
            }

            return viewSchedule;
        }



        /// <summary>
        /// Works like GetRoomScheduleFields, but indexes the array by FloorScheduleFields and takes
        /// its ids from the first level. Slots with no match stay null, and a scan exception is
        /// logged before the partly filled array is returned.
        /// </summary>
        private SchedulableField[] GetFloorScheduleFields(IList<SchedulableField> schedulableFields)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            int numDaylightingFloorScheduleFields = Enum.GetNames(typeof(FloorScheduleFields)).Length;
            SchedulableField[] schedulableFieldToUse = new SchedulableField[numDaylightingFloorScheduleFields];

            ElementId floorAreaIncludedId, totalFloorAreaId,
                      amPercentWithinId, amAreaWithInId, amPercentAboveId, amAreaAboveId, amPercentBelowId, amAreaBelowId,
                      pmPercentWithinId, pmAreaWithInId, pmPercentAboveId, pmAreaAboveId, pmPercentBelowId, pmAreaBelowId,
                      bothPercentWithinId, bothAreaWithInId, amAverageIllumId, pmAverageIllumId,
                      levelNameId;

            // Ids are read once from the first level. Any parameter that level lacks leaves its
            // slot empty.
            GetFloorScheduleFieldIds(out floorAreaIncludedId, out totalFloorAreaId,
                                     out amPercentWithinId, out amAreaWithInId, out amPercentAboveId, out amAreaAboveId, out amPercentBelowId, out amAreaBelowId,
                                     out pmPercentWithinId, out pmAreaWithInId, out pmPercentAboveId, out pmAreaAboveId, out pmPercentBelowId, out pmAreaBelowId,
                                     out bothPercentWithinId, out bothAreaWithInId, out amAverageIllumId, out pmAverageIllumId,
                                     out levelNameId);

            try
            {
                //select the fields we want to show in the schedule and add them in the correct order
                RDALogger.LogMessage(RDALogger.MainLog, "Floor SchedulableFields: " + schedulableFields.Count.ToString(),
                                     (int)MessageType.Information, false);

                foreach (SchedulableField sf in schedulableFields)
                {
                    // The level name is checked first, then floor area included and total floor
                    // area, then the result parameters. Each schedulable field fills at most one
                    // slot.
                    if (sf.ParameterId == levelNameId)
                    {
                        //level name
                        schedulableFieldToUse[(int)FloorScheduleFields.levelName] = sf;
                    }
                    else if (sf.ParameterId == floorAreaIncludedId)
                    {
                        //total building floor area
                        schedulableFieldToUse[(int)FloorScheduleFields.floorAreaIncluded] = sf;
                    }
                    else if (sf.ParameterId == totalFloorAreaId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.totalFloorArea] = sf;
                    }
                    else if (sf.ParameterId == amPercentWithinId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentWithinAM] = sf;
                    }
                    else if (sf.ParameterId == amAreaWithInId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaWithIn] = sf;
                    }
                    else if (sf.ParameterId == amPercentAboveId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentAboveAM] = sf;
                    }
                    else if (sf.ParameterId == amAreaAboveId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaAbove] = sf;
                    }
                    else if (sf.ParameterId == amPercentBelowId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentBelowAM] = sf;
                    }
                    else if (sf.ParameterId == amAreaBelowId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaBelow] = sf;
                    }
                    else if (sf.ParameterId == pmPercentWithinId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentWithinPM] = sf;
                    }
                    else if (sf.ParameterId == pmAreaWithInId)
                    {
                        // The PM within-area parameter is placed in the slot named areaNamePM, and
                        // the PM within sub-header group ends on that slot.
                        schedulableFieldToUse[(int)FloorScheduleFields.areaNamePM] = sf;
                    }
                    else if (sf.ParameterId == pmPercentAboveId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentAbovePM] = sf;
                    }
                    else if (sf.ParameterId == pmAreaAboveId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaAbovePM] = sf;
                    }
                    else if (sf.ParameterId == pmPercentBelowId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentBelowPM] = sf;
                    }
                    else if (sf.ParameterId == pmAreaBelowId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaBelowPM] = sf;
                    }
                    else if (sf.ParameterId == bothPercentWithinId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.percentWithinBoth] = sf;
                    }
                    else if (sf.ParameterId == bothAreaWithInId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.areaWithInBoth] = sf;
                    }
                    else if (sf.ParameterId == amAverageIllumId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.averageIllumAM] = sf;
                    }
                    else if (sf.ParameterId == pmAverageIllumId)
                    {
                        schedulableFieldToUse[(int)FloorScheduleFields.averageIllumPM] = sf;
                    }
                }

            }
            catch (Exception innerException)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, innerException.Message), (int)MessageType.Information, true);
            }

            return schedulableFieldToUse;
        }




        /// <summary>
        /// Sets every out id to InvalidElementId. If the document has any Level, it reads the first
        /// level's shared result parameters, floor-area parameters and built-in name. An id is
        /// replaced only when that level returns the parameter, so a model with no levels leaves
        /// every id invalid.
        /// </summary>
        private void GetFloorScheduleFieldIds(out ElementId floorAreaIncludedId, out ElementId totalFloorAreaId,
                                              out ElementId amPercentWithinId, out ElementId amAreaWithInId,
                                              out ElementId amPercentAboveId, out ElementId amAreaAboveId,
                                              out ElementId amPercentBelowId, out ElementId amAreaBelowId,
                                              out ElementId pmPercentWithinId, out ElementId pmAreaWithInId,
                                              out ElementId pmPercentAboveId, out ElementId pmAreaAboveId,
                                              out ElementId pmPercentBelowId, out ElementId pmAreaBelowId,
                                              out ElementId bothPercentWithinId, out ElementId bothAreaWithInId,
                                              out ElementId amAverageIllumId, out ElementId pmAverageIllumId,
                                              out ElementId levelNameId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, (int)MessageType.Method, false);
            //Find a parameter to return for the name if one of our Location project parameters that should NEVER be hidden
            floorAreaIncludedId = ElementId.InvalidElementId;
            // Every out parameter must be assigned before the method can return. InvalidElementId
            // marks a parameter that is not found on the level below.
            totalFloorAreaId = ElementId.InvalidElementId;
            amPercentWithinId = ElementId.InvalidElementId;
            amAreaWithInId = ElementId.InvalidElementId;
            amPercentAboveId = ElementId.InvalidElementId;
            amAreaAboveId = ElementId.InvalidElementId;
            amPercentBelowId = ElementId.InvalidElementId;
            amAreaBelowId = ElementId.InvalidElementId;
            pmPercentWithinId = ElementId.InvalidElementId;
            pmAreaWithInId = ElementId.InvalidElementId;
            pmPercentAboveId = ElementId.InvalidElementId;
            pmAreaAboveId = ElementId.InvalidElementId;
            pmPercentBelowId = ElementId.InvalidElementId;
            pmAreaBelowId = ElementId.InvalidElementId;
            bothPercentWithinId = ElementId.InvalidElementId;
            bothAreaWithInId = ElementId.InvalidElementId;
            levelNameId = ElementId.InvalidElementId;
            amAverageIllumId = ElementId.InvalidElementId;
            pmAverageIllumId = ElementId.InvalidElementId;

            FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
            // OfClass(Level) gathers all levels, but only the first one returned is inspected. A
            // parameter present on other levels but missing from that one is not found.
            IList<Element> floors = collector.OfClass(typeof(Level)).ToElements();

            if (floors.Count > 0)
            {
                Level floor = floors.First() as Level;

                Parameter parameter;

                // floorAreaIncluded and totalFloorArea are read only here, which is why they
                // appear in the level schedule and not in the room schedule.
                parameter = floor.get_Parameter(floorAreaIncluded);
                if (null != parameter)
                {
                    floorAreaIncludedId = parameter.Id;
                }

                parameter = floor.get_Parameter(totalFloorArea);
                if (null != parameter)
                {
                    totalFloorAreaId = parameter.Id;
                }

                parameter = floor.get_Parameter(amPercentWithin);
                if (null != parameter)
                {
                    amPercentWithinId = parameter.Id;
                }

                parameter = floor.get_Parameter(amAreaWithin);
                if (null != parameter)
                {
                    amAreaWithInId = parameter.Id;
                }

                parameter = floor.get_Parameter(amPercentAbove);
                if (null != parameter)
                {
                    amPercentAboveId = parameter.Id;
                }

                parameter = floor.get_Parameter(amAreaAbove);
                if (null != parameter)
                {
                    amAreaAboveId = parameter.Id;
                }

                parameter = floor.get_Parameter(amPercentBelow);
                if (null != parameter)
                {
                    amPercentBelowId = parameter.Id;
                }

                parameter = floor.get_Parameter(amAreaBelow);
                if (null != parameter)
                {
                    amAreaBelowId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmPercentWithin);
                if (null != parameter)
                {
                    pmPercentWithinId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmAreaWithin);
                if (null != parameter)
                {
                    pmAreaWithInId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmPercentAbove);
                if (null != parameter)
                {
                    pmPercentAboveId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmAreaAbove);
                if (null != parameter)
                {
                    pmAreaAboveId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmPercentBelow);
                if (null != parameter)
                {
                    pmPercentBelowId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmAreaBelow);
                if (null != parameter)
                {
                    pmAreaBelowId = parameter.Id;
                }

                parameter = floor.get_Parameter(bothPercentWithin);
                if (null != parameter)
                {
                    bothPercentWithinId = parameter.Id;
                }

                parameter = floor.get_Parameter(bothAreaWithin);
                if (null != parameter)
                {
                    bothAreaWithInId = parameter.Id;
                }

                parameter = floor.get_Parameter(amAverageIllum);
                if (null != parameter)
                {
                    amAverageIllumId = parameter.Id;
                }

                parameter = floor.get_Parameter(pmAverageIllum);
                if (null != parameter)
                {
                    pmAverageIllumId = parameter.Id;
                }

                // LEVEL_NAME is the built-in parameter for the level's name. Its id fills the
                // levelName slot.
                parameter = floor.get_Parameter(BuiltInParameter.LEVEL_NAME);
                if (null != parameter)
                {
                    levelNameId = parameter.Id;
                }
            }
        }

        /// <summary>
        /// Builds or removes the level schedule according to the analysis type, refreshes its data
        /// and rewrites its header rows. It returns false when no schedule comes back or when an
        /// exception reaches this method. For the three removal types it returns false when no
        /// schedule existed.
        /// </summary>
        public bool UpdateDaylightingLevelSchedule(AnalysisRunInfoLive runJobsInfo, double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            bool bSuccess = true;
            try
            {
                ViewSchedule viewSchedule = GetOrCreateDaylightingLevelSchedule(runJobsInfo.AnalysisType);

                if (viewSchedule != null)
                {
                    viewSchedule.RefreshData();
                    UpdateScheduleHeader(viewSchedule, runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);
                }
                else
                {
                    bSuccess = false;
                }
            }
            catch (Exception outerException)
            {
                bSuccess = false;
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, outerException.Message), (int)MessageType.Information, true);
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes three text rows into the schedule's header section. They hold the run name,
        /// analysis label and location; the whole-building percentages with thresholds or the
        /// average; and the sky or weather values. Rows are inserted only when the header is too
        /// short, so repeated updates overwrite the same rows. An exception here is not caught in
        /// this method and reaches the calling Update method.
        /// </summary>
        private void UpdateScheduleHeader(ViewSchedule schedule, AnalysisRunInfoLive runJobsInfo, double withinPercent1, double withinPercent2, double withinPercents, double average1, double average2)
        {
            // The table data is read before the transaction starts. Its header section is then
            // edited inside the transaction.
            TableData td = schedule.GetTableData();

            using (Transaction t = new Transaction(revitDocument, ThresholdResultsResources.UpdateThresholdResults))
            {
                t.Start();

                string timeOne = string.Empty;
                string timeTwo = string.Empty;

                // The irradiance values stay 0 and the times stay empty unless there are exactly
                // two environments. In that case the weather row shows zeros next to blank times.
                double D90AM_GLOBHoriz = 0;
                double D90AM_DirNormAmount = 0;
                double D90AM_DiffuseHoriz = 0;

                double D90PM_GLOBHoriz = 0;
                double D90PM_DirNormAmount = 0;
                double D90PM_DiffuseHoriz = 0;

                int indexAM = 0;
                int indexPM = 1;

                List<Environment> environments = runJobsInfo.Environments;

                // LEED date formatting is used only for LEED2009 or LEEDv40 runs whose times were
                // not defined by the user.
                bool bLEED = (runJobsInfo.UserDefinedTimes == false) && (runJobsInfo.AnalysisType == AnalysisType.LEED2009 || runJobsInfo.AnalysisType == AnalysisType.LEEDv40);

                if (environments.Count == 2)
                {
                    // The sky model type is taken from the first environment and applied to both
                    // time strings.
                    string skyModelType = environments[0].SkyModel.Type;
                    Environment env_AM = environments[indexAM];
                    Environment env_PM = environments[indexPM];

                    timeOne = env_AM.Time;
                    timeTwo = env_PM.Time;

                    timeOne = ResultsDataUtil.GetDateTimeStringFormatted(timeOne, bLEED, skyModelType, false);
                    timeTwo = ResultsDataUtil.GetDateTimeStringFormatted(timeTwo, bLEED, skyModelType, false);

                    // The GHI, DNI and DHI of each environment's sky model feed the weather row,
                    // with PM values taken from index 1 and AM values from index 0.
                    D90PM_GLOBHoriz = env_PM.SkyModel.GHI;
                    D90PM_DirNormAmount = env_PM.SkyModel.DNI;
                    D90PM_DiffuseHoriz = env_PM.SkyModel.DHI;

                    D90AM_GLOBHoriz = env_AM.SkyModel.GHI;
                    D90AM_DirNormAmount = env_AM.SkyModel.DNI;
                    D90AM_DiffuseHoriz = env_AM.SkyModel.DHI;
                }
                // startRow is the row after the header's first row, and the three text rows are
                // written at startRow, startRow+1 and startRow+2. For example, with FirstRowNumber
                // 0 and a one-row header, rows are inserted at 1, 2 and 3 in turn. A header that
                // already has four rows is simply overwritten.
                TableSectionData tsd = td.GetSectionData(SectionType.Header);
                int startRow = tsd.FirstRowNumber + 1;
                int column = tsd.FirstColumnNumber;

                if (tsd.NumberOfRows <= 1)
                {
                    tsd.InsertRow(startRow);
                }

                // N0 with en-US rounds to a whole number and uses a comma as the group separator,
                // whatever the user's culture. For example, 57.6 becomes "58%" and 1234.6 becomes
                // "1,235%".
                string strWithinPercent1 = withinPercent1.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")) + "%";
                string strWithinPercent2 = withinPercent2.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")) + "%";
                string strWithinPercents = withinPercents.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")) + "%";

                string headingStringLocation = string.Empty;
                string headingStringResults = string.Empty;
                string weatherString = string.Empty;

                string runName = runJobsInfo.UserRunName;
                // A non-empty run name gets a colon and two spaces so it reads as a prefix. An
                // empty or null name stays as it is and adds nothing when concatenated.
                runName = string.IsNullOrEmpty(runName) ? runName : runName+":  ";

                string locationStr = runJobsInfo.PlaceNameOnSubmit;

                // A place name made of exactly two comma-separated numbers is treated as
                // coordinates and shortened to two decimals in invariant culture. For example,
                // "12.3456,-45.6789" becomes "12.35, -45.68". Any other text, or parts that fail
                // to parse, is used unchanged.
                if (locationStr.Split(',').Count() == 2)
                {
                    double lat, lon;

                    if (double.TryParse(locationStr.Split(',')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) &&
                        double.TryParse(locationStr.Split(',')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                    {
                        locationStr = lat.ToString("F2", CultureInfo.InvariantCulture) + ", " + lon.ToString("F2", CultureInfo.InvariantCulture);
                    }
                }

                headingStringLocation = string.Format(ThresholdResultsResources.WholeBuildingNameLocnForSchedule,
                                                                  locationStr);

                // Only Custom, LEED2009, LEEDv40 and DaylightFactor get the run name and analysis
                // label prefixed. Any other type shows the location heading alone.
                switch (runJobsInfo.AnalysisType)
                {
                    case (AnalysisType.Custom):
                        {
                            headingStringLocation = runName + ThresholdResultsResources.CustomAnalysis + headingStringLocation;
                            break;
                        }
                    case (AnalysisType.LEED2009):
                        {
                            headingStringLocation = runName + ThresholdResultsResources.LEED2009 + headingStringLocation;
                            break;
                        }
                    case (AnalysisType.LEEDv40):
                        {
                            headingStringLocation = runName + ThresholdResultsResources.LEEDv40 + headingStringLocation;
                            break;
                        }
                    case (AnalysisType.DaylightFactor):
                        {
                            headingStringLocation = runName + ThresholdResultsResources.DaylightFactor + headingStringLocation;
                            break;
                        }
                }
                // The first text row goes in the header's first column at startRow.
                tsd.SetCellText(startRow, column, headingStringLocation);
                   
                //Write the study info in the schedule
                if (runJobsInfo.AnalysisType == AnalysisType.Custom)
                {
                    // Thresholds under 50 are shown with one decimal and those of 50 or more with
                    // none. The second pair is each threshold multiplied by 0.092903, still
                    // rounded according to the unscaled value. For example, min 25 gives "25.0"
                    // and 2.322575 gives "2.3", while max 500 gives "500" and 46.4515 gives "46".
                    // No culture is passed, so the current culture's decimal separator is used.
                    string minString = runJobsInfo.MinThreshold < 50 ? runJobsInfo.MinThreshold.ToString("F1") : runJobsInfo.MinThreshold.ToString("F0");
                    string maxString = runJobsInfo.MaxThreshold < 50 ? runJobsInfo.MaxThreshold.ToString("F1") : runJobsInfo.MaxThreshold.ToString("F0");
                    double minStringM = runJobsInfo.MinThreshold * 0.092903;
                    double maxStringM = runJobsInfo.MaxThreshold * 0.092903;
                    string minStringMStr = runJobsInfo.MinThreshold < 50 ? minStringM.ToString("F1") : minStringM.ToString("F0");
                    string maxStringMStr = runJobsInfo.MaxThreshold < 50 ? maxStringM.ToString("F1") : maxStringM.ToString("F0");
                    
                    // Custom
                    string formattedStr = ThresholdResultsResources.CustomWholeBuildingResultsForSchedule;
                    // The Custom resource is filled in this order: first time, its percentage,
                    // second time, its percentage, the combined percentage, the two thresholds,
                    // then their scaled values.
                    headingStringResults = string.Format(formattedStr, 
                                                          timeOne, strWithinPercent1, timeTwo, strWithinPercent2, strWithinPercents, 
                                                          minString, maxString, minStringMStr, maxStringMStr);
                }
                else if (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor)
                {
                    // Uses the same under-50 rule as the Custom branch: 2.5 shows as "2.5" and 80
                    // shows as "80".
                    string minStr = runJobsInfo.MinThreshold < 50 ? runJobsInfo.MinThreshold.ToString("F1") : runJobsInfo.MinThreshold.ToString("F0");
                    string maxStr = runJobsInfo.MaxThreshold < 50 ? runJobsInfo.MaxThreshold.ToString("F1") : runJobsInfo.MaxThreshold.ToString("F0");

                    string formattedDFStr = ThresholdResultsResources.DaylightFactorWholeBuildingResultsForSchedule;

                    // DaylightFactor results show the first percentage, the threshold range and
                    // average1 to one decimal place.
                    headingStringResults = string.Format(formattedDFStr, strWithinPercent1,
                                                         minStr, maxStr, average1.ToString("F1"));

                }
                else
                {
                    // All other types show the two single-time percentages followed by the
                    // combined one.
                    headingStringResults = string.Format(ThresholdResultsResources.WholeBuildingResultsForSchedule,
                                                         strWithinPercent1, strWithinPercent2, strWithinPercents);
                }
                
                // Row startRow+1 is inserted only when the header has two rows or fewer, so a
                // second update does not add another row.
                if (tsd.NumberOfRows <= 2)
                {
                    tsd.InsertRow(startRow + 1);
                }
                tsd.SetCellText(startRow + 1, column, headingStringResults);

                if (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor)
                {
                    // DaylightFactor runs show only the weather title resource, with no times or
                    // irradiance values.
                    weatherString = ThresholdResultsResources.WeatherDataTitleDF;
                }
                else
                {
                    // Weather
                    string strWeatherData = ThresholdResultsResources.WeatherDataTitle;
                    // Each time is followed by that environment's GHI, DNI and DHI, formatted by
                    // the WeatherDataFormat resource. The two halves are then joined with "  &  "
                    // after the weather title.
                    string str_timeOne = timeOne + " " + string.Format(ThresholdResultsResources.WeatherDataFormat,
                                                                            D90AM_GLOBHoriz, D90AM_DirNormAmount, D90AM_DiffuseHoriz);
                    string str_timeTwo = timeTwo + " " + string.Format(ThresholdResultsResources.WeatherDataFormat,
                                                                            D90PM_GLOBHoriz, D90PM_DirNormAmount, D90PM_DiffuseHoriz);

                    weatherString = strWeatherData + str_timeOne + "  &  " + str_timeTwo;
                }
                // Row startRow+2 is inserted only when the header has three rows or fewer, so the
                // weather row also stays a single row across updates.
                if (tsd.NumberOfRows <= 3)
                {
                    tsd.InsertRow(startRow + 2);
                }
                tsd.SetCellText(startRow + 2, column, weatherString);

                // Committing saves all three header rows together. If an exception occurs first,
                // the using block disposes the transaction without committing, which Revit treats
                // as a rollback.
                t.Commit();
            }
        }
    }


}
