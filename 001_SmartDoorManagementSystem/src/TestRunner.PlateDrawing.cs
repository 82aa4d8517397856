/*
 * Lays out a flat door or frame plate on a DrawingTarget, and finds how close a point lies to
 * drawing entities for picking. DrawPlateOnTarget draws the outline and bend lines first. It then
 * places each hardware cutout, using db.HardwareItems for the category and designLogic for the
 * heights. After that it adds a name label and an optional part marking from GetPartMarkingText,
 * and ends with two calls to DrawDetailedDimensionsWithAntiCollision. The static distance helpers
 * all end in DistanceToLineSegment or DistanceToCircleOrArc. GetHingeClusterIndices groups a
 * part's cutout indices with ClusterCutoutIndices, which compares bounding-box centres from
 * GetCutoutCenterX/Y, and then picks one cluster for each hinge ordinal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;          
using System.Windows.Input;             
using System.Windows.Shapes;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// True only when both arguments are non-null and the hardware's DoorModelId is non-empty
        /// and matches model.Id, ignoring case. Hardware with an empty DoorModelId is never tied to
        /// any model.
        /// </summary>
        internal static bool IsHardwareModelTiedToDoorModel(HardwareModelDesign hm, DoorModelDesign model)
        {
            if (hm == null || model == null) return false;
            if (!string.IsNullOrEmpty(hm.DoorModelId))
                return string.Equals(hm.DoorModelId, model.Id, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        /// <summary>
        /// Builds the label for one part from the format, mode and handing controls. modelIndex is
        /// zero-based and partIndexInModel is used as given. For model 0, part 3, Alphabet gives
        /// "A03" and any other non-Custom format gives "01-3". In block-wise mode they give "A" and
        /// "01".
        /// </summary>
        private string GetPartMarkingText(int modelIndex, int partIndexInModel, string handing = null)
        {
            // With nothing selected the format is taken as Alphabet. Any selected text other than
            // Alphabet or Custom falls through to the numeric code.
            var formatOption = (cbPartMarkingFormat != null && cbPartMarkingFormat.SelectedItem != null) ? cbPartMarkingFormat.SelectedItem.ToString() : "Alphabet";
            bool isAlpha = string.Equals(formatOption, "Alphabet", StringComparison.OrdinalIgnoreCase);
            bool isCustom = string.Equals(formatOption, "Custom", StringComparison.OrdinalIgnoreCase);
            bool isBlockWise = (cbPartMarkingMode != null && cbPartMarkingMode.SelectedItem != null &&
                                string.Equals(cbPartMarkingMode.SelectedItem.ToString(), "Block wise", StringComparison.OrdinalIgnoreCase));

            // Model numbers are one-based and padded to two digits: index 0 gives "01", index 99
            // gives "100".
            string numericModelCode = (modelIndex + 1).ToString("D2");
            string alphaModelCode = GetAlphaCode(modelIndex);
            string markingText = "";

            if (isCustom)
            {
                // An empty or whitespace-only custom box falls back to the alphabetic model code,
                // so customBase is never empty here.
                string customBase = (txtPartMarkingCustomFormat != null && !string.IsNullOrWhiteSpace(txtPartMarkingCustomFormat.Text)) ? txtPartMarkingCustomFormat.Text.Trim() : alphaModelCode;
                string effectiveBase = customBase;
                if (customBase.Contains(","))
                {
                    // A comma list supplies one base per model in order. Empty entries are
                    // dropped, so "A,,B" counts as two entries.
                    var baseParts = customBase.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (baseParts.Length > 0)
                    {
                        // Models past the end of the list reuse the last entry, followed by a dash
                        // and the one-based model number. With "X,Y" and modelIndex 3 the base is
                        // "Y-4".
                        effectiveBase = modelIndex < baseParts.Length ? baseParts[modelIndex].Trim() : baseParts[baseParts.Length - 1].Trim() + "-" + (modelIndex + 1);
                    }
                }

                if (isBlockWise)
                {
                    // Block-wise marks the whole model with one label, so no part number is added.
                    // Only trailing '-' and '_' are trimmed, not '/'.
                    markingText = effectiveBase.TrimEnd('-', '_');
                }
                else
                {
                    // A base that already ends in a separator takes the part number directly with
                    // no padding: "D-" and part 7 give "D-7".
                    if (effectiveBase.EndsWith("-") || effectiveBase.EndsWith("_") || effectiveBase.EndsWith("/"))
                    {
                        markingText = $"{effectiveBase}{partIndexInModel}";
                    }
                    else
                    {
                        // Short letter-only bases are padded like the Alphabet format: "AB" and 5
                        // give "AB05". Longer bases, or bases holding digits, get a dash: "ABC"
                        // gives "ABC-5" and "A1" gives "A1-5".
                        bool isPureAlpha = true;
                        for (int i = 0; i < effectiveBase.Length; i++)
                        {
                            if (!char.IsLetter(effectiveBase[i])) { isPureAlpha = false; break; }
                        }
                        if (isPureAlpha && effectiveBase.Length <= 2)
                        {
                            markingText = $"{effectiveBase}{partIndexInModel:D2}";
                        }
                        else
                        {
                            markingText = $"{effectiveBase}-{partIndexInModel}";
                        }
                    }
                }
            }
            else if (isBlockWise)
            {
                markingText = isAlpha ? alphaModelCode : numericModelCode;
            }
            else
            {
                if (isAlpha)
                {
                    markingText = $"{alphaModelCode}{partIndexInModel:D2}";
                }
                else
                {
                    markingText = $"{numericModelCode}-{partIndexInModel}";
                }
            }

            // The handing suffix is added after every branch, block-wise included, but only when
            // the checkbox is ticked and a handing is passed. For example "A03" and " LH" give
            // "A03-LH".
            if (chkPartMarkingHanding != null && chkPartMarkingHanding.IsChecked == true && !string.IsNullOrEmpty(handing))
            {
                markingText = $"{markingText}-{handing.Trim()}";
            }
            return markingText;
        }

        /// <summary>
        /// Converts a zero-based index to spreadsheet-style letters: 0 is "A", 25 is "Z", 26 is
        /// "AA", 701 is "ZZ" and 702 is "AAA". Each pass takes the last letter from i % 26 and then
        /// moves to i / 26 - 1. A negative index skips the loop and returns an empty string.
        /// </summary>
        private static string GetAlphaCode(int index)
        {
            string alpha = "";
            for (int i = index; i >= 0; i = i / 26 - 1)
            {
                alpha = (char)('A' + (i % 26)) + alpha;
            }
            return alpha;
        }

        /// <summary>
        /// Draws dimensions along one axis, one between each pair of neighbouring bend positions,
        /// then one overall dimension beyond them. Segment labels are packed onto stacked levels so
        /// their estimated text spans never overlap. bendPoints must be in the same absolute
        /// coordinates as axisStart.
        /// </summary>
        private void DrawDetailedDimensionsWithAntiCollision(DrawingTarget target, double axisStart, double axisLength,
                                                             List<double> bendPoints, double crossBaseline,
                                                             bool isVertical, bool placeNegative = true)
        {
            // A zero or negative length draws nothing at all.
            if (axisLength <= 0) return;

            // Used only when a single overall dimension is drawn: its text sits 60 from the
            // baseline, on the side chosen by placeNegative.
            double textOffset = placeNegative ? (crossBaseline - 60.0) : (crossBaseline + 60.0);

            if (bendPoints == null || bendPoints.Count == 0)
            {
                // For a vertical axis crossBaseline is the x of both ends and the text offset is
                // the fifth argument. For a horizontal axis these two roles swap.
                if (isVertical)
                    target.DrawDimension(crossBaseline, axisStart, crossBaseline, axisStart + axisLength, textOffset, axisStart + axisLength / 2.0, true);
                else
                    target.DrawDimension(axisStart, crossBaseline, axisStart + axisLength, crossBaseline, axisStart + axisLength / 2.0, textOffset, false);
                return;
            }

            var uniqueBends = new List<double>();
            uniqueBends.Add(axisStart);
            foreach (double bp in bendPoints)
            {
                // Bends within 0.5 of either end are dropped. Bends within 1.0 of a point already
                // kept are merged into it, and the first one seen wins. Because axisStart is
                // already in the list, a bend at axisStart + 0.7 passes the end test but is still
                // merged away.
                if (bp > axisStart + 0.5 && bp < axisStart + axisLength - 0.5)
                {
                    if (!uniqueBends.Exists(p => Math.Abs(p - bp) < 1.0))
                        uniqueBends.Add(bp);
                }
            }
            uniqueBends.Add(axisStart + axisLength);
            // Sorting is done after both endpoints are added, so the input order of bendPoints
            // does not matter.
            uniqueBends.Sort();

            // If every bend was filtered out, only the two endpoints remain and one overall
            // dimension is drawn, just as with no bends.
            if (uniqueBends.Count <= 2)
            {
                if (isVertical)
                    target.DrawDimension(crossBaseline, axisStart, crossBaseline, axisStart + axisLength, textOffset, axisStart + axisLength / 2.0, true);
                else
                    target.DrawDimension(axisStart, crossBaseline, axisStart + axisLength, crossBaseline, axisStart + axisLength / 2.0, textOffset, false);
                return;
            }

            int numSegments = uniqueBends.Count - 1;
            // Greedy interval packing: occupiedSlots holds the right edge of the last label on
            // each level. A segment takes the first level with room, otherwise it opens a new
            // level.
            int[] stackLevels = new int[numSegments];
            List<double> occupiedSlots = new List<double>();

            for (int i = 0; i < numSegments; i++)
            {
                double p1 = uniqueBends[i];
                double p2 = uniqueBends[i + 1];
                double segLen = p2 - p1;

                // Segments this short take level 0 without using up any slot. Segments from 0.1 up
                // to 0.5 do take a slot but are skipped when drawing.
                if (segLen < 0.1)
                {
                    stackLevels[i] = 0;
                    continue;
                }

                double midPos = (p1 + p2) / 2.0;
                string segText = segLen.ToString("F1");
                // The label width is estimated as 9 per character plus 16, with a floor of 50.
                // "250.0" gives 61, "12.5" gives 52, and "5.0" gives 43, raised to 50.
                double textWidth = Math.Max(50.0, segText.Length * 9.0 + 16.0);
                double start = midPos - (textWidth / 2.0);
                double end = midPos + (textWidth / 2.0);

                int assignedLevel = -1;
                for (int lvl = 0; lvl < occupiedSlots.Count; lvl++)
                {
                    // A label needs a gap of 4 after the last label on a level. A label centred at
                    // 100 with width 61 ends at 130.5. The next one, centred at 150, starts at
                    // 119.5, which is before 134.5, so it moves up to level 1.
                    if (start >= occupiedSlots[lvl] + 4.0)
                    {
                        assignedLevel = lvl;
                        occupiedSlots[lvl] = end;
                        break;
                    }
                }

                if (assignedLevel == -1)
                {
                    assignedLevel = occupiedSlots.Count;
                    occupiedSlots.Add(end);
                }

                stackLevels[i] = assignedLevel;
            }

            // Level 0 text sits 50 from the baseline and each further level adds 45.
            double baseOffset = 50.0;
            double levelSpacing = 45.0;

            for (int i = 0; i < numSegments; i++)
            {
                double p1 = uniqueBends[i];
                double p2 = uniqueBends[i + 1];
                double segLen = p2 - p1;

                if (segLen < 0.5) continue;

                int level = stackLevels[i];
                double textOff = placeNegative
                    ? (crossBaseline - (baseOffset + level * levelSpacing))
                    : (crossBaseline + (baseOffset + level * levelSpacing));

                if (isVertical)
                    target.DrawDimension(crossBaseline, p1, crossBaseline, p2, textOff, (p1 + p2) / 2.0, true);
                else
                    target.DrawDimension(p1, crossBaseline, p2, crossBaseline, (p1 + p2) / 2.0, textOff, false);
            }

            // The overall dimension sits one step past the deepest level used. With two levels the
            // offset is 50 + 2 * 45 = 140. If no slot was taken it uses 1, giving 95.
            int totalLevels = occupiedSlots.Count > 0 ? occupiedSlots.Count : 1;
            double overallOffset = placeNegative
                ? (crossBaseline - (baseOffset + totalLevels * levelSpacing))
                : (crossBaseline + (baseOffset + totalLevels * levelSpacing));

            if (isVertical)
                target.DrawDimension(crossBaseline, axisStart, crossBaseline, axisStart + axisLength, overallOffset, axisStart + axisLength / 2.0, true);
            else
                target.DrawDimension(axisStart, crossBaseline, axisStart + axisLength, crossBaseline, axisStart + axisLength / 2.0, overallOffset, false);
        }

        /// <summary>
        /// Draws one plate whose lower-left corner is at (xOffset, yOffset). vBends and hBends are
        /// offsets inside the plate. Drawing order: outline, bends, cutouts, name label, optional
        /// part marking, then dimensions.
        /// </summary>
        private void DrawPlateOnTarget(DrawingTarget target, double xOffset, double yOffset, double wVal, double hVal,
                                       List<double> vBends, List<double> hBends,
                                       List<HardwareCutoutConfig> configs, string handing,
                                       string componentType, string componentName, DevDrawingItem item, int modelIndex = 0, int partSeqNum = 1)
        {
            target.DrawLine("CNC_OUTLINE", xOffset, yOffset, xOffset + wVal, yOffset);
            target.DrawLine("CNC_OUTLINE", xOffset + wVal, yOffset, xOffset + wVal, yOffset + hVal);
            target.DrawLine("CNC_OUTLINE", xOffset + wVal, yOffset + hVal, xOffset, yOffset + hVal);
            target.DrawLine("CNC_OUTLINE", xOffset, yOffset + hVal, xOffset, yOffset);

            // Each vertical bend spans the full plate height and each horizontal bend the full
            // width, shifted by the plate offset.
            if (vBends != null)
            {
                foreach (double absX in vBends)
                {
                    target.DrawLine("CNC_BEND", xOffset + absX, yOffset, xOffset + absX, yOffset + hVal);
                }
            }
            if (hBends != null)
            {
                foreach (double absY in hBends)
                {
                    target.DrawLine("CNC_BEND", xOffset, yOffset + absY, xOffset + wVal, yOffset + absY);
                }
            }

            if (configs != null)
            {
                foreach (HardwareCutoutConfig cc in configs)
                {
                    string hwCat = "";
                    HardwareRow hwRow = null;
                    // Linear search by Id. When no row matches, hwCat stays empty and hwRow stays
                    // null, so the config counts as non-hinge and is placed by its vertical
                    // anchor.
                    foreach (HardwareRow hr in db.HardwareItems)
                    {
                        if (hr.Id == cc.HardwareId) { hwCat = hr.Category; hwRow = hr; break; }
                    }

                    bool isHinge = (hwCat == "Hinges");
                    // isStrike ends up true exactly when isHinge equals useHingeSide. That is true
                    // for hinges on LH/LHR plates and for other hardware on any other handing, and
                    // it picks which leaf edge the x offset is measured from.
                    bool useHingeSide = handing == "LH" || handing == "LHR";
                    bool isStrike = false;

                    if (isHinge)
                    {
                        isStrike = useHingeSide ? true : false;
                    }
                    else
                    {
                        isStrike = useHingeSide ? false : true;
                    }

                    double cx = 0;
                    if (componentType == "LeafCover" || componentType == "LeafBase")
                    {
                        double edgeOffset = componentType == "LeafCover" ? 16.0 : 69.2;
                        // On leaves the x is measured from the left edge when isStrike, otherwise
                        // from the right edge. For a 900-wide LeafCover with offset 20 that gives
                        // 36 or 900 - 16 - 20 = 864. Frame parts always use 121 plus the offset
                        // from the left.
                        cx = isStrike ? (edgeOffset + cc.HorizontalOffset) : (wVal - edgeOffset - cc.HorizontalOffset);
                    }
                    else
                    {
                        cx = 121.0 + cc.HorizontalOffset;
                    }

                    List<double> cyList = new List<double>();
                    if (isHinge)
                    {
                        // Quantities come from item.HardwareQtys at the same index as the hardware
                        // id in item.HardwareList. When the id or the quantity is missing the
                        // count defaults to 3.
                        int hingeIdx = item != null && item.HardwareList != null ? item.HardwareList.IndexOf(cc.HardwareId) : -1;
                        int hingeQty = (item == null || item.HardwareQtys == null || hingeIdx < 0 || hingeIdx >= item.HardwareQtys.Count) ? 3 : item.HardwareQtys[hingeIdx];
                        // Any leaf type other than Single halves the count with integer division,
                        // so 3 becomes 1 and 4 becomes 2.
                        if (item != null && !string.IsNullOrEmpty(item.LeafType) && !string.Equals(item.LeafType, "Single", StringComparison.OrdinalIgnoreCase))
                        {
                            hingeQty = hingeQty / 2;
                        }

                        // Leaf parts pass the height less 38.2 along with 38.2 as the bottom
                        // offset. Frame parts pass the full height and 0. Each hinge ordinal k
                        // gets one y position.
                        double bottomOffset = (componentType == "LeafCover" || componentType == "LeafBase") ? 38.2 : 0.0;
                        for (int k = 0; k < hingeQty; k++)
                        {
                            cyList.Add(GetHingeYPosition(k, hingeQty, hVal - bottomOffset, bottomOffset, designLogic.HingeTopOffset, designLogic.HingeBottomOffset, designLogic.HingeTopSecondOffset));
                        }
                    }
                    else
                    {
                        double edgeOffset = (componentType == "LeafCover" || componentType == "LeafBase") ? 38.2 : 0.0;
                        // Find returns the first clearance whose category and type both match,
                        // ignoring case, or null. It is only looked up when a hardware row was
                        // found.
                        var hwClearance = (hwRow != null && designLogic.HardwareClearances != null)
                            ? designLogic.HardwareClearances.Find(hc => string.Equals(hc.Category, hwRow.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(hc.Type, hwRow.Type, StringComparison.OrdinalIgnoreCase))
                            : null;

                        if (hwClearance != null)
                        {
                            int hwIdx = item != null && item.HardwareList != null ? item.HardwareList.IndexOf(cc.HardwareId) : -1;
                            int hwQty = (item == null || item.HardwareQtys == null || hwIdx < 0 || hwIdx >= item.HardwareQtys.Count) ? 1 : item.HardwareQtys[hwIdx];

                            // Type names are compared with spaces removed, so "Flush Bolt" and
                            // "FlushBolt" both match.
                            bool isFlushBolt = (hwRow.Type ?? "").Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase);

                            // A single cam lock goes at ThirdHeight above the bottom edge. Two or
                            // more give one cutout at Height above the bottom and one at
                            // TopMaxHeight below the top.
                            if ((hwRow.Type ?? "").Replace(" ", "").Equals("CamLock", StringComparison.OrdinalIgnoreCase))
                            {
                                if (hwQty == 1)
                                {
                                    cyList.Add(edgeOffset + hwClearance.ThirdHeight);
                                }
                                else
                                {
                                    cyList.Add(edgeOffset + hwClearance.Height);
                                    cyList.Add((hVal - edgeOffset) - hwClearance.TopMaxHeight);
                                }
                            }
                            else if (isFlushBolt)
                            {
                                double botVal = hwClearance.Height;
                                cyList.Add(edgeOffset + botVal);
                                if (hwQty >= 2)
                                {
                                    double topMax = hwClearance.TopMaxHeight;
                                    double rawTop = (hVal - 2 * edgeOffset) - botVal;
                                    // The top bolt sits Height below the top edge offset, capped by
                                    // TopMaxHeight only when TopMaxHeight is over 1000. With hVal 2100 and
                                    // Height 300, rawTop is 1800: a TopMaxHeight of 1500 gives
                                    // 1500, while 900 leaves 1800.
                                    double topValCandidate = (topMax > 1000 && rawTop > topMax) ? topMax : rawTop;
                                    cyList.Add(edgeOffset + topValCandidate);
                                }
                            }

                            // This test is not part of the cam-lock/flush-bolt chain. Every item
                            // with a clearance reaches it, but the bottom position below is only
                            // added when no position was placed above.
                            bool isTowerBolt = (hwRow.Type ?? "").Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase);
                            bool isCloser = (hwRow.Category ?? "").Equals("Door Closer", StringComparison.OrdinalIgnoreCase);
                            // Tower bolts and surface-mounted or concealed closers are measured
                            // down from the top edge by Height. Closer types are matched without
                            // removing spaces.
                            if (isTowerBolt || (isCloser && ((hwRow.Type ?? "").Equals("Surface Mounted", StringComparison.OrdinalIgnoreCase) || (hwRow.Type ?? "").Equals("Concealed", StringComparison.OrdinalIgnoreCase))))
                            {
                                double itemLength = hwClearance.Height;
                                cyList.Add((hVal - edgeOffset) - itemLength);
                            }
                            else if (cyList.Count == 0)
                            {
                                cyList.Add(edgeOffset + hwClearance.Height);
                            }
                        }
                        else
                        {
                            double cyAbs = 0;
                            // Without a clearance row, "Top-Relative" measures VerticalOffset down
                            // from the top. "Hinge-Relative" ignores VerticalOffset and uses
                            // LockDefaultHeight above the bottom. Any other anchor measures
                            // VerticalOffset up from the bottom.
                            cyAbs = (cc.VerticalAnchor == "Top-Relative") ? (hVal - edgeOffset - cc.VerticalOffset) :
                                    (cc.VerticalAnchor == "Hinge-Relative") ? (edgeOffset + designLogic.LockDefaultHeight) : (edgeOffset + cc.VerticalOffset);
                            cyList.Add(cyAbs);
                        }
                    }

                    foreach (double cy in cyList)
                    {
                        foreach (CutoutShape shape in cc.Shapes)
                        {
                            // Shapes tagged Leaf or Frame are drawn only on matching component
                            // types. Shapes with any other TargetComponent are drawn on every
                            // type.
                            bool isLeafComponent = componentType == "LeafCover" || componentType == "LeafBase";
                            bool isFrameComponent = componentType == "FrameLockJamb" || componentType == "FrameHingeJamb" || componentType == "FrameHeader";
                            if (shape.TargetComponent == "Leaf" && !isLeafComponent) continue;
                            if (shape.TargetComponent == "Frame" && !isFrameComponent) continue;

                            double rawCenterX = 0;
                            if (isLeafComponent)
                            {
                                // On leaves the shape's LocalX is mirrored when not isStrike, so
                                // the shape follows the edge its x was measured from. Frames are
                                // never mirrored, and LocalY is never mirrored.
                                rawCenterX = isStrike ? (cx + shape.LocalX) : (cx - shape.LocalX);
                            }
                            else
                            {
                                rawCenterX = cx + shape.LocalX;
                            }
                            double rawCenterY = cy + shape.LocalY;

                            double absCenterX = xOffset + rawCenterX;
                            double absCenterY = yOffset + rawCenterY;

                            // "Circle" uses Diameter. Every other ShapeType is drawn as an
                            // axis-aligned rectangle of Width by Height centred on the point.
                            if (shape.ShapeType == "Circle")
                            {
                                target.DrawCircle("CNC_OUTLINE", absCenterX, absCenterY, shape.Diameter / 2.0);
                            }
                            else
                            {
                                double halfW = shape.Width / 2.0;
                                double halfH = shape.Height / 2.0;
                                double left = absCenterX - halfW;
                                double right = absCenterX + halfW;
                                double top = absCenterY - halfH;
                                double bottom = absCenterY + halfH;

                                target.DrawLine("CNC_OUTLINE", left, top, right, top);
                                target.DrawLine("CNC_OUTLINE", right, top, right, bottom);
                                target.DrawLine("CNC_OUTLINE", right, bottom, left, bottom);
                                target.DrawLine("CNC_OUTLINE", left, bottom, left, top);
                            }
                        }
                    }
                }
            }

            // The label reads like "LEAF (900x2100mm)", with sizes rounded to whole numbers and
            // the text started 150 left of the plate centre.
            target.DrawText("CNC_DIM", string.Format("{0} ({1:F0}x{2:F0}mm)", componentName.ToUpper(), wVal, hVal), xOffset + wVal / 2.0 - 150, yOffset + hVal / 2.0, 15.0);

            if (chkEnablePartsMarking != null && chkEnablePartsMarking.IsChecked == true)
            {
                string markingText = GetPartMarkingText(modelIndex, partSeqNum, handing);
                if (!string.IsNullOrEmpty(markingText))
                {
                    double txtHeight = 50.0;
                    // A failed parse sets txtHeight to 0, which the next check turns back into the
                    // default 50.
                    if (txtPartMarkingTextHeight != null && !string.IsNullOrEmpty(txtPartMarkingTextHeight.Text))
                    {
                        double.TryParse(txtPartMarkingTextHeight.Text, out txtHeight);
                    }
                    if (txtHeight <= 0) txtHeight = 50.0;

                    // Plates at least 200 wide get 100 of left padding, narrower ones 30.
                    // Subtracting half the text height centres the marking vertically.
                    double xPad = wVal >= 200 ? 100.0 : 30.0;
                    double txt_x = xOffset + xPad;
                    double txt_y = yOffset + hVal / 2.0 - (txtHeight / 2.0);
                    target.DrawText("CNC_DIM", markingText, txt_x, txt_y, txtHeight);
                }
            }

            // Anti-collision dimensioning of the bend positions
            List<double> allX = new List<double>();
            // Bends are turned into absolute coordinates so they match axisStart = xOffset and
            // yOffset in the calls below.
            if (vBends != null) foreach (double lx in vBends) allX.Add(xOffset + lx);
            
            List<double> allY = new List<double>();
            if (hBends != null) foreach (double ly in hBends) allY.Add(yOffset + ly);

            // Width dimensions run along the bottom edge (y = yOffset) and height dimensions along
            // the left edge (x = xOffset), both on the negative side.
            DrawDetailedDimensionsWithAntiCollision(target, xOffset, wVal, allX, yOffset, false, true);
            DrawDetailedDimensionsWithAntiCollision(target, yOffset, hVal, allY, xOffset, true, true);
        }

        /// <summary>
        /// Projects p onto the segment and clamps the parameter t to the range 0 to 1, giving the
        /// distance to the nearest point on the segment. With a=(0,0), b=(10,0) and p=(15,5), t is
        /// 1.5, clamped to 1, giving √50 ≈ 7.07. A zero-length segment falls back to the distance
        /// to a.
        /// </summary>
        internal static double DistanceToLineSegment(Point p, Point a, Point b)
        {
            double l2 = Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2);
            if (l2 == 0) return Math.Sqrt(Math.Pow(p.X - a.X, 2) + Math.Pow(p.Y - a.Y, 2));
            double t = ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / l2;
            t = Math.Max(0, Math.Min(1, t));
            Point projection = new Point(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
            return Math.Sqrt(Math.Pow(p.X - projection.X, 2) + Math.Pow(p.Y - projection.Y, 2));
        }

        /// <summary>
        /// Distance from p to a circle or arc outline. Any type other than "CIRCLE" is treated as
        /// an arc using StartAngle and EndAngle in degrees.
        /// </summary>
        internal static double DistanceToCircleOrArc(Point p, DxfEntity ent)
        {
            double dx = p.X - ent.CenterX;
            double dy = p.Y - ent.CenterY;
            double distCenter = Math.Sqrt(dx * dx + dy * dy);
            double r = ent.Radius;
            // A missing radius is taken from half the visual element's width, then defaults to 10.
            if (r <= 0)
            {
                if (ent.VisualElement != null) r = ent.VisualElement.Width / 2.0;
                if (r <= 0) r = 10.0;
            }
            if (ent.Type == "CIRCLE")
            {
                return Math.Abs(distCenter - r);
            }
            else
            {
                // The angle of p around the centre is converted to degrees in the range 0 to 360
                // to match the arc's angles.
                double ang = Math.Atan2(dy, dx) * 180.0 / Math.PI;
                if (ang < 0) ang += 360.0;

                double startAng = ent.StartAngle;
                double endAng = ent.EndAngle;
                bool inArc;
                // When start is greater than end the arc wraps through 0°. With start 300 and end
                // 60, angles 330 and 30 count as inside.
                if (startAng <= endAng)
                {
                    inArc = ang >= startAng && ang <= endAng;
                }
                else
                {
                    inArc = ang >= startAng || ang <= endAng;
                }
                // Inside the arc's sweep the radial gap is the distance.
                if (inArc) return Math.Abs(distCenter - r);

                // Outside the sweep the result is the distance to the nearer endpoint. Each
                // endpoint is computed with its y both added and subtracted, and the smallest of
                // the four distances is returned.
                double rs = startAng * Math.PI / 180.0;
                double re = endAng * Math.PI / 180.0;
                Point pS = new Point(ent.CenterX + r * Math.Cos(rs), ent.CenterY + r * Math.Sin(rs));
                Point pE = new Point(ent.CenterX + r * Math.Cos(re), ent.CenterY + r * Math.Sin(re));
                Point pSf = new Point(ent.CenterX + r * Math.Cos(rs), ent.CenterY - r * Math.Sin(rs));
                Point pEf = new Point(ent.CenterX + r * Math.Cos(re), ent.CenterY - r * Math.Sin(re));
                
                double d1 = Math.Sqrt(Math.Pow(p.X - pS.X, 2) + Math.Pow(p.Y - pS.Y, 2));
                double d2 = Math.Sqrt(Math.Pow(p.X - pE.X, 2) + Math.Pow(p.Y - pE.Y, 2));
                double d3 = Math.Sqrt(Math.Pow(p.X - pSf.X, 2) + Math.Pow(p.Y - pSf.Y, 2));
                double d4 = Math.Sqrt(Math.Pow(p.X - pEf.X, 2) + Math.Pow(p.Y - pEf.Y, 2));
                
                return Math.Min(Math.Min(d1, d2), Math.Min(d3, d4));
            }
        }

        /// <summary>
        /// Measures against the WPF shape's own geometry instead of the DXF data. Null entities,
        /// missing visuals and unsupported shape types return double.MaxValue, so a caller looking
        /// for the minimum never picks them.
        /// </summary>
        internal static double GetDistanceToVisualEntity(Point p, DxfEntity ent)
        {
            if (ent == null || ent.VisualElement == null) return double.MaxValue;
            if (ent.VisualElement is System.Windows.Shapes.Line line)
            {
                return DistanceToLineSegment(p, new Point(line.X1, line.Y1), new Point(line.X2, line.Y2));
            }
            else if (ent.VisualElement is System.Windows.Shapes.Polyline poly)
            {
                if (poly.Points == null || poly.Points.Count == 0) return double.MaxValue;
                double minDistance = double.MaxValue;
                // A single-point polyline skips this loop and returns double.MaxValue.
                for (int i = 0; i < poly.Points.Count - 1; i++)
                {
                    double d = DistanceToLineSegment(p, poly.Points[i], poly.Points[i + 1]);
                    minDistance = Math.Min(minDistance, d);
                }
                // With more than two points the last-to-first segment is also checked, so the
                // polyline is treated as closed.
                if (poly.Points.Count > 2)
                {
                    double dClosing = DistanceToLineSegment(p, poly.Points[poly.Points.Count - 1], poly.Points[0]);
                    minDistance = Math.Min(minDistance, dClosing);
                }
                return minDistance;
            }
            else if (ent.VisualElement is System.Windows.Shapes.Ellipse ell)
            {
                // Canvas.GetLeft and Canvas.GetTop return NaN when unset, and the NaN check below
                // rejects that case. The radius and centre are both taken from the width, so the
                // ellipse is measured as a circle.
                double left = System.Windows.Controls.Canvas.GetLeft(ell);
                double top = System.Windows.Controls.Canvas.GetTop(ell);
                double width = ell.Width;
                double height = ell.Height;
                if (double.IsNaN(left) || double.IsNaN(top) || double.IsNaN(width) || double.IsNaN(height)) return double.MaxValue;
                double radius = width / 2.0;
                double cx = left + radius;
                double cy = top + radius;
                double dist = Math.Sqrt(Math.Pow(p.X - cx, 2) + Math.Pow(p.Y - cy, 2));
                return Math.Abs(dist - radius);
            }
            return double.MaxValue;
        }

        /// <summary>
        /// Measures against the DXF geometry. LINE uses only its first two points. LWPOLYLINE,
        /// SPLINE and SOLID are measured as chords between their stored points, closed when there
        /// are more than two. Any other type returns double.MaxValue.
        /// </summary>
        internal static double GetDistanceToEntity(Point p, DxfEntity ent)
        {
            if (ent == null) return double.MaxValue;
            if (ent.Type == "LINE" && ent.Points != null && ent.Points.Count >= 2)
            {
                return DistanceToLineSegment(p, ent.Points[0], ent.Points[1]);
            }
            else if ((ent.Type == "LWPOLYLINE" || ent.Type == "SPLINE" || ent.Type == "SOLID") && ent.Points != null && ent.Points.Count >= 1)
            {
                double minDistance = double.MaxValue;
                for (int i = 0; i < ent.Points.Count - 1; i++)
                {
                    double d = DistanceToLineSegment(p, ent.Points[i], ent.Points[i + 1]);
                    minDistance = Math.Min(minDistance, d);
                }
                if (ent.Points.Count > 2)
                {
                    double dClosing = DistanceToLineSegment(p, ent.Points[ent.Points.Count - 1], ent.Points[0]);
                    minDistance = Math.Min(minDistance, dClosing);
                }
                return minDistance;
            }
            else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
            {
                return DistanceToCircleOrArc(p, ent);
            }
            return double.MaxValue;
        }

        /// <summary>
        /// Pulls a model name from a selected combo item. ComboBoxItem gives its content and
        /// KeyValuePair&lt;string, HardwareRow&gt; gives its key. Other items use ToString, and any
        /// "[key, value]" text is cut down to the key, so "[Model A, x]" gives "Model A".
        /// </summary>
        private static string GetSelectedModelName(object selectedItem)
        {
            if (selectedItem == null) return "";
            if (selectedItem is ComboBoxItem cbi)
            {
                return cbi.Content == null ? "" : cbi.Content.ToString();
            }
            if (selectedItem is KeyValuePair<string, HardwareRow>)
            {
                return ((KeyValuePair<string, HardwareRow>)selectedItem).Key;
            }
            string str = selectedItem.ToString();
            if (str.StartsWith("[") && str.EndsWith("]"))
            {
                int commaIdx = str.IndexOf(',');
                if (commaIdx > 0) return str.Substring(1, commaIdx - 1).Trim();
            }
            return str;
        }

        /// <summary>
        /// Mean of the vertex Y values. Entities without points use CenterY, and null gives 0.
        /// </summary>
        private static double GetEntityAverageY(DxfEntity ent)
        {
            if (ent == null) return 0.0;
            if (ent.Points != null && ent.Points.Count > 0)
            {
                double sum = 0;
                foreach (Point p in ent.Points) sum += p.Y;
                return sum / ent.Points.Count;
            }
            return ent.CenterY;
        }

        /// <summary>
        /// Mean of the vertex X values. Entities without points use CenterX, and null gives 0.
        /// </summary>
        private static double GetEntityAverageX(DxfEntity ent)
        {
            if (ent == null) return 0.0;
            if (ent.Points != null && ent.Points.Count > 0)
            {
                double sum = 0;
                foreach (Point p in ent.Points) sum += p.X;
                return sum / ent.Points.Count;
            }
            return ent.CenterX;
        }

        /// <summary>
        /// Midpoint of the Y bounding box over all listed entities, not an average. Entities
        /// without points add CenterY ± Radius. Points spanning y 10 to 30 plus a circle at 50 with
        /// radius 5 give a range of 10 to 55 and a centre of 32.5. Out-of-range indices are
        /// skipped, and if nothing was found the result is 0.
        /// </summary>
        private static double GetCutoutCenterY(List<DxfEntity> ents, List<int> indices)
        {
            if (indices == null || indices.Count == 0 || ents == null) return 0.0;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            bool found = false;
            foreach (int idx in indices)
            {
                if (idx >= 0 && idx < ents.Count)
                {
                    DxfEntity ent = ents[idx];
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        foreach (Point p in ent.Points)
                        {
                            minY = Math.Min(minY, p.Y);
                            maxY = Math.Max(maxY, p.Y);
                            found = true;
                        }
                    }
                    else
                    {
                        minY = Math.Min(minY, ent.CenterY - ent.Radius);
                        maxY = Math.Max(maxY, ent.CenterY + ent.Radius);
                        found = true;
                    }
                }
            }
            if (!found) return 0.0;
            return (minY + maxY) / 2.0;
        }

        /// <summary>
        /// Midpoint of the X bounding box over all listed entities, following the same rules as
        /// GetCutoutCenterY.
        /// </summary>
        private static double GetCutoutCenterX(List<DxfEntity> ents, List<int> indices)
        {
            if (indices == null || indices.Count == 0 || ents == null) return 0.0;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            bool found = false;
            foreach (int idx in indices)
            {
                if (idx >= 0 && idx < ents.Count)
                {
                    DxfEntity ent = ents[idx];
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        foreach (Point p in ent.Points)
                        {
                            minX = Math.Min(minX, p.X);
                            maxX = Math.Max(maxX, p.X);
                            found = true;
                        }
                    }
                    else
                    {
                        minX = Math.Min(minX, ent.CenterX - ent.Radius);
                        maxX = Math.Max(maxX, ent.CenterX + ent.Radius);
                        found = true;
                    }
                }
            }
            if (!found) return 0.0;
            return (minX + maxX) / 2.0;
        }

        /// <summary>
        /// Single-pass greedy grouping along X (isHorizontal) or Y. Each entity joins the first
        /// cluster whose current bounding-box centre lies within 100 of its own coordinate,
        /// otherwise it starts a new cluster. Entities averaging 100 and 150 share a cluster, while
        /// one at 400 starts another. Results depend on input order because cluster centres shift
        /// as members join.
        /// </summary>
        private static List<List<int>> ClusterCutoutIndices(List<DxfEntity> ents, List<int> indices, bool isHorizontal)
        {
            List<List<int>> clusters = new List<List<int>>();
            if (indices == null || indices.Count == 0 || ents == null) return clusters;
            foreach (int idx in indices)
            {
                if (idx >= 0 && idx < ents.Count)
                {
                    DxfEntity ent = ents[idx];
                    double coord;
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        // The vertex average is used here, while clusters are compared by
                        // bounding-box centre. Entities without points that are neither circles
                        // nor arcs are left out of every cluster.
                        coord = isHorizontal ? GetEntityAverageX(ent) : GetEntityAverageY(ent);
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        coord = isHorizontal ? ent.CenterX : ent.CenterY;
                    }
                    else continue;
                    
                    bool added = false;
                    foreach (List<int> cluster in clusters)
                    {
                        double clusterCoord = isHorizontal ? GetCutoutCenterX(ents, cluster) : GetCutoutCenterY(ents, cluster);
                        if (Math.Abs(coord - clusterCoord) < 100.0)
                        {
                            cluster.Add(idx);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        clusters.Add(new List<int> { idx });
                    }
                }
            }
            // Clusters are returned in ascending order of centre, so index 0 is the lowest
            // coordinate.
            if (isHorizontal)
            {
                clusters.Sort((a, b) => GetCutoutCenterX(ents, a).CompareTo(GetCutoutCenterX(ents, b)));
            }
            else
            {
                clusters.Sort((a, b) => GetCutoutCenterY(ents, a).CompareTo(GetCutoutCenterY(ents, b)));
            }
            return clusters;
        }

        /// <summary>
        /// Chooses the cutout indices for hinge ordinal k out of qty hinges, by clustering the
        /// part's top and bottom cutout lists along the given axis.
        /// </summary>
        private static List<int> GetHingeClusterIndices(List<DxfEntity> ents, HardwarePartTraining ptPart, int k, int qty, bool isHorizontal)
        {
            if (ptPart == null) return new List<int>();
            
            var topClusters = ClusterCutoutIndices(ents, ptPart.TopCutoutIndices, isHorizontal);
            var bottomClusters = ClusterCutoutIndices(ents, ptPart.BottomCutoutIndices, isHorizontal);
            
            // With two or more hinges, ordinal 1 takes the lowest bottom cluster, falling back to
            // the lowest top cluster.
            bool isQtyTwoTwist = (qty >= 2 && k == 1);
            
            if (isQtyTwoTwist)
            {
                if (bottomClusters.Count > 0) return bottomClusters[0];
                if (topClusters.Count > 0) return topClusters[0];
            }
            else
            {
                // Maps k to a cluster rank: 0 to 0, 2 to 1, and 3 or more to k - 1. Ordinal 1
                // reaches here only when qty is below 2, and it keeps 0.
                int clusterIndex = 0;
                if (k == 0) clusterIndex = 0;
                else if (k == 2) clusterIndex = 1;
                else if (k >= 3) clusterIndex = k - 1;
                
                if (topClusters.Count > 0)
                {
                    // Rank is counted from the highest-coordinate cluster and clamped at 0. With
                    // three top clusters, k = 0 takes index 2, k = 2 takes 1, k = 3 takes 0, and k
                    // = 5 is clamped to 0.
                    int idx = topClusters.Count - 1 - clusterIndex;
                    if (idx < 0) idx = 0;
                    return topClusters[idx];
                }
                else if (bottomClusters.Count > 0)
                {
                    int idx = bottomClusters.Count - 1 - clusterIndex;
                    if (idx < 0) idx = 0;
                    return bottomClusters[idx];
                }
            }
            
            // Reached only when no cluster was formed. It returns the raw bottom or top index
            // lists, and finally all of the part's indices.
            if (isQtyTwoTwist && ptPart.BottomCutoutIndices.Count > 0) return ptPart.BottomCutoutIndices;
            if (ptPart.TopCutoutIndices.Count > 0) return ptPart.TopCutoutIndices;
            return ptPart.PartIndices;
        }
    }
}
