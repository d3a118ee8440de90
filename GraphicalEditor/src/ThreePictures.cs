/*
 * AligningInfo carries up to three images (bottom, main, top) and two shift and z-index pairs that
 * reverse() swaps. ThreePictures is a Canvas built from an AligningInfo. For each image that is
 * present, it adds a new Image with the same source and size, keeping the images' relative canvas
 * positions. It moves the group so its smallest left and top become zero, stacks the images bottom
 * to top and sizes itself to their bounding box. ThreePictures reads only the three images, not
 * the shifts or z-indices.
 */
using System;
using System.Linq;
using GeneralTools;
using System.Windows.Controls;
using System.Windows;

namespace GraphicalEditor
{
    class AligningInfo
    {
        /// <summary>
        /// The current shift and z-index; reverse() exchanges them with the reverse pair below.
        /// </summary>
        private Point actualShift;
        private Point reverseShift;
        private int actualZindex;
        private int reverseZindex;


        /// <summary>
        /// Any of the three may stay null, and ThreePictures then leaves that layer out.
        /// </summary>
        private Image bottomImage;
        private Image mainImage;
        private Image topImage;


        public Point ActualShift
        {
            get { return actualShift; }
            set { actualShift = value; }
        }
        public Point ReverseShift
        {
            get { return reverseShift; }
            set { reverseShift = value; }
        }
        public int ActualZindex
        {
            get { return actualZindex; }
            set { actualZindex = value; }
        }
        public int ReverseZindex
        {
            get { return reverseZindex; }
            set { reverseZindex = value; }
        }
        public Image BottomImage
        {
            get { return bottomImage; }
            set { bottomImage = value; }
        }
        public Image MainImage
        {
            get { return mainImage; }
            set { mainImage = value; }
        }
        public Image TopImage
        {
            get { return topImage; }
            set { topImage = value; }
        }


        /// <summary>
        /// Both shifts start at (0,0) and both z-indices at 3, so reverse() changes nothing until a
        /// setter gives the pairs different values.
        /// </summary>
        public AligningInfo()
        {
            this.actualShift = new Point();
            this.reverseShift = new Point();
            this.actualZindex = 3;
            this.reverseZindex = 3;

            this.bottomImage = null;
            this.mainImage = null;
            this.topImage = null;
        }
        /// <summary>
        /// Swaps the current and reverse values, so two calls in a row restore the first state.
        /// </summary>
        public void reverse()
        {
            Point point = actualShift;
            actualShift = reverseShift;
            reverseShift = point;

            int zindex = actualZindex;
            actualZindex = reverseZindex;
            reverseZindex = zindex;
        }

    }
public class ThreePictures
        : Canvas
    {
        /// <summary>
        /// Each present image is expected to have Canvas left and top set, because its position is
        /// read from there; in WPF an unset left or top reads as NaN.
        /// </summary>
        internal ThreePictures(AligningInfo informations)
        {
            Point shiftBottom = new Point();
            if (informations.BottomImage != null)
            {

                shiftBottom.X = Canvas.GetLeft(informations.BottomImage);
                shiftBottom.Y = Canvas.GetTop(informations.BottomImage);
            }
            else shiftBottom = new Point();
            Point shiftMain = new Point();
            if (informations.MainImage != null)
            {
                shiftMain.X = Canvas.GetLeft(informations.MainImage);
                shiftMain.Y = Canvas.GetTop(informations.MainImage);
            }
            else shiftMain = new Point();

            Point shiftTop = new Point();
            if (informations.TopImage != null)
            {
                shiftTop.X = Canvas.GetLeft(informations.TopImage);
                shiftTop.Y = Canvas.GetTop(informations.TopImage);
            }
            else shiftTop = new Point();
                   

            // minX and minY are subtracted from every left and top below. For example, bottom at
            // (10,20) sized 50x40 and main at (30,5) sized 100x30, with minX 10 and minY 5, land
            // at (0,15) and (20,0).
            double minX = MinMax.min(shiftBottom.X, shiftMain.X, shiftTop.X, informations.BottomImage == null, informations.MainImage == null, informations.TopImage == null);
            double minY = MinMax.min(shiftBottom.Y, shiftMain.Y, shiftTop.Y, informations.BottomImage == null, informations.MainImage == null, informations.TopImage == null);


            // Starts at (0,0), so with no images the canvas ends up 0 by 0.
            Point coordinatesOfRightBottomPoint = new Point();

            if (informations.BottomImage != null)
            {
                Image image = new Image();
                image.Source = informations.BottomImage.Source;
                image.Width = informations.BottomImage.Width;
                image.Height = informations.BottomImage.Height;
                Children.Add(image);
                Canvas.SetLeft(image, shiftBottom.X - minX);
                Canvas.SetTop(image, shiftBottom.Y - minY);
                // Z-indices -3, -1 and 1 keep the bottom copy under the main copy and the main
                // copy under the top copy.
                Canvas.SetZIndex(image, -3);
                // Keeps the largest right and bottom edges; in the example, bottom reaches (50,55)
                // and main reaches (120,30).
                coordinatesOfRightBottomPoint.X = Math.Max(coordinatesOfRightBottomPoint.X, shiftBottom.X - minX + image.Width);
                coordinatesOfRightBottomPoint.Y = Math.Max(coordinatesOfRightBottomPoint.Y, shiftBottom.Y - minY + image.Height);
            }
            if (informations.MainImage != null)
            {
                Image image = new Image();
                image.Source = informations.MainImage.Source;
                image.Width = informations.MainImage.Width;
                image.Height = informations.MainImage.Height;
                Children.Add(image);
                Canvas.SetLeft(image, shiftMain.X - minX);
                Canvas.SetTop(image, shiftMain.Y - minY);
                Canvas.SetZIndex(image, -1);
                coordinatesOfRightBottomPoint.X = Math.Max(coordinatesOfRightBottomPoint.X, shiftMain.X - minX + image.Width);
                coordinatesOfRightBottomPoint.Y = Math.Max(coordinatesOfRightBottomPoint.Y, shiftMain.Y - minY + image.Height);
            }
            if (informations.TopImage != null)
            {
                Image image = new Image();
                image.Source = informations.TopImage.Source;
                image.Width = informations.TopImage.Width;
                image.Height = informations.TopImage.Height;
                Children.Add(image);
                Canvas.SetLeft(image, shiftTop.X - minX);
                Canvas.SetTop(image, shiftTop.Y - minY);
                Canvas.SetZIndex(image, 1);
                coordinatesOfRightBottomPoint.X = Math.Max(coordinatesOfRightBottomPoint.X, shiftTop.X - minX + image.Width);
                coordinatesOfRightBottomPoint.Y = Math.Max(coordinatesOfRightBottomPoint.Y, shiftTop.Y - minY + image.Height);
            }
            
            // The size is the bounding box of all copies, 120 by 55 in the example.
            Width = coordinatesOfRightBottomPoint.X;
            Height = coordinatesOfRightBottomPoint.Y;
        }
    }
}
