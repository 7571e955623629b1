/*
 * Hands out a shared log4net logger named "FileLogger" for the library's logging.
 */
using log4net;

namespace TrackerData.Logging
{
    public static class TdataLogger
    {
        /// <summary>
        /// The logger is looked up by name on every read, not stored in a field.
        /// </summary>
        public static ILog FileLogger => LogManager.GetLogger("FileLogger");
    }
}
