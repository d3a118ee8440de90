// Replacement for the ZoomAndPan assembly's AnimationHelper, written from MachineBuilder's callers
// (Flowchart, ZoomAndPanControl): animates a double property to a value.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ZoomAndPan
{
    public static class AnimationHelper
    {
        // The property keeps toValue once the animation ends; completed is called then.
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completed)
        {
            var animation = new DoubleAnimation((double)animatableElement.GetValue(dependencyProperty), toValue, new Duration(TimeSpan.FromSeconds(animationDurationSeconds)));
            animation.FillBehavior = FillBehavior.Stop;
            if (completed != null)
            {
                animation.Completed += completed;
            }
            animatableElement.SetValue(dependencyProperty, toValue);
            animatableElement.BeginAnimation(dependencyProperty, animation);
        }
    }
}
