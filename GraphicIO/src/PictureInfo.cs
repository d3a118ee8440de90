/*
 * Describes a picture placed in a `Design`. The abstract base carries a file path and a position.
 * The vector variant adds nothing, and the bitmap variant adds a width and a height. `Design`
 * reads `PicturePosition` when it computes its smallest left and top coordinates. The
 * parameterless constructors leave the path null and the position at (0,0).
 */
using System;
using System.Windows;

namespace GraphicIO
{
    [Serializable()]
    public abstract class PictureInfo
    {
        protected string picturePath;
        public string PicturePath
        {
            get { return picturePath; }
            set { picturePath = value; }
        }
        /// <summary>
        /// Its X and Y feed the minimum-left and minimum-top scans in `Design`.
        /// </summary>
        protected Point picturePosition;
        public Point PicturePosition
        {
            get { return picturePosition; }
            set { picturePosition = value; }
        }
    }

    [Serializable()]
    public class VectorPictureInfo : PictureInfo
    {
        public VectorPictureInfo()
        {
        }

        public VectorPictureInfo(string picturePath, Point picturePosition)
        {
            this.picturePath = picturePath;
            this.picturePosition = picturePosition;
        }
    }

    [Serializable()]
    public class BitmapPictureInfo : PictureInfo
    {
        /// <summary>
        /// Only bitmap pictures carry a size here; vector pictures hold just a path and a position.
        /// </summary>
        protected double pictureWidth;
        public double PictureWidth
        {
            get { return pictureWidth; }
            set { pictureWidth = value; }
        }
        protected double pictureHeight;
        public double PictureHeight
        {
            get { return pictureHeight; }
            set { pictureHeight = value; }
        }

        public BitmapPictureInfo()
        {
        }

        /// <summary>
        /// Stores all four values as given, without checking the size for sign or zero.
        /// </summary>
        public BitmapPictureInfo(string picturePath, Point picturePosition, double pictureWidth, double pictureHeight)
        {
            this.picturePath = picturePath;
            this.picturePosition = picturePosition;
            this.pictureWidth = pictureWidth;
            this.pictureHeight = pictureHeight;
        }
    }
}
