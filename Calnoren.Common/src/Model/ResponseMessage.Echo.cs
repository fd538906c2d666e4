using System;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 响应消息
    /// </summary>
    public partial class ResponseMessage
    {
        /// <summary>
        /// 标识
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 响应类型
        /// </summary>
        public string ResponseType { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public object Content { get; set; }
        /// <summary>
        /// 后续的文本输出
        /// </summary>
        public string Append { get; set; }
        /// <summary>
        /// 文本形式的响应消息
        /// </summary>
        public string ResponseStr { get; set; }
        /// <summary>
        /// 响应时间
        /// </summary>
        public DateTime EchoTime { get; set; }
        /// <summary>
        /// 是否已响应
        /// </summary>
        public bool IsEcho { get; set; }
        }
}
