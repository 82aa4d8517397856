/*
 * Builds one editable hardware line of a door's bill as a Grid row in panelHardwareRows and links
 * its controls in a cascade. Picking a category fills the types. The type fills the brands, and
 * the brand fills the models found in db.HardwareItems; each step selects its first entry, so one
 * change ripples down to a model. The model's unit cost and the quantity feed a closure that shows
 * the line total and calls RecalculateAndRedraw. Deleting a row removes it and renumbers the rows
 * left.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Each call appends a new row; its controls and unit cost are held only by the grid and
        /// the closures created here.
        /// </summary>
        private void AddHardwareRowElement()
        {
            // Without the panel there is nowhere to put the row, so nothing is built.
            if (panelHardwareRows == null) return;
            // The label is a 1-based position: with two rows already present, the new one is
            // numbered 3.
            int index = panelHardwareRows.Children.Count + 1;
            Grid rowGrid = new Grid() { Margin = new Thickness(0, 4, 0, 4) };
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            // The four star columns share the width left after the fixed 25, 45, 65 and 30 pixel
            // columns in the ratio 1.3:1.3:1.0:1.4, so category and type each get 1.3/5.0, or 26
            // percent.
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.3, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.3, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.4, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(45) }); // Qty
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(65) }); // Cost
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) }); // Del

            var lblIdx = new TextBlock { Text = index.ToString(), Foreground = Brushes.LightGray, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold };
            Grid.SetColumn(lblIdx, 0);
            rowGrid.Children.Add(lblIdx);

            // The palette is taken from isDarkMode once, when the row is made; existing rows keep
            // their colours if the mode later changes.
            var compFill = isDarkMode ? new SolidColorBrush(Color.FromRgb(30, 30, 45)) : new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var compText = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(17, 24, 39));
            var compBorder = isDarkMode ? new SolidColorBrush(Color.FromRgb(60, 60, 80)) : new SolidColorBrush(Color.FromRgb(209, 213, 219));

            var cbCat = new ComboBox { Height = 24, Margin = new Thickness(1), Background = compFill, Foreground = compText, BorderBrush = compBorder, FontSize = 11 };
            // These names are matched, ignoring case, against the Category of catalogue items; a
            // category with no match leaves the brand and model lists empty.
            string[] cats = new string[] { "Hinges", "Handle", "Lock", "Bolt Hardware", "Door Closer", "Protection Hardware", "Fastener" };
            foreach (var c in cats) cbCat.Items.Add(c);
            Grid.SetColumn(cbCat, 1);
            rowGrid.Children.Add(cbCat);

            var cbType = new ComboBox { Height = 24, Margin = new Thickness(1), Background = compFill, Foreground = compText, BorderBrush = compBorder, FontSize = 11 };
            Grid.SetColumn(cbType, 2);
            rowGrid.Children.Add(cbType);

            var cbBrand = new ComboBox { Height = 24, Margin = new Thickness(1), Background = compFill, Foreground = compText, BorderBrush = compBorder, FontSize = 11 };
            Grid.SetColumn(cbBrand, 3);
            rowGrid.Children.Add(cbBrand);

            var cbModel = new ComboBox { Height = 24, Margin = new Thickness(1), Background = compFill, Foreground = compText, BorderBrush = compBorder, FontSize = 11 };
            Grid.SetColumn(cbModel, 4);
            rowGrid.Children.Add(cbModel);

            var txtQty = new TextBox { Text = "1", Height = 24, Margin = new Thickness(1), Background = compFill, Foreground = compText, BorderBrush = compBorder, VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center, FontSize = 11 };
            Grid.SetColumn(txtQty, 5);
            rowGrid.Children.Add(txtQty);

            var lblCost = new TextBlock { Text = "₹0.00", Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)), FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 5, 0), FontSize = 11 };
            Grid.SetColumn(lblCost, 6);
            rowGrid.Children.Add(lblCost);

            var btnDel = new Button { Content = "✕", Width = 22, Height = 22, Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)), Foreground = Brushes.White, BorderThickness = new Thickness(0), FontWeight = FontWeights.Bold, Padding = new Thickness(0) };
            Grid.SetColumn(btnDel, 7);
            rowGrid.Children.Add(btnDel);

            // Shared by the model handler, which sets it, and updateCost, which reads it; it stays
            // 0 until a model tagged with a HardwareRow is chosen.
            double unitCost = 0;
            Action updateCost = () =>
            {
                // int.TryParse writes 0 when the text is not a whole number, so an empty or
                // non-numeric quantity shows ₹0.00. Example: quantity 3 at unit cost 250.5 gives
                // ₹751.50.
                int q = 1; int.TryParse(txtQty.Text, out q);
                double tot = q * unitCost;
                lblCost.Text = string.Format("₹{0:F2}", tot);
                RecalculateAndRedraw();
            };

            cbCat.SelectionChanged += (s, ev) =>
            {
                if (cbCat.SelectedItem != null)
                {
                    string selCat = cbCat.SelectedItem.ToString();
                    cbType.Items.Clear();
                    // The type list is cleared first so types of the previous category do not
                    // linger; selecting the first type then starts the brand step.
                    var possibleTypes = GetTypesForCategory(selCat, designLogic, db);
                    foreach (var t in possibleTypes) cbType.Items.Add(t);
                    if (cbType.Items.Count > 0) cbType.SelectedIndex = 0;
                }
            };

            cbType.SelectionChanged += (s, ev) =>
            {
                if (cbType.SelectedItem != null)
                {
                    string selCat = cbCat.SelectedItem.ToString();
                    string selType = cbType.SelectedItem.ToString();
                    cbBrand.Items.Clear();
                    cbModel.Items.Clear();

                    // The set lists each brand once; its comparer is case-sensitive, while the
                    // category and type filters ignore case.
                    var uniqueBrands = new HashSet<string>();
                    foreach (var h in db.HardwareItems)
                    {
                        if (h.Category.Equals(selCat, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(selType))
                            {
                                // An empty type selection lets every type in the category through,
                                // and a null item type counts as an empty string.
                                if (!(h.Type ?? "").Equals(selType, StringComparison.OrdinalIgnoreCase)) continue;
                            }
                            if (!string.IsNullOrEmpty(h.Brand)) uniqueBrands.Add(h.Brand);
                        }
                    }
                    foreach (var b in uniqueBrands) cbBrand.Items.Add(b);
                    // Choosing the first brand starts the model step, so the row reaches a priced
                    // model without further clicks.
                    cbBrand.SelectedIndex = 0;
                }
            };

            cbBrand.SelectionChanged += (s, ev) =>
            {
                if (cbBrand.SelectedItem != null)
                {
                    string selCat = cbCat.SelectedItem.ToString();
                    // The brand step's category and type filter is repeated so the listed models
                    // match the chosen type as well as the brand.
                    string selType = cbType.SelectedItem != null ? cbType.SelectedItem.ToString() : "";
                    string selBrand = cbBrand.SelectedItem.ToString();
                    cbModel.Items.Clear();

                    foreach (var h in db.HardwareItems)
                    {
                        if (h.Category.Equals(selCat, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(selType))
                            {
                                if (!(h.Type ?? "").Equals(selType, StringComparison.OrdinalIgnoreCase)) continue;
                            }
                            if (string.Equals(h.Brand, selBrand, StringComparison.OrdinalIgnoreCase))
                            {
                                // The whole catalogue record rides in Tag so the model handler can
                                // read UnitCost without searching the catalogue again.
                                var cbi = new ComboBoxItem { Content = h.Model, Tag = h };
                                cbModel.Items.Add(cbi);
                            }
                        }
                    }
                    cbModel.SelectedIndex = 0;
                }
            };

            cbModel.SelectionChanged += (s, ev) =>
            {
                // A null selection, as when the model list is emptied, resets the unit cost to 0
                // and still refreshes the total.
                if (cbModel.SelectedItem == null)
                {
                    unitCost = 0;
                    updateCost();
                    return;
                }
                // Only an item tagged with a HardwareRow changes the cost; any other selection
                // keeps the previous unit cost.
                if (cbModel.SelectedItem is ComboBoxItem cbi && cbi.Tag is HardwareRow hw)
                {
                    unitCost = hw.UnitCost;
                }
                updateCost();
            };

            txtQty.TextChanged += (s, ev) => updateCost();

            btnDel.Click += (s, ev) =>
            {
                // The remaining children are then walked in order, and each grid's column-0
                // TextBlock gets its new position.
                panelHardwareRows.Children.Remove(rowGrid);
                int c = 1;
                foreach (UIElement child in panelHardwareRows.Children)
                {
                    if (child is Grid g)
                    {
                        TextBlock lbl = null;
                        foreach (var item in g.Children)
                        {
                            if (item is TextBlock tb && Grid.GetColumn(tb) == 0)
                            {
                                lbl = tb;
                                break;
                            }
                        }
                        if (lbl != null) lbl.Text = c.ToString();
                    }
                    // The counter advances for every child, grid or not, so a label matches its
                    // row's place in the panel.
                    c++;
                }
                RecalculateAndRedraw();
            };

            // The row joins the panel before the default category is chosen, so the cascade that
            // follows, ending in updateCost and RecalculateAndRedraw, runs with the row already in
            // place.
            panelHardwareRows.Children.Add(rowGrid);

            // Auto-initialize defaults for the new row
            cbCat.SelectedIndex = 0;
        }
    }
}
