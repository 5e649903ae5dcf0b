/*
 * Holds the app's shared navigation state. That state is the active view model, which raises a
 * change event on every assignment, plus the selected card, the main window, the passcode mode and
 * the title that views read and set.
 */
using System;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.ViewModels;

namespace GALVOTIX.Authenticator.Stores
{
    public class NavigationStore
    {
        public event Action CurrentViewModelChanged;

        private void OnCurrentViewModelChanged()
        {
            CurrentViewModelChanged?.Invoke();
        }
        private ViewModelBase _currentViewModel;

        public NavigationBarViewModel NavigationBarViewModel {get;set;} = null;

        public CardModel CurrentCard { get; set; } = null;

        /// <summary>
        /// Requires CurrentViewModel to be set. Each Is... check below compares this name exactly
        /// and case-sensitively against a fixed class name.
        /// </summary>
        public String CurrentViewModelName { get => CurrentViewModel.ViewModelName; }

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                // Disposes whatever view model was current before storing the new one, even when
                // the same instance is assigned again, and only then notifies subscribers.
                _currentViewModel?.Dispose();
                _currentViewModel = value;
                OnCurrentViewModelChanged();
            }
        }
        public MainWindow MainWindow { get; set; }

        public bool IsCard => CurrentViewModelName.Equals("CardViewModel");
        public bool IsNotCard => !IsCard;
        public bool IsSettings => CurrentViewModelName.Equals("SettingsViewModel");
        public bool IsPasscode => CurrentViewModelName.Equals("PasscodeViewModel");
        public bool IsAdd => CurrentViewModelName.Equals("AddViewModel");
        public bool IsExport => CurrentViewModelName.Equals("ExportViewModel");

        public String PasscodeMode { get; set; } = "";
        public Boolean IsNeedPasscode = true;

        public string MainTitle { get; set; } = "GALVOTIX";
    }
}
