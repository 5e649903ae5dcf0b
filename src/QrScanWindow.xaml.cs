/*
 * Reads an otpauth QR code from the screen area under this window and copies its fields into the
 * main window's add-account form. Every move or resize calls ScreenCapture. It grabs the window's
 * bounds in device pixels, decodes them with ZXing and parses the URI with the GetOtpAuthUri
 * helpers. Missing parameters get defaults, and an icon name is chosen from the options value.
 * When the main window's current content is an AddViewModel, its fields are filled and a shutter
 * sound plays. The window then closes 300 ms later through Finish, which shows the main window
 * again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZXing;

namespace GALVOTIX.Authenticator
{
  /// <summary>
  /// QrScanWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class QrScanWindow : Window
  {
    /// <summary>
    /// Set by the caller. Finish makes it visible again and ScreenCapture writes into its view
    /// model; both skip that work while it is null.
    /// </summary>
    public MainWindow mainWindow;

    const Int32 LOGPIXELSX = 88;

    [DllImport("gdi32.dll")]
    static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    /// <summary>
    /// Reads the screen's logical DPI through GetDeviceCaps on a desktop device context and divides
    /// it by 96. So 96 DPI gives 1.0 and 144 DPI gives 1.5.
    /// </summary>
    private float GetDpiScale()
    {
      using var graphics = Graphics.FromHwnd(IntPtr.Zero);
      var hdc = graphics.GetHdc();
      var scale = GetDeviceCaps(hdc, LOGPIXELSX);
      graphics.ReleaseHdc(hdc);

      return scale / 96f;
    }

    float scaleFactor = 1;

    public QrScanWindow()
    {
      InitializeComponent();

      // The scale is read once here and used by every later capture.
      scaleFactor = GetDpiScale();
      this.SizeChanged += OnWindowSizeChanged;
      this.LocationChanged += OnWindowLocationChanged;
    }

    /// <summary>
    /// Every move or resize triggers a fresh capture, so a code is read as soon as the window is
    /// placed over it.
    /// </summary>
    private void OnWindowLocationChanged(object? sender, EventArgs e)
    {
      ScreenCapture();
    }

    private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
      ScreenCapture();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.DragMove();
    }

    private void Finish()
    {
      if (mainWindow != null)
      {
        mainWindow.Visibility = Visibility.Visible;
      }
      this.Close();
    }
    private void CloseButtonClick(object sender, RoutedEventArgs e)
    {
      Finish();
    }

    private bool IsOtpAuthUri(string uri)
    {
      return uri.StartsWith("otpauth://totp/", StringComparison.CurrentCulture) ||
             uri.StartsWith("otpauth://hotp/", StringComparison.CurrentCulture);
    }

    private string GetOtpAuthUriMode(string uri)
    {
      if (uri.StartsWith("otpauth://totp/", StringComparison.CurrentCulture))
      {
        return "totp";
      }
      else if (uri.StartsWith("otpauth://hotp/", StringComparison.CurrentCulture))
      {
        return "hotp";
      }
      return null;
    }

    /// <summary>
    /// Both prefixes are 15 characters long, so Substring(15) leaves the label and query, such as
    /// "Issuer:Account?secret=...".
    /// </summary>
    private string GetOtpAuthUriIssuer(string uri)
    {
      var path = uri.Substring(15);
      var index = path.IndexOf(":", StringComparison.CurrentCulture);
      // The issuer is the text before the first colon, but only when that colon comes before "?".
      // A label with no colon, or a URI with no "?", yields null.
      if (index > 0 && index < path.IndexOf("?"))
      {
        return path.Substring(0, index);
      }
      return null;
    }
    /// <summary>
    /// "Issuer:Account?..." yields the account between the colon and the "?", and "Account?..."
    /// (a colon after the "?" does not count) yields the part before the "?". Without a "?" the
    /// result is null.
    /// </summary>
    private string GetOtpAuthUriAccount(string uri)
    {
      var path = uri.Substring(15);
      var index1 = path.IndexOf(":");
      var index2 = path.IndexOf("?");
      // For "Issuer:Account?x=1", index1 is 6 and index2 is 14, so Substring(7, 7) gives
      // "Account". For "Account?x=1", index1 is -1 and the whole part before "?" is returned.
      if ((index1 < 0 || index1 > index2) && index2 > 0)
      {
        return path.Substring(0, index2);
      }
      else
      if (0 < index1 && index1 <= index2)
      {
        return path.Substring(index1 + 1, index2 - index1 - 1);
      }
      return null;
    }

    /// <summary>
    /// Splits the query on "&amp;" and each item on "=", then returns the value of the first pair
    /// whose name equals key exactly. Returns null when there is no query or no such key.
    /// </summary>
    private string GetOtpAuthUriValue(string uri, string key)
    {
      var part = uri.Split("?");
      if (part.Length > 1)
      {
        var values = part[1].Split("&");
        foreach (var value in values)
        {
          var pair = value.Split("=");
          if (pair.Length >= 2 && pair[0] == key)
          {
            return pair[1];
          }
        }
      }
      return null;
    }

    public void ScreenCapture()
    {
      // Left, Top, Width and Height are in device-independent units, and multiplying by
      // scaleFactor gives screen pixels. For example, Left 200 at scale 1.5 becomes 300.
      var l = (int)(Left * scaleFactor);
      var t = (int)(Top * scaleFactor);
      var w = (int)(Width * scaleFactor);
      var h = (int)(Height * scaleFactor);
      using (var area = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
      {//書式指定
        using (Graphics g = Graphics.FromImage(area))
        {//コピー
          // Copies the screen pixels of that rectangle into the bitmap, starting at its top-left
          // corner.
          g.CopyFromScreen(l, t, 0, 0, area.Size);
        }
        var barcodeReader = new BarcodeReader();
        var result = barcodeReader.Decode(area);
        if (result != null)
        {
          string resultText = result.Text;

          if (IsOtpAuthUri(resultText))
          {
            // The URI is URL-decoded before parsing, so percent-encoded colons or question marks
            // in it are matched as plain characters.
            resultText = Extensions.UrlDecode(resultText);

            var mode = GetOtpAuthUriMode(resultText);
            if (mode != null)
            {
              // An account is required; without one, no field of the form is touched.
              var account = GetOtpAuthUriAccount(resultText);
              if (account != null && account.IsNotEmpty())
              {
                var issuer = GetOtpAuthUriIssuer(resultText);
                var issuerValue = GetOtpAuthUriValue(resultText, "issuer");
                var secret = GetOtpAuthUriValue(resultText, "secret");
                var algorithm = GetOtpAuthUriValue(resultText, "algorithm");
                var digits = GetOtpAuthUriValue(resultText, "digits");
                var period = GetOtpAuthUriValue(resultText, "period");
                var counter = GetOtpAuthUriValue(resultText, "counter");
                var options = GetOtpAuthUriValue(resultText, "options");

                // Missing or non-numeric parameters get default values: 6 digits, a 30-second
                // period, counter 0 and SHA1.
                if (!int.TryParse(digits, out _))
                {
                  digits = "6";
                }
                if (!int.TryParse(period, out _))
                {
                  period = "30";
                }
                if (!int.TryParse(counter, out _))
                {
                  counter = "0";
                }
                // The issuer parameter takes precedence over the label prefix. When both are
                // empty, the account name is used as the issuer.
                if (issuerValue != null && issuerValue.IsNotEmpty())
                {
                  issuer = issuerValue;
                }
                if (issuer == null || issuer.IsEmpty())
                {
                  issuer = account;
                }
                if (algorithm == null || algorithm.IsEmpty())
                {
                  algorithm = "SHA1";
                }
                // The default icon is replaced only when options begins with one of the two
                // prefixes checked below. For the credential prefix, the first platform marker
                // found picks the icon, checked in the order Windows, macOS, Linux.
                var icon = "galvotix";
                if (options != null)
                {
                  if (options.StartsWith("GALVOTIX.Access.") || options.StartsWith("GALVOTIX.Credential."))
                  {
                    if (options.StartsWith("GALVOTIX.Access."))
                    {
                      icon = "galvotix_access";
                    }
                    else
                    {
                      if (options.Contains(".Windows:"))
                      {
                        icon = "notebook_account_windows";
                      }
                      else
                      if (options.Contains(".macOS:"))
                      {
                        icon = "notebook_account_macos";
                      }
                      else
                      if (options.Contains(".Linux:"))
                      {
                        icon = "notebook_account_linux";
                      }
                      else
                      {
                        icon = "notebook_account";
                      }                      
                    }

                  }
                }

                if (issuer.IsNotEmpty() && secret.IsNotEmpty() && algorithm.IsNotEmpty())
                {
                  if (mainWindow != null)
                  {
                    // The form is filled only when the main window shows a layout whose content is
                    // an AddViewModel, matched by type name. On any other screen, scanning goes on
                    // with the next capture.
                    var dataContext = mainWindow.DataContext;
                    var dataContextType = dataContext.GetType().Name;
                    if (dataContextType == "MainViewModel")
                    {
                      var mainViewModel = (ViewModels.MainViewModel)dataContext;
                      var layoutViewModel = (ViewModels.LayoutViewModel)mainViewModel.CurrentViewModel;
                      if (layoutViewModel.ContentViewModel.GetType().Name == "AddViewModel")
                      {
                        var addViewModel = (ViewModels.AddViewModel)layoutViewModel.ContentViewModel;
                        addViewModel.Issuer = issuer;
                        addViewModel.Account = account;
                        addViewModel.Secret = secret;
                        // Any other algorithm name leaves AlgorithmIndex unchanged.
                        if (algorithm == "SHA1")
                        {
                          addViewModel.AlgorithmIndex = 0;
                        }
                        if (algorithm == "SHA256")
                        {
                          addViewModel.AlgorithmIndex = 1;
                        }
                        if (algorithm == "SHA512")
                        {
                          addViewModel.AlgorithmIndex = 2;
                        }
                        // Digits map to an index offset by 4, so 6 digits gives 2 and 8 gives 4.
                        // The period index is 1 only for exactly 60 seconds; any other period
                        // gives 0.
                        addViewModel.DigitsIndex = int.Parse(digits) - 4;
                        addViewModel.PeriodIndex = int.Parse(period) == 60 ? 1 : 0;
                        addViewModel.Counter = int.Parse(counter);
                        addViewModel.ModeIndex = mode == "hotp" ? 1 : 0;
                        addViewModel.Icon = icon;

                        System.Media.SoundPlayer sp = new System.Media.SoundPlayer(global::GALVOTIX.Authenticator.Resources.shutter1);
                        sp.Play();
                        // The close waits 300 ms and goes through Dispatcher.Invoke, because the
                        // continuation runs off the UI thread.
                        Task.Delay(300).ContinueWith(t =>
                        {
                          Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                          {
                            Finish();
                          }));
                        });
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }
  }
}
