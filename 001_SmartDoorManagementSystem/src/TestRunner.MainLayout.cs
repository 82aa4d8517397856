/*
 * Builds the main window's whole visual tree in code and wires how switching between its sections
 * behaves. Seven tab pages are created with their headers collapsed, so section changes come only
 * from the side navigation strip, which receives the tab control. A header row holds the logo and
 * a title label, plus profile, theme and settings buttons that share one round-button template
 * pattern. Two SelectionChanged handlers then keep the navigation colors and header title in step
 * with the selected page. When the calculator page is shown again, its dropdowns are reloaded only
 * if isDatabaseDirty was set.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        private TabItem tabExport;

        private void InitializeUI()
        {
            // Runs before any child exists; ApplyTheme at the end runs again once Content holds
            // the finished tree.
            ApplyThemeToWindow(this);
            tabControl = new TabControl { Background = new SolidColorBrush(Color.FromRgb(14, 14, 18)), BorderThickness = new Thickness(0) };

            tabCalculator = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed }; // Hide default tabs
            tabCalculator.Content = CreateCalculatorTabContent();
            tabControl.Items.Add(tabCalculator);

            tabInventory = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            tabInventory.Content = CreateInventoryTabContent();
            tabControl.Items.Add(tabInventory);

            tabQuotation = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            tabQuotation.Content = CreateQuotationTabContent();
            tabControl.Items.Add(tabQuotation);

            tabShopDrawing = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            tabShopDrawing.Content = CreateShopDrawingTabContent();
            tabControl.Items.Add(tabShopDrawing);

            tabDevDrawing = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            tabDevDrawing.Content = CreateDevDrawingTabContent();
            tabControl.Items.Add(tabDevDrawing);

            // The pricing-and-export screen: the calculator and export pages side by side, wired
            // to the stored price list the way their view models expect.
            var storage = new Services.StorageService();
            var inventoryDb = storage.Load();
            var calculatorVM = new ViewModels.CalculatorViewModel(inventoryDb, new ViewModels.InventoryViewModel(inventoryDb, storage));
            Grid exportGrid = new Grid();
            exportGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            exportGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            UIElement exportPage = new Views.ExportPage(new ViewModels.ExportViewModel(calculatorVM));
            Grid.SetColumn(exportPage, 1);
            exportGrid.Children.Add(new Views.CalculatorPage(calculatorVM));
            exportGrid.Children.Add(exportPage);
            tabExport = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed, Content = exportGrid };
            tabControl.Items.Add(tabExport);

            tabDesignLogic = new TabItem { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            // Only this page's builder is handed the tab control itself, so its content can work
            // with the other pages.
            tabDesignLogic.Content = CreateDesignLogicTabContent(tabControl);
            tabControl.Items.Add(tabDesignLogic);

            // SelectionChanged is a routed event, so ComboBoxes or lists inside the tab pages
            // bubble their own selection changes up to here; the Source check keeps a dropdown
            // pick from triggering a reload and redraw.
            tabControl.SelectionChanged += (s, e) =>
            {
                if (e.Source == tabControl)
                {
                    UpdateNavigationColors();
                    if (tabControl.SelectedItem == tabCalculator)
                    {
                        // The reload runs only when the flag was set and the flag is cleared right
                        // after, so repeated visits do not reload; it runs before the
                        // recalculation so the redraw uses the refreshed dropdown values.
                        if (isDatabaseDirty)
                        {
                            ReloadDatabaseDropdowns();
                            isDatabaseDirty = false;
                        }
                        RecalculateAndRedraw();
                    }
                }
            };

            // Create App Header
            DockPanel headerPanel = new DockPanel
            {
                Background = new SolidColorBrush(Color.FromRgb(18, 18, 28)),
                LastChildFill = false,
                Height = 50
            };

            // Docked left with the logo first, so the title always sits to the right of the logo
            // or alone when no logo loads.
            StackPanel leftHeaderPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(14, 0, 0, 0)
            };
            // Any failure while finding or decoding the image is swallowed, so the header still
            // builds, just without a logo.
            try
            {
                string logoPngPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logo tranparant.png");
                // Falls back to a second file when the first is absent; if neither exists no Image
                // is added at all.
                if (!System.IO.File.Exists(logoPngPath))
                {
                    logoPngPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_logo.png");
                }

                if (System.IO.File.Exists(logoPngPath))
                {
                    Image headerLogo = new Image
                    {
                        Width = 32,
                        Height = 32,
                        Margin = new Thickness(0, 0, 10, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    headerLogo.Source = new BitmapImage(new Uri(logoPngPath));
                    leftHeaderPanel.Children.Add(headerLogo);
                }
            }
            catch { }
            // Kept as a field because the second SelectionChanged handler rewrites its text on
            // every page switch.
            lblAppHeaderTitle = new TextBlock
            {
                Text = "DoorCAD",
                FontSize = 21,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(220, 220, 235)),
                VerticalAlignment = VerticalAlignment.Center
            };
            leftHeaderPanel.Children.Add(lblAppHeaderTitle);
            DockPanel.SetDock(leftHeaderPanel, Dock.Left);
            // The header sets LastChildFill to false, so the last right-docked button is not
            // stretched over the free space; right-docked children stack inward from the edge in
            // add order: profile outermost, then theme, then settings.
            headerPanel.Children.Add(leftHeaderPanel);

            // Add Profile Icon Button
            btnProfile = new Button
            {
                Width = 34,
                Height = 34,
                Margin = new Thickness(0, 8, 14, 8),
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 50)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 55, 80)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The template replaces the default button chrome; Background and BorderBrush are
            // template-bound so the hover handlers' brush changes show, while thickness is fixed
            // at 1 whatever BorderThickness says.
            ControlTemplate profileTemplate = new ControlTemplate(typeof(Button));
            FrameworkElementFactory profileBorder = new FrameworkElementFactory(typeof(Border));
            profileBorder.Name = "border";
            profileBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            profileBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            profileBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            // A radius of 17 on a 34 by 34 button rounds it into a full circle.
            profileBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(17));
            FrameworkElementFactory profileCP = new FrameworkElementFactory(typeof(ContentPresenter));
            profileCP.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            profileCP.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            profileBorder.AppendChild(profileCP);
            profileTemplate.VisualTree = profileBorder;
            btnProfile.Template = profileTemplate;
            btnProfile.Click += (_, __) => ToggleProfilePopup(btnProfile);
            btnProfile.MouseEnter += (_, __) =>
            {
                // isDarkMode is read at hover time, so a theme switch changes hover colors without
                // rebinding handlers.
                if (isDarkMode) btnProfile.Background = new SolidColorBrush(Color.FromRgb(50, 50, 90));
                else btnProfile.Background = new SolidColorBrush(Color.FromRgb(220, 220, 225));
            };
            btnProfile.MouseLeave += (_, __) =>
            {
                // Unlike the theme and settings buttons, leaving restores a solid fill, not
                // Transparent.
                if (isDarkMode) btnProfile.Background = new SolidColorBrush(Color.FromRgb(30, 30, 50));
                else btnProfile.Background = new SolidColorBrush(Color.FromRgb(240, 240, 245));
            };
            UpdateProfileButtonLogo(btnProfile);
            DockPanel.SetDock(btnProfile, Dock.Right);
            headerPanel.Children.Add(btnProfile);

            // Add Dark/Light Mode Toggle Button
            btnThemeToggle = new Button
            {
                Width = 34,
                Height = 34,
                Margin = new Thickness(0, 8, 8, 8),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The glyph is picked once from isDarkMode at build time; ToggleAppTheme is given the
            // button itself when clicked.
            btnThemeToggle.Content = new TextBlock
            {
                Text = isDarkMode ? "\uE706" : "\uE708",
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 16,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Same circular template as the profile button but with no border brush binding, so
            // only the background shows.
            ControlTemplate themeTemplate = new ControlTemplate(typeof(Button));
            FrameworkElementFactory themeBorder = new FrameworkElementFactory(typeof(Border));
            themeBorder.Name = "border";
            themeBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            themeBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(17));
            FrameworkElementFactory themeCP = new FrameworkElementFactory(typeof(ContentPresenter));
            themeCP.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            themeCP.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            themeBorder.AppendChild(themeCP);
            themeTemplate.VisualTree = themeBorder;
            btnThemeToggle.Template = themeTemplate;
            // A fixed automation id lets UI automation find this button by id instead of by its
            // glyph text.
            AutomationProperties.SetAutomationId(btnThemeToggle, "ThemeToggleButton");
            btnThemeToggle.Click += (_, __) => ToggleAppTheme(btnThemeToggle);
            btnThemeToggle.MouseEnter += (_, __) =>
            {
                if (isDarkMode) btnThemeToggle.Background = new SolidColorBrush(Color.FromRgb(50, 50, 90));
                else btnThemeToggle.Background = new SolidColorBrush(Color.FromRgb(220, 220, 225));
            };
            btnThemeToggle.MouseLeave += (_, __) =>
            {
                // Always returns to Transparent, whichever theme is active.
                btnThemeToggle.Background = Brushes.Transparent;
            };
            DockPanel.SetDock(btnThemeToggle, Dock.Right);
            headerPanel.Children.Add(btnThemeToggle);

            // Add Settings Icon Button
            btnSettings = new Button
            {
                Width = 34,
                Height = 34,
                Margin = new Thickness(0, 8, 8, 8),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center
            };
            btnSettings.Content = new TextBlock
            {
                Text = "\uE713",
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 16,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Third copy of the round template; a change to one button's look has to be repeated
            // in the others to keep them matching.
            ControlTemplate settingsTemplate = new ControlTemplate(typeof(Button));
            FrameworkElementFactory settingsBorder = new FrameworkElementFactory(typeof(Border));
            settingsBorder.Name = "border";
            settingsBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            settingsBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(17));
            FrameworkElementFactory settingsCP = new FrameworkElementFactory(typeof(ContentPresenter));
            settingsCP.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            settingsCP.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            settingsBorder.AppendChild(settingsCP);
            settingsTemplate.VisualTree = settingsBorder;
            btnSettings.Template = settingsTemplate;
            btnSettings.Click += (_, __) => OpenSettingsDialog();
            btnSettings.MouseEnter += (_, __) =>
            {
                if (isDarkMode) btnSettings.Background = new SolidColorBrush(Color.FromRgb(50, 50, 90));
                else btnSettings.Background = new SolidColorBrush(Color.FromRgb(220, 220, 225));
            };
            btnSettings.MouseLeave += (_, __) =>
            {
                btnSettings.Background = Brushes.Transparent;
            };
            DockPanel.SetDock(btnSettings, Dock.Right);
            headerPanel.Children.Add(btnSettings);

            // Called only after the three right-docked buttons are in place, with the header panel
            // passed in.
            SetupTrialTimer(headerPanel);
            SetupPeriodicUpdateTimer();

            DockPanel rootPanel = new DockPanel { Background = new SolidColorBrush(Color.FromRgb(14, 14, 18)) };
            // The header is added first and docked top so it spans the full width; the nav strip,
            // added next, only takes the right edge below it.
            DockPanel.SetDock(headerPanel, Dock.Top);
            rootPanel.Children.Add(headerPanel);

            // VERTICAL RIGHT NAVIGATION STRIP
            UIElement rightNavStrip = CreateRightNavigationStrip(tabControl);
            // The strip gets the tab control so it can change the selected page, which is what
            // fires the handlers above.
            DockPanel.SetDock(rightNavStrip, Dock.Right);
            rootPanel.Children.Add(rightNavStrip);

            // Bubbled child selection events are not filtered here; they only rewrite the same
            // title for the current page. Any page not listed, such as the design logic page,
            // falls back to the calculator title.
            tabControl.SelectionChanged += (_, __) =>
            {
                if (lblAppHeaderTitle != null)
                {
                    if (tabControl.SelectedItem == tabCalculator) lblAppHeaderTitle.Text = "DoorCAD";
                    else if (tabControl.SelectedItem == tabInventory) lblAppHeaderTitle.Text = "Inventory";
                    else if (tabControl.SelectedItem == tabQuotation) lblAppHeaderTitle.Text = "Quotation";
                    else if (tabControl.SelectedItem == tabShopDrawing) lblAppHeaderTitle.Text = "Shop Drawing";
                    else if (tabControl.SelectedItem == tabDevDrawing) lblAppHeaderTitle.Text = "Development Drawing";
                    else if (tabControl.SelectedItem == tabExport) lblAppHeaderTitle.Text = "Pricing & Export";
                    else lblAppHeaderTitle.Text = "DoorCAD";
                }
            };

            // Added last with no dock set, so the root panel's default LastChildFill gives it all
            // the remaining space.
            rootPanel.Children.Add(tabControl);
            Content = rootPanel;

            ApplyTheme(this);
            // Sets the strip's colors for the starting page, as no page switch may have fired the
            // handler yet.
            UpdateNavigationColors();
        }
    }
}
