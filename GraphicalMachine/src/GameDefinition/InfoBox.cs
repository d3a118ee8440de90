using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace GameDefinition
{
    /// <summary>
    /// Information about count of some machine type.
    /// </summary>
    class InfoBox : Grid
    {
        /// <summary>
        /// Size (width and hight) for machine.
        /// </summary>
        private Point realSize;
        /// <summary>
        /// Image of machine.
        /// </summary>
        private FrameworkElement visual;
        /// <summary>
        /// Access to image of machine.
        /// </summary>
        public FrameworkElement Visual
        {
            get { return visual; }
        }
        /// <summary>
        /// Count.
        /// </summary>
        private float amount = 0;
        /// <summary>
        /// Access to count.
        /// </summary>
        public float Count
        {
            get { return amount; }
        }
        /// <summary>
        /// Access to width of image.
        /// </summary>
        public double VisualWidth
        {
            // Width and height come from the size passed in, not from the measured size of the
            // visual.
            get { return realSize.X; }
        }
        /// <summary>
        /// Access to height of image.
        /// </summary>
        public double VisualHeight
        {
            get { return realSize.Y; }
        }
        /// <summary>
        /// Label with count.
        /// </summary>
        private Label countLabel;
        /// <summary>
        /// Creates info box.
        /// </summary>
        /// <param name="visual">Image of machine.</param>
        /// <param name="count">Count.</param>
        /// <param name="realSize">Size (width and hight) of machine.</param>
        public InfoBox(FrameworkElement visual, float count, Point realSize)
        {
            this.realSize = realSize;
            this.amount = count;
            this.visual = visual;
            // The visual sits on the left and the count label on the right of the same grid cell,
            // with 3 units of padding on the outer edges.
            this.visual.Margin = new System.Windows.Thickness(3, 0, 0, 0);
            this.visual.HorizontalAlignment = HorizontalAlignment.Left;
            countLabel = new Label();
            countLabel.Height = 30;
            countLabel.FontSize = 15;
            countLabel.Margin = new System.Windows.Thickness(0, 0, 3, 0);
            countLabel.HorizontalAlignment = HorizontalAlignment.Right;
            setContentLabel(count);
            this.Children.Add(this.visual);
            this.Children.Add(countLabel);
            // The row is 6 units taller than its taller child, for example a visual 40 high gives
            // 46, and a small visual gives 30 + 6 = 36.
            this.Height = Math.Max(visual.Height + 6, countLabel.Height + 6);
            this.Margin = new System.Windows.Thickness(0);
            // A box whose count is zero or negative is collapsed and takes no space in the menu.
            if (count <= 0)
                this.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Sets count.
        /// </summary>
        /// <param name="newCount">New count.</param>
        public void setCount(float newCount)
        {
            this.amount = newCount;
            setContentLabel(newCount);
            if (newCount <= 0)
                this.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Decreases count.
        /// </summary>
        public void decCount()
        {
            // An infinite count stays infinite after decrement and increment, so an unlimited type
            // never runs out.
            this.amount--;
            setContentLabel(this.amount);
            if (this.amount <= 0)
                this.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Increases count.
        /// </summary>
        public void incCount()
        {
            this.amount++;
            setContentLabel(this.amount);
            // Like the constructor and setCount, a count that rises only to zero stays collapsed.
            if (this.amount > 0)
                this.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Sets content of count label.
        /// </summary>
        /// <param name="value">New count.</param>
        private void setContentLabel(float value)
        {
            // An infinite count hides the number and keeps only the image, so unlimited stock
            // shows no figure.
            if (Single.IsInfinity(value))
            {
                countLabel.Visibility = System.Windows.Visibility.Hidden;
                countLabel.Content = value;
                return;
            }
            countLabel.Visibility = System.Windows.Visibility.Visible;
            // Fractional counts are shown cut toward zero, for example 2.7 shows 2 and -0.5 shows
            // 0.
            countLabel.Content = Math.Truncate(value);
        }
    }
}
