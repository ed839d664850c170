/*
 * Static helpers for a Revit add-in that open and close transactions, pick the active view, and
 * collect elements or ids from every open document, host and linked alike. They also resolve an
 * element id against linked documents, build geometry options, read base point coordinates and
 * read id-valued parameters. The three static fields are shared handles, but every method here
 * takes its document or application as an argument instead of reading them. StartModify and
 * EndModify work as a pair: EndModify only finishes a transaction that StartModify actually
 * started. WarningSwallower is a failure preprocessor that deletes warnings and requests a
 * rollback when the failures are more severe than warnings.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThresholdResults
{
    public class ModelUtil
    {
        /// <summary>
        /// Shared handles to the Revit document and application objects; no method in this class
        /// reads or assigns them.
        /// </summary>
        public static Document _revitDocument;
        public static UIApplication _revitUIApp;
        public static UIDocument _revitUIDoc;

        /// <summary>
        /// Starts the transaction only when the document is writable and not already modifiable,
        /// that is, not already inside an open transaction. Otherwise it returns the transaction
        /// unstarted, so a call made inside an outer transaction works in that transaction instead
        /// of opening a second one.
        /// </summary>
        public static Transaction StartModify(Document doc, string name = "generic")
        {
            Transaction t = new Transaction(doc, name);
            if (!doc.IsReadOnly && !doc.IsModifiable)
            {
                t.Start();
            }
            return t;
        }
        /// <summary>
        /// Acts only when HasStarted is true, so a transaction that StartModify left unstarted is
        /// skipped and the outer transaction's owner decides whether to commit or roll back.
        /// </summary>
        public static void EndModify(Document doc, Transaction t, bool rollback = false)
        {
            if (t.HasStarted())
            {
                if (rollback)
                {
                    t.RollBack();
                }
                else
                {
                    t.Commit();
                }
            }
        }
        /// <summary>
        /// Returns the document's active view only when it is a 3D or plan view, and null
        /// otherwise. Passing any as true returns the active view whatever its type.
        /// </summary>
        public static View GetActiveView(Document doc, bool any = false)
        {
            View v = null;
            View cur = doc.ActiveView;
            if ((cur is View3D || cur is ViewPlan) || any)
            {
                v = cur;
            }
            return v;
        }

        /// <summary>
        /// Same rule as GetActiveView, but reads the UI document's active graphical view.
        /// </summary>
        public static View GetActiveGraphicalView(UIDocument uidoc, bool any = false)
        {
            View v = null;
            View cur = uidoc.ActiveGraphicalView;
            if ((cur is View3D || cur is ViewPlan) || any)
            {
                v = cur;
            }
            return v;
        }

        /// <summary>
        /// Uses OfClass alone without WhereElementIsNotElementType, so element types of elType are
        /// returned along with instances, unlike GetAllElements(Type).
        /// </summary>
        public static List<Element> GetLocalElements(Document doc, Type elType)
        {
            //collect elements from the local document

            List<Element> els = new List<Element>();

            FilteredElementCollector elcol = new FilteredElementCollector(doc).OfClass(elType);

            els.AddRange(elcol.ToElements());

            return els;

        }


        /// <summary>
        /// Walks every document in app.Documents, which holds the host, its linked documents and
        /// any other open project. The resulting list mixes elements from all of them, and element
        /// types are excluded.
        /// </summary>
        public static List<Element> GetAllElements(UIApplication uiApp, Type elType)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<Element> els = new List<Element>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).OfClass(elType).WhereElementIsNotElementType();

                els.AddRange(docElements.ToElements());

            }

            return els;
        }


        /// <summary>
        /// Same walk over all open documents as the Type overload, but matches by built-in category
        /// and again excludes element types.
        /// </summary>
        public static List<Element> GetAllElements(UIApplication uiApp, BuiltInCategory elCat)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<Element> els = new List<Element>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).OfCategory(elCat).WhereElementIsNotElementType();

                els.AddRange(docElements.ToElements());
            }

            return els;
        }

        /// <summary>
        /// No WhereElementIsNotElementType here, so the supplied filter alone decides whether
        /// element types are included.
        /// </summary>
        public static List<Element> GetAllElements(UIApplication uiApp, ElementFilter elFilt)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<Element> els = new List<Element>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).WherePasses(elFilt);

                els.AddRange(docElements.ToElements());
            }

            return els;
        }


        /// <summary>
        /// Returns bare ids from every open document. The same id value can appear in two
        /// documents, and the list does not record which document each id came from, so duplicates
        /// are possible and an id must be resolved against the right document.
        /// </summary>
        public static List<ElementId> GetAllElementIds(UIApplication uiApp, BuiltInCategory elCat)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<ElementId> els = new List<ElementId>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).OfCategory(elCat).WhereElementIsNotElementType();

                els.AddRange(docElements.ToElementIds());
            }

            return els;
        }

        /// <summary>
        /// Id version of the filter overload; as there, element types pass whenever elFilt lets
        /// them.
        /// </summary>
        public static List<ElementId> GetAllElementIds(UIApplication uiApp, ElementFilter elFilt)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<ElementId> els = new List<ElementId>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).WherePasses(elFilt);

                els.AddRange(docElements.ToElementIds());
            }

            return els;
        }

        /// <summary>
        /// catFilter restricts the categories and removes element types. When elFilt is given it
        /// narrows the result further; when it is null, only the category filter applies.
        /// </summary>
        public static List<ElementId> GetAllElementIds(UIApplication uiApp, ElementMulticategoryFilter catFilter, ElementFilter elFilt = null)
        {
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;

            //collect elements from the main document and all linked documents
            List<ElementId> els = new List<ElementId>();

            foreach (Document doc in app.Documents)
            {
                FilteredElementCollector docElements = new FilteredElementCollector(doc).WherePasses(catFilter).WhereElementIsNotElementType();

                if (elFilt != null)
                {
                    els.AddRange(docElements.WherePasses(elFilt).ToElementIds().ToList());

                }
                else
                {
                    els.AddRange(docElements.ToElementIds());
                }
            }

            return els;
        }


        /// <summary>
        /// Looks in the active document first. If the element is found there, the first pass of the
        /// loop returns it. Otherwise each linked document is searched in turn, and the first one
        /// holding that id wins. For example, an id missing from the host but present in a link is
        /// returned from that link. The result is null if no document has the id.
        /// </summary>
        public static Element GetTheElement(UIApplication uiApp, ElementId elId)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Element theElement = uiDoc.Document.GetElement(elId);

            List<BuiltInCategory> builtInCats = new List<BuiltInCategory> { BuiltInCategory.OST_Levels, BuiltInCategory.OST_ReferenceLines };

            FilteredElementCollector docElements = new FilteredElementCollector(uiDoc.Document).WherePasses(new ElementMulticategoryFilter(builtInCats));


            foreach (Document doc in app.Documents)
            {
                if (theElement == null && doc.IsLinked)
                {
                    theElement = doc.GetElement(elId);

                }
                if (theElement != null)
                {
                    return theElement;
                }

            }
            if (theElement == null)
            {
                theElement = uiDoc.Document.GetElement(elId);
            }


            return theElement;
        }
        /// <summary>
        /// Accepts a hit only when its runtime type equals elType exactly, so subclasses do not
        /// match. Passing typeof(Element) therefore never matches a Wall. The active document is
        /// checked first, then each linked document in order, and null is returned if none matches.
        /// </summary>
        public static Element GetTheElement(UIApplication uiApp, ElementId elId, Type elType)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Element theElement = uiDoc.Document.GetElement(elId);

            if(theElement?.GetType() == elType)
            {
                return theElement;
            }

            List<BuiltInCategory> builtInCats = new List<BuiltInCategory> { BuiltInCategory.OST_Levels, BuiltInCategory.OST_ReferenceLines };

            FilteredElementCollector docElements = new FilteredElementCollector(uiDoc.Document).WherePasses(new ElementMulticategoryFilter(builtInCats));


            foreach (Document doc in app.Documents)
            {
                if (doc.IsLinked)
                {
                    theElement = doc.GetElement(elId);

                    if (theElement?.GetType() == elType)
                    {
                        return theElement;
                    }

                }

            }


            return null;
        }

        /// <summary>
        /// ComputeReferences is set so the returned geometry carries References for use in later
        /// API calls. The detail level is fixed at Fine, and non-visible objects are included only
        /// on request.
        /// </summary>
        public static Options GetGeomOptions(bool includeNonVis = false)
        {
            Options opts = new Options();
            opts.ComputeReferences = true;
            opts.DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine;
            opts.IncludeNonVisibleObjects = includeNonVis;
            return opts;
        }

        /// <summary>
        /// Outputs default to the origin and a zero angle, so a base point that is not found leaves
        /// its pair at those defaults. Coordinates and angles come straight from AsDouble, so they
        /// are in Revit internal units: feet and radians.
        /// </summary>
        public static void GetBasePoints(Autodesk.Revit.DB.Document doc, out XYZ projctPoint, out double projctAngle, out XYZ surveyPoint, out double surveyAngle)
        {
            projctPoint = new XYZ(0, 0, 0);
            surveyPoint = new XYZ(0, 0, 0);
            projctAngle = 0;
            surveyAngle = 0;
            var elCol = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            var elements = elCol.WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory> { BuiltInCategory.OST_ProjectBasePoint, BuiltInCategory.OST_SharedBasePoint })).ToElements();
            double projctWest, projctSouth, Elev;
            double surveyWest, surveyNorth;
            bool surveyFound = false;

            foreach (Autodesk.Revit.DB.Element e in elements)
            {
                Autodesk.Revit.DB.BasePoint basePoint = e as Autodesk.Revit.DB.BasePoint;

                if (basePoint != null)
                {
                    // IsShared marks the survey point; the other base point is the project point.
                    if (basePoint.IsShared)
                    {
                        //get survey point info (shared)
                        surveyWest = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
                        surveyNorth = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
                        Elev = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();
                        surveyAngle = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETONORTH_PARAM).AsDouble();
                        surveyPoint = new XYZ(surveyWest, surveyNorth, Elev);
                        surveyFound = true;

                    }
                    else
                    {
                        //get project point info (local)
                        projctWest = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
                        projctSouth = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
                        Elev = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();
                        projctAngle = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETONORTH_PARAM).AsDouble();
                        projctPoint = new XYZ(projctWest, projctSouth, Elev);
                        // Returns early only when both points have been read. If the survey point
                        // is met after the project point, the loop simply runs to its end with the
                        // same outputs.
                        if (surveyFound)
                        {
                            return;
                        }
                    }
                }
            }

        }



        /// <summary>
        /// Returns InvalidElementId when the element is null or lacks the parameter, so callers can
        /// compare against that value instead of checking for null.
        /// </summary>
        public static ElementId GetParameterAsId(Autodesk.Revit.DB.Element el, BuiltInParameter p)
        {
            ElementId res = ElementId.InvalidElementId;
            if (el != null)
            {
                Parameter param = el.get_Parameter(p);
                if (param != null)
                {
                    res = param.AsElementId();
                }
            }


            return res;
        }
        /// <summary>
        /// Follows an id-valued parameter to the element it refers to, looked up in the element's
        /// own document, and returns that element's name. An empty string means the element, the
        /// parameter or the referenced element was missing.
        /// </summary>
        public static string GetParameterName(Autodesk.Revit.DB.Element el, BuiltInParameter p)
        {
            string name = "";
            if (el != null)
            {
                Parameter param = el.get_Parameter(p);
                if (param != null)
                {
                    ElementId id = param.AsElementId();
                    Autodesk.Revit.DB.Element type = el.Document.GetElement(id);
                    if (type != null)
                    {
                        name = type.Name;
                    }
                }
            }


            return name;
        }
    }

    /// <summary>
    /// Attached through a transaction's failure handling options, it runs when the transaction
    /// commits.
    /// </summary>
    public class WarningSwallower : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
        {
            //get failure messages from accessor
            IList<Autodesk.Revit.DB.FailureMessageAccessor> messages = a.GetFailureMessages();
            //remove each warning
            foreach (FailureMessageAccessor fma in messages)
            {
                Autodesk.Revit.DB.FailureDefinitionId id = fma.GetFailureDefinitionId();

                // GetSeverity reads the accessor's overall severity, not each message's own. When
                // that severity is Warning, every message is deleted. Otherwise the first pass
                // returns ProceedWithRollBack and the transaction is rolled back.
                FailureSeverity fSeverity = a.GetSeverity();
                // handle severity
                if (fSeverity == FailureSeverity.Warning)
                {
                    a.DeleteWarning(fma);
                }
                else
                    return FailureProcessingResult.ProceedWithRollBack;
            }
            // Continue lets the commit go ahead once the warnings are deleted; it is also the
            // result when there are no messages at all.
            return FailureProcessingResult.Continue;
        }
    }
}
