using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HalconDotNet;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// The region checks that look at a part's structure (broken strands and lines, automatic-threshold
    /// blobs, twin dies, missing or tilted dies, scratches) and the dark-crack check, each through
    /// InitBLL and AddProcImages on a chip grid where one or two chips have the fault; the checks'
    /// return values are read from direct calls.
    /// </summary>
    public class RegionStructureChecksTests
    {
        private static readonly (byte, byte, byte) Dark = (60, 60, 60);
        private const int AR = 150, AC = 280, BR = 210, BC = 120;   // faulty chips (2, 3) and (3, 1)

        [Fact]
        public void SplitDefectFlagsTheChipWhoseStrandIsBroken()
        {
            Canvas c = Grid((g, r, col) => g.Fill(r - 1, col - 6, r + 1, col + 20, Dark));
            c.Fill(AR - 1, AC + 4, AR + 1, AC + 9, Wafer.Body);
            BigResult res = Run(c, w =>
            {
                SplitInfo s = w.Region.SplitDefect;
                s.enabled = true; s.defectID = Wafer.SpotID; s.threshold = 20; s.area = 10;
            }, Wafer.Mask((-4, -6, 4, 20)));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID));
        }

        /// <summary>FindSplitDefect as the flow calls it: the strand broken in two is NG, and its result says so.</summary>
        [Fact]
        public void SplitDefectReportsTheBrokenStrandAsNg()
        {
            using (Wafer w = new Wafer())
            {
                HImage image = w.ReadCfgAndImage(Wafer.Draw().Fill(29, 34, 31, 60, Dark).Fill(29, 44, 31, 49, Wafer.Body));
                HRegion strand = new HRegion();
                strand.GenRectangle1(26, 34, 34, 60);

                Assert.True(new DefectTool().FindSplitDefect(new SplitInfo(), strand, image, out DefectData data));
                Assert.True(data.Found);
            }
        }

        [Fact]
        public void BinaryDefectFlagsTheChipWithADarkBlob()
        {
            Canvas c = Wafer.Draw().Fill(AR - 3, AC + 5, AR + 3, AC + 11, (20, 20, 20));
            BigResult res = Run(c, w =>
            {
                BinaryInfo b = w.Region.BinaryDefect;
                b.enabled = true; b.defectID = Wafer.SpotID; b.imgSpace = ImageSpace.灰度; b.area = 10; b.usethreshold = 20;
            }, Wafer.Mask((-14, -8, 14, 20)));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID));
        }

        [Fact]
        public void DoubleDDefectFlagsTheChipWithATwinDieBesideIt()
        {
            Canvas c = Wafer.Draw().Fill(AR - 3, AC + 25 + 4, AR + 3, AC + 25 + 9, Wafer.Body);
            BigResult res = Run(c, w =>
            {
                DoubleDDefectInfo d = w.Region.DoubleDDefect;
                d.enabled = true; d.defectID = Wafer.SpotID; d.imgSpace = ImageSpace.灰度; d.thredown = 128; d.threup = 255; d.area = 5; d.convexvalue = 5;
            }, Wafer.Mask((-Wafer.ChipH / 2, -Wafer.ChipW / 2, Wafer.ChipH / 2 - 1, Wafer.ChipW / 2 - 1)));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID));
        }

        /// <summary>The pad, taller than wide, is the part; a dark die left of it is a twin only where the gap between them is
        /// dark too (chip B), not where the body's grey shows in the gap (chip A).</summary>
        [Fact]
        public void DoubleDDefectFilterLooksInTheGapLeftOfATallPart()
        {
            Canvas c = Wafer.Draw().Fill(AR - 5, AC - 24, AR + 5, AC - 23, Dark).Fill(BR - 5, BC - 24, BR + 5, BC - 21, Dark);
            BigResult res = Run(c, w =>
            {
                DoubleDDefectInfo d = w.Region.DoubleDDefect;
                d.enabled = true; d.defectID = Wafer.SpotID; d.imgSpace = ImageSpace.灰度; d.thredown = 0; d.threup = 80; d.area = 5;
                d.convexvalue = 2; d.connrate = 1; d.filter = true; d.thresholddown = 150; d.thresholdup = 255; d.touarea = 2;
            }, Wafer.Mask((-10, -20, 9, -11)));
            Wafer.AssertVerdicts(res, ((BR, BC), Wafer.SpotID));
        }

        /// <summary>The chip, wider than tall, is the part; a die right of it is a twin only where the gap between them is
        /// bright too (chip B), not where the dark background shows in the gap (chip A).</summary>
        [Fact]
        public void DoubleDDefectFilterLooksInTheGapRightOfAWidePart()
        {
            Canvas c = Wafer.Draw().Fill(AR - 3, AC + 29, AR + 3, AC + 34, Wafer.Body).Fill(BR - 3, BC + 24, BR + 3, BC + 34, Wafer.Body);
            BigResult res = Run(c, w =>
            {
                DoubleDDefectInfo d = w.Region.DoubleDDefect;
                d.enabled = true; d.defectID = Wafer.SpotID; d.imgSpace = ImageSpace.灰度; d.thredown = 128; d.threup = 255; d.area = 5;
                d.convexvalue = 5; d.connrate = 1; d.filter = true;
            }, Wafer.Mask((-Wafer.ChipH / 2, -Wafer.ChipW / 2, Wafer.ChipH / 2 - 1, Wafer.ChipW / 2 - 1)));
            Wafer.AssertVerdicts(res, ((BR, BC), Wafer.SpotID));
        }

        [Fact]
        public void DarkSplitDefectFlagsTheChipWhoseLineIsBrokenAgainstTheReferenceRegion()
        {
            Canvas c = Grid((g, r, col) => g.Fill(r - 2, col - 6, r + 1, col + 20, Dark));
            c.Fill(AR - 2, AC + 4, AR + 1, AC + 9, Wafer.Body);
            BigResult res = Run(c, w =>
            {
                DarkSplitInfo d = w.Region.DarkSplitDefect;
                d.enabled = true; d.defectID = Wafer.SpotID; d.imgSpace = ImageSpace.灰度;
                d.thretype = 1; d.threfun = 40; d.threfunid = 2; d.area = 20;
                w.Pos.ModelRows.Add(30); w.Pos.ModelCols.Add(40); w.Pos.ModelAngles.Add(0);
                w.Pos.MulRegions[0].Add(new RegionInfo { id = 2, enabled = false });
            }, Wafer.Mask((-2, -6, 1, 20)), Wafer.Mask((6, -6, 12, 20)));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID));
        }

        /// <summary>Three dies in zones left (blue), middle (green) and right (red) of each chip, the pad painted over;
        /// chip A lacks its red die, chip B's green die is turned 12 degrees: beyond green's 5, within red's 30.</summary>
        [Fact]
        public void ChipErrorDefectFlagsAMissingDieAndATiltedGreenDie()
        {
            int[] dies = { -17, -1, 15 };
            Canvas c = Grid((g, r, col) =>
            {
                g.Fill(r - 10, col - 20, r + 9, col - 11, Wafer.Body);
                foreach (int d in dies)
                    if (!(r == AR && col + d == AC + 15) && !(r == BR && col + d == BC - 1))
                        Bar(g, r, col + d, 8.5, 2.5, 0);
            });
            Bar(c, BR, BC - 1, 8.5, 2.5, 12);
            BigResult res = Run(c, w =>
            {
                ChipErrorInfo e = w.Region.ChipErrorDefect;
                e.enabled = true; e.defectID = Wafer.SpotID; e.defectID1 = Wafer.SpotID; e.imgSpace = ImageSpace.灰度; e.DistanceDiff = 2;
                e.RedLoc.AngleDiff = 30; e.GreenLoc.AngleDiff = 5; e.BlueLoc.AngleDiff = 5;
                w.Files["1/Pos1/chip.shm"] = c.Crop(30, 40 + dies[0], 10, 4).Bmp();
            }, Wafer.Mask(dies.Select(d => (-10, d - 7, 10, d + 7)).ToArray()));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID), ((BR, BC), Wafer.SpotID));
        }

        /// <summary>Region 1 (upper half) takes dark lines of the grey image, region 2 (lower half) light lines of the
        /// gradient image, which is scaled to its maximum: it keeps clear of the chip's edges.</summary>
        [Fact]
        public void ScratchesDefectFlagsAScratchByLinesAndByGradient()
        {
            Canvas c = Wafer.Draw();
            Line(c, AR - 12, AC - 4, AR - 6, AC + 16, 0.6, Dark);
            Line(c, BR + 4, BC, BR + 8, BC + 14, 0.6, Dark);
            BigResult res = Run(c, w =>
            {
                ScratchesInfo s = w.Region.ScratchesDefect;
                s.enabled = true; s.defectID = Wafer.SpotID; s.imgSpace = ImageSpace.灰度; s.minlength = 5;
                RegionInfo r2 = new RegionInfo { id = 2, enabled = true };
                r2.ScratchesDefect.enabled = true; r2.ScratchesDefect.defectID = Wafer.DirtID; r2.ScratchesDefect.imgSpace = ImageSpace.灰度;
                r2.ScratchesDefect.minlength = 5; r2.ScratchesDefect.useDerivate = true; r2.ScratchesDefect.contrast = DefectContrast.亮瑕疵;
                w.Pos.MulRegions[0].Add(r2);
            }, Wafer.Mask((-15, -8, -3, 21)), Wafer.Mask((3, -2, 9, 16)));
            Wafer.AssertVerdicts(res, ((AR, AC), Wafer.SpotID), ((BR, BC), Wafer.DirtID));
        }

        /// <summary>A substrate of the chips' grey around the pads (threshold1 255 takes the whole image as the wafer,
        /// threshold2 the substrate), with a long dark crack between two rows of chips; the pads' outlines are
        /// shorter than minLength.</summary>
        [Fact]
        public void DarkCrackAddsAnAIDetectionForACrackedWaferOnly()
        {
            Canvas clean = Substrate(), cracked = Substrate();
            Line(cracked, 180, 60, 180, 420, 1, (20, 20, 20));
            using (Wafer w = Setup(clean, null))
            {
                DarkCrack d = w.Pos.darkCrack;
                d.enable = true; d.threshold1 = 255; d.threshold2 = 80; d.minLength = 100;
                w.Cfg.AIDefects.Add(new AIDefectClass { ID = 2, DefectID = Wafer.DirtID });
                w.Save();
                w.Init(out _, out _);
                BigResult hit = Wafer.Inspect(new List<byte[]> { cracked.Bgr() }, 1);
                BigResult none = Wafer.Inspect(new List<byte[]> { clean.Bgr() }, 2);

                Assert.Equal(36, hit.SmallLst.Count);
                Assert.NotEmpty(hit.AIDetectInfos);
                Assert.All(hit.AIDetectInfos, a =>
                {
                    Assert.Equal(2u, a.obj_id);
                    Assert.Equal(Wafer.DirtID, a.defectID);
                    Assert.InRange(a.y, 175u, 183u);
                    Assert.InRange(a.w, 300u, 380u);
                });
                Assert.Empty(none.AIDetectInfos);
            }
        }

        /// <summary>On the reference chip, with nothing to find: the dark-line check on the pad (one piece, long enough),
        /// the scratch check on the body, the chip check on a region of one zone; each ran to its end and returns true.</summary>
        [Fact]
        public void StructureChecksReturnTrueWhenTheyRunToTheEnd()
        {
            using (Wafer w = new Wafer())
            {
                w.Save();
                Assert.True(BLL.InitCfg(true));
                File.WriteAllBytes("chip.bmp", Wafer.Draw().Bmp());
                HImage image = new HImage("chip.bmp");
                HRegion pad = new HRegion(), body = new HRegion();
                pad.GenRectangle1(20, 20, 39, 29);
                body.GenRectangle1(16, 32, 44, 62);
                DefectTool tool = new DefectTool();

                Assert.True(tool.FindDarkSplit(new DarkSplitInfo { threup = 130 }, pad, pad, image, out DefectData split));
                Assert.True(tool.FindScratchesDefect(new ScratchesInfo { enabled = true }, body, image, out DefectData scratch));
                Assert.True(tool.FindChipError(new ChipErrorInfo(), new TransInfo(), body, image, null, out DefectData chip, out _));
                Assert.False(split.Found || scratch.Found || chip.Found);
            }
        }

        // ---- helpers ----

        /// <summary>The fixture's chip grid with paint applied around every chip centre.</summary>
        private static Canvas Grid(Action<Canvas, int, int> paint)
        {
            Canvas c = Wafer.Draw();
            foreach (var (r, col) in Wafer.Chips()) paint(c, r, col);
            return c;
        }

        /// <summary>Substrate of the chips' body grey everywhere, with each chip's pad.</summary>
        private static Canvas Substrate()
        {
            Canvas c = new Canvas(Wafer.Width, Wafer.Height).Fill(0, 0, Wafer.Height - 1, Wafer.Width - 1, Wafer.Body);
            foreach (var (r, col) in Wafer.Chips()) c.Fill(r - 10, col - 20, r + 9, col - 11, Wafer.Pad);
            return c;
        }

        /// <summary>A rotated rectangle of half-lengths (halfRows, halfCols) about (row, col), turned by deg degrees.</summary>
        private static void Bar(Canvas c, double row, double col, double halfRows, double halfCols, double deg)
        {
            double a = deg * Math.PI / 180, dr = Math.Cos(a) * halfRows, dc = -Math.Sin(a) * halfRows;
            Line(c, row - dr, col - dc, row + dr, col + dc, halfCols, Dark);
        }

        /// <summary>Paints the pixels within halfWidth of the segment (r1, c1)-(r2, c2).</summary>
        private static void Line(Canvas c, double r1, double c1, double r2, double c2, double halfWidth, (byte R, byte G, byte B) v)
        {
            double len = Math.Sqrt((r2 - r1) * (r2 - r1) + (c2 - c1) * (c2 - c1)), ur = (r2 - r1) / len, uc = (c2 - c1) / len;
            for (int r = (int)(Math.Min(r1, r2) - halfWidth - 1); r <= Math.Max(r1, r2) + halfWidth + 1; r++)
                for (int k = (int)(Math.Min(c1, c2) - halfWidth - 1); k <= Math.Max(c1, c2) + halfWidth + 1; k++)
                {
                    double t = (r - r1) * ur + (k - c1) * uc, n = Math.Abs(-(r - r1) * uc + (k - c1) * ur);
                    if (t >= 0 && t <= len && n <= halfWidth) c.Fill(r, k, r, k, v);
                }
        }

        /// <summary>A working folder for the image: no NG images, the blob check off, the coarse model cut from the reference chip, the masks as regions 1, 2, ...</summary>
        private static Wafer Setup(Canvas img, Action<Wafer> configure, params Canvas[] masks)
        {
            Wafer w = new Wafer();
            w.Cfg.save_ng = false;
            w.Region.HeiDianDefect.enabled = false;
            w.Files["1/Pos1/smallrough.shm"] = img.Crop(30, 40, 23, 30).Bmp();
            w.Files["1/Pos1/region_0_1.tif"] = Wafer.Mask((-14, -20, 14, 20)).Tiff();
            for (int i = 0; i < masks.Length; i++) w.Files["1/Pos1/region_0_" + (i + 1) + ".tif"] = masks[i].Tiff();
            configure?.Invoke(w);
            return w;
        }

        private static BigResult Run(Canvas img, Action<Wafer> configure, params Canvas[] masks)
        {
            using (Wafer w = Setup(img, configure, masks))
                return w.Run(img);
        }
    }
}
