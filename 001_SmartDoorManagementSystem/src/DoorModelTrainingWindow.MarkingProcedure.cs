/*
 * Resolves part keys to their stored selection records and status labels, builds the rows for
 * user-defined parts, and drives the step-by-step marking procedure. CreateProcStepButton clears
 * one stored marking and calls UpdateSelectionMode. UpdateSelectionMode stores the mode, calls
 * RebuildEntityPartMap, and for the active target regenerates the step panel through
 * RebuildHardwareTrainingProcedure, so the panel and its highlight follow activeSelectionMode. The
 * state shared across these methods is currentModel, activeMarkingTarget, activeSelectionMode and
 * the per-name dictionaries filled by custom part rows; these must be kept in step when a part is
 * removed. Hardware targets are recognised throughout by the "Hardware: " prefix.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SmartDoorManagementSystem;
using System.Windows.Threading;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        // Get PartSelectionInfo for a given partKey
        private TestRunner.PartSelectionInfo GetPartSelectionInfo(string partKey)
        {
            // Starts null, so an unknown key with no matching custom part returns null; callers
            // such as UpdateSelectionMode and the step buttons then skip their work.
            TestRunner.PartSelectionInfo info = null;
            // Built-in keys are matched exactly and case-sensitively against the fixed members of
            // currentModel. The Layout keys for door elevation, glass details and frame profile
            // first take the Selection of the active door, vision or frame template when one is
            // set, so markings go to that template; with no template they fall back to the model's
            // own member.
            if (partKey == "CoverSkin") info = currentModel.CoverSkin;
            else if (partKey == "BaseSkin") info = currentModel.BaseSkin;
            else if (partKey == "ActiveCover") info = currentModel.ActiveCover;
            else if (partKey == "ActiveBase") info = currentModel.ActiveBase;
            else if (partKey == "InactiveCover") info = currentModel.InactiveCover;
            else if (partKey == "InactiveBase") info = currentModel.InactiveBase;
            else if (partKey == "FrameLeft") info = currentModel.FrameLeft;
            else if (partKey == "FrameRight") info = currentModel.FrameRight;
            else if (partKey == "FrameHeader") info = currentModel.FrameHeader;
            else if (partKey == "FrameBottom") info = currentModel.FrameBottom;
            else if (partKey == "VPTop") info = currentModel.VPTop;
            else if (partKey == "VPSide") info = currentModel.VPSide;
            else if (partKey == "VPCutout") info = currentModel.VPCutout;
            else if (partKey == "VPCoverCutout") info = currentModel.VPCoverCutout;
            else if (partKey == "VPBaseCutout") info = currentModel.VPBaseCutout;
            else if (partKey == "SingleDoor_Ground") info = currentModel.SingleDoor_Ground;
            else if (partKey == "SingleDoor_Frame") info = currentModel.SingleDoor_Frame;
            else if (partKey == "SingleDoor_Leaf") info = currentModel.SingleDoor_Leaf;
            else if (partKey == "DoubleDoor_Ground") info = currentModel.DoubleDoor_Ground;
            else if (partKey == "DoubleDoor_Frame") info = currentModel.DoubleDoor_Frame;
            else if (partKey == "DoubleDoor_ActiveLeaf") info = currentModel.DoubleDoor_ActiveLeaf;
            else if (partKey == "DoubleDoor_InactiveLeaf") info = currentModel.DoubleDoor_InactiveLeaf;
            else if (partKey == "LeafAndHalf_Ground") info = currentModel.LeafAndHalf_Ground;
            else if (partKey == "LeafAndHalf_Frame") info = currentModel.LeafAndHalf_Frame;
            else if (partKey == "LeafAndHalf_ActiveLeaf") info = currentModel.LeafAndHalf_ActiveLeaf;
            else if (partKey == "LeafAndHalf_InactiveLeaf") info = currentModel.LeafAndHalf_InactiveLeaf;
            else if (partKey == "Layout_DoorElevation") info = (activeDoorTemplate != null) ? activeDoorTemplate.Selection : currentModel.Layout_DoorElevation;
            else if (partKey == "Layout_GlassDetails") info = (activeVisionTemplate != null) ? activeVisionTemplate.Selection : currentModel.Layout_GlassDetails;
            else if (partKey == "Layout_FrameProfile") info = (activeFrameTemplate != null) ? activeFrameTemplate.Selection : currentModel.Layout_FrameProfile;
            else if (partKey == "Layout_DoorFrame") info = currentModel.Layout_DoorFrame;
            else if (partKey == "Layout_HardwareDetails") info = currentModel.Layout_HardwareDetails;
            else if (partKey == "Layout_CompleteLayout") info = currentModel.Layout_CompleteLayout;
            else
            {
                // Only keys that match no built-in name reach here; when CustomParts is null the
                // result stays null.
                if (currentModel.CustomParts != null)
                {
                    // Custom part names are compared ignoring case, and List.Find returns the
                    // first hit. With "Kick Plate" and "kick plate" both present, the key "KICK
                    // PLATE" resolves to whichever was added first.
                    var cp = currentModel.CustomParts.Find(p => string.Equals(p.PartName, partKey, StringComparison.OrdinalIgnoreCase));
                    if (cp != null) info = cp.SelectionInfo;
                }
            }

            // For shop-drawing door models every lookup also sets both confirmation flags, so any
            // part fetched through this method reads as direction- and thickness-confirmed
            // afterwards, template selections included.
            if (info != null && isShopDrawingDoorModel)
            {
                info.DirectionsConfirmed = true;
                info.ThicknessConfirmed = true;
            }

            return info;
        }

        /// <summary>
        /// Builds one row for a user-defined part and appends it to customPartsPanel. Its label,
        /// button and grid are registered under the part name so GetStatusLabelForPart and the
        /// removal handler can find them later.
        /// </summary>
        private void AddCustomPartVisualRow(TestRunner.DoorModelDesign.CustomPartDesign customPart)
        {
            Grid customPartGrid = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            // Two equal star columns share the width left after the three fixed 26-pixel columns,
            // so the name button and the status text each take half. The fixed columns hold the
            // edit, reset and delete icons in that order.
            customPartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            customPartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
            customPartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            customPartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
            customPartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });

            Button customPartBtn = new Button
            {
                Content = customPart.PartName,
                Height = 24,
                Margin = new Thickness(0, 0, 4, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 65, 81)),
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold
            };

            TestRunner.PartSelectionInfo info = customPart.SelectionInfo;

            // Shows the stored Details only when the part has been marked (IsSelected); a missing
            // SelectionInfo is shown the same way as an untrained part.
            var cpTbVisual = new TextBlock
            {
                Text = (info != null && info.IsSelected) ? info.Details : "Not Trained",
                Foreground = (info != null && info.IsSelected) ? Brushes.LightGreen : Brushes.DarkGray,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 4, 0),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 10
            };

            Button editBtn = new Button
            {
                Content = "✏️",
                Height = 24,
                Width = 24,
                Padding = new Thickness(0),
                Margin = new Thickness(2, 0, 2, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 41, 59)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                ToolTip = "Edit Custom Part Rules"
            };

            Button removeBtn = new Button
            {
                Content = "❌",
                Height = 24,
                Width = 24,
                Padding = new Thickness(0),
                Margin = new Thickness(2, 0, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                ToolTip = "Delete Custom Part"
            };

            // A hardware window's rows are its fixed door parts, whose names the save cuts after
            // "| ", so they can be neither renamed nor deleted.
            if (this is HardwareModelTrainingWindow) editBtn.Visibility = removeBtn.Visibility = Visibility.Collapsed;

            // The reset callback captures this row's status TextBlock, so ResetPartData receives
            // the exact label of this row.
            Button customPartResetBtn = TestRunner.CreateResetCircleButton("Reset trained data for " + customPart.PartName, () => {
                ResetPartData(customPart.PartName, cpTbVisual);
            });
            customPartResetBtn.Margin = new Thickness(2, 0, 2, 0);

            Grid.SetColumn(customPartBtn, 0);
            Grid.SetColumn(cpTbVisual, 1);
            Grid.SetColumn(editBtn, 2);
            Grid.SetColumn(customPartResetBtn, 3);
            Grid.SetColumn(removeBtn, 4);
            customPartGrid.Children.Add(customPartBtn);
            customPartGrid.Children.Add(cpTbVisual);
            customPartGrid.Children.Add(editBtn);
            customPartGrid.Children.Add(customPartResetBtn);
            customPartGrid.Children.Add(removeBtn);

            // Clicking the name makes this part the active marking target, passing its button
            // along with the name.
            customPartBtn.Click += (s, e) =>
            {
                SetActiveMarkingTarget(customPart.PartName, customPartBtn);
            };

            // Editing reuses the add-part popup: isEditingCustomPart and editingCustomPart mark
            // which existing part is being changed, and the popup fields are preloaded from it.
            editBtn.Click += (s, e) =>
            {
                isEditingCustomPart = true;
                editingCustomPart = customPart;
                txtPartName.Text = customPart.PartName;
                // The relation combo is only set for models that are neither vision-panel nor
                // transom models.
                if (!isVPModel && !isTransomModel)
                {
                    int relIdx = -1;
                    for (int i = 0; i < cbRelation.Items.Count; i++)
                    {
                        var item = cbRelation.Items[i];
                        // Items are matched by their ToString text, ignoring case, so the combo
                        // can hold plain strings or any items whose text equals the stored
                        // Relation.
                        if (item != null && string.Equals(item.ToString(), customPart.Relation, StringComparison.OrdinalIgnoreCase))
                        {
                            relIdx = i;
                            break;
                        }
                    }
                    // Without a match, the second item is chosen when there are at least two
                    // items, otherwise the first. For example, with items A, B, C and Relation
                    // "X", relIdx stays -1 and index 1 (B) is selected.
                    cbRelation.SelectedIndex = (relIdx >= 0) ? relIdx : (cbRelation.Items.Count > 1 ? 1 : 0);
                }
                chkStretchNone.IsChecked = customPart.StretchNone;
                chkStretchHeight.IsChecked = customPart.StretchHeight;
                chkStretchSide.IsChecked = customPart.StretchSide;
                popupAddPart.IsOpen = true;
            };

            removeBtn.Click += (s, e) =>
            {
                // Nothing is changed unless the user answers Yes.
                var confirm = MessageBox.Show("Are you sure you want to delete custom part '" + customPart.PartName + "' and all of its selections/directions?", "Delete Custom Part", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (confirm == MessageBoxResult.Yes)
                {
                    if (currentModel.CustomParts != null)
                    {
                        // Removes by reference or by case-insensitive name, so entries whose names
                        // differ only in case are deleted along with this one.
                        currentModel.CustomParts.RemoveAll(cp => cp == customPart || string.Equals(cp.PartName, customPart.PartName, StringComparison.OrdinalIgnoreCase));
                    }
                    customPartsPanel.Children.Remove(customPartGrid);
                    string stripped = customPart.PartName;
                    // Every per-part dictionary keyed by this name is cleared so no selections,
                    // bends or UI references survive the row. All six must stay in step with the
                    // keys written at the end of this method.
                    if (selectedEntitiesByPart.ContainsKey(stripped)) selectedEntitiesByPart.Remove(stripped);
                    if (selectedTopBendingEntitiesByPart.ContainsKey(stripped)) selectedTopBendingEntitiesByPart.Remove(stripped);
                    if (selectedSideBendingEntitiesByPart.ContainsKey(stripped)) selectedSideBendingEntitiesByPart.Remove(stripped);
                    if (customPartStatusLabels.ContainsKey(stripped)) customPartStatusLabels.Remove(stripped);
                    if (customPartButtons.ContainsKey(stripped)) customPartButtons.Remove(stripped);
                    if (customPartRows.ContainsKey(stripped)) customPartRows.Remove(stripped);

                    // If the deleted part was being marked, the marking UI returns to its idle
                    // state, so no later click writes to a part that no longer exists.
                    if (activeMarkingTarget == stripped)
                    {
                        activeMarkingTarget = null;
                        chkDirectionsConfirmed.IsEnabled = false;
                        chkDirectionsConfirmed.IsChecked = false;
                        borderDirectionPrompt.Visibility = Visibility.Collapsed;
                        lblInstruction.Text = "Select a part on the left to begin training";
                        lblInstruction.Foreground = Brushes.DarkGray;
                        ResetButtonStyles();
                    }
                    // Runs only after the dictionaries are cleared, so the rebuilt map and the
                    // invalidated lookups no longer see the removed part.
                    RebuildEntityPartMap();
                    InvalidateFastLookups();
                }
            };

            customPartsPanel.Children.Add(customPartGrid);
            // Indexer assignment replaces any entry already stored under this name, so the
            // dictionaries always refer to the most recently built row for that name.
            customPartStatusLabels[customPart.PartName] = cpTbVisual;
            customPartButtons[customPart.PartName] = customPartBtn;
            customPartRows[customPart.PartName] = customPartGrid;
        }

        /// <summary>
        /// Maps a part key to the TextBlock that shows its training status, or to null when the
        /// part has no label in the current model type.
        /// </summary>
        private TextBlock GetStatusLabelForPart(string partKey)
        {
            // Vision-panel models have their own small label set. VPCutout and VPCoverCutout share
            // the cover label, and the base cutout uses the base label.
            if (isVPModel)
            {
                switch (partKey)
                {
                    case "VPTop": return lblVPTopStatus;
                    case "VPSide": return lblVPSideStatus;
                    case "VPCutout": return lblCoverStatus;
                    case "VPCoverCutout": return lblCoverStatus;
                    case "VPBaseCutout": return lblBaseStatus;
                    default:
                        if (customPartStatusLabels.ContainsKey(partKey)) return customPartStatusLabels[partKey];
                        // Hardware keys get a fresh TextBlock that is not placed in any panel.
                        // Callers always have a non-null label to write to, but nothing appears on
                        // screen.
                        if (partKey != null && partKey.StartsWith("Hardware: ")) return new TextBlock();
                        return null;
                }
            }
            switch (partKey)
            {
                case "CoverSkin": return lblCoverStatus;
                case "BaseSkin": return lblBaseStatus;
                case "ActiveCover": return lblActiveCoverStatus;
                case "ActiveBase": return lblActiveBaseStatus;
                case "InactiveCover": return lblInactiveCoverStatus;
                case "InactiveBase": return lblInactiveBaseStatus;
                case "FrameLeft": return lblFrameLeftStatus;
                case "FrameRight": return lblFrameRightStatus;
                case "FrameHeader": return lblFrameHeaderStatus;
                case "FrameBottom": return lblFrameBottomStatus;
                // Shop-drawing keys are grouped onto one label per layout (single, double,
                // leaf-and-half); in other models they break out and end at null.
                // Layout_FrameProfile, DoorFrame, HardwareDetails and CompleteLayout all share the
                // frame-profile label.
                case "SingleDoor_Ground":
                case "SingleDoor_Frame":
                case "SingleDoor_Leaf":
                    if (isShopDrawingDoorModel) return lblStatusSingleDoor;
                    break;
                case "DoubleDoor_Ground":
                case "DoubleDoor_Frame":
                case "DoubleDoor_ActiveLeaf":
                case "DoubleDoor_InactiveLeaf":
                    if (isShopDrawingDoorModel) return lblStatusDoubleDoor;
                    break;
                case "LeafAndHalf_Ground":
                case "LeafAndHalf_Frame":
                case "LeafAndHalf_ActiveLeaf":
                case "LeafAndHalf_InactiveLeaf":
                    if (isShopDrawingDoorModel) return lblStatusLeafAndHalf;
                    break;
                case "Layout_DoorElevation":
                    if (isShopDrawingDoorModel) return lblStatusDoorProfile;
                    break;
                case "Layout_GlassDetails":
                    if (isShopDrawingDoorModel) return lblStatusVisionProfile;
                    break;
                case "Layout_FrameProfile":
                case "Layout_DoorFrame":
                case "Layout_HardwareDetails":
                case "Layout_CompleteLayout":
                    if (isShopDrawingDoorModel) return lblStatusFrameProfile;
                    break;
                default:
                    // Custom part labels are looked up by dictionary key here, whereas
                    // GetPartSelectionInfo matches custom names ignoring case.
                    if (customPartStatusLabels.ContainsKey(partKey)) return customPartStatusLabels[partKey];
                    break;
            }
            // Reached by unmatched keys and by shop-drawing keys in other models. Only the
            // "Hardware: " prefix yields a label; anything else gives null.
            if (partKey != null && partKey.StartsWith("Hardware: ")) return new TextBlock();
            return null;
        }

        /// <summary>
        /// Central switch for the current marking step. It stores the mode, calls
        /// RebuildEntityPartMap, rebuilds the step panel or the shop-drawing button styles for the
        /// active target, refreshes the direction prompt, then highlights one of the three view
        /// tabs.
        /// </summary>
        private void UpdateSelectionMode(string mode)
        {
            activeSelectionMode = mode;
            RebuildEntityPartMap();

            if (!string.IsNullOrEmpty(activeMarkingTarget))
            {
                if (activeMarkingTarget.StartsWith("Hardware: "))
                {
                    // Hardware steps collapse to three view modes. TopBend, and TopDirection in
                    // shop drawings, give "TopBend"; SideViewLeafFace and SideBend give
                    // "SideBend". Anything else, for example "BottomSide" or "SideDirection",
                    // gives "Part", which keeps the ground, side and part step set.
                    string viewMode = "Part";
                    if ((isShopDrawingDoorModel && mode == "TopDirection") || mode == "TopBend")
                        viewMode = "TopBend";
                    else if (mode == "SideViewLeafFace" || mode == "SideBend")
                        viewMode = "SideBend";
                    
                    RebuildHardwareTrainingProcedure(activeMarkingTarget, viewMode);
                }
                else
                {
                    // Non-hardware targets in regular models pass the raw mode, which
                    // RebuildHardwareTrainingProcedure groups itself. Shop-drawing models only
                    // restyle their buttons and leave the panel as it is.
                    if (!isShopDrawingDoorModel)
                    {
                        RebuildHardwareTrainingProcedure(activeMarkingTarget, mode);
                    }
                    else
                    {
                        UpdateShopDrawingButtonsStyle();
                    }
                }

                var info = GetPartSelectionInfo(activeMarkingTarget);
                if (info != null)
                {
                    UpdateDirectionPromptText(info);
                }
            }

            // The tab buttons may not exist yet; returning here also skips the lookup invalidation
            // at the end.
            if (btnModePart == null || btnModeTopBend == null || btnModeSideBend == null) return;

            // For hardware in shop drawings the direction steps belong to the bend views, so
            // TopDirection lights the top-bend tab and SideViewLeafFace lights the side-bend tab.
            // For other targets only TopBend and SideBend do, and every other mode, such as
            // "CenterLine", lights the part tab.
            bool isHardwareShopDrawing = !string.IsNullOrEmpty(activeMarkingTarget) && activeMarkingTarget.StartsWith("Hardware: ") && isShopDrawingDoorModel;
            bool isTopBend = (mode == "TopBend") || (isHardwareShopDrawing && mode == "TopDirection");
            bool isSideBend = (mode == "SideBend") || (isHardwareShopDrawing && mode == "SideViewLeafFace");
            bool isPart = !isTopBend && !isSideBend;

            btnModePart.Background = isPart ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)) : Brushes.Transparent;
            btnModePart.Foreground = isPart ? Brushes.White : Brushes.LightGray;
            btnModePart.FontWeight = isPart ? FontWeights.Bold : FontWeights.SemiBold;

            btnModeTopBend.Background = isTopBend ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)) : Brushes.Transparent;
            btnModeTopBend.Foreground = isTopBend ? Brushes.White : Brushes.LightGray;
            btnModeTopBend.FontWeight = isTopBend ? FontWeights.Bold : FontWeights.SemiBold;

            btnModeSideBend.Background = isSideBend ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)) : Brushes.Transparent;
            btnModeSideBend.Foreground = isSideBend ? Brushes.White : Brushes.LightGray;
            
            // Skipped until a drawing is loaded.
            if (dxfEntities != null) InvalidateFastLookups();
        }

        /// <summary>
        /// Clears and refills the step-button panel for the given target and view mode, rebuilding
        /// it from scratch on every call so the highlighted step follows activeSelectionMode. The
        /// target must be non-null, because its prefix is tested without a check.
        /// </summary>
        private void RebuildHardwareTrainingProcedure(string target, string viewMode)
        {
            if (borderTrainingProcedure == null) return;
            borderTrainingProcedure.Visibility = Visibility.Visible;
            // The border's child must be a StackPanel; otherwise the border is shown but its
            // content is left unchanged.
            var panel = borderTrainingProcedure.Child as StackPanel;
            if (panel == null) return;

            panel.Children.Clear();

            bool isHardware = target.StartsWith("Hardware: ");

            var title = new TextBlock
            {
                Text = isHardware ? "HARDWARE TRAINING" : "DOOR PART TRAINING",
                Foreground = Brushes.Orange,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            panel.Children.Add(title);

            if (isHardware)
            {
                // Hinges and closers are matched anywhere in the name, ignoring case, and ask for
                // the hinge side; all other hardware asks for the lock side.
                bool isHingeOrCloser = (target.IndexOf("Hinge", StringComparison.OrdinalIgnoreCase) >= 0) || (target.IndexOf("Closer", StringComparison.OrdinalIgnoreCase) >= 0);
                string hingeLockTitle = isHingeOrCloser ? "Select Hinge Side" : "Select Lock Side";

                if (isShopDrawingDoorModel)
                {
                    // Shop drawings treat the bottom/side view as the default: ground, then hinge
                    // or lock side, then the part. The two bend views each put a leaf-face step,
                    // TopDirection or SideViewLeafFace, before the part step.
                    bool isBottomSideView = (viewMode == "Part" || viewMode == "SideDirection" || viewMode == "BottomSide");
                    if (isBottomSideView)
                    {
                        var groundBtn = CreateProcStepButton("Select Ground", "BottomSide");
                        var hingeBtn = CreateProcStepButton(hingeLockTitle, "SideDirection");
                        var modelBtn = CreateProcStepButton("Select Part", "Part");
                        panel.Children.Add(groundBtn);
                        panel.Children.Add(hingeBtn);
                        panel.Children.Add(modelBtn);
                    }
                    else if (viewMode == "TopBend")
                    {
                        var topLineBtn = CreateProcStepButton("Select Leaf face", "TopDirection");
                        var modelBtn = CreateProcStepButton("Select Part", "TopBend");
                        panel.Children.Add(topLineBtn);
                        panel.Children.Add(modelBtn);
                    }
                    else if (viewMode == "SideBend")
                    {
                        var leafBtn = CreateProcStepButton("Select Leaf Face", "SideViewLeafFace");
                        var modelBtn = CreateProcStepButton("Select Part", "SideBend");
                        panel.Children.Add(leafBtn);
                        panel.Children.Add(modelBtn);
                    }
                }
                else
                {
                    // Regular models gather all four direction and model steps in the top view and
                    // offer only a single model pick in each bend view.
                    bool isTopView = (viewMode == "Part" || viewMode == "TopDirection" || viewMode == "SideDirection" || viewMode == "BottomSide");
                    if (isTopView)
                    {
                        var topLineBtn = CreateProcStepButton("Select Top End", "TopDirection");
                        var hingeBtn = CreateProcStepButton(hingeLockTitle, "SideDirection");
                        var groundBtn = CreateProcStepButton("select Ground", "BottomSide");
                        var modelBtn = CreateProcStepButton("Select Model", "Part");
                        panel.Children.Add(topLineBtn);
                        panel.Children.Add(hingeBtn);
                        panel.Children.Add(groundBtn);
                        panel.Children.Add(modelBtn);
                    }
                    else if (viewMode == "TopBend")
                    {
                        var modelBtn = CreateProcStepButton("Select Model", "TopBend");
                        panel.Children.Add(modelBtn);
                    }
                    else if (viewMode == "SideBend")
                    {
                        var modelBtn = CreateProcStepButton("Select Model", "SideBend");
                        panel.Children.Add(modelBtn);
                    }
                }

                var saveBtn = new Button
                {
                    Content = "💾 Save Training",
                    Height = 30,
                    Margin = new Thickness(0, 15, 0, 0),
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                saveBtn.Click += (s, e) =>
                {
                    // Clicked lines of a hardware part are only listed, so every hardware part's
                    // lines are written to its indices here; without a drawing they stay as loaded.
                    if (dxfEntities != null) currentModel.CustomParts?.ForEach(cp => { if ((cp.PartName ?? "").StartsWith("Hardware: ")) RecalculatePartBoundingBox(cp.PartName, GetStatusLabelForPart(cp.PartName)); });
                    activeMarkingTarget = null;
                    ResetButtonStyles();
                    borderTrainingProcedure.Visibility = Visibility.Collapsed;
                    borderDirectionPrompt.Visibility = Visibility.Collapsed;
                    UpdateSelectionMode("Part");
                    RefreshAllEntityColors();
                    MessageBox.Show("Hardware training saved successfully.", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                };
                panel.Children.Add(saveBtn);
                // Hardware targets end here; the steps below are built only for door parts.
                return;
            }

            // Direction, centre-line and thickness modes all show the full part step list, so
            // moving between those steps keeps the same buttons. Any other mode apart from the two
            // bend modes, such as "BottomSide", leaves only the title.
            bool isPart = (viewMode == "Part" || viewMode == "TopDirection" || viewMode == "SideDirection" || viewMode == "CenterLine" || viewMode == "Thickness");
            if (isPart)
            {
                bool targetHasCenterLine = IsLeafSkinPart(target);
                // Cutouts get no thickness step. The comparison ignores case and also accepts a
                // plain "Cutout" key.
                bool isCutOut = (string.Equals(target, "VPCutout", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(target, "VPCoverCutout", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(target, "VPBaseCutout", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(target, "Cutout", StringComparison.OrdinalIgnoreCase));

                if (!isCutOut)
                {
                    var thicknessBtn = CreateProcStepButton("Confirm Thickness", "Thickness");
                    panel.Children.Add(thicknessBtn);
                }

                var topLineBtn = CreateProcStepButton("Select Top End", "TopDirection");
                var hingeBtn = CreateProcStepButton("Select Side", "SideDirection");
                var modelBtn = CreateProcStepButton("Select Complete Part", "Part");
                panel.Children.Add(topLineBtn);
                panel.Children.Add(hingeBtn);
                panel.Children.Add(modelBtn);

                // The centre-line step is appended last, and only for parts that IsLeafSkinPart
                // accepts.
                if (targetHasCenterLine)
                {
                    var centerLineBtn = CreateProcStepButton("Select Center Line", "CenterLine");
                    panel.Children.Add(centerLineBtn);
                }
            }
            else if (viewMode == "TopBend")
            {
                var profileBtn = CreateProcStepButton("Select Complete Profile", "TopBend");
                panel.Children.Add(profileBtn);
            }
            else if (viewMode == "SideBend")
            {
                var profileBtn = CreateProcStepButton("Select Complete Profile", "SideBend");
                panel.Children.Add(profileBtn);
            }
        }

        /// <summary>
        /// Creates one step button whose Tag carries the selection mode it switches to.
        /// </summary>
        private Button CreateProcStepButton(string content, string tagMode)
        {
            var btn = new Button
            {
                Content = content,
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(0, 0, 0, 6),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 65, 81)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = tagMode
            };
            // The step matching the current mode is drawn amber; the match ignores case.
            if (string.Equals(activeSelectionMode, tagMode, StringComparison.OrdinalIgnoreCase))
            {
                btn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11));
            }

            // Clicking a step first discards what was recorded for it so the user marks it afresh:
            // the matching line index is set to -1, and confirmation is withdrawn where the step
            // has one. Part, TopBend and SideBend clear nothing.
            btn.Click += (s, e) =>
            {
                var info = GetPartSelectionInfo(activeMarkingTarget);
                if (info != null)
                {
                    if (tagMode == "Thickness")
                    {
                        info.ThicknessConfirmed = false;
                        if (borderThicknessCell != null)
                        {
                            borderThicknessCell.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11));
                            borderThicknessCell.BorderThickness = new Thickness(2);
                        }
                    }
                    else if (tagMode == "TopDirection")
                    {
                        // Re-picking either direction line clears DirectionsConfirmed, since the
                        // earlier confirmation referred to the old lines.
                        info.TopDirectionLineIndex = -1;
                        info.DirectionsConfirmed = false;
                    }
                    else if (tagMode == "SideDirection")
                    {
                        info.SideDirectionLineIndex = -1;
                        info.DirectionsConfirmed = false;
                    }
                    else if (tagMode == "BottomSide")
                    {
                        info.BottomSideLineIndex = -1;
                    }
                    else if (tagMode == "SideViewLeafFace")
                    {
                        info.SideViewLeafFaceLineIndex = -1;
                    }
                    else if (tagMode == "CenterLine")
                    {
                        info.CenterLineIndex = -1;
                        if (chkCenterConfirmed != null) chkCenterConfirmed.IsChecked = false;
                    }

                    // Recolouring runs only when a part record was found.
                    RefreshAllEntityColors();
                }

                // Called even with no target, so the mode and tab highlight still change. Where
                // UpdateSelectionMode rebuilds the panel, the amber highlight moves to this step.
                UpdateSelectionMode(tagMode);
            };
            return btn;
        }

        /// <summary>
        /// Does nothing until a drawing is loaded. RebuildEntityPartMap runs before
        /// InvalidateFastLookups, so the invalidation follows the rebuilt map.
        /// </summary>
        private void RefreshAllEntityColors()
        {
            if (dxfEntities == null) return;
            RebuildEntityPartMap();
            InvalidateFastLookups();
        }
    }
}
