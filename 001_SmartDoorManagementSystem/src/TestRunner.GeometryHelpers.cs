/*
 * Supplies the geometry helpers a door-design window relies on. They place hinge heights along a
 * frame, find a substitute trained hardware part in sibling models, and close a hinge-pocket
 * outline that is one side short. They also work out per-part stretch amounts for resizing a
 * template door and group a row of drilled holes into clusters. GetPartScaleFactors is the only
 * instance member: it reads the window's designLogic settings and the txtActiveLeafW text box,
 * while the other methods work only on their arguments. FindFallbackPartTraining relies on
 * AreAllIndicesOutOfRange, and EnsureCompleteHingePocketNotch relies on HasMatchingLine.
 * FormDynamicHoleClusters sorts the track's circle indices in place before grouping them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.Windows.Documents;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Returns the Y of hinge k out of qty, with Y growing upward. Hinge 0 sits topOffset below
        /// yTop and hinge 1 sits bottomOffset above yBot. Hinge 2 is their midpoint when qty is 3,
        /// otherwise a second top hinge topSecondOffset further down. Hinges from k 3 on are spread
        /// evenly between that second top hinge and the bottom one. Example: yTop 2000, yBot 0,
        /// both offsets 200 and qty 5 give 1800, 200 and 1550, then a step of (1550 - 200) / 3 =
        /// 450, so k 3 is 1100 and k 4 is 650.
        /// </summary>
        private static double GetHingeYPosition(int k, int qty, double yTop, double yBot, double topOffset, double bottomOffset, double topSecondOffset = 250.0)
        {
            if (k == 0)
                return yTop - topOffset;
            if (k == 1)
                return yBot + bottomOffset;
            if (k == 2 && qty == 3)
            {
                double gapTop = yTop - topOffset;
                double gapBot = yBot + bottomOffset;
                return gapBot + (gapTop - gapBot) / 2.0;
            }
            if (k == 2)
                return yTop - topOffset - topSecondOffset;
            double yBottom = yBot + bottomOffset;
            double yTop2 = yTop - topOffset - topSecondOffset;
            // With three or fewer hinges there is no k of 3 or more, so such a k falls back to the
            // bottom position.
            if (qty <= 3)
                return yBottom;
            // The qty - 3 extra hinges split the span between the second top hinge and the bottom
            // hinge into extra + 1 equal steps; for qty 4 the single extra hinge lands halfway, at
            // 875 with the numbers above.
            int extra = qty - 3;
            int divisions = extra + 1;
            double step = (yTop2 - yBottom) / divisions;
            int stackIndex = k - 2;
            // A k at or beyond qty would step past the bottom hinge, so it is pinned to the bottom
            // position instead.
            if (stackIndex > extra)
                return yBottom;
            return yTop2 - (stackIndex * step);
        }

        /// <summary>
        /// Returns true when the list is null or empty, or when not one index lies in 0 to
        /// entityCount - 1; a single valid index is enough to return false.
        /// </summary>
        private static bool AreAllIndicesOutOfRange(List<int> indices, int entityCount)
        {
            if (indices == null || indices.Count == 0)
                return true;
            foreach (int idx in indices)
            {
                if (idx >= 0 && idx < entityCount)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Searches the other hardware models that share the current model's category, brand and
        /// model name (case-insensitive) but not its Id, for a trained part that can replace
        /// invalidPt. An exact part-name match wins; otherwise the first trained part in the same
        /// name group is taken. Names holding Skin, Cover or Base form one group and names holding
        /// Frame form another. A match is returned only if at least one of its indices lands inside
        /// hwEnts; otherwise the next model is tried, and null comes back when none qualifies.
        /// </summary>
        private static HardwarePartTraining FindFallbackPartTraining(
            List<DxfEntity> hwEnts,
            HardwareModelDesign currentModel,
            HardwarePartTraining invalidPt,
            DesignLogicSettings designLogic)
        {
            // Without settings, a part to replace or hardware entities there is nothing to search,
            // so null is returned.
            if (designLogic == null || designLogic.HardwareModels == null || invalidPt == null || hwEnts == null)
                return null;

            foreach (var otherModel in designLogic.HardwareModels)
            {
                // The model whose training failed is skipped, so its own invalid part is never
                // offered back.
                if (otherModel.Id == currentModel.Id)
                    continue;
                if (!string.Equals(otherModel.Category, currentModel.Category, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(otherModel.Brand, currentModel.Brand, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(otherModel.ModelName, currentModel.ModelName, StringComparison.OrdinalIgnoreCase) ||
                    otherModel.PartTrainings == null)
                    continue;

                var match = otherModel.PartTrainings.Find(p =>
                    string.Equals(p.DoorPartName, invalidPt.DoorPartName, StringComparison.OrdinalIgnoreCase) && p.IsTrained);

                // Grouping by name lets a part called Cover borrow a trained Skin part; a name
                // containing both Skin and Frame belongs to both groups.
                if (match == null)
                {
                    string invalidName = invalidPt.DoorPartName ?? "";
                    bool invalidIsSkin = invalidName.IndexOf("Skin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         invalidName.IndexOf("Cover", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         invalidName.IndexOf("Base", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool invalidIsFrame = invalidName.IndexOf("Frame", StringComparison.OrdinalIgnoreCase) >= 0;

                    foreach (var candidate in otherModel.PartTrainings)
                    {
                        if (!candidate.IsTrained)
                            continue;
                        string candidateName = candidate.DoorPartName ?? "";
                        bool candidateIsSkin = candidateName.IndexOf("Skin", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                               candidateName.IndexOf("Cover", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                               candidateName.IndexOf("Base", StringComparison.OrdinalIgnoreCase) >= 0;
                        bool candidateIsFrame = candidateName.IndexOf("Frame", StringComparison.OrdinalIgnoreCase) >= 0;
                        if ((invalidIsSkin && candidateIsSkin) || (invalidIsFrame && candidateIsFrame))
                        {
                            match = candidate;
                            break;
                        }
                    }
                }

                // A candidate whose indices all miss hwEnts cannot be drawn on this hardware, so
                // it is dropped and later models are tried.
                if (match != null && !AreAllIndicesOutOfRange(match.PartIndices, hwEnts.Count))
                    return match;
            }
            return null;
        }

        // Helper method to close an open hinge pocket notch
        private static void EnsureCompleteHingePocketNotch(DrawingTarget target, string layer, List<Tuple<Point, Point>> drawnLines, bool isPartHorizontal)
        {
            // Nothing is drawn for a missing target or an empty line list.
            if (drawnLines == null || drawnLines.Count == 0 || target == null) return;
            // The pocket is taken as the bounding box of all drawn line endpoints.
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            foreach (var line in drawnLines)
            {
                minX = Math.Min(minX, Math.Min(line.Item1.X, line.Item2.X));
                maxX = Math.Max(maxX, Math.Max(line.Item1.X, line.Item2.X));
                minY = Math.Min(minY, Math.Min(line.Item1.Y, line.Item2.Y));
                maxY = Math.Max(maxY, Math.Max(line.Item1.Y, line.Item2.Y));
            }
            double width = maxX - minX;
            double height = maxY - minY;
            // Boxes under 5 or over 300 units on either side are not treated as a hinge pocket and
            // are left alone.
            if (width < 5 || height < 5 || width > 300 || height > 300) return;

            // For horizontal parts the minY edge is called top and the maxY edge bottom. Each test
            // needs one line drawn end to end along that edge, within HasMatchingLine's 5-unit
            // tolerance.
            if (isPartHorizontal)
            {
                bool hasLeft    = HasMatchingLine(drawnLines, minX, minY, minX, maxY);
                bool hasRight   = HasMatchingLine(drawnLines, maxX, minY, maxX, maxY);
                bool hasBottom  = HasMatchingLine(drawnLines, minX, maxY, maxX, maxY);
                bool hasTop     = HasMatchingLine(drawnLines, minX, minY, maxX, minY);

                // Only the first matching pattern adds a line, so at most one edge is closed per
                // call. A missing left or right side is drawn when the opposite side and one
                // horizontal edge exist; the maxY edge is drawn when only the two sides exist.
                if (hasLeft && hasBottom && !hasRight) { target.DrawLine(layer, maxX, minY, maxX, maxY); return; }
                if (hasRight && hasBottom && !hasLeft) { target.DrawLine(layer, minX, minY, minX, maxY); return; }
                if (hasLeft && hasTop && !hasRight)    { target.DrawLine(layer, maxX, minY, maxX, maxY); return; }
                if (hasRight && hasTop && !hasLeft)    { target.DrawLine(layer, minX, minY, minX, maxY); return; }
                if (hasLeft && hasRight && !hasBottom && !hasTop) { target.DrawLine(layer, minX, maxY, maxX, maxY); return; }
            }
            else
            {
                // For vertical parts the naming flips, with maxY as top and minY as bottom, and
                // the edge to add is normally a horizontal one.
                bool hasTop    = HasMatchingLine(drawnLines, minX, maxY, maxX, maxY);
                bool hasBottom = HasMatchingLine(drawnLines, minX, minY, maxX, minY);
                bool hasRight  = HasMatchingLine(drawnLines, maxX, minY, maxX, maxY);
                bool hasLeft   = HasMatchingLine(drawnLines, minX, minY, minX, maxY);

                // A missing minY or maxY edge is drawn when the opposite edge and one side exist;
                // when only top and bottom exist, the maxX side is drawn.
                if (hasTop && hasRight && !hasBottom) { target.DrawLine(layer, minX, minY, maxX, minY); return; }
                if (hasBottom && hasRight && !hasTop) { target.DrawLine(layer, minX, maxY, maxX, maxY); return; }
                if (hasTop && hasLeft && !hasBottom)  { target.DrawLine(layer, minX, minY, maxX, minY); return; }
                if (hasBottom && hasLeft && !hasTop)  { target.DrawLine(layer, minX, maxY, maxX, maxY); return; }
                if (hasTop && hasBottom && !hasLeft && !hasRight) { target.DrawLine(layer, maxX, minY, maxX, maxY); return; }
            }
        }

        /// <summary>
        /// Tells whether any line joins (x1, y1) and (x2, y2) in either direction, with every
        /// endpoint coordinate strictly within 5 units; a side split into two shorter lines does
        /// not count.
        /// </summary>
        private static bool HasMatchingLine(List<Tuple<Point, Point>> lines, double x1, double y1, double x2, double y2)
        {
            double tol = 5;
            foreach (var line in lines)
            {
                bool m1 = Math.Abs(line.Item1.X - x1) < tol && Math.Abs(line.Item1.Y - y1) < tol &&
                          Math.Abs(line.Item2.X - x2) < tol && Math.Abs(line.Item2.Y - y2) < tol;
                bool m2 = Math.Abs(line.Item1.X - x2) < tol && Math.Abs(line.Item1.Y - y2) < tol &&
                          Math.Abs(line.Item2.X - x1) < tol && Math.Abs(line.Item2.Y - y1) < tol;
                if (m1 || m2) return true;
            }
            return false;
        }
        /// <summary>
        /// Works out how much a template part must grow in width (deltaW) and height (deltaH) to
        /// fit the real opening, and which drawing axis the top and side stretches run along.
        /// Opening changes come from the model's template sizes. Leaf changes also allow for bottom
        /// clearance and, for double leaves, half the width change. Leaf &amp; Half items use real
        /// active and inactive leaf widths. A custom part with the same name overrides the built-in
        /// rules for covers, jambs, headers and VP Top.
        /// </summary>
        private void GetPartScaleFactors(string partName, PartSelectionInfo info, DoorModelDesign model,
                                         double actualWidth, double actualHeight, double actualJamb,
                                         List<DxfEntity> templateEntities, string itemLeafType,
                                         out double deltaW, out double deltaH, out bool isTopStretchHorizontal, out bool isSideStretchHorizontal,
                                         double actualUndercut = 10.0, double activeLeafW = 0, double inactiveLeafW = 0)
        {
            // All outputs start at zero and false, so an early return leaves the part unstretched.
            deltaW = 0;
            deltaH = 0;
            isTopStretchHorizontal = false;
            isSideStretchHorizontal = false;

            if (model == null || info == null || string.IsNullOrEmpty(partName))
                return;

            // A template size of 0 or less yields a zero delta rather than the full actual size.
            double deltaH_so = model.SOHeight > 0 ? (actualHeight - model.SOHeight) : 0;
            // Template clearance is the model's own value, else 0 for a Bottom Frame door, else
            // the settings' leaf bottom clearance, else 10.
            double underClearance = model.UnderClearance > 0 ? model.UnderClearance 
                                   : (string.Equals(model.BottomType, "Bottom Frame", StringComparison.OrdinalIgnoreCase) ? 0 
                                      : (designLogic != null && designLogic.LeafBottomClearance > 0 ? designLogic.LeafBottomClearance : 10.0));
            // The leaf grows by the opening change less any extra undercut. Example: template SO
            // height 2100, actual 2200, actualUndercut 15 and clearance 10 give deltaH_so 100,
            // deltaH_undercut 5 and deltaH_leaf 95.
            double deltaH_undercut = actualUndercut - underClearance;
            double deltaH_leaf = deltaH_so - deltaH_undercut;
            double deltaW_so = model.SOWidth > 0 ? (actualWidth - model.SOWidth) : 0;
            double deltaH_jamb = model.JambDepth > 0 ? (actualJamb - model.JambDepth) : 0;
            // DOUBLE and LEAF & HALF models split the width change evenly between two leaves; the
            // Leaf & Half branch below replaces this split with real leaf widths.
            double deltaW_leaf = (string.Equals(model.DoorLeafType, "DOUBLE", StringComparison.OrdinalIgnoreCase) ||
                                  string.Equals(model.DoorLeafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase)) ? (deltaW_so / 2) : deltaW_so;

            if (string.Equals(itemLeafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase))
            {
                // The active width comes from the argument, then the txtActiveLeafW text box, then
                // the model, then 1002; a failed parse leaves 0, so the model value is tried next.
                double activeW = (activeLeafW > 0) ? activeLeafW : 0;
                if (activeW <= 0 && txtActiveLeafW != null && !string.IsNullOrEmpty(txtActiveLeafW.Text))
                    double.TryParse(txtActiveLeafW.Text, out activeW);
                if (activeW <= 0) activeW = model.ActiveLeafW > 0 ? model.ActiveLeafW : 1002.0;
                
                double lhSideClearance = designLogic != null ? designLogic.LeafSideClearance : 3.0;
                double lhFrameFaceWidth = designLogic != null && designLogic.FrameFaceWidth > 0 ? designLogic.FrameFaceWidth : 40.0;
                double lhLeafBetweenGap = designLogic != null && designLogic.LeafBetweenGap > 0 ? designLogic.LeafBetweenGap : 4.0;
                // Width taken by two frame faces, the gap between leaves and two side clearances;
                // with the defaults 40, 4 and 3 this is 80 + 4 + 6 = 90.
                double lhUsed = (2 * lhFrameFaceWidth) + lhLeafBetweenGap + (2 * lhSideClearance);
                
                // 150 units are held back for the inactive leaf before the active width is capped.
                double inactiveGrip = 150.0;
                double groupAvailableW = actualWidth - lhUsed - inactiveGrip;

                // Safeguard: Cap active leaf width if it exceeds the available LH space
                if (activeW > groupAvailableW)
                {
                    activeW = groupAvailableW;
                }

                // The 200 floor is applied after the cap, so on a very narrow opening the floor
                // wins over the cap.
                if (activeW < 200) activeW = 200;
                
                // The inactive leaf takes what is left: actualWidth 1500, lhUsed 90 and activeW
                // 1002 leave 408.
                double inactiveW = inactiveLeafW > 0 ? inactiveLeafW 
                                 : (actualWidth - lhUsed - activeW);

                // A part counts as inactive when it is the model's inactive cover or base object
                // itself. It also counts when it is a custom part bound to this selection whose
                // relation is Inactive Leaf or whose name contains inactive.
                bool isInactive = ReferenceEquals(info, model.InactiveCover) || ReferenceEquals(info, model.InactiveBase);
                if (!isInactive && model.CustomParts != null)
                {
                    var cp = model.CustomParts.Find(p => ReferenceEquals(p.SelectionInfo, info));
                    if (cp != null)
                    {
                        isInactive = string.Equals(cp.Relation, "Inactive Leaf", StringComparison.OrdinalIgnoreCase) || 
                                     (cp.PartName != null && cp.PartName.IndexOf("inactive", StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                }

                // A second test works by name: partName containing inactive, or a same-named
                // custom part with relation Inactive Leaf; either test is enough.
                bool isByName = partName.IndexOf("inactive", StringComparison.OrdinalIgnoreCase) >= 0;
                if (!isByName && model.CustomParts != null)
                {
                    var cpByName = model.CustomParts.Find(p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
                    if (cpByName != null)
                    {
                        isByName = string.Equals(cpByName.Relation, "Inactive Leaf", StringComparison.OrdinalIgnoreCase);
                    }
                }

                bool isInactiveTarget = isInactive || isByName;

                double originalLeafW = 0;
                if (isInactiveTarget)
                {
                    // Without a stored leaf width, the smaller of the part's width and height
                    // stands in for the template leaf width.
                    originalLeafW = model.InactiveLeafW > 0 ? model.InactiveLeafW : Math.Min(info.Width, info.Height);
                }
                else
                {
                    originalLeafW = model.ActiveLeafW > 0 ? model.ActiveLeafW : Math.Min(info.Width, info.Height);
                }

                // A width of 50 or less is replaced by half of the template opening less lhUsed,
                // or by 837.5 if that is not positive.
                if (originalLeafW <= 50)
                {
                    originalLeafW = (model.SOWidth - lhUsed) / 2.0;
                    if (originalLeafW <= 0) originalLeafW = 837.5;
                }

                // This replaces the halved width change with the target leaf width minus the
                // template leaf width.
                deltaW_leaf = isInactiveTarget ? (inactiveW - originalLeafW) : (activeW - originalLeafW);
            }

            // Name tests are case-insensitive substrings, so one name can hit several groups and
            // the effects below add up. Left Cover is both cover and jamb, head also matches
            // header, and Bottom counts as a header.
            bool isCover = partName.IndexOf("cover", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           partName.IndexOf("base", StringComparison.OrdinalIgnoreCase) >= 0 ||
                           partName.IndexOf("skin", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isJamb = partName.IndexOf("left", StringComparison.OrdinalIgnoreCase) >= 0 ||
                          partName.IndexOf("right", StringComparison.OrdinalIgnoreCase) >= 0 ||
                          partName.IndexOf("jamb", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isHeader = partName.IndexOf("header", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            partName.IndexOf("head", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            partName.IndexOf("bottom", StringComparison.OrdinalIgnoreCase) >= 0;

            double partW = info.Width;
            double partH = info.Height;
            // When the selection carries no size, it is measured from the bounding box of its
            // entities' points. Indices outside the template and entities without points are
            // skipped, and the size stays 0 by 0 if nothing is found.
            if (partW == 0 && partH == 0 && info.SelectedIndices != null && info.SelectedIndices.Count > 0 && templateEntities != null)
            {
                double pMinX = double.MaxValue, pMaxX = double.MinValue, pMinY = double.MaxValue, pMaxY = double.MinValue;
                bool hasPoints = false;
                foreach (int idx in info.SelectedIndices)
                {
                    if (idx >= 0 && idx < templateEntities.Count)
                    {
                        var ent = templateEntities[idx];
                        if (ent.Points != null && ent.Points.Count > 0)
                        {
                            foreach (var pt in ent.Points)
                            {
                                pMinX = Math.Min(pMinX, pt.X);
                                pMaxX = Math.Max(pMaxX, pt.X);
                                pMinY = Math.Min(pMinY, pt.Y);
                                pMaxY = Math.Max(pMaxY, pt.Y);
                                hasPoints = true;
                            }
                        }
                    }
                }
                if (hasPoints)
                {
                    partW = pMaxX - pMinX;
                    partH = pMaxY - pMinY;
                }
            }

            // Covers are always Leaf even when they also match a jamb or header word; other parts
            // take the relation of a same-named custom part, or Leaf.
            string partType = "Leaf";
            if (isCover) partType = "Leaf";
            else if (isJamb || isHeader) partType = "Frame";
            else if (model.CustomParts != null)
            {
                var cp = model.CustomParts.Find(p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
                if (cp != null) partType = cp.Relation ?? "Leaf";
            }

            // Frame, Vp and Transom parts span the whole opening and take the full width change;
            // leaf parts take the per-leaf change.
            double hStretch = (string.Equals(partType, "Frame", StringComparison.OrdinalIgnoreCase) || 
                               string.Equals(partType, "Vp", StringComparison.OrdinalIgnoreCase) ||
                               string.Equals(partType, "Transom", StringComparison.OrdinalIgnoreCase)) ? deltaW_so : deltaW_leaf;

            // Stretch direction detection: explicit top direction label first, then part dimensions
            bool topIsHorizontal = false;
            bool topDetected = false;
            // Only confirmed directions are used, and the marker entity must lie within the
            // template; its axis is the longer side of its point bounding box.
            if (info != null && info.DirectionsConfirmed && info.TopDirectionLineIndex >= 0 && templateEntities != null && info.TopDirectionLineIndex < templateEntities.Count)
            {
                var topDirEnt = templateEntities[info.TopDirectionLineIndex];
                if (topDirEnt != null)
                {
                    double topLen = 0, topVert = 0;
                    if (topDirEnt.Points != null && topDirEnt.Points.Count > 0)
                    {
                        double tMinX = double.MaxValue, tMaxX = double.MinValue, tMinY = double.MaxValue, tMaxY = double.MinValue;
                        foreach (var pt in topDirEnt.Points)
                        {
                            tMinX = Math.Min(tMinX, pt.X); tMaxX = Math.Max(tMaxX, pt.X);
                            tMinY = Math.Min(tMinY, pt.Y); tMaxY = Math.Max(tMaxY, pt.Y);
                        }
                        topLen = tMaxX - tMinX; topVert = tMaxY - tMinY;
                    }
                    else if (topDirEnt.Type == "CIRCLE" || topDirEnt.Type == "ARC") { topLen = topDirEnt.Radius * 2; topVert = topDirEnt.Radius * 2; }
                    // A circle or arc without points has equal extents, so it marks the direction
                    // as detected but not horizontal.
                    if (topLen > 0 || topVert > 0) { topIsHorizontal = topLen > topVert; topDetected = true; }
                }
            }

            bool sideIsHorizontal = false;
            bool sideDetected = false;
            if (info != null && info.DirectionsConfirmed && info.SideDirectionLineIndex >= 0 && templateEntities != null && info.SideDirectionLineIndex < templateEntities.Count)
            {
                var sideDirEnt = templateEntities[info.SideDirectionLineIndex];
                if (sideDirEnt != null)
                {
                    double sideLen = 0, sideVert = 0;
                    if (sideDirEnt.Points != null && sideDirEnt.Points.Count > 0)
                    {
                        double sMinX = double.MaxValue, sMaxX = double.MinValue, sMinY = double.MaxValue, sMaxY = double.MinValue;
                        foreach (var pt in sideDirEnt.Points)
                        {
                            sMinX = Math.Min(sMinX, pt.X); sMaxX = Math.Max(sMaxX, pt.X);
                            sMinY = Math.Min(sMinY, pt.Y); sMaxY = Math.Max(sMaxY, pt.Y);
                        }
                        sideLen = sMaxX - sMinX; sideVert = sMaxY - sMinY;
                    }
                    else if (sideDirEnt.Type == "CIRCLE" || sideDirEnt.Type == "ARC") { sideLen = sideDirEnt.Radius * 2; sideVert = sideDirEnt.Radius * 2; }
                    if (sideLen > 0 || sideVert > 0) { sideIsHorizontal = sideLen > sideVert; sideDetected = true; }
                }
            }

            // Without a marker the part's shape decides: top runs along X for a wider-than-tall
            // part, and side runs along X otherwise. A square part gets a vertical top and a
            // horizontal side.
            if (!topDetected) topIsHorizontal = partW > partH;
            if (!sideDetected) sideIsHorizontal = partW <= partH;

            // For covers, jambs and headers the shape always overrides any marker. Covers and
            // jambs put the side stretch along the long axis, and headers put the top stretch
            // along it.
            if (isCover || isJamb || isHeader)
            {
                bool topHorizontal = partW > partH;
                if (isCover)
                {
                    if (topHorizontal)
                    {
                        topIsHorizontal = false;
                        sideIsHorizontal = true;
                    }
                    else
                    {
                        topIsHorizontal = true;
                        sideIsHorizontal = false;
                    }
                }
                else if (isJamb)
                {
                    if (topHorizontal)
                    {
                        topIsHorizontal = false;
                        sideIsHorizontal = true;
                    }
                    else
                    {
                        topIsHorizontal = true;
                        sideIsHorizontal = false;
                    }
                }
                else if (isHeader)
                {
                    if (topHorizontal)
                    {
                        topIsHorizontal = true;
                        sideIsHorizontal = false;
                    }
                    else
                    {
                        topIsHorizontal = false;
                        sideIsHorizontal = true;
                    }
                }
            }

            bool customPartFound = false;
            DoorModelDesign.CustomPartDesign cpDesign = null;
            if (model.CustomParts != null)
            {
                cpDesign = model.CustomParts.Find(p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
                if (cpDesign != null) customPartFound = true;
            }

            if (customPartFound && cpDesign != null)
            {
                // A custom part marked None, or with neither stretch ticked, keeps its size but
                // still reports the detected directions.
                bool isNone = cpDesign.StretchNone || (!cpDesign.StretchHeight && !cpDesign.StretchSide);
                if (isNone)
                {
                    deltaW = 0;
                    deltaH = 0;
                    isTopStretchHorizontal = topIsHorizontal;
                    isSideStretchHorizontal = sideIsHorizontal;
                    return;
                }

                if (cpDesign.StretchHeight)
                {
                    // Height stretch follows the side axis and uses the leaf change for the Leaf
                    // relation, the opening change for all others.
                    double stretchVal = string.Equals(cpDesign.Relation, "Leaf", StringComparison.OrdinalIgnoreCase) ? deltaH_leaf : deltaH_so;
                    if (sideIsHorizontal)
                        deltaW += stretchVal;
                    else
                        deltaH += stretchVal;
                }

                // Side stretch follows the top axis; jambs add the jamb depth change on that same
                // axis, and headers add it on the side axis.
                if (cpDesign.StretchSide)
                {
                    if (topIsHorizontal)
                        deltaW += hStretch;
                    else
                        deltaH += hStretch;

                    if (isJamb)
                    {
                        if (topIsHorizontal)
                            deltaW += deltaH_jamb;
                        else
                            deltaH += deltaH_jamb;
                    }
                    else if (isHeader)
                    {
                        if (sideIsHorizontal)
                            deltaW += deltaH_jamb;
                        else
                            deltaH += deltaH_jamb;
                    }
                }

                // Returning here keeps the built-in rules below from adding a second stretch to a
                // custom part.
                isTopStretchHorizontal = topIsHorizontal;
                isSideStretchHorizontal = sideIsHorizontal;
                return;
            }

            // Built-in rules: covers take the leaf height change and jambs the opening height
            // change, along the side axis. Example: a Left Jamb drawn 50 wide and 2100 tall gets
            // topIsHorizontal true, so deltaH gains deltaH_so and deltaW gains the jamb depth
            // change.
            bool isVertical = isCover || isJamb;

            if (isVertical)
            {
                double availH = isCover ? deltaH_leaf : deltaH_so;
                if (sideIsHorizontal)
                    deltaW += availH;
                else
                    deltaH += availH;
            }

            // Covers, headers and the exact names VP Top or VPTop take the width change along the
            // top axis.
            bool isHorizontal = isCover || isHeader || 
                                string.Equals(partName, "VP Top", StringComparison.OrdinalIgnoreCase) || 
                                string.Equals(partName, "VPTop", StringComparison.OrdinalIgnoreCase);

            if (isHorizontal)
            {
                if (topIsHorizontal)
                    deltaW += hStretch;
                else
                    deltaH += hStretch;
            }

            // The jamb depth change goes along a jamb's top axis and a header's side axis. A
            // header drawn 1000 wide and 50 tall gains the full width change in deltaW and the
            // depth change in deltaH.
            if (isJamb)
            {
                if (topIsHorizontal)
                    deltaW += deltaH_jamb;
                else
                    deltaH += deltaH_jamb;
            }
            else if (isHeader)
            {
                if (sideIsHorizontal)
                    deltaW += deltaH_jamb;
                else
                    deltaH += deltaH_jamb;
            }

            isTopStretchHorizontal = topIsHorizontal;
            isSideStretchHorizontal = sideIsHorizontal;
        }

        /// <summary>
        /// Groups the circles of one hole track into clusters of closely and evenly spaced holes.
        /// Positions are measured along the track's axis from the outline's minimum X or Y. The
        /// track's CircleIndices are sorted in place along that axis first, so the caller sees them
        /// in that order afterwards.
        /// </summary>
        private List<DynamicHoleCluster> FormDynamicHoleClusters(DynamicHoleTrack tr, List<DxfEntity> list3, double outlineMinX, double outlineMinY)
        {
            if (tr.IsHorizontal)
                tr.CircleIndices.Sort((a, b) => list3[a].CenterX.CompareTo(list3[b].CenterX));
            else
                tr.CircleIndices.Sort((a, b) => list3[a].CenterY.CompareTo(list3[b].CenterY));

            // spacings[s] is the gap between holes s and s + 1 after sorting.
            List<double> spacings = new List<double>();
            for (int s = 0; s < tr.CircleIndices.Count - 1; s++)
            {
                double p1 = tr.IsHorizontal ? list3[tr.CircleIndices[s]].CenterX : list3[tr.CircleIndices[s]].CenterY;
                double p2 = tr.IsHorizontal ? list3[tr.CircleIndices[s + 1]].CenterX : list3[tr.CircleIndices[s + 1]].CenterY;
                spacings.Add(p2 - p1);
            }
            // A flagged gap keeps its two holes in the same cluster; any unflagged gap starts a
            // new cluster.
            bool[] isInterClusterGap = new bool[spacings.Count];
            for (int s = 0; s < spacings.Count; s++)
            {
                // A gap of 30 or less is flagged when at least one other gap is within 2 units of
                // it, the count including the gap itself. Example: centers 0, 20, 40, 500, 520,
                // 540 give gaps 20, 20, 460, 20, 20. The four 20s are flagged and 460 is not, so
                // two three-hole clusters form.
                if (spacings[s] <= 30.0)
                {
                    int neighbors = 0;
                    for (int n = 0; n < spacings.Count; n++)
                    {
                        if (Math.Abs(spacings[n] - spacings[s]) <= 2.0) neighbors++;
                    }
                    if (neighbors >= 2) isInterClusterGap[s] = true;
                    else if (spacings[s] <= 25.0)
                    {
                        // A lone gap of 25 or less still joins its pair when each neighbouring
                        // gap, or the track end, is at least three times larger. Centers 0, 10,
                        // 300 give gaps 10 and 290, so 0 and 10 pair up and 300 stands alone.
                        bool isIsolatedMin = (s == 0 || spacings[s - 1] >= 3.0 * spacings[s]);
                        bool isIsolatedMax = (s == spacings.Count - 1 || spacings[s + 1] >= 3.0 * spacings[s]);
                        if (isIsolatedMin && isIsolatedMax) isInterClusterGap[s] = true;
                    }
                }
            }
            // Each cluster keeps the first hole's offset as BasePos and records the other holes as
            // offsets from it; radius and layer come from the first hole only.
            List<DynamicHoleCluster> clusters = new List<DynamicHoleCluster>();
            DynamicHoleCluster currentCluster = null;
            for (int s = 0; s < tr.CircleIndices.Count; s++)
            {
                var ent = list3[tr.CircleIndices[s]];
                double offsetInOutline = tr.IsHorizontal ? (ent.CenterX - outlineMinX) : (ent.CenterY - outlineMinY);
                if (currentCluster == null)
                {
                    currentCluster = new DynamicHoleCluster
                    {
                        BasePos = offsetInOutline,
                        Radius = ent.Radius,
                        Layer = ent.Layer
                    };
                    currentCluster.Offsets.Add(0);
                }
                else
                {
                    if (s > 0 && isInterClusterGap[s - 1])
                    {
                        currentCluster.Offsets.Add(offsetInOutline - currentCluster.BasePos);
                    }
                    else
                    {
                        clusters.Add(currentCluster);
                        currentCluster = new DynamicHoleCluster
                        {
                            BasePos = offsetInOutline,
                            Radius = ent.Radius,
                            Layer = ent.Layer
                        };
                        currentCluster.Offsets.Add(0);
                    }
                }
            }
            // The last open cluster is added here; an empty track yields an empty list, and a
            // single hole yields one cluster with offset 0.
            if (currentCluster != null) clusters.Add(currentCluster);
            return clusters;
        }
    }
}
