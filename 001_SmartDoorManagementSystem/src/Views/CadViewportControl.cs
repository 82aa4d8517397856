/*
 * Renders a list of DXF-style entities into a retained WPF drawing and turns mouse input into
 * zoom, pan, hover, click and box-selection results. SetEntities compiles each entity into a
 * frozen Geometry stored at the same index, computes world bounds, builds a SpatialGrid over the
 * same list and fits the camera. OnRender replays a cached DrawingGroup that RebuildCadDrawing
 * regenerates only when _sceneNeedsRebuild is set, so every state change sets that flag before
 * InvalidateVisual. The selection rectangle is drawn on a separate child DrawingVisual so that
 * dragging never rebuilds the CAD drawing. Hit testing and box queries go through the grid in
 * world coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace SmartDoorManagementSystem.Views
{
    /// <summary>
    /// World Y grows upward while screen Y grows downward. CameraCenterX/Y is the world point shown
    /// at the control's center, and ZoomScale is screen pixels per world unit.
    /// </summary>
    public class CadViewportControl : FrameworkElement
    {
        /// <summary>
        /// Every zoom path in this class (ZoomToFit and the wheel) clamps ZoomScale into this
        /// range, which also keeps it above zero for the divisions in ScreenToWorld and HitTest.
        /// </summary>
        public const double MinZoomScale = 0.00001;
        public const double MaxZoomScale = 500000.0;

        /// <summary>
        /// Held by reference, not copied. Index i here, in _compiledGeometries, in
        /// _cachedEntityStyles and inside the grid all refer to the same entity, so the list must
        /// not be reordered without calling SetEntities again.
        /// </summary>
        private List<DxfEntity> _entities = new List<DxfEntity>();
        private List<Geometry> _compiledGeometries = new List<Geometry>();
        /// <summary>
        /// Union of entity extents in world units; Rect.Empty means there is nothing to show and
        /// makes ZoomToFit return early.
        /// </summary>
        private Rect _worldBounds = Rect.Empty;

        // --- Selection state ---
        private Point _dragStartScreenPt;
        private Point _dragCurrentScreenPt;
        /// <summary>
        /// Press position used only for the 4-pixel drag threshold; _dragStartScreenPt is the
        /// separate anchor for the rectangle.
        /// </summary>
        private Point _leftMouseDownScreenPt;
        private bool _isLeftMouseDown = false;
        /// <summary>
        /// Entity under the cursor at the left press, or -1. A click reports this one rather than
        /// what lies under the release point, and starting a box drag clears it.
        /// </summary>
        private int _pendingClickEntityIndex = -1;
        /// <summary>
        /// Set only after the left button has moved 4 pixels and box selection is allowed.
        /// </summary>
        private bool _isDraggingSelection = false;
        /// <summary>
        /// Set by a middle or right press, or by a left drag when CanBoxSelect refuses box
        /// selection.
        /// </summary>
        private bool _isPanning = false;
        /// <summary>
        /// Last screen position seen while panning; each move shifts the camera by the delta from
        /// it.
        /// </summary>
        private Point _lastPanMousePos;

        // Frozen static brushes and pens (allocated once - zero GC pressure)
        private static readonly SolidColorBrush BackgroundBrush = CreateFrozenBrush(14, 17, 24, 255);
        /// <summary>
        /// Pen brush for entities that get no style from EntityStyleProvider.
        /// </summary>
        private static readonly SolidColorBrush DefaultGeometryBrush = CreateFrozenBrush(148, 163, 184, 255);
        /// <summary>
        /// Replaces any provided style for the hovered entity.
        /// </summary>
        private static readonly SolidColorBrush HoverBrush = CreateFrozenBrush(255, 255, 255, 255);

        /// <summary>
        /// Fill and outline for a left-to-right window drag. Crossing drags use a dashed outline,
        /// and holding Shift or Ctrl switches to the deselect style.
        /// </summary>
        private static readonly SolidColorBrush WindowSelectionFill = CreateFrozenBrush(0, 120, 215, 35);
        private static readonly Pen WindowSelectionPen = CreateFrozenPen(CreateFrozenBrush(0, 120, 215, 255), 1.0, null);

        private static readonly SolidColorBrush CrossingSelectionFill = CreateFrozenBrush(16, 185, 129, 35);
        private static readonly Pen CrossingSelectionPen = CreateFrozenPen(CreateFrozenBrush(16, 185, 129, 255), 1.0, new double[] { 4, 3 });

        private static readonly SolidColorBrush DeselectSelectionFill = CreateFrozenBrush(239, 68, 68, 40);
        private static readonly Pen DeselectSelectionPen = CreateFrozenPen(CreateFrozenBrush(239, 68, 68, 255), 1.2, new double[] { 3, 3 });

        // --- Retained Static Drawing Structures ---
        private readonly DrawingGroup _cadDrawingGroup = new DrawingGroup();
        /// <summary>
        /// Set by every change that affects the drawn scene. OnRender rebuilds the DrawingGroup
        /// only when this is true, so changing camera or style state without setting it leaves a
        /// stale picture.
        /// </summary>
        private bool _sceneNeedsRebuild = true;
        /// <summary>
        /// Hosts only the selection rectangle; redrawing it through RenderOpen leaves the cached
        /// CAD drawing untouched.
        /// </summary>
        private readonly DrawingVisual _overlayVisual = new DrawingVisual();

        // --- Hover state ---
        private int _hoveredEntityIndex = -1;

        // --- Spatial Grid Index ---
        private SpatialGrid _spatialGrid;

        // --- Pen retention cache to prevent GC pressure at high FPS ---
        private double _cachedZoomScaleForPens = -1.0;
        /// <summary>
        /// Keyed by brush reference and thickness. Thickness is 1/ZoomScale times the style scale,
        /// so entries are valid for one zoom value only and are cleared when it changes.
        /// </summary>
        private readonly Dictionary<PenKey, Pen> _penCache = new Dictionary<PenKey, Pen>();

        // --- MRU style cache to avoid delegate/Tuple allocation per entity per frame ---
        private Tuple<Brush, double>[] _cachedEntityStyles = null;
        /// <summary>
        /// When true, RebuildCadDrawing calls EntityStyleProvider once per entity and stores the
        /// results in _cachedEntityStyles.
        /// </summary>
        private bool _entityStylesDirty = true;

        /// <summary>
        /// Forces rebuilding of the per-entity style cache on next render.
        /// </summary>
        public void InvalidateEntityStyles()
        {
            // Call after the host's style data changes, because provider results are otherwise
            // reused from the cache on every rebuild.
            _entityStylesDirty = true;
            _sceneNeedsRebuild = true;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Setting these directly does not redraw; call Redraw afterwards.
        /// </summary>
        public double CameraCenterX { get; set; }
        public double CameraCenterY { get; set; }
        public double ZoomScale { get; set; }

        /// <summary>
        /// Returns a brush and a thickness multiplier per entity index. A null result or null brush
        /// falls back to the default brush, and a multiplier of zero or less becomes 1.
        /// </summary>
        private Func<int, DxfEntity, Tuple<Brush, double>> _entityStyleProvider;
        public Func<int, DxfEntity, Tuple<Brush, double>> EntityStyleProvider
        {
            get { return _entityStyleProvider; }
            set
            {
                _entityStyleProvider = value;
                _entityStylesDirty = true;
                _sceneNeedsRebuild = true;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Raised on a left release without a drag, with the index into the list given to
        /// SetEntities.
        /// </summary>
        public Action<int, DxfEntity> OnEntityClicked { get; set; }
        /// <summary>
        /// Receives the matching indices and whether the drag was crossing; it is not raised when
        /// nothing matched.
        /// </summary>
        public Action<List<int>, bool> OnSelectionBoxCompleted { get; set; }
        /// <summary>
        /// Consulted when a left drag passes the threshold. Returning false turns the drag into a
        /// pan, and null means box selection is allowed.
        /// </summary>
        public Func<bool> CanBoxSelect { get; set; }

        /// <summary>
        /// Brushes compare by reference, so two distinct brush instances of the same color get
        /// separate pens.
        /// </summary>
        private struct PenKey : IEquatable<PenKey>
        {
            public readonly Brush Brush;
            public readonly double Thickness;

            public PenKey(Brush brush, double thickness)
            {
                Brush = brush;
                Thickness = thickness;
            }

            /// <summary>
            /// Thicknesses match when they differ by less than 0.0001 world units.
            /// </summary>
            public bool Equals(PenKey other) =>
                ReferenceEquals(Brush, other.Brush) && Math.Abs(Thickness - other.Thickness) < 0.0001;

            public override bool Equals(object obj) =>
                obj is PenKey other && Equals(other);

            public override int GetHashCode() =>
                (Brush != null ? Brush.GetHashCode() : 0) ^ Thickness.GetHashCode();
        }

        /// <summary>
        /// A frozen brush cannot change afterward, so one instance in a static field can be shared
        /// by every control.
        /// </summary>
        private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b, byte a = 255)
        {
            var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }

        private static Pen CreateFrozenPen(Brush brush, double thickness, double[] dashArray = null)
        {
            var pen = new Pen(brush, thickness);
            if (dashArray != null)
            {
                // Dash lengths are multiples of the pen thickness, so {4, 3} at thickness 1 gives
                // 4-pixel dashes with 3-pixel gaps.
                pen.DashStyle = new DashStyle(dashArray, 0);
            }
            pen.Freeze();
            return pen;
        }

        public CadViewportControl()
        {
            CameraCenterX = 0.0;
            CameraCenterY = 0.0;
            ZoomScale = 1.0;

            // Clipping keeps geometry that lies outside the control from drawing over its
            // neighbors. Focusable lets the control receive key events during a drag.
            ClipToBounds = true;
            Focusable = true;

            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            SnapsToDevicePixels = false;

            // Registers the overlay as a visual child. VisualChildrenCount and GetVisualChild then
            // expose it, and it draws above the OnRender output.
            AddVisualChild(_overlayVisual);

            // ThreadFilterMessage is a static, thread-wide event. The handler is attached only
            // while the control is loaded and removed on unload, so the event does not keep the
            // control alive.
            Loaded += (s, e) => ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
            Unloaded += (s, e) => ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;

            SizeChanged += (s, e) =>
            {
                _sceneNeedsRebuild = true;
                // Before the first layout ActualWidth is 0 and ZoomToFit returns early. The first
                // size change with entities loaded therefore performs the deferred fit. Other
                // resizes only rebuild, because the background and the center offset depend on
                // size.
                if (e.PreviousSize.Width <= 0 && this.ActualWidth > 0 && _entities.Count > 0)
                {
                    ZoomToFit(15.0);
                }
                else
                {
                    this.InvalidateVisual();
                }
            };
        }

        /// <summary>
        /// The overlay visual is the only child.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
            return _overlayVisual;
        }

        /// <summary>
        /// During a box drag, auto-repeat keydown messages are marked handled before WPF sees them.
        /// Bit 30 of lParam holds the previous key state, which is set on repeats. The first press
        /// still reaches OnPreviewKeyDown, which redraws the box.
        /// </summary>
        private void OnThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
        {
            if (_isDraggingSelection)
            {
                const int WM_KEYDOWN = 0x0100;
                const int WM_SYSKEYDOWN = 0x0104;
                if ((msg.message == WM_KEYDOWN || msg.message == WM_SYSKEYDOWN))
                {
                    bool isKeyRepeat = ((long)msg.lParam & 0x40000000L) != 0;
                    if (isKeyRepeat)
                    {
                        handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the scene: compiles geometry per entity, computes bounds, rebuilds the grid and
        /// fits the view with 15 pixels of padding. A null list is treated as empty.
        /// </summary>
        public void SetEntities(List<DxfEntity> entities)
        {
            _entities = entities ?? new List<DxfEntity>();
            _compiledGeometries.Clear();
            _hoveredEntityIndex = -1;
            _cachedEntityStyles = null;
            _entityStylesDirty = true;
            // Cached pens hold brushes from the old styles, so they are dropped along with them.
            _penCache.Clear();

            if (_entities.Count == 0)
            {
                _worldBounds = Rect.Empty;
                _spatialGrid = null;
                _sceneNeedsRebuild = true;
                InvalidateVisual();
                return;
            }

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;

            foreach (var e in _entities)
            {
                // A geometry is added for every entity, null included, so that indices stay in
                // step with _entities.
                Geometry geom = CompileEntityGeometry(e);
                _compiledGeometries.Add(geom);

                // Bounds come from points for these four types and from center and radius for
                // circles and arcs; other types add nothing. Arcs use the full circle, so bounds
                // can extend beyond the drawn arc.
                if (e.Type == "LINE" || e.Type == "LWPOLYLINE" || e.Type == "SPLINE" || e.Type == "SOLID")
                {
                    if (e.Points != null)
                    {
                        foreach (var p in e.Points)
                        {
                            minX = Math.Min(minX, p.X);
                            minY = Math.Min(minY, p.Y);
                            maxX = Math.Max(maxX, p.X);
                            maxY = Math.Max(maxY, p.Y);
                        }
                    }
                }
                else if (e.Type == "CIRCLE" || e.Type == "ARC")
                {
                    minX = Math.Min(minX, e.CenterX - e.Radius);
                    minY = Math.Min(minY, e.CenterY - e.Radius);
                    maxX = Math.Max(maxX, e.CenterX + e.Radius);
                    maxY = Math.Max(maxY, e.CenterY + e.Radius);
                }
            }

            // This is false only when no entity contributed a coordinate, and then a 1000 by 1000
            // box at the origin is used. Width and height have a floor of 1, so a single point or
            // an axis-aligned line still gives a nonzero size to divide by in ZoomToFit and the
            // grid.
            if (minX <= maxX && minY <= maxY)
            {
                _worldBounds = new Rect(minX, minY, Math.Max(1.0, maxX - minX), Math.Max(1.0, maxY - minY));
            }
            else
            {
                _worldBounds = new Rect(0, 0, 1000, 1000);
            }

            _spatialGrid = new SpatialGrid(_worldBounds, _entities);
            ZoomToFit(15.0);
        }

        /// <summary>
        /// Returns a frozen geometry in world coordinates. It returns null for other types and for
        /// lines or polylines with fewer than two points, and null entries are skipped when
        /// drawing.
        /// </summary>
        private Geometry CompileEntityGeometry(DxfEntity ent)
        {
            if (ent.Type == "LINE" && ent.Points != null && ent.Points.Count >= 2)
            {
                var geom = new LineGeometry(ent.Points[0], ent.Points[1]);
                geom.Freeze();
                return geom;
            }
            else if (ent.Type == "LWPOLYLINE" && ent.Points != null && ent.Points.Count >= 2)
            {
                var streamGeom = new StreamGeometry();
                using (var ctx = streamGeom.Open())
                {
                    // Open and unfilled: the polyline is only stroked, with no closing segment
                    // back to the first point.
                    ctx.BeginFigure(ent.Points[0], isFilled: false, isClosed: false);
                    for (int i = 1; i < ent.Points.Count; i++)
                    {
                        ctx.LineTo(ent.Points[i], isStroked: true, isSmoothJoin: false);
                    }
                }
                streamGeom.Freeze();
                return streamGeom;
            }
            else if (ent.Type == "CIRCLE")
            {
                var geom = new EllipseGeometry(new Point(ent.CenterX, ent.CenterY), ent.Radius, ent.Radius);
                geom.Freeze();
                return geom;
            }
            else if (ent.Type == "ARC")
            {
                // Angles are taken in degrees. If the end is below the start, the arc crosses 0
                // degrees, so a full turn is added to make the sweep positive. Example: start 300
                // and end 60 become 300 to 420, a 120-degree sweep.
                double startAngleRad = ent.StartAngle * Math.PI / 180.0;
                double endAngleRad = ent.EndAngle * Math.PI / 180.0;

                if (endAngleRad < startAngleRad) endAngleRad += 2 * Math.PI;

                Point startPt = new Point(
                    ent.CenterX + ent.Radius * Math.Cos(startAngleRad),
                    ent.CenterY + ent.Radius * Math.Sin(startAngleRad)
                );

                Point endPt = new Point(
                    ent.CenterX + ent.Radius * Math.Cos(endAngleRad),
                    ent.CenterY + ent.Radius * Math.Sin(endAngleRad)
                );

                // ArcTo needs the large-arc flag to choose between the two arcs that join the
                // endpoints. A sweep over 180 degrees, such as 0 to 270, sets it.
                bool isLargeArc = (endAngleRad - startAngleRad) > Math.PI;

                var streamGeom = new StreamGeometry();
                using (var ctx = streamGeom.Open())
                {
                    ctx.BeginFigure(startPt, isFilled: false, isClosed: false);
                    // The figure is built in world coordinates and drawn through the Y-negating
                    // transform in RebuildCadDrawing, which mirrors the sweep direction on screen.
                    ctx.ArcTo(
                        endPt,
                        new Size(ent.Radius, ent.Radius),
                        0,
                        isLargeArc,
                        SweepDirection.Clockwise,
                        true, false);
                }
                streamGeom.Freeze();
                return streamGeom;
            }

            return null;
        }

        /// <summary>
        /// Centers the camera on the world bounds and picks the largest scale at which both axes
        /// fit inside the control, less the padding on each side. Example: bounds 1000 by 500, a
        /// control 830 by 430 and padding 15 give 800/1000 = 0.8 and 400/500 = 0.8, so ZoomScale is
        /// 0.8.
        /// </summary>
        public void ZoomToFit(double padding = 15.0)
        {
            if (_worldBounds.IsEmpty || ActualWidth <= 0 || ActualHeight <= 0) return;

            CameraCenterX = _worldBounds.X + (_worldBounds.Width / 2.0);
            CameraCenterY = _worldBounds.Y + (_worldBounds.Height / 2.0);

            // The 10-pixel floor keeps the scale positive when the padding exceeds a small
            // control.
            double viewW = Math.Max(10.0, ActualWidth - (padding * 2));
            double viewH = Math.Max(10.0, ActualHeight - (padding * 2));

            double scaleX = viewW / _worldBounds.Width;
            double scaleY = viewH / _worldBounds.Height;

            ZoomScale = Math.Max(MinZoomScale, Math.Min(MaxZoomScale, Math.Min(scaleX, scaleY)));
            _sceneNeedsRebuild = true;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Inverse of ScreenToWorld: it scales around the camera center, then flips Y so world up
        /// is screen up. Example: with a control of 800 by 600, camera (0,0) and zoom 2, world
        /// (10,5) maps to screen (420,290).
        /// </summary>
        public Point WorldToScreen(Point worldPt)
        {
            double sx = (worldPt.X - CameraCenterX) * ZoomScale + (ActualWidth / 2.0);
            double sy = (ActualHeight / 2.0) - (worldPt.Y - CameraCenterY) * ZoomScale;
            return new Point(sx, sy);
        }

        public Point ScreenToWorld(Point screenPt)
        {
            double wx = (screenPt.X - ActualWidth / 2.0) / ZoomScale + CameraCenterX;
            double wy = CameraCenterY - (screenPt.Y - ActualHeight / 2.0) / ZoomScale;
            return new Point(wx, wy);
        }

        /// <summary>
        /// Corners map to world coordinates with Y flipped, so Min and Abs normalize the rectangle.
        /// </summary>
        public Rect GetVisibleWorldBounds()
        {
            Point tl = ScreenToWorld(new Point(0, 0));
            Point br = ScreenToWorld(new Point(ActualWidth, ActualHeight));
            return new Rect(
                Math.Min(tl.X, br.X),
                Math.Min(tl.Y, br.Y),
                Math.Abs(br.X - tl.X),
                Math.Abs(br.Y - tl.Y));
        }

        /// <summary>
        /// Use after changing CameraCenterX, CameraCenterY or ZoomScale directly.
        /// </summary>
        public void Redraw()
        {
            _sceneNeedsRebuild = true;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Rewrites the retained DrawingGroup: the background first, then every compiled geometry
        /// through one world-to-screen transform. Pens are scaled by 1/ZoomScale so strokes keep
        /// the same screen width at any zoom.
        /// </summary>
        private void RebuildCadDrawing(double w, double h)
        {
            using (var dc = _cadDrawingGroup.Open())
            {
                dc.DrawRectangle(BackgroundBrush, null, new Rect(0, 0, w, h));

                // Returning inside the using still closes the context, which leaves a drawing of
                // only the background.
                if (_entities.Count == 0 || ZoomScale <= 0.0) return;

                // Matrix operations append, so this is translate, then scale with Y negated, then
                // translate to the center: the same mapping as WorldToScreen.
                Matrix transform = Matrix.Identity;
                transform.Translate(-CameraCenterX, -CameraCenterY);
                transform.Scale(ZoomScale, -ZoomScale);
                transform.Translate(w / 2.0, h / 2.0);
                dc.PushTransform(new MatrixTransform(transform));

                // After the transform this thickness becomes one pixel. Example: zoom 0.25 gives a
                // thickness of 4 world units.
                double baseThickness = 1.0 / ZoomScale;

                // Every cached pen holds a thickness computed for the previous zoom, so the whole
                // cache is discarded when the zoom changes.
                if (Math.Abs(_cachedZoomScaleForPens - ZoomScale) > 0.000001)
                {
                    _penCache.Clear();
                    _cachedZoomScaleForPens = ZoomScale;
                }

                // Cache per-entity styles to avoid delegate + Tuple allocation every frame.
                if (_entityStylesDirty || _cachedEntityStyles == null || _cachedEntityStyles.Length != _entities.Count)
                {
                    // The array is reallocated only when the entity count changed; otherwise
                    // entries are overwritten in place.
                    if (_cachedEntityStyles == null || _cachedEntityStyles.Length != _entities.Count)
                        _cachedEntityStyles = new Tuple<Brush, double>[_entities.Count];

                    for (int k = 0; k < _entities.Count; k++)
                    {
                        Tuple<Brush, double> style = null;
                        if (_entityStyleProvider != null)
                            style = _entityStyleProvider(k, _entities[k]);
                        _cachedEntityStyles[k] = style;
                    }
                    _entityStylesDirty = false;
                }

                for (int i = 0; i < _entities.Count; i++)
                {
                    Geometry geom = _compiledGeometries[i];
                    if (geom == null) continue;

                    Brush pBrush = DefaultGeometryBrush;
                    double tScale = 1.0;

                    Tuple<Brush, double> style = _cachedEntityStyles[i];
                    if (style != null && style.Item1 != null)
                    {
                        pBrush = style.Item1;
                        tScale = style.Item2 > 0 ? style.Item2 : 1.0;
                    }

                    // Hover replaces the brush and keeps at least 2.5 times the base width, so an
                    // entity styled thicker stays thick.
                    if (i == _hoveredEntityIndex)
                    {
                        pBrush = HoverBrush;
                        tScale = Math.Max(tScale, 2.5);
                    }

                    double targetThickness = baseThickness * tScale;
                    var pk = new PenKey(pBrush, targetThickness);
                    // Pens are shared among entities with the same brush and thickness, and they
                    // are frozen before the drawing group keeps them.
                    if (!_penCache.TryGetValue(pk, out Pen cachedPen))
                    {
                        cachedPen = new Pen(pBrush, targetThickness);
                        cachedPen.Freeze();
                        _penCache[pk] = cachedPen;
                    }

                    dc.DrawGeometry(null, cachedPen, geom);
                }

                // Balances PushTransform.
                dc.Pop();
            }
        }

        /// <summary>
        /// Layout and every InvalidateVisual end up here. When nothing changed, the cached drawing
        /// is replayed without walking the entities; an empty group is rebuilt even when it is not
        /// flagged.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth;
            double h = ActualHeight;

            // A zero-size control draws nothing and leaves the rebuild flag set for the next
            // render.
            if (w <= 0 || h <= 0) return;

            if (_sceneNeedsRebuild || _cadDrawingGroup.Children.Count == 0)
            {
                RebuildCadDrawing(w, h);
                _sceneNeedsRebuild = false;
            }

            dc.DrawDrawing(_cadDrawingGroup);
        }

        /// <summary>
        /// Redraws the overlay from the current drag state. When no drag is active the opened
        /// context stays empty, which clears any previous rectangle.
        /// </summary>
        private void RenderSelectionBox()
        {
            using (var dc = _overlayVisual.RenderOpen())
            {
                if (_isDraggingSelection)
                {
                    double left = Math.Min(_dragStartScreenPt.X, _dragCurrentScreenPt.X);
                    double top = Math.Min(_dragStartScreenPt.Y, _dragCurrentScreenPt.Y);
                    double width = Math.Abs(_dragCurrentScreenPt.X - _dragStartScreenPt.X);
                    double height = Math.Abs(_dragCurrentScreenPt.Y - _dragStartScreenPt.Y);

                    Rect selRect = new Rect(left, top, width, height);
                    // The modifier is read live from the keyboard, so pressing or releasing Shift
                    // or Ctrl mid-drag changes the style once the key handlers call this again.
                    bool isDeselect = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
                                     Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                    if (isDeselect)
                    {
                        dc.DrawRectangle(DeselectSelectionFill, DeselectSelectionPen, selRect);
                    }
                    else
                    {
                        // Dragging left to right is a window selection and right to left is a
                        // crossing selection, matching the isCrossing test in OnMouseUp.
                        bool isWindow = _dragCurrentScreenPt.X >= _dragStartScreenPt.X;
                        if (isWindow)
                        {
                            dc.DrawRectangle(WindowSelectionFill, WindowSelectionPen, selRect);
                        }
                        else
                        {
                            dc.DrawRectangle(CrossingSelectionFill, CrossingSelectionPen, selRect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zooms about the cursor. The world point under the mouse is recorded first, and the
        /// camera is then moved so that point maps back to the same screen position at the new
        /// scale.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = true;

            Point screenPt = e.GetPosition(this);
            Point mouseWorldBefore = ScreenToWorld(screenPt);

            double wheelMul = 1.6;
            // One wheel notch reports 120. Each whole notch multiplies the scale by 1.6, and
            // smaller deltas still count as one step. Example: a Delta of 240 gives 1.6^2 = 2.56,
            // and -120 gives 1/1.6.
            int steps = Math.Max(1, (int)(Math.Abs(e.Delta) / 120.0));
            double totalFactor = Math.Pow(wheelMul, steps);

            double zoomFactor = (e.Delta > 0) ? totalFactor : (1.0 / totalFactor);
            double newScale = ZoomScale * zoomFactor;
            newScale = Math.Max(MinZoomScale, Math.Min(MaxZoomScale, newScale));

            // At a clamp limit the scale does not change, and the camera is left where it was.
            if (Math.Abs(newScale - ZoomScale) > 1e-9)
            {
                // Solves ScreenToWorld for the camera center at the new scale. Example: the cursor
                // 100 pixels right of center over world x 50 at new scale 2 gives CameraCenterX 50
                // - 100/2 = 0.
                CameraCenterX = mouseWorldBefore.X - (screenPt.X - ActualWidth / 2.0) / newScale;
                CameraCenterY = mouseWorldBefore.Y + (screenPt.Y - ActualHeight / 2.0) / newScale;
                ZoomScale = newScale;
                _sceneNeedsRebuild = true;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// A middle or right press starts a pan; a left press records the anchor and the entity
        /// under it. Both capture the mouse, so moves and the release arrive even outside the
        /// control.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();

            if (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Right)
            {
                _isPanning = true;
                _lastPanMousePos = e.GetPosition(this);
                this.CaptureMouse();
                this.Cursor = Cursors.SizeAll;
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                Point screenPt = e.GetPosition(this);
                _isLeftMouseDown = true;
                _leftMouseDownScreenPt = screenPt;
                _dragStartScreenPt = screenPt;
                _dragCurrentScreenPt = screenPt;
                _isDraggingSelection = false;

                // Hit testing happens at press time, before any movement, so a click reports what
                // was under the press.
                _pendingClickEntityIndex = HitTest(screenPt);

                this.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Three exclusive modes: panning, tracking the left button, or hovering while no button is
        /// held.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point currScreenMouse = e.GetPosition(this);

            if (_isPanning && this.IsMouseCaptured)
            {
                double dx = currScreenMouse.X - _lastPanMousePos.X;
                double dy = currScreenMouse.Y - _lastPanMousePos.Y;
                _lastPanMousePos = currScreenMouse;

                // Screen Y grows down and world Y grows up, so the X delta is subtracted and the Y
                // delta added. Example: at zoom 2, dragging 20 pixels right moves the camera 10
                // units left.
                CameraCenterX -= dx / ZoomScale;
                CameraCenterY += dy / ZoomScale;
                _sceneNeedsRebuild = true;
                this.InvalidateVisual();
            }
            else if (_isLeftMouseDown && this.IsMouseCaptured)
            {
                double moveDist = (currScreenMouse - _leftMouseDownScreenPt).Length;

                if (!_isDraggingSelection)
                {
                    // Moves under 4 pixels from the press keep the gesture a click.
                    if (moveDist >= 4.0)
                    {
                        bool isAllowed = CanBoxSelect == null || CanBoxSelect();
                        if (isAllowed)
                        {
                            _isDraggingSelection = true;
                            _pendingClickEntityIndex = -1;
                            _dragCurrentScreenPt = currScreenMouse;
                            RenderSelectionBox();
                        }
                        else
                        {
                            // Box selection is refused, so the left drag becomes a pan from here
                            // on. OnMouseUp accepts the left release to end it.
                            _isPanning = true;
                            _isLeftMouseDown = false;
                            _lastPanMousePos = currScreenMouse;
                            this.Cursor = Cursors.SizeAll;
                        }
                    }
                }
                else
                {
                    _dragCurrentScreenPt = currScreenMouse;
                    RenderSelectionBox();
                }
            }
            else if (!_isPanning && !_isLeftMouseDown && _entities.Count > 0)
            {
                // A change in hovered index rebuilds the scene so that both the old and the new
                // entity are restyled.
                int hitIdx = HitTest(currScreenMouse);
                if (hitIdx != _hoveredEntityIndex)
                {
                    _hoveredEntityIndex = hitIdx;
                    this.Cursor = hitIdx >= 0 ? Cursors.Hand : Cursors.Arrow;
                    _sceneNeedsRebuild = true;
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Shift or Ctrl switches the box between the select and deselect styles, so the box is
        /// redrawn on both press and release.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (_isDraggingSelection && (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
            {
                RenderSelectionBox();
                e.Handled = true;
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            if (_isDraggingSelection && (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
            {
                RenderSelectionBox();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a pan, or finishes a left click or box. The pan branch is checked first because a
        /// refused box selection pans with the left button.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (_isPanning && (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Right || e.ChangedButton == MouseButton.Left))
            {
                _isPanning = false;
                this.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                e.Handled = true;
            }
            else if (_isLeftMouseDown && e.ChangedButton == MouseButton.Left)
            {
                _isLeftMouseDown = false;
                this.ReleaseMouseCapture();
                Point upScreenPt = e.GetPosition(this);

                if (_isDraggingSelection)
                {
                    _isDraggingSelection = false;
                    // _isDraggingSelection is already false, so this call clears the overlay
                    // rectangle.
                    RenderSelectionBox();

                    // The box extent uses the release point rather than the last move position.
                    bool isCrossing = upScreenPt.X < _dragStartScreenPt.X;
                    double screenMinX = Math.Min(_dragStartScreenPt.X, upScreenPt.X);
                    double screenMinY = Math.Min(_dragStartScreenPt.Y, upScreenPt.Y);
                    double screenMaxX = Math.Max(_dragStartScreenPt.X, upScreenPt.X);
                    double screenMaxY = Math.Max(_dragStartScreenPt.Y, upScreenPt.Y);

                    Rect screenBox = new Rect(screenMinX, screenMinY, screenMaxX - screenMinX, screenMaxY - screenMinY);
                    // Screen top-left maps to world minimum X but maximum Y because of the flip,
                    // so the world box is rebuilt with Min and Abs.
                    Point worldMin = ScreenToWorld(new Point(screenBox.Left, screenBox.Top));
                    Point worldMax = ScreenToWorld(new Point(screenBox.Right, screenBox.Bottom));
                    Rect worldBox = new Rect(Math.Min(worldMin.X, worldMax.X), Math.Min(worldMin.Y, worldMax.Y),
                                             Math.Abs(worldMax.X - worldMin.X), Math.Abs(worldMax.Y - worldMin.Y));

                    List<int> indices = QueryBoxSelection(worldBox, isCrossing);
                    if (indices.Count > 0 && OnSelectionBoxCompleted != null)
                    {
                        OnSelectionBoxCompleted(indices, isCrossing);
                    }
                }
                else
                {
                    // Prefers the entity picked on press; if there was none, the release point is
                    // tested instead.
                    int entityIdx = _pendingClickEntityIndex;
                    if (entityIdx < 0)
                    {
                        entityIdx = HitTest(upScreenPt);
                    }

                    if (entityIdx >= 0 && OnEntityClicked != null)
                    {
                        OnEntityClicked(entityIdx, _entities[entityIdx]);
                    }
                }

                // The scene is rebuilt after every left release, whether or not a callback ran.
                _sceneNeedsRebuild = true;
                this.InvalidateVisual();
                e.Handled = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears hover so the highlight does not remain after the pointer leaves.
            if (_hoveredEntityIndex != -1)
            {
                _hoveredEntityIndex = -1;
                this.Cursor = Cursors.Arrow;
                _sceneNeedsRebuild = true;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Returns the index of the nearest entity within maxScreenDist pixels, or -1. The pixel
        /// tolerance becomes world units through ZoomScale: 8 pixels at zoom 2 is 4 units.
        /// </summary>
        public int HitTest(Point screenPt, double maxScreenDist = 8.0)
        {
            if (_spatialGrid == null || _entities.Count == 0 || ZoomScale <= 0) return -1;

            Point worldPt = ScreenToWorld(screenPt);
            double maxWorldDist = maxScreenDist / ZoomScale;

            return _spatialGrid.FindClosestEntity(worldPt, maxWorldDist);
        }

        /// <summary>
        /// Window mode (isCrossing false) returns entities whose bounds lie fully inside worldBox;
        /// crossing mode returns those whose bounds touch it. The list is empty when no entities
        /// are loaded.
        /// </summary>
        public List<int> QueryBoxSelection(Rect worldBox, bool isCrossing)
        {
            if (_spatialGrid == null || _entities.Count == 0) return new List<int>();
            return _spatialGrid.QueryBox(worldBox, isCrossing);
        }

        // --- Internal Nested Spatial Grid Index Class ---
        private class SpatialGrid
        {
            /// <summary>
            /// Uniform grid over the world bounds. Each cell lists the indices of entities whose
            /// bounding box overlaps it, so queries test only the entities near a point or box.
            /// </summary>
            private readonly Rect _bounds;
            private readonly int _gridSize;
            private readonly double _cellW;
            private readonly double _cellH;
            /// <summary>
            /// Indexed [x, y]; a cell stays null until an entity lands in it.
            /// </summary>
            private readonly List<int>[,] _cells;
            private readonly List<DxfEntity> _entities;

            /// <summary>
            /// gridSize is raised to at least 5, and cells are at least 0.1 units per side.
            /// Example: bounds 400 wide with 40 cells give cells 10 units wide.
            /// </summary>
            public SpatialGrid(Rect bounds, List<DxfEntity> entities, int gridSize = 40)
            {
                _bounds = bounds;
                _entities = entities;
                _gridSize = Math.Max(5, gridSize);
                _cellW = Math.Max(0.1, bounds.Width / _gridSize);
                _cellH = Math.Max(0.1, bounds.Height / _gridSize);
                _cells = new List<int>[_gridSize, _gridSize];
                BuildIndex();
            }

            private void BuildIndex()
            {
                for (int i = 0; i < _entities.Count; i++)
                {
                    var ent = _entities[i];
                    Rect eb = GetEntityBounds(ent);
                    if (eb.IsEmpty) continue;

                    // Cell indices are clamped to the grid, so an entity reaching outside the
                    // bounds is filed in the edge cells. Example: a left edge 25 units past
                    // bounds.Left with 10-unit cells lands in cell 2.
                    int minCellX = Math.Max(0, Math.Min(_gridSize - 1, (int)((eb.Left - _bounds.Left) / _cellW)));
                    int maxCellX = Math.Max(0, Math.Min(_gridSize - 1, (int)((eb.Right - _bounds.Left) / _cellW)));
                    // Rect.Top is the smallest Y here, so cell row 0 holds the lowest world Y.
                    int minCellY = Math.Max(0, Math.Min(_gridSize - 1, (int)((eb.Top - _bounds.Top) / _cellH)));
                    int maxCellY = Math.Max(0, Math.Min(_gridSize - 1, (int)((eb.Bottom - _bounds.Top) / _cellH)));

                    for (int cy = minCellY; cy <= maxCellY; cy++)
                    {
                        for (int cx = minCellX; cx <= maxCellX; cx++)
                        {
                            if (_cells[cx, cy] == null) _cells[cx, cy] = new List<int>();
                            // An entity spanning several cells is added to each one, so both
                            // queries deduplicate with a HashSet.
                            _cells[cx, cy].Add(i);
                        }
                    }
                }
            }

            /// <summary>
            /// Gathers candidates from every cell within maxDist of the point, then measures the
            /// exact distance to each. Only distances strictly below maxDist count, and -1 is
            /// returned when none qualify.
            /// </summary>
            public int FindClosestEntity(Point worldPt, double maxDist)
            {
                int minCX = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldPt.X - maxDist - _bounds.Left) / _cellW)));
                int maxCX = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldPt.X + maxDist - _bounds.Left) / _cellW)));
                int minCY = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldPt.Y - maxDist - _bounds.Top) / _cellH)));
                int maxCY = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldPt.Y + maxDist - _bounds.Top) / _cellH)));

                var checkedSet = new HashSet<int>();
                for (int cy = minCY; cy <= maxCY; cy++)
                {
                    for (int cx = minCX; cx <= maxCX; cx++)
                    {
                        var list = _cells[cx, cy];
                        if (list != null)
                        {
                            foreach (int idx in list) checkedSet.Add(idx);
                        }
                    }
                }

                int closestIdx = -1;
                double closestDist = maxDist;
                foreach (int idx in checkedSet)
                {
                    double d = DistanceToEntity(worldPt, _entities[idx]);
                    if (d < closestDist)
                    {
                        closestDist = d;
                        closestIdx = idx;
                    }
                }
                return closestIdx;
            }

            /// <summary>
            /// Selects the cells covering the box, then filters candidates by their bounding
            /// rectangles rather than their exact shapes.
            /// </summary>
            public List<int> QueryBox(Rect worldBox, bool isCrossing)
            {
                int minCX = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldBox.Left - _bounds.Left) / _cellW)));
                int maxCX = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldBox.Right - _bounds.Left) / _cellW)));
                int minCY = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldBox.Top - _bounds.Top) / _cellH)));
                int maxCY = Math.Max(0, Math.Min(_gridSize - 1, (int)((worldBox.Bottom - _bounds.Top) / _cellH)));

                var checkedSet = new HashSet<int>();
                for (int cy = minCY; cy <= maxCY; cy++)
                {
                    for (int cx = minCX; cx <= maxCX; cx++)
                    {
                        var list = _cells[cx, cy];
                        if (list != null)
                        {
                            foreach (int idx in list) checkedSet.Add(idx);
                        }
                    }
                }

                // Collects the matching indices returned to the caller.
                var skipped = new List<int>();
                foreach (int idx in checkedSet)
                {
                    var ent = _entities[idx];
                    Rect eb = GetEntityBounds(ent);

                    if (isCrossing)
                    {
                        if (worldBox.IntersectsWith(eb)) skipped.Add(idx);
                    }
                    else
                    {
                        if (worldBox.Contains(eb)) skipped.Add(idx);
                    }
                }
                return skipped;
            }

            /// <summary>
            /// Axis-aligned bounds in world units. Point-based shapes get a 0.001 floor on width
            /// and height, so a horizontal or vertical line still has area for IntersectsWith and
            /// Contains. Arcs use their full circle, and unknown types or empty point lists give
            /// Rect.Empty and are left out of the index.
            /// </summary>
            private static Rect GetEntityBounds(DxfEntity ent)
            {
                if (ent == null) return Rect.Empty;

                if (ent.Type == "LINE" || ent.Type == "LWPOLYLINE" || ent.Type == "SPLINE" || ent.Type == "SOLID")
                {
                    if (ent.Points == null || ent.Points.Count == 0) return Rect.Empty;
                    double mnX = double.MaxValue, mnY = double.MaxValue;
                    double mxX = double.MinValue, mxY = double.MinValue;
                    foreach (var p in ent.Points)
                    {
                        mnX = Math.Min(mnX, p.X); mnY = Math.Min(mnY, p.Y);
                        mxX = Math.Max(mxX, p.X); mxY = Math.Max(mxY, p.Y);
                    }
                    return new Rect(mnX, mnY, Math.Max(0.001, mxX - mnX), Math.Max(0.001, mxY - mnY));
                }
                else if (ent.Type == "CIRCLE" || ent.Type == "ARC")
                {
                    return new Rect(ent.CenterX - ent.Radius, ent.CenterY - ent.Radius, ent.Radius * 2, ent.Radius * 2);
                }
                return Rect.Empty;
            }

            /// <summary>
            /// Distance from a point to the stroke. Unsupported types, and lines or polylines with
            /// too few points, give double.MaxValue, which FindClosestEntity never picks.
            /// </summary>
            private static double DistanceToEntity(Point pt, DxfEntity ent)
            {
                if (ent == null) return double.MaxValue;

                if (ent.Type == "LINE" && ent.Points != null && ent.Points.Count >= 2)
                {
                    return DistanceToSegment(pt, ent.Points[0], ent.Points[1]);
                }
                else if (ent.Type == "LWPOLYLINE" && ent.Points != null && ent.Points.Count >= 2)
                {
                    // Minimum over consecutive segments, with no closing segment.
                    double minDist = double.MaxValue;
                    for (int i = 0; i < ent.Points.Count - 1; i++)
                    {
                        minDist = Math.Min(minDist, DistanceToSegment(pt, ent.Points[i], ent.Points[i + 1]));
                    }
                    return minDist;
                }
                else if (ent.Type == "CIRCLE")
                {
                    // The distance to a circle's outline is the gap between the center distance
                    // and the radius, whether the point is inside or outside.
                    double centerDist = Math.Sqrt((pt.X - ent.CenterX) * (pt.X - ent.CenterX) + (pt.Y - ent.CenterY) * (pt.Y - ent.CenterY));
                    return Math.Abs(centerDist - ent.Radius);
                }
                else if (ent.Type == "ARC")
                {
                    double dx = pt.X - ent.CenterX;
                    double dy = pt.Y - ent.CenterY;
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    // The point angle and both arc angles are brought into [0, 360) so they
                    // compare directly.
                    double ptAngle = Math.Atan2(dy, dx) * 180.0 / Math.PI;
                    if (ptAngle < 0) ptAngle += 360.0;

                    double sa = ent.StartAngle % 360.0;
                    if (sa < 0) sa += 360.0;
                    double ea = ent.EndAngle % 360.0;
                    if (ea < 0) ea += 360.0;

                    // When the start exceeds the end, the arc wraps through 0 degrees. Example:
                    // start 350 and end 10 accept a point at 5 degrees.
                    bool inAngles = (sa <= ea) ? (ptAngle >= sa && ptAngle <= ea) : (ptAngle >= sa || ptAngle <= ea);
                    if (inAngles)
                    {
                        return Math.Abs(dist - ent.Radius);
                    }
                    else
                    {
                        // Outside the sweep, the nearest part of the arc is one of its endpoints.
                        double sRad = ent.StartAngle * Math.PI / 180.0;
                        double eRad = ent.EndAngle * Math.PI / 180.0;
                        Point sPt = new Point(ent.CenterX + ent.Radius * Math.Cos(sRad), ent.CenterY + ent.Radius * Math.Sin(sRad));
                        Point ePt = new Point(ent.CenterX + ent.Radius * Math.Cos(eRad), ent.CenterY + ent.Radius * Math.Sin(eRad));
                        return Math.Min((pt - sPt).Length, (pt - ePt).Length);
                    }
                }
                return double.MaxValue;
            }

            /// <summary>
            /// Projects p onto segment ab and clamps the parameter to [0,1]. Example: a (0,0), b
            /// (10,0) and p (15,3) give t 1.5, clamped to 1, so the closest point is (10,0) at a
            /// distance of sqrt(34), about 5.83.
            /// </summary>
            private static double DistanceToSegment(Point p, Point a, Point b)
            {
                double dx = b.X - a.X;
                double dy = b.Y - a.Y;
                double lenSq = dx * dx + dy * dy;

                // A zero-length segment would cause a division by zero, so it is treated as the
                // point a.
                if (lenSq < 1e-10)
                {
                    return (p - a).Length;
                }

                double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lenSq;
                t = Math.Max(0.0, Math.Min(1.0, t));

                Point closest = new Point(a.X + t * dx, a.Y + t * dy);
                return (p - closest).Length;
            }
        }
    }
}
