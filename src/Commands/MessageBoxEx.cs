using System.Windows;

namespace GALVOTIX.Authenticator.Commands
{
    /// <summary>
    /// WPF's MessageBox with an optional owner: a null owner leaves the box to the active window.
    /// </summary>
    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(Window? owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window? owner, string text, string caption, MessageBoxButton button)
        {
            if (owner == null)
            {
                return MessageBox.Show(text, caption, button);
            }
            return MessageBox.Show(owner, text, caption, button);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(text, caption, button, icon);
        }
    }
}
