// Replacement for AvalonDock's ResizingPanel, written from MachineBuilder's callers
// (SignalPatternWPFEditor): a Panel that lays its children side by side along Orientation and splits its
// length among them by each child's attached ResizeWidth, a GridLength: pixels, or a star share of what
// the pixel ones leave (Auto counts as one star). Default is one star.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// Lays its children end to end along Orientation, each child taking its ResizeWidth out of the
    /// panel's length. In this stub no splitters are placed between the children, so the user can't
    /// drag to change their lengths, unlike AvalonDock, whose ResizingPanel puts a splitter between
    /// neighbouring children.
    /// </summary>
    public class ResizingPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ResizingPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ResizeWidthProperty = DependencyProperty.RegisterAttached("ResizeWidth", typeof(GridLength), typeof(ResizingPanel),
            new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static GridLength GetResizeWidth(UIElement element)
        {
            return (GridLength)element.GetValue(ResizeWidthProperty);
        }

        public static void SetResizeWidth(UIElement element, GridLength value)
        {
            element.SetValue(ResizeWidthProperty, value);
        }

        // The length along Orientation of each child out of length (infinite stays infinite).
        private double[] lengths(double length)
        {
            double pixels = 0, stars = 0;
            foreach (UIElement child in InternalChildren)
            {
                GridLength l = GetResizeWidth(child);
                if (l.IsAbsolute)
                    pixels += l.Value;
                else
                    stars += l.IsStar ? l.Value : 1;
            }
            double rest = Math.Max(0, length - pixels);
            double[] ret = new double[InternalChildren.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                GridLength l = GetResizeWidth(InternalChildren[i]);
                ret[i] = l.IsAbsolute ? l.Value : rest * (l.IsStar ? l.Value : 1) / stars;
            }
            return ret;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double[] l = lengths(horizontal ? availableSize.Width : availableSize.Height);
            double along = 0, across = 0;
            for (int i = 0; i < l.Length; i++)
            {
                UIElement child = InternalChildren[i];
                child.Measure(horizontal ? new Size(l[i], availableSize.Height) : new Size(availableSize.Width, l[i]));
                if (double.IsInfinity(l[i]))
                    along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                else
                    along += l[i];
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double[] l = lengths(horizontal ? finalSize.Width : finalSize.Height);
            double at = 0;
            for (int i = 0; i < l.Length; i++)
            {
                InternalChildren[i].Arrange(horizontal ? new Rect(at, 0, l[i], finalSize.Height) : new Rect(0, at, finalSize.Width, l[i]));
                at += l[i];
            }
            return finalSize;
        }
    }
}
