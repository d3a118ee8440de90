/*
 * A spin-box control that keeps an integer in act within min..max. Two buttons step it down or up
 * by krok, and a text box lets the user type it in. The button handlers, the Act setter and the
 * focus-loss handler clamp act and then write it back to textBox1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NumericUpDown {
    public partial class NumericUpDown : UserControl {
        /// <summary>
        /// A Min above max is pinned to max, and act and poc are raised to the new bound.
        /// </summary>
        public int Min { set { min = (value > max) ? max : value; if (poc < min) poc = min; if (act < min) act = min; } get { return min; } }
        public int Max { set { max = (value < min) ? min : value; if (poc > max) poc = max; if (act > max) act = max; } get { return max; } }
        public int Act { set { act = (value > max) ? max : ((value < min) ? min : value); textBox1.Text = act.ToString(); } get { return act; } }
        public int Krok { set { krok = value; } get { return krok; } }
        public int Poc { set { poc = (value > max) ? max : ((value < min) ? min : value); } get { return poc; } }

        /// <summary>
        /// Handlers go on the bubbling TextBoxBase.TextChangedEvent of this control, so they fire
        /// for edits in the inner text box, including text set by the handlers below.
        /// </summary>
        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextBoxBase.TextChangedEvent, value); }
            remove { RemoveHandler(TextBoxBase.TextChangedEvent, value); }
        }

        public NumericUpDown() {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e) {
            // Steps down by krok but never below min. For example, act 1, krok 3 and min 0 give
            // -2, so act becomes 0.
            if (act - krok >= min)
                act -= krok;
            else
                act = min;
            textBox1.Text = act.ToString();
        }

        private void button2_Click(object sender, RoutedEventArgs e) {
            if (act + krok <= max)
                act += krok;
            else
                act = max;
            textBox1.Text = act.ToString();
        }

        private void textBox1_Loaded(object sender, RoutedEventArgs e) {
            textBox1.Text = act.ToString();
        }

        private void textBox1_LostFocus(object sender, RoutedEventArgs e) {
            int n;
            // If the text does not parse, act stays the same and the write below puts its old
            // value back in the box. Parsed values outside min..max are clamped.
            if (int.TryParse(textBox1.Text, out n)) {
                if (n > max)
                    act = max;
                else if (n < min)
                  act = min;
                else
                    act = n;
            }
            textBox1.Text = act.ToString();
        }

        /// <summary>
        /// The defaults give a range of 0 to 10, a step of 1 and a start at 0.
        /// </summary>
        int min = 0, act = 0, max = 10, krok = 1, poc = 0;
    }
}
