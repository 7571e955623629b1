/*
 * Exposes the log4net logger named FileLogger, fetched again from LogManager on every read.
 */
using log4net;

namespace SoftwareUpgrade.BusinessObject.Logging
{
    public static class SupgdLogger
    {
        public static ILog FileLogger
        {
            get 
            { 
                return LogManager.GetLogger("FileLogger");
            }
        }
    }
}
