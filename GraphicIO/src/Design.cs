/*
 * Holds one visual layer set for an object: up to three pictures (bottom, main, top), a shape
 * position and a layer number, all serializable. `getMinLeftPosition` and `getMinTopPosition` give
 * the smallest X and Y over the pictures that are set. `isReallyVisible` reports whether any
 * picture is set at all. These three methods treat a null picture as absent. An instance built
 * with the parameterless constructor therefore reports bounds of 0 and is not visible until
 * pictures are assigned.
 */
using System;
using System.Windows;

namespace GraphicIO
{
    [Serializable()]
    public class Design
    {
        protected PictureInfo bottomPicture;
        public PictureInfo BottomPicture
        {
            get { return bottomPicture; }
            set { bottomPicture = value; }
        }

        protected PictureInfo mainPicture;
        public PictureInfo MainPicture
        {
            get { return mainPicture; }
            set { mainPicture = value; }
        }

        protected PictureInfo topPicture;
        public PictureInfo TopPicture
        {
            get { return topPicture; }
            set { topPicture = value; }
        }

        protected Point shapePosition;
        public Point ShapePosition
        {
            get { return shapePosition; }
            set { shapePosition = value; }
        }

        /// <summary>
        /// Neither constructor touches this field, so every new Design starts on layer 3 until the
        /// setter changes it.
        /// </summary>
        protected int shapeLayer = 3;
        public int ShapeLayer
        {
            get { return shapeLayer; }
            set { shapeLayer = value; }
        }

        /// <summary>
        /// Pictures are taken in bottom, main, top order, and any of them may be null; the layer
        /// stays at its default.
        /// </summary>
        public Design(PictureInfo bottomPicture, PictureInfo mainPicture, PictureInfo topPicture, Point shapePosition)
        {
            this.shapePosition = shapePosition;
            this.bottomPicture = bottomPicture;
            this.mainPicture = mainPicture;
            this.topPicture = topPicture;
        }

        public Design()
        {
        }

        public double getMinLeftPosition()
        {
            // Starting at positive infinity lets the first non-null picture win; e.g. bottom X 40,
            // main null, top X 15 gives 15.
            double minLeftPos = double.PositiveInfinity;
            if (null != bottomPicture)
            {
                if (bottomPicture.PicturePosition.X < minLeftPos)
                    minLeftPos = bottomPicture.PicturePosition.X;
            }

            if (null != mainPicture)
            {
                if (mainPicture.PicturePosition.X < minLeftPos)
                    minLeftPos = mainPicture.PicturePosition.X;
            }

            if (null != topPicture)
            {
                if (topPicture.PicturePosition.X < minLeftPos)
                    minLeftPos = topPicture.PicturePosition.X;
            }

            // The sentinel survives only when all three pictures are null, so an empty design
            // reports a left edge of 0.
            if (minLeftPos == double.PositiveInfinity)
                minLeftPos = 0;

            return minLeftPos;
        }

        public double getMinTopPosition()
        {
            // Same scan as the left edge but on Y; e.g. main Y 12 and top Y 30 give 12, and no
            // pictures give 0.
            double minTopPos = double.PositiveInfinity;
            if (null != bottomPicture)
            {
                if (bottomPicture.PicturePosition.Y < minTopPos)
                    minTopPos = bottomPicture.PicturePosition.Y;
            }

            if (null != mainPicture)
            {
                if (mainPicture.PicturePosition.Y < minTopPos)
                    minTopPos = mainPicture.PicturePosition.Y;
            }

            if (null != topPicture)
            {
                if (topPicture.PicturePosition.Y < minTopPos)
                    minTopPos = topPicture.PicturePosition.Y;
            }

            if (minTopPos == double.PositiveInfinity)
                minTopPos = 0;

            return minTopPos;
        }

        public bool isReallyVisible()
        {
            // True as soon as one picture slot is filled, whatever its path or position.
            return bottomPicture != null || mainPicture != null || topPicture != null;
        }

    }
}
