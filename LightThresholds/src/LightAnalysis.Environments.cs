/*
 * Works out how many analysis points a set of levels will be charged for, and builds the list of
 * sky environments (times plus irradiance) that an analysis is run with. CreateEnvironments is the
 * entry point. It creates climateData if needed and resolves a weather station through
 * GetWeatherStationId, which may show dialogs and update persistent flags. It then loads that
 * station's weather data and hands off to a builder chosen by analysis type. Most builders put
 * together HourInfo entries and pass them to SetEnvironmentsFromEnvironmentsUtil, which resolves
 * the station again and fills the shared environments list from JSON. Each bool result reports
 * success; false follows a failure that was logged and, in most cases, shown in a dialog.
 */
using Autodesk.LightingAnalysis.Utility;
using User = LightThresholds.Properties.Settings;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ClimateData;
using System;
using System.Collections.Generic;
using ThresholdResults;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        /// <summary>
        /// Adds up the charge points of every floor on every given level. Floors are gathered
        /// against the analysis 3D view, so that view is created first if it doesn't exist. An
        /// empty level list gives 0. Any exception stops the loop, is logged, and the total
        /// accumulated up to that point is returned.
        /// </summary>
        public int GetTotalRenderPointsForPricing(CCManager.AnalysisQuality jobQuality, IList<DisplayLevel> levelsToExport)
        {
            int totalPoints = 0;
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, "Number of Levels: " + levelsToExport.Count, 1);

            try
            {
                //*Create View for Analysis
                View3D view = viewManager.GetOrCreateViewForAnalysis(_revitDocument, true);
                string viewName = view.Name;

                // Levels are handled in list order, and each one adds its floors' points to the
                // same running total.
                foreach (DisplayLevel level in levelsToExport)
                {
                    ElementId id = level.ID;
                    // The as-cast yields null when the id belongs to an element that isn't a
                    // Level. Reading lvl.Id then throws and lands in the catch below.
                    Level lvl = _revitDocument.GetElement(id) as Level;

                    //2020-10-27 - Debug 270 - Add Bool to Check for Sub-Floors
                    IList<Floor> floors = dataUtil.GetFloorsAtLevel(lvl.Id, view, User.Default.UseLinkedFloors);

                    // Both the floor count per level and each floor's points are logged, so the
                    // final sum can be traced back from the log.
                    RDALogger.LogMessage(RDALogger.MainLog, "Number of Floors at Level(" + lvl.Name + "): " + floors.Count, 1);

                    foreach (Floor floor in floors)
                    {
                        // Floors without a computed area parameter add 0 here, not an error.
                        totalPoints = totalPoints + GetChargePointsForFloor(floor, jobQuality);
                    }
                }
            }
            catch { RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 1, true); }

            // On an exception this is the partial sum gathered before the failure, not 0.
            return totalPoints;
        }

        /// <summary>
        /// Charge points = floor area divided by the square of the grid spacing for the given
        /// quality, truncated to an int. It returns 0 when the floor has no computed-area
        /// parameter.
        /// </summary>
        private static int GetChargePointsForFloor(Floor floor, CCManager.AnalysisQuality quality)
        {
            int totalPoints = 0;

            // HOST_AREA_COMPUTED is Revit's computed area of the host element. AsDouble returns it
            // in Revit internal units.
            Parameter pt = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            if (pt != null)
            {
                double floorArea = pt.AsDouble();
                // Indexing the map throws KeyNotFoundException when the quality has no entry. That
                // exception propagates to the caller's catch.
                double currGridSquaredSize = CCManager.AnalysisGridUtility.AnalysisChargeGridDensityMap[quality];
                // Example: area 1000 with grid size 2 gives 1000 / 4 = 250 points. Area 999 gives
                // 249.75, which the int cast truncates to 249.
                totalPoints = (int)(floorArea / (Math.Pow(currGridSquaredSize, 2)));
                RDALogger.LogMessage(RDALogger.MainLog, "Number of Points for Floor: " + totalPoints, 1);
            }
            return totalPoints;
        }

        /// <summary>
        /// Returns the active project location as "latitude longitude" in decimal degrees,
        /// separated by a single space, for use as an environment's Location.
        /// </summary>
        private String GetLocation()
        {
            string str_Latitude_Longitude;
            SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            // Revit stores these angles in internal units, so they are converted to degrees before
            // formatting.
            double conv_Latitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Latitude, UnitTypeId.Degrees);
            double conv_Longitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Longitude, UnitTypeId.Degrees);

            // Both values are formatted with the "F6" pattern. For example, 12.5 and -3.25 would
            // become "12.500000 -3.250000".
            str_Latitude_Longitude = StringUtil.GetDecimalString(conv_Latitude, "F6") + " " + StringUtil.GetDecimalString(conv_Longitude, "F6");
            RDALogger.LogMessage(RDALogger.MainLog, "Location is: " + str_Latitude_Longitude + " in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);

            return str_Latitude_Longitude;
        }

        /// <summary>
        /// Resolves the weather station id to use, returning true when one was found. The id comes
        /// from the site's weather station name, trimmed at the first underscore. A numeric id is
        /// accepted unless, in UI mode, it equals the default station id; that case is settled by
        /// persisted flags or a dialog. An id that isn't numeric is cleared, after which a dialog
        /// may offer the nearest station. An empty id or a request for the nearest station ends in
        /// a lookup by latitude and longitude. Because the method is static, the flags it changes
        /// persist across calls.
        /// </summary>
        private static bool GetWeatherStationId(Document doc, out String weatherStationId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 1);
            // Set before the try so the out value is defined on every return path, including the
            // exception path.
            weatherStationId = "";

            try
            {
                // The station name is read from the active project location's site.
                SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
                SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

                weatherStationId = siteLoc.WeatherStationName;

                // Example: a name "12345_Something" gives underscore position 5. The Substring
                // below then keeps "12345". A name with no underscore is kept whole.
                int underscore_Pos = weatherStationId.IndexOf("_");

                // Get the Station ID from Wstation
                if (underscore_Pos >= 0)
                {
                    weatherStationId = weatherStationId.Substring(0, underscore_Pos);
                }

                int station_Id;

                //if Station ID is Integer, then should be valid
                if (int.TryParse(weatherStationId, out station_Id))
                {
                    // Reaching this point means the trimmed id parsed as an int. Outside UI mode,
                    // or for any other id, it is returned as is by the else branch below.
                    RDALogger.LogMessage(RDALogger.MainLog, "- WeatherStationID is [" + weatherStationId + "]", 1);
                    //check for default weather station if UIMode
                    if (IsUIMode && weatherStationId == "53159")
                    {
                        //if default station and not showing Form, return true
                        if (useDefaultStationId)
                        {
                            // Set after an earlier OK on the default-station dialog, so later
                            // calls accept the default without asking again.
                            RDALogger.LogMessage(RDALogger.MainLog, "- Using default WeatherStationID", 1);
                            return true;
                        }
                        else if (showDefaultStationIdForm)
                        {
                            //if default Id, pop form to get whether closest station desired
                            RDALogger.LogMessage(RDALogger.MainLog, "- Showing dialog to select default WeatherStationID", 1);

                            // Three-way choice: Yes switches to the nearest station, OK keeps the
                            // default, and Cancel aborts.
                            UI.TaskDialogEx dialog = new UI.TaskDialogEx("Weather Station ID", IsUIMode);
                            dialog.MainInstruction = "Project Location uses Default Weather Station";
                            dialog.MainContent =
                                "The default Weather Station data for Boston, MA, USA\n" +
                                "is defined for the project.  A Weather Station near the\n" +
                                "Project location should be selected using the\n" +
                                "'Internet Mapping Service' tab of the 'Location' dialog.\n\n" +
                                "Click 'Yes' to automatically choose the closest Weather Station.\n" +
                                "Click 'OK' to use this default weather station.\n" +
                                "Click 'Cancel' to cancel and set Project Location yourself.";

                            dialog.CommonButtons = TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.Ok;
                            dialog.DefaultButton = TaskDialogResult.Yes;
                            dialog.VerificationText = "Do not ask again";
                            // With cancellation disabled, closing the dialog through the title bar
                            // is not an option, so one of the three buttons decides the result.
                            dialog.AllowCancellation = false;

                            // Show blocks until the user picks a button.
                            TaskDialogResult result = dialog.Show();

                            //Set Static Flag to No Longer Show TD if Checkbox Checked
                            showDefaultStationIdForm = !dialog.WasVerificationChecked() && showDefaultStationIdForm;
                            //choose result set values and return
                            if (result == TaskDialogResult.Yes)
                            {
                                // Yes turns off both dialogs and the default flag, and turns on
                                // the nearest-station flag. Execution continues to the lookup
                                // further down, where useNearestStationId forces a search even
                                // though the id is still numeric.
                                RDALogger.LogMessage(RDALogger.MainLog, "User chose to automatically find the closest WeatherStationID", 2);
                                showDefaultStationIdForm = false;
                                useDefaultStationId = false;
                                useNearestStationId = true;
                                showSelectNearestStnForm = false;
                                //don't return false here as we execute below if
                            }
                            else if (result == TaskDialogResult.Cancel)
                            {
                                // Cancel leaves the flags as they were, except for the
                                // verification checkbox handled above, so the next call asks
                                // again.
                                RDALogger.LogMessage(RDALogger.MainLog, "User chose to cancel and set a Weather Station properly", 2);
                                return false;
                            }
                            else //result is Ok
                            {
                                // OK makes the default id stick: later calls return true at the
                                // useDefaultStationId check without a dialog.
                                RDALogger.LogMessage(RDALogger.MainLog, "User chose to use the default WeatherStationID", 2);
                                showDefaultStationIdForm = false;
                                useDefaultStationId = true;
                                return true;
                            }
                        }
                        else
                        {
                            // Default id in UI mode with both flags off: the id is cleared, which
                            // falls through to the nearest-station lookup below.
                            weatherStationId = "";
                        }
                    }
                    else
                    {
                        // Either a numeric id that is not the default, or any numeric id outside
                        // UI mode; it is returned unchanged.
                        return true;

                    }
                }
                else
                {
                    // A non-numeric id is cleared. The empty id then guarantees the lookup below
                    // runs, whether or not the dialog appears.
                    weatherStationId = "";
                }
                //only at this point should this form show, meaning Id is not an integer value
                if (IsUIMode && showSelectNearestStnForm)
                {
                    // Shown only in UI mode and only while showSelectNearestStnForm is still on. A
                    // Yes on the default dialog turns that flag off, so the two dialogs never
                    // follow each other in one call.
                    RDALogger.LogMessage(RDALogger.MainLog, "- Showing dialog to select closest station", 1);

                    UI.TaskDialogEx dialog = new UI.TaskDialogEx("Weather Station ID", IsUIMode);
                    dialog.MainInstruction = "Project Weather Station ID is Invalid";
                    dialog.MainContent =
                        "The Project Weather Station ID is invalid.\n" +
                        "This can happen if:\n" +
                        "  - Weather Station was not set using 'Internet Mapping Service'\n" +
                        "    in the Location dialog.  You must have an internet connection\n" +
                        "    to populate the list of Weather Stations for the mapped location.\n" +
                        "  - Project Location is set by 'Get Location From Survey Point'\n" +
                        "    using a shared Survey Point DWG file.\n\n" +
                        "Click 'OK' to automatically select the closest Weather Station.\n" +
                        "Click 'Cancel' to cancel and set Project Location yourself.";

                    dialog.CommonButtons = TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Ok;
                    dialog.DefaultButton = TaskDialogResult.Ok;
                    dialog.VerificationText = "Do not ask again";
                    dialog.AllowCancellation = false;

                    // As above, a checked "Do not ask again" turns this dialog off for the rest of
                    // the session's calls.
                    TaskDialogResult result = dialog.Show();

                    //Set Static Flag to No Longer Show TD if Checkbox Checked
                    showSelectNearestStnForm = !dialog.WasVerificationChecked() && showSelectNearestStnForm;

                    // OK records the choice so later calls go straight to the lookup without this
                    // dialog.
                    if (result == TaskDialogResult.Ok)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "User chose to automatically find the closest WeatherStationID", 2);
                        useNearestStationId = true;
                        showSelectNearestStnForm = false;
                        //don't return false here as we execute below if
                    }
                    else if (result == TaskDialogResult.Cancel)
                    {
                        // Cancel returns false with an empty id, and CreateEnvironments reports
                        // the station as unavailable.
                        RDALogger.LogMessage(RDALogger.MainLog, "User chose to cancel and set a Weather Station properly", 2);
                        return false;
                    }
                }

                // Reached with either an empty id or a request for the nearest station. After a
                // Yes or OK answer, the flags set here make the repeated call from
                // SetEnvironmentsFromEnvironmentsUtil resolve without a dialog.
                if (useNearestStationId || string.IsNullOrEmpty(weatherStationId))
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "* Invalid WeatherStationID of [" + weatherStationId + "]", 1);
                    RDALogger.LogMessage(RDALogger.MainLog, "- Attempting to get closest weather station", 1);

                    // The site's latitude and longitude are converted from internal units to
                    // degrees, as the climate lookup takes degree values.
                    double Latitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Latitude, UnitTypeId.Degrees);
                    double Longitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Longitude, UnitTypeId.Degrees);

                    // Fixed to true, so the lookup always asks for a TMY station and the log
                    // message gets the "TMY " prefix.
                    bool isTMY = true;
                    string msg = (isTMY) ? "TMY " : "";
                    // climateData must already exist here. CreateEnvironments creates it before
                    // any call, and the builders that call this method indirectly only run after
                    // that.
                    weatherStationId = climateData.GetClosestWeatherStationId(Latitude, Longitude, isTMY);

                    RDALogger.LogMessage(RDALogger.MainLog, "Nearest " + msg + "WeatherStationID is: [" + weatherStationId + "] from GetClosestWeatherStationId()", 1);

                    //We've got a valid WeatherStationID now
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the climate lookup, yields false. The out
                // value is whatever had been assigned by then.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0);
                return false;
            }
            // Reached only if no branch above returned, for example a non-empty id with the
            // nearest-station flag off.
            return false;
        }

        /// <summary>
        /// Builds the environments for the given analysis type and returns false if it could not.
        /// The steps run in order: create climateData if needed, resolve the station id, load the
        /// weather data, then dispatch to the builder for the type. The order matters because the
        /// builders read the loaded climate data. Every failure branch logs the error, shows a
        /// dialog, clears weatherStationId and returns false.
        /// </summary>
        private bool CreateEnvironments(AnalysisType analysisType, out String weatherStationId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 1);

            bool hasClearDate = true;
            weatherStationId = string.Empty;

            try
            {
                // Created lazily and reused on later runs, so weather data loaded by an earlier
                // run stays in the same instance until replaced.
                if (climateData == null)
                {
                    climateData = new ClimateData.ClimateServerUtil();
                }

                SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
                SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

                // This may show dialogs and update the static station flags. A false result means
                // the lookup failed or the user cancelled.
                bool stationIdIsValid = GetWeatherStationId(_revitDocument, out weatherStationId);

                if (stationIdIsValid)
                {
                    // A true result with an empty id is handled as a separate case, in the else
                    // branch further down.
                    if (weatherStationId != string.Empty)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "LoadWeatherData", 1);
                        bool includeTmyDate = false;
                        // A false result means no data was available for the station, and the
                        // NoClimateData message names the id.
                        if (climateData.LoadWeatherData(weatherStationId))
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "WeatherData Loaded", 2);
                            // Each case replaces the shared environments list through its builder.
                            // The builder's bool becomes this method's result.
                            switch (analysisType)
                            {
                                case AnalysisType.Custom:
                                    hasClearDate = GetCustomAnalysisDataEnvironments();
                                    break;

                                case AnalysisType.DaylightFactor:
                                    hasClearDate = GetDaylightFactorAnalysisDataEnvironments();
                                    break;

                                case AnalysisType.Leed4Cba:
                                    hasClearDate = GetSolarAccessEnvironments();
                                    // Solar-access runs also need at least one environment. An
                                    // empty list shows the no-direct-sun warning and fails even if
                                    // the builder succeeded.
                                    if (environments.Count < 1)
                                    {
                                        RDALogger.LogMessage(RDALogger.MainLog, LightThresholdsResources.WarnNoHoursDirectSun, 1);
                                        UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                        dlg.TitleAutoPrefix = false;
                                        dlg.MainInstruction = LightThresholdsResources.WarnNoHoursDirectSun;
                                        dlg.Show();
                                        hasClearDate = false;
                                    }
                                    break;

                                case AnalysisType.SDA300_50:
                                    // Only the SDA200_50_sDA300_05 case below passes special as
                                    // true; this one passes false.
                                    hasClearDate = GetSpatialDaylightAutonomyEnvironments(special: false);
                                    break;

                                case AnalysisType.SDA200_50_sDA300_05:
                                    includeTmyDate = true;
                                    hasClearDate = GetSpatialDaylightAutonomyEnvironments(special: includeTmyDate);
                                    break;

                                case AnalysisType.Leed3:
                                    hasClearDate = GetLeedv3EnvironmentsFromClimateData();
                                    break;

                                case AnalysisType.Leed4:
                                    hasClearDate = GetLeedv4EnvironmentsFromClimateData();
                                    break;

                                // Any type without its own case, including types added later,
                                // falls back to the LEED v3 climate-data builder.
                                default:
                                    hasClearDate = GetLeedv3EnvironmentsFromClimateData();
                                    break;
                            }
                        }
                        else
                        {
                            // The message is built from the LightThresholdsResources.NoClimateData
                            // template with the station id filled in.
                            string climateDataMessage = String.Format(LightThresholdsResources.NoClimateData, weatherStationId);
                            RDALogger.LogMessage(RDALogger.MainLog, "**WeatherData NOT Loaded", 1);
                            RDALogger.LogMessage(RDALogger.MainLog, "**" + climateDataMessage, 3, true);

                            UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                            dlg.TitleAutoPrefix = false;
                            dlg.MainInstruction = "Weather Data unavailable";
                            dlg.MainContent = climateDataMessage;
                            dlg.Show();
                            hasClearDate = false;
                        }
                    }
                    else
                    {
                        // The place name of the site is filled into the warning so the user can
                        // see which location has no station.
                        string msg = String.Format(LightThresholdsResources.WarnWeatherStationUnavailable, GetPlaceName(siteLoc));

                        RDALogger.LogMessage(RDALogger.MainLog, "**WeatherData StationID Empty", 1);
                        RDALogger.LogMessage(RDALogger.MainLog, "**" + msg, 3, true);

                        UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                        dlg.TitleAutoPrefix = false;
                        dlg.MainInstruction = "Weather Station unavailable";
                        dlg.MainContent = msg;
                        dlg.Show();
                        weatherStationId = string.Empty;
                        hasClearDate = false;
                    }
                }
                else
                {
                    // Same message as the empty-id case. The log line tells apart a failed or
                    // cancelled lookup from an empty id.
                    string msg = String.Format(LightThresholdsResources.WarnWeatherStationUnavailable, GetPlaceName(siteLoc));

                    RDALogger.LogMessage(RDALogger.MainLog, "**GetWeatherStationId() failed or cancelled", 1);
                    RDALogger.LogMessage(RDALogger.MainLog, "**" + msg, 3, true);

                    UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    dlg.TitleAutoPrefix = false;
                    dlg.MainInstruction = "Weather Station unavailable";
                    dlg.MainContent = msg;
                    dlg.Show();
                    weatherStationId = string.Empty;
                    hasClearDate = false;
                }
            }
            catch (Exception ex)
            {
                // An unexpected exception is logged, shown to the user, and turned into a false
                // result rather than propagated.
                string msg = LightThresholdsResources.UnexpectedError + ex.Message;
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 1);
                RDALogger.LogMessage(RDALogger.MainLog, "**" + msg, 1, true);

                UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                dlg.TitleAutoPrefix = false;
                dlg.MainInstruction = "Unexpected error";
                dlg.MainContent = msg;
                dlg.Show();
                weatherStationId = string.Empty;
                hasClearDate = false;
            }
            return hasClearDate;
        }

        /// <summary>
        /// Turns a list of hours with irradiance values into the shared environments list. It fills
        /// an EnvironmentsModel with the site's sky model, coordinates, time zone, station id and
        /// climate data. EnvironmentsUtil.GetEnvironmentString turns the model into JSON strings,
        /// each of which is parsed into one Environment. hrOffset is passed through unchanged and
        /// defaults to 0.
        /// </summary>
        private bool SetEnvironmentsFromEnvironmentsUtil(List<HourInfo> hours, string skyModel, double hrOffset = 0.0)
        {
            bool hasClearDate = true;

            SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            SiteLocation surveySiteLocation = _revitDocument.SiteLocation;
            string weatherStationId;

            // The station is resolved a second time here, after CreateEnvironments already did so.
            // The flags left by the first call normally stop the dialogs from showing again.
            bool ok = GetWeatherStationId(_revitDocument, out weatherStationId);
            if (ok)
            {
                if (weatherStationId != string.Empty)
                {

                    try
                    {
                        EnvironmentsModel model = new EnvironmentsModel();
                        model.SkyModel = skyModel;
                        model.Latitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Latitude, UnitTypeId.Degrees);
                        model.Longitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Longitude, UnitTypeId.Degrees);
                        // The int cast truncates toward zero. For example, a time zone of 5.5
                        // becomes 5 and -3.5 becomes -3.
                        model.TimezoneOffset = (int)siteLoc.TimeZone;
                        model.Hours = hours;
                        model.WeatherStationId = weatherStationId;
                        model.ClimateData = climateData;
                        // Produces one JSON string per environment for EnvironmentsUtil to return.
                        // Each string becomes one list entry below.
                        List<String> environmentJsons = EnvironmentsUtil.GetEnvironmentString(model, hrOffset);

                        // The list is replaced before parsing starts, so a failure partway leaves
                        // only the environments parsed up to that point.
                        environments = new List<InsightRaaS.Environment>();
                        foreach (string s in environmentJsons)
                        {
                            InsightRaaS.Environment env = new InsightRaaS.Environment();
                            // Each JSON string becomes one Environment, added in the order
                            // EnvironmentsUtil returned them.
                            env = JSONHelper.FromJson<InsightRaaS.Environment>(env, s);
                            environments.Add(env);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception while building or parsing gives false. It is logged, but
                        // no dialog is shown.
                        hasClearDate = false;
                        RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
                        RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                    }
                }
            }
            return hasClearDate;
        }

        /// <summary>
        /// Builds two explicit environments straight from the custom settings, without
        /// EnvironmentsUtil or a station lookup. They use the two analysis times and two sets of
        /// irradiance values with the user's sky model. environment1 and environment2 hold them and
        /// are also put into environments in that order.
        /// </summary>
        private bool CreateEnvironmentsFromCustomAnalysisData()
        {
            bool hasClearDate = false;

            // A time whose hour is 0 gets the default hour: 9 for the first time, 15 for the
            // second. Minutes are kept, and the corrected value is written back into the settings
            // object.
            if (User.Default.AnalysisTime1.Hour == 0)
            {
                User.Default.AnalysisTime1 = User.Default.AnalysisTime1.AddHours(9.0);
            }
            if (User.Default.AnalysisTime2.Hour == 0)
            {
                User.Default.AnalysisTime2 = User.Default.AnalysisTime2.AddHours(15.0);
            }

            // "H" drops the leading zero on the hour. For example, June 21 2010 at 09:00 formats
            // as "2010-06-21 9:00:00".
            string tm1 = User.Default.AnalysisTime1.ToString("yyyy-MM-dd H:mm:ss");
            string tm2 = User.Default.AnalysisTime2.ToString("yyyy-MM-dd H:mm:ss");

            SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            if (tm1 != null && tm2 != null)
            {
                if (tm1.Length > 1 || tm2.Length > 1)
                {
                    double dhi1 = User.Default.DHI1;
                    double dni1 = User.Default.DNI1;
                    double ghi1 = User.Default.GHI1;

                    double dhi2 = User.Default.DHI2;
                    double dni2 = User.Default.DNI2;
                    double ghi2 = User.Default.GHI2;

                    environment2 = new InsightRaaS.Environment();
                    environment1 = new InsightRaaS.Environment();

                    environment2.Location = GetLocation();
                    environment1.Location = GetLocation();

                    InsightRaaS.SkyModel sky_model_2 = new InsightRaaS.SkyModel();
                    InsightRaaS.SkyModel sky_model_1 = new InsightRaaS.SkyModel();

                    string sky_model = User.Default.SkyModel;

                    sky_model_2.Type = sky_model;
                    // Any irradiance value of zero or below is replaced with 1.0. For example, a
                    // DHI2 of 0 is sent as 1.0.
                    sky_model_2.DHI = (dhi2 > 0) ? dhi2 : 1.0;
                    sky_model_2.DNI = (dni2 > 0) ? dni2 : 1.0;
                    sky_model_2.GHI = (ghi2 > 0) ? ghi2 : 1.0;
                    environment2.SkyModel = sky_model_2;

                    sky_model_1.Type = sky_model;
                    sky_model_1.DHI = (dhi1 > 0) ? dhi1 : 1.0;
                    sky_model_1.DNI = (dni1 > 0) ? dni1 : 1.0;
                    sky_model_1.GHI = (ghi1 > 0) ? ghi1 : 1.0;
                    environment1.SkyModel = sky_model_1;

                    // Both environments take the project's time zone, truncated to an int.
                    environment2.Time = tm2;
                    environment2.TimeZoneOffset = (int)siteLoc.TimeZone;

                    environment1.Time = tm1;
                    environment1.TimeZoneOffset = (int)siteLoc.TimeZone;

                    // "Explicit" marks each environment as carrying its own time and sky values.
                    environment2.Type = "Explicit";
                    environment1.Type = "Explicit";

                    // The first time is always the first list entry and the second time the
                    // second.
                    environments = new List<InsightRaaS.Environment>();
                    environments.Add(environment1);
                    environments.Add(environment2);

                    hasClearDate = true;
                }
            }
            return hasClearDate;
        }

        /// <summary>
        /// Custom-analysis builder used by CreateEnvironments. It makes one HourInfo per analysis
        /// time from the settings and sends both through EnvironmentsUtil with the user's sky
        /// model. Irradiance values are passed unchanged, so here no floor of 1.0 is applied.
        /// </summary>
        private bool GetCustomAnalysisDataEnvironments()
        {
            bool hasClearDate = false;

            // Same default hours as the other custom builder: 9 and 15 when the stored hour is 0.
            // The change is written back into the settings.
            if (User.Default.AnalysisTime1.Hour == 0)
            {
                User.Default.AnalysisTime1 = User.Default.AnalysisTime1.AddHours(9.0);
            }
            if (User.Default.AnalysisTime2.Hour == 0)
            {
                User.Default.AnalysisTime2 = User.Default.AnalysisTime2.AddHours(15.0);
            }

            List<HourInfo> hours = new List<HourInfo>();
            // Only year, month, day and hour are kept, so minutes are lost. For example, 9:30
            // becomes hour 9.
            HourInfo hour1 = new HourInfo(User.Default.AnalysisTime1.Year, User.Default.AnalysisTime1.Month, User.Default.AnalysisTime1.Day, User.Default.AnalysisTime1.Hour);
            hour1.SolarValues.Add("DNI", User.Default.DNI1);
            hour1.SolarValues.Add("DHI", User.Default.DHI1);
            hour1.SolarValues.Add("GHI", User.Default.GHI1);

            HourInfo hour2 = new HourInfo(User.Default.AnalysisTime2.Year, User.Default.AnalysisTime2.Month, User.Default.AnalysisTime2.Day, User.Default.AnalysisTime2.Hour);
            hour2.SolarValues.Add("DNI", User.Default.DNI2);
            hour2.SolarValues.Add("DHI", User.Default.DHI2);
            hour2.SolarValues.Add("GHI", User.Default.GHI2);

            hours.Add(hour1);
            hours.Add(hour2);

            // The result depends only on whether EnvironmentsUtil produced and parsed the
            // environments.
            hasClearDate = SetEnvironmentsFromEnvironmentsUtil(hours, User.Default.SkyModel);

            return hasClearDate;
        }

        /// <summary>
        /// Daylight-factor builder. It makes two hours on June 21 at 12 and sends them through
        /// EnvironmentsUtil with the daylight-factor sky model.
        /// </summary>
        private bool GetDaylightFactorAnalysisDataEnvironments()
        {
            bool hasClearDate = false;

            if (User.Default.AnalysisTime1.Hour == 0)
            {
                // A 0 hour defaults to 12 here, and the change is written back into the settings.
                // The hours built below use only the year of each setting.
                User.Default.AnalysisTime1 = User.Default.AnalysisTime1.AddHours(12.0);
            }
            if (User.Default.AnalysisTime2.Hour == 0)
            {
                User.Default.AnalysisTime2 = User.Default.AnalysisTime2.AddHours(12.0);
            }

            // Month, day and hour are fixed, so only the year is taken from the settings.
            int month = 6;
            int day = 21;
            int hour = 12;

            List<HourInfo> hours = new List<HourInfo>();
            // Both entries take their irradiance from the DNI2, DHI2 and GHI2 settings.
            HourInfo hour1 = new HourInfo(User.Default.AnalysisTime1.Year, month, day, hour);
            hour1.SolarValues.Add("DNI", User.Default.DNI2);
            hour1.SolarValues.Add("DHI", User.Default.DHI2);
            hour1.SolarValues.Add("GHI", User.Default.GHI2);

            HourInfo hour2 = new HourInfo(User.Default.AnalysisTime2.Year, month, day, hour);
            hour2.SolarValues.Add("DNI", User.Default.DNI2);
            hour2.SolarValues.Add("DHI", User.Default.DHI2);
            hour2.SolarValues.Add("GHI", User.Default.GHI2);

            hours.Add(hour1);
            hours.Add(hour2);

            // The sky model comes from ResourcesNL rather than from the user setting.
            hasClearDate = SetEnvironmentsFromEnvironmentsUtil(hours, ResourcesNL.SkyModelDaylightFactor);

            return hasClearDate;
        }

        /// <summary>
        /// Builds two explicit environments from the climate data's best day. Using a reference
        /// date of September 21, it asks for the best hour at 9 and at 15, then copies each hour's
        /// irradiance and time string into environment1 (9) and environment2 (15) with a Perez sky.
        /// Only when both requests succeed is environments replaced. Otherwise the no-clear-date
        /// dialog is shown and false is returned.
        /// </summary>
        private bool CreateLeedv3EnvironmentsFromClimateData()
        {
            bool hasClearDate = true;
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);

            RDALogger.LogMessage(RDALogger.MainLog, "- GetBestDay", 0);
            SiteLocation siteLoc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
            SiteLocation surveySiteLocation = _revitDocument.SiteLocation;

            WeatherDataHour bestHour9 = null;
            WeatherDataHour bestHour15 = null;

            // The && short-circuits, so the 15 o'clock request is skipped when the 9 o'clock one
            // fails. A success fills the ref argument with the chosen hour.
            if (climateData.GetBestDay(new DateTime(2010, 9, 21), 9, ref bestHour9) &&
                climateData.GetBestDay(new DateTime(2010, 9, 21), 15, ref bestHour15))
            {
                environment2 = new InsightRaaS.Environment();
                environment1 = new InsightRaaS.Environment();

                environment2.Location = GetLocation();
                environment1.Location = GetLocation();

                InsightRaaS.SkyModel sky_model_2 = new InsightRaaS.SkyModel();
                InsightRaaS.SkyModel sky_model_1 = new InsightRaaS.SkyModel();

                // The Perez sky model is used for both environments.
                string sky_model = ResourcesNL.SkyModelPerez;

                sky_model_2.Type = sky_model;
                sky_model_2.DHI = bestHour15.dhi;
                sky_model_2.DNI = bestHour15.dni;
                sky_model_2.GHI = bestHour15.ghi;
                environment2.SkyModel = sky_model_2;

                sky_model_1.Type = sky_model;
                sky_model_1.DHI = bestHour9.dhi;
                sky_model_1.DNI = bestHour9.dni;
                sky_model_1.GHI = bestHour9.ghi;
                environment1.SkyModel = sky_model_1;

                // The time string is formatted by climateData from the chosen hour rather than
                // built here.
                environment2.Time = climateData.GetDateTimeString(bestHour15);
                environment2.TimeZoneOffset = (int)siteLoc.TimeZone;

                environment1.Time = climateData.GetDateTimeString(bestHour9);
                environment1.TimeZoneOffset = (int)siteLoc.TimeZone;

                environment2.Type = "Explicit";
                environment1.Type = "Explicit";

                // Same order as the custom builder: the 9 o'clock environment first, then the 15
                // o'clock one.
                environments = new List<InsightRaaS.Environment>();
                environments.Add(environment1);
                environments.Add(environment2);
            }
            else
            {
                // Logged as an error and shown to the user. environments is left untouched.
                RDALogger.LogMessage(RDALogger.MainLog, "**No Clear BestDay", 0, true);

                UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                dlg.TitleAutoPrefix = false;
                dlg.MainInstruction = LightThresholdsResources.NoClearDate;
                dlg.Show();
                hasClearDate = false;
            }

            return hasClearDate;
        }

        /// <summary>
        /// LEED v3 builder used by CreateEnvironments. It uses the same best-hour selection at 9
        /// and 15 around September 21. The two hours go into HourInfo entries and through
        /// EnvironmentsUtil with a Perez sky, rather than being built by hand.
        /// </summary>
        private bool GetLeedv3EnvironmentsFromClimateData()
        {
            bool hasClearDate = true;
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);

            RDALogger.LogMessage(RDALogger.MainLog, "- GetBestDay", 0);

            WeatherDataHour bestHour9 = null;
            WeatherDataHour bestHour15 = null;

            // Both best-hour requests must succeed, and the second is skipped when the first
            // fails.
            if (climateData.GetBestDay(new DateTime(2010, 9, 21), 9, ref bestHour9) &&
                climateData.GetBestDay(new DateTime(2010, 9, 21), 15, ref bestHour15))
            {
                List<HourInfo> hours = new List<HourInfo>();
                // The year is fixed at 2010. Month, day and hour come from the chosen weather
                // hour's mo, dy and hd fields.
                HourInfo hour1 = new HourInfo(2010, bestHour9.mo, bestHour9.dy, bestHour9.hd);
                hour1.SolarValues.Add("DNI", bestHour9.dni);
                hour1.SolarValues.Add("DHI", bestHour9.dhi);
                hour1.SolarValues.Add("GHI", bestHour9.ghi);

                HourInfo hour2 = new HourInfo(2010, bestHour15.mo, bestHour15.dy, bestHour15.hd);
                hour2.SolarValues.Add("DNI", bestHour15.dni);
                hour2.SolarValues.Add("DHI", bestHour15.dhi);
                hour2.SolarValues.Add("GHI", bestHour15.ghi);

                hours.Add(hour1);
                hours.Add(hour2);

                // From here the result depends only on EnvironmentsUtil building and parsing the
                // environments.
                hasClearDate = SetEnvironmentsFromEnvironmentsUtil(hours, ResourcesNL.SkyModelPerez);
            }
            else
            {
                // No clear day means no environments are built. The user sees the NoClearDate
                // message, and CreateEnvironments returns false.
                RDALogger.LogMessage(RDALogger.MainLog, "**No Clear BestDay", 0, true);

                UI.TaskDialogEx dlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                dlg.TitleAutoPrefix = false;
                dlg.MainInstruction = LightThresholdsResources.NoClearDate;
                dlg.Show();
                hasClearDate = false;
            }

            return hasClearDate;
        }
    }
}
