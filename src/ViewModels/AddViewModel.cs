/*
 * Backs the add/edit form for one OTP card. Text and picker properties write straight into the
 * CardModel held in Card, so the card itself holds the form's state; AddCardCommand is handed this
 * view model. Pickers are exposed as indexes. Their setters turn the index into the card's mode,
 * algorithm, digit count or period, and the mode picker also switches between the TOTP and HOTP
 * panels. Most setters raise a change with a null name and then call ResetAutohideTimer. The
 * constructor chooses add or edit mode from whether NavigationStore.CurrentCard is set.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using ZXing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Components;

namespace GALVOTIX.Authenticator.ViewModels
{
    public class AddViewModel : ViewModelBase
    {
        public Visibility EditModeVisibility { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// TotpVisibility has no initializer, so it starts at Visibility's default, Visible. In add
        /// mode no ModeIndex setter runs, so the form opens showing the TOTP fields and hiding the
        /// HOTP ones.
        /// </summary>
        public Visibility HotpVisibility { get; set; } = Visibility.Collapsed;

        private CardModel _card;
        private bool _editMode;
        private bool _IsIssuerFocused;
        private bool _IsAccountFocused;
        private bool _IsSecretFocused;
        private int _ModeIndex;
        private int _AlgorithmIndex;
        private int _PeriodIndex;
        /// <summary>
        /// The DigitsIndex setter maps index 2 to 6 digits. In add mode that setter never runs, so
        /// the card keeps the digit count NewFrom gave it until the picker changes.
        /// </summary>
        private int _DigitsIndex = 2;

        public CardModel Card
        {
            get { return _card; }
            set
            {
                _card = value;
                OnPropertyChanged(nameof(Card));
            }
        }

        public ICommand AddCardCommand { get; }

        public NavigationStore NavigationStore { get; private set; }
        public CardStore CardStore { get; private set; }
        public SettingsStore SettingsStore { get; private set; }        

        /// <summary>
        /// Raises a property-changed notification named after this method rather than after a
        /// property, so any PropertyChanged subscriber sees each edit as an event with this name.
        /// </summary>
        private void ResetAutohideTimer()
        {
            this.OnPropertyChanged(nameof(ResetAutohideTimer));
        }

        public AddViewModel(NavigationStore navigationStore, CardStore cardStore, SettingsStore settingsStore, INavigationService navigateCardCommand)
        {
            AddCardCommand = new AddCardCommand(this, cardStore, navigateCardCommand);
            NavigationStore = navigationStore;
            CardStore = cardStore;
            SettingsStore = settingsStore;
            // EditMode is set to false first so AddModeVisibility becomes Visible; the edit branch
            // below then swaps both visibilities.
            EditMode = false;
            // Card must be assigned before the setters below run, because Issuer, Account and the
            // index setters write into Card.
            Card = CardModel.NewFrom(NavigationStore.CurrentCard);
            if (NavigationStore.CurrentCard != null){
                EditMode = true;
                // Assigning each value back to itself runs the setters. They raise notifications,
                // and the index setters derive mode, period, digits and visibility. Example: a
                // card with Digits 8 gives DigitsIndex 4, and the setter writes 4 + 4 = 8 back.
                Issuer = Card.Issuer;
                Account = Card.Account;
                Secret = Card.Secret;
                ModeIndex = Card.Mode == "hotp" ? 1 : 0;
                // A 30-second period picks index 0 and every other value picks index 1, which the
                // setter then stores as 60.
                PeriodIndex = Card.Period == 30 ? 0 : 1;
                DigitsIndex = Card.Digits - 4;
                // An algorithm name outside these three leaves AlgorithmIndex at 0 without running
                // its setter, so Card.Algorithm keeps its original text.
                if (Card.Algorithm == "SHA-1"){
                    AlgorithmIndex = 0;
                }else if (Card.Algorithm == "SHA-256"){
                    AlgorithmIndex = 1;
                }else if (Card.Algorithm == "SHA-512"){
                    AlgorithmIndex = 2;
                }
            }

            ViewModelName = "AddViewModel";
        }

        /// <summary>
        /// Compares with object.Equals, so strings compare by value. It notifies and returns true
        /// only when the value actually changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue)){
                field = newValue;
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        public bool IsIssuerFocused
        {
            get => _IsIssuerFocused;
            set
            {
                _IsIssuerFocused = value;
                // When null reaches PropertyChanged as the name, WPF rereads every binding.
                // IconSource and the Visibility properties raise nothing of their own, so this is
                // how they refresh.
                OnPropertyChanged(null);
            }
        }

        public bool IsAccountFocused
        {
            get => _IsAccountFocused;
            set
            {
                _IsAccountFocused = value;
                OnPropertyChanged(null);
            }
        }

        public bool IsSecretFocused
        {
            get => _IsSecretFocused;
            set
            {
                _IsSecretFocused = value;
                OnPropertyChanged(null);
            }
        }

        public bool EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                if (_editMode){
                    this.EditModeVisibility = Visibility.Visible;
                    this.AddModeVisibility = Visibility.Collapsed;
                }else{
                    this.EditModeVisibility = Visibility.Collapsed;
                    this.AddModeVisibility = Visibility.Visible;
                }
                OnPropertyChanged(null);
            }
        }

        public string Issuer 
        {
            get => Card.Issuer;
            set 
            {
                Card.Issuer = value;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public string Icon 
        {
            get => Card.Icon;
            set 
            {
                Card.Icon = value;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        /// <summary>
        /// Rebuilt from Icon and Issuer on every read, with no setter. It refreshes only through
        /// the null-name notifications those two setters raise.
        /// </summary>
        public ImageSource? IconSource 
        {
            get => ImageUtils.MakeImageSource(Icon, Issuer);
        }

        public string Secret 
        {
            get => Card.Secret;
            set 
            {
                Card.Secret = value;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public string Account 
        {
            get => Card.Account;
            set 
            {
                Card.Account = value;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public string Mode 
        {
            get => Card.Mode;
            set 
            {
                // Mode, Algorithm, Digits and Period write to the card without notifying. The
                // index setters call them and notify afterwards.
                Card.Mode = value;
            }
        }

        public int ModeIndex  
        {
            get => _ModeIndex;
            set 
            {
                _ModeIndex = value;
                // Index 0 means "totp" and 1 means "hotp". Any other index still stores and
                // notifies, but leaves Mode and both visibilities unchanged.
                if (_ModeIndex == 0){
                    this.Mode = "totp";
                    this.TotpVisibility = Visibility.Visible;
                    this.HotpVisibility = Visibility.Collapsed;
                }else if (_ModeIndex == 1){
                    this.Mode = "hotp";
                    this.HotpVisibility = Visibility.Visible;
                    this.TotpVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public string Algorithm 
        {
            get => Card.Algorithm;
            set 
            {
                Card.Algorithm = value;
            }
        }

        public int AlgorithmIndex  
        {
            get => _AlgorithmIndex;
            set 
            {
                _AlgorithmIndex = value;
                if (_AlgorithmIndex == 0){
                    this.Algorithm = "SHA-1";
                }else if (_AlgorithmIndex == 1){
                    this.Algorithm = "SHA-256";
                }else if (_AlgorithmIndex == 2){
                    this.Algorithm = "SHA-512";
                }
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public int Digits 
        {
            get => Card.Digits;
            set 
            {
                Card.Digits = value;
            }
        }

        public int DigitsIndex 
        {
            get => _DigitsIndex;
            set 
            {
                _DigitsIndex = value;
                // The digit count is the picker index plus four: index 0 gives 4 digits and index
                // 2 gives 6.
                this.Digits = _DigitsIndex + 4;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public int Period 
        {
            get => Card.Period;
            set 
            {
                Card.Period = value;
            }
        }

        public int PeriodIndex  
        {
            get => _PeriodIndex;
            set 
            {
                _PeriodIndex = value;
                // Index 0 stores a 30-second period and 1 stores 60. Other indexes leave the
                // card's period unchanged.
                if (_PeriodIndex == 0){
                    this.Period = 30;
                }else if (_PeriodIndex == 1){
                    this.Period = 60;
                }
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public int Counter 
        {
            get => Card.Counter;
            set 
            {
                Card.Counter = value;
                OnPropertyChanged(null);
                ResetAutohideTimer();               
            }
        }

        public Visibility AddModeVisibility { get; set; }

        public Visibility TotpVisibility { get; set; }        
    }
}
