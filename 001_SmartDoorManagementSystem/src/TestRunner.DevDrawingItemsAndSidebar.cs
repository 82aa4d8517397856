/*
 * Builds one development-drawing entry from the estimator form and draws the collapsible
 * navigation sidebar. AddCurrentDoorToDevDrawing reads the form controls and the hardware rows,
 * then asks GetMatchingDoorModels whether any stored door design fits. It may let the user pick
 * one through a dialog, then works out door size, leaf widths, transom and vision panel before
 * appending the item to devDrawingItems. CreateRightNavigationStrip builds the sidebar buttons and
 * registers them in navButtons in tab order. UpdateNavigationColors depends on that order, because
 * it highlights the button whose position equals the tab control's selected index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Windows.Shell;
using Microsoft.Win32;
using Newtonsoft.Json;
using SmartDoorManagementSystem.Views;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
    /// <summary>
    /// Reads the form, refuses to continue unless at least one door design matches, then appends
    /// one DevDrawingItem and refreshes the nav badges. Every failure inside the try block ends in
    /// a plain error message box.
    /// </summary>
    private void AddCurrentDoorToDevDrawing()
    {
        try
        {
            // TryParse sets the value to 0 on bad or empty text, so a blank opening gives width or
            // height 0.
            double width = 0; double.TryParse(txtWidth.Text, out width);
            double height = 0; double.TryParse(txtHeight.Text, out height);

            // Clearance values
            double wClear = GetWidthClearance();
            // The opening size is kept as SoWidth/SoHeight and the clearance is subtracted only
            // for the door leaf size below.
            double hClear = GetHeightClearance();
            // Door size is the opening size minus clearance, unless that leaves less than 100mm
            double doorW = (width - wClear) >= 100 ? (width - wClear) : width;
            double doorH = (height - hClear) >= 100 ? (height - hClear) : height;

            string lt = cbLeafType.SelectedItem != null ? cbLeafType.SelectedItem.ToString() : "Single";
            string hd = cbHanding.SelectedItem != null ? cbHanding.SelectedItem.ToString() : "LH";

            // These two lists are parallel: each hardware id at index i has its quantity at index
            // i. They are only ever added to together.
            List<string> hwList = new List<string>();
            List<int> qList = new List<int>();
            if (panelHardwareRows != null)
            {
                // Each hardware row is a Grid read by column: 1 is category, 3 is brand, 4 is
                // model and 5 is the quantity text box. Children that are not Grids are ignored.
                foreach (UIElement child in panelHardwareRows.Children)
                {
                    var grid = child as Grid;
                    if (grid != null)
                    {
                        string cat = "", brand = "", mod = "";
                        string qty = "1";
                        HardwareRow preselectedItem = null;
                        foreach (var c2 in grid.Children)
                        {
                            var cb2 = c2 as ComboBox;
                            if (cb2 != null && Grid.GetColumn(cb2) == 1 && cb2.SelectedItem != null) cat = cb2.SelectedItem.ToString();
                            if (cb2 != null && Grid.GetColumn(cb2) == 3 && cb2.SelectedItem != null) brand = cb2.SelectedItem.ToString();
                            if (cb2 != null && Grid.GetColumn(cb2) == 4 && cb2.SelectedItem != null)
                            {
                                // A Tag holding a HardwareRow on the chosen combo item names the
                                // exact hardware record. When it is present, the text lookup
                                // further down is not needed.
                                mod = GetSelectedModelName(cb2.SelectedItem);
                                // Check if the selected item carries a hardware row
                                var selectedComboBoxItem = cb2.SelectedItem as System.Windows.Controls.ComboBoxItem;
                                if (selectedComboBoxItem != null && selectedComboBoxItem.Tag is HardwareRow)
                                {
                                    preselectedItem = (HardwareRow)selectedComboBoxItem.Tag;
                                }
                            }
                            var tb2 = c2 as TextBox;
                            if (tb2 != null && Grid.GetColumn(tb2) == 5) qty = tb2.Text;
                        }
                        // Rows with no model chosen are skipped entirely, and so is their
                        // quantity.
                        if (!string.IsNullOrEmpty(mod))
                        {
                            // Use preselected item if available
                            HardwareRow hw = preselectedItem;
                            if (hw == null)
                            {
                                // Otherwise find exact match
                                foreach (var item in db.HardwareItems)
                                {
                                    if (string.Equals(item.Category, cat, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(item.Brand, brand, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(item.Model, mod, StringComparison.OrdinalIgnoreCase))
                                    {
                                        hw = item;
                                        break;
                                    }
                                }
                            }
                            if (hw != null)
                            {
                                hwList.Add(hw.Id);
                                int qVal = 1;
                                // A quantity text that fails to parse leaves 0 here, not the
                                // starting 1.
                                int.TryParse(qty, out qVal);
                                qList.Add(qVal);
                            }
                        }
                    }
                }
            }

            double jamb = 0;
            double.TryParse(txtJamb.Text, out jamb);

            // Each combo box falls back to a fixed default when nothing is selected. These
            // defaults then take part in model matching.
            string doorType = cbDoorType.SelectedItem != null ? cbDoorType.SelectedItem.ToString() : "Swinging Door";
            string leafType = cbLeafType.SelectedItem != null ? cbLeafType.SelectedItem.ToString() : "Single";
            string skinType = cbSkinType.SelectedItem != null ? cbSkinType.SelectedItem.ToString() : "Single";
            string materialType = cbMaterialType != null && cbMaterialType.SelectedItem != null ? cbMaterialType.SelectedItem.ToString() : "GI";
            string bottomType = cbBottomType != null && cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut";
            string coreInfill = cbCoreInfill != null && cbCoreInfill.SelectedItem != null ? cbCoreInfill.SelectedItem.ToString() : "None";

            // Verify that door model exists
            List<DoorModelDesign> matches = GetMatchingDoorModels(doorType, leafType, skinType, materialType, bottomType, coreInfill);
            // With no matching design the entry is not added. The warning lists all six values so
            // the user can see which combination is missing.
            if (matches.Count == 0)
            {
                MessageBox.Show("The door model specified by the current configuration is not trained / available in the database:\n\n- Door Type: " + doorType + "\n- Door Leaf Type: " + leafType + "\n- Bottom Type: " + bottomType + "\n- Leaf Skin Type: " + skinType + "\n- Core Infill: " + coreInfill + "\n- Material Type: " + materialType + "\n\nPlease train this door model in the Design Logic page before adding it to development drawings.", "Model Not Trained", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string selectedModelId = null;
            // Exactly one match needs no choice and leaves selectedModelId null, as does picking
            // auto-select in the dialog. Cancelling the dialog abandons the whole add.
            if (matches.Count > 1)
            {
                ModelSelectionDialog dialog = new ModelSelectionDialog(matches);
                dialog.Owner = this;
                if (dialog.ShowDialog() != true) return;
                if (!dialog.IsAutoSelect && dialog.SelectedModel != null)
                {
                    selectedModelId = dialog.SelectedModel.Id;
                }
            }

            // CNC Flat pattern description shows leaf type, handing and core infill
            string desc = string.Format("CNC Flat pattern - {0}-{1}-{2}", lt, hd, coreInfill);

            // Index 0 of the transom and vision combos counts as none, so any later entry turns
            // the feature on.
            bool hasTransom = cbTransomType != null && cbTransomType.SelectedIndex > 0;
            bool hasVision = cbVisionType != null && cbVisionType.SelectedIndex > 0;
            double visW = 0;
            double visH = 0;
            if (hasVision)
            {
                if (txtVisW != null) double.TryParse(txtVisW.Text, out visW);
                if (txtVisH != null) double.TryParse(txtVisH.Text, out visH);
            }

            int qnty = 1;
            // A failed parse gives 0 and a negative entry stays negative. Both are raised to 1
            // here.
            if (txtQnty != null) int.TryParse(txtQnty.Text, out qnty);
            if (qnty < 1) qnty = 1;

            DevDrawingItem devItem = new DevDrawingItem
            {
                ItemNo = (devDrawingItems.Count + 1).ToString(),
                Qnty = qnty,
                Description = desc,
                Width = doorW,
                Height = doorH,
                SoWidth = width,
                SoHeight = height,
                WidthClearance = wClear,
                HeightClearance = hClear,
                LeafType = lt,
                Handing = hd,
                HardwareList = hwList,
                HardwareQtys = qList,
                DoorType = doorType,
                DoorSkinType = skinType,
                Jamb = jamb,
                HasTransom = hasTransom
            };

            // The transom height must be stored before the vision-panel evaluation below, because
            // devItem.TransomH is passed into it. Without a transom it keeps the item's default.
            if (hasTransom)
            {
                devItem.TransomType = cbTransomType.SelectedItem != null ? cbTransomType.SelectedItem.ToString() : "None";
                devItem.TransomGlassType = cbTransomGlassType.SelectedItem != null ? cbTransomGlassType.SelectedItem.ToString() : "Single";
                if (txtTransomH != null)
                {
                    double tH = 0; double.TryParse(txtTransomH.Text, out tH);
                    devItem.TransomH = tH;
                }
            }

            double undercut = 10;
            // If a text box is present but its text is not a number, the undercut becomes 0 rather
            // than 10.
            if (txtUndercut != null) double.TryParse(txtUndercut.Text, out undercut);
            // A bottom frame always overrides whatever undercut was entered.
            if (bottomType == "Bottom Frame") undercut = 0;

            // A single leaf leaves both widths at 0.
            double activeLeafW = 0, inactiveLeafW = 0;

            // Active / inactive leaf widths
            if (string.Equals(lt, "Double", StringComparison.OrdinalIgnoreCase))
            {
                // The side clearance is taken from designLogic even when it is 0, while frame
                // width and gap fall back to 40 and 4 whenever they are not positive.
                double clearance = designLogic != null ? designLogic.LeafSideClearance : 3;
                double frameW = designLogic != null && designLogic.FrameFaceWidth > 0 ? designLogic.FrameFaceWidth : 40;
                double gap = designLogic != null && designLogic.LeafBetweenGap > 0 ? designLogic.LeafBetweenGap : 4;
                // Example with defaults: door 1800 gives 1800 − 80 − 6 − 4 = 1710 of leaf width,
                // split 855 and 855.
                double avail = doorW - 2 * frameW - 2 * clearance - gap;
                activeLeafW = avail / 2.0;
                inactiveLeafW = avail / 2.0;
            }
            else if (string.Equals(lt, "Leaf & Half", StringComparison.OrdinalIgnoreCase))
            {
                // An empty box leaves the active width at 0, which the 200 minimum below then
                // raises.
                if (txtActiveLeafW != null && !string.IsNullOrEmpty(txtActiveLeafW.Text))
                {
                    double.TryParse(txtActiveLeafW.Text, out activeLeafW);
                }

                double clearance = designLogic != null ? designLogic.LeafSideClearance : 3;
                double frameW = designLogic != null && designLogic.FrameFaceWidth > 0 ? designLogic.FrameFaceWidth : 40;
                double gap = designLogic != null && designLogic.LeafBetweenGap > 0 ? designLogic.LeafBetweenGap : 4;
                double avail = doorW - 2 * frameW - 2 * clearance - gap;

                // The upper limit runs first, so the active leaf leaves at least 150 for the other
                // leaf. Example: with 1710 available, an entry of 1600 becomes 1560 and the
                // inactive leaf 150; an entry of 100 becomes 200 and the inactive leaf 1510.
                if (activeLeafW > avail - 150.0) activeLeafW = avail - 150.0;
                // When fewer than 350 is available, this 200 floor wins over the limit above, and
                // the inactive leaf gets less than 150.
                if (activeLeafW < 200.0) activeLeafW = 200.0;

                inactiveLeafW = avail - activeLeafW;
            }
            devItem.ActiveLeafW = activeLeafW;
            devItem.InactiveLeafW = inactiveLeafW;

            // Vision panel
            string visPanelType = cbVisionType.SelectedItem != null ? cbVisionType.SelectedItem.ToString() : "None";
            string visQtyStr = cbVisionQty.SelectedItem != null ? cbVisionQty.SelectedItem.ToString() : "Single";
            devItem.VisionType = visPanelType;
            devItem.VisionQty = visQtyStr;
            // The glass panel height defaults to 1500 unless designLogic gives a positive value.
            // It is passed in as the requested glass position.
            double g_y = designLogic != null && designLogic.GlassPanelHeight > 0 ? designLogic.GlassPanelHeight : 1500.0;

            // Vision panel clearance check
            var vr = DoorDrawingHelper.EvaluateVisionPanelClearance(
                doorW, doorH, lt, hd, undercut, bottomType,
                hasTransom, devItem.TransomH, hasVision,
                visW, visH, visPanelType, visQtyStr, g_y,
                activeLeafW, inactiveLeafW, designLogic);

            // A vision panel is stored only when one was chosen and the clearance check allows it.
            // In that case the checked sizes and centre height are stored, not the typed ones.
            if (hasVision && vr.IsAllowed)
            {
                devItem.HasVision      = true;
                devItem.VisionW        = vr.EffectiveVisionW;
                devItem.VisionH        = vr.EffectiveVisionH;
                devItem.GlassPanelHeight = vr.EffectiveGlassCenterY;
            }
            else
            {
                // In every other case the vision sizes are zeroed, so a rejected panel leaves no
                // stale dimensions on the item.
                devItem.HasVision = false;
                devItem.VisionW   = 0;
                devItem.VisionH   = 0;
                devItem.GlassPanelHeight = 0;
            }
            // This stays null unless the user picked a specific design in the dialog.
            devItem.SelectedModelId = selectedModelId;

            // Selected vision panel model
            if (devItem.HasVision && cbVisionModel != null && cbVisionModel.SelectedItem != null)
            {
                string vmName = cbVisionModel.SelectedItem.ToString();
                devItem.SelectedVisionModelName = vmName;
                if (designLogic != null && designLogic.VisionPanelModels != null)
                {
                    // The vision model is looked up by name, ignoring case, and only its id is
                    // stored. An unknown name keeps the name but no id.
                    var vm = designLogic.VisionPanelModels.Find(m => string.Equals(m.ModelName, vmName, StringComparison.OrdinalIgnoreCase));
                    if (vm != null) devItem.SelectedVisionModelId = vm.Id;
                }
            }

            devItem.MaterialType = materialType;
            string matReq = cbRequirement != null && cbRequirement.SelectedItem != null ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
            string matGrade = cbMaterialGrade != null && cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : "";
            double dbLeafThk = 1.0;
            // The leaf and frame combos hold name–material pairs. Their thickness replaces the
            // defaults of 1.0 and 1.5 only when something is selected.
            if (cbLeafMat != null && cbLeafMat.SelectedItem != null) { dbLeafThk = ((KeyValuePair<string, MaterialRow>)cbLeafMat.SelectedItem).Value.Thickness; }
            double dbFrameThk = 1.5;
            if (cbFrameMat != null && cbFrameMat.SelectedItem != null) { dbFrameThk = ((KeyValuePair<string, MaterialRow>)cbFrameMat.SelectedItem).Value.Thickness; }
            double visionGlassThk = 6.0;
            if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null)
            {
                // This combo's item text is parsed as a number. Text that is not numeric gives 0
                // instead of the 6.0 default.
                double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out visionGlassThk);
            }

            devItem.Requirement = matReq;
            devItem.SkinType = skinType;
            devItem.CoreInfill = coreInfill;
            devItem.MatType = materialType;
            devItem.MatGrade = matGrade;
            devItem.BottomType = bottomType;
            devItem.Undercut = undercut;
            devItem.VisionGlassThk = visionGlassThk;
            devItem.VisionPanelType = visPanelType;
            devItem.LeafThk = dbLeafThk;
            devItem.FrameThk = dbFrameThk;

            // The item is appended only after every field is set. UpdateNavBadges runs afterwards
            // so the badge counts include it.
            devDrawingItems.Add(devItem);
            UpdateNavBadges();
            MessageBox.Show("Drawing added to Development Drawings page successfully!", "Added to Drawings", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error adding development drawing: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns every stored design that matches all six values. An empty list comes back when
    /// designLogic or its model list is missing.
    /// </summary>
    private List<DoorModelDesign> GetMatchingDoorModels(string doorType, string leafType, string skinType, string materialType, string bottomType, string coreInfill)
    {
        List<DoorModelDesign> matches = new List<DoorModelDesign>();
        if (designLogic == null || designLogic.DoorModels == null) return matches;

        // Leaf type must be equal ignoring case. The extra clauses name the same three standard
        // values in upper case.
        foreach (DoorModelDesign m in designLogic.DoorModels)
        {
            // 1. Door Leaf Type
            bool leafMatch =
                string.Equals(m.DoorLeafType, leafType, StringComparison.OrdinalIgnoreCase) ||
                (string.Equals(leafType, "Single", StringComparison.OrdinalIgnoreCase) && string.Equals(m.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase) && string.Equals(m.DoorLeafType, "DOUBLE", StringComparison.OrdinalIgnoreCase)) ||
                (string.Equals(leafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase) && string.Equals(m.DoorLeafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase));

            // 2. Leaf Skin Type
            bool skinMatch =
                string.Equals(m.DoorSkinType, skinType, StringComparison.OrdinalIgnoreCase) ||
                (string.Equals(skinType, "Double", StringComparison.OrdinalIgnoreCase) && m.DoorSkinType != null && m.DoorSkinType.IndexOf("Double", StringComparison.OrdinalIgnoreCase) >= 0) ||
                (string.Equals(skinType, "Single", StringComparison.OrdinalIgnoreCase) && m.DoorSkinType != null && m.DoorSkinType.IndexOf("Single", StringComparison.OrdinalIgnoreCase) >= 0);

            // 3. Door Type
            bool typeMatch =
                string.Equals(m.DoorType, doorType, StringComparison.OrdinalIgnoreCase) ||
                (doorType != null && m.DoorType != null && (
                    (doorType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || doorType.IndexOf("standard", StringComparison.OrdinalIgnoreCase) >= 0 || doorType.IndexOf("fire", StringComparison.OrdinalIgnoreCase) >= 0 || doorType.IndexOf("clean", StringComparison.OrdinalIgnoreCase) >= 0 || doorType.IndexOf("acoustic", StringComparison.OrdinalIgnoreCase) >= 0) &&
                    (m.DoorType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || m.DoorType.IndexOf("standard", StringComparison.OrdinalIgnoreCase) >= 0 || m.DoorType.IndexOf("fire", StringComparison.OrdinalIgnoreCase) >= 0 || m.DoorType.IndexOf("clean", StringComparison.OrdinalIgnoreCase) >= 0 || m.DoorType.IndexOf("acoustic", StringComparison.OrdinalIgnoreCase) >= 0)));

            // 4. Material
            bool matMatch = string.IsNullOrEmpty(materialType) ||
                            (string.Equals(materialType, "GI", StringComparison.OrdinalIgnoreCase) && m.MaterialGI) ||
                            (string.Equals(materialType, "MS", StringComparison.OrdinalIgnoreCase) && m.MaterialMS) ||
                            (string.Equals(materialType, "SS", StringComparison.OrdinalIgnoreCase) && m.MaterialSS);

            // 5. Bottom Type
            string mBottomType = !string.IsNullOrEmpty(m.BottomType) ? m.BottomType : "Under cut";
            // A design with no bottom type counts as Under cut, which is also the form's default.
            bool bottomMatch = string.Equals(mBottomType, bottomType, StringComparison.OrdinalIgnoreCase);

            // 6. Core Infill
            string mCoreInfill = !string.IsNullOrEmpty(m.CoreInfill) ? m.CoreInfill : "None";
            // A design with no core infill counts as None, the form's default as well.
            bool infillMatch = string.Equals(mCoreInfill, coreInfill, StringComparison.OrdinalIgnoreCase);

            if (leafMatch && skinMatch && typeMatch && matMatch && bottomMatch && infillMatch)
            {
                matches.Add(m);
            }
        }
        return matches;
    }

    /// <summary>
    /// The strip starts 55 wide and clips its contents, so only the icons show until the hover
    /// animation widens it to 180.
    /// </summary>
    private UIElement CreateRightNavigationStrip(TabControl tabControl)
        {
            // Dark sidebar strip with a left border line
            Border navStrip = new Border
            {
                Width = 55,
                Background = new SolidColorBrush(Color.FromRgb(18, 18, 28)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                BorderThickness = new Thickness(1, 0, 0, 0),
                ClipToBounds = true
            };

            // LastChildFill is off so the bottom button keeps its own height at the bottom instead
            // of stretching to fill the space left.
            DockPanel dock = new DockPanel { LastChildFill = false };

            // Top Section Stack
            StackPanel topStack = new StackPanel
            {
                Margin = new Thickness(0, 20, 0, 0)
            };
            DockPanel.SetDock(topStack, Dock.Top);

            // Workflow Buttons
            TextBlock txtCalc;
            // Each handler only switches the selected tab. Highlighting is left to
            // UpdateNavigationColors.
            Button btnCalc = CreateNavButton("📊", "Estimator", () => { tabControl.SelectedItem = tabCalculator; }, out txtCalc);

            TextBlock txtInv;
            Button btnInv = CreateNavButton("📦", "Inventory", () => { tabControl.SelectedItem = tabInventory; }, out txtInv);

            Border sepLine = new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                Margin = new Thickness(8, 10, 8, 10)
            };

            // The quotation, shop drawing and dev drawing badge text blocks go into fields rather
            // than locals, unlike the other three.
            Button btnQuote = CreateNavButton("📄", "Quotation", () => { tabControl.SelectedItem = tabQuotation; }, out txtQuoteBadge);
            Button btnSD = CreateNavButton("📗", "Shop Drawing", () => { tabControl.SelectedItem = tabShopDrawing; }, out txtSdBadge);
            Button btnDev = CreateNavButton("✂", "Dev Drawing", () => { tabControl.SelectedItem = tabDevDrawing; }, out txtDevBadge);
            TextBlock txtExport;
            Button btnExport = CreateNavButton("📤", "Export", () => { tabControl.SelectedItem = tabExport; }, out txtExport);

            topStack.Children.Add(btnCalc);
            topStack.Children.Add(btnInv);
            topStack.Children.Add(sepLine);
            topStack.Children.Add(btnQuote);
            topStack.Children.Add(btnSD);
            topStack.Children.Add(btnDev);
            topStack.Children.Add(btnExport);            dock.Children.Add(topStack);

            // Bottom Button (Design Logic / Admin)
            TextBlock txtAdmin;
            Button btnAdmin = CreateNavButton("⚙", "Design Logic", () => { tabControl.SelectedItem = tabDesignLogic; }, out txtAdmin);
            // Docked to the bottom and added after the top stack, this button stays at the foot of
            // the strip at any window height.
            DockPanel.SetDock(btnAdmin, Dock.Bottom);
            btnAdmin.Margin = new Thickness(6, 0, 6, 15);
            dock.Children.Add(btnAdmin);

            navStrip.Child = dock;

            // Expand/Collapse Mouse Hover Animations
            navStrip.MouseEnter += (s, e) =>
            {
                // BeginAnimation replaces any running width animation, so a quick exit during
                // expansion shrinks from the current width, not from 180.
                DoubleAnimation anim = new DoubleAnimation(180, TimeSpan.FromSeconds(0.25)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
                navStrip.BeginAnimation(Border.WidthProperty, anim);
            };
            navStrip.MouseLeave += (s, e) =>
            {
                DoubleAnimation anim = new DoubleAnimation(55, TimeSpan.FromSeconds(0.25)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
                navStrip.BeginAnimation(Border.WidthProperty, anim);
            };

            // Register nav buttons in navigation collection
            navButtons.Clear();
            navButtons.Add(btnCalc);
            navButtons.Add(btnInv);
            navButtons.Add(btnQuote);
            navButtons.Add(btnSD);
            navButtons.Add(btnDev);
            navButtons.Add(btnExport);
            navButtons.Add(btnAdmin);

            // Called once at the end so the starting tab is highlighted before the strip is shown.
            UpdateNavigationColors();

            return navStrip;
        }

        /// <summary>
        /// Colours each nav button by comparing its index with the selected tab index. It returns
        /// early when there are no buttons or no tab control.
        /// </summary>
        private void UpdateNavigationColors()
        {
            if (navButtons == null || navButtons.Count == 0 || tabControl == null) return;
            int selectedIdx = tabControl.SelectedIndex;

            for (int i = 0; i < navButtons.Count; i++)
            {
                Button btn = navButtons[i];
                StackPanel sp = btn.Content as StackPanel;
                // Expects the button content to be a StackPanel whose first child is a Grid
                // holding the icon and whose second child is the label. Buttons built any other
                // way are left unchanged.
                if (sp != null && sp.Children.Count >= 2)
                {
                    Grid innerGrid = sp.Children[0] as Grid;
                    TextBlock txtIcon = innerGrid != null && innerGrid.Children.Count > 0 ? innerGrid.Children[0] as TextBlock : null;
                    TextBlock txtLabel = sp.Children[1] as TextBlock;

                    if (i == selectedIdx)
                    {
                        // The selected button gets a solid blue background with white, bold text.
                        btn.Background = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                        if (txtIcon != null) txtIcon.Foreground = Brushes.White;
                        if (txtLabel != null) { txtLabel.Foreground = Brushes.White; txtLabel.FontWeight = FontWeights.Bold; }
                    }
                    else
                    {
                        btn.Background = Brushes.Transparent;
                        // Unselected buttons are transparent. Their icon and label colours follow
                        // isDarkMode, and each label goes back to semibold.
                        if (txtIcon != null) txtIcon.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(75, 85, 99));
                        if (txtLabel != null) { txtLabel.Foreground = isDarkMode ? Brushes.LightGray : new SolidColorBrush(Color.FromRgb(75, 85, 99)); txtLabel.FontWeight = FontWeights.SemiBold; }
                    }
                }
            }
        }
    }
}
