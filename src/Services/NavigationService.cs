/*
 * Replaces the navigation store's current view model with one made by the factory, with no layout
 * or navigation bar around it. The factory runs on every Navigate call, so earlier view models are
 * not reused.
 */
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;
using System;

namespace GALVOTIX.Authenticator.Services
{
    public class NavigationService<TViewModel> : INavigationService
        where TViewModel : ViewModelBase
    {
        private readonly NavigationStore _navigationStore;
        private readonly Func<TViewModel> _createViewModel;

        public NavigationService(NavigationStore navigationStore, Func<TViewModel> createViewModel)
        {
            _navigationStore = navigationStore;
            _createViewModel = createViewModel;
        }

        public void Navigate()
        {
            _navigationStore.CurrentViewModel = _createViewModel();
        }
    }
}
