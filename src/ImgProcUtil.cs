/*
 * Turns raw shape-match hits (row, column, angle and score tuples) into rows of chip entries
 * inside a ResultInfo, and measures how far a wafer image is rotated. SortMatch sorts hits by row
 * and splits them into rows by gap or line-fit tests. SortMatchPlus instead grows clusters on a
 * grid through pitch and bearing tests, fills empty grid cells and ranks clusters into regions.
 * Both write into result.SmallsByRow with keys from 1 and read per-position settings through
 * newProduct.GetPos((int)result.Pos). CalAngle loads region files and shape models, matches the
 * model channel, and combines the mean match angle with line fits over the rows SortMatch builds.
 * The rest are small HALCON helpers for channel splitting, mean grey value, defect colours,
 * rectangle corners and a threshold angle.
 */
using HalconDotNet;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Brivono.Algorithm.Chip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Brivono.Algorithm.CSP
{
    /// <summary>
    /// Has no fields of its own. The sorting methods also read the global AppCfg.Cfg.showMode and
    /// save_ng flags and log through AppLog.
    /// </summary>
    public static class ImgProcUtil
    {
        /// <summary>
        /// Binds a native entry point named CopyMemory in kernel32 that takes a destination
        /// pointer, a source pointer and a byte count.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern long CopyMemory(IntPtr dest, IntPtr source, int size);

        /// <summary>
        /// Groups the hits into rows and stores one SmallInfoMap per row in result.SmallsByRow,
        /// with keys 1, 2, 3 in top-to-bottom order. Each row's entries are ordered by column.
        /// DistanceY is the row pitch in pixels and sets the split threshold. It then marks
        /// near-duplicate and edge hits as IsRepeat, and, when MergeChannel is set and isAngle is
        /// false, stores per-channel offsets for every row. With isAngle true, no crops are made
        /// and no channel offsets are computed.
        /// </summary>
        public static void SortMatch(ProductInfo newProduct, HTuple Row, HTuple Col, HTuple Angle, HTuple Scor, int DistanceY, ref ResultInfo result, ParamFile paramFile, bool isAngle = false)
        {
            try
            {
                // One sort index, taken from the row values, reorders all four tuples, so entry i
                // of the sorted tuples still describes a single hit.
                HTuple sortedRowsIndex = Row.TupleSortIndex();
                HTuple sortedRows = Row.TupleSelect(sortedRowsIndex);
                HTuple sortedCols = Col.TupleSelect(sortedRowsIndex);
                HTuple sortedAngle = Angle.TupleSelect(sortedRowsIndex);
                HTuple sortedScore = Scor.TupleSelect(sortedRowsIndex);
                // With no hits the loop below adds no rows, and readRowCount further down becomes
                // 0.
                int tupleLength = Row.TupleLength();
                // index is the next write slot in the current row buffer. It goes back to 0 each
                // time a row is closed.
                int index = 0;
                // sRows, sCols, sAngles and sScores buffer the current row in row order. The OK
                // tuples hold that same row re-sorted by column at the moment it is closed, and
                // SortY is the sort index used for that.
                HTuple sRows = new HTuple(), sCols = new HTuple(), sAngles = new HTuple(), sScores = new HTuple(), SortY = new HTuple(),
                    OKRows = new HTuple(), OKCols = new HTuple(), OKAngles = new HTuple(), OKScores = new HTuple();
                // map collects the SmallInfos of the row being built. After each row is stored it
                // is replaced by a fresh map with the same header values.
                SmallInfoMap map = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, result.Deforms, paramFile, result.Pos);
                map.SmallInfos = new List<SmallInfo>();
                map.ImgEmp = result.imgEmp;
                // Row keys start at 1. The later loops read result.SmallsByRow[1] up to [Count],
                // so the keys must run from 1 without gaps.
                int RowIndex = 1;
                for (int i = 0; i < tupleLength; i++)
                {
                    // Appends hit i to the row buffer before the test decides whether the row ends
                    // after it.
                    sRows[index] = sortedRows.TupleSelect(i);
                    sCols[index] = sortedCols.TupleSelect(i);
                    sAngles[index] = sortedAngle.TupleSelect(i);
                    sScores[index] = sortedScore.TupleSelect(i);
                    index++;
                    // 感应前后两个位置是否在同一行
                    if (i != tupleLength - 1)
                    {
                        // DistanceRow is the plain row gap from hit i to the next hit in row
                        // order. It is used only while the buffer holds two points or fewer.
                        HTuple DistanceRow = new HTuple(), DistanceToLine = new HTuple();
                        // Because the tuples are row-sorted, this gap is never negative before the
                        // absolute value is taken. The absolute value keeps the comparison
                        // one-sided.
                        HOperatorSet.TupleAbs(sortedRows.TupleSelect(i) - sortedRows.TupleSelect(i + 1), out DistanceRow);
                        // With three or more buffered points, hit i included, a line is fitted
                        // through the buffer. A row that slopes across the image then stays
                        // together even when its row values drift by more than the plain gap
                        // threshold.
                        if (sRows.TupleLength() > 2)
                        {
                            HXLDCont xLDCont = new HXLDCont();
                            // The buffered points, in row order, become a polygon contour for the
                            // line fit.
                            xLDCont.GenContourPolygonXld(sRows, sCols);
                            HTuple rowBegin, colBegin, rowEnd, colEnd, nr, nc, dist;
                            // Robust Tukey line fit: -1 uses all contour points, 0 clips no end
                            // points, up to 5 iterations, clipping factor 2. The fitted segment
                            // runs from rowBegin/colBegin to rowEnd/colEnd.
                            xLDCont.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin, out colBegin, out rowEnd, out colEnd, out nr, out nc, out dist);
                            HTuple crossRow, crossCol, isOverlapping;
                            // The second line passes through the next hit and a point 250 rows
                            // above it in the same column, so it is vertical. crossRow is
                            // therefore the row of the fitted line, extended, at the next hit's
                            // column.
                            HOperatorSet.IntersectionLines(rowBegin, colBegin, rowEnd, colEnd, sortedRows.TupleSelect(i + 1),
                                                            sortedCols.TupleSelect(i + 1), sortedRows.TupleSelect(i + 1) - 250, sortedCols.TupleSelect(i + 1), out crossRow, out crossCol, out isOverlapping);
                            // DistanceToLine is the vertical offset of the next hit from the row's
                            // fitted line.
                            HOperatorSet.TupleAbs(sortedRows.TupleSelect(i + 1) - crossRow, out DistanceToLine);
                            // The row closes when the next hit lies more than DistanceY times
                            // DisRate away from the line. For example, DistanceY 200 and DisRate
                            // 0.5 give 100, so a next hit 120 rows off the line starts a new row.
                            // The length check skips the comparison when no crossing row came
                            // back.
                            if (DistanceToLine.TupleLength() > 0 && (double)DistanceToLine > (DistanceY * newProduct.GetPos((int)result.Pos).DisRate))
                            {
                                // Closing the row: the buffered hits are reordered by column, so
                                // SmallInfos run left to right.
                                SortY = sCols.TupleSortIndex();
                                OKCols = sCols.TupleSelect(SortY);
                                OKRows = sRows.TupleSelect(SortY);
                                OKAngles = sAngles.TupleSelect(SortY);
                                OKScores = sScores.TupleSelect(SortY);
                                for (int j = 0; j < OKRows.TupleLength(); j++)
                                {
                                    // Each hit becomes a SmallInfo marked OK, carrying its score,
                                    // position and angle.
                                    SmallInfo small = new SmallInfo();
                                    small.CurrProduct = newProduct;
                                    small.defect = DefectType.OK;
                                    small.Score = OKScores[j];
                                    small.Row = OKRows[j];
                                    small.Column = OKCols[j];
                                    small.Angle = OKAngles[j];
                                    // Image crops are made only when display or NG saving is on,
                                    // and never for the angle measurement (isAngle).
                                    if ((AppCfg.Cfg.showMode || AppCfg.Cfg.save_ng) && !isAngle)
                                    {
                                        // Rect is the chip outline, centred at the hit plus
                                        // RectOffRow/RectOffCol. Its half-lengths are half of
                                        // WaferWidth and WaferHeight, so the full box is
                                        // WaferWidth by WaferHeight.
                                        small.Rect = new HRegion();
                                        small.Rect.Dispose();
                                        small.Rect.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                            small.Angle, newProduct.GetPos((int)result.Pos).WaferWidth / 2, newProduct.GetPos((int)result.Pos).WaferHeight / 2);

                                        // region is a separate crop window of CropWidth by
                                        // CropHeight at the same centre and angle. It is used only
                                        // to cut the channel images.
                                        HRegion region = new HRegion();
                                        region.GenEmptyRegion();
                                        region.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                            small.Angle, newProduct.GetPos((int)result.Pos).CropWidth / 2, newProduct.GetPos((int)result.Pos).CropHeight / 2);
                                        // One entry per channel. A null channel image adds a null,
                                        // so small.Imgs keeps the same index as result.Imgs.
                                        for (int k = 0; k < newProduct.GetPos((int)result.Pos).ChannelCount; k++)
                                        {
                                            // An exception while cropping one channel is dropped
                                            // here, and that channel adds no entry to small.Imgs.
                                            try
                                            {
                                                if (result.Imgs[k] != null) small.Imgs.Add(result.Imgs[k].ReduceDomain(region).CropDomain());
                                                else small.Imgs.Add(null);
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }

                                    }
                                    // Every buffered hit goes into the row, whether or not crops
                                    // were made.
                                    map.SmallInfos.Add(small);
                                }
                                // RowIndex and BigIndex label the map. BigIndex comes unchanged
                                // from result.
                                map.RowIndex = RowIndex;
                                map.BigIndex = result.BigIndex;
                                // On an existing key this branch logs and disposes the map instead
                                // of adding it. The row counter still advances.
                                if (!result.SmallsByRow.ContainsKey(RowIndex)) result.SmallsByRow.Add(RowIndex, map);
                                else
                                {
                                    AppLog.Error("集合内已经包含了此Key值：" + RowIndex.ToString());
                                    map.Dispose();
                                }
                                // Moves to the next row key, starts a fresh map and empties the
                                // buffer, so hit i+1 opens the new row.
                                RowIndex++;
                                map = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, result.Deforms, paramFile, result.Pos);
                                map.SmallInfos = new List<SmallInfo>();
                                map.ImgEmp = result.imgEmp;
                                index = 0;
                                sRows = new HTuple(); sCols = new HTuple(); sAngles = new HTuple(); sScores = new HTuple();
                            }
                            // Released on every pass through this branch, whether or not the row
                            // closed.
                            xLDCont.Dispose();
                        }
                        else
                        {
                            // With one or two buffered points there is no line fit, and a plain
                            // row gap above half the pitch ends the row. DistanceY / 2 is integer
                            // division: 151 gives 75. Rows sorted as 100, 102, 300, 305 with
                            // DistanceY 150 close after 102 (gap 198) and again at the last hit.
                            if (DistanceRow > DistanceY / 2)
                            {
                                SortY = sCols.TupleSortIndex();
                                OKCols = sCols.TupleSelect(SortY);
                                OKRows = sRows.TupleSelect(SortY);
                                OKAngles = sAngles.TupleSelect(SortY);
                                OKScores = sScores.TupleSelect(SortY);
                                for (int j = 0; j < OKRows.TupleLength(); j++)
                                {
                                    SmallInfo small = new SmallInfo();
                                    small.CurrProduct = newProduct;
                                    small.defect = DefectType.OK;
                                    small.Score = OKScores[j];
                                    small.Row = OKRows[j];
                                    small.Column = OKCols[j];
                                    small.Angle = OKAngles[j];
                                    if ((AppCfg.Cfg.showMode || AppCfg.Cfg.save_ng) && !isAngle)
                                    {
                                        small.Rect = new HRegion();
                                        small.Rect.Dispose();
                                        // Same outline and crop rules as the line-fit branch, but
                                        // here a failed crop is not caught locally and ends the
                                        // whole sort through the outer catch.
                                        small.Rect.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                            small.Angle, newProduct.GetPos((int)result.Pos).WaferWidth / 2, newProduct.GetPos((int)result.Pos).WaferHeight / 2);
                                        HRegion region = new HRegion();
                                        region.GenEmptyRegion();
                                        region.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                            small.Angle, newProduct.GetPos((int)result.Pos).CropWidth / 2, newProduct.GetPos((int)result.Pos).CropHeight / 2);
                                        for (int k = 0; k < newProduct.GetPos((int)result.Pos).ChannelCount; k++)
                                        {
                                            if (result.Imgs[k] != null) small.Imgs.Add(result.Imgs[k].ReduceDomain(region).CropDomain());
                                            else small.Imgs.Add(null);
                                        }
                                    }
                                    map.SmallInfos.Add(small);
                                }
                                map.RowIndex = RowIndex;
                                map.BigIndex = result.BigIndex;
                                // Dictionary.Add throws if RowIndex is already a key. The outer
                                // catch then logs it and the remaining hits are not sorted.
                                result.SmallsByRow.Add(RowIndex, map);
                                RowIndex++;
                                map = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, result.Deforms, paramFile, result.Pos);
                                map.SmallInfos = new List<SmallInfo>();
                                map.ImgEmp = result.imgEmp;
                                index = 0;
                                sRows = new HTuple(); sCols = new HTuple(); sAngles = new HTuple(); sScores = new HTuple();
                            }
                        }
                        // The temporaries made for this pair are released before the next hit.
                        DistanceRow.Dispose();
                        DistanceToLine.Dispose();
                    }
                    else
                    {
                        // The last hit always closes the current row with whatever is buffered, so
                        // every hit lands in some row.
                        SortY = sCols.TupleSortIndex();
                        OKCols = sCols.TupleSelect(SortY);
                        OKRows = sRows.TupleSelect(SortY);
                        OKAngles = sAngles.TupleSelect(SortY);
                        OKScores = sScores.TupleSelect(SortY);
                        for (int j = 0; j < OKRows.TupleLength(); j++)
                        {
                            SmallInfo small = new SmallInfo();
                            small.CurrProduct = newProduct;
                            small.defect = DefectType.OK;
                            small.Score = OKScores[j];
                            small.Row = OKRows[j];
                            small.Column = OKCols[j];
                            small.Angle = OKAngles[j];
                            if ((AppCfg.Cfg.showMode || AppCfg.Cfg.save_ng) && !isAngle)
                            {
                                small.Rect = new HRegion();
                                small.Rect.Dispose();
                                small.Rect.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                    small.Angle, newProduct.GetPos((int)result.Pos).WaferWidth / 2, newProduct.GetPos((int)result.Pos).WaferHeight / 2);
                                HRegion region = new HRegion();
                                region.GenEmptyRegion();
                                region.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                                    small.Angle, newProduct.GetPos((int)result.Pos).CropWidth / 2, newProduct.GetPos((int)result.Pos).CropHeight / 2);
                                for (int k = 0; k < newProduct.GetPos((int)result.Pos).ChannelCount; k++)
                                {
                                    if (result.Imgs[k] != null) small.Imgs.Add(result.Imgs[k].ReduceDomain(region).CropDomain());
                                    else small.Imgs.Add(null);
                                }
                            }
                            map.SmallInfos.Add(small);
                        }
                        map.RowIndex = RowIndex;
                        map.BigIndex = result.BigIndex;
                        // Same Add rule as the gap branch, so a key already present throws here.
                        result.SmallsByRow.Add(RowIndex, map);
                        RowIndex++;
                    }
                }
                // Duplicate pass. Within each row, adjacent entries in column order are compared,
                // and the right one is marked IsRepeat when both gaps are under 0.6 of the pitch.
                for (int i = 1; i <= result.SmallsByRow.Count; i++)
                {
                    for (int j = 0; j < result.SmallsByRow[i].SmallInfos.Count - 1; j++)
                    {
                        // A marked entry is not used as the reference for its right neighbour. For
                        // close hits A, B, C, the pair A–B marks B, B is skipped, and C is
                        // compared only with the entry after it.
                        if (result.SmallsByRow[i].SmallInfos[j].IsRepeat) continue;
                        double col1 = result.SmallsByRow[i].SmallInfos[j].Column;
                        double col2 = result.SmallsByRow[i].SmallInfos[j + 1].Column;
                        double row1 = result.SmallsByRow[i].SmallInfos[j].Row;
                        double row2 = result.SmallsByRow[i].SmallInfos[j + 1].Row;
                        double colGap = Math.Abs(col1 - col2), rowGap = Math.Abs(row1 - row2);

                        // Example: DistanceX 100 and DistanceY 80 give limits of 60 and 48, so
                        // hits at columns 200 and 240 with rows 500 and 510 mark the second as a
                        // repeat.
                        if (colGap < newProduct.GetPos((int)result.Pos).DistanceX * 0.6 && rowGap < newProduct.GetPos((int)result.Pos).DistanceY * 0.6)
                        {
                            result.SmallsByRow[i].SmallInfos[j + 1].IsRepeat = true;
                        }
                    }
                    // When ReduceRepeatEdge is on, each hit whose chip outline would extend past
                    // the ShmWidth by ShmHeight bounds is also marked IsRepeat.
                    if (newProduct.ReduceRepeatEdge)
                    {
                        List<int> removeIndex = new List<int>();
                        for (int k = 0; k < result.SmallsByRow[i].SmallInfos.Count; k++)
                        {
                            if (result.SmallsByRow[i].SmallInfos[k].IsRepeat) continue;
                            // dT, dB, dL and dR are the distances from the offset centre to the
                            // top, bottom, left and right edges of that area.
                            double dT = result.SmallsByRow[i].SmallInfos[k].Row + newProduct.GetPos((int)result.Pos).RectOffRow;
                            double dB = newProduct.GetPos((int)result.Pos).ShmHeight - (result.SmallsByRow[i].SmallInfos[k].Row + newProduct.GetPos((int)result.Pos).RectOffRow);
                            double dL = result.SmallsByRow[i].SmallInfos[k].Column + newProduct.GetPos((int)result.Pos).RectOffCol;
                            double dR = newProduct.GetPos((int)result.Pos).ShmWidth - (result.SmallsByRow[i].SmallInfos[k].Column + newProduct.GetPos((int)result.Pos).RectOffCol);

                            double dyh = (newProduct.GetPos((int)result.Pos).DistanceX - newProduct.GetPos((int)result.Pos).WaferWidth) / 2;
                            double dxh = (newProduct.GetPos((int)result.Pos).DistanceY - newProduct.GetPos((int)result.Pos).WaferHeight) / 2;

                            // Example: WaferHeight 80 and RectOffRow 0 put a hit at row 30 within
                            // 40 of the top edge, so it is marked.
                            if ((dT < newProduct.GetPos((int)result.Pos).WaferHeight / 2
                                || dB < newProduct.GetPos((int)result.Pos).WaferHeight / 2
                                || dL < newProduct.GetPos((int)result.Pos).WaferWidth / 2
                                || dR < newProduct.GetPos((int)result.Pos).WaferWidth / 2))
                            {
                                result.SmallsByRow[i].SmallInfos[k].IsRepeat = true;
                                removeIndex.Add(k);
                            }
                        }
                    }
                }
                // Measures how each channel's match position differs from the model channel's,
                // after removing the expected offset between their region models. The averaged
                // result is stored on every row.
                if (newProduct.GetPos((int)result.Pos).MergeChannel && !isAngle)
                {
                    List<double> standard_rows = new List<double>();
                    List<double> standard_cols = new List<double>();
                    List<double> standard_angle = new List<double>();
                    List<List<double>> matchOffsetRows = new List<List<double>>();
                    List<List<double>> matchOffsetCols = new List<List<double>>();
                    List<List<double>> matchOffsetAngle = new List<List<double>>();
                    for (int i = 0; i < newProduct.GetPos((int)result.Pos).ChannelCount; i++)
                    {
                        // The expected offsets are differences from the model channel's region
                        // model values. model_channel is 1-based, so it is shifted by one for
                        // indexing. The model channel's own expected offset is 0.
                        standard_rows.Add(newProduct.GetPos((int)result.Pos).RegionModelRows[i] - newProduct.GetPos((int)result.Pos).RegionModelRows[newProduct.GetPos((int)result.Pos).model_channel - 1]);
                        standard_cols.Add(newProduct.GetPos((int)result.Pos).RegionModelCols[i] - newProduct.GetPos((int)result.Pos).RegionModelCols[newProduct.GetPos((int)result.Pos).model_channel - 1]);
                        standard_angle.Add(newProduct.GetPos((int)result.Pos).RegionModelAngles[i] - newProduct.GetPos((int)result.Pos).RegionModelAngles[newProduct.GetPos((int)result.Pos).model_channel - 1]);
                        // One list of measured offsets per channel, in channel order.
                        matchOffsetRows.Add(new List<double>());
                        matchOffsetCols.Add(new List<double>());
                        matchOffsetAngle.Add(new List<double>());
                    }

                    // 取前50个mark点计算偏移量
                    int readRowCount = Math.Min(50, tupleLength / 3);
                    // At most 50 hits, and at most a third of all hits, are sampled: 30 hits give
                    // 10 samples, 300 give 50, and fewer than 3 give none. Hits are read in the
                    // order the caller passed, not the row-sorted order.
                    for (int j = 0; j < readRowCount; j++)
                    {

                        double row = Row[j], col = Col[j], angle = Angle[j];
                        HRegion searchRect = new HRegion();
                        searchRect.GenEmptyRegion();
                        // The search window is centred on the offset hit position. Its
                        // half-lengths are WaferWidth and WaferHeight scaled by ModelZoomSize, so
                        // its full size is twice that product.
                        searchRect.GenRectangle2(row + newProduct.GetPos((int)result.Pos).RectOffRow, col + newProduct.GetPos((int)result.Pos).RectOffCol, angle,
                            newProduct.GetPos((int)result.Pos).WaferWidth * newProduct.GetPos((int)result.Pos).ModelZoomSize, newProduct.GetPos((int)result.Pos).WaferHeight * newProduct.GetPos((int)result.Pos).ModelZoomSize);
                        for (int i = 0; i < newProduct.GetPos((int)result.Pos).ChannelCount; i++)
                        {
                            // Only the other channels are searched again. The model channel
                            // records a zero offset for each sample.
                            if (i != newProduct.GetPos((int)result.Pos).model_channel - 1)
                            {
                                // Restricts the channel image to the search window, so the fine
                                // model can only match near this hit. The channel image must be
                                // loaded for this to work.
                                HImage image = result.Imgs[i].ReduceDomain(searchRect);

                                HTuple MatchRowMark = new HTuple(), MatchColMark = new HTuple(), MatchAngleMark = new HTuple(), MatchScoreMark = new HTuple();
                                // Each channel uses its own fine-match settings. Angles are given
                                // in degrees and converted to radians, minScore is a percentage
                                // divided by 100, and only the single best match is asked for.
                                MatchInfo minfo = newProduct.GetPos((int)result.Pos).FineMatchs[i];
                                image.FindShapeModel(paramFile.Models[(int)result.Pos][i], new HTuple(minfo.angleStart).TupleRad(),
                                           new HTuple(minfo.angleEnd).TupleRad(),
                                           minfo.minScore / 100.0, 1, minfo.overLap, "least_squares_very_high", minfo.numLevels, minfo.greediness, out MatchRowMark,
                                           out MatchColMark, out MatchAngleMark, out MatchScoreMark);
                                // A sample where the channel model is not found adds nothing, so
                                // channels may end up with different sample counts.
                                if (MatchRowMark.TupleLength() > 0)
                                {
                                    // Example: a channel's expected row offset is 20 (region model
                                    // rows 520 and 500). If the hit is at row 1000 and the channel
                                    // match at 1023, dRow is 23 and the stored offset is 3.
                                    double dRow = MatchRowMark[0] - row, dCol = MatchColMark[0] - col, dAgn = MatchAngleMark[0] - angle;
                                    matchOffsetRows[i].Add(dRow - standard_rows[i]);
                                    matchOffsetCols[i].Add(dCol - standard_cols[i]);
                                    matchOffsetAngle[i].Add(dAgn - standard_angle[i]);
                                }
                                MatchRowMark.Dispose();
                                MatchColMark.Dispose();
                                MatchAngleMark.Dispose();
                                MatchScoreMark.Dispose();
                                image.Dispose();
                                image = null;
                            }
                            else
                            {
                                matchOffsetRows[i].Add(0);
                                matchOffsetCols[i].Add(0);
                                matchOffsetAngle[i].Add(0);
                            }
                        }
                        searchRect.Dispose();
                    }
                    // Every row gets the same per-channel averages. RowOffset, ColOffset and
                    // AngleOffset must already have a slot for each channel.
                    for (int i = 1; i <= result.SmallsByRow.Count; i++)
                    {
                        for (int j = 0; j < newProduct.GetPos((int)result.Pos).ChannelCount; j++)
                        {
                            // The same averaged offset is written to every row. A channel with no
                            // successful match has an empty list and keeps offset 0, so the other
                            // channels' offsets are still written.
                            result.SmallsByRow[i].RowOffset[j] = matchOffsetRows[j].DefaultIfEmpty().Average();
                            result.SmallsByRow[i].ColOffset[j] = matchOffsetCols[j].DefaultIfEmpty().Average();
                            result.SmallsByRow[i].AngleOffset[j] = matchOffsetAngle[j].DefaultIfEmpty().Average();
                        }
                    }
                }
                // Releases the HALCON tuples made above. The maps and SmallInfos stored in result
                // are left to their owner.
                sortedRowsIndex.Dispose();
                sortedRows.Dispose();
                sortedCols.Dispose();
                sortedAngle.Dispose();
                sortedScore.Dispose();
                sRows.Dispose();
                sCols.Dispose();
                sAngles.Dispose();
                sScores.Dispose();
                OKRows.Dispose();
                OKCols.Dispose();
                OKAngles.Dispose(); ;
                OKScores.Dispose();
                SortY.Dispose();
            }
            catch (Exception e)
            {
                // Any exception ends the sort here. Rows already added stay in result.SmallsByRow.
                AppLog.Error("SortMatch Error:" + e.ToString());
            }

        }

        /// <summary>
        /// Grid-based sort. Hits are joined into clusters where each neighbour sits one pitch away
        /// in one of eight directions. Each cluster becomes a grid, empty grid cells get estimated
        /// filler entries, and clusters are ranked into regions by mean position.
        /// result.SmallsByRow is cleared and rebuilt, with one map per grid row.
        /// </summary>
        public static void SortMatchPlus(ProductInfo newProduct, HTuple Row, HTuple Col,
            HTuple Angle, HTuple Scor, ref ResultInfo result, ParamFile paramFile, bool isAngle = false)
        {
            try
            {
                // infos keeps the input order of the hits. Each SortValue's CSI is used as an
                // index into this list.
                List<SmallInfo> infos = new List<SmallInfo>();
                List<Algorithm.Chip.SortValue> unsortedValues = new List<Algorithm.Chip.SortValue>();
                List<Point> comQue = new List<Point>();
                int MatchCount = Row.TupleLength();
                // Working grid indexed [column cell, row cell]. A cluster starts at its centre,
                // and each neighbour step moves one cell.
                Algorithm.Chip.SortValue[,] TmpMap = new Algorithm.Chip.SortValue[1000, 1000];
                // Collects positions in unsortedValues claimed during one hit's scan. They are
                // removed only after the scan, so the scan's indexes stay valid.
                List<int> duplicateRemovalQueue = new List<int>();
                // One trimmed grid per finished cluster.
                List<Algorithm.Chip.SortValue[,]> sortValueRects = new List<Algorithm.Chip.SortValue[,]>();

                for (int i = 0; i < MatchCount; i++)
                {
                    SmallInfo small = new SmallInfo();

                    // Positions are cut to whole pixels here, and the filler estimates later build
                    // on these values.
                    small.Row = (int)Row[i].D;
                    small.Column = (int)Col[i].D;
                    small.Angle = Angle[i];
                    small.Score = Scor[i];
                    small.CurrProduct = newProduct;
                    // Crops follow the same flags as SortMatch, but the outline and crop window
                    // use angle 0 instead of the hit's angle.
                    if ((AppCfg.Cfg.showMode || AppCfg.Cfg.save_ng) && !isAngle)
                    {
                        small.Rect = new HRegion();
                        small.Rect.Dispose();
                        small.Rect.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                            0, newProduct.GetPos((int)result.Pos).WaferWidth / 2, newProduct.GetPos((int)result.Pos).WaferHeight / 2);
                        HRegion region = new HRegion();
                        region.GenEmptyRegion();
                        region.GenRectangle2(small.Row + newProduct.GetPos((int)result.Pos).RectOffRow, small.Column + newProduct.GetPos((int)result.Pos).RectOffCol,
                            0, newProduct.GetPos((int)result.Pos).CropWidth / 2, newProduct.GetPos((int)result.Pos).CropHeight / 2);
                        for (int k = 0; k < newProduct.GetPos((int)result.Pos).ChannelCount; k++)
                        {
                            if (result.Imgs[k] != null) small.Imgs.Add(result.Imgs[k].ReduceDomain(region).CropDomain());
                            else small.Imgs.Add(null);
                        }
                    }


                    infos.Add(small);
                    // Every hit starts out unsorted. CSI is its index i in infos.
                    unsortedValues.Add(new Algorithm.Chip.SortValue(0, 0, i, (int)small.Row, (int)small.Column));
                }
                int x_distance = newProduct.GetPos((int)result.Pos).DistanceX;
                int y_distance = newProduct.GetPos((int)result.Pos).DistanceY;
                // Without hits, the else branch stores a single empty 1×1 grid instead.
                if (MatchCount > 0)
                {
                    #region 方向定义
                    //2   1   8
                    //3   0   7
                    //4   5   6 
                    #endregion
                    double angle0 = (new HTuple(HMisc.AngleLl(0.000, (double)(0), (double)(0), (double)(x_distance),
                                                                          (double)(0), (double)(0), (double)(-y_distance), (double)(x_distance)))).TupleDeg().D;
                    // angle0 above and the three below are bearings of the diagonal steps, in
                    // degrees, using the same convention as fnCompareByAngleOKHMisc: 0 right, 90
                    // up, 180 left, 270 down. With x_distance 100 and y_distance 80, angle0 is
                    // about 38.7 (up-right) and angle4 about 141.3 (up-left).
                    double angle4 = (new HTuple(HMisc.AngleLl(0.000, (double)(0), (double)(0), (double)(x_distance),
                                                                          (double)(0), (double)(0), (double)(-y_distance), (double)(-x_distance)))).TupleDeg().D;
                    // Downward bearings come back negative, and adding 360 moves them into 0..360.
                    // With the same pitches, angle6 is about 218.7 (down-left) and angle8 about
                    // 321.3 (down-right).
                    double angle6 = (new HTuple(HMisc.AngleLl(0.000, (double)(0), (double)(0), (double)(x_distance),
                                                                          (double)(0), (double)(0), (double)(y_distance), (double)(-x_distance)))).TupleDeg().D + 360;
                    double angle8 = (new HTuple(HMisc.AngleLl(0.000, (double)(0), (double)(0), (double)(x_distance),
                                                                          (double)(0), (double)(0), (double)(y_distance), (double)(x_distance)))).TupleDeg().D + 360;
                    // A candidate must lie within 1.3 pitches on both axes. Pitches of 100 by 80
                    // give a window of 130 by 104 pixels.
                    double pitch_margin = 0.3;
                    int contour_width = (int)Math.Round(x_distance * (1 + pitch_margin));
                    int contour_height = (int)Math.Round(y_distance * (1 + pitch_margin));
                    float angleTolerance = 10;
                    // The column step must match one pitch, or zero, within a fifth of the pitch:
                    // 20 pixels for a pitch of 100.
                    int x_valid_pos = (int)(x_distance * 0.2);
                    int x_error = 80;  //换行点的偏差
                    // Each pass grows one cluster, breadth-first, from the first hit still
                    // unsorted, until no queued cell finds more neighbours.
                    while (unsortedValues.Count > 0)
                    {
                        // UBound of the 1000-wide dimension is 999, so the seed cell is (499,
                        // 499). A cluster can reach 499 cells left or up and 500 right or down
                        // before the indexes leave the array.
                        int col_start = Information.UBound(TmpMap, 1) / 2;
                        int col_end = Information.UBound(TmpMap, 1) / 2;
                        int row_start = Information.UBound(TmpMap, 2) / 2;
                        int row_end = Information.UBound(TmpMap, 2) / 2;
                        Point temp = default;
                        temp.X = col_start;
                        temp.Y = row_start;
                        // comQue is a first-in, first-out queue of grid cells whose neighbours
                        // still have to be searched.
                        comQue.Add(temp);
                        TmpMap[temp.X, temp.Y] = unsortedValues[0];
                        unsortedValues.RemoveAt(0);
                        do
                        {
                            // The head of the queue is the cell being expanded, and infoC is the
                            // hit stored in it.
                            temp = comQue[0];
                            if (TmpMap[temp.X, temp.Y] == null) continue;
                            SmallInfo infoC = infos[TmpMap[temp.X, temp.Y].CSI];
                            Point temp1 = default;
                            // temp1 holds the pixel position of that hit, with X as column and Y
                            // as row.
                            temp1.X = (int)infoC.Column;
                            temp1.Y = (int)infoC.Row;

                            comQue.RemoveAt(0);
                            // Counts the eight neighbouring cells that are already filled.
                            int count = 0;
                            if (TmpMap[temp.X, temp.Y - 1] != null) count += 1;
                            if (TmpMap[temp.X + 1, temp.Y - 1] != null) count += 1;
                            if (TmpMap[temp.X + 1, temp.Y] != null) count += 1;
                            if (TmpMap[temp.X + 1, temp.Y + 1] != null) count += 1;
                            if (TmpMap[temp.X, temp.Y + 1] != null) count += 1;
                            if (TmpMap[temp.X - 1, temp.Y + 1] != null) count += 1;
                            if (TmpMap[temp.X - 1, temp.Y] != null) count += 1;
                            if (TmpMap[temp.X - 1, temp.Y - 1] != null) count += 1;
                            // A hit with any filled neighbour counts as sorted.
                            if (count>0) infoC.IsSort= true;
                            // A cell with all eight neighbours filled needs no search.
                            if (count != 8)
                            {
                                // ib is fixed before the loop. Claimed hits stay in the list until
                                // the removal below, but a cell claimed twice in one scan is
                                // overwritten.
                                int ib = unsortedValues.Count;
                                for (int i = 0; i < ib; i++)
                                {
                                    Algorithm.Chip.SortValue TmpData = unsortedValues[i];
                                    SmallInfo infoC1 = infos[TmpData.CSI];
                                    Point temp2 = default; temp2.X = (int)infoC1.Column; temp2.Y = (int)infoC1.Row;
                                    double x_screen_move = Math.Abs(temp1.X - temp2.X);
                                    double y_screen_move = Math.Abs(temp1.Y - temp2.Y);


                                    // Only hits within the window around the current hit are
                                    // tested further.
                                    if (x_screen_move < contour_width && y_screen_move < contour_height)
                                    {
                                        // Candidate about one pitch to the left: the column
                                        // difference minus x_distance is under x_valid_pos. For a
                                        // hit at column 600, a candidate at 505 passes (|95 − 100|
                                        // = 5 < 20).
                                        if (Math.Abs(temp1.X - temp2.X - x_distance) < x_valid_pos)
                                        {
                                            // The direction test compares the bearing from the
                                            // current hit to the candidate, in degrees from 0 to
                                            // 360, against a base angle with a tolerance of
                                            // angleTolerance, which is 10 degrees.
                                            if (fnCompareByAngleOK(temp1, temp2, 180, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                // Left neighbour goes into cell (X−1, Y). The bounds
                                                // and the queue grow so this cell is expanded later.
                                                TmpMap[temp.X - 1, temp.Y] = TmpData;
                                                if (col_start > temp.X - 1) col_start = temp.X - 1;
                                                Point tt = new Point(temp.X - 1, temp.Y);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                // Stops the scan once all eight neighbours are
                                                // filled.
                                                if (count == 8) break;
                                            }
                                            else if (fnCompareByAngleOK(temp1, temp2, (float)angle6, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X - 1, temp.Y + 1] = TmpData;
                                                if (col_start > temp.X - 1) col_start = temp.X - 1;
                                                if (row_end < temp.Y + 1) row_end = temp.Y + 1;
                                                Point tt = new Point(temp.X - 1, temp.Y + 1);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                            else if (fnCompareByAngleOK(temp1, temp2, (float)angle4, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X - 1, temp.Y - 1] = TmpData;
                                                if (col_start > temp.X - 1) col_start = temp.X - 1;
                                                if (row_start > temp.Y - 1) row_start = temp.Y - 1;
                                                Point tt = new Point(temp.X - 1, temp.Y - 1);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                        }
                                        else if (Math.Abs(temp1.X - temp2.X + x_distance) < x_valid_pos)
                                        {
                                            if (fnCompareByAngleOK(temp1, temp2, (float)angle8, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X + 1, temp.Y + 1] = TmpData;
                                                if (col_end < temp.X + 1) col_end = temp.X + 1;
                                                if (row_end < temp.Y + 1) row_end = temp.Y + 1;
                                                Point tt = new Point(temp.X + 1, (temp.Y + 1));
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                            else if (fnCompareByAngleOK(temp1, temp2, 0, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X + 1, temp.Y] = TmpData;
                                                if (col_end < temp.X + 1) col_end = temp.X + 1;
                                                Point tt = new Point(temp.X + 1, temp.Y);
                                                comQue.Add(tt);
                                                count = count + 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                            else if (fnCompareByAngleOK(temp1, temp2, (float)angle0, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X + 1, temp.Y - 1] = TmpData;
                                                if (col_end < temp.X + 1) col_end = temp.X + 1;
                                                if (row_start > temp.Y - 1) row_start = temp.Y - 1;
                                                Point tt = new Point(temp.X + 1, temp.Y - 1);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                        }
                                        else if (Math.Abs(temp1.X - temp2.X) < x_valid_pos)
                                        {
                                            if (fnCompareByAngleOK(temp1, temp2, 90, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X, temp.Y - 1] = TmpData;
                                                if (row_start > temp.Y - 1) row_start = temp.Y - 1;
                                                Point tt = new Point(temp.X, temp.Y - 1);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                            else if (fnCompareByAngleOK(temp1, temp2, 270, angleTolerance))
                                            {
                                                duplicateRemovalQueue.Add(i);
                                                TmpMap[temp.X, temp.Y + 1] = TmpData;
                                                if (row_end < temp.Y + 1) row_end = temp.Y + 1;
                                                Point tt = new Point(temp.X, temp.Y + 1);
                                                comQue.Add(tt);
                                                count += 1;
                                                infoC1.IsSort = true;
                                                if (count == 8) break;
                                            }
                                        }
                                    }
                                }
                                // Removing from the highest index down keeps the lower indexes
                                // pointing at the same entries.
                                duplicateRemovalQueue.Sort();
                                for (int i = duplicateRemovalQueue.Count - 1; i >= 0; i--)
                                {
                                    unsortedValues.RemoveAt(duplicateRemovalQueue[i]);
                                }
                                duplicateRemovalQueue.Clear();
                            }
                        } while (comQue.Count > 0);
                        // Copies only the cluster's bounding box, [col_start..col_end] by
                        // [row_start..row_end], into a tight grid that keeps the [column, row]
                        // order.
                        Algorithm.Chip.SortValue[,] TmpMap1 = new Algorithm.Chip.SortValue[col_end - col_start + 1, row_end - row_start + 1];
                        int rowC = row_end - row_start;
                        int colC = col_end - col_start;
                        for (int i = 0; i <= rowC; i++)
                        {
                            for (int i1 = 0; i1 <= colC; i1++)
                            {
                                TmpMap1[i1, i] = TmpMap[i1 + col_start, i + row_start];
                            }
                        }
                        sortValueRects.Add(TmpMap1);
                        // The working grid is wiped only when another cluster will be grown in it.
                        if (unsortedValues.Count > 0)
                        {
                            Array.Clear(TmpMap, 0, TmpMap.Length);
                        }
                    }
                }
                else
                {
                    // With no hits, the single empty grid gives one cluster with no matched cells.
                    Algorithm.Chip.SortValue[,] tmpMap = new Algorithm.Chip.SortValue[1, 1];
                    sortValueRects.Add(tmpMap);
                }
                List<Algorithm.Chip.SortValue[,]> FinalTmpMap = new List<Algorithm.Chip.SortValue[,]>();
                if (sortValueRects.Count > 0)
                {
                    for (int i = 0; i < sortValueRects.Count; i++)
                    {
                        Algorithm.Chip.SortValue[,] info = sortValueRects[i];
                        int colCount = info.GetLength(0);
                        int rowCount = info.GetLength(1);
                        // When a laser configuration exists, a cluster grid with fewer cells than
                        // half the first laser area's chip count is dropped. Integer division:
                        // ChipNumX 10 and ChipNumY 5 give 25, so a 4×6 grid (24 cells) is skipped.
                        if (newProduct.LaserConfig is not null)
                        {
                            var areaInfo = newProduct.LaserConfig.LaserAreas.FirstOrDefault();
                            if (rowCount * colCount < areaInfo.ChipNumX * areaInfo.ChipNumY / 2) continue;
                        }
                        FinalTmpMap.Add(info);
                    }
                }

                //确定实际区域个数
                if (FinalTmpMap.Count > 0)
                {
                    // One tuple per kept cluster: its position in FinalTmpMap and the mean column
                    // and mean row of its matched hits.
                    var lstDesc = new List<(int index, double meanX, double meanY)>(); // 索引，X轴平均值，Y轴平均值

                    for (int iTmpMap = 0; iTmpMap < FinalTmpMap.Count; iTmpMap++)
                    {
                        Algorithm.Chip.SortValue[,] ary = FinalTmpMap[iTmpMap];
                        int x = ary.GetLength(0);
                        int y = ary.GetLength(1);
                        double sumX = 0, sumY = 0;
                        int count = 0;

                        // Only filled cells count toward the mean, so filler cells do not shift
                        // it.
                        for (int indexY = 0; indexY < y; indexY++)
                        {
                            for (int indexX = 0; indexX < x; indexX++)
                            {
                                if (ary[indexX, indexY] != null)
                                {
                                    var matchPoint = infos[ary[indexX, indexY].CSI];
                                    sumX += matchPoint.Column;
                                    sumY += matchPoint.Row;
                                    count++;
                                }
                            }
                        }

                        // A grid with no matched cells gets mean (0, 0) and sorts first.
                        if (count > 0)
                            lstDesc.Add((iTmpMap, sumX / count, sumY / count));
                        else
                            lstDesc.Add((iTmpMap, 0, 0)); // 空区域
                    }

                    // 按Y轴平均值排序
                    List<(int index, double meanX, double meanY)> sorted = lstDesc.OrderBy(t => t.meanY).ToList();

                    // 求合适的误差范围
                    double error = 0;
                    if (sorted.Count > 1)
                    {
                        double max = sorted.Max(t => t.meanY);
                        double min = sorted.Min(t => t.meanY);

                        // 使用实际数据分布计算阈值
                        error = ((max - min) / Math.Max(sorted.Count - 1, 1)) * 3;  // 增加容忍系数
                        if (error < 1e-6) error = 1;
                    }
                    else
                        error = 1;

                    // 手动分组
                    var results = new List<List<(int index, double meanX, double meanY)>>();
                    // Groups clusters into horizontal bands. A cluster joins the first band whose
                    // first member's mean row is within 300 pixels, or else starts a new band.
                    // Since items arrive in ascending mean row, means of 100, 250 and 900 give
                    // bands {100, 250} and {900}.
                    foreach (var item in sorted)
                    {
                        bool addedToGroup = false;
                        foreach (var group in results)
                        {
                            // 仅对比代表值（首个元素）
                            if (Math.Abs(item.meanY - group[0].meanY) < 300)
                            {
                                group.Add(item);
                                addedToGroup = true;
                                break;
                            }
                        }
                        if (!addedToGroup)
                        {
                            results.Add(new List<(int index, double meanX, double meanY)> { item });
                        }
                    }

                    // Per cluster, column 0 holds its left-to-right place within its band and
                    // column 1 holds the band number, counted from the top.
                    int[,] finalResult = new int[FinalTmpMap.Count, 2];

                    for (int i = 0; i < results.Count; i++)
                    {
                        // 重新按X轴平均值排序
                        var sortedGroup = results[i].OrderBy(t => t.meanX).ToList(); // 第i组的排序结果
                        for (var j = 0; j < sortedGroup.Count; j++)
                        {
                            finalResult[sortedGroup[j].index, 0] = j; // 第一维是组内按X排序的序号
                            finalResult[sortedGroup[j].index, 1] = i; // 第二维是按Y分组的组号
                        }
                    }

                    // All rows already in result.SmallsByRow are dropped and rebuilt from the
                    // cluster grids.
                    result.SmallsByRow.Clear();
                    int index = 1;
                    // Clusters are written in FinalTmpMap order, not band order. RegionX and
                    // RegionY carry the ranking instead.
                    for (int z = 0; z < FinalTmpMap.Count; z++)
                    {
                        Algorithm.Chip.SortValue[,] TmpMap1 = FinalTmpMap[z];

                        int colCount = TmpMap1.GetLength(0);
                        int rowCount = TmpMap1.GetLength(1);

                        // 添加匹配成功的数据
                        for (int countY = 0; countY < rowCount; countY++)
                        {
                            // One map per grid row of this cluster. Only matched cells are added
                            // in this loop.
                            SmallInfoMap map = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, result.Deforms, paramFile, result.Pos);
                            map.SmallInfos = new List<SmallInfo>();
                            map.ImgEmp = result.imgEmp;
                            for (int countX = 0; countX < colCount; countX++)
                            {
                                if (TmpMap1[countX, countY] != null)
                                {
                                    // X and Y are the cell's place in this cluster's grid. The
                                    // fill loop reads them from the nearest matched hit, so this
                                    // loop must finish first.
                                    infos[TmpMap1[countX, countY].CSI].X = countX;
                                    infos[TmpMap1[countX, countY].CSI].Y = countY;
                                    infos[TmpMap1[countX, countY].CSI].RegionX = finalResult[z, 0];
                                    infos[TmpMap1[countX, countY].CSI].RegionY = finalResult[z, 1];
                                    map.SmallInfos.Add(infos[TmpMap1[countX, countY].CSI]);
                                }
                            }
                            // Rows are numbered from 1 across all clusters in turn. This cluster's
                            // rowCount rows end just below index, so the fill step below finds
                            // row countY at index - rowCount + countY.
                            if (!result.SmallsByRow.ContainsKey(index))
                            {
                                result.SmallsByRow.Add(index, map);
                                index += 1;
                            }
                        }

                        // 添加匹配失败的数据
                        for (int countY = 0; countY < rowCount; countY++)
                        {
                            for (int countX = 0; countX < colCount; countX++)
                            {
                                if (TmpMap1[countX, countY] == null)
                                {
                                    // Each empty cell gets a filler entry marked IsFill with
                                    // defect Other and score 0. Its position is estimated from the
                                    // nearest matched cell.
                                    SmallInfo info = new SmallInfo();
                                    info.CurrProduct = newProduct;
                                    info.defect = DefectType.Other;
                                    info.Score = 0;
                                    info.IsFill = true;
                                    double dRow = 0, dCol = 0, dAng = 0;
                                    SmallInfo cSmall = null;
                                    // 寻找距离最近的Mark点
                                    double dMin = double.MaxValue;
                                    // Searches the whole grid in row-major order. On equal
                                    // distances the first cell found is kept, since the test is
                                    // strict.
                                    for (int h = 0; h < rowCount; h++)
                                    {
                                        for (int k = 0; k < colCount; k++)
                                        {
                                            if (TmpMap1[k, h] != null)
                                            {
                                                // Cell distance is converted to pixels with the
                                                // pitches, so a vertical step costs y_distance and a
                                                // horizontal step costs x_distance.
                                                double distance = Math.Sqrt(Math.Pow(h - countY, 2) * y_distance * y_distance + Math.Pow(k - countX, 2) *
                                                    x_distance * x_distance);
                                                if (distance < dMin)
                                                {
                                                    dMin = distance;
                                                    cSmall = infos[TmpMap1[k, h].CSI];
                                                }
                                            }
                                        }
                                    }

                                    // cSmall为实际Mark点坐标
                                    if (cSmall is not null)
                                    {
                                        // Example: the empty cell (2, 1) with its nearest match at
                                        // cell (1, 1), row 500 and column 700, with x_distance
                                        // 100, gives dx 1 and dy 0, so the filler sits at row 500,
                                        // column 800, with the match's angle.
                                        int dx = (int)(countX - cSmall.X);
                                        int dy = (int)(countY - cSmall.Y);
                                        dRow = cSmall.Row + (dy * y_distance);
                                        dCol = cSmall.Column + (dx * x_distance);
                                        dAng = cSmall.Angle;

                                        info.Row = dRow;
                                        info.Column = dCol;
                                        info.Angle = dAng;
                                        info.X = countX;
                                        info.Y = countY;

                                        info.RegionX = finalResult[z, 0];
                                        info.RegionY = finalResult[z, 1];

                                        // The filler is appended to its grid row's map after that
                                        // row's matched entries, so a row list is not in column
                                        // order once fillers are added.
                                        result.SmallsByRow[index - rowCount + countY].SmallInfos.Add(info);
                                    }
                                    else
                                    {
                                        // Without any matched cell in the grid, the filler is not
                                        // added to any row.
                                        dRow = 0;
                                        dCol = 0;
                                        dAng = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the sort. Rows written so far stay in result.SmallsByRow.
                AppLog.Error(e.ToString());
            }
        }

        /// <summary>
        /// Passes straight to fnCompareByAngleOKHMisc. Point arguments convert implicitly to
        /// PointF.
        /// </summary>
        private static bool fnCompareByAngleOK(PointF Temp1, PointF Temp2, float sBaseAngle, float sAngleTolerance)
        {
            return fnCompareByAngleOKHMisc(Temp1, Temp2, sBaseAngle, sAngleTolerance);
        }

        private static bool fnCompareByAngleOKHMisc(PointF Temp1, PointF Temp2, float sBaseAngle, float sAngleTolerance)
        {
            bool fnCompareByAngleOKRet = false;
            // Angle from a line pointing right (10 columns along from Temp1) to the line from
            // Temp1 to Temp2. X is used as column and Y as row, so upward in the image is
            // positive.
            double Angle = HMisc.AngleLl(Temp1.Y, Temp1.X, Temp1.Y, Temp1.X + 10, Temp1.Y, Temp1.X, Temp2.Y, Temp2.X);

            double angle_near = new HTuple(Angle).TupleDeg().D;
            // Moves the bearing from −180..180 into 0..360. A point straight below, at −90,
            // becomes 270.
            if (angle_near < 0)
            {
                angle_near = angle_near + 360;
            }
            fnCompareByAngleOKRet = (Math.Abs((angle_near - sBaseAngle)) < sAngleTolerance);
            // Only base 0 also accepts bearings just under 360. For example, −3 becomes 357, which
            // is within 10 of 360.
            if (sBaseAngle == 0)
            {
                fnCompareByAngleOKRet = Math.Abs(angle_near - sBaseAngle) < sAngleTolerance || Math.Abs(angle_near - 360) < sAngleTolerance;
            }
            return fnCompareByAngleOKRet;
        }

        /// <summary>
        /// 三通道图像分解为RGB及HSV通道
        /// </summary>
        public static bool DecImage(HImage imgOriginal, out HImage imgR, out HImage imgG, out HImage imgB, out HImage imgH, out HImage imgS, out HImage imgV)
        {
            // Returns true only for a three-channel image. Otherwise, all six outputs stay null
            // and the result is false.
            bool bResult = false;
            imgR = null;
            imgG = null;
            imgB = null;
            imgH = null;
            imgS = null;
            imgV = null;
            try
            {
                int channels = imgOriginal.CountChannels();
                if (channels == 3)
                {
                    // Splits the image into its three channels, taken as red, green and blue, and
                    // then derives hue, saturation and value from them.
                    imgR = imgOriginal.Decompose3(out imgG, out imgB);
                    imgH = imgR.TransFromRgb(imgG, imgB, out imgS, out imgV, "hsv");
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                // After an exception the result is false, and any outputs assigned before it stay
                // set.
                AppLog.Error(ex.ToString());
            }
            return bResult;
        }

        /// <summary>
        /// 获取区域内的灰度平均值
        /// </summary>
        public static double GetMean(HImage image, HRegion region)
        {
            // Returns 0 when either argument is null. The deviation that Intensity also gives is
            // dropped.
            double fResult = 0;
            if (image != null && region != null)
            {
                fResult = image.Intensity(region, out double deviation);
            }
            return fResult;
        }

        public static string GetColorByDefect(DefectType defect)
        {
            // Any defect type without its own case gets cyan.
            string cResult = "cyan";
            switch (defect)
            {
                case DefectType.OK: cResult = "green"; break;
                case DefectType.FaGuangQuBuLiang: cResult = "pink"; break;
                case DefectType.FingerBuLiang: cResult = "yellow"; break;
                case DefectType.ShuangBao: cResult = "red"; break;
                case DefectType.DianJiBuLiangN: cResult = "blue"; break;
                case DefectType.DianJiBuLiangP: cResult = "black"; break;
            }
            return cResult;
        }

        /// <summary>
        /// Returns the angle Phi, in radians, of the region's smallest enclosing rotated rectangle.
        /// pRows and pCols receive its four corners, ordered by ascending row + column.
        /// </summary>
        public static double GetRect2Point(HRegion Region, out HTuple pRows, out HTuple pCols)
        {
            double fResult = 0;
            // 得到矩形坐标系原点坐标（行）、（列）、角度（弧度）、长度1以及长度2 
            Region.SmallestRectangle2(out double Row, out double Col, out double Phi, out double Length1, out double Length2);
            fResult = Phi;
            //声明出连续点的坐标矩阵  
            pRows = new HTuple();
            pCols = new HTuple();

            // Each corner is the centre plus or minus the half-lengths along the rectangle's axes.
            // The row part is subtracted because image rows grow downward.
            double cosValue = Math.Cos(Phi);
            double sinValue = Math.Sin(Phi);
            //计算矩形左上角点坐标  
            double dCol = -Length1 * cosValue - Length2 * sinValue;
            double dRow = -Length1 * sinValue + Length2 * cosValue;

            // Example: centre (50, 50), Phi 0, Length1 10, Length2 5 gives corners (45, 40), (45,
            // 60), (55, 60) and (55, 40) in the order they are computed.
            pRows[0] = Row - dRow;
            pCols[0] = Col + dCol;

            //计算矩形右上角点坐标  
            dCol = Length1 * cosValue - Length2 * sinValue;
            dRow = Length1 * sinValue + Length2 * cosValue;

            pRows[1] = Row - dRow;
            pCols[1] = Col + dCol;

            //计算矩形右下角点坐标  
            dCol = Length1 * cosValue + Length2 * sinValue;
            dRow = Length1 * sinValue - Length2 * cosValue;

            pRows[2] = Row - dRow;
            pCols[2] = Col + dCol;

            //计算矩形左下角点坐标  
            dCol = -Length1 * cosValue + Length2 * sinValue;
            dRow = -Length1 * sinValue - Length2 * cosValue;

            pRows[3] = Row - dRow;
            pCols[3] = Col + dCol;

            int length = pRows.TupleLength();

            // Bubble sort on row + column. In the example the sums 85, 105, 115 and 95 reorder the
            // corners to (45, 40), (55, 40), (45, 60), (55, 60).
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    if (j < length - 1)
                    {
                        if (pRows[j] + pCols[j] > pRows[j + 1] + pCols[j + 1])
                        {
                            double row = pRows[j];
                            double col = pCols[j];
                            pRows[j] = pRows[j + 1];
                            pCols[j] = pCols[j + 1];
                            pRows[j + 1] = row;
                            pCols[j + 1] = col;
                        }
                    }
                }
            }

            return fResult;
        }

        /// <summary>
        /// Reads the pointer, pixel type and size of a single-channel image object and builds a new
        /// HImage of the same type and size from that pointer.
        /// </summary>
        private static HImage HObjectToHImage1(HObject hObj)
        {
            HImage img = new HImage();
            HOperatorSet.GetImagePointer1(hObj, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height);
            img.GenImage1(type, width, height, pointer);
            return img;
        }


        /// <summary>
        /// Same as HObjectToHImage1 but with three channel pointers.
        /// </summary>
        private static HImage HObjectToHImage3(HObject hObj)
        {
            HImage img = new HImage();
            HOperatorSet.GetImagePointer3(hObj, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height);
            img.GenImage3(type, width, height, pointerRed, pointerGreen, pointerBlue);
            return img;
        }

        /// <summary>
        /// 普通阈值分割,获取区域的最小矩形的角度
        /// </summary>
        public static double GetThresholdRect2Angle(HImage image, double threDown, double threUp, double openingSize, out HRegion thresholdRegion)
        {
            // Returns 0 when nothing is segmented or an exception is logged. thresholdRegion then
            // holds whatever was reached last.
            double fResult = 0;
            thresholdRegion = new HRegion();
            try
            {
                thresholdRegion.GenEmptyRegion();
                // Keeps pixels between threDown and threUp, then splits the result into connected
                // parts.
                thresholdRegion = image.Threshold(threDown, threUp);
                thresholdRegion = thresholdRegion.Connection();
                // Opening with a circle of radius openingSize removes thin parts. A size of 0 or
                // below skips it.
                if (openingSize > 0) thresholdRegion = thresholdRegion.OpeningCircle(openingSize);
                // Only the largest part is kept, and its rotated bounding rectangle gives the
                // angle.
                thresholdRegion = thresholdRegion.SelectShapeStd("max_area", 70);
                if (thresholdRegion.Area > 0)
                {
                    thresholdRegion.SmallestRectangle2(out HTuple Row, out HTuple Col, out HTuple Angle, out HTuple Length1, out HTuple Length2);
                    fResult = Angle[0];
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("GetThresholdRect2Angle Error:" + ex.ToString());
            }
            return fResult;
        }

        #region 角规相关

        /// <summary>
        /// Estimates the wafer rotation in degrees, rounded to two decimals, from the image's
        /// model-channel matches. Returns −1000 when the model file is missing, nothing matches, or
        /// an exception occurs, and ErrorMsg is set in the first two cases. result is a new
        /// ResultInfo for position nPos that holds the matched rows.
        /// </summary>
        public static double CalAngle(ProductInfo newProduct, HImage image, out ResultInfo result, out string ErrorMsg, int nPos = 1)
        {
            double fResult = -1000, dAngle1 = 0, dAngle2 = 0; ;
            ErrorMsg = "";
            TimeCount tc = new TimeCount();
            result = new ResultInfo();
            tc.Reset();
            // nPos is cast to InspectPos. Every GetPos call, folder name and model key below uses
            // this position.
            result.Pos = (InspectPos)nPos;
            try
            {
                int nWaferWidth = newProduct.GetPos((int)result.Pos).WaferWidth;
                int nWaferHeight = newProduct.GetPos((int)result.Pos).WaferHeight;
                dAngle1 = 0;
                dAngle2 = 0;
                #region 读取文件
                ParamFile paramFile = new ParamFile();
                result.Imgs = new List<HImage>();
                ASCIIEncoding asciiencoding = new ASCIIEncoding();
                byte[] byteArray = { (byte)(97 + newProduct.GetPos((int)result.Pos).model_channel - 1) };
                string modelStr = "small_" + asciiencoding.GetString(byteArray)[0] + ".shm";  //读取模板
                // The relative folder per product and position: the product id, then "Pos" and the
                // position number.
                string paramPath = newProduct.id.ToString() + "/Pos" + ((int)result.Pos).ToString() + "/";

                // For each channel, one region list with an entry per configured region. A missing
                // file leaves null in its slot, so the indexes stay aligned.
                for (int i = 0; i < newProduct.GetPos((int)result.Pos).ChannelCount; i++)
                {
                    List<HRegion> hRegions = new List<HRegion>();
                    for (int j = 0; j < newProduct.GetPos((int)result.Pos).MulRegions[i].Count; j++)
                    {
                        HRegion tmpregion = null;
                        // Region files are named by the region's place (j+1), as Init reads them.
                        if (File.Exists(paramPath + "region_" + i + "_" + (j + 1) + ".tif"))
                        {
                            tmpregion = new HRegion();
                            tmpregion.Dispose();
                            tmpregion.ReadRegion(paramPath + "region_" + i + "_"
                                + (j + 1) + ".tif");
                        }
                        hRegions.Add(tmpregion);
                    }
                    if (!paramFile.Regions.ContainsKey((int)result.Pos))
                        paramFile.Regions.Add((int)result.Pos, new List<List<HRegion>>());
                    paramFile.Regions[(int)result.Pos].Add(hRegions);
                }

                List<string> tmpStrs = new List<string>();
                for (int i = 0; i < newProduct.GetPos((int)result.Pos).ChannelCount; i++)
                {
                    HShapeModel tmpModel = null;
                    asciiencoding = new ASCIIEncoding();
                    // Channel i maps to one lowercase ASCII letter, starting at code 97 ('a'), so
                    // channel 0 reads small_a.shm. A missing file stores null for that channel.
                    byte[] tmpbyteArray = { (byte)(97 + i) };
                    tmpStrs.Add(asciiencoding.GetString(tmpbyteArray));
                    string st = paramPath + "small_" + tmpStrs[i] + ".shm";
                    if (File.Exists(st))
                    {
                        tmpModel = new HShapeModel();
                        tmpModel.ReadShapeModel(st);
                    }
                    if (!paramFile.Models.ContainsKey((int)result.Pos))
                        paramFile.Models.Add((int)result.Pos, new List<HShapeModel>());
                    paramFile.Models[(int)result.Pos].Add(tmpModel);
                    // Only the model channel gets the image (a clone). The other channels stay
                    // null, so later steps must not read them.
                    if (i + 1 == newProduct.GetPos((int)result.Pos).model_channel)
                    {
                        result.Imgs.Add(image.Clone());
                    }
                    else
                    {
                        result.Imgs.Add(null);
                    }
                }

                    #endregion

                // The model channel's shape model must exist. Otherwise the method returns −1000
                // with a message.
                if (paramFile.Models[(int)result.Pos][newProduct.GetPos((int)result.Pos).model_channel - 1] != null)
                {
                    HShapeModel model = paramFile.Models[(int)result.Pos][newProduct.GetPos((int)result.Pos).model_channel - 1];

                    HTuple Row, Col, Angle, Scor;
                    MatchInfo matchInfo = newProduct.GetPos((int)result.Pos).RotateMatch;
                    // Applies the rotation-match contrast to the model before the search.
                    model.SetShapeModelParam("min_contrast", matchInfo.contrast);
                    // A maximum match count of 0 asks for every match above minScore. Angles are
                    // given in degrees and converted to radians.
                    image.FindShapeModel(model,
                        new HTuple(matchInfo.angleStart).TupleRad(),
                        new HTuple(matchInfo.angleEnd).TupleRad(),
                        matchInfo.minScore / 100.0, 0, matchInfo.overLap, "least_squares",
                        matchInfo.numLevels,
                        matchInfo.greediness, out Row, out Col, out Angle, out Scor);
                    // model is the same object still held in paramFile.Models, so that entry is
                    // released here as well.
                    model.Dispose();
                    model = null;

                    //求去异常值并去极端值的结果
                    HTuple vAngleHalconNew = new HTuple();
                    // Running filter: a match angle is kept only while it stays within 0.5 radians
                    // of the mean of the angles kept so far. With angles 0.02, 0.03 and 1.0, the
                    // 1.0 is dropped.
                    if (Row.TupleLength() > 0)
                    {
                        vAngleHalconNew = vAngleHalconNew.TupleConcat(Angle[0]);
                        for (int i = 0; i < Row.TupleLength(); i++)
                        {
                            if (Math.Abs(Angle[i].D - vAngleHalconNew.TupleMean().D) < 0.5)
                            {
                                vAngleHalconNew = vAngleHalconNew.TupleConcat(Angle[i]);
                            }
                        }
                        for (int i = 0; i < vAngleHalconNew.TupleLength(); i++)
                        {
                            // An angle that reads within 20 degrees of 360 is moved down by a full
                            // turn. For example, 6.2 radians (about 355.2°) becomes about −4.8°.
                            double hh = new HTuple(vAngleHalconNew[i].D).TupleDeg().D;
                            //排除特别情况,由于角规定义的起点是0,当偏移角小于0时,会被误判为 360.xx 度,故进行判断后纠正
                            if (Math.Abs(360 - hh) < 20) vAngleHalconNew[i] = vAngleHalconNew[i] - (2 * Math.PI);
                        }
                    }
                    else
                    {
                        AppLog.Error("计算旋转角度时未匹配到点！");
                        ErrorMsg = "计算旋转角度时未匹配到点！";
                        return fResult;
                    }
                    HTuple vAngleHalconMean = vAngleHalconNew.TupleMean(); //求平均值
                    //纠正符号问题
                    dAngle1 = -1 * vAngleHalconMean.TupleDeg().D;

                    // dAngle1 is the negated mean match angle in degrees. The row line fit is
                    // added only when that estimate lies between −25 and 25 degrees, and only for
                    // chips less than twice as wide as they are high.
                    if (dAngle1 < 25 && dAngle1 > -25)
                    {
                        HTuple vAngleHalconMean1 = new HTuple();
                        if ((double)newProduct.GetPos((int)result.Pos).WaferWidth / (double)newProduct.GetPos((int)result.Pos).WaferHeight < 2)
                        {
                            int tupleLength = Row.TupleLength();
                            if (tupleLength > 0)
                            {
                                // SortMatch adds rows starting at key 1, so it gets an empty
                                // dictionary.
                                result.SmallsByRow = new Dictionary<int, SmallInfoMap>();
                                // isAngle true makes SortMatch skip crops and the channel offset
                                // step. It only builds rows and marks repeats.
                                SortMatch(newProduct, Row, Col, Angle, Scor, newProduct.GetPos((int)result.Pos).DistanceY, ref result, paramFile, true); //行排列，轴心在底部
                                for (int i = 1; i <= result.SmallsByRow.Count; i++)
                                {
                                    HXLDCont xLDCont = new HXLDCont();
                                    HTuple sortedRows = new HTuple(), sortedCols = new HTuple();
                                    for (int j = 0; j < result.SmallsByRow[i].SmallInfos.Count; j++)
                                    {
                                        sortedRows[j] = result.SmallsByRow[i].SmallInfos[j].Row;
                                        sortedCols[j] = result.SmallsByRow[i].SmallInfos[j].Column;
                                    }
                                    // A row takes part only with more than three points.
                                    if (sortedRows.TupleLength() > 3)
                                    {
                                        xLDCont.GenContourPolygonXld(sortedRows, sortedCols);
                                        xLDCont.FitLineContourXld("tukey", -1, 0, 5, 2,
                                            out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd, out HTuple colEnd,
                                            out HTuple nr, out HTuple nc, out HTuple dist);
                                        vAngleHalconMean1 = vAngleHalconMean1.TupleConcat(HMisc.AngleLl(rowBegin, colBegin, rowEnd, colEnd, rowBegin, colBegin, rowBegin, colBegin + 200));
                                        rowBegin.Dispose();
                                        colBegin.Dispose();
                                        rowEnd.Dispose();
                                        colEnd.Dispose();
                                        nr.Dispose();
                                        nc.Dispose();
                                        dist.Dispose();
                                    }
                                    xLDCont.Dispose();
                                    sortedRows.Dispose();
                                    sortedCols.Dispose();
                                }
                                if (vAngleHalconMean1.TupleLength() > 0)
                                {
                                    // dAngle2 is the mean of those row angles, in degrees. It
                                    // stays 0 when no row qualified.
                                    dAngle2 = vAngleHalconMean1.TupleMean().TupleDeg().D;
                                }
                            }
                        }
                    }
                    Row.Dispose();
                    Row = null;
                    Col.Dispose();
                    Col = null;
                    Angle.Dispose();
                    Angle = null;
                    Scor.Dispose();
                    Scor = null;
                }
                else
                {
                    ErrorMsg = "模板文件不存在！";
                    return fResult;
                }

                // A value of exactly 0 counts as missing. Otherwise both estimates are averaged:
                // 1.20 and 1.30 give 1.25.
                if (dAngle1 == 0)
                {
                    fResult = dAngle2;
                }
                else
                {
                    if (dAngle2 == 0)
                    {
                        fResult = dAngle1;
                    }
                    else
                    {
                        fResult = (dAngle1 + dAngle2) / 2;
                    }
                }
                fResult = Math.Round(fResult, 2);

                paramFile.Dispose();
            }
            catch (Exception ex)
            {
                // Any exception gives −1000 with ErrorMsg left empty.
                AppLog.Error("CalAngle Error:" + ex.ToString());
                fResult = -1000;
            }
            // Logs the elapsed time. The early returns above skip this line.
            AppLog.Debug("计算角度耗时：" + tc.GetTime().ToString());
            return fResult;
        }

        #endregion

    }
}
