// The add-in's dynamic model updater, registered through
// ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater: when rooms or floors are added, deleted or
// change shape, the results and the schedule of the run whose results are in the model are marked
// outdated in the model's analysis storage; when the section box of the tracked 3D view (the view
// that shows the results) changes, that run's results are marked invalid.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ThresholdResults;

namespace LightThresholds
{
    public class DaylightAnalysisStatusUpdater : IUpdater
    {
        /// <summary>
        /// Must stay fixed: registration and every trigger refer to the updater through the
        /// UpdaterId built from it.
        /// </summary>
        private static readonly Guid updaterGuid = new Guid("3f0c7d52-8a4e-4b8e-9d2a-6c1f5e7b9a13");

        private readonly UpdaterId updaterId;

        // the section box of the tracked view when its trigger was set
        private bool trackedBoxActive;
        private XYZ trackedBoxMin;
        private XYZ trackedBoxMax;

        public DaylightAnalysisStatusUpdater(AddInId addInId)
        {
            updaterId = new UpdaterId(addInId, updaterGuid);
        }

        /// <summary>
        /// The 3D view whose section box is tracked (a view that shows results), or null.
        /// </summary>
        public View TrackedView { get; set; }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            string timeStamp = LARDataAccess.GetRunResultsInMemory(doc);
            // Nothing is marked when no run's results are in the model.
            if (string.IsNullOrEmpty(timeStamp))
            {
                return;
            }

            List<ElementId> changedIds = data.GetAddedElementIds()
                .Concat(data.GetModifiedElementIds())
                .Concat(data.GetDeletedElementIds())
                .ToList();

            bool modelChanged = false;
            bool sectionBoxChanged = false;
            foreach (ElementId id in changedIds)
            {
                // The tracked view's trigger fires on any change, so only a change to its section
                // box counts; other edits to the view are ignored.
                if (TrackedView != null && id == TrackedView.Id)
                {
                    // A deleted view is not read, since its section box can no longer be queried.
                    // The || also skips a second read once a change has been found.
                    sectionBoxChanged = sectionBoxChanged || (!data.GetDeletedElementIds().Contains(id) && UpdateTrackedSectionBox());
                }
                else
                {
                    // Only rooms, floors and the tracked view carry triggers, so any other id here
                    // is a room or a floor.
                    modelChanged = true;
                }
            }

            // A room or floor change already marks the results invalid, so the section box branch
            // runs only when nothing else changed.
            if (modelChanged)
            {
                RDALogger.LogMessage(RDALogger.MainLog, GetUpdaterName() + ": rooms or floors changed", 0);
                LARDataAccess.SetResultsInvalid(doc, true, timeStamp);
                LARDataAccess.SetScheduleOutdated(doc, true, timeStamp);
            }
            else if (sectionBoxChanged)
            {
                RDALogger.LogMessage(RDALogger.MainLog, GetUpdaterName() + ": section box of " + TrackedView.Name + " changed", 0);
                LARDataAccess.SetResultsInvalid(doc, true, timeStamp);
            }
        }

        public UpdaterId GetUpdaterId()
        {
            return updaterId;
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.RoomsSpacesZones;
        }

        public string GetUpdaterName()
        {
            return "Daylighting Analysis Status Updater";
        }

        public string GetAdditionalInformation()
        {
            return "Marks lighting analysis results outdated when rooms, floors or the section box of the results view change.";
        }

        /// <summary>
        /// Adds the triggers for rooms and floors being added, deleted or changing shape.
        /// </summary>
        public void AddRoomTriggers(Document doc)
        {
            // Triggers can only be added for an updater registered in this document. Otherwise the
            // method returns and adds nothing.
            if (!UpdaterRegistry.IsUpdaterRegistered(updaterId, doc))
            {
                return;
            }
            foreach (ElementFilter filter in new ElementFilter[] { new RoomFilter(), new ElementClassFilter(typeof(Floor)) })
            {
                UpdaterRegistry.AddTrigger(updaterId, doc, filter, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(updaterId, doc, filter, Element.GetChangeTypeElementDeletion());
                // The geometry change type catches shape edits; edits that leave the geometry
                // alone do not fire.
                UpdaterRegistry.AddTrigger(updaterId, doc, filter, Element.GetChangeTypeGeometry());
            }
        }

        /// <summary>
        /// Replaces the document's triggers: the section box of TrackedView when trackSectionBox,
        /// and rooms and floors when trackRoomsAndFloors.
        /// </summary>
        public void SetSectTriggers(Document doc, bool trackSectionBox, bool trackRoomsAndFloors)
        {
            if (!UpdaterRegistry.IsUpdaterRegistered(updaterId, doc))
            {
                return;
            }
            // All triggers are cleared first, so repeated calls do not stack duplicate triggers.
            UpdaterRegistry.RemoveDocumentTriggers(updaterId, doc);

            if (trackRoomsAndFloors)
            {
                AddRoomTriggers(doc);
            }

            if (trackSectionBox && TrackedView is View3D)
            {
                // The current box is recorded before the trigger is added, so the first change is
                // compared with this view's state and not with a previously tracked view.
                UpdateTrackedSectionBox();
                UpdaterRegistry.AddTrigger(updaterId, doc, new List<ElementId> { TrackedView.Id }, Element.GetChangeTypeAny());
            }
        }

        /// <summary>
        /// Records the tracked view's section box; true if it differs from the one recorded before.
        /// </summary>
        private bool UpdateTrackedSectionBox()
        {
            View3D view = TrackedView as View3D;
            if (view == null)
            {
                return false;
            }
            bool active = view.IsSectionBoxActive;
            BoundingBoxXYZ box = view.GetSectionBox();
            // The null-conditional reads keep a missing section box as null corners instead of
            // throwing.
            XYZ min = box?.Min;
            XYZ max = box?.Max;

            // Corners within IsAlmostEqualTo's tolerance count as equal. Example: with the same
            // active flag and corners that differ only by rounding noise, the result is false.
            bool changed = active != trackedBoxActive || !SamePoint(min, trackedBoxMin) || !SamePoint(max, trackedBoxMax);
            trackedBoxActive = active;
            trackedBoxMin = min;
            trackedBoxMax = max;
            return changed;
        }

        private static bool SamePoint(XYZ a, XYZ b)
        {
            if (a == null || b == null)
            {
                // Two null corners count as the same; a null corner against a set one counts as a
                // change.
                return a == null && b == null;
            }
            return a.IsAlmostEqualTo(b);
        }
    }
}
