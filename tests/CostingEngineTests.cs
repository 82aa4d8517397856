/*
 * Checks CostingEngine.Calculate against hand-worked figures for a single-leaf door and a two-leaf
 * door. Each uses a two-entry material list and one hinge item, and the expected values are
 * rounded to two or three places as the engine reports them.
 */
using System.Collections.Generic;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    public class CostingEngineTests
    {
        /// <summary>
        /// Material L is priced by weight at 1 mm. Material F has a zero per-kg rate and a per-m²
        /// rate of 10. Both use density 8000.
        /// </summary>
        private static List<MaterialPrice> Materials()
        {
            return new List<MaterialPrice>
            {
                new MaterialPrice { Id = "L", Thickness = 1.0, PerKgRate = 2.0, Density = 8000 },
                new MaterialPrice { Id = "F", Thickness = 2.0, PerKgRate = 0, PerSqMRate = 10.0, Density = 8000 }
            };
        }

        [Fact]
        public void SingleLeafCostsFollowFromSizesAndPrices()
        {
            var config = new DoorConfiguration { SoWidth = 1010, SoHeight = 2105, JambWidth = 100, Undercut = 0, LeafMaterialId = "L", FrameMaterialId = "F", HingeId = "H", LaborCost = 50, MarkupPercentage = 10 };
            var hardware = new List<HardwareItem> { new HardwareItem { Id = "H", Type = "Butt", UnitCost = 5 } };

            CalculationResult r = CostingEngine.Calculate(config, Materials(), hardware);

            // Leaf 1000 x 2100 with 90 mm edging: (2*1000*2100 + 2*90*3100) / 1e6 = 4.758 m².
            Assert.Equal(4.758, r.LeafSurfaceArea);
            // 4.758 m² at 1 mm is 0.004758 m³, and times 8000 that is 38.064 kg. At 2 per kg this
            // gives 76.128, so the cost is worked from the unrounded weight.
            Assert.Equal(38.06, r.LeafWeight);
            Assert.Equal(76.13, r.LeafMaterialCost);
            // Frame: (2*2105 + 1010) mm perimeter times (100 + 150) mm, priced per m².
            Assert.Equal(1.305, r.FrameSurfaceArea);
            // Because F's per-kg rate is zero, the expected cost is the area times the per-m²
            // rate: 1.305 × 10 = 13.05.
            Assert.Equal(13.05, r.FrameMaterialCost);
            Assert.Equal(17.85, r.CoreInfillCost);
            Assert.Equal(20, r.TotalHardwareCost);
            // Eight hinge plates at the default 80.
            Assert.Equal(640, r.OtherMaterialsCost);
            // The selling price is the manufacturing cost plus the 10% markup, compared to two
            // places.
            Assert.Equal(System.Math.Round(r.ManufacturingCost * 1.1, 2), r.TotalSellingPrice, 2);
        }

        [Fact]
        public void TwoLeafDoorDoublesHingesAndAddsBlindPlate()
        {
            var config = new DoorConfiguration { DoorType = "Double", SoWidth = 1815, SoHeight = 2105, HingeId = "H", HingeCount = 4 };
            var hardware = new List<HardwareItem> { new HardwareItem { Id = "H", UnitCost = 5 } };
            var others = new List<OtherMaterial> { new OtherMaterial { MaterialType = "Lock Plate", Rate = 7 } };

            CalculationResult r = CostingEngine.Calculate(config, Materials(), hardware, others);

            // Four hinges per leaf on two leaves make eight, at 5 each.
            Assert.Equal(40, r.TotalHardwareCost);
            // Sixteen plates at the default 80, plus the single Lock Plate rate of 7.
            Assert.Equal(16 * 80 + 7, r.OtherMaterialsCost);
        }
    }
}
