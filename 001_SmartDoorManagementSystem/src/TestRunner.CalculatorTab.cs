/*
 * Builds the calculator tab as one WPF grid. The left column is a scrolling stack of configuration
 * cards and the right column holds the door viewport and the drawing actions. Most controls are
 * created here and stored in instance fields. Their change events lead into
 * SyncInputVisibilityAndRecalc, RecalculateAndRedraw, a material or glass-list refresh followed by
 * a recalculation, or the clearance restyle action. The clearance inputs live in a popup whose
 * look and size summary are kept by one action, and that action is also kept on the instance.
 * Material types and grades come from db.MaterialPrices with built-in fallbacks, and one sync call
 * runs at the end, after every control created here exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner
    {
        /// <summary>
        /// Assigns the control fields that the sync, recalculation and refresh methods work with,
        /// and returns the finished root grid. Apart from the explicit calls made at the end of
        /// each section, the handlers wired here run only when the user changes something.
        /// </summary>
        private UIElement CreateCalculatorTabContent()
        {
            // Two equal star columns split the tab in half. Column 0 gets the scrolling
            // configuration and column 1 gets the preview; both are placed near the end with
            // Grid.SetColumn.
            Grid calculationTabGrid = new Grid();
            calculationTabGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            calculationTabGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            
            // ================= LEFT PANEL (Configuration) =================
            ScrollViewer scrollViewer = new ScrollViewer { Margin = new Thickness(10), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            // Cards appear top to bottom in the order they are added to panelControls, so
            // reordering these Children.Add calls reorders the form.
            StackPanel panelControls = new StackPanel();

            panelControls.Children.Add(new TextBlock { Text = "DOOR DESIGN CONFIGURATION", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(99, 102, 241)), Margin = new Thickness(0, 0, 0, 10) });

            // Frames & Swing Group
            GroupBox cardFrames = CreateCard("Frames & Swing Profile");
            WrapPanel framesWrap = new WrapPanel() { Orientation = Orientation.Horizontal };

            // Requirement, leaf type, bottom type, transom type and vision type are the only
            // combos wired to SyncInputVisibilityAndRecalc. Every other handler in this method
            // recalculates without resyncing which inputs are shown.
            cbRequirement = AddComboField(framesWrap, "Requirement", "Door Complete Set", "Door Leaf only", "Frame only");
            cbRequirement.SelectionChanged += (s, e) => SyncInputVisibilityAndRecalc();
            cbRequirement.SelectedIndex = 0;
            
            // Door type, skin type, core infill and handing get no SelectionChanged handler in
            // this method, so changing one of them does not, from here, start a recalculation.
            cbDoorType = AddComboField(framesWrap, "Door Type", "Swinging Door", "Sliding door");
            cbLeafType = AddComboField(framesWrap, "Door Leaf Type", "Single", "Double", "Leaf & Half");
            cbLeafType.SelectionChanged += (s, e) => SyncInputVisibilityAndRecalc();
            
            cbBottomType = AddComboField(framesWrap, "Bottom type", "Under cut", "Bottom Frame");
            cbBottomType.SelectedIndex = 0;
            cbBottomType.SelectionChanged += (s, e) => SyncInputVisibilityAndRecalc();
            
            cbSkinType = AddComboField(framesWrap, "Door Skin Type", "Single", "Double");
            // Index 1 preselects the "Double" skin. No handler is attached to this combo here.
            cbSkinType.SelectedIndex = 1;
            cbCoreInfill = AddComboField(framesWrap, "Core Infill", "None", "Honeycomb", "Rockwool", "Polyurethane");
            cbHanding = AddComboField(framesWrap, "Handing Swing", "LH", "RH", "LHR", "RHR", "LHRA", "RHRA");
            
            // --- Transom Panel Type Combo + conditional glass input panel ---
            cbTransomType = AddComboField(framesWrap, "Transom Panel Type", "None", "Fixed Glass", "Glass Louver", "Fixed Steel", "Steel Louvers");
            cbTransomType.SelectionChanged += (s, e) => SyncInputVisibilityAndRecalc();

            // Transom glass type sub-panel (initially collapsed)
            transomGlassTypeInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            // The label and combo are assembled by hand inside transomGlassTypeInputPanel so they
            // can be shown or hidden as one block. The panel starts Collapsed.
            transomGlassTypeInputPanel.Children.Add(new TextBlock { Text = "Transom Glass Type", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbTransomGlassType = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black };
            cbTransomGlassType.Items.Add("Single");
            cbTransomGlassType.Items.Add("Air Block");
            // Index 0 is chosen before the handler below is attached, so building the tab runs no
            // thickness refresh or recalculation for this combo.
            cbTransomGlassType.SelectedIndex = 0;
            // The thickness list is refreshed before RecalculateAndRedraw so the recalculation
            // sees options that match the newly chosen glass type. txtTransomGlassThk is only
            // created further down, which is acceptable because this handler can first fire after
            // construction has finished.
            cbTransomGlassType.SelectionChanged += (s, e) => { RefreshTransomGlassThicknesses(); RecalculateAndRedraw(); };
            transomGlassTypeInputPanel.Children.Add(cbTransomGlassType);
            framesWrap.Children.Add(transomGlassTypeInputPanel);
            
            cbVisionType = AddComboField(framesWrap, "Vision Glass Panel", "None", "Frame Type", "Flush Type");
            cbVisionType.SelectionChanged += (s, e) => SyncInputVisibilityAndRecalc();

            // Vision glass type sub-panel (initially collapsed)
            visionGlassTypeInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionGlassTypeInputPanel.Children.Add(new TextBlock { Text = "Vision Glass Type", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbVisionGlassType = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black };
            cbVisionGlassType.Items.Add("Single");
            cbVisionGlassType.Items.Add("Air Block");
            cbVisionGlassType.SelectedIndex = 0;
            // Mirrors the transom glass type combo: the index is set before wiring, and on change
            // the vision thickness list is refreshed first, then the door is recalculated.
            cbVisionGlassType.SelectionChanged += (s, e) => { RefreshVisionGlassThicknesses(); RecalculateAndRedraw(); };
            visionGlassTypeInputPanel.Children.Add(cbVisionGlassType);
            framesWrap.Children.Add(visionGlassTypeInputPanel);

            // The panel count (Single or Double) is a separate choice from the glass type above.
            // It only triggers a recalculation and never resyncs visibility.
            visionQtyInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionQtyInputPanel.Children.Add(new TextBlock { Text = "Vision Glass Panel Qty", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbVisionQty = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black };
            cbVisionQty.Items.Add("Single");
            cbVisionQty.Items.Add("Double");
            cbVisionQty.SelectedIndex = 0;
            cbVisionQty.SelectionChanged += (s, e) => RecalculateAndRedraw();
            visionQtyInputPanel.Children.Add(cbVisionQty);
            framesWrap.Children.Add(visionQtyInputPanel);

            // --- Saved Vision Panel Model Combo ---
            visionModelInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionModelInputPanel.Children.Add(new TextBlock { Text = "Saved Vision Panel Model", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // No items are added to this combo here, so it starts empty with no selection. A later
            // change of selection only recalculates.
            cbVisionModel = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black };
            cbVisionModel.SelectionChanged += (s, e) => RecalculateAndRedraw();
            visionModelInputPanel.Children.Add(cbVisionModel);
            framesWrap.Children.Add(visionModelInputPanel);

            // --- Double Leaf Active Width Input ---
            activeLeafWInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            activeLeafWInputPanel.Children.Add(new TextBlock { Text = "Active Leaf Width (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // Every text box in this method gets its default Text in the initializer before
            // TextChanged is wired, so the defaults never cause a recalculation while the tab is
            // built. The text reaches the handlers unparsed, exactly as typed.
            txtActiveLeafW = new TextBox { Text = "1002", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            txtActiveLeafW.TextChanged += (s, e) => RecalculateAndRedraw();
            activeLeafWInputPanel.Children.Add(txtActiveLeafW);
            framesWrap.Children.Add(activeLeafWInputPanel);

            cardFrames.Content = framesWrap;
            panelControls.Children.Add(cardFrames);


            // Dimensions Group
            GroupBox cardDims = CreateCard("");
            // The card is created with an empty title because this grid becomes its header. The
            // star column holds the title, and the auto column keeps the clearance button pinned
            // to the right edge.
            Grid headerGridDims = new Grid { HorizontalAlignment = HorizontalAlignment.Stretch };
            headerGridDims.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            headerGridDims.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            
            TextBlock hdDims = new TextBlock { Text = "Dimensions & Clearances", FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(hdDims, 0);
            headerGridDims.Children.Add(hdDims);

            // Clearance popup toggle button in header bar
            btnClearance = new Button
            {
                Content = "- Clearance ▾",
                Height = 22,
                Padding = new Thickness(8, 1, 8, 1),
                FontSize = 10.5,
                FontWeight = FontWeights.SemiBold,
                Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(38, 38, 55)) : new SolidColorBrush(Color.FromRgb(238, 242, 255)),
                Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(220, 220, 240)) : new SolidColorBrush(Color.FromRgb(67, 56, 202)),
                BorderBrush = isDarkMode ? new SolidColorBrush(Color.FromRgb(79, 70, 229)) : new SolidColorBrush(Color.FromRgb(99, 102, 241)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 2, 0),
                ToolTip = "Set Opening Clearances (Width & Height)"
            };
            Grid.SetColumn(btnClearance, 1);
            headerGridDims.Children.Add(btnClearance);
            cardDims.Header = headerGridDims;

            // Build the popup container
            clearancePopup = new Popup
            {
                PlacementTarget = btnClearance,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                AllowsTransparency = true,
                PopupAnimation = PopupAnimation.Fade
            };

            // The popup has StaysOpen set, so clicking elsewhere does not dismiss it. It closes
            // only through the toggle button, the ✕, Done or Reset. AllowsTransparency lets the
            // rounded corners and drop shadow of this border show, and the Fade animation also
            // depends on it.
            Border clrBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(24, 24, 36)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 10, 12, 10),
                Width = 230,
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 14, ShadowDepth = 4, Opacity = 0.6 }
            };

            StackPanel clrPanel = new StackPanel();

            // Header row: title + close button
            DockPanel clrHeaderDock = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            // The close button is docked right and added before the title. DockPanel's default
            // LastChildFill then hands the remaining width to the title.
            Button btnCloseClrPopup = new Button
            {
                Content = "✕",
                Width = 20,
                Height = 20,
                Background = Brushes.Transparent,
                Foreground = Brushes.LightGray,
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.Bold,
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(btnCloseClrPopup, Dock.Right);
            clrHeaderDock.Children.Add(btnCloseClrPopup);
            
            TextBlock clrTitleTb = new TextBlock
            {
                Text = "📐 Opening Clearances",
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(165, 180, 252)),
                VerticalAlignment = VerticalAlignment.Center
            };
            clrHeaderDock.Children.Add(clrTitleTb);
            clrPanel.Children.Add(clrHeaderDock);

            // Divider line
            Border clrDivider = new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromRgb(45, 45, 65)),
                Margin = new Thickness(0, 0, 0, 8)
            };
            clrPanel.Children.Add(clrDivider);

            // Width/height clearance text boxes
            txtWidthClearance = new TextBox { Text = "0", Height = 24, Background = new SolidColorBrush(Color.FromRgb(30, 30, 42)), Foreground = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(70, 70, 95)), Padding = new Thickness(4, 2, 4, 2) };
            txtHeightClearance = new TextBox { Text = "0", Height = 24, Background = new SolidColorBrush(Color.FromRgb(30, 30, 42)), Foreground = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(70, 70, 95)), Padding = new Thickness(4, 2, 4, 2) };

            // Field label tracking list for theme updates
            List<TextBlock> clrFieldLabels = new List<TextBlock>();
            // Wraps a caption and a box in a small stack and records the caption in
            // clrFieldLabels. The restyle action can then recolour captions it has no field for;
            // the boxes themselves are fields and are recoloured directly.
            Func<string, TextBox, StackPanel> makeClrField = (labelText, tb) =>
            {
                StackPanel sp = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
                TextBlock lbl = new TextBlock
                {
                    Text = labelText,
                    FontSize = 10,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(200, 200, 220)) : new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                    Margin = new Thickness(0, 0, 0, 2)
                };
                clrFieldLabels.Add(lbl);
                sp.Children.Add(lbl);
                sp.Children.Add(tb);
                return sp;
            };

            clrPanel.Children.Add(makeClrField("Width Clearance (mm):", txtWidthClearance));
            clrPanel.Children.Add(makeClrField("Height Clearance (mm):", txtHeightClearance));

            // Clearance preview label
            lblClearancePreview = new TextBlock
            {
                Text = "Final Door: 1500 × 2400 mm",
                FontSize = 9.5,
                Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(165, 180, 252)) : new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Margin = new Thickness(0, 2, 0, 8),
                TextWrapping = TextWrapping.Wrap
            };
            // The initial text is only a placeholder. The updateClearanceStatus call right after
            // the action is defined overwrites it.
            clrPanel.Children.Add(lblClearancePreview);

            // Footer button row
            Grid btnGridRow = new Grid();
            btnGridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            btnGridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The reset and Done buttons share the footer grid's two equal columns. The inner
            // margins of 3 leave a 6-unit gap between them.
            Button btnResetClearance = new Button
            {
                Content = "↺ Reset",
                Height = 24,
                Margin = new Thickness(0, 0, 3, 0),
                Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(45, 45, 60)) : new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 10.5
            };
            Grid.SetColumn(btnResetClearance, 0);
            btnGridRow.Children.Add(btnResetClearance);

            Button btnDone = new Button
            {
                Content = "Done",
                Height = 24,
                Margin = new Thickness(3, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                FontSize = 10.5
            };
            Grid.SetColumn(btnDone, 1);
            btnGridRow.Children.Add(btnDone);

            clrPanel.Children.Add(btnGridRow);
            clrBorder.Child = clrPanel;
            clearancePopup.Child = clrBorder;
            
            // Host the popup in the header grid
            headerGridDims.Children.Add(clearancePopup);

            // Clearance theme updater action
            Action updateClearanceStatus = () =>
            {
                // The values are read again on every call rather than captured, so each run
                // reflects whatever the boxes and dimension getters return at that moment.
                double wClr = GetWidthClearance();
                double hClr = GetHeightClearance();
                double finalW = GetFinalWidth();
                double finalH = GetFinalHeight();
                // A clearance counts as active only when a getter returns more than zero. For
                // example, W 0 and H 5 is active, while 0 and 0, or negative values, leave the
                // plain style.
                bool hasClearance = wClr > 0 || hClr > 0;
                // The popup state only chooses the arrow: ▴ while open and ▾ while closed. The
                // Opened and Closed hooks below rerun this action so the arrow flips whenever the
                // popup toggles.
                bool isOpen = clearancePopup.IsOpen;

                // Inline button adaptive styling
                if (hasClearance)
                {
                    // The active style uses the same indigo background and yellow text in both
                    // themes, so isDarkMode only matters when no clearance is set.
                    btnClearance.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229));
                    btnClearance.BorderBrush = new SolidColorBrush(Color.FromRgb(129, 140, 248));
                    btnClearance.Content = isOpen ? "- Clearance (Active) ▴" : "- Clearance (Active) ▾";
                    btnClearance.Foreground = new SolidColorBrush(Color.FromRgb(254, 240, 138));
                }
                else
                {
                    // isDarkMode is read each time the action runs instead of being captured when
                    // the tab is built. Calling the action again after a theme change therefore
                    // restyles the button and popup, while the brushes in the initializers above
                    // only cover the first paint.
                    if (isDarkMode)
                    {
                        btnClearance.Background = new SolidColorBrush(Color.FromRgb(38, 38, 55));
                        btnClearance.BorderBrush = new SolidColorBrush(Color.FromRgb(79, 70, 229));
                        btnClearance.Foreground = new SolidColorBrush(Color.FromRgb(220, 220, 240));
                    }
                    else
                    {
                        btnClearance.Background = new SolidColorBrush(Color.FromRgb(238, 242, 255));
                        btnClearance.BorderBrush = new SolidColorBrush(Color.FromRgb(99, 102, 241));
                        btnClearance.Foreground = new SolidColorBrush(Color.FromRgb(67, 56, 202));
                    }
                    btnClearance.Content = isOpen ? "- Clearance ▴" : "- Clearance ▾";
                }

                // Popup background & borders
                if (clrBorder != null)
                {
                    // Each of these elements was created earlier in this method and is captured by
                    // the lambda, so the action restyles the same instances every time.
                    clrBorder.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(24, 24, 36)) : Brushes.White;
                    clrBorder.BorderBrush = isDarkMode ? new SolidColorBrush(Color.FromRgb(79, 70, 229)) : new SolidColorBrush(Color.FromRgb(99, 102, 241));
                }
                if (clrTitleTb != null)
                {
                    clrTitleTb.Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(165, 180, 252)) : new SolidColorBrush(Color.FromRgb(67, 56, 202));
                }
                if (clrDivider != null)
                {
                    clrDivider.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(45, 45, 65)) : new SolidColorBrush(Color.FromRgb(226, 232, 240));
                }
                if (btnCloseClrPopup != null)
                {
                    btnCloseClrPopup.Foreground = isDarkMode ? Brushes.LightGray : new SolidColorBrush(Color.FromRgb(100, 116, 139));
                }

                // TextBox adaptive styling
                if (txtWidthClearance != null)
                {
                    txtWidthClearance.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(30, 30, 42)) : new SolidColorBrush(Color.FromRgb(248, 250, 252));
                    txtWidthClearance.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(15, 23, 42));
                    txtWidthClearance.BorderBrush = isDarkMode ? new SolidColorBrush(Color.FromRgb(70, 70, 95)) : new SolidColorBrush(Color.FromRgb(203, 213, 225));
                }
                if (txtHeightClearance != null)
                {
                    txtHeightClearance.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(30, 30, 42)) : new SolidColorBrush(Color.FromRgb(248, 250, 252));
                    txtHeightClearance.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(15, 23, 42));
                    txtHeightClearance.BorderBrush = isDarkMode ? new SolidColorBrush(Color.FromRgb(70, 70, 95)) : new SolidColorBrush(Color.FromRgb(203, 213, 225));
                }

                // Field labels adaptive styling
                if (clrFieldLabels != null)
                {
                    // clrFieldLabels holds exactly the two captions made by makeClrField, so both
                    // width and height captions follow the theme.
                    foreach (TextBlock flbl in clrFieldLabels)
                    {
                        flbl.Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(200, 200, 220)) : new SolidColorBrush(Color.FromRgb(51, 65, 85));
                    }
                }

                // Reset button colors
                if (btnResetClearance != null)
                {
                    btnResetClearance.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(45, 45, 60)) : new SolidColorBrush(Color.FromRgb(226, 232, 240));
                    btnResetClearance.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(30, 41, 59));
                }

                // Preview label
                if (lblClearancePreview != null)
                {
                    if (hasClearance)
                    {
                        // For example, clearances of 10 and 5 with getters returning 1490 and 2395
                        // give "Final: 1490 × 2395 mm" followed by "(-10W, -5H)" on a second line.
                        // The F0 format rounds, so 12.6 shows as 13. The active summary is orange
                        // in either theme.
                        lblClearancePreview.Text = $"Final: {finalW:F0} × {finalH:F0} mm\n(-{wClr:F0}W, -{hClr:F0}H)";
                        lblClearancePreview.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22));
                    }
                    else
                    {
                        lblClearancePreview.Text = $"Final: {finalW:F0} × {finalH:F0} mm (No clearance)";
                        lblClearancePreview.Foreground = isDarkMode ? new SolidColorBrush(Color.FromRgb(165, 180, 252)) : new SolidColorBrush(Color.FromRgb(79, 70, 229));
                    }
                }
            };

            // The action is kept on the instance so code outside this builder can rerun the same
            // restyle, for example after the theme flips.
            this.updateClearanceAction = updateClearanceStatus;
            // Runs once now so the button, popup colours and summary text match the current boxes
            // and theme before the tab is shown.
            updateClearanceStatus();

            // Toggle and Close event handlers
            btnClearance.Click += (s, e) => { clearancePopup.IsOpen = !clearancePopup.IsOpen; };
            // The toggle, ✕ and Done only change IsOpen. The restyle that updates the arrow
            // happens through the Opened and Closed hooks, not in these handlers.
            btnCloseClrPopup.Click += (s, e) => { clearancePopup.IsOpen = false; };
            btnDone.Click += (s, e) => { clearancePopup.IsOpen = false; };
            clearancePopup.Opened += (s, e) => updateClearanceStatus();
            clearancePopup.Closed += (s, e) => updateClearanceStatus();

            // Recalculate drawing and table on text updates
            txtWidthClearance.TextChanged += (s, e) => { updateClearanceStatus(); RecalculateAndRedraw(); };
            // Every keystroke in either clearance box restyles first and then recalculates, so the
            // summary and the totals move together. An empty or half-typed entry goes to the
            // getters as it stands.
            txtHeightClearance.TextChanged += (s, e) => { updateClearanceStatus(); RecalculateAndRedraw(); };

            // Clear values command handler
            btnResetClearance.Click += (s, e) =>
            {
                // Assigning "0" raises TextChanged when a box held something else, which already
                // restyles and recalculates. The explicit calls after it still cover the case
                // where both boxes were already "0" and no event fires. The popup is closed last.
                txtWidthClearance.Text = "0";
                txtHeightClearance.Text = "0";
                updateClearanceStatus();
                RecalculateAndRedraw();
                clearancePopup.IsOpen = false;
            };

            // Holds the main dimension fields followed by the conditional transom and vision
            // fields. The collapsed panels take no space in the WrapPanel until they are shown.
            WrapPanel dimsWrap = new WrapPanel() { Orientation = Orientation.Horizontal };
            
            // The S/O defaults of 1500 and 2400 match the placeholder preview text.
            txtWidth = AddInputField(dimsWrap, "S/O Width (mm)", "1500");
            txtHeight = AddInputField(dimsWrap, "S/O Height (mm)", "2400");
            txtJamb = AddInputField(dimsWrap, "Jamb Width (mm)", "100");
            txtUndercut = AddInputField(dimsWrap, "Undercut (mm)", "10");
            // Keeps the field's parent so the whole labelled block can be hidden or shown with the
            // bottom type. The cast assumes AddInputField wraps each box in a StackPanel.
            undercutInputPanel = txtUndercut != null ? (StackPanel)txtUndercut.Parent : null;

            // --- Transom Height Input (initially collapsed) ---
            transomHInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            // The transom height block starts Collapsed with 400 mm. Only its own recalculation is
            // wired here; showing or hiding it is left to the sync call.
            transomHInputPanel.Children.Add(new TextBlock { Text = "Transom Height (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtTransomH = new TextBox { Text = "400", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            txtTransomH.TextChanged += (s, e) => RecalculateAndRedraw();
            transomHInputPanel.Children.Add(txtTransomH);
            dimsWrap.Children.Add(transomHInputPanel);

            // --- Transom Glass Thickness Combobox ---
            transomGlassThkInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            transomGlassThkInputPanel.Children.Add(new TextBlock { Text = "Transom Glass Thickness (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // Despite its prefix, txtTransomGlassThk is a ComboBox whose options come from
            // RefreshTransomGlassThicknesses rather than typed text.
            txtTransomGlassThk = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black, BorderBrush = Brushes.DimGray };
            txtTransomGlassThk.SelectionChanged += (s, e) => RecalculateAndRedraw();
            transomGlassThkInputPanel.Children.Add(txtTransomGlassThk);
            dimsWrap.Children.Add(transomGlassThkInputPanel);

            // Populate transom glass thickness values
            RefreshTransomGlassThicknesses();

            // --- Vision Glass Width Input ---
            visionWInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionWInputPanel.Children.Add(new TextBlock { Text = "Glass Width (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // The vision glass size defaults of 450 by 600 mm stay in place while their panels are
            // collapsed, so they are ready whenever a vision panel is switched on.
            txtVisW = new TextBox { Text = "450", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            txtVisW.TextChanged += (s, e) => RecalculateAndRedraw();
            visionWInputPanel.Children.Add(txtVisW);
            dimsWrap.Children.Add(visionWInputPanel);

            // --- Vision Glass Height Input ---
            visionHInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionHInputPanel.Children.Add(new TextBlock { Text = "Glass Height (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtVisH = new TextBox { Text = "600", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            txtVisH.TextChanged += (s, e) => RecalculateAndRedraw();
            visionHInputPanel.Children.Add(txtVisH);
            dimsWrap.Children.Add(visionHInputPanel);

            // --- Vision Glass Thickness Combobox ---
            visionGlassThkInputPanel = new StackPanel { Margin = new Thickness(5), Visibility = Visibility.Collapsed, Width = 180 };
            visionGlassThkInputPanel.Children.Add(new TextBlock { Text = "Vision Glass Thickness (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtVisionGlassThk = new ComboBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.Black };
            txtVisionGlassThk.SelectionChanged += (s, e) => RecalculateAndRedraw();
            visionGlassThkInputPanel.Children.Add(txtVisionGlassThk);

            // Populate vision glass thickness values
            RefreshVisionGlassThicknesses();
            dimsWrap.Children.Add(visionGlassThkInputPanel);

            cardDims.Content = dimsWrap;
            panelControls.Children.Add(cardDims);

            // Material Selection
            GroupBox cardMaterials = CreateCard("Material Selection");
            StackPanel stackMat = new StackPanel();
            
            WrapPanel matWrap = new WrapPanel() { Orientation = Orientation.Horizontal };
            
            // Dynamically populate unique Material Types and Grades from DB
            List<string> dbMaterialTypes = new List<string>();
            // Collects distinct material types in first-seen order. Values are trimmed and
            // upper-cased, so " gi" and "GI" become one entry, and blank types are skipped.
            if (db != null && db.MaterialPrices != null)
            {
                foreach (MaterialRow r in db.MaterialPrices)
                {
                    if (!string.IsNullOrEmpty(r.MaterialType))
                    {
                        string t = r.MaterialType.Trim().ToUpper();
                        if (!dbMaterialTypes.Contains(t)) dbMaterialTypes.Add(t);
                    }
                }
            }
            // With no db, no price list or no non-blank types, three built-in types are offered so
            // the combo is never empty and index 0 below always exists.
            if (dbMaterialTypes.Count == 0)
            {
                dbMaterialTypes.Add("GI");
                dbMaterialTypes.Add("MS");
                dbMaterialTypes.Add("SS");
            }

            // The grade list built here covers only the first type, which matches the type combo's
            // first entry. Later type changes go through SyncMaterialGradesAndRecalc.
            string currentTypeToFilter = dbMaterialTypes[0];
            List<string> dbMaterialGrades = new List<string>();
            if (db != null && db.MaterialPrices != null)
            {
                foreach (MaterialRow r in db.MaterialPrices)
                {
                    // Rows are matched on their type ignoring case, and grades are trimmed.
                    // Duplicates are compared ignoring case and the first spelling wins, so
                    // "dx51d" followed by "DX51D" leaves only "dx51d".
                    if (r.MaterialType != null && string.Equals(r.MaterialType.Trim(), currentTypeToFilter, StringComparison.OrdinalIgnoreCase) &&
                        !string.IsNullOrEmpty(r.MaterialGrade))
                    {
                        string g = r.MaterialGrade.Trim();
                        bool found = false;
                        foreach (string existing in dbMaterialGrades)
                        {
                            if (string.Equals(existing, g, StringComparison.OrdinalIgnoreCase)) { found = true; break; }
                        }
                        if (!found) dbMaterialGrades.Add(g);
                    }
                }
            }
            // When the first type has no named grades, a single default grade keeps the grade
            // combo selectable.
            if (dbMaterialGrades.Count == 0)
            {
                dbMaterialGrades.Add("DX51D");
            }

            cbMaterialType = AddComboField(matWrap, "Material Type", dbMaterialTypes.ToArray());
            cbMaterialGrade = AddComboField(matWrap, "Material Grade", dbMaterialGrades.ToArray());
            
            // Both handlers are attached only after both combos are filled, so building the lists
            // triggers no sync or reload. A grade change reloads the price list before
            // recalculating.
            cbMaterialType.SelectionChanged += (s, e) => SyncMaterialGradesAndRecalc();
            cbMaterialGrade.SelectionChanged += (s, e) => { ReloadMaterialPricesList(); RecalculateAndRedraw(); };

            // Database dynamic sheet metal combos
            cbLeafMat = AddDbComboField(matWrap, "Leaf Plate Material", "MAT-01");
            cbFrameMat = AddDbComboField(matWrap, "Frame Plate Material", "MAT-02");
            
            // Called once here, after cbLeafMat and cbFrameMat exist and the initial type and
            // grade lists are in place.
            ReloadMaterialPricesList();
            
            stackMat.Children.Add(matWrap);

            // Total Material Cost indicator
            Border matCostBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(26, 26, 34)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(5, 15, 5, 5)
            };
            
            DockPanel matCostDock = new DockPanel();
            matCostDock.Children.Add(new TextBlock { Text = "Total Material Cost:", Foreground = Brushes.LightGray, FontSize = 12, FontWeight = FontWeights.Bold });
            // The label starts at ₹0.00 and is a field, so the total can be written from outside
            // this builder.
            lblTotalMaterialCost = new TextBlock { Text = "₹0.00", Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)), FontWeight = FontWeights.Bold, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Right };
            matCostDock.Children.Add(lblTotalMaterialCost);
            matCostBorder.Child = matCostDock;
            
            stackMat.Children.Add(matCostBorder);

            cardMaterials.Content = stackMat;
            panelControls.Children.Add(cardMaterials);

            // Hardware Selection Group
            cardHwSelect = new GroupBox
            {
                Margin = new Thickness(0, 5, 0, 10),
                Padding = new Thickness(10)
            };
            // The header title is docked left and "+ Add Hardware" is docked right. The header
            // DockPanel stretches so the button reaches the card's right edge.
            DockPanel headerDock = new DockPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
            TextBlock hdTb = new TextBlock { Text = "🗡️  Hardware Selection", Foreground = Brushes.White, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(hdTb, Dock.Left);
            headerDock.Children.Add(hdTb);
            Button btnAdd = new Button
            {
                Content = "+ Add Hardware",
                MinWidth = 135,
                Height = 22,
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(6, 0, 6, 0)
            };
            // Each click calls AddHardwareRowElement. This method adds no hardware rows itself, so
            // panelHardwareRows starts empty.
            btnAdd.Click += (s, e) => AddHardwareRowElement();
            DockPanel.SetDock(btnAdd, Dock.Right);
            headerDock.Children.Add(btnAdd);
            cardHwSelect.Header = headerDock;

            StackPanel hwStack = new StackPanel();
            panelHardwareRows = new StackPanel { Margin = new Thickness(0, 5, 0, 10) };
            hwStack.Children.Add(panelHardwareRows);

            Border hwCostBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(26, 26, 34)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 5, 0, 5)
            };
            DockPanel hwDock = new DockPanel();
            hwDock.Children.Add(new TextBlock { Text = "Total Selection Hardware Cost:", Foreground = Brushes.LightGray, FontSize = 12, FontWeight = FontWeights.Bold });
            // Starts at ₹0.00, like the material total, and is held as a field.
            lblTotalHardwareSelectionCost = new TextBlock { Text = "₹0.00", Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)), FontWeight = FontWeights.Bold, FontSize = 14, HorizontalAlignment = HorizontalAlignment.Right };
            hwDock.Children.Add(lblTotalHardwareSelectionCost);
            hwCostBorder.Child = hwDock;
            hwStack.Children.Add(hwCostBorder);

            cardHwSelect.Content = hwStack;
            panelControls.Children.Add(cardHwSelect);

            // Powder Coating
            GroupBox cardPowder = CreateCard("Powder Coating");
            Grid powderWrap = new Grid();
            powderWrap.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            powderWrap.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            powderWrap.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            StackPanel areaStack = new StackPanel { Margin = new Thickness(5) };
            areaStack.Children.Add(new TextBlock { Text = "Area (Sq.Ft)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // The box is read-only, so users cannot type an area. It starts at "0.00" and has no
            // TextChanged handler here.
            txtPowderArea = new TextBox { Text = "0.00", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, IsReadOnly = true };
            areaStack.Children.Add(txtPowderArea);
            Grid.SetRow(areaStack, 0); Grid.SetColumn(areaStack, 0);
            powderWrap.Children.Add(areaStack);

            // This AddInputField overload places the rate field in row 0, column 1 of powderWrap,
            // next to the area block.
            txtPowderRate = AddInputField(powderWrap, 0, 1, "Rate per Sq.Ft (INR)", "30.00");

            cardPowder.Content = powderWrap;
            panelControls.Children.Add(cardPowder);

            // Commercials
            GroupBox cardCommercial = CreateCard("Commercials & Additional Rates");
            // A 3×2 grid: labour (0,0), markup (0,1), installation (1,0), transport (1,1),
            // additional (2,0) and wastage (2,1).
            Grid comGrid = new Grid();
            comGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            comGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            comGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            comGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            comGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            StackPanel laborStack = new StackPanel { Margin = new Thickness(5) };
            Grid laborGridHeader = new Grid { Margin = new Thickness(0, 0, 0, 3) };
            laborGridHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The fixed 100-unit column holds the % / Rate radio pair on the right of the caption.
            laborGridHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });
            TextBlock tbLabor = new TextBlock { Text = "Labor Cost", Foreground = Brushes.LightGray, FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(tbLabor, 0);
            laborGridHeader.Children.Add(tbLabor);

            StackPanel rbLaborStack = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // WPF groups radio buttons by GroupName across the whole window, so each commercial
            // field uses its own name and switching one field's mode never unchecks another's. "%"
            // is checked in the initializer, before the handlers are attached.
            this.rbLaborPct = new RadioButton { Content = "%", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 10, 0), GroupName = "LaborType", IsChecked = true };
            this.rbLaborRate = new RadioButton { Content = "Rate", Foreground = Brushes.LightGray, FontSize = 10, GroupName = "LaborType" };
            // Checked fires only on the button that becomes checked, so one mode switch runs one
            // update. The watermark is updated before the recalculation.
            this.rbLaborPct.Checked += (s, e) => { UpdateLaborWatermark(); RecalculateAndRedraw(); };
            this.rbLaborRate.Checked += (s, e) => { UpdateLaborWatermark(); RecalculateAndRedraw(); };
            rbLaborStack.Children.Add(this.rbLaborPct);
            rbLaborStack.Children.Add(this.rbLaborRate);
            Grid.SetColumn(rbLaborStack, 1);
            laborGridHeader.Children.Add(rbLaborStack);
            laborStack.Children.Add(laborGridHeader);

            Grid laborInputGrid = new Grid();
            // The right padding of 20 keeps typed digits from running under the % or Rate
            // watermark drawn over the box.
            this.txtLabor = new TextBox { Text = "10.00", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Padding = new Thickness(5, 2, 20, 2) };
            this.txtLabor.TextChanged += (s,e) => RecalculateAndRedraw();
            laborInputGrid.Children.Add(this.txtLabor);
            // This TextBlock sits in the same grid cell on top of the box. IsHitTestVisible false
            // passes clicks through to the text box underneath.
            this.lblLaborWatermark = new TextBlock { Text = "%", Foreground = Brushes.Gray, FontSize = 12, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 8, 0), IsHitTestVisible = false };
            laborInputGrid.Children.Add(this.lblLaborWatermark);
            laborStack.Children.Add(laborInputGrid);
            Grid.SetRow(laborStack, 0); Grid.SetColumn(laborStack, 0);
            comGrid.Children.Add(laborStack);
            
            // AddCommercialField hands back its radios, box and watermark through out parameters
            // straight into instance fields. The boolean is true only for Selling Markup.
            AddCommercialField(comGrid, 0, 1, "Selling Markup", "25.00", "MarkupType", true, out this.rbMarkupPct, out this.rbMarkupRate, out this.txtMarkup, out this.lblMarkupWatermark);
            AddCommercialField(comGrid, 1, 0, "Installation Cost", "2000.00", "InstallType", false, out this.rbInstallPct, out this.rbInstallRate, out this.txtInstallation, out this.lblInstallWatermark);
            AddCommercialField(comGrid, 1, 1, "Transportation", "1500.00", "TransType", false, out this.rbTransPct, out this.rbTransRate, out this.txtTransportation, out this.lblTransWatermark);
            AddCommercialField(comGrid, 2, 0, "Additional Cost", "0.00", "AddType", false, out this.rbAddPct, out this.rbAddRate, out this.txtAdditional, out this.lblAddWatermark);
            AddCommercialField(comGrid, 2, 1, "Wastage", "0.00", "WastageType", false, out this.rbWastagePct, out this.rbWastageRate, out this.txtWastage, out this.lblWastageWatermark);

            cardCommercial.Content = comGrid;
            panelControls.Children.Add(cardCommercial);

            // Live Costing
            GroupBox cardCost = new GroupBox();
            // A plain GroupBox with a string header, unlike the cards made by CreateCard.
            cardCost.Header = "💰 Live Costing Calculation Engine";
            cardCost.Foreground = Brushes.White;
            cardCost.Margin = new Thickness(0, 5, 0, 10);
            cardCost.Padding = new Thickness(10);

            Grid liveCostGrid = new Grid();
            // Creates exactly 15 auto rows for indices 0 to 14. Adding a cost line means raising
            // this count and shifting every later row index.
            for (int j = 0; j < 15; j++) liveCostGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            liveCostGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            liveCostGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // AddCostRow is called with true only for the two total rows, 7 (production) and 14
            // (selling price).
            lblLeafCost = AddCostRow(liveCostGrid, 0, "Door Leaf Skin", false);
            lblFrameCost = AddCostRow(liveCostGrid, 1, "Hollow metal frame", false);
            lblOtherMaterialsCost = AddCostRow(liveCostGrid, 2, "Other Materials", false);
            lblCoreCost = AddCostRow(liveCostGrid, 3, "Core insulation", false);
            lblPowderCost = AddCostRow(liveCostGrid, 4, "Powder Coating", false);
            lblGlassCost = AddCostRow(liveCostGrid, 5, "Glass Panel", false);
            lblLaborCost = AddCostRow(liveCostGrid, 6, "Labour Cost", false);
            lblProdCost = AddCostRow(liveCostGrid, 7, "Total Production Cost", true);
            lblMarginCost = AddCostRow(liveCostGrid, 8, "Margin", false);

            // Hardware row with checkbox
            Grid hwHeaderGrid = new Grid();
            hwHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hwHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The box starts checked, set before either handler is attached. Both Checked and
            // Unchecked recalculate, because including or excluding hardware changes the totals
            // either way.
            this.chkIncludeHw = new CheckBox { IsChecked = true, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 5, 0) };
            this.chkIncludeHw.Checked += (s,e) => RecalculateAndRedraw();
            this.chkIncludeHw.Unchecked += (s,e) => RecalculateAndRedraw();
            Grid.SetColumn(this.chkIncludeHw, 0);
            hwHeaderGrid.Children.Add(this.chkIncludeHw);
            TextBlock tbHw = new TextBlock { Text = "Hardware Cost", Foreground = Brushes.LightGray, FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(tbHw, 1);
            hwHeaderGrid.Children.Add(tbHw);
            // Row 9 is built by hand instead of with AddCostRow because it carries the include
            // checkbox. Its value label is placed in the same row, column 1.
            Grid.SetRow(hwHeaderGrid, 9); Grid.SetColumn(hwHeaderGrid, 0);
            liveCostGrid.Children.Add(hwHeaderGrid);

            // The value label is styled like the other cost values but is created directly, so it
            // must be kept in step with AddCostRow by hand.
            this.lblHwCost = new TextBlock { Text = "₹0.00", Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 12, Margin = new Thickness(0, 4, 0, 4), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(this.lblHwCost, 9); Grid.SetColumn(this.lblHwCost, 1);
            liveCostGrid.Children.Add(this.lblHwCost);

            lblInstallationCost = AddCostRow(liveCostGrid, 10, "Installation Cost", false);
            lblTransportationCost = AddCostRow(liveCostGrid, 11, "Transportation", false);
            lblAdditionalCost = AddCostRow(liveCostGrid, 12, "Additional Cost", false);
            lblWastageCost = AddCostRow(liveCostGrid, 13, "Wastage", false);
            lblTotalCost = AddCostRow(liveCostGrid, 14, "Total Selling price", true);

            cardCost.Content = liveCostGrid;
            panelControls.Children.Add(cardCost);

            Button btnGenQuote = new Button
            {
                Content = "➕  Add To Quote",
                Height = 36,
                Margin = new Thickness(0, 10, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                FontSize = 12,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand
            };
            btnGenQuote.Click += (s, e) => AddCurrentDoorToQuote();
            // The hover handlers swap the background and restore the exact starting green on
            // leave. Changing the base colour means editing both the initializer and MouseLeave.
            btnGenQuote.MouseEnter += (s, e) => btnGenQuote.Background = new SolidColorBrush(Color.FromRgb(5, 150, 105));
            btnGenQuote.MouseLeave += (s, e) => btnGenQuote.Background = new SolidColorBrush(Color.FromRgb(16, 185, 129));
            panelControls.Children.Add(btnGenQuote);

            scrollViewer.Content = panelControls;
            Grid.SetColumn(scrollViewer, 0);
            calculationTabGrid.Children.Add(scrollViewer);

            // ================= RIGHT PANEL (Visual Canvas) =================
            Grid rightGrid = new Grid();
            // Row 0 is the auto-sized header and row 1 takes all remaining height for the viewport
            // and drawing bar.
            rightGrid.Margin = new Thickness(10);
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // "+ Add Shop Drawing" is docked right and added first. The title, added last, fills
            // the rest because LastChildFill is true.
            DockPanel headerPanelRight = new DockPanel { LastChildFill = true, Margin = new Thickness(0,0,0,8) };
            Button btnShopDwg = new Button
            {
                Content = "➕  Add Shop Drawing",
                Height = 30,
                Width = 160,
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            btnShopDwg.Click += (s, e) => AddCurrentDoorToShopDrawing();
            btnShopDwg.MouseEnter += (s, e) => btnShopDwg.Background = new SolidColorBrush(Color.FromRgb(99, 90, 255));
            btnShopDwg.MouseLeave += (s, e) => btnShopDwg.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229));
            DockPanel.SetDock(btnShopDwg, Dock.Right);
            headerPanelRight.Children.Add(btnShopDwg);

            headerPanelRight.Children.Add(new TextBlock { Text = "📗 Door Canvas", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetRow(headerPanelRight, 0);
            rightGrid.Children.Add(headerPanelRight);

            Grid canvasBorderGrid = new Grid();
            canvasBorderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            canvasBorderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // ClipToBounds keeps the viewport and toolbar from drawing outside this border's box.
            Border canvasBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 7, 11)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8),
                ClipToBounds = true
            };

            // Door canvas (not placed in the visual tree here)
            doorCanvas = new Canvas
            {
                Width = 750,
                Height = 950,
                Background = Brushes.Transparent
            };

            // CAD door viewport
            cadDoorViewport = new Views.CadDoorViewportControl();
            
            // The wrapper grid lets the toolbar share the viewport's cell. Grid draws later
            // children on top, so the toolbar overlays the viewport.
            Grid canvasVisualWrapper = new Grid();
            canvasVisualWrapper.Children.Add(cadDoorViewport);
            
            // Hover toolbar over the canvas
            UIElement combinedToolbar = CreateDoorCanvasHoverToolbar(canvasVisualWrapper);
            // CreateDoorCanvasHoverToolbar may return null, and then the viewport is shown alone.
            if (combinedToolbar != null)
            {
                canvasVisualWrapper.Children.Add(combinedToolbar);
            }

            canvasBorder.Child = canvasVisualWrapper;
            Grid.SetRow(canvasBorder, 0);
            canvasBorderGrid.Children.Add(canvasBorder);

            // === Drawing Bar (Qty and Add Drawing button) ===
            DockPanel drawingBar = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 6, 0, 0) };
            
            // Qty section
            StackPanel qntyStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // The quantity box sits at the left of the bar and the drawing button at the right.
            // drawingBar turns off LastChildFill so neither stretches into the gap.
            qntyStack.Children.Add(new TextBlock { Text = "Qnty:", Foreground = Brushes.LightGray, FontSize = 12, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 8, 0) });
            txtQnty = new TextBox
            {
                Text = "1",
                Width = 80,
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeights.Bold
            };
            // Every change to the quantity text recalculates, whatever text it holds at that
            // moment.
            txtQnty.TextChanged += (s, e) => RecalculateAndRedraw();
            qntyStack.Children.Add(txtQnty);
            DockPanel.SetDock(qntyStack, Dock.Left);
            drawingBar.Children.Add(qntyStack);
            
            // Add Drawing button
            Button btnDevDwg = new Button
            {
                Content = "➕  Add Drawing",
                Height = 32,
                Width = 160,
                Background = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                Foreground = Brushes.White,
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            btnDevDwg.Click += (s, e) => AddCurrentDoorToDevDrawing();
            btnDevDwg.MouseEnter += (s, e) => btnDevDwg.Background = new SolidColorBrush(Color.FromRgb(217, 119, 6));
            btnDevDwg.MouseLeave += (s, e) => btnDevDwg.Background = new SolidColorBrush(Color.FromRgb(245, 158, 11));
            // Docked right with a fixed width of 160. Because LastChildFill is false, the button
            // keeps its size instead of filling the bar.
            DockPanel.SetDock(btnDevDwg, Dock.Right);
            drawingBar.Children.Add(btnDevDwg);
            
            Grid.SetRow(drawingBar, 1);
            canvasBorderGrid.Children.Add(drawingBar);

            Grid.SetRow(canvasBorderGrid, 1);
            rightGrid.Children.Add(canvasBorderGrid);

            Grid.SetColumn(rightGrid, 1);
            calculationTabGrid.Children.Add(rightGrid);

            // Runs once after every control above exists and is placed, so the conditional fields
            // and totals start from the default selections.
            SyncInputVisibilityAndRecalc();
            return calculationTabGrid;
        }
    }
}
