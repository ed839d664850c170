/*
 * Prepares and records a lighting analysis run inside Revit. It builds rendering requests whose
 * sensor grid lies over a bounding box, measures render extents, orders floors by elevation,
 * checks the cloud session, and collects rooms, floors and site location. InitLeedAnalysisForm
 * sets up the dialog in a fixed order: it creates analysisForm before the Init steps write into
 * it, and InitLevels fills the shared exportLevels list that InitCloudCredits then prices.
 * StoreCommonAnalysisData writes the run's settings to document storage, each entry keyed by one
 * timestamp taken from the run info, and calls StoreSpdViewInfoForRun for the view's phase and
 * design-option state.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

using Autodesk.LightingAnalysis.Utility;

using InsightRaaS;
using CCManager;
using ClimateData;
using ThresholdResults;
using System.Linq;
using LightThresholds.UI;
using System.Reflection;
using System.IO;
using JobMonitor;

using static ThresholdResults.ModelUtil;
using static ThresholdResults.ViewUtil;


namespace LightThresholds
{
   public partial class LightAnalysis
   {
      #region Render Analysis

      /// <summary>
      /// Builds a rendering request with one sensor. The sensor is a horizontal rectangle spanning
      /// the box in X and Y, and both its grid and the render resolution are sized from the box
      /// extents and the quality's grid density.
      /// </summary>
      private InsightRaaS.Rendering MakeRenderingFromBoundingBox(string viewName, BoundingBoxXYZ boundingBox,
         AnalysisQuality quality, double floorOffset)
      {
         Rendering rendering = null;
         XYZ min = boundingBox.Min;
         XYZ max = boundingBox.Max;
         // The sensor plane sits at the top of the box (max Z), raised by floorOffset. The three
         // corners are the bottom-left corner, the corner along X and the corner along Y, which
         // fixes the grid's orientation.
         XYZ _minCorner = new XYZ(min.X, min.Y, max.Z + floorOffset);
         XYZ _maxCornerX = new XYZ(max.X, min.Y, max.Z + floorOffset);
         XYZ _maxCornerY = new XYZ(min.X, max.Y, max.Z + floorOffset);

         // Extents are rounded up to whole model units before scaling, and the scaled product is
         // then truncated. For example, a 10.2 by 5.0 box gives 11 by 5; if the quality's map
         // value were 4, the density 12/4 = 3 would yield a 33 by 15 grid.
         int _gridWidth = (int)System.Math.Ceiling(max.X - min.X);
         int _gridHeight = (int)System.Math.Ceiling(max.Y - min.Y);
         double _gridDensity = 12.0 / AnalysisGridUtility.AnalysisGridDensityMap[quality];
         _gridWidth = (int)(_gridWidth * _gridDensity);
         _gridHeight = (int)(_gridHeight * _gridDensity);

         Sensor sensor = new Sensor();
         sensor.BottomLeft = XYZToString(_minCorner);
         sensor.BottomRight = XYZToString(_maxCornerX);
         sensor.TopLeft = XYZToString(_maxCornerY);
         sensor.GridHeight = _gridHeight;
         sensor.GridWidth = _gridWidth;

         // The render resolution is set equal to the sensor grid, so the image and the grid have
         // the same dimensions.
         rendering = CreateRendering(viewName);
         rendering.ImageInfo.ImageParams.RenderResolutionY = _gridHeight;
         rendering.ImageInfo.ImageParams.RenderResolutionX = _gridWidth;
         rendering.ImageInfo.Energy.Sensors = new List<Sensor> { sensor };

         return rendering;
      }



      /// <summary>
      /// Finds the XY extent covered by all sensors, parsing their corner strings, and returns its
      /// width and height rounded up to whole model units. Unlike the grid in
      /// MakeRenderingFromBoundingBox, these values are not scaled by a density. An empty list
      /// returns 0 by 0.
      /// </summary>
      private void GetRenderResolution(List<Sensor> sensors, out int renderResX, out int renderResY)
      {
         renderResX = renderResY = 0;

         double yMin = 0, yMax = 0;
         double xMin = 0, xMax = 0;
         foreach (var sensor in sensors)
         {
            XYZ topLeft = XYZFromString(sensor.TopLeft);
            XYZ bottomLeft = XYZFromString(sensor.BottomLeft);
            XYZ bottomRight = XYZFromString(sensor.BottomRight);

            // The first sensor seeds the bounds and later ones can only widen them. For sensors
            // spanning X 0 to 10 and X 5 to 20.5, xMin is 0 and xMax is 20.5, giving renderResX =
            // 21.
            if (sensor == sensors[0])
            {
               xMin = bottomLeft.X;
               xMax = bottomRight.X;
               yMin = bottomLeft.Y;
               yMax = topLeft.Y;
            }
            else
            {
               if (bottomLeft.X < xMin) xMin = bottomLeft.X;
               if (bottomRight.X > xMax) xMax = bottomRight.X;
               if (bottomLeft.Y < yMin) yMin = bottomLeft.Y;
               if (topLeft.Y > yMax) yMax = topLeft.Y;
            }
         }
         renderResX = (int)System.Math.Ceiling(xMax - xMin);
         renderResY = (int)System.Math.Ceiling(yMax - yMin);
      }




      /// <summary>
      /// Pairs each floor with an elevation equal to its level's elevation plus its
      /// height-above-level offset, rounding each part to two decimals, and returns the pairs
      /// sorted. Floors without a valid level are left out.
      /// </summary>
      public static IEnumerable<FloorsWithElevation> OrderFloorsByElevation(Document doc, ICollection<Floor> floors, bool descending = true)
      {
         List<FloorsWithElevation> floorWithElevationList = new List<FloorsWithElevation>();

         foreach (Floor floor in floors)
         {
            ElementId levelId = floor.LevelId;

            if (levelId != null && levelId != ElementId.InvalidElementId)
            {
               Level level = doc.GetElement(levelId) as Level;
               if (level != null)
               {
                  // For example, a level at 12.0 with an offset of -0.25 gives an elevation of
                  // 11.75.
                  double levelOffset = System.Math.Round(floor.ParameterRetrieval(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 2);
                  double floorThickness = System.Math.Round(floor.FloorThickness(), 2);
                  double floorElevation = System.Math.Round(level.Elevation + levelOffset, 2);
                  floorWithElevationList.Add(new FloorsWithElevation(floor, floorElevation));
               }
            }
         }

         // Order the floorSurfaces by their planes, descending unless asked otherwise
         var floorSurfacesOrdered = descending ? floorWithElevationList.OrderByDescending(flr => flr.elevation) : floorWithElevationList.OrderBy(flr => flr.elevation);

         // The sort is deferred, so it runs each time the result is enumerated. Floors with equal
         // elevation keep their input order.
         return floorSurfacesOrdered;
      }





      #endregion



      #region Insight Web Services

      /// <summary>
      /// Shows the login dialog if the user is not already logged in.
      /// </summary>
      private static bool LoginToCloud(UIApplication app)
      {
         // Returns true without showing anything when the static client already has a session;
         // otherwise the dialog's result decides. Any exception is logged and reported as false.
         bool canConnect = true;

         try
         {
            //Initialize connection with Insight Web Services
            if (!raas.IsLoggedIn())
            {
               RDALogger.LogMessage(RDALogger.MainLog, "Show login dialog.", 1);
               canConnect = raas.ShowLoginDialog();
            }
         }
         catch (System.Net.WebException wex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Web Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, wex.Message), 0, true);
            canConnect = false;
         }
         catch (Exception ex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Other Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
            canConnect = false;
         }

         return canConnect;
      }



      /// <summary>
      /// Probes the cloud service by asking for the user id; only whether that call throws matters,
      /// not the value it returns. When no client is passed, one is built from the stored Revit UI
      /// application; if that is also absent, the method logs and returns false.
      /// </summary>
      private static bool IsConnectionToRaaS(RaaSClient raas = null)
      {
         bool canConnect = true;

         try
         {
            if (raas == null)
            {
               if (_revitUIApp != null)
               {
                  raas = new RaaSClient(_revitUIApp);
               }
               else
               {
                  RDALogger.LogMessage(RDALogger.MainLog, "**RaaSClient is null in " + MethodBase.GetCurrentMethod().Name, 0, true);
                  return false;
               }
            }

            // check WebException
            string test = raas.GetUserId();

         }
         catch (System.Net.WebException wex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Web Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, wex.Message), 0, true);
            canConnect = false;
         }
         catch (Exception ex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Other Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
            canConnect = false;
         }
         return canConnect;
      }

      #endregion



      #region Threshold Analysis Dialog

      /// <summary>
      /// Reads longitude from the active project location's site rather than the document's own
      /// site location. Revit stores it in radians, and it is converted to degrees only when asked.
      /// </summary>
      private double GetModelLongitude(bool degrees = false)
      {
         SiteLocation active = _revitDocument.ActiveProjectLocation.GetSiteLocation();
         SiteLocation linked = _revitDocument.SiteLocation;

         // Get the Longitude in radians
         double longitude = active.Longitude;

         if (degrees)
         {
            longitude = UnitUtils.ConvertFromInternalUnits(longitude, UnitTypeId.Degrees);
         }

         return longitude;
      }

      /// <summary>
      /// Works like GetModelLongitude but returns latitude.
      /// </summary>
      private double GetModelLatitude(bool degrees = false)
      {
         SiteLocation active = _revitDocument.ActiveProjectLocation.GetSiteLocation();
         SiteLocation linked = _revitDocument.SiteLocation;

         // Get the Latitude in radians
         double latitude = active.Latitude;

         if (degrees)
         {
            latitude = UnitUtils.ConvertFromInternalUnits(latitude, UnitTypeId.Degrees);
         }

         return latitude;
      }


      #endregion

      #region Analysis

      /// <summary>
      /// Get the rooms with area from the entire project document
      /// </summary>
      public static ICollection<Element> GetUsableRooms(Document document, bool useLinked = false)
      {
         // Collects rooms from the passed document and keeps only those with positive area. Revit
         // reports zero area for rooms that are unplaced or not enclosed, so those rooms are
         // dropped.
         ICollection<Element> usableRooms = new List<Element>();

         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

         FilteredElementCollector roomCollector = new FilteredElementCollector(document);
         RoomFilter roomFilter = new RoomFilter();
         ICollection<Element> roomElements = roomCollector.WherePasses(roomFilter).ToElements();

         // Find usable links within the current model
         if (useLinked)
         {
            // Find linked models
            FilteredElementCollector collectorLink = new FilteredElementCollector(_revitDocument);
            // Link instances are gathered from the static _revitDocument rather than from the
            // document argument. The collector filters by the model group and link categories, and
            // the loop then keeps only RevitLinkInstance elements.
            List<BuiltInCategory> linkCategories = new List<BuiltInCategory>
            {
             BuiltInCategory.OST_IOSModelGroups, // Import in Place Group Filter
                   BuiltInCategory.OST_RvtLinks // Revit Link Filter
            };
            FilteredElementCollector linkCollector = collectorLink.WherePasses(new ElementMulticategoryFilter(linkCategories));

            // Enumerate on linkCollector
            foreach (Element elementResult in linkCollector)
            {
               if (elementResult is RevitLinkInstance)
               {
                  // A failure while opening one link is swallowed, so the remaining links are
                  // still visited.
                  try
                  {
                     // Get instance document from its name
                     var linkInstance = (RevitLinkInstance)elementResult;
                     Document ydoc = linkInstance.GetLinkDocument();

                     // Check to see if this link document is a loaded link
                     if (ydoc != null)
                     {
                        if (ydoc.IsLinked)
                        {
                           FilteredElementCollector roomOtherCollector = new FilteredElementCollector(ydoc);
                        }
                     }
                  }
                  catch
                  {

                  }
               }
            }
         }

         // The cast to Room holds because the collector was filtered with RoomFilter.
         foreach (Room room in roomElements)
         {
            if (room.Area > 0)
            {
               usableRooms.Add(room);
            }
         }
         return usableRooms;
      }



      /// <summary>
      /// Get the usable floors for the current document
      /// </summary>
      public static ICollection<Element> GetUsableFloors(Document document, bool useLinked = false)
      {
         // Returns every Floor instance in the passed document, with no filtering by level, phase
         // or area.
         FilteredElementCollector collector = new FilteredElementCollector(document);
         ICollection<Element> floorElements = collector.OfClass(typeof(Floor)).ToElements();

         if (useLinked)
         {

            // Find linked models
            FilteredElementCollector collectorLink = new FilteredElementCollector(_revitDocument);
            List<BuiltInCategory> linkCategories = new List<BuiltInCategory>
            {
             BuiltInCategory.OST_IOSModelGroups, // Import in Place Group Filter
                   BuiltInCategory.OST_RvtLinks // Revit Link Filter
            };
            FilteredElementCollector linkCollector = collectorLink.WherePasses(new ElementMulticategoryFilter(linkCategories));

            // Enumerate on linkCollector
            foreach (Element elementResult in linkCollector)
            {
               if (elementResult is RevitLinkInstance)
               {
                  // Get instance document from its name
                  try
                  {
                     // As with rooms, an exception for one link is caught so enumeration continues
                     // with the next link.
                     var linkInstance = (RevitLinkInstance)elementResult;
                     Document ydoc = linkInstance.GetLinkDocument();

                     // Check to see if this link document is a loaded link
                     if (ydoc != null)
                     {
                        if (ydoc.IsLinked)
                        {
                           FilteredElementCollector floorCollector = new FilteredElementCollector(ydoc);
                        }
                     }

                  }
                  catch
                  {

                  }
               }
            }
         }
         return floorElements;
      }

      public static int GetRaasVerFromAppVer()
      {
         int raasVer = 0;
         var assemblyName = Assembly.GetExecutingAssembly().GetName();
         string[] fullVersion = assemblyName.Version.ToString().Split('.');
         if (int.TryParse(fullVersion[0], out int appVersion))
         {
            raasVer = appVersion < 4 ? 1 : 2;
         }
         return raasVer;
      }
      #endregion

      #region Initialization

      /// <summary>
      /// Prepares a logger for the current document. A null logger is created; a logger still tied
      /// to another document name is saved to file first, then renamed and reused. The method then
      /// records the add-in, Revit version and language, sets the main process, and always returns
      /// true.
      /// </summary>
      public static bool InitLogger(ref RDALogger log, MainProcessType proc = MainProcessType.BASEVALUE)
      {
         string idocName = Path.GetFileNameWithoutExtension(_revitDocument.PathName);
         if (log == null)
         {
            log = new RDALogger();
         }
         else if (log.LogDocName.CompareTo(idocName) != 0)
         {
            RDALogger.SaveLogFile(log);
         }

         log.LogDocName = idocName;
         var assemblyName = Assembly.GetExecutingAssembly().GetName();
         RDALogger.LogMessage(log, assemblyName.Name + ": " + LightThresholds.Config.ProductVersion);

         // Get Revit application version:
         Autodesk.Revit.ApplicationServices.Application iRevitApp = _revitDocument.Application;
         RDALogger.LogMessage(log, iRevitApp.VersionName + ":  " + iRevitApp.VersionBuild);
         RDALogger.LogMessage(log, "Language: " + iRevitApp.Language.ToString());

         RDALogger.SetMainProcess(log, proc);

         return true;
      }




      /// <summary>
      /// Initialize Analysis Space Dialog
      /// </summary>
      private bool InitLeedAnalysisForm(bool roomsDefined = true)
      {
         bool success = false;
         bool tmpValue = true;

         if (tmpValue)
         {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            // The form is created before any Init step because InitLocation, InitLevels,
            // InitCloudCredits and InitClimateData all write into it.
            analysisForm = new LeedAnalysisForm();
            analysisForm.SetRoomsDefined(roomsDefined);
            analysisForm.SetLightAnalysis(this);

            InitLocation();

            // ensure active floor
            ResultsDataUtil.CheckAnyFloorsActiveSecondaryDesignOption(_revitDocument);

            // Collect levels with floors
            bool resLevels = InitLevels();

            // InitLevels, called just above, fills exportLevels, which InitCloudCredits prices, so
            // these two calls must keep this order. When saved results are used, short-circuit
            // evaluation skips the cost request, the form gets zero credits, and the analysis view
            // is fetched or created with forceClean.
            bool resCloudCredits = UseSavedResultsForStudy || InitCloudCredits();
            if (UseSavedResultsForStudy)
            {
               analysisForm.SetCreditData(0, 0, 0, true, isForStudy: true);
               viewManager.GetOrCreateViewForAnalysis(_revitDocument, forceClean: true);
            }

            bool resClimateData = InitClimateData(AnalysisType.SPRING_SOLSTICE);

            // Success requires levels, credits and climate data to have all initialized.
            success = resLevels && resCloudCredits && resClimateData;
         }

         return success;
      }

      /// <summary>
      /// Setup default location and time zone information
      /// </summary>
      private bool InitLocation()
      {
         // Sends the active project site's place name to the dialog. This method always returns
         // true.
         bool success = true;
         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

         // Site location information in the Insight Dialog must use active (and perhaps default) project 
         SiteLocation active = _revitDocument.ActiveProjectLocation.GetSiteLocation();
         SiteLocation linked = _revitDocument.SiteLocation;

         string placeName = GetPlaceName(active);
         analysisForm.SetLocation(placeName);

         return success;
      }



      /// <summary>
      /// Returns the site's place name for display. It reformats a name that is a pair of numbers
      /// and builds one from the coordinates when the name is empty.
      /// </summary>
      public string GetPlaceName(SiteLocation siteLoc)
      {
         string placeName = siteLoc.PlaceName;

         // A name of exactly two comma-separated numbers is shortened to two decimals each, so
         // 12.3456,78.9012 becomes 12.35, 78.90. Any other text passes through unchanged. Parsing
         // follows the current culture.
         if (placeName.Split(',').Count() == 2)
         {
            if (double.TryParse(placeName.Split(',')[0], out double lat) &&
             double.TryParse(placeName.Split(',')[1], out double lon))
            {
               placeName = lat.ToString("F2") + ", " + lon.ToString("F2");
            }
         }

         // if the placeName is empty then fill with latitude and longitude
         if (string.IsNullOrEmpty(placeName))
         {
            // Site coordinates are stored in radians, so they are converted to degrees before
            // being formatted with two decimals.
            string latitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Latitude, UnitTypeId.Degrees).ToString("F2");
            string longitude = UnitUtils.ConvertFromInternalUnits(siteLoc.Longitude, UnitTypeId.Degrees).ToString("F2");

            placeName = string.Format("Lat: {0}, Lon: {1}", latitude, longitude);
         }

         return placeName;
      }



      /// <summary>
      /// Send to API to get the cost for this analysis
      /// </summary>
      private bool InitCloudCredits()
      {
         // Requests the cost of the analysis and passes the white, ground and cumulative costs and
         // the free flags to the form. A failed request or any exception shows the same dialog and
         // returns false.
         bool success = false;
         bool isCostFree = false;
         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

         try
         {
            // Call the analysis settings to get the cost.
            int whiteCost;
            int groundCost;
            int cumulativeCost;

            // Cost is always queried at low quality here, and exportLevels must already hold the
            // levels from InitLevels.
            if (GetCost(exportLevels, AnalysisQuality.LOW, out whiteCost, out groundCost, out cumulativeCost, out isCostFree))
            {
               analysisForm.SetCreditData(whiteCost, groundCost, cumulativeCost, isCostFree, MeteringClient.IsFreeForSmallModelAnalysis());
               success = true;
            }
            else
            {
               TaskDialogEx dialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
               dialog.TitleAutoPrefix = false;
               dialog.MainInstruction = LightThresholdsResources.UnableToGetRenderCost;
               dialog.Show();

               RDALogger.LogMessage(RDALogger.MainLog, "Cannot get the cost", 0, true);
               success = false;
            }
         }
         catch (Exception ex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);

            TaskDialogEx dialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
            dialog.TitleAutoPrefix = false;
            dialog.MainInstruction = LightThresholdsResources.UnableToGetRenderCost;
            dialog.Show();

            success = false;
         }

         return success;
      }



      /// <summary>
      /// Only the daylight, solstice and simulation types build environments; any other type
      /// returns true without doing anything.
      /// </summary>
      private bool InitClimateData(AnalysisType analysisType)
      {
         bool success = true;
         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

         switch (analysisType)
         {
            case AnalysisType.DAYLIGHT:
            case AnalysisType.SPRING_SOLSTICE:
            case AnalysisType.SUMMER_SOLSTICE:
            case AnalysisType.SIMULATION:
               {
                  string weatherStationId;
                  // CreateEnvironments fills the environments and climateData fields used below.
                  // The form is updated only when the first two environments both exist, and a
                  // successful call with either one missing still counts as success.
                  if (CreateEnvironments(analysisType, out weatherStationId))
                  {
                     // Apply settings to analysis dialog
                     if (environments[0] != null && environments[1] != null)
                     {
                        analysisForm.SetClimateData(climateData, environments[0], environments[1]);
                     }
                  }
                  else
                  {
                     RDALogger.LogMessage(RDALogger.MainLog, "**Error in CreateEnvironments in " + MethodBase.GetCurrentMethod().Name, 1, true);
                     success = false;
                  }
                  break;
               }
            default:
               break;
         }
         return success;
      }

      private bool InitLevels()
      {
         bool success = true;
         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

         try
         {
            // Builds the level list for the dialog with keys chosen so that SortedList order
            // follows elevation. It also fills exportLevels with the same levels, minus the All
            // entry.
            FilteredElementCollector elemCollector = new FilteredElementCollector(_revitDocument);
            IList<Element> levelElements = elemCollector.OfClass(typeof(Level)).ToElements();

            // Get all levels with floors, ignore other levels
            exportLevels = new List<DisplayLevel>();
            SortedList<string, DisplayLevel> levels = new SortedList<string, DisplayLevel>();

            // Add an entry for 'ALL' at the top of the list.
            // This will add floors from all levels
            DisplayLevel dispLevelAll = new DisplayLevel(LightThresholdsResources.All, -10000000.0, new ElementId(0L));
            // hack so that it populate at the first entry.
            levels.Add("__-10000000", dispLevelAll);

            foreach (Level lvl in levelElements)
            {
               IList<Floor> floors = dataUtil.GetFloorsAtLevel(lvl.Id);

               // Levels with no floors are skipped.
               if (floors.Count > 0)
               {
                  DisplayLevel dl = new DisplayLevel(lvl.Name, lvl.Elevation, lvl.Id);
                  // Adding 10,000,000 and using a fixed-width format makes string order match
                  // elevation order: -3.5 becomes 009999996.50 and 12 becomes 010000012.00. The
                  // UniqueId suffix keeps levels at equal elevation apart, and the ContainsKey
                  // check stops a repeated key from throwing.
                  string key = string.Format((lvl.Elevation + 10000000.0).ToString("000000000.00") + "_" + lvl.UniqueId);
                  if (!levels.ContainsKey(key))
                  {
                     levels.Add(key, dl);
                     exportLevels.Add(dl);
                  }
               }
            }
            analysisForm.SetLevels(levels);
         }
         catch
         {
            // On any failure the form gets no levels, the method returns false, and exportLevels
            // may hold only the levels added before the error.
            RDALogger.LogMessage(RDALogger.MainLog, "**Failed to set levels for analysis dialog.", 1, true);
            success = false;
         }

         return success;
      }

      #endregion



      #region Analysis Results Storage

      /// <summary>
      /// Writes the run's settings to document storage, all under one timestamp. At this point the
      /// results are marked invalid and the schedule outdated.
      /// </summary>
      private void StoreCommonAnalysisData(AnalysisRunInfoLive analysisRunJobsInfo)
      {
         RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

         // Need to always have timestamp to start. The way dict uses timestamp as key need to make sure that the timestamp has no invalid char as Key is used as name for the sub element in the extended storage schema.
         // new timestamps always from GetAnalysisTimeStamp, results need to get the timestamp and make sure that all other data have same timestamp
         string ts = analysisRunJobsInfo.GetAnalysisTimeStamp();

         // Analysis Results
         LARDataAccess.SetTimeStamp(_revitDocument, ts);
         LARDataAccess.SetLARAnalysisType(_revitDocument, analysisRunJobsInfo.AnalysisType.ToString(), ts);
         LARDataAccess.SetRunStatus(_revitDocument, analysisRunJobsInfo.RunStatus, ts);
         LARDataAccess.SetResultsInvalid(_revitDocument, true, ts);
         LARDataAccess.SetScheduleOutdated(_revitDocument, true, ts);
         LARDataAccess.SetAnalysisId(_revitDocument, currentDocumentId, ts);
         LARDataAccess.SetQualityFlag(_revitDocument, analysisRunJobsInfo.JobQuality.ToString(), ts);

         LARDataAccess.SetEnvironments(_revitDocument, environments, ts);
         // The sky model is stored as an empty string when the first environment or its sky model
         // is null.
         string skyModel = environments.First() != null ? (environments.First().SkyModel != null ? environments.First().SkyModel.Type.ToString() : "") : "";
         LARDataAccess.SetSkyModel(_revitDocument, skyModel, ts);

         // Only daylight and simulation runs are recorded as having user-defined times.
         bool timeSet = (analysisRunJobsInfo.AnalysisType == AnalysisType.DAYLIGHT ||
             analysisRunJobsInfo.AnalysisType == AnalysisType.SIMULATION);
         LARDataAccess.SetUserDefinedTimes(_revitDocument, timeSet, ts);
         LARDataAccess.SetAnalysisPlaneHeight(_revitDocument, analysisRunJobsInfo.AnalysisPlaneHeight, ts);

         // The view's phase and design-option settings are stored through the run info, under the
         // same timestamp.
         StoreSpdViewInfoForRun(analysisRunJobsInfo);

         StoreThresholdValuesFromAnalysisType(analysisRunJobsInfo);

         LARDataAccess.SetJsonString(_revitDocument, analysisRunJobsInfo.JsonSubmittal, analysisRunJobsInfo.GetAnalysisTimeStamp());

         // Insight Creditials:
         LARDataAccess.SetRunInfoForInsight(_revitDocument, ts, analysisRunJobsInfo.DocumentNameOnSubmit,
            analysisRunJobsInfo.WeatherStationOnSubmit, analysisRunJobsInfo.PlaceNameOnSubmit,
            analysisRunJobsInfo.LatitudeOnSubmit, analysisRunJobsInfo.LongitudeOnSubmit,
             analysisRunJobsInfo.TimezoneOnSubmit);
      }

      /// <summary>
      /// Copies the phase filter, phase and design-option state of the _viewSpd view into the run
      /// info, then saves them to storage under the run's timestamp. Empty names fall back to
      /// default resource names. The method returns false only when the storage write throws;
      /// errors while reading the view propagate to the caller.
      /// </summary>
      public static bool StoreSpdViewInfoForRun(AnalysisRunInfoLive analysisRunJobsInfo)
      {
         bool success = true;
         RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);

         // view manager for active 3d view:
         analysisRunJobsInfo.SpdPhaseFilterId = ModelUtil.GetParameterAsId(_viewSpd, BuiltInParameter.VIEW_PHASE_FILTER);
         string phaseFilterName = ModelUtil.GetParameterName(_viewSpd, BuiltInParameter.VIEW_PHASE_FILTER);
         analysisRunJobsInfo.SpdPhaseFilterName = string.IsNullOrEmpty(phaseFilterName) ? LightThresholdsResources.DefaultPhaseFilterName : phaseFilterName;
         analysisRunJobsInfo.SpdPhaseId = ModelUtil.GetParameterAsId(_viewSpd, BuiltInParameter.VIEW_PHASE);
         string phaseName = ModelUtil.GetParameterName(_viewSpd, BuiltInParameter.VIEW_PHASE);
         analysisRunJobsInfo.SpdPhaseName = string.IsNullOrEmpty(phaseName) ? LightThresholdsResources.DefaultPhaseName : phaseName;

         List<DocumentDesignOption> designOptions = GetDocumentDesignOptions(_viewSpd);
         analysisRunJobsInfo.SpdDesignOptionActiveId = DesignOption.GetActiveDesignOptionId(_viewSpd.Document);
         analysisRunJobsInfo.SpdDesignOptionActiveName = LightThresholdsResources.DefaultDesignOptionName;
         // Without a valid active option id, the default design option name is kept.
         if (analysisRunJobsInfo.SpdDesignOptionActiveId != null && ElementId.InvalidElementId != analysisRunJobsInfo.SpdDesignOptionActiveId)
         {
            analysisRunJobsInfo.SpdDesignOptionActiveName = _viewSpd.Document.GetElement(analysisRunJobsInfo.SpdDesignOptionActiveId).Name;
         }

         List<ElementId> modelDesignOptionIds = new List<ElementId>();

         // Primary options are appended to the run info lists rather than replacing earlier
         // entries, so calling this twice for one run adds them twice.
         List<DocumentDesignOption> displayPrimary = designOptions.Where(o => o.isPrimary == true).ToList();
         foreach (var primaryOption in displayPrimary)
         {
            modelDesignOptionIds.Add(primaryOption.optionId);
            analysisRunJobsInfo.SpdPrimaryDesignOptionIds.Add(primaryOption.optionId);
            // An invalid option id is stored under the default design option name.
            string name = primaryOption.optionId == ElementId.InvalidElementId ? LightThresholdsResources.DefaultDesignOptionName : primaryOption.optionName;
            analysisRunJobsInfo.SpdPrimaryDesignOptionNames.Add(name);
         }

         try
         {
            string ts = analysisRunJobsInfo.GetAnalysisTimeStamp();
            LARDataAccess.SetSpdViewPhaseDOSettings(_revitDocument, ts,
               analysisRunJobsInfo.SpdPhaseFilterId,
               analysisRunJobsInfo.SpdPhaseFilterName,
               analysisRunJobsInfo.SpdPhaseId,
               analysisRunJobsInfo.SpdPhaseName,
               analysisRunJobsInfo.SpdDesignOptionActiveId,
               analysisRunJobsInfo.SpdDesignOptionActiveName,
               modelDesignOptionIds,
               analysisRunJobsInfo.SpdPrimaryDesignOptionNames);
         }
         catch (Exception ex)
         {
            RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
            success = false;
         }

         return success;
      }

      #endregion



   }
}
