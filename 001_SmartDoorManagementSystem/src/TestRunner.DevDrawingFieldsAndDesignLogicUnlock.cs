/*
 * Builds the text annotations placed beside a drawing item and runs the modal dialog that unlocks
 * design-logic editing. The drawing method turns one DevDrawingItem into a list of lines. The
 * first line always shows material, size, handing and quantity. The other lines are added only
 * when the matching companyProfile toggle is on and the field holds a value, and leaf-only or
 * frame-only requirements suppress the lines that do not apply. The lines are drawn as a downward
 * column at a fixed X. The unlock dialog optionally pre-fills the email from the stored license,
 * posts the credentials as JSON to one or two server endpoints on a thread-pool thread, then
 * returns to the UI thread to either close and run the caller's callback or show the error.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SmartDoorManagementSystem.Services;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Draws every annotation line in the "CNC_DIM" layer through target.DrawText, using startX
        /// for all lines and the same colour index for all of them. Text colour and height come
        /// from the window's controls when they exist, so the method also works when those controls
        /// are null.
        /// </summary>
        private void DrawDevDrawingFieldsSelection(DrawingTarget target, DevDrawingItem item, double startX)
        {
            // Defaults to 2 when the colour combo is absent. Otherwise the index is SelectedIndex
            // plus one, so an unselected combo (index -1) yields 0.
            int colorIndex = 2;
            if (cbDevTextColor != null)
            {
                colorIndex = cbDevTextColor.SelectedIndex + 1;
            }

            double textHeight = 50.0;
            if (txtDevTextHeight != null)
            {
                // A failed TryParse sets textHeight to 0, and the next check turns that back into
                // 50. For example, the text "abc" gives 0, which becomes 50.
                double.TryParse(txtDevTextHeight.Text, out textHeight);
            }
            // Zero or negative heights would collapse or invert the line spacing below, so they
            // fall back to 50.
            if (textHeight <= 0) textHeight = 50.0;

            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();

            // Primary line: MatType-size-handing-quantity
            string q = (item.MatType ?? item.MaterialType) ?? "";
            // When MatType is null, empty or "None", MaterialType is tried first. "GI" is used
            // only when both fields give nothing usable.
            if (string.IsNullOrEmpty(q) || q == "None") q = (item.MaterialType ?? item.MatType) ?? "";
            if (string.IsNullOrEmpty(q) || q == "None") q = "GI";
            // F0 rounds to whole numbers. For example, Width 899.6 and Height 2100 give
            // "900x2100".
            string s = item.Width.ToString("F0") + "x" + item.Height.ToString("F0");
            string h = item.Handing ?? "";
            if (string.IsNullOrEmpty(h)) h = "LH";
            int qty = item.Qnty;
            if (qty <= 0) qty = 1;

            // Example: MatType "SS", Width 900, Height 2100, Handing null and Qnty 0 produce
            // "SS-900x2100-LH-1nos".
            string primaryText = q + "-" + s + "-" + h + "-" + qty + "nos";
            texts.Add(primaryText);

            // Conditional lines
            bool isLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            // These two flags filter the optional lines. Frame-only hides leaf and vision lines,
            // and leaf-only hides transom and frame lines. Each comparison ignores case.
            bool isFrameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

            // Each optional line follows the same rule: the profile toggle is on and the value is
            // neither empty nor the literal "None".
            if (companyProfile.DevShowReq && !string.IsNullOrEmpty(item.Requirement) && item.Requirement != "None")
            {
                texts.Add("Requirement: " + item.Requirement);
            }

            if (companyProfile.DevShowDoorType && !string.IsNullOrEmpty(item.DoorType) && item.DoorType != "None")
            {
                texts.Add("Door Type: " + item.DoorType);
            }

            if (!isFrameOnly && companyProfile.DevShowLeafType && !string.IsNullOrEmpty(item.LeafType) && item.LeafType != "None")
            {
                texts.Add("Leaf Type: " + item.LeafType);
            }

            if (!isFrameOnly && companyProfile.DevShowBottomType && !string.IsNullOrEmpty(item.BottomType) && item.BottomType != "None")
            {
                texts.Add("Bottom Type: " + item.BottomType);
            }

            // SkinType wins when it is usable. DoorSkinType is shown only as a fallback, so at
            // most one "Skin Type" line appears.
            if (!isFrameOnly && companyProfile.DevShowSkinType && !string.IsNullOrEmpty(item.SkinType) && item.SkinType != "None")
            {
                texts.Add("Skin Type: " + item.SkinType);
            }
            else if (!isFrameOnly && companyProfile.DevShowSkinType && !string.IsNullOrEmpty(item.DoorSkinType) && item.DoorSkinType != "None")
            {
                texts.Add("Skin Type: " + item.DoorSkinType);
            }

            if (!isFrameOnly && companyProfile.DevShowCoreInfill && !string.IsNullOrEmpty(item.CoreInfill) && item.CoreInfill != "None")
            {
                texts.Add("Core Infill: " + item.CoreInfill);
            }

            // Needs HasTransom as well as a usable TransomType. TransomH is inserted as is,
            // without number formatting.
            if (!isLeafOnly && companyProfile.DevShowTransomType && item.HasTransom && !string.IsNullOrEmpty(item.TransomType) && item.TransomType != "None")
            {
                texts.Add("Transom: " + item.TransomType + " (" + item.TransomH + "mm)");
            }

            // Vision panel type and size
            if (!isFrameOnly && companyProfile.DevShowVisionType && item.HasVision)
            {
                if (!string.IsNullOrEmpty(item.VisionType) && item.VisionType != "None")
                {
                    texts.Add("Vision Glass: " + item.VisionType);
                }
            }

            if (!isFrameOnly && companyProfile.DevShowVisionPanelType && item.HasVision && !string.IsNullOrEmpty(item.VisionPanelType) && item.VisionPanelType != "None")
            {
                texts.Add("Vision Panel: " + item.VisionPanelType);
            }

            // Unlike the other vision lines, the size line has no value check, so a vision panel
            // with zero width and height still prints "0x0mm".
            if (!isFrameOnly && companyProfile.DevShowVisionSize && item.HasVision)
            {
                texts.Add("Vision Size: " + item.VisionW.ToString("F0") + "x" + item.VisionH.ToString("F0") + "mm");
            }

            if (companyProfile.DevShowGlassThk)
            {
                // At most one line comes from this block. Vision glass thickness takes priority.
                // The transom glass type is shown only when no applicable vision panel exists.
                if ((!isFrameOnly && item.HasVision) || (!isLeafOnly && item.HasTransom))
                {
                    if (!isFrameOnly && item.HasVision)
                    {
                        texts.Add("Glass Thickness: " + item.VisionGlassThk.ToString("F1") + "mm");
                    }
                    else if (!isLeafOnly && item.HasTransom && !string.IsNullOrEmpty(item.TransomGlassType) && item.TransomGlassType != "None")
                    {
                        texts.Add("Transom Glass: " + item.TransomGlassType);
                    }
                }
            }

            if (companyProfile.DevShowMatGrade && !string.IsNullOrEmpty(item.MatGrade) && item.MatGrade != "None")
            {
                texts.Add("Material Grade: " + item.MatGrade);
            }

            if (!isFrameOnly && companyProfile.DevShowLeafThk && item.LeafThk > 0)
            {
                texts.Add("Leaf Thickness: " + item.LeafThk.ToString("F1") + "mm");
            }

            if (!isLeafOnly && companyProfile.DevShowFrameThk && item.FrameThk > 0)
            {
                texts.Add("Frame Thickness: " + item.FrameThk.ToString("F1") + "mm");
            }

            // Repeats the quantity already in the primary line, with the same rule that a value of
            // 0 or less shows as 1.
            if (companyProfile.DevShowQnty)
            {
                int qtyShow = item.Qnty > 0 ? item.Qnty : 1;
                texts.Add("Qnty: " + qtyShow);
            }

            // Draw vertically at startX
            double currentY = -400.0 - textHeight;
            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i];
                // Drawing text
                target.DrawText("CNC_DIM", text, startX, currentY - (i * textHeight * 1.5), textHeight, colorIndex);
            }
        }

        /// <summary>
        /// Builds and shows a modal unlock window. onUnlockSuccess runs only after the server
        /// confirms the credentials. Cancel, Escape or closing the window never calls it.
        /// </summary>
        private void ShowDesignLogicUnlockDialog(Action onUnlockSuccess)
        {
            string savedEmail = "";
            try
            {
                // Any failure while loading the license is swallowed, so the dialog still opens
                // with an empty email field.
                var licService = new SmartDoorManagementSystem.Services.LicensingService();
                var licData = licService.LoadLicense();
                if (licData != null && !string.IsNullOrEmpty(licData.Email))
                {
                    savedEmail = licData.Email;
                }
            }
            catch { }

            // Fixed-size window that cannot be resized. It is owned by this window and centred on
            // it, so it stays above the owner while ShowDialog blocks.
            Window dlg = new Window
            {
                Title = "Unlock Design Logic",
                Width = 440,
                Height = 360,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                Background = new SolidColorBrush(Color.FromRgb(24, 24, 37)),
                Foreground = Brushes.White,
                ResizeMode = ResizeMode.NoResize,
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                BorderThickness = new Thickness(1)
            };

            ApplyThemeToWindow(dlg);

            // The header is docked to the top. The fields panel is added last, so with the
            // DockPanel's default last-child fill it takes the remaining space.
            DockPanel root = new DockPanel();
            root.Background = new SolidColorBrush(Color.FromRgb(24, 24, 37));

            Border header = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(31, 41, 55)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(20, 12, 20, 12)
            };

            StackPanel headerStack = new StackPanel { Orientation = Orientation.Horizontal };

            headerStack.Children.Add(new TextBlock
            {
                Text = "\U0001F512",
                FontSize = 22,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            });

            StackPanel headerText = new StackPanel();
            headerText.Children.Add(new TextBlock
            {
                Text = "Unlock Design Logic",
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            });
            headerText.Children.Add(new TextBlock
            {
                Text = "Enter your registered email & password to unlock editing.",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                Margin = new Thickness(0, 2, 0, 0)
            });

            headerStack.Children.Add(headerText);
            header.Child = headerStack;

            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            StackPanel fields = new StackPanel { Margin = new Thickness(24, 16, 24, 16) };

            fields.Children.Add(new TextBlock
            {
                Text = "Email Address",
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                Margin = new Thickness(0, 0, 0, 5)
            });

            TextBox txtEmail = new TextBox
            {
                Height = 30,
                Text = savedEmail,
                Background = new SolidColorBrush(Color.FromRgb(37, 37, 56)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 12
            };
            fields.Children.Add(txtEmail);

            fields.Children.Add(new TextBlock
            {
                Text = "Password",
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                Margin = new Thickness(0, 12, 0, 5)
            });

            PasswordBox txtPassword = new PasswordBox
            {
                Height = 30,
                Background = new SolidColorBrush(Color.FromRgb(37, 37, 56)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                Padding = new Thickness(8, 0, 8, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 12
            };
            fields.Children.Add(txtPassword);

            // Kept collapsed until there is a message, so it takes no space in the layout before
            // the first attempt.
            TextBlock lblStatus = new TextBlock
            {
                Text = "",
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(0, 10, 0, 0)
            };
            fields.Children.Add(lblStatus);

            // Two equal star columns split the row evenly between the Unlock and Cancel buttons.
            Grid buttonRow = new Grid { Margin = new Thickness(0, 18, 0, 0) };
            buttonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Button btnUnlock = new Button
            {
                Content = "\U0001F513  Unlock",
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 6, 0),
                BorderThickness = new Thickness(0)
            };
            Grid.SetColumn(btnUnlock, 0);
            buttonRow.Children.Add(btnUnlock);

            Button btnCancel = new Button
            {
                Content = "Cancel",
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = Cursors.Hand,
                Margin = new Thickness(6, 0, 0, 0),
                BorderThickness = new Thickness(0)
            };
            Grid.SetColumn(btnCancel, 1);
            buttonRow.Children.Add(btnCancel);

            fields.Children.Add(buttonRow);

            root.Children.Add(fields);
            dlg.Content = root;

            // Cancel only closes the window and never calls the success callback.
            btnCancel.Click += (_, __) => dlg.Close();

            // Shared by the Unlock button and the Return key in both input boxes, so all three
            // paths apply the same validation and request.
            Action doUnlock = () =>
            {
                // The email is trimmed but the password is sent exactly as typed.
                string email = txtEmail.Text.Trim();
                string password = txtPassword.Password;

                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    lblStatus.Text = "Please enter both Email and Password.";
                    lblStatus.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
                    lblStatus.Visibility = Visibility.Visible;
                    return;
                }

                // The button is disabled and relabelled before the background work starts, so a
                // click during the request has no effect until the UI thread re-enables it.
                btnUnlock.IsEnabled = false;
                btnUnlock.Content = "Verifying...";
                lblStatus.Text = "Verifying credentials with authentication server...";
                lblStatus.Foreground = new SolidColorBrush(Color.FromRgb(147, 197, 253));
                lblStatus.Visibility = Visibility.Visible;

                // WebClient.UploadString blocks, so the request runs on a thread-pool thread to
                // keep the dialog responsive. The locals below are read on the UI thread later.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    string errMessage = null;
                    bool isSuccess = false;
                    string successMsg = "Design Logic page unlocked successfully.";

                    try
                    {
                        // ServicePointManager.SecurityProtocol is a process-wide static. This
                        // assignment affects every later request in the application, not just this
                        // one.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                        // Serialised to a JSON object with the keys email, password and action.
                        var payloadObj = new Dictionary<string, string>
                        {
                            { "email", email },
                            { "password", password },
                            { "action", "unlock" }
                        };
                        string jsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(payloadObj);

                        // The server's base address comes from the DOORCAD_UNLOCK_URL environment variable when it is set.
                        string unlockServer = Environment.GetEnvironmentVariable("DOORCAD_UNLOCK_URL") ?? "https://licensing.example";
                        // Both endpoints receive the same payload in order. The second is tried
                        // only when the first produces no response text.
                        string[] endpoints = new string[]
                        {
                            unlockServer + "/api/doorcad/verify-credentials",
                            unlockServer + "/api/doorcad/lock-logic"
                        };

                        string responseJson = null;

                        foreach (string url in endpoints)
                        {
                            try
                            {
                                using (System.Net.WebClient client = new System.Net.WebClient())
                                {
                                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                                    client.Encoding = System.Text.Encoding.UTF8;
                                    // A non-empty body ends the loop even when that body reports a
                                    // failure. Parsing below decides success or failure, not the
                                    // HTTP call.
                                    responseJson = client.UploadString(url, "POST", jsonPayload);
                                    if (!string.IsNullOrEmpty(responseJson))
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (System.Net.WebException wex)
                            {
                                // WebClient throws WebException on error status codes. If the
                                // server still returned a body, such as a JSON rejection, that
                                // body is read and used like a normal response.
                                if (wex.Response != null)
                                {
                                    try
                                    {
                                        using (System.IO.Stream stream = wex.Response.GetResponseStream())
                                        {
                                            if (stream != null)
                                            {
                                                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                                                {
                                                    responseJson = reader.ReadToEnd();
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                    if (!string.IsNullOrEmpty(responseJson))
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A non-web exception keeps only its message, and the loop moves
                                // on to the next endpoint.
                                errMessage = ex.Message;
                            }
                        }

                        if (!string.IsNullOrEmpty(responseJson))
                        {
                            try
                            {
                                // Parsed as a loose dictionary, so missing keys or unexpected
                                // types do not throw. Values are read through ToString instead of
                                // typed access.
                                var jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(responseJson);
                                if (jsonObj != null)
                                {
                                    bool successFlag = false;
                                    if (jsonObj.ContainsKey("success") && jsonObj["success"] != null)
                                    {
                                        // A JSON true arrives as a boxed bool whose ToString is
                                        // "True", which TryParse accepts. A number such as 1 gives
                                        // "1", which fails and leaves the flag false.
                                        bool.TryParse(jsonObj["success"].ToString(), out successFlag);
                                    }

                                    bool lockedFlag = false;
                                    if (jsonObj.ContainsKey("unlocked") && jsonObj["unlocked"] != null)
                                    {
                                        bool.TryParse(jsonObj["unlocked"].ToString(), out lockedFlag);
                                    }

                                    // Either flag counts as success. A server-supplied message
                                    // replaces the default success text.
                                    if (successFlag || lockedFlag)
                                    {
                                        isSuccess = true;
                                        if (jsonObj.ContainsKey("message") && jsonObj["message"] != null)
                                        {
                                            successMsg = jsonObj["message"].ToString();
                                        }
                                    }
                                    else
                                    {
                                        // Failure text uses "message" first, then "error", then a
                                        // fixed access-denied sentence.
                                        isSuccess = false;
                                        if (jsonObj.ContainsKey("message") && jsonObj["message"] != null)
                                        {
                                            errMessage = jsonObj["message"].ToString();
                                        }
                                        else if (jsonObj.ContainsKey("error") && jsonObj["error"] != null)
                                        {
                                            errMessage = jsonObj["error"].ToString();
                                        }
                                        else
                                        {
                                            errMessage = "Incorrect password or email. Access denied.";
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any deserialisation error, for example a body that is not JSON,
                                // becomes this fixed message.
                                errMessage = "Invalid response received from authentication server.";
                            }
                        }
                        else
                        {
                            // With no response text at all, the last exception message from the
                            // loop is kept. The generic connection message is used only when no
                            // such message was recorded.
                            if (string.IsNullOrEmpty(errMessage))
                            {
                                errMessage = "Unable to connect to authentication server. Please check your internet connection.";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        errMessage = "Authentication failed: " + ex.Message;
                    }

                    // Marshal back to the dialog's UI thread
                    dlg.Dispatcher.Invoke(new Action(() =>
                    {
                        btnUnlock.IsEnabled = true;
                        btnUnlock.Content = "\U0001F513  Unlock";

                        if (isSuccess)
                        {
                            // The dialog closes before the callback runs. The confirmation box is
                            // then shown after both have completed.
                            dlg.Close();
                            if (onUnlockSuccess != null) onUnlockSuccess();

                            MessageBox.Show(
                                successMsg,
                                "Design Logic Unlocked",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            // Falls back to a generic denial if errMessage is somehow empty. The
                            // password is focused and selected so it can be retyped straight away.
                            lblStatus.Text = !string.IsNullOrEmpty(errMessage) ? errMessage : "Access denied. Please check your credentials.";
                            lblStatus.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
                            lblStatus.Visibility = Visibility.Visible;
                            txtPassword.Focus();
                            txtPassword.SelectAll();
                        }
                    }));
                });
            };

            btnUnlock.Click += (_, __) => doUnlock();
            // Return in either box submits. Escape anywhere in the dialog closes it without
            // calling the callback.
            txtEmail.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) doUnlock(); };
            txtPassword.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) doUnlock(); };
            dlg.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Escape) dlg.Close(); };

            // When the email is pre-filled from the license, focus starts in the password box.
            // Otherwise it starts in the email box.
            if (!string.IsNullOrEmpty(savedEmail))
            {
                txtPassword.Focus();
            }
            else
            {
                txtEmail.Focus();
            }

            dlg.ShowDialog();
        }
    }
}
