/*
 * Starts the WPF app and sets up its first state. Main sets up log4net and then runs App.
 * OnStartup makes sure the slideshow directory exists, creating it if needed, and stops if another
 * process with the same name is running. Otherwise it creates the main window and the controller,
 * initializes the controller and shows the window. Failures are logged, and most are also shown in
 * a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using log4net;
using log4net.Config;

namespace PrintServer
{
    public class App : Application
    {
        /// <summary>
        /// Casts Application.Current, so it is only valid after an App has been constructed.
        /// </summary>
        internal static App Instance => (App)Current;

        internal MainController MainController { get; set; }
        internal MainWindow MainWindow { get; set; }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Ensure the slideshow images directory exists; without it the app shuts down
            if (!CheckPathNameValid(new Configuration().PathNameSlideshow))
            {
                // No Shutdown call is needed here because CheckPathNameValid has already requested
                // one before returning false.
                return;
            }

            // Ensure we are not running multiple instances of the application
            try
            {
                string processName = Process.GetCurrentProcess().ProcessName;
                // The count includes this process, so a result above 1 means another process with
                // the same name is running.
                if (Process.GetProcesses().Where(process => process.ProcessName.Equals(processName)).Count() > 1)
                {
                    MessageBox.Show("There is already an instance of Photobooth Server running.  Only one instance can run at a time.", "Photobooth Server Already Running", MessageBoxButton.OK, MessageBoxImage.Information);
                    Current.Shutdown();
                }
                else
                {
                    MainWindow = new MainWindow();
                    MainController = new MainController();
                    // If Initialize throws, Show is skipped and the outer catch logs the error and
                    // shows it.
                    MainController.Initialize();
                    try
                    {
                        MainWindow.Show();
                    }
                    catch (Exception ex)
                    {
                        // A failure in Show is only logged and the user sees no message.
                        log.Error(ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true if the directory already exists or was created; otherwise shows the error,
        /// requests shutdown and returns false.
        /// </summary>
        private bool CheckPathNameValid(string pathName)
        {
            bool pathExists = false;

            try
            {
                pathExists = Directory.Exists(pathName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Could not determine whether the directory \"{pathName}\" exists: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Current.Shutdown();
                return false;
            }

            if (!pathExists)
            {
                try
                {
                    Directory.CreateDirectory(pathName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        $"Could not create the directory \"{pathName}\": {ex.Message}",
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Current.Shutdown();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// WPF needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Runs before App is created, so logging is set up by the time OnStartup runs.
            XmlConfigurator.Configure();
            App app = new App();
            app.Run();
        }
    }
}
