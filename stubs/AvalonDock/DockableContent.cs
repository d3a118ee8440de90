// Replacement for AvalonDock's DockableContent and DockableContentState, written from MachineBuilder's
// callers (SignalPatternWPFEditor, ProgramStateConverter): a tab of a pane (its Content's logical
// parent is the DockableContent), headed by Title. Hide takes away its tab but keeps it in its pane, Show
// gives a hidden tab back and brings it to the front, Activate brings it to the front, and Close hides it
// (HideOnClose) or takes it out of its pane, so its Parent becomes null. State tells which of these holds
// and StateChanged is raised when it changes.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public enum DockableContentState
    {
        // Not in a pane.
        None,
        // In a pane with its tab.
        Docked,
        // In a pane without a tab.
        Hidden
    }

    public class DockableContent : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockableContent),
            new PropertyMetadata(null, (d, e) => ((DockableContent)d).Header = e.NewValue));
        private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly("State", typeof(DockableContentState), typeof(DockableContent),
            new PropertyMetadata(DockableContentState.None, (d, e) => ((DockableContent)d).RaiseEvent(new RoutedEventArgs(StateChangedEvent))));
        public static readonly DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;
        public static readonly RoutedEvent StateChangedEvent = EventManager.RegisterRoutedEvent("StateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DockableContent));

        // The pane whose Items hold this content; the pane sets it.
        internal DockablePane pane;

        public DockableContent()
        {
            IsCloseable = true;
            HideOnClose = true;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsCloseable { get; set; }

        public bool HideOnClose { get; set; }

        public DockableContentState State
        {
            get { return (DockableContentState)GetValue(StateProperty); }
        }

        public event RoutedEventHandler StateChanged
        {
            add { AddHandler(StateChangedEvent, value); }
            remove { RemoveHandler(StateChangedEvent, value); }
        }

        internal void updateState()
        {
            if (pane == null)
                SetValue(StatePropertyKey, DockableContentState.None);
            else
                SetValue(StatePropertyKey, Visibility == Visibility.Visible ? DockableContentState.Docked : DockableContentState.Hidden);
        }

        public void Show()
        {
            // A content that already has its tab leaves its pane's selection as it is.
            if (State == DockableContentState.Docked)
                return;
            Visibility = Visibility.Visible;
            updateState();
            Activate();
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            updateState();
            if (pane != null)
                pane.selectShown();
        }

        public void Activate()
        {
            if (pane != null && State == DockableContentState.Docked)
                pane.SelectedItem = this;
        }

        public void Close()
        {
            if (!IsCloseable)
                return;
            if (HideOnClose)
                Hide();
            else if (pane != null)
                pane.Items.Remove(this);
        }
    }
}
