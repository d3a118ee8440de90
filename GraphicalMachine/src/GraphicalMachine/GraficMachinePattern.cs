using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xaml;

namespace GraphicalMachine
{
    public class GraficMachinePattern
    {
        /// <summary>
        /// Main part
        /// </summary>
        private ShapePattern shape;

        /// <summary>
        /// Main information about design
        /// </summary>
        private GraphicIO.IOGrafic graficPart;

        /// <summary>
        /// Returns loaded shape
        /// </summary>
        public ShapePattern Shape
        {
            get { return shape; }
        }

        /// <summary>
        /// Returns loaded grafic part
        /// </summary>
        public GraphicIO.IOGrafic GraficPart
        {
            get { return graficPart; }
        }

        /// <summary>
        /// Returns information about, if grafical part has all parts of file
        /// </summary>
        public bool HasAllComponents
        {
            get { return hasAllComponents; }
        }

        /// <summary>
        /// Information, if grafical part has all parts of file
        /// </summary>
        private bool hasAllComponents = true;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="path">Path to file, that is loaded</param>
        public GraficMachinePattern(string path)
        {
            graficPart = MachineDefinition.MachineFileBinder.loadEdit(path);
            shape = ShapePattern.getShape(graficPart.Body);
            if (shape is UnknownShapePattern || shape == null)
            {
                hasAllComponents = false;
            }
        }

        /// <summary>
        /// Creates visual elements of design with given index
        /// </summary>
        /// <param name="index">Index of visual part</param>
        /// <returns>Created visual elements</returns>
        public ThreeFrameworkElementsInOne createVisual(uint index)
        {
            if ((graficPart.Visual == null) || (graficPart.Visual.Length < index + 1) || !graficPart.Visual[index].isReallyVisible())//Check, if designIndex is in array of designs, is visual,  and has some visual picture parts 
            {
                return failLoading();
            }
            GraphicIO.Design visual = graficPart.Visual[index];
            ThreeFrameworkElementsInOne elements = new ThreeFrameworkElementsInOne();
            elements.BottomElement = pictureInfoToImage(visual.BottomPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), true);
            elements.MainElement = pictureInfoToImage(visual.MainPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), true);
            elements.TopElement = pictureInfoToImage(visual.TopPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), true);
            if (elements.BottomElement == null && elements.MainElement == null && elements.TopElement == null)
            {
                return failLoading();
            }
            return elements;
        }

        /// <summary>
        /// Returns created elements as one concrete element
        /// </summary>
        /// <param name="index">Index of visual part</param>
        /// <param name="elementSize">Result size of element</param>
        /// <returns>Result elements as one concrete element</returns>
        public ThreeFrameworkElementsAsOne createVisual(uint index, Point elementSize)
        {
            if ((graficPart.Visual == null) || (graficPart.Visual.Length < index + 1) || !graficPart.Visual[index].isReallyVisible())//Check, if designIndex is in array of designs, is visual,  and has some visual picture parts 
            {
                return new ThreeFrameworkElementsAsOne(new Point(), elementSize, null, null, null);
            }
            GraphicIO.Design visual = graficPart.Visual[index];
            return new ThreeFrameworkElementsAsOne(
                new Point(visual.ShapePosition.X - visual.getMinLeftPosition(), visual.ShapePosition.Y - visual.getMinTopPosition()),
                elementSize,
                pictureInfoToImage(visual.BottomPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), false),
                pictureInfoToImage(visual.MainPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), false),
                pictureInfoToImage(visual.TopPicture, visual.getMinLeftPosition(), visual.getMinTopPosition(), false));
        }

        /// <summary>
        /// Load path information and places it on image
        /// </summary>
        /// <param name="pattern">Picture information</param>
        /// <param name="firstElementPositionX">minimal left position of image</param>
        /// <param name="firstElementPositionY">minimal top position of image</param>
        /// <param name="inMenuImage">Information, if we want only image, or image in Clickable rectangle</param>
        /// <returns>Image</returns>
        private Image pictureInfoToImage(GraphicIO.PictureInfo pattern, double firstElementPositionX, double firstElementPositionY, bool inMenuImage)
        {
            Image image = null;
            try
            {
                //choose you inheritanced type of PictureInfo, which you want to load
                if (pattern is GraphicIO.BitmapPictureInfo)//If pattern is bitmap
                {
                    GraphicIO.BitmapPictureInfo info = (GraphicIO.BitmapPictureInfo)pattern;

                    Image newImage = new Image();
                    BitmapImage bitmap = new BitmapImage();
                    System.IO.FileStream stream = System.IO.File.OpenRead(MachineBuilder.MainWindow.machinesDirectory + info.PicturePath);
                    try
                    {
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                    }
                    finally
                    {
                        stream.Close();
                    }
                    newImage.Source = bitmap;//Add image to label
                    if (inMenuImage)
                    {
                        image = newImage;
                    }
                    else
                    {
                        image = new WPFTools.ClickableOnlyVisibleImage(newImage);
                    }
                    image.Width = info.PictureWidth;//Set image width
                    image.Height = info.PictureHeight;//Set image height
                    Canvas.SetLeft(image, info.PicturePosition.X - firstElementPositionX);//Set image positions
                    Canvas.SetTop(image, info.PicturePosition.Y - firstElementPositionY);
                }
                else if (pattern is GraphicIO.VectorPictureInfo)//If pattern is vector
                {
                    GraphicIO.VectorPictureInfo info = (GraphicIO.VectorPictureInfo)pattern;//Cast you object
                    string path = MachineBuilder.MainWindow.machinesDirectory + pattern.PicturePath;//Create path to you vector .xaml image
                    Image newImage = (Image)XamlServices.Load(path);//Load image from .xaml

                    if (inMenuImage)
                    {
                        image = newImage;
                    }
                    else
                    {
                        image = new WPFTools.ClickableOnlyVisibleImage(newImage);//Place in into clickable rectangle
                        image.Width = newImage.Width;
                        image.Height = newImage.Height;
                    }
                    Canvas.SetLeft(image, info.PicturePosition.X - firstElementPositionX);//Set image positions
                    Canvas.SetTop(image, info.PicturePosition.Y - firstElementPositionY);
                }
            }
            catch
            {
                image = null;
            }
            return image;
        }

        /// <summary>  
        /// Sets "Missing picture" visual and nulls overeverything
        /// </summary>
        /// <returns>ThreeFrameworkElementsInOne with "Missing picture" visual</returns>
        private ThreeFrameworkElementsInOne failLoading()
        {
            ThreeFrameworkElementsInOne elements = new ThreeFrameworkElementsInOne();
            Image image = new Image();
            image.Source = new BitmapImage(new Uri(@"pack://application:,,,/machineBuilder;component/Resources/Help-File-icon.png"));
            image.Height = 60;
            Canvas.SetLeft(image, 0);
            Canvas.SetTop(image, 0);
            elements.MainElement = image;
            hasAllComponents = false;
            return elements;
        }
    }
}
