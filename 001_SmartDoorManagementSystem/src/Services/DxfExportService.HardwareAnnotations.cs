/*
 * Builds the hardware annotations for one door elevation: text labels, leader lines with small
 * arrowheads, and vertical height dimensions, all appended to the caller's entity list. Four
 * passes run in a fixed order over the item's hardware. The first collects label positions for
 * locks, handles and other items that are not hinges, bolts or closers. The second draws bolt
 * dimensions and labels straight away. The third spaces out and draws the collected labels. The
 * last labels closers. A shared index pushes each new dimension line further out, and a shared
 * list of used Y positions stops two bolt dimensions landing at one height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Views;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Appends annotation entities to doorEnts_i and returns nothing. Y grows upward: leafY is
        /// the leaf bottom and leafY + leafH its top, while frameY and frameY + frameH bound the
        /// frame. hwBaseX is the default hardware X and the base line for dimension offsets;
        /// hwDimGoLeft sets which side of it the dimensions go. frontEnts holds the tagged
        /// front-view shapes used to snap positions and may be null. hwDim and hwName switch
        /// dimensions and names on or off independently.
        /// </summary>
        private static void AddHardwareLabelsAndLeaders(List<DxfEntity> doorEnts_i, ShopDrawingItem item_i, double frameX, double frameY, double frameW, double frameH, double leafX, double leafY, double leafW, double leafH, double activeW_i, double inactiveW_i, bool needsDouble_i, bool activeLeft_i, bool hingeOnLeft, double hwBaseX, bool hwDimGoLeft, DxfExportService.SdDesignLogicSettings logicSettings, List<DxfExportService.SdEntityWrapper> frontEnts, bool hwDim = true, bool hwName = true)
        {
            // With no hardware list there is nothing to annotate. The method also stops early when
            // both dimensions and names are off, so no inventory load happens in that case.
            bool flag = item_i.Hardware == null;
            if (!flag)
            {
                bool flag2 = !hwDim && !hwName;
                if (!flag2)
                {
                    // Filled only by the bolt pass. Any bolt point within 5 units in Y of one
                    // already dimensioned is skipped, even when it belongs to a different bolt
                    // item.
                    List<double> usedHingeCenterYCoords = new List<double>();
                    // Loaded once and reused by the first, second and closer passes, so inventory
                    // rows are not read again for each hardware item.
                    List<DxfExportService.InventoryHardwareRow> invRows = DxfExportService.LoadInventoryHardwareItems();
                    // An item counts as a lock when its category or model contains "lock" or
                    // "panic", ignoring case. A null item is never a lock.
                    Func<ShopDrawingHardware, bool> checkIsLock = delegate (ShopDrawingHardware hw)
                    {
                        return hw != null && ((hw.Category != null && (hw.Category.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Category.IndexOf("panic", StringComparison.OrdinalIgnoreCase) >= 0)) || (hw.Model != null && (hw.Model.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("panic", StringComparison.OrdinalIgnoreCase) >= 0)));
                    };
                    // Locks are excluded first, so a model such as a lock with a lever never
                    // counts as a handle. Otherwise any mention of handle, pull or lever in the
                    // category or model matches.
                    Func<ShopDrawingHardware, bool> checkIsHandle = (ShopDrawingHardware hw) => hw != null && !checkIsLock(hw) && ((hw.Category != null && (hw.Category.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Category.IndexOf("pull", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Category.IndexOf("lever", StringComparison.OrdinalIgnoreCase) >= 0)) || (hw.Model != null && (hw.Model.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pull", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("lever", StringComparison.OrdinalIgnoreCase) >= 0)));
                    // Collects one entry per distinct hardware point of the first pass. The
                    // entries are sorted, spaced and drawn only after the bolt pass, because their
                    // dimension offsets depend on how many bolt dimensions were used.
                    List<HwLabelItem> activeSectionHwLabels = new List<HwLabelItem>();
                    // First pass: only non-hinge, non-bolt, non-closer items with a category reach
                    // the height logic. Nothing is drawn here; only HwLabelItem entries are built.
                    foreach (ShopDrawingHardware hw in item_i.Hardware)
                    {
                        bool flag3 = hw == null || string.IsNullOrEmpty(hw.Category);
                        if (!flag3)
                        {
                            // Hinges are skipped in every pass of this method.
                            bool flag4 = hw.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0;
                            if (!flag4)
                            {
                                // Bolt items leave this pass here, whether "bolt" appears in the
                                // category or the model. They are handled only by the second loop.
                                bool flag5 = hw.Category.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) < 0 && (hw.Model == null || hw.Model.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) < 0);
                                if (!flag5)
                                {
                                    continue;
                                }
                                // Closers fall through without a label here. They are drawn only
                                // by the last loop, so they never take part in the label spacing.
                                bool flag6 = hw.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) < 0;
                                if (flag6)
                                {
                                    string hwType = "";
                                    // Looks up the inventory row for its Type. A brand-specific
                                    // match is preferred; an item with no brand matches on
                                    // category and model alone.
                                    DxfExportService.InventoryHardwareRow invHw = (from h in invRows
                                                                                   where string.Equals(h.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && ((string.IsNullOrEmpty(hw.Brand) || string.Equals(h.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase)) && string.Equals(h.Model, hw.Model, StringComparison.OrdinalIgnoreCase))
                                                                                   select h).FirstOrDefault<DxfExportService.InventoryHardwareRow>();
                                    bool flag7 = invHw == null;
                                    // Second try ignores the brand. This way an item whose brand
                                    // differs from the inventory row can still get its Type.
                                    if (flag7)
                                    {
                                        invHw = (from h in invRows
                                                 where string.Equals(h.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Model, hw.Model, StringComparison.OrdinalIgnoreCase)
                                                 select h).FirstOrDefault<DxfExportService.InventoryHardwareRow>();
                                    }
                                    bool flag8 = invHw != null;
                                    if (flag8)
                                    {
                                        hwType = (invHw.Type ?? "");
                                    }
                                    // With no inventory Type, the model, or the category when the
                                    // model is null, stands in as the type for matching clearance
                                    // rules.
                                    bool flag9 = string.IsNullOrEmpty(hwType);
                                    if (flag9)
                                    {
                                        hwType = (hw.Model ?? hw.Category);
                                    }
                                    // Only a category exactly equal to "Handle" uses the handle
                                    // default. Every other item here, including locks, uses the
                                    // lock default. A default of zero or below falls back to 1000.
                                    double defaultHeight = string.Equals(hw.Category, "Handle", StringComparison.OrdinalIgnoreCase) ? ((logicSettings.HandleDefaultHeight > 0.0) ? logicSettings.HandleDefaultHeight : 1000.0) : ((logicSettings.LockDefaultHeight > 0.0) ? logicSettings.LockDefaultHeight : 1000.0);
                                    // Rules are tried in three steps, from strictest to loosest.
                                    // First a rule of the same category whose Type equals the
                                    // resolved type or the model. Next a rule whose Type contains
                                    // either of them. Last, the final rule of the category in list
                                    // order.
                                    DxfExportService.SdHardwareClearanceHeight clearanceRule = logicSettings.HardwareClearances.FirstOrDefault((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && (string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
                                    bool flag10 = clearanceRule == null;
                                    if (flag10)
                                    {
                                        clearanceRule = logicSettings.HardwareClearances.FirstOrDefault((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && ((!string.IsNullOrEmpty(hwType) && c.Type != null && c.Type.IndexOf(hwType, StringComparison.OrdinalIgnoreCase) >= 0) || (!string.IsNullOrEmpty(hw.Model) && c.Type != null && c.Type.IndexOf(hw.Model, StringComparison.OrdinalIgnoreCase) >= 0)));
                                    }
                                    bool flag11 = clearanceRule == null;
                                    if (flag11)
                                    {
                                        clearanceRule = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                                    }
                                    // A missing rule or a non-positive field falls back in a
                                    // chain. For example, with no rule and a handle default of
                                    // 1050, the heights become 1050, 1400 and 1750.
                                    double h1 = (clearanceRule != null && clearanceRule.Height > 0.0) ? clearanceRule.Height : defaultHeight;
                                    double h2 = (clearanceRule != null && clearanceRule.TopMaxHeight > 0.0) ? clearanceRule.TopMaxHeight : (h1 + 350.0);
                                    double h3 = (clearanceRule != null && clearanceRule.ThirdHeight > 0.0) ? clearanceRule.ThirdHeight : (h2 + 350.0);
                                    bool isLockCat = checkIsLock(hw);
                                    int leaf = 0;
                                    // Runs once for a single door and twice for a double door.
                                    // Index 0 is always the active leaf.
                                    while (leaf < (needsDouble_i ? 2 : 1))
                                    {
                                        // Locks are placed only on the active leaf; the
                                        // inactive-leaf pass skips them.
                                        bool flag12 = isLockCat && leaf > 0;
                                        if (!flag12)
                                        {
                                            // Must match the SubPartType tag on the front-view
                                            // entities, or the snapping query below finds nothing
                                            // for this leaf.
                                            string subPart = (leaf == 0) ? "ACTIVE_LEAF" : "INACTIVE_LEAF";
                                            // The first argument is true for locks and single
                                            // doors and false otherwise. Each height returned is
                                            // an offset from the leaf bottom; one is returned per
                                            // point to annotate for the given quantity.
                                            List<double> heights = DoorDrawingHelper.GetMultiQtyHardwareHeights((isLockCat || !needsDouble_i) ? true : false, leaf, 0, hw.Quantity, h1, h2, h3);
                                            foreach (double offsetVal in heights)
                                            {
                                                double hH = offsetVal;
                                                // Heights in this pass are measured up from the leaf
                                                // bottom. This is the expected centre before any
                                                // snapping to drawn shapes.
                                                double centerYHw = leafY + hH;
                                                double physicalCenterX = hwBaseX;
                                                bool realHardwareXResolved = false;
                                                bool flag13 = frontEnts != null;
                                                if (flag13)
                                                {
                                                    // Candidate shapes must carry a hardware part tag,
                                                    // this leaf's tag and the same category. A blank
                                                    // model on either side counts as a match, so
                                                    // untagged models still snap.
                                                    IEnumerable<DxfEntity> hwEnts = from w in frontEnts
                                                                                    where w.PartType != null && (w.PartType.IndexOf("H-Ware", StringComparison.OrdinalIgnoreCase) >= 0 || w.PartType.IndexOf("HARDWARE", StringComparison.OrdinalIgnoreCase) >= 0 || w.PartType.IndexOf("HW", StringComparison.OrdinalIgnoreCase) >= 0) && string.Equals(w.SubPartType, subPart, StringComparison.OrdinalIgnoreCase) && string.Equals(w.HardwareCategory, hw.Category, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(hw.Model) || string.IsNullOrEmpty(w.HardwareModel) || string.Equals(w.HardwareModel, hw.Model, StringComparison.OrdinalIgnoreCase))
                                                                                    select w.Entity;
                                                    List<DxfEntity> entsList = hwEnts.ToList<DxfEntity>();
                                                    bool flag14 = entsList.Count > 0;
                                                    if (flag14)
                                                    {
                                                        List<DxfEntity> nearEnts = new List<DxfEntity>();
                                                        foreach (DxfEntity ent in entsList)
                                                        {
                                                            double eMinX;
                                                            double eMaxX;
                                                            double eMinY;
                                                            double eMaxY;
                                                            DxfExportService.GetBoundingBox(new List<DxfEntity>
                                                            {
                                                                ent
                                                            }, out eMinX, out eMaxX, out eMinY, out eMaxY);
                                                            double ey = (eMaxY + eMinY) / 2.0;
                                                            // Keeps only shapes whose own vertical centre lies
                                                            // within 150 units of the expected height. Shapes of
                                                            // the same item at another height, such as a second
                                                            // unit, are left out.
                                                            bool flag15 = Math.Abs(ey - centerYHw) < 150.0;
                                                            if (flag15)
                                                            {
                                                                nearEnts.Add(ent);
                                                            }
                                                        }
                                                        bool flag16 = nearEnts.Count > 0;
                                                        if (flag16)
                                                        {
                                                            double minX;
                                                            double maxX;
                                                            double minY;
                                                            double maxY;
                                                            // Uses the combined box of all nearby shapes. Both X
                                                            // and Y then snap to the middle of the drawn
                                                            // hardware, not to the rule height.
                                                            DxfExportService.GetBoundingBox(nearEnts, out minX, out maxX, out minY, out maxY);
                                                            // A box with no height is not used. In that case the
                                                            // fallback below takes over.
                                                            bool flag17 = maxY > minY;
                                                            if (flag17)
                                                            {
                                                                centerYHw = (minY + maxY) / 2.0;
                                                                physicalCenterX = (minX + maxX) / 2.0;
                                                                realHardwareXResolved = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                bool flag18 = !realHardwareXResolved;
                                                if (flag18)
                                                {
                                                    // For a double door, the fallback X sits 20 units on
                                                    // either side of the meeting edge of the leaves. For
                                                    // example, with leafX 0, active width 900 and the
                                                    // active leaf on the left, the active leaf uses 880
                                                    // and the inactive leaf 920. When the active leaf is
                                                    // on the right, the edge is at inactiveW_i and the
                                                    // signs swap.
                                                    double fallbackHwX = hwBaseX;
                                                    bool flag19 = needsDouble_i;
                                                    if (flag19)
                                                    {
                                                        fallbackHwX = leafX + (activeLeft_i ? ((leaf == 0) ? (activeW_i - 20.0) : (activeW_i + 20.0)) : ((leaf == 0) ? (inactiveW_i + 20.0) : (inactiveW_i - 20.0)));
                                                    }
                                                    // Called with the leaf tag and the fallback X. Any
                                                    // snapped Y from above is not applied on this path.
                                                    physicalCenterX = FindHardwarePhysicalCenterX(frontEnts, centerYHw, fallbackHwX, subPart);
                                                }
                                                // Two points of the same hardware within 5 units of
                                                // each other in Y merge into one label. Sameness
                                                // means the same object, or the same category and
                                                // model, ignoring case. Each merged hardware still
                                                // keeps the Y of its first point.
                                                HwLabelItem existingLabel = activeSectionHwLabels.FirstOrDefault((HwLabelItem lbl) => Math.Abs(lbl.CenterY - centerYHw) < 5.0 && (lbl.Hardware == hw || (string.Equals(lbl.Hardware.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(lbl.Hardware.Model, hw.Model, StringComparison.OrdinalIgnoreCase))));
                                                bool flag20 = existingLabel != null;
                                                if (flag20)
                                                {
                                                    // On a merge, the label keeps the smallest X when
                                                    // the hinges are on the left, and the largest X
                                                    // otherwise.
                                                    existingLabel.PhysicalCenterX = (hingeOnLeft ? Math.Min(existingLabel.PhysicalCenterX, physicalCenterX) : Math.Max(existingLabel.PhysicalCenterX, physicalCenterX));
                                                }
                                                else
                                                {
                                                    activeSectionHwLabels.Add(new HwLabelItem
                                                    {
                                                        Hardware = hw,
                                                        CenterY = centerYHw,
                                                        PhysicalCenterX = physicalCenterX
                                                    });
                                                }
                                            }
                                        }
                                        leaf++;
                                    }
                                }
                            }
                        }
                    }
                    // Lock dimensions take offset slots 0 to li-1. Bolt dimensions and all
                    // non-lock labels therefore start after them. For example, with two lock
                    // labels the first bolt dimension sits 100 + 2 × 60 = 220 units from hwBaseX.
                    int li = activeSectionHwLabels.Count((HwLabelItem l) => checkIsLock(l.Hardware));
                    int lockDimIdx = li;
                    // Second pass, bolts only. Each bolt type is dimensioned and labelled at once,
                    // using the next dimension slot in item order.
                    foreach (ShopDrawingHardware hw in item_i.Hardware)
                    {
                        bool flag21 = hw == null || string.IsNullOrEmpty(hw.Category);
                        if (!flag21)
                        {
                            bool flag22 = hw.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0;
                            if (!flag22)
                            {
                                bool flag23 = hw.Category.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && hw.Model.IndexOf("bolt", StringComparison.OrdinalIgnoreCase) >= 0);
                                if (flag23)
                                {
                                    string hwType = "";
                                    // Unlike the first pass, this lookup needs the brand to match
                                    // too, so an item with an empty or different brand gets no
                                    // inventory Type here.
                                    DxfExportService.InventoryHardwareRow invHw = invRows.FirstOrDefault((DxfExportService.InventoryHardwareRow h) => string.Equals(h.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Model, hw.Model, StringComparison.OrdinalIgnoreCase));
                                    bool flag24 = invHw != null;
                                    if (flag24)
                                    {
                                        hwType = (invHw.Type ?? "");
                                    }
                                    // Keyword guesses from the model when inventory has no Type,
                                    // checked in order: tower, then pad, then flush. Note that any
                                    // model containing "pad" counts as a pad bolt.
                                    bool flag25 = string.IsNullOrEmpty(hwType);
                                    if (flag25)
                                    {
                                        bool flag26 = hw.Model != null && hw.Model.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0;
                                        if (flag26)
                                        {
                                            hwType = "Tower Bolt";
                                        }
                                        else
                                        {
                                            bool flag27 = hw.Model != null && (hw.Model.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0);
                                            if (flag27)
                                            {
                                                hwType = "PadBolt";
                                            }
                                            else
                                            {
                                                bool flag28 = hw.Model != null && hw.Model.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0;
                                                if (flag28)
                                                {
                                                    hwType = "Flush Bolt";
                                                }
                                                else
                                                {
                                                    hwType = (hw.Model ?? hw.Category);
                                                }
                                            }
                                        }
                                    }
                                    // More than one of these flags can be true. The chain below
                                    // gives tower first priority, then pad, then flush. Flush
                                    // bolts are drawn only on double doors, so a single-door flush
                                    // bolt gets nothing from this pass.
                                    bool isFlush = flag23 && (string.Equals(hwType, "Flush Bolt", StringComparison.OrdinalIgnoreCase) || hwType.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && hw.Model.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0));
                                    bool isTower = flag23 && (string.Equals(hwType, "Tower Bolt", StringComparison.OrdinalIgnoreCase) || hwType.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && hw.Model.IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0));
                                    bool isPad = flag23 && (string.Equals(hwType, "PadBolt", StringComparison.OrdinalIgnoreCase) || string.Equals(hwType, "Pad Bolt", StringComparison.OrdinalIgnoreCase) || hwType.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && (hw.Model.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0)));
                                    if (isTower)
                                    {
                                        // Tower rules come only from the "Bolt Hardware" category.
                                        // A Type matches when it reads "TowerBolt" once spaces are
                                        // removed, or equals the resolved type or the model.
                                        // FindLast makes the latest matching rule win.
                                        DxfExportService.SdHardwareClearanceHeight clearanceRule = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase) && ((c.Type != null && c.Type.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase)) || string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
                                        bool flag29 = clearanceRule == null;
                                        if (flag29)
                                        {
                                            clearanceRule = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                        }
                                        // Tower defaults are small: 100, then 250, then 400 when
                                        // no rule values are set.
                                        double h1 = (clearanceRule != null && clearanceRule.Height > 0.0) ? clearanceRule.Height : 100.0;
                                        double h2 = (clearanceRule != null && clearanceRule.TopMaxHeight > 0.0) ? clearanceRule.TopMaxHeight : (h1 + 150.0);
                                        double h3 = (clearanceRule != null && clearanceRule.ThirdHeight > 0.0) ? clearanceRule.ThirdHeight : (h2 + 150.0);
                                        List<Tuple<double, double, double>> towerMasterPts = new List<Tuple<double, double, double>>();
                                        int lf = 0;
                                        while (lf < (needsDouble_i ? 2 : 1))
                                        {
                                            string subPart = (lf == 0) ? "ACTIVE_LEAF" : "INACTIVE_LEAF";
                                            // The first argument is true only for a single door.
                                            // Both leaves of a double door are processed, and
                                            // their points are merged afterwards.
                                            List<double> heights = DoorDrawingHelper.GetMultiQtyHardwareHeights(needsDouble_i ? false : true, lf, 0, hw.Quantity, h1, h2, h3);
                                            for (int k = 0; k < heights.Count; k++)
                                            {
                                                double hVal = heights[k];
                                                // Values above 1000 are read as heights from the
                                                // leaf bottom and turned into a distance from the
                                                // top. Smaller values already are that distance. For
                                                // example, with leafH 2100, 1950 becomes 150, and
                                                // 100 stays 100. The centre then sits bY below the
                                                // top edge.
                                                double bY = (hVal > 1000.0) ? (leafH - hVal) : hVal;
                                                double cY = leafY + leafH - bY;
                                                double hwX = hwBaseX;
                                                bool flag30 = needsDouble_i;
                                                if (flag30)
                                                {
                                                    hwX = leafX + (activeLeft_i ? ((lf == 0) ? (activeW_i - 20.0) : (activeW_i + 20.0)) : ((lf == 0) ? (inactiveW_i + 20.0) : (inactiveW_i - 20.0)));
                                                }
                                                // Only the X is looked up for tower bolts. The Y
                                                // stays at the computed height.
                                                double pCX = FindHardwarePhysicalCenterX(frontEnts, cY, hwX, subPart);
                                                towerMasterPts.Add(Tuple.Create(bY, cY, pCX));
                                            }
                                            lf++;
                                        }
                                        // Groups points by their distance from the top, rounded to
                                        // 0.1. A tower bolt at the same height on both leaves then
                                        // gets one dimension and one label with a leader to each
                                        // leaf.
                                        List<IGrouping<double, Tuple<double, double, double>>> mergedPts = (from p in towerMasterPts
                                                                                                            group p by Math.Round(p.Item1, 1)).ToList<IGrouping<double, Tuple<double, double, double>>>();
                                        foreach (IGrouping<double, Tuple<double, double, double>> pt in mergedPts)
                                        {
                                            double dimVal = pt.First<Tuple<double, double, double>>().Item1;
                                            double centerY_top = pt.First<Tuple<double, double, double>>().Item2;
                                            // Distinct X values of the group, in the order they
                                            // were added. The first one belongs to the active leaf
                                            // when it has a point in the group, and it is the one
                                            // the dimension attaches to.
                                            List<double> centerXs = pt.Select((Tuple<double, double, double> p) => p.Item3).Distinct<double>().ToList<double>();
                                            // Skips a height already dimensioned by an earlier
                                            // bolt within 5 units. Its label and leaders are
                                            // skipped with it.
                                            bool flag31 = !usedHingeCenterYCoords.Any((double usedY) => Math.Abs(usedY - centerY_top) < 5.0);
                                            if (flag31)
                                            {
                                                usedHingeCenterYCoords.Add(centerY_top);
                                                // The post-increment gives each drawn bolt dimension
                                                // its own line, 60 units further out than the last.
                                                // The slot is used even when hwDim is off.
                                                double offset = 100.0 + (double)(lockDimIdx++) * 60.0;
                                                double dimX = hwBaseX + (hwDimGoLeft ? (-offset) : offset);
                                                bool flag32 = hwDim;
                                                if (flag32)
                                                {
                                                    // Measured from the leaf top edge down to the bolt.
                                                    // The text shows the distance from the top, rounded
                                                    // to a whole number.
                                                    doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimX, leafY + leafH, centerY_top, centerXs[0], dimVal.ToString("F0")));
                                                }
                                                bool flag33 = hwName;
                                                if (flag33)
                                                {
                                                    string lbl = (hw.Model ?? "Tower Bolt");
                                                    // Rough text width at about 8.4 units per character,
                                                    // used to centre the label over the bolt points.
                                                    double lblW = (double)lbl.Length * 8.4;
                                                    // Top-fitted bolt labels sit 50 units above the
                                                    // frame top.
                                                    double lblY = frameY + frameH + 50.0;
                                                    double centerPhysX = (centerXs.Count > 1) ? ((centerXs.Min() + centerXs.Max()) / 2.0) : centerXs[0];
                                                    doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, centerPhysX - lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                    // Each leaf's bolt gets a vertical leader from the
                                                    // leaf top up to just under the label. Two short
                                                    // strokes rising from the top edge form an arrowhead
                                                    // whose tip points down at the leaf top.
                                                    foreach (double centerX in centerXs)
                                                    {
                                                        doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX, leafY + leafH, centerX, lblY - 15.0, "DIM"));
                                                        doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX, leafY + leafH, centerX - 8.0, leafY + leafH + 30.0, "DIM"));
                                                        doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX, leafY + leafH, centerX + 8.0, leafY + leafH + 30.0, "DIM"));
                                                    }
                                                    bool flag34 = centerXs.Count > 1;
                                                    if (flag34)
                                                    {
                                                        // When both leaves share one label, a horizontal bar
                                                        // under the text joins their leaders.
                                                        doorEnts_i.Add(DxfExportService.CreateDxfLine(centerXs.Min(), lblY - 15.0, centerXs.Max(), lblY - 15.0, "DIM"));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (isPad)
                                    {
                                        // Pad-bolt rules work like tower rules but match
                                        // "PadBolt". Without a rule, the defaults follow the lock
                                        // default height with steps of 350.
                                        DxfExportService.SdHardwareClearanceHeight clearanceRule2 = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase) && ((c.Type != null && c.Type.Replace(" ", "").Equals("PadBolt", StringComparison.OrdinalIgnoreCase)) || string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
                                        bool flag35 = clearanceRule2 == null;
                                        if (flag35)
                                        {
                                            clearanceRule2 = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                        }
                                        double h1 = (clearanceRule2 != null && clearanceRule2.Height > 0.0) ? clearanceRule2.Height : ((logicSettings.LockDefaultHeight > 0.0) ? logicSettings.LockDefaultHeight : 1000.0);
                                        double h2 = (clearanceRule2 != null && clearanceRule2.TopMaxHeight > 0.0) ? clearanceRule2.TopMaxHeight : (h1 + 350.0);
                                        double h3 = (clearanceRule2 != null && clearanceRule2.ThirdHeight > 0.0) ? clearanceRule2.ThirdHeight : (h2 + 350.0);
                                        int lf = 0;
                                        // For a double door the loop runs twice, but index 1 is
                                        // skipped. Pad bolts are therefore only ever placed on the
                                        // active leaf.
                                        while (lf < (needsDouble_i ? 2 : 1))
                                        {
                                            bool flag36 = lf > 0;
                                            if (!flag36)
                                            {
                                                string subPart = "ACTIVE_LEAF";
                                                List<double> heights = DoorDrawingHelper.GetMultiQtyHardwareHeights(true, 0, 0, hw.Quantity, h1, h2, h3);
                                                for (int k = 0; k < heights.Count; k++)
                                                {
                                                    double hVal = heights[k];
                                                    // Pad bolt heights are measured up from the leaf
                                                    // bottom.
                                                    double centerY_bottom = leafY + hVal;
                                                    double hwX = hwBaseX;
                                                    bool flag37 = needsDouble_i;
                                                    if (flag37)
                                                    {
                                                        hwX = leafX + (activeLeft_i ? ((lf == 0) ? (activeW_i - 20.0) : (activeW_i + 20.0)) : ((lf == 0) ? (inactiveW_i + 20.0) : (inactiveW_i - 20.0)));
                                                    }
                                                    double centerX_bottom = FindHardwarePhysicalCenterX(frontEnts, centerY_bottom, hwX, subPart);
                                                    // Uses the shared bolt Y list, so a pad bolt at the
                                                    // same height as another bolt is neither dimensioned
                                                    // nor labelled.
                                                    bool flag38 = !usedHingeCenterYCoords.Any((double usedY) => Math.Abs(usedY - centerY_bottom) < 5.0);
                                                    if (flag38)
                                                    {
                                                        usedHingeCenterYCoords.Add(centerY_bottom);
                                                        double offset = 100.0 + (double)(lockDimIdx++) * 60.0;
                                                        double dimX = hwBaseX + (hwDimGoLeft ? (-offset) : offset);
                                                        bool flag39 = hwDim;
                                                        if (flag39)
                                                        {
                                                            // Measured from the leaf bottom edge, with the rule
                                                            // height as text.
                                                            doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimX, leafY, centerY_bottom, centerX_bottom, hVal.ToString("F0")));
                                                        }
                                                        bool flag40 = hwName;
                                                        if (flag40)
                                                        {
                                                            string lbl = (hw.Model ?? "Pad Bolt");
                                                            double lblW = (double)lbl.Length * 8.4;
                                                            // Bottom-fitted labels sit 50 units below the frame
                                                            // bottom. The text starts half a label width to the
                                                            // right of the leader.
                                                            double lblY = frameY - 50.0;
                                                            doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, centerX_bottom + lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                            // The leader runs down from the leaf bottom to just
                                                            // above the label. The arrowhead strokes open
                                                            // downward so its tip meets the leaf bottom edge.
                                                            doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bottom, leafY, centerX_bottom, lblY + 15.0, "DIM"));
                                                            doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bottom, leafY, centerX_bottom - 8.0, leafY - 30.0, "DIM"));
                                                            doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bottom, leafY, centerX_bottom + 8.0, leafY - 30.0, "DIM"));
                                                        }
                                                    }
                                                }
                                            }
                                            lf++;
                                        }
                                    }
                                    else if (isFlush && needsDouble_i)
                                    {
                                        // Flush-bolt rules match "FlushBolt" with spaces removed,
                                        // or the resolved type or the model. Otherwise the last
                                        // "Bolt Hardware" rule is used.
                                        DxfExportService.SdHardwareClearanceHeight clearanceRule3 = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase) && ((c.Type != null && c.Type.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase)) || string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
                                        bool flag41 = clearanceRule3 == null;
                                        if (flag41)
                                        {
                                            clearanceRule3 = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, "Bolt Hardware", StringComparison.OrdinalIgnoreCase));
                                        }
                                        // The bottom flush bolt defaults to 200 above the leaf
                                        // bottom.
                                        double hBot = (clearanceRule3 != null && clearanceRule3.Height > 0.0) ? clearanceRule3.Height : 200.0;
                                        double centerY_bottom = leafY + hBot;
                                        double hTopRaw = (clearanceRule3 != null && clearanceRule3.TopMaxHeight > 0.0) ? clearanceRule3.TopMaxHeight : 2100.0;
                                        double maxAllowedTopH = leafH - hBot;
                                        double hTop;
                                        // The top height from the rule is kept only when it is
                                        // above 1000 and leaves at least hBot clear under the leaf
                                        // top. Otherwise it is clamped to leafH - hBot. For
                                        // example, leafH 2100, hBot 200 and raw 2100 give 1900,
                                        // while leafH 2400 keeps 2100.
                                        bool flag42 = hTopRaw > 1000.0 && maxAllowedTopH > hTopRaw;
                                        if (flag42)
                                        {
                                            hTop = hTopRaw;
                                        }
                                        else
                                        {
                                            hTop = maxAllowedTopH;
                                        }
                                        // Keeps the top bolt at least 100 above the bottom one,
                                        // even on a very short leaf. For example, leafH 250 and
                                        // hBot 200 first give 50, which this raises to 300.
                                        bool flag43 = hTop < hBot + 100.0;
                                        if (flag43)
                                        {
                                            hTop = hBot + 100.0;
                                        }
                                        // The top bolt is dimensioned as its distance from the
                                        // leaf top, not from the bottom.
                                        double topEdgeFromLeafTop = leafH - hTop;
                                        double centerY_top = leafY + hTop;
                                        // With no third height set, the third bolt goes midway
                                        // between the other two. For example, 200 and 1900 give
                                        // 1050.
                                        double hThird = (clearanceRule3 != null && clearanceRule3.ThirdHeight > 0.0) ? clearanceRule3.ThirdHeight : (hBot + (hTop - hBot) / 2.0);
                                        double centerY_third = leafY + hThird;
                                        // One X for all flush bolts: 20 units past the active-leaf
                                        // width when the active leaf is on the left, and 20 short
                                        // of the inactive width otherwise. All lookups below use
                                        // the inactive-leaf tag.
                                        double centerX_active = leafX + (activeLeft_i ? (activeW_i + 20.0) : (inactiveW_i - 20.0));
                                        // The bottom flush bolt is drawn for any quantity,
                                        // including zero, unless its height is already taken.
                                        bool flag44 = !usedHingeCenterYCoords.Any((double usedY) => Math.Abs(usedY - centerY_bottom) < 5.0);
                                        if (flag44)
                                        {
                                            usedHingeCenterYCoords.Add(centerY_bottom);
                                            double offsetBot = 100.0 + (double)(lockDimIdx++) * 60.0;
                                            double dimX = hwBaseX + (hwDimGoLeft ? (-offsetBot) : offsetBot);
                                            // Snapped X for the dimension attachment and the
                                            // label, looked up at the bottom bolt's height.
                                            double centerX_bot = FindHardwarePhysicalCenterX(frontEnts, centerY_bottom, centerX_active, "INACTIVE_LEAF");
                                            bool flag45 = hwDim;
                                            if (flag45)
                                            {
                                                doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimX, leafY, centerY_bottom, centerX_bot, hBot.ToString("F0")));
                                            }
                                            bool flag46 = hwName;
                                            if (flag46)
                                            {
                                                string lbl = (hw.Model ?? "Flush Bolt");
                                                double lblW = (double)lbl.Length * 8.4;
                                                double lblY = frameY - 50.0;
                                                doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, centerX_bot + lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bot, leafY, centerX_bot, lblY + 15.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bot, leafY, centerX_bot - 8.0, leafY - 30.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_bot, leafY, centerX_bot + 8.0, leafY - 30.0, "DIM"));
                                            }
                                        }
                                        // A top flush bolt is added only for a quantity of at
                                        // least 2.
                                        bool flag47 = hw.Quantity >= 2 && !usedHingeCenterYCoords.Any((double usedY) => Math.Abs(usedY - centerY_top) < 5.0);
                                        if (flag47)
                                        {
                                            usedHingeCenterYCoords.Add(centerY_top);
                                            double offsetTop = 100.0 + (double)(lockDimIdx++) * 60.0;
                                            double dimXTop = hwBaseX + (hwDimGoLeft ? (-offsetTop) : offsetTop);
                                            double centerX_top = FindHardwarePhysicalCenterX(frontEnts, centerY_top, centerX_active, "INACTIVE_LEAF");
                                            bool flag48 = hwDim;
                                            if (flag48)
                                            {
                                                // Dimension from the leaf top down to the top bolt,
                                                // labelled with its distance from the top.
                                                doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimXTop, leafY + leafH, centerY_top, centerX_top, topEdgeFromLeafTop.ToString("F0")));
                                            }
                                            bool flag49 = hwName;
                                            if (flag49)
                                            {
                                                string lbl = (hw.Model ?? "Flush Bolt");
                                                double lblW = (double)lbl.Length * 8.4;
                                                // Top flush-bolt labels share the 50-unit offset
                                                // above the frame used by tower bolts.
                                                double lblY = frameY + frameH + 50.0;
                                                doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, centerX_top + lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_top, leafY + leafH, centerX_top, lblY - 15.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_top, leafY + leafH, centerX_top - 8.0, leafY + leafH + 30.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_top, leafY + leafH, centerX_top + 8.0, leafY + leafH + 30.0, "DIM"));
                                            }
                                        }
                                        // A third flush bolt is added only for a quantity of at
                                        // least 3.
                                        bool flag50 = hw.Quantity >= 3 && !usedHingeCenterYCoords.Any((double usedY) => Math.Abs(usedY - centerY_third) < 5.0);
                                        if (flag50)
                                        {
                                            usedHingeCenterYCoords.Add(centerY_third);
                                            double offsetThird = 100.0 + (double)(lockDimIdx++) * 60.0;
                                            double dimX3 = hwBaseX + (hwDimGoLeft ? (-offsetThird) : offsetThird);
                                            double centerX_third = FindHardwarePhysicalCenterX(frontEnts, centerY_third, centerX_active, "INACTIVE_LEAF");
                                            bool flag51 = hwDim;
                                            if (flag51)
                                            {
                                                // Measured from the leaf bottom up to the third
                                                // bolt.
                                                doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimX3, leafY, centerY_third, centerX_third, hThird.ToString("F0")));
                                            }
                                            bool flag52 = hwName;
                                            if (flag52)
                                            {
                                                string lbl3 = (hw.Model ?? "Flush Bolt");
                                                double lblW3 = (double)lbl3.Length * 8.4;
                                                // Placed 80 units below the frame, 30 more than the
                                                // bottom bolt label, so the two texts do not
                                                // overlap.
                                                double lblY3 = frameY - 80.0;
                                                doorEnts_i.Add(DxfExportService.CreateDxfText(lbl3, centerX_third + lblW3 / 2.0, lblY3, 28.0, "TEXT", 0.0));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_third, leafY, centerX_third, lblY3 + 15.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_third, leafY, centerX_third - 8.0, leafY - 30.0, "DIM"));
                                                doorEnts_i.Add(DxfExportService.CreateDxfLine(centerX_third, leafY, centerX_third + 8.0, leafY - 30.0, "DIM"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Spaces the first-pass labels going up. Each label goes at least 300 above
                    // the previous one, while its leader still starts at the true hardware height.
                    // For example, centres of 1000, 1100 and 1600 give label heights of 1000, 1300
                    // and 1600.
                    List<HwLabelItem> sortedLabels = activeSectionHwLabels.OrderBy((HwLabelItem lbl) => lbl.CenterY).ToList<HwLabelItem>();
                    double prevY = double.MinValue;
                    for (int i = 0; i < sortedLabels.Count; i++)
                    {
                        double labelYVal = sortedLabels[i].CenterY;
                        bool flag53 = labelYVal < prevY + 300.0;
                        if (flag53)
                        {
                            labelYVal = prevY + 300.0;
                        }
                        sortedLabels[i].LabelY = labelYVal;
                        prevY = labelYVal;
                    }
                    // Locks restart at slot 0, filling the slots kept for them earlier. Every
                    // other label continues after lockDimIdx, which by now also counts the bolt
                    // dimensions.
                    int locksDimIdx = 0;
                    int othersDimIdx = 0;
                    foreach (HwLabelItem item in sortedLabels)
                    {
                        ShopDrawingHardware hw = item.Hardware;
                        double centerY = item.CenterY;
                        double labelYVal = item.LabelY;
                        double physicalCenterX = item.PhysicalCenterX;
                        // A label still at the base X, within 1 unit, gets one more lookup without
                        // a leaf tag, so shapes on either leaf can supply its position.
                        bool flag60 = Math.Abs(physicalCenterX - hwBaseX) < 1.0;
                        if (flag60)
                        {
                            physicalCenterX = FindHardwarePhysicalCenterX(frontEnts, centerY, hwBaseX, null);
                        }
                        bool flag61 = checkIsLock(hw);
                        bool isHardwareH = checkIsHandle(hw);
                        // Handles and other non-lock items get the same offset formula. For
                        // example, with one lock and two bolt dimensions, lockDimIdx is 3: the
                        // lock dimension sits at 100, and the next two labels at 280 and 340.
                        double h1 = flag61 ? (100.0 + (double)(locksDimIdx++) * 60.0) : (isHardwareH ? (100.0 + (double)(lockDimIdx + othersDimIdx++) * 60.0) : (100.0 + (double)(lockDimIdx + othersDimIdx++) * 60.0));
                        bool flag62 = hwDim;
                        if (flag62)
                        {
                            double dimX = hwBaseX + (hwDimGoLeft ? (-h1) : h1);
                            // Dimension heights here are measured from the frame bottom, not the
                            // leaf bottom. The text is the hardware centre minus frameY.
                            doorEnts_i.AddRange(DxfExportService.CreateDxfVerticalDimension(dimX, frameY, centerY, physicalCenterX, (centerY - frameY).ToString("F0")));
                        }
                        bool flag63 = hwName;
                        if (flag63)
                        {
                            // Names go 50 units outside the frame on the side away from the
                            // hinges. The text is rotated 90 degrees and starts at the spaced
                            // label height.
                            double textX = hingeOnLeft ? (frameX + frameW + 50.0) : (frameX - 50.0);
                            string lbl = hw.Model ?? hw.Category;
                            doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, textX, labelYVal, 28.0, "TEXT", 90.0));
                            // The horizontal leader stays at the true hardware height. A vertical
                            // jog then reaches the label only when the spacing above moved it by
                            // more than 1 unit.
                            doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, textX, centerY, "DIM"));
                            bool flag64 = Math.Abs(labelYVal - centerY) > 1.0;
                            if (flag64)
                            {
                                doorEnts_i.Add(DxfExportService.CreateDxfLine(textX, centerY, textX, labelYVal, "DIM"));
                            }
                            // The arrowhead tip sits on the hardware with its strokes opening
                            // toward the label side. This keeps it pointing at the hardware from
                            // either side.
                            bool flag65 = textX > physicalCenterX;
                            if (flag65)
                            {
                                doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX + 30.0, centerY - 8.0, "DIM"));
                                doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX + 30.0, centerY + 8.0, "DIM"));
                            }
                            else
                            {
                                doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX - 30.0, centerY - 8.0, "DIM"));
                                doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX - 30.0, centerY + 8.0, "DIM"));
                            }
                        }
                    }
                    // Last pass, closers only. They get names and leaders but never dimensions,
                    // and use no dimension slots.
                    foreach (ShopDrawingHardware hw in item_i.Hardware)
                    {
                        bool flag54 = hw != null && !string.IsNullOrEmpty(hw.Category) && hw.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (flag54)
                        {
                            string hwType = "";
                            // Needs an exact match of category, brand and model to read the
                            // inventory Type.
                            DxfExportService.InventoryHardwareRow invHw = invRows.FirstOrDefault((DxfExportService.InventoryHardwareRow h) => string.Equals(h.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) && string.Equals(h.Model, hw.Model, StringComparison.OrdinalIgnoreCase));
                            bool flag55 = invHw != null;
                            if (flag55)
                            {
                                hwType = (invHw.Type ?? "");
                            }
                            // A closer counts as floor mounted from its inventory Type, or from
                            // "floor" in its model.
                            bool isFloorCloser = string.Equals(hwType, "Floor mounted", StringComparison.OrdinalIgnoreCase) || hwType.IndexOf("floor", StringComparison.OrdinalIgnoreCase) >= 0 || (hw.Model != null && hw.Model.IndexOf("floor", StringComparison.OrdinalIgnoreCase) >= 0);
                            // Unlike the first pass, exact-type matching here takes the last
                            // matching rule. The category-wide fallback also takes the last rule.
                            DxfExportService.SdHardwareClearanceHeight closeRule = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase) && (string.Equals(c.Type, hwType, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Type, hw.Model, StringComparison.OrdinalIgnoreCase)));
                            bool flag56 = closeRule == null;
                            if (flag56)
                            {
                                closeRule = logicSettings.HardwareClearances.FindLast((DxfExportService.SdHardwareClearanceHeight c) => string.Equals(c.Category, hw.Category, StringComparison.OrdinalIgnoreCase));
                            }
                            // Without a rule every height is 0. A rule Height is taken as-is, even
                            // when zero. Missing second and third heights repeat the earlier ones.
                            double sH1 = (closeRule != null) ? closeRule.Height : 0.0;
                            double sH2 = (closeRule != null && closeRule.TopMaxHeight > 0.0) ? closeRule.TopMaxHeight : ((sH1 > 0.0) ? sH1 : 0.0);
                            double sH3 = (closeRule != null && closeRule.ThirdHeight > 0.0) ? closeRule.ThirdHeight : ((sH2 > 0.0) ? sH2 : sH1);
                            bool isSurfaceOrConcealed = string.Equals(hwType, "Surface Mounted", StringComparison.OrdinalIgnoreCase) || string.Equals(hwType, "Concealed", StringComparison.OrdinalIgnoreCase) || (hw.Model != null && (hw.Model.IndexOf("Surface", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Model.IndexOf("Concealed", StringComparison.OrdinalIgnoreCase) >= 0));
                            // Surface-mounted and concealed closer values above 1000 are heights
                            // from the leaf bottom, and smaller ones are distances from the leaf
                            // top. For example, with leafH 2100, a value of 100 maps to leafY +
                            // 2000. Other closers measure from the bottom, and a value of zero or
                            // below uses the lock default height or 1000.
                            Func<double, double> cToY = delegate (double cVal)
                            {
                                bool flag57 = isSurfaceOrConcealed;
                                double result;
                                if (flag57)
                                {
                                    result = ((cVal > 1000.0) ? (leafY + cVal) : (leafY + (leafH - cVal)));
                                }
                                else
                                {
                                    double h = (cVal > 0.0) ? cVal : ((logicSettings != null && logicSettings.LockDefaultHeight > 0.0) ? logicSettings.LockDefaultHeight : 1000.0);
                                    result = leafY + h;
                                }
                                return result;
                            };
                            // Reset for each closer item. A point within 100 units in X and 50 in
                            // Y of one already labelled for this item is skipped.
                            List<Point> usedClosersPositions = new List<Point>();
                            int leaf = 0;
                            while (leaf < (needsDouble_i ? 2 : 1))
                            {
                                // The first argument is true only for a single door. Both leaves
                                // of a double door are processed.
                                List<double> heights = DoorDrawingHelper.GetMultiQtyHardwareHeights((needsDouble_i ? false : true), leaf, 0, hw.Quantity, sH1, sH2, sH3);
                                foreach (double offsetVal in heights)
                                {
                                    double cH = offsetVal;
                                    double centerY = cToY(cH);
                                    // Every shape X found at this height gets its own label, so
                                    // closers drawn on both leaves are each marked.
                                    List<double> physicalCentersX = FindAllHardwarePhysicalCenterX(frontEnts, centerY, hwBaseX);
                                    foreach (double physicalCenterX in physicalCentersX)
                                    {
                                        bool flag58 = !usedClosersPositions.Any((Point pt) => Math.Abs(pt.X - physicalCenterX) < 100.0 && Math.Abs(pt.Y - centerY) < 50.0);
                                        if (flag58)
                                        {
                                            usedClosersPositions.Add(new Point(physicalCenterX, centerY));
                                            // Position bookkeeping runs even when names are off,
                                            // although then nothing is drawn.
                                            bool flag59 = hwName;
                                            if (flag59)
                                            {
                                                string lbl = (hw.Model ?? hw.Category);
                                                double lblW = (double)lbl.Length * 8.4;
                                                if (isFloorCloser)
                                                {
                                                    // Floor-closer labels go 80 units below the frame.
                                                    // The leader runs down from the closer, with the
                                                    // arrowhead opening downward.
                                                    double lblY = frameY - 80.0;
                                                    doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, physicalCenterX + lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX, lblY + 15.0, "DIM"));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX - 8.0, centerY - 30.0, "DIM"));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX + 8.0, centerY - 30.0, "DIM"));
                                                }
                                                else
                                                {
                                                    // Other closers are labelled 80 units above the
                                                    // frame, 30 beyond the bolt labels at 50. The leader
                                                    // and arrowhead open upward.
                                                    double lblY = frameY + frameH + 80.0;
                                                    doorEnts_i.Add(DxfExportService.CreateDxfText(lbl, physicalCenterX + lblW / 2.0, lblY, 28.0, "TEXT", 0.0));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX, lblY - 15.0, "DIM"));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX - 8.0, centerY + 30.0, "DIM"));
                                                    doorEnts_i.Add(DxfExportService.CreateDxfLine(physicalCenterX, centerY, physicalCenterX + 8.0, centerY + 30.0, "DIM"));
                                                }
                                            }
                                        }
                                    }
                                }
                                leaf++;
                            }
                        }
                    }
                }
            }
        }
    }
}
