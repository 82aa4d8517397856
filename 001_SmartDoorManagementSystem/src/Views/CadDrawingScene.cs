/*
 * Collects door geometry as an ordered list of draw items in world coordinates and keeps a running
 * bounding box of everything added. Each Add method first drops input it cannot draw, such as NaN
 * coordinates, non-positive sizes or empty text. It then freezes a pen built from the given brush
 * and thickness, appends one item, and widens SceneBounds through IncludePoint. The viewport
 * control reads Items in list order to paint them, so later items paint over earlier ones, and it
 * reads SceneBounds to fit the view.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace SmartDoorManagementSystem.Views
{
    // Base class for CAD draw commands
    public abstract class CadSceneItem 
    {
    }

    public class CadLineItem : CadSceneItem
    {
        public Point P1, P2;
        public System.Windows.Media.Pen StrokePen;
    }

    public class CadRectItem : CadSceneItem
    {
        public Rect Bounds;
        public System.Windows.Media.Pen StrokePen;
        public System.Windows.Media.Brush FillBrush;
    }

    public class CadEllipseItem : CadSceneItem
    {
        public Point Center;
        public double RadiusX, RadiusY;
        public System.Windows.Media.Pen StrokePen;
        public System.Windows.Media.Brush FillBrush;
    }

    public class CadPolylineItem : CadSceneItem
    {
        public Point[] Points;
        public System.Windows.Media.Pen StrokePen;
        public System.Windows.Media.Brush FillBrush;
        public bool IsClosed;
    }

    public class CadTextItem : CadSceneItem
    {
        public string Text;
        public Point Position;
        public System.Windows.Media.Brush Foreground;
        public double FontSize;
        public bool IsCentered;
        public bool IsBold;
    }

    public class CadDrawingScene
    {
        /// <summary>
        /// List order is paint order. The list is public, so items appended to it directly skip the
        /// bounds update that the Add methods perform.
        /// </summary>
        public List<CadSceneItem> Items = new System.Collections.Generic.List<CadSceneItem>();
        /// <summary>
        /// Stays Rect.Empty until the first item is added, which is why readers test IsEmpty before
        /// using its X, Y, Width or Height.
        /// </summary>
        public Rect SceneBounds = Rect.Empty;

        public void AddLine(double x1, double y1, double x2, double y2, Brush stroke, double thickness)
        {
            // A NaN coordinate drops the whole line, so it adds neither an item nor any bounds.
            if (double.IsNaN(x1) || double.IsNaN(y1) || double.IsNaN(x2) || double.IsNaN(y2)) return;

            var pen = new System.Windows.Media.Pen(stroke, thickness);
            // Freezing makes the pen read-only, so the render pass can read its brush and
            // thickness without change tracking.
            pen.Freeze();
            Items.Add(new CadLineItem { P1 = new Point(x1, y1), P2 = new Point(x2, y2), StrokePen = pen });
            IncludePoint(x1, y1);
            IncludePoint(x2, y2);
        }

        public void AddRect(double x, double y, double w, double h, Brush stroke, double thickness, Brush fill = null)
        {
            // Any rect with zero or negative width or height is ignored, so w = 0 adds nothing at
            // all.
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0) return;

            // A null stroke leaves the pen null, which draws the fill only; a null fill draws the
            // outline only.
            var pen = stroke != null ? new System.Windows.Media.Pen(stroke, thickness) : null;
            if (pen != null) pen.Freeze();

            Items.Add(new CadRectItem { 
                Bounds = new Rect(x, y, w, h), 
                StrokePen = pen, 
                FillBrush = fill 
            });
            IncludePoint(x, y);
            IncludePoint(x + w, y + h);
        }

        public void AddCircle(double cx, double cy, double r, Brush stroke, double thickness, Brush fill = null)
        {
            if (double.IsNaN(cx) || double.IsNaN(cy) || double.IsNaN(r) || r <= 0) return;

            var pen = stroke != null ? new System.Windows.Media.Pen(stroke, thickness) : null;
            if (pen != null) pen.Freeze();

            Items.Add(new CadEllipseItem { 
                Center = new Point(cx, cy), 
                RadiusX = r, 
                RadiusY = r, 
                StrokePen = pen, 
                FillBrush = fill 
            });
            // The bounds take the circle's enclosing square. For example, r = 5 at (10, 10)
            // includes the corners (5, 5) and (15, 15).
            IncludePoint(cx - r, cy - r);
            IncludePoint(cx + r, cy + r);
        }

        public void AddPolyline(Point[] pts, Brush stroke, double thickness, Brush fill = null, bool isClosed = false)
        {
            // Only a null or empty array is rejected; the coordinates are not checked for NaN. A
            // single point is stored and widens the bounds, but the viewport draws polylines only
            // when they have two or more points.
            if (pts == null || pts.Length == 0) return;

            var pen = stroke != null ? new System.Windows.Media.Pen(stroke, thickness) : null;
            if (pen != null) pen.Freeze();

            // The caller's array is stored by reference, so later changes to it alter this item.
            Items.Add(new CadPolylineItem { 
                Points = pts, 
                StrokePen = pen, 
                FillBrush = fill,
                IsClosed = isClosed
            });
            for (int i = 0; i < pts.Length; i++)
            {
                IncludePoint(pts[i].X, pts[i].Y);
            }
        }

        public void AddText(string text, double x, double y, Brush brush, double fontSize, bool isCentered, bool isBold = true)
        {
            if (string.IsNullOrEmpty(text) || double.IsNaN(x) || double.IsNaN(y)) return;

            Items.Add(new CadTextItem { 
                Text = text, 
                Position = new Point(x, y), 
                Foreground = brush, 
                FontSize = fontSize, 
                IsCentered = isCentered,
                IsBold = isBold
            });
            // Only the anchor point enters the bounds, because the label's drawn size depends on
            // the zoom and is not known here.
            IncludePoint(x, y);
        }

        private void IncludePoint(double x, double y)
        {
            if (SceneBounds.IsEmpty)
            {
                // A tiny non-zero size turns the first point into a non-empty rect, so later
                // points can Union into it. For example, (0, 0) followed by (100, 50) gives a rect
                // of 0, 0, 100, 50.
                SceneBounds = new Rect(x, y, 0.001, 0.001);
            }
            else
            {
                // SceneBounds is a field rather than a property, so Union changes the stored rect
                // in place instead of a copy.
                SceneBounds.Union(new Point(x, y));
            }
        }
    }
}
