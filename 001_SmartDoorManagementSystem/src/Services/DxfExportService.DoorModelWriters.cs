/*
 * Emits DXF text for door drawings in two styles: raw entity records with explicit handles and
 * per-layer colours, and R12-style geometry built through the WriteR12* and DrawR12* helpers.
 * WriteDynamicDoorModel serialises prepared DxfEntity lists, shifted by an offset.
 * WritePaperSpaceText and WritePaperSpaceMText write paper-space annotations whose handles come
 * from the same ref counter. DrawR12DoorModelProcedural builds a dimensioned elevation in
 * millimetres from a ShopDrawingItem, reading vision and hinge offsets from design-logic settings.
 * DrawR12ShopSheet places a title block, a scaled elevation and a hardware schedule on a
 * fixed-size sheet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    /// <summary>
    /// DXF Export Service for architectural drawings and sheet export.
    /// </summary>
    public static partial class DxfExportService
    {
        /// <summary>
        /// Writes each entity as a DXF record, starting with group 0 (type), 5 (handle), 330
        /// (owner), 8 (layer) and 62 (colour), then the type-specific groups; only coordinates get
        /// shiftX/shiftY, while radii, heights and angles are written unchanged.
        /// </summary>
        private static void WriteDynamicDoorModel(StringBuilder sb, List<DxfEntity> doorEnts, ref int handleSeed,
            double shiftX, double shiftY,
            int colorFrame, int colorLeaf, int colorHardware, int colorGlass, int colorGround, int colorDim, int colorText, int colorWall)
        {
            // Types other than LINE, CIRCLE, ARC, LWPOLYLINE, TEXT and MTEXT still get the common
            // header but no geometry groups.
            foreach (var e in doorEnts)
            {
                sb.AppendLine("0");
                sb.AppendLine(e.Type);
                sb.AppendLine("5");
                // Handles are written in hex and post-incremented through the ref parameter, so
                // the caller's counter ends past the last handle used and later writers continue
                // without duplicates.
                sb.AppendLine((handleSeed++).ToString("X"));
                sb.AppendLine("330");
                sb.AppendLine("1F");
                sb.AppendLine("100");
                sb.AppendLine("AcDbEntity");
                sb.AppendLine("8");
                // A null or empty layer is written as layer "0".
                sb.AppendLine(string.IsNullOrEmpty(e.Layer) ? "0" : e.Layer);

                // Assign color index dynamically per layer matching user settings
                int color = 256; // ByLayer
                // Matching is case-insensitive through upper-casing, so "dim" and "DIM" both
                // match. A layer that matches no branch keeps 256. Text on a DIM layer takes
                // colorText and other DIM entities take colorDim; for example a TEXT entity on
                // "Dimension" gets colorText.
                string layerUpper = (e.Layer ?? "0").ToUpperInvariant();
                if (layerUpper == "FRAME" || layerUpper == "FRM") color = colorFrame;
                else if (layerUpper == "LEAF" || layerUpper == "LEAF_STRETCH" || layerUpper == "DOUBLE_LEAF_STRETCH") color = colorLeaf;
                else if (layerUpper == "HARDWARE" || layerUpper == "H-WARE" || layerUpper == "HW" || layerUpper == "H_WARE") color = colorHardware;
                else if (layerUpper == "GLASS" || layerUpper == "VISION" || layerUpper == "VISION_PANEL") color = colorGlass;
                else if (layerUpper == "GROUND") color = colorGround;
                else if (layerUpper == "WALL") color = colorWall;
                else if (layerUpper == "DIM" || layerUpper == "DIMENSION") color = (e.Type == "TEXT" || e.Type == "MTEXT") ? colorText : colorDim;
                else if (layerUpper == "TEXT" || layerUpper == "TITLE") color = colorText;

                // Group 62 is always written, even when it is 256.
                sb.AppendLine("62");
                sb.AppendLine(color.ToString());

                // Reads Points[0] and Points[1], so a LINE entity needs at least two points; Z is
                // always written as 0.
                if (e.Type == "LINE")
                {
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbLine");
                    sb.AppendLine("10");
                    sb.AppendLine((e.Points[0].X + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("20");
                    sb.AppendLine((e.Points[0].Y + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("30");
                    sb.AppendLine("0.0");
                    sb.AppendLine("11");
                    sb.AppendLine((e.Points[1].X + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("21");
                    sb.AppendLine((e.Points[1].Y + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("31");
                    sb.AppendLine("0.0");
                }
                else if (e.Type == "CIRCLE" || e.Type == "ARC")
                {
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbCircle");
                    sb.AppendLine("10");
                    sb.AppendLine((e.CenterX + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("20");
                    sb.AppendLine((e.CenterY + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("30");
                    sb.AppendLine("0.0");
                    sb.AppendLine("40");
                    sb.AppendLine(e.Radius.ToString("F3", CultureInfo.InvariantCulture));
                    if (e.Type == "ARC")
                    {
                        sb.AppendLine("100");
                        sb.AppendLine("AcDbArc");
                        sb.AppendLine("50");
                        sb.AppendLine(e.StartAngle.ToString("F3", CultureInfo.InvariantCulture));
                        sb.AppendLine("51");
                        sb.AppendLine(e.EndAngle.ToString("F3", CultureInfo.InvariantCulture));
                    }
                }
                else if (e.Type == "LWPOLYLINE")
                {
                    // Group 90 holds the vertex count and 70 is written as 0, so the polyline is
                    // open; only the listed vertices define its shape.
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbPolyline");
                    sb.AppendLine("90");
                    sb.AppendLine(e.Points.Count.ToString());
                    sb.AppendLine("70");
                    sb.AppendLine("0");
                    foreach (var pt in e.Points)
                    {
                        sb.AppendLine("10");
                        sb.AppendLine((pt.X + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                        sb.AppendLine("20");
                        sb.AppendLine((pt.Y + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    }
                }
                else if (e.Type == "TEXT")
                {
                    // Writes the insertion point, height and text, then sets alignment to
                    // centre/middle so CenterX/CenterY become the text's centre point.
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbText");
                    sb.AppendLine("10");
                    sb.AppendLine((e.CenterX + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("20");
                    sb.AppendLine((e.CenterY + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("30");
                    sb.AppendLine("0.0");
                    sb.AppendLine("40");
                    sb.AppendLine(e.TextHeight.ToString("F3", CultureInfo.InvariantCulture));
                    // Rotation (group 50) is left out when it is zero, and the DXF default of 0
                    // applies.
                    if (e.TextRotation != 0)
                    {
                        sb.AppendLine("50");
                        sb.AppendLine(e.TextRotation.ToString("F3", CultureInfo.InvariantCulture));
                    }
                    sb.AppendLine("1");
                    sb.AppendLine(e.TextContent);
                    sb.AppendLine("7");
                    sb.AppendLine("Standard");
                    // Write second alignment point to strictly center the text
                    sb.AppendLine("72");
                    sb.AppendLine("1");
                    sb.AppendLine("11");
                    sb.AppendLine((e.CenterX + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("21");
                    sb.AppendLine((e.CenterY + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("31");
                    sb.AppendLine("0.0");
                    // The vertical alignment group 73 comes after a second AcDbText subclass
                    // marker, because DXF puts it in that part of the record; writing it before
                    // the marker puts it in the wrong subclass.
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbText");
                    sb.AppendLine("73");
                    sb.AppendLine("2");
                }
                else if (e.Type == "MTEXT")
                {
                    // MTEXT uses a fixed reference width of 100.0 and attachment 1 (top-left), so
                    // CenterX/CenterY becomes the top-left corner of the text block and not its
                    // centre.
                    sb.AppendLine("100");
                    sb.AppendLine("AcDbMText");
                    sb.AppendLine("10");
                    sb.AppendLine((e.CenterX + shiftX).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("20");
                    sb.AppendLine((e.CenterY + shiftY).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("30");
                    sb.AppendLine("0.0");
                    sb.AppendLine("40");
                    sb.AppendLine((e.TextHeight).ToString("F3", CultureInfo.InvariantCulture));
                    sb.AppendLine("41");
                    sb.AppendLine("100.0");
                    sb.AppendLine("71");
                    sb.AppendLine("1");
                    sb.AppendLine("1");
                    sb.AppendLine(e.TextContent);
                    sb.AppendLine("7");
                    sb.AppendLine("Standard");
                }
            }
        }

        /// <summary>
        /// Writes a paper-space TEXT record: group 67 set to 1 puts it in paper space, and group
        /// 330 ties it to activeBrHandle. Justification 1 centres the text on (x, y); any other
        /// value left-aligns it there.
        /// </summary>
        private static void WritePaperSpaceText(StringBuilder sb, string layer, string text, double x, double y,
            double height, string activeBrHandle, ref int handleSeed, int justification = 0, int color = 7)
        {
            sb.AppendLine("0");
            sb.AppendLine("TEXT");
            sb.AppendLine("5");
            sb.AppendLine((handleSeed++).ToString("X"));
            sb.AppendLine("330");
            sb.AppendLine(activeBrHandle);
            sb.AppendLine("100");
            sb.AppendLine("AcDbEntity");
            sb.AppendLine("67");
            sb.AppendLine("1");
            sb.AppendLine("8");
            sb.AppendLine(layer);
            // A negative colour leaves out group 62, so the entity gets no explicit colour.
            if (color >= 0)
            {
                sb.AppendLine("62");
                sb.AppendLine(color.ToString());
            }
            sb.AppendLine("100");
            sb.AppendLine("AcDbText");
            sb.AppendLine("10");
            sb.AppendLine(x.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20");
            sb.AppendLine(y.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("30");
            sb.AppendLine("0.0");
            sb.AppendLine("40");
            sb.AppendLine(height.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("1");
            sb.AppendLine(text);
            sb.AppendLine("7");
            sb.AppendLine("Standard");
            // Centred text repeats (x, y) as the alignment point (11/21/31) with 72=1 and 73=2, so
            // the text is centred horizontally and vertically on that point.
            if (justification == 1) // CENTER
            {
                sb.AppendLine("72");
                sb.AppendLine("1");
                sb.AppendLine("11");
                sb.AppendLine(x.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("21");
                sb.AppendLine(y.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("31");
                sb.AppendLine("0.0");
                sb.AppendLine("100");
                sb.AppendLine("AcDbText");
                sb.AppendLine("73");
                sb.AppendLine("2");
            }
            else // LEFT
            {
                // Left justification writes 72=0 and 73=0 and no alignment point, because the
                // insertion point alone places left/baseline text.
                sb.AppendLine("72");
                sb.AppendLine("0");
                sb.AppendLine("100");
                sb.AppendLine("AcDbText");
                sb.AppendLine("73");
                sb.AppendLine("0");
            }
        }

        /// <summary>
        /// Writes a paper-space MTEXT header with handle, owner, layer, optional colour, insertion
        /// point, text height (40) and reference width (41), following the same colour and handle
        /// rules as WritePaperSpaceText.
        /// </summary>
        private static void WritePaperSpaceMText(StringBuilder sb, string layer, string text, double x, double y, double height, double width, string activeBrHandle, ref int handleSeed, int attachment = 4, int color = 7)
        {
            sb.AppendLine("0");
            sb.AppendLine("MTEXT");
            sb.AppendLine("5");
            sb.AppendLine((handleSeed++).ToString("X"));
            sb.AppendLine("330");
            sb.AppendLine(activeBrHandle);
            sb.AppendLine("100");
            sb.AppendLine("AcDbEntity");
            sb.AppendLine("67");
            sb.AppendLine("1");
            sb.AppendLine("8");
            sb.AppendLine(layer);
            if (color >= 0)
            {
                sb.AppendLine("62");
                sb.AppendLine(color.ToString());
            }
            sb.AppendLine("100");
            sb.AppendLine("AcDbMText");
            sb.AppendLine("10");
            sb.AppendLine(x.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20");
            sb.AppendLine(y.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("30");
            sb.AppendLine("0.0");
            sb.AppendLine("40");
            sb.AppendLine(height.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("41");
            sb.AppendLine(width.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Draws a full door elevation in millimetres with (x, y) as the frame's bottom-left
        /// corner. The parts are frame and leaf outlines, a meeting line, core infill, the vision
        /// panel with its dimensions, a transom rail, hinges and lock, labels, outer dimensions,
        /// and two projection views beside and below the elevation.
        /// </summary>
        private static void DrawR12DoorModelProcedural(
            StringBuilder sb, ShopDrawingItem item, double x, double y,
            int colorFrame = 7, int colorLeaf = 7, int colorHardware = 7, int colorGlass = 7, int colorGround = 7, int colorDim = 2, int colorText = 7)
        {
            // Width and height are clamped to at least 600 and 1200, and stiles are fixed at 50.
            // For example, Width 900 gives a leaf 800 wide starting at x+50.
            double w = Math.Max(600, item.Width), h = Math.Max(1200, item.Height), stile = 50;
            // A negative undercut counts as 0, so the leaf never starts below the frame bottom.
            double leafBottomY = y + Math.Max(0, item.Undercut);
            double leafLeftX = x + stile, leafW = w - 2 * stile;
            // leafTopY is measured from the frame bottom, not from y. With h 2100, TransomH 400
            // and undercut 10, leafTopY is 1650 and leafH is 1640; without a transom it is 2050
            // and 2040. The transom counts only when 0 < TransomH < h.
            double leafTopY = (item.HasTransom && item.TransomH > 0 && item.TransomH < h) ? (h - item.TransomH - stile) : (h - stile);
            double leafH = leafTopY - Math.Max(0, item.Undercut);
            // A handing that starts with "R", in any case, means right-handed; null, empty or any
            // other value is treated as left.
            bool isR_brac = !string.IsNullOrEmpty(item.Handing) && item.Handing.StartsWith("R", StringComparison.OrdinalIgnoreCase);

            // Vision panel centre height above the leaf bottom, from the design logic settings
            double glassPanelHeight = 1400.0;
            // Reads GlassPanelHeight straight from design_logic.json under the user's
            // ApplicationData folder. A missing file, a failed read or bad JSON is swallowed and
            // the default of 1400 is kept.
            try
            {
                string appDataPathRef = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string configDirRef = System.IO.Path.Combine(appDataPathRef, "SmartDoorManagement");
                string configFileRef = System.IO.Path.Combine(configDirRef, "design_logic.json");
                if (System.IO.File.Exists(configFileRef))
                {
                    string jsonRef = System.IO.File.ReadAllText(configFileRef);
                    var settingsRef = Newtonsoft.Json.JsonConvert.DeserializeObject<SdDesignLogicSettings>(jsonRef);
                    // A zero or negative setting is ignored, so the 1400 default stays.
                    if (settingsRef != null && settingsRef.GlassPanelHeight > 0)
                    {
                        glassPanelHeight = settingsRef.GlassPanelHeight;
                    }
                }
            }
            catch { }

            // ─── 1. Frame and Leaf rectangles ───
            WriteR12Rect(sb, "FRAME", x, y, w, h, colorFrame, false);
            // The leaf rectangle sits between the stiles and runs from the undercut up to
            // leafTopY.
            WriteR12Rect(sb, "LEAF", leafLeftX, leafBottomY, leafW, leafH, colorLeaf, false);

            // Meeting line between the two leaves of a double or half leaf assembly
            bool isDoubleLeafAssembly = !string.IsNullOrEmpty(item.LeafType) && 
                (item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0 || item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0);
            // A LeafType that contains "DOUBLE" or "HALF", in any case, counts as a two-leaf
            // assembly.
            if (isDoubleLeafAssembly)
            {
                // A HALF assembly splits the leaf 65/35 and any other double splits it 50/50. For
                // example, leafW 1700 with HALF puts the meeting line at leafLeftX + 1105.
                double sashWood = item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.65 : 0.50;
                double planks = leafW * sashWood;

                WriteR12Line(sb, "LEAF", leafLeftX + planks, leafBottomY, leafLeftX + planks, leafBottomY + leafH, colorLeaf, false);
            }

            // Center X of primary active leaf
            double centerLeafX = isDoubleLeafAssembly ? leafLeftX + leafW * ((item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.65 : 0.50) / 2.0) : leafLeftX + leafW / 2.0;
            // centerLeafX is the middle of the first leaf (for example 552.5 in the HALF case
            // above) and the leaf centre for single doors. Together with a point 300 above the
            // leaf bottom, it anchors the infill geometry.
            double centerLeafY = leafBottomY + 300.0;

            // ── Core infill geometry ──
            List<DxfEntity> infillEnts = GetCoreInfillEntities(item, centerLeafX, centerLeafY, "INFILL");
            // Only CIRCLE, LINE and TEXT infill entities are written; other types are dropped.
            // Geometry keeps its own layer in the leaf colour, while text goes to layer TEXT in
            // the text colour.
            foreach (var e in infillEnts)
            {
                if (e.Type == "CIRCLE")
                {
                    WriteR12Circle(sb, e.Layer, e.CenterX, e.CenterY, e.Radius, colorLeaf, false);
                }
                else if (e.Type == "LINE")
                {
                    WriteR12Line(sb, e.Layer, e.Points[0].X, e.Points[0].Y, e.Points[1].X, e.Points[1].Y, colorLeaf, false);
                }
                else if (e.Type == "TEXT")
                {
                    WriteR12Text(sb, "TEXT", e.TextContent, e.CenterX, e.CenterY, e.TextHeight, colorText, 0, false);
                }
            }

            // ── Vision Panel ──
            if (item.HasVision)
            {
                // Vision sizes are clamped to at least 100. The panel is centred on the whole leaf
                // width, not on the active leaf, and sits glassPanelHeight above the leaf bottom.
                double vw = Math.Max(100, item.VisW), vh = Math.Max(100, item.VisH);
                double visionCenterX = leafLeftX + leafW / 2.0, visionCenterY = leafBottomY + glassPanelHeight;
                // Flush glazing puts the rebate rectangle 1 mm outside the glass opening;
                // otherwise it sits 10 mm inside. For example, a non-flush 300×600 opening gets a
                // 280×580 rebate.
                bool isFlushGlazing = !string.IsNullOrEmpty(item.VisionType) && item.VisionType.IndexOf("flush", StringComparison.OrdinalIgnoreCase) >= 0;
                double rebateOffset = isFlushGlazing ? 1.0 : 10.0;
                double vl = visionCenterX - vw / 2.0, vr = visionCenterX + vw / 2.0;
                double vb = visionCenterY - vh / 2.0, vt = visionCenterY + vh / 2.0;

                double rebateL = isFlushGlazing ? vl - rebateOffset : vl + rebateOffset;
                double rebateR = isFlushGlazing ? vr + rebateOffset : vr - rebateOffset;
                double rebateB = isFlushGlazing ? vb - rebateOffset : vb + rebateOffset;
                double rebateT = isFlushGlazing ? vt + rebateOffset : vt - rebateOffset;
                double rebateW = isFlushGlazing ? vw + 2.0 * rebateOffset : vw - 2.0 * rebateOffset;
                double rebateH = isFlushGlazing ? vh + 2.0 * rebateOffset : vh - 2.0 * rebateOffset;

                // 1. Glass opening box
                WriteR12Rect(sb, "GLASS", vl, vb, vw, vh, colorGlass, false);

                // 2. Rebate stop rectangle
                WriteR12Rect(sb, "LEAF", rebateL, rebateB, rebateW, rebateH, colorLeaf, false);

                // 3. Clear float glass X-indicator
                double glassIndicator = Math.Min(vw, vh) * 0.15;
                // The glass mark is three parallel diagonals 15 mm apart, each with a half-length
                // of 15% of the smaller side. For a 300×600 panel that is 45, so each line spans
                // 90 in both X and Y.
                WriteR12Line(sb, "GLASS", visionCenterX - glassIndicator, visionCenterY - glassIndicator, visionCenterX + glassIndicator, visionCenterY + glassIndicator, colorGlass, false);
                WriteR12Line(sb, "GLASS", visionCenterX - glassIndicator - 15, visionCenterY - glassIndicator, visionCenterX + glassIndicator - 15, visionCenterY + glassIndicator, colorGlass, false);
                WriteR12Line(sb, "GLASS", visionCenterX - glassIndicator + 15, visionCenterY - glassIndicator, visionCenterX + glassIndicator + 15, visionCenterY + glassIndicator, colorGlass, false);

                // 4. Descriptive text
                string visLabel = "Vision Panel Clear Glass";
                // A zero or negative glass thickness is shown as 6 mm.
                double glassThkLabel = item.VisionGlassThk > 0 ? item.VisionGlassThk : 6.0;
                string visSpecsLabel = $"({vw:F0} X {vh:F0} X {glassThkLabel:0.#}mm)";
                // Both labels are moved left by 9 per character, an estimate of half their width
                // at height 28, so they sit roughly centred above the rebate; they are placed 150
                // and 80 above it.
                WriteR12Text(sb, "TEXT", visLabel, visionCenterX - visLabel.Length * 9, rebateT + 150, 28, colorText, 0, false);
                WriteR12Text(sb, "TEXT", visSpecsLabel, visionCenterX - visSpecsLabel.Length * 9, rebateT + 80, 28, colorText, 0, false);

                // Exterior Glass Width Dimension (vl to vr)
                DrawR12HorizontalDimension(sb, vl, vr, rebateT + 30, rebateT, vw.ToString("F0"), colorDim, colorText);

                // Exterior Glass Height Dimension on the handing side
                double leftVertX = isR_brac ? rebateR + 30 : rebateL - 30;
                // The glass height dimension goes 30 mm outside the rebate on the right for
                // right-handed doors and on the left otherwise.
                double textYVert = isR_brac ? rebateR : rebateL;
                DrawR12VerticalDimension(sb, leftVertX, vb, vt, textYVert, vh.ToString("F0"), colorDim, colorText);

                // Vision FFL vertical dimension (label beside it)
                DrawR12VerticalDimension(sb, rebateL - 50, leafBottomY, visionCenterY, rebateL, $"FFL-{glassPanelHeight:F0}", colorDim, colorText);
            }

            // Transom Top Rail
            if (item.HasTransom && item.TransomH > 0 && item.TransomH < h)
            {
                // The rail is drawn between the stiles at TransomH below the frame top, under the
                // same condition that shortened the leaf.
                WriteR12Line(sb, "FRAME", x + stile, y + h - item.TransomH, x + w - stile, y + h - item.TransomH, colorFrame, false);
            }

            // ─── 2. Hinges & Lock ───
            var closerItem = item.Hardware?.Find(hw => hw.Category != null && hw.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0);
            // Uses the first hardware entry whose category contains "hinge". For double leaves the
            // quantity is halved per leaf with a minimum of 1: Quantity 6 gives 3 and Quantity 1
            // gives 1. With no such entry, or no hardware list, the quantity is 0 and no hinges
            // are drawn.
            int closerQuantity = closerItem == null ? 0 : Math.Max(1, isDoubleLeafAssembly ? closerItem.Quantity / 2 : closerItem.Quantity);
            // The settings are loaded here because both the hinge block and the lock block below
            // use them.
            var settings = LoadSdDesignLogicSettings();
            if (closerQuantity > 0)
            {
                // topClearance is the gap between leaf top and frame top, and closerHeight is the
                // gap below the leaf. Subtracting them from the configured offsets turns those
                // offsets into distances measured from the leaf edges; for example, a top offset
                // of 250 with a 50 gap becomes 200.
                double topClearance = y + h - (leafBottomY + leafH);
                double closerHeight = leafBottomY - y;
                
                double hingeTopOff = settings.HingeTopOffset - topClearance;
                double hingeBotOff = settings.HingeBottomOffset - closerHeight;

                // The returned positions are relative to the leaf bottom. Each 20×100 hinge block
                // starts 50 below its position, so the block is centred on it.
                var hingeYs = GetHingeYCoordinates(leafH, hingeTopOff, hingeBotOff, settings.HingeTopSecondOffset, closerQuantity);
                foreach (double relY in hingeYs)
                {
                    double closerYCoord = leafBottomY + relY - 50.0;
                    // Double leaves get hinges on both outer leaf edges. Single leaves get them on
                    // the right edge when handing is R and on the left otherwise; each block
                    // straddles the edge by 10 mm either side.
                    if (isDoubleLeafAssembly)
                    {
                        WriteR12Rect(sb, "HARDWARE", leafLeftX - 10, closerYCoord, 20, 100, colorHardware, false);
                        WriteR12Rect(sb, "HARDWARE", leafLeftX + leafW - 10, closerYCoord, 20, 100, colorHardware, false);
                    }
                    else
                    {
                        double closerXCoord = isR_brac ? leafLeftX + leafW - 10 : leafLeftX - 10;
                        WriteR12Rect(sb, "HARDWARE", closerXCoord, closerYCoord, 20, 100, colorHardware, false);
                    }
                }
            }

            // Uses the first hardware entry whose category contains "lock" or "panic".
            var lockItem = item.Hardware?.Find(hw => hw.Category != null && 
                (hw.Category.IndexOf("lock", StringComparison.OrdinalIgnoreCase) >= 0 || hw.Category.IndexOf("panic", StringComparison.OrdinalIgnoreCase) >= 0));
            if (lockItem != null)
            {
                var clearances = settings.HardwareClearances;
                // The lock height comes from the last clearance that matches both the category and
                // the Model (compared with the clearance's Type), then from the last one matching
                // the category only, then from LockDefaultHeight if positive, and finally from
                // 1000.
                var clearance = clearances.FindLast(c => string.Equals(c.Category, lockItem.Category, StringComparison.OrdinalIgnoreCase) && string.Equals(c.Type, lockItem.Model, StringComparison.OrdinalIgnoreCase)) 
                                ?? clearances.FindLast(c => string.Equals(c.Category, lockItem.Category, StringComparison.OrdinalIgnoreCase));
                double lockHeight = clearance != null ? clearance.Height : (settings.LockDefaultHeight > 0 ? settings.LockDefaultHeight : 1000.0);
                // The 40×260 lock body starts 130 below the lock height, so it is centred there.
                // With lockHeight 1000, undercut 10 and y 0, the body starts at 880 and is centred
                // at 1010.
                double lockXCoord = isR_brac ? leafLeftX + leafW - 60 : leafLeftX + 20;
                double lockYCoord = leafBottomY + lockHeight - 130.0;
                WriteR12Rect(sb, "HARDWARE", lockXCoord, lockYCoord, 40, 260, colorHardware, false); // Lock body
                
                // The label is rotated 90° and placed 50 mm outside the frame, on the left for R
                // handing and on the right otherwise. Its start is moved down by half of 9 per
                // character, so it is roughly centred on the lock: a 3-character model starts 13.5
                // below the centre.
                double labelXCoord = isR_brac ? x - 50 : x + w + 50;
                double labelLen = (lockItem.Model ?? "LOCK").Length * 9;
                double labelYStart = lockYCoord + 130 - labelLen / 2.0;
                WriteR12Text(sb, "TEXT", lockItem.Model ?? "LOCK", labelXCoord, labelYStart, 30, colorHardware, 90.0, false);

                // Horizontal leader line from the lock centre to the label, with arrow head
                WriteR12Line(sb, "DIM", lockXCoord + 20, lockYCoord + 130, labelXCoord, lockYCoord + 130, colorDim, false);
                // The two 30-long, ±8 strokes form an arrowhead at the lock centre whose strokes
                // spread toward the label side, so the direction flips with handing.
                if (labelXCoord > lockXCoord + 20)
                {
                    WriteR12Line(sb, "DIM", lockXCoord + 20, lockYCoord + 130, lockXCoord + 20 + 30, lockYCoord + 130 - 8, colorDim, false);
                    WriteR12Line(sb, "DIM", lockXCoord + 20, lockYCoord + 130, lockXCoord + 20 + 30, lockYCoord + 130 + 8, colorDim, false);
                }
                else
                {
                    WriteR12Line(sb, "DIM", lockXCoord + 20, lockYCoord + 130, lockXCoord + 20 - 30, lockYCoord + 130 - 8, colorDim, false);
                    WriteR12Line(sb, "DIM", lockXCoord + 20, lockYCoord + 130, lockXCoord + 20 - 30, lockYCoord + 130 + 8, colorDim, false);
                }

                // Lock C/L from bottom
                double lockCLVertX = x + w + 250;
                // This dimension runs from the frame bottom y, not the leaf bottom, to the lock
                // centre, and its text repeats that distance: 1010 in the example above.
                DrawR12VerticalDimension(sb, lockCLVertX, y, lockYCoord + 130, lockXCoord + 20, $"LOCK C/L {lockYCoord + 130 - y:F0}", colorDim, colorText);
            }

            // Bottom Labels
            WriteR12Text(sb, "TEXT", "DOOR ELEVATION", x + w * 0.35, y + h + 450, 45, colorText, 0, false);
            // The size caption uses the raw item Width and Height, not the clamped w and h that
            // the geometry uses.
            WriteR12Text(sb, "DIM", $"{item.Width:F0} x {item.Height:F0} mm", x + w * 0.3, y - 120, 35, colorText, 0, false);
            // An empty CoreInfill is shown as "CORE INFILL".
            WriteR12Text(sb, "TEXT", string.IsNullOrEmpty(item.CoreInfill) ? "CORE INFILL" : item.CoreInfill, x + w * 0.32, y + h * 0.18, 30, colorLeaf, 0, false);

            // ── Frame and leaf outer dimensions ──
            DrawR12HorizontalDimension(sb, x, x + w, y + h + 300, y + h, w.ToString("F0"), colorDim, colorText);
            // The frame width dimension is 300 above the frame and the leaf width dimension 150
            // above it. The vertical frame and leaf heights are placed 260 and 460 to the left of
            // the frame.
            DrawR12HorizontalDimension(sb, leafLeftX, leafLeftX + leafW, y + h + 150, y + h, leafW.ToString("F0"), colorDim, colorText);
            DrawR12VerticalDimension(sb, x - 260, y, y + h, x, h.ToString("F0"), colorDim, colorText);
            DrawR12VerticalDimension(sb, x - 460, leafBottomY, leafBottomY + leafH, x, leafH.ToString("F0"), colorDim, colorText);

            // ── PROJECTION VIEWS ──
            DrawR12VerticalProjection(sb, item, x + w + 850, y, h, stile, leafW, colorFrame, colorLeaf, colorDim, colorText);
            // The vertical projection is placed 850 to the right of the frame, and the horizontal
            // projection 1150 below it.
            DrawR12HorizontalProjection(sb, item, x, y - 1150, w, stile, colorFrame, colorLeaf, colorDim, colorText);
        }

        /// <summary>
        /// Lays out a 4200×2970 sheet with an inner border inset by 100 and a title block at the
        /// top left. A door elevation is fitted into a 1500×1800 area at (x+2100, y+600), and a
        /// hardware schedule box sits at the lower left. Every entity is passed colour -1. The
        /// address parameter is not used in this body.
        /// </summary>
        private static void DrawR12ShopSheet(
            StringBuilder sb, ShopDrawingItem item, string clientName, string projectName, string sdNo, string sdDate, string address,
            double x, double y, List<SdEntityWrapper> frontEnts)
        {
            // Paper sheet border and title block
            WriteR12Rect(sb, "SHEET", x, y, 4200, 2970, -1, false);
            WriteR12Rect(sb, "SHEET", x + 100, y + 100, 4000, 2770, -1, false);
            // An empty sdNo is shown as "D1".
            WriteR12Text(sb, "TITLE", "SHOP DRAWING - " + (string.IsNullOrEmpty(sdNo) ? "D1" : sdNo), x + 160, y + 2970 - 220, 55, -1, 0, false);
            WriteR12Text(sb, "TITLE", "PROJECT: " + projectName, x + 160, y + 2970 - 330, 35, -1, 0, false);
            WriteR12Text(sb, "TITLE", "CLIENT: " + clientName, x + 160, y + 2970 - 410, 35, -1, 0, false);
            WriteR12Text(sb, "TITLE", "DATE: " + sdDate, x + 3000, y + 2970 - 220, 35, -1, 0, false);

            // Scale and fit the door into the sheet's elevation viewport
            double viewX = x + 2100, viewY = y + 600; // Right-hand diagram viewport
            // When front entities are given, their combined bounding box is scaled uniformly to
            // fit 1500×1800; Math.Max(1, …) avoids dividing by a zero extent. For example, a
            // 1000×2200 box gives min(1.5, 0.818) = 0.818.
            if (frontEnts != null && frontEnts.Count > 0)
            {
                double minX, maxX, minY, maxY;
                GetBoundingBox(frontEnts.ConvertAll(w => w.Entity), out minX, out maxX, out minY, out maxY);
                double srcW = (maxX - minX);
                double srcH = (maxY - minY);
                double maxW = 1500.0;
                double maxH = 1800.0;
                double scale = Math.Min(maxW / Math.Max(1, srcW), maxH / Math.Max(1, srcH));

                foreach (var entWrapper in frontEnts)
                {
                    // Each clone is moved so the bounding box's lower-left corner lands on the
                    // viewport origin; points are moved and scaled, while circles and arcs have
                    // their centre moved and their radius scaled.
                    var ent = entWrapper.Entity.Clone();
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        for (int k = 0; k < ent.Points.Count; k++)
                        {
                            double nx = viewX + (ent.Points[k].X - minX) * scale;
                            double ny = viewY + (ent.Points[k].Y - minY) * scale;
                            ent.Points[k] = new Point(nx, ny);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        ent.CenterX = viewX + (ent.CenterX - minX) * scale;
                        ent.CenterY = viewY + (ent.CenterY - minY) * scale;
                        ent.Radius *= scale;
                    }
                    else if (ent.Type == "TEXT" || ent.Type == "MTEXT")
                    {
                        ent.CenterX = viewX + (ent.CenterX - minX) * scale;
                        ent.CenterY = viewY + (ent.CenterY - minY) * scale;
                        ent.TextHeight *= scale;
                    }
                    // The wrapper's PartType is passed along with the transformed entity.
                    WriteR12Entity(sb, ent, entWrapper.PartType, -1, false);
                }
                // The title is placed 100 above the scaled drawing, starting a quarter of its
                // width in.
                WriteR12Text(sb, "TITLE", "DOOR ELEVATION", viewX + srcW * scale * 0.25, viewY + srcH * scale + 100, 35, -1, 0, false);
            }
            else
            {
                // Without front entities, a simplified elevation is drawn from the item size with
                // the same 1500×1800 fit. For example, 900×2100 gives scale 0.857. The leaf is
                // inset by a scaled 50 on each side and shortened by a scaled 55, and the glass
                // uses fixed fractions of the scaled door.
                double availW = 1500.0, availH = 1800.0;
                double scale = Math.Min(availW / Math.Max(1, item.Width), availH / Math.Max(1, item.Height));
                double dW = item.Width * scale, dH = item.Height * scale;
                WriteR12Rect(sb, "FRAME", viewX, viewY, dW, dH, -1, false);
                WriteR12Rect(sb, "LEAF", viewX + 50 * scale, viewY + Math.Max(0, item.Undercut) * scale, dW - 100 * scale, dH - 55 * scale, -1, false);
                if (item.HasVision) WriteR12Rect(sb, "GLASS", viewX + dW * 0.25, viewY + dH * 0.32, dW * 0.5, dH * 0.35, -1, false);
                WriteR12Text(sb, "TITLE", "DOOR ELEVATION", viewX + dW * 0.25, viewY + dH + 100, 35, -1, 0, false);
            }

            // The size, leaf type and handing caption sits 100 below the viewport origin.
            WriteR12Text(sb, "TITLE", string.Format("{0:F0} x {1:F0} mm | {2} | {3}", item.Width, item.Height, item.LeafType, item.Handing), viewX, viewY - 100, 30, -1, 0, false);
            WriteR12Rect(sb, "SHEET", x + 180, y + 260, 1450, 850, -1, false);
            WriteR12Text(sb, "TITLE", "HARDWARE SCHEDULE", x + 250, y + 1010, 35, -1, 0, false);
            double yHw = y + 920;
            if (item.Hardware != null)
            {
                // At most the first 8 hardware entries are listed, 85 apart from y+920 downward; a
                // null list leaves the schedule empty.
                for (int i = 0; i < item.Hardware.Count && i < 8; i++)
                {
                    var hw = item.Hardware[i];
                    WriteR12Text(sb, "TEXT", $"{i + 1}. {hw.Model}  Qty: {hw.Quantity}  {hw.Brand}", x + 250, yHw - i * 85, 27, -1, 0, false);
                }
            }
            WriteR12Text(sb, "TEXT", "CORE: " + item.CoreInfill, x + 250, y + 430, 27, -1, 0, false);
            // The vision type is shown only when HasVision is set; otherwise "NONE".
            WriteR12Text(sb, "TEXT", "VISION: " + (item.HasVision ? item.VisionType : "NONE"), x + 250, y + 345, 27, -1, 0, false);
        }

        /// <summary>
        /// Passes null front entities, so the sheet always uses the simplified rectangle elevation.
        /// </summary>
        private static void DrawR12ShopSheetProcedural(
            StringBuilder sb, ShopDrawingItem item, string clientName, string projectName, string sdNo, string sdDate, string address,
            double x, double y)
        {
            DrawR12ShopSheet(sb, item, clientName, projectName, sdNo, sdDate, address, x, y, null);
        }
    }
}
