/*
 * One door of a shop-drawing package as DxfExportService draws it: sizes, clearances, leaf and
 * skin kinds, vision panel and transom, and the hardware listed on its sheet.
 */
using System.Collections.Generic;

namespace SmartDoorManagementSystem.Models
{
    /// <summary>
    /// Plain data for one door item of a shop-drawing package: descriptive text and kind choices,
    /// sizes and clearances as doubles, a quantity, transom and vision flags, and a hardware list.
    /// It holds no logic, and any string left unset stays null.
    /// </summary>
    public class ShopDrawingItem
    {
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string Requirement { get; set; }
        public string DoorType { get; set; }
        public string LeafType { get; set; }
        public string SkinType { get; set; }
        public string CoreInfill { get; set; }
        public string Handing { get; set; }
        public string TransomType { get; set; }
        public string VisionType { get; set; }
        public string VisionQty { get; set; }
        public string BottomType { get; set; }
        public string LeafMatThickness { get; set; }
        public string FrameMatThickness { get; set; }
        /// <summary>
        /// Starts at 1, so an item built without a quantity still counts as one door; the hardware
        /// Quantity below has no default and starts at 0.
        /// </summary>
        public int Qnty { get; set; } = 1;
        public double Width { get; set; }
        public double Height { get; set; }
        public double SoWidth { get; set; }
        public double SoHeight { get; set; }
        public double WidthClearance { get; set; }
        public double HeightClearance { get; set; }
        public double FrameWidth { get; set; }
        public double FrameHeight { get; set; }
        public double JambWidth { get; set; }
        public double Undercut { get; set; }
        public double TransomH { get; set; }
        public double VisW { get; set; }
        public double VisH { get; set; }
        public double ActiveLeafW { get; set; }
        public double InactiveLeafW { get; set; }
        public double VisionGlassThk { get; set; }
        public bool HasTransom { get; set; }
        public bool HasVision { get; set; }
        /// <summary>
        /// Created empty with each item, so callers can add hardware rows at once without checking
        /// for null.
        /// </summary>
        public List<ShopDrawingHardware> Hardware { get; set; } = new List<ShopDrawingHardware>();
    }

    /// <summary>
    /// One hardware line of an item: category, brand and model as text, with a count, all plain
    /// settable properties.
    /// </summary>
    public class ShopDrawingHardware
    {
        public string Category { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public int Quantity { get; set; }
    }
}
