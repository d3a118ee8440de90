/*
 * Computes the box and endpoint placement for an arc between two canvas points, empties the canvas
 * while keeping the background, and moves keyboard focus onward. computeArcInfo is called from
 * draw and arcHeightChanged, which add a one-unit margin and position the Path from its result.
 * enterPressed and moveFocus make an edited text box lose focus, so its LostKeyboardFocus handler
 * commits the typed value.
 */
namespace DrawShape
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    public partial class DrawShapeControl : UserControl
    {

        /// <summary>
        /// Returns the width and height of the box holding the arc from X to Y at the given arc
        /// height, plus both endpoints relative to that box. Example: X=(0,0), Y=(100,0), height
        /// 50: tetiva=50, angleX=0, XArcHeight=YArcHeight=50, and the final else branch gives width
        /// 100, height 50, start (0,50), end (100,50), so the chord lies on the bottom edge.
        /// </summary>
        private ArcInfo computeArcInfo(Point X, Point Y, double arcHeight)
        {
            double sirina, visina;
            Point StartPoint, EndPoint;
            // tetiva is half the distance between the points; equal points give 0 and make
            // h/tetiva NaN, which draw avoids by nudging the end point.
            double tetiva = Math.Sqrt((X.X-Y.X)*(X.X-Y.X) + (X.Y-Y.Y)*(X.Y-Y.Y)) / 2;
            Point center = new Point(Math.Min(X.X, Y.X) + Math.Abs((X.X - Y.X) / 2), Math.Min(X.Y, Y.Y) + Math.Abs((X.Y - Y.Y) / 2));
            double h = Math.Abs(X.Y - center.Y);
            double angleX = Math.Asin(h / tetiva);
            double angleY = Math.PI / 2 - angleX;
            // Blends by chord angle: a horizontal chord adds the full arc height vertically, and a
            // vertical chord adds it horizontally.
            double XArcHeight = (angleX / (Math.PI / 2)) * arcHeight + (angleY / (Math.PI / 2)) * tetiva;
            double YArcHeight = (angleY / (Math.PI / 2)) * arcHeight + (angleX / (Math.PI / 2)) * tetiva;
            if(X.X < Y.X)
            {
                if(X.Y < Y.Y)
                {
                    sirina = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(center.X - X.X) + XArcHeight);
                    visina = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(center.Y - Y.Y) + YArcHeight);
                    StartPoint = new Point(0, visina - Math.Abs(X.Y - Y.Y));
                    EndPoint = new Point(Math.Abs(X.X - Y.X), visina);
                }
                else
                {
                    sirina = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(center.X - Y.X) + XArcHeight);
                    visina = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(center.Y - X.Y) + YArcHeight);
                    StartPoint = new Point(sirina - Math.Abs(X.X - Y.X), visina);
                    EndPoint = new Point(sirina, visina - Math.Abs(X.Y - Y.Y));
                }
            }
            else
            {
                if (X.Y < Y.Y)
                {
                    sirina = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(center.X - Y.X) + XArcHeight);
                    visina = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(center.Y - X.Y) + YArcHeight);
                    StartPoint = new Point(Math.Abs(X.X - Y.X), 0);
                    EndPoint = new Point(0, Math.Abs(X.Y - Y.Y));
                }
                else
                {
                    sirina = Math.Max(Math.Abs(X.X - Y.X), Math.Abs(center.X - X.X) + XArcHeight);
                    visina = Math.Max(Math.Abs(X.Y - Y.Y), Math.Abs(center.Y - Y.Y) + YArcHeight);
                    StartPoint = new Point(sirina, Math.Abs(X.Y - Y.Y));
                    EndPoint = new Point(sirina - Math.Abs(X.X - Y.X), 0);
                }
            }
            return new ArcInfo(StartPoint, EndPoint, sirina, visina);
        }

        private void clear(object sender, RoutedEventArgs e)
        {
            // Each Path raises ShapeRemoved before the whole canvas is emptied.
            foreach(Object child in screen.Children)
            {
                if (child is Path)
                {
                    ShapeEventArgs newArgs = new ShapeEventArgs((Path)child) { RoutedEvent = DrawShapeControl.ShapeRemovedEvent };
                    RaiseEvent(newArgs);
                }
            }
            screen.Children.Clear();
            // While moving the background, the resize panel is kept and the border is re-added
            // below.
            if (currentAction != actionList.moveBackground)
            {
                contentForMore.Children.Clear();
            }
            if (userBackground != null)
            {
                screen.Children.Add(userBackground);
            }
            if(userBackgroundBorder != null)
            {
                screen.Children.Add(userBackgroundBorder);
            }
            selectedShapeInstance = null;
            // A draw handler still attached sees these nulls on the next move and detaches itself.
            lastPoint = null;
        }

        private void enterPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                moveFocus(sender, e);
            }
        }

        private void moveFocus(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
        }
    }
}
