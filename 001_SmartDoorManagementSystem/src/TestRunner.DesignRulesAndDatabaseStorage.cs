/*
 * Loads, repairs and saves the design rules that TestRunner keeps in designLogic, and supplies the
 * lists behind the hardware and other-material grid columns. Design rules are read from
 * design_logic.json under dbFolder with Newtonsoft.Json, patched in memory, and written back only
 * when migration or name synchronization changed something. The price database in db is written to
 * dbPath with JavaScriptSerializer, can be seeded by CreateDefaultDatabase, and has its Ids
 * renumbered by the Resequence methods. Combo box handlers rebuild each dropdown when it opens,
 * from built-in lists plus entries from designLogic and db, and clear the dependent fields when a
 * parent choice changes. The add-type dialog stores a new type in designLogic and saves it, so the
 * next dropdown opening shows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System.Windows.Markup;
using System.Management;
using SmartDoorManagementSystem.Services;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Runs a fixed sequence of steps: deserialize, fill null collections, move legacy profile
        /// fields into template lists, move side-bending indices on double leaves, sync hardware
        /// model names, then run TemplateStorageService.AutoMigrateDesignLogic. Each step relies on
        /// the steps before it having replaced null lists.
        /// </summary>
        private void LoadDesignLogicSettings()
        {
            string path = System.IO.Path.Combine(dbFolder, "design_logic.json");
            // A missing file skips every repair step and leads straight to the fallback at the
            // end.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    string json = System.IO.File.ReadAllText(path);
                    // Assigned before the null check, so designLogic is replaced even if a later
                    // step in this try throws.
                    designLogic = Newtonsoft.Json.JsonConvert.DeserializeObject<DesignLogicSettings>(json);
                    
                    if (designLogic != null)
                    {
                        // Patch missing lists
                        if (designLogic.HardwareTypeNames == null) designLogic.HardwareTypeNames = new Dictionary<string, List<string>>();
                        if (designLogic.HardwareModels == null) designLogic.HardwareModels = new List<HardwareModelDesign>();
                        if (designLogic.ShopDrawingModels == null) designLogic.ShopDrawingModels = new List<DoorModelDesign>();

                        // Move legacy profile fields of Shop Drawing model designs into template lists
                        foreach (var model in designLogic.ShopDrawingModels)
                        {
                            // Only "Specification" and "Layout" leaf types carry the legacy
                            // FrameProfile_, VisionProfile_ and DoorProfile_ fields. The match is
                            // case-sensitive.
                            if (model.DoorLeafType == "Specification" || model.DoorLeafType == "Layout")
                            {
                                // A list that is already present, even an empty one, is left
                                // untouched, so the migration runs at most once per model. A null
                                // list becomes an empty list, plus one template if the legacy
                                // field is set.
                                if (model.FrameTemplates == null)
                                {
                                    model.FrameTemplates = new List<DoorModelDesign.FrameTemplateDesign>();
                                    if (!string.IsNullOrEmpty(model.FrameProfile_DoorType))
                                    {
                                        // Builds the single frame template from the flat legacy
                                        // fields. When Layout_FrameProfile is null, a new
                                        // PartSelectionInfo is created so that Selection is never
                                        // null.
                                        model.FrameTemplates.Add(new DoorModelDesign.FrameTemplateDesign
                                        {
                                            DoorType = model.FrameProfile_DoorType,
                                            CoreInfill = model.FrameProfile_CoreInfill,
                                            FrameFaceWidth = model.FrameProfile_FrameFaceWidth,
                                            FrameJambWidth = model.FrameProfile_FrameJambWidth,
                                            Selection = model.Layout_FrameProfile ?? new PartSelectionInfo()
                                        });
                                    }
                                }

                                if (model.VisionTemplates == null)
                                {
                                    model.VisionTemplates = new List<DoorModelDesign.VisionTemplateDesign>();
                                    // The vision template is keyed on the legacy core infill
                                    // field. If that field is empty, an empty VisionTemplates list
                                    // is kept.
                                    if (!string.IsNullOrEmpty(model.VisionProfile_CoreInfill))
                                    {
                                        model.VisionTemplates.Add(new DoorModelDesign.VisionTemplateDesign
                                        {
                                            CoreInfill = model.VisionProfile_CoreInfill,
                                            DoorSkinType = model.VisionProfile_DoorSkinType,
                                            GlassPanelType = model.VisionProfile_GlassPanelType,
                                            VisionGlassType = model.VisionProfile_VisionGlassType,
                                            Selection = model.Layout_GlassDetails ?? new PartSelectionInfo()
                                        });
                                    }
                                }

                                // Same pattern for the door profile. It depends only on
                                // DoorProfile_DoorType being non-empty.
                                if (model.DoorTemplates == null)
                                {
                                    model.DoorTemplates = new List<DoorModelDesign.DoorTemplateDesign>();
                                    if (!string.IsNullOrEmpty(model.DoorProfile_DoorType))
                                    {
                                        model.DoorTemplates.Add(new DoorModelDesign.DoorTemplateDesign
                                        {
                                            DoorType = model.DoorProfile_DoorType,
                                            CoreInfill = model.DoorProfile_CoreInfill,
                                            DoorSkinType = model.DoorProfile_DoorSkinType,
                                            Selection = model.Layout_DoorElevation ?? new PartSelectionInfo()
                                        });
                                    }
                                }
                            }
                        }
                        if (designLogic.DoorModels != null)
                        {
                            foreach (var model in designLogic.DoorModels)
                            {
                                // Applies only to double-leaf models whose ActiveBase has
                                // side-bending indices and whose ActiveCover exists. The leaf type
                                // is compared case-insensitively, unlike the "Specification" check
                                // above.
                                if (string.Equals(model.DoorLeafType, "DOUBLE", StringComparison.OrdinalIgnoreCase) && 
                                    model.ActiveBase != null && model.ActiveBase.SideBendingIndices != null && model.ActiveBase.SideBendingIndices.Count > 0 &&
                                    model.ActiveCover != null)
                                {
                                    // Moves the indices only when the cover has none, so a cover
                                    // that already has its own indices is never overwritten. This
                                    // keeps the step from repeating on every load.
                                    if (model.ActiveCover.SideBendingIndices == null || model.ActiveCover.SideBendingIndices.Count == 0)
                                    {
                                        System.Console.WriteLine("CORRECTING DATABASE: Re-associating DOUBLE Active Base Side Bending indices to Active Cover!");
                                        // Passes the list reference itself to the cover, then
                                        // gives the base a fresh empty list so the two never share
                                        // it. For example, a base with indices [2, 5] and an empty
                                        // cover end up as base [] and cover [2, 5].
                                        model.ActiveCover.SideBendingIndices = model.ActiveBase.SideBendingIndices;
                                        model.ActiveBase.SideBendingIndices = new List<int>();
                                    }
                                }
                            }
                        }
                        // Synchronize hardware model names dynamically based on the current Door Model Name/Leaf Type
                        bool synchronized = false;
                        // Recomputes DoorModelName for every hardware model linked by DoorModelId
                        // to a door model, matching the id case-insensitively. Hardware with no
                        // link, or with a link to a missing door, keeps its stored name.
                        if (designLogic.HardwareModels != null && designLogic.DoorModels != null)
                        {
                            foreach (var hw in designLogic.HardwareModels)
                            {
                                if (!string.IsNullOrEmpty(hw.DoorModelId))
                                {
                                    var linkedDoor = designLogic.DoorModels.Find(m => string.Equals(m.Id, hw.DoorModelId, StringComparison.OrdinalIgnoreCase));
                                    if (linkedDoor != null)
                                    {
                                        string provName = !string.IsNullOrEmpty(linkedDoor.ModelName) ? linkedDoor.ModelName.Trim() : "";
                                        // Builds the leaf label from the door type with the leaf
                                        // type in brackets. For example, DoorType "Fire Door" and
                                        // DoorLeafType "SINGLE" give "Fire Door (SINGLE)".
                                        string leafName = string.Format("{0} ({1})", linkedDoor.DoorType ?? "", linkedDoor.DoorLeafType ?? "").Trim();
                                        
                                        string deducedName = null;
                                        if (!string.IsNullOrEmpty(provName) && !string.IsNullOrEmpty(leafName))
                                        {
                                            // If the model name already contains the leaf label,
                                            // it is used as it is, so the label is not appended
                                            // twice. For example, "FD-90" with "Fire Door
                                            // (SINGLE)" becomes "FD-90 - Fire Door (SINGLE)",
                                            // while "FD-90 Fire Door (SINGLE)" stays unchanged.
                                            if (string.Equals(provName, leafName, StringComparison.OrdinalIgnoreCase) || provName.IndexOf(leafName, StringComparison.OrdinalIgnoreCase) >= 0)
                                                deducedName = provName;
                                            else
                                                deducedName = string.Format("{0} - {1}", provName, leafName);
                                        }
                                        else if (!string.IsNullOrEmpty(provName))
                                            deducedName = provName;
                                        else if (!string.IsNullOrEmpty(leafName))
                                            deducedName = leafName;
                                            
                                        // The comparison is ordinal and case-sensitive, so a
                                        // change in casing alone also counts as a change and
                                        // triggers a save.
                                        if (deducedName != null && hw.DoorModelName != deducedName)
                                        {
                                            hw.DoorModelName = deducedName;
                                            synchronized = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Automated Data Templates Migration
                        try
                        {
                            // Runs after the in-memory repairs, so the migration sees the patched
                            // lists and templates.
                            bool migrated = SmartDoorManagementSystem.Services.TemplateStorageService.AutoMigrateDesignLogic(designLogic, dbFolder);
                            // Everything above reaches disk only when this save runs, that is,
                            // when the migration or the name synchronization reported a change.
                            if (migrated || synchronized)
                            {
                                // Calls SaveDesignLogicSettings while still inside the load. It
                                // writes the same file that was just read and reports a failure in
                                // a message box.
                                SaveDesignLogicSettings();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    try { System.IO.File.Copy(path, path + ".bak", true); } catch { }
                    MessageBox.Show("Error loading design logic settings: " + ex.Message);
                }
            }
            // Guarantees that callers always get a non-null designLogic. This covers a missing
            // file, JSON that deserializes to null, and a read that throws before any assignment.
            if (designLogic == null)
            {
                designLogic = new DesignLogicSettings();
            }
        }

        /// <summary>
        /// Serializes the whole designLogic object with indentation, overwriting design_logic.json
        /// in dbFolder. Any failure, including a null dbFolder, is shown to the user instead of
        /// being thrown.
        /// </summary>
        private void SaveDesignLogicSettings()
        {
            try
            {
                string path = System.IO.Path.Combine(dbFolder, "design_logic.json");
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(designLogic, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving design logic settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a fresh price database with fixed starter rows for materials, glass, infill and
        /// other materials. HardwareItems is left as DatabaseContainer creates it.
        /// </summary>
        private DatabaseContainer CreateDefaultDatabase()
        {
            // The nested collection initializers do not create new lists. They call Add on the
            // lists that DatabaseContainer already holds, so its constructor must create them, or
            // this initializer fails.
            var container = new DatabaseContainer
            {
                // Material prices: proper sheet types + exact specified rates
                MaterialPrices =
                {
                    new MaterialRow { Id = "MAT-01", Name = "0.8mm GI Sheet", MaterialType = "GI", MaterialGrade = "DX51D", Thickness = 0.8, SheetLength = 2440.0, SheetWidth = 1220.0, PerKgRate = 150.0, Density = 7850.0 },
                    new MaterialRow { Id = "MAT-02", Name = "1.2mm Frame Plate", MaterialType = "GI", MaterialGrade = "DX52D", Thickness = 1.2, PerKgRate = 140.0, Density = 7850.0 },
                    new MaterialRow { Id = "MAT-03", Name = "1.6mm Plate", MaterialType = "GI", MaterialGrade = "DX51D", Thickness = 1.6, PerKgRate = 130.0, Density = 7850.0 },
                    new MaterialRow { Id = "MAT-04", Name = "1.2mm Stainless", MaterialType = "SS", MaterialGrade = "Grade 304", Thickness = 1.2, PerKgRate = 350.0, Density = 8000.0 },
                    new MaterialRow { Id = "MAT-05", Name = "1.5mm Mild Steel", MaterialType = "MS", MaterialGrade = "Commercial", Thickness = 1.5, PerKgRate = 90.0, Density = 7800.0 }
                },

                // Glass prices: exact core panel / glass rates
                GlassItems =
                {
                    new GlassRow { Id = "GL-01", GlassType = "Single", Thickness = 6.0, RatePerSqM = 1200.0 },
                    new GlassRow { Id = "GL-02", GlassType = "Air Block", Thickness = 12.0, RatePerSqM = 2500.0 }
                },

                // Infill prices: exact infill rates
                InfillItems =
                {
                    new InfillRow { Id = "INF-01", InfillType = "Honeycomb", Thickness = 45.0, RatePerSqM = 250.0 },
                    new InfillRow { Id = "INF-02", InfillType = "Rockwool", Thickness = 45.0, RatePerSqM = 450.0 },
                    new InfillRow { Id = "INF-03", InfillType = "Polyurethane", Thickness = 45.0, RatePerSqM = 600.0 }
                },

                // Other materials (hardware, vision panel, transom panel)
                OtherMaterials =
                {
                    new OtherMaterialRow { Id = "OM-01", Name = "Vision Frame Plate", Category = "Vision Panel", Type = "Frame Type", Rate = 150.0 },
                    new OtherMaterialRow { Id = "OM-02", Name = "Vision Flush Plate", Category = "Vision Panel", Type = "Flush Type", Rate = 180.0 },
                    new OtherMaterialRow { Id = "OM-03", Name = "Transom Glass Reinforcement", Category = "Transom Panel", Type = "Fixed Glass", Rate = 200.0 },
                    new OtherMaterialRow { Id = "OM-04", Name = "Hinge Reinforce Plate", Category = "Hinges", Type = "Ball Bearing Hinges", Rate = 80.0 },
                    new OtherMaterialRow { Id = "OM-05", Name = "Butt Hinge Reinforce", Category = "Hinges", Type = "Butt Hinges", Rate = 70.0 },
                    new OtherMaterialRow { Id = "OM-06", Name = "Lock Reinforce Plate", Category = "Lock", Type = "Lever Handle lock", Rate = 120.0 },
                    new OtherMaterialRow { Id = "OM-07", Name = "Mortise Lock Reinforce", Category = "Lock", Type = "Mortise lock", Rate = 140.0 },
                    new OtherMaterialRow { Id = "OM-08", Name = "Flush Bolt Plate", Category = "Bolt Hardware", Type = "Flush Bolt", Rate = 60.0 }
                }
            };

            // The row Ids follow the same prefix-plus-two-digit format that the Resequence methods
            // produce, so renumbering an unchanged default list leaves every Id as it is.
            return container;
        }

        /// <summary>
        /// Writes the whole db with JavaScriptSerializer to dbPath. This is a different serializer
        /// from the one used for design_logic.json. isDatabaseDirty is set only after the write
        /// succeeds, and a failure shows a message and leaves the flag unchanged.
        /// </summary>
        private void SaveDatabase()
        {
            try
            {
                var serializer = new JavaScriptSerializer();
                string json = serializer.Serialize(db);
                File.WriteAllText(dbPath, json);
                isDatabaseDirty = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save database: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites every hardware Id from its current list position, so Ids always follow list
        /// order after rows are removed or moved. "D2" pads to at least two digits: the 3rd row
        /// gets "HW-03" and the 100th gets "HW-100".
        /// </summary>
        private void ResequenceHardwareIds()
        {
            for (int i = 0; i < db.HardwareItems.Count; i++)
            {
                db.HardwareItems[i].Id = "HW-" + (i + 1).ToString("D2");
            }
        }

        /// <summary>
        /// Same position-based renumbering for material rows, using the "MAT-" prefix.
        /// </summary>
        private void ResequenceMaterialIds()
        {
            for (int i = 0; i < db.MaterialPrices.Count; i++)
            {
                db.MaterialPrices[i].Id = "MAT-" + (i + 1).ToString("D2");
            }
        }

        /// <summary>
        /// Same position-based renumbering for glass rows, using the "GL-" prefix.
        /// </summary>
        private void ResequenceGlassIds()
        {
            for (int i = 0; i < db.GlassItems.Count; i++)
            {
                db.GlassItems[i].Id = "GL-" + (i + 1).ToString("D2");
            }
        }

        /// <summary>
        /// Same position-based renumbering for infill rows, using the "INF-" prefix.
        /// </summary>
        private void ResequenceInfillIds()
        {
            for (int i = 0; i < db.InfillItems.Count; i++)
            {
                db.InfillItems[i].Id = "INF-" + (i + 1).ToString("D2");
            }
        }

        /// <summary>
        /// Same position-based renumbering for other-material rows, using the "OM-" prefix.
        /// </summary>
        private void ResequenceOtherMaterialIds()
        {
            for (int i = 0; i < db.OtherMaterials.Count; i++)
            {
                db.OtherMaterials[i].Id = "OM-" + (i + 1).ToString("D2");
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first descendant of type T. A child
        /// is tested before its own subtree, and subtrees are searched in child order. It returns
        /// null when nothing matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The search goes deeper only when this child is not a match. A match in an
                // earlier sibling's subtree wins over later siblings.
                if (child != null && child is T) return (T)child;
                
                T childItem = FindVisualChild<T>(child);
                if (childItem != null) return childItem;
            }
            return null;
        }

        /// <summary>
        /// Walks upward and returns the nearest ancestor of type T, or the starting object itself
        /// if it is already a T. It returns null when no such ancestor exists.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T) return (T)child;
                // Visual and Visual3D nodes move up through the visual tree. Content elements,
                // such as a Run inside a TextBlock, have no visual parent, so their logical Parent
                // is used instead.
                if (child is System.Windows.Media.Visual || child is System.Windows.Media.Media3D.Visual3D)
                {
                    child = VisualTreeHelper.GetParent(child);
                }
                else
                {
                    var fce = child as FrameworkContentElement;
                    if (fce != null) child = fce.Parent;
                    else break;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the type list for a hardware category. It starts with the built-in types, then
        /// appends custom types from designLogic and types already used by hardware rows in the
        /// database. Every match is case-insensitive, and duplicates are skipped
        /// case-insensitively, so built-in entries keep their position and spelling.
        /// </summary>
        public static List<string> GetTypesForCategory(string text, DesignLogicSettings dl = null, DatabaseContainer database = null)
        {
            List<string> types = new List<string>();
            // "Hinges" and "Hinge" share a list, as do "Door Closer" and "Closing Device".
            if (string.Equals(text, "Hinges", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Hinge", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Butt Hinges", "Ball Bearing Hinges", "Concealed Hinges", "Pivot Hinges", "Piano Hinges" });
            }
            else if (string.Equals(text, "Lock", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Deadbolt locks", "Lever Handle lock", "Mortise lock", "knob Lock", "Cam Lock", "Chain lock", "Pad lock", "Panic Bar device" });
            }
            else if (string.Equals(text, "Handle", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "D-Type Handle", "H-Type Handle", "Knob Handle", "Concealed Handle", "Lever Handle" });
            }
            else if (string.Equals(text, "Bolt Hardware", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Tower Bolt", "Flush Bolt", "PadBolt" });
            }
            else if (string.Equals(text, "Door Closer", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Closing Device", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Surface Mounted", "Concealed", "Floor Spring" });
            }
            else if (string.Equals(text, "Protection Hardware", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Threshold", "Automatic Bottom Seal", "Door Stopper", "Kick Plate" });
            }
            else if (string.Equals(text, "Fastener", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Anchor Bolt", "Machine Screw", "Self Tapping Screw", "Wood Screw", "Rivet", "Through Bolt", "Expansion Bolt" });
            }
            else
            {
                // An unknown or empty category still yields one empty entry, so the dropdown
                // always has an item. Custom types found for that category are appended after it.
                types.Add("");
            }

            if (dl != null && dl.HardwareTypeNames != null)
            {
                foreach (var kvp in dl.HardwareTypeNames)
                {
                    // Custom type keys match the category name itself, or its alias in either
                    // direction for Door Closer/Closing Device and Hinge/Hinges. For example,
                    // types saved under "Closing Device" also appear for "Door Closer".
                    if (string.Equals(kvp.Key, text, StringComparison.OrdinalIgnoreCase) || 
                        (string.Equals(text, "Door Closer", StringComparison.OrdinalIgnoreCase) && string.Equals(kvp.Key, "Closing Device", StringComparison.OrdinalIgnoreCase)) ||
                        (string.Equals(text, "Closing Device", StringComparison.OrdinalIgnoreCase) && string.Equals(kvp.Key, "Door Closer", StringComparison.OrdinalIgnoreCase)) ||
                        (string.Equals(text, "Hinge", StringComparison.OrdinalIgnoreCase) && string.Equals(kvp.Key, "Hinges", StringComparison.OrdinalIgnoreCase)) ||
                        (string.Equals(text, "Hinges", StringComparison.OrdinalIgnoreCase) && string.Equals(kvp.Key, "Hinge", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (kvp.Value != null)
                        {
                            foreach (var customType in kvp.Value)
                            {
                                // Blank entries are skipped. A custom type that differs from an
                                // existing one only in case is skipped, so "butt hinges" adds
                                // nothing to the built-in "Butt Hinges".
                                if (!string.IsNullOrWhiteSpace(customType) && !types.Exists(t => string.Equals(t, customType, StringComparison.OrdinalIgnoreCase)))
                                {
                                    types.Add(customType);
                                }
                            }
                        }
                    }
                }
            }

            if (database != null && database.HardwareItems != null)
            {
                foreach (var item in database.HardwareItems)
                {
                    if (item != null && !string.IsNullOrWhiteSpace(item.Type))
                    {
                        // Database rows match the category or the Door Closer/Closing Device
                        // alias. The Hinge/Hinges alias is not applied here.
                        if (string.Equals(item.Category, text, StringComparison.OrdinalIgnoreCase) ||
                            (string.Equals(text, "Door Closer", StringComparison.OrdinalIgnoreCase) && string.Equals(item.Category, "Closing Device", StringComparison.OrdinalIgnoreCase)) ||
                            (string.Equals(text, "Closing Device", StringComparison.OrdinalIgnoreCase) && string.Equals(item.Category, "Door Closer", StringComparison.OrdinalIgnoreCase)))
                        {
                            if (!types.Exists(t => string.Equals(t, item.Type, StringComparison.OrdinalIgnoreCase)))
                            {
                                types.Add(item.Type);
                            }
                        }
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// Instance shortcut that supplies the window's current designLogic and db as the custom
        /// sources.
        /// </summary>
        private List<string> GetTypesForCategory(string text)
        {
            return GetTypesForCategory(text, designLogic, db);
        }

        /// <summary>
        /// Clears Type, Brand and Model only when the category actually changes, because those
        /// values belong to the old category. Selecting the same category again keeps them. A null
        /// selection is ignored.
        /// </summary>
        private void HardwareCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as HardwareRow;
                if (row != null && comboBox.SelectedValue != null)
                {
                    string val = comboBox.SelectedValue.ToString();
                    if (row.Category != val)
                    {
                        row.Category = val;
                        row.Type = "";
                        row.Brand = "";
                        row.Model = "";
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the list each time the dropdown opens, so it reflects the row's current
        /// category and any types added since the last opening.
        /// </summary>
        private void HardwareTypeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as HardwareRow;
                if (row != null)
                {
                    comboBox.ItemsSource = GetTypesForCategory(row.Category ?? "");
                }
            }
        }

        /// <summary>
        /// A new brand clears only Model, because model lists are stored per category and brand.
        /// The type is kept.
        /// </summary>
        private void HardwareBrandComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as HardwareRow;
                if (row != null && comboBox.SelectedValue != null)
                {
                    string val = comboBox.SelectedValue.ToString();
                    if (row.Brand != val)
                    {
                        row.Brand = val;
                        row.Model = "";
                    }
                }
            }
        }

        /// <summary>
        /// Brands come only from designLogic.HardwareBrandNames under the row's category key. An
        /// empty category, or a category with no entry, opens an empty list.
        /// </summary>
        private void HardwareBrandComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as HardwareRow;
                if (row != null)
                {
                    string cat = row.Category ?? "";
                    var brands = new List<string>();
                    if (!string.IsNullOrEmpty(cat) && designLogic != null && designLogic.HardwareBrandNames != null && designLogic.HardwareBrandNames.ContainsKey(cat))
                    {
                        brands.AddRange(designLogic.HardwareBrandNames[cat]);
                    }
                    comboBox.ItemsSource = brands;
                }
            }
        }

        /// <summary>
        /// Models are looked up under a combined key of category and brand joined by "|". For
        /// example, Category "Lock" and Brand "B1" look up "Lock|B1". An empty brand still forms
        /// the key "Lock|".
        /// </summary>
        private void HardwareModelComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as HardwareRow;
                if (row != null)
                {
                    string cat = row.Category ?? "";
                    string brand = row.Brand ?? "";
                    var models = new List<string>();
                    string key = string.Format("{0}|{1}", cat, brand);
                    if (designLogic != null && designLogic.HardwareModelNames != null && designLogic.HardwareModelNames.ContainsKey(key))
                    {
                        models.AddRange(designLogic.HardwareModelNames[key]);
                    }
                    comboBox.ItemsSource = models;
                }
            }
        }

        /// <summary>
        /// Same reset rule as the hardware category: Type is cleared only when the category value
        /// really changes.
        /// </summary>
        private void OtherMaterialCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as OtherMaterialRow;
                if (row != null && comboBox.SelectedValue != null)
                {
                    string val = comboBox.SelectedValue.ToString();
                    if (row.Category != val)
                    {
                        row.Category = val;
                        row.Type = "";
                    }
                }
            }
        }

        /// <summary>
        /// Refilled on every opening from the fixed other-material lists. These lists take no
        /// custom types.
        /// </summary>
        private void OtherMaterialTypeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                var row = comboBox.DataContext as OtherMaterialRow;
                if (row != null)
                {
                    comboBox.ItemsSource = GetOtherMaterialTypesForCategory(row.Category ?? "");
                }
            }
        }

        /// <summary>
        /// Built-in types only. Unlike GetTypesForCategory, it reads neither designLogic nor the
        /// database. It adds "Transom Panel" and "Vision Panel" and has no "Hinge" alias, and any
        /// other category returns a single empty entry.
        /// </summary>
        private static List<string> GetOtherMaterialTypesForCategory(string cat)
        {
            var types = new List<string>();
            if (string.Equals(cat, "Vision Panel", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Frame Type", "Flush Type" });
            }
            else if (string.Equals(cat, "Transom Panel", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Fixed Glass", "Glass Louver", "Fixed Steel", "Steel Louvers" });
            }
            else if (string.Equals(cat, "Hinges", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Butt Hinges", "Ball Bearing Hinges", "Concealed Hinges", "Pivot Hinges", "Piano Hinges" });
            }
            else if (string.Equals(cat, "Lock", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Deadbolt locks", "Lever Handle lock", "Mortise lock", "knob Lock", "Cam Lock", "Chain lock", "Pad lock", "Panic Bar device" });
            }
            else if (string.Equals(cat, "Handle", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "D-Type Handle", "H-Type Handle", "Knob Handle", "Concealed Handle", "Lever Handle" });
            }
            else if (string.Equals(cat, "Bolt Hardware", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Tower Bolt", "Flush Bolt", "PadBolt" });
            }
            else if (string.Equals(cat, "Door Closer", StringComparison.OrdinalIgnoreCase) || string.Equals(cat, "Closing Device", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Surface Mounted", "Concealed", "Floor Spring" });
            }
            else if (string.Equals(cat, "Protection Hardware", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Threshold", "Automatic Bottom Seal", "Door Stopper", "Kick Plate" });
            }
            else if (string.Equals(cat, "Fastener", StringComparison.OrdinalIgnoreCase))
            {
                types.AddRange(new string[] { "Anchor Bolt", "Machine Screw", "Self Tapping Screw", "Wood Screw", "Rivet", "Through Bolt", "Expansion Bolt" });
            }
            else
            {
                types.Add("");
            }
            return types;
        }

        /// <summary>
        /// Opens a modal dialog that adds a custom type under cat. Row and comboBox are optional,
        /// and they are updated with the new type only when they are given.
        /// </summary>
        private void ShowAddCustomTypeDialog(string cat, HardwareRow row = null, ComboBox comboBox = null)
        {
            if (string.IsNullOrEmpty(cat))
            {
                MessageBox.Show("Please select a Category first.", "Select Category", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var addWin = new Window
            {
                Title = "Add Custom Hardware Type",
                Width = 300,
                Height = 150,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Background = new SolidColorBrush(Color.FromRgb(21, 21, 32)),
                Foreground = Brushes.White
            };
            // Called after the inline colors are set, so the theme is applied on top of them.
            ApplyThemeToWindow(addWin);

            var stack = new StackPanel { Margin = new Thickness(15) };
            stack.Children.Add(new TextBlock
            {
                Text = string.Format("Add Type for Category: {0}", cat),
                Foreground = Brushes.LightGray,
                Margin = new Thickness(0, 0, 0, 8)
            });

            var txtNewType = new System.Windows.Controls.TextBox { Height = 26, Margin = new Thickness(0, 0, 0, 12), Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stack.Children.Add(txtNewType);

            var btnOk = new Button { Content = "Add", Height = 28, Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)), Foreground = Brushes.White, FontWeight = FontWeights.Bold };
            btnOk.Click += (s, ev) =>
            {
                try
                {
                    // The text is trimmed, and empty or whitespace-only input does nothing and
                    // leaves the dialog open.
                    var newType = txtNewType.Text.Trim();
                    if (!string.IsNullOrEmpty(newType))
                    {
                        if (designLogic.HardwareTypeNames == null) designLogic.HardwareTypeNames = new Dictionary<string, List<string>>();
                        // The new type is stored under cat spelled exactly as passed. Lookups in
                        // GetTypesForCategory compare keys case-insensitively, so the type is
                        // still found under other casings.
                        if (!designLogic.HardwareTypeNames.ContainsKey(cat)) designLogic.HardwareTypeNames[cat] = new List<string>();
                        
                        // A type already present in any casing is neither added nor saved again.
                        // The code still goes on to select it below.
                        if (!designLogic.HardwareTypeNames[cat].Exists(t => string.Equals(t, newType, StringComparison.OrdinalIgnoreCase)))
                        {
                            designLogic.HardwareTypeNames[cat].Add(newType);
                            // Saves immediately, so the custom type survives a restart even if the
                            // price database is never saved.
                            SaveDesignLogicSettings();
                        }

                        if (comboBox != null)
                        {
                            // The type list is rebuilt with the new entry before the combo box
                            // selects it, because SelectedItem can only pick an item that is
                            // already in the list.
                            var types = GetTypesForCategory(cat);
                            // WPF does not allow changing Items while ItemsSource is in use. A
                            // bound combo box therefore gets a new source, and an unbound one has
                            // its Items refilled directly.
                            if (comboBox.ItemsSource != null)
                            {
                                comboBox.ItemsSource = types;
                            }
                            else
                            {
                                comboBox.Items.Clear();
                                foreach (var t in types) comboBox.Items.Add(t);
                            }
                            comboBox.SelectedItem = newType;
                        }

                        // The row's Type is set only if the row's category still equals cat,
                        // ignoring case. A row whose category changed while the dialog was open is
                        // not given a type from another category.
                        if (row != null && string.Equals(row.Category, cat, StringComparison.OrdinalIgnoreCase))
                        {
                            row.Type = newType;
                        }

                        // The dialog closes only after a successful add. An exception is shown in
                        // a message box and leaves the dialog open.
                        addWin.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error adding hardware type: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            stack.Children.Add(btnOk);

            addWin.Content = stack;
            // ShowDialog blocks until the dialog closes, so every change above has been made by
            // the time this method returns.
            addWin.ShowDialog();
        }

        /// <summary>
        /// Handles the add-type button inside a hardware grid row, whose DataContext is the row. It
        /// opens the dialog with that row and the row's type combo box.
        /// </summary>
        private void BtnAddTypeGrid_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var row = btn.DataContext as HardwareRow;
            if (row == null) return;

            string cat = row.Category ?? "";
            if (string.IsNullOrEmpty(cat))
            {
                // The category is checked here, before any controls are searched.
                // ShowAddCustomTypeDialog repeats the check for its other callers.
                MessageBox.Show("Please select a Category first.", "Select Category", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Finds the first ComboBox inside the DockPanel that holds the button. If the button
            // is not placed directly in a DockPanel, no combo box is passed and only row.Type is
            // updated.
            var dockPanel = btn.Parent as DockPanel;
            var cb = dockPanel != null ? FindVisualChild<ComboBox>(dockPanel) : null;
            ShowAddCustomTypeDialog(cat, row, cb);
        }
    }
}
