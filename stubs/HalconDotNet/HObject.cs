// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        internal readonly List<Iconic> Items = new List<Iconic>();

        public HObject() { }

        internal HObject(IEnumerable<Iconic> items)
        {
            Items.AddRange(items);
        }

        public int CountObj()
        {
            lock (Items) return Items.Count;
        }

        public void Dispose()
        {
            lock (Items)
            {
                foreach (var item in Items) item.Free();
                Items.Clear();
            }
        }

        internal List<T> All<T>(string what) where T : Iconic
        {
            lock (Items)
            {
                if (Items.Count == 0)
                    throw new HalconException($"object holds no {what} (not initialised or disposed)");
                return Items.Select(i => i as T ?? throw new HalconException($"object is not a {what}")).ToList();
            }
        }
    }

    public class HRegion : HObject
    {
        public HRegion(double row1, double column1, double row2, double column2)
            : base(new[] { RegionData.Rectangle(R(row1), R(column1), R(row2), R(column2)) }) { }

        internal HRegion(RegionData region) : base(new[] { region }) { }

        private static int R(double v) => (int)Math.Floor(v + 0.5);
    }

    public class HImage : HObject
    {
        public HImage() { }

        internal HImage(ImageData image) : base(new[] { image }) { }

        internal ImageData Data => All<ImageData>("image")[0];

        private void Set(ImageData image)
        {
            Dispose();
            lock (Items) Items.Add(image);
        }

        public void GenImage1(string type, int width, int height, IntPtr pixelPointer)
        {
            var img = new ImageData(type, width, height, 1);
            img.CopyFrom(0, pixelPointer);
            Set(img);
        }

        public void GenImage3(string type, int width, int height, IntPtr pixelPointerRed, IntPtr pixelPointerGreen, IntPtr pixelPointerBlue)
        {
            var img = new ImageData(type, width, height, 3);
            img.CopyFrom(0, pixelPointerRed);
            img.CopyFrom(1, pixelPointerGreen);
            img.CopyFrom(2, pixelPointerBlue);
            Set(img);
        }

        public void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight, int alignment,
            string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift)
        {
            int bpp;
            int[] offsets;
            switch (colorFormat)
            {
                case "rgb": bpp = 3; offsets = new[] { 0, 1, 2 }; break;
                case "bgr": bpp = 3; offsets = new[] { 2, 1, 0 }; break;
                case "rgbx": bpp = 4; offsets = new[] { 0, 1, 2 }; break;
                case "bgrx": bpp = 4; offsets = new[] { 2, 1, 0 }; break;
                case "xrgb": bpp = 4; offsets = new[] { 1, 2, 3 }; break;
                case "xbgr": bpp = 4; offsets = new[] { 3, 2, 1 }; break;
                default: throw new HalconException($"colour format '{colorFormat}' is not supported");
            }
            // This stub reads only 8-bit byte data in the six colour formats above; HALCON also
            // accepts other types and formats, which throw here.
            if (type != "byte" || (bitsPerChannel != -1 && bitsPerChannel != 8))
                throw new HalconException("only 8-bit byte interleaved images are supported");
            if (pixelPointer == IntPtr.Zero)
                throw new HalconException("null pixel pointer");
            if (imageWidth <= 0) imageWidth = originalWidth;
            if (imageHeight <= 0) imageHeight = originalHeight;
            if (startRow < 0 || startColumn < 0 || startRow + imageHeight > originalHeight || startColumn + imageWidth > originalWidth)
                throw new HalconException("image part lies outside the original image");
            int stride = originalWidth * bpp;
            if (alignment > 1)
                stride = (stride + alignment - 1) / alignment * alignment;
            var img = new ImageData("byte", imageWidth, imageHeight, 3);
            var planes = img.Planes.Cast<byte[]>().ToArray();
            var row = new byte[imageWidth * bpp];
            for (int r = 0; r < imageHeight; r++)
            {
                System.Runtime.InteropServices.Marshal.Copy(
                    new IntPtr(pixelPointer.ToInt64() + (long)(startRow + r) * stride + (long)startColumn * bpp), row, 0, row.Length);
                for (int c = 0; c < imageWidth; c++)
                    for (int k = 0; k < 3; k++)
                        planes[k][r * imageWidth + c] = row[c * bpp + offsets[k]];
            }
            Set(img);
        }

        public HTuple CountChannels() => HTuple.Of(Data.Channels);

        public void GetImagePointer3(out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height)
        {
            HOperatorSet.GetImagePointer3(this, out pointerRed, out pointerGreen, out pointerBlue, out type, out width, out height);
        }

        public void GetImageSize(out int width, out int height)
        {
            var d = Data;
            width = d.Width;
            height = d.Height;
        }

        public HImage Clone() => new HImage((ImageData)Data.Copy());

        public HImage CopyImage() => new HImage((ImageData)Data.Copy());

        /// <summary>
        /// In this stub the domain is always the full image; HALCON returns the image's own domain,
        /// which a reduced image narrows.
        /// </summary>
        public HRegion GetDomain()
        {
            var d = Data;
            return new HRegion(RegionData.Rectangle(0, 0, d.Height - 1, d.Width - 1));
        }

        public void MinMaxGray(HRegion regions, double percent, out double min, out double max, out double range)
        {
            Data.MinMax(regions.All<RegionData>("region")[0], percent, out min, out max);
            range = max - min;
        }

        public HImage ScaleImage(double mult, double add)
        {
            var d = Data;
            return new HImage(d.Convert(d.Type, g => g * mult + add));
        }

        public HImage ConvertImageType(string newType) => new HImage(Data.Convert(newType));

        public HImage Compose2(HImage image2) => new HImage(ImageData.Compose(Data, image2.Data));

        public HImage AccessChannel(int channel) => new HImage(Data.Channel(channel - 1));

        /// <summary>
        /// This stub ignores fillColor; HALCON fills pixels outside the domain with it.
        /// </summary>
        public void WriteImage(string format, int fillColor, string fileName) => ImageFile.Write(Data, format, fileName);
    }
}
