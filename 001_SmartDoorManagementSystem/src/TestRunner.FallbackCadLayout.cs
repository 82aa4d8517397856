/*
 * Draws a scaled fabrication sheet on doorCanvas from door sizes given in millimetres, using one
 * factor for every length so that the frame height becomes 500 px. DrawFallbackCADLayoutCanvas
 * clears the canvas and then draws three views in order: the front elevation with its frame
 * members, transom, leaves and dimensions; a side section to its right; and a plan section below
 * it. isLeafOnly suppresses the frame members, transom, anchors and section walls. isFrameOnly
 * suppresses the leaves, leaf dimensions, infill, hinge ticks and handles. Titles, the frame
 * outline, the frame dimensions and the floor line are always drawn. All three views reuse the
 * same derived values (scale, topRailHeight, availableDoorH, totalLeafW) so that they line up with
 * each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Lengths are in millimetres. h must be positive because it divides 500 to give the scale.
        /// j sets the depth drawn in both sections. u is the height from the leaf bottom down to
        /// the frame floor line. leafType "Single" and "Double" are matched exactly, and any other
        /// value takes the French path, which is the only one that uses activeLeafW and
        /// inactiveLeafW. A handing that starts with "L" puts the active leaf and the hinge axis on
        /// the left; any other handing is treated as right.
        /// </summary>
        private void DrawFallbackCADLayoutCanvas(double w, double h, double j, double u, string doorType, string leafType, string handing, string infill,
            bool hasTransom, string transomType, double transomH, bool hasVision, string visionType, string visionQty, double visW, double visH, 
            int hingeQty, bool drawHinges, bool drawHandle, bool drawLock, bool drawCloser, bool drawFlushBolt, 
            double activeLeafW, double inactiveLeafW, double frameThk, bool isLeafOnly, bool isFrameOnly)
        {
            // Every later step adds children to doorCanvas without checking it again, so a missing
            // canvas ends the call before anything is touched.
            if (doorCanvas == null) return;

            // The sill is drawn only when the selected item's ToString text is exactly "Bottom
            // Frame". With no selection, or no combo box at all, the sill is left out.
            bool useBottomFrameLayout = cbBottomType != null && cbBottomType.SelectedItem != null && cbBottomType.SelectedItem.ToString() == "Bottom Frame";

            // Clearing first makes each call a full redraw. Without it, the shapes from the
            // previous layout would stay underneath the new ones.
            doorCanvas.Children.Clear();

            // Core scaling: frame height is fitted to 500 px
            double scale = 500.0 / h; // Scale steel height proportionately to fit elegantly

            // 1. A3 Paper Border line
            Rectangle paperBorder = new Rectangle { Width = 740, Height = 940, Stroke = new SolidColorBrush(Color.FromRgb(30, 30, 40)), StrokeThickness = 1 };
            // The paper border is in fixed pixels and does not follow scale, so it stays the same
            // size whatever the door size.
            Canvas.SetLeft(paperBorder, 5);
            Canvas.SetTop(paperBorder, 5);
            doorCanvas.Children.Add(paperBorder);

            // Origin of drafts
            double originX = 60;
            // The elevation's top-left corner sits at (60, 120) px, and every view is offset from
            // this point. The space above it holds the width dimensions, drawn at originY - 35 and
            // originY - 12.
            double originY = 120;

            // 2. Outer Steel Frame Shell (Dashed)
            Rectangle frame = new Rectangle
            {
                Width = w * scale,
                Height = h * scale,
                Stroke = Brushes.DimGray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 4 }
            };
            // The dashed outline covers the full w × h at scale and is drawn in every layout,
            // including leaf-only.
            Canvas.SetLeft(frame, originX);
            Canvas.SetTop(frame, originY);
            doorCanvas.Children.Add(frame);

            // The face width falls back to 40 mm when designLogic is null or its value is not
            // positive, and the between-leaf gap falls back to 4 mm in the same way. The two
            // clearances fall back to 3 mm only when designLogic is null, so a zero clearance from
            // designLogic is kept.
            double sideFrameW = designLogic != null && designLogic.FrameFaceWidth > 0 ? designLogic.FrameFaceWidth : 40.0;
            double sideClear = designLogic != null ? designLogic.LeafSideClearance : 3.0;
            double topClear = designLogic != null ? designLogic.LeafTopClearance : 3.0;
            double betweenGap = designLogic != null && designLogic.LeafBetweenGap > 0 ? designLogic.LeafBetweenGap : 4.0;

            // 3. Steel Frame Members (Top, Bottom, Left, Right profiles)
            if (!isLeafOnly)
            {
                // Left Jamb
                Rectangle leftJamb = new Rectangle
                {
                    Width = sideFrameW * scale,
                    Height = h * scale,
                    Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                    Stroke = Brushes.Gray,
                    StrokeThickness = 0.5
                };
                // Both jambs run the full frame height. The head and the optional sill overlap
                // them at the corners instead of fitting between them.
                Canvas.SetLeft(leftJamb, originX);
                Canvas.SetTop(leftJamb, originY);
                doorCanvas.Children.Add(leftJamb);

                // Right Jamb
                Rectangle rightJamb = new Rectangle
                {
                    Width = sideFrameW * scale,
                    Height = h * scale,
                    Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                    Stroke = Brushes.Gray,
                    StrokeThickness = 0.5
                };
                // The right edge of the right jamb sits on the outline's right edge: originX +
                // w·scale minus one face width.
                Canvas.SetLeft(rightJamb, originX + (w * scale) - (sideFrameW * scale));
                Canvas.SetTop(rightJamb, originY);
                doorCanvas.Children.Add(rightJamb);

                // Top Head
                Rectangle topHead = new Rectangle
                {
                    Width = w * scale,
                    Height = sideFrameW * scale,
                    Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                    Stroke = Brushes.Gray,
                    StrokeThickness = 0.5
                };
                // The head spans the full frame width and is drawn after the jambs, so it covers
                // their top ends.
                Canvas.SetLeft(topHead, originX);
                Canvas.SetTop(topHead, originY);
                doorCanvas.Children.Add(topHead);

                // Bottom Sill (If Bottom Frame is selected)
                if (useBottomFrameLayout)
                {
                    // This sill uses the same face width and fill as the head, mirrored at the
                    // bottom of the frame.
                    Rectangle bottomSill = new Rectangle
                    {
                        Width = w * scale,
                        Height = sideFrameW * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(bottomSill, originX);
                    // The sill's top is placed at h - sideFrameW, so its bottom edge lands exactly
                    // on the floor line at originY + h·scale.
                    Canvas.SetTop(bottomSill, originY + (h - sideFrameW) * scale);
                    doorCanvas.Children.Add(bottomSill);
                }

                // Burn Holes for Wall Anchors along vertical jambs (Left & Right)
                for (double rY = originY + 150 * scale; rY < originY + h * scale; rY += (h / 3.0) * scale)
                {
                    // Left side anchors
                    Ellipse holeLeft = new Ellipse { Width = 6, Height = 6, Fill = Brushes.OrangeRed };
                    // Anchor rows start 150 mm below the frame top and repeat every third of the
                    // frame height while they stay above the floor line. For h = 2100, rows fall
                    // at 150, 850 and 1550 mm; the next one, at 2250 mm, would pass 2100, so it is
                    // not drawn. Each 6 px hole is centred on the jamb face by subtracting its 3
                    // px radius.
                    Canvas.SetLeft(holeLeft, originX + (sideFrameW * scale / 2.0) - 3);
                    Canvas.SetTop(holeLeft, rY - 3);
                    doorCanvas.Children.Add(holeLeft);

                    // Right side anchors
                    Ellipse holeRight = new Ellipse { Width = 6, Height = 6, Fill = Brushes.OrangeRed };
                    // The right hole mirrors the left one, centred on the right jamb face.
                    Canvas.SetLeft(holeRight, originX + (w * scale) - (sideFrameW * scale / 2.0) - 3);
                    Canvas.SetTop(holeRight, rY - 3);
                    doorCanvas.Children.Add(holeRight);
                }
            }

            // 4. GLASS PANEL SPECS
            if (!isLeafOnly)
            {
                // The transom is drawn only when the frame is shown, but its height dimension
                // further down is drawn whenever hasTransom is set.
                if (hasTransom)
                {
                    // Transom glass pane inside casing
                    double glassY = originY + sideFrameW * scale;
                    // The pane fills the clear width between the jambs and starts directly under
                    // the head. For example, w = 1000 with 40 mm faces gives a 920 mm pane.
                    double glassW = (w - 2 * sideFrameW) * scale;
                    double glassH = transomH * scale;

                    Rectangle transomGlass = new Rectangle
                    {
                        Width = glassW,
                        Height = glassH,
                        Fill = new SolidColorBrush(Color.FromRgb(20, 24, 30)),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(transomGlass, originX + sideFrameW * scale);
                    Canvas.SetTop(transomGlass, glassY);
                    doorCanvas.Children.Add(transomGlass);

                    // "Glass" is checked before "Louver". A type containing both words gets the
                    // translucent fill plus light sloping lines. "Louver" alone gets grey slats on
                    // the dark fill. A type matching neither keeps the dark fill.
                    if (transomType.Contains("Glass"))
                    {
                        // The fill is replaced after the rectangle was added to the canvas.
                        // Because the same object is changed, the shape already on the canvas
                        // shows the new fill.
                        transomGlass.Fill = new SolidColorBrush(Color.FromArgb(60, 56, 189, 248));
                        // Draw slightly crossing thin lines to visualize glass surface
                        if (transomType.Contains("Louver"))
                        {
                            // The light lines start 10 px below the pane top and repeat every 12
                            // px. Each line drops 4 px across its width and is inset 5 px from
                            // each jamb.
                            for (double weY = glassY + 10; weY < glassY + glassH; weY += 12)
                                DrawCADLine(originX + sideFrameW * scale + 5, weY, originX + w * scale - sideFrameW * scale - 5, weY + 4, Brushes.LightSkyBlue, 0.75);
                        }
                    }
                    else if (transomType.Contains("Louver"))
                    {
                        // Louver seamless plate metal elevations
                        for (double louvreY = glassY + 8; louvreY < glassY + glassH; louvreY += 10)
                        {
                            // The slats start 8 px down and repeat every 10 px, each falling 2 px
                            // across the pane and inset 10 px from each jamb.
                            DrawCADLine(originX + sideFrameW * scale + 10, louvreY, originX + w * scale - sideFrameW * scale - 10, louvreY + 2, Brushes.DimGray, 0.75);
                        }
                    }

                    // Intermediate transom steel header rail below it
                    double headerY = glassY + glassH;
                    // The 45 mm rail sits directly under the pane and spans the whole frame width.
                    // The same 45 is part of topRailHeight, so the leaves start just beneath this
                    // rail.
                    Rectangle intermediateHeader = new Rectangle
                    {
                        Width = w * scale,
                        Height = 45 * scale, // Intermediate rail height
                        Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 0.5
                    };
                    Canvas.SetLeft(intermediateHeader, originX);
                    Canvas.SetTop(intermediateHeader, headerY);
                    doorCanvas.Children.Add(intermediateHeader);
                }
            }

            // Leaf elevations below transom / top rail
            double topRailHeight = hasTransom ? 40 + transomH + 45 : 40 + topClear;
            // topRailHeight is the leaf's top offset in mm from the frame top. It is a fixed 40
            // plus either transomH and the 45 mm rail, or the top clearance. With h = 2100, no
            // transom, topClear = 3 and u = 10, topRailHeight is 43 and availableDoorH is 2100 -
            // 43 - 10 = 2047 mm. These two values also place the hinge ticks, the infill symbol
            // and the side-section leaf.
            double availableDoorH = h - topRailHeight - u;
            // The frame floor line in pixels is handed to every leaf elevation as the same
            // reference.
            double leafElevationY = originY + h * scale; // Floor level of steel frame

            if (!isFrameOnly)
            {
                // leafType is matched exactly, so a casing difference such as "single" falls
                // through to the French branch.
                if (leafType == "Single")
                {
                    // The single leaf fills the frame's clear width minus a clearance on each
                    // side. For example, 1000 - 2·40 - 2·3 = 914 mm.
                    double actualLeafW = w - 2 * sideFrameW - 2 * sideClear;
                    bool isLeft = handing.StartsWith("L");
                    bool isSliding = doorType.Contains("Sliding");
                    // The leaf's left edge sits one face width plus one clearance in from the
                    // outline, and its top is topRailHeight below the frame top. The flag after
                    // hingeQty is true here.
                    DrawCADLeafElevation(originX + (sideFrameW + sideClear) * scale, originY + topRailHeight * scale, actualLeafW, availableDoorH, u, scale,
                        isLeft, isSliding, hasVision, visW, visH, hingeQty, true, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, leafElevationY);
                }
                else if (leafType == "Double")
                {
                    // The two equal leaves share the clear width minus the side clearances and one
                    // between-gap. For example, (1000 - 80 - 6 - 4) / 2 = 455 mm each.
                    double halfW = (w - 2 * sideFrameW - 2 * sideClear - betweenGap) / 2.0;
                    bool isSliding = doorType.Contains("Sliding");
                    bool visLeft = hasVision;
                    // The left leaf gets a vision panel whenever hasVision is set. The right leaf
                    // gets one only when visionQty is "Double".
                    bool visRight = hasVision && (visionQty == "Double");

                    // Left leaf elevation
                    DrawCADLeafElevation(originX + (sideFrameW + sideClear) * scale, originY + topRailHeight * scale, halfW, availableDoorH, u, scale,
                        true, isSliding, visLeft, visW, visH, hingeQty, false, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, leafElevationY);

                    // Right leaf elevation
                    DrawCADLeafElevation(originX + (sideFrameW + sideClear) * scale + halfW * scale + betweenGap * scale, originY + topRailHeight * scale, halfW, availableDoorH, u, scale,
                        false, isSliding, visRight, visW, visH, hingeQty, true, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, leafElevationY);
                }
                else // French
                {
                    bool isSliding = doorType.Contains("Sliding");
                    // French leaves may differ in width, so each x position depends on which leaf
                    // is on the left.
                    bool handingIsLeft = handing.StartsWith("L");

                    // Active leaf is on left if handingIsLeft
                    double activeX = handingIsLeft ?
                        originX + (sideFrameW + sideClear) * scale :
                        originX + (sideFrameW + sideClear) * scale + inactiveLeafW * scale + betweenGap * scale;

                    // With left handing, the inactive leaf starts after the active leaf's width
                    // plus the gap. Otherwise it takes the first position and the active leaf
                    // follows it.
                    double inactiveX = handingIsLeft ?
                        originX + (sideFrameW + sideClear) * scale + activeLeafW * scale + betweenGap * scale :
                        originX + (sideFrameW + sideClear) * scale;
                    bool visActive = hasVision;
                    // As with double leaves, the active leaf gets vision whenever hasVision is
                    // set. The inactive leaf gets it only when visionQty is "Double".
                    bool visInactive = hasVision && (visionQty == "Double");

                    // Active leaf elevation
                    DrawCADLeafElevation(activeX, originY + topRailHeight * scale, activeLeafW, availableDoorH, u, scale,
                        handingIsLeft, isSliding, visActive, visW, visH, hingeQty, true, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, leafElevationY);

                    // Inactive leaf elevation
                    DrawCADLeafElevation(inactiveX, originY + topRailHeight * scale, inactiveLeafW, availableDoorH, u, scale,
                        !handingIsLeft, isSliding, visInactive, visW, visH, hingeQty, false, drawHinges, drawHandle, drawLock, drawCloser, drawFlushBolt, leafElevationY);
                }
            }

            // 5. ELEVATION A DIMENSSIONING
            DrawCADText("DOOR ELEVATION", originX + (w * scale / 2) - 50, originY + h * scale + 50, 12, Brushes.White, FontWeights.Bold);

            // This one slate-grey brush is shared by every dimension, leader and small label in
            // the elevation.
            SolidColorBrush dimLocal = new SolidColorBrush(Color.FromRgb(148, 163, 184));

            // Overall width dimensions
            DrawCADDimensionHorizontal(originX, originX + w * scale, originY - 35, "Frame Width-" + w.ToString("F0"), dimLocal, -15);

            // Leaf width dimensions
            double totalLeafW = (leafType == "Single") ? (w - 2 * sideFrameW - 2 * sideClear) :
                                (leafType == "Double") ? (w - 2 * sideFrameW - 2 * sideClear - betweenGap) :
                                (activeLeafW + inactiveLeafW);

            // The leaf-width dimension starts where the leaves start, one face width plus one
            // clearance in from the frame, and runs totalLeafW from there.
            if (!isFrameOnly)
            {
                // Leaf overall width
                DrawCADDimensionHorizontal(originX + (sideFrameW + sideClear) * scale, originX + (sideFrameW + sideClear) * scale + totalLeafW * scale,
                    originY - 12, "Door Leaf Width-" + totalLeafW.ToString("F0"), dimLocal, -12);

                // For double and French layouts, the two panel widths are dimensioned separately,
                // 15 mm below the frame top.
                if (leafType != "Single")
                {
                    bool handingIsLeft = handing.StartsWith("L");
                    // panelW1 is the left panel. For French leaves that is the active leaf when
                    // handing starts with "L", and the inactive leaf otherwise. For double leaves
                    // both panels are half of totalLeafW, which already excludes the gap.
                    double panelW1 = (leafType == "Double") ? totalLeafW / 2.0 : (handingIsLeft ? activeLeafW : inactiveLeafW);
                    double panelW2 = (leafType == "Double") ? totalLeafW / 2.0 : (handingIsLeft ? inactiveLeafW : activeLeafW);

                    DrawCADDimensionHorizontal(originX + (sideFrameW + sideClear) * scale, originX + (sideFrameW + sideClear) * scale + panelW1 * scale,
                        originY + 15 * scale, panelW1.ToString("F0"), dimLocal, -12);

                    // The second dimension begins after the first panel plus the gap and ends at
                    // the end of the leaf run.
                    DrawCADDimensionHorizontal(originX + (sideFrameW + sideClear) * scale + panelW1 * scale + betweenGap * scale, originX + (sideFrameW + sideClear) * scale + totalLeafW * scale,
                        originY + 15 * scale, panelW2.ToString("F0"), dimLocal, -12);
                }

                // Clearance details annotation
                DrawCADLine(originX + sideClear * scale, originY + 30, originX + 15 * scale, originY + 45, dimLocal, 0.5);
                // The clearance value is printed with one decimal place beside a short sloped
                // leader near the top-left of the frame.
                DrawCADText(sideClear.ToString("0.0") + "mm Clearance", originX + 18 * scale, originY + 42, 8, dimLocal);
            }

            // Vertical height dimensions (Left side)
            DrawCADDimensionVertical(originX - 45, originY, originY + h * scale, "Frame Height-" + h.ToString("F0"), dimLocal, -15);

            // The transom dimension sits 15 px right of the frame and spans from under the head to
            // the bottom of the pane, matching the pane drawn earlier.
            if (hasTransom)
            {
                double transomPanelY = originY + sideFrameW * scale;
                double transomBottomY = originY + (sideFrameW + transomH) * scale;
                DrawCADDimensionVertical(originX + w * scale + 15, transomPanelY, transomBottomY, "Transom H-" + transomH.ToString("F0"), dimLocal, 12);
            }

            // The bottom dimension measures u upward from the floor line, i.e. the strip under the
            // leaves.
            if (!isFrameOnly)
            {
                // Bottom leg detail
                DrawCADDimensionVertical(originX - 18, originY + h * scale - u * scale, originY + h * scale, u.ToString("F0"), dimLocal, -12);

                // Infill detail
                double infillX = originX + w * scale / 2;
                // Without a transom, the infill symbol centre sits 70 px above the floor line at
                // mid-width.
                double infillY = originY + h * scale - 70; 
                // With a transom, the symbol is placed 60 px above the leaf bottom, since originY
                // + (topRailHeight + availableDoorH)·scale equals originY + (h - u)·scale.
                if (hasTransom)
                    infillY = originY + topRailHeight * scale + availableDoorH * scale - 60;

                // Draw hexagonal honeycomb mesh unless the infill is None
                if (!string.Equals(infill, "None", StringComparison.OrdinalIgnoreCase))
                {
                    // Draw hexagonal honeycomb background circle
                    Ellipse infillBg = new Ellipse { Width = 50, Height = 50, Stroke = Brushes.White, StrokeThickness = 1.5, Fill = new SolidColorBrush(Color.FromRgb(10, 10, 14)) };
                    // The 50 px background circle is centred on the infill point by subtracting
                    // its 25 px radius.
                    Canvas.SetLeft(infillBg, infillX - 25); Canvas.SetTop(infillBg, infillY - 25);
                    doorCanvas.Children.Add(infillBg);
                    // The honeycomb is drawn after the circle so that it appears on top of the
                    // dark fill, centred on the same point.
                    DrawHexagonalHoneycombMesh(infillX, infillY, 24, 5);
                    // The leader runs down-right from the symbol to the infill label, which ends
                    // in " In-Fill".
                    DrawCADLine(infillX + 15, infillY + 15, infillX + 50, infillY + 50, Brushes.White, 0.75);
                    DrawCADText(infill + " In-Fill", infillX + 55, infillY + 45, 10, Brushes.LightGray);
                }

                // Hinge Details
                if (drawHinges)
                {
                    bool handingIsLeft = handing.StartsWith("L");
                    // The hinge axis is drawn 25 px outside the frame on the hinge side: left of
                    // the frame for "L" handing, right of it otherwise. The labels are shifted to
                    // the outer side of the axis.
                    double hingeX = handingIsLeft ? originX - 25 : originX + w * scale + 25;
                    double detailTextOff = handingIsLeft ? -15 : 12;

                    // Hinge axis dashed line
                    DrawCADLine(hingeX, originY + topRailHeight * scale, hingeX, originY + h * scale, dimLocal, 0.75);
                    // The axis runs from the leaf top down to the floor line, with a tick at its
                    // top end.
                    DrawCADTickSlash(hingeX, originY + topRailHeight * scale);

                    // Typical CAD elevation offsets placing tick slashes on axes
                    double y1_top = originY + (topRailHeight + 150) * scale;
                    // The ticks are measured in mm from the leaf top and bottom. With
                    // topRailHeight = 43 and availableDoorH = 2047, the upper ticks fall at 193,
                    // 295, 545 and 647 mm. The lower ticks fall at 1940, 1838, 1107 and 1005 mm
                    // from the frame top.
                    double y1_bot = originY + (topRailHeight + 150 + 102) * scale; // top+102
                    double y2_gap = originY + (topRailHeight + 150 + 102 + 250) * scale;
                    double y2_bot = originY + (topRailHeight + 150 + 102 + 250 + 102) * scale;
                    double y3_bot = originY + (topRailHeight + availableDoorH - 150 - 102) * scale; // bottom-102
                    double y3_axis = originY + (topRailHeight + availableDoorH - 150) * scale;
                    // y4_piv lies above y5_bot because it subtracts a further 102 mm. Both are
                    // counted up from the bottom tick at y3_axis, not down from the top.
                    double y4_piv = originY + (topRailHeight + availableDoorH - 150 - 102 - 731 - 102) * scale;
                    double y5_bot = originY + (topRailHeight + availableDoorH - 150 - 102 - 731) * scale;

                    // Structural tick slashes
                    DrawCADTickSlash(hingeX, y1_top);
                    DrawCADTickSlash(hingeX, y1_bot);
                    DrawCADTickSlash(hingeX, y2_gap);
                    DrawCADTickSlash(hingeX, y2_bot);
                    DrawCADTickSlash(hingeX, y4_piv);
                    DrawCADTickSlash(hingeX, y5_bot);
                    DrawCADTickSlash(hingeX, y3_bot);
                    DrawCADTickSlash(hingeX, y3_axis);
                    // The last tick marks the floor line, closing the chain of ticks.
                    DrawCADTickSlash(hingeX, originY + h * scale);

                    // Dimension labels
                    DrawCADText("90", hingeX + detailTextOff, originY + (topRailHeight + 45) * scale, 8, dimLocal);
                    DrawCADText("102", hingeX + detailTextOff, y1_top + 15 * scale, 8, dimLocal);
                    DrawCADText("250", hingeX + detailTextOff, y1_bot + 100 * scale, 8, dimLocal);
                    DrawCADText("102", hingeX + detailTextOff, y2_gap + 15 * scale, 8, dimLocal);
                    DrawCADText("731", hingeX + detailTextOff, y2_bot + 200 * scale, 8, dimLocal);
                    DrawCADText("102", hingeX + detailTextOff, y4_piv + 15 * scale, 8, dimLocal);
                    DrawCADText("731", hingeX + detailTextOff, y5_bot + 200 * scale, 8, dimLocal);
                    DrawCADText("102", hingeX + detailTextOff, y3_bot + 15 * scale, 8, dimLocal);
                    DrawCADText("150", hingeX + detailTextOff, y3_axis + 30 * scale, 8, dimLocal);
                }
            }

            // ==========================================
            // 6. SECTION B VIEW (Sided) - Located Right
            // ==========================================
            double sectBX = originX + w * scale + 110;
            // The side section sits 110 px right of the frame. It shares originY, so its floor
            // line at sectBY + h·scale is level with the elevation's floor line.
            double sectBY = originY;
            // The leaf profile is drawn with a fixed 45 mm depth and centred within the j depth in
            // both sections.
            double stileDepthPx = 45 * scale; // Standard extruded Stile/Lipped Plate Metal
            // In this section, j is drawn horizontally as the profile width.
            double jHeightPx = j * scale;

            if (!isLeafOnly)
            {
                // Floor slab profile
                PointCollection floorPoints = new PointCollection();
                // The eight points trace a band j wide and 40 mm deep. Below it is a narrower lip,
                // stepped in 15 mm on each side, reaching 55 mm down from sectBY.
                floorPoints.Add(new Point(sectBX, sectBY));
                floorPoints.Add(new Point(sectBX + jHeightPx, sectBY));
                floorPoints.Add(new Point(sectBX + jHeightPx, sectBY + 40 * scale));
                floorPoints.Add(new Point(sectBX + jHeightPx - 15 * scale, sectBY + 40 * scale));
                floorPoints.Add(new Point(sectBX + jHeightPx - 15 * scale, sectBY + 55 * scale));
                floorPoints.Add(new Point(sectBX + 15 * scale, sectBY + 55 * scale));
                floorPoints.Add(new Point(sectBX + 15 * scale, sectBY + 40 * scale));
                floorPoints.Add(new Point(sectBX, sectBY + 40 * scale));

                Polygon floorPoly = new Polygon
                {
                    Points = floorPoints,
                    Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                    Stroke = Brushes.Gray,
                    StrokeThickness = 0.8
                };
                doorCanvas.Children.Add(floorPoly);

                // Cross section of inverted channel floor sill
                Rectangle invertedChannel = new Rectangle
                {
                    Width = jHeightPx,
                    Height = 40 * scale,
                    Fill = new SolidColorBrush(Color.FromRgb(28, 28, 35)),
                    Stroke = Brushes.DimGray,
                    StrokeThickness = 0.5
                };
                Canvas.SetLeft(invertedChannel, sectBX);
                // The channel sits directly above sectBY, 40 mm tall and j wide, so it meets the
                // top edge of the polygon.
                Canvas.SetTop(invertedChannel, sectBY - 40 * scale);
                doorCanvas.Children.Add(invertedChannel);

                // Inverted C hatch lines
                for (double chX = sectBX + 5; chX < sectBX + jHeightPx; chX += 12)
                {
                    // The hatch lines run every 12 px across the channel, each leaning 8 px from
                    // its bottom to its top.
                    DrawCADLine(chX, sectBY, chX + 8, sectBY - 40 * scale, Brushes.DimGray, 0.5);
                }

                // Jamb detail callout line
                DrawCADLine(sectBX + jHeightPx / 2, sectBY + 20 * scale, sectBX + jHeightPx + 45, sectBY - 10, Brushes.White, 0.75);
                // The leader starts inside the profile at mid-depth and ends beside the labels, 45
                // px past the section's right edge.
                DrawCADText("Top Jamb", sectBX + jHeightPx + 50, sectBY - 15, 10, Brushes.LightGray, FontWeights.Bold);
                // frameThk is printed with default number formatting, so a whole value shows no
                // decimals.
                DrawCADText(string.Format("Door Frame {0}mm. THK", frameThk), sectBX + jHeightPx + 50, sectBY - 3, 10, Brushes.LightGray);

                // Anchor holes drawn along section wall profiles
                for (double anchY = sectBY + 150 * scale; anchY < sectBY + h * scale; anchY += (h / 3.0) * scale)
                {
                    Rectangle anchorHole = new Rectangle { Width = 12 * scale, Height = 8 * scale, Fill = Brushes.DarkGray, Stroke = Brushes.DimGray };
                    // The anchor rows follow the same 150 mm start and h/3 step as the elevation
                    // holes, so both views show the same heights. Each hole is centred on the
                    // section's left edge.
                    Canvas.SetLeft(anchorHole, sectBX - 6 * scale);
                    Canvas.SetTop(anchorHole, anchY - 4 * scale);
                    doorCanvas.Children.Add(anchorHole);

                    // Offset leader callout
                    DrawCADLine(sectBX, anchY, sectBX - 20, anchY - 10, Brushes.White, 0.5);
                    // Each anchor label ends roughly 75 px left of the section, on the outer side.
                    DrawCADText("Anchor Hole", sectBX - 75, anchY - 15, 8, Brushes.LightGray);
                }

                // Transom in Section B
                if (hasTransom)
                {
                    // The transom pane in section has the 45 mm stile depth and starts one face
                    // width below sectBY, mirroring the elevation.
                    double sectB_transomY = sectBY + sideFrameW * scale;
                    Rectangle sectBGlass = new Rectangle { Width = stileDepthPx, Height = transomH * scale, Fill = new SolidColorBrush(Color.FromRgb(20, 24, 30)), Stroke = Brushes.Gray };
                    Canvas.SetLeft(sectBGlass, sectBX + (jHeightPx - stileDepthPx) / 2.0);
                    Canvas.SetTop(sectBGlass, sectB_transomY);
                    doorCanvas.Children.Add(sectBGlass);

                    if (transomType.Contains("Glass"))
                    {
                        // This uses the same translucent glass fill as the elevation pane when the
                        // type contains "Glass".
                        sectBGlass.Fill = new SolidColorBrush(Color.FromArgb(60, 56, 189, 248));
                    }

                    // The rail below the section pane spans the full j depth and is 45 mm tall,
                    // matching the elevation's intermediate rail.
                    double sectBIntermediateHeaderY = sectB_transomY + transomH * scale;
                    Rectangle sectBIntermediateHeader = new Rectangle
                    {
                        Width = jHeightPx,
                        Height = 45 * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                        Stroke = Brushes.Gray
                    };
                    Canvas.SetLeft(sectBIntermediateHeader, sectBX);
                    Canvas.SetTop(sectBIntermediateHeader, sectBIntermediateHeaderY);
                    doorCanvas.Children.Add(sectBIntermediateHeader);
                }
            }

            if (!isFrameOnly)
            {
                // Leaf section profile
                double leafSectBX = sectBX + (jHeightPx - stileDepthPx) / 2.0;
                // The leaf profile in section starts topRailHeight below sectBY and runs
                // availableDoorH, so it lines up with the leaves in the elevation.
                double leafSectBY = sectBY + topRailHeight * scale;

                Rectangle leafProfile = new Rectangle
                {
                    Width = stileDepthPx,
                    Height = availableDoorH * scale,
                    Fill = new SolidColorBrush(Color.FromRgb(20, 24, 30)),
                    Stroke = new SolidColorBrush(Color.FromRgb(99, 102, 241)),
                    StrokeThickness = 1.0
                };
                Canvas.SetLeft(leafProfile, leafSectBX);
                Canvas.SetTop(leafProfile, leafSectBY);
                doorCanvas.Children.Add(leafProfile);

                // Cross-hatching
                DrawCrossHatching(leafSectBX, leafSectBY, stileDepthPx, availableDoorH * scale);

                // Callout in Section view
                DrawCADLine(leafSectBX + stileDepthPx / 2, leafSectBY + availableDoorH * scale * 0.4, sectBX + jHeightPx + 40, leafSectBY + availableDoorH * scale * 0.4, Brushes.White, 0.75);
                // The infill leader is drawn at 40% of the leaf height, and its label sits 12 px
                // above the leader's end.
                DrawCADText(infill + " In-Fill", sectBX + jHeightPx + 45, leafSectBY + availableDoorH * scale * 0.4 - 12, 10, Brushes.LightGray, FontWeights.Bold);
            }

            // FFL line
            DrawCADLine(sectBX - 20, sectBY + h * scale, sectBX + jHeightPx + 20, sectBY + h * scale, Brushes.White, 1.5);
            // The floor line extends 20 px beyond each side of the section and is labelled "FFL"
            // at its right end.
            DrawCADText("FFL", sectBX + jHeightPx + 5, sectBY + h * scale + 5, 10, Brushes.White, FontWeights.Bold);

            // Inner down section primary pointing arrow
            Polygon secArrowInner = new Polygon { Fill = Brushes.White };
            // The three points form a triangle whose tip touches the floor line at the section's
            // right edge, with its 12 px wide base 10 px above.
            secArrowInner.Points.Add(new Point(sectBX + jHeightPx, sectBY + h * scale));
            secArrowInner.Points.Add(new Point(sectBX + jHeightPx - 6, sectBY + h * scale - 10));
            secArrowInner.Points.Add(new Point(sectBX + jHeightPx + 6, sectBY + h * scale - 10));
            doorCanvas.Children.Add(secArrowInner);

            // The title is roughly centred under the section, 40 px below the floor line.
            DrawCADText("SECTION - B", sectBX + jHeightPx / 2 - 40, sectBY + h * scale + 40, 12, Brushes.White, FontWeights.Bold);

            // ==========================================
            // 7. SECTION THRU A-A - Located Bottom
            // ==========================================
            double sectAX = originX;
            // The plan section starts 130 px below the elevation's floor line, leaving room for
            // the elevation title at +50.
            double sectAY = originY + h * scale + 130; // Below Elevation View
            // The plan depth reuses the j pixel length, so both sections show the same depth.
            double secDepthA = jHeightPx;

            // Left side frame wall Section
            if (!isLeafOnly)
            {
                // The two wall pieces are each one face width wide, at the frame's outer edges,
                // matching the jambs above them.
                Rectangle wallLeft = new Rectangle { Width = sideFrameW * scale, Height = secDepthA, Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)), Stroke = Brushes.Gray, StrokeThickness = 0.5 };
                Canvas.SetLeft(wallLeft, sectAX);
                Canvas.SetTop(wallLeft, sectAY);
                doorCanvas.Children.Add(wallLeft);

                Rectangle wallRight = new Rectangle { Width = sideFrameW * scale, Height = secDepthA, Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)), Stroke = Brushes.Gray, StrokeThickness = 0.5 };
                Canvas.SetLeft(wallRight, sectAX + w * scale - sideFrameW * scale);
                Canvas.SetTop(wallRight, sectAY);
                doorCanvas.Children.Add(wallRight);
            }

            // Leaf section inside frame
            if (!isFrameOnly)
            {
                // The leaf band is centred within the depth: it is offset (j - 45)·scale / 2 from
                // the section top.
                double leafAY = sectAY + (secDepthA - stileDepthPx) / 2.0;
                double leafAX = sectAX + (sideFrameW + sideClear) * scale;

                // A single band covers the whole leaf run, including the gap for two-leaf layouts,
                // because it uses totalLeafW.
                Rectangle leafProfileA = new Rectangle { Width = totalLeafW * scale, Height = stileDepthPx, Fill = new SolidColorBrush(Color.FromRgb(20, 24, 30)), Stroke = new SolidColorBrush(Color.FromRgb(99, 102, 241)), StrokeThickness = 1 };
                Canvas.SetLeft(leafProfileA, leafAX);
                Canvas.SetTop(leafProfileA, leafAY);
                doorCanvas.Children.Add(leafProfileA);

                // Crosshatching
                DrawCrossHatching(leafAX, leafAY, totalLeafW * scale, stileDepthPx);

                // P-Handle ticks
                if (drawHandle)
                {
                    // For a single leaf, the handle sits 40 mm in from the leaf run's right end.
                    double handleX = leafAX + totalLeafW * scale - 40 * scale;
                    // For double leaves, the handle is placed relative to the first half of the
                    // run. For every other non-single type it uses activeLeafW measured from the
                    // left edge, whatever the handing.
                    double panelWForHandle = (leafType == "Double") ? totalLeafW / 2.0 : activeLeafW;
                    if (leafType != "Single")
                    {
                        // Here the handle sits 20 mm left of the first panel's right edge.
                        handleX = leafAX + panelWForHandle * scale - 20 * scale;
                    }
                    // P-Handle outerside, P-Handle innerside
                    Rectangle pHouter = new Rectangle { Width = 6 * scale, Height = 40 * scale, Fill = Brushes.Silver, Stroke = Brushes.DimGray };
                    // The outer grip is drawn 40 mm tall directly above the leaf band.
                    Canvas.SetLeft(pHouter, handleX);
                    Canvas.SetTop(pHouter, leafAY - 40 * scale);
                    doorCanvas.Children.Add(pHouter);

                    Rectangle pHinner = new Rectangle { Width = 6 * scale, Height = 40 * scale, Fill = Brushes.Silver, Stroke = Brushes.DimGray };
                    // The inner grip starts at the band's lower edge, mirroring the outer one
                    // below the leaf.
                    Canvas.SetLeft(pHinner, handleX);
                    Canvas.SetTop(pHinner, leafAY + stileDepthPx);
                    doorCanvas.Children.Add(pHinner);
                }
            }

            // Final Section label
            DrawCADText("SECTION THRU - A", sectAX + w * scale / 2 - 60, sectAY + secDepthA + 20, 12, Brushes.White, FontWeights.Bold);
        }
    }
}
