/*
 * Detects defects in inspection images with HALCON region operations and writes each outcome to a
 * fresh DefectData. FindBlobDefectByThre and FindBlobDefectWithEle share one preprocessing chain:
 * reduce the image to the ROI, threshold, optionally apply closing and opening, optionally
 * intersect with an eroded ROI, then split into connected pieces. They differ in how the result is
 * judged: FindBlobDefectByThre checks blob area range and count, while FindBlobDefectWithEle
 * checks a scaled electrode area ratio. IsSpaceDefect compares the mean gray values of two
 * regions. In showMode, clones of intermediate and final regions are kept in DefectData for
 * display, and exceptions are logged rather than rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HalconDotNet;
using Brivono.Algorithm;

namespace Brivono.Algorithm.CSP;

public partial class DefectTool
{
    public DefectTool()
    {

    }
    /// <summary>
    /// Returns true, meaning a defect, unless the mean gray of roi relative to roiTrans in imgSpace
    /// fails the rule chosen by spaceLogic. An exception or a logic type not listed in the switch
    /// leaves the result true.
    /// </summary>
    private bool IsSpaceDefect(HRegion roi, HRegion roiTrans, SpaceLogic spaceLogic, HImage imgSpace)
    {
        bool retValue = true;
        try
        {
            double mean, deviation;
            mean = roi.Intensity(imgSpace, out deviation);
            double mean2, deviation1;
            mean2 = roiTrans.Intensity(imgSpace, out deviation1);
            // For 暗, roi must be darker by at least logicvalue. With mean2 120 and logicvalue 20,
            // a mean of 110 is above 100, so the result is false. 亮 needs a mean of at least mean2
            // + logicvalue, and 相等 needs a mean within mean2 ± logicvalue.
            switch (spaceLogic.logicType)
            {
                case LogicType.暗:
                    if (mean > (mean2 - spaceLogic.logicvalue)) retValue = false;
                    break;
                case LogicType.亮:
                    if (mean < (mean2 + spaceLogic.logicvalue)) retValue = false;
                    break;
                case LogicType.相等:
                    if (mean < (mean2 - spaceLogic.logicvalue) || mean > (mean2 + spaceLogic.logicvalue)) retValue = false;
                    break;
            }
        }
        catch (Exception ex)
        {
            AppLog.Error(ex.ToString());
        }
        return retValue;

    }

    /// <summary>
    /// src_area receives the total thresholded area after preprocessing, whether or not a defect is
    /// found.
    /// </summary>
    public bool FindBlobDefectByThre(ThreDefectInfo defect,HRegion regionTrans, HImage image, List<HImage> images,
    out double src_area, out DefectData defectData)
    {
        var result = false;
        src_area = 0;
        defectData = new DefectData();
        TimeCount tc = new TimeCount();
        tc.Reset();
        try
        {
            // Reducing the domain confines the threshold and every later step to regionTrans.
            var image_reduced = image.ReduceDomain(regionTrans);
            if (AppCfg.Cfg.showMode)
            {
                defectData.TransRegion?.Dispose();
                defectData.TransRegion = regionTrans.Clone();
            }
            image.GetImageSize(out int wid, out int het);
            // Keeps gray values in [thresholddown, thresholdup]. Each morphology step below
            // replaces thre and disposes the old region, so no intermediate HALCON region stays
            // allocated.
            var thre = image_reduced.Threshold(defect.thresholddown, defect.thresholdup);
            if (defect.closevalue > 0)
            {
                // Closing runs before opening: closing fills small gaps first, then opening
                // removes pieces thinner than its radius.
                var temp = thre.ClosingCircle(defect.closevalue);
                thre.Dispose();
                thre = temp;
            }
            if (defect.openvalue > 0)
            {
                var temp = thre.OpeningCircle(defect.openvalue);
                thre.Dispose();
                thre = temp;
            }
            if (defect.erovalue1 > 0)
            {
                // Eroding the ROI by erovalue1 + 0.5 drops hits within that distance of the ROI
                // border. The eroded region stays in defectData.
                defectData.TransRegionEro = regionTrans.ErosionCircle(defect.erovalue1 + 0.5);
                var temp = thre.Intersection(defectData.TransRegionEro);
                thre.Dispose();
                thre = temp;
            }
            var connection = thre.Connection();
            thre.Dispose();
            thre = connection;
            if (AppCfg.Cfg.showMode)
            {
                PreFlawInfo preFlawInfo = new PreFlawInfo();
                preFlawInfo.desc = $"静态阈值预处理结果";
                preFlawInfo.hRegion = connection.Union1();
                preFlawInfo.CalFeatures();
                preFlawInfo.imgChannel = defect.imgchannel;
                defectData.preFlawInfos.Add(preFlawInfo);
            }

            // A lower bound of at least 1 means an empty union, with area 0, can never be
            // selected.
            var low_area = defect.area > 0 ? defect.area : 1;

            var union_regions = thre.Union1();
            // Union1 yields a single region, so SelectShape returns at most one object and count
            // is 0 or 1. For example, a union area of 350 with bounds 50 to areaUp 1000 gives
            // count 1.
            var selected_regions = union_regions.SelectShape("area", "and", low_area,defect.areaUp);

            // The area of the union is taken before selection, so src_area is set even when the
            // area bounds reject it.
            if (union_regions != null && union_regions.CountObj() > 0)
            {
                src_area = union_regions.Area.D;
            }

            connection.Dispose();
            var count = selected_regions.CountObj();
            // A defect is recorded only when count exceeds num1.
            if (count > defect.num1)
            {
                defectData.area = selected_regions.Area.D;
                defectData.DefectCount = count;
                if (AppCfg.Cfg.showMode)
                {
                    
                    FlawInfo flawInfo = new FlawInfo();
                    flawInfo.desc = "静态blob检出";
                    flawInfo.hRegion = selected_regions.Clone();
                    flawInfo.num = count;
                    flawInfo.imgChannel = defect.imgchannel;
                    defectData.flawInfos.Add(flawInfo);
                    defectData.DefectRegion = selected_regions.Union1();
                }
                defectData.ProcTime = tc.GetTime();
                defectData.Found = true;
                defectData.funtype = "静态blob";
            }
            selected_regions.Dispose();
            union_regions.Dispose();
            thre.Dispose();
            image_reduced.Dispose();

            // Overwrites the earlier ProcTime so it also covers the disposal steps.
            defectData.ProcTime = tc.GetTime();
        }
        catch (Exception ex)
        {
            AppLog.Error($"FindBlobDefect Error:" + ex.ToString());
        }
        return result;
    }


    /// <summary>
    /// Measures the electrode region's pixel area, converts it to real units, and flags it when its
    /// ratio to areastd falls outside [area, areaUp].
    /// </summary>
    public bool FindBlobDefectWithEle(ElectrodeAreaInfo defect,HRegion regionTrans, HImage image, List<HImage> images,
    out DefectData defectData)
    {
        var result = false;
        defectData = new DefectData();
        TimeCount tc = new TimeCount();
        tc.Reset();
        try
        {
            var image_reduced = image.ReduceDomain(regionTrans);
            if (AppCfg.Cfg.showMode)
            {
                defectData.TransRegion?.Dispose();
                defectData.TransRegion = regionTrans.Clone();
            }
            image.GetImageSize(out int wid, out int het);
            var thre = image_reduced.Threshold(defect.thresholddown, defect.thresholdup);
            if (defect.closevalue > 0)
            {
                var temp = thre.ClosingCircle(defect.closevalue);
                thre.Dispose();
                thre = temp;
            }
            if (defect.openvalue > 0)
            {
                var temp = thre.OpeningCircle(defect.openvalue);
                thre.Dispose();
                thre = temp;
            }
            if (defect.erovalue1 > 0)
            {
                defectData.TransRegionEro = regionTrans.ErosionCircle(defect.erovalue1 + 0.5);
                var temp = thre.Intersection(defectData.TransRegionEro);
                thre.Dispose();
                thre = temp;
            }
            var connection = thre.Connection();
            thre.Dispose();
            thre = connection;
            if (AppCfg.Cfg.showMode)
            {
                PreFlawInfo preFlawInfo = new PreFlawInfo();
                preFlawInfo.desc = $"静态阈值预处理结果";
                preFlawInfo.hRegion = connection.Union1();
                preFlawInfo.CalFeatures();
                preFlawInfo.imgChannel = defect.imgchannel;
                defectData.preFlawInfos.Add(preFlawInfo);
            }

            var low_area = defect.area > 0 ? defect.area : 1;

            var union_regions = thre.Union1();
            HRegion selected_regions = new HRegion();
            // With selectMax, only the largest connected piece is measured. Otherwise all pieces
            // together are measured as one region. With no piece at all the empty union is
            // measured, so a missing electrode has area 0.
            if (defect.selectMax)
            {
                selected_regions.Dispose();
                // SelectShapeStd with max_area and 70 keeps the largest piece. If nothing is
                // returned, the whole union is used instead.
                selected_regions = union_regions.Connection().SelectShapeStd("max_area", 70.0);
                if (selected_regions.CountObj() == 0) selected_regions = union_regions.Clone();
                
            }
            else
            {
                selected_regions.Dispose();
                selected_regions = union_regions.Clone();
            }
      
            var count = selected_regions.CountObj();
            if (count > 0)
            {
                var area_v = selected_regions.Area.D;
                // Area scales with the square of pixcelScale. For example, 10000 pixels at scale
                // 0.01 gives 1.0, and with areastd 1.25 the ratio is 0.8, so bounds of 0.9 to 1.1
                // flag it.
                var area_r = area_v * defect.pixcelScale * defect.pixcelScale;
                defectData.area = area_v;
                defectData.RealArea = area_r;
                var value = area_r / defect.areastd;
                // Here defect.area and defect.areaUp act as bounds on the ratio, not on pixel
                // area.
                if (value < defect.area || value > defect.areaUp)
                {
                    
                    defectData.DefectCount = count;
                    if (AppCfg.Cfg.showMode)
                    {

                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = $"电极面积异常,像素面积:{defectData.area.ToString()},实际面积:{defectData.RealArea.ToString("F2")},比例：{value.ToString("F2")}";
                        flawInfo.hRegion = selected_regions.Clone();
                        flawInfo.num = count;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = selected_regions.Union1();
                    }
                    defectData.ProcTime = tc.GetTime();
                    defectData.Found = true;
                    defectData.funtype = "电极面积异常";
                }
                else
                {
                   
                    // With areaInvert set, an in-range ratio is reported as well, using the same
                    // description and flags as the out-of-range case.
                    if (defect.areaInvert)
                    {
                        defectData.DefectCount = count;
                        if (AppCfg.Cfg.showMode)
                        {

                            FlawInfo flawInfo = new FlawInfo();
                            flawInfo.desc = $"电极面积异常,像素面积:{defectData.area.ToString()},实际面积:{defectData.RealArea.ToString("F2")},比例：{value.ToString("F2")}";
                            flawInfo.hRegion = selected_regions.Clone();
                            flawInfo.num = count;
                            flawInfo.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flawInfo);
                            defectData.DefectRegion = selected_regions.Union1();
                        }
                        defectData.ProcTime = tc.GetTime();
                        defectData.Found = true;
                        defectData.funtype = "电极面积异常";
                    }
                }
            }

            // selected_regions is always a separate object from union_regions, either a new
            // selection or a clone, so both are disposed here.
            selected_regions.Dispose();

            union_regions.Dispose();
            thre.Dispose();
            image_reduced.Dispose();

            defectData.ProcTime = tc.GetTime();
        }
        catch (Exception ex)
        {
            AppLog.Error($"FindBlobDefect Error:" + ex.ToString());
        }
        return result;
    }
}
