/*
 * Adds brands and models to the hardware lists and builds the dark theme. Two grid-row button
 * handlers each open a small modal dialog. The dialog adds a brand under a category, or a model
 * under a category-and-brand key, to the dictionaries in designLogic. It persists the change
 * through SaveDesignLogicSettings, then refreshes the ComboBox that shares the button's DockPanel
 * and writes the choice back to the row. The static ApplyThemeToWindow builds implicit styles with
 * code-built templates for TextBox, Button, GroupBox and ComboBox and registers them in one
 * window's resources, keyed by control type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Runs from a button inside a grid row and finds its HardwareRow through the button's
        /// DataContext. If the sender is not a Button or the context is not a HardwareRow, it
        /// returns without any message.
        /// </summary>
        private void BtnAddBrandGrid_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            HardwareRow row = btn.DataContext as HardwareRow;
            if (row == null) return;
            // A null category is folded into an empty string so one check covers both. Brands are
            // stored per category, so no list can be chosen without one.
            string cat = row.Category ?? "";
            if (string.IsNullOrEmpty(cat))
            {
                MessageBox.Show("Please select a Category first.", "Select Category", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The dialog is built in code and given no owner, so it centres on the screen rather
            // than over this window. Its colours are set locally, so they do not depend on
            // ApplyThemeToWindow.
            var addWin = new Window
            {
                Title = "Add New Brand",
                Width = 300,
                Height = 150,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Background = new SolidColorBrush(Color.FromRgb(21, 21, 32)),
                Foreground = Brushes.White
            };
            var sp = new StackPanel { Margin = new Thickness(15) };
            sp.Children.Add(new TextBlock { Text = $"Add Brand for Category: {cat}", Foreground = Brushes.LightGray, Margin = new Thickness(0, 0, 0, 8) });
            var txtNewBrand = new TextBox { Height = 26, Margin = new Thickness(0, 0, 0, 12), Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            sp.Children.Add(txtNewBrand);
            var btnOk = new Button { Content = "Add", Height = 28, Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)), Foreground = Brushes.White, FontWeight = FontWeights.Bold };
            // The handler captures cat, row, btn and the text box from the enclosing call. Input
            // that is empty or only whitespace leaves the dialog open with no message.
            btnOk.Click += delegate
            {
                string newBrand = txtNewBrand.Text.Trim();
                if (!string.IsNullOrEmpty(newBrand))
                {
                    // Creates the dictionary and the category's list on demand, so the first brand
                    // for a category works even when the loaded settings held none.
                    if (designLogic.HardwareBrandNames == null) designLogic.HardwareBrandNames = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
                    if (!designLogic.HardwareBrandNames.ContainsKey(cat))
                        designLogic.HardwareBrandNames[cat] = new System.Collections.Generic.List<string>();
                    // The duplicate test ignores case, so entering "acme" when "Acme" is stored
                    // adds nothing and does not rewrite the settings. The ComboBox refresh below
                    // still runs.
                    if (!designLogic.HardwareBrandNames[cat].Exists(b => string.Equals(b, newBrand, StringComparison.OrdinalIgnoreCase)))
                    {
                        designLogic.HardwareBrandNames[cat].Add(newBrand);
                        SaveDesignLogicSettings();
                    }
                    // Update the ComboBox that triggered this
                    DockPanel dock = btn.Parent as DockPanel;
                    // The ComboBox is found by searching the button's direct parent. This relies
                    // on the button and its drop-down sharing a DockPanel. If the parent is
                    // anything else, nothing is refreshed but the dialog still closes.
                    if (dock != null)
                    {
                        ComboBox cb = FindVisualChild<ComboBox>(dock);
                        if (cb != null)
                        {
                            // A new list instance is assigned so the ComboBox sees a changed
                            // ItemsSource and reloads its items. The control never holds the
                            // stored list itself.
                            cb.ItemsSource = new System.Collections.Generic.List<string>(designLogic.HardwareBrandNames[cat]);
                            cb.SelectedItem = newBrand;
                            // The row is updated directly as well, so it holds the new brand
                            // whatever binding the ComboBox may have.
                            row.Brand = newBrand;
                        }
                    }
                    // Closing happens only on this non-empty path, which is the dialog's only way
                    // out besides the window's own close button.
                    addWin.Close();
                }
            };
            sp.Children.Add(btnOk);
            addWin.Content = sp;
            // ShowDialog blocks this handler until the dialog closes. Everything above has already
            // run by then, inside the Click delegate.
            addWin.ShowDialog();
        }

        /// <summary>
        /// Follows the brand handler step for step, but models need both a category and a brand on
        /// the row before the dialog opens.
        /// </summary>
        private void BtnAddModelGrid_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            HardwareRow row = btn.DataContext as HardwareRow;
            if (row == null) return;
            string cat = row.Category ?? "";
            string brand = row.Brand ?? "";
            if (string.IsNullOrEmpty(cat) || string.IsNullOrEmpty(brand))
            {
                MessageBox.Show("Please select both Category and Brand first.", "Select Category & Brand", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Models are stored under a combined key. For example, category "Lock" and brand
            // "Acme" give "Lock|Acme", so the same brand under two categories keeps two separate
            // model lists.
            string key = $"{cat}|{brand}";
            var addWin = new Window
            {
                Title = "Add New Model",
                Width = 300,
                Height = 150,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Background = new SolidColorBrush(Color.FromRgb(21, 21, 32)),
                Foreground = Brushes.White
            };
            var sp = new StackPanel { Margin = new Thickness(15) };
            sp.Children.Add(new TextBlock { Text = $"Add Model for {brand} ({cat})", Foreground = Brushes.LightGray, Margin = new Thickness(0, 0, 0, 8) });
            var txtNewModel = new TextBox { Height = 26, Margin = new Thickness(0, 0, 0, 12), Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            sp.Children.Add(txtNewModel);
            var btnOk = new Button { Content = "Add", Height = 28, Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)), Foreground = Brushes.White, FontWeight = FontWeights.Bold };
            btnOk.Click += delegate
            {
                string newModel = txtNewModel.Text.Trim();
                if (!string.IsNullOrEmpty(newModel))
                {
                    // Creates the dictionary and the key's list on demand, as in the brand
                    // handler.
                    if (designLogic.HardwareModelNames == null) designLogic.HardwareModelNames = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
                    if (!designLogic.HardwareModelNames.ContainsKey(key))
                        designLogic.HardwareModelNames[key] = new System.Collections.Generic.List<string>();
                    // The duplicate test ignores case, so an existing model spelled differently is
                    // neither added nor saved again.
                    if (!designLogic.HardwareModelNames[key].Exists(m => string.Equals(m, newModel, StringComparison.OrdinalIgnoreCase)))
                    {
                        designLogic.HardwareModelNames[key].Add(newModel);
                        SaveDesignLogicSettings();
                    }
                    // Update the ComboBox
                    DockPanel dock = btn.Parent as DockPanel;
                    // Searches only this button's own DockPanel, so it reaches the model drop-down
                    // of the row, not the brand drop-down.
                    if (dock != null)
                    {
                        ComboBox cb = FindVisualChild<ComboBox>(dock);
                        if (cb != null)
                        {
                            // A fresh copy of the key's list is assigned, which makes the ComboBox
                            // rebuild its items with the new model included.
                            cb.ItemsSource = new System.Collections.Generic.List<string>(designLogic.HardwareModelNames[key]);
                            cb.SelectedItem = newModel;
                            // The row's Model is set directly, matching how the brand handler sets
                            // Brand.
                            row.Model = newModel;
                        }
                    }
                    // Closes only after a non-empty name was handled; blank input keeps the dialog
                    // open.
                    addWin.Close();
                }
            };
            sp.Children.Add(btnOk);
            addWin.Content = sp;
            addWin.ShowDialog();
        }

        /// <summary>
        /// Adds four styles to window.Resources keyed by control type, so they act as implicit
        /// styles for every matching control in that window without an explicit Style. A
        /// ResourceDictionary rejects a key it already holds, so calling this twice on one window
        /// throws on the first Add.
        /// </summary>
        public static void ApplyThemeToWindow(Window window)
        {
            // TextBox Style
            var textBoxStyle = new Style(typeof(TextBox));
            // These setters give defaults that the template below reads through template bindings.
            // A value set locally on a control overrides any of them.
            textBoxStyle.Setters.Add(new Setter(TextBox.BackgroundProperty, new SolidColorBrush(Color.FromRgb(30, 30, 45))));
            textBoxStyle.Setters.Add(new Setter(TextBox.ForegroundProperty, Brushes.White));
            textBoxStyle.Setters.Add(new Setter(TextBox.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(60, 60, 80))));
            textBoxStyle.Setters.Add(new Setter(TextBox.BorderThicknessProperty, new Thickness(1)));
            textBoxStyle.Setters.Add(new Setter(TextBox.PaddingProperty, new Thickness(6, 1, 6, 1)));
            textBoxStyle.Setters.Add(new Setter(TextBox.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center));

            // Replaces the default TextBox look with a rounded border around a ScrollViewer. The
            // name PART_ContentHost marks the element where TextBox places its editable text, so
            // renaming it would leave the box without visible text.
            var textBoxTemplate = new ControlTemplate(typeof(TextBox));
            var textBoxBorder = new FrameworkElementFactory(typeof(Border));
            textBoxBorder.Name = "border";
            // Template bindings route the control's own Background, BorderBrush, BorderThickness
            // and Padding into the border, so the setters above take effect.
            textBoxBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(TextBox.BackgroundProperty));
            textBoxBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(TextBox.BorderBrushProperty));
            textBoxBorder.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(TextBox.BorderThicknessProperty));
            textBoxBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            textBoxBorder.SetValue(Border.PaddingProperty, new TemplateBindingExtension(TextBox.PaddingProperty));
            var textBoxHost = new FrameworkElementFactory(typeof(ScrollViewer));
            textBoxHost.Name = "PART_ContentHost";
            // The host is made unfocusable so keyboard focus lands on the TextBox itself rather
            // than on the inner ScrollViewer.
            textBoxHost.SetValue(UIElement.FocusableProperty, false);
            textBoxBorder.AppendChild(textBoxHost);
            textBoxTemplate.VisualTree = textBoxBorder;
            textBoxStyle.Setters.Add(new Setter(TextBox.TemplateProperty, textBoxTemplate));
            window.Resources.Add(typeof(TextBox), textBoxStyle);

            // Button Style
            var buttonStyle = new Style(typeof(Button));
            // Buttons default to blue with no border. The add dialogs above set their own
            // Background locally, which takes precedence over this setter.
            buttonStyle.Setters.Add(new Setter(Button.BackgroundProperty, new SolidColorBrush(Color.FromRgb(59, 130, 246))));
            buttonStyle.Setters.Add(new Setter(Button.ForegroundProperty, Brushes.White));
            buttonStyle.Setters.Add(new Setter(Button.PaddingProperty, new Thickness(10, 5, 10, 5)));
            buttonStyle.Setters.Add(new Setter(Button.BorderThicknessProperty, new Thickness(0)));
            buttonStyle.Setters.Add(new Setter(Button.CursorProperty, System.Windows.Input.Cursors.Hand));
            buttonStyle.Setters.Add(new Setter(Button.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
            buttonStyle.Setters.Add(new Setter(Button.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center));

            // The Button template is a rounded border holding a ContentPresenter. It defines no
            // triggers, so there is no visual change on hover, press or disable.
            var buttonTemplate = new ControlTemplate(typeof(Button));
            var btnBorder = new FrameworkElementFactory(typeof(Border));
            btnBorder.Name = "border";
            btnBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));
            btnBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Button.BorderBrushProperty));
            btnBorder.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Button.BorderThicknessProperty));
            btnBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            btnBorder.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Button.PaddingProperty));
            var btnPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            // The presenter's alignment is bound to the button's content alignment, so the centred
            // setters above centre the content within the padded border.
            btnPresenter.SetValue(ContentPresenter.HorizontalAlignmentProperty, new TemplateBindingExtension(Button.HorizontalContentAlignmentProperty));
            btnPresenter.SetValue(ContentPresenter.VerticalAlignmentProperty, new TemplateBindingExtension(Button.VerticalContentAlignmentProperty));
            btnBorder.AppendChild(btnPresenter);
            buttonTemplate.VisualTree = btnBorder;
            buttonStyle.Setters.Add(new Setter(Button.TemplateProperty, buttonTemplate));
            window.Resources.Add(typeof(Button), buttonStyle);

            // GroupBox Style
            var groupBoxStyle = new Style(typeof(GroupBox));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.BackgroundProperty, new SolidColorBrush(Color.FromRgb(21, 21, 32))));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(45, 45, 60))));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.BorderThicknessProperty, new Thickness(1)));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.ForegroundProperty, Brushes.White));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.MarginProperty, new Thickness(0, 5, 0, 10)));
            groupBoxStyle.Setters.Add(new Setter(GroupBox.PaddingProperty, new Thickness(12)));

            // The GroupBox template nests a Grid, a Border and a DockPanel. The header is docked
            // at the top, and the content presenter, as the DockPanel's last child, fills the
            // rest.
            var groupBoxTemplate = new ControlTemplate(typeof(GroupBox));
            var gbGrid = new FrameworkElementFactory(typeof(Grid));
            var gbBorder = new FrameworkElementFactory(typeof(Border));
            gbBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(GroupBox.BackgroundProperty));
            gbBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(GroupBox.BorderBrushProperty));
            gbBorder.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(GroupBox.BorderThicknessProperty));
            gbBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            gbBorder.SetValue(Border.PaddingProperty, new TemplateBindingExtension(GroupBox.PaddingProperty));
            var dockPanel = new FrameworkElementFactory(typeof(DockPanel));
            // A transparent background lets the panel's whole area take hit tests, where no
            // background would let clicks through.
            dockPanel.SetValue(DockPanel.BackgroundProperty, Brushes.Transparent);
            var headerPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            // ContentSource "Header" makes this presenter show the GroupBox's Header rather than
            // its Content.
            headerPresenter.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            // TextBlock attached properties set on the presenter are inherited by header text,
            // making it bold and giving it the group's foreground.
            headerPresenter.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            headerPresenter.SetValue(TextBlock.ForegroundProperty, new TemplateBindingExtension(GroupBox.ForegroundProperty));
            headerPresenter.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 0, 10));
            headerPresenter.SetValue(FrameworkElement.MaxWidthProperty, double.PositiveInfinity);
            headerPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch);
            headerPresenter.SetValue(DockPanel.DockProperty, Dock.Top);
            dockPanel.AppendChild(headerPresenter);
            // With no ContentSource set, this presenter shows the GroupBox's Content.
            var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            dockPanel.AppendChild(contentPresenter);
            gbBorder.AppendChild(dockPanel);
            gbGrid.AppendChild(gbBorder);
            groupBoxTemplate.VisualTree = gbGrid;
            groupBoxStyle.Setters.Add(new Setter(GroupBox.TemplateProperty, groupBoxTemplate));
            window.Resources.Add(typeof(GroupBox), groupBoxStyle);

            // ComboBox Style
            var comboBoxStyle = new Style(typeof(ComboBox));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.BackgroundProperty, new SolidColorBrush(Color.FromRgb(30, 30, 45))));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.ForegroundProperty, Brushes.White));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(60, 60, 80))));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.BorderThicknessProperty, new Thickness(1)));
            // The large right padding keeps the selected text clear of the arrow, which is 7 units
            // wide and sits 8 units from the right edge.
            comboBoxStyle.Setters.Add(new Setter(ComboBox.PaddingProperty, new Thickness(8, 3, 26, 3)));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center));
            comboBoxStyle.Setters.Add(new Setter(ComboBox.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left));

            // ToggleButton Style for ComboBox dropdown
            var toggleButtonStyle = new Style(typeof(System.Windows.Controls.Primitives.ToggleButton));
            var toggleTemplate = new ControlTemplate(typeof(System.Windows.Controls.Primitives.ToggleButton));
            var toggleGrid = new FrameworkElementFactory(typeof(Grid));
            // A transparent brush, unlike no brush, makes the empty grid area receive clicks.
            toggleGrid.SetValue(Panel.BackgroundProperty, Brushes.Transparent);

            // Arrow path
            var arrowPath = new FrameworkElementFactory(typeof(Path));
            // The path runs from (0,0) to (3.5,4) to (7,0) and closes, giving a downward triangle
            // 7 wide and 4 tall.
            arrowPath.SetValue(Path.DataProperty, System.Windows.Media.Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z"));
            // Inside this template the parent is the ToggleButton. ComboBox.ForegroundProperty is
            // the shared Control property, so the fill follows the toggle's Foreground, which is
            // bound to the ComboBox's Foreground below.
            arrowPath.SetValue(Shape.FillProperty, new TemplateBindingExtension(ComboBox.ForegroundProperty));
            arrowPath.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right);
            arrowPath.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            arrowPath.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));

            toggleGrid.AppendChild(arrowPath);
            toggleTemplate.VisualTree = toggleGrid;
            toggleButtonStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.ToggleButton.TemplateProperty, toggleTemplate));

            // ComboBox template
            var comboBoxTemplate = new ControlTemplate(typeof(ComboBox));
            // The ComboBox grid stacks its border, toggle button, selected-item presenter and
            // popup in one cell, drawn in that order.
            var comboGrid = new FrameworkElementFactory(typeof(Grid));
            var comboBorder = new FrameworkElementFactory(typeof(Border));
            comboBorder.Name = "border";
            comboBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            comboBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            comboBorder.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            comboBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            comboGrid.AppendChild(comboBorder);

            // ToggleButton using custom style
            var toggleBtn = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggleBtn.Name = "ToggleButton";
            toggleBtn.SetValue(FrameworkElement.StyleProperty, toggleButtonStyle);
            toggleBtn.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            toggleBtn.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            // The toggle is kept unfocusable so keyboard focus stays on the ComboBox.
            toggleBtn.SetValue(UIElement.FocusableProperty, false);
            // A two-way binding is used because TemplateBinding only flows one way. Clicking
            // checks the toggle and opens the list, and when the ComboBox closes its drop-down the
            // toggle unchecks to match.
            toggleBtn.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsDropDownOpen") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Mode = System.Windows.Data.BindingMode.TwoWay });
            comboGrid.AppendChild(toggleBtn);

            // Content presenter
            var comboPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            comboPresenter.Name = "ContentSite";
            // The presenter ignores hit tests so clicks on the selected text fall through to the
            // toggle button beneath it.
            comboPresenter.SetValue(UIElement.IsHitTestVisibleProperty, false);
            // SelectionBoxItem and its template supply what the closed ComboBox shows for the
            // current selection.
            comboPresenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ComboBox.SelectionBoxItemProperty));
            comboPresenter.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ComboBox.SelectionBoxItemTemplateProperty));
            comboPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
            comboPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
            // The margin is bound to Padding, so with 8,3,26,3 the text starts 8 units in and
            // stops short of the arrow.
            comboPresenter.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(Control.PaddingProperty));
            comboGrid.AppendChild(comboPresenter);

            // Popup
            var popup = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.Popup));
            // The name PART_Popup marks the popup the ComboBox uses as its drop-down. Its IsOpen
            // follows IsDropDownOpen, and Bottom placement puts it directly below the box.
            popup.Name = "PART_Popup";
            popup.SetValue(System.Windows.Controls.Primitives.Popup.IsOpenProperty, new TemplateBindingExtension(ComboBox.IsDropDownOpenProperty));
            popup.SetValue(System.Windows.Controls.Primitives.Popup.PlacementProperty, System.Windows.Controls.Primitives.PlacementMode.Bottom);
            // Transparency lets the popup's rounded corners show instead of a square backing.
            popup.SetValue(System.Windows.Controls.Primitives.Popup.AllowsTransparencyProperty, true);

            var popupBorder = new FrameworkElementFactory(typeof(Border));
            popupBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            popupBorder.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            // Caps the list at 200 units tall; longer lists scroll in the ScrollViewer below.
            popupBorder.SetValue(FrameworkElement.MaxHeightProperty, 200.0);

            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(UIElement.FocusableProperty, false);
            // The ItemsPresenter is where the ComboBox generates its items. Wrapping it in the
            // ScrollViewer is what allows scrolling past the height cap.
            var itemsPresenter = new FrameworkElementFactory(typeof(ItemsPresenter));
            scrollViewer.AppendChild(itemsPresenter);
            popupBorder.AppendChild(scrollViewer);
            popup.AppendChild(popupBorder);
            comboGrid.AppendChild(popup);

            comboBoxTemplate.VisualTree = comboGrid;
            comboBoxStyle.Setters.Add(new Setter(ComboBox.TemplateProperty, comboBoxTemplate));
            // This registers the ComboBox style as implicit for the window. The ToggleButton style
            // is not registered; it is used only by the template's own toggle.
            window.Resources.Add(typeof(ComboBox), comboBoxStyle);
        }
    }
}
