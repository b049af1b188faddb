// Stand-in for HALCON (HalconDotNet), which cannot be had here: tuple arithmetic and functions, tuple files, 2-D transforms, geometry helpers, 1-D measuring.
// This file: HTuple operators and Tuple* functions, ToString, tuple files (BTUP1), HSystem and the
// tuple members of HOperatorSet. 2-D transforms and geometry are in TupleOps.Geometry.cs, 1-D
// measuring in TupleOps.Measure.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace HalconDotNet
{
    public partial class HTuple
    {
        /// <summary>Element-wise cosine (real result).</summary>
        public HTuple TupleCos() => MapReal(Math.Cos);

        /// <summary>Radians to degrees (real result).</summary>
        public HTuple TupleDeg() => MapReal(x => x * 180.0 / Math.PI);

        /// <summary>A tuple of length copies of the single value constVal (its type is kept).</summary>
        public static HTuple TupleGenConst(HTuple length, HTuple constVal)
        {
            int n = length.I;
            if (n < 0) throw new ArgumentException("HALCON stand-in: tuple_gen_const length is negative");
            if (constVal.V.Count != 1) throw new ArgumentException("HALCON stand-in: tuple_gen_const needs exactly one constant");
            var t = new HTuple();
            for (int i = 0; i < n; i++) t.V.Add(constVal.V[0]);
            return t;
        }

        /// <summary>The number of elements as a one-element integer tuple.</summary>
        public HTuple TupleLength() { var t = new HTuple(); t.V.Add((long)V.Count); return t; }

        /// <summary>The largest element (integer if all elements are integers); empty for an empty tuple.</summary>
        public HTuple TupleMax() => Extreme(1);

        /// <summary>The arithmetic mean as a real; empty for an empty tuple.</summary>
        public HTuple TupleMean()
        {
            if (V.Count == 0) return new HTuple();
            double sum = 0;
            foreach (var v in V) sum += Number(v);
            return new HTuple(sum / V.Count);
        }

        /// <summary>The smallest element (integer if all elements are integers); empty for an empty tuple.</summary>
        public HTuple TupleMin() => Extreme(-1);

        /// <summary>Degrees to radians (real result).</summary>
        public HTuple TupleRad() => MapReal(x => x * Math.PI / 180.0);

        /// <summary>The tuple without the elements at the 0-based indices; duplicates and indices out of range are ignored.</summary>
        public HTuple TupleRemove(HTuple index)
        {
            var drop = new HashSet<int>(index.V.Select(ToIndex));
            var t = new HTuple();
            for (int i = 0; i < V.Count; i++)
                if (!drop.Contains(i)) t.V.Add(V[i]);
            return t;
        }

        /// <summary>The elements at the 0-based indices, in the order of the indices.</summary>
        public HTuple TupleSelect(HTuple index)
        {
            var t = new HTuple();
            foreach (var iv in index.V)
            {
                int i = ToIndex(iv);
                if (i < 0 || i >= V.Count) throw new IndexOutOfRangeException($"HALCON stand-in: tuple_select index {i} out of range 0..{V.Count - 1}");
                t.V.Add(V[i]);
            }
            return t;
        }

        /// <summary>Element-wise sine (real result).</summary>
        public HTuple TupleSin() => MapReal(Math.Sin);

        /// <summary>The elements sorted ascending (numbers by value, strings ordinally).</summary>
        public HTuple TupleSort()
        {
            var t = new HTuple();
            foreach (int i in SortedIndices()) t.V.Add(V[i]);
            return t;
        }

        /// <summary>The indices that sort the tuple ascending (stable), as integers.</summary>
        public HTuple TupleSortIndex() => FromI(SortedIndices());

        /// <summary>Writes the tuple to a BTUP1 text file (see TupleFile).</summary>
        public void WriteTuple(string fileName) { TupleFile.Write(this, fileName); }

        /// <summary>One string element prints as its text, one number as the number, otherwise [a, b, ...].</summary>
        public override string ToString()
        {
            if (V.Count == 1) return FormatElement(V[0]);
            return "[" + string.Join(", ", V.Select(FormatElement)) + "]";
        }

        /// <summary>Element-wise sum; with a string operand the texts are concatenated.</summary>
        public static HTuple operator +(HTuple a, HTuple b) => ElementWise(a, b, "+", (x, y) =>
        {
            if (x is string || y is string) return FormatElement(x) + FormatElement(y);
            if (x is long lx && y is long ly) return lx + ly;
            return Number(x) + Number(y);
        });

        /// <summary>Element-wise difference.</summary>
        public static HTuple operator -(HTuple a, HTuple b) => ElementWise(a, b, "-", (x, y) =>
        {
            if (x is long lx && y is long ly) return lx - ly;
            return Number(x) - Number(y);
        });

        /// <summary>Element-wise product.</summary>
        public static HTuple operator *(HTuple a, HTuple b) => ElementWise(a, b, "*", (x, y) =>
        {
            if (x is long lx && y is long ly) return lx * ly;
            return Number(x) * Number(y);
        });

        /// <summary>Element-wise quotient; integer / integer is integer division (truncating), as in HALCON.</summary>
        public static HTuple operator /(HTuple a, HTuple b) => ElementWise(a, b, "/", (x, y) =>
        {
            if (x is long lx && y is long ly)
            {
                if (ly == 0) throw new DivideByZeroException("HALCON stand-in: integer division by zero");
                return lx / ly;
            }
            double dy = Number(y);
            if (dy == 0) throw new DivideByZeroException("HALCON stand-in: division by zero");
            return Number(x) / dy;
        });

        public static bool operator <(HTuple a, HTuple b) => Compare(a, b) < 0;
        public static bool operator >(HTuple a, HTuple b) => Compare(a, b) > 0;
        public static bool operator >=(HTuple a, HTuple b) => Compare(a, b) >= 0;
        public static bool operator <=(HTuple a, HTuple b) => Compare(a, b) <= 0;

        /// <summary>Numeric value of an element; a string or handle throws.</summary>
        internal static double Number(object v) => v switch
        {
            long l => l,
            double d => d,
            _ => throw new ArgumentException("HALCON stand-in: tuple element is not a number: " + FormatElement(v)),
        };

        /// <summary>An index element: an integer, or a real without fraction.</summary>
        internal static int ToIndex(object v)
        {
            if (v is long l) return (int)l;
            if (v is double d && d == Math.Floor(d)) return (int)d;
            throw new ArgumentException("HALCON stand-in: tuple index is not an integer: " + FormatElement(v));
        }

        /// <summary>How HALCON prints one element: integers plainly, reals short (6 significant digits, invariant culture, always with a point or exponent), strings as they are.</summary>
        internal static string FormatElement(object v) => v switch
        {
            long l => l.ToString(CultureInfo.InvariantCulture),
            double d => FormatReal(d),
            string s => s,
            null => "",
            _ => "<handle " + v.GetType().Name + ">",
        };

        internal static string FormatReal(double d)
        {
            if (double.IsNaN(d)) return "nan";
            if (double.IsInfinity(d)) return d > 0 ? "inf" : "-inf";
            string s = d.ToString("G6", CultureInfo.InvariantCulture);
            if (s.Contains('E')) return s.Replace('E', 'e');
            return s.Contains('.') ? s : s + ".0";
        }

        private HTuple MapReal(Func<double, double> f)
        {
            var t = new HTuple();
            foreach (var v in V) t.V.Add(f(Number(v)));
            return t;
        }

        /// <summary>Applies op element by element; a one-element operand is broadcast, an empty operand gives an empty tuple.</summary>
        private static HTuple ElementWise(HTuple a, HTuple b, string name, Func<object, object, object> op)
        {
            int na = a.V.Count, nb = b.V.Count;
            var t = new HTuple();
            if (na == 0 || nb == 0) return t;
            if (na != nb && na != 1 && nb != 1)
                throw new ArgumentException($"HALCON stand-in: operator {name} on tuples of lengths {na} and {nb}");
            int n = Math.Max(na, nb);
            for (int i = 0; i < n; i++) t.V.Add(op(a.V[na == 1 ? 0 : i], b.V[nb == 1 ? 0 : i]));
            return t;
        }

        /// <summary>Lexicographic order: element by element (numbers by value, strings ordinally), then the shorter tuple first.</summary>
        internal static int Compare(HTuple a, HTuple b)
        {
            int n = Math.Min(a.V.Count, b.V.Count);
            for (int i = 0; i < n; i++)
            {
                int c = CompareElements(a.V[i], b.V[i]);
                if (c != 0) return c;
            }
            return a.V.Count.CompareTo(b.V.Count);
        }

        private static int CompareElements(object x, object y)
        {
            if (x is string sx && y is string sy) return Math.Sign(string.CompareOrdinal(sx, sy));
            if (x is long lx && y is long ly) return lx.CompareTo(ly);
            if ((x is long || x is double) && (y is long || y is double)) return Number(x).CompareTo(Number(y));
            throw new ArgumentException($"HALCON stand-in: cannot compare {FormatElement(x)} with {FormatElement(y)}");
        }

        /// <summary>Max (sign 1) or min (sign -1) of all elements.</summary>
        private HTuple Extreme(int sign)
        {
            var t = new HTuple();
            if (V.Count == 0) return t;
            bool allStrings = V.All(v => v is string);
            if (!allStrings && !V.All(v => v is long || v is double))
                throw new ArgumentException("HALCON stand-in: tuple_max/tuple_min need all numbers or all strings");
            object best = V[0];
            foreach (var v in V.Skip(1))
                if (CompareElements(v, best) * sign > 0) best = v;
            if (!allStrings && V.Any(v => v is double)) best = Number(best);
            t.V.Add(best);
            return t;
        }

        private int[] SortedIndices()
        {
            bool allStrings = V.All(v => v is string);
            if (!allStrings && !V.All(v => v is long || v is double))
                throw new ArgumentException("HALCON stand-in: tuple_sort needs all numbers or all strings");
            var idx = Enumerable.Range(0, V.Count).ToArray();
            // OrderBy is a stable sort.
            return idx.OrderBy(i => i, Comparer<int>.Create((i, j) => CompareElements(V[i], V[j]))).ToArray();
        }
    }

    /// <summary>
    /// The stand-in's tuple file (*.tup), plain UTF-8 text:
    /// line 1 the magic word BTUP1, line 2 the number of elements, then one element per line as a
    /// type tag, one space and the value: "i 42" (integer), "d 0.1" (real, round-trip format,
    /// invariant culture), "s text" (string; backslash escapes \\, \n, \r).
    /// </summary>
    internal static class TupleFile
    {
        public const string Magic = "BTUP1";

        public static void Write(HTuple t, string fileName)
        {
            var sb = new StringBuilder();
            sb.Append(Magic).Append('\n').Append(t.V.Count.ToString(CultureInfo.InvariantCulture)).Append('\n');
            foreach (var v in t.V)
            {
                switch (v)
                {
                    case long l: sb.Append("i ").Append(l.ToString(CultureInfo.InvariantCulture)); break;
                    case double d: sb.Append("d ").Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                    case string s: sb.Append("s ").Append(s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r")); break;
                    default: throw new ArgumentException("HALCON stand-in: a handle cannot be written to a tuple file");
                }
                sb.Append('\n');
            }
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));
        }

        public static HTuple Read(string fileName)
        {
            var lines = File.ReadAllText(fileName, Encoding.UTF8).Split('\n');
            if (lines.Length < 2 || lines[0].TrimEnd('\r') != Magic)
                throw new InvalidDataException($"HALCON stand-in: {fileName} is not a {Magic} tuple file");
            int n = int.Parse(lines[1].TrimEnd('\r'), CultureInfo.InvariantCulture);
            if (lines.Length < n + 2) throw new InvalidDataException($"HALCON stand-in: {fileName} holds fewer than {n} elements");
            var t = new HTuple();
            for (int i = 0; i < n; i++)
            {
                string line = lines[i + 2];
                if (line.EndsWith("\r")) line = line.Substring(0, line.Length - 1);
                if (line.Length < 2 || line[1] != ' ') throw new InvalidDataException($"HALCON stand-in: {fileName} line {i + 3} is not an element");
                string val = line.Substring(2);
                switch (line[0])
                {
                    case 'i': t.V.Add(long.Parse(val, NumberStyles.Integer, CultureInfo.InvariantCulture)); break;
                    case 'd': t.V.Add(double.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture)); break;
                    case 's': t.V.Add(Unescape(val)); break;
                    default: throw new InvalidDataException($"HALCON stand-in: {fileName} line {i + 3} has unknown type tag '{line[0]}'");
                }
            }
            return t;
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '\\' && i + 1 < s.Length)
                {
                    char e = s[++i];
                    sb.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e);
                }
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>A file name passed as a tuple: its single string element.</summary>
        public static string Name(HTuple fileName) =>
            fileName.V.Count == 1 && fileName.V[0] is string s ? s : throw new ArgumentException("HALCON stand-in: file name must be one string");
    }

    public static partial class HSystem
    {
        /// <summary>The image frame that regions are clipped to (system parameters 'width' and 'height').</summary>
        internal static int Width = 10000, Height = 10000;

        /// <summary>Seconds on a monotonic clock (for timing differences).</summary>
        public static double CountSeconds() => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;

        /// <summary>Sets 'width'/'height' (the clipping frame), 'parallelize_operators' and 'init_new_image' ('true'/'false', checked only).</summary>
        public static void SetSystem(HTuple systemParameter, HTuple value)
        {
            string name = systemParameter.V.Count == 1 && systemParameter.V[0] is string s ? s
                : throw new ArgumentException("HALCON stand-in: set_system needs one parameter name");
            if (value.V.Count != 1) throw new ArgumentException($"HALCON stand-in: set_system '{name}' needs one value");
            switch (name)
            {
                case "width":
                case "height":
                    int n = value.I;
                    if (n <= 0) throw new ArgumentException($"HALCON stand-in: set_system '{name}' must be positive");
                    if (name == "width") Width = n; else Height = n;
                    break;
                case "parallelize_operators":
                case "init_new_image":
                    if (!(value.V[0] is string b) || (b != "true" && b != "false"))
                        throw new ArgumentException($"HALCON stand-in: set_system '{name}' takes 'true' or 'false'");
                    break;
                default:
                    throw new ArgumentException($"HALCON stand-in: system parameter '{name}' is not supported");
            }
        }
    }

    public static partial class HOperatorSet
    {
        /// <summary>Intersection of the infinite lines A1-A2 and B1-B2; parallel lines give empty row/column, identical lines also isOverlapping 1.</summary>
        public static void IntersectionLines(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple row, out HTuple column, out HTuple isOverlapping)
        {
            row = new HTuple();
            column = new HTuple();
            bool overlap = false;
            if (LineGeometry.IntersectLines(rowA1.D, columnA1.D, rowA2.D, columnA2.D, rowB1.D, columnB1.D, rowB2.D, columnB2.D, out double r, out double c, out overlap))
            {
                row = new HTuple(r);
                column = new HTuple(c);
            }
            isOverlapping = new HTuple(overlap ? 1 : 0);
        }

        /// <summary>Reads a BTUP1 tuple file.</summary>
        public static void ReadTuple(HTuple fileName, out HTuple tuple)
        {
            tuple = TupleFile.Read(TupleFile.Name(fileName));
        }

        /// <summary>Element-wise absolute value (integers stay integers).</summary>
        public static void TupleAbs(HTuple t, out HTuple abs)
        {
            abs = new HTuple();
            foreach (var v in t.V)
            {
                if (v is long l) abs.V.Add(Math.Abs(l));
                else abs.V.Add(Math.Abs(HTuple.Number(v)));
            }
        }

        /// <summary>A tuple of length copies of constVal.</summary>
        public static void TupleGenConst(HTuple length, HTuple constVal, out HTuple newtuple)
        {
            newtuple = HTuple.TupleGenConst(length, constVal);
        }

        /// <summary>Writes a BTUP1 tuple file.</summary>
        public static void WriteTuple(HTuple tuple, HTuple fileName) { TupleFile.Write(tuple, TupleFile.Name(fileName)); }
    }
}
