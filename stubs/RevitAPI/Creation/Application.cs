// Stand-in for Autodesk Revit's API: the creation helpers of the application (category sets, bindings,
// geometry options).
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding() => new InstanceBinding();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
        public Options NewGeometryOptions() => new Options();
    }
}
