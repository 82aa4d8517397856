/*
 * Confirms the active part's material thickness and any visible height and width, keeps typed
 * values in step with that part's selection info, and loads a DXF template for preview. The three
 * text-changed handlers copy each valid positive value into the active part's info as the user
 * types. The validate button checks every visible field again, marks thickness confirmed, and
 * moves the selection mode to the next missing direction line. Every handler needs
 * activeMarkingTarget to name a part that GetPartSelectionInfo can resolve, and does nothing
 * otherwise. Static brushes paired with stroke widths make up shared line styles.
 */
#pragma warning disable SA1402, SA1649
namespace SmartDoorManagementSystem
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using MessageBox = System.Windows.MessageBox;
    using Newtonsoft.Json;
    using SmartDoorManagementSystem.Services;
    using static SmartDoorManagementSystem.TestRunner;

    /// <summary>
    /// Class DoorModelTrainingWindow.
    /// Implements the <see cref="System.Windows.Window" />.
    /// </summary>
    /// <seealso cref="System.Windows.Window" />
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// VALIDATE_BTN_Click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ValidateButtonClick(object sender, RoutedEventArgs e)
        {
            // With no active marking target the click is ignored and no message appears.
            if (!string.IsNullOrEmpty(this.activeMarkingTarget))
            {
                var info = this.GetPartSelectionInfo(this.activeMarkingTarget);
                // A target that resolves to no info is also ignored silently.
                if (info != null)
                {
                    double val = 0;
                    // Zero, negative or unparseable text (parsed in the current culture) shows a
                    // warning and returns before anything is written, so the info keeps its
                    // earlier values.
                    if (!double.TryParse(this.txtThickness.Text, out val) || val <= 0)
                    {
                        MessageBox.Show("Please enter a valid positive number for material thickness.", "Invalid Thickness", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    double heightVal = 0;
                    // Height is checked and stored only while its prompt label is visible;
                    // otherwise heightVal stays 0 and info.Height keeps its previous value.
                    bool isHeightVisible = this.lblPartHeightPrompt.Visibility == Visibility.Visible;
                    if (isHeightVisible)
                    {
                        if (!double.TryParse(this.txtPartHeightInput.Text, out heightVal) || heightVal <= 0)
                        {
                            MessageBox.Show("Please enter a valid positive number for height.", "Invalid Height", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    double widthVal = 0;
                    bool isWidthVisible = this.lblPartWidthPrompt.Visibility == Visibility.Visible;
                    if (isWidthVisible)
                    {
                        if (!double.TryParse(this.txtPartWidthInput.Text, out widthVal) || widthVal <= 0)
                        {
                            MessageBox.Show("Please enter a valid positive number for width.", "Invalid Width", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    // Writing starts only after every visible field has passed, so a bad width
                    // never leaves thickness marked confirmed.
                    info.MaterialThickness = val;
                    info.ThicknessConfirmed = true;
                    
                    if (isHeightVisible)
                    {
                        info.Height = heightVal;
                    }

                    if (isWidthVisible)
                    {
                        info.Width = widthVal;
                    }

                    // Puts the thickness cell back to a plain 1-pixel grey border.
                    this.borderThicknessCell.BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81));
                    this.borderThicknessCell.BorderThickness = new Thickness(1);

                    this.UpdateDirectionPromptText(info);
                    this.borderDirectionPrompt.Visibility = Visibility.Visible;

                    // Picks the next selection mode from the first missing direction line, where
                    // -1 means not chosen yet. For example, TopDirectionLineIndex 3 and
                    // SideDirectionLineIndex -1 give "SideDirection". Only when both are set does
                    // it fall back to "Part".
                    string direction = "Part";
                    if (info.TopDirectionLineIndex == -1)
                    {
                        direction = "TopDirection";
                    }
                    else if (info.SideDirectionLineIndex == -1)
                    {
                        direction = "SideDirection";
                    }

                    this.UpdateSelectionMode(direction);

                    var statusLabel = this.GetStatusLabelForPart(this.activeMarkingTarget);
                    if (statusLabel != null)
                    {
                        // A selected part shows its Details text; otherwise the label shows fixed
                        // text saying the thickness is set.
                        statusLabel.Text = info.IsSelected ? info.Details : "Trained (Thickness Set)";
                    }

                    // The "0.0" format always shows one decimal place, so 18 reads "18.0 mm" and
                    // 2.46 reads "2.5 mm".
                    string confirmMsg = "Material Thickness confirmed: " + val.ToString("0.0") + " mm";
                    if (isHeightVisible)
                    {
                        confirmMsg += "\nPart Height confirmed: " + heightVal.ToString("0.0") + " mm";
                    }

                    if (isWidthVisible)
                    {
                        confirmMsg += "\nPart Width confirmed: " + widthVal.ToString("0.0") + " mm";
                    }

                    MessageBox.Show(confirmMsg, "Dimensions Confirmed", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// TXT_THICKNESS_TextChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
        private void ThicknessTextChanged(object sender, TextChangedEventArgs e)
        {
            // Live sync writes the value only when the text parses to a positive number, so empty
            // or bad input leaves the last valid value in place. ThicknessConfirmed is left
            // unchanged here.
            if (!string.IsNullOrEmpty(this.activeMarkingTarget))
            {
                var info = this.GetPartSelectionInfo(this.activeMarkingTarget);
                double val;
                if (info != null && double.TryParse(this.txtThickness.Text, out val) && val > 0)
                {
                    info.MaterialThickness = val;
                }
            }
        }

        /// <summary>
        /// TXT_PART_HEIGHT_INPUT_TextChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
        private void PartHeightInputTextChanged(object sender, TextChangedEventArgs e)
        {
            // Same live-sync rule as thickness, for height, and it works whether or not the height
            // prompt is visible.
            if (!string.IsNullOrEmpty(this.activeMarkingTarget))
            {
                var info = this.GetPartSelectionInfo(this.activeMarkingTarget);
                double val;
                if (info != null && double.TryParse(this.txtPartHeightInput.Text, out val) && val > 0)
                {
                    info.Height = val;
                }
            }
        }

        /// <summary>
        /// TXT_PART_WIDTH_INPUT_TextChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
        private void PartWidthInputTextChanged(object sender, TextChangedEventArgs e)
        {
            // Same live-sync rule as thickness, for width.
            if (!string.IsNullOrEmpty(this.activeMarkingTarget))
            {
                var info = this.GetPartSelectionInfo(this.activeMarkingTarget);
                double val;
                if (info != null && double.TryParse(this.txtPartWidthInput.Text, out val) && val > 0)
                {
                    info.Width = val;
                }
            }
        }

        /// <summary>
        /// BtnLoadPreview_Click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void LoadPreviewButtonClick(object sender, RoutedEventArgs e)
        {
            // A null leaf type is treated as empty so the case-insensitive comparisons below never
            // see null.
            var dlt = this.currentModel.DoorLeafType ?? string.Empty;
            var isSpecificationOrLayout = string.Equals(dlt, "Specification", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(dlt, "Layout", StringComparison.OrdinalIgnoreCase);

            // Use the shipped master template when no template path is configured
            if (isSpecificationOrLayout && string.IsNullOrEmpty(this.currentModel.DwgFilePath))
            {
                // Looks first beside the executable, then falls back to a relative path that is
                // resolved against the current working directory.
                string masterTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "SHOP DRAWING Master - Calibrated.dxf");
                if (!File.Exists(masterTemplatePath))
                {
                    masterTemplatePath = Path.Combine("Templates", "SHOP DRAWING Master - Calibrated.dxf");
                }
                
                // If neither location holds the template, DwgFilePath stays empty and the check
                // below skips the preview.
                if (File.Exists(masterTemplatePath))
                {
                    // GetFullPath turns the relative fallback into an absolute path before it is
                    // stored on the model.
                    this.currentModel.DwgFilePath = Path.GetFullPath(masterTemplatePath);
                    if (this.txtDwgPath != null)
                    {
                        this.txtDwgPath.Text = this.currentModel.DwgFilePath;
                    }
                }
            }

            // Only paths ending in .dxf, in any letter case, are previewed; any other path makes
            // the button do nothing.
            if (!string.IsNullOrEmpty(this.currentModel.DwgFilePath) && this.currentModel.DwgFilePath.ToLower().EndsWith(".dxf"))
            {
                var storedPath = SmartDoorManagementSystem.Services.TemplateStorageService.ResolveTemplatePath(this.currentModel.DwgFilePath);
                // When a stored copy resolves to an existing file, the model, path box and status
                // label switch to it; otherwise the current path is previewed unchanged.
                if (!string.IsNullOrEmpty(storedPath) && File.Exists(storedPath))
                {
                    this.currentModel.DwgFilePath = storedPath;
                    if (this.txtDwgPath != null)
                    {
                        this.txtDwgPath.Text = storedPath;
                        this.txtDwgPath.ToolTip = storedPath;
                    }

                    if (this.lblStorageStatus != null)
                    {
                        this.lblStorageStatus.Text = "✓ Stored in App Storage: " + Path.GetFileName(storedPath);
                        this.lblStorageStatus.Foreground =
                            new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }
                }

                // Previews whichever path the model now holds.
                this.LoadDxfPreview(this.currentModel.DwgFilePath);
            }
        }

        // Shared frozen brushes and styles for performance
        private static readonly SolidColorBrush brushTopDir = CreateFrozenBrush(219, 39, 119);
        private static readonly SolidColorBrush brushSideRef = CreateFrozenBrush(6, 182, 212);
        private static readonly SolidColorBrush brushBottomRef = CreateFrozenBrush(139, 92, 246);
        private static readonly SolidColorBrush brushCenterRef = CreateFrozenBrush(249, 115, 22);
        private static readonly SolidColorBrush brushActive = CreateFrozenBrush(34, 197, 94);
        private static readonly SolidColorBrush brushTrained = CreateFrozenBrush(234, 179, 8);
        private static readonly SolidColorBrush brushDefault = CreateFrozenBrush(226, 232, 240);

        // Pre-computed style combinations
        private static readonly Tuple<Brush, double> styleTopDir = new Tuple<Brush, double>(brushTopDir, 2.5);
        /// <summary>
        /// Each style pairs a brush with a stroke width: 2.5 for the top, side, bottom and center
        /// reference lines, 2 for active, 1.8 for trained and 1 for default, so reference lines
        /// draw thickest.
        /// </summary>
        private static readonly Tuple<Brush, double> styleSideRef = new Tuple<Brush, double>(brushSideRef, 2.5);
        private static readonly Tuple<Brush, double> styleBottomRef = new Tuple<Brush, double>(brushBottomRef, 2.5);
        private static readonly Tuple<Brush, double> styleCenterRef = new Tuple<Brush, double>(brushCenterRef, 2.5);
        private static readonly Tuple<Brush, double> styleActive = new Tuple<Brush, double>(brushActive, 2);
        private static readonly Tuple<Brush, double> styleTrained = new Tuple<Brush, double>(brushTrained, 1.8);
        private static readonly Tuple<Brush, double> styleDefault = new Tuple<Brush, double>(brushDefault, 1);
    }
}
