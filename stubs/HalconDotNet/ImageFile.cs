// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    internal static class ImageFile
    {
        /// <summary>
        /// Only BMP, PNG, JPEG and TIFF are written, and only the first word of the format is read,
        /// so a quality such as the 80 in 'jpeg 80' is ignored, unlike HALCON.
        /// </summary>
        public static void Write(ImageData img, string format, string fileName)
        {
            string fmt = (format ?? "").Trim().Split(' ')[0].ToLowerInvariant();
            string ext;
            ImageFormat gdi;
            switch (fmt)
            {
                case "bmp": ext = "bmp"; gdi = ImageFormat.Bmp; break;
                case "png": ext = "png"; gdi = ImageFormat.Png; break;
                case "jpeg":
                case "jpg": ext = "jpg"; gdi = ImageFormat.Jpeg; break;
                case "tiff":
                case "tif": ext = "tif"; gdi = ImageFormat.Tiff; break;
                default: throw new HalconException($"image format '{format}' is not supported");
            }
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                fileName += "." + ext;
            // Non-byte images are written only as one-channel TIFF, and other combinations throw.
            if (img.Type != "byte" || (ext == "tif" && img.Channels == 1))
            {
                if (ext != "tif" || img.Channels != 1)
                    throw new HalconException($"format '{fmt}' cannot hold a {img.Channels}-channel '{img.Type}' image");
                WriteTiff(img, fileName);
                return;
            }
            if (img.Channels != 1 && img.Channels != 3)
                throw new HalconException($"cannot write a {img.Channels}-channel image as '{fmt}'");
            bool gray = img.Channels == 1 && gdi != ImageFormat.Jpeg;
            using (var bmp = new Bitmap(img.Width, img.Height, gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb))
            {
                if (gray)
                {
                    var palette = bmp.Palette;
                    for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                    bmp.Palette = palette;
                }
                var data = bmp.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                var planes = img.Planes.Cast<byte[]>().ToArray();
                var row = new byte[gray ? img.Width : img.Width * 3];
                for (int r = 0; r < img.Height; r++)
                {
                    int o = r * img.Width;
                    if (gray)
                        Array.Copy(planes[0], o, row, 0, img.Width);
                    else
                        for (int c = 0; c < img.Width; c++)
                        {
                            row[c * 3] = planes[img.Channels == 3 ? 2 : 0][o + c];
                            row[c * 3 + 1] = planes[img.Channels == 3 ? 1 : 0][o + c];
                            row[c * 3 + 2] = planes[0][o + c];
                        }
                    Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)r * data.Stride), row.Length);
                }
                bmp.UnlockBits(data);
                bmp.Save(fileName, gdi);
            }
        }

        private static void WriteTiff(ImageData img, string fileName)
        {
            int bytes = img.Planes[0] is byte[] ? 1 : img.Planes[0] is short[] ? 2 : 4;
            int sampleFormat = img.Type == "real" ? 3 : img.Type == "uint2" || img.Type == "byte" ? 1 : 2;
            int dataLength = img.Count * bytes;
            var tags = new (ushort tag, ushort type, int value)[]
            {
                (256, 4, img.Width), (257, 4, img.Height), (258, 3, bytes * 8), (259, 3, 1), (262, 3, 1),
                (273, 4, 8), (277, 3, 1), (278, 4, img.Height), (279, 4, dataLength), (284, 3, 1), (339, 3, sampleFormat),
            };
            using (var w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write((byte)'I');
                w.Write((byte)'I');
                w.Write((ushort)42);
                w.Write(8 + dataLength + dataLength % 2);
                if (img.Planes[0] is byte[] b)
                    w.Write(b, 0, img.Count);
                else
                    for (int i = 0; i < img.Count; i++)
                        switch (img.Planes[0])
                        {
                            case short[] s: w.Write(s[i]); break;
                            case int[] n: w.Write(n[i]); break;
                            case float[] f: w.Write(f[i]); break;
                        }
                if (dataLength % 2 == 1) w.Write((byte)0);
                w.Write((ushort)tags.Length);
                foreach (var t in tags)
                {
                    w.Write(t.tag);
                    w.Write(t.type);
                    w.Write(1);
                    if (t.type == 3)
                    {
                        w.Write((ushort)t.value);
                        w.Write((ushort)0);
                    }
                    else
                        w.Write(t.value);
                }
                w.Write(0);
            }
        }
    }
}
