using System.Windows;

namespace BelsaRen.Utils
{
    public static class WindowsEx
    {
        /// <summary>
        /// Pressing the left button on the caption element drags the window.
        /// </summary>
        public static void SetCaption(Window window, UIElement caption)
        {
            caption.MouseLeftButtonDown += (sender, e) => window.DragMove();
        }
    }
}
