/*
 * Writes DXF entity records for door shop drawings into a StringBuilder and never writes section
 * or header records, only entities in call order. One family of writers (WriteR12*) emits bare R12
 * entities with an optional paper-space flag (group 67) and colour (group 62). WriteDxfLine and
 * WriteDxfRect add AcDbEntity/AcDbLine subclass markers and an owner handle (group 330). The
 * projection and dimension helpers draw model-space geometry from item sizes,
 * GenerateProceduralLayout builds a fixed paper-space sheet shifted by pageX, and
 * DrawPaperDoorElevation scales one item into a box and adds split line, vision panels and hinges.
 * A separate method writes a plain-text log beside the export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using SmartDoorManagementSystem.Models;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Draws a fixed 150-unit-wide frame section of the given height with a 45-wide leaf inside
        /// it, starting 95 from the frame's left edge so it ends 10 short of the right edge. The
        /// leaf bottom is raised by the undercut, with negatives clamped to 0, and its top stops
        /// one frame depth below the head. Example: height 2100, frame 50, undercut 10 gives a leaf
        /// from y+10 that is 2040 tall. colorDim and leafWidth are accepted but not read here.
        /// </summary>
        private static void DrawR12VerticalProjection(StringBuilder sb, ShopDrawingItem item, double x, double y, double height, double frame, double leafWidth,
            int colorFrame = 7, int colorLeaf = 7, int colorDim = 2, int colorText = 7)
        {
            // Frame rect
            WriteR12Rect(sb, "FRAME", x, y, 150, height, colorFrame);
            // Leaf rect (at the back, inset)
            WriteR12Rect(sb, "LEAF", x + 150 - 55, y + Math.Max(0, item.Undercut), 45, height - frame - Math.Max(0, item.Undercut), colorLeaf);
            // Centerline
            WriteR12Line(sb, "FRAME", x - 90, y + height - 70, x + 150 + 100, y + height - 70, colorFrame);
            // Label
            WriteR12Text(sb, "TEXT", "VERTICAL PROJECTION", x - 80, y + height + 130, 35, colorText);
            // Annotations
            WriteR12Text(sb, "TEXT", $"JAMB {(item.JambWidth > 0 ? item.JambWidth : 150):F0} mm", x + 180, y + height * 0.72, 28, colorFrame);
            // The annotation texts sit at fixed fractions of the height, so they stay in the same
            // order (jamb, frame, leaf, undercut from top down) for any door height.
            WriteR12Text(sb, "TEXT", "DOOR FRAME", x + 180, y + height * 0.55, 28, colorFrame);
            WriteR12Text(sb, "TEXT", "DOOR LEAF", x + 180, y + height * 0.40, 28, colorLeaf);
            // The undercut is printed as given, so a negative undercut shows a negative value even
            // though the leaf geometry above clamps it to zero.
            WriteR12Text(sb, "TEXT", $"UNDERCUT {(item.Undercut):F0}", x + 180, y + 80, 28, colorText);
        }

        /// <summary>
        /// Draws a plan section 150 deep across the full width, with a 45-deep leaf between the two
        /// jambs, 10 in from the back edge. The dimension spans the full outer width, but its label
        /// reports the clear opening: width 1100 with frame 50 reads "DOOR OPENING 1000".
        /// </summary>
        private static void DrawR12HorizontalProjection(StringBuilder sb, ShopDrawingItem item, double x, double y, double width, double frame,
            int colorFrame = 7, int colorLeaf = 7, int colorDim = 2, int colorText = 7)
        {
            // Frame rect
            WriteR12Rect(sb, "FRAME", x, y, width, 150, colorFrame);
            // Leaf rect
            WriteR12Rect(sb, "LEAF", x + frame, y + 150 - 55, width - 2 * frame, 45, colorLeaf);
            // Label
            WriteR12Text(sb, "TEXT", "HORIZONTAL PROJECTION", x + width * 0.25, y - 140, 35, colorText);
            // Door opening dimension
            DrawR12HorizontalDimension(sb, x, x + width, y - 280, y, $"DOOR OPENING {(width - 2 * frame):F0}", colorDim, colorText);
            // Annotations
            WriteR12Text(sb, "TEXT", "FRAME", x + 50, y + 150 + 80, 28, colorFrame);
            // Placing the leaf label at 45% of the width keeps it clear of the FRAME label at x+50
            // for normal widths, since both share the same y.
            WriteR12Text(sb, "TEXT", "LEAF", x + width * 0.45, y + 150 + 80, 28, colorLeaf);
        }

        /// <summary>
        /// Draws a linear dimension along y between x1 and x2, with extension lines reaching back
        /// toward the measured feature at y_base. The side (above or below the base) is chosen only
        /// by comparing y with y_base, and it sets the direction of the extension offsets and of
        /// the label. x1 and x2 may be given in either order.
        /// </summary>
        private static void DrawR12HorizontalDimension(StringBuilder sb, double x1, double x2, double y, double y_base, string label, int color = -1, int textColor = -1)
        {
            // The dimension line itself runs the full span at height y.
            WriteR12Line(sb, "DIM", x1, y, x2, y, color);
            // Extension lines start 15 units from the base so they do not touch the object being
            // dimensioned. Example: y = base - 280 gives dy = -15, so the line starts at base -
            // 15.
            double dy = (y > y_base ? 15 : -15);
            // Extension lines overshoot the dimension line by 30 on the far side. In the same
            // example they end at base - 310.
            double ey = (y > y_base ? 30 : -30);
            WriteR12Line(sb, "DIM", x1, y_base + dy, x1, y + ey, color);
            // Both extension lines use the same start and end heights, so they are always equal in
            // length.
            WriteR12Line(sb, "DIM", x2, y_base + dy, x2, y + ey, color);

            // Arrows at both ends of the dimension line
            double ax1 = Math.Min(x1, x2);
            // Using min and max makes the arrowheads point inward even when x2 is less than x1.
            double ax2 = Math.Max(x1, x2);
            // Each arrowhead is two 30-long strokes opening ±8 from the tip, drawn as plain lines
            // because R12 LINE entities carry no arrow style.
            WriteR12Line(sb, "DIM", ax1, y, ax1 + 30, y - 8, color);
            WriteR12Line(sb, "DIM", ax1, y, ax1 + 30, y + 8, color);
            WriteR12Line(sb, "DIM", ax2, y, ax2 - 30, y - 8, color);
            // The right-hand arrowhead mirrors the left one, with strokes running back toward the
            // centre.
            WriteR12Line(sb, "DIM", ax2, y, ax2 - 30, y + 8, color);

            // The label sits 30 beyond the dimension line on the side away from the base, the same
            // distance as the extension overshoot.
            double ty = y + (y > y_base ? 30 : -30);
            // Shifting left by 10 units per character roughly centres text of height 30 on the
            // span midpoint. Example: "DOOR OPENING 1000" is 17 characters, so it starts 170 left
            // of centre. When no text colour is given, the line colour is reused.
            WriteR12Text(sb, "DIM", label, (x1 + x2) / 2 - label.Length * 10, ty, 30, textColor >= 0 ? textColor : color);
        }

        /// <summary>
        /// The vertical counterpart of the horizontal dimension. The line runs along x from y1 to
        /// y2, extension lines reach back toward x_base, and the side is chosen by comparing x with
        /// x_base.
        /// </summary>
        private static void DrawR12VerticalDimension(StringBuilder sb, double x, double y1, double y2, double x_base, string label, int color = -1, int textColor = -1)
        {
            // The dimension line itself runs the full span at x.
            WriteR12Line(sb, "DIM", x, y1, x, y2, color);
            // Extension lines start 15 units from the base and overshoot the dimension line by 30,
            // with signs flipped when the dimension lies left of the base.
            double dx = (x > x_base ? 15 : -15);
            double ex = (x > x_base ? 30 : -30);
            WriteR12Line(sb, "DIM", x_base + dx, y1, x + ex, y1, color);
            // Both extension lines share the same start and end x, so they are always equal in
            // length.
            WriteR12Line(sb, "DIM", x_base + dx, y2, x + ex, y2, color);

            // Arrows at both ends
            double ay1 = Math.Min(y1, y2);
            // Min and max make the arrowheads point inward regardless of the order of y1 and y2.
            double ay2 = Math.Max(y1, y2);
            // Each arrowhead is two 30-long strokes opening ±8 from the tip along the line.
            WriteR12Line(sb, "DIM", x, ay1, x - 8, ay1 + 30, color);
            WriteR12Line(sb, "DIM", x, ay1, x + 8, ay1 + 30, color);
            WriteR12Line(sb, "DIM", x, ay2, x - 8, ay2 - 30, color);
            // The top arrowhead mirrors the bottom one, with strokes running back down toward the
            // centre.
            WriteR12Line(sb, "DIM", x, ay2, x + 8, ay2 - 30, color);

            // The label is offset 30 to the outer side and placed at the span midpoint.
            double lx = x + (x > x_base ? 30 : -30);
            // The text is rotated 90 degrees so it reads along the vertical line. Unlike the
            // horizontal case, no centring shift is applied, so the text starts at the midpoint.
            WriteR12Text(sb, "DIM", label, lx, (y1 + y2) / 2, 30, textColor >= 0 ? textColor : color, 90);
        }

        /// <summary>
        /// Emits one R12 LINE as group-code/value line pairs: 0 entity type, 8 layer, 62 colour,
        /// 10/20 start point, 11/21 end point.
        /// </summary>
        private static void WriteR12Line(StringBuilder sb, string layer, double x1, double y1, double x2, double y2, int color = -1, bool paperSpace = false)
        {
            // Group 0 must come first because it starts a new entity record; every writer below
            // begins this way.
            sb.AppendLine("0"); sb.AppendLine("LINE");
            // Group 67 = 1 places the entity in paper space. When it is omitted, the entity
            // belongs to model space.
            if (paperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("8"); sb.AppendLine(layer);
            // A negative colour omits group 62, leaving the entity's colour to its layer.
            if (color >= 0) { sb.AppendLine("62"); sb.AppendLine(color.ToString()); }
            // Coordinates are written with three decimals.
            sb.AppendLine("10"); sb.AppendLine(x1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(y1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("11"); sb.AppendLine(x2.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("21"); sb.AppendLine(y2.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds a rectangle as four separate LINE entities, anticlockwise from (x, y), rather
        /// than as a polyline. Every edge carries the same layer, colour and paper-space flag.
        /// </summary>
        private static void WriteR12Rect(StringBuilder sb, string layer, double x, double y, double width, double height, int color = -1, bool paperSpace = false)
        {
            // A negative width or height still gives a closed outline, just mirrored about (x, y).
            WriteR12Line(sb, layer, x, y, x + width, y, color, paperSpace);
            WriteR12Line(sb, layer, x + width, y, x + width, y + height, color, paperSpace);
            WriteR12Line(sb, layer, x + width, y + height, x, y + height, color, paperSpace);
            WriteR12Line(sb, layer, x, y + height, x, y, color, paperSpace);
        }

        /// <summary>
        /// Emits one R12 CIRCLE: centre in groups 10/20 and radius in group 40.
        /// </summary>
        private static void WriteR12Circle(StringBuilder sb, string layer, double cx, double cy, double r, int color = -1, bool paperSpace = false)
        {
            // No caller in this file draws a circle; the writer follows the same record layout as
            // the others.
            sb.AppendLine("0"); sb.AppendLine("CIRCLE");
            if (paperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("8"); sb.AppendLine(layer);
            if (color >= 0) { sb.AppendLine("62"); sb.AppendLine(color.ToString()); }
            sb.AppendLine("10"); sb.AppendLine(cx.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(cy.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("40"); sb.AppendLine(r.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Emits one R12 ARC. Groups 50 and 51 are the start and end angles in degrees, and per DXF
        /// the arc runs counter-clockwise from start to end.
        /// </summary>
        private static void WriteR12Arc(StringBuilder sb, string layer, double cx, double cy, double r, double startAngle, double endAngle, int color = -1, bool paperSpace = false)
        {
            sb.AppendLine("0"); sb.AppendLine("ARC");
            if (paperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("8"); sb.AppendLine(layer);
            if (color >= 0) { sb.AppendLine("62"); sb.AppendLine(color.ToString()); }
            sb.AppendLine("10"); sb.AppendLine(cx.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(cy.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("40"); sb.AppendLine(r.ToString("F3", CultureInfo.InvariantCulture));
            // Example: start 0 and end 90 sweep the quarter from east to north; start 90 and end
            // 180 sweep from north to west.
            sb.AppendLine("50"); sb.AppendLine(startAngle.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("51"); sb.AppendLine(endAngle.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Emits one R12 TEXT: insertion point in 10/20, height in 40, optional rotation in 50, and
        /// the string in group 1. No alignment groups are written, so text is left-aligned at its
        /// insertion point.
        /// </summary>
        private static void WriteR12Text(StringBuilder sb, string layer, string value, double x, double y, double height, int color = -1, double rotation = 0, bool paperSpace = false)
        {
            sb.AppendLine("0"); sb.AppendLine("TEXT");
            if (paperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
            sb.AppendLine("8"); sb.AppendLine(layer);
            if (color >= 0) { sb.AppendLine("62"); sb.AppendLine(color.ToString()); }
            sb.AppendLine("10"); sb.AppendLine(x.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20"); sb.AppendLine(y.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("40"); sb.AppendLine(height.ToString("F3", CultureInfo.InvariantCulture));
            // Rotation is written only when non-zero, which keeps horizontal text records short.
            if (rotation != 0) { sb.AppendLine("50"); sb.AppendLine(rotation.ToString("F3", CultureInfo.InvariantCulture)); }
            // A null value is written as an empty string rather than an empty line-less record, so
            // the group pair stays intact.
            sb.AppendLine("1"); sb.AppendLine(value ?? "");
        }

        /// <summary>
        /// Writes a diagnostic text file beside the export summarising the items and the layout
        /// numbers passed in by the caller. It does not read or check the DXF itself beyond
        /// counting entity names.
        /// </summary>
        private static void WriteCompatibilityDebugLog(string filePath, List<ShopDrawingItem> items, string dxfText, bool useTrainedLayout,
            int robustCount, double layoutMinX, double layoutMaxX, double layoutMinY, double layoutMaxY, double layoutScale, double offsetX, double offsetY)
        {
            // The log goes into the export's folder under a fixed name, so each export overwrites
            // the previous log in that folder.
            string debugFolder = Path.GetDirectoryName(filePath);
            string debugPath = Path.Combine(debugFolder, "ShopDrawing_DXF_Debug.log");
            // append is false, so the file is truncated and rewritten on every call.
            using (StreamWriter sw = new StreamWriter(debugPath, false))
            {
                sw.WriteLine("SHOP DRAWING DXF EXPORT DEBUG LOG");
                sw.WriteLine("Generated: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sw.WriteLine("DXF: " + filePath);
                sw.WriteLine("Format: AC1009 strict compatibility (no custom layout/object graph)");
                sw.WriteLine("Items: " + items.Count);
                // Counts LINE and TEXT occurrences in the finished DXF text through
                // CountDxfEntities.
                sw.WriteLine("Entity counts: LINE=" + CountDxfEntities(dxfText, "LINE") + ", TEXT=" + CountDxfEntities(dxfText, "TEXT"));
                sw.WriteLine($"Layout settings: useTrainedLayout={useTrainedLayout}, robustEntitiesCount={robustCount}");
                sw.WriteLine($"Layout Bounding Box: MinX={layoutMinX:F3}, MaxX={layoutMaxX:F3}, MinY={layoutMinY:F3}, MaxY={layoutMaxY:F3}");
                sw.WriteLine($"Layout Scale Factor: {layoutScale:F6}");
                sw.WriteLine($"Layout Centering Offset: X={offsetX:F3}, Y={offsetY:F3}");
                // Writes one line per item with its width and height without decimals, leaf type,
                // handing and hardware count. A null hardware list is logged as 0.
                for (int i = 0; i < items.Count; i++)
                {
                    sw.WriteLine(string.Format("Item {0}: {1:F0}x{2:F0}, {3}, {4}, hardware={5}",
                        items[i].ItemNo,
                        items[i].Width,
                        items[i].Height,
                        items[i].LeafType,
                        items[i].Handing,
                        items[i].Hardware == null ? 0 : items[i].Hardware.Count));
                }
            }
        }

        /// <summary>
        /// Builds one complete paper-space sheet in fixed positions: double border, title block,
        /// handing chart, hardware list, door schedule and three construction details. Every x is
        /// offset by pageX, while y is measured from the sheet bottom. All entities use colour 250
        /// and the paper-space flag.
        /// </summary>
        private static void GenerateProceduralLayout(StringBuilder dxf, ShopDrawingItem item, double pageX, string clientName, string projectName, string sdDate, string address, double paperWidth, double paperHeight)
        {
            // Only the borders and the title-block x depend on the paper size. Every other block
            // uses fixed coordinates, and the detail boxes reach y = 285, so they fit inside the
            // inner border only when paperH - 7 ≥ 285 (paperH ≥ 292).
            double paperW = paperWidth;
            double paperH = paperHeight;
            // All sheet entities share this colour instead of taking their layer colour.
            int borderCol = 250;

            // --- 1. Sheet Border & Outer Frame ---
            WriteR12Rect(dxf, "BORDER", pageX + 5, 5, paperW - 10, paperH - 10, borderCol, true);
            // The outer and inner borders are inset 5 and 7 from the sheet edge. Later blocks
            // align to the inner border at 7.
            WriteR12Rect(dxf, "BORDER", pageX + 7, 7, paperW - 14, paperH - 14, borderCol, true);

            // --- 2. Engineering Title Block (Bottom Right) ---
            double tbX = pageX + paperW - 180;
            // tbX = paperW - 180 and tbW = 173 make the title block's right edge land on the inner
            // border at paperW - 7.
            double tbY = 7;
            double tbW = 173;
            double tbH = 40;
            WriteR12Rect(dxf, "TITLE_BLOCK", tbX, tbY, tbW, tbH, borderCol, true);
            // A horizontal rule at 25 splits a full-width project row on top from three cells
            // below, divided at 80 and 130.
            WriteR12Line(dxf, "TITLE_BLOCK", tbX, tbY + 25, tbX + tbW, tbY + 25, borderCol, true);
            WriteR12Line(dxf, "TITLE_BLOCK", tbX + 80, tbY, tbX + 80, tbY + 25, borderCol, true);
            WriteR12Line(dxf, "TITLE_BLOCK", tbX + 130, tbY, tbX + 130, tbY + 25, borderCol, true);

            // Project and client names are concatenated as passed; a null name leaves just the
            // label.
            WriteR12Text(dxf, "TITLE_BLOCK", "PROJECT: " + projectName, tbX + 5, tbY + 29, 3, borderCol, 0, true);
            WriteR12Text(dxf, "TITLE_BLOCK", "CLIENT: " + clientName, tbX + 5, tbY + 18, 2.5, borderCol, 0, true);
            WriteR12Text(dxf, "TITLE_BLOCK", "TITLE: SHOP DRAWING", tbX + 5, tbY + 10, 2.5, borderCol, 0, true);

            WriteR12Text(dxf, "TITLE_BLOCK", "DATE: " + sdDate, tbX + 85, tbY + 18, 2.5, borderCol, 0, true);
            // The drawing number is "D" plus the item number, the same mark used in the door
            // schedule below.
            WriteR12Text(dxf, "TITLE_BLOCK", "DRG NO: D" + item.ItemNo, tbX + 85, tbY + 10, 2.5, borderCol, 0, true);

            WriteR12Text(dxf, "TITLE_BLOCK", "SCALE: AS SHOWN", tbX + 135, tbY + 18, 2.5, borderCol, 0, true);
            WriteR12Text(dxf, "TITLE_BLOCK", "REV: 0", tbX + 135, tbY + 10, 2.5, borderCol, 0, true);

            // --- 3. Handing Chart (Bottom Left) ---
            double hcX = pageX + 7;
            // The handing chart sits in the bottom-left corner on the inner border, 220 × 32.
            double hcY = 7;
            double hcW = 220;
            double hcH = 32;
            WriteR12Rect(dxf, "HANDING_CHART", hcX, hcY, hcW, hcH, borderCol, true);
            // The top 8 units form a header strip. The column dividers below stop under it.
            WriteR12Line(dxf, "HANDING_CHART", hcX, hcY + hcH - 8, hcX + hcW, hcY + hcH - 8, borderCol, true);
            WriteR12Text(dxf, "HANDING_CHART", "DOOR HANDING CHART ( ASTM )", hcX + 5, hcY + hcH - 6, 2.5, borderCol, 0, true);
            
            // Eight equal columns of 220/8 = 27.5 units, one per handing code in titles.
            double colW = hcW / 8.0;
            string[] titles = { "RH", "LH", "RHR", "LHR", "RH-A", "LH-A", "RHR-A", "LHR-A" };

            // Column 0 has no divider because the chart outline already forms its left edge.
            for (int i = 0; i < 8; i++)
            {
                double colX = hcX + (i * colW);
                if (i > 0) WriteR12Line(dxf, "HANDING_CHART", colX, hcY, colX, hcY + hcH - 8, borderCol, true);
                
                // The code label sits at the bottom-left of each column, 2 units in.
                WriteR12Text(dxf, "HANDING_CHART", titles[i], colX + 2, hcY + 2, 2.0, borderCol, 0, true);

                // Schematic plan door leaf diagram representing standard ASTM Handing symbol
                double centerX = colX + (colW / 2.0);
                // The hinge line sits 14 above the chart bottom, leaving room for the label under
                // the symbol.
                double hingeBaseY = hcY + 14;

                // Draw basic schematic door symbol: Wall (line) + Door leaf (90-degree arc) + swing lines
                WriteR12Line(dxf, "HANDING_CHART", centerX - 5, hingeBaseY, centerX + 5, hingeBaseY, borderCol, true); // door panel closed state
                // Even columns (RH, RHR, RH-A, RHR-A) put the hinge on the left end of the 10-unit
                // closed leaf. Odd columns put it on the right end. The chart does not otherwise
                // vary by code.
                if (i % 2 == 0)
                {
                    // Right handing door leaf
                    WriteR12Line(dxf, "HANDING_CHART", centerX - 5, hingeBaseY, centerX - 5, hingeBaseY + 8, borderCol, true);
                    // The 8-unit open leaf and the 0–90° arc share the hinge point, so the arc
                    // sweeps from the closed-leaf direction up to the open leaf.
                    WriteR12Arc(dxf, "HANDING_CHART", centerX - 5, hingeBaseY, 8, 0, 90, borderCol, true); // swing arc
                }
                else
                {
                    // Left handing door leaf
                    WriteR12Line(dxf, "HANDING_CHART", centerX + 5, hingeBaseY, centerX + 5, hingeBaseY + 8, borderCol, true);
                    // A 90–180° arc around the right end mirrors the even case.
                    WriteR12Arc(dxf, "HANDING_CHART", centerX + 5, hingeBaseY, 8, 90, 180, borderCol, true); // swing arc
                }
            }

            // --- 4. Hardware Schedule Table ---
            double hwX = pageX + 7;
            // The hardware table starts at y = 42, just above the handing chart's top at 7 + 32 =
            // 39.
            double hwY = 42;
            double hwW = 220;
            double hwH = 43;
            WriteR12Rect(dxf, "HARDWARE_TABLE", hwX, hwY, hwW, hwH, borderCol, true);
            WriteR12Line(dxf, "HARDWARE_TABLE", hwX, hwY + hwH - 8, hwX + hwW, hwY + hwH - 8, borderCol, true);
            WriteR12Text(dxf, "HARDWARE_TABLE", "HARDWARE SET LIST", hwX + 5, hwY + hwH - 6, 2.5, borderCol, 0, true);

            // Rows are 7 tall, counted down from the header rule.
            double rowH = 7.0;
            // The rows are fixed text; item.Hardware is not read in this method.
            string[] items_hw = {
                "1. Butt Hinges: SS 304 Hinge HW-01 (4 Nos)",
                "2. Lockset: Mortise Lockset HW-05 (1 Set)",
                "3. Closer: Overhead Door Closer HW-07 (1 No)",
                "4. Kickplate: Stainless Steel Kickplate 1.2mm (2 Nos)"
            };

            for (int r = 0; r < items_hw.Length; r++)
            {
                // Row r's bottom rule is at header bottom - (r+1)·7. Example: r = 0 gives 42 + 43
                // - 8 - 7 = 70, and r = 3 gives 49.
                double rY = hwY + hwH - 8 - ((r + 1) * rowH);
                // Rows whose rule would fall below the table bottom are skipped, so a longer list
                // is cut off rather than drawn outside the box. All four rows fit as listed.
                if (rY >= hwY)
                {
                    WriteR12Line(dxf, "HARDWARE_TABLE", hwX, rY, hwX + hwW, rY, borderCol, true);
                    // Text sits 2 above its row's rule.
                    WriteR12Text(dxf, "HARDWARE_TABLE", items_hw[r], hwX + 5, rY + 2, 2.0, borderCol, 0, true);
                }
            }

            // --- 5. Part / Schedule Table ---
            double stX = pageX + 7;
            // The schedule table starts at 88, above the hardware table's top at 42 + 43 = 85.
            double stY = 88;
            double stW = 220;
            double stH = 42;
            WriteR12Rect(dxf, "SCHEDULE_TABLE", stX, stY, stW, stH, borderCol, true);
            WriteR12Line(dxf, "SCHEDULE_TABLE", stX, stY + stH - 8, stX + stW, stY + stH - 8, borderCol, true);
            WriteR12Text(dxf, "SCHEDULE_TABLE", "DOOR SCHEDULE", stX + 5, stY + stH - 6, 2.5, borderCol, 0, true);

            // Table column lines
            WriteR12Line(dxf, "SCHEDULE_TABLE", stX + 55, stY, stX + 55, stY + stH - 8, borderCol, true);
            WriteR12Line(dxf, "SCHEDULE_TABLE", stX + 110, stY, stX + 110, stY + stH - 8, borderCol, true);
            WriteR12Line(dxf, "SCHEDULE_TABLE", stX + 165, stY, stX + 165, stY + stH - 8, borderCol, true);

            // Two rows of values, at 24 and 10 above the table bottom, fill the space under the
            // 8-unit header.
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Mark: D" + item.ItemNo, stX + 5, stY + 24, 2.2, borderCol, 0, true);
            // Width and height are concatenated with default number formatting, unlike the
            // fixed-decimal values elsewhere.
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Width: " + item.Width + " mm", stX + 60, stY + 24, 2.2, borderCol, 0, true);
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Height: " + item.Height + " mm", stX + 115, stY + 24, 2.2, borderCol, 0, true);
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Handing: " + item.Handing, stX + 170, stY + 24, 2.2, borderCol, 0, true);

            WriteR12Text(dxf, "SCHEDULE_TABLE", "Type: " + item.LeafType, stX + 5, stY + 10, 2.2, borderCol, 0, true);
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Infill: " + item.CoreInfill, stX + 60, stY + 10, 2.2, borderCol, 0, true);
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Frame: GI Steel", stX + 115, stY + 10, 2.2, borderCol, 0, true);
            // The glass text depends only on HasVision; the thickness shown in the glass detail
            // below comes from VisionGlassThk.
            WriteR12Text(dxf, "SCHEDULE_TABLE", "Glass: " + (item.HasVision ? "5mm Clear" : "None"), stX + 170, stY + 10, 2.2, borderCol, 0, true);

            // --- 6. Detail Sheet 1 (Frame Profile & Wall Connection) ---
            double d1X = pageX + 7;
            // Detail 1 fills the left column from 133 up to 285, above the schedule's top at 130.
            double d1Y = 133;
            double d1W = 105;
            double d1H = 152;
            WriteR12Rect(dxf, "FRAME_DETAIL", d1X, d1Y, d1W, d1H, borderCol, true);
            WriteR12Text(dxf, "FRAME_DETAIL", "DOOR FRAME DETAIL", d1X + 5, d1Y + d1H - 8, 2.5, borderCol, 0, true);
            
            // Wall schematic (rect representing RC Wall)
            WriteR12Rect(dxf, "FRAME_DETAIL", d1X + 15, d1Y + 15, 20, 110, borderCol, true);
            // Hatching for wall
            for (double hy = 20; hy < 120; hy += 10)
            {
                // Diagonal hatch strokes rise 5 over the 20-wide wall every 10 units, for hy = 20
                // through 110, so every stroke stays inside the wall rectangle (15 to 125).
                WriteR12Line(dxf, "FRAME_DETAIL", d1X + 15, d1Y + hy, d1X + 35, d1Y + hy + 5, borderCol, true);
            }
            
            // Frame schematic around wall
            WriteR12Rect(dxf, "FRAME_DETAIL", d1X + 35, d1Y + 55, 30, 15, borderCol, true);
            // The frame box and its centre line sit against the wall's right face at x + 35.
            WriteR12Line(dxf, "FRAME_DETAIL", d1X + 35, d1Y + 62.5, d1X + 65, d1Y + 62.5, borderCol, true); // frame centerline
            // These three lines form an open bracket from the wall face out to x + 75, enclosing
            // the frame box.
            WriteR12Line(dxf, "FRAME_DETAIL", d1X + 35, d1Y + 35, d1X + 75, d1Y + 35, borderCol, true); // layout jamb
            WriteR12Line(dxf, "FRAME_DETAIL", d1X + 75, d1Y + 35, d1X + 75, d1Y + 90, borderCol, true);
            WriteR12Line(dxf, "FRAME_DETAIL", d1X + 75, d1Y + 90, d1X + 35, d1Y + 90, borderCol, true);

            // The labels are fixed text; no item values appear in this detail.
            WriteR12Text(dxf, "FRAME_DETAIL", "R.C. Wall by Others", d1X + 12, d1Y + 130, 2.0, borderCol, 0, true);
            WriteR12Text(dxf, "FRAME_DETAIL", "GI Steel Frame 1.2mm", d1X + 38, d1Y + 110, 2.0, borderCol, 0, true);

            // Detail 2: Glass Fixing Detail
            double d2X = pageX + 115;
            // Detail 2 sits right of detail 1 (115 = 7 + 105 + 3), and its top at 205 leaves a gap
            // below detail 3 at 208.
            double d2Y = 133;
            double d2W = 112;
            double d2H = 72;
            WriteR12Rect(dxf, "GLASS_DETAIL", d2X, d2Y, d2W, d2H, borderCol, true);
            WriteR12Text(dxf, "GLASS_DETAIL", "GLASS FIXING DETAILS", d2X + 5, d2Y + d2H - 8, 2.5, borderCol, 0, true);

            // Vision glass pane representation
            WriteR12Rect(dxf, "GLASS_DETAIL", d2X + 50, d2Y + 10, 8, 48, borderCol, true); // Glass vertical pane
            // Glazing gaskets
            WriteR12Rect(dxf, "GLASS_DETAIL", d2X + 40, d2Y + 18, 10, 32, borderCol, true); // left gasket
            // The two gaskets flank the 8-wide pane at x + 50, each 10 wide and 32 tall, centred
            // on the pane's height.
            WriteR12Rect(dxf, "GLASS_DETAIL", d2X + 58, d2Y + 18, 10, 32, borderCol, true); // right gasket

            // A non-positive thickness falls back to 5 mm.
            double gThkVal = (item.VisionGlassThk > 0) ? item.VisionGlassThk : 5.0;
            // The "0.#" format drops a trailing zero. Example: 6 shows as "6mm" and 6.38 as
            // "6.4mm".
            WriteR12Text(dxf, "GLASS_DETAIL", string.Format("{0:0.#}mm Toughened Glass", gThkVal), d2X + 5, d2Y + 5, 2.0, borderCol, 0, true);

            // Detail 3: Frame Profile
            double d3X = pageX + 115;
            // Detail 3 is 77 tall from 208, so its top at 285 lines up with detail 1's top.
            double d3Y = 208;
            double d3W = 112;
            double d3H = 77;
            WriteR12Rect(dxf, "FRAME_PROFILE", d3X, d3Y, d3W, d3H, borderCol, true);
            WriteR12Text(dxf, "FRAME_PROFILE", "FRAME PROFILE", d3X + 5, d3Y + d3H - 8, 2.5, borderCol, 0, true);

            // Side of GI frame
            WriteR12Line(dxf, "FRAME_PROFILE", d3X + 20, d3Y + 15, d3X + 20, d3Y + 60, borderCol, true);
            WriteR12Line(dxf, "FRAME_PROFILE", d3X + 20, d3Y + 60, d3X + 50, d3Y + 60, borderCol, true);
            WriteR12Line(dxf, "FRAME_PROFILE", d3X + 50, d3Y + 60, d3X + 50, d3Y + 45, borderCol, true);
            WriteR12Line(dxf, "FRAME_PROFILE", d3X + 50, d3Y + 45, d3X + 90, d3Y + 45, borderCol, true);
            WriteR12Line(dxf, "FRAME_PROFILE", d3X + 90, d3Y + 45, d3X + 90, d3Y + 15, borderCol, true);

            // The jamb and rebate values are fixed text, independent of item.JambWidth.
            WriteR12Text(dxf, "FRAME_PROFILE", "Jamb: 100 mm", d3X + 25, d3Y + 30, 2.0, borderCol, 0, true);
            WriteR12Text(dxf, "FRAME_PROFILE", "Rebate: 45 mm", d3X + 25, d3Y + 20, 2.0, borderCol, 0, true);
        }

        /// <summary>
        /// Draws one vision-panel rectangle inside a leaf already scaled to the sheet.
        /// glassPanelHeight is in item units, and its scaled value places the panel's centre above
        /// the leaf bottom.
        /// </summary>
        private static void DrawPaperVisionPanel(StringBuilder sb, ShopDrawingItem item, double leafLeft, double leafBottom, double leafWidth, double leafHeight, double scale, double glassPanelHeight, string paperRecordHandle)
        {
            // Width is the scaled VisW, at least 8 sheet units and at most 70% of the leaf.
            // Example: VisW 300 at scale 0.05 gives 15, while a leaf 20 wide caps it at 14.
            double visW = Math.Min(leafWidth * 0.70, Math.Max(8, item.VisW * scale));
            // Height is the scaled VisH, at least 12 and at most 55% of the leaf height.
            double visH = Math.Min(leafHeight * 0.55, Math.Max(12, item.VisH * scale));
            // Centred horizontally in the given leaf.
            double visX = leafLeft + (leafWidth - visW) / 2.0;
            // Example: glassPanelHeight 1400 at scale 0.05 is 70, so a 30-tall panel starts at
            // leafBottom + 55. A panel placed near the leaf top can extend past it, since no upper
            // clamp is applied.
            double visY = leafBottom + (glassPanelHeight * scale) - (visH / 2.0);
            WriteDxfRect(sb, "Leaf", visX, visY, visW, visH, true, paperRecordHandle);
            // A vision type containing "Frame" (any case) adds a second outline 1.5 outside the
            // glass on every side.
            if (!string.IsNullOrEmpty(item.VisionType) && item.VisionType.IndexOf("Frame", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                WriteDxfRect(sb, "Leaf", visX - 1.5, visY - 1.5, visW + 3, visH + 3, true, paperRecordHandle);
            }
        }

        /// <summary>
        /// Scales one item to fit inside availableWidth × availableHeight, keeping its aspect
        /// ratio, and draws frame, leaf, optional split, vision panels, hinges and two captions in
        /// paper space. actW_unscaled and inactW_unscaled are the leaf widths in item units;
        /// activeLeft says which one is on the left.
        /// </summary>
        private static void DrawPaperDoorElevation(StringBuilder sb, ShopDrawingItem item, double x, double y, double availableWidth, double availableHeight, string paperRecordHandle,
            double actW_unscaled, double inactW_unscaled, bool activeLeft)
        {
            // Sizes below 1 are raised to 1 so the scale division never divides by zero.
            double totalWidth = Math.Max(1, item.Width);
            double totalHeight = Math.Max(1, item.Height);
            // The smaller ratio wins so the whole door fits. Example: box 100 × 200 with door 1000
            // × 2100 gives min(0.1, 0.0952) = 0.0952 and a 95.2 × 200 drawing.
            double scale = Math.Min(availableWidth / totalWidth, availableHeight / totalHeight);
            double sheetWidth = totalWidth * scale;
            double sheetHeight = totalHeight * scale;
            // The drawing is centred horizontally in the box but sits on its bottom edge.
            double frameX = x + (availableWidth - sheetWidth) / 2.0;
            double frameY = y;
            // A 50-unit frame is scaled but kept at least 2 sheet units thick, so it stays visible
            // on small scales.
            double frameThickness = Math.Max(2, 50 * scale);
            double leafX = frameX + frameThickness;
            // The undercut is scaled and kept at least 1 unit, even when the undercut is zero or
            // negative.
            double leafY = frameY + Math.Max(1, item.Undercut * scale);
            double leafWidth = sheetWidth - (2 * frameThickness);
            // The leaf height subtracts only the head frame and the undercut, because the leaf
            // runs down to the undercut gap.
            double leafHeight = sheetHeight - frameThickness - Math.Max(1, item.Undercut * scale);

            WriteDxfRect(sb, "Frm", frameX, frameY, sheetWidth, sheetHeight, true, paperRecordHandle);
            WriteDxfRect(sb, "Leaf", leafX, leafY, leafWidth, leafHeight, true, paperRecordHandle);

            // Leaf types containing "DOUBLE" or "HALF" in any case are treated as two leaves.
            bool isDoubleLeaf = !string.IsNullOrEmpty(item.LeafType) && (item.LeafType.IndexOf("DOUBLE", StringComparison.OrdinalIgnoreCase) >= 0 || item.LeafType.IndexOf("HALF", StringComparison.OrdinalIgnoreCase) >= 0);
            if (isDoubleLeaf)
            {
                // The split position comes from the given leaf widths, not from the drawn leaf
                // width. If the two widths do not add up to leafWidth / scale, the split still
                // lands at the left leaf's scaled width.
                double actWidthPx = actW_unscaled * scale;
                double inactWidthPx = inactW_unscaled * scale;
                // The split line sits after whichever leaf is on the left: the active leaf when
                // activeLeft, otherwise the inactive one.
                double cornerX = activeLeft ? (leafX + actWidthPx) : (leafX + inactWidthPx);
                WriteDxfLine(sb, "Leaf", cornerX, leafY, cornerX, leafY + leafHeight, true, paperRecordHandle);
            }

            // The panel height and margins below are item-unit defaults, replaced by positive
            // values from the user's design_logic.json under the application data folder.
            if (item.HasVision)
            {
                // Load settings for Vision Panel height and margins
                double visPanelH = 1400.0;
                double marginTop = 150.0;
                double marginBottom = 150.0;
                double marginSides = 150.0;
                // Any read or parse failure leaves the defaults in place, and a missing file is
                // treated the same way.
                try
                {
                    string sdFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string sdPath = System.IO.Path.Combine(sdFolder, "SmartDoorManagement");
                    string sdFilePath = System.IO.Path.Combine(sdPath, "design_logic.json");
                    if (System.IO.File.Exists(sdFilePath))
                    {
                        string sdJson = System.IO.File.ReadAllText(sdFilePath);
                        var sdSettings = JsonConvert.DeserializeObject<SdDesignLogicSettings>(sdJson);
                        if (sdSettings != null)
                        {
                            // Only positive settings override the defaults, so zero or negative
                            // entries in the file are ignored.
                            if (sdSettings.GlassPanelHeight > 0) visPanelH = sdSettings.GlassPanelHeight;
                            if (sdSettings.GlassMinMarginTop > 0) marginTop = sdSettings.GlassMinMarginTop;
                            if (sdSettings.GlassMinMarginBottom > 0) marginBottom = sdSettings.GlassMinMarginBottom;
                            if (sdSettings.GlassMinMarginSides > 0) marginSides = sdSettings.GlassMinMarginSides;
                        }
                    }
                }
                catch { }

                // Vision sizes under 100 are raised to 100 for the clearance check.
                // DrawPaperVisionPanel still reads item.VisW and item.VisH directly.
                double visW = Math.Max(100, item.VisW);
                double visH = Math.Max(100, item.VisH);

                // For a single leaf, panel 1 spans the whole drawn leaf and panel 2 is unused.
                double p1LeafW = leafWidth;
                double p1X = leafX;
                double p2LeafW = 0;
                double p2X = 0;

                // For two leaves, panel 1 always goes in the active leaf and panel 2 in the
                // inactive one, positioned by activeLeft.
                if (isDoubleLeaf)
                {
                    double actLeafW = actW_unscaled * scale;
                    double inactLeafW = inactW_unscaled * scale;
                    // Active on the left: the active leaf starts at leafX and the inactive leaf
                    // follows it.
                    if (activeLeft)
                    {
                        p1LeafW = actLeafW;
                        p1X = leafX;
                        p2LeafW = inactLeafW;
                        p2X = leafX + actLeafW;
                    }
                    else
                    {
                        // Active on the right: the inactive leaf takes leafX and the active leaf
                        // starts after it.
                        p2LeafW = inactLeafW;
                        p2X = leafX;
                        p1LeafW = actLeafW;
                        p1X = leafX + inactLeafW;
                    }
                }

                // CheckGlassClearance receives each panel's height by ref, so the two panels can
                // be placed at different heights.
                double shownHeight = visPanelH;
                double shownHeight2 = visPanelH;
                // The clear leaf height passed in is the item height minus a fixed 50 and the
                // undercut. Panel 1 is checked against the active leaf width even for a single
                // leaf.
                bool panel1Exists = CheckGlassClearance(actW_unscaled, item.Height - 50 - item.Undercut, visW, visH, ref shownHeight, marginTop, marginBottom, marginSides);
                // A second panel is considered only for two leaves with VisionQty "Double" in any
                // case. The && chain skips the clearance check otherwise.
                bool panel2Exists = isDoubleLeaf && string.Equals(item.VisionQty, "Double", StringComparison.OrdinalIgnoreCase) && CheckGlassClearance(inactW_unscaled, item.Height - 50 - item.Undercut, visW, visH, ref shownHeight2, marginTop, marginBottom, marginSides);

                if (panel1Exists)
                {
                    // The height returned by the clearance check positions the panel.
                    DrawPaperVisionPanel(sb, item, p1X, leafY, p1LeafW, leafHeight, scale, shownHeight, paperRecordHandle);
                }
                // A panel that fails its clearance check is not drawn, so a door may show one
                // panel or none.
                if (panel2Exists)
                {
                    DrawPaperVisionPanel(sb, item, p2X, leafY, p2LeafW, leafHeight, scale, shownHeight2, paperRecordHandle);
                }
            }

            if (item.Hardware != null)
            {
                // The first hardware entry whose category contains "hinge" in any case supplies
                // the count. Other hinge entries are not added in.
                ShopDrawingHardware hinge = item.Hardware.Find(h => !string.IsNullOrEmpty(h.Category) && h.Category.IndexOf("hinge", StringComparison.OrdinalIgnoreCase) >= 0);
                // Two leaves halve the count, with integer division, because each leaf gets its
                // own set, and the result is kept at least 1. Example: 7 hinges on a double door
                // gives 3 per leaf; 1 hinge gives 1. No hinge entry gives 0.
                int hingeQty = hinge != null ? Math.Max(1, isDoubleLeaf ? hinge.Quantity / 2 : hinge.Quantity) : 0;
                // Handing beginning with "R" in any case puts single-leaf hinges on the right
                // edge; everything else, including empty, uses the left.
                bool rightHanding = !string.IsNullOrEmpty(item.Handing) && item.Handing.StartsWith("R", StringComparison.OrdinalIgnoreCase);
                // Hinges are drawn only when a hinge entry was found.
                if (hingeQty > 0)
                {
                    // Load dynamic Hinge spacing settings
                    SdDesignLogicSettings dSettings = LoadSdDesignLogicSettings();

                    // The following values are back in item units: wPanel is the leaf height
                    // unscaled, t is the undercut, and dTop is the gap from the leaf top to the
                    // frame top.
                    double h = totalHeight;
                    double wPanel = leafHeight / scale;
                    double t = item.Undercut;
                    double dTop = h - (t + wPanel);
                    // The bottom gap is the raw undercut here, while the drawn leaf used the
                    // clamped, scaled undercut.
                    double dBottom = t;

                    // The settings offsets are measured from the frame top and bottom. Subtracting
                    // the gaps converts them to positions on the leaf. Example: top offset 250
                    // with a 50 head gap gives 200 down from the leaf top.
                    double ptTop = dSettings.HingeTopOffset - dTop;
                    double ptBottom = dSettings.HingeBottomOffset - dBottom;

                    // The returned positions are added to leafY after scaling, so they are read as
                    // distances up from the leaf bottom in item units.
                    List<double> hpts = GetHingeYCoordinates(leafHeight / scale, ptTop, ptBottom, dSettings.HingeTopSecondOffset, hingeQty);
                    foreach (double hpt in hpts)
                    {
                        double hingeY = leafY + (hpt * scale);
                        // With two leaves, each hinge is drawn on both outer edges, and the centre
                        // split gets none.
                        if (isDoubleLeaf)
                        {
                            // Each hinge mark is 2 × 6 sheet units, centred on the leaf edge and
                            // on the hinge height.
                            WriteDxfRect(sb, "H-Ware", leafX - 1, hingeY - 3, 2, 6, true, paperRecordHandle);
                            WriteDxfRect(sb, "H-Ware", leafX + leafWidth - 1, hingeY - 3, 2, 6, true, paperRecordHandle);
                        }
                        else
                        {
                            // For a single leaf, the handing chooses which edge carries the hinge
                            // marks.
                            double hingeX = rightHanding ? (leafX + leafWidth - 1) : (leafX - 1);
                            WriteDxfRect(sb, "H-Ware", hingeX, hingeY - 3, 2, 6, true, paperRecordHandle);
                        }
                    }
                }
            }

            // The captions are centred above and below the scaled frame, using the "C"
            // justification and the Standard style.
            WriteDxfText(sb, "Title_Block", "DOOR ELEVATION", frameX + sheetWidth / 2.0, frameY + sheetHeight + 5, 3, "Standard", "C", true, paperRecordHandle);
            // The size caption prints the unclamped item width and height without decimals.
            WriteDxfText(sb, "CNC_DIM", $"{item.Width:F0} x {item.Height:F0} mm", frameX + sheetWidth / 2.0, frameY - 5, 2.5, "Standard", "C", true, paperRecordHandle);
        }

        /// <summary>
        /// Writes a LINE with subclass markers (100 AcDbEntity, then 100 AcDbLine) and an owner
        /// handle in group 330, which the R12 writers omit. The handle should name the block record
        /// that owns the entity; it is written as given.
        /// </summary>
        private static void WriteDxfLine(StringBuilder sb, string layer, double x1, double y1, double x2, double y2, bool isPaperSpace, string blockRecordHandle)
        {
            // Group 0 starts the entity record, as in the R12 writers.
            sb.AppendLine("0");
            sb.AppendLine("LINE");
            sb.AppendLine("100");
            sb.AppendLine("AcDbEntity");
            sb.AppendLine("8");
            sb.AppendLine(layer);
            // The paper-space flag sits after the layer and before the owner handle.
            if (isPaperSpace)
            {
                sb.AppendLine("67");
                sb.AppendLine("1");
            }
            // The owner handle is written even when null or empty, so a value is expected from the
            // caller.
            sb.AppendLine("330");
            sb.AppendLine(blockRecordHandle);
            // The AcDbLine marker must come before the point groups it introduces.
            sb.AppendLine("100");
            sb.AppendLine("AcDbLine");
            // The start point is in groups 10/20 and the end point in 11/21, written with three
            // decimals as in the R12 writers.
            sb.AppendLine("10");
            sb.AppendLine(x1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20");
            sb.AppendLine(y1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("11");
            sb.AppendLine(x2.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("21");
            sb.AppendLine(y2.ToString("F3", CultureInfo.InvariantCulture));
        }
    }
}
