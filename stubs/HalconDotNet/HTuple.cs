// Stand-in for the HalconDotNet vendor library (MVTec HALCON's .NET interface is not available on this machine); it holds only the members this code calls.
namespace HalconDotNet
{
    public class HTuple
    {
        internal readonly object[] V;

        internal HTuple(object[] values, bool own)
        {
            V = values;
        }

        public HTuple() : this(new object[0], true) { }

        public HTuple(HTuple tuple) : this(tuple == null ? new object[0] : (object[])tuple.V.Clone(), true) { }

        public HTuple(double[] values) : this(values == null ? new object[0] : values.Select(v => (object)v).ToArray(), true) { }

        public HTuple(float[] values) : this(values == null ? new object[0] : values.Select(v => (object)(double)v).ToArray(), true) { }

        public HTuple(string[] values) : this(values == null ? new object[0] : values.Select(v => (object)(v ?? "")).ToArray(), true) { }

        internal static HTuple Of(params object[] values)
        {
            return new HTuple(values.Select(Normalize).ToArray(), true);
        }

        private static object Normalize(object v)
        {
            switch (v)
            {
                case int i: return (long)i;
                case long l: return l;
                case IntPtr p: return p.ToInt64();
                case float f: return (double)f;
                case double d: return d;
                case string s: return s;
                default: throw new HalconException("unsupported tuple value " + v);
            }
        }

        public static implicit operator HTuple(int value) => Of(value);

        public static implicit operator HTuple(double value) => Of(value);

        public static implicit operator HTuple(string value) => value == null ? new HTuple() : Of(value);

        public static implicit operator HTuple(double[] values) => new HTuple(values);

        public static implicit operator HTuple(float[] values) => new HTuple(values);

        public static implicit operator HTuple(string[] values) => new HTuple(values);

        public static explicit operator int(HTuple tuple) => tuple.I;

        public static explicit operator long(HTuple tuple) => tuple.L;

        public static explicit operator string(HTuple tuple) => tuple.S;

        public static explicit operator IntPtr(HTuple tuple) => new IntPtr(tuple.L);

        public int Length => V.Length;

        public int TupleLength() => V.Length;

        /// <summary>
        /// Indexing yields a new one-element tuple and cannot be assigned, unlike HALCON, whose
        /// indexer gives an element that can also be set.
        /// </summary>
        public HTuple this[int index]
        {
            get
            {
                if (index < 0 || index >= V.Length)
                    throw new HalconException($"tuple index {index} out of range (length {V.Length})");
                return new HTuple(new[] { V[index] }, true);
            }
        }

        public int I => checked((int)L);

        public long L => First() is long l ? l : throw WrongType("integer");

        public double D => ToDouble(First());

        public string S => First() is string s ? s : throw WrongType("string");

        public double[] DArr => V.Select(ToDouble).ToArray();

        public string[] SArr => V.Select(v => v as string ?? throw WrongType("string")).ToArray();

        private object First()
        {
            if (V.Length == 0)
                throw new HalconException("tuple is empty");
            return V[0];
        }

        private static double ToDouble(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return d;
                default: throw WrongType("number");
            }
        }

        private static HalconException WrongType(string wanted) => new HalconException("tuple element is not a " + wanted);

        private static bool Same(object a, object b)
        {
            if (a is string sa || b is string)
                return a is string && b is string && (string)a == (string)b;
            return ToDouble(a) == ToDouble(b);
        }

        public static bool operator ==(HTuple t1, HTuple t2)
        {
            if (ReferenceEquals(t1, t2)) return true;
            if (t1 is null || t2 is null) return false;
            if (t1.V.Length != t2.V.Length) return false;
            for (int i = 0; i < t1.V.Length; i++)
                if (!Same(t1.V[i], t2.V[i])) return false;
            return true;
        }

        public static bool operator !=(HTuple t1, HTuple t2) => !(t1 == t2);

        public override bool Equals(object obj) => obj is HTuple t && this == t;

        public override int GetHashCode()
        {
            int h = V.Length;
            foreach (var v in V)
                h = h * 31 + (v is string s ? s.GetHashCode() : ToDouble(v).GetHashCode());
            return h;
        }
    }
}
