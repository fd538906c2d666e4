/*
 * Base settings shared by device configurations: an identity, a display name, an enable switch,
 * the driver type and logging options. Resource-keyed attributes supply grid categories, texts and
 * editors. Set gives derived classes change notification through PropertyChanged.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    public class InitialConfigBase : IInitialConfig, ILogConfig, INotifyPropertyChanged
    {
        /// <summary>
        /// DeviceId
        /// </summary>
        [ResCategory("CommonSetting")]
        [ResDescription("DeviceIdDesc")]
        [ReadOnly(true)]
        public string Id { get; set; } = Guid.NewGuid().ToString().ToUpper();

        /// <summary>
        /// 设备名
        /// </summary>
        [ResCategory("CommonSetting")]
        [ResDescription("DeviceNameDesc")]
        [ResDisplayName("DeviceName")]
        public string Name { get; set; } = "UnNamed";

        /// <summary>
        /// 使能开关
        /// </summary>
        [ResCategory("CommonSetting")]
        [ResDescription("IsEnabledDesc")]
        [ResDisplayName("IsEnabled")]
        public bool IsEnabled { get; set; } = false;

        /// <summary>
        /// 设备类型
        /// </summary>
        [ResCategory("DriverTypeSetting")]
        [ResDescription("DriverTypeDesc")]
        [ResDisplayName("DriverType")]
        [TypeConverter(typeof(DeviceTypeSelectorConverter<IDevice>))]
        public virtual string DriverType
        {
            // Resolved on first read. When no value is stored, the TypeCode of the DeviceAttribute
            // on the runtime type is cached in driverType. With no attribute, the empty string is
            // returned and the lookup repeats on every read.
            get
            {
                if (string.IsNullOrWhiteSpace(driverType))
                {
                    // Uses the runtime type, so a derived configuration's own DeviceAttribute is
                    // the one found.
                    var attr = this.GetType().GetCustomAttribute<DeviceAttribute>();
                    if (attr is not null)
                    {
                        driverType = attr.TypeCode;
                    }
                }
                return driverType;
            }
            // A stored non-blank value always wins over the attribute, and storing a blank value
            // brings back the attribute lookup.
            set => driverType = value;
        }
        private string driverType = "";

        /// <summary>
        /// None of the auto-properties here raise it; only Set does.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        //用于设置属性的函数
        public void Set<T>(ref T field, T newValue,[CallerMemberName] string propName = null)
        {
            // Compared with object.Equals, so equal values, including two nulls, raise no event.
            // The property name comes from CallerMemberName, so a setter calling Set(ref field,
            // value) reports its own property.
            if (!Equals(field, newValue))
            {
                field = newValue;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// 日志保存地址，为空表示不保存
        /// </summary>
        [ResCategory("LogSetting")]
        [ResDescription("LogPathDesc")]
        [ResDisplayName("LogPath")]
        [Editor(typeof(FoldDialogEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string LogPath { get; set; } = "";
        /// <summary>
        /// 启用日志开关
        /// </summary>
        [ResCategory("LogSetting")]
        [ResDescription("IsLogEnabledDesc")]
        [ResDisplayName("IsLogEnabled")]
        public bool IsEnableLog { get; set; } = false;
        /// <summary>
        /// 日志级别
        /// </summary>
        [ResCategory("LogSetting")]
        [ResDescription("DefaultLogLevelDesc")]
        [ResDisplayName("DefaultLogLevel")]
        [TypeConverter(typeof(EnumDescriptionConverter<LogLevel>))]
        public LogLevel LogLevel { get; set; } = LogLevel.Information;
    }
}
