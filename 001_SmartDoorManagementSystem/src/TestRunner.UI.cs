/*
 * Builds and refreshes the lists and dialogs on the design-template screen. It covers shop-drawing
 * templates, door models, vision-panel and transom models, and the filterable hardware list. Door
 * and shop-drawing handlers build a DoorModelDesign from the combo-box choices and open
 * DoorModelTrainingWindow. Its callback writes the trained result into the matching designLogic
 * list, saves through SaveDesignLogicSettings and rebuilds the list box. Edit and delete look
 * models up by list-box index, so each list box must stay in the same order as the collection it
 * shows. The hardware filter is a cascade of four combo boxes whose options UpdateHwFilterOptions
 * rebuilds. RefreshHardwareModelList then filters the list and fills filteredHardwareModels
 * alongside lbHwModels.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Management;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {


        /// <summary>
        /// Asks for a brand name in a small modal dialog built in code and adds it under the
        /// hardware category chosen in cbDlHwCategory. With no category selected it returns
        /// silently.
        /// </summary>
        private void BtnAddDlHwBrand_Click(object sender, RoutedEventArgs e)
        {
            string cat = cbDlHwCategory.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(cat))
            {
                return;
            }

            // The dialog is owned by this window and centred on it, and ShowDialog below blocks
            // until it closes.
            Window dlg = new Window { Title = "Add Brand Name - " + cat, Width = 350, Height = 160, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this, Background = new SolidColorBrush(Color.FromRgb(25, 29, 41)), ResizeMode = ResizeMode.NoResize };
            StackPanel sp = new StackPanel { Margin = new Thickness(15) };
            sp.Children.Add(new TextBlock { Text = "Enter Brand Name:", Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) });
            TextBox txtNewBrand = new TextBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Padding = new Thickness(5, 0, 0, 0) };
            sp.Children.Add(txtNewBrand);
            Grid btnGrid = new Grid { Margin = new Thickness(0, 12, 0, 0) };
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Button btnOk = new Button { Content = "Add", Height = 28, Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)), Foreground = Brushes.White, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 5, 0), Cursor = Cursors.Hand };
            Button btnCancel = new Button { Content = "Cancel", Height = 28, Background = new SolidColorBrush(Color.FromRgb(75, 85, 99)), Foreground = Brushes.White, Margin = new Thickness(5, 0, 0, 0), Cursor = Cursors.Hand };
            Grid.SetColumn(btnOk, 0); Grid.SetColumn(btnCancel, 1);
            btnGrid.Children.Add(btnOk); btnGrid.Children.Add(btnCancel);
            sp.Children.Add(btnGrid);
            dlg.Content = sp;

            btnCancel.Click += (s, ev) => dlg.Close();
            // A blank or whitespace-only entry is ignored and the dialog stays open. The dialog
            // closes only when TryAddDlHardwareListItem reports success, so on false the user can
            // change the name and try again.
            btnOk.Click += (s, ev) =>
            {
                string val = txtNewBrand.Text.Trim();
                if (string.IsNullOrEmpty(val))
                {
                    return;
                }
                if (TryAddDlHardwareListItem("Brand", cat, val))
                {
                    dlg.Close();
                }
            };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Resets the shop-drawing option panels whenever the category changes. All five panels are
        /// hidden first and cbDlSdSelection is emptied. Only "Door Model" then shows the door type,
        /// core infill, skin type and bottom type panels. stackPanelSdSel stays hidden for every
        /// category here.
        /// </summary>
        private void CbDlSdCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbDlSdCategory.SelectedItem == null) return;
            string cat = cbDlSdCategory.SelectedItem.ToString();
            cbDlSdSelection.Items.Clear();
            stackPanelSdDoorType.Visibility = Visibility.Collapsed;
            stackPanelSdSel.Visibility = Visibility.Collapsed;
            stackPanelSdCoreInfill.Visibility = Visibility.Collapsed;
            stackPanelSdSkinType.Visibility = Visibility.Collapsed;
            stackPanelSdBottomType.Visibility = Visibility.Collapsed;

            if (cat == "Door Model")
            {
                stackPanelSdDoorType.Visibility = Visibility.Visible;
                stackPanelSdCoreInfill.Visibility = Visibility.Visible;
                stackPanelSdSkinType.Visibility = Visibility.Visible;
                stackPanelSdBottomType.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds lbSdModels with one line per shop-drawing model, in list order. Edit and delete
        /// depend on this, because they index ShopDrawingModels by SelectedIndex. DoorLeafType
        /// holds the category chosen at training time and decides the line format. A missing name
        /// shows as "Unnamed".
        /// </summary>
        private void RefreshTrainedSdModels()
        {
            lbSdModels.Items.Clear();
            if (designLogic.ShopDrawingModels == null) return;
            foreach (var m in designLogic.ShopDrawingModels)
            {
                string display;
                if (m.DoorLeafType == "Door Model")
                {
                    // An empty BottomType is shown as "Under cut", the same default the door-model
                    // trainer uses.
                    display = string.Format("{0} | Category: {1} | Door Type: {2} | Core Infill: {3} | Skin Type: {4} | Bottom Type: {5} | Parts: {6}", 
                        !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : "Unnamed", m.DoorLeafType, m.DoorType, m.CoreInfill, m.DoorSkinType, !string.IsNullOrEmpty(m.BottomType) ? m.BottomType : "Under cut",
                        m.TrainedPartsSummary);
                }
                else if (m.DoorLeafType == "Hardware")
                {
                    display = string.Format("{0} | Category: {1} | Parts: {2}", !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : "Unnamed", m.DoorLeafType, m.TrainedPartsSummary);
                }
                else if (m.DoorLeafType == "Specification" || m.DoorLeafType == "Layout")
                {
                    display = string.Format("{0} | Category: {1} | Parts: {2}", !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : "Unnamed", m.DoorLeafType, m.TrainedPartsSummary);
                }
                else
                {
                    // Any other category shows DoorSkinType under the label "Selection".
                    display = string.Format("{0} | Category: {1} | Selection: {2} | Parts: {3}", !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : "Unnamed", m.DoorLeafType, m.DoorSkinType, m.TrainedPartsSummary);
                }
                lbSdModels.Items.Add(display);
            }
        }

        /// <summary>
        /// Starts training a new shop-drawing template from the selected category. Only "Door
        /// Model" needs its four extra choices. For other categories DoorType stays "Shop Drawing"
        /// and the other fields stay empty strings.
        /// </summary>
        private void BtnSdTrainModel_Click(object sender, RoutedEventArgs e)
        {
            if (cbDlSdCategory.SelectedItem == null)
            {
                MessageBox.Show("Please select Category first.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            string leafType = cbDlSdCategory.SelectedItem.ToString();
            string doorType = "Shop Drawing";
            string skinType = "";
            string coreInfill = "";
            string bottomType = "";

            if (leafType == "Door Model")
            {
                if (cbDlSdDoorType.SelectedItem == null || cbDlSdCoreInfill.SelectedItem == null || cbDlSdSkinType.SelectedItem == null || cbDlSdBottomType.SelectedItem == null)
                {
                    MessageBox.Show("Please select Door Type, Core Infill, Skin Type, and Bottom Type first.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                doorType = cbDlSdDoorType.SelectedItem.ToString();
                coreInfill = cbDlSdCoreInfill.SelectedItem.ToString();
                skinType = cbDlSdSkinType.SelectedItem.ToString();
                bottomType = cbDlSdBottomType.SelectedItem.ToString();
            }

            // Each new template gets a fresh Guid as Id, which the edit callback later uses to
            // find it. Direction always starts as "LH" here.
            DoorModelDesign m = new DoorModelDesign { Id = Guid.NewGuid().ToString(), DoorType = doorType, DoorLeafType = leafType, DoorSkinType = skinType, CoreInfill = coreInfill, BottomType = bottomType, Direction = "LH" };
            // The callback adds the trained model, saves and refreshes the list. This path passes
            // designLogic and true to the training window, while the door-model path passes null
            // and false.
            DoorModelTrainingWindow win = new DoorModelTrainingWindow(m, (trained) =>
            {
                designLogic?.ShopDrawingModels?.Add(trained);
                SaveDesignLogicSettings();
                RefreshTrainedSdModels();
            }, designLogic, true);
            // The list is refreshed again if the dialog returns true.
            bool? res = win.ShowDialog();
            if (res == true)
            {
                RefreshTrainedSdModels();
            }
        }

        /// <summary>
        /// Opens the selected shop-drawing template for retraining. The list-box index maps
        /// straight to ShopDrawingModels because RefreshTrainedSdModels adds lines in collection
        /// order.
        /// </summary>
        private void BtnSdEditModel_Click(object sender, RoutedEventArgs e)
        {
            if (lbSdModels.SelectedIndex < 0) { MessageBox.Show("Please select a trained shop drawing model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            DoorModelDesign m = designLogic.ShopDrawingModels[lbSdModels.SelectedIndex];
            DoorModelTrainingWindow win = new DoorModelTrainingWindow(m, (trained) =>
            {
                // The callback finds the model again by the Id of the model that was selected, not
                // by index. It replaces that entry in place, or appends the result if no entry
                // with that Id remains.
                int idx = designLogic.ShopDrawingModels.FindIndex(x => x.Id == m.Id);
                if (idx >= 0) designLogic.ShopDrawingModels[idx] = trained;
                else designLogic.ShopDrawingModels.Add(trained);
                SaveDesignLogicSettings();
                RefreshTrainedSdModels();
            }, designLogic, true);
            bool? res = win.ShowDialog();
            if (res == true)
            {
                RefreshTrainedSdModels();
            }
        }

        /// <summary>
        /// Deletes the selected template only after a Yes confirmation, then saves and rebuilds the
        /// list. Removing by SelectedIndex relies on the list box and ShopDrawingModels sharing the
        /// same order.
        /// </summary>
        private void BtnSdDeleteModel_Click(object sender, RoutedEventArgs e)
        {
            if (lbSdModels.SelectedIndex < 0) { MessageBox.Show("Please select a trained shop drawing model to delete from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            if (MessageBox.Show("Are you sure you want to delete this trained shop drawing template?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                designLogic.ShopDrawingModels.RemoveAt(lbSdModels.SelectedIndex);
                SaveDesignLogicSettings();
                RefreshTrainedSdModels();
            }
        }

        /// <summary>
        /// Rebuilds lbDoorModels in DoorModels order, one line per model, so the edit and delete
        /// handlers can use SelectedIndex as a collection index. A missing name shows "Unnamed" and
        /// an empty bottom type shows "Under cut".
        /// </summary>
        private void RefreshTrainedModels()
        {
            lbDoorModels.Items.Clear();
            if (designLogic.DoorModels == null) return;
            foreach (var m in designLogic.DoorModels)
            {
                string display = string.Format("{0} | {1} ({2}) | Skin: {3} | Infill: {4} | Bottom: {5}", 
                    !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : "Unnamed", m.DoorType, m.DoorLeafType, m.DoorSkinType, m.CoreInfill, !string.IsNullOrEmpty(m.BottomType) ? m.BottomType : "Under cut");
                lbDoorModels.Items.Add(display);
            }
        }

        /// <summary>
        /// Fills the core-infill combo with "None" followed by each distinct, non-empty InfillType
        /// from db.InfillItems, in first-seen order. Duplicates are skipped with an exact match on
        /// the combo's existing items.
        /// </summary>
        private void RefreshDlInfillList()
        {
            cbDlCoreInfill.Items.Clear();
            cbDlCoreInfill.Items.Add("None");
            if (db != null && db.InfillItems != null)
            {
                foreach (var item in db.InfillItems)
                {
                    if (!string.IsNullOrEmpty(item.InfillType) && !cbDlCoreInfill.Items.Contains(item.InfillType))
                        cbDlCoreInfill.Items.Add(item.InfillType);
                }
            }
            // "None" is always added first, so Count is never zero here and the default selection
            // is always "None".
            if (cbDlCoreInfill.Items.Count > 0) cbDlCoreInfill.SelectedIndex = 0;
        }

        /// <summary>
        /// Trains a new door model from the door-type, leaf-type and skin-type combos. An
        /// unselected infill defaults to "None" and an unselected bottom type to "Under cut".
        /// </summary>
        private void BtnTrainDlModel_Click(object sender, RoutedEventArgs e)
        {
            string doorType = cbDlDoorType.SelectedItem.ToString();
            string leafType = cbDlLeafType.SelectedItem.ToString();
            string skinType = cbDlSkinType.SelectedItem.ToString();
            string coreInfill = cbDlCoreInfill.SelectedItem != null ? cbDlCoreInfill.SelectedItem.ToString() : "None";
            string bottomType = cbDlBottomType.SelectedItem != null ? cbDlBottomType.SelectedItem.ToString() : "Under cut";
            // The leaf type decides the starting direction. "single" in any letter case gives
            // "LH", and every other value, such as a double leaf, gives "LHA".
            bool isSingle = leafType.Equals("SINGLE", StringComparison.OrdinalIgnoreCase);
            DoorModelDesign m = new DoorModelDesign { Id = Guid.NewGuid().ToString(), DoorType = doorType, DoorLeafType = leafType, DoorSkinType = skinType, CoreInfill = coreInfill, BottomType = bottomType, Direction = isSingle ? "LH" : "LHA" };
            // On success the callback adds to DoorModels, saves and refreshes. The training window
            // gets null and false here, unlike the shop-drawing path.
            DoorModelTrainingWindow win = new DoorModelTrainingWindow(m, (trained) => {
                designLogic?.DoorModels?.Add(trained);
                SaveDesignLogicSettings();
                RefreshTrainedModels();
            }, null, false);
            bool? res = win.ShowDialog();
            if (res == true)
            {
                RefreshTrainedModels();
            }
        }

        /// <summary>
        /// Retrains the selected door model. The callback looks up the original Id, replaces the
        /// entry at that position, or appends it if the Id is gone, then saves and refreshes.
        /// </summary>
        private void BtnEditDlModel_Click(object sender, RoutedEventArgs e)
        {
            if (lbDoorModels.SelectedIndex < 0) { MessageBox.Show("Please select a trained door model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            DoorModelDesign m = designLogic.DoorModels[lbDoorModels.SelectedIndex];
            DoorModelTrainingWindow win = new DoorModelTrainingWindow(m, (trained) => {
                int idx = designLogic.DoorModels.FindIndex(x => x.Id == m.Id);
                if (idx >= 0) designLogic.DoorModels[idx] = trained;
                else designLogic.DoorModels.Add(trained);
                SaveDesignLogicSettings();
                RefreshTrainedModels();
            }, null, false);
            bool? res = win.ShowDialog();
            if (res == true)
            {
                RefreshTrainedModels();
            }
        }

        /// <summary>
        /// Removes the selected door model after a Yes confirmation. This uses the same index
        /// mapping between lbDoorModels and DoorModels that RefreshTrainedModels keeps.
        /// </summary>
        private void BtnDeleteDlModel_Click(object sender, RoutedEventArgs e)
        {
            if (lbDoorModels.SelectedIndex < 0) { MessageBox.Show("Please select a trained door model to delete from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
            if (MessageBox.Show("Are you sure you want to delete this trained door design template?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                designLogic.DoorModels.RemoveAt(lbDoorModels.SelectedIndex);
                SaveDesignLogicSettings();
                RefreshTrainedModels();
            }
        }

        /// <summary>
        /// Lists vision-panel models and creates an empty VisionPanelModels list on designLogic if
        /// none exists. Later code can then add to it without a null check.
        /// </summary>
        private void RefreshVPModels()
        {
            lbVPModels.Items.Clear();
            if (designLogic.VisionPanelModels == null) designLogic.VisionPanelModels = new List<DoorModelDesign>();
            foreach (var m in designLogic.VisionPanelModels)
            {
                // With no model name, the label falls back to "DoorType (LeafType)". For example
                // "Flush" and "Single" give "Flush (Single)".
                string name = !string.IsNullOrEmpty(m.ModelName) ? m.ModelName : m.DoorType + " (" + m.DoorLeafType + ")";
                string display = string.Format("{0} ({1}) - Model: {2} - Infill: {3} - Parts: {4}", m.DoorType, m.DoorLeafType, name, m.CoreInfill, m.TrainedPartsSummary);
                lbVPModels.Items.Add(display);
            }
        }

        /// <summary>
        /// Lists transom models and creates the list if it is missing, as RefreshVPModels does.
        /// </summary>
        private void RefreshTransomModels()
        {
            lbTransomModels.Items.Clear();
            if (designLogic.TransomModels == null) designLogic.TransomModels = new List<DoorModelDesign>();
            foreach (var m in designLogic.TransomModels)
            {
                // Only a null ModelName falls back to DoorType. An empty but non-null name is
                // shown as an empty string.
                string display = string.Format("{0} ({1}) - Parts: {2}", m.ModelName ?? m.DoorType, m.DoorLeafType, m.TrainedPartsSummary);
                lbTransomModels.Items.Add(display);
            }
        }

        /// <summary>
        /// Rebuilds the four cascading hardware filter combos. Each level only offers values found
        /// in hardware models that pass every level above it. The previous selections are read
        /// first and restored where they still exist.
        /// </summary>
        private void UpdateHwFilterOptions()
        {
            if (designLogic.HardwareModels == null) return;
            // RefreshHardwareModelList returns at once while this flag is set. Any refresh
            // triggered while the combos are cleared and refilled is therefore skipped, and the
            // list is not rebuilt against half-built filters.
            isUpdatingHwFilters = true;

            string selCat = cbFilterHwCategory.SelectedItem as string;
            string selType = cbFilterHwType.SelectedItem as string;
            string selModel = cbFilterHwModel.SelectedItem as string;
            string selDoor = cbFilterHwDoorModel.SelectedItem as string;

            // 0. Refresh dynamic Door Model display names for existing linked hardware models
            foreach (var hm in designLogic.HardwareModels)
            {
                // Each linked hardware model's DoorModelName is recomputed from its door model,
                // found by a case-insensitive Id match. Renamed door models then show their
                // current name in the door-model filter built in step 4. Hardware whose Id matches
                // no door model keeps its stored name.
                if (!string.IsNullOrEmpty(hm.DoorModelId) && designLogic.DoorModels != null)
                {
                    var dm = designLogic.DoorModels.Find(m => string.Equals(m.Id, hm.DoorModelId, StringComparison.OrdinalIgnoreCase));
                    if (dm != null)
                    {
                        string mName = !string.IsNullOrEmpty(dm.ModelName) ? dm.ModelName.Trim() : "";
                        // dType is never empty, because the format always yields at least "()". A
                        // door model with no name therefore takes dType.
                        string dType = string.Format("{0} ({1})", dm.DoorType ?? "", dm.DoorLeafType ?? "").Trim();
                        if (!string.IsNullOrEmpty(mName) && !string.IsNullOrEmpty(dType))
                        {
                            // A model name that already contains the type is kept alone, for
                            // example "Flush (Single) Std". Otherwise the two are joined:
                            // "Classic" with "Flush (Single)" becomes "Classic - Flush (Single)".
                            if (string.Equals(mName, dType, StringComparison.OrdinalIgnoreCase) || mName.IndexOf(dType, StringComparison.OrdinalIgnoreCase) >= 0)
                                hm.DoorModelName = mName;
                            else
                                hm.DoorModelName = string.Format("{0} - {1}", mName, dType);
                        }
                        else if (!string.IsNullOrEmpty(mName))
                        {
                            hm.DoorModelName = mName;
                        }
                        else if (!string.IsNullOrEmpty(dType))
                        {
                            hm.DoorModelName = dType;
                        }
                    }
                }
            }

            // 1. Category
            SortedSet<string> cats = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            // SortedSet with an ordinal ignore-case comparer both sorts the values and merges ones
            // that differ only in letter case, after trimming.
            foreach (var hm in designLogic.HardwareModels)
                if (!string.IsNullOrEmpty(hm.Category)) cats.Add(hm.Category.Trim());
            
            cbFilterHwCategory.Items.Clear();
            cbFilterHwCategory.Items.Add("All Categories");
            foreach (var c in cats) cbFilterHwCategory.Items.Add(c);
            // A previous choice is restored only if it is still present, using the combo's own
            // item matching. Otherwise the combo falls back to index 0, the "All ..." entry. The
            // same rule applies at each level below.
            if (!string.IsNullOrEmpty(selCat) && cbFilterHwCategory.Items.Contains(selCat))
                cbFilterHwCategory.SelectedItem = selCat; else cbFilterHwCategory.SelectedIndex = 0;

            // 2. Type
            string activeCat = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
            SortedSet<string> types = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var hm in designLogic.HardwareModels)
            {
                if (activeCat != "All Categories" && !string.Equals(hm.Category, activeCat, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(hm.Type)) types.Add(hm.Type.Trim());
            }
            cbFilterHwType.Items.Clear();
            cbFilterHwType.Items.Add("All Types");
            foreach (var t in types) cbFilterHwType.Items.Add(t);
            if (!string.IsNullOrEmpty(selType) && cbFilterHwType.Items.Contains(selType))
                cbFilterHwType.SelectedItem = selType; else cbFilterHwType.SelectedIndex = 0;

            // 3. Model
            string activeType = cbFilterHwType.SelectedItem as string ?? "All Types";
            SortedSet<string> models = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var hm in designLogic.HardwareModels)
            {
                if (activeCat != "All Categories" && !string.Equals(hm.Category, activeCat, StringComparison.OrdinalIgnoreCase)) continue;
                if (activeType != "All Types" && !string.Equals(hm.Type, activeType, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(hm.ModelName)) models.Add(hm.ModelName.Trim());
            }
            cbFilterHwModel.Items.Clear();
            cbFilterHwModel.Items.Add("All Models");
            foreach (var m in models) cbFilterHwModel.Items.Add(m);
            if (!string.IsNullOrEmpty(selModel) && cbFilterHwModel.Items.Contains(selModel))
                cbFilterHwModel.SelectedItem = selModel; else cbFilterHwModel.SelectedIndex = 0;

            // 4. Door Model
            string activeModel = cbFilterHwModel.SelectedItem as string ?? "All Models";
            SortedSet<string> doorModels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var hm in designLogic.HardwareModels)
            {
                if (activeCat != "All Categories" && !string.Equals(hm.Category, activeCat, StringComparison.OrdinalIgnoreCase)) continue;
                if (activeType != "All Types" && !string.Equals(hm.Type, activeType, StringComparison.OrdinalIgnoreCase)) continue;
                if (activeModel != "All Models" && !string.Equals(hm.ModelName, activeModel, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.IsNullOrEmpty(hm.DoorModelName)) doorModels.Add(hm.DoorModelName.Trim());
            }
            cbFilterHwDoorModel.Items.Clear();
            cbFilterHwDoorModel.Items.Add("All Door Models");
            foreach (var dm in doorModels) cbFilterHwDoorModel.Items.Add(dm);
            if (!string.IsNullOrEmpty(selDoor) && cbFilterHwDoorModel.Items.Contains(selDoor))
                cbFilterHwDoorModel.SelectedItem = selDoor; else cbFilterHwDoorModel.SelectedIndex = 0;

            isUpdatingHwFilters = false;
        }

        /// <summary>
        /// Rebuilds lbHwModels from HardwareModels using the four filter selections. Each shown
        /// model is added to filteredHardwareModels at the same position as its list-box line. A
        /// null selection counts as "All".
        /// </summary>
        private void RefreshHardwareModelList()
        {
            if (isUpdatingHwFilters) return;
            lbHwModels.Items.Clear();
            filteredHardwareModels.Clear();
            if (designLogic.HardwareModels == null) designLogic.HardwareModels = new List<HardwareModelDesign>();

            string selCat = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
            string selType = cbFilterHwType.SelectedItem as string ?? "All Types";
            string selModel = cbFilterHwModel.SelectedItem as string ?? "All Models";
            string selDoor = cbFilterHwDoorModel.SelectedItem as string ?? "All Door Models";
            // The filter counts as active when any combo is off its "All ..." entry. This drives
            // the button style and the count text below.
            bool hasActiveFilter = (selCat != "All Categories" || selType != "All Types" || selModel != "All Models" || selDoor != "All Door Models");

            foreach (var hardwareModel in designLogic.HardwareModels)
            {
                // Dynamically resolve and refresh Door Model display name
                string currDoorName = hardwareModel.DoorModelName ?? "None";
                if (!string.IsNullOrEmpty(hardwareModel.DoorModelId) && designLogic.DoorModels != null)
                {
                    var dmMatch = designLogic.DoorModels.Find(m => string.Equals(m.Id, hardwareModel.DoorModelId, StringComparison.OrdinalIgnoreCase));
                    if (dmMatch != null)
                    {
                        string mName = !string.IsNullOrEmpty(dmMatch.ModelName) ? dmMatch.ModelName.Trim() : "";
                        string dType = string.Format("{0} ({1})", dmMatch.DoorType ?? "", dmMatch.DoorLeafType ?? "").Trim();
                        
                        // This uses the same naming rule as UpdateHwFilterOptions, so names in the
                        // list and in the door-model filter options agree.
                        if (!string.IsNullOrEmpty(mName) && !string.IsNullOrEmpty(dType))
                        {
                            if (string.Equals(mName, dType, StringComparison.OrdinalIgnoreCase) || mName.IndexOf(dType, StringComparison.OrdinalIgnoreCase) >= 0)
                                currDoorName = mName;
                            else
                                currDoorName = string.Format("{0} - {1}", mName, dType);
                        }
                        else if (!string.IsNullOrEmpty(mName))
                        {
                            currDoorName = mName;
                        }
                        else if (!string.IsNullOrEmpty(dType))
                        {
                            currDoorName = dType;
                        }

                        // Update property in real-time so that table/listbox properties remain synced
                        hardwareModel.DoorModelName = currDoorName;
                    }
                }

                // The four filters are combined with AND, each compared ignoring case. For
                // example, with Category "Lock" and Type "Mortise", a "Lock"/"Cylinder" model is
                // skipped.
                if (selCat != "All Categories" && !string.Equals(hardwareModel.Category, selCat, StringComparison.OrdinalIgnoreCase)) continue;
                if (selType != "All Types" && !string.Equals(hardwareModel.Type, selType, StringComparison.OrdinalIgnoreCase)) continue;
                if (selModel != "All Models" && !string.Equals(hardwareModel.ModelName, selModel, StringComparison.OrdinalIgnoreCase)) continue;
                if (selDoor != "All Door Models" && !string.Equals(hardwareModel.DoorModelName, selDoor, StringComparison.OrdinalIgnoreCase)) continue;

                filteredHardwareModels.Add(hardwareModel);
                string displayMsg = string.Format("{0} [{1}] - {2} (Door Model: {3})",
                    hardwareModel.Category, hardwareModel.Brand, hardwareModel.ModelName, currDoorName);
                lbHwModels.Items.Add(displayMsg);
            }

            // The button arrow reflects whether the popup is open: "▴" when open and "▾" when
            // closed.
            bool isOpen = hwFilterPopup.IsOpen;
            if (hasActiveFilter)
            {
                // An active filter widens the button to 120 so the "(Active)" label fits, and the
                // count shows shown versus total, such as "Showing 3 of 12". With no filter the
                // width goes back to 90 and only the total is shown.
                btnHwFilter.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229));
                btnHwFilter.BorderBrush = new SolidColorBrush(Color.FromRgb(129, 140, 248));
                btnHwFilter.Content = isOpen ? "🔍 Filter (Active) ▴" : "🔍 Filter (Active) ▾";
                btnHwFilter.Width = 120;

                lblHwFilterCount.Text = string.Format("Showing {0} of {1} models matching filter", filteredHardwareModels.Count, designLogic.HardwareModels.Count);
                lblHwFilterCount.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22));
            }
            else
            {
                btnHwFilter.Background = new SolidColorBrush(Color.FromRgb(38, 38, 55));
                btnHwFilter.BorderBrush = new SolidColorBrush(Color.FromRgb(79, 70, 229));
                btnHwFilter.Content = isOpen ? "🔍 Filter ▴" : "🔍 Filter ▾";
                btnHwFilter.Width = 90;

                lblHwFilterCount.Text = string.Format("Total {0} trained models", designLogic.HardwareModels.Count);
                lblHwFilterCount.Foreground = Brushes.LightGray;
            }
        }

        /// <summary>
        /// Only closes the popup. The list is rebuilt in RefreshHardwareModelList.
        /// </summary>
        private void BtnHwFilterApply_Click(object sender, RoutedEventArgs e)
        {
            hwFilterPopup.IsOpen = false;
        }

        private void BtnHwFilterClear_Click(object sender, RoutedEventArgs e)
        {
            hwFilterPopup.IsOpen = false;
        }

        /// <summary>
        /// When the popup opens, the arrow flips to "▴" and "(Active)" is kept if any filter is off
        /// its "All ..." entry.
        /// </summary>
        private void HwFilterPopup_Opened(object sender, EventArgs e)
        {
            string selCat = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
            string selType = cbFilterHwType.SelectedItem as string ?? "All Types";
            string selModel = cbFilterHwModel.SelectedItem as string ?? "All Models";
            string selDoor = cbFilterHwDoorModel.SelectedItem as string ?? "All Door Models";
            bool hasActiveFilter = (selCat != "All Categories" || selType != "All Types" || selModel != "All Models" || selDoor != "All Door Models");
            btnHwFilter.Content = hasActiveFilter ? "🔍 Filter (Active) ▴" : "🔍 Filter ▴";
        }

        /// <summary>
        /// When the popup closes, the arrow goes back to "▾" with the same check for an active
        /// filter.
        /// </summary>
        private void HwFilterPopup_Closed(object sender, EventArgs e)
        {
            string selCat = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
            string selType = cbFilterHwType.SelectedItem as string ?? "All Types";
            string selModel = cbFilterHwModel.SelectedItem as string ?? "All Models";
            string selDoor = cbFilterHwDoorModel.SelectedItem as string ?? "All Door Models";
            bool hasActiveFilter = (selCat != "All Categories" || selType != "All Types" || selModel != "All Models" || selDoor != "All Door Models");
            btnHwFilter.Content = hasActiveFilter ? "🔍 Filter (Active) ▾" : "🔍 Filter ▾";
        }

        /// <summary>
        /// Filter options are rebuilt right before the popup opens, so they reflect the current
        /// hardware and door-model names. Closing the popup does not rebuild them.
        /// </summary>
        private void BtnHwFilterToggle_Click(object sender, RoutedEventArgs e)
        {
            if (!hwFilterPopup.IsOpen)
            {
                // Just-in-time populate options when list is opened
                UpdateHwFilterOptions();
            }
            hwFilterPopup.IsOpen = !hwFilterPopup.IsOpen;
        }
    }
}
