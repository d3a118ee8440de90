/*
 * A ContentControl that shows up to three elements on an inner Canvas inside a uniform Viewbox,
 * sized to the area where they are actually drawn. Each element setter swaps the element on the
 * canvas and moves it by the accumulated inner shift so it lines up with elements placed earlier.
 * It then measures the element, scanning the pixels for the opaque area when the element is a
 * bitmap image. elementChanged sets the control and canvas size to the union of those areas and
 * shifts all elements so the union starts at canvas (0,0), adding that shift to
 * innerShiftOfCanvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GeneralTools;

namespace GraphicalMachine
{
    public class ThreeFrameworkElementsInOne : ContentControl
    {
        private FrameworkElement bottomElement = null;
        private FrameworkElement mainElement   = null;
        private FrameworkElement topElement    = null;        

        public FrameworkElement BottomElement
        {
            get { return bottomElement; }
            set
            {
                // parent here is the private inner Canvas, not the WPF logical parent. The old
                // element leaves it before the new one is added, and a new element that already
                // sits in another panel makes Children.Add throw.
                if (bottomElement != null)
                    parent.Children.Remove(bottomElement);
                bottomElement = value;
                if (bottomElement != null)
                {
                    parent.Children.Add(bottomElement);
                    // Left/Top are given in the caller's frame, and subtracting the shift already
                    // applied to earlier elements puts the new element in the same frame. For
                    // example, an inner shift of (10,5) moves Left 30 to 20. A Left or Top that
                    // was never set is NaN and stays NaN.
                    Canvas.SetLeft(bottomElement, Canvas.GetLeft(bottomElement) - innerShiftOfCanvas.X);
                    Canvas.SetTop(bottomElement, Canvas.GetTop(bottomElement) - innerShiftOfCanvas.Y);
                    computeInformations(bottomElement, ref bottomElementInformation);
                }
                else
                {
                    bottomElementInformation.clear();
                }
                // The size is recomputed on both add and remove, so a removal can also shrink the
                // control and move the remaining elements.
                elementChanged();
            }

        }

        public FrameworkElement MainElement
        {
            get { return mainElement; }
            set
            {
                if (mainElement != null)
                    parent.Children.Remove(mainElement);
                mainElement = value;
                if (mainElement != null)
                {
                    parent.Children.Add(mainElement);
                    Canvas.SetLeft(mainElement, Canvas.GetLeft(mainElement) - innerShiftOfCanvas.X);
                    Canvas.SetTop(mainElement,  Canvas.GetTop(mainElement) - innerShiftOfCanvas.Y);
                    computeInformations(mainElement, ref mainElementInformation);
                }
                else
                {
                    mainElementInformation.clear();
                }
                elementChanged();
            }

        }

        public FrameworkElement TopElement
        {
            get { return topElement; }
            set
            {
                if (topElement != null)
                    parent.Children.Remove(topElement);
                topElement = value;
                if (topElement != null)
                {
                    parent.Children.Add(topElement);
                    Canvas.SetLeft(topElement, Canvas.GetLeft(topElement) - innerShiftOfCanvas.X);
                    Canvas.SetTop(topElement, Canvas.GetTop(topElement) - innerShiftOfCanvas.Y);
                    computeInformations(topElement, ref topElementInformation);
                }
                else
                {
                    topElementInformation.clear();
                }
                elementChanged();
            }

        }

        /// <summary>
        /// Total offset applied to the elements so far; adding it to an element's current Canvas
        /// position gives back the position it was given in.
        /// </summary>
        public Point ElementsShift
        {
            get { return innerShiftOfCanvas; }
        }

        /// <summary>
        /// Inner canvas holding the elements. Its size follows their drawn area, and with
        /// ClipToBounds off, transparent margins can extend outside it.
        /// </summary>
        private Canvas parent = new Canvas();

        /// <summary>
        /// Accumulates every shift that elementChanged applies; it changes nowhere else.
        /// </summary>
        private Point innerShiftOfCanvas = new Point(0, 0);

        /// <summary>
        /// One drawn-area record per element, kept in step with the element's Canvas position by
        /// the shift helpers.
        /// </summary>
        private InformationAboutSpaceNeed bottomElementInformation = new InformationAboutSpaceNeed();
        private InformationAboutSpaceNeed mainElementInformation = new InformationAboutSpaceNeed();
        private InformationAboutSpaceNeed topElementInformation = new InformationAboutSpaceNeed();

        public ThreeFrameworkElementsInOne()
        {
            parent.ClipToBounds = false;
            parent.Width = 0;
            parent.Height = 0;

            // The Viewbox scales the canvas uniformly into the control. ClipToBounds on the
            // control crops anything drawn outside the measured area.
            Viewbox viewbox = new Viewbox();
            Content = viewbox;
            Width = 0; // size is determined by the elements
            Height = 0; // size is determined by the elements
            ClipToBounds = true;
            viewbox.Margin = new Thickness(0);
            viewbox.VerticalAlignment = VerticalAlignment.Center;
            viewbox.HorizontalAlignment = HorizontalAlignment.Center;


            viewbox.Child = parent;
            viewbox.Stretch = System.Windows.Media.Stretch.Uniform;
            parent.Width = 0;
            parent.Height = 0;
        }

        private void computeInformations(FrameworkElement element, ref InformationAboutSpaceNeed informations)
        {
            informations.clear();
            if (element == null)
                return;

            // Only bitmap-backed images are scanned. Any other element counts as drawn over its
            // whole Width and Height, with no inner offset.
            if (element is Image && (element as Image).Source is System.Windows.Media.Imaging.BitmapSource)
            {
                System.Windows.Media.Imaging.BitmapSource bitmap = (element as Image).Source as System.Windows.Media.Imaging.BitmapSource;

                // The pixels are read as BGRA32, 4 bytes per pixel with alpha in the fourth byte,
                // whatever the bitmap's own format.
                int stride = bitmap.PixelWidth * 4;
                // Each row is PixelWidth*4 bytes, matching the copy's stride, so pixel (x,y)
                // starts at y*stride+4x and its alpha sits at +3.
                int length = bitmap.PixelHeight * stride;
                byte[] pixels = new byte[length];
                new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmap, System.Windows.Media.PixelFormats.Bgra32, null, 0).CopyPixels(pixels, stride, 0);
                
                bool running = true;
                int xIndex = 0;
                int yIndex = 0;
                int pixelIndex;
                byte aValue;
                // A pixel counts as drawn when its alpha exceeds 10. This first scan walks rows
                // from the top-left and stops at the first drawn pixel, whose row becomes yMin.
                while (running && yIndex * stride + 4 * xIndex < length) // top left, by rows
                {
                    pixelIndex = yIndex * stride + 4 * xIndex;
                    aValue = pixels[pixelIndex + 3];
                    if (aValue > 10) { running = false; } else { xIndex++; }
                    if (xIndex >= bitmap.PixelWidth) { xIndex = 0; yIndex++; }
                }
                // The indices advance only past transparent pixels, so yIndex holds the hit row.
                int yMin = yIndex;

                running = true;
                xIndex = bitmap.PixelWidth - 1;
                yIndex = bitmap.PixelHeight - 1;
                int pixelDelta;
                byte aDelta;
                // Walks backward by rows from the bottom-right pixel. The row where it stops gives
                // yDelta, the number of rows below the last drawn one.
                while (running && yIndex * stride + 4 * xIndex > 0) // bottom right, by rows
                {
                    pixelDelta = yIndex * stride + 4 * xIndex;
                    aDelta = pixels[pixelDelta + 3];
                    if (aDelta > 10) { running = false; } else { xIndex--; }
                    if (xIndex < 0) { xIndex = bitmap.PixelWidth - 1; yIndex--; }
                }
                int yDelta = bitmap.PixelHeight - yIndex - 1;

                running = true;
                xIndex = 0;
                yIndex = 0;
                int pixelX;
                byte aX;
                // The same search by columns from the left gives xMin. The reverse column walk
                // below gives xDelta, the number of columns right of the last drawn one.
                while (running && yIndex * stride + 4 * xIndex < length) // top left, by columns
                {
                    pixelX = yIndex * stride + 4 * xIndex;
                    aX = pixels[pixelX + 3];
                    if (aX > 10) { running = false; } else { yIndex++; }
                    if (yIndex >= bitmap.PixelHeight) { yIndex = 0; xIndex++; }
                }
                int xMin = xIndex;

                running = true;
                xIndex = bitmap.PixelWidth - 1;
                yIndex = bitmap.PixelHeight - 1;
                int pixelXDelta;
                byte aXDelta;
                while (running && yIndex * stride + 4 * xIndex > 0) // bottom right, by columns
                {
                    pixelXDelta = yIndex * stride + 4 * xIndex;
                    aXDelta = pixels[pixelXDelta + 3];
                    if (aXDelta > 10) { running = false; } else { yIndex--; }
                    if (yIndex < 0) { yIndex = bitmap.PixelHeight - 1; xIndex--; }
                }
                int xDelta = bitmap.PixelWidth - 1 - xIndex;

                // These factors convert pixels to device-independent units; a 200 px wide bitmap
                // reporting Width 100 gives scaleX 0.5.
                double scaleX = bitmap.Width / bitmap.PixelWidth;
                double scaleY = bitmap.Height / bitmap.PixelHeight;
                // For example, a 10x10 image drawn only in rows 2-6 and columns 3-7 yields yMin 2,
                // yDelta 3, xMin 3 and xDelta 2. The drawn part is then 5 by 5 pixels with its
                // offset at (3,2).
                informations.setAll((bitmap.PixelWidth - xDelta - xMin) * scaleX, (bitmap.PixelHeight - yDelta - yMin) * scaleY,
                    Canvas.GetLeft(element), Canvas.GetTop(element), xMin * scaleX, yMin * scaleY);

                // This second factor maps the bitmap's own size to the element's set size. An
                // unset Width or Height is NaN and borrows the other axis's factor, and when both
                // are unset no extra scaling happens. For example, Width 50 on a bitmap of Width
                // 100 halves width and minX.
                double scaleXFull = element.Width / bitmap.Width;
                double scaleYFull = element.Height / bitmap.Height;
                if (double.IsNaN(scaleXFull))
                    scaleXFull = scaleYFull;
                if (double.IsNaN(scaleYFull))
                    scaleYFull = scaleXFull;
                // Only the sizes and the min offsets are scaled: the recorded Canvas position is
                // already in the element's outer coordinates.
                if (scaleXFull != 1 && !double.IsNaN(scaleXFull))
                {
                    informations.setAll(informations.width * scaleXFull,    informations.height,
                                        informations.x,                     informations.y,
                                        informations.minX * scaleXFull,     informations.minY);
                }
                if (scaleYFull != 1 && !double.IsNaN(scaleYFull))
                {
                    informations.setAll(informations.width,    informations.height * scaleYFull,
                                        informations.x,        informations.y,
                                        informations.minX,     informations.minY * scaleYFull);
                }
            }
            else
            {
                // Non-image elements use their explicit Width and Height, which are NaN unless
                // set.
                informations.setAll(element.Width, element.Height, Canvas.GetLeft(element), Canvas.GetTop(element), 0, 0);
            }
        }

        /// <summary>
        /// Called if any of three elements is changed. Recomputes the size and shifts the elements so that none lies at negative position.
        /// </summary>
        private void elementChanged()
        {
            // Each element's drawn area runs from x+minX to x+minX+width, and likewise on y; the
            // MinMax results bound the union of the present elements.
            double maxX = MinMax.max(   bottomElementInformation.x + bottomElementInformation.minX + bottomElementInformation.width, 
                                        mainElementInformation.x + mainElementInformation.minX + mainElementInformation.width,
                                        topElementInformation.x + topElementInformation.minX + topElementInformation.width,
                                        bottomElement == null, mainElement == null, topElement == null);
            double minX = MinMax.min(   bottomElementInformation.x + bottomElementInformation.minX,
                                        mainElementInformation.x + mainElementInformation.minX,
                                        topElementInformation.x + topElementInformation.minX,
                                        bottomElement == null, mainElement == null, topElement == null);
            double maxY = MinMax.max(   bottomElementInformation.y + bottomElementInformation.minY + bottomElementInformation.height,
                                        mainElementInformation.y + mainElementInformation.minY + mainElementInformation.height,
                                        topElementInformation.y + topElementInformation.minY + topElementInformation.height,
                                        bottomElement == null, mainElement == null, topElement == null);
            double minY = MinMax.min(   bottomElementInformation.y + bottomElementInformation.minY,
                                        mainElementInformation.y + mainElementInformation.minY,
                                        topElementInformation.y + topElementInformation.minY,
                                        bottomElement == null, mainElement == null, topElement == null);

            // Both the control and the canvas take the union's size; for example, drawn areas
            // spanning x from -20 to 80 give Width 100.
            Width = Math.Abs(maxX - minX);
            Height = Math.Abs(maxY - minY);

            parent.Width = Math.Abs(maxX - minX);
            parent.Height = Math.Abs(maxY - minY);            
            // Moving everything by minX puts the union's left edge at canvas 0. With the -20
            // above, each element moves right by 20 and the inner shift X drops by 20. The records
            // move too, so a later call finds minX 0 and shifts nothing.
            if (minX != 0)
            {
                shiftElementHorizontally(minX, bottomElement, ref bottomElementInformation);
                shiftElementHorizontally(minX, mainElement, ref mainElementInformation);
                shiftElementHorizontally(minX, topElement, ref topElementInformation);
                innerShiftOfCanvas.X += minX;
            }
            if (minY != 0)
            {
                shiftElementVertically(minY, bottomElement, ref bottomElementInformation);
                shiftElementVertically(minY, mainElement, ref mainElementInformation);
                shiftElementVertically(minY, topElement, ref topElementInformation);
                innerShiftOfCanvas.Y += minY;
            }
        }

        /// <summary>
        /// Moves the element and its record by the same amount, keeping x equal to the element's
        /// Canvas.Left; a null element is skipped.
        /// </summary>
        private void shiftElementHorizontally(double value, FrameworkElement element, ref InformationAboutSpaceNeed informations)
        {
            if (element == null)
                return;
            Canvas.SetLeft(element, Canvas.GetLeft(element) - value);
            informations.x = informations.x - value;
        }

        private void shiftElementVertically(double value, FrameworkElement element, ref InformationAboutSpaceNeed informations)
        {
            if (element == null)
                return;
            Canvas.SetTop(element, Canvas.GetTop(element) - value);
            informations.y = informations.y - value;
        }

    }

}
