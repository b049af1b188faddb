/*
 * Inspects connected parts of an image region with HALCON and reports defects through a
 * DefectData. Each method times itself with TimeCount and stores the elapsed time in ProcTime,
 * even when an exception is caught and logged. FindSplitDefect thresholds each connected part
 * against local statistics after filling a ring around it with the part's own mean. It then
 * classifies the part by how many pieces remain and how long a single piece is. FindGrayDefect
 * measures the rounded mean gray value of pixels in a gray band, and FindBinaryDefect thresholds
 * automatically and flags the region when the chosen threshold lies far enough on the configured
 * side of the region mean.
 */
using System;
using HalconDotNet;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// 瑕疵检测工具类
    /// </summary>
    public partial class DefectTool
    {
        /// <summary>
        /// 绒毛检出
        /// </summary>
        /// <param name="defect">检测参数</param>
        /// <param name="regionTrans">检测区域</param>
        /// <param name="image">原图</param>
        /// <param name="defectData">输出数据</param>
        /// <returns></returns>
        public bool FindSplitDefect(SplitInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // IsNGResult becomes true when a part has no remaining piece or when too many parts
            // are counted; an exception leaves it at whatever value it had when thrown.
            bool IsNGResult = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // Each connected component of regionTrans is examined on its own.
                HRegion regionSplit = regionTrans.Connection();
                int strandCount = regionSplit.CountObj();
                int statisticsNum = 0;
                //统计所有绒毛区域
                HRegion regionAll = new HRegion();
                regionAll.GenEmptyRegion();
                //防止图像越界
                image.GetImageSize(out int width, out int height);

                // HALCON object indices start at 1, so the loop runs from 1 to strandCount inclusive.
                for (int index = 1; index <= strandCount; index++)
                {
                    //单个绒毛区域
                    HRegion regionSinSplit = regionSplit.SelectObj(index);
                    // length1 is the half-length of this component's oriented bounding rectangle
                    // and is the denominator of the percentage in the single-piece branch.
                    regionSinSplit.SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2);

                    // meanOrg is the component's mean gray value; it is written into the
                    // surrounding ring below.
                    double meanOrg = regionSinSplit.Intensity(image, out double deviation);
                    //膨胀10像素 并 补自己 得到绒毛周围背景
                    HRegion regionDilaSplit = regionSinSplit.DilationCircle(10);
                    // regionSub is the ring, up to 10 pixels wide, around the component; its
                    // points are the ones overwritten and later restored.
                    HRegion regionSub = regionDilaSplit.Difference(regionSinSplit);
                    HImage imageBack = image.ReduceDomain(regionDilaSplit);
                    regionSub.GetRegionPoints(out HTuple hv_outRowsOrg, out HTuple hv_outColsOrg);
                    // xMax and xMin are row extremes, compared with height; yMax and yMin are
                    // column extremes, compared with width.
                    int xMax = hv_outRowsOrg.TupleMax()[0];
                    int yMax = hv_outColsOrg.TupleMax()[0];

                    HTuple tupOriginE = new HTuple();
                    bool ringInside = false;
                    int xMin = hv_outRowsOrg.TupleMin()[0];
                    int yMin = hv_outColsOrg.TupleMin()[0];
                    // GetGrayval and SetGrayval are used only when every ring point lies inside
                    // the image. Otherwise ringInside stays false, and the ring is neither overwritten
                    // nor restored.
                    if ((xMax < height) && (yMax < width) && (xMin >= 0) && (yMin >= 0))
                    {
                        ringInside = true;
                        // The original ring gray values are saved from image so they can be
                        // written back after thresholding.
                        tupOriginE = image.GetGrayval(hv_outRowsOrg, hv_outColsOrg);
                        int length = hv_outRowsOrg.TupleLength();
                        HTuple tupGray = HTuple.TupleGenConst(length, meanOrg);
                        // Every ring pixel in imageBack is set to meanOrg, so the neighbourhood
                        // around the component carries the component's own mean instead of the
                        // background.
                        imageBack.SetGrayval(hv_outRowsOrg, hv_outColsOrg, tupGray);
                    }
                    //在与原图切割已经找到过绒毛的部分 得到最终外围背景
                    HImage imageBackRemove = imageBack.ReduceDomain(regionSinSplit);
                    //阈值化绒毛
                    string versus = "light";
                    if (defect.contrast == DefectContrast.暗瑕疵)
                        versus = "dark";

                    // Each pixel of the component is compared with the mean and deviation of a 25
                    // by 25 window, with a deviation scale of 0.2 and defect.threshold as the
                    // minimum absolute difference; versus picks brighter or darker pixels.
                    HRegion regionDefects = imageBackRemove.VarThreshold(25, 25, 0.2, defect.threshold, versus);
                    // Dilating before Connection can merge nearby pieces into one, so a larger
                    // dilaWidth can lower the piece count.
                    if (defect.dilaWidth > 0)
                        regionDefects = regionDefects.DilationCircle(defect.dilaWidth);
                    regionDefects = regionDefects.Connection();
                    //绒毛参数过滤
                    regionDefects = regionDefects.SelectShape("area", "and", defect.area, 99999);
                    regionDefects = regionDefects.SelectShape("width", "and", defect.width, 99999);
                    regionDefects = regionDefects.SelectShape("height", "and", defect.height, 99999);
                    int regNum = regionDefects.CountObj();
                    //是否NG
                    if (regNum > 1)
                    {
                        // More than one piece means the component is split; it is counted here,
                        // but the result turns NG only through the total check after the loop.
                        statisticsNum++;
                        regionAll = regionAll.ConcatObj(regionDefects);
                        defectData.funtype = "断开数";
                        // DefectRegion is rebuilt from all pieces counted so far, so it grows with
                        // each counted component.
                        defectData.DefectRegion = regionAll.Union1();

                        FlawInfo flaw = new FlawInfo();
                        flaw.desc = "断开数";
                        flaw.hRegion = regionDefects.Clone();
                        flaw.CalFeatures();
                        flaw.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flaw);
                    }
                    else if (regNum == 1)
                    {
                        regionDefects.SmallestRectangle2(out double rowBack, out double columnBack, out double phiBack, out double length1Back, out double length2Back);
                        // Ratio of the piece's half-length to the component's half-length, in
                        // percent: length1Back 40 in a component with length1 50 gives 80, which
                        // is counted when defect.percent is 90.
                        double hv_diameter = length1Back * 2 / (length1 * 2) * 100;
                        //直径过滤 计算当前缺陷区域占总绒毛区域的百分比
                        if (hv_diameter < defect.percent)
                        {
                            statisticsNum++;
                            regionAll = regionAll.ConcatObj(regionDefects);

                            defectData.area = hv_diameter;
                            defectData.funtype = "百分比";
                            defectData.DefectRegion = regionAll.Union1();

                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "百分比";
                            flaw.hRegion = regionDefects.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            // The cast truncates, so 79.9 becomes 79.
                            flaw.area_rate = (int)hv_diameter;
                            defectData.flawInfos.Add(flaw);
                        }
                    }
                    else
                    {
                        // No piece survived the filters, so the result is NG at once and the
                        // remaining components are skipped.
                        IsNGResult = true;
                        if (AppCfg.Cfg.showMode) 
                            defectData.TransRegion = regionTrans.Clone();
                        
                        defectData.Found = true;
                        defectData.funtype = "灰度差";
                        // Ring values are written back and per-component objects released here
                        // because break skips the cleanup at the end of the loop body.
                        if (ringInside)
                            imageBack.SetGrayval(hv_outRowsOrg, hv_outColsOrg, tupOriginE);
                        regionSinSplit.Dispose(); regionDilaSplit.Dispose(); regionSub.Dispose();
                        imageBack.Dispose(); imageBackRemove.Dispose(); regionDefects.Dispose();
                        break;
                    }

                    // Writes the saved ring values back into imageBack before it is released.
                    if (ringInside)
                        imageBack.SetGrayval(hv_outRowsOrg, hv_outColsOrg, tupOriginE);
                    regionSinSplit.Dispose();
                    regionSinSplit = null;
                    regionDilaSplit.Dispose();
                    regionDilaSplit = null;
                    regionSub.Dispose();
                    regionSub = null;
                    imageBack.Dispose();
                    imageBack = null;
                    imageBackRemove.Dispose();
                    imageBackRemove = null;
                    regionDefects.Dispose();
                    regionDefects = null;
                }
                //绒毛总数过滤
                if (statisticsNum > defect.splitCount)
                {
                    // A component counts when it splits into several pieces or its single piece is
                    // shorter than defect.percent; with splitCount 2, three counted components
                    // make the result NG. This check also runs after the break.
                    IsNGResult = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        // In show mode DefectRegion is replaced by the concatenated pieces rather
                        // than their union.
                        defectData.DefectRegion = regionAll.Clone();
                    }
                    defectData.Found = true;
                }
                regionSplit.Dispose();
                regionSplit = null;
                regionAll.Dispose();
                regionAll = null;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the caller still receives defectData
                // with ProcTime set.
                AppLog.Error("FindSplitDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();

            return IsNGResult;
        }
        /// <summary>
        /// 找灰度值
        /// </summary>
        /// <param name="regionTrans"></param>
        /// <param name="image"></param>
        /// <param name="defectData"></param>
        public bool FindGrayDefect(SizeInfo defect, HRegion regionTrans, HImage image, out DefectData defectData, out int grayValue)
        {
            // IsNGResult is never changed here, so the method returns false; the measurement comes
            // back through grayValue.
            bool IsNGResult = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            grayValue = 0;

            try
            {
                HImage imageRed = image.ReduceDomain(regionTrans);
                // Selects pixels inside regionTrans whose gray values lie between sizeMin and
                // sizeMax inclusive.
                HRegion outRegionTarget = imageRed.Threshold(defect.sizeMin, defect.sizeMax);

                // The mean is taken from image over that region; Math.Round with zero digits
                // rounds halves to even, so 127.5 gives 128 and 126.5 gives 126. grayValue stays 0
                // if an exception occurs first.
                grayValue = (int)Math.Round(image.Intensity(outRegionTarget, out double deviation), 0);

                outRegionTarget.Dispose();
                outRegionTarget = null;
                imageRed.Dispose();
                imageRed = null;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindGrayDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();

            return IsNGResult;
        }

        /// <summary>
        /// 找FindBinaryThv缺陷
        /// </summary>
        /// <param name="regionTrans"></param>
        /// <param name="image"></param>
        /// <param name="defectData"></param>
        public bool FindBinaryDefect(BinaryInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // IsNGResult starts true and only the catch block sets it false, so every completed
            // run returns true; defectData.Found tells whether a defect was flagged.
            bool IsNGResult = true;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                HImage imageRed = image.ReduceDomain(regionTrans);
                double intensity = 0;
                double deviation = 0;
                // The region mean is the reference against which the automatically chosen
                // threshold is judged.
                intensity = imageRed.Intensity(regionTrans, out deviation);
                HTuple usedThreshold;
                var con = (defect.contrast == DefectContrast.暗瑕疵) ? "dark" : "light";
                // smooth_histo picks the threshold from the smoothed gray histogram; usedThreshold
                // returns the chosen value, and con selects pixels darker or lighter than it.
                HRegion outRegionTarget = imageRed.BinaryThreshold("smooth_histo", con, out usedThreshold);
                outRegionTarget = outRegionTarget.Connection();
                if (defect.openValue > 0)
                    outRegionTarget = outRegionTarget.OpeningCircle(defect.openValue);
                outRegionTarget = outRegionTarget.Connection();
                // Components need at least defect.area pixels and at most half the area of
                // regionTrans, so a selection covering most of the region is dropped.
                outRegionTarget = outRegionTarget.SelectShape("area", "and", defect.area, (double)regionTrans.Area / 2);

                int regionCount = outRegionTarget.CountObj();
                if (regionCount > 0)
                {
                    bool judge = false;

                    // Example: mean 120 and threshold 90 give 30; with dark contrast 90 lies below
                    // the mean, so usethreshold 20 makes judge true.
                    double grayvalue = Math.Abs(usedThreshold[0].D - intensity);
                    if (defect.contrast == DefectContrast.暗瑕疵)
                    {
                        if (usedThreshold[0].D < intensity && grayvalue > defect.usethreshold)
                        {
                            judge = true;
                        }
                    }
                    else if (defect.contrast == DefectContrast.亮瑕疵)
                    {
                        // For light contrast the threshold must lie above the mean; any other
                        // contrast value leaves judge false.
                        if (usedThreshold[0].D > intensity && grayvalue > defect.usethreshold)
                        {
                            judge = true;
                        }
                    }

                    if (judge)
                    {
                        HTuple area = outRegionTarget.RegionFeatures("area");

                        defectData.funtype = "Bin值";
                        IsNGResult = true;
                        // Area and flaw details are filled only in show mode, while Found is set
                        // in either mode.
                        if (AppCfg.Cfg.showMode)
                        {
                            defectData.area = area.TupleMax();
                            defectData.DefectRegion = outRegionTarget.Union1();

                            for (int index = 1; index <= outRegionTarget.CountObj(); index++)
                            {
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "Bin值";
                                flaw.hRegion = outRegionTarget.SelectObj(index);
                                flaw.grayvalue = grayvalue;
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                // Percentage of regionTrans covered by this piece, truncated: 500
                                // pixels in a 10000 pixel region gives 5.
                                flaw.area_rate = (int)((double)(flaw.hRegion.Area) / (double)(regionTrans.Area) * 100);
                                defectData.flawInfos.Add(flaw);
                            }
                        }
                        defectData.Found = true;
                        area.Dispose();
                        area = null;
                    }
                }
                outRegionTarget.Dispose();
                outRegionTarget = null;
                usedThreshold.Dispose();
                usedThreshold = null;
                imageRed.Dispose();
                imageRed = null;

            }
            catch (Exception ex)
            {
                AppLog.Error("FindBinaryDefect Error:" + ex.ToString());
                // A failure returns false and leaves Found unset.
                IsNGResult = false;
            }
            defectData.ProcTime = timeCount.GetTime();
            return IsNGResult;
        }
    }
}
