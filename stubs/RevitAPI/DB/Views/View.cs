// Stand-in for Autodesk Revit's API: views (View, View3D, ViewPlan, ViewFamilyType and their enums), the
// document's active view and element hiding. Views are elements of the in-memory model and persist with it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, DraftingView, Legend, Section, Detail }

    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, Elevation, ThreeDimensional, Schedule, Section, Drafting, Legend, Detail }

    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors, RealisticWithEdges }

    public class View : Element
    {
        public View() { CategoryIdValue = (long)BuiltInCategory.OST_Views; }

        [JsonProperty] internal long ViewTemplateIdValue = -1;
        [JsonProperty] internal bool IsTemplateValue;
        [JsonProperty] internal int ScaleValue = 100;
        [JsonProperty] internal ViewDetailLevel DetailLevelValue = ViewDetailLevel.Medium;
        [JsonProperty] internal DisplayStyle DisplayStyleValue = DisplayStyle.Shading;
        [JsonProperty] internal long AnalysisDisplayStyleIdValue = -1;
        [JsonProperty] internal List<long> HiddenElementIds = new List<long>();

        public virtual ViewType ViewType => ViewType.Undefined;
        public bool IsTemplate => IsTemplateValue;

        public ElementId ViewTemplateId
        {
            get => new ElementId(ViewTemplateIdValue);
            set { Document?.NoteModified(this); ViewTemplateIdValue = (value ?? ElementId.InvalidElementId).Value; }
        }

        /// <summary>
        /// Any integer is stored here; Revit rejects a scale outside its allowed range with an
        /// exception, which this stub never throws.
        /// </summary>
        public int Scale { get => ScaleValue; set { Document?.NoteModified(this); ScaleValue = value; } }
        public ViewDetailLevel DetailLevel { get => DetailLevelValue; set { Document?.NoteModified(this); DetailLevelValue = value; } }
        public DisplayStyle DisplayStyle { get => DisplayStyleValue; set { Document?.NoteModified(this); DisplayStyleValue = value; } }

        public ElementId AnalysisDisplayStyleId
        {
            get => new ElementId(AnalysisDisplayStyleIdValue);
            set { Document?.NoteModified(this); AnalysisDisplayStyleIdValue = (value ?? ElementId.InvalidElementId).Value; }
        }

        /// <summary>Worksets are not modelled: every workset is visible.</summary>
        public bool IsWorksetVisible(WorksetId worksetId) => true;

        /// <summary>The stand-in makes no dependent views, so no view has any.</summary>
        public ICollection<ElementId> GetDependentViewIds() => new List<ElementId>();

        public void HideElements(ICollection<ElementId> elementIds)
        {
            Document?.NoteModified(this);
            foreach (ElementId id in elementIds)
                if (!HiddenElementIds.Contains(id.Value)) HiddenElementIds.Add(id.Value);
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            Document?.NoteModified(this);
            foreach (ElementId id in elementIds) HiddenElementIds.Remove(id.Value);
        }

        /// <summary>Gives a new view a name not yet used by another view of the document.</summary>
        internal static string UniqueViewName(Document doc, string baseName)
        {
            var names = new HashSet<string>(doc.AllElements.OfType<View>().Select(v => v.Name));
            if (!names.Contains(baseName)) return baseName;
            for (int i = 1; ; i++)
                if (!names.Contains(baseName + " " + i)) return baseName + " " + i;
        }

        /// <summary>Checks that the id names a ViewFamilyType of the given family.</summary>
        internal static void CheckFamilyType(Document doc, ElementId viewFamilyTypeId, ViewFamily family)
        {
            if (!(doc.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != family)
                throw new ArgumentException("viewFamilyTypeId is not a " + family + " ViewFamilyType.", nameof(viewFamilyTypeId));
        }
    }

    public class View3D : View
    {
        [JsonProperty] internal bool SectionBoxActive;
        [JsonProperty] internal XYZ SectionBoxMin;
        [JsonProperty] internal XYZ SectionBoxMax;

        public override ViewType ViewType => ViewType.ThreeD;

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            CheckFamilyType(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
            var view = new View3D { NameValue = UniqueViewName(document, "3D View") };
            document.AddElement(view);
            return view;
        }

        public bool IsSectionBoxActive { get => SectionBoxActive; set { Document?.NoteModified(this, geometry: true); SectionBoxActive = value; } }

        /// <summary>The section box; a new view's box holds the whole model.</summary>
        public BoundingBoxXYZ GetSectionBox()
        {
            if (SectionBoxMin != null && SectionBoxMax != null) return new BoundingBoxXYZ { Min = SectionBoxMin, Max = SectionBoxMax };
            List<Element> boxed = Document.AllElements.Where(e => e.BoxMin != null && e.BoxMax != null).ToList();
            if (boxed.Count == 0) return new BoundingBoxXYZ();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxed.Min(e => e.BoxMin.X), boxed.Min(e => e.BoxMin.Y), boxed.Min(e => e.BoxMin.Z)),
                Max = new XYZ(boxed.Max(e => e.BoxMax.X), boxed.Max(e => e.BoxMax.Y), boxed.Max(e => e.BoxMax.Z)),
            };
        }

        public void SetSectionBox(BoundingBoxXYZ boundingBox)
        {
            Document?.NoteModified(this, geometry: true);
            // Only Min and Max are kept and the box's Transform is ignored, so a moved or rotated
            // box is stored as if untransformed, unlike in Revit.
            SectionBoxMin = boundingBox.Min;
            SectionBoxMax = boundingBox.Max;
        }
    }

    public class ViewPlan : View
    {
        /// <summary>
        /// Every plan in this stub reports FloorPlan; in Revit a ceiling plan or other plan kind
        /// reports its own view type.
        /// </summary>
        public override ViewType ViewType => ViewType.FloorPlan;

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            // Only a floor plan family type passes, so this stub cannot make ceiling plans, which
            // Revit's ViewPlan.Create can.
            CheckFamilyType(document, viewFamilyTypeId, ViewFamily.FloorPlan);
            if (!(document.GetElement(levelId) is Level level))
                throw new ArgumentException("levelId is not a Level.", nameof(levelId));
            var view = new ViewPlan { NameValue = UniqueViewName(document, level.Name), LevelIdValue = levelId.Value };
            document.AddElement(view);
            return view;
        }

        public Level GenLevel => Document.GetElement(LevelId) as Level;
    }

    public class ViewFamilyType : ElementType
    {
        [JsonProperty] internal ViewFamily ViewFamilyValue;

        public ViewFamily ViewFamily => ViewFamilyValue;
    }

    public partial class Element
    {
        /// <summary>
        /// A null view gives false here, unlike Revit, which throws for a null argument.
        /// </summary>
        public bool IsHidden(View view) => view != null && view.HiddenElementIds.Contains(IdValue);
    }

    public partial class Document
    {
        public View ActiveView => GetElement(new ElementId(ActiveViewIdValue)) as View;
    }
}
