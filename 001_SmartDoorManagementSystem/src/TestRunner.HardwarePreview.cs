/*
 * Turns the hardware rows on the form and the stored design settings into one door preview, drawn
 * both on a WPF canvas and in a CAD viewport. Each complete row (category, brand, model, quantity)
 * is paired with the first selected "Hardware:" template part whose segments match it, and that
 * pairing becomes one HardwareModelDesign carrying that part's line and index selections. The
 * first Lock and Handle entries then pick their mounting heights from the hardware clearances, and
 * flush-bolt limits come from the same clearance list. Profile colours and labels are written into
 * static DoorDrawingHelper fields before drawing, and every later draw uses them. Both drawing
 * calls get the same values; for Double and Leaf & Half leaves the hinge count is halved by
 * integer division first (for example 7 becomes 3).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SmartDoorManagementSystem.Views;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// The size, type, vision and hardware arguments are passed unchanged to the two
        /// DoorDrawingHelper calls and to the fallback drawer, apart from the hinge count, which is
        /// adjusted for two-leaf doors.
        /// </summary>
        private void DrawCADLayoutCanvas(double w, double h, double j, double u, string doorType, string leafType, string handing,
                                     string infill, bool hasTransom, string transomType, double transomH, bool hasVision, string visionType, string visionQty, double visW, double visH,
                                     int hingeQty, bool drawHinges, bool drawHandle, bool drawLock,
                                     bool drawCloser, bool drawFlushBolt, double activeLeafW, double inactiveLeafW, double frameThk, bool isLeafOnly, bool isFrameOnly)
        {
            // With no canvas the method stops before any work, so the CAD viewport is not
            // refreshed either.
            if (doorCanvas == null) return;

            // The canvas size is set to the same fixed values on every call; the boundary
            // rectangle added later is sized to sit 5 units inside it on each side.
            doorCanvas.Width = 750;
            doorCanvas.Height = 950;

            // Missing combo boxes or empty selections fall back to fixed text values, so the
            // drawing helpers always get a bottom type and a skin type.
            string bottomType = cbBottomType != null && cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut";
            string skinType = cbSkinType != null && cbSkinType.SelectedItem != null ? cbSkinType.SelectedItem.ToString() : "Single skin";
            // Lock and handle heights take the design value only when it is positive and otherwise
            // use 1000. They may be replaced later by a height from the matching hardware
            // clearance.
            double lockDefaultHeight = designLogic != null && designLogic.LockDefaultHeight > 0 ? designLogic.LockDefaultHeight : 1000;
            double handleDefaultHeight = designLogic != null && designLogic.HandleDefaultHeight > 0 ? designLogic.HandleDefaultHeight : 1000;
            // Unlike the lock and handle heights, the hinge offsets and glass panel height take
            // the design value even when it is zero or negative; the fixed numbers apply only when
            // designLogic is null.
            double hingeTopOffset = designLogic != null ? designLogic.HingeTopOffset : 150;
            double hingeBottomOffset = designLogic != null ? designLogic.HingeBottomOffset : 250;
            double glassPanelHeight = designLogic != null ? designLogic.GlassPanelHeight : 1500;

            // Parse Flush Bolt Limits
            double boltHeight = 200;
            // The loop does not stop at the first match, so when several "Bolt Hardware" entries
            // are flush bolts, the last one in the list sets both values.
            double boltTopMaxHeight = 2100;
            if (designLogic != null && designLogic.HardwareClearances != null)
            {
                foreach (var limit in designLogic.HardwareClearances)
                {
                    if (limit.Category == "Bolt Hardware")
                    {
                        // Spaces are removed and case is ignored, so a type of "Flush Bolt" or
                        // "flushbolt" both match "FlushBolt". A null type becomes an empty string
                        // and never matches.
                        if ((limit.Type ?? "").Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase))
                        {
                            // Bolt height is copied as stored, even zero. The top limit falls back
                            // to 2100 when the stored limit is not positive.
                            boltHeight = limit.Height;
                            boltTopMaxHeight = limit.TopMaxHeight > 0 ? limit.TopMaxHeight : 2100;
                        }
                    }
                }
            }

            // Retrieve CAD custom selections from the persisted ShopDrawingModels to fully preserve user indices!
            int actualHingeQty = (string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase) || string.Equals(leafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase)) ? hingeQty / 2 : hingeQty;
            // Collects one entry for every hardware row that has a category, brand and model, in
            // row order, whether or not a CAD template matched it. Both drawing calls receive this
            // list.
            List<HardwareModelDesign> sdHardwareModels = new List<HardwareModelDesign>();

            // The log is built on every call, whatever the outcome. It records each row, each
            // template part it is checked against, and each segment comparison, so a failed match
            // can be traced afterwards.
            var debugLog = new StringBuilder();
            debugLog.AppendLine("=== DrawCADLayoutCanvas Debug Log ===");
            debugLog.AppendLine("Timestamp: " + DateTime.Now.ToString("o"));
            debugLog.AppendLine("designLogic is null? " + (designLogic == null));
            if (designLogic != null)
            {
                debugLog.AppendLine("ShopDrawingModels count: " + (designLogic.ShopDrawingModels == null ? "null" : designLogic.ShopDrawingModels.Count.ToString()));
            }
            if (panelHardwareRows != null)
            {
                debugLog.AppendLine("panelHardwareRows Children count: " + panelHardwareRows.Children.Count);
            }

            if (panelHardwareRows != null && designLogic != null && designLogic.ShopDrawingModels != null)
            {
                // The counter goes up for every child, Grids or not, so the logged row number is
                // the child's position counted from 1.
                int rowIdx = 0;
                foreach (UIElement child in panelHardwareRows.Children)
                {
                    rowIdx++;
                    Grid grid = child as Grid;
                    if (grid == null)
                    {
                        debugLog.AppendLine(string.Format("Row {0}: child is not Grid", rowIdx));
                        continue;
                    }

                    string cat = null;
                    string brand = null;
                    string model = null;
                    // Quantity stays 1 when the row has no text box in column 5. When that box
                    // holds text that is not a whole number, int.TryParse sets qty to 0, not 1.
                    int qty = 1;

                    foreach (var ctrl in grid.Children)
                    {
                        ComboBox cb = ctrl as ComboBox;
                        TextBox tb = ctrl as TextBox;
                        if (cb != null)
                        {
                            // Fields are found by grid column, not by order or name: column 1
                            // holds the category, 3 the brand, 4 the model and 5 the quantity box.
                            // Changing the row layout changes what is read here.
                            int col = Grid.GetColumn(cb);
                            if (col == 1) cat = cb.SelectedItem != null ? GetSelectedModelName(cb.SelectedItem) : null;
                            else if (col == 3) brand = cb.SelectedItem != null ? GetSelectedModelName(cb.SelectedItem) : null;
                            else if (col == 4) model = cb.SelectedItem != null ? GetSelectedModelName(cb.SelectedItem) : null;
                        }
                        else if (tb != null)
                        {
                            int col = Grid.GetColumn(tb);
                            if (col == 5) int.TryParse(tb.Text, out qty);
                        }
                    }

                    debugLog.AppendLine(string.Format("Row {0}: Selected Cat={1}, Brand={2}, Model={3}", rowIdx, cat, brand, model));

                    // Rows missing any one of category, brand or model are skipped completely and
                    // add nothing to sdHardwareModels.
                    if (!string.IsNullOrEmpty(cat) && !string.IsNullOrEmpty(brand) && !string.IsNullOrEmpty(model))
                    {
                        string hwType = "";
                        // The type is the first hardware item whose category, brand and model all
                        // match the row, ignoring case. With no database, or no such item, hwType
                        // stays empty, and an empty type matches only an "All" or empty type
                        // segment below.
                        if (db != null && db.HardwareItems != null)
                        {
                            var hw = db.HardwareItems.FirstOrDefault(itemHw => 
                                string.Equals(itemHw.Category, cat, StringComparison.OrdinalIgnoreCase) &&
                                string.Equals(itemHw.Brand, brand, StringComparison.OrdinalIgnoreCase) &&
                                string.Equals(itemHw.Model, model, StringComparison.OrdinalIgnoreCase));
                            if (hw != null) hwType = hw.Type ?? "";
                        }
                        debugLog.AppendLine(string.Format("  Resolved Type={0} from db.HardwareItems", hwType));
                        
                        HardwareModelDesign matchedSdModel = null;
                        // First pass, the strict match. Templates are scanned in list order and
                        // only those with DoorLeafType "Hardware" count, so when two templates
                        // could match the row, the earlier one wins.
                        foreach (var sdModel in designLogic.ShopDrawingModels)
                        {
                            if (sdModel != null && string.Equals(sdModel.DoorLeafType, "Hardware", StringComparison.OrdinalIgnoreCase))
                            {
                                debugLog.AppendLine(string.Format("  Checking sdModel ID={0}, Name={1}, CustomParts count={2}", sdModel.Id, sdModel.ModelName, sdModel.CustomParts == null ? "null" : sdModel.CustomParts.Count.ToString()));
                                if (sdModel.CustomParts != null)
                                {
                                    foreach (var part in sdModel.CustomParts)
                                    {
                                        if (part != null)
                                        {
                                            debugLog.AppendLine(string.Format("    CustomPart Name={0}, IsSelected={1}", part.PartName, part.SelectionInfo != null ? part.SelectionInfo.IsSelected.ToString() : "null"));
                                            // Only parts marked as selected are checked, and their
                                            // part name must start with "Hardware:" (any case).
                                            // Part names without that prefix are skipped.
                                            if (part.SelectionInfo != null && part.SelectionInfo.IsSelected)
                                            {
                                                string pName = part.PartName ?? "";
                                                // Parse pattern "Hardware:Cat|Type|Brand|Model" at the start of pName
                                                if (pName.StartsWith("Hardware:", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // The text after the prefix is split on '|' into
                                                    // Category|Type|Brand|Model. Segments are trimmed
                                                    // one by one when compared. The brand segment at
                                                    // index 2 is never compared, so brand plays no part
                                                    // in choosing a template.
                                                    string val = pName.Substring("Hardware:".Length).Trim();
                                                    string[] parts2 = val.Split('|');
                                                    debugLog.AppendLine(string.Format("      Parsed segments count={0}", parts2.Length));
                                                    bool exactMatch = false;
                                                    // Missing trailing segments count as matches. "Lock"
                                                    // alone matches any lock row, and "Lock|Mortise"
                                                    // matches any lock of type Mortise whatever its
                                                    // model.
                                                    if (parts2.Length >= 1)
                                                    {
                                                        string catSegment = parts2[0].Trim();
                                                        bool catMatch = string.Equals(catSegment, cat, StringComparison.OrdinalIgnoreCase);
                                                        debugLog.AppendLine(string.Format("      catSegment={0} vs SelectedCat={1} -> Match={2}", catSegment, cat, catMatch));
                                                        if (catMatch)
                                                        {
                                                            bool typeMatch = true;
                                                            if (parts2.Length >= 2)
                                                            {
                                                                string typeSegment = parts2[1].Trim();
                                                                // "All" is a wildcard for the type. For example,
                                                                // "Lock|All|B|M1" matches a Lock row of any type but
                                                                // only model M1, while "Lock|All|B|All" matches
                                                                // every Lock row.
                                                                typeMatch = string.Equals(typeSegment, "All", StringComparison.OrdinalIgnoreCase) || string.Equals(typeSegment, hwType, StringComparison.OrdinalIgnoreCase);
                                                                debugLog.AppendLine(string.Format("      typeSeg={0} vs hwType={1} -> Match={2}", typeSegment, hwType, typeMatch));
                                                            }
 
                                                            bool modelMatch = true;
                                                            if (parts2.Length >= 4)
                                                            {
                                                                string modelSegment = parts2[3].Trim();
                                                                modelMatch = string.Equals(modelSegment, "All", StringComparison.OrdinalIgnoreCase) || string.Equals(modelSegment, model, StringComparison.OrdinalIgnoreCase);
                                                                debugLog.AppendLine(string.Format("      modelSeg={0} vs model={1} -> Match={2}", modelSegment, model, modelMatch));
                                                            }
 
                                                            // A strict match needs category, type and model all
                                                            // to agree. If only the model differs, this pass
                                                            // fails and the fallback pass below can still take
                                                            // the template.
                                                            if (typeMatch)
                                                            {
                                                                if (modelMatch)
                                                                {
                                                                    exactMatch = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (exactMatch)
                                                    {
                                                        debugLog.AppendLine("      >>> MATCH SUCCESSFUL!");
                                                        // Id and DwgFilePath come from the template, while
                                                        // category, type, brand, model and quantity come
                                                        // from the form row. The entry therefore describes
                                                        // the chosen hardware, drawn with the template's CAD
                                                        // file.
                                                        matchedSdModel = new HardwareModelDesign
                                                        {
                                                            Id = sdModel.Id,
                                                            Category = cat,
                                                            Type = hwType,
                                                            Brand = brand,
                                                            ModelName = model,
                                                            DwgFilePath = sdModel.DwgFilePath,
                                                            Quantity = qty,
                                                            PartTrainings = new List<HardwarePartTraining>()
                                                        };
 
                                                        // The part's selection becomes a single trained
                                                        // part. The top bending indices become top cutouts
                                                        // and the side bending indices become bottom
                                                        // cutouts, and BottomSideLineIndex is always -1.
                                                        // Index lists that are present are assigned by
                                                        // reference, not copied; null lists become new empty
                                                        // lists.
                                                        HardwarePartTraining tr = new HardwarePartTraining
                                                        {
                                                            DoorPartName = part.PartName,
                                                            IsTrained = true,
                                                            TopDirectionLineIndex = part.SelectionInfo.TopDirectionLineIndex,
                                                            HingeOrLockSideLineIndex = part.SelectionInfo.SideDirectionLineIndex,
                                                            BottomSideLineIndex = -1,
                                                            SideViewLeafFaceLineIndex = part.SelectionInfo.SideViewLeafFaceLineIndex,
                                                            PartIndices = part.SelectionInfo.SelectedIndices != null ? part.SelectionInfo.SelectedIndices : new List<int>(),
                                                            TopCutoutIndices = part.SelectionInfo.TopBendingIndices != null ? part.SelectionInfo.TopBendingIndices : new List<int>(),
                                                            BottomCutoutIndices = part.SelectionInfo.SideBendingIndices != null ? part.SelectionInfo.SideBendingIndices : new List<int>()
                                                        };
                                                        matchedSdModel.PartTrainings.Add(tr);
                                                        // This break leaves the parts loop after the first
                                                        // match. The check after that loop then leaves the
                                                        // template loop, so the search stops at the first
                                                        // matching part.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (matchedSdModel != null) break;
                                }
                            }
                        }

                        // Fallback sweep: if exact match by category/type/brand/model failed, try matching by category and type only
                        if (matchedSdModel == null)
                        {
                            // Second pass, used only when the strict pass found nothing. It checks
                            // category and type only and ignores any model segment, so a template
                            // for another model of the same type can still supply the CAD file.
                            foreach (var sdModel in designLogic.ShopDrawingModels)
                            {
                                if (sdModel != null && string.Equals(sdModel.DoorLeafType, "Hardware", StringComparison.OrdinalIgnoreCase) && sdModel.CustomParts != null)
                                {
                                    foreach (var part in sdModel.CustomParts)
                                    {
                                        if (part != null && part.SelectionInfo != null && part.SelectionInfo.IsSelected)
                                        {
                                            string pName = part.PartName ?? "";
                                            if (pName.StartsWith("Hardware:", StringComparison.OrdinalIgnoreCase))
                                            {
                                                string val = pName.Substring("Hardware:".Length).Trim();
                                                string[] parts2 = val.Split('|');
                                                // This pass needs at least a type segment. A part
                                                // with only a category either matched in the strict
                                                // pass already or is never used.
                                                if (parts2.Length >= 2)
                                                {
                                                    string catSegment = parts2[0].Trim();
                                                    string typeSegment = parts2[1].Trim();
                                                    if (string.Equals(catSegment, cat, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        if (string.Equals(typeSegment, "All", StringComparison.OrdinalIgnoreCase) || string.Equals(typeSegment, hwType, StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            debugLog.AppendLine(string.Format("      >>> FALLBACK TYPE MATCH SUCCESSFUL! ({0} | {1})", catSegment, typeSegment));
                                                            // Builds the entry the same way as a strict match,
                                                            // so later code cannot tell which pass produced it.
                                                            // Only the debug log records it as a fallback match.
                                                            matchedSdModel = new HardwareModelDesign
                                                            {
                                                                Id = sdModel.Id,
                                                                Category = cat,
                                                                Type = hwType,
                                                                Brand = brand,
                                                                ModelName = model,
                                                                DwgFilePath = sdModel.DwgFilePath,
                                                                Quantity = qty,
                                                                PartTrainings = new List<HardwarePartTraining>()
                                                            };
 
                                                            HardwarePartTraining tr = new HardwarePartTraining
                                                            {
                                                                DoorPartName = part.PartName,
                                                                IsTrained = true,
                                                                TopDirectionLineIndex = part.SelectionInfo.TopDirectionLineIndex,
                                                                HingeOrLockSideLineIndex = part.SelectionInfo.SideDirectionLineIndex,
                                                                BottomSideLineIndex = -1,
                                                                SideViewLeafFaceLineIndex = part.SelectionInfo.SideViewLeafFaceLineIndex,
                                                                PartIndices = part.SelectionInfo.SelectedIndices != null ? part.SelectionInfo.SelectedIndices : new List<int>(),
                                                                TopCutoutIndices = part.SelectionInfo.TopBendingIndices != null ? part.SelectionInfo.TopBendingIndices : new List<int>(),
                                                                BottomCutoutIndices = part.SelectionInfo.SideBendingIndices != null ? part.SelectionInfo.SideBendingIndices : new List<int>()
                                                            };
                                                            matchedSdModel.PartTrainings.Add(tr);
                                                            // As in the strict pass, the search stops at the
                                                            // first match, through this break and the check
                                                            // after the parts loop.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (matchedSdModel != null) break;
                                }
                            }
                        }

                        // When no template matches, the row still gets an entry, with a new random
                        // Id, no DWG path and no trained parts. Quantity is still passed on, and
                        // the later Lock and Handle searches still find it by category.
                        if (matchedSdModel == null)
                        {
                            debugLog.AppendLine("  No matching CAD template found. Creating standard hardware model entry.");
                            matchedSdModel = new HardwareModelDesign
                            {
                                Id = Guid.NewGuid().ToString(),
                                Category = cat,
                                Type = hwType,
                                Brand = brand,
                                ModelName = model,
                                DwgFilePath = null,
                                Quantity = qty,
                                PartTrainings = new List<HardwarePartTraining>()
                            };
                        }
                        sdHardwareModels.Add(matchedSdModel);
                    }
                }
            }

            // =========================================================================
            // CALCULATE DYNAMIC Z-DATUMS (Lock & Handle) FROM SELECTED MODEL CLEARANCES
            // =========================================================================
            if (designLogic != null)
            {
                // Lock Default
                var lockCanvasModel = sdHardwareModels.Find(m => string.Equals(m.Category, "Lock", StringComparison.OrdinalIgnoreCase));
                if (lockCanvasModel != null && designLogic.HardwareClearances != null)
                {
                    var lc = DoorDrawingHelper.FindMatchingClearance(designLogic.HardwareClearances, "Lock", lockCanvasModel.Type, lockCanvasModel.ModelName);
                    if (lc != null && lc.Height > 0) lockDefaultHeight = lc.Height;
                    else if (designLogic.LockDefaultHeight > 0) lockDefaultHeight = designLogic.LockDefaultHeight;
                }
                else if (designLogic.LockDefaultHeight > 0) lockDefaultHeight = designLogic.LockDefaultHeight;

                // Handle Default
                var handleCanvasModel = sdHardwareModels.Find(m => string.Equals(m.Category, "Handle", StringComparison.OrdinalIgnoreCase));
                if (handleCanvasModel != null && designLogic.HardwareClearances != null)
                {
                    var hc = DoorDrawingHelper.FindMatchingClearance(designLogic.HardwareClearances, "Handle", handleCanvasModel.Type, handleCanvasModel.ModelName);
                    if (hc != null && hc.Height > 0) handleDefaultHeight = hc.Height;
                    else if (designLogic.HandleDefaultHeight > 0) handleDefaultHeight = designLogic.HandleDefaultHeight;
                }
                else if (designLogic.HandleDefaultHeight > 0) handleDefaultHeight = designLogic.HandleDefaultHeight;
            }

            // Any exception from writing the debug file is caught and ignored, so a missing folder
            // or a denied write never stops the drawing.
            try
            {
                File.WriteAllText(@"C:\Users\designer\Desktop\canvas_debug.txt", debugLog.ToString());
            }
            catch {}

            // These static helper fields are set only when a company profile exists. Without one,
            // the values from an earlier call, or the helper's own values, stay in place. A zero
            // or negative profile index falls back to a fixed default index.
            if (companyProfile != null)
            {
                DoorDrawingHelper.COL_FRAME = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorFrame > 0 ? companyProfile.CanvasColorFrame : 4);
                DoorDrawingHelper.COL_LEAF = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorLeaf > 0 ? companyProfile.CanvasColorLeaf : 7);
                DoorDrawingHelper.COL_HW = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorHardware > 0 ? companyProfile.CanvasColorHardware : 1);
                DoorDrawingHelper.COL_GLASS = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorGlass > 0 ? companyProfile.CanvasColorGlass : 4);
                DoorDrawingHelper.COL_DIM = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorDimension > 0 ? companyProfile.CanvasColorDimension : 2);
                DoorDrawingHelper.COL_FFL = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorGround > 0 ? companyProfile.CanvasColorGround : 3);
                // Dimension text and labels both take their colour from CanvasColorText, so they
                // always share one colour.
                DoorDrawingHelper.COL_DIMTEXT = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorText > 0 ? companyProfile.CanvasColorText : 7);
                DoorDrawingHelper.COL_LABEL = DoorDrawingHelper.GetColorFromIndex(companyProfile.CanvasColorText > 0 ? companyProfile.CanvasColorText : 7);

                // The profile's dimension and name settings for the door profile, hardware and
                // vision panels are copied as they are, with no defaults, into static fields the
                // drawing helpers read.
                DoorDrawingHelper.DoorProfileDim = companyProfile.SdDoorProfileDim;
                DoorDrawingHelper.DoorProfileName = companyProfile.SdDoorProfileName;
                DoorDrawingHelper.HardwaresDim = companyProfile.SdHardwaresDim;
                DoorDrawingHelper.HardwaresName = companyProfile.SdHardwaresName;
                DoorDrawingHelper.VisionPanelDim = companyProfile.SdVisionPanelDim;
                DoorDrawingHelper.VisionPanelName = companyProfile.SdVisionPanelName;
            }

            // Runs after the profile settings are applied and before either drawing call.
            SyncCanvasCheckboxesFromShopDrawing();

            // Glass thickness is 6 when nothing is selected. If the selected item is not a number,
            // double.TryParse sets it to 0.
            double visionThk = 6;
            if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null)
            {
                double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out visionThk);
            }

            // Draws onto doorCanvas using the computed heights, the bolt limits, the adjusted
            // hinge count and the matched hardware list. The viewport call below gets the same
            // argument list, so the canvas and CAD views agree.
            DoorDrawingHelper.DrawDetailedDoor(doorCanvas, leafType, w, h, u, infill, hasVision, visW, visH, visionType, handing, hasTransom, transomType, transomH,
                actualHingeQty, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, j, 40, bottomType, visionQty, lockDefaultHeight, handleDefaultHeight,
                hingeTopOffset, hingeBottomOffset, glassPanelHeight, boltHeight, boltTopMaxHeight, activeLeafW, inactiveLeafW, sdHardwareModels, designLogic, isLeafOnly, isFrameOnly,
                skinType, visionThk);

            // Draw an outer boundary frame rectangle around the actual drawing schedule!
            Rectangle schedBoundary = new Rectangle();
            // The boundary is added after the detailed drawing, so it sits above the door shapes
            // in the canvas's drawing order.
            schedBoundary.Width = 740;
            schedBoundary.Height = 940;
            schedBoundary.Stroke = new SolidColorBrush(Color.FromRgb(30, 30, 40));
            schedBoundary.StrokeThickness = 1;
            Canvas.SetLeft(schedBoundary, 5);
            Canvas.SetTop(schedBoundary, 5);
            doorCanvas.Children.Add(schedBoundary);

            // The count includes the boundary just added, so the fallback drawer runs only when
            // the canvas holds at most one other element after the detailed drawing.
            if (doorCanvas.Children.Count <= 2)
            {
                DrawFallbackCADLayoutCanvas(w, h, j, u, doorType, leafType, handing, infill, hasTransom, transomType, transomH, hasVision, visionType, visionQty, visW, visH,
                                            actualHingeQty, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, activeLeafW, inactiveLeafW, frameThk, isLeafOnly, isFrameOnly);
            }

            // The CAD scene is built from the same values as the canvas and does not depend on
            // whether the fallback drawer ran.
            if (cadDoorViewport != null)
            {
                CadDrawingScene doorScene = DoorDrawingHelper.GenerateDetailedDoorScene(leafType, w, h, u, infill, hasVision, visW, visH, visionType, handing, hasTransom, transomType, transomH,
                    actualHingeQty, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, j, 40, bottomType, visionQty, lockDefaultHeight, handleDefaultHeight,
                    hingeTopOffset, hingeBottomOffset, glassPanelHeight, boltHeight, boltTopMaxHeight, activeLeafW, inactiveLeafW, sdHardwareModels, designLogic, isLeafOnly, isFrameOnly,
                    skinType, visionThk);
                cadDoorViewport.SetScene(doorScene, false);
            }
        }
    }
}
