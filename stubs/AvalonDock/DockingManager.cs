// Replacement for AvalonDock's DockingManager, written from MachineBuilder's callers
// (SignalPatternWPFEditor): a ContentControl whose Content is the layout (ResizingPanels of panes), drawn
// on its Background, and DockableContents, a list of every DockableContent in that layout, kept up to
// date as the panes gain or lose contents after the layout is set.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        private ObservableCollection<DockableContent> dockableContents = new ObservableCollection<DockableContent>();

        public ObservableCollection<DockableContent> DockableContents
        {
            get { return dockableContents; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            dockableContents.Clear();
            collect(newContent);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        // Adds the DockableContents found below element in the logical tree.
        private void collect(object element)
        {
            if (element is DockableContent)
                dockableContents.Add((DockableContent)element);
            else if (element is DependencyObject)
                foreach (object child in LogicalTreeHelper.GetChildren((DependencyObject)element))
                    collect(child);
        }

        // The DockingManager whose layout holds element, or null.
        internal static DockingManager around(DependencyObject element)
        {
            while (element != null && !(element is DockingManager))
                element = LogicalTreeHelper.GetParent(element);
            return (DockingManager)element;
        }
    }
}
