/*
 * Holds the cleanup settings for one parent folder: which folders to trim, where removed files
 * move, the count and size limits, and when checks run. AutoDeleteHelper reads them on each tick
 * and keeps this option's run state in the three JSON-ignored fields, so each option is cleaned
 * independently.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Calnoren.Common.Interface
{
    public class AutoDeleteSetOption : IComplexDisplay
    {
        [ResCategory("父级文件夹设置")]
        [ResDescription("父级文件夹路径，需要执行删除操作的父级文件夹")]
        [ResDisplayName("父级文件夹")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string? Folder { get; set; }

        [ResCategory("父级文件夹设置")]
        [ResDescription("父级文件夹路径2，需要执行删除操作的父级文件夹，为空不启用")]
        [ResDisplayName("父级文件夹2")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string? Folder2 { get; set; }

        [ResCategory("父级文件夹设置")]
        [ResDescription("执行删除操作时同时执行文件迁移操作，把文件迁移到目的文件夹下，目录结构保持一致。设置为空时不执行迁移操作，只执行删除操作。")]
        [ResDisplayName("迁移文件夹")]
        [Editor(typeof(FoldDialogEditor), typeof(UITypeEditor))]
        public string? DestinationFolder { get; set; }

        /// <summary>
        /// Compared against a counter of 10-second ticks at multiples of this value times 6. For
        /// example, 5 means a run every 5 minutes, counted from the end of the last run.
        /// </summary>
        [ResCategory("自动删除检测")]
        [ResDescription("删除检测时间间隔，单位min。设置为0时不执行间隔检测")]
        [ResDisplayName("删除检测间隔")]
        public int CheckDeleteInterval { get; set; }
        public string GetDisplayText() { return Folder ?? ""; }

        [ResCategory("自动删除条件")]
        [ResDescription("自动删除条件，文件夹数量限制。设置为0时不限制")]
        [ResDisplayName("文件夹数量限制")]
        public int FolderNumLimit { get; set; } = 0;

        [ResCategory("自动删除条件")]
        [ResDescription("自动删除条件，父级文件夹的容量大小限制，单位MB。设置为0时不限制")]
        [ResDisplayName("文件夹大小限制")]
        public int FolderSizeLimit { get; set; } = 0;

        [ResCategory("自动删除检测")]
        [ResDescription("true：程序启动时立即执行删除操作 false：程序启动时不需要立即执行删除操作")]
        [ResDisplayName("启动即删除")]
        public bool IsDeleteWhenStart { get; set; } = false;

        [ResCategory("自动删除检测")]
        [ResDescription("定时检测删除开关，true：启用定时删除 false：关闭定时删除")]
        [ResDisplayName("定时检测删除开关")]
        public bool IsEnableFixedTimeDelete { get; set; } = false;

        /// <summary>
        /// Matched on each tick within 20 seconds either side, so more than one tick can fall
        /// inside that window.
        /// </summary>
        [ResCategory("自动删除检测")]
        [ResDescription("定时删除时间")]
        [ResDisplayName("定时删除时间")]
        public TimeSpan FixedDeleteTime { get; set; } = new TimeSpan(0, 0, 0);

        /// <summary>
        /// When on, both triggers act only on the day set in DayOfWeekZip.
        /// </summary>
        [ResCategory("自动删除检测")]
        [ResDescription("星期几删除开关，在定时删除基础上，可以配置星期几删除,false不启用，每天都删除，true启动每七天在定时删除时间删除文件")]
        [ResDisplayName("星期几删除开关")]
        public bool IsweekDelete { get; set; } = false;


        [ResCategory("自动删除检测")]
        [ResDescription("星期几")]
        [ResDisplayName("星期几")]
        public DayOfWeek DayOfWeekZip { get; set; } = DayOfWeek.Sunday;

        /// <summary>
        /// Moved from 0 to 1 with Interlocked.CompareExchange while a run is active, so overlapping
        /// triggers for this option are dropped.
        /// </summary>
        [JsonIgnore]
        public volatile int _isDeleting = 0;

        [JsonIgnore]
        public volatile int _checkIntervalFlag = 0;

        [JsonIgnore]
        public object _lockObj = new object();
    }
}
