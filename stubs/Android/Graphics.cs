// Stand-in for Mono.Android's Android.Graphics (no Android workload here): colours; bitmaps decoded,
// scaled and compressed for real with SkiaSharp; BitmapFactory options (bounds only, sample size) as
// Android applies them.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap sk)
        {
            Sk = sk;
            Width = sk.Width;
            Height = sk.Height;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp
        }

        internal SKBitmap Sk { get; private set; }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        /// <summary>
        /// Disposing recycles the pixels at once in this stub, so a disposed bitmap can no longer
        /// be compressed or scaled; in Xamarin, Dispose only drops the managed handle and leaves
        /// the Java pixels to the collector.
        /// </summary>
        protected override void Dispose(bool disposing) => Recycle();

        public void Recycle()
        {
            IsRecycled = true;
            Sk?.Dispose();
            Sk = null;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled || quality < 0 || quality > 100)
            {
                throw IsRecycled ? new InvalidOperationException("Can't compress a recycled bitmap") : new ArgumentException("quality must be 0..100");
            }
            return Sk.Encode(stream, format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg, quality);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src.IsRecycled || dstWidth <= 0 || dstHeight <= 0)
            {
                throw src.IsRecycled ? new InvalidOperationException("Cannot use a recycled source in createBitmap") : new ArgumentException("width and height must be > 0");
            }
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType), sampling));
        }
    }

    public class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts = null) => Decode(File.Exists(pathName) ? File.ReadAllBytes(pathName) : new byte[0], opts);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts = null) => Decode(data.AsSpan(offset, length).ToArray(), opts);

        public static Bitmap DecodeStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Decode(ms.ToArray(), null);
        }

        // Bounds only fill OutWidth/OutHeight; a sample size is rounded down to a power of two.
        static Bitmap Decode(byte[] data, Options opts)
        {
            using (var skData = SKData.CreateCopy(data))
            using (var codec = data.Length == 0 ? null : SKCodec.Create(skData))
            {
                int w = codec?.Info.Width ?? -1, h = codec?.Info.Height ?? -1, sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                {
                    sample *= 2;
                }
                if (opts != null)
                {
                    opts.OutMimeType = codec == null ? null : "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                    opts.OutWidth = opts.InJustDecodeBounds || codec == null ? w : Math.Max(1, w / sample);
                    opts.OutHeight = opts.InJustDecodeBounds || codec == null ? h : Math.Max(1, h / sample);
                }
                var full = codec == null || opts?.InJustDecodeBounds == true ? null : SKBitmap.Decode(codec);
                if (full == null || sample == 1)
                {
                    return full == null ? null : new Bitmap(full);
                }
                using (full)
                {
                    var info = new SKImageInfo(Math.Max(1, w / sample), Math.Max(1, h / sample), full.ColorType, full.AlphaType);
                    return new Bitmap(full.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)));
                }
            }
        }
    }
}
