/*
 * A poolable vision tool that can be compared for pool ordering. It runs on a Halcon image, a
 * Bitmap or an image file path, each returning a NetResult, and it tracks whether it has been
 * created until Close.
 */
using System;
using System.Drawing;
using Calnoren.Common.Helper;
using HalconDotNet;

namespace Calnoren.Common.Model
{
    public interface IMLVisionTool: IPoolTool,IComparable<IPoolTool>,IComplexDisplay
    {
        NetResult Run(HImage hImage);
        NetResult Run(Bitmap imgae);

        NetResult Run(string imageFile);

        /// <summary>
        /// 是否已经创建视觉工具
        /// </summary>
        bool IsCreated { get; set; }

        /// <summary>
        /// 关闭视觉工具
        /// </summary>
        void Close();
    }
}
