// Stand-in for HALCON (HalconDotNet), which cannot be had here: region shape features, selection, sorting and distances.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion
    {
        /// <summary>Pixel count of each region (integers).</summary>
        public HTuple Area => HTuple.FromI(Objs<Region>().Select(r => r.Area));

        /// <summary>Centroid row of each region (0 for an empty region).</summary>
        public HTuple Row => HTuple.FromD(Objs<Region>().Select(r => Centroid(r).Row));

        /// <summary>Centroid column of each region (0 for an empty region).</summary>
        public HTuple Column => HTuple.FromD(Objs<Region>().Select(r => Centroid(r).Col));

        /// <summary>Area and centroid of each region.</summary>
        public HTuple AreaCenter(out HTuple row, out HTuple column)
        {
            var regs = Objs<Region>().ToList();
            row = HTuple.FromD(regs.Select(r => Centroid(r).Row));
            column = HTuple.FromD(regs.Select(r => Centroid(r).Col));
            return HTuple.FromI(regs.Select(r => r.Area));
        }

        /// <summary>Area and centroid of the first region; 0 when there is none.</summary>
        public int AreaCenter(out double row, out double column)
        {
            var reg = FirstRegion();
            var c = Centroid(reg);
            row = c.Row; column = c.Col;
            return (int)reg.Area;
        }

        /// <summary>area / (pi * max^2), max the largest distance from the centroid to a pixel; at most 1.</summary>
        public HTuple Circularity() => HTuple.FromD(Objs<Region>().Select(r => new RegionFeatureSet(r).Get("circularity")));

        /// <summary>Smallest and largest distance from the point to the pixels of the first region.</summary>
        public void DistancePr(HTuple row, HTuple column, out double distanceMin, out double distanceMax)
        {
            var reg = FirstRegion();
            double r = row[0].D, c = column[0].D;
            distanceMin = distanceMax = 0;
            if (reg.IsEmpty) return;
            distanceMin = RegionShape.MinDistance(reg, r, c);
            distanceMax = RegionShape.MaxDistance(reg, r, c);
        }

        /// <summary>
        /// Per pair (object i of this and of regions2; a single region2 pairs with every object):
        /// the smallest pixel distance and one closest pixel in each region.
        /// </summary>
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var a = Objs<Region>().ToList();
            var b = regions2.Objs<Region>().ToList();
            if (b.Count != a.Count && b.Count != 1)
                throw new ArgumentException("HALCON stand-in: DistanceRrMin needs as many regions in both arguments");
            var dist = new List<double>();
            var r1 = new List<long>(); var c1 = new List<long>(); var r2 = new List<long>(); var c2 = new List<long>();
            for (int i = 0; i < a.Count; i++)
            {
                RegionShape.MinDistance(a[i], b[b.Count == 1 ? 0 : i], out double d, out int ra, out int ca, out int rb, out int cb);
                dist.Add(d); r1.Add(ra); c1.Add(ca); r2.Add(rb); c2.Add(cb);
            }
            row1 = HTuple.FromI(r1); column1 = HTuple.FromI(c1); row2 = HTuple.FromI(r2); column2 = HTuple.FromI(c2);
            return HTuple.FromD(dist);
        }

        /// <summary>1 minus the area of the symmetric difference to the rectangle with the same moments, over that rectangle's area.</summary>
        public HTuple Rectangularity() => HTuple.FromD(Objs<Region>().Select(r => new RegionFeatureSet(r).Get("rectangularity")));

        /// <summary>The named features (reals) of every region: all features of the first region, then of the second, ...</summary>
        public HTuple RegionFeatures(HTuple features)
        {
            var names = features.ToSArr();
            var res = new HTuple();
            foreach (var reg in Objs<Region>())
            {
                var set = new RegionFeatureSet(reg);
                foreach (var name in names) res.V.Add(set.Get(name));
            }
            return res;
        }

        /// <summary>The regions whose features lie in [min, max]: all of them ("and") or any ("or").</summary>
        public HRegion SelectShape(HTuple features, string operation, HTuple min, HTuple max)
        {
            var names = features.ToSArr();
            if (operation != "and" && operation != "or") throw new ArgumentException("HALCON stand-in: SelectShape operation '" + operation + "' is not supported");
            if (names.Length == 0) throw new ArgumentException("HALCON stand-in: SelectShape needs a feature");
            double[] lo = min.ToDArr(), hi = max.ToDArr();
            if ((lo.Length != 1 && lo.Length != names.Length) || (hi.Length != 1 && hi.Length != names.Length))
                throw new ArgumentException("HALCON stand-in: SelectShape needs one min and max per feature");
            var kept = new List<object>();
            foreach (var reg in Objs<Region>())
            {
                var set = new RegionFeatureSet(reg);
                bool ok = operation == "and";
                for (int i = 0; i < names.Length; i++)
                {
                    double v = set.Get(names[i]);
                    bool inRange = v >= lo[lo.Length == 1 ? 0 : i] && v <= hi[hi.Length == 1 ? 0 : i];
                    if (operation == "and" && !inRange) { ok = false; break; }
                    if (operation == "or" && inRange) { ok = true; break; }
                }
                if (ok) kept.Add(reg);
            }
            return new HRegion { Items = kept };
        }

        /// <summary>'max_area': the region with the largest area (the first of equals); percent is not used.</summary>
        public HRegion SelectShapeStd(string shape, HTuple percent)
        {
            if (shape != "max_area") throw new ArgumentException("HALCON stand-in: SelectShapeStd shape '" + shape + "' is not supported");
            Region best = null;
            foreach (var reg in Objs<Region>())
                if (best == null || reg.Area > best.Area) best = reg;
            return new HRegion { Items = best == null ? new List<object>() : new List<object> { best } };
        }

        /// <summary>Each region replaced by its filled 'convex' hull, bounding box ('rectangle1') or smallest rotated rectangle ('rectangle2').</summary>
        public HRegion ShapeTrans(string type)
        {
            Func<Region, Region> f;
            switch (type)
            {
                case "convex":
                    f = r => r.ConvexHull();
                    break;
                case "rectangle1":
                    f = r => r.BoundingBox(out int r1, out int c1, out int r2, out int c2) ? Region.Rectangle(r1, c1, r2, c2) : Region.Empty;
                    break;
                case "rectangle2":
                    f = r =>
                    {
                        if (r.IsEmpty) return Region.Empty;
                        RegionShape.SmallestRectangle2(r, out double row, out double col, out double phi, out double l1, out double l2);
                        return RegionOps.ClipFrame(RegionOps.Rectangle2(row, col, phi, l1, l2));
                    };
                    break;
                default:
                    throw new ArgumentException("HALCON stand-in: ShapeTrans type '" + type + "' is not supported");
            }
            return new HRegion { Items = Objs<Region>().Select(r => (object)f(r)).ToList() };
        }

        /// <summary>One-pixel-wide 8-connected skeleton of each region.</summary>
        public HRegion Skeleton() => new HRegion { Items = Objs<Region>().Select(r => (object)RegionShape.Skeleton(r)).ToList() };

        /// <summary>Smallest enclosing circle of each region's pixel centres.</summary>
        public void SmallestCircle(out HTuple row, out HTuple column, out HTuple radius)
        {
            var rs = new List<double>(); var cs = new List<double>(); var rad = new List<double>();
            foreach (var reg in Objs<Region>())
            {
                RegionShape.SmallestCircle(reg, out double r, out double c, out double rr);
                rs.Add(r); cs.Add(c); rad.Add(rr);
            }
            row = HTuple.FromD(rs); column = HTuple.FromD(cs); radius = HTuple.FromD(rad);
        }

        /// <summary>Bounding box (inclusive) of each region; 0 for an empty region.</summary>
        public void SmallestRectangle1(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var a = new List<long>(); var b = new List<long>(); var c = new List<long>(); var d = new List<long>();
            foreach (var reg in Objs<Region>())
            {
                reg.BoundingBox(out int r1, out int c1, out int r2, out int c2);
                a.Add(r1); b.Add(c1); c.Add(r2); d.Add(c2);
            }
            row1 = HTuple.FromI(a); column1 = HTuple.FromI(b); row2 = HTuple.FromI(c); column2 = HTuple.FromI(d);
        }

        /// <summary>Bounding box (inclusive) of the first region; 0 when there is none.</summary>
        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2)
        {
            FirstRegion().BoundingBox(out row1, out column1, out row2, out column2);
        }

        /// <summary>Smallest enclosing rotated rectangle of each region: centre, phi in (-pi/2, pi/2], half-lengths length1 >= length2.</summary>
        public void SmallestRectangle2(out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2)
        {
            var v = new List<double>[5];
            for (int i = 0; i < 5; i++) v[i] = new List<double>();
            foreach (var reg in Objs<Region>())
            {
                RegionShape.SmallestRectangle2(reg, out double r, out double c, out double p, out double l1, out double l2);
                v[0].Add(r); v[1].Add(c); v[2].Add(p); v[3].Add(l1); v[4].Add(l2);
            }
            row = HTuple.FromD(v[0]); column = HTuple.FromD(v[1]); phi = HTuple.FromD(v[2]);
            length1 = HTuple.FromD(v[3]); length2 = HTuple.FromD(v[4]);
        }

        /// <summary>Smallest enclosing rotated rectangle of the first region; 0 when there is none.</summary>
        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2)
        {
            RegionShape.SmallestRectangle2(FirstRegion(), out row, out column, out phi, out length1, out length2);
        }

        /// <summary>
        /// Regions sorted by one point each ('first_point', 'last_point' or a bounding-box corner
        /// 'upper_left', 'upper_right', 'lower_left', 'lower_right'): by row then column ('row') or
        /// column then row ('column'), ascending for order "true".
        /// </summary>
        public HRegion SortRegion(string sortMode, string order, string rowOrCol)
        {
            if (order != "true" && order != "false") throw new ArgumentException("HALCON stand-in: SortRegion order '" + order + "' is not supported");
            if (rowOrCol != "row" && rowOrCol != "column") throw new ArgumentException("HALCON stand-in: SortRegion rowOrCol '" + rowOrCol + "' is not supported");
            Func<Region, (int Row, int Col)> key = sortMode switch
            {
                "first_point" => r => r.IsEmpty ? (0, 0) : (r.Runs[0].Row, r.Runs[0].C1),
                "last_point" => r => r.IsEmpty ? (0, 0) : (r.Runs[^1].Row, r.Runs[^1].C2),
                "upper_left" => r => { r.BoundingBox(out int r1, out int c1, out _, out _); return (r1, c1); },
                "upper_right" => r => { r.BoundingBox(out int r1, out _, out _, out int c2); return (r1, c2); },
                "lower_left" => r => { r.BoundingBox(out _, out int c1, out int r2, out _); return (r2, c1); },
                "lower_right" => r => { r.BoundingBox(out _, out _, out int r2, out int c2); return (r2, c2); },
                _ => throw new ArgumentException("HALCON stand-in: SortRegion mode '" + sortMode + "' is not supported"),
            };
            var items = Objs<Region>().Select(r => (Reg: r, P: key(r))).ToList();
            Func<(Region Reg, (int Row, int Col) P), int> k1 = rowOrCol == "row" ? x => x.P.Row : x => x.P.Col;
            Func<(Region Reg, (int Row, int Col) P), int> k2 = rowOrCol == "row" ? x => x.P.Col : x => x.P.Row;
            var sorted = order == "true" ? items.OrderBy(k1).ThenBy(k2) : items.OrderByDescending(k1).ThenByDescending(k2);
            return new HRegion { Items = sorted.Select(x => (object)x.Reg).ToList() };
        }

        private Region FirstRegion()
        {
            var items = Req();
            return items.Count == 0 ? Region.Empty : (Region)items[0];
        }

        private static (double Row, double Col) Centroid(Region r)
        {
            RegionShape.Moments(r, out _, out double row, out double col, out _, out _, out _);
            return (row, col);
        }
    }

    /// <summary>The shape features of one region, each computed when first asked for; 0 for an empty region.</summary>
    internal sealed class RegionFeatureSet
    {
        private readonly Region reg;
        private readonly Dictionary<string, double> cache = new Dictionary<string, double>();
        private bool haveMoments, haveContour, haveRect2;
        private long area;
        private double row, col, mrr, mcc, mrc, contLength, distMean, distDev, rectRow, rectCol, rectPhi, rectLen1, rectLen2;

        public RegionFeatureSet(Region reg) { this.reg = reg; }

        private void NeedMoments()
        {
            if (haveMoments) return;
            RegionShape.Moments(reg, out area, out row, out col, out mrr, out mcc, out mrc);
            haveMoments = true;
        }

        private void NeedContour()
        {
            if (haveContour) return;
            NeedMoments();
            var pts = RegionShape.OuterContours(reg, out contLength);
            // Mean distance of the contour pixels from the centroid and its standard deviation (roundness).
            double sum = 0;
            foreach (var p in pts) sum += Math.Sqrt((p.Row - row) * (p.Row - row) + (p.Col - col) * (p.Col - col));
            distMean = pts.Count > 0 ? sum / pts.Count : 0;
            double sq = 0;
            foreach (var p in pts)
            {
                double d = Math.Sqrt((p.Row - row) * (p.Row - row) + (p.Col - col) * (p.Col - col)) - distMean;
                sq += d * d;
            }
            distDev = pts.Count > 0 ? Math.Sqrt(sq / pts.Count) : 0;
            haveContour = true;
        }

        private void NeedRect2()
        {
            if (haveRect2) return;
            RegionShape.SmallestRectangle2(reg, out rectRow, out rectCol, out rectPhi, out rectLen1, out rectLen2);
            haveRect2 = true;
        }

        /// <summary>The value of one feature (HALCON's region_features names).</summary>
        public double Get(string name)
        {
            if (cache.TryGetValue(name, out double v)) return v;
            v = reg.IsEmpty ? CheckName(name) : Compute(name);
            cache[name] = v;
            return v;
        }

        private static double CheckName(string name)
        {
            if (Array.IndexOf(Names, name) < 0) throw new ArgumentException("HALCON stand-in: region feature '" + name + "' is not supported");
            return 0;
        }

        private static readonly string[] Names =
        {
            "area", "width", "height", "circularity", "compactness", "convexity", "rectangularity", "outer_radius",
            "rect2_phi", "rect2_len1", "rect2_len2", "holes_num", "area_holes", "roundness", "dist_deviation",
        };

        private double Compute(string name)
        {
            int r1, c1, r2, c2;
            double d;
            switch (name)
            {
                case "area": NeedMoments(); return area;
                case "width": reg.BoundingBox(out _, out c1, out _, out c2); return c2 - c1 + 1;
                case "height": reg.BoundingBox(out r1, out _, out r2, out _); return r2 - r1 + 1;
                case "circularity":
                    NeedMoments();
                    d = RegionShape.MaxDistance(reg, row, col);
                    return d == 0 ? 1 : Math.Min(1, area / (Math.PI * d * d));
                case "compactness":
                    NeedContour();
                    return Math.Max(1, contLength * contLength / (4 * Math.PI * area));
                case "convexity":
                {
                    NeedMoments();
                    long hullArea = reg.ConvexHull().Area;
                    return hullArea == 0 ? 0 : Math.Min(1, (double)area / hullArea);
                }
                case "rectangularity": return Rectangularity();
                case "outer_radius": RegionShape.SmallestCircle(reg, out _, out _, out d); return d;
                case "rect2_phi": NeedRect2(); return rectPhi;
                case "rect2_len1": NeedRect2(); return rectLen1;
                case "rect2_len2": NeedRect2(); return rectLen2;
                case "holes_num":
                case "area_holes":
                    var holes = RegionOps.Holes(reg);
                    cache["holes_num"] = RegionOps.LinkRuns(holes.Runs, false).Distinct().Count(); cache["area_holes"] = holes.Area;
                    return cache[name];
                case "roundness": NeedContour(); return distMean == 0 ? 0 : 1 - distDev / distMean;
                case "dist_deviation": NeedContour(); return distDev;
                default: throw new ArgumentException("HALCON stand-in: region feature '" + name + "' is not supported");
            }
        }

        /// <summary>
        /// The rectangle with the same centroid, orientation and second moments (half-lengths
        /// sqrt(3 * eigenvalue)) is rasterized; the result is 1 - |region xor rectangle| / |rectangle|, in [0, 1].
        /// </summary>
        private double Rectangularity()
        {
            NeedMoments();
            double s = Math.Sqrt((mrr - mcc) * (mrr - mcc) + 4 * mrc * mrc);
            double l1 = Math.Sqrt(Math.Max(0, 3 * (mrr + mcc + s) / 2)), l2 = Math.Sqrt(Math.Max(0, 3 * (mrr + mcc - s) / 2));
            RegionShape.Ellipse(mrr, mcc, mrc, out double phi);
            var rect = RegionOps.Rectangle2(row, col, phi, l1, l2);
            long rectArea = rect.Area;
            if (rectArea == 0) return 0;
            long inter = rect.Intersect(reg).Area;
            double xor = (rectArea - inter) + (area - inter);
            return Math.Max(0, Math.Min(1, 1 - xor / rectArea));
        }
    }
}
