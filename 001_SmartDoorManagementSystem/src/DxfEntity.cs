/*
 * One record of a DXF file's ENTITIES section as DxfParser reads it. Points holds the vertices of
 * lines, polylines, solids and splines; circles, arcs, texts and inserts keep their centre or
 * insertion point in CenterX/CenterY and leave Points empty. Angles are in degrees, counter-clockwise.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public class DxfEntity
    {
        public string Type { get; set; }
        public string Layer { get; set; } = "0";
        public List<Point> Points { get; set; } = new List<Point>();
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public double TextHeight { get; set; }
        public double TextRotation { get; set; }
        public string TextContent { get; set; }
        public bool IsClosed { get; set; }

        // Inserts keep their insertion point in CenterX, so moving one moves both.
        [JsonIgnore]
        public double InsertX { get { return CenterX; } }

        // The shape drawn for this entity on a canvas, when one is drawn. Kept in an object field
        // so the class loads where WPF is missing (the tests under Mono).
        [JsonIgnore]
        public FrameworkElement VisualElement { get { return (FrameworkElement)visualElement; } set { visualElement = value; } }
        private object visualElement;

        public DxfEntity Clone()
        {
            DxfEntity copy = (DxfEntity)MemberwiseClone();
            copy.Points = new List<Point>(Points);
            copy.visualElement = null;
            return copy;
        }
    }
}
