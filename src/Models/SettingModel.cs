namespace GALVOTIX.Authenticator.Models
{
    /// <summary>
    /// The stored settings; SettingsStore writes and reads it as JSON. Every switch starts off and
    /// the window placement at zero, which the main window takes as "not placed yet".
    /// </summary>
    public class SettingModel
    {
        public bool IsMaskedOtpCode { get; set; }
        public bool IsPasscode { get; set; }
        public bool IsAccountAuthentication { get; set; }
        public bool IsAutohide { get; set; }
        public bool IsTopmost { get; set; }
        public bool IsGoogleFirebase { get; set; }
        public bool IsUpgradeFeatures { get; set; }
        public double MainWindowLeft { get; set; }
        public double MainWindowTop { get; set; }
        public double MainWindowWidth { get; set; }
        public double MainWindowHeight { get; set; }
    }
}
