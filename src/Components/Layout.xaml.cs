using System.Windows.Controls;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// Interaction logic for Layout.xaml
    /// </summary>
    public partial class Layout : UserControl
    {
        /// <summary>
        /// Loads the XAML; the control holds only an empty grid.
        /// </summary>
        public Layout()
        {
            InitializeComponent();
        }
    }
}
