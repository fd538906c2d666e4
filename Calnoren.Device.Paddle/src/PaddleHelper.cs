using System;
using System.Runtime.InteropServices;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Paddle助手
    /// </summary>
    public static class PaddleHelper
    {
        /// <summary>
        /// 初始化模型
        /// </summary>
        /// <param name="model_type">模型类型</param>
        /// <param name="model_filename">模型名</param>
        /// <param name="params_filename">模型参数</param>
        /// <param name="cfg_file">模型配置名</param>
        /// <param name="use_gpu">是否使用GPU</param>
        /// <param name="gpu_id">GPU通道</param>
        /// <param name="paddlex_model_type">paddlex模型类型</param>
        [DllImport("model_infer.dll", EntryPoint = "InitModel")]
        public static extern IntPtr InitModel(
        string model_type,
        string model_filename,
        string params_filename,
        string cfg_file,
        bool use_gpu,
        int gpu_id,
        ref Byte paddlex_model_type);

        /// <summary>
        /// 初始化模型
        /// </summary>
        /// <param name="model_type">模型类型</param>
        /// <param name="model_filename">模型名</param>
        /// <param name="params_filename">模型参数</param>
        /// <param name="cfg_file">模型配置名</param>
        /// <param name="use_gpu">是否使用GPU</param>
        /// <param name="gpu_id">GPU通道</param>
        /// <param name="paddlex_model_type">paddlex模型类型</param>
        /// <param name="min_input_shape">模型最小输入尺寸</param>
        /// <param name="max_input_shape">模型最大输入尺寸</param>
        /// <param name="optim_input_shape">模型最优输入尺寸</param>
        /// <param name="precision">执行精度</param>
        /// <param name="min_subgraph_size">最小子图</param>
        [DllImport("model_infer.dll", EntryPoint = "InitModel_TRT")]
        public static extern IntPtr InitModel_TRT(string model_type, string model_filename, string params_filename, string cfg_file, bool use_gpu, int gpu_id, ref Byte paddlex_model_type, IntPtr min_input_shape, IntPtr max_input_shape, IntPtr optim_input_shape, Int32 precision, int min_subgraph_size);

        /// <summary>
        /// 检测执行
        /// </summary>
        [DllImport("model_infer.dll", EntryPoint = "Det_ModelPredict")]
        public static extern bool Det_ModelPredict(
            IntPtr model,
            byte[] img,
            Int32 W,
            Int32 H,
            Int32 C,
            IntPtr output,
            Int32[] BoxesNum,
            ref Byte label);

        /// <summary>
        /// 分割执行
        /// </summary>
        [DllImport("model_infer.dll", EntryPoint = "Seg_ModelPredict")]
        public static extern bool Seg_ModelPredict(
           IntPtr model,
           byte[] img,
           Int32 W,
           Int32 H,
           Int32 C,
           ref Byte output);

        /// <summary>
        /// 分类执行
        /// </summary>
        [DllImport("model_infer.dll", EntryPoint = "Cls_ModelPredict")]
        public static extern bool Cls_ModelPredict(
           IntPtr model,
           byte[] img,
           Int32 W,
           Int32 H,
           Int32 C,
           ref float score,
           ref byte category,
           ref Int32 category_id);

        /// <summary>
        /// 实例分割执行
        /// </summary>
        [DllImport("model_infer.dll", EntryPoint = "Mask_ModelPredict")]
        public static extern bool Mask_ModelPredict(
        IntPtr model,
        byte[] img,
        Int32 W,
        Int32 H,
        Int32 C,
        IntPtr output,
        ref Byte Mask_output,
        Int32[] BoxesNum,
        ref Byte label);

        /// <summary>
        /// 销毁模型
        /// </summary>
        [DllImport("model_infer.dll", EntryPoint = "DestructModel")]
        public static extern void DestructModel(IntPtr model);
    }
}
