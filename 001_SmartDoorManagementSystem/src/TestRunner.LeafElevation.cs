/*
 * Builds a scaled front elevation of one door leaf on a WPF Canvas. DrawCADLeafElevation is the
 * entry point: it lays down the leaf outline, then, depending on its flags, hinges or a sliding
 * guide, a vision panel, handle, lock, closer and flush bolts. Heights are measured up from fflY.
 * Millimetre sizes are multiplied by scale, while x, y, fflY and several label and dimension
 * offsets are raw canvas units. Every helper appends to the shared doorCanvas, so the order of
 * calls sets the stacking: later shapes paint over earlier ones.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartDoorManagementSystem
{
    /// <summary>
    /// A Window that holds only private drawing helpers. They share no state except doorCanvas and
    /// keep nothing between calls, so each call only adds new children.
    /// </summary>
    public partial class TestRunner : Window
    {

        /// <summary>
        /// x and y are the canvas position of the leaf's top-left corner, w and h are the leaf size
        /// in millimetres, and fflY is the canvas Y of finished floor level, which can differ from
        /// y + h * scale. Fittings are placed with the same rule whatever the leaf size, so on a
        /// small leaf they can fall outside it.
        /// </summary>
        private void DrawCADLeafElevation(double x, double y, double w, double h, double u, double scale, bool isLeftHinged, bool isSliding, bool hasVision, double visW, double visH, int hingeQty, bool isActiveLeaf, bool drawHinges, bool drawHandle, bool drawLock, bool drawCloser, bool drawFlushBolt, double fflY)
        {
            // Sheet metal spray rectangle with dark matte gradient
            var doorRect = new Rectangle
            {
                Width = w * scale,
                Height = h * scale,
                Fill = new LinearGradientBrush(
                    Color.FromRgb(30, 35, 45),
                    Color.FromRgb(20, 24, 30),
                    45),
                Stroke = new SolidColorBrush(Color.FromRgb(99, 102, 241)),
                StrokeThickness = isActiveLeaf ? 1.2 : 0.8
            };
            // The leaf rectangle is added first so that every fitting added later is drawn on top
            // of it. The active leaf gets the thicker outline.
            Canvas.SetLeft(doorRect, x);
            Canvas.SetTop(doorRect, y);
            doorCanvas.Children.Add(doorRect);

            // These two brushes are shared by the dimension and leader calls below: green for
            // height-from-FFL dimensions and slate for vision panel sizes.
            var greenBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
            var slateBrush = new SolidColorBrush(Color.FromRgb(148, 163, 184));

            // Swing leaves get a swing mark and hinges, sliding leaves get a direction line and a
            // top guide. Nothing else in the method depends on this branch except the closer.
            if (!isSliding)
            {
                // 1. Swing motion arc
                if (drawHinges)
                {
                    // The three polyline points form a dashed chevron whose open ends sit at the
                    // top and bottom corners of the edge at hX. Its apex is at mid-height on the
                    // edge at sX, which is the same edge the hinges are drawn on.
                    double hX = isLeftHinged ? x + w * scale : x;
                    double sX = isLeftHinged ? x : x + w * scale;
                    double arcCenterY = y + (h * scale) / 2.0;

                    var swingArc = new Polyline
                    {
                        Stroke = Brushes.SlateGray,
                        StrokeThickness = 0.8,
                        StrokeDashArray = new DoubleCollection { 3, 3 }
                    };
                    swingArc.Points.Add(new Point(hX, y));
                    swingArc.Points.Add(new Point(sX, arcCenterY));
                    swingArc.Points.Add(new Point(hX, y + h * scale));
                    doorCanvas.Children.Add(swingArc);

                    // 2. Hinges on the leaf edge, 102mm tall
                    double hingeWidth = 6 * scale;
                    // Hinge positions are fixed millimetre offsets, not spread by leaf height.
                    // Up to hingeQty of the four are drawn: top, bottom, then hinges 2 and 4.
                    double hingeHeight = 102 * scale;
                    // The hinge straddles the leaf edge, half outside it: the left edge when
                    // isLeftHinged, otherwise the right edge.
                    double hingeX = isLeftHinged ? x - hingeWidth / 2.0 : x + w * scale - hingeWidth / 2.0;
                    
                    // Hinge 1 at 150mm from the top
                    double hinge1Y = y + 150.0 * scale;
                    var hinge1 = new Rectangle
                    {
                        Width = hingeWidth,
                        Height = hingeHeight,
                        Fill = Brushes.LightGray,
                        Stroke = Brushes.DarkGray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(hinge1, hingeX);
                    Canvas.SetTop(hinge1, hinge1Y);
                    if (hingeQty >= 1) doorCanvas.Children.Add(hinge1);

                    // Hinge 2, 250mm below hinge 1
                    double offsetPitch = 250.0;
                    // Hinge 2's top is its own 102 mm height plus the 250 mm gap below hinge 1's
                    // top. With h = 2100, the tops are 150 mm and 502 mm from the leaf top.
                    double hinge2Y = hinge1Y + hingeHeight + offsetPitch * scale;
                    
                    var hinge2 = new Rectangle
                    {
                        Width = hingeWidth,
                        Height = hingeHeight,
                        Fill = Brushes.LightGray,
                        Stroke = Brushes.DarkGray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(hinge2, hingeX);
                    Canvas.SetTop(hinge2, hinge2Y);
                    if (hingeQty >= 3) doorCanvas.Children.Add(hinge2);

                    // Hinge 3 at 140mm from the bottom edge
                    double hinge3Y = y + h * scale - 140.0 * scale;
                    var hinge3 = new Rectangle
                    {
                        Width = hingeWidth,
                        Height = hingeHeight,
                        Fill = Brushes.LightGray,
                        Stroke = Brushes.DarkGray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(hinge3, hingeX);
                    Canvas.SetTop(hinge3, hinge3Y);
                    if (hingeQty >= 2) doorCanvas.Children.Add(hinge3);

                    // Hinge 4, 731mm above hinge 3
                    double hinge4Y = hinge3Y - 731.0 * scale;
                    var hinge4 = new Rectangle
                    {
                        Width = hingeWidth,
                        Height = hingeHeight,
                        Fill = Brushes.LightGray,
                        Stroke = Brushes.DarkGray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(hinge4, hingeX);
                    Canvas.SetTop(hinge4, hinge4Y);
                    if (hingeQty >= 4) doorCanvas.Children.Add(hinge4);
                }

            }
            else
            {
                // Sliding action arrow
                double midY = y + h * scale / 2.0;
                // The line is 60 mm long, centred on the leaf. The sign of arrowLen only swaps
                // which end is X1, and no arrowhead is added to it.
                double arrowLen = isLeftHinged ? 30 * scale : -30 * scale;
                var arrowLine = new Line
                {
                    X1 = x + w * scale / 2.0 - arrowLen,
                    Y1 = midY,
                    X2 = x + w * scale / 2.0 + arrowLen,
                    Y2 = midY,
                    Stroke = Brushes.OrangeRed,
                    StrokeThickness = 1.5
                };
                doorCanvas.Children.Add(arrowLine);

                // Channel under beam
                var guideRect = new Rectangle
                {
                    Width = w * scale,
                    Height = 10 * scale,
                    Fill = Brushes.Silver,
                    Stroke = Brushes.Gray
                };
                // A 10 mm band spanning the full width, drawn at the top of the leaf.
                Canvas.SetLeft(guideRect, x);
                Canvas.SetTop(guideRect, y);
                doorCanvas.Children.Add(guideRect);
            }

            // 2. Vision panel centred at FFL-1400
            if (hasVision)
            {
                // The panel width is capped at 80 mm less than the leaf width, then raised to at
                // least 50 mm. For example, w = 900 with visW = 1000 gives 820, and w = 100 gives
                // min(…, 20), which is then raised to 50. visH is never clamped.
                double llX = Math.Min(visW, w - 80.0);
                if (llX < 50.0) llX = 50.0;
                double visX = x + (w * scale - llX * scale) / 2.0;
                // visY is the panel's top edge, placed so that the panel's centre sits 1400 mm
                // above fflY. The panel is centred across the leaf using the clamped width.
                double visY = fflY - 1400.0 * scale - (visH / 2.0) * scale;

                // Cutout rectangle
                var vRect = new Rectangle
                {
                    Width = llX * scale,
                    Height = visH * scale,
                    Fill = new SolidColorBrush(Color.FromArgb(50, 56, 189, 248)),
                    Stroke = Brushes.White,
                    StrokeThickness = 1.0
                };
                Canvas.SetLeft(vRect, visX);
                Canvas.SetTop(vRect, visY);
                doorCanvas.Children.Add(vRect);

                // Frame inset border
                var vFrame = new Rectangle
                {
                    Width = (llX + 20.0) * scale,
                    Height = (visH + 20.0) * scale,
                    Stroke = Brushes.DimGray,
                    StrokeThickness = 0.5
                };
                // The frame is 10 mm larger on every side, so it is shifted 10 mm up and left of
                // the cutout.
                Canvas.SetLeft(vFrame, visX - 10.0 * scale);
                Canvas.SetTop(vFrame, visY - 10.0 * scale);
                doorCanvas.Children.Add(vFrame);

                // Vision panel dimension lines
                if (isActiveLeaf)
                {
                    DrawCADDimensionHorizontal(visX, visX + llX * scale, visY - 15.0, llX.ToString("F0"), slateBrush, -12);
                    DrawCADDimensionVertical(visX + llX * scale + 10.0, visY, visY + visH * scale, visH.ToString("F0"), slateBrush, 12);
                    
                    // The green leader runs from the leaf centre out past the right edge to the
                    // dimension line, which measures from the panel centre down to fflY.
                    double vCenterY = visY + visH * scale / 2.0;
                    DrawCADLine(x + w * scale / 2.0, vCenterY, x + w * scale + 15.0, vCenterY, greenBrush, 0.5);
                    DrawCADDimensionVertical(x + w * scale + 15.0, vCenterY, fflY, "FFL-1400", greenBrush, 12);
                }
            }

            // 3. Handle / Pull Handle (Only on active leaf)
            if (isActiveLeaf)
            {
                if (drawHandle)
                {
                    // handleYCenter holds the bar's top, not its centre. Subtracting half the
                    // height centres the 300 mm bar on 1120 mm. With scale = 0.2, the bar runs
                    // from fflY − 254 to fflY − 194, and its centre is fflY − 224.
                    double handleHeight = 300 * scale;
                    double handleYCenter = fflY - 1120.0 * scale - handleHeight / 2.0;
                    // The handle sits on the edge away from the hinges: 45 mm in from the right
                    // edge when isLeftHinged, otherwise 35 mm in from the left edge.
                    double handleX = isLeftHinged ? x + w * scale - 45.0 * scale : x + 35.0 * scale;

                    var handleBar = new Line
                    {
                        X1 = handleX,
                        Y1 = handleYCenter,
                        X2 = handleX,
                        Y2 = handleYCenter + handleHeight,
                        Stroke = Brushes.Silver,
                        StrokeThickness = 3.0 * scale
                    };
                    // Both brackets point 10 mm toward the nearer leaf edge, giving the D shape.
                    // Line widths also scale, so the bar thickens as scale grows.
                    var topBracket = new Line
                    {
                        X1 = handleX,
                        Y1 = handleYCenter,
                        X2 = handleX + (isLeftHinged ? 10 * scale : -10 * scale),
                        Y2 = handleYCenter,
                        Stroke = Brushes.Silver,
                        StrokeThickness = 2.0 * scale
                    };
                    var botBracket = new Line
                    {
                        X1 = handleX,
                        Y1 = handleYCenter + handleHeight,
                        X2 = handleX + (isLeftHinged ? 10 * scale : -10 * scale),
                        Y2 = handleYCenter + handleHeight,
                        Stroke = Brushes.Silver,
                        StrokeThickness = 2.0 * scale
                    };
                    doorCanvas.Children.Add(handleBar);
                    doorCanvas.Children.Add(topBracket);
                    doorCanvas.Children.Add(botBracket);

                    // Callout
                    DrawCADLine(handleX, handleYCenter + handleHeight / 2.0, handleX + (isLeftHinged ? -60.0 * scale : 60.0 * scale), handleYCenter + handleHeight / 2.0, Brushes.White, 0.75);
                    // The label is pushed 120 mm left when isLeftHinged, so that text that grows
                    // to the right stays on the leaf side of the leader.
                    DrawCADText("D Type Pull Handle (300)", handleX + (isLeftHinged ? -120.0 * scale : 15.0 * scale), handleYCenter + handleHeight / 2.0 - 6, 8, Brushes.LightGray);
                    
                    double hCenterY = handleYCenter + handleHeight / 2.0;
                    // The handle height dimension sits 15 canvas units left of the leaf. The lock
                    // dimension uses 25, so the two stand side by side without overlapping.
                    DrawCADLine(x, hCenterY, x - 15.0, hCenterY, greenBrush, 0.5);
                    DrawCADDimensionVertical(x - 15.0, hCenterY, fflY, "FFL-1120", greenBrush, -12);
                }
            }

            // 4. Lock (Only on active leaf, at exactly 900mm height)
            if (isActiveLeaf)
            {
                if (drawLock)
                {
                    // lockY is the lock's centre line, 900 mm above fflY. The lock is placed 25 mm
                    // from the same edge the handle uses.
                    double lockY = fflY - 900.0 * scale;
                    double lockX = isLeftHinged ? x + w * scale - 25.0 * scale : x + 25.0 * scale;

                    var lockBox = new Rectangle
                    {
                        Width = 12 * scale,
                        Height = 20 * scale,
                        Fill = Brushes.Silver,
                        Stroke = Brushes.DimGray,
                        RadiusX = 2,
                        RadiusY = 2
                    };
                    // The 12×20 mm box is centred on lockX and lockY. The keyhole's top is 2 mm
                    // below centre, so the hole sits in the lower half of the box.
                    Canvas.SetLeft(lockBox, lockX - 6.0 * scale);
                    Canvas.SetTop(lockBox, lockY - 10.0 * scale);
                    doorCanvas.Children.Add(lockBox);

                    var lockKeyhole = new Ellipse
                    {
                        Width = 6 * scale,
                        Height = 6 * scale,
                        Fill = Brushes.DarkGray,
                        Stroke = Brushes.Black,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(lockKeyhole, lockX - 3.0 * scale);
                    Canvas.SetTop(lockKeyhole, lockY + 2.0 * scale);
                    doorCanvas.Children.Add(lockKeyhole);

                    // Callout
                    DrawCADLine(lockX, lockY, lockX + (isLeftHinged ? -60.0 * scale : 60.0 * scale), lockY, Brushes.White, 0.5);
                    // The −110 mm left shift mirrors the handle label, keeping the text inside the
                    // leaf on left-hinged leaves.
                    DrawCADText("Dead Lock-706", lockX + (isLeftHinged ? -110.0 * scale : 15.0 * scale), lockY - 6, 8, Brushes.LightGray);
                    
                    DrawCADLine(x, lockY, x - 25.0, lockY, greenBrush, 0.5);
                    // The dimension runs from the lock centre down to fflY, to the left of the
                    // handle dimension.
                    DrawCADDimensionVertical(x - 25.0, lockY, fflY, "FFL-900", greenBrush, -12);
                }
            }

            // 5. Door Closer (Only on swing doors, on active leaf)
            if (isActiveLeaf && !isSliding)
            {
                // The closer is never drawn on a sliding leaf, even when drawCloser is set,
                // because the enclosing test also requires !isSliding.
                if (drawCloser)
                {
                    double closerWidth = 200 * scale;
                    double closerHeight = 32 * scale;
                    // The 200 mm body sits 30 mm in from the hinge-side edge, at the left when
                    // isLeftHinged. Its top is 10 mm below the leaf top.
                    double closerX = isLeftHinged ? x + 30 * scale : x + w * scale - closerWidth - 30 * scale;
                    double closerY = y + 10 * scale; // top edge of door

                    var closerRect = new Rectangle
                    {
                        Width = closerWidth,
                        Height = closerHeight,
                        Fill = new SolidColorBrush(Color.FromRgb(100, 100, 110)),
                        Stroke = Brushes.Black,
                        StrokeThickness = 0.5,
                        RadiusX = 1,
                        RadiusY = 1
                    };
                    Canvas.SetLeft(closerRect, closerX);
                    Canvas.SetTop(closerRect, closerY);
                    doorCanvas.Children.Add(closerRect);

                    // Spring arm from door top edge to frame
                    var arm = new Line
                    {
                        X1 = closerX + closerWidth / 2.0,
                        Y1 = closerY + closerHeight / 2.0,
                        X2 = isLeftHinged ? closerX - 10 * scale : closerX + closerWidth + 10 * scale,
                        Y2 = y - 5 * scale,
                        Stroke = Brushes.Silver,
                        StrokeThickness = 1.5 * scale
                    };
                    // The arm runs from the body's centre to a point 10 mm past its hinge-side end
                    // and 5 mm above the leaf top, so it crosses the leaf's top edge.
                    doorCanvas.Children.Add(arm);
                }
            }

            // 6. Concealed Flush Bolts on inactive leaf (300mm at the top edge and 200mm at the bottom edge)
            if (!isActiveLeaf)
            {
                // Bolts are drawn only on the inactive leaf, the one that does not get a handle,
                // lock or closer.
                if (drawFlushBolt)
                {
                    double boltWidth = 12 * scale;
                    double boltHeight = 300 * scale;
                    // Both bolts are 12 mm wide and set 10 mm in from the edge: the right edge when
                    // isLeftHinged, otherwise the left edge.
                    double boltX = isLeftHinged ? x + w * scale - 10.0 * scale - boltWidth : x + 10.0 * scale;
                    
                    // Top bolt: 300mm from the top edge
                    double topBoltY = y;
                    var topBolt = new Rectangle
                    {
                        Width = boltWidth,
                        Height = boltHeight,
                        Stroke = Brushes.OrangeRed,
                        StrokeThickness = 0.75,
                        Fill = new SolidColorBrush(Color.FromArgb(40, 239, 68, 68))
                    };
                    Canvas.SetLeft(topBolt, boltX);
                    Canvas.SetTop(topBolt, topBoltY);
                    doorCanvas.Children.Add(topBolt);
                    DrawCADLine(boltX + boltWidth / 2.0, topBoltY + boltHeight / 2.0, boltX + (isLeftHinged ? -80 * scale : 80 * scale), topBoltY + boltHeight / 2.0, Brushes.White, 0.5);
                    // The leader and label go 80 and 90 mm toward the inside of the leaf, or 80
                    // and 150 mm the other way. The wider gap leaves room for text, which extends
                    // rightward from its left position.
                    DrawCADText("Concealed Flush bolt (300)", boltX + (isLeftHinged ? -150 * scale : 90 * scale), topBoltY + boltHeight / 2.0 - 6, 8, Brushes.LightGray);

                    // Bottom bolt: 200mm up from the bottom edge
                    double bottomBoltHeight = 200 * scale;
                    // bottomBoltYCenter is the bolt's top. The 200 mm bolt ends exactly on the
                    // leaf's bottom edge.
                    double bottomBoltYCenter = y + h * scale - bottomBoltHeight;
                    var botBolt = new Rectangle
                    {
                        Width = boltWidth,
                        Height = bottomBoltHeight,
                        Stroke = Brushes.OrangeRed,
                        StrokeThickness = 0.75,
                        Fill = new SolidColorBrush(Color.FromArgb(40, 239, 68, 68))
                    };
                    Canvas.SetLeft(botBolt, boltX);
                    Canvas.SetTop(botBolt, bottomBoltYCenter);
                    doorCanvas.Children.Add(botBolt);
                    // The leader starts at the bolt's vertical midpoint, the same way the top
                    // bolt's leader does.
                    DrawCADLine(boltX + boltWidth / 2.0, bottomBoltYCenter + bottomBoltHeight / 2.0, boltX + (isLeftHinged ? -80 * scale : 80 * scale), bottomBoltYCenter + bottomBoltHeight / 2.0, Brushes.White, 0.5);
                    DrawCADText("Concealed Flush bolt (200)", boltX + (isLeftHinged ? -150 * scale : 90 * scale), bottomBoltYCenter + bottomBoltHeight / 2.0 - 6, 8, Brushes.LightGray);
                }
            }
        }

        // =========================================================================
        // CAD Arrowhead Drawing
        // =========================================================================
        private void DrawCADArrowhead(double fromX, double fromY, double toX, double toY, Brush brush)
        {
            // Draws a filled triangle whose tip is at the from point, with its base 6 units along
            // the direction toward the to point. The to point sets only the direction, not the
            // size.
            double dx = toX - fromX;
            double dy = toY - fromY;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // A near-zero direction cannot be normalised, so nothing is drawn when the points are
            // closer than 0.1 units.
            if (length < 0.1) return;
            
            double ux = dx / length;
            double uy = dy / length;
            
            double arrowLength = 6.0;
            double arrowWidth = 2.5;
            
            Point p1 = new Point(fromX, fromY);
            Point p2 = new Point(fromX + arrowLength * ux, fromY + arrowLength * uy);
            
            // Perpendicular unit vector
            Point p3 = new Point(p2.X - arrowWidth * uy, p2.Y + arrowWidth * ux);
            // Rotating the unit vector by 90° gives (−uy, ux). Offsetting the base centre by ±2.5
            // along it gives the base corners. For example, from (0,0) toward (0,8): u = (0,1),
            // the base centre is (0,6), and the corners are (−2.5,6) and (2.5,6).
            Point p4 = new Point(p2.X + arrowWidth * uy, p2.Y - arrowWidth * ux);
            
            Polygon arrowhead = new Polygon
            {
                Fill = brush
            };
            arrowhead.Points.Add(p1);
            arrowhead.Points.Add(p3);
            arrowhead.Points.Add(p4);
            
            doorCanvas.Children.Add(arrowhead);
        }

        // =========================================================================
        // CAD Dimension Labels
        // =========================================================================
        private void DrawCADDimensionVertical(double x, double y1, double y2, string label, Brush brush, double textOffset = 15.0)
        {
            // Main dimension line
            DrawCADLine(x, y1, x, y2, brush, 0.8);
            
            // Arrowheads at ends
            DrawCADArrowhead(x, y1, x, y1 + 8, brush);
            // The arrow bases go to y1 + 8 and y2 − 8, so both arrows sit inside the line when y1
            // is above y2 on the canvas, as in every call here.
            DrawCADArrowhead(x, y2, x, y2 - 8, brush);
            
            // Extension lines
            DrawCADLine(x - 5, y1, x + 5, y1, brush, 0.5);
            // The short perpendicular ticks at each end are 10 units wide, whatever the scale.
            DrawCADLine(x - 5, y2, x + 5, y2, brush, 0.5);
            
            // Rotated text label directly beside (e.g. 2050, 900, 1400, FFL)
            DrawCADTextRotated(label, x + textOffset, (y1 + y2) / 2.0 - 15, 9, brush, -90);
        }

        /// <summary>
        /// The horizontal counterpart of the vertical dimension. The arrows sit inside the line
        /// when x1 is left of x2, and the label is centred over the midpoint, offset by textOffset
        /// (negative means above).
        /// </summary>
        private void DrawCADDimensionHorizontal(double x1, double x2, double y, string label, Brush brush, double textOffset = -15.0)
        {
            // Main dimension line
            DrawCADLine(x1, y, x2, y, brush, 0.8);
            
            // Arrowheads at ends
            DrawCADArrowhead(x1, y, x1 + 8, y, brush);
            // The base goes toward x2 − 8, so this arrow points right, at x2.
            DrawCADArrowhead(x2, y, x2 - 8, y, brush);
            
            // Extension lines
            DrawCADLine(x1, y - 5, x1, y + 5, brush, 0.5);
            // Both ticks are 10 units tall and centred on the dimension line.
            DrawCADLine(x2, y - 5, x2, y + 5, brush, 0.5);
            
            // Text label
            DrawCADTextCentered(label, (x1 + x2) / 2.0, y + textOffset, 9, brush);
        }

        // =========================================================================
        // CAD Hexagonal Honeycomb Mesh Pattern
        // =========================================================================
        private void DrawHexagonalHoneycombMesh(double cx, double cy, double radius, double size)
        {
            // Centres are compared by squared distance, which avoids a square root for every cell.
            double rSq = radius * radius;
            
            // Horizontal spacing of hexagonal centers = 1.5 * size
            // Vertical spacing of hexagonal centers = size * sqrt(3)
            double dx = size * 1.5;
            // For size = 10, columns are 15 units apart and rows about 17.32 apart. Even columns
            // start their rows at cy − radius, odd columns half a row lower.
            double dy = size * Math.Sqrt(3);
            
            // The loops run one size past the right and bottom bounds. Only centres strictly
            // inside the circle are drawn, so no cells are drawn at all when radius ≤ 0.
            for (double x = cx - radius; x < cx + radius + size; x += dx)
            {
                for (double y = cy - radius + (Math.Round((x - (cx - radius)) / dx) % 2) * dy / 2.0; y < cy + radius + size; y += dy)
                {
                    // distance from center
                    double dist_x = x - cx;
                    double dist_y = y - cy;
                    if (dist_x * dist_x + dist_y * dist_y < rSq)
                    {
                        // Drawing each cell at 95 % of size leaves a thin gap between neighbouring
                        // outlines.
                        DrawSingleHexagon(x, y, size * 0.95);
                    }
                }
            }
        }

        /// <summary>
        /// Vertices are placed every 60° from 0°, so one vertex points right and one points left,
        /// and the top and bottom sides are flat.
        /// </summary>
        private void DrawSingleHexagon(double cx, double cy, double r)
        {
            PointCollection points = new PointCollection();
            for (int i = 0; i < 6; i++)
            {
                // i * π / 3 gives 0°, 60° and so on up to 300°. The polygon closes itself from the
                // last point back to the first.
                double angleRad = i * Math.PI / 3.0;
                double px = cx + r * Math.Cos(angleRad);
                double py = cy + r * Math.Sin(angleRad);
                points.Add(new Point(px, py));
            }
            
            Polygon hex = new Polygon
            {
                Stroke = new SolidColorBrush(Color.FromRgb(249, 115, 22)), // CAD engineering orange
                StrokeThickness = 0.5
            };
            foreach (var p in points) hex.Points.Add(p);
            
            doorCanvas.Children.Add(hex);
        }

        // =========================================================================
        // CAD Section Cutout Hatching
        // =========================================================================
        private void DrawCrossHatching(double left, double top, double width, double height)
        {
            // Lines are 12 canvas units apart, measured along the top edge, and run at 45° because
            // x and y advance by the same height.
            double spacing = 12.0;
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(80, 244, 63, 94)); // soft crimson red hatch
            
            // Diagonal lines sloping down to the right, clipped to the rectangle
            for (double d = -height; d < width; d += spacing)
            {
                double x1 = left + d;
                double y1 = top;
                double x2 = left + d + height;
                double y2 = top + height;
                
                if (x1 < left)
                {
                    // Moving the start right to the left edge moves it down by the same amount,
                    // which keeps the slope at 45°.
                    y1 = top + (left - x1);
                    x1 = left;
                }
                if (x2 > left + width)
                {
                    // When the end is trimmed back to the right edge, it is raised by the amount
                    // trimmed.
                    y2 = top + height - (x2 - (left + width));
                    x2 = left + width;
                }
                
                // A line clipped down to a point or reversed is skipped. For left = 0, width = 24,
                // height = 12: d = −12 collapses to a point and is skipped, and d = 0 and d = 12
                // draw the two diagonals.
                if (y1 < y2)
                {
                    DrawCADLine(x1, y1, x2, y2, brush, 0.5);
                }
            }
        }

        /// <summary>
        /// Every line-based helper in this class routes through this method, so each line becomes
        /// its own child of doorCanvas.
        /// </summary>
        private void DrawCADLine(double x1, double y1, double x2, double y2, Brush stroke, double thickness)
        {
            Line l = new Line
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                Stroke = stroke,
                StrokeThickness = thickness
            };
            doorCanvas.Children.Add(l);
        }

        /// <summary>
        /// Draws an 8×8 slash centred on the given point, from lower-left to upper-right, in the
        /// slate colour also used for the vision dimensions.
        /// </summary>
        private void DrawCADTickSlash(double x, double y)
        {
            Line l = new Line
            {
                X1 = x - 4,
                Y1 = y + 4,
                X2 = x + 4,
                Y2 = y - 4,
                Stroke = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                StrokeThickness = 1.2
            };
            doorCanvas.Children.Add(l);
        }

        private void DrawCADText(string text, double x, double y, double fontSize, Brush brush, FontWeight? weight = null)
        {
            TextBlock tb = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                Foreground = brush
            };
            // A weight is applied only when one is passed; otherwise the TextBlock keeps its
            // default.
            if (weight != null) tb.FontWeight = weight.Value;
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            doorCanvas.Children.Add(tb);
        }

        private void DrawCADTextCentered(string text, double cx, double y, double fontSize, Brush brush)
        {
            TextBlock tb = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                Foreground = brush,
                TextAlignment = TextAlignment.Center
            };
            // The text's width is estimated as length × fontSize × 0.5, and half of that is
            // subtracted from cx. For example, "820" at size 9 moves left by 3 × 9 × 0.25 = 6.75
            // units.
            Canvas.SetLeft(tb, cx - (text.Length * fontSize * 0.25));
            Canvas.SetTop(tb, y);
            doorCanvas.Children.Add(tb);
        }

        private void DrawCADTextRotated(string text, double x, double y, double fontSize, Brush brush, double angle)
        {
            TextBlock tb = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                Foreground = brush
            };
            // A LayoutTransform rotates the text before layout, so Canvas.Left and Canvas.Top
            // position the rotated box. With −90, the text reads from bottom to top.
            tb.LayoutTransform = new RotateTransform(angle);
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            doorCanvas.Children.Add(tb);
        }
    }
}
