using System.Windows;

namespace BelsaRen.Utils
{
    /// <summary>
    /// Message boxes owned by a window, shown on its thread so that any thread may call them.
    /// </summary>
    public static class MessageBoxEx
    {
        public static MessageBoxResult Confirm(Window owner, string text, string caption, MessageBoxImage image)
        {
            return owner.Dispatcher.Invoke(() => MessageBox.Show(owner, text, caption, MessageBoxButton.YesNo, image));
        }

        public static void Alert(Window owner, string text, string caption, MessageBoxImage image)
        {
            owner.Dispatcher.Invoke(() => MessageBox.Show(owner, text, caption, MessageBoxButton.OK, image));
        }
    }
}
