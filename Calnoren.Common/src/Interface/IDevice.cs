/*
 * Combines the Id and Name device contract with logging, an exception callback, disposal and
 * property-change notification, and adds an initial configuration and a current DeviceState.
 * StateChange asks the device to move to a new state, and OnDeviceStateChanged reports the device
 * together with that state.
 */
using Calnoren.Common.Helper;
using System;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 设备接口
    /// </summary>
    public interface IDevice : ISimpleDevice, ILogger, IExceptionHandler, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        IInitialConfig InitialConfig { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        Helper.EnumHelper.DeviceState CurrentState
        {
            get;
            set;
        }
        /// <summary>
        /// 状态改变时
        /// </summary>
        event Action<IDevice, Helper.EnumHelper.DeviceState> OnDeviceStateChanged;
        /// <summary>
        /// 转换设备状态的操作
        /// </summary>
        /// <param name="stateToBe"></param>
        void StateChange(Helper.EnumHelper.DeviceState stateToBe);
    }
}
