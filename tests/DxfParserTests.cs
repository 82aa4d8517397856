/*
 * Checks that DxfParser.Parse turns a small ASCII DXF file into one entity per record of its
 * ENTITIES section, in file order. It reads layers, points, circle, arc and text fields, and
 * closed flags. A missing path must throw FileNotFoundException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    public class DxfParserTests
    {
        // A header section, then one record of each kind, with right-aligned group codes as
        // AutoCAD writes them.
        private const string Dxf =
@"  0
SECTION
  2
HEADER
  9
$INSUNITS
 70
4
  0
ENDSEC
  0
SECTION
  2
ENTITIES
  0
LINE
  8
FRAME
 10
1.5
 20
2.5
 30
0.0
 11
101.5
 21
2.5
 31
0.0
  0
LWPOLYLINE
  8
LEAF
 90
3
 70
1
 10
0
 20
0
 10
10
 20
0
 10
10
 20
20
  0
CIRCLE
  8
HW
 10
50
 20
60
 40
7.25
  0
ARC
  8
HW
 10
5
 20
6
 40
3
 50
90
 51
180
  0
TEXT
  8
DIM
 10
12
 20
13
 40
2.5
 50
45
  1
DOOR A
  0
POLYLINE
  8
OLD
 66
1
 10
0
 20
0
 70
1
  0
VERTEX
  8
OLD
 10
1
 20
2
  0
VERTEX
  8
OLD
 10
3
 20
4
  0
SEQEND
  8
OLD
  0
ENDSEC
  0
EOF
";

        [Fact]
        public void ParseGivesOneEntryPerRecordInFileOrder()
        {
            // A unique temp name keeps separate runs from sharing a file. The finally block
            // deletes it and restores the culture.
            string path = Path.Combine(Path.GetTempPath(), "dxfparser_" + Guid.NewGuid().ToString("N") + ".dxf");
            File.WriteAllText(path, Dxf);
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture must not change how "1.5" is read.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var ents = DxfParser.Parse(path);

                // The HEADER section's $INSUNITS entry yields no entity, while the VERTEX and
                // SEQEND sub-records each get their own entry after the POLYLINE.
                Assert.Equal(new[] { "LINE", "LWPOLYLINE", "CIRCLE", "ARC", "TEXT", "POLYLINE", "VERTEX", "VERTEX", "SEQEND" }, ents.ConvertAll(x => x.Type).ToArray());
                Assert.Equal(new[] { "FRAME", "LEAF", "HW", "HW", "DIM", "OLD", "OLD", "OLD", "OLD" }, ents.ConvertAll(x => x.Layer).ToArray());

                Assert.Equal(new[] { new Point(1.5, 2.5), new Point(101.5, 2.5) }, ents[0].Points);
                // Codes 10 and 20 repeat once per vertex, giving three points, and code 70 = 1
                // sets IsClosed.
                Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 20) }, ents[1].Points);
                Assert.True(ents[1].IsClosed);

                // A circle keeps its centre in CenterX/CenterY (codes 10/20) and its radius (40)
                // rather than in Points, which stays empty.
                Assert.Empty(ents[2].Points);
                Assert.Equal(50, ents[2].CenterX);
                Assert.Equal(60, ents[2].CenterY);
                Assert.Equal(7.25, ents[2].Radius);

                Assert.Equal(5, ents[3].CenterX);
                Assert.Equal(6, ents[3].CenterY);
                Assert.Equal(3, ents[3].Radius);
                // Codes 50 and 51 come through as the start and end angles exactly as written,
                // with no conversion.
                Assert.Equal(90, ents[3].StartAngle);
                Assert.Equal(180, ents[3].EndAngle);

                // For TEXT, code 1 is the string, 10/20 the insertion point stored as the centre,
                // 40 the height and 50 the rotation.
                Assert.Equal("DOOR A", ents[4].TextContent);
                Assert.Equal(12, ents[4].CenterX);
                Assert.Equal(13, ents[4].CenterY);
                Assert.Equal(2.5, ents[4].TextHeight);
                Assert.Equal(45, ents[4].TextRotation);

                // The old polyline takes its vertices from the VERTEX records, not its own 10/20.
                Assert.Equal(new[] { new Point(1, 2), new Point(3, 4) }, ents[5].Points);
                Assert.True(ents[5].IsClosed);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingFileIsReportedToTheCaller()
        {
            string path = Path.Combine(Path.GetTempPath(), "dxfparser_missing_" + Guid.NewGuid().ToString("N") + ".dxf");
            Assert.Throws<FileNotFoundException>(() => DxfParser.Parse(path));
        }
    }
}
