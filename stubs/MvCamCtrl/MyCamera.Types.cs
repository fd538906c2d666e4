// Stand-in for Hikrobot's MvCamCtrl.NET SDK (MyCamera); it holds only the members this code calls. Structs, enums, constants and delegates.
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET
{
    public partial class MyCamera
    {
        public const int MV_OK = 0;
        public const int MV_E_PARAMETER = unchecked((int)0x80000004);
        // Error codes the stand-in returns; the driver only compares with MV_OK.
        internal const int MV_E_HANDLE = unchecked((int)0x80000000);
        internal const int MV_E_SUPPORT = unchecked((int)0x80000001);
        internal const int MV_E_CALLORDER = unchecked((int)0x80000003);
        internal const int MV_E_ACCESS_DENIED = unchecked((int)0x80000203);
        internal const int MV_E_NETER = unchecked((int)0x80000206);

        public const uint MV_GIGE_DEVICE = 0x00000001;
        public const uint MV_USB_DEVICE = 0x00000004;
        public const uint MV_EXCEPTION_DEV_DISCONNECT = 0x00008001;

        public delegate void cbOutputExdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);

        public delegate void cbExceptiondelegate(uint nMsgType, IntPtr pUser);

        public enum MV_CAM_ACQUISITION_MODE
        {
            MV_ACQ_MODE_CONTINUOUS = 2,
        }

        public enum MV_CAM_TRIGGER_MODE
        {
            MV_TRIGGER_MODE_ON = 1,
        }

        /// <summary>
        /// GigE Vision pixel formats: bits 16-23 hold the bits per pixel.
        /// </summary>
        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Mono8 = 0x01080001,
            PixelType_Gvsp_Mono10 = 0x01100003,
            PixelType_Gvsp_Mono10_Packed = 0x010C0004,
            PixelType_Gvsp_Mono12 = 0x01100005,
            PixelType_Gvsp_Mono12_Packed = 0x010C0006,
            PixelType_Gvsp_BayerGR8 = 0x01080008,
            PixelType_Gvsp_BayerRG8 = 0x01080009,
            PixelType_Gvsp_BayerGB8 = 0x0108000A,
            PixelType_Gvsp_BayerBG8 = 0x0108000B,
            PixelType_Gvsp_BayerGR10 = 0x0110000C,
            PixelType_Gvsp_BayerRG10 = 0x0110000D,
            PixelType_Gvsp_BayerGB10 = 0x0110000E,
            PixelType_Gvsp_BayerBG10 = 0x0110000F,
            PixelType_Gvsp_BayerGR12 = 0x01100010,
            PixelType_Gvsp_BayerRG12 = 0x01100011,
            PixelType_Gvsp_BayerGB12 = 0x01100012,
            PixelType_Gvsp_BayerBG12 = 0x01100013,
            PixelType_Gvsp_RGB8_Packed = 0x02180014,
            PixelType_Gvsp_BGR8_Packed = 0x02180015,
            PixelType_Gvsp_YUV422_Packed = 0x0210001F,
            PixelType_Gvsp_BayerGR10_Packed = 0x010C0026,
            PixelType_Gvsp_BayerRG10_Packed = 0x010C0027,
            PixelType_Gvsp_BayerGB10_Packed = 0x010C0028,
            PixelType_Gvsp_BayerBG10_Packed = 0x010C0029,
            PixelType_Gvsp_BayerGR12_Packed = 0x010C002A,
            PixelType_Gvsp_BayerRG12_Packed = 0x010C002B,
            PixelType_Gvsp_BayerGB12_Packed = 0x010C002C,
            PixelType_Gvsp_BayerBG12_Packed = 0x010C002D,
            PixelType_Gvsp_YUV422_YUYV_Packed = 0x02100032,
            PixelType_Gvsp_YCBCR411_8_CBYYCRYY = 0x020C003C,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_GIGE_DEVICE_INFO
        {
            /// <summary>Current IP, a.b.c.d as (a &lt;&lt; 24) | (b &lt;&lt; 16) | (c &lt;&lt; 8) | d.</summary>
            public uint nCurrentIp;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chSerialNumber;
        }

        /// <summary>
        /// Transport-layer info as raw bytes, read back as MV_GIGE_DEVICE_INFO or MV_USB3_DEVICE_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] stGigEInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] stUsb3VInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            /// <summary>Pointers to MV_CC_DEVICE_INFO; null until enumerated.</summary>
            public IntPtr[] pDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_GENTL_IF_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chInterfaceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chDisplayName;
        }

        public struct MV_GENTL_IF_INFO_LIST
        {
            public uint nInterfaceNum;
            /// <summary>Pointers to MV_GENTL_IF_INFO.</summary>
            public IntPtr[] pIFInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_GENTL_DEV_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chSerialNumber;
        }

        public struct MV_GENTL_DEV_INFO_LIST
        {
            public uint nDeviceNum;
            /// <summary>Pointers to MV_GENTL_DEV_INFO.</summary>
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>
        /// Only the current value is carried here; the SDK's MVCC_INTVALUE also reports nMax, nMin
        /// and nInc, which callers of this stub cannot read.
        /// </summary>
        public struct MVCC_INTVALUE
        {
            public uint nCurValue;
        }

        /// <summary>
        /// Only fCurValue is carried; the SDK's struct also holds fMax and fMin.
        /// </summary>
        public struct MVCC_FLOATVALUE
        {
            public float fCurValue;
        }

        /// <summary>
        /// This frame info holds only size, pixel type and device timestamp; the SDK's struct also
        /// has fields such as nFrameNum and nFrameLen, which this stub neither declares nor fills.
        /// </summary>
        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enPixelType;
            public uint nDevTimeStampHigh;
            public uint nDevTimeStampLow;
        }

        /// <summary>
        /// The SDK's struct also has an nDstLen output that reports the bytes written; this stub
        /// has no such field, and its conversion always writes width x height x 3 bytes.
        /// </summary>
        public struct MV_PIXEL_CONVERT_PARAM
        {
            public ushort nWidth;
            public ushort nHeight;
            public MvGvspPixelType enSrcPixelType;
            public IntPtr pSrcData;
            public uint nSrcDataLen;
            public MvGvspPixelType enDstPixelType;
            public IntPtr pDstBuffer;
            public uint nDstBufferSize;
        }
    }
}
