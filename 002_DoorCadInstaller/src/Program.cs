/*
 * Shows a fixed-size confirmation window and, once the user clicks Uninstall, runs the removal on
 * a thread-pool thread so the window keeps responding. The background work deletes DoorCAD.lnk
 * shortcuts from the desktop and Start menu folders, removes the DoorCAD subkey under the current
 * user's Uninstall registry key, then deletes the files and subfolders of the application's base
 * directory. Each stage reports through UpdateStatus, which hands text and progress values back to
 * the UI thread. A hidden PowerShell process is launched last to remove the base directory itself,
 * and the Uninstall button then turns into a Close button.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace DoorCadInstaller
{
    /// <summary>
    /// Application subclass used only to host the message loop; Main creates it and runs the
    /// uninstaller window as its main window.
    /// </summary>
    public class Program : Application
    {
        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment, so the window cannot be
        /// created without this attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Program app = new Program();
            UninstallerWindow window = new UninstallerWindow();
            // Run blocks until the window closes, and returning from Main then ends the process.
            app.Run(window);
        }
    }

    public class UninstallerWindow : Window
    {
        private ProgressBar progress;
        private TextBlock lblStatus;
        private Button btnCancel;
        private Button btnUninstall;

        /// <summary>
        /// Set only on the UI thread after the background work succeeds; it switches the Uninstall
        /// button's click from starting removal to closing the window.
        /// </summary>
        private bool isFinished = false;

        public UninstallerWindow()
        {
            this.Title = "DoorCAD Uninstall";
            this.Width = 480;
            this.Height = 260;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ResizeMode = ResizeMode.NoResize;
            this.Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
            this.Foreground = Brushes.White;

            // The whole visual tree is built in code; the controls stored in fields here are later
            // read by StartUninstallation and UpdateStatus.
            BuildUI();
        }

        private void BuildUI()
        {
            Grid mainGrid = new Grid();
            // Three rows: a fixed 60-pixel header, a content area taking the remaining height, and
            // a fixed 55-pixel footer.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

            Border header = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            Grid.SetRow(header, 0);
            mainGrid.Children.Add(header);

            TextBlock lblTitle = new TextBlock
            {
                Text = "Uninstall DoorCAD",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(20, 18, 20, 0)
            };
            // Shares row 0 with the header border and is added after it, so it renders on top of
            // the border's background.
            Grid.SetRow(lblTitle, 0);
            mainGrid.Children.Add(lblTitle);

            StackPanel content = new StackPanel { Margin = new Thickness(20, 15, 20, 15) };
            Grid.SetRow(content, 1);
            mainGrid.Children.Add(content);

            lblStatus = new TextBlock
            {
                Text = "Are you sure you want to completely remove DoorCAD and all of its components from this device?",
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240))
            };
            content.Children.Add(lblStatus);

            // Collapsed until StartUninstallation makes it visible, so it takes no space while the
            // question is shown.
            progress = new ProgressBar
            {
                Height = 16,
                Margin = new Thickness(0, 20, 0, 0),
                Visibility = Visibility.Collapsed,
                Foreground = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59))
            };
            content.Children.Add(progress);

            Border footer = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(footer, 2);
            mainGrid.Children.Add(footer);

            StackPanel buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 20, 0)
            };
            // Shares row 2 with the footer border and is added after it, so the buttons sit on top
            // of the footer.
            Grid.SetRow(buttonPanel, 2);
            mainGrid.Children.Add(buttonPanel);

            btnCancel = new Button
            {
                Content = "Cancel",
                Width = 85,
                Height = 28,
                Background = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Cancel is disabled once removal starts and is never re-enabled, so from then on the
            // window closes only through the Close button or the error path.
            btnCancel.Click += (s, e) => { this.Close(); };
            buttonPanel.Children.Add(btnCancel);

            btnUninstall = new Button
            {
                Content = "Uninstall",
                Width = 85,
                Height = 28,
                Margin = new Thickness(10, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // One button serves two roles, chosen by isFinished: before the work it starts
            // removal, afterwards it closes the window.
            btnUninstall.Click += (s, e) =>
            {
                if (isFinished)
                {
                    this.Close();
                }
                else
                {
                    StartUninstallation();
                }
            };
            buttonPanel.Children.Add(btnUninstall);

            this.Content = mainGrid;
        }

        private void StartUninstallation()
        {
            // Both buttons are disabled before the work is queued so a second click cannot start
            // another run; only btnUninstall is re-enabled, and only on success.
            btnCancel.IsEnabled = false;
            btnUninstall.IsEnabled = false;
            progress.Visibility = Visibility.Visible;
            progress.Minimum = 0;
            // A maximum of 3 matches the three stages passed to UpdateStatus, so the bar shows one
            // third during shortcut removal, two thirds during the registry step and full during
            // file cleaning.
            progress.Maximum = 3;
            progress.Value = 0;

            System.Threading.ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    // Everything in the file-cleaning stage and the final PowerShell command
                    // targets this folder.
                    string appDir = AppDomain.CurrentDomain.BaseDirectory;

                    UpdateStatus("Removing shortcuts...", 1);
                    string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string shortcutDesktop = Path.Combine(desktop, "DoorCAD.lnk");
                    // The existence check lets a missing shortcut be skipped without an exception.
                    if (File.Exists(shortcutDesktop)) File.Delete(shortcutDesktop);

                    string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    string shortcutStart = Path.Combine(startMenu, "DoorCAD.lnk");
                    if (File.Exists(shortcutStart)) File.Delete(shortcutStart);

                    // Built from StartMenu plus a Programs subfolder; where this is the same
                    // folder as Programs above, the file is already gone and the Exists check
                    // skips it.
                    string startMenuRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "DoorCAD.lnk");
                    if (File.Exists(startMenuRoot)) File.Delete(startMenuRoot);

                    UpdateStatus("Removing registry keys...", 2);
                    // Opened writable (second argument true) because deleting a subkey needs write
                    // access; a null result, when the Uninstall key is absent, skips the step.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true))
                    {
                        if (key != null)
                        {
                            // Passing false makes a missing DoorCAD subkey not throw.
                            key.DeleteSubKeyTree("DoorCAD", false);
                        }
                    }

                    UpdateStatus("Cleaning files...", 3);
                    if (Directory.Exists(appDir))
                    {
                        // Each file is deleted on its own with errors swallowed, so one locked or
                        // read-only file does not stop the rest; uninstall.exe is skipped by a
                        // case-insensitive name match, so UNINSTALL.EXE stays as well.
                        foreach (var file in Directory.GetFiles(appDir))
                        {
                            try
                            {
                                if (!string.Equals(Path.GetFileName(file), "uninstall.exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    File.Delete(file);
                                }
                            }
                            catch { }
                        }
                        foreach (var dir in Directory.GetDirectories(appDir))
                        {
                            // Each subfolder is removed recursively, and a failure on one leaves
                            // the others to continue.
                            try { Directory.Delete(dir, true); } catch { }
                        }
                    }

                    try
                    {
                        // The path goes inside a PowerShell single-quoted string, where a literal
                        // quote is written as two, so C:\Door's Tools\ becomes 'C:\Door''s
                        // Tools\'; Wait-Process holds until this process has exited and Start-Sleep
                        // gives a second more before Remove-Item deletes the folder, including
                        // anything the loops left.
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = "powershell.exe",
                            Arguments = string.Format("-NoProfile -NonInteractive -WindowStyle Hidden -Command \"Wait-Process -Id {1} -ErrorAction SilentlyContinue; Start-Sleep -Seconds 1; Remove-Item -LiteralPath '{0}' -Recurse -Force -ErrorAction SilentlyContinue\"", appDir.Replace("'", "''"), Process.GetCurrentProcess().Id),
                            WorkingDirectory = Path.GetTempPath(),
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden
                        };
                        // Started without waiting for it, and any launch failure is swallowed so
                        // the success message still appears.
                        Process.Start(psi);
                    }
                    catch { }

                    // Invoke blocks the worker until the UI thread applies the final state;
                    // isFinished is set here on the UI thread, where the button handler reads it.
                    this.Dispatcher.Invoke(() =>
                    {
                        isFinished = true;
                        progress.Value = 3;
                        lblStatus.Text = "DoorCAD was successfully uninstalled.";
                        btnUninstall.Content = "Close";
                        btnUninstall.IsEnabled = true;
                    });
                }
                catch (Exception ex)
                {
                    // Reached by exceptions not swallowed above, such as from the registry step or
                    // from listing the directory; the message is shown, then the window closes
                    // with isFinished still false.
                    this.Dispatcher.Invoke(() =>
                    {
                        System.Windows.MessageBox.Show("Uninstall failed:\n" + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        this.Close();
                    });
                }
            });
        }

        /// <summary>
        /// Called from the worker thread; Dispatcher.Invoke runs the update on the UI thread and
        /// waits for it, because WPF controls may only be touched by the thread that created them.
        /// </summary>
        private void UpdateStatus(string message, int progressVal)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblStatus.Text = message;
                progress.Value = progressVal;
            });
        }
    }
}
