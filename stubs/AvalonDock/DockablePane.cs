// Replacement for AvalonDock's DockablePane and DocumentPane, written from MachineBuilder's callers
// (SignalPatternWPFEditor): a TabControl whose Items are DockableContents, one tab each headed by its
// Title. A hidden content keeps its place in Items but has no tab and is never the one shown. Adding or
// removing a content tells it its pane and tells the DockingManager around the pane.
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockablePane : TabControl
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            DockingManager manager = DockingManager.around(this);
            if (e.OldItems != null)
                foreach (DockableContent content in e.OldItems)
                {
                    content.pane = null;
                    content.updateState();
                    if (manager != null)
                        manager.DockableContents.Remove(content);
                }
            if (e.NewItems != null)
                foreach (DockableContent content in e.NewItems)
                {
                    content.pane = this;
                    content.updateState();
                    if (manager != null)
                        manager.DockableContents.Add(content);
                }
            base.OnItemsChanged(e);
            selectShown();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            selectShown();
        }

        // Unless a shown content is selected, the first shown one (or none) is.
        internal void selectShown()
        {
            DockableContent selected = SelectedItem as DockableContent;
            if (selected == null || selected.State != DockableContentState.Docked)
                SelectedItem = Items.OfType<DockableContent>().FirstOrDefault(c => c.State == DockableContentState.Docked);
        }
    }

    // The pane of the program windows; it works as a DockablePane.
    public class DocumentPane : DockablePane
    {
    }
}
