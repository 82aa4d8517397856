/*
 * Handles clicks on drawing entities while training door part templates. A click either adds the
 * entity to the active part's main, top-bend or side-bend list, or records it as a reference line
 * (top, side, bottom, leaf-face or center) by its position in dxfEntities. After each assignment,
 * RebuildEntityPartMap and the color refresh redraw the entity, and RecalculatePartBoundingBox
 * turns the part's lists into width, height, origin, details and saved indices on its
 * PartSelectionInfo. activeMarkingTarget and activeSelectionMode are shared state:
 * ToggleEntitySelection reads them and UpdateSelectionMode advances them, so confirming one
 * reference line moves the user to the next step. The remaining handlers store DXF/DWG paths, keep
 * the stretch checkboxes consistent, and open or reset the add-part popup.
 */
namespace SmartDoorManagementSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using static SmartDoorManagementSystem.TestRunner;
    using SmartDoorManagementSystem.Services;

    /// <summary>
    /// DoorModelTrainingWindow - Configures the geometric selection rules for door panel and frame components.
    /// </summary>
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Routes one clicked entity according to the active part and selection mode. Every branch
        /// returns early, so each click makes exactly one kind of assignment.
        /// </summary>
        private void ToggleEntitySelection(DxfEntity entity)
        {
            // An empty target means no sidebar part is active, so no list or reference line could
            // receive the click.
            if (string.IsNullOrEmpty(activeMarkingTarget))
            {
                MessageBox.Show("Please select a target part to train from the sidebar (e.g. 'Select Cover Skin' or 'Select Frame Left') before clicking lines to select them.", "No Part Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The reference-line branches further down run only when this is non-null. When it is
            // null, the click falls through to plain list assignment at the end.
            TestRunner.PartSelectionInfo partSettings = GetPartSelectionInfo(activeMarkingTarget);

            // Hardware parts skip the thickness check and the confirmation dialogs. Clicking a
            // reference line toggles it directly and advances the mode without asking.
            if (activeMarkingTarget.StartsWith("Hardware: "))
            {
                // Reference lines are stored as positions in dxfEntities, so they stay meaningful
                // only while that list keeps its order. An entity not in the list gives -1, and
                // the click then only triggers the redraw below.
                int idx = dxfEntities.IndexOf(entity);
                if (idx >= 0)
                {
                    // Shop drawing hardware runs two chains: BottomSide, then SideDirection, then
                    // Part; and TopDirection, then TopBend.
                    if (isShopDrawingDoorModel)
                    {
                        if (this.activeSelectionMode == "BottomSide")
                        {
                            // Clicking the line already stored clears it to -1 and leaves the mode
                            // unchanged. For example, if 12 is stored and entity 12 is clicked,
                            // the index becomes -1. Any other line replaces the stored one and
                            // moves to the next mode.
                            partSettings.BottomSideLineIndex = partSettings.BottomSideLineIndex == idx ? -1 : idx;
                            if (partSettings.BottomSideLineIndex != -1)
                            {
                                UpdateSelectionMode("SideDirection");
                            }
                        }
                        else if (this.activeSelectionMode == "SideDirection")
                        {
                            partSettings.SideDirectionLineIndex = partSettings.SideDirectionLineIndex == idx ? -1 : idx;
                            if (partSettings.SideDirectionLineIndex != -1)
                            {
                                UpdateSelectionMode("Part");
                            }
                        }
                        else if (this.activeSelectionMode == "TopDirection")
                        {
                            // Confirming the top direction goes straight to TopBend, and
                            // SideViewLeafFace likewise leads to SideBend, so each bend list
                            // follows its own reference line.
                            partSettings.TopDirectionLineIndex = partSettings.TopDirectionLineIndex == idx ? -1 : idx;
                            if (partSettings.TopDirectionLineIndex != -1)
                            {
                                UpdateSelectionMode("TopBend");
                            }
                        }
                        else if (this.activeSelectionMode == "SideViewLeafFace")
                        {
                            partSettings.SideViewLeafFaceLineIndex = partSettings.SideViewLeafFaceLineIndex == idx ? -1 : idx;
                            if (partSettings.SideViewLeafFaceLineIndex != -1)
                            {
                                UpdateSelectionMode("SideBend");
                            }
                        }
                        else if (this.activeSelectionMode == "Part" || this.activeSelectionMode == "TopBend" || this.activeSelectionMode == "SideBend")
                        {
                            // Main selections go to selectedEntitiesByPart, while TopBend and
                            // SideBend redirect to the bending dictionaries for the same part.
                            List<DxfEntity> targetList = selectedEntitiesByPart[activeMarkingTarget];
                            if (this.activeSelectionMode == "TopBend") targetList = selectedTopBendingEntitiesByPart[activeMarkingTarget];
                            else if (this.activeSelectionMode == "SideBend") targetList = selectedSideBendingEntitiesByPart[activeMarkingTarget];

                            // A second click on an entity already in this list removes it, which
                            // makes the click a toggle.
                            if (targetList.Contains(entity))
                            {
                                targetList.Remove(entity);
                            }
                            else
                            {
                                // The keys are copied first, and the entity is removed from every
                                // part and every category before being added, so each entity sits
                                // in at most one list. The indexers assume all three dictionaries
                                // hold the same part keys; a missing key throws
                                // KeyNotFoundException.
                                var partKeys = new List<string>(selectedEntitiesByPart.Keys);
                                foreach (var key in partKeys)
                                {
                                    if (selectedEntitiesByPart[key].Contains(entity)) selectedEntitiesByPart[key].Remove(entity);
                                    if (selectedTopBendingEntitiesByPart[key].Contains(entity)) selectedTopBendingEntitiesByPart[key].Remove(entity);
                                    if (selectedSideBendingEntitiesByPart[key].Contains(entity)) selectedSideBendingEntitiesByPart[key].Remove(entity);
                                }
                                targetList.Add(entity);
                            }
                        }
                    }
                    else if (this.activeSelectionMode == "TopDirection")
                    {
                        // Other hardware models use a single chain: TopDirection, then
                        // SideDirection, then BottomSide, then Part. The toggle rule is the same
                        // as above.
                        partSettings.TopDirectionLineIndex = partSettings.TopDirectionLineIndex == idx ? -1 : idx;
                        if (partSettings.TopDirectionLineIndex != -1)
                        {
                            UpdateSelectionMode("SideDirection");
                        }
                    }
                    else if (this.activeSelectionMode == "SideDirection")
                    {
                        partSettings.SideDirectionLineIndex = partSettings.SideDirectionLineIndex == idx ? -1 : idx;
                        if (partSettings.SideDirectionLineIndex != -1)
                        {
                            UpdateSelectionMode("BottomSide");
                        }
                    }
                    else if (this.activeSelectionMode == "BottomSide")
                    {
                        partSettings.BottomSideLineIndex = partSettings.BottomSideLineIndex == idx ? -1 : idx;
                        if (partSettings.BottomSideLineIndex != -1)
                        {
                            UpdateSelectionMode("Part");
                        }
                    }
                    else if (this.activeSelectionMode == "Part" || this.activeSelectionMode == "TopBend" || this.activeSelectionMode == "SideBend")
                    {
                        // Uses the same list routing and exclusivity as the shop drawing branch.
                        // This path refreshes only the part map and colors, with no bounding-box
                        // recalculation.
                        List<DxfEntity> targetList = selectedEntitiesByPart[activeMarkingTarget];
                        if (this.activeSelectionMode == "TopBend") targetList = selectedTopBendingEntitiesByPart[activeMarkingTarget];
                        else if (this.activeSelectionMode == "SideBend") targetList = selectedSideBendingEntitiesByPart[activeMarkingTarget];

                        if (targetList.Contains(entity))
                        {
                            targetList.Remove(entity);
                        }
                        else
                        {
                            GetStatusLabelForPart(activeMarkingTarget);
                            
                            var partKeys = new List<string>(selectedEntitiesByPart.Keys);
                            foreach (var key in partKeys)
                            {
                                if (selectedEntitiesByPart[key].Contains(entity)) selectedEntitiesByPart[key].Remove(entity);
                                if (selectedTopBendingEntitiesByPart[key].Contains(entity)) selectedTopBendingEntitiesByPart[key].Remove(entity);
                                if (selectedSideBendingEntitiesByPart[key].Contains(entity)) selectedSideBendingEntitiesByPart[key].Remove(entity);
                            }
                            targetList.Add(entity);
                        }
                    }
                }
                
                // The map is rebuilt before recoloring so the colors match the lists just changed.
                // This path recolors every entity, not only the clicked one.
                RebuildEntityPartMap();
                RefreshAllEntityColors();
                return;
            }

            // PREVENTION: Thickness must be entered and locked before any selection.
            if (partSettings != null && !partSettings.ThicknessConfirmed && (this.activeSelectionMode == "Part" || this.activeSelectionMode == "CenterLine"))
            {
                // Only Part and CenterLine clicks are blocked here. Direction lines and bending
                // selections can still be picked before thickness is confirmed.
                MessageBox.Show("Please confirm the Material Thickness for " + activeMarkingTarget + " in the thickness cell overlay (top-left of canvas) before selecting geometry.", "Confirm Thickness First", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Top and side direction lines must be different entities. The choice is confirmed in
            // a dialog, and Cancel leaves both the index and the mode unchanged.
            if (partSettings != null && this.activeSelectionMode == "TopDirection")
            {
                int idx = dxfEntities.IndexOf(entity);
                if (idx >= 0)
                {
                    if (partSettings.SideDirectionLineIndex == idx)
                    {
                        MessageBox.Show("The top direction line cannot be the same as the side direction line. Please select a different line.", "Selection Conflict", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    MessageBoxResult mr = MessageBox.Show("Set this drawing element as the TOP direction line for " + activeMarkingTarget + "?",
                        "Confirm TOP Direction", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (mr == MessageBoxResult.OK)
                    {
                        partSettings.TopDirectionLineIndex = idx;
                        // DirectionsConfirmed is set only once both direction lines are known. If
                        // thickness is still unconfirmed at that point, the thickness cell gets a
                        // highlighted 2-pixel border to point the user there next.
                        if (partSettings.TopDirectionLineIndex != -1 && partSettings.SideDirectionLineIndex != -1)
                        {
                            partSettings.DirectionsConfirmed = true;
                            this.chkDirectionsConfirmed.IsChecked = true;
                            if (!partSettings.ThicknessConfirmed)
                            {
                                borderThicknessCell.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                                borderThicknessCell.BorderThickness = new Thickness(2);
                            }
                        }
                        // Called after each confirmed reference-line change, before the prompt
                        // text and mode are updated, in the same order as the side and center
                        // branches.
                        this.InvalidateFastLookups();
                        UpdateDirectionPromptText(partSettings);
                        // The mode moves to whichever direction is still missing, or to Part once
                        // both are set.
                        if (partSettings.SideDirectionLineIndex == -1)
                        {
                            UpdateSelectionMode("SideDirection");
                        }
                        else
                        {
                            UpdateSelectionMode("Part");
                        }
                    }
                }
                return;
            }

            // Mirrors the top-direction branch: the side line may not equal the top line, and once
            // both are set the part moves on to Part selection.
            if (partSettings != null && this.activeSelectionMode == "SideDirection")
            {
                int idx = dxfEntities.IndexOf(entity);
                if (idx >= 0)
                {
                    if (partSettings.TopDirectionLineIndex == idx)
                    {
                        MessageBox.Show("The side direction line cannot be the same as the top direction line. Please select a different line.", "Selection Conflict", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    MessageBoxResult mr = MessageBox.Show("Set this drawing element as the SIDE direction line for " + activeMarkingTarget + "?",
                        "Confirm SIDE Direction", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (mr == MessageBoxResult.OK)
                    {
                        partSettings.SideDirectionLineIndex = idx;
                        if (partSettings.TopDirectionLineIndex != -1 && partSettings.SideDirectionLineIndex != -1)
                        {
                            partSettings.DirectionsConfirmed = true;
                            this.chkDirectionsConfirmed.IsChecked = true;
                            if (!partSettings.ThicknessConfirmed)
                            {
                                borderThicknessCell.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                                borderThicknessCell.BorderThickness = new Thickness(2);
                            }
                        }
                        this.InvalidateFastLookups();
                        UpdateDirectionPromptText(partSettings);
                        if (partSettings.TopDirectionLineIndex == -1)
                        {
                            UpdateSelectionMode("TopDirection");
                        }
                        else
                        {
                            UpdateSelectionMode("Part");
                        }
                    }
                }
                return;
            }

            // The center width line must differ from both direction lines, and confirming it
            // always returns to Part mode. Unlike the direction lines, it does not touch
            // DirectionsConfirmed.
            if (partSettings != null && this.activeSelectionMode == "CenterLine")
            {
                int idx = dxfEntities.IndexOf(entity);
                if (idx >= 0)
                {
                    if (partSettings.TopDirectionLineIndex == idx || partSettings.SideDirectionLineIndex == idx)
                    {
                        MessageBox.Show("The center line cannot be the same as the top or side direction lines. Please select a different line.", "Selection Conflict", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    MessageBoxResult mr = MessageBox.Show("Set this drawing element as the CENTER width line for " + activeMarkingTarget + "?",
                        "Confirm CENTER Width Line", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (mr == MessageBoxResult.OK)
                    {
                        partSettings.CenterLineIndex = idx;
                        if (this.chkCenterConfirmed != null) this.chkCenterConfirmed.IsChecked = true;
                        this.InvalidateFastLookups();
                        UpdateDirectionPromptText(partSettings);
                        UpdateSelectionMode("Part");
                    }
                }
                return;
            }

            // Generic path for Part, TopBend and SideBend clicks, and for any mode with no
            // reference-line branch. It toggles the entity in the chosen list of the active part.
            List<DxfEntity> targetCollection = selectedEntitiesByPart[activeMarkingTarget];
            if (this.activeSelectionMode == "TopBend") targetCollection = selectedTopBendingEntitiesByPart[activeMarkingTarget];
            else if (this.activeSelectionMode == "SideBend") targetCollection = selectedSideBendingEntitiesByPart[activeMarkingTarget];

            if (targetCollection.Contains(entity))
            {
                targetCollection.Remove(entity);
            }
            else
            {
                // Taking an entity from another part recalculates that part's box and label
                // immediately, so its dimensions stop including the moved entity.
                var partKeys = new List<string>(selectedEntitiesByPart.Keys);
                foreach (var key in partKeys)
                {
                    if (selectedEntitiesByPart[key].Contains(entity))
                    {
                        selectedEntitiesByPart[key].Remove(entity);
                        TextBlock partLabel = GetStatusLabelForPart(key);
                        if (partLabel != null) RecalculatePartBoundingBox(key, partLabel);
                    }
                    if (selectedTopBendingEntitiesByPart[key].Contains(entity))
                    {
                        selectedTopBendingEntitiesByPart[key].Remove(entity);
                        TextBlock partLabel = GetStatusLabelForPart(key);
                        if (partLabel != null) RecalculatePartBoundingBox(key, partLabel);
                    }
                    if (selectedSideBendingEntitiesByPart[key].Contains(entity))
                    {
                        selectedSideBendingEntitiesByPart[key].Remove(entity);
                        TextBlock partLabel = GetStatusLabelForPart(key);
                        if (partLabel != null) RecalculatePartBoundingBox(key, partLabel);
                    }
                }
                targetCollection.Add(entity);
            }

            RebuildEntityPartMap();
            // Only the clicked entity is recolored here. The active part's bounding box and label
            // are then refreshed from its updated lists.
            RefreshEntityColor(entity);

            TextBlock statusLabel = GetStatusLabelForPart(activeMarkingTarget);
            if (statusLabel != null) RecalculatePartBoundingBox(activeMarkingTarget, statusLabel);
        }

        /// <summary>
        /// Derives a part's trained state from its three entity lists. It writes Width, Height,
        /// Details, EntityCount and the saved index lists on PartSelectionInfo, and updates
        /// statusLabel, which may be null.
        /// </summary>
        private void RecalculatePartBoundingBox(string partKey, TextBlock statusLabel)
        {
            int count = selectedEntitiesByPart[partKey].Count;
            int topCount = selectedTopBendingEntitiesByPart[partKey].Count;
            int sideCount = selectedSideBendingEntitiesByPart[partKey].Count;
            // totalCount decides whether the part is empty and becomes EntityCount. The bounding
            // box below uses only the main list.
            int totalCount = count + topCount + sideCount;

            TestRunner.PartSelectionInfo partSettings = GetPartSelectionInfo(partKey);
            bool isLayout = partKey.StartsWith("Layout_");

            // With no entities selected, a part still marked IsSelected with Details other than
            // "Not Trained" keeps its text and data unchanged. Otherwise all dimensions, details
            // and index lists reset.
            if (totalCount == 0)
            {
                if (partSettings != null && partSettings.IsSelected && !string.IsNullOrEmpty(partSettings.Details) && partSettings.Details != "Not Trained")
                {
                    if (statusLabel != null)
                    {
                        statusLabel.Text = partSettings.Details;
                        statusLabel.Foreground = Brushes.LightGreen;
                    }
                }
                else
                {
                    if (statusLabel != null)
                    {
                        statusLabel.Text = "Not Trained";
                        statusLabel.Foreground = Brushes.DarkGray;
                    }
                    
                    if (partSettings != null)
                    {
                        partSettings.IsSelected = false;
                        partSettings.Width = 0;
                        partSettings.Height = 0;
                        partSettings.EntityCount = 0;
                        partSettings.Details = "Not Trained";
                        partSettings.SelectedIndices.Clear();
                        partSettings.TopBendingIndices.Clear();
                        partSettings.SideBendingIndices.Clear();
                        
                        // Specific check for layout: Outer Boundary reset
                        if (isLayout)
                        {
                            partSettings.OriginX = 0;
                            partSettings.OriginY = 0;
                            partSettings.CenterX = 0;
                            partSettings.CenterY = 0;
                        }
                    }
                }
                return;
            }

            // Calculate bounding box
            double minX = double.MaxValue, minY = double.MaxValue;
            // Starting from MaxValue and MinValue lets the first point set both bounds. Bending
            // entities, and entity types other than lines, polylines, circles and arcs, do not
            // affect the box.
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var ent in selectedEntitiesByPart[partKey])
            {
                if (ent.Type == "LINE" || ent.Type == "LWPOLYLINE")
                {
                    foreach (var pt in ent.Points)
                    {
                        minX = Math.Min(minX, pt.X);
                        minY = Math.Min(minY, pt.Y);
                        maxX = Math.Max(maxX, pt.X);
                        maxY = Math.Max(maxY, pt.Y);
                    }
                }
                else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                {
                    // Arcs contribute their full circle's extent, so the box can be larger than
                    // the drawn arc. For example, center (100,50) with radius 20 spans x from 80
                    // to 120 and y from 30 to 70.
                    minX = Math.Min(minX, ent.CenterX - ent.Radius);
                    minY = Math.Min(minY, ent.CenterY - ent.Radius);
                    maxX = Math.Max(maxX, ent.CenterX + ent.Radius);
                    maxY = Math.Max(maxY, ent.CenterY + ent.Radius);
                }
            }

            // If no main entity contributed (only bending entities or other types), min stays
            // above max and both sizes fall back to 0.
            double width = maxX >= minX ? maxX - minX : 0;
            double height = maxY >= minY ? maxY - minY : 0;

            if (partSettings != null)
            {
                // Special handling for Layout/Outer Boundary: Must select all 4 lines to be considered "Selected"
                if (isLayout)
                {
                    // Layout parts need at least four main entities, counted without checking that
                    // they form a rectangle. In Specification mode the dimensions are still
                    // recorded, but IsSelected is left as it was.
                    bool isSpec = currentModel != null && string.Equals(currentModel.DoorLeafType, "Specification", StringComparison.OrdinalIgnoreCase);
                    if (count >= 4)
                    {
                        // Only auto-select layout if NOT in Specification mode.
                        // Coordinates and dimensions are recorded either way.
                        if (!isSpec)
                        {
                            partSettings.IsSelected = true;
                        }
                        partSettings.Width = Math.Round(width, 1);
                        partSettings.Height = Math.Round(height, 1);
                        partSettings.OriginX = Math.Round(minX, 1);
                        partSettings.OriginY = Math.Round(minY, 1);
                        // The center is the midpoint of the box. For example, lines spanning (0,0)
                        // to (900,2100) give Width 900, Height 2100, Origin (0,0) and Center
                        // (450,1050).
                        partSettings.CenterX = Math.Round(minX + width / 2.0, 1);
                        partSettings.CenterY = Math.Round(minY + height / 2.0, 1);
                        partSettings.Details = string.Format("Trained (Origin: {0:F0}, {1:F0})", partSettings.OriginX, partSettings.OriginY);
                    }
                    else
                    {
                        partSettings.IsSelected = false;
                        partSettings.Width = 0;
                        partSettings.Height = 0;
                        partSettings.OriginX = 0;
                        partSettings.OriginY = 0;
                        partSettings.CenterX = 0;
                        partSettings.CenterY = 0;
                        // With fewer than four lines, all geometry resets and the details show
                        // progress; two lines show "(2/4)".
                        partSettings.Details = string.Format("Training: Select outer 4 lines ({0}/4)", count);
                    }
                }
                else
                {
                    // Non-layout parts count as trained with any entity, even a bending-only
                    // selection with zero size. Width and Height are rounded to 0.1 while Details
                    // uses F0, so 899.96 is stored as 900.0 and shown as 900.
                    partSettings.IsSelected = true;
                    partSettings.Width = Math.Round(width, 1);
                    partSettings.Height = Math.Round(height, 1);
                    partSettings.Details = string.Format("Trained: {0:F0}x{1:F0} mm (Part: {2}, Top: {3}, Side: {4})", width, height, count, topCount, sideCount);
                }
                
                partSettings.EntityCount = totalCount;
                
                // The index lists are replaced with new instances rather than cleared, so a
                // reference taken before this call keeps the old contents. An entity missing from
                // dxfEntities is saved as -1.
                partSettings.SelectedIndices = new List<int>();
                foreach(var ent in selectedEntitiesByPart[partKey])
                {
                    partSettings.SelectedIndices.Add(dxfEntities.IndexOf(ent));
                }
                
                partSettings.TopBendingIndices = new List<int>();
                foreach(var ent in selectedTopBendingEntitiesByPart[partKey])
                {
                    partSettings.TopBendingIndices.Add(dxfEntities.IndexOf(ent));
                }
                
                partSettings.SideBendingIndices = new List<int>();
                foreach(var ent in selectedSideBendingEntitiesByPart[partKey])
                {
                    partSettings.SideBendingIndices.Add(dxfEntities.IndexOf(ent));
                }
                
                if (statusLabel != null)
                {
                    statusLabel.Text = partSettings.Details;
                    // Orange marks a layout that is still short of four lines or is not yet
                    // selected in Specification mode.
                    statusLabel.Foreground = partSettings.IsSelected ? Brushes.LightGreen : Brushes.Orange;
                }
                
                // Door-wide labels update after every recalculation. The specification panel and
                // stroke widths refresh only while a specification profile type is active.
                UpdateDoorModelStatusLabels();
                if (this.activeSpecificationProfileType != null)
                {
                    this.RefreshSpecificationPanel();
                    this.UpdateShapeStrokeThicknesses();
                }
            }
        }

        /// <summary>
        /// Stopping the timer first means each start of the timer produces a single stroke-width
        /// update.
        /// </summary>
        private void zoomDebounceTimer_Tick(object sender, EventArgs e)
        {
            zoomDebounceTimer.Stop();
            UpdateShapeStrokeThicknesses();
        }

        /// <summary>
        /// Returns true only when m has the same Id as currentModel, which must be non-null for the
        /// comparison.
        /// </summary>
        private bool AnyOtherModelMatchesCoverOrBase(TestRunner.DoorModelDesign m)
        {
            return m.Id == currentModel.Id;
        }

        /// <summary>
        /// Uses the same test as AnyOtherModelMatchesCoverOrBase: true only for an Id match with
        /// currentModel.
        /// </summary>
        private bool AnyOtherModelMatchesFrame(TestRunner.DoorModelDesign m)
        {
            return m.Id == currentModel.Id;
        }

        /// <summary>
        /// Escape clears the active part selection; all other keys are ignored here.
        /// </summary>
        private void DoorModelTrainingWindow_KeyDown(object sender, KeyEventArgs evKey)
        {
            if (evKey.Key == Key.Escape)
            {
                ClearActivePartSelection();
            }
        }

        // --- Widget event handlers ---

        private void btnLoadDxf_Click(object sender, RoutedEventArgs evClick)
        {
            // The filter offers DXF and DWG. The extension check below ignores case, and any file
            // not ending in .dxf takes the DWG path.
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "DXF Drawings (*.dxf)|*.dxf|AutoCAD Drawings (*.dwg)|*.dwg" };
            if (dialog.ShowDialog() == true)
            {
                var fileName = dialog.FileName;
                if (fileName.ToLower().EndsWith(".dxf"))
                {
                    // DXF files are copied into app storage under a category chosen in this order:
                    // vision panel, then transom, then shop drawing, else door model. The template
                    // name falls back from the name box to ModelName, then Id, then "Model".
                    string storageCategory = isVPModel ? "VisionPanels" : (isTransomModel ? "Transoms" : (isShopDrawingDoorModel ? "ShopDrawing" : "DoorModels"));
                    string actualTemplateName = string.IsNullOrEmpty(txtModelName.Text) ? (currentModel.ModelName ?? currentModel.Id ?? "Model") : txtModelName.Text;
                    
                    string storedPath = TemplateStorageService.StoreTemplateFile(fileName, storageCategory, actualTemplateName);
                    
                    // The stored copy, not the picked file, becomes the model's path and the
                    // source for the preview.
                    txtDwgPath.Text = storedPath;
                    txtDwgPath.ToolTip = storedPath;
                    currentModel.DwgFilePath = storedPath;
                    
                    if (lblStorageStatus != null)
                    {
                        lblStorageStatus.Text = "✓ Stored in App Storage: " + Path.GetFileName(storedPath);
                        lblStorageStatus.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }

                    LoadDxfPreview(storedPath);
                }
                else
                {
                    // DWG files keep their original path and get no storage copy and no preview.
                    // The orange status and instruction tell the user that visual selection needs
                    // a DXF.
                    txtDwgPath.Text = fileName;
                    txtDwgPath.ToolTip = fileName;
                    currentModel.DwgFilePath = fileName;
                    if (lblStorageStatus != null)
                    {
                        lblStorageStatus.Text = "✓ Loaded: " + Path.GetFileName(fileName);
                        lblStorageStatus.Foreground = Brushes.Orange;
                    }
                    lblDrawingTitle.Text = Path.GetFileName(fileName);
                    lblInstruction.Text = "DWG file loaded. (direct visual selection is recommended via DXF file format).";
                    lblInstruction.Foreground = Brushes.Orange;
                }
            }
        }

        /// <summary>
        /// Each setter points a status field at the given TextBlock. The VP variants assign the
        /// same fields as the standard setters, so whichever runs last owns the label.
        /// </summary>
        private void SetCoverSkinLabel(TextBlock lbl) => lblCoverStatus = lbl;
        private void SetBaseSkinLabel(TextBlock lbl) => lblBaseStatus = lbl;
        private void SetFrameLeftLabel(TextBlock lbl) => lblFrameLeftStatus = lbl;
        private void SetFrameRightLabel(TextBlock lbl) => lblFrameRightStatus = lbl;
        private void SetFrameHeaderLabel(TextBlock lbl) => lblFrameHeaderStatus = lbl;

        private void SetCoverSkinLabelVP(TextBlock lbl) => lblCoverStatus = lbl;
        private void SetBaseSkinLabelVP(TextBlock lbl) => lblBaseStatus = lbl;
        private void SetActiveCoverSkinLabel(TextBlock lbl) => lblActiveCoverStatus = lbl;
        private void SetActiveBaseSkinLabel(TextBlock lbl) => lblActiveBaseStatus = lbl;
        private void SetInactiveCoverSkinLabel(TextBlock lbl) => lblInactiveCoverStatus = lbl;
        private void SetInactiveBaseSkinLabel(TextBlock lbl) => lblInactiveBaseStatus = lbl;
        private void SetFrameLeftLabelVP(TextBlock lbl) => lblFrameLeftStatus = lbl;
        private void SetFrameRightLabelVP(TextBlock lbl) => lblFrameRightStatus = lbl;
        private void SetFrameHeaderLabelVP(TextBlock lbl) => lblFrameHeaderStatus = lbl;
        private void SetFrameBottomLabelVP(TextBlock lbl) => lblFrameBottomStatus = lbl;

        /// <summary>
        /// None is exclusive: checking it clears both Height and Side.
        /// </summary>
        private void chkStretchNone_Checked(object sender, RoutedEventArgs e)
        {
            chkStretchHeight.IsChecked = false;
            chkStretchSide.IsChecked = false;
        }

        /// <summary>
        /// Checking either dimension clears None.
        /// </summary>
        private void chkStretchDim_Checked(object sender, RoutedEventArgs e)
        {
            chkStretchNone.IsChecked = false;
        }

        /// <summary>
        /// Unchecking a dimension also clears None, so unchecking both dimensions leaves no box
        /// checked.
        /// </summary>
        private void chkStretchDim_Unchecked(object sender, RoutedEventArgs e)
        {
            chkStretchNone.IsChecked = false;
        }

        /// <summary>
        /// Focus moves to the name box every time the popup opens, so typing can start at once.
        /// </summary>
        private void popupAddPart_Opened(object sender, EventArgs e)
        {
            txtPartName.Focus();
        }

        /// <summary>
        /// Resets the popup to add mode with an empty name and no stretching. The relation defaults
        /// to index 1 only for standard door models; VP and transom models keep their last choice.
        /// </summary>
        private void btnAddCustomPart_Click(object sender, RoutedEventArgs e)
        {
            isEditingCustomPart = false;
            editingCustomPart = null;
            txtPartName.Text = "";
            chkStretchNone.IsChecked = true;
            chkStretchHeight.IsChecked = false;
            chkStretchSide.IsChecked = false;
            if (!isVPModel && !isTransomModel)
            {
                cbRelation.SelectedIndex = 1;
            }
            popupAddPart.IsOpen = true;
        }

        /// <summary>
        /// Closing only hides the popup. The fields keep their values until the next add resets
        /// them.
        /// </summary>
        private void btnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            popupAddPart.IsOpen = false;
        }
    }
}
