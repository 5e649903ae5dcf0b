/*
 * Root view model exposing whichever view model NavigationStore holds. On each navigation change
 * it sets MainTitle from the current view model's name, and from CurrentCard for Add or
 * PasscodeMode for Passcode, then raises CurrentViewModel so the view swaps content. Activated and
 * Deactivated raise property names used only as signals.
 */
using GALVOTIX.Authenticator.Stores;

namespace GALVOTIX.Authenticator.ViewModels {
    public class MainViewModel : ViewModelBase {

        private readonly NavigationStore _navigationStore;
        private readonly SettingsStore _settingsStore;
        public ViewModelBase CurrentViewModel => _navigationStore.CurrentViewModel;

        public NavigationStore NavigationStore => _navigationStore;
        public SettingsStore SettingsStore => _settingsStore;

        /// <summary>
        /// Starts at 100 and raises a change on every set, even when the value is the same.
        /// </summary>
        private double _autoHideProgressBarValue = 100;
        public double AutoHideProgressBarValue {
            get { return _autoHideProgressBarValue; }
            set {
                _autoHideProgressBarValue = value;
                OnPropertyChanged("AutoHideProgressBarValue");
            }
        }

        public MainViewModel(NavigationStore navigationStore, SettingsStore settingsStore) {
            _navigationStore = navigationStore;
            _navigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
            _settingsStore = settingsStore;
        }

        private void OnCurrentViewModelChanged() {
            // These strings must match the ViewModelName values set in each constructor; an
            // unmatched name keeps the previous title.
            if (_navigationStore.CurrentViewModelName == "CardViewModel") {
                _navigationStore.MainTitle = "GALVOTIX";
            } else if (_navigationStore.CurrentViewModelName == "AddViewModel") {
                if (_navigationStore.CurrentCard == null) {
                    _navigationStore.MainTitle = "Add";
                } else {
                    _navigationStore.MainTitle = "Modify";
                }
            } else if (_navigationStore.CurrentViewModelName == "SettingsViewModel") {
                _navigationStore.MainTitle = "Settings";
            } else if (_navigationStore.CurrentViewModelName == "PasscodeViewModel") {
                if (_navigationStore.PasscodeMode == "new") {
                    _navigationStore.MainTitle = "Passcode";
                } else if (_navigationStore.PasscodeMode == "remove") {
                    _navigationStore.MainTitle = "Remove Passcode";
                } else {
                    _navigationStore.MainTitle = "GALVOTIX";
                }
            } else if (_navigationStore.CurrentViewModelName == "ExportViewModel") {
                _navigationStore.MainTitle = "Export";
            }
            OnPropertyChanged("CurrentViewModel");
        }

		public void Activated()
		{
            // "Activated" is not a property here; listeners treat this change as a
            // window-activation signal.
            OnPropertyChanged("Activated");
		}

		public void Deactivated()
		{
            OnPropertyChanged("Deactivated");
        }
	}
}
