/*
 * Plain data holder for a vision glass fit result, with settable properties and no logic or
 * validation of its own.
 */
namespace SmartDoorManagementSystem.Views
{
    public class VisionClearanceResult
    {
        /// <summary>
        /// Nothing here ties IsAllowed to the other values; each property stays false, zero or null
        /// until a caller sets it.
        /// </summary>
        public bool IsAllowed { get; set; }
        public bool ShowOnActiveLeaf { get; set; }
        public bool ShowOnInactiveLeaf { get; set; }
        public double EffectiveVisionW { get; set; }
        public double EffectiveVisionH { get; set; }
        public double EffectiveGlassCenterY { get; set; }
        public double LeafTopY { get; set; }
        public double LeafBotY { get; set; }
        public double LeafWidth { get; set; }
        public double LeafHeight { get; set; }
        public string Message { get; set; }
    }
}
