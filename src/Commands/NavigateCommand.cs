using GALVOTIX.Authenticator.Services;

namespace GALVOTIX.Authenticator.Commands
{
    /// <summary>
    /// Runs the given navigation service; the parameter is not used.
    /// </summary>
    public class NavigateCommand : CommandBase
    {
        private readonly INavigationService _navigationService;

        public NavigateCommand(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Execute(object parameter)
        {
            _navigationService.Navigate();
        }
    }
}
