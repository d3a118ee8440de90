/*
 * Keeps up to three WPF elements, placed on a Canvas, moving and transforming as one body. The
 * constructor reads their Canvas positions and explicit sizes, stores their bounding box and each
 * element's offset inside it, and stacks them by z-index. Later calls reuse those stored offsets,
 * so setPosition, initPosition and setTranstormation keep the arrangement fixed wherever the group
 * goes. setParent adds the elements, plus an optional Grid drawn beneath them, to a canvas, and
 * unsetParent takes them out. Event and menu helpers spread one handler or menu over the present
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GeneralTools;
using System.Windows.Input;

namespace GraphicalMachine
{
    /// <summary>
    /// ThreeFrameworkElementsAsOne is class containing three FrameworkElements, top, bottom and center/main. 
    /// When class is initialiaze, it must compute each FrameworkElement size and relative position.
    /// </summary>
    public class ThreeFrameworkElementsAsOne
    {

        /// <summary>
        /// Canvas the elements were added to by setParent; null while the group is detached.
        /// </summary>
        private Canvas parent           = null;
        private FrameworkElement bottomElement = null;
        private FrameworkElement mainElement   = null;
        private FrameworkElement topElement    = null;
        /// <summary>
        /// Optional Grid placed under the elements at z-index -4 and added to the same canvas as
        /// they are.
        /// </summary>
        private Grid around = null;

        /// <summary>
        /// Bounding box width (X) and height (Y) of the present elements, computed once in the
        /// constructor.
        /// </summary>
        private Point size = new Point(0, 0);
        /// <summary>
        /// elementShift and elementSize describe the caller's body frame: its top-left corner and
        /// its extent. The per-element shifts below are measured against this frame.
        /// </summary>
        private Point elementShift = new Point(0, 0);
        private Point elementSize = new Point(0, 0);

        /// <summary>
        /// Offset of each element inside the body frame: its Canvas position minus the bounding box
        /// corner minus elementShift.
        /// </summary>
        private Point bottomElementShift = new Point(0, 0);
        private Point mainElementShift = new Point(0, 0);
        private Point topElementShift = new Point(0, 0);

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="elementShift">What is the top left corner. It can be negative.</param>
        /// <param name="elementSize">Actual width and height of element.</param>
        /// <param name="bottomElement"></param>
        /// <param name="mainElement"></param>
        /// <param name="topElement"></param>
        public ThreeFrameworkElementsAsOne(Point elementShift, Point elementSize, 
                                           FrameworkElement bottomElement, FrameworkElement mainElement, FrameworkElement topElement)
        {
            this.elementSize = elementSize;
            this.elementShift = elementShift;
            this.bottomElement = bottomElement;
            this.mainElement = mainElement;
            this.topElement = topElement;
            // Z-indices -2, 0 and 2 stack bottom, main and top in that order, which leaves -4 free
            // for the Grid beneath them.
            setZIndex(bottomElement, -2);
            setZIndex(mainElement, 0);
            setZIndex(topElement, 2);

            // Positions come from Canvas.Left/Top and sizes from the explicit Width/Height, all of
            // which are NaN in WPF unless set. A NaN would carry into size and every shift, so
            // elements need these set before this runs. Absent elements give zero values.
            Point positionBottom       = getPosition(bottomElement);
            Size  sizeBottom           = getSize(bottomElement);
            Point positionMain         = getPosition(mainElement);
            Size  sizeMain             = getSize(mainElement);
            Point positionTop          = getPosition(topElement);
            Size  sizeTop              = getSize(topElement);

            double maxX = MinMax.max(positionBottom.X + sizeBottom.Width,  positionMain.X + sizeMain.Width,  positionTop.X + sizeTop.Width,  bottomElement == null, mainElement == null, topElement == null);
            double minX = MinMax.min(positionBottom.X,                     positionMain.X,                   positionTop.X,                   bottomElement == null, mainElement == null, topElement == null);
            double maxY = MinMax.max(positionBottom.Y + sizeBottom.Height, positionMain.Y + sizeMain.Height, positionTop.Y + sizeTop.Height, bottomElement == null, mainElement == null, topElement == null);
            double minY = MinMax.min(positionBottom.Y,                     positionMain.Y,                   positionTop.Y,                   bottomElement == null, mainElement == null, topElement == null);
            // For example, take bottom at (10,20) sized 100 by 50, main at (5,30) sized 90 by 40,
            // and no top. If MinMax returns the extremes of the present elements, the box runs
            // from (5,20) to (110,70), so size is (105,50).
            size.X = maxX - minX;
            size.Y = maxY - minY;

            // Continuing the example with elementShift (-2,-3): the bottom shift is (10-5+2,
            // 20-20+3) = (7,3) and the main shift is (5-5+2, 30-20+3) = (2,13).
            bottomElementShift.X = positionBottom.X - minX - elementShift.X;
            bottomElementShift.Y = positionBottom.Y - minY - elementShift.Y;
            mainElementShift.X = positionMain.X - minX - elementShift.X;
            mainElementShift.Y = positionMain.Y - minY - elementShift.Y;
            topElementShift.X = positionTop.X - minX - elementShift.X;
            topElementShift.Y = positionTop.Y - minY - elementShift.Y;
        }

        /// <summary>
        /// Return true, if class is initialize, else false.
        /// </summary>
        /// <returns></returns>
        public bool isDefined()
        {
            // The group counts as defined when at least one of the three elements is non-null.
            return bottomElement != null || mainElement != null || topElement != null;
        }

        #region properties
        /// <summary>
        /// Return width of all elements together, by concepts of this class.
        /// </summary>
        public double Width
        {
            // Width and Height report the box measured in the constructor. They are not refreshed
            // when elements are later resized or moved.
            get { return size.X; }
        }
        /// <summary>
        /// Return height of all elements together, by concepts of this class.
        /// </summary>
        public double Height
        {
            get { return size.Y; }
        }
        /// <summary>
        /// Write-only: the value is copied to each present element, and there is no getter.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            set
            {
                if (bottomElement != null)
                    bottomElement.HorizontalAlignment = value;
                if (mainElement != null)
                    mainElement.HorizontalAlignment = value;
                if (topElement != null)
                    topElement.HorizontalAlignment = value;
            }
        }
        public VerticalAlignment VerticalAlignment
        {
            set
            {
                if (bottomElement != null)
                    bottomElement.VerticalAlignment = value;
                if (mainElement != null)
                    mainElement.VerticalAlignment = value;
                if (topElement != null)
                    topElement.VerticalAlignment = value;
            }
        }
        #endregion
        #region centerPosition

        /// <summary>
        /// Return physical mass center of all elements. IT DON'T RETURN teoretical mass center of element, which is different to real ceter position.
        /// </summary>
        /// <returns></returns>
        public Point getElementCenterPosition(Point teoreticalLUPositionOfVisual)
        {
            // Adds half of elementSize to the given top-left and subtracts the MinMax.min of the
            // shifts on each axis. For example, p (0,0), elementSize (40,20) and minimum shifts
            // (2,3) give (18,7). getPosition(Point) undoes exactly this, so it maps the result
            // back to p.
            return new Point(teoreticalLUPositionOfVisual.X + elementSize.X / 2 - MinMax.min(bottomElementShift.X, mainElementShift.X, topElementShift.X, bottomElement == null, mainElement == null, topElement == null),
                             teoreticalLUPositionOfVisual.Y + elementSize.Y / 2 - MinMax.min(bottomElementShift.Y, mainElementShift.Y, topElementShift.Y, bottomElement == null, mainElement == null, topElement == null));
        }

        public Point getCenterPosition()
        {
            // The corner comes from the elements' current Canvas positions, but the size is the
            // one from the constructor. After a resize, the result is the centre of a box of the
            // old size.
            Point positionBottom = getPosition(bottomElement);
            Point positionMain = getPosition(mainElement);
            Point positionTop = getPosition(topElement);

            double minX = MinMax.min(positionBottom.X, positionMain.X, positionTop.X, bottomElement == null, mainElement == null, topElement == null);
            double minY = MinMax.min(positionBottom.Y, positionMain.Y, positionTop.Y, bottomElement == null, mainElement == null, topElement == null);

            return new Point(minX + size.X/2, minY + size.Y/2);
        }

        public Point getPosition(Point teoreticalBodyPosition)
        {
            // Subtracts half of elementSize and adds back the same MinMax.min of the shifts, which
            // reverses getElementCenterPosition.
            return new Point(teoreticalBodyPosition.X - elementSize.X / 2 + MinMax.min(bottomElementShift.X, mainElementShift.X, topElementShift.X, bottomElement == null, mainElement == null, topElement == null),
                             teoreticalBodyPosition.Y - elementSize.Y / 2 + MinMax.min(bottomElementShift.Y, mainElementShift.Y, topElementShift.Y, bottomElement == null, mainElement == null, topElement == null));
        }

        public Point getPosition()
        {
            // Returns the group's current top-left corner, taken as the MinMax.min of the three
            // Canvas positions.
            Point positionBottom = getPosition(bottomElement);
            Point positionMain = getPosition(mainElement);
            Point positionTop = getPosition(topElement);

            double minX = MinMax.min(positionBottom.X, positionMain.X, positionTop.X, bottomElement == null, mainElement == null, topElement == null);
            double minY = MinMax.min(positionBottom.Y, positionMain.Y, positionTop.Y, bottomElement == null, mainElement == null, topElement == null);

            return new Point(minX, minY);
        }

        #endregion
        #region parent

        public bool isParentSet()
        {
            return parent != null;
        }

        public bool isParent(Canvas parent)
        {
            // Dereferences the stored canvas directly, so call it only after setParent has
            // attached the group to a canvas.
            return this.parent.Equals(parent);
        }

        /// <summary>
        /// Add this group of elements into some canvas.
        /// </summary>
        /// <param name="parent"></param>
        public void setParent(Canvas parent)
        {
            // Detaching first avoids adding the same elements to two panels. WPF throws if an
            // element already has a logical parent. unsetParent drops the Grid, so it is kept here.
            Grid keptAround = around;
            if (isParentSet())
                unsetParent();
            // A null canvas leaves the group detached and returns before around is restored, so
            // the Grid reference is dropped as well.
            if (parent == null)
                return;
            if (bottomElement != null)
                parent.Children.Add(bottomElement);
            if (mainElement != null)
                parent.Children.Add(mainElement);
            if (topElement != null)
                parent.Children.Add(topElement);
            this.parent = parent;
            // Restoring the field before setAround lets it re-add the Grid to the new canvas at
            // the Canvas position the Grid already carries.
            around = keptAround;
            setAround();
            
        }

        /// <summary>
        /// Delete this group of elements from parent, if parent was set.
        /// </summary>
        public void unsetParent()
        {
            // The Grid goes first, while parent is still set, so unsetAround can still remove it
            // from that canvas.
            unsetAround();
            if (parent == null)
                return;
            // Contains guards each removal, so an element already taken out of the canvas
            // elsewhere is skipped.
            if (bottomElement != null && parent.Children.Contains(bottomElement))
                parent.Children.Remove(bottomElement);
            if (mainElement != null && parent.Children.Contains(mainElement))
                parent.Children.Remove(mainElement);
            if (topElement != null && parent.Children.Contains(topElement))
                parent.Children.Remove(topElement);
            parent = null;
        }

        #endregion

        #region change

        /// <summary>
        /// elementShift cancels out of each sum, leaving every element at its constructor position
        /// minus the box corner. The box's top-left therefore lands on the canvas origin. In the
        /// constructor example, bottom goes to (5,0) and main to (0,10).
        /// </summary>
        public void initPosition()
        {
            if (bottomElement != null)
            {
                Canvas.SetLeft(bottomElement,   elementShift.X + bottomElementShift.X);
                Canvas.SetTop(bottomElement,    elementShift.Y + bottomElementShift.Y);
            }
            if (mainElement != null)
            {
                Canvas.SetLeft(mainElement,     elementShift.X + mainElementShift.X);
                Canvas.SetTop(mainElement,      elementShift.Y + mainElementShift.Y);
            }
            if (topElement != null)
            {
                Canvas.SetLeft(topElement,      elementShift.X + topElementShift.X);
                Canvas.SetTop(topElement,       elementShift.Y + topElementShift.Y);
            }
        }

        /// <summary>
        /// bodyPosition is the centre of the elementSize body: each element goes to that centre,
        /// minus half the size, plus its own shift. For example, elementSize (40,20), bodyPosition
        /// (100,100) and shift (7,3) put the element at (87,93).
        /// </summary>
        public void setPosition(Point bodyPosition)
        {
            if (bottomElement != null)
            {
                Canvas.SetLeft(bottomElement, bodyPosition.X - elementSize.X / 2 + bottomElementShift.X);
                Canvas.SetTop(bottomElement, bodyPosition.Y - elementSize.Y / 2 + bottomElementShift.Y);
            }
            if (mainElement != null)
            {
                Canvas.SetLeft(mainElement, bodyPosition.X - elementSize.X / 2 + mainElementShift.X);
                Canvas.SetTop(mainElement, bodyPosition.Y - elementSize.Y / 2 + mainElementShift.Y);
            }
            if (topElement != null)
            {
                Canvas.SetLeft(topElement, bodyPosition.X - elementSize.X / 2 + topElementShift.X);
                Canvas.SetTop(topElement, bodyPosition.Y - elementSize.Y / 2 + topElementShift.Y);
            }
        }

        /// <summary>
        /// Set angle and scale for all three elements.
        /// </summary>
        /// <param name="elementCenterPosition">center of rotation and scale. set by elementSize parameter in constructor.</param>
        /// <param name="radians">angle in radians</param>
        /// <param name="scaleX">scale in x</param>
        /// <param name="scaleY">scale in y</param>
        public void setTranstormation(Point elementCenterPosition, float radians, int scaleX, int scaleY)
        {
            // Each pivot is the shared centre minus that element's own Canvas.Left/Top, so one
            // canvas point becomes each element's local pivot and all three scale and rotate about
            // the same spot. Current Left/Top are read, so the transform must be rebuilt after the
            // elements move. Scale is added before rotation, and the angle is turned into degrees
            // (pi/2 becomes 90). An integer scale of -1 mirrors the element about the pivot.
            if (bottomElement != null)
            {
                TransformGroup transformGroup = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform((double)scaleX, (double)scaleY, elementCenterPosition.X - Canvas.GetLeft(bottomElement), elementCenterPosition.Y - Canvas.GetTop(bottomElement));
                transformGroup.Children.Add(scaleTransform);
                RotateTransform rotateTransform = new RotateTransform(radians * 360 / (2 * Math.PI), elementCenterPosition.X - Canvas.GetLeft(bottomElement), elementCenterPosition.Y - Canvas.GetTop(bottomElement));
                transformGroup.Children.Add(rotateTransform);
                bottomElement.RenderTransform = transformGroup;
            }
            if (mainElement != null)
            {
                TransformGroup transformGroup = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform((double)scaleX, (double)scaleY, elementCenterPosition.X - Canvas.GetLeft(mainElement), elementCenterPosition.Y - Canvas.GetTop(mainElement));
                transformGroup.Children.Add(scaleTransform);
                RotateTransform rotateTransform = new RotateTransform(radians * 360 / (2 * Math.PI), elementCenterPosition.X - Canvas.GetLeft(mainElement), elementCenterPosition.Y - Canvas.GetTop(mainElement));
                transformGroup.Children.Add(rotateTransform);
                mainElement.RenderTransform = transformGroup;
            }
            if (topElement != null)
            {
                TransformGroup transformGroup = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform((double)scaleX, (double)scaleY, elementCenterPosition.X - Canvas.GetLeft(topElement), elementCenterPosition.Y - Canvas.GetTop(topElement));
                transformGroup.Children.Add(scaleTransform);
                RotateTransform rotateTransform = new RotateTransform(radians * 360 / (2 * Math.PI), elementCenterPosition.X - Canvas.GetLeft(topElement), elementCenterPosition.Y - Canvas.GetTop(topElement));
                transformGroup.Children.Add(rotateTransform);
                topElement.RenderTransform = transformGroup;
            }
        }

        #endregion
        
        public bool isMouseOver()
        {
            // True when the pointer is over any one of the present elements.
            bool result = false;    
            if (bottomElement != null)                
                result |= bottomElement.IsMouseOver;                
            if (mainElement != null)
                result |= mainElement.IsMouseOver;
            if (topElement != null)                
                result |= topElement.IsMouseOver;
                                
            return result;
        }
        public ContextMenu ContextMenu
        {
            get 
            {
                    // Reads the menu from the first present element, in bottom, main, top order.
                    // The setter gives every element the same menu, so after a set any of them
                    // would return it.
                    if (bottomElement != null)
                        return bottomElement.ContextMenu;
                    if (mainElement != null)
                        return mainElement.ContextMenu;
                    if (topElement != null)
                        return topElement.ContextMenu;
                    return null;

            }
            set 
            { 
                if (bottomElement != null)
                    bottomElement.ContextMenu = value;
                if (mainElement != null)
                    mainElement.ContextMenu = value;
                if (topElement != null)
                    topElement.ContextMenu = value;
            }
        }

        public bool isMouseOverContextMenu()
        {
            // The null check looks only at the first present element's menu. The reads below then
            // assume every present element carries a menu, as the setter arranges.
            if (ContextMenu == null)
                return false;
            bool result = false;
            if (bottomElement != null)    
                result |= bottomElement.ContextMenu.IsMouseOver;
            if (mainElement != null)
                result |= mainElement.ContextMenu.IsMouseOver;
            if (topElement != null)
                result |= topElement.ContextMenu.IsMouseOver;
            return result;
        }

        public void setSizeChangedEvent(SizeChangedEventHandler handler)
        {
            // Unlike the other subscriptions, this handler goes to the first present element only,
            // so it fires on that element's size changes alone. The unset method removes it from
            // all three, and removing a handler that was never added has no effect.
            if (bottomElement != null)
                bottomElement.SizeChanged += handler;
            else if (mainElement != null)
                mainElement.SizeChanged += handler;
            else if (topElement != null)
                topElement.SizeChanged += handler;
        }
        public void unsetSizeChangedEvent(SizeChangedEventHandler handler)
        {
            if (bottomElement != null)
                bottomElement.SizeChanged -= handler;
            if (mainElement != null)
                mainElement.SizeChanged -= handler;
            if (topElement != null)
                topElement.SizeChanged -= handler;
        }

        public void setMouseDownEvent(MouseButtonEventHandler handler)
        {
            // The handler is attached to every present element, so it runs for a press on
            // whichever element receives it, and sender tells which one.
            if (bottomElement != null)
                bottomElement.MouseDown += handler;
            if (mainElement != null)
                mainElement.MouseDown += handler;
            if (topElement != null)
                topElement.MouseDown += handler;
        }
        /// <summary>
        /// Removal takes effect only for a delegate equal to the one added; a different delegate
        /// leaves the subscription in place.
        /// </summary>
        public void unsetMouseDownEvent(MouseButtonEventHandler handler)
        {
            if (bottomElement != null)
                bottomElement.MouseDown -= handler;
            if (mainElement != null)
                mainElement.MouseDown -= handler;
            if (topElement != null)
                topElement.MouseDown -= handler;
        }

        public void setMouseEnterEvent(MouseEventHandler handler)
        {
            // The elements are siblings on the canvas, so moving the pointer from one to another
            // raises MouseLeave on the first and MouseEnter on the second, even while the pointer
            // stays over the group.
            if (bottomElement != null)
                bottomElement.MouseEnter += handler;
            if (mainElement != null)
                mainElement.MouseEnter += handler;
            if (topElement != null)
                topElement.MouseEnter += handler;
        }
        public void unsetMouseEnterEvent(MouseEventHandler handler)
        {
            if (bottomElement != null)
                bottomElement.MouseEnter -= handler;
            if (mainElement != null)
                mainElement.MouseEnter -= handler;
            if (topElement != null)
                topElement.MouseEnter -= handler;
        }

        public void setMouseLeaveEvent(MouseEventHandler handler)
        {
            if (bottomElement != null)
                bottomElement.MouseLeave += handler;
            if (mainElement != null)
                mainElement.MouseLeave += handler;
            if (topElement != null)
                topElement.MouseLeave += handler;
        }
        public void unsetMouseLeaveEvent(MouseEventHandler handler)
        {
            if (bottomElement != null)
                bottomElement.MouseLeave -= handler;
            if (mainElement != null)
                mainElement.MouseLeave -= handler;
            if (topElement != null)
                topElement.MouseLeave -= handler;
        }

        /// <summary>
        /// Re-adds the stored Grid through the public overload at the Canvas position it already
        /// has; setParent relies on this after a move.
        /// </summary>
        private void setAround()
        {
            if (around != null)
            {
                setAround(around, new Point(Canvas.GetLeft(around), Canvas.GetTop(around)));
            }
        }

        public void setAround(Grid around, Point position)
        {
            // Any previous Grid is removed first, so a replaced Grid is taken off the canvas.
            unsetAround();
            if (around == null)
                return;
            this.around = around;
            // Without a parent the Grid is only stored, and a later setParent adds it.
            if(isParentSet())
                parent.Children.Add(around);
            Canvas.SetLeft(around, position.X);
            Canvas.SetTop(around, position.Y);
            // -4 puts the Grid beneath the bottom element's -2.
            Panel.SetZIndex(around, -4);
        }
        public void unsetAround()
        {
            if (around == null)
                return;
            // Without a parent there is no canvas to remove from, and the field is cleared either
            // way.
            if (isParentSet())
                parent.Children.Remove(around);
            around = null;
        }


        //
        //Private
        //
        private Point getPosition(FrameworkElement element)
        {
            // A null element yields (0,0), a placeholder that the MinMax calls receive alongside
            // the matching null flag.
            Point position = new Point();
            if (element != null)
            {
                position.X = Canvas.GetLeft(element);
                position.Y = Canvas.GetTop(element);
            }
            return position;
        }

        private Size getSize(FrameworkElement element)
        {
            Size size = new Size();
            if (element != null)
            {
                size.Width = element.Width;
                size.Height = element.Height;
            }
            return size;
        }

        private void setZIndex(FrameworkElement element, int value)
        {
            if (element != null)
                Panel.SetZIndex(element, value);
        }

        
    }
}
