using log4net;

namespace SoftwareUpdater.Logging
{
    /// <summary>
    /// Provides log4net loggers
    /// </summary>
    public static class SupdtLogger
    {
        /// <summary>
        /// Gets the File logger.
        /// Name : "FileLogger"
        /// </summary>
        /// <value>
        /// The File logger.
        /// </value>
        public static ILog FileLogger
        {
            // log4net returns the same named logger on every call, so this property is cheap to
            // call each time.
            get
            {
                return LogManager.GetLogger("FileLogger");
            }
        }
    }
}
