/*
 * One door as the calculator edits it: opening size, leaf kind, infill, vision panel and transom,
 * the chosen price-list rows by id, labour and markup. CostingEngine prices it and the exporters
 * draw it. The starting values are the first choice of each calculator list.
 */
namespace SmartDoorManagementSystem.Models
{
    public class DoorConfiguration
    {
        public string ProjectId { get; set; }
        public string ClientName { get; set; }
        public string DoorType { get; set; }
        public string CoreInfill { get; set; }
        public string Handing { get; set; }
        public string VisionPanelType { get; set; }
        public string TransomType { get; set; }
        public string VisionQty { get; set; }
        public string LeafMaterialId { get; set; }
        public string FrameMaterialId { get; set; }
        public string HingeId { get; set; }
        public string LocksetId { get; set; }
        public string PanicBarId { get; set; }
        public string CloserId { get; set; }
        public double SoWidth { get; set; }
        public double SoHeight { get; set; }
        public double JambWidth { get; set; }
        public double Undercut { get; set; }
        public double TransomH { get; set; }
        public double VisionWidth { get; set; }
        public double VisionHeight { get; set; }
        public double LaborCost { get; set; }
        public double MarkupPercentage { get; set; }
        public bool HasTransom { get; set; }
        public bool HasVisionPanel { get; set; }
        public int HingeCount { get; set; }

        public DoorConfiguration()
        {
            ProjectId = string.Empty;
            ClientName = string.Empty;
            DoorType = "Single";
            CoreInfill = "Honeycomb";
            Handing = "LH";
            VisionPanelType = "Frame Type";
            TransomType = string.Empty;
            VisionQty = string.Empty;
            LeafMaterialId = string.Empty;
            FrameMaterialId = string.Empty;
            HingeId = string.Empty;
            LocksetId = string.Empty;
            PanicBarId = string.Empty;
            CloserId = string.Empty;
            HingeCount = 4;
        }
    }
}
