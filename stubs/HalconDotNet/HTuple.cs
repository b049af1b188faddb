// Stand-in for HALCON (HalconDotNet): the control tuple. Elements are long (integer), double,
// string or a handle (any other object, e.g. an NCC model read into a tuple).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>Live proxy for one element of an HTuple: t[i].D += x writes back into t.</summary>
    public class HTupleElement
    {
        private readonly HTuple tuple;
        private readonly int index;
        private readonly object value;

        internal HTupleElement(HTuple tuple, int index) { this.tuple = tuple; this.index = index; }
        private HTupleElement(object value) { this.value = value; index = -1; }

        internal object Value => tuple != null ? tuple.V[index] : value;

        public double D
        {
            get => HTuple.ToD(Value);
            set { if (tuple != null) tuple.V[index] = value; }
        }

        public int I => HTuple.ToI(Value);

        public string S => Value as string ?? throw new InvalidCastException("HALCON stand-in: element is not a string");

        public static implicit operator int(HTupleElement e) => e.I;
        public static implicit operator double(HTupleElement e) => e.D;
        public static implicit operator HTupleElement(int v) => new HTupleElement((long)v);
        public static implicit operator HTupleElement(double v) => new HTupleElement(v);
        public static implicit operator HTupleElement(string v) => new HTupleElement(v);
        public static implicit operator HTupleElement(HTuple v) => v.Length == 1 ? new HTupleElement(v.V[0]) : throw new InvalidCastException("HALCON stand-in: tuple does not hold one element");
    }

    public partial class HTuple : IDisposable
    {
        internal List<object> V = new List<object>();

        public HTuple() { }
        public HTuple(int v) { V.Add((long)v); }
        public HTuple(double v) { V.Add(v); }
        public HTuple(string v) { V.Add(v); }
        public HTuple(HTuple t) { V.AddRange(t.V); }

        internal static HTuple FromD(IEnumerable<double> values) { var t = new HTuple(); foreach (var v in values) t.V.Add(v); return t; }
        internal static HTuple FromI(IEnumerable<long> values) { var t = new HTuple(); foreach (var v in values) t.V.Add(v); return t; }
        internal static HTuple FromI(IEnumerable<int> values) { var t = new HTuple(); foreach (var v in values) t.V.Add((long)v); return t; }
        internal static HTuple FromS(IEnumerable<string> values) { var t = new HTuple(); foreach (var v in values) t.V.Add(v); return t; }
        internal static HTuple FromH(IEnumerable<object> handles) { var t = new HTuple(); t.V.AddRange(handles); return t; }

        internal double[] ToDArr() => V.Select(ToD).ToArray();
        internal int[] ToIArr() => V.Select(ToI).ToArray();
        internal string[] ToSArr() => V.Select(v => v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();

        internal static double ToD(object v) => v switch
        {
            long l => l,
            double d => d,
            _ => throw new InvalidCastException("HALCON stand-in: element is not a number"),
        };

        /// <summary>Integer value of an element; a real value is truncated.</summary>
        internal static int ToI(object v) => v switch
        {
            long l => (int)l,
            double d => (int)d,
            _ => throw new InvalidCastException("HALCON stand-in: element is not a number"),
        };

        /// <summary>Empties the tuple; it can be filled again.</summary>
        public void Dispose() { V = new List<object>(); }

        /// <summary>Element i; setting index Length appends, beyond it the gap is filled with 0.</summary>
        public HTupleElement this[int index]
        {
            get
            {
                if (index < 0 || index >= V.Count) throw new IndexOutOfRangeException("HALCON stand-in: tuple index out of range");
                return new HTupleElement(this, index);
            }
            set
            {
                if (index < 0) throw new IndexOutOfRangeException("HALCON stand-in: tuple index out of range");
                while (V.Count <= index) V.Add(0L);
                V[index] = value.Value;
            }
        }

        public int Length => V.Count;

        public double D => V.Count == 1 ? ToD(V[0]) : throw new InvalidCastException("HALCON stand-in: tuple does not hold one number");

        public int I => V.Count == 1 ? ToI(V[0]) : throw new InvalidCastException("HALCON stand-in: tuple does not hold one number");

        public long[] LArr => V.Select(v => v switch { long l => l, double d => (long)d, _ => throw new InvalidCastException("HALCON stand-in: element is not a number") }).ToArray();

        public void Append(HTuple tuple) { V.AddRange(tuple.V); }

        public HTuple TupleConcat(HTuple t2) { var t = new HTuple(this); t.V.AddRange(t2.V); return t; }

        public static implicit operator HTuple(int v) => new HTuple(v);
        public static implicit operator HTuple(long v) { var t = new HTuple(); t.V.Add(v); return t; }
        public static implicit operator HTuple(double v) => new HTuple(v);
        public static implicit operator HTuple(string v) => new HTuple(v);
        public static implicit operator HTuple(HTupleElement e) { var t = new HTuple(); t.V.Add(e.Value); return t; }
        public static implicit operator int(HTuple t) => t.I;
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator string(HTuple t) => t.V.Count == 1 && t.V[0] is string s ? s : t.ToString();
    }
}
