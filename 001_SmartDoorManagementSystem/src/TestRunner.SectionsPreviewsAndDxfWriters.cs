/*
 * Builds parts for a WPF window: a dark rounded panel that puts a title above any content, small
 * preview pages for five quotation print layouts chosen by a numeric id, a toggle that ties a
 * label's visibility to a radio button, and writers that append LINE and CIRCLE entities to a
 * shared StringBuilder as DXF group-code pairs. The preview builder draws everything onto one
 * fixed-size white canvas through three local helpers. The order of those drawing calls decides
 * what overlaps what. The DXF writers keep no state, so each call on the same builder just appends
 * one more entity.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    /// <summary>
    /// Window subclass whose members here are all private helpers. The two fields are read only by
    /// UpdateLaborWatermark, which does nothing if either is null.
    /// </summary>
    public partial class TestRunner : Window
    {

        /// <summary>
        /// Wraps content in a rounded dark card with a bold title above it and returns the card,
        /// ready to be added to a parent panel.
        /// </summary>
        private Border CreateDatabaseSection(string title, UIElement content)
        {
            Border sectionBorder = new Border();
            sectionBorder.Background = new SolidColorBrush(Color.FromRgb(21, 21, 32));
            sectionBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48));
            sectionBorder.BorderThickness = new Thickness(1.5, 1.5, 1.5, 1.5);
            sectionBorder.CornerRadius = new CornerRadius(8);
            // The bottom margin of 16 spaces out stacked sections. The padding of 15 keeps the
            // title and content clear of the 1.5-wide border.
            sectionBorder.Margin = new Thickness(0, 0, 0, 16);
            sectionBorder.Padding = new Thickness(15);

            // LastChildFill stays at its default of true, so the content, added last, fills
            // whatever space is left below the title, whatever its Dock value.
            DockPanel sectionLayout = new DockPanel();

            TextBlock sectionTitle = new TextBlock();
            sectionTitle.Text = title;
            sectionTitle.FontSize = 14;
            sectionTitle.FontWeight = FontWeights.Bold;
            sectionTitle.Foreground = new SolidColorBrush(Color.FromRgb(129, 140, 248));
            sectionTitle.Margin = new Thickness(0, 0, 0, 10);
            DockPanel.SetDock(sectionTitle, Dock.Top);
            sectionLayout.Children.Add(sectionTitle);

            // The content becomes a child here, so it must not already belong to another parent;
            // WPF throws InvalidOperationException in that case.
            DockPanel.SetDock(content, Dock.Top);
            sectionLayout.Children.Add(content);

            sectionBorder.Child = sectionLayout;
            return sectionBorder;
        }

        /// <summary>
        /// Appends one LINE entity as DXF group-code/value lines. Code 0 gives the entity name, 8
        /// the layer, 10/20 the start X/Y and 11/21 the end X/Y. Only X and Y are written, so the
        /// line lies flat. Section headers around the entities are not written here.
        /// </summary>
        private void WriteDxfLine(StringBuilder sb, string layer, double x1, double y1, double x2, double y2)
        {
            // One literal carries three lines: the 0 code, the entity name, and the 8 code whose
            // layer value is appended next.
            sb.AppendLine("0\nLINE\n8");
            sb.AppendLine(layer);
            sb.AppendLine("10");
            // F3 keeps three decimals and rounds, so 12.5 becomes 12.500 and 0.12345 becomes
            // 0.123.
            sb.AppendLine(x1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20");
            sb.AppendLine(y1.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("11");
            sb.AppendLine(x2.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("21");
            sb.AppendLine(y2.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Uses the same pair layout as WriteDxfLine, with the centre under 10/20 and the radius
        /// under group code 40. The radius is written as given; nothing here checks that it is
        /// positive.
        /// </summary>
        private void WriteDxfCircle(StringBuilder sb, string layer, double cx, double cy, double radius)
        {
            sb.AppendLine("0\nCIRCLE\n8");
            sb.AppendLine(layer);
            sb.AppendLine("10");
            sb.AppendLine(cx.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("20");
            sb.AppendLine(cy.ToString("F3", CultureInfo.InvariantCulture));
            sb.AppendLine("40");
            sb.AppendLine(radius.ToString("F3", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the label's visibility once from the radio button's current state, so it must be
        /// called again whenever that state changes. IsChecked is a nullable bool: only true shows
        /// the label, while false or null collapses it.
        /// </summary>
        private void UpdateLaborWatermark()
        {
            if (lblLaborWatermark != null && rbLaborPct != null)
            {
                lblLaborWatermark.Visibility = rbLaborPct.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Draws a miniature of one quotation layout on a 160 by 226 white canvas and wraps it in a
        /// Viewbox. The Viewbox scales it uniformly, so the page keeps its proportions in any host
        /// size. Ids 0 to 4 each select a layout. Any other id, negative included, gives a blank
        /// white page with only the outer border. Grey bars represent lines of text; only headings,
        /// totals and the signature caption are real text.
        /// </summary>
        private static FrameworkElement CreateTemplateMiniature(int templateId)
        {
            Viewbox viewbox = new Viewbox();
            viewbox.Stretch = Stretch.Uniform;
            viewbox.HorizontalAlignment = HorizontalAlignment.Center;
            viewbox.VerticalAlignment = VerticalAlignment.Center;

            Canvas pageCanvas = new Canvas();
            pageCanvas.Width = 160;
            pageCanvas.Height = 226;
            pageCanvas.Background = Brushes.White;
            // ClipToBounds cuts off anything drawn past the page edges. The ELECTRIC SLATE footer
            // at y 220 with height 6 ends exactly at 226.
            pageCanvas.ClipToBounds = true;

            // Helper rectangle builder
            Action<double, double, double, double, Brush, double> addRect = (x, y, w, h, br, r) =>
            {
                // Children are placed by absolute Canvas coordinates, and later additions paint
                // over earlier ones. So the order of addRect, addBoxOutline and addText calls
                // decides overlaps. The last argument is the corner radius.
                Border rect = new Border { Width = w, Height = h, Background = br, CornerRadius = new CornerRadius(r) };
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                pageCanvas.Children.Add(rect);
            };

            // Helper table box
            Action<double, double, double, double, Brush, Brush, double> addBoxOutline = (x, y, w, h, bg, borderBr, bThick) =>
            {
                // Works like addRect but adds a stroke. The corner radius is fixed at 2, and
                // bThick applies to all four sides.
                Border box = new Border { Width = w, Height = h, Background = bg, BorderBrush = borderBr, BorderThickness = new Thickness(bThick), CornerRadius = new CornerRadius(2) };
                Canvas.SetLeft(box, x);
                Canvas.SetTop(box, y);
                pageCanvas.Children.Add(box);
            };

            // Helper text writer
            Action<double, double, double, string, Brush, double, bool> addText = (x, y, w, text, fg, fSize, isBold) =>
            {
                // Only the width is fixed; the height follows the font size. The text is centred
                // within w, so x 24 with w 130 centres it on 89.
                TextBlock label = new TextBlock { Width = w, Text = text, Foreground = fg, FontSize = fSize, FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal, TextAlignment = TextAlignment.Center };
                Canvas.SetLeft(label, x);
                Canvas.SetTop(label, y);
                pageCanvas.Children.Add(label);
            };

            // Brushes shared by the layouts below. Each call creates new instances, so previews
            // share no brush objects apart from the static Brushes.White.
            SolidColorBrush primaryBlue = new SolidColorBrush(Color.FromRgb(37, 99, 235));
            SolidColorBrush darkBlue = new SolidColorBrush(Color.FromRgb(29, 78, 216));
            SolidColorBrush darkNavy = new SolidColorBrush(Color.FromRgb(15, 23, 42));
            SolidColorBrush charcoal = new SolidColorBrush(Color.FromRgb(17, 24, 39));
            SolidColorBrush textGray = new SolidColorBrush(Color.FromRgb(148, 163, 184));
            SolidColorBrush lightGray = new SolidColorBrush(Color.FromRgb(241, 245, 249));
            SolidColorBrush borderGray = new SolidColorBrush(Color.FromRgb(209, 213, 219));
            SolidColorBrush subtleBorder = new SolidColorBrush(Color.FromRgb(226, 232, 240));
            SolidColorBrush luxIndigo = new SolidColorBrush(Color.FromRgb(67, 56, 202));
            SolidColorBrush deepIndigo = new SolidColorBrush(Color.FromRgb(49, 46, 129));
            SolidColorBrush paleIndigo = new SolidColorBrush(Color.FromRgb(238, 242, 255));
            SolidColorBrush indigoAccent = new SolidColorBrush(Color.FromRgb(224, 231, 255));

            // A full-height gradient strip 18 wide runs down the left edge, so content starts at x
            // 24. The two solid bands added after it cover parts of the strip.
            if (templateId == 0) // ATELIER BLUE
            {
                LinearGradientBrush sideGrad = new LinearGradientBrush();
                sideGrad.StartPoint = new Point(0, 0);
                sideGrad.EndPoint = new Point(0, 1);
                sideGrad.GradientStops.Add(new GradientStop(Color.FromRgb(29, 78, 216), 0.0));
                sideGrad.GradientStops.Add(new GradientStop(Color.FromRgb(37, 99, 235), 0.4));
                sideGrad.GradientStops.Add(new GradientStop(Color.FromRgb(30, 58, 138), 1.0));

                addRect(0, 0, 18, 226, sideGrad, 0);
                addRect(0, 60, 18, 25, new SolidColorBrush(Color.FromRgb(30, 58, 138)), 0);
                addRect(0, 140, 18, 30, new SolidColorBrush(Color.FromRgb(67, 56, 202)), 0);

                addRect(115, 0, 45, 6, primaryBlue, 0.0);
                addRect(24, 8, 14, 12, primaryBlue, 2.0);
                addRect(42, 8, 55, 4, darkBlue, 1.0);
                addRect(42, 14, 40, 2.5, textGray, 1.0);
                addRect(42, 18, 48, 2.0, textGray, 1.0);

                addText(24, 26, 130, "QUOTATION", primaryBlue, 8.0, true);

                addBoxOutline(24, 38, 76, 26, lightGray, subtleBorder, 0.8);
                addRect(28, 42, 35, 3.0, darkBlue, 1.0);
                addRect(28, 48, 50, 2.0, textGray, 1.0);
                addRect(28, 53, 42, 2.0, textGray, 1.0);
                addRect(28, 58, 60, 2.0, textGray, 1.0);

                addBoxOutline(104, 38, 48, 26, lightGray, subtleBorder, 0.8);
                addRect(110, 44, 36, 2.5, textGray, 1.0);
                addRect(110, 51, 30, 2.5, textGray, 1.0);

                // The table header spans y 69 to 77. The loop then adds four rows 7 high at y 78,
                // 85, 92 and 99, ending at 106. Even i gives white rows and odd i gives light
                // grey.
                addRect(24, 69, 128, 8, primaryBlue, 1.5);
                for (int i = 0; i < 4; i++)
                {
                    Brush bg = (i % 2 == 0) ? Brushes.White : lightGray;
                    addBoxOutline(24, 78 + (i * 7), 128, 7, bg, subtleBorder, 0.5);
                }

                addRect(85, 112, 67, 2.5, textGray, 1.0);
                addRect(85, 117, 67, 2.5, textGray, 1.0);
                addRect(85, 122, 67, 2.5, textGray, 1.0);

                // The total bar is added before its two labels so the white text sits on top of
                // it.
                addRect(24, 128, 128, 9, primaryBlue, 2.0);
                addText(28, 129, 60, "GRAND TOTAL", Brushes.White, 5.5, true);
                addText(100, 129, 50, "₹ 15,586.42", Brushes.White, 5.5, true);

                addBoxOutline(24, 142, 128, 14, new SolidColorBrush(Color.FromRgb(239, 246, 255)), primaryBlue, 0.8);

                addRect(95, 168, 45, 1.0, primaryBlue, 0.0);
                addText(95, 171, 45, "Authorised Signature", textGray, 4.0, false);
                addBoxOutline(108, 180, 18, 18, new SolidColorBrush(Color.FromRgb(239, 246, 255)), primaryBlue, 1.0);
            }
            else if (templateId == 1) // ELEGANT NAVY
            {
                // Flat charcoal layout with no coloured fills. A rule 1.5 high underlines the
                // title, and thin rules separate the blocks.
                addRect(12, 8, 14, 12, charcoal, 2.0);
                addRect(30, 8, 65, 4, charcoal, 1.0);
                addRect(30, 14, 50, 2.5, textGray, 1.0);
                addRect(30, 18, 58, 2.0, textGray, 1.0);

                addText(12, 26, 136, "QUOTATION", charcoal, 8.5, true);
                addRect(12, 38, 136, 1.5, charcoal, 0.0);

                addRect(12, 42, 45, 3.0, charcoal, 1.0);
                addRect(12, 48, 55, 2.0, textGray, 1.0);
                addRect(12, 53, 45, 2.0, textGray, 1.0);
                addRect(12, 58, 60, 2.0, textGray, 1.0);

                addRect(100, 44, 45, 2.5, textGray, 1.0);
                addRect(100, 51, 38, 2.5, textGray, 1.0);

                addRect(12, 64, 136, 0.8, subtleBorder, 0.0);

                addBoxOutline(12, 70, 136, 8, borderGray, textGray, 0.8);
                // The header spans y 70 to 78, then four white rows follow at y 79, 86, 93 and
                // 100.
                for (int i = 0; i < 4; i++)
                {
                    addBoxOutline(12, 79 + (i * 7), 136, 7, Brushes.White, subtleBorder, 0.5);
                }

                addRect(12, 113, 45, 3.0, charcoal, 1.0);
                addRect(75, 118, 73, 2.5, textGray, 1.0);
                addRect(75, 123, 73, 2.5, textGray, 1.0);
                addRect(75, 128, 73, 2.5, textGray, 1.0);

                addBoxOutline(12, 134, 136, 9, lightGray, charcoal, 1.0);
                addText(16, 135, 60, "GRAND TOTAL", charcoal, 5.5, true);
                addText(95, 135, 50, "₹ 15,844.23", charcoal, 5.5, true);

                addBoxOutline(12, 150, 72, 36, Brushes.White, textGray, 1.0);
                addRect(16, 154, 25, 3.0, charcoal, 1.0);
                addRect(16, 160, 60, 2.0, textGray, 1.0);
                addRect(16, 165, 55, 2.0, textGray, 1.0);
                addRect(16, 170, 58, 2.0, textGray, 1.0);

                addRect(98, 168, 45, 1.0, charcoal, 0.0);
                addText(98, 171, 45, "Authorised Signature", textGray, 4.0, false);
                addBoxOutline(110, 180, 18, 18, Brushes.White, textGray, 1.0);
            }
            else if (templateId == 2) // FACTORY MONO
            {
                // Grid-style layout: a glyph is drawn over a 14-unit outlined square, and the
                // boxes use dark outlines up to 1.2 thick.
                addBoxOutline(12, 8, 14, 14, lightGray, darkNavy, 1.0);
                addText(12, 7, 14, "⌖", darkNavy, 9.0, true);

                addRect(30, 8, 65, 4, darkNavy, 1.0);
                addRect(30, 14, 50, 2.5, textGray, 1.0);
                addRect(30, 18, 58, 2.0, textGray, 1.0);

                addText(12, 26, 136, "QUOTATION", darkNavy, 8.5, true);

                addBoxOutline(12, 38, 136, 28, Brushes.White, darkNavy, 1.2);
                addBoxOutline(12, 38, 85, 11, lightGray, darkNavy, 0.8);
                addText(14, 40, 80, "CLIENT & PROJECT INFO", darkNavy, 4.5, true);
                addRect(14, 53, 55, 2.5, textGray, 1.0);
                addRect(14, 58, 65, 2.5, textGray, 1.0);

                addRect(100, 42, 44, 2.5, textGray, 1.0);
                addRect(100, 48, 38, 2.5, textGray, 1.0);

                addBoxOutline(12, 72, 136, 38, Brushes.White, darkNavy, 1.2);
                addBoxOutline(12, 72, 136, 8, lightGray, darkNavy, 0.8);
                // Starts at i = 1 so the first rule falls at y 80, the bottom of the header band;
                // the others follow at 88 and 96. The vertical rules at x 24, 85, 110 and 125 then
                // split the table from x 12 to 148 into five columns.
                for (int i = 1; i < 4; i++)
                {
                    addRect(12, 72 + (i * 8), 136, 0.8, darkNavy, 0.0);
                }
                addRect(24, 72, 0.8, 38, darkNavy, 0.0);
                addRect(85, 72, 0.8, 38, darkNavy, 0.0);
                addRect(110, 72, 0.8, 38, darkNavy, 0.0);
                addRect(125, 72, 0.8, 38, darkNavy, 0.0);

                // The summary box spans y 116 to 144. The grand-total box added after it covers
                // its bottom band from 134 to 144.
                addBoxOutline(12, 116, 136, 28, Brushes.White, darkNavy, 1.2);
                addRect(12, 125, 136, 0.8, darkNavy, 0.0);

                addBoxOutline(12, 134, 136, 10, lightGray, darkNavy, 1.2);
                addText(16, 136, 60, "GRAND TOTAL", darkNavy, 5.5, true);
                addText(95, 136, 50, "₹ 112,584.42", darkNavy, 5.5, true);

                addBoxOutline(12, 154, 75, 34, new SolidColorBrush(Color.FromRgb(250, 250, 250)), darkNavy, 1.0);
                addRect(16, 158, 30, 3.0, darkNavy, 1.0);
                addRect(16, 164, 62, 2.0, textGray, 1.0);
                addRect(16, 169, 58, 2.0, textGray, 1.0);

                addRect(98, 172, 45, 1.0, darkNavy, 0.0);
                addText(98, 175, 45, "Authorised Signature", textGray, 4.0, false);
            }
           else if (templateId == 3) // ELECTRIC SLATE
                {
                    // A diagonal dark gradient used for both the header, 32 high, and the footer
                    // strip, 6 high, at the bottom of the page.
                    LinearGradientBrush fancyHeader = new LinearGradientBrush();
                    fancyHeader.StartPoint = new Point(0, 0);
                    fancyHeader.EndPoint = new Point(1, 1);
                    fancyHeader.GradientStops.Add(new GradientStop(Color.FromRgb(15, 23, 42), 0.0));
                    fancyHeader.GradientStops.Add(new GradientStop(Color.FromRgb(30, 41, 59), 0.7));
                    fancyHeader.GradientStops.Add(new GradientStop(Color.FromRgb(51, 65, 85), 1.0));

                    addRect(0, 0, 160, 32, fancyHeader, 0);

                    addRect(10, 8, 14, 12, Brushes.White, 2.0);
                    addRect(28, 8, 65, 4, Brushes.White, 1.0);
                    addRect(28, 14, 50, 2.5, textGray, 1.0);

                    addText(112, 7, 40, ">>>", textGray, 8.5, true);

                    LinearGradientBrush accentPill = new LinearGradientBrush();
                    accentPill.StartPoint = new Point(0, 0);
                    accentPill.EndPoint = new Point(0, 1);
                    accentPill.GradientStops.Add(new GradientStop(Color.FromRgb(56, 189, 248), 0.0));
                    accentPill.GradientStops.Add(new GradientStop(Color.FromRgb(2, 132, 199), 0.5));
                    accentPill.GradientStops.Add(new GradientStop(Color.FromRgb(3, 105, 161), 1.0));

                    // A corner radius of 5.5 is half the pill's height of 11, so its ends are
                    // fully round. The QUOTATION text uses the same x and width, so it is centred
                    // on the pill.
                    addRect(36, 36, 88, 11, accentPill, 5.5);
                    addText(36, 37, 88, "QUOTATION", Brushes.White, 6.5, true);

                    addRect(12, 52, 45, 3.0, darkNavy, 1.0);
                    addRect(12, 57, 55, 2.0, textGray, 1.0);
                    addRect(12, 61, 50, 2.0, textGray, 1.0);

                    addRect(100, 52, 45, 2.5, textGray, 1.0);
                    addRect(100, 57, 38, 2.5, textGray, 1.0);

                    addRect(12, 68, 136, 8, darkNavy, 1.5);
                    // Rows at y 77, 84, 91 and 98 below the header from 68 to 76, alternating
                    // white and light grey.
                    for (int i = 0; i < 4; i++)
                    {
                        Brush bg = (i % 2 == 0) ? Brushes.White : lightGray;
                        addBoxOutline(12, 77 + (i * 7), 136, 7, bg, subtleBorder, 0.5);
                    }

                    addRect(12, 112, 40, 2.5, textGray, 1.0);
                    addRect(12, 117, 45, 2.5, textGray, 1.0);
                    addRect(12, 122, 42, 2.5, textGray, 1.0);

                    // Background and border use the same brush, so the summary box shows as a
                    // solid dark panel holding grey and white content.
                    addBoxOutline(70, 110, 78, 28, darkNavy, darkNavy, 1.0);
                    addText(72, 112, 74, "PRICING SUMMARY", textGray, 4.5, true);
                    addRect(75, 119, 68, 2.0, textGray, 1.0);
                    addRect(75, 123, 68, 2.0, textGray, 1.0);
                    addRect(75, 128, 68, 6, new SolidColorBrush(Color.FromRgb(2, 132, 199)), 1.5);
                    addText(75, 129, 68, "₹ 15,884.42", Brushes.White, 5.0, true);

                    addBoxOutline(12, 146, 70, 32, Brushes.White, darkNavy, 1.2);
                    addRect(16, 150, 25, 3.0, darkNavy, 1.0);
                    addRect(16, 156, 58, 2.0, textGray, 1.0);
                    addRect(16, 161, 52, 2.0, textGray, 1.0);

                    addRect(98, 164, 45, 1.0, darkNavy, 0.0);
                    addText(98, 167, 45, "Authorised Signature", textGray, 4.0, false);
                    addBoxOutline(110, 174, 16, 16, Brushes.White, darkNavy, 1.0);

                    // Reuses the header brush, so the footer matches the header.
                    addRect(0, 220, 160, 6, fancyHeader, 0);
                }
            else if (templateId == 4) // LUXURY INDIGO
            {
                // Indigo layout with the rule above the title rather than below, a light outlined
                // details box, and a pale note box.
                addRect(12, 8, 14, 12, luxIndigo, 2.0);
                addRect(30, 8, 65, 4, luxIndigo, 1.0);
                addRect(30, 14, 50, 2.5, textGray, 1.0);
                addRect(30, 18, 58, 2.0, textGray, 1.0);

                addRect(12, 24, 136, 1.5, luxIndigo, 0.5);
                addText(12, 29, 136, "QUOTATION", luxIndigo, 8.5, true);

                addBoxOutline(12, 40, 136, 25, Brushes.White, indigoAccent, 1.0);

                addRect(16, 43, 35, 2.5, deepIndigo, 1.0);
                addRect(16, 48, 50, 2.0, textGray, 1.0);
                addRect(16, 53, 42, 2.0, textGray, 1.0);
                addRect(16, 58, 58, 2.0, textGray, 1.0);

                addRect(100, 44, 44, 2.5, textGray, 1.0);
                addRect(100, 50, 38, 2.5, textGray, 1.0);

                addRect(12, 69, 136, 8, luxIndigo, 1.5);
                // Rows at y 78, 85, 92 and 99 under the header from 69 to 77.
                for (int i = 0; i < 4; i++)
                {
                    Brush bg = (i % 2 == 0) ? Brushes.White : lightGray;
                    addBoxOutline(12, 78 + (i * 7), 136, 7, bg, subtleBorder, 0.5);
                }

                addRect(12, 112, 40, 2.5, luxIndigo, 1.0);
                addRect(75, 116, 73, 2.5, textGray, 1.0);
                addRect(75, 121, 73, 2.5, textGray, 1.0);
                addRect(75, 126, 73, 2.5, textGray, 1.0);

                addRect(12, 132, 136, 9, luxIndigo, 2.0);
                addText(16, 133, 60, "GRAND TOTAL", Brushes.White, 5.5, true);
                addText(95, 133, 50, "₹ 65,187.05", Brushes.White, 5.5, true);

                addBoxOutline(12, 145, 136, 12, paleIndigo, indigoAccent, 0.8);
                // Added after the note box so this indigo bar, 2.5 wide, covers its left edge.
                addRect(12, 145, 2.5, 12, luxIndigo, 0.0);
                addRect(18, 149, 120, 2.0, deepIndigo, 1.0);
                addRect(18, 153, 90, 2.0, deepIndigo, 1.0);

                addRect(12, 164, 136, 0.8, subtleBorder, 0.0);
                addRect(98, 172, 45, 1.0, charcoal, 0.0);
                addText(98, 175, 45, "Authorised Signature", textGray, 4.0, false);
                addBoxOutline(112, 184, 17, 17, paleIndigo, luxIndigo, 1.0);
            }

            // Added last so the outline sits above every layout element, for every id, including
            // ids with no layout. IsHitTestVisible false lets mouse input pass through it.
            Border canvasBorder = new Border();
            canvasBorder.Width = 160;
            canvasBorder.Height = 226;
            canvasBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(203, 213, 225));
            canvasBorder.BorderThickness = new Thickness(1);
            canvasBorder.IsHitTestVisible = false;
            pageCanvas.Children.Add(canvasBorder);

            viewbox.Child = pageCanvas;
            return viewbox;
        }
    }
}
