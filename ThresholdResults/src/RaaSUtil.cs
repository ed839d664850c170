using System.Collections.Generic;
using System.Linq;

namespace ThresholdResults
{
  /// <summary>
  /// This class includes static methods for sky model conversion.
  /// </summary>
  public class RaaSUtil
  {
    /// <summary>
    /// A dictionary mapping the sky model names used by the rendering service
    /// to their user-friendly display strings that appear in the UI dropdown menu.
    /// </summary>
    public static readonly Dictionary<string, string> SkyModelMap;

    /// <summary>
    /// Keys must be unique: a duplicate makes Add throw during type initialization, and then every
    /// use of the class fails.
    /// </summary>
    static RaaSUtil()
    {
      SkyModelMap = new Dictionary<string, string>(6);
      SkyModelMap.Add(ResourcesNL.SkyModelPerez, ThresholdResultsResources.SkyModelPerezDisplay);
      SkyModelMap.Add(ResourcesNL.SkyModelCIEIntermediate, ThresholdResultsResources.SkyModelCIEIntermediateDisplay);
      SkyModelMap.Add(ResourcesNL.SkyModelCIEClear, ThresholdResultsResources.SkyModelCIEClearDisplay);
      SkyModelMap.Add(ResourcesNL.SkyModelCIEUniform, ThresholdResultsResources.SkyModelCIEUniformDisplay);
      SkyModelMap.Add(ResourcesNL.SkyModelDaylightFactor, ThresholdResultsResources.SkyModelDaylightFactorDisplay);
    }

    /// <summary>
    /// Method that returns the list of strings corresponding to the different sky models
    /// that appear on the UI dropdow menu
    /// </summary>
    /// <returns> List of string for UI dropdown menu </returns>
    public static List<string> GetSkyModelStringsForDisplay()
    {
      // The set drops repeated display strings, and the list follows the set's order, not sorted
      // order.
      HashSet<string> skyModelDisplayStringsToShow = new HashSet<string>();
      foreach (KeyValuePair<string, string> pair in SkyModelMap)
      {
        skyModelDisplayStringsToShow.Add(pair.Value);
      }
      return skyModelDisplayStringsToShow.ToList();
    }

    /// <summary>
    /// Method that returns the sky model name corresponding to the string
    /// that appears on the UI dropdown menu
    /// </summary>
    /// <param name="skyModelDisplayString">string that appears on the UI dropdown menu</param>
    /// <returns>sky model name corresponding to the string </returns>
    public static string GetSkyModelForRaaS(string skyModelDisplayString)
    {
      // A display string not in the map falls back to the Perez sky model.
      string skyModel = ResourcesNL.SkyModelPerez;

      if (SkyModelMap.ContainsValue(skyModelDisplayString))
      {
        foreach (KeyValuePair<string, string> pair in SkyModelMap)
        {
          // The first key whose value compares as equal is taken.
          if (0 == pair.Value.CompareTo(skyModelDisplayString))
          {
            skyModel = pair.Key;
            break;
          }
        }
      }
      return skyModel;
    }

    public static string GetSkyModelForDisplay(string skyModelRaaSString)
    {
      // A service name not in the map falls back to the Perez display string.
      string skyModel = ThresholdResultsResources.SkyModelPerezDisplay;
      if (SkyModelMap.ContainsKey(skyModelRaaSString))
      {
        skyModel = SkyModelMap[skyModelRaaSString];
      }
      return skyModel;
    }

  }
}
