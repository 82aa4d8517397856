/*
 * Builds the shop-drawing marking controls of the door-training screen and keeps their state
 * consistent. Choosing a door type or a layout profile sets activeMarkingTarget to a key such as
 * "DoubleDoor_Frame" or "Layout_GlassDetails", changes which step buttons are visible and rewrites
 * the instruction label. Later logic reads that key's prefix and suffix back: the style pass
 * recolours buttons by suffix, and ResetShopDrawingStepToTop recovers the door type from the
 * prefix. Per-part selections are stored on currentModel and in selectedEntitiesByPart, and
 * template selections are copied across by index into dxfEntities. The compact input builders send
 * every edit to UpdateSpecificationModelName, and the status labels count how many elements each
 * part holds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Builds a small text box for inline spec fields. On every change it passes the new text
        /// to onTextChanged first and then refreshes the specification model name, so the name is
        /// rebuilt from values that are already updated.
        /// </summary>
        private TextBox CreateCompactTextBox(string initialValue, Action<string> onTextChanged, double width)
        {
            var tb = new TextBox
            {
                Width = width,
                Height = 22,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 4, 0),
                FontSize = 9.5,
                TextAlignment = TextAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Text = initialValue ?? ""
            };
            // This fires on every keystroke, so onTextChanged must be cheap and must accept
            // partial input, such as "12" on the way to "120".
            tb.TextChanged += (s, ev) =>
            {
                onTextChanged(tb.Text);
                UpdateSpecificationModelName();
            };
            return tb;
        }

        /// <summary>
        /// Replaces one part's entity list with the entities that a template selection points at,
        /// by index into dxfEntities. Nothing happens when targetKey has no entry, and a null
        /// selection or null index list leaves the part empty. Example: indices [2, 7, 40] with 10
        /// entities add entities 2 and 7 and silently drop 40.
        /// </summary>
        private void SyncSelectedEntitiesFromTemplate(string targetKey, TestRunner.PartSelectionInfo selection)
        {
            if (selectedEntitiesByPart.ContainsKey(targetKey))
            {
                // The list is cleared before refilling, so the part mirrors the template exactly
                // instead of merging with earlier picks.
                selectedEntitiesByPart[targetKey].Clear();
                if (selection != null && selection.SelectedIndices != null)
                {
                    foreach (int idx in selection.SelectedIndices)
                    {
                        // This check skips indices outside the current entity list, which would
                        // otherwise throw when indexing dxfEntities.
                        if (idx >= 0 && idx < dxfEntities.Count)
                        {
                            selectedEntitiesByPart[targetKey].Add(dxfEntities[idx]);
                        }
                    }
                }
                // Called only after the list is complete, so RebuildEntityPartMap works from the
                // finished selection. It is skipped, along with everything else, when the key is
                // missing.
                RebuildEntityPartMap();
            }
        }

        /// <summary>
        /// Tests membership only in the template of the active profile type ("Frame", "Vision" or
        /// "Door"); other templates are not consulted. Any other type, a null template, a null
        /// selection or a null index list gives false.
        /// </summary>
        private bool IsEntityInActiveSpecificationTemplate(int entityIdx)
        {
            if (activeSpecificationProfileType == "Frame" && activeFrameTemplate != null)
            {
                // The null checks run before Contains because a template may have no selection or
                // index list.
                return activeFrameTemplate.Selection != null && activeFrameTemplate.Selection.SelectedIndices != null &&
                       activeFrameTemplate.Selection.SelectedIndices.Contains(entityIdx);
            }
            else if (activeSpecificationProfileType == "Vision" && activeVisionTemplate != null)
            {
                return activeVisionTemplate.Selection != null && activeVisionTemplate.Selection.SelectedIndices != null &&
                       activeVisionTemplate.Selection.SelectedIndices.Contains(entityIdx);
            }
            else if (activeSpecificationProfileType == "Door" && activeDoorTemplate != null)
            {
                return activeDoorTemplate.Selection != null && activeDoorTemplate.Selection.SelectedIndices != null &&
                       activeDoorTemplate.Selection.SelectedIndices.Contains(entityIdx);
            }
            return false;
        }

        /// <summary>
        /// Reports whether entityIdx is selected in any frame, vision or door template of
        /// currentModel other than the active one. This lets a caller tell an entity claimed
        /// elsewhere from one in the active template. It returns at the first hit, and a null
        /// model, list or selection counts as no match.
        /// </summary>
        private bool IsEntityInAnyOtherSpecificationTemplate(int entityIdx)
        {
            if (currentModel == null) return false;

            if (currentModel.FrameTemplates != null)
            {
                foreach (var ft in currentModel.FrameTemplates)
                {
                    // The object casts force a reference comparison, so only the exact active
                    // instance is skipped; another template with equal contents still counts. A
                    // template is skipped only when the active type matches its list, so with
                    // "Vision" active, activeFrameTemplate is scanned like any other frame
                    // template.
                    bool isActive = (activeSpecificationProfileType == "Frame" && (object)activeFrameTemplate == (object)ft);
                    if (!isActive && ft.Selection != null && ft.Selection.SelectedIndices != null && ft.Selection.SelectedIndices.Contains(entityIdx))
                        return true;
                }
            }
            if (currentModel.VisionTemplates != null)
            {
                foreach (var vt in currentModel.VisionTemplates)
                {
                    // Same rule as the frame loop: only the vision template that is active under
                    // the "Vision" type is excluded.
                    bool isActive = (activeSpecificationProfileType == "Vision" && (object)activeVisionTemplate == (object)vt);
                    if (!isActive && vt.Selection != null && vt.Selection.SelectedIndices != null && vt.Selection.SelectedIndices.Contains(entityIdx))
                        return true;
                }
            }
            if (currentModel.DoorTemplates != null)
            {
                foreach (var dt in currentModel.DoorTemplates)
                {
                    bool isActive = (activeSpecificationProfileType == "Door" && (object)activeDoorTemplate == (object)dt);
                    if (!isActive && dt.Selection != null && dt.Selection.SelectedIndices != null && dt.Selection.SelectedIndices.Contains(entityIdx))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a fixed-list combo box. The callback and the model-name refresh run only when an
        /// actual item is selected.
        /// </summary>
        private ComboBox CreateCompactComboBox(string[] items, string selectedValue, Action<string> onSelectionChanged, double width)
        {
            var cb = new ComboBox
            {
                Width = width,
                Height = 22,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 4, 0),
                FontSize = 9.5
            };
            // Items are added as plain strings, so SelectedItem.ToString() returns exactly the
            // listed string.
            foreach (var item in items)
                cb.Items.Add(item);
            // The selection is applied before SelectionChanged is subscribed, so the initial value
            // triggers neither onSelectionChanged nor a name refresh.
            cb.SelectedItem = selectedValue;
            cb.SelectionChanged += (s, ev) =>
            {
                // A null SelectedItem, as when the selection is cleared, is ignored, so the
                // callback never receives null.
                if (cb.SelectedItem != null)
                {
                    onSelectionChanged(cb.SelectedItem.ToString());
                    UpdateSpecificationModelName();
                }
            };
            return cb;
        }

        /// <summary>
        /// Builds an editable combo box whose value may be a listed item or free text. The value is
        /// trimmed before it is passed on, so "  36 " arrives as "36".
        /// </summary>
        private ComboBox CreateCompactEditableComboBox(string[] items, string selectedValue, Action<string> onValueChanged, double width)
        {
            var cb = new ComboBox
            {
                Width = width,
                Height = 22,
                IsEditable = true,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 4, 0),
                FontSize = 9.5
            };
            foreach (var item in items)
                cb.Items.Add(item);
            cb.Text = selectedValue;
            // Both events share this action, so a pick from the list and a typed entry go through
            // the same trim, callback and name refresh.
            Action updateVal = () =>
            {
                string val = cb.Text.Trim();
                onValueChanged(val);
                UpdateSpecificationModelName();
            };
            cb.SelectionChanged += (s, ev) => updateVal();
            // Typed text is committed only when focus leaves, not on each keystroke. A pick
            // followed by leaving focus can report the same value twice, so onValueChanged must
            // tolerate repeats.
            cb.LostFocus += (s, ev) => updateVal();
            return cb;
        }

        /// <summary>
        /// Collapses every procedure step button, both door-part and layout, so a caller can then
        /// show only the steps it needs. Each button is null-checked, and any that is null is
        /// skipped.
        /// </summary>
        private void HideAllProcedureButtons()
        {
            if (btnProcGround != null) btnProcGround.Visibility = Visibility.Collapsed;
            if (btnProcFrame != null) btnProcFrame.Visibility = Visibility.Collapsed;
            if (btnProcLeaf != null) btnProcLeaf.Visibility = Visibility.Collapsed;
            if (btnProcActiveLeaf != null) btnProcActiveLeaf.Visibility = Visibility.Collapsed;
            if (btnProcInactiveLeaf != null) btnProcInactiveLeaf.Visibility = Visibility.Collapsed;
            if (btnProcLayoutDoorElevation != null) btnProcLayoutDoorElevation.Visibility = Visibility.Collapsed;
            if (btnProcLayoutGlassDetails != null) btnProcLayoutGlassDetails.Visibility = Visibility.Collapsed;
            if (btnProcLayoutFrameProfile != null) btnProcLayoutFrameProfile.Visibility = Visibility.Collapsed;
            if (btnProcLayoutDoorFrame != null) btnProcLayoutDoorFrame.Visibility = Visibility.Collapsed;
            if (btnProcLayoutHardwareDetails != null) btnProcLayoutHardwareDetails.Visibility = Visibility.Collapsed;
            if (btnProcLayoutCompleteLayout != null) btnProcLayoutCompleteLayout.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Enters the frame-profile layout step. It shows the procedure panel, leaves only the
        /// frame-profile step button visible, makes "Layout_FrameProfile" the marking target and
        /// shows the save button. Hiding must come before the single button is shown, or steps from
        /// a previous door type stay on screen.
        /// </summary>
        private void OnSelectFrameProfileClicked()
        {
            if (borderTrainingProcedure != null)
                borderTrainingProcedure.Visibility = Visibility.Visible;

            HideAllProcedureButtons();

            if (btnProcLayoutFrameProfile != null)
                btnProcLayoutFrameProfile.Visibility = Visibility.Visible;

            SetShopDrawingLayoutActiveSubTarget("FrameProfile");

            if (btnSaveTemplateTraining != null)
                btnSaveTemplateTraining.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same sequence as the frame-profile handler, using the glass-details step and the
        /// "Layout_GlassDetails" target.
        /// </summary>
        private void OnSelectVisionProfileClicked()
        {
            if (borderTrainingProcedure != null)
                borderTrainingProcedure.Visibility = Visibility.Visible;

            HideAllProcedureButtons();

            if (btnProcLayoutGlassDetails != null)
                btnProcLayoutGlassDetails.Visibility = Visibility.Visible;

            SetShopDrawingLayoutActiveSubTarget("GlassDetails");

            if (btnSaveTemplateTraining != null)
                btnSaveTemplateTraining.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same sequence again, using the door-elevation step and the "Layout_DoorElevation"
        /// target.
        /// </summary>
        private void OnSelectDoorProfileClicked()
        {
            if (borderTrainingProcedure != null)
                borderTrainingProcedure.Visibility = Visibility.Visible;

            HideAllProcedureButtons();
            
            if (btnProcLayoutDoorElevation != null)
                btnProcLayoutDoorElevation.Visibility = Visibility.Visible;

            SetShopDrawingLayoutActiveSubTarget("DoorElevation");

            if (btnSaveTemplateTraining != null)
                btnSaveTemplateTraining.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Makes a layout section the marking target by prefixing "Layout_"; for example,
        /// "GlassDetails" becomes "Layout_GlassDetails". That is the exact key the style pass
        /// compares against, and activeShopDrawingDoorType is left untouched.
        /// </summary>
        private void SetShopDrawingLayoutActiveSubTarget(string subTarget)
        {
            string targetKey = "Layout_" + subTarget;
            // Shared with the door-part methods: whichever of them ran last owns
            // activeMarkingTarget.
            activeMarkingTarget = targetKey;

            lblInstruction.Text = "Select template Origin click and also drag type selection.";
            // The label is tinted with the same colour values as the active button highlight.
            lblInstruction.Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11));

            if (borderSelector != null)
                borderSelector.Visibility = Visibility.Collapsed;

            // Collapses the selector and the procedure panel, overriding the Visible that the
            // profile handlers set just before calling here. The save button, which they show
            // after this call, is not affected.
            if (borderTrainingProcedure != null)
                borderTrainingProcedure.Visibility = Visibility.Collapsed;

            var info = GetPartSelectionInfo(targetKey);
            // The thickness cell and directions checkbox are hidden only when the key already has
            // selection info; otherwise they keep their current visibility.
            if (info != null)
            {
                if (borderThicknessCell != null) borderThicknessCell.Visibility = Visibility.Collapsed;
                if (chkDirectionsConfirmed != null) chkDirectionsConfirmed.Visibility = Visibility.Collapsed;
            }

            // Styles are reset before the selection mode is reapplied. UpdateSelectionMode
            // receives the unchanged current mode, so it refreshes for the new target rather than
            // switching modes.
            ResetButtonStyles();
            UpdateSelectionMode(activeSelectionMode);
        }

        /// <summary>
        /// Starts door-part marking for doorType: it forces "Part" mode, hides the layout steps,
        /// shows the steps that type needs and begins at Ground. Single Door shows one Leaf step,
        /// while Double Door and Leaf &amp; Half show Active and Inactive leaf steps instead.
        /// </summary>
        private void OnSelectModelClicked(string doorType)
        {
            // Set first because SetShopDrawingActiveSubTarget reads it to choose "Ground" rather
            // than "Wall" in the instruction text.
            activeSelectionMode = "Part";
            activeShopDrawingDoorType = doorType;

            if (borderTrainingProcedure != null)
                borderTrainingProcedure.Visibility = Visibility.Visible;

            if (btnProcLayoutDoorElevation != null) btnProcLayoutDoorElevation.Visibility = Visibility.Collapsed;
            if (btnProcLayoutGlassDetails != null) btnProcLayoutGlassDetails.Visibility = Visibility.Collapsed;
            if (btnProcLayoutFrameProfile != null) btnProcLayoutFrameProfile.Visibility = Visibility.Collapsed;
            if (btnProcLayoutDoorFrame != null) btnProcLayoutDoorFrame.Visibility = Visibility.Collapsed;
            if (btnProcLayoutHardwareDetails != null) btnProcLayoutHardwareDetails.Visibility = Visibility.Collapsed;
            if (btnProcLayoutCompleteLayout != null) btnProcLayoutCompleteLayout.Visibility = Visibility.Collapsed;

            // An unrecognised doorType still becomes activeShopDrawingDoorType, but it shows no
            // part buttons and leaves the marking target unchanged.
            if (doorType == "Single Door")
            {
                if (btnProcGround != null) btnProcGround.Visibility = Visibility.Visible;
                if (btnProcFrame != null) btnProcFrame.Visibility = Visibility.Visible;
                if (btnProcLeaf != null) btnProcLeaf.Visibility = Visibility.Visible;
                if (btnProcActiveLeaf != null) btnProcActiveLeaf.Visibility = Visibility.Collapsed;
                if (btnProcInactiveLeaf != null) btnProcInactiveLeaf.Visibility = Visibility.Collapsed;
                SetShopDrawingActiveSubTarget("Ground");
            }
            else if (doorType == "Double Door")
            {
                if (btnProcGround != null) btnProcGround.Visibility = Visibility.Visible;
                if (btnProcFrame != null) btnProcFrame.Visibility = Visibility.Visible;
                if (btnProcLeaf != null) btnProcLeaf.Visibility = Visibility.Collapsed;
                if (btnProcActiveLeaf != null) btnProcActiveLeaf.Visibility = Visibility.Visible;
                if (btnProcInactiveLeaf != null) btnProcInactiveLeaf.Visibility = Visibility.Visible;
                SetShopDrawingActiveSubTarget("Ground");
            }
            else if (doorType == "Leaf & Half")
            {
                if (btnProcGround != null) btnProcGround.Visibility = Visibility.Visible;
                if (btnProcFrame != null) btnProcFrame.Visibility = Visibility.Visible;
                if (btnProcLeaf != null) btnProcLeaf.Visibility = Visibility.Collapsed;
                if (btnProcActiveLeaf != null) btnProcActiveLeaf.Visibility = Visibility.Visible;
                if (btnProcInactiveLeaf != null) btnProcInactiveLeaf.Visibility = Visibility.Visible;
                SetShopDrawingActiveSubTarget("Ground");
            }
        }

        /// <summary>
        /// Returns the shop-drawing procedure to its first step, and does nothing unless
        /// isShopDrawingDoorModel is set. A blank door type is recovered from the target prefix;
        /// for example, "LeafAndHalf_Frame" gives "Leaf &amp; Half" and then "LeafAndHalf_Ground".
        /// A layout target goes back to "Layout_DoorElevation", and any other state is left as it
        /// is.
        /// </summary>
        private void ResetShopDrawingStepToTop()
        {
            if (!isShopDrawingDoorModel) return;

            if (string.IsNullOrEmpty(activeShopDrawingDoorType))
            {
                if (!string.IsNullOrEmpty(activeMarkingTarget))
                {
                    if (activeMarkingTarget.StartsWith("SingleDoor_"))
                        activeShopDrawingDoorType = "Single Door";
                    else if (activeMarkingTarget.StartsWith("DoubleDoor_"))
                        activeShopDrawingDoorType = "Double Door";
                    else if (activeMarkingTarget.StartsWith("LeafAndHalf_"))
                        activeShopDrawingDoorType = "Leaf & Half";
                }
            }

            // The door type takes precedence, so once a type is known even a "Layout_" target is
            // replaced by that type's Ground step.
            if (!string.IsNullOrEmpty(activeShopDrawingDoorType))
            {
                SetShopDrawingActiveSubTarget("Ground");
            }
            else if (!string.IsNullOrEmpty(activeMarkingTarget) && activeMarkingTarget.StartsWith("Layout_"))
            {
                SetShopDrawingLayoutActiveSubTarget("DoorElevation");
            }
        }

        /// <summary>
        /// Builds the marking key from the door type and step and makes it the target; for example,
        /// "Double Door" with "ActiveLeaf" gives "DoubleDoor_ActiveLeaf". Without a door type it
        /// returns unchanged. A type outside the three known ones gets no prefix, so the key is the
        /// bare step name.
        /// </summary>
        private void SetShopDrawingActiveSubTarget(string subTarget)
        {
            if (string.IsNullOrEmpty(activeShopDrawingDoorType)) return;

            string prefix = "";
            if (activeShopDrawingDoorType == "Single Door") prefix = "SingleDoor_";
            else if (activeShopDrawingDoorType == "Double Door") prefix = "DoubleDoor_";
            else if (activeShopDrawingDoorType == "Leaf & Half") prefix = "LeafAndHalf_";

            string targetKey = prefix + subTarget;
            activeMarkingTarget = targetKey;

            if (activeSelectionMode == "Part")
            {
                lblInstruction.Text = "ASSIGNING: " + targetKey + " | Click drawing elements to toggle.";
            }
            else
            {
                // Outside Part mode the label says "Wall" instead of "Ground", as in
                // "DoubleDoor_Wall", while the stored key keeps "Ground".
                lblInstruction.Text = "ASSIGNING: " + targetKey.Replace("Ground", "Wall") + " | Click drawing elements to toggle.";
            }

            lblInstruction.Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11));

            // As in the layout method, the extra controls are hidden only when selection info
            // exists for the new key.
            var info = GetPartSelectionInfo(targetKey);
            if (info != null)
            {
                if (borderThicknessCell != null) borderThicknessCell.Visibility = Visibility.Collapsed;
                if (chkDirectionsConfirmed != null) chkDirectionsConfirmed.Visibility = Visibility.Collapsed;
            }

            ResetButtonStyles();
            UpdateSelectionMode(activeSelectionMode);
        }

        /// <summary>
        /// Recolours the door-type and step buttons from the current state. The chosen door type
        /// and the step matching activeMarkingTarget get the highlight brush, and all others get
        /// their resting brushes. Every step button is reset first, so at most one stays
        /// highlighted.
        /// </summary>
        private void UpdateShopDrawingButtonsStyle()
        {
            var inactiveBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81));
            var activeBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
            var textBrush = Brushes.White;
            var doorTypeInactiveBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));

            if (btnSelectModelSingle != null)
                btnSelectModelSingle.Background = (activeShopDrawingDoorType == "Single Door") ? activeBrush : doorTypeInactiveBrush;
            if (btnSelectModelDouble != null)
                btnSelectModelDouble.Background = (activeShopDrawingDoorType == "Double Door") ? activeBrush : doorTypeInactiveBrush;
            if (btnSelectModelLeafAndHalf != null)
                btnSelectModelLeafAndHalf.Background = (activeShopDrawingDoorType == "Leaf & Half") ? activeBrush : doorTypeInactiveBrush;

            // The ground button's caption follows the selection mode, matching the "Ground"/"Wall"
            // wording of the instruction label.
            if (btnProcGround != null) { btnProcGround.Background = inactiveBrush; btnProcGround.Foreground = textBrush; btnProcGround.Content = (activeSelectionMode == "Part") ? "Select Ground" : "Select Wall"; }
            if (btnProcFrame != null) { btnProcFrame.Background = inactiveBrush; btnProcFrame.Foreground = textBrush; }
            if (btnProcLeaf != null) { btnProcLeaf.Background = inactiveBrush; btnProcLeaf.Foreground = textBrush; }
            if (btnProcActiveLeaf != null) { btnProcActiveLeaf.Background = inactiveBrush; btnProcActiveLeaf.Foreground = textBrush; }
            if (btnProcInactiveLeaf != null) { btnProcInactiveLeaf.Background = inactiveBrush; btnProcInactiveLeaf.Foreground = textBrush; }

            if (btnProcLayoutDoorElevation != null) { btnProcLayoutDoorElevation.Background = inactiveBrush; btnProcLayoutDoorElevation.Foreground = textBrush; }
            if (btnProcLayoutGlassDetails != null) { btnProcLayoutGlassDetails.Background = inactiveBrush; btnProcLayoutGlassDetails.Foreground = textBrush; }
            if (btnProcLayoutFrameProfile != null) { btnProcLayoutFrameProfile.Background = inactiveBrush; btnProcLayoutFrameProfile.Foreground = textBrush; }
            if (btnProcLayoutDoorFrame != null) { btnProcLayoutDoorFrame.Background = inactiveBrush; btnProcLayoutDoorFrame.Foreground = textBrush; }
            if (btnProcLayoutHardwareDetails != null) { btnProcLayoutHardwareDetails.Background = inactiveBrush; btnProcLayoutHardwareDetails.Foreground = textBrush; }
            if (btnProcLayoutCompleteLayout != null) { btnProcLayoutCompleteLayout.Background = inactiveBrush; btnProcLayoutCompleteLayout.Foreground = textBrush; }

            // With no target, every step button keeps its resting colour.
            if (string.IsNullOrEmpty(activeMarkingTarget)) return;

            // Door steps match by suffix, so all three door prefixes share one button per step.
            // "_Leaf" cannot match "_ActiveLeaf" or "_InactiveLeaf", because those have "e" before
            // "Leaf", not "_". Layout steps are matched by exact key.
            if (activeMarkingTarget.EndsWith("_Ground")) { if (btnProcGround != null) btnProcGround.Background = activeBrush; }
            else if (activeMarkingTarget.EndsWith("_Frame")) { if (btnProcFrame != null) btnProcFrame.Background = activeBrush; }
            else if (activeMarkingTarget.EndsWith("_Leaf")) { if (btnProcLeaf != null) btnProcLeaf.Background = activeBrush; }
            else if (activeMarkingTarget.EndsWith("_ActiveLeaf")) { if (btnProcActiveLeaf != null) btnProcActiveLeaf.Background = activeBrush; }
            else if (activeMarkingTarget.EndsWith("_InactiveLeaf")) { if (btnProcInactiveLeaf != null) btnProcInactiveLeaf.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_DoorElevation") { if (btnProcLayoutDoorElevation != null) btnProcLayoutDoorElevation.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_GlassDetails") { if (btnProcLayoutGlassDetails != null) btnProcLayoutGlassDetails.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_FrameProfile") { if (btnProcLayoutFrameProfile != null) btnProcLayoutFrameProfile.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_DoorFrame") { if (btnProcLayoutDoorFrame != null) btnProcLayoutDoorFrame.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_HardwareDetails") { if (btnProcLayoutHardwareDetails != null) btnProcLayoutHardwareDetails.Background = activeBrush; }
            else if (activeMarkingTarget == "Layout_CompleteLayout") { if (btnProcLayoutCompleteLayout != null) btnProcLayoutCompleteLayout.Background = activeBrush; }
        }

        /// <summary>
        /// Refreshes the per-door, layout and profile labels from the selection counts on
        /// currentModel, counting a missing part or index list as 0. A label turns light green when
        /// any of its counts is above 0 and light grey otherwise. Nothing changes while
        /// currentModel is null.
        /// </summary>
        private void UpdateDoorModelStatusLabels()
        {
            if (lblStatusSingleDoor != null && currentModel != null)
            {
                int s_g = (currentModel.SingleDoor_Ground != null && currentModel.SingleDoor_Ground.SelectedIndices != null) ? currentModel.SingleDoor_Ground.SelectedIndices.Count : 0;
                int s_f = (currentModel.SingleDoor_Frame != null && currentModel.SingleDoor_Frame.SelectedIndices != null) ? currentModel.SingleDoor_Frame.SelectedIndices.Count : 0;
                int s_l = (currentModel.SingleDoor_Leaf != null && currentModel.SingleDoor_Leaf.SelectedIndices != null) ? currentModel.SingleDoor_Leaf.SelectedIndices.Count : 0;
                // Ground counts are shown as "Wall"; for example, 4 ground, 2 frame and 0 leaf
                // read "Wall: 4, Frame: 2, Leaf: 0" in green.
                lblStatusSingleDoor.Text = string.Format("Wall: {0}, Frame: {1}, Leaf: {2}", s_g, s_f, s_l);
                lblStatusSingleDoor.Foreground = (s_g > 0 || s_f > 0 || s_l > 0) ? Brushes.LightGreen : Brushes.LightGray;
            }
            if (lblStatusDoubleDoor != null && currentModel != null)
            {
                int d_g = (currentModel.DoubleDoor_Ground != null && currentModel.DoubleDoor_Ground.SelectedIndices != null) ? currentModel.DoubleDoor_Ground.SelectedIndices.Count : 0;
                int d_f = (currentModel.DoubleDoor_Frame != null && currentModel.DoubleDoor_Frame.SelectedIndices != null) ? currentModel.DoubleDoor_Frame.SelectedIndices.Count : 0;
                int d_a = (currentModel.DoubleDoor_ActiveLeaf != null && currentModel.DoubleDoor_ActiveLeaf.SelectedIndices != null) ? currentModel.DoubleDoor_ActiveLeaf.SelectedIndices.Count : 0;
                int d_i = (currentModel.DoubleDoor_InactiveLeaf != null && currentModel.DoubleDoor_InactiveLeaf.SelectedIndices != null) ? currentModel.DoubleDoor_InactiveLeaf.SelectedIndices.Count : 0;
                lblStatusDoubleDoor.Text = string.Format("Wall: {0}, Frame: {1}, Active: {2}, Inactive: {3}", d_g, d_f, d_a, d_i);
                lblStatusDoubleDoor.Foreground = (d_g > 0 || d_f > 0 || d_a > 0 || d_i > 0) ? Brushes.LightGreen : Brushes.LightGray;
            }
            if (lblStatusLeafAndHalf != null && currentModel != null)
            {
                int l_g = (currentModel.LeafAndHalf_Ground != null && currentModel.LeafAndHalf_Ground.SelectedIndices != null) ? currentModel.LeafAndHalf_Ground.SelectedIndices.Count : 0;
                int l_f = (currentModel.LeafAndHalf_Frame != null && currentModel.LeafAndHalf_Frame.SelectedIndices != null) ? currentModel.LeafAndHalf_Frame.SelectedIndices.Count : 0;
                int l_a = (currentModel.LeafAndHalf_ActiveLeaf != null && currentModel.LeafAndHalf_ActiveLeaf.SelectedIndices != null) ? currentModel.LeafAndHalf_ActiveLeaf.SelectedIndices.Count : 0;
                int l_i = (currentModel.LeafAndHalf_InactiveLeaf != null && currentModel.LeafAndHalf_InactiveLeaf.SelectedIndices != null) ? currentModel.LeafAndHalf_InactiveLeaf.SelectedIndices.Count : 0;
                lblStatusLeafAndHalf.Text = string.Format("Wall: {0}, Frame: {1}, Active: {2}, Inactive: {3}", l_g, l_f, l_a, l_i);
                lblStatusLeafAndHalf.Foreground = (l_g > 0 || l_f > 0 || l_a > 0 || l_i > 0) ? Brushes.LightGreen : Brushes.LightGray;
            }
            if (lblStatusLayout != null && currentModel != null)
            {
                int e = (currentModel.Layout_DoorElevation != null && currentModel.Layout_DoorElevation.SelectedIndices != null) ? currentModel.Layout_DoorElevation.SelectedIndices.Count : 0;
                int g = (currentModel.Layout_GlassDetails != null && currentModel.Layout_GlassDetails.SelectedIndices != null) ? currentModel.Layout_GlassDetails.SelectedIndices.Count : 0;
                int pr = (currentModel.Layout_FrameProfile != null && currentModel.Layout_FrameProfile.SelectedIndices != null) ? currentModel.Layout_FrameProfile.SelectedIndices.Count : 0;
                int f = (currentModel.Layout_DoorFrame != null && currentModel.Layout_DoorFrame.SelectedIndices != null) ? currentModel.Layout_DoorFrame.SelectedIndices.Count : 0;
                int h = (currentModel.Layout_HardwareDetails != null && currentModel.Layout_HardwareDetails.SelectedIndices != null) ? currentModel.Layout_HardwareDetails.SelectedIndices.Count : 0;
                int l = (currentModel.Layout_CompleteLayout != null && currentModel.Layout_CompleteLayout.SelectedIndices != null) ? currentModel.Layout_CompleteLayout.SelectedIndices.Count : 0;
                lblStatusLayout.Text = string.Format("Elev: {0}, Glass: {1}, Profile: {2}, Frame: {3}, HW: {4}, Layout: {5}", e, g, pr, f, h, l);
                lblStatusLayout.Foreground = (e > 0 || g > 0 || pr > 0 || f > 0 || h > 0 || l > 0) ? Brushes.LightGreen : Brushes.LightGray;
            }
            // The three profile labels reuse the FrameProfile, GlassDetails and DoorElevation
            // layout counts and reduce each to trained or not trained. For example, 3
            // frame-profile indices give "Trained (3 elements)", and 0 gives "Not Trained".
            if (lblStatusFrameProfile != null && currentModel != null)
            {
                int pr = (currentModel.Layout_FrameProfile != null && currentModel.Layout_FrameProfile.SelectedIndices != null) ? currentModel.Layout_FrameProfile.SelectedIndices.Count : 0;
                lblStatusFrameProfile.Text = pr > 0 ? string.Format("Trained ({0} elements)", pr) : "Not Trained";
                lblStatusFrameProfile.Foreground = pr > 0 ? Brushes.LightGreen : Brushes.LightGray;
            }
            if (lblStatusVisionProfile != null && currentModel != null)
            {
                int g = (currentModel.Layout_GlassDetails != null && currentModel.Layout_GlassDetails.SelectedIndices != null) ? currentModel.Layout_GlassDetails.SelectedIndices.Count : 0;
                lblStatusVisionProfile.Text = g > 0 ? string.Format("Trained ({0} elements)", g) : "Not Trained";
                lblStatusVisionProfile.Foreground = g > 0 ? Brushes.LightGreen : Brushes.LightGray;
            }
            if (lblStatusDoorProfile != null && currentModel != null)
            {
                int e = (currentModel.Layout_DoorElevation != null && currentModel.Layout_DoorElevation.SelectedIndices != null) ? currentModel.Layout_DoorElevation.SelectedIndices.Count : 0;
                lblStatusDoorProfile.Text = e > 0 ? string.Format("Trained ({0} elements)", e) : "Not Trained";
                lblStatusDoorProfile.Foreground = e > 0 ? Brushes.LightGreen : Brushes.LightGray;
            }
        }
    }
}
