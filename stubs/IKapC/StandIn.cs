// Stand-in for the IKap camera machine behind the IKapC.NET and IKapBoardClassLibrary stand-ins
// (compiled into both): which cameras are attached, the source image every frame carries, the
// handle table and the thread that delivers frames. It holds only what those two stand-ins use.
// Frames carry the pixels of the image file named by the environment variable CALNOREN_IKAP_IMAGE
// (read when a camera or board is opened); if it is unset, a generated 640 x 480 grey gradient.
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

namespace IKapStandIn
{
    internal enum Link { GigE, CXP, CameraLink }

    internal sealed class Camera
    {
        public Link Link;
        public string Serial;
        public string Name;
        /// <summary>Host interface and board index of the frame grabber (CXP and Camera Link only).</summary>
        public uint Host, Board;
    }

    internal static class Machine
    {
        /// <summary>One camera per interface: GigE on the network, CXP on board 0 of host interface 0,
        /// Camera Link on board 0 of host interface 1.</summary>
        public static readonly Camera[] Cameras =
        {
            new Camera { Link = Link.GigE, Serial = "IKG-0001", Name = "GigE line camera" },
            new Camera { Link = Link.CXP, Serial = "IKX-0001", Name = "CXP line camera", Host = 0, Board = 0 },
            new Camera { Link = Link.CameraLink, Serial = "IKL-0001", Name = "CL line camera", Host = 1, Board = 0 },
        };
    }

    internal static class Handles
    {
        private static readonly Dictionary<IntPtr, object> Table = new Dictionary<IntPtr, object>();
        private static long _last = 0x1000;

        public static IntPtr Add(object item)
        {
            lock (Table)
            {
                var handle = (IntPtr)(++_last);
                Table[handle] = item;
                return handle;
            }
        }

        public static T Get<T>(IntPtr handle) where T : class
        {
            lock (Table) return Table.TryGetValue(handle, out var item) ? item as T : null;
        }

        public static void Remove(IntPtr handle)
        {
            lock (Table) Table.Remove(handle);
        }
    }

    internal sealed class SourceImage
    {
        public const string Variable = "CALNOREN_IKAP_IMAGE";
        public int Width, Height;
        public bool IsColour;
        private byte[] _rgb;

        public static SourceImage Load()
        {
            var image = new SourceImage();
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path))
            {
                image.Width = 640;
                image.Height = 480;
                image._rgb = new byte[640 * 480 * 3];
                for (int i = 0; i < image._rgb.Length; i++)
                    image._rgb[i] = (byte)((i / 3 % 640 + i / 3 / 640) * 255 / 1118);
            }
            else
            {
                using (var bmp = new Bitmap(path))
                {
                    image.Width = bmp.Width;
                    image.Height = bmp.Height;
                    image._rgb = new byte[bmp.Width * bmp.Height * 3];
                    var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    var row = new byte[bmp.Width * 3];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        for (int x = 0; x < row.Length; x += 3)
                        {
                            int at = y * row.Length + x;
                            image._rgb[at] = row[x + 2];
                            image._rgb[at + 1] = row[x + 1];
                            image._rgb[at + 2] = row[x];
                        }
                    }
                    bmp.UnlockBits(data);
                }
            }
            for (int i = 0; i < image._rgb.Length && !image.IsColour; i += 3)
                image.IsColour = image._rgb[i] != image._rgb[i + 1] || image._rgb[i + 1] != image._rgb[i + 2];
            return image;
        }

        /// <summary>
        /// Writes one frame to dst, at most size bytes: one grey channel, or three interleaved
        /// channels in RGB or BGR order.
        /// </summary>
        public void CopyTo(IntPtr dst, long size, int channels, bool bgr)
        {
            var frame = new byte[Width * Height * channels];
            for (int p = 0; p < Width * Height; p++)
            {
                byte r = _rgb[p * 3], g = _rgb[p * 3 + 1], b = _rgb[p * 3 + 2];
                if (channels == 1)
                {
                    frame[p] = (byte)((r * 299 + g * 587 + b * 114) / 1000);
                    continue;
                }
                frame[p * 3] = bgr ? b : r;
                frame[p * 3 + 1] = g;
                frame[p * 3 + 2] = bgr ? r : b;
            }
            Marshal.Copy(frame, 0, dst, (int)Math.Min(size, frame.Length));
        }
    }

    /// <summary>
    /// Delivers frames on its own thread until stopped or the frame count is reached: one on each
    /// Trigger(), and while freeRun() holds also one every FreeRunPeriod milliseconds.
    /// </summary>
    internal sealed class FramePump
    {
        public const int FreeRunPeriod = 100;
        private readonly Func<bool> _freeRun;
        private readonly Action _frame, _started, _stopped;
        private readonly AutoResetEvent _trigger = new AutoResetEvent(false);
        private volatile bool _running;
        private Thread _thread;

        public FramePump(Func<bool> freeRun, Action frame, Action started, Action stopped)
        {
            _freeRun = freeRun;
            _frame = frame;
            _started = started;
            _stopped = stopped;
        }

        public bool Running => _running;

        public void Start(long frames)
        {
            _running = true;
            _trigger.Reset();
            _thread = new Thread(() => Run(frames)) { IsBackground = true, Name = "IKap stand-in frames" };
            _thread.Start();
        }

        private void Run(long frames)
        {
            _started();
            for (long done = 0; _running && done < frames;)
            {
                bool triggered = _trigger.WaitOne(FreeRunPeriod);
                if (_running && (triggered || _freeRun()))
                {
                    _frame();
                    done++;
                }
            }
            _running = false;
            _stopped();
        }

        public void Trigger() => _trigger.Set();

        public void Stop()
        {
            _running = false;
            _trigger.Set();
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
        }
    }
}
