/*
 * Assembles a floating panel that hangs from the top of the door canvas. It has a hidden content
 * area and a handle beneath it that opens and shuts that area. The content area holds visibility
 * checkboxes, a zoom button and eight colour pickers. Each control starts from companyProfile when
 * one is loaded, and otherwise from DoorDrawingHelper or fixed fallbacks; change handlers are
 * attached only after that seeding. Every change writes the new value back, saves the profile and
 * calls RecalculateAndRedraw. A tunnelling mouse listener on the canvas grid collapses the
 * expanded panel when a press lands outside it, and the finished container is returned for the
 * caller to place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Newtonsoft.Json.Linq;
using System.Management;
using Microsoft.Win32;
using System.Windows.Documents;
using SmartDoorManagementSystem.Views;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        // ── Floating toolbar methods ───────────────────────────
        private FrameworkElement CreateDoorCanvasHoverToolbar(Grid canvasContainerGrid)
        {
            // 1. Absolute container stacked vertically
            toolbarContainer = new StackPanel
            {
                Orientation         = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment   = VerticalAlignment.Top,
                Margin              = new Thickness(0, 0, 0, 0)
            };

            // 2. Tool Panels Content Border
            toolsContentBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin             = new Thickness(25, 0, 25, 0),
                Background         = new SolidColorBrush(Color.FromArgb(248, 16, 20, 30)),
                BorderBrush        = new SolidColorBrush(Color.FromArgb(200, 56, 75, 105)),
                BorderThickness    = new Thickness(1.2, 0, 1.2, 1.2),
                CornerRadius       = new CornerRadius(0, 0, 8, 8),
                Padding            = new Thickness(12, 10, 12, 10),
                Visibility         = Visibility.Collapsed,
                Effect             = new DropShadowEffect
                {
                    Color      = Colors.Black,
                    BlurRadius = 16,
                    ShadowDepth = 5,
                    Opacity    = 0.8
                }
            };

            // Two columns: the checkbox section is fixed at 270 units wide and the colour section
            // takes all remaining width, so only the palette stretches or shrinks when the canvas
            // is resized.
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(270) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Left Column: Dimensions & Naming panel
            Border dimNamingPanel = new Border
            {
                Background      = new SolidColorBrush(Color.FromArgb(255, 23, 28, 42)),
                BorderBrush     = new SolidColorBrush(Color.FromArgb(140, 56, 75, 105)),
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(6),
                Padding         = new Thickness(10, 8, 10, 8)
            };
            StackPanel dimNamingPanelContent = new StackPanel();
            dimNamingPanelContent.Children.Add(new TextBlock
            {
                Text       = "Dimensions & Naming",
                Foreground = new SolidColorBrush(Color.FromRgb(147, 197, 253)),
                FontSize   = 11.5,
                FontWeight = FontWeights.Bold,
                Margin     = new Thickness(2, 0, 0, 6)
            });

            // The six checkboxes are stored in fields and created bare here; makeOptionRow below
            // gives each its caption, styling and grid column, so each must exist before its row
            // is built.
            chkCanvasDoorProfileDim  = new CheckBox();
            chkCanvasDoorProfileName = new CheckBox();
            chkCanvasHardwaresDim    = new CheckBox();
            chkCanvasHardwaresName   = new CheckBox();
            chkCanvasVisionPanelDim  = new CheckBox();
            chkCanvasVisionPanelName = new CheckBox();

            // Each initial state comes from the saved profile when companyProfile is non-null,
            // else from the current DoorDrawingHelper value. The states are set before any Checked
            // or Unchecked handler is attached, so seeding them saves nothing and triggers no
            // redraw. Example: with companyProfile null and DoorDrawingHelper.HardwaresDim true,
            // the Hardwares Dim box starts ticked.
            bool dp = companyProfile?.SdDoorProfileDim    ?? DoorDrawingHelper.DoorProfileDim;
            bool nm = companyProfile?.SdDoorProfileName   ?? DoorDrawingHelper.DoorProfileName;
            chkCanvasDoorProfileDim.IsChecked  = dp;
            chkCanvasDoorProfileName.IsChecked = nm;
            chkCanvasHardwaresDim.IsChecked    = companyProfile?.SdHardwaresDim    ?? DoorDrawingHelper.HardwaresDim;
            chkCanvasHardwaresName.IsChecked   = companyProfile?.SdHardwaresName   ?? DoorDrawingHelper.HardwaresName;
            chkCanvasVisionPanelDim.IsChecked  = companyProfile?.SdVisionPanelDim  ?? DoorDrawingHelper.VisionPanelDim;
            chkCanvasVisionPanelName.IsChecked = companyProfile?.SdVisionPanelName ?? DoorDrawingHelper.VisionPanelName;

            // Builds one bordered row holding the section title, its Dim checkbox and its Name
            // checkbox in three columns. It reuses the checkbox instances passed in rather than
            // creating new ones, so each pair may be passed only once: a WPF element can have only
            // one parent, and adding the same checkbox to a second row would throw.
            Func<string, CheckBox, CheckBox, Border> makeOptionRow = (title, chkDim, chkName) =>
            {
                Border rowBorder = new Border
                {
                    Background      = new SolidColorBrush(Color.FromArgb(255, 28, 35, 52)),
                    BorderBrush     = new SolidColorBrush(Color.FromArgb(100, 56, 75, 105)),
                    BorderThickness = new Thickness(1),
                    CornerRadius    = new CornerRadius(4),
                    Padding         = new Thickness(8, 3.5, 8, 3.5),
                    Margin          = new Thickness(0, 0, 0, 4)
                };
                // Fixed widths of 95 and 60 keep the title and Dim columns aligned across all
                // three rows; the Name checkbox takes whatever width is left.
                Grid gridRow = new Grid();
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                gridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TextBlock txt = new TextBlock
                {
                    Text       = title,
                    Foreground = new SolidColorBrush(Color.FromRgb(220, 225, 235)),
                    FontSize   = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(txt, 0);
                gridRow.Children.Add(txt);

                // Caption, alignment, size, colour and hand cursor are assigned to the passed-in
                // checkbox on every call, so any styling given to these fields before this point
                // is overwritten.
                chkDim.Content           = "Dim";
                chkDim.VerticalAlignment = VerticalAlignment.Center;
                chkDim.FontSize          = 10.5;
                chkDim.Foreground        = Brushes.White;
                chkDim.Cursor            = Cursors.Hand;
                Grid.SetColumn(chkDim, 1);
                gridRow.Children.Add(chkDim);

                chkName.Content           = "Name";
                chkName.VerticalAlignment = VerticalAlignment.Center;
                chkName.FontSize          = 10.5;
                chkName.Foreground        = Brushes.White;
                chkName.Cursor            = Cursors.Hand;
                Grid.SetColumn(chkName, 2);
                gridRow.Children.Add(chkName);

                rowBorder.Child = gridRow;
                return rowBorder;
            };

            // Rows appear top to bottom in the order they are added here: door profile, hardwares,
            // vision panel.
            dimNamingPanelContent.Children.Add(makeOptionRow("Door profile",  chkCanvasDoorProfileDim,  chkCanvasDoorProfileName));
            dimNamingPanelContent.Children.Add(makeOptionRow("Hardwares",     chkCanvasHardwaresDim,    chkCanvasHardwaresName));
            dimNamingPanelContent.Children.Add(makeOptionRow("Vision Panel", chkCanvasVisionPanelDim,  chkCanvasVisionPanelName));

            // The zoom button sits below the three rows and stretches to the full width of the
            // section.
            Button btnFit = new Button
            {
                Content         = "⛶ Zoom to Fit",
                ToolTip         = "Zoom To Fit Door Canvas",
                Height          = 25,
                Background      = new SolidColorBrush(Color.FromArgb(200, 30, 41, 59)),
                Foreground      = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                BorderBrush     = new SolidColorBrush(Color.FromArgb(180, 56, 189, 248)),
                BorderThickness = new Thickness(1),
                FontSize        = 10.5,
                FontWeight      = FontWeights.SemiBold,
                Cursor          = Cursors.Hand,
                Margin          = new Thickness(0, 3, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // Does nothing when cadDoorViewport is null, so a click before the viewport exists is
            // ignored; otherwise it calls ZoomToFit with 20.
            btnFit.Click += (s, e) => { if (cadDoorViewport != null) cadDoorViewport.ZoomToFit(20); };
            // Hover swaps to a darker background and lighter text. MouseLeave rebuilds the same
            // brushes as the initializer above, so the two places must change together for the
            // button to return to its resting look.
            btnFit.MouseEnter += (s, e) =>
            {
                btnFit.Background = new SolidColorBrush(Color.FromArgb(240, 15, 23, 42));
                btnFit.Foreground = new SolidColorBrush(Color.FromRgb(125, 211, 252));
            };
            btnFit.MouseLeave += (s, e) =>
            {
                btnFit.Background = new SolidColorBrush(Color.FromArgb(200, 30, 41, 59));
                btnFit.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));
            };
            dimNamingPanelContent.Children.Add(btnFit);

            dimNamingPanel.Child = dimNamingPanelContent;
            Grid.SetColumn(dimNamingPanel, 0);
            grid.Children.Add(dimNamingPanel);

            // Right Column: Color Selection palette panel
            Border colorPaletteSection = new Border
            {
                Background      = new SolidColorBrush(Color.FromArgb(255, 23, 28, 42)),
                BorderBrush     = new SolidColorBrush(Color.FromArgb(140, 56, 75, 105)),
                BorderThickness = new Thickness(1),
                CornerRadius    = new CornerRadius(6),
                Padding         = new Thickness(10, 8, 10, 8),
                Margin          = new Thickness(12, 0, 0, 0)
            };
            StackPanel colorPaletteContent = new StackPanel();
            colorPaletteContent.Children.Add(new TextBlock
            {
                Text       = "Color Palette Selection",
                Foreground = new SolidColorBrush(Color.FromRgb(147, 197, 253)),
                FontSize   = 11.5,
                FontWeight = FontWeights.Bold,
                Margin     = new Thickness(2, 0, 0, 6)
            });

            // Four equal star columns by two auto-height rows give eight cells, one per colour
            // group: row 0 holds frame, leaf, hardware and glass, and row 1 holds ground, wall,
            // dimension and text.
            Grid colorGrid = new Grid();
            for (int i = 0; i < 4; i++)
                colorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            colorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            colorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Each combo box gets its starting value from the profile, or from the literal
            // fallback when companyProfile is null. The SelectionChanged handlers are attached
            // further down, after all eight exist, so any selection made while the boxes are built
            // neither saves nor redraws.
            cbCanvasColorFrame     = CreateColorComboBox(companyProfile?.CanvasColorFrame     ?? 4);
            cbCanvasColorLeaf      = CreateColorComboBox(companyProfile?.CanvasColorLeaf      ?? 7);
            cbCanvasColorHardware  = CreateColorComboBox(companyProfile?.CanvasColorHardware  ?? 1);
            cbCanvasColorGlass     = CreateColorComboBox(companyProfile?.CanvasColorGlass     ?? 4);
            cbCanvasColorGround    = CreateColorComboBox(companyProfile?.CanvasColorGround    ?? 3);
            cbCanvasColorWall      = CreateColorComboBox(companyProfile?.CanvasColorWall      ?? 3);
            cbCanvasColorDimension = CreateColorComboBox(companyProfile?.CanvasColorDimension ?? 2);
            cbCanvasColorText      = CreateColorComboBox(companyProfile?.CanvasColorText      ?? 7);

            // Wraps a combo box in a small stack with its label above it. It sets the box's
            // height, font size and margin here, after creation, so these values override any
            // given earlier and all eight boxes look alike.
            Func<string, ComboBox, StackPanel> makeColorGroup = (label, cb) =>
            {
                StackPanel sp = new StackPanel { Margin = new Thickness(4, 1, 4, 3) };
                sp.Children.Add(new TextBlock
                {
                    Text = label, Foreground = new SolidColorBrush(Color.FromRgb(180, 195, 215)),
                    FontSize = 10, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 2)
                });
                cb.Height     = 24;
                cb.FontSize   = 10.5;
                cb.Margin     = new Thickness(0, 0, 0, 0);
                sp.Children.Add(cb);
                return sp;
            };

            // Each group is placed by an explicit row and column. If the grid's size changes,
            // these indexes must change too, because WPF clamps an index past the last defined row
            // or column into that last one and groups would then overlap.
            StackPanel grp1 = makeColorGroup("Frame Color",    cbCanvasColorFrame);     Grid.SetRow(grp1, 0); Grid.SetColumn(grp1, 0); colorGrid.Children.Add(grp1);
            StackPanel grp2 = makeColorGroup("Leaf Color",     cbCanvasColorLeaf);      Grid.SetRow(grp2, 0); Grid.SetColumn(grp2, 1); colorGrid.Children.Add(grp2);
            StackPanel grp3 = makeColorGroup("Hardware Color", cbCanvasColorHardware);  Grid.SetRow(grp3, 0); Grid.SetColumn(grp3, 2); colorGrid.Children.Add(grp3);
            StackPanel grp4 = makeColorGroup("Glass Color",    cbCanvasColorGlass);     Grid.SetRow(grp4, 0); Grid.SetColumn(grp4, 3); colorGrid.Children.Add(grp4);
            StackPanel grp5 = makeColorGroup("Ground Color",   cbCanvasColorGround);    Grid.SetRow(grp5, 1); Grid.SetColumn(grp5, 0); colorGrid.Children.Add(grp5);
            StackPanel grp6 = makeColorGroup("Wall Color",     cbCanvasColorWall);      Grid.SetRow(grp6, 1); Grid.SetColumn(grp6, 1); colorGrid.Children.Add(grp6);
            StackPanel grp7 = makeColorGroup("Dimension Color",cbCanvasColorDimension); Grid.SetRow(grp7, 1); Grid.SetColumn(grp7, 2); colorGrid.Children.Add(grp7);
            StackPanel grp8 = makeColorGroup("Text Color",     cbCanvasColorText);      Grid.SetRow(grp8, 1); Grid.SetColumn(grp8, 3); colorGrid.Children.Add(grp8);

            colorPaletteContent.Children.Add(colorGrid);
            colorPaletteSection.Child = colorPaletteContent;
            Grid.SetColumn(colorPaletteSection, 1);
            grid.Children.Add(colorPaletteSection);

            // Hook up events
            cbCanvasColorFrame.SelectionChanged     += (s, e) => { if (cbCanvasColorFrame.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorFrame     = (int)cbCanvasColorFrame.SelectedValue;     SaveCompanyProfile(); RecalculateAndRedraw(); } };
            // Each colour handler, this one and the frame handler above it, acts only when a value
            // is selected and companyProfile is loaded. It casts SelectedValue to int, stores it
            // in the matching profile field, saves, and then redraws. With no profile, a pick
            // changes only the combo box and nothing is redrawn. The cast needs SelectedValue to
            // hold a boxed int; a value of any other type throws InvalidCastException.
            cbCanvasColorLeaf.SelectionChanged      += (s, e) => { if (cbCanvasColorLeaf.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorLeaf      = (int)cbCanvasColorLeaf.SelectedValue;      SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorHardware.SelectionChanged  += (s, e) => { if (cbCanvasColorHardware.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorHardware  = (int)cbCanvasColorHardware.SelectedValue;  SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorGlass.SelectionChanged     += (s, e) => { if (cbCanvasColorGlass.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorGlass     = (int)cbCanvasColorGlass.SelectedValue;     SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorGround.SelectionChanged    += (s, e) => { if (cbCanvasColorGround.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorGround    = (int)cbCanvasColorGround.SelectedValue;    SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorWall.SelectionChanged      += (s, e) => { if (cbCanvasColorWall.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorWall      = (int)cbCanvasColorWall.SelectedValue;      SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorDimension.SelectionChanged += (s, e) => { if (cbCanvasColorDimension.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorDimension = (int)cbCanvasColorDimension.SelectedValue; SaveCompanyProfile(); RecalculateAndRedraw(); } };
            cbCanvasColorText.SelectionChanged      += (s, e) => { if (cbCanvasColorText.SelectedValue != null && companyProfile != null) { companyProfile.CanvasColorText      = (int)cbCanvasColorText.SelectedValue;      SaveCompanyProfile(); RecalculateAndRedraw(); } };

            // Each checkbox handler first sets the DoorDrawingHelper flag. When a profile is
            // loaded it then sets the profile field and saves. Next it calls
            // SyncShopDrawingCheckboxes, and it redraws last so the redraw runs after every stored
            // copy holds the new value. While isSyncingDimNaming is true the handler does nothing,
            // so checkbox changes made while that flag is set neither save, redraw nor call the
            // sync again.
            chkCanvasDoorProfileDim.Checked    += (s, e) => { if (!isSyncingDimNaming) { DoorDrawingHelper.DoorProfileDim  = true;  if (companyProfile != null) { companyProfile.SdDoorProfileDim  = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); } };
            chkCanvasDoorProfileDim.Unchecked  += (s, e) => { if (!isSyncingDimNaming) { DoorDrawingHelper.DoorProfileDim  = false; if (companyProfile != null) { companyProfile.SdDoorProfileDim  = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); } };
            chkCanvasDoorProfileName.Checked   += (s, e) => { if (!isSyncingDimNaming) { DoorDrawingHelper.DoorProfileName = true;  if (companyProfile != null) { companyProfile.SdDoorProfileName = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); } };
            chkCanvasDoorProfileName.Unchecked += (s, e) => { if (!isSyncingDimNaming) { DoorDrawingHelper.DoorProfileName = false; if (companyProfile != null) { companyProfile.SdDoorProfileName = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); } };
            // These six use an early return instead of wrapping the body in an if; the guard and
            // the order of steps match the door profile handlers above.
            chkCanvasHardwaresDim.Checked      += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.HardwaresDim  = true;  if (companyProfile != null) { companyProfile.SdHardwaresDim  = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasHardwaresDim.Unchecked    += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.HardwaresDim  = false; if (companyProfile != null) { companyProfile.SdHardwaresDim  = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasHardwaresName.Checked     += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.HardwaresName = true;  if (companyProfile != null) { companyProfile.SdHardwaresName = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasHardwaresName.Unchecked   += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.HardwaresName = false; if (companyProfile != null) { companyProfile.SdHardwaresName = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasVisionPanelDim.Checked    += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.VisionPanelDim  = true;  if (companyProfile != null) { companyProfile.SdVisionPanelDim  = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasVisionPanelDim.Unchecked  += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.VisionPanelDim  = false; if (companyProfile != null) { companyProfile.SdVisionPanelDim  = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasVisionPanelName.Checked   += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.VisionPanelName = true;  if (companyProfile != null) { companyProfile.SdVisionPanelName = true;  SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };
            chkCanvasVisionPanelName.Unchecked += (s, e) => { if (isSyncingDimNaming) return; DoorDrawingHelper.VisionPanelName = false; if (companyProfile != null) { companyProfile.SdVisionPanelName = false; SaveCompanyProfile(); } SyncShopDrawingCheckboxes(); RecalculateAndRedraw(); };

            // The two-column grid goes only into the content border, which stays Collapsed from
            // its initializer until the handle expands it.
            toolsContentBorder.Child = grid;

            // 3. Drag Handle Border
            dragHandleBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Background          = new SolidColorBrush(Color.FromArgb(220, 20, 25, 37)),
                BorderBrush         = new SolidColorBrush(Color.FromArgb(160, 56, 75, 105)),
                BorderThickness     = new Thickness(1.2, 0, 1.2, 1.2),
                CornerRadius        = new CornerRadius(0, 0, 8, 8),
                Padding             = new Thickness(24, 6, 24, 7),
                Cursor              = Cursors.Hand,
                ToolTip             = "Click to toggle chart",
                Effect              = new DropShadowEffect
                {
                    Color      = Colors.Black,
                    BlurRadius = 8,
                    ShadowDepth = 2,
                    Opacity    = 0.55
                }
            };

            // A short rounded bar inside the handle serves as its grip mark. It has no handlers of
            // its own, so mouse presses on it bubble up to the handle border.
            dragHandleLine = new Border
            {
                Width             = 36,
                Height            = 4,
                CornerRadius      = new CornerRadius(2),
                Background        = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment   = VerticalAlignment.Center
            };

            dragHandleBorder.Child = dragHandleLine;

            // Hover brightens the handle's background and gives its border a blue tint, and
            // MouseLeave restores the initializer values; the grip bar is white in both states.
            dragHandleBorder.MouseEnter += (s, e) =>
            {
                dragHandleBorder.Background  = new SolidColorBrush(Color.FromArgb(250, 30, 40, 58));
                dragHandleBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(220, 96, 165, 250));
                if (dragHandleLine != null) dragHandleLine.Background = Brushes.White;
            };
            dragHandleBorder.MouseLeave += (s, e) =>
            {
                dragHandleBorder.Background  = new SolidColorBrush(Color.FromArgb(220, 20, 25, 37));
                dragHandleBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(160, 56, 75, 105));
                if (dragHandleLine != null) dragHandleLine.Background = Brushes.White;
            };
            // Toggles on isToolbarExpanded. Marking the event handled stops it from bubbling on to
            // MouseLeftButtonDown handlers on the handle's ancestors.
            dragHandleBorder.MouseLeftButtonDown += (s, e) =>
            {
                e.Handled = true;
                if (isToolbarExpanded) CollapseToolbar();
                else ExpandToolbar();
            };

            // Assemble into floating structure
            toolbarContainer.Children.Add(toolsContentBorder);
            // Content is added before the handle, so the vertical stack puts the handle directly
            // beneath the content, and the handle moves down when the content is shown.
            toolbarContainer.Children.Add(dragHandleBorder);

            // 4. Viewport Click Listeners
            if (canvasContainerGrid != null)
            {
                // When canvasContainerGrid is null no listener is attached, and only the handle
                // can close the panel. PreviewMouseDown tunnels down from the window, so this runs
                // before the control under the pointer handles the press, including before the
                // handle's own click handler. Example: the user presses the handle while the panel
                // is expanded. The walk below finds toolbarContainer and leaves the panel open,
                // and then the handle's handler collapses it once. Without that ancestor check,
                // the panel would collapse here and the handle would reopen it.
                canvasContainerGrid.PreviewMouseDown += (s, e) =>
                {
                    // A collapsed panel has nothing to close, so presses pass through. This
                    // handler never sets e.Handled, so the press always still reaches whatever was
                    // clicked.
                    if (!isToolbarExpanded) return;

                    // While any colour dropdown is open the panel stays expanded, so a press that
                    // dismisses a dropdown does not also close the panel.
                    bool anyDropDownOpen =
                        (cbCanvasColorFrame?.IsDropDownOpen == true) ||
                        (cbCanvasColorLeaf?.IsDropDownOpen == true) ||
                        (cbCanvasColorHardware?.IsDropDownOpen == true) ||
                        (cbCanvasColorGlass?.IsDropDownOpen == true) ||
                        (cbCanvasColorGround?.IsDropDownOpen == true) ||
                        (cbCanvasColorWall?.IsDropDownOpen == true) ||
                        (cbCanvasColorDimension?.IsDropDownOpen == true) ||
                        (cbCanvasColorText?.IsDropDownOpen == true);

                    if (anyDropDownOpen) return;

                    // Walks up from the element actually pressed. Reaching toolbarContainer, or
                    // any element whose type name contains Popup, counts as inside. Reaching
                    // canvasContainerGrid itself, or running out of parents, counts as outside.
                    DependencyObject originalSource = e.OriginalSource as DependencyObject;
                    bool isInsideToolbar = false;

                    while (originalSource != null)
                    {
                        if (originalSource == toolbarContainer)
                        {
                            isInsideToolbar = true;
                            break;
                        }
                        if (originalSource == canvasContainerGrid)
                        {
                            break;
                        }
                        if (originalSource.GetType().Name.Contains("Popup"))
                        {
                            isInsideToolbar = true;
                            break;
                        }

                        // Prefers the visual parent. When there is none, it tries the logical
                        // Parent of a FrameworkElement so the walk can continue; if both are null,
                        // the loop ends with isInsideToolbar still false.
                        DependencyObject parent = VisualTreeHelper.GetParent(originalSource);
                        if (parent == null && originalSource is FrameworkElement activeElement)
                        {
                            parent = activeElement.Parent;
                        }
                        originalSource = parent;
                    }

                    // Any press outside the panel while it is expanded collapses it, for example a
                    // press on the door drawing itself.
                    if (!isInsideToolbar)
                        CollapseToolbar();
                };
            }

            // Returns the same StackPanel held in toolbarContainer. Nothing here inserts it into
            // canvasContainerGrid, so the caller must add it to the visual tree.
            return toolbarContainer;
        }
    }
}
