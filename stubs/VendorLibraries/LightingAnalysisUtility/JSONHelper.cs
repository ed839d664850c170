// Working replacement for the vendor's Autodesk.LightingAnalysis.Utility library (JSONHelper): the add-in
// parses the environment JSON that ClimateData.EnvironmentsUtil makes with it (LightAnalysis.Environments.cs).
// Same JSON as InsightRaaS.JSONHelper.
namespace Autodesk.LightingAnalysis.Utility
{
    public static class JSONHelper
    {
        /// <summary>Fills obj from the JSON text and returns it.</summary>
        public static T FromJson<T>(T obj, string json)
        {
            return InsightRaaS.JSONHelper.FromJson(obj, json);
        }
    }
}
