/*
 * Holds the startup settings for a Hik camera as they are edited in a property grid, and supplies
 * two dropdown converters that ask the MvCamCtrl SDK for live choices. The serial-number dropdown
 * lists devices according to the connection type. USB devices are enumerated directly, and GenTL
 * devices come through the interface chosen from the configured GenTL file. The interface dropdown
 * lists the interfaces that file reports, so for GenTL the file, then the interface, then the
 * serial number must be chosen in that order. Changing the trigger source on an initialised camera
 * calls ResetCamera, which the code holding the camera assigns.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using MvCamCtrl.NET;
using Newtonsoft.Json;
using halcon = HalconDotNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;

namespace Calnoren.Device.HikCamera;

/// <summary>
/// 初始化参数设置
/// </summary>
[Device("HikCamera", "海康相机", EnumHelper.DeviceAttributeType.InitialConfig)]
public class HikCameraInitialConfig : CameraInitialConfigBase
{
    /// <summary>
    /// 相机连接模式
    /// </summary>
    [Category("连接类型")]
    [Description("海康相机类型：Gige，USB")]
    [DisplayName("海康类型")]
    [Browsable(true)]
    [TypeConverter(typeof(EnumDescriptionConverter<HikCameraType>))]
    public HikCameraType HikCameraType { get; set; }
    /// <summary>
    /// 图片缓存数量
    /// </summary>
    [Category("缓存设置")]
    [Description("图片采图缓存，默认是1")]
    [DisplayName("图片缓存数量")]
    public int ImageNodeNum { get; set; } = 1;

    /// <summary>
    /// 相机序列号
    /// </summary>
    [Category("相机设置")]
    [Description("SerialNum：相机序列号")]
    [DisplayName("序列号")]
    [TypeConverter(typeof(HikSerailNumConvert))]
    public override string SerialNum { get; set; }

    /// <summary>
    /// GenTL接口文件路径
    /// </summary>
    [Category("GenTL设置")]
    [Description("接口文件路径")]
    [DisplayName("接口文件路径")]
    [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
    public string GenTLInterfaceFile { get; set; }

    /// <summary>
    /// GenTL接口选择
    /// </summary>
    [Category("GenTL设置")]
    [Description("接口选择")]
    [DisplayName("接口选择")]
    [TypeConverter(typeof(HikGenTLInterfaceSelector))]
    public string GenTLInterfaceId { get; set; }

    /// <summary>
    /// 触发源
    /// </summary>
    [Category("采图模式")]
    [Description("触发源")]
    [DisplayName("触发源")]
    public TriggerSource TriggerSource
    {
        get => _triggerSource;
        set
        {
            // The new value is stored before any reset, so the reset runs with the new source
            // already in place.
            Set(ref _triggerSource, value);
            // IsDeviceInit is false by default and is skipped by JSON, so loading or editing a
            // configuration that is not initialised never touches the camera; ResetCamera must be
            // assigned whenever this flag is set.
            if (IsDeviceInit)
            {
                ResetCamera();
            }
        }
    }
    /// <summary>
    /// A new configuration starts in software trigger mode.
    /// </summary>
    private TriggerSource _triggerSource = TriggerSource.Software;

    /// <summary>
    /// 相机已按本配置初始化；运行中的驱动经 PropertyChanged 重设触发源，不置此标志
    /// </summary>
    [Browsable(false)]
    [JsonIgnore]
    public bool IsDeviceInit { get; set; }

    /// <summary>
    /// 已初始化时触发源变化后的相机重置，由持有相机者设置
    /// </summary>
    [Browsable(false)]
    [JsonIgnore]
    public Action ResetCamera { get; set; }

    /// <summary>
    /// 时钟频率设置，时间戳tick和ms的换算单位
    /// </summary>
    [Category("时间设置")]
    [Description("时钟频率设置，时间戳tick和ms的换算单位")]
    [DisplayName("时钟频率(ms)")]
    public int TimeFrequence { get; set; } = 100000;
}

/// <summary>
/// 相机序列号连接下拉器
/// </summary>
public class HikSerailNumConvert : StringConverter
{
    /// <summary>
    /// 重写支持标准值事件
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
    {
        // Returning true makes the grid show a dropdown; the exclusive flag is left at the
        // StringConverter default, so a serial number can still be typed by hand.
        return true;
    }

    /// <summary>
    /// Builds the serial-number choices from the device type on the object being edited, falling
    /// back to an empty list whenever enumeration is not possible or fails.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
    {
        var config = context.Instance as HikCameraInitialConfig;
        var list = new List<string>();
        switch (config.HikCameraType)
        {
            case HikCameraType.Gige:
                {
                    // Gige devices are not enumerated here, and the base converter's standard
                    // values are returned instead.
                    return base.GetStandardValues(context);
                }
            case HikCameraType.USB:
                {
                    // Only the USB transport layer is enumerated, and a null device pointer array
                    // leaves the list empty.
                    MyCamera.MV_CC_DEVICE_INFO_LIST pDevList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
                    MyCamera.MV_CC_DEVICE_INFO device = new MyCamera.MV_CC_DEVICE_INFO();
                    //枚举USB
                    MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_USB_DEVICE, ref pDevList);
                    if (pDevList.pDeviceInfo != null)
                    {
                        for (int index = 0; index < pDevList.nDeviceNum; index++)
                        {
                            // Each entry is a pointer to unmanaged device info, which has to be
                            // marshalled into the managed struct before its fields can be read.
                            device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(pDevList.pDeviceInfo[index], typeof(MyCamera.MV_CC_DEVICE_INFO));
                            IntPtr buffer = IntPtr.Zero;
                            // Entries are filtered again by transport type, so only USB3 Vision
                            // records are read as USB info.
                            if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                            {
                                // The USB3 details sit in a byte array inside the device struct,
                                // so its address is taken and reinterpreted as the USB3 info
                                // layout.
                                buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stUsb3VInfo, 0);
                                MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                                list.Add(usbInfo.chSerialNumber);
                            }
                        }
                    }
                    return new StandardValuesCollection(list);
                }
            case HikCameraType.GenTL:
                {
                    // GenTL serials depend on the chosen interface; with none chosen the switch
                    // breaks and returns an empty list.
                    if (!string.IsNullOrWhiteSpace(config.GenTLInterfaceId))
                    {

                        MyCamera.MV_GENTL_IF_INFO_LIST GenTLInterfaceList = new MyCamera.MV_GENTL_IF_INFO_LIST();
                        // Interfaces are re-enumerated from the file because device enumeration
                        // needs the full interface record, not just the stored ID.
                        int nRet = MyCamera.MV_CC_EnumInterfacesByGenTL_NET(ref GenTLInterfaceList, config.GenTLInterfaceFile);
                        if (nRet != MyCamera.MV_OK)
                        {
                            return new StandardValuesCollection(list);
                        }
                        bool hasChosed = false;
                        MyCamera.MV_GENTL_IF_INFO interfaceInfo = new MyCamera.MV_GENTL_IF_INFO();
                        for (uint i = 0; i < GenTLInterfaceList.nInterfaceNum; i++)
                        {
                            interfaceInfo = (MyCamera.MV_GENTL_IF_INFO)Marshal.PtrToStructure(GenTLInterfaceList.pIFInfo[i], typeof(MyCamera.MV_GENTL_IF_INFO));
                            if (interfaceInfo.chInterfaceID == config.GenTLInterfaceId)
                            {
                                hasChosed = true;
                                break;
                            }
                        }
                        // If the stored ID no longer matches any interface in the file, no devices
                        // are offered.
                        if (!hasChosed) { return new StandardValuesCollection(list); }
                        MyCamera.MV_GENTL_DEV_INFO_LIST pDevList = new MyCamera.MV_GENTL_DEV_INFO_LIST();
                        nRet = MyCamera.MV_CC_EnumDevicesByGenTL_NET(ref interfaceInfo, ref pDevList);
                        if (nRet != MyCamera.MV_OK)
                        {
                            return new StandardValuesCollection(list);
                        }
                        // Every device on the matched interface contributes its serial number, in
                        // SDK order.
                        for (int i = 0; i < pDevList.nDeviceNum; i++)
                        {
                            MyCamera.MV_GENTL_DEV_INFO device = (MyCamera.MV_GENTL_DEV_INFO)Marshal.PtrToStructure(pDevList.pDeviceInfo[i], typeof(MyCamera.MV_GENTL_DEV_INFO));
                            list.Add(device.chSerialNumber);
                        }
                        return new StandardValuesCollection(list);
                    }
                    break;
                }
        }
        // Reached for GenTL without an interface and for any type not handled above.
        return new StandardValuesCollection(list);
    }
}

/// <summary>
/// GenTL接口下拉菜单
/// </summary>
public class HikGenTLInterfaceSelector : ComboBoxItemTypeConvert
{
    /// <summary>
    /// Maps each interface ID, which is the value stored in GenTLInterfaceId, to a display text.
    /// The dictionary stays empty unless the type is GenTL, a file is set and enumeration succeeds.
    /// </summary>
    public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext? context)
    {
        var values = new Dictionary<string, string>();
        var config = context.Instance as HikCameraInitialConfig;
        if (config != null)
        {
            if (config.HikCameraType == HikCameraType.GenTL)
            {
                if (!string.IsNullOrWhiteSpace(config.GenTLInterfaceFile))
                {
                    MyCamera.MV_GENTL_IF_INFO_LIST GenTLInterfaceList = new MyCamera.MV_GENTL_IF_INFO_LIST();
                    int nRet = MyCamera.MV_CC_EnumInterfacesByGenTL_NET(ref GenTLInterfaceList, config.GenTLInterfaceFile);
                    if (nRet != MyCamera.MV_OK)
                    {
                        return values;
                    }
                    MyCamera.MV_GENTL_IF_INFO interfaceInfo = new MyCamera.MV_GENTL_IF_INFO();
                    for (uint i = 0; i < GenTLInterfaceList.nInterfaceNum; i++)
                    {
                        interfaceInfo = (MyCamera.MV_GENTL_IF_INFO)Marshal.PtrToStructure(GenTLInterfaceList.pIFInfo[i], typeof(MyCamera.MV_GENTL_IF_INFO));
                        // For an interface with ID "A" and display name "B", the entry is "A"
                        // mapped to "A B". A repeated ID overwrites the earlier entry, so the last
                        // one wins.
                        values[interfaceInfo.chInterfaceID] = interfaceInfo.chInterfaceID + " " + interfaceInfo.chDisplayName;
                    }

                }
            }
        }
        return values;
    }
}
