/*
 * Holds the data records that the door-design window works with. All of them are nested types
 * inside the TestRunner window class, so other code reaches them as TestRunner.DoorModelDesign,
 * TestRunner.QuoteItem and so on. DesignLogicSettings is the root: it owns lists of
 * DoorModelDesign records by kind, HardwareModelDesign records whose HardwarePartTraining entries
 * hold line indices for each door part, clearance heights, and numeric defaults. Both model
 * classes rebuild a TrainedPartsSummary string on every read from whichever part selections are
 * marked, so the text always follows the current flags. QuoteItem, ShopDrawingItem and
 * DevDrawingItem each carry one line item's sizes, options and hardware, while DrawingTarget is
 * built for one output mode and tracks the bounding box of what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        public partial class DoorModelDesign
        {
            public string Id { get; set; }
            /// <summary>
            /// DoorType and DoorLeafType decide which part selections TrainedPartsSummary reports,
            /// so their exact text matters; see the comparisons in that getter.
            /// </summary>
            public string DoorType { get; set; }
            public string DoorLeafType { get; set; }
            public string DoorSkinType { get; set; }
            public string CoreInfill { get; set; }
            public string DwgFilePath { get; set; }
            
            // Unified Frame Mapping
            public string FrameProfile_DoorType { get; set; }
            public string FrameProfile_CoreInfill { get; set; }
            /// <summary>
            /// The face and jamb widths here are strings, unlike the numeric
            /// SingleDoorFrameFaceWidth and similar fields further down, so no arithmetic is done
            /// on them in this class.
            /// </summary>
            public string FrameProfile_FrameFaceWidth { get; set; }
            public string FrameProfile_FrameJambWidth { get; set; }

            // Unified Vision Mapping
            public string VisionProfile_CoreInfill { get; set; }
            public string VisionProfile_DoorSkinType { get; set; }
            public string VisionProfile_GlassPanelType { get; set; }
            public string VisionProfile_VisionGlassType { get; set; }

            // Unified Door Leaf Mapping
            public string DoorProfile_DoorType { get; set; }
            public string DoorProfile_CoreInfill { get; set; }
            public string DoorProfile_DoorSkinType { get; set; }
            
            /// <summary>
            /// The constructor does not create VisionTemplates or DoorTemplates, so both stay null
            /// until assigned and must be checked before use.
            /// </summary>
            public List<VisionTemplateDesign> VisionTemplates { get; set; }
            public List<DoorTemplateDesign> DoorTemplates { get; set; }

            public string Direction { get; set; }
            public string ModelName { get; set; }
            public string BottomType { get; set; }
            public string Timestamp { get; set; }
            /// <summary>
            /// The three material flags are independent; nothing here stops more than one of them,
            /// or none, from being true.
            /// </summary>
            public bool MaterialMS { get; set; }
            public bool MaterialSS { get; set; }
            public bool MaterialGI { get; set; }

            /// <summary>
            /// The constructor sets all six sizes to 0, so a new record reads 0 for each until a
            /// real value is assigned.
            /// </summary>
            public double SOHeight { get; set; }
            public double SOWidth { get; set; }
            public double JambDepth { get; set; }
            public double UnderClearance { get; set; }
            public double ActiveLeafW { get; set; }
            public double InactiveLeafW { get; set; }

            public PartSelectionInfo CoverSkin { get; set; }
            public PartSelectionInfo BaseSkin { get; set; }
            public PartSelectionInfo ActiveCover { get; set; }
            public PartSelectionInfo ActiveBase { get; set; }
            public PartSelectionInfo InactiveCover { get; set; }
            public PartSelectionInfo InactiveBase { get; set; }

            public PartSelectionInfo FrameLeft { get; set; }
            public PartSelectionInfo FrameRight { get; set; }
            public PartSelectionInfo FrameHeader { get; set; }
            public PartSelectionInfo FrameBottom { get; set; }

            public PartSelectionInfo VPTop { get; set; }
            public PartSelectionInfo VPSide { get; set; }
            public PartSelectionInfo VPCutout { get; set; }
            public PartSelectionInfo VPCoverCutout { get; set; }
            public PartSelectionInfo VPBaseCutout { get; set; }

            public List<CustomPartDesign> CustomParts { get; set; }

            /// <summary>
            /// There is one hardware name list per door configuration, and the constructor creates
            /// all three empty, so they can be added to without a null check.
            /// </summary>
            public List<string> SingleDoorHardwareList { get; set; }
            public List<string> DoubleDoorHardwareList { get; set; }
            public List<string> LeafAndHalfHardwareList { get; set; }

            /// <summary>
            /// Each configuration keeps its own group of size, handing and model id. The
            /// constructor sets the sizes to 0, the handing to "LH" and the model id to an empty
            /// string, so none of them is null on a new record.
            /// </summary>
            public double SingleDoorFrameFaceWidth { get; set; }
            public double SingleDoorSOHeight { get; set; }
            public double SingleDoorSOWidth { get; set; }
            public double SingleDoorJambDepth { get; set; }
            public string SingleDoorHanding { get; set; }
            public string SingleDoorModelId { get; set; }

            public double DoubleDoorFrameFaceWidth { get; set; }
            public double DoubleDoorSOHeight { get; set; }
            public double DoubleDoorSOWidth { get; set; }
            public double DoubleDoorJambDepth { get; set; }
            public string DoubleDoorHanding { get; set; }
            public string DoubleDoorModelId { get; set; }

            public double LeafAndHalfFrameFaceWidth { get; set; }
            public double LeafAndHalfSOHeight { get; set; }
            public double LeafAndHalfSOWidth { get; set; }
            public double LeafAndHalfJambDepth { get; set; }
            public string LeafAndHalfHanding { get; set; }
            public string LeafAndHalfModelId { get; set; }

            /// <summary>
            /// These are the ground, frame and leaf selections per configuration; the double and
            /// leaf-and-half sets split the leaf into active and inactive, while the single set has
            /// one leaf. TrainedPartsSummary does not read them.
            /// </summary>
            public PartSelectionInfo SingleDoor_Ground { get; set; }
            public PartSelectionInfo SingleDoor_Frame { get; set; }
            public PartSelectionInfo SingleDoor_Leaf { get; set; }

            public PartSelectionInfo DoubleDoor_Ground { get; set; }
            public PartSelectionInfo DoubleDoor_Frame { get; set; }
            public PartSelectionInfo DoubleDoor_ActiveLeaf { get; set; }
            public PartSelectionInfo DoubleDoor_InactiveLeaf { get; set; }

            public PartSelectionInfo LeafAndHalf_Ground { get; set; }
            public PartSelectionInfo LeafAndHalf_Frame { get; set; }
            public PartSelectionInfo LeafAndHalf_ActiveLeaf { get; set; }
            public PartSelectionInfo LeafAndHalf_InactiveLeaf { get; set; }

            /// <summary>
            /// The Layout_ selections are the only ones TrainedPartsSummary reads when DoorLeafType
            /// is "Layout" or "Specification".
            /// </summary>
            public PartSelectionInfo Layout_DoorElevation { get; set; }
            public PartSelectionInfo Layout_GlassDetails { get; set; }
            public PartSelectionInfo Layout_FrameProfile { get; set; }
            public PartSelectionInfo Layout_DoorFrame { get; set; }
            public PartSelectionInfo Layout_HardwareDetails { get; set; }
            public PartSelectionInfo Layout_CompleteLayout { get; set; }

            /// <summary>
            /// The summary is recomputed on each read, with no caching, from the IsSelected flags.
            /// Labels follow a fixed order within each branch, and the result is joined with ", ",
            /// or is "None" when nothing is selected.
            /// </summary>
            public string TrainedPartsSummary
            {
                get
                {
                    List<string> list = new List<string>();
                    // This match is exact and case-sensitive, unlike the later comparisons, so
                    // "layout" falls through to the DoorType branches. The early return also means
                    // custom parts are never listed for these two leaf types.
                    if (DoorLeafType == "Layout" || DoorLeafType == "Specification")
                    {
                        if (Layout_DoorElevation != null && Layout_DoorElevation.IsSelected) { list.Add("Elevation"); }
                        if (Layout_GlassDetails != null && Layout_GlassDetails.IsSelected) { list.Add("Glass"); }
                        if (Layout_FrameProfile != null && Layout_FrameProfile.IsSelected) { list.Add("Profile"); }
                        if (Layout_DoorFrame != null && Layout_DoorFrame.IsSelected) { list.Add("Frame"); }
                        if (Layout_HardwareDetails != null && Layout_HardwareDetails.IsSelected) { list.Add("Hardware"); }
                        if (Layout_CompleteLayout != null && Layout_CompleteLayout.IsSelected) { list.Add("CompleteLayout"); }
                        return list.Count > 0 ? string.Join(", ", list) : "None";
                    }

                    // For these two door types only vision panel parts are reported, with plain
                    // labels such as "Top" rather than the "VPTop" used in the general branch.
                    if (string.Equals(DoorType, "Frame type", System.StringComparison.OrdinalIgnoreCase) || string.Equals(DoorType, "Flush Type", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (VPCoverCutout != null && VPCoverCutout.IsSelected) { list.Add("Cover Cutout"); }
                        if (VPBaseCutout != null && VPBaseCutout.IsSelected) { list.Add("Base Cutout"); }
                        // Cutout is listed only when Cover Cutout is not selected, so the two
                        // never appear together. With VPCutout, VPCoverCutout and VPTop all
                        // selected, this branch gives "Cover Cutout, Top".
                        if (VPCutout != null && VPCutout.IsSelected && (VPCoverCutout == null || !VPCoverCutout.IsSelected)) { list.Add("Cutout"); }
                        if (VPTop != null && VPTop.IsSelected) { list.Add("Top"); }
                        if (VPSide != null && VPSide.IsSelected) { list.Add("Side"); }
                    }
                    else if (string.Equals(DoorType, "Transom Panel", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (FrameLeft != null && FrameLeft.IsSelected) { list.Add("FrmLeft"); }
                        if (FrameRight != null && FrameRight.IsSelected) { list.Add("FrmRight"); }
                        if (FrameHeader != null && FrameHeader.IsSelected) { list.Add("FrmHeader"); }
                        if (FrameBottom != null && FrameBottom.IsSelected) { list.Add("FrmBottom"); }
                    }
                    else
                    {
                        // The first two comparisons are the same under OrdinalIgnoreCase. Any
                        // other leaf type, including null or "Double", takes the active/inactive
                        // branch below.
                        if (string.Equals(DoorLeafType, "SINGLE", System.StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(DoorLeafType, "Single", System.StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(DoorLeafType, "Single Leaf", System.StringComparison.OrdinalIgnoreCase))
                        {
                            if (CoverSkin != null && CoverSkin.IsSelected) { list.Add("Cover"); }
                            if (BaseSkin != null && BaseSkin.IsSelected) { list.Add("Base"); }
                        }
                        else
                        {
                            // Non-single leaves report the active and inactive cover and base
                            // skins, in this order.
                            if (ActiveCover != null && ActiveCover.IsSelected) { list.Add("Active Cover"); }
                            if (ActiveBase != null && ActiveBase.IsSelected) { list.Add("Active Base"); }
                            if (InactiveCover != null && InactiveCover.IsSelected) { list.Add("Inactive Cover"); }
                            if (InactiveBase != null && InactiveBase.IsSelected) { list.Add("Inactive Base"); }
                        }

                        // For every door type not caught above, frame members and vision panel
                        // parts are added after the leaf skins, whatever the leaf type.
                        if (FrameLeft != null && FrameLeft.IsSelected) { list.Add("FrmLeft"); }
                        if (FrameRight != null && FrameRight.IsSelected) { list.Add("FrmRight"); }
                        if (FrameHeader != null && FrameHeader.IsSelected) { list.Add("FrmHeader"); }
                        if (FrameBottom != null && FrameBottom.IsSelected) { list.Add("FrmBottom"); }
                        // In this branch the top and side parts carry a "VP" prefix, whereas the
                        // cutout labels read the same as in the vision branch.
                        if (VPTop != null && VPTop.IsSelected) { list.Add("VPTop"); }
                        if (VPSide != null && VPSide.IsSelected) { list.Add("VPSide"); }
                        if (VPCoverCutout != null && VPCoverCutout.IsSelected) { list.Add("Cover Cutout"); }
                        if (VPBaseCutout != null && VPBaseCutout.IsSelected) { list.Add("Base Cutout"); }
                        if (VPCutout != null && VPCutout.IsSelected && (VPCoverCutout == null || !VPCoverCutout.IsSelected)) { list.Add("Cutout"); }
                    }

                    // Custom parts are appended after the built-in labels, in list order; null
                    // entries and entries with a null SelectionInfo are skipped.
                    if (CustomParts != null)
                    {
                        foreach (var item in CustomParts)
                        {
                            if (item != null && item.SelectionInfo != null && item.SelectionInfo.IsSelected)
                            {
                                // A null or empty PartName is shown as "Custom".
                                string name = !string.IsNullOrEmpty(item.PartName) ? item.PartName : "Custom";
                                // Duplicates are dropped by an exact, case-sensitive match. So two
                                // unnamed custom parts give one "Custom", and a custom part named
                                // "Top" adds nothing if the vision branch already listed "Top".
                                if (!list.Contains(name)) { list.Add(name); }
                            }
                        }
                    }

                    return list.Count > 0 ? string.Join(", ", list) : "None";
                }
            }

            /// <summary>
            /// Every PartSelectionInfo and list gets a fresh instance, so a new record has no nulls
            /// there; the null checks in the summary only matter once a property is set to null
            /// afterwards.
            /// </summary>
            public DoorModelDesign()
            {
                SOHeight = 0; SOWidth = 0; JambDepth = 0; UnderClearance = 0; ActiveLeafW = 0; InactiveLeafW = 0;
                CoverSkin = new PartSelectionInfo(); BaseSkin = new PartSelectionInfo();
                ActiveCover = new PartSelectionInfo(); ActiveBase = new PartSelectionInfo();
                InactiveCover = new PartSelectionInfo(); InactiveBase = new PartSelectionInfo();
                FrameLeft = new PartSelectionInfo(); FrameRight = new PartSelectionInfo();
                FrameHeader = new PartSelectionInfo(); FrameBottom = new PartSelectionInfo();
                VPTop = new PartSelectionInfo(); VPSide = new PartSelectionInfo(); VPCutout = new PartSelectionInfo(); VPCoverCutout = new PartSelectionInfo(); VPBaseCutout = new PartSelectionInfo();
                CustomParts = new List<CustomPartDesign>();
                SingleDoorHardwareList = new List<string>(); DoubleDoorHardwareList = new List<string>(); LeafAndHalfHardwareList = new List<string>();
                SingleDoor_Ground = new PartSelectionInfo(); SingleDoor_Frame = new PartSelectionInfo(); SingleDoor_Leaf = new PartSelectionInfo();
                DoubleDoor_Ground = new PartSelectionInfo(); DoubleDoor_Frame = new PartSelectionInfo(); DoubleDoor_ActiveLeaf = new PartSelectionInfo(); DoubleDoor_InactiveLeaf = new PartSelectionInfo();
                LeafAndHalf_Ground = new PartSelectionInfo(); LeafAndHalf_Frame = new PartSelectionInfo(); LeafAndHalf_ActiveLeaf = new PartSelectionInfo(); LeafAndHalf_InactiveLeaf = new PartSelectionInfo();
                
                Layout_DoorElevation = new PartSelectionInfo();
                Layout_GlassDetails = new PartSelectionInfo();
                Layout_FrameProfile = new PartSelectionInfo();
                Layout_DoorFrame = new PartSelectionInfo();
                Layout_HardwareDetails = new PartSelectionInfo();
                Layout_CompleteLayout = new PartSelectionInfo();

                SingleDoorFrameFaceWidth = 0; SingleDoorSOHeight = 0; SingleDoorSOWidth = 0; SingleDoorJambDepth = 0; SingleDoorHanding = "LH"; SingleDoorModelId = "";
                DoubleDoorFrameFaceWidth = 0; DoubleDoorSOHeight = 0; DoubleDoorSOWidth = 0; DoubleDoorJambDepth = 0; DoubleDoorHanding = "LH"; DoubleDoorModelId = "";
                LeafAndHalfFrameFaceWidth = 0; LeafAndHalfSOHeight = 0; LeafAndHalfSOWidth = 0; LeafAndHalfJambDepth = 0; LeafAndHalfHanding = "LH"; LeafAndHalfModelId = "";
            }
            /// <summary>
            /// An extra part named by the user. SelectionInfo is created in the constructor, and
            /// the three Stretch flags are separate booleans with nothing here keeping only one of
            /// them set.
            /// </summary>
            public class CustomPartDesign
            {
                public string PartName { get; set; }
                public string Relation { get; set; }
                public bool StretchNone { get; set; }
                public bool StretchHeight { get; set; }
                public bool StretchSide { get; set; }
                public PartSelectionInfo SelectionInfo { get; set; }
                public CustomPartDesign() { SelectionInfo = new PartSelectionInfo(); }
            }
            /// <summary>
            /// FrameTemplateDesign, VisionTemplateDesign and DoorTemplateDesign each pair text
            /// criteria with a Selection that their constructor always creates, so Selection is
            /// never null on a new instance.
            /// </summary>
            public class FrameTemplateDesign
            {
                public string DoorType { get; set; }
                public string CoreInfill { get; set; }
                public string FrameFaceWidth { get; set; }
                public string FrameJambWidth { get; set; }
                public PartSelectionInfo Selection { get; set; }
                public FrameTemplateDesign() { Selection = new PartSelectionInfo(); }
            }
            public class VisionTemplateDesign
            {
                public string CoreInfill { get; set; }
                public string DoorSkinType { get; set; }
                public string GlassPanelType { get; set; }
                public string VisionGlassType { get; set; }
                public PartSelectionInfo Selection { get; set; }
                public VisionTemplateDesign() { Selection = new PartSelectionInfo(); }
            }
            public class DoorTemplateDesign
            {
                public string DoorType { get; set; }
                public string CoreInfill { get; set; }
                public string DoorSkinType { get; set; }
                public PartSelectionInfo Selection { get; set; }
                public DoorTemplateDesign() { Selection = new PartSelectionInfo(); }
            }
        }
        /// <summary>
        /// One hardware clearance entry, identified by its Category and Type text; the class sets
        /// no defaults, so all three heights start at 0.
        /// </summary>
        public class HardwareClearanceHeight
        {
            public string Category { get; set; }
            public string Type { get; set; }
            public string ModelName { get; set; }
            public double Height { get; set; } // Target/Ideal Height
            public double TopMaxHeight { get; set; } // Maximum allowed height (if any)
            public double ThirdHeight { get; set; } // Third hinge or variable offset height
        }

        /// <summary>
        /// The root settings object groups the model lists by kind and carries the numeric defaults
        /// the design logic starts from.
        /// </summary>
        public class DesignLogicSettings
        {
            public List<HardwareClearanceHeight> HardwareClearances { get; set; }
            public List<HardwareCutoutConfig> HardwareCutouts { get; set; }
            public List<DoorModelDesign> DoorModels { get; set; }
            public List<DoorModelDesign> VisionPanelModels { get; set; }
            public List<DoorModelDesign> TransomModels { get; set; }
            public List<DoorModelDesign> ShopDrawingModels { get; set; }
            public List<HardwareModelDesign> HardwareModels { get; set; }
            
            /// <summary>
            /// Each dictionary maps a string key to a list of names; they start empty, and nothing
            /// here links keys across the three.
            /// </summary>
            public Dictionary<string, List<string>> HardwareTypeNames { get; set; }
            public Dictionary<string, List<string>> HardwareBrandNames { get; set; }
            public Dictionary<string, List<string>> HardwareModelNames { get; set; }

            /// <summary>
            /// The margins, offsets, heights and clearances are plain numbers with no range checks,
            /// so a zero or negative value is accepted as set.
            /// </summary>
            public double GlassMinMarginTop { get; set; }
            public double GlassMinMarginBottom { get; set; }
            public double GlassMinMarginSides { get; set; }
            public double HingeTopOffset { get; set; }
            public double HingeBottomOffset { get; set; }
            public double HingeTopSecondOffset { get; set; }
            public double LockDefaultHeight { get; set; }
            public double HandleDefaultHeight { get; set; }
            public double LeafTopClearance { get; set; }
            public double LeafSideClearance { get; set; }
            public double LeafBottomClearance { get; set; }
            public double LeafBetweenGap { get; set; }
            public double FrameFaceWidth { get; set; }
            public double GlassPanelHeight { get; set; }
            /// <summary>
            /// IsLocked is only a flag here: it starts false, and no setter in this class checks
            /// it, so it does not stop the other properties from changing.
            /// </summary>
            public bool IsLocked { get; set; }

            /// <summary>
            /// Every list and dictionary begins empty rather than null, and the numeric defaults
            /// are set in the body, so a new settings object never reads 0 for those figures.
            /// </summary>
            public DesignLogicSettings()
            {
                HardwareClearances = new List<HardwareClearanceHeight>();
                HardwareCutouts = new List<HardwareCutoutConfig>();
                DoorModels = new List<DoorModelDesign>();
                VisionPanelModels = new List<DoorModelDesign>();
                TransomModels = new List<DoorModelDesign>();
                ShopDrawingModels = new List<DoorModelDesign>();
                HardwareModels = new List<HardwareModelDesign>();
                HardwareTypeNames = new Dictionary<string, List<string>>();
                HardwareBrandNames = new Dictionary<string, List<string>>();
                HardwareModelNames = new Dictionary<string, List<string>>();

                GlassMinMarginTop = 150; GlassMinMarginBottom = 150; GlassMinMarginSides = 150;
                HingeTopOffset = 250; HingeBottomOffset = 250; HingeTopSecondOffset = 250;
                LockDefaultHeight = 1000; HandleDefaultHeight = 1000;
                LeafTopClearance = 3; LeafSideClearance = 3; LeafBottomClearance = 10; LeafBetweenGap = 4;
                FrameFaceWidth = 40; GlassPanelHeight = 1400;
                IsLocked = false;
            }
        }
        
        /// <summary>
        /// One hardware model, with its drawing file path, the door model it is tied to by id and
        /// name, and per-part training records.
        /// </summary>
        public class HardwareModelDesign
        {
            public string Id { get; set; }
            public string Category { get; set; }
            public string Type { get; set; }
            public string Brand { get; set; }
            public string ModelName { get; set; }
            public string DwgFilePath { get; set; }
            public string DoorModelId { get; set; }
            public string DoorModelName { get; set; }
            public string Timestamp { get; set; }
            public List<HardwarePartTraining> PartTrainings { get; set; }
            public List<DoorModelDesign.CustomPartDesign> CustomParts { get; set; }
            /// <summary>
            /// Quantity has no initializer, so it starts at 0, unlike the Qnty of quote and drawing
            /// items, which starts at 1.
            /// </summary>
            public int Quantity { get; set; }

            /// <summary>
            /// Lists the DoorPartName of each trained entry in list order, joined with ", ", or
            /// "None". Unlike the door summary, it neither adds custom parts nor removes duplicate
            /// names.
            /// </summary>
            public string TrainedPartsSummary
            {
                get
                {
                    List<string> list = new List<string>();
                    if (PartTrainings != null)
                    {
                        foreach (var part in PartTrainings)
                        {
                            if (part.IsTrained)
                            {
                                list.Add(part.DoorPartName);
                            }
                        }
                    }
                    return list.Count > 0 ? string.Join(", ", list) : "None";
                }
            }

            /// <summary>
            /// Both lists start empty, so TrainedPartsSummary and callers can iterate them straight
            /// away.
            /// </summary>
            public HardwareModelDesign()
            {
                PartTrainings = new List<HardwarePartTraining>();
                CustomParts = new List<DoorModelDesign.CustomPartDesign>();
            }
        }

        /// <summary>
        /// Training for one door part of a hardware model: single line indices mark reference
        /// lines, and the lists gather further indices by role.
        /// </summary>
        public class HardwarePartTraining
        {
            public string DoorPartName { get; set; }
            public bool IsTrained { get; set; }
            public int TopDirectionLineIndex { get; set; }
            public int HingeOrLockSideLineIndex { get; set; }
            public int BottomSideLineIndex { get; set; }
            public int SideViewLeafFaceLineIndex { get; set; }
            /// <summary>
            /// An index may appear in several of these lists at once; nothing here keeps them
            /// disjoint.
            /// </summary>
            public List<int> PartIndices { get; set; }
            public List<int> TopCutoutIndices { get; set; }
            public List<int> BottomCutoutIndices { get; set; }
            public List<int> LockCutoutIndices { get; set; }
            public List<int> TopBendingIndices { get; set; }
            public List<int> SideBendingIndices { get; set; }

            /// <summary>
            /// The four single indices start at -1 rather than the default 0, since 0 would be a
            /// real first position; this lets a value of 0 or above be told apart from the unset
            /// state.
            /// </summary>
            public HardwarePartTraining()
            {
                TopDirectionLineIndex = -1; HingeOrLockSideLineIndex = -1; BottomSideLineIndex = -1; SideViewLeafFaceLineIndex = -1;
                PartIndices = new List<int>(); TopCutoutIndices = new List<int>(); BottomCutoutIndices = new List<int>(); LockCutoutIndices = new List<int>();
                TopBendingIndices = new List<int>(); SideBendingIndices = new List<int>();
            }
        }

        /// <summary>
        /// One quote line, holding the opening sizes, clearances, door, leaf, transom and vision
        /// options, and its hardware.
        /// </summary>
        public class QuoteItem
        {
            public QuoteItem() { }
            public string ItemNo { get; set; }
            /// <summary>
            /// The backing field starts at 1, so a new item has a quantity of one; the setter
            /// accepts any value, including 0 or negatives.
            /// </summary>
            private int _qnty = 1;
            public int Qnty { get { return _qnty; } set { _qnty = value; } }
            public string Description { get; set; }
            public double SellingPrice { get; set; }
            public double Transportation { get; set; }
            public double Installation { get; set; }
            /// <summary>
            /// TotalPrice is stored, not computed: nothing here adds SellingPrice, Transportation
            /// and Installation or multiplies by Qnty.
            /// </summary>
            public double TotalPrice { get; set; }
            public string Requirement { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public double SoWidth { get; set; }
            public double SoHeight { get; set; }
            public double WidthClearance { get; set; }
            public double HeightClearance { get; set; }
            public double Jamb { get; set; }
            public double Undercut { get; set; }
            public double ActiveLeafW { get; set; }
            public double InactiveLeafW { get; set; }
            public string VisionQty { get; set; }
            public string DoorType { get; set; }
            public string LeafType { get; set; }
            public string SkinType { get; set; }
            public string Handing { get; set; }
            public string CoreInfill { get; set; }
            public string MatType { get; set; }
            public string MatGrade { get; set; }
            public bool HasTransom { get; set; }
            public string TransomType { get; set; }
            public double TransomH { get; set; }
            public bool HasVision { get; set; }
            public string VisionType { get; set; }
            public double VisW { get; set; }
            public double VisH { get; set; }
            public string VisionPanelType { get; set; }
            public double VisionGlassThk { get; set; }
            public string BottomType { get; set; }
            public string LeafMatThickness { get; set; }
            public string FrameMatThickness { get; set; }
            /// <summary>
            /// HardwareList and HardwareQtys start null and are separate lists; nothing in this
            /// class keeps their lengths equal.
            /// </summary>
            public List<string> HardwareList { get; set; }
            public List<int> HardwareQtys { get; set; }
            public string SelectedVisionModelId { get; set; }
            public string SelectedVisionModelName { get; set; }
        }

        /// <summary>
        /// A distinct type that carries exactly QuoteItem's members and adds none of its own.
        /// </summary>
        public class ShopDrawingItem : QuoteItem
        {
            public ShopDrawingItem() { }
        }

        /// <summary>
        /// A drawing line item with its own set of fields, not derived from QuoteItem, although
        /// many of its property names match QuoteItem's.
        /// </summary>
        public class DevDrawingItem
        {
            /// <summary>
            /// Holds a description that was set explicitly; when it is null or empty, the getter
            /// builds one instead.
            /// </summary>
            private string _description;

            public string ItemNo { get; set; }
            
            private int _qnty = 1;
            public int Qnty { get { return _qnty; } set { _qnty = value; } }
            
            public string Description 
            { 
                get 
                { 
                    if (!string.IsNullOrEmpty(_description)) return _description;
                    // The fallbacks replace only null, not empty strings. With all three null the
                    // text is "CNC Flat pattern - Single-LH-None"; with "Double", "RH" and "Steel"
                    // it is "CNC Flat pattern - Double-RH-Steel"; and with LeafType "" it becomes
                    // "CNC Flat pattern - -LH-None".
                    return string.Format("CNC Flat pattern - {0}-{1}-{2}", LeafType ?? "Single", Handing ?? "LH", CoreInfill ?? "None");
                } 
                // Assigning null or an empty string switches the generated text back on.
                set { _description = value; } 
            }
            
            public double Width { get; set; }
            public double Height { get; set; }
            public double SoWidth { get; set; }
            public double SoHeight { get; set; }
            public double WidthClearance { get; set; }
            public double HeightClearance { get; set; }
            public string LeafType { get; set; }
            public string Handing { get; set; }
            
            public List<string> HardwareList { get; set; }
            public List<int> HardwareQtys { get; set; }
            
            public string DoorType { get; set; }
            public string DoorSkinType { get; set; }
            public double Jamb { get; set; }
            
            public bool HasTransom { get; set; }
            public double TransomH { get; set; }
            public string TransomType { get; set; }
            public string TransomGlassType { get; set; }
            
            public bool HasVision { get; set; }
            /// <summary>
            /// These are named VisionW and VisionH here but VisW and VisH on QuoteItem, so copying
            /// between the two types has to map them by hand.
            /// </summary>
            public double VisionW { get; set; }
            public double VisionH { get; set; }
            public string VisionType { get; set; }
            public string VisionQty { get; set; }
            public double GlassPanelHeight { get; set; }
            
            public double ActiveLeafW { get; set; }
            public double InactiveLeafW { get; set; }
            
            public string SelectedModelId { get; set; }
            public string SelectedVisionModelId { get; set; }
            public string SelectedVisionModelName { get; set; }
            public string MaterialType { get; set; }
            public string Requirement { get; set; }
            public string SkinType { get; set; }
            public string CoreInfill { get; set; }
            public string MatType { get; set; }
            public string MatGrade { get; set; }

            // Parity properties for shared rendering methods
            public string BottomType { get; set; }
            public double Undercut { get; set; }
            public double VisionGlassThk { get; set; }
            public string VisionPanelType { get; set; }

            /// <summary>
            /// LeafThk and FrameThk are numbers here, while QuoteItem holds LeafMatThickness and
            /// FrameMatThickness as strings.
            /// </summary>
            public double LeafThk { get; set; }
            public double FrameThk { get; set; }
        }

        public partial class DrawingTarget
        {
            /// <summary>
            /// The bounding box of everything recorded so far. The constructors start it inverted,
            /// so until a point is recorded MinX is greater than MaxX and the box is empty.
            /// </summary>
            public double MinX { get; set; }
            public double MaxX { get; set; }
            public double MinY { get; set; }
            public double MaxY { get; set; }

            /// <summary>
            /// Widens the box to include one point. The four tests are independent ifs, not
            /// else-ifs, because on the first point x must become both MinX and MaxX: recording
            /// (10, 5) then (-2, 8) gives X from -2 to 10 and Y from 5 to 8.
            /// </summary>
            private void UpdateExtents(double x, double y)
            {
                if (x < MinX) MinX = x;
                if (x > MaxX) MaxX = x;
                if (y < MinY) MinY = y;
                if (y > MaxY) MaxY = y;
            }

            /// <summary>
            /// Each minimum starts at double.MaxValue and each maximum at double.MinValue, the most
            /// negative double, so the first recorded point replaces all four.
            /// </summary>
            private void InitializeExtents()
            {
                MinX = double.MaxValue;
                MaxX = double.MinValue;
                MinY = double.MaxValue;
                MaxY = double.MinValue;
            }

            /// <summary>
            /// Only one output is set per instance: the builder for the text path, or the acad
            /// objects for the live path, with useAcad telling which. The fields of the other path
            /// stay null.
            /// </summary>
            private StringBuilder dxfBuilder;
            private dynamic acadModelSpace;
            private dynamic acadDoc;
            private bool useAcad;

            /// <summary>
            /// Text output mode. The builder is a reference type stored by reference, so whatever
            /// is written through this target lands in the caller's own instance.
            /// </summary>
            public DrawingTarget(StringBuilder dxfBuilder)
            {
                this.dxfBuilder = dxfBuilder;
                this.useAcad = false;
                InitializeExtents();
            }

            /// <summary>
            /// Live session mode: both objects are held as plain object references, and useAcad is
            /// set to true.
            /// </summary>
            public DrawingTarget(object acadModelSpace, object acadDoc)
            {
                this.acadModelSpace = acadModelSpace;
                this.acadDoc = acadDoc;
                this.useAcad = true;
                InitializeExtents();
            }
        }
    }
}
