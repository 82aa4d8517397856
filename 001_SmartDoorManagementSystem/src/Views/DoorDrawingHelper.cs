/*
 * Provides static drawing helpers for door layouts: a fixed palette lookup for indexed colours, a
 * split of multi-quantity hardware heights across leaves, a cache of parsed drawing files keyed by
 * path and last-write time, and a check that sizes and places a vision glass panel inside a leaf.
 * The clearance check works out leaf height and width from the opening size, frame face and
 * clearances, then caps the glass and positions it around the requested panel height.
 * GenerateDetailedDoorScene passes drawing to DrawDetailedDoor through the shared currentCadScene
 * field, which is set only while that call runs.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using static SmartDoorManagementSystem.TestRunner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.Views
{
    public partial class DoorDrawingHelper
    {
        /// <summary>
        /// Maps indexes 1 to 9 to fixed RGB values. Index 0, negative indexes and anything above 9
        /// fall to the default and come back white, the same as index 7.
        /// </summary>
        public static Color GetColorFromIndex(int index)
        {
            switch (index)
            {
                case 1:  return Color.FromRgb(255, 0, 0);
                case 2:  return Color.FromRgb(255, 255, 0);
                case 3:  return Color.FromRgb(0, 255, 0);
                case 4:  return Color.FromRgb(0, 255, 255);
                case 5:  return Color.FromRgb(0, 0, 255);
                case 6:  return Color.FromRgb(255, 0, 255);
                case 7:  return Color.FromRgb(255, 255, 255);
                case 8:  return Color.FromRgb(128, 128, 128);
                case 9:  return Color.FromRgb(192, 192, 192);
                default: return Color.FromRgb(255, 255, 255);
            }
        }

        // Returns the mounting heights of a multi-quantity hardware item on one leaf.
        // h1 is always used first; h2 and h3 fall back to the previous height when not set.
        // Single leaf: 1 = h1, 2 = h1 + h2, 3 = h1 + h2 + h3.
        // Double leaf: the quantity is shared between the active and the inactive leaf.
        public static System.Collections.Generic.List<double> GetMultiQtyHardwareHeights(
            bool isSingle, int leafIndex, int activeLeafIndex, int totalQty,
            double h1, double h2, double h3)
        {
            // The caller always gets a list, never null, so it can loop over the result without
            // checking.
            var list = new System.Collections.Generic.List<double>();
            if (totalQty <= 0) return list;

            // Only values above zero count as set. With h2 = 0 and h3 = 0, a quantity of 3 on a
            // single leaf gives [h1, h1, h1].
            double upper = h2 > 0 ? h2 : h1;
            double lower = h3 > 0 ? h3 : upper;

            if (isSingle)
            {
                // Quantities above 3 still give only three heights on a single leaf; the extra
                // units get no position.
                if (totalQty >= 1) list.Add(h1);
                if (totalQty >= 2) list.Add(upper);
                if (totalQty >= 3) list.Add(lower);
                return list;
            }

            // Double leaf: hardware is distributed across both leaves rather than
            // piling all of it on the active leaf.
            if (leafIndex == activeLeafIndex)
            {
                // The two branches together split the quantity so the active leaf gets the larger
                // half. Quantity 1 gives 1 and 0, 2 gives 1 and 1, 3 gives 2 and 1, 4 gives 2 and
                // 2, 5 gives 3 and 2, and 6 gives 3 and 3. Quantities above 6 are capped at three
                // per leaf. leafIndex is compared only with activeLeafIndex, so any index that is
                // not the active one gets the inactive share.
                if (totalQty == 1) { list.Add(h1); }
                else if (totalQty == 2) { list.Add(h1); }
                else if (totalQty == 3) { list.Add(h1); list.Add(upper); }
                else if (totalQty == 4) { list.Add(h1); list.Add(upper); }
                else if (totalQty >= 5) { list.Add(h1); list.Add(upper); list.Add(lower); }
            }
            else
            {
                // Inactive leaf gets a distributed share, not all of it.
                if (totalQty == 1) { /* no hardware */ }
                else if (totalQty == 2) { list.Add(h1); }
                else if (totalQty == 3) { list.Add(h1); }
                else if (totalQty == 4) { list.Add(h1); list.Add(upper); }
                else if (totalQty == 5) { list.Add(h1); list.Add(upper); }
                else if (totalQty >= 6) { list.Add(h1); list.Add(upper); list.Add(lower); }
            }
            return list;
        }

        // Thread-safe, mtime-validated. Never touches WPF.
        public static System.Collections.Generic.List<DxfEntity> GetCachedDxf(string filePath)
        {
            // Null means no usable file, and callers must handle it. The same null comes back from
            // the catch below when reading or parsing fails, and in that case nothing is cached.
            if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath)) return null;
            try
            {
                // The timestamp is read before the lock. A file that is rewritten later gets a new
                // time, which forces a fresh parse on the next call.
                DateTime lastWrite = System.IO.File.GetLastWriteTimeUtc(filePath);
                lock (_dxfCache)
                {
                    CachedDxfEntry cached;
                    // A cached entry is reused only when its time matches and its entity list is
                    // not null, so a parse that returned null is tried again next time. The
                    // returned list is the same instance held in the cache, so changing it changes
                    // what later callers get.
                    if (_dxfCache.TryGetValue(filePath, out cached) && cached.LastWrite == lastWrite && cached.Entities != null)
                        return cached.Entities;
                    // Parsing happens inside the lock, and one lock covers every path. Callers
                    // asking for any file wait for the parse in progress instead of parsing a
                    // second time.
                    var ents = DxfParser.Parse(filePath);
                    _dxfCache[filePath] = new CachedDxfEntry { LastWrite = lastWrite, Entities = ents };
                    return ents;
                }
            }
            catch { return null; }
        }

        // ═══════════════════════════════════════════════════════════════
        // Vision / Glass Panel Clearance Evaluation
        // ═══════════════════════════════════════════════════════════════
        public static VisionClearanceResult EvaluateVisionPanelClearance(
            double soWidth, double soHeight,
            string leafType, string handing, double undercut, string bottomType,
            bool hasTransom, double transomH,
            bool hasVision, double visW, double visH, string visionType, string visionQty,
            double glassPanelHeight, double activeLeafWidth = 0, double inactiveLeafWidth = 0,
            DesignLogicSettings settings = null)
        {
            VisionClearanceResult res = new VisionClearanceResult();

            // Turning vision off, a missing or "None" type, or a zero or negative size gives a
            // not-allowed result with no message.
            if (!hasVision || string.IsNullOrEmpty(visionType) || string.Equals(visionType, "None", StringComparison.OrdinalIgnoreCase) || visW <= 0 || visH <= 0)
            {
                res.IsAllowed = false;
                res.ShowOnActiveLeaf = false;
                res.ShowOnInactiveLeaf = false;
                return res;
            }

            // Settings values of zero or below count as unset and fall back to the built-in
            // defaults of 40, 3, 3 and 4.
            double frameFaceW = (settings != null && settings.FrameFaceWidth > 0) ? settings.FrameFaceWidth : 40;
            double leafSideClear = (settings != null && settings.LeafSideClearance > 0) ? settings.LeafSideClearance : 3;
            double leafTopClear = (settings != null && settings.LeafTopClearance > 0) ? settings.LeafTopClearance : 3;
            double leafBetweenGap = (settings != null && settings.LeafBetweenGap > 0) ? settings.LeafBetweenGap : 4;

            bool isBottomFrame = !string.IsNullOrEmpty(bottomType) && string.Equals(bottomType, "Bottom Frame", StringComparison.OrdinalIgnoreCase);
            // With a bottom frame the undercut is dropped, and the leaf starts at frame face plus
            // side clearance instead. With the defaults that is 43.
            if (isBottomFrame) undercut = 0;

            // Example with defaults, a 1000 x 2100 opening, undercut 10 and no transom: effFrameW
            // = 920, effFrameH = 2100 - 40 - 3 = 2057, effBottomY = 10, and effLeafH = 2047.
            double effFrameW = soWidth - 2.0 * frameFaceW;
            double effFrameH = hasTransom ? (soHeight - transomH - frameFaceW - leafTopClear) : (soHeight - frameFaceW - leafTopClear);
            double effBottomY = isBottomFrame ? (frameFaceW + leafSideClear) : undercut;
            double effLeafH = effFrameH - effBottomY;
            // This fallback changes only the height. LeafTopY and LeafBotY still report the
            // unadjusted values.
            if (effLeafH <= 0) effLeafH = soHeight - 100;

            res.LeafTopY = effFrameH;
            res.LeafBotY = effBottomY;
            res.LeafHeight = effLeafH;

            // An empty leaf type counts as single. Any other text that is not "Double" takes the
            // unequal branch.
            bool isSingle = string.IsNullOrEmpty(leafType) || string.Equals(leafType, "Single", StringComparison.OrdinalIgnoreCase);
            bool isDouble = !string.IsNullOrEmpty(leafType) && string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase);

            double leafW = 0;
            double inactiveW = 0;

            if (isSingle)
            {
                leafW = effFrameW - 2.0 * leafSideClear;
                inactiveW = 0;
            }
            else if (isDouble)
            {
                // For the 920 example: (920 - 6 - 4) / 2 = 455 for each leaf.
                leafW = (effFrameW - 2.0 * leafSideClear - leafBetweenGap) / 2.0;
                inactiveW = leafW;
            }
            else // Unequal (RHR / LHR)
            {
                // For the 920 example, unequalEffW = 910, which splits 65/35 into 591.5 and 318.5.
                // Explicit widths replace the split only when above 50. An inactive width given
                // without an active width is ignored.
                double unequalEffW = effFrameW - 2.0 * leafSideClear - leafBetweenGap;
                double majorW = unequalEffW * 0.65;
                double minorW = unequalEffW * 0.35;
                if (activeLeafWidth > 50 && inactiveLeafWidth > 50)
                {
                    majorW = activeLeafWidth;
                    minorW = inactiveLeafWidth;
                }
                else if (activeLeafWidth > 50)
                {
                    majorW = activeLeafWidth;
                    minorW = unequalEffW - majorW;
                    // For example, an active width of 600 leaves a minor leaf of 310. The minor
                    // leaf is never set below 50, even if that makes the two leaves wider than the
                    // space.
                    if (minorW < 50) minorW = 50;
                }
                leafW = majorW;
                inactiveW = minorW;
            }
            res.LeafWidth = leafW;

            double mTop = (settings != null && settings.GlassMinMarginTop > 0) ? settings.GlassMinMarginTop : 150;
            double mBottom = (settings != null && settings.GlassMinMarginBottom > 0) ? settings.GlassMinMarginBottom : 150;
            double mSides = (settings != null && settings.GlassMinMarginSides > 0) ? settings.GlassMinMarginSides : 150;

            // Single-leaf example with 150 margins: maxVisionW = 914 - 300 = 614 and maxVisionH =
            // 2047 - 300 = 1747.
            double maxVisionW = leafW - 2.0 * mSides;
            double maxVisionH = effLeafH - (mTop + mBottom);

            // Too wide is rejected, but too tall is not. A height over the limit is capped just
            // below instead.
            if (maxVisionW <= 0 || maxVisionH <= 0 || visW > maxVisionW)
            {
                res.IsAllowed = false;
                res.ShowOnActiveLeaf = false;
                res.ShowOnInactiveLeaf = false;
                res.Message = string.Format("Vision width ({0:F0}mm) exceeds maximum allowed ({1:F0}mm) for Min Sides ({2:F0}mm)", visW, Math.Max(0, maxVisionW), mSides);
                return res;
            }

            double cappedVisH = visH;
            if (cappedVisH > maxVisionH) cappedVisH = maxVisionH;

            // glassPanelHeight is the centre line of the glass, measured from the same origin as
            // the leaf top and bottom.
            double panelHeight = glassPanelHeight > 0 ? glassPanelHeight : (settings != null && settings.GlassPanelHeight > 0 ? settings.GlassPanelHeight : 1500);
            double minPanelY = effBottomY + mBottom;
            double maxPanelY = effFrameH - mTop;

            // Example: centre 1500 and glass height 600 give top 1800 and bottom 1200. A centre of
            // 1800 would give a top of 2100, above maxPanelY = 2057 - 150 = 1907, so the glass is
            // pushed down to 1907 / 1307.
            double desiredTop = panelHeight + cappedVisH / 2.0;
            double desiredBot = panelHeight - cappedVisH / 2.0;

            // Clamp to top
            if (desiredTop > maxPanelY)
            {
                desiredTop = maxPanelY;
                desiredBot = desiredTop - cappedVisH;
            }
            // Clamp to bottom
            if (desiredBot < minPanelY)
            {
                desiredBot = minPanelY;
                desiredTop = desiredBot + cappedVisH;
                // The span between minPanelY and maxPanelY equals maxVisionH, so the earlier cap
                // keeps the glass inside it. This shrink only takes effect when effLeafH used its
                // fallback.
                if (desiredTop > maxPanelY)
                {
                    desiredTop = maxPanelY;
                    cappedVisH = desiredTop - desiredBot; // Shrink if forced
                }
            }

            double effVisGlassCenterY = (desiredTop + desiredBot) / 2.0;

            res.IsAllowed = true;
            res.ShowOnActiveLeaf = true;
            bool isDoubleVision = !isSingle && !string.IsNullOrEmpty(visionQty) && (string.Equals(visionQty, "Double", StringComparison.OrdinalIgnoreCase) || string.Equals(visionQty, "2", StringComparison.OrdinalIgnoreCase));
            // Glass on the inactive leaf needs a non-single leaf type, a quantity of "Double" or
            // "2", and an inactive leaf wide enough for the full vision width plus both side
            // margins. The active leaf always shows the glass once the check passes.
            res.ShowOnInactiveLeaf = isDoubleVision && inactiveW > 0 && (visW <= inactiveW - 2.0 * mSides);
            res.EffectiveVisionW = visW;
            res.EffectiveVisionH = cappedVisH;
            res.EffectiveGlassCenterY = effVisGlassCenterY;

            return res;
        }

        public static CadDrawingScene GenerateDetailedDoorScene(
            string leafType, double soWidth, double soHeight, double undercut, string infill,
            bool hasVision, double visW, double visH, string visionType, string handing,
            bool hasTransom = false, string transomType = "Solid Panel", double transomH = 300,
            int hingeQty = 3, bool drawHinges = true, bool drawHandle = true,
            bool drawLock = true, bool drawCloser = false, bool drawFlushBolt = false,
            double frameDepth = 100, double frameFace = 40, string bottomType = "Under cut",
            string visionQty = "Single", double lockHeight = 1000, double handleHeight = 1000,
            double hingeTopOffset = 150, double hingeBottomOffset = 250, double glassPanelHeight = 1500,
            double flushBoltBotHeight = 200, double flushBoltMaxHeight = 2100, double activeLeafWidth = 0, double inactiveLeafWidth = 0,
            System.Collections.Generic.List<TestRunner.HardwareModelDesign> activeHardwareModels = null,
            DesignLogicSettings settings = null,
            bool isLeafOnly = false, bool isFrameOnly = false, string skinType = null, double visionGlassThickness = 6)
        {
            CadDrawingScene scene = new CadDrawingScene();
            // DrawDetailedDoor is passed a null first argument while currentCadScene points at the
            // new scene, so the drawing goes into this scene object.
            currentCadScene = scene;
            try
            {
                DrawDetailedDoor(null, leafType, soWidth, soHeight, undercut, infill,
                    hasVision, visW, visH, visionType, handing, hasTransom,
                    transomType, transomH, hingeQty, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt,
                    frameDepth, frameFace, bottomType, visionQty, lockHeight, handleHeight,
                    hingeTopOffset, hingeBottomOffset, glassPanelHeight, flushBoltBotHeight, flushBoltMaxHeight, activeLeafWidth, inactiveLeafWidth,
                    activeHardwareModels, settings,
                    isLeafOnly, isFrameOnly, skinType, visionGlassThickness);
            }
            finally
            {
                // The field is cleared even when drawing throws. The scene is still returned in
                // its partly filled state only on normal completion.
                currentCadScene = null;
            }
            return scene;
        }
    }
}
