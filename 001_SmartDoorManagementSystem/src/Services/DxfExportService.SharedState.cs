/*
 * Holds the shared state and data shapes for DXF export: static caches for hardware geometry, DXF
 * templates, design settings and inventory rows, plus plain classes that describe trained door and
 * hardware templates and the design rules applied to them. SdDesignLogicSettings is the root. It
 * lists door models, hardware models and clearance heights, and carries numeric defaults for
 * hinge, lock, glass and clearance positions. Door and hardware models point at drawing entities
 * through integer index lists in SdPartSelectionInfo and SdHardwarePartTraining, where -1 marks a
 * line not yet chosen. The class is static, so every cache here lives for the whole process and is
 * shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Keyed with the default case-sensitive string comparer, unlike the template cache below,
        /// so keys that differ only in case are separate entries.
        /// </summary>
        private static readonly Dictionary<string, List<DxfEntity>> _hwCache = new Dictionary<string, List<DxfEntity>>();

        /// <summary>
        /// The cached settings object and the time it was stored both start empty, with the
        /// timestamp at DateTime.MinValue, the earliest possible value, so the pair reads as never
        /// loaded.
        /// </summary>
        private static SdDesignLogicSettings _cachedDesignSettings = null;
        private static DateTime _cachedDesignSettingsTime = DateTime.MinValue;
        /// <summary>
        /// Lock object declared for reading or replacing the cached settings and their timestamp
        /// together.
        /// </summary>
        private static readonly object _designSettingsLock = new object();

        /// <summary>
        /// Template entities are keyed case-insensitively, so "Frame.DXF" and "frame.dxf" resolve
        /// to the same entry. It is paired with _dxfCacheLock, which is a separate object from the
        /// design settings lock.
        /// </summary>
        private static readonly Dictionary<string, List<DxfEntity>> _dxfTemplateCache = new Dictionary<string, List<DxfEntity>>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _dxfCacheLock = new object();

        /// <summary>
        /// Records which entities of a drawing make up one trained part. Index lists pick groups of
        /// entities, single indices pick reference lines, and flags note whether directions and
        /// thickness were confirmed.
        /// </summary>
        public class SdPartSelectionInfo
        {
            public bool IsSelected { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            
            /// <summary>
            /// Positions in an entity list. The top and side bending lists hold separate index sets
            /// from the main selection.
            /// </summary>
            public List<int> SelectedIndices { get; set; }
            public List<int> TopBendingIndices { get; set; }
            public List<int> SideBendingIndices { get; set; }
            
            /// <summary>
            /// Each single line index uses -1 for no line chosen, which can never match a real list
            /// position because those start at 0.
            /// </summary>
            public int TopDirectionLineIndex { get; set; }
            public int SideDirectionLineIndex { get; set; }
            public int BottomSideLineIndex { get; set; }
            public int CenterLineIndex { get; set; }
            public int SideViewLeafFaceLineIndex { get; set; }
            
            public bool DirectionsConfirmed { get; set; }
            public double MaterialThickness { get; set; }
            public bool ThicknessConfirmed { get; set; }
            
            /// <summary>
            /// Origin and center start at 0,0, so a part whose origin was never set sits at the
            /// drawing origin.
            /// </summary>
            public double OriginX { get; set; }
            public double OriginY { get; set; }
            public double CenterX { get; set; }
            public double CenterY { get; set; }

            /// <summary>
            /// All lists start empty rather than null, so a fresh selection can be appended to and
            /// iterated without checks. Width, Height and MaterialThickness stay at 0, and both
            /// confirmation flags stay false.
            /// </summary>
            public SdPartSelectionInfo()
            {
                SelectedIndices = new List<int>();
                TopBendingIndices = new List<int>();
                SideBendingIndices = new List<int>();
                TopDirectionLineIndex = -1;
                SideDirectionLineIndex = -1;
                BottomSideLineIndex = -1;
                CenterLineIndex = -1;
                SideViewLeafFaceLineIndex = -1;
                OriginX = 0;
                OriginY = 0;
                CenterX = 0;
                CenterY = 0;
            }
        }

        /// <summary>
        /// Names an extra part, its free-text Relation and its selection. There is no constructor,
        /// so SelectionInfo is null until assigned.
        /// </summary>
        public class SdCustomPartDesign
        {
            public string PartName { get; set; }
            public string Relation { get; set; }
            public SdPartSelectionInfo SelectionInfo { get; set; }
        }

        /// <summary>
        /// One trained door drawing, with settings kept separately for single, double and
        /// leaf-and-a-half layouts and template lists matched by door type, skin and infill values.
        /// </summary>
        public class SdDoorModelDesign
        {
            public string Id { get; set; }
            public string DoorType { get; set; }
            public string DoorLeafType { get; set; }
            public string DoorSkinType { get; set; }
            public string DwgFilePath { get; set; }
            public string Direction { get; set; }
            public string CoreInfill { get; set; }
            public string BottomType { get; set; }

            public List<SdFrameTemplateDesign> FrameTemplates { get; set; }
            public List<SdVisionTemplateDesign> VisionTemplates { get; set; }
            public List<SdDoorTemplateDesign> DoorTemplates { get; set; }

            public List<SdCustomPartDesign> CustomParts { get; set; }

            /// <summary>
            /// Only CustomParts is created here. The three template lists and every
            /// SdPartSelectionInfo property stay null on a new object, so readers must check them
            /// before use.
            /// </summary>
            public SdDoorModelDesign()
            {
                CustomParts = new List<SdCustomPartDesign>();
            }

            // SINGLE
            public double SingleDoorFrameFaceWidth { get; set; }
            /// <summary>
            /// Each layout keeps its own numbers; for example, SingleDoorSOWidth and
            /// DoubleDoorSOWidth are independent, so changing one layout leaves the others as they
            /// were. Handing is stored as a string.
            /// </summary>
            public double SingleDoorSOHeight { get; set; }
            public double SingleDoorSOWidth { get; set; }
            public double SingleDoorJambDepth { get; set; }
            public string SingleDoorHanding { get; set; }
            public SdPartSelectionInfo SingleDoor_Ground { get; set; }
            public SdPartSelectionInfo SingleDoor_Frame { get; set; }
            public SdPartSelectionInfo SingleDoor_Leaf { get; set; }

            // DOUBLE
            public double DoubleDoorFrameFaceWidth { get; set; }
            public double DoubleDoorSOHeight { get; set; }
            public double DoubleDoorSOWidth { get; set; }
            public double DoubleDoorJambDepth { get; set; }
            public string DoubleDoorHanding { get; set; }
            public SdPartSelectionInfo DoubleDoor_Ground { get; set; }
            public SdPartSelectionInfo DoubleDoor_Frame { get; set; }
            /// <summary>
            /// The double and leaf-and-a-half layouts have two leaf selections, active and
            /// inactive, where the single layout has one.
            /// </summary>
            public SdPartSelectionInfo DoubleDoor_ActiveLeaf { get; set; }
            public SdPartSelectionInfo DoubleDoor_InactiveLeaf { get; set; }

            // LEAF AND A HALF
            public double LeafAndHalfFrameFaceWidth { get; set; }
            public double LeafAndHalfSOHeight { get; set; }
            public double LeafAndHalfSOWidth { get; set; }
            public double LeafAndHalfJambDepth { get; set; }
            public string LeafAndHalfHanding { get; set; }
            public SdPartSelectionInfo LeafAndHalf_Ground { get; set; }
            public SdPartSelectionInfo LeafAndHalf_Frame { get; set; }
            public SdPartSelectionInfo LeafAndHalf_ActiveLeaf { get; set; }
            public SdPartSelectionInfo LeafAndHalf_InactiveLeaf { get; set; }

            /// <summary>
            /// Layout selections are stored once per door model and are shared by all three door
            /// types.
            /// </summary>
            public SdPartSelectionInfo Layout_DoorElevation { get; set; }
            public SdPartSelectionInfo Layout_GlassDetails { get; set; }
            public SdPartSelectionInfo Layout_FrameProfile { get; set; }
            public SdPartSelectionInfo Layout_DoorFrame { get; set; }
            public SdPartSelectionInfo Layout_HardwareDetails { get; set; }
            public SdPartSelectionInfo Layout_CompleteLayout { get; set; }

            /// <summary>
            /// Frame template matched by door type and infill. FrameFaceWidth and FrameJambWidth
            /// are strings here, unlike the double FrameFaceWidth on the settings class, so
            /// comparing them needs a conversion.
            /// </summary>
            public class SdFrameTemplateDesign
            {
                public string DoorType { get; set; }
                public string CoreInfill { get; set; }
                public string FrameFaceWidth { get; set; }
                public string FrameJambWidth { get; set; }
                public SdPartSelectionInfo Selection { get; set; }

                /// <summary>
                /// Each template constructor always creates Selection, so a new template never has
                /// a null selection, unlike the outer class's selection properties.
                /// </summary>
                public SdFrameTemplateDesign()
                {
                    Selection = new SdPartSelectionInfo();
                }
            }

            /// <summary>
            /// Vision template matched by infill, skin, glass panel type and vision glass type.
            /// </summary>
            public class SdVisionTemplateDesign
            {
                public string CoreInfill { get; set; }
                public string DoorSkinType { get; set; }
                public string GlassPanelType { get; set; }
                public string VisionGlassType { get; set; }
                public SdPartSelectionInfo Selection { get; set; }

                public SdVisionTemplateDesign()
                {
                    Selection = new SdPartSelectionInfo();
                }
            }

            public class SdDoorTemplateDesign
            {
                public string DoorType { get; set; }
                public string CoreInfill { get; set; }
                public string DoorSkinType { get; set; }
                public SdPartSelectionInfo Selection { get; set; }

                public SdDoorTemplateDesign()
                {
                    Selection = new SdPartSelectionInfo();
                }
            }
        }

        /// <summary>
        /// A trained hardware drawing, linked to a door model through DoorModelId with
        /// DoorModelName stored alongside it. PartTrainings starts as an empty list.
        /// </summary>
        public class SdHardwareModelDesign
        {
            public string Id { get; set; }
            public string Category { get; set; }
            public string Type { get; set; }
            public string Brand { get; set; }
            public string ModelName { get; set; }
            public string DwgFilePath { get; set; }
            public string DoorModelId { get; set; }
            public string DoorModelName { get; set; }

            public List<SdHardwarePartTraining> PartTrainings { get; set; }

            public SdHardwareModelDesign()
            {
                PartTrainings = new List<SdHardwarePartTraining>();
            }
        }

        /// <summary>
        /// Training for one door part of a hardware drawing. Index lists select the entities for
        /// the part, its top and side views and its top, bottom and lock cutouts, and single
        /// indices pick reference lines, with -1 meaning unset. IsTrained starts false.
        /// </summary>
        public class SdHardwarePartTraining
        {
            public string DoorPartName { get; set; }
            public bool IsTrained { get; set; }
            public int TopDirectionLineIndex { get; set; }
            public int HingeOrLockSideLineIndex { get; set; }
            public int BottomSideLineIndex { get; set; }
            public int SideViewLeafFaceLineIndex { get; set; }
            public List<int> PartIndices { get; set; }
            [Newtonsoft.Json.JsonProperty("TopBendingIndices")]
            public List<int> TopViewIndices { get; set; }
            [Newtonsoft.Json.JsonProperty("SideBendingIndices")]
            public List<int> SideViewIndices { get; set; }
            public List<int> TopCutoutIndices { get; set; }
            public List<int> BottomCutoutIndices { get; set; }
            public List<int> LockCutoutIndices { get; set; }

            public SdHardwarePartTraining()
            {
                TopDirectionLineIndex = -1;
                HingeOrLockSideLineIndex = -1;
                BottomSideLineIndex = -1;
                SideViewLeafFaceLineIndex = -1;
                PartIndices = new List<int>();
                TopViewIndices = new List<int>();
                SideViewIndices = new List<int>();
                TopCutoutIndices = new List<int>();
                BottomCutoutIndices = new List<int>();
                LockCutoutIndices = new List<int>();
            }
        }

        /// <summary>
        /// Stores three separate height values for each category and type pair.
        /// </summary>
        public class SdHardwareClearanceHeight
        {
            public string Category { get; set; }
            public string Type { get; set; }
            public double Height { get; set; }
            public double TopMaxHeight { get; set; }
            public double ThirdHeight { get; set; }
        }

        public class SdDesignLogicSettings
        {
            public List<SdDoorModelDesign> ShopDrawingModels { get; set; }
            public List<SdHardwareModelDesign> HardwareModels { get; set; }
            public List<SdHardwareClearanceHeight> HardwareClearances { get; set; }

            /// <summary>
            /// Numeric design rules shared by every door model. FrameFaceWidth here is one global
            /// value, while each door model also stores its own per-layout frame face widths.
            /// </summary>
            public double HingeTopOffset { get; set; }
            public double HingeBottomOffset { get; set; }
            public double HingeTopSecondOffset { get; set; }
            public double LockDefaultHeight { get; set; }
            public double HandleDefaultHeight { get; set; }
            public double GlassPanelHeight { get; set; }
            public double GlassMinMarginTop { get; set; }
            public double GlassMinMarginBottom { get; set; }
            public double GlassMinMarginSides { get; set; }
            public double LeafTopClearance { get; set; }
            public double LeafSideClearance { get; set; }
            public double LeafBottomClearance { get; set; }
            public double LeafBetweenGap { get; set; }
            public double FrameFaceWidth { get; set; }

            /// <summary>
            /// Lists start empty and numbers take the defaults below. A deserializer that builds
            /// objects through this constructor keeps these values for any property the data leaves
            /// out.
            /// </summary>
            public SdDesignLogicSettings()
            {
                ShopDrawingModels = new List<SdDoorModelDesign>();
                HardwareModels = new List<SdHardwareModelDesign>();
                HardwareClearances = new List<SdHardwareClearanceHeight>();

                // By default, hinges start 250 from the top and bottom, and the second top hinge
                // offset is also 250. The lock and handle share a default height of 1000. Leaf
                // clearances are 3 at the top and sides and 10 at the bottom, with a gap of 4
                // between leaves.
                HingeTopOffset = 250;
                HingeBottomOffset = 250;
                HingeTopSecondOffset = 250;
                LockDefaultHeight = 1000;
                HandleDefaultHeight = 1000;
                GlassPanelHeight = 1400;
                GlassMinMarginTop = 150;
                GlassMinMarginBottom = 150;
                GlassMinMarginSides = 150;
                LeafTopClearance = 3;
                LeafSideClearance = 3;
                LeafBottomClearance = 10;
                LeafBetweenGap = 4;
                FrameFaceWidth = 40;
            }
        }

        /// <summary>
        /// Pairs one drawing entity with the part, sub-part and template it came from, plus
        /// hardware category, type and model labels.
        /// </summary>
        public class SdEntityWrapper
        {
            public DxfEntity Entity { get; set; }
            public string PartType { get; set; }
            public string SubPartType { get; set; }
            public int TemplateIndex { get; set; }

            public string HardwareCategory { get; set; }
            public string HardwareType { get; set; }
            public string HardwareModel { get; set; }

            public SdEntityWrapper()
            {
                // TemplateIndex of -1 means the entity is tied to no template. The string labels
                // stay null until set.
                TemplateIndex = -1;
            }

            public SdEntityWrapper(DxfEntity entity, int templateIndex, string partType, string subPartType)
            {
                Entity = entity;
                TemplateIndex = templateIndex;
                PartType = partType;
                SubPartType = subPartType;
            }
        }

        public class InventoryHardwareRow
        {
            public string Category { get; set; }
            public string Type { get; set; }
            public string Brand { get; set; }
            public string Model { get; set; }
        }

        /// <summary>
        /// HardwareItems has no initializer, so it is null until set.
        /// </summary>
        public class InventoryDatabase
        {
            public List<InventoryHardwareRow> HardwareItems { get; set; }
        }

        /// <summary>
        /// Starts null, unlike the dictionary caches, which are created empty, so code reading it
        /// has to handle null.
        /// </summary>
        private static List<InventoryHardwareRow> _inventoryCache = null;
    }
}
