/*
 * Prepares a lighting analysis run and its sensor input. Threshold settings are copied into the
 * run info and the Revit document for the chosen analysis type, and the shared parameters and room
 * schedule are set up. Floors are turned into rectangular sensor grids:
 * CreateSensorGridsFromAggregateFloors groups floors per level by nearby elevation into outlines.
 * Each outline goes through CreateSensorGridsFromOutline and AdjustBoundingBox, which enlarge and
 * tile it, and each tile becomes a Sensor in CreateSensorGridFromBoundingBox. Most methods log
 * exceptions and report failure by a bool or a partial list, and GetCost sets and resets the
 * shared raasConnectionError flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using User = LightThresholds.Properties.Settings;
using Autodesk.Revit.UI.Selection;
using LightThresholds.UI;
using Autodesk.Revit.Attributes;

using InsightRaaS;
using ThresholdResults;
using System.Security.Cryptography.X509Certificates;

using CCManager;
using System.Linq;

namespace LightThresholds
{
	public partial class LightAnalysis

	{
		//====================================================================
		// STORE/UPDATE THRESH & ANALYSIS SETTINGS
		//====================================================================
		private bool StoreThresholdValuesFromAnalysisType(AnalysisRunInfoLive analysisRunJobsInfo)
		{
			// Copies the threshold settings for the run's analysis type into the run info object
			// and into the Revit document under the run's timestamp, so both hold the same values.
			// Returns false only when an exception is caught, and any fields assigned before the
			// failure stay assigned.
			var success = true;
			RDALogger.LogMessage(RDALogger.MainLog, "- " + System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
			try {
				string analysisTimeStamp = analysisRunJobsInfo.GetAnalysisTimeStamp();

				switch (analysisRunJobsInfo.AnalysisType) {
					case ThresholdResults.AnalysisType.Daylighting: {
							var lowerThreshold = User.Default.LowerThreshold;
							var upperThreshold = User.Default.UpperThreshold;
							// The unit check ignores case. Any unit other than "lux" has both
							// daylighting thresholds divided by ResultsDataUtil.LuxConversion
							// before they are stored. A null ThresholdUnit throws here and ends in
							// the catch, which returns false.
							if (User.Default.ThresholdUnit.ToLower().CompareTo("lux") != 0) {
								lowerThreshold /= ResultsDataUtil.LuxConversion;
								upperThreshold /= ResultsDataUtil.LuxConversion;
							}
							analysisRunJobsInfo.MinThreshold = lowerThreshold;
							analysisRunJobsInfo.MaxThreshold = upperThreshold;
							LARDataAccess.SetMinThreshold(_revitDocument, lowerThreshold, analysisTimeStamp);
							LARDataAccess.SetMaxThreshold(_revitDocument, upperThreshold, analysisTimeStamp);
							break;
						}
					// Daylight factor thresholds come from their own settings and are stored
					// without any unit conversion.
					case ThresholdResults.AnalysisType.Daylight_Factor: {
							var lowerThreshold = User.Default.LowerThresholdDF;
							var upperThreshold = User.Default.UpperThresholdDF;
							analysisRunJobsInfo.MinThreshold = lowerThreshold;
							analysisRunJobsInfo.MaxThreshold = upperThreshold;
							LARDataAccess.SetMinThreshold(_revitDocument, lowerThreshold, analysisTimeStamp);
							LARDataAccess.SetMaxThreshold(_revitDocument, upperThreshold, analysisTimeStamp);
							break;
						}
					case ThresholdResults.AnalysisType.SolarAccess: {
							analysisRunJobsInfo.SolarAccessIllumThreshold = User.Default.SolarAccessIllumThreshold;
							analysisRunJobsInfo.SolarAccessMinimumNmHours = User.Default.SolarAccessMinimumNmHours;
							LARDataAccess.SetSolarAccessThresholds(_revitDocument,
																	User.Default.SolarAccessMinimumNmHours,
																	User.Default.SolarAccessIllumThreshold,
																	analysisTimeStamp);
							break;
						}
					// The SDA and ASE cases make the same assignments and the same store call, so
					// all the SDA and ASE thresholds are saved whichever of the two types runs.
					// Editing one case without the other makes the two run types store different
					// sets.
					case ThresholdResults.AnalysisType.SDA: {
							analysisRunJobsInfo.SDAIllumThresh = User.Default.SDAIllumThresh;
							analysisRunJobsInfo.SDAPctHrThresh = User.Default.SDAPctHrThresh;
							analysisRunJobsInfo.ASEIllumThresh = User.Default.ASEIllumThresh;
							analysisRunJobsInfo.ASENumHrThresh = User.Default.ASENumHrThresh;
							analysisRunJobsInfo.ASEArPctThresh = User.Default.ASEArPctThresh;
							analysisRunJobsInfo.SDA2PtThresh = User.Default.SDAAPct2Thresh;	
							analysisRunJobsInfo.SDA3PtThresh = User.Default.SDAAPct3Thresh;
							// The arguments here follow a different order from the assignments
							// above: the timestamp comes first, then the SDA illuminance and hour
							// percentage, then the two SDAAPct settings, then the three ASE
							// values.
							LARDataAccess.SetSDAASEThresholds(_revitDocument,
																analysisTimeStamp,
																User.Default.SDAIllumThresh,
																User.Default.SDAPctHrThresh,
                            													User.Default.SDAAPct2Thresh,
                               										            User.Default.SDAAPct3Thresh,
																User.Default.ASEIllumThresh,
																User.Default.ASENumHrThresh,
																User.Default.ASEArPctThresh);
							break;
						}
					case ThresholdResults.AnalysisType.ASE: {

							analysisRunJobsInfo.SDAIllumThresh = User.Default.SDAIllumThresh;
							analysisRunJobsInfo.SDAPctHrThresh = User.Default.SDAPctHrThresh;
							analysisRunJobsInfo.ASEIllumThresh = User.Default.ASEIllumThresh;
							analysisRunJobsInfo.ASENumHrThresh = User.Default.ASENumHrThresh;
							analysisRunJobsInfo.ASEArPctThresh = User.Default.ASEArPctThresh;
							analysisRunJobsInfo.SDA2PtThresh = User.Default.SDAAPct2Thresh;
							analysisRunJobsInfo.SDA3PtThresh = User.Default.SDAAPct3Thresh;
							LARDataAccess.SetSDAASEThresholds(_revitDocument,
																analysisTimeStamp,																
																User.Default.SDAIllumThresh,
																User.Default.SDAPctHrThresh,
																User.Default.SDAAPct2Thresh,
																User.Default.SDAAPct3Thresh,
																User.Default.ASEIllumThresh,
																User.Default.ASENumHrThresh,
																User.Default.ASEArPctThresh);
							break;
						}
					// LEED4 ignores the user settings and stores the fixed pair 300 and 3000, with
					// no unit conversion.
					case ThresholdResults.AnalysisType.LEED4: {
							var lowerThreshold = 300.0;
							var upperThreshold = 3000.0;
							analysisRunJobsInfo.MinThreshold = lowerThreshold;
							analysisRunJobsInfo.MaxThreshold = upperThreshold;
							LARDataAccess.SetMinThreshold(_revitDocument, lowerThreshold, analysisTimeStamp);
							LARDataAccess.SetMaxThreshold(_revitDocument, upperThreshold, analysisTimeStamp);
							break;
						}
					default: {
							// Any other type, such as LEED2009, stores 10 and 500 divided by
							// LuxConversion, the same scaling that the daylighting case applies to
							// non-lux input.
							var lowerThreshold = (10.0 / ResultsDataUtil.LuxConversion);
							var upperThreshold = (500.0 / ResultsDataUtil.LuxConversion);
							analysisRunJobsInfo.MinThreshold = lowerThreshold;
							analysisRunJobsInfo.MaxThreshold = upperThreshold;
							LARDataAccess.SetMinThreshold(_revitDocument, lowerThreshold, analysisTimeStamp);
							LARDataAccess.SetMaxThreshold(_revitDocument, upperThreshold, analysisTimeStamp);
							break;
						}
				}
			}
			catch (Exception argE) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 0, true);
				success = false;
			}
			return success;
		}
		//===================================

		//====================================================================
		// SHARED NAMES
		//====================================================================

		private int GetAnalysisPlaneHeight(ThresholdResults.AnalysisType type)
		{
			// Returns the raw setting for the type, with no unit conversion, and types not listed
			// in the switch fall back to 32.
			const int defaultVal = 32;
			int returnVal = defaultVal;
			switch (type) {
				case ThresholdResults.AnalysisType.Daylighting:
				case ThresholdResults.AnalysisType.Daylight_Factor:
					returnVal = User.Default.AnalysisPlaneHeight;
					break;
				case ThresholdResults.AnalysisType.LEED2009:
					returnVal = User.Default.LEED2009AnalysisPlaneHeight;
					break;
				case ThresholdResults.AnalysisType.LEED4:
					returnVal = User.Default.LEED4AnalysisPlaneHeight;
					break;
				case ThresholdResults.AnalysisType.SolarAccess:
					returnVal = User.Default.SolarAccessPlaneHeight;
					break;
				case ThresholdResults.AnalysisType.SDA:
				case ThresholdResults.AnalysisType.ASE:
					returnVal = User.Default.SDAAnalysisPlaneHeight;
					break;
			}
			return returnVal;
		}

		private bool SetupSharedParameters(ThresholdResults.AnalysisType analysisType)
		{
			// isLEED stays true for every type and only isSDA changes. SetLARRoomDefaultValues
			// therefore receives (true, false, false, false) for the daylighting and LEED group
			// and (true, false, false, true) for solar access, SDA and ASE. A type in neither
			// group leaves success false, so no defaults are written and the method returns false.
			var returnVal = true;
			var isLEED = true;
			var isSA = false;
			var isSDA = false;
			var isASE = false;
			try {
				var paramUtil = new ParameterUtil(_revitUIApp, _revitDocument);
				var success = false;
				switch (analysisType) {
					case ThresholdResults.AnalysisType.Daylighting:
					case ThresholdResults.AnalysisType.Daylight_Factor:
					case ThresholdResults.AnalysisType.LEED4:
					case ThresholdResults.AnalysisType.LEED2009:
						success = paramUtil.SetupSharedParametersForLeed();
						break;
					case ThresholdResults.AnalysisType.SolarAccess:
					case ThresholdResults.AnalysisType.SDA:
					case ThresholdResults.AnalysisType.ASE:
						success = paramUtil.SetupSharedParametersForAggregateResults();
						isASE = false;
						isSDA = true;
						isSA = false;
						break;
				}
				// Room defaults are written only when the parameter setup call reports success. On
				// failure the method returns false without touching them.
				returnVal = success;
				if (success) {
					paramUtil.SetLARRoomDefaultValues(isLEED, isSA, isASE, isSDA);
				}
			}
			catch (Exception argE) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 0, true);
				returnVal = false;
			}
			return returnVal;
		}

		private bool SetupRoomSchedule(ThresholdResults.AnalysisRunInfoLive runInfo, bool clearSchedule)
		{
			// Picks the schedule helper for the run's type and treats a null schedule as failure.
			// A type outside the three groups leaves schedule null and so returns false.
			// clearSchedule is passed to the helper unchanged.
			var type = runInfo.AnalysisType;
			bool bSuccess = true;
			try {
				ViewSchedule schedule = null;
				switch (type) {
					case ThresholdResults.AnalysisType.Daylighting:
					case ThresholdResults.AnalysisType.Daylight_Factor:
					case ThresholdResults.AnalysisType.LEED2009:
					case ThresholdResults.AnalysisType.LEED4:
						// Daylighting schedule:
						var daylightingUtil = new ThresholdResults.DaylightingScheduleUtil(_revitDocument);
						schedule = daylightingUtil.GetOrCreateDaylightingRoomSchedule(runInfo, clearSchedule);
						break;

					case ThresholdResults.AnalysisType.SolarAccess:
						// The solar access helper reads the minimum-hours value from the user
						// settings, not from runInfo.
						var solarAccessUtil = new ThresholdResults.SolarAccessScheduleUtil(_revitDocument, User.Default.SolarAccessMinimumNmHours);

						schedule = solarAccessUtil.GetOrCreateSchedule(clearSchedule);
						break;


					case ThresholdResults.AnalysisType.SDA:
					case ThresholdResults.AnalysisType.ASE:
						// SDA ASE schedule:
						var sdaAseUtil = new ThresholdResults.SdaAseScheduleUtil(_revitDocument, runInfo);
						schedule = sdaAseUtil.GetOrCreateSchedule(runInfo, clearSchedule);
						break;
				}
				if (schedule == null) {
					bSuccess = false;
				}
			}
			catch (Exception argE) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 0, true);
				bSuccess = false;
			}
			return bSuccess;
		}

		/// <summary>
		/// Converts a bounding box of outline into sensor grids. 
		/// </summary>
		/// <remarks>
		/// Can produce multiple sensors when bounding box exceeds the RaaS desensing grid limitations. 
		/// </remarks>
		private List<Sensor> CreateSensorGridsFromOutline(Autodesk.Revit.DB.Outline outline, string viewName, AnalysisQuality quality)
		{
			// Wraps the outline's corners in a BoundingBoxXYZ so the splitting helpers, which work
			// on bounding boxes, can enlarge and tile it. When an exception is caught it returns
			// an empty or partial list, never null.
			var sensorGrids = new List<Sensor>();
			try {
				Autodesk.Revit.DB.Options opt = _revitUIApp.Application.Create.NewGeometryOptions();
				opt.ComputeReferences = true;

				XYZ outlineMin = outline.MinimumPoint;
				XYZ outlineMax = outline.MaximumPoint;
				var tempBoundingBox = new BoundingBoxXYZ();
				tempBoundingBox.Min = outlineMin;
				tempBoundingBox.Max = outlineMax;

				// AdjustBoundingBox enlarges the temporary box in place before tiling it, and the
				// outline itself is left unchanged.
				var boxes = AdjustBoundingBox(ref tempBoundingBox, quality);
				foreach (var box in boxes) {
					var sensorGrid = CreateSensorGridFromBoundingBox(viewName, box, quality);
					if (sensorGrid != null) {
						sensorGrids.Add(sensorGrid);
					}
				}
			}
			catch (Exception argE) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 0, true);
			}
			return sensorGrids;
		}

		/// <summary>
		/// Converts a Floor element into a List of sensor grids. 
		/// </summary>
		/// <remarks>
		/// Can produce many sensors when bounding box exceeds the RaaS desensing grid limitations. 
		/// </remarks>
		private List<Sensor> CreateSensorGridsFromFloor(Floor floor, string viewName, AnalysisQuality quality)
		{
			var sensorGrids = new List<Sensor>();
			// This log line reads floor.Name before the try block, so a null floor throws to the
			// caller instead of returning an empty list.
			RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + "(Floor: " + floor.Name + ")", 1);

			try {
				Autodesk.Revit.DB.Options opt = _revitUIApp.Application.Create.NewGeometryOptions();
				opt.ComputeReferences = true;

				// The grid covers the bounding box of the floor's computed geometry, which is then
				// enlarged and tiled the same way as an outline.
				var geoElement = floor.get_Geometry(opt);
				var floorBoundingBox = geoElement.GetBoundingBox();

				var boxes = this.AdjustBoundingBox(ref floorBoundingBox, quality);
				foreach (var box in boxes) {
					var sensorGrid = CreateSensorGridFromBoundingBox(viewName, box, quality);
					if (sensorGrid != null) {
						sensorGrids.Add(sensorGrid);
					}
				}
			}
			catch (Exception argE) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 0, true);
			}
			return sensorGrids;
		}

		private Sensor CreateSensorGridFromBoundingBox(string viewName, BoundingBoxXYZ boundingBox, AnalysisQuality quality)
		{
			// Builds one rectangular sensor lying above the box's top face. All three corners
			// share a Z of Max.Z plus the plane height, and the fourth corner is implied by the
			// other three.
			Sensor result = null;
			XYZ boxMin = boundingBox.Min;
			XYZ boxMax = boundingBox.Max;
			// Dividing by 12 turns the setting from inches into feet, Revit's internal length
			// unit, so 30 gives 2.5. This always reads the general AnalysisPlaneHeight setting,
			// whatever the run's analysis type.
			var planeHeight = (User.Default.AnalysisPlaneHeight / 12.0);
			XYZ bottomLeft = new XYZ(boxMin.X, boxMin.Y, (boxMax.Z + planeHeight));
			XYZ bottomRight = new XYZ(boxMax.X, boxMin.Y, (boxMax.Z + planeHeight));
			XYZ topLeft = new XYZ(boxMin.X, boxMax.Y, (boxMax.Z + planeHeight));
			// Footprint sizes are first rounded up to whole feet, so a box 37.4 ft wide gives 38.
			int width = (int)System.Math.Ceiling((boxMax.X - boxMin.X));
			int length = (int)System.Math.Ceiling((boxMax.Y - boxMin.Y));

			// Higher density can trigger error: "Density greater than desensed grid" if the area is not accounted for
			double gridDensity = (12.0 / AnalysisGridUtility.AnalysisGridDensityMap[quality]);
			// Multiplying by the cells-per-foot factor and truncating converts feet to grid cells.
			// With a map value of 24, gridDensity is 0.5 and 38 ft becomes 19 cells.
			width = (int)(width * gridDensity);
			length = (int)(length * gridDensity);

			var grid = new Sensor() {
				BottomLeft = this.XYZToString(bottomLeft),
				BottomRight = this.XYZToString(bottomRight),
				TopLeft = this.XYZToString(topLeft),
				GridHeight = length,
				GridWidth = width
			};
			result = grid;
			return result;
		}

		private bool CreateSensorGridsFromAggregateFloors(AnalysisRunInfoLive analysisRunJobsInfo, IList<DisplayLevel> levelsToExport, out List<Sensor> sensors)
		{
			// sensors is assigned before the try, so callers always get a list holding whatever
			// was built before any exception.
			bool bSuccess = true;
			sensors = new List<Sensor>();
			Autodesk.Revit.DB.Options opt = _revitUIApp.Application.Create.NewGeometryOptions();
			opt.ComputeReferences = true;

			try {

				var view = viewManager.GetOrCreateViewForAnalysis(_revitDocument, true);
				var viewName = view.Name;
				// AllFloors is cleared before filling so it ends up parallel to sensors, with each
				// sensor appended below matched by one floor id at the same index.
				analysisRunJobsInfo.AllFloors.Clear();

				foreach (var lvl in levelsToExport) {

					var levelId = lvl.ID;
					// Align sensor elevations between similar floors
					var boundingBoxAtElevation = new Dictionary<double, List<Autodesk.Revit.DB.Outline>>();
					var outlineFloorMap = new Dictionary<double, IList<ElementId>>();


					var sensorFloors = this.dataUtil.GetFloorsAtLevel(levelId, view, false);
					// The merge below only folds a floor into an existing key lower than its own
					// elevation, so the order of these pairs decides which keys form.
					var floorElevationsOrderedPairs = OrderFloorsByElevation(_revitDocument, sensorFloors, true);

					foreach (var pair in floorElevationsOrderedPairs) {
						var floor = pair.floor;
						var elevation = pair.elevation;

						var geoElement = floor.get_Geometry(opt);
						var floorBoundingBox = geoElement.GetBoundingBox();

						var bounds = floorBoundingBox;

						// The loop iterates over a snapshot of the keys because its body adds and
						// removes keys. A floor sitting above an existing key by less than
						// floorElBuffer moves that key's outlines and ids to the midpoint
						// elevation: key 10.0 and a floor at 10.4, with a buffer of 1, give a new
						// key of 10.2. The floor's id is appended to the moved list, and the
						// outlines are stretched to include points at the new elevation.
						foreach (var key in boundingBoxAtElevation.Keys.ToList()) {
							if (System.Math.Abs((elevation - key)) < floorElBuffer && elevation > key) {
								elevation = (elevation + key) / 2;
								boundingBoxAtElevation[elevation] = boundingBoxAtElevation[key];
								outlineFloorMap[elevation] = outlineFloorMap[key];
								outlineFloorMap[elevation].Add(floor.Id);
								boundingBoxAtElevation.Remove(key);

								foreach (var outline in boundingBoxAtElevation[elevation]) {
									outline.AddPoint(new XYZ(outline.MinimumPoint.X, outline.MinimumPoint.Y, elevation));
									outline.AddPoint(new XYZ(outline.MaximumPoint.X, outline.MaximumPoint.Y, elevation));
								}
							}
						}

						// When no key matches the elevation, the floor starts a new outline and id
						// list there.
						if (!boundingBoxAtElevation.ContainsKey(elevation)) {
							var outline = new Autodesk.Revit.DB.Outline(bounds.Min, bounds.Max);
							boundingBoxAtElevation[elevation] = new List<Autodesk.Revit.DB.Outline>();
							boundingBoxAtElevation[elevation].Add(outline);
							if (!outlineFloorMap.ContainsKey(elevation)) {
								outlineFloorMap[elevation] = new List<ElementId>();
							}
							outlineFloorMap[elevation].Add(floor.Id);
						} else {
							// The floor's corners are tested against each existing outline at this
							// height with a tolerance of 1.0. A touching outline grows to cover
							// the floor, and one fresh outline plus id is appended for each
							// outline the floor does not touch. The ToList copy means outlines
							// appended here are not tested again for this floor.
							foreach (var outline in boundingBoxAtElevation[elevation].ToList()) {
								// Expand bounding box if it overlaps with existing boundary Z level
								if (outline.Contains(new XYZ(bounds.Min.X, bounds.Min.Y, elevation), 1.0) || 
									outline.Contains(new XYZ(bounds.Min.X, bounds.Max.Y, elevation), 1.0) || 
									outline.Contains(new XYZ(bounds.Max.X, bounds.Max.Y, elevation), 1.0) || 
									outline.Contains(new XYZ(bounds.Max.X, bounds.Min.Y, elevation), 1.0) 
									) {
									outline.AddPoint(bounds.Min);
									outline.AddPoint(bounds.Max);
								} else { // Or create separate sensor
									var outline1 = new Autodesk.Revit.DB.Outline(bounds.Min, bounds.Max);
									boundingBoxAtElevation[elevation].Add(outline1);
									outlineFloorMap[elevation].Add(floor.Id);
								}
							}
						}
					}

					// Each outline is tiled into one or more sensors, and every tile adds the
					// floor id stored at the outline's position. This pairing relies on the
					// outline and id lists at a key holding the same number of entries in the same
					// order.
					foreach (var key in boundingBoxAtElevation.Keys) {
						for (int i = 0 ; i < boundingBoxAtElevation[key].Count() ; i++) {
							var grids = CreateSensorGridsFromOutline(boundingBoxAtElevation[key][i], viewName, analysisRunJobsInfo.JobQuality);
							foreach (var grid in grids) {
								sensors.Add(grid);
								analysisRunJobsInfo.AllFloors.Add(outlineFloorMap[key][i]);
							}
						}
					}
				}
			}

			catch (Exception argE) {
				// An exception ends processing of all remaining levels and returns false, and
				// sensors and AllFloors keep what was added so far.
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, argE.Message), 1, true);
				bSuccess = false;

			}
			return bSuccess;
		}

		/// <summary>
		/// Adjusts the size of the existing bounding box so that sensor grid is above the minimum size
		/// </summary>
		private bool MakeBoundingBoxMinSize(ref BoundingBoxXYZ boundingBox, int minSize)
		{
			// Grows the box by moving only Max in X and Y, leaving Min and Z unchanged. Sizes are
			// compared after rounding up: a width of 7.3 rounds to 8, and with minSize 10 the
			// difference of 2 moves Max.X so the width becomes 9.3, which rounds to 10. Returns
			// true when either side grew, and the change applies to the object the caller passed.
			var expanded = false;
			var boundedWidth = (int)System.Math.Ceiling((boundingBox.Max.X - boundingBox.Min.X));
			var boundedLength = (int)System.Math.Ceiling((boundingBox.Max.Y - boundingBox.Min.Y));
			var boundingBoxMaxX = boundingBox.Max.X;
			var boundingBoxMaxY = boundingBox.Max.Y;

			if (boundedWidth < minSize) {
				double difference = (minSize - boundedWidth);
				boundingBoxMaxX = boundingBox.Max.X + difference;
				expanded = true;
			}
			if (boundedLength < minSize) {
				double difference = (minSize - boundedLength);
				boundingBoxMaxY = boundingBox.Max.Y + difference;
				expanded = true;
			}
			if (expanded) {
				var minMax = new XYZ(boundingBoxMaxX, boundingBoxMaxY, boundingBox.Max.Z);
				boundingBox.Max = minMax;
			}
			return expanded;
		}

		private bool MakeBoundingBoxMinSize1FootDensity(ref BoundingBoxXYZ boundingBox)
		{
			// Makes the same enlargement as MakeBoundingBoxMinSize, but the minimum is minGridSize
			// converted to an int, without the quality density scaling. Convert.ToInt32 rounds to
			// the nearest integer, sending halves to the even number.
			bool expanded = false;
			var minSizeFt = System.Convert.ToInt32(minGridSize);
			int boundedWidth = (int)System.Math.Ceiling((boundingBox.Max.X - boundingBox.Min.X));
			int boundedLength = (int)System.Math.Ceiling((boundingBox.Max.Y - boundingBox.Min.Y));
			double boundingBoxMaxX = boundingBox.Max.X;
			double boundingBoxMaxY = boundingBox.Max.Y;

			if (boundedWidth < minSizeFt) {
				double difference = (minSizeFt - boundedWidth);
				boundingBoxMaxX = boundingBox.Max.X + difference;
				expanded = true;
			}
			if (boundedLength < minSizeFt) {
				double difference = (minSizeFt - boundedLength);
				boundingBoxMaxY = boundingBox.Max.Y + difference;
				expanded = true;
			}
			if (expanded) {
				var minMax = new XYZ(boundingBoxMaxX, boundingBoxMaxY, boundingBox.Max.Z);
				boundingBox.Max = minMax;
			}
			return expanded;
		}
		
		private List<BoundingBoxXYZ> AdjustBoundingBox(ref BoundingBoxXYZ boundingBox, AnalysisQuality quality)
		{
			var boundingBoxes = new List<BoundingBoxXYZ>();

			// Dividing by the cells-per-foot factor turns the grid-count limits into feet, so with
			// gridDensity 0.5 a limit of 10 cells becomes 20 ft. Both results are truncated to
			// whole feet.
			double gridDensity = (12.0 / AnalysisGridUtility.AnalysisGridDensityMap[quality]);
			var gridWidthFt = (int)(minGridSize / gridDensity);

			var maxGridSizeFt = (int)(System.Math.Floor(maxGridSize / gridDensity));

			// The box is enlarged to the minimum before splitting, so even a tiny floor yields one
			// grid of at least that size and the returned list is never empty.
			MakeBoundingBoxMinSize(ref boundingBox, gridWidthFt);
			boundingBoxes = BreakBoundingUpIfNeeded(boundingBox, gridWidthFt, maxGridSizeFt);

			return boundingBoxes;
		}

		/// <summary>
		/// Creates bounding boxes of a maximum size, which iterate in predetermined increment. 
		/// </summary>
		private List<BoundingBoxXYZ> BreakBoundingUpIfNeeded(BoundingBoxXYZ boundingBox, int minSize, int maxSize)
		{

			// Splits the box in two passes. First, strips maxSize feet wide are cut from the low X
			// end. With maxSize 100 and a box from X 0 to 250 and Y 0 to 50, this gives strips
			// 0–100 and 100–200, and the 200–250 remainder is the passed box itself, shrunk in
			// place. Pieces still too long in Y go to workingBoxes, which the second pass cuts
			// along Y.
			var boxes = new List<BoundingBoxXYZ>();
			int width = (int)System.Math.Ceiling((boundingBox.Max.X - boundingBox.Min.X));
			int length = (int)System.Math.Ceiling((boundingBox.Max.Y - boundingBox.Min.Y));
			double boundingBoxElevation = boundingBox.Max.Z;

			// Sides are rounded up, so a side of 100.2 with maxSize 100 counts as 101 and triggers
			// splitting.
			if (width <= maxSize && length <= maxSize) {
				boxes.Add(boundingBox);
			} else {
				var workingBoxes = new List<BoundingBoxXYZ>();
				var boundingBoxMaxY = boundingBox.Max.Y;
				var boundingBoxMinY = boundingBox.Min.Y;
				while (width > maxSize) {
					// Each new strip keeps the original Min, including its Z, while Max takes its
					// Z from the box's top. Only Max.Z is later used for the sensor plane.
					var boundingBoxMaxX = (boundingBox.Min.X + maxSize);
					var boundingBoxNew = new BoundingBoxXYZ();
					boundingBoxNew.Min = boundingBox.Min;
					boundingBoxNew.Max = new XYZ(boundingBoxMaxX, boundingBoxMaxY, boundingBoxElevation);
					if (IsBoundingBoxSmallEnough(boundingBoxNew, maxSize)) {
						boxes.Add(boundingBoxNew);
					} else {
						workingBoxes.Add(boundingBoxNew);
					}
					// Moving Min forward shrinks the passed box, which becomes the next remainder,
					// and its Min Z is set to the top elevation.
					boundingBox.Min = new XYZ(boundingBoxMaxX, boundingBoxMinY, boundingBoxElevation);
					width = (int)System.Math.Ceiling((boundingBox.Max.X - boundingBox.Min.X));
				}
				// The last X remainder can be narrower than the minimum, for example 3 ft. It is
				// widened back to minSize by moving Max.X, which extends it beyond the original
				// box's Max.X.
				MakeBoundingBoxMinSize(ref boundingBox, minSize);
				if (IsBoundingBoxSmallEnough(boundingBox, maxSize)) {
					boxes.Add(boundingBox);
				} else {
					workingBoxes.Add(boundingBox);
				}
				var wbCount = workingBoxes.Count;
				for (var i = 0 ; i < wbCount ; i++) {
					var reBoundingBox = workingBoxes[i];
					length = (int)System.Math.Ceiling((reBoundingBox.Max.Y - reBoundingBox.Min.Y));
					var boundingBoxMaxX = reBoundingBox.Max.X;
					var boundingBoxMinX = reBoundingBox.Min.X;
					// Y pieces are added without a size check because their width was settled by
					// the X pass. The last piece is widened to minSize in Y if it fell short.
					while (length > maxSize) {
						var boundingBoxMin = reBoundingBox.Min;
						var boundingBoxNew = new BoundingBoxXYZ();
						boundingBoxNew.Min = boundingBoxMin;
						boundingBoxMaxY = (boundingBoxMin.Y + maxSize);
						boundingBoxNew.Max = new XYZ(boundingBoxMaxX, boundingBoxMaxY, boundingBoxElevation);
						boxes.Add(boundingBoxNew);
						reBoundingBox.Min = new XYZ(boundingBoxMinX, boundingBoxMaxY, boundingBoxElevation);
						length = (int)System.Math.Ceiling((reBoundingBox.Max.Y - reBoundingBox.Min.Y));
					}
					MakeBoundingBoxMinSize(ref reBoundingBox, minSize);
					boxes.Add(reBoundingBox);
				}
			}
			return boxes;
		}

		private bool IsBoundingBoxSmallEnough(BoundingBoxXYZ boundingBox, int maxSize)
		{
			var isSmallEnough = true;
			// Both sides are rounded up before comparing, matching the splitting loop, so a box
			// this accepts is not split again.
			var width = (int)System.Math.Ceiling((boundingBox.Max.X - boundingBox.Min.X));
			var length = (int)System.Math.Ceiling((boundingBox.Max.Y - boundingBox.Min.Y));
			if (width > maxSize || length > maxSize) {
				isSmallEnough = false;
			}
			return isSmallEnough;
		}

		private string XYZToString(XYZ xyz)
		{
			// Formats each coordinate with six decimals, separated by single spaces. XYZFromString
			// parses the same layout back.
			var result = StringUtil.GetDecimalString(xyz.X, "F6") + " " + StringUtil.GetDecimalString(xyz.Y, "F6") + " " + StringUtil.GetDecimalString(xyz.Z, "F6");
			return result;
		}

		private XYZ XYZFromString(string point)
		{
			// A string that does not split into exactly three parts gives the origin. A part that
			// fails to parse gives 0 on that axis, because TryParse writes 0 on failure. Splitting
			// is on single spaces, so a double space yields an empty part that counts toward the
			// three.
			var x = 0.0;
			var y = 0.0;
			var z = 0.0;
			var split = point.Split(' ');
			if (split.Length == 3) {
				double.TryParse(split[0], out x);
				double.TryParse(split[1], out y);
				double.TryParse(split[2], out z);
			}
			var result = new XYZ(x, y, z);
			return result;
		}
		 
		//===================================

		#region PRICING
		public bool GetCost(IList<DisplayLevel> levelsToExport, AnalysisQuality quality,
							out int cost, out int available, out int totalAvailable, out bool hasService)
		{
			// All outputs start at zero and false, so every failure path reports no cost. success
			// is set only from GetJobPriceAndAvailableCredits.
			var success = false;
			hasService = false;
			cost = available = totalAvailable = 0;

			RDALogger.LogMessage(RDALogger.MainLog, "raas.GetUserId", 0);
			string user = string.Empty;
			try {
				// raasConnectionError is cleared once a user id is obtained, and either catch
				// below sets it again. A failure in GetUserId goes straight to the outer catch.
				user = raas.GetUserId();
                raasConnectionError = false;

                try {
					string accountId;
					// The point count, derived from the levels and the quality, is the input to
					// the price query below.
					int numPoints = GetTotalRenderPointsForPricing(quality, levelsToExport);

					RDALogger.LogMessage(RDALogger.MainLog, "GetTotalRenderPointsForPricing variables:", 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- CurrUserId: " + analysisManager.CurrUserId, 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- user: " + user, 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- quality: " + quality.ToString(), 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- numPoints: " + numPoints.ToString(), 1);

					// For check box
					try {
						List<string> serviceTypes;
						// If this lookup itself throws, hasService is set to true, so a failed
						// lookup reports the service as present and the price query still runs.
						hasService = MeteringClient.DoesUserHaveService(user, MeteringClient.AnalysisQualitySvcTypeMap[quality], out accountId, out serviceTypes);

						if (!hasService) {
							RDALogger.LogMessage(RDALogger.MainLog, "** User does not have service: [" + MeteringClient.AnalysisQualitySvcTypeMap[quality] + "]", 1, true);
							RDALogger.LogMessage(RDALogger.MainLog, "   Available services include: ", 1);
							foreach (var service in serviceTypes) {
								RDALogger.LogMessage(RDALogger.MainLog, "- [" + service + "]", 2);
							}
						}
					}
					catch {
						RDALogger.LogMessage(RDALogger.MainLog, "CCManager.MeteringClient.DoesUserHaveService() fails, probably using old RaaSShared from Dynamo", 1);
						hasService = true;
					}

					// accountId is overwritten by this call, so the value logged below comes from
					// the pricing query. cost and both credit outputs are set only here.
					success = MeteringClient.GetJobPriceAndAvailableCredits(user, quality, numPoints,
																			out available, out totalAvailable, out cost, out accountId);
					RDALogger.LogMessage(RDALogger.MainLog, "GetJobPriceAndAvailableCredits returned:", 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- success: " + success.ToString(), 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- available: " + available.ToString(), 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- cost: " + cost.ToString(), 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- accountId: " + accountId, 1);
					RDALogger.LogMessage(RDALogger.MainLog, "- hasService: " + hasService.ToString(), 1);
				}
				catch (Exception ex) {
					RDALogger.LogMessage(RDALogger.MainLog, "**Inner Exception in GetCost() > GetJobPriceAndAvailableCredits()", 0);
					RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                    raasConnectionError = true;
                }


			}
			catch (Exception e) {
				RDALogger.LogMessage(RDALogger.MainLog, "**Outer Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, e.Message), 0, true);
                raasConnectionError = true;
            }

			// Any failure path shows one dialog and then clears the flag, so the field does not
			// carry the error into the next call. In that case success has stayed false.
			if (raasConnectionError) {
				RDALogger.LogMessage(RDALogger.MainLog, "**RaasConnectionError in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0, true);
				var rdaDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
				rdaDialog.TitleAutoPrefix = false;
				rdaDialog.MainInstruction = LightThresholdsResources.UnableToReachRenderService;
				rdaDialog.Show();
				raasConnectionError = false;
			}

			return success;
		}
		#endregion
	}
}
