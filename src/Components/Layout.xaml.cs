using System.Windows.Controls;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// Interaction logic for Layout.xaml
    /// </summary>
    public partial class Layout : UserControl
    {
        /// <summary>
        /// Loads the XAML: the navigation bar above the screen of the content view model.
        /// </summary>
        public Layout()
        {
            InitializeComponent();
        }
    }
}
