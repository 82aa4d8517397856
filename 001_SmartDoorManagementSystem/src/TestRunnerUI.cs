/*
 * Builds one side-navigation button: a fixed-width icon cell with an overlaid count badge,
 * followed by a text label. The caller gets the button back, plus the badge's TextBlock through an
 * out parameter so it can set the count later. Click runs the given action, while MouseEnter and
 * MouseLeave tint or reset the entry. Both hover handlers read the class's navButtons, tabControl
 * and isDarkMode fields when they fire, not when the button is built.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// The badge starts collapsed with empty text; its Border is not returned and can only be
        /// reached as tbBadge's parent.
        /// </summary>
        private Button CreateNavButton(string icon, string label, Action onClick, out TextBlock tbBadge)
        {
            var btn = new Button
            {
                Height = 50,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Margin = new Thickness(6, 3, 6, 3),
                Padding = new Thickness(0)
            };
            // The content is a panel, not a string, so this gives UI automation and screen readers
            // a name for the button.
            AutomationProperties.SetName(btn, label);

            var nav = new StackPanel { Orientation = Orientation.Horizontal };

            // A fixed width keeps every label starting at the same x position, whatever the icon
            // glyph's width.
            var iconGrid = new Grid { Width = 43 };
            var iconTb = new TextBlock
            {
                Text = icon,
                TextAlignment = TextAlignment.Center,
                FontSize = 18,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            iconGrid.Children.Add(iconTb);

            // Sharing the icon's Grid cell, aligned top-right, makes the badge overlap the icon's
            // corner; radius 7 on height 14 is a circle, and MinWidth lets longer counts stretch
            // it into a pill.
            var badge = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(239, 68, 68)),
                CornerRadius = new CornerRadius(7),
                Height = 14,
                MinWidth = 14,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 2, 0),
                Padding = new Thickness(3, 0, 3, 0),
                Visibility = Visibility.Collapsed
            };
            tbBadge = new TextBlock
            {
                Text = "",
                FontSize = 8,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            badge.Child = tbBadge;
            iconGrid.Children.Add(badge);

            nav.Children.Add(iconGrid);

            var tbLabel = new TextBlock
            {
                Text = label,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.LightGray,
                VerticalAlignment = VerticalAlignment.Center
            };
            nav.Children.Add(tbLabel);

            btn.Content = nav;
            btn.Click += (s, e) => onClick();

            btn.MouseEnter += (s, e) =>
            {
                // This check assumes navButtons lists the buttons in the same order as the tabs,
                // so that a button's index matches its tab's SelectedIndex.
                var idx = navButtons.IndexOf(btn);
                if (idx != tabControl.SelectedIndex)
                {
                    btn.Background = isDarkMode
                        ? new SolidColorBrush(Color.FromArgb(40, 99, 102, 241))
                        : new SolidColorBrush(Color.FromArgb(30, 59, 130, 246));
                    tbLabel.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(59, 130, 246));
                }
            };
            btn.MouseLeave += (s, e) =>
            {
                var idx = navButtons.IndexOf(btn);
                if (idx != tabControl.SelectedIndex)
                {
                    btn.Background = Brushes.Transparent;
                    // Resets to the theme's idle label colour, though the label is first created
                    // LightGray in both themes.
                    tbLabel.Foreground = isDarkMode ? Brushes.LightGray : new SolidColorBrush(Color.FromRgb(75, 85, 99));
                }
            };

            return btn;
        }
    }
}
