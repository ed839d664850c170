/*
 * Builds and updates a Revit room schedule that reports solar access results per room.
 * GetOrCreateSchedule looks up the schedule by name or creates it. When the schedule is new, or a
 * clear is requested, one transaction adds columns, sets their widths and alignment, groups two
 * headings and adds level filters. GetRoomScheduleFields matches schedulable fields to enum slots
 * by comparing parameter ids, which GetRoomScheduleFieldIds reads from the first room in the
 * inherited revitDocument. UpdateSolarAccessRoomSchedule rebuilds the schedule this way, refreshes
 * its data, then writes three header rows in a second transaction.
 */
using Autodesk.Revit.DB;
using InsightRaaS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ThresholdResults;

namespace ThresholdResults
{
  public class SolarAccessScheduleUtil : ScheduleUtilBase
  {
    #region Parameter Ids
    /// <summary>
    /// The Hours Val Above Threshold Guid 
    /// </summary>
    public static Guid hourValAboveThreshold = new Guid("e0c838e1-16b0-4423-a2ba-fb154dea3a85");

    /// <summary>
    /// The hour above threshold Guid
    /// </summary>
    public static Guid hourAboveThreshold = new Guid("ea018003-67ae-4bcf-97ed-edecf28788ea");

    /// <summary>
    /// The Passed Guid 
    /// </summary>
    public static Guid passed = new Guid("6a1ccf5e-a23f-446e-a3a6-350b8b8a1a7c");

    /// <summary>
    /// Indexes for fields to be pulled into a schedule
    /// </summary>
    public enum RoomScheduleFields : int
    {
      /// <summary>
      /// Each value is both a slot in the array from GetRoomScheduleFields and the order columns
      /// are added in. The array is sized by the member count (8), so adding or reordering members
      /// changes column order and the indexes passed to GroupHeaders.
      /// </summary>
      level = 0,
      name,
      number,
      area,
      includeInDaylighting,
      hours,
      passed,
      /// <summary>
      /// Gets an array slot, but GetOrCreateSchedule skips this index, so it never becomes a
      /// column.
      /// </summary>
      hoursVal         //this is not shown in schedule
    }

    /// <summary>
    /// Creates the solar access schedule utility
    /// </summary>
    /// <param name="document">The Revit document</param>
    /// <param name="threshold">The minimum threshold</param>
    public SolarAccessScheduleUtil(Document document, int threshold)
      : base(document)
    {
      this.minThreshold = threshold;
    }
    #endregion

    /// <summary>
    /// ViewSchedule Columns:
    /// 0 Level - text left
    /// 1 Name - text left
    /// 2 Number - text center
    /// 3 Area - area right
    /// 4 Include in Daylight Analysis - text center
    /// 5 Hours - text center
    /// 6 Pass - text left
    /// 7 HoursVal (hidden)
    /// </summary>
    /// <param name="clearSchedule"></param>
    /// <returns>The solar access room schedule</returns>
    public ViewSchedule GetOrCreateSchedule(bool clearSchedule)
    {
      ViewSchedule ret = null;
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, eLogLevelType.MethodStart);
      try
      {
        string scheduleName = string.Format(ThresholdResultsResources.SolarAccessRoomScheduleName, ThresholdResultsResources.ViewNamePrefix);
        // A null result means no usable schedule by this name, which leads to creation below.
        ret = GetLARSchedule(revitDocument, scheduleName, clearSchedule);
        if (ret == null)
        {
          RDALogger.LogMessage(RDALogger.MainLog, "Creating new Room ViewSchedule.", eLogLevelType.DebugInfo);
          ret = CreateRoomSchedule(scheduleName);

          // A newly created schedule has no fields yet, so it must go through the field-adding
          // branch.
          clearSchedule = true;
        }

        // An existing schedule with clearSchedule false is returned unchanged.
        if ((ret != null) && (true == clearSchedule))
        {
          using (Transaction trans = new Transaction(revitDocument, ThresholdResultsResources.AddFieldsToSchedule))
          {
            try
            {
              trans.Start();

              IList<SchedulableField> schedulableFields = ret.Definition.GetSchedulableFields();

              RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), eLogLevelType.DebugInfo);

              // Slots stay null for any parameter not found on the first room, and those columns
              // are skipped below.
              SchedulableField[] fields = GetRoomScheduleFields(schedulableFields);

              // Falls back to field id 0 unless the level field is matched by name below; the
              // level filters are built on this id.
              ScheduleFieldId levelFieldId = new ScheduleFieldId(0);

              int FieldsCount = fields.Count();

              RDALogger.LogMessage(RDALogger.MainLog, "Adding " + FieldsCount.ToString() + " fields to schedule.", eLogLevelType.DebugInfo);

              FormatOptions formatOptions = revitDocument.GetUnits().GetFormatOptions(SpecTypeId.Area);

              // Columns are added in enum order. A skipped slot shifts later columns left: if the
              // number field is null, area becomes the third column.
              for (int i = 0; i < FieldsCount; i++)
              {
                if (i == (int)RoomScheduleFields.hoursVal)   //this is not shown in schedule
                {
                  continue;
                }

                if (fields[i] == null)
                {
                  continue;
                }
                ScheduleField field = ret.Definition.AddField(fields[i]);

                if (RoomScheduleFields.number == (RoomScheduleFields)i || RoomScheduleFields.area == (RoomScheduleFields)i)
                {
                  // Widths are in Revit internal length units; 6/100 gives 0.06.
                  field.GridColumnWidth = 6.0 / 100.0;
                }
                if (RoomScheduleFields.includeInDaylighting == (RoomScheduleFields)i)
                {
                  field.GridColumnWidth = 7.0 / 100.0;
                }

                if (RoomScheduleFields.level == (RoomScheduleFields)i || RoomScheduleFields.name == (RoomScheduleFields)i || RoomScheduleFields.passed == (RoomScheduleFields)i)
                {
                  field.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                  if (RoomScheduleFields.passed == (RoomScheduleFields)i)
                  {
                    field.ColumnHeading = ThresholdResultsResources.SchedulePassHeading;
                  }
                  // Only a field whose name matches the Level resource string sets the filter
                  // field id; otherwise filters use id 0.
                  if (field.GetName().CompareTo(ThresholdResultsResources.Level) == 0)   //level is stored as same parameter in data utils and RevitRaaSData, so use the field from RevitRaaS
                  {
                    levelFieldId = field.FieldId;
                  }
                }
                else
                {
                  if (RoomScheduleFields.number == (RoomScheduleFields)i
                    || RoomScheduleFields.includeInDaylighting == (RoomScheduleFields)i
                    || RoomScheduleFields.hours == (RoomScheduleFields)i)
                  {
                    field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;

                    if (RoomScheduleFields.hours == (RoomScheduleFields)i)
                    {
                      field.ColumnHeading = ThresholdResultsResources.SolarAccessScheduleHoursHeading;
                    }
                  }
                  else
                  {
                    field.HorizontalAlignment = ScheduleHorizontalAlignment.Right;
                  }
                }
              }
              // The indexes are enum positions (5 and 6), which match column positions only when
              // every earlier field was added.
              GroupHeaders(ref ret, (int)RoomScheduleFields.hours, (int)RoomScheduleFields.passed, ThresholdResultsResources.HoursDirectSolarResults);

              try
              {
                if (null != dataUtil)
                {
                  // Each level returned here gets a NotEqual filter, so rooms on levels without
                  // results drop out of the schedule.
                  ICollection<ElementId> levelIds = dataUtil.GetLevelIdsWithoutResults(true);

                  if (levelIds.Count() > 0)
                  {
                    if (levelIds.Count() > 8)
                    {
                      RDALogger.LogMessage(RDALogger.MainLog, string.Format("{0} levelIds without results. Clipping level filter to 8 items", levelIds.Count()), eLogLevelType.DebugInfo);
                    }
                    // With 10 such levels, only the first 8 are tried, and fewer are added if the
                    // definition already holds filters, because of the count check below.
                    foreach (var levelId in levelIds.Take(8))  // you can have 8 max filters total
                    {
                      Level l = revitDocument.GetElement(levelId) as Level;
                      ScheduleFilter sf = new ScheduleFilter(levelFieldId, ScheduleFilterType.NotEqual, levelId);
                      if (ret.Definition.CanFilter() && ret.Definition.GetFilterCount() < 8)
                      {
                        ret.Definition.AddFilter(sf);
                      }
                    }
                  }
                }
                else
                {
                  RDALogger.LogMessage(RDALogger.MainLog, "No results to create Room filter in " + MethodBase.GetCurrentMethod().Name, eLogLevelType.DebugInfo);
                }
              }
              catch (Exception e)
              {
                // A filter failure is only logged; the transaction still commits, so the added
                // columns are kept.
                RDALogger.LogMessage(RDALogger.MainLog, "**Inner Filter exception in " + MethodBase.GetCurrentMethod().Name, eLogLevelType.DebugInfo);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), eLogLevelType.DebugInfo, true);
              }

              trans.Commit();
            }
            catch (Exception e)
            {
              RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name, eLogLevelType.DebugInfo);
              RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), eLogLevelType.DebugInfo, true);
              // Any other failure while setting up fields undoes the whole transaction, and null
              // is returned.
              trans.RollBack();
              ret = null;
            }
          }  //transaction
        }
        else
        {
          RDALogger.LogMessage(RDALogger.MainLog, "Existing schedule null or we're not clearing the schedule: " + ret?.Name, eLogLevelType.DebugInfo);
        }
      }
      catch
      {
        // Swallows the error and returns whatever ret held when it was thrown.
        RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name, eLogLevelType.DebugInfo);
      }

      return ret;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="schedulableFields">Obtain field Ids needed to create schedule</param>
    /// <returns></returns>
    protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, eLogLevelType.MethodStart);

      // Sized from the enum member count, so every enum value has a slot.
      int numFields = Enum.GetNames(typeof(RoomScheduleFields)).Length;

      SchedulableField[] fields = new SchedulableField[numFields];

      // Each id stays InvalidElementId when there are no rooms or the first room lacks that
      // parameter.
      GetRoomScheduleFieldIds(out ElementId includeDaylightingId,
                              out ElementId hoursValAboveThresholdId,
                              out ElementId hoursAboveThresholdId,
                              out ElementId passedId,
                              out ElementId roomLevelId,
                              out ElementId roomNameId,
                              out ElementId roomAreaId,
                              out ElementId roomNumberId);

      try
      {
        RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), eLogLevelType.DebugInfo);

        // The else-if chain puts each field into at most one slot; a later field with the same
        // parameter id overwrites an earlier one.
        foreach (SchedulableField sf in schedulableFields)
        {
          string sfName = sf.GetName(revitDocument);
          if (sf.ParameterId == roomLevelId)
          {
            fields[(int)RoomScheduleFields.level] = sf;
          }
          else if (sf.ParameterId == roomNameId)
          {
            fields[(int)RoomScheduleFields.name] = sf;
          }
          else if (sf.ParameterId == roomNumberId)
          {
            fields[(int)RoomScheduleFields.number] = sf;
          }
          else if (sf.ParameterId == roomAreaId)
          {
            fields[(int)RoomScheduleFields.area] = sf;
          }
          else if (sf.ParameterId == includeDaylightingId)
          {
            fields[(int)RoomScheduleFields.includeInDaylighting] = sf;
          }
          else if (sf.ParameterId == hoursValAboveThresholdId)
          {
            fields[(int)RoomScheduleFields.hoursVal] = sf;
          }
          else if (sf.ParameterId == hoursAboveThresholdId)
          {
            fields[(int)RoomScheduleFields.hours] = sf;
          }
          else if (sf.ParameterId == passedId)
          {
            fields[(int)RoomScheduleFields.passed] = sf;
          }
        }
      }
      catch { }

      return fields;
    }

    /// <summary>
    /// Parameter ids are read from the first room only. Other rooms are assumed to carry the same
    /// parameters, which schedule columns need anyway.
    /// </summary>
    private void GetRoomScheduleFieldIds(out ElementId includeDaylightingId,
      out ElementId hoursValAboveThresholdId,
      out ElementId hoursAboveThresholdId,
      out ElementId passedId,
      out ElementId roomLevelId,
      out ElementId roomNameId,
      out ElementId roomAreaId,
      out ElementId roomNumberId)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, eLogLevelType.MethodStart);

      includeDaylightingId = ElementId.InvalidElementId;
      hoursValAboveThresholdId = ElementId.InvalidElementId;
      hoursAboveThresholdId = ElementId.InvalidElementId;
      passedId = ElementId.InvalidElementId;
      roomLevelId = ElementId.InvalidElementId;
      roomNameId = ElementId.InvalidElementId;
      roomAreaId = ElementId.InvalidElementId;
      roomNumberId = ElementId.InvalidElementId;

      FilteredElementCollector collector = new FilteredElementCollector(revitDocument);

      Autodesk.Revit.DB.Architecture.RoomFilter roomFilter = new Autodesk.Revit.DB.Architecture.RoomFilter();

      ICollection<Autodesk.Revit.DB.Element> roomElements = (collector.WherePasses(roomFilter).ToElements());

      if (roomElements.Count > 0)
      {
        // RoomFilter only passes rooms, so this cast yields a Room.
        Autodesk.Revit.DB.Architecture.Room room = roomElements.First() as Autodesk.Revit.DB.Architecture.Room;
        Autodesk.Revit.DB.Parameter parameter = room.get_Parameter(ScheduleUtilBase.includeInDaylighting);
        if (parameter != null)
        {
          includeDaylightingId = parameter.Id;
        }

        parameter = room.get_Parameter(hourValAboveThreshold);
        if (parameter != null)
        {
          hoursValAboveThresholdId = parameter.Id;
        }
        parameter = room.get_Parameter(hourAboveThreshold);
        if (parameter != null)
        {
          hoursAboveThresholdId = parameter.Id;
        }
        parameter = room.get_Parameter(passed);
        if (parameter != null)
        {
          passedId = parameter.Id;
        }
        parameter = room.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID);
        if (parameter != null)
        {
          roomLevelId = parameter.Id;
        }
        parameter = room.get_Parameter(BuiltInParameter.ROOM_NAME);
        if (parameter != null)
        {
          roomNameId = parameter.Id;
        }
        parameter = room.get_Parameter(BuiltInParameter.ROOM_NUMBER);
        if (parameter != null)
        {
          roomNumberId = parameter.Id;
        }
        parameter = room.get_Parameter(BuiltInParameter.ROOM_AREA);
        if (parameter != null)
        {
          roomAreaId = parameter.Id;
        }
      }
    }

    /// <summary>
    /// Update steps to perform a summary of thresholding passing statistics 
    /// </summary>
    /// <param name="percentPassed"></param>
    /// <returns></returns>
    public bool UpdateSolarAccessRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentPassed)
    {
      bool ret = true;

      try
      {
        // Passing true always rebuilds the columns and filters before the header is written.
        ViewSchedule schedule = GetOrCreateSchedule(true);
        if (null != schedule)
        {
          // Refreshes data before the header is changed in its own transaction.
          schedule.RefreshData();
          UpdateScheduleHeader(schedule, runJobsInfo, percentPassed);
        }
      }
      catch
      {
        // False only when an exception escapes here. GetOrCreateSchedule catches its own errors,
        // so a null schedule still returns true.
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Writes up to three text rows in the schedule's header section under the title row, inserting
    /// rows when the section is too short, inside one transaction.
    /// </summary>
    private void UpdateScheduleHeader(ViewSchedule schedule, AnalysisRunInfoLive runJobsInfo, double percentPassed)
    {
      TableData tableData = schedule.GetTableData();

      using (Transaction t = new Transaction(revitDocument, ThresholdResultsResources.UpdateThresholdResults))
      {
        t.Start();

        TableSectionData tableSectionData = tableData.GetSectionData(SectionType.Header);

        // Row offsets below are relative to this row, which is the one after the title.
        int iRow = tableSectionData.FirstRowNumber + 1;               //top row is table name
        int iColumn = tableSectionData.FirstColumnNumber;

        // Ensures the first text row exists. This runs for every analysis type, even though text
        // is written only for solar access.
        if (tableSectionData.NumberOfRows <= 1)
        {
          tableSectionData.InsertRow(iRow);
        }

        // Rounds to a whole number with en-US grouping: 72.6 gives "73" and 1234.5 gives "1,235".
        string actualPercentPassedStr = percentPassed.ToString("N0", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));

        string headlineStr = string.Empty;
        string wholeBldgPercentStr = string.Empty;
        string legendStr = string.Empty;

        if (runJobsInfo.AnalysisType == AnalysisType.SolarAccess)
        {
          string runName = runJobsInfo.UserRunName;
          if (!string.IsNullOrEmpty(runName))
          {
            // The separator is added only for a non-empty name, so an unnamed run shows just the
            // place.
            runName += ":  ";
          }
          string placename = runJobsInfo.PlaceNameOnSubmit;
          // A place name made of two numbers is treated as latitude,longitude and shortened to two
          // decimals: "47.6062,-122.3321" becomes "47.61, -122.33". Any other text is kept as it
          // is.
          if (placename.Split(',').Count() == 2)
          {
            if (Double.TryParse(placename.Split(',')[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lat)
            && Double.TryParse(placename.Split(',')[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double lon))
            {
              placename = lat.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ", " + lon.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            }
          }

          headlineStr = string.Format(ThresholdResultsResources.SolarAccessNameLocnForSchedule, runName, placename);
          tableSectionData.SetCellText(iRow, iColumn, headlineStr);

          if (tableSectionData.NumberOfRows <= 2)
          {
            // Inserts the second row only when the section does not already have it, so repeated
            // updates overwrite the same rows instead of adding more.
            tableSectionData.InsertRow(iRow+1);
          }

          wholeBldgPercentStr = string.Format(ThresholdResultsResources.SolarAccessWholeBuildingForSchedule, actualPercentPassedStr);
          tableSectionData.SetCellText(iRow+1, iColumn, wholeBldgPercentStr);

          var envs = runJobsInfo.Environments;

          if (tableSectionData.NumberOfRows <= 3)
          {
            tableSectionData.InsertRow(iRow + 2);
          }
          // The legend needs at least two environments. The date and start hour come from the
          // first one, and the end hour comes from the last. With fewer, legendStr stays empty.
          if (envs.Count >= 2)
          {
            var startEnv = envs[0];
            string startTimeStr = ResultsDataUtil.GetHourStringFormatted(startEnv.Time);
            string analysisDate = ResultsDataUtil.GetDateStringFormatted(startEnv.Time, true);
            var endEnv = envs[envs.Count - 1];
            string endTimeStr = ResultsDataUtil.GetHourStringFormatted(endEnv.Time);

            legendStr = string.Format(ThresholdResultsResources.SolarAccessSubHeadingSchedule, 
                                      analysisDate,
                                      startTimeStr,
                                      endTimeStr,
                                      runJobsInfo.SolarAccessMinimumNmHours
                                      );
          }
          // Written even when empty, which clears any legend text left from an earlier run.
          tableSectionData.SetCellText(iRow + 2, iColumn, legendStr);
        }
        // Commits the header edits; for other analysis types only the row insertion above is
        // committed.
        t.Commit();
      }
    }
  }
}
