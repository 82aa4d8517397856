/*
 * Runs the part-assignment side of the training screen. SetActiveMarkingTarget switches the part
 * being trained, shows or hides the panels that part needs, and picks the starting selection mode
 * from the first training step the part still lacks: thickness, top line, side line, then centre
 * line. UpdateDirectionPromptText shows the prompt for each mode in the same step order.
 * SetupCadViewportHandlers connects the viewport's style, box-select gate, click and
 * box-completion callbacks to the methods here. GetDoorModelEntityStyle colours each entity, and
 * ProcessBatchBoxSelection moves box-hit entities between parts. All of these share
 * activeMarkingTarget, activeSelectionMode, the per-part selection dictionaries and the cached
 * fast lookup sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Web.Script.Serialization;
using static SmartDoorManagementSystem.TestRunner;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Switches the part being trained and rebuilds the panel layout for it. ResetButtonStyles
        /// runs first so that only the passed button keeps the highlight; button may be null, for
        /// example when no toolbar button is involved.
        /// </summary>
        private void SetActiveMarkingTarget(string target, Button button)
        {
            ResetButtonStyles();
            activeMarkingTarget = target;
            if (button != null)
            {
                button.Background = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                button.Foreground = Brushes.White;
            }

            // Layout targets are recognised only by the "Layout_" prefix; a null or empty target
            // is neither layout nor hardware and takes the else branch.
            bool isLayoutTarget = !string.IsNullOrEmpty(target) && target.StartsWith("Layout_");

            // Hardware targets never look up part info; they get a fixed starting mode by model
            // kind and hide the thickness, direction, centre and hole-array panels.
            if (!string.IsNullOrEmpty(target) && target.StartsWith("Hardware: "))
            {
                string defaultMode = isShopDrawingDoorModel ? "BottomSide" : "TopDirection";
                // activeSelectionMode is assigned directly before UpdateSelectionMode is called
                // with the same value, so code reading the field during that call already sees the
                // new mode.
                activeSelectionMode = defaultMode;
                if (borderSelector != null) borderSelector.Visibility = Visibility.Visible;
                if (borderTrainingProcedure != null) borderTrainingProcedure.Visibility = Visibility.Visible;

                if (borderDirectionPrompt != null) borderDirectionPrompt.Visibility = Visibility.Collapsed;
                if (borderThicknessCell != null) borderThicknessCell.Visibility = Visibility.Collapsed;
                if (chkDirectionsConfirmed != null) chkDirectionsConfirmed.Visibility = Visibility.Collapsed;
                if (border8 != null) border8.Visibility = Visibility.Collapsed;
                if (borderCenter != null) borderCenter.Visibility = Visibility.Collapsed;
                if (borderDynamicHoleArray != null) borderDynamicHoleArray.Visibility = Visibility.Collapsed;

                lblInstruction.Text = "ASSIGNING: " + target + " | Click drawing elements/drag to train.";
                lblInstruction.Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)); // ORANGE
                UpdateSelectionMode(defaultMode);
            }
            else
            {
                if (borderTrainingProcedure != null) borderTrainingProcedure.Visibility = isLayoutTarget ? Visibility.Collapsed : Visibility.Visible;
                if (chkDirectionsConfirmed != null) chkDirectionsConfirmed.Visibility = Visibility.Collapsed;
                if (border8 != null) border8.Visibility = Visibility.Collapsed;

                if (borderCenter != null) borderCenter.Visibility = Visibility.Collapsed;
                if (borderDynamicHoleArray != null) borderDynamicHoleArray.Visibility = Visibility.Collapsed;

                // A null info, for example a target with no entry, falls through to the last
                // branch, which hides every part-specific field and the procedure panel.
                var info = GetPartSelectionInfo(target);
                if (info != null)
                {
                    // Show/hide dynamic hole array checkbox
                    bool isCutoutGroup = string.Equals(target, "VPCutout", StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(target, "VPCoverCutout", StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(target, "VPBaseCutout", StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(target, "Cutout", StringComparison.OrdinalIgnoreCase);

                    // The hole-array option is offered only for non-layout, non-cutout parts
                    // outside shop-drawing models. When hidden, the checkbox is unchecked so no
                    // earlier part's state shows; the stored info.EnableDynamicHoleArray is not
                    // changed here.
                    if (chkEnableDynamicHoleArray != null && !isLayoutTarget && !isShopDrawingDoorModel && !isCutoutGroup)
                    {
                        if (borderDynamicHoleArray != null) borderDynamicHoleArray.Visibility = Visibility.Visible;
                        chkEnableDynamicHoleArray.IsChecked = info.EnableDynamicHoleArray;
                        chkEnableDynamicHoleArray.IsEnabled = true;
                    }
                    else
                    {
                        if (borderDynamicHoleArray != null) borderDynamicHoleArray.Visibility = Visibility.Collapsed;
                        if (chkEnableDynamicHoleArray != null) chkEnableDynamicHoleArray.IsChecked = false;
                    }

                    // Cutout tools do not have a standalone material thickness.
                    // Hide the thickness cell and bypass validation.
                    bool isNonStandaloneThickness = isCutoutGroup;
                    if (borderSelector != null) borderSelector.Visibility = (isNonStandaloneThickness || isLayoutTarget) ? Visibility.Collapsed : Visibility.Visible;

                    if (isNonStandaloneThickness || isLayoutTarget)
                    {
                        // This writes into the stored part info, not just the UI, so cutout and
                        // layout targets pass the thickness checks in CanBoxSelect and
                        // ProcessBatchBoxSelection, and their default mode is never "Thickness".
                        info.ThicknessConfirmed = true;
                        if (borderThicknessCell != null) borderThicknessCell.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (borderThicknessCell != null)
                        {
                            borderThicknessCell.Visibility = Visibility.Visible;
                            // Shown with one decimal place, e.g. a thickness of 2 displays as
                            // "2.0".
                            txtThickness.Text = info.MaterialThickness.ToString("0.0");

                            // Make thickness box bright orange border if not confirmed
                            if (info.ThicknessConfirmed)
                            {
                                // A confirmed thickness gets a thin grey border; an unconfirmed
                                // one gets a 2-pixel orange border, the same colour as the active
                                // button and instruction text.
                                borderThicknessCell.BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81));
                                borderThicknessCell.BorderThickness = new Thickness(1);
                            }
                            else
                            {
                                borderThicknessCell.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                                borderThicknessCell.BorderThickness = new Thickness(2);
                            }
                        }
                    }


                    // VP top and side names are matched case-insensitively, both with and without
                    // the space.
                    bool isFrameTransom = string.Equals(target, "VPTop", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(target, "VP Top", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(target, "VPSide", StringComparison.OrdinalIgnoreCase) ||
                                          string.Equals(target, "VP Side", StringComparison.OrdinalIgnoreCase);

                    if (!isFrameTransom && currentModel.CustomParts != null)
                    {
                        var vpCustomDef = currentModel.CustomParts.Find(p => string.Equals(p.PartName, target, StringComparison.OrdinalIgnoreCase));
                        if (vpCustomDef != null)
                        {
                            string vOrient = vpCustomDef.Relation ?? "";
                            bool isThisVp = string.Equals(vOrient, "Vp", StringComparison.OrdinalIgnoreCase);
                            bool isThisTransom = string.Equals(vOrient, "Transom", StringComparison.OrdinalIgnoreCase);
                            if (isThisVp || isThisTransom)
                            {
                                bool vhVal = vpCustomDef.StretchHeight;
                                bool vsVal = vpCustomDef.StretchSide;
                            }
                        }
                    }

                    // Hide custom height/width input fields
                    if (lblPartHeightPrompt != null) lblPartHeightPrompt.Visibility = Visibility.Collapsed;
                    if (txtPartHeightInput != null) txtPartHeightInput.Visibility = Visibility.Collapsed;
                    if (lblPartHeightUnit != null) lblPartHeightUnit.Visibility = Visibility.Collapsed;
                    if (lblPartWidthPrompt != null) lblPartWidthPrompt.Visibility = Visibility.Collapsed;
                    if (txtPartWidthInput != null) txtPartWidthInput.Visibility = Visibility.Collapsed;
                    if (lblPartWidthUnit != null) lblPartWidthUnit.Visibility = Visibility.Collapsed;

                    // The size fields are filled even though they are hidden; zero or negative
                    // sizes show as empty text, e.g. Height 0 gives "" and Height 2100 gives
                    // "2100.0".
                    if (txtPartHeightInput != null) txtPartHeightInput.Text = info.Height > 0 ? info.Height.ToString("0.0") : "";
                    if (txtPartWidthInput != null) txtPartWidthInput.Text = info.Width > 0 ? info.Width.ToString("0.0") : "";

                    // Decide what happens when a part is clicked
                    string defaultMode = "Part";
                    // Picks the first unfinished step in order. Example: thickness confirmed,
                    // TopDirectionLineIndex 4, SideDirectionLineIndex -1 gives "SideDirection". A
                    // leaf skin with selected indices and CenterLineIndex -1 gives "CenterLine",
                    // but with no selection it stays "Part". Shop-drawing models always start in
                    // "Part".
                    if (!isShopDrawingDoorModel)
                    {
                        if (!info.ThicknessConfirmed)
                        {
                            defaultMode = "Thickness";
                        }
                        else if (info.TopDirectionLineIndex == -1)
                        {
                            defaultMode = "TopDirection";
                        }
                        else if (info.SideDirectionLineIndex == -1)
                        {
                            defaultMode = "SideDirection";
                        }
                        else if (IsLeafSkinPart(target) && info.SelectedIndices.Count > 0 && info.CenterLineIndex == -1)
                        {
                            defaultMode = "CenterLine";
                        }
                    }
                    UpdateSelectionMode(defaultMode);

                    // Layout targets get their own instruction; other parts mention instant size
                    // recalculation only outside shop-drawing models.
                    if (isLayoutTarget)
                    {
                        lblInstruction.Text = "Select template Origin click and also drag type selection.";
                    }
                    else
                    {
                        lblInstruction.Text = "ASSIGNING: " + target + " | Click drawing elements to toggle." + (isShopDrawingDoorModel ? "" : " Size recalculates instantly.");
                    }
                    lblInstruction.Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                }
                else
                {
                    // Without part info, every part-specific control is hidden and the centre
                    // checkbox is both unchecked and disabled.
                    if (borderCenter != null) borderCenter.Visibility = Visibility.Collapsed;
                    if (chkCenterConfirmed != null)
                    {
                        chkCenterConfirmed.IsEnabled = false;
                        chkCenterConfirmed.IsChecked = false;
                    }
                    borderDirectionPrompt.Visibility = Visibility.Collapsed;
                    borderThicknessCell.Visibility = Visibility.Collapsed;
                    lblPartHeightPrompt.Visibility = Visibility.Collapsed;
                    txtPartHeightInput.Visibility = Visibility.Collapsed;
                    lblPartHeightUnit.Visibility = Visibility.Collapsed;
                    lblPartWidthPrompt.Visibility = Visibility.Collapsed;
                    txtPartWidthInput.Visibility = Visibility.Collapsed;
                    lblPartWidthUnit.Visibility = Visibility.Collapsed;
                    if (borderTrainingProcedure != null) borderTrainingProcedure.Visibility = Visibility.Collapsed;
                }

                // Clears the cached lookup sets so the next style pass, which calls
                // EnsureFastLookups, reflects the new target; skipped while no drawing is loaded.
                if (dxfEntities != null)
                {
                    InvalidateFastLookups();
                }
            }
        }

        /// <summary>
        /// Returns true for sheet-metal leaf skin parts where marking the center line is mandatory.
        /// Frame, hardware, weatherstrip and standard parts do NOT require a center line.
        /// </summary>
        private bool IsLeafSkinPart(string partKey)
        {
            // Null or empty keys are never leaf skins; names are compared case-insensitively. Both
            // the default-mode choice and the completeness check in UpdateDirectionPromptText call
            // this, so the two stay consistent.
            if (string.IsNullOrEmpty(partKey)) return false;
            return string.Equals(partKey, "CoverSkin", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(partKey, "BaseSkin", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(partKey, "ActiveCover", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(partKey, "ActiveBase", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(partKey, "InactiveCover", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(partKey, "InactiveBase", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps activeSelectionMode to a step prompt and returns inside each branch; any mode
        /// without a branch, such as "BottomSide", collapses the prompt. A null info returns
        /// without touching visibility, so the previous prompt state stays.
        /// </summary>
        private void UpdateDirectionPromptText(PartSelectionInfo info)
        {
            // Shop drawing door model: no per-part directional marking – hide prompt entirely
            if (isShopDrawingDoorModel)
            {
                if (borderDirectionPrompt != null) borderDirectionPrompt.Visibility = Visibility.Collapsed;
                return;
            }

            if (info == null) return;

            // Bend modes are checked before the numbered steps and use one shared prompt for both
            // top and side bending.
            if (activeSelectionMode == "TopBend" || activeSelectionMode == "SideBend")
            {
                lblDirectionPrompt.Text = "👉 Select complete bending profile.";
                borderDirectionPrompt.Visibility = Visibility.Visible;
                return;
            }

            bool isLeafSkin = IsLeafSkinPart(activeMarkingTarget);

            if (activeSelectionMode == "Thickness")
            {
                lblDirectionPrompt.Text = "👉 Step 1: Enter and Confirm the Material Thickness.";
                borderDirectionPrompt.Visibility = Visibility.Visible;
                return;
            }
            else if (activeSelectionMode == "TopDirection")
            {
                lblDirectionPrompt.Text = "👉 Step 2: Click/Select the TOP line of this part to confirm top direction.";
                borderDirectionPrompt.Visibility = Visibility.Visible;
                return;
            }
            else if (activeSelectionMode == "SideDirection")
            {
                lblDirectionPrompt.Text = "👉 Step 3: Click/Select the SIDE line of this part to confirm side direction.";
                borderDirectionPrompt.Visibility = Visibility.Visible;
                return;
            }
            else if (activeSelectionMode == "Part")
            {

                // A null or empty selection asks for the whole part before any completeness check
                // runs.
                if (info.SelectedIndices == null || info.SelectedIndices.Count == 0)
                {
                    lblDirectionPrompt.Text = "👉 Step 4: Select complete part.";
                    borderDirectionPrompt.Visibility = Visibility.Visible;
                }
                else
                {
                    // Example: thickness confirmed, top index 3, side index 7 and 12 selected
                    // entities is complete for a frame part, so the prompt hides. A leaf skin in
                    // the same state with CenterLineIndex -1 keeps the "Part selected" prompt.
                    bool isComplete = (info.ThicknessConfirmed && info.TopDirectionLineIndex != -1 && info.SideDirectionLineIndex != -1 && info.SelectedIndices.Count > 0);
                    // Sheet-metal leaf skins require a center line before completion is considered done
                    if (isLeafSkin && info.CenterLineIndex == -1)
                    {
                        isComplete = false;
                    }

                    if (isComplete)
                    {
                        borderDirectionPrompt.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lblDirectionPrompt.Text = "👉 Step 4: Part selected. Use drag selection to edit.";
                        borderDirectionPrompt.Visibility = Visibility.Visible;
                    }
                }
                return;
            }
            else if (activeSelectionMode == "CenterLine")
            {
                lblDirectionPrompt.Text = "👉 Step 5: Click/Select the CENTER line of this part to confirm the center of the part width.";
                borderDirectionPrompt.Visibility = Visibility.Visible;
                return;
            }

            // Reached only by modes that no branch above handles.
            borderDirectionPrompt.Visibility = Visibility.Collapsed;
        }

        private void SetupCadViewportHandlers()
        {
            // The viewport calls this provider for each entity to get its brush and width.
            cadViewport.EntityStyleProvider = GetDoorModelEntityStyle;

            // Box selection is refused with no target and in every single-line marking mode.
            // Ordinary parts also need DirectionsConfirmed and ThicknessConfirmed. Hardware
            // targets, names containing "Ground" and targets with no info skip those two flags.
            // This gate matches the early checks in ProcessBatchBoxSelection.
            cadViewport.CanBoxSelect = () =>
            {
                if (string.IsNullOrEmpty(activeMarkingTarget)) return false;

                if (activeSelectionMode == "TopDirection" || activeSelectionMode == "SideDirection" || activeSelectionMode == "BottomSide" || activeSelectionMode == "CenterLine" || activeSelectionMode == "Thickness") return false;

                var info = GetPartSelectionInfo(activeMarkingTarget);
                if (!activeMarkingTarget.StartsWith("Hardware: ") && !activeMarkingTarget.Contains("Ground") && info != null)
                {
                    if (!info.DirectionsConfirmed || !info.ThicknessConfirmed) return false;
                }
                return true;
            };

            // Every click goes to ToggleEntitySelection whatever the mode; the viewport index is
            // not passed on.
            cadViewport.OnEntityClicked = (idx, ent) => ToggleEntitySelection(ent);

            // The crossing flag is forwarded, but the hit list from the viewport decides which
            // entities are affected.
            cadViewport.OnSelectionBoxCompleted = (indices, isCrossing) => ProcessBatchBoxSelection(indices, isCrossing);
        }

        /// <summary>
        /// Precedence: the active part's reference lines first, then the active selection, then any
        /// trained mapping, then the default. Example: an entity that is both the top-direction
        /// line and selected returns styleTopDir. The side-view leaf face line reuses the
        /// top-direction style.
        /// </summary>
        private Tuple<Brush, double> GetDoorModelEntityStyle(int entityIdx, DxfEntity entity)
        {
            // Runs before the _fast sets are read, because selection changes in this class
            // invalidate them.
            EnsureFastLookups();

            if (!string.IsNullOrEmpty(activeMarkingTarget))
            {
                var info = GetPartSelectionInfo(activeMarkingTarget);
                if (info != null)
                {
                    if (info.TopDirectionLineIndex == entityIdx) return styleTopDir;
                    if (info.SideDirectionLineIndex == entityIdx) return styleSideRef;
                    if (info.BottomSideLineIndex == entityIdx) return styleBottomRef;
                    if (info.CenterLineIndex == entityIdx) return styleCenterRef;
                    if (info.SideViewLeafFaceLineIndex == entityIdx) return styleTopDir;
                }
            }

            // Specification models also colour template indices: the active part's template counts
            // as active, and other parts' templates count as trained.
            bool isSpecMode = (currentModel != null && string.Equals(currentModel.DoorLeafType, "Specification", StringComparison.OrdinalIgnoreCase));
            if (isSpecMode)
            {
                if (_fastActiveSelectedSet.Contains(entity) || _fastActiveSpecTemplateIndices.Contains(entityIdx)) return styleActive;
                if (_fastOtherSpecTemplateIndices.Contains(entityIdx)) return styleTrained;
            }
            else
            {
                if (_fastActiveSelectedSet.Contains(entity)) return styleActive;
            }

            // Any entity mapped to some part, but not styled above, shows as trained.
            string mapped = GetPartForEntity(entity);
            if (mapped != null) return styleTrained;

            return styleDefault;
        }

        /// <summary>
        /// Applies a finished box selection to the active part. With Shift or Ctrl held, hit
        /// entities are removed from the active list. Without them, hit entities are added to it
        /// and taken away from every other list they sit in, so each entity ends up with a single
        /// owner.
        /// </summary>
        private void ProcessBatchBoxSelection(List<int> hitIndices, bool isCrossing)
        {
            // Empty or null hits do nothing, and single-line modes ignore boxes, as in
            // CanBoxSelect.
            if (string.IsNullOrEmpty(activeMarkingTarget) || hitIndices == null || hitIndices.Count == 0) return;

            if (activeSelectionMode == "TopDirection" || activeSelectionMode == "SideDirection" || activeSelectionMode == "BottomSide" || activeSelectionMode == "CenterLine" || activeSelectionMode == "Thickness") return;

            var info = GetPartSelectionInfo(activeMarkingTarget);
            if (!activeMarkingTarget.StartsWith("Hardware: ") && !activeMarkingTarget.Contains("Ground") && info != null)
            {
                // Directions are checked before thickness, so a part missing both reports only the
                // directions.
                if (!info.DirectionsConfirmed)
                {
                    MessageBox.Show("Please confirm the TOP and SIDE directions for " + activeMarkingTarget + " before using drag selection.", "Confirm Directions First", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (!info.ThicknessConfirmed)
                {
                    MessageBox.Show("Please confirm the Material Thickness for " + activeMarkingTarget + " before using drag selection.", "Confirm Thickness First", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            bool addMode = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            // The target list depends on the mode: bend modes edit the bending lists and all other
            // modes edit the main list. activeMarkingTarget must be a key in all three
            // dictionaries, or the indexer throws KeyNotFoundException.
            var activeList = selectedEntitiesByPart[activeMarkingTarget];
            if (activeSelectionMode == "TopBend") activeList = selectedTopBendingEntitiesByPart[activeMarkingTarget];
            else if (activeSelectionMode == "SideBend") activeList = selectedSideBendingEntitiesByPart[activeMarkingTarget];

            if (addMode)
            {
                var removeSet = new HashSet<DxfEntity>();
                foreach (int idx in hitIndices)
                {
                    // Indices outside dxfEntities are skipped in both branches.
                    if (idx >= 0 && idx < dxfEntities.Count) removeSet.Add(dxfEntities[idx]);
                }
                activeList.RemoveAll(ent => removeSet.Contains(ent));
            }
            else
            {
                // existingSet mirrors activeList so duplicate hits are added only once, without a
                // linear Contains check per hit.
                var existingSet = new HashSet<DxfEntity>(activeList);
                var affectedParts = new HashSet<string>();
                var allPartKeys = new List<string>(selectedEntitiesByPart.Keys);

                foreach (int idx in hitIndices)
                {
                    if (idx >= 0 && idx < dxfEntities.Count)
                    {
                        var ent = dxfEntities[idx];

                        // For other parts, the entity is removed from all three of their lists.
                        // For the active part, it is removed from its two lists other than
                        // activeList; for example, in TopBend mode it leaves that part's main and
                        // side-bend lists.
                        foreach (var otherPart in allPartKeys)
                        {
                            if (otherPart != activeMarkingTarget)
                            {
                                if (selectedEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                                if (selectedTopBendingEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                                if (selectedSideBendingEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                            }
                            else
                            {
                                if (!ReferenceEquals(activeList, selectedEntitiesByPart[otherPart]) && selectedEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                                if (!ReferenceEquals(activeList, selectedTopBendingEntitiesByPart[otherPart]) && selectedTopBendingEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                                if (!ReferenceEquals(activeList, selectedSideBendingEntitiesByPart[otherPart]) && selectedSideBendingEntitiesByPart[otherPart].Remove(ent)) affectedParts.Add(otherPart);
                            }
                        }

                        if (!existingSet.Contains(ent))
                        {
                            activeList.Add(ent);
                            existingSet.Add(ent);
                        }

                        // The map is written per entity and then rebuilt in full by
                        // RebuildEntityPartMap below.
                        entityToPartMap[ent] = activeMarkingTarget;
                    }
                }

                // Parts that lost entities get their bounding boxes recomputed so their sizes drop
                // the taken lines; parts without a status label are skipped.
                foreach (var partKey in affectedParts)
                {
                    var lbl = GetStatusLabelForPart(partKey);
                    if (lbl != null) RecalculatePartBoundingBox(partKey, lbl);
                }
            }

            // The map rebuild, the active part's box recalculation and the cache invalidation run
            // after both adding and removing, so the part sizes and the next redraw reflect the
            // change.
            RebuildEntityPartMap();
            var activeLbl = GetStatusLabelForPart(activeMarkingTarget);
            if (activeLbl != null) RecalculatePartBoundingBox(activeMarkingTarget, activeLbl);

            InvalidateFastLookups();
        }
    }
}
