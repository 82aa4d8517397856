/*
 * The hardware catalogue of the Inventory tab: adding and deleting rows, filling the Type, Brand
 * and Model editing combos from the design logic's lists, the text form the filter compares, and
 * keeping the filter popup open while its combos are used and closing it on a press elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Re-runs the hardware filter's option lists and the filter itself; set by the Inventory
        /// tab once both exist.
        /// </summary>
        private Action refreshHwCatalogFilters;
        /// <summary>
        /// True exactly while the hardware filter popup is open.
        /// </summary>
        private bool isPopupFilterActive;
        /// <summary>
        /// The hardware filter popup that a press outside it closes.
        /// </summary>
        private Popup dockHwFilterPopup;

        /// <summary>
        /// Adds a row with HardwareRow's starting values, like the metal row, renumbers the Ids
        /// and filters again so the new row shows in the grid.
        /// </summary>
        private void BtnHardwareAdd_Click(object sender, RoutedEventArgs e)
        {
            db.HardwareItems.Add(new HardwareRow { Id = "HW-" + (db.HardwareItems.Count + 1).ToString("D2") });
            ResequenceHardwareIds();
            refreshHwCatalogFilters?.Invoke();
        }

        /// <summary>
        /// Removes the selected row, if any, renumbers the Ids and filters again.
        /// </summary>
        private void BtnHardwareDelete_Click(object sender, RoutedEventArgs e)
        {
            if (gridHardware.SelectedItem is HardwareRow selected)
            {
                db.HardwareItems.Remove(selected);
                ResequenceHardwareIds();
                refreshHwCatalogFilters?.Invoke();
            }
        }

        /// <summary>
        /// Fills the Type, Brand or Model combo of the cell being edited from the row's current
        /// values, and again each time its drop-down opens.
        /// </summary>
        private void GridHardware_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            ComboBox combo = e.EditingElement is ContentPresenter pres ? FindVisualChild<ComboBox>(pres) : null;
            if (combo == null || e.Column.Header == null) return;
            EventHandler fill = null;
            switch (e.Column.Header.ToString())
            {
                case "Type": fill = HardwareTypeComboBox_DropDownOpened; break;
                case "Brand": fill = HardwareBrandComboBox_DropDownOpened; break;
                case "Model": fill = HardwareModelComboBox_DropDownOpened; break;
            }
            if (fill == null) return;
            fill(combo, EventArgs.Empty);
            combo.DropDownOpened += fill;
        }

        /// <summary>
        /// The form the filter lists and compares: trimmed, with null as empty text.
        /// </summary>
        private static string NormalizeHwField(string value)
        {
            return (value ?? "").Trim();
        }

        /// <summary>
        /// Closes the filter popup on a press that lands neither inside it nor on the button it
        /// hangs from (that button toggles it itself).
        /// </summary>
        private void Window_PreviewMouseDown_ClosePopup(object sender, MouseButtonEventArgs e)
        {
            if (!isPopupFilterActive || dockHwFilterPopup == null) return;
            for (DependencyObject d = e.OriginalSource as DependencyObject; d != null;
                 d = (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d))
            {
                if (d == dockHwFilterPopup || d == dockHwFilterPopup.Child || d == dockHwFilterPopup.PlacementTarget) return;
            }
            dockHwFilterPopup.IsOpen = false;
        }

        /// <summary>
        /// A combo's list is a popup of its own; when it closes, the filter popup stays open.
        /// </summary>
        private void PopupCombo_DropDownClosed(object sender, EventArgs e)
        {
            if (dockHwFilterPopup != null) dockHwFilterPopup.IsOpen = true;
        }
    }
}
