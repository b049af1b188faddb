// Stand-in for HALCON (HalconDotNet), which cannot be had here: the geometry behind the region shape
// features (moments, convex hull, smallest rectangle and circle, contours, holes, skeleton, distances).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    internal sealed partial class Region
    {
        /// <summary>
        /// Convex hull of the pixel centres, vertices in order without repetition (collinear points
        /// dropped): 0 points for an empty region, 1 for a single pixel, 2 for pixels on one line.
        /// </summary>
        internal (int Row, int Col)[] ConvexHullPoints()
        {
            // The extreme pixels of every row are enough; they come sorted by row, then column.
            var pts = new List<(int Row, int Col)>();
            int i = 0;
            while (i < Runs.Length)
            {
                int j = i;
                while (j + 1 < Runs.Length && Runs[j + 1].Row == Runs[i].Row) j++;
                pts.Add((Runs[i].Row, Runs[i].C1));
                if (Runs[j].C2 != Runs[i].C1) pts.Add((Runs[i].Row, Runs[j].C2));
                i = j + 1;
            }
            if (pts.Count <= 2) return pts.ToArray();
            // Andrew's monotone chain.
            var h = new (int Row, int Col)[2 * pts.Count];
            int k = 0;
            for (int p = 0; p < pts.Count; p++)
            {
                while (k >= 2 && HullCross(h[k - 2], h[k - 1], pts[p]) <= 0) k--;
                h[k++] = pts[p];
            }
            for (int p = pts.Count - 2, t = k + 1; p >= 0; p--)
            {
                while (k >= t && HullCross(h[k - 2], h[k - 1], pts[p]) <= 0) k--;
                h[k++] = pts[p];
            }
            return h.Take(Math.Max(1, k - 1)).ToArray();
        }

        private static long HullCross((int Row, int Col) o, (int Row, int Col) a, (int Row, int Col) b)
            => (long)(a.Row - o.Row) * (b.Col - o.Col) - (long)(a.Col - o.Col) * (b.Row - o.Row);

        /// <summary>The filled convex hull: the pixels whose centres lie inside or on it.</summary>
        internal Region ConvexHull()
        {
            var h = ConvexHullPoints();
            return FromPolygon(h.Select(p => (double)p.Row).ToArray(), h.Select(p => (double)p.Col).ToArray());
        }
    }

    /// <summary>Shape computations on single regions, for the features, selection and transforms.</summary>
    internal static class RegionShape
    {
        /// <summary>Area, centroid and central second moments (variances and covariance of row and column).</summary>
        internal static void Moments(Region reg, out long area, out double row, out double col, out double mrr, out double mcc, out double mrc)
        {
            area = 0; row = col = mrr = mcc = mrc = 0;
            double sr = 0, sc = 0;
            foreach (var run in reg.Runs)
            {
                long n = run.C2 - run.C1 + 1;
                area += n;
                sr += (double)n * run.Row;
                sc += n * (run.C1 + (double)run.C2) / 2;
            }
            if (area == 0) return;
            row = sr / area; col = sc / area;
            double srr = 0, scc = 0, src = 0;
            foreach (var run in reg.Runs)
            {
                long n = run.C2 - run.C1 + 1;
                double dr = run.Row - row;
                // Columns relative to the centroid column: a = C1 - col .. b = C2 - col, step 1.
                double a = run.C1 - col;
                double sum1 = n * (a + (n - 1) / 2.0);
                double sum2 = n * a * a + a * (double)n * (n - 1) + (n - 1) * (double)n * (2 * n - 1) / 6.0;
                srr += n * dr * dr;
                scc += sum2;
                src += dr * sum1;
            }
            mrr = srr / area; mcc = scc / area; mrc = src / area;
        }

        /// <summary>Orientation of a direction (dRow, dCol) as HALCON's angle, normalized to (-pi/2, pi/2].</summary>
        internal static double AxisAngle(double dRow, double dCol)
        {
            double phi = Math.Atan2(-dRow, dCol);
            while (phi <= -Math.PI / 2 + 1e-12) phi += Math.PI;
            while (phi > Math.PI / 2 + 1e-12) phi -= Math.PI;
            return phi + 0.0; // no negative zero
        }

        /// <summary>Orientation phi of the equivalent ellipse from the second moments.</summary>
        internal static void Ellipse(double mrr, double mcc, double mrc, out double phi)
        {
            // Main axis angle from the column axis towards the row axis, then HALCON's orientation.
            double theta = 0.5 * Math.Atan2(2 * mrc, mcc - mrr);
            phi = AxisAngle(Math.Sin(theta), Math.Cos(theta));
        }

        /// <summary>
        /// Smallest enclosing rectangle of the pixel centres (rotating the hull edges): centre, phi of
        /// the longer side in (-pi/2, pi/2], half-lengths len1 >= len2. All zero for an empty region.
        /// </summary>
        internal static void SmallestRectangle2(Region reg, out double row, out double col, out double phi, out double len1, out double len2)
        {
            row = col = phi = len1 = len2 = 0;
            var h = reg.ConvexHullPoints();
            if (h.Length == 0) return;
            if (h.Length == 1) { row = h[0].Row; col = h[0].Col; return; }
            double bestArea = double.MaxValue;
            for (int e = 0; e < h.Length; e++)
            {
                var p = h[e]; var q = h[(e + 1) % h.Length];
                double ur = q.Row - p.Row, uc = q.Col - p.Col, len = Math.Sqrt(ur * ur + uc * uc);
                if (len == 0) continue;
                ur /= len; uc /= len;
                double vr = -uc, vc = ur;
                double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
                foreach (var t in h)
                {
                    double pu = t.Row * ur + t.Col * uc, pv = t.Row * vr + t.Col * vc;
                    if (pu < minU) minU = pu; if (pu > maxU) maxU = pu;
                    if (pv < minV) minV = pv; if (pv > maxV) maxV = pv;
                }
                double lu = (maxU - minU) / 2, lv = (maxV - minV) / 2, area = lu * lv;
                double cu = (minU + maxU) / 2, cv = (minV + maxV) / 2;
                double l1, l2, ph;
                if (lu > lv + 1e-9) { l1 = lu; l2 = lv; ph = AxisAngle(ur, uc); }
                else if (lv > lu + 1e-9) { l1 = lv; l2 = lu; ph = AxisAngle(vr, vc); }
                else
                {
                    // A square: take the side direction closest to the column axis.
                    double pa = AxisAngle(ur, uc), pb = AxisAngle(vr, vc);
                    l1 = lu; l2 = lv; ph = Math.Abs(pa) <= Math.Abs(pb) ? pa : pb;
                }
                bool better = area < bestArea - 1e-9 || (area <= bestArea + 1e-9 && Math.Abs(ph) < Math.Abs(phi) - 1e-12);
                if (!better) continue;
                bestArea = area; len1 = l1; len2 = l2; phi = ph;
                row = cu * ur + cv * vr; col = cu * uc + cv * vc;
            }
        }

        /// <summary>Minimum enclosing circle of the pixel centres (randomized incremental algorithm on the hull).</summary>
        internal static void SmallestCircle(Region reg, out double row, out double col, out double radius)
        {
            row = col = radius = 0;
            var h = reg.ConvexHullPoints();
            if (h.Length == 0) return;
            var p = h.Select(t => (R: (double)t.Row, C: (double)t.Col)).ToArray();
            var rnd = new Random(12345);
            for (int i = p.Length - 1; i > 0; i--) { int j = rnd.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            double cr = p[0].R, cc = p[0].C, r2 = 0;
            const double eps = 1e-7;
            bool Inside((double R, double C) t) => (t.R - cr) * (t.R - cr) + (t.C - cc) * (t.C - cc) <= r2 + eps;
            for (int i = 1; i < p.Length; i++)
            {
                if (Inside(p[i])) continue;
                cr = p[i].R; cc = p[i].C; r2 = 0;
                for (int j = 0; j < i; j++)
                {
                    if (Inside(p[j])) continue;
                    cr = (p[i].R + p[j].R) / 2; cc = (p[i].C + p[j].C) / 2;
                    r2 = Sq(p[i].R - cr) + Sq(p[i].C - cc);
                    for (int k = 0; k < j; k++)
                    {
                        if (Inside(p[k])) continue;
                        Circumcircle(p[i], p[j], p[k], out cr, out cc);
                        r2 = Sq(p[i].R - cr) + Sq(p[i].C - cc);
                    }
                }
            }
            row = cr; col = cc; radius = Math.Sqrt(r2);
        }

        private static double Sq(double x) => x * x;

        private static void Circumcircle((double R, double C) a, (double R, double C) b, (double R, double C) c, out double row, out double col)
        {
            double bx = b.R - a.R, by = b.C - a.C, cx = c.R - a.R, cy = c.C - a.C;
            double d = 2 * (bx * cy - by * cx);
            if (Math.Abs(d) < 1e-12)
            {
                // Collinear: the circle over the two farthest points.
                var pts = new[] { a, b, c };
                double best = -1; row = a.R; col = a.C;
                for (int i = 0; i < 3; i++)
                    for (int j = i + 1; j < 3; j++)
                    {
                        double dd = Sq(pts[i].R - pts[j].R) + Sq(pts[i].C - pts[j].C);
                        if (dd > best) { best = dd; row = (pts[i].R + pts[j].R) / 2; col = (pts[i].C + pts[j].C) / 2; }
                    }
                return;
            }
            double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            row = a.R + (cy * b2 - by * c2) / d;
            col = a.C + (bx * c2 - cx * b2) / d;
        }

        /// <summary>Largest distance from a point to a pixel centre of the region (attained at run ends).</summary>
        internal static double MaxDistance(Region reg, double row, double col)
        {
            double best = 0;
            foreach (var r in reg.Runs)
            {
                double dr = r.Row - row, dc = Math.Max(Math.Abs(r.C1 - col), Math.Abs(r.C2 - col));
                best = Math.Max(best, dr * dr + dc * dc);
            }
            return Math.Sqrt(best);
        }

        /// <summary>Smallest distance from a point to a pixel centre of the region; +inf for an empty region.</summary>
        internal static double MinDistance(Region reg, double row, double col)
        {
            double best = double.PositiveInfinity;
            foreach (var r in reg.Runs)
            {
                double dr = r.Row - row, dc = col < r.C1 ? r.C1 - col : col > r.C2 ? col - r.C2 : 0;
                best = Math.Min(best, dr * dr + dc * dc);
            }
            return Math.Sqrt(best);
        }

        // Directions clockwise as seen in the image: E, SE, S, SW, W, NW, N, NE.
        private static readonly int[] DR = { 0, 1, 1, 1, 0, -1, -1, -1 };
        private static readonly int[] DC = { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>
        /// Outer contours of all 8-connected components, traced through the pixel centres: the
        /// contour pixels in order (a lone pixel gives itself) and the total length (axis steps 1,
        /// diagonal steps sqrt 2). Holes are not traced.
        /// </summary>
        internal static List<(int Row, int Col)> OuterContours(Region reg, out double length)
        {
            length = 0;
            var pts = new List<(int Row, int Col)>();
            foreach (var comp in RegionOps.Components(reg))
            {
                var s = comp.Runs[0];
                int r0 = s.Row, c0 = s.C1;
                // Boundary following (8-neighbourhood), stopping when the first step repeats.
                int dir = 7, r = r0, c = c0, firstDir = -1;
                long guard = 0, limit = 8L * reg.Area + 16;
                var contour = new List<(int Row, int Col)> { (r0, c0) };
                double len = 0;
                while (guard++ < limit)
                {
                    int start = (dir % 2 == 0) ? (dir + 7) % 8 : (dir + 6) % 8, nd = -1;
                    for (int k = 0; k < 8; k++)
                    {
                        int d = (start + k) % 8;
                        if (reg.Contains(r + DR[d], c + DC[d])) { nd = d; break; }
                    }
                    if (nd < 0) break; // lone pixel
                    if (r == r0 && c == c0 && firstDir >= 0 && nd == firstDir) break;
                    if (firstDir < 0) firstDir = nd;
                    r += DR[nd]; c += DC[nd]; dir = nd;
                    len += (nd % 2 == 0) ? 1 : Math.Sqrt(2);
                    if (!(r == r0 && c == c0)) contour.Add((r, c));
                }
                pts.AddRange(contour);
                length += len;
            }
            return pts;
        }

        /// <summary>Pixels of the region with a 4-neighbour outside it.</summary>
        internal static Region Border(Region reg)
        {
            var inner = reg.Intersect(reg.Translate(1, 0)).Intersect(reg.Translate(-1, 0))
                .Intersect(reg.Translate(0, 1)).Intersect(reg.Translate(0, -1));
            return reg.Difference(inner);
        }

        /// <summary>
        /// Smallest distance between the pixels of two regions and one closest pair (0 and a common
        /// pixel when they overlap). False when either region is empty.
        /// </summary>
        internal static bool MinDistance(Region a, Region b, out double dist, out int ra, out int ca, out int rb, out int cb)
        {
            dist = 0; ra = ca = rb = cb = 0;
            if (a.IsEmpty || b.IsEmpty) return false;
            var common = a.Intersect(b);
            if (!common.IsEmpty)
            {
                ra = rb = common.Runs[0].Row; ca = cb = common.Runs[0].C1;
                return true;
            }
            var ba = Border(a); var bb = Border(b);
            bool swap = ba.Area > bb.Area;
            if (swap) (ba, bb) = (bb, ba);
            // Row index of the target's runs.
            var runs = bb.Runs;
            int rowMin = runs[0].Row, rowMax = runs[runs.Length - 1].Row;
            var rowStart = FilterOps.RowStarts(runs, rowMin, rowMax - rowMin + 1);
            long best = long.MaxValue;
            int bra = 0, bca = 0, brb = 0, bcb = 0;
            void Check(int pr, int pc, int row)
            {
                if (row < rowMin || row > rowMax) return;
                int s = rowStart[row - rowMin], e = rowStart[row - rowMin + 1];
                if (s == e) return;
                // First run ending at or after pc, and the one before it.
                int lo = s, hi = e;
                while (lo < hi) { int mid = (lo + hi) >> 1; if (runs[mid].C2 < pc) lo = mid + 1; else hi = mid; }
                for (int m = Math.Max(s, lo - 1); m <= Math.Min(e - 1, lo); m++)
                {
                    int nc = pc < runs[m].C1 ? runs[m].C1 : pc > runs[m].C2 ? runs[m].C2 : pc;
                    long d = (long)(row - pr) * (row - pr) + (long)(nc - pc) * (nc - pc);
                    if (d < best) { best = d; bra = pr; bca = pc; brb = row; bcb = nc; }
                }
            }
            foreach (var run in ba.Runs)
            {
                for (int c = run.C1; c <= run.C2; c++)
                {
                    for (int dr = 0; (long)dr * dr < best; dr++)
                    {
                        if (run.Row + dr > rowMax && run.Row - dr < rowMin) break;
                        Check(run.Row, c, run.Row + dr);
                        if (dr > 0) Check(run.Row, c, run.Row - dr);
                    }
                }
            }
            ra = bra; ca = bca; rb = brb; cb = bcb;
            if (swap) { (ra, rb) = (rb, ra); (ca, cb) = (cb, ca); }
            dist = Math.Sqrt(best);
            return true;
        }

        /// <summary>One-pixel-wide 8-connected skeleton: Zhang-Suen thinning, then removal of staircase corners.</summary>
        internal static Region Skeleton(Region reg)
        {
            if (!reg.BoundingBox(out int r1, out int c1, out int r2, out int c2)) return Region.Empty;
            int w = c2 - c1 + 3, h = r2 - r1 + 3;
            var img = new byte[w * h];
            foreach (var run in reg.Runs)
                for (int c = run.C1; c <= run.C2; c++) img[(run.Row - r1 + 1) * w + c - c1 + 1] = 1;
            // Neighbour offsets P2..P9: N, NE, E, SE, S, SW, W, NW.
            int[] off = { -w, -w + 1, 1, w + 1, w, w - 1, -1, -w - 1 };
            int Code(int p)
            {
                int code = 0;
                for (int k = 0; k < 8; k++) if (img[p + off[k]] != 0) code |= 1 << k;
                return code;
            }
            var inList = new bool[w * h];
            var active = new List<int>();
            for (int p = w; p < w * h - w; p++)
                if (img[p] != 0 && Code(p) != 255) { active.Add(p); inList[p] = true; }
            var del = new List<int>();
            var simple = SimpleTable();
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int pass = 0; pass < 2; pass++)
                {
                    del.Clear();
                    foreach (int p in active)
                    {
                        if (img[p] == 0) continue;
                        int code = Code(p);
                        int b = System.Numerics.BitOperations.PopCount((uint)code);
                        if (b < 2 || b > 6) continue;
                        int trans = 0;
                        for (int k = 0; k < 8; k++) if ((code >> k & 1) == 0 && (code >> ((k + 1) % 8) & 1) == 1) trans++;
                        if (trans != 1) continue;
                        bool n = (code & 1) != 0, e = (code & 4) != 0, s = (code & 16) != 0, wv = (code & 64) != 0;
                        if (pass == 0 ? (n && e && s) || (e && s && wv) : (n && e && wv) || (n && s && wv)) continue;
                        del.Add(p);
                    }
                    // Delete one by one, each only while it is still a simple non-end pixel, so that
                    // no component breaks apart or vanishes (e.g. a 2 x 2 block keeps two pixels).
                    int removed = 0;
                    foreach (int p in del)
                    {
                        int code = Code(p);
                        if (System.Numerics.BitOperations.PopCount((uint)code) < 2 || !simple[code]) continue;
                        img[p] = 0; removed++;
                    }
                    if (removed == 0) continue;
                    changed = true;
                    var next = new List<int>(active.Count);
                    foreach (int p in active) { if (img[p] != 0) next.Add(p); else inList[p] = false; }
                    foreach (int p in del)
                        for (int k = 0; k < 8; k++)
                        {
                            int q = p + off[k];
                            if (img[q] != 0 && !inList[q]) { inList[q] = true; next.Add(q); }
                        }
                    active = next;
                }
            }
            // Staircases: drop a pixel between two 4-neighbours at a right angle when that keeps its
            // neighbours connected, it is no end point and it lies on the border.
            for (int r = 1; r < h - 1; r++)
            {
                for (int p = r * w + 1; p < r * w + w - 1; p++)
                {
                    if (img[p] == 0) continue;
                    int code = Code(p);
                    if ((code & 0x55) == 0x55 || System.Numerics.BitOperations.PopCount((uint)code) < 2 || !simple[code]) continue;
                    bool n = (code & 1) != 0, e = (code & 4) != 0, s = (code & 16) != 0, wv = (code & 64) != 0;
                    if ((n && e) || (e && s) || (s && wv) || (wv && n)) img[p] = 0;
                }
            }
            return Region.FromMask((r, c) => img[(r + 1) * w + c + 1] != 0, w - 2, h - 2).Translate(r1, c1);
        }

        private static bool[] simpleTable;

        /// <summary>For each neighbourhood code: do the set neighbours form exactly one 8-connected group?</summary>
        private static bool[] SimpleTable()
        {
            if (simpleTable != null) return simpleTable;
            var t = new bool[256];
            for (int code = 0; code < 256; code++)
            {
                var parent = new int[8];
                for (int k = 0; k < 8; k++) parent[k] = k;
                int Find(int x) { while (parent[x] != x) x = parent[x]; return x; }
                for (int k = 0; k < 8; k++)
                {
                    if ((code >> k & 1) == 0) continue;
                    int k1 = (k + 1) % 8, k2 = (k + 2) % 8;
                    if ((code >> k1 & 1) != 0) parent[Find(k1)] = Find(k);
                    // Edge neighbours (even positions) two steps apart touch diagonally.
                    if (k % 2 == 0 && (code >> k2 & 1) != 0) parent[Find(k2)] = Find(k);
                }
                var roots = new HashSet<int>();
                for (int k = 0; k < 8; k++) if ((code >> k & 1) != 0) roots.Add(Find(k));
                t[code] = roots.Count == 1;
            }
            simpleTable = t;
            return t;
        }
    }
}
