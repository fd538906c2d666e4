/*
 * Carries paging and filter input for a query: page 1 of 500 rows by default, an optional time
 * range and search text, and a TotalCount that starts at 0.
 */
using System;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 查询条件基类
    /// </summary>
    public class PageRequestBase
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 500;
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string? SearchText { get; set; }

        public int TotalCount { get; set; } = 0;
    }
}
