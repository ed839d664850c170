using System;
using System.Collections.Generic;

namespace ThresholdResults
{
  /// <summary>
  /// This class includes static methods for analysis type conversion.
  /// </summary>
  public class AnalysisUtil
  {
    /// <summary>
    /// A dictionary mapping analysis types to their corresponding display names.
    /// This dictionary defines the available analysis types and their user-friendly representations.
    ///
    /// The keys are AnalysisType enum values representing different lighting analysis methods:
    /// - Custom: User-defined analysis parameters
    /// - DaylightFactor: Traditional daylight factor calculation
    /// - sDAinsight: Spatial Daylight Autonomy for Insight
    /// - LEED2009: LEED 2009 standard analysis
    /// - sDA: Spatial Daylight Autonomy
    /// - LEEDv40: LEED v4.0 standard analysis
    /// - SolarAccess: Solar Access analysis for sunlight exposure
    ///
    /// The values are user-friendly display strings that appear in the UI dropdown menu.
    /// </summary>
    public static readonly Dictionary<AnalysisType, string> AnalysisTypeDisplayNameMap;

    /// <summary>
    /// Add throws on a repeated key, so each AnalysisType may appear only once here. Any failure in
    /// this constructor makes every member of the class unusable.
    /// </summary>
    static AnalysisUtil()
    {
      AnalysisTypeDisplayNameMap = new Dictionary<AnalysisType, string>();
      AnalysisTypeDisplayNameMap.Add(AnalysisType.Custom, ThresholdResultsResources.AnalysisTypeForDisplayCustom);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.DaylightFactor, ThresholdResultsResources.AnalysisTypeForDisplayDaylightFactor);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.sDAinsight, ThresholdResultsResources.AnalysisTypeForDisplaySDAforInsight);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.LEED2009, ThresholdResultsResources.AnalysisTypeForDisplayLEED2009);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.sDA, ThresholdResultsResources.AnalysisTypeForDisplayLEEDv40o1);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.LEEDv40, ThresholdResultsResources.AnalysisTypeForDisplayLEEDv40o2);
      AnalysisTypeDisplayNameMap.Add(AnalysisType.SolarAccess, ThresholdResultsResources.AnalysisTypeForDisplaySolarAccess);
    }

    /// <summary>
    /// Method that returns the list of strings corresponding to the different analysis types
    /// that appear on the UI dropdow menu
    /// </summary>
    /// <returns> List of string for UI dropdown menu </returns>
    public static List<string> GetAnalysisTypeStringsForDisplay()
    {
      List<string> analysisTypeDisplayStrings = new List<string>();
      // The dropdown order is whatever order this map enumerates in. A new list is built on every
      // call.
      foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
      {
        analysisTypeDisplayStrings.Add(pair.Value);
      }
      return analysisTypeDisplayStrings;
    }

    /// <summary>
    /// Method that returns the list of strings corresponding to the different analysis types
    /// that appear on the UI dropdow for Revit Student Lisence menu
    /// </summary>
    /// <returns> List of string for UI dropdown menu for Revit Student Lisence</returns>
    public static List<string> GetAnalysisTypeStringsForDisplayStudent()
    {
      List<string> analysisTypeDisplayStringsStudent = new List<string>();
      foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
      {
        // Only sDA is left out, so items after it sit one position earlier than in the full list.
        // Map selections back by string, not by index.
        if (pair.Key != AnalysisType.sDA)
        {
          analysisTypeDisplayStringsStudent.Add(pair.Value);
        }
      }
      return analysisTypeDisplayStringsStudent;
    }

    /// <summary>
    /// Method that returns the analysis type corresponding to the string
    /// that appears on the UI dropdown menu
    /// </summary>
    /// <param name="analysisTypeDisplayString">string that appears on the UI dropdown menu</param>
    /// <returns>analysis type corresponding to the string </returns>
    public static AnalysisType GetAnalysisTypeForString(string analysisTypeDisplayString)
    {
      // Null or unrecognised strings fall back to Custom.
      AnalysisType analysisType = AnalysisType.Custom;

      // ContainsValue requires an exact match, while CompareTo below is culture-sensitive. If two
      // types share a display string, the first one enumerated wins.
      if (AnalysisTypeDisplayNameMap.ContainsValue(analysisTypeDisplayString))
      {
        foreach (KeyValuePair<AnalysisType, string> pair in AnalysisTypeDisplayNameMap)
        {
          if (0 == pair.Value.CompareTo(analysisTypeDisplayString))
          {
            analysisType = pair.Key;
            break;
          }
        }
      }
      return analysisType;
    }
  }
}
