/*
 * Keeps a shared list of client names on companyProfile and copies it into up to three client-name
 * combo boxes. It also turns the door fields currently on screen into one ShopDrawingItem appended
 * to shopDrawingItems. PromptAddClientName shows a code-built modal dialog; on confirmation it
 * stores the new name, saves the profile, and calls UpdateClientNameComboBoxes so every screen
 * lists and selects that name. AddCurrentDoorToShopDrawing reads the size, option and hardware
 * controls, deducts clearances and resolves hardware rows against db.HardwareItems. It then
 * derives leaf widths from designLogic settings before adding the item and refreshing the
 * navigation badges.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Builds the whole dialog in code with no XAML; the client list changes only when the user
        /// presses Add with text that is not blank.
        /// </summary>
        private void PromptAddClientName()
        {
            Window dlg = new Window
            {
                Title = "Add Client Name",
                Width = 350,
                Height = 150,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                ResizeMode = ResizeMode.NoResize
            };

            StackPanel sp = new StackPanel { Margin = new Thickness(15) };
            sp.Children.Add(new TextBlock { Text = "Enter Client Name:", Margin = new Thickness(0, 0, 0, 8), Foreground = Brushes.LightGray });

            TextBox txtNewName = new TextBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(20, 20, 25)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
            };
            sp.Children.Add(txtNewName);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 15, 0, 0) };
            Button btnOk = new Button { Content = "Add", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0), Background = new SolidColorBrush(Color.FromRgb(80, 80, 200)), Foreground = Brushes.White };
            Button btnCancel = new Button { Content = "Cancel", Width = 70, Height = 24, Background = new SolidColorBrush(Color.FromRgb(50, 50, 60)), Foreground = Brushes.White };

            // Setting DialogResult is what makes ShowDialog below return true; closing with the
            // title-bar button leaves it unset and counts as a cancel.
            btnOk.Click += (s, e) => { dlg.DialogResult = true; dlg.Close(); };
            btnCancel.Click += (s, e) => { dlg.DialogResult = false; dlg.Close(); };

            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            sp.Children.Add(buttons);

            dlg.Content = sp;

            // ShowDialog returns a nullable bool, so the comparison with true treats both false
            // and null as cancel.
            if (dlg.ShowDialog() == true)
            {
                // Trimming makes a whitespace-only entry empty, so it is ignored, and stores "ABC"
                // rather than " ABC ".
                string n = txtNewName.Text.Trim();
                if (!string.IsNullOrEmpty(n))
                {
                    // The list may be null in a fresh profile, so it is created here before the
                    // first add.
                    if (companyProfile.ClientNames == null) companyProfile.ClientNames = new List<string>();
                    // List.Contains compares case-sensitively, so "abc" and "ABC" are kept as two
                    // entries. An exact duplicate is not saved again but is still selected in the
                    // combo boxes.
                    if (!companyProfile.ClientNames.Contains(n))
                    {
                        companyProfile.ClientNames.Add(n);
                        SaveCompanyProfileSettings();
                        UpdateClientNameComboBoxes(n);
                    }
                    else
                    {
                        UpdateClientNameComboBoxes(n);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each combo box from scratch so its items always mirror
        /// companyProfile.ClientNames; a control that is null is skipped. When selectName is given,
        /// it is set as both SelectedItem and Text so the box shows it.
        /// </summary>
        private void UpdateClientNameComboBoxes(string selectName = null)
        {
            // Same lazy creation as in PromptAddClientName, so this can run before any name has
            // been added.
            if (companyProfile.ClientNames == null) companyProfile.ClientNames = new List<string>();
            var names = companyProfile.ClientNames;

            if (txtQuoteClientName != null)
            {
                txtQuoteClientName.Items.Clear();
                foreach (var n in names) txtQuoteClientName.Items.Add(n);
                if (selectName != null)
                {
                    txtQuoteClientName.SelectedItem = selectName;
                    txtQuoteClientName.Text = selectName;
                }
            }

            if (txtSdClientName != null)
            {
                txtSdClientName.Items.Clear();
                foreach (var n in names) txtSdClientName.Items.Add(n);
                if (selectName != null)
                {
                    txtSdClientName.SelectedItem = selectName;
                    txtSdClientName.Text = selectName;
                }
            }

            if (txtDevClientName != null)
            {
                txtDevClientName.Items.Clear();
                foreach (var n in names) txtDevClientName.Items.Add(n);
                if (selectName != null)
                {
                    txtDevClientName.SelectedItem = selectName;
                    txtDevClientName.Text = selectName;
                }
            }
        }

        /// <summary>
        /// The item is added to shopDrawingItems only near the end, so an exception in any earlier
        /// step shows the error box and adds nothing.
        /// </summary>
        private void AddCurrentDoorToShopDrawing()
        {
            try
            {
                double inputW = 0, inputH = 0;        // Shutter / SO sizes entered by user
                double drawingW = 0, drawingH = 0;   // Manufacturing sizes after clearance deduction
                double transomH = 0, visW = 200, visH = 300;
                double jamb = 0, underCut = 0;

                // A failed TryParse sets the out value to 0, so a blank or non-numeric size
                // becomes 0.
                double.TryParse(txtWidth.Text, out inputW);
                double.TryParse(txtHeight.Text, out inputH);

                // Deduct clearance for manufacturing size if mode is Shutter
                double wCl = GetWidthClearance();
                double hCl = GetHeightClearance();
                // The clearance is deducted only if the result stays at least 100. With an input
                // of 900 and a clearance of 10 the width becomes 890; with an input of 50 it stays
                // 50, because 40 would be under 100.
                drawingW = (inputW - wCl >= 100) ? (inputW - wCl) : inputW;
                drawingH = (inputH - hCl >= 100) ? (inputH - hCl) : inputH;

                double.TryParse(txtJamb.Text, out jamb);
                double.TryParse(txtUndercut.Text, out underCut);

                // A bottom frame replaces the undercut, so any undercut the user entered is forced
                // to 0.
                if (cbBottomType != null && cbBottomType.SelectedItem != null && cbBottomType.SelectedItem.ToString() == "Bottom Frame")
                {
                    underCut = 0;
                }
                // Each option falls back to a fixed default when nothing is selected, so the item
                // never holds a null string for these fields.
                string leafType = cbLeafType.SelectedItem != null ? cbLeafType.SelectedItem.ToString() : "Single";
                string handing = cbHanding.SelectedItem != null ? cbHanding.SelectedItem.ToString() : "";
                string doorType = cbDoorType.SelectedItem != null ? cbDoorType.SelectedItem.ToString() : "Swinging Door";
                string skinType = cbSkinType.SelectedItem != null ? cbSkinType.SelectedItem.ToString() : "Single Skin";
                string coreInfill = cbCoreInfill.SelectedItem != null ? cbCoreInfill.SelectedItem.ToString() : "None";
                string matType = cbMaterialType.SelectedItem != null ? cbMaterialType.SelectedItem.ToString() : "";
                string matGrade = cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : "";

                // Index 0 is treated as no transom or vision; an unselected box (index -1) also
                // counts as none.
                bool hasTransom = cbTransomType.SelectedIndex > 0;
                bool hasVision = cbVisionType.SelectedIndex > 0;
                string tTransom = cbTransomType.SelectedItem != null ? cbTransomType.SelectedItem.ToString() : "None";
                string tVision = cbVisionType.SelectedItem != null ? cbVisionType.SelectedItem.ToString() : "None";

                // Transom height stays 0 unless a transom is chosen.
                if (hasTransom && txtTransomH != null) double.TryParse(txtTransomH.Text, out transomH);
                // The 200 x 300 vision defaults survive only when no vision is chosen; a blank
                // vision box fails TryParse and sets that dimension to 0.
                if (hasVision)
                {
                    if (txtVisW != null) double.TryParse(txtVisW.Text, out visW);
                    if (txtVisH != null) double.TryParse(txtVisH.Text, out visH);
                }

                // The S/O sizes appear in the description only when a clearance was actually
                // applied. With clearances 10 and 5 and an input of 900x2100, it reads "890x2095mm
                // (S/O: 900x2100mm, ...)".
                string desc = (wCl > 0 || hCl > 0)
                    ? $"Shop Drawing - {drawingW}x{drawingH}mm (S/O: {inputW}x{inputH}mm, {leafType}, {handing})"
                    : $"Shop Drawing - {drawingW}x{drawingH}mm ({leafType}, {handing})";

                // These are parallel lists: hardwareQtys[i] is the quantity for
                // selectedHardware[i], so both are appended together or not at all.
                List<string> selectedHardware = new List<string>();
                List<int> hardwareQtys = new List<int>();
                if (panelHardwareRows != null)
                {
                    foreach (UIElement el in panelHardwareRows.Children)
                    {
                        if (el is Grid row)
                        {
                            // Row cells are picked by grid column: 1 is category, 3 is brand, 4 is
                            // model and 5 is quantity; controls in other columns are ignored.
                            string cat = "", brand = "", model = "", qty = "1";
                            foreach (object ch in row.Children)
                            {
                                ComboBox cb = ch as ComboBox;
                                TextBox tx = ch as TextBox;
                                if (cb != null && Grid.GetColumn(cb) == 1 && cb.SelectedItem != null) cat = cb.SelectedItem.ToString();
                                if (cb != null && Grid.GetColumn(cb) == 3 && cb.SelectedItem != null) brand = cb.SelectedItem.ToString();
                                if (cb != null && Grid.GetColumn(cb) == 4 && cb.SelectedItem != null) model = GetSelectedModelName(cb.SelectedItem);
                                if (tx != null && Grid.GetColumn(tx) == 5) qty = tx.Text;
                            }
                            // A row with no model is skipped. Otherwise the first catalogue entry
                            // matching category, brand and model (ignoring case) is taken, and a
                            // row with no match adds nothing.
                            if (!string.IsNullOrEmpty(model))
                            {
                                foreach (HardwareRow hw in db.HardwareItems)
                                {
                                    if (string.Equals(hw.Category, cat, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(hw.Brand, brand, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(hw.Model, model, StringComparison.OrdinalIgnoreCase))
                                    {
                                        selectedHardware.Add(hw.Id);
                                        int qInt = 1;
                                        // TryParse writes 0 on failure, so a non-numeric quantity
                                        // is stored as 0, not the initial 1.
                                        int.TryParse(qty, out qInt);
                                        hardwareQtys.Add(qInt);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // A blank, non-numeric, zero or negative quantity all end up as 1.
                int qnty = 1;
                if (txtQnty != null) int.TryParse(txtQnty.Text, out qnty);
                if (qnty < 1) qnty = 1;

                // ItemNo is the list length plus one, so numbering follows the current count of
                // items.
                ShopDrawingItem plan = new ShopDrawingItem
                {
                    ItemNo = (shopDrawingItems.Count + 1).ToString(),
                    Qnty = qnty,
                    Description = desc,
                    Width = drawingW,       // Manufacturing size (after Shutter clearance deduction)
                    Height = drawingH,       // Manufacturing size
                    SoWidth = inputW,        // Shutter size / SO as entered by user
                    SoHeight = inputH,       // Shutter size / SO as entered by user
                    WidthClearance = wCl,
                    HeightClearance = hCl,
                    Jamb = jamb,
                    Undercut = underCut,
                    Requirement = cbRequirement != null && cbRequirement.SelectedItem != null ? cbRequirement.SelectedItem.ToString() : "Door Complete Set",
                    DoorType = doorType,
                    SkinType = skinType,
                    CoreInfill = coreInfill,
                    BottomType = cbBottomType != null && cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut",
                    MatType = matType,
                    MatGrade = matGrade,
                    TransomH = transomH,
                    VisW = visW,
                    VisH = visH,
                    LeafType = leafType,
                    Handing = handing,
                    HasTransom = hasTransom,
                    TransomType = tTransom,
                    HasVision = hasVision,
                    VisionType = tVision,
                    VisionQty = cbVisionQty.SelectedItem != null ? cbVisionQty.SelectedItem.ToString() : "Single",
                    VisionGlassThk = ((Func<double>)(() =>
                    {
                        // Glass thickness: use ComboBox SelectedItem parsed as mm value
                        double g = 6.0;
                        // Falls back to 6 mm when nothing is selected, or when the selection fails
                        // to parse or parses as zero or less.
                        if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null)
                            double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out g);
                        return g > 0 ? g : 6.0;
                    }))(),
                    HardwareList = selectedHardware,
                    HardwareQtys = hardwareQtys,
                    LeafMatThickness = GetThicknessOnly(cbLeafMat != null ? cbLeafMat.SelectedItem : null),
                    FrameMatThickness = GetThicknessOnly(cbFrameMat != null ? cbFrameMat.SelectedItem : null),
                };
                // ── Pair-aware leaf width (uses drawing-size W = manufacturing size) ──
                double actLW = 0, inactLW = 0;
                // For a double door, the width left after two frame faces, two side clearances and
                // the centre gap is split equally. With a width of 1800 and defaults 40, 3 and 4,
                // that gives 1800 − 80 − 6 − 4 = 1710, so each leaf is 855. A zero
                // LeafSideClearance from designLogic is used as is, while frame width and gap fall
                // back when they are not positive.
                if (string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase))
                {
                    double lsc = designLogic != null ? designLogic.LeafSideClearance : 3.0;
                    double ffw = (designLogic != null && designLogic.FrameFaceWidth > 0) ? designLogic.FrameFaceWidth : 40.0;
                    double bgap = (designLogic != null && designLogic.LeafBetweenGap > 0) ? designLogic.LeafBetweenGap : 4.0;
                    double ntp = drawingW - 2 * ffw - 2 * lsc - bgap;   // leaf assembly width
                    actLW = ntp / 2.0;
                    inactLW = ntp / 2.0;
                }
                else if (string.Equals(leafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase))
                {
                    // The typed active width is limited to at most ntp − 150 and then to at least
                    // 200; the minimum is applied last, so it wins when ntp is small. With a width
                    // of 1200, ntp is 1110, so an entry of 1000 becomes 960 (inactive 150). A
                    // blank entry becomes 200 (inactive 910).
                    if (txtActiveLeafW != null && !string.IsNullOrEmpty(txtActiveLeafW.Text))
                        double.TryParse(txtActiveLeafW.Text, out actLW);
                    double lsc = designLogic != null ? designLogic.LeafSideClearance : 3.0;
                    double ffw = (designLogic != null && designLogic.FrameFaceWidth > 0) ? designLogic.FrameFaceWidth : 40.0;
                    double bgap = (designLogic != null && designLogic.LeafBetweenGap > 0) ? designLogic.LeafBetweenGap : 4.0;
                    double ntp = drawingW - 2 * ffw - 2 * lsc - bgap;
                    if (actLW > ntp - 150) actLW = ntp - 150;
                    if (actLW < 200) actLW = 200;
                    inactLW = ntp - actLW;
                }
                // Leaf types other than Double and Leaf & Half leave both widths at 0.
                plan.ActiveLeafW = actLW;
                plan.InactiveLeafW = inactLW;

                shopDrawingItems.Add(plan);
                // Called only after the new item is in shopDrawingItems.
                UpdateNavBadges();
                MessageBox.Show("Drawing added to Shop Drawings page successfully!", "Added to Shop Drawings", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding shop drawing: " + ex.Message);
            }
        }
    }
}
