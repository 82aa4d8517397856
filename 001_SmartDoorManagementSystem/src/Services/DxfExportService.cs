/*
 * Builds a CAD shop drawing for one door configuration. It reads the stored database to turn the
 * leaf and frame material IDs into thickness labels, and turns up to four hardware selections into
 * ShopDrawingHardware rows. It then wraps these and the configuration's dimensions in a single
 * ShopDrawingItem. That item goes, with fixed sheet details, colours and label switches, to
 * GenerateConsolidatedShopDrawing, which hands every argument on to
 * GenerateCompatibilityShopDrawing. Two private helpers sit alongside: one measures the extents of
 * matching drawing entities, and the other reports whether a hardware category has been set up in
 * shop drawing design settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SmartDoorManagementSystem.Models;
using System.Globalization;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Hardware rows are added in a fixed order: hinge, lockset, panic bar, closer. An empty
        /// selection ID, or an ID with no case-insensitive match in the inventory, adds no row.
        /// </summary>
        public static void GenerateShopDrawing(string filePath, DoorConfiguration config, CalculationResult result)
        {
            // Prepare hardware list from inventory using selected hardware IDs
            var hardwareList = new List<ShopDrawingHardware>();
            // These thickness labels stay as they are when the database, its material list or a
            // matching material is missing.
            string lifMat = "0.8mm", frmMat = "1.2mm";
            // Any exception from loading or lookups is caught and ignored. Generation then goes on
            // with the rows already added and whatever thickness labels were set before the
            // failure.
            try
            {
                var storage = new Services.StorageService();
                var db = storage.Load();
                // The material lookup is nested inside the HardwareItems check, so a null hardware
                // list also leaves both thicknesses at their defaults.
                if (db != null && db.HardwareItems != null)
                {
                    if (db.MaterialPrices != null)
                    {
                        var leafM = db.MaterialPrices.Find(m => string.Equals(m.Id, config.LeafMaterialId, StringComparison.OrdinalIgnoreCase));
                        // The format "F1" with the invariant culture always gives one decimal with
                        // a dot, whatever the machine's locale: 1.5 becomes "1.5mm" and 2 becomes
                        // "2.0mm".
                        if (leafM != null) lifMat = leafM.Thickness.ToString("F1", CultureInfo.InvariantCulture) + "mm";
                        
                        var frmM = db.MaterialPrices.Find(m => string.Equals(m.Id, config.FrameMaterialId, StringComparison.OrdinalIgnoreCase));
                        if (frmM != null) frmMat = frmM.Thickness.ToString("F1", CultureInfo.InvariantCulture) + "mm";
                    }

                    // Only these two door types count as two-leaf. This decides whether a closer
                    // row gets quantity 2.
                    bool isDoubleLeaf = string.Equals(config.DoorType, "Double", StringComparison.OrdinalIgnoreCase) || string.Equals(config.DoorType, "Leaf-and-Half", StringComparison.OrdinalIgnoreCase);

                    if (!string.IsNullOrEmpty(config.HingeId))
                    {
                        var hinge = db.HardwareItems.Find(h => string.Equals(h.Id, config.HingeId, StringComparison.OrdinalIgnoreCase));
                        if (hinge != null)
                        {
                            // Model falls back to ModelNumber when Model is null or empty. The
                            // same rule applies to every row below.
                            hardwareList.Add(new ShopDrawingHardware
                            {
                                Category = hinge.Category,
                                Brand = hinge.Brand,
                                Model = string.IsNullOrEmpty(hinge.Model) ? hinge.ModelNumber : hinge.Model,
                                Quantity = config.HingeCount > 0 ? config.HingeCount : 4 // Default 4 hinges
                            });
                        }
                    }

                    if (!string.IsNullOrEmpty(config.LocksetId))
                    {
                        var lockset = db.HardwareItems.Find(h => string.Equals(h.Id, config.LocksetId, StringComparison.OrdinalIgnoreCase));
                        if (lockset != null)
                        {
                            // An item picked in the lockset slot can still be a closer: its
                            // category equals "Closers" or "Closing Device", or contains "closer"
                            // anywhere. Such a row is relabelled "Door Closer" and counted once
                            // per leaf, so a "Double" gets 2. Any other item is always
                            // quantity 1.
                            bool isCloser = string.Equals(lockset.Category, "Closers", StringComparison.OrdinalIgnoreCase) || string.Equals(lockset.Category, "Closing Device", StringComparison.OrdinalIgnoreCase) || (lockset.Category != null && lockset.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0);
                            hardwareList.Add(new ShopDrawingHardware
                            {
                                Category = isCloser ? "Door Closer" : lockset.Category,
                                Brand = lockset.Brand,
                                Model = string.IsNullOrEmpty(lockset.Model) ? lockset.ModelNumber : lockset.Model,
                                Quantity = isCloser ? (isDoubleLeaf ? 2 : 1) : 1
                            });
                        }
                    }

                    if (!string.IsNullOrEmpty(config.PanicBarId))
                    {
                        var panic = db.HardwareItems.Find(h => string.Equals(h.Id, config.PanicBarId, StringComparison.OrdinalIgnoreCase));
                        if (panic != null)
                        {
                            // The same closer test is applied to the panic bar slot. If one item
                            // is selected in several slots, each slot adds its own row.
                            bool isCloser = string.Equals(panic.Category, "Closers", StringComparison.OrdinalIgnoreCase) || string.Equals(panic.Category, "Closing Device", StringComparison.OrdinalIgnoreCase) || (panic.Category != null && panic.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0);
                            hardwareList.Add(new ShopDrawingHardware
                            {
                                Category = isCloser ? "Door Closer" : panic.Category,
                                Brand = panic.Brand,
                                Model = string.IsNullOrEmpty(panic.Model) ? panic.ModelNumber : panic.Model,
                                Quantity = isCloser ? (isDoubleLeaf ? 2 : 1) : 1
                            });
                        }
                    }

                    if (!string.IsNullOrEmpty(config.CloserId))
                    {
                        var closer = db.HardwareItems.Find(h => string.Equals(h.Id, config.CloserId, StringComparison.OrdinalIgnoreCase));
                        if (closer != null)
                        {
                            // Even in the closer slot, an item whose category fails the closer
                            // test keeps its own category and a quantity of 1.
                            bool isCloser = string.Equals(closer.Category, "Closers", StringComparison.OrdinalIgnoreCase) || string.Equals(closer.Category, "Closing Device", StringComparison.OrdinalIgnoreCase) || (closer.Category != null && closer.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0);
                            hardwareList.Add(new ShopDrawingHardware
                            {
                                Category = isCloser ? "Door Closer" : closer.Category,
                                Brand = closer.Brand,
                                Model = string.IsNullOrEmpty(closer.Model) ? closer.ModelNumber : closer.Model,
                                Quantity = isCloser ? (isDoubleLeaf ? 2 : 1) : 1
                            });
                        }
                    }
                }
            }
            catch { }

            // A single item numbered "1" is built. Dimensions are copied from the configuration
            // without any unit conversion.
            var item = new ShopDrawingItem
            {
                ItemNo = "1",
                Description = "Submittal Door Model",
                Width = config.SoWidth,
                Height = config.SoHeight,
                JambWidth = config.JambWidth,
                Undercut = config.Undercut,
                CoreInfill = config.CoreInfill,
                TransomH = config.TransomH,
                VisW = config.VisionWidth,
                VisH = config.VisionHeight,
                LeafType = config.DoorType,
                Handing = config.Handing,
                
                // Advanced details from UI
                HasTransom = config.HasTransom,
                TransomType = config.TransomType,
                HasVision = config.HasVisionPanel,
                VisionType = config.VisionPanelType,
                VisionQty = config.VisionQty,
                LeafMatThickness = lifMat,
                FrameMatThickness = frmMat,
                
                Hardware = hardwareList
            };

            var items = new List<ShopDrawingItem> { item };
            // A null or empty client name or project ID is replaced with a fixed default text.
            string clientName = string.IsNullOrEmpty(config.ClientName) ? "Example Client Co" : config.ClientName;
            string projectName = string.IsNullOrEmpty(config.ProjectId) ? "PRJ / 14-35" : config.ProjectId;

            // The sheet number and address are fixed. The date is the current local date as
            // two-digit day, month and four-digit year joined by hyphens. Colour numbers match the
            // callee's own defaults, and all labels except the door name are switched on.
            GenerateConsolidatedShopDrawing(
                filePath: filePath,
                items: items,
                clientName: clientName,
                projectName: projectName,
                sdNo: "AHD-25-103",
                sdDate: DateTime.Now.ToString("dd-MM-yyyy"),
                address: "Client Site Location",
                projectCode: "",
                companyName: "",
                colorFrame: 7,
                colorLeaf: 7,
                colorHardware: 7,
                colorGlass: 7,
                colorGround: 7,
                colorDim: 2,
                colorText: 7,
                colorWall: 3,
                doorDim: true,
                doorName: false,
                hwDim: true,
                hwName: true,
                vpDim: true,
                vpName: true
            );
        }

        /// <summary>
        /// Returns the axis-aligned extents of every entity whose PartType and SubPartType both
        /// match, compared case-insensitively.
        /// </summary>
        private static bool GetWrapperBoundingBox(List<SdEntityWrapper> list, string partType, string subPartType, out double minX, out double maxX, out double minY, out double maxY)
        {
            // The extreme starting values let the first point replace them. If nothing matches
            // they stay as they are and the method returns false, so callers must check the result
            // before using the extents.
            minX = double.MaxValue; maxX = double.MinValue; minY = double.MaxValue; maxY = double.MinValue;
            bool found = false;
            foreach (var w in list)
            {
                // Null wrappers and wrappers without an entity are skipped, not treated as errors.
                if (w == null || w.Entity == null) continue;
                if (!string.Equals(w.PartType, partType, StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(w.SubPartType, subPartType, StringComparison.OrdinalIgnoreCase)) continue;
                var e = w.Entity;
                // Entities with points contribute every vertex. The others contribute only their
                // centre, so a circle's radius is left out. For example, points (0,0) and (10,5)
                // plus a centre at (20,2) give X from 0 to 20 and Y from 0 to 5.
                if (e.Points != null && e.Points.Count > 0)
                {
                    foreach (var p in e.Points)
                    {
                        minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                        found = true;
                    }
                }
                else
                {
                    minX = Math.Min(minX, e.CenterX); maxX = Math.Max(maxX, e.CenterX);
                    minY = Math.Min(minY, e.CenterY); maxY = Math.Max(maxY, e.CenterY);
                    found = true;
                }
            }
            return found;
        }



        // Helper method to check if hardware of a certain category has been trained in SD DXF Design
        private static bool HasTrainedSdHardware(SdDesignLogicSettings settings, string category)
        {
            // A null settings object means nothing has been set up, so the method returns false.
            if (settings == null) return false;

            // Check custom parts in all door leaf models
            if (settings.ShopDrawingModels != null)
            {
                foreach (var dm in settings.ShopDrawingModels)
                {
                    if (dm == null) continue;
                    // Models whose DoorLeafType is "Door Model" are skipped, so parts set on them
                    // never count.
                    if (string.Equals(dm.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase)) continue;
                    
                    if (dm.CustomParts != null)
                    {
                        foreach (var cp in dm.CustomParts)
                        {
                            // Only custom parts marked as selected are considered.
                            if (cp != null && cp.SelectionInfo != null && cp.SelectionInfo.IsSelected)
                            {
                                // We check if it maps to a hardware item part
                                string partName = cp.PartName ?? "";
                                // If it starts with "Hardware: ", remove it to get "Category | Brand | Model"
                                string rawPart = partName;
                                if (partName.StartsWith("Hardware:", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The prefix is matched case-insensitively, and surrounding
                                    // spaces are trimmed after it is removed.
                                    rawPart = partName.Substring("Hardware:".Length).Trim();
                                }
                                
                                bool isMatch = false;
                                var split = rawPart.Split('|');
                                // With "Hardware: Hinges | BrandA | M1" and category "hinges", the
                                // first of at least three pipe-separated fields matches after
                                // trimming.
                                if (split.Length >= 3 && string.Equals(split[0].Trim(), category, StringComparison.OrdinalIgnoreCase))
                                {
                                    isMatch = true;
                                }
                                else if (rawPart.IndexOf(category, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // Failing that, the category found anywhere in the text also
                                    // counts. So "Lock" matches "Locksets | …", and names without
                                    // pipes can match too.
                                    isMatch = true;
                                }

                                if (isMatch)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Check hardware models in hardware list
            if (settings.HardwareModels != null)
            {
                // Hardware models match only when the whole category is equal, ignoring case. Null
                // entries are skipped.
                foreach (var hm in settings.HardwareModels)
                {
                    if (hm != null && string.Equals(hm.Category, category, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            // Returns false only when no selected custom part and no hardware model matched.
            return false;
        }

        /// <summary>
        /// Hands every argument on unchanged, with the same defaults, so existing callers keep
        /// working with the same signature.
        /// </summary>
        public static void GenerateConsolidatedShopDrawing(
            string filePath, 
            List<ShopDrawingItem> items, 
            string clientName, 
            string projectName, 
            string sdNo, 
            string sdDate, 
            string address,
            string projectCode = "",
            string companyName = "",
            int colorFrame = 7, int colorLeaf = 7, int colorHardware = 7, int colorGlass = 7, 
            int colorGround = 7, int colorDim = 2, int colorText = 7, int colorWall = 3,
            bool doorDim = true, bool doorName = false,
            bool hwDim = true, bool hwName = true,
            bool vpDim = true, bool vpName = true)
        {
            // Backwards compatibility
            GenerateCompatibilityShopDrawing(filePath, items, clientName, projectName, sdNo, sdDate, address, projectCode, companyName, 
                colorFrame, colorLeaf, colorHardware, colorGlass, colorGround, colorDim, colorText, colorWall, 
                doorDim, doorName, hwDim, hwName, vpDim, vpName);
        }
    }
}
