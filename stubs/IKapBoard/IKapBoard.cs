// Stand-in for IKapBoardClassLibrary, the IKap frame-grabber SDK (CoaXPress and Camera Link
// boards); the vendor library is not available here. It holds only the members this code calls.
// The boards are those of the cameras in ../IKapC/StandIn.cs; each keeps the values set on it and
// answers them back. A grabbing board fills its frame buffers in turn with the source image (file
// named by CALNOREN_IKAP_IMAGE, else a generated gradient), one frame per software trigger (or
// every 100 ms while the frame trigger is off), and calls the registered callbacks from its own
// thread. Calls return IKAP_TRUE on success; on failure IKapGetLastError tells why.
using System.Runtime.InteropServices;
using IKapStandIn;

namespace IKapBoardClassLibrary
{
    public static class IKapBoard
    {
        public const int IKAP_TRUE = 1;
        public const int IKAP_FALSE = 0;

        public enum ImageType
        {
            Mono = 0,
            Bgr = 1,
            Rgb = 2,
        }

        public struct IKAP_CXP_BOARD_INFO
        {
            public uint BoardIndex;
            public uint CameraIndex;
            public uint MasterPort;
            public uint SlaveCount;
            public uint[] SlavePort;
            public byte[] Reserved;
        }

        public struct IKAPBUFFERSTATUS
        {
            public uint uFull;
            public uint uEmpty;
            public uint uTransfer;
            public uint uOverflow;
            public uint uLineNum;
        }

        public struct IKAPERRORINFO
        {
            public uint uBoardType;
            public uint uBoardIndex;
            public uint uErrorCode;
        }

        private const uint BOARD_IMAGE_WIDTH = 0x10000001;
        private const uint BOARD_IMAGE_HEIGHT = 0x10000002;
        private const uint BOARD_TIMEOUT = 0x10000005;
        private const uint BOARD_ACTUAL_CHANNEL_ID = 0x10000009;
        private const uint BOARD_IMAGE_TYPE = 0x1000000A;
        private const uint BOARD_FRAME_COUNT = 0x1000000B;
        private const uint BOARD_TRIGGER_FRAME_ENABLE = 0x1000001C;
        private const uint BOARD_TRIGGER_FRAME_SOURCE = 0x1000001D;
        private const uint BOARD_TRIGGER = 0x10000060;
        private const int TRIGGER_SOURCE_SOFTWARE = 6;

        private const uint BOARD_EVT_GRAB_START = 0;
        private const uint BOARD_EVT_FRAME_READY = 1;
        private const uint BOARD_EVT_GRAB_STOP = 2;

        private const uint ERROR_INVALID_HANDLE = 1;
        private const uint ERROR_INVALID_PARAMETER = 2;
        private const uint ERROR_BOARD_NOT_FOUND = 3;
        private const uint ERROR_FILE_NOT_FOUND = 4;
        private const uint ERROR_BUSY = 5;

        private delegate void BoardCallback(IntPtr context);

        private sealed class Board
        {
            public Camera Camera;
            public SourceImage Image;
            public readonly Dictionary<uint, int> Info = new Dictionary<uint, int>();
            public readonly Dictionary<uint, KeyValuePair<Delegate, IntPtr>> Callbacks = new Dictionary<uint, KeyValuePair<Delegate, IntPtr>>();
            public IntPtr[] Buffers = new IntPtr[0];
            public IKAPBUFFERSTATUS[] Status = new IKAPBUFFERSTATUS[0];
            public readonly FramePump Pump;
            private long _frameSize;
            private int _next;

            public Board(Camera camera)
            {
                Camera = camera;
                Image = SourceImage.Load();
                Info[BOARD_IMAGE_WIDTH] = Image.Width;
                Info[BOARD_IMAGE_HEIGHT] = Image.Height;
                Info[BOARD_IMAGE_TYPE] = (int)(Image.IsColour ? ImageType.Bgr : ImageType.Mono);
                Info[BOARD_FRAME_COUNT] = 1;
                Info[BOARD_TIMEOUT] = -1;
                Info[BOARD_ACTUAL_CHANNEL_ID] = 0;
                Info[BOARD_TRIGGER_FRAME_ENABLE] = IKAP_FALSE;
                Info[BOARD_TRIGGER_FRAME_SOURCE] = 0;
                Pump = new FramePump(() => !FrameTrigger, Frame, () => Raise(BOARD_EVT_GRAB_START), () => Raise(BOARD_EVT_GRAB_STOP));
            }

            public bool FrameTrigger => Info[BOARD_TRIGGER_FRAME_ENABLE] == IKAP_TRUE;

            private int Channels => Info[BOARD_IMAGE_TYPE] == (int)ImageType.Mono ? 1 : 3;

            /// <summary>Frame buffers of the size and count set on the board, all empty.</summary>
            public void Allocate()
            {
                Free();
                _frameSize = (long)Info[BOARD_IMAGE_WIDTH] * Info[BOARD_IMAGE_HEIGHT] * Channels;
                Buffers = new IntPtr[Math.Max(1, Info[BOARD_FRAME_COUNT])];
                Status = new IKAPBUFFERSTATUS[Buffers.Length];
                for (int i = 0; i < Buffers.Length; i++)
                {
                    Buffers[i] = Marshal.AllocHGlobal((IntPtr)_frameSize);
                    Status[i].uEmpty = 1;
                }
                _next = 0;
            }

            public void Free()
            {
                foreach (var buffer in Buffers) Marshal.FreeHGlobal(buffer);
                Buffers = new IntPtr[0];
                Status = new IKAPBUFFERSTATUS[0];
            }

            private void Frame()
            {
                int index = _next++ % Buffers.Length;
                Image.CopyTo(Buffers[index], _frameSize, Channels, Info[BOARD_IMAGE_TYPE] == (int)ImageType.Bgr);
                Status[index] = new IKAPBUFFERSTATUS { uFull = 1, uLineNum = (uint)Info[BOARD_IMAGE_HEIGHT] };
                Raise(BOARD_EVT_FRAME_READY);
            }

            private void Raise(uint eventType)
            {
                KeyValuePair<Delegate, IntPtr> callback;
                lock (Callbacks)
                    if (!Callbacks.TryGetValue(eventType, out callback)) return;
                callback.Key.DynamicInvoke(callback.Value);
            }
        }

        private static IKAPERRORINFO _lastError;

        private static int Fail(uint boardType, uint boardIndex, uint errorCode)
        {
            _lastError = new IKAPERRORINFO { uBoardType = boardType, uBoardIndex = boardIndex, uErrorCode = errorCode };
            return IKAP_FALSE;
        }

        /// <summary>The open board of a handle, or null after recording the error.</summary>
        private static Board Find(IntPtr hBoard)
        {
            var board = Handles.Get<Board>(hBoard);
            if (board == null) Fail(0, 0, ERROR_INVALID_HANDLE);
            return board;
        }

        private static int Fail(Board board, uint errorCode) => Fail(board.Camera.Host, board.Camera.Board, errorCode);

        private static IntPtr Open(uint hostInterface, uint boardIndex, Link link)
        {
            var camera = Machine.Cameras.FirstOrDefault(c => c.Link == link && c.Host == hostInterface && c.Board == boardIndex);
            if (camera == null)
            {
                Fail(hostInterface, boardIndex, ERROR_BOARD_NOT_FOUND);
                return (IntPtr)(-1);
            }
            return Handles.Add(new Board(camera));
        }

        public static IntPtr IKapOpen(uint hostInterface, uint boardIndex) => Open(hostInterface, boardIndex, Link.CameraLink);

        /// <summary>
        /// The info argument is ignored in this stub and the board is found by host interface and
        /// board index alone, whereas the IKap library takes the CoaXPress board and port details
        /// from it.
        /// </summary>
        public static IntPtr IKapOpenCXP(uint hostInterface, uint boardIndex, IKAP_CXP_BOARD_INFO info) => Open(hostInterface, boardIndex, Link.CXP);

        public static int IKapClose(IntPtr hBoard)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            board.Pump.Stop();
            board.Free();
            Handles.Remove(hBoard);
            return IKAP_TRUE;
        }

        public static int IKapGetLastError(ref IKAPERRORINFO info, bool reset)
        {
            info = _lastError;
            if (reset) _lastError = new IKAPERRORINFO();
            return IKAP_TRUE;
        }

        public static int IKapLoadConfigurationFromFile(IntPtr hBoard, string fileName)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            // This stub only checks that the file exists and applies none of its settings to the
            // board, whereas the IKap library loads the board configuration from the file.
            return File.Exists(fileName) ? IKAP_TRUE : Fail(board, ERROR_FILE_NOT_FOUND);
        }

        /// <summary>Keeps the value; BOARD_TRIGGER sends one frame while grabbing under a software frame trigger.</summary>
        public static int IKapSetInfo(IntPtr hBoard, uint type, int value)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            board.Info[type] = value;
            if (type == BOARD_TRIGGER && board.FrameTrigger && board.Info[BOARD_TRIGGER_FRAME_SOURCE] == TRIGGER_SOURCE_SOFTWARE)
                board.Pump.Trigger();
            return IKAP_TRUE;
        }

        public static int IKapGetInfo(IntPtr hBoard, uint type, ref int value)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            if (!board.Info.TryGetValue(type, out int kept)) return Fail(board, ERROR_INVALID_PARAMETER);
            value = kept;
            return IKAP_TRUE;
        }

        public static int IKapRegisterCallback(IntPtr hBoard, uint eventType, IntPtr callback, IntPtr context)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            if (callback == IntPtr.Zero) return Fail(board, ERROR_INVALID_PARAMETER);
            // Mono hands back the caller's own delegate for a pointer made from one, so it is kept untyped.
            var call = Marshal.GetDelegateForFunctionPointer(callback, typeof(BoardCallback));
            lock (board.Callbacks) board.Callbacks[eventType] = new KeyValuePair<Delegate, IntPtr>(call, context);
            return IKAP_TRUE;
        }

        public static int IKapUnRegisterCallback(IntPtr hBoard, uint eventType)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            lock (board.Callbacks) board.Callbacks.Remove(eventType);
            return IKAP_TRUE;
        }

        /// <summary>frameCount 0 grabs until IKapStopGrab.</summary>
        public static int IKapStartGrab(IntPtr hBoard, int frameCount)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            if (board.Pump.Running) return Fail(board, ERROR_BUSY);
            board.Allocate();
            board.Pump.Start(frameCount == 0 ? long.MaxValue : frameCount);
            return IKAP_TRUE;
        }

        public static int IKapStopGrab(IntPtr hBoard)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            board.Pump.Stop();
            return IKAP_TRUE;
        }

        public static int IKapGetBufferStatus(IntPtr hBoard, int index, ref IKAPBUFFERSTATUS status)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            if (index < 0 || index >= board.Status.Length) return Fail(board, ERROR_INVALID_PARAMETER);
            status = board.Status[index];
            return IKAP_TRUE;
        }

        public static int IKapGetBufferAddress(IntPtr hBoard, int index, ref IntPtr address)
        {
            var board = Find(hBoard);
            if (board == null) return IKAP_FALSE;
            if (index < 0 || index >= board.Buffers.Length) return Fail(board, ERROR_INVALID_PARAMETER);
            address = board.Buffers[index];
            return IKAP_TRUE;
        }
    }
}
