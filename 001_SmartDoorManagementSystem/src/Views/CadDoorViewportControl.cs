/*
 * Paints a CadDrawingScene inside a clipped element and lets the user pan and zoom it. A single
 * world-to-screen mapping, screen = world × Scale + Offset, is shared by rendering, ScreenToWorld,
 * WorldToScreen, the wheel zoom and the drag pan. ZoomToFit derives that mapping from the scene's
 * bounds, and the other input handlers adjust it. OnRender draws shapes under a pushed world
 * transform and sets the stroke thickness so lines keep a fixed screen width. It then pops the
 * transform and draws labels in screen space at a clamped, zoom-scaled font size. Every change to
 * the mapping ends with InvalidateVisual so the next render uses it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace SmartDoorManagementSystem.Views
{
    public class CadDoorViewportControl : FrameworkElement
    {
        /// <summary>
        /// Scale and the two offsets form the whole view state. Their setters are private, so only
        /// ZoomToFit, the wheel and the pan change them.
        /// </summary>
        public double Scale { get; private set; } = 1.0;
        public double OffsetX { get; private set; } = 0.0;
        public double OffsetY { get; private set; } = 0.0;

        /// <summary>
        /// This clamp range is shared by ZoomToFit and the wheel zoom. It also keeps Scale above
        /// zero, so dividing by Scale is always defined.
        /// </summary>
        private const double MinScale = 0.05;
        private const double MaxScale = 50.0;

        // Cache reusable brushes and typefaces once instead of creating them on every render.
        private static readonly SolidColorBrush BackgroundBrush = CreateFrozenBrush(7, 7, 11);
        /// <summary>
        /// The normal label face is SemiBold rather than Normal; labels with IsBold use the Bold
        /// face below.
        /// </summary>
        private static readonly Typeface CadTypeface = new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
        private static readonly Typeface CadBoldTypeface = new Typeface(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

        private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b, byte a = 255)
        {
            var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The scene is held by reference. Items added to it later show up only after the next
        /// InvalidateVisual.
        /// </summary>
        private CadDrawingScene _scene;
        /// <summary>
        /// This flag is true from a left or middle button press until the matching release.
        /// </summary>
        private bool _isPanning;
        private Point _lastMousePos;

        public CadDoorViewportControl()
        {
            // Clipping keeps a zoomed or panned drawing from painting outside the control.
            this.ClipToBounds = true;
            this.Focusable = true;
            // Leaving the edge mode unspecified keeps antialiasing on, and turning pixel snapping
            // off keeps thin, scaled strokes from being snapped to device pixels.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            this.SnapsToDevicePixels = false;

            this.SizeChanged += (s, e) =>
            {
                // Fit the scene once the control gets its first real size
                if (e.PreviousSize.Width <= 0 && this.ActualWidth > 0 && _scene != null)
                {
                    ZoomToFit();
                }
                this.InvalidateVisual();
            };
        }

        public void SetScene(CadDrawingScene scene, bool zoomToFit = false)
        {
            _scene = scene;
            // A Scale of about 1 with zero offsets counts as a view nobody has touched, so the
            // first scene is fitted automatically. A view the user has zoomed or panned is kept
            // unless zoomToFit is true.
            if (zoomToFit || (Scale <= 1.0001 && Scale >= 0.9999 && OffsetX == 0 && OffsetY == 0))
            {
                // Before layout the size is zero and fitting is skipped here; the SizeChanged
                // handler fits the view later instead.
                if (this.ActualWidth > 0 && this.ActualHeight > 0)
                {
                    ZoomToFit();
                }
            }
            this.InvalidateVisual();
        }

        public void ZoomToFit(double padding = 20.0)
        {
            if (this.ActualWidth <= 0 || this.ActualHeight <= 0) return;

            // These fallback extents are used when there is no scene or its bounds are empty.
            double geomW = 750.0;
            double geomH = 950.0;
            double minX = 0.0;
            double minY = 0.0;

            if (_scene != null && !_scene.SceneBounds.IsEmpty)
            {
                // Fit to the scene's bounding box
                minX = _scene.SceneBounds.X;
                minY = _scene.SceneBounds.Y;
                // The minimum of 10 keeps a point-sized scene, for example one made of a single
                // 0.001-wide label, from dividing into a huge ratio before the clamp is applied.
                geomW = Math.Max(10.0, _scene.SceneBounds.Width);
                geomH = Math.Max(10.0, _scene.SceneBounds.Height);
            }

            // The padding is applied to every side. The minimum of 10 keeps the ratios positive on
            // very small controls.
            double zoomW = Math.Max(10.0, this.ActualWidth - padding * 2.0);
            double zoomH = Math.Max(10.0, this.ActualHeight - padding * 2.0);

            double sW = zoomW / geomW;
            double sH = zoomH / geomH;
            // The smaller ratio lets both axes fit. For example, an 800×600 control with a 750×950
            // scene gives 760/750 ≈ 1.013 and 560/950 ≈ 0.589, so Scale is 0.589.
            Scale = Math.Max(MinScale, Math.Min(MaxScale, Math.Min(sW, sH)));

            // These offsets center the scaled extent, then shift the scene origin to that spot. In
            // the example above, OffsetX = (800 − 442) / 2 ≈ 179 and OffsetY = (600 − 560) / 2 =
            // 20 when minX and minY are 0.
            OffsetX = (this.ActualWidth - geomW * Scale) / 2.0 - minX * Scale;
            OffsetY = (this.ActualHeight - geomH * Scale) / 2.0 - minY * Scale;

            this.InvalidateVisual();
        }

        public Point ScreenToWorld(Point screenPt)
        {
            // This is the exact inverse of WorldToScreen; the wheel zoom uses it to find the world
            // point under the cursor.
            double screenX = (screenPt.X - OffsetX) / Scale;
            double screenY = (screenPt.Y - OffsetY) / Scale;
            return new Point(screenX, screenY);
        }

        public Point WorldToScreen(Point worldPt)
        {
            double screenX = worldPt.X * Scale + OffsetX;
            double screenY = worldPt.Y * Scale + OffsetY;
            return new Point(screenX, screenY);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double w = this.ActualWidth;
            double h = this.ActualHeight;

            // Solid dark canvas background
            if (w <= 0 || h <= 0) return;

            // The background is painted even when there is no scene, so the control never shows
            // through.
            dc.DrawRectangle(BackgroundBrush, null, new Rect(0, 0, w, h));



            if (_scene == null || _scene.Items == null || _scene.Items.Count == 0) return;

            // World transformation matrix (applied with PushTransform)
            Matrix drawTransform = Matrix.Identity;
            // Scaling first and translating second maps each point to p × Scale + Offset, the same
            // formula as WorldToScreen.
            drawTransform.Scale(Scale, Scale);
            drawTransform.Translate(OffsetX, OffsetY);

            dc.PushTransform(new MatrixTransform(drawTransform));

            // Scale-invariant stroke thickness (constant on screen regardless of zoom level)
            double invScale = 1.0 / Scale;

            List<CadTextItem> textItemsToDraw = null;

            for (int i = 0; i < _scene.Items.Count; i++)
            {
                var item = _scene.Items[i];

                if (item is CadLineItem)
                {
                    var it = (CadLineItem)item;
                    // Dividing the stored thickness by Scale cancels the transform's scaling, so
                    // the stroke stays the same width on screen. For example, thickness 2 at Scale
                    // 4 gives 0.5 world units, which is 2 pixels. A line with no pen is drawn
                    // white and 1 pixel wide.
                    double thick = it.StrokePen != null ? it.StrokePen.Thickness * invScale : invScale;
                    // A new pen is built on every render, because the stored pen's thickness is in
                    // screen pixels and cannot be scaled in place once frozen.
                    var pen = new System.Windows.Media.Pen(it.StrokePen != null ? it.StrokePen.Brush : Brushes.White, thick);
                    pen.Freeze();
                    dc.DrawLine(pen, it.P1, it.P2);
                }
                else if (item is CadRectItem)
                {
                    var it = (CadRectItem)item;
                    System.Windows.Media.Pen pen = null;
                    if (it.StrokePen != null)
                    {
                        double thick = it.StrokePen.Thickness * invScale;
                        pen = new System.Windows.Media.Pen(it.StrokePen.Brush, thick);
                        pen.Freeze();
                    }
                    dc.DrawRectangle(it.FillBrush, pen, it.Bounds);
                }
                else if (item is CadEllipseItem)
                {
                    var it = (CadEllipseItem)item;
                    System.Windows.Media.Pen pen = null;
                    if (it.StrokePen != null)
                    {
                        double thick = it.StrokePen.Thickness * invScale;
                        pen = new System.Windows.Media.Pen(it.StrokePen.Brush, thick);
                        pen.Freeze();
                    }
                    dc.DrawEllipse(it.FillBrush, pen, it.Center, it.RadiusX, it.RadiusY);
                }
                else if (item is CadPolylineItem)
                {
                    var it = (CadPolylineItem)item;
                    // Polylines with fewer than two points are skipped here, even though
                    // AddPolyline accepts them.
                    if (it.Points != null && it.Points.Length > 1)
                    {
                        var geom = new StreamGeometry();
                        using (StreamGeometryContext ctx = geom.Open())
                        {
                            // The figure is filled only when a fill brush exists. IsClosed adds
                            // the closing segment from the last point back to the first.
                            ctx.BeginFigure(it.Points[0], it.FillBrush != null, it.IsClosed);
                            for (int p = 1; p < it.Points.Length; p++)
                            {
                                // Every segment is stroked, with sharp rather than smooth joins.
                                ctx.LineTo(it.Points[p], true, false);
                            }
                        }
                        geom.Freeze();

                        System.Windows.Media.Pen pen = null;
                        if (it.StrokePen != null)
                        {
                            double thick = it.StrokePen.Thickness * invScale;
                            pen = new System.Windows.Media.Pen(it.StrokePen.Brush, thick);
                            pen.Freeze();
                        }
                        dc.DrawGeometry(it.FillBrush, pen, geom);
                    }
                }
                else if (item is CadTextItem)
                {
                    // Defer text items to be rendered in screen space
                    if (textItemsToDraw == null) textItemsToDraw = new System.Collections.Generic.List<CadTextItem>();
                    textItemsToDraw.Add((CadTextItem)item);
                }
            }

            // This Pop must match the single PushTransform above, so the text below is drawn in
            // plain screen coordinates.
            dc.Pop();

            // Render text in screen coordinates with font size proportional to zoom
            if (textItemsToDraw != null)
            {
                for (int t = 0; t < textItemsToDraw.Count; t++)
                {
                    var textItem = textItemsToDraw[t];
                    if (string.IsNullOrEmpty(textItem.Text)) continue;

                    Point screenPt = WorldToScreen(textItem.Position);
                    // The font size follows the zoom within 7 to 48 pixels. For example, FontSize
                    // 12 at Scale 0.3 gives 3.6, which is raised to 7; at Scale 10 it gives 120,
                    // which is capped at 48.
                    double scaledFontSize = Math.Max(7.0, Math.Min(48.0, textItem.FontSize * Scale));

                    Typeface activeTypeface = textItem.IsBold ? CadBoldTypeface : CadTypeface;
                    var formatted = new FormattedText(
                        textItem.Text,
                        CultureInfo.InvariantCulture,
                        System.Windows.FlowDirection.LeftToRight,
                        activeTypeface,
                        scaledFontSize,
                        textItem.Foreground);

                    double dx = screenPt.X;
                    // The text is always centered vertically on its anchor. Horizontally it starts
                    // at the anchor unless IsCentered is set.
                    double dy = screenPt.Y - formatted.Height / 2.0;

                    if (textItem.IsCentered)
                    {
                        dx -= formatted.Width / 2.0;
                    }

                    // Labels are drawn after every shape, so they always sit on top of the
                    // geometry.
                    dc.DrawText(formatted, new Point(dx, dy));
                }
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // The event is marked handled so the wheel does not also act on ancestor elements.
            e.Handled = true;

            Point mousePos = e.GetPosition(this);
            Point worldPosBefore = ScreenToWorld(mousePos);

            // Support both notched wheel (120) and smooth trackpad scroll deltas
            int steps = Math.Max(1, Math.Abs(e.Delta) / 120);
            double factor = Math.Pow(1.3, steps);
            double zoomFactor = e.Delta > 0 ? factor : (1.0 / factor);

            double newScale = Math.Max(MinScale, Math.Min(MaxScale, Scale * zoomFactor));
            // At a clamp limit the new scale equals the old one, so the view and the repaint are
            // both skipped.
            if (Math.Abs(newScale - Scale) > 0.000001)
            {
                // Zoom centered exactly at mouse cursor
                OffsetX = mousePos.X - worldPosBefore.X * newScale;
                OffsetY = mousePos.Y - worldPosBefore.Y * newScale;
                Scale = newScale;

                this.InvalidateVisual();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Double-click on left button fits CAD canvas to screen
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                ZoomToFit();
                e.Handled = true;
                return;
            }

            if (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Middle)
            {
                _isPanning = true;
                _lastMousePos = e.GetPosition(this);
                // Capturing the mouse keeps move and release events arriving even when the pointer
                // leaves the control during a drag.
                this.CaptureMouse();
                this.Cursor = Cursors.SizeAll;
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Pan moves are applied only while capture is held. The deltas are in screen pixels,
            // so the drawing follows the pointer one-to-one at any zoom.
            if (_isPanning && this.IsMouseCaptured)
            {
                Point currentPos = e.GetPosition(this);
                double dx = currentPos.X - _lastMousePos.X;
                double dy = currentPos.Y - _lastMousePos.Y;

                // The last position is updated on every move, so each event adds only the distance
                // moved since the previous one.
                _lastMousePos = currentPos;

                OffsetX += dx;
                OffsetY += dy;

                this.InvalidateVisual();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            // Only the buttons that start a pan end it, so releasing a right button mid-drag keeps
            // panning.
            if (_isPanning && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Middle))
            {
                _isPanning = false;
                this.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                e.Handled = true;
            }
        }
    }
}
