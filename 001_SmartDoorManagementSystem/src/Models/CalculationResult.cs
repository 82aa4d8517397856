/*
 * The areas, weights and costs that CostingEngine works out for one DoorConfiguration.
 */
namespace SmartDoorManagementSystem.Models
{
    /// <summary>
    /// Plain holder of one door's priced results: surface areas, weights and costs for leaf and
    /// frame, then infill, hardware, labour, other materials, manufacturing, markup and selling
    /// price. It has no logic; each value is a settable double that stays zero until set.
    /// </summary>
    public class CalculationResult
    {
        public double LeafSurfaceArea { get; set; }
        public double LeafWeight { get; set; }
        public double LeafMaterialCost { get; set; }
        public double FrameSurfaceArea { get; set; }
        public double FrameWeight { get; set; }
        public double FrameMaterialCost { get; set; }
        public double CoreInfillCost { get; set; }
        public double TotalHardwareCost { get; set; }
        public double LaborCost { get; set; }
        public double OtherMaterialsCost { get; set; }
        public double ManufacturingCost { get; set; }
        public double MarkupAmount { get; set; }
        public double TotalSellingPrice { get; set; }
    }
}
