// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
namespace HalconDotNet
{
    public class HalconException : Exception
    {
        public HalconException(string message) : base(message) { }
    }

    public class HDevEngineException : HalconException
    {
        internal HDevEngineException(string procedureName, string message) : base(message)
        {
            ProcedureName = procedureName;
        }

        public string ProcedureName { get; }

        /// <summary>
        /// In this stub these are a fixed empty text and zeros, where HALCON reports the failing
        /// line and error code.
        /// </summary>
        public string LineText => "";

        public int LineNumber => 0;

        public int HalconError => 0;
    }

    public class HDevEngine : IDisposable
    {
        private static readonly List<string> Paths = new List<string>();

        public void AddProcedurePath(string path)
        {
            lock (Paths)
                if (!Paths.Contains(path)) Paths.Add(path);
        }

        public void SetProcedurePath(string path)
        {
            lock (Paths)
            {
                Paths.Clear();
                Paths.Add(path);
            }
        }

        public void UnloadProcedure(string procedureName) { }

        public void Dispose() { }

        internal static HDevEngineException Unavailable(string procedureName)
        {
            string file;
            lock (Paths)
                file = Paths.Select(p => Path.Combine(p ?? "", procedureName + ".hdvp")).FirstOrDefault(File.Exists);
            string where = file == null ? "it is not in the procedure paths" : "found at " + file;
            return new HDevEngineException(procedureName,
                $"HDevEngine is not available (HALCON stand-in): procedure '{procedureName}' cannot be loaded or run; {where}");
        }
    }

    public class HDevProcedure : IDisposable
    {
        internal readonly string Name;

        public HDevProcedure(string procedureName)
        {
            Name = procedureName;
            // In this stub this always throws, so no procedure is ever created; HALCON's
            // HDevProcedure loads the named procedure from the procedure paths.
            throw HDevEngine.Unavailable(procedureName);
        }

        public void Dispose() { }
    }

    public class HDevProcedureCall : IDisposable
    {
        private readonly string _name;

        public HDevProcedureCall(HDevProcedure procedure)
        {
            _name = procedure?.Name ?? "";
            throw HDevEngine.Unavailable(_name);
        }

        public void SetInputCtrlParamTuple(string name, HTuple tuple) => throw HDevEngine.Unavailable(_name);

        public void SetInputIconicParamObject(string name, HObject iconic) => throw HDevEngine.Unavailable(_name);

        public void Execute() => throw HDevEngine.Unavailable(_name);

        public HTuple GetOutputCtrlParamTuple(string name) => throw HDevEngine.Unavailable(_name);

        public HObject GetOutputIconicParamObject(string name) => throw HDevEngine.Unavailable(_name);

        public void Dispose() { }
    }
}
