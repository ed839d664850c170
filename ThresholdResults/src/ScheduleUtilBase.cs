/*
 * Finds, renames, deletes and creates Revit schedule views for floor and room results. Static
 * helpers find a schedule by name, delete one unless it is the active view or has dependents, and
 * move legacy schedule names onto the current name. That migration runs inside one transaction,
 * which the helpers commit and restart after each change. Subclasses choose room schedule fields
 * through the abstract method and use the protected creation and header-grouping helpers.
 * Thresholds and the data util are shared state that callers set through properties.
 * DeleteSchedule and RenameOrDeleteOldSchedule must be given a transaction that is already
 * started, because they commit and restart it.
 */
namespace ThresholdResults
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Base for schedule builders. It keeps the Revit document given to the constructor, plus the
    /// thresholds and data util that callers assign later. Subclasses decide which room fields
    /// appear.
    /// </summary>
    public abstract class ScheduleUtilBase
    {
        /// <summary>
        /// Shared static identifier, declared without readonly, so an assignment anywhere changes
        /// it for every user of the class.
        /// </summary>
        public static Guid automatedShades = new Guid("802d45c2-a2aa-471b-8c5d-89f6e5bae3a7");

        public static Guid includeInDaylighting = new Guid("786856c9-690d-4618-84b7-61da7c9a8e2e");

        /// <summary>
        /// Implemented by subclasses to choose, from the schedulable fields passed in, the fields a
        /// room schedule should use.
        /// </summary>
        protected abstract SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields);

        /// <summary>
        /// Set once by the constructor; every instance helper below creates its elements and
        /// transactions in this document.
        /// </summary>
        protected Document revitDocument;
        /// <summary>
        /// The two thresholds are only stored here. Nothing in this class checks that min is below
        /// max or reads either value.
        /// </summary>
        protected double minThreshold;
        protected double maxThreshold;
        /// <summary>
        /// Null until a caller assigns DataUtil; this class never sets or reads it itself.
        /// </summary>
        protected ResultsDataUtil dataUtil;

        /// <summary>
        /// Only the document is set here, so the thresholds stay 0 and DataUtil stays null until
        /// their setters run.
        /// </summary>
        public ScheduleUtilBase(Document document)
        {
            this.revitDocument = document;
        }
             
        public ResultsDataUtil DataUtil
        {
            get { return dataUtil; }
            set { dataUtil = value; }
        }

        public double MinThreshold
        {
            get { return this.minThreshold; }
            set { this.minThreshold = value; }
        }

        public double MaxThreshold
        {
            get { return this.maxThreshold; }
            set { this.maxThreshold = value; }
        }

        /// <summary>
        /// Scans every ViewSchedule in the document and returns the first whose name matches.
        /// Returns null when nothing matches or when any step throws. With clearSchedule it opens
        /// its own transaction, so it must be called while no other transaction is running on the
        /// document.
        /// </summary>
        public static ViewSchedule GetLARSchedule(Document document, string scheduleName, bool clearSchedule = false)
        {           
            ViewSchedule returnSchedule = null;

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);

            try
            {
                var collector = new FilteredElementCollector(document);

                var filteredElements = collector.OfClass(typeof(ViewSchedule)).ToElements();

                RDALogger.LogMessage(RDALogger.MainLog, $"- {filteredElements.Count} ViewSchedules", 1, false);

                foreach (Element element in filteredElements)
                {
                    // Null entries are logged and skipped, so one bad element does not stop the
                    // scan.
                    if (null != element)
                    {
                        // string.CompareTo uses a current-culture comparison, not an ordinal one,
                        // so matching follows culture rules rather than raw characters.
                        if (element.Name.CompareTo(scheduleName) == 0)
                        {
                            // Clearing removes every field but keeps the schedule element, so the
                            // caller can rebuild its columns on the same view.
                            if (clearSchedule)
                            {
                                // Clear the fields first
                                using (Transaction trans = new Transaction(document, ThresholdResultsResources.DeleteOldRoomSchedule))
                                {
                                    trans.Start();

                                    // Clear fields from schedule
                                    (element as ViewSchedule).Definition.ClearFields();

                                    trans.Commit();
                                }
                            }
                            // Only the first match is used; any later schedules with the same name
                            // are ignored.
                            returnSchedule = element as ViewSchedule;
                            break;
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, $"* Null ViewSchedule found", 1, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while clearing also lands here, before returnSchedule is assigned, so
                // the caller gets null rather than a half-cleared schedule.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 1, true);
            }

            return returnSchedule;
        }


        /// <summary>
        /// Expects trans to be started by the caller. Nothing happens when the schedule is null or
        /// shares the active view's name. With checkDependencies it also does nothing while the
        /// schedule has dependent views or monitored local elements. With checkDependencies false
        /// it deletes regardless of dependents.
        /// </summary>
        public static void DeleteSchedule(Document revitDocument, ViewSchedule schedule, Transaction trans, bool checkDependencies = true)
        {
            if (schedule != null)
            {
                // The check compares names, not ids, so any schedule whose name equals the active
                // view's name is kept.
                if (revitDocument.ActiveView.Name.CompareTo(schedule.Name) == 0)
                {
                    // We cannot delete an active view.  User needs to close schedule
                    // before we can (or will) delete it.
                }
                else if (!checkDependencies || (checkDependencies && schedule.GetDependentViewIds().Count() == 0 && schedule.GetMonitoredLocalElementIds().Count() == 0))
                {
                    // The restart right after deletion keeps this delete permanent. A later
                    // failure in the caller rolls back only the work done after this point, and
                    // the caller still holds a started transaction.
                    revitDocument.Delete(schedule.Id);

                    // Commit now that we deleted the schedule, then start a new transaction.
                    trans.Commit();
                    trans.Start();
                }
            }
        }

        /// <summary>
        /// Returns true only when a schedule was renamed. A deletion, or no match at all, returns
        /// false. The caller must pass a started transaction and a collector already narrowed to
        /// ViewSchedule.
        /// </summary>
        public static bool RenameOrDeleteOldSchedule(Document doc, FilteredElementCollector viewFilter, string oldScheduleName, string newScheduleName, bool renameOk, Transaction trans)
        {
            // look for the old schedule; and rename it
            bool schedFound = false;

            var existingSchedules = from element in viewFilter
                                    where element.Name == oldScheduleName
                                    select element;
            
            // Cast throws if any match is not a ViewSchedule, which is why callers narrow the
            // collector with OfClass first.
            List<ViewSchedule> schedules = existingSchedules.Cast<ViewSchedule>().ToList();

            if (schedules.Any())
            {
                // Only the first schedule with the old name is handled; further duplicates stay
                // untouched.
                var schedule = schedules.First();

                if (null != schedule)
                {
                    // Callers pass renameOk false once a schedule with the new name exists, which
                    // prevents two views from ending up with the same name.
                    if (renameOk)
                    {
                        schedule.Name = newScheduleName;
                        schedFound = true;

                        // Go ahead and commit now that we have renamed
                        trans.Commit();
                        // Same commit-and-restart pattern as DeleteSchedule: the rename survives
                        // even if a later step fails.
                        trans.Start();
                    }
                    else
                    {
                        ScheduleUtilBase.DeleteSchedule(doc, schedule, trans);
                    }
                }
            }

            return schedFound;
        }

        /// <summary>
        /// Nuke old daylighting schedule versions
        /// </summary>
        public static void NukeOldFloorSchedules(Document revitDocument, bool includingNew = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);

            // Need to check for an existing schedule from v2013 with the same name

            bool existingScheduleFound = false;

            string newScheduleName = string.Format(ThresholdResultsResources.ViewFloorScheduleName, ThresholdResultsResources.ViewNamePrefix);

            FilteredElementCollector viewFilter = new FilteredElementCollector(revitDocument);
            // OfClass narrows the collector itself; the LINQ queries below enumerate that narrowed
            // collector, not the list returned here.
            viewFilter.OfClass(typeof(ViewSchedule)).ToElements();

            using (Transaction trans = new Transaction(revitDocument, ThresholdResultsResources.DeleteOldFloorSchedule))
            {
                trans.Start();
            
            // The empty catch discards any exception and skips the remaining steps and the final
            // Commit. Changes already committed by the helpers stay; disposing the uncommitted
            // transaction drops only what happened after the last restart.
            try
            {
                    var existingSchedules = from element in viewFilter
                                            where element.Name == newScheduleName
                                            select element;

                    List<ViewSchedule> schedules = existingSchedules.Cast<ViewSchedule>().ToList();

                    if (schedules.Any())
                    {
                        var schedule = schedules.First();

                        if (null != schedule)
                        {
                            // Set even when includingNew then deletes this schedule; includingNew
                            // alone already forces every later call to delete.
                            existingScheduleFound = true;

                            if (includingNew)
                            {
                                ScheduleUtilBase.DeleteSchedule(revitDocument, schedule, trans);
                            }
                        }
                    }
 
                    // Old v2012 LEED 2009 schedule name
                    bool renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.LEED2009FloorScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    // Once any rename succeeds, the flag stays true, so later legacy names are
                    // deleted instead of competing for the same name.
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2012 SDA-ASE 2012 schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, string.Format(ThresholdResultsResources.SdaAseFloorScheduleName, ThresholdResultsResources.ViewNamePrefix0), newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 SDA-ASE schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.SdaAseFloorScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 DA View Schedule schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.ViewFloorScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 DA View Schedule schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.ViewFloorScheduleName1, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    trans.Commit();
            }                   
            catch
            {
            }           
            finally
            {
                // The collector is disposed before the using block disposes the transaction.
                viewFilter.Dispose();
            }
        }
        }

        /// <summary>
        /// Nuke old daylighting schedule versions
        /// </summary>
        public static void NukeOldRoomSchedules(Document revitDocument, bool includingNew = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);

            // Need to check for an existing schedule from v2013 with the same name

            bool existingScheduleFound = false;

            // Anything with this name will work for deletion
            string newScheduleName = string.Format(ThresholdResultsResources.ViewRoomScheduleName, ThresholdResultsResources.ViewNamePrefix);

            FilteredElementCollector viewFilter = new FilteredElementCollector(revitDocument);
            viewFilter.OfClass(typeof(ViewSchedule)).ToElements();

            using (Transaction trans = new Transaction(revitDocument, ThresholdResultsResources.DeleteOldRoomSchedule))
            {
                trans.Start();

                try
                {
                    var existingSchedules = from element in viewFilter
                                            where element.Name == newScheduleName
                                            select element;

                    List<ViewSchedule> schedules = existingSchedules.Cast<ViewSchedule>().ToList();

                    if (schedules.Any())
                    {
                        var schedule = schedules.First();

                        if (null != schedule)
                        {
                            existingScheduleFound = true;

                            if (includingNew)
                            {
                                ScheduleUtilBase.DeleteSchedule(revitDocument, schedule, trans);
                            }
                        }
                    }

                    // Old v2012 LEED 2009 schedule name
                    bool renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.LEED2009RoomScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    // After this call, a renamed legacy schedule carries newScheduleName, so the
                    // later queries for the other old names cannot pick it up again.
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 DA View Schedule schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.ViewRoomScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 DA View Schedule schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.ViewRoomScheduleName1, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Old v2013 SolarAccess schedule name
                    renamed = ScheduleUtilBase.RenameOrDeleteOldSchedule(revitDocument, viewFilter, ThresholdResultsResources.SolarAccessRoomScheduleName0, newScheduleName, !existingScheduleFound && !includingNew, trans);
                    existingScheduleFound = renamed || existingScheduleFound;

                    // Reached only when no step threw; otherwise the transaction is disposed
                    // uncommitted.
                    trans.Commit();
                }
                catch
                {
                }               
                finally
                {
                    // Disposes the collector whether or not the migration completed.
                    viewFilter.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a Levels-category schedule named viewName inside its own transaction. Returns
        /// null when creation or naming fails, because the inner catch rolls back. A name already
        /// used by another view ends up there, so old schedules are normally removed first.
        /// </summary>
        protected ViewSchedule CreateFloorSchedule(string viewName)
        {
            ViewSchedule returnedSchedule = null;

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0, false);

            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, "Creating new ViewSchedule.", 0, false);

                using Transaction trans = new Transaction(this.revitDocument);
                trans.Start(ThresholdResultsResources.CreateLEED2009FloorSchedule);
            
            try
            {            
                    returnedSchedule = ViewSchedule.CreateSchedule(this.revitDocument, new ElementId(BuiltInCategory.OST_Levels));
                    returnedSchedule.Name = viewName;
                    RDALogger.LogMessage(RDALogger.MainLog, "ViewSchedule Name is " + returnedSchedule.Name, 0, false);
                    trans.Commit();
                }
                catch (Exception ex)
                {                
                    RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
                    trans.RollBack();
                    returnedSchedule = null;
                }               
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as Start throwing while another
                // transaction is already open; returnedSchedule is still null then.
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
            }

            return returnedSchedule;
        }

        /// <summary>
        /// Same flow as CreateFloorSchedule, but the schedule covers the Rooms category. It returns
        /// null on any failure.
        /// </summary>
        protected ViewSchedule CreateRoomSchedule(string viewName)
        {
            ViewSchedule returnedSchedule = null;

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0, false);

            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, "Creating new ViewSchedule.", 0, false);

                using Transaction trans = new Transaction(this.revitDocument);
                trans.Start(ThresholdResultsResources.CreateLARSchedule);
            
            try
            {
                    // Created with no fields; subclasses are expected to add fields after this
                    // returns.
                    returnedSchedule = ViewSchedule.CreateSchedule(this.revitDocument, new ElementId(BuiltInCategory.OST_Rooms));
                    returnedSchedule.Name = viewName;
                    RDALogger.LogMessage(RDALogger.MainLog, "ViewSchedule Name is " + returnedSchedule.Name, 0, false);
                    trans.Commit();              
            }               
                catch (Exception ex)
                {                 
                    RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
                    trans.RollBack();
                    returnedSchedule = null;    
                }
            }
            catch (Exception ex)
            {                
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
            }
            return returnedSchedule;
        }

        /// <summary>
        /// Groups header row 0 across columns start to end inclusive; for example, start 2 and end
        /// 4 put columns 2, 3 and 4 under groupText. If CanGroupHeaders refuses, such as for an
        /// overlap or out-of-range columns, the call silently does nothing. It changes the
        /// document, so an open transaction is required.
        /// </summary>
        protected void GroupHeaders(ref ViewSchedule schedule, int start, int end, string groupText)
        {            
            if (schedule.CanGroupHeaders(0, start, 0, end))
            {             
                schedule.GroupHeaders(0, start, 0, end, groupText);
            }           
        }

        /// <summary>
        /// Same as GroupHeaders but on header row 1, the row directly under the top header row; a
        /// refused range is skipped without any error.
        /// </summary>
        protected void GroupSubHeaders(ref ViewSchedule schedule, int start, int end, string groupText)
        {
            if (schedule.CanGroupHeaders(1, start, 1, end))
            {                
                schedule.GroupHeaders(1, start, 1, end, groupText);
            }
        }
    }
}
