/*
 * Draws the flat (CNC) parts of one trained door model for one development-drawing item.
 * DrawModelPartsOnTarget loads the model's template and takes its trained parts in a fixed order:
 * the leaf skins for the model's leaf type, the frame members, the vision-panel members when the
 * item has a vision panel (from the item's vision-panel model), then the custom parts. Each part
 * is sized for the item through GetPartScaleFactors, and the plates stand on y = 0 side by side
 * along X from the start position, with gap between them. Bends, template holes, cutouts and arcs
 * keep their distance from the nearer plate edge; bending profiles
 * drawn beside a part are unfolded into bends; trained hardware cutouts go to the hinge or lock
 * edge of a leaf, or 121 across a frame strip, at the heights DrawPlateOnTarget gives.
 * DrawPlateOnTarget adds the outline, configured cutouts, labels and dimensions.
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
            var parts = new List<Tuple<string, PartSelectionInfo, string, DoorModelDesign>>();
            if (!isFrameOnly)
            {
                if (string.Equals(model.DoorLeafType, "SINGLE", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(model.DoorLeafType, "Single Leaf", StringComparison.OrdinalIgnoreCase))
                {
                    parts.Add(Tuple.Create("Cover Skin", model.CoverSkin, "LeafCover", model));
                    parts.Add(Tuple.Create("Base Skin", model.BaseSkin, "LeafBase", model));
                }
                else
                {
                    parts.Add(Tuple.Create("Active Cover", model.ActiveCover, "LeafCover", model));
                    parts.Add(Tuple.Create("Active Base", model.ActiveBase, "LeafBase", model));
                    parts.Add(Tuple.Create("Inactive Cover", model.InactiveCover, "LeafCover", model));
                    parts.Add(Tuple.Create("Inactive Base", model.InactiveBase, "LeafBase", model));
                }
            }
            if (!isLeafOnly)
            {
                parts.Add(Tuple.Create("Frame Left", model.FrameLeft, hingeLeft ? "FrameHingeJamb" : "FrameLockJamb", model));
                parts.Add(Tuple.Create("Frame Right", model.FrameRight, hingeLeft ? "FrameLockJamb" : "FrameHingeJamb", model));
                parts.Add(Tuple.Create("Frame Header", model.FrameHeader, "FrameHeader", model));
                parts.Add(Tuple.Create("Frame Bottom", model.FrameBottom, "FrameBottom", model));
            }
            if (item.HasVision && !isFrameOnly)
            {
                // The members are trained on the item's vision-panel model, drawn on its own
                // template; without one the door model's are taken.
                DoorModelDesign vpModel = (designLogic == null || designLogic.VisionPanelModels == null ? null
                    : designLogic.VisionPanelModels.Find(m => m.Id == item.SelectedVisionModelId)) ?? model;
                parts.Add(Tuple.Create("VP Top", vpModel.VPTop, "VPTop", vpModel));
                parts.Add(Tuple.Create("VP Side", vpModel.VPSide, "VPSide", vpModel));
            }
            if (model.CustomParts != null)
            {
                foreach (var cp in model.CustomParts)
                {
                    if (!string.IsNullOrEmpty(cp.PartName)) parts.Add(Tuple.Create(cp.PartName, cp.SelectionInfo, cp.PartName, model));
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
            // EnsureCompleteHingePocketNotch; circles and arcs move by their centre only, and an
            // arc whose map mirrors it runs the other way round.
            Action<DxfEntity, Func<Point, Point>, List<Tuple<Point, Point>>> drawEntity = (ent, map, drawnLines) =>
            {
                if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                {
                    Point c = map(new Point(ent.CenterX, ent.CenterY));
                    Func<double, double> mappedAngle = deg =>
                    {
                        Point q = map(new Point(ent.CenterX + Math.Cos(deg * Math.PI / 180.0), ent.CenterY + Math.Sin(deg * Math.PI / 180.0)));
                        return (Math.Atan2(q.Y - c.Y, q.X - c.X) * 180.0 / Math.PI + 360.0) % 360.0;
                    };
                    double a0 = mappedAngle(ent.StartAngle), a1 = mappedAngle(ent.EndAngle);
                    bool reversed = (mappedAngle(ent.StartAngle + 1.0) - a0 + 360.0) % 360.0 > 180.0;
                    if (ent.Type == "CIRCLE") target.DrawCircle("CNC_OUTLINE", c.X, c.Y, ent.Radius);
                    else target.DrawArc("CNC_OUTLINE", c.X, c.Y, ent.Radius, reversed ? a1 : a0, reversed ? a0 : a1);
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

            // An item hinged on the other side than the model's handing takes its frame jambs'
            // hardware from the other jamb's training.
            bool mirrorHardware = hingeLeft != (model.Direction == "LH" || model.Direction == "LHR");
            double cursor = start;
            int partSeq = 0;
            foreach (var part in parts)
            {
                string partName = part.Item1;
                PartSelectionInfo info = part.Item2;
                string componentType = part.Item3;
                DoorModelDesign partModel = part.Item4;
                if (info == null || !info.IsSelected) continue;
                // A vision-panel model's parts lie in its own template and are sized for the
                // item's vision panel.
                bool ownModel = partModel == model;
                List<DxfEntity> partEnts = ents;
                if (!ownModel)
                {
                    string vpPath = TemplateStorageService.ResolveTemplatePath(partModel.DwgFilePath);
                    partEnts = string.IsNullOrEmpty(vpPath) ? null : DxfExportService.GetCachedTemplateEntities(vpPath);
                    if (partEnts == null) continue;
                }
                Rect box = getExtents(partEnts, info.SelectedIndices);
                if (box.IsEmpty) continue;

                double deltaW, deltaH;
                bool isTopStretchHorizontal, isSideStretchHorizontal;
                GetPartScaleFactors(partName, info, partModel, ownModel ? item.Width : item.VisionW, ownModel ? item.Height : item.VisionH, jambW, partEnts, item.LeafType,
                                    out deltaW, out deltaH, out isTopStretchHorizontal, out isSideStretchHorizontal,
                                    item.Undercut > 0 ? item.Undercut : 10.0, item.ActiveLeafW, item.InactiveLeafW);
                // The trained size is the flat size; a part that ends up with no size, such as a
                // transom jamb drawn for a TransomH of 0, is left out.
                double wVal = (info.Width > 0 ? info.Width : box.Width) + deltaW;
                double hVal = (info.Height > 0 ? info.Height : box.Height) + deltaH;
                if (wVal <= 0 || hVal <= 0) continue;
                double xOffset = cursor;
                Func<Point, Point> mapPart = p => new Point(xOffset + keepEdgeDistance(p.X - box.X, box.Width, wVal), keepEdgeDistance(p.Y - box.Y, box.Height, hVal));
                // Strictly inside the part's box, off its edges by more than half a unit.
                Func<Point, bool> isInner = p => p.X > box.X + 0.5 && p.X < box.X + box.Width - 0.5 && p.Y > box.Y + 0.5 && p.Y < box.Y + box.Height - 0.5;

                // A bend line inside the part running more up than across gives a vertical bend at
                // its mean X, any other a horizontal bend at its mean Y. The lines outside it are
                // the bending profile drawn beside the part, unfolded by UnfoldBendProfile: the top
                // profile gives the bends across the width, the side profile those along the
                // height, each kept from the nearer edge.
                var vBends = new List<double>();
                var hBends = new List<double>();
                for (int view = 0; view < 2; view++)
                {
                    var profile = new List<DxfEntity>();
                    foreach (int idx in (view == 0 ? info.TopBendingIndices : info.SideBendingIndices) ?? new List<int>())
                    {
                        if (idx < 0 || idx >= partEnts.Count || partEnts[idx].Points == null || partEnts[idx].Points.Count < 2) continue;
                        DxfEntity bend = partEnts[idx];
                        if (!bend.Points.All(p => p.X >= box.X - 0.5 && p.X <= box.X + box.Width + 0.5 && p.Y >= box.Y - 0.5 && p.Y <= box.Y + box.Height + 0.5))
                        {
                            profile.Add(bend);
                            continue;
                        }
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
                    foreach (double rel in UnfoldBendProfile(profile, view == 0))
                    {
                        if (view == 0) vBends.Add(keepEdgeDistance(rel, box.Width, wVal));
                        else hBends.Add(keepEdgeDistance(rel, box.Height, hVal));
                    }
                }

                // Trained hardware cutouts. The part training is found by door part name, ignoring
                // spaces and case; on an item hinged on the other side than the model, a frame
                // jamb takes the other jamb's training. One that is untrained or misses the
                // hardware drawing is replaced from a sibling model.
                var trainedHardwareIds = new HashSet<string>();
                bool isLeafPart = componentType == "LeafCover" || componentType == "LeafBase";
                bool isFramePart = componentType.StartsWith("Frame", StringComparison.Ordinal);
                bool alongX = isSideStretchHorizontal;
                string trainingName = !mirrorHardware ? partName : partName == "Frame Left" ? "Frame Right" : partName == "Frame Right" ? "Frame Left" : partName;
                foreach (var hw in tiedHardware)
                {
                    HardwareModelDesign hm = hw.Item1;
                    List<DxfEntity> hwEnts = hw.Item4;
                    HardwarePartTraining pt = hm.PartTrainings == null ? null : hm.PartTrainings.Find(p =>
                        string.Equals((p.DoorPartName ?? "").Replace(" ", ""), trainingName.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
                    if (pt == null) continue;
                    if (!pt.IsTrained || AreAllIndicesOutOfRange(pt.PartIndices, hwEnts.Count))
                        pt = FindFallbackPartTraining(hwEnts, hm, pt, designLogic);
                    if (pt == null || getExtents(hwEnts, pt.PartIndices).IsEmpty) continue;
                    trainedHardwareIds.Add(hw.Item2);

                    // Hinge count and heights follow DrawPlateOnTarget: halved for any leaf type
                    // but Single, and spaced along the part's side (door-height) axis. Other
                    // hardware is cut once, whatever its quantity, at the height DrawPlateOnTarget
                    // gives configured cutouts: its clearance row's Height (down from the top for
                    // tower bolts and surface-mounted or concealed closers), else LockDefaultHeight.
                    bool isHinge = string.Equals(hm.Category, "Hinges", StringComparison.OrdinalIgnoreCase);
                    HardwareRow hwRow = db.HardwareItems.First(h => h.Id == hw.Item2);
                    bool isCloser = (hm.Category ?? "").IndexOf("Closer", StringComparison.OrdinalIgnoreCase) >= 0;
                    HardwareClearanceHeight clearance = isHinge || designLogic.HardwareClearances == null ? null : designLogic.HardwareClearances.Find(hc =>
                        string.Equals(hc.Category, hwRow.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(hc.Type, hwRow.Type, StringComparison.OrdinalIgnoreCase));
                    bool fromTop = (hwRow.Type ?? "").Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase) ||
                        ((hwRow.Category ?? "").Equals("Door Closer", StringComparison.OrdinalIgnoreCase) &&
                         ((hwRow.Type ?? "").Equals("Surface Mounted", StringComparison.OrdinalIgnoreCase) || (hwRow.Type ?? "").Equals("Concealed", StringComparison.OrdinalIgnoreCase)));
                    int qty = isHinge ? hw.Item3 : 1;
                    if (isHinge && !string.IsNullOrEmpty(item.LeafType) && !string.Equals(item.LeafType, "Single", StringComparison.OrdinalIgnoreCase)) qty = qty / 2;
                    double heightLen = alongX ? wVal : hVal;
                    double bottomOffset = isLeafPart ? 38.2 : 0.0;
                    // Hinges and closers go on the item's hinge edge (the left, or the lower on a
                    // part lying along X), other hardware on the lock edge; on frame strips all of
                    // it is centred 121 across, as DrawPlateOnTarget centres frame cutouts.
                    bool lowEdge = (isHinge || isCloser) == hingeLeft;
                    for (int k = 0; k < qty; k++)
                    {
                        // Each cutout is placed by its own cluster's box, which may be a view
                        // drawn beside the part, and centred on its height.
                        List<int> cluster = GetHingeClusterIndices(hwEnts, pt, k, qty, alongX);
                        Rect clusterBox = getExtents(hwEnts, cluster);
                        if (clusterBox.IsEmpty) continue;
                        double along = isHinge ? GetHingeYPosition(k, qty, heightLen - bottomOffset, bottomOffset, designLogic.HingeTopOffset, designLogic.HingeBottomOffset, designLogic.HingeTopSecondOffset)
                            : clearance == null ? bottomOffset + designLogic.LockDefaultHeight
                            : fromTop ? heightLen - bottomOffset - clearance.Height : bottomOffset + clearance.Height;
                        double size = alongX ? clusterBox.Height : clusterBox.Width;
                        double edge = isFramePart ? 121.0 - size / 2.0 : lowEdge ? 0.0 : (alongX ? hVal : wVal) - size;
                        Func<Point, Point> mapCutout = p =>
                        {
                            double across = edge + (alongX ? p.Y - clusterBox.Y : p.X - clusterBox.X);
                            return alongX ? new Point(xOffset + along + (p.X - clusterBox.X - clusterBox.Width / 2.0), across)
                                          : new Point(xOffset + across, along + (p.Y - clusterBox.Y - clusterBox.Height / 2.0));
                        };
                        var drawnLines = new List<Tuple<Point, Point>>();
                        foreach (int idx in cluster)
                        {
                            if (idx >= 0 && idx < hwEnts.Count) drawEntity(hwEnts[idx], mapCutout, drawnLines);
                        }
                        if (isHinge) EnsureCompleteHingePocketNotch(target, "CNC_OUTLINE", drawnLines, alongX);
                    }
                }

                // Template cutouts, notches, slots and arcs: every selected entity but a circle
                // with a point (an arc with its centre) inside the part keeps its distance from
                // the nearer edges; the outline, on the edges, is DrawPlateOnTarget's.
                foreach (int idx in info.SelectedIndices ?? new List<int>())
                {
                    if (idx < 0 || idx >= partEnts.Count || partEnts[idx].Type == "CIRCLE") continue;
                    DxfEntity ent = partEnts[idx];
                    if (ent.Type == "ARC" ? isInner(new Point(ent.CenterX, ent.CenterY)) : ent.Points != null && ent.Points.Any(isInner)) drawEntity(ent, mapPart, null);
                }

                // Template holes: with the part's hole array on, GenerateDynamicHoleArray replaces
                // the circles it handles with rows fitted to the new size; the rest keep their
                // distance from the nearer edges.
                List<int> circleIdx = (info.SelectedIndices ?? new List<int>()).Where(idx => idx >= 0 && idx < partEnts.Count && partEnts[idx].Type == "CIRCLE").ToList();
                var handledCircles = new HashSet<int>();
                var generatedHoles = new List<DxfEntity>();
                if (info.EnableDynamicHoleArray)
                    GenerateDynamicHoleArray(info, circleIdx, partEnts, box.X, box.Right, box.Y, box.Bottom, box.Width, box.Height, wVal - box.Width, hVal - box.Height, handledCircles, generatedHoles);
                foreach (DxfEntity hole in generatedHoles)
                {
                    target.DrawCircle("CNC_OUTLINE", xOffset + hole.CenterX - box.X, hole.CenterY - box.Y, hole.Radius);
                }
                foreach (int idx in circleIdx)
                {
                    if (!handledCircles.Contains(idx)) drawEntity(partEnts[idx], mapPart, null);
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

        /// <summary>
        /// Unfolds a bending profile drawn beside its part. Its segments are walked end to end
        /// from the free end nearer the part's low edge (the lower X for a top profile, the lower
        /// Y for a side one), and each corner gives a bend at the summed length of the segments
        /// before it; collinear pieces make no corner. A C channel of 40, 900 and 40 gives bends
        /// at 40 and 940.
        /// </summary>
        private static List<double> UnfoldBendProfile(List<DxfEntity> profile, bool alongX)
        {
            var segs = new List<Tuple<Point, Point>>();
            foreach (DxfEntity ent in profile)
            {
                for (int s = 0; s < (ent.IsClosed ? ent.Points.Count : ent.Points.Count - 1); s++)
                    segs.Add(Tuple.Create(ent.Points[s], ent.Points[(s + 1) % ent.Points.Count]));
            }
            Func<Point, Point, bool> same = (a, b) => Math.Abs(a.X - b.X) < 0.5 && Math.Abs(a.Y - b.Y) < 0.5;
            List<Point> ends = segs.SelectMany(sg => new[] { sg.Item1, sg.Item2 }).ToList();
            List<Point> free = ends.Where(p => ends.Count(q => same(p, q)) == 1).ToList();
            var bends = new List<double>();
            if (ends.Count == 0) return bends;
            Point at = (free.Count > 0 ? free : ends).OrderBy(p => alongX ? p.X : p.Y).First();
            double length = 0, dirX = 0, dirY = 0;
            while (true)
            {
                var next = segs.Find(sg => same(sg.Item1, at) || same(sg.Item2, at));
                if (next == null) break;
                segs.Remove(next);
                Point to = same(next.Item1, at) ? next.Item2 : next.Item1;
                double dx = to.X - at.X, dy = to.Y - at.Y, len = Math.Sqrt(dx * dx + dy * dy);
                if (length > 0 && Math.Abs(dirX * dy - dirY * dx) > 0.01 * len) bends.Add(length);
                length += len;
                if (len > 0) { dirX = dx / len; dirY = dy / len; }
                at = to;
            }
            return bends;
        }
    }
}
