using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Camera settings edited in a property grid; the ResCategory, ResDisplayName and TypeConverter
    /// attributes decide how each field is grouped and picked there.
    /// </summary>
    public class CameraInitialConfigBase : InitialConfigBase
    {
        [ResCategory("驱动类型")]
        [ResDescription("驱动类型")]
        [ResDisplayName("驱动类型")]
        [Browsable(true)]
        [TypeConverter(typeof(DeviceTypeSelectorConverter<CameraBase>))]
        public override string DriverType { get; set; }

        [ResCategory("相机设置")]
        [ResDescription("相机序列号")]
        [ResDisplayName("序列号")]
        [TypeConverter(typeof(HalconSerialNumConverter))]
        public virtual string SerialNum { get; set; }

        [ResCategory("相机设置")]
        [ResDescription("相机IP地址")]
        [ResDisplayName("相机IP地址")]
        public virtual string CameraIP { get; set; }

        [ResCategory("拍摄设置")]
        [ResDescription("默认曝光值，相机开启后就设置该曝光值")]
        [ResDisplayName("默认曝光值")]
        public float DefaultExposure { get; set; }

        [ResCategory("采图模式")]
        [ResDescription("采图超时时间设置，仅适用于主动取像模式，单位ms")]
        [ResDisplayName("采图超时")]
        public int GrapImageTimeout { get; set; } = 1000;

        [ResCategory("采图模式")]
        [ResDescription("主动模式：阻塞式主动取像 被动模式：回调式被动取像")]
        [ResDisplayName("取像模式")]
        [TypeConverter(typeof(EnumDescriptionConverter<AcquisitionMode>))]
        public AcquisitionMode AcquisitionMode { get; set; } = AcquisitionMode.ActiveMode;

        [ResCategory("采图模式")]
        [ResDescription("针对主动取图模式，true：先进先出 取最先拍照一张图像 false：先进后出 取当前最后拍照一张")]
        [ResDisplayName("主动取图先进先出")]
        public bool IsFIFO { get; set; } = true;

        [ResCategory("保存设置")]
        [ResDescription("图片保存目录")]
        [ResDisplayName("图片保存目录")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string ImgDirectory { get; set; } = @"../Images";

        [ResCategory("保存设置")]
        [ResDescription("图片保存天数")]
        [ResDisplayName("图片保存天数")]
        public int SaveImageDayLimit { get; set; } = 0;

        [ResCategory("保存设置")]
        [ResDescription("图片保存默认配置，主要用于硬触发等没有明确操作配置说明的图片保存")]
        [ResDisplayName("图片保存默认配置")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(UITypeEditor))]
        public ImageSaveOption ImageSaveOption { get; set; } = new ImageSaveOption();
    }
    /// <summary>
    /// Fills the serial-number drop-down with GigEVision cameras found by HALCON; keys are serial
    /// numbers and shown text is "info[3]--serial".
    /// </summary>
    public class HalconSerialNumConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            HTuple deviceList = null;

            // HALCON discovery can block, so it runs on a worker thread and the grid waits at most
            // 100 ms.
            System.Threading.AutoResetEvent autoReset = new AutoResetEvent(false);

            Task.Run(() =>
            {
                HOperatorSet.InfoFramegrabber("GigEVision", "info_boards", out HTuple information, out deviceList);
                autoReset.Set();
            });
            // On timeout the list comes back empty or partial, because deviceList is still null or
            // is assigned later by the worker.
            autoReset.WaitOne(100);

            if (deviceList != null)
            {
                for (int i = 0; i < deviceList.Length; i++)
                {
                    // Each board entry is split on ':' and '|' with empty parts dropped; field 1
                    // is taken as the key and field 3 as the label, so an entry with fewer than
                    // four parts throws here.
                    string[] infos = deviceList[i].S.Split(new char[] { ':', '|' }, StringSplitOptions.RemoveEmptyEntries);
                    // Indexer assignment, so a duplicate serial overwrites the earlier entry
                    // rather than throwing.
                    table[infos[1].Trim()] = infos[3].Trim() + "--" + infos[1].Trim();
                }
            }

            return table;
        }
    }

    public class CameraInitialConfigEditor : DeviceInitialConfigEditor<CameraInitialConfigBase>
    {
    }

    /// <summary>
    /// Lists configured cameras by Id for selection; a later camera with the same Id replaces the
    /// earlier one.
    /// </summary>
    public class CameraDeviceConverter : ComboBoxItemTypeConvert
    {
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            IProcessConfig processConfig = null;

            // The process config is resolved from a short lifetime scope that is disposed once the
            // table is built.
            using (var scope = GlobalVar.Container.BeginLifetimeScope())
            {
                processConfig = scope.Resolve<IProcessConfig>();
                processConfig.CameraConfigCollection.ForEach(camera =>
                {
                    table[camera.Id] = camera.Name;
                });
            }

            return table;
        }
    }
}
