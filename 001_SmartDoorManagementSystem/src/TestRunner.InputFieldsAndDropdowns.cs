/*
 * Builds the labelled input controls of the door costing window and keeps its database-driven
 * dropdowns consistent with one another. Each field helper wraps a caption and a control in a
 * StackPanel, places it in a panel or grid cell, and wires its change event to
 * RecalculateAndRedraw, so any edit re-prices and redraws the door. ReloadDatabaseDropdowns
 * rebuilds material type, then grade, then leaf and frame sheet lists from db.MaterialPrices as a
 * cascade, restoring earlier choices where they still exist. The two glass refresh methods rebuild
 * a thickness list from db.GlassItems for the chosen glass type.
 */
#pragma warning disable CS0436, CS0105, CS0618, CS0169, CS0219, CS0414, CS0108, CS0114, CS0659, IDE0044, IDE0051, IDE1006
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Dynamic;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Order matters: grades are filtered by the type chosen just above, and sheets by both
        /// type and grade, so each stage reads the selection the previous stage has just set.
        /// </summary>
        private void ReloadDatabaseDropdowns()
        {
            // Clearing and refilling the combos below raises selection events while the lists are
            // half-built; the flag marks that window, and the finally block resets it even if a
            // step throws.
            isReloadingDatabaseDropdowns = true;
            try
            {
                // Selections are captured before any Items.Clear, because clearing drops them;
                // type and grade are kept as text, sheets by MaterialRow Id, since the sheet items
                // are rebuilt as new KeyValuePair values.
                string prevType = cbMaterialType != null && cbMaterialType.SelectedItem != null ? cbMaterialType.SelectedItem.ToString() : null;
                string prevGrade = cbMaterialGrade != null && cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : null;
                string prevLeafId = null;
                // If the selected item is not a KeyValuePair<string, MaterialRow> the cast throws,
                // the empty catch leaves the id null, and that combo later falls back to its
                // default index.
                if (cbLeafMat != null && cbLeafMat.SelectedItem != null)
                    try { prevLeafId = ((KeyValuePair<string, MaterialRow>)cbLeafMat.SelectedItem).Value.Id; } catch {}
                string prevFrameId = null;
                if (cbFrameMat != null && cbFrameMat.SelectedItem != null)
                    try { prevFrameId = ((KeyValuePair<string, MaterialRow>)cbFrameMat.SelectedItem).Value.Id; } catch {}

                // Types are trimmed and upper-cased before de-duplication, so " gi" and "GI" in
                // the database give one entry "GI"; entries keep first-seen database order.
                if (cbMaterialType != null) {
                    cbMaterialType.Items.Clear();
                    List<string> loadedTypes = new List<string>();
                    if (db != null && db.MaterialPrices != null) {
                        foreach (var x in db.MaterialPrices) {
                            if (!string.IsNullOrEmpty(x.MaterialType)) {
                                string t = x.MaterialType.Trim().ToUpper();
                                if (!loadedTypes.Contains(t)) loadedTypes.Add(t);
                            }
                        }
                    }
                    // fallback
                    if (loadedTypes.Count == 0) { loadedTypes.Add("GI"); loadedTypes.Add("MS"); loadedTypes.Add("SS"); }
                    foreach (string ly in loadedTypes) cbMaterialType.Items.Add(ly);
                    
                    // prevType was read from this same upper-cased list, so it matches unless that
                    // type no longer occurs in the database, in which case the first type is
                    // chosen.
                    if (prevType != null && cbMaterialType.Items.Contains(prevType)) cbMaterialType.SelectedItem = prevType;
                    else if (cbMaterialType.Items.Count > 0) cbMaterialType.SelectedIndex = 0;
                }

                // Grades are trimmed and de-duplicated case-insensitively but keep their
                // first-seen spelling, so "Grade A" and "grade a" give one entry, shown as
                // whichever came first.
                if (cbMaterialType != null && cbMaterialGrade != null && cbMaterialType.SelectedItem != null) {
                    string selectedType = cbMaterialType.SelectedItem.ToString();
                    cbMaterialGrade.Items.Clear();
                    List<string> loadedGrades = new List<string>();
                    
                    if (db != null && db.MaterialPrices != null) {
                        foreach (var x in db.MaterialPrices) {
                            if (x.MaterialType != null && string.Equals(x.MaterialType.Trim(), selectedType, StringComparison.OrdinalIgnoreCase)) {
                                if (!string.IsNullOrEmpty(x.MaterialGrade)) {
                                    string g = x.MaterialGrade.Trim();
                                    bool exists = false;
                                    foreach (string existing in loadedGrades) {
                                        if (string.Equals(existing, g, StringComparison.OrdinalIgnoreCase)) { exists = true; break; }
                                    }
                                    if (!exists) loadedGrades.Add(g);
                                }
                            }
                        }
                    }
                    foreach (var ly in loadedGrades) cbMaterialGrade.Items.Add(ly);
                    
                    // Items.Contains compares case-sensitively here, so if a reload changes which
                    // spelling of a grade is seen first, the previous grade is not found and index
                    // 0 is selected instead.
                    if (prevGrade != null && cbMaterialGrade.Items.Contains(prevGrade)) cbMaterialGrade.SelectedItem = prevGrade;
                    else if (cbMaterialGrade.Items.Count > 0) cbMaterialGrade.SelectedIndex = 0;
                }

                // With no grade selected, selectedGrade is the empty string, which only matches
                // rows whose MaterialGrade is also empty; a null grade does not compare equal to
                // it.
                if (cbLeafMat != null && cbFrameMat != null && cbMaterialType != null && cbMaterialGrade != null && cbMaterialType.SelectedItem != null) {
                    string selectedType = cbMaterialType.SelectedItem.ToString();
                    string selectedGrade = cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : "";
                    
                    cbLeafMat.Items.Clear();
                    cbFrameMat.Items.Clear();
                    
                    int leafIdx = -1, frameIdx = -1;
                    int currentIdx = 0;
                    
                    if (db != null && db.MaterialPrices != null) {
                        foreach (var db_mat in db.MaterialPrices) {
                            if (db_mat.MaterialType != null && string.Equals(db_mat.MaterialType.Trim(), selectedType, StringComparison.OrdinalIgnoreCase) && 
                                db_mat.MaterialGrade != null && string.Equals(db_mat.MaterialGrade.Trim(), selectedGrade, StringComparison.OrdinalIgnoreCase)) {
                                // A row with Name "Sheet A" and Thickness 1.2 is shown as "Sheet A
                                // (1.2mm Thk)".
                                string dispName = string.Format("{0} ({1}mm Thk)", db_mat.Name, db_mat.Thickness);
                                // The same pair goes into both combos, so the two lists stay
                                // index-aligned and currentIdx is a valid position in either.
                                var kvp = new KeyValuePair<string, MaterialRow>(dispName, db_mat);
                                cbLeafMat.Items.Add(kvp);
                                cbFrameMat.Items.Add(kvp);
                                
                                // If several rows share the remembered Id, the last matching
                                // position wins.
                                if (prevLeafId != null && db_mat.Id == prevLeafId) leafIdx = currentIdx;
                                if (prevFrameId != null && db_mat.Id == prevFrameId) frameIdx = currentIdx;
                                
                                currentIdx++;
                            }
                        }
                    }
                    
                    // The combo displays the formatted Key while SelectedItem still carries the
                    // MaterialRow, which is what the earlier Id lookup casts back to.
                    cbLeafMat.DisplayMemberPath = "Key";
                    cbFrameMat.DisplayMemberPath = "Key";
                    
                    if (leafIdx >= 0) cbLeafMat.SelectedIndex = leafIdx;
                    else if (cbLeafMat.Items.Count > 0) cbLeafMat.SelectedIndex = 0;
                    
                    // A frame with no restorable choice defaults to the second sheet when two or
                    // more exist, so leaf and frame start on different sheets; with a single sheet
                    // both share it.
                    if (frameIdx >= 0) cbFrameMat.SelectedIndex = frameIdx;
                    else if (cbFrameMat.Items.Count > 0) cbFrameMat.SelectedIndex = (cbFrameMat.Items.Count > 1) ? 1 : 0;
                }
            }
            finally
            {
                isReloadingDatabaseDropdowns = false;
            }
        }


        /// <summary>
        /// Panel overload with a fixed width of 180 for flowing layouts. The initial Text is set
        /// before the TextChanged handler is attached, so building the field does not trigger a
        /// recalculation; afterwards every keystroke does.
        /// </summary>
        private TextBox AddInputField(Panel parent, string label, string defaultValue)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5), Width = 180 };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            TextBox tb = new TextBox
            {
                Text = defaultValue,
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray
            };
            tb.TextChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(tb);

            parent.Children.Add(sp);
            return tb;
        }

        /// <summary>
        /// Options appear in the given order, and the first is preselected before SelectionChanged
        /// is wired, so construction raises no recalculation.
        /// </summary>
        private ComboBox AddComboField(Panel parent, string label, params string[] options)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5), Width = 180 };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            ComboBox cb = new ComboBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.Black
            };
            foreach (string opt in options) cb.Items.Add(opt);
            cb.SelectedIndex = 0;
            cb.SelectionChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(cb);

            parent.Children.Add(sp);
            return cb;
        }

        /// <summary>
        /// The combo starts empty with no selection; once items are added, each selection change,
        /// including the ones a reload makes, calls RecalculateAndRedraw.
        /// </summary>
        private ComboBox AddDbComboField(Panel parent, string label, string defaultId)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5), Width = 180 };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            ComboBox cb = new ComboBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.Black
            };
            cb.SelectionChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(cb);

            parent.Children.Add(sp);
            return cb;
        }

        /// <summary>
        /// Grid overload: the field takes no fixed width and is sized by the cell at row and col,
        /// which the caller's grid must define.
        /// </summary>
        private TextBox AddInputField(Grid grid, int row, int col, string label, string defaultValue)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            TextBox tb = new TextBox
            {
                Text = defaultValue,
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray
            };
            tb.TextChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(tb);

            Grid.SetRow(sp, row);
            Grid.SetColumn(sp, col);
            grid.Children.Add(sp);
            return tb;
        }

        /// <summary>
        /// Builds a markup field whose value is read either as a percentage or as a rate, and hands
        /// back the radio pair, textbox and "%" overlay through out parameters. Radio buttons
        /// sharing a GroupName are mutually exclusive across the window, so each commercial field
        /// needs its own groupName or the fields would switch one another.
        /// </summary>
        private void AddCommercialField(Grid grid, int row, int col, string label, string defaultValue, string groupName, bool defaultPct, out RadioButton rbPct, out RadioButton rbRate, out TextBox textbox, out TextBlock watermark)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            
            Grid headRow = new Grid { Margin = new Thickness(0,0,0,3) };
            headRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The fixed 100-unit column keeps the "%" / "Rate" buttons right-aligned while the
            // label takes the remaining width.
            headRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            
            TextBlock tbl = new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(tbl, 0);
            headRow.Children.Add(tbl);
            
            StackPanel spBtns = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // IsChecked is set in the initializers, before the Checked handlers exist, so
            // construction raises no recalculation; the overlay's starting visibility is therefore
            // set by hand further down.
            rbPct = new RadioButton { Content = "%", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 10, 0), GroupName = groupName, IsChecked = defaultPct };
            rbRate = new RadioButton { Content = "Rate", Foreground = Brushes.LightGray, FontSize = 10, GroupName = groupName, IsChecked = !defaultPct };
            // The "%" overlay shares the textbox's grid cell and is right-aligned;
            // IsHitTestVisible false lets clicks fall through to the textbox underneath.
            TextBlock localWatermark = new TextBlock { Text = "%", Foreground = Brushes.Gray, FontSize = 12, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0,0,8,0), IsHitTestVisible = false };
            watermark = localWatermark;
            
            // Only Checked is handled: checking one button of the group unchecks the other, so
            // each switch runs exactly one of these handlers, toggling the overlay and
            // recalculating.
            rbPct.Checked += (s, e) => { localWatermark.Visibility = Visibility.Visible; RecalculateAndRedraw(); };
            rbRate.Checked += (s, e) => { localWatermark.Visibility = Visibility.Collapsed; RecalculateAndRedraw(); };
            
            spBtns.Children.Add(rbPct);
            spBtns.Children.Add(rbRate);
            Grid.SetColumn(spBtns, 1);
            headRow.Children.Add(spBtns);
            
            sp.Children.Add(headRow);

            Grid inputGrid = new Grid();
            // The 20-unit right padding keeps typed digits from running under the "%" overlay.
            textbox = new TextBox
            {
                Text = defaultValue,
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Padding = new Thickness(5, 2, 20, 2)
            };
            textbox.TextChanged += (s, e) => RecalculateAndRedraw();
            inputGrid.Children.Add(textbox);
            
            // Matches the overlay to the initial radio state, which the Checked handlers did not
            // see.
            localWatermark.Visibility = defaultPct ? Visibility.Visible : Visibility.Collapsed;
            inputGrid.Children.Add(localWatermark);

            sp.Children.Add(inputGrid);

            Grid.SetRow(sp, row);
            Grid.SetColumn(sp, col);
            grid.Children.Add(sp);
        }

        private ComboBox AddComboField(Grid grid, int row, int col, string label, string[] options)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            ComboBox cb = new ComboBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.Black
            };
            foreach (string opt in options) cb.Items.Add(opt);
            cb.SelectedIndex = 0;
            cb.SelectionChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(cb);

            Grid.SetRow(sp, row);
            Grid.SetColumn(sp, col);
            grid.Children.Add(sp);
            return cb;
        }

        private ComboBox AddDbComboField(Grid grid, int row, int col, string label, string defaultId)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            sp.Children.Add(new TextBlock { Text = label, Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });

            ComboBox cb = new ComboBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.Black
            };
            cb.SelectionChanged += (s, e) => RecalculateAndRedraw();
            sp.Children.Add(cb);

            Grid.SetRow(sp, row);
            Grid.SetColumn(sp, col);
            grid.Children.Add(sp);
            return cb;
        }

        /// <summary>
        /// Adds a label in column 0 and a value in column 1 of the given row and returns the value
        /// block so the caller can write prices into it; it starts as "$0.00". Total rows use green
        /// text, bold labels and larger fonts. The grid must already define the row and both
        /// columns.
        /// </summary>
        private TextBlock AddCostRow(Grid grid, int row, string label, bool isTotal = false)
        {
            TextBlock lbl = new TextBlock
            {
                Text = label,
                Foreground = isTotal ? new SolidColorBrush(Color.FromRgb(16, 185, 129)) : Brushes.LightGray,
                FontWeight = isTotal ? FontWeights.Bold : FontWeights.Normal,
                FontSize = isTotal ? 14 : 12,
                Margin = new Thickness(0, 4, 0, 4)
            };

            TextBlock value = new TextBlock
            {
                Text = "$0.00",
                Foreground = isTotal ? new SolidColorBrush(Color.FromRgb(16, 185, 129)) : Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = isTotal ? 16 : 12,
                Margin = new Thickness(0, 4, 0, 4)
            };

            Grid.SetRow(lbl, row);
            Grid.SetColumn(lbl, 0);
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);

            grid.Children.Add(lbl);
            grid.Children.Add(value);

            return value;
        }

        /// <summary>
        /// Rebuilds the vision glass thickness list from db.GlassItems rows whose GlassType matches
        /// the selected type, ignoring case; it returns early while any control or the glass data
        /// is still null.
        /// </summary>
        private void RefreshVisionGlassThicknesses()
        {
            if (txtVisionGlassThk == null || cbVisionGlassType == null || db == null || db.GlassItems == null) return;
            string selectedType = cbVisionGlassType.SelectedItem != null ? cbVisionGlassType.SelectedItem.ToString() : "";
            
            object oldThk = txtVisionGlassThk.SelectedItem;
            txtVisionGlassThk.Items.Clear();
            
            foreach (var g in db.GlassItems)
            {
                if (g.GlassType.Equals(selectedType, StringComparison.OrdinalIgnoreCase))
                {
                    // Format "0.#" keeps at most one decimal using the current culture's
                    // separator, so 6 becomes "6" and 6.38 becomes "6.4", and thicknesses that
                    // round alike merge into one entry.
                    string thkStr = g.Thickness.ToString("0.#");
                    if (!txtVisionGlassThk.Items.Contains(thkStr)) txtVisionGlassThk.Items.Add(thkStr);
                }
            }
            
            // When no row matches the type, including when no type is selected, every distinct
            // thickness in the database is listed so the combo is never left empty while glass
            // data exists.
            if (txtVisionGlassThk.Items.Count == 0)
            {
                foreach (var g in db.GlassItems)
                {
                    string thkStr = g.Thickness.ToString("0.#");
                    if (!txtVisionGlassThk.Items.Contains(thkStr)) txtVisionGlassThk.Items.Add(thkStr);
                }
            }
            
            // The previous selection, read before the clear, is restored by its text when still
            // offered; otherwise the first thickness is chosen.
            if (oldThk != null && txtVisionGlassThk.Items.Contains(oldThk.ToString())) txtVisionGlassThk.SelectedItem = oldThk.ToString();
            else if (txtVisionGlassThk.Items.Count > 0) txtVisionGlassThk.SelectedIndex = 0;
        }

        /// <summary>
        /// Same procedure as the vision glass refresh, applied to the transom glass type and
        /// thickness controls, including the fallback to all thicknesses and the restore of the
        /// earlier choice by text.
        /// </summary>
        private void RefreshTransomGlassThicknesses()
        {
            if (txtTransomGlassThk == null || cbTransomGlassType == null || db == null || db.GlassItems == null) return;
            string selectedType = cbTransomGlassType.SelectedItem != null ? cbTransomGlassType.SelectedItem.ToString() : "";
            
            object oldThk = txtTransomGlassThk.SelectedItem;
            txtTransomGlassThk.Items.Clear();
            
            foreach (var g in db.GlassItems)
            {
                if (g.GlassType.Equals(selectedType, StringComparison.OrdinalIgnoreCase))
                {
                    string thkStr = g.Thickness.ToString("0.#");
                    if (!txtTransomGlassThk.Items.Contains(thkStr)) txtTransomGlassThk.Items.Add(thkStr);
                }
            }
            
            if (txtTransomGlassThk.Items.Count == 0)
            {
                foreach (var g in db.GlassItems)
                {
                    string thkStr = g.Thickness.ToString("0.#");
                    if (!txtTransomGlassThk.Items.Contains(thkStr)) txtTransomGlassThk.Items.Add(thkStr);
                }
            }
            
            if (oldThk != null && txtTransomGlassThk.Items.Contains(oldThk.ToString())) txtTransomGlassThk.SelectedItem = oldThk.ToString();
            else if (txtTransomGlassThk.Items.Count > 0) txtTransomGlassThk.SelectedIndex = 0;
        }
    }
}
