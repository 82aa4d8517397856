/*
 * Builds the editable rows of hardware clearance heights, shows or hides design inputs to match
 * the current selections, and rebuilds the material grade list. AddClearanceRow creates one Grid
 * per row, with its own handlers that show or hide the second and third height columns, and stores
 * the row's input controls in its Tag. SyncInputVisibilityAndRecalc reads the scope selection
 * first and collapses field containers through SetFieldVisibility. It then refills the handing and
 * vision model lists, keeping the earlier pick when it is still offered, and ends with
 * RecalculateAndRedraw. SyncMaterialGradesAndRecalc does nothing while
 * isReloadingDatabaseDropdowns is set; otherwise it rebuilds grades from db.MaterialPrices and
 * then calls ReloadMaterialPricesList. All of them share the window's named controls and the
 * designLogic, db and isDarkMode fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class TestRunner : System.Windows.Window
    {
        #region Refresh & Calculation Logic

        /// <summary>
        /// Appends one clearance row to panelDlHwClearances. With existing, it restores the saved
        /// category, type and three heights; without it, the row starts on the first category with
        /// every height at "0". Each row's controls are captured only by that row's lambdas, so
        /// rows keep separate state, and the Tag array is the only outside handle to them.
        /// </summary>
        private void AddClearanceRow(HardwareClearanceHeight existing = null)
        {
            // Returns before building anything, so a call made before the panel exists adds no row
            // and raises no error.
            if (panelDlHwClearances == null) return;

            var rowGrid = new System.Windows.Controls.Grid();
            rowGrid.Margin = new System.Windows.Thickness(0, 3, 0, 3);
            // Six columns: category, type, first, second and third height, then an auto-sized
            // delete column; the star weights share the remaining width in the ratio 1.1 : 1.1 :
            // 0.8 : 0.8 : 0.8.
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.1, System.Windows.GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.1, System.Windows.GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(0.8, System.Windows.GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(0.8, System.Windows.GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(0.8, System.Windows.GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            // Brushes are picked once from isDarkMode when the row is built and assigned directly,
            // so a later theme change does not recolour rows that already exist.
            var bgBrush = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 45)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            var fgBrush = isDarkMode ? System.Windows.Media.Brushes.White : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(17, 24, 39));
            var borderBrush = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(60, 60, 80)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 213, 219));

            var spCat = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0) };
            spCat.Children.Add(new System.Windows.Controls.TextBlock { Text = "Category", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 8, Margin = new System.Windows.Thickness(0, 0, 0, 2), Height = 12 });
            var cbCat = new System.Windows.Controls.ComboBox { Height = 22, Background = bgBrush, Foreground = fgBrush, BorderBrush = borderBrush, FontSize = 10 };
            // Fixed category list; the matching type list is not held here but comes from
            // GetTypesForCategory whenever a category is selected.
            string[] rawCats = new string[] { "Lock", "Handle", "Bolt Hardware", "Door Closer", "Protection Hardware", "Fastener" };
            foreach (var c in rawCats) cbCat.Items.Add(c);
            spCat.Children.Add(cbCat);
            System.Windows.Controls.Grid.SetColumn(spCat, 0);
            rowGrid.Children.Add(spCat);

            var spType = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0) };
            spType.Children.Add(new System.Windows.Controls.TextBlock { Text = "Type", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 8, Margin = new System.Windows.Thickness(0, 0, 0, 2), Height = 12 });
            var cbType = new System.Windows.Controls.ComboBox { Height = 22, Background = bgBrush, Foreground = fgBrush, BorderBrush = borderBrush, FontSize = 10 };
            spType.Children.Add(cbType);
            System.Windows.Controls.Grid.SetColumn(spType, 1);
            rowGrid.Children.Add(spType);

            var spHeight = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0) };
            // The starting label is only a default; updateLabels rewrites all three labels to
            // match the selected type.
            var lblHeight = new System.Windows.Controls.TextBlock { Text = "Height 1st", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 8, Margin = new System.Windows.Thickness(0, 0, 0, 2), Height = 12 };
            var txtHeight = new System.Windows.Controls.TextBox { Height = 22, Background = bgBrush, Foreground = fgBrush, BorderBrush = borderBrush, FontSize = 10, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };

            var gridHeightActions = new System.Windows.Controls.Grid();
            gridHeightActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) });
            gridHeightActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            txtHeight.Margin = new System.Windows.Thickness(0, 0, 2, 0);
            System.Windows.Controls.Grid.SetColumn(txtHeight, 0);
            gridHeightActions.Children.Add(txtHeight);

            // The "+" button opens the second height column and then the third;
            // updateAddButtonVisibility hides it once both are showing.
            var btnAddHeight = new System.Windows.Controls.Button
            {
                Content = "+",
                Width = 18,
                Height = 22,
                Background = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 55, 75)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(225, 235, 245)),
                Foreground = isDarkMode ? System.Windows.Media.Brushes.LightSkyBlue : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 50, 120)),
                BorderBrush = borderBrush,
                BorderThickness = new System.Windows.Thickness(1),
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Padding = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Add next height"
            };
            System.Windows.Controls.Grid.SetColumn(btnAddHeight, 1);
            gridHeightActions.Children.Add(btnAddHeight);

            spHeight.Children.Add(lblHeight);
            spHeight.Children.Add(gridHeightActions);
            System.Windows.Controls.Grid.SetColumn(spHeight, 2);
            rowGrid.Children.Add(spHeight);

            // The second and third columns start collapsed and appear only through the "+" button,
            // the CamLock or FlushBolt branches of updateLabels, or saved heights above zero.
            var spTopMax = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0), Visibility = System.Windows.Visibility.Collapsed };
            var lblTopMax = new System.Windows.Controls.TextBlock { Text = "Height 2nd", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 8, Margin = new System.Windows.Thickness(0, 0, 0, 2), Height = 12 };
            var txtTopMax = new System.Windows.Controls.TextBox { Height = 22, Background = bgBrush, Foreground = fgBrush, BorderBrush = borderBrush, FontSize = 10, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };

            var gridTopActions = new System.Windows.Controls.Grid();
            gridTopActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) });
            gridTopActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            txtTopMax.Margin = new System.Windows.Thickness(0, 0, 2, 0);
            System.Windows.Controls.Grid.SetColumn(txtTopMax, 0);
            gridTopActions.Children.Add(txtTopMax);

            // Removing the second height also removes the third, see its click handler, so this
            // button clears both columns.
            var btnCloseTopMax = new System.Windows.Controls.Button
            {
                Content = "✕",
                Width = 18,
                Height = 22,
                Background = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 25, 25)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 226, 226)),
                Foreground = isDarkMode ? System.Windows.Media.Brushes.White : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(185, 28, 28)),
                BorderBrush = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 45, 45)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(252, 165, 165)),
                BorderThickness = new System.Windows.Thickness(1),
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 10,
                Padding = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Remove 2nd height"
            };
            System.Windows.Controls.Grid.SetColumn(btnCloseTopMax, 1);
            gridTopActions.Children.Add(btnCloseTopMax);

            spTopMax.Children.Add(lblTopMax);
            spTopMax.Children.Add(gridTopActions);
            System.Windows.Controls.Grid.SetColumn(spTopMax, 3);
            rowGrid.Children.Add(spTopMax);

            var spThird = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0), Visibility = System.Windows.Visibility.Collapsed };
            var lblThird = new System.Windows.Controls.TextBlock { Text = "Height 3rd", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 8, Margin = new System.Windows.Thickness(0, 0, 0, 2), Height = 12 };
            var txtThird = new System.Windows.Controls.TextBox { Height = 22, Background = bgBrush, Foreground = fgBrush, BorderBrush = borderBrush, FontSize = 10, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };

            var gridThirdActions = new System.Windows.Controls.Grid();
            gridThirdActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) });
            gridThirdActions.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            txtThird.Margin = new System.Windows.Thickness(0, 0, 2, 0);
            System.Windows.Controls.Grid.SetColumn(txtThird, 0);
            gridThirdActions.Children.Add(txtThird);

            var btnCloseThird = new System.Windows.Controls.Button
            {
                Content = "✕",
                Width = 18,
                Height = 22,
                Background = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 25, 25)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 226, 226)),
                Foreground = isDarkMode ? System.Windows.Media.Brushes.White : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(185, 28, 28)),
                BorderBrush = isDarkMode ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 45, 45)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(252, 165, 165)),
                BorderThickness = new System.Windows.Thickness(1),
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 10,
                Padding = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Remove 3rd height"
            };
            System.Windows.Controls.Grid.SetColumn(btnCloseThird, 1);
            gridThirdActions.Children.Add(btnCloseThird);

            spThird.Children.Add(lblThird);
            spThird.Children.Add(gridThirdActions);
            System.Windows.Controls.Grid.SetColumn(spThird, 4);
            rowGrid.Children.Add(spThird);

            // Hides "+" only when both extra columns are visible, which caps a row at three
            // heights.
            Action updateAddButtonVisibility = () =>
            {
                if (spTopMax.Visibility == System.Windows.Visibility.Visible && spThird.Visibility == System.Windows.Visibility.Visible)
                    btnAddHeight.Visibility = System.Windows.Visibility.Collapsed;
                else
                    btnAddHeight.Visibility = System.Windows.Visibility.Visible;
            };

            btnAddHeight.Click += (s, e) =>
            {
                // The first click opens column two and the next click opens column three; after
                // that the button is hidden, so no further click reaches here.
                if (spTopMax.Visibility != System.Windows.Visibility.Visible)
                    spTopMax.Visibility = System.Windows.Visibility.Visible;
                else if (spThird.Visibility != System.Windows.Visibility.Visible)
                    spThird.Visibility = System.Windows.Visibility.Visible;
                updateAddButtonVisibility();
            };

            btnCloseTopMax.Click += (s, e) =>
            {
                // The value is reset to "0" rather than left alone, so a removed height no longer
                // carries its old number in the row's text box.
                txtTopMax.Text = "0";
                spTopMax.Visibility = System.Windows.Visibility.Collapsed;
                // A third height is never left showing without a second, so closing the second
                // also zeroes and collapses the third.
                if (spThird.Visibility == System.Windows.Visibility.Visible)
                {
                    txtThird.Text = "0";
                    spThird.Visibility = System.Windows.Visibility.Collapsed;
                }
                updateAddButtonVisibility();
            };

            btnCloseThird.Click += (s, e) =>
            {
                // Closing the third column leaves the second column and its value untouched.
                txtThird.Text = "0";
                spThird.Visibility = System.Windows.Visibility.Collapsed;
                updateAddButtonVisibility();
            };

            var spDel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 0) };
            // A blank spacer 12 high with a bottom margin of 2 matches the label line above the
            // other columns, so the delete button lines up with the inputs.
            spDel.Children.Add(new System.Windows.Controls.TextBlock { Text = " ", Height = 12, Margin = new System.Windows.Thickness(0, 0, 0, 2) });
            var btnDel = new System.Windows.Controls.Button
            {
                Content = "✕",
                Width = 22,
                Height = 22,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new System.Windows.Thickness(0),
                FontWeight = FontWeights.Bold,
                Padding = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            spDel.Children.Add(btnDel);
            System.Windows.Controls.Grid.SetColumn(spDel, 5);
            rowGrid.Children.Add(spDel);

            btnDel.Click += (s, e) =>
            {
                // Removes only the row from the panel; no recalculation is started here.
                panelDlHwClearances.Children.Remove(rowGrid);
            };

            // Changing the category clears and refills the type list and selects its first entry;
            // that selection raises cbType.SelectionChanged, which runs updateLabels. updateLabels
            // is declared later, but this handler only runs on events, after it exists.
            cbCat.SelectionChanged += (s, e) =>
            {
                if (cbCat.SelectedItem != null)
                {
                    string selCat = cbCat.SelectedItem.ToString();
                    cbType.Items.Clear();
                    var types = GetTypesForCategory(selCat, designLogic, db);
                    foreach (var t in types) cbType.Items.Add(t);
                    // An empty type list leaves the type unselected; updateLabels then skips its
                    // work because SelectedItem is null.
                    if (cbType.Items.Count > 0) cbType.SelectedIndex = 0;
                }
            };

            // Sets the labels, the visibility of the columns and close buttons, and the "+" button
            // from the current type and category. It does nothing while no type is selected, for
            // example right after the type list is cleared.
            Action updateLabels = () =>
            {
                if (cbType.SelectedItem != null)
                {
                    string t = cbType.SelectedItem.ToString();
                    string c = cbCat.SelectedItem != null ? cbCat.SelectedItem.ToString() : "";
                    
                    // Bolt and cam lock types are matched with spaces removed and case ignored, so
                    // "Flush Bolt" and "flushbolt" both count as a flush bolt.
                    bool isFlush = t.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase);
                    bool isTower = t.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase);
                    // A closer counts here only when the category is "Door Closer" and the type is
                    // exactly "Surface Mounted" or "Concealed", ignoring case; spaces are not
                    // removed for this test.
                    bool isConcealed = c.Equals("Door Closer", StringComparison.OrdinalIgnoreCase) && (t.Equals("Surface Mounted", StringComparison.OrdinalIgnoreCase) || t.Equals("Concealed", StringComparison.OrdinalIgnoreCase));
                    
                    // A cam lock needs all three values, so both extra columns are forced open and
                    // their close buttons hidden; updateAddButtonVisibility at the end then hides
                    // "+".
                    if (t.Replace(" ", "").Equals("CamLock", StringComparison.OrdinalIgnoreCase))
                    {
                        lblHeight.Text = "Bot Clearance";
                        lblTopMax.Text = "Top Clearance";
                        lblThird.Text = "Height";
                        spTopMax.Visibility = System.Windows.Visibility.Visible;
                        spThird.Visibility = System.Windows.Visibility.Visible;
                        btnCloseTopMax.Visibility = System.Windows.Visibility.Collapsed;
                        btnCloseThird.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (isTower || isConcealed)
                    {
                        // Tower bolts and the two closer types only get "top clearance" labels;
                        // the columns that are currently showing stay as they are.
                        lblHeight.Text = "Top Clearance 1st";
                        lblTopMax.Text = "Top Clearance 2nd";
                        lblThird.Text = "Top Clearance 3rd";
                        btnCloseTopMax.Visibility = System.Windows.Visibility.Visible;
                        btnCloseThird.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (isFlush)
                    {
                        lblHeight.Text = "Height 1st";
                        lblTopMax.Text = "Height 2nd";
                        lblThird.Text = "Height 3rd";
                        spTopMax.Visibility = System.Windows.Visibility.Visible;
                        btnCloseTopMax.Visibility = System.Windows.Visibility.Collapsed;
                        btnCloseThird.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // Any other type restores the height labels and both close buttons.
                        // Columns opened by an earlier cam lock choice stay visible until they are
                        // closed by hand.
                        lblHeight.Text = "Height 1st";
                        lblTopMax.Text = "Height 2nd";
                        lblThird.Text = "Height 3rd";
                        btnCloseTopMax.Visibility = System.Windows.Visibility.Visible;
                        btnCloseThird.Visibility = System.Windows.Visibility.Visible;
                    }
                    // Runs after the branches that force columns open, so "+" reflects the final
                    // visibility.
                    updateAddButtonVisibility();
                }
            };

            cbType.SelectionChanged += (s, e) =>
            {
                updateLabels();
            };

            // Setting cbCat.SelectedItem raises the category handler, which fills the types and
            // selects the first one. The explicit refill below makes the type list match
            // existing.Category even when that category is not one of the fixed items, in which
            // case the combo stays unselected and no event fires.
            if (existing != null)
            {
                cbCat.SelectedItem = existing.Category;
                cbType.Items.Clear();
                var types = GetTypesForCategory(existing.Category ?? "", designLogic, db);
                foreach (var t in types) cbType.Items.Add(t);
                // If the saved type is not among the types returned, the combo is left without a
                // selection and updateLabels does nothing.
                cbType.SelectedItem = existing.Type;
                
                txtHeight.Text = existing.Height.ToString();
                txtTopMax.Text = existing.TopMaxHeight.ToString();
                txtThird.Text = existing.ThirdHeight.ToString();
                
                // updateLabels runs before the saved values are checked, so a cam lock opens both
                // columns first. For other types, ThirdHeight above zero opens both columns, for
                // example TopMaxHeight 0 with ThirdHeight 900 still shows both. TopMaxHeight above
                // zero alone opens only the second.
                updateLabels();
                if (existing.ThirdHeight > 0) 
                {
                    spTopMax.Visibility = System.Windows.Visibility.Visible;
                    spThird.Visibility = System.Windows.Visibility.Visible;
                }
                else if (existing.TopMaxHeight > 0) 
                {
                    spTopMax.Visibility = System.Windows.Visibility.Visible;
                }
                updateAddButtonVisibility();
            }
            else
            {
                // Selecting index 0 picks "Lock" and raises the category handler, which fills the
                // type list before the heights are set to "0".
                cbCat.SelectedIndex = 0;
                txtHeight.Text = "0";
                txtTopMax.Text = "0";
                txtThird.Text = "0";
                
                updateLabels();
                updateAddButtonVisibility();
            }

            // The Tag holds the row's controls in a fixed order: category, type, then the first,
            // second and third height boxes. Changing this order changes which index holds which
            // control.
            rowGrid.Tag = new object[] { cbCat, cbType, txtHeight, txtTopMax, txtThird };
            // The row is added to the panel only after it is fully built and populated.
            panelDlHwClearances.Children.Add(rowGrid);
        }

        /// <summary>
        /// Hides the combo's direct parent rather than the combo itself, so the label and the combo
        /// inside that container vanish together. A null combo, or a parent that is not a
        /// FrameworkElement, is ignored.
        /// </summary>
        private void SetFieldVisibility(System.Windows.Controls.ComboBox cb, System.Windows.Visibility vis)
        {
            if (cb != null)
            {
                var panel = cb.Parent as System.Windows.FrameworkElement;
                if (panel != null) panel.Visibility = vis;
            }
        }

        /// <summary>
        /// Brings every dependent input in line with the scope, leaf, transom, bottom and vision
        /// selections, then recalculates and redraws.
        /// </summary>
        private void SyncInputVisibilityAndRecalc()
        {
            // Returns without recalculating while any required control is missing, so nothing is
            // redrawn until all of them exist.
            if (cbRequirement == null || cbTransomType == null || cbTransomGlassType == null ||
                cbVisionType == null || cbLeafType == null || cbVisionQty == null || activeLeafWInputPanel == null)
                return;

            // Configure handing options dynamically based on whether the door is single or double
            if (cbHanding != null && cbLeafType.SelectedItem != null)
            {
                string lt = cbLeafType.SelectedItem.ToString();
                // The current handing is captured before Items.Clear, because clearing the list
                // drops the selection.
                string curHanding = cbHanding.SelectedItem != null ? cbHanding.SelectedItem.ToString() : "";
                cbHanding.Items.Clear();
                // "Single" gets the first set of four codes; any other leaf type gets the set
                // ending in "A". The earlier pick is kept when it is in the new set; otherwise the
                // first entry is chosen. For example, "RH" under Single becomes "LHA" after
                // switching to a double leaf type.
                if (lt == "Single")
                {
                    cbHanding.Items.Add("LH");
                    cbHanding.Items.Add("RH");
                    cbHanding.Items.Add("LHR");
                    cbHanding.Items.Add("RHR");
                    if (curHanding == "LH" || curHanding == "RH" || curHanding == "LHR" || curHanding == "RHR")
                        cbHanding.SelectedItem = curHanding;
                    else
                        cbHanding.SelectedIndex = 0;
                }
                else
                {
                    cbHanding.Items.Add("LHA");
                    cbHanding.Items.Add("RHA");
                    cbHanding.Items.Add("LHRA");
                    cbHanding.Items.Add("RHRA");
                    if (curHanding == "LHA" || curHanding == "RHA" || curHanding == "LHRA" || curHanding == "RHRA")
                        cbHanding.SelectedItem = curHanding;
                    else
                        cbHanding.SelectedIndex = 0;
                }
            }

            // With nothing selected, the scope is treated as "Door Complete Set", which is neither
            // leaf-only nor frame-only, so every field stays visible.
            string req = cbRequirement.SelectedItem != null ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
            bool isLeafOnly = req == "Door Leaf only";
            bool isFrameOnly = req == "Frame only";

            // Doors & Makes section: Hide Leaf & Core Dropdowns if Frame only
            SetFieldVisibility(cbLeafType, isFrameOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            SetFieldVisibility(cbSkinType, isFrameOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            SetFieldVisibility(cbCoreInfill, isFrameOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            SetFieldVisibility(cbVisionType, isFrameOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            SetFieldVisibility(cbLeafMat, isFrameOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            // Frame material is the only field that a leaf-only scope hides; frame-only hides the
            // five leaf-related fields above.
            SetFieldVisibility(cbFrameMat, isLeafOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);

            // Hardware selection block: always shown regardless of requirement
            if (cardHwSelect != null) cardHwSelect.Visibility = System.Windows.Visibility.Visible;

            // Transom
            string transomSel = cbTransomType.SelectedItem != null ? cbTransomType.SelectedItem.ToString() : "";
            bool isTG = transomSel == "Fixed Glass";
            // isTLGrid is a case-sensitive substring test, so "Fixed Glass" sets both isTG and
            // isTLGrid, and any type containing "Louver" sets only isTLGrid.
            bool isTLGrid = transomSel.Contains("Louver") || transomSel.Contains("Glass");
            // Index 0 counts as no transom; any later entry shows the transom height input.
            bool isTransomChosen = cbTransomType.SelectedIndex > 0;
            transomGlassTypeInputPanel.Visibility = isTG ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            transomHInputPanel.Visibility = isTransomChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (cbBottomType != null && undercutInputPanel != null)
            {
                // With no bottom type selected, "Under cut" is assumed and the undercut input
                // shows; only "Bottom Frame" hides it.
                string btVal = cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut";
                undercutInputPanel.Visibility = (btVal == "Bottom Frame") ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            // Glass or louver thickness shows for every transom type matched by isTLGrid, not only
            // for fixed glass.
            transomGlassThkInputPanel.Visibility = isTLGrid ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Vision Panel
            bool isVPChosen = !isFrameOnly && cbVisionType.SelectedIndex > 0;
            // Frame-only scope forces isVPChosen false, so all four vision inputs hide whatever
            // the vision combo holds.
            visionGlassTypeInputPanel.Visibility = isVPChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            visionWInputPanel.Visibility = isVPChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            visionHInputPanel.Visibility = isVPChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            visionGlassThkInputPanel.Visibility = isVPChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Vision panel quantity is applicable only for double door (Leaf & Half)
            bool showVQtyInput = !isFrameOnly && cbLeafType.SelectedIndex > 0;
            // The quantity input needs both a chosen vision panel and a leaf type past index 0.
            visionQtyInputPanel.Visibility = (isVPChosen && showVQtyInput) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Vision Panel Model
            if (visionModelInputPanel != null && cbVisionModel != null)
            {
                visionModelInputPanel.Visibility = isVPChosen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (isVPChosen)
                {
                    // An empty or "None" vision type lets every model through the filter below.
                    string vpType = cbVisionType.SelectedItem != null ? cbVisionType.SelectedItem.ToString() : "";
                    string currModel = cbVisionModel.SelectedItem != null ? cbVisionModel.SelectedItem.ToString() : null;
                    cbVisionModel.Items.Clear();
                    if (designLogic != null && designLogic.VisionPanelModels != null)
                    {
                        foreach (var m in designLogic.VisionPanelModels)
                        {
                            if (string.Equals(m.DoorType, vpType, StringComparison.OrdinalIgnoreCase) ||
                                string.IsNullOrEmpty(vpType) || vpType == "None")
                            {
                                // The display name falls back from ModelName to DoorType and then
                                // to "VP Model". Names already listed are skipped, so models that
                                // share a name appear once.
                                string mName = string.IsNullOrEmpty(m.ModelName) ? (m.DoorType ?? "VP Model") : m.ModelName;
                                if (!cbVisionModel.Items.Contains(mName))
                                {
                                    cbVisionModel.Items.Add(mName);
                                }
                            }
                        }
                        // Fallback: show all models if no filter match
                        if (cbVisionModel.Items.Count == 0)
                        {
                            foreach (var m in designLogic.VisionPanelModels)
                            {
                                string mName = string.IsNullOrEmpty(m.ModelName) ? (m.DoorType ?? "VP Model") : m.ModelName;
                                if (!cbVisionModel.Items.Contains(mName))
                                {
                                    cbVisionModel.Items.Add(mName);
                                }
                            }
                        }
                    }
                    // When no model names are found, the list stays empty and nothing is selected.
                    if (cbVisionModel.Items.Count > 0)
                    {
                        // The earlier model is restored only if the rebuilt list holds the exact
                        // same string; otherwise the first model is picked.
                        if (currModel != null && cbVisionModel.Items.Contains(currModel))
                        {
                            cbVisionModel.SelectedItem = currModel;
                        }
                        else
                        {
                            cbVisionModel.SelectedIndex = 0;
                        }
                    }
                }
            }

            // Active Leaf inputs: Show both only if Leaf & Half (Double Door) selected

            bool isLeafHalf = !isFrameOnly && cbLeafType.SelectedItem != null && cbLeafType.SelectedItem.ToString() == "Leaf & Half";
            activeLeafWInputPanel.Visibility = isLeafHalf ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Runs last so the recalculation sees the updated handing, vision model and input
            // visibility.
            RecalculateAndRedraw();
        }

        /// <summary>
        /// Rebuilds the grade list for the selected material type from db.MaterialPrices, keeps the
        /// earlier grade when it is still offered, and reloads the material price list.
        /// </summary>
        private void SyncMaterialGradesAndRecalc()
        {
            // Skips all work while the database dropdowns are being reloaded, so the grade list
            // and prices are not rebuilt partway through that reload.
            if (isReloadingDatabaseDropdowns) return;
            // With either combo missing or no material type selected, the grade list and prices
            // are left as they are.
            if (cbMaterialType != null && cbMaterialGrade != null && cbMaterialType.SelectedItem != null)
            {
                string selType = cbMaterialType.SelectedItem.ToString();
                // The current grade is captured before Items.Clear, which drops it.
                string prevGrade = cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : null;

                cbMaterialGrade.Items.Clear();
                var gradesSet = new System.Collections.Generic.List<string>();

                if (db != null && db.MaterialPrices != null)
                {
                    foreach (var mat in db.MaterialPrices)
                    {
                        // Material types are compared ignoring case; price entries with a null or
                        // empty grade are skipped.
                        if (mat.MaterialType != null && string.Equals(mat.MaterialType.Trim(), selType, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(mat.MaterialGrade))
                        {
                            // Grades are trimmed and de-duplicated ignoring case, keeping the
                            // first spelling in db order. For example, "Grade A" followed by "
                            // grade a " leaves only "Grade A".
                            string cleanGrade = mat.MaterialGrade.Trim();
                            bool exists = false;
                            foreach (var item in gradesSet)
                            {
                                if (string.Equals(item, cleanGrade, StringComparison.OrdinalIgnoreCase))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                gradesSet.Add(cleanGrade);
                            }
                        }
                    }
                }

                foreach (var g in gradesSet)
                {
                    cbMaterialGrade.Items.Add(g);
                }

                // The earlier grade is restored only on an exact string match, so a previous "
                // grade a " would not match the kept "Grade A" and the first grade is selected
                // instead. An empty list leaves no selection.
                if (prevGrade != null && cbMaterialGrade.Items.Contains(prevGrade))
                {
                    cbMaterialGrade.SelectedItem = prevGrade;
                }
                else if (cbMaterialGrade.Items.Count > 0)
                {
                    cbMaterialGrade.SelectedIndex = 0;
                }

                // Apply pricing change from selected grade and update Material Prices grid
                ReloadMaterialPricesList();
            }
        }

        #endregion
    }
}
