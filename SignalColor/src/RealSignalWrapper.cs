/*
 * Holds signal display pieces: RealSignalWrapper links a SignalShape to the ColoredShape that
 * shows it, and ColoredShape pairs a WPF Shape with a flag telling whether its colour has been
 * set. Both hold public fields and have no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using LocationSetter;

namespace SignalColor{
    class RealSignalWrapper{
        public SignalShape realSignal;
        public ColoredShape realSignalVizualization;

        public RealSignalWrapper(SignalShape realSignal, ColoredShape realSignalVizualization) {
            this.realSignal = realSignal;
            this.realSignalVizualization = realSignalVizualization;
        }
    }

    class ColoredShape{
        public bool isColorSet;
        public Shape shape;

        public ColoredShape(bool isColorSet, Shape shape) {
            this.isColorSet = isColorSet;
            this.shape = shape;
        }
    }
}
