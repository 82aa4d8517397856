/*
 * Builds the hardware list section of the door model training window. It binds one editable row to
 * each entry of the caller's hardwareList, and each entry is either an "ALL|category|type" id or a
 * hardware item Id. A row's cascading category, type and model dropdowns write the chosen model's
 * tag back into its slot in hardwareList. Its Select Model button creates or renames a custom part
 * named "Hardware: cat | type | brand | model" and starts marking on the loaded drawing. The part
 * name, its entity lists and the row's button are shared through currentModel.CustomParts, the
 * three selected*ByPart dictionaries and customPartButtons, so those stores must stay keyed by the
 * same name. Removing or adding a row rebuilds every row from hardwareList, so each row's index
 * always matches its list position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Adds a group box of hardware rows for one door type to parentStack; hardwareList is
        /// edited in place and is the only record of the rows, so the caller sees every add, change
        /// and removal.
        /// </summary>
        private void SetupShopDrawingHardwareSection(StackPanel parentStack, string doorTypeName, List<string> hardwareList)
        {
            GroupBox hardwareGroup = new GroupBox
            {
                Header = $"🚪 {doorTypeName} Hardware Setup",
                Background = new SolidColorBrush(Color.FromRgb(25, 29, 41)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 60, 80)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 15),
                Padding = new Thickness(10),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold
            };

            // Rows go into their own container ahead of the Add button, so rebuilding rows clears
            // only that container and the button stays below them.
            StackPanel hardwareStack = new StackPanel();
            StackPanel rowsContainer = new StackPanel();
            hardwareStack.Children.Add(rowsContainer);

            Button btnAddRow = new Button
            {
                Content = "➕ Add Hardware",
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 5, 0, 0)
            };

            // Declared before it is assigned because the row builder's remove handler calls it;
            // the closure captures the variable, so it sees the lambda assigned further down by
            // the time a click runs.
            Action refreshRows = null;

            // Builds one row for the id in hardwareList[index]; index is fixed at build time and
            // stays valid only because every add or removal rebuilds all rows.
            Action<string, int> addRowVisual = (hwId, index) =>
            {
                Grid rowGrid = new Grid();
                rowGrid.Margin = new Thickness(0, 5, 0, 5);
                // Three star columns share the width 1:1:1.2 between the three dropdowns, and the
                // three auto columns size to the buttons.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                ComboBox cbCat = new ComboBox { Height = 24, Margin = new Thickness(0, 0, 3, 0) };
                ComboBox cbType = new ComboBox { Height = 24, Margin = new Thickness(3, 0, 3, 0) };
                ComboBox cbModel = new ComboBox { Height = 24, Margin = new Thickness(3, 0, 3, 0) };

                Button btnSelectModel = new Button
                {
                    Content = "Select Model",
                    Height = 24,
                    Padding = new Thickness(5, 0, 5, 0),
                    Margin = new Thickness(3, 0, 3, 0),
                    Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                    Foreground = Brushes.White,
                    Cursor = Cursors.Hand,
                    FontSize = 10,
                    FontWeight = FontWeights.SemiBold
                };

                // Reset looks up the part name the same way Select Model builds it, then hands it
                // to ResetPartData; nothing happens until all three dropdowns have a selection.
                Button btnReset = TestRunner.CreateResetCircleButton("Reset trained data for this hardware", () => {
                    if (cbCat.SelectedItem == null || cbType.SelectedItem == null || cbModel.SelectedItem == null) return;
                    
                    string catText = cbCat.SelectedItem.ToString();
                    string typeText = cbType.SelectedItem.ToString();
                    
                    string brandName = "";
                    string modelName = "All";
                    var db = TestRunner.CurrentDatabase;
                    // An "All" entry gives brand and model "All"; a concrete Id takes Brand and
                    // Model from the matching database item. An unknown Id leaves brand empty and
                    // model "All".
                    if (cbModel.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                    {
                        if (tag.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase))
                        {
                            modelName = "All";
                            brandName = "All";
                        }
                        else if (db != null && db.HardwareItems != null)
                        {
                            var match = db.HardwareItems.FirstOrDefault(h => h.Id == tag);
                            if (match != null)
                            {
                                brandName = match.Brand ?? "";
                                modelName = match.Model ?? "";
                            }
                        }
                    }
                        
                    string partName = $"Hardware: {catText} | {typeText} | {brandName} | {modelName}";
                        
                    // A name already registered for this row's Select Model button takes
                    // precedence over the computed one, so reset targets the part that was
                    // actually trained, even after the dropdowns have been changed since.
                    if (customPartButtons != null)
                    {
                        foreach (var kvp in customPartButtons)
                        {
                            if (kvp.Value == btnSelectModel)
                            {
                                partName = kvp.Key;
                                break;
                            }
                        }
                    }
                    ResetPartData(partName, null);
                });
                btnReset.Margin = new Thickness(3, 0, 0, 0);

                Button btnRemove = new Button
                {
                    Content = "❌",
                    Width = 24,
                    Height = 24,
                    Padding = new Thickness(0),
                    Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(3, 0, 0, 0)
                };

                Grid.SetColumn(cbCat, 0);
                Grid.SetColumn(cbType, 1);
                Grid.SetColumn(cbModel, 2);
                Grid.SetColumn(btnSelectModel, 3);
                Grid.SetColumn(btnReset, 4);
                Grid.SetColumn(btnRemove, 5);

                rowGrid.Children.Add(cbCat);
                rowGrid.Children.Add(cbType);
                rowGrid.Children.Add(cbModel);
                rowGrid.Children.Add(btnSelectModel);
                rowGrid.Children.Add(btnReset);
                rowGrid.Children.Add(btnRemove);

                // ── Populate initial dropdown subcategories ──
                cbCat.Items.Add("Hinges");
                cbCat.Items.Add("Handle");
                cbCat.Items.Add("Lock");
                cbCat.Items.Add("Bolt Hardware");
                cbCat.Items.Add("Door Closer");
                cbCat.Items.Add("Protection Hardware");
                cbCat.Items.Add("Fastener");

                // The database is read once per row build; all handlers in this row use this
                // captured reference.
                var database = TestRunner.CurrentDatabase;
                
                // "ALL|" ids, matched case-insensitively, stand for every model of a category and
                // type rather than one database item.
                bool isAllFormat = !string.IsNullOrEmpty(hwId) && hwId.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase);
                string mapCat = "", mapType = "";
                if (isAllFormat)
                {
                    // For "ALL|Hinges|Butt Hinges" the split gives ["ALL", "Hinges", "Butt
                    // Hinges"], so mapCat is "Hinges" and mapType is "Butt Hinges"; with fewer
                    // than three parts both stay empty.
                    string[] parts = hwId.Split('|');
                    if (parts.Length >= 3)
                    {
                        mapCat = parts[1];
                        mapType = parts[2];
                    }
                    // Database category "Closing Device" is shown as "Door Closer" in the category
                    // list, so stored ids are mapped the same way before they are matched against
                    // the dropdown.
                    if (string.Equals(mapCat, "Closing Device", StringComparison.OrdinalIgnoreCase))
                    {
                        mapCat = "Door Closer";
                    }
                }

                HardwareRow hw = null;
                // Concrete ids are resolved against the database case-insensitively; if nothing
                // matches, hw stays null and the row falls back to the default first category.
                if (!isAllFormat && !string.IsNullOrEmpty(hwId) && database != null && database.HardwareItems != null)
                {
                    hw = database.HardwareItems.FirstOrDefault(h => string.Equals(h.Id, hwId, StringComparison.OrdinalIgnoreCase));
                }

                string selCat = "", selType = "", selBrand = "", selModel = "";
                if (hw != null)
                {
                    // The same "Closing Device" to "Door Closer" mapping is applied here so selCat
                    // matches an entry in cbCat.
                    selCat = hw.Category;
                    if (string.Equals(selCat, "Closing Device", StringComparison.OrdinalIgnoreCase))
                    {
                        selCat = "Door Closer";
                    }
                    selType = hw.Type;
                    selBrand = hw.Brand ?? "";
                    selModel = hw.Model ?? "";
                }

                // Changing the category clears both lower dropdowns, refills types and selects the
                // first one, which in turn cascades into the type handler and refills models.
                cbCat.SelectionChanged += (s, e) =>
                {
                    cbType.Items.Clear();
                    cbModel.Items.Clear();
                    if (cbCat.SelectedItem == null) return;
                    string cat = cbCat.SelectedItem.ToString();

                    // ── STATIC TYPE DROPDOWN: Sub-Category items ──
                    List<string> descriptiveTypes = TestRunner.GetTypesForCategory(cat, designSettings, database);
                    foreach (string t in descriptiveTypes)
                    {
                        cbType.Items.Add(t);
                    }
                    // Auto-selecting the first type keeps the cascade going, so a category pick
                    // always leaves a type and a model selected when the category has any types.
                    if (cbType.Items.Count > 0) cbType.SelectedIndex = 0;
                };

                // Rebuilds the model list for the chosen category and type; it runs both from the
                // category cascade and when the user picks a type.
                cbType.SelectionChanged += (s, e) =>
                {
                    cbModel.Items.Clear();
                    if (cbCat.SelectedItem == null || cbType.SelectedItem == null) return;
                    string cat = cbCat.SelectedItem.ToString();
                    string type = cbType.SelectedItem.ToString();

                    // "All" is always the first model, and its tag carries category and type, so
                    // the model list is never empty once a type is chosen.
                    cbModel.Items.Add(new ComboBoxItem { Content = "All", Tag = $"ALL|{cat}|{type}" });

                    System.Collections.Generic.List<HardwareRow> filtered = new System.Collections.Generic.List<HardwareRow>();
                    if (database != null && database.HardwareItems != null)
                    {
                        foreach (var h in database.HardwareItems)
                        {
                            string hCat = h.Category;
                            // Database categories are normalized the same way as the dropdown
                            // before the case-insensitive category and type comparison.
                            if (string.Equals(hCat, "Closing Device", StringComparison.OrdinalIgnoreCase))
                            {
                                hCat = "Door Closer";
                            }
                            if (string.Equals(hCat, cat, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Type, type, StringComparison.OrdinalIgnoreCase))
                            {
                                filtered.Add(h);
                            }
                        }
                    }
                    foreach (var h in filtered)
                    {
                        // Blank brand or model is displayed as "Generic" or "Unnamed", but the tag
                        // keeps the real Id, so stored ids are unaffected.
                        string displayBrand = !string.IsNullOrEmpty(h.Brand) ? h.Brand : "Generic";
                        string displayModel = !string.IsNullOrEmpty(h.Model) ? h.Model : "Unnamed";
                        cbModel.Items.Add(new ComboBoxItem { Content = $"{displayBrand} - {displayModel}", Tag = h.Id });
                    }
                    // Selecting index 0 picks "All" and fires the model handler, which writes the
                    // "ALL|cat|type" tag into this row's slot.
                    if (cbModel.Items.Count > 0) cbModel.SelectedIndex = 0;
                };

                // Every model selection, including those made by the cascades above, overwrites
                // hardwareList[index] with the item's tag. The bounds check skips a row whose
                // index is past the end of the list.
                cbModel.SelectionChanged += (s, e) =>
                {
                    if (cbModel.SelectedItem == null) return;
                    if (cbModel.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                    {
                        if (index < hardwareList.Count)
                        {
                            hardwareList[index] = tag;
                        }
                    }
                };

                // The handlers are attached above, so setting category then type here refills the
                // lists step by step. Slot writes made along the way are replaced by whichever
                // model item ends up selected after the tag search.
                if (isAllFormat)
                {
                    cbCat.SelectedItem = mapCat;
                    cbType.SelectedItem = mapType;
                    // Model items are matched by tag against the stored id case-insensitively,
                    // which reselects the "All" entry written for this category and type.
                    foreach (ComboBoxItem item in cbModel.Items)
                    {
                        if (item.Tag != null && string.Equals(item.Tag.ToString(), hwId, StringComparison.OrdinalIgnoreCase))
                        {
                            cbModel.SelectedItem = item;
                            break;
                        }
                    }
                }
                else if (hw != null)
                {
                    cbCat.SelectedItem = selCat;
                    cbType.SelectedItem = selType;
                    foreach (ComboBoxItem item in cbModel.Items)
                    {
                        if (item.Tag != null && string.Equals(item.Tag.ToString(), hw.Id, StringComparison.OrdinalIgnoreCase))
                        {
                            cbModel.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                {
                    // No stored id matched anything, so the row starts on the first category and
                    // cascades to its first type and the "All" model.
                    if (cbCat.Items.Count > 0) cbCat.SelectedIndex = 0;
                }

                // The registry name is built from the stored id, not from the dropdowns, so an
                // already trained part is linked to this row's button as soon as the row is built.
                string registryCat = "";
                string registryType = "";
                string registryBrand = "";
                string registryModel = "All";
                if (isAllFormat)
                {
                    registryCat = mapCat;
                    registryType = mapType;
                    registryBrand = "All";
                    registryModel = "All";
                }
                else if (hw != null)
                {
                    registryCat = selCat;
                    registryType = selType;
                    registryBrand = selBrand;
                    registryModel = selModel;
                }
                    
                if (!string.IsNullOrEmpty(registryCat) && !string.IsNullOrEmpty(registryType))
                {
                    // For "ALL|Hinges|Butt Hinges" this key is "Hardware: Hinges | Butt Hinges |
                    // All | All", the same format that Select Model and Remove build.
                    string registryKey = $"Hardware: {registryCat} | {registryType} | {registryBrand} | {registryModel}";
                    customPartButtons[registryKey] = btnSelectModel;
                }

                // Select Model finds or creates the custom part for the current dropdown choice,
                // restores its marked entities from the saved indices, registers this button under
                // the part name and makes the part the active marking target.
                btnSelectModel.Click += (s, e) =>
                {
                    if (cbCat.SelectedItem == null || cbType.SelectedItem == null || cbModel.SelectedItem == null)
                    {
                        MessageBox.Show("Please select a valid Category, Type, and Model first.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Marking needs entities from a loaded drawing and a template path on the
                    // current model; without either, the user is told to load the template first.
                    if (dxfEntities == null || dxfEntities.Count == 0 || string.IsNullOrEmpty(currentModel.DwgFilePath))
                    {
                        MessageBox.Show("Please select and load a template DXF file at the top of the window first.", "Load Template File First", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    string catText = cbCat.SelectedItem.ToString();
                    string typeText = cbType.SelectedItem.ToString();
                    
                    string brandName = "";
                    string modelName = "All";
                    if (cbModel.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                    {
                        if (tag.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase))
                        {
                            modelName = "All";
                            brandName = "All";
                        }
                        else
                        {
                            // Same brand and model derivation as in the reset handler, producing
                            // the part name compared against existing parts.
                            var match = database.HardwareItems.FirstOrDefault(h => h.Id == tag);
                            if (match != null)
                            {
                                brandName = match.Brand ?? "";
                                modelName = match.Model ?? "";
                            }
                        }
                    }
                        
                    string partName = $"Hardware: {catText} | {typeText} | {brandName} | {modelName}";

                    // CustomParts may be null on a new model, so it is created before the part
                    // search and the Add below.
                    if (currentModel.CustomParts == null)
                        currentModel.CustomParts = new List<TestRunner.DoorModelDesign.CustomPartDesign>();

                    // Part names are compared case-insensitively; an existing part is reused as it
                    // is, with no rename.
                    var part = currentModel.CustomParts.Find(cp => string.Equals(cp.PartName, partName, StringComparison.OrdinalIgnoreCase));
                    if (part == null)
                    {
                        // Looks for a different name still registered to this button, which means
                        // the row was trained under an earlier brand or model choice.
                        string oldPartName = null;
                        if (customPartButtons != null)
                        {
                            foreach (var kvp in customPartButtons)
                            {
                                if (kvp.Value == btnSelectModel && !string.Equals(kvp.Key, partName, StringComparison.OrdinalIgnoreCase))
                                {
                                    oldPartName = kvp.Key;
                                    break;
                                }
                            }
                        }

                        TestRunner.DoorModelDesign.CustomPartDesign oldPart = null;
                        if (oldPartName != null)
                        {
                            oldPart = currentModel.CustomParts.Find(cp => string.Equals(cp.PartName, oldPartName, StringComparison.OrdinalIgnoreCase));
                        }

                        // For an old name "Hardware: Hinges | Butt Hinges | All | All", cutting
                        // "Hardware:" and splitting on '|' gives " Hinges ", " Butt Hinges ", "
                        // All ", " All"; the trimmed first two segments are compared.
                        bool categoryTypeMatch = false;
                        if (oldPart != null)
                        {
                            string oldSuffix = (oldPart.PartName ?? "").Substring("Hardware:".Length);
                            string newSuffix = partName.Substring("Hardware:".Length);
                            string[] oldParts = oldSuffix.Split('|');
                            string[] newParts = newSuffix.Split('|');
                            if (oldParts.Length >= 2 && newParts.Length >= 2)
                            {
                                categoryTypeMatch = string.Equals(oldParts[0].Trim(), newParts[0].Trim(), StringComparison.OrdinalIgnoreCase) &&
                                                    string.Equals(oldParts[1].Trim(), newParts[1].Trim(), StringComparison.OrdinalIgnoreCase);
                            }
                        }

                        // Only when category and type match is the old training carried over:
                        // stretch flags and selection details are copied into a part with the new
                        // name. The index lists are copied into new lists, so the new part does
                        // not share them with the old one.
                        if (oldPart != null && categoryTypeMatch)
                        {
                            part = new TestRunner.DoorModelDesign.CustomPartDesign
                            {
                                PartName = partName,
                                Relation = "Hardware",
                                StretchNone = oldPart.StretchNone,
                                StretchHeight = oldPart.StretchHeight,
                                StretchSide = oldPart.StretchSide,
                                SelectionInfo = new TestRunner.PartSelectionInfo
                                {
                                    IsSelected = oldPart.SelectionInfo.IsSelected,
                                    MaterialThickness = oldPart.SelectionInfo.MaterialThickness,
                                    ThicknessConfirmed = oldPart.SelectionInfo.ThicknessConfirmed,
                                    DirectionsConfirmed = oldPart.SelectionInfo.DirectionsConfirmed,
                                    TopDirectionLineIndex = oldPart.SelectionInfo.TopDirectionLineIndex,
                                    SideDirectionLineIndex = oldPart.SelectionInfo.SideDirectionLineIndex,
                                    BottomSideLineIndex = oldPart.SelectionInfo.BottomSideLineIndex,
                                    SideViewLeafFaceLineIndex = oldPart.SelectionInfo.SideViewLeafFaceLineIndex,
                                    CenterLineIndex = oldPart.SelectionInfo.CenterLineIndex,
                                    Width = oldPart.SelectionInfo.Width,
                                    Height = oldPart.SelectionInfo.Height,
                                    EntityCount = oldPart.SelectionInfo.EntityCount,
                                    Details = oldPart.SelectionInfo.Details,
                                    SelectedIndices = new List<int>(oldPart.SelectionInfo.SelectedIndices ?? new List<int>()),
                                    TopBendingIndices = new List<int>(oldPart.SelectionInfo.TopBendingIndices ?? new List<int>()),
                                    SideBendingIndices = new List<int>(oldPart.SelectionInfo.SideBendingIndices ?? new List<int>())
                                }
                            };

                            // Marked entities move to the new name and the old lists are emptied,
                            // so the old name no longer shows those entities as selected.
                            if (selectedEntitiesByPart.ContainsKey(oldPartName))
                            {
                                selectedEntitiesByPart[partName] = new List<DxfEntity>(selectedEntitiesByPart[oldPartName]);
                                selectedEntitiesByPart[oldPartName].Clear();
                            }
                            if (selectedTopBendingEntitiesByPart.ContainsKey(oldPartName))
                            {
                                selectedTopBendingEntitiesByPart[partName] = new List<DxfEntity>(selectedTopBendingEntitiesByPart[oldPartName]);
                                selectedTopBendingEntitiesByPart[oldPartName].Clear();
                            }
                            if (selectedSideBendingEntitiesByPart.ContainsKey(oldPartName))
                            {
                                selectedSideBendingEntitiesByPart[partName] = new List<DxfEntity>(selectedSideBendingEntitiesByPart[oldPartName]);
                                selectedSideBendingEntitiesByPart[oldPartName].Clear();
                            }

                            if (currentModel.CustomParts != null && oldPart != null)
                            {
                                // The old part is dropped after its data is copied, so one row
                                // keeps a single custom part across a brand or model change.
                                currentModel.CustomParts.Remove(oldPart);
                            }
                        }
                        else
                        {
                            // With no matching earlier part, or after a category or type change,
                            // the row starts with an empty hardware part and no selections.
                            part = new TestRunner.DoorModelDesign.CustomPartDesign
                            {
                                PartName = partName,
                                Relation = "Hardware"
                            };
                        }
                        currentModel.CustomParts.Add(part);
                    }

                    // Makes sure all three entity dictionaries have a list for this name, because
                    // the marking code below and SetActiveMarkingTarget index them directly.
                    if (!selectedEntitiesByPart.ContainsKey(partName)) selectedEntitiesByPart[partName] = new List<DxfEntity>();
                    if (!selectedTopBendingEntitiesByPart.ContainsKey(partName)) selectedTopBendingEntitiesByPart[partName] = new List<DxfEntity>();
                    if (!selectedSideBendingEntitiesByPart.ContainsKey(partName)) selectedSideBendingEntitiesByPart[partName] = new List<DxfEntity>();

                    // Rebuilds the entity lists from the saved indices into dxfEntities, so a
                    // reused or carried-over part shows its earlier marks on the current drawing.
                    if (part.SelectionInfo != null)
                    {
                        selectedEntitiesByPart[partName].Clear();
                        if (part.SelectionInfo.SelectedIndices != null)
                        {
                            foreach (int idx in part.SelectionInfo.SelectedIndices)
                            {
                                // Indices outside the current drawing's entity range are skipped,
                                // for example index 40 when only 30 entities are loaded.
                                if (idx >= 0 && idx < dxfEntities.Count)
                                {
                                    selectedEntitiesByPart[partName].Add(dxfEntities[idx]);
                                }
                            }
                        }

                        selectedTopBendingEntitiesByPart[partName].Clear();
                        if (part.SelectionInfo.TopBendingIndices != null)
                        {
                            foreach (int idx in part.SelectionInfo.TopBendingIndices)
                            {
                                if (idx >= 0 && idx < dxfEntities.Count)
                                {
                                    selectedTopBendingEntitiesByPart[partName].Add(dxfEntities[idx]);
                                }
                            }
                        }

                        selectedSideBendingEntitiesByPart[partName].Clear();
                        if (part.SelectionInfo.SideBendingIndices != null)
                        {
                            foreach (int idx in part.SelectionInfo.SideBendingIndices)
                            {
                                if (idx >= 0 && idx < dxfEntities.Count)
                                {
                                    selectedSideBendingEntitiesByPart[partName].Add(dxfEntities[idx]);
                                }
                            }
                        }
                    }

                    if (customPartButtons == null)
                        customPartButtons = new Dictionary<string, Button>();
                        
                    // Remove stale key if the category/type was changed
                    List<string> keysToRemove = new List<string>();
                    foreach (var k in customPartButtons.Keys)
                    {
                        if (customPartButtons[k] == btnSelectModel)
                        {
                            keysToRemove.Add(k);
                        }
                    }
                    foreach (var k in keysToRemove)
                    {
                        customPartButtons.Remove(k);
                    }
                        
                    // Once the old keys are removed, this button is registered under exactly one
                    // name, the current part name, which the reset handler and the next rename
                    // search rely on.
                    customPartButtons[partName] = btnSelectModel;

                    // Marking clicks on the drawing now go to this part, with this row's button
                    // passed as the active control.
                    SetActiveMarkingTarget(partName, btnSelectModel);
                };

                // Remove deletes the part registered to this row's button, or else the part
                // matching the current dropdown choice, from every shared store, then drops the
                // slot and rebuilds all rows so the later rows get their new indices.
                btnRemove.Click += (s, e) =>
                {
                    if (index < hardwareList.Count)
                    {
                        if (cbCat.SelectedItem != null && cbType.SelectedItem != null && cbModel.SelectedItem != null)
                        {
                            string catText = cbCat.SelectedItem.ToString();
                            string typeText = cbType.SelectedItem.ToString();
                            
                            string brandName = "";
                            string modelName = "All";
                            if (cbModel.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                            {
                                if (tag.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase))
                                {
                                    modelName = "All";
                                    brandName = "All";
                                }
                                else
                                {
                                    var match = database.HardwareItems.FirstOrDefault(h => h.Id == tag);
                                    if (match != null)
                                    {
                                        brandName = match.Brand ?? "";
                                        modelName = match.Model ?? "";
                                    }
                                }
                            }
                                
                            // The name is built from the dropdowns, in the same format used by
                            // Select Model; a name already registered for this row's button takes
                            // precedence, so the part that was actually trained is removed.
                            string partName = $"Hardware: {catText} | {typeText} | {brandName} | {modelName}";
                            if (customPartButtons != null)
                            {
                                foreach (var kvp in customPartButtons)
                                {
                                    if (kvp.Value == btnSelectModel)
                                    {
                                        partName = kvp.Key;
                                        break;
                                    }
                                }
                            }

                            if (currentModel.CustomParts != null)
                            {
                                currentModel.CustomParts.RemoveAll(cp => string.Equals(cp.PartName, partName, StringComparison.OrdinalIgnoreCase));
                            }
                            if (selectedEntitiesByPart.ContainsKey(partName))
                            {
                                selectedEntitiesByPart.Remove(partName);
                            }
                            if (selectedTopBendingEntitiesByPart.ContainsKey(partName))
                            {
                                selectedTopBendingEntitiesByPart.Remove(partName);
                            }
                            if (selectedSideBendingEntitiesByPart.ContainsKey(partName))
                            {
                                selectedSideBendingEntitiesByPart.Remove(partName);
                            }
                            if (customPartButtons != null && customPartButtons.ContainsKey(partName))
                            {
                                customPartButtons.Remove(partName);
                            }
                            // If the removed part was being marked, marking stops and the
                            // instruction text and button styles go back to their idle state.
                            if (string.Equals(activeMarkingTarget, partName, StringComparison.OrdinalIgnoreCase))
                            {
                                activeMarkingTarget = null;
                                lblInstruction.Text = "Drawing loaded successfully. Click a selection button on the left to begin.";
                                lblInstruction.Foreground = Brushes.LightGreen;
                                ResetButtonStyles();
                            }
                        }
                        // The slot is removed even when the dropdowns were incomplete; in that
                        // case no part data is cleared.
                        hardwareList.RemoveAt(index);
                    }
                    // Rows are rebuilt before saved selections are restored, so the new rows and
                    // their button registrations exist when restoring runs.
                    refreshRows();
                    if (dxfEntities != null) RestoreSavedSelections();
                };

                rowsContainer.Children.Add(rowGrid);
            };

            // Clears and recreates every row from hardwareList, passing each entry's position as
            // its index; it is the only place rows are built.
            refreshRows = () =>
            {
                rowsContainer.Children.Clear();
                for (int i = 0; i < hardwareList.Count; i++)
                {
                    addRowVisual(hardwareList[i], i);
                }
            };

            btnAddRow.Click += (s, e) =>
            {
                // A new row starts as "All" hinges of type "Butt Hinges", and the rebuild selects
                // that category, type and model from the id.
                string defaultId = "ALL|Hinges|Butt Hinges";
                hardwareList.Add(defaultId);
                refreshRows();
            };

            // The initial build shows rows for the entries the caller passed in before the section
            // is attached to parentStack.
            refreshRows();

            hardwareStack.Children.Add(btnAddRow);
            hardwareGroup.Content = hardwareStack;
            parentStack.Children.Add(hardwareGroup);
        }
    }
}
