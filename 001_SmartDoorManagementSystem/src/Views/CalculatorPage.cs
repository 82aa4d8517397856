/*
 * Builds a two-column pricing page in code: a scrolling form on the left, and a fixed 600 by 800
 * canvas on the right that shows an elevation of the door. The form's text boxes, combo boxes and
 * check box are two-way bound to the view model, and its read-only cost lines are bound through
 * the view model's Result. Changes to drawing-related view model properties are debounced by a 50
 * ms timer, after which RedrawDoor passes every value to DoorDrawingHelper.DrawDetailedDoor. Only
 * when that call leaves the canvas empty does DrawFallbackDoor draw its own version through
 * DrawLeaf, DrawDimensions and DrawSlashTick. Those methods all share one millimetre-to-canvas
 * scale and offset.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SmartDoorManagementSystem.ViewModels;
using System.Windows.Media;

namespace SmartDoorManagementSystem.Views
{
    /// <summary>
    /// Builds its whole visual tree in InitializeUI, so every binding path is a plain string that
    /// is matched against the view model's property names only at run time.
    /// </summary>
    public class CalculatorPage : UserControl
    {
        /// <summary>
        /// Source of every binding and of all drawing inputs. Set once in the constructor, it is
        /// also read directly by the drawing methods rather than through bindings.
        /// </summary>
        private CalculatorViewModel _viewModel;
        /// <summary>
        /// Fixed at 600 by 800 logical units. Every drawing method writes coordinates in that
        /// space, and the enclosing Viewbox does the final scaling to the window.
        /// </summary>
        public Canvas DoorVisualCanvas;
        /// <summary>
        /// Debounce timer: each qualifying property change restarts it, and its tick stops it
        /// before redrawing, so a burst of changes yields a single redraw.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _redrawTimer;

        public CalculatorPage(CalculatorViewModel viewModel)
        {
            _viewModel = viewModel;
            // Set before InitializeUI creates the controls, so the string-path bindings made there
            // resolve against this view model as soon as those controls join the tree.
            this.DataContext = _viewModel;
            
            _redrawTimer = new System.Windows.Threading.DispatcherTimer();
            _redrawTimer.Interval = TimeSpan.FromMilliseconds(50);
            // Stopping inside the handler makes the timer one-shot; without it RedrawDoor would
            // rerun every 50 ms. Example: typing 1200 into S/O Width raises four changes. If each
            // key follows the last within 50 ms, only the final restart survives, and the drawing
            // is rebuilt once, for 1200.
            _redrawTimer.Tick += (s, ev) => { _redrawTimer.Stop(); RedrawDoor(); };
            
            // Must run before any redraw, because RedrawDoor and the fallback methods draw on
            // DoorVisualCanvas, which is created here.
            InitializeUI();
            
            // Subscribed only after the timer and the controls exist, so the first property change
            // can already schedule a redraw safely.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            
            // Render initial drawing after layout is loaded fully
            this.Dispatcher.BeginInvoke(new Action(() => RedrawDoor()), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Stop followed by Start resets the 50 ms countdown instead of letting an earlier one
        /// finish. If there is no timer, the drawing is rebuilt immediately on the calling thread.
        /// </summary>
        private void ScheduleRedraw()
        {
            if (_redrawTimer != null)
            {
                _redrawTimer.Stop();
                _redrawTimer.Start();
            }
            else
            {
                RedrawDoor();
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these names trigger a redraw. Changes to project details, materials, labour or
            // markup reach the cost display through bindings and leave the drawing untouched. A
            // new view model property that affects the drawing has to be added to this list, or
            // the canvas will not follow it.
            if (e.PropertyName == "SoWidth" || e.PropertyName == "SoHeight" || e.PropertyName == "DoorType" || 
                e.PropertyName == "Undercut" || e.PropertyName == "HasVisionPanel" || 
                e.PropertyName == "VisionWidth" || e.PropertyName == "VisionHeight" || 
                e.PropertyName == "VisionPanelType" || e.PropertyName == "Handing" || 
                e.PropertyName == "HingeCount" || e.PropertyName == "SelectedHinge" || 
                e.PropertyName == "SelectedLockset" || e.PropertyName == "SelectedPanicBar" || 
                e.PropertyName == "SelectedCloser" || e.PropertyName == "CoreInfill" || e.PropertyName == "JambWidth")
            {
                ScheduleRedraw();
            }
        }

        /// <summary>
        /// Lays out a fixed 460-unit left column for the form and a star-sized right column for the
        /// drawing. The left column is filled with cards stacked inside a vertically scrolling
        /// panel, and the order in which cards are added to panel is their order on screen.
        /// </summary>
        private void InitializeUI()
        {
            var mainGrid = new Grid();
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(460) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 0, 10, 0) };
            var panel = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };

            // 1. Project Info & Client
            Grid projContainer;
            // The out parameter returns the grid that sits under the card's header. Each section
            // puts its own grid into it, so the header always stays above the content.
            var projCard = CreateCard("Project Info", out projContainer);
            var projGrid = new Grid();
            projGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            projGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var txtRef = CreateInputField("Project Ref ID", "ProjectId");
            var txtClient = CreateInputField("Client Name", "ClientName");
            Grid.SetColumn(txtRef, 0); Grid.SetColumn(txtClient, 1);
            projGrid.Children.Add(txtRef); projGrid.Children.Add(txtClient);
            projContainer.Children.Add(projGrid);
            panel.Children.Add(projCard);

            // 2. Structural Dimensions
            Grid dimContainer;
            var dimCard = CreateCard("📏 Structural Opening Dimensions", out dimContainer);
            var dimGrid = new Grid();
            dimGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dimGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dimGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dimGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dimGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Width and height feed both the costing and RedrawDoor, which draws nothing while
            // either value is zero or negative.
            var txtW = CreateInputField("S/O Width (mm)", "SoWidth");
            var txtH = CreateInputField("S/O Height (mm)", "SoHeight");
            var txtJamb = CreateInputField("Jamb Depth (mm)", "JambWidth");
            Grid.SetRow(txtW, 0); Grid.SetColumn(txtW, 0);
            Grid.SetRow(txtH, 0); Grid.SetColumn(txtH, 1);
            Grid.SetRow(txtJamb, 0); Grid.SetColumn(txtJamb, 2);

            // The third argument is the path of the items collection. No display path is passed,
            // so each entry is shown by its ToString.
            var cbType = CreateComboField("Door Type", "DoorType", "DoorTypes");
            var cbHanding = CreateComboField("Handing", "Handing", "HandingDirections");
            // Row 1 uses only columns 0 and 1, leaving the third column empty under Jamb Depth.
            Grid.SetRow(cbType, 1); Grid.SetColumn(cbType, 0);
            Grid.SetRow(cbHanding, 1); Grid.SetColumn(cbHanding, 1);

            dimGrid.Children.Add(txtW); dimGrid.Children.Add(txtH); dimGrid.Children.Add(txtJamb);
            dimGrid.Children.Add(cbType); dimGrid.Children.Add(cbHanding);
            dimContainer.Children.Add(dimGrid);
            panel.Children.Add(dimCard);

            // 3. Sheet Metals Materials & Core Infill
            Grid matContainer;
            var matCard = CreateCard("⚙️ Material Configurations", out matContainer);
            var matGrid = new Grid();
            matGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            matGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            matGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            matGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Material entries are shown by their Name property, but the selected object itself,
            // not its name, is written back to the view model.
            var cbLeaf = CreateComboField("Door Leaf Plate", "SelectedLeafMaterial", "LeafMaterials", "Name");
            var cbFrame = CreateComboField("Outer Frame Plate", "SelectedFrameMaterial", "FrameMaterials", "Name");
            Grid.SetRow(cbLeaf, 0); Grid.SetColumn(cbLeaf, 0);
            Grid.SetRow(cbFrame, 0); Grid.SetColumn(cbFrame, 1);

            var cbCore = CreateComboField("Core Infill", "CoreInfill", "CoreInfills");
            var spCore = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            spCore.Children.Add(cbCore);
            // Spanning both columns gives the core combo the full card width.
            Grid.SetRow(spCore, 1); Grid.SetColumnSpan(spCore, 2);

            matGrid.Children.Add(cbLeaf); matGrid.Children.Add(cbFrame); matGrid.Children.Add(spCore);
            matContainer.Children.Add(matGrid);
            panel.Children.Add(matCard);

            // 4. Hardware & Glazing Selections
            Grid hwContainer;
            var hwCard = CreateCard("🗝️ Active Hardware & Glazing", out hwContainer);
            var hwGrid = new Grid();
            hwGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            hwGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            hwGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The two-to-one ratio gives the model-number combos two thirds of the card width; the
            // quantity box, panic bar combo and check box share the remaining third.
            hwGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            hwGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var cbHinge = CreateComboField("Hinge Model", "SelectedHinge", "Hinges", "ModelNumber");
            // The hinge count typed here is the total for the doorset. The drawing code halves it
            // per leaf for any door type other than Single.
            var txtQty = CreateInputField("Hinge Qty", "HingeCount");
            Grid.SetRow(cbHinge, 0); Grid.SetColumn(cbHinge, 0);
            Grid.SetRow(txtQty, 0); Grid.SetColumn(txtQty, 1);

            var cbLock = CreateComboField("Lever Lockset", "SelectedLockset", "Locksets", "ModelNumber");
            var cbPanic = CreateComboField("Panic Push Bar", "SelectedPanicBar", "PanicBars", "ModelNumber");
            Grid.SetRow(cbLock, 1); Grid.SetColumn(cbLock, 0);
            Grid.SetRow(cbPanic, 1); Grid.SetColumn(cbPanic, 1);

            var cbCloser = CreateComboField("Door Closer", "SelectedCloser", "Closers", "ModelNumber");
            var chkVis = new CheckBox { Content = "Vision Panel", Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 15, 0, 0) };
            // The two-way IsChecked binding switches the vision panel in the view model. Through
            // the resulting change notification, it also schedules a redraw.
            chkVis.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding("HasVisionPanel") { Mode = System.Windows.Data.BindingMode.TwoWay });
            Grid.SetRow(cbCloser, 2); Grid.SetColumn(cbCloser, 0);
            Grid.SetRow(chkVis, 2); Grid.SetColumn(chkVis, 1);

            hwGrid.Children.Add(cbHinge); hwGrid.Children.Add(txtQty);
            hwGrid.Children.Add(cbLock); hwGrid.Children.Add(cbPanic);
            hwGrid.Children.Add(cbCloser); hwGrid.Children.Add(chkVis);

            var glazingPanel = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
            var glazingGrid = new Grid();
            glazingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            glazingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var txtGlassW = CreateInputField("Glass Width (mm)", "VisionWidth");
            var txtGlassH = CreateInputField("Glass Height (mm)", "VisionHeight");
            Grid.SetColumn(txtGlassW, 0); Grid.SetColumn(txtGlassH, 1);
            glazingGrid.Children.Add(txtGlassW); glazingGrid.Children.Add(txtGlassH);
            glazingPanel.Children.Add(glazingGrid);

            // BooleanToVisibilityConverter maps false to Collapsed, so with no vision panel the
            // glass size fields take no space and the cards below move up. True maps to Visible.
            glazingPanel.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("HasVisionPanel") { Converter = new BooleanToVisibilityConverter() });

            var hwPanel = new StackPanel();
            hwPanel.Children.Add(hwGrid);
            hwPanel.Children.Add(glazingPanel);

            hwContainer.Children.Add(hwPanel);
            panel.Children.Add(hwCard);

            // 5. Cost Totals & Estimation Engine
            var totalsCard = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(49, 46, 129)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };
            var totalsPanel = new StackPanel();
            totalsPanel.Children.Add(new TextBlock { Text = "💰 Live Estimator Costing Engine", FontSize = 15, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(129, 140, 248)), Margin = new Thickness(0, 0, 0, 12) });

            // Eight auto-height rows: 0 to 4 for cost lines, 5 for labour, 6 for the separator and
            // 7 for the selling price. A new line needs an extra RowDefinition and the rows after
            // it renumbered.
            var gridTotals = new Grid();
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTotals.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTotals.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // These paths go through the Result property. Each value refreshes when the view model
            // reports a change to Result, or when the Result object reports a change to that
            // member. "${0:F2}" shows 1234.5 as $1234.50.
            AddCostRow(gridTotals, 0, "Leaf Steel Material Cost", "Result.LeafMaterialCost");
            AddCostRow(gridTotals, 1, "Frame Steel Material Cost", "Result.FrameMaterialCost");
            AddCostRow(gridTotals, 2, "Other Materials Cost", "Result.OtherMaterialsCost");
            AddCostRow(gridTotals, 3, "Insulated Core Infill Cost", "Result.CoreInfillCost");
            AddCostRow(gridTotals, 4, "Accessories Hardware Cost", "Result.TotalHardwareCost");

            // Labor field
            var labelLabor = new TextBlock { Text = "Labor / Welding Rate ($)", Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)), VerticalAlignment = VerticalAlignment.Center };
            var txtLabor = new TextBox { Width = 60, Background = new SolidColorBrush(Color.FromRgb(31, 32, 40)), Foreground = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)), Padding = new Thickness(4, 2, 4, 2), FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
            // Updates on every keystroke. Text that cannot be converted to the source property's
            // type is rejected by the binding, and the previous value stays in the view model.
            txtLabor.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("LaborCost") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            
            var spLabor = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
            spLabor.Children.Add(labelLabor); spLabor.Children.Add(txtLabor);
            Grid.SetRow(spLabor, 5); Grid.SetColumn(spLabor, 0);
            gridTotals.Children.Add(spLabor);

            var valLabor = new TextBlock { Foreground = Brushes.White, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            // The editable box above is bound to LaborCost, while this figure reads
            // Result.LaborCost. What is shown here therefore comes from the view model's result
            // object, not directly from the typed text.
            valLabor.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Result.LaborCost") { StringFormat = "${0:F2}" });
            Grid.SetRow(valLabor, 5); Grid.SetColumn(valLabor, 1);
            gridTotals.Children.Add(valLabor);

            // Only a bottom edge of thickness 1 is drawn, so the border appears as a thin
            // horizontal rule spanning both columns.
            var sep = new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)), BorderThickness = new Thickness(0, 0, 0, 1), Margin = new Thickness(0, 8, 0, 8) };
            Grid.SetRow(sep, 6); Grid.SetColumnSpan(sep, 2);
            gridTotals.Children.Add(sep);

            var labelSelling = new TextBlock { Text = "Total Selling Price (AHD)", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)), VerticalAlignment = VerticalAlignment.Center };
            var spValueWrapper = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            spValueWrapper.Children.Add(new TextBlock { Text = "(Markup ", Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)), FontSize = 11, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 4, 4) });
            var txtMarkup = new TextBox { Width = 35, Background = new SolidColorBrush(Color.FromRgb(31, 32, 40)), Foreground = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)), Padding = new Thickness(2, 1, 2, 1), FontSize = 10, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 4) };
            // Uses the same per-keystroke two-way update as the labour box; the price shown next
            // to it is read from Result.TotalSellingPrice.
            txtMarkup.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("MarkupPercentage") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            
            spValueWrapper.Children.Add(txtMarkup);
            spValueWrapper.Children.Add(new TextBlock { Text = "%) ", Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)), FontSize = 11, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 4, 4) });

            var valFinal = new TextBlock { FontSize = 20, FontWeight = FontWeights.Black, Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)) };
            valFinal.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Result.TotalSellingPrice") { StringFormat = "${0:F2}" });
            spValueWrapper.Children.Add(valFinal);

            // The label and the markup-plus-price group share row 7, with the group placed in the
            // auto-sized column.
            Grid.SetRow(labelSelling, 7); Grid.SetColumn(labelSelling, 0);
            Grid.SetRow(spValueWrapper, 7); Grid.SetColumn(spValueWrapper, 1);
            gridTotals.Children.Add(labelSelling);
            gridTotals.Children.Add(spValueWrapper);

            totalsPanel.Children.Add(gridTotals);
            totalsCard.Child = totalsPanel;
            panel.Children.Add(totalsCard);

            scrollViewer.Content = panel;
            Grid.SetColumn(scrollViewer, 0);
            mainGrid.Children.Add(scrollViewer);

            // Presentation Canvas Panel
            var visualGrid = new Grid { Margin = new Thickness(10, 0, 0, 0) };
            visualGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            visualGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            
            var lblCanv = new TextBlock { Text = "📐 Live Drawing Presentation Canvas (Elevation View)", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            var subCanv = new TextBlock { Text = "Scales automatically. Handing arrows & hardware positions redraw in real-time.", FontSize = 11, Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)), VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetRow(lblCanv, 0);
            Grid.SetRow(subCanv, 0);
            visualGrid.Children.Add(lblCanv);
            visualGrid.Children.Add(subCanv);
            
            var drawBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 7, 11)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8)
            };

            // The Viewbox stretches uniformly by default, scaling the fixed 600 by 800 canvas to
            // fit the border while keeping proportions. A 300 by 400 area shows everything at half
            // size, so the drawing code never needs the window size.
            var viewBox = new Viewbox { Margin = new Thickness(15) };
            // Rectangular canvas
            DoorVisualCanvas = new Canvas { Width = 600, Height = 800, Background = Brushes.Transparent };
            viewBox.Child = DoorVisualCanvas;

            drawBorder.Child = viewBox;
            Grid.SetRow(drawBorder, 1);
            visualGrid.Children.Add(drawBorder);
            
            Grid.SetColumn(visualGrid, 1);
            mainGrid.Children.Add(visualGrid);

            this.Content = mainGrid;
        }

        /// <summary>
        /// Builds the same bordered card as the out-parameter overload: a vertical stack with a
        /// bold header above an empty grid. Here that grid is reachable only through the returned
        /// border's visual tree.
        /// </summary>
        private Border CreateCard(string headerText)
        {
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(17, 17, 22)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(34, 34, 46)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = headerText,
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12)
            });
            var grid = new Grid();
            stack.Children.Add(grid);
            border.Child = stack;
            
            return border;
        }

        /// <summary>
        /// Returns a label stacked above a text box that is two-way bound to bindingPath with
        /// per-keystroke updates. Each character typed into a drawing-related field therefore
        /// reaches the view model and passes through the debounce timer.
        /// </summary>
        private UIElement CreateInputField(string label, string bindingPath)
        {
            var stack = new StackPanel { Margin = new Thickness(6, 4, 6, 8) };
            stack.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)), FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            var txt = new TextBox
            {
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(31, 32, 40)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 13
            };
            txt.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(bindingPath) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            stack.Children.Add(txt);
            return stack;
        }

        /// <summary>
        /// Returns a label over a combo box whose list comes from itemsPath and whose selection is
        /// two-way bound to selectedPath. With a displayPath each item shows that property; without
        /// one, it shows the item's ToString.
        /// </summary>
        private UIElement CreateComboField(string label, string selectedPath, string itemsPath, string displayPath = null)
        {
            var stack = new StackPanel { Margin = new Thickness(6, 4, 6, 8) };
            stack.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)), FontSize = 12, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            var cb = new ComboBox
            {
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(31, 32, 40)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 13
            };
            cb.SetBinding(ComboBox.ItemsSourceProperty, new System.Windows.Data.Binding(itemsPath));
            cb.SetBinding(ComboBox.SelectedItemProperty, new System.Windows.Data.Binding(selectedPath) { Mode = System.Windows.Data.BindingMode.TwoWay });
            if (displayPath != null)
            {
                cb.DisplayMemberPath = displayPath;
            }
            stack.Children.Add(cb);
            return stack;
        }

        /// <summary>
        /// Puts a label in column 0 and a formatted value in column 1 of the given row. The grid
        /// must already define that row, because WPF places an out-of-range row index in the last
        /// existing row.
        /// </summary>
        private void AddCostRow(Grid grid, int row, string label, string bindingPath)
        {
            // Label
            var lbl = new TextBlock 
            { 
                Text = label, 
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)), 
                Margin = new Thickness(0, 4, 0, 4),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Value
            var val = new TextBlock 
            { 
                Foreground = new SolidColorBrush(Color.FromRgb(243, 244, 246)), 
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            val.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(bindingPath) { StringFormat = "${0:F2}" });
            
            Grid.SetRow(lbl, row);
            Grid.SetColumn(lbl, 0);
            Grid.SetRow(val, row);
            Grid.SetColumn(val, 1);
            
            grid.Children.Add(lbl);
            grid.Children.Add(val);
        }

        /// <summary>
        /// Returns the card border and, through childContainer, the grid under its header, which
        /// the caller fills with that section's controls.
        /// </summary>
        private Border CreateCard(string title, out Grid childContainer)
        {
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(17, 17, 22)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(34, 34, 46)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = title,
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12)
            });
            childContainer = new Grid();
            stack.Children.Add(childContainer);
            border.Child = stack;
            return border;
        }

        /// <summary>
        /// Reads the current view model values, turns the hardware selections into yes-or-no flags,
        /// and passes everything to DoorDrawingHelper.DrawDetailedDoor in a single call.
        /// </summary>
        private void RedrawDoor()
        {
            // InitializeUI creates the canvas, and both the timer tick and the queued first draw
            // run only after the constructor has called it.
            if (_viewModel == null || DoorVisualCanvas == null) return;

            double wMm = _viewModel.SoWidth;
            double hMm = _viewModel.SoHeight;
            // A nonpositive width or height leaves the canvas exactly as it was, because nothing
            // has been cleared at this point.
            if (wMm <= 0 || hMm <= 0) return;

            // A selection counts as present only when the item is non-null and has a non-empty Id.
            // A list entry with an empty Id is treated the same as no selection.
            bool hasHinge = _viewModel.SelectedHinge != null && !string.IsNullOrEmpty(_viewModel.SelectedHinge.Id);
            bool hasLockset = _viewModel.SelectedLockset != null && !string.IsNullOrEmpty(_viewModel.SelectedLockset.Id);
            bool hasPanic = _viewModel.SelectedPanicBar != null && !string.IsNullOrEmpty(_viewModel.SelectedPanicBar.Id);
            bool hasCloser = _viewModel.SelectedCloser != null && !string.IsNullOrEmpty(_viewModel.SelectedCloser.Id);
            // Any DoorType other than exactly "Single", including leaf-and-half, counts as two
            // leaves.
            bool isDoubleLeaf = _viewModel.DoorType != "Single";

            // For two-leaf doors the per-leaf hinge count uses integer division, so 5 hinges give
            // 2 per leaf and 3 give 1. One flag is true for either a lockset or a panic bar; the
            // next is true for a lockset only.
            DoorDrawingHelper.DrawDetailedDoor(
                DoorVisualCanvas,
                _viewModel.DoorType,
                wMm,
                hMm,
                _viewModel.Undercut,
                _viewModel.CoreInfill,
                _viewModel.HasVisionPanel,
                _viewModel.VisionWidth,
                _viewModel.VisionHeight,
                _viewModel.VisionPanelType,
                _viewModel.Handing,
                false,
                "None",
                0,
                _viewModel.DoorType != "Single" ? (_viewModel.HingeCount / 2) : _viewModel.HingeCount,
                hasHinge,
                hasLockset || hasPanic,
                hasLockset,
                hasCloser,
                isDoubleLeaf,
                _viewModel.JambWidth
            );
            
            // Run fallback drawing only if DrawDetailedDoor failed to render anything
            if (DoorVisualCanvas.Children.Count == 0)
            {
                // Runs only when the helper call leaves the canvas with no children.
                DrawFallbackDoor();
            }
        }

        /// <summary>
        /// Clears the canvas and draws it from scratch in this order: dashed opening outline, fixed
        /// 50 mm jamb bands on both sides and the top, one or two leaves depending on DoorType,
        /// then dimensions. The scale and offsets computed here are passed down so that every part
        /// uses the same mapping.
        /// </summary>
        private void DrawFallbackDoor()
        {
            if (_viewModel == null || DoorVisualCanvas == null) return;
            DoorVisualCanvas.Children.Clear();

            double wMm = _viewModel.SoWidth;
            double hMm = _viewModel.SoHeight;
            // Repeats RedrawDoor's size check because this method can also be called on its own.
            // After the clear above, a failing check leaves the canvas empty.
            if (wMm <= 0 || hMm <= 0) return;

            double canvasW = DoorVisualCanvas.Width;
            double canvasH = DoorVisualCanvas.Height;
            double padding = 120.0;
            double scaleX = (canvasW - 2 * padding) / wMm;
            double scaleY = (canvasH - 2 * padding) / hMm;
            // Takes the smaller scale so the whole opening fits inside a 120-unit margin on every
            // side. Example: a 1000 by 2100 mm opening gives scaleX (600 − 240) / 1000 = 0.36 and
            // scaleY (800 − 240) / 2100 ≈ 0.267, so about 0.267 is used.
            double scale = Math.Min(scaleX, scaleY);

            // Centres the drawing on the canvas. Continuing the example, the opening is about
            // 266.7 units wide, so offsetX ≈ (600 − 266.7) / 2 ≈ 166.7 and offsetY = (800 − 560) /
            // 2 = 120.
            double offsetX = (canvasW - (wMm * scale)) / 2.0;
            double offsetY = (canvasH - (hMm * scale)) / 2.0;

            // Maps millimetres measured from the opening's top-left corner to canvas units.
            // Negative inputs land outside the opening, which the dimension lines rely on.
            Func<double, double> ToX = (x) => offsetX + (x * scale);
            Func<double, double> ToY = (y) => offsetY + (y * scale);

            // 1. Draw S/O
            var soRect = new System.Windows.Shapes.Rectangle
            {
                Width = wMm * scale,
                Height = hMm * scale,
                Stroke = new SolidColorBrush(Color.FromRgb(80, 80, 90)),
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4.0, 4.0 }
            };
            Canvas.SetLeft(soRect, ToX(0));
            Canvas.SetTop(soRect, ToY(0));
            DoorVisualCanvas.Children.Add(soRect);

            // 2. Draw Jambs (50mm wide)
            double jambW = 50.0;
            
            // Left Jamb
            var leftJamb = new System.Windows.Shapes.Rectangle
            {
                Width = jambW * scale,
                Height = hMm * scale,
                Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                Stroke = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                StrokeThickness = 1.0
            };
            Canvas.SetLeft(leftJamb, ToX(0));
            Canvas.SetTop(leftJamb, ToY(0));
            DoorVisualCanvas.Children.Add(leftJamb);

            // Right Jamb
            var rightJamb = new System.Windows.Shapes.Rectangle
            {
                Width = jambW * scale,
                Height = hMm * scale,
                Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                Stroke = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                StrokeThickness = 1.0
            };
            // Starts 50 mm in from the opening's right edge, so the band ends flush with that
            // edge.
            Canvas.SetLeft(rightJamb, ToX(wMm - jambW));
            Canvas.SetTop(rightJamb, ToY(0));
            DoorVisualCanvas.Children.Add(rightJamb);

            // Header Jamb
            var headerJamb = new System.Windows.Shapes.Rectangle
            {
                Width = wMm * scale,
                Height = jambW * scale,
                Fill = new SolidColorBrush(Color.FromRgb(40, 44, 52)),
                Stroke = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                StrokeThickness = 1.0
            };
            Canvas.SetLeft(headerJamb, ToX(0));
            Canvas.SetTop(headerJamb, ToY(0));
            DoorVisualCanvas.Children.Add(headerJamb);

            // 3. Render door leaf panels inside openings
            double leafTop = jambW + 5.0;
            // Bottom margin is Undercut
            double leafHeight = hMm - leafTop - _viewModel.Undercut;
            // Leaves start 5 mm below the 50 mm head band and stop Undercut above the opening
            // bottom. A 2100 mm opening with a 10 mm undercut gives a leaf from 55 to 2090, 2035
            // mm tall.
            double leafWidth;

            if (_viewModel.DoorType == "Single")
            {
                // Leaves a 5 mm gap inside each jamb: a 1000 mm opening gives an 890 mm leaf
                // starting at 55 mm.
                leafWidth = wMm - (jambW * 2) - 10.0;
                // A single leaf is always drawn as active and takes its swing from the view
                // model's Handing.
                DrawLeaf(jambW + 5.0, leafTop, leafWidth, leafHeight, scale, _viewModel.Handing, true, offsetX, offsetY);
            }
            else if (_viewModel.DoorType == "Double")
            {
                // Allows for three 5 mm gaps: one at each jamb and one between the leaves. A 1000
                // mm opening gives two 442.5 mm leaves, the second starting at 502.5 and ending at
                // 945.
                leafWidth = (wMm - (jambW * 2) - 15.0) / 2.0;
                // On a double door the right leaf is always the active one, whatever Handing says.
                DrawLeaf(jambW + 5.0, leafTop, leafWidth, leafHeight, scale, "LH", false, offsetX, offsetY);
                DrawLeaf(jambW + 5.0 + leafWidth + 5.0, leafTop, leafWidth, leafHeight, scale, "RH", true, offsetX, offsetY);
            }
            else // Leaf and Half
            {
                // Any DoorType that is neither "Single" nor "Double" takes this branch and splits
                // the clear width 65 to 35. A 1000 mm opening gives 885 mm clear, split into
                // leaves of 575.25 and 309.75 mm.
                double totalClear = wMm - (jambW * 2) - 15.0;
                double wideLeafW = totalClear * 0.65;
                double narrowLeafW = totalClear * 0.35;

                // Handing must not be null here. A value starting with "L" puts the wide active
                // leaf on the left; anything else puts it on the right.
                if (_viewModel.Handing.StartsWith("L"))
                {
                    DrawLeaf(jambW + 5.0, leafTop, wideLeafW, leafHeight, scale, "LH", true, offsetX, offsetY);
                    DrawLeaf(jambW + 5.0 + wideLeafW + 5.0, leafTop, narrowLeafW, leafHeight, scale, "RH", false, offsetX, offsetY);
                }
                else
                {
                    DrawLeaf(jambW + 5.0, leafTop, narrowLeafW, leafHeight, scale, "LH", false, offsetX, offsetY);
                    DrawLeaf(jambW + 5.0 + narrowLeafW + 5.0, leafTop, wideLeafW, leafHeight, scale, "RH", true, offsetX, offsetY);
                }
            }

            // 4. Draw Dimension markers
            DrawDimensions(wMm, hMm, scale, offsetX, offsetY);
        }

        /// <summary>
        /// Draws one leaf at a millimetre position using the caller's scale and offsets, then adds
        /// a swing marker and hinges. On the active leaf only, it also adds vision glass, either a
        /// panic bar or a lever, and a closer. Shapes added later stack above earlier ones, so all
        /// fittings cover the leaf rectangle.
        /// </summary>
        private void DrawLeaf(double xMm, double yMm, double wMm, double hMm, double scale, string swingHinges, bool isActiveLeaf, double offsetX, double offsetY)
        {
            Func<double, double> ToX = (x) => offsetX + (x * scale);
            Func<double, double> ToY = (y) => offsetY + (y * scale);

            // Draw Leaf rectangle
            var leafRect = new System.Windows.Shapes.Rectangle
            {
                Width = wMm * scale,
                Height = hMm * scale,
                Fill = new LinearGradientBrush(Color.FromRgb(30, 35, 45), Color.FromRgb(20, 24, 30), 45),
                Stroke = new SolidColorBrush(Color.FromRgb(99, 102, 241)),
                StrokeThickness = isActiveLeaf ? 1.5 : 1.0
            };
            Canvas.SetLeft(leafRect, ToX(xMm));
            Canvas.SetTop(leafRect, ToY(yMm));
            DoorVisualCanvas.Children.Add(leafRect);

            // Draw Handing swing arc line representing the swing
            bool isLeft = swingHinges.StartsWith("L");
            // The dashed polyline runs from one vertical edge at the leaf top to the opposite edge
            // at mid-height, then back to the first edge at the bottom. For a swing starting with
            // "L", its ends lie on the right edge and its point on the left.
            var swingArc = new System.Windows.Shapes.Polyline { Stroke = new SolidColorBrush(Color.FromRgb(129, 140, 248)), StrokeThickness = 1.0, StrokeDashArray = new DoubleCollection { 3.0, 3.0 } };
            
            double hingeX = isLeft ? (xMm + wMm) : xMm;
            double latchX = isLeft ? xMm : (xMm + wMm);
            double midY = yMm + (hMm / 2.0);

            swingArc.Points.Add(new Point(ToX(hingeX), ToY(yMm)));
            swingArc.Points.Add(new Point(ToX(latchX), ToY(midY)));
            swingArc.Points.Add(new Point(ToX(hingeX), ToY(yMm + hMm)));
            DoorVisualCanvas.Children.Add(swingArc);

            // Render hinges on every leaf
            if (_viewModel != null && _viewModel.SelectedHinge != null && !string.IsNullOrEmpty(_viewModel.SelectedHinge.Id))
            {
                // Applies the same per-leaf halving as RedrawDoor, repeated here because this
                // method reads the view model directly.
                int numHinges = (_viewModel.DoorType != "Single") ? (_viewModel.HingeCount / 2) : _viewModel.HingeCount;
                // At least two hinges are needed because the spacing divides by numHinges − 1. One
                // hinge per leaf, such as 3 in total on a double door, draws none.
                if (numHinges > 1)
                {
                    double hingeW = 8.0;
                    double hingeH = 40.0;
                    // Hinge rectangles straddle the leaf's left edge for an "L" swing and its
                    // right edge otherwise, with half of the 8 mm width on each side.
                    double hingeXMm = isLeft ? (xMm - hingeW / 2.0) : (xMm + wMm - hingeW / 2.0);
                    double startY = 150.0;
                    double endY = 200.0;
                    // The first hinge centre sits 150 mm below the leaf top and the last 200 mm
                    // above its bottom. A 2035 mm leaf with 3 hinges gives (2035 − 350) / 2 =
                    // 842.5 mm spacing, so centres at 150, 992.5 and 1835 mm below the leaf top.
                    double spacing = (hMm - startY - endY) / (numHinges - 1);

                    for (int i = 0; i < numHinges; i++)
                    {
                        // Subtracting half of the 40 mm hinge height turns each centre into the
                        // rectangle's top edge.
                        double hy = yMm + startY + i * spacing - (hingeH / 2.0);
                        var hingeRect = new System.Windows.Shapes.Rectangle
                        {
                            Width = hingeW * scale,
                            Height = hingeH * scale,
                            Fill = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                            Stroke = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                            StrokeThickness = 0.5
                        };
                        Canvas.SetLeft(hingeRect, ToX(hingeXMm));
                        Canvas.SetTop(hingeRect, ToY(hy));
                        DoorVisualCanvas.Children.Add(hingeRect);
                    }
                }
            }

            // Glass goes on the active leaf only: on a double door that is the right leaf, and on
            // leaf-and-half the wide one.
            if (_viewModel != null && _viewModel.HasVisionPanel)
            {
                if (isActiveLeaf)
                {
                    double glassWMm = _viewModel.VisionWidth;
                    double glassHMm = _viewModel.VisionHeight;
                    // Glass is drawn only when both sizes are positive and strictly smaller than
                    // the leaf; otherwise the active leaf stays plain.
                    if (glassWMm > 0 && glassHMm > 0 && glassWMm < wMm && glassHMm < hMm)
                    {
                        // Centres the glass on the leaf. A 300 by 600 mm pane on an 890 by 2035 mm
                        // leaf at 55, 55 sits at x = 55 + 295 = 350 and y = 55 + 717.5 = 772.5.
                        double glassXMm = xMm + (wMm - glassWMm) / 2.0;
                        double glassYMm = yMm + (hMm - glassHMm) / 2.0;
                        var glassRect = new System.Windows.Shapes.Rectangle
                        {
                            Width = glassWMm * scale,
                            Height = glassHMm * scale,
                            Fill = new SolidColorBrush(Color.FromArgb(80, 56, 189, 248)), // Light sky transparent glass
                            Stroke = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                            StrokeThickness = 1.5
                        };
                        Canvas.SetLeft(glassRect, ToX(glassXMm));
                        Canvas.SetTop(glassRect, ToY(glassYMm));
                        DoorVisualCanvas.Children.Add(glassRect);

                        // Glass glint/reflection line
                        var glint = new System.Windows.Shapes.Line
                        {
                            X1 = ToX(glassXMm + glassWMm * 0.2),
                            Y1 = ToY(glassYMm + glassHMm * 0.2),
                            X2 = ToX(glassXMm + glassWMm * 0.8),
                            Y2 = ToY(glassYMm + glassHMm * 0.8),
                            Stroke = new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)),
                            StrokeThickness = 1.0
                        };
                        DoorVisualCanvas.Children.Add(glint);
                    }
                }
            }

            // Draw Panic Bar Horizontal Device
            if (_viewModel != null && _viewModel.SelectedPanicBar != null && !string.IsNullOrEmpty(_viewModel.SelectedPanicBar.Id))
            {
                // The panic bar is checked first, and the lockset branch below is an else. A
                // lockset is therefore drawn only when no panic bar is selected.
                if (isActiveLeaf)
                {
                    double barH = 20.0;
                    double barY = 1000.0; // standard height 1.0m
                    // Centres the bar 1000 mm above the opening bottom. The leaf bottom is
                    // Undercut above that point, so 1000 − Undercut is taken off it, then half the
                    // 20 mm bar height. Example: 2090 − 990 − 10 = 1090, giving a centre at 1100
                    // in a 2100 mm opening.
                    double barYMm = yMm + hMm - (barY - _viewModel.Undercut) - (barH / 2.0);
                    
                    // Both values are relative to the leaf: the bar starts 10% in and spans 80% of
                    // the width, leaving 10% on each side.
                    double barXMm = wMm * 0.1;
                    double barWMm = wMm * 0.8;

                    var panicRect = new System.Windows.Shapes.Rectangle
                    {
                        Width = barWMm * scale,
                        Height = barH * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(239, 68, 68)), // Crimson push bar
                        Stroke = new SolidColorBrush(Color.FromRgb(220, 38, 38)),
                        StrokeThickness = 1.0,
                        RadiusX = 3,
                        RadiusY = 3
                    };
                    Canvas.SetLeft(panicRect, ToX(xMm + barXMm));
                    Canvas.SetTop(panicRect, ToY(barYMm));
                    DoorVisualCanvas.Children.Add(panicRect);

                    // Anchor latches
                    var anchor1 = new System.Windows.Shapes.Rectangle { Width = 6 * scale, Height = 30 * scale, Fill = Brushes.Silver };
                    // Latch blocks are 6 by 30 mm and start 5 mm above the bar's top. The second
                    // block is moved 6 mm left so that it ends flush with the bar's right end.
                    Canvas.SetLeft(anchor1, ToX(xMm + barXMm));
                    Canvas.SetTop(anchor1, ToY(barYMm - 5));
                    DoorVisualCanvas.Children.Add(anchor1);

                    var anchor2 = new System.Windows.Shapes.Rectangle { Width = 6 * scale, Height = 30 * scale, Fill = Brushes.Silver };
                    Canvas.SetLeft(anchor2, ToX(xMm + barXMm + barWMm - 6));
                    Canvas.SetTop(anchor2, ToY(barYMm - 5));
                    DoorVisualCanvas.Children.Add(anchor2);
                }
            }
            else if (_viewModel != null && _viewModel.SelectedLockset != null && !string.IsNullOrEmpty(_viewModel.SelectedLockset.Id))
            {
                // Render Lockset Lever at standard handle latch (1000mm height)
                if (isActiveLeaf)
                {
                    double leverYMm = 1000.0; // standard lock height
                    // The backplate sits 45 mm in from the right edge for an "L" swing, or 15 mm
                    // in from the left otherwise. Because it is 30 mm wide, it ends 15 mm from the
                    // edge either way.
                    double leverXMm = isLeft ? (xMm + wMm - 45) : (xMm + 15);
                    // Uses the same floor-height rule as the panic bar: 1000 mm above the opening
                    // bottom, corrected for the undercut.
                    double leverYActual = yMm + hMm - (leverYMm - _viewModel.Undercut);

                    var leverHandle = new System.Windows.Shapes.Rectangle
                    {
                        Width = 30 * scale,
                        Height = 150 * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                        Stroke = new SolidColorBrush(Color.FromRgb(75, 85, 99)),
                        StrokeThickness = 0.5,
                        RadiusX = 2,
                        RadiusY = 2
                    };
                    Canvas.SetLeft(leverHandle, ToX(leverXMm));
                    // Subtracting half of the 150 mm backplate height centres it on the lock
                    // height.
                    Canvas.SetTop(leverHandle, ToY(leverYActual - 75));
                    DoorVisualCanvas.Children.Add(leverHandle);

                    var leverArm = new System.Windows.Shapes.Rectangle
                    {
                        Width = 80 * scale,
                        Height = 15 * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                        Stroke = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                        StrokeThickness = 0.5,
                        RadiusX = 1,
                        RadiusY = 1
                    };
                    // The arm runs from a point 15 mm into the 30 mm backplate, at its middle, and
                    // is centred vertically by subtracting half of its 15 mm height.
                    Canvas.SetLeft(leverArm, ToX(leverXMm + 15 - (isLeft ? 0 : 80)));
                    Canvas.SetTop(leverArm, ToY(leverYActual - 7.5));
                    DoorVisualCanvas.Children.Add(leverArm);
                }
            }

            // Render Closer Body
            if (_viewModel != null && _viewModel.SelectedCloser != null && !string.IsNullOrEmpty(_viewModel.SelectedCloser.Id))
            {
                // Closer is drawn on the active leaf only.
                if (isActiveLeaf)
                {
                    double closerWMm = 160.0;
                    double closerHMm = 30.0;
                    // The 160 by 30 mm body sits 10 mm below the leaf top, 40 mm in from the left
                    // edge for an "L" swing or from the right edge otherwise. An 890 mm leaf at 55
                    // with a non-L swing puts it at 55 + 890 − 160 − 40 = 745.
                    double closerXMm = isLeft ? (xMm + 40.0) : (xMm + wMm - closerWMm - 40.0);
                    double closerYMm = yMm + 10.0;

                    var closerBody = new System.Windows.Shapes.Rectangle
                    {
                        Width = closerWMm * scale,
                        Height = closerHMm * scale,
                        Fill = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                        Stroke = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                        StrokeThickness = 0.5,
                        RadiusX = 2,
                        RadiusY = 2
                    };
                    Canvas.SetLeft(closerBody, ToX(closerXMm));
                    Canvas.SetTop(closerBody, ToY(closerYMm));
                    DoorVisualCanvas.Children.Add(closerBody);

                    // Closer arm anchored on frame
                    var closerArm = new System.Windows.Shapes.Line
                    {
                        X1 = ToX(closerXMm + closerWMm / 2.0),
                        Y1 = ToY(closerYMm + closerHMm / 2.0),
                        X2 = ToX(isLeft ? (closerXMm - 20) : (closerXMm + closerWMm + 20)),
                        Y2 = ToY(yMm - 5),
                        Stroke = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                        StrokeThickness = 2.0
                    };
                    // The arm runs from the body's centre to a point 20 mm past its outer end and
                    // 5 mm above the leaf top, which lands inside the 5 mm gap below the head
                    // band.
                    DoorVisualCanvas.Children.Add(closerArm);
                }
            }
        }

        /// <summary>
        /// Adds the overall width dimension above the opening and the height dimension to its left,
        /// each 50 mm out in drawing millimetres, plus an undercut note below. Label nudges are in
        /// canvas units and do not change with scale.
        /// </summary>
        private void DrawDimensions(double wMm, double hMm, double scale, double offsetX, double offsetY)
        {
            var colorDim = new SolidColorBrush(Color.FromRgb(148, 163, 184)); // Slate light text
            double dim_ext = 50.0;

            Func<double, double> ToX = (x) => offsetX + (x * scale);
            Func<double, double> ToY = (y) => offsetY + (y * scale);

            // Width dimension (top)
            double dimY = (-dim_ext);
            var wLine = new System.Windows.Shapes.Line { X1 = ToX(0), Y1 = ToY(dimY), X2 = ToX(wMm), Y2 = ToY(dimY), Stroke = colorDim, StrokeThickness = 1.0 };
            DoorVisualCanvas.Children.Add(wLine);

            // Extension lines run from 10 mm outside the opening to 10 mm past the dimension line.
            var wExt1 = new System.Windows.Shapes.Line { X1 = ToX(0), Y1 = ToY(-10), X2 = ToX(0), Y2 = ToY(dimY - 10), Stroke = colorDim, StrokeThickness = 0.5 };
            DoorVisualCanvas.Children.Add(wExt1);
            var wExt2 = new System.Windows.Shapes.Line { X1 = ToX(wMm), Y1 = ToY(-10), X2 = ToX(wMm), Y2 = ToY(dimY - 10), Stroke = colorDim, StrokeThickness = 0.5 };
            DoorVisualCanvas.Children.Add(wExt2);

            // Little tick marks
            DrawSlashTick(ToX(0), ToY(dimY));
            DrawSlashTick(ToX(wMm), ToY(dimY));

            var wTxt = new TextBlock { Text = $"S/O WIDTH: {wMm:F0} mm", Foreground = colorDim, FontSize = 12, FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center };
            // The label's background matches the drawing border's fill, so it hides the part of
            // the dimension line behind the text.
            var wLabel = new Border { Child = wTxt, Background = new SolidColorBrush(Color.FromRgb(7, 7, 11)), Padding = new Thickness(4, 1, 4, 1) };
            // The label is shifted a fixed 70 canvas units left of the line's midpoint and 10 up,
            // whatever the scale.
            Canvas.SetLeft(wLabel, ToX(wMm / 2.0) - 70);
            Canvas.SetTop(wLabel, ToY(dimY) - 10);
            DoorVisualCanvas.Children.Add(wLabel);

            // Height dimension (left)
            double dimX = (-dim_ext);
            var hLine = new System.Windows.Shapes.Line { X1 = ToX(dimX), Y1 = ToY(0), X2 = ToX(dimX), Y2 = ToY(hMm), Stroke = colorDim, StrokeThickness = 1.0 };
            DoorVisualCanvas.Children.Add(hLine);

            var hExt1 = new System.Windows.Shapes.Line { X1 = ToX(-10), Y1 = ToY(0), X2 = ToX(dimX - 10), Y2 = ToY(0), Stroke = colorDim, StrokeThickness = 0.5 };
            DoorVisualCanvas.Children.Add(hExt1);
            var hExt2 = new System.Windows.Shapes.Line { X1 = ToX(-10), Y1 = ToY(hMm), X2 = ToX(dimX - 10), Y2 = ToY(hMm), Stroke = colorDim, StrokeThickness = 0.5 };
            DoorVisualCanvas.Children.Add(hExt2);

            DrawSlashTick(ToX(dimX), ToY(0));
            DrawSlashTick(ToX(dimX), ToY(hMm));

            var hTxt = new TextBlock { Text = $"S/O HEIGHT: {hMm:F0} mm", Foreground = colorDim, FontSize = 12, FontWeight = FontWeights.Bold };
            // LayoutTransform rotates the label before layout, so the text reads bottom to top and
            // its layout box is already vertical.
            var hLabel = new Border { Child = hTxt, Background = new SolidColorBrush(Color.FromRgb(7, 7, 11)), Padding = new Thickness(4, 1, 4, 1), LayoutTransform = new RotateTransform(-90) };
            Canvas.SetLeft(hLabel, ToX(dimX) - 10);
            // The +70 moves the rotated label a fixed 70 canvas units down from the mid-height
            // point.
            Canvas.SetTop(hLabel, ToY(hMm / 2.0) + 70);
            DoorVisualCanvas.Children.Add(hLabel);

            // Undercut dimension note at bottom
            double undercut = _viewModel != null ? _viewModel.Undercut : 10.0;
            // The text falls back to 10 mm only when there is no view model. It is placed 10%
            // across and 5 canvas units below the opening bottom.
            var ucText = new TextBlock { Text = $"Undercut: {undercut:F0}mm", Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)), FontSize = 10 };
            Canvas.SetLeft(ucText, ToX(wMm * 0.1));
            Canvas.SetTop(ucText, ToY(hMm) + 5);
            DoorVisualCanvas.Children.Add(ucText);
        }

        /// <summary>
        /// Draws a 10-unit diagonal from lower-left to upper-right, centred on a canvas point. Its
        /// size is in canvas units and does not change with the door's scale.
        /// </summary>
        private void DrawSlashTick(double x, double y)
        {
            var tick = new System.Windows.Shapes.Line
            {
                X1 = x - 5, Y1 = y + 5, X2 = x + 5, Y2 = y - 5,
                Stroke = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                StrokeThickness = 1.5
            };
            DoorVisualCanvas.Children.Add(tick);
        }
    }
}
