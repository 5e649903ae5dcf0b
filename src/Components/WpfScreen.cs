using System.Windows;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// The screen that holds a window's position, or the nearest one when none does.
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen screen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)window.Left, (int)window.Top)));
        }

        /// <summary>
        /// The whole screen in device pixels.
        /// </summary>
        public Rect DeviceBounds
        {
            get
            {
                var bounds = screen.Bounds;
                return new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            }
        }
    }
}
