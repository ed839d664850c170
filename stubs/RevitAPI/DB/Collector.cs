// Stand-in for Autodesk Revit's API: FilteredElementCollector and element filters. Filter calls narrow the
// collector in place and return it; the document's elements are read (in id order) when it is enumerated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : IDisposable
    {
        public abstract bool PassesFilter(Element element);
        public void Dispose() { }
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public override bool PassesFilter(Element element) => element != null && type.IsInstanceOfType(element);
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        readonly HashSet<long> categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { this.categories = new HashSet<long>(categories.Select(c => (long)c)); }
        public override bool PassesFilter(Element element) => element != null && categories.Contains(element.CategoryIdValue);
    }

    /// <summary>Elements in the given design option.</summary>
    public class ElementDesignOptionFilter : ElementFilter
    {
        readonly long option;
        public ElementDesignOptionFilter(ElementId designOptionId) { option = designOptionId.Value; }
        public override bool PassesFilter(Element element) => element != null && element.DesignOptionIdValue == option;
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        readonly Document doc;
        readonly List<Func<Element, bool>> tests = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { doc = document ?? throw new ArgumentNullException(nameof(document)); }

        FilteredElementCollector Where(Func<Element, bool> test)
        {
            tests.Add(test);
            return this;
        }

        /// <summary>Elements of the class or of a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryIdValue == (long)category);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        /// <summary>
        /// With no filter applied, this stub yields every element in the document, whereas Revit
        /// throws when a collector without any filter is enumerated.
        /// </summary>
        IEnumerable<Element> Matches() => doc.AllElements.Where(e => tests.All(t => t(e))).ToList();

        public Element FirstElement() => Matches().FirstOrDefault();
        public IList<Element> ToElements() => Matches().ToList();
        public ICollection<ElementId> ToElementIds() => Matches().Select(e => e.Id).ToList();

        public IEnumerator<Element> GetEnumerator() => Matches().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
