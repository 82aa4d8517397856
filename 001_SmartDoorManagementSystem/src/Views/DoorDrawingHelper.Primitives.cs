/*
 * Draws door drawing geometry onto a WPF canvas and records the same shapes into the shared static
 * currentCadScene, so one pass can serve both the screen and the exported scene. Every primitive
 * follows the same order: reject NaN or degenerate input, hand the shape to the scene if one is
 * set, then add a WPF shape if a canvas is given. A null canvas therefore records geometry without
 * drawing it, and a null scene draws without recording. Dimension helpers build on the line, arrow
 * and text primitives. The trained hardware and imported entity routines map drawing coordinates
 * to screen points before they reach the same scene and canvas.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;

using static SmartDoorManagementSystem.TestRunner;



namespace SmartDoorManagementSystem.Views
{
    public partial class DoorDrawingHelper
    {

        /// <summary>
        /// Draws one straight segment in screen coordinates. The NaN check runs before anything is
        /// recorded, so a bad coordinate leaves neither the scene nor the canvas with a partial
        /// shape.
        /// </summary>
        private static void DrawLine(Canvas c, double x1, double y1, double x2, double y2, Brush stroke, double thickness)
        {
            if (double.IsNaN(x1) || double.IsNaN(y1) || double.IsNaN(x2) || double.IsNaN(y2)) return;

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddLine(x1, y1, x2, y2, stroke, thickness);

            if (c != null)
            {
                var ln = new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = stroke, StrokeThickness = thickness };
                c.Children.Add(ln);
            }
        }

        /// <summary>
        /// Draws an unfilled rectangle from its top-left corner. A zero or negative width or height
        /// is rejected, so callers must pass the corner with the smaller coordinates rather than a
        /// reversed box.
        /// </summary>
        private static void DrawRect(Canvas c, double x, double y, double w, double h, Brush stroke, double thickness)
        {
            // Besides NaN coordinates, a zero or negative size returns before the scene is
            // touched, so a collapsed box is never exported.
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0) return;

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddRect(x, y, w, h, stroke, thickness, null);

            if (c != null)
            {
                // The Transparent fill on screen matches the null fill sent to the scene; only the
                // outline is visible.
                var rect = new Rectangle
                {
                    Width = w,
                    Height = h,
                    Stroke = stroke,
                    StrokeThickness = thickness,
                    Fill = Brushes.Transparent
                };
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                c.Children.Add(rect);
            }
        }

        /// <summary>
        /// Same as DrawRect, but it tints the inside with a faint copy of the stroke colour. The
        /// tint is derived only when the stroke is a SolidColorBrush; any other brush gives a null
        /// fill to the scene and a transparent fill on screen.
        /// </summary>
        private static void DrawFilledRect(Canvas c, double x, double y, double w, double h, Brush stroke, double thickness)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0) return;

            SolidColorBrush fillBrush = null;
            if (stroke is SolidColorBrush scb)
            {
                Color col = scb.Color;
                // Alpha 40 out of 255 keeps the stroke's RGB but makes the fill about 16% opaque,
                // e.g. an opaque red stroke gives a fill of ARGB (40,255,0,0).
                fillBrush = new SolidColorBrush(Color.FromArgb(40, col.R, col.G, col.B));
                // Freezing makes the brush immutable, so the scene and the canvas rectangle can
                // both hold this one instance.
                fillBrush.Freeze();
            }

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddRect(x, y, w, h, stroke, thickness, fillBrush);

            if (c != null)
            {
                var rect = new Rectangle
                {
                    Width = w,
                    Height = h,
                    Stroke = stroke,
                    StrokeThickness = thickness,
                    Fill = fillBrush ?? Brushes.Transparent
                };
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                c.Children.Add(rect);
            }
        }

        /// <summary>
        /// Draws a circle from its centre and radius. WPF places an Ellipse by its bounding box, so
        /// the box is 2r wide and its corner is offset by r from the centre.
        /// </summary>
        private static void DrawCircle(Canvas c, double cx, double cy, double r, Brush stroke, double thickness)
        {
            // A zero or negative radius returns early, so a point-sized circle is never recorded
            // or drawn.
            if (double.IsNaN(cx) || double.IsNaN(cy) || double.IsNaN(r) || r <= 0) return;

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddCircle(cx, cy, r, stroke, thickness, null);

            if (c != null)
            {
                var ellipse = new Ellipse
                {
                    Width = r * 2,
                    Height = r * 2,
                    Stroke = stroke,
                    StrokeThickness = thickness,
                    Fill = Brushes.Transparent
                };
                Canvas.SetLeft(ellipse, cx - r);
                Canvas.SetTop(ellipse, cy - r);
                c.Children.Add(ellipse);
            }
        }

        /// <summary>
        /// Draws a closed, lightly tinted polygon. An empty or null point collection draws nothing,
        /// but a single point is still passed through.
        /// </summary>
        private static void DrawPolygon(Canvas c, PointCollection pts, Brush stroke, double thickness)
        {
            if (pts == null || pts.Count == 0) return;

            SolidColorBrush fillBrush = null;
            if (stroke is SolidColorBrush scb)
            {
                Color col = scb.Color;
                // Alpha 30 gives a slightly fainter tint than DrawFilledRect's 40. A non-solid
                // stroke leaves the fill null or transparent.
                fillBrush = new SolidColorBrush(Color.FromArgb(30, col.R, col.G, col.B));
                fillBrush.Freeze();
            }

            if (DoorDrawingHelper.currentCadScene != null)
            {
                // The scene takes a plain Point array, so the points are copied out. The canvas
                // polygon below keeps the caller's PointCollection itself.
                var gPts = new System.Windows.Point[pts.Count];
                pts.CopyTo(gPts, 0);
                // The final true marks the polyline as closed, which matches the WPF Polygon drawn
                // on screen.
                DoorDrawingHelper.currentCadScene.AddPolyline(gPts, stroke, thickness, fillBrush, true);
            }

            if (c != null)
            {
                var poly = new System.Windows.Shapes.Polygon
                {
                    Points = pts,
                    Stroke = stroke,
                    StrokeThickness = thickness,
                    Fill = fillBrush ?? Brushes.Transparent
                };
                c.Children.Add(poly);
            }
        }

        /// <summary>
        /// Draws a filled triangular arrowhead whose tip sits at (tipX, tipY). The body extends
        /// from the tip in the direction opposite to (dirX, dirY). The direction is used as given,
        /// so a non-unit vector scales both the length and the width. For example, a tip at
        /// (100,50) with direction (1,0), length 6 and halfWidth 1.8 gives base corners (94,51.8)
        /// and (94,48.2).
        /// </summary>
        private static void DrawDimensionArrow(Canvas c, double tipX, double tipY, double dirX, double dirY, Brush brush, double length = 6.0, double halfWidth = 1.8)
        {
            if (double.IsNaN(tipX) || double.IsNaN(tipY) || brush == null) return;

            // The arrow tip sits exactly at the dimension line end.
            // The back base is pulled BACK along the opposite of the direction vector.
            double tailX = tipX - (dirX * length);
            double tailY = tipY - (dirY * length);

            // Calculate lateral vector perpendicular to the direction
            double nx = -dirY;
            double ny = dirX;

            var pts1 = new System.Windows.Point[] {
            new System.Windows.Point(tipX, tipY),
            new System.Windows.Point(tailX + (nx * halfWidth), tailY + (ny * halfWidth)),
            new System.Windows.Point(tailX - (nx * halfWidth), tailY - (ny * halfWidth))
        };

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddPolyline(pts1, brush, 0.5, brush, true);

            if (c != null)
            {
                var pc = new PointCollection(pts1);
                var poly = new System.Windows.Shapes.Polygon
                {
                    Points = pc,
                    Stroke = brush,
                    StrokeThickness = 0.5,
                    Fill = brush
                };
                c.Children.Add(poly);
            }
        }

        /// <summary>
        /// Draws a horizontal dimension between x1 and x2 at height y. The endpoints may come in
        /// either order because they are sorted first. A span under 2 units is skipped entirely.
        /// The line, the two 10-unit end ticks, the arrows and the label all go through the shared
        /// primitives, so they are recorded in the scene as well.
        /// </summary>
        private static void DrawHDim(Canvas c, double x1, double x2, double y, string text, Brush lineBrush, Brush textBrush)
        {
            if (double.IsNaN(x1) || double.IsNaN(x2) || double.IsNaN(y) || Math.Abs(x2 - x1) < 2) return;
            double minX = Math.Min(x1, x2);
            double maxX = Math.Max(x1, x2);
            double d = maxX - minX;

            DrawLine(c, minX, y, maxX, y, lineBrush, 0.8);
            DrawLine(c, minX, y - 5, minX, y + 5, lineBrush, 0.5);
            DrawLine(c, maxX, y - 5, maxX, y + 5, lineBrush, 0.5);

            // Arrow size shrinks with short spans. For d=10, arrowLen = min(6, 4) = 4 and halfW =
            // max(1.2, 1.28) = 1.28. For d=30 the caps apply: arrowLen 6 and halfW 1.92.
            double arrowLen = Math.Min(6.0, d / 2.5);
            double arrowHalfW = Math.Max(1.2, arrowLen * 0.32);

            // At 14 units or more there is room for both heads inside the span. Each is given an
            // outward direction, so its body lies inside the line and its tip rests on the tick.
            if (d >= 14.0)
            {
                // Standard inside arrows
                DrawDimensionArrow(c, minX, y, -1.0, 0, lineBrush, arrowLen, arrowHalfW);
                DrawDimensionArrow(c, maxX, y, 1.0, 0, lineBrush, arrowLen, arrowHalfW);
            }
            else
            {
                // Outside arrows
                DrawLine(c, minX - 8, y, minX, y, lineBrush, 0.8);
                DrawLine(c, maxX, y, maxX + 8, y, lineBrush, 0.8);
                DrawDimensionArrow(c, minX, y, 1.0, 0, lineBrush, Math.Min(5.0, arrowLen), arrowHalfW);
                DrawDimensionArrow(c, maxX, y, -1.0, 0, lineBrush, Math.Min(5.0, arrowLen), arrowHalfW);
            }

            // The label is centred horizontally on the span and sits 2 units above the line.
            // AddCadText also centres it vertically on that point.
            AddCadText(c, text, (minX + maxX) / 2, y - 2, textBrush, 7.5, true);
        }

        /// <summary>
        /// Vertical counterpart of DrawHDim. It also accepts an optional x_base, the position the
        /// measured feature sits at, and a textYOffset that nudges the label along the line. The
        /// span and arrow rules are the same: below 2 units nothing is drawn, and below 14 the
        /// arrows go outside.
        /// </summary>
        private static void DrawVDim(Canvas c, double y1, double y2, double x, string text, Brush lineBrush, Brush textBrush, double x_base = double.NaN, double textYOffset = 0.0)
        {
            if (double.IsNaN(x) || double.IsNaN(y1) || double.IsNaN(y2) || Math.Abs(y2 - y1) < 2) return;
            double minY = Math.Min(y1, y2);
            double maxY = Math.Max(y1, y2);
            double d = maxY - minY;

            DrawLine(c, x, minY, x, maxY, lineBrush, 0.8);

            double exLeft, exRight;
            if (!double.IsNaN(x_base))
            {
                // Extension lines reach from the base position to just past the dimension line.
                exLeft = Math.Min(x - 5.0, x_base);
                exRight = Math.Max(x + 5.0, x_base);
                DrawLine(c, exLeft, minY, exRight, minY, lineBrush, 0.5);
                DrawLine(c, exLeft, maxY, exRight, maxY, lineBrush, 0.5);
            }
            else
            {
                // With no base given (NaN default), the end ticks are plain 10-unit marks centred
                // on the dimension line.
                DrawLine(c, x - 5.0, minY, x + 5.0, minY, lineBrush, 0.5);
                DrawLine(c, x - 5.0, maxY, x + 5.0, maxY, lineBrush, 0.5);
            }

            double arrowLen = Math.Min(6.0, d / 2.5);
            double arrowHalfW = Math.Max(1.2, arrowLen * 0.32);

            if (d >= 14.0)
            {
                // Standard inside arrows
                DrawDimensionArrow(c, x, minY, 0, -1.0, lineBrush, arrowLen, arrowHalfW);
                DrawDimensionArrow(c, x, maxY, 0, 1.0, lineBrush, arrowLen, arrowHalfW);
            }
            else
            {
                // Outside arrows
                DrawLine(c, x, minY - 8, x, minY, lineBrush, 0.8);
                DrawLine(c, x, maxY, x, maxY + 8, lineBrush, 0.8);
                DrawDimensionArrow(c, x, minY, 0, 1.0, lineBrush, Math.Min(5.0, arrowLen), arrowHalfW);
                DrawDimensionArrow(c, x, maxY, 0, -1.0, lineBrush, Math.Min(5.0, arrowLen), arrowHalfW);
            }

            // The label is centred at 4 units to the left of the line, at the midpoint plus
            // textYOffset. It is not rotated.
            AddCadText(c, text, x - 4, (minY + maxY) / 2 + textYOffset, textBrush, 7.5, true);
        }

        /// <summary>
        /// Places a label so that (x, y) is its vertical centre, and also its horizontal centre
        /// when center is true. Otherwise x is the left edge. Empty or null text and NaN positions
        /// are ignored.
        /// </summary>
        private static void AddCadText(Canvas c, string text, double x, double y, Brush brush, double fontSize, bool center = false)
        {
            if (string.IsNullOrEmpty(text) || double.IsNaN(x) || double.IsNaN(y)) return;

            if (DoorDrawingHelper.currentCadScene != null)
                DoorDrawingHelper.currentCadScene.AddText(text, x, y, brush, fontSize, center, true);

            if (c != null)
            {
                var tb = new TextBlock
                {
                    Text = text,
                    Foreground = brush,
                    FontSize = fontSize,
                    FontWeight = FontWeights.SemiBold,
                    FontFamily = new FontFamily("Consolas")
                };
                try
                {
                    // Measuring with unbounded space yields the text's natural size, which is
                    // needed to shift it by half its width and height before it is placed.
                    tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    var sz = tb.DesiredSize;
                    double left = center ? (x - sz.Width / 2.0) : x;
                    Canvas.SetLeft(tb, left);
                    Canvas.SetTop(tb, y - sz.Height / 2.0);
                }
                catch
                {
                    // If measuring throws, the block falls back to using (x, y) as its top-left
                    // corner, so the label is still shown, only offset.
                    Canvas.SetLeft(tb, x);
                    Canvas.SetTop(tb, y);
                }
                c.Children.Add(tb);
            }
        }


        /// <summary>
        /// Picks which trained part of a hardware model to use. It walks a fixed priority list and
        /// returns the first trained part whose DoorPartName matches, ignoring spaces and case. If
        /// none match, it falls back to the first trained part in list order. It returns null when
        /// the model, its list, or every trained flag is missing.
        /// </summary>
        private static TestRunner.HardwarePartTraining GetActivePartTraining(TestRunner.HardwareModelDesign hm)
        {
            if (hm == null || hm.PartTrainings == null) return null;
            
            var priorityNames = new[] { 
                "Active Cover", "Cover Skin", "Inactive Cover",
                "Active Base", "Base Skin", "Inactive Base",
                "Frame Right", "Frame Left", "Frame Header", "Frame Bottom"
            };

            foreach (var pName in priorityNames)
            {
                // Both names have their spaces removed before the case-insensitive compare, so a
                // stored name of "activecover" or "ActiveCover" matches "Active Cover". A null
                // name is treated as empty and never matches.
                var match = hm.PartTrainings.Find(p => (p.DoorPartName ?? "").Replace(" ", "").Equals(pName.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) && p.IsTrained);
                if (match != null) return match;
            }

            return hm.PartTrainings.Find(p => p.IsTrained);
        }


        /// <summary>
        /// Computes the axis-aligned bounding box of the chosen DXF entities and returns its centre
        /// and size. The outputs stay at zero when the inputs are null or empty, or when no listed
        /// index yields any geometry. Indices outside the list are skipped without error.
        /// </summary>
        private static void ComputeHwPartCenter(System.Collections.Generic.List<DxfEntity> dxfEntities, System.Collections.Generic.List<int> partIndices, out double centerX, out double centerY, out double width, out double height)
        {
            centerX = 0; centerY = 0; width = 0; height = 0;
            if (dxfEntities == null || partIndices == null || partIndices.Count == 0) return;

            // The min values start at MaxValue and the max values at MinValue, so the first
            // contributing coordinate sets both ends.
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;

            foreach (int idx in partIndices)
            {
                if (idx >= 0 && idx < dxfEntities.Count)
                {
                    DxfEntity ent = dxfEntities[idx];
                    if (ent.Points != null && ent.Points.Count > 0)
                    {
                        foreach (var pt in ent.Points)
                        {
                            minX = Math.Min(minX, pt.X);
                            maxX = Math.Max(maxX, pt.X);
                            minY = Math.Min(minY, pt.Y);
                            maxY = Math.Max(maxY, pt.Y);
                        }
                    }
                    else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                    {
                        minX = Math.Min(minX, ent.CenterX - ent.Radius);
                        maxX = Math.Max(maxX, ent.CenterX + ent.Radius);
                        minY = Math.Min(minY, ent.CenterY - ent.Radius);
                        maxY = Math.Max(maxY, ent.CenterY + ent.Radius);
                    }
                }
            }

            // This holds only if at least one coordinate was seen. Otherwise the sentinels are
            // still inverted and the zeros set above are kept. For example, points (0,0) and
            // (10,4) give width 10, height 4 and centre (5,2).
            if (minX <= maxX && minY <= maxY)
            {
                width = maxX - minX;
                height = maxY - minY;
                centerX = minX + width / 2.0;
                centerY = minY + height / 2.0;
            }
        }

        /// <summary>
        /// Places a trained hardware outline on the door. Each entity is shifted so that (refX,
        /// centerY) becomes its origin and its X is stretched by scaleX. It is then mirrored when
        /// signMultiplier is negative, moved to (sideActualX, targetY) in world units, and finally
        /// mapped to the screen by MX and MY. Only LINE, LWPOLYLINE, CIRCLE and ARC are handled,
        /// and other types are silently skipped.
        /// </summary>
        private static void DrawTrainedHwGeometry(Canvas canvas, System.Collections.Generic.List<DxfEntity> dxfEntities, System.Collections.Generic.List<int> partIndices, double refX, double centerY, double sideActualX, double signMultiplier, double targetY, double scale, Func<double, double> MX, Func<double, double> MY, Brush strokeBrush, double scaleX = 1.0)
        {
          if (dxfEntities == null || partIndices == null || partIndices.Count == 0) return;

            foreach (int idx in partIndices)
            {
                if (idx >= 0 && idx < dxfEntities.Count)
                {
                    DxfEntity ent = dxfEntities[idx];

            
                    if (ent.Type == "LINE" && ent.Points.Count >= 2)
                    {
                        double localX1 = (ent.Points[0].X - refX) * scaleX;
                        double localY1 = ent.Points[0].Y - centerY;
                        double localX2 = (ent.Points[1].X - refX) * scaleX;
                        double localY2 = ent.Points[1].Y - centerY;

                        // With signMultiplier -1, a point 10 units to the right of refX lands 10
                        // units (times scaleX) to the left of sideActualX. This mirrors the part
                        // for the other side of the door.
                        double worldX1 = sideActualX + (signMultiplier * localX1);
                        double worldY1 = targetY + localY1;
                        double worldX2 = sideActualX + (signMultiplier * localX2);
                        double worldY2 = targetY + localY2;

                        DrawLine(canvas, MX(worldX1), MY(worldY1), MX(worldX2), MY(worldY2), strokeBrush, 1.0);
               
                    }
                    else if (ent.Type == "LWPOLYLINE" && ent.Points.Count > 0)
                    {
                        // Every polyline here is recorded and drawn open or closed according to
                        // its closed flag. The same transformed points go both to the scene array
                        // and to the screen collection.
                        PointCollection screenPts = new PointCollection();
                        Point[] gPts = new System.Windows.Point[ent.Points.Count];
                        for (int p = 0; p < ent.Points.Count; p++)
                        {
                            double localX = (ent.Points[p].X - refX) * scaleX;
                            double localY = ent.Points[p].Y - centerY;
                            double worldX = sideActualX + (signMultiplier * localX);
                            double worldY = targetY + localY;
                            var pt = new Point(MX(worldX), MY(worldY));
                            screenPts.Add(pt);
                            gPts[p] = pt;
                        }
                        if (DoorDrawingHelper.currentCadScene != null)
                            DoorDrawingHelper.currentCadScene.AddPolyline(gPts, strokeBrush, 1.0, null, ent.IsClosed);
                        if (canvas != null)
                        {
                            var poly = ent.IsClosed
                                ? (System.Windows.Shapes.Shape)new System.Windows.Shapes.Polygon { Points = screenPts, Stroke = strokeBrush, StrokeThickness = 1.0, Fill = Brushes.Transparent }
                                : new System.Windows.Shapes.Polyline { Points = screenPts, Stroke = strokeBrush, StrokeThickness = 1.0, Fill = Brushes.Transparent };
                            canvas.Children.Add(poly);
                        }
                    }
                    else if (ent.Type == "CIRCLE")
                    {
                        double localX = (ent.CenterX - refX) * scaleX;
                        double localY = ent.CenterY - centerY;
                        // The radius is left in drawing units and multiplied by scale for the
                        // screen, not by scaleX. A circle therefore stays round even when the
                        // outline is stretched horizontally.
                        double r = ent.Radius;
                        double worldX = sideActualX + (signMultiplier * localX);
                        double worldY = targetY + localY;
                        // The circle goes to the scene and canvas directly rather than through
                        // DrawCircle. It uses the same screen centre and scaled radius.
                        if (DoorDrawingHelper.currentCadScene != null)
                            DoorDrawingHelper.currentCadScene.AddCircle(MX(worldX), MY(worldY), r * scale, strokeBrush, 1.0, null);
                        if (canvas != null)
                        {
                            var ellipse = new Ellipse { Width = r * 2 * scale, Height = r * 2 * scale, Stroke = strokeBrush, StrokeThickness = 1.0, Fill = Brushes.Transparent };
                            Canvas.SetLeft(ellipse, MX(worldX) - r * scale);
                            Canvas.SetTop(ellipse, MY(worldY) - r * scale);
                            canvas.Children.Add(ellipse);
                        }
                    }
                    else if (ent.Type == "ARC")
                    {
                        double localX = (ent.CenterX - refX) * scaleX;
                        double localY = ent.CenterY - centerY;
                        double r = ent.Radius;
                        double worldX = sideActualX + (signMultiplier * localX);
                        double worldY = targetY + localY;
                        
                        double localStart = ent.StartAngle;
                        double localEnd = ent.EndAngle;
                        // Mirroring the X axis turns an angle a into 180-a, and swapping start and
                        // end keeps the sweep running counter-clockwise. For example, an arc from
                        // 0 to 90 degrees becomes one from 90 to 180.
                        if (signMultiplier < 0)
                        {
                            double tEnd = 180.0 - ent.EndAngle;
                            double tStart = 180.0 - ent.StartAngle;
                            localStart = tEnd;
                            localEnd = tStart;
                        }
                        
                        double sRad = localStart * Math.PI / 180.0;
                        double eRad = localEnd * Math.PI / 180.0;
                        // When the end angle is below the start, the arc crosses 0 degrees, so a
                        // full turn is added. For example, 300 to 30 becomes 300 to 390, a
                        // 90-degree sweep.
                        if (eRad < sRad) eRad += 2 * Math.PI;
                        int steps = 24;
                        var screenPts = new PointCollection();
                        Point[] gPts = new System.Windows.Point[steps + 1];
                        for (int i = 0; i <= steps; i++)
                        {
                            // The arc is approximated by 24 equal segments (25 points). Each point
                            // is computed in world units with the unscaled radius, then mapped
                            // through MX and MY like the other vertices.
                            double theta = sRad + (eRad - sRad) * i / steps;
                            double px = worldX + r * Math.Cos(theta);
                            double py = worldY + r * Math.Sin(theta);
                            var pt = new Point(MX(px), MY(py));
                            screenPts.Add(pt);
                            gPts[i] = pt;
                        }
                        if (DoorDrawingHelper.currentCadScene != null)
                            DoorDrawingHelper.currentCadScene.AddPolyline(gPts, strokeBrush, 1.0, null, false);
                        if (canvas != null)
                        {
                            var arcPoly = new System.Windows.Shapes.Polyline { Points = screenPts, Stroke = strokeBrush, StrokeThickness = 1.0, Fill = System.Windows.Media.Brushes.Transparent };
                            canvas.Children.Add(arcPoly);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws one imported DXF entity through a caller-supplied transform that turns drawing
        /// coordinates into screen points. Lines and circles reuse DrawLine and DrawCircle, so
        /// their NaN and size checks apply. Polylines and arcs are built here. Entities of other
        /// types, a polyline with fewer than two points, or a null transform draw nothing.
        /// </summary>
        private static void DrawTransformedDxfEntity(Canvas canvas, DxfEntity ent, Func<double, double, System.Windows.Point> transform, Brush strokeBrush, double thickness, double scale)
        {
            if (ent == null || transform == null) return;
            if (ent.Type == "LINE" && ent.Points != null && ent.Points.Count >= 2)
            {
                var p1 = transform(ent.Points[0].X, ent.Points[0].Y);
                var p2 = transform(ent.Points[1].X, ent.Points[1].Y);
                DrawLine(canvas, p1.X, p1.Y, p2.X, p2.Y, strokeBrush, thickness);
            }
            else if ((ent.Type == "LWPOLYLINE" || ent.Type == "POLYLINE") && ent.Points != null && ent.Points.Count > 1)
            {
                var screenPts = new PointCollection();
                var gPts = new System.Windows.Point[ent.Points.Count];
                for (int i = 0; i < ent.Points.Count; i++)
                {
                    var pt = transform(ent.Points[i].X, ent.Points[i].Y);
                    screenPts.Add(pt);
                    gPts[i] = pt;
                }
                if (DoorDrawingHelper.currentCadScene != null)
                    DoorDrawingHelper.currentCadScene.AddPolyline(gPts, strokeBrush, thickness, null, ent.IsClosed);
                if (canvas != null)
                {
                    if (ent.IsClosed)
                    {
                        var poly = new System.Windows.Shapes.Polygon { Points = screenPts, Stroke = strokeBrush, StrokeThickness = thickness, Fill = Brushes.Transparent };
                        canvas.Children.Add(poly);
                    }
                    else
                    {
                        var poly = new System.Windows.Shapes.Polyline { Points = screenPts, Stroke = strokeBrush, StrokeThickness = thickness, Fill = Brushes.Transparent };
                        canvas.Children.Add(poly);
                    }
                }
            }
            else if (ent.Type == "CIRCLE")
            {
                var center = transform(ent.CenterX, ent.CenterY);
                // Only the centre goes through the transform; the radius is multiplied by scale
                // directly.
                double r = ent.Radius * scale;
                DrawCircle(canvas, center.X, center.Y, r, strokeBrush, thickness);
            }
            else if (ent.Type == "ARC")
            {
                var center = transform(ent.CenterX, ent.CenterY);
                double r = ent.Radius * scale;
                double sRad = ent.StartAngle * Math.PI / 180.0;
                double eRad = ent.EndAngle * Math.PI / 180.0;
                // Same wrap as the trained arc: an end angle below the start adds 360 degrees so
                // the sweep stays counter-clockwise and positive.
                if (eRad < sRad) eRad += 2 * Math.PI;
                int steps = 24;
                var screenPts = new PointCollection();
                var gPts = new System.Windows.Point[steps + 1];
                for (int i = 0; i <= steps; i++)
                {
                    double theta = sRad + (eRad - sRad) * i / steps;
                    double px = center.X + r * Math.Cos(theta);
                    // The sine term is subtracted because screen Y grows downward. Angles that
                    // increase counter-clockwise in the drawing therefore move upward on screen.
                    double py = center.Y - r * Math.Sin(theta);
                    var pt = new System.Windows.Point(px, py);
                    screenPts.Add(pt);
                    gPts[i] = pt;
                }
                if (DoorDrawingHelper.currentCadScene != null)
                    DoorDrawingHelper.currentCadScene.AddPolyline(gPts, strokeBrush, thickness, null, false);
                if (canvas != null)
                {
                    var arcPoly = new Polyline { Points = screenPts, Stroke = strokeBrush, StrokeThickness = thickness, Fill = Brushes.Transparent };
                    canvas.Children.Add(arcPoly);
                }
            }
        }
        /// <summary>
        /// Draws many imported entities at once. Lines, polylines and arcs are still recorded in
        /// the scene one by one. On screen, however, their segments are grouped by stroke and
        /// thickness into one Path per group, instead of one shape per entity. Circles and any
        /// other kinds fall through to DrawTransformedDxfEntity and are added to the canvas
        /// immediately, which puts them beneath the batched paths added at the end.
        /// </summary>
        private static void DrawTransformedDxfEntityBatch(Canvas canvas, IEnumerable<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper> wrappers, Func<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper, Brush> getBrush, Func<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper, double> getThickness, Func<double, double, System.Windows.Point> transform, double scale)
        {
            if (wrappers == null || transform == null) return;
            var batches = new Dictionary<DxfBatchKey, System.Collections.Generic.List<Tuple<System.Windows.Point, System.Windows.Point>>>();
            foreach (var wrapper in wrappers)
            {
                // Dimension, text and label parts are skipped both by the wrapper's PartType and
                // by the entity's own Type. This routine therefore never draws or records
                // annotations.
                if (wrapper == null || wrapper.PartType == "DIM" || wrapper.PartType == "TEXT" || wrapper.PartType == "LABEL") continue;
                var ent = wrapper.Entity;
                if (ent == null || ent.Type == "TEXT" || ent.Type == "MTEXT" || ent.Type == "DIMENSION") continue;
                // Without a brush or thickness callback, entities default to a White stroke of
                // 1.0, so they still fall into a single shared group.
                Brush stroke = getBrush != null ? getBrush(wrapper) : Brushes.White;
                double thickness = getThickness != null ? getThickness(wrapper) : 1.0;
                // The key pairs the resolved brush with the thickness. Entities whose keys are
                // found equal in the dictionary below share one Path.
                var key = new DxfBatchKey { Stroke = stroke, Thickness = thickness };
                if (ent.Type == "LINE" && ent.Points != null && ent.Points.Count >= 2)
                {
                    var p1 = transform(ent.Points[0].X, ent.Points[0].Y);
                    var p2 = transform(ent.Points[1].X, ent.Points[1].Y);
                    if (DoorDrawingHelper.currentCadScene != null)
                        DoorDrawingHelper.currentCadScene.AddLine(p1.X, p1.Y, p2.X, p2.Y, stroke, thickness);
                    if (canvas != null)
                    {
                        
                            if (!batches.TryGetValue(key, out var list))
                            {
                                list = new System.Collections.Generic.List<Tuple<System.Windows.Point, System.Windows.Point>>();
                                batches[key] = list;
                            }
                                // Each segment is kept as a start and end pair rather than as a
                                // joined polyline, so segments from unrelated entities can share
                                // one geometry.
                                list.Add(new Tuple<System.Windows.Point, System.Windows.Point>(p1, p2));
                        
                    }
                    continue;
                }
                if ((ent.Type == "LWPOLYLINE" || ent.Type == "POLYLINE") && ent.Points != null && ent.Points.Count > 1)
                {
                    var trans = new System.Windows.Point[ent.Points.Count];
                    for (int i = 0; i < ent.Points.Count; i++)
                        trans[i] = transform(ent.Points[i].X, ent.Points[i].Y);
                    if (DoorDrawingHelper.currentCadScene != null)
                        DoorDrawingHelper.currentCadScene.AddPolyline(trans, stroke, thickness, null, ent.IsClosed);
                    if (canvas != null)
                    {
                        
                            if (!batches.TryGetValue(key, out var list))
                            {
                                list = new System.Collections.Generic.List<Tuple<System.Windows.Point, System.Windows.Point>>();
                                batches[key] = list;
                            }
                            for (int i = 0; i < trans.Length - 1; i++)
                                list.Add(new Tuple<System.Windows.Point, System.Windows.Point>(trans[i], trans[i + 1]));
                            // A closed polyline adds the closing segment from its last point back
                            // to the first, but only with more than two points. A two-point closed
                            // shape would just repeat its one segment.
                            if (ent.IsClosed && trans.Length > 2)
                                list.Add(new Tuple<System.Windows.Point, System.Windows.Point>(trans[trans.Length - 1], trans[0]));
                        
                    }
                    continue;
                }
                if (ent.Type == "ARC")
                {
                    var center = transform(ent.CenterX, ent.CenterY);
                    double r = ent.Radius * scale;
                    double sRad = ent.StartAngle * Math.PI / 180.0;
                    double eRad = ent.EndAngle * Math.PI / 180.0;
                    if (eRad < sRad) eRad += 2 * Math.PI;
                    int steps = 24;
                    var trans = new System.Windows.Point[steps + 1];
                    for (int i = 0; i <= steps; i++)
                    {
                        double theta = sRad + (eRad - sRad) * i / steps;
                        // The arc is sampled into 24 segments, as in DrawTransformedDxfEntity,
                        // using the same downward-Y correction.
                        trans[i] = new System.Windows.Point(center.X + r * Math.Cos(theta), center.Y - r * Math.Sin(theta));
                    }
                    if (DoorDrawingHelper.currentCadScene != null)
                        DoorDrawingHelper.currentCadScene.AddPolyline(trans, stroke, thickness, null, false);
                    if (canvas != null)
                    {
                        
                            if (!batches.TryGetValue(key, out var list))
                            {
                                list = new System.Collections.Generic.List<Tuple<System.Windows.Point, System.Windows.Point>>();
                                batches[key] = list;
                            }
                            for (int i = 0; i < steps; i++)
                                list.Add(new Tuple<System.Windows.Point, System.Windows.Point>(trans[i], trans[i + 1]));
                        
                    }
                    continue;
                }
                DrawTransformedDxfEntity(canvas, ent, transform, stroke, thickness, scale);
            }
            if (canvas != null)
            {
                foreach (var batch in batches)
                {
                    if (batch.Value.Count == 0) continue;
                    // One StreamGeometry per group holds every segment as its own open, unfilled
                    // figure, so separate entities are never joined by stray connecting lines.
                    var geom = new System.Windows.Media.StreamGeometry();
                    using (var ctx = geom.Open())
                    {
                        foreach (var segment in batch.Value)
                        {
                            ctx.BeginFigure(segment.Item1, false, false);
                            ctx.LineTo(segment.Item2, true, false);
                        }
                    }
                    // Freezing the finished geometry makes it read-only before it is given to the
                    // Path.
                    geom.Freeze();
                    var path = new System.Windows.Shapes.Path { Data = geom, Stroke = batch.Key.Stroke, StrokeThickness = batch.Key.Thickness };
                    canvas.Children.Add(path);
                }
            }
        }
    }
}
