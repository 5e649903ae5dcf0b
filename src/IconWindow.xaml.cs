/*
 * Lets the user pick an icon from the built-in issuer images or from an image file, and reports
 * the choice through CompletedCallback. Clicking a list entry reports that entry's path with 0 and
 * closes at once. Loading a file shows a 200x200 preview, and OK then reports the file path with
 * 1.
 */
using GALVOTIX.Authenticator.Components;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GALVOTIX.Authenticator;

/// <summary>
/// Interaction logic for IconWindow.xaml
/// </summary>
public partial class IconWindow : Window
{
    public TaskCompletedCallBack CompletedCallback;
    private string LoadedFilePath;

    public IconWindow()
    {
        InitializeComponent();

        // ImageSources and ImagePath both walk Issuers.Members in order, so a list index maps back
        // to the same member's path.
        this.imageListBox.ItemsSource = Issuers.ImageSources("Issuers");
        this.imageListBox.SelectionChanged += ListBox_SelectionChanged;
    }

    private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var path = Issuers.ImagePath("Issuers", this.imageListBox.SelectedIndex);
        // 0 marks a built-in image path under the Issuers folder.
        this.CompletedCallback?.Invoke(path, 0);
        this.Close();
    }

    private void File_Button_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new System.Windows.Forms.OpenFileDialog();
        dialog.Multiselect = false;
        dialog.Title = "Select Icon";
        dialog.Filter = "All supported Graphics|*.jpeg;*.jpg;*.png;";
        var dialogResult = dialog.ShowDialog();
        if (dialogResult == System.Windows.Forms.DialogResult.OK)
        {
            var filename = dialog.FileName;
            BitmapSource image = new BitmapImage(new Uri(filename));
            if (image != null)
            {
                // Only the preview is resized; the callback receives the original file path.
                image = ImageUtils.Resize(image, 200, 200);
                this.IconImageView.Source = image;
                this.LoadedFilePath = filename;
                this.IconFileTextBox.Text = filename;
            }
        }
    }

    private void OK_Button_Click(object sender, RoutedEventArgs e)
    {
        // OK does nothing until a file has been loaded.
        if (this.LoadedFilePath != null)
        {
            this.CompletedCallback?.Invoke(this.LoadedFilePath, 1);
            this.Close();
        }
    }
}
