using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HalconDotNet;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// The measuring region checks (MeasureDefect, OffsetDefect, OcrDefect, CutWavesDefect,
    /// Chip2EdgeDefect, SideSizeDefect, ExtractDefect), each through InitBLL and AddProcImages on the
    /// 6 x 6 chip grid, with the fault painted on one chip and the other chips OK; ExtractDefect's
    /// show-mode flaws are read from a direct call of the check.
    /// </summary>
    public class RegionMeasureChecksTests
    {
        private const int MeaID = 10, OffID = 11, OcrID = 12, CutID = 13, EdgeID = 14, SideID = 15, ExtID = 16, NoChipID = 17;
        private static readonly (byte, byte, byte) Ink = (30, 30, 30);

        /// <summary>A wafer with the NG classes of these checks; region 1 keeps no check of its own.</summary>
        private static Wafer NewWafer()
        {
            Wafer w = new Wafer();
            w.Cfg.save_ng = false;
            w.Region.HeiDianDefect.enabled = false;
            w.Region.enabled = false;
            w.Files["1/Pos1/smallrough.shm"] = Wafer.Draw().Crop(30, 40, 23, 30).Bmp();
            string[] names = { "尺寸", "偏移", "字符", "崩边", "边距", "大小边", "芯片偏移", "无芯片" };
            for (int k = 0; k < names.Length; k++)
                w.Product.NGClasses.Add(new DefectClass { ID = MeaID + k, DefectName = names[k], NGLevel = 1 });
            return w;
        }

        /// <summary>Region id (1-based) of light channel ch (0-based), with its mask made of rectangles given relative to a chip centre.</summary>
        private static RegionInfo Region(Wafer w, int id, params (int R1, int C1, int R2, int C2)[] rects) => Region(w, 0, id, rects);

        private static RegionInfo Region(Wafer w, int ch, int id, params (int R1, int C1, int R2, int C2)[] rects)
        {
            RegionInfo r = ch == 0 && id == 1 ? w.Region : new RegionInfo { id = id };
            r.enabled = true;
            if (r != w.Region) w.Pos.MulRegions[ch].Add(r);
            w.Files["1/Pos1/region_" + ch + "_" + id + ".tif"] = Wafer.Mask(rects).Tiff();
            return r;
        }

        /// <summary>Paints a rectangle given relative to the centre of chip (i, j).</summary>
        private static Canvas Paint(Canvas c, int i, int j, int r1, int c1, int r2, int c2, (byte, byte, byte) v) =>
            c.Fill(30 + Wafer.PitchY * i + r1, 40 + Wafer.PitchX * j + c1, 30 + Wafer.PitchY * i + r2, 40 + Wafer.PitchX * j + c2, v);

        private static SmallResult Chip(BigResult r, int i, int j) => Wafer.At(r, Wafer.Centre(i, j).Row, Wafer.Centre(i, j).Col);

        [Fact]
        public void MeasureGivesPadWidthAndFlagsTheWidePad()
        {
            using (Wafer w = NewWafer())
            {
                // Two search areas across the pad's left and right edges (pad columns -20..-11).
                MeasureInfo m = Region(w, 1, (-8, -24, 7, -17), (-8, -14, 7, -1)).MeasureDefect;
                m.Enabled = true;
                m.defectID = MeaID;
                m.MeaType = MeaShapeType.平行边距离;
                m.EdgeDir = EdgeDir.垂直;
                m.imgSpace = new List<ImageSpace> { ImageSpace.灰度, ImageSpace.灰度 };
                m.EdgePola1 = EdgePolarity.白到黑;
                m.EdgePola2 = EdgePolarity.黑到白;
                m.RealSizeDown = 8;
                m.RealSizeUp = 12;
                m.OutputType = MeaOutType.作为宽度输出;
                BigResult r = w.Run(Paint(Wafer.Draw(), 2, 3, -10, -20, 9, -5, Wafer.Pad));

                SmallResult ng = Chip(r, 2, 3), ok = Chip(r, 1, 1);
                Wafer.AssertVerdicts(r, (Wafer.Centre(2, 3), MeaID));
                Assert.Equal(16, ng.ElectrodeData.Width, 0.5);
                Assert.Equal(10, ok.ElectrodeData.Width, 0.5);
            }
        }

        /// <summary>FindMeasureDefect as the flow calls it: a diameter, length or width of the reference chip's pad is measured, and its result says so.</summary>
        [Theory]
        [InlineData(MeaShapeType.圆直径)]
        [InlineData(MeaShapeType.矩形长)]
        [InlineData(MeaShapeType.矩形宽)]
        public void MeasureOfThePadReportsSuccess(MeaShapeType type)
        {
            using (Wafer w = NewWafer())
            {
                HImage image = w.ReadCfgAndImage(Wafer.Draw());
                HRegion area = new HRegion();
                area.GenRectangle1(16, 16, 43, 33);
                MeasureInfo m = new MeasureInfo { MeaType = type, ThreDown = 90, ThreUp = 130 };

                Assert.True(new DefectTool().FindMeasureDefect(new TransInfo(), new TransInfo(), m, area, new List<HImage> { image }, out HRegion _, out DefectData data));
                Assert.False(data.Found);
            }
        }

        [Fact]
        public void OffsetFlagsTheDotMovedAgainstThePadAndGivesTheOffset()
        {
            using (Wafer w = NewWafer())
            {
                BigResult r = RunOffset(w, 3, 2, 5, 0, false, false, (-16, -23, 15, 22));

                SmallResult ng = Chip(r, 3, 2), ok = Chip(r, 1, 4);
                Wafer.AssertVerdicts(r, (Wafer.Centre(3, 2), OffID));
                Assert.Equal(-5, ng.ElectrodeData.OffsetY, 0.5);
                Assert.Equal(0, ok.ElectrodeData.OffsetY, 0.5);
                Assert.Equal(0, ok.ElectrodeData.OffsetX, 0.5);
            }
        }

        /// <summary>The region is one column narrower than the pad model and ends at the dot model's right edge: the models reach beyond it.</summary>
        [Fact]
        public void OffsetFindsModelsReachingBeyondATightRegion()
        {
            using (Wafer w = NewWafer())
            {
                BigResult r = RunOffset(w, 2, 1, 0, 3, false, false, (-12, -21, 12, 21));

                Wafer.AssertVerdicts(r, (Wafer.Centre(2, 1), OffID));
                Assert.Equal(-3, Chip(r, 2, 1).ElectrodeData.OffsetX, 0.5);
            }
        }

        /// <summary>One of the two models matched in the region cropped out of the image: its match is taken back to the image's frame.</summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void OffsetOfACroppedMatchIsTakenInTheImage(bool crop1, bool crop2)
        {
            using (Wafer w = NewWafer())
            {
                BigResult r = RunOffset(w, 3, 2, 5, 0, crop1, crop2, (-16, -23, 15, 22));

                Wafer.AssertVerdicts(r, (Wafer.Centre(3, 2), OffID));
                Assert.Equal(-5, Chip(r, 3, 2).ElectrodeData.OffsetY, 0.5);
            }
        }

        /// <summary>
        /// OffsetDefect in region 2 (rectangles relative to a chip centre) on chips with a dot right of
        /// the pad, the dot of chip (i, j) moved by (dr, dc). Model 1 the pad, model 2 the dot, taught on chip (0, 0);
        /// crop1 and crop2 match each in the region cropped out of the image.
        /// </summary>
        private static BigResult RunOffset(Wafer w, int i, int j, int dr, int dc, bool crop1, bool crop2, params (int R1, int C1, int R2, int C2)[] rects)
        {
            Canvas image = Wafer.Draw();
            for (int a = 0; a < 6; a++)
                for (int b = 0; b < 6; b++)
                    if (a == i && b == j) Paint(image, a, b, -3 + dr, 12 + dc, 3 + dr, 18 + dc, Ink);
                    else Paint(image, a, b, -3, 12, 3, 18, Ink);
            w.Files["1/Pos1/region_0_2_1.shm"] = image.Crop(30, 25, 12, 7).Bmp();
            w.Files["1/Pos1/region_0_2_2.shm"] = image.Crop(30, 55, 6, 6).Bmp();
            LocOffsetInfo o = Region(w, 2, rects).OffsetDefect;
            o.enabled = true;
            o.defectID = OffID;
            o.imgSpace = ImageSpace.灰度;
            o.rowModel1 = 30; o.colModel1 = 25; o.rowModel2 = 30; o.colModel2 = 55;
            o.rowOffMin = 2; o.colOffMin = 2; o.angleOffMin = 5;
            o.matchInfo1 = new MatchInfo { angleStart = 0, angleEnd = 0, minScore = 70, crop_match = crop1 };
            o.matchInfo2 = new MatchInfo { angleStart = 0, angleEnd = 0, minScore = 70, crop_match = crop2 };
            o.OutputType = MeaOutType.作为中心偏移输出;
            return w.Run(image);
        }

        /// <summary>Digits 0-9 of a 5 x 7 font, '#' ink.</summary>
        private static readonly string[] Digits =
        {
            ".###.#...##..###.#.###..##...#.###.", "..#...##....#....#....#....#...###.", ".###.#...#....#...#...#...#...#####",
            ".###.#...#....#..##.....##...#.###.", "...#...##..#.#.#..#.#####...#....#.", "######....####.....#....##...#.###.",
            "..##..#...#....####.#...##...#.###.", "#####....#...#...#...#....#....#...", ".###.#...##...#.###.#...##...#.###.",
            ".###.#...##...#.####....#...#..##..",
        };

        /// <summary>Paints digit d, two pixels a font pixel, with its top left at (r, c) relative to chip (i, j).</summary>
        private static void PaintDigit(Canvas image, int i, int j, int d, int r, int c)
        {
            for (int k = 0; k < 35; k++)
                if (Digits[d][k] == '#') Paint(image, i, j, r + 2 * (k / 5), c + 2 * (k % 5), r + 2 * (k / 5) + 1, c + 2 * (k % 5) + 1, Ink);
        }

        /// <summary>The string 13 read left to right on every chip; chip (1, 4) reads 18, chip (4, 1) has no characters.</summary>
        [Fact]
        public void OcrFlagsTheWrongAndTheMissingDigit()
        {
            using (Wafer w = NewWafer())
            {
                StringBuilder omc = new StringBuilder("BOCR1\n5 7\n");
                for (int d = 0; d < 10; d++)
                {
                    omc.Append(d).Append('\n');
                    for (int row = 0; row < 7; row++) omc.Append(Digits[d].Substring(5 * row, 5)).Append('\n');
                }
                w.Files["Document_0-9_Rej.omc"] = Encoding.ASCII.GetBytes(omc.ToString());
                Canvas image = Wafer.Draw();
                for (int i = 0; i < 6; i++)
                    for (int j = 0; j < 6; j++)
                        if (i != 4 || j != 1)
                        {
                            // The 1 stands a row lower than the digit right of it.
                            PaintDigit(image, i, j, 1, -6, 0);
                            PaintDigit(image, i, j, i == 1 && j == 4 ? 8 : 3, -7, 12);
                        }
                OcrInfo o = Region(w, 1, (-12, -2, 11, 23)).OcrDefect;
                o.enabled = true;
                o.defectID = OcrID;
                o.strOCR = "13";
                o.imgSpace = ImageSpace.灰度;
                o.threDown = 0; o.threUp = 80;
                o.rect2Length1Down = 8; o.rect2Length1Up = 30;
                o.rect2Length2Down = 4; o.rect2Length2Up = 30;
                BigResult r = w.Run(image);

                Wafer.AssertVerdicts(r, (Wafer.Centre(1, 4), OcrID), (Wafer.Centre(4, 1), OcrID));
            }
        }
    
        /// <summary>
        /// The edge measurements on the chip outline: a notch in the right edge of chip (1, 1) for
        /// CutWaves, chip (2, 4) six columns narrower for Chip2Edge, the pad of chip (4, 2) two rows
        /// lower for SideSize (the gaps above and below the pad differ). Two light channels, matched
        /// on the first only; CutWaves and Chip2Edge inspect the second.
        /// </summary>
        [Fact]
        public void EdgeChecksFlagNotchWidthAndUnevenGapsAndGiveEdgeDistances()
        {
            using (Wafer w = NewWafer())
            {
                Canvas image = Wafer.Draw();
                Paint(image, 1, 1, -4, 19, 4, 24, Wafer.Back);
                Paint(image, 2, 4, -18, 19, 17, 24, Wafer.Back);
                Paint(image, 4, 2, -10, -20, -9, -11, Wafer.Body);
                Paint(image, 4, 2, 10, -20, 11, -11, Wafer.Pad);

                w.Pos.ChannelCount = 2;
                w.Pos.LightModelEnables.Add(true);
                w.Pos.MulRegions.Add(new List<RegionInfo>());
                CutWavesInfo cut = Region(w, 1, 1, (-15, 14, 14, 31)).CutWavesDefect;
                cut.enabled = true;
                cut.modelChannel = cut.imgchannel = 2;
                cut.defectID = CutID;
                cut.imgSpace = ImageSpace.灰度;
                cut.edgePolarity = EdgePolarity.白到黑;
                cut.minDistance = 3;

                ChipToEdgeInfo edge = Chip2Edge(Region(w, 1, 2, (-22, -29, 21, 28)));
                edge.modelChannel = edge.imgchannel = 2;
                edge.widthMin = 46; edge.widthMax = 52;

                SideSize(w).MinPointCount = 1;
                BigResult r = w.Run(image);

                SmallResult narrow = Chip(r, 2, 4), ok = Chip(r, 3, 3);
                Wafer.AssertVerdicts(r, (Wafer.Centre(1, 1), CutID), (Wafer.Centre(2, 4), EdgeID), (Wafer.Centre(4, 2), SideID));
                Assert.Equal(43, narrow.EdgeData.ChipWidth, 0.5);
                Assert.Equal(49, ok.EdgeData.ChipWidth, 0.5);
                Assert.Equal(35, ok.EdgeData.ChipHeight, 0.5);
                Assert.Equal(9.5, ok.EdgeData.DistanceLeft, 0.5);
                Assert.Equal(39.5, ok.EdgeData.DistanceRight, 0.5);
                Assert.Equal(17.5, ok.EdgeData.DistanceTop, 0.5);
                Assert.Equal(17.5, ok.EdgeData.DistanceBottom, 0.5);
            }
        }
    
        /// <summary>Chip (2, 3) lacks the pad that Chip2Edge measures: it gets no distances, and so no distance out of range.</summary>
        [Fact]
        public void Chip2EdgeGivesNoDistancesWithoutAChip()
        {
            using (Wafer w = NewWafer())
            {
                Chip2Edge(Region(w, 1, (-22, -29, 21, 28))).leftMax = 20;
                BigResult r = w.Run(Paint(Wafer.Draw(), 2, 3, -10, -20, 9, -11, Wafer.Body));

                Wafer.AssertVerdicts(r);
                Assert.Equal(0, Chip(r, 2, 3).EdgeData.DistanceLeft);
                Assert.Equal(9.5, Chip(r, 1, 1).EdgeData.DistanceLeft, 0.5);
            }
        }

        /// <summary>With no least number of edge points, a notch in the top edge of chip (3, 1) leaves one point there, too few
        /// for a line: the chip that cannot be measured is flagged.</summary>
        [Fact]
        public void SideSizeFlagsTheChipItCannotMeasure()
        {
            using (Wafer w = NewWafer())
            {
                SideSize(w).MinPointCount = 0;
                BigResult r = w.Run(Paint(Wafer.Draw(), 3, 1, -18, -16, -13, -12, Wafer.Back));

                Wafer.AssertVerdicts(r, (Wafer.Centre(3, 1), SideID));
            }
        }

        /// <summary>SideSize in region 1 on four areas across the chip's top edge, the pad's top and bottom edges and the chip's
        /// bottom edge: the gaps above and below the pad may differ by up to 2 pixels.</summary>
        private static SideSizeInfo SideSize(Wafer w)
        {
            SideSizeInfo side = Region(w, 1, (-24, -19, -14, -12), (-12, -19, -4, -12), (4, -19, 14, -12), (16, -19, 22, -12)).SideSizeDefect;
            side.enabled = true;
            side.defectID = SideID;
            side.EdgeDir = EdgeDir.水平;
            side.EdgePola1 = EdgePolarity.黑到白;
            side.EdgePola2 = EdgePolarity.白到黑;
            side.EdgePola3 = EdgePolarity.黑到白;
            side.EdgePola4 = EdgePolarity.白到黑;
            side.RoiWidth = 4;
            side.ValueDown = 0; side.ValueUp = 2;
            return side;
        }

        /// <summary>Chip2Edge in region r: the package is the chip's body and pad, the chip its pad, one pixel a unit.</summary>
        private static ChipToEdgeInfo Chip2Edge(RegionInfo r)
        {
            ChipToEdgeInfo edge = r.Chip2EdgeDefect;
            edge.enabled = true;
            edge.defectID = EdgeID;
            edge.imgSpace = ImageSpace.灰度;
            edge.edgeThreDown = 90; edge.edgeThreUp = 255;
            edge.chipThreDown = 90; edge.chipThreUp = 130;
            edge.areaMin = 20;
            edge.SizeKValue = 1;
            return edge;
        }

        /// <summary>The pad is the chip to locate on its substrate, the chip body: the pad of (1, 2) six rows low, (3, 4) without pad.</summary>
        [Fact]
        public void ExtractFlagsTheShiftedPadAndTheMissingPadWithItsFailType()
        {
            using (Wafer w = NewWafer())
            {
                Canvas image = Wafer.Draw();
                Paint(image, 1, 2, -10, -20, -5, -11, Wafer.Body);
                Paint(image, 1, 2, 10, -20, 15, -11, Wafer.Pad);
                Paint(image, 3, 4, -10, -20, 9, -11, Wafer.Body);
                // Class means (R, G, B) of the body, the pad and the background; class 2 is the pad.
                w.Files["1/Pos1/classify.gmc"] = Encoding.ASCII.GetBytes("BGMC1\n3\n200 190 170\n120 110 100\n40 40 40\n");
                ExtractChipLocInfo e = Region(w, 1, (-21, -28, 20, 27)).ExtractDefect;
                e.enabled = true;
                e.defectID = ExtID;
                e.imgSpace = ImageSpace.灰度;
                e.inspectType = 0;
                e.classifyID = 2;
                e.grayDown = 0; e.grayUp = 255;
                e.baseGrayDown = 150; e.baseGrayUp = 255;
                e.sideSeg = false;
                e.rect1Down = 14; e.rect1Up = 26;
                e.rect2Down = 6; e.rect2Up = 14;
                e.rowOffset = 3; e.colOffset = 20; e.angleOffset = 5;
                e.FailUseNgType = true;
                e.FailNgType = NoChipID;
                BigResult r = w.Run(image);

                Wafer.AssertVerdicts(r, (Wafer.Centre(1, 2), ExtID), (Wafer.Centre(3, 4), NoChipID));
            }
        }

        /// <summary>In show mode, the threshold chain on the reference chip, where no pixel is as bright as 250: the chip is
        /// reported missing, with its flaw, and the check returns true as it ran to its end.</summary>
        [Fact]
        public void ExtractReportsAChipWithNoPixelsInShowMode()
        {
            using (Wafer w = NewWafer())
            {
                w.Cfg.showMode = true;
                w.Save();
                Assert.True(BLL.InitCfg(true));
                File.WriteAllBytes("chip.bmp", Wafer.Draw().Bmp());
                HImage image = new HImage("chip.bmp");
                HRegion chip = new HRegion();
                chip.GenRectangle1(12, 15, 47, 64);
                ExtractChipLocInfo e = new ExtractChipLocInfo { inspectType = 1, grayDown = 250, baseGrayDown = 150 };

                bool ok = new DefectTool().FindExtractDefect(e, null, chip, chip, image, image, Enumerable.Repeat(image, 7).ToList(), new TransInfo(), out DefectData d);

                Assert.True(ok);
                Assert.True(d.Found && d.locationResult.NoChip);
                Assert.Equal("未找到芯片", Assert.Single(d.flawInfos).desc);
            }
        }
    }
}
