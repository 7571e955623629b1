/*
 * Wraps waiting for and releasing a named mutex with logging, turning exceptions into a boolean or
 * a log entry so callers need no try blocks of their own. A caller acquires with WaitMutex and, on
 * true, later releases with ReleasetMutex from the same thread.
 */
using System;
using System.Threading;
using ValneTia.Logging;

namespace ValneTia.Mutexes
{
    public static class MutexHelper
    {
        /// <summary>
        /// Try Waiting for the NamedMutex owned by BELSAVEL to be released
        /// Waiting timeout is required as parameter
        /// </summary>
        /// <param name="mutex"></param>
        /// <param name="timeToWait"></param>
        /// <param name="mutexName"></param>
        /// <returns></returns>
        public static bool WaitMutex(Mutex mutex, int timeToWait, string mutexName)
        {
            // True means this thread now owns the mutex; false means a timeout or another failure.
            bool wasExist;
            try
            {
                ITBsvcLogger.FileLogger.Info(String.Format("Try to acquire Mutex {0} during {1} ms",
                                                           mutexName, timeToWait.ToString()));

                // Waits up to timeToWait milliseconds; Timeout.Infinite (-1) waits without limit.
                wasExist = mutex.WaitOne(timeToWait);
            }
            catch (AbandonedMutexException e)
            {
                ITBsvcLogger.FileLogger.Error(String.Format("{0}.WaitOne() exception: {1}", mutexName,
                                                            ITBservice.GetExceptionFullMessage(e)));            
                // An abandoned mutex is still acquired by this thread, so it counts as success.
                wasExist = true;
            }
            catch (Exception e)
            {
                ITBsvcLogger.FileLogger.Error(String.Format("{0}.WaitOne() exception: {1}", mutexName,
                                                            ITBservice.GetExceptionFullMessage(e)));
                wasExist = false;
            }

            ITBsvcLogger.FileLogger.Info(String.Format("{0}.WaitOne() returned {1}", mutexName, wasExist.ToString()));

            return wasExist;
        }

        /// <summary>
        /// Release the NamedMutex owned by the current process
        /// </summary>
        /// <param name="mutex"></param>
        /// <param name="mutexName"></param>
        public static void ReleasetMutex(Mutex mutex, string mutexName)
        {
            try
            {
                ITBsvcLogger.FileLogger.Info(String.Format("Try to release Mutex {0}", mutexName));
                // Throws if the calling thread does not own the mutex; that error is logged and
                // swallowed.
                mutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                ITBsvcLogger.FileLogger.Error(String.Format("{0}.ReleaseMutex() exception: {1}", mutexName, ITBservice.GetExceptionFullMessage(e)));
            }

            // Logged even when the release above failed, so look for a preceding error entry.
            ITBsvcLogger.FileLogger.Info(String.Format("{0} released.", mutexName));
        }
    }
}
