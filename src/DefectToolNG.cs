/*
 * Inspects HALCON images for several kinds of defect inside a given region: the relative offset
 * between two shape-model matches, a printed string read by an MLP OCR classifier, the
 * straightness of a scanned edge, and the position and size of a thresholded target inside a
 * larger part. A private shape-based chip locator is also included. Each public check builds a
 * fresh DefectData, sets Found and appends FlawInfo entries when a limit is broken, and catches
 * every exception by logging it, so defectData keeps whatever had been filled in up to that point.
 * Drawing output such as regions, contours and PreFlawInfo is produced only when
 * AppCfg.Cfg.showMode is on, except where a flaw is always recorded. Each public check times
 * itself with TimeCount, from Reset to GetTime.
 */
using System;
using System.Collections.Generic;

using HalconDotNet;
using OpenCvSharp;


namespace Brivono.Algorithm.CSP
{
    public partial class DefectTool
    {
        #region 偏移量检测（按划痕检测写）
        /// <summary>
        /// Finds models[0] and models[1] in the region and compares the row, column and angle
        /// differences between the two matches with the differences taught in defect (rowModel1 -
        /// rowModel2 and so on). A missing match of either model, or a deviation above rowOffMin,
        /// colOffMin or angleOffMin, sets Found and returns true at once. The checks run in the
        /// order row, column, angle, so only the first broken limit is reported. When all three
        /// pass, ProcTime is set and the method returns false with Found left unset.
        /// </summary>
        public bool FindOffsetDefect(LocOffsetInfo defect, HRegion regionTrans, HImage image, List<HImage> spaceImages, HShapeModel[] models, out DefectData defectData)
        {
            bool ret = false;
            defectData = new DefectData();
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            try
            {
                if (AppCfg.Cfg.showMode)
                    defectData.TransRegion = regionTrans.Clone();
                //获取区域
                regionTrans.SmallestRectangle1(out int row1Rgn, out int col1Rgn, out int row2Rgn, out int col2Rgn);
                HImage imageTrainSet;
                MatchInfo matchInfo1 = defect.matchInfo1;
                // 原始 searches the input image itself; any other image space picks spaceImages at
                // the enum value minus one, so the enum value 1 selects spaceImages[0].
                if (matchInfo1.imgspace == ImageSpace.原始)
                {
                    imageTrainSet = image.ReduceDomain(regionTrans);
                }
                else
                {
                    imageTrainSet = spaceImages[(int)matchInfo1.imgspace - 1].ReduceDomain(regionTrans);
                }
                HTuple rows, cols, angles, scores;
                //find the shape model and bind the result to the model
                if (matchInfo1.crop_match)
                {
                    // CropDomain cuts the image down to the domain's bounding box, whose top-left
                    // corner is (row1Rgn, col1Rgn) taken from the region above. Matches are then
                    // found in coordinates relative to that box, and the search runs on a smaller
                    // image.
                    var cropImg = imageTrainSet.CropDomain();
                    imageTrainSet.Dispose();
                    imageTrainSet = cropImg;
                }

                // The angles are given in degrees and converted to radians, and minScore is a
                // percentage turned into 0..1. Only one match, the best, is requested.
                imageTrainSet.FindShapeModel(models[0], new HTuple(matchInfo1.angleStart).TupleRad(), new HTuple(matchInfo1.angleEnd).TupleRad(),
                                matchInfo1.minScore / 100d, 1, matchInfo1.overLap, "least_squares", matchInfo1.numLevels, matchInfo1.greediness, out rows, out cols, out angles, out scores);

                // A model that is not found is itself a defect: the whole region is recorded as
                // the flaw and the second model is not searched.
                if (rows.TupleLength() == 0)
                {
                    defectData.Found = true;
                    FlawInfo flawInfo = new FlawInfo();
                    flawInfo.desc = "模板1未找到";
                    flawInfo.hRegion = regionTrans.Clone();
                    flawInfo.imgChannel = defect.imgchannel;
                    defectData.flawInfos.Add(flawInfo);
                    return true;
                }
                if (matchInfo1.crop_match)
                {
                    // The first match is moved back into full-image coordinates as well.
                    rows[0].D += row1Rgn;
                    cols[0].D += col1Rgn;
                }

                // The second model is searched the same way, with its own MatchInfo settings and
                // image space; the first reduced image is released before that.
                MatchInfo matchInfo2 = defect.matchInfo2;
                imageTrainSet.Dispose();
                if (matchInfo2.imgspace == ImageSpace.原始)
                {
                    imageTrainSet = image.ReduceDomain(regionTrans);
                }
                else
                {
                    imageTrainSet = spaceImages[(int)matchInfo2.imgspace - 1].ReduceDomain(regionTrans);
                }
                //find the shape model and bind the result to the model
                if (matchInfo2.crop_match)
                {
                    var cropImg = imageTrainSet.CropDomain();
                    imageTrainSet.Dispose();
                    imageTrainSet = cropImg;
                    imageTrainSet.WriteImage("bmp", 0, "imgCrop.bmp");
                }
                imageTrainSet.FindShapeModel(models[1], new HTuple(matchInfo2.angleStart).TupleRad(), new HTuple(matchInfo2.angleEnd).TupleRad(),
                                matchInfo2.minScore / 100d, 1, matchInfo2.overLap, "least_squares", matchInfo2.numLevels, matchInfo2.greediness, out HTuple rowsT, out HTuple colsT, out HTuple anglesT, out HTuple scoresT);

                if (rowsT.TupleLength() == 0)
                {
                    defectData.Found = true;
                    FlawInfo flawInfo = new FlawInfo();
                    flawInfo.desc = "模板2未找到";
                    flawInfo.hRegion = regionTrans.Clone();
                    flawInfo.imgChannel = defect.imgchannel;
                    defectData.flawInfos.Add(flawInfo);
                    return true;
                }

                // matchRow and matchCol hold the reference point of the second model. They are
                // copied out of the match so that the circle fit below can replace them without
                // touching rowsT and colsT.
                double matchRow = rowsT[0].D;
                double matchCol = colsT[0].D;
                if (matchInfo2.crop_match)
                {
                    // This shift moves the second match back into full-image coordinates before
                    // its contours are drawn, a circle is fitted or the offset is taken.
                    rowsT[0].D += row1Rgn;
                    colsT[0].D += col1Rgn;
                    matchRow += row1Rgn;
                    matchCol += col1Rgn;
                }
                // With fit_circle, the reference point becomes the center of a circle fitted to
                // the model's contours placed at the match pose, while the angle still comes from
                // the match. VectorAngleToRigid from (0,0,0) moves the contours, which are
                // relative to the model origin, onto the found position.
                if (matchInfo2.fit_circle)
                {
                    var conToes = models[1].GetShapeModelContours(1);
                    HHomMat2D homMat2D = new HHomMat2D();
                    homMat2D.VectorAngleToRigid(0, 0, 0, rowsT[0], colsT[0], anglesT[0]);
                    var trans1 = conToes.AffineTransContourXld(homMat2D);
                    trans1.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2, out matchRow, out matchCol, out _, out _, out _, out _);
                    conToes.Dispose(); trans1.Dispose();
                }
                // The deviation is the measured difference between the two matches minus the
                // taught difference. For example, taught rows 100 and 60 give 40 and found rows
                // 105 and 62 give 43, so realOffset1 is 3, which is a defect when rowOffMin is
                // below 3.
                double offset1 = defect.rowModel1 - defect.rowModel2;
                double offset2 = defect.colModel1 - defect.colModel2;
                double offset3 = defect.angleModel1 - defect.angleModel2;
                double offset1Img = rows[0].D - matchRow;
                double offset2Img = cols[0].D - matchCol;
                double offset3Img = angles[0].D - anglesT[0].D;

                double realOffset1 = offset1Img - offset1;
                double realOffset2 = offset2Img - offset2;
                double realOffset3 = offset3Img - offset3;
                realOffset1 = Math.Round(realOffset1, 2);
                realOffset2 = Math.Round(realOffset2, 2);
                // The angle deviation is converted from radians to degrees and rounded to two
                // decimals; rows and columns stay in pixels.
                double realOffset3d = new HTuple(realOffset3).TupleDeg();
                realOffset3d = Math.Round(realOffset3d, 2);
                // offsetX is the column deviation and offsetY the row deviation. Both are stored
                // before any limit check, so they are reported even when a check fails.
                defectData.offsetX = realOffset2;
                defectData.offsetY = realOffset1;
                if (Math.Abs(realOffset1) > defect.rowOffMin)
                {
                    defectData.Found = true;
                    // In show mode the flaw is drawn as the contours of both models at their found
                    // poses; no region is stored for it.
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "行坐标偏移:" + realOffset1.ToString();
                        var conMask = models[0].GetShapeModelContours(1);
                        HHomMat2D homMat2D = new HHomMat2D();
                        homMat2D.VectorAngleToRigid(0, 0, 0, rows[0], cols[0], angles[0]);
                        var trans1 = conMask.AffineTransContourXld(homMat2D);
                        var conToes = models[1].GetShapeModelContours(1);
                        HHomMat2D homMat2D2 = new HHomMat2D();
                        homMat2D2.VectorAngleToRigid(0, 0, 0, rowsT[0], colsT[0], anglesT[0]);
                        var trans2 = conToes.AffineTransContourXld(homMat2D2);
                        flawInfo.hXld = trans1.ConcatObj(trans2);
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);

                    }
                    return true;
                }
                if (Math.Abs(realOffset2) > defect.colOffMin)
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "列坐标偏移:" + realOffset2.ToString();
                        var conMask = models[0].GetShapeModelContours(1);
                        HHomMat2D homMat2D = new HHomMat2D();
                        homMat2D.VectorAngleToRigid(0, 0, 0, rows[0], cols[0], angles[0]);
                        var trans1 = conMask.AffineTransContourXld(homMat2D);
                        var conToes = models[1].GetShapeModelContours(1);
                        HHomMat2D homMat2D2 = new HHomMat2D();
                        homMat2D2.VectorAngleToRigid(0, 0, 0, rowsT[0], colsT[0], anglesT[0]);
                        var trans2 = conToes.AffineTransContourXld(homMat2D2);
                        flawInfo.hXld = trans1.ConcatObj(trans2);
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                    }
                    return true;
                }
                // The angle difference is brought into -180..180 before the limit check, so 350
                // degrees counts as -10 and a small rotation across the ±180 boundary is not taken
                // for a large one. Only one wrap is applied.
                if (realOffset3d > 180)
                {
                    realOffset3d = realOffset3d - 360;
                }
                if (realOffset3d < -180)
                {
                    realOffset3d = realOffset3d + 360;
                }
                if (Math.Abs(realOffset3d) > defect.angleOffMin)
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "角度偏移:" + realOffset3d.ToString();
                        var conMask = models[0].GetShapeModelContours(1);
                        HHomMat2D homMat2D = new HHomMat2D();
                        homMat2D.VectorAngleToRigid(0, 0, 0, rows[0], cols[0], angles[0]);
                        var trans1 = conMask.AffineTransContourXld(homMat2D);
                        var conToes = models[1].GetShapeModelContours(1);
                        HHomMat2D homMat2D2 = new HHomMat2D();
                        homMat2D2.VectorAngleToRigid(0, 0, 0, rowsT[0], colsT[0], anglesT[0]);
                        var trans2 = conToes.AffineTransContourXld(homMat2D2);
                        flawInfo.hXld = trans1.ConcatObj(trans2);
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                    }
                    return true;
                }
                // ProcTime is filled only on this path; the early returns leave it unset.
                defectData.ProcTime = timeCount.GetTime();
            }
            catch (Exception ex)
            {
                AppLog.Error("FindScratchesDefect Error:" + ex.ToString());
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Locates one chip with a shape model inside ConnColor and returns the largest piece of
        /// the matched outline that passes the size and rectangularity filters. It returns null
        /// when nothing is matched or nothing passes. preRegion receives the filled outline of the
        /// match, or null when there is no match.
        /// </summary>
        private HRegion CheckChip(HRegion ConnColor, HImage image, ChipLocInfo locaInfo, HShapeModel shape, out HRegion preRegion)
        {
            HRegion Result = null;
            preRegion = null;
            var chipImg = image.ReduceDomain(ConnColor);
            // The search starts at -25 degrees with an extent of 50 degrees, covering -25..+25.
            // MinScore is a percentage; one match is requested with overlap 0.1 and greediness
            // 0.9.
            chipImg.FindShapeModel(shape, new HTuple(-25).TupleRad(), new HTuple(50).TupleRad(),
   locaInfo.MinScore / 100d,
   1, 0.1, "least_squares", 0, 0.9,
   out HTuple row, out HTuple col, out HTuple angle, out HTuple score);
            if (row.TupleLength() > 0)
            {
                HXLDCont transCon;
                var findConToes = shape.GetShapeModelContours(1);
                HHomMat2D homMat2D = new HHomMat2D();
                // The model contours are moved from the model origin onto the match pose and then
                // filled to a region.
                homMat2D.VectorAngleToRigid(0, 0, 0, row[0], col[0], angle[0]);
                transCon = findConToes.AffineTransContourXld(homMat2D);
                preRegion = transCon.GenRegionContourXld("filled");
                // Opening with OpenValue breaks thin links in the outline before it is split into
                // connected pieces. Each piece is then judged on its own by its half-lengths and
                // by rectangularity from MinRecty up to 1.
                HRegion OpenIrregular = preRegion.OpeningCircle(locaInfo.OpenValue).Connection();
                OpenIrregular = OpenIrregular.SelectShape("rect2_len1", "and", locaInfo.Length1Down, locaInfo.Length1Up);
                OpenIrregular = OpenIrregular.SelectShape("rect2_len2", "and", locaInfo.Length2Down, locaInfo.Length2Up);
                OpenIrregular = OpenIrregular.SelectShape("rectangularity", "and", locaInfo.MinRecty, 1);
                if (OpenIrregular.CountObj() > 0)
                {
                    // Of the remaining pieces only the one with the largest area is kept; 70 is
                    // the percentage argument of SelectShapeStd.
                    Result = OpenIrregular.SelectShapeStd("max_area", 70);
                }
            }
            return Result;
        }
        #region OCR检测

        /// <summary>
        /// Reads the characters in the region with an MLP OCR classifier and compares the
        /// concatenated result with defect.strOCR. Found is set when the text differs or when no
        /// character region survives the filters. The returned bool is not set to true on any path.
        /// </summary>
        public bool FindOcrDefect(OcrInfo defect, HOCRMlp ocrHandle, TransInfo trans, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool ret = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // The rigid transform rotates by -MatchAngle around the match point (MatchRow,
                // MatchCol), so the text lies horizontal before thresholding. The region is
                // rotated the same way to stay aligned with the image.
                HHomMat2D m = new HHomMat2D();
                m.VectorAngleToRigid(trans.MatchRow, trans.MatchCol, trans.MatchAngle, trans.MatchRow, trans.MatchCol, 0);
                HImage image1 = image.AffineTransImage(m, "constant", "false");
                HRegion region1 = regionTrans.AffineTransRegion(m, "nearest_neighbor");

                HImage imageReduce = image1.ReduceDomain(region1);

                HRegion hThresh = imageReduce.Threshold(defect.threDown, defect.threUp);
                hThresh = hThresh.Connection();
                // rect2_len1 and rect2_len2 are half-lengths, so the configured full lengths are
                // halved. For example, rect2Length1Down 10 and rect2Length1Up 40 keep pieces whose
                // half-length is between 5 and 20.
                hThresh = hThresh.SelectShape(
                    "rect2_len1", "and", defect.rect2Length1Down / 2d, defect.rect2Length1Up / 2d);
                hThresh = hThresh.SelectShape("rect2_len2", "and", defect.rect2Length2Down / 2d, defect.rect2Length2Up / 2d);
                int CountRegion = hThresh.CountObj();
                if (CountRegion > 0)
                {
                    // Sorting by column on the first point puts the characters left to right
                    // before they are concatenated for the string comparison.
                    hThresh = hThresh.SortRegion("first_point", "true", "column");
                    // The grey values are inverted before classification; the character regions
                    // themselves are unchanged.
                    imageReduce = imageReduce.InvertImage();
                    HTuple confidence = new HTuple();
                    confidence.Dispose();
                    HTuple ocrChars = new HTuple();
                    ocrChars.Dispose();
                    // One class is returned per region, in region order, so the sorted order
                    // decides the character order of ocrR.
                    ocrChars = hThresh.DoOcrMultiClassMlp(imageReduce, ocrHandle, out confidence);
                    string ocrR = "";
                    for (int i = 0; i < ocrChars.TupleLength(); i++)
                    {
                        ocrR += ocrChars[i].S;
                    }
                    // The comparison is exact and case-sensitive, so any extra, missing or wrong
                    // character is a defect.
                    if (ocrR != defect.strOCR)
                    {
                        defectData.Found = true;
                        defectData.imgchannel = defect.imgchannel;
                        defectData.defectID = defect.defectID;
                        if (AppCfg.Cfg.showMode)
                        {
                            FlawInfo flawInfo = new FlawInfo();
                            flawInfo.desc = "字符错误:" + ocrR;
                            // m2 is the inverse of m: it rotates the character regions back by
                            // MatchAngle so the drawn flaw lines up with the original image.
                            HHomMat2D m2 = new HHomMat2D();
                            m2.VectorAngleToRigid(trans.MatchRow, trans.MatchCol, 0, trans.MatchRow, trans.MatchCol, trans.MatchAngle);
                            flawInfo.hRegion = hThresh.AffineTransRegion(m2, "nearest_neighbor");
                            flawInfo.CalFeatures();
                            flawInfo.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flawInfo);
                        }
                    }
                    AppLog.Debug("识别到字符：" + ocrR);

                }
                else
                {
                    // Finding no character region at all is also a defect; the flaw then shows the
                    // whole untransformed region.
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "未找到字符区域";
                        flawInfo.hRegion = regionTrans.Clone();
                        flawInfo.CalFeatures();
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                    }

                    defectData.imgchannel = defect.imgchannel;
                    defectData.defectID = defect.defectID;
                    defectData.Found = true;
                }
                hThresh.Dispose();
                hThresh = null;
                imageReduce.Dispose();
                imageReduce = null;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindGrayDefect Error:" + ex.ToString());
            }
            // ProcTime is written after the catch, so it is filled even when an exception was
            // logged.
            defectData.ProcTime = timeCount.GetTime();
            return ret;
        }

        #endregion

        #region 崩线检测

        /// <summary>
        /// Scans an edge across the region from many points along its long axis, then measures how
        /// far the found edge points stray from a straight reference line. A spread (largest minus
        /// smallest point-to-line distance) above minDistance sets Found. Returns true when no
        /// exception occurred, whether or not a defect was found.
        /// </summary>
        public bool FindCutWavesDefect(CutWavesInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool ret = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                // The region's oriented bounding box supplies the center, the long-axis direction
                // phi and the half-lengths used to lay out the scan.
                regionTrans.SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2);
                image.GetImageSize(out int width, out int height);
                // 黑到白 maps to HALCON's "positive" polarity, dark to light; any other value gives
                // "negative". 第一个 picks the first edge along each measure, and any other value the
                // last.
                var edgePolarity = defect.edgePolarity == EdgePolarity.黑到白 ? "positive" : "negative";
                var selectType = defect.selectType == SelectType.第一个 ? "first" : "last";

                HTuple scanArrowRow = new HTuple();
                HTuple scanArrowColumn = new HTuple();
                HTuple point1Row = new HTuple();
                HTuple point1Column = new HTuple();
                HTuple point2Row = new HTuple();
                HTuple point2Column = new HTuple();
                // The axis end points lie length1 from the center along phi. The row term is
                // subtracted for point1 because image rows grow downwards while phi is measured
                // counterclockwise.
                point1Row = row - length1 * new HTuple(phi).TupleSin();
                point1Column = column + length1 * new HTuple(phi).TupleCos();
                point2Row = row + length1 * new HTuple(phi).TupleSin();
                point2Column = column - length1 * new HTuple(phi).TupleCos();
                HRegion lineRegion = new HRegion();
                lineRegion.GenRegionLine(point1Row, point1Column, point2Row, point2Column);
                lineRegion.GetRegionPoints(out HTuple rows, out HTuple columns);
                // The measure rectangles are turned 90 degrees from the long axis, so each one
                // crosses the region and looks for the edge across it.
                double rad = phi - Math.PI / 2;
                // Every fifth pixel of the axis line is a scan position, which sets how dense the
                // edge points are.
                for (int i = 0; i < rows.TupleLength(); i += 5)
                {
                    HMeasure hMeasure = new HMeasure();
                    // Each measure rectangle has half-length length2, covering the region's short
                    // half-width, and a half-width of 3.
                    hMeasure.GenMeasureRectangle2(rows[i], columns[i], rad, length2, 3, width, height, "nearest_neighbor");
                    // The edge threshold starts at edgeThreUp and drops by edgeThreDec until an
                    // edge is found, and the first hit ends the loop. For example, Up 60, Down 20
                    // and Dec 10 try 60, 50, 40 and 30 but never 20; a position with no edge at
                    // any of these adds no point.
                    for (double thre = defect.edgeThreUp; thre > defect.edgeThreDown; thre -= defect.edgeThreDec)
                    {
                        // Sigma 1 smooths the profile. Only the edge chosen by selectType is
                        // returned, so each scan position adds at most one point.
                        hMeasure.MeasurePos(image, 1, thre, edgePolarity, selectType, out HTuple rowe, out HTuple cole, out _, out _);
                        if (rowe.TupleLength() > 0)
                        {
                            scanArrowRow = scanArrowRow.TupleConcat(rowe);
                            scanArrowColumn = scanArrowColumn.TupleConcat(cole);
                            rowe?.Dispose();
                            cole?.Dispose();
                            break;
                        }
                    }

                    hMeasure?.Dispose();
                }
                int scanCount = scanArrowRow.TupleLength();
                if (scanCount > 0)
                {

                    // With isFit, the reference line is fitted to the edge points themselves and
                    // replaces the long-axis line; the fit uses tukey weighting, all points, five
                    // iterations and a clipping factor of 2. Otherwise the axis line from above is
                    // used.
                    if (defect.isFit)
                    {
                        HXLDCont edgeContours = new HXLDCont();
                        edgeContours.GenContourPolygonXld(scanArrowRow, scanArrowColumn);
                        edgeContours.FitLineContourXld("tukey", -1, 0, 5, 2,
                out point1Row, out point1Column, out point2Row, out point2Column, out _, out _, out _);

                    }

                    // DistancePl gives unsigned distances, so the spread measures how uneven the
                    // edge is relative to the line. For example, distances from 1.2 to 4.0 give a
                    // range of 2.8, which is a defect when minDistance is 2.
                    HTuple distance = HMisc.DistancePl(scanArrowRow, scanArrowColumn, point1Row, point1Column, point2Row, point2Column);
                    double maxD = distance.TupleMax().D;
                    double minD = distance.TupleMin().D;
                    double rangeD = maxD - minD;
                    HRegion line = new HRegion();
                    HRegion polyline = new HRegion();
                    if (rangeD > defect.minDistance)
                    {
                        if (AppCfg.Cfg.showMode)
                        {
                            line.GenRegionLine(point1Row, point1Column, point2Row, point2Column);
                            // The edge points are joined as a polygon and shown next to the
                            // reference line.
                            polyline.GenRegionPolygon(scanArrowRow, scanArrowColumn);
                            FlawInfo flawInfo = new FlawInfo();
                            flawInfo.desc = $"高低差错误，max:{maxD},min:{minD},distance:{Math.Round(rangeD, 1)}";
                            flawInfo.hRegion = line.ConcatObj(polyline);
                            flawInfo.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flawInfo);
                        }

                        defectData.Found = true;
                    }
                    line?.Dispose();
                    polyline?.Dispose();
                }
                // Reaching this line counts as a successful run, whether or not a defect or any
                // edge point was found.
                ret = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindGrayDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return ret;
        }

        #endregion
        #region 侧面崩缺检测

        /// <summary>
        /// Segments an outer part and, inside it, a second target by two grey-value ranges. It then
        /// checks the target's centroid distance to each side of the outer part's bounding box, and
        /// the box's width and height, against min/max limits. Pixel measures are converted with
        /// SizeKValue * px + SizeBValue and rounded to two decimals. Any value out of range records
        /// a flaw in every mode and sets Found; true is returned when no exception occurred.
        /// </summary>
        public bool FindChip2EdgeDefect(ChipToEdgeInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            bool ret = false;
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            defectData = new DefectData();
            try
            {
                HImage imageReduced = image.ReduceDomain(regionTrans);
                var edgeThre = imageReduced.Threshold(defect.edgeThreDown, defect.edgeThreUp);
                //形态学闭运算 并提取目标
                var edgeConn = edgeThre.Connection();
                // Opening and then closing with a radius of 3.5 removes small specks and then
                // fills small gaps, before the pieces are split again.
                var edgeOpening = edgeConn.OpeningCircle(3.5);
                var edgeClosing = edgeOpening.ClosingCircle(3.5);
                var edgeConn2 = edgeClosing.Connection();
                // The largest connected piece is taken as the outer part, and its axis-parallel
                // bounding box gives the four reference edges.
                var hMaxRegion = edgeConn2.SelectShapeStd("max_area", 70);
                hMaxRegion.SmallestRectangle1(out int edgeRow1, out int edgeCol1, out int edgeRow2, out int edgeCol2);
                if (AppCfg.Cfg.showMode)
                {
                    PreFlawInfo preFlawInfo = new PreFlawInfo();
                    preFlawInfo = new PreFlawInfo();
                    preFlawInfo.desc = "蓝";
                    preFlawInfo.hRegion = hMaxRegion.Clone();
                    preFlawInfo.CalFeatures();
                    preFlawInfo.imgChannel = defect.imgchannel;
                    preFlawInfo.area_rate = 1;
                    defectData.preFlawInfos.Add(preFlawInfo);
                }
                imageReduced.Dispose();
                // The second threshold runs only inside the outer part, using the chip range. Each
                // old intermediate is released before it is replaced.
                imageReduced = image.ReduceDomain(hMaxRegion);
                edgeThre.Dispose();
                edgeThre = imageReduced.Threshold(defect.chipThreDown, defect.chipThreUp);
                edgeConn.Dispose();
                edgeConn = edgeThre.Connection();
                edgeOpening.Dispose();
                edgeOpening = edgeConn.OpeningCircle(3.5);
                edgeClosing.Dispose();
                edgeClosing = edgeOpening.ClosingCircle(3.5);
                edgeConn2.Dispose();
                edgeConn2 = edgeClosing.Connection();
                hMaxRegion.Dispose();
                // All pieces with an area of at least areaMin are kept and merged, so the centroid
                // below belongs to all of them together.
                hMaxRegion = edgeConn2.SelectShape("area", "and", defect.areaMin, double.MaxValue);
                var unitRegion = hMaxRegion.Union1();
                // Only a non-empty selection is measured; the non-short-circuit & evaluates both
                // operands.
                if (unitRegion.IsInitialized() & hMaxRegion.CountObj() > 0)
                {
                    // Each side distance runs from the merged target's centroid to a line through
                    // two corners of the reference box. The left side is the vertical line at
                    // edgeCol1, so DistanceLeft is |fCol - edgeCol1| before scaling; for example,
                    // 250 px with K 0.01 and B 0 gives 2.5.
                    var area = unitRegion.AreaCenter(out double fRow, out double fCol);
                    defectData.edgeData.DistanceLeft = Math.Round(HMisc.DistancePl(fRow, fCol, edgeRow1, edgeCol1, edgeRow2, edgeCol1) * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.edgeData.DistanceTop = Math.Round(HMisc.DistancePl(fRow, fCol, edgeRow1, edgeCol1, edgeRow1, edgeCol2) * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.edgeData.DistanceRight = Math.Round(HMisc.DistancePl(fRow, fCol, edgeRow1, edgeCol2, edgeRow2, edgeCol2) * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.edgeData.DistanceBottom = Math.Round(HMisc.DistancePl(fRow, fCol, edgeRow2, edgeCol1, edgeRow2, edgeCol2) * defect.SizeKValue + defect.SizeBValue, 2);
                    // Width and height come from the outer part's bounding box, found in the first
                    // pass, not from the merged target.
                    defectData.edgeData.ChipWidth = Math.Round((edgeCol2 - edgeCol1) * defect.SizeKValue + defect.SizeBValue, 2);
                    defectData.edgeData.ChipHeight = Math.Round((edgeRow2 - edgeRow1) * defect.SizeKValue + defect.SizeBValue, 2);
                    if (AppCfg.Cfg.showMode)
                    {
                        PreFlawInfo preFlawInfo = new PreFlawInfo();
                        preFlawInfo = new PreFlawInfo();
                        preFlawInfo.desc = "蓝";
                        preFlawInfo.hRegion = unitRegion.Clone();
                        preFlawInfo.CalFeatures();
                        preFlawInfo.imgChannel = defect.imgchannel;
                        preFlawInfo.area_rate = 1;
                        defectData.preFlawInfos.Add(preFlawInfo);
                    }
                    // Each of the six values must lie within its min and max limits, inclusive,
                    // and one value out of range is enough to record the flaw.
                    if (defectData.edgeData.DistanceLeft < defect.leftMin || defectData.edgeData.DistanceLeft > defect.leftMax || defectData.edgeData.DistanceTop < defect.topMin || defectData.edgeData.DistanceTop > defect.topMax || defectData.edgeData.DistanceRight < defect.rightMin || defectData.edgeData.DistanceRight > defect.rightMax || defectData.edgeData.DistanceBottom < defect.bottomMin || defectData.edgeData.DistanceBottom > defect.bottomMax || defectData.edgeData.ChipWidth < defect.widthMin || defectData.edgeData.ChipWidth > defect.widthMax || defectData.edgeData.ChipHeight < defect.heightMin || defectData.edgeData.ChipHeight > defect.heightMax)
                    {

                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = $"尺寸错误,left:{defectData.edgeData.DistanceLeft},top:{defectData.edgeData.DistanceTop},right:{defectData.edgeData.DistanceRight}bottom:{defectData.edgeData.DistanceBottom},width:{defectData.edgeData.ChipWidth},height:{defectData.edgeData.ChipHeight}";
                        flawInfo.hRegion = hMaxRegion.ConcatObj(unitRegion);
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);

                        defectData.Found = true;
                    }
                }

                imageReduced.Dispose();
                edgeThre.Dispose();
                edgeConn.Dispose();
                edgeOpening.Dispose();
                edgeClosing.Dispose();
                edgeConn2.Dispose();
                hMaxRegion.Dispose();
                unitRegion.Dispose();

                ret = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindChip2EdgeDefect Error:" + ex.ToString());
            }
            defectData.ProcTime = timeCount.GetTime();
            return ret;
        }
        #endregion
    }
}
