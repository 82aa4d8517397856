/*
 * Reads the hardware inventory and produces DXF geometry for door shop drawings: infill hatch
 * lines, leader-and-text labels for the side view, transom panels in the front and side views, and
 * per-sheet copies of template entities. Template entities arrive as raw DXF group-code/value line
 * pairs. AdjustModelSpaceEntityForSheet filters them by X zone, layer and trained selection,
 * stretches the coordinates that lie past fixed limits by the door's size difference, then offsets
 * them by sheet. The other helpers append DxfEntity objects to caller-owned lists. The one shared
 * state is the static inventory cache, which is filled once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Returns the cached list whenever the cache has been set, so the JSON file is read at
        /// most once per process.
        /// </summary>
        public static List<InventoryHardwareRow> LoadInventoryHardwareItems()
        {
            if (_inventoryCache != null) return _inventoryCache;
            
            // The cache is set to an empty list before the read is tried. A missing file, a null
            // database or list, or any exception therefore leaves that empty list cached and
            // returned on every later call.
            _inventoryCache = new List<InventoryHardwareRow>();
            
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string folderPath = System.IO.Path.Combine(appData, "SmartDoorManagement");
                string inventoryPath = System.IO.Path.Combine(folderPath, "inventory.json");
                
                // The path is the per-user roaming application-data folder plus
                // SmartDoorManagement\inventory.json.
                if (System.IO.File.Exists(inventoryPath))
                {
                    string json = System.IO.File.ReadAllText(inventoryPath);
                    var db = Newtonsoft.Json.JsonConvert.DeserializeObject<InventoryDatabase>(json);
                    if (db != null && db.HardwareItems != null)
                    {
                        foreach (var hw in db.HardwareItems)
                        {
                            // Both legacy closer category names are rewritten in place,
                            // case-insensitively, to "Door Closer", so callers only ever see the
                            // one category name.
                            if (string.Equals(hw.Category, "Closing Device", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(hw.Category, "Closers", StringComparison.OrdinalIgnoreCase))
                            {
                                hw.Category = "Door Closer";
                            }
                        }
                        // The deserialized list itself becomes the cache, and callers receive this
                        // same instance on every call.
                        _inventoryCache = db.HardwareItems;
                    }
                }
            }
            catch { }
            
            return _inventoryCache;
        }

        /// <summary>
        /// Builds LINE entities that hatch the box minX..maxX by minY..maxY, inset 1 unit on every
        /// side. Honeycomb draws a hexagon grid, rockwool draws a crossed 45-degree grid, and
        /// polystyrene draws single-direction 45-degree lines. When hasClipRange is set, any
        /// segment whose midpoint falls inside clipMin..clipMax is dropped, along Y when
        /// clipVertical is true and along X otherwise. This leaves a clear band across the hatch.
        /// </summary>
        private static List<DxfEntity> GetHatchingEntities(double minX, double maxX, double minY, double maxY, string infill, string layer, 
            bool hasClipRange, double clipMin, double clipMax, bool clipVertical)
        {
            List<DxfEntity> ents = new List<DxfEntity>();
            // A null or empty infill, or the word "None" in any case, gives an empty list.
            if (string.IsNullOrEmpty(infill) || string.Equals(infill, "None", StringComparison.OrdinalIgnoreCase)) return ents;

            double w = maxX - minX;
            double h = maxY - minY;
            // With a width or height of 2 or less, the 1-unit insets on both sides would leave no
            // room, so nothing is drawn.
            if (w <= 2.0 || h <= 2.0) return ents;

            // The checks are substring tests, tried in the order honeycomb, rockwool, polystyrene.
            // A name matching several takes the first branch, and any name containing "pu" takes
            // the polystyrene branch unless an earlier test matched.
            bool isHoneycomb = (infill.IndexOf("honey", StringComparison.OrdinalIgnoreCase) >= 0);
            bool isRockwool = (infill.IndexOf("rock", StringComparison.OrdinalIgnoreCase) >= 0);
            bool isPolystyrene = (infill.IndexOf("poly", StringComparison.OrdinalIgnoreCase) >= 0 || infill.IndexOf("pu", StringComparison.OrdinalIgnoreCase) >= 0);

            if (isHoneycomb)
            {
                // Flat-topped hexagons of radius 6 give a column pitch of 1.5r = 9 and a row pitch
                // of sqrt(3)r, about 10.392.
                double r = 6.0;
                double hexW = 1.5 * r;
                double hexH = Math.Sqrt(3.0) * r;
                // The loops run up to r past the inner edge, so centres just outside the 2-unit
                // inset still contribute the edges that lie inside.
                for (double cx = minX + 2.0; cx <= maxX - 2.0 + r; cx += hexW)
                {
                    // The column parity comes from the distance to minX. Column 0 is at cx =
                    // minX+2, where 2/9 rounds to 0. The next column is at minX+11, where 11/9
                    // rounds to 1.
                    int colIndex = (int)Math.Round((cx - minX) / hexW);
                    for (double cy = minY + 2.0; cy <= maxY - 2.0 + r; cy += hexH)
                    {
                        // Odd columns are shifted up by half a row, about 5.196, so the hexagons
                        // interlock.
                        double yOffset = (Math.Abs(colIndex) % 2 == 1) ? (hexH / 2.0) : 0.0;
                        double scy = cy + yOffset;

                        List<Point> pts = new List<Point>();
                        // The vertices are placed at 0, 60, …, 300 degrees around the centre, and
                        // edge k joins vertex k to vertex k+1, wrapping back to 0.
                        for (int s = 0; s < 6; s++)
                        {
                            double angleDeg = 60 * s;
                            double angleRad = angleDeg * Math.PI / 180.0;
                            pts.Add(new Point(cx + r * Math.Cos(angleRad), scy + r * Math.Sin(angleRad)));
                        }
                        for (int k = 0; k < 6; k++)
                        {
                            Point p1 = pts[k];
                            Point p2 = pts[(k + 1) % 6];
                            // An edge is kept only if both of its ends lie within the 1-unit
                            // inset. Border hexagons lose whole edges instead of being cut at the
                            // boundary.
                            if (p1.X >= minX + 1.0 && p1.X <= maxX - 1.0 && p1.Y >= minY + 1.0 && p1.Y <= maxY - 1.0 &&
                                p2.X >= minX + 1.0 && p2.X <= maxX - 1.0 && p2.Y >= minY + 1.0 && p2.Y <= maxY - 1.0)
                            {
                                if (hasClipRange)
                                {
                                    if (clipVertical)
                                    {
                                        double midY = (p1.Y + p2.Y) / 2.0;
                                        if (midY >= clipMin && midY <= clipMax) continue;
                                    }
                                    else
                                    {
                                        double midX = (p1.X + p2.X) / 2.0;
                                        if (midX >= clipMin && midX <= clipMax) continue;
                                    }
                                }
                                ents.Add(new DxfEntity { Type = "LINE", Layer = layer, Points = { p1, p2 } });
                            }
                        }
                    }
                }
            }
            else if (isRockwool)
            {
                // Rockwool hatch lines have 15-unit spacing in the intercept c. The first family
                // is the lines y = x + c.
                double s = 15.0;
                double innerMinX = minX + 1.0;
                double innerMaxX = maxX - 1.0;
                double innerMinY = minY + 1.0;
                double innerMaxY = maxY - 1.0;

                // The c range runs from the line through the bottom-right corner to the line
                // through the top-left corner, with one extra step of padding at each end. For an
                // inner box of 0..100 by 0..50, c runs from -115 to 65.
                double c_kMinVal = innerMinY - innerMaxX - s;
                double c_kMaxVal = innerMaxY - innerMinX + s;
                // Each line is tested against all four sides, and the crossings that lie within a
                // side (0.01 tolerance) are collected. For c = 0 in the 0..100 by 0..50 box, the
                // crossings are (0,0) from the left side, (0,0) again from y=min (dropped as a
                // duplicate) and (50,50) from y=max.
                for (double currentC = c_kMinVal; currentC <= c_kMaxVal; currentC += s)
                {
                    List<Point> tlPts = new List<Point>();
                    double leftYVal = innerMinX + currentC;
                    if (leftYVal >= innerMinY - 0.01 && leftYVal <= innerMaxY + 0.01) AddUniquePoint(tlPts, innerMinX, leftYVal);
                    double rightYVal = innerMaxX + currentC;
                    if (rightYVal >= innerMinY - 0.01 && rightYVal <= innerMaxY + 0.01) AddUniquePoint(tlPts, innerMaxX, rightYVal);
                    double topXVal = innerMinY - currentC;
                    if (topXVal >= innerMinX - 0.01 && topXVal <= innerMaxX + 0.01) AddUniquePoint(tlPts, topXVal, innerMinY);
                    double bottomXVal = innerMaxY - currentC;
                    if (bottomXVal >= innerMinX - 0.01 && bottomXVal <= innerMaxX + 0.01) AddUniquePoint(tlPts, bottomXVal, innerMaxY);

                    // Exactly two distinct crossings are needed to make a segment. A line that
                    // only touches a corner yields one point and is skipped.
                    if (tlPts.Count == 2)
                    {
                        Point p1 = tlPts[0];
                        Point p2 = tlPts[1];
                        bool isClipExcluded = false;
                        if (hasClipRange)
                        {
                            if (clipVertical)
                            {
                                double midVal = (p1.Y + p2.Y) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                            else
                            {
                                double midVal = (p1.X + p2.X) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                        }
                        if (!isClipExcluded)
                        {
                            ents.Add(new DxfEntity { Type = "LINE", Layer = layer, Points = { p1, p2 } });
                        }
                    }
                }

                // The second family is the lines y = -x + c. Its c range runs from the bottom-left
                // corner to the top-right corner, again with one step of padding, which crosses
                // the first family to form a grid.
                double c_k2MinVal = innerMinY + innerMinX - s;
                double c_k2MaxVal = innerMaxY + innerMaxX + s;
                for (double currentC = c_k2MinVal; currentC <= c_k2MaxVal; currentC += s)
                {
                    List<Point> brPts = new List<Point>();
                    double leftYVal2 = -innerMinX + currentC;
                    if (leftYVal2 >= innerMinY - 0.01 && leftYVal2 <= innerMaxY + 0.01) AddUniquePoint(brPts, innerMinX, leftYVal2);
                    double rightYVal2 = -innerMaxX + currentC;
                    if (rightYVal2 >= innerMinY - 0.01 && rightYVal2 <= innerMaxY + 0.01) AddUniquePoint(brPts, innerMaxX, rightYVal2);
                    double topXVal2 = currentC - innerMinY;
                    if (topXVal2 >= innerMinX - 0.01 && topXVal2 <= innerMaxX + 0.01) AddUniquePoint(brPts, topXVal2, innerMinY);
                    double bottomXVal2 = currentC - innerMaxY;
                    if (bottomXVal2 >= innerMinX - 0.01 && bottomXVal2 <= innerMaxX + 0.01) AddUniquePoint(brPts, bottomXVal2, innerMaxY);

                    if (brPts.Count == 2)
                    {
                        Point p1 = brPts[0];
                        Point p2 = brPts[1];
                        bool isClipExcluded = false;
                        if (hasClipRange)
                        {
                            if (clipVertical)
                            {
                                double midVal = (p1.Y + p2.Y) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                            else
                            {
                                double midVal = (p1.X + p2.X) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                        }
                        if (!isClipExcluded)
                        {
                            ents.Add(new DxfEntity { Type = "LINE", Layer = layer, Points = { p1, p2 } });
                        }
                    }
                }
            }
            else if (isPolystyrene)
            {
                // Polystyrene uses the same 15-unit y = x + c construction as the first rockwool
                // family, but draws only that one direction.
                double s = 15.0;
                double innerMinX = minX + 1.0;
                double innerMaxX = maxX - 1.0;
                double innerMinY = minY + 1.0;
                double innerMaxY = maxY - 1.0;

                double cMin = innerMinY - innerMaxX - s;
                double cMax = innerMaxY - innerMinX + s;
                for (double currentC = cMin; currentC <= cMax; currentC += s)
                {
                    List<Point> tlPts = new List<Point>();
                    double leftYVal = innerMinX + currentC;
                    if (leftYVal >= innerMinY - 0.01 && leftYVal <= innerMaxY + 0.01) AddUniquePoint(tlPts, innerMinX, leftYVal);
                    double rightYVal = innerMaxX + currentC;
                    if (rightYVal >= innerMinY - 0.01 && rightYVal <= innerMaxY + 0.01) AddUniquePoint(tlPts, innerMaxX, rightYVal);
                    double topXVal = innerMinY - currentC;
                    if (topXVal >= innerMinX - 0.01 && topXVal <= innerMaxX + 0.01) AddUniquePoint(tlPts, topXVal, innerMinY);
                    double bottomXVal = innerMaxY - currentC;
                    if (bottomXVal >= innerMinX - 0.01 && bottomXVal <= innerMaxX + 0.01) AddUniquePoint(tlPts, bottomXVal, innerMaxY);

                    if (tlPts.Count == 2)
                    {
                        Point p1 = tlPts[0];
                        Point p2 = tlPts[1];
                        bool isClipExcluded = false;
                        if (hasClipRange)
                        {
                            if (clipVertical)
                            {
                                double midVal = (p1.Y + p2.Y) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                            else
                            {
                                double midVal = (p1.X + p2.X) / 2.0;
                                if (midVal >= clipMin && midVal <= clipMax) isClipExcluded = true;
                            }
                        }
                        if (!isClipExcluded)
                        {
                            ents.Add(new DxfEntity { Type = "LINE", Layer = layer, Points = { p1, p2 } });
                        }
                    }
                }
            }

            return ents;
        }

        /// <summary>
        /// Adds (x, y) unless an existing point lies within 0.01 on both axes. A line that passes
        /// through a corner meets two sides at the same spot, and this keeps it from counting that
        /// crossing twice.
        /// </summary>
        private static void AddUniquePoint(List<Point> pts, double x, double y)
        {
            foreach (Point p in pts)
            {
                if (Math.Abs(p.X - x) < 0.01 && Math.Abs(p.Y - y) < 0.01) return;
            }
            pts.Add(new Point(x, y));
        }

        /// <summary>
        /// Adds a labelled pointer to sideEnts. It draws a horizontal leader from the target to
        /// labelX, plus two 15-unit strokes from the target rising and falling by 4, which open
        /// toward +X. All parts carry the DIM or TEXT part type with sub-part ACTIVE_LEAF.
        /// </summary>
        private static void AddSideViewDetailLabel(List<SdEntityWrapper> sideEnts, double targetX, double targetY, double labelX, 
            string line1, string line2 = null)
        {
            DxfEntity leader = new DxfEntity { Type = "LINE", Layer = "DIM" };
            leader.Points.Add(new Point(targetX, targetY));
            leader.Points.Add(new Point(labelX, targetY));
            sideEnts.Add(new SdEntityWrapper { Entity = leader, PartType = "DIM", SubPartType = "ACTIVE_LEAF" });

            DxfEntity lineUp = new DxfEntity { Type = "LINE", Layer = "DIM" };
            lineUp.Points.Add(new Point(targetX, targetY));
            lineUp.Points.Add(new Point(targetX + 15.0, targetY + 4.0));
            sideEnts.Add(new SdEntityWrapper { Entity = lineUp, PartType = "DIM", SubPartType = "ACTIVE_LEAF" });

            DxfEntity lineDown = new DxfEntity { Type = "LINE", Layer = "DIM" };
            lineDown.Points.Add(new Point(targetX, targetY));
            lineDown.Points.Add(new Point(targetX + 15.0, targetY - 4.0));
            sideEnts.Add(new SdEntityWrapper { Entity = lineDown, PartType = "DIM", SubPartType = "ACTIVE_LEAF" });

            // With a second line, the two texts sit 15 above and 15 below the leader height. With
            // one line, the text is placed level with the leader. In both cases the text starts 10
            // units past labelX.
            if (line2 != null)
            {
                DxfEntity txt1 = CreateDxfText(line1, labelX + 10.0, targetY + 15.0, 24.0, "TEXT", 0.0);
                sideEnts.Add(new SdEntityWrapper { Entity = txt1, PartType = "TEXT", SubPartType = "ACTIVE_LEAF" });

                DxfEntity txt2 = CreateDxfText(line2, labelX + 10.0, targetY - 15.0, 24.0, "TEXT", 0.0);
                sideEnts.Add(new SdEntityWrapper { Entity = txt2, PartType = "TEXT", SubPartType = "ACTIVE_LEAF" });
            }
            else
            {
                DxfEntity txt = CreateDxfText(line1, labelX + 10.0, targetY, 24.0, "TEXT", 0.0);
                sideEnts.Add(new SdEntityWrapper { Entity = txt, PartType = "TEXT", SubPartType = "ACTIVE_LEAF" });
            }
        }

        /// <summary>
        /// Reports whether an entity lies within the bounds, with the bounds counted as inside. Any
        /// entity that has points is judged only by those points.
        /// </summary>
        private static bool IsEntityStrictlyInside(DxfEntity ent, double minX, double maxX, double minY, double maxY)
        {
            if (ent == null) return false;
            if (ent.Points != null && ent.Points.Count > 0)
            {
                foreach (var p in ent.Points)
                {
                    // A single point outside the bounds is enough to reject the entity.
                    if (p.X < minX || p.X > maxX || p.Y < minY || p.Y > maxY) return false;
                }
                return true;
            }
            // Circles and arcs without points are tested by the bounding square of the full
            // circle, so an arc is judged as if it were its whole circle. Other point-less types
            // and null return false.
            if (ent.Type == "CIRCLE" || ent.Type == "ARC")
            {
                double r = ent.Radius;
                return (ent.CenterX - r >= minX && ent.CenterX + r <= maxX && ent.CenterY - r >= minY && ent.CenterY + r <= maxY);
            }
            return false;
        }

        /// <summary>
        /// Returns a copy of a template entity's DXF lines adjusted for one sheet, or null when the
        /// entity should be left out. The group codes 10–14 hold X values, 20–24 hold Y values, 5
        /// holds the handle, 8 the layer, 0 the entity type and 1 the text. handleSeed is shared
        /// through ref across calls, so every entity copied onto a later sheet gets the next
        /// handle.
        /// </summary>
        private static List<string> AdjustModelSpaceEntityForSheet(IndexedEntity indexedEnt, ShopDrawingItem item, int sheetIdx, 
            SdDoorModelDesign trainedModel, ref int handleSeed, bool isProcedural)
        {
            List<string> lines = indexedEnt.Lines;
            // In procedural mode, entities on the listed layers are dropped. Only the first code-8
            // value is read, and it is compared after trimming and upper-casing.
            if (isProcedural)
            {
                string layerStr = "";
                // Lines are read as code/value pairs, stepping by 2. A trailing unpaired line is
                // ignored.
                for (int i = 0; i < lines.Count - 1; i += 2)
                {
                    if (lines[i].Trim() == "8")
                    {
                        layerStr = lines[i + 1].Trim().ToUpperInvariant();
                        break;
                    }
                }
                if (layerStr == "FRAME" || layerStr == "LEAF" || layerStr == "INFILL" || 
                    layerStr == "GLASS" || layerStr == "HARDWARE" || layerStr == "H-WARE")
                {
                    return null;
                }
            }

            // LeafType containing "DOUBLE" or "HALF", in any case, marks the door as multi-panel.
            // HALF also selects the leaf-and-half size defaults further down.
            bool isDoubleDoor = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isHalfDoubleDoor = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isMultiPanel = isDoubleDoor || isHalfDoubleDoor;

            double minX_val = double.MaxValue;
            double maxX_val = double.MinValue;
            bool foundCoord = false;
            // The X extent comes from every parseable value under codes 10–14, so it covers all
            // points of the entity.
            for (int k = 0; k < lines.Count - 1; k += 2)
            {
                string code = lines[k].Trim();
                if (code == "10" || code == "11" || code == "12" || code == "13" || code == "14")
                {
                    if (double.TryParse(lines[k + 1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                        if (val < minX_val) minX_val = val;
                        if (val > maxX_val) maxX_val = val;
                        foundCoord = true;
                    }
                }
            }

            bool isInside = false;
            bool isRightPanel = false;
            // The midpoint of the X extent picks the zone. Below 60000 the entity is kept for
            // every door type. From 60000 up to 66400 it is kept only for single doors. At 66400
            // and above it is kept only for multi-panel doors and marked as the right panel. For
            // example, a midpoint of 65000 on a double door is dropped.
            if (foundCoord)
            {
                double midX = (minX_val + maxX_val) / 2.0;
                if (midX < 60000.0)
                {
                    isInside = true;
                    isRightPanel = false;
                }
                else if (midX >= 60000.0 && midX < 66400.0)
                {
                    if (!isMultiPanel)
                    {
                        isInside = true;
                        isRightPanel = false;
                    }
                }
                else if (midX >= 66400.0)
                {
                    if (isMultiPanel)
                    {
                        isInside = true;
                        isRightPanel = true;
                    }
                }
            }
            else
            {
                // An entity with no parseable X values is always kept and is treated as a left
                // panel.
                isInside = true;
            }

            if (!isInside) return null;

            int entityIndex = indexedEnt.Index;
            bool isTrainedSelected = false;
            // With a trained model, an entity whose index appears in any selection group for this
            // door type is dropped. Single doors check the frame, leaf and ground groups.
            // Multi-panel doors check the frame, active leaf, inactive leaf and ground groups.
            if (trainedModel != null)
            {
                if (!isMultiPanel)
                {
                    if (trainedModel.SingleDoor_Frame != null && trainedModel.SingleDoor_Frame.SelectedIndices != null && trainedModel.SingleDoor_Frame.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                    else if (trainedModel.SingleDoor_Leaf != null && trainedModel.SingleDoor_Leaf.SelectedIndices != null && trainedModel.SingleDoor_Leaf.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                    else if (trainedModel.SingleDoor_Ground != null && trainedModel.SingleDoor_Ground.SelectedIndices != null && trainedModel.SingleDoor_Ground.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                }
                else
                {
                    if (trainedModel.DoubleDoor_Frame != null && trainedModel.DoubleDoor_Frame.SelectedIndices != null && trainedModel.DoubleDoor_Frame.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                    else if (trainedModel.DoubleDoor_ActiveLeaf != null && trainedModel.DoubleDoor_ActiveLeaf.SelectedIndices != null && trainedModel.DoubleDoor_ActiveLeaf.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                    else if (trainedModel.DoubleDoor_InactiveLeaf != null && trainedModel.DoubleDoor_InactiveLeaf.SelectedIndices != null && trainedModel.DoubleDoor_InactiveLeaf.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                    else if (trainedModel.DoubleDoor_Ground != null && trainedModel.DoubleDoor_Ground.SelectedIndices != null && trainedModel.DoubleDoor_Ground.SelectedIndices.Contains(entityIndex))
                        isTrainedSelected = true;
                }

                if (isTrainedSelected) return null;
            }

            // The template door size is the trained size when it is positive. Otherwise it
            // defaults to 1000×2400 for a single door, 1400×2400 for leaf-and-half and 1800×2400
            // for a double door.
            double generic_w = 1000.0;
            double generic_h = 2400.0;
            if (!isMultiPanel)
            {
                generic_w = (trainedModel != null && trainedModel.SingleDoorSOWidth > 0) ? trainedModel.SingleDoorSOWidth : 1000.0;
                generic_h = (trainedModel != null && trainedModel.SingleDoorSOHeight > 0) ? trainedModel.SingleDoorSOHeight : 2400.0;
            }
            else if (isHalfDoubleDoor)
            {
                generic_w = (trainedModel != null && trainedModel.LeafAndHalfSOWidth > 0) ? trainedModel.LeafAndHalfSOWidth : 1400.0;
                generic_h = (trainedModel != null && trainedModel.LeafAndHalfSOHeight > 0) ? trainedModel.LeafAndHalfSOHeight : 2400.0;
            }
            else
            {
                generic_w = (trainedModel != null && trainedModel.DoubleDoorSOWidth > 0) ? trainedModel.DoubleDoorSOWidth : 1800.0;
                generic_h = (trainedModel != null && trainedModel.DoubleDoorSOHeight > 0) ? trainedModel.DoubleDoorSOHeight : 2400.0;
            }

            // The actual size is clamped to at least 600 wide and 1200 high. For example, a
            // 900-wide single door against the 1000 default gives deltaX = -100, while a 500-wide
            // one clamps to 600 and gives -400.
            double dim_w_pos = Math.Max(600.0, item.Width);
            double dim_h_pos = Math.Max(1200.0, item.Height);

            double deltaX_dim = dim_w_pos - generic_w;
            double deltaY_dim = dim_h_pos - generic_h;

            double centerX_check = 0.0;
            if (foundCoord)
            {
                centerX_check = (minX_val + maxX_val) / 2.0;
                // Entities whose midpoint is below 60000 are never stretched. Only the zones that
                // depend on door type grow with the door.
                if (centerX_check < 60000.0)
                {
                    deltaX_dim = 0.0;
                    deltaY_dim = 0.0;
                }
            }

            // The code looks for an entity type of DIMENSION. Single-door dimensions get an extra
            // nudge on X later on.
            bool hasDimDim = false;
            for (int k = 0; k < lines.Count - 1; k += 2)
            {
                if (lines[k].Trim() == "0" && lines[k + 1].Trim().ToUpperInvariant() == "DIMENSION")
                {
                    hasDimDim = true;
                    break;
                }
            }

            // The edits go into a copy of the list, so the indexed entity's own lines stay
            // unchanged between sheets.
            List<string> newLines = new List<string>(lines);
            // Sheet 0 keeps its template handles. Later sheets replace only the first code-5 value
            // with the seed in hexadecimal and then advance the seed. For example, a seed of 0x2A0
            // writes "2A0" and leaves the seed at 0x2A1.
            if (sheetIdx > 0)
            {
                for (int k = 0; k < newLines.Count - 1; k += 2)
                {
                    if (newLines[k].Trim() == "5")
                    {
                        newLines[k + 1] = (handleSeed++).ToString("X");
                        break;
                    }
                }
            }

            // The sheet offset is sheetIdx × 10000, plus this constant for right panels. For a
            // left panel on sheet 2 it is 20000, and it is added to every X value.
            double stdMinX = -3684.715000000004;
            double stdMinY = isRightPanel ? stdMinX : 0.0;
            double alignY = stdMinY + (sheetIdx * 10000.0);

            // Only coordinates beyond these limits are stretched. The limits differ between
            // multi-panel and single doors.
            double limitX = isMultiPanel ? 68242.997000 : 61611.241000;
            double limitY = isMultiPanel ? -9993.894000 : -8793.894000;

            for (int k = 0; k < newLines.Count - 1; k += 2)
            {
                string code = newLines[k].Trim();
                if (code == "10" || code == "11" || code == "12" || code == "13" || code == "14")
                {
                    if (double.TryParse(newLines[k + 1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                        double origXVal = val;
                        // The limit test uses the template value before the sheet offset is
                        // applied. For example, on a single door an X of 62000 (> 61611.241) with
                        // deltaX -100 on sheet 1 becomes 61900 + 10000 = 71900.
                        if (val > limitX) val += deltaX_dim;
                        val += alignY;

                        if (!isMultiPanel)
                        {
                            // In single-door DIMENSION entities, codes 10 and 11 whose template X
                            // lies within 62150..62300 are moved a further 40.
                            if (hasDimDim)
                            {
                                if (code == "10" || code == "11")
                                {
                                    if (origXVal >= 62150.0 && origXVal <= 62300.0)
                                    {
                                        val += 40.0;
                                    }
                                }
                            }
                        }

                        // Values are written back with six decimals using the invariant culture,
                        // so the DXF output does not depend on the machine's decimal separator.
                        newLines[k + 1] = val.ToString("F6", CultureInfo.InvariantCulture);
                    }
                }
                else if (code == "20" || code == "21" || code == "22" || code == "23" || code == "24")
                {
                    if (double.TryParse(newLines[k + 1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                    {
                        // The Y values get only the height stretch, and only above limitY. No
                        // sheet offset is applied to Y.
                        if (val > limitY) val += deltaY_dim;
                        newLines[k + 1] = val.ToString("F6", CultureInfo.InvariantCulture);
                    }
                }
                else if (code == "1")
                {
                    // Text values under code 1 have their placeholders filled from the item, with
                    // all extra arguments passed as empty.
                    newLines[k + 1] = ReplacePlaceholders(newLines[k + 1], item, "", "", "", "", "", "", "");
                }
            }
            
            return newLines;
        }

        /// <summary>
        /// Draws the transom as the top TransomH of the door height in both views. In each view it
        /// adds a frame rectangle, then a leaf rectangle inset by frameFace on the sides and top
        /// only, and then type marks. A null list skips that view. deltaW widens the front view to
        /// the right, and the side view uses the x ranges it is given.
        /// </summary>
        public static void AddTransomPanelToDxfFrontAndSide(List<DxfEntity> frontEnts, List<DxfEntity> sideEnts, ShopDrawingItem item,
            double frontMinX, double frontMaxX, double frontMinY, double deltaW, double deltaH,
            double sideMinX, double sideMaxX, double sideMinY, double deltaJ, double frameFace,
            double sideLeafMinX, double sideLeafMaxX)
        {
            // Nothing is drawn unless the item has a transom with a positive height.
            if (!item.HasTransom || item.TransomH <= 0) return;
            double h = Math.Max(1200.0, item.Height);
            double th = item.TransomH;

            // 1. Add Front Transom panel
            double top_x1 = frontMinX;
            double top_x2 = frontMaxX + deltaW;
            // The height is clamped to at least 1200, the same way as for sheet adjustment. For
            // example, a height of 2400 with TransomH 400 and frontMinY 0 places the transom at y
            // 2000..2400.
            double top_y1 = frontMinY + h - th;
            double top_y2 = frontMinY + h;

            if (frontEnts != null)
            {
                frontEnts.AddRange(CreateRectEntities(top_x1, top_y1, top_x2 - top_x1, th, "FRAME")); // Transom Frame in FRAME layer

                // The leaf keeps the transom's bottom edge, so it sits directly on the top of the
                // door opening.
                double leaf_x1 = top_x1 + frameFace;
                double leaf_x2 = top_x2 - frameFace;
                double leaf_y1 = top_y1;
                double leaf_y2 = top_y2 - frameFace;
                frontEnts.AddRange(CreateRectEntities(leaf_x1, leaf_y1, leaf_x2 - leaf_x1, leaf_y2 - leaf_y1, "LEAF")); // Leaf on LEAF layer

                double inner_y1 = leaf_y1;
                double inner_y2 = leaf_y2;
                double inner_thick = inner_y2 - inner_y1;
                double inner_len = leaf_x2 - leaf_x1;

                if (inner_thick > 0 && inner_len > 0)
                {
                    // A null type counts as "Fixed Steel". A type containing both Glass and Louver
                    // is a glass shutter, Glass alone is glass, and Louver alone is louver. Any
                    // other type draws only the frame and leaf.
                    string type = item.TransomType ?? "Fixed Steel";
                    bool isGlassShutter = type.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && type.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool isGlassOnly = type.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && !isGlassShutter;
                    bool isLouverOnly = type.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0 && !isGlassShutter;

                    if (isGlassOnly)
                    {
                        // The glass pane is inset 3 units and is drawn only if it leaves a
                        // positive size.
                        double gn = 3.0;
                        if (inner_len > 2 * gn && inner_thick > 2 * gn)
                        {
                            double gx1 = leaf_x1 + gn;
                            double gx2 = leaf_x2 - gn;
                            double gy1 = inner_y1 + gn;
                            double gy2 = inner_y2 - gn;
                            frontEnts.AddRange(CreateRectEntities(gx1, gy1, gx2 - gx1, gy2 - gy1, "GLASS"));
                            // Two parallel 45-degree strokes, each 70 units long, are placed near
                            // the pane's lower-left corner.
                            frontEnts.Add(CreateLineEntity(gx1 + 30, gy1 + 30, gx1 + 100, gy1 + 100, "GLASS"));
                            frontEnts.Add(CreateLineEntity(gx1 + 50, gy1 + 30, gx1 + 120, gy1 + 100, "GLASS"));
                        }
                    }
                    else if (isGlassShutter)
                    {
                        double gn = 3.0;
                        if (inner_len > 2 * gn && inner_thick > 2 * gn)
                        {
                            double gx1 = leaf_x1 + gn;
                            double gx2 = leaf_x2 - gn;
                            double gy1 = inner_y1 + gn;
                            double gy2 = inner_y2 - gn;
                            frontEnts.AddRange(CreateRectEntities(gx1, gy1, gx2 - gx1, gy2 - gy1, "GLASS"));
                        }
                        // Shutter slats are horizontal lines every 100 units, starting 100 above
                        // the leaf bottom and inset 20 from each side. For example, a leaf 360
                        // tall gets slats at +100, +200 and +300.
                        double sp = 100.0;
                        for (double yPos = inner_y1 + sp; yPos < inner_y2; yPos += sp)
                        {
                            frontEnts.Add(CreateLineEntity(leaf_x1 + 20, yPos, leaf_x2 - 20, yPos, "GLASS"));
                        }
                    }
                    else if (isLouverOnly)
                    {
                        // Louver slats use the same layout at an 80-unit pitch, on the LEAF layer
                        // instead of GLASS.
                        double sp = 80.0;
                        for (double yPos = inner_y1 + sp; yPos < inner_y2; yPos += sp)
                        {
                            frontEnts.Add(CreateLineEntity(leaf_x1 + 20, yPos, leaf_x2 - 20, yPos, "LEAF"));
                        }
                    }
                }
            }

            // 2. Add Side view Transom panel
            if (sideEnts != null)
            {
                // The side frame spans the full side range without deltaW, since the side view
                // shows depth and not width.
                double st_x1 = sideMinX;
                double st_x2 = sideMaxX;
                double st_y1 = sideMinY + h - th;
                double st_y2 = sideMinY + h;
                sideEnts.AddRange(CreateRectEntities(st_x1, st_y1, st_x2 - st_x1, th, "FRAME")); // Side Transom Frame in FRAME layer

                // The side leaf uses its own x range but is inset vertically the same way as in
                // the front view.
                double sl_x1 = sideLeafMinX;
                double sl_x2 = sideLeafMaxX;
                double sl_y1 = st_y1;
                double sl_y2 = st_y2 - frameFace;
                double sl_thick = sl_y2 - sl_y1;

                if (sl_thick > 0)
                {
                    sideEnts.AddRange(CreateRectEntities(sl_x1, sl_y1, sl_x2 - sl_x1, sl_thick, "LEAF")); // Side Transom Leaf on LEAF layer

                    string type = item.TransomType ?? "Fixed Steel";
                    bool isGlassShutter = type.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && type.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool isGlassOnly = type.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && !isGlassShutter;
                    bool isLouverOnly = type.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0 && !isGlassShutter;

                    if (isGlassOnly)
                    {
                        // Glass appears in the side view as one vertical line down the leaf's
                        // centre, 3 units short of each end.
                        double cx = sl_x1 + (sl_x2 - sl_x1) / 2.0;
                        sideEnts.Add(CreateLineEntity(cx, sl_y1 + 3, cx, sl_y2 - 3, "GLASS"));
                    }
                    else if (isGlassShutter)
                    {
                        double sp = 100.0;
                        // Slanted slats rise 30 units across the leaf and start half a pitch up.
                        // Their centres step while they stay below the top. For example, louvers
                        // in a 360-tall leaf have centres at 40, 120, 200 and 280.
                        double cy = sl_y1 + sp / 2.0;
                        while (cy < sl_y2)
                        {
                            sideEnts.Add(CreateLineEntity(sl_x1 + 5, cy - 15, sl_x2 - 5, cy + 15, "GLASS"));
                            cy += sp;
                        }
                    }
                    else if (isLouverOnly)
                    {
                        double sp = 80.0;
                        double cy = sl_y1 + sp / 2.0;
                        while (cy < sl_y2)
                        {
                            sideEnts.Add(CreateLineEntity(sl_x1 + 5, cy - 15, sl_x2 - 5, cy + 15, "LEAF"));
                            cy += sp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the front and side geometry into one shared list by passing doorEnts as both
        /// targets.
        /// </summary>
        public static void AddTransomPanelToDxfFrontAndSide(List<DxfEntity> doorEnts, ShopDrawingItem item,
            double frontMinX, double frontMaxX, double frontMinY, double deltaW, double deltaH,
            double sideMinX, double sideMaxX, double sideMinY, double deltaJ, double frameFace,
            double sideLeafMinX, double sideLeafMaxX)
        {
            AddTransomPanelToDxfFrontAndSide(doorEnts, doorEnts, item, frontMinX, frontMaxX, frontMinY, deltaW, deltaH,
                sideMinX, sideMaxX, sideMinY, deltaJ, frameFace,
                sideLeafMinX, sideLeafMaxX);
        }
    }
}
