/*
 * Turns a calibrated master DXF template into a multi-sheet shop drawing. The template is split
 * into its sections; the header, layer and block-record tables, blocks, entities and objects are
 * edited in place, then everything is written back in template order. Each door item is matched to
 * a trained model and an opening size, and BuildItemEntities produces its geometry, dimensions,
 * hardware, infill and vision panels, moved 10000 units along X per sheet. Template paper-space
 * entities are cloned once per sheet, with their text filled in and their viewports re-aimed at
 * that sheet's door. Every sheet after the first gets its own block record, block and layout,
 * linked by fixed handle series derived from the sheet index. Tables and blocks are edited before
 * the entities are rebuilt, and layout objects come last because they point at handles created
 * earlier.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using SmartDoorManagementSystem.Models;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Writes the finished drawing to filePath, replacing any file already there, and throws
        /// FileNotFoundException when no template exists in any searched location. The color
        /// arguments are passed straight to WriteDynamicDoorModel. doorDim and doorName choose the
        /// door label form: both give "Name (123mm)", name only gives the name, and dimension only
        /// gives the number. hwDim/hwName and vpDim/vpName are passed to the hardware and vision
        /// helpers, and hwDim also turns the hinge spacing chain on or off.
        /// </summary>
        private static void GenerateCompatibilityShopDrawing(string filePath, List<ShopDrawingItem> items, string clientName, string projectName, string sdNo, string sdDate, string address, string projectCode = "", string companyName = "", int colorFrame = 7, int colorLeaf = 7, int colorHardware = 7, int colorGlass = 7, int colorGround = 7, int colorDim = 2, int colorText = 7, int colorWall = 3, bool doorDim = true, bool doorName = false, bool hwDim = true, bool hwName = true, bool vpDim = true, bool vpName = true)
        {
            // With no items nothing is read or written, so an existing file at filePath stays as
            // it was.
            if (items == null || items.Count == 0) return;

            // Clear the hardware trace log of the previous export
            try
            {
                // The log sits in the roaming application data folder. A missing folder or file is
                // simply skipped, and any IO error is swallowed so a locked log never stops the
                // export.
                string appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDoorManagement");
                if (Directory.Exists(appDataDir))
                {
                    string logPath = Path.Combine(appDataDir, "Hardware_Debug.log");
                    if (File.Exists(logPath)) File.Delete(logPath);
                }
            }
            catch { }

            // This default location beside the executable stays in use only when none of the
            // candidates below exists; the existence check further down then throws with this path
            // in the message.
            string templatePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Templates", "SHOP DRAWING Master - Calibrated.dxf");
            
            // Use the most recently written template among the known locations
            try
            {
                // Candidates are compared by last write time, so the most recently saved template
                // wins whatever its position in the list. On equal times the earlier entry is
                // kept, because only a strictly later time replaces it.
                var possiblePaths = new List<string>();
                possiblePaths.Add(templatePath);
                possiblePaths.Add(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DoorCAD", "Templates", "SHOP DRAWING Master - Calibrated.dxf"));
                possiblePaths.Add(System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "Templates", "SHOP DRAWING Master - Calibrated.dxf")));
                possiblePaths.Add(System.IO.Path.GetFullPath(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..", "..", "Templates", "SHOP DRAWING Master - Calibrated.dxf")));

                string latestPath = null;
                DateTime latestTime = DateTime.MinValue;
                foreach (var p in possiblePaths)
                {
                    if (System.IO.File.Exists(p))
                    {
                        DateTime time = System.IO.File.GetLastWriteTime(p);
                        if (time > latestTime)
                        {
                            latestTime = time;
                            latestPath = p;
                        }
                    }
                }
                // If no candidate exists, latestPath stays null and the default path is kept. If a
                // lookup throws partway through, the catch also leaves the default path in place.
                if (!string.IsNullOrEmpty(latestPath))
                {
                    templatePath = latestPath;
                }
            }
            catch { }

            if (!File.Exists(templatePath))
                throw new FileNotFoundException("Master DXF template not found at: " + templatePath);
            // The whole template is held as text lines. DXF alternates a group-code line with a
            // value line, and every later scan depends on that pairing by stepping two lines at a
            // time.
            string[] rawLines = File.ReadAllLines(templatePath);

            // parts keeps the template's sections in file order. The first part has no SectionName
            // and collects anything before the first SECTION. A new unnamed part opens after each
            // ENDSEC, so the trailing EOF marker also lands in an unnamed part and is written back
            // unchanged.
            List<DxfPart> parts = new List<DxfPart>();
            DxfPart currentPart = new DxfPart();
            parts.Add(currentPart);

            int ri = 0;
            while (ri < rawLines.Length)
            {
                if (ri + 3 < rawLines.Length && rawLines[ri].Trim() == "0" && rawLines[ri + 1].Trim() == "SECTION" && rawLines[ri + 2].Trim() == "2")
                {
                    string sectionName = rawLines[ri + 3].Trim().ToUpperInvariant();
                    currentPart = new DxfPart { SectionName = sectionName };
                    parts.Add(currentPart);
                    currentPart.Lines.Add(rawLines[ri]);
                    currentPart.Lines.Add(rawLines[ri + 1]);
                    currentPart.Lines.Add(rawLines[ri + 2]);
                    currentPart.Lines.Add(rawLines[ri + 3]);
                    ri += 4;
                    continue;
                }
                else
                {
                    currentPart.Lines.Add(rawLines[ri]);
                    // Only a named part is closed by 0 / ENDSEC. The pair stays in that part so
                    // each section's lines are complete on their own and can be replaced wholesale
                    // later.
                    if (currentPart.SectionName != null && ri + 1 < rawLines.Length && rawLines[ri].Trim() == "0" && rawLines[ri + 1].Trim() == "ENDSEC")
                    {
                        currentPart.Lines.Add(rawLines[ri + 1]);
                        ri += 2;
                        currentPart = new DxfPart();
                        parts.Add(currentPart);
                    }
                    else
                    {
                        ri++;
                    }
                }
            }

            // The value of $HANDSEED sits two lines after the variable name, after its group code
            // line, hence hi + 2. Setting it to 9000000 (hex) puts it above the fixed handles used
            // here (the hidden layer at 6000000 and the per-sheet series from 8000000) and above
            // the counter's starting value of 6100000.
            DxfPart headerPart = parts.Find(p => p.SectionName == "HEADER");
            if (headerPart != null)
            {
                for (int hi = 0; hi < headerPart.Lines.Count - 2; hi++)
                {
                    if (headerPart.Lines[hi].Trim() == "$HANDSEED")
                    {
                        headerPart.Lines[hi + 2] = "9000000";
                        break;
                    }
                }
            }

            // Holds paper-space entity lines for sheets after the first, keyed by sheet index;
            // each list becomes the body of that sheet's *Paper_Space block.
            Dictionary<int, List<string>> viewportPaperSpaceEntitiesPerIndex = new Dictionary<int, List<string>>();

            DxfPart tablesPart = parts.Find(p => p.SectionName == "TABLES");
            if (tablesPart != null)
            {
                // The LAYER table's own handle is taken from the first code 5 within the four
                // group pairs after the table header. It becomes the owner (330) of the added
                // layer, with "2" kept when none is found.
                int layerTableStart = -1;
                string layerHandle = "2";
                for (int i = 0; i < tablesPart.Lines.Count - 3; i++)
                {
                    if (tablesPart.Lines[i].Trim() == "0" && tablesPart.Lines[i + 1].Trim() == "TABLE" && tablesPart.Lines[i + 2].Trim() == "2" && tablesPart.Lines[i + 3].Trim() == "LAYER")
                    {
                        layerTableStart = i + 4;
                        for (int j = i + 4; j < i + 12 && j < tablesPart.Lines.Count - 1; j += 2)
                        {
                            if (tablesPart.Lines[j].Trim() == "5")
                            {
                                layerHandle = tablesPart.Lines[j + 1].Trim();
                                break;
                            }
                        }
                        break;
                    }
                }
                if (layerTableStart != -1)
                {
                    int layerTableEnd = -1;
                    for (int i = layerTableStart; i < tablesPart.Lines.Count - 1; i++)
                    {
                        if (tablesPart.Lines[i].Trim() == "0" && tablesPart.Lines[i + 1].Trim() == "ENDTAB")
                        {
                            layerTableEnd = i;
                            break;
                        }
                    }
                    if (layerTableEnd != -1)
                    {
                        // Adds a TEMPLATE_HIDDEN layer just before ENDTAB. The negative color (62
                        // = -7) marks the layer as off, so entities on it are not displayed. Its
                        // handle 6000000 is fixed, so the template must not already use that
                        // handle.
                        var hiddenLayerLines = new List<string> {
                            "0", "LAYER", "5", "6000000", "330", layerHandle, "100", "AcDbSymbolTableRecord", "100", "AcDbLayerTableRecord",
                            "2", "TEMPLATE_HIDDEN", "70", "0", "62", "-7", "6", "Continuous", "370", "-3", "390", "F"
                        };
                        tablesPart.Lines.InsertRange(layerTableEnd, hiddenLayerLines);
                    }
                }

                // The same handle lookup runs for the BLOCK_RECORD table; its handle becomes the
                // owner of each added record, with "1" as the fallback.
                int blockRecordTableStart = -1;
                string ownerHandle = "1";
                for (int i = 0; i < tablesPart.Lines.Count - 3; i++)
                {
                    if (tablesPart.Lines[i].Trim() == "0" && tablesPart.Lines[i + 1].Trim() == "TABLE" && tablesPart.Lines[i + 2].Trim() == "2" && tablesPart.Lines[i + 3].Trim() == "BLOCK_RECORD")
                    {
                        blockRecordTableStart = i + 4;
                        for (int j = i + 4; j < i + 12 && j < tablesPart.Lines.Count - 1; j += 2)
                        {
                            if (tablesPart.Lines[j].Trim() == "5")
                            {
                                ownerHandle = tablesPart.Lines[j + 1].Trim();
                                break;
                            }
                        }
                        break;
                    }
                }
                if (blockRecordTableStart != -1)
                {
                    int blockRecordTableEnd = -1;
                    for (int i = blockRecordTableStart; i < tablesPart.Lines.Count - 1; i++)
                    {
                        if (tablesPart.Lines[i].Trim() == "0" && tablesPart.Lines[i + 1].Trim() == "ENDTAB")
                        {
                            blockRecordTableEnd = i;
                            break;
                        }
                    }
                    if (blockRecordTableEnd != -1)
                    {
                        List<string> extraBlockLines = new List<string>();
                        // One record is added per extra sheet, while the first sheet reuses the
                        // template's own paper-space record. For idx 1 the record handle is
                        // 8000010, its layout (340) is 8001010 and its name *Paper_Space0. For idx
                        // 2 they are 8000020, 8001020 and *Paper_Space1. Each series steps by 16
                        // within a 0x1000 band, so the series stay apart for fewer than 256
                        // sheets.
                        for (int idx = 1; idx < items.Count; idx++)
                        {
                            string layoutRecHandle = (0x8000000 + idx * 16).ToString("X");
                            string paperSpaceHandle = (0x8001000 + idx * 16).ToString("X");
                            string paperSpaceName = "*Paper_Space" + (idx - 1);
                            
                            extraBlockLines.Add("0");
                            extraBlockLines.Add("BLOCK_RECORD");
                            extraBlockLines.Add("5");
                            extraBlockLines.Add(layoutRecHandle);
                            extraBlockLines.Add("330");
                            extraBlockLines.Add(ownerHandle);
                            extraBlockLines.Add("100");
                            extraBlockLines.Add("AcDbSymbolTableRecord");
                            extraBlockLines.Add("100");
                            extraBlockLines.Add("AcDbBlockTableRecord");
                            extraBlockLines.Add("2");
                            extraBlockLines.Add(paperSpaceName);
                            extraBlockLines.Add("340");
                            extraBlockLines.Add(paperSpaceHandle);
                            extraBlockLines.Add("70");
                            extraBlockLines.Add("0");
                            extraBlockLines.Add("280");
                            extraBlockLines.Add("1");
                            extraBlockLines.Add("281");
                            extraBlockLines.Add("0");
                        }
                        // Inserting at the 0/ENDTAB pair keeps the new records inside the table.
                        tablesPart.Lines.InsertRange(blockRecordTableEnd, extraBlockLines);
                    }
                }
            }

            DxfPart blocksPart = parts.Find(p => p.SectionName == "BLOCKS");
            int endSecIdx = -1;
            if (blocksPart != null)
            {
                // The search runs from the end so the new paper-space blocks go just before the
                // section's final ENDSEC, after every template block. endSecIdx stays -1 when
                // there is no BLOCKS section, and no blocks are added then.
                for (int i = blocksPart.Lines.Count - 2; i >= 0; i--)
                {
                    if (blocksPart.Lines[i].Trim() == "0" && blocksPart.Lines[i + 1].Trim() == "ENDSEC")
                    {
                        endSecIdx = i;
                        break;
                    }
                }
            }

            DxfPart entitiesPart = parts.Find(p => p.SectionName == "ENTITIES");
            if (entitiesPart != null)
            {
                // Splits the section body into entities, each a list of code/value pairs starting
                // at a 0 code. The SECTION and ENDSEC markers are skipped as pairs. The 2 /
                // ENTITIES header lines are stepped over one line at a time, because neither of
                // them is a 0 code.
                List<List<string>> entities = new List<List<string>>();
                int e = 0;
                while (e < entitiesPart.Lines.Count)
                {
                    if (entitiesPart.Lines[e].Trim() == "0" && e + 1 < entitiesPart.Lines.Count)
                    {
                        if (entitiesPart.Lines[e + 1].Trim() == "SECTION" || entitiesPart.Lines[e + 1].Trim() == "ENDSEC")
                        {
                            e += 2;
                            continue;
                        }
                    }
                    if (entitiesPart.Lines[e].Trim() == "0")
                    {
                        List<string> entLines = new List<string>();
                        entLines.Add(entitiesPart.Lines[e]);
                        entLines.Add(entitiesPart.Lines[e + 1]);
                        e += 2;
                        // Lines are read in pairs, so a value that happens to be "0" is never
                        // mistaken for the start of the next entity.
                        while (e < entitiesPart.Lines.Count)
                        {
                            if (entitiesPart.Lines[e].Trim() == "0") break;
                            entLines.Add(entitiesPart.Lines[e]);
                            entLines.Add(entitiesPart.Lines[e + 1]);
                            e += 2;
                        }
                        entities.Add(entLines);
                    }
                    else
                    {
                        e++;
                    }
                }

                List<List<string>> psEntities = new List<List<string>>();
                List<IndexedEntity> modelSpaceEntities = new List<IndexedEntity>();
                List<List<string>> otherMsEntities = new List<List<string>>();

                for (int i = 0; i < entities.Count; i++)
                {
                    var ent = entities[i];
                    string ownerHandle = "";
                    // The scan runs from the end, so the last 330 in the entity is taken as its
                    // owner and earlier 330 values, such as those inside a 102 reactor group, do
                    // not decide the bucket. Entities owned by 1F become modelSpaceEntities and
                    // keep their template index. Those owned by 5055637 form the paper-space set
                    // cloned per sheet. Everything else is copied once.
                    for (int j = ent.Count - 2; j >= 0; j -= 2)
                    {
                        if (ent[j].Trim() == "330")
                        {
                            ownerHandle = ent[j + 1].Trim().ToUpperInvariant();
                            break;
                        }
                    }
                    if (ownerHandle == "1F")
                        modelSpaceEntities.Add(new IndexedEntity { Lines = ent, Index = i });
                    else if (ownerHandle == "5055637")
                        psEntities.Add(ent);
                    else
                        otherMsEntities.Add(ent);
                }

                var clonedEntities = new List<string>();
                // Entities copied only once cannot vary per sheet, so their text is always filled
                // from the first item.
                var firstItem = items[0];

                // These entities are written first in the rebuilt ENTITIES section. Their TEXT and
                // MTEXT values take the plain sdNo without any sheet suffix.
                foreach (var entLines in otherMsEntities)
                {
                    var cloned = new List<string>(entLines);
                    string entType = cloned.Count > 1 ? cloned[1].Trim() : "";
                    if (entType == "TEXT" || entType == "MTEXT")
                    {
                        // Every code 1 value is passed through ReplacePlaceholders. That covers
                        // the text of TEXT and the main text of MTEXT; MTEXT continuation chunks
                        // under code 3 are left as they are.
                        for (int i = 0; i < cloned.Count; i += 2)
                        {
                            if (cloned[i].Trim() == "1")
                            {
                                string rawText = cloned[i + 1];
                                string replaced = ReplacePlaceholders(rawText, firstItem, clientName, projectName, sdDate, sdNo, address, projectCode, companyName);
                                cloned[i + 1] = replaced;
                            }
                        }
                    }
                    clonedEntities.AddRange(cloned);
                }

                // Touch the stored hardware list before the trained models are matched
                try
                {
                    var appSvc = new StorageService();
                    var data = appSvc.Load();
                    if (data != null)
                    {
                        var _ = data.HardwareItems;
                    }
                }
                catch { }

                // For each item, the spec model's frame templates supply a frame face width that
                // FindMatchingShopDrawingModel receives as jw. 50 is used when there is no spec
                // model, no matching template, or a FrameFaceWidth that does not parse.
                var specModel = FindSpecificationTrainedModel();
                // These three arrays are indexed like items and filled before any geometry is
                // built. BuildItemEntities reads the models, and the paper-space loop reads the SO
                // heights.
                SdDoorModelDesign[] itemMatchedModels = new SdDoorModelDesign[items.Count];
                double[] itemMatchedModelSoWidths = new double[items.Count];
                double[] itemMatchedModelSoHeights = new double[items.Count];
                for (int ii = 0; ii < items.Count; ii++)
                {
                    var item = items[ii];
                    double jw = 50;
                    if (specModel != null && specModel.FrameTemplates != null)
                    {
                        // Door types fall into two families: swinging (empty, or containing
                        // "swing" or "single") and sliding (containing "slide"). Swinging is
                        // tested first, so a type containing both counts as swinging. A type in
                        // neither family matches no template and keeps jw at 50.
                        bool isSwingingDoor = string.IsNullOrEmpty(item.DoorType) || item.DoorType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || item.DoorType.IndexOf("single", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isSlidingDoor = !string.IsNullOrEmpty(item.DoorType) && item.DoorType.IndexOf("slide", StringComparison.OrdinalIgnoreCase) >= 0;
                        // Infill keys drop spaces and hyphens and are lower-cased, so "Honey-Comb
                        // Core" becomes "honeycombcore". This lookup needs exact equality of the
                        // keys, unlike KeysMatch further down.
                        string normItemInfill = (item.CoreInfill ?? "").Replace(" ", "").Replace("-", "").ToLowerInvariant();
                        
                        var matchT = specModel.FrameTemplates.Find(t => {
                            bool doorTypeMatches = false;
                            if (isSwingingDoor) {
                                doorTypeMatches = string.IsNullOrEmpty(t.DoorType) || t.DoorType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || t.DoorType.IndexOf("single", StringComparison.OrdinalIgnoreCase) >= 0;
                            } else if (isSlidingDoor) {
                                doorTypeMatches = !string.IsNullOrEmpty(t.DoorType) && t.DoorType.IndexOf("slide", StringComparison.OrdinalIgnoreCase) >= 0;
                            }
                            
                            string normT = (t.CoreInfill ?? "").Replace(" ", "").Replace("-", "").ToLowerInvariant();
                            bool infillMatches = string.Equals(normT, normItemInfill, StringComparison.OrdinalIgnoreCase);
                            
                            if (doorTypeMatches) {
                                return infillMatches;
                            }
                            return false;
                        });
                        if (matchT != null)
                        {
                            // Parsing follows the current culture; a value that does not parse
                            // leaves jw unchanged.
                            if (double.TryParse(matchT.FrameFaceWidth, out double thickness))
                            {
                                jw = thickness;
                            }
                        }
                    }
                    
                    var matchedModel = FindMatchingShopDrawingModel(jw, item);
                    itemMatchedModels[ii] = matchedModel;

                    // DOUBLE is tested before HALF, so a leaf type containing both is sized as a
                    // double door.
                    bool isDoubleLeaf = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool isHalfLeaf = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
                    
                    // These defaults hold when no model matched. With a matched model, each size
                    // falls back only where the model holds zero or less; for example, a
                    // DoubleDoorSOWidth of 0 gives 1800.
                    double soW = 1000; 
                    double soH = 2400; 
                    
                    if (matchedModel != null)
                    {
                        if (isDoubleLeaf)
                        {
                            soW = matchedModel.DoubleDoorSOWidth > 0 ? matchedModel.DoubleDoorSOWidth : 1800;
                            soH = matchedModel.DoubleDoorSOHeight > 0 ? matchedModel.DoubleDoorSOHeight : 2400;
                        }
                        else if (isHalfLeaf)
                        {
                            soW = matchedModel.LeafAndHalfSOWidth > 0 ? matchedModel.LeafAndHalfSOWidth : 1400;
                            soH = matchedModel.LeafAndHalfSOHeight > 0 ? matchedModel.LeafAndHalfSOHeight : 2400;
                        }
                        else
                        {
                            soW = matchedModel.SingleDoorSOWidth > 0 ? matchedModel.SingleDoorSOWidth : 1000;
                            soH = matchedModel.SingleDoorSOHeight > 0 ? matchedModel.SingleDoorSOHeight : 2400;
                        }
                    }
                    
                    // The stored SO height is later compared with the item height to decide how
                    // far each main viewport is stretched.
                    itemMatchedModelSoWidths[ii] = soW;
                    itemMatchedModelSoHeights[ii] = soH;
                }

                // This handle counter is shared. It is passed by ref to the model-space adjuster
                // and the geometry writer, and it is bumped for every cloned paper-space entity,
                // so generated handles form one increasing run.
                int globalHandleCounter = 0x6100000;
                bool[] itemIsTrainedModelList = new bool[items.Count];
                List<List<DxfEntity>> itemTrainedFrontEntitiesList = new List<List<DxfEntity>>();

                // Returns one item's entities in model-space coordinates, already moved to that
                // item's sheet position. isModelMatched is true only when a model was matched and
                // GenerateStretchedDrawing returned true. Otherwise procedural front, side and top
                // views are produced instead.
                List<DxfEntity> BuildItemEntities(int index, out bool isModelMatched)
                {
                    var item = items[index];

                    List<SdEntityWrapper> frontEntities = null;
                    List<SdEntityWrapper> sideEntities = null;
                    List<SdEntityWrapper> topEntities = null;
                    double frameWidth = 0;
                    double frameHeight = 0;
                    double frameX = 0;
                    double frameY = 0;
                    double leafWidth = 0;
                    double leafHeight = 0;
                    double leafX = 0;
                    double leafY = 0;
                    double activeLeafWidth = 0;
                    double inactiveLeafWidth = 0;
                    double activeLeafX = 0;
                    double inactiveLeafX = 0;
                    // activeLeafFirst reports whether the active leaf is the left one. It decides
                    // which leaf width sets the hardware edge of a paired door.
                    bool activeLeafFirst = true;

                    isModelMatched = false;
                    if (itemMatchedModels[index] != null)
                    {
                        isModelMatched = GenerateStretchedDrawing(
                            item, itemMatchedModels[index],
                            out frontEntities,
                            out sideEntities,
                            out topEntities,
                            out frameWidth,
                            out frameHeight,
                            out frameX,
                            out frameY,
                            out leafWidth,
                            out leafHeight,
                            out leafX,
                            out leafY,
                            out activeLeafWidth,
                            out inactiveLeafWidth,
                            out activeLeafX,
                            out inactiveLeafX,
                            out activeLeafFirst
                        );
                    }

                    // These minimum sizes are used for centring and the overall dimensions: a
                    // height of 0 is treated as 1200, and a width below 600 as 600.
                    double modelWidth = Math.Max(600, item.Width);
                    double modelHeight = Math.Max(1200, item.Height);

                    List<DxfEntity> itemEnts = new List<DxfEntity>();
                    if (isModelMatched)
                    {
                        // Requirement is compared exactly, ignoring case, so only "Door Leaf only"
                        // and "Frame only" limit the output; any other value keeps every part.
                        bool isLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
                        bool isFrameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

                        // Leaf-only output drops frame, ground and wall parts, and frame-only
                        // output drops leaf, hardware and glass parts. Each check tests both
                        // PartType and SubPartType, so a part tagged either way is caught.
                        Func<SdEntityWrapper, bool> partFilter = w => {
                            if (isLeafOnly) {
                                if (w.PartType == "FRAME" || w.SubPartType == "FRAME" || w.SubPartType == "GROUND" || w.PartType == "WALL" || w.SubPartType == "WALL") return false;
                            }
                            if (isFrameOnly) {
                                if (w.PartType == "LEAF" || w.PartType == "HARDWARE" || w.PartType == "GLASS" || w.SubPartType == "LEAF" || w.SubPartType == "ACTIVE_LEAF" || w.SubPartType == "INACTIVE_LEAF" || w.SubPartType == "HARDWARE" || w.SubPartType == "GLASS") return false;
                            }
                            return true;
                        };

                        if (frontEntities != null)
                        {
                            foreach (var w in frontEntities)
                            {
                                if (!partFilter(w)) continue;
                                var ent = w.Entity.Clone();
                                // Entities are cloned so the stretched model's lists stay
                                // unchanged. Ground pieces go on the WALL layer, and every other
                                // entity goes on a layer named after its PartType.
                                ent.Layer = w.SubPartType == "GROUND" ? "WALL" : w.PartType;
                                itemEnts.Add(ent);
                            }
                        }
                        if (sideEntities != null)
                        {
                            foreach (var w in sideEntities)
                            {
                                if (!partFilter(w)) continue;
                                var ent = w.Entity.Clone();
                                ent.Layer = w.SubPartType == "GROUND" ? "WALL" : w.PartType;
                                itemEnts.Add(ent);
                            }
                        }
                        if (topEntities != null)
                        {
                            foreach (var w in topEntities)
                            {
                                if (!partFilter(w)) continue;
                                var ent = w.Entity.Clone();
                                ent.Layer = w.SubPartType == "GROUND" ? "WALL" : w.PartType;
                                itemEnts.Add(ent);
                            }

                            // Jamb width dimension on the top view
                            if (!isLeafOnly)
                            {
                                double jMinX = double.MaxValue, jMaxX = double.MinValue;
                                double jMinY = double.MaxValue, jMaxY = double.MinValue;
                                // The jamb extent starts as the bounding box of the top view's
                                // frame outlines. Near-vertical frame lines (X difference under 1,
                                // Y span over 500) then narrow it when their X positions spread by
                                // more than 0 and less than 500. For example, lines at X 1200 and
                                // 1325 give a jamb width of 125.
                                var topJambEntities = topEntities.Where(w => (w.PartType == "FRAME" || w.SubPartType == "FRAME") && 
                                    (w.Entity.Type == "LINE" || w.Entity.Type == "ARC" || w.Entity.Type == "CIRCLE" || w.Entity.Type == "POLYLINE" || w.Entity.Type == "LWPOLYLINE")).Select(w => w.Entity).ToList();
                                if (topJambEntities.Count > 0) {
                                    GetBoundingBox(topJambEntities, out jMinX, out jMaxX, out jMinY, out jMaxY);
                                    var topVerticalLines = topEntities.Where(w => (w.PartType == "FRAME" || w.SubPartType == "FRAME") &&
                                        w.Entity != null && w.Entity.Type == "LINE" && w.Entity.Points.Count >= 2 &&
                                        Math.Abs(w.Entity.Points[0].X - w.Entity.Points[1].X) < 1.0 &&
                                        Math.Abs(w.Entity.Points[0].Y - w.Entity.Points[1].Y) > 500).Select(w => w.Entity).ToList();
                                    if (topVerticalLines.Count > 0) {
                                        double minV = double.MaxValue, maxV = double.MinValue;
                                        foreach (var vl in topVerticalLines) {
                                            double vx = vl.Points[0].X;
                                            minV = Math.Min(minV, vx);
                                            maxV = Math.Max(maxV, vx);
                                        }
                                        if (maxV > minV && (maxV - minV) < 500) {
                                            jMinX = minV;
                                            jMaxX = maxV;
                                        }
                                    }

                                    if (doorDim || doorName)
                                    {
                                        // The label follows the two flags: both set gives "Jamb
                                        // Width (125mm)", name only gives "Jamb width", and
                                        // dimension only gives "125". The dimension line sits 150
                                        // above the top of the jamb box.
                                        string jambLabel = (doorDim && doorName) ? $"Jamb Width ({jMaxX - jMinX:F0}mm)" : (doorName ? "Jamb width" : (jMaxX - jMinX).ToString("F0"));
                                        foreach (var dimEnt in CreateDxfHorizontalDimension(jMinX, jMaxX, jMaxY + 150, jMaxY, jambLabel))
                                        {
                                            dimEnt.Layer = "DIM";
                                            itemEnts.Add(dimEnt);
                                        }
                                    }
                                }
                            }
                        }

                        // Paired covers both double and leaf-and-half doors; it switches the width
                        // dimensions, hardware edge and infill centre to per-leaf values.
                        bool isDoubleLeaf = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isHalfLeaf = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isPairedLeaf = isDoubleLeaf || isHalfLeaf;
                        // transomHeight is 0 without a transom, so the opening height below equals
                        // the full model height.
                        double transomHeight = item.HasTransom ? item.TransomH : 0;

                        // Transom panel on the front and side profiles
                        if (!isLeafOnly && item.HasTransom && item.TransomH > 0)
                        {
                            // The frame face width is taken from the matched model by leaf type,
                            // with 40 used when the model has no positive value.
                            double frameFaceWidth = 40;
                            if (itemMatchedModels[index] != null)
                            {
                                if (isDoubleLeaf)
                                    frameFaceWidth = itemMatchedModels[index].DoubleDoorFrameFaceWidth > 0 ? itemMatchedModels[index].DoubleDoorFrameFaceWidth : 40;
                                else if (isHalfLeaf)
                                    frameFaceWidth = itemMatchedModels[index].LeafAndHalfFrameFaceWidth > 0 ? itemMatchedModels[index].LeafAndHalfFrameFaceWidth : 40;
                                else
                                    frameFaceWidth = itemMatchedModels[index].SingleDoorFrameFaceWidth > 0 ? itemMatchedModels[index].SingleDoorFrameFaceWidth : 40;
                            }

                            double tMinX = double.MaxValue, tMaxX = double.MinValue;
                            double tMinY = double.MaxValue, tMaxY = double.MinValue;
                            var topFrameEntities = topEntities.Where(w => (w.PartType == "FRAME" || w.SubPartType == "FRAME") &&
                                (w.Entity.Type == "LINE" || w.Entity.Type == "ARC" || w.Entity.Type == "CIRCLE" || w.Entity.Type == "POLYLINE" || w.Entity.Type == "LWPOLYLINE")).Select(w => w.Entity).ToList();
                            // With no frame outlines in the top view, a 100-wide box is assumed
                            // 500 to the right of the front frame, spanning its height.
                            if (topFrameEntities.Count > 0)
                            {
                                GetBoundingBox(topFrameEntities, out tMinX, out tMaxX, out tMinY, out tMaxY);
                            }
                            else
                            {
                                tMinX = frameX + frameWidth + 500;
                                tMaxX = tMinX + 100;
                                tMinY = frameY;
                                tMaxY = frameY + frameHeight;
                            }

                            // Jamb depth comes from the item, or 100 when unset. Frame pieces with
                            // any point above topThresholdY are treated as the head. For example,
                            // a model height of 2700 with a 400 transom gives an opening of 2300,
                            // so the threshold is tMinY + 2150.
                            double jambDepth = item.JambWidth > 0 ? item.JambWidth : 100;
                            double jambStartX = tMinX;
                            double jambEndX = tMinX + jambDepth;
                            double openingHeight = modelHeight - transomHeight;
                            double topThresholdY = tMinY + openingHeight - 150;

                            var upperFrameEntities = topFrameEntities.Where(ent => ent.Points.Any(p => p.Y > topThresholdY)).ToList();
                            if (upperFrameEntities.Count > 0)
                            {
                                double uMinX, uMaxX, uMinY, uMaxY;
                                GetBoundingBox(upperFrameEntities, out uMinX, out uMaxX, out uMinY, out uMaxY);
                                // If the head pieces are within 20 of the jamb depth in width,
                                // their extent is used as it is. Otherwise their right edge is
                                // kept and the start is placed one jamb depth to its left.
                                if (uMaxX > uMinX && Math.Abs(uMaxX - uMinX - jambDepth) < 20)
                                {
                                    jambStartX = uMinX;
                                    jambEndX = uMaxX;
                                }
                                else if (uMaxX > uMinX)
                                {
                                    jambEndX = uMaxX;
                                    jambStartX = uMaxX - jambDepth;
                                }
                            }

                            // The stop defaults to a 45-wide strip that starts one frame face
                            // width in from the jamb start. Vertical leaf edges in the top view
                            // replace it when their X spread is positive and under 100.
                            double stopStartX = jambStartX + frameFaceWidth;
                            double stopEndX = stopStartX + 45;

                            var leafEdgeLines = topEntities.Where(w => {
                                if (w.PartType == "LEAF" || w.SubPartType == "LEAF" || w.SubPartType == "ACTIVE_LEAF" || w.SubPartType == "INACTIVE_LEAF") {
                                    if (w.Entity.Type == "LINE" && Math.Abs(w.Entity.Points[0].X - w.Entity.Points[1].X) < 1.0 && Math.Abs(w.Entity.Points[0].Y - w.Entity.Points[1].Y) > 500) return true;
                                }
                                return false;
                            }).Select(w => w.Entity).ToList();

                            if (leafEdgeLines.Count > 0) {
                                double edgeMinX = double.MaxValue, edgeMaxX = double.MinValue;
                                foreach (var line in leafEdgeLines) {
                                    edgeMinX = Math.Min(edgeMinX, line.Points[0].X);
                                    edgeMaxX = Math.Max(edgeMaxX, line.Points[0].X);
                                }
                                if (edgeMaxX > edgeMinX && (edgeMaxX - edgeMinX) < 100) {
                                    stopStartX = edgeMinX;
                                    stopEndX = edgeMaxX;
                                }
                            }

                            List<DxfEntity> panelEnts = new List<DxfEntity>();
                            // The transom panel is built across the frame's X span, using the jamb
                            // and stop positions found above, and joins the rest of the item
                            // geometry so that it is shifted with it.
                            AddTransomPanelToDxfFrontAndSide(panelEnts, item, frameX, frameX + frameWidth, frameY, 0, 0, jambStartX, jambEndX, tMinY, 0, frameFaceWidth, stopStartX, stopEndX);
                            itemEnts.AddRange(panelEnts);
                        }

                        // Top overall dimensions
                        double topDimY = frameY + (item.HasTransom && item.TransomH > 0 ? modelHeight : frameHeight);
                        if (doorDim || doorName)
                        {
                            if (!isLeafOnly) {
                                string label = (doorDim && doorName) ? $"Frame Width ({frameWidth:F0}mm)" : (doorName ? "Frame width" : frameWidth.ToString("F0"));
                                itemEnts.AddRange(CreateDxfHorizontalDimension(frameX, frameX + frameWidth, topDimY + 300, topDimY, label));
                            }
                            if (!isFrameOnly) {
                            if (isPairedLeaf)
                            {
                                string labelActive = (doorDim && doorName) ? $"Active Leaf Width ({activeLeafWidth:F0}mm)" : (doorName ? "Active leaf Width" : activeLeafWidth.ToString("F0"));
                                string labelInactive = (doorDim && doorName) ? $"Inactive Leaf Width ({inactiveLeafWidth:F0}mm)" : (doorName ? "Inactive leaf Width" : inactiveLeafWidth.ToString("F0"));
                                
                                itemEnts.AddRange(CreateDxfHorizontalDimension(activeLeafX, activeLeafX + activeLeafWidth, topDimY + 150, topDimY, labelActive));
                                itemEnts.AddRange(CreateDxfHorizontalDimension(inactiveLeafX, inactiveLeafX + inactiveLeafWidth, topDimY + 150, topDimY, labelInactive));
                            }
                            else
                            {
                                string labelLeaf = (doorDim && doorName) ? $"Leaf Width ({leafWidth:F0}mm)" : (doorName ? "Leaf width" : leafWidth.ToString("F0"));
                                itemEnts.AddRange(CreateDxfHorizontalDimension(leafX, leafX + leafWidth, topDimY + 150, topDimY, labelLeaf));
                            }
                            }
                        }

                        // A handing that starts with R or contains RH sets isHanded, and
                        // isRightHandDXF is its negation. For example, "LH" gives isRightHandDXF
                        // true, so the leaf and frame height dimensions go 170 and 230 to the
                        // right of the frame. "RH" places them 170 and 230 to the left of frameX.
                        // An empty handing behaves like "LH".
                        bool isHanded = false;
                        if (!string.IsNullOrEmpty(item.Handing))
                        {
                            string handStr = item.Handing.ToUpper();
                            if (handStr.StartsWith("R") || handStr.Contains("RH") || handStr.Contains("RHA") || handStr.Contains("RHR") || handStr.Contains("RHRA")) isHanded = true;
                        }
                        bool isRightHandDXF = !isHanded;

                        double leafDimX = isRightHandDXF ? frameX + frameWidth + 170 : frameX - 170;
                        double frameDimX = isRightHandDXF ? frameX + frameWidth + 230 : frameX - 230;
                        double hingeSideX = isRightHandDXF ? frameX + frameWidth : frameX;

                        if (doorDim || doorName)
                        {
                            if (!isLeafOnly && item.HasTransom && item.TransomH > 0)
                            {
                                // With a transom, the leaf height (unless frame-only), frame
                                // height and transom height use the inner lines, and the overall
                                // height goes 60 further out. The transom dimension runs from the
                                // frame top to frameY + modelHeight. Leaf-only items take the else
                                // branch even with a transom, so they get only the leaf height.
                                double overallDimX = frameDimX + (isRightHandDXF ? 60 : -60);
                                string leafLabel = (doorDim && doorName) ? $"Leaf Height ({leafHeight:F0}mm)" : (doorName ? "leaf height" : leafHeight.ToString("F0"));
                                string frameLabel = (doorDim && doorName) ? $"Frame Height ({frameHeight:F0}mm)" : (doorName ? "Frame Height" : frameHeight.ToString("F0"));
                                string transomLabel = (doorDim && doorName) ? $"Transom Height ({transomHeight:F0}mm)" : (doorName ? "Transom Height" : transomHeight.ToString("F0"));
                                string overallLabel = (doorDim && doorName) ? $"Overall Height ({modelHeight:F0}mm)" : (doorName ? "Overall Height" : modelHeight.ToString("F0"));

                                if (!isFrameOnly) {
                                    itemEnts.AddRange(CreateDxfVerticalDimension(leafDimX, leafY, leafY + leafHeight, hingeSideX, leafLabel));
                                }
                                itemEnts.AddRange(CreateDxfVerticalDimension(frameDimX, frameY, frameY + frameHeight, hingeSideX, frameLabel));
                                itemEnts.AddRange(CreateDxfVerticalDimension(frameDimX, frameY + frameHeight, frameY + modelHeight, hingeSideX, transomLabel));
                                itemEnts.AddRange(CreateDxfVerticalDimension(overallDimX, frameY, frameY + modelHeight, hingeSideX, overallLabel));
                            }
                            else
                            {
                                string frameLbl = (doorDim && doorName) ? $"Frame Height ({frameHeight:F0}mm)" : (doorName ? "Frame Height" : frameHeight.ToString("F0"));
                                string leafLbl = (doorDim && doorName) ? $"Leaf Height ({leafHeight:F0}mm)" : (doorName ? "leaf height" : leafHeight.ToString("F0"));
                                
                                if (!isLeafOnly) {
                                    itemEnts.AddRange(CreateDxfVerticalDimension(frameDimX, frameY, frameY + frameHeight, hingeSideX, frameLbl));
                                }
                                if (!isFrameOnly) {
                                    itemEnts.AddRange(CreateDxfVerticalDimension(leafDimX, leafY, leafY + leafHeight, hingeSideX, leafLbl));
                                }
                            }
                        }

                        // For paired leaves the hardware edge is the boundary after the first
                        // leaf: leafX plus the width of whichever leaf comes first. For a single
                        // leaf it is the frame's right edge when isRightHandDXF is true, and its
                        // left edge otherwise.
                        double hardwareEdgeX = 0;
                        bool hardwareOnActiveSide = true;
                        if (isPairedLeaf)
                        {
                            hardwareEdgeX = leafX + (activeLeafFirst ? activeLeafWidth : inactiveLeafWidth);
                            hardwareOnActiveSide = activeLeafFirst;
                        }
                        else
                        {
                            hardwareEdgeX = isRightHandDXF ? frameX + frameWidth : frameX;
                            hardwareOnActiveSide = isRightHandDXF;
                        }

                        if (!isFrameOnly) {
                            // Hardware labels and leaders use the design-logic settings and the
                            // front entities; frame-only items get none.
                            var settings = LoadSdDesignLogicSettings();
                            AddHardwareLabelsAndLeaders(itemEnts, item, frameX, frameY, frameWidth, frameHeight, leafX, leafY, leafWidth, leafHeight, activeLeafWidth, inactiveLeafWidth, isPairedLeaf, activeLeafFirst, isRightHandDXF, hardwareEdgeX, hardwareOnActiveSide, settings, frontEntities, hwDim, hwName);
                        }

                        if (!isFrameOnly) {
                        // The infill symbol is centred across the active leaf of a paired door, or
                        // across the single leaf, and placed 300 above the leaf bottom.
                        double infillCenterX = isPairedLeaf ? (activeLeafX + activeLeafWidth / 2) : (leafX + leafWidth / 2);
                        double infillCenterZ = leafY + 300;
                        var infillEntities = GetCoreInfillEntities(item, infillCenterX, infillCenterZ, "INFILL");
                        itemEnts.AddRange(infillEntities);
                        }

                        if (!isFrameOnly) {
                        if (hwDim)
                        {
                            // The hinge chain needs hwDim and a hardware line whose category
                            // contains "hinge". Paired leaves split the quantity but never go
                            // below 1: 6 gives 3, and 1 gives 1.
                            var hingeHardware = item.Hardware?.Find(h => !string.IsNullOrEmpty(h.Category) && h.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0);
                            if (hingeHardware != null)
                            {
                                int hingeQty = hingeHardware.Quantity;
                                if (isPairedLeaf)
                                {
                                    hingeQty = Math.Max(1, hingeQty / 2);
                                }

                                var set = LoadSdDesignLogicSettings();
                                if (set != null)
                                {
                                    // The setting offsets are measured from the frame, so the
                                    // frame-to-leaf gaps are subtracted to get offsets relative to
                                    // the leaf. For example, a top offset of 250 with a 10 gap
                                    // gives 240.
                                    double topGap = frameY + frameHeight - (leafY + leafHeight);
                                    double bottomGap = leafY - frameY;
                                    
                                    double topOffsetScreen = set.HingeTopOffset - topGap;
                                    double bottomOffsetScreen = set.HingeBottomOffset - bottomGap;
                                    
                                    // The returned Y values are relative to the leaf bottom, so
                                    // leafY is added before they join the chain.
                                    var yCoords = GetHingeYCoordinates(leafHeight, topOffsetScreen, bottomOffsetScreen, set.HingeTopSecondOffset, hingeQty);
                                    
                                    if (yCoords.Count > 0)
                                    {
                                        var sortedYCoords = yCoords.OrderBy(y => y).ToList();
                                        // Each hinge is treated as a 100-high band centred on its
                                        // Y, and the chain runs from the frame bottom to the frame
                                        // top. For a frame from 0 to 2100 with hinges centred at
                                        // 250 and 1850, the points are 0, 200, 300, 1800, 1900 and
                                        // 2100, giving dimensions of 200, 100, 1500, 100 and 200.
                                        // Segments of 1 or less are skipped.
                                        var stackedPoints = new List<double>();
                                        stackedPoints.Add(frameY);
                                        
                                        foreach (var yLocal in sortedYCoords)
                                        {
                                            double yAbs = leafY + yLocal;
                                            stackedPoints.Add(yAbs - 50);
                                            stackedPoints.Add(yAbs + 50);
                                        }
                                        
                                        stackedPoints.Add(frameY + frameHeight);
                                        
                                        // The hinge chain goes 90 outside the frame, on the side
                                        // opposite the height dimensions.
                                        double hingeDimX = isRightHandDXF ? frameX - 90 : frameX + frameWidth + 90;
                                        double hingeRefX = isRightHandDXF ? frameX : frameX + frameWidth;
                                        
                                        for (int k = 0; k < stackedPoints.Count - 1; k++)
                                        {
                                            double sY = stackedPoints[k];
                                            double eY = stackedPoints[k + 1];
                                            if (eY - sY > 1.0)
                                            {
                                                itemEnts.AddRange(CreateDxfVerticalDimension(hingeDimX, sY, eY, hingeRefX, (eY - sY).ToString("F0")));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        }

                        if (!isFrameOnly && item.HasVision)
                        {
                            // The vision defaults hold unless design_logic.json supplies positive
                            // values. A missing, unreadable or invalid file leaves all four
                            // defaults in place.
                            double visionMinPanelHeight = 1400.0;
                            double visionMinTop = 150.0;
                            double visionMinBottom = 150.0;
                            double visionMinSide = 150.0;
                            try
                            {
                                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                                string appDir = System.IO.Path.Combine(appData, "SmartDoorManagement");
                                string settingsPath = System.IO.Path.Combine(appDir, "design_logic.json");
                                if (System.IO.File.Exists(settingsPath))
                                {
                                    string json = System.IO.File.ReadAllText(settingsPath);
                                    var set = Newtonsoft.Json.JsonConvert.DeserializeObject<SdDesignLogicSettings>(json);
                                    if (set != null)
                                    {
                                        if (set.GlassPanelHeight > 0) visionMinPanelHeight = set.GlassPanelHeight;
                                        if (set.GlassMinMarginTop > 0) visionMinTop = set.GlassMinMarginTop;
                                        if (set.GlassMinMarginBottom > 0) visionMinBottom = set.GlassMinMarginBottom;
                                        if (set.GlassMinMarginSides > 0) visionMinSide = set.GlassMinMarginSides;
                                    }
                                }
                            }
                            catch { }

                            // Requested glass sizes below 100 are raised to 100 before the
                            // clearance check.
                            double itemVisW = Math.Max(100, item.VisW);
                            double itemVisH = Math.Max(100, item.VisH);
                            
                            bool isDoubleDoorVision = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool isHalfLeafVision = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool isMirroredDoorVision = isDoubleDoorVision || isHalfLeafVision;
                            
                            double activeLeafVisionH = visionMinPanelHeight;
                            double inactiveLeafVisionH = visionMinPanelHeight;
                            
                            // CheckGlassClearance decides whether the glass fits inside the
                            // margins, and it may change the panel height passed by ref. The
                            // inactive leaf is checked only for paired leaves with VisionQty
                            // "Double"; otherwise the && skips its check, and no glass is placed
                            // there.
                            bool activeFits = CheckGlassClearance(activeLeafWidth, leafHeight, itemVisW, itemVisH, ref activeLeafVisionH, visionMinTop, visionMinBottom, visionMinSide);
                            bool inactiveFits = isMirroredDoorVision && string.Equals(item.VisionQty, "Double", StringComparison.OrdinalIgnoreCase) && 
                                                CheckGlassClearance(inactiveLeafWidth, leafHeight, itemVisW, itemVisH, ref inactiveLeafVisionH, visionMinTop, visionMinBottom, visionMinSide);
                                                
                            if (activeFits)
                            {
                                var activeVisionEnts = GetVisionPanelEntities(
                                    item,
                                    activeLeafX, 
                                    leafY, 
                                    activeLeafWidth, 
                                    leafHeight, 
                                    activeLeafVisionH, 
                                    true, 
                                    isRightHandDXF,
                                    vpDim,
                                    vpName
                                );
                                itemEnts.AddRange(activeVisionEnts);
                            }
                            
                            if (inactiveFits)
                            {
                                // The inactive panel passes false and gets the opposite hand flag
                                // from the active panel.
                                var inactiveVisionEnts = GetVisionPanelEntities(
                                    item,
                                    inactiveLeafX, 
                                    leafY, 
                                    inactiveLeafWidth, 
                                    leafHeight, 
                                    inactiveLeafVisionH, 
                                    false, 
                                    !isRightHandDXF,
                                    vpDim,
                                    vpName
                                );
                                itemEnts.AddRange(inactiveVisionEnts);
                            }
                        }

                        // All item entities, including dimensions and labels, move by one offset
                        // so that the front view's left edge lands at sheetCenterX minus half the
                        // model width and its bottom edge at sheetCenterY. For a single leaf 1000
                        // wide, the left edge lands at 61111.241. With no front entities nothing
                        // is shifted.
                        if (frontEntities != null && frontEntities.Count > 0)
                        {
                            double minX = double.MaxValue, maxX = double.MinValue;
                            double minY = double.MaxValue, maxY = double.MinValue;
                            GetBoundingBox(frontEntities.ConvertAll(w => w.Entity), out minX, out maxX, out minY, out maxY);

                            // The paired centre is 6631.756 further right than the single one.
                            // Combined with pairedShift (-3684.715) in the final loop, this nets
                            // 2947.041, the same extra X that a paired sheet's main viewport
                            // centre gets. These constants therefore have to change together.
                            double sheetCenterX = isPairedLeaf ? 68242.997 : 61611.241;
                            double sheetCenterY = -9993.894;

                            double frontOffsetX = sheetCenterX - modelWidth / 2.0 - minX;
                            double frontOffsetY = sheetCenterY - minY;

                            foreach (var ent in itemEnts)
                            {
                                ShiftEntity(ent, frontOffsetX, frontOffsetY);
                            }
                        }
                    }
                    else
                    {
                        bool isDoubleDoorF = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isHalfLeafF = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool isMirroredDoorF = isDoubleDoorF || isHalfLeafF;
                        
                        // 1. FRONT ELEVATION
                        double sheetCenterX = isMirroredDoorF ? 68242.997 : 61611.241;
                        double sheetCenterY = -9993.894;

                        // No bounding box is used here, so the procedural views are placed
                        // relative to their own origin.
                        double frontOffsetX = sheetCenterX - modelWidth / 2.0;
                        double frontOffsetY = sheetCenterY;

                        var proceduralFront = GetProceduralDoorFrontEntities(item);
                        foreach (var ent in proceduralFront)
                        {
                            ShiftEntity(ent, frontOffsetX, frontOffsetY);
                            itemEnts.Add(ent);
                        }

                        // 2. SIDE ELEVATION
                        double sideOffsetX = frontOffsetX + modelWidth + 350.0;
                        double sideOffsetY = frontOffsetY;

                        var proceduralSide = GetProceduralDoorSideEntities(item);
                        foreach (var ent in proceduralSide)
                        {
                            ShiftEntity(ent, sideOffsetX, sideOffsetY);
                            itemEnts.Add(ent);
                        }

                        // 3. TOP ELEVATION
                        double topOffsetX = frontOffsetX;
                        double topOffsetY = frontOffsetY - 350.0;

                        var proceduralTop = GetProceduralDoorTopEntities(item);
                        foreach (var ent in proceduralTop)
                        {
                            ShiftEntity(ent, topOffsetX, topOffsetY);
                            itemEnts.Add(ent);
                        }
                    }

                    return itemEnts;
                }

                // Shared key normalisation for the template lookups below, matching the earlier
                // infill comparison.
                string NormalizeKey(string value)
                {
                    return (value ?? "").Replace(" ", "").Replace("-", "").ToLowerInvariant();
                }

                // Keys match when they are equal or when one contains the other, so "honeycomb"
                // matches "honeycombcore". An empty key matches only another empty key.
                bool KeysMatch(string templateKey, string itemKey)
                {
                    return string.Equals(templateKey, itemKey) || (!string.IsNullOrEmpty(templateKey) && !string.IsNullOrEmpty(itemKey) && (itemKey.Contains(templateKey) || templateKey.Contains(itemKey)));
                }

                // Uses the same swinging and sliding families as the jamb lookup. A type in
                // neither family needs a case-insensitive exact match.
                bool DoorTypesMatch(string templateType, string itemType)
                {
                    bool itemSwinging = string.IsNullOrEmpty(itemType) || itemType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || itemType.IndexOf("single", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool itemSliding = !string.IsNullOrEmpty(itemType) && itemType.IndexOf("slide", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (itemSwinging)
                        return string.IsNullOrEmpty(templateType) || templateType.IndexOf("swing", StringComparison.OrdinalIgnoreCase) >= 0 || templateType.IndexOf("single", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (itemSliding)
                        return !string.IsNullOrEmpty(templateType) && templateType.IndexOf("slide", StringComparison.OrdinalIgnoreCase) >= 0;
                    return string.Equals(templateType, itemType, StringComparison.OrdinalIgnoreCase);
                }

                // Builds every item once to learn whether it matched a trained model;
                // itemIsTrainedModelList then drives the viewport height stretch below.
                for (int i = 0; i < items.Count; i++)
                {
                    bool matched;
                    var itemFrontEnts = BuildItemEntities(i, out matched);
                    itemIsTrainedModelList[i] = matched;
                    itemTrainedFrontEntitiesList.Add(itemFrontEnts);
                }

                // Paper space entities (title block, viewports) for every sheet
                for (int sheet = 0; sheet < items.Count; sheet++)
                {
                    var sheetItem = items[sheet];
                    // Sheet 0 keeps the template owner 5055637, while later sheets are owned by
                    // their new block record; sheet 2, for example, by 8000020.
                    string sheetOwnerHandle = sheet != 0 ? (0x8000000 + sheet * 16).ToString("X") : "5055637";
                    bool sheetIsPaired = (!string.IsNullOrEmpty(sheetItem.LeafType) && sheetItem.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0)
                        || (!string.IsNullOrEmpty(sheetItem.LeafType) && sheetItem.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0);
                    double sheetHeight = Math.Max(1200, sheetItem.Height);
                    // heightExtra is how much taller the door is than its reference height, which
                    // is the matched model's SO height or otherwise 2400. For example, a height of
                    // 2700 against 2400 gives 300, and a height of 0 becomes 1200, giving -1200.
                    double heightExtra = itemIsTrainedModelList[sheet] ? sheetHeight - itemMatchedModelSoHeights[sheet] : sheetHeight - 2400;

                    foreach (var psLines in psEntities)
                    {
                        var lines = new List<string>(psLines);
                        // Copies for later sheets are cleaned and take a fresh handle from the
                        // shared counter, while sheet 0 keeps the template's handles. Only the
                        // first code 5 and the first code 330 are rewritten.
                        if (sheet > 0)
                        {
                            lines = CleanEntityLines(lines);
                            for (int k = 0; k < lines.Count; k += 2)
                            {
                                if (lines[k].Trim() == "5")
                                {
                                    lines[k + 1] = (globalHandleCounter++).ToString("X");
                                    break;
                                }
                            }
                        }
                        for (int k = 0; k < lines.Count; k += 2)
                        {
                            if (lines[k].Trim() == "330")
                            {
                                lines[k + 1] = sheetOwnerHandle;
                                break;
                            }
                        }

                        // Code 69 is the viewport ID and code 8 the layer; together they choose
                        // which viewport rule applies below.
                        string psType = lines[1].Trim();
                        string viewportIdText = "";
                        string psLayer = "";
                        for (int k = 0; k < lines.Count; k += 2)
                        {
                            if (lines[k].Trim() == "69")
                                viewportIdText = lines[k + 1].Trim();
                            else if (lines[k].Trim() == "8")
                                psLayer = lines[k + 1].Trim().ToUpperInvariant();
                        }

                        if (psType == "VIEWPORT")
                        {
                            int viewportId = 0;
                            int.TryParse(viewportIdText, out viewportId);
                            // On later sheets, viewports with an ID above 1 get status code 68 set
                            // to 0.
                            if (sheet > 0 && viewportId > 1)
                            {
                                for (int k = 0; k < lines.Count; k += 2)
                                {
                                    if (lines[k].Trim() == "68")
                                        lines[k + 1] = "0";
                                }
                            }

                            // A viewport counts as main when it sits on VP_MAIN or
                            // VP_DOOR_ELEVATION, or when it has ID 2 and is not on one of the four
                            // detail layers.
                            bool isMainViewport = psLayer == "VP_MAIN" || psLayer == "VP_DOOR_ELEVATION" ||
                                (viewportId == 2 && psLayer != "VP_DETAIL" && psLayer != "VP_VISION_DETAIL" && psLayer != "VP_FRAME_PROFILE" && psLayer != "VP_DOOR_SPECIFICATION");

                            // The ID 1 viewport of a later sheet gets the fixed handle 0x8002000 +
                            // sheet×16 (8002010 for sheet 1), which that sheet's LAYOUT object
                            // later lists under 331.
                            if (viewportId == 1 && sheet > 0)
                            {
                                string viewportHandle = (0x8002000 + sheet * 16).ToString("X");
                                for (int k = 0; k < lines.Count; k += 2)
                                {
                                    if (lines[k].Trim() == "5")
                                    {
                                        lines[k + 1] = viewportHandle;
                                        break;
                                    }
                                }
                            }
                            else if (isMainViewport)
                            {
                                // The main view is re-aimed at this sheet's door. X moves 10000
                                // per sheet to follow the geometry offset, and paired sheets add
                                // 2947.041. The height grows by heightExtra and the centre rises
                                // by half of it, so the bottom edge of the view stays put. For
                                // single sheet 1 with heightExtra 300, the centre is 71972.139,
                                // -8849.547 and the height 3635.629.
                                double baseViewX = 61972.139;
                                double baseViewY = -8999.547;
                                double baseViewHeight = sheetIsPaired ? 3866.663 : 3335.629;
                                double viewCenterX = baseViewX + (sheetIsPaired ? 2947.041 : 0) + sheet * 10000.0;
                                double viewCenterY = baseViewY + heightExtra / 2.0;
                                double viewHeight = baseViewHeight + heightExtra;

                                // These codes are removed from the viewport. The view centre
                                // (12/22) and height (45) are replaced, the view target (17/27) is
                                // reset to zero, and 72 is set to 0. Numbers are formatted with
                                // the invariant culture so that a comma decimal separator never
                                // reaches the file.
                                var droppedCodes = new HashSet<string> { "110", "120", "130", "111", "121", "131", "112", "122", "132", "79", "146", "170" };
                                var rebuilt = new List<string>();
                                for (int k = 0; k < lines.Count; k += 2)
                                {
                                    string code = lines[k].Trim();
                                    string value = lines[k + 1];
                                    if (droppedCodes.Contains(code)) continue;
                                    if (code == "12") value = viewCenterX.ToString("F3", CultureInfo.InvariantCulture);
                                    else if (code == "22") value = viewCenterY.ToString("F3", CultureInfo.InvariantCulture);
                                    else if (code == "17") value = "0.0";
                                    else if (code == "27") value = "0.0";
                                    else if (code == "45") value = viewHeight.ToString("F3", CultureInfo.InvariantCulture);
                                    else if (code == "72") value = "0";
                                    rebuilt.Add(lines[k]);
                                    rebuilt.Add(value);
                                }

                                // If the template lacked 17 or 27, they are appended as zero. The
                                // padded code form matches DXF's right-aligned code lines, and
                                // every reader in this method trims codes anyway.
                                bool has17 = false, has27 = false;
                                for (int k = 0; k < rebuilt.Count; k += 2)
                                {
                                    if (rebuilt[k].Trim() == "17") has17 = true;
                                    if (rebuilt[k].Trim() == "27") has27 = true;
                                }
                                if (!has17)
                                {
                                    rebuilt.Add("  17");
                                    rebuilt.Add("0.0");
                                }
                                if (!has27)
                                {
                                    rebuilt.Add("  27");
                                    rebuilt.Add("0.0");
                                }
                                lines = rebuilt;
                            }
                            else
                            {
                                // Detail viewports look up a matching template in the spec model
                                // and centre on its stored selection. When nothing applies, they
                                // fall back to a plain per-sheet X shift.
                                bool viewApplied = false;
                                if (specModel != null)
                                {
                                    string normItemInfill = NormalizeKey(sheetItem.CoreInfill);
                                    string normItemSkin = NormalizeKey(sheetItem.SkinType);

                                    if (psLayer == "VP_FRAME_PROFILE")
                                    {
                                        SdDoorModelDesign.SdFrameTemplateDesign frameTemplate = null;
                                        if (specModel.FrameTemplates != null)
                                        {
                                            // The frame template must first match door type,
                                            // infill and jamb width. The jamb width matches either
                                            // as the same text as the whole-millimetre value or
                                            // numerically within 1.5, so 100 matches "101".
                                            // Failing that, door type and infill alone are enough.
                                            frameTemplate = specModel.FrameTemplates.Find(t =>
                                                DoorTypesMatch(t.DoorType, sheetItem.DoorType) &&
                                                KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill) &&
                                                (string.Equals(t.FrameJambWidth, sheetItem.JambWidth.ToString("F0"), StringComparison.OrdinalIgnoreCase) ||
                                                 (double.TryParse(t.FrameJambWidth, out double templateJamb) && Math.Abs(templateJamb - sheetItem.JambWidth) < 1.5)));
                                            if (frameTemplate == null)
                                            {
                                                frameTemplate = specModel.FrameTemplates.Find(t =>
                                                    DoorTypesMatch(t.DoorType, sheetItem.DoorType) &&
                                                    KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill));
                                            }
                                        }
                                        if (frameTemplate != null && frameTemplate.Selection != null && frameTemplate.Selection.IsSelected)
                                        {
                                            // The view height leaves room around the selection:
                                            // max(h + 20, 1.25h − 100). For h = 400 that is 420,
                                            // for h = 1000 it is 1150, and the two formulas meet
                                            // at h = 480.
                                            double viewHeight = Math.Max(frameTemplate.Selection.Height + 20, frameTemplate.Selection.Height * 1.25 - 100);
                                            ApplyViewportCoords(ref lines, frameTemplate.Selection.CenterX, frameTemplate.Selection.CenterY, viewHeight);
                                            viewApplied = true;
                                        }
                                    }
                                    else if (psLayer == "VP_VISION_DETAIL")
                                    {
                                        SdDoorModelDesign.SdVisionTemplateDesign visionTemplate = null;
                                        if (specModel.VisionTemplates != null)
                                        {
                                            string normItemVision = NormalizeKey(sheetItem.VisionType);
                                            visionTemplate = specModel.VisionTemplates.Find(t => {
                                                string normGlass = NormalizeKey(t.GlassPanelType);
                                                bool visionMatches;
                                                // The glass type matches on equality, when an empty
                                                // item type meets "frametype", or when the item type
                                                // contains the template's type. A template with an
                                                // empty glass type therefore matches every item
                                                // vision type. The fallback search drops the glass
                                                // check.
                                                if (string.Equals(normGlass, normItemVision) || (string.IsNullOrEmpty(normItemVision) && string.Equals(normGlass, "frametype")))
                                                    visionMatches = true;
                                                else if (!string.IsNullOrEmpty(normItemVision))
                                                    visionMatches = normItemVision.Contains(normGlass);
                                                else
                                                    visionMatches = false;
                                                return KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill) && KeysMatch(NormalizeKey(t.DoorSkinType), normItemSkin) && visionMatches;
                                            });
                                            if (visionTemplate == null)
                                            {
                                                visionTemplate = specModel.VisionTemplates.Find(t =>
                                                    KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill) &&
                                                    KeysMatch(NormalizeKey(t.DoorSkinType), normItemSkin));
                                            }
                                        }
                                        if (visionTemplate != null && visionTemplate.Selection != null && visionTemplate.Selection.IsSelected)
                                        {
                                            double viewHeight = Math.Max(visionTemplate.Selection.Height + 20, visionTemplate.Selection.Height * 1.25 - 100);
                                            ApplyViewportCoords(ref lines, visionTemplate.Selection.CenterX, visionTemplate.Selection.CenterY, viewHeight);
                                            viewApplied = true;
                                        }
                                    }
                                    else if (psLayer == "VP_DOOR_SPECIFICATION")
                                    {
                                        SdDoorModelDesign.SdDoorTemplateDesign doorTemplate = null;
                                        if (specModel.DoorTemplates != null)
                                        {
                                            // Door templates must first match type, infill and
                                            // skin, and then type and infill only; the view height
                                            // uses the same formula as the frame profile.
                                            doorTemplate = specModel.DoorTemplates.Find(t =>
                                                DoorTypesMatch(t.DoorType, sheetItem.DoorType) &&
                                                KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill) &&
                                                KeysMatch(NormalizeKey(t.DoorSkinType), normItemSkin));
                                            if (doorTemplate == null)
                                            {
                                                doorTemplate = specModel.DoorTemplates.Find(t =>
                                                    DoorTypesMatch(t.DoorType, sheetItem.DoorType) &&
                                                    KeysMatch(NormalizeKey(t.CoreInfill), normItemInfill));
                                            }
                                        }
                                        if (doorTemplate != null && doorTemplate.Selection != null && doorTemplate.Selection.IsSelected)
                                        {
                                            double viewHeight = Math.Max(doorTemplate.Selection.Height + 20, doorTemplate.Selection.Height * 1.25 - 100);
                                            ApplyViewportCoords(ref lines, doorTemplate.Selection.CenterX, doorTemplate.Selection.CenterY, viewHeight);
                                            viewApplied = true;
                                        }
                                    }
                                }

                                // Without a template, only the X centre moves by 10000 per sheet,
                                // while the Y centre and height stay as in the template. A
                                // non-numeric code 12 value throws a FormatException here.
                                if (!viewApplied)
                                {
                                    for (int k = 0; k < lines.Count; k += 2)
                                    {
                                        if (lines[k].Trim() == "12")
                                        {
                                            double viewX = Convert.ToDouble(lines[k + 1], CultureInfo.InvariantCulture);
                                            lines[k + 1] = (viewX + sheet * 10000.0).ToString("F3", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                            }
                        }
                        else if (psType == "TEXT" || psType == "MTEXT")
                        {
                            for (int k = 0; k < lines.Count; k += 2)
                            {
                                if (lines[k].Trim() == "1")
                                {
                                    string rawText = lines[k + 1];
                                    // Title text is filled from this sheet's item, and the drawing
                                    // number gets a sheet suffix: sdNo "SD-07" on the third sheet
                                    // becomes "SD-07-3".
                                    string sheetNo = sdNo + "-" + (sheet + 1);
                                    lines[k + 1] = ReplacePlaceholders(rawText, sheetItem, clientName, projectName, sdDate, sheetNo, address, projectCode, companyName);
                                }
                            }
                        }

                        // Sheet 0's entities go into the ENTITIES section with the template's
                        // paper space. Later sheets' entities are held back to become the bodies
                        // of their own paper-space blocks.
                        if (sheet == 0)
                        {
                            clonedEntities.AddRange(lines);
                        }
                        else
                        {
                            if (!viewportPaperSpaceEntitiesPerIndex.ContainsKey(sheet))
                            {
                                viewportPaperSpaceEntitiesPerIndex[sheet] = new List<string>();
                            }
                            viewportPaperSpaceEntitiesPerIndex[sheet].AddRange(lines);
                        }
                    }
                }

                if (blocksPart != null && endSecIdx != -1)
                {
                    List<string> extraBlocks = new List<string>();
                    // One BLOCK/ENDBLK pair is added per extra sheet, owned by its block record.
                    // Code 67 = 1 marks it as paper space. For sheet 1 the handles are 8003010 and
                    // 8004010 and the name is *Paper_Space0, matching the record added to the
                    // table.
                    for (int i = 1; i < items.Count; i++)
                    {
                        string blockHandle = (0x8000000 + i * 16).ToString("X");
                        string beginBlkHandle = (0x8003000 + i * 16).ToString("X");
                        string endBlkHandle = (0x8004000 + i * 16).ToString("X");
                        string paperSpaceName = "*Paper_Space" + (i - 1);
                        
                        extraBlocks.Add("0");
                        extraBlocks.Add("BLOCK");
                        extraBlocks.Add("5");
                        extraBlocks.Add(beginBlkHandle);
                        extraBlocks.Add("330");
                        extraBlocks.Add(blockHandle);
                        extraBlocks.Add("100");
                        extraBlocks.Add("AcDbEntity");
                        extraBlocks.Add("67");
                        extraBlocks.Add("1");
                        extraBlocks.Add("8");
                        extraBlocks.Add("0");
                        extraBlocks.Add("100");
                        extraBlocks.Add("AcDbBlockBegin");
                        extraBlocks.Add("2");
                        extraBlocks.Add(paperSpaceName);
                        extraBlocks.Add("70");
                        extraBlocks.Add("0");
                        extraBlocks.Add("10");
                        extraBlocks.Add("0.0");
                        extraBlocks.Add("20");
                        extraBlocks.Add("0.0");
                        extraBlocks.Add("30");
                        extraBlocks.Add("0.0");
                        extraBlocks.Add("3");
                        extraBlocks.Add(paperSpaceName);
                        extraBlocks.Add("1");
                        extraBlocks.Add(""); // Empty XRef path here
                        
                        if (viewportPaperSpaceEntitiesPerIndex.ContainsKey(i))
                        {
                            extraBlocks.AddRange(viewportPaperSpaceEntitiesPerIndex[i]);
                        }

                        extraBlocks.Add("0");
                        extraBlocks.Add("ENDBLK");
                        extraBlocks.Add("5");
                        extraBlocks.Add(endBlkHandle);
                        extraBlocks.Add("330");
                        extraBlocks.Add(blockHandle);
                        extraBlocks.Add("100");
                        extraBlocks.Add("AcDbEntity");
                        extraBlocks.Add("67");
                        extraBlocks.Add("1");
                        extraBlocks.Add("8");
                        extraBlocks.Add("0");
                        extraBlocks.Add("100");
                        extraBlocks.Add("AcDbBlockEnd");
                    }
                    // The blocks are inserted at the section's closing 0/ENDSEC.
                    blocksPart.Lines.InsertRange(endSecIdx, extraBlocks);
                }

                // The second pass writes the geometry. BuildItemEntities runs again for each item,
                // and its result is written with that sheet's X offset.
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    bool isModelMatched;
                    var itemFrontEnts = BuildItemEntities(i, out isModelMatched);

                    // Template model-space entities are added only once, with the first sheet. The
                    // last argument tells the adjuster whether the first item fell back to
                    // procedural geometry.
                    if (i == 0)
                    {
                        foreach (var msEntity in modelSpaceEntities)
                        {
                            var adjusted = AdjustModelSpaceEntityForSheet(
                                msEntity,
                                item,
                                0,
                                itemMatchedModels[i],
                                ref globalHandleCounter,
                                !isModelMatched
                            );
                            if (adjusted != null)
                            {
                                clonedEntities.AddRange(adjusted);
                            }
                        }
                    }

                    bool isDoubleDoor = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool isPairedDoor = (isDoubleDoor || (!string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0));
                    // Each sheet's geometry sits 10000 further along X, the same step the main
                    // viewport centres use, and paired doors move left by pairedShift. For
                    // example, a paired door on sheet 2 is offset by 16315.285.
                    double pairedShift = -3684.715000000004;
                    double viewportOffsetX = (isPairedDoor ? pairedShift : 0.0) + (i * 10000.0);
                    double viewportOffsetY = 0;

                    StringBuilder layoutSb = new StringBuilder();
                    WriteDynamicDoorModel(layoutSb, itemFrontEnts, ref globalHandleCounter, viewportOffsetX, viewportOffsetY, colorFrame, colorLeaf, colorHardware, colorGlass, colorGround, colorDim, colorText, colorWall);
                    
                    // WriteDynamicDoorModel produces DXF text with line breaks, which is split
                    // back into lines so it fits the line lists used everywhere else.
                    using (var lsr = new StringReader(layoutSb.ToString()))
                    {
                        string line;
                        while ((line = lsr.ReadLine()) != null)
                        {
                            clonedEntities.Add(line);
                        }
                    }
                }

                // The rebuilt section holds, in order: the entities copied once, sheet 0's
                // paper-space entities, the template model-space entities, and then each sheet's
                // generated geometry.
                entitiesPart.Lines.Clear();
                entitiesPart.Lines.Add("0");
                entitiesPart.Lines.Add("SECTION");
                entitiesPart.Lines.Add("2");
                entitiesPart.Lines.Add("ENTITIES");
                entitiesPart.Lines.AddRange(clonedEntities);
                entitiesPart.Lines.Add("0");
                entitiesPart.Lines.Add("ENDSEC");
            }

            DxfPart objectsPart = parts.Find(p => p.SectionName == "OBJECTS");
            if (objectsPart != null)
            {
                string layoutDictHandle = "1A"; // Default fallback
                
                // The ACAD_LAYOUT entry of the root dictionary points at the layout dictionary
                for (int i = 0; i < objectsPart.Lines.Count - 3; i++)
                {
                    // The entry name is followed by code 350 and then the dictionary handle, hence
                    // i + 3.
                    if (objectsPart.Lines[i].Trim() == "3" && objectsPart.Lines[i + 1].Trim().ToUpperInvariant() == "ACAD_LAYOUT")
                    {
                        layoutDictHandle = objectsPart.Lines[i + 3].Trim().ToUpperInvariant();
                        break;
                    }
                }

                // Objects are split into code/value groups the same way as the entities were,
                // skipping the section markers.
                var objLines = new List<string>();
                var objects = new List<List<string>>();
                int o = 0;
                while (o < objectsPart.Lines.Count)
                {
                    if (objectsPart.Lines[o].Trim() == "0" && o + 1 < objectsPart.Lines.Count)
                    {
                        if (objectsPart.Lines[o + 1].Trim() == "SECTION" || objectsPart.Lines[o + 1].Trim() == "ENDSEC")
                        {
                            o += 2;
                            continue;
                        }
                    }
                    if (objectsPart.Lines[o].Trim() == "0")
                    {
                        var objGroup = new List<string>();
                        objGroup.Add(objectsPart.Lines[o]);
                        objGroup.Add(objectsPart.Lines[o + 1]);
                        o += 2;
                        while (o < objectsPart.Lines.Count)
                        {
                            if (objectsPart.Lines[o].Trim() == "0") break;
                            objGroup.Add(objectsPart.Lines[o]);
                            objGroup.Add(objectsPart.Lines[o + 1]);
                            o += 2;
                        }
                        objects.Add(objGroup);
                    }
                    else
                    {
                        o++;
                    }
                }

                foreach (var obj in objects)
                {
                    // Objects are matched by handle and type. Only the layout dictionary and the
                    // LAYOUT with handle 505631A are changed; every other object is copied
                    // unchanged.
                    string objType = obj[1].Trim();
                    string objHandle = "";
                    for (int k = 0; k < obj.Count; k += 2)
                    {
                        if (obj[k].Trim() == "5")
                        {
                            objHandle = obj[k + 1].Trim().ToUpperInvariant();
                            break;
                        }
                    }

                    if (objHandle == layoutDictHandle && objType == "DICTIONARY")
                    {
                        // Rename the template layout and register one layout per sheet
                        var dictLines = new List<string>();
                        int k = 0;
                        while (k < obj.Count)
                        {
                            string code = obj[k].Trim();
                            // Values are written back trimmed.
                            string value = obj[k + 1].Trim();
                            // The entry named D5 is replaced by Shop_Drawing_1, pointing at
                            // 505631A, followed by one entry per extra sheet pointing at its
                            // 0x8001000-series handle. That is the same handle each new block
                            // record lists under 340. k += 4 skips the old name and its 350 pair,
                            // so the D5 entry is not kept.
                            if (code == "3" && value == "D5")
                            {
                                dictLines.Add("3");
                                dictLines.Add("Shop_Drawing_1");
                                dictLines.Add("350");
                                dictLines.Add("505631A");
                                for (int sheetIdx = 1; sheetIdx < items.Count; sheetIdx++)
                                {
                                    string layoutHandle = (0x8001000 + sheetIdx * 16).ToString("X");
                                    dictLines.Add("3");
                                    dictLines.Add("Shop_Drawing_" + (sheetIdx + 1));
                                    dictLines.Add("350");
                                    dictLines.Add(layoutHandle);
                                }
                                k += 4;
                            }
                            else
                            {
                                dictLines.Add(code);
                                dictLines.Add(value);
                                k += 2;
                            }
                        }
                        objLines.AddRange(dictLines);
                    }
                    else if (objHandle == "505631A" && objType == "LAYOUT")
                    {
                        // The template layout is renamed Shop_Drawing_1 and given tab order 1
                        // through code 71; its per-sheet copies follow directly after it.
                        var firstLayout = new List<string>(obj);
                        for (int k = 0; k < firstLayout.Count; k += 2)
                        {
                            string code = firstLayout[k].Trim();
                            if (code == "1" && firstLayout[k + 1].Trim() == "D5")
                                firstLayout[k + 1] = "Shop_Drawing_1";
                            else if (code == "71")
                                firstLayout[k + 1] = "1";
                        }
                        objLines.AddRange(firstLayout);

                        for (int sheetIdx = 1; sheetIdx < items.Count; sheetIdx++)
                        {
                            string recordHandle = (0x8000000 + sheetIdx * 16).ToString("X");
                            string layoutHandle = (0x8001000 + sheetIdx * 16).ToString("X");
                            string viewportHandle = (0x8002000 + sheetIdx * 16).ToString("X");
                            string layoutName = "Shop_Drawing_" + (sheetIdx + 1);
                            // Each copy starts from the cleaned template layout. For sheetIdx 1 it
                            // gets handle 8001010 with a reactor group pointing back at the layout
                            // dictionary, the name Shop_Drawing_2, tab order 2, block record
                            // 8000010 and viewport 8002010.
                            var cleaned = CleanEntityLines(obj);
                            var layoutLines = new List<string>();
                            for (int k = 0; k < cleaned.Count; k += 2)
                            {
                                string code = cleaned[k].Trim();
                                string value = cleaned[k + 1].Trim();
                                if (code == "5")
                                {
                                    layoutLines.Add("5");
                                    layoutLines.Add(layoutHandle);
                                    layoutLines.Add("102");
                                    layoutLines.Add("{ACAD_REACTORS");
                                    layoutLines.Add("330");
                                    layoutLines.Add(layoutDictHandle);
                                    layoutLines.Add("102");
                                    layoutLines.Add("}");
                                }
                                else if (code == "1" && (value == "D5" || value == "Shop_Drawing_1"))
                                {
                                    layoutLines.Add("1");
                                    layoutLines.Add(layoutName);
                                }
                                else if (code == "71")
                                {
                                    layoutLines.Add("71");
                                    layoutLines.Add((sheetIdx + 1).ToString());
                                }
                                else if (code == "330" && value == "5055637")
                                {
                                    layoutLines.Add("330");
                                    layoutLines.Add(recordHandle);
                                }
                                else if (code == "331" && value == "505563B")
                                {
                                    layoutLines.Add("331");
                                    layoutLines.Add(viewportHandle);
                                }
                                else
                                {
                                    layoutLines.Add(code);
                                    layoutLines.Add(value);
                                }
                            }
                            objLines.AddRange(layoutLines);
                        }
                    }
                    else
                    {
                        objLines.AddRange(obj);
                    }
                }

                // The section is rebuilt from objLines between fresh SECTION and ENDSEC markers.
                objectsPart.Lines.Clear();
                objectsPart.Lines.Add("0");
                objectsPart.Lines.Add("SECTION");
                objectsPart.Lines.Add("2");
                objectsPart.Lines.Add("OBJECTS");
                objectsPart.Lines.AddRange(objLines);
                objectsPart.Lines.Add("0");
                objectsPart.Lines.Add("ENDSEC");
            }

            // Parts are written in template order, including the unnamed leading and trailing
            // parts, so the EOF marker stays last. AppendLine ends each line with
            // Environment.NewLine.
            StringBuilder finalSb = new StringBuilder();
            foreach (var p in parts)
            {
                foreach (var line in p.Lines)
                {
                    finalSb.AppendLine(line);
                }
            }

            // The file is overwritten in one write, and a failure while writing the debug log
            // never fails the export.
            File.WriteAllText(filePath, finalSb.ToString());
            try { WriteDxfDebugLog(filePath, items, finalSb.ToString()); } catch { }
        }
    }
}
