/*
 * Sets up the DesignLogic tab: its lock state, the lists of saved door, vision panel, transom and
 * hardware templates, a dialog for adding hardware brands, the hardware category and type pickers,
 * and a cascading set of hardware filters. SetupDesignLogicTrainingUI only attaches lambdas to
 * controls and builds local refresh actions, so it must run once, after CreateDesignLogicTabContent
 * (TestRunner.DesignLogicTab.cs) has built the controls; those of the earlier XAML layout that
 * the built tab lacks (door form grid, button panel, engine parameters, lock menu item, live preview) stay
 * null, and the filter radio button handlers are kept without buttons.
 * Each create or edit button opens a modal training window and passes it a callback. The callback
 * writes the result into a list on designLogic and calls SaveDesignLogicSettings, and the matching
 * list box is rebuilt only when the dialog returns true. The shared isUpdatingHwFilters flag stops
 * the filter combo boxes from re-running each other while they are repopulated, and opening the
 * tab refreshes every list before reapplying the stored lock state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Linq.Expressions;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        // ==================== DESIGNLOGIC MODEL TRAINING UI SETUP ====================
        private void SetupDesignLogicTrainingUI()
        {
            // Hook event handlers for live 3D rendering updates as user selects options

            // ---- 1. Regular Doors Tab Handlers ----
            Action<bool> applyLockState = (isLocked) =>
            {
                // Locking disables the door form and its button panel together; the negation means
                // true locks the controls and false enables them again.
                SetControlsEnabled(gridDlDoorForm, !isLocked);
                SetControlsEnabled(panelDlButtons, !isLocked);
                // The lock button's caption and colours are its own routine's (TestRunner.DesignLogicTab.cs).
                // A locked editor brings the DesignLogic tab into view; unlocking leaves the
                // current tab as it is.
                if (isLocked)
                {
                    tabControl.SelectedItem = tabDesignLogic;
                }
                // The door model list stays enabled in both states, so saved templates can still
                // be browsed and selected while the form is locked.
                if (lbDoorModels != null) lbDoorModels.IsEnabled = true;

                // Engine parameter locking (dynamic & property based)
                SetControlsEnabled(gridDynamicEngineParams, !isLocked);
                // These engine check boxes are looked up by name through reflection, not through
                // fields; a name takes effect only if it matches a public property of type
                // CheckBox on this window.
                string[] engineProperties = new[] { "Parametrix", "2_Panelmodel", "SPdoormodel", "SPluxurymodel", "SPhomemodel", "ClientA_custom_model", "SPcylidricalmodel", "SPlinearmodel", "SPcustommodel", "partyArena", "Chinese_custom_model", "Carpenter_custom_model", "LDM" };
                foreach (var propName in engineProperties)
                {
                    // GetProperty without binding flags finds only public properties, so a name
                    // with no such property, or a property of another type, is skipped silently
                    // instead of throwing.
                    var prop = this.GetType().GetProperty(propName);
                    if (prop != null && prop.PropertyType == typeof(CheckBox))
                    {
                        CheckBox cb = (CheckBox)prop.GetValue(this, null);
                        // A property that currently holds null is also skipped.
                        if (cb != null) cb.IsEnabled = !isLocked;
                    }
                }
            };

            // This menu item always passes false, which enables the editor controls again, and
            // then persists the settings.
            if (MenuItemLockDesignLogicDoor != null) MenuItemLockDesignLogicDoor.Click += (s, e) =>
            {
                applyLockState(false); // Unlock it directly under Design Logic tab toolbar
                SaveDesignLogicSettings();
            };

            // Handler to save active wizard configurations into designLogic.DoorModels list
            Action<DoorModelDesign> updateTrainedDoorModel = (trainedModel) =>
            {
                // 1. Try matching by ID
                int index = designLogic.DoorModels.FindIndex(m => m.Id == trainedModel.Id);
                
                // 2. Fallback: If no ID match, check if we are editing an existing item (via SelectedIndex)
                if (index < 0 && lbDoorModels.SelectedIndex >= 0 && lbDoorModels.SelectedIndex < designLogic.DoorModels.Count)
                {
                    // Used when no stored model has the trained model's Id; it relies on the list
                    // box rows being in the same order as DoorModels, which refreshTrainedModels
                    // guarantees.
                    index = lbDoorModels.SelectedIndex;
                }

                // 3. Update the matched item
                if (index >= 0) 
                {
                    // The model is replaced in place, so its position is kept and the list box
                    // order still matches the list after a refresh.
                    designLogic.DoorModels[index] = trainedModel;
                }
                // Settings are saved whether or not a slot was found; when nothing matched, the
                // list is left as it was.
                SaveDesignLogicSettings();
            };

            Action<DoorModelDesign> addTrainedDoorModel = (trainedModel) =>
            {
                // The list can be null in loaded settings, so it is created on the first add.
                if (designLogic.DoorModels == null) designLogic.DoorModels = new List<DoorModelDesign>();
                designLogic.DoorModels.Add(trainedModel);
                SaveDesignLogicSettings();
            };

            // ---- 1.9 Shop Drawing Models Tab Handlers ----
            Action<DoorModelDesign> updateShopDrawingDoorModel = (trainedModel) =>
            {
                // Uses the same Id-first, then selected-row matching as the door list, here
                // against ShopDrawingModels and lbSdModels.
                int index = designLogic.ShopDrawingModels.FindIndex(m => m.Id == trainedModel.Id);
                if (index < 0 && lbSdModels.SelectedIndex >= 0 && lbSdModels.SelectedIndex < designLogic.ShopDrawingModels.Count)
                {
                    index = lbSdModels.SelectedIndex;
                }

                if (index >= 0)
                {
                    // The model is replaced in place, which keeps the row order in step with the
                    // list.
                    designLogic.ShopDrawingModels[index] = trainedModel;
                }
                SaveDesignLogicSettings();
            };

            Action<DoorModelDesign> addShopDrawingDoorModel = (trainedModel) =>
            {
                // Created on first use for the same reason as DoorModels.
                if (designLogic.ShopDrawingModels == null) designLogic.ShopDrawingModels = new List<DoorModelDesign>();
                designLogic.ShopDrawingModels.Add(trainedModel);
                SaveDesignLogicSettings();
            };

            // ---- 2. Hardware & Accessories Tab Handlers ----

            // The lists show one formatted line per model, in the order of their designLogic list
            // (TestRunner.UI.cs), so a row's index is the model's index; the handlers below depend on this.
            Action refreshTrainedModels = RefreshTrainedModels;
            Action refreshTrainedVPModels = RefreshVPModels;
            Action refreshTrainedTransomModels = RefreshTransomModels;

            Action refreshBrandList = () =>
            {
            };

            // Wire up dynamic brand add button
            if (this.FindName("btnDlAddHwBrand") is Button btnAddHwBrand)
            {
                // The button is found with FindName, so this handler is attached only when the
                // window defines btnDlAddHwBrand.
                btnAddHwBrand.Click += (s, e) =>
                {
                    // Nothing happens without a category; its text is captured here and used as
                    // the dictionary key when the brand is saved.
                    if (cbDlHwCategory.SelectedItem == null) return;
                    string cat = cbDlHwCategory.SelectedItem.ToString();

                    // A small modal window built in code; Owner is set so that CenterOwner centres
                    // it on this window.
                    Window dlg = new Window
                    {
                        Title = "Add Hardware Brand",
                        Width = 300,
                        Height = 150,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this,
                        Background = System.Windows.Media.Brushes.LightGray,
                        ResizeMode = ResizeMode.NoResize
                    };

                    // Three auto-height rows: the text box goes in row 1 and the buttons in row 2.
                    Grid grid = new Grid { Margin = new Thickness(10) };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    TextBox txtNewBrand = new TextBox { Margin = new Thickness(0, 5, 0, 15), Padding = new Thickness(3), FontSize = 12 };
                    Grid.SetRow(txtNewBrand, 1);
                    grid.Children.Add(txtNewBrand);

                    StackPanel buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                    Button btnSave = new Button { Content = "Save", Width = 70, Margin = new Thickness(5, 0, 5, 0), Padding = new Thickness(3) };
                    btnSave.Click += (sender2, e2) =>
                    {
                        // Input is trimmed first, so "  Bolt  " is stored as "Bolt" and a name
                        // made only of spaces counts as empty.
                        string newBrand = txtNewBrand.Text.Trim();
                        if (string.IsNullOrEmpty(newBrand))
                        {
                            MessageBox.Show("Please enter a brand name.", "Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // The dictionary and the list for each category are created on demand, so
                        // the first brand added to a category builds both.
                        if (designLogic.HardwareBrandNames == null)
                            designLogic.HardwareBrandNames = new Dictionary<string, List<string>>();

                        if (!designLogic.HardwareBrandNames.ContainsKey(cat))
                            designLogic.HardwareBrandNames[cat] = new List<string>();

                        var brandList = designLogic.HardwareBrandNames[cat];
                        // Duplicates are checked without regard to case: with "Bolt" already
                        // stored, "BOLT" is rejected and the dialog stays open for another entry.
                        if (brandList.Exists(b => string.Equals(b, newBrand, StringComparison.OrdinalIgnoreCase)))
                        {
                            MessageBox.Show($"Brand '{newBrand}' already exists for {cat}.", "Duplicate", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // The brand is saved before the brand list is refreshed and selected, so
                        // the stored settings already contain it.
                        designLogic.HardwareBrandNames[cat].Add(newBrand);
                        SaveDesignLogicSettings();
                        refreshBrandList();

                        // Selects the new brand in the brand picker and then closes the dialog.
                        cbDlHwBrand.SelectedItem = newBrand;
                        dlg.Close();
                    };

                    Button btnCancel = new Button { Content = "Cancel", Width = 70, Margin = new Thickness(5, 0, 5, 0), Padding = new Thickness(3) };
                    // Cancel closes the dialog without changing or saving anything.
                    btnCancel.Click += (sender2, e2) => dlg.Close();

                    buttons.Children.Add(btnSave);
                    buttons.Children.Add(btnCancel);
                    Grid.SetRow(buttons, 2);
                    grid.Children.Add(buttons);

                    dlg.Content = grid;
                    // ShowDialog blocks until Save or Cancel closes the dialog.
                    dlg.ShowDialog();
                };
            }

            // Handles the category filter radio buttons: "None" turns all accessory pickers off,
            // and any other value turns them on and preselects that category if the combo box
            // contains it.
            rbDlFilterCategory_Checked = (s, e, filterCategory) =>
            {
                if (cbDlHwCategory == null) return;
                if (filterCategory == "None")
                {
                    // Setting the category first raises its SelectionChanged, which fills the type
                    // list; the lines after it clear that list and leave only "None", so this
                    // order must be kept.
                    cbDlHwCategory.SelectedItem = "None";
                    cbDlHwCategory.IsEnabled = false;
                    cbDlHwType.Items.Clear();
                    cbDlHwType.Items.Add("None");
                    cbDlHwType.SelectedIndex = 0;
                    cbDlHwType.IsEnabled = false;
                    // In the None state the brand list is emptied and disabled.
                    cbDlHwBrand.Items.Clear();
                    cbDlHwBrand.IsEnabled = false;
                }
                else
                {
                    // A category missing from the combo box leaves the current selection
                    // unchanged; a category that is present rebuilds the type list through
                    // SelectionChanged before the enable check below.
                    if (!string.IsNullOrEmpty(filterCategory) && cbDlHwCategory.Items.Contains(filterCategory))
                        cbDlHwCategory.SelectedItem = filterCategory;
                    cbDlHwCategory.IsEnabled = true;

                    // The type picker is enabled only when it offers more than the leading "None".
                    if (cbDlHwType.Items.Count <= 1)
                        cbDlHwType.IsEnabled = false;
                    else
                        cbDlHwType.IsEnabled = true;

                    cbDlHwBrand.IsEnabled = true;
                }

                // The create button is enabled on both paths.
                if (btnSaveHwModel != null) btnSaveHwModel.IsEnabled = true;
            };

            // Unchecking enables the pickers again, under the same rule that a type list holding
            // only "None" stays disabled.
            rbDlFilterCategory_Unchecked = (s, e) =>
            {
                if (cbDlHwCategory != null) cbDlHwCategory.IsEnabled = true;
                if (cbDlHwType != null && cbDlHwType.Items.Count > 1) cbDlHwType.IsEnabled = true;
                if (cbDlHwBrand != null) cbDlHwBrand.IsEnabled = true;
                if (btnSaveHwModel != null) btnSaveHwModel.IsEnabled = true;
            };
            // Rebuilds the type list for the chosen category; every set starts with "None", and a
            // category not named below gets "None" and the types GetTypesForCategory gives it.
            SelectionChangedEventHandler fillHwTypes = (s, e) =>
            {
                if (cbDlHwCategory.SelectedItem != null)
                {
                    string cat = cbDlHwCategory.SelectedItem.ToString();
                    // Clearing first removes the types left over from the previous category.
                    cbDlHwType.Items.Clear();
                    switch (cat)
                    {
                        case "Door Leaf Accessories":
                            cbDlHwType.Items.Add("None");
                            cbDlHwType.Items.Add("Door Viewer");
                            cbDlHwType.Items.Add("Kick Plate");
                            cbDlHwType.Items.Add("Air Transfer Grill");
                            cbDlHwType.Items.Add("Letter Plate");
                            cbDlHwType.Items.Add("Spy Hole");
                            cbDlHwType.Items.Add("Water Drainer");
                            cbDlHwType.Items.Add("Arm Hole");
                            break;
                        case "Handle Cover":
                            cbDlHwType.Items.Add("None");
                            cbDlHwType.Items.Add("Digital Lock");
                            cbDlHwType.Items.Add("Mechanical Lock");
                            break;
                        case "Window Protection":
                            cbDlHwType.Items.Add("None");
                            cbDlHwType.Items.Add("Horizontal Bar");
                            cbDlHwType.Items.Add("Cross Bar");
                            break;
                        case "Louvers":
                            cbDlHwType.Items.Add("None");
                            cbDlHwType.Items.Add("Fire Rated");
                            cbDlHwType.Items.Add("Non-Fire Rated");
                            break;
                        default:
                            cbDlHwType.Items.Add("None");
                            foreach (string type in GetTypesForCategory(cat)) cbDlHwType.Items.Add(type);
                            break;
                    }

                    // Disable the Accessory Type dropdown when only "None" is available
                    cbDlHwType.IsEnabled = cbDlHwType.Items.Count > 1;

                    // Index 0 sets the type back to "None" after every category change.
                    cbDlHwType.SelectedIndex = 0;
                }
            };
            cbDlHwCategory.SelectionChanged += fillHwTypes;
            // The category is selected before this handler is attached (TestRunner.DesignLogicTab.cs).
            fillHwTypes(cbDlHwCategory, null);

            // Live update brand selection only, but allow style change
            cbDlHwBrand.SelectionChanged += (s, e) =>
            {
                // A brand change only redraws the live preview, and only when a preview action has
                // been set.
                if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview();
            };

            // Rebuild the hardware filter options and the filtered hardware list
            Action refreshTrainedHardwareModels = () =>
            {
                // The filter option lists are rebuilt before the filter is applied, so the
                // filtered list is built from the current options.
                UpdateHwFilterOptions();
                RefreshHardwareModelList();
            };

            btnSaveHwModel.Click += (s, e) =>
            {
                // A category must be selected; the type falls back to an empty string, and the
                // brand is trimmed. A missing category or an empty brand stops creation with a
                // warning.
                if (cbDlHwCategory.SelectedItem == null)
                {
                    MessageBox.Show("Please select a hardware category before training a hardware model.", "Category Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string cat = cbDlHwCategory.SelectedItem.ToString();
                string typeStr = cbDlHwType.SelectedItem != null ? cbDlHwType.SelectedItem.ToString() : "";
                string brand = cbDlHwBrand.SelectedItem != null ? cbDlHwBrand.SelectedItem.ToString().Trim() : "";

                if (string.IsNullOrEmpty(brand))
                {
                    MessageBox.Show("Please select or add a brand name before training a hardware model.", "Brand Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The new template gets a fresh GUID as its Id, which the edit and delete handlers
                // later use to find it, and a local timestamp to the minute.
                var newModel = new HardwareModelDesign
                {
                    Id = Guid.NewGuid().ToString(),
                    Category = cat,
                    Type = typeStr,
                    Brand = brand,
                    Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                };

                // This callback adds the trained model, creating the list if needed, and saves;
                // the list is refreshed below only if the window returns a true dialog result.
                var trainingWindow = new HardwareModelTrainingWindow(newModel, this.designLogic, (trainedModel) =>
                {
                    if (this.designLogic.HardwareModels == null)
                        this.designLogic.HardwareModels = new List<HardwareModelDesign>();
                    this.designLogic.HardwareModels.Add(trainedModel);
                    this.SaveDesignLogicSettings();
                }, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true)
                {
                    if (refreshTrainedHardwareModels != null) refreshTrainedHardwareModels();
                }
            };

            btnEditHw.Click += (s, e) =>
            {
                // lbHwModels rows index filteredHardwareModels, not HardwareModels, so the
                // selection is range-checked against the filtered list.
                if (lbHwModels.SelectedIndex < 0 || lbHwModels.SelectedIndex >= filteredHardwareModels.Count)
                {
                    MessageBox.Show("Please select a trained hardware model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The model is taken from the filtered view, and the callback then finds its slot
                // in the full HardwareModels list by Id, so filtering does not change which entry
                // is replaced.
                var targetModel = filteredHardwareModels[lbHwModels.SelectedIndex];
                var trainingWindow = new HardwareModelTrainingWindow(targetModel, this.designLogic, (trainedModel) =>
                {
                    int index = this.designLogic.HardwareModels.FindIndex(m => m.Id == trainedModel.Id);
                    // If the Id is not found nothing is replaced, but the settings are still
                    // saved.
                    if (index >= 0)
                    {
                        this.designLogic.HardwareModels[index] = trainedModel;
                    }
                    this.SaveDesignLogicSettings();
                }, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true)
                {
                    if (refreshTrainedHardwareModels != null) refreshTrainedHardwareModels();
                }
            };

            btnDeleteHw.Click += (s, e) =>
            {
                if (lbHwModels.SelectedIndex < 0 || lbHwModels.SelectedIndex >= filteredHardwareModels.Count)
                {
                    MessageBox.Show("Please select a trained hardware model to delete from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (MessageBox.Show("Are you sure you want to delete this trained hardware design template?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Deletion goes by Id because the row index is valid only in the filtered
                    // view; RemoveAll removes every entry that has this Id.
                    var modelToDelete = filteredHardwareModels[lbHwModels.SelectedIndex];
                    this.designLogic.HardwareModels.RemoveAll(m => m.Id == modelToDelete.Id);
                    SaveDesignLogicSettings();
                    if (refreshTrainedHardwareModels != null) refreshTrainedHardwareModels();
                }
            };

            // ---- 3. Vision Panel Models Tab Handlers ----
            cbDlVPGlassType.SelectionChanged += (s, e) => { if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview(); };
            // A change to the panel type, glass or core infill redraws the live preview when a
            // preview action is set.
            cbDlVPType.SelectionChanged += (s, e) => { if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview(); };
            cbDlVPCoreInfill.SelectionChanged += (s, e) => { if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview(); };

            btnSaveVPModel.Click += (s, e) =>
            {
                // Type and glass are read directly from their selections, while the core infill
                // falls back to "None".
                string vType = cbDlVPType.SelectedItem.ToString();
                string vGlass = cbDlVPGlassType.SelectedItem.ToString();
                string vCore = cbDlVPCoreInfill.SelectedItem != null ? cbDlVPCoreInfill.SelectedItem.ToString() : "None";

                // The glass choice is stored in DoorLeafType, the core infill in CoreInfill, and
                // the direction starts as "LH".
                var newModel = new DoorModelDesign
                {
                    Id = Guid.NewGuid().ToString(),
                    DoorType = vType,
                    DoorLeafType = vGlass,
                    CoreInfill = vCore,
                    Direction = "LH"
                };

                // The callback adds the model to VisionPanelModels, creating the list if needed,
                // and saves; this window is also given designLogic.
                var trainingWindow = new DoorModelTrainingWindow(newModel, (trainedModel) =>
                {
                    if (this.designLogic.VisionPanelModels == null) this.designLogic.VisionPanelModels = new List<DoorModelDesign>();
                    this.designLogic.VisionPanelModels.Add(trainedModel);
                    this.SaveDesignLogicSettings();
                }, designLogic: this.designLogic, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true) refreshTrainedVPModels();
            };

            btnEditVP.Click += (s, e) =>
            {
                // Editing relies on the row index matching the order of VisionPanelModels, as
                // built by refreshTrainedVPModels.
                if (lbVPModels.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a trained vision panel model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var targetModel = this.designLogic.VisionPanelModels[lbVPModels.SelectedIndex];
                var trainingWindow = new DoorModelTrainingWindow(targetModel, (trainedModel) =>
                {
                    // Matches by Id first and then by the selected row, the same rule as for door
                    // models.
                    int index = this.designLogic.VisionPanelModels.FindIndex(m => m.Id == trainedModel.Id);
                    if (index < 0 && lbVPModels.SelectedIndex >= 0 && lbVPModels.SelectedIndex < this.designLogic.VisionPanelModels.Count)
                    {
                        index = lbVPModels.SelectedIndex;
                    }
                    if (index >= 0)
                    {
                        this.designLogic.VisionPanelModels[index] = trainedModel;
                    }
                    this.SaveDesignLogicSettings();
                }, designLogic: this.designLogic, isStylingEditMode: false);

                // The vision panel list is refreshed only when the window reports a true result.
                bool? result = trainingWindow.ShowDialog();
                if (result == true) refreshTrainedVPModels();
            };

            btnDeleteVP.Click += (s, e) =>
            {
                if (lbVPModels.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a trained vision panel model to delete from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (MessageBox.Show("Are you sure you want to delete this trained vision panel design template?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Removal goes by row index, which works because the list box rows mirror
                    // VisionPanelModels one for one.
                    this.designLogic.VisionPanelModels.RemoveAt(lbVPModels.SelectedIndex);
                    SaveDesignLogicSettings();
                    refreshTrainedVPModels();
                }
            };

            // ---- 4. Transom Panel Models Tab Handlers ----
            cbDlTransomType.SelectionChanged += (s, e) => { if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview(); };
            // A change to the transom type or infill redraws the live preview.
            cbDlTransomInfill.SelectionChanged += (s, e) => { if (updateDesignLogicLivePreview != null) updateDesignLogicLivePreview(); };

            btnSaveTransomModel.Click += (s, e) =>
            {
                // With nothing selected, the transom type falls back to "Fixed Glass" and the
                // infill to "Single".
                string tTransomType = cbDlTransomType.SelectedItem != null ? cbDlTransomType.SelectedItem.ToString() : "Fixed Glass";
                string tInfill = cbDlTransomInfill.SelectedItem != null ? cbDlTransomInfill.SelectedItem.ToString() : "Single";

                // Transoms reuse DoorModelDesign: DoorType is fixed to "Transom Panel", the
                // transom type goes in DoorLeafType and the infill in DoorSkinType.
                var newModel = new DoorModelDesign
                {
                    Id = Guid.NewGuid().ToString(),
                    DoorType = "Transom Panel",
                    DoorLeafType = tTransomType,
                    DoorSkinType = tInfill,
                    Direction = "LH"
                };

                // Transom training windows are opened with designLogic set to null, unlike the
                // vision panel windows.
                var trainingWindow = new DoorModelTrainingWindow(newModel, (trainedModel) =>
                {
                    if (this.designLogic.TransomModels == null) this.designLogic.TransomModels = new List<DoorModelDesign>();
                    this.designLogic.TransomModels.Add(trainedModel);
                    this.SaveDesignLogicSettings();
                }, designLogic: null, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true) refreshTrainedTransomModels();
            };

            btnEditTransom.Click += (s, e) =>
            {
                if (lbTransomModels.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a trained transom panel model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The selected row indexes TransomModels directly, because the rows mirror that
                // list in order.
                var targetModel = this.designLogic.TransomModels[lbTransomModels.SelectedIndex];
                var trainingWindow = new DoorModelTrainingWindow(targetModel, (trainedModel) =>
                {
                    // Matches by Id first and then by the selected row, as in the other edit
                    // callbacks.
                    int index = this.designLogic.TransomModels.FindIndex(m => m.Id == trainedModel.Id);
                    if (index < 0 && lbTransomModels.SelectedIndex >= 0 && lbTransomModels.SelectedIndex < this.designLogic.TransomModels.Count)
                    {
                        index = lbTransomModels.SelectedIndex;
                    }
                    if (index >= 0)
                    {
                        this.designLogic.TransomModels[index] = trainedModel;
                    }
                    this.SaveDesignLogicSettings();
                }, designLogic: null, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true) refreshTrainedTransomModels();
            };

            btnDeleteTransom.Click += (s, e) =>
            {
                if (lbTransomModels.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a trained transom panel model to delete from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (MessageBox.Show("Are you sure you want to delete this trained transom panel design template?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Removal goes by row index, which is valid because the rows mirror
                    // TransomModels.
                    this.designLogic.TransomModels.RemoveAt(lbTransomModels.SelectedIndex);
                    SaveDesignLogicSettings();
                    refreshTrainedTransomModels();
                }
            };

            // Hardware Filters event handlers
            cbFilterHwCategory.SelectionChanged += (s, e) =>
            {
                // Repopulating the other filters calls Items.Clear and sets SelectedIndex to 0,
                // which raises their SelectionChanged; the flag makes those nested calls return at
                // once, so only this outer handler rebuilds and filters.
                if (isUpdatingHwFilters) return;
                isUpdatingHwFilters = true;
                // A null selection is treated as the "All Categories" entry.
                string selCategory = cbFilterHwCategory.SelectedItem as string ?? "All Categories";

                // SortedSet with a case-insensitive comparer both sorts and removes duplicates, so
                // "Hinge", "hinge " and "HINGE" become one entry after trimming, keeping the first
                // form met.
                var types = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                var models = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                var doorModels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var hm in designLogic.HardwareModels)
                {
                    // The category narrows the types, models and door models on offer; with "All
                    // Categories" every hardware model contributes.
                    if (selCategory != "All Categories" && !string.Equals(hm.Category, selCategory, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!string.IsNullOrEmpty(hm.Type)) types.Add(hm.Type.Trim());
                    if (!string.IsNullOrEmpty(hm.ModelName)) models.Add(hm.ModelName.Trim());
                    if (!string.IsNullOrEmpty(hm.DoorModelName)) doorModels.Add(hm.DoorModelName.Trim());
                }

                // Each list starts with its "All ..." entry at index 0, which the filter handlers
                // treat as no restriction.
                cbFilterHwType.Items.Clear();
                cbFilterHwType.Items.Add("All Types");
                foreach (var t in types) cbFilterHwType.Items.Add(t);
                cbFilterHwType.SelectedIndex = 0;

                cbFilterHwModel.Items.Clear();
                cbFilterHwModel.Items.Add("All Models");
                foreach (var m in models) cbFilterHwModel.Items.Add(m);
                cbFilterHwModel.SelectedIndex = 0;

                cbFilterHwDoorModel.Items.Clear();
                cbFilterHwDoorModel.Items.Add("All Door Models");
                foreach (var d in doorModels) cbFilterHwDoorModel.Items.Add(d);
                cbFilterHwDoorModel.SelectedIndex = 0;

                // The flag is cleared before RefreshHardwareModelList, so later user changes are handled
                // normally and the filter runs once for the whole rebuild.
                isUpdatingHwFilters = false;
                RefreshHardwareModelList();
            };
            cbFilterHwType.SelectionChanged += (s, e) =>
            {
                // The type narrows only the model and door-model lists; the type list keeps what
                // the category handler built.
                if (isUpdatingHwFilters) return;
                isUpdatingHwFilters = true;
                string selCategory = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
                string selType = cbFilterHwType.SelectedItem as string ?? "All Types";

                var models = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                var doorModels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var hm in designLogic.HardwareModels)
                {
                    if (selCategory != "All Categories" && !string.Equals(hm.Category, selCategory, StringComparison.OrdinalIgnoreCase)) continue;
                    // An entry must match both the category and the type, each compared without
                    // regard to case, unless its "All" entry is selected.
                    if (selType != "All Types" && !string.Equals(hm.Type, selType, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!string.IsNullOrEmpty(hm.ModelName)) models.Add(hm.ModelName.Trim());
                    if (!string.IsNullOrEmpty(hm.DoorModelName)) doorModels.Add(hm.DoorModelName.Trim());
                }

                cbFilterHwModel.Items.Clear();
                cbFilterHwModel.Items.Add("All Models");
                foreach (var m in models) cbFilterHwModel.Items.Add(m);
                cbFilterHwModel.SelectedIndex = 0;

                cbFilterHwDoorModel.Items.Clear();
                cbFilterHwDoorModel.Items.Add("All Door Models");
                foreach (var d in doorModels) cbFilterHwDoorModel.Items.Add(d);
                cbFilterHwDoorModel.SelectedIndex = 0;

                isUpdatingHwFilters = false;
                RefreshHardwareModelList();
            };
            cbFilterHwModel.SelectionChanged += (s, e) =>
            {
                // The model choice narrows only the door-model list, using all three upper
                // selections.
                if (isUpdatingHwFilters) return;
                isUpdatingHwFilters = true;
                string selCategory = cbFilterHwCategory.SelectedItem as string ?? "All Categories";
                string selType = cbFilterHwType.SelectedItem as string ?? "All Types";
                string selModel = cbFilterHwModel.SelectedItem as string ?? "All Models";

                var doorModels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var hm in designLogic.HardwareModels)
                {
                    if (selCategory != "All Categories" && !string.Equals(hm.Category, selCategory, StringComparison.OrdinalIgnoreCase)) continue;
                    if (selType != "All Types" && !string.Equals(hm.Type, selType, StringComparison.OrdinalIgnoreCase)) continue;
                    if (selModel != "All Models" && !string.Equals(hm.ModelName, selModel, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!string.IsNullOrEmpty(hm.DoorModelName)) doorModels.Add(hm.DoorModelName.Trim());
                }

                cbFilterHwDoorModel.Items.Clear();
                cbFilterHwDoorModel.Items.Add("All Door Models");
                foreach (var d in doorModels) cbFilterHwDoorModel.Items.Add(d);
                cbFilterHwDoorModel.SelectedIndex = 0;

                isUpdatingHwFilters = false;
                RefreshHardwareModelList();
            };
            cbFilterHwDoorModel.SelectionChanged += (s, e) =>
            {
                // The door-model filter is last in the cascade, so it only reapplies the filter.
                if (isUpdatingHwFilters) return;
                RefreshHardwareModelList();
            };
            btnResetHwFilter.Click += (s, e) =>
            {
                // The flag is set before the category is reset, so the category handler returns
                // without rebuilding; this handler rebuilds all three lists from every hardware
                // model itself.
                isUpdatingHwFilters = true;
                cbFilterHwCategory.SelectedIndex = 0;

                var types = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                var models = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                var doorModels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
                // No category test here: every stored model contributes types, models and door
                // models.
                foreach (var hm in designLogic.HardwareModels)
                {
                    if (!string.IsNullOrEmpty(hm.Type)) types.Add(hm.Type.Trim());
                    if (!string.IsNullOrEmpty(hm.ModelName)) models.Add(hm.ModelName.Trim());
                    if (!string.IsNullOrEmpty(hm.DoorModelName)) doorModels.Add(hm.DoorModelName.Trim());
                }

                cbFilterHwType.Items.Clear();
                cbFilterHwType.Items.Add("All Types");
                foreach (var t in types) cbFilterHwType.Items.Add(t);
                cbFilterHwType.SelectedIndex = 0;

                cbFilterHwModel.Items.Clear();
                cbFilterHwModel.Items.Add("All Models");
                foreach (var m in models) cbFilterHwModel.Items.Add(m);
                cbFilterHwModel.SelectedIndex = 0;

                cbFilterHwDoorModel.Items.Clear();
                cbFilterHwDoorModel.Items.Add("All Door Models");
                foreach (var d in doorModels) cbFilterHwDoorModel.Items.Add(d);
                cbFilterHwDoorModel.SelectedIndex = 0;

                isUpdatingHwFilters = false;
                RefreshHardwareModelList();
                // The filter popup closes once the filters are cleared.
                hwFilterPopup.IsOpen = false;
            };

            // ---- Tab selection: refresh the DesignLogic lists when its tab is opened ----
            tabControl.SelectionChanged += (s, e) =>
            {
                // SelectionChanged bubbles up from combo boxes and list boxes inside the tabs, so
                // the Source check limits this to real tab switches of tabControl.
                if (e.Source == tabControl && tabControl.SelectedItem == tabDesignLogic)
                {
                    // Populate the door infill dropdown
                    RefreshDlInfillList();

                    // The lists are rebuilt from designLogic each time the tab opens, and the
                    // stored lock state is applied last so it covers the newly filled controls.
                    refreshTrainedModels();
                    refreshTrainedVPModels();
                    refreshTrainedTransomModels();
                    refreshTrainedHardwareModels();
                    RefreshTrainedSdModels();
                    applyLockState(designLogic.IsLocked);
                }
            };

            btnEditModel.Click += (s, e) =>
            {
                // The selection is checked against DoorModels.Count because the rows mirror
                // DoorModels by index.
                if (lbDoorModels.SelectedIndex < 0 || lbDoorModels.SelectedIndex >= designLogic.DoorModels.Count)
                {
                    MessageBox.Show("Please select a trained door model to edit from the database list first.", "Select Model", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var targetModel = designLogic.DoorModels[lbDoorModels.SelectedIndex];
                var trainingWindow = new DoorModelTrainingWindow(targetModel, (trainedModel) =>
                {
                    // Matches by Id first and then by the selected row, the same rule as
                    // updateTrainedDoorModel.
                    int index = this.designLogic.DoorModels.FindIndex(m => m.Id == trainedModel.Id);
                    if (index < 0 && lbDoorModels.SelectedIndex >= 0 && lbDoorModels.SelectedIndex < this.designLogic.DoorModels.Count)
                    {
                        index = lbDoorModels.SelectedIndex;
                    }
                    if (index >= 0)
                    {
                        this.designLogic.DoorModels[index] = trainedModel;
                    }
                    this.SaveDesignLogicSettings();
                }, designLogic: this.designLogic, isStylingEditMode: false);

                bool? result = trainingWindow.ShowDialog();
                if (result == true)
                {
                    // The door list is rebuilt only when the window reports a true result, and its
                    // first row is then selected.
                    refreshTrainedModels();
                }
            };
        }
    }
}
