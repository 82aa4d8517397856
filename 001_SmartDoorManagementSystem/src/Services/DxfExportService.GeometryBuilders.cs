/*
 * Generates DXF text and entity geometry for door shop drawings, and audits exported files. The
 * Write helpers append group-code/value line pairs straight into a StringBuilder, with an owner
 * handle and an optional paper-space flag. The Create and Get builders return DxfEntity lists in
 * drawing units, each anchored at a caller-supplied origin: frame and leaf profiles, vision panels
 * with labels and dimensions, and core infill hatches with a leader. ShiftEntity then moves such
 * entities in place. WriteDxfDebugLog re-reads a finished DXF string and writes a summary log next
 * to the output file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        #region Point DXF 9 Helpers

        /// <summary>
        /// Writes one LWPOLYLINE with four corners, counter-clockwise from (x, y). The closed flag
        /// on group 70 makes the reader join the last vertex back to the first, so no fifth vertex
        /// is written. For example, x=0, y=0, w=150, h=2100 gives (0,0), (150,0), (150,2100),
        /// (0,2100).
        /// </summary>
        private static void WriteDxfRect(StringBuilder sb, string layer, double x, double y, double w, double h, bool isPaperSpace, string blockRecordHandle)
        {
            sb.AppendLine("0"); sb.AppendLine("LWPOLYLINE");
            sb.AppendLine("100"); sb.AppendLine("AcDbEntity");
            sb.AppendLine("8"); sb.AppendLine(layer);
            // Group 67 = 1 places the entity in paper space. When it is omitted the entity is read
            // as model space, so the flag must match the block record whose handle is passed in.
            if (isPaperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("330"); sb.AppendLine(blockRecordHandle);
            sb.AppendLine("100"); sb.AppendLine("AcDbPolyline");
            // The vertex count on group 90 must equal the number of 10/20 pairs that follow, which
            // is always four here.
            sb.AppendLine("90"); sb.AppendLine("4");
            sb.AppendLine("70"); sb.AppendLine("1"); // Closed polyline
            sb.AppendLine("10"); sb.AppendLine(x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("10"); sb.AppendLine((x + w).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("10"); sb.AppendLine((x + w).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine((y + h).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("10"); sb.AppendLine(x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine((y + h).ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a single-line TEXT entity at (x, y) with the given height and style name. Only
        /// "C" and "R" change justification; any other align value, including null, leaves the
        /// default left alignment.
        /// </summary>
        private static void WriteDxfText(StringBuilder sb, string layer, string text, double x, double y,
            double size, string style, string align, bool isPaperSpace, string blockRecordHandle)
        {
            sb.AppendLine("0"); sb.AppendLine("TEXT");
            sb.AppendLine("100"); sb.AppendLine("AcDbEntity");
            sb.AppendLine("8"); sb.AppendLine(layer);
            if (isPaperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("330"); sb.AppendLine(blockRecordHandle);
            sb.AppendLine("100"); sb.AppendLine("AcDbText");
            sb.AppendLine("10"); sb.AppendLine(x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("40"); sb.AppendLine(size.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
            sb.AppendLine("1"); sb.AppendLine(text);
            sb.AppendLine("7"); sb.AppendLine(style);
            // When justified, group 72 is 1 for centre and 2 for right. The second alignment point
            // (11/21/31) is set to the same coordinates as the insertion point, so the text is
            // positioned about (x, y) rather than starting there.
            if (align == "C" || align == "R")
            {
                sb.AppendLine("72"); sb.AppendLine(align == "C" ? "1" : "2");
                sb.AppendLine("11"); sb.AppendLine(x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine("21"); sb.AppendLine(y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine("31"); sb.AppendLine("0.0");
            }
        }

        #endregion

        #region Debug Logging and Diagnostics

        /// <summary>
        /// Writes ShopDrawing_DXF_Debug.log into the folder of filePath, replacing any earlier log.
        /// It records header variables, per-type entity counts, viewport settings, an EOF check, a
        /// duplicate-handle count and one line per item. Any exception is swallowed, so a logging
        /// problem never reaches the export caller.
        /// </summary>
        private static void WriteDxfDebugLog(string filePath, List<ShopDrawingItem> items, string dxfText)
        {
            try
            {
                string logPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath), "ShopDrawing_DXF_Debug.log");
                // Splits on all three newline forms, so the audit works whatever line endings the
                // DXF text uses. Empty lines are kept so the code/value pairing stays aligned.
                string[] lines = dxfText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                using (StreamWriter sw = new StreamWriter(logPath, false))
                {
                    sw.WriteLine("==========================================================================");
                    sw.WriteLine("SHOP DRAWING DXF EXPORT AUDIT LOG");
                    sw.WriteLine("==========================================================================");
                    sw.WriteLine("Generated: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine("DXF Path:  " + filePath);
                    sw.WriteLine($"Total DXF Lines: {lines.Length}");
                    string dxfVersion = "Unknown";
                    string handSeed = "Unknown";
                    for (int k = 0; k < lines.Length - 1; k++)
                    {
                        // A header variable name is followed by its group code line and then its
                        // value, so the value sits two lines after the name.
                        if (lines[k].Trim() == "$ACADVER") dxfVersion = lines[k + 2].Trim();
                        else if (lines[k].Trim() == "$HANDSEED") handSeed = lines[k + 2].Trim();
                    }
                    sw.WriteLine("DXF Format Version: " + dxfVersion);
                    sw.WriteLine("DXF Handseed ($HANDSEED): " + handSeed);
                    Dictionary<string, int> entityCounts = new Dictionary<string, int>();
                    int idx = 0;
                    while (idx < lines.Length)
                    {
                        // Skips forward to the first "0 / SECTION / 2 / ENTITIES" sequence; idx
                        // then points at the first group code inside that section. If none is
                        // found, idx ends at lines.Length and the counting loop below does
                        // nothing.
                        if (idx + 3 < lines.Length && lines[idx].Trim() == "0" && lines[idx + 1].Trim() == "SECTION" &&
                            lines[idx + 2].Trim() == "2" && lines[idx + 3].Trim() == "ENTITIES")
                        {
                            idx += 4;
                            break;
                        }
                        idx++;
                    }
                    int total = 0;
                    while (idx < lines.Length)
                    {
                        // Reads the section as code/value pairs by stepping two lines at a time.
                        // Every code "0" starts a new entity whose type is the following line,
                        // until the ENDSEC marker.
                        if (lines[idx].Trim() == "0" && lines[idx + 1].Trim() == "ENDSEC") break;
                        if (lines[idx].Trim() == "0")
                        {
                            string type = lines[idx + 1].Trim();
                            if (!entityCounts.ContainsKey(type)) entityCounts[type] = 0;
                            entityCounts[type]++;
                            total++;
                        }
                        idx += 2;
                    }
                    sw.WriteLine($"\nEntity Counts in ENTITIES Section (Total: {total}):");
                    foreach (var kvp in entityCounts)
                    {
                        sw.WriteLine($"  - {kvp.Key}: {kvp.Value}");
                    }
                    sw.WriteLine("\nViewport Audit:");
                    int vpCount = 0;
                    for (int k = 0; k < lines.Length - 1; k++)
                    {
                        // Scans the whole file rather than only the ENTITIES section, so viewports
                        // held in paper-space blocks are also listed.
                        if (lines[k].Trim() == "0" && lines[k + 1].Trim() == "VIEWPORT")
                        {
                            vpCount++;
                            string vpHandle = "", vpOwner = "", vpID = "", vpStatus = "Inactive", cx = "", cy = "", hgt = "";
                            // Reads the viewport's group pairs until the next code 0 starts
                            // another object. Fields without a matching code stay empty. Status
                            // stays "Inactive" when no group 68 is present; otherwise "0" reads as
                            // Off and any other value as On.
                            for (int j = k + 2; j < lines.Length - 1; j += 2)
                            {
                                string code = lines[j].Trim();
                                string val = lines[j + 1].Trim();
                                if (code == "0") break;
                                if (code == "5") vpHandle = val;
                                else if (code == "330") vpOwner = val;
                                else if (code == "69") vpID = val;
                                else if (code == "68") vpStatus = val == "0" ? "Off" : "On";
                                else if (code == "12") cx = val;
                                else if (code == "22") cy = val;
                                else if (code == "45") hgt = val;
                            }
                            sw.WriteLine($"  Viewport {vpCount} (Handle={vpHandle}, Owner={vpOwner}, ID={vpID}, Status={vpStatus}):");
                            sw.WriteLine($"    Center X/Y: {cx} / {cy} | Height: {hgt}");
                        }
                    }

                    // Structural validation verification lines
                    sw.WriteLine("\nStructure Integrity Validation:");
                    bool hasEof = false;
                    // Only the last ten lines are checked, because splitting text that ends in a
                    // newline leaves trailing empty strings after EOF.
                    for (int k = lines.Length - 1; k >= Math.Max(0, lines.Length - 10); k--)
                    {
                        if (lines[k].Trim() == "EOF") { hasEof = true; break; }
                    }
                    sw.WriteLine("  - Ends with EOF: " + (hasEof ? "PASS" : "FAIL"));

                    Dictionary<string, int> handleCounts = new Dictionary<string, int>();
                    // Collects every group-5 handle value, uppercased so hex handles differing
                    // only in letter case count as the same handle.
                    for (int k = 0; k < lines.Length - 1; k += 2)
                    {
                        if (lines[k].Trim() == "5")
                        {
                            string h = lines[k + 1].Trim().ToUpperInvariant();
                            if (!handleCounts.ContainsKey(h)) handleCounts[h] = 0;
                            handleCounts[h]++;
                        }
                    }
                    int duplicatesCount = 0;
                    foreach (var kvp in handleCounts)
                    {
                        // Handles beginning with "5080" are left out of the duplicate count. A
                        // handle seen three times still adds only one to the total.
                        if (kvp.Value > 1 && !kvp.Key.StartsWith("5080")) duplicatesCount++;
                    }
                    sw.WriteLine($"  - Duplicate non-template handles: {duplicatesCount} (expected: 0)");

                    sw.WriteLine("\nItems List:");
                    for (int k = 0; k < items.Count; k++)
                    {
                        var it = items[k];
                        // Hardware shows as 0 when the item's Hardware collection is null.
                        sw.WriteLine($"  Item {it.ItemNo}: {it.Description} | {it.Width:F0}x{it.Height:F0} | Leaf={it.LeafType} | Hand={it.Handing} | Vision={it.HasVision} | Hardware={(it.Hardware != null ? it.Hardware.Count : 0)}");
                    }
                    sw.WriteLine("==========================================================================");
                }
            }
            catch { }
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches of a "0" line followed by a line holding exactly
        /// entityName. The trailing newline keeps "LINE" from matching "LWPOLYLINE". The search
        /// relies on lines being separated by Environment.NewLine, which is what
        /// StringBuilder.AppendLine emits.
        /// </summary>
        private static int CountDxfEntities(string dxfText, string entityName)
        {
            string marker = "0" + Environment.NewLine + entityName + Environment.NewLine;
            int count = 0;
            int idx = 0;
            while ((idx = dxfText.IndexOf(marker, idx, StringComparison.Ordinal)) >= 0) { count++; idx += marker.Length; }
            return count;
        }

        /// <summary>
        /// Takes an entity's raw code/value lines, starting at a code line, and returns the first X
        /// value found under group 10 or 12, parsed with invariant culture. Returns 0.0 when
        /// neither group is present or parses.
        /// </summary>
        private static double GetEntityCenterX(List<string> lines)
        {
            for (int i = 0; i < lines.Count - 1; i += 2)
            {
                string code = lines[i].Trim();
                if (code == "10" || code == "12")
                {
                    if (double.TryParse(lines[i + 1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double val))
                        return val;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Returns true as soon as any X coordinate (groups 10 to 13) that lies strictly between
        /// 50000 and 73500 falls outside [keepMinX, keepMaxX]. X values outside that band never
        /// cause a shift. For example, with keep 60000..65000, a point at 70000 returns true, while
        /// one at 40000 is ignored.
        /// </summary>
        private static bool ShouldShiftEntity(List<string> lines, double keepMinX, double keepMaxX)
        {
            for (int i = 0; i < lines.Count - 1; i += 2)
            {
                string code = lines[i].Trim();
                if (code == "10" || code == "11" || code == "12" || code == "13")
                {
                    if (double.TryParse(lines[i + 1].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double val))
                    {
                        if (val > 50000.0 && val < 73500.0)
                        {
                            if (val < keepMinX || val > keepMaxX)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Procedural DXF Geometric Builders

        /// <summary>
        /// Builds the side section of the door in local coordinates, with the frame foot at (0, 0).
        /// The height is clamped to at least 1200. The leaf sits 95 in from the frame face, is 45
        /// deep and is raised by the undercut.
        /// </summary>
        private static List<DxfEntity> GetProceduralDoorSideEntities(ShopDrawingItem item)
        {
            var list = new List<DxfEntity>();
            double hdH = Math.Max(1200.0, item.Height);
            double frameW = 50.0;
            double undercut = Math.Max(0.0, item.Undercut);

            // The leaf height is the door height less one 50 frame head, and less the transom only
            // when that is positive and smaller than the height. For example, Height 2100,
            // TransomH 400 and Undercut 10 give 2100-400-50 = 1650, then 1640. Without a transom
            // they give 2050, then 2040.
            double baseLeafH = (item.HasTransom && item.TransomH > 0.0 && item.TransomH < hdH) ? (hdH - item.TransomH - frameW) : (hdH - frameW);
            double getLeafH = baseLeafH - Math.Max(0.0, item.Undercut);

            // Requirement is matched case-insensitively. Any value other than these two, including
            // null, draws both frame and leaf.
            bool isLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            bool isFrameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

            // Door Frame (Hinge Side) - Skip in leaf-only mode
            if (!isLeafOnly)
            {
                list.AddRange(CreateRectEntities(0, 0, 150, hdH, "FRAME"));
            }

            // Door Leaf - Skip in frame-only mode
            if (!isFrameOnly)
            {
                list.AddRange(CreateRectEntities(95, undercut, 45, getLeafH, "LEAF"));
            }

            return list;
        }

        /// <summary>
        /// Builds the top (plan) section: a 150-deep head across the full width, clamped to at
        /// least 600. The leaf is inset by the 50 frame width on each side at depth 95..140. For
        /// example, Width 900 gives a leaf from x=50 spanning 800.
        /// </summary>
        private static List<DxfEntity> GetProceduralDoorTopEntities(ShopDrawingItem item)
        {
            var list = new List<DxfEntity>();
            double hdW = Math.Max(600.0, item.Width);
            double frameW = 50.0;

            bool isLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            bool isFrameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

            // Top Head Profile - Skip in leaf-only mode
            if (!isLeafOnly)
            {
                list.AddRange(CreateRectEntities(0, 0, hdW, 150, "FRAME"));
            }

            // Top Leaf Profile - Skip in frame-only mode
            if (!isFrameOnly)
            {
                list.AddRange(CreateRectEntities(frameW, 95, hdW - 2 * frameW, 45, "LEAF"));
            }

            return list;
        }

        /// <summary>
        /// Moves an entity in place by (dx, dy). Every point is rebuilt because
        /// System.Windows.Point is a struct held by value in the list.
        /// </summary>
        private static void ShiftEntity(DxfEntity ent, double dx, double dy)
        {
            if (ent.Points != null && ent.Points.Count > 0)
            {
                for (int i = 0; i < ent.Points.Count; i++)
                {
                    ent.Points[i] = new System.Windows.Point(ent.Points[i].X + dx, ent.Points[i].Y + dy);
                }
            }
            // Only these types are placed by CenterX/CenterY, so the centre is moved for them
            // alone. Other types rely entirely on their Points.
            if (ent.Type == "CIRCLE" || ent.Type == "ARC" || ent.Type == "TEXT" || ent.Type == "MTEXT" || ent.Type == "INSERT")
            {
                ent.CenterX += dx;
                ent.CenterY += dy;
            }
        }

        #region Glass Procedural

        /// <summary>
        /// Checks whether a gw x gh glass fits a leafW x leafH leaf. glassPanelHeight is the glass
        /// centre measured up from the leaf bottom. The side margin is tested first and returns
        /// false before anything is changed.
        /// </summary>
        private static bool CheckGlassClearance(double leafW, double leafH, double gw, double gh, ref double glassPanelHeight, double minTop, double minBottom, double minSides)
        {
            if ((leafW - gw) / 2.0 < minSides) return false;
            double topEdge = glassPanelHeight + (gh / 2.0);
            // If the top gap is too small, the centre is lowered through the ref parameter so the
            // top gap equals minTop exactly. For example, leafH 2000, gh 400, centre 1900 and
            // minTop 150 give 1650. The caller sees the new centre even if the bottom test then
            // fails.
            if (leafH - topEdge < minTop)
            {
                glassPanelHeight = leafH - minTop - (gh / 2.0);
            }
            double botEdge = glassPanelHeight - (gh / 2.0);
            // The bottom margin is tested against the possibly lowered centre. With the example
            // above, the bottom edge is 1650-200 = 1450.
            if (botEdge < minBottom) return false;
            return true;
        }

        /// <summary>
        /// Draws only the opening, the bead outline and the shading lines, centred horizontally on
        /// the leaf at glassPanelHeight above leafBottom. Unlike GetVisionPanelEntities, it does
        /// not check HasVision and adds no labels or dimensions.
        /// </summary>
        private static List<DxfEntity> CreateProceduralVisionPanel(ShopDrawingItem item, double leafX, double leafBottom, double leafWidth, double leafHeight, double glassPanelHeight)
        {
            var list = new List<DxfEntity>();
            double vw = Math.Max(100.0, item.VisW);
            double vh = Math.Max(100.0, item.VisH);
            double cx = leafX + (leafWidth / 2.0);
            double cy = leafBottom + glassPanelHeight;
            bool flush = !string.IsNullOrEmpty(item.VisionType) && item.VisionType.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0;
            // A flush type puts the bead outline 1 outside the opening; any other type puts it 10
            // inside. For example, a 300 x 600 non-flush opening gives a 280 x 580 bead outline.
            double bs = flush ? 1 : 10;

            double x1 = cx - vw / 2.0;
            double y1 = cy - vh / 2.0;
            double glassX = flush ? (x1 - bs) : (x1 + bs);
            double glassY = flush ? (y1 - bs) : (y1 + bs);
            double glassW = flush ? (vw + 2 * bs) : (vw - 2 * bs);
            double glassH = flush ? (vh + 2 * bs) : (vh - 2 * bs);

            list.AddRange(CreateRectEntities(x1, y1, vw, vh, "GLASS"));
            list.AddRange(CreateRectEntities(glassX, glassY, glassW, glassH, "LEAF"));

            // Add shading detail lines
            double ss = Math.Min(vw, vh) * 0.15;
            list.Add(CreateLineEntity(cx - ss, cy - ss, cx + ss, cy + ss, "GLASS"));
            list.Add(CreateLineEntity(cx - ss - 15, cy - ss, cx + ss - 15, cy + ss, "GLASS"));
            list.Add(CreateLineEntity(cx - ss + 15, cy - ss, cx + ss + 15, cy + ss, "GLASS"));

            return list;
        }

        #endregion

        /// <summary>
        /// Builds the full vision-panel detail for one leaf. It returns an empty list when the item
        /// has no vision panel. The optional flags switch off the label, the dimensions, or the
        /// floor-level dimension on an inactive leaf. Sizes below 100 are raised to 100 on both
        /// axes.
        /// </summary>
        private static List<DxfEntity> GetVisionPanelEntities(ShopDrawingItem item, double leafX, double leafBottom, double leafWidth, double leafHeight, double glassPanelHeight,
            bool isActiveLeaf = true, bool hingeOnLeft = true, bool vpDim = true, bool vpName = true)
        {
            var list = new List<DxfEntity>();
            if (!item.HasVision) return list;

            double vw = Math.Max(100.0, item.VisW);
            double vh = Math.Max(100.0, item.VisH);
            double cx = leafX + (leafWidth / 2.0);
            double cy = leafBottom + glassPanelHeight;
            bool flush = !string.IsNullOrEmpty(item.VisionType) && item.VisionType.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0;
            double bs = flush ? 1 : 10; // Retainer width 10mm for injection, 1mm flush

            double x1 = cx - vw / 2.0;
            double x2 = cx + vw / 2.0;
            double y1 = cy - vh / 2.0;
            double y2 = cy + vh / 2.0;

            double glassX = flush ? (x1 - bs) : (x1 + bs);
            double glassY = flush ? (y1 - bs) : (y1 + bs);
            // glassTop is the top of the bead outline. The label and the width dimension are
            // placed above it, so they clear the bead in both flush and recessed cases.
            double glassTop = flush ? (y2 + bs) : (y2 - bs);
            double glassW = flush ? (vw + 2 * bs) : (vw - 2 * bs);
            double glassH = flush ? (vh + 2 * bs) : (vh - 2 * bs);

            // 1. Draw Glass Opening Outline
            list.Add(CreateDxfRect(x1, y1, vw, vh, "GLASS"));

            // 2. Draw Retainer / Stopbead Outline
            list.Add(CreateDxfRect(glassX, glassY, glassW, glassH, "LEAF"));

            // 3. Glass Shading Lines
            double ss = Math.Min(vw, vh) * 0.15;
            list.Add(CreateDxfLine(cx - ss, cy - ss, cx + ss, cy + ss, "GLASS"));
            list.Add(CreateDxfLine(cx - ss - 15, cy - ss, cx + ss - 15, cy + ss, "GLASS"));
            list.Add(CreateDxfLine(cx - ss + 15, cy - ss, cx + ss + 15, cy + ss, "GLASS"));

            // 4. Glass Name Label Above Panel
            if (vpName)
            {
                string name = "Vision Panel Clear Glass";
                // A missing or zero glass thickness is shown as 6. The "0.#" format prints 6 as
                // "6" and 6.5 as "6.5".
                double topThk = item.VisionGlassThk > 0 ? item.VisionGlassThk : 6.0;
                string specs = $"({vw:F0} X {vh:F0} X {topThk:0.#}mm)";
                // Labels are stacked 150 and 80 above glassTop. CreateDxfText moves the start left
                // by its estimated text width.
                list.Add(CreateDxfText(name, cx, glassTop + 150, 28, "TEXT", 0));
                list.Add(CreateDxfText(specs, cx, glassTop + 80, 28, "TEXT", 0));
            }

            // 5. Dimensions
            if (vpDim)
            {
                // Horizontal dim of width at top
                list.AddRange(CreateDxfHorizontalDimension(x1, x2, glassTop + 30, glassTop, vw.ToString("F0")));

                // Vertical dim of height on hinge or opposite side
                double dimX = hingeOnLeft ? (glassX - 30) : (glassX + glassW + 30);
                double baseX = hingeOnLeft ? glassX : (glassX + glassW);
                list.AddRange(CreateDxfVerticalDimension(dimX, y1, y2, baseX, vh.ToString("F0")));

                // FFL height dim
                if (isActiveLeaf)
                {
                    // Measures from the leaf bottom up to the panel centre and labels it with
                    // glassPanelHeight. It is always placed 50 left of the bead, whatever the
                    // handing.
                    list.AddRange(CreateDxfVerticalDimension(glassX - 50, leafBottom, cy, glassX, $"FFL-{glassPanelHeight:F0}"));
                }
            }

            return list;
        }


        /// <summary>
        /// Returns an LWPOLYLINE outline of five points. The first corner is repeated at the end,
        /// so the shape is closed by its points alone.
        /// </summary>
        private static DxfEntity CreateDxfRect(double x, double y, double w, double h, string layer)
        {
            var ent = new DxfEntity { Type = "LWPOLYLINE", Layer = layer };
            ent.Points.Add(new System.Windows.Point(x, y));
            ent.Points.Add(new System.Windows.Point(x + w, y));
            ent.Points.Add(new System.Windows.Point(x + w, y + h));
            ent.Points.Add(new System.Windows.Point(x, y + h));
            ent.Points.Add(new System.Windows.Point(x, y));
            return ent;
        }

        private static DxfEntity CreateDxfLine(double x1, double y1, double x2, double y2, string layer)
        {
            var ent = new DxfEntity { Type = "LINE", Layer = layer };
            ent.Points.Add(new System.Windows.Point(x1, y1));
            ent.Points.Add(new System.Windows.Point(x2, y2));
            return ent;
        }

        /// <summary>
        /// Estimates the text width as 0.3 x height per character and starts the text that far left
        /// of cx. For example, "450" at height 30 is 27 wide, so x = cx - 27. At rotation 90 the x
        /// is kept at cx.
        /// </summary>
        private static DxfEntity CreateDxfText(string content, double cx, double cy, double height, string layer, double rotation = 0)
        {
            double textWidth = content.Length * (height * 0.3);
            double x = rotation == 90 ? cx : (cx - textWidth);
            double y = cy;
            return new DxfEntity { Type = "TEXT", Layer = layer, TextContent = content, CenterX = x, CenterY = y, TextHeight = height, TextRotation = rotation };
        }

        /// <summary>
        /// Builds a horizontal dimension from plain lines and text: the dimension line at y, two
        /// extension lines, open arrowheads 30 long and 8 to each side, and a label. The side,
        /// above or below, follows whether y is above y_base.
        /// </summary>
        private static List<DxfEntity> CreateDxfHorizontalDimension(double x1, double x2, double y, double y_base, string label)
        {
            var list = new List<DxfEntity>();
            list.Add(CreateDxfLine(x1, y, x2, y, "DIM"));
            // Extension lines start 15 beyond the measured base and end 30 beyond the dimension
            // line. For y = glassTop + 30 and y_base = glassTop, they run from glassTop + 15 to
            // glassTop + 60, and the label sits at glassTop + 60.
            double extBase = y_base + (y > y_base ? 15 : -15);
            double extTop = y + (y > y_base ? 30 : -30);
            list.Add(CreateDxfLine(x1, extBase, x1, extTop, "DIM"));
            list.Add(CreateDxfLine(x2, extBase, x2, extTop, "DIM"));
            double minX = Math.Min(x1, x2);
            double maxX = Math.Max(x1, x2);
            // Arrowheads are drawn from the smaller and larger x, so they point outward correctly
            // even when x1 > x2.
            list.Add(CreateDxfLine(minX, y, minX + 30, y - 8, "DIM"));
            list.Add(CreateDxfLine(minX, y, minX + 30, y + 8, "DIM"));
            list.Add(CreateDxfLine(maxX, y, maxX - 30, y - 8, "DIM"));
            list.Add(CreateDxfLine(maxX, y, maxX - 30, y + 8, "DIM"));
            double textY = y + (y > y_base ? 30 : -30);
            list.Add(CreateDxfText(label, (x1 + x2) / 2.0, textY, 30, "DIM", 0));
            return list;
        }

        /// <summary>
        /// Vertical counterpart of the horizontal dimension, with the roles of x and y swapped. The
        /// side is chosen by whether x is right of x_base, and the label is rotated 90 degrees and
        /// placed 30 beyond the line.
        /// </summary>
        private static List<DxfEntity> CreateDxfVerticalDimension(double x, double y1, double y2, double x_base, string label)
        {
            var list = new List<DxfEntity>();
            list.Add(CreateDxfLine(x, y1, x, y2, "DIM"));
            double extBase = x_base + (x > x_base ? 15 : -15);
            double extTop = x + (x > x_base ? 30 : -30);
            list.Add(CreateDxfLine(extBase, y1, extTop, y1, "DIM"));
            list.Add(CreateDxfLine(extBase, y2, extTop, y2, "DIM"));
            double minY = Math.Min(y1, y2);
            double maxY = Math.Max(y1, y2);
            list.Add(CreateDxfLine(x, minY, x - 8, minY + 30, "DIM"));
            list.Add(CreateDxfLine(x, minY, x + 8, minY + 30, "DIM"));
            list.Add(CreateDxfLine(x, maxY, x - 8, maxY - 30, "DIM"));
            list.Add(CreateDxfLine(x, maxY, x + 8, maxY - 30, "DIM"));
            double textX = x + (x > x_base ? 30 : -30);
            list.Add(CreateDxfText(label, textX, (y1 + y2) / 2.0, 30, "DIM", 90));
            return list;
        }

        #endregion

        #region Helpers: Cores, Patterns, Snapping

        /// <summary>
        /// Draws the core infill symbol: a circle of radius 80 at (cx, cy), a hatch clipped to the
        /// circle that depends on the CoreInfill text, and a two-segment leader to a description. A
        /// null or empty infill is treated as Honeycomb. "None" returns an empty list, so no circle
        /// or leader is drawn.
        /// </summary>
        private static List<DxfEntity> GetCoreInfillEntities(ShopDrawingItem item, double cx, double cy, string layer)
        {
            var list = new List<DxfEntity>();
            string infill = item.CoreInfill;
            if (string.IsNullOrEmpty(infill)) infill = "Honeycomb";
            if (string.Equals(infill, "None", StringComparison.OrdinalIgnoreCase)) return list;

            double r = 80.0;
            string edgeLayer = "LEAF"; // Insulation core shading lines dispatched into LEAF layer to match main drawing core zone layer
            
            // Draw outer border of the core insulation zone
            list.Add(new DxfEntity { Type = "CIRCLE", Layer = edgeLayer, CenterX = cx, CenterY = cy, Radius = r });

            // Matches are by case-insensitive substring and are checked in order: honey, then
            // rock, then poly or "pu". A name matching none still gets the circle and the leader
            // but no hatch.
            bool isHC = infill.IndexOf("honey", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isRock = infill.IndexOf("rock", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isPoly = infill.IndexOf("poly", StringComparison.OrdinalIgnoreCase) >= 0 || infill.IndexOf("pu", StringComparison.OrdinalIgnoreCase) >= 0;

            if (isHC)
            {
                // Flat-topped hexagons of radius 12 tile in columns 18 apart (1.5 r) and rows
                // about 20.78 apart (sqrt 3 r). Every odd column is shifted by half a row so the
                // cells interlock.
                double hr = 12.0; // hexagon radius
                double dx = 1.5 * hr;
                double dy = Math.Sqrt(3.0) * hr;

                for (double px = cx - r - hr; px <= cx + r + hr; px += dx)
                {
                    // The column index comes from the rounded offset from the centre rather than a
                    // loop counter. This gives the centre column an even index, so the offset
                    // pattern stays symmetric about cx.
                    int col = (int)Math.Round((px - cx) / dx);
                    for (double py = cy - r - hr; py <= cy + r + hr; py += dy)
                    {
                        double yOffset = (Math.Abs(col) % 2 == 1) ? dy / 2.0 : 0.0;
                        double hy = py + yOffset;

                        double distCenter = Math.Sqrt((px - cx) * (px - cx) + (hy - cy) * (hy - cy));
                        // Hexagons whose centre lies well outside the circle are skipped early.
                        // Edges are then kept only when both ends fall inside radius 80, so the
                        // pattern is clipped edge by edge and some cells near the rim stay open.
                        if (distCenter > r + hr * 1.5) continue;

                        // Draw hexagon lines
                        var hexPts = new List<System.Windows.Point>();
                        for (int i = 0; i < 6; i++)
                        {
                            double angle = i * Math.PI / 3.0;
                            hexPts.Add(new System.Windows.Point(px + hr * Math.Cos(angle), hy + hr * Math.Sin(angle)));
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            var p1 = hexPts[i];
                            var p2 = hexPts[(i + 1) % 6];
                            double d1 = Math.Sqrt((p1.X - cx) * (p1.X - cx) + (p1.Y - cy) * (p1.Y - cy));
                            double d2 = Math.Sqrt((p2.X - cx) * (p2.X - cx) + (p2.Y - cy) * (p2.Y - cy));
                            if (d1 <= r && d2 <= r)
                            {
                                var line = new DxfEntity { Type = "LINE", Layer = edgeLayer };
                                line.Points.Add(p1);
                                line.Points.Add(p2);
                                list.Add(line);
                            }
                        }
                    }
                }
            }
            else if (isRock)
            {
                // Rockwool is a 12-unit grid of X crosses. Each diagonal is kept only if both of
                // its ends lie within the circle.
                double gs = 12.0; // grid size
                for (double px = cx - r - gs; px <= cx + r + gs; px += gs)
                {
                    for (double py = cy - r - gs; py <= cy + r + gs; py += gs)
                    {
                        var p1 = new System.Windows.Point(px - gs / 2.0, py - gs / 2.0);
                        var p2 = new System.Windows.Point(px + gs / 2.0, py + gs / 2.0);
                        
                        double d1 = Math.Sqrt((p1.X - cx) * (p1.X - cx) + (p1.Y - cy) * (p1.Y - cy));
                        double d2 = Math.Sqrt((p2.X - cx) * (p2.X - cx) + (p2.Y - cy) * (p2.Y - cy));
                        if (d1 <= r && d2 <= r)
                        {
                            var line = new DxfEntity { Type = "LINE", Layer = edgeLayer };
                            line.Points.Add(p1);
                            line.Points.Add(p2);
                            list.Add(line);
                        }

                        var p3 = new System.Windows.Point(px - gs / 2.0, py + gs / 2.0); // TL
                        var p4 = new System.Windows.Point(px + gs / 2.0, py - gs / 2.0); // BR
                        double d3 = Math.Sqrt((p3.X - cx) * (p3.X - cx) + (p3.Y - cy) * (p3.Y - cy));
                        double d4 = Math.Sqrt((p4.X - cx) * (p4.X - cx) + (p4.Y - cy) * (p4.Y - cy));
                        if (d3 <= r && d4 <= r)
                        {
                            var line = new DxfEntity { Type = "LINE", Layer = edgeLayer };
                            line.Points.Add(p3);
                            line.Points.Add(p4);
                            list.Add(line);
                        }
                    }
                }
            }
            else if (isPoly)
            {
                // Polyurethane is a dot-like field of short 45-degree dashes spaced 18 apart, each
                // about 11.3 long (8 times root 2). Each dash is clipped the same way.
                double ds = 18.0;
                double dr = 4.0;
                for (double px = cx - r - ds; px <= cx + r + ds; px += ds)
                {
                    for (double py = cy - r - ds; py <= cy + r + ds; py += ds)
                    {
                        var p1 = new System.Windows.Point(px - dr, py - dr);
                        var p2 = new System.Windows.Point(px + dr, py + dr);
                        double d1 = Math.Sqrt((p1.X - cx) * (p1.X - cx) + (p1.Y - cy) * (p1.Y - cy));
                        double d2 = Math.Sqrt((p2.X - cx) * (p2.X - cx) + (p2.Y - cy) * (p2.Y - cy));
                        if (d1 <= r && d2 <= r)
                        {
                            var line = new DxfEntity { Type = "LINE", Layer = edgeLayer };
                            line.Points.Add(p1);
                            line.Points.Add(p2);
                            list.Add(line);
                        }
                    }
                }
            }

            // Draw leader with the in-fill description text
            double leaderOffset = r * 0.5;
            double leaderStartX = cx + leaderOffset;
            double leaderStartY = cy - leaderOffset;
            double leaderHorizontal = 140.0;
            double leaderVertical = 100.0;
            double leaderEndX = cx + leaderHorizontal;
            double leaderEndY = cy - leaderVertical;
            double textAnchorX = cx + 230.0;

            var trayLine1 = new DxfEntity { Type = "LINE", Layer = "TEXT" };
            trayLine1.Points.Add(new System.Windows.Point(leaderStartX, leaderStartY));
            trayLine1.Points.Add(new System.Windows.Point(leaderEndX, leaderEndY));
            list.Add(trayLine1);

            var trayLine2 = new DxfEntity { Type = "LINE", Layer = "TEXT" };
            trayLine2.Points.Add(new System.Windows.Point(leaderEndX, leaderEndY));
            trayLine2.Points.Add(new System.Windows.Point(textAnchorX, leaderEndY));
            list.Add(trayLine2);

            string text = infill;
            if (isHC) text = "Honey comb In-Fill";
            else if (isRock) text = "Rockwool In-Fill";
            else if (isPoly) text = "Polyurethane In-Fill";
            else text = infill + " In-Fill";

            // The text is anchored just above the leader's bend. CreateDxfText moves it left by
            // its estimated width, so "Rockwool In-Fill" (16 characters at height 28, about 134.4
            // wide) starts near cx+15.6.
            list.Add(CreateDxfText(text, leaderEndX + 10, leaderEndY + 15, 28.0, "TEXT", 0));

            return list;
        }

        /// <summary>
        /// Hardware is linked to a door model only when both are non-null and its DoorModelId is
        /// set and equal to the model Id, ignoring case. Hardware with no DoorModelId is never
        /// linked.
        /// </summary>
        private static bool IsHardwareTiedToDoorModel(SdHardwareModelDesign hm, SdDoorModelDesign model)
        {
            if (hm == null || model == null) return false;
            if (!string.IsNullOrEmpty(hm.DoorModelId))
            {
                return string.Equals(hm.DoorModelId, model.Id, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        #endregion
    }
}
