/*
 * Shows the card list and keeps it current. A one-second DispatcherTimer refreshes every card's
 * OTP code and counts down its reveal and copied states. Every add, remove or edit event from
 * CardStore saves the whole list. A change to the IsMaskedOtpCode setting masks or unmasks every
 * card. Reorder and move calls are handed to CardStore, with IndexIds turned into cards first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using GALVOTIX.Authenticator.Commands;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;

namespace GALVOTIX.Authenticator.ViewModels {
    public class CardViewModel : ViewModelBase {

        private readonly NavigationStore _navigationStore;
        private readonly CardStore _cardStore;
        private readonly SettingsStore _settingsStore;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so the
        /// card updates run there.
        /// </summary>
        private readonly DispatcherTimer _otpCodeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public ICommand NavigateEditCommand { get; }

        public IEnumerable<CardModel> CardList => _cardStore.CardList;
        public SettingsStore SettingsStore => _settingsStore;
        public CardStore CardStore => _cardStore;
        public NavigationStore NavigationStore => _navigationStore;

        public void SetReorderMode(bool reorderMode)
        {
            _cardStore.SetReorderMode(reorderMode);
        }

        public CardModel FindByIndexId(int indexId)
        {
            return _cardStore.FindByIndexId(indexId);
        }

        /// <summary>
        /// Either lookup returns null for an unknown id, and a null target card makes
        /// CardStore.MoveCard throw.
        /// </summary>
        public void MoveCard(int fromIndexId, int toIndexId)
        {
            CardModel fromCard = FindByIndexId(fromIndexId);
            CardModel toCard = FindByIndexId(toIndexId);
            _cardStore.MoveCard(fromCard, toCard);
        }

		public void ResetIndexId()
		{
            _cardStore.ResetIndexId();
		}


        public CardViewModel(NavigationStore navigationStore, CardStore cardStore, SettingsStore settingsStore, INavigationService addNavigationService) {
            ViewModelName = "CardViewModel";
            _navigationStore = navigationStore;
            _settingsStore = settingsStore;
            _settingsStore.PropertyChanged += OnChangedSettings;

            _cardStore = cardStore;
            _cardStore.CardAdded += OnCardAdded;
            _cardStore.CardRemoved += OnCardRemoved;
            _cardStore.CardEdited += OnCardEdited;

            NavigateEditCommand = new NavigateCommand(addNavigationService);

            // Runs once straight away so codes appear before the first tick.
            UpdateOtpCodes();
            _otpCodeTimer.Tick += (sender, e) => UpdateOtpCodes();
            _otpCodeTimer.Start();
        }

        /// <summary>
        /// Runs every second while the list shows. A code revealed by a click (Masked 10) counts
        /// down one a second and is masked again at 1; the "Copied" mark counts down to 0.
        /// </summary>
        private void UpdateOtpCodes()
        {
            foreach (CardModel card in CardList)
            {
                // 1 and 0 are left alone. A card set to 10 reaches 1, masked again, after nine
                // ticks.
                if (card.Masked > 1)
                {
                    card.Masked -= 1;
                }
                if (card.Copied > 0)
                {
                    card.Copied -= 1;
                }
                card.UpdateOtpCode();
            }
        }

        public override void Dispose()
        {
            // Stops the countdowns; the store event handlers stay attached.
            _otpCodeTimer.Stop();
            base.Dispose();
        }

        private void OnChangedSettings(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "IsMaskedOtpCode") {
                // Applies to every card whatever IsUpgradeFeatures is, and setting 0 cancels any
                // reveal countdown in progress.
                if (_settingsStore.IsMaskedOtpCode)
				{
					foreach (CardModel card in CardList) {
						card.Masked = 1;
					}
				}
				else
				{
					foreach (CardModel card in CardList) {
						card.Masked = 0;
					}
				}
            }
        }

        private void OnCardAdded(CardModel card)
        {
            // Saves with the store's IsRoaming and no password; a move saves twice, once for its
            // remove and once for its insert.
            SaveToUserStorage();
        }
        private void OnCardRemoved(CardModel card)
        {
            SaveToUserStorage();
        }
        private void OnCardEdited(CardModel card)
        {
            SaveToUserStorage();
        }

        public void AddCard(CardModel card)
        {
            _cardStore.AddCard(card);
        }

        public bool RemoveCard(CardModel card)
        {
            return _cardStore.RemoveCard(card);
        }

        public bool EditCard(CardModel card)
        {
            return _cardStore.EditCard(card);
        }


        public bool SaveToUserStorage()
        {
            return _cardStore.SaveToUserStorage();
        }
    }
}
