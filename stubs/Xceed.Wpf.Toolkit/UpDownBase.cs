// Replacement for Extended.Wpf.Toolkit's (Xceed.Wpf.Toolkit) numeric up-down controls, written from
// MachineBuilder's callers (MainWindow, GraphicalWPFEditor, SignalColorSetter): a text box to
// type a number and two buttons (or the Up/Down keys) stepping Value by Increment within Minimum and Maximum.
// Value follows the text as it is typed; the text shows Value, clamped, once Enter is pressed or the box loses focus.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit {
    public abstract class UpDownBase<T> : UserControl where T : struct {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, valueChanged, coerceValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private TextBox textBox = new TextBox();
        // Set while the text and Value are being matched, so that neither rewrites the other.
        private bool matching;

        public T? Value {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Minimum, Maximum and Increment are plain properties in this stub, so they cannot be
        /// binding targets, unlike Xceed's, where they are dependency properties.
        /// </summary>
        public T? Minimum { get; set; }
        public T? Maximum { get; set; }
        public T? Increment { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected UpDownBase() {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(16) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.LostKeyboardFocus += (s, e) => commitText();
            textBox.TextChanged += (s, e) => typeText();
            textBox.PreviewKeyDown += keyDown;
            Grid.SetRowSpan(textBox, 2);
            grid.Children.Add(textBox);
            grid.Children.Add(stepButton("\u25B2", 0, true));
            grid.Children.Add(stepButton("\u25BC", 1, false));
            Content = grid;
        }

        private RepeatButton stepButton(string sign, int row, bool up) {
            RepeatButton button = new RepeatButton();
            button.Content = sign;
            button.FontSize = 6;
            button.Padding = new Thickness(0);
            button.Focusable = false;
            button.Click += (s, e) => step(up);
            Grid.SetColumn(button, 1);
            Grid.SetRow(button, row);
            return button;
        }

        protected abstract T add(T a, T b, bool up);
        protected abstract bool tryParse(string text, out T value);
        protected virtual string format(T value) {
            return value.ToString();
        }

        private void step(bool up) {
            commitText();
            // Increment starts null in this stub, so the buttons and arrow keys change nothing
            // until a caller sets it; Xceed's integer and double controls default it to 1.
            if (Increment == null) {
                return;
            }
            Value = Value == null ? (Minimum ?? default(T)) : add(Value.Value, Increment.Value, up);
        }

        /// <summary>
        /// Only the arrow keys and the buttons step the value here; this stub has no mouse-wheel
        /// spinning, which Xceed's control offers.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                commitText();
            } else if (e.Key == Key.Up || e.Key == Key.Down) {
                step(e.Key == Key.Up);
                e.Handled = true;
            }
        }

        // Empty text clears Value; text that is no number leaves it.
        private void readText() {
            T typed;
            if (textBox.Text.Trim().Length == 0) {
                Value = null;
            } else if (tryParse(textBox.Text.Trim(), out typed)) {
                Value = typed;
            }
        }

        private void typeText() {
            if (matching) {
                return;
            }
            matching = true;
            readText();
            matching = false;
        }

        // Text that is no number gives back the shown Value.
        private void commitText() {
            readText();
            showValue();
        }

        protected void showValue() {
            matching = true;
            textBox.Text = Value == null ? "" : format(Value.Value);
            matching = false;
        }

        private static object coerceValue(DependencyObject d, object value) {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            if (value == null) {
                return null;
            }
            T v = (T)value;
            if (upDown.Minimum != null && Comparer<T>.Default.Compare(v, upDown.Minimum.Value) < 0) {
                v = upDown.Minimum.Value;
            }
            if (upDown.Maximum != null && Comparer<T>.Default.Compare(v, upDown.Maximum.Value) > 0) {
                v = upDown.Maximum.Value;
            }
            return v;
        }

        private static void valueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            UpDownBase<T> upDown = (UpDownBase<T>)d;
            if (!upDown.matching) {
                upDown.showValue();
            }
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
