/*
 * Adds one linear dimension to the drawing in one of two ways: as a native rotated dimension in
 * the CAD model space, or, when useAcad is false, as plain DXF LINE and TEXT records appended to
 * dxfBuilder. Both branches hard-code the same styling: 10-unit extension offset and overshoot,
 * 10-unit arrows, 15-unit text and one decimal place, so a style change must be made in both. The
 * DXF branch builds every piece itself, and measures the value as the absolute difference along
 * the chosen axis, so the order of the two points does not matter.
 */
using System;
using System.Globalization;
using System.Windows;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        public partial class DrawingTarget
        {
            /// <summary>
            /// Measures from (x1,y1) to (x2,y2); the DXF branch reads only dimLineX when vertical
            /// and only dimLineY when horizontal, while the CAD branch passes both as the text
            /// location.
            /// </summary>
            public void DrawDimension(double x1, double y1, double x2, double y2, double dimLineX, double dimLineY, bool isVertical)
            {
                // The dimension-line position is passed too, since it lies off the measured
                // geometry.
                UpdateExtents(x1, y1);
                UpdateExtents(x2, y2);
                UpdateExtents(dimLineX, dimLineY);

                if (useAcad)
                {
                    // The layer is ensured before it is assigned to the new dimension below.
                    EnsureLayer("CNC_DIM");
                    double[] p1 = { x1, y1, 0 };
                    double[] p2 = { x2, y2, 0 };
                    double[] pLoc = { dimLineX, dimLineY, 0 };
                    // AutoCAD expects the rotation in radians, and PI/2 measures along Y.
                    double rot = isVertical ? Math.PI / 2 : 0;

                    try
                    {
                        dynamic dim = acadModelSpace.AddDimRotated(p1, p2, pLoc, rot);
                        dim.Layer = "CNC_DIM";
                        dim.StyleName = "Standard";
                        dim.DimensionLineColor = 1; // Red
                        dim.ExtensionLineColor = 1; // Red
                        // These sizes match extOffset, extExt, arrowSize and textHeight in the DXF
                        // branch.
                        dim.ExtensionLineOffset = 10.0;
                        dim.ExtensionLineExtend = 10.0;
                        dim.ArrowheadSize = 10.0;
                        dim.CenterType = 0;
                        dim.ScaleFactor = 1.0;
                        dim.TextColor = 3;               // Green
                        dim.TextHeight = 15.0;
                        dim.TextGap = 5.0;
                        dim.TextInside = true;
                        // One decimal place, matching the "F1" format of the DXF text.
                        dim.TextPrecision = 1;
                    }
                    catch { }
                }
                else
                {
                    double arrowSize = 10.0;
                    double extOffset = 10.0;
                    double extExt = 10.0;
                    double textHeight = 15.0;
                    string colorDim = "1"; // Red
                    string colorText = "3"; // Green

                    if (isVertical)
                    {
                        double lineX = dimLineX;
                        double dimValue = Math.Abs(y2 - y1);
                        double yMin = Math.Min(y1, y2);
                        // Sorting the Y values keeps the dimension line and text midpoint correct
                        // when y2 is below y1.
                        double yMax = Math.Max(y1, y2);

                        // ExtLines
                        double elx1 = lineX > x1 ? x1 + extOffset : x1 - extOffset;
                        // Each extension line starts extOffset away from the point and overshoots
                        // the dimension line by extExt, on whichever side the line lies; for x1=0
                        // and lineX=-50 it runs from x=-10 to x=-60.
                        double elx2 = lineX > x1 ? lineX + extExt : lineX - extExt;
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + elx1.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + y1.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + elx2.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + y1.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // The side is tested again against x2, because the two measured points
                        // need not share an X.
                        double elx3 = lineX > x2 ? x2 + extOffset : x2 - extOffset;
                        double elx4 = lineX > x2 ? lineX + extExt : lineX - extExt;
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + elx3.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + y2.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + elx4.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + y2.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Dim Line Main
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        // The line always runs from the lower to the upper Y, whatever the point
                        // order.
                        dxfBuilder.AppendLine("10\n" + lineX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + yMin.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + lineX.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + yMax.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Arrows
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        // The arrows are 45-degree slash ticks arrowSize long and centred on each
                        // end; at yMin=0 and lineX=-50 the tick runs from (-55,-5) to (-45,5).
                        dxfBuilder.AppendLine("10\n" + (lineX - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + (yMin - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + (lineX + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + (yMin + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + (lineX - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + (yMax - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + (lineX + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + (yMax + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Text
                        double tx = lineX + 5.0;
                        // For y from 0 to 500 on lineX=-50, the text "500.0" sits at (-45,250).
                        double ty = (yMin + yMax) / 2.0;
                        string valStr = dimValue.ToString("F1");

                        dxfBuilder.AppendLine("0\nTEXT\n8\nCNC_DIM\n62\n" + colorText);
                        dxfBuilder.AppendLine("10\n" + tx.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + ty.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("40\n" + textHeight.ToString("F3", CultureInfo.InvariantCulture));
                        dxfBuilder.AppendLine("1\n" + valStr);
                        // The text is rotated 90 degrees so it reads along the vertical dimension
                        // line.
                        dxfBuilder.AppendLine("50\n90.0");
                        // Group 72 value 1 centres the text horizontally, so the group 11
                        // alignment point written next decides where it lands.
                        dxfBuilder.AppendLine("72\n1");
                        dxfBuilder.AppendLine("11\n" + tx.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + ty.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");
                    }
                    else
                    {
                        double lineY = dimLineY;
                        double dimValue = Math.Abs(x2 - x1);
                        double xMin = Math.Min(x1, x2);
                        double xMax = Math.Max(x1, x2);

                        // ExtLines
                        double ely1 = lineY > y1 ? y1 + extOffset : y1 - extOffset;
                        // For y1=0 and lineY=80 the extension line runs from y=10 to y=90; if
                        // lineY is below the point, both offsets flip downward.
                        double ely2 = lineY > y1 ? lineY + extExt : lineY - extExt;
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + x1.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + ely1.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + x1.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + ely2.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // As in the vertical case, each end picks its own side, so the points may
                        // sit at different heights.
                        double ely3 = lineY > y2 ? y2 + extOffset : y2 - extOffset;
                        double ely4 = lineY > y2 ? lineY + extExt : lineY - extExt;
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + x2.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + ely3.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + x2.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + ely4.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Dim Line Main
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + xMin.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + lineY.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + xMax.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + lineY.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Arrows
                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        // The ticks use the same 45-degree slash at xMin and xMax; for xMin=100
                        // and lineY=80 one runs from (95,75) to (105,85).
                        dxfBuilder.AppendLine("10\n" + (xMin - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + (lineY - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + (xMin + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + (lineY + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        dxfBuilder.AppendLine("0\nLINE\n8\nCNC_DIM\n62\n" + colorDim);
                        dxfBuilder.AppendLine("10\n" + (xMax - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + (lineY - arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("11\n" + (xMax + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + (lineY + arrowSize / 2).ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");

                        // Text
                        double tx = (xMin + xMax) / 2.0;
                        // For x from 100 to 400, the text "300.0" is centred at x=250 and raised 5
                        // units above the line.
                        double ty = lineY + 5.0;
                        string valStr = dimValue.ToString("F1");

                        dxfBuilder.AppendLine("0\nTEXT\n8\nCNC_DIM\n62\n" + colorText);
                        dxfBuilder.AppendLine("10\n" + tx.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + ty.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                        dxfBuilder.AppendLine("40\n" + textHeight.ToString("F3", CultureInfo.InvariantCulture));
                        dxfBuilder.AppendLine("1\n" + valStr);
                        // No group 50 is written, so the text stays unrotated, and group 11
                        // repeats the point to serve as the centre for the justification.
                        dxfBuilder.AppendLine("72\n1");
                        dxfBuilder.AppendLine("11\n" + tx.ToString("F3", CultureInfo.InvariantCulture) + "\n21\n" + ty.ToString("F3", CultureInfo.InvariantCulture) + "\n31\n0.0");
                    }
                }
            }
        }
    }
}
