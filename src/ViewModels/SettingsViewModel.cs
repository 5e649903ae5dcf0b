/*
 * Gives the settings screen the navigation, settings and card stores, and sets the name that
 * MainViewModel maps to the "Settings" title.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.Components;

using Microsoft.Win32;


namespace GALVOTIX.Authenticator.ViewModels {
    public class SettingsViewModel : ViewModelBase {

        private readonly NavigationStore _navigationStore;
        private readonly SettingsStore _settingsStore;
        private readonly CardStore _cardStore;

        public NavigationStore NavigationStore => _navigationStore;
        public SettingsStore SettingsStore => _settingsStore;
        public CardStore CardStore => _cardStore;

        public SettingsViewModel(NavigationStore navigationStore, SettingsStore settingsStore, CardStore cardStore) {
            _navigationStore = navigationStore;
            _settingsStore = settingsStore;
            _cardStore = cardStore;
            ViewModelName = "SettingsViewModel";
        }
    }
}
