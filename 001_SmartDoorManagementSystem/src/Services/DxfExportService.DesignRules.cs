/*
 * Turns stored design rules and a door item into drawing geometry made of LINE entities, and
 * filters entity lists by position. Design rules come from design_logic.json. They are either read
 * fresh on each call or taken from a shared cache that is refreshed when the file's last write
 * time changes. All the door-model finders read that cache and choose one SdDoorModelDesign by
 * tiered string matching. Parsed template files are cached per resolved path under a separate
 * lock, and callers always receive cloned entities. The procedural front view adds frame, leaf,
 * split line, infill and vision panels in a fixed order, while the bounding-box, cluster and
 * X-range helpers work on any entity list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using SmartDoorManagementSystem.Models;
using Newtonsoft.Json;
using DrawingColor = System.Windows.Media.Color;
using DrawingPoint = System.Windows.Point;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Reads the file on every call, with no cache and no fallback folder, and never returns
        /// null. A missing file, unreadable JSON or a JSON null all yield a default settings
        /// object, whereas GetCachedDesignLogicSettings can return null.
        /// </summary>
        public static SdDesignLogicSettings LoadSdDesignLogicSettings()
        {
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string designLogicPath = Path.Combine(appDataPath, "SmartDoorManagement", "design_logic.json");
                if (File.Exists(designLogicPath))
                {
                    string json = File.ReadAllText(designLogicPath);
                    return JsonConvert.DeserializeObject<SdDesignLogicSettings>(json) ?? new SdDesignLogicSettings();
                }
            }
            catch { }
            return new SdDesignLogicSettings();
        }

        /// <summary>
        /// Y positions are measured from the leaf bottom and returned as top, bottom, then the
        /// rest, unsorted. y1 is topOffset below the top, y2 is bottomOffset above the bottom, and
        /// y3 is a second top hinge topSecondOffset below y1. A qty of zero or less gives an empty
        /// list.
        /// </summary>
        public static List<double> GetHingeYCoordinates(double leafH, double topOffset, double bottomOffset, double topSecondOffset, int qty)
        {
            List<double> positions = new List<double>();
            if (qty <= 0) return positions;

            double y1 = leafH - topOffset;
            double y2 = bottomOffset;
            double y3 = y1 - topSecondOffset;

            // Example: with leafH 2100 and every offset 250, y1 = 1850, y2 = 250 and y3 = 1600. A
            // qty of 1 gives [1850] and a qty of 2 gives [1850, 250].
            if (qty == 1)
            {
                positions.Add(y1);
            }
            else if (qty == 2)
            {
                positions.Add(y1);
                positions.Add(y2);
            }
            else if (qty == 3)
            {
                positions.Add(y1);
                positions.Add(y2);
                // With three hinges, the third is centred between y1 and y2 (1050 in the example),
                // and y3 is unused.
                positions.Add(y2 + (y1 - y2) / 2.0);
            }
            else if (qty == 4)
            {
                positions.Add(y1);
                positions.Add(y2);
                positions.Add(y3);
                // With four hinges, the last is centred between y2 and y3 rather than y1: (250 +
                // 1600) / 2 = 925.
                positions.Add(y2 + (y3 - y2) / 2.0);
            }
            else
            {
                positions.Add(y1);
                positions.Add(y2);
                positions.Add(y3);
                // With five or more, the remaining qty - 3 hinges are spread evenly between y2 and
                // y3. For qty 5 the step is 1350 / 3 = 450, which adds 700 and 1150.
                int middleCount = qty - 3;
                double stepY = (y3 - y2) / (middleCount + 1);
                for (int i = 1; i <= middleCount; i++)
                {
                    positions.Add(y2 + i * stepY);
                }
            }
            return positions;
        }

        /// <summary>
        /// The hardware type comes from the first inventory row whose category, brand and model
        /// match case-insensitively, and it stays empty otherwise. The clearance rule is the last
        /// one whose category matches and whose Type equals that type or the model. If there is
        /// none, it is the last rule with that category.
        /// </summary>
        private static double GetCloserTargetY(ShopDrawingHardware hw, double leafH, SdDesignLogicSettings settings, System.Collections.Generic.List<InventoryHardwareRow> inventoryItems)
        {
            string hwType = "";
            if (inventoryItems != null)
            {
                var item = inventoryItems.FirstOrDefault(h => string.Equals(h.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                                              string.Equals(h.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                                              string.Equals(h.Model, hw.Model, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    hwType = item.Type ?? "";
                }
            }

            var closerClearance = settings.HardwareClearances.FindLast(c => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                                                           (string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
            if (closerClearance == null)
            {
                closerClearance = settings.HardwareClearances.FindLast(c => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
            }

            double closerHeight = closerClearance != null ? closerClearance.Height : 0.0;
            // A closer counts as surface-mounted when its type is "Surface Mounted" or
            // "Concealed", or when its model name contains either word.
            bool isSurfaceMounted = string.Equals(hwType, "Surface Mounted", StringComparison.OrdinalIgnoreCase) ||
                                   string.Equals(hwType, "Concealed", StringComparison.OrdinalIgnoreCase) ||
                                   (hw.Model != null && (hw.Model.IndexOf("Surface", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("Concealed", StringComparison.OrdinalIgnoreCase) >= 0));

            if (isSurfaceMounted)
            {
                // A clearance above 1000 is taken as an absolute height; anything else is an
                // offset down from the leaf top. So leafH 2100 with clearance 150 gives 1950, and
                // with no rule the result is leafH itself.
                return closerHeight > 1000 ? closerHeight : (leafH - closerHeight);
            }
            else
            {
                // Other closers use the rule's height as is, so a rule with Height 0 returns 0.
                // Only when no rule matches does the method fall back to LockDefaultHeight, then
                // to 1000.
                return closerClearance != null ? closerClearance.Height : (settings.LockDefaultHeight > 0 ? settings.LockDefaultHeight : 1000.0);
            }
        }

        /// <summary>
        /// Null or empty input takes defaultValue. Spaces, hyphens and underscores are then
        /// dropped, the text is lower-cased and known synonyms map to one key. Examples: "Under
        /// cut" becomes "undercut", "Vision Panel" becomes "swingingdoor" through its prefix, and
        /// "Single Plate" becomes "singleskin". Unknown values come back as the stripped key.
        /// </summary>
        private static string NormalizeForLookup(string s, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(s)) s = defaultValue;
            if (string.IsNullOrEmpty(s)) return string.Empty;
            string key = s.Replace(" ", "").Replace("-", "").Replace("_", "").ToLowerInvariant();
            if (key == "undercut" || key == "under") return "undercut";
            if (key == "honeycomb" || key == "honey") return "honeycomb";
            if (key == "shop" || key == "swing" || key == "swingingdoor" || key == "shopdrawing" || key.StartsWith("vision")) return "swingingdoor";
            if (key == "single" || key == "singleskin" || key == "singleplate") return "singleskin";
            if (key == "double" || key == "doubleskin" || key == "doubleplate") return "doubleskin";
            return key;
        }

        /// <summary>
        /// The roaming app-data file is used first, and the copy beside the executable only when
        /// that file is missing. The file is reparsed only when its UTC write time differs from the
        /// cached one. The check, read and update all run under the lock. Every caller gets the
        /// same instance, so changes made to it persist until the file changes.
        /// </summary>
        public static SdDesignLogicSettings GetCachedDesignLogicSettings()
        {
            try
            {
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string designLogicPath = Path.Combine(appDataPath, "SmartDoorManagement", "design_logic.json");
                
                if (!File.Exists(designLogicPath))
                {
                    designLogicPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "design_logic.json");
                }

                if (File.Exists(designLogicPath))
                {
                    lock (_designSettingsLock)
                    {
                        var lastWriteTime = File.GetLastWriteTimeUtc(designLogicPath);
                        if (_cachedDesignSettings == null || lastWriteTime != _cachedDesignSettingsTime)
                        {
                            string json = File.ReadAllText(designLogicPath);
                            _cachedDesignSettings = JsonConvert.DeserializeObject<SdDesignLogicSettings>(json);
                            _cachedDesignSettingsTime = lastWriteTime;
                        }
                        return _cachedDesignSettings;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Each resolved path is parsed once, but every call returns a new list of Clone() results,
        /// so callers can edit their list without touching the cache. A missing path returns null
        /// before the lock is taken. A null parse result is also stored, so later calls for that
        /// path return null without parsing again.
        /// </summary>
        public static System.Collections.Generic.List<DxfEntity> GetCachedTemplateEntities(string filePath)
        {
            filePath = TemplateStorageService.ResolveTemplatePath(filePath);
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return null;

            lock (_dxfCacheLock)
            {
                if (!_dxfTemplateCache.TryGetValue(filePath, out var rawEntities))
                {
                    rawEntities = DxfParser.Parse(filePath);
                    _dxfTemplateCache[filePath] = rawEntities;
                }

                if (rawEntities == null) return null;

                var clonedList = new System.Collections.Generic.List<DxfEntity>(rawEntities.Count);
                for (int i = 0; i < rawEntities.Count; i++)
                {
                    clonedList.Add(rawEntities[i].Clone());
                }
                return clonedList;
            }
        }

        /// <summary>
        /// Each tier returns the first match in list order. Null is returned only when settings or
        /// models are absent, or on an exception. Tier 1 needs leaf type "Door Model" and equal
        /// normalized door, skin, core and bottom values, with blanks on either side read as
        /// Swinging Door, Single Skin, None and Under cut.
        /// </summary>
        public static SdDoorModelDesign FindMatchingShopDrawingModel(double faceWidth, ShopDrawingItem item_i)
        {
            try
            {
                var settings = GetCachedDesignLogicSettings();
                if (settings != null && settings.ShopDrawingModels != null && settings.ShopDrawingModels.Count > 0)
                {
                    // 1. Try to find exact model match based on item attributes
                    if (item_i != null)
                    {
                        var exactMatch = settings.ShopDrawingModels.Find(m =>
                            string.Equals(m.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase) &&
                            NormalizeForLookup(m.DoorType, "Swinging Door") == NormalizeForLookup(item_i.DoorType, "Swinging Door") &&
                            NormalizeForLookup(m.DoorSkinType, "Single Skin") == NormalizeForLookup(item_i.SkinType, "Single Skin") &&
                            NormalizeForLookup(m.CoreInfill, "None") == NormalizeForLookup(item_i.CoreInfill, "None") &&
                            NormalizeForLookup(m.BottomType, "Under cut") == NormalizeForLookup(item_i.BottomType, "Under cut"));
                        if (exactMatch != null) return exactMatch;
                    }

                    // 2. Try to match frame face width
                    if (faceWidth > 0)
                    {
                        // Tier 2 compares names without normalizing them. It accepts a model whose
                        // single, double or leaf-and-half face width is within 0.1 of faceWidth,
                        // so faceWidth 50 matches 50.05.
                        var widthMatch = settings.ShopDrawingModels.Find(m =>
                            (string.Equals(m.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(m.DoorType, "Swinging Door", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(m.DoorType, "Sliding Door", StringComparison.OrdinalIgnoreCase)) &&
                            (string.Equals(m.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(m.DoorLeafType, "Single Door", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(m.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase)) &&
                            (Math.Abs(m.SingleDoorFrameFaceWidth - faceWidth) < 0.1 ||
                             Math.Abs(m.DoubleDoorFrameFaceWidth - faceWidth) < 0.1 ||
                             Math.Abs(m.LeafAndHalfFrameFaceWidth - faceWidth) < 0.1));
                        if (widthMatch != null) return widthMatch;
                    }

                    // 3. Fallback to single door template or first model
                    var singleMatch = settings.ShopDrawingModels.Find(m =>
                        (string.Equals(m.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(m.DoorType, "Swinging Door", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(m.DoorType, "Sliding Door", StringComparison.OrdinalIgnoreCase)) &&
                        (string.Equals(m.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(m.DoorLeafType, "Single Door", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(m.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase)));
                    // Tier 3 checks no width. If no single-type model exists, any "Door Model" is
                    // taken, and failing that the first model, so a non-empty list always yields a
                    // result.
                    if (singleMatch == null)
                    {
                        singleMatch = settings.ShopDrawingModels.Find(m =>
                            string.Equals(m.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase));
                    }

                    if (singleMatch == null && settings.ShopDrawingModels.Count > 0)
                    {
                        singleMatch = settings.ShopDrawingModels[0];
                    }

                    return singleMatch;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Runs only tier 1 of FindMatchingShopDrawingModel, with the same defaults, so null means
        /// there is no exact match or the settings are missing.
        /// </summary>
        public static SdDoorModelDesign FindDirectMatchingShopDrawingModel(ShopDrawingItem item_i)
        {
            try
            {
                var settings = GetCachedDesignLogicSettings();
                if (settings != null && settings.ShopDrawingModels != null && settings.ShopDrawingModels.Count > 0)
                {
                    if (item_i != null)
                    {
                        var exactMatch = settings.ShopDrawingModels.Find(m =>
                            string.Equals(m.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase) &&
                            NormalizeForLookup(m.DoorType, "Swinging Door") == NormalizeForLookup(item_i.DoorType, "Swinging Door") &&
                            NormalizeForLookup(m.DoorSkinType, "Single Skin") == NormalizeForLookup(item_i.SkinType, "Single Skin") &&
                            NormalizeForLookup(m.CoreInfill, "None") == NormalizeForLookup(item_i.CoreInfill, "None") &&
                            NormalizeForLookup(m.BottomType, "Under cut") == NormalizeForLookup(item_i.BottomType, "Under cut"));
                        if (exactMatch != null) return exactMatch;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Both names are compared case-insensitively without normalization, and the first match in
        /// list order wins.
        /// </summary>
        public static SdDoorModelDesign FindSpecificationTrainedModel()
        {
            try
            {
                var settings = GetCachedDesignLogicSettings();
                if (settings != null && settings.ShopDrawingModels != null && settings.ShopDrawingModels.Count > 0)
                {
                    var match = settings.ShopDrawingModels.Find(m =>
                        string.Equals(m.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(m.DoorLeafType, "Specification", StringComparison.OrdinalIgnoreCase));
                    return match;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Also accepts leaf type "Layout", so a Layout model placed before a Specification model
        /// is the one returned.
        /// </summary>
        public static SdDoorModelDesign FindMatchingLayoutModel()
        {
            try
            {
                var settings = GetCachedDesignLogicSettings();
                if (settings != null && settings.ShopDrawingModels != null && settings.ShopDrawingModels.Count > 0)
                {
                    var match = settings.ShopDrawingModels.Find(m =>
                        string.Equals(m.DoorType, "Shop Drawing", StringComparison.OrdinalIgnoreCase) &&
                        (string.Equals(m.DoorLeafType, "Specification", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(m.DoorLeafType, "Layout", StringComparison.OrdinalIgnoreCase)));
                    return match;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Draws the frame with its outer bottom-left corner at the origin. Sizes are clamped to at
        /// least 600 x 1200, and frame members are a fixed 50. Example: 900 x 2100, no transom and
        /// undercut 10 give an opening 800 wide from x = 50, postH 2050, and a leaf 2040 high
        /// starting at y = 10.
        /// </summary>
        private static System.Collections.Generic.List<DxfEntity> GetProceduralDoorFrontEntities(ShopDrawingItem item)
        {
            var ents = new System.Collections.Generic.List<DxfEntity>();

            double hcW = Math.Max(600, item.Width);
            double hcH = Math.Max(1200, item.Height);
            double t = 50.0;
            double undercut = Math.Max(0, item.Undercut);

            double postX = t;
            double postW = hcW - 2 * t;
            // A transom counts only if its height is positive and below the door height. It then
            // removes TransomH plus another 50, so 2100 with a 400 transom leaves 1650.
            double postH = item.HasTransom && item.TransomH > 0 && item.TransomH < hcH
                ? (hcH - item.TransomH - t)
                : (hcH - t);
            double leafH = postH - Math.Max(0, item.Undercut);

            // These are exact, case-insensitive text matches. Any other requirement value draws
            // both frame and leaf.
            bool leafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            bool frameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

            // 1. Frame
            if (!leafOnly)
            {
                ents.AddRange(CreateRectEntities(0, 0, hcW, hcH, "FRAME"));
            }

            // 2. Leaf, Infill, Glass
            if (!frameOnly)
            {
                // Leaf rectangle
                ents.AddRange(CreateRectEntities(postX, undercut, postW, leafH, "LEAF"));

                // Mid-stile separation for Double/Half leaf
                bool isDouble = !string.IsNullOrEmpty(item.LeafType) && (item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0 || item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0);
                // HALF is tested first and splits the opening at 65%; DOUBLE splits it in the
                // middle. With an 800 opening from x = 50, the split line is at x = 570 or x =
                // 450.
                if (isDouble)
                {
                    double splitX = item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? (postX + postW * 0.65) : (postX + postW / 2.0);
                    ents.Add(CreateLineEntity(postX + postW * (item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.65 : 0.5), undercut, splitX, undercut + leafH, "LEAF"));
                }

                // Core infill
                double infillCX = isDouble
                    ? (postX + postW * (item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.65 : 0.5) / 2.0)
                    : (postX + postW / 2.0);
                // The infill is centred 300 above the leaf bottom, and whatever
                // GetCoreInfillEntities returns is added as is.
                double infillCY = undercut + 300;
                var coreInfillEnts = GetCoreInfillEntities(item, infillCX, infillCY, "INFILL");
                ents.AddRange(coreInfillEnts);

                // Vision Panels (Glass + Beads)
                if (item.HasVision)
                {
                    // Glass rules are read from the file on each call, bypassing the cache. Values
                    // of zero or less keep the defaults of 1400 high with 150 margins.
                    double glassH = 1400; // defaults
                    double minTop = 150;
                    double minBottom = 150;
                    double minSides = 150;
                    try
                    {
                        string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                        string designLogicPath = System.IO.Path.Combine(appDataPath, "SmartDoorManagement", "design_logic.json");
                        if (System.IO.File.Exists(designLogicPath))
                        {
                            string json = System.IO.File.ReadAllText(designLogicPath);
                            var sdSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<DxfExportService.SdDesignLogicSettings>(json);
                            if (sdSettings != null)
                            {
                                if (sdSettings.GlassPanelHeight > 0) glassH = sdSettings.GlassPanelHeight;
                                if (sdSettings.GlassMinMarginTop > 0) minTop = sdSettings.GlassMinMarginTop;
                                if (sdSettings.GlassMinMarginBottom > 0) minBottom = sdSettings.GlassMinMarginBottom;
                                if (sdSettings.GlassMinMarginSides > 0) minSides = sdSettings.GlassMinMarginSides;
                            }
                        }
                    }
                    catch { }

                    double glassW = Math.Max(100, item.VisW);
                    double visH = Math.Max(100, item.VisH);
                    double winW = postW;
                    double winX = postX;
                    double panelOffset1 = 0;
                    double panelOffset2 = 0;
                    // For a split leaf, the first panel spans the part left of the split.
                    // panelOffset1 becomes the second panel's width and panelOffset2 its left X,
                    // so HALF on an 800 opening gives 520 and 280 wide, the second at x = 570.
                    if (isDouble)
                    {
                        double splitRatio = item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.65 : 0.5;
                        winW = postW * splitRatio;
                        winX = postX;
                        panelOffset1 = postW * (1.0 - splitRatio);
                        panelOffset2 = postX + postW * splitRatio;
                    }

                    double currentGlassH = glassH;
                    double currentGlassH2 = glassH;
                    // Each panel gets its own glass height because CheckGlassClearance takes it by
                    // ref, and the value left there is the one drawn. The second panel is checked
                    // only when VisionQty is "Double", and a panel that fails its check is
                    // omitted.
                    bool fitsPanel1 = CheckGlassClearance(winW, leafH, glassW, visH, ref currentGlassH, minTop, minBottom, minSides);
                    bool fitsPanel2 = isDouble && string.Equals(item.VisionQty, "Double", StringComparison.OrdinalIgnoreCase)
                                      && CheckGlassClearance(panelOffset1, leafH, glassW, visH, ref currentGlassH2, minTop, minBottom, minSides);

                    if (fitsPanel1)
                    {
                        ents.AddRange(CreateProceduralVisionPanel(item, winX, undercut, winW, leafH, currentGlassH));
                    }
                    if (fitsPanel2)
                    {
                        ents.AddRange(CreateProceduralVisionPanel(item, panelOffset2, undercut, panelOffset1, leafH, currentGlassH2));
                    }
                }
            }

            return ents;
        }

        /// <summary>
        /// Returns four separate LINE entities running bottom, right, top, left, so each corner
        /// appears in two lines.
        /// </summary>
        private static System.Collections.Generic.List<DxfEntity> CreateRectEntities(double x, double y, double w, double h, string layer)
        {
            return new System.Collections.Generic.List<DxfEntity>
            {
                CreateLineEntity(x, y, x + w, y, layer),
                CreateLineEntity(x + w, y, x + w, y + h, layer),
                CreateLineEntity(x + w, y + h, x, y + h, layer),
                CreateLineEntity(x, y + h, x, y, layer)
            };
        }

        private static DxfEntity CreateLineEntity(double x1, double y1, double x2, double y2, string layer)
        {
            var e = new DxfEntity
            {
                Type = "LINE",
                Layer = layer
            };
            e.Points.Add(new DrawingPoint(x1, y1));
            e.Points.Add(new DrawingPoint(x2, y2));
            return e;
        }

        /// <summary>
        /// Circles and arcs without points add centre ± radius as full circles, so centre (100, 50)
        /// with radius 20 spans 80..120 by 30..70. Other point-free entities are ignored. An empty
        /// result resets every bound to 0.
        /// </summary>
        private static void GetBoundingBox(System.Collections.Generic.List<DxfEntity> ents, out double minX, out double maxX, out double minY, out double maxY)
        {
            minX = double.MaxValue;
            maxX = double.MinValue;
            minY = double.MaxValue;
            maxY = double.MinValue;

            foreach (var e in ents)
            {
                if (e.Points != null && e.Points.Count > 0)
                {
                    foreach (var p in e.Points)
                    {
                        if (p.X < minX) minX = p.X;
                        if (p.X > maxX) maxX = p.X;
                        if (p.Y < minY) minY = p.Y;
                        if (p.Y > maxY) maxY = p.Y;
                    }
                }
                else if (e.Type == "CIRCLE" || e.Type == "ARC")
                {
                    double r = e.Radius;
                    if ((e.CenterX - r) < minX) minX = e.CenterX - r;
                    if ((e.CenterX + r) > maxX) maxX = e.CenterX + r;
                    if ((e.CenterY - r) < minY) minY = e.CenterY - r;
                    if ((e.CenterY + r) > maxY) maxY = e.CenterY + r;
                }
            }

            if (minX == double.MaxValue) minX = 0;
            if (maxX == double.MinValue) maxX = 0;
            if (minY == double.MaxValue) minY = 0;
            if (maxY == double.MinValue) maxY = 0;
        }

        /// <summary>
        /// Each entity is placed by its first point's X, or by CenterX when it has no points, so a
        /// long line is judged only by where it starts. Null or empty input returns a new empty
        /// list.
        /// </summary>
        private static System.Collections.Generic.List<DxfEntity> GetRobustEntities(System.Collections.Generic.List<DxfEntity> ents)
        {
            if (ents == null || ents.Count == 0) return new System.Collections.Generic.List<DxfEntity>();

            // Calculate X-coordinate distribution histogram with 1m bins
            var histogram = new System.Collections.Generic.Dictionary<int, int>();
            foreach (var e in ents)
            {
                double specX = 0;
                if (e.Points != null && e.Points.Count > 0)
                {
                    var p = e.Points[0];
                    specX = p.X;
                }
                else
                {
                    specX = e.CenterX;
                }
                // Floor puts negative X in its own band: 2350 falls in band 2, while -200 falls in
                // band -1, not 0.
                int bin = (int)Math.Floor(specX / 1000.0);
                if (histogram.ContainsKey(bin)) histogram[bin]++;
                else histogram[bin] = 1;
            }

            // Find the peak bin (most entities with X coordinate)
            int peakBin = 0;
            int maxCount = -1;
            foreach (var kvp in histogram)
            {
                // Because the comparison is strict, a tie keeps whichever band the dictionary
                // enumerates first.
                if (kvp.Value > maxCount)
                {
                    maxCount = kvp.Value;
                    peakBin = kvp.Key;
                }
            }

            // Calculate the center of the peak bin
            double peakCenterX = (peakBin + 0.5) * 1000.0;

            // Extract entities within ±800mm of the peak's X center
            var primaryEnts = new System.Collections.Generic.List<DxfEntity>();
            foreach (var e in ents)
            {
                double specX = 0;
                if (e.Points != null && e.Points.Count > 0)
                {
                    specX = e.Points[0].X;
                }
                else
                {
                    specX = e.CenterX;
                }

                // The window extends 300 past each band edge. For band 2 the centre is 2500, so
                // entities from 1700 to 3300 are kept, including some from neighbouring bands.
                if (Math.Abs(specX - peakCenterX) <= 800.0)
                {
                    primaryEnts.Add(e);
                }
            }

            if (primaryEnts.Count <= 0) return ents;
            return primaryEnts;
        }

        /// <summary>
        /// The entity passes only if it lies wholly within [minX, maxX], bounds included. Circles,
        /// arcs and text without points use CenterX alone, ignoring the radius, and other
        /// point-free entities use InsertX.
        /// </summary>
        private static bool IsInXRange(DxfEntity e, double minX, double maxX)
        {
            double maxSpecX = double.MinValue;
            double minSpecX = double.MaxValue;

            if (e.Points != null && e.Points.Count > 0)
            {
                foreach (var p in e.Points)
                {
                    minSpecX = Math.Min(minSpecX, p.X);
                    maxSpecX = Math.Max(maxSpecX, p.X);
                }
            }
            else if (e.Type == "CIRCLE" || e.Type == "ARC" || e.Type == "TEXT" || e.Type == "MTEXT")
            {
                minSpecX = e.CenterX;
                maxSpecX = e.CenterX;
            }
            else
            {
                minSpecX = e.InsertX;
                maxSpecX = e.InsertX;
            }

            return (minSpecX >= minX && maxSpecX <= maxX);
        }
    }
}
