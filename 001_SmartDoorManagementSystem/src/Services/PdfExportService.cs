/*
 * Turns one door configuration and its cost result into two customer documents, a quotation and a
 * shop drawing, and saves each as an HTML preview and as a one-page PDF. Each public entry point
 * derives the HTML path from the PDF path, writes the HTML first, then asks a private builder for
 * the PDF bytes and writes those. The PDF builders draw onto a nested PdfBuilder, which records
 * vector and text operators into one content stream. Its Build call must come after every drawing
 * call, because it wraps the stream as it stands with a catalog, page, two standard fonts, a
 * cross-reference table and a trailer. The shop drawing's HTML and PDF layouts are computed
 * separately, so a change to one view is not carried into the other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    /// <summary>
    /// Direct native PDF binary stream serializer to create quotation and shop drawing PDF files without requiring external downloads or COM references.
    /// </summary>
    public static class PdfExportService
    {
        /// <summary>
        /// Writes the quotation twice from the same inputs: an HTML page at the path made by
        /// replacing ".pdf" in filePath, then the PDF at filePath itself. Every money figure is
        /// read from result and printed, never recomputed here. File errors from File.WriteAllText
        /// or File.WriteAllBytes propagate to the caller, and if the HTML write throws, no PDF is
        /// written.
        /// </summary>
        public static void GenerateQuotation(string filePath, DoorConfiguration config, CalculationResult result)
        {
            // 1. Append a beautiful, premium HTML estimate sheet alongside for browser reviews
            string htmlPath = filePath.Replace(".pdf", ".html");
            // The whole page is built in memory and written in one call at the end, so an
            // exception while reading config or result (for example a null config) leaves no
            // partial HTML file behind.
            StringBuilder htmlSb = new StringBuilder();
            htmlSb.AppendLine("<!DOCTYPE html>");
            htmlSb.AppendLine("<html>");
            htmlSb.AppendLine("<head>");
            htmlSb.AppendLine("  <meta charset='utf-8'>");
            // Config values are concatenated straight into the markup; a null ProjectId becomes an
            // empty string, leaving only the "Quotation - " prefix in the title.
            htmlSb.AppendLine("  <title>Quotation - " + config.ProjectId + "</title>");
            // The style sheet is embedded so the preview needs no other files; it names only local
            // and generic fonts, so it renders the same when opened straight from disk.
            htmlSb.AppendLine("  <style>");
            htmlSb.AppendLine("    body { font-family: 'Segoe UI', Arial, sans-serif; background-color: #F3F4F6; color: #1F2937; margin: 0; padding: 40px; }");
            htmlSb.AppendLine("    .container { max-width: 850px; margin: 0 auto; background: #FFFFFF; padding: 40px; border-radius: 8px; box-shadow: 0 4px 10px rgba(0,0,0,0.08); border-top: 6px solid #4F46E5; }");
            htmlSb.AppendLine("    .header { display: flex; justify-content: space-between; border-bottom: 2px solid #E5E7EB; padding-bottom: 20px; margin-bottom: 25px; }");
            htmlSb.AppendLine("    .company-title { font-size: 26px; font-weight: 800; color: #111827; letter-spacing: 1px; }");
            htmlSb.AppendLine("    .company-title span { color: #4F46E5; }");
            htmlSb.AppendLine("    .doc-title { text-align: right; }");
            htmlSb.AppendLine("    .doc-title h1 { margin: 0; color: #4F46E5; font-size: 28px; font-weight: 900; }");
            // A two-column CSS grid places the client card and the standards card side by side
            // with a 20px gap.
            htmlSb.AppendLine("    .grid-info { display: grid; grid-template-columns: 1fr 1fr; gap: 20px; margin-bottom: 30px; }");
            htmlSb.AppendLine("    .info-card { background: #F9FAFB; border: 1px solid #E5E7EB; padding: 15px; border-radius: 6px; }");
            htmlSb.AppendLine("    .info-card h3 { margin-top: 0; margin-bottom: 10px; color: #4F46E5; font-size: 14px; text-transform: uppercase; letter-spacing: 0.5px; }");
            htmlSb.AppendLine("    .info-card p { margin: 4px 0; font-size: 13px; line-height: 1.4; }");
            htmlSb.AppendLine("    table { width: 100%; border-collapse: collapse; margin-top: 10px; margin-bottom: 30px; }");
            htmlSb.AppendLine("    th { background: #4F46E5; color: #FFFFFF; text-align: left; padding: 10px 12px; font-size: 13px; font-weight: 600; }");
            htmlSb.AppendLine("    td { padding: 12px; border-bottom: 1px solid #E5E7EB; font-size: 13px; vertical-align: top; }");
            htmlSb.AppendLine("    tr:nth-child(even) { background-color: #F9FAFB; }");
            // The flex container with flex-end pushes the fixed-width totals table against the
            // right edge, under the item amounts column.
            htmlSb.AppendLine("    .total-box { display: flex; justify-content: flex-end; margin-top: 15px; }");
            htmlSb.AppendLine("    .total-table { width: 340px; border: 1px solid #E5E7EB; border-radius: 6px; background-color: #F9FAFB; }");
            htmlSb.AppendLine("    .total-table td { padding: 8px 12px; border-bottom: none; }");
            // The total-row class marks only the selling-price row, giving it the larger green
            // text and a top rule that separates it from the net cost and markup lines.
            htmlSb.AppendLine("    .total-row { font-size: 16px; font-weight: 800; color: #10B981; border-top: 2px solid #E5E7EB; }");
            htmlSb.AppendLine("    .footer { text-align: center; margin-top: 50px; font-size: 11px; color: #9CA3AF; border-top: 1px solid #E5E7EB; padding-top: 15px; }");
            htmlSb.AppendLine("  </style>");
            htmlSb.AppendLine("</head>");
            htmlSb.AppendLine("<body>");
            htmlSb.AppendLine("  <div class='container'>");
            htmlSb.AppendLine("    <div class='header'>");
            htmlSb.AppendLine("      <div class='company-title'>DRAVIRA<span>DOORS</span></div>");
            htmlSb.AppendLine("      <div class='doc-title'>");
            htmlSb.AppendLine("        <h1>QUOTATION</h1>");
            htmlSb.AppendLine("        <p style='margin: 4px 0; font-size: 13px; color: #6B7280;'>Quote Ref: QT-" + config.ProjectId + "</p>");
            // DateTime.Now is read when the export runs, so the date is the machine's local date
            // at export time, not a stored quote date. The PDF reads the clock again separately,
            // so the two could differ if an export crosses midnight.
            htmlSb.AppendLine("        <p style='margin: 4px 0; font-size: 13px; color: #6B7280;'>Date: " + DateTime.Now.ToString("yyyy-MM-dd") + "</p>");
            htmlSb.AppendLine("      </div>");
            htmlSb.AppendLine("    </div>");
            htmlSb.AppendLine("    <div class='grid-info'>");
            htmlSb.AppendLine("      <div class='info-card'>");
            htmlSb.AppendLine("        <h3>Client &amp; Project Info</h3>");
            htmlSb.AppendLine("        <p><strong>Company Name:</strong> " + config.ClientName + "</p>");
            htmlSb.AppendLine("        <p><strong>Project Code:</strong> " + config.ProjectId + "</p>");
            // This line and the three standards lines below are fixed text that does not change
            // with config.
            htmlSb.AppendLine("        <p><strong>Export Route:</strong> Local File Directory</p>");
            htmlSb.AppendLine("      </div>");
            htmlSb.AppendLine("      <div class='info-card'>");
            htmlSb.AppendLine("        <h3>Standards &amp; Manufacturing</h3>");
            htmlSb.AppendLine("        <p><strong>Standards:</strong> ANSI/SDI A250.8 Standard Steel Doors</p>");
            htmlSb.AppendLine("        <p><strong>Clearance Class:</strong> Custom Sheet Metal Bending</p>");
            htmlSb.AppendLine("        <p><strong>Fire Protection:</strong> 2-Hour Rated Core Assembly</p>");
            htmlSb.AppendLine("      </div>");
            htmlSb.AppendLine("    </div>");
            htmlSb.AppendLine("    <h3>Materials &amp; Hardware Estimation</h3>");
            htmlSb.AppendLine("    <table>");
            htmlSb.AppendLine("      <thead>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <th style='width: 25%'>Item Component</th>");
            htmlSb.AppendLine("          <th style='width: 55%'>Specifications &amp; Calculation Variables</th>");
            htmlSb.AppendLine("          <th style='width: 20%; text-align: right;'>Item Total</th>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("      </thead>");
            htmlSb.AppendLine("      <tbody>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <td><strong>Door Leaf Skins</strong></td>");
            // Area and weight use default number formatting, so they show as many decimals as the
            // calculation produced, while the amount column uses F2. The 45mm thickness is fixed
            // text, and the W and H shown are the SoWidth and SoHeight values.
            htmlSb.AppendLine("          <td>Type: " + config.DoorType + " Leaf Configuration.<br/>Dimensions: " + config.SoWidth + "mm (W) x " + config.SoHeight + "mm (H) x 45mm (Thk).<br/>Calculated Surface Area: " + result.LeafSurfaceArea + " m² | Net weight: " + result.LeafWeight + " kg.</td>");
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.LeafMaterialCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <td><strong>Hollow Metal Frame</strong></td>");
            // JambWidth is the only config input on this row; the area, weight and cost all come
            // from result.
            htmlSb.AppendLine("          <td>Profile Wrap Girth based on Jamb depth of " + config.JambWidth + "mm.<br/>Profile area: " + result.FrameSurfaceArea + " m² | Net weight: " + result.FrameWeight + " kg.</td>");
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.FrameMaterialCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <td><strong>Insulated Core Infill</strong></td>");
            // CoreInfill is printed as given; an empty value leaves the sentence reading " Core
            // Board."
            htmlSb.AppendLine("          <td>Thermal Core Material: " + config.CoreInfill + " Core Board.<br/>Infill Thickness: 45mm compression skin backing.</td>");
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.CoreInfillCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            // A door counts as double whenever DoorType is non-empty and not "Single" in any
            // letter case. For example, "Double" and "Pair" both count as double, and a null or
            // empty DoorType counts as single.
            bool isDouble = !string.IsNullOrEmpty(config.DoorType) && !string.Equals(config.DoorType, "Single", StringComparison.OrdinalIgnoreCase);
            // For a double door the stored hinge count is split across two leaves by integer
            // division. For example, HingeCount 8 gives 4 per leaf, and 7 gives 3, with the
            // remainder dropped. A single door shows the full count.
            int hingeQty = isDouble ? config.HingeCount / 2 : config.HingeCount;
            htmlSb.AppendLine("          <td><strong>Hardware Set</strong></td>");
            // The lockset, panic bar and closer ids each fall back to "None" when null or empty.
            // HingeId has no fallback and prints blank when unset.
            htmlSb.AppendLine("          <td>Hinges ID: " + config.HingeId + " (Qty: " + hingeQty + " per leaf).<br/>Lockset: " + (string.IsNullOrEmpty(config.LocksetId) ? "None" : config.LocksetId) + " | Panic Push Bar: " + (string.IsNullOrEmpty(config.PanicBarId) ? "None" : config.PanicBarId) + " | Closer: " + (string.IsNullOrEmpty(config.CloserId) ? "None" : config.CloserId) + ".</td>");
            // Only the combined hardware total is shown; no per-item hardware prices appear on the
            // quotation.
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.TotalHardwareCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <td><strong>Manufacturing Labor</strong></td>");
            htmlSb.AppendLine("          <td>Welding, lock recesses punch cutouts, hinge mortises, clean polishing.</td>");
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.LaborCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("      </tbody>");
            htmlSb.AppendLine("    </table>");
            htmlSb.AppendLine("    <div class='total-box'>");
            htmlSb.AppendLine("      <table class='total-table'>");
            htmlSb.AppendLine("        <tr>");
            htmlSb.AppendLine("          <td>Manufacturing Net Cost:</td>");
            // The summary shows ManufacturingCost, MarkupAmount and TotalSellingPrice exactly as
            // result holds them, with no check that they add up.
            htmlSb.AppendLine("          <td style='text-align: right; font-weight: bold;'>$" + result.ManufacturingCost.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("        <tr>");
            // MarkupPercentage uses default formatting here, so 12.5 prints as 12.5, while the PDF
            // version rounds it with F0.
            htmlSb.AppendLine("          <td>Markup Amount (" + config.MarkupPercentage + "%):</td>");
            htmlSb.AppendLine("          <td style='text-align: right; font-weight: bold;'>$" + result.MarkupAmount.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("        <tr class='total-row'>");
            htmlSb.AppendLine("          <td>Total Selling Price:</td>");
            htmlSb.AppendLine("          <td style='text-align: right;'>$" + result.TotalSellingPrice.ToString("F2") + "</td>");
            htmlSb.AppendLine("        </tr>");
            htmlSb.AppendLine("      </table>");
            htmlSb.AppendLine("    </div>");
            htmlSb.AppendLine("    <div class='footer'>");
            htmlSb.AppendLine("      <p>Estimate generated entirely offline by DRAVIRA Steel Door Management System.</p>");
            htmlSb.AppendLine("    </div>");
            htmlSb.AppendLine("  </div>");
            htmlSb.AppendLine("</body>");
            htmlSb.AppendLine("</html>");
            // File.WriteAllText without an encoding argument writes UTF-8 with no byte-order mark,
            // which agrees with the meta charset declared in the head, so characters such as the
            // superscript in m² display correctly.
            File.WriteAllText(htmlPath, htmlSb.ToString());

            // 2. Generate genuine, binary, direct valid PDF byte stream
            byte[] pdfBytes = BuildQuotationPdfBytes(config, result);
            // The PDF bytes are fully built before this write, so an exception in the builder
            // leaves any earlier file at filePath unchanged, even though the HTML preview has
            // already been replaced.
            File.WriteAllBytes(filePath, pdfBytes);
        }

        /// <summary>
        /// Uses the same order as the quotation: the HTML preview from BuildShopDrawingHtml is
        /// written first, then the PDF bytes from BuildShopDrawingPdfBytes. The two builders lay
        /// out the sheet independently, the SVG with y growing downward and the PDF with y growing
        /// upward.
        /// </summary>
        public static void GenerateShopDrawing(string filePath, DoorConfiguration config, CalculationResult result)
        {
            // 1. Save premium interactive HTML preview alongside for high-fidelity resolution viewing
            string htmlPath = filePath.Replace(".pdf", ".html");
            string htmlContent = BuildShopDrawingHtml(config, result);
            // The HTML is written before the PDF bytes are built, so a failure while drawing the
            // PDF still leaves the preview on disk.
            File.WriteAllText(htmlPath, htmlContent);

            // 2. Generate highly detailed CAD vector shop drawing in pure PDF bytes
            byte[] pdfBytes = BuildShopDrawingPdfBytes(config, result);
            File.WriteAllBytes(filePath, pdfBytes);
        }

        // ---------------------------------------------------------------
        //  QUOTATION BINARY PDF GENERATION ENGINE
        // ---------------------------------------------------------------
        private static byte[] BuildQuotationPdfBytes(DoorConfiguration config, CalculationResult result)
        {
            // Sizes are in PDF points (1/72 inch). 595.28 by 841.89 is A4 portrait, the origin is
            // the lower-left corner, and y grows upward, so the layout starts near y 790 for the
            // top and reduces y to move down the page.
            PdfBuilder pdf = new PdfBuilder(595.28, 841.89); // A4 Portrait standard

            // Background and border accents
            pdf.DrawRect(20, 20, 555.28, 801.89, 0.2, 0.2, 0.3, 0.2, 0.2, 0.3, 1.5, false);
            // "F1" and "F2" are the resource names that PdfBuilder.Build binds to Helvetica and
            // Helvetica-Bold. Any other font name would refer to a resource the page does not
            // declare. The border above is drawn with fill set to false, so its fill colour
            // arguments are ignored and only the outline is stroked.
            pdf.DrawText("DRAVIRA DOORS", 40, 790, "F2", 20, 0.1, 0.1, 0.3);
            // Text positions are fixed; nothing is measured or wrapped, so the right-hand title
            // starts at x 380 whatever its length.
            pdf.DrawText("QUOTATION ESTIMATE", 380, 790, "F2", 18, 0.3, 0.2, 0.8);
            
            // A horizontal rule follows at y 745, running from x 40 to 535.28, which is 60 points
            // short of the page width so that both margins match.
            pdf.DrawText("Quote Ref: QT-" + config.ProjectId, 380, 772, "F1", 10, 0.4, 0.4, 0.4);
            pdf.DrawText("Date: " + DateTime.Now.ToString("yyyy-MM-dd"), 380, 758, "F1", 10, 0.4, 0.4, 0.4);

            // Horizontal line
            pdf.DrawLine(40, 745, 535.28, 745, 0.8, 0.8, 0.8, 1.0);

            // 2-Column Details Grid
            pdf.DrawRect(40, 665, 240, 70, 0.9, 0.9, 0.95, 0.2, 0.2, 0.5, 1.0, true);
            // The two cards span x 40–280 and 295–535 over y 665–735, so together with the
            // 15-point gap they cover the same 495-point width as the table below.
            pdf.DrawText("CLIENT & PROJECT INFO", 50, 720, "F2", 10, 0.2, 0.2, 0.7);
            pdf.DrawText("Client: " + config.ClientName, 50, 704, "F1", 9, 0.1, 0.1, 0.1);
            pdf.DrawText("Project Code: " + config.ProjectId, 50, 690, "F1", 9, 0.1, 0.1, 0.1);

            pdf.DrawRect(295, 665, 240, 70, 0.9, 0.9, 0.95, 0.2, 0.2, 0.5, 1.0, true);
            pdf.DrawText("MANUFACTURING STANDARDS", 305, 720, "F2", 10, 0.2, 0.2, 0.7);
            pdf.DrawText("Standard: ANSI/SDI A250.8", 305, 704, "F1", 9, 0.1, 0.1, 0.1);
            // The rating text here is fixed and does not come from config, the same as in the HTML
            // standards card.
            pdf.DrawText("Fire Rating: 2-Hour (UL10C)", 305, 690, "F1", 9, 0.1, 0.1, 0.1);

            // Table headers
            double y = 630;
            // y starts as the bottom edge of the header band (630–650). Each table row first moves
            // y down by its own height before drawing, so y always holds the bottom edge of the
            // row just drawn, and text sits at y + 6 or y + 10 inside the band.
            pdf.DrawRect(40, y, 495, 20, 0.2, 0.2, 0.6, 0.2, 0.2, 0.6, 1.0, true);
            pdf.DrawText("Item Component", 50, y + 6, "F2", 10, 1.0, 1.0, 1.0);
            pdf.DrawText("Specifications & Calculation Variables", 180, y + 6, "F2", 10, 1.0, 1.0, 1.0);
            pdf.DrawText("Item Total ($)", 460, y + 6, "F2", 10, 1.0, 1.0, 1.0);

            // Table rows
            string[,] rows = new string[5, 3];
            // The 5×3 array holds the label, specification and amount for each row; the loop below
            // assumes exactly five rows.
            rows[0, 0] = "Door Leaf Skins";
            // Unlike the HTML, the area is rounded with F2 here, while DoorType and the opening
            // sizes use default formatting.
            rows[0, 1] = string.Format("{0} Leaf | {1}x{2}x45mm | Area: {3:F2}m²", config.DoorType, config.SoWidth, config.SoHeight, result.LeafSurfaceArea);
            rows[0, 2] = string.Format("${0:F2}", result.LeafMaterialCost);

            rows[1, 0] = "Hollow Metal Frame";
            rows[1, 1] = string.Format("Profile Jamb: {0}mm | Area: {1:F2}m²", config.JambWidth, result.FrameSurfaceArea);
            rows[1, 2] = string.Format("${0:F2}", result.FrameMaterialCost);

            rows[2, 0] = "Insulated Core";
            rows[2, 1] = string.Format("Core Material: {0} Core Board", config.CoreInfill);
            rows[2, 2] = string.Format("${0:F2}", result.CoreInfillCost);

            rows[3, 0] = "Hardware Set";
            // This row prints the full HingeCount, not the per-leaf figure the HTML shows, and it
            // lists only the lock and closer ids, each falling back to "None".
            rows[3, 1] = string.Format("Hinges Qty: {0} | Lock: {1} | Closer: {2}", config.HingeCount, string.IsNullOrEmpty(config.LocksetId) ? "None" : config.LocksetId, string.IsNullOrEmpty(config.CloserId) ? "None" : config.CloserId);
            rows[3, 2] = string.Format("${0:F2}", result.TotalHardwareCost);

            rows[4, 0] = "Manufacturing Labor";
            rows[4, 1] = "Laser cut, notch, press-brake fold, welding & assembly";
            rows[4, 2] = string.Format("${0:F2}", result.LaborCost);

            // Tracing y from 630 through the loop gives row bottoms of 600, 570, 540, 510 and 480,
            // each band 30 points tall.
            for (int i = 0; i < 5; i++)
            {
                y -= 30;
                // Rows 0, 2 and 4 get the lighter 0.98 grey and rows 1 and 3 get 0.94, which gives
                // alternating stripes.
                double bgColor = (i % 2 == 0) ? 0.98 : 0.94;
                pdf.DrawRect(40, y, 495, 30, bgColor, bgColor, bgColor, 0.8, 0.8, 0.8, 0.5, true);
                pdf.DrawText(rows[i, 0], 50, y + 10, "F2", 9, 0.1, 0.1, 0.1);
                pdf.DrawText(rows[i, 1], 180, y + 10, "F1", 8, 0.3, 0.3, 0.3);
                // The amount column starts at x 460 and is left-aligned from there, not
                // right-aligned against the table edge.
                pdf.DrawText(rows[i, 2], 460, y + 10, "F2", 9, 0.1, 0.5, 0.2);
            }

            // Dynamic Subtotal summary box
            y -= 120;
            // After the loop y is 480; the summary box sits 120 lower, at 360–460, which leaves a
            // 20-point gap below the last row. Its label and value baselines are offsets from this
            // box.
            pdf.DrawRect(295, y, 240, 100, 0.96, 0.96, 0.98, 0.3, 0.3, 0.7, 1.0, true);
            pdf.DrawText("Manufacturing Net Cost:", 305, y + 75, "F1", 9, 0.2, 0.2, 0.2);
            pdf.DrawText(string.Format("${0:F2}", result.ManufacturingCost), 460, y + 75, "F2", 9, 0.1, 0.1, 0.1);

            // F0 rounds the markup percentage to a whole number, so 15.4 prints as "15".
            pdf.DrawText(string.Format("Markup Amount ({0:F0}%):", config.MarkupPercentage), 305, y + 55, "F1", 9, 0.2, 0.2, 0.2);
            pdf.DrawText(string.Format("${0:F2}", result.MarkupAmount), 460, y + 55, "F2", 9, 0.1, 0.1, 0.1);

            // The rule at y + 45 separates the net cost and markup lines from the selling-price
            // line below it.
            pdf.DrawLine(305, y + 45, 525, y + 45, 0.3, 0.3, 0.7, 1.0);
            pdf.DrawText("Total Selling Price:", 305, y + 20, "F2", 11, 0.1, 0.5, 0.2);
            pdf.DrawText(string.Format("${0:F2}", result.TotalSellingPrice), 460, y + 20, "F2", 11, 0.1, 0.5, 0.2);

            // The footer has a fixed position at y 40, independent of where the table ends.
            pdf.DrawText("Estimate generated by DRAVIRA Steel Door Management System", 130, 40, "F1", 8, 0.5, 0.5, 0.5);

            // Build must be the last call, because it serializes the content stream as it stands
            // at this point.
            return pdf.Build();
        }

        // ---------------------------------------------------------------
        //  SHOP DRAWING BINARY PDF GENERATION ENGINE
        // ---------------------------------------------------------------
        private static byte[] BuildShopDrawingPdfBytes(DoorConfiguration config, CalculationResult result)
        {
            // 1190.55 by 841.89 points is A3 landscape, with the same bottom-left origin and
            // upward y as the quotation page.
            PdfBuilder pdf = new PdfBuilder(1190.55, 841.89); // A3 Landscape native size

            // Border and block border accents
            double margin = 30.0;
            // With a 30-point margin, the frame is 1130.55 wide and 781.89 tall.
            double paperW = 1190.55 - 2 * margin;
            double paperH = 841.89 - 2 * margin;
            
            double x0 = margin;
            double y0 = margin;
            // x1 = 1160.55 and y1 = 811.89 are the right and top edges of the drawing frame; later
            // sections are placed relative to these four edges.
            double x1 = margin + paperW;
            double y1 = margin + paperH;

            // The frame is drawn with fill set to false, so only its outline is stroked.
            pdf.DrawRect(x0, y0, paperW, paperH, 0.1, 0.1, 0.2, 0.1, 0.1, 0.2, 1.5, false);

            // Inner Grid Lines (1-9 & A-F positioning markers)
            double cellW = paperW / 9.0;
            // Column markers sit at the centre of nine equal bands: cellW ≈ 125.62, so column 1 is
            // centred at 30 + 62.81 ≈ 92.8, and the text is shifted 3 points left to roughly
            // centre a single digit.
            for (int i = 1; i <= 9; i++)
            {
                double cx = x0 + (i - 0.5) * cellW;
                // Each number is drawn twice, just above the frame at y1 + 4 and just below it at
                // y0 − 10, so both copies fall in the margin outside the frame line.
                pdf.DrawText(i.ToString(), cx - 3, y1 + 4, "F2", 8, 0.2, 0.2, 0.2);
                pdf.DrawText(i.ToString(), cx - 3, y0 - 10, "F2", 8, 0.2, 0.2, 0.2);
            }

            // cellH ≈ 130.32 divides the frame height into six bands.
            double cellH = paperH / 6.0;
            string[] letters = new string[] { "F", "E", "D", "C", "B", "A" };
            for (int i = 0; i < 6; i++)
            {
                // Index 0 gives the lowest band because PDF y grows upward, so "F" labels the
                // bottom band and "A" the top. The SVG preview lists the letters in the same order
                // but puts "F" at the top.
                double cy = y0 + (i + 0.5) * cellH;
                pdf.DrawText(letters[i], x0 - 12, cy - 3, "F2", 8, 0.2, 0.2, 0.2);
                pdf.DrawText(letters[i], x1 + 4, cy - 3, "F2", 8, 0.2, 0.2, 0.2);
            }

            // Title block header
            string projCode = string.IsNullOrEmpty(config.ProjectId) ? "PRJ / 14-35" : config.ProjectId;
            // The project code falls back to fixed text when ProjectId is null or empty, and the
            // same value is reused in the title block.
            pdf.DrawText("PROJECT CODE: " + projCode, x0 + 15, y1 - 15, "F2", 10, 0.1, 0.1, 0.2);
            // Placed 140 points in from the right frame edge; the reference text is fixed.
            pdf.DrawText("Doc. Ref. No. ALH/CA/001", x1 - 140, y1 - 15, "F2", 10, 0.1, 0.1, 0.2);
            // The header rule 22 points below the frame top separates the header line from the
            // drawing area.
            pdf.DrawLine(x0, y1 - 22, x1, y1 - 22, 0.1, 0.1, 0.2, 1.0);

            // --- 1. Title Block Bottom-Right ---
            double tbW = 320;
            double tbH = 120;
            // The title block is anchored to the bottom-right corner of the frame: tbX = 1160.55 −
            // 320 = 840.55 and tbY = y0 = 30.
            double tbX = x1 - tbW;
            double tbY = y0;
            pdf.DrawRect(tbX, tbY, tbW, tbH, 1.0, 1.0, 1.0, 0.1, 0.1, 0.2, 1.5, true);
            // Horizontal rules at heights 85, 60 and 35 split the block into bands for the company
            // name, title, scale and date, and drawing number.
            pdf.DrawLine(tbX, tbY + 85, tbX + tbW, tbY + 85, 0.1, 0.1, 0.2, 1.0);
            pdf.DrawLine(tbX, tbY + 60, tbX + tbW, tbY + 60, 0.1, 0.1, 0.2, 1.0);
            pdf.DrawLine(tbX, tbY + 35, tbX + tbW, tbY + 35, 0.1, 0.1, 0.2, 1.0);
            // The vertical divider covers only the lower 60 points, so the scale, date, drawing
            // number and project fields split into two columns while the title band spans the full
            // width.
            pdf.DrawLine(tbX + 160, tbY, tbX + 160, tbY + 60, 0.1, 0.1, 0.2, 1.0);

            pdf.DrawText("DRAVIRA", tbX + 10, tbY + 95, "F2", 18, 0.1, 0.1, 0.4);
            // A null or empty DoorType falls back to "SINGLE", as in the HTML preview. "Double"
            // with a vision panel gives "DOUBLE LEAF STAINLESS STEEL DOOR AND FRAME WITH GLASS
            // PANEL".
            string doorTypeTitle = string.IsNullOrEmpty(config.DoorType) ? "SINGLE" : config.DoorType.ToUpper();
            string drawTitle = config.HasVisionPanel ? string.Format("{0} LEAF STAINLESS STEEL DOOR AND FRAME WITH GLASS PANEL", doorTypeTitle) : string.Format("{0} LEAF STAINLESS STEEL DOOR AND FRAME", doorTypeTitle);
            pdf.DrawText(drawTitle, tbX + 10, tbY + 68, "F2", 7.5, 0.1, 0.1, 0.2);
            
            pdf.DrawText("SCALE: AS SHOWN", tbX + 10, tbY + 45, "F1", 7.0, 0.2, 0.2, 0.2);
            // This sheet uses the dd-MM-yyyy date format, while both quotation outputs use
            // yyyy-MM-dd.
            pdf.DrawText("DATE: " + DateTime.Now.ToString("dd-MM-yyyy"), tbX + 170, tbY + 45, "F1", 7.0, 0.2, 0.2, 0.2);
            
            // The drawing number and revision are fixed text, not taken from config.
            pdf.DrawText("DRAWING NUMBER: AHD-25-103", tbX + 10, tbY + 20, "F2", 7.0, 0.2, 0.2, 0.2);
            pdf.DrawText("PROJECT: " + projCode, tbX + 170, tbY + 20, "F2", 7.0, 0.2, 0.2, 0.2);
            
            pdf.DrawText("REVISION NUMBER: 01", tbX + 170, tbY + 5, "F1", 7.0, 0.2, 0.2, 0.2);

            // --- 2. Door elevation (Right zone) ---
            double doorX = 540;
            // The elevation box has a fixed size of 220 × 480 points whatever the opening size;
            // SoWidth and SoHeight appear only in the dimension labels and in the vision-panel
            // proportions below.
            double doorY = 160;
            double doorW = 220;
            double doorH = 480;
            pdf.DrawRect(doorX, doorY, doorW, doorH, 0.95, 0.95, 0.95, 0.2, 0.2, 0.2, 1.5, true);
            double frameInset = 12;
            // The frame's inner outline is inset 12 points on each side and starts 10 points up: x
            // 552, y 170, width 196, height 468.
            pdf.DrawRect(doorX + frameInset, doorY + 10, doorW - 2 * frameInset, doorH - frameInset, 0.9, 0.9, 0.9, 0.3, 0.3, 0.3, 1.0, true);

            // Door leaf
            double leafX = doorX + frameInset + 2;
            // The leaf sits 2 points inside the frame opening: leafX 554, leafY 170, leafW 192,
            // leafH 458.
            double leafY = doorY + 10;
            double leafW = doorW - 2 * frameInset - 4;
            double leafH = doorH - frameInset - 10;
            // Every later feature on the elevation (hatching, vision panel, closer, handle,
            // undercut and section B) is positioned from these leaf values.
            pdf.DrawRect(leafX, leafY, leafW, leafH, 0.85, 0.85, 0.88, 0.2, 0.2, 0.5, 1.0, true);

            // Hatching patterns
            for (double dy = leafY + 20; dy < leafY + leafH - 20; dy += 25)
            {
                // The loop starts at leafY + 20 = 190 and steps by 25 while below 608, so it draws
                // 17 dashed lines from 190 to 590. "[2 2]" gives 2-point dashes with 2-point gaps.
                pdf.DrawLine(leafX + 10, dy, leafX + leafW - 10, dy, 0.7, 0.7, 0.75, 0.5, "[2 2]");
            }
            // The label is placed near the leaf centre by a fixed 30-point shift, not by measuring
            // the text.
            pdf.DrawText("Honey comp in-fill", leafX + leafW / 2 - 30, leafY + 60, "F1", 6, 0.4, 0.4, 0.4);

            // Vision panel scaled to the leaf
            if (config.HasVisionPanel)
            {
                // The panel takes the same fraction of the leaf as the glass takes of the opening.
                // For example, VisionWidth 200 with SoWidth 1000 gives 0.2 × 192 = 38.4 points. A
                // zero or negative SoWidth is replaced by 1200 to avoid dividing by it.
                double vScaledW = config.VisionWidth / (config.SoWidth > 0 ? config.SoWidth : 1200.0) * leafW;
                // Height works the same way: VisionHeight 600 with SoHeight 2400 gives 0.25 × 458
                // = 114.5 points, with 2400 used when SoHeight is not positive.
                double vScaledH = config.VisionHeight / (config.SoHeight > 0 ? config.SoHeight : 2400.0) * leafH;
                // Small or zero results are replaced by fixed sizes (35 wide, 90 tall). A
                // VisionWidth of 0, for instance, is drawn 35 points wide, so the panel stays
                // visible.
                if (vScaledW < 10)
                {
                    vScaledW = 35;
                }
                if (vScaledH < 20)
                {
                    vScaledH = 90;
                }
                // The panel is centred across the leaf, then raised 30 points above the vertical
                // centre. With the 38.4 × 114.5 example, vX ≈ 630.8 and vY ≈ 200 + 171.75 =
                // 371.75.
                double vX = leafX + (leafW - vScaledW) / 2;
                double vY = leafY + (leafH - vScaledH) / 2 + 30;

                pdf.DrawRect(vX, vY, vScaledW, vScaledH, 0.75, 0.88, 0.95, 0.2, 0.2, 0.6, 1.0, true);
                // The two white diagonals inside the blue rectangle mark it as glass.
                pdf.DrawLine(vX + 5, vY + 10, vX + vScaledW - 5, vY + vScaledH - 10, 1.0, 1.0, 1.0, 0.75);
                pdf.DrawLine(vX + 15, vY + 10, vX + vScaledW - 15, vY + vScaledH - 10, 1.0, 1.0, 1.0, 0.75);

                // The leader runs 45 points right from the panel's mid-height, and the label
                // starts 5 points beyond its end.
                pdf.DrawLine(vX + vScaledW, vY + vScaledH / 2, vX + vScaledW + 45, vY + vScaledH / 2, 0.2, 0.2, 0.2, 0.75);
                // The label prints the entered glass sizes, falling back to 200 and 600 when they
                // are not positive. It can therefore differ from the drawn size, which uses its
                // own fallbacks.
                pdf.DrawText(string.Format("Vision Panel Clear Glass ({0:F0} X {1:F0} X 6mm)", config.VisionWidth > 0 ? config.VisionWidth : 200.0, config.VisionHeight > 0 ? config.VisionHeight : 600.0), vX + vScaledW + 50, vY + vScaledH / 2 - 3, "F2", 7, 0.1, 0.1, 0.3);
            }

            // Door closer
            pdf.DrawRect(leafX + leafW / 2 - 25, leafY + leafH - 15, 50, 10, 0.3, 0.3, 0.3, 0.1, 0.1, 0.1, 0.75, true);
            // The closer body is centred just under the leaf top; its arm runs from the body
            // centre up and left to a point 3 points above the leaf top.
            pdf.DrawLine(leafX + leafW / 2, leafY + leafH - 10, leafX + 15, leafY + leafH + 3, 0.3, 0.3, 0.3, 0.75);
            pdf.DrawText("Door closer", leafX + leafW / 2 + 30, leafY + leafH - 5, "F1", 7, 0.2, 0.2, 0.2);

            // Lock and pull handle
            double handleY = leafY + leafH * 0.45;
            // handleY = 170 + 0.45 × 458 = 376.1. The handle strip sits 12 points in from the
            // leaf's right edge, and the same height sets section line A below.
            pdf.DrawRect(leafX + leafW - 12, handleY - 20, 8, 40, 0.4, 0.4, 0.4, 0.1, 0.1, 0.1, 0.75, true);
            // Both hardware labels are fixed text placed 15 points right of the leaf and do not
            // follow the lockset or other hardware ids in config.
            pdf.DrawText("Dead Lock-288A", leafX + leafW + 15, handleY - 10, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("D'Type Pull Handle", leafX + leafW + 15, handleY + 5, "F1", 7, 0.2, 0.2, 0.2);

            // Under cut
            pdf.DrawLine(leafX, leafY - 5, leafX + leafW, leafY - 5, 0.8, 0.2, 0.2, 0.75, "[3 3]");
            pdf.DrawText("10 mm. Under Cut", leafX + 10, leafY - 15, "F2", 7, 0.8, 0.2, 0.2);

            // Standard dims
            pdf.DrawLine(doorX, doorY + doorH + 20, doorX + doorW, doorY + doorH + 20, 0.3, 0.3, 0.3, 0.75);
            // The frame width label shows SoWidth, or 1050 when SoWidth is not positive; its
            // dimension line runs 20 points above the box.
            pdf.DrawText(string.Format("Frame Width-{0:F0}", config.SoWidth > 0 ? config.SoWidth : 1050.0), doorX + doorW / 2 - 35, doorY + doorH + 25, "F2", 8, 0.2, 0.2, 0.2);

            pdf.DrawLine(leafX, doorY + doorH + 8, leafX + leafW, doorY + doorH + 8, 0.3, 0.3, 0.3, 0.75);
            // The leaf width label is SoWidth − 86 when SoWidth exceeds 86, else 964. For example,
            // 1050 gives 964 and 1200 gives 1114.
            pdf.DrawText(string.Format("Door Leaf Width-{0:F0}", config.SoWidth > 86 ? config.SoWidth - 86.0 : 964.0), leafX + leafW / 2 - 35, doorY + doorH + 12, "F1", 7, 0.2, 0.2, 0.2);

            pdf.DrawLine(doorX - 20, doorY, doorX - 20, doorY + doorH, 0.3, 0.3, 0.3, 0.75);
            pdf.DrawText(string.Format("Frame Height-{0:F0}", config.SoHeight > 0 ? config.SoHeight : 2400.0), doorX - 60, doorY + doorH / 2, "F2", 8, 0.2, 0.2, 0.2);

            pdf.DrawText("DOOR ELEVATION", doorX + doorW / 2 - 45, doorY - 35, "F2", 10, 0.1, 0.1, 0.2);
            // Both captions sit below the box, under section line B's lower end, and are centred
            // by fixed shifts.
            pdf.DrawText("Door opening", doorX + doorW / 2 - 30, doorY - 48, "F1", 8, 0.3, 0.3, 0.3);

            // Section line A (horizontal markers)
            pdf.DrawLine(doorX - 15, handleY, doorX + doorW + 15, handleY, 0.1, 0.1, 0.2, 1.2, "[4 2]");
            // Section line A is a dashed horizontal line through the handle height at 376.1,
            // extended 15 points past each side, with an "A" at both ends.
            pdf.DrawText("A", doorX - 25, handleY - 3, "F2", 10, 0.1, 0.1, 0.2);
            pdf.DrawText("A", doorX + doorW + 20, handleY - 3, "F2", 10, 0.1, 0.1, 0.2);

            // Section line B (vertical center markers)
            pdf.DrawLine(leafX + leafW / 2, doorY - 20, leafX + leafW / 2, doorY + doorH + 35, 0.1, 0.1, 0.2, 1.2, "[4 2]");
            // Section line B runs vertically through the leaf centre, from 20 below the box to 35
            // above it, with a "B" just beyond each end.
            pdf.DrawText("B", leafX + leafW / 2 - 3, doorY - 30, "F2", 10, 0.1, 0.1, 0.2);
            pdf.DrawText("B", leafX + leafW / 2 - 3, doorY + doorH + 42, "F2", 10, 0.1, 0.1, 0.2);

            // --- Section A-A (Horizontal section) ---
            double sectA_X = doorX;
            // Section A-A is a horizontal strip 80 points below the elevation (y 80), as wide as
            // the elevation box, with the leaf drawn inset 15 points on each side.
            double sectA_Y = doorY - 80;
            pdf.DrawRect(sectA_X, sectA_Y, doorW, 18, 0.9, 0.9, 0.9, 0.2, 0.2, 0.2, 1.0, true);
            pdf.DrawRect(sectA_X + 15, sectA_Y + 3, doorW - 30, 12, 0.8, 0.8, 0.85, 0.3, 0.3, 0.3, 1.0, true);
            pdf.DrawText("SECTION THRU - A", sectA_X + doorW / 2 - 45, sectA_Y - 14, "F2", 9, 0.1, 0.1, 0.2);

            // --- Section B-B (Vertical section) ---
            double sectB_X = doorX + doorW + 140;
            // Section B-B is a vertical strip 140 points right of the elevation (x 900), as tall
            // as the box. Its callouts start 25 points to its right.
            double sectB_Y = doorY;
            pdf.DrawRect(sectB_X, sectB_Y, 18, doorH, 0.9, 0.9, 0.9, 0.2, 0.2, 0.2, 1.0, true);
            pdf.DrawText("SECTION - B", sectB_X - 15, sectB_Y - 18, "F2", 9, 0.1, 0.1, 0.2);
            // Leader annotations
            pdf.DrawText("Top Jamb Door Frame", sectB_X + 25, sectB_Y + doorH - 20, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("Anchor Hole", sectB_X + 25, sectB_Y + doorH - 40, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("Honeycomb In-Fill", sectB_X + 25, sectB_Y + doorH / 2, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("Door Leaf 1.2mm. THK.", sectB_X + 25, sectB_Y + 30, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawLine(sectB_X - 10, sectB_Y + 10, sectB_X + 45, sectB_Y + 10, 0.8, 0.2, 0.2, 1.0);
            pdf.DrawText("FFL..", sectB_X + 50, sectB_Y + 8, "F2", 8, 0.8, 0.2, 0.2);

            // --- 3. Hollow Metal Frame Profile (Cross-section) ---
            double f2X = x0 + 20;
            // The frame-profile panel sits 20 points inside the left frame edge and 260 points
            // below its top (50, 551.89). It is 140 × 220, so its top at 771.89 stays below the
            // header rule at 789.89.
            double f2Y = y1 - 260;
            pdf.DrawRect(f2X, f2Y, 140, 220, 0.98, 0.98, 0.98, 0.3, 0.3, 0.3, 1.0, true);
            pdf.DrawText("Frame Profile", f2X + 35, f2Y + 200, "F2", 10, 0.1, 0.1, 0.3);
            // These five segments draw a stepped open outline of the frame section, up, across,
            // down, across and down again; it is not closed at the bottom.
            pdf.DrawLine(f2X + 30, f2Y + 40, f2X + 30, f2Y + 180, 0.1, 0.1, 0.2, 1.5);
            pdf.DrawLine(f2X + 30, f2Y + 180, f2X + 80, f2Y + 180, 0.1, 0.1, 0.2, 1.5);
            pdf.DrawLine(f2X + 80, f2Y + 180, f2X + 80, f2Y + 140, 0.1, 0.1, 0.2, 1.5);
            pdf.DrawLine(f2X + 80, f2Y + 140, f2X + 110, f2Y + 140, 0.1, 0.1, 0.2, 1.5);
            pdf.DrawLine(f2X + 110, f2Y + 140, f2X + 110, f2Y + 40, 0.1, 0.1, 0.2, 1.5);
            // Annotations lines
            pdf.DrawText("12", f2X + 20, f2Y + 110, "F1", 7, 0.3, 0.3, 0.3);
            // The dimension figures on the profile are fixed text and are not computed from
            // JambWidth or any other config value.
            pdf.DrawText("58", f2X + 50, f2Y + 185, "F1", 7, 0.3, 0.3, 0.3);
            pdf.DrawText("42", f2X + 85, f2Y + 145, "F1", 7, 0.3, 0.3, 0.3);
            pdf.DrawText("16", f2X + 92, f2Y + 145, "F1", 7, 0.3, 0.3, 0.3);
            pdf.DrawText("48", f2X + 92, f2Y + 90, "F1", 7, 0.3, 0.3, 0.3);
            pdf.DrawText("52", f2X + 92, f2Y + 60, "F1", 7, 0.3, 0.3, 0.3);
            pdf.DrawText("100", f2X + 115, f2Y + 90, "F1", 7, 0.3, 0.3, 0.3);

            // --- 4. Glass Inset / Rods details ---
            double f3X = f2X + 155;
            // The glass detail panel starts 15 points right of the profile panel (x 205), at the
            // same height, and is 300 points wide.
            double f3Y = f2Y;
            pdf.DrawRect(f3X, f3Y, 300, 220, 0.98, 0.98, 0.98, 0.3, 0.3, 0.3, 1.0, true);
            pdf.DrawText("Glass fixing Details", f3X + 100, f3Y + 200, "F2", 10, 0.1, 0.1, 0.3);
            // A null or empty VisionPanelType counts as "Frame Type". Only "Flush Type", in any
            // letter case, takes the flush branch; any other value draws the frame-type detail.
            // This panel is drawn even when HasVisionPanel is false.
            string vPanelType = string.IsNullOrEmpty(config.VisionPanelType) ? "Frame Type" : config.VisionPanelType;

            if (vPanelType.Equals("Flush Type", StringComparison.OrdinalIgnoreCase))
            {
                // Both branches start with the same leaf block and glass strip, so the two
                // variants differ only in the rods and the callout text.
                pdf.DrawRect(f3X + 80, f3Y + 60, 140, 110, 0.88, 0.88, 0.9, 0.2, 0.2, 0.2, 1.0, true);
                pdf.DrawRect(f3X + 130, f3Y + 40, 40, 150, 0.7, 0.85, 0.95, 0.1, 0.3, 0.6, 1.5, true);
                pdf.DrawText("[ FLUSH TYPE VISION PANEL ]", f3X + 75, f3Y + 180, "F2", 9, 0.1, 0.5, 0.2);
                pdf.DrawText("6mm toughened glass", f3X + 10, f3Y + 150, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Glass Frame Welded on Leaf", f3X + 10, f3Y + 125, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Door Leaf 0.8mm. THK GI Sheet", f3X + 10, f3Y + 100, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Honeycomb Infill", f3X + 10, f3Y + 75, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Glass Glue Beading / Flush Fit", f3X + 10, f3Y + 50, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("44-Leaf", f3X + 135, f3Y + 25, "F2", 8, 0.2, 0.2, 0.2);
            }
            else
            {
                pdf.DrawRect(f3X + 80, f3Y + 60, 140, 110, 0.88, 0.88, 0.9, 0.2, 0.2, 0.2, 1.0, true);
                pdf.DrawRect(f3X + 130, f3Y + 40, 40, 150, 0.7, 0.85, 0.95, 0.1, 0.3, 0.6, 1.5, true);
                // Screwed on Leaf Rods details
                pdf.DrawRect(f3X + 115, f3Y + 55, 15, 120, 0.4, 0.4, 0.4, 0.1, 0.1, 0.1, 1.0, true);
                // The frame-type branch adds a dark rod on each side of the glass strip, which is
                // the only drawn difference from the flush variant.
                pdf.DrawRect(f3X + 170, f3Y + 55, 15, 120, 0.4, 0.4, 0.4, 0.1, 0.1, 0.1, 1.0, true);
                pdf.DrawText("[ FRAME TYPE VISION PANEL ]", f3X + 75, f3Y + 180, "F2", 9, 0.1, 0.2, 0.7);
                pdf.DrawText("6mm toughened glass", f3X + 10, f3Y + 150, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Glass Frame Screwed on Door Leaf", f3X + 10, f3Y + 125, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("M3 Self Drilling Screw", f3X + 10, f3Y + 100, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Glass beading trim", f3X + 10, f3Y + 75, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Door Leaf 0.8mm. THK GI Sheet", f3X + 10, f3Y + 55, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("Honeycomb Infill", f3X + 10, f3Y + 38, "F1", 8, 0.2, 0.2, 0.2);
                pdf.DrawText("44-Leaf", f3X + 135, f3Y + 25, "F2", 8, 0.2, 0.2, 0.2);
            }

            // --- 5. List Table (Hardware Set "L") ---
            double tableX = x0 + 20;
            // The hardware table sits 140 points below the profile panels: tableY = 411.89, 435
            // wide and 120 tall, with the same left edge as the profile panel.
            double tableY = f2Y - 140;
            double tableW = 435;
            double tableH = 120;
            
            pdf.DrawRect(tableX, tableY, tableW, tableH, 1.0, 1.0, 1.0, 0.2, 0.2, 0.2, 1.0, true);
            // The top 20 points form the dark title band, and the next 15 (drawn below) hold the
            // column headers; item rows start under both.
            pdf.DrawRect(tableX, tableY + tableH - 20, tableW, 20, 0.2, 0.2, 0.4, 0.2, 0.2, 0.4, 1.0, true);
            pdf.DrawText("HARDWARE SET \"L\"", tableX + 10, tableY + tableH - 14, "F2", 9, 1.0, 1.0, 1.0);
            
            pdf.DrawRect(tableX, tableY + tableH - 35, tableW, 15, 0.9, 0.9, 0.9, 0.3, 0.3, 0.3, 0.5, true);
            pdf.DrawText("Sr. No.", tableX + 5, tableY + tableH - 31, "F2", 7, 0.1, 0.1, 0.1);
            pdf.DrawText("DESCRIPTION", tableX + 35, tableY + tableH - 31, "F2", 7, 0.1, 0.1, 0.1);
            pdf.DrawText("FINISH", tableX + 225, tableY + tableH - 31, "F2", 7, 0.1, 0.1, 0.1);
            pdf.DrawText("QTY.", tableX + 270, tableY + tableH - 31, "F2", 7, 0.1, 0.1, 0.1);
            pdf.DrawText("MAKE/PART NO.", tableX + 320, tableY + tableH - 31, "F2", 7, 0.1, 0.1, 0.1);

            // All item text is fixed except the hinge quantity, which is the only config-driven
            // cell.
            string[,] hardwareRows = new string[5, 5];
            hardwareRows[0, 0] = "1."; hardwareRows[0, 1] = "Butt Hinge 3090 - F - 4\"x3\"x3mm Ball Bearing"; hardwareRows[0, 2] = "SSS";
            // The hinge quantity shows HingeCount, or 4 when it is zero or negative, so 0 prints
            // "4 No.s".
            hardwareRows[0, 3] = string.Format("{0} No.s", config.HingeCount > 0 ? config.HingeCount : 4); hardwareRows[0, 4] = "DORMA";

            hardwareRows[1, 0] = "2."; hardwareRows[1, 1] = "D'Type Pull Handle (300x22mm)"; hardwareRows[1, 2] = "SSS";
            hardwareRows[1, 3] = "1 Pair"; hardwareRows[1, 4] = "DORMA";

            hardwareRows[2, 0] = "3."; hardwareRows[2, 1] = "TS 68 Rack & Pinion Door Closer With Std Arm"; hardwareRows[2, 2] = "SSS";
            hardwareRows[2, 3] = "1 No."; hardwareRows[2, 4] = "DORMA";

            hardwareRows[3, 0] = "4."; hardwareRows[3, 1] = "Dead Lock-288A"; hardwareRows[3, 2] = "SSS";
            hardwareRows[3, 3] = "1 set"; hardwareRows[3, 4] = "DORMA";

            hardwareRows[4, 0] = "5."; hardwareRows[4, 1] = "EPC Both Side Key - 70 mm"; hardwareRows[4, 2] = "SSS";
            hardwareRows[4, 3] = "1 set"; hardwareRows[4, 4] = "DORMA";

            for (int i = 0; i < 5; i++)
            {
                // Rows are 16 points apart starting 50 below the table top. For example, row 0
                // sits at tableY + 70 and row 4 at tableY + 6, just above the bottom edge.
                double rowY = tableY + tableH - 50 - i * 16;
                pdf.DrawText(hardwareRows[i, 0], tableX + 5, rowY, "F1", 7, 0.2, 0.2, 0.2);
                pdf.DrawText(hardwareRows[i, 1], tableX + 35, rowY, "F1", 7, 0.2, 0.2, 0.2);
                pdf.DrawText(hardwareRows[i, 2], tableX + 225, rowY, "F1", 7, 0.2, 0.2, 0.2);
                pdf.DrawText(hardwareRows[i, 3], tableX + 270, rowY, "F1", 7, 0.2, 0.2, 0.2);
                pdf.DrawText(hardwareRows[i, 4], tableX + 320, rowY, "F1", 7, 0.2, 0.2, 0.2);
            }

            // --- 6. List Table (Door Schedule) ---
            tableY -= 100;
            // The door schedule is 90 tall and sits 100 below the hardware table (tableY 311.89),
            // leaving a 10-point gap between them.
            pdf.DrawRect(tableX, tableY, tableW, 90, 1.0, 1.0, 1.0, 0.2, 0.2, 0.2, 1.0, true);
            pdf.DrawRect(tableX, tableY + 70, tableW, 20, 0.2, 0.2, 0.4, 0.2, 0.2, 0.4, 1.0, true);
            pdf.DrawText("DOOR SCHEDULE", tableX + 10, tableY + 76, "F2", 9, 1.0, 1.0, 1.0);
            
            pdf.DrawRect(tableX, tableY + 52, tableW, 18, 0.9, 0.9, 0.9, 0.3, 0.3, 0.3, 0.5, true);
            // The header columns are fixed x offsets, and the data rows below reuse exactly the
            // same offsets so the values line up under their headings.
            pdf.DrawText("Sr. No.", tableX + 5, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("DOOR TYPE", tableX + 30, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("DOOR LOCATION", tableX + 75, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("S/O SIZE", tableX + 145, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("FRAME SIZE", tableX + 205, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("COLOR", tableX + 275, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("HANDING", tableX + 325, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("FIRE RATING", tableX + 375, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);
            pdf.DrawText("QTY", tableX + 415, tableY + 57, "F2", 6.5, 0.1, 0.1, 0.1);

            // Handing falls back to "LH" when empty. Width and height fall back to 1050 and 2400
            // when not positive; the HTML schedule uses 1200 as its width fallback.
            string handing = string.IsNullOrEmpty(config.Handing) ? "LH" : config.Handing;
            double sw = config.SoWidth > 0 ? config.SoWidth : 1050.0;
            double sh = config.SoHeight > 0 ? config.SoHeight : 2400.0;

            pdf.DrawText("1", tableX + 5, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("D2", tableX + 30, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("Veg Preparation", tableX + 75, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            // F0 drops decimals. For example, a 1050.4 × 2400 opening prints as "1050x2400".
            pdf.DrawText(string.Format("{0:F0}x{1:F0}", sw, sh), tableX + 145, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            // The jamb depth falls back to 100 when not positive, so the frame size reads like
            // "1050x2400x100mm".
            pdf.DrawText(string.Format("{0:F0}x{1:F0}x{2:F0}mm", sw, sh, config.JambWidth > 0 ? config.JambWidth : 100.0), tableX + 205, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            // An empty string escapes to "" and emits "() Tj", which shows nothing, so the colour
            // column is left blank.
            pdf.DrawText("", tableX + 275, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText(handing, tableX + 325, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("2HR", tableX + 375, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("01", tableX + 415, tableY + 36, "F1", 7, 0.2, 0.2, 0.2);

            // The second row repeats the first except for its number and location text; both use
            // the same sizes, handing and fixed rating.
            pdf.DrawText("2", tableX + 5, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("D2", tableX + 30, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("Garde Manager", tableX + 75, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText(string.Format("{0:F0}x{1:F0}", sw, sh), tableX + 145, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText(string.Format("{0:F0}x{1:F0}x{2:F0}mm", sw, sh, config.JambWidth > 0 ? config.JambWidth : 100.0), tableX + 205, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("", tableX + 275, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText(handing, tableX + 325, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("2HR", tableX + 375, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);
            pdf.DrawText("01", tableX + 415, tableY + 18, "F1", 7, 0.2, 0.2, 0.2);

            // The total is fixed text and matches the two hard-coded rows above.
            pdf.DrawText("TOTAL: 2 no.s", tableX + 350, tableY + 4, "F2", 7, 0.1, 0.1, 0.1);

            // --- 7. List Table (DOOR HANDING CHART ASTM) ---
            tableY -= 95;
            // The handing chart sits 95 points below the schedule (tableY 216.89) and is 85 tall.
            pdf.DrawRect(tableX, tableY, tableW, 85, 0.98, 0.98, 0.98, 0.2, 0.2, 0.2, 1.0, true);
            pdf.DrawText("DOOR HANDING CHART ( ASTM )", tableX + 140, tableY + 70, "F2", 9, 0.1, 0.1, 0.3);

            // The eight handing codes are drawn in this fixed order from left to right.
            string[] typeList = new string[] { "RH", "LH", "RHR", "LHR", "RHA", "LHA", "RHRA", "LHRA" };
            for (int i = 0; i < 8; i++)
            {
                // Boxes are 42 wide at a 52-point pitch from tableX + 15, so the last box (i = 7)
                // ends at 15 + 364 + 42 = 421, inside the 435-wide table.
                double boxX = tableX + 15 + i * 52;
                // The comparison is against config.Handing itself, not the "LH" fallback. A null
                // or empty Handing matches no box, so nothing is highlighted even though the
                // schedule shows LH.
                bool isSelected = typeList[i].Equals(config.Handing, StringComparison.OrdinalIgnoreCase);
                // The selected box gets a light blue fill and a 1.5-point border; the others stay
                // grey with a 0.5-point border.
                pdf.DrawRect(boxX, tableY + 20, 42, 40, isSelected ? 0.8 : 0.95, isSelected ? 0.9 : 0.95, isSelected ? 1.0 : 0.95, 0.3, 0.3, 0.3, isSelected ? 1.5 : 0.5, true);
                // These two lines form an L-shaped plan mark, with a base near the box bottom and
                // an upright on its left, identical in every box.
                pdf.DrawLine(boxX + 5, tableY + 25, boxX + 37, tableY + 25, 0.2, 0.2, 0.2, 1.0);
                pdf.DrawLine(boxX + 5, tableY + 25, boxX + 5, tableY + 55, 0.2, 0.2, 0.2, 1.0);
                pdf.DrawText(typeList[i], boxX + 12, tableY + 27, "F2", 8, isSelected ? 0.1 : 0.3, isSelected ? 0.3 : 0.3, isSelected ? 0.8 : 0.3);
                // The INSIDE and OUTSIDE captions sit under every box at fixed offsets.
                pdf.DrawText("INSIDE", boxX + 8, tableY + 12, "F1", 6, 0.4, 0.4, 0.4);
                pdf.DrawText("OUTSIDE", boxX + 5, tableY + 2, "F1", 6, 0.4, 0.4, 0.4);
            }

            // Build runs after every element has been drawn.
            return pdf.Build();
        }

        // ---------------------------------------------------------------
        //  SHOP DRAWING VIEWER HTML ENGINE
        // ---------------------------------------------------------------
        private static string BuildShopDrawingHtml(DoorConfiguration config, CalculationResult result)
        {
            // Builds the shop-drawing preview as an HTML page holding one inline SVG. SVG
            // coordinates start at the top-left with y growing downward, so every position here is
            // measured from the top, unlike the PDF builder.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<!DOCTYPE html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("  <meta charset='utf-8'>");
            sb.AppendLine("  <title>Shop Submittal Drawing - " + config.ProjectId + "</title>");
            sb.AppendLine("  <style>");
            // The @page rule asks for A3 landscape with no margin when the page is printed from a
            // browser.
            sb.AppendLine("    @page { size: A3 landscape; margin: 0; }");
            sb.AppendLine("    body { font-family: Arial, sans-serif; background: #333333; margin: 0; padding: 20px; color: #000000; }");
            // The container is fixed at 1190 × 842 CSS pixels, the same figures as the PDF's A3
            // point size rounded, so the two sheets have about the same proportions.
            sb.AppendLine("    .page-container { width: 1190px; height: 842px; background: #FFFFFF; margin: 0 auto; padding: 0; position: relative; box-shadow: 0 5px 15px rgba(0,0,0,0.5); }");
            sb.AppendLine("    svg { width: 1190px; height: 842px; display: block; }");
            sb.AppendLine("  </style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
            sb.AppendLine("  <div class='page-container'>");

            double W = 1190.0;
            double H = 842.0;
            double margin = 25.0;
            // The viewBox equals the width and height, so one SVG unit is one CSS pixel. The
            // doubles format without decimals here (1190.0 becomes "1190").
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<svg width='{0}' height='{1}' viewBox='0 0 {0} {1}' xmlns='http://www.w3.org/2000/svg' style='background:#ffffff; font-family:Arial,sans-serif;'>", W, H));
            
            // Border
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{0}' width='{1}' height='{2}' fill='none' stroke='#000000' stroke-width='1.5'/>", margin, W - 2 * margin, H - 2 * margin));

            // 1-9 Grid columns
            double cellWidth = (W - 2 * margin) / 9.0;
            // The frame is inset 25 units, so cellWidth = 1140 / 9 ≈ 126.67. text-anchor middle
            // centres each digit on its band, with the top copy at y 18 and the bottom copy at y
            // 831.
            for (int i = 1; i <= 9; i++)
            {
                double cx = margin + (i - 0.5) * cellWidth;
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='10' font-weight='bold' text-anchor='middle'>{2}</text>", cx, margin - 7, i));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='10' font-weight='bold' text-anchor='middle'>{2}</text>", cx, H - margin + 14, i));
            }

            // A-F rows
            double cellHeight = (H - 2 * margin) / 6.0;
            // cellHeight = 792 / 6 = 132. Index 0 is the topmost band here because SVG y grows
            // downward, so "F" is at the top, the reverse of the PDF.
            string[] rows = new string[] { "F", "E", "D", "C", "B", "A" };
            for (int i = 0; i < 6; i++)
            {
                double cy = margin + (i + 0.5) * cellHeight;
                // The letters are centred 12 units outside each side of the frame, and the +4 on y
                // lowers them so they look vertically centred on the band.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='10' font-weight='bold' text-anchor='middle'>{2}</text>", margin - 12, cy + 4, rows[i]));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='10' font-weight='bold' text-anchor='middle'>{2}</text>", W - margin + 12, cy + 4, rows[i]));
            }

            // Header title block
            string projCode = string.IsNullOrEmpty(config.ProjectId) ? "PRJ / 14-35" : config.ProjectId;
            // The same fallback project code as the PDF; the header text sits 18 units below the
            // frame top, with a rule at 24.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='12' font-weight='bold' fill='#000000'>PROJECT CODE: {2}</text>", margin + 15, margin + 18, projCode));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='12' font-weight='bold' fill='#000000'>Doc. Ref. No. ALH/CA/001</text>", W - margin - 180, margin + 18));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{1}' stroke='#000000' stroke-width='1'/>", margin, margin + 24, W - margin));

            // Top left: Door frame Top view
            double f1X = margin + 15;
            // Each detail is wrapped in a translated group, so the coordinates inside it are local
            // to the detail's top-left corner (40, 60) for the first panel.
            double f1Y = margin + 35;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", f1X, f1Y));
            sb.AppendLine("<text x='80' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Door Frame Detail</text>");
            sb.AppendLine("<rect x='10' y='25' width='140' height='100' fill='none' stroke='#000000' stroke-width='1'/>");
            // Short grey diagonals along the top edge hatch the wall area of the frame detail; the
            // callouts that follow are fixed text.
            sb.AppendLine("<path d='M20,25 L40,45 M30,25 L50,45 M40,25 L60,45 M50,25 L70,45' stroke='#999999' stroke-width='0.8'/>");
            sb.AppendLine("<text x='70' y='40' font-size='8'>R.C. Wall by Others</text>");
            sb.AppendLine("<text x='70' y='55' font-size='8'>3mm. THK. Plate Frame</text>");
            sb.AppendLine("<text x='70' y='70' font-size='8'>0.8mm. Sheet Door Skin</text>");
            sb.AppendLine("<text x='70' y='85' font-size='8'>Honeycomb In-Fill</text>");
            sb.AppendLine("<text x='70' y='100' font-size='8'>Metal Plug / Expansion Bolt</text>");
            sb.AppendLine("<text x='70' y='115' font-size='8'>5mm. Sealant by Us</text>");
            sb.AppendLine("</g>");

            // Frame Profile section
            double f2X = f1X + 175;
            // The frame profile sits 175 units right of the first panel (x 215) at the same top.
            double f2Y = f1Y;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", f2X, f2Y));
            sb.AppendLine("<text x='70' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Frame Profile</text>");
            // Unlike the PDF's open outline, this path closes back to its start with Z. The
            // figures that follow are fixed text, not derived from config.
            sb.AppendLine("<path d='M30,30 L30,120 L60,120 L60,90 L90,90 L90,30 Z' fill='none' stroke='#000000' stroke-width='1.5'/>");
            sb.AppendLine("<text x='22' y='75' font-size='8'>12</text>");
            sb.AppendLine("<text x='45' y='128' font-size='8'>56</text>");
            sb.AppendLine("<text x='75' y='102' font-size='8'>40</text>");
            sb.AppendLine("<text x='95' y='60' font-size='8'>100</text>");
            sb.AppendLine("<text x='45' y='25' font-size='8'>12</text>");
            sb.AppendLine("<text x='65' y='45' font-size='8'>16</text>");
            sb.AppendLine("<text x='85' y='45' font-size='8'>48</text>");
            sb.AppendLine("<text x='105' y='45' font-size='8'>52</text>");
            sb.AppendLine("</g>");

            // Glass fixing details
            double f3X = f2X + 150;
            // The glass detail sits another 150 units to the right (x 365); it uses the same
            // VisionPanelType rule as the PDF, with empty meaning frame type.
            double f3Y = f1Y;
            string vPanelType = string.IsNullOrEmpty(config.VisionPanelType) ? "Frame Type" : config.VisionPanelType;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", f3X, f3Y));
            sb.AppendLine("<text x='90' y='12' font-size='11' font-weight='bold' text-anchor='middle'>Glass fixing Details</text>");
            sb.AppendLine("<rect x='10' y='25' width='160' height='100' fill='#f9f9f9' stroke='#000000' stroke-width='1'/>");
            // The blue glass strip is common to both variants; the branch adds either two edge
            // lines (flush) or two grey rods (frame type).
            sb.AppendLine("<rect x='70' y='35' width='20' height='80' fill='#dbeafe' stroke='#2563eb' stroke-width='1'/>");
            if (vPanelType.Equals("Flush Type", StringComparison.OrdinalIgnoreCase))
            {
                sb.AppendLine("<line x1='70' y1='35' x2='70' y2='115' stroke='#000000' stroke-width='1.5'/>");
                sb.AppendLine("<line x1='90' y1='35' x2='90' y2='115' stroke='#000000' stroke-width='1.5'/>");
                sb.AppendLine("<text x='95' y='45' font-size='7' font-weight='bold'>Flush Frame</text>");
                sb.AppendLine("<text x='95' y='60' font-size='7'>Glass Frame Welded</text>");
                sb.AppendLine("<text x='95' y='75' font-size='7'>Glass Glue Beading</text>");
            }
            else
            {
                sb.AppendLine("<rect x='62' y='45' width='8' height='60' fill='#cccccc' stroke='#000000' stroke-width='1'/>");
                sb.AppendLine("<rect x='90' y='45' width='8' height='60' fill='#cccccc' stroke='#000000' stroke-width='1'/>");
                sb.AppendLine("<text x='98' y='45' font-size='7' font-weight='bold'>Frame Type</text>");
                sb.AppendLine("<text x='98' y='60' font-size='7'>Screwed on Leaf</text>");
                sb.AppendLine("<text x='98' y='75' font-size='7'>M3 Screw / Glass Beading</text>");
            }
            sb.AppendLine("<text x='15' y='45' font-size='7'>6mm toughened glass</text>");
            sb.AppendLine("<text x='15' y='80' font-size='7'>Door Leaf 0.8mm THK</text>");
            sb.AppendLine("<text x='15' y='95' font-size='7'>Honeycomb Infill</text>");
            sb.AppendLine("</g>");

            // Bottom-Left SVG cutsheet table: HARDWARE SET "L"
            double t1X = margin + 15;
            // The hardware table group starts at (40, 200), below the three detail panels.
            double t1Y = margin + 175;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", t1X, t1Y));
            sb.AppendLine("<text x='0' y='12' font-size='10' font-weight='bold'>HARDWARE SET \"L\"</text>");
            sb.AppendLine("<foreignObject x='0' y='16' width='460' height='95'><table xmlns='http://www.w3.org/1999/xhtml' style='width:460px; border-collapse:collapse; font-size:9px; border:1px solid #000;'>");
            sb.AppendLine("  <tr style='background:#f1f5f9; border-bottom:1px solid #000;'>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px; width:30px;'>Sr. No.</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>DESCRIPTION</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px; width:45px;'>FINISH</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px; width:45px;'>QTY.</th>");
            sb.AppendLine("    <th style='padding:2px; width:80px;'>MAKE/PART NO.</th>");
            sb.AppendLine("  </tr>");
            sb.AppendLine("  <tr style='border-bottom:1px solid #000;'>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>1.</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000;'>Butt Hinge 3090 - F - 4\"x3\"x3mm Ball Bearing</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
            // HingeCount is printed as-is with no fallback, so 0 prints "0 No.s"; the PDF falls
            // back to 4. The rest of this table is fixed text and lists different items from the
            // PDF.
            sb.AppendLine(string.Format("    <td style='border-right:1px solid #000; text-align:center;'>{0} No.s</td>", config.HingeCount));
            sb.AppendLine("    <td style='text-align:center;'>DORMA</td>");
            sb.AppendLine("  </tr>");
            sb.AppendLine("  <tr style='border-bottom:1px solid #000;'>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>2.</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000;'>SINLE POINT PANIC PUSH BAR</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>1 Pair</td>");
            sb.AppendLine("    <td style='text-align:center;'>GEZE</td>");
            sb.AppendLine("  </tr>");
            sb.AppendLine("  <tr>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>3.</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000;'>EXTERNAL LEVER HANDLE</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>SS</td>");
            sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>1 Pair</td>");
            sb.AppendLine("    <td style='text-align:center;'>GEZE</td>");
            sb.AppendLine("  </tr>");
            sb.AppendLine("</table></foreignObject>");
            sb.AppendLine("</g>");

            // Bottom-Left SVG cutsheet table: DOOR SCHEDULE
            double t2X = margin + 15;
            // The door schedule starts 115 units below the hardware table group (y 315).
            double t2Y = t1Y + 115;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", t2X, t2Y));
            sb.AppendLine("<text x='0' y='12' font-size='10' font-weight='bold'>DOOR SCHEDULE</text>");
            sb.AppendLine("<foreignObject x='0' y='16' width='460' height='265'><table xmlns='http://www.w3.org/1999/xhtml' style='width:460px; border-collapse:collapse; font-size:8px; border:1px solid #000;'>");
            sb.AppendLine("  <tr style='background:#f1f5f9; border-bottom:1px solid #000;'>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>Sr. No.</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>DOOR TYPE</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>FLOOR</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>LOCATION</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>S/O SIZE</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>FRAME SIZE</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>HANDING</th>");
            sb.AppendLine("    <th style='border-right:1px solid #000; padding:2px;'>FIRE</th>");
            sb.AppendLine("    <th style='padding:2px;'>QTY</th>");
            sb.AppendLine("  </tr>");

            // Handing falls back to "LH" and height to 2400, but width falls back to 1200 here
            // instead of the PDF's 1050. These values drive both the schedule and the elevation
            // scale below.
            string handing = string.IsNullOrEmpty(config.Handing) ? "LH" : config.Handing;
            double sw = config.SoWidth > 0 ? config.SoWidth : 1200.0;
            double sh = config.SoHeight > 0 ? config.SoHeight : 2400.0;

            // Eight fixed floor names, one per schedule row; the loop bound of 8 matches the array
            // length.
            string[] floors = new string[] { "Basement", "First Floor", "First Mezzanine", "Second", "Third Floor", "Third Floor Mezzanine", "Fourth Floor", "Terrace Floor" };
            for (int i = 0; i < 8; i++)
            {
                sb.AppendLine("  <tr style='border-bottom:1px solid #000;'>");
                sb.AppendLine(string.Format("    <td style='border-right:1px solid #000; text-align:center;'>{0}</td>", i + 1));
                sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>D2</td>");
                sb.AppendLine(string.Format("    <td style='border-right:1px solid #000;'>{0}</td>", floors[i]));
                sb.AppendLine("    <td style='border-right:1px solid #000;'>STAIRCASE</td>");
                sb.AppendLine(string.Format("    <td style='border-right:1px solid #000; text-align:center;'>{0:F0}x{1:F0}</td>", sw, sh));
                // JambWidth has no fallback here, so 0 prints a frame size ending in "x0"; the PDF
                // substitutes 100.
                sb.AppendLine(string.Format("    <td style='border-right:1px solid #000; text-align:center;'>{0:F0}x{1:F0}x{2:F0}</td>", sw, sh, config.JambWidth));
                sb.AppendLine(string.Format("    <td style='border-right:1px solid #000; text-align:center;'>{0}</td>", handing));
                sb.AppendLine("    <td style='border-right:1px solid #000; text-align:center;'>2HR</td>");
                sb.AppendLine("    <td style='text-align:center;'>01</td>");
                sb.AppendLine("  </tr>");
            }
            sb.AppendLine("  <tr style='background:#f8fafc; font-weight:bold;'>");
            // The TOTAL label spans the first eight columns, and the fixed "8no.s" beside it
            // matches the eight generated rows.
            sb.AppendLine("    <td colspan='8' style='border-right:1px solid #000; text-align:right; padding:2px;'>TOTAL</td>");
            sb.AppendLine("    <td style='text-align:center; padding:2px;'>8no.s</td>");
            sb.AppendLine("  </tr>");
            sb.AppendLine("</table></foreignObject>");
            sb.AppendLine("</g>");

            // Bottom-Center Handing Chart (ASTM)
            double t3X = margin + 15;
            // The handing chart starts 285 units below the schedule (y 600).
            double t3Y = t2Y + 285;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", t3X, t3Y));
            sb.AppendLine("<text x='230' y='12' font-size='10' font-weight='bold' text-anchor='middle'>DOOR HANDING CHART ( ASTM )</text>");
            sb.AppendLine("<rect x='0' y='20' width='460' height='75' fill='#ffffff' stroke='#000000' stroke-width='1'/>");
            string[] handOptions = new string[] { "RH", "LH", "RHR", "LHR", "RHA", "LHA", "RHRA", "LHRA" };
            for (int i = 0; i < 8; i++)
            {
                // Boxes are 48 wide at a 56-unit pitch from x 10, so the last one (i = 7) spans
                // 402–450, inside the 460-wide outline.
                double dl = 10 + i * 56;
                // Compares against handing, which has already fallen back to "LH", so an empty
                // Handing highlights the LH box; the PDF highlights none in that case.
                bool isSel = handOptions[i].Equals(handing, StringComparison.OrdinalIgnoreCase);
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='28' width='48' height='42' fill='{1}' stroke='#000000' stroke-width='{2}'/>", dl, isSel ? "#dbeafe" : "#ffffff", isSel ? "1.5" : "0.8"));
                // The path draws the same L-shaped mark in every box: across the top at y 36 from
                // dl + 8 to dl + 40, then diagonally back down to (dl + 8, 62).
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<path d='M{0},{1} L{2},{1} L{0},{3}' fill='none' stroke='#000000' stroke-width='1'/>", dl + 8, 36, dl + 40, 62));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='78' font-size='7' font-weight='bold' text-anchor='middle'>{1}</text>", dl + 24, handOptions[i]));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='88' font-size='6' fill='#666666' text-anchor='middle'>INSIDE</text>", dl + 24));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='96' font-size='6' fill='#666666' text-anchor='middle'>OUTSIDE</text>", dl + 24));
            }
            sb.AppendLine("</g>");

            // Main Front Elevations & Section Drawings
            double v1X = 510.0;
            // Unlike the PDF's fixed-size box, the elevation here scales with the opening at 0.22
            // units per millimetre. With the default 1200 × 2400 opening, doorSVcW = 264 and
            // doorSVcH = 528.
            double v1Y = margin + 35;
            double ppm = 0.22; // Scale multiplier
            double doorSVcW = sw * ppm;
            double doorSVcH = sh * ppm;

            // The elevation group is placed at (510, 60). Everything up to the closing tags after
            // section A, including section A itself, is drawn in its local coordinates, with the
            // door outline starting at (40, 50).
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", v1X, v1Y));
            // Outer leaf frame rectangle
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='40' y='50' width='{0}' height='{1}' fill='none' stroke='#000000' stroke-width='1.5'/>", doorSVcW, doorSVcH));
            // Inner leaf face double skin lines
            double inset = 10.0;
            // The inner outline is inset 10 on the left, right and top, and 2 at the bottom. With
            // the defaults that gives 244 × 516 at (50, 60).
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='none' stroke='#000000' stroke-width='1.2'/>", 40 + inset, 50 + inset, doorSVcW - 2 * inset, doorSVcH - inset - 2));
            
            double hatchW = doorSVcW - 2 * inset;
            double hatchH = doorSVcH - inset - 2;
            double hatchX = 40 + inset;
            double hatchY = 50 + inset;
            // Dashed hatch lines run every 30 units, starting 30 below the inner top and stopping
            // 30 above its bottom. A very short opening (inner height 60 or less) gets no lines.
            for (double dy = hatchY + 30; dy < hatchY + hatchH - 30; dy += 30)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{1}' stroke='#cccccc' stroke-dasharray='4,4' stroke-width='0.8'/>", hatchX + 10, dy, hatchX + hatchW - 10));
            }
            // The infill label is centred at three-quarters of the inner height, below the vision
            // panel area.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='6' fill='#888888' text-anchor='middle'>Honey comb in-fill</text>", hatchX + hatchW / 2, hatchY + hatchH * 0.75));

            // Embedded vision panel glass
            if (config.HasVisionPanel)
            {
                // Glass sizes fall back to 450 × 600 when not positive and are scaled by the same
                // 0.22 factor, so the defaults give 99 × 132 units.
                double visW = config.VisionWidth > 0 ? config.VisionWidth : 450.0;
                double visH = config.VisionHeight > 0 ? config.VisionHeight : 600.0;
                double vsw = visW * ppm;
                double vsh = visH * ppm;
                // The panel is centred across the inner outline and placed a fixed 60 units below
                // its top. For example, (244 − 99) / 2 = 72.5 puts it at x 122.5.
                double visX = hatchX + (hatchW - vsw) / 2;
                double visY = hatchY + 60;
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='none' stroke='#000000' stroke-width='1.2'/>", visX, visY, vsw, vsh));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{3}' stroke='#999999' stroke-width='0.8'/>", visX + 10, visY + 15, visX + vsw - 10, visY + vsh - 15));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{3}' stroke='#999999' stroke-width='0.8'/>", visX + 25, visY + 15, visX + vsw - 25, visY + vsh - 15));
                // The leader runs from the panel centre to 60 units past its right edge, and both
                // label lines start 5 units beyond that.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{1}' stroke='#000000' stroke-width='0.8'/>", visX + vsw / 2, visY + vsh / 2, visX + vsw + 60));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='9' font-weight='bold'>Vision Panel Clear Glass</text>", visX + vsw + 65, visY + vsh / 2 - 5));
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='9' font-weight='bold'>({2:F0} X {3:F0} X 6mm)</text>", visX + vsw + 65, visY + vsh / 2 + 10, visW, visH));
            }

            // Push bar and handle
            double barY = hatchY + hatchH * 0.55;
            // barY = hatchY + 0.55 × hatchH; the defaults give 60 + 283.8 = 343.8. The push bar
            // spans the inner width less 20 on each side, and the handle block sits near the right
            // edge.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='8' fill='#999999' stroke='#000000' stroke-width='1'/>", hatchX + 20, barY, hatchW - 40));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='8' height='20' fill='#666666' stroke='#000000' stroke-width='1'/>", hatchX + hatchW - 15, barY - 6));
            // The red dashed undercut line sits 3 units below the inner outline, and its label 18
            // units below.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='{1}' x2='{2}' y2='{1}' stroke='#cc0000' stroke-dasharray='3,3' stroke-width='1'/>", hatchX, hatchY + hatchH + 3, hatchX + hatchW));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='9' font-weight='bold' fill='#cc0000'>10 mm. Under Cut</text>", hatchX + 15, hatchY + hatchH + 18));

            // Ruler indicators A, B
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='20' y1='{0}' x2='{1}' y2='{0}' stroke='#000000' stroke-dasharray='6,3' stroke-width='1.5'/>", barY + 60, doorSVcW + 60));
            // Section line A sits 60 units below the push bar, not at handle height as in the PDF,
            // and extends 20 units beyond the door on each side.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='10' y='{0}' font-size='11' font-weight='bold'>A</text>", barY + 64));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='11' font-weight='bold'>A</text>", doorSVcW + 65, barY + 64));
            
            // Section line B is vertical through the door centre, from y 30 to 20 units below the
            // outline, with a "B" at each end.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='30' x2='{0}' y2='{1}' stroke='#000000' stroke-dasharray='6,3' stroke-width='1.5'/>", 40 + doorSVcW / 2, doorSVcH + 70));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='25' font-size='11' font-weight='bold'>B</text>", 40 + doorSVcW / 2 - 4));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='11' font-weight='bold'>B</text>", 40 + doorSVcW / 2 - 4, doorSVcH + 85));

            // Horizontal linear dims
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='40' y1='35' x2='{0}' y2='35' stroke='#000000' stroke-width='0.8'/>", 40 + doorSVcW));
            // The frame width dimension runs at y 35 across the full outline, and the label shows
            // sw, which already includes the 1200 fallback.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='30' font-size='9' text-anchor='middle'>Frame Width-{1:F0}</text>", 40 + doorSVcW / 2, sw));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='{0}' y1='43' x2='{1}' y2='43' stroke='#000000' stroke-width='0.8'/>", 40 + inset, 40 + inset + doorSVcW - 2 * inset));
            // SoWidth − 86 is printed without the PDF's guard, so the default 1200 gives 1114, and
            // an opening of 86 or less gives zero or a negative number.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='41' font-size='8' text-anchor='middle'>Door Leaf Width-{1:F0}</text>", 40 + doorSVcW / 2, sw - 86.0));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='25' y1='50' x2='25' y2='{0}' stroke='#000000' stroke-width='0.8'/>", 50 + doorSVcH));
            // rotate(−90) about the label's own anchor turns the height label to run up the left
            // dimension line.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='20' y='{0}' font-size='9' text-anchor='middle' transform='rotate(-90,20,{0})'>Frame Height-{1:F0}</text>", 50 + doorSVcH / 2, sh));

            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='11' font-weight='bold' text-anchor='middle'>DOOR ELEVATION</text>", 40 + doorSVcW / 2, 50 + doorSVcH + 35));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' font-size='9' text-anchor='middle'>Door opening</text>", 40 + doorSVcW / 2, 50 + doorSVcH + 48));

            // Section A-A
            double sAY = 50 + doorSVcH + 75;
            // Section A-A is a nested group 75 units below the door outline, at x 40 so that it
            // lines up with the elevation above.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate(40,{0})'>", sAY));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='0' y='0' width='{0}' height='20' fill='#f1f5f9' stroke='#000000' stroke-width='1.2'/>", doorSVcW));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='3' width='{1}' height='14' fill='#ffffff' stroke='#000000' stroke-width='1'/>", inset, doorSVcW - 2 * inset));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='40' font-size='11' font-weight='bold' text-anchor='middle'>SECTION THRU - A</text>", doorSVcW / 2));
            sb.AppendLine("</g>");
            // Closes the elevation group; section A's group is nested inside it, so both closing
            // tags are needed, in this order.
            sb.AppendLine("</g>");

            // Section B-B
            double sBX = v1X + doorSVcW + 110;
            // Section B sits 110 units right of the scaled door outline (x 884 with the defaults)
            // and starts 50 units down so its top lines up with the door outline.
            double sBY = v1Y + 50;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", sBX, sBY));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='0' y='0' width='25' height='{0}' fill='#ffffff' stroke='#000000' stroke-width='1.2'/>", doorSVcH));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='3' y='12' width='19' height='{0}' fill='#f9f9f9' stroke='#000000' stroke-width='1'/>", doorSVcH - 22));
            sb.AppendLine("<text x='35' y='20' font-size='8' font-weight='bold'>Top Jamb Door Frame</text>");
            sb.AppendLine("<text x='35' y='40' font-size='8'>Anchor Hole</text>");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='35' y='{0}' font-size='8'>Honeycomb In-Fill</text>", doorSVcH / 2));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='35' y='{0}' font-size='8'>Door Leaf 1.2mm. THK</text>", doorSVcH - 40));
            // The floor-level line sits 10 units above the strip's bottom and extends 10 units
            // left and 50 units right of it.
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<line x1='-10' y1='{0}' x2='50' y2='{0}' stroke='#cc0000' stroke-width='1'/>", doorSVcH - 10));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='55' y='{0}' font-size='9' font-weight='bold' fill='#cc0000'>FFL..</text>", doorSVcH - 8));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='12' y='{0}' font-size='11' font-weight='bold' text-anchor='middle'>SECTION - B</text>", doorSVcH + 35));
            sb.AppendLine("</g>");

            // Shop Drawing Title / Signature Block
            double tbW = 320;
            double tbH = 120;
            // The title block is anchored to the bottom-right inside the border: tbX = 1190 − 25 −
            // 320 = 845 and tbY = 842 − 25 − 120 = 697.
            double tbX = W - margin - tbW;
            double tbY = H - margin - tbH;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<g transform='translate({0},{1})'>", tbX, tbY));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='0' y='0' width='{0}' height='{1}' fill='#ffffff' stroke='#000000' stroke-width='1.5'/>", tbW, tbH));
            sb.AppendLine("<line x1='0' y1='30' x2='320' y2='30' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine("<line x1='0' y1='55' x2='320' y2='55' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine("<line x1='0' y1='80' x2='320' y2='80' stroke='#000000' stroke-width='1'/>");
            // The dividers split the lower three bands into columns at 160 and 240; the one at 240
            // covers only the title and scale/date bands.
            sb.AppendLine("<line x1='160' y1='30' x2='160' y2='120' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine("<line x1='240' y1='30' x2='240' y2='80' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine("<text x='10' y='20' font-size='14' font-weight='bold' fill='#000000'>DRAVIRA</text>");
            sb.AppendLine("<circle cx='290' cy='15' r='8' fill='none' stroke='#000000' stroke-width='1'/>");
            sb.AppendLine("<text x='290' y='18' font-size='7' text-anchor='middle'>3rd</text>");
            // DoorType falls back to "SINGLE" here, as in the PDF title.
            sb.AppendLine(string.Format("<text x='10' y='46' font-size='9' font-weight='bold'>{0} LEAF STEEL DOOR AND FRAME</text>", string.IsNullOrEmpty(config.DoorType) ? "SINGLE" : config.DoorType.ToUpper()));
            sb.AppendLine("<text x='10' y='70' font-size='7'>SCALE: AS SHOWN</text>");
            // The date is read from the clock again, separately from the PDF, in the same
            // dd-MM-yyyy format.
            sb.AppendLine("<text x='165' y='70' font-size='7'>DATE: " + DateTime.Now.ToString("dd-MM-yyyy") + "</text>");
            sb.AppendLine("<text x='10' y='95' font-size='7' font-weight='bold'>DRAWING NUMBER: T-144</text>");
            sb.AppendLine(string.Format("<text x='165' y='95' font-size='7' font-weight='bold'>PROJECT: {0}</text>", projCode));
            sb.AppendLine("<text x='165' y='110' font-size='7'>REVISION NUMBER: 01</text>");
            sb.AppendLine("</g>");

            // Closes the SVG after the title block; nothing else is appended inside the drawing.
            sb.AppendLine("</svg>");

            sb.AppendLine("  </div>");
            sb.AppendLine("</body>");
            sb.AppendLine("</html>");

            // Returns the full page text; the caller writes it to disk.
            return sb.ToString();
        }

        // ---------------------------------------------------------------
        //  DEDICATED PDF STREAM SERIALIZER RECORDER
        // ---------------------------------------------------------------
        private class PdfBuilder
        {
            /// <summary>
            /// PdfBuilder records drawing calls as PDF content-stream operators in points and later
            /// wraps them into a one-page file. The width and height only set the page MediaBox, so
            /// nothing is clipped or scaled against them. Build does not clear the stream, so
            /// calling it twice gives the same page.
            /// </summary>
            private readonly double _width;
            private readonly double _height;
            /// <summary>
            /// This buffer accumulates operator text in call order, so later calls paint over
            /// earlier ones where they overlap.
            /// </summary>
            private readonly StringBuilder _stream;

            public PdfBuilder(double width, double height)
            {
                _width = width;
                _height = height;
                _stream = new StringBuilder();
            }

            /// <summary>
            /// Strokes one straight segment. Colour channels run from 0 to 1 and are written with
            /// F2, so 0.2 becomes "0.20". dashPattern, when given, must already be a bracketed
            /// array such as "[4 2]".
            /// </summary>
            public void DrawLine(double x1, double y1, double x2, double y2, double r, double g, double b, double thickness, string dashPattern = null)
            {
                // q and Q save and restore the graphics state, so the colour, width and dash set
                // here end with this line and do not affect later drawing.
                _stream.AppendLine("q");
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} RG", r, g, b));
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} w", thickness));
                if (!string.IsNullOrEmpty(dashPattern))
                {
                    // The "d" operator takes the dash array and a phase of 0. "[4 2]" draws
                    // 4-point dashes with 2-point gaps, starting at the beginning of the dash.
                    _stream.AppendLine(dashPattern + " 0 d");
                }
                // m moves to the start point, l adds a segment to the end point, and S strokes the
                // path.
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} m", x1, y1));
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} l", x2, y2));
                _stream.AppendLine("S");
                _stream.AppendLine("Q");
            }

            /// <summary>
            /// Draws a rectangle from its lower-left corner (x, y), with w extending right and h
            /// extending up. With fill true it fills and then strokes; with fill false it only
            /// strokes, and the fill colour arguments are ignored.
            /// </summary>
            public void DrawRect(double x, double y, double w, double h, double fillR, double fillG, double fillB, double strokeR = 0.0, double strokeG = 0.0, double strokeB = 0.0, double thickness = 1.0, bool fill = true)
            {
                _stream.AppendLine("q");
                if (fill)
                {
                    // rg sets the fill colour (lowercase) and RG the stroke colour (uppercase);
                    // the stroke colour defaults to black when omitted.
                    _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} rg", fillR, fillG, fillB));
                }
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} RG", strokeR, strokeG, strokeB));
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} w", thickness));
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} {3:F2} re", x, y, w, h));
                // "B" fills and then strokes the path built by "re"; "S" strokes only.
                _stream.AppendLine(fill ? "B" : "S");
                _stream.AppendLine("Q");
            }

            /// <summary>
            /// Writes one line of text with its baseline starting at (x, y). Each BT starts a fresh
            /// text matrix, so Td sets an absolute position, not one relative to the previous text.
            /// </summary>
            public void DrawText(string text, double x, double y, string font, double size, double r, double g, double b)
            {
                _stream.AppendLine("BT");
                // The font is named with a leading slash and must be "F1" or "F2", the names the
                // page's resources declare in Build.
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "/{0} {1:F2} Tf", font, size));
                // The fill colour paints the glyphs. It stays set after ET because there is no q/Q
                // here, but every later call sets its own colours before painting, so it has no
                // effect on them.
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} {2:F2} rg", r, g, b));
                _stream.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:F2} {1:F2} Td", x, y));
                // Tj shows the string inside parentheses, which is why the text is escaped first.
                _stream.AppendLine(string.Format("({0}) Tj", EscapePdfText(text)));
                _stream.AppendLine("ET");
            }

            /// <summary>
            /// Backslashes are escaped first, so the backslashes added for the parentheses are not
            /// doubled. For example, "Door (A)" becomes "Door \(A\)". Null or empty text becomes an
            /// empty string.
            /// </summary>
            private string EscapePdfText(string txt)
            {
                if (string.IsNullOrEmpty(txt)) return "";
                return txt.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            }

            public byte[] Build()
            {
                // Index i in this list becomes PDF object number i + 1, and the references below
                // ("2 0 R", "3 0 R", the font and contents numbers) depend on this exact order:
                // catalog, pages, page, contents, F1, F2.
                List<string> objects = new List<string>();

                // Object 1: Catalog
                objects.Add("<< /Type /Catalog /Pages 2 0 R >>");

                // Object 2: Pages
                objects.Add("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");

                // Object 3: Page
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:F2} {1:F2}] /Resources << /Font << /F1 5 0 R /F2 6 0 R >> >> /Contents 4 0 R >>", _width, _height));

                // Object 4: Content Stream
                string streamStr = _stream.ToString();
                // Length must equal the stream's byte count. With the single-byte Windows-1252
                // encoding (the fonts' WinAnsiEncoding) each char is one byte, so this equals the
                // text length. The newline before "endstream" is outside the count.
                byte[] streamBytes = Encoding.GetEncoding(1252).GetBytes(streamStr);
                // The stream text is placed inside object 4 exactly as recorded by the drawing
                // calls.
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", streamBytes.Length, streamStr));

                // Object 5: Font F1
                objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");

                // Object 6: Font F2
                objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>");

                // Object offsets are read from the memory stream's position, so they are byte
                // offsets from the start of the file, which the cross-reference table needs.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms, Encoding.GetEncoding(1252)))
                    {
                        // Writes the version line and a second comment line before the first
                        // object.
                        sw.Write("%PDF-1.4\n%âãÏÓ\n"); // Header
                        // StreamWriter buffers its text, so it must be flushed before ms.Position
                        // is read; otherwise the first offset would come out too small.
                        sw.Flush();

                        List<long> offsets = new List<long>();
                        for (int i = 0; i < objects.Count; i++)
                        {
                            // Each offset is taken just before its object is written, and the
                            // flush after every object keeps the next reading correct.
                            offsets.Add(ms.Position);
                            sw.Write(string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                            sw.Flush();
                        }

                        // Cross-reference table
                        long xrefOffset = ms.Position;
                        // One subsection numbered from 0 covers the free entry plus all six
                        // objects, so it declares 7 entries.
                        sw.Write(string.Format("xref\n0 {0}\n", objects.Count + 1));
                        // Entry 0 is the head of the free list with generation 65535. Every entry,
                        // including this one, is exactly 20 bytes: ten digits, a space, five
                        // digits, a space, a one-letter type, a space and a newline.
                        sw.Write("0000000000 65535 f \n");
                        for (int i = 0; i < offsets.Count; i++)
                        {
                            // D10 left-pads each offset with zeros to ten digits, so offset 15
                            // becomes "0000000015".
                            sw.Write(string.Format("{0:D10} 00000 n \n", offsets[i]));
                        }

                        // Trailer
                        sw.Write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xrefOffset));
                        // The trailer gives the entry count (7) and the catalog as root, and
                        // startxref points at the "xref" keyword. This last flush moves the
                        // trailer into the memory stream before ToArray copies it.
                        sw.Flush();

                        // The array is copied while both streams are still open, and leaving the
                        // using blocks afterwards only closes the writer and the memory stream.
                        return ms.ToArray();
                    }
                }
            }
        }
    }
}
