namespace GALVOTIX.Authenticator.Services
{
    /// <summary>
    /// Shows one screen by setting the navigation store's current view model.
    /// </summary>
    public interface INavigationService
    {
        void Navigate();
    }
}
