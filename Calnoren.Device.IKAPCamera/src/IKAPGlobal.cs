/*
 * Manages the process-wide start-up and shutdown of the IKapC library. Initial starts it once
 * under a lock, and a count of connected cameras decides when DisconnectCamera terminates it.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using IKapC.NET;
using System.Threading;

namespace Calnoren.Device.IKAPCamera
{
    public static class IKAPGlobal
    {
        private static bool isInitialed = false;
        private static object initialLock = new object();
        private static int connectedCameras = 0;

        /// <summary>
        /// The flag is checked outside the lock and again inside it, so two threads cannot both
        /// initialize. The method returns 0 when the library is already up. On a failure code the
        /// flag stays false, so the next call tries again.
        /// </summary>
        public static uint Initial()
        {
            uint ret = 0;
            if (!isInitialed)
            {
                lock (initialLock)
                {
                    if (!isInitialed)
                    {
                        ret = IKapCLib.ItkManInitialize();
                        if (ret == 0u)
                        {
                            isInitialed = true;
                        }
                    }
                }
            }
            return ret;
        }

        public static void ConnectionCamera()
        {
            Interlocked.Increment(ref connectedCameras);
        }

        public static void DisconnectCamera()
        {
            if (Interlocked.Decrement(ref connectedCameras) == 0)
            {
                lock (initialLock)
                {
                    // This is checked again under the lock because another thread may have
                    // connected after the decrement. isInitialed prevents terminating the library
                    // twice.
                    if (Volatile.Read(ref connectedCameras) == 0 && isInitialed)
                    {
                        IKapCLib.ItkManTerminate();
                        isInitialed = false;
                    }
                }
            }
        }
    }
}
