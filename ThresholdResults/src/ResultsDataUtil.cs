/*
 * Reads daylighting result points per Revit level, assigns them to rooms and floors, and turns
 * them into room, floor, level and whole-building figures that are written into an
 * AnalysisRunInfoLive and its XML result objects. Points enter levelResultsMap either from
 * extensible storage through LoadResultsFromStorage or directly through SetLevelResults.
 * MapResultPointsToRoomsAndFloors then splits each level's points into roomResultsMap and
 * floorResultsMap, using room containment, floor top faces and an optional edge buffer. The Calc
 * methods read those maps in stages: room results first, then floor, level and whole-building
 * results, each stage reading the dictionaries the previous one filled. The Save…ForXML methods
 * copy settings, points and results into the run's single AnalysisResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using LAUtility;

namespace ThresholdResults;

/// <summary>
/// Each instance is bound to the document given at construction. Once built, the floor-level maps
/// stay as they are for the instance's lifetime. The two room caches can be reset through their
/// property setters.
/// </summary>
public class ResultsDataUtil
{
	/// <summary>
	/// Pairs a room with the lowest and highest Z of the horizontal faces of its closed shell, plus
	/// its phase id. GetRoomsWithElevation builds these, and MapResultPointsToRoomsAndFloors uses
	/// the Z span to choose candidate rooms for a level's points.
	/// </summary>
	public struct RoomsWithElevation
	{
		public Room room;

		/// <summary>
		/// When no horizontal face is found, zmax is double.MaxValue and zmin is double.MinValue,
		/// so the span overlaps any Z range.
		/// </summary>
		public double zmax;

		public double zmin;

		public ElementId phId;

		/// <summary>
		/// The lower bound comes before the upper bound in the arguments, which is the reverse of
		/// the field order above.
		/// </summary>
		public RoomsWithElevation(Room rm, double zmn, double zmx, ElementId pid)
		{
			room = rm;
			zmax = zmx;
			zmin = zmn;
			phId = pid;
		}
	}

	private Document _revitDocument;

	/// <summary>
	/// Set only by InitResults, from PlacedValidRooms; it stays false until InitResults has run.
	/// </summary>
	private bool doesModelHaveRooms;

	/// <summary>
	/// View used to filter rooms by phase and floors by visibility. When it is null, neither filter
	/// is applied.
	/// </summary>
	private View3D _viewSpd;

	/// <summary>
	/// Level id to floor ids, paired with floorLevelMap below (floor id to level id).
	/// MapLevelsAndFloors builds both together on the first GetFloorsAtLevel call. Floors with an
	/// invalid level are in neither map.
	/// </summary>
	private Dictionary<ElementId, IList<ElementId>> levelFloorMap;

	private Dictionary<ElementId, ElementId> floorLevelMap;

	/// <summary>
	/// All result points per level. LoadResultsFromStorage replaces the whole map and
	/// SetLevelResults replaces single entries. It is the source for room and floor mapping, for
	/// saving back to storage and for the XML point export.
	/// </summary>
	private Dictionary<ElementId, IList<ResultPointBase>> levelResultsMap;

	/// <summary>
	/// Points assigned to each room, and in floorResultsMap to each floor. Both are null until
	/// MapResultPointsToRoomsAndFloors runs, so GetRoomResultPoints, GetFloorResultPoints and
	/// DoesRoomHaveResults need that call first. Only rooms or floors that received at least one
	/// point get an entry.
	/// </summary>
	private Dictionary<ElementId, IList<ResultPointBase>> roomResultsMap;

	private Dictionary<ElementId, IList<ResultPointBase>> floorResultsMap;

	/// <summary>
	/// Both conversion values are static, so a value set through the property applies to every
	/// instance.
	/// </summary>
	private static double luxConversion = 0.0929;

	private static double percentOf3650Conversion = 36.5;

	private IEnumerable<RoomsWithElevation> elevationRooms;

	private ICollection<Element> placedValidRooms;

	/// <summary>
	/// Minimum distance a point must keep from face edges. A value of zero or less turns the edge
	/// test off for both room and floor assignment.
	/// </summary>
	private double edgeBuffer;

	public Dictionary<AnalysisType, int> AnalysisTypeThreshold = new Dictionary<AnalysisType, int>(4);

	public static double PercentOf3650Conversion
	{
		get
		{
			return percentOf3650Conversion;
		}
		set
		{
			percentOf3650Conversion = value;
		}
	}

	public double EdgeBuffer
	{
		get
		{
			return edgeBuffer;
		}
		set
		{
			edgeBuffer = value;
		}
	}

	public static double LuxConversion
	{
		get
		{
			return luxConversion;
		}
		set
		{
			luxConversion = value;
		}
	}

	public bool DoesModelHaveRooms => doesModelHaveRooms;

	public Dictionary<ElementId, IList<ResultPointBase>> LevelResultsMap
	{
		get
		{
			return levelResultsMap;
		}
		set
		{
			levelResultsMap = value;
		}
	}

	/// <summary>
	/// Computed from PlacedValidRooms on first read and then cached. Assigning null makes the next
	/// read recompute it. Resetting only PlacedValidRooms leaves this cache as it was.
	/// </summary>
	public IEnumerable<RoomsWithElevation> ElevationRooms
	{
		get
		{
			if (elevationRooms == null)
			{
				elevationRooms = GetRoomsWithElevation();
			}
			return elevationRooms;
		}
		set
		{
			elevationRooms = value;
		}
	}

	/// <summary>
	/// Filled on first read with every placed room in the document that has usable geometry, with
	/// no view or level filter, and with corrupt rooms logged. Assigning null forces a reload on
	/// the next read.
	/// </summary>
	public ICollection<Element> PlacedValidRooms
	{
		get
		{
			if (placedValidRooms == null)
			{
				placedValidRooms = GetPlacedValidRooms(_revitDocument, null, null, true);
			}
			return placedValidRooms;
		}
		set
		{
			placedValidRooms = value;
		}
	}

	/// <summary>
	/// Only levelResultsMap is created here. The room and floor maps stay null until mapping runs,
	/// and the room caches stay empty until they are first read.
	/// </summary>
	public ResultsDataUtil(Document document, View3D spdView = null)
	{
		_revitDocument = document;
		_viewSpd = spdView;
		levelResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
	}

	/// <summary>
	/// Replaces any points already held for the level. The list reference is stored as given.
	/// </summary>
	public void SetLevelResults(IList<ResultPointBase> results, ElementId levelId)
	{
		levelResultsMap[levelId] = results;
	}

	/// <summary>
	/// Returns null rather than an empty list when the level has no entry.
	/// </summary>
	public IList<ResultPointBase> GetLevelResultPoints(ElementId levelId)
	{
		IList<ResultPointBase> value = null;
		if (levelResultsMap.TryGetValue(levelId, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Combines the mapped points of every floor at the level that is visible in the view, or of
	/// all its floors when view is null. Returns null when no floor has points. With one
	/// contributing floor it returns that floor's own list; only from the second floor on is a new
	/// list built. Example: floors with 4, no and 6 points return a new list of 10.
	/// </summary>
	public IList<ResultPointBase> GetLevelFloorsResultPoints(ElementId levelId, View view)
	{
		IList<ResultPointBase> points = null;
		foreach (Floor floor in GetFloorsAtLevel(levelId, view))
		{
			IList<ResultPointBase> floorResultPoints = GetFloorResultPoints(floor.Id);
			if (floorResultPoints == null)
			{
				continue;
			}
			if (points == null)
			{
				points = floorResultPoints;
				continue;
			}
			points = points.Concat(floorResultPoints).ToList();
		}
		return points;
	}

	public IList<ResultPointBase> GetRoomResultPoints(ElementId roomId)
	{
		IList<ResultPointBase> value = null;
		if (roomResultsMap.TryGetValue(roomId, out value))
		{
			return value;
		}
		return null;
	}

	public IList<ResultPointBase> GetFloorResultPoints(ElementId floorId)
	{
		IList<ResultPointBase> value = null;
		if (floorResultsMap.TryGetValue(floorId, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// This reloads levelResultsMap from storage for the given type. Points set earlier through
	/// SetLevelResults are discarded. Returns whether any level had stored points.
	/// </summary>
	public bool DoResultsExist(AnalysisType analysisType)
	{
		return LoadResultsFromStorage(analysisType);
	}

	/// <summary>
	/// True only for rooms that received at least one point in the last mapping run.
	/// </summary>
	public bool DoesRoomHaveResults(ElementId roomId)
	{
		return roomResultsMap.ContainsKey(roomId);
	}

	/// <summary>
	/// Order matters: stored points are loaded first, then the placed-room cache is read, then
	/// points are mapped to rooms and floors, which also sets warnNoRoomPoints. With
	/// loadFromStorage false, whatever levelResultsMap already holds is mapped. A warning dialog
	/// appears only in UI mode, and only when no point fell inside any included room.
	/// </summary>
	public void InitResults(AnalysisRunInfoLive runJobsInfo, bool isUIMode, out bool warnNoRoomPoints, View3D viewSpd, bool loadFromStorage = true, bool export = false)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		RDALogger.LogMessage(RDALogger.MainLog, "- SavePointResultsLocal is " + export, 0);
		_viewSpd = viewSpd;
		warnNoRoomPoints = false;
		if (loadFromStorage)
		{
			LoadResultsFromStorage(runJobsInfo.AnalysisType);
		}
		doesModelHaveRooms = PlacedValidRooms.Any();
		IEnumerable<RoomsWithElevation> includedRooms = MapResultPointsToRoomsAndFloors(runJobsInfo, out warnNoRoomPoints, viewSpd, export);
		RDALogger.LogMessage(RDALogger.MainLog, "MapResultPointsToRoomsAndFloors() returned " + includedRooms.Count() + " Rooms, warnNoRoomPoints is " + warnNoRoomPoints, 1);
		// Batch runs, and runs where rooms got points, end here without a dialog.
		if (!isUIMode || !warnNoRoomPoints)
		{
			return;
		}
		RDALogger.LogMessage(RDALogger.MainLog, "No rooms defined.", 1);
		Autodesk.Revit.UI.TaskDialog taskDialog = new Autodesk.Revit.UI.TaskDialog(ThresholdResultsResources.Title);
		taskDialog.TitleAutoPrefix = false;
		taskDialog.MainInstruction = ThresholdResultsResources.WarnNoRoomsTitle;
		// The standard text is the default. The switch below replaces it per analysis type, and
		// types not listed keep it.
		taskDialog.MainContent = ThresholdResultsResources.WarnNoRoomsStdTypes;
		switch (runJobsInfo.AnalysisType)
		{
		case AnalysisType.sDA:
		case AnalysisType.sDAinsight:
			taskDialog.MainContent = ThresholdResultsResources.WarnNoRoomsDaTypes;
			break;
		case AnalysisType.SolarAccess:
			taskDialog.MainContent = ThresholdResultsResources.WarnNoRoomsSaTypes;
			break;
		case AnalysisType.DaylightFactor:
		case AnalysisType.Custom:
		case AnalysisType.LEED2009:
		case AnalysisType.LEEDv40:
			// For these types the message separates a model with no valid placed rooms at all from
			// one whose rooms exist but got no points.
			if (PlacedValidRooms.Count == 0)
			{
				taskDialog.MainContent = ThresholdResultsResources.WarnNoRoomsStdTypes;
			}
			else
			{
				taskDialog.MainContent = ThresholdResultsResources.WarnNoInclRoomsStdTypes;
			}
			break;
		}
		taskDialog.Show();
	}

	/// <summary>
	/// Clears the stored points on every level in the document. The first exception ends the loop
	/// and returns false, so levels before it stay cleared. The in-memory levelResultsMap is not
	/// touched.
	/// </summary>
	public bool ClearResultsFromStorage()
	{
		bool result = false;
		try
		{
			IList<Element> levels = new FilteredElementCollector(_revitDocument).OfClass(typeof(Level)).ToElements();
			foreach (Element level in levels)
			{
				ExtensibleStorageUtil.ClearLevelResults(_revitDocument, level as Level);
			}
			result = true;
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Writes each level's points from levelResultsMap to that level's storage. Keys that no longer
	/// resolve to a Level are skipped. Returns false on the first exception, with earlier levels
	/// already written.
	/// </summary>
	public bool SaveResultsToStorage()
	{
		bool result = false;
		try
		{
			foreach (KeyValuePair<ElementId, IList<ResultPointBase>> levelEntry in levelResultsMap)
			{
				if (_revitDocument.GetElement(levelEntry.Key) is Level level)
				{
					ExtensibleStorageUtil.SetLevelResults(_revitDocument, level, levelEntry.Value);
				}
			}
			result = true;
			return result;
		}
		catch
		{
			return result;
		}
	}

	/// <summary>
	/// Returns whatever LARDataAccess reports, or false when it throws.
	/// </summary>
	public bool ClearAggregateResults(AnalysisType analysisType)
	{
		bool result = false;
		try
		{
			result = LARDataAccess.ClearAggregateResults(_revitDocument, analysisType);
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Saves each level's points as aggregate results under the given analysis type. Keys that are
	/// not levels are skipped. An exception returns false, and levels handled before it stay saved.
	/// </summary>
	public bool SaveAggregateResultsToStorage(AnalysisType analysisType)
	{
		bool result = false;
		try
		{
			foreach (KeyValuePair<ElementId, IList<ResultPointBase>> levelEntry in levelResultsMap)
			{
				if (_revitDocument.GetElement(levelEntry.Key) is Level level)
				{
					LARDataAccess.SetAggregateLevelResult(_revitDocument, level.Id, analysisType, levelEntry.Value);
				}
			}
			result = true;
			return result;
		}
		catch
		{
			return result;
		}
	}

	/// <summary>
	/// Always starts from an empty levelResultsMap, so earlier points are dropped even when nothing
	/// is found. A type above None loads only that type for each level. None, the default, tries
	/// every type per level. Returns true when at least one level got points.
	/// </summary>
	public bool LoadResultsFromStorage(AnalysisType analysisType = AnalysisType.None)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		levelResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
		bool result = false;
		IList<Element> levels = new FilteredElementCollector(_revitDocument).OfClass(typeof(Level)).ToElements();
		foreach (Element level in levels)
		{
			// This relies on None having a lower underlying value than the analysis types that
			// take the single-type path.
			if (analysisType > AnalysisType.None)
			{
				IList<ResultPointBase> levelPointsFromStorage = GetLevelPointsFromStorage(analysisType, level as Level);
				if (levelPointsFromStorage.Count > 0)
				{
					levelResultsMap[level.Id] = levelPointsFromStorage;
					result = true;
				}
				continue;
			}
			// Values arrive in Enum.GetValues order, and None is among them. A level holding
			// points for several types keeps whichever type comes first in that order. Errors for
			// one type are ignored so the next type is still tried.
			Array values = Enum.GetValues(typeof(AnalysisType));
			foreach (AnalysisType storedType in values)
			{
				try
				{
					IList<ResultPointBase> storedTypePoints = GetLevelPointsFromStorage(storedType, level as Level);
					if (storedTypePoints.Count > 0)
					{
						levelResultsMap[level.Id] = storedTypePoints;
						result = true;
						break;
					}
				}
				catch
				{
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Matches the three fields by name in the given schema. Any field the schema lacks stays null,
	/// which lets the caller detect an older layout.
	/// </summary>
	public static void GetResultPointFieldsV2(Schema schema, out Field location, out Field illuminanceAM, out Field illuminancePM)
	{
		IList<Field> fields = schema.ListFields();
		location = null;
		illuminanceAM = null;
		illuminancePM = null;
		foreach (Field field in fields)
		{
			if (field.FieldName.CompareTo("Location") == 0)
			{
				location = field;
			}
			else if (field.FieldName.CompareTo("Illuminance9am") == 0)
			{
				illuminanceAM = field;
			}
			else if (field.FieldName.CompareTo("Illuminance3pm") == 0)
			{
				illuminancePM = field;
			}
		}
	}

	/// <summary>
	/// There are two storage layouts. Solar Access and both sDA types read aggregate results
	/// through LARDataAccess. Every other type, None included, reads the level's entity, whose
	/// LevelResults list holds one sub-entity per point.
	/// </summary>
	public IList<ResultPointBase> GetLevelPointsFromStorage(AnalysisType analysisType, Level level)
	{
		IList<ResultPointBase> points = new List<ResultPointBase>();
		if (analysisType != AnalysisType.SolarAccess && analysisType != AnalysisType.sDA && analysisType != AnalysisType.sDAinsight)
		{
			try
			{
				// A missing schema or any read error is caught below. The method then returns the
				// points collected so far, which may be none or only part of the level.
				Schema schema = Schema.Lookup(ExtensibleStorageUtil.GuidLeedAnalysisResultsLevel);
				if (schema == null)
				{
					throw new Exception("LEEDAnalysisResultsLevel Schema not found");
				}
				Entity entity = level.GetEntity(schema);
				if (entity != null)
				{
					Schema resultSchema = Schema.Lookup(ExtensibleStorageUtil.GuidLEEDAnalysisResults);
					if (resultSchema == null)
					{
						throw new Exception("LEEDAnalysisResults Schema not found");
					}
					// All three fields must exist. Otherwise the level yields an empty list
					// without an error.
					GetResultPointFieldsV2(resultSchema, out var location, out var illuminanceAM, out var illuminancePM);
					if (location != null && illuminanceAM != null && illuminancePM != null)
					{
						IList<Entity> pointEntities = entity.Get<IList<Entity>>("LevelResults");
						for (int i = 0; i < pointEntities.Count; i++)
						{
							Entity pointEntity = pointEntities[i];
							// Values are read with explicit units, so the location comes back
							// converted to feet and both values to lux.
							XYZ pointLocation = pointEntity.Get<XYZ>(location, UnitTypeId.Feet);
							double illuminance = pointEntity.Get<double>(illuminanceAM, UnitTypeId.Lux);
							double illuminance2 = pointEntity.Get<double>(illuminancePM, UnitTypeId.Lux);
							DaylightingResultPoint point = new DaylightingResultPoint(pointLocation, illuminance, illuminance2);
							points.Add(point);
						}
					}
				}
			}
			catch
			{
			}
		}
		else
		{
			// The aggregate list is returned as LARDataAccess gives it, replacing the empty list
			// created above.
			points = LARDataAccess.GetAggregateLevelResults(_revitDocument, level.Id, analysisType);
		}
		return points;
	}

	/// <summary>
	/// Parses exactly year-month-day followed by a 24-hour time, using the invariant culture. An
	/// empty string is returned when parsing or formatting fails. The hour is written as a
	/// lower-cased 12-hour value with its designator, so 15:00:00 gives "3pm" under a culture that
	/// uses AM/PM. The date is written as month/day.
	/// </summary>
	public static string GetDateTimeStringFormatted(string time1, bool clearSky, string skyType = "Perez", bool includeLux = true)
	{
		string formatted = "";
		try
		{
			DateTime dateTime = DateTime.ParseExact(time1, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
			string hour = dateTime.ToString("htt").ToLower();
			string date = dateTime.ToString("M/d");
			if (includeLux)
			{
				if (clearSky)
				{
					formatted = string.Format(ThresholdResultsResources.IlluminanceDate, date, hour);
				}
				else if (string.Compare(skyType, "Perez") != 0)
				{
					formatted = string.Format(ThresholdResultsResources.IlluminanceDateUserDef, date, hour) + skyType;
				}
				else
				{
					formatted = string.Format(ThresholdResultsResources.IlluminanceDateUserDef, date, hour);
				}
			}
			else
			{
				formatted = $"{date} {hour}";
			}
			return formatted;
		}
		catch
		{
			return formatted;
		}
	}

	/// <summary>
	/// Returns only the lower-cased 12-hour string, such as "9am" for 09:00:00. Returns an empty
	/// string when the input does not match the pattern.
	/// </summary>
	public static string GetTimeStringFormatted(string time1, bool clearSky, bool includeLux = true)
	{
		string caption = "";
		string hour = "";
		try
		{
			DateTime dateTime = DateTime.ParseExact(time1, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
			hour = dateTime.ToString("htt").ToLower();
			string date = dateTime.ToString("M/d");
			if (includeLux)
			{
				if (clearSky)
				{
					caption = string.Format(ThresholdResultsResources.IlluminanceDate, date, hour);
				}
				else
				{
					caption = string.Format(ThresholdResultsResources.IlluminanceDateUserDef, date, hour);
				}
			}
			else
			{
				caption = $"{date} {hour}";
			}
			return hour;
		}
		catch
		{
			return hour;
		}
	}

	/// <summary>
	/// The short form is numeric month/day. The long form is the full month name followed by a
	/// two-digit day. Returns an empty string when parsing fails.
	/// </summary>
	public static string GetDateStringFormatted(string time, bool shortForm)
	{
		string empty = "";
		try
		{
			DateTime dateTime = DateTime.ParseExact(time, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
			if (shortForm)
			{
				return dateTime.ToString("M/d");
			}
			return dateTime.ToString("MMMM dd");
		}
		catch
		{
			return empty;
		}
	}

	/// <summary>
	/// Same hour formatting as the methods above, for example "3pm" for 15:00:00, or an empty
	/// string on parse failure.
	/// </summary>
	public static string GetHourStringFormatted(string time)
	{
		string empty = "";
		try
		{
			return DateTime.ParseExact(time, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture).ToString("htt").ToLower();
		}
		catch
		{
			return empty;
		}
	}

	/// <summary>
	/// Starts from every level and removes those with an entry in levelResultsMap. With orRooms
	/// true it also removes levels that have no rooms, so the result lists levels with rooms but no
	/// points. When levelResultsMap is null, every level is returned. Rooms here come from a plain
	/// RoomFilter and are not restricted to placed or valid rooms.
	/// </summary>
	public ICollection<ElementId> GetLevelIdsWithoutResults(bool orRooms = true)
	{
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
		ICollection<ElementId> levelIds = filteredElementCollector.OfClass(typeof(Level)).ToElementIds();
		ICollection<ElementId> levelIdsWithoutResults = new List<ElementId>(levelIds);
		FilteredElementCollector roomCollector = new FilteredElementCollector(_revitDocument);
		RoomFilter filter = new RoomFilter();
		ICollection<Element> rooms = roomCollector.WherePasses(filter).ToElements();
		if (levelResultsMap != null)
		{
			foreach (ElementId levelId in levelIds)
			{
				if (levelResultsMap.ContainsKey(levelId))
				{
					if (levelIdsWithoutResults.Contains(levelId))
					{
						levelIdsWithoutResults.Remove(levelId);
					}
				}
				else if (orRooms)
				{
					List<Element> levelRooms = rooms.Where((Element r) => r.LevelId == levelId).ToList();
					if (levelRooms.Count() == 0)
					{
						levelIdsWithoutResults.Remove(levelId);
					}
				}
			}
		}
		return levelIdsWithoutResults;
	}

	/// <summary>
	/// Lists the document's levels that have an entry in levelResultsMap, in collector order. With
	/// excludeLevelsWithoutRooms, a level also needs at least one cached elevation room on it.
	/// Reading that cache triggers the room geometry scan on first use.
	/// </summary>
	public ICollection<ElementId> GetLevelIdsWithResults(bool excludeLevelsWithoutRooms = false)
	{
		ICollection<ElementId> levelIdsWithResults = new List<ElementId>();
		if (levelResultsMap != null)
		{
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
			ICollection<ElementId> levelIds = filteredElementCollector.OfClass(typeof(Level)).ToElementIds();
			foreach (ElementId levelId in levelIds)
			{
				if (!levelResultsMap.ContainsKey(levelId))
				{
					continue;
				}
				bool includeLevel = true;
				if (excludeLevelsWithoutRooms)
				{
					IEnumerable<ElementId> levelRoomIds = from e in ElevationRooms
						where e.room.LevelId == levelId
						select e.room.Id;
					if (levelRoomIds.Count() == 0)
					{
						includeLevel = false;
					}
				}
				if (includeLevel)
				{
					levelIdsWithResults.Add(levelId);
				}
			}
		}
		return levelIdsWithResults;
	}

	/// <summary>
	/// Returns the floor's own level. Only when that is invalid does it fall back to the map filled
	/// by MapLevelsAndFloors.
	/// </summary>
	public ElementId GetFloorLevel(Floor floor)
	{
		ElementId elementId = floor.LevelId;
		if (elementId == ElementId.InvalidElementId)
		{
			elementId = floorLevelMap[floor.Id];
		}
		return elementId;
	}

	/// <summary>
	/// Builds the level-floor maps on the first call and reuses them afterwards, so this instance
	/// does not see floors added to the model later. Ids that no longer resolve to a Floor are
	/// skipped. With a view, only floors that ViewUtil reports as visible are kept, and useLinked
	/// is passed through.
	/// </summary>
	public IList<Floor> GetFloorsAtLevel(ElementId levelId, View view = null, bool useLinked = false)
	{
		if (levelFloorMap == null || floorLevelMap == null)
		{
			MapLevelsAndFloors();
		}
		IList<Floor> floors = new List<Floor>();
		if (levelFloorMap.TryGetValue(levelId, out var floorIds))
		{
			foreach (ElementId floorId in floorIds)
			{
				if (!(_revitDocument.GetElement(floorId) is Floor floor))
				{
					continue;
				}
				if (view == null)
				{
					floors.Add(floor);
				}
				else if (ViewUtil.IsFloorVisibleInView(floor, view, useLinked))
				{
					floors.Add(floor);
				}
			}
		}
		return floors;
	}

	/// <summary>
	/// Unlike GetFloorsAtLevel, this queries the document afresh on every call instead of using the
	/// cached map. It counts floors whose own LevelId matches. With no view it returns the plain
	/// count.
	/// </summary>
	public int GetNumFloorsAtLevel(ElementId levelId, View view = null, bool useLinked = false)
	{
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
		IList<Element> floors = filteredElementCollector.OfClass(typeof(Floor)).ToElements();
		IList<Element> levelFloors = floors.Where((Element f) => f.LevelId == levelId).ToList();
		int visibleFloorCount = 0;
		if (view == null)
		{
			return levelFloors.Count;
		}
		foreach (Element floor in levelFloors)
		{
			if (ViewUtil.IsFloorVisibleInView(floor, view, useLinked))
			{
				visibleFloorCount++;
			}
		}
		return visibleFloorCount;
	}

	/// <summary>
	/// Throws when a floor that has a level belongs to a non-primary design option that is also the
	/// document's active option; the message tells the user how to change this. Floors without a
	/// level, floors in the main model and floors in primary options never trigger it.
	/// </summary>
	public static void CheckAnyFloorsActiveSecondaryDesignOption(Document doc)
	{
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
		IList<Element> floors = filteredElementCollector.OfClass(typeof(Floor)).ToElements();
		foreach (Floor floor in floors)
		{
			if (!(floor.LevelId == ElementId.InvalidElementId) && floor.DesignOption != null && !floor.DesignOption.IsPrimary)
			{
				ElementId activeDesignOptionId = DesignOption.GetActiveDesignOptionId(doc);
				if (activeDesignOptionId != null && activeDesignOptionId != ElementId.InvalidElementId && activeDesignOptionId == floor.DesignOption.Id && doc.GetElement(activeDesignOptionId) is DesignOption { IsPrimary: false })
				{
					throw new Exception("Unable to support Floors in an Active Secondary Design Option.  In Manage > Design Options, please make the Design Option primary, or change the Active Design Option, or select the Main Model.");
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds both maps from every Floor in the document. The forward map collects a list per
	/// level. The reverse map uses Add, which relies on the collector returning each floor id once.
	/// </summary>
	private void MapLevelsAndFloors()
	{
		levelFloorMap = new Dictionary<ElementId, IList<ElementId>>();
		floorLevelMap = new Dictionary<ElementId, ElementId>();
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
		IList<Element> floors = filteredElementCollector.OfClass(typeof(Floor)).ToElements();
		foreach (Floor floor in floors)
		{
			ElementId levelId = floor.LevelId;
			if (!(levelId == ElementId.InvalidElementId))
			{
				floorLevelMap.Add(floor.Id, floor.LevelId);
				if (!levelFloorMap.TryGetValue(floor.LevelId, out var floorIds))
				{
					floorIds = new List<ElementId>();
				}
				floorIds.Add(floor.Id);
				levelFloorMap[floor.LevelId] = floorIds;
			}
		}
	}

	/// <summary>
	/// A point counts as inside when it projects onto a top face of the floor. With buffer on and a
	/// positive EdgeBuffer, it must also lie at least EdgeBuffer from that face's edges. Every top
	/// face is tried, and each face the point projects onto overwrites the result, so with several
	/// top faces the last such face decides. A point that projects onto none returns false.
	/// </summary>
	public bool IsPointInFloorBounds(XYZ pt, Floor floor, bool buffer = true)
	{
		bool result = false;
		Face face = null;
		IList<Reference> topFaces = HostObjectUtils.GetTopFaces(floor);
		foreach (Reference faceReference in topFaces)
		{
			if (_revitDocument.GetElement(faceReference).GetGeometryObjectFromReference(faceReference) is Face topFace)
			{
				face = topFace;
				IntersectionResult intersectionResult = face.Project(pt);
				if (intersectionResult != null && intersectionResult.UVPoint != null)
				{
					bool nearEdge = false;
					if (buffer && EdgeBuffer > 0.0)
					{
						nearEdge = IsPointWithinDistOfFaceEdges(face, pt);
					}
					result = !nearEdge;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Distances are measured from the point's projection onto the face, so the point's height
	/// above the face does not matter. Returns true as soon as any edge curve in any loop is closer
	/// than EdgeBuffer. Example: with EdgeBuffer 1.0, a projection 0.4 from the nearest edge gives
	/// true. An edge whose distance cannot be computed is skipped. Any other failure, including a
	/// point that does not project, gives false.
	/// </summary>
	public bool IsPointWithinDistOfFaceEdges(Face face, XYZ pt)
	{
		try
		{
			if (face != null)
			{
				XYZ xyzPoint = face.Project(pt).XYZPoint;
				IList<CurveLoop> edgesAsCurveLoops = face.GetEdgesAsCurveLoops();
				foreach (CurveLoop edgeLoop in edgesAsCurveLoops)
				{
					foreach (Curve edgeCurve in edgeLoop)
					{
						try
						{
							if (edgeCurve.Distance(xyzPoint) < EdgeBuffer)
							{
								return true;
							}
						}
						catch
						{
						}
					}
				}
			}
			return false;
		}
		catch (NullReferenceException)
		{
			return false;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Uses only the room's bottom face from ViewUtil. Returns true when the point projects onto
	/// it, ignoring height and edge buffer. Returns false when no bottom face is found.
	/// </summary>
	public bool IsPointInRoomFaceBounds(XYZ pt, Room room)
	{
		bool result = false;
		Face bottomFaceOfRoom = ViewUtil.GetBottomFaceOfRoom(room);
		if (bottomFaceOfRoom != null)
		{
			IntersectionResult intersectionResult = bottomFaceOfRoom.Project(pt);
			if (intersectionResult != null && intersectionResult.UVPoint != null)
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Relies only on Room.IsPointInRoom. A null room gives false.
	/// </summary>
	private bool IsPointInRoom(ElementId levelId, Room room, XYZ resultPt, double planeHeightInFeet)
	{
		bool result = false;
		if (room != null && room.IsPointInRoom(resultPt))
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Takes the cached elevation rooms that are marked for daylighting. Phase filtering by the
	/// view applies only when the view's phase is the phase of at least one cached room. Example:
	/// if every room is in phase A and the view shows phase B, no filter is applied and every
	/// marked room is returned.
	/// </summary>
	private ICollection<RoomsWithElevation> GetRoomsIncludedInDaylighting(View view = null)
	{
		ICollection<RoomsWithElevation> includedRooms = new List<RoomsWithElevation>();
		bool filterByViewPhase = false;
		ElementId viewPhaseId = ((view != null) ? ViewUtil.GetPhaseIdForView(view) : ElementId.InvalidElementId);
		Dictionary<ElementId, int> phaseRoomCount = GetPhaseRoomCount();
		if (phaseRoomCount.Any() && viewPhaseId != ElementId.InvalidElementId && phaseRoomCount.ContainsKey(viewPhaseId))
		{
			filterByViewPhase = true;
		}
		foreach (RoomsWithElevation elevationRoom in ElevationRooms)
		{
			Room room = elevationRoom.room;
			if (SharedParamUtil.IsRoomIncludedInDaylighting(room))
			{
				if (!filterByViewPhase)
				{
					includedRooms.Add(elevationRoom);
				}
				else if (ViewUtil.IsRoomValidInPhase(viewPhaseId, room))
				{
					includedRooms.Add(elevationRoom);
				}
			}
		}
		RDALogger.LogMessage(RDALogger.MainLog, "- " + includedRooms.Count + " RoomIncludedInDaylighting in doc", 1);
		return includedRooms;
	}

	/// <summary>
	/// Counts the cached elevation rooms per ROOM_PHASE id. The first room in a phase creates the
	/// entry, and later rooms in that phase increment it.
	/// </summary>
	public Dictionary<ElementId, int> GetPhaseRoomCount()
	{
		Dictionary<ElementId, int> roomCountByPhase = new Dictionary<ElementId, int>();
		foreach (RoomsWithElevation elevationRoom in ElevationRooms)
		{
			ElementId phaseId = ModelUtil.GetParameterAsId(elevationRoom.room, BuiltInParameter.ROOM_PHASE);
			if (roomCountByPhase.ContainsKey(phaseId))
			{
				roomCountByPhase[phaseId]++;
			}
			else
			{
				roomCountByPhase[phaseId] = 1;
			}
		}
		return roomCountByPhase;
	}

	/// <summary>
	/// The same count without an instance, over a fresh list of placed valid rooms with no view or
	/// level filter.
	/// </summary>
	public static Dictionary<ElementId, int> GetPhaseRoomCount(Document doc)
	{
		Dictionary<ElementId, int> roomCountByPhase = new Dictionary<ElementId, int>();
		ICollection<Element> rooms = GetPlacedValidRooms(doc);
		foreach (Room room in rooms)
		{
			ElementId phaseId = ModelUtil.GetParameterAsId(room, BuiltInParameter.ROOM_PHASE);
			if (roomCountByPhase.ContainsKey(phaseId))
			{
				roomCountByPhase[phaseId]++;
			}
			else
			{
				roomCountByPhase[phaseId] = 1;
			}
		}
		return roomCountByPhase;
	}

	public static ICollection<Element> GetAllRooms(Document document)
	{
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
		RoomFilter filter = new RoomFilter();
		ICollection<Element> result = filteredElementCollector.WherePasses(filter).ToElements();
		return result;
	}

	/// <summary>
	/// A room counts as placed when its area is greater than zero; nothing else is checked.
	/// </summary>
	public static ICollection<Element> GetPlacedRooms(Document document)
	{
		ICollection<Element> placedRooms = new List<Element>();
		foreach (Room room in GetAllRooms(document))
		{
			if (room.Area > 0.0)
			{
				placedRooms.Add(room);
			}
		}
		return placedRooms;
	}

	/// <summary>
	/// Keeps rooms with positive area that are on one of levelIds (when a list is given), whose
	/// closed shell yields geometry extents, and that are valid in the view's phase (when a view is
	/// given). Rooms that fail only the geometry test are logged and counted as corrupt, but only
	/// when report is true. Otherwise the logged corrupt count stays zero.
	/// </summary>
	public static ICollection<Element> GetPlacedValidRooms(Document document, View view = null, List<ElementId> levelIds = null, bool report = false)
	{
		ICollection<Element> validRooms = new List<Element>();
		int corruptRoomCount = 0;
		ICollection<Element> allRooms = GetAllRooms(document);
		foreach (Room room in allRooms)
		{
			if (!(room.Area > 0.0) || (levelIds != null && !levelIds.Contains(room.LevelId)))
			{
				continue;
			}
			if (ViewUtil.GetGeometryExtents(room.ClosedShell, out var _, out var _))
			{
				if (view == null)
				{
					validRooms.Add(room);
					continue;
				}
				// The view's phase is looked up again for each passing room; the value is the same
				// every time.
				ElementId phaseIdForView = ViewUtil.GetPhaseIdForView(view);
				if (ViewUtil.IsRoomValidInPhase(phaseIdForView, room))
				{
					validRooms.Add(room);
				}
			}
			else if (report)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- " + room.Name + ", Id " + room.Id.ToString() + " geometry is corrupt", 3);
				corruptRoomCount++;
			}
		}
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		RDALogger.LogMessage(RDALogger.MainLog, "- View Phase check is " + (view != null), 1);
		RDALogger.LogMessage(RDALogger.MainLog, "- " + allRooms.Count + " Rooms in doc", 1);
		RDALogger.LogMessage(RDALogger.MainLog, "  (" + validRooms.Count + " Valid Placed Rooms)", 1);
		RDALogger.LogMessage(RDALogger.MainLog, "  (" + corruptRoomCount + " Corrupt Rooms)", 1);
		return validRooms;
	}

	/// <summary>
	/// Returns the ids of the rooms GetPlacedRoomsAtLevel finds, in the same order.
	/// </summary>
	public ICollection<ElementId> GetPlacedRoomIdsAtLevel(ElementId levelId, View view = null)
	{
		IList<Room> rooms = GetPlacedRoomsAtLevel(levelId, view);
		return rooms.Select((Room r) => r.Id).ToList();
	}

	/// <summary>
	/// Filters the cached placed valid rooms by their own LevelId, then by the view's phase when a
	/// view is given.
	/// </summary>
	public IList<Room> GetPlacedRoomsAtLevel(ElementId levelId, View view = null)
	{
		List<Room> levelRooms = PlacedValidRooms.Where((Element r) => r.LevelId == levelId).Cast<Room>().ToList();
		if (view == null)
		{
			return levelRooms;
		}
		ElementId phaseIdForView = ViewUtil.GetPhaseIdForView(view);
		List<Room> roomsInViewPhase = new List<Room>();
		foreach (Room room in levelRooms)
		{
			if (ViewUtil.IsRoomValidInPhase(phaseIdForView, room))
			{
				roomsInViewPhase.Add(room);
			}
		}
		return roomsInViewPhase;
	}

	public ICollection<ElementId> GetRoomIdsAtLevelElevation(ElementId levelId, View view = null)
	{
		ICollection<Room> rooms = GetRoomsAtLevelElevation(levelId, view);
		return rooms.Select((Room r) => r.Id).ToList();
	}

	/// <summary>
	/// Selects rooms by height rather than by LevelId. A room is kept when the Z of its location
	/// point differs from the level's elevation by less than 3.0 document length units, above or
	/// below. Example: a level at 10.0 keeps a room located at 12.5 but not one at 13.0. The id
	/// must resolve to a Level, and each room must have a point location.
	/// </summary>
	public IList<Room> GetRoomsAtLevelElevation(ElementId levelId, View view = null)
	{
		IList<Room> rooms = new List<Room>();
		Level level = _revitDocument.GetElement(levelId) as Level;
		double elevation = level.Elevation;
		foreach (Element placedValidRoom in PlacedValidRooms)
		{
			if (!(placedValidRoom is Room room))
			{
				continue;
			}
			LocationPoint locationPoint = room.Location as LocationPoint;
			double z = locationPoint.Point.Z;
			if (Math.Abs(z - elevation) < 3.0)
			{
				if (view == null)
				{
					rooms.Add(room);
					continue;
				}
				ElementId phaseIdForView = ViewUtil.GetPhaseIdForView(view);
				if (ViewUtil.IsRoomValidInPhase(phaseIdForView, room))
				{
					rooms.Add(room);
				}
			}
		}
		return rooms;
	}

	/// <summary>
	/// Scans each cached room's closed shell for planar faces whose normal points straight up or
	/// down, and keeps the lowest and highest face origin Z. A horizontal face's origin lies on its
	/// plane, so that Z is the face's height. Example: a floor face at 10.0 and a ceiling at 19.0
	/// give zmin 10.0 and zmax 19.0. Rooms with no such face are still added with an unbounded span
	/// and are logged.
	/// </summary>
	public IEnumerable<RoomsWithElevation> GetRoomsWithElevation()
	{
		List<RoomsWithElevation> roomsWithElevation = new List<RoomsWithElevation>();
		foreach (Element placedValidRoom in PlacedValidRooms)
		{
			bool foundHorizontalFace = false;
			double zMin = double.MaxValue;
			double zMax = double.MinValue;
			if (placedValidRoom is Room room)
			{
				GeometryElement geometryElement = room.ClosedShell;
				if (geometryElement != null)
				{
					foreach (GeometryObject geometryObject in geometryElement)
					{
						if (!(geometryObject is Solid solid))
						{
							continue;
						}
						FaceArray faces = solid.Faces;
						foreach (Face face in faces)
						{
							if (!(face is PlanarFace))
							{
								continue;
							}
							PlanarFace planarFace = face as PlanarFace;
							// The tolerance of 0.01 on the normal's Z means 0.995 counts as
							// horizontal but 0.98 does not.
							if (!(Math.Abs(planarFace.FaceNormal.Z - 1.0) < 0.01) && !(Math.Abs(planarFace.FaceNormal.Z + 1.0) < 0.01))
							{
								continue;
							}
							if (planarFace.Origin.Z < zMin)
							{
								zMin = planarFace.Origin.Z;
							}
							if (planarFace.Origin.Z > zMax)
							{
								zMax = planarFace.Origin.Z;
							}
							foundHorizontalFace = true;
						}
					}
				}
			}
			ElementId phaseId = ModelUtil.GetParameterAsId(placedValidRoom as Room, BuiltInParameter.ROOM_PHASE);
			if (foundHorizontalFace)
			{
				roomsWithElevation.Add(new RoomsWithElevation(placedValidRoom as Room, zMin, zMax, phaseId));
				continue;
			}
			roomsWithElevation.Add(new RoomsWithElevation(placedValidRoom as Room, double.MinValue, double.MaxValue, phaseId));
			RDALogger.LogMessage(RDALogger.MainLog, "* Adding ElevationRoom without found geometry: [" + placedValidRoom.Id?.ToString() + "]", 1);
		}
		return roomsWithElevation;
	}

	/// <summary>
	/// Sorts by room bottom (zmin), or by room top (zmax) when top is true. Rooms with no found
	/// faces sort to the ends because their bounds are the double extremes. The sort runs when the
	/// result is enumerated.
	/// </summary>
	public IEnumerable<RoomsWithElevation> OrderRoomsByElevation(bool top = false, bool descending = false)
	{
		Func<RoomsWithElevation, double> elevation = (RoomsWithElevation rm) => (!top) ? rm.zmin : rm.zmax;
		IEnumerable<RoomsWithElevation> result = descending ? ElevationRooms.OrderByDescending(elevation) : ElevationRooms.OrderBy(elevation);
		return result;
	}

	/// <summary>
	/// For each level with points, the method picks candidate rooms whose Z span overlaps the
	/// points and the floors at that level that are visible in the view. Each point then goes to at
	/// most one room and at most one floor. Lists that end up non-empty replace roomResultsMap and
	/// floorResultsMap. When export is true, the method also writes CSV files. It returns the
	/// included rooms whether or not they got points.
	/// </summary>
	public IEnumerable<RoomsWithElevation> MapResultPointsToRoomsAndFloors(AnalysisRunInfoLive runJobsInfo, out bool warnNoRoomPoints, View3D viewSpd, bool export = false)
	{
		_viewSpd = viewSpd;
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		Stopwatch stopwatch = new Stopwatch();
		Stopwatch levelStopwatch = new Stopwatch();
		Stopwatch stopwatch3 = new Stopwatch();
		Stopwatch stopwatch4 = new Stopwatch();
		// Both result maps are replaced here, so each call starts from nothing.
		roomResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
		floorResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
		Dictionary<ElementId, IList<ResultPointBase>> roomPoints = new Dictionary<ElementId, IList<ResultPointBase>>();
		Dictionary<ElementId, IList<ResultPointBase>> floorPoints = new Dictionary<ElementId, IList<ResultPointBase>>();
		FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
		IList<Element> levels = filteredElementCollector.OfClass(typeof(Level)).ToElements();
		// Provisional value only; it is recomputed at the end.
		warnNoRoomPoints = true;
		bool pointInAnyRoom = false;
		stopwatch.Reset();
		stopwatch.Start();
		ICollection<RoomsWithElevation> roomsIncludedInDaylighting = GetRoomsIncludedInDaylighting(_viewSpd);
		// Each included room gets an empty list up front, so the room indexer below always finds
		// its key. Candidate rooms are drawn only from this set.
		foreach (RoomsWithElevation elevationRoom in roomsIncludedInDaylighting)
		{
			roomPoints[elevationRoom.room.Id] = new List<ResultPointBase>();
		}
		RDALogger.LogMessage(RDALogger.MainLog, "MapResultPointsToRoomsAndFloors for " + levels.Count + " Levels", 1);
		RDALogger.LogMessage(RDALogger.MainLog, "- Export is " + export, 1);
		stopwatch3.Reset();
		stopwatch4.Reset();
		foreach (Level level in levels.Cast<Level>())
		{
			levelResultsMap.TryGetValue(level.Id, out var levelPoints);
			// Levels with no entry or an empty list are skipped, so they contribute nothing to any
			// room or floor.
			if (levelPoints == null || levelPoints.Count <= 0)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "No results for Level [" + level.Name + "]", 2);
				continue;
			}
			levelStopwatch.Reset();
			levelStopwatch.Start();
			// The Z range of the level's own points decides which rooms can hold them.
			double resPtsElMin = levelPoints.Select((ResultPointBase x) => x.Location.Z).Min();
			double resPtsElMax = levelPoints.Select((ResultPointBase x) => x.Location.Z).Max();
			RDALogger.LogMessage(RDALogger.MainLog, "Working on Level [" + level.Name + "]", 2);
			RDALogger.LogMessage(RDALogger.MainLog, "- " + levelPoints.Count + " Points", 2);
			RDALogger.LogMessage(RDALogger.MainLog, "- Point Z-range " + resPtsElMin.ToString("F2") + " to " + resPtsElMax.ToString("F2"), 2);
			RDALogger.LogMessage(RDALogger.MainLog, "- " + roomsIncludedInDaylighting.Count + " Total Daylighting Rooms", 2);
			// Overlap test. Example: points spanning Z 10.0 to 10.5 keep a room spanning 8.0 to
			// 18.0, because 8.0 ≤ 10.5 and 18.0 ≥ 10.0. They drop a room spanning 11.0 to 20.0.
			List<RoomsWithElevation> roomsInZRange = roomsIncludedInDaylighting.Where((RoomsWithElevation x) => x.zmin <= resPtsElMax && x.zmax >= resPtsElMin).ToList();
			List<RoomsWithElevation> candidateRooms = new List<RoomsWithElevation>();
			// Rooms on this level go first, followed by overlapping rooms from other levels.
			// Because the first matching room wins, a room on the point's own level is preferred
			// over a room from another level.
			candidateRooms.AddRange(roomsInZRange.Where((RoomsWithElevation r) => r.room.LevelId == level.Id));
			int roomsOnLevelCount = candidateRooms.Count;
			RDALogger.LogMessage(RDALogger.MainLog, "  (" + candidateRooms.Count + " Daylighting Rooms spanning Point Z-range on Level)", 2);
			candidateRooms.AddRange(roomsInZRange.Where((RoomsWithElevation r) => r.room.LevelId != level.Id));
			RDALogger.LogMessage(RDALogger.MainLog, "  (" + (candidateRooms.Count - roomsOnLevelCount) + " Daylighting Rooms spanning Point Z-range not on Level)", 2);
			// Only floors visible in the view are candidates, and each gets an empty list that is
			// reset for this level.
			IList<Floor> floorsAtLevel = GetFloorsAtLevel(level.Id, _viewSpd);
			foreach (Floor floor in floorsAtLevel)
			{
				floorPoints[floor.Id] = new List<ResultPointBase>();
			}
			RDALogger.LogMessage(RDALogger.MainLog, "- " + floorsAtLevel.Count + " Floors", 2);
			foreach (ResultPointBase point in levelPoints)
			{
				foreach (RoomsWithElevation candidateRoom in candidateRooms)
				{
					// A point goes to the first candidate room that contains it, provided it is
					// not within the edge buffer of that room's bottom face. A point too near the
					// edge is offered to the next candidate room. No point is given to more than
					// one room.
					if (candidateRoom.room.IsPointInRoom(point.Location))
					{
						try
						{
							// Set for any contained point, even one the edge buffer later rejects.
							// The final warning therefore fires only when no point lay inside any
							// room.
							pointInAnyRoom = true;
							bool nearEdge = false;
							if (EdgeBuffer > 0.0)
							{
								nearEdge = IsPointWithinDistOfFaceEdges(ViewUtil.GetBottomFaceOfRoom(candidateRoom.room), point.Location);
							}
							if (!nearEdge)
							{
								roomPoints[candidateRoom.room.Id].Add(point);
								break;
							}
						}
						catch
						{
						}
					}
				}
				// Floors are tested independently of rooms. A point can belong to both a room and
				// the first floor whose top face holds it, and errors on one floor fall through to
				// the next.
				foreach (Floor floor in floorsAtLevel)
				{
					try
					{
						if (IsPointInFloorBounds(point.Location, floor))
						{
							floorPoints[floor.Id].Add(point);
							break;
						}
					}
					catch
					{
					}
				}
			}
			levelStopwatch.Stop();
			string levelSeconds = (levelStopwatch.ElapsedMilliseconds / 1000.0).ToString("F2");
			RDALogger.LogMessage(RDALogger.MainLog, "- " + levelSeconds + "s for Level", 2);
			levelStopwatch.Reset();
		}
		(from x in roomPoints
			where x.Value.Count > 0
			select x).ToList().ForEach(delegate(KeyValuePair<ElementId, IList<ResultPointBase>> x)
		{
			// Only rooms and floors that received points enter the result maps, so a missing key
			// means no points.
			roomResultsMap.Add(x.Key, x.Value);
		});
		(from x in floorPoints
			where x.Value.Count > 0
			select x).ToList().ForEach(delegate(KeyValuePair<ElementId, IList<ResultPointBase>> x)
		{
			floorResultsMap.Add(x.Key, x.Value);
		});
		stopwatch.Stop();
		string allLevelsSeconds = (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F2");
		RDALogger.LogMessage(RDALogger.MainLog, "- " + allLevelsSeconds + "s for all Levels", 1);
		stopwatch.Reset();
		// Export walks every level again and gathers rows from the finished maps. The Custom or
		// Daylight Factor flag is passed to both export calls.
		if (export)
		{
			RDALogger.LogMessage(RDALogger.MainLog, "Running export of points to CSV", 1);
			stopwatch.Start();
			List<List<string>> allResults = new List<List<string>>();
			List<List<string>> allRoomResults = new List<List<string>>();
			List<List<string>> allFloorResults = new List<List<string>>();
			foreach (Level level in levels.Cast<Level>())
			{
				IList<Floor> floorsAtLevel = GetFloorsAtLevel(level.Id, _viewSpd);
				IEnumerable<Element> rooms = roomsIncludedInDaylighting.Select((RoomsWithElevation d) => d.room);
				ExportUtil.AddResultsToLists(level, floorsAtLevel, rooms, roomResultsMap, floorResultsMap, runJobsInfo.AnalysisType == AnalysisType.Custom || runJobsInfo.AnalysisType == AnalysisType.DaylightFactor, ref allResults, ref allRoomResults, ref allFloorResults);
			}
			// The user's run name is preferred, falling back to the analysis type's display name.
			// Colons and slashes in the timestamp are replaced with underscores before it reaches
			// the file writer.
			string exportFileName = (string.IsNullOrEmpty(runJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName);
			string timestamp = runJobsInfo.GetAnalysisTimeStamp().Replace(":", "_").Replace("/", "_");
			ExportUtil.WriteListsToCsv(exportFileName, timestamp, runJobsInfo.AnalysisType == AnalysisType.Custom || runJobsInfo.AnalysisType == AnalysisType.DaylightFactor, allResults, allRoomResults, allFloorResults);
			stopwatch.Stop();
			string exportSeconds = (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F2");
			RDALogger.LogMessage(RDALogger.MainLog, "- " + exportSeconds + "s to write export csv data", 1);
			stopwatch.Reset();
		}
		// The warning holds only when no room got points and no point was even inside a room. A
		// run whose points were all removed by the edge buffer does not warn.
		warnNoRoomPoints = roomResultsMap.Count == 0 && !pointInAnyRoom;
		return roomsIncludedInDaylighting;
	}

	/// <summary>
	/// Clears the run's room results and fills them according to the analysis type. Types not
	/// listed leave them empty and return false. This must follow mapping, because every branch
	/// reads roomResultsMap.
	/// </summary>
	public bool CalcRoomResults(AnalysisRunInfoLive runJobsInfo)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Reset();
		stopwatch.Start();
		bool result = false;
		runJobsInfo.RoomResults.Clear();
		switch (runJobsInfo.AnalysisType)
		{
		case AnalysisType.DaylightFactor:
		case AnalysisType.Custom:
		case AnalysisType.LEED2009:
		case AnalysisType.LEEDv40:
			result = CalcLeedRoomData(runJobsInfo);
			break;
		case AnalysisType.SolarAccess:
			result = CalcSolarAccessRoomData(runJobsInfo);
			break;
		case AnalysisType.sDA:
		case AnalysisType.sDAinsight:
		{
			result = CalcSDARoomData(runJobsInfo);
			break;
		}
		}
		stopwatch.Stop();
		string seconds = (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F2");
		RDALogger.LogMessage(RDALogger.MainLog, "- " + seconds + "s for CalcRoomResults()", 1);
		stopwatch.Reset();
		return result;
	}

	/// <summary>
	/// Clears the whole-building results and recomputes them per analysis type. The LEED-style
	/// branch also rebuilds floor and level results on the way. The others read room results, so
	/// CalcRoomResults must run first.
	/// </summary>
	public void CalcWholeBuildingResults(AnalysisRunInfoLive runJobsInfo)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Reset();
		stopwatch.Start();
		runJobsInfo.WholeBuildingResults.Clear();
		switch (runJobsInfo.AnalysisType)
		{
		case AnalysisType.DaylightFactor:
		case AnalysisType.Custom:
		case AnalysisType.LEED2009:
		case AnalysisType.LEEDv40:
			// Order matters: level results are built from the floor and room results, and the
			// whole-building step reads the level results.
			CalcLeedFloorData(runJobsInfo);
			CalcLeedLevelData(runJobsInfo);
			CalcLeedWholeBuildingResults(runJobsInfo);
			break;
		case AnalysisType.SolarAccess:
			CalcSolarAccessWholeBuildingResults(runJobsInfo);
			break;
		case AnalysisType.sDA:
		case AnalysisType.sDAinsight:
			CalcSdaAseWholeBuildingResults(runJobsInfo);
			break;
		}
		stopwatch.Stop();
		string seconds = (stopwatch.ElapsedMilliseconds / 1000.0).ToString("F2");
		RDALogger.LogMessage(RDALogger.MainLog, "- " + seconds + "s for CalcWholeBuildingResults()", 1);
		stopwatch.Reset();
	}

	/// <summary>
	/// Visits every placed valid room on levels that have points, with no phase filter. It skips
	/// rooms not marked for daylighting or with no mapped points, and stores eleven metrics keyed
	/// by the room id's numeric value. Any exception stops the work and returns false, keeping the
	/// rooms already stored.
	/// </summary>
	private bool CalcLeedRoomData(AnalysisRunInfoLive runJobsInfo)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		bool result = true;
		try
		{
			ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults();
			RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count + " Levels with Results", 0);
			foreach (ElementId levelId in levelIdsWithResults)
			{
				ICollection<ElementId> placedRoomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
				RDALogger.LogMessage(RDALogger.MainLog, "- " + placedRoomIdsAtLevel.Count + " Rooms at Level to check for Results", 1);
				foreach (ElementId roomId in placedRoomIdsAtLevel)
				{
					Room room = _revitDocument.GetElement(roomId) as Room;
					if (room == null || !SharedParamUtil.IsRoomIncludedInDaylighting(room))
					{
						continue;
					}
					IList<ResultPointBase> roomResultPoints = GetRoomResultPoints(room.Id);
					if (roomResultPoints != null && roomResultPoints.Count > 0)
					{
						double percentBelow1;
						double percentWithin1;
						double percentAbove1;
						double percentBelow2;
						double percentWithin2;
						double percentAbove2;
						double percentBelows;
						double percentWithins;
						double percentAboves;
						double average;
						double average2;
						// Passes the room's automated-shades setting and the run's min and max
						// thresholds. The last argument, -1.0, is the value that the floor pass
						// replaces with 100 for Daylight Factor runs.
						ResultCalcs.GetThresholdResults(roomResultPoints, SharedParamUtil.GetAutomatedShades(room), runJobsInfo.MinThreshold, runJobsInfo.MaxThreshold, out percentBelow1, out percentWithin1, out percentAbove1, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out average, out average2, -1.0);
						Dictionary<string, double> roomResults = new Dictionary<string, double>();
						roomResults["AMPercentBelow"] = percentBelow1;
						roomResults["AMPercentWithin"] = percentWithin1;
						roomResults["AMPercentAbove"] = percentAbove1;
						roomResults["PMPercentBelow"] = percentBelow2;
						roomResults["PMPercentWithin"] = percentWithin2;
						roomResults["PMPercentAbove"] = percentAbove2;
						roomResults["EitherPercentBelow"] = percentBelows;
						roomResults["BothPercentWithin"] = percentWithins;
						roomResults["EitherPercentAbove"] = percentAboves;
						roomResults["AMAverage"] = average;
						roomResults["PMAverage"] = average2;
						runJobsInfo.RoomResults[room.Id.Value] = roomResults;
					}
				}
			}
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Same room walk as the LEED pass, storing a single hour count per room. A room is stored only
	/// when ResultCalcs reports success. Exceptions return false and keep the rooms already stored.
	/// </summary>
	private bool CalcSolarAccessRoomData(AnalysisRunInfoLive runJobsInfo)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		bool result = true;
		try
		{
			ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults();
			RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count + " Levels with Results", 0);
			foreach (ElementId levelId in levelIdsWithResults)
			{
				ICollection<ElementId> placedRoomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
				RDALogger.LogMessage(RDALogger.MainLog, "- " + placedRoomIdsAtLevel.Count + " Rooms at Level to check for Results", 1);
				foreach (ElementId roomId in placedRoomIdsAtLevel)
				{
					if (!(_revitDocument.GetElement(roomId) is Room room) || !SharedParamUtil.IsRoomIncludedInDaylighting(room))
					{
						continue;
					}
					int hours = -1;
					IList<ResultPointBase> roomResultPoints = GetRoomResultPoints(room.Id);
					// The point list is passed as returned, which is null for rooms that got no
					// points.
					if (ResultCalcs.GetSolarAccessRoomThresholdResults(roomResultPoints, out hours))
					{
						Dictionary<string, double> roomResults = new Dictionary<string, double>();
						roomResults["RoomHoursValAboveSolarAccess"] = hours;
						runJobsInfo.RoomResults[room.Id.Value] = roomResults;
					}
				}
			}
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Same room walk as the other room passes, with one settings object built up front from the
	/// run's sDA and ASE thresholds.
	/// </summary>
	private bool CalcSDARoomData(AnalysisRunInfoLive runJobsInfo)
	{
		RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
		bool result = true;
		SDAResultSettings settings = new SDAResultSettings(runJobsInfo.SDAPctHrThresh, runJobsInfo.ASENumHrThresh, runJobsInfo.ASEArPctThresh, 3650);
		try
		{
			ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults();
			RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count + " Levels with Results", 0);
			foreach (ElementId levelId in levelIdsWithResults)
			{
				ICollection<ElementId> placedRoomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
				RDALogger.LogMessage(RDALogger.MainLog, "- " + placedRoomIdsAtLevel.Count + " Rooms at Level to check for Results", 1);
				foreach (ElementId roomId in placedRoomIdsAtLevel)
				{
					if (!(_revitDocument.GetElement(roomId) is Room room) || !SharedParamUtil.IsRoomIncludedInDaylighting(room))
					{
						continue;
					}
					int percentageSdaPass = -1;
					int percentageAseFail = -1;
					int percentageSdaPassAndAseFail = -1;
					IList<ResultPointBase> roomResultPoints = GetRoomResultPoints(room.Id);
					if (ResultCalcs.GetSDARoomThresholdResults(roomResultPoints, out percentageSdaPass, out percentageAseFail, out percentageSdaPassAndAseFail, settings))
					{
						Dictionary<string, double> roomResults = new Dictionary<string, double>();
						// CalcSdaAseWholeBuildingResults later reads the "SDAPass" and "ASEFail"
						// values of these three.
						roomResults["RoomPercentValBothPass"] = percentageSdaPassAndAseFail;
						roomResults["RoomPercentValSDAPass"] = percentageSdaPass;
						roomResults["RoomPercentValASEFail"] = percentageAseFail;
						runJobsInfo.RoomResults[room.Id.Value] = roomResults;
					}
				}
			}
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Computes the eleven LEED metrics for every floor in the document that has mapped points,
	/// keyed by the floor id's numeric value. Points are read through runJobsInfo.ResultsDataMgr,
	/// so that object must hold the mapped floors. Any exception returns false, keeping the floors
	/// already stored.
	/// </summary>
	public bool CalcLeedFloorData(AnalysisRunInfoLive runJobsInfo)
	{
		bool result = true;
		runJobsInfo.FloorResults.Clear();
		try
		{
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
			IList<Element> floors = filteredElementCollector.OfClass(typeof(Floor)).ToElements();
			foreach (Floor floor in floors)
			{
				// The upper clip passed to ResultCalcs is 100 for Daylight Factor runs and -1
				// otherwise.
				double upperClip = ((runJobsInfo.AnalysisType == AnalysisType.DaylightFactor) ? 100 : (-1));
				IList<ResultPointBase> floorResultPoints = runJobsInfo.ResultsDataMgr.GetFloorResultPoints(floor.Id);
				if (floorResultPoints == null || floorResultPoints.Count <= 0)
				{
					continue;
				}
				double percentBelow;
				double percentWithin;
				double percentAbove;
				double percentBelow2;
				double percentWithin2;
				double percentAbove2;
				double percentBelows;
				double percentWithins;
				double percentAboves;
				double average;
				double average2;
				ResultCalcs.GetThresholdResults(floorResultPoints, automatedShades: false, runJobsInfo.MinThreshold, runJobsInfo.MaxThreshold, out percentBelow, out percentWithin, out percentAbove, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out average, out average2, upperClip);
				Dictionary<string, double> floorResults = new Dictionary<string, double>();
				floorResults["AMPercentBelow"] = percentBelow;
				floorResults["AMPercentWithin"] = percentWithin;
				floorResults["AMPercentAbove"] = percentAbove;
				floorResults["PMPercentBelow"] = percentBelow2;
				floorResults["PMPercentWithin"] = percentWithin2;
				floorResults["PMPercentAbove"] = percentAbove2;
				floorResults["EitherPercentBelow"] = percentBelows;
				floorResults["BothPercentWithin"] = percentWithins;
				floorResults["EitherPercentAbove"] = percentAboves;
				floorResults["AMAverage"] = average;
				floorResults["PMAverage"] = average2;
				runJobsInfo.FloorResults[floor.Id.Value] = floorResults;
			}
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Builds one entry per level that has floors visible in the view. Levels with no such floors
	/// get no entry, even when their rooms have results. The level figures are area-weighted
	/// averages, taken over floors when the model has no placed valid rooms and over rooms
	/// otherwise. Any exception returns false.
	/// </summary>
	public bool CalcLeedLevelData(AnalysisRunInfoLive runJobsInfo)
	{
		bool result = true;
		runJobsInfo.LevelResults.Clear();
		try
		{
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_revitDocument);
			IList<Element> levels = filteredElementCollector.OfClass(typeof(Level)).ToElements();
			foreach (Level level in levels)
			{
				IList<Floor> floorsAtLevel = runJobsInfo.ResultsDataMgr.GetFloorsAtLevel(level.Id, _viewSpd);
				if (floorsAtLevel.Count <= 0)
				{
					continue;
				}
				double percentBelow;
				double percentWithin;
				double percentAbove;
				double percentBelow2;
				double percentWithin2;
				double percentAbove2;
				double percentBelows;
				double percentWithins;
				double percentAboves;
				double floorAreaIncluded;
				double floorAreaTotal;
				double average;
				double average2;
				// Reads the placed-room cache of runJobsInfo.ResultsDataMgr, which is normally
				// this instance.
				if (!runJobsInfo.ResultsDataMgr.PlacedValidRooms.Any())
				{
					GetLevelThresholdResultsByFloor(runJobsInfo, floorsAtLevel, out percentBelow, out percentWithin, out percentAbove, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out average, out average2, out floorAreaIncluded, out floorAreaTotal);
				}
				else
				{
					IList<Room> placedRoomsAtLevel = runJobsInfo.ResultsDataMgr.GetPlacedRoomsAtLevel(level.Id);
					GetLevelThresholdResultsByRoom(runJobsInfo, placedRoomsAtLevel, out percentBelow, out percentWithin, out percentAbove, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out average, out average2, out floorAreaIncluded, out floorAreaTotal);
				}
				Dictionary<string, double> levelResults = new Dictionary<string, double>();
				levelResults["AMPercentBelow"] = percentBelow;
				levelResults["AMPercentWithin"] = percentWithin;
				levelResults["AMPercentAbove"] = percentAbove;
				levelResults["PMPercentBelow"] = percentBelow2;
				levelResults["PMPercentWithin"] = percentWithin2;
				levelResults["PMPercentAbove"] = percentAbove2;
				levelResults["EitherPercentBelow"] = percentBelows;
				levelResults["BothPercentWithin"] = percentWithins;
				levelResults["EitherPercentAbove"] = percentAboves;
				levelResults["FloorAreaIncluded"] = floorAreaIncluded;
				levelResults["FloorAreaTotal"] = floorAreaTotal;
				levelResults["AMAverage"] = average;
				levelResults["PMAverage"] = average2;
				runJobsInfo.LevelResults[level.Id.Value] = levelResults;
			}
			return result;
		}
		catch
		{
			result = false;
			return result;
		}
	}

	/// <summary>
	/// Area-weights each floor's stored percentages by its floor area. Floors without results still
	/// add their area to the divisor. Example: a 200-area floor at 50% within and a 100-area floor
	/// without results give 10000 / 300 ≈ 33.3%. Included area is set equal to total area. Returns
	/// false and leaves everything zero when the total area is 0.01 or less.
	/// </summary>
	private bool GetLevelThresholdResultsByFloor(AnalysisRunInfoLive runJobsInfo, IList<Floor> floors, out double percentBelow1, out double percentWithin1, out double percentAbove1, out double percentBelow2, out double percentWithin2, out double percentAbove2, out double percentBelows, out double percentWithins, out double percentAboves, out double average1, out double average2, out double daylightingArea, out double totalFloorArea)
	{
		bool result = false;
		percentBelow1 = 0.0;
		percentWithin1 = 0.0;
		percentAbove1 = 0.0;
		percentBelow2 = 0.0;
		percentWithin2 = 0.0;
		percentAbove2 = 0.0;
		percentBelows = 0.0;
		percentWithins = 0.0;
		percentAboves = 0.0;
		average1 = 0.0;
		average2 = 0.0;
		daylightingArea = 0.0;
		totalFloorArea = 0.0;
		double weightedBelow1 = 0.0;
		double weightedWithin1 = 0.0;
		double weightedAbove1 = 0.0;
		double weightedBelow2 = 0.0;
		double weightedWithin2 = 0.0;
		double weightedAbove2 = 0.0;
		double weightedBelows = 0.0;
		double weightedWithins = 0.0;
		double weightedAboves = 0.0;
		double weightedAverage1 = 0.0;
		double weightedAverage2 = 0.0;
		foreach (Floor floor in floors)
		{
			double floorArea = SharedParamUtil.GetFloorArea(floor);
			totalFloorArea += floorArea;
			Dictionary<string, double> floorResults = null;
			// A floor missing from FloorResults adds only its area, which pulls the averages
			// toward zero.
			if (runJobsInfo.FloorResults.TryGetValue(floor.Id.Value, out floorResults))
			{
				weightedBelow1 += TryGetDictDouble(floorResults, "AMPercentBelow") * floorArea;
				weightedWithin1 += TryGetDictDouble(floorResults, "AMPercentWithin") * floorArea;
				weightedAbove1 += TryGetDictDouble(floorResults, "AMPercentAbove") * floorArea;
				weightedBelow2 += TryGetDictDouble(floorResults, "PMPercentBelow") * floorArea;
				weightedWithin2 += TryGetDictDouble(floorResults, "PMPercentWithin") * floorArea;
				weightedAbove2 += TryGetDictDouble(floorResults, "PMPercentAbove") * floorArea;
				weightedBelows += TryGetDictDouble(floorResults, "EitherPercentBelow") * floorArea;
				weightedWithins += TryGetDictDouble(floorResults, "BothPercentWithin") * floorArea;
				weightedAboves += TryGetDictDouble(floorResults, "EitherPercentAbove") * floorArea;
				weightedAverage1 += TryGetDictDouble(floorResults, "AMAverage") * floorArea;
				weightedAverage2 += TryGetDictDouble(floorResults, "PMAverage") * floorArea;
			}
		}
		if (totalFloorArea > 0.01)
		{
			percentAbove1 = weightedAbove1 / totalFloorArea;
			percentBelow1 = weightedBelow1 / totalFloorArea;
			percentWithin1 = weightedWithin1 / totalFloorArea;
			percentAbove2 = weightedAbove2 / totalFloorArea;
			percentBelow2 = weightedBelow2 / totalFloorArea;
			percentWithin2 = weightedWithin2 / totalFloorArea;
			percentAboves = weightedAboves / totalFloorArea;
			percentBelows = weightedBelows / totalFloorArea;
			percentWithins = weightedWithins / totalFloorArea;
			average1 = weightedAverage1 / totalFloorArea;
			average2 = weightedAverage2 / totalFloorArea;
			daylightingArea = totalFloorArea;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Area-weights each room's stored percentages by room area, dividing by the area of rooms that
	/// have results only. Example: rooms of 100 at 80% within and 50 at 20%, plus a 30-area room
	/// without results, give (8000 + 1000) / 150 = 60%. Included area is 150 and total area is 180.
	/// Returns true even when no room counted.
	/// </summary>
	private bool GetLevelThresholdResultsByRoom(AnalysisRunInfoLive runJobsInfo, IList<Room> rooms, out double percentBelow1, out double percentWithin1, out double percentAbove1, out double percentBelow2, out double percentWithin2, out double percentAbove2, out double percentBelows, out double percentWithins, out double percentAboves, out double average1, out double average2, out double daylightingArea, out double totalFloorArea)
	{
		bool result = true;
		percentBelow1 = 0.0;
		percentWithin1 = 0.0;
		percentAbove1 = 0.0;
		percentBelow2 = 0.0;
		percentWithin2 = 0.0;
		percentAbove2 = 0.0;
		percentBelows = 0.0;
		percentWithins = 0.0;
		percentAboves = 0.0;
		average1 = 0.0;
		average2 = 0.0;
		daylightingArea = 0.0;
		totalFloorArea = 0.0;
		double weightedBelow1 = 0.0;
		double weightedWithin1 = 0.0;
		double weightedAbove1 = 0.0;
		double weightedBelow2 = 0.0;
		double weightedWithin2 = 0.0;
		double weightedAbove2 = 0.0;
		double weightedBelows = 0.0;
		double weightedWithins = 0.0;
		double weightedAboves = 0.0;
		double weightedAverage1 = 0.0;
		double weightedAverage2 = 0.0;
		foreach (Room room in rooms)
		{
			double area = room.Area;
			totalFloorArea += area;
			Dictionary<string, double> roomResults = null;
			if (runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out roomResults))
			{
				// A room needs both a RoomResults entry and mapped points to count toward the
				// averages and the included area.
				if (runJobsInfo.ResultsDataMgr.DoesRoomHaveResults(room.Id))
				{
					daylightingArea += area;
					weightedBelow1 += TryGetDictDouble(roomResults, "AMPercentBelow") * area;
					weightedWithin1 += TryGetDictDouble(roomResults, "AMPercentWithin") * area;
					weightedAbove1 += TryGetDictDouble(roomResults, "AMPercentAbove") * area;
					weightedBelow2 += TryGetDictDouble(roomResults, "PMPercentBelow") * area;
					weightedWithin2 += TryGetDictDouble(roomResults, "PMPercentWithin") * area;
					weightedAbove2 += TryGetDictDouble(roomResults, "PMPercentAbove") * area;
					weightedBelows += TryGetDictDouble(roomResults, "EitherPercentBelow") * area;
					weightedWithins += TryGetDictDouble(roomResults, "BothPercentWithin") * area;
					weightedAboves += TryGetDictDouble(roomResults, "EitherPercentAbove") * area;
					weightedAverage1 += TryGetDictDouble(roomResults, "AMAverage") * area;
					weightedAverage2 += TryGetDictDouble(roomResults, "PMAverage") * area;
				}
			}
		}
		// With 0.01 or less of included area, all percentages and averages stay zero.
		if (daylightingArea > 0.01)
		{
			percentAbove1 = weightedAbove1 / daylightingArea;
			percentBelow1 = weightedBelow1 / daylightingArea;
			percentWithin1 = weightedWithin1 / daylightingArea;
			percentAbove2 = weightedAbove2 / daylightingArea;
			percentBelow2 = weightedBelow2 / daylightingArea;
			percentWithin2 = weightedWithin2 / daylightingArea;
			percentAboves = weightedAboves / daylightingArea;
			percentBelows = weightedBelows / daylightingArea;
			percentWithins = weightedWithins / daylightingArea;
			average1 = weightedAverage1 / daylightingArea;
			average2 = weightedAverage2 / daylightingArea;
		}
		return result;
	}

	/// <summary>
	/// A missing key reads as 0.0. The area is still counted by the callers, so absent metrics pull
	/// weighted averages toward zero.
	/// </summary>
	public static double TryGetDictDouble(Dictionary<string, double> dict, string key)
	{
		double value = 0.0;
		if (!dict.TryGetValue(key, out value))
		{
			return 0.0;
		}
		return value;
	}

	/// <summary>
	/// Weights each level's percentages by its included floor area over levels that have points,
	/// then divides by the total included area. Keys are written only when some area is included,
	/// so after the caller's Clear the dictionary stays empty otherwise.
	/// </summary>
	public void CalcLeedWholeBuildingResults(AnalysisRunInfoLive runJobsInfo)
	{
		double weightedBelow1 = 0.0;
		double weightedWithin1 = 0.0;
		double weightedAbove1 = 0.0;
		double weightedBelow2 = 0.0;
		double weightedWithin2 = 0.0;
		double weightedAbove2 = 0.0;
		double weightedBelows = 0.0;
		double weightedWithins = 0.0;
		double weightedAboves = 0.0;
		double weightedAverage1 = 0.0;
		double weightedAverage2 = 0.0;
		double includedArea = 0.0;
		ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults();
		foreach (ElementId levelId in levelIdsWithResults)
		{
			if (!(_revitDocument.GetElement(levelId) is Level level))
			{
				continue;
			}
			if (runJobsInfo.LevelResults.TryGetValue(level.Id.Value, out var levelResults) && levelResults.TryGetValue("FloorAreaIncluded", out var levelIncludedArea) && levelIncludedArea > 0.0)
			{
				weightedBelow1 += TryGetDictDouble(levelResults, "AMPercentBelow") * levelIncludedArea;
				weightedWithin1 += TryGetDictDouble(levelResults, "AMPercentWithin") * levelIncludedArea;
				weightedAbove1 += TryGetDictDouble(levelResults, "AMPercentAbove") * levelIncludedArea;
				weightedBelow2 += TryGetDictDouble(levelResults, "PMPercentBelow") * levelIncludedArea;
				weightedWithin2 += TryGetDictDouble(levelResults, "PMPercentWithin") * levelIncludedArea;
				weightedAbove2 += TryGetDictDouble(levelResults, "PMPercentAbove") * levelIncludedArea;
				weightedBelows += TryGetDictDouble(levelResults, "EitherPercentBelow") * levelIncludedArea;
				weightedWithins += TryGetDictDouble(levelResults, "BothPercentWithin") * levelIncludedArea;
				weightedAboves += TryGetDictDouble(levelResults, "EitherPercentAbove") * levelIncludedArea;
				weightedAverage1 += TryGetDictDouble(levelResults, "AMAverage") * levelIncludedArea;
				weightedAverage2 += TryGetDictDouble(levelResults, "PMAverage") * levelIncludedArea;
				// The check uses running totals, not this level's values alone. Once any level has
				// added a nonzero AM below, within or above value, every later level's area joins
				// the divisor.
				if (Math.Abs(weightedBelow1) > 0.0 || Math.Abs(weightedWithin1) > 0.0 || Math.Abs(weightedAbove1) > 0.0)
				{
					includedArea += levelIncludedArea;
				}
			}
		}
		if (includedArea > 0.0)
		{
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTime1] = weightedBelow1 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTime1] = weightedWithin1 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTime1] = weightedAbove1 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTime2] = weightedBelow2 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTime2] = weightedWithin2 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTime2] = weightedAbove2 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTimes] = weightedBelows / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTimes] = weightedWithins / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTimes] = weightedAboves / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumAverageTime1] = weightedAverage1 / includedArea;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumAverageTime2] = weightedAverage2 / includedArea;
		}
	}

	/// <summary>
	/// Sums room areas over daylighting rooms that have room results, within the view's phase
	/// filter. It then reports area shares as percentages of that total. Example: a 100-area room
	/// with 60% sDA pass and 5% ASE fail, against thresholds of 55, 75 and 10, adds 60 to passing
	/// area, 5 to failing area, 100 to the 2-point area and 60 to passing-both. Alone, it gives
	/// 100% for the 2-point share and 60% for passing both.
	/// </summary>
	public void CalcSdaAseWholeBuildingResults(AnalysisRunInfoLive runJobsInfo)
	{
		int aseAreaPercentThresh = runJobsInfo.ASEArPctThresh;
		int sda2PointThresh = runJobsInfo.SDA2PtThresh;
		int sda3PointThresh = runJobsInfo.SDA3PtThresh;
		double passingBothArea = 0.0;
		double sdaPassingArea = 0.0;
		double aseFailingArea = 0.0;
		double totalArea = 0.0;
		double sda2PointRoomArea = 0.0;
		double sda3PointRoomArea = 0.0;
		double aseFailingRoomArea = 0.0;
		double sdaPassingAreaFailingAse = 0.0;
		IEnumerable<RoomsWithElevation> roomsIncludedInDaylighting = GetRoomsIncludedInDaylighting(_viewSpd);
		foreach (RoomsWithElevation elevationRoom in roomsIncludedInDaylighting)
		{
			Room room = elevationRoom.room;
			if (!runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out var roomResults))
			{
				continue;
			}
			totalArea += room.Area;
			double sdaPassPercent = TryGetDictDouble(roomResults, "RoomPercentValSDAPass");
			double aseFailPercent = TryGetDictDouble(roomResults, "RoomPercentValASEFail");
			sdaPassingArea += sdaPassPercent / 100.0 * room.Area;
			aseFailingArea += aseFailPercent / 100.0 * room.Area;
			// The 3-point area is nested inside the 2-point test, so a room counts there only if
			// it also meets the 2-point threshold.
			if (sdaPassPercent >= sda2PointThresh)
			{
				sda2PointRoomArea += room.Area;
				if (sdaPassPercent >= sda3PointThresh)
				{
					sda3PointRoomArea += room.Area;
				}
			}
			// An ASE failure at or below the area threshold counts the room's sDA-passing area as
			// passing both. A room above the threshold has its passing area counted as failing
			// ASE, and its whole area counted as a room failing ASE.
			if (aseFailPercent <= aseAreaPercentThresh)
			{
				passingBothArea += sdaPassPercent / 100.0 * room.Area;
				continue;
			}
			sdaPassingAreaFailingAse += sdaPassPercent / 100.0 * room.Area;
			aseFailingRoomArea += room.Area;
		}
		// With no included area, no keys are written and only a log line records this.
		if (totalArea > 0.0)
		{
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsSDA2] = sda2PointRoomArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsSDA3] = sda3PointRoomArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsFailingASE] = aseFailingRoomArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaPassingBoth] = passingBothArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaPassingSDA] = sdaPassingArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaFailingASE] = aseFailingArea / totalArea * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda] = sdaPassingAreaFailingAse / totalArea * 100.0;
		}
		else
		{
			RDALogger.LogMessage(RDALogger.MainLog, "No Room area Included in " + MethodInfo.GetCurrentMethod().Name, 0);
		}
	}

	/// <summary>
	/// Works on room counts, not areas: it reports the percentage of daylighting rooms with results
	/// that meet the minimum hours, and the percentage at zero hours. Example: 5 included rooms,
	/// one without results and 3 passing give 3 / 4 = 75%.
	/// </summary>
	public void CalcSolarAccessWholeBuildingResults(AnalysisRunInfoLive runJobsInfo)
	{
		int passingRoomCount = 0;
		int zeroHourRoomCount = 0;
		IEnumerable<RoomsWithElevation> roomsIncludedInDaylighting = GetRoomsIncludedInDaylighting(_viewSpd);
		int roomsWithResultsCount = roomsIncludedInDaylighting.Count();
		foreach (RoomsWithElevation elevationRoom in roomsIncludedInDaylighting)
		{
			Room room = elevationRoom.room;
			if (runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out var roomResults))
			{
				int roomHours = Convert.ToInt32(TryGetDictDouble(roomResults, "RoomHoursValAboveSolarAccess"));
				if (roomHours >= runJobsInfo.SolarAccessMinimumNmHours)
				{
					passingRoomCount++;
				}
				if (roomHours == 0)
				{
					zeroHourRoomCount++;
				}
			}
			else
			{
				// Rooms without results leave the denominator, so they count neither as passing
				// nor as failing.
				roomsWithResultsCount--;
			}
		}
		if (roomsWithResultsCount > 0)
		{
			runJobsInfo.WholeBuildingResults[AnalysisInfo.SolarAccessPercentPassing] = (double)passingRoomCount / (double)roomsWithResultsCount * 100.0;
			runJobsInfo.WholeBuildingResults[AnalysisInfo.SolarAccessPercentAtZero] = (double)zeroHourRoomCount / (double)roomsWithResultsCount * 100.0;
		}
	}

	/// <summary>
	/// Builds one reference object per floor id, with category, name, level and the outline loops
	/// of each top face. Every id must resolve to a Floor on a valid Level.
	/// </summary>
	public List<RefObject> GetFloorDataForXML(IList<ElementId> floorIds)
	{
		List<RefObject> refObjects = new List<RefObject>();
		foreach (ElementId floorId in floorIds)
		{
			RefObject refObject = new RefObject();
			refObject.ObjectId = floorId.ToString();
			Floor floor = _revitDocument.GetElement(floorId) as Floor;
			refObject.ObjectType = floor.Category.ToString();
			refObject.ObjectName = floor.Name;
			refObject.LevelId = floor.LevelId.ToString();
			Level level = _revitDocument.GetElement(floor.LevelId) as Level;
			refObject.LevelName = level.Name;
			List<RefSurface> refSurfaces = new List<RefSurface>();
			IList<Reference> topFaces = HostObjectUtils.GetTopFaces(floor);
			foreach (Reference faceReference in topFaces)
			{
				if (_revitDocument.GetElement(faceReference).GetGeometryObjectFromReference(faceReference) is Face face)
				{
					List<PolyLoop> polyLoops = new List<PolyLoop>();
					EdgeArrayArray edgeLoops = face.EdgeLoops;
					foreach (EdgeArray edgeLoop in edgeLoops)
					{
						List<CartesianPoint> loopPoints = new List<CartesianPoint>();
						// Takes the start point of each edge, following the face's orientation,
						// and adds the last edge's end point. A loop of n edges therefore gives n
						// + 1 points, the last normally matching the first.
						for (int i = 0; i < edgeLoop.Size; i++)
						{
							Edge edge = edgeLoop[i];
							Curve curve = edge.AsCurveFollowingFace(face);
							CartesianPoint point = new CartesianPoint(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, curve.GetEndPoint(0).Z);
							loopPoints.Add(point);
							if (i == edgeLoop.Size - 1)
							{
								point = new CartesianPoint(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, curve.GetEndPoint(1).Z);
								loopPoints.Add(point);
							}
						}
						polyLoops.Add(new PolyLoop(loopPoints));
					}
					refSurfaces.Add(new RefSurface(polyLoops));
				}
			}
			refObject.RefSurfaces = refSurfaces;
			refObjects.Add(refObject);
		}
		return refObjects;
	}

	/// <summary>
	/// Runs only when the run holds exactly one AnalysisResult. It copies the thresholds that apply
	/// to the analysis type, then sets a display result type. The LEED-style types get fixed 75 and
	/// 90 percent thresholds.
	/// </summary>
	public void SaveResultSettingsForXML(AnalysisRunInfoLive runJobsInfo)
	{
		if (runJobsInfo.AnalysisRunData != null && runJobsInfo.AnalysisRunData.AnalysisResults.Count == 1)
		{
			AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];
			switch (runJobsInfo.AnalysisType)
			{
			case AnalysisType.DaylightFactor:
				analysisResult.MinIllumThreshold = runJobsInfo.MinThreshold;
				analysisResult.MaxIllumThreshold = runJobsInfo.MaxThreshold;
				analysisResult.Percent1ptThreshold = 75;
				analysisResult.Percent2ptThreshold = 90;
				break;
			case AnalysisType.Custom:
			case AnalysisType.LEED2009:
			case AnalysisType.LEEDv40:
				analysisResult.MinIllumThreshold = runJobsInfo.MinThreshold;
				analysisResult.MaxIllumThreshold = runJobsInfo.MaxThreshold;
				analysisResult.Percent1ptThreshold = 75;
				analysisResult.Percent2ptThreshold = 90;
				break;
			case AnalysisType.SolarAccess:
				analysisResult.MinSolarAccessHours = runJobsInfo.SolarAccessMinimumNmHours;
				analysisResult.DirectSolarIllumThreshold = runJobsInfo.SolarAccessIllumThreshold;
				break;
			case AnalysisType.sDA:
			case AnalysisType.sDAinsight:
				analysisResult.SdaIllumThreshold = runJobsInfo.SDAIllumThresh;
				analysisResult.AseIllumThreshold = runJobsInfo.ASEIllumThresh;
				analysisResult.SdaHrsThreshold = runJobsInfo.SDAPctHrThresh;
				analysisResult.AseHrsThreshold = runJobsInfo.ASENumHrThresh;
				analysisResult.Percent2ptThreshold = runJobsInfo.SDA2PtThresh;
				analysisResult.Percent3ptThreshold = runJobsInfo.SDA3PtThresh;
				analysisResult.PercentAseFailThreshold = runJobsInfo.ASEArPctThresh;
				break;
			}
			// Daylight Factor keeps the result type already set. Types not listed return without
			// setting one.
			switch (runJobsInfo.AnalysisType)
			{
			case AnalysisType.DaylightFactor:
				break;
			default:
				return;
			case AnalysisType.Custom:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplayCustom;
				break;
			case AnalysisType.LEED2009:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplayLEED2009;
				break;
			case AnalysisType.LEEDv40:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplayLEEDv40o2;
				break;
			case AnalysisType.SolarAccess:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplaySolarAccess;
				break;
			case AnalysisType.sDA:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplayLEEDv40o1;
				break;
			case AnalysisType.sDAinsight:
				analysisResult.ResultType = ThresholdResultsResources.AnalysisTypeForDisplaySDAforInsight;
				break;
			}
		}
	}

	/// <summary>
	/// Appends a BuildingLevel for each level in levelResultsMap, with all its points and any level
	/// results, then appends every whole-building result. This must run before the room and floor
	/// XML methods, which walk these BuildingLevels. Needs exactly one AnalysisResult.
	/// </summary>
	public void SaveLevelPointResultsForXML(AnalysisRunInfoLive runJobsInfo)
	{
		if (runJobsInfo.AnalysisRunData == null || runJobsInfo.AnalysisRunData.AnalysisResults.Count != 1)
		{
			return;
		}
		AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];
		List<BuildingLevel> buildingLevels = analysisResult.BuildingLevels;
		foreach (KeyValuePair<ElementId, IList<ResultPointBase>> levelEntry in levelResultsMap)
		{
			if (_revitDocument.GetElement(levelEntry.Key) is Level level)
			{
				BuildingLevel buildingLevel = new BuildingLevel();
				buildingLevel.Id = level.Id.ToString();
				buildingLevel.Name = level.Name;
				buildingLevel.Elevation = level.Elevation;
				IList<ResultPointBase> levelPoints = levelEntry.Value;
				for (int i = 0; i < levelPoints.Count; i++)
				{
					ResultPointBase levelPoint = levelPoints[i];
					PointResult pointResult = GetPointResult(runJobsInfo.AnalysisType, levelPoint);
					buildingLevel.PointResults.Add(pointResult);
				}
				if (runJobsInfo.LevelResults.TryGetValue(level.Id.Value, out var levelResults))
				{
					foreach (KeyValuePair<string, double> levelResult in levelResults)
					{
						Result result = new Result(levelResult.Key, levelResult.Value);
						buildingLevel.LevelResults.Add(result);
					}
				}
				buildingLevels.Add(buildingLevel);
			}
		}
		// Whole-building results go on the AnalysisResult itself, not on a level.
		foreach (KeyValuePair<string, double> wholeBuildingResult in runJobsInfo.WholeBuildingResults)
		{
			Result buildingResult = new Result(wholeBuildingResult.Key, wholeBuildingResult.Value);
			analysisResult.BuildingResults.Add(buildingResult);
		}
	}

	/// <summary>
	/// Adds every placed valid room on each exported level, with its daylighting flag, automated
	/// shades and area. Excluded rooms are included too. Points and result values are added only
	/// where they exist.
	/// </summary>
	public void SaveLevelRoomResultsForXML(AnalysisRunInfoLive runJobsInfo)
	{
		if (runJobsInfo.AnalysisRunData == null || runJobsInfo.AnalysisRunData.AnalysisResults.Count != 1)
		{
			return;
		}
		AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];
		List<BuildingLevel> buildingLevels = analysisResult.BuildingLevels;
		foreach (BuildingLevel buildingLevel in buildingLevels)
		{
			// Level ids were written with ElementId.ToString in the point export. Entries that do
			// not parse back are skipped.
			if (!ElementId.TryParse(buildingLevel.Id, out var levelId))
			{
				continue;
			}
			ICollection<ElementId> placedRoomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
			foreach (ElementId roomId in placedRoomIdsAtLevel)
			{
				if (_revitDocument.GetElement(roomId) is Room room)
				{
					RoomObject roomObject = new RoomObject();
					roomObject.Id = room.Id.ToString();
					roomObject.Name = room.Name;
					roomObject.IncludeInDaylighting = SharedParamUtil.IsRoomIncludedInDaylighting(room);
					roomObject.AutomatedShades = SharedParamUtil.GetAutomatedShades(room);
					roomObject.RoomArea = room.Area;
					IList<ResultPointBase> roomResultPoints = runJobsInfo.ResultsDataMgr.GetRoomResultPoints(roomId);
					if (roomResultPoints != null && roomResultPoints.Count > 0)
					{
						for (int i = 0; i < roomResultPoints.Count; i++)
						{
							ResultPointBase baseRoomPt = roomResultPoints[i];
							PointResult pointResult = GetPointResult(runJobsInfo.AnalysisType, baseRoomPt);
							roomObject.PointResults.Add(pointResult);
						}
					}
					if (runJobsInfo.RoomResults.TryGetValue(roomId.Value, out var roomResults))
					{
						foreach (KeyValuePair<string, double> roomResult in roomResults)
						{
							Result result = new Result(roomResult.Key, roomResult.Value);
							roomObject.Results.Add(result);
						}
					}
					buildingLevel.Rooms.Add(roomObject);
				}
			}
		}
	}

	/// <summary>
	/// Adds, for each exported level, the floors visible in the view, with their mapped points and
	/// any floor results.
	/// </summary>
	public void SaveLevelFloorResultsForXML(AnalysisRunInfoLive runJobsInfo)
	{
		if (runJobsInfo.AnalysisRunData == null || runJobsInfo.AnalysisRunData.AnalysisResults.Count != 1)
		{
			return;
		}
		AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];
		List<BuildingLevel> buildingLevels = analysisResult.BuildingLevels;
		foreach (BuildingLevel buildingLevel in buildingLevels)
		{
			if (!ElementId.TryParse(buildingLevel.Id, out var levelId))
			{
				continue;
			}
			ICollection<Floor> floorsAtLevel = GetFloorsAtLevel(levelId, _viewSpd);
			foreach (Floor floor in floorsAtLevel)
			{
				if (floor != null)
				{
					LevelRefObject levelRefObject = new LevelRefObject();
					levelRefObject.Id = floor.Id.ToString();
					IList<ResultPointBase> floorResultPoints = runJobsInfo.ResultsDataMgr.GetFloorResultPoints(floor.Id);
					if (floorResultPoints != null && floorResultPoints.Count > 0)
					{
						for (int i = 0; i < floorResultPoints.Count; i++)
						{
							ResultPointBase floorPoint = floorResultPoints[i];
							PointResult pointResult = GetPointResult(runJobsInfo.AnalysisType, floorPoint);
							levelRefObject.PointResults.Add(pointResult);
						}
					}
					if (runJobsInfo.FloorResults.TryGetValue(floor.Id.Value, out var floorResults))
					{
						foreach (KeyValuePair<string, double> floorResult in floorResults)
						{
							Result result = new Result(floorResult.Key, floorResult.Value);
							levelRefObject.Results.Add(result);
						}
					}
					buildingLevel.LevelRefObjects.Add(levelRefObject);
				}
			}
		}
	}

	/// <summary>
	/// Creates a point at the result location and adds values according to the analysis type. A
	/// point of an unexpected class gets no values.
	/// </summary>
	private static PointResult GetPointResult(AnalysisType analysisType, ResultPointBase resultPoint)
	{
		PointResult pointResult = new PointResult(resultPoint.Location.X, resultPoint.Location.Y, resultPoint.Location.Z);
		switch (analysisType)
		{
		case AnalysisType.Custom:
		case AnalysisType.LEED2009:
		case AnalysisType.LEEDv40:
			if (resultPoint is DaylightingResultPoint daylightingResultPoint)
			{
				Result illuminance1Result = new Result
				{
					Name = ThresholdResultsResources.Illuminance1,
					Description = ThresholdResultsResources.Illuminance1Desc,
					Unit = ThresholdResultsResources.LUX,
					Value = daylightingResultPoint.Illuminance1
				};
				pointResult.Values.Add(illuminance1Result);
				Result illuminance2Result = new Result
				{
					Name = ThresholdResultsResources.Illuminance2,
					Description = ThresholdResultsResources.Illuminance2Desc,
					Unit = ThresholdResultsResources.LUX,
					Value = daylightingResultPoint.Illuminance2
				};
				pointResult.Values.Add(illuminance2Result);
			}
			break;
		// Daylight Factor reuses the daylighting point's two illuminance values as percentages.
		default:
			if (analysisType == AnalysisType.DaylightFactor)
			{
				if (resultPoint is DaylightingResultPoint daylightFactorPoint)
				{
					Result daylightFactor1Result = new Result
					{
						Name = ThresholdResultsResources.DaylightFactor1,
						Description = ThresholdResultsResources.DaylightFactor1Desc,
						Unit = ThresholdResultsResources.Percent,
						Value = daylightFactorPoint.Illuminance1
					};
					pointResult.Values.Add(daylightFactor1Result);
					Result daylightFactor2Result = new Result
					{
						Name = ThresholdResultsResources.DaylightFactor2,
						Description = ThresholdResultsResources.DaylightFactor2Desc,
						Unit = ThresholdResultsResources.Percent,
						Value = daylightFactorPoint.Illuminance2
					};
					pointResult.Values.Add(daylightFactor2Result);
				}
			}
			else if (analysisType == AnalysisType.SolarAccess)
			{
				if (resultPoint is AggregateResultPoint aggregateResultPoint)
				{
					Result directSunHoursResult = new Result
					{
						Name = ThresholdResultsResources.DirectSunHours,
						Description = ThresholdResultsResources.DirectSunHoursDesc,
						Unit = ThresholdResultsResources.Hours,
						Value = aggregateResultPoint.HoursAboveThreshold
					};
					pointResult.Values.Add(directSunHoursResult);
				}
			}
			else if (resultPoint is AggregateSDAResultPoint aggregateSDAResultPoint)
			{
				Result sdaHoursResult = new Result
				{
					Name = ThresholdResultsResources.SDAHours,
					Description = ThresholdResultsResources.SDAHoursDesc,
					Unit = ThresholdResultsResources.Hours,
					Value = aggregateSDAResultPoint.HoursAboveSDAThreshold
				};
				Result aseHoursResult = new Result
				{
					Name = ThresholdResultsResources.ASEHours,
					Description = ThresholdResultsResources.ASEHoursDesc,
					Unit = ThresholdResultsResources.Hours,
					Value = aggregateSDAResultPoint.HoursAboveASEThreshold
				};
				pointResult.Values.Add(sdaHoursResult);
				pointResult.Values.Add(aseHoursResult);
			}
			break;
		}
		return pointResult;
	}
}
