// Replacement for Extended.Wpf.Toolkit's (Xceed.Wpf.Toolkit) IntegerUpDown, written from MachineBuilder's
// callers (MainWindow: world gravity, GraphicalWPFEditor: a machine's weight, SignalColorSetter:
// gradient angle). The work is done in UpDownBase.
namespace Xceed.Wpf.Toolkit {
    public class IntegerUpDown : UpDownBase<int> {
        protected override int add(int a, int b, bool up) {
            return up ? a + b : a - b;
        }
        protected override bool tryParse(string text, out int value) {
            return int.TryParse(text, out value);
        }
    }
}
