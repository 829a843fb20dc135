/*
 * Runs the print server's main window: it shows timestamped log messages, switches between a
 * static and an animated image to show whether printing is in progress, and raises SendRequested
 * when the user submits text. The constructor calls MainController.KillMobileDeviceProcess before
 * building the UI, and closing the window calls it again before exiting the process. The user can
 * pick USB or WIFI as the default connection with buttons or Ctrl shortcuts. The choice is written
 * to the exe's appSettings and only takes effect after a restart.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace PrintServer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Carries the text to send. It holds the box's untrimmed text, even though the emptiness
        /// check is done on the trimmed text.
        /// </summary>
        public class SendRequestedEventArgs : EventArgs
        {
            public SendRequestedEventArgs(string message)
            {
                Message = message;
            }

            public string Message
            {
                get;
                private set;
            }
        }

        public delegate void SendRequestedHandler(SendRequestedEventArgs args);

        /// <summary>
        /// These are the indices of the two hidden-header tabs in imageTabControl: the static icon
        /// and the animated icon shown while printing.
        /// </summary>
        private const int TabIndexImageStatic = 0;
        private const int TabIndexImageAnimated = 1;
        private static readonly Uri UriImageHelp = new Uri("pack://application:,,,/Images/Help.gif");
        private static readonly Uri UriImageInstruction = new Uri("pack://application:,,,/Images/Instruction.jpg");
        private static readonly Uri UriImageTalranix = new Uri("pack://application:,,,/Images/AnimationTalranixIcon.gif");
        /// <summary>
        /// Holds the last sent text, trimmed, so F3 can recall it. It starts empty, so F3 before
        /// any send clears the box.
        /// </summary>
        private string previousMessage = string.Empty;
        /// <summary>
        /// This instance is read only for UsbEnabled and ServiceEnabled, which gate the Ctrl+U and
        /// Ctrl+W shortcuts. Default is accessed statically on the class.
        /// </summary>
        private Configuration configuration = new Configuration();

        /// <summary>
        /// Starts with an empty handler, so invoking the event needs no null check when nothing has
        /// subscribed.
        /// </summary>
        public event SendRequestedHandler SendRequested = (SendRequestedEventArgs e) => { };

        public MainWindow()
        {
            MainController.KillMobileDeviceProcess();
            InitializeComponent();
            // Collapsing the headers leaves PrintingInProgressDisplayed as the only way to switch
            // between the two images.
            HideTabHeaders(this.imageTabControl);
            this.helpImage.Source = new BitmapImage(UriImageHelp);
            this.toolTipImage.Source = new BitmapImage(UriImageInstruction);
            this.staticImage.Source = new BitmapImage(UriImageTalranix);
            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(animatedImage, new BitmapImage(UriImageTalranix));
            WpfAnimatedGif.ImageBehavior.SetRepeatBehavior(animatedImage, System.Windows.Media.Animation.RepeatBehavior.Forever);
            // If the Version key is absent, the lookup returns null and ToString throws. The
            // exception is swallowed and the label keeps its XAML content.
            try { this.versionLabel.Content = "Version: " + System.Configuration.ConfigurationManager.AppSettings["Version"].ToString(); } catch (Exception) { }

            // Flips every main tab header from its XAML visibility. Ctrl+D flips them back.
            ToggleMainTabControlHeadersVisibility();
            this.KeyDown += MainWindow_KeyDown;

            // The asterisk marks the current default. The same labels are rewritten when the
            // default changes.
            if (Configuration.Default == "USB")
            {
                this.usb.Content = "USB *";
            }
            if (Configuration.Default == "WIFI")
            {
                this.wifi.Content = "WIFI *";
            }
        }

        /// <summary>
        /// Null or empty messages are ignored. Dispatcher.Invoke lets worker threads call this
        /// method, and the caller waits until the text is appended. A line "Ready" becomes "Ready
        /// (" plus the long time string plus ")", with a newline before it unless the log is empty.
        /// </summary>
        public void DisplayMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Dispatcher.Invoke(() =>
                {
                    if (messageTextBox.Text.Length > 0)
                    {
                        messageTextBox.Text += Environment.NewLine;
                    }
                    messageTextBox.Text += message + " (" + DateTime.Now.ToLongTimeString() + ")";
                    messageTextBox.ScrollToEnd();
                });
            }
        }

        /// <summary>
        /// Returns null if the user cancels the dialog.
        /// </summary>
        public string PromptFileNameImage()
        {
            string fileName = null;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                fileName = openFileDialog.FileName;
            }
            return fileName;
        }

        /// <summary>
        /// The getter reads SelectedIndex without the Dispatcher, so it must run on the UI thread.
        /// The setter marshals itself onto the UI thread.
        /// </summary>
        public bool PrintingInProgressDisplayed
        {
            get { return this.imageTabControl.SelectedIndex == TabIndexImageAnimated; }
            set
            {
                this.Dispatcher.Invoke(() => { this.imageTabControl.SelectedIndex = value ? TabIndexImageAnimated : TabIndexImageStatic; });
            }
        }

        private void FireSendRequested()
        {
            // Whitespace-only input is not sent and stays in the box.
            string text = this.sendTextBox.Text.Trim();
            if (text.Length > 0)
            {
                this.SendRequested(new SendRequestedEventArgs(this.sendTextBox.Text));
                this.sendTextBox.Text = string.Empty;
                this.previousMessage = text;
            }
        }

        private void HideTabHeaders(TabControl tabControl)
        {
            var style = new Style();
            style.Setters.Add(new Setter(TabControl.VisibilityProperty, Visibility.Collapsed));
            tabControl.ItemContainerStyle = style;
        }

        private void ToggleMainTabControlHeadersVisibility()
        {
            foreach (TabItem item in mainTabControl.Items)
            {
                item.Visibility = (item.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        /// <summary>
        /// Writes Default and keeps UsbEnabled and SocketEnabled opposite. Any value other than
        /// "USB" enables the socket. The three keys must already exist in appSettings, because the
        /// indexer returns null for a missing key. Only modified settings are saved, and the
        /// section is refreshed, but the running connection is not changed.
        /// </summary>
        private void UpdateDefault(string newValue)
        {
            var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            configuration.AppSettings.Settings["Default"].Value = newValue;
            if (newValue == "USB")
            {
                configuration.AppSettings.Settings["UsbEnabled"].Value = "true";
                configuration.AppSettings.Settings["SocketEnabled"].Value = "false";
            }
            else
            {
                configuration.AppSettings.Settings["UsbEnabled"].Value = "false";
                configuration.AppSettings.Settings["SocketEnabled"].Value = "true";
            }
            configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
            System.Configuration.ConfigurationManager.RefreshSection("AppSettings");
            MessageBox.Show("You must restart the application to apply the changes.", "Remember", MessageBoxButton.OK);
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            this.messageTextBox.Text = string.Empty;
            this.sendTextBox.Text = string.Empty;
        }
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            FireSendRequested();
        }
        /// <summary>
        /// Return sends and marks the key handled. F3 restores the previous message and puts the
        /// caret at its end.
        /// </summary>
        private void sendTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FireSendRequested();
                e.Handled = true;
            }
            if (e.Key == Key.F3)
            {
                this.sendTextBox.Text = this.previousMessage;
                this.sendTextBox.SelectionStart = this.previousMessage.Length;
                e.Handled = true;
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainController.KillMobileDeviceProcess();
            // Environment.Exit ends the process immediately, including any non-background threads,
            // instead of letting the window close normally.
            Environment.Exit(0);
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
          // Each Ctrl check is separate and polls live key state rather than e.Key. Ctrl+D toggles
          // the tab headers.
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.D))
                {
                    ToggleMainTabControlHeadersVisibility();
                }
            }
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
              // Switching to USB by shortcut is allowed only when configuration.UsbEnabled is
              // true. The button below has no such check.
              if (Keyboard.IsKeyDown(Key.U) && configuration.UsbEnabled)
              {
                  Configuration.Default = "USB";
                  this.usb.Content = "USB *";
                  this.wifi.Content = "WIFI";
                  UpdateDefault("USB");
              }
          }
          if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
          {
              // Ctrl+W is gated on ServiceEnabled, not on a socket setting.
              if (Keyboard.IsKeyDown(Key.W) && configuration.ServiceEnabled)
              {
                  Configuration.Default = "WIFI";
                  this.usb.Content = "USB";
                  this.wifi.Content = "WIFI *";
                  UpdateDefault("WIFI");
              }
          }
        }

        /// <summary>
        /// Does the same as Ctrl+U, but always, without checking configuration.UsbEnabled.
        /// </summary>
        private void usb_Click(object sender, RoutedEventArgs e)
        {
            Configuration.Default = "USB";
            this.usb.Content = "USB *";
            this.wifi.Content = "WIFI";
            UpdateDefault("USB");
        }

        /// <summary>
        /// Does the same as Ctrl+W, but without the ServiceEnabled check.
        /// </summary>
        private void wifi_Click(object sender, RoutedEventArgs e)
        {
            Configuration.Default = "WIFI";
            this.usb.Content = "USB";
            this.wifi.Content = "WIFI *";
            UpdateDefault("WIFI");
        }
    }
}
