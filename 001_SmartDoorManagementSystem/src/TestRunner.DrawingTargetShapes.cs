/*
 * Draws lines, circles and text in one of two ways, chosen by useAcad: through late-bound calls
 * into a running CAD application's model space, or by appending DXF group-code and value lines to
 * dxfBuilder. Each method first passes the shape's bounding-box corners to UpdateExtents, so the
 * extents grow the same way in both modes. In CAD mode the layer is ensured before the entity is
 * created and then assigned to it.
 */
using System.Globalization;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        public partial class DrawingTarget
        {
            public void DrawLine(string layer, double x1, double y1, double x2, double y2)
            {
                // Both endpoints are passed on, since either one may be the lower-left corner.
                UpdateExtents(x1, y1);
                UpdateExtents(x2, y2);

                if (useAcad)
                {
                    EnsureLayer(layer);
                    var p1 = new double[] { x1, y1, 0 };
                    var p2 = new double[] { x2, y2, 0 };
                    try {
                        // Points are three-element arrays with Z fixed at 0, so everything is
                        // drawn flat. Any exception here is caught, and the line is then not
                        // added.
                        dynamic line = acadModelSpace.AddLine(p1, p2);
                        line.Layer = layer;
                    } catch {}
                }
                else
                {
                    // In DXF, code 0 starts the LINE entity and code 8 gives its layer; 10/20 are
                    // the start X/Y and 11/21 the end X/Y, each written with three decimals.
                    dxfBuilder.AppendLine("0\nLINE\n8");
                    dxfBuilder.AppendLine(layer);
                    dxfBuilder.AppendLine("10");
                    dxfBuilder.AppendLine(x1.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("20");
                    dxfBuilder.AppendLine(y1.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("11");
                    dxfBuilder.AppendLine(x2.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("21");
                    dxfBuilder.AppendLine(y2.ToString("F3", CultureInfo.InvariantCulture));
                }
            }

            public void DrawCircle(string layer, double cx, double cy, double radius)
            {
                // The circle's box runs from centre minus radius to centre plus radius, e.g.
                // centre (10,10) with radius 2 gives (8,8) and (12,12).
                UpdateExtents(cx - radius, cy - radius);
                UpdateExtents(cx + radius, cy + radius);

                if (useAcad)
                {
                    EnsureLayer(layer);
                    var pC = new double[] { cx, cy, 0 };
                    try {
                        dynamic circle = acadModelSpace.AddCircle(pC, radius);
                        circle.Layer = layer;
                    } catch {}
                }
                else
                {
                    dxfBuilder.AppendLine("0\nCIRCLE\n8");
                    dxfBuilder.AppendLine(layer);
                    dxfBuilder.AppendLine("10");
                    dxfBuilder.AppendLine(cx.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("20");
                    dxfBuilder.AppendLine(cy.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("40");
                    dxfBuilder.AppendLine(radius.ToString("F3", CultureInfo.InvariantCulture));
                }
            }

            public void DrawText(string layer, string text, double x, double y, double height)
            {
                // Uses colour index 7 when no colour is given.
                DrawText(layer, text, x, y, height, 7);
            }

            public void DrawText(string layer, string text, double x, double y, double height, int colorIndex)
            {
                UpdateExtents(x, y);
                // The width is estimated as one text height per character, e.g. "AB" at height 2.5
                // from (0,0) reaches (5,2.5); null text counts as zero width.
                UpdateExtents(x + (text?.Length ?? 0) * height, y + height);

                if (useAcad)
                {
                    EnsureLayer(layer);
                    var pT = new double[] { x, y, 0 };
                    try {
                        dynamic txt = acadModelSpace.AddText(text, pT, height);
                        txt.Layer = layer;
                        // The colour is set in its own try, so the text is kept even if setting
                        // the colour throws.
                        try { txt.Color = colorIndex; } catch {}
                    } catch {}
                }
                else
                {
                    dxfBuilder.AppendLine("0\nTEXT\n8");
                    dxfBuilder.AppendLine(layer);
                    // Group code 62 is written only for indexes 0 to 256; any other value leaves
                    // the colour unset.
                    if (colorIndex >= 0 && colorIndex <= 256)
                    {
                        dxfBuilder.AppendLine("62");
                        dxfBuilder.AppendLine(colorIndex.ToString());
                    }
                    dxfBuilder.AppendLine("10");
                    dxfBuilder.AppendLine(x.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("20");
                    dxfBuilder.AppendLine(y.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("40");
                    dxfBuilder.AppendLine(height.ToString("F3", CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("1");
                    dxfBuilder.AppendLine(text);
                }
            }
        }
    }
}
