// Stand-in for Paint.NET's GPU device context: it draws into a bitmap that the host keeps. An
// image goes through System.Drawing; an image brush, which System.Drawing's TextureBrush can
// neither mirror nor sample nearest under Mono, is worked out here pixel by pixel.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PaintDotNet.Imaging;

namespace PaintDotNet.Effects.Gpu
{
    public enum ExtendMode { Wrap, Mirror }

    public enum BitmapInterpolationMode { NearestNeighbor, Linear }

    /// <summary>The image drawn into destination and repeated from there, wrapped or mirrored per axis.</summary>
    public sealed class ImageBrush(IBitmapSource image, RectangleF destination, ExtendMode extendModeX, ExtendMode extendModeY,
        BitmapInterpolationMode interpolationMode)
    {
        public IBitmapSource Image { get; } = image;
        public RectangleF Destination { get; } = destination;
        public ExtendMode ExtendModeX { get; } = extendModeX;
        public ExtendMode ExtendModeY { get; } = extendModeY;
        public BitmapInterpolationMode InterpolationMode { get; } = interpolationMode;
    }

    public sealed class DeviceContext(Bitmap target)
    {
        public Size Size => target.Size;

        public void DrawImage(IBitmapSource image, RectangleF destination, BitmapInterpolationMode interpolationMode)
        {
            using var graphics = Graphics.FromImage(target);
            graphics.InterpolationMode = interpolationMode == BitmapInterpolationMode.Linear
                ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage(image.Bitmap, destination);
        }

        public void FillRectangle(Rectangle rectangle, ImageBrush brush)
        {
            Size size = brush.Image.Size;
            int[] source = new int[size.Width * size.Height], canvas = new int[target.Width * target.Height];
            Copy(brush.Image.Bitmap, source, ImageLockMode.ReadOnly);
            Copy(target, canvas, ImageLockMode.ReadOnly);
            bool linear = brush.InterpolationMode == BitmapInterpolationMode.Linear;
            for (int y = rectangle.Top; y < rectangle.Bottom; y++)
            {
                for (int x = rectangle.Left; x < rectangle.Right; x++)
                {
                    // The canvas pixel's centre in the image's pixels; linear sampling weighs the four
                    // nearest pixel centres, nearest takes the pixel that holds it.
                    double u = (x + 0.5 - brush.Destination.X) * size.Width / brush.Destination.Width - (linear ? 0.5 : 0);
                    double v = (y + 0.5 - brush.Destination.Y) * size.Height / brush.Destination.Height - (linear ? 0.5 : 0);
                    int left = (int)Math.Floor(u), top = (int)Math.Floor(v);
                    double fx = linear ? u - left : 0, fy = linear ? v - top : 0;
                    int x0 = Index(left, size.Width, brush.ExtendModeX), x1 = Index(left + 1, size.Width, brush.ExtendModeX);
                    int y0 = Index(top, size.Height, brush.ExtendModeY) * size.Width, y1 = Index(top + 1, size.Height, brush.ExtendModeY) * size.Width;
                    int pixel = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double Channel(int index) => (source[index] >> shift) & 255;
                        double value = (Channel(y0 + x0) * (1 - fx) + Channel(y0 + x1) * fx) * (1 - fy)
                            + (Channel(y1 + x0) * (1 - fx) + Channel(y1 + x1) * fx) * fy;
                        pixel |= (int)Math.Round(value) << shift;
                    }
                    canvas[y * target.Width + x] = pixel;
                }
            }
            Copy(target, canvas, ImageLockMode.WriteOnly);
        }

        /// <summary>The image pixel that stands at index in the endless row of copies.</summary>
        private static int Index(int index, int length, ExtendMode extendMode)
        {
            int copy = (int)Math.Floor((double)index / length), offset = index - copy * length;
            return extendMode == ExtendMode.Mirror && (copy & 1) != 0 ? length - 1 - offset : offset;
        }

        private static void Copy(Bitmap bitmap, int[] pixels, ImageLockMode mode)
        {
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), mode, PixelFormat.Format32bppArgb);
            if (mode == ImageLockMode.ReadOnly)
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            else
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
        }
    }
}
