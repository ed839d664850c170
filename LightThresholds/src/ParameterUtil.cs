// The add-in's shared-parameter setup: writes the add-in's shared
// parameter file (in the Lighting Analysis folder), creates its groups and definitions with the names
// (ResourcesNL) and GUIDs (the schedule utilities) that ThresholdResults reads, binds them as instance
// parameters to rooms, floors and levels, and gives rooms their default values.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ThresholdResults;

namespace LightThresholds
{
    /// <summary>
    /// Creates and binds the add-in's shared parameters, then fills rooms with starting values.
    /// Each private factory builds a SharedParameterGroup that describes a file group, its
    /// definitions (name, GUID, spec), the categories to bind to and the properties group, and the
    /// two public setup methods pass an array of these to SetupSharedParameters. That method points
    /// the application at the add-in's own shared parameter file and finds or creates each group
    /// and definition. It binds each definition as an instance parameter inside one transaction,
    /// then restores the previous file name whatever happens. SetLARRoomDefaultValues depends on
    /// those bindings: it writes only parameters a room already has that hold no value, so it never
    /// overwrites existing results.
    /// </summary>
    public class ParameterUtil
    {
        /// <summary>
        /// Only the file name is fixed; SetupSharedParameters joins it to the default LA path, so
        /// every call reads and extends the same file and finds the definitions made by earlier
        /// calls by name.
        /// </summary>
        private const string SharedParameterFileName = "LightThresholdsSharedParameters.txt";

        /// <summary>
        /// One shared parameter: its name, GUID and data type.
        /// </summary>
        private class SharedParameter
        {
            /// <summary>
            /// Name is both the definition name in the file and the name SetDefault looks up on a
            /// room, so the two agree and defaults reach the bound parameter.
            /// </summary>
            public string Name;
            /// <summary>
            /// Applied only when the group has no definition of this name; a definition already in
            /// the file keeps whatever GUID it was created with.
            /// </summary>
            public Guid Guid;
            /// <summary>
            /// Data type for new definitions; it also decides which SetDefault overload fits, e.g.
            /// Int.Integer takes the int overload and Text the string one.
            /// </summary>
            public ForgeTypeId Spec;

            public SharedParameter(string name, Guid guid, ForgeTypeId spec)
            {
                Name = name;
                Guid = guid;
                Spec = spec;
            }
        }

        /// <summary>
        /// A group of the shared parameter file and the categories its parameters are bound to.
        /// </summary>
        private class SharedParameterGroup
        {
            /// <summary>
            /// Group name inside the shared parameter file; looked up first and created only when
            /// absent, so repeated setup reuses one group.
            /// </summary>
            public string Name;
            /// <summary>
            /// All of a group's parameters are bound to the same set, e.g. LeedResults binds each
            /// of its twenty parameters to rooms, floors and levels together.
            /// </summary>
            public BuiltInCategory[] Categories;
            /// <summary>
            /// Passed as the third argument of ParameterBindings.Insert, which places the bound
            /// parameters under this group in element properties.
            /// </summary>
            public ForgeTypeId ParameterGroup;
            /// <summary>
            /// Definitions are created or reused in array order, each bound with the group's
            /// categories.
            /// </summary>
            public SharedParameter[] Parameters;
        }

        /// <summary>
        /// Source of the Application whose SharedParametersFilename is swapped during setup and
        /// whose Create factory builds the category sets and bindings.
        /// </summary>
        private readonly UIApplication uiApp;
        /// <summary>
        /// The model that receives the bindings and whose rooms get default values; every change to
        /// it runs inside a ModelUtil transaction.
        /// </summary>
        private readonly Document document;

        public ParameterUtil(UIApplication uiApp, Document document)
        {
            this.uiApp = uiApp;
            this.document = document;
        }

        /// <summary>
        /// Binds the room inputs and the illuminance results (rooms, floors, levels) of the LEED,
        /// daylighting and daylight-factor analyses.
        /// </summary>
        public bool SetupSharedParametersForLeed()
        {
            // Three groups: room inputs, results on rooms, floors and levels, and the two area
            // totals on levels only; all three are set up in one transaction.
            return SetupSharedParameters(new[] { LeedInputs(), LeedResults(), LeedFloorTotals() });
        }

        /// <summary>
        /// Binds the room inputs and the sDA/ASE and solar access room results.
        /// </summary>
        public bool SetupSharedParametersForAggregateResults()
        {
            // Both public setups include LeedInputs, so whichever runs first creates the two input
            // definitions and the other finds them by name.
            return SetupSharedParameters(new[] { LeedInputs(), AggregateResults() });
        }

        /// <summary>
        /// Gives every room a value for the bound parameters that have none: rooms are included in
        /// daylighting without automated shades, results start empty.
        /// </summary>
        public void SetLARRoomDefaultValues(bool isLEED, bool isSA, bool isASE, bool isSDA)
        {
            // Rooms are collected into a list before the transaction starts; the loop below only
            // edits their parameters.
            ICollection<Element> rooms = new FilteredElementCollector(document).WherePasses(new RoomFilter()).ToElements();

            // One transaction covers every room, so the writes for all rooms are ended together by
            // a single EndModify call, either the normal one or the one in the catch block.
            Transaction t = ModelUtil.StartModify(document, LightThresholdsResources.SetRoomParams);
            try
            {
                foreach (Element room in rooms)
                {
                    // Yes/No parameters store integers, hence the int overload with 1 and 0; a
                    // room whose value the user already set keeps it.
                    SetDefault(room, ResourcesNL.DaylightingText, 1);
                    SetDefault(room, ResourcesNL.AutomatedShadesText, 0);

                    // The four flags are checked independently, so any combination is valid; with
                    // all of them false only the two inputs above are set.
                    if (isLEED)
                    {
                        // The nine percent results take -1.0 and the area and average results
                        // below take 0.0; both literals are doubles, matching the Number and Area
                        // specs in LeedResults, and the two lists together cover all twenty of its
                        // parameters.
                        foreach (string name in new[] { ResourcesNL.AMPercentWithin, ResourcesNL.AMPercentAbove, ResourcesNL.AMPercentBelow,
                                                        ResourcesNL.PMPercentWithin, ResourcesNL.PMPercentAbove, ResourcesNL.PMPercentBelow,
                                                        ResourcesNL.BothPercentWithin, ResourcesNL.EitherPercentAbove, ResourcesNL.EitherPercentBelow })
                        {
                            SetDefault(room, name, -1.0);
                        }
                        foreach (string name in new[] { ResourcesNL.AMAreaWithin, ResourcesNL.AMAreaAbove, ResourcesNL.AMAreaBelow,
                                                        ResourcesNL.PMAreaWithin, ResourcesNL.PMAreaAbove, ResourcesNL.PMAreaBelow,
                                                        ResourcesNL.BothAreaWithin, ResourcesNL.EitherAreaAbove, ResourcesNL.EitherAreaBelow,
                                                        ResourcesNL.AMAverage, ResourcesNL.PMAverage })
                        {
                            SetDefault(room, name, 0.0);
                        }
                    }
                    // Integer results get -1 through the int overload and their text companions an
                    // empty string through the string overload, following the Int.Integer and Text
                    // specs in AggregateResults.
                    if (isSDA)
                    {
                        SetDefault(room, ResourcesNL.RoomPercentValSDAPass, -1);
                        SetDefault(room, ResourcesNL.RoomPercentSDAPass, string.Empty);
                        SetDefault(room, ResourcesNL.SDAPass, string.Empty);
                        SetDefault(room, ResourcesNL.RoomPercentValBothPass, -1);
                        SetDefault(room, ResourcesNL.RoomPercentBothPass, string.Empty);
                        SetDefault(room, ResourcesNL.BothPass, string.Empty);
                    }
                    // Each flag's block covers one slice of AggregateResults: six sDA, three ASE
                    // and three solar access parameters, twelve in all.
                    if (isASE)
                    {
                        SetDefault(room, ResourcesNL.RoomPercentValASEFail, -1);
                        SetDefault(room, ResourcesNL.RoomPercentASEFail, string.Empty);
                        SetDefault(room, ResourcesNL.ASEFail, string.Empty);
                    }
                    // Without a prior aggregate setup these names are not on rooms,
                    // LookupParameter returns null and SetDefault writes nothing.
                    if (isSA)
                    {
                        SetDefault(room, ResourcesNL.RoomHoursValAboveSolarAccess, -1);
                        SetDefault(room, ResourcesNL.RoomHoursAboveSolarAccess, string.Empty);
                        SetDefault(room, ResourcesNL.RoomPassedSolarAccess, string.Empty);
                    }
                }
                // Reached only when every room was processed without an exception.
                ModelUtil.EndModify(document, t);
            }
            catch (Exception ex)
            {
                // The exception is logged and the transaction ended through EndModify with true,
                // but it is neither rethrown nor returned, unlike SetupSharedParameters, which
                // returns false.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                ModelUtil.EndModify(document, t, true);
            }
        }

        private bool SetupSharedParameters(SharedParameterGroup[] groups)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
            // Stays true unless the catch block runs; it is the caller's only sign of failure.
            bool success = true;
            Application app = uiApp.Application;
            // The user's current shared parameter file name, kept so the finally block can restore
            // it; the application points at the add-in's file only for the length of this call.
            string previousFile = app.SharedParametersFilename;

            // The transaction opens before any file work, so an exception while creating or
            // opening the file also goes through the catch path that ends it.
            Transaction t = ModelUtil.StartModify(document, LightThresholdsResources.SetRoomParams);
            try
            {
                string path = Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), SharedParameterFileName);
                // An empty file is written when none exists, so the path assigned below names a
                // file that OpenSharedParameterFile can open and then fill with groups.
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, string.Empty);
                }
                app.SharedParametersFilename = path;
                DefinitionFile definitionFile = app.OpenSharedParameterFile();

                foreach (SharedParameterGroup group in groups)
                {
                    // Found by name or created; new groups and definitions go into the add-in's
                    // file, not the user's, because the file name was swapped above.
                    DefinitionGroup definitionGroup = definitionFile.Groups.get_Item(group.Name) ?? definitionFile.Groups.Create(group.Name);

                    // A fresh set per group, built from the document's own categories, so each
                    // group binds only to the categories it lists.
                    CategorySet categories = app.Create.NewCategorySet();
                    foreach (BuiltInCategory category in group.Categories)
                    {
                        categories.Insert(document.Settings.Categories.get_Item(category));
                    }

                    foreach (SharedParameter parameter in group.Parameters)
                    {
                        // The lookup is by name only; e.g. if the file already has a definition
                        // with this name but another GUID, that definition is bound as it is and
                        // parameter.Guid is not applied.
                        Definition definition = definitionGroup.Definitions.get_Item(parameter.Name);
                        if (definition == null)
                        {
                            ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(parameter.Name, parameter.Spec);
                            // The fixed GUID goes on the options so the new definition is created
                            // with it instead of a newly generated one.
                            options.GUID = parameter.Guid;
                            definition = definitionGroup.Definitions.Create(options);
                        }
                        // false when the parameter is already bound, with these same categories
                        document.ParameterBindings.Insert(definition, app.Create.NewInstanceBinding(categories), group.ParameterGroup);
                    }
                }
                // Reached only after every group and parameter was processed, so all bindings of
                // the call are ended together.
                ModelUtil.EndModify(document, t);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                // On any failure the transaction is ended with true, and the method then returns
                // false.
                ModelUtil.EndModify(document, t, true);
                success = false;
            }
            finally
            {
                // Runs on success and failure alike, so the user's shared parameter file setting
                // is put back even after an exception from file creation.
                app.SharedParametersFilename = previousFile;
            }
            return success;
        }

        /// <summary>
        /// Finds the parameter by name and writes only when it exists and holds no value; e.g. a
        /// room already holding 45.0 keeps it, a bound but empty one gets the default, and an
        /// unbound name is skipped. The three overloads differ only in value type, and C# picks one
        /// from the argument's static type.
        /// </summary>
        private static void SetDefault(Element room, string name, int value)
        {
            Parameter parameter = room.LookupParameter(name);
            if (parameter != null && !parameter.HasValue)
            {
                parameter.Set(value);
            }
        }

        /// <summary>
        /// Same rule as the int overload; it serves Number and Area parameters, so callers pass
        /// double literals such as 0.0.
        /// </summary>
        private static void SetDefault(Element room, string name, double value)
        {
            Parameter parameter = room.LookupParameter(name);
            if (parameter != null && !parameter.HasValue)
            {
                parameter.Set(value);
            }
        }

        /// <summary>
        /// Same rule again, for Text parameters.
        /// </summary>
        private static void SetDefault(Element room, string name, string value)
        {
            Parameter parameter = room.LookupParameter(name);
            if (parameter != null && !parameter.HasValue)
            {
                parameter.Set(value);
            }
        }

        // Room inputs read by every analysis type
        private static SharedParameterGroup LeedInputs()
        {
            // Bound to rooms only, under the Data group; both entries are Yes/No, which is why
            // SetLARRoomDefaultValues sets them with integers.
            return new SharedParameterGroup
            {
                Name = ResourcesNL.LEEDParams,
                Categories = new[] { BuiltInCategory.OST_Rooms },
                ParameterGroup = GroupTypeId.Data,
                Parameters = new[]
                {
                    new SharedParameter(ResourcesNL.DaylightingText, ScheduleUtilBase.includeInDaylighting, SpecTypeId.Boolean.YesNo),
                    new SharedParameter(ResourcesNL.AutomatedShadesText, ScheduleUtilBase.automatedShades, SpecTypeId.Boolean.YesNo),
                }
            };
        }

        // Illuminance results written to rooms, floors and levels (the AM average is "Average2")
        private static SharedParameterGroup LeedResults()
        {
            // Twenty parameters: percents as Number, areas as Area and two averages as Number; one
            // binding over three categories lets rooms, floors and levels carry the same
            // definitions.
            return new SharedParameterGroup
            {
                Name = ResourcesNL.LEEDResultsParams,
                Categories = new[] { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Levels },
                ParameterGroup = GroupTypeId.AnalysisResults,
                Parameters = new[]
                {
                    new SharedParameter(ResourcesNL.AMPercentWithin, DaylightingScheduleUtil.amPercentWithin, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.AMAreaWithin, DaylightingScheduleUtil.amAreaWithin, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.AMPercentAbove, DaylightingScheduleUtil.amPercentAbove, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.AMAreaAbove, DaylightingScheduleUtil.amAreaAbove, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.AMPercentBelow, DaylightingScheduleUtil.amPercentBelow, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.AMAreaBelow, DaylightingScheduleUtil.amAreaBelow, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.PMPercentWithin, DaylightingScheduleUtil.pmPercentWithin, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.PMAreaWithin, DaylightingScheduleUtil.pmAreaWithin, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.PMPercentAbove, DaylightingScheduleUtil.pmPercentAbove, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.PMAreaAbove, DaylightingScheduleUtil.pmAreaAbove, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.PMPercentBelow, DaylightingScheduleUtil.pmPercentBelow, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.PMAreaBelow, DaylightingScheduleUtil.pmAreaBelow, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.BothPercentWithin, DaylightingScheduleUtil.bothPercentWithin, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.BothAreaWithin, DaylightingScheduleUtil.bothAreaWithin, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.EitherPercentAbove, DaylightingScheduleUtil.eitherPercentAbove, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.EitherAreaAbove, DaylightingScheduleUtil.eitherAreaAbove, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.EitherPercentBelow, DaylightingScheduleUtil.eitherPercentBelow, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.EitherAreaBelow, DaylightingScheduleUtil.eitherAreaBelow, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.AMAverage, DaylightingScheduleUtil.amAverageIllum, SpecTypeId.Number),
                    new SharedParameter(ResourcesNL.PMAverage, DaylightingScheduleUtil.pmAverageIllum, SpecTypeId.Number),
                }
            };
        }

        // Floor areas written to levels for the floor schedule
        private static SharedParameterGroup LeedFloorTotals()
        {
            // Levels only; SetLARRoomDefaultValues touches rooms alone, so these two get no
            // defaults there.
            return new SharedParameterGroup
            {
                Name = ResourcesNL.LEEDFloorParams,
                Categories = new[] { BuiltInCategory.OST_Levels },
                ParameterGroup = GroupTypeId.AnalysisResults,
                Parameters = new[]
                {
                    new SharedParameter(ResourcesNL.FloorAreaIncluded, DaylightingScheduleUtil.floorAreaIncluded, SpecTypeId.Area),
                    new SharedParameter(ResourcesNL.FloorAreaTotal, DaylightingScheduleUtil.totalFloorArea, SpecTypeId.Area),
                }
            };
        }

        // sDA/ASE and solar access room results
        private static SharedParameterGroup AggregateResults()
        {
            // Twelve room parameters in which numeric Int.Integer values sit beside Text entries;
            // SetLARRoomDefaultValues splits them into six sDA, three ASE and three solar access
            // ones.
            return new SharedParameterGroup
            {
                Name = ResourcesNL.AggregateResultsParams,
                Categories = new[] { BuiltInCategory.OST_Rooms },
                ParameterGroup = GroupTypeId.AnalysisResults,
                Parameters = new[]
                {
                    new SharedParameter(ResourcesNL.RoomPercentValSDAPass, SdaAseScheduleUtil.percentValSDAPass, SpecTypeId.Int.Integer),
                    new SharedParameter(ResourcesNL.RoomPercentSDAPass, SdaAseScheduleUtil.percentSDAPass, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.SDAPass, SdaAseScheduleUtil.pointsSDA, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.RoomPercentValASEFail, SdaAseScheduleUtil.percentValASEFail, SpecTypeId.Int.Integer),
                    new SharedParameter(ResourcesNL.RoomPercentASEFail, SdaAseScheduleUtil.percentASEFail, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.ASEFail, SdaAseScheduleUtil.failedASE, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.RoomPercentValBothPass, SdaAseScheduleUtil.percentValBothPass, SpecTypeId.Int.Integer),
                    new SharedParameter(ResourcesNL.RoomPercentBothPass, SdaAseScheduleUtil.percentBothPass, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.BothPass, SdaAseScheduleUtil.pointsBoth, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.RoomHoursValAboveSolarAccess, SolarAccessScheduleUtil.hourValAboveThreshold, SpecTypeId.Int.Integer),
                    new SharedParameter(ResourcesNL.RoomHoursAboveSolarAccess, SolarAccessScheduleUtil.hourAboveThreshold, SpecTypeId.String.Text),
                    new SharedParameter(ResourcesNL.RoomPassedSolarAccess, SolarAccessScheduleUtil.passed, SpecTypeId.String.Text),
                }
            };
        }
    }
}
