/*
 * Regenerates one door's shop-drawing geometry from a trained template. It picks the front, top
 * and side entity sets that the model design selected for the item's leaf type, measures their
 * trained bounding boxes, and moves every point so the drawing matches the ordered width, height,
 * jamb depth and handing. Frame and leaf sizes are then read back from the transformed front view
 * and become the reference for hardware, which is matched to trained hardware templates, cloned at
 * computed heights and appended to the same three view lists. Core infill hatching and side-view
 * labels are added last. Each stage works on the lists the earlier stages already moved in place,
 * so the stages must run in this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Returns false only when no usable template geometry exists. Otherwise the three view
        /// lists hold the stretched door, and the out values give the regenerated frame box, leaf
        /// box and per-leaf positions and widths. Errors in the hardware and hatching stages are
        /// caught, so they never turn a true result into false. activeLeft reports which leaf ends
        /// up on the left after any mirroring. For a single door it is always true and the inactive
        /// values stay zero.
        /// </summary>
        public static bool GenerateStretchedDrawing(
            ShopDrawingItem item,
            SdDoorModelDesign model,
            out List<SdEntityWrapper> frontEnts,
            out List<SdEntityWrapper> topEnts,
            out List<SdEntityWrapper> sideEnts,
            out double frameW, out double frameH, out double frameX, out double frameY,
            out double leafW, out double leafH, out double leafX, out double leafY,
            out double activeW, out double inactiveW,
            out double activeX, out double inactiveX,
            out bool activeLeft)
        {
            frontEnts = new List<SdEntityWrapper>();
            topEnts = new List<SdEntityWrapper>();
            sideEnts = new List<SdEntityWrapper>();

            // Every out value is assigned before the first early return, so a false result still
            // gives the caller empty lists, zero sizes and activeLeft true rather than unassigned
            // values.
            frameW = 0; frameH = 0; frameX = 0; frameY = 0;
            leafW = 0; leafH = 0; leafX = 0; leafY = 0;
            activeW = 0; inactiveW = 0; activeX = 0; inactiveX = 0; activeLeft = true;

            // model?.DwgFilePath keeps the resolve call from dereferencing a null model. The null
            // model itself is rejected on the next line, together with a missing or non-existent
            // template path.
            string dwgPath = TemplateStorageService.ResolveTemplatePath(model?.DwgFilePath);
            if (model == null || string.IsNullOrEmpty(dwgPath) || !File.Exists(dwgPath))
            {
                return false;
            }

            List<DxfEntity> allEnts = null;
            // Any exception while loading the template entities becomes a false result instead of
            // propagating to the caller. An empty entity list is treated the same way, because
            // there would be nothing to stretch.
            try { allEnts = GetCachedTemplateEntities(dwgPath); } catch { return false; }
            if (allEnts == null || allEnts.Count == 0) return false;

            // frontSel receives the ground selection and topSel the frame selection. Each
            // selection carries three index lists (front, top-bending and side-bending), and these
            // are unpacked further down.
            SdPartSelectionInfo frontSel = null, topSel = null;
            // The six leaf index lists start empty, so a leaf selection that is missing, or has a
            // null list, simply adds no entities instead of failing.
            List<int> activeIdx = new List<int>(), activeTopIdx = new List<int>(), activeSideIdx = new List<int>();
            List<int> inactiveIdx = new List<int>(), inactiveTopIdx = new List<int>(), inactiveSideIdx = new List<int>();
            // The checks are case-insensitive substring tests. "DOUBLE" is tested first in the
            // if-chain below, so a value containing both words counts as a double door. Null,
            // empty or any other value falls through to the single-door selections.
            bool isDouble = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isHalf = !string.IsNullOrEmpty(item.LeafType) && item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0;
            if (isDouble)
            {
                // Double doors take the ground, frame, active-leaf and inactive-leaf selections.
                // Each of the three index lists is copied only when it is non-null.
                frontSel = model.DoubleDoor_Ground;
                topSel = model.DoubleDoor_Frame;
                if (model.DoubleDoor_ActiveLeaf != null)
                {
                    if (model.DoubleDoor_ActiveLeaf.SelectedIndices != null) activeIdx.AddRange(model.DoubleDoor_ActiveLeaf.SelectedIndices);
                    if (model.DoubleDoor_ActiveLeaf.TopBendingIndices != null) activeTopIdx.AddRange(model.DoubleDoor_ActiveLeaf.TopBendingIndices);
                    if (model.DoubleDoor_ActiveLeaf.SideBendingIndices != null) activeSideIdx.AddRange(model.DoubleDoor_ActiveLeaf.SideBendingIndices);
                }
                if (model.DoubleDoor_InactiveLeaf != null)
                {
                    if (model.DoubleDoor_InactiveLeaf.SelectedIndices != null) inactiveIdx.AddRange(model.DoubleDoor_InactiveLeaf.SelectedIndices);
                    if (model.DoubleDoor_InactiveLeaf.TopBendingIndices != null) inactiveTopIdx.AddRange(model.DoubleDoor_InactiveLeaf.TopBendingIndices);
                    if (model.DoubleDoor_InactiveLeaf.SideBendingIndices != null) inactiveSideIdx.AddRange(model.DoubleDoor_InactiveLeaf.SideBendingIndices);
                }
            }
            else if (isHalf)
            {
                // Leaf-and-half doors use the same four-selection layout as double doors, read
                // from the LeafAndHalf properties of the model design.
                frontSel = model.LeafAndHalf_Ground;
                topSel = model.LeafAndHalf_Frame;
                if (model.LeafAndHalf_ActiveLeaf != null)
                {
                    if (model.LeafAndHalf_ActiveLeaf.SelectedIndices != null) activeIdx.AddRange(model.LeafAndHalf_ActiveLeaf.SelectedIndices);
                    if (model.LeafAndHalf_ActiveLeaf.TopBendingIndices != null) activeTopIdx.AddRange(model.LeafAndHalf_ActiveLeaf.TopBendingIndices);
                    if (model.LeafAndHalf_ActiveLeaf.SideBendingIndices != null) activeSideIdx.AddRange(model.LeafAndHalf_ActiveLeaf.SideBendingIndices);
                }
                if (model.LeafAndHalf_InactiveLeaf != null)
                {
                    if (model.LeafAndHalf_InactiveLeaf.SelectedIndices != null) inactiveIdx.AddRange(model.LeafAndHalf_InactiveLeaf.SelectedIndices);
                    if (model.LeafAndHalf_InactiveLeaf.TopBendingIndices != null) inactiveTopIdx.AddRange(model.LeafAndHalf_InactiveLeaf.TopBendingIndices);
                    if (model.LeafAndHalf_InactiveLeaf.SideBendingIndices != null) inactiveSideIdx.AddRange(model.LeafAndHalf_InactiveLeaf.SideBendingIndices);
                }
            }
            else
            {
                // A single door fills only the active lists. The inactive lists stay empty, so no
                // INACTIVE_LEAF wrapper is ever produced and every two-leaf branch below is
                // skipped.
                frontSel = model.SingleDoor_Ground;
                topSel = model.SingleDoor_Frame;
                if (model.SingleDoor_Leaf != null)
                {
                    if (model.SingleDoor_Leaf.SelectedIndices != null) activeIdx.AddRange(model.SingleDoor_Leaf.SelectedIndices);
                    if (model.SingleDoor_Leaf.TopBendingIndices != null) activeTopIdx.AddRange(model.SingleDoor_Leaf.TopBendingIndices);
                    if (model.SingleDoor_Leaf.SideBendingIndices != null) activeSideIdx.AddRange(model.SingleDoor_Leaf.SideBendingIndices);
                }
            }

            // Without both a ground and a frame selection there is no reference geometry, so the
            // method stops. Leaf selections are optional.
            if (frontSel == null || topSel == null) return false;

            // Null index lists become empty lists, so the loops below can iterate without null
            // checks.
            List<int> frontGroundIdx = frontSel.SelectedIndices ?? new List<int>();
            List<int> frontGroundTop = frontSel.TopBendingIndices ?? new List<int>();
            List<int> frontGroundSide = frontSel.SideBendingIndices ?? new List<int>();

            List<int> topFrameIdx = topSel.SelectedIndices ?? new List<int>();
            List<int> topFrameTop = topSel.TopBendingIndices ?? new List<int>();
            List<int> topFrameSide = topSel.SideBendingIndices ?? new List<int>();

            // Copies template entities into a view list, tagging each with its part type, its
            // sub-part type and its index in the template. Out-of-range indices are ignored. Text,
            // MTEXT and viewport entities are dropped, and so is anything on an unnamed layer or
            // on a layer whose name contains "viewport", so annotations never get stretched. The
            // stored template index is what the hardware stage later compares against a wrapper's
            // TemplateIndex.
            Action<List<int>, string, string, List<SdEntityWrapper>> AddFromIndices = (indices, pType, subPType, targetList) =>
            {
                if (indices == null) return;
                foreach (int idx in indices)
                {
                    if (idx >= 0 && idx < allEnts.Count)
                    {
                        var ent = allEnts[idx];
                        if (ent.Type == "VIEWPORT" || ent.Type == "MTEXT" || ent.Type == "TEXT")
                            continue;
                        if (string.IsNullOrEmpty(ent.Layer) || ent.Layer.IndexOf("viewport", StringComparison.OrdinalIgnoreCase) >= 0)
                            continue;
                        targetList.Add(new SdEntityWrapper(ent, idx, pType, subPType));
                    }
                }
            };

            // Order matters here. Ground wrappers are added to the front list first, and code
            // further down skips that many leading wrappers to measure the frame-and-leaf body
            // without the ground.
            AddFromIndices(frontGroundIdx, "FRAME", "GROUND", frontEnts);
            AddFromIndices(topFrameIdx, "FRAME", "FRAME", frontEnts);
            AddFromIndices(activeIdx, "LEAF", "ACTIVE_LEAF", frontEnts);
            AddFromIndices(inactiveIdx, "LEAF", "INACTIVE_LEAF", frontEnts);

            // The top (plan) view is built from the TopBendingIndices of the same four selections,
            // in the same ground, frame, active, inactive order.
            AddFromIndices(frontGroundTop, "FRAME", "GROUND", topEnts);
            AddFromIndices(topFrameTop, "FRAME", "FRAME", topEnts);
            AddFromIndices(activeTopIdx, "LEAF", "ACTIVE_LEAF", topEnts);
            AddFromIndices(inactiveTopIdx, "LEAF", "INACTIVE_LEAF", topEnts);

            // The side view is built from the SideBendingIndices, again with ground first.
            AddFromIndices(frontGroundSide, "FRAME", "GROUND", sideEnts);
            AddFromIndices(topFrameSide, "FRAME", "FRAME", sideEnts);
            AddFromIndices(activeSideIdx, "LEAF", "ACTIVE_LEAF", sideEnts);
            AddFromIndices(inactiveSideIdx, "LEAF", "INACTIVE_LEAF", sideEnts);

            // The method fails only when all three views are empty. A template trained with only a
            // front view still proceeds, and the steps for the other views skip themselves.
            if (frontEnts.Count == 0 && topEnts.Count == 0 && sideEnts.Count == 0) return false;

            // Training bounding boxes
            double frontMinX, frontMaxX, frontMinY, frontMaxY;
            // These are the bounding boxes of everything selected in each view, measured in
            // trained coordinates before any transform. The front and side boxes serve as
            // fallbacks. The top box also supplies the pivot used for stretching and mirroring the
            // plan view.
            GetBoundingBox(frontEnts.ConvertAll(w => w.Entity), out frontMinX, out frontMaxX, out frontMinY, out frontMaxY);

            double topMinX, topMaxX, topMinY, topMaxY;
            GetBoundingBox(topEnts.ConvertAll(w => w.Entity), out topMinX, out topMaxX, out topMinY, out topMaxY);

            double sideMinX, sideMaxX, sideMinY, sideMaxY;
            GetBoundingBox(sideEnts.ConvertAll(w => w.Entity), out sideMinX, out sideMaxX, out sideMinY, out sideMaxY);

            // compute clean frame/leaf bounding box from trained indices excluding ground and hardware entities
            List<DxfEntity> cleanFrontEntities = new List<DxfEntity>();
            // The clean front box uses the frame and leaf selections but not the ground, and it
            // reads directly from allEnts. Unlike AddFromIndices, it therefore keeps text and
            // viewport entities. Its center is the pivot for width and height stretching and the
            // axis for handing mirroring in the front view.
            foreach (int i in topFrameIdx)
            {
                if (i >= 0 && i < allEnts.Count) cleanFrontEntities.Add(allEnts[i]);
            }
            foreach (int i in activeIdx)
            {
                if (i >= 0 && i < allEnts.Count) cleanFrontEntities.Add(allEnts[i]);
            }
            foreach (int i in inactiveIdx)
            {
                if (i >= 0 && i < allEnts.Count) cleanFrontEntities.Add(allEnts[i]);
            }

            // If no frame or leaf entities were selected, the clean box falls back to the full
            // front box, ground included.
            double frontCleanMinX, frontCleanMaxX, frontCleanMinY, frontCleanMaxY;
            if (cleanFrontEntities.Count > 0)
            {
                GetBoundingBox(cleanFrontEntities, out frontCleanMinX, out frontCleanMaxX, out frontCleanMinY, out frontCleanMaxY);
            }
            else
            {
                frontCleanMinX = frontMinX;
                frontCleanMaxX = frontMaxX;
                frontCleanMinY = frontMinY;
                frontCleanMaxY = frontMaxY;
            }

            // Unlike the front clean box, the side clean box also takes the ground side indices.
            // It covers every selected side entity, without the type and layer filter.
            List<DxfEntity> cleanSideEntities = new List<DxfEntity>();
            Action<List<int>> AddSideIdxClean = (indices) => {
                if (indices == null) return;
                foreach (int idx in indices)
                {
                    if (idx >= 0 && idx < allEnts.Count) cleanSideEntities.Add(allEnts[idx]);
                }
            };
            AddSideIdxClean(topFrameSide);
            AddSideIdxClean(activeSideIdx);
            AddSideIdxClean(inactiveSideIdx);
            AddSideIdxClean(frontGroundSide);

            double sideCleanMinX, sideCleanMaxX, sideCleanMinY, sideCleanMaxY;
            // If no side indices were selected, the side clean box falls back to the filtered side
            // box, which is empty in that case anyway.
            if (cleanSideEntities.Count > 0)
            {
                GetBoundingBox(cleanSideEntities, out sideCleanMinX, out sideCleanMaxX, out sideCleanMinY, out sideCleanMaxY);
            }
            else
            {
                sideCleanMinX = sideMinX;
                sideCleanMaxX = sideMaxX;
                sideCleanMinY = sideMinY;
                sideCleanMaxY = sideMaxY;
            }

            // This is the side-view center in trained coordinates. It is kept for the hatching
            // fallback at the end, after the side entities have already moved.
            double currentSideCenterX = (sideCleanMinX + sideCleanMaxX) / 2.0;
            // This is the trained horizontal gap from the right edge of the front body to the left
            // edge of the side view. It is reapplied after stretching so the side view keeps the
            // same spacing. Example: a front clean max X of 1000 and a side clean min X of 1500
            // give 500.
            double rawGapX = sideCleanMinX - frontCleanMaxX;

            // Center of the whole top-view selection, ground included. X values right of it move
            // by deltaW, Y values above it move by deltaD, and handing mirrors about it.
            double topCenterX = (topMinX + topMaxX) / 2.0;
            double topCenterY = (topMinY + topMaxY) / 2.0;

            // Template dimensions from the model design, project dimensions from the ShopDrawingItem
            double actualTemplateW = 1000.0, actualTemplateH = 2400.0, actualTemplateD = 100.0;
            // Template sizes come from the model design fields for the matching door type. A
            // non-positive value is replaced by a fixed default per type, and an empty template
            // handing becomes "RH".
            string templateHand = "RH";
            if (isDouble)
            {
                actualTemplateW = model.DoubleDoorSOWidth > 0 ? model.DoubleDoorSOWidth : 1800.0;
                actualTemplateH = model.DoubleDoorSOHeight > 0 ? model.DoubleDoorSOHeight : 2400.0;
                actualTemplateD = model.DoubleDoorJambDepth > 0 ? model.DoubleDoorJambDepth : 100.0;
                templateHand = string.IsNullOrEmpty(model.DoubleDoorHanding) ? "RH" : model.DoubleDoorHanding;
            }
            else if (isHalf)
            {
                actualTemplateW = model.LeafAndHalfSOWidth > 0 ? model.LeafAndHalfSOWidth : 1400.0;
                actualTemplateH = model.LeafAndHalfSOHeight > 0 ? model.LeafAndHalfSOHeight : 2400.0;
                actualTemplateD = model.LeafAndHalfJambDepth > 0 ? model.LeafAndHalfJambDepth : 100.0;
                templateHand = string.IsNullOrEmpty(model.LeafAndHalfHanding) ? "RH" : model.LeafAndHalfHanding;
            }
            else
            {
                actualTemplateW = model.SingleDoorSOWidth > 0 ? model.SingleDoorSOWidth : 1000.0;
                actualTemplateH = model.SingleDoorSOHeight > 0 ? model.SingleDoorSOHeight : 2400.0;
                actualTemplateD = model.SingleDoorJambDepth > 0 ? model.SingleDoorJambDepth : 100.0;
                templateHand = string.IsNullOrEmpty(model.SingleDoorHanding) ? "RH" : model.SingleDoorHanding;
            }

            // Ordered sizes are clamped to at least 600 wide and 1200 high. A non-positive jamb
            // width becomes 150 and an empty handing becomes "LH". Because the template handing
            // defaults to "RH", an item and a model that both lack handing are treated as
            // reversed.
            double actualProjW = Math.Max(600, item.Width);
            double actualProjH = Math.Max(1200, item.Height);
            double actualProjD = item.JambWidth > 0 ? item.JambWidth : 150.0;
            string projHand = string.IsNullOrEmpty(item.Handing) ? "LH" : item.Handing;

            // These are the stretch amounts. Example: a 1000 x 2400 template and a 1200 x 2100
            // order give deltaW 200 and deltaH -300. Geometry right of the pivot moves 200 to the
            // right, and geometry above the pivot moves 300 down.
            double deltaW = actualProjW - actualTemplateW;
            double deltaH = actualProjH - actualTemplateH;
            double deltaD = actualProjD - actualTemplateD;

            // Only the first letters of the trimmed handings are compared, case-insensitively.
            // "RH" against "LHR" compares R with L and mirrors the drawing. "LH" against "LHR"
            // does not mirror; that difference is caught by isReverseSwing further down.
            bool handingReversed = false;
            if (!string.IsNullOrEmpty(templateHand) && !string.IsNullOrEmpty(projHand))
            {
                handingReversed = !string.Equals(templateHand.Trim().Substring(0, 1), projHand.Trim().Substring(0, 1), StringComparison.OrdinalIgnoreCase);
            }

            // This center of the clean front box is the pivot for the front view. X values beyond
            // it take deltaW, Y values above it take the height shift, and handing mirrors about
            // its X.
            double frontCleanCenterX = (frontCleanMinX + frontCleanMaxX) / 2.0;
            double frontCleanCenterY = (frontCleanMinY + frontCleanMaxY) / 2.0;
            // Per-leaf trained and regenerated extents start at zero. For a single door they stay
            // zero, and the active width stays equal to the full project width.
            double frontActiveMinX = 0.0;
            double frontActiveMaxX = 0.0;
            double frontInactiveMinX = 0.0;
            double frontInactiveMaxX = 0.0;
            double topActiveMinX = 0.0;
            double topActiveMaxX = 0.0;
            double topInactiveMinX = 0.0;
            double topInactiveMaxX = 0.0;
            double actualActiveW = actualProjW;
            double actualInactiveW = 0.0;
            double actualActiveW_top = actualProjW;
            double actualInactiveW_top = 0.0;
            activeLeft = true;

            // For single doors the trained active width stays equal to the template width. These
            // values are overwritten only in the two-leaf branch.
            double trainedActiveW_front = actualTemplateW;
            double trainedInactiveW_front = 0.0;
            double trainedActiveW_top = actualTemplateW;
            double trainedInactiveW_top = 0.0;

            double actualActiveMinX = 0.0;
            double actualInactiveMinX = 0.0;
            double actualActiveMinX_top = 0.0;
            double actualInactiveMinX_top = 0.0;

            // For double and leaf-and-half doors, each leaf is measured separately so it can be
            // scaled on its own rather than by the single pivot rule. The top view falls back to
            // the front measurements wherever it has no leaf entities.
            if (isDouble || isHalf)
            {
                // Leaves are told apart only by the sub-part tag that AddFromIndices assigned, so
                // a trained leaf with no entities gives zero extents here.
                List<DxfEntity> frontActiveEnts = frontEnts.Where(w => w.SubPartType == "ACTIVE_LEAF").Select(w => w.Entity).ToList();
                List<DxfEntity> frontInactiveEnts = frontEnts.Where(w => w.SubPartType == "INACTIVE_LEAF").Select(w => w.Entity).ToList();
                List<DxfEntity> topActiveEnts = topEnts.Where(w => w.SubPartType == "ACTIVE_LEAF").Select(w => w.Entity).ToList();
                List<DxfEntity> topInactiveEnts = topEnts.Where(w => w.SubPartType == "INACTIVE_LEAF").Select(w => w.Entity).ToList();

                double activeMinY = 0.0, activeMaxY = 0.0;

                // Each box is computed only when its list has entities. Otherwise its min and max
                // X stay zero, which makes that leaf's trained width zero.
                if (frontActiveEnts.Count > 0)
                    GetBoundingBox(frontActiveEnts, out frontActiveMinX, out frontActiveMaxX, out activeMinY, out activeMaxY);
                if (frontInactiveEnts.Count > 0)
                    GetBoundingBox(frontInactiveEnts, out frontInactiveMinX, out frontInactiveMaxX, out activeMinY, out activeMaxY);
                if (topActiveEnts.Count > 0)
                    GetBoundingBox(topActiveEnts, out topActiveMinX, out topActiveMaxX, out activeMinY, out activeMaxY);
                if (topInactiveEnts.Count > 0)
                    GetBoundingBox(topInactiveEnts, out topInactiveMinX, out topInactiveMaxX, out activeMinY, out activeMaxY);

                // A top view without leaf entities borrows the front extents, so the plan leaves
                // are positioned as in the front view.
                if (topActiveEnts.Count == 0)
                {
                    topActiveMinX = frontActiveMinX;
                    topActiveMaxX = frontActiveMaxX;
                }
                if (topInactiveEnts.Count == 0)
                {
                    topInactiveMinX = frontInactiveMinX;
                    topInactiveMaxX = frontInactiveMaxX;
                }

                double frontActiveCenterX = (frontActiveMinX + frontActiveMaxX) / 2.0;
                double frontInactiveCenterX = (frontInactiveMinX + frontInactiveMaxX) / 2.0;

                // The active leaf counts as left when its trained center lies left of the inactive
                // one. If neither leaf has entities, both centers are zero and activeLeft becomes
                // false.
                activeLeft = frontActiveCenterX < frontInactiveCenterX;

                // These are the trained widths of each leaf in each view. They act as denominators
                // for scaling and as bases for the width split below.
                trainedActiveW_front = frontActiveMaxX - frontActiveMinX;
                trainedInactiveW_front = frontInactiveMaxX - frontInactiveMinX;
                trainedActiveW_top = topActiveMaxX - topActiveMinX;
                trainedInactiveW_top = topInactiveMaxX - topInactiveMinX;

                // Equal to deltaW. It is the total width change shared out between the two leaves.
                double totalDeltaW = actualProjW - actualTemplateW;

                if (isDouble)
                {
                    // A double door splits the change equally. Example: trained leaves of 900 and
                    // 900, a 1800 template and a 2000 order give a change of 200, so each leaf
                    // becomes 1000 in both views.
                    actualActiveW = trainedActiveW_front + totalDeltaW / 2.0;
                    actualInactiveW = trainedInactiveW_front + totalDeltaW / 2.0;
                    actualActiveW_top = trainedActiveW_top + totalDeltaW / 2.0;
                    actualInactiveW_top = trainedInactiveW_top + totalDeltaW / 2.0;
                }
                else
                {
                    // For leaf-and-half, a positive ActiveLeafW on the item fixes the active width
                    // directly. Otherwise the change is split in proportion to the trained widths.
                    if (item.ActiveLeafW > 0)
                    {
                        actualActiveW = item.ActiveLeafW;
                    }
                    else
                    {
                        double totalTrained = trainedActiveW_front + trainedInactiveW_front;
                        // Example: trained leaves of 900 and 500, a 1400 template and a 1600 order
                        // give a ratio of 900/1400 ≈ 0.643, so the active leaf becomes 900 + 128.6
                        // = 1028.6. The 0.65 ratio applies only when both trained widths are zero.
                        double ratio = totalTrained > 0 ? (trainedActiveW_front / totalTrained) : 0.65;
                        actualActiveW = trainedActiveW_front + totalDeltaW * ratio;
                    }
                    // The inactive leaf takes the remainder, so the two leaves always sum to the
                    // trained total plus the change. Continuing the example: 1400 + 200 - 1028.6 =
                    // 571.4.
                    actualInactiveW = (trainedActiveW_front + trainedInactiveW_front + totalDeltaW) - actualActiveW;

                    // In the top view, the active leaf keeps its trained top-to-front width
                    // difference, and the inactive leaf takes the remainder of the top total.
                    // Example: a trained top active width of 920 against 900 in front gives 1028.6
                    // + 20 = 1048.6.
                    actualActiveW_top = actualActiveW + (trainedActiveW_top - trainedActiveW_front);
                    actualInactiveW_top = (trainedActiveW_top + trainedInactiveW_top + totalDeltaW) - actualActiveW_top;
                }

                // The left-hand leaf keeps its trained min X, and the right-hand leaf slides by
                // however much the left leaf grew. Example: active on the left at 0, trained 900,
                // actual 1000 moves the inactive min X from 900 to 1000.
                if (activeLeft)
                {
                    actualActiveMinX = frontActiveMinX;
                    double shiftInactive = actualActiveW - trainedActiveW_front;
                    actualInactiveMinX = frontInactiveMinX + shiftInactive;
                }
                else
                {
                    actualInactiveMinX = frontInactiveMinX;
                    double shiftActive = actualInactiveW - trainedInactiveW_front;
                    actualActiveMinX = frontActiveMinX + shiftActive;
                }

                // The same left-anchored placement is applied to the plan view, using the top
                // widths.
                if (activeLeft)
                {
                    actualActiveMinX_top = topActiveMinX;
                    double shiftInactive_top = actualActiveW_top - trainedActiveW_top;
                    actualInactiveMinX_top = topInactiveMinX + shiftInactive_top;
                }
                else
                {
                    actualInactiveMinX_top = topInactiveMinX;
                    double shiftActive_top = actualInactiveW_top - trainedInactiveW_top;
                    actualActiveMinX_top = topActiveMinX + shiftActive_top;
                }
            }

            // Maps a front X value. For two-leaf doors, a value within 100 of the clean span that
            // belongs to a leaf sub-part is rescaled inside its own leaf. Example: active min 0,
            // trained 900, actual 1000, and x 450 gives 450 × 1000/900 = 500, shifted to the
            // leaf's new min X. A zero trained width uses scale 1.
            Func<double, string, double> transformX = (tx, subPType) => {
                if (isDouble || isHalf)
                {
                    bool inFront = tx >= (frontCleanMinX - 100) && tx <= (frontCleanMaxX + 100);
                    if (inFront)
                    {
                        if (subPType == "INACTIVE_LEAF")
                        {
                            double rel = tx - frontInactiveMinX;
                            double sc = trainedInactiveW_front > 0 ? (actualInactiveW / trainedInactiveW_front) : 1.0;
                            return actualInactiveMinX + rel * sc;
                        }
                        else if (subPType == "ACTIVE_LEAF")
                        {
                            double rel = tx - frontActiveMinX;
                            double sc = trainedActiveW_front > 0 ? (actualActiveW / trainedActiveW_front) : 1.0;
                            return actualActiveMinX + rel * sc;
                        }
                    }
                }

                // This is the pivot rule used for everything else. X values right of the clean
                // center move by deltaW and the left side stays fixed, so the right half of the
                // frame slides outward as one piece.
                if (tx > frontCleanCenterX)
                {
                    return tx + deltaW;
                }
                return tx;
            };

            // The plan-view version of transformX. It uses the top box, including ground, for its
            // range test and pivot, and the top leaf extents and widths for the scaling.
            Func<double, string, double> transformTopX = (tx, subPType) => {
                if (isDouble || isHalf)
                {
                    bool inTop = tx >= (topMinX - 100) && tx <= (topMaxX + 100);
                    if (inTop)
                    {
                        if (subPType == "INACTIVE_LEAF")
                        {
                            double rel = tx - topInactiveMinX;
                            double sc = trainedInactiveW_top > 0 ? (actualInactiveW_top / trainedInactiveW_top) : 1.0;
                            return actualInactiveMinX_top + rel * sc;
                        }
                        else if (subPType == "ACTIVE_LEAF")
                        {
                            double rel = tx - topActiveMinX;
                            double sc = trainedActiveW_top > 0 ? (actualActiveW_top / trainedActiveW_top) : 1.0;
                            return actualActiveMinX_top + rel * sc;
                        }
                    }
                }

                if (tx > topCenterX)
                {
                    return tx + deltaW;
                }
                return tx;
            };

            // A handing counts as right-hand when it ends in R or contains "reverse",
            // case-insensitively. isReverseSwing is true when template and project disagree on
            // this. Example: "LH" against "LHR" gives true, so the plan view is flipped in depth
            // even though the first letters match.
            bool isRightHandTemplate = !string.IsNullOrEmpty(templateHand) &&
                (templateHand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                 templateHand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
            bool isRightHandProject = !string.IsNullOrEmpty(projHand) &&
                (projHand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                 projHand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
            bool isReverseSwing = isRightHandTemplate != isRightHandProject;

            // Defaults used when no threshold is drawn: a ground line at 10 and a zero offset.
            // With these, the lower-half undercut adjustment below never applies.
            double frontGroundMaxTapY = 0;
            double frontGroundLineYPos = 10.0;
            double frontGroundOffsetX = 0;
            // A threshold is drawn when BottomType is empty or contains "under",
            // case-insensitively. Only then is the leaf-to-ground gap measured and corrected.
            bool isThresholdDrawn = string.IsNullOrEmpty(item.BottomType) || item.BottomType.IndexOf("under", StringComparison.OrdinalIgnoreCase) >= 0;
            if (isThresholdDrawn && frontEnts.Count > 0)
            {
                List<DxfEntity> groundEnts = new List<DxfEntity>();
                foreach (var w in frontEnts)
                {
                    if (w.SubPartType == "GROUND") groundEnts.Add(w.Entity);
                }
                if (groundEnts.Count > 0)
                {
                    GetBoundingBox(groundEnts, out double gMinX, out double gMaxX, out double gMinY, out double gMaxY);
                    // The ground reference is the lowest Y of the ground entities. When no ground
                    // was selected, it is the lowest Y of the whole front view.
                    frontGroundMaxTapY = gMinY;
                }
                else
                {
                    GetBoundingBox(frontEnts.ConvertAll(w => w.Entity), out double fMinX, out double fMaxX, out double fMinY, out double fMaxY);
                    frontGroundMaxTapY = fMinY;
                }

                List<DxfEntity> leafEnts = new List<DxfEntity>();
                foreach (var w in frontEnts)
                {
                    if (w.PartType == "LEAF" || w.SubPartType == "LEAF" || w.SubPartType == "ACTIVE_LEAF" || w.SubPartType == "INACTIVE_LEAF")
                        leafEnts.Add(w.Entity);
                }
                if (leafEnts.Count > 0)
                {
                    GetBoundingBox(leafEnts, out double lMinX, out double lMaxX, out double lMinY, out double lMaxY);
                    // The ground line is the bottom of the trained leaf entities, matched by part
                    // type or by any leaf sub-part tag.
                    frontGroundLineYPos = lMinY;
                }
                else
                {
                    // Without leaf entities, the leaf bottom is assumed to sit 10 above the ground
                    // reference.
                    frontGroundLineYPos = frontGroundMaxTapY + 10.0;
                }

                // The offset turns the trained gap into the ordered undercut. Example: ground
                // bottom 0 and leaf bottom 10 give a gap of 10. An undercut of 15 then gives +5,
                // so leaf and hardware points are raised 5. An undercut of 0 gives -10, which
                // drops the leaf onto the ground.
                double actualGap = frontGroundLineYPos - frontGroundMaxTapY;
                frontGroundOffsetX = item.Undercut - actualGap;
            }

            // Transform front view entities
            if (frontEnts.Count > 0)
            {
                // Entities are changed in place. Point-based entities have every vertex moved;
                // circles and arcs have only their center moved. Any other entity type keeps its
                // trained coordinates.
                foreach (var wrapper in frontEnts)
                {
                    var ent = wrapper.Entity;
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        for (int i = 0; i < ent.Points.Count; i++)
                        {
                            double x = ent.Points[i].X;
                            double y = ent.Points[i].Y;

                            // For two-leaf doors, the whole entity is tested against the widened
                            // clean span with IsInXRange. An entity in range goes through
                            // transformX, which applies per-leaf scaling to leaf sub-parts and the
                            // pivot rule to everything else. Entities outside the range use the
                            // pivot rule directly.
                            if (isDouble || isHalf)
                            {
                                // If the entity lies within the door panels span, apply sequential stretch.
                                bool inFront = IsInXRange(ent, frontCleanMinX - 100, frontCleanMaxX + 100);
                                if (inFront)
                                {
                                    x = transformX(x, wrapper.SubPartType);
                                }
                                else
                                {
                                    if (x > frontCleanCenterX) x += deltaW;
                                }
                            }
                            else
                            {
                                if (x > frontCleanCenterX) x += deltaW;
                            }

                            // Points above the clean center take the height change. With a valid
                            // transom (0 < TransomH < project height), ground points still take
                            // deltaH, while other upper points take project height minus transom
                            // minus template height. Example: heights 2400 and 2400 with a transom
                            // of 400 move frame and leaf tops down 400.
                            if (y > frontCleanCenterY)
                            {
                                double shift = (item.HasTransom && item.TransomH > 0 && item.TransomH < actualProjH) ?
                                    (wrapper.SubPartType == "GROUND" ? deltaH : (actualProjH - item.TransomH - actualTemplateH)) : deltaH;
                                y += shift;
                            }
                            else
                            {
                                // Below the center, only leaf, glass, vision and hardware tags get
                                // the undercut offset, and only for points above the ground line
                                // minus 5. Both the "H-WARE" and "H-Ware" spellings count. Frame
                                // and ground points in the lower half stay where they are.
                                bool isLeafOrHardware = wrapper.PartType == "LEAF" || wrapper.PartType == "GLASS" || wrapper.PartType == "VISION" || wrapper.PartType == "H-WARE" || wrapper.PartType == "H-Ware" ||
                                                       wrapper.SubPartType == "LEAF" || wrapper.SubPartType == "ACTIVE_LEAF" || wrapper.SubPartType == "INACTIVE_LEAF" || wrapper.SubPartType == "GLASS" || wrapper.SubPartType == "VISION";

                                if (isThresholdDrawn && y > (frontGroundLineYPos - 5))
                                {
                                    if (isLeafOrHardware)
                                    {
                                        y += frontGroundOffsetX;
                                    }
                                }
                            }

                            // Mirroring happens after stretching and reflects about the trained
                            // clean center: x' = 2c - x. Example: with c = 500, a point at 100
                            // moves to 900.
                            if (handingReversed)
                            {
                                x = 2 * frontCleanCenterX - x;
                            }

                            // Point is a struct, so the moved coordinates must be written back
                            // into the list; changing a copy would have no effect.
                            ent.Points[i] = new Point(x, y);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        double x = ent.CenterX;
                        double y = ent.CenterY;

                        if (isDouble || isHalf)
                        {
                            bool inFront = IsInXRange(ent, frontCleanMinX - 100, frontCleanMaxX + 100);
                            if (inFront)
                            {
                                x = transformX(x, wrapper.SubPartType);
                            }
                            else
                            {
                                if (x > frontCleanCenterX) x += deltaW;
                            }
                        }
                        else
                        {
                            if (x > frontCleanCenterX) x += deltaW;
                        }

                        if (y > frontCleanCenterY)
                        {
                            double shift = (item.HasTransom && item.TransomH > 0 && item.TransomH < actualProjH) ?
                                (wrapper.SubPartType == "GROUND" ? deltaH : (actualProjH - item.TransomH - actualTemplateH)) : deltaH;
                            y += shift;
                        }
                        else
                        {
                            bool isLeafOrHardware = wrapper.PartType == "LEAF" || wrapper.PartType == "GLASS" || wrapper.PartType == "VISION" || wrapper.PartType == "H-WARE" || wrapper.PartType == "H-Ware" ||
                                                   wrapper.SubPartType == "LEAF" || wrapper.SubPartType == "ACTIVE_LEAF" || wrapper.SubPartType == "INACTIVE_LEAF" || wrapper.SubPartType == "GLASS" || wrapper.SubPartType == "VISION";

                            if (isThresholdDrawn && y > (frontGroundLineYPos - 5))
                            {
                                if (isLeafOrHardware)
                                {
                                    y += frontGroundOffsetX;
                                }
                            }
                        }

                        if (handingReversed)
                        {
                            x = 2 * frontCleanCenterX - x;
                        }

                        ent.CenterX = x;
                        ent.CenterY = y;

                        // Mirroring in X maps an angle θ to 180 - θ. Start and end are swapped so
                        // the arc still runs counter-clockwise, and both are wrapped into [0,
                        // 360). Example: an arc from 0 to 90 becomes one from 90 to 180.
                        if (handingReversed && ent.Type == "ARC")
                        {
                            double oldStart = ent.StartAngle;
                            double oldEnd = ent.EndAngle;
                            double flippedStart = 180.0 - oldEnd;
                            double flippedEnd = 180.0 - oldStart;
                            while (flippedStart < 0) flippedStart += 360.0;
                            while (flippedStart >= 360.0) flippedStart -= 360.0;
                            while (flippedEnd < 0) flippedEnd += 360.0;
                            while (flippedEnd >= 360.0) flippedEnd -= 360.0;
                            ent.StartAngle = flippedStart;
                            ent.EndAngle = flippedEnd;
                        }
                    }
                }
            }

            // Transform top view entities
            if (topEnts.Count > 0)
            {
                // The plan view uses the same X rules with the top box and transformTopX. Its Y
                // axis is wall depth, so values above the top center grow by deltaD instead of
                // deltaH.
                foreach (var wrapper in topEnts)
                {
                    var ent = wrapper.Entity;
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        for (int i = 0; i < ent.Points.Count; i++)
                        {
                            double x = ent.Points[i].X;
                            double y = ent.Points[i].Y;

                            if (isDouble || isHalf)
                            {
                                bool inTop = IsInXRange(ent, topMinX - 100, topMaxX + 100);
                                if (inTop)
                                {
                                    x = transformTopX(x, wrapper.SubPartType);
                                }
                                else
                                {
                                    if (x > topCenterX) x += deltaW;
                                }
                            }
                            else
                            {
                                if (x > topCenterX) x += deltaW;
                            }

                            // Example: a template jamb of 100 and an ordered jamb of 150 give
                            // deltaD 50, so the far-side edges of the frame move 50 further out.
                            if (y > topCenterY) y += deltaD;

                            // The X mirror uses the trained top center, the same axis as the pivot
                            // above.
                            if (handingReversed) x = 2 * topCenterX - x;

                            // The depth mirror reflects about the middle of the stretched depth,
                            // topCenterY + deltaD/2. Example: center 50 and deltaD 50 send a
                            // stretched point at 150 to 0 and a point at 0 to 150, so the plan
                            // swaps faces without changing its extent.
                            if (isReverseSwing) y = 2 * (topCenterY + deltaD / 2.0) - y;

                            ent.Points[i] = new Point(x, y);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        double x = ent.CenterX;
                        double y = ent.CenterY;

                        if (isDouble || isHalf)
                        {
                            bool inTop = IsInXRange(ent, topMinX - 100, topMaxX + 100);
                            if (inTop)
                            {
                                x = transformTopX(x, wrapper.SubPartType);
                            }
                            else
                            {
                                if (x > topCenterX) x += deltaW;
                            }
                        }
                        else
                        {
                            if (x > topCenterX) x += deltaW;
                        }

                        if (y > topCenterY) y += deltaD;

                        if (handingReversed) x = 2 * topCenterX - x;

                        if (isReverseSwing) y = 2 * (topCenterY + deltaD / 2.0) - y;

                        ent.CenterX = x;
                        ent.CenterY = y;

                        if (handingReversed && ent.Type == "ARC")
                        {
                            double oldS = ent.StartAngle;
                            double oldE = ent.EndAngle;
                            double nS = 180.0 - oldE;
                            double nE = 180.0 - oldS;
                            while (nS < 0) nS += 360.0;
                            while (nS >= 360.0) nS -= 360.0;
                            while (nE < 0) nE += 360.0;
                            while (nE >= 360.0) nE -= 360.0;
                            ent.StartAngle = nS;
                            ent.EndAngle = nE;
                        }
                        // Mirroring in Y maps θ to 360 - θ, with start and end swapped. Example:
                        // 0–90 becomes 270–0. When both mirrors apply, the X flip runs first and
                        // this flip acts on its result.
                        if (isReverseSwing && ent.Type == "ARC")
                        {
                            double oldS = ent.StartAngle;
                            double oldE = ent.EndAngle;
                            double nS = 360.0 - oldE;
                            double nE = 360.0 - oldS;
                            while (nS < 0) nS += 360.0;
                            while (nS >= 360.0) nS -= 360.0;
                            while (nE < 0) nE += 360.0;
                            while (nE >= 360.0) nE -= 360.0;
                            ent.StartAngle = nS;
                            ent.EndAngle = nE;
                        }
                    }
                }
            }

            // Transform side view entities Z axis
            if (sideEnts.Count > 0)
            {
                // The side view is stretched around the center of its clean box. Its X axis is
                // depth, not width, so it takes deltaD, while Y follows the front view's height
                // rules.
                double sCenterX = (sideCleanMinX + sideCleanMaxX) / 2.0;
                double sCenterY = (sideCleanMinY + sideCleanMaxY) / 2.0;

                foreach (var wrapper in sideEnts)
                {
                    var ent = wrapper.Entity;
                    // Horizontal extent of the entity in trained coordinates. For circles and arcs
                    // it is center plus or minus radius. Other entity types keep the
                    // MaxValue/MinValue start, which makes their span negative.
                    double minX = double.MaxValue, maxX = double.MinValue;
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        foreach (var p in ent.Points)
                        {
                            minX = Math.Min(minX, p.X);
                            maxX = Math.Max(maxX, p.X);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        minX = ent.CenterX - ent.Radius;
                        maxX = ent.CenterX + ent.Radius;
                    }
                    // Non-ground entities spanning more than 500 horizontally count as inner
                    // lines. They are neither stretched in depth nor shifted in height; they are
                    // only mirrored and then moved with the whole side view.
                    bool isInnerLine = (maxX - minX) > 500 && wrapper.SubPartType != "GROUND";

                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        for (int i = 0; i < ent.Points.Count; i++)
                        {
                            double zDist = ent.Points[i].X;
                            double y = ent.Points[i].Y;

                            // Depth stretch: X values right of the side center move by deltaD, so
                            // the far face moves out and the near face stays put.
                            if (!isInnerLine && zDist > sCenterX)
                            {
                                zDist += deltaD;
                            }

                            // Height handling matches the front view: the same transom rule above
                            // the center and the same ground line and undercut offset below it.
                            // The side view is assumed to share the front view's Y coordinates.
                            if (!isInnerLine)
                            {
                                if (y > sCenterY)
                                {
                                    double shift = (item.HasTransom && item.TransomH > 0 && item.TransomH < actualProjH) ?
                                        (wrapper.SubPartType == "GROUND" ? deltaH : (actualProjH - item.TransomH - actualTemplateH)) : deltaH;
                                    y += shift;
                                }
                                else
                                {
                                    bool isSideLeafOrHardware = wrapper.PartType == "LEAF" || wrapper.PartType == "GLASS" || wrapper.PartType == "VISION" || wrapper.PartType == "H-WARE" || wrapper.PartType == "H-Ware" ||
                                                               wrapper.SubPartType == "LEAF" || wrapper.SubPartType == "ACTIVE_LEAF" || wrapper.SubPartType == "INACTIVE_LEAF" || wrapper.SubPartType == "GLASS" || wrapper.SubPartType == "VISION";
                                    if (isThresholdDrawn && y > (frontGroundLineYPos - 5))
                                    {
                                        if (isSideLeafOrHardware)
                                        {
                                            y += frontGroundOffsetX;
                                        }
                                    }
                                }
                            }

                            // Handing mirrors the side view about its trained clean center, after
                            // the depth and height changes.
                            if (handingReversed) zDist = 2 * sCenterX - zDist;

                            ent.Points[i] = new Point(zDist, y);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        if (!isInnerLine && ent.CenterX > sCenterX) ent.CenterX += deltaD;

                        if (!isInnerLine)
                        {
                            if (ent.CenterY > sCenterY)
                            {
                                double shift = (item.HasTransom && item.TransomH > 0 && item.TransomH < actualProjH) ?
                                    (wrapper.SubPartType == "GROUND" ? deltaH : (actualProjH - item.TransomH - actualTemplateH)) : deltaH;
                                ent.CenterY += shift;
                            }
                            else
                            {
                                bool isSideLeafOrHardware = wrapper.PartType == "LEAF" || wrapper.PartType == "GLASS" || wrapper.PartType == "VISION" || wrapper.PartType == "H-WARE" || wrapper.PartType == "H-Ware" ||
                                                           wrapper.SubPartType == "LEAF" || wrapper.SubPartType == "ACTIVE_LEAF" || wrapper.SubPartType == "INACTIVE_LEAF" || wrapper.SubPartType == "GLASS" || wrapper.SubPartType == "VISION";
                                if (isThresholdDrawn && ent.CenterY > (frontGroundLineYPos - 5))
                                {
                                    if (isSideLeafOrHardware)
                                    {
                                        ent.CenterY += frontGroundOffsetX;
                                    }
                                }
                            }
                        }

                        if (handingReversed) ent.CenterX = 2 * sCenterX - ent.CenterX;

                        if (handingReversed && ent.Type == "ARC")
                        {
                            double oldS = ent.StartAngle;
                            double oldE = ent.EndAngle;
                            double nS = 180.0 - oldE;
                            double nE = 180.0 - oldS;
                            while (nS < 0) nS += 360.0;
                            while (nS >= 360.0) nS -= 360.0;
                            while (nE < 0) nE += 360.0;
                            while (nE >= 360.0) nE -= 360.0;
                            ent.StartAngle = nS;
                            ent.EndAngle = nE;
                        }
                    }
                }
            }

            // frontCoreMinX becomes the right edge of the transformed front body. The trained
            // clean max X is used only when no body wrappers exist.
            double frontCoreMinX = frontCleanMaxX;
            List<DxfEntity> sideBodyEnts = new List<DxfEntity>();
            // Skips as many leading wrappers as are tagged GROUND. Those are the wrappers
            // AddFromIndices appended first, so the rest is frame and leaf.
            int topAdded = frontEnts.Count(w => w.SubPartType == "GROUND");
            for (int i = topAdded; i < frontEnts.Count; i++)
            {
                sideBodyEnts.Add(frontEnts[i].Entity);
            }
            if (sideBodyEnts.Count > 0)
            {
                GetBoundingBox(sideBodyEnts, out double sx1, out double sx2, out double sy1, out double sy2);
                frontCoreMinX = sx2;
            }

            double sideCoreMinX = sideCleanMinX;
            // Only side entities narrower than 500 decide the left edge of the side body, measured
            // after the stretch and mirror. Wide inner lines cannot pull it to the left.
            List<DxfEntity> thinSides = new List<DxfEntity>();
            foreach (var wrapper in sideEnts)
            {
                var ent = wrapper.Entity;
                double minX = double.MaxValue, maxX = double.MinValue;
                if (ent.Points != null && ent.Points.Count > 0)
                {
                    foreach (var p in ent.Points)
                    {
                        minX = Math.Min(minX, p.X);
                        maxX = Math.Max(maxX, p.X);
                    }
                }
                else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                {
                    minX = ent.CenterX - ent.Radius;
                    maxX = ent.CenterX + ent.Radius;
                }
                if ((maxX - minX) < 500)
                {
                    thinSides.Add(ent);
                }
            }
            if (thinSides.Count > 0)
            {
                GetBoundingBox(thinSides, out double sx1, out double sx2, out double sy1, out double sy2);
                sideCoreMinX = sx1;
            }

            // Shift that puts the side view the trained gap to the right of the stretched front
            // body. Example: front body right edge 1200, rawGapX 500 and side left edge 1500 give
            // a shift of 200.
            double transformedSideMinX = frontCoreMinX + rawGapX - sideCoreMinX;
            // The shift moves every side entity, inner lines included. Y values are not changed
            // here.
            if (sideEnts.Count > 0)
            {
                foreach (var wrapper in sideEnts)
                {
                    var ent = wrapper.Entity;
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        for (int i = 0; i < ent.Points.Count; i++)
                        {
                            double newX = ent.Points[i].X + transformedSideMinX;
                            ent.Points[i] = new Point(newX, ent.Points[i].Y);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        ent.CenterX += transformedSideMinX;
                    }
                }
            }

            // compute frame and leaf dimensions from the transformed front view
            if (frontEnts.Count > 0)
            {
                // The frame box is measured on the transformed front view without the ground
                // wrappers. This box becomes frameX/Y/W/H and is the reference for hinge offsets
                // and leaf fallbacks.
                List<DxfEntity> groundFrameEnts = new List<DxfEntity>();
                for (int i = topAdded; i < frontEnts.Count; i++)
                {
                    groundFrameEnts.Add(frontEnts[i].Entity);
                }
                if (groundFrameEnts.Count > 0)
                {
                    GetBoundingBox(groundFrameEnts, out frontMinX, out frontMaxX, out frontMinY, out frontMaxY);
                }
                else
                {
                    GetBoundingBox(frontEnts.ConvertAll(w => w.Entity), out frontMinX, out frontMaxX, out frontMinY, out frontMaxY);
                }
                frameW = frontMaxX - frontMinX;
                frameH = frontMaxY - frontMinY;
                frameX = frontMinX;
                frameY = frontMinY;

                // The leaf box spans all LEAF wrappers, which covers both leaves of a two-leaf
                // door.
                var leafFrontEnts = frontEnts.FindAll(w => w.PartType == "LEAF");
                if (leafFrontEnts.Count > 0)
                {
                    GetBoundingBox(leafFrontEnts.ConvertAll(w => w.Entity), out double leafBoxMinX, out double leafBoxMaxX, out double leafBoxMinY, out double leafBoxMaxY);
                    leafW = leafBoxMaxX - leafBoxMinX;
                    leafH = leafBoxMaxY - leafBoxMinY;
                    leafX = leafBoxMinX;
                    leafY = leafBoxMinY;
                }
                else
                {
                    // Without leaf entities, the leaf is derived from the frame with fixed insets:
                    // 100 off the width, 55 off the height, starting 50 right of and 10 above the
                    // frame corner.
                    leafW = frameW - 100;
                    leafH = frameH - 55;
                    leafX = frameX + 50;
                    leafY = frameY + 10;
                }
            }

            // Two-leaf outputs come from the computed per-leaf placement, not from the measured
            // leaf box.
            if (isDouble || isHalf)
            {
                activeW = actualActiveW;
                inactiveW = actualInactiveW;
                if (handingReversed)
                {
                    // When the drawing was mirrored, each leaf's new left edge is the reflection
                    // of its old right edge. Example: with center 1000, an active leaf spanning 0
                    // to 1000 ends up starting at 2000 - 1000 = 1000, and activeLeft is recomputed
                    // from the reflected positions.
                    double physActiveMaxX = actualActiveMinX + actualActiveW;
                    double physInactiveMaxX = actualInactiveMinX + actualInactiveW;

                    double reflectedActiveX = 2.0 * frontCleanCenterX - physActiveMaxX;
                    double reflectedInactiveX = 2.0 * frontCleanCenterX - physInactiveMaxX;

                    activeX = reflectedActiveX;
                    inactiveX = reflectedInactiveX;
                    activeLeft = reflectedActiveX < reflectedInactiveX;
                }
                else
                {
                    activeX = actualActiveMinX;
                    inactiveX = actualInactiveMinX;
                    activeLeft = activeX < inactiveX;
                }
            }
            else
            {
                // A single door reports the measured leaf box as its active leaf and leaves the
                // inactive values at zero.
                activeW = leafW;
                inactiveW = 0.0;
                activeX = leafX;
                inactiveX = 0.0;
                activeLeft = true;
            }

            // ==========================================================
            // HARDWARE AND ACCESSORY INTEGRATION SEQUENCE
            // ==========================================================
            System.Text.StringBuilder dbgTxt = new System.Text.StringBuilder();
            // dbgTxt collects a trace of the hardware stage. The finally block appends it to a log
            // file even when the stage throws.
            dbgTxt.AppendLine("=== Hardware Integration Start ===");
            try
            {
                // The settings supply hardware templates, clearance heights, hinge offsets and
                // default heights. A null result skips the whole hardware stage.
                var sdSettings = LoadSdDesignLogicSettings();
                dbgTxt.AppendLine("Settings loaded: " + (sdSettings != null));
                if (sdSettings != null)
                {
                    dbgTxt.AppendLine("HardwareModels count: " + (sdSettings.HardwareModels != null ? sdSettings.HardwareModels.Count : 0));
                    dbgTxt.AppendLine("Item Hardware count: " + (item.Hardware != null ? item.Hardware.Count : 0));
                    if (item.Hardware != null)
                    {
                        foreach (var hw in item.Hardware)
                        {
                            dbgTxt.AppendLine(string.Format("Processing HW: Category={0}, Brand={1}, Model={2}, Qty={3}", hw.Category, hw.Brand, hw.Model, hw.Quantity));
                        }
                    }
                }
                // Hardware is placed only when both settings and item hardware are present. The
                // door geometry above is unaffected either way.
                if (sdSettings != null && item.Hardware != null)
                {
                    bool log1 = true;
                    // Pass 0 handles the active leaf (the only leaf of a single door) and pass 1
                    // the inactive leaf. Each pass runs through every hardware line of the item
                    // again.
                    int totalPanels = (isDouble || isHalf) ? 2 : 1;
                    for (int pIdx = 0; pIdx < totalPanels; pIdx++)
                    {
                        dbgTxt.AppendLine("Processing leaf index: " + pIdx);
                        string currentLeafSubType = (pIdx == 0) ? "ACTIVE_LEAF" : "INACTIVE_LEAF";

                        double finalTopLeafMinX = 0, finalTopLeafMaxX = 0, finalTopLeafMinY = 0, finalTopLeafMaxY = 0;
                        // The leaf boxes found in the plan and side views. foundTopRef and
                        // foundSideRef decide whether plan-view and side-view hardware is drawn
                        // for this leaf at all.
                        bool foundTopRef = GetWrapperBoundingBox(topEnts,   "LEAF", currentLeafSubType, out finalTopLeafMinX, out finalTopLeafMaxX, out finalTopLeafMinY, out finalTopLeafMaxY);

                        double finalSideLeafMinX = 0, finalSideLeafMaxX = 0, finalSideLeafMinY = 0, finalSideLeafMaxY = 0;
                        bool foundSideRef = GetWrapperBoundingBox(sideEnts, "LEAF", currentLeafSubType, out finalSideLeafMinX, out finalSideLeafMaxX, out finalSideLeafMinY, out finalSideLeafMaxY);
                        // The side leaf height is forced to the measured front leaf height, so
                        // side hardware heights use the same scale as the front view.
                        if (foundSideRef)
                        {
                            finalSideLeafMaxY = finalSideLeafMinY + leafH;
                        }

                        double topBodyMinX_final = finalTopLeafMinX;
                        double topBodyMaxX_final = finalTopLeafMaxX;
                        double topBodyMinY_final = finalTopLeafMinY;
                        double topBodyMaxY_final = finalTopLeafMaxY;

                        // Plan-view leaf body of this leaf, when leaf wrappers with this sub-part
                        // tag exist. Otherwise the wrapper box from above is kept.
                        var topLeafEnts = topEnts.Where(w => w.PartType == "LEAF" && w.SubPartType == currentLeafSubType).Select(w => w.Entity).ToList();
                        if (topLeafEnts.Count > 0)
                        {
                            GetBoundingBox(topLeafEnts, out topBodyMinX_final, out topBodyMaxX_final, out topBodyMinY_final, out topBodyMaxY_final);
                        }

                        double sideBodyMinX_final = finalSideLeafMinX;
                        double sideBodyMaxX_final = finalSideLeafMaxX;
                        double sideBodyMinY_final = finalSideLeafMinY;
                        double sideBodyMaxY_final = finalSideLeafMinY + leafH;

                        // Side-view leaf body, computed the same way. Its top is later replaced by
                        // min Y plus leafH.
                        var sideLeafEnts = sideEnts.Where(w => w.PartType == "LEAF" && w.SubPartType == currentLeafSubType).Select(w => w.Entity).ToList();
                        if (sideLeafEnts.Count > 0)
                        {
                            GetBoundingBox(sideLeafEnts, out sideBodyMinX_final, out sideBodyMaxX_final, out sideBodyMinY_final, out sideBodyMaxY_final);
                        }

                        double trX = 0.0, trW = 0.0, actX = 0.0, actW = 0.0;
                        string actualHand = "";
                        string trainedHand = "";

                        // trX and trW are the trained front extents of the leaf, in pre-stretch
                        // coordinates. actX and actW are the regenerated ones. The active leaf
                        // uses the door's own handings.
                        if (pIdx == 0)
                        {
                            trX = (isDouble || isHalf) ? frontActiveMinX : frontCleanMinX;
                            trW = (isDouble || isHalf) ? (frontActiveMaxX - frontActiveMinX) : (frontCleanMaxX - frontCleanMinX);
                            actX = (isDouble || isHalf) ? activeX : leafX;
                            actW = (isDouble || isHalf) ? activeW : leafW;
                            actualHand = projHand;
                            trainedHand = templateHand;
                        }
                        else
                        {
                            trX = frontInactiveMinX;
                            trW = (frontInactiveMaxX - frontInactiveMinX);
                            actX = inactiveX;
                            actW = inactiveW;
                            // The inactive leaf swings the opposite way, so both handings are
                            // swapped to the opposite letter. Example: "LH" gives "RH". Any suffix
                            // is dropped, so "LHR" also gives "RH".
                            actualHand = projHand.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? "RH" : "LH";
                            trainedHand = templateHand.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? "RH" : "LH";
                        }

                        // Leaf reference in the top view: lowest long horizontal leaf edge
                        double topLeafRefY = topBodyMinY_final;
                        // Long horizontal leaf edges are lines or polylines whose first and last
                        // points differ in Y by less than 1 and in X by more than half the leaf
                        // width. Example: with actW 900 an edge must be longer than 450. Their
                        // lowest Y is used; otherwise the body min Y.
                        double topEdgeLowestY = double.MaxValue;
                        foreach (var leafWrap in topEnts)
                        {
                            if (!string.Equals(leafWrap.PartType, "LEAF", StringComparison.OrdinalIgnoreCase) || !string.Equals(leafWrap.SubPartType, currentLeafSubType, StringComparison.OrdinalIgnoreCase) || leafWrap.Entity == null) continue;
                            if (leafWrap.Entity.Type != "LINE" && leafWrap.Entity.Type != "LWPOLYLINE") continue;
                            var edge = leafWrap.Entity;
                            if (edge.Points == null || edge.Points.Count < 2) continue;
                            Point first = edge.Points[0];
                            Point last = edge.Points[edge.Points.Count - 1];
                            if (Math.Abs(first.Y - last.Y) < 1.0 && Math.Abs(first.X - last.X) > actW * 0.5)
                            {
                                topEdgeLowestY = Math.Min(topEdgeLowestY, first.Y);
                            }
                        }
                        if (topEdgeLowestY != double.MaxValue)
                        {
                            topLeafRefY = topEdgeLowestY;
                        }

                        // Leaf reference in the side view: leftmost long vertical leaf edge
                        double sideLeafRefX = sideBodyMinX_final;
                        // The side view equivalent: near-vertical leaf edges longer than half the
                        // leaf height. Their leftmost X is used, or the body min X when none
                        // exist.
                        double sideEdgeLowestX = double.MaxValue;
                        foreach (var leafWrap in sideEnts)
                        {
                            if (!string.Equals(leafWrap.PartType, "LEAF", StringComparison.OrdinalIgnoreCase) || !string.Equals(leafWrap.SubPartType, currentLeafSubType, StringComparison.OrdinalIgnoreCase) || leafWrap.Entity == null) continue;
                            if (leafWrap.Entity.Type != "LINE" && leafWrap.Entity.Type != "LWPOLYLINE") continue;
                            var edge = leafWrap.Entity;
                            if (edge.Points == null || edge.Points.Count < 2) continue;
                            Point first = edge.Points[0];
                            Point last = edge.Points[edge.Points.Count - 1];
                            if (Math.Abs(first.X - last.X) < 1.0 && Math.Abs(first.Y - last.Y) > leafH * 0.5)
                            {
                                sideEdgeLowestX = Math.Min(sideEdgeLowestX, first.X);
                            }
                        }
                        if (sideEdgeLowestX != double.MaxValue)
                        {
                            sideLeafRefX = sideEdgeLowestX;
                        }

                        // Leaf faces in the top view (Y range of long horizontal edges)
                        double topFaceMinY = double.MaxValue;
                        // Y span of the two leaf faces in the plan view, taken from the same long
                        // horizontal edges. When no such edge exists it falls back to the body
                        // box. Face placement below picks one of these two values.
                        double topFaceMaxY = double.MinValue;
                        foreach (var leafWrap in topEnts)
                        {
                            if (!string.Equals(leafWrap.PartType, "LEAF", StringComparison.OrdinalIgnoreCase) || !string.Equals(leafWrap.SubPartType, currentLeafSubType, StringComparison.OrdinalIgnoreCase) || leafWrap.Entity == null) continue;
                            if (leafWrap.Entity.Type != "LINE" && leafWrap.Entity.Type != "LWPOLYLINE") continue;
                            var edge = leafWrap.Entity;
                            if (edge.Points == null || edge.Points.Count < 2) continue;
                            Point first = edge.Points[0];
                            Point last = edge.Points[edge.Points.Count - 1];
                            if (Math.Abs(first.Y - last.Y) < 1.0 && Math.Abs(first.X - last.X) > actW * 0.5)
                            {
                                topFaceMinY = Math.Min(topFaceMinY, first.Y);
                                topFaceMaxY = Math.Max(topFaceMaxY, first.Y);
                            }
                        }
                        if (topFaceMinY == double.MaxValue)
                        {
                            topFaceMinY = topBodyMinY_final;
                            topFaceMaxY = topBodyMaxY_final;
                        }

                        // Leaf faces in the side view (X range of long vertical edges)
                        double sideFaceMinX = double.MaxValue;
                        // X span of the leaf faces in the side view, taken from the long vertical
                        // edges, with the same fallback to the body box.
                        double sideFaceMaxX = double.MinValue;
                        foreach (var leafWrap in sideEnts)
                        {
                            if (!string.Equals(leafWrap.PartType, "LEAF", StringComparison.OrdinalIgnoreCase) || !string.Equals(leafWrap.SubPartType, currentLeafSubType, StringComparison.OrdinalIgnoreCase) || leafWrap.Entity == null) continue;
                            if (leafWrap.Entity.Type != "LINE" && leafWrap.Entity.Type != "LWPOLYLINE") continue;
                            var edge = leafWrap.Entity;
                            if (edge.Points == null || edge.Points.Count < 2) continue;
                            Point first = edge.Points[0];
                            Point last = edge.Points[edge.Points.Count - 1];
                            if (Math.Abs(first.X - last.X) < 1.0 && Math.Abs(first.Y - last.Y) > leafH * 0.5)
                            {
                                sideFaceMinX = Math.Min(sideFaceMinX, first.X);
                                sideFaceMaxX = Math.Max(sideFaceMaxX, first.X);
                            }
                        }
                        if (sideFaceMinX == double.MaxValue)
                        {
                            sideFaceMinX = sideBodyMinX_final;
                            sideFaceMaxX = sideBodyMaxX_final;
                        }

                        dbgTxt.AppendLine(string.Format("  Leaf trained X={0}, W={1}; actual X={2}, W={3}; actualHand={4}, trainedHand={5}; topBodyMinY_final={6}, sideBodyMinX_final={7}", trX, trW, actX, actW, actualHand, trainedHand, topLeafRefY, sideLeafRefX));

                        // The inventory is reloaded on every leaf pass. It supplies the hardware
                        // type when a row matches brand, category and model exactly, ignoring
                        // case.
                        var inventoryRows = LoadInventoryHardwareItems();
                        foreach (var hw in item.Hardware)
                        {
                            // Hardware lines that are null or have a non-positive quantity are
                            // skipped.
                            if (hw == null || hw.Quantity <= 0) continue;

                            SdHardwareModelDesign matchedModel = null;
                            string currentHwType = "";

                            // Determine the hardware type (Flush Bolt, Surface Mounted, etc)
                            var invItem = inventoryRows.FirstOrDefault(row => string.Equals(row.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                                                              string.Equals(row.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                                                              string.Equals(row.Model, hw.Model, StringComparison.OrdinalIgnoreCase));
                            // The inventory type takes priority. A matching row with a null type
                            // leaves the type empty, so it is inferred below.
                            if (invItem != null)
                            {
                                currentHwType = invItem.Type ?? "";
                            }
                            
                            // A line counts as a bolt when its category or model contains "bolt".
                            bool isBoltHw = hw.Category.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                            (hw.Model != null && hw.Model.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) >= 0);
                            
                            // Type inference when the inventory gave none. Bolts are checked for
                            // "tower", then "pad", then "flush", and anything else defaults to
                            // "Flush Bolt". Any model containing "pad" becomes PadBolt. Non-bolts
                            // use the model name, or the category when the model is null.
                            if (string.IsNullOrEmpty(currentHwType))
                            {
                                if (isBoltHw)
                                {
                                    if (hw.Model != null && hw.Model.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0)
                                        currentHwType = "Tower Bolt";
                                    else if (hw.Model != null && (hw.Model.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0))
                                        currentHwType = "PadBolt";
                                    else if (hw.Model != null && hw.Model.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0)
                                        currentHwType = "Flush Bolt";
                                    else
                                        currentHwType = "Flush Bolt";
                                }
                                else
                                {
                                    currentHwType = hw.Model ?? hw.Category;
                                }
                            }

                            // These bolt flags are substring tests and can overlap; a type and
                            // model mentioning both "tower" and "pad" set both. The height
                            // dispatch below checks tower first, then pad, then flush.
                            bool isFlushBolt = isBoltHw &&
                                               (string.Equals(currentHwType, "Flush Bolt", StringComparison.OrdinalIgnoreCase) ||
                                                currentHwType.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                (hw.Model != null && hw.Model.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0));

                            bool isTowerBolt = isBoltHw &&
                                               (string.Equals(currentHwType, "Tower Bolt", StringComparison.OrdinalIgnoreCase) ||
                                                currentHwType.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                (hw.Model != null && hw.Model.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0));

                            bool isPadBolt = isBoltHw &&
                                             (string.Equals(currentHwType, "PadBolt", StringComparison.OrdinalIgnoreCase) ||
                                              string.Equals(currentHwType, "Pad Bolt", StringComparison.OrdinalIgnoreCase) ||
                                              currentHwType.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                              (hw.Model != null && (hw.Model.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0)));

                            // First match source: shop models of leaf type "Hardware" with
                            // selected custom parts named "Hardware:" plus pipe-separated fields.
                            // Field 0 must equal the category. Field 1 must be "All", the type, or
                            // a bolt keyword matching the bolt flags. Field 3 is compared the same
                            // way against the model. Field 2 is never read. Missing fields count
                            // as matches.
                            if (log1 && sdSettings.ShopDrawingModels != null)
                            {
                                foreach (var shopModel in sdSettings.ShopDrawingModels)
                                {
                                    if (shopModel == null || !string.Equals(shopModel.DoorLeafType, "Hardware", StringComparison.OrdinalIgnoreCase) || shopModel.CustomParts == null) continue;
                                    foreach (var shopCustomPart in shopModel.CustomParts)
                                    {
                                        if (shopCustomPart?.SelectionInfo?.IsSelected != true) continue;
                                        string nameSP = shopCustomPart.PartName ?? "";
                                        if (nameSP.StartsWith("Hardware:", StringComparison.OrdinalIgnoreCase))
                                        {
                                            string config = nameSP.Substring("Hardware:".Length).Trim();
                                            var pts = config.Split('|');
                                            bool catMatched = false;
                                            if (pts.Length >= 1)
                                            {
                                                string catCfg = pts[0].Trim();
                                                if (string.Equals(catCfg, hw.Category, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    bool typeMatch = true;
                                                    if (pts.Length >= 2)
                                                    {
                                                        string typeCfg = pts[1].Trim();
                                                        typeMatch = string.Equals(typeCfg, "All", StringComparison.OrdinalIgnoreCase) ||
                                                                    string.Equals(typeCfg, currentHwType, StringComparison.OrdinalIgnoreCase) ||
                                                                    (isFlushBolt && typeCfg.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                    (isTowerBolt && typeCfg.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                    (isPadBolt && typeCfg.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0);
                                                    }
                                                    bool modelMatch = true;
                                                    if (pts.Length >= 4)
                                                    {
                                                        string modelCfg = pts[3].Trim();
                                                        modelMatch = string.Equals(modelCfg, "All", StringComparison.OrdinalIgnoreCase) ||
                                                                     string.Equals(modelCfg, hw.Model, StringComparison.OrdinalIgnoreCase) ||
                                                                     (isFlushBolt && modelCfg.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                     (isTowerBolt && modelCfg.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                     (isPadBolt && modelCfg.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0);
                                                    }
                                                    if (typeMatch && modelMatch)
                                                    {
                                                        catMatched = true;
                                                    }
                                                }
                                            }
                                            if (catMatched)
                                            {
                                                dbgTxt.AppendLine("  Shop Drawing Match found for PartName=" + shopCustomPart.PartName);
                                                // A match becomes a one-part hardware design built
                                                // from the shop model's template path and the part's
                                                // trained selection. The first matching part ends
                                                // both loops.
                                                matchedModel = new SdHardwareModelDesign
                                                {
                                                    Id = shopModel.Id,
                                                    Category = hw.Category,
                                                    Type = currentHwType,
                                                    Brand = hw.Brand,
                                                    ModelName = hw.Model,
                                                    DwgFilePath = shopModel.DwgFilePath,
                                                    PartTrainings = new List<SdHardwarePartTraining>()
                                                };
                                                var part = new SdHardwarePartTraining
                                                {
                                                    DoorPartName = shopCustomPart.PartName,
                                                    IsTrained = true,
                                                    TopDirectionLineIndex = shopCustomPart.SelectionInfo.TopDirectionLineIndex,
                                                    HingeOrLockSideLineIndex = shopCustomPart.SelectionInfo.SideDirectionLineIndex,
                                                    SideViewLeafFaceLineIndex = shopCustomPart.SelectionInfo.SideViewLeafFaceLineIndex,
                                                    PartIndices = shopCustomPart.SelectionInfo.SelectedIndices ?? new List<int>(),
                                                    TopViewIndices = shopCustomPart.SelectionInfo.TopBendingIndices ?? new List<int>(),
                                                    SideViewIndices = shopCustomPart.SelectionInfo.SideBendingIndices ?? new List<int>()
                                                };
                                                matchedModel.PartTrainings.Add(part);
                                                break;
                                            }
                                        }
                                    }
                                    if (matchedModel != null) break;
                                }
                            }
                            
                            // Fallback: trained hardware models matched by brand, category, model and type
                            if (matchedModel == null && sdSettings.HardwareModels != null)
                            {
                                // Fallback to trained hardware models, tried in order. First
                                // brand, category and model with an empty or equal type; then
                                // brand, category and model; then brand, category, model and type.
                                // Last comes brand and category alone, so any trained model of the
                                // same brand and category can stand in.
                                matchedModel = sdSettings.HardwareModels.Find(m =>
                                    string.Equals(m.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(m.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(m.ModelName, hw.Model, StringComparison.OrdinalIgnoreCase) &&
                                    (string.IsNullOrEmpty(m.Type) || string.Equals(m.Type, currentHwType, StringComparison.OrdinalIgnoreCase)));
                                
                                if (matchedModel == null)
                                {
                                    matchedModel = sdSettings.HardwareModels.Find(m =>
                                        string.Equals(m.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.ModelName, hw.Model, StringComparison.OrdinalIgnoreCase));
                                }
                                
                                if (matchedModel == null)
                                {
                                    matchedModel = sdSettings.HardwareModels.Find(m =>
                                        string.Equals(m.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.Category, hw.Category, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.ModelName, hw.Model, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                }
                                
                                if (matchedModel == null)
                                {
                                    matchedModel = sdSettings.HardwareModels.Find(m =>
                                        string.Equals(m.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                                }

                                if (matchedModel != null)
                                {
                                    dbgTxt.AppendLine("  Found trained HardwareModels fallback ID=" + matchedModel.Id + " for Category=" + hw.Category);
                                }
                            }

                            if (matchedModel == null)
                            {
                                dbgTxt.AppendLine("  Skipping HW due to no matching model design in settings database.");
                                continue;
                            }

                            // Lines whose matched template path is empty or missing on disk are
                            // logged and skipped. The remaining hardware still runs.
                            string resolved = TemplateStorageService.ResolveTemplatePath(matchedModel.DwgFilePath);
                            if (string.IsNullOrEmpty(resolved))
                            {
                                dbgTxt.AppendLine("  Skipping HW because DwgFilePath is null or empty.");
                                continue;
                            }
                            if (!File.Exists(resolved))
                            {
                                dbgTxt.AppendLine("  Skipping HW because DwgFilePath does not exist on disk: " + matchedModel.DwgFilePath);
                                continue;
                            }

                            List<DxfEntity> hwEnts = null;
                            // Parsed hardware templates are cached by resolved path and shared
                            // across calls. A parse failure stores an empty list, so that file is
                            // not parsed again and its hardware keeps being skipped.
                            if (!_hwCache.TryGetValue(resolved, out hwEnts))
                            {
                                try
                                {
                                    hwEnts = DxfParser.Parse(resolved);
                                    dbgTxt.AppendLine("  Successfully parsed DWG: " + resolved + " with " + hwEnts.Count + " entities");
                                }
                                catch (Exception ex)
                                {
                                    dbgTxt.AppendLine("  Error parsing DWG: " + ex.Message);
                                }

                                if (hwEnts == null) hwEnts = new List<DxfEntity>();
                                _hwCache[resolved] = hwEnts;
                            }
                            if (hwEnts.Count == 0)
                            {
                                dbgTxt.AppendLine("  Skipping HW because entity count is 0.");
                                continue;
                            }

                            log1 = true;
                            // Category flags steer placement. Hinges and closers are placed from
                            // one edge and handles from the other. A panic bar needs category Lock
                            // plus a panic-bar type or model. Anything with "lock" in its category
                            // or model counts as lock-side.
                            bool isHingeHw = hw.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool isCloserHw = hw.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool isVerticalSwing = isHingeHw || isCloserHw;
                            bool isFlatSwing = hw.Category.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool isPanicBar = (string.Equals(hw.Category, "Lock", StringComparison.OrdinalIgnoreCase) && (string.Equals(currentHwType, "Panic Bar device", StringComparison.OrdinalIgnoreCase) || string.Equals(hw.Model, "Panic Bar device", StringComparison.OrdinalIgnoreCase) || (hw.Model != null && hw.Model.IndexOf("Panic Bar", StringComparison.OrdinalIgnoreCase) >= 0)));
                            bool isLockSide = hw.Category.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && hw.Model.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0) || isPanicBar;

                            // Reference X position for Lock / Handle (hinge or lock side trained line, or default fallback on lock side)
                            double ptSideLockTrainedX = 0.0;
                            // The trained reference X is the first point, or the center, of the
                            // side line of the first trained part that names one within range.
                            bool foundLockRef = false;
                            foreach (var part in matchedModel.PartTrainings)
                            {
                                if (part != null && part.IsTrained && part.HingeOrLockSideLineIndex >= 0 && part.HingeOrLockSideLineIndex < hwEnts.Count)
                                {
                                    var lockEnt = hwEnts[part.HingeOrLockSideLineIndex];
                                    ptSideLockTrainedX = (lockEnt.Points != null && lockEnt.Points.Count > 0) ? lockEnt.Points[0].X : lockEnt.CenterX;
                                    foundLockRef = true;
                                    break;
                                }
                            }
                            // Without a trained side line, a trained leaf edge is used instead.
                            // Hinges and closers take the left edge when the trained hand starts
                            // with "L". Other hardware takes the opposite edge.
                            if (!foundLockRef)
                            {
                                // Fallback when the template has no trained side line
                                if (isVerticalSwing)
                                {
                                    bool isRHActive = trainedHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                    ptSideLockTrainedX = isRHActive ? trX : (trX + trW);
                                }
                                else
                                {
                                    bool isLHActive = !trainedHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                    ptSideLockTrainedX = isLHActive ? trX : (trX + trW);
                                }
                            }

                            // Main reference X position for Handle actual leaf side
                            double ptMainHandleX = 0.0;
                            // The regenerated edge the hardware is measured from. Example: hand
                            // "LH", actX 50 and actW 900 put hinges and closers at 50 and locks
                            // and handles at 950.
                            if (isVerticalSwing)
                            {
                                bool isRHActive = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                ptMainHandleX = isRHActive ? actX : (actX + actW);
                            }
                            else
                            {
                                bool isLHActive = !actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                ptMainHandleX = isLHActive ? actX : (actX + actW);
                            }

                            // Calculate target Y positions
                            List<double> drawingTargetsY = new List<double>();
                            if (isHingeHw)
                            {
                                int hingeQty = hw.Quantity;
                                if (isDouble || isHalf)
                                {
                                    // On two-leaf doors the hinge quantity is shared between the
                                    // leaves. Example: 4 gives 2 per leaf, and 1 still gives 1 per
                                    // leaf.
                                    hingeQty = Math.Max(1, hw.Quantity / 2);
                                }

                                // The hinge offsets in settings are corrected by the frame-to-leaf
                                // gaps measured on the regenerated front view. Example: a top
                                // offset of 250 with the leaf top 20 below the frame top gives
                                // 230, and a bottom offset of 200 with a leaf 10 above the frame
                                // gives 190.
                                double distTopOld = (frameY + frameH) - (leafY + leafH);
                                double distBottomOld = leafY - frameY;
                                double distTopMatch1 = sdSettings.HingeTopOffset - distTopOld;
                                double distBottomMatch1 = sdSettings.HingeBottomOffset - distBottomOld;
                                drawingTargetsY = GetHingeYCoordinates(leafH, distTopMatch1, distBottomMatch1, sdSettings.HingeTopSecondOffset, hingeQty);
                            }
                            else if (isCloserHw)
                            {
                                // FindLast lets later clearance entries win. The lookup tries the
                                // type first, then the category.
                                var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                                double hCl = test != null ? test.Height : 0.0;
                                // The second and third heights fall back to the previous height
                                // when not set. A missing clearance entry leaves all of them at 0.
                                double hCl2 = (test != null && test.TopMaxHeight > 0) ? test.TopMaxHeight : (hCl > 0 ? hCl : 0);
                                double hCl3 = (test != null && test.ThirdHeight > 0) ? test.ThirdHeight : (hCl2 > 0 ? hCl2 : hCl);
                                // Surface-mounted and concealed closers, by type or model text,
                                // take heights measured down from the leaf top.
                                bool isSurfCl = string.Equals(currentHwType, "Surface Mounted", StringComparison.OrdinalIgnoreCase) || string.Equals(currentHwType, "Concealed", StringComparison.OrdinalIgnoreCase) || (hw.Model != null && (hw.Model.IndexOf("Surface", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("Concealed", StringComparison.OrdinalIgnoreCase) >= 0));
                                var closerHeights = SmartDoorManagementSystem.Views.DoorDrawingHelper.GetMultiQtyHardwareHeights(!isDouble && !isHalf, pIdx, 0, hw.Quantity, hCl, hCl2, hCl3);
                                foreach (double dTopY in closerHeights)
                                {
                                    // For those closers, values above 1000 are used as given and
                                    // smaller ones count down from the leaf top. Example: leafH
                                    // 2100 and 150 give 1950. Other closers use the value when
                                    // positive, otherwise LockDefaultHeight or 1000.
                                    double targetY = isSurfCl ? (dTopY > 1000 ? dTopY : (leafH - dTopY)) : (dTopY > 0 ? dTopY : (sdSettings.LockDefaultHeight > 0 ? sdSettings.LockDefaultHeight : 1000.0));
                                    drawingTargetsY.Add(targetY);
                                }
                            }
                            else if (isTowerBolt)
                            {
                                var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                // Tower bolt heights default to 100, then 150 more for each
                                // further height, unless a clearance entry for the type or for
                                // "Bolt Hardware" supplies them.
                                double hTwr = test != null && test.Height > 0 ? test.Height : 100.0;
                                double hTwr2 = (test != null && test.TopMaxHeight > 0) ? test.TopMaxHeight : (hTwr + 150.0);
                                double hTwr3 = (test != null && test.ThirdHeight > 0) ? test.ThirdHeight : (hTwr2 + 150.0);
                                var towerHeights = SmartDoorManagementSystem.Views.DoorDrawingHelper.GetMultiQtyHardwareHeights(!isDouble && !isHalf, pIdx, 0, hw.Quantity, hTwr, hTwr2, hTwr3);
                                foreach (double dTop in towerHeights)
                                {
                                    // Example: with leafH 2100, a height of 100 gives 2000,
                                    // measured from the top; a height of 1200 is above 1000 and is
                                    // used as given.
                                    double targetY = dTop > 1000 ? dTop : (leafH - dTop);
                                    drawingTargetsY.Add(targetY);
                                }
                            }
                            else if (isPadBolt)
                            {
                                // Pad bolts are placed only on the active-leaf pass. Their heights
                                // default to the lock height, then 350 more for each further
                                // height.
                                if (pIdx == 0)
                                {
                                    var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                    if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                    double hPad = test != null && test.Height > 0 ? test.Height : (sdSettings.LockDefaultHeight > 0 ? sdSettings.LockDefaultHeight : 1000.0);
                                    double hPad1 = hPad;
                                    double hPad2 = (test != null && test.TopMaxHeight > 0) ? test.TopMaxHeight : (hPad1 + 350.0);
                                    double hPad3 = (test != null && test.ThirdHeight > 0) ? test.ThirdHeight : (hPad2 + 350.0);
                                    var padHeights = SmartDoorManagementSystem.Views.DoorDrawingHelper.GetMultiQtyHardwareHeights(true, 0, 0, hw.Quantity, hPad1, hPad2, hPad3);
                                    foreach (double dTop in padHeights)
                                    {
                                        drawingTargetsY.Add(dTop);
                                    }
                                }
                            }
                            else if (isFlushBolt)
                            {
                                var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                // Flush bolts take a bottom height, default 200, and a top height
                                // of leafH minus that. The top is capped at hMax (default 2100)
                                // when hMax exceeds 1000 and kept at least 100 above the bottom.
                                // Example: leafH 2400 gives 200 and min(2200, 2100) = 2100, with
                                // the third at 1150.
                                double hFlush = test != null && test.Height > 0 ? test.Height : 200.0;
                                double hMax = test != null && test.TopMaxHeight > 0 ? test.TopMaxHeight : 2100.0;
                                double hFlushTopRaw = leafH - hFlush;
                                double hFlushTop = hFlushTopRaw;
                                if (hMax > 1000 && hFlushTopRaw > hMax)
                                {
                                    hFlushTop = hMax;
                                }
                                else
                                {
                                    hFlushTop = hFlushTopRaw;
                                }
                                if (hFlushTop < hFlush + 100.0) hFlushTop = hFlush + 100.0;
                                
                                double hFlushThird = test != null && test.ThirdHeight > 0 ? test.ThirdHeight : (hFlush + (hFlushTop - hFlush) / 2.0);
                                
                                // The quantity picks how many of the three heights are drawn:
                                // bottom first, then top, then middle.
                                if (hw.Quantity >= 1) drawingTargetsY.Add(hFlush);
                                if (hw.Quantity >= 2) drawingTargetsY.Add(hFlushTop);
                                if (hw.Quantity >= 3) drawingTargetsY.Add(hFlushThird);
                            }
                            else if (isLockSide)
                            {
                                // Locks, including panic bars, are placed only on the active-leaf
                                // pass. Heights come from clearances or the lock default, with 350
                                // steps for further heights.
                                if (pIdx == 0)
                                {
                                    var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                    if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                                    double hCl = test != null && test.Height > 0 ? test.Height : (sdSettings.LockDefaultHeight > 0 ? sdSettings.LockDefaultHeight : 1000.0);
                                    double hCl2 = (test != null && test.TopMaxHeight > 0) ? test.TopMaxHeight : (hCl + 350.0);
                                    double hCl3 = (test != null && test.ThirdHeight > 0) ? test.ThirdHeight : (hCl2 + 350.0);
                                    var lockHeights = SmartDoorManagementSystem.Views.DoorDrawingHelper.GetMultiQtyHardwareHeights(true, 0, 0, hw.Quantity, hCl, hCl2, hCl3);
                                    foreach (double dTopY in lockHeights)
                                    {
                                        drawingTargetsY.Add(dTopY);
                                    }
                                }
                            }
                            else
                            {
                                var test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Type, currentHwType, StringComparison.OrdinalIgnoreCase));
                                if (test == null) test = sdSettings.HardwareClearances.FindLast(ti => string.Equals(ti.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                                // All other hardware uses clearance heights. A missing entry gives
                                // 1000, or HandleDefaultHeight for the "Handle" category when that
                                // is positive.
                                double hCl = test != null && test.Height > 0 ? test.Height : (string.Equals(hw.Category, "Handle", StringComparison.OrdinalIgnoreCase) ? (sdSettings.HandleDefaultHeight > 0 ? sdSettings.HandleDefaultHeight : 1000.0) : 1000.0);
                                double hCl2 = (test != null && test.TopMaxHeight > 0) ? test.TopMaxHeight : (hCl + 350.0);
                                double hCl3 = (test != null && test.ThirdHeight > 0) ? test.ThirdHeight : (hCl2 + 350.0);
                                var handleHeights = SmartDoorManagementSystem.Views.DoorDrawingHelper.GetMultiQtyHardwareHeights(!isDouble && !isHalf, pIdx, 0, hw.Quantity, hCl, hCl2, hCl3);
                                foreach (double dTopY in handleHeights)
                                {
                                    drawingTargetsY.Add(dTopY);
                                }
                            }

                            dbgTxt.AppendLine("  Drawing targets vertical positions count: " + drawingTargetsY.Count + " values: " + string.Join(", ", drawingTargetsY));

                            // Exclude door train parts from hardware duplication (Hardware side only)
                            var doorPartNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                            {
                                "Frame Left", "Frame Right", "Frame Header", "Cover Skin", "Base Skin",
                                "Active Cover", "Active Base", "Inactive Cover", "Inactive Base", "Ground", "Model"
                            };

                            // Each trained part of the matched design is drawn at every target
                            // height. Parts named like door training parts (frames, skins, covers,
                            // bases, ground, model) are skipped, so door geometry is not
                            // duplicated.
                            foreach (var part in matchedModel.PartTrainings)
                            {
                                // Parts that are untrained or have no front indices draw nothing,
                                // including in the top and side views.
                                if (part == null || !part.IsTrained || part.PartIndices == null || part.PartIndices.Count == 0) continue;

                                // Flush bolts always count as inactive hardware; other parts count
                                // as inactive when their name contains "inactive".
                                bool isInactive = isFlushBolt || (part.DoorPartName ?? "").IndexOf("inactive", StringComparison.OrdinalIgnoreCase) >= 0;
                                string targethand = isInactive ? trainedHand : templateHand; // if false, use templateHand which is the model design's template hand

                                if (log1 && doorPartNames.Contains(part.DoorPartName))
                                {
                                    dbgTxt.AppendLine(string.Format("  Skipping part '{0}' because it is a Dev drawing trained door part.", part.DoorPartName));
                                    continue;
                                }

                                // FILTER: For Flush Bolt, draw ONLY on Inactive Leaf.
                                // FILTER: For other non-hinge hardware, draw active hardware on the Inactive Leaf only for handles, closers and bolts with quantity 2 or more.
                                if (!isHingeHw)
                                {
                                    // Flush bolts are drawn only on the inactive-leaf pass of a
                                    // two-leaf door. A single door never gets them.
                                    if (isFlushBolt)
                                    {
                                        // Flush Bolts must only appear on the door's Inactive leaf! Skip entirely if this is the door's active leaf.
                                        if (isDouble || isHalf)
                                        {
                                            if (pIdx == 0)
                                            {
                                                dbgTxt.AppendLine(string.Format("  Skipping Flush Bolt part '{0}' on Active Leaf or Single Door.", part.DoorPartName));
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            dbgTxt.AppendLine(string.Format("  Skipping Flush Bolt part '{0}' on Active Leaf or Single Door.", part.DoorPartName));
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Parts marked inactive are never drawn on the active-leaf
                                        // pass.
                                        if (isInactive)
                                        {
                                            // Inactive hardware cannot draw on Active Leaf
                                            if (pIdx == 0)
                                            {
                                                dbgTxt.AppendLine(string.Format("  Skipping inactive hardware part '{0}' on Active Leaf.", part.DoorPartName));
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // Active parts appear on the inactive leaf only for
                                            // handles, closers, tower bolts and pad bolts with a
                                            // quantity of 2 or more. Example: 2 handles are drawn
                                            // on both leaves; a lock never is.
                                            if ((isDouble || isHalf) && pIdx == 1)
                                            {
                                                bool isExceptionCategory = (string.Equals(hw.Category, "Handle", StringComparison.OrdinalIgnoreCase) ||
                                                                           hw.Category.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                           (hw.Model != null && hw.Model.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                           string.Equals(hw.Category, "Door Closer", StringComparison.OrdinalIgnoreCase) ||
                                                                           isCloserHw);
                                                bool isConcealedExcludedFromException = isTowerBolt || isPadBolt;
                                                
                                                bool canDraw = (((isDouble || isHalf)) && (isExceptionCategory && hw.Quantity >= 2 || (isConcealedExcludedFromException && hw.Quantity >= 2)));
                                                if (!canDraw)
                                                {
                                                    dbgTxt.AppendLine(string.Format("  Skipping active hardware part '{0}' on Inactive Leaf.", part.DoorPartName));
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Front-view indices outside the hardware template are ignored. A
                                // part with no valid index is skipped in every view.
                                List<DxfEntity> partClones = new List<DxfEntity>();
                                foreach (int idx in part.PartIndices)
                                {
                                    if (idx >= 0 && idx < hwEnts.Count)
                                    {
                                        partClones.Add(hwEnts[idx].Clone());
                                    }
                                }
                                if (partClones.Count == 0) continue;

                                double partMinX, partMaxX, partMinY, partMaxY;
                                GetBoundingBox(partClones, out partMinX, out partMaxX, out partMinY, out partMaxY);

                                // Parts are centered vertically on each target height. Their X
                                // offsets are measured from the part's own side line when it has
                                // one, and from the shared reference otherwise.
                                double partCenterY = (partMinY + partMaxY) / 2.0;
                                double sourceSideRefX = ptSideLockTrainedX;
                                if (part.HingeOrLockSideLineIndex >= 0 && part.HingeOrLockSideLineIndex < hwEnts.Count)
                                {
                                    var trainedSideVert = hwEnts[part.HingeOrLockSideLineIndex];
                                    sourceSideRefX = (trainedSideVert.Points != null && trainedSideVert.Points.Count > 0) ? trainedSideVert.Points[0].X : trainedSideVert.CenterX;
                                }

                                // Robustness check: if trained depth line is completely off the hardware bounds, fallback
                                if (Math.Abs(sourceSideRefX - partMinX) > 150 && Math.Abs(sourceSideRefX - partMaxX) > 150)
                                {
                                    // A side line more than 150 from both edges of the part is
                                    // ignored. Flush bolts and non-hinge parts then measure from
                                    // the part's right edge and hinges from its left.
                                    sourceSideRefX = (isFlushBolt || !isHingeHw) ? partMaxX : partMinX;
                                }

                                dbgTxt.AppendLine(string.Format("  Part '{0}' using side ref X={1}, center Y={2}, indices count={3}", part.DoorPartName, sourceSideRefX, partCenterY, partClones.Count));

                                // Draw in each regenerated target physical location
                                foreach (double dTopY in drawingTargetsY)
                                {
                                    // Every target height gets its own clone of every part entity,
                                    // so repeated hardware does not share geometry.
                                    foreach (var ptCloneTemplate in partClones)
                                    {
                                        var ptClone = ptCloneTemplate.Clone();
                                        double targetX, targetY;
                                        double localZ;

                                        if (ptClone.Points != null && ptClone.Points.Count > 0)
                                        {
                                            for (int j = 0; j < ptClone.Points.Count; j++)
                                            {
                                                double partTrainedX = ptClone.Points[j].X;
                                                double partTrainedY = ptClone.Points[j].Y;
                                                // Offset of the point from the side line. Example:
                                                // side line at 100 and a point at 130 give 30, which
                                                // lands at ptMainHandleX + 30, or - 30 when
                                                // mirrored.
                                                localZ = partTrainedX - sourceSideRefX;

                                                // Proportional stretch of a panic bar along the actual leaf width
                                                if (isPanicBar && trW > 0)
                                                {
                                                    double trainedFaceWidth = partMaxX - partMinX;
                                                    if (trainedFaceWidth > 0)
                                                    {
                                                        // A panic bar is stretched across the leaf. Offsets
                                                        // are scaled by (actW - 25) / trained part width.
                                                        // Example: actW 900 and a 700-wide part scale by
                                                        // 1.25.
                                                        localZ *= (actW - 25.0) / trainedFaceWidth;
                                                    }
                                                    else
                                                    {
                                                        localZ *= (actW / trW);
                                                    }
                                                }

                                                // X: Apply side swing directionality reflection
                                                bool isActualRightHand = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                // The offset is mirrored when exactly one of the two
                                                // handings starts with "L".
                                                bool isTargetRightHand = targethand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                if (isActualRightHand == isTargetRightHand)
                                                {
                                                    targetX = ptMainHandleX + localZ;
                                                }
                                                else
                                                {
                                                    targetX = ptMainHandleX - localZ;
                                                }

                                                // Y: Vertical door shift
                                                targetY = leafY + dTopY + (partTrainedY - partCenterY);

                                                // The Y value centers the part on the target height
                                                // above the leaf bottom. Example: leafY 10, target
                                                // 1000 and a point 20 above the part center give
                                                // 1030.
                                                ptClone.Points[j] = new Point(targetX, targetY);
                                            }
                                        }
                                        else if (ptClone.Type == "CIRCLE" || ptClone.Type == "ARC")
                                        {
                                            double partTrainedX = ptClone.CenterX;
                                            double partTrainedY = ptClone.CenterY;
                                            localZ = partTrainedX - sourceSideRefX;

                                            if (isPanicBar && trW > 0)
                                            {
                                                double trainedFaceWidth = partMaxX - partMinX;
                                                if (trainedFaceWidth > 0)
                                                {
                                                    localZ *= (actW - 25.0) / trainedFaceWidth;
                                                }
                                                else
                                                {
                                                    localZ *= (actW / trW);
                                                }
                                            }

                                            bool isActualRightHand = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                            bool isTargetRightHand = targethand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                            if (isActualRightHand == isTargetRightHand)
                                            {
                                                targetX = ptMainHandleX + localZ;
                                            }
                                            else
                                            {
                                                targetX = ptMainHandleX - localZ;
                                            }
                                            targetY = leafY + dTopY + (partTrainedY - partCenterY);

                                            ptClone.CenterX = targetX;
                                            ptClone.CenterY = targetY;

                                            // Mirrored arcs get the 180 - θ angle swap so they
                                            // keep their sweep direction.
                                            if (ptClone.Type == "ARC" && (isActualRightHand != isTargetRightHand))
                                            {
                                                double flippedStart = 180.0 - ptClone.EndAngle;
                                                double flippedEnd = 180.0 - ptClone.StartAngle;
                                                while (flippedStart < 0) flippedStart += 360.0;
                                                while (flippedStart >= 360.0) flippedStart -= 360.0;
                                                while (flippedEnd < 0) flippedEnd += 360.0;
                                                while (flippedEnd >= 360.0) flippedEnd -= 360.0;
                                                ptClone.StartAngle = flippedStart;
                                                ptClone.EndAngle = flippedEnd;
                                            }
                                        }

                                        // Front hardware is tagged "H-Ware" with the leaf's
                                        // sub-part and the hardware details. The hatching step
                                        // later reads these wrappers to find the hardware span of
                                        // each leaf.
                                        frontEnts.Add(new SdEntityWrapper
                                        {
                                            Entity = ptClone,
                                            PartType = "H-Ware",
                                            SubPartType = (pIdx == 0) ? "ACTIVE_LEAF" : "INACTIVE_LEAF",
                                            HardwareCategory = hw.Category,
                                            HardwareType = currentHwType,
                                            HardwareModel = hw.Model
                                        });
                                    }
                                }

                                // TOP VIEW HARDWARE DRAWING
                                if (log1 && foundTopRef && part.TopViewIndices != null && part.TopViewIndices.Count > 0)
                                {
                                    // Plan-view hardware is drawn once per part, not once per
                                    // height, and only when the leaf was found in the plan view
                                    // and the part has top indices.
                                    List<DxfEntity> topPartClonesTemplate = new List<DxfEntity>();
                                    foreach (int idx in part.TopViewIndices)
                                    {
                                        if (idx >= 0 && idx < hwEnts.Count)
                                        {
                                            topPartClonesTemplate.Add(hwEnts[idx].Clone());
                                        }
                                    }

                                    if (topPartClonesTemplate.Count > 0)
                                    {
                                        // Trained reference Y of Top Direction Line
                                        double ptTopTrainedYTop = 0.0;
                                        // The trained Y of the top direction line is the depth
                                        // reference of the part. It stays 0 when the index is out
                                        // of range.
                                        if (part.TopDirectionLineIndex >= 0 && part.TopDirectionLineIndex < hwEnts.Count)
                                        {
                                            var topDirLine = hwEnts[part.TopDirectionLineIndex];
                                            ptTopTrainedYTop = (topDirLine.Points != null && topDirLine.Points.Count > 0) ? topDirLine.Points[0].Y : topDirLine.CenterY;
                                        }

                                        // Actual reference X of the leaf edge in the top view
                                        double sideActualX_top = 0.0;
                                        // Plan X uses the same edge rule as the front view,
                                        // applied to the regenerated plan leaf box.
                                        if (isVerticalSwing)
                                        {
                                            bool isRightHandActual_tmp = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                            sideActualX_top = isRightHandActual_tmp ? finalTopLeafMinX : finalTopLeafMaxX;
                                        }
                                        else
                                        {
                                            bool isLeftHandActual_tmp = !actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                            sideActualX_top = isLeftHandActual_tmp ? finalTopLeafMinX : finalTopLeafMaxX;
                                        }

                                        // Actual target Y is read from the regenerated top direction line when available
                                        double actualY_top = topLeafRefY;
                                        bool foundRefTop = false;
                                        // Looks for a plan wrapper whose TemplateIndex equals the
                                        // part's direction line index. When one exists, its first
                                        // point or its center becomes the target depth.
                                        if (part.TopDirectionLineIndex >= 0)
                                        {
                                            foreach (var w in topEnts)
                                            {
                                                if (w.TemplateIndex == part.TopDirectionLineIndex)
                                                {
                                                    var topDirEnt = w.Entity;
                                                    actualY_top = (topDirEnt.Points != null && topDirEnt.Points.Count > 0) ? topDirEnt.Points[0].Y : topDirEnt.CenterY;
                                                    foundRefTop = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // The trained face span is found from horizontal lines in
                                        // the hardware template: lengths within 10 of the
                                        // direction line, overlapping it in X, and within 100 of
                                        // it in Y. Example: a direction line at Y 0 and a parallel
                                        // line at Y -44 give a span from -44 to 0.
                                        double trainedFaceMinY_top = ptTopTrainedYTop;
                                        double trainedFaceMaxY_top = ptTopTrainedYTop;
                                        if (part.TopDirectionLineIndex >= 0 && part.TopDirectionLineIndex < hwEnts.Count)
                                        {
                                            var topDirLine = hwEnts[part.TopDirectionLineIndex];
                                            if (topDirLine.Points != null && topDirLine.Points.Count >= 2)
                                            {
                                                double tdMinX = Math.Min(topDirLine.Points[0].X, topDirLine.Points[1].X);
                                                double tdMaxX = Math.Max(topDirLine.Points[0].X, topDirLine.Points[1].X);
                                                double tdLen = tdMaxX - tdMinX;

                                                // Search the hardware DWG for parallel horizontal segments of the same length
                                                foreach (var altEnt in hwEnts)
                                                {
                                                    if (altEnt.Type == "LINE" && altEnt.Points != null && altEnt.Points.Count >= 2)
                                                    {
                                                        double ady1 = altEnt.Points[0].Y;
                                                        double ady2 = altEnt.Points[1].Y;
                                                        if (Math.Abs(ady1 - ady2) < 1.0)
                                                        {
                                                            double amMinX = Math.Min(altEnt.Points[0].X, altEnt.Points[1].X);
                                                            double amMaxX = Math.Max(altEnt.Points[0].X, altEnt.Points[1].X);
                                                            double am = amMaxX - amMinX;
                                                            if (Math.Abs(am - tdLen) < 10.0 && amMinX < tdMaxX && amMaxX > tdMinX && Math.Abs(ady1 - ptTopTrainedYTop) < 100.0)
                                                            {
                                                                trainedFaceMinY_top = Math.Min(trainedFaceMinY_top, ady1);
                                                                trainedFaceMaxY_top = Math.Max(trainedFaceMaxY_top, ady1);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // When no parallel face is found, the span becomes the 44
                                        // units below the direction line, so trainedZInferred
                                        // below still has two distinct faces to compare.
                                        if (Math.Abs(trainedFaceMaxY_top - trainedFaceMinY_top) < 5.0)
                                        {
                                            trainedFaceMinY_top = ptTopTrainedYTop - 44.0;
                                            trainedFaceMaxY_top = ptTopTrainedYTop;
                                        }

                                        // Swing direction in the plan top view
                                        bool isRH_actual_top = !string.IsNullOrEmpty(actualHand) &&
                                                               (actualHand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                                                                actualHand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
                                        bool isRH_target_top = !string.IsNullOrEmpty(targethand) &&
                                                               (targethand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                                                                targethand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
                                        // The plan depth is reflected when the two handings
                                        // disagree on right-handedness (ending in R or containing
                                        // "reverse").
                                        bool isReflect_temp = !(isRH_actual_top == isRH_target_top);
                                        // True when the direction line lies nearer the upper face
                                        // of the trained span. Reflection flips which regenerated
                                        // face the part is attached to.
                                        bool trainedZInferred = Math.Abs(ptTopTrainedYTop - trainedFaceMaxY_top) < Math.Abs(ptTopTrainedYTop - trainedFaceMinY_top);
                                        bool targetZInferred_top = isReflect_temp ? !trainedZInferred : trainedZInferred;
                                        if (!foundRefTop)
                                        {
                                            // Without a regenerated direction line, the part
                                            // attaches to the upper or lower leaf face chosen
                                            // above.
                                            actualY_top = targetZInferred_top ? topFaceMaxY : topFaceMinY;
                                        }
                                        // -1 reverses the depth offsets, so mirrored parts point
                                        // away from the face they are attached to.
                                        double topDepthSign = (trainedZInferred == targetZInferred_top) ? 1.0 : -1.0;

                                        dbgTxt.AppendLine(string.Format("    Top View part '{0}' using sideActualX_top={1}, ptTopTrainedY={2}, actualY_top={3} (foundRefTop={4}, topBodyMinY={5}), indices={6}, trainedIsTopFace={7}, targetIsTopFace={8}, swingReversed={9}", part.DoorPartName, sideActualX_top, ptTopTrainedYTop, actualY_top, foundRefTop, topBodyMinY_final, topPartClonesTemplate.Count, trainedZInferred, targetZInferred_top, isReflect_temp));

                                        foreach (var ptCloneTopTpl in topPartClonesTemplate)
                                        {
                                            var ptCloneTop = ptCloneTopTpl.Clone();
                                            double targetX_top, targetY_top;

                                            if (ptCloneTop.Points != null && ptCloneTop.Points.Count > 0)
                                            {
                                                for (int k = 0; k < ptCloneTop.Points.Count; k++)
                                                {
                                                    double partTrainedX_top = ptCloneTop.Points[k].X;
                                                    double partTrainedY_top = ptCloneTop.Points[k].Y;
                                                    double localZ_top = partTrainedX_top - sourceSideRefX;
                                                    
                                                    if (isPanicBar && trW > 0)
                                                    {
                                                        double trainedFaceWidth_top = partMaxX - partMinX;
                                                        if (trainedFaceWidth_top > 0)
                                                        {
                                                            localZ_top *= (actW - 25.0) / trainedFaceWidth_top;
                                                        }
                                                        else
                                                        {
                                                            localZ_top *= (actW / trW);
                                                        }
                                                    }

                                                    // X: Apply plan swing directionality
                                                    bool isActualRightHand_top = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                    bool isTargetRightHand_top = targethand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                    if (isActualRightHand_top == isTargetRightHand_top)
                                                    {
                                                        targetX_top = sideActualX_top + localZ_top;
                                                    }
                                                    else
                                                    {
                                                        targetX_top = sideActualX_top - localZ_top;
                                                    }

                                                    // Handles are pulled a further 2 units out from the
                                                    // face, in the direction of the depth sign.
                                                    if (isFlatSwing)
                                                    {
                                                        targetY_top = actualY_top + topDepthSign * (partTrainedY_top - ptTopTrainedYTop) - 2.0 * topDepthSign;
                                                    }
                                                    else
                                                    {
                                                        targetY_top = actualY_top + topDepthSign * (partTrainedY_top - ptTopTrainedYTop);
                                                    }

                                                    ptCloneTop.Points[k] = new Point(targetX_top, targetY_top);
                                                }
                                            }
                                            else if (ptCloneTop.Type == "CIRCLE" || ptCloneTop.Type == "ARC")
                                            {
                                                double partTrainedX_top = ptCloneTop.CenterX;
                                                double partTrainedY_top = ptCloneTop.CenterY;
                                                double localZ_top = partTrainedX_top - sourceSideRefX;
                                                
                                                if (isPanicBar && trW > 0)
                                                {
                                                    double trainedFaceWidth_top = partMaxX - partMinX;
                                                    if (trainedFaceWidth_top > 0)
                                                    {
                                                        localZ_top *= (actW - 25.0) / trainedFaceWidth_top;
                                                    }
                                                    else
                                                    {
                                                        localZ_top *= (actW / trW);
                                                    }
                                                }

                                                bool isActualRightHand_top = actualHand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                bool isTargetRightHand_top = targethand.StartsWith("L", StringComparison.OrdinalIgnoreCase);
                                                if (isActualRightHand_top == isTargetRightHand_top)
                                                {
                                                    targetX_top = sideActualX_top + localZ_top;
                                                }
                                                else
                                                {
                                                    targetX_top = sideActualX_top - localZ_top;
                                                }

                                                if (isFlatSwing)
                                                {
                                                    targetY_top = actualY_top + topDepthSign * (partTrainedY_top - ptTopTrainedYTop) - 2.0 * topDepthSign;
                                                }
                                                else
                                                {
                                                    targetY_top = actualY_top + topDepthSign * (partTrainedY_top - ptTopTrainedYTop);
                                                }

                                                ptCloneTop.CenterX = targetX_top;
                                                ptCloneTop.CenterY = targetY_top;

                                                if (ptCloneTop.Type == "ARC" && (isActualRightHand_top != isTargetRightHand_top))
                                                {
                                                    double flippedStart = 180.0 - ptCloneTop.EndAngle;
                                                    double flippedEnd = 180.0 - ptCloneTop.StartAngle;
                                                    while (flippedStart < 0) flippedStart += 360.0;
                                                    while (flippedStart >= 360.0) flippedStart -= 360.0;
                                                    while (flippedEnd < 0) flippedEnd += 360.0;
                                                    while (flippedEnd >= 360.0) flippedEnd -= 360.0;
                                                    ptCloneTop.StartAngle = flippedStart;
                                                    ptCloneTop.EndAngle = flippedEnd;
                                                }
                                            }

                                            // Plan hardware is tagged with the leaf sub-part only;
                                            // the hardware category, type and model are not stored
                                            // on these wrappers.
                                            topEnts.Add(new SdEntityWrapper
                                            {
                                                Entity = ptCloneTop,
                                                PartType = "H-Ware",
                                                SubPartType = currentLeafSubType
                                            });
                                        }
                                    }
                                }

                                // SIDE VIEW HARDWARE AND ELEVATION PARTS DRAWING
                                if (log1 && foundSideRef && part.SideViewIndices != null && part.SideViewIndices.Count > 0)
                                {
                                    // Side-view hardware is drawn at every target height, and only
                                    // when the leaf was found in the side view and the part has
                                    // side indices.
                                    List<DxfEntity> sidePartClonesTemplate = new List<DxfEntity>();
                                    foreach (int idx in part.SideViewIndices)
                                    {
                                        if (idx >= 0 && idx < hwEnts.Count)
                                        {
                                            sidePartClonesTemplate.Add(hwEnts[idx].Clone());
                                        }
                                    }

                                    if (sidePartClonesTemplate.Count > 0)
                                    {
                                        // Trained reference X of the Side Leaf Face Line
                                        double ptSideViewTrainedXSide = 0.0;
                                        // The trained X of the side leaf-face line is the depth
                                        // reference. It stays 0 when the index is out of range.
                                        if (part.SideViewLeafFaceLineIndex >= 0 && part.SideViewLeafFaceLineIndex < hwEnts.Count)
                                        {
                                            var sideFaceLine = hwEnts[part.SideViewLeafFaceLineIndex];
                                            ptSideViewTrainedXSide = (sideFaceLine.Points != null && sideFaceLine.Points.Count > 0) ? sideFaceLine.Points[0].X : sideFaceLine.CenterX;
                                        }

                                        // Actual reference X of the regenerated side leaf face
                                        double actualX_side = finalSideLeafMinX;
                                        bool foundRefSide = false;
                                        // Same lookup as in the plan view. A side wrapper whose
                                        // TemplateIndex matches supplies the target X; otherwise a
                                        // face is chosen below.
                                        if (part.SideViewLeafFaceLineIndex >= 0)
                                        {
                                            foreach (var w in sideEnts)
                                            {
                                                if (w.TemplateIndex == part.SideViewLeafFaceLineIndex)
                                                {
                                                    var sideLeafFaceEnt = w.Entity;
                                                    actualX_side = (sideLeafFaceEnt.Points != null && sideLeafFaceEnt.Points.Count > 0) ? sideLeafFaceEnt.Points[0].X : sideLeafFaceEnt.CenterX;
                                                    foundRefSide = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // The trained face span is found from vertical lines in
                                        // the hardware template: lengths within 100, overlapping
                                        // in Y, and within 100 of the face line in X.
                                        double trainedFaceMinX_side = ptSideViewTrainedXSide;
                                        double trainedFaceMaxX_side = ptSideViewTrainedXSide;
                                        if (part.SideViewLeafFaceLineIndex >= 0 && part.SideViewLeafFaceLineIndex < hwEnts.Count)
                                        {
                                            var sideFaceLine = hwEnts[part.SideViewLeafFaceLineIndex];
                                            if (sideFaceLine.Points != null && sideFaceLine.Points.Count >= 2)
                                            {
                                                double sLineMinY = Math.Min(sideFaceLine.Points[0].Y, sideFaceLine.Points[1].Y);
                                                double sLineMaxY = Math.Max(sideFaceLine.Points[0].Y, sideFaceLine.Points[1].Y);
                                                double sLineLen = sLineMaxY - sLineMinY;

                                                // Search the hardware DWG for parallel vertical segments in the elevation side
                                                foreach (var altEnt in hwEnts)
                                                {
                                                    if (altEnt.Type == "LINE" && altEnt.Points != null && altEnt.Points.Count >= 2)
                                                    {
                                                        double aX1 = altEnt.Points[0].X;
                                                        double aX2 = altEnt.Points[1].X;
                                                        if (Math.Abs(aX1 - aX2) < 1.0)
                                                        {
                                                            double amMinY = Math.Min(altEnt.Points[0].Y, altEnt.Points[1].Y);
                                                            double amMaxY = Math.Max(altEnt.Points[0].Y, altEnt.Points[1].Y);
                                                            double am = amMaxY - amMinY;
                                                            if (Math.Abs(am - sLineLen) < 100.0 && amMinY < sLineMaxY && amMaxY > sLineMinY && Math.Abs(aX1 - ptSideViewTrainedXSide) < 100.0)
                                                            {
                                                                trainedFaceMinX_side = Math.Min(trainedFaceMinX_side, aX1);
                                                                trainedFaceMaxX_side = Math.Max(trainedFaceMaxX_side, aX1);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Same 44-unit fallback as the plan view, placed left of
                                        // the face line.
                                        if (Math.Abs(trainedFaceMaxX_side - trainedFaceMinX_side) < 5.0)
                                        {
                                            trainedFaceMinX_side = ptSideViewTrainedXSide - 44.0;
                                            trainedFaceMaxX_side = ptSideViewTrainedXSide;
                                        }

                                        bool isRH_actual = !string.IsNullOrEmpty(actualHand) &&
                                                           (actualHand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                                                            actualHand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
                                        bool isRH_target = !string.IsNullOrEmpty(targethand) &&
                                                           (targethand.Trim().EndsWith("R", StringComparison.OrdinalIgnoreCase) ||
                                                            targethand.IndexOf("reverse", StringComparison.OrdinalIgnoreCase) >= 0);
                                        bool isReflect = !(isRH_actual == isRH_target);
                                        bool trainedZInferred = Math.Abs(ptSideViewTrainedXSide - trainedFaceMaxX_side) < Math.Abs(ptSideViewTrainedXSide - trainedFaceMinX_side);
                                        bool targetZInferred = isReflect ? !trainedZInferred : trainedZInferred;

                                        if (!foundRefSide)
                                        {
                                            // Without a regenerated face line, the part attaches
                                            // to the right or left face, following the trained
                                            // side and the reflection.
                                            actualX_side = targetZInferred ? sideFaceMaxX : sideFaceMinX;
                                        }

                                        dbgTxt.AppendLine(string.Format("    Side View part '{0}' using actualX_side={1} (foundRefSide={2}, sideBodyMinX={3}), ptSideViewLeafFaceTrainedX={4}, ptCenterY={5}, indices={6}, trainedIsRightFace={7}, targetIsRightFace={8}, swingReversed={9}", part.DoorPartName, actualX_side, foundRefSide, sideBodyMinX_final, ptSideViewTrainedXSide, partCenterY, sidePartClonesTemplate.Count, trainedZInferred, targetZInferred, isReflect));

                                        foreach (double dTopY in drawingTargetsY)
                                        {
                                            foreach (var ptCloneSideTpl in sidePartClonesTemplate)
                                            {
                                                var ptCloneSide = ptCloneSideTpl.Clone();
                                                double targetX_side, targetY_side;

                                                if (ptCloneSide.Points != null && ptCloneSide.Points.Count > 0)
                                                {
                                                    for (int k = 0; k < ptCloneSide.Points.Count; k++)
                                                    {
                                                        double localZ_side = ptCloneSide.Points[k].X;
                                                        double partTrainedY = ptCloneSide.Points[k].Y;
                                                        // The part's trained face midpoint is mapped onto
                                                        // the regenerated face midpoint, mirrored when
                                                        // reflected. Example: trained faces 100 to 144 (mid
                                                        // 122), actual faces 500 to 545 (mid 522.5); a point
                                                        // at 130 lands at 530.5, or at 514.5 when reflected.
                                                        double partTrainedMidZ = (trainedFaceMinX_side + trainedFaceMaxX_side) / 2.0;
                                                        double partTrainedThisZ = (sideFaceMinX + sideFaceMaxX) / 2.0;
                                                        double trendSideSign = (trainedZInferred == targetZInferred) ? 1.0 : -1.0;
                                                        targetX_side = partTrainedThisZ + trendSideSign * (localZ_side - partTrainedMidZ);
                                                        // Side heights use the same target heights and front
                                                        // part center as the front view, so both views line
                                                        // up.
                                                        targetY_side = leafY + dTopY + (partTrainedY - partCenterY);
                                                        ptCloneSide.Points[k] = new Point(targetX_side, targetY_side);
                                                    }
                                                }
                                                else if (ptCloneSide.Type == "CIRCLE" || ptCloneSide.Type == "ARC")
                                                {
                                                    double localZ_side = ptCloneSide.CenterX;
                                                    double partTrainedY = ptCloneSide.CenterY;
                                                    double partTrainedMidZ = (trainedFaceMinX_side + trainedFaceMaxX_side) / 2.0;
                                                    double partTrainedThisZ = (sideFaceMinX + sideFaceMaxX) / 2.0;
                                                    double trendSideSign = (trainedZInferred == targetZInferred) ? 1.0 : -1.0;
                                                    targetX_side = partTrainedThisZ + trendSideSign * (localZ_side - partTrainedMidZ);
                                                    targetY_side = leafY + dTopY + (partTrainedY - partCenterY);
                                                    ptCloneSide.CenterX = targetX_side;
                                                    ptCloneSide.CenterY = targetY_side;

                                                    if (isReflect && ptCloneSide.Type == "ARC")
                                                    {
                                                        double flippedStart = 180.0 - ptCloneSide.EndAngle;
                                                        double flippedEnd = 180.0 - ptCloneSide.StartAngle;
                                                        while (flippedStart < 0) flippedStart += 360.0;
                                                        while (flippedStart >= 360.0) flippedStart -= 360.0;
                                                        while (flippedEnd < 0) flippedEnd += 360.0;
                                                        while (flippedEnd >= 360.0) flippedEnd -= 360.0;
                                                        ptCloneSide.StartAngle = flippedStart;
                                                        ptCloneSide.EndAngle = flippedEnd;
                                                    }
                                                }

                                                sideEnts.Add(new SdEntityWrapper
                                                {
                                                    Entity = ptCloneSide,
                                                    PartType = "H-Ware",
                                                    SubPartType = currentLeafSubType
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            dbgTxt.AppendLine("  Added to frontEnts successfully.");
                        }
                    }
                }
            }
            catch (Exception hex)
            {
                // Any exception ends the hardware stage but does not fail the method. Wrappers
                // already added stay in the lists, and the exception text goes into the log.
                dbgTxt.AppendLine("Exception in hardware integration: " + hex.ToString());
            }
            finally
            {
                try
                {
                    // The trace is appended, never overwritten, to Hardware_Debug.log in a
                    // SmartDoorManagement folder under the user's application data, created when
                    // missing. Write failures are ignored.
                    string debugDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDoorManagement");
                    if (!System.IO.Directory.Exists(debugDir)) System.IO.Directory.CreateDirectory(debugDir);
                    System.IO.File.AppendAllText(System.IO.Path.Combine(debugDir, "Hardware_Debug.log"), dbgTxt.ToString());
                }
                catch {}
            }

            // ==========================================================
            // HATCHING (IN-FILL) SECTION
            // ==========================================================
            try
            {
                // Hatching is requested unless CoreInfill is empty or "None", ignoring case.
                // Labels are still added when it is not requested.
                bool shouldHatch = !string.IsNullOrEmpty(item.CoreInfill) && !string.Equals(item.CoreInfill, "None", StringComparison.OrdinalIgnoreCase);
                
                // Two passes run only when both final leaf widths are positive. A single door, or
                // a leaf-and-half whose inactive width came out zero or negative, gets one.
                int totalHatchPanels = (activeW > 0 && inactiveW > 0) ? 2 : 1;
                
                for (int pIdx = 0; pIdx < totalHatchPanels; pIdx++)
                {
                    string currentHatchSubType = (pIdx == 0) ? "ACTIVE_LEAF" : "INACTIVE_LEAF";
                    
                    // 1. fetch body bounds of current leaf
                    double current_leaf_actual_width = (pIdx == 0) ? (isDouble || isHalf ? activeW : leafW) : inactiveW;
                    // The leaf width comes from the final outputs. The plan center of each leaf
                    // comes from its computed top placement, or from the top center for a single
                    // door.
                    double trueLeafCenterX_top;
                    if (isDouble || isHalf)
                    {
                        if (pIdx == 0)
                        {
                            trueLeafCenterX_top = actualActiveMinX_top + actualActiveW_top / 2.0;
                        }
                        else
                        {
                            trueLeafCenterX_top = actualInactiveMinX_top + actualInactiveW_top / 2.0;
                        }
                    }
                    else
                    {
                        trueLeafCenterX_top = topCenterX;
                    }

                    // handing flips top X
                    if (isDouble || isHalf)
                    {
                        // When mirrored, the computed leaf center is reflected about the top
                        // center to match the flipped plan geometry.
                        if (handingReversed)
                        {
                            double mirroredTopCenterX = pIdx == 0 ? (actualActiveMinX_top + actualActiveW_top / 2.0) : (actualInactiveMinX_top + actualInactiveW_top / 2.0);
                            trueLeafCenterX_top = 2.0 * topCenterX - mirroredTopCenterX;
                        }
                    }

                    // The plan hatch box starts as the box of this leaf's LEAF wrappers, which by
                    // now include mirrored and stretched geometry.
                    double topBodyMinX = 0.0, topBodyMaxX = 0.0, topBodyMinY = 0.0, topBodyMaxY = 0.0;
                    bool foundTopBody = false;
                    var topLeafEnts = topEnts.Where(w => w.PartType == "LEAF" && w.SubPartType == currentHatchSubType).Select(w=>w.Entity).ToList();
                    
                    if (topLeafEnts.Count > 0)
                    {
                        double sourceMinXTemp, sourceMaxXTemp, sourceMinYTemp, sourceMaxYTemp;
                        GetBoundingBox(topLeafEnts, out sourceMinXTemp, out sourceMaxXTemp, out sourceMinYTemp, out sourceMaxYTemp);
                        topBodyMinX = sourceMinXTemp;
                        topBodyMaxX = sourceMaxXTemp;
                        topBodyMinY = sourceMinYTemp;
                        topBodyMaxY = sourceMaxYTemp;
                        foundTopBody = true;
                        
                        // narrow the X bounds to the full-width horizontal leaf edges
                        double minEdgeX = double.MaxValue;
                        // The X range is narrowed to near-horizontal segments at least as long as
                        // the leaf width minus 10. Example: a 900 leaf needs edges longer than
                        // 890, which keeps the hatch off frame returns.
                        double maxEdgeX = double.MinValue;
                        foreach (var ent in topLeafEnts)
                        {
                            List<Tuple<Point, Point>> segments = new List<Tuple<Point, Point>>();
                            if (ent.Type == "LINE" && ent.Points.Count >= 2)
                            {
                                segments.Add(Tuple.Create(ent.Points[0], ent.Points[1]));
                            }
                            else if (ent.Type == "LWPOLYLINE" || ent.Type == "POLYLINE")
                            {
                                if (ent.Points.Count >= 2)
                                {
                                    for (int i = 0; i < ent.Points.Count - 1; i++)
                                    {
                                        segments.Add(Tuple.Create(ent.Points[i], ent.Points[i + 1]));
                                    }
                                    // Polylines are always treated as closed; a final segment from
                                    // the last point back to the first is added.
                                    segments.Add(Tuple.Create(ent.Points[ent.Points.Count - 1], ent.Points[0]));
                                }
                            }

                            foreach (var seg in segments)
                            {
                                double dX = Math.Abs(seg.Item1.X - seg.Item2.X);
                                double dY = Math.Abs(seg.Item1.Y - seg.Item2.Y);
                                if (dY < 1.0 && dX > current_leaf_actual_width - 10.0)
                                {
                                    double lineMinX = Math.Min(seg.Item1.X, seg.Item2.X);
                                    double lineMaxX = Math.Max(seg.Item1.X, seg.Item2.X);
                                    minEdgeX = Math.Min(minEdgeX, lineMinX);
                                    maxEdgeX = Math.Max(maxEdgeX, lineMaxX);
                                }
                            }
                        }

                        // The narrowed range is used only when such edges exist and span more than
                        // 10. Otherwise the full box stays.
                        if (minEdgeX != double.MaxValue && maxEdgeX != double.MinValue && (maxEdgeX - minEdgeX) > 10.0)
                        {
                            topBodyMinX = minEdgeX;
                            topBodyMaxX = maxEdgeX;
                        }
                    }
                    else
                    {
                        // Fallback: center the leaf bounds on the leaf center
                        topBodyMinX = trueLeafCenterX_top - current_leaf_actual_width / 2.0;
                        // Without plan leaf entities, the hatch box is centered on the computed
                        // leaf center with the leaf width, and extends 20 either side of the top
                        // center in depth.
                        topBodyMaxX = trueLeafCenterX_top + current_leaf_actual_width / 2.0;
                        topBodyMinY = topCenterY - 20.0;
                        topBodyMaxY = topCenterY + 20.0;
                        foundTopBody = true;
                    }

                    // 2. fetch Side View body bounds
                    double sideLeafMinX = 0.0, sideLeafMaxX = 0.0, sideLeafMinY = 0.0, sideLeafMaxY = 0.0;
                    bool foundSideBody = false;
                    // The side-view box is computed only on the active pass, so a second leaf gets
                    // no side hatch.
                    if (pIdx == 0)
                    {
                        double finalSideCenterX = currentSideCenterX;
                        if (handingReversed)
                        {
                            finalSideCenterX = (sideCleanMinX + sideCleanMaxX) - currentSideCenterX;
                        }
                        // The center is moved by the same shift the side view received, so the
                        // fallback box lines up with the moved geometry.
                        finalSideCenterX += transformedSideMinX; // follow the side view shift

                        var sideLeafEnts = sideEnts.Where(w => w.PartType == "LEAF" && w.SubPartType == currentHatchSubType).Select(w=>w.Entity).ToList();
                        if (sideLeafEnts.Count > 0)
                        {
                            double sourceMinXTemp, sourceMaxXTemp, sourceMinYTemp, sourceMaxYTemp;
                            GetBoundingBox(sideLeafEnts, out sourceMinXTemp, out sourceMaxXTemp, out sourceMinYTemp, out sourceMaxYTemp);
                            sideLeafMinX = sourceMinXTemp;
                            sideLeafMaxX = sourceMaxXTemp;
                            sideLeafMinY = sourceMinYTemp;
                            // The hatch top is min Y plus the front leaf height, not the measured
                            // side top.
                            sideLeafMaxY = sideLeafMinY + leafH;
                            foundSideBody = true;

                            double minEdgeX = double.MaxValue;
                            double maxEdgeX = double.MinValue;
                            foreach (var ent in sideLeafEnts)
                            {
                                List<Tuple<Point, Point>> segments = new List<Tuple<Point, Point>>();
                                if (ent.Type == "LINE" && ent.Points.Count >= 2)
                                {
                                    segments.Add(Tuple.Create(ent.Points[0], ent.Points[1]));
                                }
                                else if (ent.Type == "LWPOLYLINE" || ent.Type == "POLYLINE")
                                {
                                    if (ent.Points.Count >= 2)
                                    {
                                        for (int i = 0; i < ent.Points.Count - 1; i++)
                                        {
                                            segments.Add(Tuple.Create(ent.Points[i], ent.Points[i + 1]));
                                        }
                                        segments.Add(Tuple.Create(ent.Points[ent.Points.Count - 1], ent.Points[0]));
                                    }
                                }

                                foreach (var seg in segments)
                                {
                                    double dX = Math.Abs(seg.Item1.X - seg.Item2.X);
                                    double dY = Math.Abs(seg.Item1.Y - seg.Item2.Y);
                                    // Near-vertical segments longer than leafH minus 50 mark the
                                    // leaf faces. Their X range narrows the box when it spans more
                                    // than 10.
                                    if (dX < 1.0 && dY > leafH - 50.0)
                                    {
                                        double lineX = seg.Item1.X;
                                        minEdgeX = Math.Min(minEdgeX, lineX);
                                        maxEdgeX = Math.Max(maxEdgeX, lineX);
                                    }
                                }
                            }

                            if (minEdgeX != double.MaxValue && maxEdgeX != double.MinValue && (maxEdgeX - minEdgeX) > 10.0)
                            {
                                sideLeafMinX = minEdgeX;
                                sideLeafMaxX = maxEdgeX;
                            }
                        }
                        else
                        {
                            // Fallback
                            sideLeafMinX = finalSideCenterX - 20.0;
                            // Without side leaf entities, the hatch box is 40 wide around the side
                            // center and runs from leafY up over the full leaf height.
                            sideLeafMaxX = finalSideCenterX + 20.0;
                            sideLeafMinY = leafY;
                            sideLeafMaxY = leafY + leafH;
                            foundSideBody = true;
                        }
                    }

                    if (foundTopBody)
                    {
                        // Wrappers tagged HATCHING for this leaf are removed before new hatch
                        // entities are added.
                        topEnts.RemoveAll(w => w.PartType == "HATCHING" && w.SubPartType == currentHatchSubType);
                    }
                    if (foundSideBody)
                    {
                        sideEnts.RemoveAll(w => w.PartType == "HATCHING" && w.SubPartType == currentHatchSubType);
                    }

                    // Hardware bounds of the current leaf in the front view
                    double hwMinX = 0.0, hwMaxX = 0.0, hwMinY = 0.0, hwMaxY = 0.0;
                    bool hasHardwareBounds = false;
                    // The hardware span of this leaf in the front view is passed to the hatch
                    // routine: its X range for the plan view and its Y range for the side view.
                    var leafHardwareEnts = frontEnts.Where(w => w.PartType == "H-Ware" && w.SubPartType == currentHatchSubType).Select(w => w.Entity).ToList();
                    if (leafHardwareEnts.Count > 0)
                    {
                        GetBoundingBox(leafHardwareEnts, out hwMinX, out hwMaxX, out hwMinY, out hwMaxY);
                        hasHardwareBounds = true;
                    }

                    // A view is hatched only when it contains a FRAME wrapper, so a view trained
                    // without frame geometry stays unhatched.
                    bool topHasFrame = foundTopBody && topEnts != null && topEnts.Any(w => w != null && w.Entity != null && string.Equals(w.PartType, "FRAME", StringComparison.OrdinalIgnoreCase));
                    bool sideHasFrame = foundSideBody && sideEnts != null && sideEnts.Any(w => w != null && w.Entity != null && string.Equals(w.PartType, "FRAME", StringComparison.OrdinalIgnoreCase));

                    if (shouldHatch)
                    {
                        if (topHasFrame)
                        {
                            // The box is inset by 1 on every side. The final flag is false for the
                            // plan view and true for the side view, matching the X or Y hardware
                            // range passed in.
                            List<DxfEntity> topHatch = GetHatchingEntities(
                                topBodyMinX + 1.0, topBodyMaxX - 1.0,
                                topBodyMinY + 1.0, topBodyMaxY - 1.0,
                                item.CoreInfill, "LEAF", hasHardwareBounds, hwMinX, hwMaxX, false);
                            
                            // Hatch entities are tagged LEAF with this leaf's sub-part, so later
                            // leaf-box lookups include them.
                            foreach (var ent in topHatch)
                            {
                                topEnts.Add(new SdEntityWrapper
                                {
                                    Entity = ent,
                                    PartType = "LEAF",
                                    SubPartType = currentHatchSubType
                                });
                            }
                        }

                        if (sideHasFrame)
                        {
                            List<DxfEntity> sideHatch = GetHatchingEntities(
                                sideLeafMinX + 1.0, sideLeafMaxX - 1.0,
                                sideLeafMinY + 1.0, sideLeafMaxY - 1.0,
                                item.CoreInfill, "LEAF", hasHardwareBounds, hwMinY, hwMaxY, true);
                            
                            foreach (var ent in sideHatch)
                            {
                                sideEnts.Add(new SdEntityWrapper
                                {
                                    Entity = ent,
                                    PartType = "LEAF",
                                    SubPartType = currentHatchSubType
                                });
                            }
                        }
                    }

                    // ==========================================================
                    // ELEVATION SIDE COMPONENT LABELS
                    // ==========================================================
                    if (pIdx == 0)
                    {
                        // Labels are added only on the active pass and only when the side view has
                        // entities. All label leaders share a column 120 right of the whole side
                        // view.
                        if (foundSideBody && sideEnts.Count > 0)
                        {
                            // Calculate elevation bounds
                            double sMinX = 0, sMaxX = 0, sMinY = 0, sMaxY = 0;
                            // The label column is based on everything in the side view, including
                            // hardware and hatch, so labels stay clear of all geometry.
                            List<DxfEntity> sideEnt_list = sideEnts.Where(w => w.Entity != null).Select(w => w.Entity).ToList();
                            if (sideEnt_list.Count > 0)
                            {
                                GetBoundingBox(sideEnt_list, out sMinX, out sMaxX, out sMinY, out sMaxY);
                            }
                            else
                            {
                                sMinX = sideLeafMinX;
                                sMaxX = sideLeafMaxX;
                                sMinY = sideLeafMinY;
                                sMaxY = sideLeafMaxY;
                            }

                            double annoBaseX = sMaxX + 120.0; // Leaf boundary offset
                            // The Top Jamb label points 10 above the middle of the leaf top.
                            double labelX = (sideLeafMinX + sideLeafMaxX) / 2.0;
                            double labelY = sideLeafMaxY + 10.0;

                            // 1. Top Jamb label (Door Frame) pointing to the top of the leaf
                            AddSideViewDetailLabel(sideEnts, labelX, labelY, annoBaseX, "Top Jamb", "Door Frame");

                            // 2. Anchor Holes label pointing to the highest mounting hole
                            var circles = sideEnts.Where(w => w.Entity != null && w.Entity.Type == "CIRCLE").OrderByDescending(w => w.Entity.CenterY).ToList();
                            // The Anchor Hole label points at the right edge of the highest circle
                            // in the side view, whichever part it belongs to.
                            if (circles.Count > 0)
                            {
                                var anchor = circles[0].Entity;
                                AddSideViewDetailLabel(sideEnts, anchor.CenterX + anchor.Radius, anchor.CenterY, annoBaseX, "Anchor Hole", null);
                            }

                            // 3. In-Fill label inside the elevation body
                            if (shouldHatch)
                            {
                                if (sideHasFrame)
                                {
                                    // By default the In-Fill label points at the middle of the
                                    // side leaf.
                                    double iblTargetX = (sideLeafMinX + sideLeafMaxX) / 2.0;
                                    double iblTargetY = (sideLeafMinY + sideLeafMaxY) / 2.0;

                                    // Keep the In-Fill label clear of the hardware when hardware is present
                                    if (hasHardwareBounds)
                                    {
                                        // When front hardware exists, the label moves to the
                                        // middle of a free band more than 200 tall, below the
                                        // hardware first, otherwise above it. Example: leaf 0 to
                                        // 2100 with hardware 900 to 1100 puts it at 450.
                                        if (hwMinY - sideLeafMinY > 200.0)
                                        {
                                            iblTargetY = sideLeafMinY + (hwMinY - sideLeafMinY) / 2.0;
                                        }
                                        else if (sideLeafMaxY - hwMaxY > 200.0)
                                        {
                                            iblTargetY = hwMaxY + (sideLeafMaxY - hwMaxY) / 2.0;
                                        }
                                    }

                                    AddSideViewDetailLabel(sideEnts, iblTargetX, iblTargetY, annoBaseX, item.CoreInfill, "In-Fill");
                                }
                            }

                            // 4. Frame & Door Leaf thickness stick labels
                            double frameTargetX = sMaxX;
                            double frameTargetY = sideLeafMinY + (sideLeafMaxY - sideLeafMinY) * 0.25;
                            // Thickness text defaults to "1.2mm." and always ends with a period.
                            // Example: "1.5mm" becomes "1.5mm. THK.". The frame label points a
                            // quarter of the way up, at the view's right edge.
                            string frameThk = string.IsNullOrEmpty(item.FrameMatThickness) ? "1.2mm." : item.FrameMatThickness;
                            if (!frameThk.EndsWith(".")) frameThk = frameThk + ".";
                            AddSideViewDetailLabel(sideEnts, frameTargetX, frameTargetY, annoBaseX, "Door Frame", frameThk + " THK.");

                            double leafDetailTargetX = sideLeafMaxX;
                            // The leaf label points at the side leaf's right face, 15% of the way
                            // up. It defaults to "0.8mm." with the same period rule.
                            double leafDetailTargetY = sideLeafMinY + (sideLeafMaxY - sideLeafMinY) * 0.15;
                            string leafThk = string.IsNullOrEmpty(item.LeafMatThickness) ? "0.8mm." : item.LeafMatThickness;
                            if (!leafThk.EndsWith(".")) leafThk = leafThk + ".";
                            AddSideViewDetailLabel(sideEnts, leafDetailTargetX, leafDetailTargetY, annoBaseX, "Door Leaf", leafThk + " THK.");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception in hatching or labelling is swallowed, so any geometry that got this
            // far ends in a true result, even when hatch or labels are missing.
            return true;
        }
    }
}
