/*
 * Adds account and update controls to a WPF window built in code: an optional update banner
 * inserted into the window's root DockPanel, a profile button that shows a logo or a text
 * fallback, and a popup rebuilt on every open from the saved license and company profile. The
 * popup offers support contacts revealed on hover, a confirmed logout that restarts the process,
 * and a manual update check whose spinner and version label are reset from the update service's
 * callback. Two DispatcherTimers run on their own: one asks the update service for a check every
 * six hours with no callback, and one counts down a trial license each second. When the trial
 * ends, that timer deletes the license and replaces every open window with an AuthWindow. The logo
 * and the company name both come from the same JSON file under the user's roaming application data
 * folder, and any failure to read it falls back quietly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Windows.Shapes;
using SmartDoorManagementSystem.Services;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace SmartDoorManagementSystem
{
    /// <summary>
    /// The banner code treats the window's Content as a DockPanel and does nothing when it is
    /// anything else.
    /// </summary>
    public partial class TestRunner : Window
    {

        public void ShowOptionalUpdateBanner(string latestVersion, string downloadUrl)
        {
            // Invoke runs the builder on the UI thread and blocks until it finishes, so a
            // background update check can call this method directly.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var mainPanel = this.Content as DockPanel;
                if (mainPanel == null) return;

                // Duplicate guard: only a Border tagged "UpdateBanner" counts, so repeated calls
                // add at most one banner, and a new one can appear again after the user closes the
                // current one.
                foreach (UIElement child in mainPanel.Children)
                {
                    if (child is Border border && border.Tag as string == "UpdateBanner") return; // Already showing
                }

                var updateBanner = new Border
                {
                    Tag = "UpdateBanner",
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 41, 59)), // Dark Slate #1e293b
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(99, 102, 241)), // Indigo #6366f1
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(14, 6, 14, 6),
                    Height = 36
                };

                var sp = new Grid();
                // The star column gives the message all leftover width, and the two Auto columns
                // size to the update and close buttons.
                sp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                sp.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sp.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var txtMsg = new TextBlock
                {
                    Text = $"A new update (v{latestVersion}) is available. Enhance your experience with the latest features.",
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 232, 240)), // Slate 200
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(txtMsg, 0);
                sp.Children.Add(txtMsg);

                var btnUpdate = new Button
                {
                    Content = "Update Now",
                    Height = 22,
                    Width = 90,
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(99, 102, 241)),
                    Foreground = Brushes.White,
                    BorderThickness = new Thickness(0),
                    FontSize = 10,
                    FontWeight = FontWeights.Bold,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                // The download URL is captured when the banner is built; each click creates a
                // fresh UpdateService and hands that URL to it.
                btnUpdate.Click += (s, e) =>
                {
                    var updateService = new UpdateService();
                    updateService.DownloadAndExecuteInstaller(downloadUrl);
                };
                Grid.SetColumn(btnUpdate, 1);
                sp.Children.Add(btnUpdate);

                var btnClose = new Button
                {
                    Content = "✕",
                    Width = 20,
                    Height = 20,
                    Background = Brushes.Transparent,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)), // Slate 400
                    BorderThickness = new Thickness(0),
                    FontSize = 10,
                    Cursor = Cursors.Hand
                };
                btnClose.Click += (s, e) =>
                {
                    // Removing the banner from the panel is what allows a later call to pass the
                    // duplicate guard and show it again.
                    mainPanel.Children.Remove(updateBanner);
                };
                Grid.SetColumn(btnClose, 2);
                sp.Children.Add(btnClose);

                updateBanner.Child = sp;
                DockPanel.SetDock(updateBanner, Dock.Top);
                // In a DockPanel, child order decides docking order, so index 1 docks the banner
                // right after the first child, below it when that child is also docked to the top.
                // Insert at index 1 needs the panel to already hold at least one child, or it
                // throws.
                mainPanel.Children.Insert(1, updateBanner);
            }));
        }

        private void UpdateProfileButtonLogo(Button profileBtn)
        {
            try
            {
                // The profile file lives at
                // ApplicationData\SmartDoorManagement\company_profile.json; ToggleProfilePopup
                // reads the same path for the company name.
                string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDoorManagement");
                string companyFile = System.IO.Path.Combine(folder, "company_profile.json");
                if (File.Exists(companyFile))
                {
                    string jsonText = File.ReadAllText(companyFile);
                    var p = JsonConvert.DeserializeObject<CompanyProfile>(jsonText);
                    // The logo is used only when the profile parses, names a logo path, and that
                    // file exists; a missing file or a missing path goes straight to the text
                    // fallback.
                    if (p != null && !string.IsNullOrEmpty(p.LogoPath) && File.Exists(p.LogoPath))
                    {
                        var uiBmp = new System.Windows.Media.Imaging.BitmapImage();
                        uiBmp.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the bitmap does not
                        // read from the file later; a bad image throws here and the catch below
                        // swallows it.
                        uiBmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        uiBmp.UriSource = new Uri(p.LogoPath);
                        uiBmp.EndInit();

                        var ellipse = new System.Windows.Shapes.Ellipse
                        {
                            Width = 24,
                            Height = 24,
                            Fill = new System.Windows.Media.ImageBrush(uiBmp) { Stretch = System.Windows.Media.Stretch.UniformToFill }
                        };
                        profileBtn.Content = ellipse;
                        // Returning here is what keeps the text fallback from replacing the logo;
                        // every other path, including any exception, ends at the fallback.
                        return;
                    }
                }
            }
            catch { }
            
            profileBtn.Content = new TextBlock { 
                Text = "👤 Profile", 
                VerticalAlignment = VerticalAlignment.Center, 
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)), 
                FontSize = 11 
            };
        }

        private void ToggleProfilePopup(Button anchor)
        {
            // A second click on an open popup closes it and returns without rebuilding anything.
            if (_profilePopup != null && _profilePopup.IsOpen)
            {
                _profilePopup.IsOpen = false;
                return;
            }

            if (_profilePopup == null)
            {
                _profilePopup = new Popup
                {
                    PlacementTarget = anchor,
                    Placement = PlacementMode.Bottom,
                    StaysOpen = false,
                    AllowsTransparency = true,
                    PopupAnimation = PopupAnimation.Fade
                };
            }

            var licensing = new LicensingService();
            // The license is reloaded on every open, so the email and company reflect a login or
            // logout made since the last time.
            var lic = licensing.LoadLicense();
            
            string email = lic != null ? lic.Email : "Not Logged In";
            string company = "";

            if (lic != null)
            {
                // Company source order: the license's own Company, otherwise the profile file's
                // CompanyName after trimming. A profile name equal to the literal "Your Company
                // Name", in any letter case, leaves company empty; for example, "  your company
                // name " is rejected.
                if (!string.IsNullOrEmpty(lic.Company))
                {
                    company = lic.Company;
                }
                else
                {
                    try
                    {
                        string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDoorManagement");
                        string companyFile = System.IO.Path.Combine(folder, "company_profile.json");
                        if (File.Exists(companyFile))
                        {
                            string jsonText = File.ReadAllText(companyFile);
                            var p = JsonConvert.DeserializeObject<CompanyProfile>(jsonText);
                            if (p != null && !string.IsNullOrEmpty(p.CompanyName))
                            {
                                string trimmed = p.CompanyName.Trim();
                                if (!string.Equals(trimmed, "Your Company Name", StringComparison.OrdinalIgnoreCase))
                                {
                                    company = trimmed;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            var border = new Border
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 41, 59)), // Slate 800
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(71, 85, 105)), // Slate 600
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12),
                Width = 240
            };

            var sp = new StackPanel();

            // The company line appears only for a loaded license with a non-empty company; with no
            // license the popup shows only "Not Logged In".
            if (lic != null && !string.IsNullOrEmpty(company))
            {
                sp.Children.Add(new TextBlock
                {
                    Text = company,
                    Foreground = Brushes.White,
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 2)
                });
            }

            sp.Children.Add(new TextBlock
            {
                Text = email,
                Foreground = lic != null ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)) : Brushes.White,
                FontSize = lic != null ? 11.5 : 12,
                FontWeight = lic != null ? FontWeights.Normal : FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            });

            var divider = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 65, 85)), // Slate 700
                Margin = new Thickness(0, 0, 0, 8)
            };
            sp.Children.Add(divider);

            // Support Details Expander
            var supportPanel = new StackPanel { Background = Brushes.Transparent };
            var txtSupportHeader = new TextBlock
            {
                Text = "📞 Support Details",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)),
                FontSize = 11,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 4)
            };
            supportPanel.Children.Add(txtSupportHeader);

            var supportDetails = new StackPanel
            {
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(10, 0, 0, 6)
            };
            var txtEmail = new TextBlock
            {
                Text = "Email: support@vendor.example",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(99, 102, 241)),
                FontSize = 10.5,
                Margin = new Thickness(0, 0, 0, 2)
            };
            var txtContact = new TextBlock
            {
                Text = "Contact: 0000000000",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 232, 240)),
                FontSize = 10.5
            };
            supportDetails.Children.Add(txtEmail);
            supportDetails.Children.Add(txtContact);
            supportPanel.Children.Add(supportDetails);

            // Hovering the header or the panel shows the contacts and leaving the panel hides
            // them. A click on the header toggles visibility, so a click made while the mouse
            // already hovers collapses the list it just revealed.
            txtSupportHeader.MouseEnter += (s, e) => supportDetails.Visibility = Visibility.Visible;
            supportPanel.MouseEnter += (s, e) => supportDetails.Visibility = Visibility.Visible;
            supportPanel.MouseLeave += (s, e) => supportDetails.Visibility = Visibility.Collapsed;
            txtSupportHeader.MouseDown += (s, e) =>
            {
                supportDetails.Visibility = supportDetails.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            };

            sp.Children.Add(supportPanel);

            var divider2 = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 65, 85)), // Slate 700
                Margin = new Thickness(0, 8, 0, 8)
            };
            sp.Children.Add(divider2);

            var btnLogout = new Button
            {
                Content = "Logout",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)), // Red 600
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 11.5,
                FontWeight = FontWeights.Bold
            };
            // The popup is closed before the modal confirmation. On Yes, the license is cleared, a
            // new copy of the running executable is started, and only then is the current
            // application shut down.
            btnLogout.Click += (s, e) =>
            {
                _profilePopup.IsOpen = false;
                var result = MessageBox.Show("Are you sure you want to log out?", "Logout", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    new LicensingService().Logout();
                    System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                    Application.Current.Shutdown();
                }
            };
            sp.Children.Add(btnLogout);

            var bottomPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            };

            var lblVersion = new TextBlock
            {
                Text = "Version " + CurrentAppVersion,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)),
                FontSize = 10.5,
                VerticalAlignment = VerticalAlignment.Center
            };
            bottomPanel.Children.Add(lblVersion);

            // The rotation is built once per popup and shared with the update check below, which
            // spins the icon through this transform and later resets it.
            var rotateTransform = new RotateTransform(0);
            var refreshIcon = new System.Windows.Shapes.Path
            {
                Data = Geometry.Parse("M 21 12 A 9 9 0 1 1 12 3 C 14.52 3 16.93 4 18.74 5.74 L 21 8 M 21 3 L 21 8 L 16 8"),
                Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184)),
                StrokeThickness = 1.8,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Stretch = Stretch.Uniform,
                Width = 8.5,
                Height = 8.5,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotateTransform
            };

            var normalBg = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 55, 72));
            var normalBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(71, 85, 105));
            var hoverBg = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229));
            var hoverBorder = new SolidColorBrush(System.Windows.Media.Color.FromRgb(129, 140, 248));

            // The refresh control is a Border rather than a Button, so hover colours and clicks
            // are handled by hand in the handlers below.
            var btnRefresh = new Border
            {
                Width = 15,
                Height = 15,
                CornerRadius = new CornerRadius(7.5),
                Background = normalBg,
                BorderBrush = normalBorder,
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                ToolTip = "Check for updates",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0),
                Child = refreshIcon
            };

            btnRefresh.MouseEnter += (s, e) =>
            {
                btnRefresh.Background = hoverBg;
                btnRefresh.BorderBrush = hoverBorder;
                refreshIcon.Stroke = Brushes.White;
            };

            btnRefresh.MouseLeave += (s, e) =>
            {
                btnRefresh.Background = normalBg;
                btnRefresh.BorderBrush = normalBorder;
                // A new brush with the same colour as the icon's starting stroke restores the
                // normal look after White was set on hover.
                refreshIcon.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(148, 163, 184));
            };

            // Local to this popup build: any call made while a check is pending returns at once,
            // and the flag is cleared only in the service callback.
            bool isChecking = false;
            Action performUpdateCheck = () =>
            {
                if (isChecking) return;
                isChecking = true;

                lblVersion.Text = "Checking...";

                var spin = new System.Windows.Media.Animation.DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = TimeSpan.FromSeconds(0.8),
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                };
                // The angle runs from 0 to 360 every 0.8 seconds and repeats until the callback
                // removes the animation.
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, spin);

                var updateService = new UpdateService();
                // The manual check passes true and a callback, while the periodic timer passes
                // false and null.
                updateService.CheckAndApplyUpdatesAsync(true, (updateAvailable, resultMsg) =>
                {
                    // Passing null to BeginAnimation removes the running animation, and setting
                    // Angle to 0 afterwards puts the icon back upright.
                    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                    rotateTransform.Angle = 0;
                    isChecking = false;

                    lblVersion.Text = "Version " + CurrentAppVersion;

                    // When an update is available, the popup is just closed. Otherwise an empty
                    // message means the app is current, and any other text is shown as the reason
                    // the check failed.
                    if (updateAvailable)
                    {
                        if (_profilePopup != null)
                        {
                            _profilePopup.IsOpen = false;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(resultMsg))
                        {
                            MessageBox.Show($"You are using the latest version of DoorCAD (v{CurrentAppVersion}).",
                                            "DoorCAD Up to Date", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show($"Could not check for updates: {resultMsg}", "Update Check", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                });
            };

            btnRefresh.MouseLeftButtonDown += (s, e) =>
            {
                // Both press and release are marked handled and both call the check, and the
                // isChecking flag turns a call made during a pending check into a no-op.
                e.Handled = true;
                performUpdateCheck();
            };

            btnRefresh.MouseLeftButtonUp += (s, e) =>
            {
                e.Handled = true;
                performUpdateCheck();
            };

            bottomPanel.Children.Add(btnRefresh);
            sp.Children.Add(bottomPanel);

            border.Child = sp;
            // The popup is reused, but its whole content is replaced on every open.
            _profilePopup.Child = border;
            _profilePopup.IsOpen = true;
        }

        public static string CurrentAppVersion
        {
            get
            {
                try
                {
                    // GetEntryAssembly can return null when there is no managed entry point, so
                    // the executing assembly is used instead.
                    var asm = System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly();
                    var ver = asm.GetName().Version;
                    if (ver != null)
                    {
                        return $"{ver.Major}.{ver.Minor}.{ver.Build}";
                    }
                }
                catch { }
                // Returned when reflection throws or Version is null, so callers always get a
                // non-empty string.
                return "2.1.6";
            }
        }

        private void SetupPeriodicUpdateTimer()
        {
            // A DispatcherTimer ticks on the UI thread, and its first tick comes one full interval
            // after Start, so no check runs at startup. While it is running, its dispatcher keeps
            // it referenced, so the local variable is enough.
            var timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromHours(6)
            };
            timer.Tick += (s, e) =>
            {
                var updateService = new UpdateService();
                // Each tick uses a fresh UpdateService and passes no callback, so this code gets
                // no result back.
                updateService.CheckAndApplyUpdatesAsync(false, null);
            };
            timer.Start();
        }

        private void SetupTrialTimer(DockPanel headerPanel)
        {
            var licensing = new LicensingService();
            var lic = licensing.LoadLicense();

            // The countdown appears only for a trial license, matched case-insensitively on
            // AccessType, that also has a non-empty expiry string; every other case returns
            // without adding anything to the header.
            if (lic == null || !string.Equals(lic.AccessType, "trial", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(lic.TrialExpires))
            {
                return;
            }

            // An unparsable expiry also returns silently. With RoundtripKind, a trailing Z yields
            // a UTC DateTime.
            if (!DateTime.TryParse(lic.TrialExpires, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime expiryTime))
            {
                return;
            }

            var txtTimer = new TextBlock
            {
                Text = "Trial Ends in: --",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 63, 94)), // Red/Rose
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 14, 0)
            };
            DockPanel.SetDock(txtTimer, Dock.Right);
            // The label shows "--" until the first tick one second later.
            headerPanel.Children.Add(txtTimer);

            var timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timer.Tick += (sender, args) =>
            {
                // The remaining time is the expiry minus the current UTC time. For example, 90061
                // seconds left formats as "1d 01h 01m 01s", with days unpadded and the other
                // fields padded to two digits.
                var remaining = expiryTime - DateTime.UtcNow;
                if (remaining.TotalSeconds <= 0)
                {
                    // The timer is stopped before the modal MessageBox, because the dispatcher
                    // keeps pumping timer ticks while the box is open; without this, the license
                    // deletion and the dialog would repeat every second.
                    timer.Stop();
                    txtTimer.Text = "Trial Expired";
                    licensing.DeleteLicense();
                    MessageBox.Show("Your free trial has expired. Please subscribe to continue using DoorCAD.",
                                    "Trial Expired", MessageBoxButton.OK, MessageBoxImage.Warning);
                    
                    // The AuthWindow is shown before the others close, so under the default
                    // shutdown mode the application still has an open window and keeps running.
                    var authWin = new SmartDoorManagementSystem.Views.AuthWindow();
                    authWin.Show();
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w != authWin) w.Close();
                    }
                }
                else
                {
                    txtTimer.Text = $"Trial Ends in: {remaining.Days}d {remaining.Hours:D2}h {remaining.Minutes:D2}m {remaining.Seconds:D2}s";
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text.
        /// </summary>
        private double ParsePrice(string txt)
        {
            if (string.IsNullOrEmpty(txt)) return 0;
            // The rupee sign and thousands separators are removed before parsing with the current
            // culture; for example, "₹1,250.50" becomes "1250.50" and parses to 1250.5.
            string clean = txt.Replace("₹", "").Replace(",", "").Trim();
            if (double.TryParse(clean, out double val))
                return val;
            return 0;
        }
    }
}
