/*
 * Measures one dimension in a matched image and flags it when the calibrated value falls outside
 * configured limits. The taught ROI is split into connected pieces and moved into the current
 * image by the rigid pose of one or two match results. MeaShapeType then picks the method: a
 * fitted circle's diameter, the length or width of a rotated bounding rectangle, the distance
 * between two edges found by 1-D measure profiles or by thresholding, or the angle between two
 * fitted edge lines. Results go into DefectData, display objects are added only when
 * AppCfg.Cfg.showMode is on, and regionOut returns the transformed ROIs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;

namespace Brivono.Algorithm.CSP
{
    public partial class DefectTool
    {
        /// <summary>
        /// 静态检测
        /// </summary>
        public bool FindMeasureDefect(TransInfo transData, TransInfo transData2, MeasureInfo defect, HRegion regionTrans,
            List<HImage> images, out HRegion regionOut, out DefectData defectData, List<HImage> spaceImages = null)
        {
            // Stays false unless a branch completes its measurement. Unmatched MeaShapeType
            // values, wrong piece counts, the early returns in the angle branch and exceptions
            // thrown before completion all leave it false.
            bool result = false;
            // The elapsed reading from timeCount goes into defectData.ProcTime after the try
            // block, so it also covers the exception path. The two early returns in the angle
            // branch leave before that point.
            TimeCount timeCount = new TimeCount();
            timeCount.Reset();
            // Both out parameters are assigned up front so the caller receives objects even if an
            // exception fires. regionOut is replaced below once the ROIs have been transformed.
            regionOut = new HRegion();
            defectData = new DefectData();

            try
            {
                // Connection splits the taught ROI into its separate pieces. num, their count,
                // decides which branches run: the parallel-edge mode needs exactly one or two
                // pieces, and the angle mode exactly two. Pieces are transformed as separate
                // objects and merged only for regionOut.
                HRegion connection = regionTrans.Connection();//获取连通域之后，将每个连通域做一次变换，然后再合并起来。
                int num = connection.CountObj();

                HHomMat2D hom2D = new HHomMat2D();
                // Rigid transform that carries the taught model pose (ModelRow, ModelCol,
                // ModelAngle) onto the found pose. For example, model (100, 100, 0) and match
                // (110, 95, 0.1) rotate the ROI by 0.1 rad about the model point and shift it by
                // 10 rows and -5 columns.
                hom2D.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, 
                    transData.MatchRow, transData.MatchCol, transData.MatchAngle);//置初始化变换
                // Moves every piece with the first pose; nearest-neighbour keeps region pixels on
                // the integer grid. The circle, rectangle and angle branches use this tuple. The
                // parallel-edge branches instead re-sort the untransformed pieces and transform
                // them one at a time.
                HRegion regionAffineTrans = connection.AffineTransRegion(hom2D, "nearest_neighbor");

                // Second rigid pose from transData2. It is applied only to the second edge ROI in
                // the parallel-edge branches, so that edge can follow a separate match result.
                HHomMat2D hom2D2 = new HHomMat2D();
                hom2D2.VectorAngleToRigid(transData2.ModelRow, transData2.ModelCol, transData2.ModelAngle,
                    transData2.MatchRow, transData2.MatchCol, transData2.MatchAngle);//置初始化变换

                // By default the caller gets all transformed pieces merged into one region. The
                // parallel-edge branch replaces this with the individually transformed ROIs it
                // actually used.
                regionOut = regionAffineTrans.Union1();
                // The display colour is copied from the defect settings before branching, so every
                // mode carries it.
                defectData.meaData.Color = defect.ShowColor;

                // Circle diameter: threshold the first transformed piece in images[0], smooth the
                // blob, fit a circle to its outline and compare twice the radius with the limits.
                // With no pieces nothing is measured and false is returned.
                if (defect.MeaType == MeaShapeType.圆直径)
                {
                    if (num > 0)
                    {
                        // Only the first object from Connection is used, even if the ROI has
                        // several pieces.
                        HRegion regionObject = regionAffineTrans.SelectObj(1); //圆直径只取一个对象
                        // Restricting the image domain to the piece confines the threshold to that
                        // ROI.
                        HImage reducedImg = images[0].ReduceDomain(regionObject);//reduce矩阵内为搜索范围
                        // Keeps pixels whose gray value lies between ThreDown and ThreUp, both
                        // inclusive.
                        HRegion threshold = reducedImg.Threshold(defect.ThreDown, defect.ThreUp);//灰度阙值
                        // Closing with a 3.5-pixel circle first bridges small gaps. Opening with
                        // the same radius then removes thin spurs and specks, so the outline is
                        // steadier for the fit.
                        threshold = threshold.ClosingCircle(3.5).OpeningCircle(3.5); //先闭操作，目的是连接断裂的部分，然后再开操作
                        threshold = threshold.Connection();
                        // Keeps only the largest-area component, so stray blobs inside the ROI do
                        // not disturb the circle fit.
                        threshold = threshold.SelectShapeStd("max_area", 70d);//最大对象
                        // 'border' traces the blob outline along its pixel borders; this contour
                        // is the input of the circle fit.
                        HXLDCont xld = threshold.GenContourRegionXld("border");
                        // Robust geometric Tukey fit over all contour points (-1), with 3 outlier
                        // iterations and clipping factor 2. Only the radius is kept; the centre,
                        // arc angles and point order are discarded.
                        xld.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2, out double _, out double _, out double Radius, out double _, out double _, out string _);

                        // Display only: a copy of the blob is stored as a preview, so the caller
                        // can show what was measured even when the value passes.
                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo info = new PreFlawInfo();
                            info.desc = "静态";
                            info.hRegion = threshold.Clone();
                            info.CalFeatures();
                            info.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(info);
                        }

                        // Diameter in pixels, rounded to two decimals. For example, a fitted
                        // radius of 52.347 gives 104.69.
                        defectData.PixelValue = Math.Round(Radius * 2, 2);
                        // Linear pixel-to-real calibration. For example, 104.69 px with SizeKValue
                        // 0.01 and SizeBValue 0.05 gives 1.0969.
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                        // A value outside the limits is a defect; a value equal to either bound
                        // passes. Unlike the parallel-edge branch, isOk is not consulted here, and
                        // this branch only ever sets Found to true.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo info = new FlawInfo();
                                info.desc = "圆直径";
                                info.hRegion = threshold.Clone();
                                info.CalFeatures();
                                info.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(info);
                            }
                        }

                        // meaData mirrors the numbers and carries the blob for display, whether or
                        // not the value passed.
                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        // Display anchor placed 20 pixels above and to the left of the blob's
                        // centroid.
                        defectData.meaData.Row = threshold.Row - 20;
                        defectData.meaData.Col = threshold.Column - 20;
                        defectData.meaData.hObjects.Add(threshold.Clone());
                        // The blob is released only after its clones have been handed to the
                        // display lists. result turns true only once the whole measurement has
                        // run.
                        threshold?.Dispose();
                        result = true;
                    }
                }
                else if (defect.MeaType == MeaShapeType.平行边距离)
                {
                    // Parallel-edge distance expects one ROI piece when SingleRegion is set (both
                    // edges searched in the same piece) and two pieces otherwise.
                    var count = defect.SingleRegion ? 1 : 2;
                    // Any other piece count skips the measurement, leaving result false and
                    // nothing flagged.
                    if (num == count)//只有一个区域时也可以实现功能
                    {
                        // Measure handles need the image size. The size of images[0] is also used
                        // for the handles that read imgs[1].
                        images[0].GetImageSize(out int Width, out int Height);
                        var imgs = images;
                        // regionOut is rebuilt as an empty region, so it ends up holding only the
                        // ROIs transformed below, appended as separate objects.
                        regionOut?.Dispose();
                        regionOut = new HRegion();
                        regionOut.GenEmptyRegion();

                        // Horizontal edges: pieces are ordered top to bottom. Profiles sampled
                        // along each ROI's long axis run across it, so each profile crosses the
                        // edge once.
                        if (defect.EdgeDir == EdgeDir.水平)
                        {
                            HXLDCont regionLines=null;
                            regionAffineTrans?.Dispose();
                            // Re-sorting the untransformed pieces by the row of their first point
                            // makes object 1 the upper ROI, independent of Connection's order.
                            // Each piece is transformed separately below, so the two edges can use
                            // different poses.
                            regionAffineTrans = connection.SortRegion("first_point", "true", "row");
                            connection?.Dispose();                    
                            // hv_Rows/hv_Cols collect one edge point per successful profile of the
                            // first, line-fitted edge.
                            HTuple hv_Rows = new HTuple(); HTuple hv_Cols = new HTuple();

                            HTuple Column2;
                            double Row1;
                            double Column1;
                            double Length1;
                            double Length2;
                            double Phi;

                            // n picks the piece and m the image for the line-fitted edge. With
                            // useThre and EdgeStd.第二条边 the roles swap: this edge comes from piece
                            // 2 on imgs[1], and the threshold later works on piece 1 in imgs[0].
                            int n = 1;
                            int m = 0;
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                m = 1;
                                n = 2;
                            }

                            // The chosen piece is moved with the first pose. Its rotated bounding
                            // rectangle defines the scan line, and the moved ROI is appended to
                            // regionOut.
                            HRegion tempRegion = regionAffineTrans.SelectObj(n);
                            HRegion rectTrans = tempRegion.AffineTransRegion(hom2D, "nearest_neighbor");
                            // Row1/Column1 is the rectangle centre and Phi the angle of its long
                            // axis. Length1 and Length2 are the half-length and half-width.
                            rectTrans.SmallestRectangle2(out Row1, out Column1, out Phi, out Length1, out Length2);
                            tempRegion?.Dispose();
                            tempRegion = regionOut.ConcatObj(rectTrans);
                            regionOut?.Dispose();
                            regionOut = tempRegion.Clone();
                            rectTrans?.Dispose();
                            tempRegion.Clone();
                            // End points of the centre line along the long axis (x is a row, y a
                            // column); the direction for angle Phi is (-sin Phi, cos Phi) in
                            // row/column. For example, centre (100, 200), Phi 0 and Length1 50
                            // give (100, 250) and (100, 150).
                            double x1 = Row1 - Length1 * new HTuple(Phi).TupleSin();
                            double y1 = Column1 + Length1 * new HTuple(Phi).TupleCos();
                            double x2 = Row1 + Length1 * new HTuple(Phi).TupleSin();
                            double y2 = Column1 - Length1 * new HTuple(Phi).TupleCos();

                            HRegion region = new HRegion();
                            // The line is rasterised so every pixel on it can serve as a profile
                            // centre.
                            region.GenRegionLine(x1, y1, x2, y2);
                            HTuple Row, Column;
                            region.GetRegionPoints(out Row, out Column);
                            HTuple lineRows = new HTuple(); HTuple lineCols = new HTuple();
                            // Points are reordered by column so sampling runs left to right along
                            // the horizontal line. Each point's row follows its column through the
                            // sort index.
                            HTuple tupleIndex = Column.TupleSortIndex();
                            for (int i = 0; i < Column.TupleLength(); i++)
                            {
                                lineRows.Append(Row[tupleIndex[i].I].I);
                            }
                            lineCols = Column.TupleSort();
                            // The raw raster tuples are released once the sorted copies exist.
                            Row?.Dispose(); Column?.Dispose(); tupleIndex?.Dispose();

                            // Profile direction perpendicular to the long axis. For a horizontal
                            // ROI Phi is near 0, so angle1 is near -pi/2, which points down the
                            // rows; 'first' then means the upper-most qualifying edge.
                            var angle1 = Phi - Math.PI / 2;
                            string transition1 = "";
                            // Polarity maps to MeasurePos transitions: 白到黑 selects 'negative'
                            // (bright to dark along the profile), and anything else selects
                            // 'positive'.
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                transition1 = "negative";
                            }
                            else
                            {
                                transition1 = "positive";
                            }
                            // When the swapped roles make this the second edge, EdgePola2 replaces
                            // EdgePola1.
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                if (defect.EdgePola2 == EdgePolarity.白到黑)
                                {
                                    transition1 = "negative";
                                }
                                else
                                {
                                    transition1 = "positive";
                                }
                            }
                            string select1 = "";
                            // 'first' or 'last' chooses which qualifying edge along each profile
                            // is returned, so at most one point comes from each profile.
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                select1 = "first";
                            }
                            else
                            {
                                select1 = "last";
                            }
                            // Same override for the selection: SeleType2 applies when the roles
                            // are swapped.
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                if (defect.SeleType2 == SelectType.第一个)
                                {
                                    select1 = "first";
                                }
                                else
                                {
                                    select1 = "last";
                                }
                            }
                            int k = 0;
                            // One profile every 5 line pixels. For example, a 101-pixel line gives
                            // profiles at indices 0, 5, ..., 100, which is 21 profiles.
                            for (int i = 0; i < lineRows.TupleLength(); i = i + 5)
                            {
                                HMeasure hm = new HMeasure();
                                // Measure rectangle centred on the line pixel and turned to
                                // angle1. Its half-length Length2 spans the ROI's whole short
                                // side; its half-width of 5 pixels is averaged across the profile.
                                hm.GenMeasureRectangle2(lineRows[i], lineCols[i], angle1, Length2, 5, Width, Height, "nearest_neighbor");
                                HTuple amplitude, distance1;
                                if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                                {
                                    // Sigma 1 smooths the profile, and edges weaker than the
                                    // threshold are ignored. EdgeThre2 is used when the roles are
                                    // swapped, otherwise EdgeThre1.
                                    hm.MeasurePos(imgs[m], 1, defect.EdgeThre2, transition1, select1, out Row, out Column2, out amplitude, out distance1);
                                }
                                else
                                {
                                    hm.MeasurePos(imgs[m], 1, defect.EdgeThre1, transition1, select1, out Row, out Column2, out amplitude, out distance1);
                                }
                                // Profiles with no edge are skipped. k counts only hits, so
                                // hv_Rows/hv_Cols stay dense with no gaps.
                                if (Row.TupleLength() > 0)
                                {
                                    hv_Rows[k] = Row[0];
                                    hv_Cols[k] = Column2[0];
                                    k++;
                                }
                                hm?.Dispose();
                                Column2?.Dispose();
                                amplitude?.Dispose();
                                distance1?.Dispose();
                            }
                            // The edge is accepted only with strictly more than MinPointCount
                            // points; MinPointCount 3 needs at least 4 hits. Otherwise regionLines
                            // stays null and the edge counts as missing.
                            if (hv_Rows.TupleLength() > defect.MinPointCount)
                            {
                                regionLines = new HXLDCont();
                                // The hits form an open polyline contour, which is the input of
                                // the later robust line fit.
                                regionLines.GenContourPolygonXld(hv_Rows, hv_Cols);
                                if (AppCfg.Cfg.showMode)
                                {
                                    HRegion tRegion = new HRegion();
                                    tRegion.GenEmptyRegion();
                                    tRegion.GenRegionPolygon(hv_Rows, hv_Cols);
                                    // Display only: the polygon through the hits is previewed. Its
                                    // centroid, shifted 20 pixels up and left, becomes meaData's
                                    // anchor.
                                    defectData.meaData.Row = tRegion.Row - 20;
                                    defectData.meaData.Col = tRegion.Column - 20;
                                    defectData.meaData.hObjects.Add(tRegion.Clone());
                                    PreFlawInfo info = new PreFlawInfo();
                                    info.desc = "静态";
                                    info.hRegion = tRegion;
                                    info.CalFeatures();
                                    info.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(info);
                                }
                            }


                            HXLDCont resultLines = null;
                            HTuple hv_Rows2 = new HTuple(); HTuple hv_Cols2 = new HTuple();
                            // Defaults for the second edge are piece 2 on imgs[1]. SingleRegion
                            // points it at piece 1, so both edges are searched in the same ROI.
                            int num2 = 2;
                            int m2 = 1;
                            if (defect.SingleRegion)
                            {
                                num2 = 1;
                            }

                            // Without useThre the second edge is also found with measure profiles
                            // and both edges are fitted as lines. The else branch instead compares
                            // the first line with a thresholded blob.
                            if (!defect.useThre)
                            {
                                // The second piece follows the second pose hom2D2, so two
                                // separately matched features can be measured against each other.
                                HRegion tempRegion2 = regionAffineTrans.SelectObj(num2);
                                HRegion rectTrans2 = tempRegion2.AffineTransRegion(hom2D2, "nearest_neighbor");
                                // Rectangle of the moved second ROI. Its centre, angle and
                                // half-lengths build the second scan line exactly as for the first
                                // edge.
                                rectTrans2.SmallestRectangle2(out double Row1_, out double Column1_, out double Phi_, out double Length1_, out double Length2_);
                                tempRegion2?.Dispose();
                                tempRegion2 = regionOut.ConcatObj(rectTrans2);
                                regionOut?.Dispose();
                                regionOut = tempRegion2.Clone();
                                rectTrans2?.Dispose();
                                tempRegion2?.Dispose();
                                double x1_ = Row1_ - Length1_ * new HTuple(Phi_).TupleSin();
                                double y1_ = Column1_ + Length1_ * new HTuple(Phi_).TupleCos();
                                double x2_ = Row1_ + Length1_ * new HTuple(Phi_).TupleSin();
                                double y2_ = Column1_ - Length1_ * new HTuple(Phi_).TupleCos();

                                HRegion region_ = new HRegion();
                                region_.GenRegionLine(x1_, y1_, x2_, y2_);
                                HTuple Row_, Column_;
                                region_.GetRegionPoints(out Row_, out Column_);
                                // Column sort again, so the second edge is also sampled left to
                                // right.
                                HTuple lineRows2 = new HTuple(); HTuple lineCols2 = new HTuple();
                                HTuple tupleIndex2 = Column_.TupleSortIndex();
                                for (int i = 0; i < Column_.TupleLength(); i++)
                                {
                                    lineRows2.Append(Row_[tupleIndex2[i].I].I);
                                }
                                lineCols2 = Column_.TupleSort();
                                Row_?.Dispose(); Column_?.Dispose(); tupleIndex2?.Dispose();

                                // Same perpendicular, downward-pointing profile direction as the
                                // first edge, taken from this ROI's own angle.
                                var angle2 = Phi_ - Math.PI / 2;
                                string transition2 = "";
                                // The second edge always uses EdgePola2 and SeleType2 here.
                                if (defect.EdgePola2 == EdgePolarity.白到黑)
                                {
                                    transition2 = "negative";
                                }
                                else
                                {
                                    transition2 = "positive";
                                }
                                string select2 = "";
                                if (defect.SeleType2 == SelectType.第一个)
                                {
                                    select2 = "first";
                                }
                                else
                                {
                                    select2 = "last";
                                }
                                int k2 = 0;
                                for (int i = 0; i < lineRows2.TupleLength(); i = i + 5)
                                {
                                    HMeasure hm = new HMeasure();
                                    hm.GenMeasureRectangle2(lineRows2[i], lineCols2[i], angle2, Length2_, 5, Width, Height, "nearest_neighbor");
                                    // Second-edge profiles run on imgs[m2] with EdgeThre2, keeping
                                    // at most one point per profile.
                                    hm.MeasurePos(imgs[m2], 1, defect.EdgeThre2, transition2, select2, out var Row2_, out var Column2_, out var amplitude, out var distance1);
                                    if (Row2_.TupleLength() > 0)
                                    {
                                        hv_Rows2[k2] = Row2_[0];
                                        hv_Cols2[k2] = Column2_[0];
                                        k2++;
                                    }
                                    hm?.Dispose();
                                    Column2_?.Dispose();
                                    amplitude?.Dispose();
                                    distance1?.Dispose();
                                }

                                // Same strict MinPointCount rule as the first edge; failing it
                                // leaves resultLines null.
                                if (hv_Rows2.TupleLength() > defect.MinPointCount)
                                {
                                    resultLines = new HXLDCont();
                                    resultLines.GenContourPolygonXld(hv_Rows2, hv_Cols2);
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion tRegion = new HRegion();
                                        tRegion.GenEmptyRegion();
                                        tRegion.GenRegionPolygon(hv_Rows2, hv_Cols2);
                                        defectData.meaData.hObjects.Add(tRegion.Clone());
                                        PreFlawInfo info = new PreFlawInfo();
                                        info.desc = "静态";
                                        info.hRegion = tRegion;
                                        info.CalFeatures();
                                        info.imgChannel = defect.imgchannel;
                                        defectData.preFlawInfos.Add(info);
                                    }
                                }

                                // Both edges need enough points. If either is missing, the else
                                // branch reports a missing edge unless isOk is set.
                                if (regionLines != null && resultLines != null)//找到了两条边
                                {
                                    // Tukey-weighted line fit over all points (-1) with no end
                                    // clipping, 5 outlier iterations and clipping factor 2. It
                                    // outputs the fitted segment's end points, its normal and its
                                    // distance from the origin.
                                    regionLines.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row11, out double Column11, out double Row21, out double Column21, out double Nr1, out double Nc1, out double Dist1);
                                    resultLines.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row11_, out double Column11_, out double Row21_, out double Column21_, out double Nr1_, out double Nc1_, out double Dist1_);
                                    double dist1 = 0;
                                    double dist2 = 0;
                                    // DistanceSl measures a segment against an infinite line. With
                                    // EdgeStd.第一条边 the first edge is the reference line and the
                                    // second edge's segment is measured to it; otherwise it is the
                                    // other way round. dist1 and dist2 are the segment's smallest
                                    // and largest distances to that line.
                                    if (defect.EdgeStd == EdgeStd.第一条边)
                                    {
                                        HMisc.DistanceSl(Row11_, Column11_, Row21_, Column21_, Row11, Column11, Row21, Column21, out dist1, out dist2);
                                    }
                                    else
                                    {
                                        HMisc.DistanceSl(Row11, Column11, Row21, Column21, Row11_, Column11_, Row21_, Column21_, out dist1, out dist2);
                                    }
                                    // DisStd picks the reported value. Segment distances 10.2 and
                                    // 10.8 give 10.5 for 平均值, 10.2 for 最小值 and 10.8 for 最大值. Any
                                    // other DisStd leaves PixelValue as it was.
                                    if (defect.DisStd == DisStd.平均值)
                                    {
                                        defectData.PixelValue = (dist1 + dist2) / 2.0;
                                    }
                                    else if (defect.DisStd == DisStd.最小值)
                                    {
                                        defectData.PixelValue = dist1;
                                    }
                                    else if (defect.DisStd == DisStd.最大值)
                                    {
                                        defectData.PixelValue = dist2;
                                    }
                                    // Calibrated distance: 10.5 px with SizeKValue 0.02 and
                                    // SizeBValue 0 gives 0.21. This horizontal path does not round
                                    // PixelValue.
                                    defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                    // isOk suppresses the out-of-range verdict. The value is still
                                    // computed and reported, but Found is not set to true.
                                    if ((defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp) && !defect.isOk)
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            // The failure text carries the calibrated value with
                                            // two decimals; the flaw region is the pair of fitted
                                            // lines.
                                            info.desc = "平行边距离:" + defectData.RealValue.ToString("F2");
                                            HRegion re1 = new HRegion();
                                            re1.GenRegionLine(Row11, Column11, Row21, Column21);
                                            HRegion re2 = new HRegion();
                                            re2.GenRegionLine(Row11_, Column11_, Row21_, Column21_);
                                            info.hRegion = re1.ConcatObj(re2);
                                            info.CalFeatures();
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                            re1?.Dispose();
                                            re2?.Dispose();
                                        }
                                    }
                                    // Display only: earlier preview objects in meaData are cleared
                                    // and replaced by the two fitted lines, so the final display
                                    // shows only what the distance came from.
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion r1 = new HRegion();
                                        r1.GenRegionLine(Row11, Column11, Row21, Column21);
                                        HRegion r2 = new HRegion();
                                        r2.GenRegionLine(Row11_, Column11_, Row21_, Column21_);
                                        defectData.meaData.hObjects.Clear();
                                        defectData.meaData.hObjects.Add(r1.ConcatObj(r2));
                                        r1?.Dispose();
                                        r2?.Dispose();
                                    }
                                    defectData.meaData.PixelValue = defectData.PixelValue;
                                    defectData.meaData.RealValue = defectData.RealValue;
                                    result = true;
                                }
                                else
                                {
                                    // An edge was not found. With isOk the check passes with
                                    // zeroed values; otherwise Found flags a missing edge. result
                                    // stays false either way.
                                    if (defect.isOk)
                                    {
                                        defectData.Found = false;
                                        defectData.PixelValue = 0;
                                        defectData.RealValue = 0;
                                    }
                                    else
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边缺失";
                                            // No geometry exists for a missing edge, so the flaw
                                            // carries a null region and CalFeatures is not called.
                                            info.hRegion = null;
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                        }
                                    }
                                }
                            }
                            else//检测二值化结果的平行边
                            {
                                // Threshold mode: the second side is a blob found by thresholding
                                // a ROI. With EdgeStd.第二条边 the threshold uses piece 1 in imgs[0],
                                // the counterpart of the swap made for n and m above.
                                if (defect.EdgeStd == EdgeStd.第二条边)
                                {
                                    num2 = 1;
                                    m2 = 0;
                                }
                                // The threshold ROI is moved with the second pose and appended to
                                // regionOut. No rectangle or scan line is needed on this side.
                                HRegion tempRegion2 = regionAffineTrans.SelectObj(num2);
                                HRegion rectTrans2 = tempRegion2.AffineTransRegion(hom2D2, "nearest_neighbor");
                                tempRegion2?.Dispose();
                                tempRegion2 = regionOut.ConcatObj(rectTrans2);
                                regionOut?.Dispose();
                                regionOut = tempRegion2.Clone();
                                tempRegion2?.Dispose();

                                // Gray values between threDown and threUp inside the transformed
                                // ROI form the candidate blob.
                                HRegion threshold = imgs[m2].ReduceDomain(rectTrans2).Threshold(defect.threDown, defect.threUp);
                                // Optional opening with radius threOpening removes small specks;
                                // zero or less skips it.
                                if (defect.threOpening > 0)
                                {
                                    var tTemp = threshold.OpeningCircle(defect.threOpening);
                                    threshold?.Dispose();
                                    threshold = tTemp;
                                }
                                // Optional closing with radius threClosing fills small gaps. It
                                // runs after the opening.
                                if (defect.threClosing > 0)
                                {
                                    var tTemp = threshold.ClosingCircle(defect.threClosing);
                                    threshold?.Dispose();
                                    threshold = tTemp;
                                }
                                // With threArea above zero, only components of at least threArea
                                // pixels survive and are merged back. If none survive, the region
                                // is empty and the edge counts as missing.
                                if (defect.threArea > 0)
                                {
                                    var tTemp = threshold.Connection();
                                    var tTemp2 = tTemp.SelectShape("area", "and", defect.threArea, double.MaxValue);
                                    tTemp?.Dispose();
                                    threshold?.Dispose();
                                    threshold = tTemp2.Union1();
                                }
                                // Display-only preview of the blob when it is non-empty.
                                if (threshold != null && threshold.Area.I > 0)
                                {
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        defectData.meaData.hObjects.Add(threshold.Clone());
                                        PreFlawInfo info = new PreFlawInfo();
                                        info.desc = "静态";
                                        info.hRegion = threshold.Clone();
                                        info.CalFeatures();
                                        info.imgChannel = defect.imgchannel;
                                        defectData.preFlawInfos.Add(info);
                                    }
                                }

                                // Needs the fitted first edge and a non-empty blob.
                                if (regionLines != null && threshold != null && threshold.Area.I > 0)//找到了两条边
                                {
                                    // Same Tukey line fit as above, kept as HTuple so it feeds
                                    // DistancePl directly.
                                    regionLines.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple Row11, out HTuple Column11, out HTuple Row21, out HTuple Column21, out HTuple Nr1, out HTuple Nc1, out HTuple Dist1);
                                    HTuple tRows = new HTuple();
                                    HTuple tCols = new HTuple();
                                    // The blob's pixel-border contours, one per connected part,
                                    // are gathered into a single list of points.
                                    resultLines = threshold.GenContourRegionXld("border");
                                    int n3 = resultLines.CountObj();
                                    for (int i = 1; i <= n3; i++)
                                    {
                                        HXLDCont objs = resultLines.SelectObj(i);
                                        // Each contour's points are appended in turn. Their order
                                        // does not matter because only the minimum distance is
                                        // used.
                                        objs.GetContourXld(out var rows, out var cols);
                                        tRows.Append(rows);
                                        tCols.Append(cols);
                                        rows?.Dispose(); cols?.Dispose();
                                        objs?.Dispose();
                                    }
                                    // DistancePl gives each contour point's distance to the
                                    // infinite line through the fitted end points, and the
                                    // smallest is reported. Distances 12.4, 11.9 and 13.0 yield
                                    // 11.9 px, the blob point closest to the first edge.
                                    HTuple dist = HMisc.DistancePl(tRows, tCols, Row11, Column11, Row21, Column21);
                                    HTuple distMin = dist.TupleMin();
                                    defectData.PixelValue = distMin.D;
                                    // Calibrated as elsewhere. DisStd is not used in threshold
                                    // mode, and the value is not rounded.
                                    defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                    if ((defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp) && !defect.isOk)
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            // The failure region combines the fitted line with the
                                            // blob, so both sides of the distance are shown.
                                            info.desc = "平行边距离:" + defectData.RealValue.ToString("F2");
                                            HRegion re1 = new HRegion();
                                            re1.GenRegionLine(Row11, Column11, Row21, Column21);
                                            info.hRegion = re1.ConcatObj(threshold);
                                            info.CalFeatures();
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                            re1?.Dispose();
                                        }
                                    }
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion r1 = new HRegion();
                                        r1.GenRegionLine(Row11, Column11, Row21, Column21);
                                        // The final display is replaced by the fitted line plus
                                        // the blob.
                                        defectData.meaData.hObjects.Clear();
                                        defectData.meaData.hObjects.Add(r1.ConcatObj(threshold));
                                        r1?.Dispose();
                                    }
                                    defectData.meaData.PixelValue = defectData.PixelValue;
                                    defectData.meaData.RealValue = defectData.RealValue;
                                    result = true;

                                    tRows?.Dispose(); tCols?.Dispose(); Row11?.Dispose(); Column11?.Dispose(); Row21?.Dispose(); Column21?.Dispose(); dist?.Dispose();distMin?.Dispose();
                                }
                                else
                                {
                                    if (defect.isOk)
                                    {
                                        defectData.Found = false;
                                        defectData.PixelValue = 0;
                                        defectData.RealValue = 0;
                                    }
                                    else
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边缺失";
                                            info.hRegion = null;
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                        }
                                    }
                                }
                                // The line contours and the blob are released once the verdict and
                                // the display copies are made.
                                regionLines?.Dispose(); resultLines?.Dispose(); threshold?.Dispose();
                            }

                        }
                        else if(defect.EdgeDir == EdgeDir.垂直)
                        {
                            // Vertical edges follow the same flow as the horizontal branch, but
                            // pieces are ordered left to right and profiles run across a vertical
                            // scan line.
                            HXLDCont regionLines = null;
                            HTuple hv_Rows = new HTuple(); HTuple hv_Cols = new HTuple();
                            // Sorting the untransformed pieces by the column of their first point
                            // makes object 1 the left ROI.
                            regionAffineTrans = connection.SortRegion("first_point", "true", "column");
                          
                            HTuple Column2;
                            HTuple Row2;
                            double Row1;
                            double Column1;
                            double Length1;
                            double Length2;
                            double Phi;

                            // Same role selection as the horizontal branch: piece 2 and imgs[1]
                            // serve the line-fitted edge when useThre and EdgeStd.第二条边 are both
                            // set.
                            int n = 1;
                            int m = 0;
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                n = 2;
                                m = 1;
                            }

                            HRegion tempRegion = regionAffineTrans.SelectObj(n);
                            HRegion rectTrans = tempRegion.AffineTransRegion(hom2D, "nearest_neighbor");
                            rectTrans.SmallestRectangle2(out Row1, out Column1, out Phi, out Length1, out Length2);
                            tempRegion?.Dispose();
                            tempRegion = regionOut.ConcatObj(rectTrans);
                            regionOut?.Dispose();
                            regionOut = tempRegion.Clone();
                            rectTrans?.Dispose();
                            tempRegion.Clone();

                            // End points along the long axis as in the horizontal branch. For a
                            // vertical ROI Phi is near ±pi/2, so the line runs mainly down the
                            // rows.
                            double x1 = Row1 - Length1 * new HTuple(Phi).TupleSin();
                            double y1 = Column1 + Length1 * new HTuple(Phi).TupleCos();
                            double x2 = Row1 + Length1 * new HTuple(Phi).TupleSin();
                            double y2 = Column1 - Length1 * new HTuple(Phi).TupleCos();

                            HRegion region = new HRegion();
                            region.GenRegionLine(x1, y1, x2, y2);
                            HTuple Row, Column;
                            // The points are used in the order GetRegionPoints returns them;
                            // unlike the horizontal branch, no column sort is applied.
                            region.GetRegionPoints(out Row, out Column);
                            double angle1 = 0;
                            // Turns the profile perpendicular to the long axis with a consistent
                            // direction for vertical ROIs. SmallestRectangle2 may report Phi as
                            // 1.55 or -1.55; the two rules give -0.02 and 0.02, both near 0.
                            // Profiles then run toward larger columns, so 'first' means the
                            // left-most qualifying edge.
                            if (Phi > 0)
                            {
                                angle1 = Phi - Math.PI / 2;
                            }
                            else
                            {
                                angle1 = Phi + Math.PI / 2;
                            }
                            string transition1 = "";
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                transition1 = "negative";
                            }
                            else
                            {
                                transition1 = "positive";
                            }
                            // When the roles are swapped, EdgePola2 replaces EdgePola1 for this
                            // edge.
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                if (defect.EdgePola2 == EdgePolarity.白到黑)
                                {
                                    transition1 = "negative";
                                }
                                else
                                {
                                    transition1 = "positive";
                                }
                            }
                            string select1= "";
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                select1 = "first";
                            }
                            else
                            {
                                select1 = "last";
                            }
                            // SeleType2 likewise replaces SeleType1 when the roles are swapped.
                            if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                            {
                                if (defect.SeleType2 == SelectType.第一个)
                                {
                                    select1 = "first";
                                }
                                else
                                {
                                    select1 = "last";
                                }
                            }
                            int k = 0;
                            // One profile every 5 raster points of the scan line, as in the
                            // horizontal branch.
                            for (int i = 0; i < Row.TupleLength(); i = i + 5)
                            {
                                HMeasure hm = new HMeasure();
                                // Half-length Length2 spans the ROI's short side, and the
                                // half-width is 5 pixels.
                                hm.GenMeasureRectangle2(Row[i], Column[i], angle1, Length2, 5, Width, Height, "nearest_neighbor");
                                HTuple amplitude, distance;
                                if (defect.useThre && defect.EdgeStd == EdgeStd.第二条边)
                                {
                                    hm.MeasurePos(imgs[m], 1, defect.EdgeThre2, transition1, select1, out Row2, out Column2, out amplitude, out distance);
                                }
                                else
                                {
                                    hm.MeasurePos(imgs[m], 1, defect.EdgeThre1, transition1, select1, out Row2, out Column2, out amplitude, out distance);
                                }
                                if (Row2.TupleLength() > 0)
                                {
                                    hv_Rows[k] = Row2[0];
                                    hv_Cols[k] = Column2[0];
                                    k++;
                                }
                                hm?.Dispose();
                                Column2?.Dispose(); amplitude?.Dispose(); distance?.Dispose();
                            }

                            // Same strict MinPointCount test; below it, regionLines stays null.
                            if (hv_Rows.TupleLength() > defect.MinPointCount)
                            {
                                regionLines = new HXLDCont();
                                regionLines.GenContourPolygonXld(hv_Rows, hv_Cols);
                                if (AppCfg.Cfg.showMode)
                                {
                                    HRegion tRegion = new HRegion();
                                    tRegion.GenEmptyRegion();
                                    tRegion.GenRegionPolygon(hv_Rows, hv_Cols);
                                    defectData.meaData.Row = tRegion.Row - 20;
                                    defectData.meaData.Col = tRegion.Column - 20;
                                    defectData.meaData.hObjects.Add(tRegion.Clone());
                                    PreFlawInfo info = new PreFlawInfo();
                                    info.desc = "静态";
                                    info.hRegion = tRegion;
                                    info.CalFeatures();
                                    info.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(info);
                                }
                            }

                            HXLDCont resultLines = null;
                            HTuple hv_Rows2 = new HTuple(); HTuple hv_Cols2 = new HTuple();
                            // Second-edge defaults are piece 2 on imgs[1], or piece 1 when
                            // SingleRegion is set.
                            int num2 = 2;
                            int m2 = 1;
                            if (defect.SingleRegion)
                            {
                                num2 = 1;
                            }

                            // Profile-based second edge, as in the horizontal branch, but with
                            // vertical scan lines.
                            if (!defect.useThre)
                            {
                                HRegion tempRegion2 = regionAffineTrans.SelectObj(num2);
                                // The second ROI follows hom2D2 and is appended to regionOut
                                // before its rectangle is taken.
                                HRegion rectTrans2 = tempRegion2.AffineTransRegion(hom2D2, "nearest_neighbor");
                                rectTrans2.SmallestRectangle2(out double Row1_, out double Column1_, out double Phi_, out double Length1_, out double Length2_);
                                tempRegion2?.Dispose();
                                tempRegion2 = regionOut.ConcatObj(rectTrans2);
                                regionOut?.Dispose();
                                regionOut = tempRegion2.Clone();
                                rectTrans2?.Dispose();
                                tempRegion2?.Dispose();
                                double x1_ = Row1_ - Length1_ * new HTuple(Phi_).TupleSin();
                                double y1_ = Column1_ + Length1_ * new HTuple(Phi_).TupleCos();
                                double x2_ = Row1_ + Length1_ * new HTuple(Phi_).TupleSin();
                                double y2_ = Column1_ - Length1_ * new HTuple(Phi_).TupleCos();

                                HRegion region_ = new HRegion();
                                region_.GenRegionLine(x1_, y1_, x2_, y2_);
                                region_.GetRegionPoints(out var Row_, out var Column_);
                                double angle2 = 0;
                                // Same sign rule as angle1, applied to the second ROI's Phi_, so
                                // both edges are profiled in the same direction.
                                if (Phi_ > 0)
                                {
                                    angle2 = Phi_ - Math.PI / 2;
                                }
                                else
                                {
                                    angle2 = Phi_ + Math.PI / 2;
                                }
                                string transition2 = "";
                                if (defect.EdgePola2 == EdgePolarity.白到黑)
                                {
                                    transition2 = "negative";
                                }
                                else
                                {
                                    transition2 = "positive";
                                }
                                string select2 = "";
                                if (defect.SeleType2 == SelectType.第一个)
                                {
                                    select2 = "first";
                                }
                                else
                                {
                                    select2 = "last";
                                }

                                int k2 = 0;
                                // Second-edge profiles every 5 points on imgs[m2], using
                                // EdgeThre2, EdgePola2 and SeleType2.
                                for (int i = 0; i < Row_.TupleLength(); i = i + 5)
                                {
                                    HMeasure hm = new HMeasure();
                                    hm.GenMeasureRectangle2(Row_[i], Column_[i], angle2, Length2_, 5, Width, Height, "nearest_neighbor");
                                    hm.MeasurePos(imgs[m2], 1, defect.EdgeThre2, transition2, select2, out var Row2_, out var Column2_, out var amplitude, out var distance1);
                                    if (Row2_.TupleLength() > 0)
                                    {
                                        hv_Rows2[k2] = Row2_[0];
                                        hv_Cols2[k2] = Column2_[0];
                                        k2++;
                                    }
                                    hm?.Dispose();
                                    Column2_?.Dispose();
                                    amplitude?.Dispose();
                                    distance1?.Dispose();
                                }

                                // Strict MinPointCount rule for the second edge as well.
                                if (hv_Rows2.TupleLength() > defect.MinPointCount)
                                {
                                    resultLines = new HXLDCont();
                                    resultLines.GenContourPolygonXld(hv_Rows2, hv_Cols2);
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion tRegion = new HRegion();
                                        tRegion.GenEmptyRegion();
                                        tRegion.GenRegionPolygon(hv_Rows2, hv_Cols2);
                                        defectData.meaData.hObjects.Add(tRegion.Clone());
                                        PreFlawInfo info = new PreFlawInfo();
                                        info.desc = "静态";
                                        info.hRegion = tRegion;
                                        info.CalFeatures();
                                        info.imgChannel = defect.imgchannel;
                                        defectData.preFlawInfos.Add(info);
                                    }
                                }

                                // Both edges found: line fits and segment-to-line distance work as
                                // in the horizontal branch.
                                if (regionLines != null && resultLines != null)//找到了两条边
                                {
                                    regionLines.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row11, out double Column11, out double Row21, out double Column21, out double Nr1, out double Nc1, out double Dist1);
                                    resultLines.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row11_, out double Column11_, out double Row21_, out double Column21_, out double Nr1_, out double Nc1_, out double Dist1_);
                                    double dist1 = 0;
                                    double dist2 = 0;
                                    // EdgeStd picks the reference line; dist1/dist2 are the
                                    // minimum and maximum distances of the other segment.
                                    if (defect.EdgeStd == EdgeStd.第一条边)
                                    {
                                        HMisc.DistanceSl(Row11_, Column11_, Row21_, Column21_, Row11, Column11, Row21, Column21, out dist1, out dist2);
                                    }
                                    else
                                    {
                                        HMisc.DistanceSl(Row11, Column11, Row21, Column21, Row11_, Column11_, Row21_, Column21_, out dist1, out dist2);
                                    }
                                    if (defect.DisStd == DisStd.平均值)
                                    {
                                        defectData.PixelValue = (dist1 + dist2) / 2.0;
                                    }
                                    else if (defect.DisStd == DisStd.最小值)
                                    {
                                        defectData.PixelValue = dist1;
                                    }
                                    else if (defect.DisStd == DisStd.最大值)
                                    {
                                        defectData.PixelValue = dist2;
                                    }
                                    // Here the pixel distance is rounded to two decimals before
                                    // calibration, so 10.4567 becomes 10.46. The horizontal
                                    // line-fit path keeps full precision.
                                    defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                                    defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                    // isOk again suppresses the defect verdict without hiding the
                                    // value.
                                    if ((defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp) && !defect.isOk)
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边距离:" + defectData.RealValue.ToString("F2");
                                            HRegion re1 = new HRegion();
                                            re1.GenRegionLine(Row11, Column11, Row21, Column21);
                                            HRegion re2 = new HRegion();
                                            re2.GenRegionLine(Row11_, Column11_, Row21_, Column21_);
                                            info.hRegion = re1.ConcatObj(re2);
                                            info.CalFeatures();
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                            re1?.Dispose();
                                            re2?.Dispose();
                                        }
                                    }
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion r1 = new HRegion();
                                        r1.GenRegionLine(Row11, Column11, Row21, Column21);
                                        HRegion r2 = new HRegion();
                                        r2.GenRegionLine(Row11_, Column11_, Row21_, Column21_);
                                        defectData.meaData.hObjects.Clear();
                                        defectData.meaData.hObjects.Add(r1.ConcatObj(r2));
                                        r1?.Dispose();
                                        r2?.Dispose();
                                    }
                                    defectData.meaData.PixelValue = defectData.PixelValue;
                                    defectData.meaData.RealValue = defectData.RealValue;
                                    result = true;
                                }
                                else
                                {
                                    // Missing edge: a zeroed pass with isOk, otherwise a defect
                                    // with a region-less flaw entry.
                                    if (defect.isOk)
                                    {
                                        defectData.Found = false;
                                        defectData.PixelValue = 0;
                                        defectData.RealValue = 0;
                                    }
                                    else
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边缺失";
                                            info.hRegion = null;
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                        }
                                    }
                                }
                            }
                            else//检测二值化结果的平行边
                            {
                                // Role swap for threshold mode, mirroring the horizontal branch.
                                if (defect.EdgeStd == EdgeStd.第二条边)
                                {
                                    num2 = 1;
                                    m2 = 0;
                                }
                                // The threshold ROI follows hom2D2 and is appended to regionOut.
                                HRegion tempRegion2 = regionAffineTrans.SelectObj(num2);
                                HRegion rectTrans2 = tempRegion2.AffineTransRegion(hom2D2, "nearest_neighbor");
                                tempRegion2?.Dispose();
                                tempRegion2 = regionOut.ConcatObj(rectTrans2);
                                regionOut?.Dispose();
                                regionOut = tempRegion2.Clone();
                                tempRegion2?.Dispose();

                                // Threshold, then optional opening, closing and area filter,
                                // exactly as in the horizontal threshold path.
                                HRegion threshold = imgs[m2].ReduceDomain(rectTrans2).Threshold(defect.threDown, defect.threUp);
                                if (defect.threOpening > 0)
                                {
                                    var tTemp = threshold.OpeningCircle(defect.threOpening);
                                    threshold?.Dispose();
                                    threshold = tTemp;
                                }
                                if (defect.threClosing > 0)
                                {
                                    var tTemp = threshold.ClosingCircle(defect.threClosing);
                                    threshold?.Dispose();
                                    threshold = tTemp;
                                }
                                if (defect.threArea > 0)
                                {
                                    var tTemp = threshold.Connection();
                                    var tTemp2 = tTemp.SelectShape("area", "and", defect.threArea, double.MaxValue);
                                    tTemp?.Dispose();
                                    threshold?.Dispose();
                                    threshold = tTemp2.Union1();
                                }

                                if (threshold != null && threshold.Area.I > 0)
                                {
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        defectData.meaData.hObjects.Add(threshold.Clone());
                                        PreFlawInfo info = new PreFlawInfo();
                                        info.desc = "静态";
                                        info.hRegion = threshold.Clone();
                                        info.CalFeatures();
                                        info.imgChannel = defect.imgchannel;
                                        defectData.preFlawInfos.Add(info);
                                    }
                                }

                                // Needs the fitted first edge and a non-empty blob; otherwise the
                                // missing-edge handling below applies.
                                if (regionLines != null && threshold != null && threshold.Area.I > 0)//找到了两条边
                                {
                                    regionLines.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple Row11, out HTuple Column11, out HTuple Row21, out HTuple Column21, out HTuple Nr1, out HTuple Nc1, out HTuple Dist1);
                                    HTuple tRows = new HTuple();
                                    HTuple tCols = new HTuple();
                                    resultLines = threshold.GenContourRegionXld("border");
                                    int n3 = resultLines.CountObj();
                                    for (int i = 1; i <= n3; i++)
                                    {
                                        HXLDCont objs = resultLines.SelectObj(i);
                                        objs.GetContourXld(out var rows, out var cols);
                                        tRows.Append(rows);
                                        tCols.Append(cols);
                                        rows?.Dispose(); cols?.Dispose();
                                        objs?.Dispose();
                                    }
                                    // Smallest distance from any blob border point to the infinite
                                    // fitted line, with no rounding and no DisStd.
                                    HTuple dist = HMisc.DistancePl(tRows, tCols, Row11, Column11, Row21, Column21);
                                    HTuple distMin = dist.TupleMin();
                                    defectData.PixelValue = distMin.D;
                                    defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                    if ((defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp) && !defect.isOk)
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边距离:" + defectData.RealValue.ToString("F2");
                                            HRegion re1 = new HRegion();
                                            re1.GenRegionLine(Row11, Column11, Row21, Column21);
                                            info.hRegion = re1.ConcatObj(threshold);
                                            info.CalFeatures();
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                            re1?.Dispose();
                                        }
                                    }
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        HRegion r1 = new HRegion();
                                        r1.GenRegionLine(Row11, Column11, Row21, Column21);
                                        defectData.meaData.hObjects.Clear();
                                        defectData.meaData.hObjects.Add(r1.ConcatObj(threshold));
                                        r1?.Dispose();
                                    }
                                    defectData.meaData.PixelValue = defectData.PixelValue;
                                    defectData.meaData.RealValue = defectData.RealValue;
                                    result = true;
                                    tRows?.Dispose(); tCols?.Dispose(); Row11?.Dispose(); Column11?.Dispose(); Row21?.Dispose(); Column21?.Dispose(); dist?.Dispose();distMin?.Dispose();
                                }
                                else
                                {
                                    if (defect.isOk)
                                    {
                                        defectData.Found = false;
                                        defectData.PixelValue = 0;
                                        defectData.RealValue = 0;
                                    }
                                    else
                                    {
                                        defectData.Found = true;
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            FlawInfo info = new FlawInfo();
                                            info.desc = "平行边缺失";
                                            info.hRegion = null;
                                            info.imgChannel = defect.imgchannel;
                                            defectData.flawInfos.Add(info);
                                        }
                                    }
                                }
                                // The contours and the blob are released after use.
                                regionLines?.Dispose(); resultLines?.Dispose(); threshold?.Dispose();

                            }
                        }
                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形长)
                {
                    // Rectangle length: threshold the first piece in images[0], smooth it, and
                    // keep components with area between AreaDown and AreaUp. The full length of
                    // their combined rotated bounding rectangle is then reported.
                    if (num > 0)
                    {
                        HRegion regionObject = regionAffineTrans.SelectObj(1); //只取一个对象
                        HImage reducedImg = images[0].ReduceDomain(regionObject);//reduce矩阵内为搜索范围
                        HRegion threshold = reducedImg.Threshold(defect.ThreDown, defect.ThreUp);//灰度阙值
                        // Closing and then opening with radius 3.5, as in the circle branch.
                        threshold = threshold.ClosingCircle(3.5).OpeningCircle(3.5); //先闭操作，目的是连接断裂的部分，然后再开操作
                        threshold = threshold.Connection();
                        // The area filter keeps components with area from AreaDown to AreaUp. If
                        // none pass, the union below is empty.
                        threshold = threshold.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        // Merging the surviving components lets one rectangle enclose all of them.
                        threshold = threshold.Union1();
                        // Only Length1, the half-length of the long side, is kept.
                        threshold.SmallestRectangle2(out double _, out double _, out double _, out double Length1, out double _);

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo info = new PreFlawInfo();
                            info.desc = "静态";
                            info.hRegion = threshold.Clone();
                            info.CalFeatures();
                            info.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(info);
                        }

                        // Full length is twice the half-length, rounded: Length1 120.456 gives
                        // 240.91 px.
                        defectData.PixelValue = Math.Round(Length1 * 2, 2);
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                        // Range check without isOk, as in the circle branch.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo info = new FlawInfo();
                                info.desc = "矩形长";
                                info.hRegion = threshold.Clone();
                                info.CalFeatures();
                                info.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(info);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        // Display anchor 20 pixels up and left of the merged blob's centroid.
                        defectData.meaData.Row = threshold.Row - 20;
                        defectData.meaData.Col = threshold.Column - 20;
                        defectData.meaData.hObjects.Add(threshold.Clone());
                        result = true;
                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形宽)
                {
                    // Rectangle width: the same pipeline as the length branch, but the short side
                    // is measured.
                    if (num > 0)
                    {
                        HRegion regionObject = regionAffineTrans.SelectObj(1); //只取一个对象
                        HImage reducedImg = images[0].ReduceDomain(regionObject);//reduce矩阵内为搜索范围
                        HRegion threshold = reducedImg.Threshold(defect.ThreDown, defect.ThreUp);//灰度阙值
                        threshold = threshold.ClosingCircle(3.5).OpeningCircle(3.5); //先闭操作，目的是连接断裂的部分，然后再开操作
                        threshold = threshold.Connection();
                        threshold = threshold.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        threshold = threshold.Union1();
                        // Length2 is the half-width of the rotated rectangle.
                        threshold.SmallestRectangle2(out double _, out double _, out double _, out double _, out double Length2);

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo info = new PreFlawInfo();
                            info.desc = "静态";
                            info.hRegion = threshold.Clone();
                            info.CalFeatures();
                            info.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(info);
                        }

                        // Full width is twice the half-width: Length2 30.125 gives 60.25 px.
                        defectData.PixelValue = Math.Round(Length2 * 2, 2);
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                        // Out-of-range width is a defect, and isOk is not consulted.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo info = new FlawInfo();
                                info.desc = "矩形宽";
                                info.hRegion = threshold.Clone();
                                info.CalFeatures();
                                info.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(info);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        defectData.meaData.Row = threshold.Row - 20;
                        defectData.meaData.Col = threshold.Column - 20;
                        defectData.meaData.hObjects.Add(threshold.Clone());
                        result = true;
                    }
                }
                else if (defect.MeaType == MeaShapeType.直线角度)
                {
                    // Line angle needs exactly two pieces. Each piece gets its own edge profiles
                    // and fitted line, and the angle between the two lines is checked.
                    if (num == 2)
                    {
                        // Image size for the measure handles of both lines.
                        images[0].GetImageSize(out int Width, out int Height);
                        HXLDCont xld = null;
                        // Pieces already moved with the first pose are ordered top-down by their
                        // first point's row. Piece 1 feeds the first line and piece 2 the second;
                        // hom2D2 is not used here.
                        regionAffineTrans = regionAffineTrans.SortRegion("first_point", "true", "row");
                        HXLDCont regionLines;
                        // Rotated bounding rectangle of piece 1. Its long axis gives the scan line
                        // end points, computed as in the parallel-edge branch.
                        regionAffineTrans.SelectObj(1).SmallestRectangle2(out double Row11, out double Column11, out double Phi1, out double Length11, out double Length21);
                        double x11 = Row11 - Length11 * new HTuple(Phi1).TupleSin();
                        double y11 = Column11 + Length11 * new HTuple(Phi1).TupleCos();
                        double x21 = Row11 + Length11 * new HTuple(Phi1).TupleSin();
                        double y21 = Column11 - Length11 * new HTuple(Phi1).TupleCos();
                        HRegion region1 = new HRegion();
                        region1.GenRegionLine(x11, y11, x21, y21);
                        // Raster points of the scan line, taken in the order GetRegionPoints
                        // returns them.
                        region1.GetRegionPoints(out var Rows1, out var Cols1);
                        double angle1 = 0;                       
                        // EdgeDir1 chooses the profile-direction rule. 水平 subtracts pi/2, and 垂直
                        // picks the sign so vertical ROIs get profiles running toward larger
                        // columns. Any other value leaves angle1 at 0.
                        if (defect.EdgeDir1 == EdgeDir.水平)
                        {
                            angle1 = Phi1 - Math.PI / 2;
                        }
                        else if (defect.EdgeDir1 == EdgeDir.垂直)
                        {
                            if (Phi1 > 0)
                            {
                                angle1 = Phi1 - Math.PI / 2;
                            }
                            else
                            {
                                angle1 = Phi1 + Math.PI / 2;
                            }
                        }
                        string transition1 = "";
                        if (defect.EdgePola1 == EdgePolarity.白到黑)
                        {
                            transition1 = "negative";
                        }
                        else
                        {
                            transition1 = "positive";
                        }
                        string select1 = "";
                        if (defect.SeleType1 == SelectType.第一个)
                        {
                            select1 = "first";
                        }
                        else
                        {
                            select1 = "last";
                        }
                        HTuple hv_Rows1 = new HTuple();
                        HTuple hv_Cols1 = new HTuple();
                        int k1 = 0;
                        for (int i = 0; i < Rows1.TupleLength(); i = i + 5)
                        {
                            HMeasure hm = new HMeasure();
                            // The measure rectangle's half-width comes from EdgeWidth1 here, not
                            // the fixed 5 used for parallel edges.
                            hm.GenMeasureRectangle2(Rows1[i], Cols1[i], angle1, Length21, defect.EdgeWidth1, Width, Height, "nearest_neighbor");
                            // The first line is searched in images[0] with EdgeThre1, EdgePola1
                            // and SeleType1.
                            hm.MeasurePos(images[0], 1, defect.EdgeThre1, transition1, select1, out var Row2, out var Column2, out var amplitude, out var distance1);
                            if (Row2.TupleLength() > 0)
                            {
                                hv_Rows1[k1] = Row2[0];
                                hv_Cols1[k1] = Column2[0];
                                k1++;
                            }
                            hm?.Dispose();
                            Column2?.Dispose();
                            amplitude?.Dispose();
                            distance1?.Dispose();
                        }

                        // At least 3 hit points are needed (strictly more than 2). MinPointCount
                        // is not used in this branch.
                        if (hv_Rows1.TupleLength() > 2)
                        {
                            xld = new HXLDCont();
                            xld.GenContourPolygonXld(hv_Rows1, hv_Cols1);

                            if (AppCfg.Cfg.showMode)
                            {
                                HRegion tRegion = new HRegion();
                                tRegion.GenEmptyRegion();
                                tRegion.GenRegionPolygon(hv_Rows1, hv_Cols1);
                                defectData.meaData.Row = tRegion.Row - 20;
                                defectData.meaData.Col = tRegion.Column - 20;
                                defectData.meaData.hObjects.Add(tRegion.Clone());
                                PreFlawInfo info = new PreFlawInfo();
                                info.desc = "静态";
                                info.hRegion = tRegion;
                                info.CalFeatures();
                                info.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(info);
                            }
                        }
                        else
                        {
                            // Returns false at once. The rest of the method is skipped, including
                            // the ProcTime assignment.
                            return false;
                        }

                        // Second scan line, built the same way from piece 2.
                        regionAffineTrans.SelectObj(2).SmallestRectangle2(out double Row12, out double Column12, out double Phi2,out double Length12, out double Length22);
                        double x12 = Row12 - Length12 * new HTuple(Phi2).TupleSin();
                        double y12 = Column12 + Length12 * new HTuple(Phi2).TupleCos();
                        double x22 = Row12 + Length12 * new HTuple(Phi2).TupleSin();
                        double y22 = Column12 - Length12 * new HTuple(Phi2).TupleCos();
                        HRegion region2 = new HRegion();
                        region2.GenRegionLine(x12, y12, x22, y22);
                        region2.GetRegionPoints(out var Rows2, out var Cols2);
                        double angle2 = 0;
                        // The profile-direction rule for the second line is also taken from
                        // EdgeDir1.
                        if (defect.EdgeDir1 == EdgeDir.水平)
                        {
                            angle2 = Phi2 - Math.PI / 2;
                        }
                        else if (defect.EdgeDir1 == EdgeDir.垂直)
                        {
                            if (Phi2 > 0)
                            {
                                angle2 = Phi2 - Math.PI / 2;
                            }
                            else
                            {
                                angle2 = Phi2 + Math.PI / 2;
                            }
                        }
                        string transition2 = "";
                        if (defect.EdgePola2 == EdgePolarity.白到黑)
                        {
                            transition2 = "negative";
                        }
                        else
                        {
                            transition2 = "positive";
                        }
                        string select2 = "";
                        if (defect.SeleType2 == SelectType.第一个)
                        {
                            select2 = "first";
                        }
                        else
                        {
                            select2 = "last";
                        }
                        HTuple hv_Rows2 = new HTuple();
                        HTuple hv_Cols2 = new HTuple();
                        int k2 = 0;
                        for (int i = 0; i < Rows2.TupleLength(); i = i + 5)
                        {
                            HMeasure hm = new HMeasure();
                            // The second line's measure rectangles use EdgeWidth2 as half-width.
                            hm.GenMeasureRectangle2(Rows2[i], Cols2[i], angle2, Length22, defect.EdgeWidth2, Width, Height, "nearest_neighbor");
                            // The second line is searched in images[1] with EdgeThre2, EdgePola2
                            // and SeleType2.
                            hm.MeasurePos(images[1], 1, defect.EdgeThre2, transition2, select2, out var Row2, out var Column2, out var amplitude, out var distance2);
                            if (Row2.TupleLength() > 0)
                            {
                                hv_Rows2[k2] = Row2[0];
                                hv_Cols2[k2] = Column2[0];
                                k2++;
                            }
                            hm?.Dispose();
                            Column2?.Dispose();
                            amplitude?.Dispose();
                            distance2?.Dispose();
                        }
                        // Same 3-point minimum; failing it returns false immediately.
                        if (hv_Rows2.TupleLength() > 2)
                        {
                            regionLines = new HXLDCont();
                            regionLines.GenContourPolygonXld(hv_Rows2, hv_Cols2);
                            if (AppCfg.Cfg.showMode)
                            {
                                HRegion tRegion = new HRegion();
                                tRegion.GenEmptyRegion();
                                tRegion.GenRegionPolygon(hv_Rows2, hv_Cols2);
                                defectData.meaData.hObjects.Add(tRegion.Clone());
                                PreFlawInfo info = new PreFlawInfo();
                                info.desc = "静态";
                                info.hRegion = tRegion;
                                info.CalFeatures();
                                info.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(info);
                            }
                        }
                        else
                        {
                            return false;
                        }
                        if (xld != null && regionLines != null)//找到了两条边
                        {
                            // Both point sets get the same Tukey line fit as in the parallel-edge
                            // branch.
                            xld.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row11Angle, out double Column11Angle, out double Row21Angle, out double Column21Angle, out double Nr1, out double Nc1, out double Dist1);
                            regionLines.FitLineContourXld("tukey", -1, 0, 5, 2, out double Row12Angle, out double Column12Angle, out double Row22Angle, out double Column22Angle, out double Nr2, out double Nc2, out double Dist2);
                            // AngleLl returns the signed angle in radians from the first line to
                            // the second, within -pi to pi. The direction in which each fitted
                            // segment runs therefore affects the sign.
                            double angleDiff = HMisc.AngleLl(Row11Angle, Column11Angle, Row21Angle, Column21Angle, Row12Angle, Column12Angle, Row22Angle, Column22Angle);
                            // Converted to degrees and rounded to two decimals. The angle mode
                            // applies neither SizeKValue nor SizeBValue.
                            defectData.PixelValue = new HTuple(angleDiff).TupleDeg();
                            defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                            // The angle is folded into -90 to 90 degrees because a line's
                            // direction is ambiguous by 180 degrees. For example, 178.25 becomes
                            // -1.75 and -120 becomes 60.
                            defectData.RealValue = defectData.PixelValue;

                            //比较的角度
                            if (defectData.RealValue > 90)
                            {
                                defectData.RealValue -= 180;
                            }
                            if (defectData.RealValue< -90)
                            {
                                defectData.RealValue += 180;
                            }
                            // A folded angle outside the limits is a defect; isOk is not consulted
                            // in this branch.
                            if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                            {
                                defectData.Found = true;
                                if (AppCfg.Cfg.showMode)
                                {
                                    FlawInfo info = new FlawInfo();
                                    // The description uses the default ToString of the rounded
                                    // value, not the F2 format of the distance messages.
                                    info.desc = "角度错误:" +defectData.RealValue.ToString();
                                    HRegion re1 = new HRegion();
                                    re1.GenRegionLine(Row11Angle, Column11Angle, Row21Angle, Column21Angle);
                                    HRegion re2 = new HRegion();
                                    re2.GenRegionLine(Row12Angle, Column12Angle, Row22Angle, Column22Angle);
                                    info.hRegion = re1.ConcatObj(re2);
                                    info.CalFeatures();
                                    info.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(info);
                                }
                            }
                            defectData.meaData.PixelValue = defectData.PixelValue;
                            defectData.meaData.RealValue = defectData.RealValue;
                            // result turns true whether or not the angle passed; the verdict is in
                            // Found.
                            result = true;
                        }
                    }
                }

                // Releases the connected pieces at the end of the try block.
                connection?.Dispose();
            }
            catch (Exception e)
            {
                // Any exception is logged with its full text and swallowed. The method then
                // returns false unless a branch had already set result.
                AppLog.Error("FindGrayDefect Error:" + e.ToString());
            }

            // Elapsed processing time is recorded on every path that reaches this point, including
            // after an exception.
            defectData.ProcTime = timeCount.GetTime();

            // True only when a measurement finished; whether it passed is reported through
            // defectData.Found.
            return result;
        }
    }
}
