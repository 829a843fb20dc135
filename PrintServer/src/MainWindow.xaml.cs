using QRCoder;
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using WpfAnimatedGif;
using System.Windows.Media.Animation;
using System.Net.Sockets;
using log4net;
using System.Configuration;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace PrintServer
{
    // .....................................................
    // main form class

    public partial class MainWindow : Window
    {
        public delegate void SendRequestedHandler(SendRequestedEventArgs args);

        /// <summary>
        /// Starts with an empty handler so SendRequested.Invoke never meets null, even when nothing
        /// has subscribed.
        /// </summary>
        public event SendRequestedHandler SendRequested = delegate { };
        public bool PrintingInProgressDisplayed
        {
            // The getter reads the control directly, while the setter marshals through the
            // Dispatcher.
            get { return imageTabControl.SelectedIndex == TabIndexImageAnimated; }
            set
            {
                // Dispatcher.Invoke blocks until the UI thread applies the change, so worker
                // threads can set this property.
                this.Dispatcher.Invoke(() =>
                {
                    imageTabControl.SelectedIndex = value ?
                        TabIndexImageAnimated : TabIndexImageStatic;
                });
            }
        }

        public class SendRequestedEventArgs : EventArgs
        {
            public SendRequestedEventArgs(string message)
            {
                this.Message = message;
            }

            public String Message
            {
                get;
                private set;
            }
        }

        private Configuration configuration = new Configuration();
        private string MikrotikIP;
        private bool AddressFound = false;

        public MainWindow()
        {
            // Kill potential orphan mobile device processes left from an abnormal prior exit
            MainController.KillMobileDeviceProcess();

            InitializeComponent();

            // Some styling
            HideTabHeaders(imageTabControl);

            helpImage.Source = new BitmapImage(UriImageHelp);
            toolTipImage.Source = new BitmapImage(UriImageInstruction);
            staticImage.Source = new BitmapImage(UriImageTalranix);

            // The same GIF is loaded twice. It shows still in staticImage and loops forever here
            // through WpfAnimatedGif.
            ImageBehavior.SetAnimatedSource(animatedImage, new BitmapImage(UriImageTalranix));
            ImageBehavior.SetRepeatBehavior(animatedImage, RepeatBehavior.Forever);

            // Starts a worker that retries address detection until it succeeds.
            GetAddress(true);


            // Display current version
            try
            {
                // A missing "Version" key gives null, and ToString then throws. The catch leaves
                // the label empty.
                versionLabel.Content = "Version: " + System.Configuration.ConfigurationManager.AppSettings["Version"].ToString();
            }
            catch (Exception) { }

            // Tab items start Visible in XAML, so this first toggle hides the main tab headers.
            // Ctrl+D shows them again.
            ToggleMainTabControlHeadersVisibility();
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);

            // Only an exact, case-sensitive match marks a button with "*". Any other value marks
            // neither.
            if (configuration.Default == "USB")
            {
                usb.Content = "USB *";
            }
            usb.IsEnabled = configuration.UsbEnabled;
            if (configuration.Default == "WIFI")
            {
                wifi.Content = "WIFI *";
            }
            wifi.IsEnabled = configuration.SocketEnabled;

            wifiName.Text = configuration.wifiName;
            wifiPass.Text = configuration.wifiPass;
        }

        /// <summary>
        /// Null or empty messages are dropped. Each entry gets a time stamp, e.g. "Printed" becomes
        /// "Printed (14:03:27)" in a 24-hour culture.
        /// </summary>
        public void DisplayMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Add message to text box
                    if (messageTextBox.Text.Length > 0)
                    {
                        messageTextBox.Text += Environment.NewLine;
                    }
                    messageTextBox.Text += message + " (" + DateTime.Now.ToLongTimeString() + ")";
                    messageTextBox.ScrollToEnd();
                });
            }
        }

        public string PromptFileNameImage()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg|All files (*.*)|*.*";
            // ShowDialog returns bool?, so comparing with true also treats null as cancel. Cancel
            // returns null.
            return dialog.ShowDialog()==true ? dialog.FileName : null;
        }

        private void GetAddress(Boolean refresh)
        {
            // This thread is a foreground thread, so it keeps the process alive. Window_Closing
            // therefore ends it with Environment.Exit.
            Thread addressThread = new Thread(() =>
            {
                ReadAddress(refresh);
                Thread.Sleep(10000);
            });
            addressThread.Start();
        }
        /// <summary>
        /// With refresh set, it tries every 30 seconds until AddressFound turns true. Otherwise it
        /// makes a single attempt.
        /// </summary>
        private void ReadAddress(Boolean refresh)
        {
            if (refresh) {
                while (!AddressFound)
                {
                    DetectAddress();
                    Thread.Sleep(30000);
                }
            }
            else
            {
                DetectAddress();
            }
        }

        /// <summary>
        /// Runs on the worker thread at startup and on the UI thread from Refresh.
        /// Dispatcher.Invoke works from either thread.
        /// </summary>
        private void DetectAddress()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                string ips = "";
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (ip.ToString().Contains("88."))
                        {

                            MikrotikIP = ip.ToString();
                        }
                        ips += ip.ToString() + " - ";
                    }
                }
                ipAddress.Dispatcher.Invoke(() =>
                {
                    // With no IPv4 address, it shows the same as with no network.
                    ipAddress.Text = ips.Length == 0 ? "0.0.0.0" : ips.Substring(0, ips.LastIndexOf(" - "));
                });
                // This stops the retry loop. The controller below is rebuilt on every successful
                // detection, including each Refresh click.
                AddressFound = true;

                // Destroy MainController
                // very important to destroy all event registrations
                // and all references to it
                App.Instance.MainController.Dispose();

                // Recreate MainController
                // Use new configuration values from :
                // the Configuration App instance
                // and the new port and device number choice
                App.Instance.MainController = new MainController();

                // Initialize new controller
                App.Instance.MainController.Initialize();
            }
            else
            {
                ipAddress.Dispatcher.Invoke(() =>
                {
                    ipAddress.Text = "0.0.0.0";
                });
                // Keeps the startup retry loop running.
                AddressFound = false;
            }
        }

        private void FireSendRequested()
        {
            // Emptiness is tested on the trimmed text, but the untrimmed text is sent. Only the
            // trimmed text is kept for F3.
            string text = sendTextBox.Text.Trim();
            if (text.Length > 0)
            {
                SendRequested.Invoke(new SendRequestedEventArgs(sendTextBox.Text));
                sendTextBox.Text = string.Empty;

                // Remember this, so it can be "restored" by shortcut F3 key
                previousMessage = text;
            }
        }

        /// <summary>
        /// Collapsing every item container hides the headers. Pages are then switched only through
        /// SelectedIndex.
        /// </summary>
        private void HideTabHeaders(TabControl tabControl)
        {
            Style tabItemStyle = new Style();
            tabItemStyle.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
            tabControl.ItemContainerStyle = tabItemStyle;
        }

        private void ToggleMainTabControlHeadersVisibility()
        {
            foreach (TabItem tabItem in mainTabControl.Items)
            {
                tabItem.Visibility = tabItem.Visibility == Visibility.Visible ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The key must already exist in app.config, or Settings[key] is null and setting Value
        /// throws.
        /// </summary>
        private void UpdateConfig(string key, string value)
        {
            System.Configuration.Configuration config =
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, later AppSettings reads would return the cached old value.
            ConfigurationManager.RefreshSection("AppSettings");
        }


        // .....................................................
        // events

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            messageTextBox.Text = string.Empty;
            sendTextBox.Text = string.Empty;
        }

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            FireSendRequested();
        }

        private void sendTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Fire SendRequested when Enter key is pressed
                FireSendRequested();

                // Prevent default handler to be called when keypress returns to caller,
                // because it trigger the new line feed in associated textbox
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                // display previous message
                sendTextBox.Text = previousMessage;
                // Puts the caret at the end of the restored text.
                sendTextBox.SelectionStart = previousMessage.Length;

                // Prevent default handler to be called when keypress returns to caller
                e.Handled = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Make sure orphan mobile device process is killed before quitting
            MainController.KillMobileDeviceProcess();

            // Ensure all threads are stopped cleanly
            Environment.Exit(0);
        }

        /// <summary>
        /// Keys are read from Keyboard state rather than e.Key. The three checks are independent,
        /// so one key event can trigger more than one.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.D))
                {
                    ToggleMainTabControlHeadersVisibility();
                }
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.U) && configuration.UsbEnabled)
                {
                    configuration.Default = "USB";
                    this.usb.Content = "USB *";
                    this.wifi.Content = "WIFI";
                    UpdateConfig("Default", "USB");
                    // Destroy MainController
                    // very important to destroy all event registrations
                    // and all references to it
                    App.Instance.MainController.Dispose();

                    // Recreate MainController
                    // Use new configuration values from :
                    // the Configuration App instance
                    // and the new port and device number choice
                    App.Instance.MainController = new MainController();

                    // Initialize new controller
                    App.Instance.MainController.Initialize();
                }
            }


            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // This shortcut is gated by ServiceEnabled, while the WIFI button follows
                // SocketEnabled.
                if (Keyboard.IsKeyDown(Key.W) && configuration.ServiceEnabled)
                {
                    configuration.Default = "WIFI";
                    this.usb.Content = "USB";
                    this.wifi.Content = "WIFI *";
                    UpdateConfig("Default", "WIFI");
                    // Destroy MainController
                    // very important to destroy all event registrations
                    // and all references to it
                    App.Instance.MainController.Dispose();

                    // Recreate MainController
                    // Use new configuration values from :
                    // the Configuration App instance
                    // and the new port and device number choice
                    App.Instance.MainController = new MainController();

                    // Initialize new controller
                    App.Instance.MainController.Initialize();
                }
            }
        }

        private void usb_Click(object sender, RoutedEventArgs e)
        {
            // The choice is saved to app.config before the controller is rebuilt, so it also holds
            // after a restart.
            configuration.Default = "USB";
            this.usb.Content = "USB *";
            this.wifi.Content = "WIFI";
            UpdateConfig("Default", "USB");

            // Destroy MainController
            // very important to destroy all event registrations
            // and all references to it
            App.Instance.MainController.Dispose();

            // Recreate MainController
            // Use new configuration values from :
            // the Configuration App instance
            // and the new port and device number choice
            App.Instance.MainController = new MainController();

            // Initialize new controller
            App.Instance.MainController.Initialize();
        }

        private void wifi_Click(object sender, RoutedEventArgs e)
        {
            configuration.Default = "WIFI";
            this.usb.Content = "USB";
            this.wifi.Content = "WIFI *";
            UpdateConfig("Default", "WIFI");

            // Destroy MainController
            // very important to destroy all event registrations
            // and all references to it
            App.Instance.MainController.Dispose();

            // Recreate MainController
            // Use new configuration values from :
            // the Configuration App instance
            // and the new port and device number choice
            App.Instance.MainController = new MainController();

            // Initialize new controller
            App.Instance.MainController.Initialize();
        }
        private void openQR_Click(object sender, RoutedEventArgs e)
        {
            // Whatever the fields hold, including placeholder text, goes into the code. The window
            // is maximized and borderless to fill the screen.
            QRWindow qr = new QRWindow(wifiName.Text, wifiPass.Text, "http://gallery.now")
            {
                WindowState = WindowState.Maximized,
                WindowStyle = WindowStyle.None
            };
            qr.Show();
        }

        private void wifiName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the exact placeholder text is cleared. A real value is left for editing.
            if(wifiName.Text == "Enter Wifi Name...")
            {
                wifiName.Text = "";
            }
        }

        private void wifiName_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty field gets the placeholder back, and that placeholder is what gets saved.
            // Every focus loss writes the config file.
            if (string.IsNullOrEmpty(wifiName.Text))
            {
                wifiName.Text = "Enter Wifi Name...";
            }
            UpdateConfig("WifiName", wifiName.Text);
        }

        private void wifiPass_GotFocus(object sender, RoutedEventArgs e)
        {
            if (wifiPass.Text == "Enter Wifi Pass...")
            {
                wifiPass.Text = "";
            }
        }
        private void wifiPass_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(wifiPass.Text))
            {
                wifiPass.Text = "Enter Wifi Pass...";
            }
            UpdateConfig("WifiPass", wifiPass.Text);
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread, so the DNS lookup and controller rebuild block the window
            // while they work.
            DetectAddress();
        }

        // .....................................................
        // fields

        // tab indexes for images
        private const int TabIndexImageStatic = 0;
        /// <summary>
        /// These indexes follow the order of the TabItems in imageTabControl in the XAML.
        /// </summary>
        private const int TabIndexImageAnimated = 1;

        // .....................................................
        // members

        private string previousMessage = string.Empty;

        // .....................................................
        // Image URI's

        private static readonly Uri UriImageHelp = new Uri("pack://application:,,,/Images/Help.gif");
        private static readonly Uri UriImageInstruction = new Uri("pack://application:,,,/Images/Instruction.jpg");
        private static readonly Uri UriImageTalranix = new Uri("pack://application:,,,/Images/AnimationTalranixIcon.gif");
    }

}
