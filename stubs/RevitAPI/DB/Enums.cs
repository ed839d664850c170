// Stand-in for Autodesk Revit's API: the enumerations of the core model (categories, built-in parameters,
// storage types, phase status, transaction status, failures, language). Values are the stand-in's own.
namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories; an element's category id is the enum value.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Rooms = -3000001,
        OST_Floors = -3000002,
        OST_Levels = -3000003,
        OST_Views = -3000004,
        OST_Schedules = -3000005,
        OST_ProjectInformation = -3000006,
        OST_ProjectBasePoint = -3000007,
        OST_SharedBasePoint = -3000008,
        OST_ReferenceLines = -3000009,
        OST_IOSModelGroups = -3000010,
        OST_RvtLinks = -3000011,
    }

    /// <summary>Built-in parameters; a built-in parameter's id is the enum value.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ROOM_NAME = -4000001,
        ROOM_NUMBER = -4000002,
        ROOM_AREA = -4000003,
        ROOM_LEVEL_ID = -4000004,
        ROOM_LEVEL_NAME = -4000005,
        ROOM_PHASE = -4000006,
        LEVEL_NAME = -4000007,
        LEVEL_ELEV = -4000008,
        HOST_AREA_COMPUTED = -4000009,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -4000010,
        VIEW_PHASE = -4000012,
        /// <summary>The view's phase filter.</summary>
        VIEW_PHASE_FILTER = -1012103,
        OPTION_NAME = -4000013,
        OPTION_SET_NAME = -4000014,
        OPTION_SET_POSITION_NUM = -4000015,
        SPECIFIED_DESIGN_OPTION_SET_OPTION_NUMBER = -4000016,
        BASEPOINT_EASTWEST_PARAM = -4000017,
        BASEPOINT_NORTHSOUTH_PARAM = -4000018,
        BASEPOINT_ELEVATION_PARAM = -4000019,
        BASEPOINT_ANGLETONORTH_PARAM = -4000020,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Future, Temporary }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }

    public enum LanguageType { Unknown = -1, English_USA = 0 }
}
