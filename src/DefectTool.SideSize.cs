using HalconDotNet;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static Brivono.Algorithm.CSP.AppCfg;

namespace Brivono.Algorithm.CSP
{
    public partial class DefectTool
    {
        #region SideSize 大小边检测
        /// <summary>
        /// 大小边检测-旧方法 底层处理
        /// </summary>
        /// <param name="defect"></param>
        /// <param name="regionTrans"></param>
        /// <param name="image"></param>
        /// <param name="imgSpaces"></param>
        /// <param name="defectData"></param>
        /// <returns></returns>
        public bool FindSideSizeDefect(SideSizeInfo defect, HRegion regionTrans, HImage image, List<HImage> imgSpaces, out DefectData defectData) {
            // isOk only becomes true when the whole detection runs without throwing; a found
            // defect or a wrong region count still returns true, so callers must read
            // defectData.Found separately.
            bool isOk = false;
            TimeCount timeCount = new();
            timeCount.Reset();
            defectData = new();
            // Any exception raised inside this block sets Found to true and leaves isOk false; the
            // processing time is still recorded afterwards.
            try {
                #region 获取图像宽高
                image.GetImageSize(out int width, out int height);
                #endregion
                #region 分割连通域
                // Splits the trained region into its connected parts. The part count decides how
                // the four edge slots are taken from them: 4 parts give one slot each, and 2 parts
                // give two slots each.
                HRegion Connects = regionTrans.Connection();
                int iConnectCount = Connects.CountObj();
                defectData.meaData.Color = "red";
                // Any other count, such as 1, 3 or 5 parts, is reported as a defect in the final
                // else branch without measuring anything.
                if (iConnectCount == 4 || iConnectCount == 2) {
                    //获取区域个数是否为2个
                    bool is2 = iConnectCount == 2;
                    //先将所有区域排序一下
                    string direction = defect.EdgeDir == EdgeDir.水平 ? "row" : "column";
                    // SortRegion with "first_point" and "true" orders the parts ascending by the
                    // row (horizontal edges) or column (vertical edges) of their first point, so
                    // slots 1–2 form the first pair and slots 3–4 the second. HALCON's SelectObj
                    // is 1-based.
                    HRegion ConnectsOutProduct = Connects.SortRegion("first_point", "true", direction);
                    HRegion selectRegion = new();
                    HTuple rows = new();
                    HTuple cols = new();
                    double angle = defect.EdgeDir == EdgeDir.水平 ? -Math.PI / 2 : 0;
                    HTuple OutRows1 = new(); HTuple OutCols1 = new();
                    HTuple OutRows2 = new(); HTuple OutCols2 = new();
                    HTuple OutRows3 = new(); HTuple OutCols3 = new();
                    HTuple OutRows4 = new(); HTuple OutCols4 = new();
                    HXLDCont line1 = new(); ;
                    HXLDCont line2 = new(); ;
                    HXLDCont line3 = new(); ;
                    HXLDCont line4 = new();
                    HTuple gRowCA1 = new(), gColumnCA1 = new(), gNoiseA1 = new(), gRowTA1 = new();
                    // Slot 1 always uses the first sorted part. With 2 parts, slots 1 and 2 both
                    // measure this same part, differing only in the EdgePola, SeleType, EdgeThre
                    // and image space settings of each slot.
                    HRegion region1 = ConnectsOutProduct.SelectObj(1);
                    HRegion regionInspect = region1.Clone();
                    string polarity1 = defect.EdgePola1 == EdgePolarity.白到黑 ? "negative" : "positive";
                    string select1 = defect.SeleType1 == SelectType.第一个 ? "first" : "last";
                    // The original image is used for 原始; any other image space is read from
                    // imgSpaces at the enum's integer value minus one, so the list must hold
                    // enough entries for the configured values.
                    HImage imgCur = defect.imgSpace1 == ImageSpace.原始 ? image : imgSpaces[(int)defect.imgSpace1 - 1];
                    MeasureEdge(regionInspect, imgCur, polarity1, select1, defect.RoiWidth / 2, defect.EdgeDir, defect.EdgeThre1, out OutRows1, out OutCols1);
                    // The count test is strict: with MinPointCount = 10, exactly 10 found points
                    // fail. Each later slot is measured only if the previous one passed, so the
                    // first slot that fails ends the measurement.
                    if (OutRows1.TupleLength() > defect.MinPointCount) {
                        line1.GenContourPolygonXld(OutRows1, OutCols1);
                        //测试
                        if (AppCfg.Cfg.showMode) {
                            HRegion hObject = new();
                            hObject.GenEmptyRegion();
                            hObject.GenRegionPolygon(OutRows1, OutCols1);
                            PreFlawInfo preFlaw = new();
                            preFlaw.desc = "静态";
                            preFlaw.hRegion = hObject.Clone();
                            preFlaw.CalFeatures();
                            preFlaw.imgChannel = defect.imgchannel;
                            //参数结果
                            if (defect.EdgeDir == EdgeDir.水平) {
                                defectData.meaData.Row = hObject.Row - 20;
                                defectData.meaData.Col = hObject.Column - 100;
                            } else {
                                defectData.meaData.Row = hObject.Row - 100;
                                defectData.meaData.Col = hObject.Column - 20;
                            }
                            defectData.meaData.hObjects.Add(hObject.Clone());
                            //缺陷
                            defectData.preFlawInfos.Add(preFlaw);
                            //释放
                            hObject.Dispose();
                        }

                        // With 2 parts, slot 2 takes part 1 again; with 4 parts, it takes part 2.
                        int iSelect2 = is2 ? 1 : 2;
                        HRegion region2 = ConnectsOutProduct.SelectObj(iSelect2);
                        HRegion regionInspect2 = region2.Clone();
                        string polarity2 = defect.EdgePola2 == EdgePolarity.白到黑 ? "negative" : "positive";
                        string select2 = defect.SeleType2 == SelectType.第一个 ? "first" : "last";
                        HImage imgCur2 = defect.imgSpace2 == ImageSpace.原始 ? image : imgSpaces[(int)defect.imgSpace2 - 1];
                        MeasureEdge(regionInspect2, imgCur2, polarity2, select2, defect.RoiWidth / 2, defect.EdgeDir, defect.EdgeThre2, out OutRows2, out OutCols2);
                        if (OutRows2.TupleLength() > defect.MinPointCount) {
                            line2.GenContourPolygonXld(OutRows2, OutCols2);
                            //测试
                            if (AppCfg.Cfg.showMode) {
                                HRegion hObject = new();
                                hObject.GenEmptyRegion();
                                hObject.GenRegionPolygon(OutRows2, OutCols2);
                                PreFlawInfo preFlaw = new();
                                preFlaw.desc = "静态";
                                preFlaw.hRegion = hObject.Clone();
                                preFlaw.CalFeatures();
                                preFlaw.imgChannel = defect.imgchannel;
                                //缺陷
                                defectData.preFlawInfos.Add(preFlaw);
                                //释放
                                hObject.Dispose();
                            }
                            // With 2 parts, slot 3 takes part 2; with 4 parts, it takes part 3.
                            int iSelect3 = is2 ? 2 : 3;
                            HRegion region3 = ConnectsOutProduct.SelectObj(iSelect3);
                            HRegion regionInspect3 = region3.Clone();
                            string polarity3 = defect.EdgePola3 == EdgePolarity.白到黑 ? "negative" : "positive";
                            string select3 = defect.SeleType3 == SelectType.第一个 ? "first" : "last";
                            HImage imgCur3 = defect.imgSpace3 == ImageSpace.原始 ? image : imgSpaces[(int)defect.imgSpace3 - 1];
                            MeasureEdge(regionInspect3, imgCur3, polarity3, select3, defect.RoiWidth / 2, defect.EdgeDir, defect.EdgeThre3, out OutRows3, out OutCols3);
                            if (OutRows3.TupleLength() > defect.MinPointCount) {
                                line3.GenContourPolygonXld(OutRows3, OutCols3);
                                //测试
                                if (AppCfg.Cfg.showMode) {
                                    HRegion hObject = new();
                                    hObject.GenEmptyRegion();
                                    hObject.GenRegionPolygon(OutRows3, OutCols3);
                                    PreFlawInfo preFlaw = new();
                                    preFlaw.desc = "静态";
                                    preFlaw.hRegion = hObject.Clone();
                                    preFlaw.CalFeatures();
                                    preFlaw.imgChannel = defect.imgchannel;
                                    //参数结果
                                    defectData.meaData.hObjects.Add(hObject.Clone());
                                    //缺陷
                                    defectData.preFlawInfos.Add(preFlaw);
                                    //释放
                                    hObject.Dispose();
                                }
                                // With 2 parts, slot 4 also takes part 2; with 4 parts, it takes
                                // part 4. The distances are computed only when all four slots
                                // pass.
                                int iSelect4 = is2 ? 2 : 4;
                                HRegion region4 = ConnectsOutProduct.SelectObj(iSelect4);
                                HRegion regionInspect4 = region4.Clone();
                                string polarity4 = defect.EdgePola4 == EdgePolarity.白到黑 ? "negative" : "positive";
                                string select4 = defect.SeleType4 == SelectType.第一个 ? "first" : "last";
                                HImage imgCur4 = defect.imgSpace4 == ImageSpace.原始 ? image : imgSpaces[(int)defect.imgSpace4 - 1];
                                MeasureEdge(regionInspect4, imgCur4, polarity4, select4, defect.RoiWidth / 2, defect.EdgeDir, defect.EdgeThre4, out OutRows4, out OutCols4);
                                if (OutRows4.TupleLength() > defect.MinPointCount) {
                                    line4.GenContourPolygonXld(OutRows4, OutCols4);
                                    //测试
                                    if (AppCfg.Cfg.showMode) {
                                        HRegion hObject = new();
                                        hObject.GenEmptyRegion();
                                        hObject.GenRegionPolygon(OutRows4, OutCols4);
                                        PreFlawInfo preFlaw = new();
                                        preFlaw.desc = "静态";
                                        preFlaw.hRegion = hObject.Clone();
                                        preFlaw.CalFeatures();
                                        preFlaw.imgChannel = defect.imgchannel;
                                        //参数结果
                                        defectData.meaData.hObjects.Add(hObject.Clone());
                                        //缺陷
                                        defectData.preFlawInfos.Add(preFlaw);
                                        //释放
                                        hObject.Dispose();
                                    }
                                    // Fits each edge contour with a Tukey-weighted line using all
                                    // points, no end clipping, 5 iterations and a clipping factor
                                    // of 2. The normal and distance outputs are overwritten by
                                    // each call and only the begin and end points are kept.
                                    line1.FitLineContourXld("tukey", -1, 0, 5, 2, out double gRowBegin, out double gColBegin, out double gRowEnd, out double gColEnd, out double nr, out double nc, out double dist0);
                                    line2.FitLineContourXld("tukey", -1, 0, 5, 2, out double gRowBegin2, out double gColBegin2, out double gRowEnd2, out double gColEnd2, out nr, out nc, out dist0);
                                    line3.FitLineContourXld("tukey", -1, 0, 5, 2, out double gRowBegin3, out double gColBegin3, out double gRowEnd3, out double gColEnd3, out nr, out nc, out dist0);
                                    line4.FitLineContourXld("tukey", -1, 0, 5, 2, out double gRowBegin4, out double gColBegin4, out double gRowEnd4, out double gColEnd4, out nr, out nc, out dist0);
                                    HRegion xldlineFit0 = new();
                                    xldlineFit0.GenRegionLine(gRowBegin, gColBegin, gRowEnd, gColEnd);
                                    HTuple row1 = new(), col1 = new();
                                    xldlineFit0.GetRegionPoints(out row1, out col1);
                                    long[] longs0 = row1.LArr;
                                    long[] longs1 = col1.LArr;
                                    List<double> Lengths = new();
                                    for (int i = 0; i < longs0.Length; i++) {
                                        double length = HMisc.DistancePl(longs0[i], longs1[i], gRowBegin2, gColBegin2, gRowEnd2, gColEnd2);
                                        Lengths.Add(length);
                                    }
                                    double Length_1 = Lengths.Average();
                                    HRegion xldlineFit1 = new();
                                    xldlineFit1.GenRegionLine(gRowBegin3, gColBegin3, gRowEnd3, gColEnd3);
                                    xldlineFit1.GetRegionPoints(out HTuple row3, out HTuple col3);
                                    long[] longs3 = row3.LArr;
                                    long[] longs4 = col3.LArr;
                                    List<double> dist = new();
                                    for (int i = 0; i < longs3.Length; i++) {
                                        double length = HMisc.DistancePl(longs3[i], longs4[i], gRowBegin4, gColBegin4, gRowEnd4, gColEnd4);
                                        dist.Add(length);
                                    }
                                    double Length_2 = dist.Average();
                                    // The defect value is how much the two gaps differ. Example:
                                    // Length_1 = 120.4 and Length_2 = 118.0 give resultOut = 2.4
                                    // px.
                                    double resultOut = Math.Abs(Length_1 - Length_2);
                                    // Linear calibration to real units, rounded to 2 decimals.
                                    // Note that BValue is added to the difference as well as to
                                    // each single gap. Example: 2.4 px with KValue 0.01 and BValue
                                    // 0 gives 0.024, which rounds to 0.02.
                                    double resultOutReal = Math.Round(resultOut * defect.KValue + defect.BValue, 2);
                                    double result1Real = Math.Round(Length_1 * defect.KValue + defect.BValue, 2);
                                    double result2Real = Math.Round(Length_2 * defect.KValue + defect.BValue, 2);
                                    // RowOff holds the pixel difference and RowOffReal the
                                    // calibrated one; both are set whether or not the value is in
                                    // range.
                                    defectData.locationResult.RowOff = Math.Round(resultOut, 2);
                                    defectData.locationResult.RowOffReal = resultOutReal;
                                    // The limits are inclusive: a value exactly equal to ValueDown
                                    // or ValueUp passes.
                                    if (resultOutReal < defect.ValueDown || resultOutReal > defect.ValueUp) {
                                        defectData.Found = true;
                                        // In show mode, the four fitted lines are merged into one
                                        // region and attached to the flaw, with both gaps and
                                        // their difference in its description.
                                        if (AppCfg.Cfg.showMode) {
                                            HRegion temp1 = new();
                                            temp1.GenRegionLine(gRowBegin, gColBegin, gRowEnd, gColEnd);
                                            HRegion temp2 = new();
                                            temp2.GenRegionLine(gRowBegin2, gColBegin2, gRowEnd2, gColEnd2);
                                            HRegion temp5 = temp1.Union2(temp2);
                                            HRegion temp3 = new HRegion();
                                            temp3.GenRegionLine(gRowBegin3, gColBegin3, gRowEnd3, gColEnd3);
                                            HRegion temp6 = temp5.Union2(temp3);
                                            temp5.Dispose(); temp5 = temp6.Clone();
                                            HRegion temp4 = new HRegion();
                                            temp4.GenRegionLine(gRowBegin4, gColBegin4, gRowEnd4, gColEnd4);
                                            temp6.Dispose(); temp6 = temp5.Union2(temp4);
                                            temp5.Dispose(); temp5 = temp6.Clone();
                                            FlawInfo flaw = new();
                                            flaw.desc = $"大小边错误:distance 差值={resultOutReal},大小边1：{result1Real},大小边2：{result2Real}"; ;
                                            flaw.hRegion = temp5.Clone();
                                            flaw.CalFeatures();
                                            flaw.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(flaw);
                                            temp1.Dispose(); temp2.Dispose(); temp3.Dispose(); temp4.Dispose(); temp5.Dispose(); temp6.Dispose();
                                        }
                                    }
                                    //拟合线
                                    if (AppCfg.Cfg.showMode) {
                                        HRegion temp1 = new();
                                        temp1.GenRegionLine(gRowBegin, gColBegin, gRowEnd, gColEnd);
                                        HRegion temp2 = new();
                                        temp2.GenRegionLine(gRowBegin2, gColBegin2, gRowEnd2, gColEnd2);
                                        HRegion temp5 = temp1.Union2(temp2);
                                        HRegion temp3 = new HRegion();
                                        temp3.GenRegionLine(gRowBegin3, gColBegin3, gRowEnd3, gColEnd3);
                                        HRegion temp6 = temp5.Union2(temp3);
                                        temp5.Dispose(); temp5 = temp6.Clone();
                                        HRegion temp4 = new HRegion();
                                        temp4.GenRegionLine(gRowBegin4, gColBegin4, gRowEnd4, gColEnd4);
                                        temp6.Dispose(); temp6 = temp5.Union2(temp4);
                                        temp5.Dispose(); temp5 = temp6.Clone();
                                        // Disposes the edge polygons stored earlier in this call
                                        // and clears the list, so only the union of the fitted
                                        // lines is left for display.
                                        for (int i = 0; i < defectData.meaData.hObjects.Count; i++) {
                                            defectData.meaData.hObjects[i]?.Dispose();
                                            defectData.meaData.hObjects[i] = null;
                                        }
                                        defectData.meaData.hObjects.Clear();

                                        defectData.meaData.hObjects.Add(temp5.Clone());
                                        defectData.meaData.PixelValue = resultOut;
                                        defectData.meaData.RealValue = resultOutReal;
                                        temp1.Dispose(); temp2.Dispose(); temp3.Dispose(); temp4.Dispose(); temp5.Dispose(); temp6.Dispose();
                                    }
                                }
                                else {
                                    // A missing fourth edge counts as a defect. In show mode, the
                                    // part it was searched in is attached as the flaw region.
                                    defectData.Found = true;
                                    if (AppCfg.Cfg.showMode) {
                                        FlawInfo flaw = new();
                                        flaw.desc = "第四个区域边界未找到";
                                        flaw.hRegion = region4.Clone();
                                        flaw.CalFeatures();
                                        flaw.imgChannel = defect.imgchannel;
                                        defectData.flawInfos.Add(flaw);
                                    }
                                }
                                region4.Dispose();
                                regionInspect4.Dispose();
                            }
                            else {
                                // A missing third edge is a defect; slot 4 is never measured in
                                // this case.
                                defectData.Found = true;
                                if (AppCfg.Cfg.showMode) {
                                    FlawInfo flaw = new();
                                    flaw.desc = "第三个区域边界未找到";
                                    flaw.hRegion = region3.Clone();
                                    flaw.CalFeatures();
                                    flaw.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(flaw);
                                }
                            }
                            region3.Dispose();
                            regionInspect3.Dispose();
                        }
                        else {
                            // A missing second edge is a defect; slots 3 and 4 are skipped.
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode) {
                                FlawInfo flaw = new();
                                flaw.desc = "第二个区域边界未找到";
                                flaw.hRegion = region2.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);
                            }
                        }
                        region2.Dispose();
                        regionInspect2.Dispose();
                    }
                    else {
                        // A missing first edge is a defect; no other slot is measured.
                        defectData.Found = true;
                        if (AppCfg.Cfg.showMode) {
                            FlawInfo flaw = new();
                            flaw.desc = "第一个区域边界未找到";
                            flaw.hRegion = region1.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }
                    }
                    //释放
                    region1.Dispose();
                    regionInspect.Dispose();
                    Connects.Dispose();
                    ConnectsOutProduct.Dispose();
                    selectRegion.Dispose();

                    OutRows1.Dispose(); OutCols1.Dispose();
                    OutRows2.Dispose(); OutCols2.Dispose();
                    OutRows3.Dispose(); OutCols3.Dispose();
                    OutRows4.Dispose(); OutCols4.Dispose();

                    line1.Dispose(); line2.Dispose(); line3.Dispose(); line4.Dispose();

                    gRowCA1.Dispose(); gColumnCA1.Dispose(); gNoiseA1.Dispose(); gRowTA1.Dispose();
                } else {
                    // In show mode, the whole trained region is attached to the flaw, so the wrong
                    // part count can be seen.
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode) {
                        FlawInfo flaw = new();
                        flaw.desc = "保存区域错误,数量不为2或4";
                        flaw.hRegion = regionTrans.Clone();
                        flaw.CalFeatures();
                        flaw.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flaw);
                    }
                }
                #endregion
                // Reached after every path that does not throw, including every defect branch.
                isOk = true;
            } catch (Exception ex) { defectData.Found = true; AppLog.Error("FindSideSizeDefect Error:" + ex.ToString()); }
            //总时间
            defectData.ProcTime = timeCount.GetTime();
            // ProcTime has been set on both the normal and the exception path before this return.
            return isOk;
        }
        /// <summary>
        /// 截取坐标,坐标偏移后会有溢出
        /// </summary>
        /// <param name="row1">坐标1行</param>
        /// <param name="col1">坐标1列</param>
        /// <param name="row2">坐标2行</param>
        /// <param name="col2">坐标2列</param>
        /// <param name="centerRow">中心点行</param>
        /// <param name="centerCol">中心点列</param>
        /// <param name="sizeW">size宽度</param>
        /// <param name="sizeH">size高度</param>
        /// <param name="newRow1"></param>
        /// <param name="newCol1"></param>
        /// <param name="newRow2"></param>
        /// <param name="newCol2"></param>
        private void GetCropPoints(double row1, double col1, double row2, double col2, double centerRow, double centerCol, int sizeW, int sizeH, out int newRow1, out int newCol1, out int newRow2, out int newCol2) {
            // Takes a box given by two corners in full-image coordinates and moves it into a sizeW
            // × sizeH crop centered at (centerRow, centerCol), padding it by 50 pixels on each
            // side.
            newRow1 = 0;
            newCol1 = 0;
            newRow2 = 0;
            newCol2 = 0;
            // Integer division and truncating casts set the crop's top-left corner. Example:
            // center (500, 500) with size 200 × 200 gives origin (400, 400).
            int originRow = (int)centerRow - sizeH / 2;
            int originCol = (int)centerCol - sizeW / 2;
            // The first corner is moved 50 pixels up and left and clamped only at 0. Example: row1
            // = 430 gives 430 − 400 − 50 = −20, which becomes 0.
            newRow1 = (int)row1 - originRow - 50;
            if (newRow1 < 0)
                newRow1 = 0;
            newCol1 = (int)col1 - originCol - 50;
            if (newCol1 < 0)
                newCol1 = 0;
            // The second corner is moved 50 pixels down and right and clamped only at sizeH or
            // sizeW. Example: row2 = 560 gives 560 − 400 + 50 = 210, which becomes 200.
            newRow2 = (int)row2 - originRow + 50;
            if (newRow2 > sizeH)
                newRow2 = sizeH;
            newCol2 = (int)col2 - originCol + 50;
            if (newCol2 > sizeW)
                newCol2 = sizeW;
        }
        /// <summary>
        /// 获取卡尺结果
        /// </summary>
        /// <param name="regionInspect"></param>
        /// <param name="imgSpace"></param>
        /// <param name="polarity"></param>
        /// <param name="select"></param>
        /// <param name="length2"></param>
        /// <param name="EdgeDir"></param>
        /// <param name="EdgeThre"></param>
        /// <param name="OutRows"></param>
        /// <param name="OutCols"></param>
        private void MeasureEdge(HRegion regionInspect, HImage imgSpace, string polarity, string select, double length2, EdgeDir EdgeDir, double EdgeThre, out HTuple OutRows, out HTuple OutCols) {
            // The outputs start empty, so if no caliper finds an edge, or an exception is caught,
            // the caller sees zero points or only the points found so far.
            OutRows = new();
            OutCols = new();
            try {
                imgSpace.GetImageSize(out int width, out int height);
                //1.1、提取例行线作为探测的开始位置，也是探测的中心。
                regionInspect.SmallestRectangle1(out int row1, out int column1, out int row2, out int column2);
                int centerRow = (row1 + row2) / 2;
                int centerCol = (column1 + column2) / 2;
                HMeasure outMeasure = new();
                HRegion probeLine = new();
                HTuple rows = new();
                HTuple cols = new();
                HTuple hv_RowMeas1 = new();
                HTuple hv_ColumnMeas1 = new();
                HTuple hv_WidthColMeas1 = new();
                HTuple hv_AmplitudeMeas1 = new();
                double angle = 0;
                double r = 0;
                //1.2、针对行列搜索生成轮廓及卡尺
                if (EdgeDir == EdgeDir.水平)  //行
                {
                    // For horizontal edges, the probe line runs along the box's middle row, and
                    // each caliper is turned by −π/2 so it scans up and down through the full box
                    // height. Example: rows 100..161 give r = 61 / 2 = 30 (integer division).
                    probeLine.GenRegionLine(centerRow, column1, centerRow, column2);
                    r = (row2 - row1) / 2;
                    angle = -Math.PI / 2;
                } else {
                    // For vertical edges, the probe line runs down the middle column with angle 0,
                    // so each caliper scans left to right over half the box width on each side.
                    probeLine.GenRegionLine(row1, centerCol, row2, centerCol);
                    r = (column2 - column1) / 2;
                }
                // Each pixel of the probe line is a possible caliper center; the row and column
                // arrays are read in pairs.
                probeLine.GetRegionPoints(out rows, out cols);
                long[] longs0 = rows.LArr;
                long[] longs1 = cols.LArr;
                int Index = 0;
                // A caliper is placed at every fifth probe pixel. Example: a probe line of 1001
                // pixels gives calipers at k = 0, 5, …, 1000, which is 201 measurements.
                for (int k = 0; k < longs0.Length; k += 5) {
                    // The measure object is rebuilt for each caliper because its position changes,
                    // and the previous results are disposed before being overwritten.
                    outMeasure.Dispose();
                    outMeasure = new();
                    hv_RowMeas1.Dispose();
                    hv_ColumnMeas1.Dispose();
                    hv_WidthColMeas1.Dispose();
                    hv_AmplitudeMeas1.Dispose();
                    // The caliper's half-length along the scan is r, and its half-width across the
                    // scan is length2, which the caller passes as RoiWidth / 2. The image size is
                    // needed for building the measure.
                    outMeasure.GenMeasureRectangle2(longs0[k], longs1[k], angle, r, length2, width, height, "nearest_neighbor");
                    // Uses sigma 1, amplitude threshold EdgeThre, the given transition polarity,
                    // and "first" or "last" to choose one edge per caliper.
                    outMeasure.MeasurePos(imgSpace, 1, EdgeThre, polarity, select, out hv_RowMeas1, out hv_ColumnMeas1, out hv_WidthColMeas1, out hv_AmplitudeMeas1);
                    // Calipers that find no edge are skipped, so Index stays a dense count and the
                    // output tuples hold only found points, in probe-line order.
                    if (hv_RowMeas1.TupleLength() > 0) {
                        OutRows[Index] = hv_RowMeas1[0];
                        OutCols[Index] = hv_ColumnMeas1[0];
                        Index += 1;
                    }
                }
                // Releases the last caliper and the temporary tuples after the sweep; the output
                // tuples belong to the caller.
                outMeasure.Dispose();
                probeLine.Dispose();
                rows.Dispose();
                cols.Dispose();
                hv_RowMeas1.Dispose();
                hv_ColumnMeas1.Dispose();
                hv_WidthColMeas1.Dispose();
                hv_AmplitudeMeas1.Dispose();
            } catch (Exception ex) { AppLog.Error("MeasureEdge Error:" + ex.ToString()); }
        }
        #endregion
    }
}
