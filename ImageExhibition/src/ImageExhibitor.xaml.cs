/*
 * Shows one image at a time inside the `screen` container and keeps a pair of width and height
 * text boxes in step with it. An image arrives either as a copy of another `Image` element or from
 * a file dialog. Bitmaps are decoded directly, while SVG files are converted to XAML in a
 * temporary file and loaded as a drawing. Placing a new image first removes the old one and raises
 * `ImageRemoved`. When the new element's `Loaded` fires, its missing sizes are filled in, the text
 * boxes are bound to it, and `ImageAdded` is raised. Size edits, applied through the focus-change
 * handlers, rescale the image proportionally and raise `ImageSizeChanged`.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Xml;
using Microsoft.Win32;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace ImageExhibition
{
    /// <summary>
    /// Interaction logic for ImageExhibitor.xaml
    /// </summary>
    public partial class ImageExhibitor : UserControl
    {
        /// <summary>
        /// Folder where the SVG converter writes its intermediate XAML file; it is read back and
        /// deleted within one load.
        /// </summary>
        private string tempFolder;
        /// <summary>
        /// The image currently shown, or null when `screen` is empty; every handler below checks
        /// for null before acting.
        /// </summary>
        private System.Windows.Controls.Image selectedImage;
        public System.Windows.Controls.Image SelectedImage
        {
            get { return selectedImage; }
        }
        public ImageExhibitor(string tempFolder)
        {
            InitializeComponent();
            this.tempFolder = tempFolder;
        }
        public void addImage(System.Windows.Controls.Image pattern)
        {
            // Clears the previous image first, so listeners get `ImageRemoved` for it before any
            // `ImageAdded` for the new one.
            removeImage(this, new RoutedEventArgs(Mouse.MouseDownEvent));
            selectedImage = new System.Windows.Controls.Image();
            // Reuses the pattern's source and sizes rather than the element itself. If the pattern
            // has no width or height set, the NaN values are replaced from the source in
            // `imageLoaded`.
            selectedImage.Source = pattern.Source;
            selectedImage.Width = pattern.Width;
            selectedImage.Height = pattern.Height;
            selectedImage.Loaded += new RoutedEventHandler(imageLoaded);
            screen.Child = selectedImage;
        }
        /// <summary>
        /// Lets the user pick one file, builds a new `Image` from it and shows it. Any failure on
        /// the way ends in a message box and leaves no new image in `screen`.
        /// </summary>
        private void addImage(object sender, RoutedEventArgs e)
        {
            Stream stream = null;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = "All image files (*.png,*.jpg,*.jpeg,*.jpe,*.jfif,*.gif,*.tif,*.tiff,*.ico)|*.png;*.jpg;*.jpeg;*.jpe;*.jfif;*.gif;*.tif;*.tiff;*.ico|Vector image files (*.svg)|*.svg|All files (*.*)|*.*";
            if ((bool)ofd.ShowDialog())
            {
                try
                {
                    if ((stream = ofd.OpenFile()) != null)
                    {
                        removeImage(sender, e);
                        selectedImage = new System.Windows.Controls.Image();
                        ImageSource source;
                        // Any name whose last four characters are not ".svg", in any case, is
                        // handled as a bitmap.
                        if (!ofd.FileName.Substring(ofd.FileName.Length - 4).Equals(".svg", StringComparison.OrdinalIgnoreCase))
                        {
                            BitmapImage image = new BitmapImage();
                            FileStream fileStream = File.OpenRead(ofd.FileName);
                            try
                            {
                                image.BeginInit();
                                // `OnLoad` decodes the whole bitmap during `EndInit`, which is why
                                // the file stream can be closed right after without losing the
                                // pixels.
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.StreamSource = fileStream;
                                image.EndInit();
                            }
                            finally
                            {
                                fileStream.Close();
                            }
                            source = image;
                            // `BitmapImage.Width`/`Height` are in device-independent units, so the
                            // displayed size follows the image's DPI rather than its pixel count.
                            selectedImage.Width = image.Width;
                            selectedImage.Height = image.Height;
                        }
                        else
                        {
                            WpfDrawingSettings settings = new WpfDrawingSettings();
                            settings.IncludeRuntime = false;
                            settings.TextAsGeometry = true;

                            // The converted XAML always goes to the same file name, so loads are
                            // expected to happen one at a time.
                            string path = tempFolder;
                            path += "/Temp_Exhib_loadedImage.xaml";
                            FileSvgConverter converter = new FileSvgConverter(settings);
                            if (converter.Convert(ofd.FileName, path))
                            {
                                using (XmlTextReader reader = new XmlTextReader(path))
                                {
                                    // The cast assumes the converter's root element is a
                                    // `DrawingGroup`; any other root throws and is reported by the
                                    // catch below.
                                    DrawingGroup drawings = (DrawingGroup)XamlReader.Load(reader);
                                    source = new DrawingImage(drawings);
                                }
                                // Deleted only after the `using` block has disposed the reader, so
                                // the file is no longer held open.
                                File.Delete(path);
                            }
                            else
                            {
                                path = null;
                                // A failed conversion is turned into an exception so that it
                                // reaches the same user message as a read error.
                                throw new FileFormatException();
                            }
                        }

                        selectedImage.Source = source;
                        // SVG images get no explicit size here; `imageLoaded` fills width and
                        // height from the `DrawingImage` once the element is in the tree.
                        selectedImage.Loaded += new RoutedEventHandler(imageLoaded);
                        screen.Child = selectedImage;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("We are sorry, but image cannot be read. Please make sure, that you select image file.");
                    return;
                }
                finally
                {
                    // Runs on every path, including the early return in the catch, so the dialog's
                    // stream is always closed.
                    if (stream != null)
                        stream.Close();
                }
            }
        }
        /// <summary>
        /// Does nothing when no image is shown, so `ImageRemoved` is raised only for an image that
        /// was actually displayed.
        /// </summary>
        private void removeImage(object sender, RoutedEventArgs e)
        {
            if (selectedImage != null)
            {
                // The reference is kept before the field is cleared so that the event still
                // carries the image that was taken out.
                System.Windows.Controls.Image removedImage = selectedImage;
                screen.Child = null;
                selectedImage = null;
                widthTextBox.Text = "";
                heightTextBox.Text = "";
                ImageEventArgs ev = new ImageEventArgs(removedImage);
                ev.RoutedEvent = ImageRemovedEvent;
                RaiseEvent(ev);
            }
        }
        private void imageLoaded(object sender, RoutedEventArgs e)
        {
            // Only fills in NaN sizes, so an explicit width or height set by `addImage` is kept.
            if (selectedImage != null)
            {
                if (Double.IsNaN(selectedImage.Width))
                {
                    selectedImage.Width = selectedImage.Source.Width;
                }
                if (Double.IsNaN(selectedImage.Height))
                {
                    selectedImage.Height = selectedImage.Source.Height;
                }

                Binding wb = new Binding("Width");
                wb.Source = selectedImage;
                // Values are shown with the user's culture, matching the culture `Double.TryParse`
                // uses when the text is read back in the size handlers.
                wb.ConverterCulture = CultureInfo.CurrentCulture;
                widthTextBox.SetBinding(TextBox.TextProperty, wb);

                Binding hb = new Binding("Height");
                hb.Source = selectedImage;
                hb.ConverterCulture = CultureInfo.CurrentCulture;
                heightTextBox.SetBinding(TextBox.TextProperty, hb);

                ImageEventArgs ev = new ImageEventArgs(selectedImage);
                ev.RoutedEvent = ImageAddedEvent;
                RaiseEvent(ev);
            }
        }
        /// <summary>
        /// Applies a typed width when the text box loses focus and keeps the aspect ratio. For
        /// example, a 200×100 image given width 50 yields multiple 0.25 and height 25. Only the
        /// typed value is rounded to two decimals, so 300×200 changed to width 100 gives a height
        /// of 66.666….
        /// </summary>
        private void imageWidthChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (selectedImage != null)
            {
                Double newWidth;
                // Unparsable text leaves `newWidth` at 0, so it falls into the same reset as zero
                // or negative input, and the box shows the current width again.
                Double.TryParse(((TextBox)sender).Text, out newWidth);
                if (newWidth <= 0)
                {
                    ((TextBox)sender).Text = selectedImage.Width.ToString();
                    return;
                }
                newWidth = Math.Round(newWidth, 2);
                Double newHeight;
                // The ratio is taken before either size is assigned, so it uses the old width.
                Double multiple = newWidth / selectedImage.Width;
                newHeight = selectedImage.Height * multiple;
                selectedImage.Width = newWidth;
                selectedImage.Height = newHeight;

                ImageEventArgs ev = new ImageEventArgs(selectedImage);
                ev.RoutedEvent = ImageSizeChangedEvent;
                RaiseEvent(ev);
            }
        }
        /// <summary>
        /// Mirror of `imageWidthChanged`: the typed height is validated, rounded, and the width is
        /// scaled by the same factor.
        /// </summary>
        private void imageHeightChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (selectedImage != null)
            {
                Double newHeight;
                Double.TryParse(((TextBox)sender).Text, out newHeight);
                if (newHeight <= 0)
                {
                    ((TextBox)sender).Text = selectedImage.Height.ToString();
                    return;
                }

                newHeight = Math.Round(newHeight, 2);
                Double multiple = newHeight / selectedImage.Height;
                Double newWidth;
                newWidth = selectedImage.Width * multiple;
                selectedImage.Height = newHeight;
                selectedImage.Width = newWidth;

                ImageEventArgs ev = new ImageEventArgs(selectedImage);
                ev.RoutedEvent = ImageSizeChangedEvent;
                RaiseEvent(ev);
            }
        }
        /// <summary>
        /// All three events bubble, so any ancestor element can handle them without holding a
        /// reference to this control.
        /// </summary>
        public static RoutedEvent ImageAddedEvent = EventManager.RegisterRoutedEvent("ImageAdded",
            RoutingStrategy.Bubble, typeof(ExhibedImageEventHandler), typeof(ImageExhibitor));
        public static RoutedEvent ImageRemovedEvent = EventManager.RegisterRoutedEvent("ImageRemoved",
            RoutingStrategy.Bubble, typeof(ExhibedImageEventHandler), typeof(ImageExhibitor));
        public static RoutedEvent ImageSizeChangedEvent = EventManager.RegisterRoutedEvent("ImageSizeChanged",
            RoutingStrategy.Bubble, typeof(ExhibedImageEventHandler), typeof(ImageExhibitor));
        public delegate void ExhibedImageEventHandler(object sender, ImageEventArgs e);
        #region Events
        /// <summary>
        /// This event is triggered when image is added
        /// </summary>
        public event ExhibedImageEventHandler ImageAdded
        {
            add { AddHandler(ImageAddedEvent, value); }
            remove { RemoveHandler(ImageAddedEvent, value); }
        }
        /// <summary>
        /// This event is triggered when image is removed
        /// </summary>
        public event ExhibedImageEventHandler ImageRemoved
        {
            add { AddHandler(ImageRemovedEvent, value); }
            remove { RemoveHandler(ImageRemovedEvent, value); }
        }
        /// <summary>
        /// This event is triggered when image is resized
        /// </summary>
        public event ExhibedImageEventHandler ImageSizeChanged
        {
            add { AddHandler(ImageSizeChangedEvent, value); }
            remove { RemoveHandler(ImageSizeChangedEvent, value); }
        }
        #endregion
        /// <summary>
        /// Carries the image an event refers to; for `ImageRemoved` this is the element that has
        /// just left `screen`.
        /// </summary>
        public class ImageEventArgs : RoutedEventArgs
        {
            private System.Windows.Controls.Image modifiedImage;
            public System.Windows.Controls.Image ModifiedImage
            {
                get { return modifiedImage; }
            }
            public ImageEventArgs(System.Windows.Controls.Image modifiedImage)
            {
                this.modifiedImage = modifiedImage;
            }
        }
        /// <summary>
        /// Turns Enter into a focus move, which makes a size box lose focus exactly as tabbing away
        /// would, so the typed value gets applied.
        /// </summary>
        private void enterPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                moveFocus(sender, e);
            }
        }
        private void moveFocus(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
