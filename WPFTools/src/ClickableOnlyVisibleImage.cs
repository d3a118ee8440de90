using GraphicIO;
using MachineDefinition;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFTools
{
    /// <summary>
    /// Image what is clickable only where it is visible.
    /// </summary>
    public class ClickableOnlyVisibleImage : Image
    {
        /// <summary>
        /// Creates instance of its own.
        /// All atributes are set by source photo.
        /// </summary>
        /// <param name="pattern">pattern containing all atributes</param>
        public ClickableOnlyVisibleImage(Image pattern)
        {
            this.Source = pattern.Source;
        }

        /// <summary>
        /// Performs hit testing.
        /// Returns null if iamge is transparent at given point.
        /// </summary>
        /// <param name="hitTestParameters">test data</param>
        /// <returns>results</returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            try
            {
                if (Source is BitmapSource)
                {
                    // Converted, so the fourth byte read below is alpha whatever the bitmap's format.
                    BitmapSource image = new FormatConvertedBitmap((BitmapSource)Source, PixelFormats.Bgra32, null, 0);
                    int pixelX = (int)(hitTestParameters.HitPoint.X / ActualWidth * image.PixelWidth);
                    int pixelY = (int)(hitTestParameters.HitPoint.Y / ActualHeight * image.PixelHeight);
                    byte[] pixels = new byte[4];
                    image.CopyPixels(new Int32Rect(pixelX, pixelY, 1, 1), pixels, 4, 0);
                    byte alpha = pixels[3];
                    if (alpha < 10)
                    {
                        return null;
                    }
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
                else
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
            }
            catch (Exception)
            {
                //Format is not suported
                return null;
            }
        }
    }
}
