/*
 * Writes drawing entities as DXF group-code and value line pairs into a StringBuilder, and
 * rewrites viewport records so the view is centred and zoomed on a chosen point and height.
 * WriteR12Entity picks a writer from the entity type, or emits a SOLID itself. ApplyViewportCoords
 * filters and replaces pairs in a flat list of alternating code and value lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SmartDoorManagementSystem.ViewModels;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        private static void WriteR12Entity(StringBuilder sb, DxfEntity ent, string layer, int color = -1, bool paperSpace = false)
        {
            // Null entities are skipped. So are unrecognised types, a LINE with fewer than two
            // points and a SOLID with fewer than three, since they match no branch.
            if (ent == null) return;
            if (ent.Type == "LINE" && ent.Points.Count >= 2)
                WriteR12Line(sb, layer, ent.Points[0].X, ent.Points[0].Y, ent.Points[1].X, ent.Points[1].Y, color, paperSpace);
            else if (ent.Type == "CIRCLE")
                WriteR12Circle(sb, layer, ent.CenterX, ent.CenterY, ent.Radius, color, paperSpace);
            else if (ent.Type == "ARC")
                WriteR12Arc(sb, layer, ent.CenterX, ent.CenterY, ent.Radius, ent.StartAngle, ent.EndAngle, color, paperSpace);
            else if (ent.Type == "SOLID" && ent.Points.Count >= 3)
            {
                sb.AppendLine("0"); sb.AppendLine("SOLID");
                // Group 67 with value 1 marks the entity as paper space; model space entities omit
                // it.
                if (paperSpace) { sb.AppendLine("67"); sb.AppendLine("1"); }
                sb.AppendLine("8"); sb.AppendLine(layer);
                // The default colour of -1 leaves out group 62 entirely.
                if (color >= 0) { sb.AppendLine("62"); sb.AppendLine(color.ToString()); }
                sb.AppendLine("10"); sb.AppendLine(ent.Points[0].X.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("20"); sb.AppendLine(ent.Points[0].Y.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("11"); sb.AppendLine(ent.Points[1].X.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("21"); sb.AppendLine(ent.Points[1].Y.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("12"); sb.AppendLine(ent.Points[2].X.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("22"); sb.AppendLine(ent.Points[2].Y.ToString("F3", CultureInfo.InvariantCulture));
                // The fourth corner repeats the third, so a three-point entity becomes a triangle;
                // points after the third are ignored.
                sb.AppendLine("13"); sb.AppendLine(ent.Points[2].X.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("23"); sb.AppendLine(ent.Points[2].Y.ToString("F3", CultureInfo.InvariantCulture));
            }
            else if (ent.Type == "TEXT" || ent.Type == "MTEXT")
            {
                // A height of zero or less falls back to 30; the text is placed at
                // CenterX/CenterY.
                WriteR12Text(sb, layer, ent.TextContent, ent.CenterX, ent.CenterY, ent.TextHeight > 0 ? ent.TextHeight : 30, color, ent.TextRotation, paperSpace);
            }
        }

        /// <summary>
        /// Expects an even count of alternating code and value lines, because the value at i + 1 is
        /// read for every code.
        /// </summary>
        private static void ApplyViewportCoords(ref List<string> cleanLines,
            double targetCenterX, double targetCenterY, double targetViewHeight)
        {
            List<string> safe = new List<string>();
            for (int i = 0; i < cleanLines.Count; i += 2)
            {
                string code = cleanLines[i].Trim();
                string val  = cleanLines[i + 1];

                // Pairs with these codes are dropped, not rewritten.
                if (code == "110" || code == "120" || code == "130" ||
                    code == "111" || code == "121" || code == "131" ||
                    code == "112" || code == "122" || code == "132" ||
                    code == "79"  || code == "146" || code == "170")
                    continue;

                // For example, centre (500, 250) with height 1200 gives 12 = "500.000", 22 =
                // "250.000" and 45 = "1200.000".
                if (code == "12") val = targetCenterX.ToString("F3", CultureInfo.InvariantCulture);
                else if (code == "22") val = targetCenterY.ToString("F3", CultureInfo.InvariantCulture);
                else if (code == "17") val = "0.0";
                else if (code == "27") val = "0.0";
                else if (code == "45") val = targetViewHeight.ToString("F3", CultureInfo.InvariantCulture);
                else if (code == "72") val = "0";

                // The untrimmed code line is kept, so its original padding survives.
                safe.Add(cleanLines[i]);
                safe.Add(val);
            }

            bool has17 = false, has27 = false;
            for (int i = 0; i < safe.Count; i += 2)
            {
                if (safe[i].Trim() == "17") has17 = true;
                if (safe[i].Trim() == "27") has27 = true;
            }
            // Missing 17 or 27 pairs are appended at the end with a padded code.
            if (!has17) { safe.Add("  17"); safe.Add("0.0"); }
            if (!has27) { safe.Add("  27"); safe.Add("0.0"); }

            cleanLines = safe;
        }
    }
}
