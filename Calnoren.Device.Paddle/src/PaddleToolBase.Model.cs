/*
 * Loads a Paddle inference model from a network's config folder, releases it, and builds defect
 * details. Load keeps the net's defect list even when the files are missing. It picks the model
 * type from the PaddleX flag or the detection net type, then calls either the TensorRT or the
 * plain init entry. A non-zero handle marks the tool as loaded. Close frees the handle and clears
 * IsLoaded, so Load can run again. NewDetail names classes from the defect list that Load stored.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Calnoren.Device.Paddle
{
    public abstract partial class PaddleToolBase
    {
        /// <summary>
        /// 载入网络。ConfigFolder下的.pdmodel、.pdiparams和.yml文件交给推理库；PaddleX模式按"paddlex"载入，
        /// 否则按网络类型载入。GPUNum为-1时使用CPU。
        /// </summary>
        public bool Load(PaddleToolInitialParam param, out string message)
        {
            var net = param.NetDefinition;
            // Gives the first matching path, or null when there is none; if several files share an
            // extension, whichever GetFiles lists first is used.
            string Find(string ext) => Directory.GetFiles(net.ConfigFolder, "*" + ext).FirstOrDefault();
            string model = Find(".pdmodel"), paras = Find(".pdiparams"), cfg = Find(".yml");
            defectList = net.DefectList;
            if (model == null || paras == null || cfg == null)
            {
                message = $"{net.ConfigFolder}下缺少.pdmodel/.pdiparams/.yml文件";
                return IsLoaded = false;
            }
            var modelType = net.IsPaddleXMode ? NetType.paddlex.ToString() : net.DetectionNetType.ToString();
            if (net.IsUsingTRT)
            {
                // The min, max and optimal input sizes are pinned as two-int arrays {X, Y} so the
                // native call can read them by address; they are freed once the call returns.
                var shapes = new[] { net.InputSize_Min, net.InputSize_Max, net.InputSize_Optimize }
                    .Select(p => GCHandle.Alloc(new[] { (int)p.X, (int)p.Y }, GCHandleType.Pinned)).ToList();
                // A GPUNum of -1 gives useGpu false with device 0; a GPUNum of 1 gives true with
                // device 1.
                modelHandle = PaddleHelper.InitModel_TRT(modelType, model, paras, cfg, GPUNum >= 0, Math.Max(GPUNum, 0), ref paddlex_model_type[0],
                    shapes[0].AddrOfPinnedObject(), shapes[1].AddrOfPinnedObject(), shapes[2].AddrOfPinnedObject(), (int)net.Precision, net.MinSubGraphSize);
                shapes.ForEach(h => h.Free());
            }
            else
            {
                modelHandle = PaddleHelper.InitModel(modelType, model, paras, cfg, GPUNum >= 0, Math.Max(GPUNum, 0), ref paddlex_model_type[0]);
            }
            IsLoaded = modelHandle != IntPtr.Zero;
            message = IsLoaded ? "" : $"推理库未能载入模型{model}";
            return IsLoaded;
        }

        /// <summary>
        /// 释放模型
        /// </summary>
        public void Close()
        {
            if (modelHandle != IntPtr.Zero)
            {
                PaddleHelper.DestructModel(modelHandle);
                modelHandle = IntPtr.Zero;
            }
            IsLoaded = false;
        }

        /// <summary>
        /// 缺陷明细：类别名取缺陷定义的显示名（无定义时为"NG"），点位为区域四角
        /// </summary>
        protected DefectDetail NewDetail(int classNo, PointRectangle rect, double probability, double area)
        {
            var detail = new DefectDetail { ClassNo = classNo, Rect = rect, Probability = probability, Area = area };
            detail.ClassName = defectList.FirstOrDefault(u => u.ClassNo == classNo)?.ShowName ?? "NG";
            detail.Points = new List<PointF>(rect.GetPoints());
            return detail;
        }
    }
}
