using System.Windows;

namespace Flowchart
{
    /// <summary>
    /// Describes the action that a user is currently performing
    /// with the mouse on the zoom and pan control.
    /// </summary>
    internal enum MouseHandlingMode
    {
        /// <summary>
        /// Not in any special mode.
        /// </summary>
        None,

        /// <summary>
        /// The user is panning the content by using the mouse.
        /// </summary>
        Panning,

        /// <summary>
        /// The user is dragging the content with the mouse as a means of panning.
        /// </summary>
        DragPanning,

        /// <summary>
        /// The user is zooming into the content by dragging the mouse vertically.
        /// </summary>
        Zooming,

        /// <summary>
        /// The user is zooming into the viewport by dragging a zoom rectangle.
        /// </summary>
        DragZooming,
    };
}
