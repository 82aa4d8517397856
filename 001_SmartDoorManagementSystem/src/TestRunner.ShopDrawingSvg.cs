/*
 * Builds one shop-drawing sheet as a single SVG string by appending markup to a StringBuilder, top
 * to bottom. Each section is a translated group with fixed offsets. The item's Requirement decides
 * which parts are drawn: a leaf-only order skips frame geometry, and a frame-only order skips
 * leaf, glass and hardware geometry. Width, height, handing and vision-panel size come from the
 * item, with fallbacks when they are missing or not positive. The computed elevation size then
 * drives where the section views below and beside it are placed. The only output is the returned
 * text, so the caller decides how to show or save it.
 */
using System;
using static System.FormattableString;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : System.Windows.Window
    {
        /// <summary>
        /// Returns the complete SVG document for one item. Of the optional switches, only doorDim,
        /// doorName and vpName change the output. The other text parameters, apart from projectName
        /// and sdDate, are not read here.
        /// </summary>
        private string BuildCadShopDrawingSvg(TestRunner.ShopDrawingItem item, string clientName, string projectName, string sdNo, string sdDate, string address, bool doorDim = true, bool doorName = false, bool hwDim = true, bool hwName = true, bool vpDim = true, bool vpName = true)
        {
            // Both flags use case-insensitive whole-string matches, so at most one can be true. A
            // null or unmatched Requirement leaves both false, and the sheet then shows both frame
            // and leaf.
            bool leafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);
            bool frameOnly = string.Equals(item.Requirement, "Frame only", StringComparison.OrdinalIgnoreCase);

            // Every fragment is appended in drawing order, so later elements paint over earlier
            // ones where they overlap.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            double svgW = 1190.0;
            double svgH = 842.0;
            double margin = 25.0;

            sb.AppendLine(Invariant($"<svg width='{svgW}' height='{svgH}' viewBox='0 0 {svgW} {svgH}' xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink'>"));
            // The outer border is inset by the margin on all four sides, so the drawable area is
            // 1140 by 792.
            sb.AppendLine(Invariant($"<rect x='{margin}' y='{margin}' width='{svgW - 2 * margin}' height='{svgH - 2 * margin}' fill='none' stroke='#000000' stroke-width='1.5'/>"));

            // Splits the bordered width into nine zones and centres a number in each, above and
            // below the border; for example, zone 1 is centred at 25 + 0.5 × 126.67 ≈ 88.3.
            double colW = (svgW - 2 * margin) / 9.0;
            for (int i = 1; i <= 9; i++)
            {
                double cx = margin + (i - 0.5) * colW;
                sb.AppendLine(Invariant($"<text x='{cx}' y='{margin - 7}' font-size='10' font-weight='bold' text-anchor='middle'>{i}</text>"));
                sb.AppendLine(Invariant($"<text x='{cx}' y='{svgH - margin + 14}' font-size='10' font-weight='bold' text-anchor='middle'>{i}</text>"));
            }

            // Six rows of 132 units each are labelled F at the top down to A at the bottom, on
            // both sides. The label y is shifted by 4 so the text sits roughly centred on the row
            // middle.
            double rowH = (svgH - 2 * margin) / 6.0;
            string[] rowAlphabets = new string[] { "F", "E", "D", "C", "B", "A" };
            for (int i = 0; i < 6; i++)
            {
                double cy = margin + (i + 0.5) * rowH;
                sb.AppendLine(Invariant($"<text x='{margin - 12}' y='{cy + 4}' font-size='10' font-weight='bold' text-anchor='middle'>{rowAlphabets[i]}</text>"));
                sb.AppendLine(Invariant($"<text x='{svgW - margin + 12}' y='{cy + 4}' font-size='10' font-weight='bold' text-anchor='middle'>{rowAlphabets[i]}</text>"));
            }

            // A missing project name falls back to a fixed code. The same displayProject value is
            // reused in the title block, so both places always agree.
            string displayProject = string.IsNullOrEmpty(projectName) ? "PRJ / 14-35" : projectName;
            sb.AppendLine(Invariant($"<text x='{margin + 15}' y='{margin + 18}' font-size='12' font-weight='bold' fill='#000000'>PROJECT CODE: {HtmlEncode(displayProject)}</text>"));
            sb.AppendLine(Invariant($"<text x='{svgW - margin - 180}' y='{margin + 18}' font-size='12' font-weight='bold' fill='#000000'>Doc. Ref. No. ALH/CA/001</text>"));
            sb.AppendLine(Invariant($"<line x1='{margin}' y1='{margin + 24}' x2='{svgW - margin}' y2='{margin + 24}' stroke='#000000' stroke-width='1'/>"));

            // Anchor for the top detail strip, just below the rule drawn at margin + 24; the frame
            // detail, frame profile and glass detail are placed relative to it.
            double detailsX = margin + 15;
            double detailsY = margin + 35;

            // Frame detail and frame profile are static artwork with fixed labels. They only
            // appear when the order includes the frame.
            if (!leafOnly)
            {
                sb.AppendLine(Invariant($"<g transform='translate({detailsX},{detailsY})'>"));
                sb.AppendLine($"<text x='80' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Door Frame Detail</text>");
                sb.AppendLine($"<rect x='10' y='25' width='140' height='100' fill='none' stroke='#000000' stroke-width='1'/>");
                sb.AppendLine($"<path d='M20,25 L40,45 M30,25 L50,45 M40,25 L60,45 M50,25 L70,45' stroke='#999999' stroke-width='0.8'/>");
                sb.AppendLine($"<text x='70' y='40' font-size='8'>R.C. Wall by Others</text>");
                sb.AppendLine($"<text x='70' y='55' font-size='8'>3mm. THK. Plate Frame</text>");
                sb.AppendLine($"<text x='70' y='70' font-size='8'>0.8mm. Sheet Door Skin</text>");
                sb.AppendLine($"<text x='70' y='85' font-size='8'>Honeycomb In-Fill</text>");
                sb.AppendLine($"<text x='70' y='100' font-size='8'>Metal Plug / Expansion Bolt</text>");
                sb.AppendLine($"<text x='70' y='115' font-size='8'>5mm. Sealant by Us</text>");
                sb.AppendLine($"</g>");

                // The frame profile sits 175 units to the right of the frame detail, on the same
                // baseline.
                double profX = detailsX + 175;
                double profY = detailsY;
                sb.AppendLine(Invariant($"<g transform='translate({profX},{profY})'>"));
                sb.AppendLine($"<text x='70' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Frame Profile</text>");
                sb.AppendLine($"<path d='M30,30 L30,120 L60,120 L60,90 L90,90 L90,30 Z' fill='none' stroke='#000000' stroke-width='1.5'/>");
                sb.AppendLine($"<text x='22' y='75' font-size='8'>12</text>");
                sb.AppendLine($"<text x='45' y='128' font-size='8'>56</text>");
                sb.AppendLine($"<text x='75' y='102' font-size='8'>40</text>");
                sb.AppendLine($"<text x='95' y='60' font-size='8'>100</text>");
                sb.AppendLine($"<text x='45' y='25' font-size='8'>12</text>");
                sb.AppendLine($"<text x='65' y='45' font-size='8'>16</text>");
                sb.AppendLine($"<text x='85' y='45' font-size='8'>48</text>");
                sb.AppendLine($"<text x='105' y='45' font-size='8'>52</text>");
                sb.AppendLine($"</g>");
            }

            // Glass details are drawn for every order except frame-only ones, whether or not
            // item.HasVision is set.
            if (!frameOnly)
            {
                double glassX = detailsX + 175;
                // Despite its name, glassY is used as the horizontal offset below. It works out to
                // 40 + 175 + 150 = 365, which puts this group right of the frame profile.
                double glassY = glassX + 150;
                double glassTopY = detailsY;
                // An empty VisionType is treated as "Frame Type", so only an exact
                // case-insensitive "Flush Type" selects the flush drawing.
                string gType = string.IsNullOrEmpty(item.VisionType) ? "Frame Type" : item.VisionType;

                sb.AppendLine(Invariant($"<g transform='translate({glassY},{glassTopY})'>"));
                sb.AppendLine($"<text x='90' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Glass fixing Details</text>");
                sb.AppendLine($"<rect x='10' y='25' width='160' height='100' fill='#f9f9f9' stroke='#000000' stroke-width='1'/>");
                sb.AppendLine($"<rect x='70' y='35' width='20' height='80' fill='#dbeafe' stroke='#2563eb' stroke-width='1'/>");

                // The flush variant draws the glass edges as two heavy lines. The other variant
                // draws two grey bead blocks beside the glass instead, with its own label set.
                if (gType.Equals("Flush Type", StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendLine($"<line x1='70' y1='35' x2='70' y2='115' stroke='#000000' stroke-width='1.5'/>");
                    sb.AppendLine($"<line x1='90' y1='35' x2='90' y2='115' stroke='#000000' stroke-width='1.5'/>");
                    sb.AppendLine($"<text x='95' y='45' font-size='7' font-weight='bold'>Flush Frame</text>");
                    sb.AppendLine($"<text x='95' y='60' font-size='7'>Glass Frame Welded</text>");
                    sb.AppendLine($"<text x='95' y='75' font-size='7'>Glass Glue Beading</text>");
                }
                else
                {
                    sb.AppendLine($"<rect x='62' y='45' width='8' height='60' fill='#cccccc' stroke='#000000' stroke-width='1'/>");
                    sb.AppendLine($"<rect x='90' y='45' width='8' height='60' fill='#cccccc' stroke='#000000' stroke-width='1'/>");
                    sb.AppendLine($"<text x='98' y='45' font-size='7' font-weight='bold'>Frame Type</text>");
                    sb.AppendLine($"<text x='98' y='60' font-size='7'>Screwed on Leaf</text>");
                    sb.AppendLine($"<text x='98' y='75' font-size='7'>M3 Screw / Glass Beading</text>");
                }
                // Non-positive thickness falls back to 6. The "0.#" format drops a trailing zero,
                // so 6 prints as "6" and 6.5 prints as "6.5".
                double gThk = item.VisionGlassThk > 0.0 ? item.VisionGlassThk : 6.0;
                sb.AppendLine($"<text x='15' y='45' font-size='7'>{gThk:0.#}mm toughened glass</text>");
                sb.AppendLine($"<text x='15' y='80' font-size='7'>Door Leaf 0.8mm THK</text>");
                sb.AppendLine($"<text x='15' y='95' font-size='7'>Honeycomb Infill</text>");
                sb.AppendLine($"</g>");
            }

            // The hardware set is a fixed three-row list; no item data feeds into it. It is
            // omitted for frame-only orders.
            if (!frameOnly)
            {
                double hwX = margin + 15;
                double hwY = margin + 175;
                sb.AppendLine(Invariant($"<g transform='translate({hwX},{hwY})'>"));
                sb.AppendLine($"<text x='0' y='12' font-size='10' font-weight='bold'>HARDWARE SET \"L\"</text>");
                // The table is written as XHTML markup in a foreignObject inside the SVG group,
                // with inline styles for borders and widths.
                sb.AppendLine($"<foreignObject x='0' y='16' width='300' height='95'><table xmlns='http://www.w3.org/1999/xhtml' style='width:300px; font-size:7px; border-collapse:collapse; border:1px solid #000;'>");
                sb.AppendLine($"  <tr style='background:#f1f5f9; border-bottom:1px solid #000;'>");
                sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px; width:30px;'>Sr. No.</th>");
                sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>DESCRIPTION</th>");
                sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px; width:45px;'>FINISH</th>");
                sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px; width:45px;'>QTY.</th>");
                sb.AppendLine($"    <th style='padding:2px; width:80px;'>MAKE/PART NO.</th>");
                sb.AppendLine($"  </tr>");
                sb.AppendLine($"  <tr style='border-bottom:1px solid #000;'>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>1.</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000;'>Butt Hinge 3090 - F - 4\"x3\"x3mm Ball Bearing</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>4 No.s</td>");
                sb.AppendLine($"    <td style='text-align:center;'>DORMA</td>");
                sb.AppendLine($"  </tr>");
                sb.AppendLine($"  <tr style='border-bottom:1px solid #000;'>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>2.</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000;'>SINLE POINT PANIC PUSH BAR</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>1 Pair</td>");
                sb.AppendLine($"    <td style='text-align:center;'>GEZE</td>");
                sb.AppendLine($"  </tr>");
                sb.AppendLine($"  <tr>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>3.</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000;'>EXTERNAL LEVER HANDLE</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>1 Pair</td>");
                sb.AppendLine($"    <td style='text-align:center;'>GEZE</td>");
                sb.AppendLine($"  </tr>");
                sb.AppendLine($"</table></foreignObject>");
                sb.AppendLine($"</g>");
            }

            // The schedule is placed 115 units below the hardware block's origin. It is drawn for
            // every requirement type, even when the hardware block is skipped.
            double scheduleX = margin + 15;
            double scheduleY = margin + 175 + 115;
            sb.AppendLine(Invariant($"<g transform='translate({scheduleX},{scheduleY})'>"));
            sb.AppendLine($"<text x='0' y='12' font-size='10' font-weight='bold'>DOOR SCHEDULE</text>");
            sb.AppendLine($"<foreignObject x='0' y='16' width='300' height='265'><table xmlns='http://www.w3.org/1999/xhtml' style='width:300px; font-size:7px; border-collapse:collapse; border:1px solid #000;'>");
            sb.AppendLine($"  <tr style='background:#f1f5f9; border-bottom:1px solid #000;'>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>Sr. No.</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>DOOR TYPE</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>FLOOR</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>LOCATION</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>S/O SIZE</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>FRAME SIZE</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>HANDING</th>");
            sb.AppendLine($"    <th style='border-right:1px solid #000; padding:2px;'>FIRE</th>");
            sb.AppendLine($"    <th style='padding:2px;'>QTY</th>");
            sb.AppendLine($"  </tr>");

            // These fallbacks are shared by the schedule, the handing chart and the elevation. An
            // item with zero width, for example, is shown and dimensioned as 1200 wide everywhere.
            string descHanding = string.IsNullOrEmpty(item.Handing) ? "LH" : item.Handing;
            double doorW = item.Width > 0.0 ? item.Width : 1200.0;
            double doorH = item.Height > 0.0 ? item.Height : 2400.0;
            // One schedule row per entry, so the loop bound of 8 and the "8no.s" total both depend
            // on this array keeping eight names.
            string[] floors = new string[] { "Basement", "First Floor", "First Mezzanine", "Second", "Third Floor", "Third Floor Mezzanine", "Fourth Floor", "Terrace Floor" };

            // Every row repeats the same door type, location, sizes, handing, fire rating and
            // quantity; only the serial number and floor differ.
            for (int f = 0; f < 8; f++)
            {
                sb.AppendLine($"  <tr style='border-bottom:1px solid #000;'>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>{f + 1}</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>D2</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000;'>{floors[f]}</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000;'>STAIRCASE</td>");
                // F0 rounds to whole millimetres, so a width of 1199.6 shows as 1200. The S/O
                // column shows the opening as entered, falling back to the door size; the frame
                // size column adds the jamb depth (100 when not set) to the door size.
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>{(item.SoWidth > 0.0 ? item.SoWidth : doorW):F0}x{(item.SoHeight > 0.0 ? item.SoHeight : doorH):F0}</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>{doorW:F0}x{doorH:F0}x{(item.Jamb > 0.0 ? item.Jamb : 100.0):F0}</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>{descHanding}</td>");
                sb.AppendLine($"    <td style='border-right:1px solid #000; text-align:center;'>2HR</td>");
                sb.AppendLine($"    <td style='text-align:center;'>01</td>");
                sb.AppendLine($"  </tr>");
            }
            // The colspan of 8 plus the quantity cell spans all nine header columns.
            sb.AppendLine($"  <tr style='background:#f8fafc; font-weight:bold;'>");
            sb.AppendLine($"    <td colspan='8' style='border-right:1px solid #000; text-align:right; padding:2px;'>TOTAL</td>");
            sb.AppendLine($"    <td style='text-align:center; padding:2px;'>8no.s</td>");
            sb.AppendLine($"  </tr>");
            sb.AppendLine($"</table></foreignObject>");
            sb.AppendLine($"</g>");

            double chartX = margin + 15;
            // The chart sits 285 units below the schedule origin, which leaves room for the
            // header, the eight rows and the total row.
            double chartY = scheduleY + 285;
            sb.AppendLine(Invariant($"<g transform='translate({chartX},{chartY})'>"));
            sb.AppendLine($"<text x='230' y='12' font-size='10' font-weight='bold' text-anchor='middle'>DOOR HANDING CHART ( ASTM )</text>");
            sb.AppendLine($"<rect x='0' y='20' width='460' height='75' fill='#ffffff' stroke='#000000' stroke-width='1'/>");

            // The schedule's descHanding value is compared case-insensitively against these eight
            // codes. Only a matching box is filled and given a heavier outline; an unlisted
            // handing highlights none.
            string[] manualHandings = new string[] { "RH", "LH", "RHR", "LHR", "RHA", "LHA", "RHRA", "LHRA" };
            for (int i = 0; i < 8; i++)
            {
                // Boxes are 48 wide on a 56 pitch. The last box starts at 10 + 7 × 56 = 402 and
                // ends at 450, inside the 460-wide chart frame.
                double bx = 10 + i * 56;
                bool active = manualHandings[i].Equals(descHanding, StringComparison.OrdinalIgnoreCase);
                sb.AppendLine(Invariant($"<rect x='{bx}' y='28' width='48' height='42' fill='{(active ? "#dbeafe" : "#ffffff")}' stroke='#000000' stroke-width='{(active ? "1.5" : "0.8")}'/>"));
                // Every box gets the same path shape; only the fill, stroke width and code label
                // change with the handing.
                sb.AppendLine(Invariant($"<path d='M{bx + 8},36 L{bx + 40},36 L{bx + 8},62' fill='none' stroke='#000000' stroke-width='1'/>"));
                sb.AppendLine(Invariant($"<text x='{bx + 24}' y='78' font-size='7' font-weight='bold' text-anchor='middle'>{manualHandings[i]}</text>"));
                sb.AppendLine(Invariant($"<text x='{bx + 24}' y='88' font-size='6' fill='#666666' text-anchor='middle'>INSIDE</text>"));
                sb.AppendLine(Invariant($"<text x='{bx + 24}' y='96' font-size='6' fill='#666666' text-anchor='middle'>OUTSIDE</text>"));
            }
            sb.AppendLine($"</g>");

            // The elevation group starts at a fixed x of 510 and shares its top with the detail
            // strip. All coordinates inside it are local to this translate.
            double elevX = 510;
            double elevY = margin + 35;
            // Real millimetres are multiplied by 0.22. The default 1200 × 2400 door becomes a 264
            // × 528 outline.
            double elevScale = 0.22;
            double elevW = doorW * elevScale;
            double elevH = doorH * elevScale;

            sb.AppendLine(Invariant($"<g transform='translate({elevX},{elevY})'>"));
            if (!leafOnly)
            {
                sb.AppendLine(Invariant($"<rect x='40' y='50' width='{elevW}' height='{elevH}' fill='none' stroke='#000000' stroke-width='1.5'/>"));
            }

            // The leaf is inset 10 on the top and sides but only 2 at the bottom. With the
            // defaults this gives a leaf at (50, 60) of size 244 × 516.
            double elGw = 10.0;
            double fOx = 40.0 + elGw;
            double fOy = 50.0 + elGw;
            // A door narrower than about 91 mm or shorter than about 55 mm would make fOw or fOh
            // negative.
            double fOw = elevW - 2.0 * elGw;
            double fOh = elevH - elGw - 2.0;

            if (!frameOnly)
            {
                sb.AppendLine(Invariant($"<rect x='{fOx}' y='{fOy}' width='{fOw}' height='{fOh}' fill='none' stroke='#000000' stroke-width='1.2'/>"));
                // Dashed infill lines are spaced 30 apart and stop 30 short of the bottom. For the
                // default leaf they run from y 90 to 540, sixteen lines in all.
                for (double hy = fOy + 30; hy < fOy + fOh - 30; hy += 30)
                {
                    sb.AppendLine(Invariant($"<line x1='{fOx + 10}' y1='{hy}' x2='{fOx + fOw - 10}' y2='{hy}' stroke='#cccccc' stroke-dasharray='4,4' stroke-width='0.8'/>"));
                }
                sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0}' y='{fOy + fOh * 0.75}' font-size='6' fill='#888888' text-anchor='middle'>Honey comb in-fill</text>"));

                // The vision panel is drawn only when the leaf is drawn and HasVision is set.
                // Missing panel sizes fall back to 450 × 600 mm.
                if (item.HasVision)
                {
                    double visW = item.VisW > 0.0 ? item.VisW : 450.0;
                    double visH = item.VisH > 0.0 ? item.VisH : 600.0;
                    double elVw = visW * elevScale;
                    double elVh = visH * elevScale;
                    // The panel is centred horizontally in the leaf and sits 60 below its top.
                    // Example: the default 99-wide panel gives vpX = 50 + (244 − 99) / 2 = 122.5
                    // and vpY = 120.
                    double vpX = fOx + (fOw - elVw) / 2.0;
                    double vpY = fOy + 60.0;
                    sb.AppendLine(Invariant($"<rect x='{vpX}' y='{vpY}' width='{elVw}' height='{elVh}' fill='none' stroke='#000000' stroke-width='1.2'/>"));
                    // Two parallel diagonal strokes mark glass. Their insets of 10 and 25 assume
                    // the panel is wider than 50 drawing units, which is about 227 mm at this
                    // scale.
                    sb.AppendLine(Invariant($"<line x1='{vpX + 10}' y1='{vpY + 15}' x2='{vpX + elVw - 10}' y2='{vpY + elVh - 15}' stroke='#999999' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<line x1='{vpX + 25}' y1='{vpY + 15}' x2='{vpX + elVw - 25}' y2='{vpY + elVh - 15}' stroke='#999999' stroke-width='0.8'/>"));
                    if (vpName)
                    {
                        sb.AppendLine(Invariant($"<line x1='{vpX + elVw / 2.0}' y1='{vpY + elVh / 2.0}' x2='{vpX + elVw + 60}' y2='{vpY + elVh / 2.0}' stroke='#000000' stroke-width='0.8'/>"));
                        sb.AppendLine(Invariant($"<text x='{vpX + elVw + 65}' y='{vpY + elVh / 2.0 - 5}' font-size='9' font-weight='bold'>Vision Panel Clear Glass</text>"));
                        // The callout always prints 6mm here, even when VisionGlassThk is set for
                        // the glass detail above.
                        sb.AppendLine(Invariant($"<text x='{vpX + elVw + 65}' y='{vpY + elVh / 2.0 + 10}' font-size='9' font-weight='bold'>({visW:F0} X {visH:F0} X 6mm)</text>"));
                    }
                }

                // The horizontal bar and small vertical block sit at 55% of leaf height; with the
                // defaults that is 60 + 516 × 0.55 = 343.8.
                double kickY = fOy + fOh * 0.55;
                sb.AppendLine(Invariant($"<rect x='{fOx + 20}' y='{kickY}' width='{fOw - 40}' height='8' fill='#999999' stroke='#000000' stroke-width='1'/>"));
                sb.AppendLine(Invariant($"<rect x='{fOx + fOw - 15}' y='{kickY - 6}' width='8' height='20' fill='#666666' stroke='#000000' stroke-width='1'/>"));
            }

            // The red undercut marker sits 3 below the leaf bottom. It is drawn only when the
            // frame is included, even though it measures against the leaf outline.
            if (!leafOnly)
            {
                sb.AppendLine(Invariant($"<line x1='{fOx}' y1='{fOy + fOh + 3}' x2='{fOx + fOw}' y2='{fOy + fOh + 3}' stroke='#cc0000' stroke-dasharray='3,3' stroke-width='1'/>"));
                sb.AppendLine(Invariant($"<text x='{fOx + 15}' y='{fOy + fOh + 18}' font-size='9' font-weight='bold' fill='#cc0000'>10 mm. Under Cut</text>"));
            }

            // Section A's cut line is placed 60 below the bar position and spans past both sides
            // of the elevation. It is drawn for every requirement type.
            double asY = fOy + fOh * 0.55;
            sb.AppendLine(Invariant($"<line x1='20' y1='{asY + 60}' x2='{elevW + 60}' y2='{asY + 60}' stroke='#000000' stroke-dasharray='6,3' stroke-width='1.5'/>"));
            sb.AppendLine(Invariant($"<text x='10' y='{asY + 64}' font-size='11' font-weight='bold'>A</text>"));
            sb.AppendLine(Invariant($"<text x='{elevW + 65}' y='{asY + 64}' font-size='11' font-weight='bold'>A</text>"));

            // Section B's cut line runs vertically through the leaf centre, from above the outline
            // to below it; with the defaults it sits at x = 50 + 122 = 172.
            sb.AppendLine(Invariant($"<line x1='{fOx + fOw / 2.0}' y1='30' x2='{fOx + fOw / 2.0}' y2='{elevH + 70}' stroke='#000000' stroke-dasharray='6,3' stroke-width='1.5'/>"));
            sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0 - 4}' y='25' font-size='11' font-weight='bold'>B</text>"));
            sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0 - 4}' y='{elevH + 85}' font-size='11' font-weight='bold'>B</text>"));

            // Label modes: both doorDim and doorName give "Width (1200mm)" wording; doorDim alone
            // gives "Width-1200"; doorName alone gives names with no numbers; neither draws no
            // dimension lines.
            if (doorDim && doorName != false)
            {
                if (!leafOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='40' y1='35' x2='{40.0 + elevW}' y2='35' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='{40.0 + elevW / 2.0}' y='30' font-size='9' text-anchor='middle'>Frame Width ({doorW:F0}mm)</text>"));
                    sb.AppendLine(Invariant($"<line x1='25' y1='50' x2='25' y2='{50.0 + elevH}' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='20' y='{50.0 + elevH / 2.0}' font-size='9' text-anchor='middle' transform='rotate(-90,20,{50.0 + elevH / 2.0})'>Frame Height ({doorH:F0}mm)</text>"));
                }
                if (!frameOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='{fOx}' y1='43' x2='{fOx + fOw}' y2='43' stroke='#000000' stroke-width='0.8'/>"));
                    // The leaf width label subtracts 86 from the frame width. For the default 1200
                    // this prints 1114, independent of the drawn fOw.
                    sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0}' y='41' font-size='8' text-anchor='middle'>Leaf Width ({doorW - 86:F0}mm)</text>"));
                }
            }
            else if (doorDim)
            {
                // This branch runs only when doorDim is true and doorName is false. It uses the
                // same lines as above but a hyphenated number format.
                if (!leafOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='40' y1='35' x2='{40.0 + elevW}' y2='35' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='{40.0 + elevW / 2.0}' y='30' font-size='9' text-anchor='middle'>Frame Width-{doorW:F0}</text>"));
                    sb.AppendLine(Invariant($"<line x1='25' y1='50' x2='25' y2='{50.0 + elevH}' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='20' y='{50.0 + elevH / 2.0}' font-size='9' text-anchor='middle' transform='rotate(-90,20,{50.0 + elevH / 2.0})'>Frame Height-{doorH:F0}</text>"));
                }
                if (!frameOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='{fOx}' y1='43' x2='{fOx + fOw}' y2='43' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0}' y='41' font-size='8' text-anchor='middle'>Door Leaf Width-{doorW - 86:F0}</text>"));
                }
            }
            else if (doorName)
            {
                // This branch runs only when doorName is true and doorDim is false. It draws the
                // same dimension lines with plain names and no values.
                if (!leafOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='40' y1='35' x2='{40.0 + elevW}' y2='35' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='{40.0 + elevW / 2.0}' y='30' font-size='9' text-anchor='middle'>Frame width</text>"));
                    sb.AppendLine(Invariant($"<line x1='25' y1='50' x2='25' y2='{50.0 + elevH}' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='20' y='{50.0 + elevH / 2.0}' font-size='9' text-anchor='middle' transform='rotate(-90,20,{50.0 + elevH / 2.0})'>Frame Height</text>"));
                }
                if (!frameOnly)
                {
                    sb.AppendLine(Invariant($"<line x1='{fOx}' y1='43' x2='{fOx + fOw}' y2='43' stroke='#000000' stroke-width='0.8'/>"));
                    sb.AppendLine(Invariant($"<text x='{fOx + fOw / 2.0}' y='41' font-size='8' text-anchor='middle'>Leaf width</text>"));
                }
            }

            // The captions follow the scaled height, so a taller door pushes them and everything
            // below them further down.
            sb.AppendLine(Invariant($"<text x='{40.0 + elevW / 2.0}' y='{50.0 + elevH + 35}' font-size='11' font-weight='bold' text-anchor='middle'>DOOR ELEVATION</text>"));
            sb.AppendLine(Invariant($"<text x='{40.0 + elevW / 2.0}' y='{50.0 + elevH + 48}' font-size='9' text-anchor='middle'>Door opening</text>"));

            // Section A starts 75 below the elevation outline, still inside the elevation group.
            // With the defaults it sits at 50 + 528 + 75 = 653 local, or 713 on the sheet.
            double secY = 50.0 + elevH + 75;
            sb.AppendLine(Invariant($"<g transform='translate(40,{secY})'>"));
            if (!leafOnly)
            {
                sb.AppendLine(Invariant($"<rect x='0' y='0' width='{elevW}' height='20' fill='#f1f5f9' stroke='#000000' stroke-width='1.2'/>"));
            }
            if (!frameOnly)
            {
                // The leaf strip reuses the elevation's 10 inset and fOw, so the section widths
                // stay in step with the elevation above.
                sb.AppendLine(Invariant($"<rect x='{elGw}' y='3' width='{fOw}' height='14' fill='#ffffff' stroke='#000000' stroke-width='1'/>"));
            }
            sb.AppendLine(Invariant($"<text x='{elevW / 2.0}' y='40' font-size='11' font-weight='bold' text-anchor='middle'>SECTION THRU - A</text>"));
            sb.AppendLine($"</g>");
            // This closes both the section group and the enclosing elevation group; the two
            // closing tags must stay paired with the two opening ones.
            sb.AppendLine($"</g>");

            // Section B is placed 110 right of the scaled elevation and 50 lower, so the top of
            // its jamb lines up with the elevation outline. With the defaults it sits at x 884, y
            // 110.
            double profileX = elevX + elevW + 110;
            double profileY = elevY + 50;
            sb.AppendLine(Invariant($"<g transform='translate({profileX},{profileY})'>"));
            if (!leafOnly)
            {
                sb.AppendLine(Invariant($"<rect x='0' y='0' width='25' height='{elevH}' fill='#ffffff' stroke='#000000' stroke-width='1.2'/>"));
                sb.AppendLine($"<text x='35' y='20' font-size='8' font-weight='bold'>Top Jamb Door Frame</text>");
                sb.AppendLine($"<text x='35' y='40' font-size='8'>Anchor Hole</text>");
            }
            if (!frameOnly)
            {
                // The leaf is inset 3 on each side and 12 from the top, and stops 10 short of the
                // jamb's bottom edge.
                sb.AppendLine(Invariant($"<rect x='3' y='12' width='19' height='{elevH - 22}' fill='#f9f9f9' stroke='#000000' stroke-width='1'/>"));
                sb.AppendLine(Invariant($"<text x='35' y='{elevH / 2.0}' font-size='8'>Honeycomb In-Fill</text>"));
                sb.AppendLine(Invariant($"<text x='35' y='{elevH - 40}' font-size='8'>Door Leaf 1.2mm. THK</text>"));
            }
            // The floor level line and its label sit 10 above the bottom of the jamb and extend
            // beyond it on the left.
            sb.AppendLine(Invariant($"<line x1='-10' y1='{elevH - 10}' x2='50' y2='{elevH - 10}' stroke='#cc0000' stroke-width='1'/>"));
            sb.AppendLine(Invariant($"<text x='55' y='{elevH - 8}' font-size='9' font-weight='bold' fill='#cc0000'>FFL..</text>"));
            sb.AppendLine(Invariant($"<text x='12' y='{elevH + 35}' font-size='11' font-weight='bold' text-anchor='middle'>SECTION - B</text>"));
            sb.AppendLine($"</g>");

            // The title block is pinned to the bottom-right inner corner of the border. It is 320
            // × 120, so its origin is at (845, 697).
            double tbX = svgW - margin - 320;
            double tbY = svgH - margin - 120;
            sb.AppendLine(Invariant($"<g transform='translate({tbX},{tbY})'>"));
            sb.AppendLine($"<rect x='0' y='0' width='320' height='120' fill='#ffffff' stroke='#000000' stroke-width='1.5'/>");
            sb.AppendLine($"<line x1='0' y1='30' x2='320' y2='30' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<line x1='0' y1='55' x2='320' y2='55' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<line x1='0' y1='80' x2='320' y2='80' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<line x1='160' y1='30' x2='160' y2='120' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<line x1='240' y1='30' x2='240' y2='80' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<text x='10' y='20' font-size='14' font-weight='bold' fill='#000000'>DRAVIRA</text>");
            sb.AppendLine($"<circle cx='290' cy='15' r='8' fill='none' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine($"<text x='290' y='18' font-size='7' text-anchor='middle'>3rd</text>");

            // Defaults the leaf type to SINGLE and upper-cases any given value. Frame-only orders
            // keep this first result; the next statement recomputes the other cases.
            string titleType = frameOnly ? 
                $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR FRAME" :
                (leafOnly ? $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR LEAF WITH GLASS PANEL" : $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR AND FRAME WITH GLASS PANEL");

            // Final wording: leaf-only orders get "DOOR LEAF", with "WITH GLASS PANEL" added only
            // when HasVision is set. Full orders without vision drop the glass suffix, and full
            // orders with vision keep the suffix chosen above.
            if (leafOnly) titleType = item.HasVision ? $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR LEAF WITH GLASS PANEL" : $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR LEAF";
            else if (!frameOnly && !item.HasVision) titleType = $"{(string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpper())} LEAF STAINLESS STEEL DOOR AND FRAME";

            sb.AppendLine($"<text x='10' y='46' font-size='8' font-weight='bold'>{titleType}</text>");
            sb.AppendLine($"<text x='10' y='70' font-size='7'>SCALE: AS SHOWN</text>");
            // An empty sdDate prints today's local date as dd-MM-yyyy. A given value is printed
            // exactly as passed in.
            sb.AppendLine($"<text x='165' y='70' font-size='7'>DATE: {(string.IsNullOrEmpty(sdDate) ? DateTime.Now.ToString("dd-MM-yyyy") : sdDate)}</text>");
            sb.AppendLine($"<text x='10' y='95' font-size='7' font-weight='bold'>DRAWING NUMBER: AHD-25-103</text>");
            sb.AppendLine($"<text x='165' y='95' font-size='7' font-weight='bold'>PROJECT: {HtmlEncode(displayProject)}</text>");
            sb.AppendLine($"<text x='165' y='110' font-size='7'>REVISION NUMBER: 01</text>");
            sb.AppendLine($"</g>");

            // The root element is closed only here, so every group opened above must already be
            // closed before the string is returned.
            sb.AppendLine("</svg>");
            return sb.ToString();
        }
    }
}
