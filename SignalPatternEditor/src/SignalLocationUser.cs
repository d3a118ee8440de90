using System.Windows;
using System.Windows.Controls;
using LocationSetter;

namespace SignalPatternEditor
{
    /// <summary>
    /// Takes the shapes from the LocationSetter program into the location image of the signal
    /// being edited.
    /// </summary>
    class SignalLocationUser : ISignalLocationSetterUser
    {
        /// <summary>
        /// Location image of the edited signal; its DataContext is bound to the signal's
        /// SignalValues.
        /// </summary>
        private Image destination;

        public void setDestination(Image destination)
        {
            this.destination = destination;
        }

        public void save(SignalShape[] createdSignals)
        {
            // SetCurrentValue keeps the two-way binding, so the shapes reach SignalValues.
            destination.SetCurrentValue(FrameworkElement.DataContextProperty, createdSignals);
        }
    }
}
