/*
 * Wraps a result code and a list of ushort data. The bool constructors map true to 1 and false to
 * -1. The ushort overload adopts the caller's list by reference, while the int overload appends
 * StaticHelper's conversion of each value, called with argument 2, to a fresh list.
 */
using Calnoren.Common.Helper;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Model
{
    public class ProcessResponse : IComplexDisplay
    {
        public ProcessResponse() { }

        public ProcessResponse(int result)
        {
            ResultValue = result;
        }

        public ProcessResponse(bool resultFlag, List<ushort> datas = null)
        {
            ResultValue = resultFlag ? 1 : -1;
            if (datas != null)
            {
                DataList = datas;
            }
        }

        public ProcessResponse(bool resultFlag, List<int> datas)
        {
            ResultValue = resultFlag ? 1 : -1;
            if (datas != null)
            {
                datas.ForEach(d =>
                {
                    DataList.AddRange(StaticHelper.ParseIntToUnsignShortList(d, 2));
                });
            }
        }

        public int ResultValue { get; set; } = 0;
        public List<ushort> DataList { get; set; } = new List<ushort>();

        public string GetDisplayText()
        {
            // ResultValue 1 with data [3, 7] gives '1 | 3 7'; ResultValue -1 with no data gives
            // '-1 | NA'.
            return $"{ResultValue} | {(DataList.Count > 0 ? string.Join(" ", DataList) : "NA")}";
        }
    }
}
