/*
 * Gathers unrelated extension helpers used across the program: packing integers into bytes and
 * 16-bit words, copying objects by JSON or by reflection, copying raw bitmaps and mapping gray to
 * color, reading dynamic properties, looking up WinForms controls and collecting defect names. The
 * methods share no state; the only link is that CopyBitmap does its pixel copy through
 * CopyMemory2. IntToBytes and BytesToInt with HtL true are a big-endian pair. An int split into
 * words by ParseIntToUnsignShortList and rebuilt by ParseUnsignShortListToInt with the same HtL
 * comes back unchanged: for any int with bitNum 2, and for -32768 to 32767 with bitNum 1.
 */
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace Calnoren.Common.Helper
{
    public static class StaticHelper
    {
        /// <summary>
        /// Copies size bytes from source to dest through kernel32, so Windows only; CopyMemory2
        /// does the same on every platform.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi)]
        public static extern long CopyMemory(IntPtr dest, IntPtr source, int size);


        /// <summary>
        /// int型转Byte[]
        /// </summary>
        /// <param name="number"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Byte[] IntToBytes(this int number, int size = 2)
        {
            // Writes the number big-endian into exactly size bytes; for size up to 4 only the low
            // size*8 bits are kept. For example, 258 with size 2 gives {0x01, 0x02}, and with size
            // 1 gives {0x02}.
            Byte[] bytes = new Byte[size];
            int _i = size;
            while (_i > 0)
            {
                bytes[size - _i] = (Byte)((number >> (_i - 1) * 8) & 0xff); //将任意整数逐Byte倒排为16进制 
                _i--;
            }
            return bytes;
        }

        /// <summary>
        /// Byte[]解析成int
        /// </summary>
        /// <param name="data"></param>
        /// <param name="HtL"></param>
        /// <returns></returns>
        public static int BytesToInt(this Byte[] data, bool HtL = true)
        {
            // With HtL true the last byte is least significant (big-endian), so {0x01, 0x02} gives
            // 258; with HtL false the first byte is least significant and the same array gives
            // 513. An empty array gives 0, and four bytes with a high top byte give a negative
            // int.
            int result = 0;
            for (int i = 0; i < data.Length; i++)
            {
                int x = i;
                if (HtL)
                {
                    x = data.Length - 1 - i;
                }
                result = result + (data[x] << (8 * i));
            }
            return result;
        }

        /// <summary>
        /// int型转无符号2字节形式,读取用
        /// </summary>
        /// <param name="num"></param>
        /// <param name="bitNum">1,2</param>
        /// <param name="HtL"></param>
        /// <returns></returns>
        public static List<UInt16> ParseIntToUnsignShortList(this Int32 num, Int32 bitNum = 2, Boolean HtL = false)
        {
            // bitNum 2 splits the int into its high and low 16 bits, reading it as unsigned so
            // negatives keep their bit pattern. For example, 0x00010002 gives high 1 and low 2,
            // returned as {2, 1} by default (low word first) or {1, 2} with HtL true. Any other
            // bitNum returns one word.
            if (bitNum == 2)
            {
                UInt16 num1 = (UInt16)((UInt32)num >> 16);
                UInt16 num2 = (UInt16)num;
                if (HtL)
                {
                    return new List<UInt16> { num1, num2 };
                }
                else
                {
                    return new List<UInt16> { num2, num1 };
                }
            }
            else
            {
                // Single-word mode stores negatives as 16-bit two's complement: -1 becomes 65535.
                if (num < 0)
                {
                    num = 65536 + num;
                }
                return new List<UInt16> { (UInt16)(num) };
            }
        }

        /// <summary>
        /// 将int型队列列表转无符号2字节形式，写入用
        /// </summary>
        /// <param name="list"></param>
        /// <param name="bitNum">1:真值表示，2:二进制表示(低16位，高16位)</param>
        /// <param name="HtL"></param>
        /// <returns></returns>
        public static List<UInt16> ParseIntToUnsignShortList(this List<int> list, Int32 bitNum = 2, Boolean HtL = false)
        {
            // Each int contributes its words in list order, so with bitNum 2 the result is twice
            // the input length.
            return list.SelectMany(u => u.ParseIntToUnsignShortList(bitNum, HtL)).ToList();
        }

        /// <summary>
        /// 将2字节型列表转Int型,读取用
        /// </summary>
        /// <param name="numList"></param>
        /// <param name="bitNum">1:真值表示，2:二进制表示(低16位，高16位)</param>
        /// <param name="HtL">true:高16位在前,一般用false,低16位在前</param>
        /// <returns></returns>
        public static List<int> ParseUnsignShortListToInt(this List<int> numList, int bitNum = 2, bool HtL = false)
        {
            // bitNum 1 reads each value as a signed 16-bit word: 65535 becomes -1 and 32768
            // becomes -32768, while 0 to 32767 pass through.
            if (bitNum == 1)
            {
                return numList.ConvertAll(n =>
                {
                    int num = n;
                    if (num > 32767)
                    {
                        num = num - 65535 - 1;
                    }
                    return num;
                });

            }
            else
            {
                List<int> intList = new List<int>();
                // Any other bitNum combines consecutive pairs, so the list needs an even count; an
                // odd count reads one past the end and throws. With HtL false, {2, 1} yields (1 <<
                // 16) | 2 = 65538.
                for (int i = 0; i < numList.Count; i += 2)
                {
                    int num1 = HtL ? numList[i] : numList[i + 1];
                    int num2 = HtL ? numList[i + 1] : numList[i];
                    intList.Add((num1 << 16) | num2);
                }
                return intList;
            }
        }

        public static T DeepSerializeClone<T>(this T t)
        {
            // Copies by a Json.NET round trip with default settings, so only what the serializer
            // writes (public properties and fields) survives, and the result shares no object
            // references with the original.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(t));
        }

        /// <summary>
        /// 类属性值赋值
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="destT"></param>
        /// <param name="sourceT"></param>
        /// <param name="exceptionProps">排除的属性名</param>
        public static void DataFrom<T1, T2>(this T1 destT, T2 sourceT, List<string>? exceptionProps = null)
            where T1 : class
            where T2 : class
        {
            // With a null source the method returns before copying anything.
            if (sourceT == null)
            {
                destT = null;
                return;
            }
            // Properties come from the runtime types, so derived-class properties take part.
            // Matching is by exact name only, and a same-named property of an incompatible type
            // makes SetValue throw.
            PropertyInfo[] props = destT.GetType().GetProperties();
            PropertyInfo[] propSource = sourceT.GetType().GetProperties();

            Array.ForEach(props, prop =>
            {
                if (exceptionProps == null || !exceptionProps.Contains(prop.Name))
                {
                    if (prop.CanWrite)
                    {
                        PropertyInfo? src = propSource.FirstOrDefault(p => p.Name == prop.Name);
                        if (src != null && src.CanRead)
                        {
                            // Values are assigned as they are, so reference-type properties end up
                            // pointing to the same objects in both instances.
                            prop.SetValue(destT, src.GetValue(sourceT));
                        }
                    }
                }
            });

        }

        /// <summary>
        /// 拷贝内存
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="source"></param>
        /// <param name="size"></param>
        public static unsafe void CopyMemory2(IntPtr dest, IntPtr source, int size)
        {
            // Passing size as both the copy length and the destination size means MemoryCopy's
            // size check always passes, so the caller alone must make sure both regions hold at
            // least size bytes.
            byte* sourcePtr = (byte*)source;
            byte* destPtr = (byte*)dest;
            Buffer.MemoryCopy(sourcePtr, destPtr, size, size);
        }

        /// <summary>
        /// 拷贝Bitmap
        /// </summary>
        /// <param name="source"></param>
        public static Bitmap CopyBitmap(this Bitmap source)
        {
            Bitmap bmp_dest;
            // The copy gets the same size and pixel format. For indexed formats it receives a
            // gray-ramp palette (entry i is i, i, i) rather than the source's palette, so a
            // color-indexed source comes out as gray.
            if (!source.PixelFormat.ToString().Contains("Indexed"))
            {
                bmp_dest = new Bitmap(source.Width, source.Height, source.PixelFormat);
            }
            else
            {
                //灰度图指定调色板，可以正常保存
                bmp_dest = new Bitmap(source.Width, source.Height, source.PixelFormat);
                // Palette returns a copy, so the edited entries only take effect when it is
                // assigned back below.
                var pal = bmp_dest.Palette;
                for (int i = 0; i < 256; i++)
                {
                    pal.Entries[i] = Color.FromArgb(i, i, i);
                }
                bmp_dest.Palette = pal;
            }

            Rectangle rect_src = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData srcBmpData = source.LockBits(rect_src,
                ImageLockMode.ReadOnly, source.PixelFormat);
            Rectangle rect_dest = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData tarBmpData = bmp_dest.LockBits(rect_dest,
                ImageLockMode.ReadWrite, source.PixelFormat);

            // Both buffers have the same width, height and format, so their strides match and one
            // block copy of Stride * Height bytes moves every row, padding included.
            CopyMemory2(tarBmpData.Scan0, srcBmpData.Scan0, srcBmpData.Stride * srcBmpData.Height);

            // Each bitmap stays locked until the copy finishes, and unlocking hands its pixel data
            // back to GDI+.
            bmp_dest.UnlockBits(tarBmpData);
            source.UnlockBits(srcBmpData);
            return bmp_dest;


        }


        /// <summary>
        /// 将灰度图转换为不同颜色的彩图
        /// </summary>
        /// <param name="src"></param>
        /// <param name="indexColorDict"></param>
        /// <returns></returns>
        public static unsafe Bitmap GrayMapToColorMap(this Bitmap src, Dictionary<int, Color>? indexColorDict = null)
        {
            try
            {
                Bitmap? flowBmp = new Bitmap(src.Width, src.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var height = flowBmp.Height;
                var destWidth = flowBmp.Width;
                System.Drawing.Rectangle rect = new Rectangle(0, 0, destWidth, height);
                BitmapData bitmapData = flowBmp.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                BitmapData bitSrcmapData = src.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

                int strideDest = bitmapData.Stride;
                int strideSrc = bitSrcmapData.Stride;

                unsafe
                {
                    //备用图指针
                    byte* pDest = (byte*)bitmapData.Scan0.ToPointer();
                    byte* pSrc = (byte*)bitSrcmapData.Scan0.ToPointer();
                    //针对彩色图的处理，是按照BGR顺序存储的。
                    Parallel.For(0, height, y =>
                    {
                        // Rows and columns run in parallel; each pixel writes only its own four
                        // output bytes, so no two iterations touch the same memory.
                        Parallel.For(0, destWidth, x =>
                        {
                            // The source is read as one byte per pixel. Values 0 to 63 are
                            // painted, and everything else becomes transparent white. For example,
                            // byte 10 with the map {10: Color.Blue} writes 255, 0, 0, 100, while
                            // byte 200 writes 255, 255, 255, 0.
                            int index = pSrc[y * strideSrc + x];
                            int index2 = y * strideDest + x * 4;
                            if (index >= 0 && index <= 63)
                            {
                                // Index values missing from the map, or every index when no map is
                                // given, fall back to red.
                                Color color = Color.Red;
                                if (indexColorDict != null && indexColorDict.ContainsKey(index))
                                {
                                    color = indexColorDict[index];
                                }
                                // Format32bppArgb is stored in memory as B, G, R, A, so byte 0
                                // gets color.B and byte 2 gets color.R.
                                byte red = color.R; byte green = color.G; byte blue = color.B;

                                pDest[index2] = blue;
                                pDest[index2 + 1] = green;
                                pDest[index2 + 2] = red;
                                // Painted pixels get alpha 100 of 255, so the result is partly
                                // see-through when drawn over another image.
                                pDest[index2 + 3] = 100;
                            }
                            else
                            {
                                pDest[index2] = 255;
                                pDest[index2 + 1] = 255;
                                pDest[index2 + 2] = 255;
                                pDest[index2 + 3] = 0;
                            }


                        });
                    });
                }

                flowBmp.UnlockBits(bitmapData);
                src.UnlockBits(bitSrcmapData);
                return flowBmp;
            }
            catch (Exception ex)
            {
                // Any failure, including a source that cannot be locked as 8bpp indexed, yields
                // null instead of an exception.
                return null;
            }
        }

        public static void SaveImageWithElements(this Bitmap image, List<IShapeElement> eleList, string fileName)
        {
            using Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);

            // Drawing onto a fresh 24-bit bitmap flattens the image, dropping any alpha, before
            // the elements are painted over it.
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(image, 0, 0);

                if (eleList != null)
                {
                    eleList.ForEach(e =>
                    {
                        // Each element's state is set to Normal on the caller's own objects and
                        // stays that way after the save.
                        e.State = EnumHelper.ElementState.Normal;
                        e.Draw(g);
                    });
                }
            }
            // Always saved as JPEG, whatever extension fileName has.
            bitmap.Save(fileName, ImageFormat.Jpeg);
        }

        /// <summary>
        /// ObservableCollection降序排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        public static void Sort<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection) where T : IComparable<T>
        {
            // Orders descending by CompareTo, then moves items into place one at a time, so the
            // collection raises Move notifications rather than being replaced. For example, [1, 3,
            // 2] becomes [3, 1, 2] after i = 0 and [3, 2, 1] after i = 1.
            List<T> sortedList = collection.OrderByDescending(x => x).ToList();
            // IndexOf searches only the unsorted tail from i onward, using Equals, and the offset
            // is shifted back by i. Each step copies that tail, so the cost grows with the square
            // of the count.
            for (int i = 0; i < sortedList.Count(); i++)
                collection.Move(collection.Skip(i).ToList().IndexOf(sortedList[i]) + i, i);
        }

        public static int ToInt(this object obj)
        {
            // Converts through bool: true, nonzero numbers and the string "True" give 1, while
            // null, zero and false give 0. A string such as "1" throws FormatException.
            return Convert.ToBoolean(obj) ? 1 : 0;
        }

        public static bool ToBool(this object obj)
        {
            // Only a value converting to exactly 1 is true, so 2 gives false; null converts to 0
            // and gives false.
            return Convert.ToInt32(obj) == 1 ? true : false;
        }

        public static object? GetProperty(this object o, string member)
        {
            if (o == null) throw new ArgumentNullException("o");
            if (member == null) throw new ArgumentNullException("member");

            Type scope = o.GetType();
            // Dynamic objects such as ExpandoObject have no reflected property for their members,
            // so the member is bound through the C# runtime binder instead.
            IDynamicMetaObjectProvider? provider = o as IDynamicMetaObjectProvider;
            if (provider != null)
            {
                var param = System.Linq.Expressions.Expression.Parameter(typeof(object));
                var mobj = provider.GetMetaObject(param);
                var binder = (GetMemberBinder)Microsoft.CSharp.RuntimeBinder.Binder.GetMember(Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, member, scope, new[] { Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null) });
                var ret = mobj.BindGetMember(binder);
                // The block defines CallSiteBinder.UpdateLabel because the expression produced by
                // the binder may jump to it; the lambda is compiled anew on every call.
                var final = System.Linq.Expressions.Expression.Block(
                    System.Linq.Expressions.Expression.Label(CallSiteBinder.UpdateLabel),
                    ret.Expression
                );
                var lambda = System.Linq.Expressions.Expression.Lambda(final, param);
                var del = lambda.Compile();
                return del.DynamicInvoke(o);
            }
            else
            {
                // Ordinary objects are read by reflection, matching only public instance
                // properties. A missing name makes GetProperty return null, so GetValue then
                // throws NullReferenceException.
                return o.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance).GetValue(o, null);
            }
        }

        public static Control? GetChildControlByName(this Control control, string childName)
        {
            // Searches depth-first, checking each control before its children, and returns the
            // first match, which can be the starting control itself; returns null when nothing
            // matches.
            if (control.Name == childName) return control;
            else
            {
                if (control.Controls.Count > 0)
                {
                    foreach (Control ctl in control.Controls)
                    {
                        Control cc = GetChildControlByName(ctl, childName);
                        if (cc != null) return cc;
                    }
                    return null;
                }
                else
                {
                    return null;
                }
            }
        }

        public static List<string> GetDefectDescList(this List<DetectResult> results)
        {
            // Collects class names from details that are neither abandoned nor OK, under net
            // results that are neither abandoned nor OK, under results that are not OK.
            List<string> defectDescList = results.Where(u => u.ResultState != EnumHelper.ResultState.OK)
                .SelectMany(u => u.NetResults.Where(m => !m.IsAbandoned && m.CurResult != EnumHelper.ResultState.OK)
                .SelectMany(m => m.DetectDetails.Where(n => !n.IsAbandoned && n.FinalResult != EnumHelper.ResultState.OK)
                .Select(n => n.ClassName))).ToList();
            // Adds the codes of specs whose MeasureResult is not true, taken from the same non-OK
            // results.
            defectDescList.AddRange(results.Where(u => u.ResultState != EnumHelper.ResultState.OK)
                .SelectMany(u => u.Specs.Where(m => m.MeasureResult != true)
                .Select(n => n.Code)));
            // Duplicates from both sources collapse to one entry.
            return defectDescList.Distinct().ToList();
        }
    }
}
