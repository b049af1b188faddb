using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// The shape checks of DefectTool.Shape.cs (finger extra gold, CB ring, CB main strip, missing mesa,
    /// ring-shaped defect, PV residue, cross-region defect), each turned on in a region of the
    /// recipe and run through the whole pipeline on the chip grid: the chip painted with the fault
    /// gets the check's defect id, every other chip the OK id.
    /// </summary>
    public class RegionShapeChecksTests
    {
        private const int Fault = 5, Fault2 = 6;
        private static readonly (byte, byte, byte) Dark = Grey(60), White = Grey(255);

        private static (byte, byte, byte) Grey(byte g) => (g, g, g);

        /// <summary>Paints the pixels whose distance from (row, col) lies in [rIn, rOut].</summary>
        private static Canvas Ring(Canvas c, int row, int col, double rIn, double rOut, (byte, byte, byte) v)
        {
            for (int r = (int)(row - rOut); r <= row + rOut; r++)
                for (int k = (int)(col - rOut); k <= col + rOut; k++)
                {
                    double d = Math.Sqrt((r - row) * (r - row) + (k - col) * (k - col));
                    if (d >= rIn && d <= rOut) c.Fill(r, k, r, k, v);
                }
            return c;
        }

        /// <summary>
        /// Inspects the image with the given regions (ids 1..n, each with its mask, in place of the
        /// fixture's region); returns the verdicts.
        /// </summary>
        private static BigResult Inspect(Canvas image, params (RegionInfo Region, Canvas Mask)[] regions)
        {
            using (Wafer w = new Wafer())
            {
                w.Cfg.save_ng = false;
                w.AddChipModelAndRegion();
                w.Files["1/Pos1/smallrough.shm"] = image.Crop(30, 40, 23, 30).Bmp();
                w.Pos.ModelRows.Add(30); w.Pos.ModelCols.Add(40); w.Pos.ModelAngles.Add(0);
                w.Product.NGClasses.Add(new DefectClass { ID = Fault, DefectName = "形状1", NGLevel = 1 });
                w.Product.NGClasses.Add(new DefectClass { ID = Fault2, DefectName = "形状2", NGLevel = 1 });
                w.Pos.MulRegions[0].Clear();
                for (int k = 0; k < regions.Length; k++)
                {
                    regions[k].Region.id = k + 1;
                    regions[k].Region.enabled = true;
                    w.Pos.MulRegions[0].Add(regions[k].Region);
                    w.Files["1/Pos1/region_0_" + (k + 1) + ".tif"] = regions[k].Mask.Tiff();
                }
                return w.Run(image);
            }
        }

        [Fact]
        public void FingerExtraGoldIsADarkSpotOnTheFinger()
        {
            var (r, c) = Wafer.Centre(2, 3);
            Canvas img = Wafer.Draw().Fill(r - 3, c + 6, r + 2, c + 11, Dark);
            RegionInfo finger = new RegionInfo();
            finger.FingerDJ.enabled = true;
            finger.FingerDJ.imgSpace = ImageSpace.灰度;
            finger.FingerDJ.threfun = 30;
            finger.FingerDJ.area = 15;
            finger.FingerDJ.defectID = Fault;
            Wafer.AssertVerdicts(Inspect(img, (finger, Wafer.Mask((-14, -6, 13, 20)))), ((r, c), Fault));
        }

        /// <summary>Smoothing 0 switches off the dilation, the closing and the openings of the ring.</summary>
        [Theory]
        [InlineData(1.5)]
        [InlineData(0.0)]
        public void CbRingMissingFromAChipIsFound(double smooth)
        {
            // Every chip has its CB ring, a darker circle on the body, except chip (1, 4).
            var (r, c) = Wafer.Centre(1, 4);
            Canvas img = Wafer.Draw();
            foreach (var (cr, cc) in Wafer.Chips())
                if (cr != r || cc != c) Ring(img, cr, cc + 10, 6, 9, Grey(120));
            RegionInfo ring = new RegionInfo();
            ring.CBHuanDefect.enabled = true;
            ring.CBHuanDefect.thredown = 150;
            ring.CBHuanDefect.threfun = 30;
            ring.CBHuanDefect.diameter = 8;
            ring.CBHuanDefect.circularity = 0.5;
            ring.CBHuanDefect.smoothvalue = smooth;
            ring.CBHuanDefect.defectID = Fault;
            Wafer.AssertVerdicts(Inspect(img, (ring, Wafer.Mask((-7, 3, 7, 17)))), ((r, c), Fault));
        }

        [Fact]
        public void CbStripMarksAndMesaBiteAreJudgedAgainstTheirBaseRegions()
        {
            // Every strip carries two grey marks, darker than the strip's own mean minus threfun but not
            // than the base's (the pad's); on chip (3, 1) they are dark. Chip (4, 4) has a bite out of
            // its mesa (the pad), which is darker than the base's (the body's) mean minus threfun but
            // not than the mesa region's own.
            var (r1, c1) = Wafer.Centre(3, 1);
            var (r2, c2) = Wafer.Centre(4, 4);
            Canvas img = Wafer.Draw();
            foreach (var (r, c) in Wafer.Chips())
            {
                var v = Grey(r == r1 && c == c1 ? (byte)40 : (byte)120);
                img.Fill(r - 2, c + 1, r + 1, c + 4, v).Fill(r - 2, c + 17, r + 1, c + 20, v);
            }
            img.Fill(r2, c2 - 15, r2 + 9, c2 - 11, Wafer.Body);
            RegionInfo strip = new RegionInfo();
            strip.CBZhuTiaoDefect.enabled = true;
            strip.CBZhuTiaoDefect.imgSpace = ImageSpace.灰度;
            strip.CBZhuTiaoDefect.funtype = 1;
            strip.CBZhuTiaoDefect.baseID = 0;
            strip.CBZhuTiaoDefect.threfun = 30;
            strip.CBZhuTiaoDefect.defectID = Fault;
            RegionInfo mesa = new RegionInfo();
            mesa.MesaLostDefect.enabled = true;
            mesa.MesaLostDefect.imgSpace = ImageSpace.灰度;
            mesa.MesaLostDefect.funtype = 1;
            mesa.MesaLostDefect.baseID = 3;
            mesa.MesaLostDefect.threfun = 60;
            mesa.MesaLostDefect.rectangularity = 0.9;
            mesa.MesaLostDefect.defectID = Fault2;
            BigResult res = Inspect(img, (new RegionInfo(), Wafer.Mask((-8, -18, 7, -13))), (strip, Wafer.Mask((-4, 0, 3, 22))),
                (new RegionInfo(), Wafer.Mask((6, -8, 14, 22))), (mesa, Wafer.Mask((-12, -22, 11, -9))));
            Wafer.AssertVerdicts(res, ((r1, c1), Fault), ((r2, c2), Fault2));
        }

        [Fact]
        public void MesaMissingWhollyIsFound()
        {
            // Chip (4, 4)'s mesa (the pad) is no darker than the base's (the body's) mean minus threfun anywhere.
            var (r, c) = Wafer.Centre(4, 4);
            Canvas img = Wafer.Draw().Fill(r - 10, c - 20, r + 9, c - 11, Grey(150));
            RegionInfo mesa = new RegionInfo
            {
                MesaLostDefect = new MesaLostInfo { enabled = true, imgSpace = ImageSpace.灰度, funtype = 1, threfun = 60, rectangularity = 0.9, defectID = Fault },
            };
            BigResult res = Inspect(img, (new RegionInfo(), Wafer.Mask((6, -8, 14, 22))), (mesa, Wafer.Mask((-12, -22, 11, -9))));
            Wafer.AssertVerdicts(res, ((r, c), Fault));
        }

        [Fact]
        public void CbStripClampedPixelsAreRestoredForALaterCheckAtTheImageBorder()
        {
            // The strip region reaches below the chips of the bottom row, within 10 pixels of the image
            // border; it clamps dark pixels to the body grey. A later region finds chip (5, 2)'s dark spot.
            var (r, c) = Wafer.Centre(5, 2);
            Canvas img = Wafer.Draw().Fill(r + 12, c, r + 16, c + 4, Grey(20));
            RegionInfo strip = new RegionInfo
            {
                CBZhuTiaoDefect = new CBZhuTiaoInfo { enabled = true, imgSpace = ImageSpace.灰度, threpaint = 191, thredown = 60, defectID = Fault },
            };
            RegionInfo spot = new RegionInfo
            {
                HeiDianDefect = new ThreDefectInfo { enabled = true, imgSpace = ImageSpace.灰度, thresholdup = 60, area = 20, defectID = Fault2 },
            };
            BigResult res = Inspect(img, (strip, Wafer.Mask((12, -5, 22, 15))), (spot, Wafer.Mask((12, -5, 16, 15))));
            Wafer.AssertVerdicts(res, ((r, c), Fault2));
        }

        [Fact]
        public void DarkRingIsARingShapedDefectAndASolidDotIsNot()
        {
            var (r, c) = Wafer.Centre(2, 2);
            Canvas img = Wafer.Draw();
            foreach (var (cr, cc) in Wafer.Chips())
                Ring(img, cr, cc + 7, cr == r && cc == c ? 5 : 0, cr == r && cc == c ? 8 : 6, Grey(80));
            RegionInfo annual = new RegionInfo();
            annual.AnnualDefect.enabled = true;
            annual.AnnualDefect.imgSpace = ImageSpace.灰度;
            annual.AnnualDefect.threfun = 50;
            annual.AnnualDefect.area = 20;
            annual.AnnualDefect.defectID = Fault;
            Wafer.AssertVerdicts(Inspect(img, (annual, Wafer.Mask((-14, -6, 13, 20)))), ((r, c), Fault));
        }

        [Fact]
        public void ResidueBittenIntoTheBodyEdgeIsPvResidue()
        {
            var (r, c) = Wafer.Centre(3, 3);
            Canvas img = Wafer.Draw().Fill(r - 18, c, r - 12, c + 10, Grey(100));
            RegionInfo pv = new RegionInfo();
            pv.PVCanLiuDefect.enabled = true;
            pv.PVCanLiuDefect.imgSpace = ImageSpace.灰度;
            pv.PVCanLiuDefect.thresholdDown = 150;
            pv.PVCanLiuDefect.thresholdUp = 255;
            pv.PVCanLiuDefect.area = 30;
            pv.PVCanLiuDefect.defectID = Fault;
            Wafer.AssertVerdicts(Inspect(img, (pv, Wafer.Mask((-18, -25, 17, 24)))), ((r, c), Fault));
        }

        [Fact]
        public void BrightStreakAcrossTheRegionIsACrossRegionDefectAndCloseDotsAreNot()
        {
            // Every chip has two bright dots 8 pixels apart above the region, nearer than dismin;
            // chip (1, 2) also has a streak across the region, whose two ends lie 28 pixels apart.
            var (r, c) = Wafer.Centre(1, 2);
            Canvas img = Wafer.Draw().Fill(r - 1, c - 13, r + 1, c + 22, White);
            foreach (var (cr, cc) in Wafer.Chips())
                img.Fill(cr - 16, cc, cr - 13, cc + 3, White).Fill(cr - 16, cc + 8, cr - 13, cc + 11, White);
            RegionInfo straddle = new RegionInfo();
            straddle.StraddleDefect.enabled = true;
            straddle.StraddleDefect.dilavalue = 0;
            straddle.StraddleDefect.thredown = 230;
            straddle.StraddleDefect.area = 10;
            straddle.StraddleDefect.dismin = 15;
            straddle.StraddleDefect.defectID = Fault;
            Wafer.AssertVerdicts(Inspect(img, (straddle, Wafer.Mask((-8, -5, 7, 14)))), ((r, c), Fault));
        }
    }
}
