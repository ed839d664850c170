using System.Globalization;

namespace ThresholdResults
{
  /// <summary>
  /// This class provides static helper methods for string
  /// handling and conversion.
  /// </summary>
  public class StringUtil
  {
    public static string GetDecimalString(double value, string format = "F6")
    {
      // en-US forces '.' as the decimal separator whatever the machine locale, so 2.5 gives
      // "2.500000".
      return value.ToString(format, CultureInfo.CreateSpecificCulture("en-US"));
    }
  }
}
