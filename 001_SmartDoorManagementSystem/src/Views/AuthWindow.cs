/*
 * The sign-in window, built in code with no markup. It is the first window of every start without
 * a valid session, and it replaces every other window when a trial ends. The User ID and Email
 * boxes are filled from the last credentials. Sign In asks LicensingService.Authenticate on a
 * worker thread, since the request can block for up to 100 seconds, and shows the refusal text
 * when it fails. A successful sign-in opens the main window in its place; closing the window any
 * other way ends the program.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.Views
{
    public class AuthWindow : Window
    {
        /// <summary>
        /// Set only by a successful sign-in, so that closing the window then leaves the program
        /// running with the new main window.
        /// </summary>
        private bool _signedIn;

        public AuthWindow()
        {
            Title = "DoorCAD Sign In";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(24, 24, 37));

            var licensing = new LicensingService();
            LastCredentials last = licensing.LoadLastCredentials();

            StackPanel fields = new StackPanel { Margin = new Thickness(24, 16, 24, 16) };
            fields.Children.Add(new TextBlock { Text = "Sign in to DoorCAD", FontSize = 15, FontWeight = FontWeights.Bold, Foreground = Brushes.White });

            TextBox txtUserId = AddField(fields, "User ID", last != null ? last.UserId : "");
            TextBox txtEmail = AddField(fields, "Email Address", last != null ? last.Email : "");

            TextBlock lblStatus = new TextBlock
            {
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113)),
                Margin = new Thickness(0, 10, 0, 0)
            };
            fields.Children.Add(lblStatus);

            Button btnSignIn = new Button
            {
                Content = "Sign In",
                Height = 32,
                IsDefault = true,
                Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 14, 0, 0)
            };
            fields.Children.Add(btnSignIn);

            Hyperlink lnkRegister = new Hyperlink(new Run("No account? Register for DoorCAD access"));
            lnkRegister.Click += (s, e) => System.Diagnostics.Process.Start(LicensingService.RegisterUrl);
            fields.Children.Add(new TextBlock(lnkRegister) { FontSize = 11.5, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Center });

            Content = fields;

            btnSignIn.Click += (s, e) =>
            {
                string userId = txtUserId.Text.Trim();
                string email = txtEmail.Text.Trim();
                btnSignIn.IsEnabled = false;
                lblStatus.Text = "Verifying credentials with the licence server...";

                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    string errMessage;
                    bool isSuccess = licensing.Authenticate(userId, email, out errMessage);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (isSuccess)
                        {
                            _signedIn = true;
                            TestRunner.ShowMainWindow();
                            Close();
                        }
                        else
                        {
                            btnSignIn.IsEnabled = true;
                            lblStatus.Text = errMessage;
                        }
                    }));
                });
            };

            // Closing without a sign-in ends the program, even while another window is still open.
            Closed += (s, e) =>
            {
                if (!_signedIn) Application.Current.Shutdown();
            };
        }

        private static TextBox AddField(StackPanel fields, string label, string text)
        {
            fields.Children.Add(new TextBlock
            {
                Text = label,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                Margin = new Thickness(0, 12, 0, 5)
            });
            TextBox box = new TextBox
            {
                Height = 30,
                Text = text,
                Background = new SolidColorBrush(Color.FromRgb(37, 37, 56)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            fields.Children.Add(box);
            return box;
        }
    }
}
