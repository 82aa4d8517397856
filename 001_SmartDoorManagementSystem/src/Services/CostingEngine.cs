/*
 * Derives a door's leaf and frame surface areas and weights from opening sizes in millimetres. It
 * then prices the leaf, frame, core infill, hardware, small fitting plates and labour, and adds a
 * percentage markup to reach a selling price. All of it happens in the single static Calculate
 * call, which reads the configuration and the lookup lists and fills one CalculationResult. The
 * leaf widths and the double-leaf flag are chosen first and feed nearly every later step. Rounding
 * is applied only once every total has been computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    /// <summary>
    /// Costing calculation engine to calculate weights, surface areas, hardware count multipliers, margins, and selling price.
    /// Units:
    /// - Dims: Millimeters (mm)
    /// - Surface Area: Square Meters (SqM)
    /// - Weight: Kilograms (kg)
    /// - Rates: Price per KG (INR) or Price per SqM.
    /// </summary>
    public class CostingEngine
    {
        /// <summary>
        /// Calculates detailed costing and weights for the door configuration.
        /// </summary>
        public static CalculationResult Calculate(
            DoorConfiguration config,
            List<MaterialPrice> materials,
            List<HardwareItem> hardware,
            List<OtherMaterial> otherMaterials = null)
        {
            var result = new CalculationResult();

            // Helper to get material info
            MaterialPrice leafMat = materials.FirstOrDefault(m => m.Id == config.LeafMaterialId) ?? new MaterialPrice { Thickness = 1.0, PerKgRate = 3.0, Density = 7850 };
            MaterialPrice frameMat = materials.FirstOrDefault(m => m.Id == config.FrameMaterialId) ?? new MaterialPrice { Thickness = 1.5, PerKgRate = 2.8, Density = 7850 };

            // 1. Calculate Leaf (Door Panel) measurements
            double sideHeight = config.HasTransom ? (config.SoHeight - config.TransomH) : config.SoHeight;
            // Undercut plus a fixed 5 mm clearance comes off the height below any transom; for
            // example, SoHeight 2100 with no transom and Undercut 10 gives a leaf height of 2085.
            double leafHeight = sideHeight - config.Undercut - 5.0;

            double leafWidthMain = 0;
            double leafWidthMinor = 0;
            bool isDoubleLeaf = false;

            // DoorType is compared exactly and case-sensitively, so any value other than "Single"
            // or "Double", including null, takes the 65/35 active/inactive branch.
            if (config.DoorType == "Single")
            {
                // A single leaf loses 10 mm in total, so SoWidth 1000 gives 990.
                leafWidthMain = config.SoWidth - 10.0;
            }
            else if (config.DoorType == "Double")
            {
                isDoubleLeaf = true;
                // Two leaves share a 15 mm clearance: SoWidth 1815 gives 1800, which splits
                // 900/900 here or 1170/630 in the unequal branch.
                double combinedWidth = config.SoWidth - 15.0;
                leafWidthMain = combinedWidth / 2.0;
                leafWidthMinor = combinedWidth / 2.0;
            }
            else // Single Active + Inactive
            {
                isDoubleLeaf = true;
                double combinedWidth = config.SoWidth - 15.0;
                leafWidthMain = combinedWidth * 0.65;
                leafWidthMinor = combinedWidth * 0.35;
            }

            // The comparison is case-insensitive, and this flag drives both the 300 mm edging
            // depth and the frame width factor below.
            bool isHoneycombSim = string.Equals(config.CoreInfill, "Rockwool", StringComparison.OrdinalIgnoreCase);

            // Leaf weight calculation (edging depth 90 mm, 300 mm for rockwool)
            double edgingDepth = 90.0; 
            if (isHoneycombSim) 
            {
                edgingDepth = 300.0; 
            }
            
            // Leaf surface = (2*W*H + 2*edging*(W + H)) / 1,000,000
            double mainLeafArea = (2.0 * leafWidthMain * leafHeight + 2.0 * edgingDepth * (leafWidthMain + leafHeight)) / 1000000.0;
            double minorLeafArea = isDoubleLeaf ? (2.0 * leafWidthMinor * leafHeight + 2.0 * edgingDepth * (leafWidthMinor + leafHeight)) / 1000000.0 : 0.0;

            result.LeafSurfaceArea = mainLeafArea + minorLeafArea;
            // Weight is area times thickness in metres times density, so 4.6818 sqm at 1.0 mm and
            // 7850 gives about 36.75 kg.
            result.LeafWeight = result.LeafSurfaceArea * (leafMat.Thickness / 1000.0) * leafMat.Density;

            // Leaf rate is per kg or per sqm
            if (leafMat.PerKgRate > 0)
            {
                result.LeafMaterialCost = result.LeafWeight * leafMat.PerKgRate;
            }
            else
            {
                result.LeafMaterialCost = result.LeafSurfaceArea * leafMat.PerSqMRate;
            }

            // 2. Calculate Frame measurements
            // Perimeter (meter) = (2*Height + Width) / 1000
            double perimeterMeters = ((2.0 * config.SoHeight + config.SoWidth) / 1000.0);
            
            // Frame width: jamb width * 4.2 for rockwool, otherwise jamb width + 150 mm
            double frameWidthMeters;
            // A 100 mm jamb gives 0.42 m with the rockwool factor, or 0.25 m otherwise, which is
            // 1.3 sqm of frame over a 5.2 m perimeter.
            if (isHoneycombSim) {
                frameWidthMeters = (config.JambWidth * 4.2) / 1000.0;
            } else {
                frameWidthMeters = (config.JambWidth + 150.0) / 1000.0;
            }
            
            result.FrameSurfaceArea = perimeterMeters * frameWidthMeters;
            result.FrameWeight = result.FrameSurfaceArea * (frameMat.Thickness / 1000.0) * frameMat.Density;

            // Frame rate is per kg or per sqm
            if (frameMat.PerKgRate > 0)
            {
                result.FrameMaterialCost = result.FrameWeight * frameMat.PerKgRate;
            }
            else
            {
                result.FrameMaterialCost = result.FrameSurfaceArea * frameMat.PerSqMRate;
            }

            // 3. Core Infill Cost (SqM = (DoorWidth * DoorHeight) / 1,000,000)
            double doorAreaSqM = ((isDoubleLeaf ? (leafWidthMain + leafWidthMinor) : leafWidthMain) * leafHeight) / 1000000.0;
            double infillRate = 0.0;
            // Unlike the flag above, this switch is case-sensitive, so any value that doesn't
            // match exactly, including null, is priced at the Honeycomb rate.
            switch (config.CoreInfill)
            {
                case "Honeycomb":
                    infillRate = 8.50;
                    break;
                case "Rockwool":
                    infillRate = 18.00;
                    break;
                case "Polyurethane":
                    infillRate = 28.00;
                    break;
                default:
                    infillRate = 8.50;
                    break;
            }
            result.CoreInfillCost = doorAreaSqM * infillRate;

            // 4. Hardware Cost calculations
            double totalHardware = 0.0;

            var hinge = hardware.FirstOrDefault(h => h.Id == config.HingeId);
            if (hinge != null)
            {
                // HingeCount is per leaf, so 3 hinges on a two-leaf door are charged as 6 units.
                int hingeSetMultiplier = config.HingeCount * (isDoubleLeaf ? 2 : 1);
                totalHardware += hingeSetMultiplier * hinge.UnitCost;
            }

            // One lockset is charged per door whatever the leaf count; the same lookup also sets
            // the lock plate count below.
            var lockset = hardware.FirstOrDefault(h => h.Id == config.LocksetId);
            if (lockset != null)
            {
                totalHardware += lockset.UnitCost;
            }

            var panicBar = hardware.FirstOrDefault(h => h.Id == config.PanicBarId);
            if (panicBar != null)
            {
                // Panic bars and closers, below, are charged once per leaf.
                totalHardware += panicBar.UnitCost * (isDoubleLeaf ? 2 : 1);
            }

            var closer = hardware.FirstOrDefault(h => h.Id == config.CloserId);
            if (closer != null)
            {
                totalHardware += closer.UnitCost * (isDoubleLeaf ? 2 : 1);
            }

            result.TotalHardwareCost = totalHardware;

            // 5. Labor Costs
            result.LaborCost = config.LaborCost;

            // 5. Other Materials Cost calculation
            double visionFrameRate = 150.0;
            double hingePlateRate = 80.0;
            double lockPlateRate = 120.0;

            // The default plate rates stay unless the list overrides them, and a later entry of
            // the same type replaces an earlier one.
            if (otherMaterials != null)
            {
                foreach (var other in otherMaterials)
                {
                    if (string.Equals(other.MaterialType, "Vision Frame", StringComparison.OrdinalIgnoreCase))
                        visionFrameRate = other.Rate;
                    else if (string.Equals(other.MaterialType, "Hinge Plate", StringComparison.OrdinalIgnoreCase))
                        hingePlateRate = other.Rate;
                    else if (string.Equals(other.MaterialType, "Lock Plate", StringComparison.OrdinalIgnoreCase))
                        lockPlateRate = other.Rate;
                }
            }

            // Vision Frame calculations
            double visionFrameCount = 0;
            // Two frames are counted per leaf, which is 2 for a single door and 4 for a two-leaf
            // door.
            if (config.HasVisionPanel && !string.IsNullOrEmpty(config.VisionPanelType) && string.Equals(config.VisionPanelType, "Frame Type", StringComparison.OrdinalIgnoreCase))
            {
                // 2 vision frames per door leaf
                visionFrameCount = (isDoubleLeaf ? 2 : 1) * 2.0;
            }

            // Hinge Plate calculations (2 per hinge)
            double hingePlateCount = !string.IsNullOrEmpty(config.HingeId) ? (config.HingeCount * (isDoubleLeaf ? 2 : 1) * 2.0) : 0.0;

            // Lock Plate calculations (based on lockset type)
            double lockPlateCount = 0;
            if (lockset != null && !string.IsNullOrEmpty(lockset.Type))
            {
                string typeLower = lockset.Type.ToLower();
                // Any one keyword adds 2 plates once, so a type such as "Mortise Lever" still adds
                // only 2.
                if (typeLower.Contains("deadbolt") || typeLower.Contains("lever") || typeLower.Contains("mortise") || typeLower.Contains("knob"))
                {
                    lockPlateCount += 2.0; // Faceplate and Strike plate
                }
            }
            if (isDoubleLeaf)
            {
                lockPlateCount += 1.0; // 1 Blind plate for double doors
            }

            // With default rates, a two-leaf door with 3 hinges, a mortise lockset and no vision
            // frames gives 12 x 80 + 3 x 120 = 1320.
            result.OtherMaterialsCost = (visionFrameCount * visionFrameRate) + (hingePlateCount * hingePlateRate) + (lockPlateCount * lockPlateRate);

            // 6. Total Manufacturing Cost and Markup
            result.ManufacturingCost = result.LeafMaterialCost + result.FrameMaterialCost + result.OtherMaterialsCost +
                                       result.CoreInfillCost + result.TotalHardwareCost + result.LaborCost;

            // MarkupPercentage is a whole percentage, so 20 on a manufacturing cost of 1000 gives
            // 200 and a selling price of 1200.
            result.MarkupAmount = result.ManufacturingCost * (config.MarkupPercentage / 100.0);
            result.TotalSellingPrice = result.ManufacturingCost + result.MarkupAmount;

            // Round values
            result.LeafSurfaceArea = Math.Round(result.LeafSurfaceArea, 3);
            result.LeafWeight = Math.Round(result.LeafWeight, 2);
            result.LeafMaterialCost = Math.Round(result.LeafMaterialCost, 2);
            result.FrameSurfaceArea = Math.Round(result.FrameSurfaceArea, 3);
            result.FrameWeight = Math.Round(result.FrameWeight, 2);
            result.FrameMaterialCost = Math.Round(result.FrameMaterialCost, 2);
            result.OtherMaterialsCost = Math.Round(result.OtherMaterialsCost, 2);
            result.CoreInfillCost = Math.Round(result.CoreInfillCost, 2);
            result.TotalHardwareCost = Math.Round(result.TotalHardwareCost, 2);
            result.ManufacturingCost = Math.Round(result.ManufacturingCost, 2);
            result.MarkupAmount = Math.Round(result.MarkupAmount, 2);
            result.TotalSellingPrice = Math.Round(result.TotalSellingPrice, 2);

            return result;
        }
    }
}
