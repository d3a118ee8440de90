/*
 * Lets the user recolor a set of signal shapes on a zoomable, drag-pannable canvas and then write
 * the chosen brushes back to the signals. run hides the host grid's other children, adds this
 * control, and clones each incoming shape through a XAML round-trip. Each original is paired with
 * its clone in a RealSignalWrapper, so editing never touches the originals. Hovering a shape lets
 * a click select it; the solid and gradient setter panels build a brush that
 * setColorToSelectedShape paints on the selected clone. OK copies each clone's color, or null when
 * unset, back to its signal and restores the host; KO restores the host without copying.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using LocationSetter;
using Xceed.Wpf.Toolkit;
using RangeSlider;

namespace SignalColor {
    public partial class SignalColorSetter : UserControl {
        /// <summary>
        /// Built in load and placed in viewBox; run clears and refills it on every call.
        /// </summary>
        private Canvas drawingCanvas;

        /// <summary>
        /// The "No Color" radio button, whose checked state mirrors whether the selected shape
        /// lacks a color; checking it runs deleteColor.
        /// </summary>
        private RadioButton nullIndicator;
        /// <summary>
        /// Last pointer position during a pan, in scrollViewer coordinates; null when no pan is
        /// active, which makes moveScrollBar do nothing.
        /// </summary>
        private Point? lastDragPoint;
        /// <summary>
        /// Midpoint of the fixed 1050 x 700 canvas, so (525, 350).
        /// </summary>
        private Point center;
        /// <summary>
        /// Translucent gray painted on shapes without a color so they stay visible; it is display
        /// only, because getColor returns null for unset shapes rather than this brush.
        /// </summary>
        private Brush nullBrush;
        /// <summary>
        /// Holds one entry per incoming signal, in the same order as alreadyCreatedSignals.
        /// </summary>
        private RealSignalWrapper[] signalsToModify;
        /// <summary>
        /// The clone currently selected, or null when none; color changes are ignored while null.
        /// </summary>
        private Shape selectedShape;
        /// <summary>
        /// Outline drawn over the selected shape; it must be re-added in run because Children.Clear
        /// removes it.
        /// </summary>
        private Rectangle activeShapeBackground;
        /// <summary>
        /// Counter that decides when captureScrollBar is re-attached. It starts at 0. Entering a
        /// shape or starting a pan subtracts 1, and leaving or ending a pan adds 1. unfocusShape
        /// re-attaches only at -1. Example: hovering alone goes 0 to -1, then leaving re-attaches
        /// and returns to 0. During a pan the counter is -1; entering a shape makes it -2; leaving
        /// sees -2, skips re-attaching, and goes to -1; release then re-attaches and returns to 0.
        /// </summary>
        private int scrollBarCapcured;

        /// <summary>
        /// alreadyCreatedSignals must not be null because its Length is read; a null parent makes
        /// the call return without changes.
        /// </summary>
        public void run(Grid parent, FrameworkElement visibleOfMachine, SignalShape[] alreadyCreatedSignals) {
            if (parent == null) {
                return;
            }
            // Every child is hidden so only this control shows; OK and KO later set every child
            // back to Visible.
            foreach(FrameworkElement ele in parent.Children) {
                ele.Visibility = Visibility.Hidden;
            }

            // A WPF element can have only one parent, so the control is detached from its current
            // Grid before being added to the new one.
            if (this.Parent == null) {
                parent.Children.Add(this);
            } else {
                ((Grid)this.Parent).Children.Remove(this);
                parent.Children.Add(this);
            }

            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Margin = new Thickness(0);
            Visibility = Visibility.Visible;
            
            // Clear drops the previous session's clones and outline, so the outline is added back
            // first.
            drawingCanvas.Children.Clear();
            drawingCanvas.Children.Add(activeShapeBackground);
            activeShapeBackground.Visibility = Visibility.Hidden;

            // Centers the machine visual on the canvas, for example a width of 200 gives a left of
            // 525 - 100 = 425.
            if (visibleOfMachine != null) {
                drawingCanvas.Children.Add(visibleOfMachine);
                Canvas.SetLeft(visibleOfMachine, drawingCanvas.Width / 2 - visibleOfMachine.Width / 2);
                Canvas.SetTop(visibleOfMachine, drawingCanvas.Height / 2 - visibleOfMachine.Height / 2);
            }

            // Each slot i pairs input signal i with the clone made in the same pass.
            signalsToModify = new RealSignalWrapper[alreadyCreatedSignals.Length];
            for (int i = 0; i < alreadyCreatedSignals.Length; i++) {
                // clone element (geometry of shapes, stepbackground and machine are shared between elements if they're not cloned)
                    String xamlShape = XamlWriter.Save(alreadyCreatedSignals[i].shape);
                    // Loading the saved markup yields a new Shape with its own geometry. If it
                    // reports a Canvas parent it is removed from it, because Add throws for an
                    // element that already has a parent.
                    Shape clonedShape = (Shape)XamlReader.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(xamlShape)));
                    if(clonedShape.Parent != null) {
                        ((Canvas)clonedShape.Parent).Children.Remove(clonedShape);
                    }
                    drawingCanvas.Children.Add(clonedShape);


                // Forces full opacity so the clone is shown solid whatever the original's opacity
                // was.
                clonedShape.Opacity = 1;
                ColoredShape coloredShape;
                // A null realColor marks the clone as unset and paints it with the gray
                // placeholder; otherwise the signal's brush is applied and the shape counts as
                // colored.
                if(alreadyCreatedSignals[i].realColor != null) {
                    coloredShape = new ColoredShape(true, clonedShape);
                    setColor(coloredShape, alreadyCreatedSignals[i].realColor);
                } else {
                    coloredShape = new ColoredShape(false, clonedShape);
                    setColor(coloredShape, nullBrush);
                }
                // Only MouseEnter is wired here; focusShape adds the leave and click handlers
                // during each hover.
                clonedShape.MouseEnter += focusShape;
                signalsToModify[i] = new RealSignalWrapper(alreadyCreatedSignals[i], coloredShape);
            }
            // Gives the scroll viewer keyboard focus once it becomes visible; scrollViewerLoad
            // unhooks itself after the first visible change.
            scrollViewer.IsVisibleChanged += scrollViewerLoad;
        }


        /// <summary>
        /// Index 0 holds the solid setter and index 1 the gradient setter; every handler casts by
        /// index, so this order must hold.
        /// </summary>
        private ColorSetter[] colorSetters = new ColorSetter[2];

        /// <summary>
        /// Registers an embedded RadioButton style under the RadioButton type key, so it applies
        /// implicitly to radio buttons inside this control. load must run after InitializeComponent
        /// because it uses scrollViewer, viewBox and window.
        /// </summary>
        public SignalColorSetter() {
            InitializeComponent();

            System.IO.Stream mystream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SignalColor.Resources.radioButtonStyle.xaml");
            System.IO.StreamReader myReader = new System.IO.StreamReader(mystream);
            Style radioButtonStyle = (Style)XamlReader.Parse(myReader.ReadToEnd());
            Resources.Add(typeof(RadioButton), radioButtonStyle);
            load();
        }


        /// <summary>
        /// Builds the canvas, selection outline, brush-type combo box, No Color button and both
        /// setter panels, all in column 2 of the window grid.
        /// </summary>
        private void load() {
            nullBrush = new SolidColorBrush(Colors.Gray);
            nullBrush.Opacity = 0.3;
            // The wheel zooms instead of scrolling, and a left press on empty space starts a pan.
            scrollViewer.PreviewMouseWheel += changeSlider;
            scrollViewer.PreviewMouseLeftButtonDown += captureScrollBar;

            drawingCanvas = new Canvas();
            drawingCanvas.Background =  (Brush) new BrushConverter().ConvertFrom("#FFCDD9E2");
            // Fixed logical size; the Viewbox and scale transform handle on-screen sizing.
            drawingCanvas.Width = 1050;
            drawingCanvas.Height = 700;
            viewBox.Child = drawingCanvas;
            center = new Point(drawingCanvas.Width / 2, drawingCanvas.Height / 2);

            activeShapeBackground = new Rectangle();
            activeShapeBackground.Fill = Brushes.Transparent;
            activeShapeBackground.Stroke = Brushes.DimGray;
            activeShapeBackground.StrokeThickness = 0.5;
            activeShapeBackground.Visibility = Visibility.Hidden;
           
            // Keeps the outline above everything; activation raises the selected shape to
            // int.MaxValue - 1, just below it.
            Panel.SetZIndex(activeShapeBackground, int.MaxValue);

            ComboBox brushTypeSetter = new ComboBox();
            brushTypeSetter.Width = 150;
            brushTypeSetter.Height = 25;
            brushTypeSetter.VerticalAlignment = VerticalAlignment.Top;
            brushTypeSetter.HorizontalAlignment = HorizontalAlignment.Left;
            brushTypeSetter.Margin = new Thickness(10);
            // These strings are matched literally in brushTypeChanged.
            brushTypeSetter.Items.Add("SolidColorBrush");
            brushTypeSetter.Items.Add("LinearGradientBrush");
            brushTypeSetter.Items.Add("RadialGradientBrush");
            brushTypeSetter.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set, so it does not fire before
            // colorSetters is filled at the end of load.
            brushTypeSetter.SelectionChanged += brushTypeChanged;
            window.Children.Add(brushTypeSetter);
            Grid.SetColumn(brushTypeSetter, 2);

            nullIndicator = new RadioButton();
            nullIndicator.Content = "No Color";
            nullIndicator.VerticalAlignment = VerticalAlignment.Top;
            nullIndicator.HorizontalAlignment = HorizontalAlignment.Left;
            nullIndicator.Margin = new Thickness(40,45,0,0);
            nullIndicator.Checked += deleteColor;
            window.Children.Add(nullIndicator);
            Grid.SetColumn(nullIndicator, 2);
            
            // The solid panel starts visible to match SelectedIndex 0, with its base brush taken
            // from the picker's initial color.
            Grid solidColorSetter = getSolidColorSetter(out Color startColor);
            solidColorSetter.Visibility = Visibility.Visible;
            window.Children.Add(solidColorSetter);
            Grid.SetColumn(solidColorSetter, 2);
            colorSetters[0] = new SolidColorSetter(solidColorSetter, new SolidColorBrush(startColor));

            // The gradient panel starts hidden, and its starting brush comes from the range
            // slider.
            Grid noSolidColorSetter = getNoSolidColorSetter(out LinearGradientBrush colorGradientBrush);
            noSolidColorSetter.Visibility = Visibility.Hidden;
            window.Children.Add(noSolidColorSetter);
            Grid.SetColumn(noSolidColorSetter, 2);
            colorSetters[1] = new NoSolidColorSetter(noSolidColorSetter, colorGradientBrush);
        }


        /// <summary>
        /// Centers the viewport by scrolling to half of each scrollable range; for example, a
        /// ScrollableWidth of 800 gives a horizontal offset of 400.
        /// </summary>
        private void findCenter(object sender, RoutedEventArgs e) {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight / 2);
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.ScrollableWidth / 2);
        }

        
        /// <summary>
        /// The EventSetter catches ToggleButton.Unchecked from the picker's drop-down button when
        /// its menu closes. solidColorMenuClosing then reapplies the color even when it is
        /// unchanged, so choosing the same color again still paints a newly selected shape.
        /// </summary>
        private Grid getSolidColorSetter(out Color startColor) {
            Grid grid = new Grid();
            grid.VerticalAlignment = VerticalAlignment.Stretch;
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Margin = new Thickness(0,60,0,0);
            
            ColorPicker colorPicker = new ColorPicker();
            colorPicker.Width = 125;
            colorPicker.Height = 25;
            colorPicker.DisplayColorAndName = true;
            colorPicker.VerticalAlignment = VerticalAlignment.Top;
            colorPicker.HorizontalAlignment = HorizontalAlignment.Left;
            colorPicker.Margin = new Thickness(35,10,0,0);
            colorPicker.SelectedColorChanged += solidColorChanged;
            Style pickerMenus = new Style();
            // This style replaces the picker's button style and only adds the Unchecked handler.
            pickerMenus.Setters.Add(new EventSetter(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new RoutedEventHandler(solidColorMenuClosing)));
            colorPicker.ButtonStyle = pickerMenus;
            
            grid.Children.Add(colorPicker);
            startColor = colorPicker.SelectedColor;
            return grid;
        }
        /// <summary>
        /// The picker sets the range slider's color, and the slider produces the gradient brush.
        /// Spinners set the rotation center, the angle and the radial origin. Controls tagged
        /// "radial" are shown only in radial mode.
        /// </summary>
        private Grid getNoSolidColorSetter(out LinearGradientBrush startLinearBrush) {
            Grid grid = new Grid();
            grid.VerticalAlignment = VerticalAlignment.Stretch;
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Margin = new Thickness(0, 60, 0, 0);

            ColorPicker colorPicker = new ColorPicker();
            colorPicker.Width = 125;
            colorPicker.Height = 25;
            colorPicker.DisplayColorAndName = true;
            colorPicker.VerticalAlignment = VerticalAlignment.Top;
            colorPicker.HorizontalAlignment = HorizontalAlignment.Left;
            colorPicker.Margin = new Thickness(35, 10, 0, 0);
            grid.Children.Add(colorPicker);
            Style pickerMenus = new Style();
            pickerMenus.Setters.Add(new EventSetter(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new RoutedEventHandler(noSolidColorMenuClosing)));
            colorPicker.ButtonStyle = pickerMenus;
            colorPicker.SelectedColorChanged += noSolidColorChanged;

            RangeSlider.RangeSlider gradientSlider = new RangeSlider.RangeSlider();
            gradientSlider.Width = 150;
            gradientSlider.Height = 20;
            gradientSlider.VerticalAlignment = VerticalAlignment.Top;
            gradientSlider.HorizontalAlignment = HorizontalAlignment.Left;
            gradientSlider.Margin = new Thickness(10,45,0,0);
            gradientSlider.SliderColorChanged += noSolidColorBaseBrushChanged;
            grid.Children.Add(gradientSlider);
            // The slider is stored in the picker's Tag so noSolidColorChanged can reach it from
            // the picker alone.
            colorPicker.Tag = gradientSlider;

            Label rotationDescriptor = new Label();
            rotationDescriptor.Content = "Color Rotation:";
            rotationDescriptor.VerticalAlignment = VerticalAlignment.Top;
            rotationDescriptor.HorizontalAlignment = HorizontalAlignment.Left;
            rotationDescriptor.Margin = new Thickness(10,90,0,0);
            grid.Children.Add(rotationDescriptor);

            Label centerDescriptor = new Label();
            centerDescriptor.Content = "center:";
            centerDescriptor.VerticalAlignment = VerticalAlignment.Top;
            centerDescriptor.HorizontalAlignment = HorizontalAlignment.Left;
            centerDescriptor.Margin = new Thickness(20,120,0,0);
            grid.Children.Add(centerDescriptor);

            // Ranges from 0 to 1 in steps of 0.1 and shows two decimals; its handler unboxes the
            // value as a double.
            DoubleUpDown centerX = new DoubleUpDown();
            centerX.Minimum = 0;
            centerX.Maximum = 1;
            centerX.Increment = 0.1;
            centerX.Value = 0;
            centerX.FormatString = "F2";
            centerX.Width = 47;
            centerX.VerticalAlignment = VerticalAlignment.Top;
            centerX.HorizontalAlignment = HorizontalAlignment.Left;
            centerX.Margin = new Thickness(65,122,0,0);
            centerX.ValueChanged += noSolidColorCenterXChanged;
            grid.Children.Add(centerX);

            DoubleUpDown centerY = new DoubleUpDown();
            centerY.Minimum = 0;
            centerY.Maximum = 1;
            centerY.Increment = 0.1;
            centerY.Value = 0;
            centerY.FormatString = "F2";
            centerY.Width = 47;
            centerY.VerticalAlignment = VerticalAlignment.Top;
            centerY.HorizontalAlignment = HorizontalAlignment.Left;
            centerY.Margin = new Thickness(113,122, 0, 0);
            centerY.ValueChanged += noSolidColorCenterYChanged;
            grid.Children.Add(centerY);


            Label angleDescriptor = new Label();
            angleDescriptor.Content = "angle:";
            angleDescriptor.VerticalAlignment = VerticalAlignment.Top;
            angleDescriptor.HorizontalAlignment = HorizontalAlignment.Left;
            angleDescriptor.Margin = new Thickness(20,145,0,0);
            grid.Children.Add(angleDescriptor);

            // An integer from -360 to 360; noSolidColorAngleChanged unboxes it as an int.
            IntegerUpDown angle = new IntegerUpDown();
            angle.Minimum = -360;
            angle.Maximum = 360;
            angle.Increment = 1;
            angle.Value = 0;
            angle.Width = 95;
            angle.VerticalAlignment = VerticalAlignment.Top;
            angle.HorizontalAlignment = HorizontalAlignment.Left;
            angle.Margin = new Thickness(65,147, 0, 0);
            angle.ValueChanged += noSolidColorAngleChanged;
            grid.Children.Add(angle);

            Label radialOriginDescriptor = new Label();
            radialOriginDescriptor.Content = "Gradient Origin:";
            radialOriginDescriptor.VerticalAlignment = VerticalAlignment.Top;
            radialOriginDescriptor.HorizontalAlignment = HorizontalAlignment.Left;
            radialOriginDescriptor.Margin = new Thickness(10,175, 0, 0);
            // setRadialColorOriginVisibility selects controls by the string Tag "radial".
            radialOriginDescriptor.Tag = "radial";
            grid.Children.Add(radialOriginDescriptor);

            Label originDescriptor = new Label();
            originDescriptor.Content = "origin:";
            originDescriptor.VerticalAlignment = VerticalAlignment.Top;
            originDescriptor.HorizontalAlignment = HorizontalAlignment.Left;
            originDescriptor.Margin = new Thickness(20,210,0,0);
            originDescriptor.Tag = "radial";
            grid.Children.Add(originDescriptor);

            DoubleUpDown radialCenterX = new DoubleUpDown();
            radialCenterX.Minimum = 0;
            radialCenterX.Maximum = 1;
            radialCenterX.Increment = 0.1;
            radialCenterX.Value = 0;
            radialCenterX.FormatString = "F2";
            radialCenterX.Width = 47;
            radialCenterX.VerticalAlignment = VerticalAlignment.Top;
            radialCenterX.HorizontalAlignment = HorizontalAlignment.Left;
            radialCenterX.Margin = new Thickness(65,207, 0, 0);
            radialCenterX.ValueChanged += noSolidColorOriginCenterXChanged;
            radialCenterX.Tag = "radial";
            grid.Children.Add(radialCenterX);

            DoubleUpDown radialCenterY = new DoubleUpDown();
            radialCenterY.Minimum = 0;
            radialCenterY.Maximum = 1;
            radialCenterY.Increment = 0.1;
            radialCenterY.Value = 0;
            radialCenterY.FormatString = "F2";
            radialCenterY.Width = 47;
            radialCenterY.VerticalAlignment = VerticalAlignment.Top;
            radialCenterY.HorizontalAlignment = HorizontalAlignment.Left;
            radialCenterY.Margin = new Thickness(113,207, 0, 0);
            radialCenterY.ValueChanged += noSolidColorOriginCenterYChanged;
            radialCenterY.Tag = "radial";
            grid.Children.Add(radialCenterY);

            // The slider's current gradient seeds the gradient setter's base brush.
            startLinearBrush = gradientSlider.getColor();
            return grid;
        }
        
        /// <summary>
        /// Shows one panel and hides the other. Linear and radial share one NoSolidColorSetter,
        /// switched by IsLinear, so they keep the same spinner values. A switch does not repaint
        /// the selected shape; the new type takes effect at the next control change.
        /// </summary>
        private void brushTypeChanged(object sender, SelectionChangedEventArgs e) {
            switch(((ComboBox)sender).SelectedItem.ToString()) {
            case "SolidColorBrush":
                colorSetters[0].getSetter().Visibility = Visibility.Visible;
                colorSetters[1].getSetter().Visibility = Visibility.Hidden;
                break;
            case "LinearGradientBrush":
                colorSetters[0].getSetter().Visibility = Visibility.Hidden;
                colorSetters[1].getSetter().Visibility = Visibility.Visible;
                // Collapsed, not Hidden, so the radial-only rows take no layout space in linear
                // mode.
                setRadialColorOriginVisibility(System.Windows.Visibility.Collapsed);
               ((NoSolidColorSetter)colorSetters[1]).IsLinear = true;
               break;
            case "RadialGradientBrush":
                colorSetters[0].getSetter().Visibility = Visibility.Hidden;
                colorSetters[1].getSetter().Visibility = Visibility.Visible;
                setRadialColorOriginVisibility(System.Windows.Visibility.Visible);
                ((NoSolidColorSetter)colorSetters[1]).IsLinear = false;
                break;
            }
        }
        /// <summary>
        /// The toggle button's TemplatedParent is the ColorPicker. The placeholder old color does
        /// not matter because solidColorChanged reads SelectedColor from the picker.
        /// </summary>
        private void solidColorMenuClosing(object sender, RoutedEventArgs e) {
            ColorPicker picker = (ColorPicker)((System.Windows.Controls.Primitives.ToggleButton)sender).TemplatedParent;
            solidColorChanged(picker, new RoutedPropertyChangedEventArgs<Color>(new Color(), picker.SelectedColor));
        }
        /// <summary>
        /// Rebuilds the solid base brush from the picker and paints the selected shape with the
        /// setter's resulting brush.
        /// </summary>
        private void solidColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e) {
            ((SolidColorSetter)colorSetters[0]).setBaseBrush(new SolidColorBrush(((ColorPicker)sender).SelectedColor));
            setColorToSelectedShape(colorSetters[0].getBrush());
        }
        
        /// <summary>
        /// NewValue is null when the spinner is cleared; that case is skipped, leaving the brush as
        /// it was.
        /// </summary>
        private void noSolidColorCenterXChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if(e.NewValue == null) {
                return;
            }
            ((NoSolidColorSetter)colorSetters[1]).setRotationCenterX((double) e.NewValue);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }
        private void noSolidColorCenterYChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if(e.NewValue == null) {
                return;
            }
            ((NoSolidColorSetter)colorSetters[1]).setRotationCenterY((double) e.NewValue);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }
        /// <summary>
        /// Each gradient spinner handler follows the same pattern: skip null, update one setting on
        /// the shared gradient setter, then repaint the selected shape.
        /// </summary>
        private void noSolidColorAngleChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if(e.NewValue == null) {
                return;
            }
            ((NoSolidColorSetter)colorSetters[1]).setAngle((int) e.NewValue);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }

        private void noSolidColorOriginCenterXChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if(e.NewValue == null) {
                return;
            }
            ((NoSolidColorSetter)colorSetters[1]).setOriginCenterX((double) e.NewValue);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }
        private void noSolidColorOriginCenterYChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if(e.NewValue == null) {
                return;
            }
            ((NoSolidColorSetter)colorSetters[1]).setOriginCenterY((double) e.NewValue);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }

        /// <summary>
        /// The slider supplies the gradient brush, which becomes the base of the gradient setter
        /// before repainting.
        /// </summary>
        private void noSolidColorBaseBrushChanged(object sender, RangeSlider.RangeSlider.SliderColorEventArgs e) {
            ((NoSolidColorSetter)colorSetters[1]).setBaseBrush(e.NewColor);
            setColorToSelectedShape(colorSetters[1].getBrush());
        }
        
        /// <summary>
        /// Mirrors solidColorMenuClosing for the gradient panel's picker.
        /// </summary>
        private void noSolidColorMenuClosing(object sender, RoutedEventArgs e) {
            ColorPicker picker = (ColorPicker)((System.Windows.Controls.Primitives.ToggleButton)sender).TemplatedParent;
            noSolidColorChanged(picker, new RoutedPropertyChangedEventArgs<Color>(new Color(), picker.SelectedColor));
        }

        /// <summary>
        /// Only recolors the slider; the shape itself changes through the slider's
        /// SliderColorChanged handler.
        /// </summary>
        private void noSolidColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e) {
            ColorPicker myPicker = (ColorPicker)sender;
            RangeSlider.RangeSlider myRangeSlider = (RangeSlider.RangeSlider)myPicker.Tag;
            myRangeSlider.setActualSliderColor(new SolidColorBrush(myPicker.SelectedColor));
        }

        /// <summary>
        /// Only direct children of the gradient panel whose Tag equals the string "radial" are
        /// affected.
        /// </summary>
        private void setRadialColorOriginVisibility(Visibility radialColorOriginVisibility) {
            foreach(UIElement ele in colorSetters[1].getSetter().Children) {
                if(ele is FrameworkElement && (ele as FrameworkElement).Tag is string && (ele as FrameworkElement).Tag.Equals("radial")) {
                    ele.Visibility = radialColorOriginVisibility;
                }
            }
        }

        /// <summary>
        /// A brush counts as no color when it is fully transparent: a solid color with alpha 0, or
        /// a gradient whose every stop has alpha 0, so a gradient without stops also counts. Other
        /// brush types also count as no color. Example: stops with alpha 0 and 255 make a real
        /// color.
        /// </summary>
        private void setColorToSelectedShape(Brush newColor) {
            if(selectedShape == null) {
                return;
            }
            bool isNullColor = true;
            if(newColor is SolidColorBrush) {
                Color color = ((SolidColorBrush)newColor).Color;
                if (color.A != 0) {
                    isNullColor = false;
                }
            } else if(newColor is GradientBrush) {
                foreach(GradientStop stop in ((GradientBrush)newColor).GradientStops) {
                    if(stop.Color.A != 0) {
                    isNullColor = false;
                        break;
                    }
                } 
            } 

            foreach(RealSignalWrapper signal in signalsToModify) {
                if(signal.realSignalVizualization.shape.Equals(selectedShape)) {
                    // Checking nullIndicator raises Checked and runs deleteColor, which finds
                    // isColorSet already false and does nothing more.
                    if(isNullColor) {
                        signal.realSignalVizualization.isColorSet = false;
                        nullIndicator.IsChecked = true;
                        setColor(signal.realSignalVizualization, nullBrush);
                    } else {
                        signal.realSignalVizualization.isColorSet = true;
                        nullIndicator.IsChecked = false;
                        setColor(signal.realSignalVizualization, newColor);
                    }
                    // Shapes are matched by reference, so only the first matching wrapper is
                    // updated.
                    break;
                }
            }
        }
        
        /// <summary>
        /// With nothing selected the button unchecks itself, so it never stays checked without a
        /// shape. Otherwise the selected clone is marked unset and painted gray, which getColor
        /// later reports as null.
        /// </summary>
        private void deleteColor(object sender, RoutedEventArgs e) {
            if(selectedShape == null) {
                ((RadioButton)sender).IsChecked = false;
                return;
            }
            foreach(RealSignalWrapper signal in signalsToModify) {
                if(signal.realSignalVizualization.shape.Equals(selectedShape)) {
                    if(signal.realSignalVizualization.isColorSet) {
                        signal.realSignalVizualization.isColorSet = false;
                        setColor(signal.realSignalVizualization, nullBrush);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// A Line has no interior, so its color goes to Stroke; every other shape uses Fill.
        /// </summary>
        private void setColor(ColoredShape coloredShape, Brush newColor) {
            if(coloredShape.shape is Line) {
                coloredShape.shape.Stroke = newColor;
            } else {
                coloredShape.shape.Fill = newColor;
            }
        }
        /// <summary>
        /// Unset shapes yield null instead of the gray placeholder, so OK writes null back to
        /// realColor.
        /// </summary>
        private Brush getColor(ColoredShape coloredShape) {
            if(!coloredShape.isColorSet) {
                return null;
            }
            if(coloredShape.shape is Line) {
                return coloredShape.shape.Stroke;
            } else {
                return coloredShape.shape.Fill;
            }
        }

        /// <summary>
        /// While the pointer is over a shape, the pan handler is removed so a click selects the
        /// shape instead of starting a pan. The leave and click handlers are attached for this
        /// hover only.
        /// </summary>
        private void focusShape(object sender, MouseEventArgs e) {
            scrollBarCapcured--;
            scrollViewer.PreviewMouseLeftButtonDown -= captureScrollBar;
            ((Shape)sender).MouseLeave += unfocusShape;
            ((Shape)sender).MouseDown += activateShape;
        }
        /// <summary>
        /// Removes this hover's handlers and, per the counter rule on scrollBarCapcured, restores
        /// panning unless a pan is still active.
        /// </summary>
        private void unfocusShape(object sender, MouseEventArgs e) {
            if (scrollBarCapcured == -1) {
                scrollViewer.PreviewMouseLeftButtonDown += captureScrollBar;
            }
            ((Shape)sender).MouseLeave -= unfocusShape;
            ((Shape)sender).MouseDown -= activateShape;
            scrollBarCapcured++;
        }
        private void activateShape(object sender, MouseButtonEventArgs e) {
            activation((Shape)sender);
        }
        /// <summary>
        /// Restores z-index 0, hides the outline and clears the selection. Unchecking nullIndicator
        /// does not raise Checked, so deleteColor does not run.
        /// </summary>
        private void deactivation() {
            if(selectedShape == null) {
                return;
            }
            Panel.SetZIndex(selectedShape, 0);
            activeShapeBackground.Visibility = Visibility.Hidden;
            selectedShape = null;
            this.nullIndicator.IsChecked = false;
        }
        /// <summary>
        /// Clicking the already selected shape only refreshes the outline. A new shape is raised
        /// just below the outline, and nullIndicator is checked when that shape has no color.
        /// </summary>
        private void activation(Shape newActiveShape) {
            if(newActiveShape != selectedShape) {
                deactivation();
                selectedShape = newActiveShape;
                Panel.SetZIndex(newActiveShape, int.MaxValue - 1);
                activeShapeBackgroundActualization();
                foreach (RealSignalWrapper signal in signalsToModify) {
                    if (signal.realSignalVizualization.shape.Equals(selectedShape)) {
                        this.nullIndicator.IsChecked = !signal.realSignalVizualization.isColorSet ;
                        break;
                    }
                }
            } else {
                activeShapeBackgroundActualization();
            }
        }
        /// <summary>
        /// The outline copies the shape's size, render transform and canvas position so it overlays
        /// the shape exactly.
        /// </summary>
        private void activeShapeBackgroundActualization() {
            if(selectedShape == null) {
                return;
            }
            // A Line tagged PointsInInfinity.two gets no outline rectangle.
            if(selectedShape is Line && (selectedShape.Tag is PointsInInfinity) && ((PointsInInfinity)selectedShape.Tag) == PointsInInfinity.two) {
                activeShapeBackground.Visibility = Visibility.Collapsed; 
            } else {
                activeShapeBackground.Visibility = Visibility.Visible;
            }
            activeShapeBackground.Width = selectedShape.Width;
            activeShapeBackground.Height = selectedShape.Height;
            activeShapeBackground.RenderTransform = selectedShape.RenderTransform;
            Canvas.SetLeft(activeShapeBackground, Canvas.GetLeft(selectedShape));
            Canvas.SetTop(activeShapeBackground, Canvas.GetTop(selectedShape));
        }
        #region scrollViewerFunctions
        /// <summary>
        /// A press on empty space deselects the current shape and starts a pan. ViewportWidth and
        /// ViewportHeight exclude the scroll bars, so the position test keeps presses outside the
        /// viewport from setting a drag point. The move and release handlers are attached either
        /// way.
        /// </summary>
        private void captureScrollBar(object sender, MouseButtonEventArgs e) {
            deactivation();
            scrollBarCapcured--;
            scrollViewer.MouseMove += moveScrollBar;
            scrollViewer.MouseLeftButtonUp += releaseScrollBar;
            scrollViewer.PreviewMouseLeftButtonDown -= captureScrollBar;
            Point curContentMousePoint = e.GetPosition(scrollViewer);
            if (curContentMousePoint.X <= scrollViewer.ViewportWidth && curContentMousePoint.Y < scrollViewer.ViewportHeight) {
                scrollViewer.Cursor = System.Windows.Input.Cursors.SizeAll;
                lastDragPoint = curContentMousePoint;
                // Mouse capture keeps move and release events arriving even if the pointer leaves
                // the scroll viewer during the drag.
                Mouse.Capture(scrollViewer);
            }
        }
        /// <summary>
        /// Undoes each step of captureScrollBar and adds back the 1 it subtracted from the counter.
        /// </summary>
        private void releaseScrollBar(object sender, MouseButtonEventArgs e) {
            scrollViewer.MouseMove -= moveScrollBar;
            scrollViewer.MouseLeftButtonUp -= releaseScrollBar;
            scrollViewer.PreviewMouseLeftButtonDown += captureScrollBar;
            scrollViewer.Cursor = System.Windows.Input.Cursors.Arrow;
            scrollViewer.ReleaseMouseCapture();
            scrollBarCapcured++;
            lastDragPoint = null;
        }

        /// <summary>
        /// Scrolls opposite to the pointer's motion so the content follows it. For example, moving
        /// 30 px right gives an xDelta of 30 and lowers HorizontalOffset by 30.
        /// </summary>
        private void moveScrollBar(object sender, MouseEventArgs e) {
            if (lastDragPoint.HasValue) {
                Point curContentMousePoint = e.GetPosition(scrollViewer);
                double xDelta = curContentMousePoint.X - lastDragPoint.Value.X;
                double yDelta = curContentMousePoint.Y - lastDragPoint.Value.Y;
                lastDragPoint = curContentMousePoint;
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - xDelta);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - yDelta);
            }
        }
        #endregion

        /// <summary>
        /// Each wheel event changes the zoom slider by exactly 1 whatever the size of Delta;
        /// Handled stops the ScrollViewer from scrolling too.
        /// </summary>
        private void changeSlider(object sender, MouseWheelEventArgs e) {
            if (e.Delta > 0) {
                slider1.Value = slider1.Value + 1;
            }
            if (e.Delta < 0) {
                slider1.Value = slider1.Value - 1;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The null check guards against the event firing before scaleTransform exists; the same
        /// value scales both axes so shapes keep their proportions.
        /// </summary>
        private void sliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if(scaleTransform != null) {
                scaleTransform.ScaleX = e.NewValue;
                scaleTransform.ScaleY = e.NewValue;
            }
        }

        private void scrollViewerLoad(object sender, DependencyPropertyChangedEventArgs e) {
            if((sender as ScrollViewer).IsVisible) {
                (sender as ScrollViewer).IsVisibleChanged -= scrollViewerLoad;
                Keyboard.Focus((sender as ScrollViewer));
            }
        }


        /// <summary>
        /// Moves keyboard focus to the next element in tab order.
        /// </summary>
        private void moveFocus(object sender, MouseButtonEventArgs e) {
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
        /// <summary>
        /// The modifier test uses a bitwise mask, so Ctrl+S also matches when Shift or Alt is held.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.S && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)) {
                OK(sender, e);
            } else if (e.Key == Key.Escape) {
                KO(sender, e);
            }
        }
        /// <summary>
        /// Writes each clone's color, or null when unset, back to its original signal, then removes
        /// this control and makes every other child of the host visible. Requires the control to be
        /// hosted in a Grid.
        /// </summary>
        private void OK(object sender, RoutedEventArgs e) {
            foreach(RealSignalWrapper signal in signalsToModify) {
                signal.realSignal.realColor = getColor(signal.realSignalVizualization);
            }
            Grid parent = (Grid)this.Parent;
            parent.Children.Remove(this);
            foreach(FrameworkElement ele in parent.Children) {
                ele.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Discards the edits; since only the clones were recolored, the original signals keep
        /// their colors.
        /// </summary>
        private void KO(object sender, RoutedEventArgs e) {
            Grid parent = (Grid)this.Parent;
            parent.Children.Remove(this);
            foreach (FrameworkElement ele in parent.Children) {
                ele.Visibility = Visibility.Visible;
            }
        }
    }
}
