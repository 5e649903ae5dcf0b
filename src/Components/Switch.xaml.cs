using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// Interaction logic for Switch.xaml
    /// </summary>
    public partial class Switch : UserControl, INotifyPropertyChanged
    {
        #region Additionnal props

        // Visual states
        private bool isOn;
        private bool isDisabled;

        // For BindingProperty and PropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // If there are listeners, alert them of the change occurence
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Raised instead of toggling when an enabled switch is clicked and a handler is attached;
        /// see Grid_MouseLeftButtonDown.
        /// </summary>
        public event PropertyChangingEventHandler? PropertyChanging;
        protected void OnPropertyChanging(string name)
        {
            // If there are listeners, alert them of the change occurence
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
        }

        // The colours
        private readonly System.Windows.Media.SolidColorBrush onBackColor = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(90, 230, 90));      // green
        private readonly System.Windows.Media.SolidColorBrush offBackColor = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(210, 210, 210));    // grey
        private readonly System.Windows.Media.SolidColorBrush disabledBackColor = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(220, 220, 220));    // light grey
        private readonly System.Windows.Media.SolidColorBrush enabledColor = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(255, 255, 255));    // white
        private readonly System.Windows.Media.SolidColorBrush disabledColor = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(208, 208, 208));    // light grey


        #endregion

        /// <summary>
        /// Back and Dot get no Fill in XAML; setting both properties here runs UpdateSwitch so the
        /// brushes are applied at creation.
        /// </summary>
        public Switch()
        {
            InitializeComponent();

            IsOn = false;
            IsDisabled = false;
        }

        /// <summary>
        /// Updates the style of the switch
        /// </summary>
        public void UpdateSwitch()
        {
            // On
            if (isOn)
            {
                // The background
                Back.Fill = isDisabled ? disabledBackColor : onBackColor;

                // The toggle
                Dot.Fill = isDisabled ? disabledColor : enabledColor;
                // When disabled, on and off share the same brushes; only the dot position still
                // shows the state.
                Dot.HorizontalAlignment = System.Windows.HorizontalAlignment.Right; // moves it to the right
            }

            // Off
            else
            {
                // The background
                Back.Fill = isDisabled ? disabledBackColor : offBackColor;

                // The toggle
                Dot.Fill = isDisabled ? disabledColor : enabledColor;
                Dot.HorizontalAlignment = System.Windows.HorizontalAlignment.Left; // moves it to the left
            }
        }

        /// <summary>
        /// Either enables or disables the switch
        /// </summary>
        /// <value>What the switch should become</value>
        public bool IsOn
        {
            get { return isOn; }

            // The setter always redraws and notifies, even when the value is unchanged.
            set
            {
                // Update visual states
                isOn = value;

                // Update visuals
                UpdateSwitch();

                // Say that something has changed
                OnPropertyChanged(nameof(IsOn));
            }
        }

        /// <summary>
        /// Disables the switch
        /// </summary>
        /// <value>Whether to disable or not</value>
        public bool IsDisabled
        {
            get { return isDisabled; }

            // Same as IsOn: redraws and notifies on every set, changed or not.
            set
            {
                // Update visual states
                isDisabled = value;

                // Update visuals
                UpdateSwitch();

                // Say that something has changed
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        /// <summary>
        /// Toggles the state of the switch
        /// </summary>
        public void Toggle()
        {
            // Goes through IsOn so the redraw and notification still happen.
            IsOn = !IsOn;
        }

        /// <summary>
        /// A click never changes state directly when PropertyChanging has subscribers: they receive
        /// the name "Toggle" and must call Toggle or set IsOn themselves.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Get if it is disabled
            if (!isDisabled)
            {
                // If someone handles the toggle request, let them decide
                if (this.PropertyChanging is not null)
                {
                    OnPropertyChanging(nameof(Toggle));
                }
                else
                {
                    Toggle(); // else just toggle
                }
            }
            else
            {
                // Clicks on a disabled switch leave the state unchanged; listeners see
                // PropertyChanged with the name "Disabled".
                OnPropertyChanged("Disabled"); // just update that something happened
            }
        }

        
    }
}
