using System.Linq;
using System.Runtime.InteropServices;
using Brivono.Algorithm.Chip.Sort;
using HalconDotNet;
using Xunit;

namespace Brivono.Algorithm.CSP.Tests
{
    /// <summary>
    /// Stitching scan tiles: TileImage.AddImage, in both forms, builds TiledImage once the last of
    /// RowNum x ColNum tiles arrives. The colour byte form goes through OpenCvSharp's Mat.
    /// </summary>
    [Trait("Needs", "OpenCvSharp")]
    public class TileImageTests
    {
        // 2 x 3 tiles of 41 x 31 overlapping by 11 and 9: steps of 30 columns and 22 rows, a 101 x 53
        // mosaic. Tile k's top-left corner: the first row holds tiles 3 2 1, the second 4 5 6.
        private static readonly int[] TileRow = { 0, 0, 0, 22, 22, 22 }, TileCol = { 60, 30, 0, 0, 30, 60 };

        private static TileImage NewTiles() => new TileImage { RowNum = 2, ColNum = 3, Width = 41, Height = 31, OverlapW = 11, OverlapH = 9 };

        /// <summary>A mosaic whose every pixel differs from its neighbours, in all three colours.</summary>
        private static Canvas Mosaic()
        {
            Canvas m = new Canvas(101, 53);
            for (int i = 0; i < m.W * m.H; i++) { m.R[i] = (byte)(i * 7 % 251); m.G[i] = (byte)(i / m.W * 4); m.B[i] = (byte)(i % m.W * 2); }
            return m;
        }

        private static Canvas Tile(Canvas m, int k) => m.Crop(TileRow[k - 1] + 15, TileCol[k - 1] + 20, 15, 20);

        private static byte[] Pixels(HImage img)
        {
            System.IntPtr p = img.GetImagePointer1(out _, out int w, out int h);
            byte[] b = new byte[w * h];
            Marshal.Copy(p, b, 0, b.Length);
            return b;
        }

        [Fact]
        public void GreyTileImagesAreStitchedOnceTheLastArrives()
        {
            Canvas m = Mosaic();
            using (TileImage t = NewTiles())
            {
                for (int k = 1; k <= 6; k++)
                {
                    Canvas c = Tile(m, k);
                    byte[] g = Enumerable.Range(0, c.W * c.H).Select(c.Gray).ToArray();
                    GCHandle pin = GCHandle.Alloc(g, GCHandleType.Pinned);
                    HImage img = new HImage();
                    img.GenImage1("byte", c.W, c.H, pin.AddrOfPinnedObject());
                    pin.Free();
                    Assert.Null(t.TiledImage);
                    Assert.True(t.AddImage(img, k));
                }
                Assert.Equal(Enumerable.Range(0, m.W * m.H).Select(m.Gray).ToArray(), Pixels(t.TiledImage));
            }
        }

        [Fact]
        public void ColourTileBytesAreStitchedInTheirColoursAndReleasedWithTheMosaic()
        {
            Canvas m = Mosaic();
            TileImage t = NewTiles();
            using (t)
            {
                for (int k = 1; k <= 6; k++)
                {
                    Canvas c = Tile(m, k);
                    Assert.Null(t.TiledImage);
                    Assert.True(t.AddImage(c.Bgr(), c.W, c.H, 3, k));
                }
                HImage r = t.TiledImage.Decompose3(out HImage g, out HImage b);
                Assert.Equal(m.R, Pixels(r));
                Assert.Equal(m.G, Pixels(g));
                Assert.Equal(m.B, Pixels(b));
            }
            Assert.False(t.Images.IsInitialized());
            Assert.Equal(0, t.CutTuple.Length);
        }
    }
}
