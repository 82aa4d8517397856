/*
 * Reads the ENTITIES section of an ASCII DXF file into DxfEntity objects, one per record and in
 * file order, so a position in the list is the same record position DxfExportService counts when
 * it splits a template's raw ENTITIES section. Every record is kept, including types drawn nowhere
 * and the VERTEX and SEQEND records of an old POLYLINE, whose vertices also go into that POLYLINE.
 * Numbers are read with the invariant culture. A file that cannot be read throws to the caller.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace SmartDoorManagementSystem
{
    public static class DxfParser
    {
        public static List<DxfEntity> Parse(string path)
        {
            string[] lines = File.ReadAllLines(path);
            List<DxfEntity> entities = new List<DxfEntity>();

            // The section runs from the first 0/SECTION/2/ENTITIES header to the next 0/ENDSEC or
            // section header, found line by line the way DxfExportService cuts a template into
            // parts.
            int start = -1;
            for (int i = 0; i < lines.Length && start < 0; i++)
            {
                if (IsSectionStart(lines, i) && lines[i + 3].Trim().ToUpperInvariant() == "ENTITIES") start = i + 4;
            }
            if (start < 0) return entities;
            int end = start;
            while (end < lines.Length && !IsSectionStart(lines, end) && !(end + 1 < lines.Length && lines[end].Trim() == "0" && lines[end + 1].Trim() == "ENDSEC"))
            {
                end++;
            }

            // As in the splitter, a record starts at a 0 code and its pairs are read two lines at a
            // time until the next 0 code; lines outside a record are stepped over one at a time.
            DxfEntity polyline = null;
            int e = start;
            while (e < end)
            {
                if (lines[e].Trim() != "0") { e++; continue; }
                if (lines[e + 1].Trim() == "SECTION") { e += 2; continue; }
                DxfEntity ent = new DxfEntity { Type = lines[e + 1].Trim().ToUpperInvariant() };
                if (ent.Type == "POLYLINE") polyline = ent;
                List<Point> fitPoints = new List<Point>();
                List<Point> last = null;
                for (e += 2; e < end && lines[e].Trim() != "0"; e += 2)
                {
                    int code;
                    if (!int.TryParse(lines[e].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) continue;
                    string value = lines[e + 1];
                    double num;
                    double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                    bool text = ent.Type == "TEXT" || ent.Type == "MTEXT";
                    bool round = ent.Type == "CIRCLE" || ent.Type == "ARC";

                    if (code == 8) ent.Layer = value.Trim();
                    else if (code >= 10 && code <= 13)
                    {
                        // An X value starts a new vertex in the list its record feeds; the Y value
                        // that follows completes it.
                        last = PointList(ent, code, polyline, fitPoints);
                        if (last != null) last.Add(new Point(num, 0));
                        else if (code == 10 && (text || round || ent.Type == "INSERT")) ent.CenterX = num;
                    }
                    else if (code >= 20 && code <= 23)
                    {
                        if (last != null && last.Count > 0) last[last.Count - 1] = new Point(last[last.Count - 1].X, num);
                        else if (code == 20 && (text || round || ent.Type == "INSERT")) ent.CenterY = num;
                    }
                    else if (code == 40 && round) ent.Radius = num;
                    else if (code == 40 && text) ent.TextHeight = num;
                    else if (code == 50 && ent.Type == "ARC") ent.StartAngle = num;
                    else if (code == 50 && text) ent.TextRotation = num;
                    else if (code == 51 && ent.Type == "ARC") ent.EndAngle = num;
                    // MTEXT puts the leading chunks of a long text under 3 and the last one under 1.
                    else if ((code == 1 || code == 3) && text) ent.TextContent += value;
                    else if (code == 70 && (ent.Type == "LWPOLYLINE" || ent.Type == "POLYLINE")) ent.IsClosed = ((int)num & 1) != 0;
                }
                // A spline without control points is drawn through its fit points.
                if (ent.Type == "SPLINE" && ent.Points.Count == 0) ent.Points = fitPoints;
                if (ent.Type == "SEQEND") polyline = null;
                entities.Add(ent);
            }
            return entities;
        }

        private static bool IsSectionStart(string[] lines, int i)
        {
            return i + 3 < lines.Length && lines[i].Trim() == "0" && lines[i + 1].Trim() == "SECTION" && lines[i + 2].Trim() == "2";
        }

        /// <summary>
        /// The list that takes the vertex given by an X code (10 to 13), or null when that code is
        /// not a vertex of this record. A VERTEX feeds the POLYLINE it belongs to.
        /// </summary>
        private static List<Point> PointList(DxfEntity ent, int code, DxfEntity polyline, List<Point> fitPoints)
        {
            switch (ent.Type)
            {
                case "LINE":
                case "SOLID":
                    return ent.Points;
                case "LWPOLYLINE":
                    return code == 10 ? ent.Points : null;
                case "SPLINE":
                    return code == 10 ? ent.Points : code == 11 ? fitPoints : null;
                case "VERTEX":
                    return code == 10 && polyline != null ? polyline.Points : null;
                default:
                    return null;
            }
        }
    }
}
