/*
 * Runs four HALCON-based inspections on a part image: a blob search in a band just outside the
 * part, a segment check along lines, a line-shaped scratch search, and a three-chip placement
 * check. Each method builds a new DefectData, fills in Found, a type label and flaw records, and
 * records the elapsed time from a TimeCount. Each returns false only when an exception is caught
 * and logged, so a clean run with no defect still returns true. Several fields and display lists
 * are filled only when AppCfg.Cfg.showMode is set; the dark-split and chip checks add their flaw
 * records either way.
 */
using HalconDotNet;
using Newtonsoft.Json.Linq;
using OpenCvSharp;
using Brivono.Algorithm.CSP;
using System;
using System.Drawing;
using System.IO.Pipes;
using System.Linq;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// DefectTool 能力,对.net的有效补充，很多复杂而实用的缺陷检测逻辑的实现。
    /// </summary>
    public partial class DefectTool
    {
        /// <summary>
        /// 查找双胞多晶缺陷
        /// </summary>
        /// <param name="defect">缺陷数据结构体</param>
        /// <param name="regionTrans">相对坐标域</param>
        /// <param name="image">原图</param>
        /// <param name="defectData">输出的最终缺陷结果集合</param>
        /// <returns>正确执行返回true, 执行抛异常返回false</returns>
        public bool FindDoubleDDefect(DoubleDDefectInfo defect, ref HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Looks for blobs in a thin band just outside the part's rotated bounding rectangle. A
            // blob counts if it is big enough, long enough relative to the nearest rectangle edge,
            // and (when filtering) not joined to the part by a run of pixels in the gap. res
            // starts true and only the catch clears it. regionTrans is a ref parameter and is
            // replaced by the band, so the caller gets back the search band rather than the region
            // it passed in.
            bool res = true;
            TimeCount timer = new TimeCount();
            timer.Reset();
            defectData = new DefectData();

            try
            {
                // ShapeTrans "rectangle2" replaces the region with its smallest enclosing rotated
                // rectangle. SmallestRectangle2 then returns its centre, angle and half-lengths L
                // and W, which all later geometry is built from.
                HRegion regionRect = regionTrans.ShapeTrans("rectangle2");
                double row, col, ang, L, W;
                regionRect.SmallestRectangle2(out row, out col, out ang, out L, out W);

                //生成外延矩形
                HRegion regionBig = new HRegion();
                regionBig.GenEmptyRegion();
                // The outer half-lengths exceed the inner ones by 2, so their difference is a band
                // about 2 pixels wide that starts convexvalue pixels beyond the part edge.
                // Example: L=100, W=40, convexvalue=8 gives an outer rectangle with half-lengths
                // 110×50 and an inner one with 108×48. The band then runs from 8 to 10 pixels
                // outside each side.
                regionBig.GenRectangle2(row, col, ang, L + defect.convexvalue + 2, W + defect.convexvalue + 2);

                HRegion regionSmall = new HRegion();
                regionSmall.GenEmptyRegion();
                regionSmall.GenRectangle2(row, col, ang, L + defect.convexvalue, W + defect.convexvalue);

                //生成边缘区域,存在方向
                HRegion regionRingTrans = regionBig.Difference(regionSmall);
                // The ref parameter carries a copy of the band back to the caller. regionRingTrans
                // itself stays in use as the domain for thresholding below.
                regionTrans = regionRingTrans.Clone();

                //外延矩形轮廓4点
                HTuple cornerRow = new HTuple(), cornerCol = new HTuple();
                // These are the four corners of the unexpanded rectangle, their rows in cornerRow and
                // their columns in cornerCol.
                double cosValue = Math.Cos(ang);
                double sinValue = Math.Sin(ang);
                // Each corner is the offset (±L, ±W) rotated by ang. The vertical part is
                // subtracted from row because image rows grow downward while the angle turns
                // counterclockwise. Example: centre (500,500), ang=0, L=100, W=40 gives tx=-100
                // and ty=40, so corner 0 is at row 460, column 400.
                double tx = (-L * cosValue - W * sinValue);
                double ty = (-L * sinValue + W * cosValue);
                cornerRow[0] = row - ty;
                cornerCol[0] = col + tx;
                tx = (L * cosValue - W * sinValue);
                ty = (L * sinValue + W * cosValue);
                cornerRow[1] = row - ty;
                cornerCol[1] = col + tx;
                tx = (L * cosValue + W * sinValue);
                ty = (L * sinValue - W * cosValue);
                cornerRow[2] = row - ty;
                cornerCol[2] = col + tx;
                tx = (-L * cosValue + W * sinValue);
                ty = (-L * sinValue - W * cosValue);
                cornerRow[3] = row - ty;
                cornerCol[3] = col + tx;

                // Four corners were set above, so cornerCount is 4 and the sort below runs four
                // passes of three comparisons each.
                int cornerCount = cornerRow.TupleLength();

                // This bubble sort orders the corners by row + column, ascending, so index 0 is
                // the corner nearest the image origin and index 3 the farthest. The edge pairs
                // 0-1, 1-3, 3-2 and 2-0 below rely on this order, with 1 the upper of the two
                // middle corners.
                for (int i = 0; i < cornerCount; i++)
                {
                    for (int j = 0; j < cornerCount; j++)
                    {
                        // This guard keeps j+1 inside the tuple. The last j of each pass does
                        // nothing.
                        if (j < cornerCount - 1)
                        {
                            if ((cornerRow[j] + cornerCol[j]) > (cornerRow[j + 1] + cornerCol[j + 1]))
                            {
                                double tempx = cornerRow[j];
                                double tempy = cornerCol[j];
                                cornerRow[j] = cornerRow[j + 1];
                                cornerCol[j] = cornerCol[j + 1];
                                cornerRow[j + 1] = tempx;
                                cornerCol[j + 1] = tempy;
                            }
                        }
                    }
                }
                // For a part wider than tall the sum puts the lower-left corner before the
                // upper-right one, so the two change places.
                if (cornerRow[1].D > cornerRow[2].D)
                {
                    double tempx = cornerRow[1], tempy = cornerCol[1];
                    cornerRow[1] = cornerRow[2]; cornerCol[1] = cornerCol[2];
                    cornerRow[2] = tempx; cornerCol[2] = tempy;
                }

                // Limiting the image domain to the band keeps the threshold from picking up pixels
                // of the part itself or anything farther out.
                HImage imageReduced = image.ReduceDomain(regionRingTrans);

                // This keeps band pixels whose gray value lies in [thredown, threup]. Connection
                // below then splits them into separate blobs, each judged on its own.
                HRegion Region = imageReduced.Threshold(defect.thredown, defect.threup);

                Region = Region.Connection();
                // When area is zero or negative the whole test is skipped. Found then stays false
                // no matter what the band holds.
                if (defect.area > 0)
                {
                    // The very large upper bound leaves only a lower limit on blob area.
                    Region = Region.SelectShape("area", "and", defect.area, 999999999.0);
                    int RegionCount = Region.CountObj();
                    if (RegionCount > 0)
                    {
                        // When connrate is zero or negative the per-blob length test is skipped.
                        // Every blob that passed the area limit then counts.
                        if (defect.connrate > 0)
                        {
                            // keptIdx collects the 1-based indices of blobs that pass. These are
                            // used later with SelectObj, whose object indices start at 1.
                            HTuple keptIdx = new HTuple();
                            for (int i = 1; i <= RegionCount; i++)
                            {
                                //计算缺陷面积及面积和总和
                                HRegion tempRegion = Region.SelectObj(i);
                                double centerCol;
                                double centerRow;
                                double area = tempRegion.AreaCenter(out centerRow, out centerCol);


                                double r1, c1, pa1, len12, len21;
                                // The blob's own rotated rectangle supplies its centre (r1, c1),
                                // used to pick the nearest edge, and its long half-length len12,
                                // used for the length ratio.
                                tempRegion.SmallestRectangle2(out r1, out c1, out pa1, out len12, out len21);

                                // condis starts far above any real distance, so the first edge
                                // always wins at first. Later edges replace it only when strictly
                                // closer, so on a tie the earlier edge is kept. DistancePl
                                // measures to the infinite line through the two corners, not to
                                // the segment.
                                double minDis = 0, condis = 99999;
                                double tempdis;
                                HHomMat2D hHomMat2D = new HHomMat2D();

                                // This finds which rectangle edge lies closest to the blob's
                                // centre. minDis becomes the length of that edge, and hHomMat2D
                                // becomes a pure translation of convexvalue + 5 pixels: up for
                                // this upper edge, +columns for the right one, down for the lower
                                // one and -columns for the left one.
                                tempdis = HMisc.DistancePl(r1, c1, cornerRow[0], cornerCol[0], cornerRow[1], cornerCol[1]);
                                if (tempdis < condis)
                                {
                                    condis = tempdis;
                                    minDis = HMisc.DistancePp(cornerRow[0], cornerCol[0], cornerRow[1], cornerCol[1]);
                                    hHomMat2D.VectorAngleToRigid(row, col, 0, row - defect.convexvalue - 5, col, 0);
                                }

                                tempdis = HMisc.DistancePl(r1, c1, cornerRow[1], cornerCol[1], cornerRow[3], cornerCol[3]);
                                if (tempdis < condis)
                                {
                                    condis = tempdis;
                                    minDis = HMisc.DistancePp(cornerRow[1], cornerCol[1], cornerRow[3], cornerCol[3]);
                                    hHomMat2D.VectorAngleToRigid(row, col, 0, row, col + defect.convexvalue + 5, 0);
                                }


                                tempdis = HMisc.DistancePl(r1, c1, cornerRow[2], cornerCol[2], cornerRow[3], cornerCol[3]);
                                if (tempdis < condis)
                                {
                                    condis = tempdis;
                                    minDis = HMisc.DistancePp(cornerRow[2], cornerCol[2], cornerRow[3], cornerCol[3]);
                                    hHomMat2D.VectorAngleToRigid(row, col, 0, row + defect.convexvalue + 5, col, 0);
                                }


                                tempdis = HMisc.DistancePl(r1, c1, cornerRow[2], cornerCol[2], cornerRow[0], cornerCol[0]);
                                if (tempdis < condis)
                                {
                                    condis = tempdis;
                                    minDis = HMisc.DistancePp(cornerRow[2], cornerCol[2], cornerRow[0], cornerCol[0]);
                                    hHomMat2D.VectorAngleToRigid(row, col, 0, row, col - defect.convexvalue - 5, 0);
                                }

                                // The shifted copy of regionRect reaches convexvalue+5 pixels past
                                // the chosen side, which covers the band lying convexvalue to
                                // convexvalue+2 pixels out. The shift is along image rows or
                                // columns, not along the rectangle's own axes. interRegion is the
                                // part of the blob inside that shifted copy.
                                HRegion Transdistance = regionRect.AffineTransRegion(hHomMat2D, "nearest_neighbor");
                                HRegion interRegion = Transdistance.Intersection(tempRegion);


                                // This is the blob's full length (2·len12) as a percentage of the
                                // nearest edge's length, truncated to int, and it must exceed
                                // connrate. Example: len12=30 and an edge of 200 give 60/200·100 =
                                // 30, so the blob passes when connrate is below 30.
                                if ((int)(len12 * 2 / minDis * 100) > defect.connrate)
                                {
                                    if (defect.filter)
                                    {
                                        // Closing the union of the part rectangle and the blob
                                        // section with radius convexvalue fills the space between
                                        // them. Removing both originals then leaves only the gap
                                        // pixels between part and blob.
                                        HRegion RealUnion = regionRect.Union2(interRegion);
                                        RealUnion = RealUnion.ClosingCircle(defect.convexvalue);
                                        HRegion regionreal = RealUnion.Difference(regionRect).Difference(interRegion);
                                        HImage gapImage = image.ReduceDomain(regionreal);
                                        // Gap pixels with gray value in [thresholddown,
                                        // thresholdup] are grouped into blobs of at least touarea.
                                        // The candidate is kept only when no such gap blob exists;
                                        // a single qualifying gap blob discards it.
                                        HRegion hRegiontou = gapImage.Threshold(defect.thresholddown, defect.thresholdup);
                                        hRegiontou = hRegiontou.Connection();
                                        hRegiontou = hRegiontou.SelectShape("area", "and", defect.touarea, 9999999);
                                        if (hRegiontou.CountObj() == 0)
                                        {
                                            keptIdx = keptIdx.TupleConcat(i);

                                            if (AppCfg.Cfg.showMode)
                                            {
                                                //缺陷信息
                                                FlawInfo flaw = new FlawInfo();
                                                flaw.hRegion = Region.SelectObj(i);
                                                flaw.CalFeatures();
                                                flaw.imgChannel = defect.imgchannel;
                                                // area_rate is the blob's pixel area divided by the
                                                // edge length, times 100. It is not the length ratio
                                                // tested above.
                                                flaw.area_rate = (int)((area / minDis) * 100);
                                                flaw.desc = "双胞多晶比例:" + flaw.area_rate.ToString() + ",过滤面积:" + defect.touarea.ToString();
                                                defectData.flawInfos.Add(flaw);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        keptIdx = keptIdx.TupleConcat(i);
                                        if (AppCfg.Cfg.showMode)
                                        {
                                            //缺陷信息
                                            FlawInfo flaw = new FlawInfo();
                                            flaw.desc = "双胞多晶比例";
                                            flaw.hRegion = Region.SelectObj(i);
                                            flaw.CalFeatures();
                                            flaw.imgChannel = defect.imgchannel;
                                            flaw.area_rate = (int)((area / minDis) * 100);
                                            defectData.flawInfos.Add(flaw);
                                        }
                                    }
                                }

                                Transdistance.Dispose();
                                interRegion.Dispose();
                            }

                            // From here on RegionCount is the number of kept blobs. When none are
                            // kept, Region stays as all area-passing blobs, but the zero count
                            // stops any report below.
                            RegionCount = keptIdx.TupleLength();
                            if (RegionCount > 0)
                            {
                                // Only the kept blobs remain in Region, and the final area and
                                // union are taken from them.
                                Region = Region.SelectObj(keptIdx).Connection();
                            }
                        }

                        // When connrate was zero or negative, RegionCount still holds the count
                        // from the area selection, so every blob at or above the area limit leads
                        // to a report.
                        if (RegionCount > 0)
                        {
                            //根据阈值判定最终面积,数量
                            HTuple Features = Region.RegionFeatures("area");
                            defectData.funtype = "双胞多晶";
                            res = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                // defectData.area is the largest single blob area. The union
                                // merges all remaining blobs into one region for display.
                                defectData.area = Features.TupleMax();
                                defectData.DefectRegion = Region.Union1();
                            }
                            defectData.Found = true;
                            Features.Dispose();
                            Features = null;
                        }
                    }
                }
                // Region and the reduced image are released whether or not a defect was reported.
                Region.Dispose();
                Region = null;

                imageReduced.Dispose();
                imageReduced = null;

            }
            catch (Exception ex)
            {
                AppLog.Error("FindDoubleDDefect Error:" + ex.ToString());
                res = false;
            }

            // ProcTime is set after the catch, so it is recorded on failure as well.
            defectData.ProcTime = timer.GetTime();
            return res;

        }



        /// <summary>
        /// 寻找暗切缺陷
        /// </summary>
        /// <param name="defect">缺陷数据结构体</param>
        /// <param name="regionTrans">相对坐标域</param>
        /// <param name="image">原图</param>
        /// <param name="defectData">输出的最终缺陷结果集合</param>
        /// <returns>正确执行返回true, 执行抛异常返回false</returns>
        public bool FindDarkSplit(DarkSplitInfo defect, HRegion regionTrans, HRegion regionBase, HImage image, out DefectData defectData)
        {
            // Treats each connected part of regionTrans as one line and segments it by threshold
            // or by contrast to regionBase's mean. The first line with no segment, an open outline
            // or a too-short single segment is reported and ends the scan. Lines that break into
            // too many blocks are counted, and that count is compared with splitNum after the
            // loop. res becomes true only at the end of the try block, so false means an
            // exception.
            bool res = false;
            TimeCount timer = new TimeCount();
            timer.Reset();
            defectData = new DefectData();

            try
            {
                // Each connected component is checked separately. Its own rotated rectangle gives
                // the reference length for that line.
                HRegion connectedRegions = regionTrans.Connection();
                int connectedRegionCount = connectedRegions.CountObj();
                int splitnum = 0;
                HRegion DefectRegion = new HRegion();
                DefectRegion.GenEmptyRegion();

                for (int i = 1; i <= connectedRegionCount; i++)
                {
                    HRegion lineRegion = connectedRegions.SelectObj(i);
                    double row, col, phi, length1, length2;
                    // length1 is the long half-length, the reference length for the ratio further
                    // down.
                    lineRegion.SmallestRectangle2(out row, out col, out phi, out length1, out length2);

                    // Thresholding happens only inside the current line, so neighbouring lines
                    // cannot add pieces.
                    HImage imageReduced = image.ReduceDomain(lineRegion);
                    HRegion imageThreshold;
                    if (defect.thretype == 0)
                    {
                        //阈值分割
                        imageThreshold = imageReduced.Threshold((double)defect.thredown, (double)defect.threup);
                    }
                    else
                    {
                        //均值对比
                        double mean, dev;
                        // The mean is taken over regionBase in the whole image and is the same for
                        // every line; dev is not used.
                        mean = image.Intensity(regionBase, out dev);
                        double minT = 0;
                        double maxT = 255;
                        // Example: mean 120 and threfun 30 give [0, 90] for dark flaws and [150,
                        // 255] for light ones. The clamps keep the dark upper bound at 5 or more
                        // and the light lower bound at 250 or less. Any other contrast value keeps
                        // the full 0–255 range, so the whole line is selected.
                        if (defect.contrast == DefectContrast.暗瑕疵)
                        {
                            maxT = Math.Max(mean - defect.threfun, 5);
                        }
                        else if (defect.contrast == DefectContrast.亮瑕疵)
                        {
                            minT = Math.Min(mean + defect.threfun, 250);
                        }
                        imageThreshold = imageReduced.Threshold(minT, maxT);
                    }
                    // Opening with radius splitOpen removes specks and thin links. Closing with
                    // radius splitClose bridges small gaps. A value of zero or less skips that
                    // step.
                    if (defect.splitOpen > 0) imageThreshold = imageThreshold.OpeningCircle(defect.splitOpen);
                    if (defect.splitClose > 0) imageThreshold = imageThreshold.ClosingCircle(defect.splitClose);

                    //connectedRegions目标缺陷区域
                    HRegion regionVins = imageThreshold.Connection();
                    // Pieces smaller than defect.area are dropped. How many remain decides which
                    // branch below runs: none, exactly one, or more than splitCount.
                    regionVins = regionVins.SelectShape("area", "and", defect.area, 9999999);
                    int areaCount = regionVins.CountObj();

                    // With no piece left the whole line has failed. It is reported with the line's
                    // own region, and break stops checking the remaining lines. The total-split
                    // check after the loop still runs.
                    if (areaCount == 0)
                    {
                        res = true;
                        if (AppCfg.Cfg.showMode) defectData.TransRegion = regionTrans.Clone();
                        defectData.Found = true;
                        defectData.funtype = "灰度或线段长度不合适";

                        //缺陷信息
                        FlawInfo flaw = new FlawInfo();
                        flaw.desc = "灰度或线段长度不合适";
                        flaw.hRegion = lineRegion.Clone();
                        flaw.CalFeatures();
                        flaw.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flaw);

                        break;
                    }
                    else if (areaCount == 1)
                    {
                        // FillUp fills the piece's holes, so region1 is the hole area and
                        // closeRate is hole area as a percentage of the filled area. Example:
                        // filled 1000 pixels with a 700-pixel hole gives 70, which passes. Below
                        // 50 the piece is reported as not closed and the scan stops.
                        if (defect.needClose)
                        {
                            HRegion region = regionVins.FillUp();
                            HRegion region1 = region.Difference(regionVins);
                            double closeRate = region1.Area / region.Area * 100;

                            if (closeRate < 50)
                            {
                                defectData.Found = true;
                                defectData.funtype = "闭合面积比例";
                                //缺陷信息
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "闭合面积比例";
                                flaw.hRegion = regionVins.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)closeRate;
                                defectData.flawInfos.Add(flaw);
                                break;
                            }
                        }
                        else
                        {
                            double r1, c1, pa1, len12, len21;
                            regionVins.SmallestRectangle2(out r1, out c1, out pa1, out len12, out len21);
                            // This is the piece's long half-length as a percentage of the line's,
                            // rounded to one decimal. Example: len12=45 and length1=50 give 90.0,
                            // which is reported when splitRate is above 90.
                            double rate = Math.Round(len12 / length1 * 100, 1);
                            if (rate < defect.splitRate)
                            {
                                defectData.Found = true;
                                defectData.funtype = "单条长度比例";
                                //缺陷信息
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "单条长度比例";
                                flaw.hRegion = regionVins.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = (int)rate;
                                defectData.flawInfos.Add(flaw);
                                break;
                            }
                        }
                    }
                    else if (areaCount > defect.splitCount)
                    {
                        // This branch runs only with two or more pieces (none and one are handled
                        // above) and more than splitCount of them. Piece counts from 2 up to
                        // splitCount take no action.
                        if (defect.needClose)
                        {
                            bool hasClose = false;
                            // The search stops at the first piece whose closeRate is above 50.
                            // Here exactly 50 does not count as closed, while the single-piece
                            // branch lets 50 pass.
                            for (int j = 1; j <= areaCount; j++)
                            {
                                HRegion onev = regionVins.SelectObj(j);
                                HRegion region = onev.FillUp();
                                HRegion region1 = region.Difference(onev);
                                double closeRate = region1.Area / region.Area * 100;
                                if (closeRate > 50)
                                {
                                    hasClose = true;
                                    break;
                                }

                            }
                            if (hasClose == false)
                            {
                                defectData.Found = true;
                                defectData.funtype = "闭合面积比例";
                                //缺陷信息
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "闭合面积比例";
                                flaw.hRegion = regionVins.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                flaw.area_rate = 0;
                                defectData.flawInfos.Add(flaw);
                                break;
                            }
                        }
                        else
                        {
                            // Pieces from every line that reaches this branch accumulate in
                            // DefectRegion. They are shown only when the overall split count
                            // exceeds splitNum.
                            DefectRegion = DefectRegion.ConcatObj(regionVins);
                            // Values at or below zero become 1, so the closing rectangle below is
                            // at least 1×1.
                            if (defect.splitLenX <= 0) defect.splitLenX = 1;
                            if (defect.splitLenY <= 0) defect.splitLenY = 1;
                            // Closing the union of pieces with a splitLenX×splitLenY rectangle
                            // joins pieces whose gaps the rectangle can bridge. Blocks that still
                            // stand apart after Connection count as breaks.
                            HRegion regionTemp = regionVins.Union1().ClosingRectangle1((int)defect.splitLenX, (int)defect.splitLenY);
                            regionTemp = regionTemp.Connection();
                            int blockCount = regionTemp.CountObj();

                            // A line adds one to splitnum however many blocks it has. Each block
                            // is still listed as its own flaw.
                            if (blockCount > defect.splitCount)
                            {
                                splitnum++;
                                defectData.Found = true;
                                defectData.funtype = "单条断开数";

                                for (int j = 1; j <= regionTemp.CountObj(); j++)
                                {
                                    //缺陷信息
                                    FlawInfo flaw = new FlawInfo();
                                    flaw.desc = "单条断开数";
                                    flaw.hRegion = regionTemp.SelectObj(j);
                                    flaw.CalFeatures();
                                    flaw.imgChannel = defect.imgchannel;
                                    // area_rate is the block area as a percentage of the whole
                                    // regionTrans, covering all lines, not only the current one.
                                    flaw.area_rate = (int)(flaw.hRegion.Area / regionTrans.Area * 100);
                                    defectData.flawInfos.Add(flaw);
                                }
                            }
                            regionTemp.Dispose();
                            regionTemp = null;
                        }
                    }

                    lineRegion.Dispose();
                    lineRegion = null;

                    imageReduced.Dispose();
                    imageReduced = null;

                    regionVins.Dispose();
                    regionVins = null;
                }

                // Only lines counted at the break-count test add to splitnum. Paths that break
                // early leave it unchanged.
                if (splitnum > defect.splitNum)
                {
                    // The overall result replaces whatever funtype a line set earlier. Found is
                    // already true in that case.
                    res = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        defectData.TransRegion = regionTrans.Clone();
                        defectData.DefectRegion = DefectRegion.Clone();
                    }
                    defectData.funtype = "总断开条数";
                    defectData.Found = true;
                }

                connectedRegions.Dispose();
                connectedRegions = null;

                DefectRegion.Dispose();
                DefectRegion = null;
                // res becomes true here whether or not anything was found.
                res = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindSplitDefect Error:" + ex.ToString());
            }
            // ProcTime is set after the catch, so a failed run also records its time.
            defectData.ProcTime = timer.GetTime();
            return res;
        }


        /// <summary>
        /// 寻找划痕
        /// </summary>
        /// <param name="defect">缺陷结构体数据</param>
        /// <param name="regionTrans">相对域</param>
        /// <param name="imgReduce">原图</param>
        /// <param name="defectData">输出的缺陷结果</param>
        /// <returns>正确执行返回true, 执行抛异常返回false</returns>
        public bool FindScratchesDefect(ScratchesInfo defect, HRegion regionTrans, HImage imgReduce, out DefectData defectData)
        {
            // Finds dark or light line-shaped structures in imgReduce with Gaussian line
            // extraction and merges collinear pieces into region candidates. It then filters them
            // by distance from the border of regionTrans, by length and by elongation, and reports
            // what remains. When defect.enabled is false it returns true with no flaws. ProcTime
            // is set inside the try block, so after an exception it keeps its default value.
            bool res = false;
            defectData = new DefectData();

            TimeCount timer = new TimeCount();
            timer.Reset();
            try
            {
                //原始图像
                if (AppCfg.Cfg.showMode) defectData.TransRegion = regionTrans.Clone();

                // Any contrast value other than dark is treated as light.
                string strContrast = defect.contrast == DefectContrast.暗瑕疵 ? "dark" : "light";
                if (defect.enabled)
                {
                    if (defect.useDerivate == true)
                    {
                        // This is the gradient magnitude of Gaussian derivatives with sigma
                        // derSigma. ScaleImageMax stretches it so its maximum becomes 255, so the
                        // low and high thresholds below then act on edge strength rather than raw
                        // gray values. The reassignment changes only the local variable.
                        HImage imgT = imgReduce.DerivateGauss(defect.derSigma, "gradient");
                        imgReduce = imgT.ScaleImageMax();
                    }
                    // LinesGauss smooths with sigma smoothvalue and keeps line points by
                    // hysteresis between low and high on the line response. The other arguments
                    // select line width extraction, the bar-shaped line model and joining at
                    // junctions.
                    HXLDCont HXLDCont = imgReduce.LinesGauss(defect.smoothvalue, defect.low, defect.high, strContrast, "true", "bar-shaped", "true");
                    // Contours that continue one another along roughly one line are joined within
                    // the given gap, shift and angle limits. Their attributes are kept.
                    HXLDCont HXLDCont_Unions = HXLDCont.UnionCollinearContoursXld(10, 2, 2, 0.1, "attr_keep");

                    HRegion regionDefect = new HRegion();
                    regionDefect.GenEmptyRegion();
                    int unionCount = HXLDCont_Unions.CountObj();
                    for (int i = 0; i < unionCount; i++)
                    {
                        HXLDCont HXLDCont_Unioned = HXLDCont_Unions.SelectObj(i + 1);
                        HTuple R;
                        HTuple C;
                        HXLDCont_Unioned.GetContourXld(out R, out C);
                        HRegion hRegion_Temp = new HRegion();
                        // Each merged contour's points become a polygon region, so a scratch turns
                        // into a thin region along its path.
                        hRegion_Temp.GenRegionPolygon(R, C);
                        regionDefect = regionDefect.ConcatObj(hRegion_Temp);
                    }

                    // These pre-flaw entries list every candidate before any filter, which lets
                    // the display show what the filters removed.
                    if (AppCfg.Cfg.showMode)
                    {
                        for (int i = 1; i <= regionDefect.CountObj(); i++)
                        {
                            //预缺陷信息
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "划痕";
                            flaw.hRegion = regionDefect.SelectObj(i);
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(flaw);
                        }
                    }

                    int count = regionDefect.CountObj();
                    if (defect.erovalue > 0 && count > 0)
                    {
                        // Intersecting with regionTrans eroded by erovalue+0.5 drops everything
                        // within about erovalue pixels of its border. Connection can split one
                        // candidate into several, and the area ≥ 1 selection discards empty
                        // results.
                        regionDefect = regionDefect.Intersection(regionTrans.ErosionCircle(defect.erovalue + 0.5)).Connection();
                        regionDefect = regionDefect.SelectShape("area", "and", 1, 9999999);
                        count = regionDefect.CountObj();
                    }

                    if (defect.minlength > 0 && count > 0)
                    {
                        // rect2_len1 is half the length of the smallest rotated rectangle, so
                        // minlength and maxlength bound half the scratch length. Example: a
                        // 40-pixel scratch has rect2_len1 of about 20.
                        regionDefect = regionDefect.SelectShape("rect2_len1", "and", defect.minlength, defect.maxlength);
                        count = regionDefect.CountObj();
                    }

                    // select collects the 1-based indices of regions that pass the elongation
                    // test.
                    HTuple select = new HTuple();
                    if (defect.whRatio > 0 && count > 0)
                    {
                        HRegion temp = new HRegion();
                        HTuple data = new HTuple();
                        HTuple data1 = new HTuple();
                        for (int i = 1; i <= count; i++)
                        {
                            temp = regionDefect.SelectObj(i);
                            // A fresh tuple each pass holds the two feature names, so
                            // RegionFeatures returns half-length and half-width in that order.
                            data = new HTuple();
                            data.Dispose();
                            data[0] = "rect2_len1";
                            data[1] = "rect2_len2";
                            data1 = temp.RegionFeatures(data);
                            double win = data1[0];
                            double hin = data1[1];
                            double hwRatio = (win / hin);
                            // This keeps regions whose half-length over half-width exceeds
                            // whRatio. Example: 20 and 2 give 10, which is kept when whRatio is
                            // below 10. A zero width makes the double division infinite rather
                            // than throwing, and the hin > 0 test then rejects it.
                            if (defect.whRatio < hwRatio && hin > 0 && win > 0)
                            {
                                select = select.TupleConcat(i);
                            }
                        }

                        temp.Dispose();
                        temp = null;
                        data.Dispose();
                        data = null;
                        data1.Dispose();
                        data1 = null;

                        // Only the indices collected in select remain. When whRatio is zero or
                        // less this step is skipped and every region left after the earlier
                        // filters stays.
                        regionDefect = regionDefect.SelectObj(select).Connection();
                    }

                    count = regionDefect.CountObj();

                    // DefectCount is the number of regions left after all filters. With none left
                    // Found stays false, though the method still returns true.
                    if (count > 0)
                    {
                        defectData.DefectCount = count;
                        defectData.Found = true;
                        defectData.funtype = "动态面积比例";
                    }

                    if (AppCfg.Cfg.showMode)
                    {
                        for (int i = 1; i <= regionDefect.CountObj(); i++)
                        {
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "划伤";
                            flaw.hRegion = regionDefect.SelectObj(i);
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }

                    }
                    HXLDCont.Dispose();
                    HXLDCont = null;
                    HXLDCont_Unions.Dispose();
                    HXLDCont_Unions = null;
                    regionDefect.Dispose();
                    regionDefect = null;

                    select.Dispose();
                    select = null;
                }
                // This runs only on the normal path, so ProcTime and res are set together.
                defectData.ProcTime = timer.GetTime();
                res = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindScratchesDefect Error:" + ex.ToString());
            }

            return res;
        }


        /// <summary>
        /// 查找晶粒
        /// </summary>
        /// <param name="defect">缺陷数据结构体</param>
        /// <param name="transData">对位坐标变换数据</param>
        /// <param name="regionTrans">接触相对坐标域</param>
        /// <param name="image">原图</param>
        /// <param name="chipModel">晶粒模板</param>
        /// <param name="defectData">输出的缺陷结果</param>
        /// <param name="reduceRegion">晶粒区域相对坐标域</param>
        /// <returns>正确执行返回true, 执行抛异常返回false</returns>
        public bool FindChipError(ChipErrorInfo defect, TransInfo transData, HRegion regionTrans, HImage image, HShapeModel chipModel, out DefectData defectData, out HRegion reduceRegion)
        {
            // Expects regionTrans to have exactly three parts. It places each part in the image
            // through the alignment pose and asks CheckChip for a chip there, in the order red,
            // green, blue. The first tilted chip, a missing chip, or two adjacent chips that are
            // too close is reported. Any other part count gives true with Found false. Each early
            // return leaves ProcTime unset. reduceRegion collects the dilated found chips for the
            // caller.
            bool res = false;
            TimeCount timer = new TimeCount();
            timer.Reset();
            defectData = new DefectData();
            reduceRegion = new HRegion();
            reduceRegion.GenEmptyRegion();
            try
            {
                HRegion regionConnect = regionTrans.Connection();
                // Parts are sorted ascending by the column of each one's first point. Index 3 is
                // taken as red, 2 as green and 1 as blue.
                HRegion RegionSort = regionConnect.SortRegion("first_point", "true", "column");
                if (RegionSort.CountObj() == 3)
                {
                    //红色
                    HHomMat2D hHomMat2D = new HHomMat2D();
                    // This rigid transform maps the model pose (row, column, angle) onto the
                    // matched pose, so a region drawn on the model lands on the part in this
                    // image.
                    hHomMat2D.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);

                    HRegion redRegion = RegionSort.SelectObj(3);
                    HRegion redRegionTrans = redRegion.AffineTransRegion(hHomMat2D, "nearest_neighbor");

                    HRegion OutRegion = null;
                    // A null result means no chip was found in that place. OutRegion, when not
                    // null, holds candidates that are shown as pre-flaws.
                    HRegion FindRedRegion = CheckChip(redRegionTrans, image, defect.RedLoc, chipModel, out OutRegion);
                    if (AppCfg.Cfg.showMode && OutRegion != null)
                    {
                        for (int i = 1; i <= OutRegion.CountObj(); i++)
                        {
                            //预缺陷信息
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "红";
                            flaw.hRegion = OutRegion.SelectObj(i);
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            flaw.area_rate = 1;
                            defectData.preFlawInfos.Add(flaw);
                        }
                    }

                    if (FindRedRegion != null)
                    {
                        double row, col, phi, Length1, Length2;
                        FindRedRegion.SmallestRectangle2(out row, out col, out phi, out Length1, out Length2);
                        // SmallestRectangle2 gives phi in (-π/2, π/2], so this value is 0° when
                        // the long axis is vertical and 90° when it is horizontal. Example: phi =
                        // 1.4 rad gives about 9.8°, which is reported when AngleDiff is below
                        // that.
                        double recAngleValue = Math.PI / 2 - Math.Abs(phi);
                        HTuple recTempValue1 = new HTuple(recAngleValue);
                        double recAngleResult = recTempValue1.TupleDeg();
                        if (recAngleResult > defect.RedLoc.AngleDiff)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.defectID1;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "晶粒错误";
                            flaw.hRegion = FindRedRegion.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                            // Returning here skips the green and blue checks and leaves ProcTime
                            // unset.
                            return true;
                        }
                    }
                    //绿色
                    HRegion greenRegion = RegionSort.SelectObj(2);
                    HRegion greenRegionTrans = greenRegion.AffineTransRegion(hHomMat2D, "nearest_neighbor");

                    HRegion OutGreenRegion = null;
                    HRegion FindGreenRegion = CheckChip(greenRegionTrans, image, defect.GreenLoc, chipModel, out OutGreenRegion);
                    if (AppCfg.Cfg.showMode && OutGreenRegion != null)
                    {
                        for (int i = 1; i <= OutGreenRegion.CountObj(); i++)
                        {
                            //预缺陷信息
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "绿";
                            flaw.hRegion = OutGreenRegion.SelectObj(i);
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            flaw.area_rate = 1;
                            defectData.preFlawInfos.Add(flaw);
                        }
                    }
                    if (FindGreenRegion != null)
                    {
                        double row, col, phi, Length1, Length2;
                        FindGreenRegion.SmallestRectangle2(out row, out col, out phi, out Length1, out Length2);
                        double recAngleValue = Math.PI / 2 - Math.Abs(phi);
                        HTuple recTempValue1 = new HTuple(recAngleValue);
                        double recAngleResult = recTempValue1.TupleDeg();
                        if (recAngleResult > defect.GreenLoc.AngleDiff)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.defectID1;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "晶粒错误";
                            flaw.hRegion = FindGreenRegion.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                            return true;
                        }
                    }

                    //蓝色
                    HRegion blueRegion = RegionSort.SelectObj(1);
                    HRegion blueRegionTrans = blueRegion.AffineTransRegion(hHomMat2D, "nearest_neighbor");

                    HRegion OutBlueRegion = null;
                    HRegion FindBlueRegion = CheckChip(blueRegionTrans, image, defect.BlueLoc, chipModel, out OutBlueRegion);
                    if (AppCfg.Cfg.showMode && OutBlueRegion != null)
                    {
                        for (int i = 1; i <= OutBlueRegion.CountObj(); i++)
                        {
                            //预缺陷信息
                            PreFlawInfo flaw = new PreFlawInfo();
                            flaw.desc = "蓝";
                            flaw.hRegion = OutBlueRegion.SelectObj(i);
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            flaw.area_rate = 1;
                            defectData.preFlawInfos.Add(flaw);
                        }
                    }

                    if (FindBlueRegion != null)
                    {
                        double row, col, phi, Length1, Length2;
                        FindBlueRegion.SmallestRectangle2(out row, out col, out phi, out Length1, out Length2);
                        double recAngleValue = Math.PI / 2 - Math.Abs(phi);
                        HTuple recTempValue1 = new HTuple(recAngleValue);
                        double recAngleResult = recTempValue1.TupleDeg();
                        if (recAngleResult > defect.BlueLoc.AngleDiff)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.defectID1;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "晶粒错误";
                            flaw.hRegion = FindBlueRegion.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                            return true;
                        }
                    }

                    // With all three chips missing, one flaw covers the three sorted parts and
                    // uses defectID rather than defectID1.
                    if (FindRedRegion == null && FindGreenRegion == null && FindBlueRegion == null)
                    {
                        defectData.Found = true;
                        defectData.defectID = defect.defectID;
                        //缺陷信息
                        FlawInfo flaw = new FlawInfo();
                        flaw.desc = "少晶粒";
                        flaw.hRegion = RegionSort.Clone();
                        flaw.CalFeatures();
                        flaw.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flaw);
                    }
                    else
                    {
                        // Because of the else-if chain, only the first missing colour in red,
                        // green, blue order is reported. Each colour uses the defectID of its own
                        // location settings.
                        if (FindRedRegion == null)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.RedLoc.defectID;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "少红晶粒";
                            flaw.hRegion = redRegionTrans.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }
                        else if (FindGreenRegion == null)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.GreenLoc.defectID;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "少绿晶粒";
                            flaw.hRegion = greenRegionTrans.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }
                        else if (FindBlueRegion == null)
                        {
                            defectData.Found = true;
                            defectData.defectID = defect.BlueLoc.defectID;
                            //缺陷信息
                            FlawInfo flaw = new FlawInfo();
                            flaw.desc = "少蓝晶粒";
                            flaw.hRegion = blueRegionTrans.Clone();
                            flaw.CalFeatures();
                            flaw.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flaw);
                        }

                        // Each found chip is dilated by a circle of radius 6.5 and added to
                        // reduceRegion. This happens even when one of the chips is missing.
                        if (FindRedRegion != null)
                        {
                            reduceRegion = reduceRegion.Union2(FindRedRegion.DilationCircle(6.5));
                        }
                        if (FindGreenRegion != null)
                        {
                            reduceRegion = reduceRegion.Union2(FindGreenRegion.DilationCircle(6.5));
                        }
                        if (FindBlueRegion != null)
                        {
                            reduceRegion = reduceRegion.Union2(FindBlueRegion.DilationCircle(6.5));
                        }

                        // Spacing is checked only when all three chips were found. Red is compared
                        // with green, then green with blue; red and blue are never compared.
                        if (FindRedRegion != null && FindGreenRegion != null && FindBlueRegion != null)
                        {
                            HTuple dis, r1, c1, r2, c2;
                            // DistanceRrMin returns the smallest distance between any pixels of
                            // the two regions. Below DistanceDiff both chips are flagged with
                            // defectID1 and the method returns.
                            dis = FindRedRegion.DistanceRrMin(FindGreenRegion, out r1, out c1, out r2, out c2);
                            if (dis < defect.DistanceDiff)
                            {
                                defectData.Found = true;
                                defectData.defectID = defect.defectID1;
                                //缺陷信息
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "红绿间距错误:" + dis;
                                flaw.hRegion = FindRedRegion.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);

                                defectData.Found = true;
                                defectData.defectID = defect.defectID1;
                                //缺陷信息
                                FlawInfo flaw1 = new FlawInfo();
                                flaw1.desc = "红绿间距错误:" + dis;
                                flaw1.hRegion = FindGreenRegion.Clone();
                                flaw1.CalFeatures();
                                flaw1.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw1);

                                return true;
                            }

                            dis = FindGreenRegion.DistanceRrMin(FindBlueRegion, out r1, out c1, out r2, out c2);
                            if (dis < defect.DistanceDiff)
                            {
                                defectData.Found = true;
                                defectData.defectID = defect.defectID1;
                                //缺陷信息
                                FlawInfo flaw = new FlawInfo();
                                flaw.desc = "绿蓝间距错误:" + dis;
                                flaw.hRegion = FindGreenRegion.Clone();
                                flaw.CalFeatures();
                                flaw.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw);

                                defectData.Found = true;
                                defectData.defectID = defect.defectID1;
                                //缺陷信息
                                FlawInfo flaw1 = new FlawInfo();
                                flaw1.desc = "绿蓝间距错误:" + dis;
                                flaw1.hRegion = FindBlueRegion.Clone();
                                flaw1.CalFeatures();
                                flaw1.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flaw1);

                                return true;
                            }
                        }
                    }
                }
                // This is reached when nothing was flagged, after a missing-chip report, or when
                // the part count was not three.
                res = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindSplitDefect Error:" + ex.ToString());
            }

            // ProcTime is set here only on paths that did not return early.
            defectData.ProcTime = timer.GetTime();
            return res;
        }
    }
}
