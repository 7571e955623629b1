/*
 * Exposes the log4net logger named FileLogger, fetched from LogManager on each property access.
 */
using log4net;

namespace ValneTia.Logging
{
    public static class ITBsvcLogger
    {
        #region Static Attributes
        public static ILog FileLogger
        {
            get { return log4net.LogManager.GetLogger("FileLogger"); }           
        }
        #endregion
    }
}
