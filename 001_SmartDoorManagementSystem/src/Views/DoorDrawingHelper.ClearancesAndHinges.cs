/*
 * Finds the configured clearance record that best fits a hardware item, and works out where hinges
 * sit vertically on a door leaf. The clearance search runs through tiers from strictest to
 * loosest: exact, then substring, then category-wide. Within each tier the last matching entry in
 * the list wins. The class also keeps shared static drawing state for every caller: colours,
 * switches for showing dimensions and names, a DXF entity cache, and the current CAD scene.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using SmartDoorManagementSystem.ViewModels;
using System.Windows.Threading;
using SmartDoorManagementSystem.Services;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem.Views
{
    public partial class DoorDrawingHelper
    {
        /// <summary>
        /// Returns null when the list is null or empty, when the category is empty, or when no tier
        /// matches. Category comparison ignores case in every tier, and FindLast lets later list
        /// entries override earlier ones.
        /// </summary>
        public static TestRunner.HardwareClearanceHeight FindMatchingClearance(List<TestRunner.HardwareClearanceHeight> clearances, string category, string hwType, string modelName)
        {
            if (clearances == null || clearances.Count == 0 || string.IsNullOrEmpty(category))
                return null;

            string normCat = category.Trim();
            // Null type or model becomes an empty string, and that string makes its tiers below be
            // skipped.
            string normType = (hwType ?? "").Trim();
            string normModel = (modelName ?? "").Trim();

            // 1. Exact match: Type or ModelName
            if (!string.IsNullOrEmpty(normType))
            {
                var match = clearances.FindLast(c => string.Equals(c.Category, normCat, StringComparison.OrdinalIgnoreCase) && string.Equals(c.Type, normType, StringComparison.OrdinalIgnoreCase));
                if (match != null) return match;
            }
            
            if (!string.IsNullOrEmpty(normModel))
            {
                // The model name is compared against the configured Type as well, so a record can
                // be keyed by either value.
                var match = clearances.FindLast(c => string.Equals(c.Category, normCat, StringComparison.OrdinalIgnoreCase) && string.Equals(c.Type, normModel, StringComparison.OrdinalIgnoreCase));
                if (match != null) return match;
            }

            // 2. Contains match (e.g. hwType "Overhead Closer" matches configured Type "Closer" or "Closer 1" matches "Closer")
            if (!string.IsNullOrEmpty(normType))
            {
                // Matching works in both directions: "Overhead Closer" contains "Closer", and
                // "Closer" is contained in "Closer 1". Records with an empty Type are excluded
                // here, because IndexOf of an empty string returns 0 and would match everything.
                var match = clearances.FindLast(c => string.Equals(c.Category, normCat, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(c.Type) && (normType.IndexOf(c.Type, StringComparison.OrdinalIgnoreCase) >= 0 || c.Type.IndexOf(normType, StringComparison.OrdinalIgnoreCase) >= 0));
                if (match != null) return match;
            }
            if (!string.IsNullOrEmpty(normModel))
            {
                var match = clearances.FindLast(c => string.Equals(c.Category, normCat, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(c.Type) && (normModel.IndexOf(c.Type, StringComparison.OrdinalIgnoreCase) >= 0 || c.Type.IndexOf(normModel, StringComparison.OrdinalIgnoreCase) >= 0));
                if (match != null) return match;
            }

            // 3. Empty Type match (applies to all types in category), or "All"
            var catSettings = clearances.FindLast(c => string.Equals(c.Category, normCat, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrWhiteSpace(c.Type) || string.Equals(c.Type, "All", StringComparison.OrdinalIgnoreCase)));
            // The category-wide record (blank Type or "All") is consulted only after every
            // specific tier fails, so a specific record always takes precedence over it.
            if (catSettings != null) return catSettings;

            return null;
        }

        /// <summary>
        /// Y is measured up from the leaf bottom, and the list is not sorted. For qty 3 the third
        /// hinge is the midpoint: with leafH 2100, topOffset 200 and bottomOffset 250, it gives
        /// 1900, 250 and 1075. topSecondOffset is used only when qty is 4 or more.
        /// </summary>
        public static System.Collections.Generic.List<double> GetHingeYCoordinates(double leafH, double topOffset, double bottomOffset, double topSecondOffset, int qty)
        {
            var hingeYs = new System.Collections.Generic.List<double>();
            if (qty <= 0) return hingeYs;
            double topLimit = leafH - topOffset; 
            double bottomLimit = bottomOffset; 
            double topSecondLimit = topLimit - topSecondOffset;

            if (qty == 1) { hingeYs.Add(topLimit); return hingeYs; }
            if (qty == 2) { hingeYs.Add(topLimit); hingeYs.Add(bottomLimit); return hingeYs; }
            if (qty == 3) { hingeYs.Add(topLimit); hingeYs.Add(bottomLimit); hingeYs.Add(bottomLimit + (topLimit - bottomLimit) / 2.0); return hingeYs; }
            if (qty >= 4)
            {
                hingeYs.Add(topLimit); hingeYs.Add(bottomLimit); hingeYs.Add(topSecondLimit);
                // Middle hinges evenly split the span between the second-from-top hinge and the
                // bottom hinge. For example, topSecondLimit 1650, bottom 250 and qty 5 give space
                // 1400/3 ≈ 466.67, adding 1183.33 and then 716.67 in descending order.
                int middleCount = qty - 3;
                double space = (topSecondLimit - bottomLimit) / (middleCount + 1);
                for (int i = 1; i <= middleCount; i++) hingeYs.Add(topSecondLimit - (i * space));
                return hingeYs;
            }
            return hingeYs;
        }

        /// <summary>
        /// Removes spaces, hyphens and underscores, lowercases the text, then folds known aliases
        /// into one key. For example, "Vision-Panel" becomes "visionpanel", and because it starts
        /// with "vision" it maps to "swingingdoor". A null or empty input falls back to
        /// defaultValue first.
        /// </summary>
        private static string NormalizeForLookup(string s, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(s)) s = defaultValue;
            if (string.IsNullOrEmpty(s)) return string.Empty;
            string norm = s.Replace(" ", "").Replace("-", "").Replace("_", "").ToLowerInvariant();
            if (norm == "undercut" || norm == "under") return "undercut";
            if (norm == "honeycomb" || norm == "honey") return "honeycomb";
            if (norm == "shop" || norm == "swing" || norm == "swingingdoor" || norm == "shopdrawing" || norm.StartsWith("vision")) return "swingingdoor";
            if (norm == "single" || norm == "singleskin" || norm == "singleplate") return "singleskin";
            if (norm == "double" || norm == "doubleskin" || norm == "doubleplate") return "doubleskin";
            return norm;
        }

        /// <summary>
        /// These colours are public mutable statics, so a change affects every drawing produced
        /// afterwards.
        /// </summary>
        public static Color COL_BG = Color.FromRgb(0, 0, 0);              // Black background
        public static Color COL_FRAME = Color.FromRgb(0, 255, 0);          // Pure green for door frame
        public static Color COL_LEAF = Color.FromRgb(255, 0, 255);         // Pure magenta for door leaf
        public static Color COL_DIM = Color.FromRgb(255, 0, 0);             // Red for dimension lines
        public static Color COL_DIMTEXT = Color.FromRgb(255, 255, 0);       // Yellow for dimension values
        public static Color COL_GLASS = Color.FromRgb(0, 100, 255);        // Blue for glass / vision panels
        public static Color COL_HW = Color.FromRgb(0, 255, 255);            // Cyan for hardware
        public static Color COL_LABEL = Color.FromRgb(255, 255, 0);         // Yellow for labels
        public static Color COL_THIN = Color.FromRgb(100, 100, 100);        // Dark gray for thin details
        public static Color COL_FFL = Color.FromRgb(0, 255, 0);             // Green for FFL (Finished Flooring Level)

        /// <summary>
        /// Each element group has separate switches for dimensions and for names. Only door profile
        /// names start hidden.
        /// </summary>
        public static bool DoorProfileDim = true;
        public static bool DoorProfileName = false;
        public static bool HardwaresDim = true;
        public static bool HardwaresName = true;
        public static bool VisionPanelDim = true;
        public static bool VisionPanelName = true;

        /// <summary>
        /// Keys are compared without regard to case. Each entry stores a last-write time alongside
        /// its parsed entities.
        /// </summary>
        private static readonly Dictionary<string, CachedDxfEntry> _dxfCache = new Dictionary<string, CachedDxfEntry>(StringComparer.OrdinalIgnoreCase);

        private class CachedDxfEntry
        {
            public DateTime LastWrite;
            public List<DxfEntity> Entities;
        }

        /// <summary>
        /// A single process-wide scene reference that stays null until something assigns it.
        /// </summary>
        public static CadDrawingScene currentCadScene = null;


        private class DxfBatchKey : IEquatable<DxfBatchKey>
        {
            public Brush Stroke;
            public double Thickness;
            public override bool Equals(object obj) => Equals(obj as DxfBatchKey);
            /// <summary>
            /// Two keys are equal only when they hold the same Brush instance, not merely an equal
            /// colour, and their thicknesses differ by less than 0.01.
            /// </summary>
            public bool Equals(DxfBatchKey other) => other != null && ReferenceEquals(Stroke, other.Stroke) && Math.Abs(Thickness - other.Thickness) < 0.01;
            public override int GetHashCode() => (Stroke != null ? Stroke.GetHashCode() : 0) ^ Thickness.GetHashCode();
        }

        // ================ Hardware Clearance Ruler Helpers ================

        private class CanvasHwDimItem
        {
            /// <summary>
            /// A plain holder of values for one hardware clearance dimension on the canvas, with no
            /// behaviour of its own.
            /// </summary>
            public string Category;
            public string ModelName;
            public double Height;
            public double TargetY;
            public double PhysicalX1;
            public double PhysicalX2;
            public double LabelY;
            public bool IsTopRef;
        }
    }
}
