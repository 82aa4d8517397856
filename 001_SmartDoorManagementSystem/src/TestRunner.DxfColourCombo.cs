/*
 * Builds a dark-styled WPF dropdown for this window that lists nine DXF colour entries, shows each
 * entry's Name, uses its Index as the selected value, and preselects the caller's index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        //==========================================
        // DXF color dropdown
        //==========================================
        private ComboBox CreateColorComboBox(int defaultColorIndex)
        {
            var comboBox = new ComboBox
            {
                Height = 26,
                Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)),
                Foreground = Brushes.White,
                BorderBrush = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 8)
            };

            // Each Index equals the number in its Name, so label and value stay in step; picking
            // "Blue (5)" yields SelectedValue 5.
            var colorOptions = new List<DxfColorOption>
            {
                new DxfColorOption { Name = "Red (1)",       Index = 1 },
                new DxfColorOption { Name = "Yellow (2)",    Index = 2 },
                new DxfColorOption { Name = "Green (3)",     Index = 3 },
                new DxfColorOption { Name = "Cyan (4)",      Index = 4 },
                new DxfColorOption { Name = "Blue (5)",      Index = 5 },
                new DxfColorOption { Name = "Magenta (6)",   Index = 6 },
                new DxfColorOption { Name = "White (7)",     Index = 7 },
                new DxfColorOption { Name = "Dark Gray (8)", Index = 8 },
                new DxfColorOption { Name = "Light Gray (9)", Index = 9 }
            };

            comboBox.ItemsSource       = colorOptions;
            comboBox.DisplayMemberPath = "Name";
            // Set before SelectedValue so the default is matched against each entry's Index, not
            // the entry objects.
            comboBox.SelectedValuePath = "Index";
            // A default outside 1 to 9 matches no entry, leaving nothing preselected.
            comboBox.SelectedValue     = defaultColorIndex;

            return comboBox;
        }
    }
}
