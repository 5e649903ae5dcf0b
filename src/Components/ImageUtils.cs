/*
 * Converts images between WPF image sources and Base64 text and finds the icon for a card.
 * ImageSourceToString encodes a BitmapSource as PNG Base64, and StringToImageSource reverses that.
 * MakeImageSource chooses between an embedded Base64 icon, a pack resource under Issuers and the
 * "galvotix" fallback, building URIs through GetResourceUri. Resize and BitmapImage return scaled
 * bitmaps and JPEG re-encoded bitmaps.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Drawing;
using static System.Net.Mime.MediaTypeNames;
using GALVOTIX.Authenticator;

namespace GALVOTIX.Authenticator.Components
{
    public class ImageUtils
    {

        /// <summary>
        /// create a base64 string from the image source.
        /// </summary>
        public static string ImageSourceToString(ImageSource imageSource)
        {
            byte[] encodedImageData = null;
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // An ImageSource that is not a BitmapSource, such as a DrawingImage, gives null rather
            // than an exception.
            BitmapSource bitmapSource = imageSource as BitmapSource;
            if (bitmapSource != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    encodedImageData = ms.ToArray();
                }
            }

            if (encodedImageData != null)
                return Convert.ToBase64String(encodedImageData);
            return null;
        }

        /// <summary>
        /// create image source from a base64 string.
        /// </summary>
        public static ImageSource? StringToImageSource(string str)
        {
            ImageSource? imageSource = null;
            // Invalid Base64 throws FormatException here, and MakeImageSource catches it.
            byte[] bitmapSource = Convert.FromBase64String(str);
            using (MemoryStream memoryStream = new MemoryStream(bitmapSource))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad reads the whole image during EndInit, so the image stays usable after the
                // using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                imageSource = bitmapImage;
            }
            return imageSource;
        }

        public static BitmapSource Resize(BitmapSource bitmapSource, double newWidth, double newHeight)
        {
            // Each scale factor is target size over pixel size. For example, 200x100 pixels
            // resized to 50x50 gives factors of 0.25 and 0.5. The aspect ratio is kept only if the
            // caller passes matching sizes.
            TransformedBitmap resizedBitmap = new TransformedBitmap(
                bitmapSource,
                new ScaleTransform(newWidth / bitmapSource.PixelWidth,
                                   newHeight / bitmapSource.PixelHeight));
            return resizedBitmap;
        }

        public static BitmapImage BitmapImage(BitmapSource bitmapSource)
        {
            BitmapImage bitmapImage = new BitmapImage();
            // JPEG has no alpha channel, so transparent areas are lost in this re-encoding.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            MemoryStream memoryStream = new MemoryStream();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            bitmapImage.BeginInit();
            // OnLoad decodes during EndInit, before the stream is closed below.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = memoryStream;
            bitmapImage.EndInit();
            memoryStream.Close();
            return bitmapImage;
        }

        /// <summary>
        /// Resolves an icon: an embedded Base64 image first, then a packaged Issuers resource, then
        /// the default "galvotix" icon.
        /// </summary>
        public static ImageSource? MakeImageSource(string icon, string issuer)
        {
            // "unknown" or "" falls back to the issuer name. Without an issuer, "unknown" becomes
            // "galvotix" here, while "" is replaced after the Base64 check.
            if (icon == "unknown" || icon == "")
            {
                if (issuer != "")
                {
                    icon = issuer;
                }
                else if (icon == "unknown")
                {
                    icon = "galvotix";
                }
            }

            // Strings longer than 1000 characters are treated as Base64 image data. If decoding
            // fails, the text is then used as a resource name.
            if (icon != null && icon.Length > 1000)
            {
                try
                {
                    return StringToImageSource(icon);
                }
                catch (Exception)
                {
                }
            }

            if (icon == "")
            {
                icon = "galvotix";
            }

            Uri? resourceUri;
            string path;

            // A name starting with "Issuers/" is used as a relative path; any other name maps to a
            // PNG, for example "example" becomes "../Issuers/example.png".
            path = icon.StartsWith("Issuers/") ? "../" + icon : "../Issuers/" + icon + ".png";
            resourceUri = GetResourceUri(path);
            if (resourceUri != null)
            {
                try
                {
                    // If the resource cannot be loaded, the exception switches the name to
                    // "galvotix" for the second attempt below.
                    return new BitmapImage(resourceUri);
                }
                catch (Exception)
                {
                    icon = "galvotix";
                }
            }

            // The second attempt uses the same path rule with the possibly replaced name. If this
            // attempt also fails, null is returned.
            path = icon.StartsWith("Issuers/") ? "../" + icon : "../Issuers/" + icon + ".png";
            resourceUri = GetResourceUri(path);
            if (resourceUri != null)
            {
                try
                {
                    return new BitmapImage(resourceUri);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        public static Uri? GetResourceUri(string resourcePath)
        {
            try
            {
                // A malformed path makes the Uri constructor throw, and that is reported as null.
                return new Uri($"pack://application:,,,/{resourcePath}");
            }
            catch (Exception)
            {
            }

            return null;
        }

    }
}
