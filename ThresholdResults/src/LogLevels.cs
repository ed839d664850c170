// The message kinds that the schedule utilities
// and the error handler pass as the indent of RDALogger.LogMessage.
namespace ThresholdResults
{
    /// <summary>
    /// Kinds of log messages of the daylighting schedules (cast to int: the indent of the message).
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// The numbers are indents: RDALogger writes four spaces per unit, so Error (2) is indented
        /// eight spaces.
        /// </summary>
        Method = 0,
        Information = 1,
        Error = 2
    }

    /// <summary>
    /// Log levels of the error handler, given as the indent of the message.
    /// </summary>
    public static class RDACommandQuality
    {
        public const int Information = 1;
    }

    /// <summary>
    /// Log levels of the solar access schedule, given as the indent of the message.
    /// </summary>
    public static class eLogLevelType
    {
        /// <summary>
        /// MethodStart logs flush left, and DebugInfo one level in.
        /// </summary>
        public const int MethodStart = 0;
        public const int DebugInfo = 1;
    }
}
