/*
 * Draws the flat (CNC) parts of one trained door model for one development-drawing item.
 * DrawModelPartsOnTarget loads the model's template and takes its trained parts in a fixed order:
 * the leaf skins for the model's leaf type, the frame members, the vision-panel members when the
 * item has a vision panel, then the custom parts. Each part is sized for the item through
 * GetPartScaleFactors, and the plates stand on y = 0 side by side along X from the start
 * position, with gap between them. Bends, template holes and trained hardware cutouts keep their
 * distance from the nearer plate edge, hinge cutouts move to the heights GetHingeYPosition gives,
 * and DrawPlateOnTarget adds the outline, configured cutouts, labels and dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Lays the model's parts out along X from start, each plate's lower edge on y = 0, so the
        /// field texts DrawDevDrawingFieldsSelection writes at x = start below y = -400 sit under
        /// the item. drawnExtent returns the X span used, from start to the right edge of the last
        /// plate; it is 0 when nothing was drawn, for example when the template cannot be found.
        /// </summary>
        private void DrawModelPartsOnTarget(DrawingTarget target, DoorModelDesign model, DevDrawingItem item, double jambW, double start, ref double drawnExtent, double gap, int modelIndex)
        {
            drawnExtent = 0;
            if (target == null || model == null || item == null) return;

            string dwgPath = TemplateStorageService.ResolveTemplatePath(model.DwgFilePath);
            if (string.IsNullOrEmpty(dwgPath)) return;
            List<DxfEntity> ents = DxfExportService.GetCachedTemplateEntities(dwgPath);
            if (ents == null || ents.Count == 0) return;

            // Leaf skins follow the leaf-type test of TrainedPartsSummary. "Door Leaf only" drops
            // the frame members and "Frame only" the leaf and vision-panel members, as the field
            // texts do. Hinge and lock jambs follow the LH/LHR test of DrawPlateOnTarget.
            bool isLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            bool isFrameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);
            bool hingeLeft = item.Handing == "LH" || item.Handing == "LHR";
            var parts = new List<Tuple<string, PartSelectionInfo, string>>();
            if (!isFrameOnly)
            {
                if (string.Equals(model.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(model.DoorLeafType, "Single Leaf", StringComparison.OrdinalIgnoreCase))
                {
                    parts.Add(Tuple.Create("Cover Skin", model.CoverSkin, "LeafCover"));
                    parts.Add(Tuple.Create("Base Skin", model.BaseSkin, "LeafBase"));
                }
                else
                {
                    parts.Add(Tuple.Create("Active Cover", model.ActiveCover, "LeafCover"));
                    parts.Add(Tuple.Create("Active Base", model.ActiveBase, "LeafBase"));
                    parts.Add(Tuple.Create("Inactive Cover", model.InactiveCover, "LeafCover"));
                    parts.Add(Tuple.Create("Inactive Base", model.InactiveBase, "LeafBase"));
                }
            }
            if (!isLeafOnly)
            {
                parts.Add(Tuple.Create("Frame Left", model.FrameLeft, hingeLeft ? "FrameHingeJamb" : "FrameLockJamb"));
                parts.Add(Tuple.Create("Frame Right", model.FrameRight, hingeLeft ? "FrameLockJamb" : "FrameHingeJamb"));
                parts.Add(Tuple.Create("Frame Header", model.FrameHeader, "FrameHeader"));
                parts.Add(Tuple.Create("Frame Bottom", model.FrameBottom, "FrameBottom"));
            }
            if (item.HasVision && !isFrameOnly)
            {
                parts.Add(Tuple.Create("VP Top", model.VPTop, "VPTop"));
                parts.Add(Tuple.Create("VP Side", model.VPSide, "VPSide"));
            }
            if (model.CustomParts != null)
            {
                foreach (var cp in model.CustomParts)
                {
                    if (!string.IsNullOrEmpty(cp.PartName)) parts.Add(Tuple.Create(cp.PartName, cp.SelectionInfo, cp.PartName));
                }
            }

            // Hardware trained for this model counts only when the item orders it: the catalog row
            // is matched on category, brand and model name as GenerateDevDxfFromTrainedModel does,
            // and its place in HardwareList gives the id and the quantity, 3 when none is given.
            var tiedHardware = new List<Tuple<HardwareModelDesign, string, int, List<DxfEntity>>>();
            if (designLogic != null && designLogic.HardwareModels != null && db != null && db.HardwareItems != null && item.HardwareList != null)
            {
                foreach (var hm in designLogic.HardwareModels)
                {
                    if (!IsHardwareModelTiedToDoorModel(hm, model)) continue;
                    int hwIdx = item.HardwareList.FindIndex(id => db.HardwareItems.Any(h => h.Id == id &&
                        string.Equals(h.Category, hm.Category, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(h.Brand, hm.Brand, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(h.Model, hm.ModelName, StringComparison.OrdinalIgnoreCase)));
                    if (hwIdx < 0) continue;
                    string hwPath = TemplateStorageService.ResolveTemplatePath(hm.DwgFilePath);
                    if (string.IsNullOrEmpty(hwPath)) continue;
                    List<DxfEntity> hwEnts = DxfExportService.GetCachedTemplateEntities(hwPath);
                    if (hwEnts == null || hwEnts.Count == 0) continue;
                    int qty = (item.HardwareQtys == null || hwIdx >= item.HardwareQtys.Count) ? 3 : item.HardwareQtys[hwIdx];
                    tiedHardware.Add(Tuple.Create(hm, item.HardwareList[hwIdx], qty, hwEnts));
                }
            }

            // Bounding box of the listed entities: their points, or the full circle of a circle or
            // arc. Texts and other entities without points add nothing, so an index list with
            // nothing drawable gives Rect.Empty.
            Func<List<DxfEntity>, List<int>, Rect> getExtents = (list, indices) =>
            {
                Rect box = Rect.Empty;
                if (indices == null) return box;
                foreach (int idx in indices)
                {
                    if (idx < 0 || idx >= list.Count) continue;
                    DxfEntity ent = list[idx];
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        foreach (Point p in ent.Points) box.Union(p);
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        box.Union(new Rect(ent.CenterX - ent.Radius, ent.CenterY - ent.Radius, 2 * ent.Radius, 2 * ent.Radius));
                    }
                }
                return box;
            };

            // An offset on a side growing from origL to newL keeps its distance from the nearer
            // edge, the rule GenerateDynamicHoleArray uses for hole rows: from 900 to 1000 an
            // offset of 20 stays 20 and one of 880 moves to 980.
            Func<double, double, double, double> keepEdgeDistance = (rel, origL, newL) => rel > origL / 2.0 ? newL - (origL - rel) : rel;

            // Draws one template entity through map on the outline layer. Line-like entities are
            // drawn segment by segment, closed when flagged, and each segment is recorded for
            // EnsureCompleteHingePocketNotch; circles and arcs move by their centre only.
            Action<DxfEntity, Func<Point, Point>, List<Tuple<Point, Point>>> drawEntity = (ent, map, drawnLines) =>
            {
                if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                {
                    Point c = map(new Point(ent.CenterX, ent.CenterY));
                    if (ent.Type == "CIRCLE") target.DrawCircle("CNC_OUTLINE", c.X, c.Y, ent.Radius);
                    else target.DrawArc("CNC_OUTLINE", c.X, c.Y, ent.Radius, ent.StartAngle, ent.EndAngle);
                    return;
                }
                if (ent.Points == null || ent.Points.Count < 2) return;
                int segments = ent.IsClosed ? ent.Points.Count : ent.Points.Count - 1;
                for (int s = 0; s < segments; s++)
                {
                    Point a = map(ent.Points[s]);
                    Point b = map(ent.Points[(s + 1) % ent.Points.Count]);
                    target.DrawLine("CNC_OUTLINE", a.X, a.Y, b.X, b.Y);
                    if (drawnLines != null) drawnLines.Add(Tuple.Create(a, b));
                }
            };

            double cursor = start;
            int partSeq = 0;
            foreach (var part in parts)
            {
                string partName = part.Item1;
                PartSelectionInfo info = part.Item2;
                string componentType = part.Item3;
                if (info == null || !info.IsSelected) continue;
                Rect box = getExtents(ents, info.SelectedIndices);
                if (box.IsEmpty) continue;

                double deltaW, deltaH;
                bool isTopStretchHorizontal, isSideStretchHorizontal;
                GetPartScaleFactors(partName, info, model, item.Width, item.Height, jambW, ents, item.LeafType,
                                    out deltaW, out deltaH, out isTopStretchHorizontal, out isSideStretchHorizontal,
                                    item.Undercut > 0 ? item.Undercut : 10.0, item.ActiveLeafW, item.InactiveLeafW);
                // The trained size is the flat size; a part that ends up with no size, such as a
                // transom jamb drawn for a TransomH of 0, is left out.
                double wVal = (info.Width > 0 ? info.Width : box.Width) + deltaW;
                double hVal = (info.Height > 0 ? info.Height : box.Height) + deltaH;
                if (wVal <= 0 || hVal <= 0) continue;
                double xOffset = cursor;
                Func<Point, Point> mapPart = p => new Point(xOffset + keepEdgeDistance(p.X - box.X, box.Width, wVal), keepEdgeDistance(p.Y - box.Y, box.Height, hVal));

                // A bend line running more up than across gives a vertical bend at its mean X,
                // any other a horizontal bend at its mean Y. Lines outside the part, such as a
                // profile drawn beside it, give no bend.
                var vBends = new List<double>();
                var hBends = new List<double>();
                foreach (int idx in (info.TopBendingIndices ?? new List<int>()).Concat(info.SideBendingIndices ?? new List<int>()))
                {
                    if (idx < 0 || idx >= ents.Count || ents[idx].Points == null || ents[idx].Points.Count < 2) continue;
                    DxfEntity bend = ents[idx];
                    Point first = bend.Points[0], last = bend.Points[bend.Points.Count - 1];
                    if (Math.Abs(last.X - first.X) < Math.Abs(last.Y - first.Y))
                    {
                        double rel = GetEntityAverageX(bend) - box.X;
                        if (rel > 0 && rel < box.Width) vBends.Add(keepEdgeDistance(rel, box.Width, wVal));
                    }
                    else
                    {
                        double rel = GetEntityAverageY(bend) - box.Y;
                        if (rel > 0 && rel < box.Height) hBends.Add(keepEdgeDistance(rel, box.Height, hVal));
                    }
                }

                // Trained hardware cutouts. The part training is found by door part name, ignoring
                // spaces and case; one that is untrained or misses the hardware drawing is replaced
                // from a sibling model. The bounding box of its PartIndices is the part in the
                // hardware drawing and maps onto the plate like the door template does.
                var trainedHardwareIds = new HashSet<string>();
                bool isLeafPart = componentType == "LeafCover" || componentType == "LeafBase";
                foreach (var hw in tiedHardware)
                {
                    HardwareModelDesign hm = hw.Item1;
                    List<DxfEntity> hwEnts = hw.Item4;
                    HardwarePartTraining pt = hm.PartTrainings == null ? null : hm.PartTrainings.Find(p =>
                        string.Equals((p.DoorPartName ?? "").Replace(" ", ""), partName.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
                    if (pt == null) continue;
                    if (!pt.IsTrained || AreAllIndicesOutOfRange(pt.PartIndices, hwEnts.Count))
                        pt = FindFallbackPartTraining(hwEnts, hm, pt, designLogic);
                    if (pt == null) continue;
                    Rect hwBox = getExtents(hwEnts, pt.PartIndices);
                    if (hwBox.IsEmpty) continue;
                    trainedHardwareIds.Add(hw.Item2);
                    Func<Point, Point> mapHardware = p => new Point(xOffset + keepEdgeDistance(p.X - hwBox.X, hwBox.Width, wVal), keepEdgeDistance(p.Y - hwBox.Y, hwBox.Height, hVal));

                    if (string.Equals(hm.Category, "Hinges", StringComparison.OrdinalIgnoreCase))
                    {
                        // Hinge count and heights follow DrawPlateOnTarget: halved for any leaf
                        // type but Single, and spaced along the part's side (door-height) axis.
                        // Each hinge takes its cluster's shape, centred on its height.
                        int qty = hw.Item3;
                        if (!string.IsNullOrEmpty(item.LeafType) && !string.Equals(item.LeafType, "Single", StringComparison.OrdinalIgnoreCase)) qty = qty / 2;
                        bool alongX = isSideStretchHorizontal;
                        double heightLen = alongX ? wVal : hVal;
                        double bottomOffset = isLeafPart ? 38.2 : 0.0;
                        for (int k = 0; k < qty; k++)
                        {
                            List<int> cluster = GetHingeClusterIndices(hwEnts, pt, k, qty, alongX);
                            double clusterCentre = alongX ? GetCutoutCenterX(hwEnts, cluster) : GetCutoutCenterY(hwEnts, cluster);
                            double hingePos = GetHingeYPosition(k, qty, heightLen - bottomOffset, bottomOffset, designLogic.HingeTopOffset, designLogic.HingeBottomOffset, designLogic.HingeTopSecondOffset);
                            Func<Point, Point> mapHinge = p =>
                            {
                                Point q = mapHardware(p);
                                return alongX ? new Point(xOffset + hingePos + (p.X - clusterCentre), q.Y) : new Point(q.X, hingePos + (p.Y - clusterCentre));
                            };
                            var drawnLines = new List<Tuple<Point, Point>>();
                            foreach (int idx in cluster)
                            {
                                if (idx >= 0 && idx < hwEnts.Count) drawEntity(hwEnts[idx], mapHinge, drawnLines);
                            }
                            EnsureCompleteHingePocketNotch(target, "CNC_OUTLINE", drawnLines, alongX);
                        }
                    }
                    else
                    {
                        // Other hardware is cut once, whatever its quantity, from its lock, top
                        // and bottom cutouts.
                        foreach (int idx in pt.LockCutoutIndices.Concat(pt.TopCutoutIndices).Concat(pt.BottomCutoutIndices).Distinct())
                        {
                            if (idx >= 0 && idx < hwEnts.Count) drawEntity(hwEnts[idx], mapHardware, null);
                        }
                    }
                }

                // Template holes: with the part's hole array on, GenerateDynamicHoleArray replaces
                // the circles it handles with rows fitted to the new size; the rest keep their
                // distance from the nearer edges.
                List<int> circleIdx = (info.SelectedIndices ?? new List<int>()).Where(idx => idx >= 0 && idx < ents.Count && ents[idx].Type == "CIRCLE").ToList();
                var handledCircles = new HashSet<int>();
                var generatedHoles = new List<DxfEntity>();
                if (info.EnableDynamicHoleArray)
                    GenerateDynamicHoleArray(info, circleIdx, ents, box.X, box.Right, box.Y, box.Bottom, box.Width, box.Height, wVal - box.Width, hVal - box.Height, handledCircles, generatedHoles);
                foreach (DxfEntity hole in generatedHoles)
                {
                    target.DrawCircle("CNC_OUTLINE", xOffset + hole.CenterX - box.X, hole.CenterY - box.Y, hole.Radius);
                }
                foreach (int idx in circleIdx)
                {
                    if (!handledCircles.Contains(idx)) drawEntity(ents[idx], mapPart, null);
                }

                // Configured cutouts go to leaf and frame plates for the item's hardware that no
                // trained model has already cut on this part.
                List<HardwareCutoutConfig> configs = null;
                bool takesConfigs = isLeafPart || componentType == "FrameLockJamb" || componentType == "FrameHingeJamb" || componentType == "FrameHeader";
                if (takesConfigs && designLogic != null && designLogic.HardwareCutouts != null && db != null && db.HardwareItems != null && item.HardwareList != null)
                {
                    configs = designLogic.HardwareCutouts.FindAll(cc => item.HardwareList.Contains(cc.HardwareId) && !trainedHardwareIds.Contains(cc.HardwareId));
                }

                partSeq++;
                string componentName = string.Format("{0} - {1:F1} THK", partName, info.MaterialThickness);
                DrawPlateOnTarget(target, xOffset, 0, wVal, hVal, vBends, hBends, configs, item.Handing, componentType, componentName, item, modelIndex, partSeq);
                cursor += wVal + gap;
            }

            drawnExtent = partSeq > 0 ? cursor - gap - start : 0;
        }
    }
}
