/*
 * Builds a small fixed-size modal dialog in code: a heading, an auto-select checkbox that starts
 * checked, and a combo box listing the matching models in the order given. The checkbox handlers
 * keep the combo disabled while auto-select is on. Confirm records IsAutoSelect and, only in
 * manual mode, takes SelectedModel from the list at the combo's index, then sets DialogResult to
 * true. Callers read both properties after ShowDialog returns true. Closing the window any other
 * way leaves SelectedModel null and IsAutoSelect false.
 */
#pragma warning disable SA1402, SA1649
namespace SmartDoorManagementSystem
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using static SmartDoorManagementSystem.TestRunner;

    /// <summary>
    /// Class ModelSelectionDialog.
    /// Implements the <see cref="System.Windows.Window" />.
    /// </summary>
    /// <seealso cref="System.Windows.Window" />
    public class ModelSelectionDialog : Window
    {
        /// <summary>
        /// The cb automatic select.
        /// </summary>
        private CheckBox cbAutoSelect;

        /// <summary>
        /// The cb models.
        /// </summary>
        private ComboBox cbModels;

        /// <summary>
        /// The button confirm.
        /// </summary>
        private Button btnConfirm;

        /// <summary>
        /// Gets the selected model.
        /// </summary>
        /// <value>The selected model.</value>
        public DoorModelDesign SelectedModel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is automatic select.
        /// </summary>
        /// <value><c>true</c> if this instance is automatic select; otherwise, <c>false</c>.</value>
        public bool IsAutoSelect { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSelectionDialog"/> class.
        /// </summary>
        /// <param name="matchingModels">The matching models.</param>
        public ModelSelectionDialog(List<DoorModelDesign> matchingModels)
        {
            this.Title = "Select Door Design Model";
            this.Width = 450;
            this.Height = 250;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ResizeMode = ResizeMode.NoResize;
            this.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 18, 28));
            this.Foreground = System.Windows.Media.Brushes.White;
            this.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");

            var mainBorder = new Border
            {
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(37, 37, 48)),
                BorderThickness = new Thickness(1),
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 18, 28))
            };

            var mainGrid = new Grid
            {
                Margin = new Thickness(20)
            };

            // Three auto-height rows hold the heading, checkbox and combo, and the star row takes
            // the remaining height so the bottom-aligned button sits at the bottom of the window.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var txtLabel = new TextBlock
            {
                Text = "Multiple Matching Models Trained",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            Grid.SetRow(txtLabel, 0);
            mainGrid.Children.Add(txtLabel);

            this.cbAutoSelect = new CheckBox
            {
                Content = "Auto Model Selection",
                IsChecked = true,
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 10)
            };
            Grid.SetRow(this.cbAutoSelect, 1);
            mainGrid.Children.Add(this.cbAutoSelect);

            // The combo starts disabled to match the checkbox's initial checked state, because the
            // Checked handler is attached later and never runs for that initial value.
            this.cbModels = new ComboBox
            {
                Height = 28,
                IsEnabled = false,
                Background = System.Windows.Media.Brushes.White,
                Foreground = System.Windows.Media.Brushes.Black,
                BorderBrush = System.Windows.Media.Brushes.DarkGray,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 20)
            };
            Grid.SetRow(this.cbModels, 2);

            // Items are added in list order, so a combo index maps directly back to the same index
            // in matchingModels on confirm. A null name or timestamp shows placeholder text
            // instead.
            foreach (var model in matchingModels)
            {
                string itemText = $"{model.ModelName ?? "Unnamed Model"} ({model.Direction}) - {model.Timestamp ?? "No Timestamp"}";
                this.cbModels.Items.Add(itemText);
            }

            // An empty list leaves SelectedIndex at -1.
            if (this.cbModels.Items.Count > 0)
            {
                this.cbModels.SelectedIndex = 0;
            }

            mainGrid.Children.Add(this.cbModels);

            // Checking auto-select locks the combo again; unchecking below unlocks it for manual
            // choice.
            this.cbAutoSelect.Checked += (s, e) =>
            {
                this.cbModels.IsEnabled = false;
                this.cbAutoSelect.Foreground = System.Windows.Media.Brushes.LightGray;
            };

            this.cbAutoSelect.Unchecked += (s, e) =>
            {
                this.cbModels.IsEnabled = true;
                this.cbAutoSelect.Foreground = System.Windows.Media.Brushes.White;
            };

            this.btnConfirm = new Button
            {
                Content = "Confirm Selection",
                Height = 32,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            Grid.SetRow(this.btnConfirm, 3);
            this.btnConfirm.Click += (s, e) =>
            {
                // IsChecked is a nullable bool, so comparing it to true treats an indeterminate
                // state as manual.
                this.IsAutoSelect = this.cbAutoSelect.IsChecked == true;
                // In manual mode with an empty list the index is -1, so SelectedModel stays null
                // even though DialogResult is true; callers must handle that.
                if (!this.IsAutoSelect && this.cbModels.SelectedIndex >= 0)
                {
                    this.SelectedModel = matchingModels[this.cbModels.SelectedIndex];
                }

                // Setting DialogResult is allowed only on a window opened with ShowDialog; WPF
                // throws if the dialog was opened with Show.
                this.DialogResult = true;
                this.Close();
            };
            mainGrid.Children.Add(this.btnConfirm);

            mainBorder.Child = mainGrid;
            this.Content = mainBorder;
        }
    }
}
