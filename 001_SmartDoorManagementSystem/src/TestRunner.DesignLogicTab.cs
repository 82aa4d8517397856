/*
 * Builds the design-logic settings tab as one scrollable WPF tree and wires its behaviour through
 * closures, the handlers of TestRunner.UI.cs and SetupDesignLogicTrainingUI
 * (TestRunner.DesignLogicTrainingSetup.cs), which share the window's designLogic object. The left
 * column holds paired cards for door, vision panel, transom, hardware and shop drawing models: a
 * training card whose selectors build an entry, and a database card whose list, edit and delete
 * buttons work on the matching list in designLogic. The right column holds numeric clearance boxes
 * and custom hardware height rows. Train and edit open the training windows, whose callbacks store
 * the trained model; these, delete and brand actions write designLogic and call
 * SaveDesignLogicSettings at once, while clearance boxes reach designLogic only through the header
 * Save button, and the lock state is applied last so it covers everything built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        #region Design Logic Tab UI Content

        /// <summary>
        /// Returns the root ScrollViewer for the caller to host; tabControl is used only to
        /// repopulate the infill selector when the selected tab changes. Nothing is cached between
        /// calls, so a second call builds a separate tree and reassigns the class fields such as
        /// lbHwModels, cbDlHwBrand and panelDlHwClearances to the newer controls.
        /// </summary>
        private UIElement CreateDesignLogicTabContent(System.Windows.Controls.TabControl tabControl)
        {
            // Vertical scrolling only; with horizontal scrolling disabled the content is measured
            // to the viewport width, which lets the star columns of grid3 divide the real window
            // width instead of an unbounded one.
            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            // Despite its name this is a Grid with two rows: an auto-sized header row and a star
            // row for the two-column body.
            var mainStack = new Grid { Margin = new Thickness(20) };
            // Row 0: Header bar (title + lock button + save button)
            // Row 1: Door Model table (fills remaining space)
            mainStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star row takes whatever height the header leaves; because the parent
            // ScrollViewer offers unbounded height vertically, the body is in practice measured to
            // its own content and the viewer scrolls it.
            mainStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The grid becomes the single child of the viewer, so every card added below scrolls
            // together as one page.
            scroll.Content = mainStack;
            // Mouse wheel is re-raised as a bubbling wheel event
            scroll.PreviewMouseWheel += (s, ev) =>
            {
                // If some element has already handled the tunnelling preview, the event is left
                // alone and no second wheel event is raised.
                if (!ev.Handled)
                {
                    // Marking the preview handled stops WPF from raising the normal bubbling
                    // MouseWheel on the element under the pointer, so nested list boxes and combo
                    // boxes never consume the wheel themselves.
                    ev.Handled = true;
                    // A fresh MouseWheel (not the preview) is raised on the outer viewer itself,
                    // so its route starts there and the whole tab scrolls even when the pointer is
                    // over a list box; raising the bubbling event cannot re-enter this preview
                    // handler, so there is no loop.
                    var peer = new System.Windows.Input.MouseWheelEventArgs(
                        ev.MouseDevice, ev.Timestamp, ev.Delta)
                    {
                        RoutedEvent = System.Windows.UIElement.MouseWheelEvent,
                        Source = ev.Source
                    };
                    ((UIElement)s).RaiseEvent(peer);
                }
            };

            // Header Bar (single row: right-side controls + centered title)
            var headerPanel = new DockPanel { Margin = new Thickness(0, 0, 0, 15) };

            // The title is added to the DockPanel after the right-hand panel, and with the
            // DockPanel's default LastChildFill it takes the width left over once the buttons are
            // docked.
            var lblHeader = new TextBlock
            {
                Text = "Door Model Training & Design Rules Manager",
                Foreground = Brushes.White,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Holds the lock toggle and the Save button side by side; being docked right keeps
            // them at the right edge regardless of window width.
            var rightHeaderPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            // Must be set before layout; the DockPanel reads the attached Dock value of each child
            // when arranging.
            DockPanel.SetDock(rightHeaderPanel, Dock.Right);

            // Top-right Lock/Unlock Interface Button
            btnLockUnlock = new System.Windows.Controls.Button
            {
                Width = 125,
                Height = 28,
                Margin = new Thickness(0, 0, 10, 0),
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(0)
            };

            // Header Save button: its Click handler, attached near the end, parses every clearance
            // box and custom height row into designLogic and saves. It lives outside grid3, so the
            // lock state has to disable it separately.
            var button = new System.Windows.Controls.Button
            {
                Content = "💾  Save",
                Width = 120,
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)), // Amber 500
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(0)
            };

            // Children of a horizontal StackPanel appear in insertion order, so the lock toggle
            // sits to the left of Save.
            rightHeaderPanel.Children.Add(btnLockUnlock);
            rightHeaderPanel.Children.Add(button);

            // Insertion order matters for the DockPanel: the docked right panel must come before
            // the title so the title is the filling last child.
            headerPanel.Children.Add(rightHeaderPanel);
            headerPanel.Children.Add(lblHeader);
            Grid.SetRow(headerPanel, 0);
            mainStack.Children.Add(headerPanel);

            // Door Model table (trained models list + edit actions)
            var grid3 = new Grid();
            // The two star widths split the body 1.2 : 0.8, that is 60% and 40%; with 1000 px
            // available the left column gets 600 px and the right 400 px, before the 15 px inner
            // margins of each panel.
            grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            Grid.SetRow(grid3, 1);
            // grid3 holds every training card, list and clearance editor, which is why the lock
            // state toggles IsEnabled on it as a whole.
            mainStack.Children.Add(grid3);

            // Apply lock state visual overrides
            System.Action<bool> applyLockState = delegate (bool isLocked)
            {
                // Shared by the toggle's Click handler and the final initialisation call; the lock
                // button has no content until this first runs.
                btnLockUnlock.Content = isLocked ? "🔒  Locked" : "🔓  Unlocked";
                btnLockUnlock.Background = isLocked
                    ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29))
                    : new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129));
                btnLockUnlock.Foreground = Brushes.White;
                // Disabling grid3 disables every descendant in both columns, including lists,
                // combos, text boxes and all train, edit and delete buttons; the lock button lives
                // in the header, so it stays clickable to unlock again.
                if (grid3 != null) grid3.IsEnabled = !isLocked;
                // The header Save button is outside grid3 and would otherwise stay active while
                // locked.
                button.IsEnabled = !isLocked;
            };
            btnLockUnlock.Click += delegate
            {
                // The next state is read from designLogic.IsLocked, so for repeated clicks to
                // alternate, designLogic.IsLocked must reflect newState once SaveLockedState has
                // run.
                bool newState = !designLogic.IsLocked;
                // Locking asks first. Unlocking asks for the registered email and password, which
                // ShowDesignLogicUnlockDialog checks with the licensing server; its success callback
                // runs before the modal dialog returns. Without either, nothing changes.
                bool confirmed = false;
                if (newState) confirmed = System.Windows.MessageBox.Show("Are you sure you want to lock the Design Logic page?\n\nOnce locked, your registered account Email and Password will be required to unlock and make changes.",
                    "Lock Design Logic", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
                else ShowDesignLogicUnlockDialog(() => confirmed = true);
                if (!confirmed) return;
                // The new state is handed to SaveLockedState before the visuals change, so the
                // controls are only re-enabled or disabled after the state has been passed on.
                SaveLockedState(newState);
                applyLockState(newState);
                // A false newState means the interface has just been unlocked; the two messages
                // differ only in text, caption and icon.
                if (!newState)
                {
                    System.Windows.MessageBox.Show("UI Changes Unlocked!",
                        "Interface Unlocked", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("UI Locked Successfully!",
                        "Interface Locked", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            };

            // GRID COLUMN 0
            var leftPanel = new StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            // Column 0 of grid3; every left-side card is stacked vertically in the order it is
            // added below.
            Grid.SetColumn(leftPanel, 0);
            grid3.Children.Add(leftPanel);
            // =========================================================================
            // SECTION 1A: DOOR DESIGN LOGIC (3x2 Grid Layout)
            // =========================================================================
            var cardPerimeter = CreateTrainingCard("Production - Door Design models");
            // Holds the selector grid and then the train button, so the button always sits beneath
            // the selectors.
            var stackPerimeter = new StackPanel();

            // Core selection grid: 2 columns x 3 rows
            var grid1 = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            // Three auto rows: door type and leaf type, skin type and core infill, then bottom
            // type alone in the left cell.
            grid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Row 0
            grid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Row 1
            grid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Row 2
            // Two equal star columns so each pair of selectors shares the card width half and
            // half.
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // ROW 0: Door Type | Door Leaf Type
            var stackDlDoorType = new StackPanel { Margin = new Thickness(0, 0, 5, 10) };
            stackDlDoorType.Children.Add(new TextBlock { Text = "Door Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Items are plain strings; the train handler stores the selected text verbatim and
            // Edit assigns it back through SelectedItem, so these strings must stay identical to
            // what existing entries hold or Edit cannot reselect them.
            cbDlDoorType = new ComboBox { Height = 26 };
            cbDlDoorType.Items.Add("Swinging Door");
            cbDlDoorType.Items.Add("Sliding door");
            // Index 0 is preselected so training always has a value; the handler's fallback
            // strings apply only when nothing is selected.
            cbDlDoorType.SelectedIndex = 0;
            stackDlDoorType.Children.Add(cbDlDoorType);
            Grid.SetRow(stackDlDoorType, 0);
            Grid.SetColumn(stackDlDoorType, 0);
            grid1.Children.Add(stackDlDoorType);

            var stackDlLeafType = new StackPanel { Margin = new Thickness(5, 0, 0, 10) };
            stackDlLeafType.Children.Add(new TextBlock { Text = "Door Leaf Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            cbDlLeafType = new ComboBox { Height = 26 };
            cbDlLeafType.Items.Add("SINGLE");
            cbDlLeafType.Items.Add("DOUBLE");
            cbDlLeafType.Items.Add("LEAF & HALF");
            cbDlLeafType.SelectedIndex = 0;
            stackDlLeafType.Children.Add(cbDlLeafType);
            Grid.SetRow(stackDlLeafType, 0);
            Grid.SetColumn(stackDlLeafType, 1);
            grid1.Children.Add(stackDlLeafType);

            // ROW 1: Door Skin Type | Core Infill Material
            var stackDlSkinType = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackDlSkinType.Children.Add(new TextBlock { Text = "Door Skin Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            cbDlSkinType = new ComboBox { Height = 26 };
            cbDlSkinType.Items.Add("Double Skin");
            cbDlSkinType.Items.Add("Single Plate");
            cbDlSkinType.SelectedIndex = 0;
            stackDlSkinType.Children.Add(cbDlSkinType);
            Grid.SetRow(stackDlSkinType, 1);
            Grid.SetColumn(stackDlSkinType, 0);
            grid1.Children.Add(stackDlSkinType);

            var stackDlCoreInfill = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackDlCoreInfill.Children.Add(new TextBlock { Text = "Core Infill Material", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Starts empty: RefreshDlInfillList fills it with "None" and the infill types of the
            // inventory, once at the end of this method and again whenever the
            // tab control changes tab.
            cbDlCoreInfill = new ComboBox { Height = 26 };
            stackDlCoreInfill.Children.Add(cbDlCoreInfill);
            Grid.SetRow(stackDlCoreInfill, 1);
            Grid.SetColumn(stackDlCoreInfill, 1);
            grid1.Children.Add(stackDlCoreInfill);

            // ROW 2: Bottom Type (cbDlBottomType combobox, type: string)
            var stackDlBottomType = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackDlBottomType.Children.Add(new TextBlock { Text = "Bottom type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Bottom type is the fifth field of a door model and takes part in the duplicate check
            // of the train handler.
            cbDlBottomType = new ComboBox { Height = 26 };
            cbDlBottomType.Items.Add("Under cut");
            cbDlBottomType.Items.Add("Bottom Frame");
            cbDlBottomType.SelectedIndex = 0;
            stackDlBottomType.Children.Add(cbDlBottomType);
            Grid.SetRow(stackDlBottomType, 2);
            Grid.SetColumn(stackDlBottomType, 0);
            grid1.Children.Add(stackDlBottomType);

            // The selector grid goes in first, the train button after it.
            stackPerimeter.Children.Add(grid1);

            // Whole Training Action Button
            var btnDlTrainModel = new System.Windows.Controls.Button
            {
                Content = "➕   Add / Train Design Drawing",
                Height = 30,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            // The button's Click handler is attached much further down, with the other handlers.
            stackPerimeter.Children.Add(btnDlTrainModel);
            cardPerimeter.Content = stackPerimeter;
            leftPanel.Children.Add(cardPerimeter);

            // =========================================================================
            // SECTION 1B: DOOR DESIGN MODELS DATABASE
            // =========================================================================
            var cardModels = CreateCard("Trained Door Models Database");
            // Holds the list of trained door models and the edit and delete row beneath it.
            var stackModels = new StackPanel();

            // Items are one line per entry of designLogic.DoorModels, added in list
            // order, which is what lets the delete handler remove by SelectedIndex.
            lbDoorModels = new ListBox
            {
                Height = 180,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 30)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Virtualisation only works with a bounded height; the fixed Height gives the list its
            // own viewport even though the page scroller offers unbounded height, and Recycling
            // reuses item containers while scrolling.
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(lbDoorModels, true);
            System.Windows.Controls.VirtualizingPanel.SetVirtualizationMode(lbDoorModels, System.Windows.Controls.VirtualizationMode.Recycling);
            // With deferred scrolling off, the list content follows the thumb while it is dragged
            // rather than updating only on release.
            System.Windows.Controls.ScrollViewer.SetIsDeferredScrollingEnabled(lbDoorModels, false);

            stackModels.Children.Add(lbDoorModels);

            // Two equal star columns put Edit and Delete side by side at half width each.
            var gridEditControls = new Grid();
            gridEditControls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridEditControls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Edit opens the selected entry in the training window again.
            btnEditModel = new System.Windows.Controls.Button
            {
                Content = "✏   Edit Selected Design",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditModel, 0);
            gridEditControls.Children.Add(btnEditModel);

            // Delete removes the entry at the selected index from designLogic.DoorModels and
            // refreshes the list.
            var btnDeleteModel = new System.Windows.Controls.Button
            {
                Content = "🗑️  Delete",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(btnDeleteModel, 1);
            gridEditControls.Children.Add(btnDeleteModel);

            stackModels.Children.Add(gridEditControls);
            cardModels.Content = stackModels;
            leftPanel.Children.Add(cardModels);

            // =========================================================================
            // SECTION 2A: VISION PANEL DESIGN LOGIC
            // =========================================================================
            var cardVP = CreateTrainingCard("Production - Vision Panel Design Models");
            // Vision panel training card content: selector grid followed by its train button.
            var stackVP = new StackPanel();

            // Two rows by two columns, of which three cells are used: type and glass in row 0,
            // core infill in row 1 on the left.
            var gridVP = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridVP.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridVP.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridVP.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridVP.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var stackVPType = new StackPanel { Margin = new Thickness(0, 0, 5, 10) };
            stackVPType.Children.Add(new TextBlock { Text = "Vision Panel Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Vision panel type, stored as VPType; one of the three fields that decide whether a
            // trained combination already exists.
            cbDlVPType = new ComboBox { Height = 26 };
            cbDlVPType.Items.Add("Frame type");
            cbDlVPType.Items.Add("Flush Type");
            cbDlVPType.SelectedIndex = 0;
            stackVPType.Children.Add(cbDlVPType);
            Grid.SetRow(stackVPType, 0);
            Grid.SetColumn(stackVPType, 0);
            gridVP.Children.Add(stackVPType);

            var stackVPGlass = new StackPanel { Margin = new Thickness(5, 0, 0, 10) };
            stackVPGlass.Children.Add(new TextBlock { Text = "Vision Glass Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Glass type, stored as VPGlassType.
            cbDlVPGlassType = new ComboBox { Height = 26 };
            cbDlVPGlassType.Items.Add("Single");
            cbDlVPGlassType.Items.Add("Air Block");
            cbDlVPGlassType.SelectedIndex = 0;
            stackVPGlass.Children.Add(cbDlVPGlassType);
            Grid.SetRow(stackVPGlass, 0);
            Grid.SetColumn(stackVPGlass, 1);
            gridVP.Children.Add(stackVPGlass);

            var stackVPCore = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackVPCore.Children.Add(new TextBlock { Text = "Core Infill Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // The stored strings are taken verbatim, so Edit can only reselect an entry whose
            // CoreInfill matches one of these items exactly.
            cbDlVPCoreInfill = new ComboBox { Height = 26 };
            cbDlVPCoreInfill.Items.Add("honey comp");
            cbDlVPCoreInfill.Items.Add("Rockwool");
            cbDlVPCoreInfill.Items.Add("Polyurethene");
            cbDlVPCoreInfill.SelectedIndex = 0;
            stackVPCore.Children.Add(cbDlVPCoreInfill);
            Grid.SetRow(stackVPCore, 1);
            Grid.SetColumn(stackVPCore, 0);
            gridVP.Children.Add(stackVPCore);

            stackVP.Children.Add(gridVP);

            // Its Click handler, attached later, opens the training window for the combination and
            // adds the trained model to VisionPanelModels, then saves.
            btnSaveVPModel = new System.Windows.Controls.Button
            {
                Content = "➕   Add / Train Vision Panel Drawing",
                Height = 30,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            stackVP.Children.Add(btnSaveVPModel);
            cardVP.Content = stackVP;
            leftPanel.Children.Add(cardVP);

            // =========================================================================
            // SECTION 2B: VISION PANEL MODELS DATABASE
            // =========================================================================
            var cardVPModels = CreateCard("Trained Vision Panel Models Database");
            var stackVPModels = new StackPanel();

            // Holds one line per vision panel model in designLogic order, so index-based delete
            // removes the matching entry.
            lbVPModels = new ListBox
            {
                Height = 150,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 30)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Same virtualisation setup as the door list; the fixed Height bounds it inside the
            // scrolling page.
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(lbVPModels, true);
            System.Windows.Controls.VirtualizingPanel.SetVirtualizationMode(lbVPModels, System.Windows.Controls.VirtualizationMode.Recycling);
            System.Windows.Controls.ScrollViewer.SetIsDeferredScrollingEnabled(lbVPModels, false);

            stackVPModels.Children.Add(lbVPModels);

            var gridVPActions = new Grid();
            gridVPActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridVPActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnEditVP = new System.Windows.Controls.Button
            {
                Content = "✏   Edit Selected VP Design",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditVP, 0);
            gridVPActions.Children.Add(btnEditVP);

            btnDeleteVP = new System.Windows.Controls.Button
            {
                Content = "🗑️  Delete",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(btnDeleteVP, 1);
            gridVPActions.Children.Add(btnDeleteVP);

            stackVPModels.Children.Add(gridVPActions);
            cardVPModels.Content = stackVPModels;
            leftPanel.Children.Add(cardVPModels);

            // =========================================================================
            // SECTION 3A: TRANSOM PANEL DESIGN LOGIC
            // =========================================================================
            var cardTransomDesign = CreateTrainingCard("Production - Transom Panel Design models");
            var stackTransomDesign = new StackPanel();

            // One row with two columns: transom type and core or panel type.
            var gridTransom = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridTransom.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Row 0
            gridTransom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTransom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // ROW 0: TransomType | CoreInfill (string)
            var stackTransomType = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackTransomType.Children.Add(new TextBlock { Text = "Transom Panel Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Transom type, stored as TransomType and compared with string.Equals when checking
            // for an existing entry.
            cbDlTransomType = new ComboBox { Height = 26 };
            cbDlTransomType.Items.Add("Fixed Glass");
            cbDlTransomType.Items.Add("Glass Louver");
            cbDlTransomType.Items.Add("Fixed Steel");
            cbDlTransomType.Items.Add("Steel Louvers");
            cbDlTransomType.SelectedIndex = 0;
            stackTransomType.Children.Add(cbDlTransomType);
            Grid.SetRow(stackTransomType, 0);
            Grid.SetColumn(stackTransomType, 0);
            gridTransom.Children.Add(stackTransomType);

            var stackTransomInfill = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackTransomInfill.Children.Add(new TextBlock { Text = "Core / Panel Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Core or panel type, stored as CoreInfill on the transom entry.
            cbDlTransomInfill = new ComboBox { Height = 26 };
            cbDlTransomInfill.Items.Add("Single");
            cbDlTransomInfill.Items.Add("Double Skin");
            cbDlTransomInfill.SelectedIndex = 0;
            stackTransomInfill.Children.Add(cbDlTransomInfill);
            Grid.SetRow(stackTransomInfill, 0);
            Grid.SetColumn(stackTransomInfill, 1);
            gridTransom.Children.Add(stackTransomInfill);

            stackTransomDesign.Children.Add(gridTransom);

            // Add / Train Button
            btnSaveTransomModel = new System.Windows.Controls.Button
            {
                Content = "➕   Add / Train Transom Panel Drawing",
                Height = 30,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            // The train button is placed below the selector grid; its handler is attached later
            // by SetupDesignLogicTrainingUI.
            stackTransomDesign.Children.Add(btnSaveTransomModel);
            cardTransomDesign.Content = stackTransomDesign;
            leftPanel.Children.Add(cardTransomDesign);

            // =========================================================================
            // SECTION 3B: TRANSOM PANEL MODELS DATABASE
            // =========================================================================
            var cardTransomMDB = CreateCard("Trained Transom Panel Models Database");
            var stackTransomMDB = new StackPanel();

            // Holds one line per transom model in designLogic order, relied on by index-based
            // delete.
            lbTransomModels = new ListBox
            {
                Height = 150,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 30)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 10)
            };
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(lbTransomModels, true);
            System.Windows.Controls.VirtualizingPanel.SetVirtualizationMode(lbTransomModels, System.Windows.Controls.VirtualizationMode.Recycling);
            System.Windows.Controls.ScrollViewer.SetIsDeferredScrollingEnabled(lbTransomModels, false);

            stackTransomMDB.Children.Add(lbTransomModels);

            var gridTransomActions = new Grid();
            gridTransomActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTransomActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnEditTransom = new System.Windows.Controls.Button
            {
                Content = "✏   Edit Selected Transom Design",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditTransom, 0);
            gridTransomActions.Children.Add(btnEditTransom);

            btnDeleteTransom = new System.Windows.Controls.Button
            {
                Content = "🗑️  Delete",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(btnDeleteTransom, 1);
            gridTransomActions.Children.Add(btnDeleteTransom);

            stackTransomMDB.Children.Add(gridTransomActions);
            cardTransomMDB.Content = stackTransomMDB;
            leftPanel.Children.Add(cardTransomMDB);

            // =========================================================================
            // SECTION 4A: HARDWARE DESIGN LOGIC
            // =========================================================================
            var cardHardwareDesign = CreateTrainingCard("Production - Hardware Design Models");
            var stackHardwareDesign = new StackPanel();

            // Three equal columns: category, type with its add button, brand with its add button.
            var gridHardwareDesign = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridHardwareDesign.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridHardwareDesign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHardwareDesign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHardwareDesign.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Column 0: Hardware Category
            var stackHwCategory = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackHwCategory.Children.Add(new TextBlock { Text = "Hardware Category", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Assigned to a class field, not a local, so it outlives this method and other members
            // of TestRunner can reach it. No initial selection is set here; it is set only after
            // the brand-refresh handler is attached.
            cbDlHwCategory = new ComboBox { Height = 26 };
            cbDlHwCategory.Items.Add("Hinges");
            cbDlHwCategory.Items.Add("Handle");
            cbDlHwCategory.Items.Add("Lock");
            cbDlHwCategory.Items.Add("Bolt Hardware");
            cbDlHwCategory.Items.Add("Door Closer");
            cbDlHwCategory.Items.Add("Protection Hardware");
            cbDlHwCategory.Items.Add("Fastener");
            stackHwCategory.Children.Add(cbDlHwCategory);
            Grid.SetColumn(stackHwCategory, 0);
            gridHardwareDesign.Children.Add(stackHwCategory);

            // Column 1: Hardware Type (with inline + button for adding custom types)
            var stackHwType = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackHwType.Children.Add(new TextBlock { Text = "Hardware Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            var hwTypePanel = new Grid();
            hwTypePanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hwTypePanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Class field; no items are added here. This method only hands it to
            // ShowAddCustomTypeDialog and reads its SelectedItem when training.
            cbDlHwType = new ComboBox { Height = 26 };
            Grid.SetColumn(cbDlHwType, 0);
            hwTypePanel.Children.Add(cbDlHwType);

            // Opens the custom type dialog for the current category; the auto-width grid column
            // keeps it at 26 px beside the star-width combo.
            var btnAddHwType = new System.Windows.Controls.Button
            {
                Content = "+",
                Width = 26,
                Height = 26,
                Padding = new Thickness(0),
                Margin = new Thickness(3, 0, 0, 0),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Add custom hardware type"
            };
            btnAddHwType.Click += (s, ev) =>
            {
                // An unselected category becomes an empty string rather than null before it is
                // passed on.
                string catStr = cbDlHwCategory.SelectedItem != null ? cbDlHwCategory.SelectedItem.ToString() : "";
                // Passes the category text, a null second argument and the type combo to
                // ShowAddCustomTypeDialog.
                ShowAddCustomTypeDialog(catStr, null, cbDlHwType);
            };
            Grid.SetColumn(btnAddHwType, 1);
            hwTypePanel.Children.Add(btnAddHwType);

            stackHwType.Children.Add(hwTypePanel);
            Grid.SetColumn(stackHwType, 1);
            gridHardwareDesign.Children.Add(stackHwType);

            // Column 2: Brand
            var stackHwBrand = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackHwBrand.Children.Add(new TextBlock { Text = "Brand Name", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            var hwBrandPanel = new Grid();
            hwBrandPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hwBrandPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Class field; its items are always rebuilt by refreshBrandList from
            // designLogic.HardwareBrandNames for the selected category.
            cbDlHwBrand = new ComboBox { Height = 26 };
            Grid.SetColumn(cbDlHwBrand, 0);
            hwBrandPanel.Children.Add(cbDlHwBrand);

            // Opens a small modal dialog that adds a brand under the current category.
            var btnAddHwBrand = new System.Windows.Controls.Button
            {
                Content = "+",
                Width = 26,
                Height = 26,
                Padding = new Thickness(0),
                Margin = new Thickness(3, 0, 0, 0),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Add new brand name"
            };
            Grid.SetColumn(btnAddHwBrand, 1);
            hwBrandPanel.Children.Add(btnAddHwBrand);

            stackHwBrand.Children.Add(hwBrandPanel);
            Grid.SetColumn(stackHwBrand, 2);
            gridHardwareDesign.Children.Add(stackHwBrand);

            // Filtering logic for Brand Dropdown
            var refreshBrandList = new Action(() =>
            {
                // Cleared first so brands of a previous category never remain after switching.
                cbDlHwBrand.Items.Clear();
                // The brand list is keyed by the category text; an empty category, a null
                // dictionary or a missing key all leave the combo empty.
                string cat = cbDlHwCategory.SelectedItem != null ? cbDlHwCategory.SelectedItem.ToString() : "";
                // ContainsKey uses whatever comparer the dictionary was created with; a dictionary
                // created by the add-brand handler uses the default, case-sensitive one.
                if (!string.IsNullOrEmpty(cat) && designLogic.HardwareBrandNames != null && designLogic.HardwareBrandNames.ContainsKey(cat))
                {
                    // Brands are added in stored order, so the first brand ever added for a
                    // category becomes the default choice.
                    foreach (var item in designLogic.HardwareBrandNames[cat])
                    {
                        cbDlHwBrand.Items.Add(item);
                    }
                }
                // Preselects the first brand so training has one; when the list is empty nothing
                // is selected and the hardware train handler refuses to save.
                if (cbDlHwBrand.Items.Count > 0)
                {
                    cbDlHwBrand.SelectedIndex = 0;
                }
            });

            // Attached before the initial SelectedIndex so that selecting "Hinges" below already
            // fills the brand list.
            cbDlHwCategory.SelectionChanged += (s, ev) => refreshBrandList();
            // Index 0 selects "Hinges" and raises SelectionChanged, which runs refreshBrandList.
            cbDlHwCategory.SelectedIndex = 0;
            // The category is read when the button is clicked, so the brand is filed under the
            // category selected at that moment.
            btnAddHwBrand.Click += delegate
            {
                string cat = cbDlHwCategory.SelectedItem != null ? cbDlHwCategory.SelectedItem.ToString() : "";
                // An empty category means nothing is selected; the dialog is not opened in that
                // case.
                if (string.IsNullOrEmpty(cat)) { System.Windows.MessageBox.Show("Please select a valid hardware category first.", "Selection Required", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }
                // A modal child of this window, centred on it and not resizable; it is built fresh
                // on every click.
                var win = new System.Windows.Window { Title = "Add Brand to " + cat, Width = 320, Height = 190, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 25, 42)), Owner = this, ResizeMode = System.Windows.ResizeMode.NoResize };
                var p = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(20) };
                p.Children.Add(new System.Windows.Controls.TextBlock { Text = "Brand Name (e.g. Hafele, Godrej, Dorma):", Foreground = System.Windows.Media.Brushes.White, FontSize = 12, Margin = new System.Windows.Thickness(0, 0, 0, 10) });
                // The only input; its text is trimmed before use.
                var txt = new System.Windows.Controls.TextBox { Height = 26, Margin = new System.Windows.Thickness(0, 0, 0, 20), Background = System.Windows.Media.Brushes.Black, Foreground = System.Windows.Media.Brushes.White, BorderBrush = System.Windows.Media.Brushes.DimGray };
                p.Children.Add(txt);
                var btn = new System.Windows.Controls.Button { Content = "Save Brand", Height = 28, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)), Foreground = System.Windows.Media.Brushes.White, FontWeight = System.Windows.FontWeights.Bold, Cursor = System.Windows.Input.Cursors.Hand };
                btn.Click += delegate
                {
                    // Surrounding spaces are dropped, so "  Dorma " would be stored as "Dorma".
                    string newName = txt.Text.Trim();
                    // Blank input returns without closing the dialog, so the user can type again.
                    if (string.IsNullOrEmpty(newName)) return;
                    // The dictionary and the category's list are created on demand, so the first
                    // brand for a category needs no prior setup.
                    if (designLogic.HardwareBrandNames == null) designLogic.HardwareBrandNames = new Dictionary<string, List<string>>();
                    if (!designLogic.HardwareBrandNames.ContainsKey(cat)) designLogic.HardwareBrandNames[cat] = new List<string>();

                    bool exists = false;
                    // The check is case-insensitive: with "Dorma" stored, entering "DORMA" sets
                    // exists and adds nothing.
                    foreach (string item in designLogic.HardwareBrandNames[cat])
                    {
                        if (string.Equals(item, newName, StringComparison.OrdinalIgnoreCase)) exists = true;
                    }

                    // Only a genuinely new name is added and written out through
                    // SaveDesignLogicSettings; a duplicate skips both.
                    if (!exists)
                    {
                        designLogic.HardwareBrandNames[cat].Add(newName);
                        SaveDesignLogicSettings();
                    }

                    // Rebuilding first is needed because refreshBrandList selects index 0; the
                    // typed name is selected only afterwards.
                    refreshBrandList();
                    cbDlHwBrand.SelectedItem = newName;
                    // Closing the dialog returns control to the ShowDialog call below.
                    win.Close();
                };
                p.Children.Add(btn);
                win.Content = p;
                // ShowDialog blocks until the dialog closes, so the Click handler finishes only
                // after the brand has been added or the dialog dismissed.
                win.ShowDialog();
            };

            // Rebuilds the brand list for the current category once more, by the same path as a
            // category change.
            refreshBrandList();
            stackHardwareDesign.Children.Add(gridHardwareDesign);

            // Add / Train button
            btnSaveHwModel = new System.Windows.Controls.Button
            {
                Content = "➕   Add / Train Hardware Design Model",
                Height = 30,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Its Click handler, attached later, requires a selected brand and opens the hardware
            // training window for the category, type and brand.
            stackHardwareDesign.Children.Add(btnSaveHwModel);

            cardHardwareDesign.Content = stackHardwareDesign;
            leftPanel.Children.Add(cardHardwareDesign);

            // =========================================================================
            // SECTION 4B: TRAINED HARDWARE DESIGN MODELS DATABASE
            // =========================================================================
            var cardHardwareModels = CreateCard("");
            
            // Custom card header: the card was created with an empty title because its Header is
            // replaced below by this grid, which puts the title on the left and the filter button
            // in an auto-width column on the right.
            var gridHwHeader = new Grid { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
            gridHwHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHwHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Stands in for the card title that would normally come from CreateCard.
            var lblHwModelsHeader = new TextBlock
            {
                Text = "Trained Hardware Design Models Database",
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(lblHwModelsHeader, 0);
            gridHwHeader.Children.Add(lblHwModelsHeader);

            // Filter Dropdown Button
            btnHwFilter = new System.Windows.Controls.Button
            {
                Content = "🔍 Filter ▾",
                Height = 24,
                Padding = new Thickness(10, 2, 10, 2),
                FontSize = 10.5,
                FontWeight = FontWeights.SemiBold,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(38, 38, 55)),
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 240)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 2, 0)
            };
            // The filter button's Click toggles hwFilterPopup open and closed.
            Grid.SetColumn(btnHwFilter, 1);
            gridHwHeader.Children.Add(btnHwFilter);

            // Replaces the empty header given by CreateCard("").
            cardHardwareModels.Header = gridHwHeader;

            // Holds the hardware list and its edit and delete row.
            var stackHwModels = new StackPanel();

            // Modal Popup Dropdown Panel
            hwFilterPopup = new System.Windows.Controls.Primitives.Popup
            {
                PlacementTarget = btnHwFilter,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = true,
                AllowsTransparency = true,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade
            };

            // Content of the filter popup. The popup has StaysOpen set, so clicking elsewhere does
            // not close it; it closes only through the filter button, the ✕ button, Done or Reset.
            var popupBorder = new Border
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(24, 24, 36)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 10, 12, 10),
                Width = 230,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = System.Windows.Media.Colors.Black,
                    BlurRadius = 14,
                    ShadowDepth = 4,
                    Opacity = 0.6
                }
            };

            // Stacks the popup header, separator, four filter fields, the count label and the
            // action buttons in that order.
            var popupContentStack = new StackPanel();
            // The ✕ button is docked right and added first, so the title fills the rest of the
            // header line.
            var popupHeaderPanel = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            
            // Its Click handler only closes the popup; the selected filter values stay.
            var btnClearHwFilter = new System.Windows.Controls.Button
            {
                Content = "✕",
                Width = 20,
                Height = 20,
                Background = System.Windows.Media.Brushes.Transparent,
                Foreground = System.Windows.Media.Brushes.LightGray,
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(btnClearHwFilter, Dock.Right);
            popupHeaderPanel.Children.Add(btnClearHwFilter);

            var lblFilterTitle = new TextBlock { Text = "🔍 Filter Models", FontWeight = FontWeights.Bold, FontSize = 11.5, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)), VerticalAlignment = VerticalAlignment.Center };
            popupHeaderPanel.Children.Add(lblFilterTitle);
            popupContentStack.Children.Add(popupHeaderPanel);

            // One-pixel line between the popup title and its fields.
            var separator = new Border { Height = 1, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 45, 65)), Margin = new Thickness(0, 0, 0, 8) };
            popupContentStack.Children.Add(separator);

            // The four filter combos cascade in this order: each offers only the values found
            // under the choices above it.
            cbFilterHwCategory = new ComboBox { Height = 24 };
            cbFilterHwType = new ComboBox { Height = 24 };
            cbFilterHwModel = new ComboBox { Height = 24 };
            cbFilterHwDoorModel = new ComboBox { Height = 24 };

            // Small helper that wraps a label and a combo in a StackPanel with the popup's
            // spacing.
            var createFilterField = new Func<string, ComboBox, StackPanel>((labelText, combo) =>
            {
                var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
                panel.Children.Add(new TextBlock { Text = labelText, Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 9.5, Margin = new Thickness(0, 0, 0, 2) });
                panel.Children.Add(combo);
                return panel;
            });

            // Category filter, compared with HardwareModelDesign.Category.
            popupContentStack.Children.Add(createFilterField("Category:", cbFilterHwCategory));
            popupContentStack.Children.Add(createFilterField("Type:", cbFilterHwType));
            // The field labelled "Model:" is filled from and compared with the ModelName property
            // of each hardware entry.
            popupContentStack.Children.Add(createFilterField("Model:", cbFilterHwModel));
            // Filters on the DoorModelName property of hardware entries.
            popupContentStack.Children.Add(createFilterField("Door Model:", cbFilterHwDoorModel));

            // Before any filtering the label shows the plain total; a null list counts as 0. After
            // a filter is chosen it reads "Showing N of M".
            lblHwFilterCount = new TextBlock
            {
                Text = "Total " + (designLogic.HardwareModels?.Count ?? 0) + " trained models",
                FontSize = 10,
                Foreground = System.Windows.Media.Brushes.LightGray,
                Margin = new Thickness(0, 2, 0, 8),
                TextWrapping = TextWrapping.Wrap
            };
            popupContentStack.Children.Add(lblHwFilterCount);

            var popupActionGroup = new Grid();
            popupActionGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            popupActionGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Resets all four filters to their "All ..." entry, applies once and closes the popup.
            btnResetHwFilter = new System.Windows.Controls.Button { Content = "↺ Reset", Height = 24, Margin = new Thickness(0, 0, 3, 0), Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 45, 60)), Foreground = Brushes.White, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, FontSize = 10.5 };
            Grid.SetColumn(btnResetHwFilter, 0);
            popupActionGroup.Children.Add(btnResetHwFilter);

            // Only closes the popup; every choice was applied when it was made.
            var btnClosePopup = new System.Windows.Controls.Button { Content = "Done", Height = 24, Margin = new Thickness(3, 0, 0, 0), Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)), Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, FontSize = 10.5 };
            Grid.SetColumn(btnClosePopup, 1);
            popupActionGroup.Children.Add(btnClosePopup);

            popupContentStack.Children.Add(popupActionGroup);
            popupBorder.Child = popupContentStack;
            hwFilterPopup.Child = popupBorder;
            // The popup is placed in the header grid; a Popup draws its child in a separate
            // window, so it takes no space in the header layout and is positioned below
            // btnHwFilter.
            gridHwHeader.Children.Add(hwFilterPopup);

            // Class field. Its items can be either every hardware model or only the filtered
            // subset, so its positions do not always match designLogic.HardwareModels, which is
            // why edit and delete look the entry up in filteredHardwareModels.
            lbHwModels = new ListBox
            {
                Height = 150,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 30)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 55, 75)),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Same virtualisation setup as the other lists, bounded by its fixed Height.
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(lbHwModels, true);
            System.Windows.Controls.VirtualizingPanel.SetVirtualizationMode(lbHwModels, System.Windows.Controls.VirtualizationMode.Recycling);
            System.Windows.Controls.ScrollViewer.SetIsDeferredScrollingEnabled(lbHwModels, false);

            stackHwModels.Children.Add(lbHwModels);

            var gridHwActions = new Grid();
            gridHwActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHwActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnEditHw = new System.Windows.Controls.Button
            {
                Content = "✏   Edit Selected Hardware Design",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditHw, 0);
            gridHwActions.Children.Add(btnEditHw);

            // Removes the selected HardwareModelDesign object itself, not an index, so it works
            // while the list shows a filtered subset.
            btnDeleteHw = new System.Windows.Controls.Button
            {
                Content = "🗑️  Delete",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(btnDeleteHw, 1);
            gridHwActions.Children.Add(btnDeleteHw);

            stackHwModels.Children.Add(gridHwActions);
            cardHardwareModels.Content = stackHwModels;
            leftPanel.Children.Add(cardHardwareModels);
            
            // =========================================================================
            // SHOP DRAWING DESIGN MODELS SECTION 5A: TRAINING & DESIGN RULES
            // =========================================================================
            var cardSdDesign = CreateTrainingCard("Shop Drawing - Design Models");
            var stackSdDesign = new StackPanel();

            // Five equal columns: category, door type, selection or core infill (sharing column
            // 2), skin type and bottom type.
            var gridSd = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridSd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Column 0: Category
            var stackSdCategory = new StackPanel { Margin = new Thickness(0, 0, 5, 10) };
            stackSdCategory.Children.Add(new TextBlock { Text = "Category", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // No initial selection here; index 0 is selected only after its SelectionChanged
            // handler and refreshTrainedSdModels have been set up.
            cbDlSdCategory = new ComboBox { Height = 26 };
            cbDlSdCategory.Items.Add("Door Model");
            cbDlSdCategory.Items.Add("Hardware");
            cbDlSdCategory.Items.Add("Specification");
            stackSdCategory.Children.Add(cbDlSdCategory);
            Grid.SetRow(stackSdCategory, 0);
            Grid.SetColumn(stackSdCategory, 0);
            gridSd.Children.Add(stackSdCategory);

            // Column 1: Door Type
            stackPanelSdDoorType = new StackPanel { Margin = new Thickness(5, 0, 5, 10), Visibility = System.Windows.Visibility.Collapsed };
            // Starts collapsed, like every field but Category; the category handler shows it only
            // for "Door Model".
            stackPanelSdDoorType.Children.Add(new TextBlock { Text = "Door Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            cbDlSdDoorType = new ComboBox { Height = 26 };
            cbDlSdDoorType.Items.Add("Swinging Door");
            cbDlSdDoorType.Items.Add("Sliding Door");
            cbDlSdDoorType.SelectedIndex = 0;
            stackPanelSdDoorType.Children.Add(cbDlSdDoorType);
            Grid.SetRow(stackPanelSdDoorType, 0);
            Grid.SetColumn(stackPanelSdDoorType, 1);
            gridSd.Children.Add(stackPanelSdDoorType);

            // Column 2: Selection
            stackPanelSdSel = new StackPanel { Margin = new Thickness(5, 0, 5, 10), Visibility = System.Windows.Visibility.Collapsed };
            stackPanelSdSel.Children.Add(new TextBlock { Text = "Selection", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // Starts empty; the category handler refills it from the categories of cbDlHwCategory
            // each time "Hardware" is chosen.
            cbDlSdSelection = new ComboBox { Height = 26 };
            stackPanelSdSel.Children.Add(cbDlSdSelection);
            Grid.SetRow(stackPanelSdSel, 0);
            Grid.SetColumn(stackPanelSdSel, 2);
            gridSd.Children.Add(stackPanelSdSel);

            // Column 2: Core Infill (shares the column with Selection)
            stackPanelSdCoreInfill = new StackPanel { Margin = new Thickness(5, 0, 5, 10), Visibility = System.Windows.Visibility.Collapsed };
            // Placed in the same grid cell as Selection; the category handler never makes both
            // visible together.
            stackPanelSdCoreInfill.Children.Add(new TextBlock { Text = "Core Infill", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            // The selected text is stored verbatim as CoreInfill on the shop drawing entry.
            cbDlSdCoreInfill = new ComboBox { Height = 26 };
            cbDlSdCoreInfill.Items.Add("Honey Comb");
            cbDlSdCoreInfill.Items.Add("Rockwool");
            cbDlSdCoreInfill.Items.Add("Polyurethane");
            cbDlSdCoreInfill.Items.Add("None");
            cbDlSdCoreInfill.SelectedIndex = 0;
            stackPanelSdCoreInfill.Children.Add(cbDlSdCoreInfill);
            Grid.SetRow(stackPanelSdCoreInfill, 0);
            Grid.SetColumn(stackPanelSdCoreInfill, 2);
            gridSd.Children.Add(stackPanelSdCoreInfill);

            // Column 3: Skin Type
            stackPanelSdSkinType = new StackPanel { Margin = new Thickness(5, 0, 0, 10), Visibility = System.Windows.Visibility.Collapsed };
            // Skin type of a shop drawing door model; only visible and only used for "Door Model".
            stackPanelSdSkinType.Children.Add(new TextBlock { Text = "Skin Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            cbDlSdSkinType = new ComboBox { Height = 26 };
            cbDlSdSkinType.Items.Add("Single skin");
            cbDlSdSkinType.Items.Add("Double skin");
            cbDlSdSkinType.SelectedIndex = 0;
            stackPanelSdSkinType.Children.Add(cbDlSdSkinType);
            Grid.SetRow(stackPanelSdSkinType, 0);
            Grid.SetColumn(stackPanelSdSkinType, 3);
            gridSd.Children.Add(stackPanelSdSkinType);

            // Column 4: Bottom Type
            stackPanelSdBottomType = new StackPanel { Margin = new Thickness(5, 0, 0, 10), Visibility = System.Windows.Visibility.Collapsed };
            // Bottom type of a shop drawing door model; only visible and only used for "Door
            // Model".
            stackPanelSdBottomType.Children.Add(new TextBlock { Text = "Bottom Type", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 0, 0, 3) });
            cbDlSdBottomType = new ComboBox { Height = 26 };
            cbDlSdBottomType.Items.Add("Under cut");
            cbDlSdBottomType.Items.Add("Bottom frame");
            cbDlSdBottomType.SelectedIndex = 0;
            stackPanelSdBottomType.Children.Add(cbDlSdBottomType);
            Grid.SetRow(stackPanelSdBottomType, 0);
            Grid.SetColumn(stackPanelSdBottomType, 4);
            gridSd.Children.Add(stackPanelSdBottomType);

            stackSdDesign.Children.Add(gridSd);

            // Add / Train Action Button
            var btnSaveSdModel = new System.Windows.Controls.Button
            {
                Content = "➕   Add / Train Shop Drawing Model",
                Height = 30,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Its caption is rewritten by the category handler, and its Click handler opens the
            // training window for the chosen category and stores the result in ShopDrawingModels.
            stackSdDesign.Children.Add(btnSaveSdModel);

            cardSdDesign.Content = stackSdDesign;
            leftPanel.Children.Add(cardSdDesign);

            // =========================================================================
            // SHOP DRAWING DESIGN MODELS SECTION 5B: TRAINED MODELS DATABASE
            // =========================================================================
            var cardSdModels = CreateCard("Trained Shop Drawing Models Database");
            var stackSdModels = new StackPanel();

            // Holds one line per shop drawing model in designLogic order, which index-based delete
            // depends on.
            lbSdModels = new ListBox
            {
                Height = 150,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 30)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 10)
            };
            System.Windows.Controls.VirtualizingPanel.SetIsVirtualizing(lbSdModels, true);
            System.Windows.Controls.VirtualizingPanel.SetVirtualizationMode(lbSdModels, System.Windows.Controls.VirtualizationMode.Recycling);
            System.Windows.Controls.ScrollViewer.SetIsDeferredScrollingEnabled(lbSdModels, false);

            stackSdModels.Children.Add(lbSdModels);

            var gridSdActions = new Grid();
            gridSdActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridSdActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var btnEditSd = new System.Windows.Controls.Button
            {
                Content = "✏   Edit Selected SD Design",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(btnEditSd, 0);
            gridSdActions.Children.Add(btnEditSd);

            var btnDeleteSd = new System.Windows.Controls.Button
            {
                Content = "🗑️  Delete",
                Height = 28,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(btnDeleteSd, 1);
            gridSdActions.Children.Add(btnDeleteSd);

            stackSdModels.Children.Add(gridSdActions);
            cardSdModels.Content = stackSdModels;
            leftPanel.Children.Add(cardSdModels);

            // Declared as null first so the category handler, attached just below, can capture the
            // variable; the real delegate is assigned afterwards and the handler checks for null
            // before calling it.
            System.Action refreshTrainedSdModels = null;

            // Dropdown change handler for Category tab switching
            cbDlSdCategory.SelectionChanged += delegate
            {
                // An unselected category becomes an empty string, which matches no branch and
                // leaves visibility unchanged.
                string cat = cbDlSdCategory.SelectedItem != null ? cbDlSdCategory.SelectedItem.ToString() : "";
                // "Door Model" shows door type, core infill, skin and bottom type and hides
                // Selection.
                if (cat == "Door Model")
                {
                    stackPanelSdDoorType.Visibility = System.Windows.Visibility.Visible;
                    stackPanelSdSel.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdCoreInfill.Visibility = System.Windows.Visibility.Visible;
                    stackPanelSdSkinType.Visibility = System.Windows.Visibility.Visible;
                    stackPanelSdBottomType.Visibility = System.Windows.Visibility.Visible;
                    btnSaveSdModel.Content = "➕   Add / Train Shop Drawing Model";
                }
                else if (cat == "Hardware")
                {
                    stackPanelSdDoorType.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdSel.Visibility = System.Windows.Visibility.Visible;
                    stackPanelSdCoreInfill.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdSkinType.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdBottomType.Visibility = System.Windows.Visibility.Collapsed;
                    btnSaveSdModel.Content = "➕   Add / Train Shop Drawing Model";

                    // Cleared and rebuilt on every switch to "Hardware", so it follows the current
                    // hardware category list of the hardware card.
                    cbDlSdSelection.Items.Clear();
                    if (cbDlHwCategory.Items != null)
                    {
                        foreach (var item in cbDlHwCategory.Items)
                        {
                            cbDlSdSelection.Items.Add(item);
                        }
                    }
                    // The first category is preselected when there is one; with none the save
                    // handler stops on its empty-selection check.
                    if (cbDlSdSelection.Items.Count > 0)
                    {
                        cbDlSdSelection.SelectedIndex = 0;
                    }
                }
                else if (cat == "Specification")
                {
                    // "Specification" hides every optional field, relabels the train button and
                    // refreshes the list of trained shop drawing models.
                    stackPanelSdDoorType.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdSel.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdCoreInfill.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdSkinType.Visibility = System.Windows.Visibility.Collapsed;
                    stackPanelSdBottomType.Visibility = System.Windows.Visibility.Collapsed;
                    btnSaveSdModel.Content = "✏️   Edit & Update Specification Models";
                    // Guards against the handler running before the delegate is assigned; in this
                    // method the first selection happens after the assignment.
                    if (refreshTrainedSdModels != null)
                    {
                        refreshTrainedSdModels();
                    }
                }
            };

            // --- SHOP DRAWING DESIGN MODELS FUNCTIONS ---
            // The list shows one formatted line per entry, in stored order, and the three buttons
            // open the training window, or delete after a confirmation, and save.
            refreshTrainedSdModels = RefreshTrainedSdModels;
            btnSaveSdModel.Click += BtnSdTrainModel_Click;
            btnEditSd.Click += BtnSdEditModel_Click;
            btnDeleteSd.Click += BtnSdDeleteModel_Click;

            // Trigger initial shop drawing UI state after callbacks are defined
            cbDlSdCategory.SelectedIndex = 0;

            // =========================================================================
            // CARD 6: RIGHT COLUMN - Visual active live dynamic clearances
            // =========================================================================
            var rightPanel = new StackPanel { Margin = new Thickness(15, 0, 0, 0) };
            // Column 1 of grid3, the narrower 0.8 share, holding the clearance card.
            Grid.SetColumn(rightPanel, 1);
            grid3.Children.Add(rightPanel);

            // Every editor in this card is written back to designLogic only by the header Save
            // button.
            var cardClearances = CreateCard("Glass Panels & Clearance Rules");
            // Sections stack in order: glass limits, leaf and frame, hinges, lock and handle, then
            // custom hardware heights.
            var clearanceStack = new StackPanel();

            // --- Glass Panel Rule ---
            clearanceStack.Children.Add(new TextBlock
            {
                Text = "GLASS PANEL POSITION LIMITS",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Four columns, the last one 1.2 stars wide for its longer label: with 460 px the
            // widths are 110, 110, 110 and 132 px.
            var gridGlass = new Grid { Margin = new Thickness(0, 0, 0, 15) };
            gridGlass.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridGlass.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridGlass.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridGlass.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });

            var stackGlassTop = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackGlassTop.Children.Add(new TextBlock { Text = "Min Top (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Class field; shows the stored value through ToString in the current culture, and
            // Save reads it back with double.Parse, so text that does not parse stops the whole
            // Save.
            txtDlGlassMinTop = new System.Windows.Controls.TextBox { Text = designLogic.GlassMinMarginTop.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackGlassTop.Children.Add(txtDlGlassMinTop);
            Grid.SetColumn(stackGlassTop, 0);
            gridGlass.Children.Add(stackGlassTop);

            var stackGlassBottom = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackGlassBottom.Children.Add(new TextBlock { Text = "Min Bottom (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Read back with double.Parse on Save, like the top margin.
            txtDlGlassMinBottom = new System.Windows.Controls.TextBox { Text = designLogic.GlassMinMarginBottom.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackGlassBottom.Children.Add(txtDlGlassMinBottom);
            Grid.SetColumn(stackGlassBottom, 1);
            gridGlass.Children.Add(stackGlassBottom);

            var stackGlassSides = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackGlassSides.Children.Add(new TextBlock { Text = "Min Sides (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Read back with double.Parse on Save; stored in GlassMinMarginSides.
            txtDlGlassMinSides = new System.Windows.Controls.TextBox { Text = designLogic.GlassMinMarginSides.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackGlassSides.Children.Add(txtDlGlassMinSides);
            Grid.SetColumn(stackGlassSides, 2);
            gridGlass.Children.Add(stackGlassSides);

            var stackGlassHeight = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackGlassHeight.Children.Add(new TextBlock { Text = "Glass panel height (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Unlike the three margins, Save reads this box with TryParse, so text that does not
            // parse leaves GlassPanelHeight unchanged instead of aborting.
            txtDlGlassPanelHeight = new System.Windows.Controls.TextBox { Text = designLogic.GlassPanelHeight.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackGlassHeight.Children.Add(txtDlGlassPanelHeight);
            Grid.SetColumn(stackGlassHeight, 3);
            gridGlass.Children.Add(stackGlassHeight);

            clearanceStack.Children.Add(gridGlass);

            // --- Leaf & Frame Clearance ---
            clearanceStack.Children.Add(new TextBlock
            {
                Text = "LEAF & FRAME CLEARANCE",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Four equal columns for the leaf and frame clearances.
            var gridLeaf = new Grid { Margin = new Thickness(0, 0, 0, 15) };
            gridLeaf.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridLeaf.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridLeaf.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridLeaf.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var stackLTop = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackLTop.Children.Add(new TextBlock { Text = "Top Gap (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in LeafTopClearance; parsed with double.Parse on Save.
            txtDlTopClearance = new System.Windows.Controls.TextBox { Text = designLogic.LeafTopClearance.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackLTop.Children.Add(txtDlTopClearance);
            Grid.SetColumn(stackLTop, 0);
            gridLeaf.Children.Add(stackLTop);

            var stackLSide = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackLSide.Children.Add(new TextBlock { Text = "Side Gaps (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in LeafSideClearance; parsed with double.Parse on Save.
            txtDlSideClearance = new System.Windows.Controls.TextBox { Text = designLogic.LeafSideClearance.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackLSide.Children.Add(txtDlSideClearance);
            Grid.SetColumn(stackLSide, 1);
            gridLeaf.Children.Add(stackLSide);

            var stackLBetween = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackLBetween.Children.Add(new TextBlock { Text = "Leaf Between Gap", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in LeafBetweenGap; parsed with double.Parse on Save.
            txtDlLeafBetweenGap = new System.Windows.Controls.TextBox { Text = designLogic.LeafBetweenGap.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackLBetween.Children.Add(txtDlLeafBetweenGap);
            Grid.SetColumn(stackLBetween, 2);
            gridLeaf.Children.Add(stackLBetween);

            var stackLFrame = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackLFrame.Children.Add(new TextBlock { Text = "Frame Face Width", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in FrameFaceWidth; parsed with double.Parse on Save.
            txtDlFrameFaceWidth = new System.Windows.Controls.TextBox { Text = designLogic.FrameFaceWidth.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackLFrame.Children.Add(txtDlFrameFaceWidth);
            Grid.SetColumn(stackLFrame, 3);
            gridLeaf.Children.Add(stackLFrame);

            clearanceStack.Children.Add(gridLeaf);

            // --- Hinges Clearance ---
            clearanceStack.Children.Add(new TextBlock
            {
                Text = "HINGES HARDWARE CLEARANCE",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Three equal columns for the three hinge offsets.
            var gridHinge = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridHinge.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHinge.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridHinge.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var stackHTop = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackHTop.Children.Add(new TextBlock { Text = "Top Hinge Offset", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in HingeTopOffset; parsed with double.Parse on Save.
            txtDlHingeTop = new System.Windows.Controls.TextBox { Text = designLogic.HingeTopOffset.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackHTop.Children.Add(txtDlHingeTop);
            Grid.SetColumn(stackHTop, 0);
            gridHinge.Children.Add(stackHTop);

            var stackHBottom = new StackPanel { Margin = new Thickness(5, 0, 5, 0) };
            stackHBottom.Children.Add(new TextBlock { Text = "Bottom Hinge", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in HingeBottomOffset; parsed with double.Parse on Save.
            txtDlHingeBottom = new System.Windows.Controls.TextBox { Text = designLogic.HingeBottomOffset.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackHBottom.Children.Add(txtDlHingeBottom);
            Grid.SetColumn(stackHBottom, 1);
            gridHinge.Children.Add(stackHBottom);

            var stackHTop2 = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackHTop2.Children.Add(new TextBlock { Text = "Top Second Hinges", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Stored in HingeTopSecondOffset; parsed with double.Parse on Save.
            txtDlHingeTopSecond = new System.Windows.Controls.TextBox { Text = designLogic.HingeTopSecondOffset.ToString(), Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackHTop2.Children.Add(txtDlHingeTopSecond);
            Grid.SetColumn(stackHTop2, 2);
            gridHinge.Children.Add(stackHTop2);

            clearanceStack.Children.Add(gridHinge);

            // --- Lock & Handle Default Heights ---
            clearanceStack.Children.Add(new TextBlock
            {
                Text = "DEFAULT LOCK & HANDLE CLEARANCE",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 5, 0, 8)
            });

            // Two equal columns for the default lock and handle heights.
            var gridLockHandle = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            gridLockHandle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridLockHandle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var stackLockDefault = new StackPanel { Margin = new Thickness(0, 0, 5, 0) };
            stackLockDefault.Children.Add(new TextBlock { Text = "Default Lock Height (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // A stored height of zero or less is shown as 1000, so with LockDefaultHeight at 0 the
            // box reads 1000 and the next Save writes 1000.
            txtDlLockDefaultHeight = new System.Windows.Controls.TextBox { Text = designLogic.LockDefaultHeight > 0 ? designLogic.LockDefaultHeight.ToString() : "1000", Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackLockDefault.Children.Add(txtDlLockDefaultHeight);
            Grid.SetColumn(stackLockDefault, 0);
            gridLockHandle.Children.Add(stackLockDefault);

            var stackHandleDefault = new StackPanel { Margin = new Thickness(5, 0, 0, 0) };
            stackHandleDefault.Children.Add(new TextBlock { Text = "Default Handle Height (mm)", Foreground = Brushes.LightGray, FontSize = 9, Margin = new Thickness(0, 0, 0, 3) });
            // Same rule as the lock height: values of zero or less are shown as 1000.
            txtDlHandleDefaultHeight = new System.Windows.Controls.TextBox { Text = designLogic.HandleDefaultHeight > 0 ? designLogic.HandleDefaultHeight.ToString() : "1000", Height = 24, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            stackHandleDefault.Children.Add(txtDlHandleDefaultHeight);
            Grid.SetColumn(stackHandleDefault, 1);
            gridLockHandle.Children.Add(stackHandleDefault);

            clearanceStack.Children.Add(gridLockHandle);

            // --- Custom Hardware Clearance Heights ---
            var hwHeader = new DockPanel { Margin = new Thickness(0, 10, 0, 5), LastChildFill = false };
            // Appends a blank custom height row through AddClearanceRow(null).
            var btnAddClearance = new System.Windows.Controls.Button
            {
                Content = "➕  Add Clearance",
                Padding = new Thickness(10, 0, 10, 0),
                Height = 22,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            // Docked right and added first; with LastChildFill off, the title after it keeps its
            // natural width instead of stretching.
            DockPanel.SetDock(btnAddClearance, Dock.Right);
            hwHeader.Children.Add(btnAddClearance);
            // The section title is the second child and sits on the left of the header.
            hwHeader.Children.Add(new TextBlock
            {
                Text = "CUSTOM HARDWARE HEIGHTS",
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(165, 180, 252)),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            });
            // The header goes in before the row container so the rows appear beneath it.
            clearanceStack.Children.Add(hwHeader);

            // Class field holding one row per custom hardware height. Save reads only its Grid
            // children whose Tag is a five-element object array of category combo, type combo and
            // three text boxes, in that order.
            panelDlHwClearances = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
            clearanceStack.Children.Add(panelDlHwClearances);

            // Load existing hardware clearance heights
            if (designLogic.HardwareClearances != null)
            {
                foreach (var hcr in designLogic.HardwareClearances)
                {
                    // One row is built per stored HardwareClearanceHeight; a null list adds none.
                    AddClearanceRow(hcr);
                }
            }

            // Passing null builds an empty row; it reaches designLogic only when Save rebuilds
            // HardwareClearances from all rows.
            btnAddClearance.Click += (s, ev) => AddClearanceRow(null);

            // The card takes the assembled clearance stack as its content.
            cardClearances.Content = clearanceStack;
            rightPanel.Children.Add(cardClearances);

            // =========================================================================
            // THE CONNECTIVITY / DATABASE LIVE ENGINE LOGIC
            // =========================================================================
            // Train opens the training window for the selected combination and Delete asks before
            // removing and saving. Edit and the vision panel, transom and hardware buttons are wired
            // by SetupDesignLogicTrainingUI below.
            btnDlTrainModel.Click += BtnTrainDlModel_Click;
            btnDeleteModel.Click += BtnDeleteDlModel_Click;

            // Both buttons only close the popup.
            btnClearHwFilter.Click += (s, ev) => { hwFilterPopup.IsOpen = false; };
            btnClosePopup.Click += (s, ev) => { hwFilterPopup.IsOpen = false; };
            // The arrow of the filter button follows the popup; the filter button rebuilds the
            // options before it opens the popup, and the four combos and Reset are wired by
            // SetupDesignLogicTrainingUI below, which filters the list on every choice.
            hwFilterPopup.Opened += HwFilterPopup_Opened;
            hwFilterPopup.Closed += HwFilterPopup_Closed;
            btnHwFilter.Click += BtnHwFilterToggle_Click;

            // SAVE ALL DESIGN RULES AND CLEARANCES
            button.Click += (s, ev) =>
            {
                // Every step runs in one try, so any failure shows the message and skips the save.
                try
                {
                    // double.Parse uses the current culture and throws on empty or non-numeric
                    // text; a failing box ends the handler there, leaving earlier assignments in
                    // designLogic and saving nothing.
                    designLogic.GlassMinMarginTop = double.Parse(txtDlGlassMinTop.Text);
                    designLogic.GlassMinMarginBottom = double.Parse(txtDlGlassMinBottom.Text);
                    designLogic.GlassMinMarginSides = double.Parse(txtDlGlassMinSides.Text);
                    designLogic.LeafTopClearance = double.Parse(txtDlTopClearance.Text);
                    designLogic.LeafSideClearance = double.Parse(txtDlSideClearance.Text);
                    designLogic.LeafBetweenGap = double.Parse(txtDlLeafBetweenGap.Text);
                    designLogic.FrameFaceWidth = double.Parse(txtDlFrameFaceWidth.Text);
                    designLogic.HingeTopOffset = double.Parse(txtDlHingeTop.Text);
                    designLogic.HingeBottomOffset = double.Parse(txtDlHingeBottom.Text);
                    designLogic.HingeTopSecondOffset = double.Parse(txtDlHingeTopSecond.Text);

                    double glassHeight = 1400;
                    // TryParse gives 0 on failure, but the property is assigned only on success,
                    // so a bad value leaves the stored glass height unchanged; the lock and handle
                    // heights follow the same rule.
                    if (txtDlGlassPanelHeight != null && double.TryParse(txtDlGlassPanelHeight.Text, out glassHeight))
                    {
                        designLogic.GlassPanelHeight = glassHeight;
                    }
                    double lockHeight = 1000;
                    if (txtDlLockDefaultHeight != null && double.TryParse(txtDlLockDefaultHeight.Text, out lockHeight))
                    {
                        designLogic.LockDefaultHeight = lockHeight;
                    }
                    double handleHeight = 1000;
                    if (txtDlHandleDefaultHeight != null && double.TryParse(txtDlHandleDefaultHeight.Text, out handleHeight))
                    {
                        designLogic.HandleDefaultHeight = handleHeight;
                    }

                    // Each clearance row keeps its editors in Tag: category, type, height, top max height, third height
                    var clearances = new List<HardwareClearanceHeight>();
                    // HardwareClearances is rebuilt from the rows currently in the panel, so rows
                    // removed from the panel disappear from the saved list.
                    if (panelDlHwClearances != null)
                    {
                        foreach (UIElement child in panelDlHwClearances.Children)
                        {
                            // Children that are not a Grid, or that have no Tag, are skipped.
                            var row = child as Grid;
                            if (row != null && row.Tag != null)
                            {
                                var editors = row.Tag as object[];
                                // Only an object array of exactly five editors of the expected
                                // types counts as a row.
                                if (editors != null && editors.Length == 5)
                                {
                                    var cbCategory = editors[0] as ComboBox;
                                    var cbType = editors[1] as ComboBox;
                                    var txtHeight = editors[2] as System.Windows.Controls.TextBox;
                                    var txtTopMax = editors[3] as System.Windows.Controls.TextBox;
                                    var txtThird = editors[4] as System.Windows.Controls.TextBox;
                                    if (cbCategory != null && cbType != null && txtHeight != null && txtTopMax != null && txtThird != null)
                                    {
                                        // A missing category or type selection is stored as an
                                        // empty string.
                                        string category = cbCategory.SelectedItem != null ? cbCategory.SelectedItem.ToString() : "";
                                        string type = cbType.SelectedItem != null ? cbType.SelectedItem.ToString() : "";
                                        double height = 0;
                                        // Text that does not parse is stored as 0; "abc" in the
                                        // height box gives Height 0.
                                        double.TryParse(txtHeight.Text, out height);
                                        double topMax = 0;
                                        double.TryParse(txtTopMax.Text, out topMax);
                                        double third = 0;
                                        double.TryParse(txtThird.Text, out third);
                                        clearances.Add(new HardwareClearanceHeight { Category = category, Type = type, Height = height, TopMaxHeight = topMax, ThirdHeight = third });
                                    }
                                }
                            }
                        }
                    }
                    // Replaces the previous list as a whole, in panel order.
                    designLogic.HardwareClearances = clearances;

                    // Saves everything only after all boxes and rows were read.
                    SaveDesignLogicSettings();
                    System.Windows.MessageBox.Show("All design rules, clearances, and trained door models saved successfully!",
                        "Settings Saved", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    // Shows the exception message; values assigned before the failure remain in
                    // designLogic.
                    System.Windows.MessageBox.Show("Error saving settings: " + ex.Message);
                }
            };

            // Refresh the infill materials when the tab selection changes
            tabControl.SelectionChanged += (s, ev) =>
            {
                // SelectionChanged bubbles up from combos and lists inside the tabs too; comparing
                // OriginalSource with tabControl keeps those from rebuilding the infill list.
                if (ev.OriginalSource == tabControl) RefreshDlInfillList();
            };

            // The training, filter and lock handlers of the earlier controller, on the controls above.
            SetupDesignLogicTrainingUI();

            // Initial population of all lists and lock state
            RefreshDlInfillList();
            // The lists are filled only after all handlers and delegates exist, so each list shows
            // the stored models when the tab first appears.
            RefreshTrainedModels();
            RefreshVPModels();
            RefreshTransomModels();
            UpdateHwFilterOptions();
            RefreshHardwareModelList();
            refreshTrainedSdModels();
            // Applied last so the lock state covers every control already built and sets the lock
            // button's first caption.
            applyLockState(designLogic.IsLocked);

            // The caller receives the viewer, which holds the whole tab.
            return scroll;
        }

        #endregion
    }
}
