/*
 * Gives the export screen the navigation store and sets the name that MainViewModel maps to the
 * "Export" title.
 */
using GALVOTIX.Authenticator.Services;
using GALVOTIX.Authenticator.Stores;

namespace GALVOTIX.Authenticator.ViewModels
{
    class ExportViewModel : ViewModelBase
    {
        public NavigationStore NavigationStore { get; private set;  }

        public ExportViewModel(NavigationStore navigationStore, INavigationService navigationService)
        {
            ViewModelName = "ExportViewModel";
            NavigationStore = navigationStore;
        }
    }
}
