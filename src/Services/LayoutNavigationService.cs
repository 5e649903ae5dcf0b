/*
 * Switches the app's current view model to a LayoutViewModel that pairs a navigation bar view
 * model with a TViewModel. Navigate calls both factories each time, so every navigation builds new
 * instances instead of reusing earlier ones, and the NavigationStore receives the combined layout.
 */
using GALVOTIX.Authenticator.Stores;
using GALVOTIX.Authenticator.ViewModels;
using System;

namespace GALVOTIX.Authenticator.Services
{
    public class LayoutNavigationService<TViewModel> : INavigationService
        where TViewModel : ViewModelBase
    {
        private readonly NavigationStore _navigationStore;
        private readonly Func<TViewModel> _createViewModel;
        private readonly Func<NavigationBarViewModel> _createNavigationBarViewModel;

        public LayoutNavigationService(NavigationStore navigationStore,
            Func<TViewModel> createViewModel, Func<NavigationBarViewModel> createNavigationBarViewModel)
        {
            _navigationStore = navigationStore;
            _createViewModel = createViewModel;
            _createNavigationBarViewModel = createNavigationBarViewModel;
        }

        public void Navigate()
        {
            _navigationStore.CurrentViewModel = new LayoutViewModel(_createNavigationBarViewModel(), _createViewModel());
        }
    }
}
