/*
 * Wraps a screen's view model with the navigation bar, takes the screen's name so name checks see
 * the inner screen, and disposes both with itself.
 */
namespace GALVOTIX.Authenticator.ViewModels {
    public class LayoutViewModel : ViewModelBase {
        public NavigationBarViewModel NavigationBarViewModel { get; }
        public ViewModelBase ContentViewModel { get; }

        public LayoutViewModel(NavigationBarViewModel navigationBarViewModel, ViewModelBase contentViewModel) {
            NavigationBarViewModel = navigationBarViewModel;
            ContentViewModel = contentViewModel;
            ViewModelName = contentViewModel.ViewModelName;
        }

        public override void Dispose() {
            // Disposing the content view model stops, for example, CardViewModel's timer when the
            // layout is replaced.
            NavigationBarViewModel.Dispose();
            ContentViewModel.Dispose();
            base.Dispose();
        }
    }
}
