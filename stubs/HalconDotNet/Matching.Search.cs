// Stand-in for HALCON (HalconDotNet), which cannot be had here: the template search behind shape, NCC and deformable matching, and the shape model's edge contours.
// Every model is a grey template whose origin is its centre. The search is normalised
// cross-correlation over an angle range, coarse to fine: exhaustive on the top pyramid level,
// candidates tracked down the levels in a small neighbourhood, subpixel refinement at level 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace HalconDotNet
{
    /// <summary>A plane of float grey values, row-major.</summary>
    internal sealed class Plane
    {
        public readonly int W, H;
        public readonly float[] P;

        public Plane(int w, int h) { W = w; H = h; P = new float[(long)w * h]; }

        /// <summary>The next pyramid level: the mean of each 2 x 2 block (odd last row/column dropped).</summary>
        public Plane Half()
        {
            var d = new Plane(Math.Max(1, W / 2), Math.Max(1, H / 2));
            int w = W;
            Parallel.For(0, d.H, r =>
            {
                int r0 = Math.Min(2 * r, H - 1), r1 = Math.Min(2 * r + 1, H - 1);
                for (int c = 0; c < d.W; c++)
                {
                    int c0 = Math.Min(2 * c, W - 1), c1 = Math.Min(2 * c + 1, W - 1);
                    d.P[r * d.W + c] = 0.25f * (P[r0 * w + c0] + P[r0 * w + c1] + P[r1 * w + c0] + P[r1 * w + c1]);
                }
            });
            return d;
        }

        /// <summary>Bilinear grey value at (row, col), clamped to the plane.</summary>
        public double Bilinear(double row, double col)
        {
            row = Math.Max(0, Math.Min(H - 1, row));
            col = Math.Max(0, Math.Min(W - 1, col));
            int r0 = Math.Min((int)row, H - 1), c0 = Math.Min((int)col, W - 1);
            int r1 = Math.Min(r0 + 1, H - 1), c1 = Math.Min(c0 + 1, W - 1);
            double fr = row - r0, fc = col - c0;
            double top = P[r0 * W + c0] * (1 - fc) + P[r0 * W + c1] * fc;
            double bot = P[r1 * W + c0] * (1 - fc) + P[r1 * W + c1] * fc;
            return top * (1 - fr) + bot * fr;
        }
    }

    /// <summary>A matching model: a grey template; its origin (the point a match refers to) is its centre ((h-1)/2, (w-1)/2).</summary>
    internal sealed class MatchTemplate
    {
        public readonly int Width, Height;
        private readonly List<Plane> levels = new List<Plane>();

        private MatchTemplate(Plane p) { Width = p.W; Height = p.H; levels.Add(p); }

        public double OriginRow => (Height - 1) / 2.0;
        public double OriginCol => (Width - 1) / 2.0;

        /// <summary>The template at pyramid level l (2 x 2 means of level l-1).</summary>
        public Plane Level(int l)
        {
            lock (levels)
            {
                while (levels.Count <= l) levels.Add(levels[levels.Count - 1].Half());
                return levels[l];
            }
        }

        /// <summary>Reads a model file: an 8-bit BMP of the template. Missing or unreadable: throws.</summary>
        public static MatchTemplate Read(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                throw new FileNotFoundException("HALCON stand-in: model file not found: " + fileName, fileName);
            ImageData img;
            try { img = ImageData.ReadFile(fileName); }
            catch (Exception e) { throw new InvalidDataException("HALCON stand-in: model file is not a readable BMP: " + fileName, e); }
            return FromImage(img);
        }

        /// <summary>Template from an image: its grey values (luminance of a three-channel image), whole frame.</summary>
        public static MatchTemplate FromImage(ImageData img)
        {
            if (img.Width < 2 || img.Height < 2) throw new InvalidDataException("HALCON stand-in: model template is smaller than 2 x 2");
            var p = new Plane(img.Width, img.Height);
            bool rgb = img.Channels >= 3;
            for (int r = 0; r < img.Height; r++)
                for (int c = 0; c < img.Width; c++)
                    p.P[r * img.Width + c] = (float)(rgb
                        ? 0.299 * img.Get(0, r, c) + 0.587 * img.Get(1, r, c) + 0.114 * img.Get(2, r, c)
                        : img.Get(0, r, c));
            return new MatchTemplate(p);
        }

        /// <summary>
        /// The template's outline relative to the origin, scaled by factor: the closed rectangle through
        /// the centres of its corner pixels, so that a filled region of it covers the template's pixels.
        /// </summary>
        public Contour Outline(double factor)
        {
            double hr = (Height - 1) / 2.0 * factor, hc = (Width - 1) / 2.0 * factor;
            return new Contour(new[] { -hr, -hr, hr, hr, -hr }, new[] { -hc, hc, hc, -hc, -hc });
        }

        /// <summary>
        /// The template's edges relative to the origin, scaled by factor: sub-pixel Canny edges (sigma 1),
        /// hysteresis at a quarter and at half the strongest gradient amplitude of the template.
        /// </summary>
        public List<Contour> Edges(double factor)
        {
            var img = new ImageData(Width, Height, "real", 1);
            Array.Copy(levels[0].P, img.Reals[0], img.Reals[0].Length);
            float[] gr = img.Gauss(0, 1, 1, 0), gc = img.Gauss(0, 1, 0, 1);
            double max = 0;
            for (int i = 0; i < gr.Length; i++) max = Math.Max(max, Math.Sqrt((double)gr[i] * gr[i] + (double)gc[i] * gc[i]));
            return XldExtract.Edges(img, 1, max / 4, max / 2).Select(c => new Contour(
                c.Rows.Select(r => (r - OriginRow) * factor).ToArray(), c.Cols.Select(v => (v - OriginCol) * factor).ToArray())).ToList();
        }

        /// <summary>The outline placed at a match: rotated by angle about the origin, origin moved to (row, col).</summary>
        public Contour OutlineAt(double row, double col, double angle) => Place(Outline(1), row, col, angle);

        /// <summary>The template's full area (pixel borders) placed at a match, as 4 corners.</summary>
        public Contour AreaAt(double row, double col, double angle)
        {
            double hr = Height / 2.0, hc = Width / 2.0;
            return Place(new Contour(new[] { -hr, -hr, hr, hr }, new[] { -hc, hc, hc, -hc }), row, col, angle);
        }

        private static Contour Place(Contour o, double row, double col, double angle)
        {
            double cs = Math.Cos(angle), sn = Math.Sin(angle);
            var rows = new double[o.Count];
            var cols = new double[o.Count];
            for (int i = 0; i < o.Count; i++)
            {
                rows[i] = row + cs * o.Rows[i] - sn * o.Cols[i];
                cols[i] = col + sn * o.Rows[i] + cs * o.Cols[i];
            }
            return new Contour(rows, cols);
        }
    }

    /// <summary>The template rotated to one angle on one level: per footprint row a run of zero-mean values.</summary>
    internal sealed class RotTemplate
    {
        public int[] Dy, Dx, Len, Start;
        public float[] Vals;
        public int N;
        public double SumT2;
        public int MinDy, MaxDy, MinDx, MaxDx;

        /// <summary>
        /// Rotates template t (origin oR, oC) by angle about its origin. The reference point sits at
        /// (i + fR, j + fC) for integer (i, j); a footprint pixel (i + dy, j + dx) takes the template's
        /// bilinear value at the rotated-back position. Only pixels that fall inside the template count.
        /// </summary>
        public static RotTemplate Build(Plane t, double oR, double oC, double fR, double fC, double angle)
        {
            double cs = Math.Cos(angle), sn = Math.Sin(angle);
            int rad = (int)Math.Ceiling(Math.Sqrt((double)t.H * t.H + (double)t.W * t.W) / 2) + 2;
            const double eps = 1e-6;
            var dy = new List<int>(); var dx = new List<int>(); var len = new List<int>(); var start = new List<int>();
            var vals = new List<float>();
            for (int y = -rad; y <= rad; y++)
            {
                double dr = y - fR;
                int first = int.MaxValue, last = int.MinValue;
                for (int x = -rad; x <= rad; x++)
                {
                    double dc = x - fC;
                    double tr = oR + cs * dr + sn * dc, tc = oC - sn * dr + cs * dc;
                    if (tr >= -eps && tr <= t.H - 1 + eps && tc >= -eps && tc <= t.W - 1 + eps)
                    {
                        if (x < first) first = x;
                        last = x;
                    }
                }
                if (first > last) continue;
                dy.Add(y); dx.Add(first); len.Add(last - first + 1); start.Add(vals.Count);
                for (int x = first; x <= last; x++)
                {
                    double dc = x - fC;
                    vals.Add((float)t.Bilinear(oR + cs * dr + sn * dc, oC - sn * dr + cs * dc));
                }
            }
            var rt = new RotTemplate { Dy = dy.ToArray(), Dx = dx.ToArray(), Len = len.ToArray(), Start = start.ToArray(), Vals = vals.ToArray(), N = vals.Count };
            double mean = rt.N > 0 ? vals.Sum(v => (double)v) / rt.N : 0;
            double s2 = 0;
            for (int i = 0; i < rt.N; i++) { rt.Vals[i] = (float)(rt.Vals[i] - mean); s2 += (double)rt.Vals[i] * rt.Vals[i]; }
            rt.SumT2 = s2;
            rt.MinDy = rt.Dy.Length > 0 ? rt.Dy.Min() : 0; rt.MaxDy = rt.Dy.Length > 0 ? rt.Dy.Max() : 0;
            rt.MinDx = int.MaxValue; rt.MaxDx = int.MinValue;
            for (int k = 0; k < rt.Dy.Length; k++) { rt.MinDx = Math.Min(rt.MinDx, rt.Dx[k]); rt.MaxDx = Math.Max(rt.MaxDx, rt.Dx[k] + rt.Len[k] - 1); }
            return rt;
        }

        /// <summary>True if the template has grey-value structure (a flat template matches nothing).</summary>
        public bool Usable => N > 0 && SumT2 > 1e-6 * N;
    }

    /// <summary>The settings of one search.</summary>
    internal sealed class MatchParams
    {
        public double AngleStart, AngleExtent, MinScore, MaxOverlap;
        public int NumMatches, NumLevels;
        public bool SubPixel;
    }

    /// <summary>One match: origin position, angle, score and the index of the model.</summary>
    internal struct MatchResult
    {
        public double Row, Col, Angle, Score;
        public int Model;
    }

    /// <summary>Normalised cross-correlation search of templates in an image, coarse to fine.</summary>
    internal static class NccMatcher
    {
        private const double MaxAngleStep = 0.15;

        /// <summary>Reads the search settings of find_*_model from the operator's tuples.</summary>
        public static MatchParams Params(HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, string subPixel, HTuple numLevels)
        {
            var p = new MatchParams
            {
                AngleStart = First(angleStart, "AngleStart"),
                AngleExtent = First(angleExtent, "AngleExtent"),
                MinScore = First(minScore, "MinScore"),
                NumMatches = (int)First(numMatches, "NumMatches"),
                MaxOverlap = First(maxOverlap, "MaxOverlap"),
                NumLevels = (int)First(numLevels, "NumLevels"),
            };
            if (p.AngleExtent < 0) { p.AngleStart += p.AngleExtent; p.AngleExtent = -p.AngleExtent; }
            if (p.NumMatches < 0) throw new ArgumentException("HALCON stand-in: NumMatches must not be negative");
            switch (subPixel)
            {
                case "none": case "false": p.SubPixel = false; break;
                case "true": case "interpolation": case "least_squares": case "least_squares_high": case "least_squares_very_high": p.SubPixel = true; break;
                default: throw new ArgumentException("HALCON stand-in: SubPixel mode not supported: " + subPixel);
            }
            return p;
        }

        /// <summary>The first element of a numeric parameter tuple.</summary>
        public static double First(HTuple t, string name)
        {
            if (t == null || t.Length == 0) throw new ArgumentException("HALCON stand-in: parameter " + name + " is empty");
            return HTuple.ToD(t.V[0]);
        }

        /// <summary>The first image of an image object.</summary>
        public static ImageData FirstImage(HObject image)
        {
            var img = image.Objs<ImageData>().FirstOrDefault();
            return img ?? throw new ArgumentException("HALCON stand-in: the image object holds no image");
        }

        /// <summary>
        /// Searches every model (a null entry, a handle never read, throws) in the first channel of the
        /// image, with the origin inside the domain; the template is compared with the image around it,
        /// beyond the domain but inside the image. Results best first, without overlaps beyond MaxOverlap
        /// (also across models), at most NumMatches of all models together (0 = all).
        /// </summary>
        public static List<MatchResult> Find(ImageData image, IList<MatchTemplate> models, MatchParams p)
        {
            var all = new List<MatchResult>();
            if (models.Any(t => t == null)) throw new InvalidOperationException("HALCON stand-in: model handle not read");
            var area = image.Domain.Intersect(Region.Rectangle(0, 0, image.Height - 1, image.Width - 1));
            if (models.Count == 0 || !area.BoundingBox(out int ar1, out int ac1, out int ar2, out int ac2)) return all;
            int reach = models.Max(t => (int)Math.Ceiling(Math.Sqrt((double)t.Width * t.Width + (double)t.Height * t.Height) / 2) + 1);
            ar1 = Math.Max(0, ar1 - reach); ac1 = Math.Max(0, ac1 - reach);
            ar2 = Math.Min(image.Height - 1, ar2 + reach); ac2 = Math.Min(image.Width - 1, ac2 + reach);
            var pyr = new List<Plane> { Crop(image, ar1, ac1, ar2, ac2) };
            for (int m = 0; m < models.Count; m++)
            {
                var tpl = models[m];
                if (tpl.Height > pyr[0].H || tpl.Width > pyr[0].W) continue;
                var search = new ModelSearch(tpl, pyr, p);
                foreach (var r in search.Run())
                {
                    var res = r;
                    res.Row += ar1; res.Col += ac1; res.Model = m;
                    if (image.Domain.Contains((int)Math.Floor(res.Row + 0.5), (int)Math.Floor(res.Col + 0.5))) all.Add(res);
                }
            }
            return Suppress(all, models, p);
        }

        /// <summary>The first channel inside the box as floats, minus its mean (keeps the sums small).</summary>
        private static Plane Crop(ImageData img, int r1, int c1, int r2, int c2)
        {
            var p = new Plane(c2 - c1 + 1, r2 - r1 + 1);
            int w = p.W;
            var sums = new double[p.H];
            Parallel.For(0, p.H, r =>
            {
                double s = 0;
                int src = (r + r1) * img.Width + c1;
                if (img.Type == "real")
                {
                    var a = img.Reals[0];
                    for (int c = 0; c < w; c++) { p.P[r * w + c] = a[src + c]; s += a[src + c]; }
                }
                else
                {
                    var a = img.Bytes[0];
                    for (int c = 0; c < w; c++) { p.P[r * w + c] = a[src + c]; s += a[src + c]; }
                }
                sums[r] = s;
            });
            float mean = (float)(sums.Sum() / ((double)p.W * p.H));
            Parallel.For(0, p.H, r => { for (int c = 0; c < w; c++) p.P[r * w + c] -= mean; });
            return p;
        }

        /// <summary>Keeps the best matches: drops near-duplicates and overlaps beyond MaxOverlap, at most NumMatches in all.</summary>
        private static List<MatchResult> Suppress(List<MatchResult> all, IList<MatchTemplate> models, MatchParams p)
        {
            all.Sort((a, b) => b.Score.CompareTo(a.Score));
            double cell = 1;
            foreach (var t in models) if (t != null) cell = Math.Max(cell, Math.Sqrt((double)t.Width * t.Width + (double)t.Height * t.Height));
            var grid = new Dictionary<(long, long), List<int>>();
            var kept = new List<MatchResult>();
            foreach (var m in all)
            {
                if (p.NumMatches > 0 && kept.Count >= p.NumMatches) break;
                long gr = (long)Math.Floor(m.Row / cell), gc = (long)Math.Floor(m.Col / cell);
                bool ok = true;
                for (long y = gr - 1; y <= gr + 1 && ok; y++)
                    for (long x = gc - 1; x <= gc + 1 && ok; x++)
                    {
                        if (!grid.TryGetValue((y, x), out var list)) continue;
                        foreach (int k in list)
                        {
                            var o = kept[k];
                            double d2 = (o.Row - m.Row) * (o.Row - m.Row) + (o.Col - m.Col) * (o.Col - m.Col);
                            if (d2 < 4 || Overlap(o, models[o.Model], m, models[m.Model]) > p.MaxOverlap) { ok = false; break; }
                        }
                    }
                if (!ok) continue;
                if (!grid.TryGetValue((gr, gc), out var l2)) grid[(gr, gc)] = l2 = new List<int>();
                l2.Add(kept.Count);
                kept.Add(m);
            }
            return kept;
        }

        /// <summary>Area of intersection of the two rotated template rectangles over the smaller area.</summary>
        internal static double Overlap(MatchResult a, MatchTemplate ta, MatchResult b, MatchTemplate tb)
        {
            var pa = ta.AreaAt(a.Row, a.Col, a.Angle);
            var pb = tb.AreaAt(b.Row, b.Col, b.Angle);
            var inter = ClipConvex(pa.Rows, pa.Cols, pb.Rows, pb.Cols);
            double ai = Math.Abs(PolyArea(inter.Item1, inter.Item2));
            double small = Math.Min((double)ta.Width * ta.Height, (double)tb.Width * tb.Height);
            return small > 0 ? ai / small : 0;
        }

        private static double PolyArea(double[] r, double[] c)
        {
            double s = 0;
            for (int i = 0; i < r.Length; i++)
            {
                int j = (i + 1) % r.Length;
                s += r[i] * c[j] - r[j] * c[i];
            }
            return s / 2;
        }

        /// <summary>Sutherland-Hodgman: the part of convex polygon a inside convex polygon b.</summary>
        private static Tuple<double[], double[]> ClipConvex(double[] ar, double[] ac, double[] br, double[] bc)
        {
            var outR = new List<double>(ar); var outC = new List<double>(ac);
            double orient = Math.Sign(PolyArea(br, bc));
            for (int e = 0; e < br.Length && outR.Count > 0; e++)
            {
                double r0 = br[e], c0 = bc[e], r1 = br[(e + 1) % br.Length], c1 = bc[(e + 1) % br.Length];
                Func<double, double, double> side = (r, c) => orient * ((r1 - r0) * (c - c0) - (c1 - c0) * (r - r0));
                var inR = outR; var inC = outC;
                outR = new List<double>(); outC = new List<double>();
                for (int i = 0; i < inR.Count; i++)
                {
                    int j = (i + 1) % inR.Count;
                    double si = side(inR[i], inC[i]), sj = side(inR[j], inC[j]);
                    if (si >= 0) { outR.Add(inR[i]); outC.Add(inC[i]); }
                    if ((si >= 0) != (sj >= 0))
                    {
                        double t = si / (si - sj);
                        outR.Add(inR[i] + t * (inR[j] - inR[i]));
                        outC.Add(inC[i] + t * (inC[j] - inC[i]));
                    }
                }
            }
            return Tuple.Create(outR.ToArray(), outC.ToArray());
        }

        /// <summary>Grey values of the image under a placed template: one template-sized image per channel (outside: 0).</summary>
        internal static ImageData Rectify(ImageData img, MatchTemplate tpl, double row, double col, double angle, out ImageData field)
        {
            var res = new ImageData(tpl.Width, tpl.Height, img.Type, img.Channels);
            field = new ImageData(tpl.Width, tpl.Height, "real", 2);
            double cs = Math.Cos(angle), sn = Math.Sin(angle);
            for (int u = 0; u < tpl.Height; u++)
                for (int v = 0; v < tpl.Width; v++)
                {
                    double tr = u - tpl.OriginRow, tc = v - tpl.OriginCol;
                    double y = row + cs * tr - sn * tc, x = col + sn * tr + cs * tc;
                    field.Set(0, u, v, y);
                    field.Set(1, u, v, x);
                    if (y < 0 || x < 0 || y > img.Height - 1 || x > img.Width - 1) continue;
                    int y0 = Math.Min((int)y, img.Height - 1), x0 = Math.Min((int)x, img.Width - 1);
                    int y1 = Math.Min(y0 + 1, img.Height - 1), x1 = Math.Min(x0 + 1, img.Width - 1);
                    double fy = y - y0, fx = x - x0;
                    for (int ch = 0; ch < img.Channels; ch++)
                    {
                        double g = (img.Get(ch, y0, x0) * (1 - fx) + img.Get(ch, y0, x1) * fx) * (1 - fy)
                                 + (img.Get(ch, y1, x0) * (1 - fx) + img.Get(ch, y1, x1) * fx) * fy;
                        res.Set(ch, u, v, g);
                    }
                }
            return res;
        }

        /// <summary>One model searched in one image pyramid.</summary>
        private sealed class ModelSearch
        {
            private struct Cand
            {
                public int I, J, K;
                public double S;
            }

            private readonly MatchTemplate tpl;
            private readonly List<Plane> pyr;
            private readonly MatchParams p;
            private readonly int top;
            private readonly double[][] angles;
            private readonly double[] spacing, fR, fC;
            private readonly RotTemplate[][] rot;

            public ModelSearch(MatchTemplate tpl, List<Plane> pyr, MatchParams p)
            {
                this.tpl = tpl; this.pyr = pyr; this.p = p;
                top = ChooseTop();
                int n = top + 1;
                angles = new double[n][]; spacing = new double[n]; fR = new double[n]; fC = new double[n]; rot = new RotTemplate[n][];
                for (int l = 0; l < n; l++)
                {
                    var t = tpl.Level(l);
                    double step = Math.Min(MaxAngleStep, Math.Atan(1.0 / Math.Max(1.0, Math.Sqrt((double)t.W * t.W + (double)t.H * t.H) / 2)));
                    int count = p.AngleExtent <= 1e-12 ? 1 : (int)Math.Ceiling(p.AngleExtent / step) + 1;
                    angles[l] = new double[count];
                    spacing[l] = count > 1 ? p.AngleExtent / (count - 1) : 0;
                    for (int k = 0; k < count; k++) angles[l][k] = p.AngleStart + k * spacing[l];
                    rot[l] = new RotTemplate[count];
                    double s = 1 << l;
                    double oR = (tpl.OriginRow + 0.5) / s - 0.5, oC = (tpl.OriginCol + 0.5) / s - 0.5;
                    fR[l] = oR - Math.Floor(oR); fC[l] = oC - Math.Floor(oC);
                }
            }

            /// <summary>
            /// The top pyramid level: halve while the template stays at least 16 pixels (or at least 8
            /// pixels while the exhaustive search would still be expensive). NumLevels lowers it as far
            /// as the exhaustive search stays affordable.
            /// </summary>
            private int ChooseTop()
            {
                int l = 0;
                while (true)
                {
                    int th = tpl.Height >> (l + 1), tw = tpl.Width >> (l + 1);
                    if (Math.Min(th, tw) < 8) break;
                    if ((pyr[0].H >> (l + 1)) < th || (pyr[0].W >> (l + 1)) < tw) break;
                    if (Math.Min(th, tw) < 16 && Cost(l) < 3e8) break;
                    l++;
                }
                if (p.NumLevels > 0)
                    while (l > p.NumLevels - 1 && Cost(l - 1) < 1e9) l--;
                return l;
            }

            /// <summary>Multiply-adds of the exhaustive search on level l (positions x template pixels x angles).</summary>
            private double Cost(int l)
            {
                int h = tpl.Height >> l, w = tpl.Width >> l;
                double step = Math.Min(MaxAngleStep, Math.Atan(2.0 / Math.Sqrt((double)h * h + (double)w * w)));
                return (double)Math.Max(1, (pyr[0].H >> l) - h + 1) * Math.Max(1, (pyr[0].W >> l) - w + 1) * h * w * (p.AngleExtent / step + 1);
            }

            private Plane Img(int l)
            {
                lock (pyr)
                {
                    while (pyr.Count <= l) pyr.Add(pyr[pyr.Count - 1].Half());
                    return pyr[l];
                }
            }

            private RotTemplate Rot(int l, int k)
            {
                var r = rot[l][k];
                if (r == null)
                {
                    double s = 1 << l;
                    r = RotTemplate.Build(tpl.Level(l), (tpl.OriginRow + 0.5) / s - 0.5, (tpl.OriginCol + 0.5) / s - 0.5, fR[l], fC[l], angles[l][k]);
                    rot[l][k] = r;
                }
                return r;
            }

            /// <summary>Score threshold a candidate must reach on level l.</summary>
            private double Threshold(int l) => l == 0 ? p.MinScore : p.MinScore * Math.Max(0.5, 1 - 0.15 * l);

            private int Cap => p.NumMatches > 0 ? 8 * p.NumMatches + 16 : int.MaxValue;

            public List<MatchResult> Run()
            {
                var res = new List<MatchResult>();
                var img = Img(top);
                for (int k = 0; k < angles[top].Length; k++) Rot(top, k);
                if (!rot[top].Any(r => r.Usable)) return res;
                var cands = Exhaustive(img);
                for (int l = top; l > 0; l--)
                {
                    int lv = l;
                    var next = new Cand?[cands.Count];
                    Parallel.For(0, cands.Count, i => next[i] = Track(lv, cands[i]));
                    cands = Dedupe(next.Where(c => c.HasValue && c.Value.S >= Threshold(lv - 1)).Select(c => c.Value));
                }
                var outs = new MatchResult?[cands.Count];
                Parallel.For(0, cands.Count, i => outs[i] = Finish(cands[i]));
                foreach (var o in outs) if (o.HasValue && o.Value.Score >= p.MinScore) res.Add(o.Value);
                return res;
            }

            /// <summary>Best first, one candidate per position, at most Cap.</summary>
            private List<Cand> Dedupe(IEnumerable<Cand> cands)
            {
                var list = cands.OrderByDescending(c => c.S).ToList();
                var seen = new HashSet<(int, int)>();
                var res = new List<Cand>();
                foreach (var c in list)
                {
                    if (res.Count >= Cap) break;
                    if (!seen.Add((c.I, c.J))) continue;
                    res.Add(c);
                }
                return res;
            }

            /// <summary>NCC of every position and angle on the top level; local maxima above the threshold.</summary>
            private List<Cand> Exhaustive(Plane img)
            {
                int w = img.W, h = img.H;
                var best = new float[(long)w * h];
                var bestK = new int[(long)w * h];
                Array.Fill(best, float.NegativeInfinity);
                var rts = rot[top];
                Parallel.For(0, h, () => (new float[w], new double[w], new double[w]), (i, _, buf) =>
                {
                    var (num, s1, s2) = buf;
                    for (int k = 0; k < rts.Length; k++)
                    {
                        var t = rts[k];
                        if (!t.Usable || i + t.MinDy < 0 || i + t.MaxDy >= h) continue;
                        int j0 = -t.MinDx, j1 = w - 1 - t.MaxDx, n = j1 - j0 + 1;
                        if (n <= 0) continue;
                        Array.Clear(num, 0, n); Array.Clear(s1, 0, n); Array.Clear(s2, 0, n);
                        for (int f = 0; f < t.Dy.Length; f++)
                        {
                            int b0 = (i + t.Dy[f]) * w + j0 + t.Dx[f], len = t.Len[f];
                            for (int x = 0; x < len; x++) Axpy(num, img.P, b0 + x, t.Vals[t.Start[f] + x], n);
                            double a = 0, q = 0;
                            for (int x = 0; x < len; x++) { double v = img.P[b0 + x]; a += v; q += v * v; }
                            s1[0] += a; s2[0] += q;
                            for (int m = 1; m < n; m++)
                            {
                                double vin = img.P[b0 + m + len - 1], vout = img.P[b0 + m - 1];
                                a += vin - vout; q += vin * vin - vout * vout;
                                s1[m] += a; s2[m] += q;
                            }
                        }
                        int row = i * w + j0;
                        for (int m = 0; m < n; m++)
                        {
                            float sc = (float)Ncc(num[m], s1[m], s2[m], t);
                            if (sc > best[row + m]) { best[row + m] = sc; bestK[row + m] = k; }
                        }
                    }
                    return buf;
                }, _ => { });
                float thr = (float)Threshold(top);
                var found = new List<Cand>[h];
                Parallel.For(0, h, i =>
                {
                    List<Cand> l = null;
                    for (int j = 0; j < w; j++)
                    {
                        float s = best[i * w + j];
                        if (!(s >= thr)) continue;
                        bool max = true;
                        for (int y = Math.Max(0, i - 1); y <= Math.Min(h - 1, i + 1) && max; y++)
                            for (int x = Math.Max(0, j - 1); x <= Math.Min(w - 1, j + 1); x++)
                            {
                                float o = best[y * w + x];
                                bool earlier = y < i || (y == i && x < j);
                                if (o > s || (earlier && o == s)) { max = false; break; }
                            }
                        if (!max) continue;
                        (l ??= new List<Cand>()).Add(new Cand { I = i, J = j, K = bestK[i * w + j], S = s });
                    }
                    found[i] = l;
                });
                return Dedupe(found.Where(l => l != null).SelectMany(l => l));
            }

            /// <summary>Follows a candidate of level l to level l-1: neighbourhood of the mapped position and angle, then hill climbing.</summary>
            private Cand? Track(int l, Cand c)
            {
                int lt = l - 1;
                double pr = 2 * (c.I + fR[l]) + 0.5, pc = 2 * (c.J + fC[l]) + 0.5;
                int ci = (int)Math.Round(pr - fR[lt]), cj = (int)Math.Round(pc - fC[lt]);
                double a = angles[l][c.K], tol = 0.75 * Math.Max(spacing[l], 1e-12);
                var ks = new List<int>();
                int nearest = 0;
                for (int k = 0; k < angles[lt].Length; k++)
                {
                    if (Math.Abs(angles[lt][k] - a) <= tol) ks.Add(k);
                    if (Math.Abs(angles[lt][k] - a) < Math.Abs(angles[lt][nearest] - a)) nearest = k;
                }
                if (ks.Count == 0) ks.Add(nearest);
                var cache = new Dictionary<(int, int, int), double>();
                var best = new Cand { S = double.NegativeInfinity };
                foreach (int k in ks)
                    for (int i = ci - 1; i <= ci + 1; i++)
                        for (int j = cj - 1; j <= cj + 1; j++)
                        {
                            double s = Eval(lt, i, j, k, cache);
                            if (s > best.S) best = new Cand { I = i, J = j, K = k, S = s };
                        }
                if (double.IsNegativeInfinity(best.S)) return null;
                return Climb(lt, best, cache);
            }

            /// <summary>Moves to the best of the 26 neighbours (position and angle) while that improves the score.</summary>
            private Cand Climb(int l, Cand best, Dictionary<(int, int, int), double> cache)
            {
                for (int iter = 0; iter < 8; iter++)
                {
                    var cur = best;
                    for (int k = cur.K - 1; k <= cur.K + 1; k++)
                        for (int i = cur.I - 1; i <= cur.I + 1; i++)
                            for (int j = cur.J - 1; j <= cur.J + 1; j++)
                            {
                                double s = Eval(l, i, j, k, cache);
                                if (s > best.S) best = new Cand { I = i, J = j, K = k, S = s };
                            }
                    if (best.I == cur.I && best.J == cur.J && best.K == cur.K) break;
                }
                return best;
            }

            private double Eval(int l, int i, int j, int k, Dictionary<(int, int, int), double> cache)
            {
                if (k < 0 || k >= angles[l].Length) return double.NegativeInfinity;
                if (cache.TryGetValue((i, j, k), out double s)) return s;
                s = Score(Img(l), Rot(l, k), i, j);
                cache[(i, j, k)] = s;
                return s;
            }

            /// <summary>Level-0 result of a candidate: hill climbing, parabola fits on the grid, then refinement at exact poses.</summary>
            private MatchResult? Finish(Cand c)
            {
                var cache = new Dictionary<(int, int, int), double>();
                cache[(c.I, c.J, c.K)] = c.S;
                if (top == 0) c = Climb(0, c, cache);
                if (c.S < p.MinScore) return null;
                double dr = 0, dc = 0, da = 0, score;
                if (p.SubPixel)
                {
                    dr = Peak(Eval(0, c.I - 1, c.J, c.K, cache), c.S, Eval(0, c.I + 1, c.J, c.K, cache));
                    dc = Peak(Eval(0, c.I, c.J - 1, c.K, cache), c.S, Eval(0, c.I, c.J + 1, c.K, cache));
                    if (angles[0].Length > 1)
                        da = Peak(Eval(0, c.I, c.J, c.K - 1, cache), c.S, Eval(0, c.I, c.J, c.K + 1, cache));
                }
                double row = c.I + fR[0] + dr, col = c.J + fC[0] + dc, angle = angles[0][c.K] + da * spacing[0];
                if (p.SubPixel)
                {
                    // Least-squares-like refinement: coordinate-wise parabola fits of the NCC of the
                    // template placed at the exact pose (image sampled bilinearly), with shrinking steps.
                    bool turn = angles[0].Length > 1;
                    double s0 = WarpNcc(row, col, angle);
                    for (int it = 0; it < 3; it++)
                    {
                        double ps = 0.5 / (1 << it), asz = spacing[0] / 2 / (1 << it);
                        row = Refine(x => WarpNcc(x, col, angle), row, ps, ref s0);
                        col = Refine(x => WarpNcc(row, x, angle), col, ps, ref s0);
                        if (turn) angle = Refine(x => WarpNcc(row, col, x), angle, asz, ref s0);
                    }
                    score = Math.Max(c.S, s0);
                }
                else score = c.S;
                return new MatchResult
                {
                    Row = row,
                    Col = col,
                    Angle = Math.Max(p.AngleStart, Math.Min(p.AngleStart + p.AngleExtent, angle)),
                    Score = Math.Min(1.0, score),
                };
            }

            /// <summary>One parabola step on f around x (s0 = f(x)); moves at most one step and only if the score improves.</summary>
            private static double Refine(Func<double, double> f, double x, double step, ref double s0)
            {
                double sm = f(x - step), sp = f(x + step);
                double den = sm - 2 * s0 + sp;
                double nx = x;
                if (den < 0) nx = x + step * Math.Max(-1, Math.Min(1, 0.5 * (sm - sp) / den));
                else if (Math.Max(sm, sp) > s0) nx = sm > sp ? x - step : x + step;
                if (nx == x) return x;
                double sn = f(nx);
                if (sn < s0) return x;
                s0 = sn;
                return nx;
            }

            /// <summary>NCC of the level-0 template with the image sampled under it at an exact pose; -infinity outside.</summary>
            private double WarpNcc(double row, double col, double angle)
            {
                var t = tpl.Level(0);
                var img = Img(0);
                double cs = Math.Cos(angle), sn = Math.Sin(angle);
                double st = 0, stt = 0, si = 0, sii = 0, sti = 0;
                for (int u = 0; u < t.H; u++)
                {
                    double tr = u - tpl.OriginRow;
                    for (int v = 0; v < t.W; v++)
                    {
                        double tc = v - tpl.OriginCol;
                        double y = row + cs * tr - sn * tc, x = col + sn * tr + cs * tc;
                        if (y < 0 || x < 0 || y > img.H - 1 || x > img.W - 1) return double.NegativeInfinity;
                        double g = img.Bilinear(y, x), tv = t.P[u * t.W + v];
                        st += tv; stt += tv * tv; si += g; sii += g * g; sti += tv * g;
                    }
                }
                double n = (double)t.W * t.H;
                double vt = stt - st * st / n, vi = sii - si * si / n;
                if (vt <= 1e-6 * n || vi <= 1e-6 * n) return 0;
                return (sti - st * si / n) / Math.Sqrt(vt * vi);
            }

            /// <summary>Vertex offset (-0.5..0.5) of the parabola through three samples at -1, 0, 1.</summary>
            private static double Peak(double sm, double s0, double sp)
            {
                if (double.IsNegativeInfinity(sm) || double.IsNegativeInfinity(sp)) return 0;
                double den = sm - 2 * s0 + sp;
                if (den >= 0) return 0;
                return Math.Max(-0.5, Math.Min(0.5, 0.5 * (sm - sp) / den));
            }
        }

        /// <summary>NCC from the dot product with the zero-mean template and the window's sums of values and squares.</summary>
        private static double Ncc(double num, double s1, double s2, RotTemplate t)
        {
            double v = s2 - s1 * s1 / t.N;
            if (v <= 1e-6 * t.N) return 0;
            return num / Math.Sqrt(t.SumT2 * v);
        }

        /// <summary>NCC of template t with its reference point at integer position (i, j); -infinity where it does not fit.</summary>
        private static double Score(Plane img, RotTemplate t, int i, int j)
        {
            if (!t.Usable || i + t.MinDy < 0 || i + t.MaxDy >= img.H || j + t.MinDx < 0 || j + t.MaxDx >= img.W) return double.NegativeInfinity;
            double num = 0, s1 = 0, s2 = 0;
            int vc = Vector<float>.Count;
            var P = img.P;
            for (int f = 0; f < t.Dy.Length; f++)
            {
                int po = (i + t.Dy[f]) * img.W + j + t.Dx[f], vo = t.Start[f], n = t.Len[f];
                var vd = Vector<float>.Zero; var vs = Vector<float>.Zero; var vq = Vector<float>.Zero;
                int m = 0;
                for (; m <= n - vc; m += vc)
                {
                    var a = new Vector<float>(P, po + m);
                    vd += a * new Vector<float>(t.Vals, vo + m);
                    vs += a;
                    vq += a * a;
                }
                double d = Vector.Sum(vd), s = Vector.Sum(vs), q = Vector.Sum(vq);
                for (; m < n; m++)
                {
                    double a = P[po + m];
                    d += a * t.Vals[vo + m]; s += a; q += a * a;
                }
                num += d; s1 += s; s2 += q;
            }
            return Ncc(num, s1, s2, t);
        }

        /// <summary>y[0..n) += a * x[xo..xo+n).</summary>
        private static void Axpy(float[] y, float[] x, int xo, float a, int n)
        {
            int vc = Vector<float>.Count, m = 0;
            var va = new Vector<float>(a);
            for (; m <= n - vc; m += vc)
                (new Vector<float>(y, m) + va * new Vector<float>(x, xo + m)).CopyTo(y, m);
            for (; m < n; m++) y[m] += a * x[xo + m];
        }
    }
}
