/*
 * Handles the training window's actions: confirming the add/rename part popup, reading and writing
 * per-layout opening values on currentModel, saving or cancelling, switching marking modes and
 * sub-targets, and confirming direction and center lines. Custom parts are tracked by name in
 * several dictionaries that the rename path must keep in step. Save reads the text boxes into
 * currentModel, can swap width and height, derives ModelName, and prunes unused hardware parts. It
 * then passes the model to onSave and closes the window. The direction and center checkboxes
 * reflect the active part's PartSelectionInfo, and a click on them can only clear that state,
 * never set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Documents;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Serves both modes of the popup. When isEditingCustomPart is set and editingCustomPart is
        /// non-null, it renames and updates that part and returns early. Otherwise it creates a new
        /// custom part. A name that is empty after trimming is rejected before either path runs.
        /// </summary>
        private void BtnConfirmAddPart_Click(object sender, RoutedEventArgs e)
        {
            string pName = txtPartName.Text.Trim();
            if (string.IsNullOrEmpty(pName))
            {
                MessageBox.Show("Please enter a valid part name.", "Invalid Part Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Names of the built-in parts. A custom part may not take any of these, either when it
            // is added or when it is renamed.
            List<string> reservedNames = new List<string>
            {
                "CoverSkin", "BaseSkin", "ActiveCover", "ActiveBase", 
                "InactiveCover", "InactiveBase", "FrameLeft", "FrameRight", 
                "FrameHeader", "FrameBottom", "VPTop", "VPSide"
            };
            if (isEditingCustomPart && editingCustomPart != null)
            {
                string oldPartName = editingCustomPart.PartName;
                // Rename work runs only when the name differs ignoring case. A case-only change
                // such as "Hinge" to "hinge" skips the duplicate check and the dictionary
                // re-keying.
                if (!oldPartName.Equals(pName, StringComparison.OrdinalIgnoreCase))
                {
                    // The duplicate search leaves out the part being edited by reference, so a
                    // part never collides with itself. Any other custom part with the same name in
                    // any letter case blocks the rename.
                    if (reservedNames.Contains(pName) || (currentModel.CustomParts != null && currentModel.CustomParts.Exists((TestRunner.DoorModelDesign.CustomPartDesign part) => part.PartName.Equals(pName, StringComparison.OrdinalIgnoreCase) && part != editingCustomPart)))
                    {
                        MessageBox.Show("A part with this name already exists. Please choose a unique name.", "Duplicate Part", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // Each per-part dictionary is keyed by part name. Its value is copied to the
                    // new key before the old key is removed, so lookups by the new name find the
                    // existing entity lists, bending lists, status label, button and row.
                    if (selectedEntitiesByPart.ContainsKey(oldPartName))
                    {
                        selectedEntitiesByPart[pName] = selectedEntitiesByPart[oldPartName];
                        selectedEntitiesByPart.Remove(oldPartName);
                    }
                    if (selectedTopBendingEntitiesByPart.ContainsKey(oldPartName))
                    {
                        selectedTopBendingEntitiesByPart[pName] = selectedTopBendingEntitiesByPart[oldPartName];
                        selectedTopBendingEntitiesByPart.Remove(oldPartName);
                    }
                    if (selectedSideBendingEntitiesByPart.ContainsKey(oldPartName))
                    {
                        selectedSideBendingEntitiesByPart[pName] = selectedSideBendingEntitiesByPart[oldPartName];
                        selectedSideBendingEntitiesByPart.Remove(oldPartName);
                    }
                    if (customPartStatusLabels.ContainsKey(oldPartName))
                    {
                        customPartStatusLabels[pName] = customPartStatusLabels[oldPartName];
                        customPartStatusLabels.Remove(oldPartName);
                    }
                    if (customPartButtons.ContainsKey(oldPartName))
                    {
                        customPartButtons[pName] = customPartButtons[oldPartName];
                        customPartButtons.Remove(oldPartName);
                    }
                    if (customPartRows.ContainsKey(oldPartName))
                    {
                        customPartRows[pName] = customPartRows[oldPartName];
                        customPartRows.Remove(oldPartName);
                    }
                    // Keeps the canvas marking pointed at the renamed part, so later clicks don't
                    // go to a key that no longer exists.
                    if (activeMarkingTarget == oldPartName)
                    {
                        activeMarkingTarget = pName;
                    }
                    // The model object is renamed before the button caption is set and before the
                    // lookups are rebuilt, so both see the new name.
                    editingCustomPart.PartName = pName;
                    if (customPartButtons.ContainsKey(pName))
                    {
                        customPartButtons[pName].Content = pName;
                    }
                    // Called only after every dictionary has been re-keyed and the part renamed,
                    // so the rebuilt maps contain no old names.
                    RebuildEntityPartMap();
                    InvalidateFastLookups();
                }
                // The relation precedence is VP model first, then transom, then the combobox
                // selection, falling back to "Leaf" when nothing is selected. A VP model therefore
                // always gets "Vp", even when isTransomModel is also set.
                editingCustomPart.Relation = (isVPModel ? "Vp" : (isTransomModel ? "Transom" : ((cbRelation.SelectedItem != null) ? cbRelation.SelectedItem.ToString() : "Leaf")));
                editingCustomPart.StretchNone = chkStretchNone.IsChecked == true;
                editingCustomPart.StretchHeight = chkStretchHeight.IsChecked == true;
                editingCustomPart.StretchSide = chkStretchSide.IsChecked == true;
                // Finds the first list entry that is the edited object, or that carries the old or
                // new name ignoring case, and copies the edited values onto it. When the match is
                // editingCustomPart itself, this is a self-assignment.
                if (currentModel.CustomParts != null)
                {
                    List<TestRunner.DoorModelDesign.CustomPartDesign> customParts = currentModel.CustomParts;
                    Predicate<TestRunner.DoorModelDesign.CustomPartDesign> func = (TestRunner.DoorModelDesign.CustomPartDesign p) => p == editingCustomPart || string.Equals(p.PartName, oldPartName, StringComparison.OrdinalIgnoreCase) || string.Equals(p.PartName, pName, StringComparison.OrdinalIgnoreCase);
                    TestRunner.DoorModelDesign.CustomPartDesign cd = customParts.Find(func);
                    if (cd != null)
                    {
                        cd.PartName = pName;
                        cd.Relation = editingCustomPart.Relation;
                        cd.StretchNone = editingCustomPart.StretchNone;
                        cd.StretchHeight = editingCustomPart.StretchHeight;
                        cd.StretchSide = editingCustomPart.StretchSide;
                    }
                }
                // The label shows the stored Details only when the part's selection is marked as
                // selected. Otherwise it shows "Not Trained".
                TextBlock statusLabel = GetStatusLabelForPart(pName);
                if (statusLabel != null)
                {
                    TestRunner.PartSelectionInfo selectionInfo = editingCustomPart.SelectionInfo;
                    statusLabel.Text = ((selectionInfo != null && selectionInfo.IsSelected) ? selectionInfo.Details : "Not Trained");
                }
                // The edit flags are cleared along with closing the popup, so the next confirm
                // goes down the add path.
                popupAddPart.IsOpen = false;
                isEditingCustomPart = false;
                editingCustomPart = null;
                return;
            }
            // New names are checked case-insensitively against all custom parts. For example,
            // adding "frame trim" fails if "Frame Trim" already exists.
            if (reservedNames.Contains(pName) || (currentModel.CustomParts != null && currentModel.CustomParts.Exists((TestRunner.DoorModelDesign.CustomPartDesign part) => part.PartName.Equals(pName, StringComparison.OrdinalIgnoreCase))))
            {
                MessageBox.Show("A part with this name already exists. Please choose a unique name.", "Duplicate Part", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The list is created on first use, so models loaded without custom parts can still
            // accept one.
            if (currentModel.CustomParts == null)
            {
                currentModel.CustomParts = new List<TestRunner.DoorModelDesign.CustomPartDesign>();
            }
            TestRunner.DoorModelDesign.CustomPartDesign customPartDesign = new TestRunner.DoorModelDesign.CustomPartDesign();
            customPartDesign.PartName = pName;
            customPartDesign.Relation = (isVPModel ? "Vp" : (isTransomModel ? "Transom" : ((cbRelation.SelectedItem != null) ? cbRelation.SelectedItem.ToString() : "Leaf")));
            customPartDesign.StretchNone = chkStretchNone.IsChecked == true;
            customPartDesign.StretchHeight = chkStretchHeight.IsChecked == true;
            customPartDesign.StretchSide = chkStretchSide.IsChecked == true;
            // An empty PartSelectionInfo starts the part as untrained until its lines are saved.
            customPartDesign.SelectionInfo = new TestRunner.PartSelectionInfo();
            currentModel.CustomParts.Add(customPartDesign);
            // Seeds empty entity lists under the new name in all three dictionaries, so marking
            // and saving can index them directly. The indexer overwrites any leftover entry with
            // that key.
            selectedEntitiesByPart[pName] = new List<DxfEntity>();
            selectedTopBendingEntitiesByPart[pName] = new List<DxfEntity>();
            selectedSideBendingEntitiesByPart[pName] = new List<DxfEntity>();
            // Called after the part is in CustomParts and its lists exist.
            AddCustomPartVisualRow(customPartDesign);
            popupAddPart.IsOpen = false;
        }

        /// <summary>
        /// Plain accessors over currentModel, one get/set pair per value. The SingleDoor,
        /// DoubleDoor and LeafAndHalf groups each keep their own opening height, width, jamb depth,
        /// frame face width, handing and model id.
        /// </summary>
        private void SetSingleDoorSOHeight(double val)
        {
            currentModel.SingleDoorSOHeight = val;
        }

        private double GetSingleDoorSOHeight()
        {
            return currentModel.SingleDoorSOHeight;
        }

        private void SetSingleDoorSOWidth(double val)
        {
            currentModel.SingleDoorSOWidth = val;
        }

        private double GetSingleDoorSOWidth()
        {
            return currentModel.SingleDoorSOWidth;
        }

        private void SetSingleDoorJambDepth(double val)
        {
            currentModel.SingleDoorJambDepth = val;
        }

        private double GetSingleDoorJambDepth()
        {
            return currentModel.SingleDoorJambDepth;
        }

        private void SetSingleDoorFrameFaceWidth(double val)
        {
            currentModel.SingleDoorFrameFaceWidth = val;
        }

        private double GetSingleDoorFrameFaceWidth()
        {
            return currentModel.SingleDoorFrameFaceWidth;
        }

        private void SetSingleDoorHanding(string val)
        {
            currentModel.SingleDoorHanding = val;
        }

        private string GetSingleDoorHanding()
        {
            return currentModel.SingleDoorHanding;
        }

        private void SetSingleDoorModelId(string val)
        {
            currentModel.SingleDoorModelId = val;
        }

        private string GetSingleDoorModelId()
        {
            return currentModel.SingleDoorModelId;
        }

        /// <summary>
        /// Double-door values live in separate currentModel fields, so editing them leaves the
        /// single-door values untouched.
        /// </summary>
        private void SetDoubleDoorSOHeight(double val)
        {
            currentModel.DoubleDoorSOHeight = val;
        }

        private double GetDoubleDoorSOHeight()
        {
            return currentModel.DoubleDoorSOHeight;
        }

        private void SetDoubleDoorSOWidth(double val)
        {
            currentModel.DoubleDoorSOWidth = val;
        }

        private double GetDoubleDoorSOWidth()
        {
            return currentModel.DoubleDoorSOWidth;
        }

        private void SetDoubleDoorJambDepth(double val)
        {
            currentModel.DoubleDoorJambDepth = val;
        }

        private double GetDoubleDoorJambDepth()
        {
            return currentModel.DoubleDoorJambDepth;
        }

        private void SetDoubleDoorFrameFaceWidth(double val)
        {
            currentModel.DoubleDoorFrameFaceWidth = val;
        }

        private double GetDoubleDoorFrameFaceWidth()
        {
            return currentModel.DoubleDoorFrameFaceWidth;
        }

        private void SetDoubleDoorHanding(string val)
        {
            currentModel.DoubleDoorHanding = val;
        }

        private string GetDoubleDoorHanding()
        {
            return currentModel.DoubleDoorHanding;
        }

        private void SetDoubleDoorModelId(string val)
        {
            currentModel.DoubleDoorModelId = val;
        }

        private string GetDoubleDoorModelId()
        {
            return currentModel.DoubleDoorModelId;
        }

        /// <summary>
        /// Leaf-and-half accessors follow the same pattern, reading and writing only the
        /// LeafAndHalf fields.
        /// </summary>
        private void SetLeafAndHalfSOHeight(double val)
        {
            currentModel.LeafAndHalfSOHeight = val;
        }

        private double GetLeafAndHalfSOHeight()
        {
            return currentModel.LeafAndHalfSOHeight;
        }

        private void SetLeafAndHalfSOWidth(double val)
        {
            currentModel.LeafAndHalfSOWidth = val;
        }

        private double GetLeafAndHalfSOWidth()
        {
            return currentModel.LeafAndHalfSOWidth;
        }

        private void SetLeafAndHalfJambDepth(double val)
        {
            currentModel.LeafAndHalfJambDepth = val;
        }

        private double GetLeafAndHalfJambDepth()
        {
            return currentModel.LeafAndHalfJambDepth;
        }

        private void SetLeafAndHalfFrameFaceWidth(double val)
        {
            currentModel.LeafAndHalfFrameFaceWidth = val;
        }

        private double GetLeafAndHalfFrameFaceWidth()
        {
            return currentModel.LeafAndHalfFrameFaceWidth;
        }

        private void SetLeafAndHalfHanding(string val)
        {
            currentModel.LeafAndHalfHanding = val;
        }

        private string GetLeafAndHalfHanding()
        {
            return currentModel.LeafAndHalfHanding;
        }

        private void SetLeafAndHalfModelId(string val)
        {
            currentModel.LeafAndHalfModelId = val;
        }

        private string GetLeafAndHalfModelId()
        {
            return currentModel.LeafAndHalfModelId;
        }

        /// <summary>
        /// Copies the form into currentModel, hands it to onSave, then closes the window.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            double h = default(double);
            // TryParse uses the current culture and sets the out value to 0 on failure, so blank
            // or non-numeric text saves as 0 with no message.
            double.TryParse(txtSOHeight.Text, out h);
            double w = default(double);
            double.TryParse(txtSOWidth.Text, out w);
            double j = default(double);
            double.TryParse(txtJambDepth.Text, out j);
            double uc = default(double);
            double.TryParse(txtUnderClearance.Text, out uc);
            // The orientation check applies only to SINGLE and LEAF & HALF leaf types, compared
            // ignoring case. For example, height 900 and width 2100 raise the prompt. Answering
            // Yes stores height 2100 and width 900 and rewrites the boxes as "2100.0" and "900.0".
            if (string.Equals(currentModel.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase) || string.Equals(currentModel.DoorLeafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase))
            {
                if (w > h)
                {
                    MessageBoxResult result = MessageBox.Show("Warning: S/O Width is larger than S/O Height. Standard doors are usually taller than they are wide.\n\nDid you swap S/O Width and S/O Height by mistake?\nClick 'Yes' to swap them, or 'No' to save as entered.", "Confirm S/O Dimensions", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.Yes)
                    {
                        double oldH = h;
                        h = w;
                        w = oldH;
                        txtSOHeight.Text = h.ToString("0.0");
                        txtSOWidth.Text = w.ToString("0.0");
                    }
                }
            }
            // These assignments come after the optional swap, so the model receives the corrected
            // pair.
            currentModel.SOHeight = h;
            currentModel.SOWidth = w;
            currentModel.JambDepth = j;
            currentModel.UnderClearance = uc;
            if (string.Equals(currentModel.DoorLeafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase))
            {
                // These defaults survive only when a text box is null. A box that exists but holds
                // unparsable text makes TryParse overwrite the default with 0.
                double dlActL = 1002.0;
                double dlInL = 373.0;
                if (txtDlActiveLeafW != null)
                {
                    double.TryParse(txtDlActiveLeafW.Text, out dlActL);
                }
                if (txtDlInactiveLeafW != null)
                {
                    double.TryParse(txtDlInactiveLeafW.Text, out dlInL);
                }
                currentModel.ActiveLeafW = dlActL;
                currentModel.InactiveLeafW = dlInL;
            }
            // Handing falls back to "LH" when the combobox is missing or has no selection.
            currentModel.Direction = ((cbHanding != null && cbHanding.SelectedItem != null) ? cbHanding.SelectedItem.ToString() : "LH");
            // For shop drawings, ModelName is built from the model's own fields, and the typed
            // name is ignored. For example, DoorLeafType "SINGLE" with skin type S gives "SINGLE -
            // S". "Door Model" and "Hardware" are matched case-sensitively here.
            if (string.Equals(currentModel.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase))
            {
                if (currentModel.DoorLeafType == "Door Model")
                {
                    currentModel.ModelName = $"{currentModel.DoorLeafType} - {currentModel.CoreInfill} - {currentModel.DoorSkinType}";
                }
                else if (currentModel.DoorLeafType == "Hardware")
                {
                    currentModel.ModelName = currentModel.DoorLeafType;
                }
                else
                {
                    currentModel.ModelName = $"{currentModel.DoorLeafType} - {currentModel.DoorSkinType}";
                }
            }
            else if (txtModelName != null && !string.IsNullOrWhiteSpace(txtModelName.Text))
            {
                currentModel.ModelName = txtModelName.Text.Trim();
            }
            // For hardware shop drawings, removes custom parts named after hardware that no longer
            // appears in any layout's hardware list.
            if (string.Equals(currentModel.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase) && string.Equals(currentModel.DoorLeafType, "Hardware", StringComparison.OrdinalIgnoreCase))
            {
                HashSet<string> activePartNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Turns each hardware id into a part name of the form "Hardware: category | type |
                // brand | model" and adds it to activePartNames.
                Action<List<string>> collectHw = delegate(List<string> list)
                {
                    if (list != null)
                    {
                        foreach (string hwId in list)
                        {
                            // Ids starting with "ALL|" carry the category and type inline, and
                            // brand and model stay "All". For example, "ALL|Closing Device|T"
                            // yields "Hardware: Door Closer | T | All | All".
                            bool isAllMat = !string.IsNullOrEmpty(hwId) && hwId.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase);
                            string hwCat = "";
                            string hwType = "";
                            string hwBrand = "All";
                            string hwModel = "All";
                            if (isAllMat)
                            {
                                string[] parts = hwId.Split('|');
                                // With fewer than three segments, the category and type stay
                                // empty, and the check further down skips the id.
                                if (parts.Length >= 3)
                                {
                                    hwCat = parts[1];
                                    hwType = parts[2];
                                }
                                // "Closing Device" is renamed "Door Closer" on both paths, so
                                // either spelling produces the same part name.
                                if (string.Equals(hwCat, "Closing Device", StringComparison.OrdinalIgnoreCase))
                                {
                                    hwCat = "Door Closer";
                                }
                            }
                            else
                            {
                                // Other ids are matched against the database hardware rows by Id
                                // ignoring case. An unknown id, or a missing database, leaves the
                                // category empty, so the id adds nothing.
                                DatabaseContainer db = TestRunner.CurrentDatabase;
                                HardwareRow match = null;
                                if (db != null && db.HardwareItems != null)
                                {
                                    match = db.HardwareItems.FirstOrDefault((HardwareRow row) => string.Equals(row.Id, hwId, StringComparison.OrdinalIgnoreCase));
                                }
                                if (match != null)
                                {
                                    hwCat = match.Category;
                                    if (string.Equals(hwCat, "Closing Device", StringComparison.OrdinalIgnoreCase))
                                    {
                                        hwCat = "Door Closer";
                                    }
                                    hwType = match.Type;
                                    // A null brand or model becomes an empty segment, for example
                                    // "Hardware: C | T |  | ".
                                    hwBrand = match.Brand ?? "";
                                    hwModel = match.Model ?? "";
                                }
                            }
                            if (!string.IsNullOrEmpty(hwCat) && !string.IsNullOrEmpty(hwType))
                            {
                                activePartNames.Add("Hardware: " + hwCat + " | " + hwType + " | " + hwBrand + " | " + hwModel);
                            }
                        }
                    }
                };
                // The set is the union of all three layouts, so a hardware part is kept if any
                // layout still lists it.
                collectHw(currentModel.SingleDoorHardwareList);
                collectHw(currentModel.DoubleDoorHardwareList);
                collectHw(currentModel.LeafAndHalfHardwareList);
                if (currentModel.CustomParts != null)
                {
                    List<TestRunner.DoorModelDesign.CustomPartDesign> customParts = currentModel.CustomParts;
                    // Only parts whose name starts with "Hardware:" can be removed. Matching
                    // against the set ignores case, and every other custom part is untouched.
                    Predicate<TestRunner.DoorModelDesign.CustomPartDesign> func = (TestRunner.DoorModelDesign.CustomPartDesign cp) => cp.PartName != null && cp.PartName.StartsWith("Hardware:", StringComparison.OrdinalIgnoreCase) && !activePartNames.Contains(cp.PartName);
                    customParts.RemoveAll(func);
                }
            }
            // The three material flags are independent, so any combination, including none, can be
            // saved.
            currentModel.MaterialMS = (chkMaterialMS.IsChecked == true);
            currentModel.MaterialSS = (chkMaterialSS.IsChecked == true);
            currentModel.MaterialGI = (chkMaterialGI.IsChecked == true);
            // Local time to the minute, for example "2024-03-05 14:07" in this format.
            currentModel.Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // Clicked lines of a hardware part are only listed, so every hardware part's lines are
            // written to its indices here; without a drawing the saved indices stay as loaded.
            if (dxfEntities != null) currentModel.CustomParts?.ForEach(cp => { if ((cp.PartName ?? "").StartsWith("Hardware: ")) RecalculatePartBoundingBox(cp.PartName, GetStatusLabelForPart(cp.PartName)); });
            // The callback receives the same currentModel reference and runs before the window
            // closes.
            onSave(currentModel);
            // WPF throws InvalidOperationException when DialogResult is set on a window not opened
            // with ShowDialog. Catching it lets Close still run for a modeless window.
            try
            {
                DialogResult = true;
            }
            catch (InvalidOperationException) { /* Dialog not shown modally yet */ }
            Close();
        }

        /// <summary>
        /// Cancel only sets the dialog result and closes the window. It does not touch
        /// currentModel.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (InvalidOperationException) { /* Dialog not shown modally yet */ }
            Close();
        }

        /// <summary>
        /// For a "Hardware: " target in a shop-drawing door model, the three mode buttons switch to
        /// BottomSide, TopDirection and SideViewLeafFace. Otherwise they select Part, TopBend and
        /// SideBend, and a shop-drawing door model also returns to its top step.
        /// </summary>
        private void BtnModePart_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(activeMarkingTarget) && activeMarkingTarget.StartsWith("Hardware: ") && isShopDrawingDoorModel)
            {
                UpdateSelectionMode("BottomSide");
            }
            else
            {
                UpdateSelectionMode("Part");
                if (isShopDrawingDoorModel)
                {
                    ResetShopDrawingStepToTop();
                }
            }
        }

        /// <summary>
        /// Uses the same hardware-target test as the part button, so all three buttons stay
        /// consistent for a given target.
        /// </summary>
        private void BtnModeTopBend_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(activeMarkingTarget) && activeMarkingTarget.StartsWith("Hardware: ") && isShopDrawingDoorModel)
            {
                UpdateSelectionMode("TopDirection");
            }
            else
            {
                UpdateSelectionMode("TopBend");
                if (isShopDrawingDoorModel)
                {
                    ResetShopDrawingStepToTop();
                }
            }
        }

        /// <summary>
        /// The side button follows the same routing: SideViewLeafFace for hardware targets,
        /// SideBend otherwise.
        /// </summary>
        private void BtnModeSideBend_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(activeMarkingTarget) && activeMarkingTarget.StartsWith("Hardware: ") && isShopDrawingDoorModel)
            {
                UpdateSelectionMode("SideViewLeafFace");
            }
            else
            {
                UpdateSelectionMode("SideBend");
                if (isShopDrawingDoorModel)
                {
                    ResetShopDrawingStepToTop();
                }
            }
        }

        /// <summary>
        /// Commits the active target's marked lines: it marks the selection as done, then
        /// recomputes the bounding box into the status label, refreshes the specification panel and
        /// redraws stroke widths.
        /// </summary>
        private void BtnSaveTemplateSelection_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(activeMarkingTarget))
            {
                MessageBox.Show("No active template selected for training.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The ContainsKey test runs first, so an unknown target shows the warning instead of
            // throwing. A target with only 3 marked lines is also refused.
            if (!selectedEntitiesByPart.ContainsKey(activeMarkingTarget) || selectedEntitiesByPart[activeMarkingTarget].Count < 4)
            {
                MessageBox.Show("Please select at least 4 outer lines of the template before saving.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            TextBlock statusLabel = GetStatusLabelForPart(activeMarkingTarget);
            TestRunner.PartSelectionInfo info = GetPartSelectionInfo(activeMarkingTarget);
            if (info != null)
            {
                // IsSelected is set before the bounding box is recalculated, so the recalculation
                // sees the part as selected.
                info.IsSelected = true;
            }
            RecalculatePartBoundingBox(activeMarkingTarget, statusLabel);
            RefreshSpecificationPanel();
            UpdateShapeStrokeThicknesses();
            MessageBox.Show("Template selection saved successfully!", "Saved", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Each sub-target button passes a fixed key, and SetShopDrawingActiveSubTarget does the
        /// switching.
        /// </summary>
        private void BtnSubTargetGround_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingActiveSubTarget("Ground");
        }

        private void BtnSubTargetFrame_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingActiveSubTarget("Frame");
        }

        private void BtnSubTargetLeaf_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingActiveSubTarget("Leaf");
        }

        private void BtnSubTargetActiveLeaf_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingActiveSubTarget("ActiveLeaf");
        }

        private void BtnSubTargetInactiveLeaf_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingActiveSubTarget("InactiveLeaf");
        }

        /// <summary>
        /// Layout buttons pass fixed section keys to SetShopDrawingLayoutActiveSubTarget in the
        /// same way.
        /// </summary>
        private void BtnLayoutDoorElevation_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("DoorElevation");
        }

        private void BtnLayoutGlassDetails_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("GlassDetails");
        }

        private void BtnLayoutFrameProfile_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("FrameProfile");
        }

        private void BtnLayoutDoorFrame_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("DoorFrame");
        }

        private void BtnLayoutHardwareDetails_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("HardwareDetails");
        }

        private void BtnLayoutCompleteLayout_Click(object sender, RoutedEventArgs e)
        {
            SetShopDrawingLayoutActiveSubTarget("CompleteLayout");
        }

        /// <summary>
        /// The click has already toggled the box, so every branch sets IsChecked explicitly to
        /// match the stored state. Ticking it therefore never confirms anything, because
        /// confirmation comes only from clicking lines on the canvas.
        /// </summary>
        private void ChkDirectionsConfirmed_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(activeMarkingTarget))
            {
                chkDirectionsConfirmed.IsChecked = false;
                return;
            }
            TestRunner.PartSelectionInfo info = GetPartSelectionInfo(activeMarkingTarget);
            if (info == null)
            {
                chkDirectionsConfirmed.IsChecked = false;
                return;
            }
            if (info.DirectionsConfirmed)
            {
                // Only a Yes clears the confirmation. No puts the tick back.
                MessageBoxResult r = MessageBox.Show("Do you want to reconfirm the directions for " + activeMarkingTarget + "? This will reset current confirmed direction lines.", "Reconfirm Directions", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r == MessageBoxResult.Yes)
                {
                    info.DirectionsConfirmed = false;
                    // A value of -1 means no line is chosen. The center line is cleared along with
                    // the top and side lines, so the center box is unticked too.
                    info.TopDirectionLineIndex = -1;
                    info.SideDirectionLineIndex = -1;
                    info.CenterLineIndex = -1;
                    chkDirectionsConfirmed.IsChecked = false;
                    if (chkCenterConfirmed != null)
                    {
                        chkCenterConfirmed.IsChecked = false;
                    }
                    UpdateDirectionPromptText(info);
                    borderDirectionPrompt.Visibility = Visibility.Visible;
                    // Called after the indexes change, so cached lookups don't keep the cleared
                    // lines.
                    InvalidateFastLookups();
                }
                else
                {
                    chkDirectionsConfirmed.IsChecked = true;
                }
            }
            else
            {
                chkDirectionsConfirmed.IsChecked = false;
                MessageBox.Show("Please complete the direction confirmation prompts first by clicking the TOP and SIDE lines on the drawing canvas.", "Directions Not Confirmed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Follows the same pattern as the directions box, but it is driven by CenterLineIndex,
        /// where -1 means no center line is chosen.
        /// </summary>
        private void ChkCenterConfirmed_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(activeMarkingTarget))
            {
                chkCenterConfirmed.IsChecked = false;
                return;
            }
            TestRunner.PartSelectionInfo info = GetPartSelectionInfo(activeMarkingTarget);
            if (info == null)
            {
                chkCenterConfirmed.IsChecked = false;
                return;
            }
            if (info.CenterLineIndex != -1)
            {
                MessageBoxResult r = MessageBox.Show("Do you want to reconfirm the center of the part width for " + activeMarkingTarget + "? This will reset current center line.", "Reconfirm Center Width", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r == MessageBoxResult.Yes)
                {
                    // Only the center line is reset, and the direction lines keep their indexes.
                    info.CenterLineIndex = -1;
                    chkCenterConfirmed.IsChecked = false;
                    UpdateDirectionPromptText(info);
                    borderDirectionPrompt.Visibility = Visibility.Visible;
                    // Every entity is recolored, so the old center line loses its highlight.
                    foreach (DxfEntity entity in dxfEntities)
                    {
                        RefreshEntityColor(entity);
                    }
                }
                else
                {
                    chkCenterConfirmed.IsChecked = true;
                }
            }
            else
            {
                chkCenterConfirmed.IsChecked = false;
                MessageBox.Show("Please select the CENTER line of this part on the drawing canvas first.", "Center Line Not Selected", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Stores the box state on the active part's selection info. With no target, or no info for
        /// it, the change is ignored, and the box keeps its new state.
        /// </summary>
        private void ChkEnableDynamicHoleArray_Changed(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(activeMarkingTarget))
            {
                TestRunner.PartSelectionInfo info = GetPartSelectionInfo(activeMarkingTarget);
                if (info != null)
                {
                    info.EnableDynamicHoleArray = chkEnableDynamicHoleArray.IsChecked == true;
                }
            }
        }
    }
}
