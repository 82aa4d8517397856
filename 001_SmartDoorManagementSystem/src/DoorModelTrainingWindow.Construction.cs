/*
 * Constructs the door-model training window and builds its controls in code, like the program's
 * other windows. The constructor keeps the model, the save callback and the design logic read by
 * the hardware section; isStylingEditMode marks a shop-drawing template, and the vision-panel and
 * transom flags follow DoorType as TrainedPartsSummary tests it. It creates the per-part
 * dictionaries with an empty list under every key GetPartSelectionInfo accepts and every custom
 * part name, since the marking code indexes them unchecked. BuildWindow lays out a left column
 * (name, template file, the part section for the model's kind, custom parts and the save form)
 * beside the CAD viewport, whose top-left overlay holds the mode tabs, the step panel, the
 * thickness cell and the prompts. The preview loads through the Load Preview handler once the
 * window is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SmartDoorManagementSystem.Views;
using static SmartDoorManagementSystem.TestRunner;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        // Every fixed key GetPartSelectionInfo resolves; custom part names are added per model.
        private static readonly string[] builtInPartKeys = ("CoverSkin BaseSkin ActiveCover ActiveBase InactiveCover InactiveBase FrameLeft FrameRight FrameHeader FrameBottom " +
            "VPTop VPSide VPCutout VPCoverCutout VPBaseCutout SingleDoor_Ground SingleDoor_Frame SingleDoor_Leaf DoubleDoor_Ground DoubleDoor_Frame " +
            "DoubleDoor_ActiveLeaf DoubleDoor_InactiveLeaf LeafAndHalf_Ground LeafAndHalf_Frame LeafAndHalf_ActiveLeaf LeafAndHalf_InactiveLeaf " +
            "Layout_DoorElevation Layout_GlassDetails Layout_FrameProfile Layout_DoorFrame Layout_HardwareDetails Layout_CompleteLayout").Split(' ');

        /// <summary>
        /// Opens the trainer for model; onSave receives the same model when Save is clicked.
        /// isStylingEditMode is passed only for shop-drawing templates.
        /// </summary>
        public DoorModelTrainingWindow(DoorModelDesign model, Action<DoorModelDesign> onSave, DesignLogicSettings designLogic = null, bool isStylingEditMode = false)
        {
            // The model must not be null: it is read here and two lines below for its DoorType,
            // before any other step.
            currentModel = model;
            this.onSave = onSave;
            designSettings = designLogic;
            isShopDrawingDoorModel = isStylingEditMode;
            // Both checks ignore case, so "FLUSH TYPE" sets isVPModel while "Flush" does not.
            // DoorType can equal only one of these strings, so isVPModel and isTransomModel are
            // never both true.
            isVPModel = string.Equals(model.DoorType, "Frame type", StringComparison.OrdinalIgnoreCase) || string.Equals(model.DoorType, "Flush Type", StringComparison.OrdinalIgnoreCase);
            isTransomModel = string.Equals(model.DoorType, "Transom Panel", StringComparison.OrdinalIgnoreCase);

            // The three selection maps share one key set. They are filled before BuildWindow runs,
            // so the rows and status updates it creates find every part key already present.
            selectedEntitiesByPart = new Dictionary<string, List<DxfEntity>>();
            selectedTopBendingEntitiesByPart = new Dictionary<string, List<DxfEntity>>();
            selectedSideBendingEntitiesByPart = new Dictionary<string, List<DxfEntity>>();
            // DxfEntity does not override Equals or GetHashCode, so entities are matched here by
            // reference. A copy made with DxfEntity.Clone is a different key from its source.
            entityToPartMap = new Dictionary<DxfEntity, string>();
            customPartStatusLabels = new Dictionary<string, TextBlock>();
            customPartButtons = new Dictionary<string, Button>();
            customPartRows = new Dictionary<string, Grid>();
            // Keys are assigned with the indexer rather than Add. A custom part named like a
            // built-in key, or two custom parts with the same name, therefore share one entry
            // instead of throwing. Each PartName must be non-null, because a dictionary rejects a
            // null key.
            var keys = new List<string>(builtInPartKeys);
            if (model.CustomParts != null) keys.AddRange(model.CustomParts.ConvertAll(cp => cp.PartName));
            foreach (string key in keys)
            {
                selectedEntitiesByPart[key] = new List<DxfEntity>();
                selectedTopBendingEntitiesByPart[key] = new List<DxfEntity>();
                selectedSideBendingEntitiesByPart[key] = new List<DxfEntity>();
            }

            // BuildWindow reads isShopDrawingDoorModel, isVPModel, isTransomModel, currentModel
            // and designSettings, so the assignments above must come first.
            BuildWindow();
            // The handler resolves a stored copy of the template, gives specification and layout
            // models the shipped master template, and previews only .dxf paths.
            Loaded += (s, e) => LoadPreviewButtonClick(this, null);
        }

        /// <summary>
        /// Builds every control the handlers use. Shop-drawing templates get the section of their
        /// category (door model, hardware, or specification), other models one row per trained
        /// part of their kind plus their custom parts; a hardware window shows only its parts.
        /// </summary>
        private void BuildWindow()
        {
            // This runs inside the base constructor, but the runtime type is already the derived
            // one. A HardwareModelTrainingWindow is detected here even though its own constructor
            // body has not run yet.
            bool isHardwareWindow = this is HardwareModelTrainingWindow;
            // A null DoorLeafType becomes "", which matches none of the leaf-type tests below and
            // so takes the two-leaf layout.
            string leafType = currentModel.DoorLeafType ?? "";
            // "single leaf" and "SINGLE" count as single; "Single", "DOUBLE", "LEAF & HALF" or ""
            // do not.
            bool isSingle = string.Equals(leafType, "SINGLE", StringComparison.OrdinalIgnoreCase) || string.Equals(leafType, "Single Leaf", StringComparison.OrdinalIgnoreCase);
            Title = isHardwareWindow ? "Hardware Model Training" : "Door Model Training";
            Width = 1400;
            Height = 900;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = new SolidColorBrush(Color.FromRgb(18, 18, 28));
            Foreground = Brushes.White;
            FontFamily = new FontFamily("Segoe UI");
            TestRunner.ApplyThemeToWindow(this);
            // Key handling is attached to the window itself, so keys pressed while any child
            // control has focus still reach it.
            KeyDown += DoorModelTrainingWindow_KeyDown;

            // Caption, ActionButton and Card are local helpers that give every label, button and
            // panel the same look; each call builds a new control.
            TextBlock Caption(string text) => new TextBlock { Text = text, Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 6, 0, 3) };
            Button ActionButton(string text, RoutedEventHandler click)
            {
                var b = new Button { Content = text, Height = 28, Margin = new Thickness(0, 0, 6, 0), FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand };
                b.Click += click;
                return b;
            }
            // Card takes its starting visibility as an argument, because several overlay cards
            // start collapsed and are shown later.
            Border Card(UIElement child, Visibility visibility) => new Border { Child = child, Visibility = visibility, Background = new SolidColorBrush(Color.FromRgb(25, 29, 41)), BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Padding = new Thickness(8), Margin = new Thickness(0, 0, 0, 8) };

            var left = new StackPanel { Margin = new Thickness(12) };
            left.Children.Add(Caption("Model Name"));
            txtModelName = new TextBox { Height = 26, Text = currentModel.ModelName ?? "" };
            left.Children.Add(txtModelName);
            left.Children.Add(Caption("Template Drawing (DXF / DWG)"));
            // The path box is read-only, so the path changes only through Browse. The tooltip
            // shows the full path when the box is too narrow.
            txtDwgPath = new TextBox { Height = 26, IsReadOnly = true, Text = currentModel.DwgFilePath ?? "", ToolTip = currentModel.DwgFilePath };
            left.Children.Add(txtDwgPath);
            left.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0), Children = { ActionButton("📂 Browse...", btnLoadDxf_Click), ActionButton("🔄 Load Preview", LoadPreviewButtonClick) } });
            lblStorageStatus = new TextBlock { FontSize = 10, Foreground = Brushes.DarkGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 10) };
            left.Children.Add(lblStorageStatus);

            // One row per fixed part: the select button, the status label handed back through
            // setLabel, and a reset button.
            Button PartRow(string key, string caption, Action<TextBlock> setLabel)
            {
                // A null result is treated like an untrained part, so a key without stored data
                // still gets a row showing "Not Trained".
                var info = GetPartSelectionInfo(key);
                var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });
                var btn = new Button { Content = caption, Height = 24, Margin = new Thickness(0, 0, 4, 0), Cursor = System.Windows.Input.Cursors.Hand, Background = new SolidColorBrush(Color.FromRgb(55, 65, 81)), Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.SemiBold };
                // A trained part shows its Details text in light green; anything else shows "Not
                // Trained" in dark gray.
                var lbl = new TextBlock { Text = (info != null && info.IsSelected) ? info.Details : "Not Trained", Foreground = (info != null && info.IsSelected) ? Brushes.LightGreen : Brushes.DarkGray, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0), TextWrapping = TextWrapping.Wrap, FontSize = 10 };
                // The reset lambda captures this row's own label, so resetting a part updates only
                // that row.
                var resetBtn = TestRunner.CreateResetCircleButton("Reset trained data for " + key, () => ResetPartData(key, lbl));
                Grid.SetColumn(lbl, 1);
                Grid.SetColumn(resetBtn, 2);
                row.Children.Add(btn);
                row.Children.Add(lbl);
                row.Children.Add(resetBtn);
                // The click closure captures both key and btn, so each row tells
                // SetActiveMarkingTarget which part it marks and which button was pressed.
                btn.Click += (s, e) => SetActiveMarkingTarget(key, btn);
                // setLabel hands the label to the caller's field or setter. The VP rows use
                // lambdas for this, the other rows named setters.
                setLabel(lbl);
                left.Children.Add(row);
                return btn;
            }

            customPartsPanel = new StackPanel();
            // The shop-drawing branches are tested first, so a shop-drawing template never gets VP
            // or transom rows whatever its DoorType. These comparisons are case-sensitive, unlike
            // isSingle: "door model" falls through to the specification branch.
            if (isShopDrawingDoorModel && leafType == "Door Model")
            {
                // Each door kind gets its own section with getter and setter pairs for S/O height,
                // S/O width, jamb depth, frame face width, handing and model id. All three share
                // designSettings.
                SetupShopDrawingDoorModelSection(left, "Single Door", SetSingleDoorSOHeight, GetSingleDoorSOHeight, SetSingleDoorSOWidth, GetSingleDoorSOWidth, SetSingleDoorJambDepth, GetSingleDoorJambDepth, SetSingleDoorFrameFaceWidth, GetSingleDoorFrameFaceWidth, SetSingleDoorHanding, GetSingleDoorHanding, SetSingleDoorModelId, GetSingleDoorModelId, designSettings);
                SetupShopDrawingDoorModelSection(left, "Double Door", SetDoubleDoorSOHeight, GetDoubleDoorSOHeight, SetDoubleDoorSOWidth, GetDoubleDoorSOWidth, SetDoubleDoorJambDepth, GetDoubleDoorJambDepth, SetDoubleDoorFrameFaceWidth, GetDoubleDoorFrameFaceWidth, SetDoubleDoorHanding, GetDoubleDoorHanding, SetDoubleDoorModelId, GetDoubleDoorModelId, designSettings);
                SetupShopDrawingDoorModelSection(left, "Leaf & Half", SetLeafAndHalfSOHeight, GetLeafAndHalfSOHeight, SetLeafAndHalfSOWidth, GetLeafAndHalfSOWidth, SetLeafAndHalfJambDepth, GetLeafAndHalfJambDepth, SetLeafAndHalfFrameFaceWidth, GetLeafAndHalfFrameFaceWidth, SetLeafAndHalfHanding, GetLeafAndHalfHanding, SetLeafAndHalfModelId, GetLeafAndHalfModelId, designSettings);
            }
            else if (isShopDrawingDoorModel && leafType == "Hardware")
            {
                // Each section receives the model's own hardware list for that door kind.
                SetupShopDrawingHardwareSection(left, "Single Door", currentModel.SingleDoorHardwareList);
                SetupShopDrawingHardwareSection(left, "Double Door", currentModel.DoubleDoorHardwareList);
                SetupShopDrawingHardwareSection(left, "Leaf & Half", currentModel.LeafAndHalfHardwareList);
            }
            else if (isShopDrawingDoorModel)
            {
                SetupShopDrawingSpecificationSection(left);
                // StatusLine adds a captioned row to the left column and returns its label, so the
                // fields below can update the status text later.
                TextBlock StatusLine(string caption)
                {
                    var lbl = new TextBlock { Text = "Not Trained", Foreground = Brushes.LightGray, FontSize = 10 };
                    left.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = caption, Width = 110, FontSize = 10, Foreground = Brushes.DarkGray }, lbl } });
                    return lbl;
                }
                lblStatusFrameProfile = StatusLine("Frame Profile:");
                lblStatusVisionProfile = StatusLine("Vision Profile:");
                lblStatusDoorProfile = StatusLine("Door Profile:");
                lblStatusLayout = StatusLine("Layout:");
                btnSaveTemplateTraining = ActionButton("💾 Save Template Selection", BtnSaveTemplateSelection_Click);
                // The template save button starts collapsed, so it does not show until other code
                // makes it visible.
                btnSaveTemplateTraining.Visibility = Visibility.Collapsed;
                left.Children.Add(btnSaveTemplateTraining);
            }
            else if (isVPModel)
            {
                // Only the top, side and two cutout parts get rows here. The VPCutout key still
                // has its map entries but no button.
                btnSelectVPTop = PartRow("VPTop", "Select VP Top", l => lblVPTopStatus = l);
                btnSelectVPSide = PartRow("VPSide", "Select VP Side", l => lblVPSideStatus = l);
                btnSelectVPCoverCutout = PartRow("VPCoverCutout", "Select Cover Cutout", SetCoverSkinLabelVP);
                btnSelectVPBaseCutout = PartRow("VPBaseCutout", "Select Base Cutout", SetBaseSkinLabelVP);
            }
            else if (isTransomModel)
            {
                // Transom models are the only ones with a Frame Bottom row, and they use the
                // VP-suffixed label setters for their frame parts.
                btnSelectFrameLeft = PartRow("FrameLeft", "Select Frame Left", SetFrameLeftLabelVP);
                btnSelectFrameRight = PartRow("FrameRight", "Select Frame Right", SetFrameRightLabelVP);
                btnSelectFrameHeader = PartRow("FrameHeader", "Select Frame Header", SetFrameHeaderLabelVP);
                btnSelectFrameBottom = PartRow("FrameBottom", "Select Frame Bottom", SetFrameBottomLabelVP);
            }
            else if (!isHardwareWindow)
            {
                // Single leaves get one cover/base pair; every other leaf type, including an empty
                // one, gets active and inactive pairs.
                if (isSingle)
                {
                    btnSelectCover = PartRow("CoverSkin", "Select Cover Skin", SetCoverSkinLabel);
                    btnSelectBase = PartRow("BaseSkin", "Select Base Skin", SetBaseSkinLabel);
                }
                else
                {
                    btnSelectActiveCover = PartRow("ActiveCover", "Select Active Cover", SetActiveCoverSkinLabel);
                    btnSelectActiveBase = PartRow("ActiveBase", "Select Active Base", SetActiveBaseSkinLabel);
                    btnSelectInactiveCover = PartRow("InactiveCover", "Select Inactive Cover", SetInactiveCoverSkinLabel);
                    btnSelectInactiveBase = PartRow("InactiveBase", "Select Inactive Base", SetInactiveBaseSkinLabel);
                }
                // btnSelectFrameLeft and the other frame fields are also assigned in the transom
                // branch. Only one branch runs, so each field is set at most once here.
                btnSelectFrameLeft = PartRow("FrameLeft", "Select Frame Left", SetFrameLeftLabel);
                btnSelectFrameRight = PartRow("FrameRight", "Select Frame Right", SetFrameRightLabel);
                btnSelectFrameHeader = PartRow("FrameHeader", "Select Frame Header", SetFrameHeaderLabel);
            }

            // Custom part rows and the add-part popup. Shop-drawing templates keep their hardware
            // parts in the hardware section, so only other models list them here.
            left.Children.Add(customPartsPanel);
            // Shop-drawing templates get no custom rows here, although their custom part names
            // still have map entries from the constructor.
            if (!isShopDrawingDoorModel && currentModel.CustomParts != null)
            {
                foreach (var cp in currentModel.CustomParts) AddCustomPartVisualRow(cp);
            }
            var btnAddPart = ActionButton("➕ Add Custom Part", btnAddCustomPart_Click);
            // The add button stays in the tree even when collapsed, because the popup below uses
            // it as its placement target.
            btnAddPart.Visibility = (isShopDrawingDoorModel || isHardwareWindow) ? Visibility.Collapsed : Visibility.Visible;
            left.Children.Add(btnAddPart);

            txtPartName = new TextBox { Height = 26 };
            cbRelation = new ComboBox { Height = 26 };
            foreach (string relation in new[] { "Frame", "Leaf", "Inactive Leaf" }) cbRelation.Items.Add(relation);
            // Index 1 makes "Leaf" the default relation for a new custom part.
            cbRelation.SelectedIndex = 1;
            // "No Stretch" starts checked. Its Checked handler is attached only afterwards, so
            // that handler does not run for this initial value.
            chkStretchNone = new CheckBox { Content = "No Stretch", IsChecked = true, Foreground = Brushes.White, Margin = new Thickness(0, 6, 0, 0) };
            chkStretchHeight = new CheckBox { Content = "Stretch Height", Foreground = Brushes.White };
            chkStretchSide = new CheckBox { Content = "Stretch Side", Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) };
            chkStretchNone.Checked += chkStretchNone_Checked;
            chkStretchHeight.Checked += chkStretchDim_Checked;
            chkStretchHeight.Unchecked += chkStretchDim_Unchecked;
            chkStretchSide.Checked += chkStretchDim_Checked;
            chkStretchSide.Unchecked += chkStretchDim_Unchecked;
            // VP and transom models hide the relation picker, though cbRelation keeps its "Leaf"
            // default.
            var relationPanel = new StackPanel { Visibility = (isVPModel || isTransomModel) ? Visibility.Collapsed : Visibility.Visible, Children = { Caption("Relation"), cbRelation } };
            var popupStack = new StackPanel { Width = 240, Children = { Caption("Part Name"), txtPartName, relationPanel, chkStretchNone, chkStretchHeight, chkStretchSide } };
            popupStack.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { ActionButton("✔ Confirm", BtnConfirmAddPart_Click), ActionButton("Close", btnClosePopup_Click) } });
            // StaysOpen = false closes the popup on any click outside it, and Placement = Bottom
            // opens it under the add button.
            popupAddPart = new Popup { PlacementTarget = btnAddPart, Placement = PlacementMode.Bottom, StaysOpen = false, Child = Card(popupStack, Visibility.Visible) };
            popupAddPart.Opened += popupAddPart_Opened;
            left.Children.Add(popupAddPart);

            // Save form; a hardware window saves none of these values, so it hides them.
            var form = new WrapPanel { Margin = new Thickness(0, 10, 0, 0), Visibility = isHardwareWindow ? Visibility.Collapsed : Visibility.Visible };
            // FormBox adds a captioned box to the form and returns it. The text comes from
            // double.ToString with the current culture, so 1002.5 appears as "1002,5" where the
            // comma is the decimal separator.
            TextBox FormBox(string caption, double value)
            {
                var box = new TextBox { Height = 26, Width = 95, Text = value.ToString() };
                form.Children.Add(new StackPanel { Margin = new Thickness(0, 0, 8, 6), Children = { Caption(caption), box } });
                return box;
            }
            txtSOHeight = FormBox("S/O Height", currentModel.SOHeight);
            txtSOWidth = FormBox("S/O Width", currentModel.SOWidth);
            txtJambDepth = FormBox("Jamb Depth", currentModel.JambDepth);
            txtUnderClearance = FormBox("Under Clearance", currentModel.UnderClearance);
            // This test ignores case, so "Leaf & Half" also gets the two width boxes. A stored
            // width of zero or less shows a default, for example ActiveLeafW 0 gives "1002".
            if (string.Equals(leafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase))
            {
                txtDlActiveLeafW = FormBox("Active Leaf W", currentModel.ActiveLeafW > 0 ? currentModel.ActiveLeafW : 1002.0);
                txtDlInactiveLeafW = FormBox("Inactive Leaf W", currentModel.InactiveLeafW > 0 ? currentModel.InactiveLeafW : 373.0);
            }
            // Shop-drawing templates set handing per door kind in their own section, so cbHanding
            // is not created for them here.
            if (!isShopDrawingDoorModel)
            {
                cbHanding = new ComboBox { Height = 26, Width = 95 };
                // A single leaf lists four handings; any other leaf type lists eight, for example
                // adding "LHA" and "RHRA".
                foreach (string handing in ("LH RH LHR RHR" + (isSingle ? "" : " LHA RHA LHRA RHRA")).Split(' ')) cbHanding.Items.Add(handing);
                // A Direction that is null or not in the list, such as "LHA" on a single leaf,
                // falls back to "LH".
                cbHanding.SelectedItem = cbHanding.Items.Contains(currentModel.Direction) ? currentModel.Direction : "LH";
                form.Children.Add(new StackPanel { Margin = new Thickness(0, 0, 8, 6), Children = { Caption("Handing"), cbHanding } });
            }
            chkMaterialMS = new CheckBox { Content = "MS", IsChecked = currentModel.MaterialMS, Foreground = Brushes.White, Margin = new Thickness(0, 0, 12, 0) };
            chkMaterialSS = new CheckBox { Content = "SS", IsChecked = currentModel.MaterialSS, Foreground = Brushes.White, Margin = new Thickness(0, 0, 12, 0) };
            chkMaterialGI = new CheckBox { Content = "GI", IsChecked = currentModel.MaterialGI, Foreground = Brushes.White };
            form.Children.Add(new StackPanel { Margin = new Thickness(0, 0, 8, 6), Children = { Caption("Material"), new StackPanel { Orientation = Orientation.Horizontal, Children = { chkMaterialMS, chkMaterialSS, chkMaterialGI } } } });
            left.Children.Add(form);

            // Save and Cancel stay visible even when the form above is collapsed for a hardware
            // window.
            var btnSave = ActionButton("💾 Save", BtnSave_Click);
            btnSave.Background = new SolidColorBrush(Color.FromRgb(16, 185, 129));
            var btnCancel = ActionButton("Cancel", BtnCancel_Click);
            btnCancel.Background = new SolidColorBrush(Color.FromRgb(55, 65, 81));
            left.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0), Children = { btnSave, btnCancel } });

            // Viewport overlay: mode tabs, step panel, thickness cell and prompts.
            Button ModeButton(string text, RoutedEventHandler click)
            {
                // ModeButton starts from ActionButton and then drops its background and margin, so
                // the three tabs sit flush inside one card.
                var b = ActionButton(text, click);
                b.Background = Brushes.Transparent;
                b.Margin = new Thickness(0);
                return b;
            }
            btnModePart = ModeButton("Part", BtnModePart_Click);
            btnModeTopBend = ModeButton("Top Bend", BtnModeTopBend_Click);
            btnModeSideBend = ModeButton("Side Bend", BtnModeSideBend_Click);
            borderSelector = Card(new StackPanel { Orientation = Orientation.Horizontal, Children = { btnModePart, btnModeTopBend, btnModeSideBend } }, Visibility.Visible);

            // The shop-drawing steps live in the step panel; other models get their steps from
            // RebuildHardwareTrainingProcedure, which refills the same panel.
            var procStack = new StackPanel();
            // The step panel starts collapsed, and so does each button added to it.
            borderTrainingProcedure = Card(procStack, Visibility.Collapsed);
            Button ProcButton(string text, RoutedEventHandler click)
            {
                var b = ActionButton(text, click);
                b.Margin = new Thickness(0, 0, 0, 6);
                b.Background = new SolidColorBrush(Color.FromRgb(55, 65, 81));
                b.Visibility = Visibility.Collapsed;
                procStack.Children.Add(b);
                return b;
            }
            // Door-model templates get the ground, frame and leaf steps, and the other
            // non-hardware templates get the six layout steps. Hardware templates and models that
            // are not shop drawings get no buttons here.
            if (isShopDrawingDoorModel && leafType == "Door Model")
            {
                btnProcGround = ProcButton("Select Ground", BtnSubTargetGround_Click);
                btnProcFrame = ProcButton("Select Frame", BtnSubTargetFrame_Click);
                btnProcLeaf = ProcButton("Select Leaf", BtnSubTargetLeaf_Click);
                btnProcActiveLeaf = ProcButton("Select Active Leaf", BtnSubTargetActiveLeaf_Click);
                btnProcInactiveLeaf = ProcButton("Select Inactive Leaf", BtnSubTargetInactiveLeaf_Click);
            }
            else if (isShopDrawingDoorModel && leafType != "Hardware")
            {
                btnProcLayoutDoorElevation = ProcButton("Door Elevation", BtnLayoutDoorElevation_Click);
                btnProcLayoutGlassDetails = ProcButton("Glass Details", BtnLayoutGlassDetails_Click);
                btnProcLayoutFrameProfile = ProcButton("Frame Profile", BtnLayoutFrameProfile_Click);
                btnProcLayoutDoorFrame = ProcButton("Door Frame", BtnLayoutDoorFrame_Click);
                btnProcLayoutHardwareDetails = ProcButton("Hardware Details", BtnLayoutHardwareDetails_Click);
                btnProcLayoutCompleteLayout = ProcButton("Complete Layout", BtnLayoutCompleteLayout_Click);
            }

            // Only the thickness row starts visible inside its card; the part height and width
            // prompts start collapsed.
            txtThickness = new TextBox { Height = 24, Width = 70 };
            txtThickness.TextChanged += ThicknessTextChanged;
            lblPartHeightPrompt = new TextBlock { Text = "Part Height:", Width = 120, Visibility = Visibility.Collapsed };
            txtPartHeightInput = new TextBox { Height = 24, Width = 70, Visibility = Visibility.Collapsed };
            txtPartHeightInput.TextChanged += PartHeightInputTextChanged;
            lblPartHeightUnit = new TextBlock { Text = " mm", Visibility = Visibility.Collapsed };
            lblPartWidthPrompt = new TextBlock { Text = "Part Width:", Width = 120, Visibility = Visibility.Collapsed };
            txtPartWidthInput = new TextBox { Height = 24, Width = 70, Visibility = Visibility.Collapsed };
            txtPartWidthInput.TextChanged += PartWidthInputTextChanged;
            lblPartWidthUnit = new TextBlock { Text = " mm", Visibility = Visibility.Collapsed };
            // Confirm goes through ValidateButtonClick. It is the only button in the thickness
            // card.
            btnConfirmThickness = ActionButton("✔ Confirm", ValidateButtonClick);
            btnConfirmThickness.Margin = new Thickness(0, 6, 0, 0);
            // The whole thickness card starts collapsed, so none of its inputs are visible at
            // first.
            borderThicknessCell = Card(new StackPanel
            {
                Children =
                {
                    new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = "Material Thickness:", Width = 120 }, txtThickness, new TextBlock { Text = " mm" } } },
                    new StackPanel { Orientation = Orientation.Horizontal, Children = { lblPartHeightPrompt, txtPartHeightInput, lblPartHeightUnit } },
                    new StackPanel { Orientation = Orientation.Horizontal, Children = { lblPartWidthPrompt, txtPartWidthInput, lblPartWidthUnit } },
                    btnConfirmThickness
                }
            }, Visibility.Collapsed);

            lblDirectionPrompt = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)), FontWeight = FontWeights.SemiBold };
            borderDirectionPrompt = Card(lblDirectionPrompt, Visibility.Collapsed);
            // This check box sits directly in the overlay rather than in a card, so its own
            // visibility controls it.
            chkDirectionsConfirmed = new CheckBox { Content = "Directions Confirmed", Foreground = Brushes.White, Visibility = Visibility.Collapsed };
            // Click fires on user clicks but not when code sets IsChecked, so the two
            // confirmations react only to the user.
            chkDirectionsConfirmed.Click += ChkDirectionsConfirmed_Click;
            chkCenterConfirmed = new CheckBox { Content = "Center Line Confirmed", Foreground = Brushes.White };
            chkCenterConfirmed.Click += ChkCenterConfirmed_Click;
            borderCenter = Card(chkCenterConfirmed, Visibility.Collapsed);
            chkEnableDynamicHoleArray = new CheckBox { Content = "Enable Dynamic Hole Array", Foreground = Brushes.White };
            // One handler serves both states, so it has to read IsChecked to learn which state it
            // is in.
            chkEnableDynamicHoleArray.Checked += ChkEnableDynamicHoleArray_Changed;
            chkEnableDynamicHoleArray.Unchecked += ChkEnableDynamicHoleArray_Changed;
            borderDynamicHoleArray = Card(chkEnableDynamicHoleArray, Visibility.Collapsed);
            // The order of these children is their top-to-bottom order in the overlay; collapsed
            // cards take no space.
            var overlay = new StackPanel { Width = 300, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Children = { borderSelector, borderTrainingProcedure, borderThicknessCell, borderDirectionPrompt, chkDirectionsConfirmed, borderCenter, borderDynamicHoleArray } };

            lblDrawingTitle = new TextBlock { Text = "No drawing loaded", FontSize = 15, FontWeight = FontWeights.Bold };
            lblInstruction = new TextBlock { Text = "Select a part on the left to begin training", Foreground = Brushes.DarkGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            cadViewport = new CadViewportControl();
            // The viewport handlers are attached as soon as the control exists, before it is
            // placed in the tree.
            SetupCadViewportHandlers();

            var header = new StackPanel { Margin = new Thickness(12, 8, 12, 8), Children = { lblDrawingTitle, lblInstruction } };
            DockPanel.SetDock(header, Dock.Top);
            // The viewport is added before the overlay, so the overlay is drawn on top of it.
            // ClipToBounds keeps the drawing inside the area.
            var right = new DockPanel { Children = { header, new Grid { Background = new SolidColorBrush(Color.FromRgb(12, 12, 20)), ClipToBounds = true, Children = { cadViewport, overlay } } } };
            Grid.SetColumn(right, 1);
            var root = new Grid();
            // The left column is fixed at 470 pixels and the viewport column takes the remaining
            // width.
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(470) });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            // Long part lists scroll inside the left column instead of growing the window.
            root.Children.Add(new ScrollViewer { Content = left, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            root.Children.Add(right);
            Content = root;

            // These two calls run last, after the complete tree has been assigned to Content, so
            // every control they may reach already exists.
            UpdateSelectionMode("Part");
            UpdateDoorModelStatusLabels();
        }
    }
}
