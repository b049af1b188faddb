// Stand-in for HALCON (HalconDotNet), which cannot be had here: images: creation from memory, planes, domains, grey values (colour transforms, zoom, affine and tiling in Images.Transforms.cs, image files in Images.Files.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    internal sealed partial class ImageData
    {
        /// <summary>Reads a BMP (8-bit grey/palette or 24-bit) or an uncompressed 8-bit TIFF into an image.</summary>
        internal static ImageData ReadFile(string fileName) => ImagesFileIO.Read(fileName);
    }

    /// <summary>Helpers of the image operators (part C1).</summary>
    internal static class ImagesInternal
    {
        /// <summary>The first image of an object tuple.</summary>
        internal static ImageData First(HObject o, string op)
        {
            var items = o.Req();
            if (items.Count == 0) throw new InvalidOperationException("HALCON stand-in: " + op + ": the image tuple is empty");
            return items[0] as ImageData ?? throw new InvalidOperationException("HALCON stand-in: " + op + ": the object is not an image");
        }

        /// <summary>An HImage holding the given images.</summary>
        internal static HImage Wrap(IEnumerable<ImageData> images)
        {
            var h = new HImage();
            h.Items = new List<object>(images);
            return h;
        }

        internal static HImage Wrap(ImageData image) => Wrap(new[] { image });

        /// <summary>A pointer held by the first element of a tuple (an IntPtr widened to long).</summary>
        internal static IntPtr Pointer(HTuple t, string op)
        {
            if (t.Length < 1) throw new ArgumentException("HALCON stand-in: " + op + ": no pointer given");
            return t.V[0] switch
            {
                long l => new IntPtr(l),
                IntPtr p => p,
                _ => throw new ArgumentException("HALCON stand-in: " + op + ": the pointer must be an integer"),
            };
        }

        internal static IntPtr PlaneAddress(ImageData img, int ch) => img.Type == "real"
            ? Marshal.UnsafeAddrOfPinnedArrayElement(img.Reals[ch], 0)
            : Marshal.UnsafeAddrOfPinnedArrayElement(img.Bytes[ch], 0);

        internal static void CheckSize(int width, int height, string op)
        {
            if (width <= 0 || height <= 0 || (long)width * height > int.MaxValue)
                throw new ArgumentException("HALCON stand-in: " + op + ": invalid image size " + width + " x " + height);
        }

        /// <summary>Grey value rounded and clipped to a byte.</summary>
        internal static byte ToByte(double v) => v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)(v + 0.5);

        /// <summary>Image of the given size and type with channels that share nothing with the source.</summary>
        internal static ImageData Like(ImageData src, int width, int height, int channels) => new ImageData(width, height, src.Type, channels);

        /// <summary>Channel ch as floats (a copy).</summary>
        internal static float[] PlaneAsFloat(ImageData img, int ch)
        {
            if (img.Type == "real") return (float[])img.Reals[ch].Clone();
            var b = img.Bytes[ch];
            var f = new float[b.Length];
            for (int i = 0; i < b.Length; i++) f[i] = b[i];
            return f;
        }

        /// <summary>Stores floats into channel ch (bytes are rounded and clipped).</summary>
        internal static void StorePlane(ImageData img, int ch, float[] values)
        {
            if (img.Type == "real") { Array.Copy(values, img.Reals[ch], values.Length); return; }
            var b = img.Bytes[ch];
            for (int i = 0; i < b.Length; i++) b[i] = ToByte(values[i]);
        }
    }

    public partial class HImage : HObject
    {
        public HImage() { }

        /// <summary>read_image: reads a BMP or TIFF file; without an extension .bmp, .tif and .tiff are tried.</summary>
        public HImage(string fileName)
        {
            string path = fileName;
            if (!System.IO.File.Exists(path))
            {
                foreach (var ext in new[] { ".bmp", ".tif", ".tiff" })
                {
                    if (System.IO.File.Exists(fileName + ext)) { path = fileName + ext; break; }
                }
            }
            Items = new List<object> { ImageData.ReadFile(path) };
        }

        /// <summary>concat_obj: this tuple followed by the argument's images (pixel data shared).</summary>
        public HImage ConcatObj(HImage objects2)
        {
            var list = new List<object>(Req());
            list.AddRange(objects2.Req());
            return new HImage { Items = list };
        }

        /// <summary>Deep copy: pixel planes and domains.</summary>
        public HImage Clone() => ImagesInternal.Wrap(Objs<ImageData>().Select(i => i.Copy()));

        /// <summary>count_channels: one number per image.</summary>
        public HTuple CountChannels() => HTuple.FromI(Objs<ImageData>().Select(i => i.Channels));

        /// <summary>get_image_size of the first image.</summary>
        public void GetImageSize(out int width, out int height)
        {
            var img = ImagesInternal.First(this, "get_image_size");
            width = img.Width;
            height = img.Height;
        }

        /// <summary>get_domain: the domain of every image.</summary>
        public HRegion GetDomain() => new HRegion { Items = Objs<ImageData>().Select(i => (object)i.Domain).ToList() };

        /// <summary>reduce_domain: new domain = old domain ∩ (union of) the region; the planes are shared.</summary>
        public HImage ReduceDomain(HRegion region)
        {
            var reg = RegionOps.UnionAll(region.Objs<Region>());
            return ImagesInternal.Wrap(Objs<ImageData>().Select(i => i.WithDomain(i.IsFullDomain ? reg.Clip(i.Width, i.Height) : i.Domain.Intersect(reg))));
        }

        /// <summary>crop_domain: a new image of the domain's bounding box; its domain is the whole new image.</summary>
        public HImage CropDomain()
        {
            var res = new List<ImageData>();
            foreach (var img in Objs<ImageData>())
            {
                if (!img.Domain.BoundingBox(out int r1, out int c1, out int r2, out int c2))
                    throw new InvalidOperationException("HALCON stand-in: crop_domain: the image domain is empty");
                int w = c2 - c1 + 1, h = r2 - r1 + 1;
                var dst = ImagesInternal.Like(img, w, h, img.Channels);
                for (int ch = 0; ch < img.Channels; ch++)
                {
                    for (int r = 0; r < h; r++)
                    {
                        if (img.Type == "real") Array.Copy(img.Reals[ch], (r + r1) * img.Width + c1, dst.Reals[ch], r * w, w);
                        else Array.Copy(img.Bytes[ch], (r + r1) * img.Width + c1, dst.Bytes[ch], r * w, w);
                    }
                }
                res.Add(dst);
            }
            return ImagesInternal.Wrap(res);
        }

        /// <summary>decompose3: three one-channel images (copies, same domain); returns the first.</summary>
        public HImage Decompose3(out HImage image2, out HImage image3)
        {
            var imgs = Objs<ImageData>().ToList();
            foreach (var i in imgs)
            {
                if (i.Channels != 3) throw new InvalidOperationException("HALCON stand-in: decompose3: the image has " + i.Channels + " channel(s), not 3");
            }
            image2 = ImagesInternal.Wrap(imgs.Select(i => i.Channel(1).Copy()));
            image3 = ImagesInternal.Wrap(imgs.Select(i => i.Channel(2).Copy()));
            return ImagesInternal.Wrap(imgs.Select(i => i.Channel(0).Copy()));
        }

        /// <summary>gen_image1: copies width x height pixels of type 'byte' from caller memory.</summary>
        public void GenImage1(HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            string t = type.ToSArr().FirstOrDefault();
            if (t != "byte") throw new ArgumentException("HALCON stand-in: gen_image1: type '" + t + "' is not supported (only 'byte')");
            int w = width.I, h = height.I;
            ImagesInternal.CheckSize(w, h, "gen_image1");
            var img = new ImageData(w, h, "byte", 1);
            Marshal.Copy(ImagesInternal.Pointer(pixelPointer, "gen_image1"), img.Bytes[0], 0, w * h);
            Items = new List<object> { img };
        }

        /// <summary>gen_image3: copies three 'byte' planes (red, green, blue) from caller memory.</summary>
        public void GenImage3(HTuple type, HTuple width, HTuple height, HTuple pixelPointerRed, HTuple pixelPointerGreen, HTuple pixelPointerBlue)
        {
            string t = type.ToSArr().FirstOrDefault();
            if (t != "byte") throw new ArgumentException("HALCON stand-in: gen_image3: type '" + t + "' is not supported (only 'byte')");
            int w = width.I, h = height.I;
            ImagesInternal.CheckSize(w, h, "gen_image3");
            var img = new ImageData(w, h, "byte", 3);
            var ptrs = new[] { pixelPointerRed, pixelPointerGreen, pixelPointerBlue };
            for (int ch = 0; ch < 3; ch++) Marshal.Copy(ImagesInternal.Pointer(ptrs[ch], "gen_image3"), img.Bytes[ch], 0, w * h);
            Items = new List<object> { img };
        }

        /// <summary>gen_image_interleaved: a 3-channel (R, G, B) byte image from interleaved 'bgr' memory.</summary>
        public void GenImageInterleaved(HTuple pixelPointer, string colorFormat, HTuple originalWidth, HTuple originalHeight, HTuple alignment, string type, HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift)
        {
            const string op = "gen_image_interleaved";
            const int bpp = 3, bi = 0, gi = 1, ri = 2;
            if (colorFormat != "bgr") throw new ArgumentException("HALCON stand-in: " + op + ": color format '" + colorFormat + "' is not supported");
            if (type != "byte") throw new ArgumentException("HALCON stand-in: " + op + ": type '" + type + "' is not supported (only 'byte')");
            int bits = bitsPerChannel.I, shift = bitShift.I;
            if ((bits != -1 && bits != 8) || shift != 0) throw new ArgumentException("HALCON stand-in: " + op + ": only 8 bits per channel without shift are supported");
            int ow = originalWidth.I, oh = originalHeight.I;
            int iw = imageWidth.I, ih = imageHeight.I, sr = startRow.I, sc = startColumn.I;
            if (iw <= 0) iw = ow;
            if (ih <= 0) ih = oh;
            ImagesInternal.CheckSize(iw, ih, op);
            if (sr < 0 || sc < 0 || sr + ih > oh || sc + iw > ow) throw new ArgumentException("HALCON stand-in: " + op + ": the image part lies outside the original image");
            int align = alignment.I;
            long stride = (long)ow * bpp;
            if (align > 1) stride = (stride + align - 1) / align * align;
            IntPtr basePtr = ImagesInternal.Pointer(pixelPointer, op);
            var img = new ImageData(iw, ih, "byte", 3);
            byte[] rp = img.Bytes[0], gp = img.Bytes[1], bp = img.Bytes[2];
            unsafe
            {
                byte* src0 = (byte*)basePtr;
                for (int r = 0; r < ih; r++)
                {
                    byte* s = src0 + (r + sr) * stride + (long)sc * bpp;
                    int o = r * iw;
                    for (int c = 0; c < iw; c++, s += bpp, o++)
                    {
                        rp[o] = s[ri];
                        gp[o] = s[gi];
                        bp[o] = s[bi];
                    }
                }
            }
            Items = new List<object> { img };
        }

        /// <summary>get_image_pointer1: address of the first plane (pinned for the image's lifetime), its type and size.</summary>
        public IntPtr GetImagePointer1(out string type, out int width, out int height)
        {
            var img = ImagesInternal.First(this, "get_image_pointer1");
            type = img.Type;
            width = img.Width;
            height = img.Height;
            return ImagesInternal.PlaneAddress(img, 0);
        }

        /// <summary>get_grayval: the values at the given points, all channels of a point in turn; points must lie inside the image.</summary>
        public HTuple GetGrayval(HTuple row, HTuple column)
        {
            var img = ImagesInternal.First(this, "get_grayval");
            int[] rows = row.ToIArr(), cols = column.ToIArr();
            if (rows.Length != cols.Length) throw new ArgumentException("HALCON stand-in: get_grayval: rows and columns differ in number");
            var res = new HTuple();
            int nc = img.Channels;
            for (int i = 0; i < rows.Length; i++)
            {
                int r = rows[i], c = cols[i];
                if (r < 0 || c < 0 || r >= img.Height || c >= img.Width)
                    throw new ArgumentException("HALCON stand-in: get_grayval: point (" + r + ", " + c + ") lies outside the image");
                for (int ch = 0; ch < nc; ch++)
                {
                    if (img.Type == "real") res.V.Add((double)img.Reals[ch][r * img.Width + c]);
                    else res.V.Add((long)img.Bytes[ch][r * img.Width + c]);
                }
            }
            return res;
        }

        /// <summary>set_grayval: writes into this image's planes (shared with images it was reduced from);
        /// one value for all points, one per point, or one per point and channel.</summary>
        public void SetGrayval(HTuple row, HTuple column, HTuple grayval)
        {
            var img = ImagesInternal.First(this, "set_grayval");
            int[] rows = row.ToIArr(), cols = column.ToIArr();
            double[] vals = grayval.ToDArr();
            int n = rows.Length, nc = img.Channels;
            if (cols.Length != n) throw new ArgumentException("HALCON stand-in: set_grayval: rows and columns differ in number");
            if (n == 0) return;
            bool perChannel = vals.Length == n * nc && nc > 1;
            if (vals.Length != 1 && vals.Length != n && !perChannel)
                throw new ArgumentException("HALCON stand-in: set_grayval: " + vals.Length + " values for " + n + " points");
            for (int i = 0; i < n; i++)
            {
                int r = rows[i], c = cols[i];
                if (r < 0 || c < 0 || r >= img.Height || c >= img.Width)
                    throw new ArgumentException("HALCON stand-in: set_grayval: point (" + r + ", " + c + ") lies outside the image");
                for (int ch = 0; ch < nc; ch++)
                {
                    double v = vals.Length == 1 ? vals[0] : perChannel ? vals[i * nc + ch] : vals[i];
                    img.Set(ch, r, c, v);
                }
            }
        }
    }

    public static partial class HOperatorSet
    {
        /// <summary>get_image_pointer1 with the pointer as an integer tuple element.</summary>
        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var img = ImagesInternal.First(image, "get_image_pointer1");
            pointer = new HTuple();
            pointer.V.Add((long)ImagesInternal.PlaneAddress(img, 0));
            type = new HTuple(img.Type);
            width = new HTuple(img.Width);
            height = new HTuple(img.Height);
        }

        /// <summary>get_image_pointer3: the three plane addresses of a 3-channel image.</summary>
        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height)
        {
            var img = ImagesInternal.First(imageRGB, "get_image_pointer3");
            if (img.Channels != 3) throw new InvalidOperationException("HALCON stand-in: get_image_pointer3: the image has " + img.Channels + " channel(s), not 3");
            pointerRed = new HTuple();
            pointerRed.V.Add((long)ImagesInternal.PlaneAddress(img, 0));
            pointerGreen = new HTuple();
            pointerGreen.V.Add((long)ImagesInternal.PlaneAddress(img, 1));
            pointerBlue = new HTuple();
            pointerBlue.V.Add((long)ImagesInternal.PlaneAddress(img, 2));
            type = new HTuple(img.Type);
            width = new HTuple(img.Width);
            height = new HTuple(img.Height);
        }
    }
}
