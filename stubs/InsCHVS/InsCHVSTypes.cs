// Stand-in for the INS CHVS camera SDK (InsCHVSControl; the vendor library is not available on this machine): the result codes, enums, structs and callback type; it holds only the members this code calls.
using System.Runtime.InteropServices;

namespace InsCHVSControl
{
    /// <summary>
    /// SDK result codes; InsResult_OK is the same value as INS_OK under a second name.
    /// </summary>
    public enum InsResult
    {
        INS_OK = 0,
        InsResult_OK = INS_OK,
        INS_GENERIC_FAILED = 1,
        INS_TIMEOUT,
        INS_CANCEL,
        INS_ABORTED,
        INS_NO_LISENCE,
        INS_NO_DEVICE,
        INS_STREAM_ERR,
        INS_FRAME_LOST,
        INS_PARAM_IMPROPER,
        INS_PARAM_ERR,
        INS_RUNNING_FORBIDDEN,
        INS_NOT_RUNNING_FORBIDDEN,
        INS_FILE_OPEN_ERR,
        INS_FILE_SAVE_ERR,
        INS_FILE_DEVICE_TYPE_ERR,
        INS_FILE_INVALID,
        INS_ACQ_NO_SOURCE_ACTIVE,
        INS_ACQ_SOURCE_INVALID,
        INS_DEVICE_NOT_FOUND,
        INS_DEVICE_CONNECTED,
        INS_DEVICE_NO_MATCHING,
        INS_DEVICE_CONNECT_ERR,
        INS_DEVICE_ID_ERR,
        INS_SERIAL_TIMEOUT,
        INS_SERIAL_NOT_OPEN,
        INS_DISCONNECTED,
        INS_SERIAL_COMM_ERR,
        INS_SERIAL_VERIFY_ERR,
        INS_SERIAL_SENSOR_ERR,
        INS_IPORT_TIMEOUT,
        INS_IPORT_INVALID_PARAM,
        INS_CALIBRATE_DEFAULT_ERR,
        INS_CALIBRATE_WARNING,
        INS_LIGHT_ERR,
        INS_LIGHT_AUTOADJUST_ERR,
        INS_CALLBACK_ERROR,
        INS_NOT_DEVELOPED,
        INS_MEMORY_ERR,
        INS_SIZE_ERROR,
        INS_SET_INFO_ERROR,
        INS_BOARD_INIT_EER,
        INS_BOARD_FRAME_COUNT_EER,
        INS_INSUFFICIENT_RESOURCES,
        INS_BUFFER_HEIGHT_FORBIDDEN,
        INS_PIXEL_ERROR,
        INS_CHAR_LENGTH_LESS,
        INS_HEIGHT_TOO_SMALL,
        INS_HEIGHT_TOO_BIG,
        INS_LED_TRIGGERMODE_FORBIDDEN,
        INS_STROBING_MULTIPLE,
        INS_ROI_CONFLICT,
        INS_META_CONFLICT,
        INS_FUSION_CONFLICT,
        INS_FLIP_CONFLICT,
        INS_ENOCDER_SETTING_ILLEGAL,
        INS_FPGA_FIRMWARE_NOT_SUPPORTED,
        INS_CAMERALINK_NOT_SUPPORTED,
        INS_COMPUTER_FIRMWARE_NOT_SUPPORTED,
        INS_LED_TDI_ERROR,
        INS_RIGISTER_READ_TIMEOUT,
        INS_RIGISTER_WRITE_TIMEOUT,
        INS_RIGISTER_BLOCK_READ_TIMEOUT,
        INS_RIGISTER_BLOCK_WRITE_TIMEOUT,
        INS_GET_VALUE_ERROR,
    }

    public enum InsCHVS_FuncEnable
    {
        INS_DISABLE = 0,
        INS_ENABLE = 1,
    }

    public enum InsCHVS_AcquisitionTransMode
    {
        INS_NORM_DCB = 0,
    }

    /// <summary>
    /// Event callback: device handle, process info, frame buffer (an InsCHVS_Buffer), user pointer.
    /// </summary>
    public delegate void RunHookFnPtr(IntPtr handle, IntPtr pInfo, IntPtr pBuffer, IntPtr pUser);

    public struct InsCHVS_GigeInfo
    {
        public string SN;
        public string Ip;
    }

    public struct InsCHVS_CamLInfo
    {
        public string SN;
    }

    public struct InsCHVS_SpecialInfo
    {
        public InsCHVS_GigeInfo[] GigeInfo;
        public InsCHVS_CamLInfo[] CamLInfo;
    }

    public struct InsCHVS_DeviceInfo
    {
        /// <summary>INS_GIGE_DEVICE or INS_CAMERALINK_DEVICE.</summary>
        public int TransLayerType;
        public InsCHVS_SpecialInfo SpecialInfo;
    }

    public struct InsCHVS_DeviceInfoList
    {
        public int DeviceCount;
        public InsCHVS_DeviceInfo[] DeviceInfo;
    }

    /// <summary>
    /// Frame information handed to the callbacks (no field of it is read by this code).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InsCHVS_ProcessInfo
    {
    }

    /// <summary>
    /// Frame handed to the FrameReady callback. With isFusion the raw buffer holds the images of two
    /// lights one above the other (2 x height rows); PMSFusionImagesData holds the 8 fusion outputs
    /// (0 albedo, 1 derivative, 2 absolute derivative, 3-5 normal X/Y/Z, 6 normal mix, 7 height map),
    /// IntPtr.Zero where an output is off.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InsCHVS_Buffer
    {
        public uint width;
        public uint height;
        public uint step;
        /// <summary>0: single-channel 8-bit.</summary>
        public byte image_type;
        [MarshalAs(UnmanagedType.U1)]
        public bool isFusion;
        public IntPtr p_data;
        /// <summary>Image of the further light routes (LED modes of three or more routes).</summary>
        public IntPtr p_data2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public IntPtr[] PMSFusionImagesData;
        public uint PMSFusionWidth;
        public uint PMSFusionHeight;
    }

    /// <summary>
    /// Photometric stereo (PMS) fusion parameters.
    /// </summary>
    public struct PMSFusionParam
    {
        public int IfOutAlbedo;
        public int IfOutDerivate;
        public int IfOutDerivateAbs;
        public int IfOutNormalX;
        public int IfOutNormalY;
        public int IfOutNormalZ;
        public int IfOutNormalMix;
        public int IfOutHeightMap;
        public int SmoothKernalSize;
        public double SamplingRate;
        public int MaxIteration;
        public int BaseGrayval_albedo;
        public double EmphasizeCoeff_albedo;
        public int BaseGrayval_derivate;
        public double EmphasizeCoeff_derivate;
        public int BaseGrayval_derivateabs;
        public double EmphasizeCoeff_derivateabs;
        public int BaseGrayval_normalx;
        public double EmphasizeCoeff_normalx;
        public int BaseGrayval_normaly;
        public double EmphasizeCoeff_normaly;
        public int BaseGrayval_normalz;
        public double EmphasizeCoeff_normalz;
        public int BaseGrayval_normalmix;
        public double EmphasizeCoeff_normalmix;
        public int BaseGrayval_heightmap;
        public double EmphasizeCoeff_heightmap;
        public bool enablePartRows;
        public int partRows;
        public bool enablePartCols;
        public int partCols;
        public bool enableQuickMode;
        public int IfOpenIlluminationCorrector;
        public bool enableCUDA;
    }
}
