/*
 * Each method checks one inspection region of a grayscale image for one kind of defect, using
 * HALCON region and image operators. Each one starts a TimeCount, creates a fresh DefectData, runs
 * its pipeline inside try, and logs any exception through AppLog.Error. After the catch it writes
 * ProcTime, so timing is recorded even when the pipeline fails. A detection sets Found, funtype
 * and usually area. Only when AppCfg.Cfg.showMode is on are display regions and FlawInfo entries
 * filled in. Several methods temporarily overwrite pixels around or inside the region so that a
 * local threshold is not pulled by neighbouring gray values, and they write the saved values back
 * afterwards.
 */
using HalconDotNet;
using System;

namespace Brivono.Algorithm.CSP
{
    public partial class DefectTool
    {
        /// <summary>
        /// 平均晶格缺陷
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindAverageDefect(
            AverageInfo defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            // bReturn is false on every path of this method, so a caller can tell a detection only
            // from defectData.Found.
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            // The timer is reset before any image work, so ProcTime covers the whole pipeline,
            // including a run that ends in the catch block.
            timeCount.Reset();
            // defectData is created before the try, so the out parameter is set even if an
            // exception occurs and ProcTime can still be written after the catch.
            defectData = new DefectData();
            try
            {
                // Restricting the domain means both thresholds below only see pixels inside
                // regionTrans.
                HImage resImage2 = image.ReduceDomain(regionTrans);
                double _background;
                // _background is the mean gray value of the region and is the reference for both
                // the dark and bright limits; the deviation is not used.
                _background = resImage2.Intensity(regionTrans, out double dev);
                HRegion black;
                // The dark limit is the mean minus lowthreshold. For example, mean 120 and
                // lowthreshold 30 give Threshold(0, 90). If the mean equals lowthreshold, only
                // gray values 0 and 1 are taken. If it is lower, no dark region is made.
                if (_background > defect.lowthreshold)
                {
                    black = resImage2.Threshold(0, _background - defect.lowthreshold);
                }
                else if (_background == defect.lowthreshold)
                {
                    black = resImage2.Threshold(0, 1);
                }
                else
                {
                    black = null;
                }
                HRegion white;
                // The bright limit is the mean plus highthreshold. For example, mean 200 and
                // highthreshold 40 select 240..255. A sum of exactly 255 selects only 255, and a
                // sum above 255 yields no bright region.
                if (_background + defect.highthreshold < 255)
                {
                    white = resImage2.Threshold(_background + defect.highthreshold, 255);
                }
                else if (_background + defect.highthreshold == 255)
                {
                    white = resImage2.Threshold(255, 255);
                }
                else
                {
                    white = null;
                }
                HRegion blackunion = new HRegion();
                // Starting from an empty region lets the concatenation work whichever of black and
                // white is null. Union1 then merges them, so Area below is one total.
                blackunion.GenEmptyRegion();
                if (black != null) blackunion = blackunion.ConcatObj(black);
                if (white != null) blackunion = blackunion.ConcatObj(white);
                blackunion = blackunion.Union1();
                // If neither side selected any pixel, nothing is recorded and Found stays false.
                if (blackunion.Area > 0)
                {
                    // When both sizes are positive, pixels near the region border are dropped by
                    // intersecting with the region eroded by an erowidth x eroheight rectangle.
                    if (defect.eroheight > 0 && defect.erowidth > 0)
                        blackunion = blackunion.Intersection(regionTrans.ErosionRectangle1(defect.erowidth, defect.eroheight));
                    // Splitting into connected components lets each blob be judged by its own area
                    // rather than by the merged total.
                    blackunion = blackunion.Connection();
                    // Large blobs are components of at least defect.area pixels. Any one of them
                    // is a defect on its own.
                    HRegion obline = blackunion.SelectShape("area", "and", defect.area, 999999);
                    int obcount = obline.CountObj();
                    if (obcount > 0)
                    {
                        // With one or more large blobs, the small-spot count in the else branch is
                        // never evaluated.
                        HTuple arealine = obline.RegionFeatures("area");
                        defectData.funtype = "大缺陷";
                        bReturn = false;
                        // Regions are cloned only in showMode, for display. Otherwise TransRegion
                        // and DefectRegion stay as DefectData left them.
                        if (AppCfg.Cfg.showMode) defectData.TransRegion = regionTrans.Clone();
                        if (AppCfg.Cfg.showMode) defectData.DefectRegion = obline.Clone();
                        // area holds the largest single blob's pixel area, not the sum.
                        defectData.area = arealine.TupleMax();
                        defectData.Found = true;
                    }
                    else
                    {
                        // If there is no large blob, spots of at least areasmall pixels are
                        // counted. The count must strictly exceed numsmall: with numsmall 3, four
                        // spots are a defect and three are not.
                        HRegion obspot = blackunion.SelectShape("area", "and", defect.areasmall, 99999);
                        int obcountspot = obspot.CountObj();
                        if (obcountspot > defect.numsmall)
                        {
                            HTuple areaspot = obspot.RegionFeatures("area");
                            defectData.funtype = "小缺陷";
                            bReturn = false;
                            if (AppCfg.Cfg.showMode) defectData.TransRegion = regionTrans.Clone();
                            if (AppCfg.Cfg.showMode) defectData.DefectRegion = obspot.Clone();
                            defectData.area = areaspot.TupleMax();
                            defectData.Found = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // On an exception, the log holds the full exception text and defectData keeps
                // whatever fields were already set.
                AppLog.Error("FindAverageDefect Error:" + error.ToString());
            }
            // Set after the try/catch so both the normal path and the failure path record the
            // elapsed time.
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// 同芯圆缺陷
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindAnnualDefect(
            AnnualInfo defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            // As in FindAverageDefect, bReturn is never set true, so detection is carried only by
            // Found.
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                HImage resImage2 = image.ReduceDomain(regionTrans);
                double _background;
                // The region mean is the reference for the dark threshold below.
                _background = resImage2.Intensity(regionTrans, out double dev);
                HRegion black;
                // The upper limit is the mean minus threfun. For example, mean 100 and threfun 20
                // give 0..80. When the mean is not above threfun, the limit falls back to 1.
                double threblack = _background > defect.threfun ? (_background - defect.threfun) : 1;
                black = resImage2.Threshold(0, threblack);
                // Closing with radius 1.5 bridges one-pixel gaps. The following opening removes
                // specks and strokes too thin to hold a 1.5 radius disc.
                black = black.ClosingCircle(1.5).OpeningCircle(1.5);
                black = black.Connection();
                // Only dark components of at least defect.area pixels are candidates for the ring
                // test.
                HRegion region1 = black.SelectShape("area", "and", defect.area, 999999);
                int region1count = region1.CountObj();
                // circularDifobjIdx collects the 1-based indices of ring-shaped candidates.
                // circularityval and arearatetxt keep the values of the last candidate that
                // qualified.
                HTuple circularDifobjIdx = new HTuple();
                double circularityval = 0;
                double arearatetxt = 0;
                if (region1count > 0)
                {
                    //遍历条纹区域并计算属性统计
                    for (int obi = 1; obi <= region1count; obi++)
                    {
                        HRegion objRegion = region1.SelectObj(obi);
                        // FillUp closes the inner holes; the holes themselves are obtained below
                        // as the difference between the filled and original shapes.
                        HRegion objfillup = objRegion.FillUp();
                        HRegion objconvex = objfillup.ShapeTrans("convex");
                        HRegion objdif = objfillup.Difference(objRegion);//中间缺失的区域
                        // Circularity is taken on the filled shape, so a ring scores like a disc.
                        // It is rounded to two decimals before comparison, so 0.704 becomes 0.70
                        // and fails a limit of 0.70.
                        double circularity = Math.Round((double)objfillup.Circularity(), 2);
                        // The hole ratio is hole area over convex hull area. For example, hole 400
                        // px and hull 1050 px give 0.38; a solid blob gives 0.
                        double areaholerate = Math.Round((double)objdif.Area / (double)objconvex.Area, 2);

                        // Both limits must be strictly exceeded: the shape has to be round and
                        // also hollow enough to count as a ring.
                        if (circularity > defect.circularity && areaholerate > defect.areaholerate)
                        {
                            circularDifobjIdx = circularDifobjIdx.TupleConcat(obi);
                            circularityval = circularity;
                            arearatetxt = areaholerate;
                        }
                        // The per-candidate regions are disposed inside the loop so HALCON memory
                        // does not grow with the number of candidates.
                        objRegion.Dispose();
                        objRegion = null;
                        objfillup.Dispose();
                        objfillup = null;
                        objconvex.Dispose();
                        objconvex = null;
                        objdif.Dispose();
                        objdif = null;
                    }
                }
                if (circularDifobjIdx.TupleLength() > 0)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        // Passing the index tuple to SelectObj picks every qualifying component at
                        // once.
                        defectData.DefectRegion = region1.SelectObj(circularDifobjIdx);
                        FlawInfo info = new FlawInfo();
                        info.desc = "圈状";
                        info.num = circularDifobjIdx.TupleLength();
                        // hRegion gets the union of the qualifying rings, while DefectRegion keeps
                        // them as separate objects.
                        info.hRegion = region1.SelectObj(circularDifobjIdx).Union1();
                        info.circularity = circularityval;
                        info.imgChannel = defect.imgchannel;
                        info.area_rate = (int)arearatetxt;
                        defectData.flawInfos.Add(info);
                    }
                    defectData.funtype = "圈状";
                    bReturn = false;
                    // area here carries the hole ratio of the last qualifying ring, not a pixel
                    // area.
                    defectData.area = arearatetxt;
                    defectData.Found = true;
                }
                // The release steps run only when the try block completes; an exception skips
                // them.
                circularDifobjIdx.Dispose();
                circularDifobjIdx = null;
                resImage2.Dispose();
                resImage2 = null;
                black.Dispose();
                black = null;
                region1.Dispose();
                region1 = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindAnnualDefect Error:" + error.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// 电极部分多金
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindFingerDuoJin(
            FingerDuoJin defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // A disc of radius 10 grows the region, and the 10 px wide ring outside it becomes
                // the band to be painted.
                HRegion dilatedRegion = regionTrans.DilationCircle(10);
                HRegion bandRegion = dilatedRegion.Difference(regionTrans);
                double gray;
                // The mean gray of regionTrans is later written into the band.
                gray = regionTrans.Intensity(image, out double devBackground);
                // The working image covers region plus band, so the band pixels exist in its
                // domain and can be overwritten.
                HImage foreimage = image.ReduceDomain(dilatedRegion);
                image.GetImageSize(out int width, out int height);
                bandRegion.GetRegionPoints(out HTuple row, out HTuple col);
                bool blurflag = false;
                HTuple gray_values = new HTuple();
                gray_values.Dispose();
                // The band's bounding coordinates are checked against the image size. Painting
                // happens only when every band point lies inside the image.
                int rowMax = row.TupleMax()[0].I;
                int colMax = col.TupleMax()[0].I;
                int rowMin = row.TupleMin()[0].I;
                int colMin = col.TupleMin()[0].I;
                if (rowMax >= height || colMax >= width || rowMin < 0 || colMin < 0) { }
                else
                {
                    blurflag = true;
                    // The band's original gray values are read from the full image before
                    // overwriting, so they can be written back after detection.
                    gray_values = image.GetGrayval(row, col);
                    int Length2 = row.TupleLength();
                    // Every band pixel is set to the region mean; for example, a mean of 140 makes
                    // the whole band 140. The local statistics of the threshold near the region
                    // edge are then not pulled by what lies outside.
                    HTuple tpcon = HTuple.TupleGenConst(Length2, gray);
                    foreimage.SetGrayval(row, col, tpcon);
                }

                HImage foreimage1 = foreimage.ReduceDomain(regionTrans);
                // With a 30x30 window, the dark mode selects a pixel when it is at least max(0.2 *
                // local deviation, threfun) below the local mean. For example, mean 150, deviation
                // 10 and threfun 25 select pixels at or below 125.
                HRegion black = foreimage1.VarThreshold(30, 30, 0.2, defect.threfun, "dark");
                // The opening radius is at least 2, so an openvalue of 0 or 1 still removes thin
                // fragments.
                double openRadius = Math.Max(2, defect.openvalue);
                black = black.OpeningCircle(openRadius);
                black = black.Connection();
                // Each remaining component of at least defect.area pixels counts as surplus metal
                // on the finger.
                black = black.SelectShape("area", "and", defect.area, 9999999);
                int black_cot = black.CountObj();
                if (black_cot > 0)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = black.Clone();
                        FlawInfo info = new FlawInfo();
                        info.desc = "Finger多金";
                        info.num = black_cot;
                        info.hRegion = black.Clone();
                        info.CalFeatures();
                        info.imgChannel = defect.imgchannel;
                        // area_rate is the percentage of the region covered by all detections
                        // together. For example, 300 px of detections in a 6000 px region give 5.
                        info.area_rate = (int)(((double)black.Union1().Area / (double)regionTrans.Area) * 100);
                        defectData.flawInfos.Add(info);
                    }
                    defectData.funtype = "Finger 多金";
                    bReturn = false;
                    // area is the largest single component's pixel area.
                    defectData.area = black.Area.TupleMax()[0].D;
                    defectData.Found = true;
                }
                // The saved band values are written back only if the band was painted.
                if (blurflag) foreimage.SetGrayval(row, col, gray_values);
                dilatedRegion.Dispose();
                dilatedRegion = null;
                bandRegion.Dispose();
                bandRegion = null;
                foreimage.Dispose();
                foreimage = null;
                foreimage1.Dispose();
                foreimage1 = null;
                black.Dispose();
                black = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindFingerDuoJin Error:" + error.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// 孤环缺陷
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindCBHuan(
            CBHuanInfo defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // The search area is the region grown by a disc of radius 10.5, so a ring lying
                // slightly outside regionTrans is still covered.
                HRegion searchRegion = regionTrans.DilationCircle(10.5);
                HImage Himage1 = image.ReduceDomain(searchRegion);
                // Pixels at or above thredown are joined by closing, filled, and then opened with
                // radius 10.5. This leaves a solid bright blob without parts narrower than about
                // 21 px.
                HRegion white3 = Himage1.Threshold(defect.thredown, 255);
                white3 = white3.ClosingCircle(8);
                white3 = white3.FillUp();
                white3 = white3.OpeningCircle(10.5);
                HImage Himage2 = Himage1.ReduceDomain(white3);
                // Very dark pixels (1..85) inside the bright blob are located. Their full-image
                // values are saved, and they are then painted 230.
                HRegion objline7 = Himage2.Threshold(1, 85);
                objline7.GetRegionPoints(out HTuple ROWline, out HTuple COLline);
                HTuple colorvalue = image.GetGrayval(ROWline, COLline);
                int pixelcotline = ROWline.TupleLength();
                HTuple setcolor = HTuple.TupleGenConst(pixelcotline, 230);
                // After painting, those very dark pixels no longer appear dark to the local
                // threshold, which then picks up only moderate darkening such as the ring.
                Himage2.SetGrayval(ROWline, COLline, setcolor);

                // A small 6x6 window with threfun as the absolute margin selects pixels darker
                // than their immediate surroundings.
                HRegion obregin = Himage2.VarThreshold(6, 6, 0.2, defect.threfun, "dark");
                // An optional dilation by smoothvalue joins ring fragments before connection, so
                // the ring survives the largest-piece selection as one object.
                if (defect.smoothvalue > 0) obregin = obregin.DilationCircle(defect.smoothvalue);

                obregin = obregin.Connection();
                // Only the largest connected piece is kept as the ring candidate.
                obregin = obregin.SelectShapeStd("max_area", 70);
                if (defect.smoothvalue > 0) obregin = obregin.ClosingCircle(defect.smoothvalue);
                // The candidate must have an outer radius of at least half the configured
                // diameter; for example, diameter 60 needs radius 30.
                obregin = obregin.SelectShape("outer_radius", "and", defect.diameter / 2, 99999);
                int ringCount = obregin.CountObj();
                // With no ring candidate, the method reports a missing ring and returns at once.
                // It restores the painted pixels and sets Found and ProcTime itself, because the
                // shared tail is skipped.
                if (ringCount == 0)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = white3.Clone();
                        FlawInfo info = new FlawInfo();
                        info.desc = "CB环缺失";
                        info.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(info);
                    }
                    defectData.funtype = "CB环缺失";
                    Himage2.SetGrayval(ROWline, COLline, colorvalue);
                    defectData.Found = true;
                    defectData.ProcTime = timeCount.GetTime();
                    return true;
                }

                // A circle is fitted to the border of the ring's convex hull, using all contour
                // points, to get a centre and radius for the annulus below.
                HRegion Region1 = obregin.ShapeTrans("convex");
                HXLDCont ContOuter = Region1.GenContourRegionXld("border");
                ContOuter.FitCircleContourXld("algebraic", -1, 0, 0, 3, 2, out double outcircle_row, out double outcircle_col, out double outcircle_radius, out double outcircle_startphi, out double outcircle_endphi, out string outcircle_pointOrder);//圆度
                HRegion outcircle_Region = new HRegion();
                outcircle_Region.GenEmptyRegion();
                outcircle_Region.GenCircle(outcircle_row, outcircle_col, outcircle_radius);
                HRegion outcircleinside_Region = new HRegion();
                // Subtracting a circle 5 px smaller leaves a 5 px annulus at the fitted rim; for
                // example, radius 40 keeps the band between 35 and 40.
                outcircleinside_Region.GenCircle(outcircle_row, outcircle_col, outcircle_radius - 5);
                HRegion subtractregion = outcircle_Region.Difference(outcircleinside_Region);
                // The ring is trimmed to that annulus, so only its outer rim is examined.
                obregin = obregin.Intersection(subtractregion);
                HRegion fillupRegion = obregin.FillUp();
                // Filling the rim and subtracting the rim leaves what it encloses. A closed rim
                // yields the inner disc; a broken rim yields little or nothing.
                HRegion differRegion = fillupRegion.Difference(obregin);

                differRegion = differRegion.Connection();
                if (defect.smoothvalue > 0) differRegion = differRegion.OpeningCircle(defect.smoothvalue);
                differRegion = differRegion.Connection();
                // Empty results of the opening are discarded so the count reflects real pieces.
                differRegion = differRegion.SelectShape("area", "and", 1, 99999);
                int differRegioncount = differRegion.CountObj();
                // When the rim encloses nothing, the area between the rim's convex hull and the
                // rim is used instead, so an open ring still gives a measurable piece.
                if (differRegioncount == 0)
                {
                    HRegion Region2 = obregin.ShapeTrans("convex");
                    differRegion = Region2.Difference(obregin);
                    differRegion = differRegion.Connection();
                    if (defect.smoothvalue > 0) differRegion = differRegion.OpeningCircle(defect.smoothvalue);
                    differRegion = differRegion.Connection();
                    differRegion = differRegion.SelectShape("area", "and", 1, 99999);
                }

                //选出最大的一份
                HRegion maxdifferRegion = differRegion.SelectShapeStd("max_area", 70);
                // The largest enclosed piece stands in for the ring interior; its roundness and
                // size are what get judged.
                int maxdifferRegioncount = maxdifferRegion.CountObj();
                if (maxdifferRegioncount > 0)
                {
                    // Both features are rounded to two decimals before comparison. The diameter is
                    // twice the outer radius.
                    double circularity = ((double)maxdifferRegion.RegionFeatures("circularity"));
                    circularity = Math.Round(circularity, 2);
                    double diam = ((double)maxdifferRegion.RegionFeatures("outer_radius")) * 2;
                    diam = Math.Round(diam, 2);
                    // Roundness is checked first; the diameter is only checked when the roundness
                    // passes. For example, circularity 0.85 against a limit of 0.90 reports
                    // roundness, and 0.95 with diameter 55 against 60 reports diameter.
                    if (circularity < defect.circularity)
                    {
                        if (AppCfg.Cfg.showMode)
                        {
                            defectData.TransRegion = regionTrans.Clone();
                            defectData.DefectRegion = maxdifferRegion.Clone();
                            FlawInfo info = new FlawInfo();
                            info.desc = "CB环圆度异常";
                            info.hRegion = maxdifferRegion.Clone();
                            info.imgChannel = defect.imgchannel;
                            info.circularity = circularity;
                            info.area = diam;
                            defectData.flawInfos.Add(info);
                        }
                        defectData.funtype = "CB环圆度异常";
                        bReturn = false;
                        defectData.area = circularity;
                        defectData.Found = true;
                    }
                    else if (diam < defect.diameter)
                    {
                        if (AppCfg.Cfg.showMode)
                        {
                            defectData.TransRegion = regionTrans.Clone();
                            defectData.DefectRegion = maxdifferRegion.Clone();
                            FlawInfo info = new FlawInfo();
                            info.hRegion = maxdifferRegion.Clone();
                            info.imgChannel = defect.imgchannel;
                            info.circularity = circularity;
                            info.area = diam;
                            defectData.flawInfos.Add(info);
                        }
                        defectData.funtype = "CB环直径异常";
                        bReturn = false;
                        defectData.area = diam;
                        defectData.Found = true;
                    }
                }
                else
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = maxdifferRegion.Clone();
                        FlawInfo info = new FlawInfo();
                        info.desc = "CB环未找到";
                        info.hRegion = maxdifferRegion.Clone();
                        info.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(info);
                    }
                    defectData.funtype = "CB环未找到";
                    bReturn = false;
                    defectData.Found = true;
                }

                // The pixels painted 230 are given back their saved full-image values before the
                // image is released.
                Himage2.SetGrayval(ROWline, COLline, colorvalue);//还原像素

                //回收资源
                searchRegion.Dispose();
                searchRegion = null;
                Himage1.Dispose();
                Himage1 = null;
                white3.Dispose();
                white3 = null;
                Himage2.Dispose();
                Himage2 = null;
                obregin.Dispose();
                obregin = null;
                fillupRegion.Dispose();
                fillupRegion = null;
                differRegion.Dispose();
                differRegion = null;
                maxdifferRegion.Dispose();
                maxdifferRegion = null;
                // bReturn becomes true whenever the pipeline reaches its end, whether or not a
                // defect was found. It stays false only when an exception occurs.
                bReturn = true;
            }
            catch (Exception error)
            {
                AppLog.Error("FindCBHuan Error:" + error.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// CB环主条缺陷
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        /// <param name="regionBase">CB绳域</param>
        public bool FindCBZhuTiao(
            CBZhuTiaoInfo defect,
            bool save,
            HRegion regionTrans,
            HRegion regionBase,
            HImage image,
            out DefectData defectData)
        {
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // regionTrans is split into pieces, and pieces under 150 px are skipped. Each
                // remaining piece is processed on its own with its own mean and band.
                HRegion domainok = regionTrans.Connection();
                domainok = domainok.SelectShape("area", "and", 150, 9999999);
                int domainokrealcot = domainok.CountObj();
                HRegion defectRegion = new HRegion();
                // defectRegion starts empty and collects the detections from all pieces.
                defectRegion.Dispose(); defectRegion.GenEmptyRegion();
                image.GetImageSize(out int width, out int height);
                for (int i = 1; i <= domainokrealcot; i++)
                {
                    HRegion regionobj = domainok.SelectObj(i);
                    double gray;
                    // This piece's mean gray is the fill value for its surrounding band.
                    gray = regionobj.Intensity(image, out double devBackground);
                    HRegion expanDomain = regionobj.DilationCircle(10);
                    HRegion difRegion = expanDomain.Difference(regionobj);
                    HImage foreimage = image.ReduceDomain(expanDomain);
                    //灰度替换
                    difRegion.GetRegionPoints(out HTuple row, out HTuple col);
                    bool e_blurflag = false;

                    int rowMax = row.TupleMax()[0].I;
                    int colMax = col.TupleMax()[0].I;
                    int rowMin = row.TupleMin()[0].I;
                    int colMin = col.TupleMin()[0].I;
                    int Length2 = row.TupleLength();
                    HTuple tpcon4 = new HTuple();
                    // The 10 px band is painted with the piece mean only when all of its points
                    // lie inside the image, and the original values are kept in tpcon4.
                    if (rowMax >= height || colMax >= width || rowMin < 0 || colMin < 0) { }
                    else
                    {
                        tpcon4 = image.GetGrayval(row, col);
                        HTuple tpcon2 = HTuple.TupleGenConst(Length2, gray);
                        foreimage.SetGrayval(row, col, tpcon2);
                        e_blurflag = true;
                    }

                    // Detection runs only on the piece's own pixels.
                    HImage foreimage1 = foreimage.ReduceDomain(regionobj);
                    HTuple gray_values1 = new HTuple(), gray_values2 = new HTuple();
                    HTuple ROW1 = new HTuple(), COL1 = new HTuple(), ROW2 = new HTuple(), COL2 = new HTuple();
                    bool e_blurflag1 = false;
                    HTuple tpcon = new HTuple(), tpcon3 = new HTuple();
                    bool e_blurflag2 = false;
                    // A positive threpaint turns on clamping: pixels at or below thredown and at
                    // or above threup are set to threpaint. For example, with 120/40/220 a pixel
                    // of 30 and one of 230 both become 120.
                    if (defect.threpaint > 0)
                    {
                        if (defect.thredown > 0)
                        {
                            HRegion tmpspotobj1 = foreimage1.Threshold(0, defect.thredown);
                            tmpspotobj1.GetRegionPoints(out ROW1, out COL1);
                            gray_values1 = image.GetGrayval(ROW1, COL1);
                            Length2 = ROW1.TupleLength();
                            tpcon = HTuple.TupleGenConst(Length2, defect.threpaint);
                            e_blurflag1 = true;
                        }
                        if (defect.threup > 0)
                        {
                            double threup = defect.threup;
                            // Both threshold passes are taken before either paint at the end of
                            // this block, so the bright pass sees the unpainted values.
                            HRegion tmpspotobj2 = foreimage1.Threshold(threup, 255);
                            tmpspotobj2.GetRegionPoints(out ROW2, out COL2);
                            gray_values2 = image.GetGrayval(ROW2, COL2);
                            Length2 = ROW2.TupleLength();
                            tpcon3 = HTuple.TupleGenConst(Length2, defect.threpaint);
                            e_blurflag2 = true;
                        }
                        if (e_blurflag1) foreimage1.SetGrayval(ROW1, COL1, tpcon);
                        if (e_blurflag2) foreimage1.SetGrayval(ROW2, COL2, tpcon3);
                    }
                    HRegion black = null;
                    // contrast chooses between dark and light for the variable threshold; it has
                    // no effect in the fixed-threshold branch.
                    string variationModel = defect.contrast == DefectContrast.暗瑕疵 ? "dark" : "light";
                    if (defect.funtype > 0)
                    {
                        double devBackground1;
                        // With a positive funtype, the limit is the mean over regionBase minus
                        // threfun. A result at or below 0 becomes 5; for example, mean 90 and
                        // threfun 100 give 5.
                        double gray1 = image.Intensity(regionBase, out devBackground1);
                        double thresholdvalue = gray1 - defect.threfun;
                        if (thresholdvalue <= 0)
                        {
                            thresholdvalue = 5;//赋默认值
                        }
                        black = foreimage1.Threshold(0, thresholdvalue);
                    }
                    else
                    {
                        // Otherwise a 15x15 local threshold is used, with threfun as the absolute
                        // margin.
                        black = foreimage1.VarThreshold(15, 15, 0.2, defect.threfun, variationModel);
                    }
                    // Closing joins nearby fragments and fill closes holes. length1min is then
                    // used as an opening radius, and minlength2 as the minimum area.
                    black = black.ClosingCircle(4.5);
                    black = black.Connection();
                    black = black.FillUp();
                    black = black.OpeningCircle(defect.length1min);
                    black = black.Connection();
                    black = black.SelectShape("area", "and", defect.minlength2, 9999999);
                    int blackdefectcot = black.CountObj();

                    // The survivors of this piece are added only when more than one remains; a
                    // single component is not collected.
                    if (blackdefectcot > 1)
                    {
                        defectRegion = defectRegion.ConcatObj(black);
                    }
                    // The clamped pixels are written back whenever they were clamped, and the band
                    // when it was painted. Their values came from the full image.
                    if (e_blurflag || e_blurflag1 || e_blurflag2)
                    {
                        if (e_blurflag1) foreimage1.SetGrayval(ROW1, COL1, gray_values1);//灰度替换回来
                        if (e_blurflag2) foreimage1.SetGrayval(ROW2, COL2, gray_values2);
                        if (e_blurflag) foreimage.SetGrayval(row, col, tpcon4);//灰度替换回来
                    }
                    expanDomain.Dispose();
                    expanDomain = null;
                    difRegion.Dispose();
                    difRegion = null;
                    foreimage.Dispose();
                    foreimage = null;
                    foreimage1.Dispose();
                    foreimage1 = null;
                    regionobj.Dispose();
                    regionobj = null;
                }
                // The collected detections are split and empty objects dropped, so an empty result
                // over all pieces gives a count of 0 and no report.
                defectRegion = defectRegion.Connection();
                defectRegion = defectRegion.SelectShape("area", "and", 1, 9999999);
                if (defectRegion.CountObj() > 0)
                {
                    // After Union1 there is one object, so the loop below adds a single FlawInfo
                    // covering every detection.
                    defectRegion = defectRegion.Union1();
                    if (AppCfg.Cfg.showMode) //use for debug
                    {
                        int count = defectRegion.CountObj();
                        for (int i = 1; i <= count; i++)
                        {
                            FlawInfo info = new FlawInfo();
                            info.desc = "CB主条异常";
                            info.hRegion = defectRegion.SelectObj(i);
                            info.imgChannel = defect.imgchannel;
                            info.CalFeatures();
                            defectData.flawInfos.Add(info);
                        }
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = defectRegion.Clone();
                    }
                    defectData.funtype = "CB主条异常";
                    bReturn = false;
                    // With a single united region, area is the total pixel area of all detections.
                    defectData.area = defectRegion.Area.TupleMax();
                    defectData.Found = true;
                }
                domainok.Dispose();
                domainok = null;
                defectRegion.Dispose();
                defectRegion = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindCBZhuTiao Error:" + error.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// Mesa矩形异常
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindMesaLost(
            MesaLostInfo defect,
            HRegion regionTrans,
            HRegion baseRegion,
            HImage image,
            out DefectData defectData)
        {
            bool bReturn = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // A 16x16 rectangular dilation gives the search image some margin around the
                // region.
                HRegion region1 = regionTrans.DilationRectangle1(16, 16);
                HImage resImage = image.ReduceDomain(region1);
                HRegion lightRegion = resImage.VarThreshold(15, 15, 0.2, 2, "light");
                lightRegion = lightRegion.ClosingCircle(10.5);
                lightRegion = lightRegion.FillUp();

                //用变异直接会漏孔
                HRegion black1 = null;
                // With a positive funtype, the dark limit is the mean over baseRegion minus
                // threfun, with 5 used when that is not positive. Otherwise a 15x15 local dark
                // threshold with margin 2 is used.
                if (defect.funtype > 0)
                {
                    double devBackground1;
                    double gray1 = image.Intensity(baseRegion, out devBackground1);
                    double thresholdvalue = gray1 - defect.threfun;
                    if (thresholdvalue <= 0)
                    {
                        thresholdvalue = 5;//赋默认值
                    }
                    black1 = resImage.Threshold(0, thresholdvalue);
                }
                else
                {
                    black1 = resImage.VarThreshold(15, 15, 0.2, 2, "dark");
                }
                // Dark pixels are limited to regionTrans, and only the largest piece is kept. An
                // optional dilation by smoothvalue closes gaps before holes are filled.
                HRegion Intersectionblack = black1.Intersection(regionTrans);
                Intersectionblack = Intersectionblack.Connection();
                Intersectionblack = Intersectionblack.SelectShapeStd("max_area", 70);
                Intersectionblack = Intersectionblack.Union1();
                if (defect.smoothvalue > 0) Intersectionblack = Intersectionblack.DilationCircle(defect.smoothvalue);
                HRegion connectdefect = Intersectionblack.FillUp();
                connectdefect = connectdefect.Connection();
                // After filling, the largest piece is picked again, so at most one region reaches
                // the rectangularity measure.
                connectdefect = connectdefect.SelectShapeStd("max_area", 70);
                double rectangularity = connectdefect.CountObj() > 0 ? (double)connectdefect.Rectangularity() : 0;
                // The part fails when the filled piece's rectangularity is below the limit; with
                // no dark piece at all the Mesa is missing and counts as 0. area carries
                // rectangularity, in the range 0..1.
                if (rectangularity < defect.rectangularity)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        // The display shows the dark piece before filling, not the filled piece
                        // that was measured.
                        defectData.DefectRegion = Intersectionblack.Clone();
                        FlawInfo info = new FlawInfo();
                        info.desc = "Mesa矩形度错误";
                        info.hRegion = Intersectionblack.Clone();
                        info.imgChannel = defect.imgchannel;
                        info.CalFeatures();
                        defectData.flawInfos.Add(info);
                    }
                    defectData.funtype = "Mesa缺失";
                    bReturn = false;
                    defectData.area = rectangularity;
                    defectData.Found = true;
                }
                region1.Dispose();
                region1 = null;
                resImage.Dispose();
                resImage = null;
                lightRegion.Dispose();
                lightRegion = null;
                black1.Dispose();
                black1 = null;
                Intersectionblack.Dispose();
                Intersectionblack = null;
                connectdefect.Dispose();
                connectdefect = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindMesaLost Error:" + error.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// PV残留
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindPVCanLiuDefect(
            PVCanLiuInfo defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            // bReturn starts true and is cleared only in the catch block, so true means the
            // pipeline ran, not that no residue was found.
            bool bReturn = true;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // The region is grown by a disc of radius 8 so the outline piece can extend
                // slightly beyond it.
                HRegion region1 = regionTrans.DilationCircle(8);
                HImage resImage = image.ReduceDomain(region1);
                HRegion black, black1;
                // Pixels in the thresholdDown..thresholdUp range are optionally closed, then
                // connected and filled, and the largest piece is kept. Its convex hull becomes the
                // area to inspect.
                black = resImage.Threshold(defect.thresholdDown, defect.thresholdUp);
                if (defect.openValue > 0)
                {
                    black = black.ClosingCircle(defect.openValue);
                }
                black = black.Connection();
                black = black.FillUp();
                black = black.SelectShapeStd("max_area", 70);
                HRegion temp = black.ShapeTrans("convex");
                HImage resImage1 = image.ReduceDomain(temp);
                // A second gray range (zhenthreDown..zhenthreUp) inside the hull marks another
                // class of pixels to exclude.
                black1 = resImage1.Threshold(defect.zhenthreDown, defect.zhenthreUp);
                if (defect.zhenDila > 0)
                {
                    // When zhenDila is positive, that class is first trimmed to the hull shrunk by
                    // 1 px and then grown by zhenDila, widening what is excluded.
                    black1 = black1.Intersection(temp.ErosionCircle(1));
                    black1 = black1.DilationCircle(defect.zhenDila);
                }

                // What is left is the part of the hull covered neither by the main piece nor by
                // the second class; these gaps are the residue candidates.
                HRegion tempdifRegion = temp.Difference(black);
                tempdifRegion = tempdifRegion.Difference(black1);
                // An optional opening, then closing, then intersection with the hull shrunk by
                // eroValue remove thin slivers and pieces at the hull edge.
                if (defect.openValue1 > 0)
                {
                    tempdifRegion = tempdifRegion.OpeningCircle(defect.openValue1);
                }
                if (defect.closeValue1 > 0)
                {
                    tempdifRegion = tempdifRegion.ClosingCircle(defect.closeValue1);
                }
                if (defect.eroValue > 0)
                {
                    tempdifRegion = tempdifRegion.Intersection(temp.ErosionCircle(defect.eroValue));
                }
                tempdifRegion = tempdifRegion.Connection();
                HRegion black2 = tempdifRegion.SelectShape("area", "and", defect.area, 999999);
                // With holenum 0, only pieces without holes are kept. Otherwise the hole count
                // must lie between holenum and 90.
                if (defect.holenum == 0)
                {
                    black2 = black2.SelectShape("holes_num", "and", 0, 0);//去除有内孔的区域，保证没有小孔
                }
                else
                {
                    black2 = black2.SelectShape("holes_num", "and", defect.holenum, 90);
                }

                int blackcot = black2.CountObj();
                if (blackcot > 0)
                {
                    HTuple area = black2.RegionFeatures("area");
                    defectData.funtype = "pv残留";
                    bReturn = true;
                    if (AppCfg.Cfg.showMode) //use for debug
                    {
                        // area and DefectRegion are only filled in showMode; otherwise area keeps
                        // its DefectData default even when Found is set.
                        defectData.area = area.TupleMax();
                        defectData.DefectRegion = black2.Union1();
                        int count = black2.CountObj();
                        for (int i = 1; i <= count; i++)
                        {
                            FlawInfo info = new FlawInfo();
                            info.desc = "PV残留";
                            info.hRegion = black2.SelectObj(i);
                            info.CalFeatures();
                            info.imgChannel = defect.imgchannel;
                            // Each piece's area_rate is its area as a whole percentage of
                            // regionTrans.
                            info.area_rate = (int)(((double)info.hRegion.Area / (double)regionTrans.Area) * 100);
                            defectData.flawInfos.Add(info);
                        }
                    }
                    defectData.Found = true;
                    area.Dispose();
                    area = null;
                }
                black2.Dispose();
                black2 = null;
                region1.Dispose();
                region1 = null;
                resImage.Dispose();
                resImage = null;
                black.Dispose();
                black = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindPVCanLiuDefect Error:" + error.ToString());
                bReturn = false;
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }

        /// <summary>
        /// 跨区缺陷
        /// </summary>
        /// <param name="regionTrans">正变换Ring绳域</param>
        public bool FindStraddleDefect(
            StraddleDefectInfo defect,
            HRegion regionTrans,
            HImage image,
            out DefectData defectData)
        {
            bool bReturn = true;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // A dilavalue of 0 is replaced by 10 on the defect object itself before use.
                if (defect.dilavalue == 0) defect.dilavalue = 10;
                HRegion domain = regionTrans.DilationCircle(defect.dilavalue);
                // The band is the ring between regionTrans and its dilation, so only gray blobs
                // outside the region are considered.
                HRegion domainDif = domain.Difference(regionTrans);//获取两个绳域外扩的差异区域
                HImage resimage11 = image.ReduceDomain(domainDif);//扩充域灰度
                // Band pixels within thredown..threup are split into components, and components
                // smaller than defect.area are dropped.
                HRegion grayregiongood = resimage11.Threshold(defect.thredown, defect.threup);//某些平台要设定最小100，大于目标灰度
                grayregiongood = grayregiongood.Connection();
                grayregiongood = grayregiongood.SelectShape("area", "and", defect.area, 99999);//选出所有区域
                int grayregiongoodcot = grayregiongood.CountObj();
                if (grayregiongoodcot > 0)
                {
                    // Every unordered pair (i, j) with i < j is tested once. n components give
                    // n(n-1)/2 pairs, and a single component gives none.
                    for (int i = 1; i <= grayregiongoodcot - 1; i++)
                    {
                        var objtmp1 = grayregiongood.SelectObj(i);
                        double area1 = objtmp1.Area;
                        double Row1 = objtmp1.Row;
                        double Col1 = objtmp1.Column;
                        for (int j = i + 1; j <= grayregiongoodcot; j++)
                        {
                            var objtmp2 = grayregiongood.SelectObj(j);
                            double area2 = objtmp2.Area;
                            double Row2 = objtmp2.Row;
                            double Col2 = objtmp2.Column;

                            // The distance is Euclidean between the two centroids. For example,
                            // (100,100) and (130,140) are 50 apart, which is flagged when dismin
                            // is 40 and dismax is 60.
                            double Dis = HMisc.DistancePp(Row1, Col1, Row2, Col2);
                            // Both range limits are inclusive. Each qualifying pair sets Found
                            // and, in showMode, adds its own FlawInfo, while funtype and area are
                            // not set here.
                            if (Dis >= defect.dismin && Dis <= defect.dismax)
                            {
                                if (AppCfg.Cfg.showMode)
                                {
                                    FlawInfo info = new FlawInfo();
                                    info.desc = "跨区域距离";
                                    info.hRegion = objtmp1.Union2(objtmp2);
                                    info.CalFeatures();
                                    info.imgChannel = defect.imgchannel;
                                    info.area_rate = (int)(((double)info.hRegion.Area / (double)regionTrans.Area) * 100);
                                    defectData.flawInfos.Add(info);
                                }
                                defectData.Found = true;
                            }
                            // Each pair's second object is disposed inside the inner loop, so only
                            // one pair's objects are held at a time.
                            objtmp2.Dispose();
                            objtmp2 = null;
                        }
                        objtmp1.Dispose();
                        objtmp1 = null;
                    }
                }
                grayregiongood.Dispose();
                grayregiongood = null;
                domain.Dispose();
                domain = null;
                resimage11.Dispose();
                resimage11 = null;
                domainDif.Dispose();
                domainDif = null;
            }
            catch (Exception error)
            {
                AppLog.Error("FindStraddleDefect Error:" + error.ToString());
                bReturn = false;
            }
            defectData.ProcTime = timeCount.GetTime();
            return bReturn;
        }
    }
}
