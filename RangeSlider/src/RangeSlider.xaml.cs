/*
 * A WPF user control for editing a colour gradient. Each Slider in allSliders is one gradient
 * stop: its Background colour and its Value, between 0 and 1, become a GradientStop in the brush
 * that fills colorIndicator. colorIndicatorClick adds a stop whose colour is interpolated from its
 * neighbours. Pressing a slider selects it and attaches move and release handlers to parent under
 * mouse capture, so it can be dragged along the indicator. With more than two stops, dragging it
 * more than 15 units up or down hides it, and releasing it then removes it. Each change ends in
 * fillIndicator, which rebuilds the brush and raises the bubbling SliderColorChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RangeSlider
{
    /// <summary>
    /// Interaktionslogik für RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        /// <summary>
        /// Border thickness of unselected sliders; the selected slider gets the thicker value
        /// below, which is how the selection is shown.
        /// </summary>
        static Thickness normalThickness = new Thickness(1);

        static Thickness selectedSlederThickness = new Thickness(2);

        private Slider selectedSlider;

        /// <summary>
        /// Where the current drag started, relative to parent; it is null when no drag is under
        /// way, and moveSlider measures vertical distance from it.
        /// </summary>
        private Point? catchPoint = null;

        /// <summary>
        /// Kept sorted by Value by sortSliders, with ties broken by order in parent.Children;
        /// colorIndicatorClick depends on this order to find neighbouring stops.
        /// </summary>
        private List<Slider> allSliders = new List<Slider>();

        public RangeSlider()
        {
            InitializeComponent();
            // Adds a white stop at 1, then a black stop at 0; sorting puts black first, and black,
            // added last, ends up selected.
            addSlider(Brushes.White, 1);
            addSlider(Brushes.Black, 0);
        }

        public void setActualSliderColor(Brush newColor)
        {
            // fillIndicator casts every Background to SolidColorBrush, so newColor must be one.
            selectedSlider.Background = newColor;
            fillIndicator();
        }

        public Brush getActualSliderColor()
        {
            return selectedSlider.Background;
        }

        public LinearGradientBrush getColor()
        {
            // The cast holds once fillIndicator has run, since it always assigns a
            // LinearGradientBrush.
            return (LinearGradientBrush)colorIndicator.Fill;
        }

        private void addSlider(Brush fillColor, double value)
        {
            Slider newSlider = new Slider();
            newSlider.Background = fillColor;
            newSlider.VerticalAlignment = VerticalAlignment.Bottom;
            newSlider.Value = value;
            newSlider.Minimum = 0;
            newSlider.Maximum = 1;
            newSlider.PreviewMouseDown += new MouseButtonEventHandler(getSlider);
            parent.Children.Add(newSlider);
            allSliders.Add(newSlider);
            // Sorting comes before selection so the new stop is in order before fillIndicator
            // reads the list.
            sortSliders();
            if (selectedSlider != null)
                selectedSlider.BorderThickness = normalThickness;
            newSlider.BorderThickness = selectedSlederThickness;
            selectedSlider = newSlider;
            fillIndicator();
        }

        private void removeSlider(Slider toRemove)
        {
            // At least two stops are always kept, so a removal request at two is ignored.
            if (allSliders.Count <= 2)
                return;
            // Selection moves to the left neighbour, or to the second stop when the first is
            // removed, so selectedSlider never points at a removed slider.
            int index = allSliders.IndexOf(toRemove);
            if (index == 0)
                selectedSlider = allSliders[1];
            else
                selectedSlider = allSliders[index - 1];
            selectedSlider.BorderThickness = selectedSlederThickness;
            allSliders.Remove(toRemove);
            parent.Children.Remove(toRemove);
            fillIndicator();
        }

        private void getSlider(object sender, MouseButtonEventArgs e)
        {
            selectedSlider.BorderThickness = normalThickness;
            selectedSlider = sender as Slider;
            selectedSlider.BorderThickness = selectedSlederThickness;
            catchPoint = e.GetPosition(parent);
            // Unhooked while dragging so another press on the same slider does not start a second
            // drag; releaseSlider hooks it back on.
            selectedSlider.PreviewMouseDown -= new MouseButtonEventHandler(getSlider);
            parent.PreviewMouseMove += new MouseEventHandler(moveSlider);
            parent.PreviewMouseUp += new MouseButtonEventHandler(releaseSlider);
            // Capturing on parent keeps move and up events coming when the pointer leaves the
            // control.
            parent.CaptureMouse();
        }

        private void moveSlider(object sender, MouseEventArgs e)
        {
            Point newPoint = e.GetPosition(parent);

            // Returning within 15 units makes the slider visible again, so hiding stays undoable
            // until release.
            if (allSliders.Count > 2 && Math.Abs(newPoint.Y - catchPoint.Value.Y) > 15)
                selectedSlider.Visibility = Visibility.Hidden;
            else
            {
                selectedSlider.Visibility = Visibility.Visible;
                // The fraction of the indicator's width gives the new value; RangeBase coerces
                // values outside 0 to 1 back into range.
                selectedSlider.Value = e.GetPosition(colorIndicator).X / colorIndicator.ActualWidth;
            }
        }

        private void releaseSlider(object sender, MouseButtonEventArgs e)
        {
            catchPoint = null;
            selectedSlider.PreviewMouseDown += new MouseButtonEventHandler(getSlider);
            parent.PreviewMouseMove -= new MouseEventHandler(moveSlider);
            parent.PreviewMouseUp -= new MouseButtonEventHandler(releaseSlider);
            parent.ReleaseMouseCapture();
            if (selectedSlider.Visibility == Visibility.Hidden)
                removeSlider(selectedSlider);
            else
            {
                // Moving the slider to the end of Children makes it win ties in compareValues and
                // draw above sliders with equal value.
                parent.Children.Remove(selectedSlider);
                parent.Children.Add(selectedSlider);
                sortSliders();
            }
            fillIndicator();
        }

        private int compareValues(Slider a, Slider b)
        {
            int compResult = a.Value.CompareTo(b.Value);
            if (compResult == 0)
            {
                // Equal values are ordered by position in parent.Children, which keeps the sort
                // deterministic.
                compResult = parent.Children.IndexOf(a).CompareTo(parent.Children.IndexOf(b));
            }
            return compResult;
        }

        private void sortSliders()
        {
            allSliders.Sort(compareValues);
        }

        private void fillIndicator()
        {
            if (allSliders.Count < 1)
                return;
            LinearGradientBrush gradientBrush = new LinearGradientBrush();
            foreach (Slider actualSlider in allSliders)
            {
                // Each slider's Value is used directly as the stop offset.
                gradientBrush.GradientStops.Add(new GradientStop(((SolidColorBrush)actualSlider.Background).Color, actualSlider.Value));
            }
            colorIndicator.Fill = gradientBrush;
            SliderColorEventArgs args = new SliderColorEventArgs(gradientBrush);
            args.RoutedEvent = RangeSlider.sliderColorChangedEvent;
            RaiseEvent(args);
        }

        private void colorIndicatorClick(object sender, MouseButtonEventArgs e)
        {
            // Click position as a fraction of the rectangle width, on the same 0 to 1 scale as
            // slider values.
            double newValue = e.GetPosition((Rectangle)sender).X / ((Rectangle)sender).ActualWidth;
            int indexFrom = 0;
            int indexTo = allSliders.Count - 1;
            // indexFrom ends as the last stop at or below newValue and indexTo as the first at or
            // above it. With values 0, 0.5 and 1 and a click at 0.25, indexFrom is 0 and indexTo
            // is 1.
            for (int i = 0; i < allSliders.Count; i++)
            {
                if (allSliders[i].Value <= newValue)
                    indexFrom = i;
                if (allSliders[i].Value >= newValue)
                {
                    indexTo = i;
                    break;
                }
            }

            // Equal values happen when the click lands exactly on a stop or beyond the last stop;
            // the new stop then copies that colour.
            if (allSliders[indexTo].Value == allSliders[indexFrom].Value)
                addSlider(allSliders[indexTo].Background, newValue);
            else
            {
                // Linear weight between the two neighbours. With black at 0, white at 0.5 and a
                // click at 0.25, the weight is 0.5, each channel is 127.5, and Math.Round gives
                // 128.
                double interpolationValue = (newValue - allSliders[indexFrom].Value) / (allSliders[indexTo].Value - allSliders[indexFrom].Value);
                Brush fromColor = allSliders[indexFrom].Background;
                Brush toColor = allSliders[indexTo].Background;
                byte colorA = (byte)Math.Round(((SolidColorBrush)fromColor).Color.A * (1 - interpolationValue) + ((SolidColorBrush)toColor).Color.A * interpolationValue);
                byte colorR = (byte)Math.Round(((SolidColorBrush)fromColor).Color.R * (1 - interpolationValue) + ((SolidColorBrush)toColor).Color.R * interpolationValue);
                byte colorG = (byte)Math.Round(((SolidColorBrush)fromColor).Color.G * (1 - interpolationValue) + ((SolidColorBrush)toColor).Color.G * interpolationValue);
                byte colorB = (byte)Math.Round(((SolidColorBrush)fromColor).Color.B * (1 - interpolationValue) + ((SolidColorBrush)toColor).Color.B * interpolationValue);
                Brush newColor = new SolidColorBrush(Color.FromArgb(colorA, colorR, colorG, colorB));
                addSlider(newColor,newValue);
            }
        }

        public delegate void SliderColorEventHandler(object sender, SliderColorEventArgs e);

        /// <summary>
        /// Bubbling lets containers listen for gradient changes without subscribing to this control
        /// directly.
        /// </summary>
        public static RoutedEvent sliderColorChangedEvent = EventManager.RegisterRoutedEvent("SliderColorChanged", RoutingStrategy.Bubble, typeof(SliderColorEventHandler), typeof(RangeSlider));

        public event SliderColorEventHandler SliderColorChanged
        {
            add { AddHandler(sliderColorChangedEvent, value); }
            remove { RemoveHandler(sliderColorChangedEvent, value); }
        }

        public class SliderColorEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// The same brush instance that was assigned to colorIndicator.Fill.
            /// </summary>
            private LinearGradientBrush newColor;
            public SliderColorEventArgs(LinearGradientBrush newColor)
            {
                this.newColor = newColor;
            }
            public LinearGradientBrush NewColor
            {
                get { return newColor; }
            }
        }
    }
    /// <summary>
    /// Turns a Thickness into one number and back, for bindings that need a plain double.
    /// </summary>
    class ThicknessDoubleConverter : IValueConverter
        {
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                Thickness thickness = (Thickness)value;

                // Average of the four sides: Thickness(1,2,1,2) gives 1.5.
                return (thickness.Left + thickness.Right + thickness.Top + thickness.Bottom) / 4;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Converting back makes all four sides equal to the value.
                return new Thickness((double)value);
            }
            #endregion
        }
}
