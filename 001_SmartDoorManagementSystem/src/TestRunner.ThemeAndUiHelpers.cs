/*
 * Switches the window between light and dark colours, refreshes navigation count badges, and
 * supplies small UI builders, a wheel-scroll handler and plain data classes for cutouts and
 * trained part selections. ToggleAppTheme flips the shared isDarkMode flag, restyles the two
 * header icon buttons, and then calls ApplyTheme on the window. ApplyTheme walks the logical tree
 * recursively and picks colours by control type, size, tag and current brush colour. It calls
 * updateClearanceAction once the whole walk from the window finishes. The badge, combo-label and
 * scroll helpers work on their own and share no state with the theme code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Documents;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        
        
        /// <summary>
        /// Public and static, so one value is shared by every TestRunner instance; it starts false.
        /// </summary>
        public static bool staticIsCliMode = false;

        /// <summary>
        /// Shows each badge only when its list has items. For example, three quote items give the
        /// text "3" and a visible border, and zero items give empty text and a collapsed border. A
        /// badge is skipped when its TextBlock is null or its parent is not a Border, because the
        /// border is the element that gets hidden.
        /// </summary>
        private void UpdateNavBadges()
        {
            if (txtQuoteBadge != null)
            {
                var qb = txtQuoteBadge.Parent as Border;
                if (qb != null)
                {
                    // Text and visibility both test the same Count, so a hidden badge never holds
                    // a stale number.
                    txtQuoteBadge.Text = quoteItems.Count > 0 ? quoteItems.Count.ToString() : "";
                    qb.Visibility = quoteItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            if (txtSdBadge != null)
            {
                var sdb = txtSdBadge.Parent as Border;
                if (sdb != null)
                {
                    txtSdBadge.Text = shopDrawingItems.Count > 0 ? shopDrawingItems.Count.ToString() : "";
                    sdb.Visibility = shopDrawingItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            if (txtDevBadge != null)
            {
                var db = txtDevBadge.Parent as Border;
                if (db != null)
                {
                    txtDevBadge.Text = devDrawingItems.Count > 0 ? devDrawingItems.Count.ToString() : "";
                    db.Visibility = devDrawingItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The flag is flipped before anything else, because ApplyTheme and UpdateNavigationColors
        /// read isDarkMode to choose their colours.
        /// </summary>
        private void ToggleAppTheme(Button btnToggle)
        {
            isDarkMode = !isDarkMode;

            // Each branch builds a new icon TextBlock instead of recolouring the old one, so the
            // glyph and its foreground change together. The icon colours match the muted-text
            // colour used by ApplyTheme for that mode.
            if (isDarkMode)
            {
                if (btnThemeToggle != null) 
                {
                    btnThemeToggle.Content = new TextBlock { Text = "\uE706", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    btnThemeToggle.Background = Brushes.Transparent;
                }
                if (btnSettings != null) 
                {
                    btnSettings.Content = new TextBlock { Text = "\uE713", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    btnSettings.Background = Brushes.Transparent;
                }
            }
            else
            {
                if (btnThemeToggle != null) 
                {
                    btnThemeToggle.Content = new TextBlock { Text = "\uE708", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16, Foreground = new SolidColorBrush(Color.FromRgb(75, 85, 99)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    btnThemeToggle.Background = Brushes.Transparent;
                }
                if (btnSettings != null) 
                {
                    btnSettings.Content = new TextBlock { Text = "\uE713", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 16, Foreground = new SolidColorBrush(Color.FromRgb(75, 85, 99)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    btnSettings.Background = Brushes.Transparent;
                }
            }

            // Order matters here. The tree is recoloured first, then the navigation colours are
            // set on top, then the clearance callback runs last.
            ApplyTheme(this);
            UpdateNavigationColors();
            if (this.updateClearanceAction != null) this.updateClearanceAction();
        }

        /// <summary>
        /// Recursive walk over the logical tree, calling itself on every child it does not skip.
        /// The excluded toolbar and drag-handle elements stop the walk, so nothing below them is
        /// recoloured either.
        /// </summary>
        private void ApplyTheme(DependencyObject parent)
        {
            if (parent == null || parent == toolbarContainer || parent == toolsContentBorder || parent == dragHandleBorder || parent == dragHandleLine) return;

            // Both palettes are built on every call, including each recursive call, and the target
            // brushes are then picked from isDarkMode.
            var darkBg = new SolidColorBrush(Color.FromRgb(14, 14, 18));
            var darkPanelBg = new SolidColorBrush(Color.FromRgb(18, 18, 28));
            var darkCardBg = new SolidColorBrush(Color.FromRgb(21, 21, 32));
            var darkBorder = new SolidColorBrush(Color.FromRgb(45, 45, 60));
            var darkText = new SolidColorBrush(Color.FromRgb(245, 245, 250));
            var darkTextMuted = new SolidColorBrush(Color.FromRgb(148, 163, 184));
            var darkInputBg = new SolidColorBrush(Color.FromRgb(30, 30, 45));
            var darkInputBorder = new SolidColorBrush(Color.FromRgb(60, 60, 80));

            var lightBg = new SolidColorBrush(Color.FromRgb(243, 244, 246));
            var lightPanelBg = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var lightCardBg = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var lightBorder = new SolidColorBrush(Color.FromRgb(229, 231, 235));
            var lightText = new SolidColorBrush(Color.FromRgb(17, 24, 39));
            var lightTextMuted = new SolidColorBrush(Color.FromRgb(75, 85, 99));
            var lightInputBg = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var lightInputBorder = new SolidColorBrush(Color.FromRgb(209, 213, 219));

            var targetBg = isDarkMode ? darkBg : lightBg;
            var targetPanelBg = isDarkMode ? darkPanelBg : lightPanelBg;
            var targetCardBg = isDarkMode ? darkCardBg : lightCardBg;
            var targetBorder = isDarkMode ? darkBorder : lightBorder;
            var targetText = isDarkMode ? darkText : lightText;
            var targetTextMuted = isDarkMode ? darkTextMuted : lightTextMuted;
            var targetInputBg = isDarkMode ? darkInputBg : lightInputBg;
            var targetInputBorder = isDarkMode ? darkInputBorder : lightInputBorder;

            // LogicalTreeHelper yields the declared content, and it can also yield plain strings.
            // A string fails the DependencyObject cast and is caught by the skip test below.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                var dep = child as DependencyObject;

                // Canvas children and the excluded elements are skipped without recursion, so
                // drawings inside a Canvas keep their own colours. Reaching this branch also
                // forces the drag-handle line white, whatever the theme.
                if (dep == null || dep is System.Windows.Controls.Canvas || dep == toolbarContainer || dep == toolsContentBorder || dep == dragHandleBorder || dep == dragHandleLine)
                {
                    if (dragHandleLine != null) dragHandleLine.Background = Brushes.White;
                    continue;
                }

                // A Border that directly wraps a Canvas, or wraps a ScrollViewer whose content is
                // a Canvas, is skipped with its whole subtree. This protects scrolling drawing
                // surfaces.
                if (child is Border border)
                {
                    if (border.Child is ScrollViewer sv && sv.Content is System.Windows.Controls.Canvas)
                    {
                        continue;
                    }
                    if (border.Child is System.Windows.Controls.Canvas)
                    {
                        continue;
                    }
                }

                // The type tests run in this order and only the first match applies. A GroupBox is
                // styled as a card, and any later check that could also match it is never reached.
                if (child is Window window)
                {
                    window.Background = targetBg;
                }
                else if (child is TabControl tabControl)
                {
                    tabControl.Background = targetBg;
                }
                else if (child is GroupBox gb)
                {
                    var tag = gb.Tag as string;
                    // GroupBoxes tagged "TrainingCard", in any letter case, get a fixed orange
                    // border, header and foreground in both modes. Only their background follows
                    // the theme.
                    if (string.Equals(tag, "TrainingCard", StringComparison.OrdinalIgnoreCase))
                    {
                        gb.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(26, 23, 30)) : new SolidColorBrush(Color.FromRgb(255, 251, 245));
                        gb.BorderBrush = new SolidColorBrush(Color.FromRgb(249, 115, 22)); // Orange 500
                        gb.BorderThickness = new Thickness(2);
                        gb.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22)); // Orange 500
                        
                        if (gb.Header is TextBlock headerTb)
                        {
                            headerTb.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22)); // Orange 500
                        }
                    }
                    else
                    {
                        gb.Background = targetCardBg;
                        gb.BorderBrush = targetBorder;
                        gb.Foreground = isDarkMode ? Brushes.White : new SolidColorBrush(Color.FromRgb(17, 24, 39));
                    }
                }
                else if (child is Border cardBorder)
                {
                    // The border is left alone only when all three hold: TopLeft radius of at
                    // least 5, Height of at most 20, and a solid (239,68,68) background. An unset
                    // Height is NaN, and NaN <= 20 is false, so borders without an explicit height
                    // are always themed.
                    if (cardBorder.CornerRadius.TopLeft < 5 || !(cardBorder.Height <= 20) || !(cardBorder.Background is SolidColorBrush bush && bush.Color == Color.FromRgb(239, 68, 68)))
                    {
                        // Borders 55 wide, or with only a left edge of thickness 1 and no right
                        // edge, get the panel colour; every other border gets the card colour.
                        if (cardBorder.Width == 55 || (cardBorder.BorderThickness.Left == 1 && cardBorder.BorderThickness.Right == 0))
                        {
                            cardBorder.Background = targetPanelBg;
                            cardBorder.BorderBrush = targetBorder;
                        }
                        else
                        {
                            cardBorder.Background = targetCardBg;
                            cardBorder.BorderBrush = targetBorder;
                        }
                    }
                }
                else if (child is DockPanel dockPanel)
                {
                    // Only a DockPanel with Height exactly 50 gets the panel colour. Unsized ones
                    // (NaN) fall to the page background.
                    if (dockPanel.Height == 50)
                    {
                        dockPanel.Background = targetPanelBg;
                    }
                    else
                    {
                        dockPanel.Background = targetBg;
                    }
                }
                else if (child is TextBlock tb)
                {
                    // Text sitting directly on a (239,68,68) Border is forced white, which keeps
                    // badge numbers readable on the red fill.
                    var parentBorder = tb.Parent as Border;
                    if (parentBorder != null && parentBorder.Background is SolidColorBrush brush && brush.Color == Color.FromRgb(239, 68, 68))
                    {
                        tb.Foreground = Brushes.White;
                    }
                    else if (tb.Foreground is SolidColorBrush foregroundBrush)
                    {
                        // Text already in one of these four accent colours keeps it in both modes.
                        // Any other solid colour is replaced by size: 20 and up gets white or
                        // black, 11 and below gets the muted colour, and sizes in between get
                        // normal text. For example, a 10pt caption becomes muted, while a 14pt
                        // label becomes normal text.
                        bool isAccentColor = foregroundBrush.Color == Color.FromRgb(99, 102, 241) || // Indigo 500
                            foregroundBrush.Color == Color.FromRgb(16, 185, 129) || // Emerald 500
                            foregroundBrush.Color == Color.FromRgb(239, 68, 68) || // Red 500
                            foregroundBrush.Color == Color.FromRgb(245, 158, 11);  // Amber 500

                        if (!isAccentColor)
                        {
                            if (tb.FontSize >= 20)
                            {
                                tb.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                            }
                            else if (tb.FontSize <= 11)
                            {
                                tb.Foreground = targetTextMuted;
                            }
                            else
                            {
                                tb.Foreground = targetText;
                            }
                        }
                    }
                    else
                    {
                        // Text with a non-solid brush, such as a gradient, is always reset to the
                        // normal text colour.
                        tb.Foreground = targetText;
                    }
                }
                else if (child is TextBox tBox)
                {
                    tBox.Background = targetInputBg;
                    tBox.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                    tBox.BorderBrush = targetInputBorder;
                }
                else if (child is ComboBox comboBox)
                {
                    comboBox.Background = targetInputBg;
                    comboBox.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                    comboBox.BorderBrush = targetInputBorder;
                }
                else if (child is CheckBox chk)
                {
                    chk.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                }
                else if (child is Button btn)
                {
                    // Unset sizes are NaN, which differs from both 50 and 115, so unsized buttons
                    // pass this filter. Buttons whose content reads "..." never pass.
                    if (btn.Height != 50 && btn.Width != 115 && (btn.Content == null || btn.Content.ToString() != "..."))
                    {
                        if (btn.Background is SolidColorBrush bBrush)
                        {
                            // Only buttons whose background is exactly (40,40,50) are recoloured;
                            // every other button keeps its colours.
                            if (bBrush.Color == Color.FromRgb(40, 40, 50))
                            {
                                btn.Background = isDarkMode ? new SolidColorBrush(Color.FromRgb(40, 40, 50)) : new SolidColorBrush(Color.FromRgb(220, 225, 230));
                                btn.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                            }
                        }
                    }
                }
                else if (child is DataGrid dataGrid)
                {
                    dataGrid.Background = targetCardBg;
                    dataGrid.RowBackground = isDarkMode ? new SolidColorBrush(Color.FromRgb(24, 24, 37)) : Brushes.White;
                    dataGrid.AlternatingRowBackground = isDarkMode ? new SolidColorBrush(Color.FromRgb(30, 30, 43)) : new SolidColorBrush(Color.FromRgb(249, 250, 251));
                    dataGrid.Foreground = isDarkMode ? Brushes.White : Brushes.Black;
                    dataGrid.HorizontalGridLinesBrush = targetBorder;

                    // A new header Style is built and assigned on each pass. This replaces any
                    // column header style the grid had before.
                    Style headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                    headerStyle.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, isDarkMode ? new SolidColorBrush(Color.FromRgb(31, 31, 46)) : new SolidColorBrush(Color.FromRgb(243, 244, 246))));
                    headerStyle.Setters.Add(new Setter(DataGridColumnHeader.ForegroundProperty, isDarkMode ? Brushes.White : Brushes.Black));
                    headerStyle.Setters.Add(new Setter(DataGridColumnHeader.FontWeightProperty, FontWeights.Bold));
                    headerStyle.Setters.Add(new Setter(DataGridColumnHeader.PaddingProperty, new Thickness(8, 6, 8, 6)));
                    dataGrid.ColumnHeaderStyle = headerStyle;
                }

                // Recursion runs after the child's own styling, so a parent is recoloured before
                // its descendants.
                ApplyTheme(dep);
            }
            
            // Recursive calls pass children, never the window, so this fires once, after the full
            // walk started from the window.
            if (parent == this && updateClearanceAction != null)
            {
                updateClearanceAction();
            }
        }

        /// <summary>
        /// Returns a 20x20 button whose custom template draws a Border with corner radius 10, half
        /// the size, which gives a circle. A null tooltip falls back to "Reset this part". A null
        /// onClick makes clicking do nothing.
        /// </summary>
        public static Button CreateResetCircleButton(string toolTipText, Action onClick)
        {
            var btn = new Button
            {
                Content = "↺",
                Width = 20,
                Height = 20,
                Cursor = Cursors.Hand,
                ToolTip = toolTipText ?? "Reset this part",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 65, 81)), // Slate 700
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(75, 85, 99)), // Slate 600
                BorderThickness = new Thickness(1),
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Replacing the template drops the default button chrome, so the colours set below are
            // the only visual state.
            var template = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.Name = "border";
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
            // The border's brushes and thickness are template-bound to the button. Setting
            // btn.Background in the hover handlers therefore repaints the circle directly.
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(content);

            template.VisualTree = border;
            btn.Template = template;

            // Hover turns the circle red, and leaving restores the same slate brushes set in the
            // initializer. These colours ignore the current theme.
            btn.MouseEnter += (s, e) =>
            {
                btn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)); // Red 600
                btn.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 113, 113)); // Red 400
            };
            btn.MouseLeave += (s, e) =>
            {
                btn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 65, 81)); // Slate 700
                btn.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(75, 85, 99)); // Slate 600
            };

            btn.Click += (s, e) => onClick?.Invoke();

            return btn;
        }

        /// <summary>
        /// Describes one cutout on a target component, positioned by LocalX and LocalY.
        /// </summary>
        public class CutoutShape
        {
            public string ShapeType { get; set; } // "Circle", "Rectangle", "Slot"
            public string TargetComponent { get; set; }
            public double LocalX { get; set; }
            public double LocalY { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public double Diameter { get; set; }
            /// <summary>
            /// Circles print their Diameter, and other shapes print Width by Height, all to one
            /// decimal. Any ShapeType other than "Circle" or "Rectangle", including null, is
            /// printed as a Slot. For example, a Circle on "Leaf" with Diameter 35 at (100, 50)
            /// gives "Leaf -&gt; Circle (D:35.0 at X:100.0, Y:50.0)".
            /// </summary>
            public override string ToString()
            {
                if (ShapeType == "Circle")
                    return $"{TargetComponent} -> Circle (D:{Diameter:F1} at X:{LocalX:F1}, Y:{LocalY:F1})";
                if (ShapeType == "Rectangle")
                    return $"{TargetComponent} -> Rect ({Width:F1}x{Height:F1} at X:{LocalX:F1}, Y:{LocalY:F1})";
                return $"{TargetComponent} -> Slot ({Width:F1}x{Height:F1} at X:{LocalX:F1}, Y:{LocalY:F1})";
            }
        }

        /// <summary>
        /// Groups the cutout shapes for one hardware id with its anchor and offsets. Shapes starts
        /// as an empty list, so callers can add to it without a null check.
        /// </summary>
        public class HardwareCutoutConfig
        {
            public string HardwareId { get; set; }
            public string VerticalAnchor { get; set; }
            public double VerticalOffset { get; set; }
            public double HorizontalOffset { get; set; }
            public List<CutoutShape> Shapes { get; set; } = new List<CutoutShape>();
        }

        /// <summary>
        /// Every field has a default: not selected, zero sizes, "Not Trained" details, and a
        /// thickness of 1.2. The three index lists start empty, not null.
        /// </summary>
        public class PartSelectionInfo
        {
            public bool IsSelected { get; set; } = false;
            public double Width { get; set; } = 0;
            public double Height { get; set; } = 0;
            public int EntityCount { get; set; } = 0;
            public string Details { get; set; } = "Not Trained";
            public double OriginX { get; set; } = 0;
            public double OriginY { get; set; } = 0;
            public double CenterX { get; set; } = 0;
            public double CenterY { get; set; } = 0;
            public List<int> SelectedIndices { get; set; } = new List<int>();
            public List<int> TopBendingIndices { get; set; } = new List<int>();
            public List<int> SideBendingIndices { get; set; } = new List<int>();
            
            /// <summary>
            /// These line indices start at -1, a value outside any list index.
            /// </summary>
            public int TopDirectionLineIndex { get; set; } = -1;
            public int SideDirectionLineIndex { get; set; } = -1;
            public int BottomSideLineIndex { get; set; } = -1;
            public int CenterLineIndex { get; set; } = -1;
            public int SideViewLeafFaceLineIndex { get; set; } = -1;
            /// <summary>
            /// The two Confirmed flags and the hole-array flag start false.
            /// </summary>
            public bool DirectionsConfirmed { get; set; } = false;
            public double MaterialThickness { get; set; } = 1.2;
            public bool ThicknessConfirmed { get; set; } = false;
            public bool EnableDynamicHoleArray { get; set; } = false;
        }

        public partial class DoorModelDesign
        {
            /// <summary>
            /// This property has no initializer, so it is null until assigned.
            /// </summary>
            public List<FrameTemplateDesign> FrameTemplates { get; set; }
        }

        /// <summary>
        /// Stacks a small label above the given combo, with a 6-unit bottom gap. The label colour
        /// is fixed and does not follow the theme unless ApplyTheme later visits it.
        /// </summary>
        private static StackPanel CreateLabeledCombo(string labelText, ComboBox cb)
        {
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
            sp.Children.Add(new TextBlock { Text = labelText, FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(200, 200, 220)), Margin = new Thickness(0, 0, 0, 2) });
            sp.Children.Add(cb);
            return sp;
        }

        /// <summary>
        /// Acts only when editing the "Type" column of an OtherMaterialRow, and the match is on the
        /// header text. The type list is loaded when editing starts, and reloaded each time the
        /// drop-down opens. A category changed since the edit began is therefore reflected, and a
        /// null Category is passed as an empty string.
        /// </summary>
        private static void OtherMaterialGrid_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs ev)
        {
            if (ev.Row.Item is OtherMaterialRow otherRow && ev.Column.Header.ToString() == "Type")
            {
                if (ev.EditingElement is ContentPresenter pres)
                {
                    // The editing element is a ContentPresenter, so the actual ComboBox is looked
                    // up inside it. If no combo is found, nothing is changed.
                    var combo = FindVisualChild<ComboBox>(pres);
                    if (combo != null)
                    {
                        combo.ItemsSource = GetOtherMaterialTypesForCategory(otherRow.Category ?? "");
                        combo.DropDownOpened += delegate
                        {
                            combo.ItemsSource = GetOtherMaterialTypesForCategory(otherRow.Category ?? "");
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Lets an inner ListBox keep the wheel while it can still scroll that way. Negative Delta
        /// scrolls down, so the event is left unhandled while the list's offset is below its
        /// ScrollableHeight; positive Delta is left unhandled while its offset is above 0.
        /// Otherwise the outer ScrollViewer moves by 0.75 of Delta, so a 120 notch down moves it 90
        /// units, and the event is marked handled.
        /// </summary>
        private static void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (sv == null) return;
            var original = e.OriginalSource as DependencyObject;
            var lb = FindVisualParent<ListBox>(original);
            // An empty ListBox, or one with nothing to scroll, never keeps the wheel, so the outer
            // list scrolls.
            if (lb != null && lb.Items.Count > 0)
            {
                var lbSv = FindVisualChild<ScrollViewer>(lb);
                if (lbSv != null && lbSv.ScrollableHeight > 0)
                {
                    if (e.Delta < 0 && lbSv.VerticalOffset < lbSv.ScrollableHeight) return;
                    if (e.Delta > 0 && lbSv.VerticalOffset > 0) return;
                }
            }
            sv.ScrollToVerticalOffset(sv.VerticalOffset - e.Delta * 0.75);
            // Marking the event handled stops the same wheel turn from also scrolling a child.
            e.Handled = true;
        }

        /// <summary>
        /// Builds the same label-over-combo stack as CreateLabeledCombo, with the same label style
        /// and spacing.
        /// </summary>
        private static StackPanel CreateLabeledField(string labelText, ComboBox cb)
        {
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
            sp.Children.Add(new TextBlock { Text = labelText, FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(200, 200, 220)), Margin = new Thickness(0, 0, 0, 2) });
            sp.Children.Add(cb);
            return sp;
        }
    }
}
