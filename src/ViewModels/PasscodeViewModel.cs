/*
 * Holds the stores for the passcode screen plus the text and focus state of its two input fields.
 * The focus flags raise PropertyChanged when set so the view can move focus; the text properties
 * do not, so setting them in code does not update the view. The navigation service argument is not
 * kept.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.Commands;

namespace GALVOTIX.Authenticator.ViewModels {
    public class PasscodeViewModel : ViewModelBase {
        private readonly NavigationStore _navigationStore;
        private readonly SettingsStore _settingsStore;
        private readonly PasscodeStore _passcodeStore;
        private readonly CardStore _cardStore;


        public PasscodeViewModel(NavigationStore navigationStore, SettingsStore settingsStore, PasscodeStore passcodeStore, CardStore cardStore, INavigationService navigationService) {
            _navigationStore = navigationStore;
            _settingsStore = settingsStore;
            _passcodeStore = passcodeStore;
            _cardStore = cardStore;
            ViewModelName = "PasscodeViewModel";
        }

        public NavigationStore NavigationStore => _navigationStore;
        public SettingsStore SettingsStore => _settingsStore;
        public PasscodeStore PasscodeStore => _passcodeStore;
        public CardStore CardStore => _cardStore;

        // interactive

        public bool IsPasscodeInput1_Focused {
            get { return _IsPasscodeInput1_Focused; }
            set {
                _IsPasscodeInput1_Focused = value;
                // Called with no argument, so the event carries a null name, which WPF treats as
                // every property having changed.
                OnPropertyChanged();
            }
        }

        public bool IsPasscodeInput2_Focused {
            get { return _IsPasscodeInput2_Focused; }
            set {
                _IsPasscodeInput2_Focused = value;
                OnPropertyChanged();
            }
        }

        private bool _IsPasscodeInput1_Focused = false;
        private bool _IsPasscodeInput2_Focused = false;

        private string _PasscodeInput1 = "";
        private string _PasscodeInput2 = "";

        /// <summary>
        /// Raises no change notification; the view writes to it, and code that sets it is not
        /// reflected in the view.
        /// </summary>
        public string PasscodeInput1 {
            get { return _PasscodeInput1; }
            set {
                _PasscodeInput1 = value;
            }
        }

        public string PasscodeInput2 {
            get { return _PasscodeInput2; }
            set {
                _PasscodeInput2 = value;
            }
        }
    }
}
