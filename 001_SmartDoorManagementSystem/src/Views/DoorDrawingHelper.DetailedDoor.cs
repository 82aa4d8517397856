/*
 * Renders a full door shop drawing onto a WPF Canvas in one pass. Every input is first normalised
 * to a usable default. The code then tries to get stretched CAD geometry for a matching trained
 * model, and draws the front elevation, per-leaf hardware, stacked hardware labels, dimensions and
 * two cross sections. All geometry is in millimetres, with X from the opening's left edge and Y up
 * from the finished floor. The MX and MY lambdas turn those into pixels using one scale and
 * origin, so the leaf layout computed early must stay ahead of the hardware, label and section
 * stages that reuse it. Any exception replaces the drawing with an error panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using static SmartDoorManagementSystem.TestRunner;
using Newtonsoft.Json;
using SmartDoorManagementSystem.Services;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Views
{
    public partial class DoorDrawingHelper
    {
        /// <summary>
        /// Redraws the canvas from scratch on every call. Most parameters are optional: NaN,
        /// non-positive or empty values are replaced below, so callers may pass partial data. When
        /// settings is null it is read from design_logic.json, and when activeHardwareModels is
        /// null the settings' list is used. isLeafOnly suppresses the frame, transom and frame
        /// dimensions, and isFrameOnly suppresses the leaves and their hardware. Both flags are
        /// tested separately at each stage.
        /// </summary>
        public static void DrawDetailedDoor(Canvas canvas, string leafType, double soWidth, double soHeight, double undercut, string infill, bool hasVision, double visW, double visH, string visionType, string handing, bool hasTransom = false, string transomType = "Solid Panel", double transomH = 300.0, int hingeQty = 3, bool drawHinges = true, bool drawHandle = true, bool drawLock = true, bool drawCloser = false, bool drawFlushBolt = false, double frameDepth = 100.0, double frameFace = 40.0, string bottomType = "Under cut", string visionQty = "Single", double lockHeight = 1000.0, double handleHeight = 1000.0, double hingeTopOffset = 150.0, double hingeBottomOffset = 250.0, double glassPanelHeight = 1500.0, double flushBoltBotHeight = 200.0, double flushBoltMaxHeight = 2100.0, double activeLeafWidth = 0.0, double inactiveLeafWidth = 0.0, List<HardwareModelDesign> activeHardwareModels = null, DesignLogicSettings settings = null, bool isLeafOnly = false, bool isFrameOnly = false, string skinType = null, double visionGlassThickness = 6.0)
        {
            // One try block wraps the whole drawing. Any failure, including one from the DXF
            // export service or the hardware geometry helpers, ends in the catch at the bottom,
            // which swaps the partial drawing for an error message.
            try
            {
                if (canvas != null)
                {
                    // Clearing first makes repeated calls replace the previous drawing instead of
                    // layering on top of it; the background rectangle added later then covers the
                    // full canvas.
                    canvas.Children.Clear();
                }

                // Settings are loaded only when the caller passed none. A per-user copy under
                // ApplicationData\SmartDoorManagement is preferred, and the copy beside the
                // executable is used only when that one does not exist.
                if (settings == null)
                {
                    // A missing, unreadable or malformed file leaves settings null. The empty
                    // catch lets drawing continue, and every later settings read is guarded by a
                    // null test that falls back to a built-in number.
                    try
                    {
                        string appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                        string docLogicFolder = System.IO.Path.Combine(appDataFolder, "SmartDoorManagement");
                        string docLogicPath = System.IO.Path.Combine(docLogicFolder, "design_logic.json");
                        if (!System.IO.File.Exists(docLogicPath))
                        {
                            docLogicPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "design_logic.json");
                        }
                        if (System.IO.File.Exists(docLogicPath))
                        {
                            string json = System.IO.File.ReadAllText(docLogicPath);
                            settings = JsonConvert.DeserializeObject<DesignLogicSettings>(json);
                        }
                    }
                    catch { }
                }
                // Hardware passed by the caller always wins. The settings' HardwareModels list is
                // used only when no list was given, and with neither, every hardware category
                // below falls back to one default item or none.
                if (activeHardwareModels == null && settings != null && settings.HardwareModels != null)
                {
                    activeHardwareModels = settings.HardwareModels;
                }
                // Picks the canvas size in pixels. An explicit Width/Height wins, then the
                // laid-out ActualWidth/ActualHeight, and 750 x 950 when neither is positive, for
                // example before the first layout pass. W and H are always positive after this.
                double W = 750.0; double H = 950.0;
                if (canvas != null && !double.IsNaN(canvas.Width) && canvas.Width > 0) W = canvas.Width;
                else if (canvas != null && canvas.ActualWidth > 0) W = canvas.ActualWidth;
                if (canvas != null && !double.IsNaN(canvas.Height) && canvas.Height > 0) H = canvas.Height;
                else if (canvas != null && canvas.ActualHeight > 0) H = canvas.ActualHeight;

                // Writing the chosen size back pins the canvas to it, so the next call reads the
                // same Width/Height from the first test above and keeps the same scale.
                if (canvas != null)
                {
                    canvas.Width = W;
                    canvas.Height = H;
                }

                // An opening of 100 mm or less, or NaN, counts as missing and becomes 1000 x 2400
                // mm. An undercut of exactly zero is kept; only negative or NaN undercuts become
                // 10 mm.
                if (double.IsNaN(soWidth) || soWidth <= 100.0) soWidth = 1000.0;
                if (double.IsNaN(soHeight) || soHeight <= 100.0) soHeight = 2400.0;
                if (double.IsNaN(undercut) || undercut < 0.0) undercut = 10.0;
                // A positive FrameFaceWidth in settings overrides the frameFace argument. The next
                // line then only repairs a value that is still invalid, so settings take priority
                // over a valid argument too.
                if (settings != null && settings.FrameFaceWidth > 0) frameFace = settings.FrameFaceWidth;
                if (double.IsNaN(frameFace) || frameFace <= 0.0) frameFace = 40.0;
                if (double.IsNaN(frameDepth) || frameDepth <= 0.0) frameDepth = 100.0;
                if (double.IsNaN(visW) || visW <= 0.0) visW = 450.0;
                if (double.IsNaN(visH) || visH <= 0.0) visH = 600.0;
                if (double.IsNaN(transomH) || transomH <= 0.0) transomH = 300.0;

                // Lock and handle heights that are missing fall back to the positive settings
                // defaults, and to 1000 mm without them. The hinge offsets and glass height use
                // fixed fallbacks only.
                if (double.IsNaN(lockHeight) || lockHeight <= 0.0) lockHeight = (settings != null && settings.LockDefaultHeight > 0) ? settings.LockDefaultHeight : 1000.0;
                if (double.IsNaN(handleHeight) || handleHeight <= 0.0) handleHeight = (settings != null && settings.HandleDefaultHeight > 0) ? settings.HandleDefaultHeight : 1000.0;
                if (double.IsNaN(hingeTopOffset) || hingeTopOffset <= 0.0) hingeTopOffset = 150.0;
                if (double.IsNaN(hingeBottomOffset) || hingeBottomOffset <= 0.0) hingeBottomOffset = 250.0;
                if (double.IsNaN(glassPanelHeight) || glassPanelHeight <= 0.0) glassPanelHeight = 1500.0;
                // Empty strings get defaults here, so the case-insensitive Equals, IndexOf and
                // StartsWith calls later never run on null. An empty vision or transom type
                // becomes None, which later turns that feature off.
                if (string.IsNullOrEmpty(infill)) infill = "Honeycomb";
                if (string.IsNullOrEmpty(handing)) handing = "LH";
                if (string.IsNullOrEmpty(leafType)) leafType = "Single";
                if (string.IsNullOrEmpty(visionType)) visionType = "None";
                if (string.IsNullOrEmpty(transomType)) transomType = "None";
                if (string.IsNullOrEmpty(bottomType)) bottomType = "Under cut";
                if (string.IsNullOrEmpty(visionQty)) visionQty = "Single";

                // When no skin type is given it is inferred from the core: a core of None means a
                // single skin, and any other core means a double skin. The default Honeycomb core
                // set above therefore yields Double skin.
                if (string.IsNullOrEmpty(skinType))
                {
                    bool isNoneCore = string.IsNullOrEmpty(infill) || infill.Equals("None", StringComparison.OrdinalIgnoreCase);
                    skinType = isNoneCore ? "Single skin" : "Double skin";
                }

                // The trained-model lookup always runs as a swinging door. trainedHand starts as
                // RH and is replaced by the handing stored on whichever model is matched for the
                // current leaf type.
                string doorType = "Swinging Door";
                string trainedHand = "RH";

                // Packs the normalised inputs into the item the DXF export service matches and
                // stretches trained geometry against. Width and Height carry the structural
                // opening, JambWidth carries frameDepth rather than frameFace, and leaf widths are
                // passed as given, zero included.
                var shopItem = new SmartDoorManagementSystem.Models.ShopDrawingItem
                {
                    DoorType = doorType,
                    SkinType = skinType,
                    CoreInfill = infill,
                    BottomType = bottomType,
                    LeafType = leafType,
                    Width = soWidth,
                    Height = soHeight,
                    JambWidth = frameDepth,
                    Handing = handing,
                    Undercut = undercut,
                    HasTransom = hasTransom,
                    TransomH = transomH,
                    TransomType = transomType,
                    ActiveLeafW = activeLeafWidth,
                    InactiveLeafW = inactiveLeafWidth
                };

                // A null match means no trained shop drawing fits. All the out values below then
                // keep their zero or false starting values, every has*Ents flag stays false, and
                // the plain fallback shapes are drawn instead.
                var matchingModel = SmartDoorManagementSystem.Services.DxfExportService.FindDirectMatchingShopDrawingModel(shopItem);
                List<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper> frameEntities = null;
                List<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper> leafEntities = null;
                List<SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper> glassEntities = null;
                // These receive the stretched drawing's overall size (moWidth, moHeight), the
                // frame origin X and the ground Y, all in the DXF's own millimetre coordinates,
                // together with extents and the label flag from the same call.
                double moWidth = 0, moHeight = 0, trainedFrameX = 0, stretchedGroundY = 0;
                double trainedMinX = 0, trainedMaxX = 0, trainedMinY = 0, trainedMaxY = 0;
                double trainedFrMinX = 0, trainedFrMaxX = 0, trainedFrMinY = 0, trainedFrMaxY = 0;
                bool isLabel = true;
                bool stretchedOk = false;
                bool hasFrameEnts = false;
                bool hasLeafEnts = false;
                bool hasGlassEnts = false;

                // Reference values derived from the stretched geometry. trainedGroundY is the DXF
                // Y of the floor line, which every elevation transform subtracts.
                // trainedSideCenterX is the middle of the side-section jamb, and trainedTopCenterY
                // the middle of the top section. trainedGlassCenterY stays NaN until a leaf band
                // is found, and Section B tests for that.
                double trainedGroundY = 0;
                double trainedSideCenterX = 0;
                double trainedTopCenterY = 0;
                double trainedGlassCenterY = double.NaN;

                if (matchingModel != null)
                {
                    // Fills three entity groups from the matched model: frameEntities feed the
                    // elevation, glassEntities feed Section B, and leafEntities feed Section A.
                    // When stretchedOk is false nothing below runs and the has*Ents flags stay
                    // false.
                    stretchedOk = SmartDoorManagementSystem.Services.DxfExportService.GenerateStretchedDrawing(
                        shopItem, matchingModel, out frameEntities, out leafEntities, out glassEntities,
                        out moWidth, out moHeight, out trainedFrameX, out stretchedGroundY,
                        out trainedMinX, out trainedMaxX, out trainedMinY, out trainedMaxY,
                        out trainedFrMinX, out trainedFrMaxX, out trainedFrMinY, out trainedFrMaxY,
                        out isLabel);

                    if (stretchedOk)
                    {
                        hasFrameEnts = frameEntities != null && frameEntities.Count > 0;
                        hasLeafEnts = leafEntities != null && leafEntities.Count > 0;
                        hasGlassEnts = glassEntities != null && glassEntities.Count > 0;

                        if (hasFrameEnts)
                        {
                            // The floor line is the entity tagged GROUND. Its first point's Y is
                            // used, or its centre when it has no points. Without a GROUND entity
                            // the service's stretchedGroundY is used, so later transforms always
                            // have a ground value to subtract when frame entities exist.
                            var groundEnt = frameEntities.Find(w => w.SubPartType == "GROUND");
                            if (groundEnt != null && groundEnt.Entity != null)
                            {
                                var eg = groundEnt.Entity;
                                if (eg.Points != null && eg.Points.Count > 0)
                                    trainedGroundY = eg.Points[0].Y;
                                else
                                    trainedGroundY = eg.CenterY;
                            }
                            else
                            {
                                trainedGroundY = stretchedGroundY;
                            }
                        }

                        if (hasGlassEnts)
                        {
                            // Scans the side-section entities to find the jamb and leaf bands
                            // along DXF X. MaxValue and MinValue start each extent so the first
                            // real value always replaces them; an extent that is still at its
                            // start value afterwards means nothing qualified.
                            double allMinX = double.MaxValue, allMaxX = double.MinValue;
                            double leafMinX = double.MaxValue, leafMaxX = double.MinValue;
                            double minVerticalX = double.MaxValue, maxVerticalY = double.MinValue;
                            foreach (var w in glassEntities)
                            {
                                // GROUND entities, and any entity on a layer whose name contains
                                // DIM or HATCH, are skipped. Their long spans and annotation
                                // geometry would otherwise widen the extents used to place the
                                // jamb and glass.
                                if (w.SubPartType == "GROUND") continue;
                                var e = w.Entity;
                                if (e == null) continue;
                                if (e.Layer != null && (e.Layer.IndexOf("DIM", StringComparison.OrdinalIgnoreCase) >= 0 || e.Layer.IndexOf("HATCH", StringComparison.OrdinalIgnoreCase) >= 0))
                                    continue;

                                // Takes the X extent of one entity from its points, or centre ±
                                // radius for a circle or arc. A point-less entity of another type
                                // keeps min at MaxValue and max at MinValue; its width is then
                                // negative and passes the size tests, but it changes nothing
                                // because its min is never below, nor its max above, any tracked
                                // value.
                                double minX = double.MaxValue, maxX = double.MinValue;
                                if (e.Points != null && e.Points.Count > 0)
                                {
                                    foreach (var p in e.Points)
                                    {
                                        if (p.X < minX) minX = p.X;
                                        if (p.X > maxX) maxX = p.X;
                                    }
                                }
                                else
                                {
                                    if (e.Type == "CIRCLE" || e.Type == "ARC")
                                    {
                                        minX = e.CenterX - e.Radius;
                                        maxX = e.CenterX + e.Radius;
                                    }
                                }

                                // Entities narrower than 500 mm build the overall extent, which
                                // leaves out long horizontal members. LEAF entities narrower than
                                // 200 mm also build the leaf band. For example, a leaf face
                                // running from X 60 to 105 is 45 mm wide and counts toward both.
                                if ((maxX - minX) < 500)
                                {
                                    if (minX < allMinX) allMinX = minX;
                                    if (maxX > allMaxX) allMaxX = maxX;
                                }
                                if ((w.PartType == "LEAF") && (maxX - minX) < 200)
                                {
                                    if (minX < leafMinX) leafMinX = minX;
                                    if (maxX > leafMaxX) leafMaxX = maxX;
                                }

                                // Fallback: if this is a vertical line in the FRAME part, track its X
                                if (w.PartType == "FRAME" || (w.SubPartType == "FRAME"))
                                {
                                    // A FRAME line counts as a jamb face when its two ends differ
                                    // by under 1 mm in X and by more than 300 mm in Y. Only the
                                    // first two points of the line are examined.
                                    if (e.Type == "LINE" && e.Points != null && e.Points.Count >= 2)
                                    {
                                        double x0 = e.Points[0].X;
                                        double x1 = e.Points[1].X;
                                        if (Math.Abs(x0 - x1) < 1.0) // vertical line
                                        {
                                            double y0 = e.Points[0].Y;
                                            double y1 = e.Points[1].Y;
                                            if (Math.Abs(y0 - y1) > 300) // length > 300mm = jamb
                                            {
                                                // Despite its name, maxVerticalY collects the
                                                // largest X of these jamb lines. It pairs with
                                                // minVerticalX to give the two faces of the frame
                                                // profile.
                                                double x = e.Points[0].X;
                                                if (x < minVerticalX) minVerticalX = x;
                                                if (x > maxVerticalY) maxVerticalY = x;
                                            }
                                        }
                                    }
                                }
                            }

                            // The outer face is the rightmost jamb line, else the rightmost short
                            // entity, else frameDepth, or 100 when that is not positive. The inner
                            // face is the leftmost jamb line only when it lies within 30 mm of one
                            // frame depth inside; otherwise it is set exactly one depth in. E.g.
                            // faces at 2 and 100 with depth 100: |100 - 2 - 100| = 2 < 30, so 2 is
                            // kept and the centre is 51.
                            double finalMaxX = maxVerticalY > double.MinValue ? maxVerticalY : (allMaxX > double.MinValue ? allMaxX : frameDepth > 0.0 ? frameDepth : 100.0);
                            double finalMinX = (minVerticalX < double.MaxValue && Math.Abs(finalMaxX - minVerticalX - (frameDepth > 0.0 ? frameDepth : 100.0)) < 30.0) ? minVerticalX : (finalMaxX - (frameDepth > 0.0 ? frameDepth : 100.0));
                            trainedSideCenterX = (finalMinX + finalMaxX) / 2.0;

                            // The midpoint of the leaf band is stored in trainedGlassCenterY and
                            // later used in Section B to place the vision-glass line sideways. It
                            // stays NaN when no LEAF entity qualified, for example when leafMinX
                            // was never lowered.
                            if (leafMinX < leafMaxX)
                            {
                                trainedGlassCenterY = (leafMinX + leafMaxX) / 2.0;
                            }

                            // With a transom, the export service adds transom geometry for both
                            // views into two temporary lists. It places them from the trained
                            // frame origin, the opening width, the ground and the side-section
                            // faces found above. This runs before a transom type of None clears
                            // hasTransom further down, so it sees the flag as passed.
                            if (hasTransom && transomH > 0.0)
                            {
                                var transomEnts = new List<DxfEntity>();
                                var smallEnts = new List<DxfEntity>();
                                // Without a measured leaf band, the leaf span in the side view is
                                // taken as the 45 mm just inside the frame face. For example,
                                // finalMaxX 100 and frameFace 40 give 15 to 60.
                                double s_fLMinX = leafMinX < leafMaxX ? leafMinX : (finalMaxX - frameFace - 45.0);
                                double s_fLMaxX = leafMinX < leafMaxX ? leafMaxX : (finalMaxX - frameFace);
                                SmartDoorManagementSystem.Services.DxfExportService.AddTransomPanelToDxfFrontAndSide(
                                    transomEnts, smallEnts, shopItem,
                                    trainedFrameX,
                                    trainedFrameX + moWidth,
                                    trainedGroundY,
                                    0.0, 0.0, finalMinX, finalMaxX, trainedGroundY, 0.0, frameFace,
                                    s_fLMinX, s_fLMaxX);

                                // Front-view transom parts are appended to frameEntities with
                                // their layer name as both PartType and SubPartType, and a
                                // layer-less entity is tagged FRAME. Each part is then drawn by
                                // whichever PartType filter in the elevation matches its layer.
                                if (transomEnts.Count > 0 && frameEntities != null)
                                {
                                    foreach (var ent in transomEnts)
                                    {
                                        // Glass and louver parts are left out of the elevation
                                        // list. LEAF-layer parts are kept only for a Fixed Steel
                                        // transom, compared case-insensitively with a null type
                                        // treated as empty.
                                        if (ent.Layer == "GLASS" || ent.Layer == "LOUVER") continue;
                                        if (ent.Layer == "LEAF" && string.Equals(shopItem.TransomType ?? "", "Fixed Steel", StringComparison.OrdinalIgnoreCase) == false)
                                            continue;

                                        frameEntities.Add(new SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper
                                        {
                                            Entity = ent,
                                            PartType = ent.Layer ?? "FRAME",
                                            SubPartType = ent.Layer ?? "FRAME"
                                        });
                                    }
                                }

                                // Side-view transom parts join glassEntities, so Section B draws
                                // them together with the trained jamb profile under the same
                                // rotated transform.
                                if (smallEnts.Count > 0 && glassEntities != null)
                                {
                                    foreach (var ent in smallEnts)
                                    {
                                        glassEntities.Add(new SmartDoorManagementSystem.Services.DxfExportService.SdEntityWrapper
                                        {
                                            Entity = ent,
                                            PartType = ent.Layer ?? "FRAME",
                                            SubPartType = ent.Layer ?? "FRAME"
                                        });
                                    }
                                }
                            }
                        }

                        if (hasLeafEnts)
                        {
                            // For the top section, the Y extent of each leaf entity under 500 mm
                            // tall is merged, and the midpoint becomes trainedTopCenterY. GROUND
                            // entities are skipped, and point-less entities other than circles and
                            // arcs add nothing, as in the X scan above.
                            double allMinY = double.MaxValue, allMaxYLeaf = double.MinValue;
                            foreach (var w in leafEntities)
                            {
                                if (w.SubPartType == "GROUND") continue;
                                var e = w.Entity;

                                double minY = double.MaxValue, maxY = double.MinValue;
                                if (e.Points != null && e.Points.Count > 0)
                                {
                                    foreach (var p in e.Points)
                                    {
                                        if (p.Y < minY) minY = p.Y;
                                        if (p.Y > maxY) maxY = p.Y;
                                    }
                                }
                                else
                                {
                                    if (e.Type == "CIRCLE" || e.Type == "ARC")
                                    {
                                        minY = e.CenterY - e.Radius;
                                        maxY = e.CenterY + e.Radius;
                                    }
                                }

                                if ((maxY - minY) < 500)
                                {
                                    if (minY < allMinY) allMinY = minY;
                                    if (maxY > allMaxYLeaf) allMaxYLeaf = maxY;
                                }
                            }

                            if (allMinY < allMaxYLeaf)
                            {
                                trainedTopCenterY = (allMinY + allMaxYLeaf) / 2.0;
                            }
                        }

                        // Takes the trained model's handing for this leaf type, using the double,
                        // leaf-and-half or single field, and RH whenever that field is blank.
                        if (string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase))
                            trainedHand = string.IsNullOrEmpty(matchingModel.DoubleDoorHanding) ? "RH" : matchingModel.DoubleDoorHanding;
                        else if (string.Equals(leafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase))
                            trainedHand = string.IsNullOrEmpty(matchingModel.LeafAndHalfHanding) ? "RH" : matchingModel.LeafAndHalfHanding;
                        else
                            trainedHand = string.IsNullOrEmpty(matchingModel.SingleDoorHanding) ? "RH" : matchingModel.SingleDoorHanding;
                    }
                }

                // Without stretched geometry, a settings model is still chosen for its handing.
                // The first choice is one whose skin, core and bottom all match, where blank
                // fields count as Single skin, Honeycomb and Under cut. Next comes one whose
                // DoorLeafType is Door Model, and finally simply the first entry, so a non-empty
                // list always yields a match.
                if (!stretchedOk && settings != null && settings.ShopDrawingModels != null && settings.ShopDrawingModels.Count > 0)
                {
                    var matched = settings.ShopDrawingModels.Find(d => string.Equals(string.IsNullOrEmpty(d.DoorSkinType) ? "Single skin" : d.DoorSkinType, skinType, StringComparison.OrdinalIgnoreCase) &&
                                                                        string.Equals(string.IsNullOrWhiteSpace(d.CoreInfill) ? "Honeycomb" : d.CoreInfill, infill, StringComparison.OrdinalIgnoreCase) &&
                                                                        string.Equals(string.IsNullOrWhiteSpace(d.BottomType) ? "Under cut" : d.BottomType, bottomType, StringComparison.OrdinalIgnoreCase));
                    if (matched == null)
                    {
                        matched = settings.ShopDrawingModels.Find(d => string.Equals(d.DoorLeafType, "Door Model", StringComparison.OrdinalIgnoreCase));
                    }
                    if (matched == null)
                    {
                        matched = settings.ShopDrawingModels[0];
                    }
                    if (matched != null)
                    {
                        if (string.Equals(leafType, "Double", StringComparison.OrdinalIgnoreCase))
                            trainedHand = string.IsNullOrEmpty(matched.DoubleDoorHanding) ? "RH" : matched.DoubleDoorHanding;
                        else if (string.Equals(leafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase))
                            trainedHand = string.IsNullOrEmpty(matched.LeafAndHalfHanding) ? "RH" : matched.LeafAndHalfHanding;
                        else
                            trainedHand = string.IsNullOrEmpty(matched.SingleDoorHanding) ? "RH" : matched.SingleDoorHanding;
                    }
                }

                // A type of None overrides the boolean flag, so the flag and the type must both
                // allow a vision panel or transom before either is drawn. From here on hasVision
                // and hasTransom are the final values.
                if (visionType.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    hasVision = false;
                }
                if (transomType.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    hasTransom = false;
                }

                // A bottom frame replaces the undercut. undercut is forced to 0, and the leaf
                // bottom is instead placed one jamb width plus a side gap above the floor when the
                // leaf zone is worked out below.
                bool isBottomFrame = bottomType.Equals("Bottom Frame", StringComparison.OrdinalIgnoreCase);
                if (isBottomFrame)
                {
                    undercut = 0.0;
                }

                // One brush per drawing role, built from the class's colour constants. Later calls
                // pass these by role, so changing a colour constant restyles every element of that
                // role together.
                Brush bgBrush = new SolidColorBrush(COL_BG);
                Brush frameBrush = new SolidColorBrush(COL_FRAME);
                Brush leafBrush = new SolidColorBrush(COL_LEAF);
                Brush dimBrush = new SolidColorBrush(COL_DIM);
                Brush dimTextBrush = new SolidColorBrush(COL_DIMTEXT);
                Brush glassBrush = new SolidColorBrush(COL_GLASS);
                Brush hwBrush = new SolidColorBrush(COL_HW);
                Brush labelBrush = new SolidColorBrush(COL_LABEL);
                Brush thinBrush = new SolidColorBrush(COL_THIN);
                Brush fflBrush = new SolidColorBrush(COL_FFL);
                Brush textWhiteBrush = Brushes.White;

                // The background rectangle is added first, so everything drawn after it sits on
                // top.
                if (canvas != null)
                {
                    Rectangle bgRect = new Rectangle { Width = W, Height = H, Fill = bgBrush };
                    Canvas.SetLeft(bgRect, 0);
                    Canvas.SetTop(bgRect, 0);
                    canvas.Children.Add(bgRect);
                }

                double scale;
                double jambW = frameFace;

                // Clearances are 3 mm at the sides and top and 4 mm between leaves unless settings
                // give positive values. margin reserves 250 mm around the opening, in drawing
                // units, when the scale is fitted.
                double gapSide = (settings != null && settings.LeafSideClearance > 0) ? settings.LeafSideClearance : 3.0;
                double gapTop = (settings != null && settings.LeafTopClearance > 0) ? settings.LeafTopClearance : 3.0;
                double gapBetween = (settings != null && settings.LeafBetweenGap > 0) ? settings.LeafBetweenGap : 4.0;
                double margin = 250.0;

                // The elevation may use 52% of the canvas width and 64% of its height, and the
                // scale is the smaller of the two fits including the margin. E.g. canvas 750 x 950
                // and opening 1000 x 2400: 390/1500 = 0.26 and 608/2900 ≈ 0.2097, so scale ≈
                // 0.2097 px per mm.
                double canW = W * 0.52;
                double canH = H * 0.64;
                scale = Math.Min(canW / (soWidth + 2.0 * margin), canH / (soHeight + 2.0 * margin));
                // A zero, NaN or infinite scale is replaced with 0.2 px per mm, so no later
                // coordinate becomes NaN or infinite.
                if (scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale)) scale = 0.2;

                double evCenterX = Math.Max(W * 0.35, (soWidth / 2.0 + 260.0) * scale + 20.0);
                double evFloorY = H * 0.72;

                // MX and MY turn drawing millimetres into canvas pixels. Y is flipped so it grows
                // upward, and results are rounded to 0.1 px away from zero. With the figures
                // above, MX(0) = 262.5 − 500 × 0.2097 ≈ 157.7, and MY(2400) = 684 − 503.2 ≈ 180.8,
                // where 684 is 72% of 950.
                Func<double, double> MX = x => Math.Round(evCenterX + (x - soWidth / 2.0) * scale, 1, MidpointRounding.AwayFromZero);
                Func<double, double> MY = y => Math.Round(evFloorY - y * scale, 1, MidpointRounding.AwayFromZero);

                // Works out the leaf zone. vertLeafW is the clear width between jambs. The leaf
                // top is a top gap below the head, or below the transom bar, which takes jambW
                // beneath the transom height. The leaf bottom is the undercut, or jambW + gapSide
                // over a bottom frame. E.g. 2400 high, jamb 40, gap 3, undercut 10, no transom:
                // top 2357, height 2347.
                double vertLeafW = soWidth - 2.0 * jambW;
                double topLeafY = hasTransom ? (soHeight - transomH - jambW - gapTop) : (soHeight - jambW - gapTop);
                double leafBotY = isBottomFrame ? (jambW + gapSide) : undercut;
                double leafH = topLeafY - leafBotY;
                // A non-positive height, as when the transom is taller than the opening, falls
                // back to soHeight − 100 so drawing can go on. topLeafY is not changed along with
                // it.
                if (leafH <= 0) leafH = soHeight - 100.0;

                // Parallel lists in which index i describes leaf i from left to right: its width
                // and its starting X, both in mm. Every later stage reads the two lists together
                // by the same index.
                List<double> leafWidths = new List<double>();
                List<double> leafXStarts = new List<double>();

                // Any leaf type other than Single and Double, compared without regard to case, is
                // drawn as a leaf-and-half pair.
                bool isSingle = leafType.Equals("Single", StringComparison.OrdinalIgnoreCase);
                bool isDouble = leafType.Equals("Double", StringComparison.OrdinalIgnoreCase);

                // A single leaf fills the clear width less one side gap on each side, starting
                // just inside the left jamb. E.g. 920 clear gives a leaf 914 mm wide starting at
                // 43.
                if (isSingle)
                {
                    double w = vertLeafW - 2.0 * gapSide;
                    leafWidths.Add(w);
                    leafXStarts.Add(jambW + gapSide);
                }
                else if (isDouble)
                {
                    // A double door gets two equal leaves that share the clear width after both
                    // side gaps and one centre gap. E.g. 1000 wide, jamb 40, gaps 3 and 4: (920 −
                    // 6 − 4) / 2 = 455 each, starting at 43 and 502.
                    double w = (vertLeafW - 2.0 * gapSide - gapBetween) / 2.0;
                    leafWidths.Add(w);
                    leafWidths.Add(w);
                    leafXStarts.Add(jambW + gapSide);
                    leafXStarts.Add(jambW + gapSide + w + gapBetween);
                }
                else
                {
                    // Leaf + Half or default
                    double totalLeafW = vertLeafW - 2.0 * gapSide - gapBetween;
                    // By default the remaining width is split 65/35; e.g. 910 mm gives 591.5 and
                    // 318.5. When both passed widths exceed 50 mm they are used exactly as given.
                    // When only the active width does, it is kept and the other leaf gets the
                    // remainder, but never less than 50 mm.
                    double wHalf = totalLeafW * 0.65;
                    double wFrac = totalLeafW * 0.35;

                    if (activeLeafWidth > 50.0 && inactiveLeafWidth > 50.0)
                    {
                        wHalf = activeLeafWidth;
                        wFrac = inactiveLeafWidth;
                    }
                    else if (activeLeafWidth > 50.0)
                    {
                        wHalf = activeLeafWidth;
                        wFrac = totalLeafW - wHalf;
                        if (wFrac < 50.0) wFrac = 50.0;
                    }

                    // With left handing, the wider leaf goes on the left; with any other handing,
                    // the narrow leaf goes first so the wide leaf is on the right. Only the first
                    // character is tested, and the test is case-sensitive.
                    if (handing.StartsWith("L"))
                    {
                        leafWidths.Add(wHalf);
                        leafWidths.Add(wFrac);
                        leafXStarts.Add(jambW + gapSide);
                        leafXStarts.Add(jambW + gapSide + wHalf + gapBetween);
                    }
                    else
                    {
                        leafWidths.Add(wFrac);
                        leafWidths.Add(wHalf);
                        leafXStarts.Add(jambW + gapSide);
                        leafXStarts.Add(jambW + gapSide + wFrac + gapBetween);
                    }
                }

                // Picks the leaf that carries the lock and primary handle: the only leaf of a
                // single door, otherwise the left leaf for L handing and the right leaf for any
                // other handing. Hardware placement and labelling all key off this index.
                int activeLeafIndex = 0;
                if (isSingle)
                {
                    activeLeafIndex = 0;
                }
                else if (isDouble)
                {
                    activeLeafIndex = handing.StartsWith("L") ? 0 : 1;
                }
                else
                {
                    activeLeafIndex = handing.StartsWith("L") ? 0 : 1;
                }

                // The frame is drawn unless only the leaf is wanted. Trained FRAME entities are
                // used when present; otherwise a plain outline is built from jambW.
                if (!isLeafOnly)
                {
                    if (hasFrameEnts)
                    {
                        // The trained frame is mapped the same way MX and MY map drawing units,
                        // except that Y is first measured from trainedGroundY. That puts the DXF
                        // floor line exactly on evFloorY, so trained and plain geometry share one
                        // coordinate frame.
                        var fs = frameEntities.FindAll(w => w.PartType == "FRAME");
                        DrawTransformedDxfEntityBatch(canvas, fs,
                            w => w.SubPartType == "GROUND" ? frameBrush : frameBrush,
                            w => w.SubPartType == "GROUND" ? 2.0 : 1.8,
                            (dxfX, dxfY) => new Point(
                                Math.Round(evCenterX + (dxfX - soWidth / 2.0) * scale, 1, MidpointRounding.AwayFromZero),
                                Math.Round(evFloorY - (dxfY - trainedGroundY) * scale, 1, MidpointRounding.AwayFromZero)), scale);
                    }
                    else
                    {
                        // Fallback frame: an outer rectangle for the whole opening; inner jamb and
                        // head lines one jambW inside, reaching the floor unless a bottom frame
                        // adds a sill line; and short diagonal mitre lines at each corner.
                        DrawRect(canvas, MX(0), MY(soHeight), soWidth * scale, soHeight * scale, frameBrush, 2.0);
                        DrawLine(canvas, MX(jambW), MY(soHeight - jambW), MX(jambW), MY(isBottomFrame ? jambW : 0), frameBrush, 1.5);
                        DrawLine(canvas, MX(soWidth - jambW), MY(soHeight - jambW), MX(soWidth - jambW), MY(isBottomFrame ? jambW : 0), frameBrush, 1.5);
                        DrawLine(canvas, MX(jambW), MY(soHeight - jambW), MX(soWidth - jambW), MY(soHeight - jambW), frameBrush, 1.5);
                        if (isBottomFrame)
                        {
                            DrawLine(canvas, MX(jambW), MY(jambW), MX(soWidth - jambW), MY(jambW), frameBrush, 1.5);
                            DrawLine(canvas, MX(0), MY(0), MX(jambW), MY(jambW), frameBrush, 1.0);
                            DrawLine(canvas, MX(soWidth), MY(0), MX(soWidth - jambW), MY(jambW), frameBrush, 1.0);
                        }
                        DrawLine(canvas, MX(0), MY(soHeight), MX(jambW), MY(soHeight - jambW), frameBrush, 1.0);
                        DrawLine(canvas, MX(soWidth), MY(soHeight), MX(soWidth - jambW), MY(soHeight - jambW), frameBrush, 1.0);

                        // Small circles of 3 mm, scaled, mark three fixing points on each jamb's
                        // centreline: 250 mm above the floor, mid-height and 250 mm below the top.
                        // Any point outside the open range 0 to soHeight is skipped.
                        double fflCircleR = 3.0 * scale;
                        double[] vertHingeFFL = { 250.0, soHeight / 2.0, soHeight - 250.0 };
                        foreach (double y in vertHingeFFL)
                        {
                            if (y > 0 && y < soHeight)
                            {
                                DrawCircle(canvas, MX(jambW / 2.0), MY(y), fflCircleR, fflBrush, 1.0);
                                DrawCircle(canvas, MX(soWidth - jambW / 2.0), MY(y), fflCircleR, fflBrush, 1.0);
                            }
                        }
                    }
                }

                // The transom band runs from soHeight − transomH up to the head. In leaf-only mode
                // it is not drawn at all.
                if (hasTransom && !isLeafOnly)
                {
                    double topY = soHeight - transomH;

                    // Without trained frame geometry, the head line, the transom bottom line and
                    // the transom bar are drawn here. The bar is passed MY(topY) and a jambW
                    // height, which matches the jambW that the leaf top leaves under the transom.
                    // Trained frames already contain this geometry.
                    if (!hasFrameEnts)
                    {
                        DrawLine(canvas, MX(jambW), MY(soHeight - jambW), MX(soWidth - jambW), MY(soHeight - jambW), frameBrush, 2.0);
                        DrawLine(canvas, MX(jambW), MY(topY), MX(soWidth - jambW), MY(topY), frameBrush, 2.0);
                        DrawRect(canvas, MX(jambW), MY(topY), (soWidth - 2.0 * jambW) * scale, jambW * scale, frameBrush, 1.5);
                    }

                    // Transom types are matched by substring. A name containing both Glass and
                    // Louver selects the combined style; otherwise Glass or Louver alone selects
                    // its own style. Any other name, such as Solid Panel, draws no infill.
                    bool hasTransomGlassLouver = transomType.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && transomType.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool hasTransomGlass = transomType.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 && !hasTransomGlassLouver;
                    bool hasTransomLouver = transomType.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0 && !hasTransomGlassLouver;

                    if (hasTransomGlass)
                    {
                        // Glass infill fills the clear band between the bar and the head, transomH
                        // − jambW tall, with one diagonal line as the glass mark.
                        DrawRect(canvas, MX(jambW), MY(soHeight - jambW), (soWidth - 2.0 * jambW) * scale, (transomH - jambW) * scale, glassBrush, 1.2);
                        DrawLine(canvas, MX(jambW), MY(soHeight - jambW), MX(soWidth - jambW), MY(topY), glassBrush, 0.5);
                    }
                    else if (hasTransomGlassLouver)
                    {
                        DrawRect(canvas, MX(jambW), MY(soHeight - jambW), (soWidth - 2.0 * jambW) * scale, (transomH - jambW) * scale, glassBrush, 1.2);
                        // Combined style: over the glass outline, horizontal blades every 30 mm
                        // from topY up to 10 mm below the head, each with 8 mm end ticks. E.g.
                        // opening 2400, transomH 300, jamb 40: blades at 2130 through 2340, eight
                        // in all.
                        double stepY = 30.0;
                        double curY = topY + stepY;
                        while (curY < soHeight - jambW - 10.0)
                        {
                            DrawLine(canvas, MX(jambW + 10.0), MY(curY), MX(soWidth - jambW - 10.0), MY(curY), glassBrush, 0.8);
                            DrawLine(canvas, MX(jambW + 10.0), MY(curY), MX(jambW + 10.0), MY(curY + 8.0), glassBrush, 0.5);
                            DrawLine(canvas, MX(soWidth - jambW - 10.0), MY(curY), MX(soWidth - jambW - 10.0), MY(curY + 8.0), glassBrush, 0.5);
                            curY += stepY;
                        }
                    }
                    else if (hasTransomLouver)
                    {
                        // Plain louvre: blade lines every 25 mm in the frame colour, starting 25
                        // mm above topY and stopping 10 mm below the head.
                        for (double y = topY + 25.0; y < soHeight - jambW - 10.0; y += 25.0)
                        {
                            DrawLine(canvas, MX(jambW + 10.0), MY(y), MX(soWidth - jambW - 10.0), MY(y), frameBrush, 0.6);
                        }
                    }

                    // The label uses a short type name and the clear infill height transomH −
                    // jambW, centred in the band. For example, 300 and 40 give H=260. A type with
                    // no Glass or Louver is shown as passed.
                    string transomTypeStr = transomType.IndexOf("Glass Louver", StringComparison.OrdinalIgnoreCase) >= 0 ? "Glass Louver" :
                                            (transomType.IndexOf("Glass", StringComparison.OrdinalIgnoreCase) >= 0 ? "Glass" :
                                            (transomType.IndexOf("Louver", StringComparison.OrdinalIgnoreCase) >= 0 ? "Louver" : transomType));
                    AddCadText(canvas, $"Transom {transomTypeStr}\nH={transomH - jambW:F0}", MX(soWidth / 2.0), MY(soHeight - jambW - (transomH - jambW) / 2.0), labelBrush, 8.0, true);
                }

                // Leaves and everything mounted on them are drawn only when frame-only mode is
                // off.
                if (!isFrameOnly)
                {
                    // Draw doors
                    Func<string, double> calcQtyWidth = qty =>
                    {
                        // Turns a part-name string into a width term. Text after the first x or X
                        // is kept, the word Qty is removed, and the rest is parsed. Only counts
                        // above 1 return a value, at 50 mm each: "2 x 3 Qty" gives 150, while
                        // blank, "1 Qty" or unparsable text give 0.
                        if (string.IsNullOrWhiteSpace(qty))
                            qty = "1 Qty";

                        int wIdx = qty.IndexOf('x');
                        if (wIdx < 0) wIdx = qty.IndexOf('X');
                        if (wIdx >= 0)
                            qty = qty.Substring(wIdx + 1).Trim();

                        // IndexOf finds Qty in any case, but Replace removes only the exact
                        // spellings Qty and qty. A form such as QTY therefore stays in the text,
                        // the parse fails, and 0 is returned.
                        if (qty.IndexOf("Qty", StringComparison.OrdinalIgnoreCase) >= 0 || qty.IndexOf("qty", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            string numPart = qty.Replace("Qty", "").Replace("qty", "").Trim();
                            int q;
                            if (int.TryParse(numPart, out q) && q > 1)
                                return q * 50.0;
                        }
                        return 0.0;
                    };

                    // Each leaf is drawn in turn, left to right, with its body, vision panel and
                    // all of its hardware. li indexes the parallel width and start lists.
                    for (int li = 0; li < leafWidths.Count; li++)
                    {
                        double leafW = leafWidths[li];
                        double lx = leafXStarts[li];

                        // Determine if this leaf is left-hinged (LH) or right-hinged (RH)
                        bool isLeft;
                        if (isSingle)
                        {
                            isLeft = handing.StartsWith("L");
                        }
                        else
                        {
                            // For double and Leaf+Half, left is LH, right is RH
                            isLeft = (li == 0);
                        }

                        // step is the width term for a null name. A null name becomes "1 Qty",
                        // which parses to 1 and is not above 1, so step is 0. It is what the hinge
                        // geometry receives in the argument where the bolts pass their ±1
                        // direction.
                        Func<string, double> qtyWidthFunc = calcQtyWidth;
                        double step = qtyWidthFunc(null);

                        // physX1 is this leaf's hinge edge and physX2 its opposite edge. Hinges
                        // and closers are placed from physX1; locks, handles and bolts from
                        // physX2. E.g. a left-hinged leaf starting at 43 and 455 wide gives 43 and
                        // 498.
                        double physX1 = isLeft ? lx : lx + leafW;
                        double physX2 = isLeft ? lx + leafW : lx;

                        // Draw the leaf body (from DXF or fallback rectangle)
                        if (hasFrameEnts)
                        {
                            // Trained leaf and glass entities already cover every leaf, so they
                            // are drawn once, on the first pass, with the same ground-aligned
                            // transform as the frame. Drawing them on each pass would only stack
                            // duplicate copies.
                            if (li == 0)
                            {
                                var ls = frameEntities.FindAll(w => w.PartType == "LEAF");
                                DrawTransformedDxfEntityBatch(canvas, ls,
                                    w => leafBrush,
                                    w => 1.8,
                                    (dxfX, dxfY) => new Point(
                                        Math.Round(evCenterX + (dxfX - soWidth / 2.0) * scale, 1, MidpointRounding.AwayFromZero),
                                        Math.Round(evFloorY - (dxfY - trainedGroundY) * scale, 1, MidpointRounding.AwayFromZero)), scale);
                                var glassEnts = frameEntities.FindAll(w => w.PartType == "GLASS");
                                if (glassEnts.Count > 0)
                                    DrawTransformedDxfEntityBatch(canvas, glassEnts, w => glassBrush, w => 1.5,
                                        (dxfX, dxfY) => new Point(
                                            Math.Round(evCenterX + (dxfX - soWidth / 2.0) * scale, 1, MidpointRounding.AwayFromZero),
                                            Math.Round(evFloorY - (dxfY - trainedGroundY) * scale, 1, MidpointRounding.AwayFromZero)), scale);
                            }
                        }
                        else
                        {
                            // Fallback leaf: an outline from topLeafY down leafH, and a second
                            // outline 5 mm inside it on every side, drawn thinner.
                            DrawRect(canvas, MX(lx), MY(topLeafY), leafW * scale, leafH * scale, leafBrush, 1.8);
                            double innerPad = 5.0;
                            DrawRect(canvas, MX(lx + innerPad), MY(topLeafY - innerPad), (leafW - 2.0 * innerPad) * scale, (leafH - 2.0 * innerPad) * scale, leafBrush, 0.5);
                        }

                        // Draw Vision Panel if enabled for this specific leaf
                        var visionEval = EvaluateVisionPanelClearance(soWidth, soHeight, leafType, handing, undercut, bottomType, hasTransom, transomH, hasVision, visW, visH, visionType, visionQty, glassPanelHeight, activeLeafWidth, inactiveLeafWidth, settings);
                        // The clearance evaluation is given the whole door description and returns
                        // separate flags for the active leaf and for the other leaf. It also gives
                        // IsAllowed, plus the effective glass size and centre height used below.
                        // It is called with the same arguments on every pass.
                        bool showVisionOnThisLeaf = (li == activeLeafIndex) ? visionEval.ShowOnActiveLeaf : visionEval.ShowOnInactiveLeaf;

                        if (showVisionOnThisLeaf && visionEval.IsAllowed)
                        {
                            double effVW = visionEval.EffectiveVisionW;
                            double effVH = visionEval.EffectiveVisionH;
                            double glassCenterY = visionEval.EffectiveGlassCenterY;
                            // The panel is centred across the leaf and vertically on
                            // EffectiveGlassCenterY, in the same floor-based millimetres as the
                            // rest of the drawing. E.g. leaf at 43, 914 wide, glass 450 wide: left
                            // edge 43 + 232 = 275.
                            double visLeftX = lx + (leafW - effVW) / 2.0;
                            double visCenterY = glassCenterY;
                            double visTopY = visCenterY + (effVH / 2.0);
                            double visBotY = visCenterY - (effVH / 2.0);

                            // A 15 mm border in the leaf colour is drawn around the glass first,
                            // then the glass outline with one diagonal across it.
                            double frameThickness = 15.0;
                            DrawRect(canvas, MX(visLeftX - frameThickness), MY(visTopY + frameThickness), (effVW + 2 * frameThickness) * scale, (effVH + 2 * frameThickness) * scale, leafBrush, 1.0);
                            DrawRect(canvas, MX(visLeftX), MY(visTopY), effVW * scale, effVH * scale, glassBrush, 1.5);
                            DrawLine(canvas, MX(visLeftX), MY(visTopY), MX(visLeftX + effVW), MY(visBotY), glassBrush, 0.5);

                            // The label reads width × height × glass thickness, with thickness
                            // falling back to 6 mm when not positive. The 0.# format shows a
                            // decimal only when one is needed, so 6 prints as 6 and 6.5 as 6.5.
                            if (VisionPanelName)
                            {
                                double thickVal = visionGlassThickness > 0.0 ? visionGlassThickness : 6.0;
                                AddCadText(canvas, $"Vision Panel Clear Glass\n({effVW:F0} X {effVH:F0} X {thickVal:0.#}mm)", MX(visLeftX + effVW / 2.0), MY(visTopY + effVH * 0.3), labelBrush, 7.5, true);
                            }
                            // Vision dimensions: the width above the glass and the height to its
                            // right. A column further out shows the gap from the glass top up to
                            // the leaf top, and from the glass centre down to the leaf bottom,
                            // each drawn only when it exceeds 10 mm.
                            if (VisionPanelDim)
                            {
                                DrawHDim(canvas, MX(visLeftX), MX(visLeftX + effVW), MY(visTopY) - 15.0, $"{effVW:F0}", dimBrush, dimTextBrush);
                                DrawVDim(canvas, MY(visTopY), MY(visBotY), MX(visLeftX + effVW) + 12.0, $"{effVH:F0}", dimBrush, dimTextBrush);
                                double distTopToTransom = topLeafY - visTopY;
                                if (distTopToTransom > 10)
                                    DrawVDim(canvas, MY(topLeafY), MY(visTopY), MX(visLeftX + effVW) + 28.0, $"{distTopToTransom:F0}", dimBrush, dimTextBrush);
                                // The lower dimension starts at the glass centre rather than its
                                // bottom edge, so a short tick line is drawn across at visCenterY
                                // to show where it begins.
                                double distVisBot = visCenterY - leafBotY;
                                if (distVisBot > 10)
                                {
                                    DrawVDim(canvas, MY(visCenterY), MY(leafBotY), MX(visLeftX + effVW) + 28.0, $"{distVisBot:F0}", dimBrush, dimTextBrush);
                                    DrawLine(canvas, MX(visLeftX + effVW - 6.0), MY(visCenterY), MX(visLeftX + effVW + 33.0), MY(visCenterY), dimBrush, 0.5);
                                }
                            }
                        }

                        // Draw Hinges on hinge side
                        if (drawHinges)
                        {
                            // At least two hinges are always placed, whatever hingeQty says. hX is
                            // the fallback strip: on the leaf edge for a left hinge, and 8 mm in
                            // from the right edge otherwise, so an 8 mm strip stays inside the
                            // leaf.
                            int hQty = Math.Max(2, hingeQty);
                            double hX = isLeft ? lx : lx + leafW - 8.0;

                            // The first Hinges model, if any, supplies trained part geometry.
                            // hwCx, hwW, cBot and hwH start at fallback sizes and are overwritten
                            // by ComputeHwPartCenter. Any exception is swallowed, and if hinDxf is
                            // still null the plain rectangles below are drawn.
                            HardwareModelDesign hinModel = null;
                            if (activeHardwareModels != null)
                            {
                                hinModel = activeHardwareModels.Find(m => m.Category.Equals("Hinges", StringComparison.OrdinalIgnoreCase));
                            }
                            HardwarePartTraining hinTr = GetActivePartTraining(hinModel);
                            List<DxfEntity> hinDxf = null;
                            double hwCx = 8.0, hwW = 100.0, cBot = 0.0, hwH = 0.0;
                            if (hinModel != null && hinTr != null)
                            {
                                try
                                {
                                    hinDxf = GetCachedDxf(hinModel.DwgFilePath);
                                    ComputeHwPartCenter(hinDxf, hinTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                }
                                catch { }
                            }

                            // Hinge offsets are given from the head (or transom bottom) and from
                            // the floor, but hinge heights are laid out inside the leaf, so both
                            // are converted. The top offset loses the drop from that reference to
                            // the leaf top, and the bottom offset loses the leaf's bottom height.
                            // E.g. head 2400, leaf top 2357, offset 150 gives topA 107; offset 250
                            // with undercut 10 gives botA 240.
                            double visionHeightAbsBottom = hasTransom ? (soHeight - transomH) : soHeight;
                            double drawingToCanvasOffset = visionHeightAbsBottom - topLeafY;
                            double canvasToDxfOffset = leafBotY;

                            // When settings exist, their hinge offsets replace the arguments even
                            // if those settings values are zero. growthSecond, the spacing for the
                            // second hinge from the top, defaults to 250 mm without settings. The
                            // returned heights are treated as measured from the leaf bottom.
                            double topA = (settings != null ? settings.HingeTopOffset : hingeTopOffset) - drawingToCanvasOffset;
                            double botA = (settings != null ? settings.HingeBottomOffset : hingeBottomOffset) - canvasToDxfOffset;
                            double growthSecond = (settings != null) ? settings.HingeTopSecondOffset : 250.0;
                            int quantity = hQty;
                            List<double> localYs = GetHingeYCoordinates(leafH, topA, botA, growthSecond, quantity);

                            // Fallback hinge length is the trained part width when known, else 100
                            // mm, and centerYOffset is half of it, so each rectangle is centred on
                            // its hinge height. E.g. 100 mm gives a box from 50 above to 50 below.
                            double centerYOffset = (hinDxf != null && hinTr != null && hwW > 0.0) ? (hwW / 2.0) : 50.0;
                            if (hinDxf != null && hinTr != null && hinTr.PartIndices.Count > 0)
                            {
                                // The reference X for placing trained hardware is the marked
                                // hinge-side line's X, taken from its first point or its centre,
                                // or cBot from ComputeHwPartCenter when no valid index is set.
                                // Every trained hardware branch below repeats this rule.
                                double actualPinTopX = cBot;
                                if (hinTr.HingeOrLockSideLineIndex >= 0 && hinTr.HingeOrLockSideLineIndex < hinDxf.Count)
                                {
                                    var lLine = hinDxf[hinTr.HingeOrLockSideLineIndex];
                                    actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                }
                                // Each trained hinge is drawn at physX1, the hinge edge, at
                                // leafBotY plus its local height, so moving the leaf bottom moves
                                // every hinge with it.
                                foreach (double yVal in localYs)
                                {
                                    double hingeY = leafBotY + yVal;
                                    DrawTrainedHwGeometry(canvas, hinDxf, hinTr.PartIndices, actualPinTopX, hwH, physX1, step, hingeY, scale, MX, MY, hwBrush, 1.0);
                                }
                            }
                            else
                            {
                                foreach (double yVal in localYs)
                                {
                                    double hingeY = leafBotY + yVal;
                                    DrawRect(canvas, MX(hX), MY(hingeY + centerYOffset), 8.0 * scale, centerYOffset * 2.0 * scale, hwBrush, 1.0);
                                }
                            }

                            // Hinge spacing dimensions are drawn once, for the first leaf or the
                            // single leaf. They sit on a column 90 mm outside the opening on that
                            // leaf's hinge side, with frameX passed as the frame edge.
                            if (HardwaresDim && (li == 0 || isSingle))
                            {
                                if (localYs.Count > 0)
                                {
                                    // Place dimensions on the outside door face
                                    double dimX = isLeft ? MX(-90.0) : MX(soWidth + 90.0);
                                    double frameX = isLeft ? MX(0.0) : MX(soWidth);
                                    double topFFL = hasTransom ? (soHeight - transomH) : soHeight;

                                    // Chain dimensions run from the floor, through each hinge, up
                                    // to the head or transom bottom. The levels are 0, every
                                    // hinge's absolute height in sorted order, then topFFL, and
                                    // each step over 1 mm gets a dimension. E.g. hinges at 250,
                                    // 1200 and 2250 under a 2400 head give 250, 950, 1050 and 150.
                                    List<double> absHingeYs = new List<double>(localYs);
                                    absHingeYs.Sort();

                                    List<double> gapLevels = new List<double>();
                                    gapLevels.Add(0.0);
                                    foreach (double yVal in absHingeYs)
                                    {
                                        double hingeY = leafBotY + yVal;
                                        gapLevels.Add(hingeY);
                                    }
                                    gapLevels.Add(topFFL);

                                    for (int gi = 0; gi < gapLevels.Count - 1; gi++)
                                    {
                                        double gapBot = gapLevels[gi];
                                        double gapTopY = gapLevels[gi + 1];
                                        if (gapTopY - gapBot > 1.0)
                                        {
                                            DrawVDim(canvas, MY(gapTopY), MY(gapBot), dimX, $"{(gapTopY - gapBot):F0}", dimBrush, dimTextBrush, frameX, 0.0);
                                        }
                                    }
                                }
                            }
                        }

                        // Draw Lock for this leaf
                        int hwLabelCount = 0;
                        // hwLabelCount counts closer dimensions on this leaf, so each one steps
                        // further out, and it restarts at zero for every leaf. Locks go only on
                        // the single leaf or the active leaf of a pair.
                        if (drawLock)
                        {
                            bool lIsLeft = isLeft;
                            // The fallback lock block sits 15 mm in from the right edge of a
                            // left-hinged leaf, or 5 mm in from the left edge otherwise, so the 10
                            // mm block stays inside the leaf.
                            double lX = lIsLeft ? (lx + leafW - 15.0) : (lx + 5.0);

                            if (isSingle || li == activeLeafIndex)
                            {
                                // Every Lock model in the list is drawn. With none, a single null
                                // entry makes the loop draw one default lock at the default
                                // height.
                                List<HardwareModelDesign> lockModels = new List<HardwareModelDesign>();
                                if (activeHardwareModels != null)
                                {
                                    lockModels = activeHardwareModels.FindAll(m => m.Category.Equals("Lock", StringComparison.OrdinalIgnoreCase));
                                }
                                if (lockModels.Count == 0)
                                {
                                    lockModels.Add(null);
                                }
                                foreach (var lockModel in lockModels)
                                {
                                    // Lock height starts from a positive settings
                                    // LockDefaultHeight, else the lockHeight argument, and a
                                    // matching clearance's positive Height overrides both. Only
                                    // models that are not null are looked up in the clearances.
                                    HardwareClearanceHeight currentClearance = null;
                                    double defaultLockHeight = (settings != null && settings.LockDefaultHeight > 0) ? settings.LockDefaultHeight : lockHeight;
                                    if (lockModel != null && settings != null && settings.HardwareClearances != null)
                                    {
                                        currentClearance = FindMatchingClearance(settings.HardwareClearances, "Lock", lockModel.Type, lockModel.ModelName);
                                    }
                                    double actualLockH = defaultLockHeight;
                                    if (currentClearance != null && currentClearance.Height > 0)
                                    {
                                        actualLockH = currentClearance.Height;
                                    }

                                    // Extra locks go at the clearance's TopMaxHeight, or 350 mm
                                    // above the first, and at ThirdHeight, or 350 mm above the
                                    // second. E.g. 1000 mm and quantity 3 with no clearance gives
                                    // 1000, 1350 and 1700, each added to leafBotY.
                                    int qty = (lockModel != null && lockModel.Quantity > 0) ? lockModel.Quantity : 1;
                                    List<double> dynamicYs = new List<double> { leafBotY + actualLockH };
                                    if (qty >= 2)
                                    {
                                        double std2Y = (currentClearance != null && currentClearance.TopMaxHeight > 0) ? currentClearance.TopMaxHeight : (actualLockH + 350.0);
                                        dynamicYs.Add(leafBotY + std2Y);
                                    }
                                    if (qty >= 3)
                                    {
                                        double std2Y = (currentClearance != null && currentClearance.TopMaxHeight > 0) ? currentClearance.TopMaxHeight : (actualLockH + 350.0);
                                        double std3Y = (currentClearance != null && currentClearance.ThirdHeight > 0) ? currentClearance.ThirdHeight : (std2Y + 350.0);
                                        dynamicYs.Add(leafBotY + std3Y);
                                    }

                                    // doorPartNameLock is the width term of the trained part's
                                    // DoorPartName, worked out by the quantity rule above, so it
                                    // is 0 unless that name carries a count above 1. It is passed
                                    // as the placement argument for the lock geometry.
                                    HardwarePartTraining lockTr = GetActivePartTraining(lockModel);
                                    double doorPartNameLock = qtyWidthFunc(lockTr != null ? lockTr.DoorPartName : null);

                                    List<DxfEntity> lockDxf = null;
                                    double hwCx = 10.0, hwW = 120.0, cBot = 0.0, hwH = 0.0;
                                    if (lockModel != null && lockTr != null)
                                    {
                                        try
                                        {
                                            lockDxf = GetCachedDxf(lockModel.DwgFilePath);
                                            ComputeHwPartCenter(lockDxf, lockTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                        }
                                        catch { }
                                    }

                                    // A panic bar is recognised by its type or model name. Its
                                    // trained geometry is stretched by scaleFactor so that the
                                    // hwCx span becomes the leaf width less 25 mm. E.g. leaf 455
                                    // and hwCx 215 give (455 − 25) / 215 = 2.0. Other locks keep a
                                    // factor of 1.
                                    bool isPanicBarLockA = false;
                                    if (lockModel != null)
                                    {
                                        isPanicBarLockA = String.Equals(lockModel.Category, "Lock", StringComparison.OrdinalIgnoreCase) &&
                                                              (String.Equals(lockModel.Type, "Panic Bar device", StringComparison.OrdinalIgnoreCase) ||
                                                               String.Equals(lockModel.ModelName, "Panic Bar device", StringComparison.OrdinalIgnoreCase) ||
                                                               (lockModel.ModelName != null && lockModel.ModelName.IndexOf("Panic Bar", StringComparison.OrdinalIgnoreCase) >= 0));
                                    }
                                    double scaleFactor = 1.0;
                                    if (isPanicBarLockA && hwCx > 0)
                                    {
                                        scaleFactor = (leafW - 25.0) / hwCx;
                                    }

                                    // Each lock height is drawn at physX2, the lock edge, from
                                    // trained parts when they loaded. Otherwise a 10 × 120 mm
                                    // block is drawn, centred on the height by starting 60 mm
                                    // above it.
                                    for (int li_lock = 0; li_lock < dynamicYs.Count; li_lock++)
                                    {
                                        double yLock = dynamicYs[li_lock];
                                        if (lockDxf != null && lockTr != null && lockTr.PartIndices.Count > 0)
                                        {
                                            double actualPinTopX = cBot;
                                            if (lockTr.HingeOrLockSideLineIndex >= 0 && lockTr.HingeOrLockSideLineIndex < lockDxf.Count)
                                            {
                                                var lLine = lockDxf[lockTr.HingeOrLockSideLineIndex];
                                                actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                            }
                                            DrawTrainedHwGeometry(canvas, lockDxf, lockTr.PartIndices, actualPinTopX, hwH, physX2, doorPartNameLock, yLock, scale, MX, MY, hwBrush, scaleFactor);
                                        }
                                        else
                                        {
                                            DrawRect(canvas, MX(lX), MY(yLock + 60.0), 10.0 * scale, 120.0 * scale, hwBrush, 1.2);
                                        }
                                    }
                                }
                            }
                        }

                        // Draw Handle
                        if (drawHandle)
                        {
                            // The fallback grip direction follows the leaf's own hinge side, so
                            // the stroke always points into the leaf from the lock edge.
                            bool isGripLeft = isLeft;
                            List<HardwareModelDesign> handleModels = new List<HardwareModelDesign>();
                            if (activeHardwareModels != null)
                            {
                                handleModels = activeHardwareModels.FindAll(m => m.Category.Equals("Handle", StringComparison.OrdinalIgnoreCase));
                            }
                            if (handleModels.Count == 0)
                            {
                                handleModels.Add(null);
                            }
                            // Handles go on the single leaf or the active leaf, and on the other
                            // leaf of a pair only when the model's Quantity is at least 2. The
                            // default null entry can therefore only ever draw on the active leaf.
                            foreach (var handleModel in handleModels)
                            {
                                bool isPrimaryHandle = (isSingle || li == activeLeafIndex);
                                bool isInactiveHandle = (!isSingle && li != activeLeafIndex && handleModel != null && handleModel.Quantity >= 2);
                                if (isPrimaryHandle || isInactiveHandle)
                                {
                                    // Handle height follows the lock rule: settings default, else
                                    // the argument, overridden by a matching clearance. The second
                                    // and third positions default to steps of 350 mm.
                                    // GetMultiQtyHardwareHeights then picks the heights for this
                                    // leaf from the quantity, the leaf index and the active index.
                                    HardwareClearanceHeight currentClearance = null;
                                    double defaultHandleHeight = (settings != null && settings.HandleDefaultHeight > 0) ? settings.HandleDefaultHeight : handleHeight;
                                    if (handleModel != null && settings != null && settings.HardwareClearances != null)
                                    {
                                        currentClearance = FindMatchingClearance(settings.HardwareClearances, "Handle", handleModel.Type, handleModel.ModelName);
                                    }
                                    double actualHandleH = defaultHandleHeight;
                                    if (currentClearance != null && currentClearance.Height > 0)
                                    {
                                        actualHandleH = currentClearance.Height;
                                    }

                                    int totalQty = (handleModel != null && handleModel.Quantity > 0) ? handleModel.Quantity : 1;
                                    double hVal = actualHandleH;
                                    double hv2 = (currentClearance != null && currentClearance.TopMaxHeight > 0) ? currentClearance.TopMaxHeight : (hVal + 350.0);
                                    double hv3 = (currentClearance != null && currentClearance.ThirdHeight > 0) ? currentClearance.ThirdHeight : (hv2 + 350.0);
                                    List<double> hardwareHeights = GetMultiQtyHardwareHeights(isSingle, li, activeLeafIndex, totalQty, hVal, hv2, hv3);

                                    List<double> dynamicYs = new List<double>();
                                    foreach (double hv in hardwareHeights) dynamicYs.Add(leafBotY + hv);

                                    // The handle's trained part placement argument comes from its
                                    // DoorPartName through the same quantity rule, 0 unless that
                                    // name carries a count above 1.
                                    HardwarePartTraining paTr = GetActivePartTraining(handleModel);
                                    double doorPartNameHandleLabel = qtyWidthFunc(paTr != null ? paTr.DoorPartName : null);

                                    List<DxfEntity> handleDxf = null;
                                    double hwCx = 15.0, hwW = 300.0, cBot = 0.0, hwH = 0.0;
                                    if (handleModel != null && paTr != null)
                                    {
                                        try
                                        {
                                            handleDxf = GetCachedDxf(handleModel.DwgFilePath);
                                            ComputeHwPartCenter(handleDxf, paTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                        }
                                        catch { }
                                    }

                                    for (int lh = 0; lh < dynamicYs.Count; lh++)
                                    {
                                        double hYVal = dynamicYs[lh];
                                        if (handleDxf != null && paTr != null && paTr.PartIndices.Count > 0)
                                        {
                                            double actualPinTopX = cBot;
                                            if (paTr.HingeOrLockSideLineIndex >= 0 && paTr.HingeOrLockSideLineIndex < handleDxf.Count)
                                            {
                                                var lLine = handleDxf[paTr.HingeOrLockSideLineIndex];
                                                actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                            }
                                            DrawTrainedHwGeometry(canvas, handleDxf, paTr.PartIndices, actualPinTopX, hwH, physX2, doorPartNameHandleLabel, hYVal, scale, MX, MY, hwBrush, 1.0);
                                        }
                                        else
                                        {
                                            // Fallback grip: a 2.5 px horizontal stroke at the
                                            // handle height. It starts 5 mm from the lock edge and
                                            // runs about 50 mm into the leaf. E.g. a left-hinged
                                            // leaf ending at 498 gives a line from 493 to 433.
                                            double gripX = isGripLeft ? (lx + leafW - 15.0) : (lx + 5.0);
                                            double gripLen = 50.0;
                                            double pinCenterX = isGripLeft ? (gripX + 10.0) : gripX;
                                            double pinEnd = isGripLeft ? (gripX - gripLen) : (gripX + 10.0 + gripLen);
                                            DrawLine(canvas, MX(pinCenterX), MY(hYVal), MX(pinEnd), MY(hYVal), hwBrush, 2.5);
                                        }
                                    }
                                }
                            }
                        }

                        // Draw Flush Bolt
                        List<HardwareModelDesign> flModels = new List<HardwareModelDesign>();
                        // Flush bolts are Bolt Hardware models whose Type, with spaces removed,
                        // equals FlushBolt in any case, or whose model name contains Flush.
                        if (activeHardwareModels != null)
                        {
                            flModels = activeHardwareModels.FindAll(m => m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                         (((m.Type != null && m.Type.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                          (m.ModelName != null && m.ModelName.IndexOf("Flush", StringComparison.OrdinalIgnoreCase) >= 0))));
                        }
                        // With no flush-bolt model a null entry stands in, as in the label pass.
                        if (flModels.Count == 0) flModels.Add(null);

                        // Flush bolts are drawn here only when drawFlushBolt is set, and only on
                        // the leaf of a pair that is not active. Single doors and the active leaf
                        // never receive them in this pass.
                        if (drawFlushBolt && !isSingle && li != activeLeafIndex)
                        {
                            foreach (var flModel in flModels)
                            {
                                // Quantity is used as given, so a model with Quantity 0 draws
                                // nothing. The value 2 applies to the null entry that stands in
                                // when there is no flush-bolt model.
                                int flQty = flModel != null ? flModel.Quantity : 2;
                                // Defaults are 200 mm for the bottom bolt and 2100 mm as the top
                                // bolt limit. The last matching flush-bolt clearance overrides
                                // each of its positive fields. Only when there is no such
                                // clearance are positive flushBolt arguments used instead.
                                double boltBotHeight = 200.0;
                                double boltMaxHeight = 2100.0;
                                double boltThirdHeight = 0.0;

                                if (settings != null && settings.HardwareClearances != null)
                                {
                                    var clearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                               ((c.Type != null && c.Type.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                                                c.ModelName != null && c.ModelName.IndexOf("Flush", StringComparison.OrdinalIgnoreCase) >= 0));
                                    if (clearance != null)
                                    {
                                        if (clearance.Height > 0) boltBotHeight = clearance.Height;
                                        if (clearance.TopMaxHeight > 0) boltMaxHeight = clearance.TopMaxHeight;
                                        if (clearance.ThirdHeight > 0) boltThirdHeight = clearance.ThirdHeight;
                                    }
                                    else if (flushBoltBotHeight > 0.0)
                                    {
                                        boltBotHeight = flushBoltBotHeight;
                                        boltMaxHeight = flushBoltMaxHeight > 0.0 ? flushBoltMaxHeight : 2100.0;
                                    }
                                }
                                else if (flushBoltBotHeight > 0.0)
                                {
                                    boltBotHeight = flushBoltBotHeight;
                                    boltMaxHeight = flushBoltMaxHeight > 0.0 ? flushBoltMaxHeight : 2100.0;
                                }

                                // fl_h1 is the bottom bolt. The top bolt goes at boltMaxHeight
                                // only when that is over 1000 mm and below the free height leafH
                                // minus the bottom height; otherwise it goes at the free height,
                                // and never less than 100 mm above the bottom height. E.g. leafH
                                // 2347 and bottom 200: free 2147 exceeds 2100, so the top bolt is
                                // at 2100.
                                double fl_h1 = leafBotY + boltBotHeight;
                                double leafFreeH = leafH - boltBotHeight;
                                double boltH = (boltMaxHeight > 1000.0 && leafFreeH > boltMaxHeight) ? boltMaxHeight : leafFreeH;
                                if (boltH < boltBotHeight + 100.0) boltH = boltBotHeight + 100.0;

                                double fl_h2 = leafBotY + boltH;
                                // A third bolt uses the clearance's ThirdHeight when set, else the
                                // midpoint of the bottom and top heights. E.g. 200 and 2100 give
                                // 1150, added to leafBotY.
                                double fl_h3 = boltThirdHeight > 0.0 ? (leafBotY + boltThirdHeight) : (leafBotY + (boltBotHeight + boltH) / 2.0);

                                HardwarePartTraining fbTr = GetActivePartTraining(flModel);
                                List<DxfEntity> fbDxf = null;
                                double hwCx = 8.0, hwW = 120.0, cBot = 0.0, hwH = 0.0;
                                if (flModel != null && fbTr != null)
                                {
                                    try
                                    {
                                        fbDxf = GetCachedDxf(flModel.DwgFilePath);
                                        ComputeHwPartCenter(fbDxf, fbTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                    }
                                    catch { }
                                }

                                // Trained flush bolts take their X extent from the trained part's
                                // points, or centre ± radius for arcs and circles. The pin X is
                                // the part's right edge, unless the marked side line lies within
                                // 100 mm of either edge, in which case that line's X is used.
                                if (fbDxf != null && fbTr != null && fbTr.PartIndices.Count > 0)
                                {
                                    double partMinX = double.MaxValue, partMaxX = double.MinValue;
                                    foreach (int idx in fbTr.PartIndices)
                                    {
                                        if (idx < 0 || idx >= fbDxf.Count) continue;
                                        var pe = fbDxf[idx];
                                        if (pe.Points != null && pe.Points.Count > 0)
                                        {
                                            foreach (var pt in pe.Points)
                                            {
                                                partMinX = Math.Min(partMinX, pt.X);
                                                partMaxX = Math.Max(partMaxX, pt.X);
                                            }
                                        }
                                        else if (pe.Type == "ARC" || pe.Type == "CIRCLE")
                                        {
                                            partMinX = Math.Min(partMinX, pe.CenterX - pe.Radius);
                                            partMaxX = Math.Max(partMaxX, pe.CenterX + pe.Radius);
                                        }
                                    }
                                    // When no indexed entity gave any X, the extent is set to cBot
                                    // ± 15 mm so the pin X still has a usable value.
                                    if (partMinX == double.MaxValue)
                                    {
                                        partMinX = cBot - 15.0;
                                        partMaxX = cBot + 15.0;
                                    }
                                    double fbPinX = partMaxX;
                                    if (fbTr.HingeOrLockSideLineIndex >= 0 && fbTr.HingeOrLockSideLineIndex < fbDxf.Count)
                                    {
                                        var lLine = fbDxf[fbTr.HingeOrLockSideLineIndex];
                                        double sideLineX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                        if (Math.Abs(sideLineX - partMinX) <= 100.0 || Math.Abs(sideLineX - partMaxX) <= 100.0)
                                            fbPinX = sideLineX;
                                    }
                                    // fbDir is +1 for a left-hinged leaf and −1 otherwise. Up to
                                    // three bolts are placed at physX2 at the heights worked out
                                    // above.
                                    double fbDir = isLeft ? 1.0 : -1.0;
                                    if (flQty >= 1)
                                        DrawTrainedHwGeometry(canvas, fbDxf, fbTr.PartIndices, fbPinX, hwH, physX2, fbDir, fl_h1, scale, MX, MY, hwBrush, 1.0);
                                    if (flQty >= 2)
                                        DrawTrainedHwGeometry(canvas, fbDxf, fbTr.PartIndices, fbPinX, hwH, physX2, fbDir, fl_h2, scale, MX, MY, hwBrush, 1.0);
                                    if (flQty >= 3)
                                        DrawTrainedHwGeometry(canvas, fbDxf, fbTr.PartIndices, fbPinX, hwH, physX2, fbDir, fl_h3, scale, MX, MY, hwBrush, 1.0);
                                }
                                else
                                {
                                    // Fallback bolts are 8 × 120 mm strips near the leaf's lock
                                    // edge: 10 mm in from the right edge of a left-hinged leaf, or
                                    // 2 mm in from the left edge otherwise, each centred on its
                                    // height.
                                    double fbX = isLeft ? (lx + leafW - 10.0) : (lx + 2.0);
                                    if (flQty >= 1)
                                        DrawRect(canvas, MX(fbX), MY(fl_h1 + 60.0), 8.0 * scale, 120.0 * scale, hwBrush, 1.0);
                                    if (flQty >= 2)
                                        DrawRect(canvas, MX(fbX), MY(fl_h2 + 60.0), 8.0 * scale, 120.0 * scale, hwBrush, 1.0);
                                    if (flQty >= 3)
                                        DrawRect(canvas, MX(fbX), MY(fl_h3 + 60.0), 8.0 * scale, 120.0 * scale, hwBrush, 1.0);
                                }
                            }
                        }

                        // Draw Tower Bolt
                        List<HardwareModelDesign> tbModels = new List<HardwareModelDesign>();
                        if (activeHardwareModels != null)
                        {
                            // Tower bolts are Bolt Hardware models whose Type, with spaces
                            // removed, equals TowerBolt, or whose model name contains Tower.
                            tbModels = activeHardwareModels.FindAll(m => m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                         ((m.Type != null && m.Type.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                          (m.ModelName != null && m.ModelName.IndexOf("Tower", StringComparison.OrdinalIgnoreCase) >= 0)));
                        }
                        // Tower bolts follow the handle rule: the single or active leaf always,
                        // and the other leaf only when Quantity is at least 2. The clearance used
                        // is the last tower-bolt entry in the list.
                        foreach (var tbModel in tbModels)
                        {
                            bool isPrimaryTb = isSingle || li == activeLeafIndex;
                            bool isInactiveTb = !isSingle && li != activeLeafIndex && tbModel != null && tbModel.Quantity >= 2;
                            if (tbModel != null && (isPrimaryTb || isInactiveTb))
                            {
                                HardwareClearanceHeight tbClearance = null;
                                if (settings != null && settings.HardwareClearances != null)
                                {
                                    tbClearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                            (c.ModelName != null && c.ModelName.IndexOf("Tower", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                             (c.Type != null && c.Type.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase))));
                                }
                                // Heights default to 100 mm, then 150 mm steps. A height over 1000
                                // mm is measured up from the leaf bottom, and a smaller one down
                                // from the leaf top. E.g. 100 puts the bolt 100 mm below topLeafY,
                                // while 2000 puts it at leafBotY + 2000.
                                int tbQty = (tbModel != null && tbModel.Quantity > 0) ? tbModel.Quantity : 1;
                                double tbHeight = (tbClearance != null && tbClearance.Height > 0) ? tbClearance.Height : 100.0;
                                double tbHeight2 = (tbClearance != null && tbClearance.TopMaxHeight > 0) ? tbClearance.TopMaxHeight : (tbHeight + 150.0);
                                double tbHeight3 = (tbClearance != null && tbClearance.ThirdHeight > 0) ? tbClearance.ThirdHeight : (tbHeight2 + 150.0);
                                List<double> tbHeights = GetMultiQtyHardwareHeights(isSingle, li, activeLeafIndex, tbQty, tbHeight, tbHeight2, tbHeight3);
                                List<double> tbYs = new List<double>();
                                foreach (double th in tbHeights)
                                {
                                    tbYs.Add(th > 1000.0 ? leafBotY + th : topLeafY - th);
                                }

                                HardwarePartTraining tbTr = GetActivePartTraining(tbModel);
                                // tbDir is the mirror of the flush-bolt direction: −1 for a
                                // left-hinged leaf and +1 otherwise.
                                double tbDir = isLeft ? -1.0 : 1.0;
                                List<DxfEntity> tbDxf = null;
                                double hwCx = 20.0, hwW = 150.0, cBot = 0.0, hwH = 0.0;
                                // Trained geometry is tried whenever a part training exists for
                                // the model. Without it, the fallback is a 15 × 120 mm strip
                                // placed 25 mm in from the right edge or 10 mm in from the left.
                                if (tbTr != null)
                                {
                                    try
                                    {
                                        tbDxf = GetCachedDxf(tbModel.DwgFilePath);
                                        ComputeHwPartCenter(tbDxf, tbTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                    }
                                    catch { }
                                }

                                for (int ti = 0; ti < tbYs.Count; ti++)
                                {
                                    double tbY = tbYs[ti];
                                    if (tbDxf != null && tbTr != null && tbTr.PartIndices.Count > 0)
                                    {
                                        double actualPinTopX = cBot;
                                        if (tbTr.HingeOrLockSideLineIndex >= 0 && tbTr.HingeOrLockSideLineIndex < tbDxf.Count)
                                        {
                                            var lLine = tbDxf[tbTr.HingeOrLockSideLineIndex];
                                            actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                        }
                                        DrawTrainedHwGeometry(canvas, tbDxf, tbTr.PartIndices, actualPinTopX, hwH, physX2, tbDir, tbY, scale, MX, MY, hwBrush, 1.0);
                                    }
                                    else
                                    {
                                        double tbX = isLeft ? (lx + leafW - 25.0) : (lx + 10.0);
                                        DrawRect(canvas, MX(tbX), MY(tbY + 60.0), 15.0 * scale, 120.0 * scale, hwBrush, 1.0);
                                    }
                                }
                            }
                        }

                        // Draw Pad Bolt
                        List<HardwareModelDesign> pbModels = new List<HardwareModelDesign>();
                        if (activeHardwareModels != null)
                        {
                            // Pad bolts are Bolt Hardware models whose Type, with spaces removed,
                            // is PadBolt, or whose model name contains Pad in any case. They are
                            // drawn only on the single leaf or the active leaf.
                            pbModels = activeHardwareModels.FindAll(m => m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                         ((m.Type != null && m.Type.Replace(" ", "").Equals("PadBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                          (m.ModelName != null && m.ModelName.IndexOf("Pad", StringComparison.OrdinalIgnoreCase) >= 0)));
                        }
                        bool isPrimaryPb = isSingle || li == activeLeafIndex;
                        if (isPrimaryPb)
                        {
                            foreach (var pbModel in pbModels)
                            {
                                HardwareClearanceHeight pbClearance = null;
                                if (settings != null && settings.HardwareClearances != null)
                                {
                                    pbClearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                            ((c.Type != null && c.Type.Replace(" ", "").Equals("PadBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                                             (c.ModelName != null && c.ModelName.IndexOf("Pad", StringComparison.OrdinalIgnoreCase) >= 0)));
                                }
                                // Pad bolt heights start at the lock default height, 1000 mm
                                // without settings, not at the lockHeight argument, with 350 mm
                                // steps. The clearance's positive Height, TopMaxHeight and
                                // ThirdHeight override each step.
                                int pbQty = (pbModel != null && pbModel.Quantity > 0) ? pbModel.Quantity : 1;
                                List<double> pbYs = new List<double>();
                                double defaultLockHeight = (settings != null && settings.LockDefaultHeight > 0) ? settings.LockDefaultHeight : 1000.0;
                                double pbBot = (pbClearance != null && pbClearance.Height > 0) ? pbClearance.Height : defaultLockHeight;
                                double pbTop = (pbClearance != null && pbClearance.TopMaxHeight > 0) ? pbClearance.TopMaxHeight : (pbBot + 350.0);
                                double pbThird = (pbClearance != null && pbClearance.ThirdHeight > 0) ? pbClearance.ThirdHeight : (pbTop + 350.0);
                                // GetMultiQtyHardwareHeights is given the single-leaf arguments
                                // here, so the heights it returns do not depend on which leaf of a
                                // pair this is.
                                List<double> pbHeights = GetMultiQtyHardwareHeights(true, 0, 0, pbQty, pbBot, pbTop, pbThird);
                                foreach (double ph in pbHeights)
                                {
                                    pbYs.Add(leafBotY + ph);
                                }

                                HardwarePartTraining pbTr = GetActivePartTraining(pbModel);
                                double pbDir = isLeft ? -1.0 : 1.0;
                                List<DxfEntity> pbDxf = null;
                                double hwCx = 25.0, hwW = 100.0, cBot = 0.0, hwH = 0.0;
                                if (pbTr != null)
                                {
                                    try
                                    {
                                        pbDxf = GetCachedDxf(pbModel.DwgFilePath);
                                        ComputeHwPartCenter(pbDxf, pbTr.PartIndices, out cBot, out hwH, out hwCx, out hwW);
                                    }
                                    catch { }
                                }

                                for (int pi = 0; pi < pbYs.Count; pi++)
                                {
                                    double pbY = pbYs[pi];
                                    if (pbDxf != null && pbTr != null && pbTr.PartIndices.Count > 0)
                                    {
                                        double actualPinTopX = cBot;
                                        if (pbTr.HingeOrLockSideLineIndex >= 0 && pbTr.HingeOrLockSideLineIndex < pbDxf.Count)
                                        {
                                            var lLine = pbDxf[pbTr.HingeOrLockSideLineIndex];
                                            actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                        }
                                        DrawTrainedHwGeometry(canvas, pbDxf, pbTr.PartIndices, actualPinTopX, hwH, physX2, pbDir, pbY, scale, MX, MY, hwBrush, 1.0);
                                    }
                                    else
                                    {
                                        // The fallback pad bolt is a 20 × 80 mm block centred on
                                        // its height, 30 mm in from the right edge of a
                                        // left-hinged leaf or 10 mm in from the left edge
                                        // otherwise.
                                        double pbX = isLeft ? (lx + leafW - 30.0) : (lx + 10.0);
                                        DrawRect(canvas, MX(pbX), MY(pbY + 40.0), 20.0 * scale, 80.0 * scale, hwBrush, 1.0);
                                    }
                                }
                            }
                        }

                        // Draw Door Closer
                        if (drawCloser)
                        {
                            // With no Door Closer models, one null entry draws a default closer.
                            // The active or single leaf always gets one, and the other leaf of a
                            // pair only when Quantity is at least 2.
                            List<HardwareModelDesign> closerModels = new List<HardwareModelDesign>();
                            if (activeHardwareModels != null)
                            {
                                closerModels = activeHardwareModels.FindAll(m => m.Category.Equals("Door Closer", StringComparison.OrdinalIgnoreCase));
                            }
                            if (closerModels.Count == 0)
                            {
                                closerModels.Add(null);
                            }
                            foreach (var closerModel in closerModels)
                            {
                                bool isPrimaryCloser = isSingle || li == activeLeafIndex;
                                bool isInactiveCloser = !isSingle && li != activeLeafIndex && closerModel != null && closerModel.Quantity >= 2;
                                if (isPrimaryCloser || isInactiveCloser)
                                {
                                    double closerH = 30.0;
                                    HardwareClearanceHeight closerClearance = null;
                                    if (closerModel != null && settings != null && settings.HardwareClearances != null)
                                    {
                                        // Closer clearance: the last entry whose model name
                                        // matches, else the last Door Closer entry of any name. No
                                        // clearance is looked up for the default null model.
                                        closerClearance = settings.HardwareClearances.FindLast(c => string.Equals(c.Category, "Door Closer", StringComparison.OrdinalIgnoreCase) &&
                                                                                                    string.Equals(c.ModelName, closerModel.ModelName, StringComparison.OrdinalIgnoreCase));
                                        if (closerClearance == null)
                                        {
                                            closerClearance = settings.HardwareClearances.FindLast(c => string.Equals(c.Category, "Door Closer", StringComparison.OrdinalIgnoreCase));
                                        }
                                    }
                                    // Surface-mounted or concealed closers, recognised by type or
                                    // model name, default to 100 mm below the leaf top instead of
                                    // 50 mm.
                                    bool isSurfaceOrConcealed = closerModel != null &&
                                                                (string.Equals(closerModel.Type, "Surface Mounted", StringComparison.OrdinalIgnoreCase) ||
                                                                 string.Equals(closerModel.Type, "Concealed", StringComparison.OrdinalIgnoreCase) ||
                                                                 (closerModel.ModelName != null && (closerModel.ModelName.IndexOf("Surface", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                                    closerModel.ModelName.IndexOf("Concealed", StringComparison.OrdinalIgnoreCase) >= 0)));
                                    int closerQty = (closerModel != null && closerModel.Quantity > 0) ? closerModel.Quantity : 1;
                                    // A height of 0 means none is set. closerCanvasY then places
                                    // the closer that far below the leaf top instead of measuring
                                    // up from the bottom. The second and third heights fall back
                                    // to the one before them. E.g. no clearance, leaf 10 to 2357,
                                    // surface mounted: Y = 10 + 2347 − 100 = 2257.
                                    double cH1 = closerClearance != null ? closerClearance.Height : 0.0;
                                    double cH2 = (closerClearance != null && closerClearance.TopMaxHeight > 0) ? closerClearance.TopMaxHeight : (cH1 > 0.0 ? cH1 : 0.0);
                                    double cH3 = (closerClearance != null && closerClearance.ThirdHeight > 0) ? closerClearance.ThirdHeight : (cH2 > 0.0 ? cH2 : cH1);
                                    Func<double, double> closerCanvasY = h => h > 0.0 ? leafBotY + h : leafBotY + leafH - (isSurfaceOrConcealed ? 100.0 : 50.0);
                                    List<double> closerHeights = GetMultiQtyHardwareHeights(isSingle, li, activeLeafIndex, closerQty, cH1, cH2, cH3);
                                    List<double> closerYs = new List<double>();
                                    foreach (double ch in closerHeights)
                                    {
                                        closerYs.Add(closerCanvasY(ch));
                                    }

                                    HardwarePartTraining clTr = GetActivePartTraining(closerModel);
                                    // closerDir is the width term of the trained part's
                                    // DoorPartName, so it is 0 unless that name carries a count
                                    // above 1. ComputeHwPartCenter writes its width outputs into
                                    // closerLen and closerH, replacing the 160 mm and 30 mm
                                    // defaults.
                                    double closerDir = qtyWidthFunc(clTr != null ? clTr.DoorPartName : null);
                                    List<DxfEntity> closerDxf = null;
                                    double closerLen = 160.0, cBot = 0.0, hwH = 0.0;
                                    if (closerModel != null && clTr != null)
                                    {
                                        try
                                        {
                                            closerDxf = GetCachedDxf(closerModel.DwgFilePath);
                                            ComputeHwPartCenter(closerDxf, clTr.PartIndices, out cBot, out hwH, out closerLen, out closerH);
                                        }
                                        catch { }
                                    }

                                    for (int ci = 0; ci < closerYs.Count; ci++)
                                    {
                                        double closerY = closerYs[ci];
                                        if (closerDxf != null && clTr != null && clTr.PartIndices.Count > 0)
                                        {
                                            double actualPinTopX = cBot;
                                            if (clTr.HingeOrLockSideLineIndex >= 0 && clTr.HingeOrLockSideLineIndex < closerDxf.Count)
                                            {
                                                var lLine = closerDxf[clTr.HingeOrLockSideLineIndex];
                                                actualPinTopX = (lLine.Points != null && lLine.Points.Count > 0) ? lLine.Points[0].X : lLine.CenterX;
                                            }
                                            DrawTrainedHwGeometry(canvas, closerDxf, clTr.PartIndices, actualPinTopX, hwH, physX1, closerDir, closerY, scale, MX, MY, hwBrush, 1.0);
                                        }
                                        else
                                        {
                                            // The fallback closer body is 160 mm long and closerH
                                            // tall, starting 20 mm inside the hinge edge, so it
                                            // always lies on the hinge side of the leaf.
                                            double closerX = isLeft ? (lx + 20.0) : (lx + leafW - 20.0 - 160.0);
                                            DrawRect(canvas, MX(closerX), MY(closerY + closerH / 2.0), 160.0 * scale, closerH * scale, hwBrush, 1.0);
                                        }

                                        // The label anchor is physX1 shifted by closerDir times
                                        // half the closer length plus 20 mm. With closerDir 0 the
                                        // anchor is the hinge edge itself.
                                        double closerCenterX = physX1 + closerDir * (closerLen / 2.0 + 20.0);
                                        string closerName = (closerModel != null ? closerModel.ModelName : null) ?? "Door Closer";
                                        // A closer within 300 mm of the opening top gets a leader
                                        // up above the drawing. One within 300 mm of the floor
                                        // gets a leader down below it. Any other leads sideways to
                                        // 65 px beyond the hinge-side frame edge. Stacked labels
                                        // step 16 px for each closer dimension already drawn on
                                        // this leaf.
                                        if (HardwaresName)
                                        {
                                            if ((soHeight - closerY) <= 300.0)
                                            {
                                                double tY = MY(soHeight) - 55.0 - (hwLabelCount * 16.0);
                                                DrawDimensionArrow(canvas, MX(closerCenterX), MY(closerY), 0, 1, hwBrush, 5.0, 1.8);
                                                DrawLine(canvas, MX(closerCenterX), MY(closerY), MX(closerCenterX), tY, dimBrush, 0.8);
                                                double txtRight = isLeft ? -1.0 : 1.0;
                                                DrawLine(canvas, MX(closerCenterX), tY, MX(closerCenterX) + txtRight * 20.0, tY, dimBrush, 0.8);
                                                AddCadText(canvas, $"{closerName}\nH-{(closerY - leafBotY):F0}", MX(closerCenterX) + txtRight * 10.0, tY - 12.0, hwBrush, 7.0, true);
                                            }
                                            else if (closerY <= 300.0)
                                            {
                                                double tY = MY(0) + 50.0 + (hwLabelCount * 16.0);
                                                DrawDimensionArrow(canvas, MX(closerCenterX), MY(closerY), 0, -1, hwBrush, 5.0, 1.8);
                                                DrawLine(canvas, MX(closerCenterX), MY(closerY), MX(closerCenterX), tY, dimBrush, 0.8);
                                                AddCadText(canvas, $"{closerName}\nH-{(closerY - leafBotY):F0}", MX(closerCenterX), tY + 5, hwBrush, 7.0, true);
                                            }
                                            else
                                            {
                                                double leaderEndX = isLeft ? MX(0) - 65.0 : MX(soWidth) + 65.0;
                                                double dirX = isLeft ? -1.0 : 1.0;
                                                DrawDimensionArrow(canvas, MX(closerCenterX), MY(closerY), dirX, 0, hwBrush, 5.0, 1.8);
                                                DrawLine(canvas, MX(closerCenterX), MY(closerY), leaderEndX, MY(closerY), dimBrush, 0.8);
                                                AddCadText(canvas, $"{closerName}\nH-{(closerY - leafBotY):F0}", leaderEndX, MY(closerY), hwBrush, 7.0, true);
                                            }
                                        }
                                        // Each closer's height dimension sits 40 mm outside the
                                        // leaf plus 18 mm for each one before it, and then
                                        // hwLabelCount advances. The name label above reads the
                                        // count before this step, so a closer's label and its
                                        // dimension share one step.
                                        if (HardwaresDim)
                                        {
                                            double closerDimX = isLeft ? (lx - 40.0 - hwLabelCount * 18.0) : (lx + leafW + 40.0 + hwLabelCount * 18.0);
                                            hwLabelCount++;
                                            DrawVDim(canvas, MY(leafBotY), MY(closerY), MX(closerDimX), $"{(closerY - leafBotY):F0}", dimBrush, dimTextBrush);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Collect all hardware structural elements into global canvas list to accumulate vertical gaps
                var globalCanvasHws = new List<CanvasHwDimItem>();
                // activeBaseX is the lock edge of the active leaf: the right edge of leaf 0 when
                // it is active, else the left edge of leaf 1. For a single leaf it is the right
                // edge under L handing and the left edge otherwise.
                double activeBaseX = isSingle
                    ? (handing.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? (leafXStarts[0] + leafWidths[0]) : leafXStarts[0])
                    : (activeLeafIndex == 0 ? (leafXStarts[0] + leafWidths[0]) : (leafWidths.Count > 1 ? leafXStarts[1] : leafXStarts[0]));
                // leftLineX and rightLineX sit 15 mm inside the meeting edges of leaf 0 and leaf
                // 1. dimLineX is the active one and inactiveLineX the other. With a single leaf
                // both equal leftLineX, 15 mm inside its lock edge: the right edge under L
                // handing and the left edge otherwise.
                double leftLineX = (isSingle && !handing.StartsWith("L", StringComparison.OrdinalIgnoreCase)) ? leafXStarts[0] + 15.0 : leafXStarts[0] + leafWidths[0] - 15.0;
                double rightLineX = leafWidths.Count > 1 ? leafXStarts[1] + 15.0 : leftLineX;
                double dimLineX = activeLeafIndex == 0 ? leftLineX : rightLineX;
                double inactiveLineX = activeLeafIndex == 0 ? rightLineX : leftLineX;

                // 1. Locks
                if (drawLock && !isFrameOnly)
                {
                    // Lock heights are worked out again with the same rule as the drawing pass and
                    // added as label items at dimLineX. Height keeps the value above the leaf
                    // bottom, while TargetY is the absolute height used for sorting and placement.
                    List<HardwareModelDesign> lockModels = new List<HardwareModelDesign>();
                    if (activeHardwareModels != null)
                    {
                        lockModels = activeHardwareModels.FindAll(m => m.Category.Equals("Lock", StringComparison.OrdinalIgnoreCase));
                    }
                    if (lockModels.Count == 0)
                    {
                        lockModels.Add(null);
                    }
                    foreach (var lockModel in lockModels)
                    {
                        HardwareClearanceHeight currentClearance = null;
                        double defaultLockHeight = (settings != null && settings.LockDefaultHeight > 0) ? settings.LockDefaultHeight : lockHeight;
                        if (lockModel != null && settings != null && settings.HardwareClearances != null)
                        {
                            currentClearance = FindMatchingClearance(settings.HardwareClearances, "Lock", lockModel.Type, lockModel.ModelName);
                        }
                        double actualLockH = defaultLockHeight;
                        if (currentClearance != null && currentClearance.Height > 0)
                        {
                            actualLockH = currentClearance.Height;
                        }

                        int qty = (lockModel != null && lockModel.Quantity > 0) ? lockModel.Quantity : 1;
                        double lActH = actualLockH;
                        double lAct2 = (currentClearance != null && currentClearance.TopMaxHeight > 0) ? currentClearance.TopMaxHeight : (lActH + 350.0);
                        double lAct3 = (currentClearance != null && currentClearance.ThirdHeight > 0) ? currentClearance.ThirdHeight : (lAct2 + 350.0);
                        List<double> lockYs = new List<double> { lActH };
                        if (qty >= 2) lockYs.Add(lAct2);
                        if (qty >= 3) lockYs.Add(lAct3);

                        string lockName = (lockModel != null ? lockModel.ModelName : null) ?? "Lock";
                        foreach (double ly in lockYs)
                        {
                            double targetY = leafBotY + ly;
                            globalCanvasHws.Add(new CanvasHwDimItem
                            {
                                Category = "Lock",
                                ModelName = lockName,
                                Height = ly,
                                TargetY = targetY,
                                PhysicalX1 = dimLineX,
                                PhysicalX2 = dimLineX
                            });
                        }
                    }
                }

                // 1b. PadBolts
                List<HardwareModelDesign> padBoltModelsGlobal = new List<HardwareModelDesign>();
                if (activeHardwareModels != null && !isFrameOnly)
                {
                    // The pad bolt label items use the same height rule as the pad bolt drawing
                    // pass and the same dimension line as the locks. They are added whatever the
                    // leaf type, one item per height.
                    padBoltModelsGlobal = activeHardwareModels.FindAll(m => (m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) && (
                                                                             (m.Type != null && m.Type.Replace(" ", "").Equals("PadBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                             (m.ModelName != null && (m.ModelName.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                                        m.ModelName.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                                        m.ModelName.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0)))));
                }
                foreach (var pbGlobal in padBoltModelsGlobal)
                {
                    HardwareClearanceHeight pbClearance = null;
                    if (settings != null && settings.HardwareClearances != null)
                    {
                        pbClearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                (c.ModelName != null && (c.ModelName.IndexOf("padbolt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                                          c.ModelName.IndexOf("pad bolt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                                          c.ModelName.IndexOf("pad", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                                                                 (c.Type != null && c.Type.Replace(" ", "").Equals("PadBolt", StringComparison.OrdinalIgnoreCase))));
                    }
                    int pbQtyGlobal = (pbGlobal != null && pbGlobal.Quantity > 0) ? pbGlobal.Quantity : 1;
                    double defaultLockHeight = (settings != null && settings.LockDefaultHeight > 0) ? settings.LockDefaultHeight : 1000.0;
                    double pbBot = (pbClearance != null && pbClearance.Height > 0) ? pbClearance.Height : defaultLockHeight;
                    double pbTop = (pbClearance != null && pbClearance.TopMaxHeight > 0) ? pbClearance.TopMaxHeight : (pbBot + 350.0);
                    double pbThird = (pbClearance != null && pbClearance.ThirdHeight > 0) ? pbClearance.ThirdHeight : (pbTop + 350.0);

                    List<double> pbHeights = GetMultiQtyHardwareHeights(true, 0, 0, pbQtyGlobal, pbBot, pbTop, pbThird);
                    string pbName = (pbGlobal != null ? pbGlobal.ModelName : null) ?? "Pad Bolt";
                    foreach (double ph in pbHeights)
                    {
                        double targetY = leafBotY + ph;
                        globalCanvasHws.Add(new CanvasHwDimItem
                        {
                            Category = "PadBolt",
                            ModelName = pbName,
                            Height = ph,
                            TargetY = targetY,
                            PhysicalX1 = dimLineX,
                            PhysicalX2 = dimLineX
                        });
                    }
                }

                // 1c. Handles
                if (drawHandle && !isFrameOnly)
                {
                    List<HardwareModelDesign> handleModels = new List<HardwareModelDesign>();
                    if (activeHardwareModels != null)
                    {
                        handleModels = activeHardwareModels.FindAll(m => m.Category.Equals("Handle", StringComparison.OrdinalIgnoreCase));
                    }
                    if (handleModels.Count == 0)
                    {
                        handleModels.Add(null);
                    }
                    foreach (var handleModel in handleModels)
                    {
                        HardwareClearanceHeight currentClearance = null;
                        double defaultHandleHeight = (settings != null && settings.HandleDefaultHeight > 0) ? settings.HandleDefaultHeight : handleHeight;
                        if (handleModel != null && settings != null && settings.HardwareClearances != null)
                        {
                            currentClearance = FindMatchingClearance(settings.HardwareClearances, "Handle", handleModel.Type, handleModel.ModelName);
                        }
                        double actualHandleH = defaultHandleHeight;
                        if (currentClearance != null && currentClearance.Height > 0)
                        {
                            actualHandleH = currentClearance.Height;
                        }

                        int qty = (handleModel != null && handleModel.Quantity > 0) ? handleModel.Quantity : 1;
                        double hActH = actualHandleH;
                        double hAct2 = (currentClearance != null && currentClearance.TopMaxHeight > 0) ? currentClearance.TopMaxHeight : (hActH + 350.0);
                        double hAct3 = (currentClearance != null && currentClearance.ThirdHeight > 0) ? currentClearance.ThirdHeight : (hAct2 + 350.0);

                        string handleLabel = (handleModel != null ? handleModel.ModelName : null) ?? "Handle";
                        // Handle items are built per leaf, skipping the leaf that is not active
                        // when quantity is below 2. A handle whose Height is within 0.01 mm of an
                        // item already collected, a lock included, widens that item's X span
                        // instead of adding a new item. One label then serves both leaves, or both
                        // the lock and the handle.
                        for (int li = 0; li < (isSingle ? 1 : 2); li++)
                        {
                            if (!isSingle && li != activeLeafIndex && qty < 2)
                            {
                                continue;
                            }
                            List<double> hYs = GetMultiQtyHardwareHeights(isSingle, li, activeLeafIndex, qty, hActH, hAct2, hAct3);
                            double hX = (li == 0) ? leftLineX : rightLineX;
                            foreach (double h in hYs)
                            {
                                double hVal = h;
                                double hY = leafBotY + hVal;
                                var existing = globalCanvasHws.Find(item => Math.Abs(item.Height - hVal) < 0.01);
                                if (existing != null)
                                {
                                    existing.PhysicalX1 = Math.Min(existing.PhysicalX1, hX);
                                    existing.PhysicalX2 = Math.Max(existing.PhysicalX2, hX);
                                }
                                else
                                {
                                    globalCanvasHws.Add(new CanvasHwDimItem
                                    {
                                        Category = "Handle",
                                        ModelName = handleLabel,
                                        Height = hVal,
                                        TargetY = hY,
                                        PhysicalX1 = hX,
                                        PhysicalX2 = hX
                                    });
                                }
                            }
                        }
                    }
                }

                // Sort global list by vertical height and assign cumulative label line depths
                int maxLocks = globalCanvasHws.FindAll(item => item.Category == "Lock").Count;
                // Each category draws its column index from its own counter: locks count up from
                // 0, and pad bolts continue from the lock total. Handles add their own count to
                // whatever lockCount is at that moment.
                int lockCount = maxLocks;
                int handleCount = 0;
                int lockIndex = 0;

                // horzLeadSign is +1 when the active leaf is on the left (L-handed single, or
                // active index 0) and −1 otherwise. Dimension columns start 70 mm past activeBaseX
                // on that side and step 22 mm per index.
                double horzLeadSign = (isSingle ? (handing.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? 1.0 : -1.0) : (activeLeafIndex == 0 ? 1.0 : -1.0));
                double globalBaseX = activeBaseX + horzLeadSign * 70.0;

                // Items are sorted from bottom to top, then each label height is pushed up to at
                // least 120 mm above the previous label. E.g. targets 1000, 1050 and 1350 get
                // labels at 1000, 1120 and 1350.
                globalCanvasHws.Sort((a, b) => a.TargetY.CompareTo(b.TargetY));

                double lastOccupiedY = double.MinValue;
                for (int i = 0; i < globalCanvasHws.Count; i++)
                {
                    double colY = globalCanvasHws[i].TargetY;
                    if (colY < lastOccupiedY + 120.0)
                    {
                        colY = lastOccupiedY + 120.0;
                    }
                    globalCanvasHws[i].LabelY = colY;
                    lastOccupiedY = colY;
                }

                foreach (var canvasHw in globalCanvasHws)
                {
                    int index = 0;
                    if (canvasHw.Category == "Lock")
                    {
                        index = lockIndex++;
                    }
                    else if (canvasHw.Category == "PadBolt")
                    {
                        index = lockCount++;
                    }
                    else if (canvasHw.Category == "Handle")
                    {
                        index = lockCount + (handleCount++);
                    }
                    double physicalLineX = globalBaseX + horzLeadSign * (index * 22.0);

                    // Local leader dimension
                    if (HardwaresDim)
                    {
                        // Each item's height above the leaf bottom is dimensioned on its own
                        // column, so items at different indexes never share a dimension line.
                        DrawVDim(canvas, MY(leafBotY), MY(canvasHw.TargetY), MX(physicalLineX), $"{canvasHw.Height:F0}", dimBrush, dimTextBrush);
                    }
                    if (HardwaresName)
                    {
                        // Labels attach at the centre of the item's X span, which is two leaves
                        // apart when a handle item was merged across both.
                        double physCenter = (canvasHw.PhysicalX1 + canvasHw.PhysicalX2) / 2.0;

                        // Items within 300 mm of the opening top lead up above the drawing, and
                        // items within 300 mm of the floor lead down below it, stacking 16 px per
                        // index. All others lead sideways to a point 200 mm beyond the opening on
                        // the lead side.
                        if ((soHeight - canvasHw.TargetY) <= 300.0)
                        {
                            double tY = MY(soHeight) - 55.0 - (index * 16.0);
                            DrawDimensionArrow(canvas, MX(physCenter), MY(canvasHw.TargetY), 0, 1, hwBrush, 5.0, 1.8);
                            DrawLine(canvas, MX(physCenter), MY(canvasHw.TargetY), MX(physCenter), tY, dimBrush, 0.8);
                            DrawLine(canvas, MX(physCenter), tY, MX(physCenter) + horzLeadSign * 18.0, tY, dimBrush, 0.8);
                            AddCadText(canvas, $"{canvasHw.ModelName}\nH-{canvasHw.Height:F0}", MX(physCenter) + horzLeadSign * 9.0, tY - 12.0, hwBrush, 7.0, true);
                        }
                        else if (canvasHw.TargetY <= 300.0)
                        {
                            double tY = MY(0) + 50.0 + (index * 16.0);
                            DrawDimensionArrow(canvas, MX(physCenter), MY(canvasHw.TargetY), 0, -1, hwBrush, 5.0, 1.8);
                            DrawLine(canvas, MX(physCenter), MY(canvasHw.TargetY), MX(physCenter), tY, dimBrush, 0.8);
                            AddCadText(canvas, $"{canvasHw.ModelName}\nH-{canvasHw.Height:F0}", MX(physCenter), tY + 5, hwBrush, 7.0, true);
                        }
                        else
                        {
                            bool isRightLead = horzLeadSign > 0;
                            double leaderStartX = isRightLead ? MX(soWidth + 200.0) : MX(-200.0);
                            double leaderEndX = isRightLead ? MX(canvasHw.PhysicalX2) : MX(canvasHw.PhysicalX1);
                            double dirX = isRightLead ? -1.0 : 1.0;
                            DrawDimensionArrow(canvas, leaderEndX, MY(canvasHw.TargetY), dirX, 0, hwBrush, 5.0, 1.8);
                            double horizHubX = isRightLead ? MX(canvasHw.PhysicalX1) : MX(canvasHw.PhysicalX2);
                            DrawLine(canvas, horizHubX, MY(canvasHw.TargetY), leaderStartX, MY(canvasHw.TargetY), dimBrush, 0.8);

                            // When a label was pushed up, a vertical jog joins the leader at
                            // TargetY to the label at LabelY + 35. Text starts 4 px right of the
                            // end tick on the right side, or 35 px left of it on the left side.
                            if (Math.Abs(canvasHw.LabelY - canvasHw.TargetY) > 1.0)
                            {
                                DrawLine(canvas, leaderStartX, MY(canvasHw.TargetY), leaderStartX, MY(canvasHw.LabelY + 35.0), dimBrush, 0.8);
                            }

                            double horzEndX = leaderStartX + (isRightLead ? 12.0 : -12.0);
                            DrawLine(canvas, leaderStartX, MY(canvasHw.LabelY + 35.0), horzEndX, MY(canvasHw.LabelY + 35.0), dimBrush, 0.8);

                            if (isRightLead)
                            {
                                AddCadText(canvas, $"{canvasHw.ModelName}\nH-{canvasHw.Height:F0}", horzEndX + 4, MY(canvasHw.LabelY + 35.0), hwBrush, 7.0, false);
                            }
                            else
                            {
                                AddCadText(canvas, $"{canvasHw.ModelName}\nH-{canvasHw.Height:F0}", horzEndX - 35, MY(canvasHw.LabelY + 35.0), hwBrush, 7.0, true);
                            }
                        }
                    }
                }

                // 2. TowerBolts
                List<HardwareModelDesign> towerBoltModelsGlobal = new List<HardwareModelDesign>();
                if (activeHardwareModels != null && !isFrameOnly)
                {
                    towerBoltModelsGlobal = activeHardwareModels.FindAll(m => (m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) && (
                                                                                 (m.Type != null && m.Type.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                                 (m.ModelName != null && m.ModelName.IndexOf("Tower", StringComparison.OrdinalIgnoreCase) >= 0))));
                }

                // Tower bolts are collected separately as top-referenced items. A height over 1000
                // mm becomes a distance from the leaf top as leafH − h (e.g. 2000 with leafH 2347
                // gives 347), and a smaller one is used as it is. TargetY lies that far below
                // topLeafY, and items at the same distance from both leaves merge.
                var tempTopHws = new List<CanvasHwDimItem>();
                foreach (var tbModel in towerBoltModelsGlobal)
                {
                    HardwareClearanceHeight tbClearance = null;
                    if (settings != null && settings.HardwareClearances != null)
                    {
                        tbClearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                (c.ModelName != null && c.ModelName.IndexOf("Tower", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                                                 (c.Type != null && c.Type.Replace(" ", "").Equals("TowerBolt", StringComparison.OrdinalIgnoreCase))));
                    }
                    int tbQty = (tbModel != null && tbModel.Quantity > 0) ? tbModel.Quantity : 1;
                    double tbHeight = (tbClearance != null && tbClearance.Height > 0) ? tbClearance.Height : 100.0;
                    double tbHeight2 = (tbClearance != null && tbClearance.TopMaxHeight > 0) ? tbClearance.TopMaxHeight : (tbHeight + 150.0);
                    double tbHeight3 = (tbClearance != null && tbClearance.ThirdHeight > 0) ? tbClearance.ThirdHeight : (tbHeight2 + 150.0);

                    string tbName = (tbModel != null ? tbModel.ModelName : null) ?? "Tower Bolt";
                    for (int tli = 0; tli < (isSingle ? 1 : 2); tli++)
                    {
                        if (!isSingle && tli != activeLeafIndex && tbQty < 2)
                        {
                            continue;
                        }
                        List<double> tbHeights = GetMultiQtyHardwareHeights(isSingle, tli, activeLeafIndex, tbQty, tbHeight, tbHeight2, tbHeight3);
                        double tbX = (tli == 0) ? leftLineX : rightLineX;
                        foreach (double th in tbHeights)
                        {
                            double tbClearH = th > 1000.0 ? leafH - th : th;
                            double tbCanvasY = topLeafY - tbClearH;
                            var existingTop = tempTopHws.Find(item => Math.Abs(item.Height - tbClearH) < 0.01);
                            if (existingTop != null)
                            {
                                existingTop.PhysicalX1 = Math.Min(existingTop.PhysicalX1, tbX);
                                existingTop.PhysicalX2 = Math.Max(existingTop.PhysicalX2, tbX);
                            }
                            else
                            {
                                tempTopHws.Add(new CanvasHwDimItem
                                {
                                    Category = "TowerBolt",
                                    ModelName = tbName,
                                    Height = tbClearH,
                                    TargetY = tbCanvasY,
                                    PhysicalX1 = tbX,
                                    PhysicalX2 = tbX,
                                    IsTopRef = true
                                });
                            }
                        }
                    }
                }

                // Single doors continue the column sequence after all lock, pad bolt and handle
                // items. Pairs put tower bolt columns on the other side of the active edge,
                // starting 70 mm away. tbIndex advances while the column is chosen, so the label
                // stacking below uses the advanced value.
                int tbIndex = 0;
                foreach (var tbItem in tempTopHws)
                {
                    double tbLineX;
                    if (isSingle)
                    {
                        tbLineX = globalBaseX + horzLeadSign * ((globalCanvasHws.Count + tbIndex++) * 22.0);
                    }
                    else
                    {
                        tbLineX = activeBaseX - horzLeadSign * (70.0 + (tbIndex++ * 22.0));
                    }

                    if (HardwaresDim)
                    {
                        // Tower bolt dimensions run down from the leaf top to the bolt, matching
                        // the Top- prefix in the label text used by most branches below.
                        DrawVDim(canvas, MY(topLeafY), MY(tbItem.TargetY), MX(tbLineX), $"{tbItem.Height:F0}", dimBrush, dimTextBrush);
                    }
                    if (HardwaresName)
                    {
                        double physCenter = (tbItem.PhysicalX1 + tbItem.PhysicalX2) / 2.0;
                        if ((soHeight - tbItem.TargetY) <= 300.0)
                        {
                            double tY = MY(soHeight) - 72.0 - (tbIndex * 18.0);
                            DrawDimensionArrow(canvas, MX(physCenter), MY(tbItem.TargetY), 0, 1, hwBrush, 5.0, 1.8);
                            DrawLine(canvas, MX(physCenter), MY(tbItem.TargetY), MX(physCenter), tY, dimBrush, 0.8);
                            DrawLine(canvas, MX(physCenter), tY, MX(physCenter) + 20.0, tY, dimBrush, 0.8);
                            AddCadText(canvas, $"{tbItem.ModelName}\nTop-{tbItem.Height:F0}", MX(physCenter) + 10.0, tY - 12.0, hwBrush, 7.0, true);
                        }
                        else if (tbItem.TargetY <= 300.0)
                        {
                            double tY = MY(0) + 50.0 + (tbIndex * 18.0);
                            DrawDimensionArrow(canvas, MX(physCenter), MY(tbItem.TargetY), 0, -1, hwBrush, 5.0, 1.8);
                            DrawLine(canvas, MX(physCenter), MY(tbItem.TargetY), MX(physCenter), tY, dimBrush, 0.8);
                            AddCadText(canvas, $"{tbItem.ModelName}\nH-{tbItem.Height:F0}", MX(physCenter), tY + 5, hwBrush, 7.0, true);
                        }
                        else
                        {
                            bool isRightLead = horzLeadSign > 0;
                            double leaderStartX = isRightLead ? MX(soWidth + 200.0) : MX(-200.0);
                            double dirX = isRightLead ? -1.0 : 1.0;
                            DrawDimensionArrow(canvas, MX(physCenter), MY(tbItem.TargetY), dirX, 0, hwBrush, 5.0, 1.8);
                            DrawLine(canvas, MX(physCenter), MY(tbItem.TargetY), leaderStartX, MY(tbItem.TargetY), dimBrush, 0.8);

                            double horzEndX = leaderStartX + (isRightLead ? 12.0 : -12.0);
                            DrawLine(canvas, leaderStartX, MY(tbItem.TargetY), horzEndX, MY(tbItem.TargetY), dimBrush, 0.8);

                            if (isRightLead)
                            {
                                AddCadText(canvas, $"{tbItem.ModelName}\nTop-{tbItem.Height:F0}", horzEndX + 4, MY(tbItem.TargetY), hwBrush, 7.0, false);
                            }
                            else
                            {
                                AddCadText(canvas, $"{tbItem.ModelName}\nTop-{tbItem.Height:F0}", horzEndX - 35, MY(tbItem.TargetY), hwBrush, 7.0, true);
                            }
                        }
                    }
                    // With dimensions on, a horizontal line ties the bolt's X span to its
                    // dimension column, whichever side of the bolt the column is on.
                    if (HardwaresDim)
                    {
                        double leftX2 = Math.Min(tbItem.PhysicalX1, tbLineX);
                        double rightX2 = Math.Max(tbItem.PhysicalX2, tbLineX);
                        DrawLine(canvas, MX(leftX2), MY(tbItem.TargetY), MX(rightX2), MY(tbItem.TargetY), dimBrush, 0.8);
                    }
                }

                // 3. Flush Bolts for non-primary leaf
                if (!isSingle && !isFrameOnly)
                {
                    // Flush bolt labels and dimensions are drawn for pairs only, and only when
                    // drawFlushBolt is set. With no flush-bolt model, a default of quantity 2 is
                    // labelled. Heights use the same rule as the drawing pass.
                    if (drawFlushBolt)
                    {
                        List<HardwareModelDesign> finalFlModels = new List<HardwareModelDesign>();
                        if (activeHardwareModels != null)
                        {
                            finalFlModels = activeHardwareModels.FindAll(m => m.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                              (((m.Type != null && m.Type.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                               (m.ModelName != null && m.ModelName.IndexOf("Flush", StringComparison.OrdinalIgnoreCase) >= 0))));
                        }
                        if (finalFlModels.Count == 0)
                        {
                            finalFlModels.Add(null);
                        }

                        foreach (var fbModel in finalFlModels)
                        {
                            int flQty = fbModel != null ? fbModel.Quantity : 2;

                            double boltBotHeight = 200.0;
                            double boltMaxHeight = 2100.0;
                            double boltThirdHeight = 0.0;

                            if (settings != null && settings.HardwareClearances != null)
                            {
                                var clearance = settings.HardwareClearances.FindLast(c => c.Category.Equals("Bolt Hardware", StringComparison.OrdinalIgnoreCase) &&
                                                                                           ((c.Type != null && c.Type.Replace(" ", "").Equals("FlushBolt", StringComparison.OrdinalIgnoreCase)) ||
                                                                                            c.ModelName != null && c.ModelName.IndexOf("Flush", StringComparison.OrdinalIgnoreCase) >= 0));
                                if (clearance != null)
                                {
                                    if (clearance.Height > 0) boltBotHeight = clearance.Height;
                                    if (clearance.TopMaxHeight > 0) boltMaxHeight = clearance.TopMaxHeight;
                                    if (clearance.ThirdHeight > 0) boltThirdHeight = clearance.ThirdHeight;
                                }
                                else if (flushBoltBotHeight > 0.0)
                                {
                                    boltBotHeight = flushBoltBotHeight;
                                    boltMaxHeight = flushBoltMaxHeight > 0.0 ? flushBoltMaxHeight : 2100.0;
                                }
                            }
                            else if (flushBoltBotHeight > 0.0)
                            {
                                boltBotHeight = flushBoltBotHeight;
                                boltMaxHeight = flushBoltMaxHeight > 0.0 ? flushBoltMaxHeight : 2100.0;
                            }

                            double fl_h1 = leafBotY + boltBotHeight;
                            double leafFreeH = leafH - boltBotHeight;
                            double boltH = (boltMaxHeight > 1000.0 && leafFreeH > boltMaxHeight) ? boltMaxHeight : leafFreeH;
                            if (boltH < boltBotHeight + 100.0) boltH = boltBotHeight + 100.0;

                            double fl_h2 = leafBotY + boltH;
                            double fl_h3 = boltThirdHeight > 0.0 ? (leafBotY + boltThirdHeight) : (leafBotY + (boltBotHeight + boltH) / 2.0);

                            string doorPartName = (fbModel != null ? fbModel.ModelName : null) ?? "Flush Bolt";

                            // Labels hang from inactiveLineX. Dimensions sit on a column past all
                            // global items, measured from the active meeting edge into the other
                            // leaf. E.g. three global items: 70 + 3 × 22 = 136 mm out.
                            double fbLineX = inactiveLineX;
                            double fbEdgeX = activeLeafIndex == 0 ? (leafWidths.Count > 1 ? leafXStarts[1] : leafXStarts[0]) : (leafXStarts[0] + leafWidths[0]);
                            double flOffsetX = fbEdgeX + (activeLeafIndex == 0 ? 1.0 : -1.0) * (70.0 + globalCanvasHws.Count * 22.0);

                            // The bottom bolt is labelled below the floor line and dimensioned up
                            // from the leaf bottom. The top bolt is labelled above the head and
                            // dimensioned down from the leaf top; e.g. a top at 2357 and a bolt at
                            // 2110 give 247. A third bolt leads sideways with its height above the
                            // leaf bottom.
                            if (flQty >= 1)
                            {
                                if (HardwaresName)
                                {
                                    double textY1 = MY(0) + 50.0;
                                    DrawDimensionArrow(canvas, MX(fbLineX), MY(fl_h1), 0, -1, hwBrush, 5.0, 1.8);
                                    DrawLine(canvas, MX(fbLineX), MY(fl_h1), MX(fbLineX), textY1, dimBrush, 0.8);
                                    AddCadText(canvas, doorPartName, MX(fbLineX), textY1 + 5, hwBrush, 7.0, true);
                                }
                                if (HardwaresDim)
                                    DrawVDim(canvas, MY(leafBotY), MY(fl_h1), MX(flOffsetX), $"{boltBotHeight:F0}", dimBrush, dimTextBrush);
                            }

                            if (flQty >= 2)
                            {
                                if (HardwaresName)
                                {
                                    double textY2 = MY(soHeight) - 55.0;
                                    DrawDimensionArrow(canvas, MX(fbLineX), MY(fl_h2), 0, 1, hwBrush, 5.0, 1.8);
                                    DrawLine(canvas, MX(fbLineX), MY(fl_h2), MX(fbLineX), textY2, dimBrush, 0.8);
                                    double txtRight2 = -1.0;
                                    DrawLine(canvas, MX(fbLineX), textY2, MX(fbLineX) + txtRight2 * 20.0, textY2, dimBrush, 0.8);
                                    AddCadText(canvas, doorPartName, MX(fbLineX) + txtRight2 * 10.0, textY2 - 12.0, hwBrush, 7.0, true);
                                }
                                if (HardwaresDim)
                                    DrawVDim(canvas, MY(leafBotY + leafH), MY(fl_h2), MX(flOffsetX), $"{(leafBotY + leafH - fl_h2):F0}", dimBrush, dimTextBrush);
                            }

                            if (flQty >= 3)
                            {
                                if (HardwaresName)
                                {
                                    bool isRightLead = horzLeadSign > 0;
                                    double leaderStartX = isRightLead ? MX(soWidth + 200.0) : MX(-200.0);
                                    double dirX = isRightLead ? -1.0 : 1.0;
                                    DrawDimensionArrow(canvas, MX(fbLineX), MY(fl_h3), dirX, 0, hwBrush, 5.0, 1.8);
                                    DrawLine(canvas, MX(fbLineX), MY(fl_h3), leaderStartX, MY(fl_h3), dimBrush, 0.8);

                                    double horzEndX = leaderStartX + (isRightLead ? 12.0 : -12.0);
                                    DrawLine(canvas, leaderStartX, MY(fl_h3), horzEndX, MY(fl_h3), dimBrush, 0.8);

                                    if (isRightLead)
                                    {
                                        AddCadText(canvas, $"{doorPartName}\nH-{(fl_h3 - leafBotY):F0}", horzEndX + 4, MY(fl_h3), hwBrush, 7.0, false);
                                    }
                                    else
                                    {
                                        AddCadText(canvas, $"{doorPartName}\nH-{(fl_h3 - leafBotY):F0}", horzEndX - 35, MY(fl_h3), hwBrush, 7.0, true);
                                    }
                                }
                                if (HardwaresDim)
                                    DrawVDim(canvas, MY(leafBotY), MY(fl_h3), MX(flOffsetX), $"{(fl_h3 - leafBotY):F0}", dimBrush, dimTextBrush);
                            }
                        }
                    }
                }

                if (!isLeafOnly)
                {
                    // Total Width Dimension
                    if (DoorProfileDim || DoorProfileName)
                    {
                        // Profile dimension text: with both DoorProfileDim and DoorProfileName
                        // set, a name plus its value; with the name flag alone, just the name;
                        // with the dimension flag alone, just the number. The overall width sits
                        // 35 px above the opening top.
                        string totalWidthStr = (DoorProfileDim && DoorProfileName) ? $"Frame Width ({soWidth:F0}mm)" :
                                               (DoorProfileName ? "Frame width" : $"{soWidth:F0}");
                        DrawHDim(canvas, MX(0), MX(soWidth), MY(soHeight) - 35, totalWidthStr, dimBrush, dimTextBrush);
                    }
                }

                if (!isFrameOnly)
                {
                    // Per-Leaf Widths Dimensions
                    if (DoorProfileDim || DoorProfileName)
                    {
                        // Leaf widths sit 20 px above the opening top. For pairs they are named
                        // Active or Inactive according to activeLeafIndex.
                        for (int li = 0; li < leafWidths.Count; li++)
                        {
                            string leafWidthStr;
                            if (DoorProfileDim && DoorProfileName)
                            {
                                leafWidthStr = leafWidths.Count > 1 ? (li == activeLeafIndex ? $"Active Leaf Width ({leafWidths[li]:F0}mm)" : $"Inactive Leaf Width ({leafWidths[li]:F0}mm)") :
                                               $"Leaf Width ({leafWidths[li]:F0}mm)";
                            }
                            else if (DoorProfileName)
                            {
                                leafWidthStr = leafWidths.Count > 1 ? (li == activeLeafIndex ? "Active leaf Width" : "Inactive leaf Width") :
                                               "Leaf width";
                            }
                            else
                            {
                                leafWidthStr = $"{leafWidths[li]:F0}";
                            }
                            DrawHDim(canvas, MX(leafXStarts[li]), MX(leafXStarts[li] + leafWidths[li]), MY(soHeight) - 20, leafWidthStr, dimBrush, dimTextBrush);
                        }
                    }
                }

                if (!isLeafOnly)
                {
                    // Jamb Widths Dimensions
                    if (DoorProfileDim || DoorProfileName)
                    {
                        // Jamb widths sit 8 px above the opening top. In number-only mode the side
                        // gaps and the centre gap are also dimensioned, alternating between the 20
                        // px and 8 px rows so neighbouring values do not overlap.
                        string jambWStr = (DoorProfileDim && DoorProfileName) ? $"Jamb Width ({jambW:F0}mm)" :
                                          (DoorProfileName ? "Jamb width" : $"{jambW:F0}");
                        DrawHDim(canvas, MX(0), MX(jambW), MY(soHeight) - 8, jambWStr, dimBrush, dimTextBrush);

                        if (!DoorProfileName)
                        {
                            DrawHDim(canvas, MX(jambW), MX(jambW + gapSide), MY(soHeight) - 20, $"{gapSide:F0}", dimBrush, dimTextBrush);
                            if (leafWidths.Count > 1)
                            {
                                double gapX = leafXStarts[0] + leafWidths[0];
                                DrawHDim(canvas, MX(gapX), MX(gapX + gapBetween), MY(soHeight) - 8, $"{gapBetween:F0}", dimBrush, dimTextBrush);
                            }
                            DrawHDim(canvas, MX(soWidth - jambW - gapSide), MX(soWidth - jambW), MY(soHeight) - 20, $"{gapSide:F0}", dimBrush, dimTextBrush);
                        }

                        DrawHDim(canvas, MX(soWidth - jambW), MX(soWidth), MY(soHeight) - 8, jambWStr, dimBrush, dimTextBrush);

                        // Overall height goes 230 mm outside the opening, on the hinge side of a
                        // single door or on the left for pairs. The leaf height below uses 170 mm
                        // on the same side, so the two columns never coincide.
                        bool isLeft = isSingle ? handing.StartsWith("L", StringComparison.OrdinalIgnoreCase) : true;
                        string hEvStr = (DoorProfileDim && DoorProfileName) ? $"Frame Height ({soHeight:F0}mm)" :
                                        (DoorProfileName ? "Frame Height" : $"{soHeight:F0}");
                        double hevX = isLeft ? MX(-230.0) : MX(soWidth + 230.0);
                        double hevExtX = isLeft ? MX(0) : MX(soWidth);
                        DrawVDim(canvas, MY(soHeight), MY(0), hevX, hEvStr, dimBrush, dimTextBrush, hevExtX, -10.0);
                    }
                }

                if (!isFrameOnly)
                {
                    if (DoorProfileDim || DoorProfileName)
                    {
                        bool isLeftLeaf = isSingle ? handing.StartsWith("L", StringComparison.OrdinalIgnoreCase) : true;
                        string leafHStr = (DoorProfileDim && DoorProfileName) ? $"Leaf Height ({leafH:F0}mm)" :
                                          (DoorProfileName ? "leaf height" : $"{leafH:F0}");
                        double leafHevX = isLeftLeaf ? MX(-170.0) : MX(soWidth + 170.0);
                        double leafHevExtX = isLeftLeaf ? MX(0) : MX(soWidth);
                        DrawVDim(canvas, MY(topLeafY), MY(leafBotY), leafHevX, leafHStr, dimBrush, dimTextBrush, leafHevExtX, 10.0);
                    }
                }

                // A stacked column 15 px right of the opening holds the transom height, then jamb
                // and top gap in number mode, plus the height below the transom on a second
                // column. Without a transom only the jamb and top gap are shown. Then comes the
                // bottom frame or undercut.
                double rightXHs = MX(soWidth) + 15.0;
                if (!isLeafOnly)
                {
                    if (DoorProfileDim || DoorProfileName)
                    {
                        if (hasTransom)
                        {
                            string transomHStr = (DoorProfileDim && DoorProfileName) ? $"Transom Height ({transomH:F0}mm)" :
                                                (DoorProfileName ? "Transom Height" : $"{transomH:F0}");
                            DrawVDim(canvas, MY(soHeight), MY(soHeight - transomH), rightXHs, transomHStr, dimBrush, dimTextBrush);
                            if (!DoorProfileName)
                            {
                                DrawVDim(canvas, MY(soHeight - transomH), MY(soHeight - transomH - jambW), rightXHs, $"{jambW:F0}", dimBrush, dimTextBrush);
                                DrawVDim(canvas, MY(soHeight - transomH - jambW), MY(topLeafY), rightXHs, $"{gapTop:F0}", dimBrush, dimTextBrush);
                                DrawVDim(canvas, MY(soHeight - transomH), MY(0), rightXHs + 15.0, $"{(soHeight - transomH):F0}", dimBrush, dimTextBrush);
                            }
                        }
                        else if (!DoorProfileName)
                        {
                            DrawVDim(canvas, MY(soHeight), MY(soHeight - jambW), rightXHs, $"{jambW:F0}", dimBrush, dimTextBrush);
                            DrawVDim(canvas, MY(soHeight - jambW), MY(topLeafY), rightXHs, $"{gapTop:F0}", dimBrush, dimTextBrush);
                        }

                        if (isBottomFrame)
                        {
                            if (!DoorProfileName)
                            {
                                DrawVDim(canvas, MY(leafBotY), MY(jambW), rightXHs, $"{gapSide:F0}", dimBrush, dimTextBrush);
                                DrawVDim(canvas, MY(jambW), MY(0), rightXHs, $"{jambW:F0}", dimBrush, dimTextBrush);
                            }
                        }
                        else
                        {
                            if (!DoorProfileName)
                            {
                                DrawVDim(canvas, MY(undercut), MY(0), rightXHs, $"{undercut:F0}", dimBrush, dimTextBrush);
                            }
                        }
                    }
                }
                else if (!isFrameOnly)
                {
                    // In leaf-only mode the leaf height is repeated on the right-hand column,
                    // because the side columns above belong to the frame block.
                    if (DoorProfileDim || DoorProfileName)
                    {
                        string hLeafStr = (DoorProfileDim && DoorProfileName) ? $"Leaf Height ({leafH:F0}mm)" :
                                          (DoorProfileName ? "leaf height" : $"{leafH:F0}");
                        DrawVDim(canvas, MY(topLeafY), MY(leafBotY), rightXHs + 15.0, hLeafStr, dimBrush, dimTextBrush);
                    }
                }

                // Bottom FFL Markers
                if (!isLeafOnly)
                {
                    if (DoorProfileDim || DoorProfileName)
                    {
                        // With a bottom frame the text says Bottom Frame; otherwise it states the
                        // undercut, whose value is 0 only when a zero undercut was passed.
                        if (isBottomFrame)
                        {
                            AddCadText(canvas, "Bottom Frame", MX(jambW), MY(0) + 12.0, dimTextBrush, 8.0);
                        }
                        else
                        {
                            string bottomStr = (DoorProfileDim && DoorProfileName) ? $"Under Cut ({undercut:F0}mm)" :
                                               (DoorProfileName ? "Under Cut" : $"{undercut:F0} mm Under Cut");
                            AddCadText(canvas, bottomStr, MX(jambW), MY(0) + 12.0, dimTextBrush, 8.0);
                        }
                    }
                }

                // The floor line runs from 25 mm left to 60 mm right of the opening. Hatch ticks
                // every 15 mm slant 10 mm left over 12 px below it.
                DrawLine(canvas, MX(-25.0), MY(0), MX(soWidth + 60.0), MY(0), fflBrush, 2.0);
                AddCadText(canvas, "FFL-", MX(soWidth * 0.40), MY(0) + 15.0, fflBrush, 8.0);
                for (double gx = -20.0; gx <= soWidth + 50.0; gx += 15.0)
                {
                    DrawLine(canvas, MX(gx), MY(0), MX(gx - 10.0), MY(0) + 12.0, thinBrush, 0.5);
                }

                if (!isFrameOnly)
                {
                    AddCadText(canvas, $"{infill}\nIn-Fill", MX(soWidth / 2.0), MY(leafBotY + 80.0), labelBrush, 8.0, true);
                }
                // The FFL label shows topLeafY + gapTop, the underside of the head or transom bar
                // above the floor; e.g. 2357 + 3 = 2360. It is placed at 70% of the width and half
                // the leaf height.
                AddCadText(canvas, $"FFL-{topLeafY + gapTop:F0}", MX(soWidth * 0.7), MY(leafBotY + leafH / 2.0), fflBrush, 8.0, true);
                AddCadText(canvas, $"DOOR ELEVATION", MX(soWidth / 2.0), MY(0) + 30.0, textWhiteBrush, 10.0, true);

                // Section B is centred 78% across the canvas and Section A's axis 88% down. Both
                // reuse the elevation scale, so Section B heights line up with the elevation
                // through MY and Section A widths through MX. half is half the frame depth in
                // pixels.
                double secBX = W * 0.78;
                double secAY = H * 0.88;
                // The trained frame's left edge (its origin X) and its top above the ground line.
                double FRAME_LEFT = trainedFrameX;
                double FRAME_TOP = trainedFrMaxY - trainedGroundY;

                double sYb = MY(0);
                double sYt = MY(soHeight);
                double secDepthScale = scale;
                double half = (frameDepth / 2.0) * secDepthScale;

                // For trained side-section geometry, the lambda's parameters are named (dxfY,
                // dxfX), the reverse of the elevation batches. The first coordinate supplied sets
                // screen height from trainedGroundY, and the second sets depth, mirrored about
                // half of moWidth and offset by FRAME_LEFT. Hatch layers draw thin in the leaf
                // colour and GROUND draws heavier.
                if (hasGlassEnts)
                {
                    // Section B: cutting plane X = 0
                    DrawTransformedDxfEntityBatch(canvas, glassEntities,
                        w => w.Entity != null && w.Entity.Layer != null && w.Entity.Layer.IndexOf("HATCH", StringComparison.OrdinalIgnoreCase) >= 0 ? leafBrush : frameBrush,
                        w => w.Entity != null && w.Entity.Layer != null && w.Entity.Layer.IndexOf("HATCH", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.5 : (w.SubPartType == "GROUND" ? 2.0 : 1.5),
                        (dxfY, dxfX) => new Point(
                            Math.Round(secBX + ((moWidth / 2.0 - dxfX) + FRAME_LEFT) * secDepthScale, 1, MidpointRounding.AwayFromZero),
                            Math.Round(evFloorY - (dxfY - trainedGroundY) * scale, 1, MidpointRounding.AwayFromZero)), secDepthScale);

                    // A 3 px glass line, visH tall, is centred at glassPanelHeight. Its X is the
                    // trained glass band relative to the side-section centre, or 30% of the
                    // half-depth left of the axis when no band was found.
                    if (hasVision)
                    {
                        double defaultGlassY = MY(glassPanelHeight);
                        double visVPx = visH * scale;
                        double glassSideX = double.IsNaN(trainedGlassCenterY)
                                              ? (secBX - half * 0.3)
                                              : (secBX + (trainedGlassCenterY - trainedSideCenterX) * secDepthScale);
                        DrawLine(canvas, glassSideX, defaultGlassY - visVPx / 2.0, glassSideX, defaultGlassY + visVPx / 2.0,
                                 glassBrush, 3.0);
                    }
                    if (!isLeafOnly)
                    {
                        AddCadText(canvas, "Top Jamb\nDoor Frame", secBX + half + 10.0, sYt + 5.0, labelBrush, 7.0);
                        if (hasTransom)
                        {
                            double sTopY = MY(soHeight - transomH);
                            AddCadText(canvas, "Mid Jamb\nDoor Frame", secBX + half + 10.0, sTopY + 5.0, labelBrush, 7.0);
                        }
                    }
                }
                else
                {
                    // Side jamb profile
                    if (!isLeafOnly)
                    {
                        // Fallback Section B: a head block jambW deep at the top with an
                        // anchor-hole marker under it. With a transom it adds a half-depth infill
                        // for the transom band and a full-depth transom bar block.
                        DrawFilledRect(canvas, secBX - half, sYt, frameDepth * secDepthScale, jambW * scale, frameBrush, 1.5);
                        AddCadText(canvas, "Top Jamb\nDoor Frame", secBX + half + 10.0, sYt + 5.0, labelBrush, 7.0);
                        DrawCircle(canvas, secBX, sYt + jambW * scale + 10.0, 4.0, fflBrush, 1.0);
                        AddCadText(canvas, "Anchor Hole", secBX + half + 10.0, sYt + jambW * scale + 5.0, labelBrush, 7.0);
                        if (hasTransom)
                        {
                            double sTopY = MY(soHeight - jambW);
                            double sTopH = (transomH - jambW) * scale;
                            DrawFilledRect(canvas, secBX - half * 0.5, sTopY, (frameDepth * secDepthScale) * 0.5, sTopH, frameBrush, 1.0);
                            double sBarY = MY(soHeight - transomH);
                            DrawFilledRect(canvas, secBX - half, sBarY, frameDepth * secDepthScale, jambW * scale, frameBrush, 1.5);
                            AddCadText(canvas, "Mid Jamb\nDoor Frame", secBX + half + 10.0, sBarY + 5.0, labelBrush, 7.0);
                        }
                    }

                    // Infill panel and vision panel
                    if (!isFrameOnly)
                    {
                        // The leaf profile is 60% of the frame depth, centred on the section axis
                        // because its left edge is 0.6 × half left of it, and it spans from the
                        // leaf top to the leaf bottom.
                        double sProfYTop = MY(topLeafY);
                        double sProfYBot = MY(leafBotY);
                        double sProfH = sProfYBot - sProfYTop;
                        double sProfW = frameDepth * secDepthScale * 0.6;
                        double sProfX = secBX - half * 0.6;
                        DrawFilledRect(canvas, sProfX, sProfYTop, sProfW, sProfH, leafBrush, 1.2);
                        AddCadText(canvas, $"{infill}\nIn-Fill", secBX + half + 10.0, sProfYTop + sProfH * 0.3, labelBrush, 7.0);
                        AddCadText(canvas, "Door Frame\n1.2mm THK.", secBX + half + 10.0, sProfYTop + sProfH * 0.55, labelBrush, 7.0);
                        AddCadText(canvas, "Door Leaf", secBX + half + 10.0, sProfYTop + sProfH * 0.75, labelBrush, 7.0);
                        if (hasVision)
                        {
                            // Without trained geometry the vision line is placed 35% down the leaf
                            // profile rather than at glassPanelHeight.
                            double visCy = sProfYTop + sProfH * 0.35;
                            double visVpx = visH * scale;
                            double sVisX = sProfX + sProfW / 2.0;
                            DrawLine(canvas, sVisX, visCy - visVpx / 2.0, sVisX, visCy + visVpx / 2.0, glassBrush, 3.0);
                        }
                    }

                    if (!isLeafOnly)
                    {
                        // A bottom frame adds a full-depth sill block, jambW tall, just above the
                        // section's floor line.
                        if (isBottomFrame)
                        {
                            DrawFilledRect(canvas, secBX - half, sYb - jambW * scale, frameDepth * secDepthScale, jambW * scale, frameBrush, 1.5);
                        }
                    }
                }

                // The section's floor line extends 20 px past the profile on each side, with seven
                // hatch ticks 10 px apart.
                DrawLine(canvas, secBX - half - 20.0, sYb, secBX + half + 20.0, sYb, fflBrush, 2.0);
                AddCadText(canvas, "FFL-", secBX + half + 10.0, sYb - 3.0, fflBrush, 7.0);
                for (int i = -3; i <= 3; i++)
                {
                    DrawLine(canvas, secBX + i * 10, sYb, secBX + i * 10 - 8.0, sYb + 12.0, thinBrush, 0.5);
                }

                // Section B's vertical dimensions stack on one column 15 px left of the profile:
                // the jamb, the transom pieces when present, and the leaf height.
                double hs = secBX - half - 15.0;
                if (DoorProfileDim || DoorProfileName)
                {
                    if (!isLeafOnly)
                    {
                        string sideJambHeightStr = (DoorProfileDim && DoorProfileName) ? $"Jamb Width ({jambW:F0}mm)" :
                                                   (DoorProfileName ? "Jamb width" : $"{jambW:F0}");
                        DrawVDim(canvas, sYt, sYt + jambW * scale, hs, sideJambHeightStr, dimBrush, dimTextBrush);
                        if (hasTransom)
                        {
                            double sTopY = MY(soHeight - jambW);
                            double sTopH = (transomH - jambW) * scale;
                            double sBarY = MY(soHeight - transomH);
                            double sBarH = jambW * scale;
                            string sideTransomHeightStr = (DoorProfileDim && DoorProfileName) ? $"Transom Height ({transomH - jambW:F0}mm)" :
                                                          (DoorProfileName ? "Transom Height" : $"{(transomH - jambW):F0}");
                            DrawVDim(canvas, sTopY, sTopY + sTopH, hs, sideTransomHeightStr, dimBrush, dimTextBrush);
                            DrawVDim(canvas, sBarY, sBarY + sBarH, hs, sideJambHeightStr, dimBrush, dimTextBrush);
                        }
                    }
                    if (!isFrameOnly)
                    {
                        double sLeafYTop = MY(topLeafY);
                        double sLeafYBot = MY(leafBotY);
                        string sideLeafHeightStr = (DoorProfileDim && DoorProfileName) ? $"Leaf Height ({leafH:F0}mm)" :
                                                   (DoorProfileName ? "leaf height" : $"{leafH:F0}");
                        DrawVDim(canvas, sLeafYTop, sLeafYBot, hs, sideLeafHeightStr, dimBrush, dimTextBrush);
                    }
                }
                AddCadText(canvas, "SECTION - B", secBX, sYb + 25.0, textWhiteBrush, 9.0, true);

                // Section A shares the elevation scale in depth; halfA is half the frame depth in
                // pixels about the section axis at secAY.
                double secADepthScale = scale;
                double halfA = (frameDepth / 2.0) * secADepthScale;
                if (hasLeafEnts)
                {
                    // Trained top-section entities are rotated in the same way. The second
                    // coordinate passes through MX so plan widths line up with the elevation
                    // above. The first sets the depth below secAY from trainedGroundY plus
                    // FRAME_TOP, and also shifts X by its offset from half of moHeight.
                    DrawTransformedDxfEntityBatch(canvas, leafEntities,
                        w => w.Entity != null && w.Entity.Layer != null && w.Entity.Layer.IndexOf("HATCH", StringComparison.OrdinalIgnoreCase) >= 0 ? leafBrush : frameBrush,
                        w => w.Entity != null && w.Entity.Layer != null && w.Entity.Layer.IndexOf("HATCH", StringComparison.OrdinalIgnoreCase) >= 0 ? 0.5 : (w.SubPartType == "GROUND" ? 2.0 : 1.5),
                        (dxfY, dxfX) => new Point(
                            Math.Round(MX(dxfX) + (moHeight / 2.0 - dxfY) * scale, 1, MidpointRounding.AwayFromZero),
                            Math.Round(secAY + ((trainedGroundY + FRAME_TOP) - dxfY) * secADepthScale, 1, MidpointRounding.AwayFromZero)), scale);
                }
                else
                {
                    if (!isLeafOnly)
                    {
                        // Left jamb side profile
                        PointCollection pLeft = new PointCollection();
                        // Fallback jamb profile: a stepped polygon that is the full jambW wide
                        // from one face to 10 mm short of the axis, then 15 mm narrower to the
                        // other face. The right jamb is its mirror image.
                        pLeft.Add(new Point(MX(0), secAY - halfA));
                        pLeft.Add(new Point(MX(jambW), secAY - halfA));
                        pLeft.Add(new Point(MX(jambW), secAY - 10.0 * secADepthScale));
                        pLeft.Add(new Point(MX(jambW - 15.0), secAY - 10.0 * secADepthScale));
                        pLeft.Add(new Point(MX(jambW - 15.0), secAY + halfA));
                        pLeft.Add(new Point(MX(0), secAY + halfA));
                        DrawPolygon(canvas, pLeft, frameBrush, 1.5);

                        // Right jamb side profile
                        PointCollection pRight = new PointCollection();
                        pRight.Add(new Point(MX(soWidth), secAY - halfA));
                        pRight.Add(new Point(MX(soWidth - jambW), secAY - halfA));
                        pRight.Add(new Point(MX(soWidth - jambW), secAY - 10.0 * secADepthScale));
                        pRight.Add(new Point(MX(soWidth - jambW + 15.0), secAY - 10.0 * secADepthScale));
                        pRight.Add(new Point(MX(soWidth - jambW + 15.0), secAY + halfA));
                        pRight.Add(new Point(MX(soWidth), secAY + halfA));
                        DrawPolygon(canvas, pRight, frameBrush, 1.5);
                    }

                    if (!isFrameOnly)
                    {
                        for (int li = 0; li < leafWidths.Count; li++)
                        {
                            double xs = leafXStarts[li];
                            double wv = leafWidths[li];

                            double sx1 = MX(xs);
                            double sx2 = MX(xs + wv);
                            double sPx = 45.0 * secADepthScale;
                            DrawFilledRect(canvas, sx1, secAY - sPx / 2.0, sx2 - sx1, sPx, leafBrush, 1.2);
                            DrawLine(canvas, sx1 + 8, secAY - sPx / 2.0, sx1 + 8, secAY + sPx / 2.0, hwBrush, 1.0);
                            DrawLine(canvas, sx2 - 8, secAY - sPx / 2.0, sx2 - 8, secAY + sPx / 2.0, hwBrush, 1.0);

                            if (infill.IndexOf("Honey", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                double cellW = (sx2 - sx1) / 8.0;
                                for (int cx = 1; cx < 8; cx++)
                                    DrawLine(canvas, sx1 + cx * cellW, secAY - sPx / 2.0, sx1 + cx * cellW + 3.0, secAY + sPx / 2.0, thinBrush, 0.5);
                            }
                            else if (!infill.Equals("None", StringComparison.OrdinalIgnoreCase))
                            {
                                DrawLine(canvas, sx1 + 10.0, secAY, sx2 - 10.0, secAY, thinBrush, 1.0);
                            }
                        }
                    }
                }

                if (DoorProfileDim || DoorProfileName)
                {
                    // Section A dimensions: the clear opening between the jambs, and the overall
                    // width beneath it. In number-only mode the overall width shows just the
                    // letter B.
                    DrawHDim(canvas, MX(jambW), MX(soWidth - jambW), secAY + halfA + 20.0, "Door opening", dimBrush, dimTextBrush);
                    DrawHDim(canvas, MX(0), MX(soWidth), secAY + halfA + 35.0,
                             (DoorProfileDim && DoorProfileName) ? $"Frame Width ({soWidth:F0}mm)" :
                             (DoorProfileName ? "Frame width" : "B"),
                             dimBrush, dimTextBrush);
                }
                // The title sits below the section dimensions. The A and B markers beside the
                // elevation mark the cuts the two sections are named after.
                AddCadText(canvas, "SECTION THRU - A", MX(soWidth / 2.0), secAY + halfA + 50.0, textWhiteBrush, 9.0, true);
                AddCadText(canvas, "A", MX(-15.0), MY(leafBotY + leafH / 2.0), fflBrush, 9.0, true);
                AddCadText(canvas, "B", MX(soWidth + 45.0), MY(soHeight / 2.0), fflBrush, 9.0, true);
            }
            catch (Exception ex)
            {
                // Failure path: the canvas is cleared and given a fixed 750 × 950 black panel with
                // the exception message in red, wrapped at 700 px. A failure while showing it is
                // swallowed as well, so the method never throws to its caller.
                try
                {
                    if (canvas != null)
                    {
                        canvas.Children.Clear();
                        Rectangle errRect = new Rectangle { Width = 750.0, Height = 950.0, Fill = Brushes.Black };
                        canvas.Children.Add(errRect);
                        TextBlock errText = new TextBlock
                        {
                            Text = "Drawing Error:\n" + ex.Message,
                            Foreground = Brushes.Red,
                            FontSize = 12.0,
                            TextWrapping = TextWrapping.Wrap,
                            MaxWidth = 700.0,
                            Margin = new Thickness(20.0)
                        };
                        Canvas.SetLeft(errText, 20.0);
                        Canvas.SetTop(errText, 20.0);
                        canvas.Children.Add(errText);
                    }
                }
                catch { }
            }
        }
    }
}
