/*
 * Describes one IO operation as pre-checks, outputs and output confirmations, each a list of
 * IOOperationItem, with timeouts and delays around them. It renders a one-line summary of these
 * lists for display.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Base
{
    [DeviceAttribute("IOOperation", "IO操作配置", DeviceAttributeType.OperationConfig)]
    public class IOOperationConfigBase : OperationConfigBase, IComplexDisplay
    {
        /// <summary>
        /// Each non-empty list yields its label followed by the items' display texts, each item
        /// ending in a space; an empty list contributes nothing. For example, no pre-checks,
        /// outputs A and B and no confirmations build " output-label A B ", which Trim reduces to
        /// "output-label A B".
        /// </summary>
        public virtual string GetDisplayText()
        {
            string preCheck = "";
            PreCheckIOCollection.ForEach(i => preCheck += i.GetDisplayText() + " ");
            if(preCheck != "")
            {
                preCheck = " 预检：" + preCheck;
            }

            string output = "";
            IOOutputCollection.ForEach(i =>output += i.GetDisplayText() + " " );
            if (output != "")
            {
                output = " 输出：" + output;
            }

            string confirm = "";
            IOConfirmCollection.ForEach(i => confirm += i.GetDisplayText() + " ");
            if (confirm != "")
            {
                confirm = " 确认：" + confirm;
            }

            // Trim strips the leading space of the first label and the trailing space of the last
            // item, and yields an empty string when all three lists are empty.
            return (preCheck + output + confirm).Trim();
        }



        [ResCategory("\t\t\tIO操作配置")]
        [ResDisplayName("1.IO预检查")]
        [ResDescription("IO预检查定义集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(IOOperationItemCollectionEditor), typeof(UITypeEditor))]
        public List<IOOperationItem> PreCheckIOCollection { get; set; } = new List<IOOperationItem>();

        /// <summary>
        /// Both timeouts are in milliseconds and default to 0.
        /// </summary>
        [ResCategory("\t\t\tIO操作配置")]
        [ResDescription("超时设置，单位：ms")]
        [ResDisplayName("2.IO预检查超时")]
        public int PreCheckIOTimeout { get; set; } = 0;

        [ResCategory("\t\t\tIO操作配置")]
        [ResDisplayName("3.IO输出")]
        [ResDescription("IO输出定义集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(IOOperationItemCollectionEditor), typeof(UITypeEditor))]
        public List<IOOperationItem> IOOutputCollection { get; set; } = new List<IOOperationItem>();

        [ResCategory("\t\t\tIO操作配置")]
        [ResDisplayName("4.IO输出确认")]
        [ResDescription("IO确认定义集合")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(IOOperationItemCollectionEditor), typeof(UITypeEditor))]
        public List<IOOperationItem> IOConfirmCollection { get; set; } = new List<IOOperationItem>();

        [ResCategory("\t\t\tIO操作配置")]
        [ResDescription("超时设置，单位：ms")]
        [ResDisplayName("5.IO输出确认超时")]
        public int IOConfirmTimeout { get; set; } = 0;

        /// <summary>
        /// DelayBefore and DelayAfter are virtual so derived operation configs can redeclare them;
        /// both are in milliseconds and default to 0.
        /// </summary>
        [ResCategory("\t\t\tIO操作配置")]
        [ResDescription("IO操作前延时，单位ms")]
        public virtual int DelayBefore { get; set; } = 0;

        [ResCategory("\t\t\tIO操作配置")]
        [ResDescription("IO操作后延时，单位ms")]
        public virtual int DelayAfter { get; set; } = 0; 
    }
}
