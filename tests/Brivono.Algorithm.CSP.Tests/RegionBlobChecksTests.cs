using System.Collections.Generic;
using System.Linq;
using HalconDotNet;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// Region checks of SmallInfoMap.ProcSmall through the whole pipeline: the configurable blob
    /// check (FindBlobDefect), the electrode area (FindBlobDefectWithEle), the grey value
    /// (FindGrayDefect), the region segmentation modes, procAll and the NG level ranking.
    /// Chip (i, j) has its centre at row 30 + 60 i, column 40 + 80 j.
    /// </summary>
    public class RegionBlobChecksTests
    {
        private static readonly (byte, byte, byte) Dark = (20, 20, 20);

        [Fact]
        public void HeiXianFindsTheStaticGreyBandAndTheDynamicStage()
        {
            using (Wafer w = NewWafer())
            {
                HeiXianOnTheBody(w, 240, 255, FunType.Standard);
                Canvas c = Wafer.Draw();
                c.Fill(90 - 2, 200 + 6, 90 + 1, 200 + 9, (255, 255, 255));      // chip (1, 2): in the static band only
                c.Fill(210 - 3, 360 + 5, 210 + 2, 360 + 10, (150, 150, 150));   // chip (3, 4): darker than around it only

                Wafer.AssertVerdicts(w.Run(c), (Wafer.Centre(1, 2), Wafer.DirtID), (Wafer.Centre(3, 4), Wafer.DirtID));
            }
        }

        [Fact]
        public void HeiXianMeanStageUnderDarkContrastFindsTheDarkSpotAndPassesTheBrightOne()
        {
            using (Wafer w = NewWafer())
            {
                DefectInfo d = HeiXianOnTheBody(w, 0, 10, FunType.Mean);
                d.contrast = DefectContrast.暗瑕疵;
                d.threfun = 30;
                Canvas c = Wafer.Draw();
                c.Fill(90 - 2, 200 + 6, 90 + 1, 200 + 9, (131, 131, 131));      // chip (1, 2): a dark spot
                c.Fill(210 - 2, 360 + 6, 210 + 1, 360 + 9, (230, 230, 230));    // chip (3, 4): a bright spot

                Wafer.AssertVerdicts(w.Run(c), (Wafer.Centre(1, 2), Wafer.DirtID));
            }
        }

        /// <summary>
        /// Chip (2, 3) has a diagonal chain of three dark squares (4, 16 and 36 pixels); a grey patch
        /// beside it boxes out the middle one, leaving two components. The right one is large enough.
        /// </summary>
        [Fact]
        public void AreaReduceSplittingTheDefectLetsTheRightSideChoiceTakeTheRightPiece()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.HeiDianDefect.enabled = false;
                DefectInfo d = w.Region.HeiXianDefect;
                StaticBlob(d, 0, 60, Wafer.DirtID);
                d.area = 10;
                d.areaReduce = true;
                d.areaReduceThreMin = 140;
                d.areaReduceThreMax = 160;
                d.areaSelect = SideSizeSelectType.右;
                int r = 142, c = 280;
                Canvas img = Wafer.Draw().Fill(r + 2, c + 2, r + 3, c + 3, Dark).Fill(r + 4, c + 4, r + 7, c + 7, Dark).Fill(r + 8, c + 8, r + 13, c + 13, Dark);
                img.Fill(r, c + 4, r + 3, c + 7, (150, 150, 150)).Fill(r + 4, c + 8, r + 7, c + 11, (150, 150, 150));

                Wafer.AssertVerdicts(w.Run(img), (Wafer.Centre(2, 3), Wafer.DirtID));
            }
        }

        /// <summary>A blob check that cannot run (its static stage has no colour entry) flags the chips instead of passing them.</summary>
        [Fact]
        public void BlobCheckThatFailsFlagsEveryChip()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.HeiDianDefect.enabled = false;
                StaticBlob(w.Region.HeiXianDefect, 0, 60, Wafer.DirtID);
                w.Region.HeiXianDefect.colorPlus.Clear();

                Assert.All(w.Run(Wafer.Draw()).SmallLst, s => Assert.Equal(Wafer.DirtID, s.defectID));
            }
        }

        /// <summary>FindBlobDefect in display mode with the neighbour samples shown: one dark spot gives one flaw.</summary>
        [Fact]
        public void NeighbourSamplesShownGiveOneFlawPerSpot()
        {
            using (Wafer w = NewWafer())
            {
                w.Cfg.showMode = true;
                HImage image = w.ReadCfgAndImage(Wafer.Draw().Fill(30 - 2, 40 + 6, 30 + 1, 40 + 9, Dark));
                try
                {
                    HRegion body = new HRegion();
                    body.GenRectangle1(16, 36, 43, 60);
                    DefectInfo d = new DefectInfo { fitRect = true, NeiberEnabled = true, ShowNeiber = true, NeiberThreUp = 255 };
                    StaticBlob(d, 0, 60, Wafer.DirtID);

                    new DefectTool().FindBlobDefect(d, body, body, image, new List<HImage> { image }, out DefectData data);

                    Assert.True(data.Found);
                    Assert.Single(data.flawInfos);
                }
                finally { AppCfg.Cfg.showMode = false; }
            }
        }

        [Fact]
        public void ElectrodeAreaGivesKpSpAndKnSnAndFlagsAnAreaOutOfRange()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.HeiDianDefect.enabled = false;
                Canvas c = Wafer.Draw();
                foreach (var (r, col) in Wafer.Chips())
                    c.Fill(r - 10, col + 13, r + 9, col + 18, Wafer.Pad);     // the N electrode, 20 x 6
                c.Fill(150 - 10, 280 - 20, 150 + 9, 280 - 1, Wafer.Pad);       // chip (2, 3): P electrode 20 x 20
                w.Files["1/Pos1/smallrough.shm"] = c.Crop(30, 40, 23, 30).Bmp();
                w.Files["1/Pos1/region_0_1.tif"] = Canvas.Mask(Wafer.Width, Wafer.Height, 16, 19, 43, 39).Tiff();
                w.Files["1/Pos1/region_0_2.tif"] = Canvas.Mask(Wafer.Width, Wafer.Height, 16, 41, 43, 60).Tiff();
                Electrode(w.Region.ElectrodeAreaDefect, 200, AreaOutType.作为KpSp输出);
                RegionInfo n = new RegionInfo { id = 2, enabled = true };
                Electrode(n.ElectrodeAreaDefect, 100, AreaOutType.作为KnSn输出);
                w.Pos.MulRegions[0].Add(n);

                BigResult result = w.Run(c);

                Wafer.AssertVerdicts(result, (Wafer.Centre(2, 3), Wafer.DirtID));
                ElectrodeData ok = Wafer.At(result, 30, 40).ElectrodeData, big = Wafer.At(result, 150, 280).ElectrodeData;
                Assert.Equal((1.0, 200.0, 1.2, 120.0), (ok.Kp, ok.Sp, ok.Kn, ok.Sn));
                Assert.Equal((2.0, 400.0), (big.Kp, big.Sp));
            }
        }

        [Fact]
        public void ElectrodeAreaOfTheLargestPieceFlagsAMissingElectrode()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.HeiDianDefect.enabled = false;
                Electrode(w.Region.ElectrodeAreaDefect, 200, AreaOutType.作为KpSp输出);
                w.Region.ElectrodeAreaDefect.selectMax = true;
                Canvas c = Wafer.Draw().Fill(150 - 10, 280 - 20, 150 + 9, 280 - 11, (80, 80, 80));   // chip (2, 3): no pad in the band

                Wafer.AssertVerdicts(w.Run(c), (Wafer.Centre(2, 3), Wafer.DirtID));
            }
        }

        [Fact]
        public void SizeGrayMeasuresTheChipsGreyValueAndNeverFlags()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.HeiDianDefect.enabled = false;
                SizeInfo s = w.Region.SizeGray;
                s.enabled = true;
                s.imgSpace = ImageSpace.灰度;
                s.sizeMin = 150;
                s.sizeMax = 255;
                Canvas c = Wafer.Draw();
                c.Fill(150 - 18, 280 - 25, 150 + 17, 280 + 24, (235, 225, 210)); // chip (2, 3): brighter body, grey 226
                c.Fill(150 - 10, 280 - 20, 150 + 9, 280 - 11, Wafer.Pad);

                BigResult r = w.Run(c);

                Wafer.AssertVerdicts(r);
                Assert.Equal(191, Wafer.At(r, 30, 40).GrayValue);
                Assert.Equal(226, Wafer.At(r, 150, 280).GrayValue);
            }
        }

        [Fact]
        public void ThresholdSegmentationKeepsTheBandInsideTheRegion()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.SegType = RegionSegType.阈值动态分割;
                w.Region.imgspace = ImageSpace.灰度;
                w.Region.minthreshold = 90;
                w.Region.maxthreshold = 130;
                w.Region.shapetrans = true;
                AssertPadIsInspectedOnly(w);
            }
        }

        [Fact]
        public void DeformableSegmentationTakesTheDeformedContour()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.SegType = RegionSegType.形变动态分割;
                w.Files["1/Pos1/region_0_1.dfm"] = PadTemplate();
                w.Files["1/Pos1/small_a.shm"] = Wafer.Draw().Crop(30, 40, 15, 22).Bmp();
                AssertPadIsInspectedOnly(w);
            }
        }

        [Fact]
        public void DeformableSegmentationOnTheSecondChannelTakesTheOnlyMatchedPose()
        {
            using (Wafer w = NewWafer())
            {
                // Two channels, mul_model_channel off (only channel 0 is matched), the region on channel 1.
                w.Pos.ChannelCount = 2;
                w.Pos.LightModelEnables.Add(true);
                w.Pos.FineMatchs.Add(new MatchInfo { enabled = false });
                w.Pos.MulRegions.Insert(0, new List<RegionInfo>());
                w.Region.SegType = RegionSegType.形变动态分割;
                w.Files["1/Pos1/region_1_1.tif"] = w.Files["1/Pos1/region_0_1.tif"];
                w.Files["1/Pos1/region_1_1.dfm"] = PadTemplate();
                w.Files["1/Pos1/small_a.shm"] = w.Files["1/Pos1/small_b.shm"] = Wafer.Draw().Crop(30, 40, 15, 22).Bmp();
                AssertPadIsInspectedOnly(w);
            }
        }

        [Fact]
        public void MatchSegmentationTakesTheMatchedPartModel()
        {
            using (Wafer w = NewWafer())
            {
                w.Region.SegType = RegionSegType.匹配动态分割;
                w.Region.imgspace = ImageSpace.灰度;
                w.Region.MatchRegionInfo.Add(new MatchInfo { angleStart = 0, angleEnd = 0, minScore = 60 });
                w.Files["1/Pos1/region_0_1_1.shm"] = PadTemplate();
                AssertPadIsInspectedOnly(w);
            }
        }

        [Fact]
        public void ProcAllRecordsEveryHitAndTheLowestNgLevelWins()
        {
            SmallResult first = SpotHitByTwoChecks(procAll: false), all = SpotHitByTwoChecks(procAll: true);

            // Without procAll the first check's hit (黑点, level 2) ends the region loop.
            Assert.Equal(new[] { Wafer.SpotID }, first.AllDefectLevel.Select(d => d.DefectID));
            Assert.Equal(Wafer.SpotID, first.defectID);
            // With procAll both hits are kept, and the more severe class (脏污, level 1) decides.
            Assert.Equal(new[] { Wafer.DirtID, Wafer.SpotID }, all.AllDefectLevel.Select(d => d.DefectID));
            Assert.Equal(Wafer.DirtID, all.defectID);
        }

        /// <summary>Chip (2, 3) has a dark spot seen by HeiDian (黑点) and by HeiXian (脏污).</summary>
        private static SmallResult SpotHitByTwoChecks(bool procAll)
        {
            using (Wafer w = NewWafer())
            {
                w.Cfg.procAll = procAll;
                StaticBlob(w.Region.HeiXianDefect, 0, 60, Wafer.DirtID);
                BigResult r = w.Run(Wafer.Draw().Fill(150 - 3, 280 + 8, 150 + 2, 280 + 13, Dark));
                Wafer.AssertVerdicts(r, (Wafer.Centre(2, 3), procAll ? Wafer.DirtID : Wafer.SpotID));
                return Wafer.At(r, 150, 280);
            }
        }

        /// <summary>
        /// The region file covers the whole chip, its segmentation keeps the pad: a dark spot inside
        /// chip (1, 1)'s pad is found by HeiDian, one on chip (2, 3)'s body is not.
        /// </summary>
        private static void AssertPadIsInspectedOnly(Wafer w)
        {
            Canvas c = Wafer.Draw();
            c.Fill(90 - 2, 120 - 18, 90 + 2, 120 - 14, Dark);
            c.Fill(150 - 2, 280 + 8, 150 + 2, 280 + 12, Dark);
            Wafer.AssertVerdicts(w.Run(c), (Wafer.Centre(1, 1), Wafer.SpotID));
        }

        /// <summary>The reference chip's pad with a 2-3 pixel body margin (25 x 15, centre row 30, column 25).</summary>
        private static byte[] PadTemplate() => Wafer.Draw().Crop(30, 25, 12, 7).Bmp();

        private static Wafer NewWafer()
        {
            Wafer w = new Wafer();
            w.AddChipModelAndRegion();
            w.Cfg.save_ng = false;
            return w;
        }

        /// <summary>
        /// HeiXian alone, on the body right of the pad (flat grey 191): the static band [lo, hi] and
        /// the dynamic stage of the given filter, 15 x 15, components of 10 pixels or more.
        /// </summary>
        private static DefectInfo HeiXianOnTheBody(Wafer w, long lo, long hi, FunType funtype)
        {
            w.Region.HeiDianDefect.enabled = false;
            w.Files["1/Pos1/region_0_1.tif"] = Canvas.Mask(Wafer.Width, Wafer.Height, 16, 36, 43, 60).Tiff();
            DefectInfo d = w.Region.HeiXianDefect;
            StaticBlob(d, lo, hi, Wafer.DirtID);
            d.funenable = true;
            d.funtype = funtype;
            d.matrixwidth = d.matrixheight = 15;
            d.areafun = 10;
            return d;
        }

        /// <summary>FindBlobDefect's static stage: components of 5 pixels or more in [lo, hi] of the grey plane.</summary>
        private static void StaticBlob(DefectInfo d, long lo, long hi, int id)
        {
            d.enabled = true;
            d.imgSpace = ImageSpace.灰度;
            d.colorPlus.Add(new ColorPlus());
            d.thresholddown = lo;
            d.thresholdup = hi;
            d.area = 5;
            d.defectID = id;
        }

        /// <summary>The pad (grey 112) in the region, its area over areaStd allowed within 0.8 .. 1.5.</summary>
        private static void Electrode(ElectrodeAreaInfo e, double areaStd, AreaOutType type)
        {
            e.enabled = true;
            e.imgSpace = ImageSpace.灰度;
            e.thresholddown = 90;
            e.thresholdup = 130;
            e.areastd = areaStd;
            e.area = 0.8;
            e.areaUp = 1.5;
            e.type = type;
            e.defectID = Wafer.DirtID;
        }
    }
}
