/*
 * Builds one settings card for a single door type and appends it to a caller-supplied panel.
 * Values move only through the getter and setter delegates: each getter seeds its control once,
 * and later edits push parsed values back through the matching setter. The door type name decides
 * which handing options appear. It also decides which window fields receive the new Select Model
 * button and status label, so those fields always point at the most recently built card of that
 * kind. Both buttons pass the door type name on to window methods that do the actual model
 * selection and reset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Each dimension and handing value has a get/set delegate pair, so the card reads and
        /// writes caller state without holding any copy of it. Calling this twice for the same type
        /// appends a second card and rebinds the button and status fields to the newer one.
        /// </summary>
        private void SetupShopDrawingDoorModelSection(StackPanel parentStack, string doorTypeName, Action<double> setHeight, Func<double> getHeight, Action<double> setWidth, Func<double> getWidth, Action<double> setJamb, Func<double> getJamb, Action<double> setFrameFaceWidth, Func<double> getFrameFaceWidth, Action<string> setHanding, Func<string> getHanding, Action<string> setSelectedModelId, Func<string> getSelectedModelId, TestRunner.DesignLogicSettings designLogic)
        {
            var card = new System.Windows.Controls.GroupBox
            {
                Header = $"🚪 {doorTypeName} Setup",
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 29, 41)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 60, 80)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 15),
                Padding = new Thickness(10),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = FontWeights.SemiBold
            };

            var stack = new System.Windows.Controls.StackPanel();

            // Dimensions Grid
            var dimsGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            // Four equal star columns give each dimension field a quarter of the row's width.
            dimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Height
            var hStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 3, 0) };
            hStack.Children.Add(new TextBlock { Text = "S/O Height", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            // The getter is read only here. Later changes made through other paths do not refresh
            // this box.
            var txtH = new System.Windows.Controls.TextBox { Height = 24, Text = getHeight().ToString() };
            // Parsing follows the current culture. Text that fails to parse, such as an empty box
            // or letters, skips the setter, so the stored value stays at the last valid number
            // while the box shows the bad text.
            txtH.TextChanged += (s, e) => { if (double.TryParse(txtH.Text, out double val)) setHeight(val); };
            hStack.Children.Add(txtH);
            System.Windows.Controls.Grid.SetColumn(hStack, 0); dimsGrid.Children.Add(hStack);

            // Width
            var wStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(3, 0, 3, 0) };
            wStack.Children.Add(new TextBlock { Text = "S/O Width", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            var txtW = new System.Windows.Controls.TextBox { Height = 24, Text = getWidth().ToString() };
            // Same parse rule as height: only text that parses reaches setWidth.
            txtW.TextChanged += (s, e) => { if (double.TryParse(txtW.Text, out double val)) setWidth(val); };
            wStack.Children.Add(txtW);
            System.Windows.Controls.Grid.SetColumn(wStack, 1); dimsGrid.Children.Add(wStack);

            // Jamb
            var jStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(3, 0, 3, 0) };
            jStack.Children.Add(new TextBlock { Text = "Jamb Depth", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            var txtJ = new System.Windows.Controls.TextBox { Height = 24, Text = getJamb().ToString() };
            // Same parse rule as height: only text that parses reaches setJamb.
            txtJ.TextChanged += (s, e) => { if (double.TryParse(txtJ.Text, out double val)) setJamb(val); };
            jStack.Children.Add(txtJ);
            System.Windows.Controls.Grid.SetColumn(jStack, 2); dimsGrid.Children.Add(jStack);

            // Frame Face Width
            var ffwStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(3, 0, 0, 0) };
            ffwStack.Children.Add(new TextBlock { Text = "Frame Face Width", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            var txtFFW = new System.Windows.Controls.TextBox { Height = 24, Text = getFrameFaceWidth().ToString() };
            // Same parse rule as height: only text that parses reaches setFrameFaceWidth.
            txtFFW.TextChanged += (s, e) => { if (double.TryParse(txtFFW.Text, out double val)) setFrameFaceWidth(val); };
            ffwStack.Children.Add(txtFFW);
            System.Windows.Controls.Grid.SetColumn(ffwStack, 3); dimsGrid.Children.Add(ffwStack);

            stack.Children.Add(dimsGrid);

            var handGrid = new Grid { Margin = new Thickness(0, 0, 0, 5) };
            handGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A 1 : 1.5 star ratio splits the row 40/60, so 500 px gives 200 px to handing and 300
            // px to the model column.
            handGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

            var handStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 3, 0) };
            handStack.Children.Add(new TextBlock { Text = "Handing Swing", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            var cbHanding = new System.Windows.Controls.ComboBox { Height = 24 };
            
            // The match is case-sensitive, so "Single Door" counts as single but "single door"
            // does not.
            bool isSingle = doorTypeName.Contains("Single");
            if (isSingle)
            {
                cbHanding.Items.Add("LH"); cbHanding.Items.Add("RH"); cbHanding.Items.Add("LHR"); cbHanding.Items.Add("RHR");
            }
            else
            {
                // Types that are not single get the four base handings plus four "A" variants,
                // eight items in all.
                cbHanding.Items.Add("LH"); cbHanding.Items.Add("RH"); cbHanding.Items.Add("LHR"); cbHanding.Items.Add("RHR");
                cbHanding.Items.Add("LHA"); cbHanding.Items.Add("RHA"); cbHanding.Items.Add("LHRA"); cbHanding.Items.Add("RHRA");
            }
            
            string currentHanding = getHanding();
            // If the stored handing is not in the list, the first item "LH" is shown instead.
            // Examples are "LHA" on a single type, or null. This runs before the SelectionChanged
            // handler is attached, so the fallback is never written back, and getHanding keeps
            // returning the old value until the user picks one.
            if (cbHanding.Items.Contains(currentHanding)) cbHanding.SelectedItem = currentHanding;
            else if (cbHanding.Items.Count > 0) cbHanding.SelectedIndex = 0;
            
            // The null check skips the setter whenever the selection is cleared.
            cbHanding.SelectionChanged += (s, e) => { if (cbHanding.SelectedItem != null) setHanding(cbHanding.SelectedItem.ToString()); };
            handStack.Children.Add(cbHanding);
            System.Windows.Controls.Grid.SetColumn(handStack, 0); handGrid.Children.Add(handStack);

            var modelStack = new System.Windows.Controls.StackPanel { Margin = new Thickness(3, 0, 0, 0) };
            modelStack.Children.Add(new TextBlock { Text = "Door Model Training", Foreground = System.Windows.Media.Brushes.LightGray, FontSize = 10 });
            
            var btn = new System.Windows.Controls.Button { Content = "Select Model", Height = 24, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)), Foreground = System.Windows.Media.Brushes.White, FontWeight = FontWeights.Bold, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand };
            // Single is tested first, so a name containing both "Single" and "Double" binds to the
            // single field. Any name with neither word falls through to the leaf-and-half field.
            if (doorTypeName.Contains("Single")) btnSelectModelSingle = btn;
            else if (doorTypeName.Contains("Double")) btnSelectModelDouble = btn;
            else btnSelectModelLeafAndHalf = btn;

            // The click passes the original type name, which later code uses to tell the door
            // types apart.
            btn.Click += (s, e) => OnSelectModelClicked(doorTypeName);

            // Add status TextBlock for this door type
            var statusTb = new System.Windows.Controls.TextBlock
            {
                Text = "Untrained",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontSize = 10,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            // Every card starts as "Untrained" whatever data already exists. The label is stored
            // in a type-specific field so other code can update it later.
            if (doorTypeName.Contains("Single")) lblStatusSingleDoor = statusTb;
            else if (doorTypeName.Contains("Double")) lblStatusDoubleDoor = statusTb;
            else lblStatusLeafAndHalf = statusTb;

            // Arrange Select Model Button and Reset Button in same row
            var btnGrid = new Grid();
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The Auto column sizes to the reset button, and the star column gives the select
            // button all the remaining width.
            btnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(btn, 0);
            btnGrid.Children.Add(btn);

            string localDoorTypeName = doorTypeName;
            // The reset callback and its tooltip text both use the captured type name, so each
            // card resets only its own door type's data.
            var resetBtn = TestRunner.CreateResetCircleButton($"Reset trained data for {localDoorTypeName}", () => ResetShopDrawingDoorModelData(localDoorTypeName));
            resetBtn.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(resetBtn, 1);
            btnGrid.Children.Add(resetBtn);

            modelStack.Children.Add(btnGrid);
            // The status label is added after the button row, so it sits below both buttons and
            // wraps within the model column.
            modelStack.Children.Add(statusTb);

            Grid.SetColumn(modelStack, 1); handGrid.Children.Add(modelStack);

            stack.Children.Add(handGrid);

            card.Content = stack;
            // The card joins the parent only after every child is built, and each call appends at
            // the end of parentStack, so cards appear in call order.
            parentStack.Children.Add(card);
        }
    }
}
