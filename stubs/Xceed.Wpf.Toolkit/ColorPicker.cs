// Replacement for Extended.Wpf.Toolkit's (Xceed.Wpf.Toolkit) ColorPicker, written from MachineBuilder's
// callers (SignalColorSetter): its template holds a ToggleButton styled by ButtonStyle that shows
// SelectedColor (and its name with DisplayColorAndName) and opens a drop-down of the named colours; picking
// one sets SelectedColor and closes the drop-down, which unchecks the ToggleButton.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit {
    public class ColorPicker : Control {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, selectedColorChanged));
        public static readonly DependencyProperty DisplayColorAndNameProperty = DependencyProperty.Register("DisplayColorAndName", typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(false, (d, e) => ((ColorPicker)d).showColor()));
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(ColorPicker));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private ToggleButton button;

        public Color SelectedColor {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        public bool DisplayColorAndName {
            get { return (bool)GetValue(DisplayColorAndNameProperty); }
            set { SetValue(DisplayColorAndNameProperty, value); }
        }
        public Style ButtonStyle {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public ColorPicker() {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(ToggleButton), "PART_ColorPickerToggleButton");
            toggle.SetValue(StyleProperty, new TemplateBindingExtension(ButtonStyleProperty));
            toggle.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            grid.AppendChild(toggle);
            grid.AppendChild(new FrameworkElementFactory(typeof(Popup), "PART_ColorPickerPalettePopup"));
            // The template is set here as a local value, so a Style's Template setter cannot
            // replace it, unlike Xceed's ColorPicker, which takes its template from its theme
            // style and can be restyled.
            Template = new ControlTemplate(typeof(ColorPicker)) { VisualTree = grid };
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            button = (ToggleButton)GetTemplateChild("PART_ColorPickerToggleButton");
            Popup popup = (Popup)GetTemplateChild("PART_ColorPickerPalettePopup");
            popup.PlacementTarget = button;
            popup.StaysOpen = false;
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = button, Mode = BindingMode.TwoWay });

            WrapPanel palette = new WrapPanel();
            palette.Width = 12 * 18;
            palette.Background = Brushes.White;
            // The drop-down lists only the named Colors, unlike Xceed's, which also offers
            // standard and recent colours and an advanced colour canvas.
            foreach (PropertyInfo named in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)) {
                Color color = (Color)named.GetValue(null);
                Button swatch = new Button();
                swatch.Content = new Rectangle() { Width = 12, Height = 12, Fill = new SolidColorBrush(color) };
                swatch.ToolTip = named.Name;
                swatch.Padding = new Thickness(1);
                swatch.Margin = new Thickness(1);
                swatch.Click += (s, e) => {
                    SelectedColor = color;
                    button.IsChecked = false;
                };
                palette.Children.Add(swatch);
            }
            popup.Child = new Border() { Child = palette, BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(1) };
            showColor();
        }

        private void showColor() {
            if (button == null) {
                return;
            }
            StackPanel content = new StackPanel() { Orientation = Orientation.Horizontal };
            content.Children.Add(new Rectangle() { Width = 14, Height = 14, Fill = new SolidColorBrush(SelectedColor), Stroke = Brushes.DimGray });
            if (DisplayColorAndName) {
                content.Children.Add(new TextBlock() { Text = colorName(SelectedColor), Margin = new Thickness(4, 0, 0, 0) });
            }
            button.Content = content;
        }

        private static string colorName(Color color) {
            foreach (PropertyInfo named in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)) {
                if ((Color)named.GetValue(null) == color) {
                    return named.Name;
                }
            }
            return color.ToString();
        }

        private static void selectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ColorPicker picker = (ColorPicker)d;
            picker.showColor();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
