/*
 * On first display, a window installs the bundled gallery into a XAMPP folder and then closes
 * itself. DoChanges checks that the gallery zip exists and uses c:\xampp\ if it is present.
 * Otherwise it asks the user to pick a folder. When that folder has no "app" subfolder, DoChanges
 * deletes its htDocs folder and extracts the zip there, reporting progress on a bar and a label.
 * Its boolean result decides whether OnRendered shows the success message before closing.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PrintServer
{
    /// <summary>
    /// Interaction logic for FirstStart.xaml
    /// </summary>
    public partial class FirstStart : Window
    {
        public FirstStart()
        {
            InitializeComponent();
            this.ContentRendered += new EventHandler(OnRendered);
        }

        private void OnRendered(object sender, EventArgs args)
        {
            // The gallery is reported as configured only when DoChanges got through.
            if (DoChanges())
            {
                MessageBox.Show("We configured the local gallery folder for you.", "Continue", MessageBoxButton.OK);
            }
            this.Close();
        }

        private bool DoChanges()
        {
            int step;
            int quantity;
            // The zip is located relative to the process's current directory, not the executable's
            // folder.
            string curDir = Environment.CurrentDirectory;
            string xamppDir = @"c:\xampp\";
            string galleryZip = Path.Combine(curDir, @"gallery", @"gallery.zip");

            if (!File.Exists(galleryZip))
            {
                MessageBox.Show("The Gallery files are missing, please reinstall the application");
                return false;
            }

            if (!Directory.Exists(xamppDir))
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.Description = "Please select the folder where is installed XAMPP.";
                fbd.SelectedPath = xamppDir;
                // Cancelling the folder picker ends the setup with false, so no success message
                // appears.
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    xamppDir = fbd.SelectedPath;
                }
                else
                {
                    MessageBox.Show("The XAMPP app is missing, please reinstall the application");
                    this.Close();
                    return false;
                }
            }

            // An existing "app" folder skips the whole install, and DoChanges then returns true
            // without touching any files.
            if (!Directory.Exists(Path.Combine(xamppDir, "app")))
            {
                try
                {
                    string htDocs = Path.Combine(xamppDir, "htDocs");
                    if (Directory.Exists(htDocs))
                    {
                        Directory.Delete(htDocs, true);
                        barCopy.Value = 5;
                        lblInfo.Content = "Work: Deleting folder " + htDocs;
                    }
                }
                catch (Exception err)
                {
                    // A failed delete is only reported, and extraction still goes ahead.
                    MessageBox.Show("Error: " + err.Message);
                }

                try
                {
                    using (ZipFile zip = ZipFile.Read(galleryZip))
                    {
                        step = 5;
                        // The bar counts five units for the delete plus one per entry. With 20
                        // entries, Maximum is 25 and the bar takes the values 5 through 24, one
                        // per extracted entry.
                        quantity = zip.Count + 5;
                        barCopy.Maximum = quantity;
                        // here, we extract every entry.
                        foreach (ZipEntry file in zip)
                        {
                            if (File.Exists(Path.Combine(xamppDir, file.FileName)))
                            {
                                // The existing file is removed first so that Extract does not meet
                                // a file already in place at that path.
                                File.Delete(Path.Combine(xamppDir, file.FileName));
                            }
                            file.Extract(xamppDir);
                            UpdateLabelContent(lblInfo, "Work: Copying file " + file.FileName + " to " + xamppDir + ".");
                            // The lambda captures step and post-increments it, so each entry shows
                            // the current count and then advances it.
                            this.Dispatcher.Invoke(() => { barCopy.Value = step++; });
                        }
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show("Error: " + err.Message);
                    // Any extraction error returns false, so a partly copied gallery is never
                    // reported as configured.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the label's Content through the window's Dispatcher at Background priority, by
        /// calling label.SetValue through UpdateLabelDelegate.
        /// </summary>
        public void UpdateLabelContent(Label label, string newContent)
        {
            this.Dispatcher.Invoke(
                new UpdateLabelDelegate(label.SetValue),
                System.Windows.Threading.DispatcherPriority.Background,
                Label.ContentProperty, newContent);
        }

        /// <summary>
        /// The signature matches DependencyObject.SetValue(DependencyProperty, object), so SetValue
        /// can be wrapped for Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateLabelDelegate(DependencyProperty dp, Object value);
    }
}
