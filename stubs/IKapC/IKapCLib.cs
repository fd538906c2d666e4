// Stand-in for IKapC.NET, the IKap camera SDK (device manager, devices and their GenICam features);
// the vendor library is not available here. It holds only the members this code calls. The
// cameras are those of StandIn.cs; each keeps the feature values written to it and answers them
// back. Unknown feature names, wrong value types and enum values a feature does not list fail.
using System.Globalization;
using System.Text;
using IKapStandIn;

namespace IKapC.NET
{
    /// <summary>Status codes of the IKapC functions (0 = success).</summary>
    public enum ItkStatusErrorId
    {
        Ok = 0,
        NotInitialized,
        InvalidHandle,
        InvalidIndex,
        InvalidArgument,
        FeatureNotFound,
        WrongFeatureType,
        InvalidValue,
        BufferTooSmall,
        Busy,
        NotSupported,
    }

    public static partial class IKapCLib
    {
        public struct ITKDEV_INFO
        {
            public string SerialNumber;
            public string UserDefinedName;
        }

        public struct ITK_CXP_DEV_INFO
        {
            public uint BoardIndex;
            public uint CameraId;
            public uint MasterPort;
            public uint SlaveCount;
            public uint[] SlavePort;
            public byte[] Reserved;
        }

        public struct ITK_CL_DEV_INFO
        {
            public uint HostInterface;
            public uint BoardIndex;
        }

        private enum Kind { Int, Double, Bool, Enum, Command }

        private sealed class FeatureDef
        {
            public Kind Kind;
            public string[] Entries;
            /// <summary>Feature whose current value selects which of this feature's values is meant.</summary>
            public string Selector;
        }

        private static readonly Dictionary<string, FeatureDef> Features = new Dictionary<string, FeatureDef>
        {
            ["Width"] = new FeatureDef { Kind = Kind.Int },
            ["Height"] = new FeatureDef { Kind = Kind.Int },
            ["ExposureTime"] = new FeatureDef { Kind = Kind.Double },
            ["PixelFormat"] = new FeatureDef { Kind = Kind.Enum, Entries = new[] { "Mono8", "RGB8" } },
            ["TriggerSelector"] = new FeatureDef { Kind = Kind.Enum, Entries = new[] { "FrameStart", "LineStart" } },
            ["TriggerMode"] = new FeatureDef { Kind = Kind.Enum, Entries = new[] { "Off", "On" }, Selector = "TriggerSelector" },
            ["TriggerSource"] = new FeatureDef { Kind = Kind.Enum, Entries = new[] { "Software", "Line1", "Line2", "Line3" }, Selector = "TriggerSelector" },
            ["UserSetSelector"] = new FeatureDef { Kind = Kind.Enum, Entries = new[] { "Default", "User1", "User2" } },
            ["UserSetLoad"] = new FeatureDef { Kind = Kind.Command },
            ["TriggerSoftware"] = new FeatureDef { Kind = Kind.Command },
            ["AcquisitionStart"] = new FeatureDef { Kind = Kind.Command },
            ["AcquisitionStop"] = new FeatureDef { Kind = Kind.Command },
        };

        private sealed class Device
        {
            public Camera Camera;
            public SourceImage Image;
            public Dictionary<string, object> Values;
            public Stream Stream;

            /// <summary>
            /// Power-on values. No user set is ever saved, so loading any user set gives these too.
            /// </summary>
            public void LoadDefaults(string userSet)
            {
                Values = new Dictionary<string, object>
                {
                    ["Width"] = (long)Image.Width,
                    ["Height"] = (long)Image.Height,
                    ["ExposureTime"] = 100.0,
                    ["PixelFormat"] = Image.IsColour ? "RGB8" : "Mono8",
                    ["TriggerSelector"] = "FrameStart",
                    ["TriggerMode@FrameStart"] = "Off",
                    ["TriggerMode@LineStart"] = "Off",
                    ["TriggerSource@FrameStart"] = "Software",
                    ["TriggerSource@LineStart"] = "Line1",
                    ["UserSetSelector"] = userSet,
                };
            }

            /// <summary>Frames come without trigger while the frame-start trigger is off.</summary>
            public bool FreeRun => (string)Values["TriggerMode@FrameStart"] == "Off";
        }

        private sealed class Feature
        {
            public Device Device;
            public string Name;
            public FeatureDef Def;

            public string Key => Def.Selector == null ? Name : Name + "@" + Device.Values[Def.Selector];
        }

        private static bool _initialized;

        private static uint Status(ItkStatusErrorId id) => (uint)id;

        public static uint ItkManInitialize()
        {
            _initialized = true;
            return 0;
        }

        public static uint ItkManTerminate()
        {
            _initialized = false;
            return 0;
        }

        public static uint ItkManGetDeviceCount(ref uint count)
        {
            if (!_initialized) return Status(ItkStatusErrorId.NotInitialized);
            count = (uint)Machine.Cameras.Length;
            return 0;
        }

        private static Camera CameraAt(uint index, Link? link, out uint status)
        {
            status = !_initialized ? Status(ItkStatusErrorId.NotInitialized)
                : index >= Machine.Cameras.Length ? Status(ItkStatusErrorId.InvalidIndex)
                : link != null && Machine.Cameras[index].Link != link ? Status(ItkStatusErrorId.NotSupported) : 0;
            return status == 0 ? Machine.Cameras[index] : null;
        }

        public static uint ItkManGetDeviceInfo(uint index, ref ITKDEV_INFO info)
        {
            var camera = CameraAt(index, null, out uint status);
            if (camera == null) return status;
            info.SerialNumber = camera.Serial;
            info.UserDefinedName = camera.Name;
            return 0;
        }

        public static uint ItkManGetCXPDeviceInfo(uint index, ref ITK_CXP_DEV_INFO info)
        {
            var camera = CameraAt(index, Link.CXP, out uint status);
            if (camera == null) return status;
            info.BoardIndex = camera.Board;
            info.CameraId = 0;
            info.MasterPort = 0;
            info.SlaveCount = 0;
            info.SlavePort = new uint[7];
            info.Reserved = new byte[252];
            return 0;
        }

        public static uint ItkManGetCLDeviceInfo(uint index, ref ITK_CL_DEV_INFO info)
        {
            var camera = CameraAt(index, Link.CameraLink, out uint status);
            if (camera == null) return status;
            info.HostInterface = camera.Host;
            info.BoardIndex = camera.Board;
            return 0;
        }

        /// <summary>
        /// accessMode is ignored in this stub, whereas the IKap library opens the device with the
        /// access mode it names.
        /// </summary>
        public static uint ItkDevOpen(uint index, uint accessMode, ref IntPtr hDev)
        {
            var camera = CameraAt(index, null, out uint status);
            if (camera == null) return status;
            var device = new Device { Camera = camera, Image = SourceImage.Load() };
            device.LoadDefaults("Default");
            hDev = Handles.Add(device);
            return 0;
        }

        public static uint ItkDevClose(IntPtr hDev)
        {
            var device = Handles.Get<Device>(hDev);
            if (device == null) return Status(ItkStatusErrorId.InvalidHandle);
            device.Stream?.Pump.Stop();
            Handles.Remove(hDev);
            return 0;
        }

        public static uint ItkDevAllocFeature(IntPtr hDev, string name, ref IntPtr hFeature)
        {
            var device = Handles.Get<Device>(hDev);
            if (device == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (name == null || !Features.TryGetValue(name, out var def)) return Status(ItkStatusErrorId.FeatureNotFound);
            hFeature = Handles.Add(new Feature { Device = device, Name = name, Def = def });
            return 0;
        }

        public static uint ItkDevFreeFeature(IntPtr hFeature)
        {
            if (Handles.Get<Feature>(hFeature) == null) return Status(ItkStatusErrorId.InvalidHandle);
            Handles.Remove(hFeature);
            return 0;
        }

        /// <summary>Runs one feature call on a feature of the device named for that call only.</summary>
        private static uint ByName(IntPtr hDev, string name, Func<IntPtr, uint> call)
        {
            IntPtr hFeature = IntPtr.Zero;
            uint status = ItkDevAllocFeature(hDev, name, ref hFeature);
            if (status != 0) return status;
            status = call(hFeature);
            ItkDevFreeFeature(hFeature);
            return status;
        }

        private static uint Read<T>(IntPtr hFeature, Kind kind, ref T value)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind != kind) return Status(ItkStatusErrorId.WrongFeatureType);
            value = (T)Convert.ChangeType(feature.Device.Values[feature.Key], typeof(T), CultureInfo.InvariantCulture);
            return 0;
        }

        private static uint Write(IntPtr hFeature, Kind kind, object value)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind != kind || kind == Kind.Command) return Status(ItkStatusErrorId.WrongFeatureType);
            if (kind == Kind.Enum && !feature.Def.Entries.Contains((string)value)) return Status(ItkStatusErrorId.InvalidValue);
            feature.Device.Values[feature.Key] = kind == Kind.Int ? Convert.ToInt64(value) : kind == Kind.Double ? Convert.ToDouble(value) : value;
            return 0;
        }

        /// <summary>Hands a text back the C way: the length (with terminator) in len, the text if it fits.</summary>
        private static uint Text(string text, StringBuilder value, ref uint len)
        {
            uint needed = (uint)text.Length + 1;
            bool fits = len >= needed;
            len = needed;
            if (!fits) return Status(ItkStatusErrorId.BufferTooSmall);
            value.Clear().Append(text);
            return 0;
        }

        public static uint ItkFeatureGetInt32(IntPtr hFeature, ref int value) => Read(hFeature, Kind.Int, ref value);

        public static uint ItkFeatureSetInt32(IntPtr hFeature, int value) => Write(hFeature, Kind.Int, value);

        public static uint ItkFeatureGetInt64(IntPtr hFeature, ref long value) => Read(hFeature, Kind.Int, ref value);

        public static uint ItkFeatureSetInt64(IntPtr hFeature, long value) => Write(hFeature, Kind.Int, value);

        public static uint ItkFeatureGetDouble(IntPtr hFeature, ref double value) => Read(hFeature, Kind.Double, ref value);

        public static uint ItkFeatureSetDouble(IntPtr hFeature, double value) => Write(hFeature, Kind.Double, value);

        public static uint ItkFeatureGetBool(IntPtr hFeature, ref bool value) => Read(hFeature, Kind.Bool, ref value);

        public static uint ItkFeatureSetBool(IntPtr hFeature, bool value) => Write(hFeature, Kind.Bool, value);

        public static uint ItkFeatureToString(IntPtr hFeature, StringBuilder value, ref uint len)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind == Kind.Command) return Status(ItkStatusErrorId.WrongFeatureType);
            return Text(Convert.ToString(feature.Device.Values[feature.Key], CultureInfo.InvariantCulture), value, ref len);
        }

        public static uint ItkFeatureFromString(IntPtr hFeature, string value)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            var kind = feature.Def.Kind;
            try
            {
                object parsed = kind == Kind.Int ? long.Parse(value, CultureInfo.InvariantCulture)
                    : kind == Kind.Double ? double.Parse(value, CultureInfo.InvariantCulture)
                    : kind == Kind.Bool ? bool.Parse(value) : (object)value;
                return Write(hFeature, kind, parsed);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentNullException)
            {
                return Status(ItkStatusErrorId.InvalidValue);
            }
        }

        public static uint ItkFeatureGetEnumCount(IntPtr hFeature, ref uint count)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind != Kind.Enum) return Status(ItkStatusErrorId.WrongFeatureType);
            count = (uint)feature.Def.Entries.Length;
            return 0;
        }

        public static uint ItkFeatureGetEnumString(IntPtr hFeature, uint index, StringBuilder value, ref uint len)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind != Kind.Enum) return Status(ItkStatusErrorId.WrongFeatureType);
            if (index >= feature.Def.Entries.Length) return Status(ItkStatusErrorId.InvalidIndex);
            return Text(feature.Def.Entries[index], value, ref len);
        }

        /// <summary>
        /// UserSetLoad loads the selected user set; TriggerSoftware sends one frame down the running
        /// stream while the frame-start trigger is on with source Software.
        /// </summary>
        public static uint ItkFeatureExecuteCommand(IntPtr hFeature)
        {
            var feature = Handles.Get<Feature>(hFeature);
            if (feature == null) return Status(ItkStatusErrorId.InvalidHandle);
            if (feature.Def.Kind != Kind.Command) return Status(ItkStatusErrorId.WrongFeatureType);
            var device = feature.Device;
            if (feature.Name == "UserSetLoad")
            {
                device.LoadDefaults((string)device.Values["UserSetSelector"]);
            }
            else if (feature.Name == "TriggerSoftware" && !device.FreeRun && (string)device.Values["TriggerSource@FrameStart"] == "Software")
            {
                device.Stream?.Pump.Trigger();
            }
            return 0;
        }

        public static uint ItkDevSetDouble(IntPtr hDev, string name, double value) => ByName(hDev, name, h => ItkFeatureSetDouble(h, value));

        public static uint ItkDevGetInt64(IntPtr hDev, string name, ref long value)
        {
            long read = 0;
            uint status = ByName(hDev, name, h => ItkFeatureGetInt64(h, ref read));
            if (status == 0) value = read;
            return status;
        }

        public static uint ItkDevToString(IntPtr hDev, string name, StringBuilder value, ref uint len)
        {
            uint size = len;
            uint status = ByName(hDev, name, h => ItkFeatureToString(h, value, ref size));
            len = size;
            return status;
        }

        public static uint ItkDevFromString(IntPtr hDev, string name, string value) => ByName(hDev, name, h => ItkFeatureFromString(h, value));

        public static uint ItkDevExecuteCommand(IntPtr hDev, string name) => ByName(hDev, name, ItkFeatureExecuteCommand);
    }
}
