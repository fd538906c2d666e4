using Calnoren.Common.Base;
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace Calnoren.Device.Paddle
{
    public abstract partial class PaddleToolBase
    {
        /// <summary>
        /// A value of -1 means CPU.
        /// </summary>
        public int GPUNum {  get; set; }
        public string NetName { get; set; }
        public bool IsLoaded { get; set; } = false;

        internal IntPtr modelHandle { get; set; } = IntPtr.Zero;
        internal ColorPalette pal_8Indexed_0To255 = null;
        internal List<DefectDefinition> defectList;

        public abstract NetResult Run(byte[] imgData, int width, int height, int channel);
        /// <summary>
        /// Load passes it to the library, which writes the kind of a PaddleX model here.
        /// </summary>
        byte[] paddlex_model_type = new byte[10];

    }
}
