// Stand-in for the climate library's JSON helper (ClimateData.JSONHelper): the add-in parses the
// environment JSON that EnvironmentsUtil makes with it (LightAnalysis.6.cs, which imports ClimateData but
// not InsightRaaS). Same JSON as InsightRaaS.JSONHelper.
namespace ClimateData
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
