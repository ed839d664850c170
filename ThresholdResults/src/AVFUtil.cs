// The coloured display of the point results of
// an analysis run in views, through Revit's Analysis Visualization Framework (SpatialFieldManager, result
// schemas and analysis display styles). The values shown of a result point are its properties marked with
// [DisplayAVF]: Display3d ones in 3D views, DisplayPlanA ones in plan views; each is one result of the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;

namespace ThresholdResults
{
    /// <summary>
    /// Holds one piece of shared state, the illuminance cap, and otherwise works on the document
    /// and view passed in. InitAVFDisplayForView gives a view an empty manager and its style.
    /// DisplayAVFLevelByFloor or DisplayAVFLevelByRoom then add primitives, whose results are found
    /// or registered by name on that view's manager.
    /// </summary>
    public static class AVFUtil
    {
        /// <summary>
        /// Divisor that turns the ASE hour threshold into the percent scale of the ASE style; it is
        /// also the annual total given to SDAResultSettings.
        /// </summary>
        private const int fullAnnualHours = 3650;
        /// <summary>
        /// Default thresholds, used when the styles are first made and when ResetSDAASEStyles puts
        /// them back.
        /// </summary>
        private const int defaultSdaPctHrsThresh = 50;
        private const int defaultAseNumHrsThresh = 250;

        // Illuminance above this value is shown with the colour of this value.
        private static double maxIllumForAvf = double.MaxValue;

        /// <summary>
        /// Sets the illuminance (lux, or % for a daylight factor) at which the colouring of the results ends.
        /// </summary>
        public static void SetMaxIllumForAvf(int maxIllum)
        {
            // Applies only to properties whose names start with "Illuminance". Example: after
            // SetMaxIllumForAvf(2000), a point at 3500 is shown as 2000, so the colours spread
            // over 0 to 2000.
            maxIllumForAvf = maxIllum;
        }

        /// <summary>
        /// Whether the view shows analysis results.
        /// </summary>
        public static bool AreResultsInView(View view)
        {
            // Tests only for a manager, so a view that InitAVFDisplayForView has prepared counts
            // as having results even before any points are added.
            return view != null && SpatialFieldManager.GetSpatialFieldManager(view) != null;
        }

        public static int GetActiveViewScale(Document doc)
        {
            return doc.ActiveView.Scale;
        }

        public static int GetViewScale(Document doc, ViewPlan view)
        {
            return view.Scale;
        }

        /// <summary>
        /// Removes the results shown in the view; with clearDisplayStyle the view also loses its analysis display style.
        /// </summary>
        public static void ClearAVFForView(View view, bool clearDisplayStyle)
        {
            // Failures are logged, not thrown, so a caller clearing many views carries on past one
            // that fails.
            try
            {
                SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
                if (sfm != null)
                {
                    sfm.Clear();
                }
                if (clearDisplayStyle)
                {
                    // Changing the view's style id is a model change, so it goes through Modify.
                    Modify(view.Document, ThresholdResultsResources.ClearAVFView, () => view.AnalysisDisplayStyleId = ElementId.InvalidElementId);
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, ThresholdResultsResources.UnableToClearAVFView + " [" + view.Name + "]", 1, true);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 1);
            }
        }

        /// <summary>
        /// Makes the analysis display styles of the results that are not yet in the model.
        /// </summary>
        public static void CreateAnalysisDisplayStyles(Document doc)
        {
            // Maps each style name to its colours. The sDA and ASE styles start at the default
            // thresholds and are re-coloured later by UpdateSDAASEStyles.
            Dictionary<string, AnalysisDisplayColorSettings> styles = new Dictionary<string, AnalysisDisplayColorSettings>
            {
                { ThresholdResultsResources.LightingAnalysisDefaultStyle, GradientColors() },
                { ThresholdResultsResources.DaylightFactorAnalysisStyleAVF, GradientColors() },
                { ThresholdResultsResources.LEED2009AnalysisStyleAVF, GradientColors() },
                { ThresholdResultsResources.LEEDv40o2AnalysisStyleAVF, GradientColors() },
                { ThresholdResultsResources.SolarAccessDefaultStyle3D, GradientColors() },
                { ThresholdResultsResources.SolarAccessDefaultStylePlan, GradientColors() },
                { ThresholdResultsResources.SDADefaultStyle, SdaColors(defaultSdaPctHrsThresh) },
                { ThresholdResultsResources.ASEDefaultStyle, AseColors(defaultAseNumHrsThresh) },
                { ThresholdResultsResources.SDAPFDefaultStyle, PassFailColors() }
            };

            // All missing styles are made in one Modify call.
            Modify(doc, ThresholdResultsResources.CreateAnalysisDisplayStyles, () =>
            {
                foreach (KeyValuePair<string, AnalysisDisplayColorSettings> style in styles)
                {
                    // An existing style of the same name is left as it is, colours included, so
                    // calling this again creates nothing twice.
                    if (FindStyle(doc, style.Key) == null)
                    {
                        CreateStyle(doc, style.Key, style.Value);
                    }
                }
            });
        }

        /// <summary>
        /// Sets the colour ranges of the sDA and ASE styles at the thresholds of the run.
        /// </summary>
        public static void UpdateSDAASEStyles(Document doc, int sdaPctHrThresh, int aseNumHrThresh)
        {
            SetSdaAseColors(doc, sdaPctHrThresh, aseNumHrThresh);
        }

        /// <summary>
        /// Sets the colour ranges of the sDA and ASE styles back to the default thresholds.
        /// </summary>
        public static void ResetSDAASEStyles(Document doc)
        {
            SetSdaAseColors(doc, defaultSdaPctHrsThresh, defaultAseNumHrsThresh);
        }

        /// <summary>
        /// Prepares the view for the results of a run of the analysis type: the view has a SpatialFieldManager
        /// without results and the display style of the type.
        /// </summary>
        public static bool InitAVFDisplayForView(Document doc, View view, AnalysisType analysisType)
        {
            bool bRet = true;
            try
            {
                // Cleared even when just created, so points of an earlier run never mix with the
                // new ones.
                SpatialFieldManager sfm = GetOrCreateSpatialFieldManager(view);
                sfm.Clear();

                // Solar access and sDA use different styles in 3D views and plan views; see
                // GetStyleName.
                AnalysisDisplayStyle style = FindStyle(doc, GetStyleName(analysisType, view is View3D));
                // When the style is missing, the view keeps its current style and the method still
                // returns true. When the view already has the style, nothing is changed and no
                // transaction is opened.
                if (style != null && view.AnalysisDisplayStyleId != style.Id)
                {
                    Modify(doc, ThresholdResultsResources.InitAVFView, () => view.AnalysisDisplayStyleId = style.Id);
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, ThresholdResultsResources.UnableToInitAVFView + " [" + view.Name + "]", 1, true);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 1);
                // The method returns false only when an exception was caught and logged.
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Shows the result points of the floors of a level in the view.
        /// </summary>
        public static void DisplayAVFLevelByFloor(Document doc, View view, Level level, AnalysisRunInfoLive runInfo, IList<ResultPointBase> points)
        {
            // Returns before any manager is made, so a level without points leaves the view
            // untouched.
            if (points == null || points.Count == 0)
                return;

            SpatialFieldManager sfm = GetOrCreateSpatialFieldManager(view);
            ShowPoints(sfm, runInfo, points, view is View3D);
        }

        /// <summary>
        /// Shows the result points of the rooms of a level in the view; a solar access room shows the hours of
        /// direct sun of the room at each of its points. legendPt becomes the corner (max X, max Y, min Z) of the
        /// points shown. Returns whether a room had points.
        /// </summary>
        public static bool DisplayAVFLevelByRoom(Document doc, View view, Level level, AnalysisRunInfoLive runInfo, ref XYZ legendPt)
        {
            bool found = false;
            // legendPt is never reset here, so the caller's starting value takes part in every max
            // and min, and the result covers it as well as the points.
            SpatialFieldManager sfm = GetOrCreateSpatialFieldManager(view);

            foreach (Room room in runInfo.ResultsDataMgr.GetPlacedRoomsAtLevel(level.Id, view))
            {
                IList<ResultPointBase> points = runInfo.ResultsDataMgr.GetRoomResultPoints(room.Id);
                // Rooms without points are skipped and neither move legendPt nor set found.
                if (points == null || points.Count == 0)
                    continue;

                Dictionary<string, double> roomResults;
                // Only solar access rooms with a "RoomHoursValAboveSolarAccess" entry take this
                // branch; other rooms, in any run, show their points through ShowPoints.
                if (runInfo.AnalysisType == AnalysisType.SolarAccess
                    && runInfo.RoomResults.TryGetValue(room.Id.Value, out roomResults)
                    && roomResults.ContainsKey("RoomHoursValAboveSolarAccess"))
                {
                    // One value for the whole room; every point of the room gets it, so the room
                    // shows in a single colour.
                    double hours = roomResults["RoomHoursValAboveSolarAccess"];
                    int resultIndex = GetResultIndex(sfm, ThresholdResultsResources.SolarAccessAVFAnalysisConfigRoomHours,
                        ThresholdResultsResources.SolarAccessResultsAVFDescription, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayHours);
                    // A new primitive for each room, all under the same room-hours result of the
                    // manager.
                    int idx = sfm.AddSpatialFieldPrimitive();
                    sfm.UpdateSpatialFieldPrimitive(idx, new FieldDomainPointsByXYZ(points.Select(p => p.Location).ToList()),
                        new FieldValues(points.Select(p => new ValueAtPoint(new List<double> { hours })).ToList()), resultIndex);
                }
                else
                {
                    ShowPoints(sfm, runInfo, points, view is View3D);
                }

                // Example: points with X up to 10 and a legendPt.X of 4 give 10; points with Z
                // down to 2 and a legendPt.Z of 3 give 2.
                double xMax = Math.Max(points.Max(p => p.Location.X), legendPt.X);
                double yMax = Math.Max(points.Max(p => p.Location.Y), legendPt.Y);
                double zMin = Math.Min(points.Min(p => p.Location.Z), legendPt.Z);
                legendPt = new XYZ(xMax, yMax, zMin);
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Shows the legend of the results in the view, named after the run, at the given point.
        /// </summary>
        public static void SetLegendPosition(Document doc, View view, AnalysisRunInfoLive runInfo, double x, double y, double z)
        {
            // With no analysis display style on the view (an invalid id or another element), the
            // method returns and no legend is set.
            AnalysisDisplayStyle style = doc.GetElement(view.AnalysisDisplayStyleId) as AnalysisDisplayStyle;
            if (style == null)
                return;

            AnalysisDisplayLegendSettings legend = style.GetLegendSettings();
            // The transaction is opened only when a setting has to change, and both flags are then
            // set together.
            if (!legend.ShowLegend || !legend.ShowDataName)
            {
                legend.ShowLegend = true;
                legend.ShowDataName = true;
                Modify(doc, ThresholdResultsResources.DisplayResults, () => style.SetLegendSettings(legend));
            }
            // Placing the legend at (x, y, z) needs a host member that moves a view's legend; the Revit API referenced here has none.
        }

        #region helpers
        private static void Modify(Document doc, string name, Action change)
        {
            // When a transaction is already open, the change joins it, since Revit does not allow
            // a second Transaction to start on a document while one is open.
            if (doc.IsModifiable)
            {
                change();
                return;
            }
            // Otherwise the change gets its own transaction named for the action. If change
            // throws, the transaction is disposed without Commit and its changes are rolled back.
            using (Transaction t = new Transaction(doc, name))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        private static SpatialFieldManager GetOrCreateSpatialFieldManager(View view)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (sfm == null)
            {
                // One value per point, matching the single-value ValueAtPoint lists built in
                // ShowPoints and DisplayAVFLevelByRoom.
                sfm = SpatialFieldManager.CreateSpatialFieldManager(view, 1);
            }
            return sfm;
        }

        // One primitive holding the points, with one result per displayed property of the points.
        private static void ShowPoints(SpatialFieldManager sfm, AnalysisRunInfoLive runInfo, IList<ResultPointBase> points, bool is3d)
        {
            // Needs at least one point. The type of the first point decides both this branch and
            // which properties are read from every point.
            if (points[0] is AggregateSDAResultPoint)
            {
                // One settings object, built from the run's thresholds, is shared by all sDA
                // points.
                SDAResultSettings settings = new SDAResultSettings(runInfo.SDAPctHrThresh, runInfo.ASENumHrThresh, runInfo.ASEArPctThresh, fullAnnualHours);
                foreach (AggregateSDAResultPoint sdaPoint in points.OfType<AggregateSDAResultPoint>())
                {
                    sdaPoint.InitSettings(settings);
                    // Computed here from the thresholds just set, so the PassesBoth result agrees
                    // with PassesSDA and PassesASE in this display.
                    sdaPoint.PassesBoth = sdaPoint.PassesSDA && sdaPoint.PassesASE;
                }
            }

            // All displayed properties share this primitive and domain; each
            // UpdateSpatialFieldPrimitive call stores one property under its own result index.
            int idx = sfm.AddSpatialFieldPrimitive();
            FieldDomainPointsByXYZ domain = new FieldDomainPointsByXYZ(points.Select(p => p.Location).ToList());
            foreach (PropertyInfo property in GetDisplayedProperties(points[0].GetType(), is3d))
            {
                int resultIndex = GetResultIndex(sfm, runInfo.AnalysisType, property.Name);
                bool isIlluminance = property.Name.StartsWith("Illuminance");
                List<ValueAtPoint> values = points.Select(p =>
                {
                    double value = Convert.ToDouble(property.GetValue(p, null));
                    // Example: with a cap of 2000, an Illuminance1 of 3500 becomes 2000, while a
                    // HoursAboveThreshold of 3500 is kept as it is.
                    return new ValueAtPoint(new List<double> { isIlluminance ? Math.Min(value, maxIllumForAvf) : value });
                }).ToList();
                sfm.UpdateSpatialFieldPrimitive(idx, domain, new FieldValues(values), resultIndex);
            }
        }

        private static IEnumerable<PropertyInfo> GetDisplayedProperties(Type pointType, bool is3d)
        {
            foreach (PropertyInfo property in pointType.GetProperties())
            {
                // Inherited attributes are searched too. A property without DisplayAVF is never
                // shown, and one with it is shown only in the kind of view whose flag is set.
                DisplayAVFAttribute display = property.GetCustomAttributes(typeof(DisplayAVFAttribute), true).FirstOrDefault() as DisplayAVFAttribute;
                // Every view that is not a View3D uses the DisplayPlanA flag.
                if (display != null && (is3d ? display.Display3d : display.DisplayPlanA))
                {
                    yield return property;
                }
            }
        }

        // The result of a displayed property: its name, description and units.
        private static int GetResultIndex(SpatialFieldManager sfm, AnalysisType analysisType, string propertyName)
        {
            // In a daylight factor run, the illuminance properties are registered as daylight
            // factor results in percent instead of illuminance in lux and fc.
            bool isDF = analysisType == AnalysisType.DaylightFactor;
            switch (propertyName)
            {
                case "Illuminance1":
                    return isDF
                        ? GetResultIndex(sfm, ThresholdResultsResources.DaylightFactor1, ThresholdResultsResources.DaylightFactor1Desc, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPercent)
                        : GetResultIndex(sfm, ThresholdResultsResources.Illuminance1, ThresholdResultsResources.Illuminance1Desc, null);
                case "Illuminance2":
                    return isDF
                        ? GetResultIndex(sfm, ThresholdResultsResources.DaylightFactor2, ThresholdResultsResources.DaylightFactor2Desc, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPercent)
                        : GetResultIndex(sfm, ThresholdResultsResources.Illuminance2, ThresholdResultsResources.Illuminance2Desc, null);
                case "HoursAboveThreshold":
                    return GetResultIndex(sfm, ThresholdResultsResources.SolarAccessAVFAnalysisConfigDirectSun, ThresholdResultsResources.DirectSunHoursDesc, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayHours);
                case "PassingSDApct":
                    return GetResultIndex(sfm, ThresholdResultsResources.SdaAseAVFAnalysisConfigSDAQual, ThresholdResultsResources.SDAHoursDesc, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPercent);
                case "FailingASEpct":
                    return GetResultIndex(sfm, ThresholdResultsResources.SdaAseAVFAnalysisConfigASEQual, ThresholdResultsResources.ASEHoursDesc, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPercent);
                case "PassesSDA":
                    return GetResultIndex(sfm, ThresholdResultsResources.SdaAseAVFAnalysisConfigSDAPass, ThresholdResultsResources.SDAResultsAVFDescription, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPassOrFail);
                case "PassesASE":
                    return GetResultIndex(sfm, ThresholdResultsResources.SdaAseAVFAnalysisConfigASEPass, ThresholdResultsResources.SDAResultsAVFDescription, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPassOrFail);
                case "PassesBoth":
                    return GetResultIndex(sfm, ThresholdResultsResources.SdaAseAVFAnalysisConfigBothPass, ThresholdResultsResources.SDAResultsAVFDescription, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayPassOrFail);
                default:
                    // A property with no case of its own gets a result named by the prefix plus
                    // the property name, with the bare property name as description.
                    return GetResultIndex(sfm, ThresholdResultsResources.AVFMeasureNamePrefix + propertyName, propertyName, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayDEFAULT);
            }
        }

        // The registered result of that name, registered when missing. A null unit means illuminance: lux and fc.
        private static int GetResultIndex(SpatialFieldManager sfm, string name, string description, string unit)
        {
            // Results are matched by name only, so a name registered earlier is reused even if its
            // description or units differ.
            foreach (int index in sfm.GetRegisteredResults())
            {
                if (sfm.GetResultSchema(index).Name == name)
                {
                    return index;
                }
            }

            AnalysisResultSchema schema = new AnalysisResultSchema(name, description);
            if (unit == null)
            {
                // Lux is the base unit with multiplier 1; fc takes ResultsDataUtil.LuxConversion
                // as its multiplier.
                schema.SetUnits(new List<string> { ThresholdResultsResources.AnalysisTypeUnitNameForDisplayLUX, ThresholdResultsResources.AnalysisTypeUnitNameForDisplayfc },
                                new List<double> { 1.0, ResultsDataUtil.LuxConversion });
            }
            else
            {
                schema.SetUnits(new List<string> { unit }, new List<double> { 1.0 });
            }
            // Later calls with the same name find this result in the loop above instead of
            // registering it again.
            return sfm.RegisterResult(schema);
        }

        private static string GetStyleName(AnalysisType analysisType, bool is3d)
        {
            switch (analysisType)
            {
                case AnalysisType.DaylightFactor:
                    return ThresholdResultsResources.DaylightFactorAnalysisStyleAVF;
                case AnalysisType.LEED2009:
                    return ThresholdResultsResources.LEED2009AnalysisStyleAVF;
                case AnalysisType.LEEDv40:
                    return ThresholdResultsResources.LEEDv40o2AnalysisStyleAVF;
                case AnalysisType.SolarAccess:
                    return is3d ? ThresholdResultsResources.SolarAccessDefaultStyle3D : ThresholdResultsResources.SolarAccessDefaultStylePlan;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    // sDA results use the sDA range style in 3D views and the pass/fail style in
                    // all other views.
                    return is3d ? ThresholdResultsResources.SDADefaultStyle : ThresholdResultsResources.SDAPFDefaultStyle;
                default:
                    // Any other analysis type uses the gradient lighting style.
                    return ThresholdResultsResources.LightingAnalysisDefaultStyle;
            }
        }

        private static AnalysisDisplayStyle FindStyle(Document doc, string name)
        {
            // Matches the exact name; the first style found wins, and null means none exists.
            return new FilteredElementCollector(doc).OfClass(typeof(AnalysisDisplayStyle)).Cast<AnalysisDisplayStyle>().FirstOrDefault(s => s.Name == name);
        }

        private static void CreateStyle(Document doc, string name, AnalysisDisplayColorSettings colors)
        {
            AnalysisDisplayMarkersAndTextSettings markers = new AnalysisDisplayMarkersAndTextSettings();
            // Values are shown by colour only, with no text at the markers.
            markers.ShowText = false;
            AnalysisDisplayLegendSettings legend = new AnalysisDisplayLegendSettings();
            legend.ShowLegend = true;
            legend.ShowDataName = true;
            // The legend shows the result name but not its description.
            legend.ShowDataDescription = false;
            AnalysisDisplayStyle.CreateAnalysisDisplayStyle(doc, name, markers, colors, legend);
        }

        // From blue (low) to red (high).
        private static AnalysisDisplayColorSettings GradientColors()
        {
            AnalysisDisplayColorSettings colors = new AnalysisDisplayColorSettings();
            colors.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor;
            colors.MinColor = new Color(0, 0, 255);
            colors.MaxColor = new Color(255, 0, 0);
            return colors;
        }

        // Below the sDA threshold (% of the hours) red, from it green.
        private static AnalysisDisplayColorSettings SdaColors(int sdaPctHrThresh)
        {
            // Example: with a threshold of 50, a point at 40% is red and one at 60% is green.
            return RangeColors(new Color(255, 0, 0), new Color(0, 176, 80), sdaPctHrThresh);
        }

        // Below the ASE threshold (hours, shown as % of the annual hours) green, from it red.
        private static AnalysisDisplayColorSettings AseColors(int aseNumHrThresh)
        {
            // Example: the default 250 hours gives 250 / 3650 * 100 ≈ 6.85, so points above about
            // 6.85% are red. The cast to double keeps the fraction that integer division would
            // drop to 0.
            return RangeColors(new Color(0, 176, 80), new Color(255, 0, 0), (double)aseNumHrThresh / fullAnnualHours * 100.0);
        }

        // 0 (fails) red, 1 (passes) green.
        private static AnalysisDisplayColorSettings PassFailColors()
        {
            // Boolean results stored as 0 and 1 fall on either side of 0.5.
            return RangeColors(new Color(255, 0, 0), new Color(0, 176, 80), 0.5);
        }

        private static AnalysisDisplayColorSettings RangeColors(Color below, Color above, double boundary)
        {
            AnalysisDisplayColorSettings colors = new AnalysisDisplayColorSettings();
            colors.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.SolidColorRanges;
            colors.MinColor = below;
            colors.MaxColor = above;
            // The one intermediate entry, at the boundary, uses the above colour, which is also
            // MaxColor. The values therefore fall into two solid colours: MinColor below the
            // boundary and the above colour from it on.
            colors.SetIntermediateColors(new List<AnalysisDisplayColorEntry> { new AnalysisDisplayColorEntry(above, boundary) });
            return colors;
        }

        private static void SetSdaAseColors(Document doc, int sdaPctHrThresh, int aseNumHrThresh)
        {
            // The styles are looked up before the transaction, and a style missing from the model
            // is skipped. This has an effect only after CreateAnalysisDisplayStyles has made them.
            AnalysisDisplayStyle sdaStyle = FindStyle(doc, ThresholdResultsResources.SDADefaultStyle);
            AnalysisDisplayStyle aseStyle = FindStyle(doc, ThresholdResultsResources.ASEDefaultStyle);
            Modify(doc, ThresholdResultsResources.CreateAnalysisDisplayStyles, () =>
            {
                if (sdaStyle != null)
                {
                    // Fresh settings replace the style's whole colour settings, and both styles
                    // change in one transaction.
                    sdaStyle.SetColorSettings(SdaColors(sdaPctHrThresh));
                }
                if (aseStyle != null)
                {
                    aseStyle.SetColorSettings(AseColors(aseNumHrThresh));
                }
            });
        }
        #endregion
    }
}
