/*
 * Provides static helpers that every camera shares: one-time SDK initialization, device search and
 * a count of connected cameras. When the count drops back to zero, the next call to Initial starts
 * the SDK again. ConnectionCamera and DisconnectCamera are meant to be called in pairs.
 */
using InsCHVSControl;
using OpenCvSharp;

namespace Calnoren.Device.InsCamera
{
    /// <summary>
    /// 此文件可定义一些全局变量与方法
    /// </summary>
    public static class InsGlobal
    {
        /// <summary>
        /// Becomes true only after the SDK initializes successfully. DisconnectCamera clears it
        /// when the last camera leaves.
        /// </summary>
        private static bool isInitialed = false;
        private static object initialLock = new object();
        /// <summary>
        /// Changed only through Interlocked calls, so concurrent connects and disconnects do not
        /// lose counts.
        /// </summary>
        private static int connectedCameras = 0;

        /// <summary>
        /// The outer check skips the lock once the SDK is up. The inner check makes sure only one
        /// of several racing threads calls the SDK's initialize function. A failure leaves the flag
        /// false so the next call tries again, and the SDK's result code is returned to the caller.
        /// </summary>
        public static InsResult Initial()
        {
            InsResult result = InsResult.InsResult_OK;
            if (!isInitialed)
            {
                lock (initialLock)
                {
                    if (!isInitialed)
                    {
                        result = InsCHVSCamera.InsCHVS_Initialize_NET();
                        if (result == InsResult.InsResult_OK)
                        {
                            isInitialed = true;
                        }
                    }
                }              
            }
            return result;
        }

        /// <summary>
        /// Returns the list filled by the SDK search whether or not the search succeeds. Callers
        /// such as InsSerailNumConvert therefore check DeviceCount rather than a result code.
        /// </summary>
        public static InsCHVS_DeviceInfoList GetDeviceInfoList()
        {
            InsCHVS_DeviceInfoList info = new InsCHVS_DeviceInfoList();
            var result = InsCHVSCamera.InsCHVS_FindDevice_NET(out info);
            if (result != InsResult.InsResult_OK)
            {
                //查找设备异常。
                return info;
            }
            //枚举设备成功
            else
            {
                return info;
            }
        }

        public static void ConnectionCamera()
        {
            System.Threading.Interlocked.Increment(ref InsGlobal.connectedCameras);
        }

        /// <summary>
        /// For example, after two connects and two disconnects the count is 0, so the flag is
        /// cleared and the next Initial call runs the SDK's initialize function again.
        /// </summary>
        public static void DisconnectCamera()
        {
            System.Threading.Interlocked.Decrement(ref InsGlobal.connectedCameras);
            if (InsGlobal.connectedCameras == 0)
            {
                isInitialed = false;
            }
        }

    }
}
