/*
 * Turns an image into convex physics polygons. Each constructor loads a XAML or bitmap image,
 * packs its pixels into 32-bit values and traces an outline with PolygonTools. It then rescales
 * the outline from pixels to the pattern's declared size, measures where the opaque content sits,
 * scales by 0.1 into world units, moves the image center to the origin and splits the outline into
 * convex parts. attachFixtureToBody later scales those parts in place and attaches them as a
 * compound polygon, storing realShapeCenter on the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using GraphicIO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Xaml;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace GraphicalMachine
{
    public class PictureShapePattern : ShapePattern
    {
        /// <summary>
        /// Convex pieces in world units, centered on the image center. attachFixtureToBody rescales
        /// these same objects on each call.
        /// </summary>
        private List<Vertices> vertices;
        /// <summary>
        /// Declared size in pattern units: the XAML image's Width and Height, or the bitmap shape's
        /// Width and Height.
        /// </summary>
        private Point originalSize;
        /// <summary>
        /// Offset from the image center to the center of the traced outline's bounding box, in
        /// pattern units, set by computePatternCenter.
        /// </summary>
        private Point realShapeCenter;
        /// <summary>
        /// Bounding-box size of the traced outline in pattern units.
        /// </summary>
        private Point finalSize;

        public PictureShapePattern(VectorImageShape newPatter)
        {
            lastScale = new Microsoft.Xna.Framework.Vector2(1, 1);

            // The shape's Path is relative to the machines directory.
            String path = MachineBuilder.MainWindow.machinesDirectory + newPatter.Path;

            // The loaded XAML must have an Image as its root element, or this cast throws.
            System.Windows.Controls.Image image = (System.Windows.Controls.Image)System.Xaml.XamlServices.Load(path);

            // Layout has to run before rendering. ActualWidth and ActualHeight stay zero for an
            // element that was never measured and arranged, and the render target is sized from
            // them.
            image.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            image.Arrange(new Rect(new Point(0, 0), new Point(image.Width, image.Height)));

            int renderWidth = (int)Math.Ceiling(image.ActualWidth);
            int renderHeight = (int)Math.Ceiling(image.ActualHeight);

            // At 96 DPI one pixel equals one device-independent unit, so the bitmap's pixel size
            // matches the arranged size rounded up.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(renderWidth, renderHeight, 96, 96, PixelFormats.Default);

            renderTarget.Render(image);

            WriteableBitmap work = new WriteableBitmap(renderTarget);

            uint[] arrayOfPixels = new uint[work.PixelWidth * work.PixelHeight];
            byte[] arrayOfBytes = new byte[work.PixelWidth * work.PixelHeight * 4];

            work.CopyPixels(arrayOfBytes, work.PixelWidth * 4, 0);

            for (int i = 0; i < work.PixelWidth * work.PixelHeight; i++)
            {
                // Same packing as in the bitmap constructor: byte 3 of each pixel goes to the top
                // eight bits, followed by bytes 2, 1 and 0.
                arrayOfPixels[i] = (uint)arrayOfBytes[i * 4 + 3] << 24 |
                                    (uint)arrayOfBytes[i * 4 + 2] << 16 |
                                    (uint)arrayOfBytes[i * 4 + 1] << 8 |
                                    (uint)arrayOfBytes[i * 4];
            }

            // Traced outline in the pixel coordinates of the rendered bitmap.
            Vertices createdPolygon = PolygonTools.CreatePolygon(arrayOfPixels, work.PixelWidth, false);

            originalSize = new Point(image.Width, image.Height);
            // Pixel-to-unit factor for each axis. For example, a 200 px wide render of a
            // 100-unit-wide image gives 0.5.
            Microsoft.Xna.Framework.Vector2 scale = new Microsoft.Xna.Framework.Vector2((float)(originalSize.X / work.PixelWidth), (float)(originalSize.Y / work.PixelHeight));

            createdPolygon.Scale(ref scale);

            // Must run after originalSize is set and after the pixel-to-unit scale, but before the
            // world scale, because it measures finalSize from these vertices in pattern units.
            computePatternCenter(work, createdPolygon);

            // World units are a tenth of pattern units, matching the division by 10 in
            // ArcShapePattern.
            Microsoft.Xna.Framework.Vector2 worldScale = new Microsoft.Xna.Framework.Vector2(0.1f, 0.1f);

            createdPolygon.Scale(ref worldScale);

            createdPolygon = alignRelativeToTheCenter(createdPolygon);

            // Farseer polygon fixtures must be convex, so the outline is split into convex pieces.
            vertices = FlipcodeDecomposer.ConvexPartition(createdPolygon);
        }

        /// <summary>
        /// Scale factors applied by the previous attachFixtureToBody call, starting at (1, 1).
        /// </summary>
        protected Microsoft.Xna.Framework.Vector2 lastScale;

        public PictureShapePattern(BitmapImageShape newPattern)
        {
            lastScale = new Microsoft.Xna.Framework.Vector2(1, 1);

            String path = newPattern.Path;

            BitmapImage tempImage = new BitmapImage();

            FileStream picture = File.OpenRead(MachineBuilder.MainWindow.machinesDirectory + path);

            try
            {
                tempImage.BeginInit();
                // OnLoad makes EndInit read the whole stream, which is why the file can be closed
                // in the finally block right afterwards.
                tempImage.CacheOption = BitmapCacheOption.OnLoad;
                tempImage.StreamSource = picture;
                tempImage.EndInit();
            }
            finally
            {
                picture.Close();
            }

            // Converting to Bgra32 guarantees four bytes per pixel, in blue, green, red, alpha
            // order, for the copy below.
            WriteableBitmap work = new WriteableBitmap(new FormatConvertedBitmap(tempImage, PixelFormats.Bgra32, null, 0));

            // Here the declared size comes from the shape data rather than from the image, so the
            // outline is stretched to it by the scale below.
            originalSize = new Point(newPattern.Width, newPattern.Height);

            uint[] arrayOfPixels = new uint[work.PixelWidth * work.PixelHeight];
            byte[] arrayOfBytes = new byte[work.PixelWidth * work.PixelHeight * 4];

            work.CopyPixels(arrayOfBytes, work.PixelWidth * 4, 0);

            for (int i = 0; i < work.PixelWidth * work.PixelHeight; i++)
            {
                // Packs the B, G, R and A bytes into one 0xAARRGGBB value per pixel, the form
                // passed to the outline tracer.
                arrayOfPixels[i] = (uint)arrayOfBytes[i * 4 + 3] << 24 |
                                    (uint)arrayOfBytes[i * 4 + 2] << 16 |
                                    (uint)arrayOfBytes[i * 4 + 1] << 8 |
                                    (uint)arrayOfBytes[i * 4];
            }

            Vertices createdPolygon = PolygonTools.CreatePolygon(arrayOfPixels, work.PixelWidth, false);

            Microsoft.Xna.Framework.Vector2 scale = new Microsoft.Xna.Framework.Vector2((float)(originalSize.X / work.PixelWidth), (float)(originalSize.Y / work.PixelHeight)); 

            createdPolygon.Scale(ref scale);

            computePatternCenter(work, createdPolygon);

            Microsoft.Xna.Framework.Vector2 worldScale = new Microsoft.Xna.Framework.Vector2(0.1f, 0.1f);

            createdPolygon.Scale(ref worldScale);

            createdPolygon = alignRelativeToTheCenter(createdPolygon);

            vertices = FlipcodeDecomposer.ConvexPartition(createdPolygon);
        }

        /// <summary>
        /// Scales the stored polygons in place by the new factors times the previous ones, then
        /// remembers the new factors. For mirroring factors of ±1, this leaves the net scale equal
        /// to the current call's. For example, after a call with -1, a call with 1 multiplies by 1
        /// × -1, which returns the polygons to their unmirrored form. A negative factor reverses
        /// winding, hence ForceCounterClockWise.
        /// </summary>
        public override Fixture[] attachFixtureToBody(Body body, Point shift, int scaleTransformX, int scaleTransformY)
        {
            Microsoft.Xna.Framework.Vector2 scale = new Microsoft.Xna.Framework.Vector2(scaleTransformX * lastScale.X, scaleTransformY * lastScale.Y);
            foreach (var polygon in vertices)
            {
                polygon.Scale(ref scale);
                polygon.ForceCounterClockWise();
            }
            lastScale.X = scaleTransformX;
            lastScale.Y = scaleTransformY;

            // realShapeCenter is stored on the body and is also passed to the compound-polygon
            // factory.
            body.UserData = realShapeCenter;
            List<Fixture> fixtures = FixtureFactory.AttachCompoundPolygon(vertices, (float)startDensity, body, realShapeCenter);

            return fixtures.ToArray();
        }

        public override Point getOriginalSize()
        {
            return originalSize;
        }

        public override Point getFinalSize()
        {
            return finalSize;
        }

        public override Point getShapeCenter()
        {
            return realShapeCenter;
        }

        /// <summary>
        /// Shifts every point by half the original size in world units (size / 2 × 0.1 = size /
        /// 20), which moves the image center to the origin. For example, a size of 100 × 60 gives a
        /// shift of (-5, -3). Returns a new list, or the input itself when it is empty.
        /// </summary>
        private Vertices alignRelativeToTheCenter(Vertices polygonPoints)
        {
            if (polygonPoints.Count == 0) return polygonPoints;

            Microsoft.Xna.Framework.Vector2 shift = new Microsoft.Xna.Framework.Vector2((float)(-originalSize.X / 20), (float)(-originalSize.Y / 20));
            Vertices newPolygonPoints = new Vertices();
            foreach (var point in polygonPoints)
            {
                newPolygonPoints.Add(new Microsoft.Xna.Framework.Vector2(point.X + shift.X, point.Y + shift.Y));
            }
            return newPolygonPoints;
        }

        /// <summary>
        /// Measures how the opaque content sits inside the image. finalSize is the traced outline's
        /// bounding size. top and left are the first row and first column that contain a pixel with
        /// alpha above 10, and they are converted to pattern units to place the content's corner. A
        /// null bitmap yields zero for both results.
        /// </summary>
        private void computePatternCenter(WriteableBitmap pattern, Vertices verts)
        {
            if (pattern == null)
            {
                realShapeCenter = new Point();
                finalSize = new Point();
                return;
            }

            finalSize = getSize(verts);

            Point patternShifting;
            if (pattern != null)
            {
                int xResolution = pattern.PixelWidth;
                int yResolution = pattern.PixelHeight;

                int widthOfBitmapInBytes = xResolution * 4;
                int heightOfBitmapInBytes = yResolution * widthOfBitmapInBytes;

                byte[] pixels = new byte[heightOfBitmapInBytes];

                pattern.CopyPixels(pixels, widthOfBitmapInBytes, 0);

                bool notFound = true;
                int x = 0;
                int y = 0;
                // Row-major scan from the top-left corner. It stops at the first pixel with alpha
                // above 10, so y then holds that pixel's row.
                while (notFound && y * widthOfBitmapInBytes + 4 * x < heightOfBitmapInBytes)
                {
                    int location = y * widthOfBitmapInBytes + 4 * x;
                    byte alpha = pixels[location + 3];
                    if (alpha > 10)
                    {
                        notFound = false;
                    }
                    else
                    {
                        x++;
                    }
                    if (x >= xResolution)
                    {
                        x = 0;
                        y++;
                    }
                }
                int top = y;

                notFound = true;
                x = xResolution - 1;
                y = yResolution - 1;
                while (notFound && y * widthOfBitmapInBytes + 4 * x > 0)
                {
                    int location = y * widthOfBitmapInBytes + 4 * x;
                    byte alpha = pixels[location + 3];
                    if (alpha > 10)
                    {
                        notFound = false;
                    }
                    else
                    {
                        x--;
                    }
                    if (x < 0)
                    {
                        x = xResolution - 1;
                        y--;
                    }
                }

                notFound = true;
                x = 0;
                y = 0;
                // Column-major scan from the top-left corner, so x ends at the first column that
                // holds a pixel with alpha above 10.
                while (notFound && y * widthOfBitmapInBytes + 4 * x < heightOfBitmapInBytes)
                {
                    int location = y * widthOfBitmapInBytes + 4 * x;
                    byte alpha = pixels[location + 3];
                    if (alpha > 10)
                    {
                        notFound = false;
                    }
                    else
                    {
                        y++;
                    }
                    if (y >= yResolution)
                    {
                        y = 0;
                        x++;
                    }
                }
                int left = x;

                notFound = true;
                x = xResolution - 1;
                y = yResolution - 1;
                while (notFound && y * widthOfBitmapInBytes + 4 * x > 0)
                {
                    int location = y * widthOfBitmapInBytes + 4 * x;
                    byte alpha = pixels[location + 3];
                    if (alpha > 10)
                    {
                        notFound = false;
                    }
                    else
                    {
                        y--;
                    }
                    if (y < 0)
                    {
                        y = yResolution - 1;
                        x--;
                    }
                }

                double horRatioBetweenPixelAndSize = originalSize.X / pattern.PixelWidth;
                double vertRatioBetweenPixelAndSize = originalSize.Y / pattern.PixelHeight;

                patternShifting = new Point(horRatioBetweenPixelAndSize * left, vertRatioBetweenPixelAndSize * top);
            }
            else
            {
                patternShifting = new Point();
            }

            // Offset from the image center to the center of the content box. Example: in a 100 ×
            // 100 image whose content spans 40 units starting 20 units from the left edge, this
            // gives 40/2 - 50 + 20 = -10.
            realShapeCenter.X = (finalSize.X / 2) - (originalSize.X / 2) + (patternShifting.X);
            realShapeCenter.Y = (finalSize.Y / 2) - (originalSize.Y / 2) + (patternShifting.Y);

        }

        /// <summary>
        /// Bounding-box width and height of the points, or (0, 0) for an empty list.
        /// </summary>
        private  Point getSize(Vertices polygonPoints)
        {
            if (polygonPoints.Count == 0) return new Point();

            Microsoft.Xna.Framework.Vector2 min = polygonPoints[0];
            Microsoft.Xna.Framework.Vector2 max = polygonPoints[0];
            foreach (var point in polygonPoints)
            {
                if (point.X < min.X) min.X = point.X;
                if (point.X > max.X) max.X = point.X;
                if (point.Y < min.Y) min.Y = point.Y;
                if (point.Y > max.Y) max.Y = point.Y;
            }

            return new Point(max.X - min.X, max.Y - min.Y);
        }
    }
}
