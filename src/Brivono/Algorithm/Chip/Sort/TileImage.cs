/*
 * Assembles a grid of camera tiles into one large HALCON mosaic. Callers add tiles one at a time
 * with a 1-based index, either as HImage objects or as raw byte buffers. Each call appends the
 * tile to Images and appends a row offset, a column offset and a -1 crop entry to three parallel
 * tuples. The tile positions follow a serpentine grid. When the tile whose index equals
 * RowNum*ColNum arrives, the collected tiles are tiled into TiledImage. Dispose releases every
 * HALCON object the instance holds.
 */
using HalconDotNet;
using OpenCvSharp;
using Brivono.Algorithm.CSP;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Brivono.Algorithm.Chip.Sort
{
    public class TileImage : IDisposable
    {
        /// <summary>
        /// 裁剪出来的小图
        /// </summary>
        public HImage Images { get; set; }
        /// <summary>
        /// 拼成的大图
        /// </summary>
        public HImage TiledImage { get; set; }

        /// <summary>
        /// Number of tiles that completes the grid (35 with the defaults); adding the tile with
        /// this index triggers tiling.
        /// </summary>
        public int ImageNum => RowNum * ColNum;

        public int RowNum { get; set; } = 5;
        public int ColNum { get; set; } = 7;

        /// <summary>
        /// Per-tile pixel offsets, kept in the same order as the objects in Images.
        /// </summary>
        public HTuple OffsetRow { get; set; }
        public HTuple OffsetCol { get; set; }

        /// <summary>
        /// 有效性
        /// </summary>
        public HTuple CutTuple { get; set; }

        /// <summary>
        ///  位置下标
        /// </summary>
        public int posIndex { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// 小图的水平重叠部分
        /// </summary>
        public int OverlapW { get; set; } = 2329;

        /// <summary>
        /// 小图的垂直重叠部分
        /// </summary>
        public int OverlapH { get; set; } = 1749;

        /// <summary>
        /// 小图的宽度
        /// </summary>
        public int Width { get; set; } = 5210;
        /// <summary>
        /// 小图的高度
        /// </summary>
        public int Height { get; set; } = 5210;

        public TileImage()
        {
             // Starts the tuples empty so every AddImage call can append one entry to each.
             OffsetRow = new HTuple();
             OffsetCol= new HTuple();
             CutTuple=new HTuple();
             Images = new HImage();
            // Images begins as an empty object so the first ConcatObj has something to join onto.
            Images.GenEmptyObj();
        }

        private void Tile()
        {
            // Mosaic size is the tile sizes minus the shared overlaps; with defaults the width is
            // 5210*7 - 2329*6 = 22496 and the height is 5210*5 - 1749*4 = 19054.
            int width = this.Width * this.ColNum - this.OverlapW * (this.ColNum - 1);
            int height = this.Height * this.RowNum - this.OverlapH * (this.RowNum - 1);
            TiledImage?.Dispose();
            // CutTuple holds -1 for every tile, so it serves as all four crop bounds and each tile
            // is placed whole.
            TiledImage = this.Images.TileImagesOffset(OffsetRow, OffsetCol, CutTuple, CutTuple, CutTuple, CutTuple,
                width, height);
        }

        /// <summary>
        /// 添加小图
        /// </summary>
        /// <param name="image"></param>
        /// <param name="index"></param>
        public bool AddImage(HImage image, int index)
        {
            bool result = false;
            try
            {
                // Images and the three tuples must grow together so the n-th offset belongs to the
                // n-th tile.
                HImage imgsConcat = this.Images.ConcatObj(image);
                this.Images.Dispose();
                this.Images = imgsConcat;
                // 行号
                int rowIndex = ((index - 1) / this.ColNum);
                // 列号
                int colIndex = -1;
                // 当前小图所在行的奇偶
                int rowOddOrEven = rowIndex % 2;
                // 小图在当前行的下标
                int indexInRow = (index - 1) % ColNum;
                // Serpentine order: even rows run with indexInRow, odd rows run reversed. For
                // example, with ColNum 7, index 9 gives rowIndex 1 and indexInRow 1, so colIndex
                // is 5.
                if (rowOddOrEven == 0)
                {
                    colIndex = indexInRow;
                }
                else
                {
                    colIndex = ColNum - indexInRow - 1;
                }
                using (new HDevDisposeHelper())
                {
                    var temp = OffsetRow.TupleConcat(rowIndex * (this.Height - this.OverlapH));
                    OffsetRow.Dispose();
                    OffsetRow = temp;
                }
                using (new HDevDisposeHelper())
                {
                    // Column offsets are mirrored, so colIndex 0 lands at the far right. Index 9
                    // gets (7-5-1)*(5210-2329) = 2881, and its row offset is 1*(5210-1749) = 3461.
                    var temp = OffsetCol.TupleConcat((ColNum - colIndex - 1) * (this.Width - this.OverlapW));
                    OffsetCol.Dispose();
                    OffsetCol = temp;
                }
                using (new HDevDisposeHelper())
                {
                    var temp = CutTuple.TupleConcat(-1);
                    CutTuple.Dispose();
                    CutTuple = temp;
                }
                // Tiling runs only for this index, so this tile must be added after all the
                // others.
                if (index == ImageNum)
                {
                    this.Tile();
                }
                result = true;
            }
            catch (Exception ee)
            {
                AppLog.Error(ee);
            }
            return result;
        }
        /// <summary>
        /// 添加小图
        /// </summary>
        /// <param name="imageData">图像数据</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="channelCount">通道个数</param>
        /// <param name="index"></param>
        /// <param name="save"></param>
        public bool AddImage(byte[] imageData, int width, int height, int channelCount, int index, bool save = false)
        {
            bool result = false;
            // 图像数据锁定
            GCHandle inputHandle = GCHandle.Alloc(imageData, GCHandleType.Pinned);
            IntPtr inputPointer = inputHandle.AddrOfPinnedObject();
            try
            {
                HImage img = new HImage();
                img.GenEmptyObj();
                // 灰度图
                if (channelCount == 1)
                {
                    // A single channel is read as 8-bit gray; any other count is read as 3-channel
                    // interleaved BGR.
                    img.GenImage1("byte", width, height, inputPointer);
                }
                // RGB图
                else
                {
                    Mat srcMat = Mat.FromPixelData(height, width, MatType.CV_8UC3, inputPointer);
                    img.GenImageInterleaved(srcMat.Data, "bgr", width, height, -1, "byte", width, height, 0, 0, -1, 0);
                    srcMat.Dispose();
                }
                if (save)
                {
                    // Saved tiles go into a folder per Title and are named by tile index.
                    string dir = "D:/Softdatas/EmptySmallImages/" + this.Title + "/";
                    string fName = "tile_" + index.ToString() + ".bmp";
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    img.WriteImage("bmp", 0, dir + fName);
                }
                result = this.AddImage(img, index);
                // Images holds the tile through its own concatenated object, so this one is freed.
                img.Dispose();
            }
            catch (Exception ee)
            {
                AppLog.Error(ee);
            }
            finally
            {
                inputHandle.Free();
            }
            return result;
        }
        /// <summary>
        /// Releases the mosaic, the tile collection and the offset tuples.
        /// </summary>
        public void Dispose()
        {
            TiledImage?.Dispose();
            Images?.Dispose();
            OffsetRow?.Dispose();
            OffsetCol?.Dispose();
            CutTuple?.Dispose();
        }
    }
}
