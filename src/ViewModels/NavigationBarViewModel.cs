/*
 * Gives the navigation bar one command per screen and flags read from NavigationStore on every
 * access. It registers itself on NavigationStore, so the store holds this instance. This class
 * never raises PropertyChanged, so bound flags refresh only when something else raises changes for
 * them.
 */
using System.Windows;
using System.Windows.Input;
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;

namespace GALVOTIX.Authenticator.ViewModels {
    public class NavigationBarViewModel : ViewModelBase {
        public ICommand NavigateCardCommand { get; }
        public ICommand NavigateSettingsCommand { get; }
        public ICommand NavigatePasscodeCommand { get; }
        public ICommand NavigateAddCommand { get; }
        public ICommand NavigateExportCommand { get; }

        public bool IsCard => NavigationStore.IsCard;
        public bool IsNotCard => NavigationStore.IsNotCard;
        public bool IsSettings => NavigationStore.IsSettings;
        public bool IsPasscode => NavigationStore.IsPasscode;
        public bool IsAdd => NavigationStore.IsAdd;
        public bool IsExport => NavigationStore.IsExport;

        /// <summary>
        /// True on the card and settings screens only.
        /// </summary>
        public bool CanAdd => NavigationStore.IsCard || NavigationStore.IsSettings;
        /// <summary>
        /// Off the passcode screen this equals IsNotCard. On it, back is allowed only in the "new"
        /// or "remove" modes, so any other passcode mode hides it.
        /// </summary>
        public bool CanBack => (IsPasscode == false) ? IsNotCard : ((NavigationStore.PasscodeMode == "new") || (NavigationStore.PasscodeMode == "remove"));

        public string MainTitle => NavigationStore.MainTitle;

        public NavigationStore NavigationStore { get; private set; }
        public CardStore CardStore { get; private set; }

        public NavigationBarViewModel(NavigationStore navigationStore, CardStore cardStore,
            INavigationService cardNavigationService, INavigationService settingsNavigationService, INavigationService passcodeNavigationService,
            INavigationService addNavigationService, INavigationService exportNavigationService) {
            NavigationStore = navigationStore;
            CardStore = cardStore;
            NavigateCardCommand = new NavigateCommand(cardNavigationService);
            NavigateSettingsCommand = new NavigateCommand(settingsNavigationService);
            NavigatePasscodeCommand = new NavigateCommand(passcodeNavigationService);
            NavigateAddCommand = new NavigateCommand(addNavigationService);
            NavigateExportCommand = new NavigateCommand(exportNavigationService);
            // Replaces any bar registered earlier.
            NavigationStore.NavigationBarViewModel = this;
        }

        public override void Dispose() {
            base.Dispose();
        }
    }
}
