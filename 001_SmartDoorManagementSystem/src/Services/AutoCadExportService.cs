/*
 * Writes the CNC flat pattern of one calculator door configuration. The program runs outside the
 * AutoCAD process, where AutoCAD's in-process API cannot start transactions, so the pattern is
 * written as an R12 ASCII DXF at the given path. CNC_OUTLINE holds the plate perimeters and the
 * hinge and lock cutouts, CNC_BEND the press-brake lines and CNC_DIM the plate labels. Leaf sheets,
 * bend offsets and frame strips follow the main window's development drawing
 * (TestRunner.ExportDevelopmentDrawing); hinge and lock sizes and heights follow the calculator's
 * own elevation (CalculatorPage.DrawLeaf). The leaf and frame gauges are read from the stored price
 * list, as the shop drawing export reads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static class AutoCadExportService
    {
        public static void GenerateFlatPatternDwg(string filePath, DoorConfiguration config, CalculationResult result)
        {
            // The gauges keep these defaults when the price list or a matching material is missing,
            // and a failed load is ignored, as in DxfExportService.GenerateShopDrawing.
            double leafThk = 0.8, frameThk = 1.2;
            try
            {
                var db = new StorageService().Load();
                if (db != null && db.MaterialPrices != null)
                {
                    var leafM = db.MaterialPrices.Find(m => string.Equals(m.Id, config.LeafMaterialId, StringComparison.OrdinalIgnoreCase));
                    if (leafM != null) leafThk = leafM.Thickness;
                    var frmM = db.MaterialPrices.Find(m => string.Equals(m.Id, config.FrameMaterialId, StringComparison.OrdinalIgnoreCase));
                    if (frmM != null) frameThk = frmM.Thickness;
                }
            }
            catch { }

            // Development drawing sizes: a single leaf is 110 mm narrower than the opening, two
            // leaves share the opening less 115 mm, equally on a double door and 65 to 35 on any
            // other, the wide leaf on the left when Handing starts with "L", as the calculator
            // splits them; the transom comes off the height first and the leaf is 65 mm shorter.
            // Each sheet adds 80 mm of returns less 3.6 mm for its two bends, which lie 38.2 mm in
            // from every edge, so the panel between them is the leaf size.
            bool single = config.DoorType == "Single";
            double clearW = config.SoWidth - 115.0;
            double[] leafWs = single ? new[] { config.SoWidth - 110.0 } : config.DoorType == "Double" ? new[] { clearW / 2.0, clearW / 2.0 }
                : config.Handing.StartsWith("L") ? new[] { clearW * 0.65, clearW * 0.35 } : new[] { clearW * 0.35, clearW * 0.65 };
            double leafH = (config.HasTransom ? config.SoHeight - config.TransomH : config.SoHeight) - 65.0;
            double flatH = leafH + 80.0 - 3.6;

            // Calculator elevation rules: a selected hinge gives 8 x 40 mm cutouts on the hinge
            // edge, the first centred 150 mm below the leaf top and the last 200 mm above its
            // bottom, for the per-leaf count (halved on two leaves) when that is at least 2. A
            // selected lockset gives a 30 x 150 mm cutout 15 mm in from the lock edge, centred
            // 1000 mm above the floor, which is Undercut below the leaf. Heights are from the leaf
            // bottom.
            int perLeaf = single ? config.HingeCount : config.HingeCount / 2;
            List<double> hingeYs = new List<double>();
            for (int k = 0; !string.IsNullOrEmpty(config.HingeId) && perLeaf > 1 && k < perLeaf; k++)
            {
                hingeYs.Add(leafH - 150.0 - k * (leafH - 350.0) / (perLeaf - 1));
            }
            bool hasLock = !string.IsNullOrEmpty(config.LocksetId);
            double lockY = 1000.0 - config.Undercut;
            // One leaf is hinged on the left when Handing starts with "L"; of two, the left one is
            // hinged left and the right one is hinged right. The active leaf carries the lock, as
            // the calculator draws them: the right one, or the wide one of a Leaf-and-Half.
            bool hingeLeft = !single || config.Handing.StartsWith("L");
            int lockLeaf = !single && config.DoorType != "Double" && config.Handing.StartsWith("L") ? 0 : leafWs.Length - 1;

            StringBuilder dxf = new StringBuilder();
            dxf.AppendLine("0\nSECTION\n2\nHEADER");
            dxf.AppendLine("9\n$ACADVER\n1\nAC1009");
            dxf.AppendLine("0\nENDSEC");
            // The same linetype and layer tables as the development drawing export.
            dxf.AppendLine("0\nSECTION\n2\nTABLES");
            dxf.AppendLine("0\nTABLE\n2\nLTYPE\n70\n2");
            dxf.AppendLine("0\nLTYPE\n2\nCONTINUOUS\n70\n0\n3\nSolid line\n72\n65\n73\n0\n40\n0.0");
            dxf.AppendLine("0\nLTYPE\n2\nDASHED\n70\n0\n3\nDashed\n72\n65\n73\n2\n40\n20.0\n49\n10.0\n49\n-10.0");
            dxf.AppendLine("0\nENDTAB");
            dxf.AppendLine("0\nTABLE\n2\nLAYER\n70\n3");
            dxf.AppendLine("0\nLAYER\n2\nCNC_OUTLINE\n70\n0\n62\n7\n6\nCONTINUOUS");
            dxf.AppendLine("0\nLAYER\n2\nCNC_BEND\n70\n0\n62\n2\n6\nDASHED");
            dxf.AppendLine("0\nLAYER\n2\nCNC_DIM\n70\n0\n62\n7\n6\nCONTINUOUS");
            dxf.AppendLine("0\nENDTAB\n0\nENDSEC");
            dxf.AppendLine("0\nSECTION\n2\nENTITIES");

            // Leaf sheets side by side with 50 mm gaps, lower-left corner of the first at the origin.
            int leaves = leafWs.Length;
            double leafX = 0;
            for (int i = 0; i < leaves; i++)
            {
                double x = leafX, flatW = leafWs[i] + 80.0 - 3.6;
                leafX += flatW + 50.0;
                bool left = i == 0 && hingeLeft;
                WriteRect(dxf, "CNC_OUTLINE", x, 0, flatW, flatH);
                WriteLine(dxf, "CNC_BEND", x + 38.2, 0, x + 38.2, flatH);
                WriteLine(dxf, "CNC_BEND", x + flatW - 38.2, 0, x + flatW - 38.2, flatH);
                WriteLine(dxf, "CNC_BEND", x, 38.2, x + flatW, 38.2);
                WriteLine(dxf, "CNC_BEND", x, flatH - 38.2, x + flatW, flatH - 38.2);
                double hingeX = left ? x + 38.2 : x + flatW - 38.2;
                foreach (double y in hingeYs) WriteCutout(dxf, hingeX, 38.2 + y, 8.0, 40.0);
                if (hasLock && i == lockLeaf) WriteCutout(dxf, left ? x + flatW - 38.2 - 30.0 : x + 38.2 + 30.0, 38.2 + lockY, 30.0, 150.0);
                WriteLabel(dxf, "LEAF", x, 0, flatW, flatH, leafThk);
            }

            // Frame strips after the leaves: two jambs of the full height and the header of the
            // full width, each 229 mm wide with bends at 15, 71, 171 and 220 mm and 50 mm apart.
            // Cutouts are centred 121 mm across the strip; the leaf bottom sits Undercut above the
            // jamb's foot. Two leaves hang on both jambs; one leaf hangs on its hinge-side jamb and
            // locks into the other.
            double frameX = leafX;
            for (int s = 0; s < 3; s++)
            {
                double x = frameX + s * (229.0 + 50.0);
                double length = s < 2 ? config.SoHeight : config.SoWidth;
                WriteRect(dxf, "CNC_OUTLINE", x, 0, 229.0, length);
                foreach (double bend in new double[] { 15.0, 71.0, 171.0, 220.0 }) WriteLine(dxf, "CNC_BEND", x + bend, 0, x + bend, length);
                if (s < 2 && (!single || (s == 0) == hingeLeft))
                {
                    foreach (double y in hingeYs) WriteCutout(dxf, x + 121.0, config.Undercut + y, 8.0, 40.0);
                }
                else if (s < 2 && hasLock) WriteCutout(dxf, x + 121.0, 1000.0, 30.0, 150.0);
                WriteLabel(dxf, s < 2 ? "JAMB" : "HEADER", x, 0, 229.0, length, frameThk);
            }

            dxf.AppendLine("0\nENDSEC\n0\nEOF");
            File.WriteAllText(filePath, dxf.ToString());
        }

        /// <summary>
        /// One LINE entity as TestRunner.WriteDxfLine writes it, with invariant numbers.
        /// </summary>
        private static void WriteLine(StringBuilder sb, string layer, double x1, double y1, double x2, double y2)
        {
            sb.AppendLine("0\nLINE\n8\n" + layer);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "10\n{0:F3}\n20\n{1:F3}\n11\n{2:F3}\n21\n{3:F3}", x1, y1, x2, y2));
        }

        /// <summary>
        /// Four lines in the order bottom, right, top, left, from the lower-left corner.
        /// </summary>
        private static void WriteRect(StringBuilder sb, string layer, double x, double y, double w, double h)
        {
            WriteLine(sb, layer, x, y, x + w, y);
            WriteLine(sb, layer, x + w, y, x + w, y + h);
            WriteLine(sb, layer, x + w, y + h, x, y + h);
            WriteLine(sb, layer, x, y + h, x, y);
        }

        private static void WriteCutout(StringBuilder sb, double cx, double cy, double w, double h)
        {
            WriteRect(sb, "CNC_OUTLINE", cx - w / 2.0, cy - h / 2.0, w, h);
        }

        /// <summary>
        /// Names the plate with its flat size and gauge, placed as the development drawing places
        /// its plate labels: 150 mm left of the centre, 15 mm high.
        /// </summary>
        private static void WriteLabel(StringBuilder sb, string name, double x, double y, double w, double h, double thickness)
        {
            sb.AppendLine("0\nTEXT\n8\nCNC_DIM");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "10\n{0:F3}\n20\n{1:F3}\n40\n15.000\n1\n{2} ({3:F1}x{4:F1}mm) {5:F1}mm", x + w / 2.0 - 150.0, y + h / 2.0, name, w, h, thickness));
        }
    }
}
