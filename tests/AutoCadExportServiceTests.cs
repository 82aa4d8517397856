using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    [Collection("AppData")]
    public class AutoCadExportServiceTests
    {
        // Writes the flat pattern with ApplicationData moved to a temp folder (XDG_CONFIG_HOME under
        // Mono) that holds a price list with a 1.5 mm leaf and a 2.0 mm frame material, and reads
        // it back with DxfParser. Lines come back as "LAYER x1,y1 x2,y2" to one decimal.
        private static List<DxfEntity> Export(DoorConfiguration config, out List<string> lines)
        {
            string dir = Path.Combine(Path.GetTempPath(), "acadexport_" + Guid.NewGuid().ToString("N"));
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                Assert.Equal(dir, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                var storage = new StorageService();
                InventoryDatabase db = storage.Load();
                db.MaterialPrices.Add(new MaterialPrice { Id = "LEAF-15", Thickness = 1.5 });
                db.MaterialPrices.Add(new MaterialPrice { Id = "FRM-20", Thickness = 2.0 });
                storage.Save(db);
                config.LeafMaterialId = "leaf-15";
                config.FrameMaterialId = "FRM-20";

                string path = Path.Combine(dir, "Fabrication_FlatPattern_P1.dwg");
                AutoCadExportService.GenerateFlatPatternDwg(path, config, new CalculationResult());
                List<DxfEntity> entities = DxfParser.Parse(path);
                lines = entities.Where(e => e.Type == "LINE").Select(e => string.Format(CultureInfo.InvariantCulture, "{0} {1:F1},{2:F1} {3:F1},{4:F1}", e.Layer, e.Points[0].X, e.Points[0].Y, e.Points[1].X, e.Points[1].Y)).ToList();
                return entities;
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SingleLeafPatternHasFlatSheetBendsCutoutsAndFrameStrips()
        {
            var config = new DoorConfiguration { SoWidth = 1000, SoHeight = 2100, Undercut = 10, Handing = "LH", HingeId = "H1", HingeCount = 3, LocksetId = "L1" };

            List<string> lines;
            List<DxfEntity> entities = Export(config, out lines);

            Assert.All(entities, e => Assert.Contains(e.Layer, new[] { "CNC_OUTLINE", "CNC_BEND", "CNC_DIM" }));
            // Leaf 890 x 2035 laid flat with 80 mm of returns less 3.6: 966.4 x 2111.4, bends 38.2 in.
            Assert.Contains("CNC_OUTLINE 0.0,0.0 966.4,0.0", lines);
            Assert.Contains("CNC_OUTLINE 966.4,0.0 966.4,2111.4", lines);
            Assert.Contains("CNC_BEND 38.2,0.0 38.2,2111.4", lines);
            Assert.Contains("CNC_BEND 928.2,0.0 928.2,2111.4", lines);
            Assert.Contains("CNC_BEND 0.0,38.2 966.4,38.2", lines);
            Assert.Contains("CNC_BEND 0.0,2073.2 966.4,2073.2", lines);
            // LH: three 8 x 40 hinge cutouts on the left bend, 150 below the leaf top to 200 above
            // its bottom; the 30 x 150 lock cutout 15 mm in from the right edge, 1000 above the floor.
            Assert.Contains("CNC_OUTLINE 34.2,1903.2 42.2,1903.2", lines);
            Assert.Contains("CNC_OUTLINE 34.2,1060.7 42.2,1060.7", lines);
            Assert.Contains("CNC_OUTLINE 34.2,218.2 42.2,218.2", lines);
            Assert.Contains("CNC_OUTLINE 883.2,953.2 913.2,953.2", lines);
            // Frame strips 229 wide, 50 apart after the leaf: hinge jamb on the left with the
            // hinges, lock jamb with the strike, then the header as long as the opening is wide.
            Assert.Contains("CNC_OUTLINE 1245.4,0.0 1245.4,2100.0", lines);
            Assert.Contains("CNC_BEND 1031.4,0.0 1031.4,2100.0", lines);
            Assert.Contains("CNC_BEND 1236.4,0.0 1236.4,2100.0", lines);
            Assert.Contains("CNC_OUTLINE 1133.4,1875.0 1141.4,1875.0", lines);
            Assert.Contains("CNC_OUTLINE 1401.4,925.0 1431.4,925.0", lines);
            Assert.Contains("CNC_OUTLINE 1803.4,0.0 1803.4,1000.0", lines);
            Assert.Equal(48, lines.Count(l => l.StartsWith("CNC_OUTLINE ")));
            Assert.Equal(16, lines.Count(l => l.StartsWith("CNC_BEND ")));

            // The gauges come from the stored price list.
            string[] labels = entities.Where(e => e.Type == "TEXT").Select(e => e.TextContent).ToArray();
            Assert.Equal(new[] { "LEAF (966.4x2111.4mm) 1.5mm", "JAMB (229.0x2100.0mm) 2.0mm", "JAMB (229.0x2100.0mm) 2.0mm", "HEADER (229.0x1000.0mm) 2.0mm" }, labels);
        }

        [Fact]
        public void TwoLeavesUnderTransomSplitWidthAndHingesAndHangOnBothJambs()
        {
            var config = new DoorConfiguration { DoorType = "Double", SoWidth = 1815, SoHeight = 2400, HasTransom = true, TransomH = 300, Handing = "RH", HingeId = "H1", HingeCount = 4, LocksetId = "L1" };

            List<string> lines;
            Export(config, out lines);

            // Two 850 x 2035 leaves (the transom off the height), 926.4 x 2111.4 flat, 50 apart.
            Assert.Contains("CNC_OUTLINE 926.4,0.0 926.4,2111.4", lines);
            Assert.Contains("CNC_OUTLINE 976.4,0.0 1902.8,0.0", lines);
            Assert.Contains("CNC_BEND 1864.6,0.0 1864.6,2111.4", lines);
            // Two hinges per leaf on the outer edges; the lock on the right leaf's meeting edge.
            Assert.Contains("CNC_OUTLINE 34.2,1903.2 42.2,1903.2", lines);
            Assert.Contains("CNC_OUTLINE 34.2,218.2 42.2,218.2", lines);
            Assert.Contains("CNC_OUTLINE 1860.6,1903.2 1868.6,1903.2", lines);
            Assert.Contains("CNC_OUTLINE 1029.6,963.2 1059.6,963.2", lines);
            // Full-height jambs both take hinges and no strike; the header spans the width.
            Assert.Contains("CNC_OUTLINE 2181.8,0.0 2181.8,2400.0", lines);
            Assert.Contains("CNC_OUTLINE 2069.8,1865.0 2077.8,1865.0", lines);
            Assert.Contains("CNC_OUTLINE 2348.8,1865.0 2356.8,1865.0", lines);
            Assert.Contains("CNC_OUTLINE 2739.8,0.0 2739.8,1815.0", lines);
            Assert.Equal(56, lines.Count(l => l.StartsWith("CNC_OUTLINE ")));
        }

        [Fact]
        public void LeafAndHalfSplitsTheClearWidth65To35WideLeafOnTheHandingSide()
        {
            var config = new DoorConfiguration { DoorType = "Leaf-and-Half", SoWidth = 1115, SoHeight = 2100, Undercut = 10, Handing = "LH", LocksetId = "L1" };

            List<string> lines;
            Export(config, out lines);

            // 1000 mm clear: a 650 mm leaf on the left (726.4 flat), a 350 mm one 50 mm after it
            // (426.4 flat), then the first jamb.
            Assert.Contains("CNC_OUTLINE 726.4,0.0 726.4,2111.4", lines);
            Assert.Contains("CNC_OUTLINE 776.4,0.0 1202.8,0.0", lines);
            Assert.Contains("CNC_OUTLINE 1252.8,0.0 1481.8,0.0", lines);
            // The lock goes on the wide, active leaf, 15 mm in from its meeting edge.
            Assert.Contains("CNC_OUTLINE 643.2,953.2 673.2,953.2", lines);
            Assert.DoesNotContain("CNC_OUTLINE 829.6,953.2 859.6,953.2", lines);
        }
    }
}
