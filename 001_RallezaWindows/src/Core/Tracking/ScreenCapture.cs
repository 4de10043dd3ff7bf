using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// Screenshots of all screens (GDI), pixelated where the blur settings say, and their resized
    /// copies.
    /// </summary>
    internal static class ScreenCapture
    {
        /// <summary>
        /// Side of the pixelation blocks, in pixels.
        /// </summary>
        private const int BlurBlock = 16;

        /// <summary>
        /// Width of the resized copy uploaded next to the original.
        /// </summary>
        private const int ResizedWidth = 640;

        /// <summary>
        /// All screens in one JPEG laid out as the virtual screen. AutoBlurScreenshots pixelates the
        /// whole image, otherwise the windows the blur rules match are pixelated. Null on failure.
        /// </summary>
        public static byte[] CaptureJpeg(SettingsInfoModel settings, IReadOnlyCollection<ProcessInfoForSmartBlur> windows)
        {
            try
            {
                var screens = Screen.AllScreens.Select(x => x.Bounds).ToList();
                var all = screens.Aggregate(Rectangle.Union);
                var blur = settings.AutoBlurScreenshots ? new List<Rectangle> { all } : BlurRules.GetBlurRectangles(windows, settings);

                using (var image = new Bitmap(all.Width, all.Height, PixelFormat.Format24bppRgb))
                {
                    using (var graphics = Graphics.FromImage(image))
                    {
                        foreach (var bounds in screens)
                        {
                            using (var screen = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format24bppRgb))
                            {
                                using (var screenGraphics = Graphics.FromImage(screen))
                                {
                                    screenGraphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                                }

                                foreach (var rect in BlurRules.ToScreenImage(blur, bounds, (float)screen.Width / bounds.Width, (float)screen.Height / bounds.Height))
                                {
                                    Pixelate(screen, rect);
                                }

                                graphics.DrawImageUnscaled(screen, bounds.X - all.X, bounds.Y - all.Y);
                            }
                        }
                    }

                    return ToJpeg(image);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Screenshot failed");
                return null;
            }
        }

        /// <summary>
        /// A copy ResizedWidth wide (never enlarged); null on failure.
        /// </summary>
        public static byte[] Resize(byte[] jpeg)
        {
            try
            {
                using (var stream = new MemoryStream(jpeg))
                using (var original = Image.FromStream(stream))
                {
                    var width = Math.Min(ResizedWidth, original.Width);
                    var height = Math.Max(1, original.Height * width / original.Width);
                    using (var resized = new Bitmap(original, width, height))
                    {
                        return ToJpeg(resized);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Screenshot resize failed");
                return null;
            }
        }

        private static void Pixelate(Bitmap image, Rectangle rect)
        {
            rect.Intersect(new Rectangle(Point.Empty, image.Size));
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            using (var small = new Bitmap(Math.Max(1, rect.Width / BlurBlock), Math.Max(1, rect.Height / BlurBlock)))
            {
                using (var graphics = Graphics.FromImage(small))
                {
                    graphics.DrawImage(image, new Rectangle(Point.Empty, small.Size), rect, GraphicsUnit.Pixel);
                }

                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.DrawImage(small, rect);
                }
            }
        }

        private static byte[] ToJpeg(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
