/*
 * Builds the shop-drawing tab as a WPF element tree in code: a scrolling left column of settings
 * cards, and a right area with the list of added drawings above a generate button. Each input
 * control is stored in a class field rather than a local. Its starting value comes from
 * companyProfile when one is loaded, otherwise from fixed defaults. The dimension and naming
 * checkboxes and the colour combos write every change straight back to companyProfile and save it;
 * the checkboxes also resync the canvas checkboxes and redraw. The drawings table shows
 * shopDrawingItems directly, and its delete button removes an entry and renumbers the rest.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Dynamic;
using System.Web.Script.Serialization;
using System.Web;
using System.Xml.Linq;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Views;
using SmartDoorManagementSystem.ViewModels;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : System.Windows.Window
    {
        /// <summary>
        /// Returns a fresh tree on every call and reassigns the txtSd, chkSd, cbColor and
        /// gridShopDrawingItems fields, so those fields always refer to the controls from the most
        /// recent call. companyProfile is read only to seed starting values here, so a later
        /// profile change does not reach these controls until the tab is rebuilt.
        /// </summary>
        private UIElement CreateShopDrawingTabContent()
        {
            // Three columns: a fixed 280-pixel settings column, a 12-pixel gap, and a star column
            // that takes all remaining width for the drawings table.
            var mainGrid = new Grid();
            mainGrid.Margin = new Thickness(15);
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // --- Left Side Panel ---
            var leftPanel = new StackPanel();

            // Project details card
            var detailsCard = CreateCard("Client & Project Details");
            var detailsPanel = new StackPanel { Margin = new Thickness(5) };

            detailsPanel.Children.Add(new TextBlock { Text = "Client Name", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // The star column lets the client combo stretch, while the Auto column sizes to the
            // 55-pixel add button plus its 5-pixel left margin.
            var clientGridSd = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            clientGridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            clientGridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Not editable, so a client can only be chosen from items the combo already holds, and
            // this method adds none of them itself.
            txtSdClientName = new ComboBox
            {
                IsEditable = false,
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(txtSdClientName, 0);
            clientGridSd.Children.Add(txtSdClientName);

            var btnAddClientSd = new Button
            {
                Content = "+ Add",
                Width = 55,
                Height = 26,
                Margin = new Thickness(5, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(80, 80, 200)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            btnAddClientSd.Click += (s, e) => PromptAddClientName();
            Grid.SetColumn(btnAddClientSd, 1);
            clientGridSd.Children.Add(btnAddClientSd);
            detailsPanel.Children.Add(clientGridSd);

            detailsPanel.Children.Add(new TextBlock { Text = "Project Name", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // Project name, title and project code start with fixed prefilled text that the user
            // overwrites; nothing in this method checks what is typed.
            txtSdProjectName = new TextBox { Text = "PROJ-1001", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) };
            detailsPanel.Children.Add(txtSdProjectName);

            detailsPanel.Children.Add(new TextBlock { Text = "Drawing Series ID", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtSdNo = new TextBox { Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) };
            // The series ID is prefix, hyphen, next number. A null prefix falls back to "SD" and a
            // null number to "1001", so a profile with neither set gives "SD-1001". With no
            // profile at all the box stays empty.
            if (companyProfile != null)
                txtSdNo.Text = (companyProfile.ShopDrawingPrefix ?? "SD") + "-" + (companyProfile.ShopDrawingNextNumber ?? "1001");
            detailsPanel.Children.Add(txtSdNo);

            detailsPanel.Children.Add(new TextBlock { Text = "Drawing Date", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // Day, abbreviated month and four-digit year in the current culture, captured once
            // when the tab is built, so the text does not roll over if the window stays open past
            // midnight.
            txtSdDate = new TextBox { Text = DateTime.Now.ToString("dd MMM yyyy"), Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) };
            detailsPanel.Children.Add(txtSdDate);

            detailsPanel.Children.Add(new TextBlock { Text = "Title", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtSdTitle = new TextBox { Text = "Shop Drawing", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) };
            detailsPanel.Children.Add(txtSdTitle);

            detailsPanel.Children.Add(new TextBlock { Text = "Project Code", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            txtSdProjectCode = new TextBox { Text = "PROJ-AHD-2026", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray, Margin = new Thickness(0, 0, 0, 10) };
            detailsPanel.Children.Add(txtSdProjectCode);

            detailsCard.Content = detailsPanel;
            leftPanel.Children.Add(detailsCard);

            // Shop-drawing specific layout options
            var shopDwgOptCard = CreateCard("Dimensions & Naming");
            // Setting padding and margin after CreateCard replaces whatever that helper set,
            // making this card tighter than the others.
            shopDwgOptCard.Padding = new Thickness(6, 4, 6, 6);
            shopDwgOptCard.Margin = new Thickness(0, 0, 0, 10);
            var shopDwgOptPanel = new StackPanel();
            shopDwgOptPanel.Margin = new Thickness(2, 2, 2, 2);

            // Builds one bordered row with the label and the two passed-in checkboxes, styling
            // those checkboxes in place. A WPF element can have only one parent, so each checkbox
            // must go to exactly one row. The caller keeps its own reference, so IsChecked and
            // handlers set before or after the call still apply.
            Func<string, CheckBox, CheckBox, Border> createSimpleSplitRow = (title, chkDim, chkName) =>
            {
                // Low-alpha white fill and border give a faint highlight over whatever dark card
                // lies behind the row.
                var row = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(16, 255, 255, 255)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 3, 6, 3),
                    Margin = new Thickness(0, 2, 0, 2)
                };

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) }); // Fixed label column
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });  // Dim column
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Name column

                var label = new TextBlock
                {
                    Text = title,
                    Foreground = new SolidColorBrush(Color.FromRgb(220, 220, 230)),
                    FontSize = 11,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(label, 0);
                grid.Children.Add(label);

                // Content, font and cursor are set here rather than where the checkboxes are
                // created, so every row's pair looks the same.
                chkDim.Content = "Dim";
                chkDim.VerticalAlignment = VerticalAlignment.Center;
                chkDim.FontSize = 10.5;
                chkDim.Foreground = Brushes.White;
                chkDim.Cursor = System.Windows.Input.Cursors.Hand;
                Grid.SetColumn(chkDim, 1);
                grid.Children.Add(chkDim);

                chkName.Content = "Name";
                chkName.VerticalAlignment = VerticalAlignment.Center;
                chkName.FontSize = 10.5;
                chkName.Foreground = Brushes.White;
                chkName.Cursor = System.Windows.Input.Cursors.Hand;
                Grid.SetColumn(chkName, 2);
                grid.Children.Add(chkName);

                row.Child = grid;
                return row;
            };

            // The checkboxes exist before any row is built, so their state and handlers are set on
            // them directly and the row builder only places them.
            chkSdDoorProfileDim = new CheckBox();
            chkSdDoorProfileName = new CheckBox();
            chkSdHardwaresDim = new CheckBox();
            chkSdHardwaresName = new CheckBox();
            chkSdVisionPanelDim = new CheckBox();
            chkSdVisionPanelName = new CheckBox();

            // Without a profile, door profile defaults to dimension on and name off, while
            // hardware and vision panel default to both on.
            bool initDimProfile = companyProfile != null ? companyProfile.SdDoorProfileDim : true;
            bool initNameProfile = companyProfile != null ? companyProfile.SdDoorProfileName : false;
            // Initial IsChecked is assigned before any Checked or Unchecked handler is attached,
            // so building the tab never saves the profile or redraws. Attaching the handlers first
            // would run SaveCompanyProfile and RecalculateAndRedraw once for each box that starts
            // checked.
            chkSdDoorProfileDim.IsChecked = initDimProfile;
            chkSdDoorProfileName.IsChecked = initNameProfile;
            chkSdHardwaresDim.IsChecked = companyProfile != null ? companyProfile.SdHardwaresDim : true;
            chkSdHardwaresName.IsChecked = companyProfile != null ? companyProfile.SdHardwaresName : true;
            chkSdVisionPanelDim.IsChecked = companyProfile != null ? companyProfile.SdVisionPanelDim : true;
            chkSdVisionPanelName.IsChecked = companyProfile != null ? companyProfile.SdVisionPanelName : true;

            // All twelve handlers keep one order: store the new value, save the profile, call
            // SyncCanvasCheckboxesFromShopDrawing, then RecalculateAndRedraw, so the redraw runs
            // after the value is stored. While isSyncingDimNaming is true a handler does nothing,
            // so a change made under that flag is neither saved nor redrawn.
            chkSdDoorProfileDim.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    // Only the door profile pair also writes the static DoorDrawingHelper flags;
                    // the hardware and vision panel handlers change companyProfile alone. Because
                    // the flags are static, one value is shared by every user of
                    // DoorDrawingHelper, not just this tab.
                    SmartDoorManagementSystem.Views.DoorDrawingHelper.DoorProfileDim = true;
                    // With no profile loaded, the static flag still changes and the canvas is
                    // still resynced and redrawn, but nothing is saved.
                    if (companyProfile != null) { companyProfile.SdDoorProfileDim = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdDoorProfileDim.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    SmartDoorManagementSystem.Views.DoorDrawingHelper.DoorProfileDim = false;
                    if (companyProfile != null) { companyProfile.SdDoorProfileDim = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdDoorProfileName.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    SmartDoorManagementSystem.Views.DoorDrawingHelper.DoorProfileName = true;
                    if (companyProfile != null) { companyProfile.SdDoorProfileName = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdDoorProfileName.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    SmartDoorManagementSystem.Views.DoorDrawingHelper.DoorProfileName = false;
                    if (companyProfile != null) { companyProfile.SdDoorProfileName = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };

            // The same sequence without a static helper flag. With no profile, a toggle only
            // resyncs and redraws, and this method stores the choice nowhere.
            chkSdHardwaresDim.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdHardwaresDim = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdHardwaresDim.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdHardwaresDim = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdHardwaresName.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdHardwaresName = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdHardwaresName.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdHardwaresName = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };

            // The vision panel pair repeats the hardware pattern exactly, writing only its two
            // profile settings.
            chkSdVisionPanelDim.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdVisionPanelDim = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdVisionPanelDim.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdVisionPanelDim = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdVisionPanelName.Checked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdVisionPanelName = true; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };
            chkSdVisionPanelName.Unchecked += (s, e) => {
                if (!isSyncingDimNaming)
                {
                    if (companyProfile != null) { companyProfile.SdVisionPanelName = false; SaveCompanyProfile(); }
                    SyncCanvasCheckboxesFromShopDrawing();
                    RecalculateAndRedraw();
                }
            };

            // Rows appear in the order added. The label column is fixed at 100 pixels, so a longer
            // title is clipped rather than widening the row.
            shopDwgOptPanel.Children.Add(createSimpleSplitRow("Door profile", chkSdDoorProfileDim, chkSdDoorProfileName));
            shopDwgOptPanel.Children.Add(createSimpleSplitRow("Hardwares", chkSdHardwaresDim, chkSdHardwaresName));
            shopDwgOptPanel.Children.Add(createSimpleSplitRow("Vision Panel", chkSdVisionPanelDim, chkSdVisionPanelName));

            shopDwgOptCard.Content = shopDwgOptPanel;
            leftPanel.Children.Add(shopDwgOptCard);

            // Color palette settings card
            var colorCard = CreateCard("Color Palette Selection");
            var colorPanel = new StackPanel { Margin = new Thickness(5) };

            colorPanel.Children.Add(new TextBlock { Text = "Frame Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            // Each colour combo gets its starting value from the profile or from a fixed fallback;
            // what the integer values mean is decided inside CreateColorComboBox.
            cbColorFrame = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorFrame : 4);
            // The handler is attached after the combo is built, so any selection made inside
            // CreateColorComboBox is not written back. A null SelectedValue or a missing profile
            // skips the save. Otherwise SelectedValue is unboxed straight to int, so the combo's
            // values must be boxed ints. Every change saves the profile at once, and the other
            // colour combos below follow the same pattern.
            cbColorFrame.SelectionChanged += (s, e) => { if (cbColorFrame.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorFrame = (int)cbColorFrame.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorFrame);

            colorPanel.Children.Add(new TextBlock { Text = "Leaf Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorLeaf = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorLeaf : 7);
            cbColorLeaf.SelectionChanged += (s, e) => { if (cbColorLeaf.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorLeaf = (int)cbColorLeaf.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorLeaf);

            colorPanel.Children.Add(new TextBlock { Text = "Hardware Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorHardware = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorHardware : 1);
            cbColorHardware.SelectionChanged += (s, e) => { if (cbColorHardware.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorHardware = (int)cbColorHardware.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorHardware);

            colorPanel.Children.Add(new TextBlock { Text = "Glass Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorGlass = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorGlass : 4);
            cbColorGlass.SelectionChanged += (s, e) => { if (cbColorGlass.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorGlass = (int)cbColorGlass.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorGlass);

            colorPanel.Children.Add(new TextBlock { Text = "Ground Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorGround = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorGround : 3);
            cbColorGround.SelectionChanged += (s, e) => { if (cbColorGround.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorGround = (int)cbColorGround.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorGround);

            colorPanel.Children.Add(new TextBlock { Text = "Wall Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorWall = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorWall : 3);
            cbColorWall.SelectionChanged += (s, e) => { if (cbColorWall.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorWall = (int)cbColorWall.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorWall);

            colorPanel.Children.Add(new TextBlock { Text = "Dimension Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorDimension = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorDimension : 2);
            cbColorDimension.SelectionChanged += (s, e) => { if (cbColorDimension.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorDimension = (int)cbColorDimension.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorDimension);

            colorPanel.Children.Add(new TextBlock { Text = "Text Color", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
            cbColorText = CreateColorComboBox(companyProfile != null ? companyProfile.ShopDrawingColorText : 7);
            cbColorText.SelectionChanged += (s, e) => { if (cbColorText.SelectedValue != null && companyProfile != null) { companyProfile.ShopDrawingColorText = (int)cbColorText.SelectedValue; SaveCompanyProfile(); } };
            colorPanel.Children.Add(cbColorText);

            colorCard.Content = colorPanel;
            leftPanel.Children.Add(colorCard);

            // The auto vertical scrollbar lets the three cards grow past the window height; the
            // scroll viewer, not the panel, is what sits in column 0.
            var leftScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            leftScroll.Content = leftPanel;
            Grid.SetColumn(leftScroll, 0);
            mainGrid.Children.Add(leftScroll);

            // --- Right Side: Added Shop Drawings Table ---
            var rightGrid = new Grid();
            // The star row gives the table all spare height. The Auto row keeps the generate
            // button at its 44-pixel height plus the 10-pixel top margin of its panel.
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var itemsCard = CreateCard("Added Shop Drawings");
            var itemsPanelContainer = new DockPanel();

            // Applied through ColumnHeaderStyle, so the dark header look reaches every column,
            // including the template column.
            var headerStyleSd = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyleSd.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(31, 31, 46))));
            headerStyleSd.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Brushes.White));
            headerStyleSd.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            headerStyleSd.Setters.Add(new Setter(System.Windows.Controls.Control.PaddingProperty, new Thickness(8, 6, 8, 6)));

            // Columns are defined by hand and the new-row placeholder is turned off, so entries
            // come only from shopDrawingItems and cannot be typed into the grid.
            gridShopDrawingItems = new DataGrid
            {
                AutoGenerateColumns = false,
                Background = new SolidColorBrush(Color.FromRgb(21, 21, 32)),
                RowBackground = new SolidColorBrush(Color.FromRgb(24, 24, 37)),
                AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(30, 30, 43)),
                Foreground = Brushes.White,
                CanUserAddRows = false,
                RowHeaderWidth = 0,
                ColumnHeaderHeight = 32,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                ColumnHeaderStyle = headerStyleSd
            };

            // Every text column is read-only and bound by property name, so the item type must
            // expose ItemNo, Description, Qnty, Width and Height. A name that does not match shows
            // an empty cell rather than throwing.
            gridShopDrawingItems.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new System.Windows.Data.Binding("ItemNo"), IsReadOnly = true, Width = 35 });
            gridShopDrawingItems.Columns.Add(new DataGridTextColumn { Header = "Drawing Description", Binding = new System.Windows.Data.Binding("Description"), IsReadOnly = true, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            gridShopDrawingItems.Columns.Add(new DataGridTextColumn { Header = "Qnty", Binding = new System.Windows.Data.Binding("Qnty"), IsReadOnly = true, Width = 60 });
            gridShopDrawingItems.Columns.Add(new DataGridTextColumn { Header = "Width (mm)", Binding = new System.Windows.Data.Binding("Width"), IsReadOnly = true, Width = 100 });
            gridShopDrawingItems.Columns.Add(new DataGridTextColumn { Header = "Height (mm)", Binding = new System.Windows.Data.Binding("Height"), IsReadOnly = true, Width = 100 });

            // The button is built through FrameworkElementFactory, so the template creates a
            // separate delete button in each row.
            var deleteColSd = new DataGridTemplateColumn { Header = "Action", Width = 70 };
            var delFactorySd = new FrameworkElementFactory(typeof(Button));
            delFactorySd.SetValue(ContentControl.ContentProperty, "✕");
            delFactorySd.SetValue(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(127, 29, 29)));
            delFactorySd.SetValue(Control.ForegroundProperty, Brushes.White);
            delFactorySd.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            delFactorySd.SetValue(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand);
            // Height and width are given as double literals because a factory value must match the
            // property's type exactly; an int here would be rejected.
            delFactorySd.SetValue(FrameworkElement.HeightProperty, 22.0);
            delFactorySd.SetValue(FrameworkElement.WidthProperty, 40.0);
            // One handler on the factory serves every row's button and works out which row was
            // clicked from the sender.
            delFactorySd.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((rs, re) =>
            {
                // A row button's DataContext is that row's item. Only when the sender gives no
                // DataContext does the code fall back to the grid's selected item, and anything
                // that is not a ShopDrawingItem is ignored.
                if (((rs as FrameworkElement)?.DataContext ?? gridShopDrawingItems.SelectedItem) is ShopDrawingItem item)
                {
                    shopDrawingItems.Remove(item);
                    // Renumbers every remaining item from "1" in list order. For example, deleting
                    // the second of three items turns the numbers "1" and "3" into "1" and "2".
                    // ItemNo is assigned text, so the numbers are stored as strings.
                    for (int j = 0; j < shopDrawingItems.Count; j++) shopDrawingItems[j].ItemNo = (j + 1).ToString();
                    // Refresh makes the grid re-read every row, so the new numbers show even
                    // though they were changed on existing items rather than by adding or removing
                    // items.
                    gridShopDrawingItems.Items.Refresh();
                    // Called after the removal and renumbering, so it runs against the shorter
                    // list.
                    UpdateNavBadges();
                }
            }));
            deleteColSd.CellTemplate = new DataTemplate { VisualTree = delFactorySd };
            gridShopDrawingItems.Columns.Add(deleteColSd);

            // The grid shows the shopDrawingItems collection itself, so the removal above changes
            // the same list that the rest of the window works with.
            gridShopDrawingItems.ItemsSource = shopDrawingItems;
            itemsPanelContainer.Children.Add(gridShopDrawingItems);
            itemsCard.Content = itemsPanelContainer;
            Grid.SetRow(itemsCard, 0);
            rightGrid.Children.Add(itemsCard);

            // Generate Action Panel
            var actionPanel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            var btnGenerateAll = new Button
            {
                Content = "📗  Generate Shop Drawing Package",
                Height = 44,
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // GenerateConsolidatedShopDrawings is called with no arguments, so whatever it needs
            // must come from class state, such as the fields and list set up here, not from this
            // method's locals.
            btnGenerateAll.Click += (s, e) => GenerateConsolidatedShopDrawings();
            // Hover swaps in a lighter brush and the leave handler restores the original. That
            // original colour is written both in the initializer and in the leave handler, so
            // changing the button colour means editing both.
            btnGenerateAll.MouseEnter += (s, e) => btnGenerateAll.Background = new SolidColorBrush(Color.FromRgb(99, 90, 255));
            btnGenerateAll.MouseLeave += (s, e) => btnGenerateAll.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229));
            actionPanel.Children.Add(btnGenerateAll);

            Grid.SetRow(actionPanel, 1);
            rightGrid.Children.Add(actionPanel);

            // Column 2 is the star column; column 1 stays empty as the gap.
            Grid.SetColumn(rightGrid, 2);
            mainGrid.Children.Add(rightGrid);

            // None of these controls is shown until the caller places the returned grid in the
            // window.
            return mainGrid;
        }
    }
}
