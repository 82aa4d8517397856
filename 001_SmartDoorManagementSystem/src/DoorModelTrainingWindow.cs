/*
 * Keeps the selection state of a door-model training window and turns it into flat lookup sets
 * that a redraw can test with one membership check per entity. Any change to the selection calls
 * InvalidateFastLookups, which only marks the sets stale and clears the viewport's per-entity
 * style map. EnsureFastLookups then rebuilds the sets lazily: the drawing entities chosen for the
 * active marking target, the indices held by the active specification template, and the indices
 * held by every other template. The sets are only accurate after EnsureFastLookups has run
 * following the latest invalidation. CreateFrozenBrush builds immutable colour brushes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using SmartDoorManagementSystem.Views;
using static SmartDoorManagementSystem.TestRunner;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        // ── Per-tick lookup structures ─────────────────────────
        // These hashsets are rebuilt once per mutation so the per-tick
        // style switch is a single HashSet<> membership test.
        // See InvalidateFastLookups() / EnsureFastLookups().
        private readonly HashSet<DxfEntity> _fastActiveSelectedSet = new HashSet<DxfEntity>();
        /// <summary>
        /// Holds the integers from the active template's Selection.SelectedIndices and is filled
        /// only when the model's DoorLeafType is Specification.
        /// </summary>
        private readonly HashSet<int> _fastActiveSpecTemplateIndices = new HashSet<int>();
        /// <summary>
        /// Holds the indices from every Frame, Vision and Door template except the active one. The
        /// two pools are filled independently, so an index shared by the active template and
        /// another template appears in both.
        /// </summary>
        private readonly HashSet<int> _fastOtherSpecTemplateIndices = new HashSet<int>();
        /// <summary>
        /// Starts false, so until InvalidateFastLookups is first called, EnsureFastLookups returns
        /// at once and all three sets stay empty.
        /// </summary>
        private bool _fastLookupsDirty = false;

        /// <summary>
        /// EnsureFastLookups reads DoorLeafType and the three template lists from this model. When
        /// it is null, both template index sets stay empty.
        /// </summary>
        private DoorModelDesign currentModel;
        private Button btnSelectModelSingle, btnSelectModelDouble, btnSelectModelLeafAndHalf;
        private TextBlock lblStatusSingleDoor, lblStatusDoubleDoor, lblStatusLeafAndHalf, lblStatusLayout, lblStatusFrameProfile, lblStatusVisionProfile, lblStatusDoorProfile;
        private Border borderTrainingProcedure;
        private Button btnProcGround, btnProcFrame, btnProcLeaf, btnProcActiveLeaf, btnProcInactiveLeaf, btnProcLayoutDoorElevation, btnProcLayoutGlassDetails, btnProcLayoutFrameProfile, btnProcLayoutDoorFrame, btnProcLayoutHardwareDetails, btnProcLayoutCompleteLayout;
        private Action<DoorModelDesign> onSave;
        private bool isVPModel, isTransomModel;
        private bool isShopDrawingDoorModel;
        
        private TextBox txtDwgPath;
        private TextBlock lblStorageStatus;
        private TextBox txtModelName;
        private ComboBox cbHanding;

        private Button btnSelectCover, btnSelectBase, btnSelectActiveCover, btnSelectActiveBase, btnSelectInactiveCover, btnSelectInactiveBase;
        private Button btnSelectFrameLeft, btnSelectFrameRight, btnSelectFrameHeader, btnSelectFrameBottom;
        private Button btnSelectVPTop, btnSelectVPSide;
        
        private TextBlock lblCoverStatus, lblBaseStatus, lblActiveCoverStatus, lblActiveBaseStatus, lblInactiveCoverStatus, lblInactiveBaseStatus;
        private TextBlock lblFrameLeftStatus, lblFrameRightStatus, lblFrameHeaderStatus, lblFrameBottomStatus;
        private TextBlock lblVPTopStatus, lblVPSideStatus;
        
        private Canvas dxfCanvas;
        private CadViewportControl cadViewport;
        private Border borderCanvasWrapper;
        private TextBlock lblDrawingTitle, lblInstruction;
        private ScaleTransform scaleTransform;
        private TranslateTransform translateTransform;

        private List<DxfEntity> dxfEntities;
        /// <summary>
        /// These three dictionaries are keyed by marking target name. activeSelectionMode decides
        /// which one EnsureFastLookups reads for the active target.
        /// </summary>
        private Dictionary<string, List<DxfEntity>> selectedEntitiesByPart;
        private Dictionary<string, List<DxfEntity>> selectedTopBendingEntitiesByPart;
        private Dictionary<string, List<DxfEntity>> selectedSideBendingEntitiesByPart;
        private Dictionary<DxfEntity, string> entityToPartMap;

        private DispatcherTimer zoomDebounceTimer;
        private double lastStrokeScale;
        private bool isZooming;
        private int strokeUpdateGeneration;

        private DxfEntity currentlyHoveredEntity;
        /// <summary>
        /// EnsureFastLookups compares this with the exact strings Part, TopBend and SideBend. Any
        /// other value, including null, falls back to the part dictionary.
        /// </summary>
        private string activeSelectionMode; private Button btnModePart, btnModeTopBend, btnModeSideBend, btnSaveTemplateTraining;
        private Border borderSelector;
        private Button btnSelectVPCutout, btnSelectVPCoverCutout, btnSelectVPBaseCutout;
        /// <summary>
        /// When this is null or empty, the active selection set is left empty whatever the mode.
        /// </summary>
        private string activeMarkingTarget;
        
        private DoorModelDesign.FrameTemplateDesign activeFrameTemplate;
        private DoorModelDesign.VisionTemplateDesign activeVisionTemplate;
        private DoorModelDesign.DoorTemplateDesign activeDoorTemplate;
        /// <summary>
        /// Only the template whose kind matches this value (Frame, Vision or Door, compared
        /// case-sensitively) counts as active. Any other value leaves the active index set empty
        /// and puts every template into the other pool.
        /// </summary>
        private string activeSpecificationProfileType;

        private StackPanel customPartsPanel;
        private TextBox txtPartName;
        private ComboBox cbRelation;
        private CheckBox chkStretchNone, chkStretchHeight, chkStretchSide;
        private Dictionary<string, TextBlock> customPartStatusLabels;
        private Dictionary<string, Button> customPartButtons;
        private Dictionary<string, Grid> customPartRows;
        private Popup popupAddPart;
        private bool isEditingCustomPart;
        private DoorModelDesign.CustomPartDesign editingCustomPart;
        
        private CheckBox chkMaterialMS, chkMaterialSS, chkMaterialGI;

        private TextBox txtSOHeight;
        private TextBox txtSOWidth;
        private TextBox txtJambDepth;
        private TextBox txtUnderClearance;
        private TextBox txtDlActiveLeafW;
        private TextBox txtDlInactiveLeafW;

        // Part Height Input Controls
        private TextBlock lblPartHeightPrompt;
        private TextBox txtPartHeightInput;
        private TextBlock lblPartHeightUnit;

        // Part Width Input Controls
        private TextBlock lblPartWidthPrompt;
        private TextBox txtPartWidthInput;
        private TextBlock lblPartWidthUnit;
        private Border border8;
        private CheckBox chkDirectionsConfirmed;
        private Border borderCenter;
        private CheckBox chkCenterConfirmed;
        private Border borderDynamicHoleArray;
        private CheckBox chkEnableDynamicHoleArray;

        private Border borderDirectionPrompt;
        private TextBlock lblDirectionPrompt;

        private Border borderThicknessCell;
        private TextBox txtThickness;
        private Button btnConfirmThickness;

        private Point lastMousePosition;
        private bool isPanning;
        private Canvas selectionOverlayCanvas;
        private Rectangle selectionBox;
        private Point dragStartPoint;
        private Point dragStartCanvasPoint;
        private bool isDraggingSelection;

        private DesignLogicSettings designSettings;
        private StackPanel specificationParentPanel;
        private StackPanel specificationProfilesContainer;
        private string activeShopDrawingDoorType;

        /// <summary>
        /// Invalidates both the per-tick entity-style lookup hashsets and the
        /// CAD viewport's per-entity resolved-style map.
        /// </summary>
        private void InvalidateFastLookups()
        {
            // Only the flag is set here, so a burst of mutations costs one rebuild at the next
            // EnsureFastLookups call.
            _fastLookupsDirty = true;
            // The flag is set even before the viewport exists, so the first rebuild still happens
            // once the view is created.
            if (cadViewport != null)
            {
                cadViewport.InvalidateEntityStyles();
            }
        }

        /// <summary>
        /// Rebuilds the three per-tick membership hashsets if dirty. Idempotent:
        /// while <see cref="_fastLookupsDirty"/> is false this is a no-op.
        /// </summary>
        private void EnsureFastLookups()
        {
            if (!_fastLookupsDirty) return;
            // Clearing the flag before rebuilding means repeated calls return immediately until
            // the next invalidation.
            _fastLookupsDirty = false;

            // 1) Active selection membership (Part vs TopBend vs SideBend list
            //    for the active marking target). Empty / null target -> empty set.
            _fastActiveSelectedSet.Clear();
            if (!string.IsNullOrEmpty(activeMarkingTarget))
            {
                List<DxfEntity> activeList = null;
                // The mode and the target's entry are tested together. For example, with mode
                // TopBend and no top-bend entry for the target, the TopBend branch fails, the
                // SideBend branch fails on the mode, and the final branch picks the target's part
                // list. A bend mode with no bend lines therefore highlights the part lines.
                if (activeSelectionMode == "Part" && selectedEntitiesByPart.ContainsKey(activeMarkingTarget))
                    activeList = selectedEntitiesByPart[activeMarkingTarget];
                else if (activeSelectionMode == "TopBend" && selectedTopBendingEntitiesByPart.ContainsKey(activeMarkingTarget))
                    activeList = selectedTopBendingEntitiesByPart[activeMarkingTarget];
                else if (activeSelectionMode == "SideBend" && selectedSideBendingEntitiesByPart.ContainsKey(activeMarkingTarget))
                    activeList = selectedSideBendingEntitiesByPart[activeMarkingTarget];
                else if (selectedEntitiesByPart.ContainsKey(activeMarkingTarget))
                    activeList = selectedEntitiesByPart[activeMarkingTarget];

                // activeList stays null when no dictionary has an entry for the target, which
                // leaves the set empty.
                if (activeList != null)
                {
                    // Adding to a HashSet drops duplicate entries that the list may hold.
                    for (int i = 0; i < activeList.Count; i++) _fastActiveSelectedSet.Add(activeList[i]);
                }
            }

            // 2) Specification template anchor indices. Two pools kept
            //    independent: the active template and all other templates.
            _fastActiveSpecTemplateIndices.Clear();
            _fastOtherSpecTemplateIndices.Clear();

            // The comparison ignores case, so specification and SPECIFICATION also qualify. For
            // every other leaf type, both index sets stay empty.
            bool isSpecModel = currentModel != null && string.Equals(currentModel.DoorLeafType, "Specification", StringComparison.OrdinalIgnoreCase);
            if (isSpecModel)
            {
                List<int> activeTplIndices = null;
                // A template whose Selection exists but whose SelectedIndices is null still yields
                // a null list, and the null check below then skips it.
                if (activeSpecificationProfileType == "Frame" && activeFrameTemplate != null && activeFrameTemplate.Selection != null)
                    activeTplIndices = activeFrameTemplate.Selection.SelectedIndices;
                else if (activeSpecificationProfileType == "Vision" && activeVisionTemplate != null && activeVisionTemplate.Selection != null)
                    activeTplIndices = activeVisionTemplate.Selection.SelectedIndices;
                else if (activeSpecificationProfileType == "Door" && activeDoorTemplate != null && activeDoorTemplate.Selection != null)
                    activeTplIndices = activeDoorTemplate.Selection.SelectedIndices;

                if (activeTplIndices != null)
                {
                    for (int i = 0; i < activeTplIndices.Count; i++) _fastActiveSpecTemplateIndices.Add(activeTplIndices[i]);
                }

                if (currentModel != null)
                {
                    if (currentModel.FrameTemplates != null)
                    {
                        foreach (var ft in currentModel.FrameTemplates)
                        {
                            // The active template is skipped by reference equality, and only when
                            // the profile type matches. If the type is Vision, activeFrameTemplate
                            // is still added to the other pool like any frame template.
                            if (activeSpecificationProfileType == "Frame" && activeFrameTemplate == ft) continue;
                            // Templates with a null Selection or a null index list add nothing.
                            if (ft.Selection != null && ft.Selection.SelectedIndices != null)
                                for (int i = 0; i < ft.Selection.SelectedIndices.Count; i++) _fastOtherSpecTemplateIndices.Add(ft.Selection.SelectedIndices[i]);
                        }
                    }
                    // Vision templates follow the same skip-and-collect pattern as frame
                    // templates, using the Vision profile type.
                    if (currentModel.VisionTemplates != null)
                    {
                        foreach (var vt in currentModel.VisionTemplates)
                        {
                            if (activeSpecificationProfileType == "Vision" && activeVisionTemplate == vt) continue;
                            if (vt.Selection != null && vt.Selection.SelectedIndices != null)
                                for (int i = 0; i < vt.Selection.SelectedIndices.Count; i++) _fastOtherSpecTemplateIndices.Add(vt.Selection.SelectedIndices[i]);
                        }
                    }
                    // Door templates follow the same pattern, using the Door profile type.
                    if (currentModel.DoorTemplates != null)
                    {
                        foreach (var dt in currentModel.DoorTemplates)
                        {
                            if (activeSpecificationProfileType == "Door" && activeDoorTemplate == dt) continue;
                            if (dt.Selection != null && dt.Selection.SelectedIndices != null)
                                for (int i = 0; i < dt.Selection.SelectedIndices.Count; i++) _fastOtherSpecTemplateIndices.Add(dt.Selection.SelectedIndices[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a frozen SolidColorBrush for the given RGB components.
        /// </summary>
        private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b)
        {
            // Color.FromRgb gives a fully opaque colour, so these brushes never carry
            // transparency.
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            // A frozen brush cannot be modified afterwards, and setting its properties throws. In
            // exchange, WPF skips change tracking for it and it can be shared across threads and
            // entities.
            brush.Freeze();
            return brush;
        }
    }
}
