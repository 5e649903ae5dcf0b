using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GALVOTIX.Authenticator.Models;
using GALVOTIX.Authenticator.ViewModels;
using ZXing;
using ZXing.Common;

namespace GALVOTIX.Authenticator.Views
{
    /// <summary>
    /// Shows NavigationStore.CurrentCard as a QR code of its otpauth:// URI.
    /// </summary>
    public partial class ExportView : UserControl
    {
        public ExportView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With no current card, both the text block and the image are left as the XAML set
            // them.
            if (this.DataContext is ExportViewModel viewModel && viewModel.NavigationStore.CurrentCard != null)
            {
                CardModel card = viewModel.NavigationStore.CurrentCard;
                CardTextBlock.Text = card.Account + "@" + card.Issuer;

                var writer = new BarcodeWriterPixelData
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new EncodingOptions { Width = 240, Height = 240, Margin = 1 },
                };
                var pixelData = writer.Write(MakeOtpAuthUri(card));
                // Bgra32 takes four bytes per pixel, so the stride is Width * 4. At the requested
                // 240 pixels that is 960 bytes per row.
                QrCodeImage.Source = BitmapSource.Create(pixelData.Width, pixelData.Height, 96, 96, PixelFormats.Bgra32, null, pixelData.Pixels, pixelData.Width * 4);
            }
        }

        /// <summary>
        /// Written in the form QrScanWindow reads: the issuer:account label, then secret, issuer,
        /// algorithm (SHA1, SHA256, SHA512), digits, and period (TOTP) or counter (HOTP).
        /// </summary>
        private static string MakeOtpAuthUri(CardModel card)
        {
            // The issuer is escaped once and used twice: in the issuer:account label and in the
            // issuer parameter.
            string issuer = Uri.EscapeDataString(card.Issuer);
            // Dashes are dropped from the algorithm, so "SHA-1" is written as "SHA1".
            string uri = "otpauth://" + card.Mode + "/" + issuer + ":" + Uri.EscapeDataString(card.Account)
                + "?secret=" + Uri.EscapeDataString(card.Secret)
                + "&issuer=" + issuer
                + "&algorithm=" + card.Algorithm.Replace("-", "")
                + "&digits=" + card.Digits;
            // Only "hotp" gets a counter. Every other mode is written with a period.
            return uri + (card.Mode == "hotp" ? "&counter=" + card.Counter : "&period=" + card.Period);
        }
    }
}
