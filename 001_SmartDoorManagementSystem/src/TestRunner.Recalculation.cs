/*
 * Recalculates a complete door quote and redraws the door drawing from whatever the window's
 * inputs hold at the moment it is called. It reads the sizes and selections, subtracts the
 * clearances, works out leaf widths and height, and turns sheet areas into steel weights and
 * prices using the chosen material rows. Glass, infill and other-material rates are looked up in
 * the db lists, and hardware rows are read from panelHardwareRows by grid column. Each extra
 * charge is taken either as a percentage of the production subtotal or as a fixed amount. Every
 * cost label is then written and DrawCADLayoutCanvas receives the adjusted geometry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Management;
using System.Linq;

namespace SmartDoorManagementSystem 
{
    public partial class TestRunner : Window
    {
        // Live CAD & Hardware Recalculation Engine
        private void RecalculateAndRedraw()
        {
            // All steps share one try block. If any step throws, the labels already written in
            // this pass keep their new text, later labels keep their old text, and no redraw
            // happens.
            try
            {
                // Nothing is computed or drawn while any named control is still null or any listed
                // combo has no selection. The method simply returns and the previous figures stay
                // on screen.
                if (txtWidth == null || txtHeight == null || txtJamb == null || txtUndercut == null ||
                    cbDoorType == null || cbLeafType == null || cbSkinType == null || cbCoreInfill == null ||
                    cbHanding == null || cbTransomType == null || cbTransomGlassType == null ||
                    cbVisionType == null || cbVisionGlassType == null || cbVisionQty == null ||
                    cbMaterialType == null || cbMaterialGrade == null || cbLeafMat == null || cbFrameMat == null ||
                    panelHardwareRows == null || lblTotalHardwareSelectionCost == null || 
                    txtActiveLeafW == null || rbLaborPct == null || rbLaborRate == null ||
                    cbDoorType.SelectedItem == null || cbLeafType.SelectedItem == null || 
                    cbTransomType.SelectedItem == null || cbVisionType.SelectedItem == null || 
                    cbHanding.SelectedItem == null || cbSkinType.SelectedItem == null || 
                    cbCoreInfill.SelectedItem == null || cbVisionQty.SelectedItem == null || 
                    cbTransomGlassType.SelectedItem == null || cbVisionGlassType.SelectedItem == null || 
                    cbMaterialType.SelectedItem == null || cbMaterialGrade.SelectedItem == null)
                    return;

                // These starting values survive only where no TryParse overwrites them. A failed
                // double.TryParse writes 0, so an empty labour or markup box gives 0 rather than
                // 25. visW and visH keep 450 and 600 only when there is no vision panel.
                double labor = 0, markup = 25, transomH = 0, visW = 450, visH = 600;
                double w, h, jamb;
                double.TryParse(txtWidth.Text, out w);
                double.TryParse(txtHeight.Text, out h);
                double.TryParse(txtJamb.Text, out jamb);
                double undercut;
                double.TryParse(txtUndercut.Text, out undercut);
                // The bottom type falls back to "Under cut" when its combo is absent or empty.
                // "Bottom Frame" forces the undercut to 0 and also adds a bottom rail to the frame
                // length further down.
                var selBottom = cbBottomType != null && cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut";
                if (selBottom == "Bottom Frame") undercut = 0;
                
                double.TryParse(txtLabor.Text, out labor);
                double.TryParse(txtMarkup.Text, out markup);

                // Unparseable sizes read as 0, so this also stops the calculation when the width
                // or height box is empty. For example, w = 100 returns but w = 101 continues.
                if (w <= 100 || h <= 100) return;

                // === IS/ISO 4020:2001 CLEARANCE ADJUSTMENT ===
                double widthClearance = GetWidthClearance();
                // The clearances are subtracted from the entered opening size. Everything after
                // this point, including the frame length and the drawing, uses the reduced w_cad
                // and h_cad.
                double heightClearance = GetHeightClearance();
                
                // Calculate adjusted CAD dimensions (physical leaf size)
                double w_cad = w - widthClearance;
                double h_cad = h - heightClearance;
                
                // Ensure minimum valid dimensions
                if (w_cad < 100) w_cad = w; // Fallback to original if too small
                // If subtracting a clearance would leave less than 100 mm, that dimension uses the
                // uncut entered size instead. Width and height are checked independently.
                if (h_cad < 100) h_cad = h;
                
                // Update clearance preview label
                if (lblClearancePreview != null)
                {
                    // The preview is orange whenever either clearance is positive. It shows the
                    // rounded final size and the amounts subtracted.
                    if (widthClearance > 0 || heightClearance > 0)
                    {
                        lblClearancePreview.Text = $"Final: {w_cad:F0} × {h_cad:F0} mm\n(-{widthClearance:F0}W, -{heightClearance:F0}H)";
                        lblClearancePreview.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22)); // Orange
                    }
                    else
                    {
                        lblClearancePreview.Text = $"Final: {w_cad:F0} × {h_cad:F0} mm (No clearance)";
                        lblClearancePreview.Foreground = new SolidColorBrush(Color.FromRgb(165, 180, 252)); // Indigo
                    }
                }

                var selDoor = cbDoorType.SelectedItem.ToString();
                var selLeaf = cbLeafType.SelectedItem.ToString();
                var selSkin = cbSkinType.SelectedItem.ToString();
                var selInfill = cbCoreInfill.SelectedItem.ToString();
                var selHanding = cbHanding.SelectedItem.ToString();
                var selTransom = cbTransomType.SelectedItem.ToString();
                var selVision = cbVisionType.SelectedItem.ToString();
                var selVisQty = cbVisionQty.SelectedItem.ToString();

                // Transom and vision options are matched against exact combo strings. Any item
                // other than "None" counts as present, and only then are its size boxes read.
                bool hasTransom = selTransom != "None";
                if (hasTransom) double.TryParse(txtTransomH.Text, out transomH);
                
                bool hasVision = selVision != "None";
                if (hasVision) { 
                    double.TryParse(txtVisW.Text, out visW); 
                    double.TryParse(txtVisH.Text, out visH); 
                }

                // Read hardware drilling holes mapping with IS 10918 detection
                bool hasHinges = false, hasStrike = false, hasClosing = false, hasClosers = false;
                bool hasDeadBolt = false;
                // hingeLeaves stays 4 when no row has the "Hinges" category. If several rows do,
                // the last one's quantity wins.
                int hingeLeaves = 4;
                double hardwareHoleCount = 0;

                // Each hardware row is a Grid whose children are found by column: column 1 holds
                // the category combo (cmbBrand), column 2 holds the model combo and column 5 holds
                // the quantity box. The same column layout is read again by the price and
                // other-materials scans below.
                foreach (UIElement child in panelHardwareRows.Children)
                {
                    if (child is Grid hwRow)
                    {
                        ComboBox cmbBrand = null, cmbModel = null;
                        TextBox txtQty = null;
                        foreach (var c in hwRow.Children)
                        {
                            if (c is ComboBox cb)
                            {
                                if (Grid.GetColumn(cb) == 1) cmbBrand = cb;
                                else if (Grid.GetColumn(cb) == 2) cmbModel = cb;
                            }
                            if (c is TextBox txt && Grid.GetColumn(txt) == 5)
                                txtQty = txt;
                        }

                        if (cmbBrand != null && cmbBrand.SelectedItem != null)
                        {
                            string cat = cmbBrand.SelectedItem.ToString();
                            int qty = 1;
                            // qty starts at 1 for rows without a quantity box. When the box exists
                            // but does not parse as an integer, TryParse sets qty to 0.
                            if (txtQty != null) int.TryParse(txtQty.Text, out qty);

                            // Categories are matched exactly and case-sensitively. "Handle" sets
                            // hasStrike, "Lock" sets hasClosing, and both closer spellings set
                            // hasClosers. These flags are only passed on to the drawing call.
                            switch (cat)
                            {
                                case "Hinges":
                                    hasHinges = true;
                                    hingeLeaves = qty;
                                    break;
                                case "Handle":
                                    hasStrike = true;
                                    break;
                                case "Lock":
                                    hasClosing = true;
                                    if (cmbModel != null && cmbModel.SelectedItem != null)
                                    {
                                        string modelStr = cmbModel.SelectedItem.ToString().ToLower();
                                        // A lock adds two holes per unit when its model text
                                        // contains any of these words, ignoring case.
                                        if (modelStr.Contains("deadbolt") || modelStr.Contains("lever") || modelStr.Contains("mortise") || modelStr.Contains("knob"))
                                            hardwareHoleCount += qty * 2;
                                    }
                                    break;
                                case "Bolt Hardware":
                                    // IS 10918 Special Drilling Detection: Flush bolts get extra holes
                                    if (cmbModel != null && cmbModel.SelectedItem != null)
                                    {
                                        string modelStr = cmbModel.SelectedItem.ToString().ToLower();
                                        // Only bolt models whose text contains "flush" set
                                        // hasDeadBolt. Other bolt models leave every flag
                                        // unchanged.
                                        if (modelStr.Contains("flush"))
                                        {
                                            hasDeadBolt = true;
                                            hardwareHoleCount += qty * 1; // Extra overlapping holes
                                        }
                                    }
                                    break;
                                case "Closing Device":
                                case "Door Closer":
                                    hasClosers = true;
                                    break;
                            }
                        }
                    }
                }

                // Leaf and frame material rows (defaults when nothing is selected)
                MaterialRow leafRow = new MaterialRow { Thickness = 1.0, PerKgRate = 2.8, Density = 7850.0 };
                if (cbLeafMat.SelectedItem != null)
                    leafRow = ((KeyValuePair<string, MaterialRow>)cbLeafMat.SelectedItem).Value;
                MaterialRow frmRow = new MaterialRow { Thickness = 1.5, PerKgRate = 2.6, Density = 7850.0 };
                if (cbFrameMat.SelectedItem != null)
                    frmRow = ((KeyValuePair<string, MaterialRow>)cbFrameMat.SelectedItem).Value;

                // Clearances and gaps from the design logic
                double sideClear = designLogic != null ? designLogic.LeafSideClearance : 3.0;
                double topClear = designLogic != null ? designLogic.LeafTopClearance : 3.0;
                double faceW = designLogic != null && designLogic.FrameFaceWidth > 0 ? designLogic.FrameFaceWidth : 40;
                double gapBetween = designLogic != null && designLogic.LeafBetweenGap > 0 ? designLogic.LeafBetweenGap : 4;

                // Structural calculations
                double effW_offset = hasTransom ? (faceW + transomH + 45.0) : (faceW + topClear);
                
                // IS/ISO 4020:2001 - Use adjusted CAD heights for leaf calculation
                double leafH = h_cad - effW_offset - undercut;
                // Both frame faces and both side clearances come off the width. For example, w_cad
                // 1000 gives 1000 − 80 − 6 = 914. With no transom and a 5 mm undercut, h_cad 2100
                // gives leafH 2100 − 43 − 5 = 2052.
                double singleLeafWidth = w_cad - 2.0 * faceW - 2.0 * sideClear;
                
                // Dynamic Leaf & Half width thresholds (checked early so weight uses adjusted dimensions)
                double activeLeafW = 1002;
                // activeLeafW stays at 1002 for every leaf type except "Leaf & Half", and it is
                // still passed to the drawing in those cases.
                const double fixedLeafW = 150.0; // 150mm Fixed Leaf
                const double minActive = 200.0;  // 200mm Active Leaf minimum

                double totalMajorRunningW = singleLeafWidth;
                double fixedLeafActualW_init = 0;
                if (selLeaf == "Double")
                {
                    // For a double door, the gap between leaves also comes off before halving. For
                    // example, (1000 − 80 − 6 − 4) / 2 = 455 mm per leaf.
                    totalMajorRunningW = (w_cad - 2.0 * faceW - 2.0 * sideClear - gapBetween) / 2.0;
                }
                else if (selLeaf == "Leaf & Half")
                {
                    // The typed active width is clamped so that at least 150 mm remains for the
                    // fixed leaf and the active leaf is at least 200 mm. The fixed leaf takes all
                    // the rest. For example, availableW 1110 with 1002 typed clamps to 960,
                    // leaving a fixed leaf of 150. An empty box parses as 0 and is raised to 200.
                    double.TryParse(txtActiveLeafW.Text, out activeLeafW);
                    double availableW = w_cad - 2.0 * faceW - 2.0 * sideClear - gapBetween;
                    if (availableW < (minActive + fixedLeafW))
                    {
                        // When less than 350 mm is available, the typed value is ignored. The
                        // space is split 60/40 instead, with each share floored at its own
                        // minimum.
                        activeLeafW = Math.Max(minActive, availableW * 0.6);
                        fixedLeafActualW_init = Math.Max(fixedLeafW, availableW * 0.4);
                    }
                    else
                    {
                        double maxActiveForWall = availableW - fixedLeafW;
                        if (activeLeafW > maxActiveForWall) activeLeafW = maxActiveForWall;
                        if (activeLeafW < minActive) activeLeafW = minActive;
                        
                        fixedLeafActualW_init = availableW - activeLeafW;
                    }
                    totalMajorRunningW = activeLeafW;
                }

                // Costs are not computed when the running leaf width or the leaf height is 50 mm
                // or less, which can happen with a tall transom or large clearances.
                if (totalMajorRunningW <= 50 || leafH <= 50) return;

                // Leaf sheet area: skin faces plus edge returns
                int skinSides = (selSkin == "Double") ? 2 : 1;
                double edgeReturn = 90.0;
                if (string.Equals(selInfill, "Rockwool", StringComparison.OrdinalIgnoreCase)) edgeReturn = 300.0;

                double leafSheetAreaSqM = 0;
                if (selLeaf == "Single")
                {
                    // Sheet area is the skin faces plus an edge return along the perimeter,
                    // converted from mm² to m². For example, two skins on 914 × 2052 give
                    // 3,751,056 + 180 × 2966 = 4,284,936 mm², which is 4.285 m².
                    leafSheetAreaSqM = (skinSides * totalMajorRunningW * leafH + 2.0 * edgeReturn * (totalMajorRunningW + leafH)) / 1000000.0;
                }
                else if (selLeaf == "Double")
                {
                    // Both leaves of a double door have the same width, so the single-leaf figure
                    // is doubled.
                    leafSheetAreaSqM = 2.0 * (skinSides * totalMajorRunningW * leafH + 2.0 * edgeReturn * (totalMajorRunningW + leafH)) / 1000000.0;
                }
                else
                {
                    // For "Leaf & Half", the active leaf and fixed leaf are costed separately and
                    // then added together.
                    double activeSheetSqM = (skinSides * activeLeafW * leafH + 2.0 * edgeReturn * (activeLeafW + leafH)) / 1000000.0;
                    double fixedSheetSqM = (skinSides * fixedLeafActualW_init * leafH + 2.0 * edgeReturn * (fixedLeafActualW_init + leafH)) / 1000000.0;
                    leafSheetAreaSqM = activeSheetSqM + fixedSheetSqM;
                }
                // Weight is area × thickness converted to metres × density. For example, 4.285 m²
                // × 0.001 × 7850 = 33.64 kg, which at the default rate of 2.8 costs 94.18.
                double leafWeightKg = leafSheetAreaSqM * (leafRow.Thickness / 1000.0) * leafRow.Density;

                // Frame Weight: running length of jambs/heads times developed profile width
                bool hasBottomFrame = selBottom == "Bottom Frame";
                double frameLengthM;
                // The frame runs up both jambs and once across the head. A transom adds a second
                // cross member, and a bottom frame adds the sill. For example, h 2100 and w 1000
                // with neither give 5.2 m.
                if (hasTransom)
                    frameLengthM = hasBottomFrame ? (2.0 * h_cad + 3.0 * w_cad) / 1000.0 : (2.0 * h_cad + 2.0 * w_cad) / 1000.0;
                else
                    frameLengthM = hasBottomFrame ? (2.0 * h_cad + 2.0 * w_cad) / 1000.0 : (2.0 * h_cad + w_cad) / 1000.0;

                double profileWidthM;
                // With Rockwool, the developed profile width is the jamb depth × 4.2. Otherwise it
                // is the jamb plus 150 mm, e.g. a 100 mm jamb gives 0.25 m.
                if (string.Equals(selInfill, "Rockwool", StringComparison.OrdinalIgnoreCase))
                    profileWidthM = jamb * 4.2 / 1000.0;
                else
                    profileWidthM = (jamb + 150.0) / 1000.0;

                double frameAreaSqM = frameLengthM * profileWidthM;
                // This is priced the same way as the leaf. For example, 5.2 m × 0.25 m = 1.3 m², ×
                // 0.0015 × 7850 = 15.31 kg, × 2.6 = 39.80.
                double frameWeightKg = frameAreaSqM * (frmRow.Thickness / 1000.0) * frmRow.Density;
                double frameMetalPrice = frameWeightKg * frmRow.PerKgRate;

                // Infill Cost
                double infillRate = 0;
                // The first infill row whose type matches ignoring case supplies the rate. If no
                // row matches, the core costs 0.
                foreach (var i in db.InfillItems)
                {
                    if (i.InfillType.Equals(selInfill, StringComparison.OrdinalIgnoreCase))
                    {
                        infillRate = i.RatePerSqM;
                        break;
                    }
                }
                // Core area counts one face per leaf, with no edge returns. It is the sum of the
                // two widths for "Leaf & Half" and doubled for "Double".
                double panelAreaSqM = (totalMajorRunningW * leafH / 1000000.0);
                if (selLeaf == "Double") panelAreaSqM *= 2;
                else if (selLeaf == "Leaf & Half") panelAreaSqM = ((activeLeafW * leafH) + (fixedLeafActualW_init * leafH)) / 1000000.0;
                
                double coreMaterialCost = panelAreaSqM * infillRate;

                // Leaf Cost
                double leafMetalPrice = leafWeightKg * leafRow.PerKgRate;

                // Steel transom panels are charged as leaf metal
                if (hasTransom)
                {
                    if (selTransom == "Fixed Steel")
                    {
                        // A steel transom spans the full adjusted width. It is charged as leaf
                        // metal on the leaf material row, with one or two skins, and it also
                        // receives infill at the leaf's core rate.
                        double transomAreaSqM = transomH * w_cad / 1000000.0;
                        double transomSkins = selSkin == "Double" ? 2.0 : 1.0;
                        double transomWeightKg = transomAreaSqM * transomSkins * (leafRow.Thickness / 1000.0) * leafRow.Density;
                        leafMetalPrice += transomWeightKg * leafRow.PerKgRate;
                        coreMaterialCost += transomAreaSqM * infillRate;
                    }
                    else if (selTransom == "Steel Louvers")
                    {
                        double louverAreaSqM = transomH * w_cad / 1000000.0;
                        // Louvers are costed as two sheets of the transom area, whatever the skin
                        // choice, and they get no infill.
                        double louverSheetSqM = louverAreaSqM * 2.0;
                        double louverWeightKg = louverSheetSqM * (leafRow.Thickness / 1000.0) * leafRow.Density;
                        leafMetalPrice += louverWeightKg * leafRow.PerKgRate;
                    }
                }

                string requirementCALC = (cbRequirement != null && cbRequirement.SelectedItem != null) ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
                // The requirement strings must match exactly. An absent or empty combo means a
                // complete set, which zeroes nothing.
                bool isDoorLeafOnly = requirementCALC == "Door Leaf only";
                bool isFrameOnly = requirementCALC == "Frame only";
                if (isDoorLeafOnly)
                {
                    frameMetalPrice = 0;
                    // The frame area is cleared along with its price because it also feeds the
                    // frame's powder-coating area below.
                    frameAreaSqM = 0;
                }
                if (isFrameOnly)
                {
                    // A frame-only order drops the leaf and core costs here. Glass and leaf powder
                    // coating are cleared separately further down.
                    leafMetalPrice = 0;
                    coreMaterialCost = 0;
                }

                // This material figure is leaf plus frame metal only. Core, glass and transom
                // panels are not included.
                double totalMaterialCost = leafMetalPrice + frameMetalPrice;
                lblTotalMaterialCost.Text = $"₹{totalMaterialCost:F2}";

                // Sum of the hardware row prices
                double totalHwCost = 0;
                // The first TextBlock in column 6 of each row is taken as that row's price after
                // the ₹ sign is removed. Text that does not parse counts as 0.
                foreach (UIElement child in panelHardwareRows.Children)
                {
                    if (child is Grid hwRow)
                    {
                        foreach (var c in hwRow.Children)
                        {
                            if (c is TextBlock tbPrice && Grid.GetColumn(tbPrice) == 6)
                            {
                                double rowPrice = 0;
                                double.TryParse(tbPrice.Text.Replace("₹", ""), out rowPrice);
                                totalHwCost += rowPrice;
                                break;
                            }
                        }
                    }
                }
                lblTotalHardwareSelectionCost.Text = $"₹{totalHwCost:F2}";

                double glCost = 0;

                // Transom & Vision Glass Rates from Admin Rates Matrix
                double visionGlRate = 85.0; 
                bool matchedVisionGlass = false;
                double visionThk = 6.0;
                if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null)
                {
                    double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out visionThk);
                }
                string visionGlType = cbVisionGlassType.SelectedItem != null ? cbVisionGlassType.SelectedItem.ToString() : "Single";
                
                // STRICT MATCHING: GlassType + Thickness
                foreach (var gr in db.GlassItems)
                {
                    if (gr.GlassType.Equals(visionGlType, StringComparison.OrdinalIgnoreCase) && 
                        Math.Abs(gr.Thickness - visionThk) < 0.01)
                    {
                        visionGlRate = gr.RatePerSqM;
                        matchedVisionGlass = true;
                        break;
                    }
                }
                
                // Fallback: just GlassType (should not happen in normal operation)
                if (!matchedVisionGlass)
                {
                    foreach (var gr in db.GlassItems)
                    {
                        if (gr.GlassType.Equals(visionGlType, StringComparison.OrdinalIgnoreCase))
                        {
                            visionGlRate = gr.RatePerSqM;
                            matchedVisionGlass = true;
                            break;
                        }
                    }
                }

                // The transom glass rate is found with the same two-pass lookup, using its own
                // type and thickness selections.
                double transomGlRate = 85.0; 
                bool matchedTransomGlass = false;
                double transomThk = 6.0;
                if (txtTransomGlassThk != null && txtTransomGlassThk.SelectedItem != null)
                {
                    double.TryParse(txtTransomGlassThk.SelectedItem.ToString(), out transomThk);
                }
                string transomGlType = cbTransomGlassType.SelectedItem != null ? cbTransomGlassType.SelectedItem.ToString() : "Single";
                
                // STRICT MATCHING: GlassType + Thickness
                foreach (var gr in db.GlassItems)
                {
                    if (gr.GlassType.Equals(transomGlType, StringComparison.OrdinalIgnoreCase) && 
                        Math.Abs(gr.Thickness - transomThk) < 0.01)
                    {
                        transomGlRate = gr.RatePerSqM;
                        matchedTransomGlass = true;
                        break;
                    }
                }
                
                // Fallback: just GlassType (should not happen in normal operation)
                if (!matchedTransomGlass)
                {
                    foreach (var gr in db.GlassItems)
                    {
                        if (gr.GlassType.Equals(transomGlType, StringComparison.OrdinalIgnoreCase))
                        {
                            transomGlRate = gr.RatePerSqM;
                            matchedTransomGlass = true;
                            break;
                        }
                    }
                }

                // Vision Glass Cost (Area/1000000 * Rate)
                double visPanelQty = (selLeaf != "Single" && selVisQty == "Double") ? 2.0 : 1.0;
                if (hasVision)
                {
                    double visMultiplier = (selVision == "Flush Type") ? 2.0 : 1.0;
                    // Area is converted from mm² to m², and "Flush Type" doubles the glass. For
                    // example, 450 × 600 = 0.27 m² × 85 = 22.95, or 45.90 when flush.
                    double visGlassPrice = visPanelQty * visMultiplier * ((visW * visH) / 1000000.0) * visionGlRate;
                    glCost += visGlassPrice;
                }
                
                if (selTransom == "Fixed Glass")
                {
                    // Transom glass width is the adjusted width less 100 mm. Glass louvers are
                    // charged for twice that area.
                    double transomGlassArea = (w_cad - 100) * transomH / 1000000.0;
                    glCost += transomGlassArea * transomGlRate;
                }
                else if (selTransom == "Glass Louver")
                {
                    double louverGlassArea = (w_cad - 100) * transomH / 1000000.0;
                    glCost += louverGlassArea * 2 * transomGlRate;
                }

                // Frame-only orders carry no glass at all, including transom glass.
                if (isFrameOnly) glCost = 0;

                // Powder Coating Area: leaf faces plus frame, converted to sq ft
                double leafPowderAreaSqM = 0;
                if (selLeaf == "Single")
                {
                    // Leaf powder area always counts both faces plus a fixed 90 mm edge band,
                    // whatever the skin or infill choice.
                    leafPowderAreaSqM = (2.0 * totalMajorRunningW * leafH + 90.0 * (totalMajorRunningW + leafH)) / 1000000.0;
                }
                else if (selLeaf == "Double")
                {
                    leafPowderAreaSqM = 2.0 * (2.0 * totalMajorRunningW * leafH + 90.0 * (totalMajorRunningW + leafH)) / 1000000.0;
                }
                else
                {
                    leafPowderAreaSqM = (2.0 * activeLeafW * leafH + 90.0 * (activeLeafW + leafH)) / 1000000.0
                        + (2.0 * fixedLeafActualW_init * leafH + 90.0 * (fixedLeafActualW_init + leafH)) / 1000000.0;
                }
                if (isFrameOnly) leafPowderAreaSqM = 0;

                // The frame's powder area is twice its sheet area.
                double framePowderAreaSqM = isDoorLeafOnly ? 0.0 : frameAreaSqM * 2.0;
                double powderAreaSqM = leafPowderAreaSqM + framePowderAreaSqM;
                // The total is converted from m² to ft² at 10.7639. For example, 5 m² becomes
                // 53.82 ft², which is the area the per-ft² rate is applied to.
                double powderAreaSqFt = powderAreaSqM * 10.7639;
                if (txtPowderArea != null)
                {
                    txtPowderArea.Text = $"{powderAreaSqFt:F2}";
                }

                // Parse Powder Coating Rate
                double powderRatePerSqFt = 30.0;
                if (txtPowderRate != null)
                {
                    double.TryParse(txtPowderRate.Text, out powderRatePerSqFt);
                }
                double powderPrice = powderAreaSqFt * powderRatePerSqFt;

                // Parse Additional Charges and Adjustments from Quote Mode
                double installPct = 2000.0;
                double transportPct = 1500.0;
                double additionalPct = 0.0;
                double wastagePct = 0.0;

                if (txtInstallation != null) double.TryParse(txtInstallation.Text, out installPct);
                if (txtTransportation != null) double.TryParse(txtTransportation.Text, out transportPct);
                if (txtAdditional != null) double.TryParse(txtAdditional.Text, out additionalPct);
                if (txtWastage != null) double.TryParse(txtWastage.Text, out wastagePct);

                // === COMPUTE OTHER MATERIALS, VISION PANEL/PROFILE & TRANSOM COSTS ===
                double otherMaterialsCost = 0.0;

                // 1. Vision Panel & Profile Rates from Admin Rates Matrix
                if (hasVision && !isFrameOnly)
                {
                    string selVisType = cbVisionType.SelectedItem != null ? cbVisionType.SelectedItem.ToString() : "None";
                    if (selVisType != "None")
                    {
                        double visPanelRate = 0.0;
                        bool matchedVisPanel = false;
                        
                        // First pass: look for exact match (Category=Vision Panel AND Type=Selected Type)
                        if (db.OtherMaterials != null)
                        {
                            foreach (var om in db.OtherMaterials)
                            {
                                if (string.Equals(om.Category, "Vision Panel", StringComparison.OrdinalIgnoreCase) && 
                                    string.Equals(om.Type, selVisType, StringComparison.OrdinalIgnoreCase))
                                {
                                    visPanelRate += om.Rate;
                                    matchedVisPanel = true;
                                }
                            }
                        }
                        
                        // Second pass: fallback to Frame Type or None
                        if (!matchedVisPanel && db.OtherMaterials != null)
                        {
                            // The fallback runs only when nothing matched exactly. It sums every
                            // "Vision Panel" row whose type is empty, "None" or "Frame Type".
                            foreach (var om in db.OtherMaterials)
                            {
                                if (string.Equals(om.Category, "Vision Panel", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.IsNullOrEmpty(om.Type) || 
                                        string.Equals(om.Type, "None", StringComparison.OrdinalIgnoreCase) || 
                                        string.Equals(om.Type, "Frame Type", StringComparison.OrdinalIgnoreCase))
                                    {
                                        visPanelRate += om.Rate;
                                    }
                                }
                            }
                        }

                        // Multiply by quantity
                        double activeVisQtyCount = visPanelQty;
                        // The summed rate is charged once per vision panel, using the same count
                        // as the glass.
                        otherMaterialsCost += activeVisQtyCount * visPanelRate;
                    }
                }

                // Transom Panel (e.g. PVC/MDF) rate
                if (hasTransom)
                {
                    string selTransomType = cbTransomType.SelectedItem != null ? cbTransomType.SelectedItem.ToString() : "None";
                    // Steel transoms are already charged as leaf metal, so they are excluded here.
                    // Glass transoms still pick up any matching "Transom Panel" rows, charged
                    // once, and contribute 0 if none match.
                    if (selTransomType != "None" && selTransomType != "Fixed Steel" && selTransomType != "Steel Louvers")
                    {
                        double transomPanelRate = 0.0;
                        if (db.OtherMaterials != null)
                        {
                            foreach (var om in db.OtherMaterials)
                            {
                                if (string.Equals(om.Category, "Transom Panel", StringComparison.OrdinalIgnoreCase) && 
                                    string.Equals(om.Type, selTransomType, StringComparison.OrdinalIgnoreCase))
                                {
                                    transomPanelRate += om.Rate;
                                }
                            }
                        }
                        double transomPanelCount = 1.0;
                        otherMaterialsCost += transomPanelCount * transomPanelRate;
                    }
                }

                // 2. All generic Category rates dynamically from Admin Panel (Cabin Glass, Vision Profile, Stoppers, etc.)
                if (panelHardwareRows != null)
                {
                    // Every hardware row is looked up again in OtherMaterials, using its column-1
                    // text as the category and its column-2 text as the type. A row can therefore
                    // add an other-material rate on top of its own price.
                    foreach (UIElement child in panelHardwareRows.Children)
                    {
                        if (child is Grid hwRow)
                        {
                            string rowCat = "";
                            string rowBrand = "";
                            int rowQty = 1;
                            
                            foreach (var c in hwRow.Children)
                            {
                                if (c is ComboBox cb)
                                {
                                    if (Grid.GetColumn(cb) == 1 && cb.SelectedItem != null) rowCat = cb.SelectedItem.ToString();
                                    if (Grid.GetColumn(cb) == 2 && cb.SelectedItem != null) rowBrand = cb.SelectedItem.ToString();
                                }
                                // rowQty starts at 1 per row, but a quantity box that does not
                                // parse resets it to 0, and that row adds nothing.
                                if (c is TextBox txt && Grid.GetColumn(txt) == 5)
                                    int.TryParse(txt.Text, out rowQty);
                            }

                            if (!string.IsNullOrEmpty(rowCat))
                            {
                                double totalOmRate = 0.0;
                                bool matched = false;

                                if (db.OtherMaterials != null)
                                {
                                    // First pass: look for exact match (Category=rowCat AND Type=rowBrand)
                                    foreach (var om in db.OtherMaterials)
                                    {
                                        if (string.Equals(om.Category, rowCat, StringComparison.OrdinalIgnoreCase) && 
                                            string.Equals(om.Type, rowBrand, StringComparison.OrdinalIgnoreCase))
                                        {
                                            totalOmRate += om.Rate;
                                            matched = true;
                                        }
                                    }

                                    // Second pass: fallback to default rates (e.g. Type is empty or None)
                                    if (!matched)
                                    {
                                        foreach (var om in db.OtherMaterials)
                                        {
                                            if (string.Equals(om.Category, rowCat, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (string.IsNullOrEmpty(om.Type) || string.Equals(om.Type, "None", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    totalOmRate += om.Rate;
                                                }
                                            }
                                        }
                                    }
                                }
                                
                                otherMaterialsCost += rowQty * totalOmRate;
                            }
                        }
                    }
                }

                double labCost = 0;
                // In percentage mode, labour is a share of every production cost except hardware.
                // For example, a base of 8000 at 10 gives 800. Otherwise the labour box is a fixed
                // amount.
                if (rbLaborPct != null && rbLaborPct.IsChecked == true)
                {
                    double baseCost = leafMetalPrice + frameMetalPrice + otherMaterialsCost + coreMaterialCost + powderPrice + glCost;
                    labCost = baseCost * (labor / 100.0);
                }
                else
                {
                    labCost = labor; // Fixed mode
                }

                // subAdditions is the production cost. Markup and each following charge are worked
                // out on it independently, so they do not compound.
                double subAdditions = leafMetalPrice + frameMetalPrice + otherMaterialsCost + coreMaterialCost + powderPrice + glCost + labCost;
                double marCost = 0.0;
                // For example, with subAdditions 10000, a 25% markup adds 2500, while a fixed
                // installation value of 2000 adds 2000 as entered.
                if (rbMarkupPct != null && rbMarkupPct.IsChecked == true)
                    marCost = subAdditions * (markup / 100.0);
                else
                    marCost = markup;
                
                double instCost = 0.0;
                if (rbInstallPct != null && rbInstallPct.IsChecked == true)
                    instCost = subAdditions * (installPct / 100.0);
                else
                    instCost = installPct;
                    
                double transCost = 0.0;
                if (rbTransPct != null && rbTransPct.IsChecked == true)
                    transCost = subAdditions * (transportPct / 100.0);
                else
                    transCost = transportPct;
                    
                double addCost = 0.0;
                if (rbAddPct != null && rbAddPct.IsChecked == true)
                    addCost = subAdditions * (additionalPct / 100.0);
                else
                    addCost = additionalPct;
                    
                double wastCost = 0.0;
                if (rbWastagePct != null && rbWastagePct.IsChecked == true)
                    wastCost = subAdditions * (wastagePct / 100.0);
                else
                    wastCost = wastagePct;

                // Hardware enters the total only when the include box is ticked. lblHwCost still
                // shows the hardware sum either way.
                double hwChargeCost = (chkIncludeHw != null && chkIncludeHw.IsChecked == true) ? totalHwCost : 0.0;

                // The grand total is the production cost plus markup, optional hardware and the
                // four extra charges.
                double totCost = subAdditions + marCost + hwChargeCost + instCost + transCost + addCost + wastCost;

                // Update UI Block Prices
                if (lblLeafCost != null) lblLeafCost.Text = $"₹{leafMetalPrice:F2}";
                if (lblFrameCost != null) lblFrameCost.Text = $"₹{frameMetalPrice:F2}";
                if (lblOtherMaterialsCost != null) lblOtherMaterialsCost.Text = $"₹{otherMaterialsCost:F2}";
                if (lblCoreCost != null) lblCoreCost.Text = $"₹{coreMaterialCost:F2}";
                if (lblPowderCost != null) lblPowderCost.Text = $"₹{powderPrice:F2}";
                if (lblGlassCost != null) lblGlassCost.Text = $"₹{glCost:F2}";
                if (lblLaborCost != null) lblLaborCost.Text = $"₹{labCost:F2}";
                if (lblProdCost != null) lblProdCost.Text = $"₹{subAdditions:F2}";
                if (lblMarginCost != null) lblMarginCost.Text = $"₹{marCost:F2}";
                if (lblHwCost != null) lblHwCost.Text = $"₹{totalHwCost:F2}";
                if (lblInstallationCost != null) lblInstallationCost.Text = $"₹{instCost:F2}";
                if (lblTransportationCost != null) lblTransportationCost.Text = $"₹{transCost:F2}";
                if (lblAdditionalCost != null) lblAdditionalCost.Text = $"₹{addCost:F2}";
                if (lblWastageCost != null) lblWastageCost.Text = $"₹{wastCost:F2}";
                if (lblTotalCost != null) lblTotalCost.Text = $"₹{totCost:F2}";

                // DRAW VECTOR SCHEMATIC
                DrawCADLayoutCanvas(w_cad, h_cad, jamb, undercut, selDoor, selLeaf, selHanding, selInfill, hasTransom, selTransom, transomH, hasVision, selVision, selVisQty, visW, visH, hingeLeaves, hasHinges, hasStrike, hasClosing, hasClosers, hasDeadBolt, activeLeafW, fixedLeafActualW_init, frmRow.Thickness, isDoorLeafOnly, isFrameOnly);
            }
            catch (Exception ex)
            {
                // Only the message reaches debug output. The user sees no error, and the screen
                // keeps whatever values were already set.
                System.Diagnostics.Debug.WriteLine("RECALC ERROR: " + ex.Message);
            }
        }
    }
}
