// Replacement for Extended.Wpf.Toolkit's (Xceed.Wpf.Toolkit) DoubleUpDown, written from MachineBuilder's
// callers (SignalColorSetter: gradient centre and origin). The work is done in UpDownBase; FormatString
// is the .NET format the shown value is written with (for example "F2").
namespace Xceed.Wpf.Toolkit {
    public class DoubleUpDown : UpDownBase<double> {
        private string formatString;

        public string FormatString {
            get { return formatString; }
            set { formatString = value; showValue(); }
        }

        protected override double add(double a, double b, bool up) {
            return up ? a + b : a - b;
        }
        protected override bool tryParse(string text, out double value) {
            return double.TryParse(text, out value);
        }
        protected override string format(double value) {
            return value.ToString(formatString);
        }
    }
}
