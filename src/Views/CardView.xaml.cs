/*
 * Code-behind for the card list, a list box of CardModel items bound to a CardViewModel. Buttons
 * and text blocks identify their card by an integer parsed from their Uid, which FindCard resolves
 * through FindByIndexId. Clicking a code or the clipboard button copies the unmasked OTP, starts
 * the copied countdown and may ask the main window to auto-hide. The edit, trash and counter
 * buttons navigate to edit, delete after confirmation, or advance the counter and save. Cards are
 * reordered by dragging an item's handle image onto another item's panel, which calls MoveCard and
 * then ResetIndexId. An empty-list panel is refreshed when items are added or removed and when
 * DataContext changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.ViewModels;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.IO;
using GALVOTIX.Authenticator.Commands;
using System.Windows.Media.Animation;
using GALVOTIX.Authenticator.Components;

namespace GALVOTIX.Authenticator.Views
{
    /// <summary>
    /// CardView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CardView : System.Windows.Controls.UserControl
    {
        #region Ctor
        public CardView()
        {
            // InitializeComponent must run first because it creates OTPCardListBox; the
            // subscription to its Items collection then keeps the empty-list panel in step.
            InitializeComponent();
            ((INotifyCollectionChanged)OTPCardListBox.Items).CollectionChanged += otpCardListBox_CollectionChanged;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void otpCardListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove recheck emptiness; Replace, Move and Reset notifications are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
            {
                UpdateEmptyPanel();
            }
        }
        #endregion

        #region List Reorder
        /// <summary>
        /// DoDragDrop blocks until the drag finishes, so the item is selected only after the drop
        /// or cancel.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, System.Windows.DragDropEffects.Move);
                draggedItem.IsSelected = true;
            }
        }

        private void ListBoxItem_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                draggedItem.IsSelected = true;
            }
        }

        private void ListBoxItem_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ListBoxItem draggedItem = sender as ListBoxItem;
                draggedItem.IsSelected = true;
            }
        }

        private void ListBoxItem_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
        }

        /// <summary>
        /// Forwards to the view model and does nothing when DataContext is not a CardViewModel.
        /// </summary>
        private void SetReorderMode(bool reorderMode)
        {
            if (this.DataContext is CardViewModel viewModel)
            {
                viewModel.SetReorderMode(reorderMode);
            }
        }
        #endregion

        #region IssuerText
        private void OnClickIssuerText(object sender, MouseButtonEventArgs e)
        {
            CardModel? selectedCard = FindCard(sender);
        }
        #endregion

        #region OtpCode
        /// <summary>
        /// Masked is zeroed and the code regenerated so the clipboard gets the code as built
        /// unmasked; Masked is then restored, but OtpCode is not regenerated here.
        /// </summary>
        private void OnClipboardCopy(CardModel card)
        {
            // ShowOtpCode 모드에 관계없이 일단 텍스트가 표시되도록한 상태에서
            // 클립보드에 카피.
            int savedMasked = card.Masked;
            card.Copied = 0;
            card.Masked = 0;
            card.UpdateOtpCode();
            Clipboard.SetText(card.OtpCode);
            card.Masked = savedMasked;    // 원상복구.

            // Copied message 카운팅
            card.Copied = 5;

            // 즉시 Auto Hide
            Task.Delay(10).ContinueWith(_ => { Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                CardViewModel? viewModel = this.DataContext as CardViewModel;
                if (viewModel != null)
                {
                    if (viewModel.SettingsStore.IsUpgradeFeatures &&
                        viewModel.SettingsStore.IsAutohide)
                    {
                        var mainWindow = viewModel.NavigationStore.MainWindow;
                        mainWindow.AutoHide(500);
                    }
                }
            })); });
        }

        private void OnClickOtpCodeText(object sender, MouseButtonEventArgs e)
        {
            CardModel? selectedCard = FindCard(sender);
            if (selectedCard == null)
            {
                return;
            }

            // Masks 모드인 경우 한번 이상 더블클릭하면 모두 보여주기로
            if (selectedCard.Masked == 1)
            {
                selectedCard.Masked = 10;
                return;
            }
     
            OnClipboardCopy(selectedCard);
        }
        #endregion

        #region Clipboard / Edit / Trash
        private void OnClickClipboardButton(object sender, RoutedEventArgs e)
        {
            CardModel? selectedCard = FindCard(sender);
            if (selectedCard != null)
            {
                OnClipboardCopy(selectedCard);
            }
        }

        private void OnClickEditButton(object sender, RoutedEventArgs e)
        {
            CardViewModel? viewModel = this.DataContext as CardViewModel;
            if (viewModel == null)
            {
                return;
            }

            CardModel? selectedCard = FindCard(sender);
            if (selectedCard != null)
            {
                // CurrentCard is set before navigating, because the edit view reads it from
                // NavigationStore when confirming.
                viewModel.NavigationStore.CurrentCard = selectedCard;
                viewModel.NavigateEditCommand.Execute(null);
            }
        }

        private void OnClickTrashButton(object sender, RoutedEventArgs e)
        {
            CardViewModel? viewModel = this.DataContext as CardViewModel;
            if (viewModel == null)
            {
                return;
            }

            CardModel? selectedCard = FindCard(sender);
            if (selectedCard != null)
            {
                // The prompt names the card as Account@Issuer so the user can check which item is
                // being removed.
                if (MessageBoxEx.Show(null,
                    "Are you sure you want to delete selected credential item?" +
                    "\n\n" + selectedCard.Account + "@" + selectedCard.Issuer + 
                    "\n\nDeleted items cannot be recovered.",
                    "Delete",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    viewModel.RemoveCard(selectedCard);
                }
            }
        }

        private void Counter_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                // A non-numeric Uid throws FormatException, which the catch below swallows, so the
                // click then does nothing.
                int indexId = int.Parse(button.Uid);

                CardModel? selectedCard = FindCard(indexId);
                
                if (selectedCard != null)
                {
                    // The counter is advanced, the code is regenerated from it, and the new value
                    // is persisted right away.
                    selectedCard.Counter += 1;
                    selectedCard.UpdateOtpCode();

                    // 카운터 값을 card.json 파일에 저장
                    SaveToUserStorage();
                }
            }
            catch (FormatException)
            {
            }
        }
        #endregion

        #region Find Card
        /// <summary>
        /// Reads the index id from the Uid of a sender whose type name is exactly "Button" or
        /// "TextBlock"; for any other sender, or a negative id, it returns null. Example: a button
        /// with Uid "3" resolves to FindByIndexId(3). Parse errors are not caught here.
        /// </summary>
        private CardModel? FindCard(object sender)
        {
            int indexId = -1;
            string typeName = sender.GetType().Name;

            if (typeName == "Button")
            {
                Button button = (Button)sender;
                indexId = int.Parse(button.Uid);
            }
            else if (typeName == "TextBlock")
            {
                TextBlock textBlock = (TextBlock)sender;
                indexId = int.Parse(textBlock.Uid);
            }

            if (indexId >= 0)
            {
                CardViewModel? viewModel = this.DataContext as CardViewModel;
                if (viewModel != null)
                {
                    return viewModel.FindByIndexId(indexId);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup for callers that already parsed the Uid; it returns null without a
        /// CardViewModel.
        /// </summary>
        private CardModel? FindCard(int indexId)
        {
            CardViewModel? viewModel = this.DataContext as CardViewModel;
            if (viewModel != null)
            {
                return viewModel.FindByIndexId(indexId);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Storage
        /// <summary>
        /// Returns false without a CardViewModel; otherwise it returns the view model's save
        /// result.
        /// </summary>
        private bool SaveToUserStorage()
        {
            CardViewModel? viewModel = this.DataContext as CardViewModel;
            if (viewModel == null)
            {
                return false;
            }
            else
            {
                return viewModel.SaveToUserStorage();
            }
        }
        #endregion

        #region Resource Stream
        /// <summary>
        /// Returns the stream of an application resource addressed by URI, and the caller takes
        /// ownership of that stream.
        /// </summary>
        public Stream GetResourceStream(Uri resourceUri)
        {
            var resourceInfo = System.Windows.Application.GetResourceStream(resourceUri);

            return resourceInfo.Stream;
        }
        #endregion

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateEmptyPanel();
        }

        #region Empty Panel
        /// <summary>
        /// Shows the panel when CardList is empty and hides it otherwise. Hidden rather than
        /// Collapsed keeps its layout space, and it does nothing without a CardViewModel.
        /// </summary>
        private void UpdateEmptyPanel()
        {
            if (this.DataContext is CardViewModel viewModel)
            {
                if (viewModel.CardStore.CardList.IsEmpty()) 
                {
                    if (!EmptyTextPanel.IsVisible)
                    {
                        EmptyTextPanel.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    if (EmptyTextPanel.IsVisible)
                    {
                        EmptyTextPanel.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }
        #endregion

        #region Reorder UpDown Slider
        /// <summary>
        /// Both clears are done so that, during a drag, the only selected item is the dragged one,
        /// which the drop handler reads as the source card.
        /// </summary>
        private void UnselectAllOTPCardListBox()
        {
            OTPCardListBox.SelectedItem = null;
            OTPCardListBox.UnselectAll();
        }

        private CardModel? GetSelectedCardModel()
        {
            return OTPCardListBox.SelectedItem as CardModel;
        }

        private void UpdownSlider_PreviewMouseLeftButtonDown(
            object sender, 
            System.Windows.Input.MouseButtonEventArgs e)
        {
            var controlImage = sender as System.Windows.Controls.Image;
            if (controlImage != null)
            {
                UnselectAllOTPCardListBox();

                // ContainerFromElement maps the handle image to the ListBoxItem that holds it.
                var draggedItem = (ListBoxItem)OTPCardListBox.ContainerFromElement(controlImage);
                draggedItem.IsSelected = true;

                try
                {
                    // Any exception raised during the drag is discarded.
                    DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, System.Windows.DragDropEffects.Move);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Highlights a drop target while the drag is over it; the selected item is the source and
        /// is not highlighted.
        /// </summary>
        private void ReorderStackPanel_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            var controlPanel = sender as System.Windows.Controls.StackPanel;
            if (controlPanel != null)
            {
                var draggedItem = (ListBoxItem)OTPCardListBox.ContainerFromElement(controlPanel);
                if (!draggedItem.IsSelected)
                {
                    controlPanel.Background = new SolidColorBrush(Colors.AntiqueWhite);
                }
            }
        }

        /// <summary>
        /// Restores the target's AliceBlue background when the drag leaves it; the source item is
        /// skipped.
        /// </summary>
        private void ReorderStackPanel_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            var controlPanel = sender as System.Windows.Controls.StackPanel;
            if (controlPanel != null)
            {
                var draggedItem = (ListBoxItem)OTPCardListBox.ContainerFromElement(controlPanel);
                if (!draggedItem.IsSelected)
                {
                    controlPanel.Background = new SolidColorBrush(Colors.AliceBlue);
                }
            }
        }

        // 서로 바뀌어 재배열을 완료함.
        private void ReorderStackPanel_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            // The source is the selected card and the target is the card under this panel;
            // dropping onto the source itself does nothing.
            var controlPanel = sender as System.Windows.Controls.StackPanel;
            if (controlPanel != null)
            {
                var draggedItem = (ListBoxItem)OTPCardListBox.ContainerFromElement(controlPanel);
                if (!draggedItem.IsSelected)
                {
                    CardModel? selectedCard = GetSelectedCardModel();
                    if (selectedCard != null)
                    {
                        CardModel? droppedCard = (CardModel)draggedItem.DataContext;
                        CardViewModel? viewModel = this.DataContext as CardViewModel;
                        if (viewModel != null)
                        {
                            //
                            // CardList 재배열
                            //
                            viewModel.MoveCard(selectedCard.IndexId, droppedCard.IndexId);

                            //
                            // editable IndexID = 0-based
                            //
                            viewModel.ResetIndexId();
                        }
                    }

                    // Clears the drop highlight, since no PreviewDragLeave follows a drop.
                    controlPanel.Background = new SolidColorBrush(Colors.AliceBlue);
                }
            }
        }
        #endregion
    }
}
