// Stand-in for HALCON (HalconDotNet), which cannot be had here: thresholds, filters and grey-value statistics.
// Filters read the whole image (pixels outside the domain too) and mirror at the image border
// (index -1 reads 1); they compute only the domain's pixels, and even mask sizes become the next
// odd size, as mean_image documents. Pixels of a result outside its domain keep the input's values
// when the result has the input's type, and are 0 otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace HalconDotNet
{
    internal sealed partial class ImageData
    {
        /// <summary>Channel ch convolved with a Gaussian of the given sigma, differentiated dRow times
        /// along rows and dCol times along columns (0..2 each), over the whole image (borders mirrored).</summary>
        internal float[] Gauss(int ch, double sigma, int dRow, int dCol) => GaussWindow(ch, sigma, sigma, dRow, dCol, 0, 0, Height, Width);

        /// <summary>Like Gauss, for the window of h rows from r0 and w columns from c0 only (row-major h x w);
        /// the window lies inside the image, pixels around it are read as the Gaussian needs them.</summary>
        internal float[] GaussWindow(int ch, double sigmaRow, double sigmaCol, int dRow, int dCol, int r0, int c0, int h, int w)
        {
            float[] kr = FilterOps.GaussKernel(sigmaRow, dRow), kc = FilterOps.GaussKernel(sigmaCol, dCol);
            int rr = kr.Length / 2, rc = kc.Length / 2, width = Width, height = Height;
            var res = new float[Math.Max(0, h) * Math.Max(0, w)];
            if (h <= 0 || w <= 0) return res;
            // Source columns a..b cover every column the mirrored horizontal pass reads.
            int a = Math.Max(0, c0 - rc), b = Math.Min(width - 1, c0 + w - 1 + rc), n = b - a + 1;
            var colMap = new int[w + 2 * rc];
            for (int k = 0; k < colMap.Length; k++) colMap[k] = FilterOps.Mirror(c0 - rc + k, width) - a;
            byte[] bp = Type == "byte" ? Bytes[ch] : null;
            float[] fp = Type == "real" ? Reals[ch] : null;
            Parallel.For(0, h, () => (new float[n], new float[colMap.Length]), (i, _, buf) =>
            {
                var (acc, ext) = buf;
                Array.Clear(acc);
                for (int j = -rr; j <= rr; j++)
                {
                    float kv = kr[j + rr];
                    int off = FilterOps.Mirror(r0 + i - j, height) * width + a;
                    if (bp != null) for (int x = 0; x < n; x++) acc[x] += kv * bp[off + x];
                    else for (int x = 0; x < n; x++) acc[x] += kv * fp[off + x];
                }
                for (int k = 0; k < ext.Length; k++) ext[k] = acc[colMap[k]];
                int o = i * w;
                for (int x = 0; x < w; x++)
                {
                    float s = 0;
                    for (int j = -rc; j <= rc; j++) s += kc[j + rc] * ext[x + rc - j];
                    res[o + x] = s;
                }
                return buf;
            }, _ => { });
            return res;
        }
    }

    /// <summary>Helpers shared by the filters and thresholds.</summary>
    internal static class FilterOps
    {
        /// <summary>Index i mirrored into 0..n-1 without repeating the border pixel (-1 reads 1).</summary>
        public static int Mirror(int i, int n)
        {
            if (i >= 0 && i < n) return i;
            if (n == 1) return 0;
            int p = 2 * (n - 1);
            i %= p;
            if (i < 0) i += p;
            return i < n ? i : p - i;
        }

        /// <summary>Sampled Gaussian (order 0) or its first or second derivative (order 1, 2), integrated over each
        /// pixel; normalised so that it returns 1 for a constant, a unit ramp or x^2/2 respectively.
        /// Convolution: out(x) = sum_j k[j + r] * f(x - j).</summary>
        public static float[] GaussKernel(double sigma, int order)
        {
            if (!(sigma > 0)) throw new ArgumentException("HALCON stand-in: sigma must be positive, not " + sigma);
            if (order < 0 || order > 2) throw new ArgumentException("HALCON stand-in: derivative order " + order + " not supported");
            int r = Math.Max(1, (int)Math.Ceiling(4 * sigma + order));
            var k0 = new double[2 * r + 1];
            var k = new double[2 * r + 1];
            double Phi(double u) => 0.5 * (1 + Erf(u / (sigma * Math.Sqrt(2))));
            double G(double u) => Math.Exp(-u * u / (2 * sigma * sigma)) / (Math.Sqrt(2 * Math.PI) * sigma);
            double G1(double u) => -u / (sigma * sigma) * G(u);
            for (int j = -r; j <= r; j++)
            {
                k0[j + r] = Phi(j + 0.5) - Phi(j - 0.5);
                k[j + r] = order == 0 ? k0[j + r] : order == 1 ? G(j + 0.5) - G(j - 0.5) : G1(j + 0.5) - G1(j - 0.5);
            }
            double s0 = k0.Sum();
            for (int j = 0; j < k0.Length; j++) k0[j] /= s0;
            if (order == 0)
            {
                for (int j = 0; j < k.Length; j++) k[j] = k0[j];
            }
            else if (order == 1)
            {
                double m = 0;
                for (int j = -r; j <= r; j++) m -= j * k[j + r];
                for (int j = 0; j < k.Length; j++) k[j] /= m;
            }
            else
            {
                double s = k.Sum(), m = 0;
                for (int j = 0; j < k.Length; j++) k[j] -= s * k0[j];
                for (int j = -r; j <= r; j++) m += 0.5 * j * j * k[j + r];
                for (int j = 0; j < k.Length; j++) k[j] /= m;
            }
            return k.Select(v => (float)v).ToArray();
        }

        /// <summary>Error function (Abramowitz and Stegun 7.1.26, absolute error below 1.5e-7).</summary>
        public static double Erf(double x)
        {
            double s = Math.Sign(x); x = Math.Abs(x);
            double t = 1 / (1 + 0.3275911 * x);
            double y = 1 - ((((1.061405429 * t - 1.453152027) * t + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
            return s * y;
        }

        /// <summary>The image's domain, clipped to the image.</summary>
        public static Region Dom(ImageData d)
        {
            var dom = d.Domain ?? Region.Empty;
            if (dom.BoundingBox(out int r1, out int c1, out int r2, out int c2) && (r1 < 0 || c1 < 0 || r2 >= d.Height || c2 >= d.Width))
                dom = dom.Clip(d.Width, d.Height);
            return dom;
        }

        /// <summary>Index of the first run of each row r0..r0+h (one more than h entries) in runs.</summary>
        public static int[] RowStarts(Run[] runs, int r0, int h)
        {
            var s = new int[h + 1];
            int k = 0;
            for (int i = 0; i <= h; i++)
            {
                while (k < runs.Length && runs[k].Row < r0 + i) k++;
                s[i] = k;
            }
            return s;
        }

        /// <summary>Half width of a mask: even sizes become the next odd size.</summary>
        public static int Half(HTuple size, string name)
        {
            int m = (int)Math.Round(HTuple.ToD(One(size, name)));
            if (m < 1) throw new ArgumentException("HALCON stand-in: " + name + " must be at least 1, not " + m);
            return m / 2;
        }

        public static object One(HTuple t, string name)
        {
            if (t == null || t.Length < 1) throw new ArgumentException("HALCON stand-in: " + name + " needs a value");
            return t.V[0];
        }

        public static double D(HTuple t, string name) => HTuple.ToD(One(t, name));

        /// <summary>The image objects of an HImage.</summary>
        public static List<ImageData> Images(HImage img) => img.Objs<ImageData>().ToList();

        public static ImageData First(HImage img, string op)
        {
            var l = img.Req();
            if (l.Count == 0) throw new ArgumentException("HALCON stand-in: " + op + " got no image");
            return (ImageData)l[0];
        }

        /// <summary>Result image of the given type with d's domain: a copy of d's planes if the type is the same, zeros otherwise.</summary>
        public static ImageData NewLike(ImageData d, string type)
        {
            var o = type == d.Type ? d.Copy() : new ImageData(d.Width, d.Height, type, d.Channels);
            o.Domain = d.Domain;
            return o;
        }

        /// <summary>Runs the per-row work for every row of the domain's bounding box in parallel and joins
        /// the runs each row produced, in order, into one region.</summary>
        public static Region RegionByRows(Region dom, Func<int, List<Run>> rowWork)
        {
            if (!dom.BoundingBox(out int r0, out _, out int r1, out _)) return Region.Empty;
            int h = r1 - r0 + 1;
            var rows = new List<Run>[h];
            Parallel.For(0, h, i => rows[i] = rowWork(i));
            var all = new List<Run>();
            foreach (var l in rows) if (l != null) all.AddRange(l);
            return new Region(all.ToArray());
        }

        /// <summary>Appends the run [c1, c2] of row r to l, merging with a touching previous run.</summary>
        public static void Add(List<Run> l, int r, int c1, int c2)
        {
            if (l.Count > 0 && l[l.Count - 1].Row == r && l[l.Count - 1].C2 + 1 >= c1)
                l[l.Count - 1] = new Run(r, l[l.Count - 1].C1, Math.Max(c2, l[l.Count - 1].C2));
            else l.Add(new Run(r, c1, c2));
        }

        /// <summary>Region of the domain pixels (first channel) for which keep(row, col, value) holds, or, for a byte
        /// image and a lookup table, for whose grey value lut is true.</summary>
        public static Region Select(ImageData d, Region dom, Func<int, int, double, bool> keep, bool[] lut = null)
        {
            var runs = dom.Runs;
            if (runs.Length == 0 || !dom.BoundingBox(out int r0, out _, out int r1, out _)) return Region.Empty;
            int h = r1 - r0 + 1, w = d.Width;
            var starts = RowStarts(runs, r0, h);
            byte[] bp = d.Type == "byte" ? d.Bytes[0] : null;
            float[] fp = d.Type == "real" ? d.Reals[0] : null;
            if (bp == null) lut = null;
            return RegionByRows(dom, i =>
            {
                var l = new List<Run>();
                for (int k = starts[i]; k < starts[i + 1]; k++)
                {
                    var run = runs[k];
                    int start = -1, off = run.Row * w;
                    for (int c = run.C1; c <= run.C2; c++)
                    {
                        bool inside = lut != null ? lut[bp[off + c]] : keep(run.Row, c, bp != null ? bp[off + c] : fp[off + c]);
                        if (inside && start < 0) start = c;
                        else if (!inside && start >= 0) { l.Add(new Run(run.Row, start, c - 1)); start = -1; }
                    }
                    if (start >= 0) l.Add(new Run(run.Row, start, run.C2));
                }
                return l;
            });
        }

        /// <summary>Box sums of channel ch over a (2*hh+1) x (2*hw+1) mask with mirrored borders, for the rows r0..r0+h-1 and
        /// columns c0..c0+w-1: calls row(i, sums, squareSums) for each row i (squareSums only when squares is set), in parallel bands.</summary>
        public static void BoxSums(ImageData d, int ch, int r0, int c0, int h, int w, int hh, int hw, bool squares, Action<int, double[], double[]> row)
        {
            int width = d.Width, height = d.Height;
            int a = Math.Max(0, c0 - hw), b = Math.Min(width - 1, c0 + w - 1 + hw), n = b - a + 1;
            var colMap = new int[w + 2 * hw];
            for (int k = 0; k < colMap.Length; k++) colMap[k] = Mirror(c0 - hw + k, width) - a;
            byte[] bp = d.Type == "byte" ? d.Bytes[ch] : null;
            float[] fp = d.Type == "real" ? d.Reals[ch] : null;
            const int band = 64;
            int bands = (h + band - 1) / band;
            Parallel.For(0, bands, bi =>
            {
                var cs = new double[n];
                var cq = squares ? new double[n] : null;
                var s = new double[w];
                var q = squares ? new double[w] : null;
                void AddRow(int r, double sign)
                {
                    int off = Mirror(r, height) * width + a;
                    for (int x = 0; x < n; x++)
                    {
                        double v = bp != null ? bp[off + x] : fp[off + x];
                        cs[x] += sign * v;
                        if (squares) cq[x] += sign * v * v;
                    }
                }
                static void Slide(double[] col, int[] map, int m, double[] dst)
                {
                    double acc = 0;
                    for (int k = 0; k < m; k++) acc += col[map[k]];
                    dst[0] = acc;
                    for (int x = 1; x < dst.Length; x++) { acc += col[map[x + m - 1]] - col[map[x - 1]]; dst[x] = acc; }
                }
                int i0 = bi * band, i1 = Math.Min(h, i0 + band);
                for (int r = r0 + i0 - hh; r <= r0 + i0 + hh; r++) AddRow(r, 1);
                for (int i = i0; i < i1; i++)
                {
                    if (i > i0) { AddRow(r0 + i + hh, 1); AddRow(r0 + i - hh - 1, -1); }
                    Slide(cs, colMap, 2 * hw + 1, s);
                    if (squares) Slide(cq, colMap, 2 * hw + 1, q);
                    row(i, s, q);
                }
            });
        }

        /// <summary>Grey-value erosion (min) or dilation (max) of every channel over a (2*hh+1) x (2*hw+1) rectangle.</summary>
        public static ImageData MinMax(ImageData d, int hh, int hw, bool max)
        {
            var o = NewLike(d, d.Type);
            var dom = Dom(d);
            if (!dom.BoundingBox(out int r0, out int c0, out int r1, out int c1)) return o;
            for (int ch = 0; ch < d.Channels; ch++)
            {
                if (d.Type == "byte") MinMaxPlane(d.Bytes[ch], o.Bytes[ch], d.Width, d.Height, dom, r0, c0, r1 - r0 + 1, c1 - c0 + 1, hh, hw, max);
                else MinMaxPlane(d.Reals[ch], o.Reals[ch], d.Width, d.Height, dom, r0, c0, r1 - r0 + 1, c1 - c0 + 1, hh, hw, max);
            }
            return o;
        }

        private static void MinMaxPlane<T>(T[] src, T[] dst, int width, int height, Region dom, int r0, int c0, int h, int w, int hh, int hw, bool max)
            where T : unmanaged, INumber<T>
        {
            int a = Math.Max(0, c0 - hw), b = Math.Min(width - 1, c0 + w - 1 + hw), n = b - a + 1, m = 2 * hw + 1;
            var colMap = new int[w + 2 * hw];
            for (int k = 0; k < colMap.Length; k++) colMap[k] = Mirror(c0 - hw + k, width) - a;
            var runs = dom.Runs;
            var starts = RowStarts(runs, r0, h);
            int vl = Vector<T>.Count;
            Parallel.For(0, h, () => (new T[n], new T[colMap.Length], new T[colMap.Length], new T[colMap.Length]), (i, _, buf) =>
            {
                if (starts[i] == starts[i + 1]) return buf;
                var (acc, ext, fw, bw) = buf;
                // Vertical pass: min/max over the mirrored rows of the mask, vectorised along the row.
                Array.Copy(src, Mirror(r0 + i - hh, height) * width + a, acc, 0, n);
                for (int j = -hh + 1; j <= hh; j++)
                {
                    int off = Mirror(r0 + i + j, height) * width + a;
                    var row = new ReadOnlySpan<T>(src, off, n);
                    int x = 0;
                    for (; x + vl <= n; x += vl)
                    {
                        var va = new Vector<T>(acc, x);
                        var vb = new Vector<T>(row.Slice(x, vl));
                        (max ? Vector.Max(va, vb) : Vector.Min(va, vb)).CopyTo(acc, x);
                    }
                    for (; x < n; x++) acc[x] = max ? T.Max(acc[x], row[x]) : T.Min(acc[x], row[x]);
                }
                // Horizontal pass (van Herk / Gil-Werman): block-wise forward and backward running extremes.
                int len = ext.Length;
                for (int k = 0; k < len; k++) ext[k] = acc[colMap[k]];
                for (int k = 0; k < len; k++)
                    fw[k] = k % m == 0 ? ext[k] : max ? T.Max(fw[k - 1], ext[k]) : T.Min(fw[k - 1], ext[k]);
                for (int k = len - 1; k >= 0; k--)
                    bw[k] = (k % m == m - 1 || k == len - 1) ? ext[k] : max ? T.Max(bw[k + 1], ext[k]) : T.Min(bw[k + 1], ext[k]);
                for (int k = starts[i]; k < starts[i + 1]; k++)
                {
                    var run = runs[k];
                    int off = run.Row * width;
                    for (int c = run.C1; c <= run.C2; c++)
                    {
                        int x = c - c0;
                        dst[off + c] = max ? T.Max(bw[x], fw[x + m - 1]) : T.Min(bw[x], fw[x + m - 1]);
                    }
                }
                return buf;
            }, _ => { });
        }

        /// <summary>Median of every channel of a byte image over a (2*hh+1) x (2*hw+1) rectangle (sliding histogram).</summary>
        public static ImageData Median(ImageData d, int hh, int hw)
        {
            if (d.Type != "byte") throw new ArgumentException("HALCON stand-in: median_rect supports byte images only, not " + d.Type);
            var o = NewLike(d, d.Type);
            var dom = Dom(d);
            var runs = dom.Runs;
            if (!dom.BoundingBox(out int r0, out _, out int r1, out _)) return o;
            int h = r1 - r0 + 1, width = d.Width, height = d.Height, mh = 2 * hh + 1, mw = 2 * hw + 1;
            int rank = mh * mw / 2;
            var starts = RowStarts(runs, r0, h);
            for (int ch = 0; ch < d.Channels; ch++)
            {
                byte[] src = d.Bytes[ch], dst = o.Bytes[ch];
                Parallel.For(0, h, () => (new int[256], new int[mh]), (i, _, buf) =>
                {
                    var (hist, rowOff) = buf;
                    for (int j = 0; j < mh; j++) rowOff[j] = Mirror(r0 + i - hh + j, height) * width;
                    for (int k = starts[i]; k < starts[i + 1]; k++)
                    {
                        var run = runs[k];
                        Array.Clear(hist);
                        for (int c = run.C1 - hw; c <= run.C1 + hw; c++)
                        {
                            int mc = Mirror(c, width);
                            for (int j = 0; j < mh; j++) hist[src[rowOff[j] + mc]]++;
                        }
                        int med = 0, below = 0;
                        while (below + hist[med] <= rank) below += hist[med++];
                        dst[run.Row * width + run.C1] = (byte)med;
                        for (int c = run.C1 + 1; c <= run.C2; c++)
                        {
                            int cOut = Mirror(c - hw - 1, width), cIn = Mirror(c + hw, width);
                            for (int j = 0; j < mh; j++)
                            {
                                // Branch-free: (uint)(v - med) >> 31 is 1 exactly when v < med.
                                int vo = src[rowOff[j] + cOut], vi = src[rowOff[j] + cIn];
                                hist[vo]--;
                                hist[vi]++;
                                below += (int)((uint)(vi - med) >> 31) - (int)((uint)(vo - med) >> 31);
                            }
                            while (below > rank) below -= hist[--med];
                            while (below + hist[med] <= rank) below += hist[med++];
                            dst[run.Row * width + c] = (byte)med;
                        }
                    }
                    return buf;
                }, _ => { });
            }
            return o;
        }

        /// <summary>Mean of every channel over a (2*hh+1) x (2*hw+1) rectangle.</summary>
        public static ImageData Mean(ImageData d, int hh, int hw)
        {
            var o = NewLike(d, d.Type);
            var dom = Dom(d);
            var runs = dom.Runs;
            if (!dom.BoundingBox(out int r0, out int c0, out int r1, out int c1)) return o;
            int h = r1 - r0 + 1, w = c1 - c0 + 1, width = d.Width;
            double n = (2.0 * hh + 1) * (2 * hw + 1);
            var starts = RowStarts(runs, r0, h);
            for (int ch = 0; ch < d.Channels; ch++)
            {
                byte[] bo = o.Type == "byte" ? o.Bytes[ch] : null;
                float[] fo = o.Type == "real" ? o.Reals[ch] : null;
                BoxSums(d, ch, r0, c0, h, w, hh, hw, false, (i, s, _) =>
                {
                    for (int k = starts[i]; k < starts[i + 1]; k++)
                    {
                        var run = runs[k];
                        int off = run.Row * width;
                        for (int c = run.C1; c <= run.C2; c++)
                        {
                            double v = s[c - c0] / n;
                            if (bo != null) bo[off + c] = (byte)Math.Max(0, Math.Min(255, Math.Floor(v + 0.5)));
                            else fo[off + c] = (float)v;
                        }
                    }
                });
            }
            return o;
        }

        /// <summary>Whether g passes a comparison with reference m and margin v: "light" g >= m + v, "dark" g <= m - v,
        /// "equal" m - v <= g <= m + v, "not_equal" otherwise.</summary>
        public static Func<double, double, double, bool> Compare(string lightDark) => lightDark switch
        {
            "light" => (g, m, v) => g >= m + v,
            "dark" => (g, m, v) => g <= m - v,
            "equal" => (g, m, v) => g >= m - v && g <= m + v,
            "not_equal" => (g, m, v) => g < m - v || g > m + v,
            _ => throw new ArgumentException("HALCON stand-in: LightDark '" + lightDark + "' not supported"),
        };

        /// <summary>Mean and standard deviation of channel 0 of d over region ∩ domain; 0 and 0 when empty.</summary>
        public static double Intensity(Region region, ImageData d, out double deviation)
        {
            var rg = region.Intersect(Dom(d));
            double s = 0, q = 0;
            long n = 0;
            int w = d.Width;
            byte[] bp = d.Type == "byte" ? d.Bytes[0] : null;
            float[] fp = d.Type == "real" ? d.Reals[0] : null;
            foreach (var run in rg.Runs)
            {
                int off = run.Row * w;
                for (int c = run.C1; c <= run.C2; c++)
                {
                    double v = bp != null ? bp[off + c] : fp[off + c];
                    s += v; q += v * v;
                }
                n += run.C2 - run.C1 + 1;
            }
            if (n == 0) { deviation = 0; return 0; }
            double mean = s / n;
            deviation = Math.Sqrt(Math.Max(0, q / n - mean * mean));
            return mean;
        }

        /// <summary>Threshold of a 256-bin histogram: Otsu's maximum between-class variance, or (smooth_histo) the single
        /// minimum left after Gaussian smoothing with a growing sigma. Grey values &lt;= the threshold are the dark class.</summary>
        public static int HistoThreshold(long[] hist, string method)
        {
            int lo = Array.FindIndex(hist, v => v > 0), hi = Array.FindLastIndex(hist, v => v > 0);
            if (lo < 0) return 0;
            if (method == "max_separability") return Otsu(hist, lo, hi);
            if (method != "smooth_histo") throw new ArgumentException("HALCON stand-in: binary_threshold method '" + method + "' not supported");
            if (lo == hi) return lo;
            double total = hist.Sum();
            for (double sigma = 0.5; sigma <= 64; sigma *= 1.25)
            {
                var k = GaussKernel(sigma, 0);
                int r = k.Length / 2;
                var sm = new double[256];
                for (int g = 0; g < 256; g++)
                {
                    double s = 0;
                    for (int j = -r; j <= r; j++)
                    {
                        int t = g - j;
                        if (t >= 0 && t < 256) s += k[j + r] * hist[t];
                    }
                    sm[g] = s / total;
                }
                var minima = Minima(sm);
                if (minima.Count == 1) return minima[0];
                if (minima.Count == 0) break;
            }
            // No single valley: the histogram is not bimodal; fall back to Otsu.
            return Otsu(hist, lo, hi);
        }

        /// <summary>Interior minima of a curve (a flat valley counts once, at its middle), ignoring differences below 1e-12.</summary>
        private static List<int> Minima(double[] f)
        {
            // Compress equal neighbours into plateaus, then keep plateaus lower than both neighbours.
            var starts = new List<int>();
            var vals = new List<double>();
            for (int i = 0; i < f.Length; i++)
            {
                if (vals.Count > 0 && Math.Abs(f[i] - vals[vals.Count - 1]) < 1e-12) continue;
                starts.Add(i); vals.Add(f[i]);
            }
            starts.Add(f.Length);
            var res = new List<int>();
            for (int p = 1; p + 1 < vals.Count; p++)
                if (vals[p] < vals[p - 1] && vals[p] < vals[p + 1]) res.Add((starts[p] + starts[p + 1] - 1) / 2);
            return res;
        }

        private static int Otsu(long[] hist, int lo, int hi)
        {
            if (lo == hi) return lo;
            double total = 0, sum = 0;
            for (int g = 0; g < 256; g++) { total += hist[g]; sum += (double)g * hist[g]; }
            double w0 = 0, s0 = 0, best = -1;
            int bestT = lo;
            for (int t = lo; t < hi; t++)
            {
                w0 += hist[t]; s0 += (double)t * hist[t];
                double w1 = total - w0;
                if (w0 == 0 || w1 == 0) continue;
                double m0 = s0 / w0, m1 = (sum - s0) / w1;
                double between = w0 * w1 * (m0 - m1) * (m0 - m1);
                if (between > best) { best = between; bestT = t; }
            }
            return bestT;
        }
    }

    public partial class HImage
    {
        /// <summary>binary_threshold: an automatic global threshold of the first channel over the domain; "dark" gives the
        /// pixels &lt;= usedThreshold, "light" those above it.</summary>
        public HRegion BinaryThreshold(string method, string lightDark, out HTuple usedThreshold)
        {
            if (lightDark != "light" && lightDark != "dark") throw new ArgumentException("HALCON stand-in: binary_threshold LightDark '" + lightDark + "' not supported");
            var regions = new List<Region>();
            var used = new List<long>();
            foreach (var d in FilterOps.Images(this))
            {
                if (d.Type != "byte") throw new ArgumentException("HALCON stand-in: binary_threshold supports byte images only, not " + d.Type);
                var dom = FilterOps.Dom(d);
                var hist = new long[256];
                var p = d.Bytes[0];
                foreach (var run in dom.Runs)
                {
                    int off = run.Row * d.Width;
                    for (int c = run.C1; c <= run.C2; c++) hist[p[off + c]]++;
                }
                int t = FilterOps.HistoThreshold(hist, method);
                used.Add(t);
                regions.Add(lightDark == "dark" ? FilterOps.Select(d, dom, (r, c, g) => g <= t) : FilterOps.Select(d, dom, (r, c, g) => g > t));
            }
            usedThreshold = HTuple.FromI(used);
            return RegionOps.Wrap(regions);
        }

        /// <summary>derivate_gauss for the component "gradient" (magnitude of the Gaussian gradient);
        /// the result is a real image with the input's domain.</summary>
        public HImage DerivateGauss(HTuple sigma, string component)
        {
            if (component != "gradient")
                throw new ArgumentException("HALCON stand-in: derivate_gauss component '" + component + "' not supported");
            // One sigma for both directions; two are (column, row).
            double sc = FilterOps.D(sigma, "Sigma"), sr = sigma.Length > 1 ? HTuple.ToD(sigma.V[1]) : sc;
            var res = new List<ImageData>();
            foreach (var d in FilterOps.Images(this))
            {
                var o = FilterOps.NewLike(d, "real");
                var dom = FilterOps.Dom(d);
                if (dom.BoundingBox(out int r0, out int c0, out int r1, out int c1))
                {
                    int h = r1 - r0 + 1, w = c1 - c0 + 1;
                    for (int ch = 0; ch < d.Channels; ch++)
                    {
                        var fr = d.GaussWindow(ch, sr, sc, 1, 0, r0, c0, h, w);
                        var fc = d.GaussWindow(ch, sr, sc, 0, 1, r0, c0, h, w);
                        var v = new float[fr.Length];
                        for (int k = 0; k < v.Length; k++) v[k] = MathF.Sqrt(fr[k] * fr[k] + fc[k] * fc[k]);
                        var dst = o.Reals[ch];
                        foreach (var run in dom.Runs)
                            Array.Copy(v, (run.Row - r0) * w + run.C1 - c0, dst, run.Row * d.Width + run.C1, run.C2 - run.C1 + 1);
                    }
                }
                res.Add(o);
            }
            return ImagesInternal.Wrap(res);
        }

        /// <summary>dyn_threshold: this image is OrigImage, thresholdImage the reference; compares the first channels pixel by
        /// pixel over the intersection of both domains.</summary>
        public HRegion DynThreshold(HImage thresholdImage, HTuple offset, string lightDark)
        {
            double off = FilterOps.D(offset, "Offset");
            var cmp = FilterOps.Compare(lightDark);
            var refs = FilterOps.Images(thresholdImage);
            var origs = FilterOps.Images(this);
            if (refs.Count != origs.Count && refs.Count != 1) throw new ArgumentException("HALCON stand-in: dyn_threshold needs as many threshold images as images");
            var res = new List<Region>();
            for (int i = 0; i < origs.Count; i++)
            {
                var d = origs[i];
                var t = refs[refs.Count == 1 ? 0 : i];
                if (t.Width != d.Width || t.Height != d.Height) throw new ArgumentException("HALCON stand-in: dyn_threshold images differ in size");
                var dom = FilterOps.Dom(d).Intersect(FilterOps.Dom(t));
                int w = d.Width;
                byte[] tb = t.Type == "byte" ? t.Bytes[0] : null;
                float[] tf = t.Type == "real" ? t.Reals[0] : null;
                res.Add(FilterOps.Select(d, dom, (r, c, g) => cmp(g, tb != null ? tb[r * w + c] : tf[r * w + c], off)));
            }
            return RegionOps.Wrap(res);
        }

        /// <summary>gray_dilation_rect: maximum over a maskHeight x maskWidth rectangle (note the order).</summary>
        public HImage GrayDilationRect(HTuple maskHeight, HTuple maskWidth)
        {
            int hh = FilterOps.Half(maskHeight, "MaskHeight"), hw = FilterOps.Half(maskWidth, "MaskWidth");
            return ImagesInternal.Wrap(FilterOps.Images(this).Select(d => FilterOps.MinMax(d, hh, hw, true)).ToList());
        }

        /// <summary>gray_erosion_rect: minimum over a maskHeight x maskWidth rectangle (note the order).</summary>
        public HImage GrayErosionRect(HTuple maskHeight, HTuple maskWidth)
        {
            int hh = FilterOps.Half(maskHeight, "MaskHeight"), hw = FilterOps.Half(maskWidth, "MaskWidth");
            return ImagesInternal.Wrap(FilterOps.Images(this).Select(d => FilterOps.MinMax(d, hh, hw, false)).ToList());
        }

        /// <summary>intensity: mean and standard deviation of the first channel in the (first) region ∩ the domain.</summary>
        public double Intensity(HRegion regions, out double deviation)
        {
            var rl = regions.Req();
            var d = FilterOps.First(this, "intensity");
            if (rl.Count == 0) { deviation = 0; return 0; }
            return FilterOps.Intensity((Region)rl[0], d, out deviation);
        }

        /// <summary>invert_image: 255 - g for byte images, -g for real images.</summary>
        public HImage InvertImage()
        {
            var res = new List<ImageData>();
            foreach (var d in FilterOps.Images(this))
            {
                var o = FilterOps.NewLike(d, d.Type);
                foreach (var run in FilterOps.Dom(d).Runs)
                {
                    int off = run.Row * d.Width;
                    for (int ch = 0; ch < d.Channels; ch++)
                        for (int c = run.C1; c <= run.C2; c++)
                        {
                            if (d.Type == "byte") o.Bytes[ch][off + c] = (byte)(255 - d.Bytes[ch][off + c]);
                            else o.Reals[ch][off + c] = -d.Reals[ch][off + c];
                        }
                }
                res.Add(o);
            }
            return ImagesInternal.Wrap(res);
        }

        /// <summary>mean_image: mean over a maskWidth x maskHeight rectangle (byte results rounded).</summary>
        public HImage MeanImage(HTuple maskWidth, HTuple maskHeight)
        {
            int hw = FilterOps.Half(maskWidth, "MaskWidth"), hh = FilterOps.Half(maskHeight, "MaskHeight");
            return ImagesInternal.Wrap(FilterOps.Images(this).Select(d => FilterOps.Mean(d, hh, hw)).ToList());
        }

        /// <summary>median_rect: median over a maskWidth x maskHeight rectangle (byte images).</summary>
        public HImage MedianRect(HTuple maskWidth, HTuple maskHeight)
        {
            int hw = FilterOps.Half(maskWidth, "MaskWidth"), hh = FilterOps.Half(maskHeight, "MaskHeight");
            return ImagesInternal.Wrap(FilterOps.Images(this).Select(d => FilterOps.Median(d, hh, hw)).ToList());
        }

        /// <summary>scale_image_max: the domain's grey range min..max (over all channels) stretched linearly to 0..255; byte result.</summary>
        public HImage ScaleImageMax()
        {
            var res = new List<ImageData>();
            foreach (var d in FilterOps.Images(this))
            {
                var o = FilterOps.NewLike(d, "byte");
                var dom = FilterOps.Dom(d);
                double min = double.MaxValue, max = double.MinValue;
                for (int ch = 0; ch < d.Channels; ch++)
                {
                    byte[] bp = d.Type == "byte" ? d.Bytes[ch] : null;
                    float[] fp = d.Type == "real" ? d.Reals[ch] : null;
                    foreach (var run in dom.Runs)
                    {
                        int off = run.Row * d.Width;
                        for (int c = run.C1; c <= run.C2; c++)
                        {
                            double v = bp != null ? bp[off + c] : fp[off + c];
                            if (v < min) min = v;
                            if (v > max) max = v;
                        }
                    }
                }
                double scale = max > min ? 255.0 / (max - min) : 0;
                for (int ch = 0; ch < d.Channels; ch++)
                {
                    byte[] bp = d.Type == "byte" ? d.Bytes[ch] : null;
                    float[] fp = d.Type == "real" ? d.Reals[ch] : null;
                    byte[] dst = o.Bytes[ch];
                    foreach (var run in dom.Runs)
                    {
                        int off = run.Row * d.Width;
                        for (int c = run.C1; c <= run.C2; c++)
                        {
                            double v = bp != null ? bp[off + c] : fp[off + c];
                            dst[off + c] = (byte)Math.Min(255, Math.Floor((v - min) * scale + 0.5));
                        }
                    }
                }
                res.Add(o);
            }
            return ImagesInternal.Wrap(res);
        }

        /// <summary>threshold: one region per image of the domain pixels with minGray &lt;= g &lt;= maxGray (first channel).</summary>
        public HRegion Threshold(HTuple minGray, HTuple maxGray)
        {
            double lo = FilterOps.D(minGray, "MinGray"), hi = FilterOps.D(maxGray, "MaxGray");
            var res = new List<Region>();
            foreach (var d in FilterOps.Images(this))
            {
                if (d.Type == "byte")
                {
                    var lut = new bool[256];
                    for (int g = 0; g < 256; g++) lut[g] = g >= lo && g <= hi;
                    res.Add(FilterOps.Select(d, FilterOps.Dom(d), null, lut));
                }
                else res.Add(FilterOps.Select(d, FilterOps.Dom(d), (r, c, g) => g >= lo && g <= hi));
            }
            return RegionOps.Wrap(res);
        }

        /// <summary>var_threshold: compares g with the local mean m of a maskWidth x maskHeight window, with margin
        /// v = max(stdDevScale * dev, absThreshold) for stdDevScale &gt;= 0 and min(...) otherwise (dev: local standard deviation).</summary>
        public HRegion VarThreshold(HTuple maskWidth, HTuple maskHeight, HTuple stdDevScale, HTuple absThreshold, string lightDark)
        {
            int hw = FilterOps.Half(maskWidth, "MaskWidth"), hh = FilterOps.Half(maskHeight, "MaskHeight");
            double scale = FilterOps.D(stdDevScale, "StdDevScale"), abs = FilterOps.D(absThreshold, "AbsThreshold");
            var cmp = FilterOps.Compare(lightDark);
            double n = (2.0 * hh + 1) * (2 * hw + 1);
            var res = new List<Region>();
            foreach (var d in FilterOps.Images(this))
            {
                var dom = FilterOps.Dom(d);
                var runs = dom.Runs;
                if (!dom.BoundingBox(out int r0, out int c0, out int r1, out int c1)) { res.Add(Region.Empty); continue; }
                int h = r1 - r0 + 1, w = c1 - c0 + 1, width = d.Width;
                var starts = FilterOps.RowStarts(runs, r0, h);
                var rows = new List<Run>[h];
                byte[] bp = d.Type == "byte" ? d.Bytes[0] : null;
                float[] fp = d.Type == "real" ? d.Reals[0] : null;
                FilterOps.BoxSums(d, 0, r0, c0, h, w, hh, hw, true, (i, s, q) =>
                {
                    var l = new List<Run>();
                    for (int k = starts[i]; k < starts[i + 1]; k++)
                    {
                        var run = runs[k];
                        int off = run.Row * width;
                        for (int c = run.C1; c <= run.C2; c++)
                        {
                            double m = s[c - c0] / n;
                            // Running sums of real values drift slightly: a variance within that noise is 0.
                            double e2 = q[c - c0] / n, var = e2 - m * m;
                            double dev = var > 1e-9 * e2 ? Math.Sqrt(var) : 0;
                            double v = scale >= 0 ? Math.Max(scale * dev, abs) : Math.Min(scale * dev, abs);
                            double g = bp != null ? bp[off + c] : fp[off + c];
                            if (cmp(g, m, v)) FilterOps.Add(l, run.Row, c, c);
                        }
                    }
                    rows[i] = l;
                });
                var all = new List<Run>();
                foreach (var l in rows) all.AddRange(l);
                res.Add(new Region(all.ToArray()));
            }
            return RegionOps.Wrap(res);
        }
    }

    public partial class HRegion
    {
        /// <summary>intensity: mean and standard deviation of the image's first channel in the (first) region ∩ its domain.</summary>
        public double Intensity(HImage image, out double deviation)
        {
            var rl = Req();
            var d = FilterOps.First(image, "intensity");
            if (rl.Count == 0) { deviation = 0; return 0; }
            return FilterOps.Intensity((Region)rl[0], d, out deviation);
        }
    }
}
