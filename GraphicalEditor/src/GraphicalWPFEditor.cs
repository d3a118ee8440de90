/*
 * Builds a tabbed WPF editor for how a machine looks. It has a form of general details, a shape
 * tab where the body is either loaded from an image or drawn from lines and arcs, a design tab
 * where bottom, main and top pictures are arranged around that shape on several pages, and a
 * result preview with save and exit. Form values live in NotifyingObject fields bound two-way to
 * the controls, while the shape and the per-page AligningInfo list feed one AligningBoard whose
 * visible page a Swapper selects. save() sets the relative folder, rotates the Resources folder
 * and then calls returnGMT and returnMT, and load rebuilds the shape and pages from stored
 * objects, so the screens must be built before either runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Xml;

using GeneralTools;
using ImageExhibition;
using SwappingControl;
using Aligning;
using DrawShape;
using WPFTools;
using Xceed.Wpf.Toolkit;
using SharpVectors.Renderers.Wpf;
using SharpVectors.Converters;

using MachineDefinition;
using GraphicIO;

using Path = System.Windows.Shapes.Path;
using MessageBox = System.Windows.MessageBox;

namespace GraphicalEditor
{
    /// <summary>
    /// This class is instance of "GraphicalWPFEditor".
    /// It inherits from WPFEditor.
    /// </summary>
    public class GraphicalWPFEditor : WPFEditor
    {
        #region member fields
        // Here are some class fields used at application.
        NotifyingObject<Guid> id;
        /// <summary>
        /// Form values for the first tab; each is bound two-way with
        /// UpdateSourceTrigger.PropertyChanged, so typing updates the value at once and a save
        /// reads the current text. id has no initializer: createFirstScreen creates it with a new
        /// Guid, and load overwrites it with the stored machine id.
        /// </summary>
        NotifyingObject<string> name = new NotifyingObject<string>("" );
        NotifyingObject<string> episode = new NotifyingObject<string>("userData","","userData");
        NotifyingObject<string> description = new NotifyingObject<string>("no description available","","no description available");
        NotifyingObject<string> password = new NotifyingObject<string>("");

        /// <summary>
        /// Flags shown as the two check boxes; isVisibleAtStart starts true and isStatic false, and
        /// both are copied to and from IOGrafic unchanged.
        /// </summary>
        NotifyingObject<bool> isStatic = new NotifyingObject<bool>(false);
        NotifyingObject<bool> isVisibleAtStart = new NotifyingObject<bool>(true);

        /// <summary>
        /// Default weight; the IntegerUpDown bound to it limits user input to 1 through 100, while
        /// load copies graphic.Weight straight in.
        /// </summary>
        NotifyingObject<int> weight = new NotifyingObject<int>(20);

        /// <summary>
        /// shapePainter edits drawn bodies and shapeLoader image bodies; imageShapeCopy is the copy
        /// of the loaded image that sits on the design board as its fixed point.
        /// </summary>
        DrawShapeControl shapePainter;
        ImageExhibitor shapeLoader;
        ClickableOnlyVisibleImage imageShapeCopy;
        /// <summary>
        /// True while the draw grid is shown; saveShape uses it to choose between the drawn paths
        /// and the loaded image, and both mode-switch handlers return early when it already has the
        /// wanted value. It starts false, matching the draw grid being hidden at start.
        /// </summary>
        bool isShapeDrawn;


        /// <summary>
        /// The two overlaid grids of the shape tab; the mode switches make one visible and hide the
        /// other.
        /// </summary>
        Grid drawShapeGrid;
        Grid loadShapeGrid;
        /// <summary>
        /// imageAlignment holds the three picture layers and the shape as its fixed point;
        /// swappingButtons picks which design page it shows.
        /// </summary>
        AligningBoard imageAlignment;
        Swapper swappingButtons;
        /// <summary>
        /// Maps each path inside shapePainter to the copy shown on the design board, so the
        /// painter's change and remove events can find the board's path. Keys are the painter's own
        /// Path objects.
        /// </summary>
        Dictionary<Path, Path> copies = new Dictionary<Path, Path>();
        /// <summary>
        /// One AligningInfo per design page, indexed by Swapper page number; createThirdScreen adds
        /// page 0 and addNewAligningContent or removeActualAligningContent change both lists
        /// together. Entries hold the pictures of pages not on the board; the visible page is
        /// written back by swapAligningContent or actualizeDesign.
        /// </summary>
        List<AligningInfo> design = new List<AligningInfo>();
        /// <summary>
        /// Preview canvas of the last tab, the same 525 by 350 size as the design board, so copied
        /// pictures keep their board positions.
        /// </summary>
        Canvas showResult;

        /// <summary>
        /// Machine folder below pathToSave in the form \episode\id; only save() sets it, and
        /// saveShape and imageToPictureInfo build file paths from it, so they must run after it is
        /// set.
        /// </summary>
        string relativeSavePath;
        #endregion

        #region constructor and overriders

        /// <summary>
        /// This constructor and given parameters creating new instance of this class.
        /// </summary>
        /// <param name="editedMachine">Abstact machine instance with which is this class connected.</param>
        public GraphicalWPFEditor(IAbstractMachine editedMachine)
            : base(editedMachine)
        {
            // Styles for the tab control and its items are parsed from XAML embedded in this
            // assembly; the resource names must match the embedded files, since
            // GetManifestResourceStream returns null for an unknown name and the reader then
            // throws.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GraphicalEditor.Resources.tabControlStyle.xaml");
            var reader = new StreamReader(stream);
            this.tabControlStyle = (Style)XamlReader.Parse(reader.ReadToEnd());

            stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GraphicalEditor.Resources.tabItemStyle.xaml");
            reader = new StreamReader(stream);
            this.tabItemStyle = (Style)XamlReader.Parse(reader.ReadToEnd());
        }
        /// <summary>
        /// Runs when the tab control loads: puts the embedded radio button style into the control's
        /// resources and hooks the handler that refreshes the result preview.
        /// </summary>
        protected override void tabControlLoaded(object sender, RoutedEventArgs e)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GraphicalEditor.Resources.radioButtonStyle.xaml");
            var reader = new StreamReader(stream);
            Style style = (Style)XamlReader.Parse(reader.ReadToEnd());

            // Set by key, because Loaded fires again each time the tab control is loaded anew.
            (sender as TabControl).Resources[typeof(RadioButton)] = style;
            (sender as TabControl).SelectionChanged -= tabControlSelectionChanged;
            (sender as TabControl).SelectionChanged += tabControlSelectionChanged;

        }
        /// <summary>
        /// SelectionChanged is a bubbling routed event, so it also arrives from selectors inside
        /// the tabs; the handler acts only when something was added, it is a TabItem, and it is the
        /// last tab of this control, rebuilding the preview each time that tab opens.
        /// </summary>
        private void tabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = sender as TabControl;
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is TabItem && ((TabItem)e.AddedItems[0]).Equals(tc.Items[tc.Items.Count-1]))
            {
                fillResultScreen();
            }
        }
        /// <summary>
        /// Rebuilds the preview from scratch: old children are cleared and fresh copies of the
        /// first design page's pictures are added, so the preview shows page 0 whichever page was
        /// edited last.
        /// </summary>
        private void fillResultScreen()
        {
            showResult.Children.Clear();
            // Off the first page the board does not show design[0], so its stored images are
            // copied; on page 0 the live board images are. Copies, because an image element can
            // have only one visual parent and the stored images still carry the board's handlers.
            if (this.swappingButtons.SelectedPage != 0)
            {
                // Empty layers are skipped; design[0] holds page 0 as swapAligningContent stored
                // it when the user left that page.
                if (this.design[0].BottomImage != null)
                {
                    showResult.Children.Add(resultCopy(design[0].BottomImage));
                }
                if (this.design[0].MainImage != null)
                {
                    showResult.Children.Add(resultCopy(design[0].MainImage));
                }
                if (this.design[0].TopImage != null)
                {
                    showResult.Children.Add(resultCopy(design[0].TopImage));
                }
            }
            else
            {
                // Only images tagged with an int layer number are copied, so board images without
                // such a Tag are left out of the preview.
                Image[] images = imageAlignment.getImages();
                foreach (Image im in images)
                {
                    if (im.Tag != null && im != null && im.Tag is int)
                    {
                        showResult.Children.Add(resultCopy(im));
                    }
                }
            }
        }
        // A copy of a layer picture for the result canvas, with its size, layer and position.
        private Image resultCopy(Image im)
        {
            // The ImageSource object is shared rather than decoded again; width, height, Z index
            // and canvas offsets are copied so the picture lands where it sits on the board.
            Image copy = new Image();
            copy.Source = im.Source;
            copy.Width = im.Width;
            copy.Height = im.Height;
            Panel.SetZIndex(copy, Panel.GetZIndex(im));
            Canvas.SetLeft(copy, Canvas.GetLeft(im));
            Canvas.SetTop(copy, Canvas.GetTop(im));
            return copy;
        }
        /// <summary>
        /// Builds the general-information tab: labels and inputs at fixed margins on a 696 by 560
        /// grid, each input bound to its NotifyingObject, all inside a uniform Viewbox that scales
        /// the page.
        /// </summary>
        private TabItem createFirstScreen()
        {
            Grid page = new Grid();
            page.Width = 696;
            page.Height = 560;

            // The card image also leads into load mode: its MouseDown uses shapeWillBeLoaded,
            // which returns at once unless draw mode is active.
            WriteableBitmap wb = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/V-Card-icon.png")));
            Image buttonLoadPerson = new Image();
            buttonLoadPerson.Source = wb;
            buttonLoadPerson.Height = 120;
            buttonLoadPerson.HorizontalAlignment = HorizontalAlignment.Left;
            buttonLoadPerson.VerticalAlignment = VerticalAlignment.Top;
            buttonLoadPerson.Margin = new Thickness(20, 10, 0, 0);
            buttonLoadPerson.MouseDown += shapeWillBeLoaded;

            page.Children.Add(buttonLoadPerson);

            // A fresh Guid is made each time this tab is built; it is the machine id shown in the
            // label and used for the save folder and file names until load replaces it.
            this.id = new NotifyingObject<Guid>(Guid.NewGuid());
            // Every binding on this tab targets the Value property of its NotifyingObject, two-way
            // and updated on each change.
            Binding idB = new Binding("Value");
            idB.Source = this.id;
            idB.Mode = BindingMode.TwoWay;
            idB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            Label guid = new Label();
            guid.HorizontalAlignment = HorizontalAlignment.Left;
            guid.VerticalAlignment = VerticalAlignment.Top;
            guid.FontSize = 22;
            guid.Margin = new Thickness(145, 45, 0, 0);
            guid.SetBinding(Label.ContentProperty, idB);
            page.Children.Add(guid);

            Label password = new Label();
            password.Content = "Password:";
            password.HorizontalAlignment = HorizontalAlignment.Right;
            password.VerticalAlignment = VerticalAlignment.Top;
            password.Margin = new Thickness(0, 150, 210, 0);
            password.FontSize = 15;
            page.Children.Add(password);

            Binding pwdB = new Binding("Value");
            pwdB.Source = this.password;
            pwdB.Mode = BindingMode.TwoWay;
            pwdB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            TextBox password_TextBox = new TextBox();
            password_TextBox.Width = 111;
            password_TextBox.HorizontalAlignment = HorizontalAlignment.Right;
            password_TextBox.VerticalAlignment = VerticalAlignment.Top;
            password_TextBox.Margin = new Thickness(0, 155, 85, 0);
            password_TextBox.BorderThickness = new Thickness(2);
            // All text boxes share the same border and text colors, given to BrushConverter as
            // ARGB hex strings.
            password_TextBox.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#50000000");
            password_TextBox.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF554949");
            password_TextBox.SetBinding(TextBox.TextProperty, pwdB);
            page.Children.Add(password_TextBox);

            WriteableBitmap info = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/question-icon.png")));
            Image infoIcon = new Image();
            infoIcon.Source = info;
            infoIcon.Width = 15;
            infoIcon.ToolTip = "This password will be required to edit this machine. \n If empty, no password will be required.";
            infoIcon.HorizontalAlignment = HorizontalAlignment.Right;
            infoIcon.VerticalAlignment = VerticalAlignment.Top;
            infoIcon.Margin = new Thickness(0, 150, 200, 0);
            page.Children.Add(infoIcon);

            Label episode = new Label();
            episode.Content = "Package:";
            episode.HorizontalAlignment = HorizontalAlignment.Left;
            episode.VerticalAlignment = VerticalAlignment.Top;
            episode.Margin = new Thickness(100, 150, 0, 0);
            episode.FontSize = 15;
            page.Children.Add(episode);

            Binding epB = new Binding("Value");
            epB.Source = this.episode;
            epB.Mode = BindingMode.TwoWay;
            epB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            TextBox episode_TextBox = new TextBox();
            episode_TextBox.Width = 111;
            episode_TextBox.HorizontalAlignment = HorizontalAlignment.Left;
            episode_TextBox.VerticalAlignment = VerticalAlignment.Top;
            episode_TextBox.Margin = new Thickness(190, 155, 0, 0);
            episode_TextBox.BorderThickness = new Thickness(2);
            episode_TextBox.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#50000000");
            episode_TextBox.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF554949");
            episode_TextBox.SetBinding(TextBox.TextProperty, epB);
            page.Children.Add(episode_TextBox);

            Label name = new Label();
            name.Content = "Name:";
            name.HorizontalAlignment = HorizontalAlignment.Left;
            name.VerticalAlignment = VerticalAlignment.Top;
            name.Margin = new Thickness(100, 200, 0, 0);
            name.FontSize = 15;
            page.Children.Add(name);

            Binding nmB = new Binding("Value");
            nmB.Source = this.name;
            nmB.Mode = BindingMode.TwoWay;
            nmB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            TextBox name_TextBox = new TextBox();
            name_TextBox.Width = 111;
            name_TextBox.HorizontalAlignment = HorizontalAlignment.Left;
            name_TextBox.VerticalAlignment = VerticalAlignment.Top;
            name_TextBox.Margin = new Thickness(190, 205, 0, 0);
            name_TextBox.BorderThickness = new Thickness(2);
            name_TextBox.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#50000000");
            name_TextBox.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF554949");
            name_TextBox.SetBinding(TextBox.TextProperty, nmB);
            page.Children.Add(name_TextBox);

            Label description = new Label();
            description.Content = "Description:";
            description.HorizontalAlignment = HorizontalAlignment.Left;
            description.VerticalAlignment = VerticalAlignment.Top;
            description.Margin = new Thickness(100, 250, 0, 0);
            description.FontSize = 15;
            page.Children.Add(description);

            Binding dscrB = new Binding("Value");
            dscrB.Source = this.description;
            dscrB.Mode = BindingMode.TwoWay;
            dscrB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            TextBox description_TextBox = new TextBox();
            // The description accepts Enter and Tab and wraps its text, so it can hold several
            // lines within its 200 by 80 box.
            description_TextBox.AcceptsReturn = true;
            description_TextBox.AcceptsTab = true;
            description_TextBox.Width = 200;
            description_TextBox.Height = 80;
            description_TextBox.TextWrapping = TextWrapping.Wrap;
            description_TextBox.HorizontalAlignment = HorizontalAlignment.Left;
            description_TextBox.VerticalAlignment = VerticalAlignment.Top;
            description_TextBox.Margin = new Thickness(190, 255, 0, 0);
            description_TextBox.BorderThickness = new Thickness(2);
            description_TextBox.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#50000000");
            description_TextBox.Foreground = (Brush)new BrushConverter().ConvertFrom("#FF554949");
            description_TextBox.SetBinding(TextBox.TextProperty, dscrB);
            page.Children.Add(description_TextBox);

            Label weight = new Label();
            weight.Content = "Weight:";
            weight.HorizontalAlignment = HorizontalAlignment.Left;
            weight.VerticalAlignment = VerticalAlignment.Top;
            weight.Margin = new Thickness(100, 360, 0, 0);
            weight.FontSize = 15;
            page.Children.Add(weight);

            Binding wB = new Binding("Value");
            wB.Source = this.weight;
            wB.Mode = BindingMode.TwoWay;
            wB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // The 1 to 100 limits sit on the control only, with one unit per spin step.
            IntegerUpDown weight_NumericUpDown = new IntegerUpDown();
            weight_NumericUpDown.VerticalAlignment = VerticalAlignment.Top;
            weight_NumericUpDown.HorizontalAlignment = HorizontalAlignment.Left;
            weight_NumericUpDown.Width = 111;
            weight_NumericUpDown.Height = 25;
            weight_NumericUpDown.Margin = new Thickness(190, 360, 0, 0);
            weight_NumericUpDown.Minimum = 1;
            weight_NumericUpDown.Maximum = 100;
            weight_NumericUpDown.Increment = 1;
            weight_NumericUpDown.SetBinding(IntegerUpDown.ValueProperty, wB);
            page.Children.Add(weight_NumericUpDown);

            Binding vatB = new Binding("Value");
            vatB.Source = this.isVisibleAtStart;
            vatB.Mode = BindingMode.TwoWay;
            vatB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            CheckBox visibilityAtStart = new CheckBox();
            visibilityAtStart.Content = " is visible in the start list";
            visibilityAtStart.HorizontalAlignment = HorizontalAlignment.Left;
            visibilityAtStart.VerticalAlignment = VerticalAlignment.Top;
            visibilityAtStart.Name = "visibility";
            visibilityAtStart.Margin = new Thickness(105, 410, 0, 0);
            visibilityAtStart.FontSize = 15;
            visibilityAtStart.SetBinding(CheckBox.IsCheckedProperty, vatB);
            page.Children.Add(visibilityAtStart);

            Binding sB = new Binding("Value");
            sB.Source = this.isStatic;
            sB.Mode = BindingMode.TwoWay;
            sB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            CheckBox pcStatic = new CheckBox();
            pcStatic.Content = " is static";
            pcStatic.HorizontalAlignment = HorizontalAlignment.Left;
            pcStatic.VerticalAlignment = VerticalAlignment.Top;
            pcStatic.Name = "Static";
            pcStatic.Margin = new Thickness(105, 450, 0, 0);
            pcStatic.FontSize = 15;
            pcStatic.SetBinding(CheckBox.IsCheckedProperty, sB);
            page.Children.Add(pcStatic);

            WriteableBitmap bg = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/callcenter-girls-blue-icon.png")));
            Image background = new Image();
            background.Source = bg;
            background.Width = 200;
            background.HorizontalAlignment = HorizontalAlignment.Right;
            background.VerticalAlignment = VerticalAlignment.Bottom;
            background.Margin = new Thickness(0, 0, 50, 70);
            page.Children.Add(background);

            // Uniform stretch scales the fixed-size page to the tab while keeping its proportions.
            Viewbox container = new Viewbox();
            container.Stretch = Stretch.Uniform;
            container.Child = page;

            TabItem item = new TabItem();
            item.Header = "Informations";
            item.Content = container;

            return item;
        }
        /// <summary>
        /// Builds the shape tab: load and draw buttons in the top corners and, under them, the
        /// overlaid grids for loading an image and drawing a shape. The load grid is left visible,
        /// matching isShapeDrawn starting false.
        /// </summary>
        private TabItem createSecondScreen()
        {
            Grid page = new Grid();
            page.Width = 696;
            page.Height = 560;

            // LoadButton
            StackPanel loadButton = new StackPanel();
            loadButton.HorizontalAlignment = HorizontalAlignment.Left;
            loadButton.VerticalAlignment = VerticalAlignment.Top;
            loadButton.Margin = new Thickness(20, 10, 0, 0);
            loadButton.MouseDown += shapeWillBeLoaded;

            WriteableBitmap loadPic = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/Folder-Applications-icon.png")));
            Image pic = new Image();
            pic.Source = loadPic;
            pic.Height = 65;

            Label loadLabel = new Label();
            loadLabel.Margin = new Thickness(0, -5, 0, 0);
            loadLabel.Content = "Load shape";

            loadButton.Children.Add(pic);
            loadButton.Children.Add(loadLabel);
            page.Children.Add(loadButton);

            // DrawButton
            StackPanel drawButton = new StackPanel();
            drawButton.HorizontalAlignment = HorizontalAlignment.Right;
            drawButton.VerticalAlignment = VerticalAlignment.Top;
            drawButton.Margin = new Thickness(0, 10, 20, 0);
            drawButton.MouseDown += shapeWillBeDrawn;

            WriteableBitmap drawPic = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/Software-InDesign-icon.png")));
            Image pic2 = new Image();
            pic2.Source = drawPic;
            pic2.Height = 70;

            Label drawLabel = new Label();
            drawLabel.Margin = new Thickness(0, -10, 0, 0);
            drawLabel.Content = "Draw shape";

            drawButton.Children.Add(pic2);
            drawButton.Children.Add(drawLabel);
            page.Children.Add(drawButton);

            // LoadShapeGrid
            loadShapeGrid = createLoadShapeGrid();
            // Z index -1 keeps both grids under the buttons; added later at equal Z they would be
            // drawn over them.
            Panel.SetZIndex(loadShapeGrid, -1);
            page.Children.Add(loadShapeGrid);

            // DrawShapeGrid
            drawShapeGrid = createDrawShapeGrid();
            Panel.SetZIndex(drawShapeGrid, -1);
            page.Children.Add(drawShapeGrid);

            // Only the draw grid is hidden, so load is the start mode.
            drawShapeGrid.Visibility = Visibility.Hidden;

            // Fill stretches the page to the whole tab, and shapeGridResizing resizes the page
            // itself whenever this Viewbox changes size.
            Viewbox viewPage = new Viewbox();
            viewPage.Stretch = Stretch.Fill;
            viewPage.Child = page;
            viewPage.SizeChanged += shapeGridResizing;

            TabItem item = new TabItem();
            item.Header = "Shape";
            item.Content = viewPage;

            return item;
        }
        /// <summary>
        /// Resets the page to 696 by 560, measures how much the Viewbox exceeds it on each axis,
        /// subtracts the smaller excess from both, and adds what is left to that single axis.
        /// Example: a 1000 by 700 Viewbox gives excess 304 and 140, leaving 164 and 0, so the page
        /// becomes 860 by 560.
        /// </summary>
        private void shapeGridResizing(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement page = (sender as Viewbox).Child as FrameworkElement;
            page.Width = 696;
            page.Height = 560;

            Size available = new Size((sender as Viewbox).ActualWidth, (sender as Viewbox).ActualHeight);
            Point delta = new Point((available.Width - page.Width), (available.Height - page.Height));
            double smallDelta = Math.Min(delta.X, delta.Y);
            delta.X -= smallDelta;
            delta.Y -= smallDelta;

            // After the subtraction one remainder is 0 and the other is not negative. Example: a
            // 600 by 500 Viewbox gives excess -96 and -60; subtracting -96 leaves 0 and 36, so the
            // height grows to 596.
            if (delta.X != 0)
            {
                page.Width = Math.Max(696, page.Width + delta.X);
            }
            if (delta.Y != 0)
            {
                page.Height = Math.Max(560, page.Height + delta.Y);
            }
        }
        /// <summary>
        /// Builds the design tab: icons to add and remove design pages, three buttons that load a
        /// picture into the bottom (-2), main (0) or top (2) layer, the aligning board, and the
        /// Swapper page buttons.
        /// </summary>
        private TabItem createThirdScreen()
        {
            Grid page = new Grid();
            page.Width = 696;
            page.Height = 560;

            Label title = new Label();
            title.Content = "Create a design";
            title.Foreground = Brushes.Black;
            title.FontSize = 38;
            title.VerticalAlignment = VerticalAlignment.Top;
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.Margin = new Thickness(0, 20, 0, 0);
            page.Children.Add(title);

            // ADD DESIGN
            WriteableBitmap addIcon = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/add-icon.png")));
            Image addDesign = new Image();
            addDesign.Source = addIcon;
            addDesign.HorizontalAlignment = HorizontalAlignment.Center;
            addDesign.VerticalAlignment = VerticalAlignment.Top;
            addDesign.Width = 20;
            addDesign.Height = 20;
            addDesign.Margin = new Thickness(320, 47, 0, 0);
            addDesign.MouseDown += addNewAligningContent;
            addDesign.ToolTip = "Add another design to machine.";
            page.Children.Add(addDesign);

            // REMOVE DESIGN
            WriteableBitmap deleteIcon = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/delete-icon.png")));
            Image deleteDesign = new Image();
            deleteDesign.Source = deleteIcon;
            deleteDesign.HorizontalAlignment = HorizontalAlignment.Center;
            deleteDesign.VerticalAlignment = VerticalAlignment.Top;
            deleteDesign.Width = 20;
            deleteDesign.Height = 20;
            deleteDesign.Margin = new Thickness(370, 47, 0, 0);
            deleteDesign.MouseDown += removeActualAligningContent;
            deleteDesign.ToolTip = "Remove selected design from machine.";
            page.Children.Add(deleteDesign);

            // ADD BOTTOM
            page.Children.Add(createButton(new Thickness(0, 110, 350, 0), "Add bottom picture", addBottomPictureToAligningBoard));

            // ADD MAIN
            page.Children.Add(createButton(new Thickness(0, 110, 0, 0), "Add main picture", addMainPictureToAligningBoard));

            // ADD TOP
            page.Children.Add(createButton(new Thickness(350, 110, 0, 0), "Add top picture", addTopPictureToAligningBoard));

            // AligningBoard
            imageAlignment = new AligningBoard();
            imageAlignment.VerticalAlignment = VerticalAlignment.Top;
            imageAlignment.HorizontalAlignment = HorizontalAlignment.Center;
            imageAlignment.Margin = new Thickness(0, 150, 0, 0);
            imageAlignment.Width = 525;
            imageAlignment.Height = 350;
            imageAlignment.Visibility = Visibility.Visible;
            page.Children.Add(imageAlignment);
            // Gives page 0 its AligningInfo together with the board; later pages get theirs in
            // addNewAligningContent.
            design.Add(new AligningInfo());

            // SWAPPING BUTTONS
            swappingButtons = new Swapper(10);
            swappingButtons.VerticalAlignment = VerticalAlignment.Top;
            swappingButtons.HorizontalAlignment = HorizontalAlignment.Center;
            swappingButtons.Margin = new Thickness(0, 520, 0, 0);
            // Every page change goes through swapAligningContent, which stores the board into the
            // old page and loads the new one.
            swappingButtons.PageChanged += swapAligningContent;
            page.Children.Add(swappingButtons);

            Viewbox viewPage = new Viewbox();
            viewPage.Stretch = Stretch.Uniform;
            viewPage.Child = page;

            TabItem item = new TabItem();
            item.Header = "Design";
            item.Content = viewPage;

            return item;
        }
        /// <summary>
        /// Builds the last tab: a clipped 525 by 350 preview canvas with a border drawn over it,
        /// plus image buttons wired to saveAndExit and exit. fillResultScreen fills the canvas when
        /// this tab is selected.
        /// </summary>
        protected override TabItem createSaveTab()
        {
            Grid page = new Grid();
            page.Width = 696;
            page.Height = 560;

            this.showResult = new Canvas();
            showResult.HorizontalAlignment = HorizontalAlignment.Center;
            showResult.VerticalAlignment = VerticalAlignment.Top;
            showResult.Margin = new Thickness(0, 70, 0, 0);
            showResult.Background = Brushes.Gainsboro;
            showResult.Width = 525;
            showResult.Height = 350;
            showResult.ClipToBounds = true;
            page.Children.Add(showResult);

            // The border is a separate element with the canvas's size and margin, added after it
            // so its frame is drawn over the pictures.
            Border border = new Border();
            border.HorizontalAlignment = HorizontalAlignment.Center;
            border.VerticalAlignment = VerticalAlignment.Top;
            border.Margin = new Thickness(0, 70, 0, 0);
            border.BorderThickness = new Thickness(2);
            border.BorderBrush = Brushes.Black;
            border.Width = 525;
            border.Height = 350;
            page.Children.Add(border);

            WriteableBitmap saveIcon = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/Save-icon.png")));
            Image saveButton = new Image();
            saveButton.Source = saveIcon;
            saveButton.Height = 120;
            saveButton.HorizontalAlignment = HorizontalAlignment.Center;
            saveButton.VerticalAlignment = VerticalAlignment.Bottom;
            saveButton.Margin = new Thickness(0, 0, 285, 50);
            saveButton.MouseDown += saveAndExit;
            page.Children.Add(saveButton);

            WriteableBitmap exitIcon = new WriteableBitmap(new BitmapImage(new Uri("pack://application:,,,/GraphicalEditor;component/Resources/logout-icon.png")));
            Image exitButton = new Image();
            exitButton.Source = exitIcon;
            exitButton.Height = 160;
            exitButton.HorizontalAlignment = HorizontalAlignment.Center;
            exitButton.VerticalAlignment = VerticalAlignment.Bottom;
            exitButton.Margin = new Thickness(250, 0, 0, 15);
            exitButton.MouseDown += exit;
            page.Children.Add(exitButton);

            Viewbox viewboxedPage = new Viewbox();
            viewboxedPage.Stretch = System.Windows.Media.Stretch.Uniform;
            viewboxedPage.Child = page;
            
            TabItem item = new TabItem();
            item.Header = "Exit";
            item.Content = viewboxedPage;

            return item;
        }
        /// <summary>
        /// Builds the load-mode grid: a gray curved background in the top-right corner, a title,
        /// and the ImageExhibitor whose add, resize and remove events keep the board's fixed point
        /// in step with the chosen image.
        /// </summary>
        private Grid createLoadShapeGrid()
        {
            Grid page = new Grid();

            Path background = new Path();
            background.Fill = System.Windows.Media.Brushes.Gainsboro;
            // Create a PathFigure
            PathFigure Figure = new PathFigure();
            // The outline runs from the top-left corner along two arcs of radius 150 to (206,
            // 139), then straight up the right edge to (206, 0) and along the top back to the
            // start; the unstroked lines close the fill without drawing a border on those edges.
            Figure.StartPoint = new Point(0, 0);
            // Add an arc.
            // The arc starts at the PathFigure.StartPoint value declared previously.
            ArcSegment myArchSegment = new ArcSegment();
            myArchSegment.Point = new Point(81, 70);
            myArchSegment.Size = new Size(150, 150);
            myArchSegment.RotationAngle = 0;
            myArchSegment.IsLargeArc = false;
            myArchSegment.SweepDirection = SweepDirection.Clockwise;
            myArchSegment.IsStroked = true;

            ArcSegment myArchSegment2 = new ArcSegment();
            myArchSegment2.Point = new Point(206, 139);
            myArchSegment2.Size = new Size(150, 150);
            myArchSegment2.RotationAngle = 0;
            myArchSegment2.IsLargeArc = false;
            myArchSegment2.SweepDirection = SweepDirection.Counterclockwise;
            myArchSegment2.IsStroked = true;

            LineSegment line = new LineSegment();
            line.Point = new Point(206, 0);
            line.IsStroked = false;

            LineSegment line2 = new LineSegment();
            line2.Point = new Point(0, 0);
            line2.IsStroked = false;

            // Call the Figure.Segments.Add() method to add
            // the segments to the Figure.
            Figure.Segments.Add(myArchSegment);
            Figure.Segments.Add(myArchSegment2);
            Figure.Segments.Add(line);
            Figure.Segments.Add(line2);
            // Create a PathGeometry.
            // Its PathGeometry.Figures property references the collection of PathFigures.
            PathGeometry myPathGeometry = new PathGeometry();
            // Call the PathGeometry.Figures.Add() method
            // to add the PathFigure to the PathGeometry.
            myPathGeometry.Figures.Add(Figure);


            // Assign the PathGeometry value to the Path.Data property.
            background.Data = myPathGeometry;
            background.Stroke = Brushes.Black;
            background.StrokeThickness = 2;
            background.Width = 206;
            background.Height = 180;
            background.VerticalAlignment = VerticalAlignment.Top;
            background.HorizontalAlignment = HorizontalAlignment.Right;
            // The negative margins let the path reach past the grid's edge.
            background.Margin = new Thickness(-6, -6, -6, 0);
            page.Children.Add(background);

            Label textWindow = new Label();
            textWindow.Content = "Create shape from image";
            textWindow.Foreground = Brushes.Black;
            textWindow.FontSize = 38;
            textWindow.VerticalAlignment = VerticalAlignment.Top;
            textWindow.HorizontalAlignment = HorizontalAlignment.Center;
            textWindow.Margin = new Thickness(0, 40, 0, 0);
            page.Children.Add(textWindow);

            shapeLoader = new ImageExhibitor(this.pathToSave);
            shapeLoader.VerticalAlignment = VerticalAlignment.Top;
            shapeLoader.HorizontalAlignment = HorizontalAlignment.Center;
            shapeLoader.Margin = new Thickness(0, 168, 0, 0);
            shapeLoader.Width = 526;
            shapeLoader.Height = 372;
            shapeLoader.ImageAdded += imageAdded;
            shapeLoader.ImageSizeChanged += imageChanged;
            shapeLoader.ImageRemoved += imageRemoved;
            page.Children.Add(shapeLoader);
            

            return page;
        }
        /// <summary>
        /// Mirror of createLoadShapeGrid for draw mode: the curved background sits in the top-left
        /// corner, and the DrawShapeControl's add, change and remove events update the board copies
        /// kept in copies.
        /// </summary>
        private Grid createDrawShapeGrid()
        {
            Grid page = new Grid();

            Path background = new Path();
            background.Fill = System.Windows.Media.Brushes.Gainsboro;
            // Create a PathFigure
            PathFigure Figure = new PathFigure();
            // The outline of the load grid flipped left to right: it starts at (206, 0) and its
            // arcs end at (0, 139).
            Figure.StartPoint = new Point(206, 0);
            // Add an arc.
            // The arc starts at the PathFigure.StartPoint value declared previously.
            ArcSegment myArchSegment = new ArcSegment();
            myArchSegment.Point = new Point(125, 70);
            myArchSegment.Size = new Size(150, 150);
            myArchSegment.RotationAngle = 0;
            myArchSegment.IsLargeArc = false;
            myArchSegment.SweepDirection = SweepDirection.Counterclockwise;
            myArchSegment.IsStroked = true;

            ArcSegment myArchSegment2 = new ArcSegment();
            myArchSegment2.Point = new Point(0, 139);
            myArchSegment2.Size = new Size(150, 150);
            myArchSegment2.RotationAngle = 0;
            myArchSegment2.IsLargeArc = false;
            myArchSegment2.SweepDirection = SweepDirection.Clockwise;
            myArchSegment2.IsStroked = true;

            LineSegment line = new LineSegment();
            line.Point = new Point(0, 0);
            line.IsStroked = false;

            LineSegment line2 = new LineSegment();
            line2.Point = new Point(206, 0);
            line2.IsStroked = false;

            // Call the Figure.Segments.Add() method to add
            // the segments to the Figure.
            Figure.Segments.Add(myArchSegment);
            Figure.Segments.Add(myArchSegment2);
            Figure.Segments.Add(line);
            Figure.Segments.Add(line2);
            // Create a PathGeometry.
            // Its PathGeometry.Figures property references the collection of PathFigures.
            PathGeometry myPathGeometry = new PathGeometry();
            // Call the PathGeometry.Figures.Add() method
            // to add the PathFigure to the PathGeometry.
            myPathGeometry.Figures.Add(Figure);


            // Assign the PathGeometry value to the Path.Data property.
            background.Data = myPathGeometry;
            background.Stroke = Brushes.Black;
            background.StrokeThickness = 2;
            background.Width = 206;
            background.Height = 180;
            background.VerticalAlignment = VerticalAlignment.Top;
            background.HorizontalAlignment = HorizontalAlignment.Left;
            background.Margin = new Thickness(-6, -6, -6, 0);
            page.Children.Add(background);

            Label textWindow = new Label();
            textWindow.Content = "Draw shape";
            textWindow.Foreground = Brushes.Black;
            textWindow.FontSize = 38;
            textWindow.VerticalAlignment = VerticalAlignment.Top;
            textWindow.HorizontalAlignment = HorizontalAlignment.Center;
            textWindow.Margin = new Thickness(0, 40, 0, 0);
            page.Children.Add(textWindow);

            shapePainter = new DrawShapeControl(this.pathToSave);
            shapePainter.VerticalAlignment = VerticalAlignment.Top;
            shapePainter.HorizontalAlignment = HorizontalAlignment.Center;
            shapePainter.Margin = new Thickness(0, 140, 0, 0);
            shapePainter.Width = 526;
            shapePainter.Height = 400;
            shapePainter.ShapeAdded += shapeAdded;
            shapePainter.ShapeChanged += shapeChanged;
            shapePainter.ShapeRemoved += shapeRemoved;
            page.Children.Add(shapePainter);

            return page;
        }

        /// <summary>
        /// Makes a layer button; Focusable false keeps keyboard focus where it was when the button
        /// is clicked.
        /// </summary>
        private Button createButton(Thickness margin, string content, RoutedEventHandler buttonClick)
        {
            Button button = new Button();
            button.Content = content;
            button.VerticalAlignment = VerticalAlignment.Top;
            button.HorizontalAlignment = HorizontalAlignment.Center;
            button.Margin = margin;
            button.Focusable = false;
            button.Background = Brushes.Lavender;
            button.Foreground = Brushes.Navy;
            button.Click += buttonClick;
            return button;
        }


        #region controling drawing
        /// <summary>
        /// Switches the shape tab to load mode. Unless already in it, it swaps grid visibility,
        /// saves the current page's shape shift and layer before taking the drawn shape off the
        /// board, and, if an image is already selected, puts a fresh copy of it back as the fixed
        /// point with that shift and layer.
        /// </summary>
        private void shapeWillBeLoaded(object sender, MouseButtonEventArgs e)
        {
            if (!isShapeDrawn)
                return;

            isShapeDrawn = false;
            drawShapeGrid.Visibility = Visibility.Hidden;
            loadShapeGrid.Visibility = Visibility.Visible;

            int page = swappingButtons.SelectedPage;
            // Shift and layer are read before removeFixedPoint, so the shape's placement survives
            // the switch and is reused below.
            design[page].ActualShift = imageAlignment.FixedPointShift;
            design[page].ActualZindex = imageAlignment.FixedPointLayer;
            imageAlignment.removeFixedPoint();

            // reverse runs on every page's AligningInfo, not only on the page the board shows.
            foreach (AligningInfo info in design)
            {
                info.reverse();
            }

            if (shapeLoader.SelectedImage != null)
            {
                Canvas holder = new Canvas();
                // The copy sits at offset (0, 0) inside a new Canvas, and the stored ActualShift
                // is passed both as the holder's position and as its shift.
                imageShapeCopy = new ClickableOnlyVisibleImage(shapeLoader.SelectedImage);
                imageShapeCopy.Width = shapeLoader.SelectedImage.Width;
                imageShapeCopy.Height = shapeLoader.SelectedImage.Height;
                holder.Children.Add(imageShapeCopy);
                Canvas.SetLeft(imageShapeCopy, 0);
                Canvas.SetTop(imageShapeCopy, 0);
                imageAlignment.setFixedPoint(holder, design[page].ActualShift, design[page].ActualShift, design[page].ActualZindex);
            }
        }
        /// <summary>
        /// The loaded image is gone, so the copy and the board's fixed point are dropped;
        /// imageShapeCopy stays null until another image is added.
        /// </summary>
        private void imageRemoved(object sender, ImageExhibitor.ImageEventArgs e)
        {
            imageShapeCopy = null;
            imageAlignment.removeFixedPoint();
        }
        /// <summary>
        /// Resizes the board's copy to the selected image's new size, passing (0, 0) as its
        /// position in the holder.
        /// </summary>
        private void imageChanged(object sender, ImageExhibitor.ImageEventArgs e)
        {
            imageAlignment.fixFixedPointByChange(imageShapeCopy, new Point(0, 0), shapeLoader.SelectedImage.Width, shapeLoader.SelectedImage.Height);
        }
        /// <summary>
        /// Puts a newly added image on the board as the fixed point with the current page's stored
        /// shift and layer, as the load branch of shapeWillBeLoaded does, without touching mode or
        /// visibility.
        /// </summary>
        private void imageAdded(object sender, ImageExhibitor.ImageEventArgs e)
        {
            int page = swappingButtons.SelectedPage;
            Canvas holder = new Canvas();
            imageShapeCopy = new ClickableOnlyVisibleImage(shapeLoader.SelectedImage);
            imageShapeCopy.Width = shapeLoader.SelectedImage.Width;
            imageShapeCopy.Height = shapeLoader.SelectedImage.Height;
            holder.Children.Add(imageShapeCopy);
            Canvas.SetLeft(imageShapeCopy, 0);
            Canvas.SetTop(imageShapeCopy, 0);
            imageAlignment.setFixedPoint(holder, design[page].ActualShift, design[page].ActualShift, design[page].ActualZindex);
        }
        /// <summary>
        /// Switches to draw mode, mirroring shapeWillBeLoaded. When drawn paths exist, the Canvas
        /// holding their board copies becomes the fixed point again at that canvas's own left and
        /// top, with the page's stored shift and layer. loadShape calls it with null arguments,
        /// which it does not read.
        /// </summary>
        private void shapeWillBeDrawn(object sender, MouseButtonEventArgs e)
        {
            if (isShapeDrawn)
                return;

            isShapeDrawn = true;
            drawShapeGrid.Visibility = Visibility.Visible;
            loadShapeGrid.Visibility = Visibility.Hidden;

            int page = swappingButtons.SelectedPage;
            design[page].ActualShift = imageAlignment.FixedPointShift;
            design[page].ActualZindex = imageAlignment.FixedPointLayer;
            imageAlignment.removeFixedPoint();

            foreach (AligningInfo info in design)
            {
                info.reverse();
            }

            if (copies.Count > 0)
            {
                // The parent Canvas of the first copy is taken as the holder of the drawn shape on
                // the board.
                Canvas shape = copies.Values.First().Parent as Canvas;
                imageAlignment.setFixedPoint(shape, new Point(Canvas.GetLeft(shape), Canvas.GetTop(shape)), design[page].ActualShift, design[page].ActualZindex);
            }
        }

        /// <summary>
        /// Removes the board copy paired with the painter's removed path, then drops the pair; the
        /// lookup needs the path to have been registered by shapeAdded.
        /// </summary>
        private void shapeRemoved(object sender, DrawShapeControl.ShapeEventArgs e)
        {
            Path original = e.ModifiedShape;
            Path copy = copies[original];
            imageAlignment.fixFixedPointByRemove(copy);
            copies.Remove(original);
        }
        /// <summary>
        /// Rebuilds the copy's geometry from the changed path's first figure start point and first
        /// segment, then moves and resizes it on the board to the original's canvas position and
        /// size.
        /// </summary>
        private void shapeChanged(object sender, DrawShapeControl.ShapeEventArgs e)
        {
            Path original = e.ModifiedShape;
            Path copy = copies[original];

            PathFigure figureOriginal = (original.Data as PathGeometry).Figures[0];
            PathFigure figure = new PathFigure();
            figure.StartPoint = figureOriginal.StartPoint;
            figure.Segments.Add(figureOriginal.Segments[0]);

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            copy.Data = geometry;

            Point originalPosition = new Point(Canvas.GetLeft(original), Canvas.GetTop(original));
            imageAlignment.fixFixedPointByChange(copy, originalPosition, original.Width, original.Height);
        }
        /// <summary>
        /// Registers a new drawn path: makeCopy stores its board copy, which is then added to the
        /// fixed point at the original's canvas position with the size makeCopy took from the
        /// original.
        /// </summary>
        private void shapeAdded(object sender, DrawShapeControl.ShapeEventArgs e)
        {
            Path original = e.ModifiedShape;
            makeCopy(original);
            Path copied = copies[original];
            Point originalPosition = new Point(Canvas.GetLeft(original), Canvas.GetTop(original));
            imageAlignment.fixFixedPointByAdd(copied, originalPosition, copied.Width, copied.Height);
        }

        /// <summary>
        /// Creates the board version of a drawn path with the same size and stroke thickness, a
        /// black stroke, and a geometry of the original's first figure start point and first
        /// segment only. Dictionary.Add throws if the same original is registered twice.
        /// </summary>
        private void makeCopy(Path original)
        {
            Path pathInformation = new Path();
            pathInformation.Width = original.Width;
            pathInformation.Height = original.Height;
            pathInformation.Stroke = Brushes.Black;
            pathInformation.StrokeThickness = original.StrokeThickness;

            PathFigure originalFigure = (original.Data as PathGeometry).Figures[0];
            PathFigure figure = new PathFigure();
            figure.StartPoint = originalFigure.StartPoint;
            figure.Segments.Add(originalFigure.Segments[0]);

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            pathInformation.Data = geometry;

            copies.Add(original, pathInformation);
        }
        #endregion
        #region button clicking
        /// <summary>
        /// Layer numbers used throughout: -2 bottom, 0 main, 2 top; the same numbers are matched
        /// against image Tags in swapAligningContent and actualizeDesign.
        /// </summary>
        private void addBottomPictureToAligningBoard(object sender, RoutedEventArgs e)
        {
            addPictureToAligningBoard(-2);
        }
        private void addMainPictureToAligningBoard(object sender, RoutedEventArgs e)
        {
            addPictureToAligningBoard(0);
        }
        private void addTopPictureToAligningBoard(object sender, RoutedEventArgs e)
        {
            addPictureToAligningBoard(2);
        }
        /// <summary>
        /// Lets the user pick one file and puts it on the board in the given layer. Bitmaps are
        /// decoded directly; SVG files are converted to XAML in a temporary file under pathToSave,
        /// read back as a DrawingGroup and shown through a DrawingImage. A failure while reading,
        /// including a failed conversion, shows one message and leaves the layer untouched.
        /// </summary>
        private void addPictureToAligningBoard(int zindex)
        {
            Stream file = null;
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.Multiselect = false; // allow just one file to be loaded
            openDialog.Filter = "All image files (*.png,*.jpg,*.jpeg,*.jpe,*.jfif,*.gif,*.tif,*.tiff," +
                "*.ico)|*.png;*.jpg;*.jpeg;*.jpe;*.jfif;*.gif;*.tif;*.tiff;*.ico|Vector image files (*.svg)|*.svg|All files (*.*)|*.*";

            // ShowDialog returns a nullable bool whose Value is true only when the user confirmed
            // a file.
            if (openDialog.ShowDialog().Value)
            {
                try
                {
                    // This stream only proves the file opens; decoding reopens the file by name,
                    // and this stream is closed in finally.
                    file = openDialog.OpenFile();
                    if (file != null)
                    {
                        ImageSource image;
                        // SVG is told apart by the last four characters of the file name, in any
                        // case, as the dialog's filter matches them.
                        if (!openDialog.FileName.Substring(openDialog.FileName.Length - 4).Equals(".svg", StringComparison.OrdinalIgnoreCase))
                        {
                            // Open document
                            var bitmapImage = new BitmapImage();
                            // The bitmap keeps this FileStream as StreamSource; saveShape and
                            // imageToPictureInfo later read its Name to copy the original file
                            // into Resources, so bitmap pictures must reach the board as a
                            // BitmapImage over a FileStream.
                            var stream = File.OpenRead(openDialog.FileName);
                            try
                            {
                                bitmapImage.BeginInit();
                                // OnLoad reads the whole bitmap at EndInit, so the file stream can
                                // be closed straight after, also when decoding fails.
                                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitmapImage.StreamSource = stream;
                                bitmapImage.EndInit();
                            }
                            finally { stream.Close(); }
                            image = bitmapImage;
                        }
                        else
                        {
                            // The converter is asked for XAML without the SharpVectors runtime and
                            // with text turned into geometry.
                            WpfDrawingSettings settings = new WpfDrawingSettings();
                            settings.IncludeRuntime = false;
                            settings.TextAsGeometry = true;
                            // The temporary XAML has a fixed name, is overwritten by each
                            // conversion and deleted after it loads.
                            String xamlPath = pathToSave + "/Temp_SignalEdit_loadedImage.xaml";
                            FileSvgConverter svgConverter = new FileSvgConverter(settings);
                            if (svgConverter.Convert(openDialog.FileName, xamlPath))
                            {
                                // DTD processing is turned off for the XAML being read, and
                                // the reader is closed before the file is deleted.
                                using (XmlTextReader reader = new XmlTextReader(xamlPath) { DtdProcessing = DtdProcessing.Prohibit })
                                {
                                    DrawingGroup drawingGroup = (DrawingGroup)XamlReader.Load(reader);
                                    image = new DrawingImage(drawingGroup);
                                }
                                File.Delete(xamlPath);
                            }
                            else { throw new FileFormatException(); }
                        }

                        Image picture = new Image();
                        picture.Source = image;
                        // The layer is emptied before the new picture goes in, so it replaces the
                        // layer's previous picture.
                        imageAlignment.removeLayer(zindex);
                        imageAlignment.addPicture(picture, zindex);                        
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("We are sorry, but image cannot be read. Please make sure, that you select image file.");
                }
                finally
                {
                    if (file != null)
                        file.Close();
                }
            }
        }


        /// <summary>
        /// This method saves content of aligning board to newly selected page of Swapper and loads content.
        /// </summary>
        /// <param name="sender">Swapping buttons, which are used to change page.</param>
        /// <param name="e">Information about new selected page and old selected page.</param>
        private void swapAligningContent(object sender, Swapper.PageChangedEventArgs e)
        {
            int old = e.OldPage; int actual = e.ActualPage;
            // Storing is skipped when old is not a valid index, for example negative or at or past
            // design.Count; the new page is still loaded.
            if (old >= 0 && old < design.Count)
            {
                design[old].ActualShift = imageAlignment.FixedPointShift;
                design[old].ActualZindex = imageAlignment.FixedPointLayer;
                // Layers are cleared first so a layer emptied on the board is stored as null, then
                // refilled from the board's images by their int Tag: -2 bottom, 0 main, 2 top.
                // Images with a null Tag or another number are not stored.
                design[old].BottomImage = null;
                design[old].MainImage = null;
                design[old].TopImage = null;
                Image[] images = imageAlignment.getImages();
                foreach (Image im in images)
                {
                    if (im.Tag != null)
                    {
                        if ((int)im.Tag == -2)
                            design[old].BottomImage = im;
                        else if ((int)im.Tag == 0)
                            design[old].MainImage = im;
                        else if ((int)im.Tag == 2)
                            design[old].TopImage = im;
                    }
                }
            }
            

            // All three layers are emptied before the new page goes on, and the board's shape
            // shift and layer come from the page. The stored Image objects are reused with their
            // own size and canvas position.
            imageAlignment.removeLayer(-2);
            imageAlignment.removeLayer(0);
            imageAlignment.removeLayer(2);
            // actual is not range-checked, so design needs an entry for every page the Swapper can
            // select.
            AligningInfo toSet = design[actual];
            imageAlignment.FixedPointShift = toSet.ActualShift;
            imageAlignment.FixedPointLayer = toSet.ActualZindex;

            if (toSet.BottomImage != null)
                imageAlignment.addPicture(toSet.BottomImage, -2, toSet.BottomImage.Width, toSet.BottomImage.Height, new Point(Canvas.GetLeft(toSet.BottomImage), Canvas.GetTop(toSet.BottomImage)));
            if (toSet.MainImage != null)
                imageAlignment.addPicture(toSet.MainImage, 0, toSet.MainImage.Width, toSet.MainImage.Height, new Point(Canvas.GetLeft(toSet.MainImage), Canvas.GetTop(toSet.MainImage)));
            if (toSet.TopImage != null)
                imageAlignment.addPicture(toSet.TopImage, 2, toSet.TopImage.Width, toSet.TopImage.Height, new Point(Canvas.GetLeft(toSet.TopImage), Canvas.GetTop(toSet.TopImage)));

        }
        /// <summary>
        /// Grows design and the Swapper together, keeping one AligningInfo per page.
        /// </summary>
        private void addNewAligningContent(object sender, MouseButtonEventArgs e)
        {
            design.Add(new AligningInfo());
            swappingButtons.addButton();
        }
        /// <summary>
        /// Removes the selected page from design and from the Swapper but never the last remaining
        /// page; with one page the click does nothing.
        /// </summary>
        private void removeActualAligningContent(object sender, MouseButtonEventArgs e)
        {
            int page = swappingButtons.SelectedPage;
            if (design.Count > 1)
            {
                design.RemoveAt(page);
                swappingButtons.removeActualButton();
            }
        }

        #endregion
        #endregion

        #region implemented abstract methods
        /// <summary>
        /// This method creates editor's part of visual for this editor.
        /// </summary>
        /// <returns>Returns an array of Framework elements which represents the editor.</returns>
        protected override TabItem[] getLocalEditorScreens()
        {
            // The editor's own tabs in order; createFirstScreen creates id, and createThirdScreen
            // creates the board, the Swapper and design[0], which later handlers, save and load
            // rely on.
            TabItem[] screens = new TabItem[3];
            screens[0] = createFirstScreen();
            screens[1] = createSecondScreen();
            screens[2] = createThirdScreen();
            return screens;
        }

        /// <summary>
        /// This method saves current editor settings.
        /// </summary>
        protected override string save()
        {
            // An empty package name falls back to userData, the field's default, before it becomes
            // part of the folder path.
            if (this.episode.Value.Equals(string.Empty))
                this.episode.Value = "userData";

            this.relativeSavePath = @"\" + this.episode.Value + @"\" + this.id.Value;

            // An existing Resources folder is renamed to Resources2, deleting a leftover
            // Resources2 first, so the new Resources can be filled while the old files stay
            // readable; saveShape and imageToPictureInfo redirect source paths into Resources2 for
            // this.
            if (Directory.Exists(pathToSave + relativeSavePath + @"\Resources"))
            {
                if (Directory.Exists(pathToSave + relativeSavePath + @"\Resources2")) Directory.Delete(pathToSave + relativeSavePath + @"\Resources2", true);
                Directory.Move(pathToSave + relativeSavePath + @"\Resources", pathToSave + relativeSavePath + @"\Resources2");
            }

            Directory.CreateDirectory(pathToSave + relativeSavePath + @"\Resources");

            Stream fs = null;
            bool saved = false;
            try
            {   
                // returnGMT copies pictures into Resources and, on failure, shows its own message
                // and returns null; null ends the save with null and finally restores the folders.
                IOGrafic gmt = returnGMT();
                if (gmt == null)
                    return null;

                // The graphic part is written as XAML to id.edit; the logic from returnMT goes
                // through BinaryFormatter to id.logic, FileMode.Create replacing any earlier file.
                System.Xaml.XamlServices.Save(pathToSave + relativeSavePath + @"\" + this.id.Value + ".edit",gmt);

                MachineLogicWrapper mt = returnMT(this.episode.Value);
                fs = new FileStream(this.pathToSave + relativeSavePath + @"\" + this.id.Value + ".logic", FileMode.Create);
                IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(fs, mt);

                saved = true;
                // Success returns the full folder path; the catch turns every exception into null.
                return this.pathToSave + relativeSavePath;
            }
            catch { return null; }
            finally
            {
                if (fs != null)
                    fs.Close();
                // If saving failed, the new Resources is dropped and the old folder restored; if
                // it succeeded, the backup is dropped. Either way only one Resources folder
                // remains.
                if (!saved && Directory.Exists(pathToSave + relativeSavePath + @"\Resources2"))
                    Directory.Delete(pathToSave + relativeSavePath + @"\Resources", true);
                if (!Directory.Exists(pathToSave + relativeSavePath + @"\Resources") && Directory.Exists(pathToSave + relativeSavePath + @"\Resources2"))
                    Directory.Move(pathToSave + relativeSavePath + @"\Resources2", pathToSave + relativeSavePath + @"\Resources");
                else if (Directory.Exists(pathToSave + relativeSavePath + @"\Resources") && Directory.Exists(pathToSave + relativeSavePath + @"\Resources2"))
                    Directory.Delete(pathToSave + relativeSavePath + @"\Resources2", true);
            }
        }

        /// <summary>
        /// This method loads editor's content from files.
        /// </summary>
        /// <param name="graphic">Information with graphic and general informations about machine.</param>
        public override void load(IOGrafic graphic, MachineLogicWrapper MT)
        {
            // Form values are taken from the graphic first, then the shape and pages are rebuilt;
            // if that throws, the message is shown and exit is called. Package and id come from
            // the logic wrapper afterwards in every case, id needing createFirstScreen to have
            // run, and the first additional editor gets only the logic, with null for the graphic.
            this.password.Value = graphic.Password;
            this.description.Value = graphic.Description;
            this.isStatic.Value = graphic.IsStatic;
            this.isVisibleAtStart.Value = graphic.IsVisibleAtStart;
            this.name.Value = graphic.Name;
            this.weight.Value = graphic.Weight;
            try
            {
                loadShape(graphic);
                loadVisual(graphic);
            }
            catch (Exception e)
            {
                MessageBox.Show("This machine can't be load - " + e.Message);
                exit(this, new RoutedEventArgs(Mouse.MouseDownEvent));
            }
            this.episode.Value = MT.Episode;
            this.id.Value = MT.MachineID;
            this.editorsOfAdditionalParts[0].load(null, MT);
        }

        /// <summary>
        /// This method creates abstract machine logic.
        /// </summary>
        /// <param name="episode">Episode, in which it'll be machine saved.</param>
        /// <returns>Returns abstract machine logic.</returns>
        public override MachineLogicWrapper returnMT(string episode)
        {
            // The logic comes from the first additional editor, or null when there is none; it is
            // stamped with this editor's id so the .logic and .edit files carry the same machine
            // id.
            if (this.editorsOfAdditionalParts.Length == 0)
                return null;
            MachineLogicWrapper result = this.editorsOfAdditionalParts[0].returnMT(episode);
            result.MachineID = id.Value;
            return result;
        }
        /// <summary>
        /// This method creates graphic io from selected preferences.
        /// </summary>
        /// <returns>Returns graphic io with information about graphic and general information about a machine.</returns>
        public override IOGrafic returnGMT()
        {
            // Copies the form values into a new IOGrafic, then fills Body and Visual; saveShape
            // and saveVisual copy files into Resources, so relativeSavePath must already be set by
            // save. Any exception from them is shown in a message box and yields null.
            IOGrafic graphic = new IOGrafic();
            graphic.Id = this.id.Value;
            graphic.Password = this.password.Value;
            graphic.Name = this.name.Value;
            graphic.Description = this.description.Value;
            graphic.IsStatic = this.isStatic.Value;
            graphic.IsVisibleAtStart = this.isVisibleAtStart.Value;
            graphic.Weight = this.weight.Value;

            try
            {
                saveShape(ref graphic);
                saveVisual(ref graphic);

                return graphic;
            }
            catch (Exception e)
            {
                MessageBox.Show("This machine can't be saved - " + e.Message);
                return null;
            }
        }

        protected override FrameworkElement getVisual()
        {
            // An existing base machine supplies the visual; otherwise the board's visible page is
            // written into design and a ThreePictures is built from design[0].
            if (baseMachine != null)
            {
                return (baseMachine.Visual as FrameworkElement);
            }
            else
            {
                // creating and setting basemachine
                // the first page must be selected at the time because it is showed always
                actualizeDesign();
                // create machine with 3 pictures
                return new ThreePictures(design[0]);
            }
        }
        #endregion
        #region loading and saving parts of graphics
        /// <summary>
        /// Writes the board's visible page into its design entry as swapAligningContent stores the
        /// page being left: the shape's shift and layer, then the three layers by Tag. An
        /// out-of-range page is ignored.
        /// </summary>
        private void actualizeDesign()
        {
            int page = swappingButtons.SelectedPage;
            if (page >= 0 && page < design.Count)
            {
                design[page].ActualShift = imageAlignment.FixedPointShift;
                design[page].ActualZindex = imageAlignment.FixedPointLayer;
                design[page].BottomImage = null;
                design[page].MainImage = null;
                design[page].TopImage = null;
                Image[] images = imageAlignment.getImages();
                foreach (Image im in images)
                {
                    if (im.Tag != null)
                    {
                        if ((int)im.Tag == -2)
                            design[page].BottomImage = im;
                        else if ((int)im.Tag == 0)
                            design[page].MainImage = im;
                        else if ((int)im.Tag == 2)
                            design[page].TopImage = im;
                    }
                }
            }
        }
        /// <summary>
        /// This method creates shape graphic
        /// </summary>
        private void saveShape(ref IOGrafic toSave)
        {

            // Draw mode saves each path's first figure and first segment as a LineShape or
            // ArcShape with its canvas position; zero-length segments are skipped before their
            // position is added, so the two arrays stay in step.
            if (this.isShapeDrawn)
            {
                // saving graphic
                Path[] complexShape = this.shapePainter.ComplexShape;
                List<GraphicIO.Shape> shapes = new List<GraphicIO.Shape>();
                List<Point> positions = new List<Point>();
                for (int i = 0; i < complexShape.Length; i++)
                {
                    PathFigure pf = (complexShape[i].Data as PathGeometry).Figures[0];
                    if (pf.Segments[0] is LineSegment)
                    {
                        if (pf.StartPoint.X == (pf.Segments[0] as LineSegment).Point.X
                            && pf.StartPoint.Y == (pf.Segments[0] as LineSegment).Point.Y)
                            continue;
                        shapes.Add(new LineShape(new Point(pf.StartPoint.X, pf.StartPoint.Y), new Point((pf.Segments[0] as LineSegment).Point.X, (pf.Segments[0] as LineSegment).Point.Y)));
                    }
                    else if (pf.Segments[0] is ArcSegment)
                    {
                        ArcSegment seg = pf.Segments[0] as ArcSegment;
                        if (pf.StartPoint.X == seg.Point.X
                            && pf.StartPoint.Y == seg.Point.Y)
                            continue;
                        // For an arc, k is the chord length and b the radius from the segment's
                        // Size, raised to at least k/2 so the square root stays real; m = b -
                        // sqrt(b*b - k*k/4) is the arc's height over the chord, rounded to two
                        // decimals. Example: chord 8 and radius 5 give m = 5 - 3 = 2.
                        double k = Math.Sqrt((seg.Point.X - pf.StartPoint.X) * (seg.Point.X - pf.StartPoint.X) + (seg.Point.Y - pf.StartPoint.Y) * (seg.Point.Y - pf.StartPoint.Y));
                        double b = seg.Size.Width;
                        if (b < k / 2)
                            b = k / 2;
                        double m = Math.Round(b - Math.Sqrt(b * b - k * k / 4), 2);
                        shapes.Add(new ArcShape(new Point(pf.StartPoint.X, pf.StartPoint.Y), new Point((pf.Segments[0] as ArcSegment).Point.X, (pf.Segments[0] as ArcSegment).Point.Y), m));
                    }
                    else
                    {
                        // Any other segment type aborts the save, and returnGMT shows this
                        // message.
                        throw new Exception("Shape of body must be defined by arces and lines.");
                    }
                    positions.Add(new Point(Canvas.GetLeft(complexShape[i]), Canvas.GetTop(complexShape[i])));
                }
                toSave.Body = new ComplexShape(shapes.ToArray(), positions.ToArray());
            }
            else if (this.shapeLoader.SelectedImage != null)
            {
                // saving image
                Image image = new Image();
                // Image mode: a bitmap file is copied to Resources as shape plus its own
                // extension, and a vector image is written as XAML of a new Image with the
                // selected size. With neither a drawing nor a selected image, Body is null.
                image.Source = this.shapeLoader.SelectedImage.Source;
                if (image.Source is BitmapSource)
                {
                    String savePath = this.pathToSave + this.relativeSavePath + @"\Resources";
                    // The source file path comes from the FileStream behind the BitmapImage, set
                    // when the image was decoded.
                    string previousPath = (((image.Source as System.Windows.Media.Imaging.BitmapImage).StreamSource) as FileStream).Name;

                    // A path inside the current Resources folder refers to files save has just
                    // moved to Resources2, so 2 is inserted right after the folder name. Example:
                    // ...\Resources\shape.png becomes ...\Resources2\shape.png.
                    if (previousPath.Substring(0, Math.Min(savePath.Length, previousPath.Length)).Equals(savePath))
                    {
                        previousPath = previousPath.Insert(savePath.Length, "2");
                    }

                    // The extension is everything from the last dot, such as .png; File.Copy
                    // overwrites an existing target.
                    string suffix = previousPath.Substring(previousPath.LastIndexOf('.'));
                    File.Copy(previousPath, savePath + @"\shape" + suffix, true);
                    // Body keeps the path relative to pathToSave, which loadShape puts back in
                    // front when reading it.
                    toSave.Body = new BitmapImageShape(this.relativeSavePath + @"\Resources\shape" + suffix, this.shapeLoader.SelectedImage.Width, this.shapeLoader.SelectedImage.Height);
                }
                else if (image.Source is DrawingImage)
                {
                    image.Width = this.shapeLoader.SelectedImage.Width;
                    image.Height = this.shapeLoader.SelectedImage.Height;
                    // The XAML file holds a whole Image element, which loadShape reads back as an
                    // Image.
                    System.Xaml.XamlServices.Save(pathToSave + relativeSavePath + @"\Resources\shape.xaml", image);
                    toSave.Body = new VectorImageShape(this.relativeSavePath + @"\Resources\shape.xaml");
                }
                else
                {
                    throw new Exception("Shape picture must be bitmap or .svg file.");
                }
            }
            else
            {
                toSave.Body = null;
            }


        }
        private void saveVisual(ref IOGrafic toSave)
        {
            // The visible page is written into design first so the saved pages include the board's
            // latest state.
            actualizeDesign();
            Design[] arrayOfDesign = new Design[design.Count];
            for (int i = 0; i < design.Count; i++)
            {
                // Layer files are named by layer and page index, such as main_2 for the main
                // picture of page 2, plus an extension.
                PictureInfo bottom = imageToPictureInfo(design[i].BottomImage, "bottom_" + i);
                PictureInfo main = imageToPictureInfo(design[i].MainImage, "main_" + i);
                PictureInfo top = imageToPictureInfo(design[i].TopImage, "top_" + i);

                // For a drawn body the shape position is stored offset by the body's smallest left
                // and top positions; loadVisual subtracts the same offset. Example: shift (10, 20)
                // with minimums (30, 40) is saved as (40, 60).
                Point relativeToBody = new Point(0, 0);
                if (toSave.Body is ComplexShape)
                {
                    relativeToBody.X = (toSave.Body as ComplexShape).getMinLeftPosition();
                    relativeToBody.Y = (toSave.Body as ComplexShape).getMinTopPosition();
                }

                arrayOfDesign[i] = new Design(bottom, main, top, new Point(design[i].ActualShift.X + relativeToBody.X, design[i].ActualShift.Y + relativeToBody.Y));
                arrayOfDesign[i].ShapeLayer = design[i].ActualZindex;
            }
            toSave.Visual = arrayOfDesign;
        }
        /// <summary>
        /// Rebuilds the body: a ComplexShape recreates one Path per line or arc at its stored
        /// position, a bitmap is decoded from pathToSave plus its relative path, and a vector XAML
        /// file is loaded as an Image; both images are passed to shapeLoader.addImage.
        /// </summary>
        private void loadShape(IOGrafic toLoad)
        {
            if (toLoad.Body is ComplexShape)
            {
                // Draw mode is switched on first, so isShapeDrawn is true and a later save stores
                // this body as drawn paths.
                this.shapeWillBeDrawn(null, null);
                ComplexShape body = toLoad.Body as ComplexShape;
                List<Path> paths = new List<Path>();
                for (int i = 0; i < body.Patterns.Length; i++)
                {
                    Path pathInformation = new Path();
                    PathFigure figure = new PathFigure();
                    double width, height;
                    if (body.Patterns[i] is LineShape)
                    {
                        LineShape ls = (LineShape)body.Patterns[i];
                        figure.StartPoint = new Point(ls.First.X, ls.First.Y);
                        figure.Segments.Add(new LineSegment(new Point(ls.Second.X, ls.Second.Y), true));
                        // Path size is the segment's extent plus 2, room for the stroke thickness
                        // of 2 set below; a line from (0, 0) to (10, 4) gets 12 by 6.
                        width = Math.Abs(ls.First.X - ls.Second.X) + 2;
                        height = Math.Abs(ls.First.Y - ls.Second.Y) + 2;
                    }
                    else if (body.Patterns[i] is ArcShape)
                    {
                        ArcShape arc = body.Patterns[i] as ArcShape;
                        figure.StartPoint = new Point(arc.First.X, arc.First.Y);
                        double distance = Math.Sqrt((arc.First.X - arc.Second.X) * (arc.First.X - arc.Second.X) + (arc.First.Y - arc.Second.Y) * (arc.First.Y - arc.Second.Y));
                        // The radius follows from stored height h and chord d as r = h/2 +
                        // d*d/(8h), the inverse of saveShape's height. Example: h = 2 and d = 8
                        // give 1 + 64/16 = 5.
                        double radius = ((arc.Height / 2) + ((distance * distance) / (8 * arc.Height)));
                        figure.Segments.Add(new ArcSegment(new Point(arc.Second.X, arc.Second.Y), new Size(radius, radius), 0, false, SweepDirection.Clockwise, true));
                        // The path's box size comes from computeTargetArcWidthAndHeight, plus 2
                        // for the stroke.
                        Point size = this.computeTargetArcWidthAndHeight(figure.StartPoint, ((ArcSegment)figure.Segments[0]).Point, arc.Height);
                        width = size.X + 2;
                        height = size.Y + 2;
                    }
                    else
                    {
                        // Unknown pattern types are skipped; PositionsInEditor is still indexed by
                        // i, so positions stay matched to their patterns.
                        continue;
                    }

                    PathGeometry geometryOfPath = new PathGeometry();
                    geometryOfPath.Figures.Add(figure);
                    pathInformation.Data = geometryOfPath;
                    pathInformation.Width = width;
                    pathInformation.Height = height;
                    pathInformation.StrokeThickness = 2;
                    Canvas.SetLeft(pathInformation, body.PositionsInEditor[i].X);
                    Canvas.SetTop(pathInformation, body.PositionsInEditor[i].Y);
                    paths.Add(pathInformation);
                }
                this.shapePainter.ComplexShape = paths.ToArray();
            }
            else if (toLoad.Body is BitmapImageShape)
            {
                String picturePath = (toLoad.Body as BitmapImageShape).Path;
                Image picture = new Image();
                picture.Width = (toLoad.Body as BitmapImageShape).Width;
                picture.Height = (toLoad.Body as BitmapImageShape).Height;

                var bitmapImage = new BitmapImage();
                // OnLoad with the stream closed right after matches addPictureToAligningBoard and
                // keeps the FileStream as StreamSource, so a later save can find the file by name.
                var stream = File.OpenRead(pathToSave + picturePath);
                try
                {
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                }
                finally { stream.Close(); }
                picture.Source = bitmapImage;

                // The image goes in through addImage; isShapeDrawn is not changed in this branch.
                this.shapeLoader.addImage(picture);
            }
            else if (toLoad.Body is VectorImageShape)
            {
                String picturePath = (toLoad.Body as VectorImageShape).Path;
                // Vector shapes are read back as the Image XAML written by saveShape; the reader is
                // closed, so a later save can move the Resources folder.
                using (XmlTextReader reader = new XmlTextReader(pathToSave + picturePath) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    Image picture = (Image)XamlReader.Load(reader);
                    this.shapeLoader.addImage(picture);
                }
            }
        }
        /// <summary>
        /// Recreates every stored page: the Swapper gains pages until it has one for each stored
        /// design, then each page's pictures, shape layer and shift are set in design, and the
        /// board's shift, layer and pictures are set from that page in turn.
        /// </summary>
        private void loadVisual(IOGrafic toLoad)
        {
            for (int i = 0; i < toLoad.Visual.Length; i++)
            {
                if (this.swappingButtons.count <= i)
                {
                    this.addNewAligningContent(null, null);
                }

                this.design[i].BottomImage = pictureInfoToImage(toLoad.Visual[i].BottomPicture);
                this.design[i].MainImage = pictureInfoToImage(toLoad.Visual[i].MainPicture);
                this.design[i].TopImage = pictureInfoToImage(toLoad.Visual[i].TopPicture);
                this.design[i].ActualZindex = toLoad.Visual[i].ShapeLayer;

                Point relativeToBody = new Point(0, 0);
                if (toLoad.Body is ComplexShape)
                {
                    relativeToBody.X = (toLoad.Body as ComplexShape).getMinLeftPosition();
                    relativeToBody.Y = (toLoad.Body as ComplexShape).getMinTopPosition();
                }
                // Subtracts the offset saveVisual added, giving the shift back relative to the
                // board.
                this.design[i].ActualShift = new Point(toLoad.Visual[i].ShapePosition.X - relativeToBody.X, toLoad.Visual[i].ShapePosition.Y - relativeToBody.Y);

                AligningInfo toSet = design[i];
                imageAlignment.FixedPointShift = toSet.ActualShift;
                imageAlignment.FixedPointLayer = toSet.ActualZindex;

                if (toSet.BottomImage != null)
                    imageAlignment.addPicture(toSet.BottomImage, -2, toSet.BottomImage.Width, toSet.BottomImage.Height, new Point(Canvas.GetLeft(toSet.BottomImage), Canvas.GetTop(toSet.BottomImage)));
                if (toSet.MainImage != null)
                    imageAlignment.addPicture(toSet.MainImage, 0, toSet.MainImage.Width, toSet.MainImage.Height, new Point(Canvas.GetLeft(toSet.MainImage), Canvas.GetTop(toSet.MainImage)));
                if (toSet.TopImage != null)
                    imageAlignment.addPicture(toSet.TopImage, 2, toSet.TopImage.Width, toSet.TopImage.Height, new Point(Canvas.GetLeft(toSet.TopImage), Canvas.GetTop(toSet.TopImage)));

            }
        }
        /// <summary>
        /// Turns one layer picture into a stored description; null gives null for an empty layer. A
        /// bitmap's source file is copied into Resources as name plus extension and described by
        /// relative path, canvas position and size; a DrawingImage is written as XAML and described
        /// by path and position.
        /// </summary>
        private PictureInfo imageToPictureInfo(Image imageToSave, String name)
        {
            if (imageToSave == null)
                return null;

            if (imageToSave.Source is BitmapSource)
            {
                String savePath = this.pathToSave + this.relativeSavePath + @"\Resources";
                string previousPath = (((imageToSave.Source as System.Windows.Media.Imaging.BitmapImage).StreamSource) as FileStream).Name;
                // Same Resources to Resources2 redirect as in saveShape, since a page's pictures
                // may have been loaded from the folder save has just renamed.
                if (previousPath.Substring(0, Math.Min(previousPath.Length, savePath.Length)).Equals(savePath))
                {
                    previousPath = previousPath.Insert(savePath.Length, "2");
                }
                string suffix = previousPath.Substring(previousPath.LastIndexOf('.'));
                File.Copy(previousPath, savePath + @"\" + name + suffix, true);
                return new BitmapPictureInfo(this.relativeSavePath + @"\Resources\" + name + suffix, new Point(Canvas.GetLeft(imageToSave), Canvas.GetTop(imageToSave)), imageToSave.Width, imageToSave.Height);
            }
            else if (imageToSave.Source is DrawingImage)
            {
                Image imageWithSourceOnly = new Image();
                imageWithSourceOnly.Source = imageToSave.Source;
                imageWithSourceOnly.Width = imageToSave.Width;
                imageWithSourceOnly.Height = imageToSave.Height;
                // Only source and size are written, so the canvas position set on the board stays
                // out of the XAML and goes into the VectorPictureInfo instead.
                System.Xaml.XamlServices.Save(this.pathToSave + this.relativeSavePath + @"\Resources\" + name + ".xaml", imageWithSourceOnly);
                return new VectorPictureInfo(this.relativeSavePath + @"\Resources\" + name + ".xaml", new Point(Canvas.GetLeft(imageToSave), Canvas.GetTop(imageToSave)));
            }
            else
            {
                throw new Exception("Every picture must be bitmap or .svg file.");
            }
        }
        /// <summary>
        /// Inverse of imageToPictureInfo: a bitmap is decoded from pathToSave plus the relative
        /// path and gets its saved size and position; a vector picture is loaded from XAML that
        /// carries its size, so only its position is set. null or any other type gives null, so
        /// empty layers stay empty.
        /// </summary>
        private Image pictureInfoToImage(PictureInfo imageToLoad)
        {
            Image picture;
            if (imageToLoad is BitmapPictureInfo)
            {
                BitmapPictureInfo info = (BitmapPictureInfo)imageToLoad;
                picture = new Image();

                var bitmapImage = new BitmapImage();
                var stream = File.OpenRead(pathToSave + info.PicturePath);
                try
                {
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                }
                finally { stream.Close(); }
                picture.Source = bitmapImage;
                picture.Width = info.PictureWidth;
                picture.Height = info.PictureHeight;
                Canvas.SetLeft(picture, info.PicturePosition.X);
                Canvas.SetTop(picture, info.PicturePosition.Y);
            }
            else if (imageToLoad is VectorPictureInfo)
            {
                VectorPictureInfo info = (VectorPictureInfo)imageToLoad;
                using (XmlTextReader reader = new XmlTextReader(pathToSave + info.PicturePath) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    picture = (Image)XamlReader.Load(reader);
                }
                Canvas.SetLeft(picture, info.PicturePosition.X);
                Canvas.SetTop(picture, info.PicturePosition.Y);
            }
            else
            {
                return null;
            }
            return picture;
        }
        #endregion

        #region help methods
        /// <summary>
        /// This method computes target width and hight to show arc with given height.
        /// </summary>
        /// <param name="X">First point of arc.</param>
        /// <param name="Y">Second point of arc.</param>
        /// <param name="arcHeight">Height of arc in saved format.</param>
        private Point computeTargetArcWidthAndHeight(Point X, Point Y, double arcHeight)
        {
            // result
            double x, y;
            // distance of X and Y divided by 2
            double distanceY = Math.Sqrt((X.X - Y.X) * (X.X - Y.X) + (X.Y - Y.Y) * (X.Y - Y.Y)) / 2;
            // middle point between X and Y
            Point middle = new Point(Math.Min(X.X, Y.X) + Math.Abs((X.X - Y.X) / 2), Math.Min(X.Y, Y.Y) + Math.Abs((X.Y - Y.Y) / 2));
            // distance between X and middle
            double distanceX = Math.Abs(X.Y - middle.Y);
            // angle between distanceX and distanceY axes
            double alfa = Math.Asin(distanceX / distanceY);
            // rest of 90 angle
            double beta = Math.PI / 2 - alfa;
            // transposition matrix of alfa and beta
            double tAlfa = alfa / (Math.PI / 2) * arcHeight + beta / (Math.PI / 2) * distanceY;
            // tAlfa and tBeta blend the arc height and half the chord by the chord's angle alfa: a
            // horizontal chord gives tAlfa equal to half the chord and tBeta equal to the arc
            // height, a vertical chord the reverse.
            double tBeta = beta / (Math.PI / 2) * arcHeight + alfa / (Math.PI / 2) * distanceY;

            // Each branch takes, per axis, the larger of the chord's extent and the distance from
            // the midpoint to one end plus the blended bulge. Example: (0, 0) to (8, 0) with
            // height 2 gives half chord 4, alfa 0, tAlfa 4 and tBeta 2; since X.Y equals Y.Y the
            // first inner else applies, giving x = max(8, 4 + 4) = 8 and y = max(0, 0 + 2) = 2.
            if (X.X < Y.X)
            {
                if (X.Y < Y.Y)
                {
                    x = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(middle.X - X.X) + tAlfa);
                    y = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(middle.Y - Y.Y) + tBeta);
                }
                else
                {
                    x = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(middle.X - Y.X) + tAlfa);
                    y = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(middle.Y - X.Y) + tBeta);
                }
            }
            else //X.X >= Y.X
            {
                if (X.Y < Y.Y)
                {
                    x = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(middle.X - Y.X) + tAlfa);
                    y = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(middle.Y - X.Y) + tBeta);
                }
                else
                {
                    x = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(middle.X - X.X) + tAlfa);
                    y = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(middle.Y - Y.Y) + tBeta);
                }
            }

            // loadShape adds 2 to each value, so the arc in the example gets a 10 by 4 path.
            return new Point(x, y);
        }
        #endregion
    }
}
