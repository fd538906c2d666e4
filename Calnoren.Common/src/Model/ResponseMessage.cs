/*
 * Mirrors ProcessResponse's result code, data list and constructors, with the code named Result.
 * It adds a reply flag, a message, a data string and an object payload that is left out of JSON.
 * GetMessageFromException and the bool-and-message constructor are the two ways shown here to fill
 * Message.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using Newtonsoft.Json;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Model
{
    public partial class ResponseMessage : IComplexDisplay
    {
        public ResponseMessage() { }

        public ResponseMessage(int result)
        {
            Result = result;
        }

        public ResponseMessage(bool resultFlag, List<ushort> datas = null)
        {
            Result = resultFlag ? 1 : -1;
            if (datas != null)
            {
                DataList = datas;
            }
        }

        public ResponseMessage(bool resultFlag, List<int> datas)
        {
            Result = resultFlag ? 1 : -1;
            if (datas != null)
            {
                datas.ForEach(d =>
                {
                    DataList.AddRange(StaticHelper.ParseIntToUnsignShortList(d, 2));
                });
            }
        }

        /// <summary>
        /// Defaults to 1, unlike ProcessResponse's 0, so the parameterless constructor yields the
        /// same code that true maps to.
        /// </summary>
        public int Result { get; set; } = 1;

        [JsonIgnore]
        public object? DataObj { get; set; } = null;
        public List<ushort> DataList { get; set; } = new List<ushort>();

        #region 新加的信息：2022/8/10

        public bool IsReply { get; set; }

        public string? Message { get; set; }

        /// <summary>
        /// 返回的数据字符串
        /// </summary>
        public string? DataStr { get; set; }

        /// <summary>
        /// Sets Result to -1 and leaves DataList and the other fields as they were.
        /// </summary>
        public void GetMessageFromException(Exception ex)
        {
            Message = ex.GetExceptionMessage();
            Result = -1;
        }

        /// <summary>
        /// A bare null second argument fits this overload and both list overloads, so callers must
        /// cast it, for example (string?)null.
        /// </summary>
        public ResponseMessage(bool result, string? msg)
        {
            Result = result ? 1 : -1;
            Message = msg;
        }

        #endregion

        public string GetDisplayText()
        {
            return $"{Result} | {(DataList.Count > 0 ? string.Join(" ", DataList) : "NA")}";
        }
    }
}
