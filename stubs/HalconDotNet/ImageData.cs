// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
using System.Runtime.InteropServices;
using System.Threading;

namespace HalconDotNet
{
    internal abstract class Iconic
    {
        public abstract Iconic Copy();

        public virtual void Free() { }
    }

    internal sealed class ImageData : Iconic
    {
        public readonly string Type;
        public readonly int Width, Height;
        public readonly Array[] Planes;
        private readonly GCHandle[] _pins;
        private int _freed;

        public ImageData(string type, int width, int height, int channels)
        {
            if (width <= 0 || height <= 0)
                throw new HalconException($"invalid image size {width} x {height}");
            Type = type;
            Width = width;
            Height = height;
            Planes = new Array[channels];
            _pins = new GCHandle[channels];
            for (int ch = 0; ch < channels; ch++)
            {
                Planes[ch] = NewPlane(type, width * height);
                _pins[ch] = GCHandle.Alloc(Planes[ch], GCHandleType.Pinned);
            }
        }

        ~ImageData()
        {
            Free();
        }

        public int Channels => Planes.Length;

        public int Count => Width * Height;

        /// <summary>
        /// Only byte, uint2, int2, int4 and real are supported here, while HALCON also has pixel
        /// types such as int1, complex and direction.
        /// </summary>
        private static Array NewPlane(string type, int n)
        {
            switch (type)
            {
                case "byte": return new byte[n];
                case "uint2":
                case "int2": return new short[n];
                case "int4": return new int[n];
                case "real": return new float[n];
                default: throw new HalconException($"image type '{type}' is not supported");
            }
        }

        public IntPtr Pointer(int ch)
        {
            if (_freed != 0)
                throw new HalconException("image has been disposed");
            return _pins[ch].AddrOfPinnedObject();
        }

        public void CopyFrom(int ch, IntPtr src)
        {
            if (src == IntPtr.Zero)
                throw new HalconException("null pixel pointer");
            switch (Planes[ch])
            {
                case byte[] b: Marshal.Copy(src, b, 0, b.Length); break;
                case short[] s: Marshal.Copy(src, s, 0, s.Length); break;
                case int[] n: Marshal.Copy(src, n, 0, n.Length); break;
                case float[] f: Marshal.Copy(src, f, 0, f.Length); break;
            }
        }

        public double Get(int ch, int i)
        {
            switch (Planes[ch])
            {
                case byte[] b: return b[i];
                case short[] s: return Type == "uint2" ? (ushort)s[i] : s[i];
                case int[] n: return n[i];
                default: return ((float[])Planes[ch])[i];
            }
        }

        public void Set(int ch, int i, double v)
        {
            switch (Planes[ch])
            {
                case byte[] b: b[i] = (byte)Clip(v, 0, 255); break;
                case short[] s: s[i] = Type == "uint2" ? unchecked((short)(ushort)Clip(v, 0, 65535)) : (short)Clip(v, -32768, 32767); break;
                case int[] n: n[i] = (int)Clip(v, int.MinValue, int.MaxValue); break;
                case float[] f: f[i] = (float)v; break;
            }
        }

        private static double Clip(double v, double lo, double hi)
        {
            if (double.IsNaN(v)) return 0;
            v = Math.Round(v, MidpointRounding.AwayFromZero);
            return v < lo ? lo : v > hi ? hi : v;
        }

        public ImageData Convert(string type, Func<double, double> map = null)
        {
            var d = new ImageData(type, Width, Height, Channels);
            for (int ch = 0; ch < Channels; ch++)
                for (int i = 0; i < Count; i++)
                    d.Set(ch, i, map == null ? Get(ch, i) : map(Get(ch, i)));
            return d;
        }

        public ImageData Channel(int ch)
        {
            if (ch < 0 || ch >= Channels)
                throw new HalconException($"channel {ch + 1} does not exist (image has {Channels})");
            var d = new ImageData(Type, Width, Height, 1);
            Array.Copy(Planes[ch], d.Planes[0], Count);
            return d;
        }

        public static ImageData Compose(ImageData a, ImageData b)
        {
            if (a.Width != b.Width || a.Height != b.Height)
                throw new HalconException("images to compose differ in size");
            if (b.Type != a.Type)
                b = b.Convert(a.Type);
            var d = new ImageData(a.Type, a.Width, a.Height, a.Channels + b.Channels);
            for (int ch = 0; ch < a.Channels; ch++)
                Array.Copy(a.Planes[ch], d.Planes[ch], a.Count);
            for (int ch = 0; ch < b.Channels; ch++)
                Array.Copy(b.Planes[ch], d.Planes[a.Channels + ch], a.Count);
            return d;
        }

        public void MinMax(RegionData region, double percent, out double min, out double max)
        {
            var values = new List<double>();
            int r0 = Math.Max(region.R0, 0), r1 = Math.Min(region.R0 + region.H, Height);
            int c0 = Math.Max(region.C0, 0), c1 = Math.Min(region.C0 + region.W, Width);
            for (int r = r0; r < r1; r++)
                for (int c = c0; c < c1; c++)
                    if (region.M[(r - region.R0) * region.W + c - region.C0])
                        values.Add(Get(0, r * Width + c));
            if (values.Count == 0)
            {
                min = max = 0;
                return;
            }
            if (percent <= 0)
            {
                min = values.Min();
                max = values.Max();
                return;
            }
            values.Sort();
            int cut = (int)(values.Count * Math.Min(percent, 50) / 100.0);
            if (cut * 2 >= values.Count) cut = (values.Count - 1) / 2;
            min = values[cut];
            max = values[values.Count - 1 - cut];
        }

        public ImageData CfaToRgb(string cfaType)
        {
            int[] pattern;
            switch (cfaType)
            {
                case "bayer_rg": pattern = new[] { 0, 1, 1, 2 }; break;
                case "bayer_gr": pattern = new[] { 1, 0, 2, 1 }; break;
                case "bayer_gb": pattern = new[] { 1, 2, 0, 1 }; break;
                case "bayer_bg": pattern = new[] { 2, 1, 1, 0 }; break;
                default: throw new HalconException($"unknown CFA type '{cfaType}'");
            }
            if (Channels != 1 || Type != "byte")
                throw new HalconException("CfaToRgb needs a one-channel byte image");
            var src = (byte[])Planes[0];
            var d = new ImageData("byte", Width, Height, 3);
            var dst = d.Planes.Cast<byte[]>().ToArray();
            System.Threading.Tasks.Parallel.For(0, Height, r =>
            {
                var sum = new int[3];
                var cnt = new int[3];
                for (int c = 0; c < Width; c++)
                {
                    Array.Clear(sum, 0, 3);
                    Array.Clear(cnt, 0, 3);
                    int own = pattern[(r & 1) * 2 + (c & 1)];
                    for (int rr = Math.Max(r - 1, 0); rr <= Math.Min(r + 1, Height - 1); rr++)
                        for (int cc = Math.Max(c - 1, 0); cc <= Math.Min(c + 1, Width - 1); cc++)
                        {
                            int k = pattern[(rr & 1) * 2 + (cc & 1)];
                            if (k == own) continue;
                            sum[k] += src[rr * Width + cc];
                            cnt[k]++;
                        }
                    int i = r * Width + c;
                    for (int k = 0; k < 3; k++)
                        dst[k][i] = k == own ? src[i] : cnt[k] == 0 ? (byte)0 : (byte)((sum[k] + cnt[k] / 2) / cnt[k]);
                }
            });
            return d;
        }

        public override Iconic Copy()
        {
            var d = new ImageData(Type, Width, Height, Channels);
            for (int ch = 0; ch < Channels; ch++)
                Array.Copy(Planes[ch], d.Planes[ch], Count);
            return d;
        }

        public override void Free()
        {
            if (Interlocked.Exchange(ref _freed, 1) != 0) return;
            foreach (var pin in _pins)
                if (pin.IsAllocated) pin.Free();
            GC.SuppressFinalize(this);
        }
    }
}
