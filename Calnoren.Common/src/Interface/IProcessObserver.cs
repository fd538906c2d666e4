using System;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 程序观察者
    /// </summary>
    public interface IProcessObserver
    {
        /// <summary>
        /// The observed process. OnUploadProcess is a plain settable delegate, so assigning it
        /// replaces any earlier callback rather than adding one.
        /// </summary>
        IProcess Process
        {
            get;
            set;
        }
        /// <summary>
        /// 上传程序的事件
        /// </summary>
        /// <remarks>本地外部的观察是通过外观直接对这个委托赋值;这个对象会执行回调,这个回调是套用UploadProcess;下载通过对应的接口进行数据操作</remarks>
        Action<string, IProcess> OnUploadProcess
        {
            get;
            set;
        }
        /// <summary>
        /// 当进程被更新了
        /// </summary>      
        void OnProcessUpdated();

        /// <summary>
        /// 下载程序,一般都是有外层程序来实现这个方法
        /// </summary>
        /// <param name="process"></param>
        void DownloadProcess(IProcess process);
    }
}
