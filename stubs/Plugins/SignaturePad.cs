// Stand-in for the SignaturePad package (Android-only, no registry serves it): SignaturePadView
// keeps the strokes drawn on it by touch and renders them to PNG or JPEG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace Xamarin.Controls
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : View
    {
        const float StrokeWidth = 3f;
        const float Margin = 5f;
        const int BlankWidth = 600;
        const int BlankHeight = 300;

        readonly object gate = new object();
        /// <summary>
        /// Strokes are only recorded here and never drawn on the view, whereas the SignaturePad
        /// package shows the ink on screen as it is written.
        /// </summary>
        readonly List<List<SKPoint>> strokes = new List<List<SKPoint>>();
        List<SKPoint> current;

        public SignaturePadView(Context context) : base(context)
        {
        }

        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsBlank
        {
            get
            {
                lock (gate)
                {
                    return strokes.Count == 0;
                }
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                strokes.Clear();
                current = null;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var point = new SKPoint(e.GetX(), e.GetY());
            lock (gate)
            {
                if (e.Action == MotionEventActions.Down || (e.Action == MotionEventActions.Move && current == null))
                {
                    current = new List<SKPoint>();
                    strokes.Add(current);
                    current.Add(point);
                }
                else if (e.Action == MotionEventActions.Move)
                {
                    current.Add(point);
                }
                else if (e.Action == MotionEventActions.Up)
                {
                    if (current != null)
                    {
                        current.Add(point);
                    }
                    current = null;
                }
                else if (e.Action == MotionEventActions.Cancel)
                {
                    current = null;
                }
            }
            return true;
        }

        public override string Describe()
        {
            lock (gate)
            {
                return strokes.Count == 0 ? "blank" : "strokes: " + strokes.Count;
            }
        }

        // keepAspectRatio only matters for a fixed target size; a uniform scale always keeps it.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Android.Graphics.Color strokeColor,
            Android.Graphics.Color fillColor, float scale, bool shouldCrop, bool keepAspectRatio)
        {
            List<List<SKPoint>> copy;
            lock (gate)
            {
                copy = strokes.ConvertAll(s => new List<SKPoint>(s));
            }
            return Task.Run(() => Render(copy, format, ToSk(strokeColor), ToSk(fillColor), scale <= 0 ? 1f : scale, shouldCrop));
        }

        static SKColor ToSk(Android.Graphics.Color c)
        {
            return new SKColor(c.R, c.G, c.B, c.A);
        }

        static Stream Render(List<List<SKPoint>> strokes, SignatureImageFormat format, SKColor stroke, SKColor fill,
            float scale, bool crop)
        {
            var bounds = new SKRect(0, 0, BlankWidth, BlankHeight);
            if (strokes.Count > 0)
            {
                float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
                foreach (var s in strokes)
                {
                    foreach (var p in s)
                    {
                        left = Math.Min(left, p.X);
                        top = Math.Min(top, p.Y);
                        right = Math.Max(right, p.X);
                        bottom = Math.Max(bottom, p.Y);
                    }
                }
                bounds = crop
                    ? new SKRect(left - Margin, top - Margin, right + Margin, bottom + Margin)
                    : new SKRect(0, 0, Math.Max(BlankWidth, right + Margin), Math.Max(BlankHeight, bottom + Margin));
            }

            int width = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale));
            int height = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale));
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)))
            using (var paint = new SKPaint())
            {
                var canvas = surface.Canvas;
                canvas.Clear(format == SignatureImageFormat.Jpeg ? fill.WithAlpha(255) : fill);
                canvas.Scale(scale);
                canvas.Translate(-bounds.Left, -bounds.Top);
                paint.Color = stroke;
                paint.IsAntialias = true;
                paint.StrokeWidth = StrokeWidth;
                paint.StrokeCap = SKStrokeCap.Round;
                paint.StrokeJoin = SKStrokeJoin.Round;
                foreach (var s in strokes)
                {
                    if (s.Count == 1)
                    {
                        paint.Style = SKPaintStyle.Fill;
                        canvas.DrawCircle(s[0], StrokeWidth / 2, paint);
                        continue;
                    }
                    paint.Style = SKPaintStyle.Stroke;
                    using (var path = new SKPath())
                    {
                        path.MoveTo(s[0]);
                        for (int i = 1; i < s.Count; i++)
                        {
                            path.LineTo(s[i]);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 90))
                {
                    return new MemoryStream(data.ToArray());
                }
            }
        }
    }
}
