/*
 * Menu nodes get a fresh GUID Id. Action nodes receive the current IProcess through
 * DownloadProcess, which stores it and then calls the OnProcessUpdated hook that subclasses
 * override to read parameters.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Interface {
    /// <summary>
    ///     树形菜单节点
    /// </summary>
    public abstract class MenuNode : IMenuNode {
        /// <see cref="IMenuNode.Id" />
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <see cref="IMenuNode.MenuCode" />
        public string MenuCode { get; set; }
    }

    /// <summary>
    ///     动作菜单
    /// </summary>
    public abstract class ActionMenuNode : MenuNode, IProcessObserver {
        /// <see cref="IProcessObserver.OnClickAction" />
        public abstract void OnClickAction();

        /// <see cref="IProcessObserver.OnUploadProcess" />
        public Action<string, IProcess> OnUploadProcess { get; set; }

        /// <summary>
        ///     Process对象
        /// </summary>
        public IProcess Process { get; set; } = null;

        /// <see cref="IProcessObserver.DownloadProcess" />
        public virtual void DownloadProcess(IProcess process) {
            // A null process is ignored, and OnProcessUpdated is not called.
            if (process == null) return;
            // The stored process is replaced only when none is held or the Ids differ. An object
            // with the same Id leaves the earlier instance in place.
            if (Process == null || (process != null && process.Id != Process.Id)) {
                Process = process;
            }
            // Runs whether or not the stored process was replaced.
            OnProcessUpdated();
        }

        /// <summary>
        ///     参数操作，参数装载已经完成时触发 需要用到但装载的参数时 可以使用该方法
        /// </summary>
        public virtual void OnProcessUpdated() {

        }
    }
}
