/*
 * Converts images between System.Drawing bitmaps and HALCON images in both directions, choosing a
 * gray or colour path from the bitmap's bits per pixel or from the HALCON pixel type and channel
 * count. Bitmap memory is reached through LockBits, and pixels are copied in one block, row by row
 * or pixel by pixel, depending on whether the bitmap's padded stride matches the tight HALCON row
 * length. Non-byte HALCON images go through a false-colour rendering that rescales values into a
 * byte band, maps each byte to a blue-green-red ramp and can draw a height legend. The bitmap-side
 * converters turn exceptions into a null result; the dispatcher, stretch, copy and false-colour
 * methods let HALCON errors propagate.
 */
using Calnoren.Common.Helper;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Calnoren.Common.Base
{
    public static class HalconHelper
    {
        /// <summary>
        /// Picks the path from bits per pixel: 8-bit bitmaps go to the gray path, and any other
        /// size goes to the colour path, where LockBits delivers the pixels as 24-bit RGB (a 32-bit
        /// ARGB bitmap, for example, is read without its alpha).
        /// </summary>
        public static HalconDotNet.HImage ConvertBitmapToHImage(this Bitmap image)
        {
            if (Bitmap.GetPixelFormatSize(image.PixelFormat) == 8)
            {
                return Convert8GrayBitmapToHImage(image);
            }
            else
            {
                return ConvertRGBImageToHImage(image);
            }
        }
        /// <summary>
        /// 通过Scan0方式把Bitmap数据传给HImage
        /// </summary>
        /// <returns></returns>
        public static HalconDotNet.HImage ConvertRGBImageToHImage(this Bitmap bmp)
        {
            HalconDotNet.HImage hImage = new HalconDotNet.HImage();

            try
            {
                if (bmp == null)
                {
                    return null;
                }

                //锁定内存地址，直接进行内存转移
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);//Bitmap.LockBits方法的参数中用来指定需要锁定的矩形区域，如果是全部图片，则需要指定0,0,width,height；如果只是部分区域，则需要做相应调整
                // The lock requests a 24-bit layout, so the bytes handed over are always three
                // per pixel.
                BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                // Reads the locked buffer as interleaved "bgr" bytes, matching the byte order of
                // desktop 24-bit bitmaps; the alignment of 4 matches the padded bitmap rows and
                // 8 bits per channel describe one byte per sample.
                hImage.GenImageInterleaved(bitmapData.Scan0, "bgr", bmp.Width, bmp.Height, 4, "byte", bmp.Width, bmp.Height, 0, 0, 8, 0);
                // Scan0 is only valid while the lock holds, so unlocking comes after the HALCON
                // image has been generated from it.
                bmp.UnlockBits(bitmapData);
                return hImage;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static unsafe HalconDotNet.HImage Convert8GrayBitmapToHImage(this Bitmap bmp)
        {
            HalconDotNet.HImage hImage = new HalconDotNet.HImage();

            try
            {
                if (bmp == null)
                {
                    return null;
                }

                //锁定内存地址，直接进行内存转移
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);//Bitmap.LockBits方法的参数中用来指定需要锁定的矩形区域，如果是全部图片，则需要指定0,0,width,height；如果只是部分区域，则需要做相应调整
                // Only the raw index bytes are read and the palette is never consulted, so each
                // index is taken directly as a gray intensity.
                BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                // The target buffer is tight (width bytes per row), while the bitmap's stride is
                // padded to a multiple of 4; copying row by row drops that padding, e.g. width 10
                // gives stride 12 and 2 skipped bytes per row.
                byte[] pixels = new byte[bmp.Width * bmp.Height];
                for (int row = 0; row < bmp.Height; row++)
                {
                    Marshal.Copy(bitmapData.Scan0 + bitmapData.Stride * row, pixels, row * bmp.Width, bmp.Width);
                }
                // Pinning the managed array keeps the pointer valid while GenImage1 reads from it.
                fixed (byte* p = pixels)
                {
                    hImage.GenImage1("byte", bmp.Width, bmp.Height, (IntPtr)p);
                }
                bmp.UnlockBits(bitmapData);
                return hImage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Halcon HImage -> C# Image, include pixel format(int 1 or 3 channels, byte)
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Bitmap ConvertHImageToBitmap(this HalconDotNet.HImage hImage)
        {
            HTuple type;
            HOperatorSet.GetImageType(hImage, out type);

            // Any non-byte type, such as a 16-bit or real-valued image, is rendered with the
            // false-colour ramp instead of a plain gray or RGB bitmap.
            if (type.S=="byte")
            {
                // One channel gives an 8-bit indexed gray bitmap; any other channel count goes to
                // the three-channel RGB path.
                if (hImage.CountChannels().I == 1)
                {
                    return ConvertHImageTo8GrayBitmap(hImage);
                }
                else
                {
                    return ConvertHImageToRGBBitmap(hImage);
                }
            }
            else
            {
                return hImage.ConvertGrayImageToPesudoColorfulImage();
            }
        }

        /// <summary>
        /// 将Halcon Image 转化为C# Byte(8)Gray Image
        /// </summary>
        /// <param name="hImage"></param>
        /// <returns></returns>
        public static Bitmap ConvertHImageTo8GrayBitmap(this HalconDotNet.HImage hImage)
        {
            try
            {
                HOperatorSet.GetImagePointer1(hImage, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height);//获取指针
                Bitmap bitmap = new Bitmap(width.I, height.I, PixelFormat.Format8bppIndexed);
                ColorPalette palette = bitmap.Palette;
                // Maps palette index i to the gray colour (i, i, i), so the copied bytes display
                // as gray levels instead of an arbitrary palette.
                for (int i = 0; i <= 0xff; i++)
                {
                    //灰度图像调色板
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width.I, height.I), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                // When the width is a multiple of 4, the 8-bit stride equals the width, so source
                // and destination rows line up and a single copy of stride × height bytes
                // suffices; otherwise each row is copied on its own, with the source advancing by
                // width and the destination by stride.
                if (width.I % 4 == 0)
                {
                    StaticHelper.CopyMemory2(bitmapData.Scan0, (IntPtr)pointer, bitmapData.Stride * height.I);

                }
                else
                {
                    Parallel.For(0, height.I, i =>
                    {
                        StaticHelper.CopyMemory2(new IntPtr((long)bitmapData.Scan0 + bitmapData.Stride * i), new IntPtr((long)pointer + width.I * i), width.I);
                    });
                }
                bitmap.UnlockBits(bitmapData);
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public unsafe static Bitmap ConvertHImageToRGBBitmap(this HalconDotNet.HImage hImage)
        {
            try
            {
                // HALCON keeps the three channels as separate planes, each with its own pointer;
                // they are interleaved into the bitmap below.
                hImage.GetImagePointer3(out HTuple r, out HTuple g, out HTuple b, out HTuple t, out HTuple width, out HTuple height);
                Bitmap map = new Bitmap(width.I, height.I, PixelFormat.Format24bppRgb);
                BitmapData data = map.LockBits(new Rectangle(0, 0, width.I, height.I), ImageLockMode.ReadWrite, map.PixelFormat);
                byte* red = (byte*)r.L, blue = (byte*)b.L, green = (byte*)g.L;
                byte* buffer = (byte*)(void*)data.Scan0;
                int stride = data.Stride, columns = width.I;
                // One iteration per pixel: i / columns is the row and i % columns the column, e.g.
                // columns 10, stride 32, i 23 → row 2, column 3 → offset 2·32 + 9 = 73; bytes are
                // written blue, green, red because that is the in-memory order of a 24-bit bitmap.
                Parallel.For(0, height.I * width.I, (i) =>
                {
                    int offset = i / columns * stride + i % columns * 3;
                    buffer[offset] = blue[i];
                    buffer[offset + 1] = green[i];
                    buffer[offset + 2] = red[i];
                });
                map.UnlockBits(data);
                return map;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Works on a clone so the caller's image is not rescaled, then stretches the actual gray
        /// range linearly to 0..255, e.g. min 1000 and max 3000 give mult 0.1275 and add −127.5, so
        /// 1000 → 0 and 3000 → 255.
        /// </summary>
        public static Bitmap ConvertHImageTo16GrayBitmap(this HImage originHImage)
        {
            HImage hImage = originHImage.Clone();

            double minGray, maxGray, rangeGray;
            // A percentage of 0 takes the exact minimum and maximum over the image's domain,
            // without clipping any outliers.
            hImage.MinMaxGray(hImage.GetDomain(), 0, out minGray, out maxGray, out rangeGray);
            double mult = 255.0 / (maxGray - minGray);
            double add = -mult * minGray;
            hImage = hImage.ScaleImage(mult, add);
            hImage = hImage.ConvertImageType("byte");
            Bitmap result = ConvertHImageTo8GrayBitmap(hImage);
            hImage.Dispose();
            hImage = null;
            return result;
        }

        /// <summary>
        /// Each element is read as a double, one per position, in tuple order.
        /// </summary>
        public static List<double> HTupleToDouble(this HTuple tuple)
        {
            List<double> result = new List<double>();
            for (int i = 0; i < tuple.Length; i++)
            {
                result.Add(tuple[i].D);
            }
            return result;
        }

        /// <summary>
        /// Builds a new HImage from the object's channel pointers, keeping its pixel type; one
        /// channel uses GenImage1, and any other count uses GenImage3 with the first three channel
        /// pointers.
        /// </summary>
        public static HalconDotNet.HImage ConvertHObjectToHImage(this HalconDotNet.HObject obj)
        {
            HalconDotNet.HTuple channels;
            HOperatorSet.CountChannels(obj, out channels);
            HalconDotNet.HImage image = new HalconDotNet.HImage();
            if (channels.I == 1)
            {
                HalconDotNet.HTuple ptr, type, width, height;
                HOperatorSet.GetImagePointer1(obj, out ptr, out type, out width, out height);
                image.GenImage1((string)type, (int)width, (int)height, (IntPtr)ptr);
            }
            else
            {
                HalconDotNet.HTuple ptr1, ptr2, ptr3, type, width, height;
                HOperatorSet.GetImagePointer3(obj, out ptr1, out ptr2, out ptr3, out type, out width, out height);
                image.GenImage3((string)type, (int)width, (int)height, (IntPtr)ptr1, (IntPtr)ptr2, (IntPtr)ptr3);
            }
            return image;
        }
        /// <summary>
        /// 将灰度图转换为伪彩图（带高度提示版本）
        /// </summary>
        /// <param name="hImage">待转换HImage,无法直接转byte类型的HImage（浮点）</param>
        /// <param name="max">设定的变换最大值</param>
        /// <param name="min">设定的变换最小值</param>
        /// <param name="zoom">变换缩放比例</param>
        /// <returns></returns>
        public static unsafe Bitmap ConvertGrayImageToPesudoColorfulImage(this HImage hImage, double max = 0, double min = 0, double zoom = 1, bool isShowHeightTip = false, int zResolution = 100000)
        {
            int width, height;
            hImage.GetImageSize(out width, out height);
            // A rectangle covering the whole image, so the min/max statistics ignore any smaller
            // domain the image may have.
            HRegion halconRegion = new HRegion(0.0, 0.0, height, width);//全区域

            // A percentage of 3 drops the outer 3% of the histogram at each end, so isolated
            // extreme values do not stretch the range.
            hImage.MinMaxGray(halconRegion, 3, out double min1, out double max1, out double range);
            // A value of 0 for max or min means "use the measured value", so an explicit bound of
            // exactly 0 cannot be requested.
            if (max == 0)
            {
                max = max1;//用灰度最大值代表z轴的最大值
            }
            if (min == 0)
            {
                min = min1;//用灰度最小值代表z轴的最小值
            }
            // With zoom 1 the range min..max maps linearly onto 10..245, e.g. min 0 and max 47
            // give mult 5 and add 10; keeping values above 0 matters because byte 0 is painted
            // white by the colour ramp.
            double mult = 235.0 /(zoom*(max - min));
            double add = -mult * min *zoom + 10;
            HObject scaledImage;
            HOperatorSet.ScaleImage(hImage, out scaledImage, mult, add);//缩放后向上偏移10个像素，确保z轴显示是彩色的
            HOperatorSet.ConvertImageType(scaledImage, out scaledImage, "byte");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Bitmap map = null;

            //获取指针
            HOperatorSet.GetImagePointer1(scaledImage, out HTuple ptr, out HTuple type, out HTuple width2, out HTuple height2);

            map = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = map.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, map.PixelFormat);
            byte* buffer = (byte*)(void*)data.Scan0;
            byte* data1 = (byte*)ptr.L;
            // A width that is not a multiple of 4 leaves padding at the end of each bitmap row, so
            // the source is indexed by h·width + w and the destination by h·stride + w·3;
            // otherwise 3·width is already a multiple of 4, the stride is exactly 3·width (width 8
            // → stride 24), and pixel i lands at i·3.
            if (width % 4 != 0)
            {
                Parallel.For(0, height, (h) =>
                {
                    Parallel.For(0, width, (w) =>
                    {
                        byte gray = data1[h * width + w];
                        byte[] color = ConvertByteToColorfulArray(gray);
                        buffer[h * data.Stride + w * 3] = color[0];
                        buffer[h * data.Stride + w * 3 + 1] = color[1];
                        buffer[h * data.Stride + w * 3 + 2] = color[2];
                    });

                });
            }
            else
            {
                Parallel.For(0, width * height, (i) =>
                {
                    byte gray = data1[i];
                    byte[] color = ConvertByteToColorfulArray(gray);
                    buffer[i * 3] = color[0];
                    buffer[i * 3 + 1] = color[1];
                    buffer[i * 3 + 2] = color[2];
                });
            }
            map.UnlockBits(data);
            if (isShowHeightTip)
            {
                #region 添加增加辅助信息
                // Each sample byte is turned back into a height by inverting the scaling, (u −
                // add) / mult, and dividing by zResolution; e.g. mult 5, add 10 and zResolution
                // 100000 turn u 255 into 49 / 500000 = 0.000098.
                List<byte> byteSections = new List<byte>() { 5, 30, 60, 90, 120, 150, 180, 210, 240, 255 };
                Dictionary<double, Color> colorSections = byteSections.ToDictionary(u => (u - add) / (mult * zResolution), u =>
                {
                    byte[] result = ConvertByteToColorfulArray(u);
                    // The ramp returns blue, green, red, so the bytes are reversed into FromArgb's
                    // red, green, blue order.
                    return Color.FromArgb(result[2], result[1], result[0]);
                });
                using (Graphics graphics = Graphics.FromImage(map))
                {
                    // The ten legend boxes together take one fifth of the image height, e.g.
                    // height 1000 → 20 px per box and a 15 px font.
                    int heightPerSection = map.Height / (5 * colorSections.Count);
                    Font font = new Font("宋体", (int)(heightPerSection * 0.75), GraphicsUnit.Pixel);
                    string tipStr = colorSections.ElementAt(0).Key.ToString("f3");
                    SizeF strSize = graphics.MeasureString(tipStr, font);
                    // Every box uses 1.5 times the width of the first label, measured once, and
                    // each label is centred using that same measurement.
                    int width1 = (int)(strSize.Width * 1.5);
                    int x = 0, y = 0;
                    foreach (var item in colorSections)
                    {
                        graphics.FillRectangle(new SolidBrush(item.Value), x, y, width1, heightPerSection);
                        graphics.DrawString(item.Key.ToString("f3"), font, new SolidBrush(Color.White), x + (width1 - strSize.Width) / 2, y + (heightPerSection - strSize.Height) / 2);
                        y = y + heightPerSection;
                    }
                }
                #endregion
            }
            if (scaledImage != null)
            {
                scaledImage.Dispose();
            }
            scaledImage = null;
            sw.Stop();
            return map;
        }
        /// <summary>
        /// Returns bytes in blue, green, red order: 0 is white; 1–63 runs from light cyan toward
        /// blue; 64–127 from blue to green; 128–191 from green to yellow; 192–255 from yellow to
        /// red. E.g. gray 100 gives blue 110, green 146, red 0.
        /// </summary>
        private static unsafe byte[] ConvertByteToColorfulArray(byte gray)
        {
            byte[] result = new byte[3];
            if (gray == 0)
            {
                result[2] = 255;
                result[1] = 255;
                result[0] = 255;
            }
            if (gray > 0 && gray <= 63)
            {
                result[2] = 0;
                result[1] = (byte)(254 - 4 * gray);
                result[0] = 255;
            }
            if (gray >= 64 && gray <= 127)
            {
                result[2] = 0;
                result[1] = (byte)(4 * gray - 254);
                result[0] = (byte)(510 - 4 * gray);
            }
            if (gray >= 128 && gray <= 191)
            {
                result[2] = (byte)(4 * gray - 510);
                result[1] = 255;
                result[0] = 0;
            }
            if (gray >= 192 && gray <= 255)
            {
                result[2] = 255;
                result[1] = (byte)(1022 - 4 * gray);
                result[0] = 0;
            }
            return result;
        }
    }
}
