/*
 * Loads a template drawing, rebuilds each part's taught line lists from saved indices, and lets
 * the user clear or reset what was taught. Three dictionaries keyed by part name hold the lines
 * picked as a part's body, top bends and side bends. entityToPartMap is built from all three and
 * must be rebuilt after any change to them. Loading parses the file, hands the entities to the
 * viewport, then maps the stored indices back onto the new entity list. Each reset asks for
 * confirmation, clears the lists and the saved info, then rebuilds the map and refreshes colours
 * and status labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using static SmartDoorManagementSystem.TestRunner;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        private void LoadDxfPreview(string filePath)
        {
            // If the path cannot be resolved or the file is missing, a message is shown and the
            // method returns before dxfEntities is touched, so the previous drawing and its
            // selections stay as they were.
            string resolvedPath = SmartDoorManagementSystem.Services.TemplateStorageService.ResolveTemplatePath(filePath);
            if (string.IsNullOrEmpty(resolvedPath) || !File.Exists(resolvedPath))
            {
                lblInstruction.Text = "Template DXF not found: " + (filePath ?? "");
                lblInstruction.Foreground = System.Windows.Media.Brushes.Tomato;
                return;
            }

            // From here on the resolved path is used, so the title shows the name of the file
            // actually read.
            filePath = resolvedPath;
            try
            {
                lblDrawingTitle.Text = System.IO.Path.GetFileName(filePath);
                lblInstruction.Text = "Parsing DXF file...";
                lblInstruction.Foreground = System.Windows.Media.Brushes.Yellow;

                // Saved selections are stored as positions in this list, so they can only be
                // turned back into entities after this parse, and they stay meaningful only while
                // the parser returns entities in the same order.
                dxfEntities = DxfParser.Parse(filePath);

                // At this point dxfEntities has already been replaced by the empty result. The
                // method returns before the viewport is updated or saved selections are restored.
                if (dxfEntities.Count == 0)
                {
                    MessageBox.Show("No renderable entities (LINE, LWPOLYLINE, CIRCLE, ARC) found in the selected DXF file.", "No Geometry", MessageBoxButton.OK, MessageBoxImage.Warning);
                    lblInstruction.Text = "Failed to load geometry.";
                    lblInstruction.Foreground = System.Windows.Media.Brushes.Tomato;
                    return;
                }

                // With no viewport the drawing is not shown, but saved selections are still
                // restored below against the parsed entities.
                if (cadViewport != null)
                {
                    cadViewport.SetEntities(dxfEntities);
                }

                // This must run after dxfEntities is replaced: it clears every part's lists and
                // refills them with entities from this parse, so no entity from an earlier drawing
                // stays selected.
                RestoreSavedSelections();

                // With no part being marked the user is told to pick one; otherwise the
                // instruction names the part currently receiving clicks.
                if (string.IsNullOrEmpty(activeMarkingTarget))
                {
                    lblInstruction.Text = "Drawing loaded successfully. Click a selection button on the left to begin.";
                    lblInstruction.Foreground = System.Windows.Media.Brushes.LightGreen;
                }
                else
                {
                    lblInstruction.Text = "ASSIGNING: " + activeMarkingTarget + " | Click drawing elements to toggle.";
                    lblInstruction.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb((byte)245, (byte)158, (byte)11));
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, the viewport or the restore lands here. Work already
                // done, such as a replaced dxfEntities or partly refilled lists, is not undone.
                MessageBox.Show("Error rendering DXF preview: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                lblInstruction.Text = "Error rendering drawing preview.";
                lblInstruction.Foreground = System.Windows.Media.Brushes.Tomato;
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys of selectedEntitiesByPart. Every such key must also
        /// exist in the top-bend and side-bend dictionaries, because their indexers are used
        /// without a check and would throw KeyNotFoundException.
        /// </summary>
        private void RestoreSavedSelections()
        {
            List<string> keys = new List<string>(selectedEntitiesByPart.Keys);
            foreach (string key in keys)
            {
                // Lists are emptied even when a part has no saved info, so such a part ends up
                // with no selection.
                selectedEntitiesByPart[key].Clear();
                selectedTopBendingEntitiesByPart[key].Clear();
                selectedSideBendingEntitiesByPart[key].Clear();

                PartSelectionInfo info = GetPartSelectionInfo(key);
                if (info != null)
                {
                    if (info.SelectedIndices != null)
                    {
                        foreach (int index in info.SelectedIndices)
                        {
                            // Out-of-range indices are skipped silently: with 10 entities, saved
                            // indices 3 and 12 restore only entity 3. A repeated index adds the
                            // same entity twice.
                            if (index >= 0 && index < dxfEntities.Count)
                            {
                                DxfEntity entity = dxfEntities[index];
                                selectedEntitiesByPart[key].Add(entity);
                            }
                        }
                    }
                    if (info.TopBendingIndices != null)
                    {
                        foreach (int index in info.TopBendingIndices)
                        {
                            if (index >= 0 && index < dxfEntities.Count)
                            {
                                DxfEntity entity = dxfEntities[index];
                                selectedTopBendingEntitiesByPart[key].Add(entity);
                            }
                        }
                    }
                    if (info.SideBendingIndices != null)
                    {
                        foreach (int index in info.SideBendingIndices)
                        {
                            if (index >= 0 && index < dxfEntities.Count)
                            {
                                DxfEntity entity = dxfEntities[index];
                                selectedSideBendingEntitiesByPart[key].Add(entity);
                            }
                        }
                    }

                    // Size and status text are recalculated only for parts that have a status
                    // label.
                    TextBlock statusLabel = GetStatusLabelForPart(key);
                    if (statusLabel != null)
                    {
                        RecalculatePartBoundingBox(key, statusLabel);
                    }
                }
            }

            // The owner map, the lookups and the door status labels are refreshed once, after
            // every part's lists are filled.
            RebuildEntityPartMap();
            InvalidateFastLookups();
            UpdateDoorModelStatusLabels();
        }

        /// <summary>
        /// Resets one part after user confirmation. statusLabel is optional and is looked up from
        /// partKey when not supplied.
        /// </summary>
        private void ResetPartData(string partKey, TextBlock statusLabel = null)
        {
            if (string.IsNullOrEmpty(partKey))
            {
                return;
            }

            // Saved info is read before anything is cleared; it is used both to decide whether
            // there is anything to reset and as one of the reset targets.
            PartSelectionInfo info = GetPartSelectionInfo(partKey);
            List<string> affectedKeys = new List<string>();
            // Collects every key in the three dictionaries that matches partKey ignoring case. For
            // example, "singledoor_leaf" and "SingleDoor_Leaf" would both be cleared.
            foreach (string key in selectedEntitiesByPart.Keys)
            {
                if (string.Equals(key, partKey, StringComparison.OrdinalIgnoreCase) && !affectedKeys.Contains(key)) affectedKeys.Add(key);
            }
            foreach (string key in selectedTopBendingEntitiesByPart.Keys)
            {
                if (string.Equals(key, partKey, StringComparison.OrdinalIgnoreCase) && !affectedKeys.Contains(key)) affectedKeys.Add(key);
            }
            foreach (string key in selectedSideBendingEntitiesByPart.Keys)
            {
                if (string.Equals(key, partKey, StringComparison.OrdinalIgnoreCase) && !affectedKeys.Contains(key)) affectedKeys.Add(key);
            }
            // partKey itself is always included, even if no dictionary holds it. The later steps
            // therefore guard each lookup with ContainsKey.
            if (!affectedKeys.Contains(partKey)) affectedKeys.Add(partKey);

            bool hasEntities = false;
            foreach (string key in affectedKeys)
            {
                if ((selectedEntitiesByPart.ContainsKey(key) && selectedEntitiesByPart[key].Count > 0) ||
                    (selectedTopBendingEntitiesByPart.ContainsKey(key) && selectedTopBendingEntitiesByPart[key].Count > 0) ||
                    (selectedSideBendingEntitiesByPart.ContainsKey(key) && selectedSideBendingEntitiesByPart[key].Count > 0))
                {
                    hasEntities = true;
                    break;
                }
            }
            // A direction, side, centre or leaf-face line index of -1 means unset. Any other
            // value, the selected flag, or any non-empty index list counts as trained data.
            bool hasMetadata = info != null && (info.IsSelected ||
                (info.SelectedIndices != null && info.SelectedIndices.Count > 0) ||
                (info.TopBendingIndices != null && info.TopBendingIndices.Count > 0) ||
                (info.SideBendingIndices != null && info.SideBendingIndices.Count > 0) ||
                (info.TopDirectionLineIndex != -1 || info.SideDirectionLineIndex != -1 || info.BottomSideLineIndex != -1 || info.CenterLineIndex != -1 || info.SideViewLeafFaceLineIndex != -1));

            // If there is nothing to reset, the method returns without showing the confirmation
            // dialog.
            if (!hasEntities && !hasMetadata)
            {
                return; // Already empty
            }

            MessageBoxResult confirmResult = MessageBox.Show(
                "Are you sure you want to reset all trained data for '" + partKey + "'?",
                "Reset Part Training",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            // Any answer other than Yes leaves all data untouched.
            if (confirmResult != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (string key in affectedKeys)
            {
                if (selectedEntitiesByPart.ContainsKey(key)) selectedEntitiesByPart[key].Clear();
                if (selectedTopBendingEntitiesByPart.ContainsKey(key)) selectedTopBendingEntitiesByPart[key].Clear();
                if (selectedSideBendingEntitiesByPart.ContainsKey(key)) selectedSideBendingEntitiesByPart[key].Clear();
            }

            // Custom parts whose name matches partKey ignoring case have their own SelectionInfo
            // reset with the same field values that info receives below.
            if (currentModel != null && currentModel.CustomParts != null)
            {
                foreach (DoorModelDesign.CustomPartDesign cp in currentModel.CustomParts)
                {
                    if (string.Equals(cp.PartName, partKey, StringComparison.OrdinalIgnoreCase))
                    {
                        if (cp.SelectionInfo != null)
                        {
                            cp.SelectionInfo.IsSelected = false;
                            cp.SelectionInfo.Width = 0;
                            cp.SelectionInfo.Height = 0;
                            cp.SelectionInfo.EntityCount = 0;
                            cp.SelectionInfo.Details = "Not Trained";
                            if (cp.SelectionInfo.SelectedIndices != null) cp.SelectionInfo.SelectedIndices.Clear();
                            if (cp.SelectionInfo.TopBendingIndices != null) cp.SelectionInfo.TopBendingIndices.Clear();
                            if (cp.SelectionInfo.SideBendingIndices != null) cp.SelectionInfo.SideBendingIndices.Clear();
                            cp.SelectionInfo.TopDirectionLineIndex = -1;
                            cp.SelectionInfo.SideDirectionLineIndex = -1;
                            cp.SelectionInfo.BottomSideLineIndex = -1;
                            cp.SelectionInfo.CenterLineIndex = -1;
                            cp.SelectionInfo.SideViewLeafFaceLineIndex = -1;
                            cp.SelectionInfo.OriginX = 0;
                            cp.SelectionInfo.OriginY = 0;
                            cp.SelectionInfo.CenterX = 0;
                            cp.SelectionInfo.CenterY = 0;
                            cp.SelectionInfo.ThicknessConfirmed = false;
                            cp.SelectionInfo.MaterialThickness = 0;
                            cp.SelectionInfo.DirectionsConfirmed = false;
                            cp.SelectionInfo.EnableDynamicHoleArray = false;
                        }
                    }
                }
            }

            // Dimensions, counts, index lists, line indices, origin, centre, thickness and flags
            // return to the untrained state used elsewhere: zero, empty, -1 or false.
            if (info != null)
            {
                info.IsSelected = false;
                info.Width = 0;
                info.Height = 0;
                info.EntityCount = 0;
                info.Details = "Not Trained";
                if (info.SelectedIndices != null) info.SelectedIndices.Clear();
                if (info.TopBendingIndices != null) info.TopBendingIndices.Clear();
                if (info.SideBendingIndices != null) info.SideBendingIndices.Clear();
                info.TopDirectionLineIndex = -1;
                info.SideDirectionLineIndex = -1;
                info.BottomSideLineIndex = -1;
                info.CenterLineIndex = -1;
                info.SideViewLeafFaceLineIndex = -1;
                info.OriginX = 0;
                info.OriginY = 0;
                info.CenterX = 0;
                info.CenterY = 0;
                info.ThicknessConfirmed = false;
                info.MaterialThickness = 0;
                info.DirectionsConfirmed = false;
                info.EnableDynamicHoleArray = false;
            }

            // A caller-supplied label wins; otherwise the part's own label is looked up, and when
            // none exists the status text is left alone.
            if (statusLabel == null)
            {
                statusLabel = GetStatusLabelForPart(partKey);
            }
            if (statusLabel != null)
            {
                statusLabel.Text = "Not Trained";
                statusLabel.Foreground = System.Windows.Media.Brushes.DarkGray;
            }

            // Marking mode ends when the active target matches partKey or any collected key,
            // ignoring case. This stops further clicks from being assigned to the part that was
            // just reset.
            bool clearSelection = string.Equals(activeMarkingTarget, partKey, StringComparison.OrdinalIgnoreCase);
            if (!clearSelection)
            {
                foreach (string key in affectedKeys)
                {
                    if (string.Equals(activeMarkingTarget, key, StringComparison.OrdinalIgnoreCase))
                    {
                        clearSelection = true;
                        break;
                    }
                }
            }

            if (clearSelection)
            {
                // The mode returns to "Part", and the training, direction, thickness, centre and
                // hole-array panels are hidden, each only if it exists.
                activeMarkingTarget = null;
                activeSelectionMode = "Part";
                if (borderTrainingProcedure != null) borderTrainingProcedure.Visibility = Visibility.Collapsed;
                if (chkDirectionsConfirmed != null)
                {
                    chkDirectionsConfirmed.IsEnabled = false;
                    chkDirectionsConfirmed.IsChecked = false;
                }
                if (borderDirectionPrompt != null) borderDirectionPrompt.Visibility = Visibility.Collapsed;
                if (borderThicknessCell != null) borderThicknessCell.Visibility = Visibility.Collapsed;
                if (borderCenter != null) borderCenter.Visibility = Visibility.Collapsed;
                if (borderDynamicHoleArray != null) borderDynamicHoleArray.Visibility = Visibility.Collapsed;
                if (lblInstruction != null)
                {
                    lblInstruction.Text = "Select a part on the left to begin training";
                    lblInstruction.Foreground = System.Windows.Media.Brushes.DarkGray;
                }
                ResetButtonStyles();
            }

            // The owner map must be rebuilt from the emptied lists before colours are refreshed,
            // because colours are derived from the part that owns each entity.
            RebuildEntityPartMap();
            RefreshAllEntityColors();
            UpdateDoorModelStatusLabels();
        }

        /// <summary>
        /// Picks the part keys of one door type from doorTypeName. The match is case-sensitive and
        /// "Single" is tested first, so a name containing both words resets the single-door parts.
        /// Any name with neither word resets the leaf-and-half parts. A null name throws.
        /// </summary>
        private void ResetShopDrawingDoorModelData(string doorTypeName)
        {
            bool hasData = false;
            List<string> partKeys = new List<string>();
            if (doorTypeName.Contains("Single"))
            {
                partKeys.AddRange(new string[] {
                    "SingleDoor_Ground",
                    "SingleDoor_Frame",
                    "SingleDoor_Leaf"
                });
            }
            else if (doorTypeName.Contains("Double"))
            {
                partKeys.AddRange(new string[] {
                    "DoubleDoor_Ground",
                    "DoubleDoor_Frame",
                    "DoubleDoor_ActiveLeaf",
                    "DoubleDoor_InactiveLeaf"
                });
            }
            else
            {
                partKeys.AddRange(new string[] {
                    "LeafAndHalf_Ground",
                    "LeafAndHalf_Frame",
                    "LeafAndHalf_ActiveLeaf",
                    "LeafAndHalf_InactiveLeaf"
                });
            }

            // The method goes on if any part of the type has the selected flag, a saved index, or
            // a non-empty entity list. Direction and side line indices are not part of this check.
            foreach (string key in partKeys)
            {
                PartSelectionInfo info = GetPartSelectionInfo(key);
                if ((info != null && (info.IsSelected || (info.SelectedIndices != null && info.SelectedIndices.Count > 0) || (info.TopBendingIndices != null && info.TopBendingIndices.Count > 0) || (info.SideBendingIndices != null && info.SideBendingIndices.Count > 0))) ||
                    (selectedEntitiesByPart.ContainsKey(key) && selectedEntitiesByPart[key].Count > 0) ||
                    (selectedTopBendingEntitiesByPart.ContainsKey(key) && selectedTopBendingEntitiesByPart[key].Count > 0) ||
                    (selectedSideBendingEntitiesByPart.ContainsKey(key) && selectedSideBendingEntitiesByPart[key].Count > 0))
                {
                    hasData = true;
                    break;
                }
            }

            // With no data, the method returns without showing the confirmation dialog.
            if (!hasData)
            {
                return;
            }

            MessageBoxResult confirmResult = MessageBox.Show(
                "Are you sure you want to reset all trained data for " + doorTypeName + "?",
                "Reset Door Model Training",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            if (confirmResult != MessageBoxResult.Yes)
            {
                return;
            }

            // Reset associated parts
            bool clearedSelection = false;
            // Lists are matched by exact key here, with no case-insensitive search as in
            // ResetPartData.
            foreach (string key in partKeys)
            {
                if (selectedEntitiesByPart.ContainsKey(key))
                {
                    selectedEntitiesByPart[key].Clear();
                }
                if (selectedTopBendingEntitiesByPart.ContainsKey(key))
                {
                    selectedTopBendingEntitiesByPart[key].Clear();
                }
                if (selectedSideBendingEntitiesByPart.ContainsKey(key))
                {
                    selectedSideBendingEntitiesByPart[key].Clear();
                }

                PartSelectionInfo info = GetPartSelectionInfo(key);
                // This reset sets only the fields listed below. Origin, centre, material
                // thickness, the hole-array flag and custom parts keep their values.
                if (info != null)
                {
                    info.IsSelected = false;
                    info.Width = 0;
                    info.Height = 0;
                    info.EntityCount = 0;
                    info.Details = "Not Trained";
                    if (info.SelectedIndices != null) info.SelectedIndices.Clear();
                    if (info.TopBendingIndices != null) info.TopBendingIndices.Clear();
                    if (info.SideBendingIndices != null) info.SideBendingIndices.Clear();
                    info.TopDirectionLineIndex = -1;
                    info.SideDirectionLineIndex = -1;
                    info.BottomSideLineIndex = -1;
                    info.CenterLineIndex = -1;
                    info.SideViewLeafFaceLineIndex = -1;
                    info.DirectionsConfirmed = false;
                    info.ThicknessConfirmed = false;
                }

                // The comparison ignores case; the marking target is dropped only when it belongs
                // to this door type.
                if (string.Equals(activeMarkingTarget, key, StringComparison.OrdinalIgnoreCase))
                {
                    activeMarkingTarget = null;
                    clearedSelection = true;
                }
            }

            // When marking ended, only the mode, the training panel and the button styles are
            // reset. The instruction text and the other panels stay as they were.
            if (clearedSelection)
            {
                activeSelectionMode = "Part";
                if (borderTrainingProcedure != null) borderTrainingProcedure.Visibility = Visibility.Collapsed;
                ResetButtonStyles();
            }

            // The map is rebuilt before colours are refreshed, so that lines of the reset parts
            // lose their part colour.
            RebuildEntityPartMap();
            RefreshAllEntityColors();
            UpdateDoorModelStatusLabels();
        }

        /// <summary>
        /// Clears the one list the user is marking now: top bends in "TopBend" mode, side bends in
        /// "SideBend" mode, and the part's body lines in any other mode. Saved info is not changed
        /// here.
        /// </summary>
        private void ClearActivePartSelection()
        {
            if (string.IsNullOrEmpty(activeMarkingTarget))
            {
                return;
            }

            // The body list is read first in every mode, so the active target must be a key of all
            // three dictionaries or this line throws.
            List<DxfEntity> targetList = selectedEntitiesByPart[activeMarkingTarget];
            if (activeSelectionMode == "TopBend")
            {
                targetList = selectedTopBendingEntitiesByPart[activeMarkingTarget];
            }
            else if (activeSelectionMode == "SideBend")
            {
                targetList = selectedSideBendingEntitiesByPart[activeMarkingTarget];
            }

            // An empty list returns early, so the map and lookups are not rebuilt for nothing.
            if (targetList.Count == 0)
            {
                return;
            }

            targetList.Clear();

            RebuildEntityPartMap();
            InvalidateFastLookups();

            TextBlock statusLabel = GetStatusLabelForPart(activeMarkingTarget);
            if (statusLabel != null)
            {
                // The size and status are recalculated from what remains in the part's other
                // lists.
                RecalculatePartBoundingBox(activeMarkingTarget, statusLabel);
            }
        }

        /// <summary>
        /// Rebuilds the entity-to-part map from all three dictionaries. Body lists are read first,
        /// then top bends, then side bends, and a later write replaces an earlier one. An entity in
        /// A's body and B's side-bend list therefore maps to B. Entities are matched as the
        /// dictionary compares them.
        /// </summary>
        private void RebuildEntityPartMap()
        {
            entityToPartMap.Clear();
            foreach (var kvp in selectedEntitiesByPart)
            {
                foreach (DxfEntity entity in kvp.Value)
                {
                    entityToPartMap[entity] = kvp.Key;
                }
            }
            foreach (var kvp in selectedTopBendingEntitiesByPart)
            {
                foreach (DxfEntity entity in kvp.Value)
                {
                    entityToPartMap[entity] = kvp.Key;
                }
            }
            foreach (var kvp in selectedSideBendingEntitiesByPart)
            {
                foreach (DxfEntity entity in kvp.Value)
                {
                    entityToPartMap[entity] = kvp.Key;
                }
            }
        }

        /// <summary>
        /// Returns the owning part key, or null for an entity in no list. This relies on the map
        /// having been rebuilt after the last change to the lists.
        /// </summary>
        private string GetPartForEntity(DxfEntity entity)
        {
            string part;
            if (entityToPartMap.TryGetValue(entity, out part))
            {
                return part;
            }
            return null;
        }

        /// <summary>
        /// Whatever entity or index is passed, this invalidates all fast lookups at once.
        /// </summary>
        private void RefreshEntityColor(DxfEntity entity, int entityIdx)
        {
            InvalidateFastLookups();
        }

        private void RefreshEntityColor(DxfEntity entity)
        {
            InvalidateFastLookups();
        }

        /// <summary>
        /// Like the colour refresh, this only invalidates the shared lookups.
        /// </summary>
        private void UpdateShapeStrokeThicknesses()
        {
            InvalidateFastLookups();
        }

        /// <summary>
        /// Lines with no part get one fixed colour, lines of the active marking target a second,
        /// and lines of every other part a third. The active check uses case-sensitive ==, unlike
        /// the resets, so a key differing only in case gets the shared colour. Each call creates a
        /// new brush.
        /// </summary>
        private System.Windows.Media.Brush GetColorForPart(string partKey)
        {
            if (partKey == null) return new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)226, (byte)232, (byte)240));
            if (partKey == activeMarkingTarget) return new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)34, (byte)197, (byte)94));
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)234, (byte)179, (byte)8));
        }
    }
}
