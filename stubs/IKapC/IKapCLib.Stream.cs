// Stand-in for IKapC.NET, the IKap camera SDK (streams and frame buffers of GigE cameras); the
// vendor library is not available here. It holds only the members this code calls. A started
// stream fills its buffers in turn with the source image of StandIn.cs, one frame per software
// trigger (or every 100 ms while the frame-start trigger is off), and calls the registered stream
// callbacks from its own thread.
using System.Runtime.InteropServices;
using IKapStandIn;

namespace IKapC.NET
{
    public static partial class IKapCLib
    {
        public delegate void PITKSTREAMCALLBACK(uint eventType, IntPtr pContext);

        /// <summary>Frame count for ItkStreamStart: deliver frames until the stream is stopped.</summary>
        public static readonly uint ITKSTREAM_CONTINUOUS = uint.MaxValue;

        private const uint BUFFER_PRM_STATE = 0x70004;
        private const uint BUFFER_PRM_SIZE = 0x90008;
        private const int BUFFER_STATE_EMPTY = 0;
        private const int BUFFER_STATE_FILLED = 2;
        private const uint STREAM_EVT_START = 0x10000;
        private const uint STREAM_EVT_STOP = 0x20000;
        private const uint STREAM_EVT_FRAME_READY = 0x80000;

        private sealed class FrameBuffer
        {
            public IntPtr Data;
            public long Size;
            public int Channels;
            public int State;
        }

        private sealed class Stream
        {
            public Device Device;
            public readonly List<IntPtr> Buffers = new List<IntPtr>();
            public readonly Dictionary<uint, int> Prms = new Dictionary<uint, int>();
            public readonly Dictionary<uint, KeyValuePair<PITKSTREAMCALLBACK, IntPtr>> Callbacks = new Dictionary<uint, KeyValuePair<PITKSTREAMCALLBACK, IntPtr>>();
            public FramePump Pump;
            private int _next;

            public Stream(Device device)
            {
                Device = device;
                Pump = new FramePump(() => device.FreeRun, Frame, () => Raise(STREAM_EVT_START), () => Raise(STREAM_EVT_STOP));
            }

            private void Raise(uint eventType)
            {
                KeyValuePair<PITKSTREAMCALLBACK, IntPtr> callback;
                lock (Callbacks)
                    if (!Callbacks.TryGetValue(eventType, out callback)) return;
                callback.Key(eventType, callback.Value);
            }

            private void Frame()
            {
                var buffer = Handles.Get<FrameBuffer>(Buffers[_next++ % Buffers.Count]);
                Device.Image.CopyTo(buffer.Data, buffer.Size, buffer.Channels, false);
                buffer.State = BUFFER_STATE_FILLED;
                Raise(STREAM_EVT_FRAME_READY);
            }
        }

        public static uint ItkDevGetStreamCount(IntPtr hDev, ref uint count)
        {
            var device = Handles.Get<Device>(hDev);
            if (device == null) return Status(ItkStatusErrorId.InvalidHandle);
            // Cameras behind a frame grabber send their data through the board, not a stream.
            count = device.Camera.Link == Link.GigE ? 1u : 0u;
            return 0;
        }

        /// <summary>Pixel formats carry their bits per pixel in bits 8-15 (Mono8 0x80801: 8, RGB8 0x1081808: 24).</summary>
        public static uint ItkBufferNew(long width, long height, uint format, ref IntPtr hBuffer)
        {
            int bits = (int)(format >> 8) & 0xFF;
            // This stub accepts only 8- and 24-bit pixel formats, whereas the IKap library also
            // makes buffers for wider pixel formats.
            if (width <= 0 || height <= 0 || (bits != 8 && bits != 24)) return Status(ItkStatusErrorId.InvalidArgument);
            var buffer = new FrameBuffer { Size = width * height * bits / 8, Channels = bits / 8, State = BUFFER_STATE_EMPTY };
            buffer.Data = Marshal.AllocHGlobal((IntPtr)buffer.Size);
            hBuffer = Handles.Add(buffer);
            return 0;
        }

        public static uint ItkBufferFree(IntPtr hBuffer)
        {
            var buffer = Handles.Get<FrameBuffer>(hBuffer);
            if (buffer == null) return Status(ItkStatusErrorId.InvalidHandle);
            Marshal.FreeHGlobal(buffer.Data);
            Handles.Remove(hBuffer);
            return 0;
        }

        public static uint ItkBufferGetPrm(IntPtr hBuffer, uint prm, IntPtr value)
        {
            var buffer = Handles.Get<FrameBuffer>(hBuffer);
            if (buffer == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (prm == BUFFER_PRM_STATE) Marshal.WriteInt32(value, buffer.State);
            else if (prm == BUFFER_PRM_SIZE) Marshal.WriteInt64(value, buffer.Size);
            else return Status(ItkStatusErrorId.InvalidArgument);
            return 0;
        }

        public static unsafe uint ItkBufferRead(IntPtr hBuffer, uint offset, IntPtr data, uint length)
        {
            var buffer = Handles.Get<FrameBuffer>(hBuffer);
            if (buffer == null) return Status(ItkStatusErrorId.InvalidHandle);
            if ((long)offset + length > buffer.Size) return Status(ItkStatusErrorId.InvalidArgument);
            System.Buffer.MemoryCopy((byte*)buffer.Data + offset, (void*)data, length, length);
            return 0;
        }

        public static uint ItkDevAllocStream(IntPtr hDev, uint index, IntPtr hBuffer, ref IntPtr hStream)
        {
            var device = Handles.Get<Device>(hDev);
            if (device == null || Handles.Get<FrameBuffer>(hBuffer) == null) return Status(ItkStatusErrorId.InvalidHandle);
            uint count = 0;
            ItkDevGetStreamCount(hDev, ref count);
            if (index >= count) return Status(ItkStatusErrorId.InvalidIndex);
            device.Stream = new Stream(device);
            device.Stream.Buffers.Add(hBuffer);
            hStream = Handles.Add(device.Stream);
            return 0;
        }

        public static uint ItkDevFreeStream(IntPtr hStream)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            stream.Pump.Stop();
            stream.Device.Stream = null;
            Handles.Remove(hStream);
            return 0;
        }

        public static uint ItkStreamAddBuffer(IntPtr hStream, IntPtr hBuffer)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null || Handles.Get<FrameBuffer>(hBuffer) == null) return Status(ItkStatusErrorId.InvalidHandle);
            stream.Buffers.Add(hBuffer);
            return 0;
        }

        public static uint ItkStreamRemoveBuffer(IntPtr hStream, IntPtr hBuffer)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            return stream.Buffers.Remove(hBuffer) ? 0 : Status(ItkStatusErrorId.InvalidArgument);
        }

        /// <summary>Stream parameters are 32-bit values; they are kept as given.</summary>
        public static uint ItkStreamSetPrm(IntPtr hStream, uint prm, IntPtr value)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            // The value is only stored here and changes nothing about how frames are delivered,
            // whereas the IKap library applies stream parameters to the stream.
            stream.Prms[prm] = Marshal.ReadInt32(value);
            return 0;
        }

        public static uint ItkStreamRegisterCallback(IntPtr hStream, uint eventType, PITKSTREAMCALLBACK callback, IntPtr context)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            lock (stream.Callbacks) stream.Callbacks[eventType] = new KeyValuePair<PITKSTREAMCALLBACK, IntPtr>(callback, context);
            return 0;
        }

        public static uint ItkStreamUnregisterCallback(IntPtr hStream, uint eventType)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            lock (stream.Callbacks) stream.Callbacks.Remove(eventType);
            return 0;
        }

        public static uint ItkStreamStart(IntPtr hStream, uint frameCount)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (stream.Pump.Running) return Status(ItkStatusErrorId.Busy);
            stream.Pump.Start(frameCount == ITKSTREAM_CONTINUOUS ? long.MaxValue : frameCount);
            return 0;
        }

        public static uint ItkStreamStop(IntPtr hStream)
        {
            var stream = Handles.Get<Stream>(hStream);
            if (stream == null) return Status(ItkStatusErrorId.InvalidHandle);
            stream.Pump.Stop();
            return 0;
        }
    }
}
