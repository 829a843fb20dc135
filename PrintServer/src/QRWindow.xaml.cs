/*
 * A window shows two QR codes and a text prompt: one code joins a wifi network and the other opens
 * a URL. The constructor writes each code as a JPEG into an Images folder under the current
 * directory. It loads an image only when its generator reported success, and applies an optional
 * Background.png from the same folder. Each generator builds a QRCoder payload, renders it at 20
 * pixels per module and replaces any existing file. The Escape key closes the window after a
 * confirmation.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using QRCoder;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Input;

namespace PrintServer
{
    /// <summary>
    /// Interaction logic for QRWindow.xaml
    /// </summary>
    public partial class QRWindow : Window
    {
        public QRWindow(string wifiname, string wifipassword, string url)
        {
            InitializeComponent();
            wifiName.Text = "Join the wifi '" + wifiname + "' password '" + wifipassword + "'";

            // Any URL containing "88." shows a fixed gallery address as its text, but the second
            // QR code still encodes the real url.
            if (url.Contains("88."))
            {
                urlRoute.Text = "Go to gallery.example in your browser";
            }
            else
            {
                urlRoute.Text = "Go to " + url + " in your browser";
            }


            // The path ends with a separator, so the file names below are appended by plain
            // concatenation.
            string path = Directory.GetCurrentDirectory() + "\\Images\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            bool wifiGenerated = GenerateWifiQR(wifiname, wifipassword, path, "QR-Code1.jpg");
            bool urlGenerated = GenerateURLQR(url, null, path, "QR-Code2.jpg");

            // Generation failures return false silently. A code that failed is not shown, so a
            // file left from an earlier run never stands in for it.
            if (wifiGenerated && File.Exists(path + "QR-Code1.jpg"))
            {
                imgQR1.Source = BitmapFromURI(new Uri(path + "QR-Code1.jpg"));
            }

            if (urlGenerated && File.Exists(path + "QR-Code2.jpg"))
            {
                imgQR2.Source = BitmapFromURI(new Uri(path + "QR-Code2.jpg"));
            }

            if (File.Exists(path + "Background.png"))
            {
                Docker.Background = new ImageBrush(BitmapFromURI(new Uri(path + "Background.png")));
            }

        }

        public bool GenerateWifiQR(string wifiName, string wifiPassword, string path, string filename)
        {
            try
            {
                // The network is encoded as WPA, and false marks the network as not hidden.
                var wifi = new PayloadGenerator.WiFi(wifiName, wifiPassword, PayloadGenerator.WiFi.Authentication.WPA, false);

                var qrGenerator = new QRCodeGenerator();
                // ECC level Q lets a scanner recover the code even when part of the printed image
                // is damaged.
                var qrCodeData = qrGenerator.CreateQrCode(wifi, QRCodeGenerator.ECCLevel.Q);
                var qrCode = new QRCode(qrCodeData);
                using (System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20))
                {
                    // The file is deleted before saving, so the JPEG always comes from the current
                    // payload.
                    if (File.Exists(path + filename))
                    {
                        File.Delete(path + filename);
                    }
                    qrCodeImage.Save(path + filename, ImageFormat.Jpeg);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GenerateURLQR(string url, string querystring, string path, string filename)
        {
            try
            {
                var payload = new PayloadGenerator.Url(url + (querystring != null ? "?" + querystring : ""));

                var qrGenerator = new QRCodeGenerator();
                var qrCodeData = qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q);
                var qrCode = new QRCode(qrCodeData);
                using (System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20))
                {
                    if (File.Exists(path + filename))
                    {
                        File.Delete(path + filename);
                    }
                    qrCodeImage.Save(path + filename, ImageFormat.Jpeg);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ImageSource BitmapFromURI(Uri source)
        {
            BitmapImage bitmap = new BitmapImage();

            bitmap.BeginInit();
            bitmap.UriSource = source;
            // With OnLoad, the whole image is read during EndInit, so the file is not held open
            // and a later window can delete and rewrite it.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            return bitmap;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Other keys pass through, and the window closes only when the user answers Yes.
                if (MessageBox.Show("Close the QR Code window?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.Close();
                }
            }
        }
    }
}
