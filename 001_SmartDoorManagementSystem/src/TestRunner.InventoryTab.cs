/*
 * Builds the whole inventory tab as one scrolling page: a header, then five stacked sections for
 * metal sheets, hardware, glass, infill and other materials. Each section is a toolbar above a
 * DataGrid that is bound to a list on db. The Add and Delete buttons change those lists directly
 * and then call the matching Resequence method, and Save calls that method before SaveDatabase.
 * The hardware section adds two things: a mouse handler that opens its Category, Type, Brand and
 * Model combo cells with one click, and a popup with four cascading filter combos that rebuild
 * each other's options and then rebind the grid. The five DataGrids are stored in class fields so
 * that handlers running after this method returns can read their selections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Windows.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Returns the finished tab as a ScrollViewer. db must already be set when this runs,
        /// because every grid binds to its lists during the build and db.MaterialPrices is read
        /// without a null check. Each call creates new controls and reassigns gridMaterials,
        /// gridHardware, gridGlass, gridInfill and gridOtherMaterials, so those fields always refer
        /// to the grids from the most recent call.
        /// </summary>
        private UIElement CreateInventoryTabContent()
        {
            // The vertical bar appears only when the content is taller than the viewport, and the
            // fixed-height sections below make sure that it usually is.
            ScrollViewer mainScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(5)
            };

            Grid inventoryGrid = new Grid
            {
                Margin = new Thickness(10)
            };
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // Header
            // The section rows use fixed pixel heights instead of star sizing, because star rows
            // inside a ScrollViewer would have no height to share. The five sections total 280 +
            // 280 + 220 + 220 + 220 = 1220 pixels plus the header, and each DataGrid scrolls
            // inside its own box.
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(280) }); // 1. Metal Sheets
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(280) }); // 2. Hardware
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(220) }); // 3. Glass Panel
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(220) }); // 4. Infill Materials
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(220) }); // 5. Other Material
            inventoryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // Break


            // Header panel
            StackPanel headerPanel = new StackPanel
            {
                Margin = new Thickness(0, 0, 0, 15)
            };
            headerPanel.Children.Add(new TextBlock
            {
                Text = "MASTER DATABASE CONFIGURATION",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(99, 102, 241))
            });
            headerPanel.Children.Add(new TextBlock
            {
                Text = "Manually Manage Offline Prices & Catalog",
                FontSize = 22,
                FontWeight = FontWeights.Black,
                Margin = new Thickness(0, 4, 0, 0),
                Foreground = Brushes.White
            });
            // Row 0 holds the header; rows 1 to 5 receive the five section borders in the order
            // they are built below.
            Grid.SetRow(headerPanel, 0);
            inventoryGrid.Children.Add(headerPanel);

            // One Style instance is shared by all five DataGrids, so a setter added or changed
            // here restyles the column headers of every table at once.
            Style halfTabHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            halfTabHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(31, 31, 46))));
            halfTabHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, Brushes.White));
            halfTabHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            halfTabHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.PaddingProperty, new Thickness(8, 6, 8, 6)));

            // 1. Metal Sheet Inventory (Row 1)
            Grid metalGrid = new Grid();
            // Every section uses this two-row layout: an Auto row sized to the toolbar, and a star
            // row that gives the DataGrid the rest of the section's fixed height.
            metalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            metalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel metalToolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button btnMetalAdd = new Button
            {
                Content = "➕ Add Row",
                Width = 90,
                Height = 25,
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // The object initializer runs before Add, so Count is still the old size. With four
            // rows the new Id is "MAT-05". "D2" only pads to a minimum of two digits, so the
            // hundredth row becomes "MAT-100". The new row always starts as a GI DX51D plate, 1.2
            // thick, 2440 by 1220, at 2.5 per kg. ResequenceMaterialIds follows, just as it does
            // after a delete and before a save.
            btnMetalAdd.Click += (s, e) => {
                db.MaterialPrices.Add(new MaterialRow
                {
                    Id = "MAT-" + (db.MaterialPrices.Count + 1).ToString("D2"),
                    Name = "New Steel Plate",
                    MaterialType = "GI",
                    MaterialGrade = "DX51D",
                    Thickness = 1.2,
                    SheetLength = 2440,
                    SheetWidth = 1220,
                    PerKgRate = 2.5
                });
                ResequenceMaterialIds();
            };

            Button btnMetalDelete = new Button
            {
                Content = "🗑️  Delete",
                Width = 110,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // gridMaterials is read when the button is clicked, not when this lambda is created,
            // so it already holds the DataGrid assigned further down. If no row is selected,
            // nothing is removed. If several rows are selected, only SelectedItem, which is a
            // single row, is removed.
            btnMetalDelete.Click += (s, e) => {
                if (gridMaterials.SelectedItem is MaterialRow selected)
                {
                    db.MaterialPrices.Remove(selected);
                    ResequenceMaterialIds();
                }
            };

            Button btnMetalSave = new Button
            {
                Content = "💾 Save",
                Width = 80,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0)
            };
            // ResequenceMaterialIds runs before SaveDatabase so that whatever it changes is
            // included in what gets written. The confirmation appears only after SaveDatabase
            // returns; if SaveDatabase throws, the message is skipped.
            btnMetalSave.Click += (s, e) => {
                ResequenceMaterialIds();
                SaveDatabase();
                MessageBox.Show("Metal Sheet Inventory saved successfully to disk!", "Inventory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            };

            metalToolbar.Children.Add(btnMetalAdd);
            metalToolbar.Children.Add(btnMetalDelete);
            metalToolbar.Children.Add(btnMetalSave);
            Grid.SetRow(metalToolbar, 0);
            metalGrid.Children.Add(metalToolbar);

            // CanUserAddRows is false on all five tables, so new rows come only from the Add
            // buttons and always start from their preset values. RowHeaderWidth 0 hides the
            // row-selector strip on the left.
            gridMaterials = new DataGrid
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
                ColumnHeaderStyle = halfTabHeaderStyle
            };
            // The ID column is read-only, so in this method Ids are written only by the add
            // handler and the resequence calls.
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "ID", Binding = new Binding("Id"), IsReadOnly = true, Width = 60 });
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Name"), Width = 150 });

            // The combo column offers a fixed array, so Material Type can only be set to MS, GI or
            // SS from the grid. The chosen string is written straight into MaterialType through
            // SelectedValueBinding.
            DataGridComboBoxColumn metalTypeCol = new DataGridComboBoxColumn
            {
                Header = "Material Type",
                SelectedValueBinding = new Binding("MaterialType"),
                ItemsSource = new[] { "MS", "GI", "SS" },
                Width = 100
            };
            gridMaterials.Columns.Add(metalTypeCol);

            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Material Grade", Binding = new Binding("MaterialGrade"), Width = 100 });
            // These numeric columns are typed as text and converted by the binding to the property
            // types. Text that cannot be converted puts the cell into a validation error and
            // leaves the row's value unchanged.
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Thickness (mm)", Binding = new Binding("Thickness"), Width = 100 });
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Sheet Length (mm)", Binding = new Binding("SheetLength"), Width = 110 });
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Sheet Width (mm)", Binding = new Binding("SheetWidth"), Width = 110 });
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Per Kg Rate (₹)", Binding = new Binding("PerKgRate"), Width = 100 });
            gridMaterials.Columns.Add(new DataGridTextColumn { Header = "Density (kg/m³)", Binding = new Binding("Density"), Width = 110 });

            // The grid binds to db.MaterialPrices itself and not to a copy, so the add and delete
            // handlers work on the same list this grid displays.
            gridMaterials.ItemsSource = db.MaterialPrices;
            Grid.SetRow(gridMaterials, 1);
            metalGrid.Children.Add(gridMaterials);

            // CreateDatabaseSection receives the title and the inner grid and returns the Border
            // that is placed in row 1 of the page.
            Border metalSection = CreateDatabaseSection("⚙ Metal Sheet Inventory", metalGrid);
            Grid.SetRow(metalSection, 1);
            inventoryGrid.Children.Add(metalSection);


            // 2. Hardware Accessories Catalog (Row 2)
            Grid hardwareMainGrid = new Grid();
            hardwareMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            hardwareMainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel hardwareToolbarPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            // This is declared as null here and given its body only after the option-rebuild and
            // filter lambdas exist, because its body just calls those two in order.
            refreshHwCatalogFilters = null;

            // This button toggles the filter popup and also serves as the popup's placement
            // target, so the flyout opens directly beneath it.
            Button btnHwCatalogFilter = new Button
            {
                Content = "🔍 Filter ▾",
                Width = 90,
                Height = 25,
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(70, 70, 85)),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            Button btnHardwareAdd = new Button
            {
                Content = "➕ Add Row",
                Width = 90,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            btnHardwareAdd.Click += BtnHardwareAdd_Click;

            Button btnHardwareDelete = new Button
            {
                Content = "🗑️  Delete",
                Width = 110,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            btnHardwareDelete.Click += BtnHardwareDelete_Click;

            Button btnHardwareSave = new Button
            {
                Content = "💾 Save",
                Width = 80,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0)
            };
            // This follows the same order as the metal save: resequence the hardware Ids, write
            // through SaveDatabase, then confirm.
            btnHardwareSave.Click += (s, e) => {
                ResequenceHardwareIds();
                SaveDatabase();
                MessageBox.Show("Hardware Catalog saved successfully to disk!", "Inventory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            };

            hardwareToolbarPanel.Children.Add(btnHwCatalogFilter);
            hardwareToolbarPanel.Children.Add(btnHardwareAdd);
            hardwareToolbarPanel.Children.Add(btnHardwareDelete);
            hardwareToolbarPanel.Children.Add(btnHardwareSave);
            Grid.SetRow(hardwareToolbarPanel, 0);
            hardwareMainGrid.Children.Add(hardwareToolbarPanel);

            // Apart from its columns and extra handlers, this grid is set up like the other four,
            // sharing the same colours and the shared header style.
            gridHardware = new DataGrid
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
                ColumnHeaderStyle = halfTabHeaderStyle
            };
            gridHardware.Columns.Add(new DataGridTextColumn { Header = "ID", Binding = new Binding("Id"), IsReadOnly = true, Width = 60 });

            // Category column (Template)
            DataGridTemplateColumn hwCategoryCol = new DataGridTemplateColumn { Header = "Category", Width = 150 };

            // Category, Type, Brand and Model are template columns. A plain TextBlock displays the
            // value, and a separate editing template holds the combo, so a combo exists only while
            // its cell is in edit mode.
            DataTemplate catViewTemplate = new DataTemplate();
            FrameworkElementFactory catViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            catViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Category"));
            catViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            catViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            catViewTemplate.VisualTree = catViewTextFactory;
            hwCategoryCol.CellTemplate = catViewTemplate;

            DataTemplate catEditTemplate = new DataTemplate();
            FrameworkElementFactory catEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            // Category choices come from a fixed list of seven. No SelectedValuePath is set, so
            // SelectedValue is the chosen string itself, and that string is what the binding
            // stores in Category.
            catEditComboFactory.SetValue(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new[] { "Hinges", "Handle", "Lock", "Bolt Hardware", "Door Closer", "Protection Hardware", "Fastener" });
            // TwoWay binding with the PropertyChanged trigger writes the choice into the row as
            // soon as it is picked, without waiting for the cell edit to commit.
            catEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Category") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // With IsEditable false, only values from the list can be chosen; the user cannot type
            // a new category.
            catEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            catEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            catEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            catEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            catEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);
            // The handler is attached through the factory, so every combo the template creates
            // gets it, one combo per cell edit.
            catEditComboFactory.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new System.Windows.Controls.SelectionChangedEventHandler(HardwareCategoryComboBox_SelectionChanged));
            catEditTemplate.VisualTree = catEditComboFactory;
            hwCategoryCol.CellEditingTemplate = catEditTemplate;

            gridHardware.Columns.Add(hwCategoryCol);

            // Type column (DataGridTemplateColumn with dynamic dropdown and integrated "+" add button)
            DataGridTemplateColumn dataGridTemplateColumn2 = new DataGridTemplateColumn { Header = "Type", Width = 160 };

            DataTemplate tempHwTypeViewTemplate = new DataTemplate();
            FrameworkElementFactory tempHwTypeViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            tempHwTypeViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Type"));
            tempHwTypeViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            tempHwTypeViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            tempHwTypeViewTemplate.VisualTree = tempHwTypeViewTextFactory;
            dataGridTemplateColumn2.CellTemplate = tempHwTypeViewTemplate;

            // The editing cell is a DockPanel with LastChildFill set. The "+" button is appended
            // first and docked right, and the combo, as the last child, fills the remaining width.
            // The order of the two appends matters, because only the last child is stretched.
            DataTemplate tempHwTypeEditTemplate = new DataTemplate();
            FrameworkElementFactory tempHwTypeEditDockPanelFactory = new FrameworkElementFactory(typeof(DockPanel));
            tempHwTypeEditDockPanelFactory.SetValue(DockPanel.LastChildFillProperty, true);

            FrameworkElementFactory tempBtnDynTypeFactory = new FrameworkElementFactory(typeof(Button));
            tempBtnDynTypeFactory.SetValue(ContentControl.ContentProperty, "+");
            // Width and Height are passed as 22.0 because FrameworkElementFactory.SetValue checks
            // the value's type against the double property; a plain int would be rejected as an
            // invalid value.
            tempBtnDynTypeFactory.SetValue(FrameworkElement.WidthProperty, 22.0);
            tempBtnDynTypeFactory.SetValue(FrameworkElement.HeightProperty, 22.0);
            tempBtnDynTypeFactory.SetValue(Control.PaddingProperty, new Thickness(0));
            tempBtnDynTypeFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            tempBtnDynTypeFactory.SetValue(DockPanel.DockProperty, Dock.Right);
            tempBtnDynTypeFactory.SetValue(ToolTipProperty, "Add custom hardware type");
            // Clicks on "+" go to BtnAddTypeGrid_Click. The grid's mouse preview handler below
            // returns early for anything inside a Button, so this Click is not consumed by the
            // begin-edit logic.
            tempBtnDynTypeFactory.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(BtnAddTypeGrid_Click));
            tempHwTypeEditDockPanelFactory.AppendChild(tempBtnDynTypeFactory);

            FrameworkElementFactory tempHwTypeEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            // Unlike the Category combo, this combo receives no ItemsSource from the template; it
            // only carries the TwoWay binding to Type.
            tempHwTypeEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Type") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            tempHwTypeEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            tempHwTypeEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            tempHwTypeEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            tempHwTypeEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            tempHwTypeEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);

            tempHwTypeEditDockPanelFactory.AppendChild(tempHwTypeEditComboFactory);
            tempHwTypeEditTemplate.VisualTree = tempHwTypeEditDockPanelFactory;
            dataGridTemplateColumn2.CellEditingTemplate = tempHwTypeEditTemplate;

            gridHardware.Columns.Add(dataGridTemplateColumn2);

            // Brand column (DataGridTemplateColumn with integrated "+" add button)
            DataGridTemplateColumn brandCol = new DataGridTemplateColumn { Header = "Brand", Width = 150 };

            DataTemplate brandViewTemplate = new DataTemplate();
            FrameworkElementFactory brandViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            brandViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Brand"));
            brandViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            brandViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            brandViewTemplate.VisualTree = brandViewTextFactory;
            brandCol.CellTemplate = brandViewTemplate;

            DataTemplate brandEditTemplate = new DataTemplate();
            // This uses the same DockPanel layout as Type, with the "+" appended first and docked
            // right so that the combo fills the rest. This "+" runs BtnAddBrandGrid_Click and has
            // no tooltip.
            FrameworkElementFactory brandEditDockPanelFactory = new FrameworkElementFactory(typeof(DockPanel));
            brandEditDockPanelFactory.SetValue(DockPanel.LastChildFillProperty, true);

            FrameworkElementFactory btnDynBrandFactory = new FrameworkElementFactory(typeof(Button));
            btnDynBrandFactory.SetValue(ContentControl.ContentProperty, "+");
            btnDynBrandFactory.SetValue(FrameworkElement.WidthProperty, 22.0);
            btnDynBrandFactory.SetValue(FrameworkElement.HeightProperty, 22.0);
            btnDynBrandFactory.SetValue(Control.PaddingProperty, new Thickness(0));
            btnDynBrandFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            btnDynBrandFactory.SetValue(DockPanel.DockProperty, Dock.Right);
            btnDynBrandFactory.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(BtnAddBrandGrid_Click));
            brandEditDockPanelFactory.AppendChild(btnDynBrandFactory);

            FrameworkElementFactory brandEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            brandEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Brand") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            brandEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            brandEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            brandEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            brandEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            brandEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);
            // Brand edits also go to HardwareBrandComboBox_SelectionChanged. Of the three combos
            // with "+" buttons, only this one has a SelectionChanged handler.
            brandEditComboFactory.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new System.Windows.Controls.SelectionChangedEventHandler(HardwareBrandComboBox_SelectionChanged));

            brandEditDockPanelFactory.AppendChild(brandEditComboFactory);
            brandEditTemplate.VisualTree = brandEditDockPanelFactory;
            brandCol.CellEditingTemplate = brandEditTemplate;

            gridHardware.Columns.Add(brandCol);

            // Model column (DataGridTemplateColumn with integrated "+" add button)
            DataGridTemplateColumn modelCol = new DataGridTemplateColumn { Header = "Model", Width = 180 };

            DataTemplate modelViewTemplate = new DataTemplate();
            FrameworkElementFactory modelViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            modelViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Model"));
            modelViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            modelViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            modelViewTemplate.VisualTree = modelViewTextFactory;
            modelCol.CellTemplate = modelViewTemplate;

            DataTemplate modelEditTemplate = new DataTemplate();
            // This repeats the Brand layout with BtnAddModelGrid_Click on its "+". The Model combo
            // gets neither items nor a SelectionChanged handler from the template.
            FrameworkElementFactory modelEditDockPanelFactory = new FrameworkElementFactory(typeof(DockPanel));
            modelEditDockPanelFactory.SetValue(DockPanel.LastChildFillProperty, true);

            FrameworkElementFactory btnDynModelFactory = new FrameworkElementFactory(typeof(Button));
            btnDynModelFactory.SetValue(ContentControl.ContentProperty, "+");
            btnDynModelFactory.SetValue(FrameworkElement.WidthProperty, 22.0);
            btnDynModelFactory.SetValue(FrameworkElement.HeightProperty, 22.0);
            btnDynModelFactory.SetValue(Control.PaddingProperty, new Thickness(0));
            btnDynModelFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            btnDynModelFactory.SetValue(DockPanel.DockProperty, Dock.Right);
            btnDynModelFactory.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(BtnAddModelGrid_Click));
            modelEditDockPanelFactory.AppendChild(btnDynModelFactory);

            FrameworkElementFactory modelEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            modelEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Model") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            modelEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            modelEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            modelEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            modelEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            modelEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);
            modelEditDockPanelFactory.AppendChild(modelEditComboFactory);
            modelEditTemplate.VisualTree = modelEditDockPanelFactory;
            modelCol.CellEditingTemplate = modelEditTemplate;

            gridHardware.Columns.Add(modelCol);
            // Finish and the two price columns are plain editable text columns. Unit Cost is
            // read-only, so it cannot be typed into from the grid.
            gridHardware.Columns.Add(new DataGridTextColumn { Header = "Finish", Binding = new Binding("Finish"), Width = 80 });
            gridHardware.Columns.Add(new DataGridTextColumn { Header = "Store Charge (₹)", Binding = new Binding("StoreCharge"), Width = 110 });
            gridHardware.Columns.Add(new DataGridTextColumn { Header = "Purchase Price (₹)", Binding = new Binding("PurchasePrice"), Width = 120 });
            gridHardware.Columns.Add(new DataGridTextColumn { Header = "Unit Cost (₹)", Binding = new Binding("UnitCost"), IsReadOnly = true, Width = 100 });

            // This first binding to db.HardwareItems does not last. The filter run at the end of
            // the hardware setup replaces ItemsSource with a filtered list.
            gridHardware.ItemsSource = db.HardwareItems;

            // GridHardware_PreparingCellForEdit runs each time a hardware cell enters edit mode,
            // once that cell's editing element has been created.
            gridHardware.PreparingCellForEdit += GridHardware_PreparingCellForEdit;

            // This handler makes the four combo columns editable with one click. The first click
            // on a cell starts editing and focuses its combo, and a click on a cell that is
            // already editing opens the drop-down. Because it runs in the preview phase, it acts
            // before the DataGrid's own click handling, which normally needs a second click on the
            // current cell to begin an edit.
            gridHardware.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                DependencyObject source = e.OriginalSource as DependencyObject;
                // OriginalSource is the deepest element hit. If it is not a DependencyObject,
                // there is no visual tree to walk up, so the click is left alone.
                if (source == null) return;

                // Do not intercept clicks on buttons (like our Add buttons) or scrollbars
                if (FindVisualParent<System.Windows.Controls.Button>(source) != null) return;
                // Clicks on scrollbars keep their normal behaviour, and so do clicks inside any
                // Button, checked just above, which includes the "+" buttons in editing cells that
                // must reach their own Click handlers.
                if (FindVisualParent<System.Windows.Controls.Primitives.ScrollBar>(source) != null) return;

                // Ignore clicks on headers
                if (FindVisualParent<System.Windows.Controls.Primitives.DataGridColumnHeader>(source) != null) return;

                // The cell is found by walking up from the hit element. Clicks on headers were
                // already let through just above.
                System.Windows.Controls.DataGridCell cell = FindVisualParent<System.Windows.Controls.DataGridCell>(source);
                // A click outside any cell, or on a read-only cell such as ID or Unit Cost, is
                // left to the DataGrid.
                if (cell == null || cell.IsReadOnly) return;

                // Get column header
                string colHeader = (cell.Column != null && cell.Column.Header != null) ? cell.Column.Header.ToString() : "";
                // Columns are recognised by their header text, so renaming one of these four
                // headers removes it from one-click editing without any error. Clicks on every
                // other column fall through to normal DataGrid behaviour.
                bool ok = (colHeader == "Category" || colHeader == "Type" || colHeader == "Brand" || colHeader == "Model");
                if (ok)
                {
                    if (!cell.IsEditing)
                    {
                        // Select table row
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null)
                        {
                            // This handler marks the click as handled further down, so the
                            // DataGrid does not perform its own click selection. The row is
                            // therefore selected here by hand, so that SelectedItem matches the
                            // row being edited.
                            gridHardware.SelectedItem = row.Item;
                            row.IsSelected = true;
                        }

                        // Single click on combobox inside cell - open instantly with no double-click required
                        cell.Focus();
                        // BeginEdit edits the DataGrid's CurrentCell, so CurrentCell must point at
                        // the clicked cell before BeginEdit is called. Otherwise, whichever cell
                        // was current before would enter edit mode.
                        gridHardware.CurrentCell = new DataGridCellInfo(cell);
                        gridHardware.BeginEdit();

                        // Immediately focus the combo box to make its cell selectable in one click
                        System.Windows.Controls.ComboBox cb = FindVisualChild<System.Windows.Controls.ComboBox>(cell);
                        // The editing template may not have been generated yet at this moment. In
                        // that case no combo is found and this first focus attempt does nothing.
                        if (cb != null)
                        {
                            cb.Focus();
                        }

                        // Post a dispatcher callback to ensure the combo box receives keyboard focus instantly
                        gridHardware.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // This runs later from a callback queued at Input priority. Layout
                            // work has higher priority and runs first, so by now the editing
                            // DockPanel and its combo exist and can take focus. Whichever attempt
                            // finds the combo gives it focus.
                            System.Windows.Controls.ComboBox cb2 = FindVisualChild<System.Windows.Controls.ComboBox>(cell);
                            if (cb2 != null)
                            {
                                cb2.Focus();
                            }
                        }), System.Windows.Threading.DispatcherPriority.Input);

                        // Marking the click as handled stops the DataGrid and the cell from also
                        // processing this same click after the edit has been started here.
                        e.Handled = true;
                    }
                    else
                    {
                        // Check if cell is in edit mode and contains ComboBox - open dropdown instantly
                        System.Windows.Controls.ComboBox cb = FindVisualChild<System.Windows.Controls.ComboBox>(cell);
                        // When the cell is already editing, a click opens a closed drop-down. If
                        // the drop-down is already open, the click is not handled and reaches the
                        // combo normally, so a list item can be picked.
                        if (cb != null && !cb.IsDropDownOpen)
                        {
                            cb.Focus();
                            cb.IsDropDownOpen = true;
                            e.Handled = true;
                        }
                    }
                }
            };

            Grid.SetRow(gridHardware, 1);
            // The grid takes the star row beneath the toolbar, filling the section's remaining
            // height.
            hardwareMainGrid.Children.Add(gridHardware);

            // Hardware filter flyout
            Popup hwFilterPopup = new Popup
            {
                PlacementTarget = btnHwCatalogFilter,
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                AllowsTransparency = true,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade
            };
            dockHwFilterPopup = hwFilterPopup;

            // The rounded corners and drop shadow on this border render without a square backdrop
            // only because the popup has AllowsTransparency set. The popup's Fade animation also
            // plays only when that setting is on. The fixed width of 230 keeps all four combos the
            // same width whatever their contents.
            Border filterBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(24, 24, 36)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 10, 12, 10),
                Width = 230,
                Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 14, ShadowDepth = 4, Opacity = 0.6 }
            };

            StackPanel filterStack = new StackPanel();

            // The close button is added and docked right before the title, so the title, as the
            // last child, takes the remaining width.
            DockPanel titleDock = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            Button btnCloseFilter = new Button
            {
                Content = "✕",
                Width = 20,
                Height = 20,
                Background = Brushes.Transparent,
                Foreground = Brushes.LightGray,
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(btnCloseFilter, Dock.Right);
            titleDock.Children.Add(btnCloseFilter);
            TextBlock popupTitle = new TextBlock
            {
                Text = "🔍 Filter Hardware",
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromRgb(165, 180, 252)),
                VerticalAlignment = VerticalAlignment.Center
            };
            titleDock.Children.Add(popupTitle);
            filterStack.Children.Add(titleDock);

            Border popupSep = new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(45, 45, 65)), Margin = new Thickness(0, 0, 0, 8) };
            filterStack.Children.Add(popupSep);

            // The four combos are created before the filter lambdas so those lambdas can capture
            // them. Their items are filled only by updateHwCatalogFilterOptions, never by hand.
            ComboBox cbCatFilter = new ComboBox { Height = 24 };
            ComboBox cbTypeFilter = new ComboBox { Height = 24 };
            ComboBox cbBrandFilter = new ComboBox { Height = 24 };
            ComboBox cbModelFilter = new ComboBox { Height = 24 };

            // This local helper stacks a small caption above a combo. Each call builds a new
            // panel, so each combo sits in exactly one parent.
            StackPanel CreateLabeledCombo(string title, ComboBox combo)
            {
                StackPanel sp = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
                sp.Children.Add(new TextBlock { Text = title, Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
                sp.Children.Add(combo);
                return sp;
            }

            filterStack.Children.Add(CreateLabeledCombo("Category:", cbCatFilter));
            filterStack.Children.Add(CreateLabeledCombo("Type:", cbTypeFilter));
            filterStack.Children.Add(CreateLabeledCombo("Brand:", cbBrandFilter));
            filterStack.Children.Add(CreateLabeledCombo("Model:", cbModelFilter));

            // The "Total" text is replaced by "Showing x of y items" as soon as
            // applyHwCatalogFilter runs, which happens once at the end of the setup. The "Total"
            // text only remains when db.HardwareItems is null, because the filter then returns
            // before touching the label.
            TextBlock lblHwCatalogFilterCount = new TextBlock
            {
                Text = "Total " + (db.HardwareItems != null ? db.HardwareItems.Count : 0) + " items",
                FontSize = 10,
                Foreground = Brushes.LightGray,
                Margin = new Thickness(0, 2, 0, 8),
                TextWrapping = TextWrapping.Wrap
            };
            filterStack.Children.Add(lblHwCatalogFilterCount);

            // Two equal star columns split the row evenly between Reset and Done.
            Grid btnPopupGrid = new Grid();
            btnPopupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            btnPopupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Button btnPopupReset = new Button
            {
                Content = "↺ Reset",
                Height = 24,
                Margin = new Thickness(0, 0, 3, 0),
                Background = new SolidColorBrush(Color.FromRgb(45, 45, 60)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 10.5
            };
            Grid.SetColumn(btnPopupReset, 0);
            btnPopupGrid.Children.Add(btnPopupReset);

            Button btnPopupDone = new Button
            {
                Content = "Done",
                Height = 24,
                Margin = new Thickness(3, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 10.5
            };
            Grid.SetColumn(btnPopupDone, 1);
            btnPopupGrid.Children.Add(btnPopupDone);

            filterStack.Children.Add(btnPopupGrid);

            filterBorder.Child = filterStack;
            hwFilterPopup.Child = filterBorder;
            // Adding the Popup to hardwareMainGrid places it in the element tree. It takes no
            // layout space there, because its content appears in its own popup window anchored to
            // the Filter button.
            hardwareMainGrid.Children.Add(hwFilterPopup);

            // This guard flag is shared by the option rebuild, the four SelectionChanged handlers
            // and Reset. Replacing a combo's ItemsSource or SelectedItem raises SelectionChanged,
            // and while the flag is true those handlers do nothing, so one rebuild does not set
            // off more rebuilds. If an exception were thrown between setting and clearing the
            // flag, it would stay true and the filter combos would stop reacting.
            bool isUpdatingHwCatalogFilters = false;

            // Rebuilds the four option lists in cascade order. At each level, the current choice
            // is kept if it is still among the new options; otherwise the combo falls back to its
            // "All ..." entry. The choice then narrows the rows passed to the next level. Example:
            // there are rows for Hinges and Lock, Category is Hinges and Type is "Butt". Switching
            // Category to Lock rebuilds Type from the Lock rows only; "Butt" is missing there, so
            // Type falls back to "All Types" and Brand is built from every Lock row.
            Action updateHwCatalogFilterOptions = () =>
            {
                isUpdatingHwCatalogFilters = true;

                // A null HardwareItems list is treated as empty, so every combo still receives its
                // "All ..." entry.
                IEnumerable<HardwareRow> items = db.HardwareItems ?? Enumerable.Empty<HardwareRow>();

                // A combo with no selection yet, as on the first run, counts as having its "All
                // ..." choice.
                string curCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                // Values pass through NormalizeHwField before Distinct, so rows whose raw fields
                // normalize to the same text produce one option. The filter compares that same
                // normalized form. OrderBy uses the default string comparison, and the "All ..."
                // entry is inserted at index 0 after sorting so it always comes first.
                var catOpts = items.Select(i => NormalizeHwField(i.Category)).Distinct().OrderBy(c => c).ToList();
                catOpts.Insert(0, "All Categories");
                // ItemsSource is cleared before the new list is set, and the previous choice is
                // then restored by value. Strings compare by content, so an equal string in the
                // new list is reselected even though it is a different instance.
                cbCatFilter.ItemsSource = null;
                cbCatFilter.ItemsSource = catOpts;
                cbCatFilter.SelectedItem = catOpts.Contains(curCat) ? curCat : "All Categories";

                string selCat = cbCatFilter.SelectedItem as string;
                // The Type scope is every row when the Category choice is "All Categories" or
                // empty; otherwise it is only the rows whose normalized Category equals the
                // choice. The scopes are deferred LINQ queries that are evaluated when the next
                // level calls ToList.
                bool catFilterActive = !string.IsNullOrEmpty(selCat) && selCat != "All Categories";
                IEnumerable<HardwareRow> typeScope = catFilterActive
                    ? items.Where(i => NormalizeHwField(i.Category) == selCat)
                    : items;

                string curType = cbTypeFilter.SelectedItem as string ?? "All Types";
                var typeOpts = typeScope.Select(i => NormalizeHwField(i.Type)).Distinct().OrderBy(t => t).ToList();
                typeOpts.Insert(0, "All Types");
                cbTypeFilter.ItemsSource = null;
                cbTypeFilter.ItemsSource = typeOpts;
                cbTypeFilter.SelectedItem = typeOpts.Contains(curType) ? curType : "All Types";

                string selType = cbTypeFilter.SelectedItem as string;
                bool typeFilterActive = !string.IsNullOrEmpty(selType) && selType != "All Types";
                // The Brand scope narrows the Type scope further, so it carries the Category
                // condition and the Type condition together.
                IEnumerable<HardwareRow> brandScope = typeFilterActive
                    ? typeScope.Where(i => NormalizeHwField(i.Type) == selType)
                    : typeScope;

                string curBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                var brandOpts = brandScope.Select(i => NormalizeHwField(i.Brand)).Distinct().OrderBy(b => b).ToList();
                brandOpts.Insert(0, "All Brands");
                cbBrandFilter.ItemsSource = null;
                cbBrandFilter.ItemsSource = brandOpts;
                cbBrandFilter.SelectedItem = brandOpts.Contains(curBrand) ? curBrand : "All Brands";

                string selBrand = cbBrandFilter.SelectedItem as string;
                bool brandFilterActive = !string.IsNullOrEmpty(selBrand) && selBrand != "All Brands";
                // Model options reflect all three earlier choices. Model narrows nothing itself,
                // so no scope is built after it.
                IEnumerable<HardwareRow> modelScope = brandFilterActive
                    ? brandScope.Where(i => NormalizeHwField(i.Brand) == selBrand)
                    : brandScope;

                string curModel = cbModelFilter.SelectedItem as string ?? "All Models";
                var modelOpts = modelScope.Select(i => NormalizeHwField(i.Model)).Distinct().OrderBy(m => m).ToList();
                modelOpts.Insert(0, "All Models");
                cbModelFilter.ItemsSource = null;
                cbModelFilter.ItemsSource = modelOpts;
                cbModelFilter.SelectedItem = modelOpts.Contains(curModel) ? curModel : "All Models";

                // The flag is cleared only after all four combos hold their final items and
                // selections.
                isUpdatingHwCatalogFilters = false;
            };

            // Filters by all four choices at once; a choice of "All ..." or an unset combo adds no
            // condition for its field. A row is kept only if every remaining condition matches its
            // normalized field. Example: Category is "Lock" and the rest are on All, with 12 rows
            // of which 3 are locks. The grid gets those 3 rows and the label reads "Showing 3 of
            // 12 items".
            Action applyHwCatalogFilter = () =>
            {
                // With no list to filter, both the grid and the label are left as they are.
                if (db.HardwareItems == null) return;
                string catSel = cbCatFilter.SelectedItem as string ?? "All Categories";
                string typeSel = cbTypeFilter.SelectedItem as string ?? "All Types";
                string brandSel = cbBrandFilter.SelectedItem as string ?? "All Brands";
                string modelSel = cbModelFilter.SelectedItem as string ?? "All Models";

                var filtered = db.HardwareItems.Where(item =>
                    (catSel == "All Categories" || NormalizeHwField(item.Category) == catSel) &&
                    (typeSel == "All Types" || NormalizeHwField(item.Type) == typeSel) &&
                    (brandSel == "All Brands" || NormalizeHwField(item.Brand) == brandSel) &&
                    (modelSel == "All Models" || NormalizeHwField(item.Model) == modelSel)
                ).ToList();

                // From here on, the grid shows a new List built by ToList that holds the same row
                // objects as db.HardwareItems. Rows added to or removed from db.HardwareItems
                // appear in the grid only when this filter runs again.
                gridHardware.ItemsSource = filtered;

                // lblHwCatalogFilterCount is assigned before this lambda exists, so the null check
                // always passes here.
                if (lblHwCatalogFilterCount != null)
                {
                    lblHwCatalogFilterCount.Text = "Showing " + filtered.Count + " of " + db.HardwareItems.Count + " items";
                }
            };

            // Runs the rebuild before the filter, the same order the SelectionChanged handlers
            // use, so the filter reads selections that are valid for the new option lists.
            refreshHwCatalogFilters = () =>
            {
                updateHwCatalogFilterOptions();
                applyHwCatalogFilter();
            };

            // Because the popup has StaysOpen set, it never closes by itself on an outside click.
            // It closes here, on Done, on a second click of the Filter button, or through the
            // window-level mouse handler that is attached while it is open. Closing keeps the
            // current selections and the filtered grid; only Reset clears them.
            btnCloseFilter.Click += (s, e) => { hwFilterPopup.IsOpen = false; };

            btnPopupDone.Click += (s, e) => { hwFilterPopup.IsOpen = false; };

            // Handlers are attached on Opened and removed on Closed, so each open adds exactly one
            // window PreviewMouseDown subscription and one DropDownClosed subscription per combo,
            // and none of them remain while the popup is shut. isPopupFilterActive is true exactly
            // between these two events.
            hwFilterPopup.Opened += (s, e) =>
            {
                isPopupFilterActive = true;
                this.PreviewMouseDown += Window_PreviewMouseDown_ClosePopup;
                cbCatFilter.DropDownClosed += PopupCombo_DropDownClosed;
                cbTypeFilter.DropDownClosed += PopupCombo_DropDownClosed;
                cbBrandFilter.DropDownClosed += PopupCombo_DropDownClosed;
                cbModelFilter.DropDownClosed += PopupCombo_DropDownClosed;
            };

            hwFilterPopup.Closed += (s, e) =>
            {
                isPopupFilterActive = false;
                this.PreviewMouseDown -= Window_PreviewMouseDown_ClosePopup;
                cbCatFilter.DropDownClosed -= PopupCombo_DropDownClosed;
                cbTypeFilter.DropDownClosed -= PopupCombo_DropDownClosed;
                cbBrandFilter.DropDownClosed -= PopupCombo_DropDownClosed;
                cbModelFilter.DropDownClosed -= PopupCombo_DropDownClosed;

                // Closing this popup also closes dockHwFilterPopup whenever that field holds a
                // popup.
                if (dockHwFilterPopup != null)
                {
                    dockHwFilterPopup.IsOpen = false;
                }
            };

            // Toggles the popup. On opening, focus moves to the Category combo, the first level of
            // the cascade.
            btnHwCatalogFilter.Click += (s, e) =>
            {
                if (hwFilterPopup.IsOpen)
                {
                    hwFilterPopup.IsOpen = false;
                }
                else
                {
                    hwFilterPopup.IsOpen = true;
                    cbCatFilter.Focus();
                }
            };

            // A change to Category, Type or Brand rebuilds all the option lists before filtering,
            // because each of them limits the choices below it. The combo that changed keeps its
            // value, since that value is still in its rebuilt list.
            cbCatFilter.SelectionChanged += (s, e) => { if (!isUpdatingHwCatalogFilters) { updateHwCatalogFilterOptions(); applyHwCatalogFilter(); } };
            cbTypeFilter.SelectionChanged += (s, e) => { if (!isUpdatingHwCatalogFilters) { updateHwCatalogFilterOptions(); applyHwCatalogFilter(); } };
            cbBrandFilter.SelectionChanged += (s, e) => { if (!isUpdatingHwCatalogFilters) { updateHwCatalogFilterOptions(); applyHwCatalogFilter(); } };
            // Model is the last level of the cascade and limits no other combo, so a Model change
            // only refilters.
            cbModelFilter.SelectionChanged += (s, e) => { if (!isUpdatingHwCatalogFilters) { applyHwCatalogFilter(); } };

            // Reset assigns all four "All ..." values under the guard, so none of the four
            // assignments triggers a rebuild. It then performs one rebuild and one filter. Each
            // "All ..." value is always first in its list, so these assignments always find their
            // item.
            btnPopupReset.Click += (s, e) =>
            {
                isUpdatingHwCatalogFilters = true;
                cbCatFilter.SelectedItem = "All Categories";
                cbTypeFilter.SelectedItem = "All Types";
                cbBrandFilter.SelectedItem = "All Brands";
                cbModelFilter.SelectedItem = "All Models";
                isUpdatingHwCatalogFilters = false;
                updateHwCatalogFilterOptions();
                applyHwCatalogFilter();
            };

            // The first run fills the four combos with every value and binds the grid to the
            // filtered list, which at this point contains all rows.
            updateHwCatalogFilterOptions();
            applyHwCatalogFilter();

            // The hardware section, including the popup added to its grid, goes into row 2.
            Border hardwareSection = CreateDatabaseSection("🗡️ Hardware Accessories Catalog", hardwareMainGrid);
            Grid.SetRow(hardwareSection, 2);
            inventoryGrid.Children.Add(hardwareSection);


            // 3. Glass Panel Catalog (Row 3)
            Grid glassGrid = new Grid();
            glassGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            glassGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel glassToolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button btnGlassAdd = new Button
            {
                Content = "➕ Add Row",
                Width = 90,
                Height = 25,
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // This follows the metal add pattern with the prefix "GL-". With two glass rows the
            // new one is "GL-03": a Single glass, 6 thick, at 85 per square metre.
            btnGlassAdd.Click += (s, e) => {
                db.GlassItems.Add(new GlassRow
                {
                    Id = "GL-" + (db.GlassItems.Count + 1).ToString("D2"),
                    GlassType = "Single",
                    Thickness = 6.0,
                    RatePerSqM = 85.0
                });
                ResequenceGlassIds();
            };

            Button btnGlassDelete = new Button
            {
                Content = "🗑️  Delete",
                Width = 110,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // This uses the same selection rule as the metal delete: one selected row is removed,
            // and nothing happens when no row is selected.
            btnGlassDelete.Click += (s, e) => {
                if (gridGlass.SelectedItem is GlassRow selected)
                {
                    db.GlassItems.Remove(selected);
                    ResequenceGlassIds();
                }
            };

            Button btnGlassSave = new Button
            {
                Content = "💾 Save",
                Width = 80,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0)
            };
            // Resequences the glass Ids before SaveDatabase writes, then confirms.
            btnGlassSave.Click += (s, e) => {
                ResequenceGlassIds();
                SaveDatabase();
                MessageBox.Show("Glass Catalog saved successfully to disk!", "Inventory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            };

            glassToolbar.Children.Add(btnGlassAdd);
            glassToolbar.Children.Add(btnGlassDelete);
            glassToolbar.Children.Add(btnGlassSave);
            Grid.SetRow(glassToolbar, 0);
            glassGrid.Children.Add(glassToolbar);

            gridGlass = new DataGrid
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
                ColumnHeaderStyle = halfTabHeaderStyle
            };
            gridGlass.Columns.Add(new DataGridTextColumn { Header = "ID", Binding = new Binding("Id"), IsReadOnly = true, Width = 60 });

            // The combo column restricts Glass Type to "Single" or "Air Block".
            DataGridComboBoxColumn glassTypeCol = new DataGridComboBoxColumn
            {
                Header = "Glass Type",
                SelectedValueBinding = new Binding("GlassType"),
                ItemsSource = new[] { "Single", "Air Block" },
                Width = 180
            };
            gridGlass.Columns.Add(glassTypeCol);
            gridGlass.Columns.Add(new DataGridTextColumn { Header = "Thickness (mm)", Binding = new Binding("Thickness"), Width = 150 });
            gridGlass.Columns.Add(new DataGridTextColumn { Header = "Rate per Sq.M (₹)", Binding = new Binding("RatePerSqM"), Width = 150 });

            // The grid binds directly to db.GlassItems, the list the glass add and delete handlers
            // change.
            gridGlass.ItemsSource = db.GlassItems;
            Grid.SetRow(gridGlass, 1);
            glassGrid.Children.Add(gridGlass);

            Border glassSection = CreateDatabaseSection("💎 Glass Panel Catalog", glassGrid);
            Grid.SetRow(glassSection, 3);
            inventoryGrid.Children.Add(glassSection);


            // 4. Infill Insulation Materials (Row 4)
            Grid infillGrid = new Grid();
            infillGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infillGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel infillToolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button btnInfillAdd = new Button
            {
                Content = "➕ Add Row",
                Width = 90,
                Height = 25,
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // This uses the "INF-" prefix with the same count-plus-one rule, so the third infill
            // row is "INF-03". Each new row starts as 45 thick Honeycomb at 8.5 per square metre.
            btnInfillAdd.Click += (s, e) => {
                db.InfillItems.Add(new InfillRow
                {
                    Id = "INF-" + (db.InfillItems.Count + 1).ToString("D2"),
                    InfillType = "Honeycomb",
                    Thickness = 45.0,
                    RatePerSqM = 8.5
                });
                ResequenceInfillIds();
            };

            Button btnInfillDelete = new Button
            {
                Content = "🗑️  Delete",
                Width = 110,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // Removes only the selected InfillRow; with no selection, the list is untouched.
            btnInfillDelete.Click += (s, e) => {
                if (gridInfill.SelectedItem is InfillRow selected)
                {
                    db.InfillItems.Remove(selected);
                    ResequenceInfillIds();
                }
            };

            Button btnInfillSave = new Button
            {
                Content = "💾 Save",
                Width = 80,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0)
            };
            // Resequences the infill Ids before SaveDatabase writes, then confirms.
            btnInfillSave.Click += (s, e) => {
                ResequenceInfillIds();
                SaveDatabase();
                MessageBox.Show("Infill Materials saved successfully to disk!", "Inventory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            };

            infillToolbar.Children.Add(btnInfillAdd);
            infillToolbar.Children.Add(btnInfillDelete);
            infillToolbar.Children.Add(btnInfillSave);
            Grid.SetRow(infillToolbar, 0);
            infillGrid.Children.Add(infillToolbar);

            gridInfill = new DataGrid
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
                ColumnHeaderStyle = halfTabHeaderStyle
            };
            gridInfill.Columns.Add(new DataGridTextColumn { Header = "ID", Binding = new Binding("Id"), IsReadOnly = true, Width = 60 });

            // Infill Type is limited to four values, including "None".
            DataGridComboBoxColumn infillTypeCol = new DataGridComboBoxColumn
            {
                Header = "Infill Insulation Type",
                SelectedValueBinding = new Binding("InfillType"),
                ItemsSource = new[] { "None", "Honeycomb", "Rockwool", "Polyurethane" },
                Width = 180
            };
            gridInfill.Columns.Add(infillTypeCol);
            gridInfill.Columns.Add(new DataGridTextColumn { Header = "Thickness (mm)", Binding = new Binding("Thickness"), Width = 150 });
            gridInfill.Columns.Add(new DataGridTextColumn { Header = "Rate per Sq.M (₹)", Binding = new Binding("RatePerSqM"), Width = 150 });

            // The grid binds directly to db.InfillItems.
            gridInfill.ItemsSource = db.InfillItems;
            Grid.SetRow(gridInfill, 1);
            infillGrid.Children.Add(gridInfill);

            Border infillSection = CreateDatabaseSection("🔥 Infill Insulation Materials", infillGrid);
            Grid.SetRow(infillSection, 4);
            inventoryGrid.Children.Add(infillSection);

            // 5. Other Material (Row 5)
            Grid otherMaterialGrid = new Grid();
            otherMaterialGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            otherMaterialGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            StackPanel otherMaterialToolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button btnOtherMaterialAdd = new Button
            {
                Content = "➕ Add Row",
                Width = 90,
                Height = 25,
                Background = new SolidColorBrush(Color.FromRgb(40, 40, 50)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // This uses the "OM-" prefix with the same count-plus-one rule. New rows start in the
            // Vision Panel category with a Rate of 0.
            btnOtherMaterialAdd.Click += (s, e) => {
                db.OtherMaterials.Add(new OtherMaterialRow
                {
                    Id = "OM-" + (db.OtherMaterials.Count + 1).ToString("D2"),
                    Name = "New Material",
                    Category = "Vision Panel",
                    Type = "Frame Type",
                    Rate = 0
                });
                ResequenceOtherMaterialIds();
            };

            Button btnOtherMaterialDelete = new Button
            {
                Content = "🗑️  Delete",
                Width = 110,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // Removes only the selected OtherMaterialRow; with no selection, the list is
            // untouched.
            btnOtherMaterialDelete.Click += (s, e) => {
                if (gridOtherMaterials.SelectedItem is OtherMaterialRow selected)
                {
                    db.OtherMaterials.Remove(selected);
                    ResequenceOtherMaterialIds();
                }
            };

            Button btnOtherMaterialSave = new Button
            {
                Content = "💾 Save",
                Width = 80,
                Height = 25,
                Margin = new Thickness(8, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                BorderThickness = new Thickness(0)
            };
            // Resequences the other-material Ids before SaveDatabase writes, then confirms.
            btnOtherMaterialSave.Click += (s, e) => {
                ResequenceOtherMaterialIds();
                SaveDatabase();
                MessageBox.Show("Other Material saved successfully to disk!", "Inventory Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            };

            otherMaterialToolbar.Children.Add(btnOtherMaterialAdd);
            otherMaterialToolbar.Children.Add(btnOtherMaterialDelete);
            otherMaterialToolbar.Children.Add(btnOtherMaterialSave);
            Grid.SetRow(otherMaterialToolbar, 0);
            otherMaterialGrid.Children.Add(otherMaterialToolbar);

            gridOtherMaterials = new DataGrid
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
                ColumnHeaderStyle = halfTabHeaderStyle
            };
            gridOtherMaterials.Columns.Add(new DataGridTextColumn { Header = "ID", Binding = new Binding("Id"), IsReadOnly = true, Width = 80 });
            gridOtherMaterials.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Name"), Width = 200 });

            DataGridTemplateColumn omCategoryCol = new DataGridTemplateColumn { Header = "Category", Width = 160 };

            DataTemplate omCatViewTemplate = new DataTemplate();
            FrameworkElementFactory omCatViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            omCatViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Category"));
            omCatViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            omCatViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            omCatViewTemplate.VisualTree = omCatViewTextFactory;
            omCategoryCol.CellTemplate = omCatViewTemplate;

            DataTemplate omCatEditTemplate = new DataTemplate();
            FrameworkElementFactory omCatEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            // This category list puts Vision Panel and Transom Panel in front of the seven
            // hardware categories offered in the hardware grid.
            omCatEditComboFactory.SetValue(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new[] { "Vision Panel", "Transom Panel", "Hinges", "Handle", "Lock", "Bolt Hardware", "Door Closer", "Protection Hardware", "Fastener" });
            omCatEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Category") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            omCatEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            omCatEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            omCatEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            omCatEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            omCatEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);
            // Every category combo the template creates reports changes to
            // OtherMaterialCategoryComboBox_SelectionChanged.
            omCatEditComboFactory.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new System.Windows.Controls.SelectionChangedEventHandler(OtherMaterialCategoryComboBox_SelectionChanged));
            omCatEditTemplate.VisualTree = omCatEditComboFactory;
            omCategoryCol.CellEditingTemplate = omCatEditTemplate;

            gridOtherMaterials.Columns.Add(omCategoryCol);

            DataGridTemplateColumn omTypeCol = new DataGridTemplateColumn { Header = "Type", Width = 180 };

            DataTemplate omTypeViewTemplate = new DataTemplate();
            FrameworkElementFactory omTypeViewTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            omTypeViewTextFactory.SetBinding(TextBlock.TextProperty, new Binding("Type"));
            omTypeViewTextFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            omTypeViewTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            omTypeViewTemplate.VisualTree = omTypeViewTextFactory;
            omTypeCol.CellTemplate = omTypeViewTemplate;

            DataTemplate omTypeEditTemplate = new DataTemplate();
            // Unlike the hardware Type cell, this editor is a bare combo with no "+" button, and
            // the template gives it no items.
            FrameworkElementFactory omTypeEditComboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            omTypeEditComboFactory.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding("Type") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            omTypeEditComboFactory.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, false);
            omTypeEditComboFactory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            omTypeEditComboFactory.SetValue(System.Windows.Controls.Control.BackgroundProperty, Brushes.White);
            omTypeEditComboFactory.SetValue(System.Windows.Controls.Control.ForegroundProperty, Brushes.Black);
            omTypeEditComboFactory.SetValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.DarkGray);
            omTypeEditTemplate.VisualTree = omTypeEditComboFactory;
            omTypeCol.CellEditingTemplate = omTypeEditTemplate;

            gridOtherMaterials.Columns.Add(omTypeCol);
            gridOtherMaterials.Columns.Add(new DataGridTextColumn { Header = "Rate (₹)", Binding = new Binding("Rate"), Width = 150 });

            gridOtherMaterials.ItemsSource = db.OtherMaterials;
            // Locks the Type editor for rows whose Category refers to a hinge or to hardware. The
            // test is a lower-cased substring match, so "Hinges" and "Bolt Hardware" both match
            // while "Vision Panel" does not. A null Category counts as empty and never matches.
            // The row is read from SelectedItem rather than from the event.
            gridOtherMaterials.PreparingCellForEdit += (sender, e) =>
            {
                if (e.Column.Header != null && e.Column.Header.ToString() == "Type")
                {
                    if (gridOtherMaterials.SelectedItem is OtherMaterialRow row)
                    {
                        string category = (row.Category ?? "").ToLower();
                        if (category.Contains("hinge") || category.Contains("hardware"))
                        {
                            // Only an editing element that is a TextBox is changed; any other kind
                            // of editor passes through untouched.
                            TextBox editBox = e.EditingElement as TextBox;
                            if (editBox != null)
                            {
                                // The TextBox keeps showing the Type, but it becomes read-only,
                                // cannot take focus, leaves the tab order and is greyed out, so it
                                // cannot be typed into.
                                editBox.IsReadOnly = true;
                                editBox.Focusable = false;
                                editBox.IsTabStop = false;
                                editBox.Background = new SolidColorBrush(Color.FromRgb(40, 40, 50));
                                editBox.Foreground = Brushes.LightGray;
                            }
                        }
                    }
                }
            };
            Grid.SetRow(gridOtherMaterials, 1);
            otherMaterialGrid.Children.Add(gridOtherMaterials);

            Border otherMaterialSection = CreateDatabaseSection("🔧 Other Material", otherMaterialGrid);
            Grid.SetRow(otherMaterialSection, 5);
            inventoryGrid.Children.Add(otherMaterialSection);


            // All the sections hang off inventoryGrid, which becomes the ScrollViewer's single
            // child, and the caller receives the ScrollViewer.
            mainScroll.Content = inventoryGrid;
            return mainScroll;
        }
    }
}
