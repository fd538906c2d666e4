using Calnoren.Common.Model;

namespace Calnoren.Common.Interface {
    /// <summary>
    ///     远程消息基类，每条消息必须对应一种解析器，否则无法解析
    /// </summary>
    public class RemoteMessageBase : IRemoteMessage {

        /// <summary>
        ///     解析消息，将返回值回馈给网络提供者发送指令
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public virtual ResponseMessage ResolveMessage(DateTime dt) {
            var resMsg = new ResponseMessage();
            // A result of -1 marks that no parser is provided; subclasses override this method to
            // handle their message type.
            resMsg.Result = -1;
            resMsg.Message = "消息解析器未实现";
            return resMsg;
        }

        /// <summary>
        ///     Id
        /// </summary>
        public virtual string Id { get; set; } = DateTime.Now.ToString("MMdd_HHmmssfff");

        /// <summary>
        ///     通讯消息的类型
        /// </summary>
        public string MessageType { get; set; } = "";

        /// <summary>
        ///     是否是回复
        /// </summary>
        public bool IsEcho { get; set; } = false;

        /// <summary>
        ///     是否使用回音
        /// </summary>
        public bool EnableEcho { get; set; } = false;
    }
}
