// Replacement for the ZoomAndPan assembly's ZoomAndPanControl, written from MachineBuilder's callers
// (Flowchart): shows its content scaled by ContentScale, with the content point
// (ContentOffsetX, ContentOffsetY) at its top left corner; the offsets are kept so that the content stays in view.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZoomAndPan
{
    /// <summary>
    /// Unlike the library's ZoomAndPanControl, which also implements IScrollInfo so that a
    /// ScrollViewer can scroll it, this stub has no scrolling interface and moves only through its
    /// offset and scale properties.
    /// </summary>
    public class ZoomAndPanControl : ContentControl
    {
        public const double MinContentScale = 0.1;
        public const double MaxContentScale = 10.0;
        private const double AnimationDuration = 0.4;

        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(1.0, ContentTransform_Changed, (d, value) => Clamp((double)value)));
        public static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register("ContentOffsetX", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, ContentTransform_Changed, (d, value) => ((ZoomAndPanControl)d).InView((double)value, true)));
        public static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register("ContentOffsetY", typeof(double), typeof(ZoomAndPanControl),
            new FrameworkPropertyMetadata(0.0, ContentTransform_Changed, (d, value) => ((ZoomAndPanControl)d).InView((double)value, false)));

        // screen point = (content point - offset) * scale
        private readonly TranslateTransform offsetTransform = new TranslateTransform();
        private readonly ScaleTransform scaleTransform = new ScaleTransform();

        public ZoomAndPanControl()
        {
            ClipToBounds = true;
        }

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        // The visible part of the content, in content units.
        public double ContentViewportWidth
        {
            get { return ActualWidth / ContentScale; }
        }

        public double ContentViewportHeight
        {
            get { return ActualHeight / ContentScale; }
        }

        // The content point at the centre of the view.
        public double ContentZoomFocusX
        {
            get { return ContentOffsetX + ContentViewportWidth / 2; }
        }

        public double ContentZoomFocusY
        {
            get { return ContentOffsetY + ContentViewportHeight / 2; }
        }

        // Zooms keeping contentPoint where it is on the screen.
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            newContentScale = Clamp(newContentScale);
            double scaleRatio = ContentScale / newContentScale;
            ContentOffsetX = contentZoomFocus.X - (contentZoomFocus.X - ContentOffsetX) * scaleRatio;
            ContentOffsetY = contentZoomFocus.Y - (contentZoomFocus.Y - ContentOffsetY) * scaleRatio;
            ContentScale = newContentScale;
        }

        // Fits the content rectangle into the view, centred.
        public void AnimatedZoomTo(Rect contentRect)
        {
            double newScale = Clamp(Math.Min(ActualWidth / contentRect.Width, ActualHeight / contentRect.Height));
            AnimatedZoomTo(newScale, new Rect(
                contentRect.X + (contentRect.Width - ActualWidth / newScale) / 2,
                contentRect.Y + (contentRect.Height - ActualHeight / newScale) / 2, 0, 0));
        }

        // Zooms about the centre of the view.
        public void AnimatedZoomTo(double newScale)
        {
            newScale = Clamp(newScale);
            AnimatedZoomTo(newScale, new Rect(
                ContentZoomFocusX - ActualWidth / newScale / 2,
                ContentZoomFocusY - ActualHeight / newScale / 2, 0, 0));
        }

        // Goes to the scale with the rectangle's top left corner at the view's top left corner.
        public void AnimatedZoomTo(double newScale, Rect contentRect)
        {
            AnimationHelper.StartAnimation(this, ContentScaleProperty, newScale, AnimationDuration, null);
            AnimationHelper.StartAnimation(this, ContentOffsetXProperty, contentRect.X, AnimationDuration, null);
            AnimationHelper.StartAnimation(this, ContentOffsetYProperty, contentRect.Y, AnimationDuration, null);
        }

        // Shows the whole content.
        public void AnimatedScaleToFit()
        {
            var content = (FrameworkElement)Content;
            AnimatedZoomTo(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
        }

        // Pans contentPoint to the centre of the view.
        public void AnimatedSnapTo(Point contentPoint)
        {
            AnimatedZoomTo(ContentScale, new Rect(contentPoint.X - ContentViewportWidth / 2, contentPoint.Y - ContentViewportHeight / 2, 0, 0));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            var element = newContent as UIElement;
            if (element != null)
            {
                var transform = new TransformGroup();
                transform.Children.Add(offsetTransform);
                transform.Children.Add(scaleTransform);
                element.RenderTransform = transform;
            }
        }

        // The content is measured and laid out at its full size; the transform places it.
        protected override Size MeasureOverride(Size constraint)
        {
            Size contentSize = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(Math.Min(constraint.Width, contentSize.Width), Math.Min(constraint.Height, contentSize.Height));
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
            {
                var child = (UIElement)GetVisualChild(0);
                child.Arrange(new Rect(child.DesiredSize));
            }
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        private static double Clamp(double scale)
        {
            return Math.Max(MinContentScale, Math.Min(MaxContentScale, scale));
        }

        // An offset lies between 0 and the content's size less the visible part, and never below 0.
        private double InView(double offset, bool horizontal)
        {
            var content = Content as FrameworkElement;
            double contentSize = content == null ? 0 : horizontal ? content.ActualWidth : content.ActualHeight;
            return Math.Max(0, Math.Min(offset, contentSize - (horizontal ? ContentViewportWidth : ContentViewportHeight)));
        }

        private static void ContentTransform_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomAndPanControl)d;
            if (e.Property == ContentScaleProperty)
            {
                control.CoerceValue(ContentOffsetXProperty);
                control.CoerceValue(ContentOffsetYProperty);
            }
            control.offsetTransform.X = -control.ContentOffsetX;
            control.offsetTransform.Y = -control.ContentOffsetY;
            control.scaleTransform.ScaleX = control.ContentScale;
            control.scaleTransform.ScaleY = control.ContentScale;
        }
    }
}
