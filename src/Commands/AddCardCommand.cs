/*
 * Checks the card on the add screen, then either copies it into an existing card or adds it to the
 * card store, and navigates away. Issuer, account and secret are checked in that order. The first
 * blank field shows a message box, moves focus back to that field and stops without saving. In
 * edit mode the command parameter is the card already in the store, and only that card is changed.
 * Otherwise the new card gets its TOTP or HOTP visibility set before it is added.
 */
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GALVOTIX.Authenticator.Commands
{
    public class AddCardCommand : CommandBase
    {
        private readonly AddViewModel _addViewModel;
        private readonly CardStore _cardStore;
        private readonly INavigationService _navigationService;

        public AddCardCommand(AddViewModel addViewModel, CardStore cardStore, INavigationService navigationService)
        {
            _addViewModel = addViewModel;
            _cardStore = cardStore;
            _navigationService = navigationService;
            
        }

        public override void Execute(object parameter)
        {
            CardModel card = _addViewModel.Card;

            // Trim makes a value of only spaces count as blank, so "   " fails this check like "".
            if (card.Issuer.Trim().Length == 0)
            {
                // The flag is set to false and then true, so it changes after the dialog closes
                // even when it was already true.
                _addViewModel.IsIssuerFocused = false;
                MessageBoxEx.Show(null, "Issuer is required. Please enter issuer.", _addViewModel.EditMode? "Edit" : "Add");
                _addViewModel.IsIssuerFocused = true;
                return;
            }

            if (card.Account.Trim().Length == 0)
            {
                _addViewModel.IsAccountFocused = false;
                MessageBoxEx.Show(null, "Account is required. Please enter account.", _addViewModel.EditMode? "Edit" : "Add");
                _addViewModel.IsAccountFocused = true;
                return;
            }

            if (card.Secret.Trim().Length == 0)
            {
                _addViewModel.IsSecretFocused = false;
                MessageBoxEx.Show(null, "Secret is required. Please enter secret.", _addViewModel.EditMode? "Edit" : "Add");
                _addViewModel.IsSecretFocused = true;
                return;
            }

            
            // In edit mode with a null parameter, the else branch runs and the card is added as a
            // new one. The type check compares the simple type name, so a subclass of CardModel is
            // not matched.
            if (_addViewModel.EditMode && parameter != null)
            {
                if(parameter.GetType().Name == "CardModel")
                {
                    CardModel cardModel = (CardModel)parameter;
                    cardModel.CopyFrom(card);
                }
            }
            else
            {
                // A mode other than "totp" or "hotp" leaves both visibilities as they were.
                if (card.Mode == "totp")
                {
                    card.TotpVisibility = Visibility.Visible;
                    card.HotpVisibility = Visibility.Hidden;
                }
                if (card.Mode == "hotp")
                {
                    card.TotpVisibility = Visibility.Hidden;
                    card.HotpVisibility = Visibility.Visible;
                }
                _cardStore.AddCard(card);
            }

            // Both the edit path and the add path reach this line, but a failed check does not.
            _navigationService.Navigate();
        }
    }
}
