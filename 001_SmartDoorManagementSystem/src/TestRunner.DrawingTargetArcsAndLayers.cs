/*
 * Arcs are sent either to a live CAD document through late-bound automation or as text into a DXF
 * buffer, and both paths first grow the tracked drawing extents. Layers are created on first use
 * and given fixed colours, with a dashed linetype for bends. Small helper types hold a named
 * colour choice, a row of hole indices on one fixed coordinate, and a hole cluster described by
 * offsets from a base position.
 */
using System.Windows;
using System.Windows.Controls;
using SmartDoorManagementSystem;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq.Expressions;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        // ==========================================
        // ---> AUTOCAD/DXF DRAWING TARGET
        // ==========================================
        public partial class DrawingTarget
        {
            private void EnsureLayer(string layerName)
            {
                if (!useAcad) return;
                try {
                    dynamic doc = acadDoc;
                    dynamic layer;
                    // Item throws when the layer does not exist, so the catch creates it instead.
                    try { layer = doc.Layers.Item(layerName); } catch { layer = doc.Layers.Add(layerName); }
                    
                    switch(layerName) {
                        case "CNC_OUTLINE": layer.Color = 7; break;
                        // If the linetype cannot be loaded, the bend layer keeps its colour but
                        // stays continuous.
                        case "CNC_BEND": layer.Color = 2; try { doc.Linetypes.Load("DASHED", "acad.lin"); layer.Linetype = "DASHED"; } catch { } break;
                        case "CNC_DIM": layer.Color = 7; break;
                    }
                } catch { }
            }
            public void DrawArc(string layer, double cx, double cy, double radius, double startAngle, double endAngle)
            {
                // Extents use the whole circle's bounding box, so a 90° arc of radius 10 at (0,0)
                // still widens them to (-10,-10)–(10,10).
                UpdateExtents(cx - radius, cy - radius);
                UpdateExtents(cx + radius, cy + radius);
                if (useAcad) {
                    EnsureLayer(layer);
                    try {
                        dynamic ms = acadModelSpace;
                        // Automation takes radians, so degrees are converted, for example 90
                        // becomes π/2.
                        dynamic arc = ms.AddArc(new double[] { cx, cy, 0 }, radius, startAngle * Math.PI / 180.0, endAngle * Math.PI / 180.0);
                        arc.Layer = layer;
                    } catch { }
                } else {
                    // In the DXF path, group codes 10 and 20 carry the centre, 40 the radius, and
                    // 50 and 51 the angles, kept in degrees.
                    dxfBuilder.AppendLine("0\nARC\n8"); dxfBuilder.AppendLine(layer); 
                    dxfBuilder.AppendLine("10"); dxfBuilder.AppendLine(cx.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("20"); dxfBuilder.AppendLine(cy.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("40"); dxfBuilder.AppendLine(radius.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("50"); dxfBuilder.AppendLine(startAngle.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                    dxfBuilder.AppendLine("51"); dxfBuilder.AppendLine(endAngle.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        public class DxfColorOption
        {
            public string Name { get; set; }
            public int Index { get; set; }
            public override string ToString() { return Name; }
        }

        public class DynamicHoleTrack
        {
            public bool IsHorizontal;
            public double FixedCoord;
            public List<int> CircleIndices = new List<int>();
        }

        public class DynamicHoleCluster
        {
            public double BasePos;
            public double Radius;
            public string Layer;
            public List<double> Offsets = new List<double>();
            /// <summary>
            /// With base 100 and offsets {0, 20, 40}, the last offset gives a width of 40 and a
            /// centre of 120.
            /// </summary>
            public double CenterPos => BasePos + (Offsets.Count > 0 ? Offsets[Offsets.Count - 1] / 2.0 : 0);
            public double Width => Offsets.Count > 0 ? Offsets[Offsets.Count - 1] : 0;
        }
    }
}
