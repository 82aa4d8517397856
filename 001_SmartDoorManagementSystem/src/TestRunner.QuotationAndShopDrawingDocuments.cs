/*
 * Turns the door configuration form into two customer documents: a priced quotation, rendered to
 * PDF, and a scaled shop drawing, saved as HTML with an inline SVG. Both methods read the same
 * form controls and the shared companyProfile. They take a document number from the profile's
 * prefix and next-number fields, write the file into a per-client output folder, and then advance
 * that number. After that they rewrite company_profile.json under dbFolder and show the new number
 * on the form. Any exception inside either method ends in an error message box instead of reaching
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Collects the form values and builds three HTML fragments: specification rows, hardware
        /// rows and a pricing summary. BuildQuotationHtmlDocument merges them with the branding
        /// images into one page. The page is written to a temp file and handed to ConvertHtmlToPdf.
        /// The quotation number advances whether or not conversion succeeds, so a number is never
        /// reused after a failed attempt.
        /// </summary>
        private void GenerateQuotationHtml()
        {
            try
            {
                // A failed or empty parse leaves qty at 0, and a negative entry stays negative;
                // the clamp below turns both into 1, so prices are never multiplied by zero.
                int qty = 1;
                if (txtQnty != null) { int.TryParse(txtQnty.Text, out qty); }
                if (qty < 1) qty = 1;

                // Each double.TryParse sets its output to 0 on failure, so a blank or non-numeric
                // size field prints as 0 mm rather than stopping the quotation.
                double w = 0, h = 0, jamb = 0, undercut = 0;
                double.TryParse(txtWidth.Text, out w);
                double.TryParse(txtHeight.Text, out h);
                double.TryParse(txtJamb.Text, out jamb);
                double.TryParse(txtUndercut.Text, out undercut);

                string bottomType = (cbBottomType != null && cbBottomType.SelectedItem != null) ? cbBottomType.SelectedItem.ToString() : "Under cut";
                // A bottom frame replaces the undercut, so undercut is forced to 0; the Undercut
                // row is emitted only when the value is above 0, so it disappears from the
                // specification table.
                if (bottomType == "Bottom Frame")
                {
                    undercut = 0;
                }

                string reqType = (cbRequirement != null && cbRequirement.SelectedItem != null) ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
                string dType = (cbDoorType != null && cbDoorType.SelectedItem != null) ? cbDoorType.SelectedItem.ToString() : "";
                string leafType = (cbLeafType != null && cbLeafType.SelectedItem != null) ? cbLeafType.SelectedItem.ToString() : "Single";
                string skinType = (cbSkinType != null && cbSkinType.SelectedItem != null) ? cbSkinType.SelectedItem.ToString() : "";
                string coreInfill = (cbCoreInfill != null && cbCoreInfill.SelectedItem != null) ? cbCoreInfill.SelectedItem.ToString() : "None";
                string handing = (cbHanding != null && cbHanding.SelectedItem != null) ? cbHanding.SelectedItem.ToString() : "";
                string transomType = (cbTransomType != null && cbTransomType.SelectedItem != null) ? cbTransomType.SelectedItem.ToString() : "None";
                string visionType = (cbVisionType != null && cbVisionType.SelectedItem != null) ? cbVisionType.SelectedItem.ToString() : "None";

                // Index 0 of the transom and vision selectors counts as "no option"; only later
                // entries switch on the extra rows and the height or size parsing.
                bool isTransomActive = (cbTransomType != null && cbTransomType.SelectedIndex > 0);
                bool isVisionActive = (cbVisionType != null && cbVisionType.SelectedIndex > 0);

                // The 200 × 300 vision defaults survive only when the size text box is absent; a
                // present but unparsable box overwrites them with 0.
                double th = 0, visW = 200, visH = 300;
                if (isTransomActive && txtTransomH != null) { double.TryParse(txtTransomH.Text, out th); }
                if (isVisionActive)
                {
                    if (txtVisW != null) { double.TryParse(txtVisW.Text, out visW); }
                    if (txtVisH != null) { double.TryParse(txtVisH.Text, out visH); }
                }

                string matType = (cbMaterialType != null && cbMaterialType.SelectedItem != null) ? cbMaterialType.SelectedItem.ToString() : "";
                string matGrade = (cbMaterialGrade != null && cbMaterialGrade.SelectedItem != null) ? cbMaterialGrade.SelectedItem.ToString() : "";

                // The number is read here but only incremented after the PDF step, so this
                // quotation carries the current value, e.g. prefix "QT" and next "1001" give
                // "QT-1001".
                string quoteNo = (companyProfile.QuotationPrefix ?? "QT") + "-" + (companyProfile.QuotationNextNumber ?? "1001");
                // The cost labels are read as displayed text, currency symbol included, and are
                // turned back into numbers later through ParsePrice.
                string grandTotal = (lblTotalCost != null) ? lblTotalCost.Text : "₹0.00";
                string transport = (lblTransportationCost != null) ? lblTransportationCost.Text : "₹0.00";
                string install = (lblInstallationCost != null) ? lblInstallationCost.Text : "₹0.00";

                // Logo HTML
                string logoHtml = "";
                // Each branding image is embedded as a base64 data URI, so the HTML and the PDF
                // made from it do not depend on the image file afterwards. A missing path or file
                // just leaves that image out.
                if (!string.IsNullOrEmpty(companyProfile.LogoPath) && File.Exists(companyProfile.LogoPath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.LogoPath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    // The MIME subtype comes from the file extension, lower-cased without the dot,
                    // e.g. "Logo.PNG" gives "png". "jpg" is rewritten to "jpeg" because image/jpeg
                    // is the registered type name.
                    string mime = Path.GetExtension(companyProfile.LogoPath).TrimStart('.').ToLower();
                    if (mime == "jpg") mime = "jpeg";
                    logoHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:70px; float:right; margin-left:20px;' />", mime, base64);
                }

                // Signature & Stamp HTML
                string stampHtml = "";
                if (!string.IsNullOrEmpty(companyProfile.StampPath) && File.Exists(companyProfile.StampPath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.StampPath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    string mime = Path.GetExtension(companyProfile.StampPath).TrimStart('.').ToLower();
                    if (mime == "jpg") mime = "jpeg";
                    stampHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:80px;' />", mime, base64);
                }

                string sigHtml = "";
                if (!string.IsNullOrEmpty(companyProfile.SignaturePath) && File.Exists(companyProfile.SignaturePath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.SignaturePath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    string mime = Path.GetExtension(companyProfile.SignaturePath).TrimStart('.').ToLower();
                    if (mime == "jpg") mime = "jpeg";
                    sigHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:60px;' />", mime, base64);
                }

                // Hardware List
                var hardwareRows = new List<Grid>();
                // Only Grid children of the hardware panel count as rows; any other element in the
                // panel is skipped and adds no numbered line.
                if (panelHardwareRows != null)
                {
                    foreach (UIElement child in panelHardwareRows.Children)
                    {
                        Grid row = child as Grid;
                        if (row != null) hardwareRows.Add(row);
                    }
                }

                // Accessories and parameters HTML Table
                StringBuilder accessoriesHtml = new StringBuilder();
                // Every specification row goes into this one builder, followed by the optional
                // hardware table, and it is passed to the template as a single fragment.
                accessoriesHtml.AppendLine("<div class='section-title'>Door Specification</div>");
                accessoriesHtml.AppendLine("<table class='spec-table'>");
                accessoriesHtml.AppendLine("<tr><th>Parameter</th><th>Value</th></tr>");

                // Only show non-None specs
                if (!string.IsNullOrEmpty(reqType) && !reqType.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Requirement</td><td>" + HtmlEncode(reqType) + "</td></tr>");
                // The "None" test ignores case, so "none" or "NONE" entries are hidden as well;
                // size and quantity rows are written unconditionally.
                if (!string.IsNullOrEmpty(dType) && !dType.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Door Type</td><td>" + HtmlEncode(dType) + "</td></tr>");
                if (!string.IsNullOrEmpty(leafType) && !leafType.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Leaf Type</td><td>" + HtmlEncode(leafType) + "</td></tr>");
                if (!string.IsNullOrEmpty(skinType) && !skinType.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Door Skin</td><td>" + HtmlEncode(skinType) + " Skin</td></tr>");
                // F0 rounds to whole millimetres for display only, e.g. 914.6 prints as 915; the
                // parsed values themselves are unchanged.
                accessoriesHtml.AppendLine("<tr><td class='label'>Size (S/O)</td><td>" + w.ToString("F0") + " mm (W) × " + h.ToString("F0") + " mm (H)</td></tr>");
                if (jamb > 0) accessoriesHtml.AppendLine("<tr><td class='label'>Jamb Width</td><td>" + jamb.ToString("F0") + " mm</td></tr>");
                if (undercut > 0) accessoriesHtml.AppendLine("<tr><td class='label'>Undercut</td><td>" + undercut.ToString("F0") + " mm</td></tr>");
                if (!string.IsNullOrEmpty(handing) && !handing.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Handing / Swing</td><td>" + HtmlEncode(handing) + "</td></tr>");
                if (!string.IsNullOrEmpty(coreInfill) && !coreInfill.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Core Insulation</td><td>" + HtmlEncode(coreInfill) + "</td></tr>");
                // The grade is appended after the dash even when no grade is selected, so the cell
                // can end in a bare dash.
                if (!string.IsNullOrEmpty(matType) && !matType.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Material Type / Grade</td><td>" + HtmlEncode(matType) + " — " + HtmlEncode(matGrade) + "</td></tr>");

                // The plate thickness rows show whatever GetThicknessOnly returns for the selected
                // item, and are skipped when that result is empty or "None".
                string leafMatVal = GetThicknessOnly(cbLeafMat != null ? cbLeafMat.SelectedItem : null);
                if (!string.IsNullOrEmpty(leafMatVal) && !leafMatVal.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Leaf Plate Thickness</td><td>" + HtmlEncode(leafMatVal) + "</td></tr>");

                string frameMatVal = GetThicknessOnly(cbFrameMat != null ? cbFrameMat.SelectedItem : null);
                if (!string.IsNullOrEmpty(frameMatVal) && !frameMatVal.Equals("None", StringComparison.OrdinalIgnoreCase)) accessoriesHtml.AppendLine("<tr><td class='label'>Frame Plate Thickness</td><td>" + HtmlEncode(frameMatVal) + "</td></tr>");

                if (isTransomActive)
                {
                    accessoriesHtml.AppendLine("<tr><td class='label'>Transom Panel Type</td><td>" + HtmlEncode(transomType) + "</td></tr>");
                    accessoriesHtml.AppendLine("<tr><td class='label'>Transom Panel Height</td><td>" + th.ToString("F0") + " mm</td></tr>");
                }
                if (isVisionActive)
                {
                    // Glass thickness defaults to 6.0 mm when nothing is selected. It is parsed
                    // from the selected item's text, so an item that does not parse yields 0. F1
                    // prints it with one decimal, e.g. 6.0.
                    double visThk = 6.0;
                    if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null)
                        double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out visThk);
                    accessoriesHtml.AppendLine("<tr><td class='label'>Vision Glass Panel</td><td>" + HtmlEncode(visionType) + "</td></tr>");
                    accessoriesHtml.AppendLine("<tr><td class='label'>Vision Glass Size & Thickness</td><td>" + visW.ToString("F0") + " mm × " + visH.ToString("F0") + " mm × " + visThk.ToString("F1") + " mm</td></tr>");
                }
                accessoriesHtml.AppendLine("<tr><td class='label'>Quantity</td><td>" + qty.ToString() + "</td></tr>");
                accessoriesHtml.AppendLine("</table>");

                // Render Hardware rows table
                if (hardwareRows != null && hardwareRows.Count > 0)
                {
                    accessoriesHtml.AppendLine("<div class='section-title'>Accessories / Hardware Pack</div>");
                    accessoriesHtml.AppendLine("<table class='spec-table'>");
                    // The hardware table appears only when at least one row Grid exists; rows are
                    // numbered from 1 in panel order.
                    accessoriesHtml.AppendLine("<tr><th style='width:45px;'>#</th><th>Hardware Category</th><th>Brand</th><th>Model Name</th><th style='width:60px;'>Qty</th></tr>");
                    int idx = 1;
                    foreach (var row in hardwareRows)
                    {
                        // Each cell is located by its Grid column rather than by child order:
                        // column 1 is the category, 3 the brand, 4 the model and 5 the quantity
                        // text. Column 2 is not read. Missing selections stay blank, and the
                        // quantity stays "1" when no column-5 text box exists.
                        string cat = "", brand = "", model = "", hwqty = "1";
                        foreach (var child in row.Children)
                        {
                            ComboBox cb = child as ComboBox;
                            TextBox txt = child as TextBox;
                            if (cb != null && Grid.GetColumn(cb) == 1 && cb.SelectedItem != null) cat = cb.SelectedItem.ToString();
                            if (cb != null && Grid.GetColumn(cb) == 3 && cb.SelectedItem != null) brand = cb.SelectedItem.ToString();
                            // The model cell uses GetSelectedModelName instead of ToString, unlike
                            // category and brand, which take the selected item's text directly.
                            if (cb != null && Grid.GetColumn(cb) == 4 && cb.SelectedItem != null) model = GetSelectedModelName(cb.SelectedItem);
                            if (txt != null && Grid.GetColumn(txt) == 5) hwqty = txt.Text;
                        }
                        accessoriesHtml.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>",
                            idx++, HtmlEncode(cat), HtmlEncode(brand), HtmlEncode(model), HtmlEncode(hwqty)));
                    }
                    accessoriesHtml.AppendLine("</table>");
                }

                // Pricing Table Summary
                double totalSelling = ParsePrice(grandTotal);
                // The total-cost label is treated as a per-door figure that includes transport and
                // installation, and all three amounts are multiplied by qty below.
                double totalTrans = ParsePrice(transport);
                double totalInst = ParsePrice(install);
                // Unit price is the total minus transport and installation, e.g. 12000 − 1000 −
                // 500 = 10500.
                double totalUnitPrice = (totalSelling - totalTrans - totalInst);
                double unitRate = totalUnitPrice;
                double transportAmt = totalTrans * qty;
                double installAmt = totalInst * qty;
                double itemsAmount = totalUnitPrice * qty;
                // The grand total equals totalSelling × qty, e.g. with qty 2: items 21000,
                // transport 2000, install 1000, net 24000.
                double netTotal = (totalUnitPrice + totalTrans + totalInst) * qty;

                StringBuilder pricingHtml = new StringBuilder();
                pricingHtml.AppendLine("<div class='section-title'>Pricing Summary</div>");
                pricingHtml.AppendLine("<table class='price-table'>");
                pricingHtml.AppendLine("<tr class='divider'><td class='row-label'>Unit Price (excl. Transport & Install)</td><td class='row-val'>₹" + unitRate.ToString("F2") + "</td></tr>");
                pricingHtml.AppendLine("<tr><td class='row-label'>Total Items Price (excl. Transport & Install)</td><td class='row-val'>₹" + itemsAmount.ToString("F2") + "</td></tr>");
                pricingHtml.AppendLine("<tr><td class='row-label'>Total Logistics / Transportation</td><td class='row-val'>₹" + transportAmt.ToString("F2") + "</td></tr>");
                pricingHtml.AppendLine("<tr><td class='row-label'>Total Site Installation & Prep</td><td class='row-val'>₹" + installAmt.ToString("F2") + "</td></tr>");
                pricingHtml.AppendLine("<tr class='total-row'><td>GRAND TOTAL SELLING PRICE</td><td style='text-align:right;'>₹" + netTotal.ToString("F2") + "</td></tr>");
                pricingHtml.AppendLine("</table>");

                // Declarations from form fields first, fallback to profile
                string declaration1 = "";
                // Declaration priority: the first form checkbox, then the second, then whichever
                // declaration the profile marks as selected (1 or 2). If none applies the text
                // stays empty.
                if (chkUseDec1 != null && chkUseDec1.IsChecked == true) { declaration1 = txtDeclaration1.Text; }
                else if (chkUseDec2 != null && chkUseDec2.IsChecked == true) { declaration1 = txtDeclaration2.Text; }
                else if (companyProfile != null)
                {
                    if (companyProfile.SelectedDeclaration == 1) declaration1 = companyProfile.Declaration1;
                    else if (companyProfile.SelectedDeclaration == 2) declaration1 = companyProfile.Declaration2;
                }

                // When a client-detail box is absent, fixed placeholder text is used. When the
                // date box is blank, today's date in "dd MMM yyyy" form is used.
                string quoteClient = (txtQuoteClientName != null) ? txtQuoteClientName.Text : "Test Client Corp";
                string quoteProj = (txtQuoteProjectName != null) ? txtQuoteProjectName.Text : "PROJ-1001";
                string quoteDateVal = (txtQuoteDate != null && !string.IsNullOrEmpty(txtQuoteDate.Text)) ? txtQuoteDate.Text : DateTime.Now.ToString("dd MMM yyyy");
                string quoteDate = quoteDateVal;
                string quoteAddr = (txtQuoteAddress != null && !string.IsNullOrEmpty(txtQuoteAddress.Text)) ? txtQuoteAddress.Text : "Site Address";

                // Generate QT document HTML
                int templateId = (companyProfile != null) ? companyProfile.QuotationTemplateId : 0;
                // The profile's template id picks the layout, and the title "QUOTATION" is passed
                // in. All fragments are already HTML at this point; only the field values inside
                // them were encoded.
                string htmlDoc = BuildQuotationHtmlDocument(templateId, companyProfile, quoteNo, quoteDate, quoteClient, quoteProj, quoteAddr, accessoriesHtml.ToString(), pricingHtml.ToString(), declaration1, logoHtml, stampHtml, sigHtml, "QUOTATION");

                // 1. Determine Client/Party and Output folder
                string outputFolder = GetOutputFolder(quoteClient, "Quotation");

                // 2. Assemble exact filename: QTNo_ProjectName_QTDate.pdf
                string safeNo = SanitizeFileName(quoteNo);
                // The date text becomes part of the file name, so it goes through SanitizeFileName
                // just like the number and project.
                string safeDate = SanitizeFileName(quoteDate);
                string pdfFileName = string.Format("{0}_{1}_{2}.pdf", safeNo, SanitizeFileName(quoteProj), safeDate);
                string pdfPath = Path.Combine(outputFolder, pdfFileName);

                // 3. Convert to PDF
                string tempHtml = Path.Combine(Path.GetTempPath(), "temp_quote_" + Guid.NewGuid().ToString("N") + ".html");
                // The HTML is written to a temp file with a GUID in its name, so repeated runs
                // never overwrite each other's files.
                File.WriteAllText(tempHtml, htmlDoc);

                // The result is trusted only together with the existence check below; both must
                // hold before the PDF is opened.
                bool success = ConvertHtmlToPdf(tempHtml, pdfPath);

                // Clean up temp HTML
                if (success && File.Exists(pdfPath))
                {
                    // The temp HTML is deleted only after a confirmed PDF. On failure it is kept,
                    // because the fallback branch opens it in the browser. A failed delete is
                    // ignored.
                    try { if (File.Exists(tempHtml)) File.Delete(tempHtml); } catch { }
                }

                // Increment Auto-Number
                int qNext;
                // A non-numeric next number is left as it is and never advances.
                if (int.TryParse(companyProfile.QuotationNextNumber, out qNext))
                {
                    // The zero-filled custom format keeps the stored width, e.g. "0099" becomes
                    // "0100". A number that outgrows the width just gets longer, e.g. "999"
                    // becomes "1000".
                    companyProfile.QuotationNextNumber = (qNext + 1).ToString(new string('0', companyProfile.QuotationNextNumber.Length));
                    try
                    {
                        string profFile = Path.Combine(dbFolder, "company_profile.json");
                        // The whole profile is rewritten so the new number survives a restart; a
                        // failed save is ignored, and the in-memory number has already advanced.
                        File.WriteAllText(profFile, JsonConvert.SerializeObject(companyProfile, Formatting.Indented));
                    }
                    catch { }

                    if (txtQuoteNo != null)
                    {
                        // The form is refreshed with the number the next quotation will use, not
                        // the one just issued.
                        txtQuoteNo.Text = (companyProfile.QuotationPrefix ?? "QT") + "-" + companyProfile.QuotationNextNumber;
                    }
                }

                // The PDF is opened with its associated application before the confirmation
                // message appears.
                if (success && File.Exists(pdfPath))
                {
                    System.Diagnostics.Process.Start(pdfPath);
                    MessageBox.Show("Quotation PDF generated!\n" + pdfPath, "Quotation Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Fallback: open HTML in browser for print
                    try
                    {
                        // The fallback opens the retained temp HTML with its default handler so it
                        // can be printed or saved as PDF by hand; any failure to launch is
                        // swallowed and the message still shows.
                        if (File.Exists(tempHtml))
                        {
                            System.Diagnostics.Process.Start(tempHtml);
                        }
                    }
                    catch { }
                    MessageBox.Show("PDF converter could not complete automatically. Quotation opened in web browser for printing/saving as PDF.\n" + tempHtml, "Quotation Package", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // The message shows only the exception text; it does not say which step failed.
                MessageBox.Show("Quotation error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Draws the door as an SVG inside a standalone dark-themed HTML page and saves that page
        /// directly, with no PDF conversion. Leaf size is the structural opening minus the
        /// clearances, and the drawing is scaled to fit a 280 × 420 box. The frame bands, leaf
        /// panels and vision glass are then placed by fixed millimetre offsets.
        /// </summary>
        private void ExportShopDrawing()
        {
            try
            {
                double w = 0, h = 0, th = 0, visW = 200, visH = 300;
                double.TryParse(txtWidth.Text, out w);
                double.TryParse(txtHeight.Text, out h);

                // Calculate clearance-adjusted leaf dimensions
                double wClr = GetWidthClearance();
                double hClr = GetHeightClearance();
                // A clearance is subtracted only if at least 100 mm would remain, e.g. 900 − 10 =
                // 890. For 100 − 10 = 90, which is below 100, the full 100 is kept.
                double leafW = (w - wClr >= 100) ? w - wClr : w;
                double leafH = (h - hClr >= 100) ? h - hClr : h;

                string leafType = (cbLeafType != null && cbLeafType.SelectedItem != null) ? cbLeafType.SelectedItem.ToString() : "Single";
                string handing = (cbHanding != null && cbHanding.SelectedItem != null) ? cbHanding.SelectedItem.ToString() : "";
                string reqType = (cbRequirement != null && cbRequirement.SelectedItem != null) ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
                // These exact requirement strings decide what gets drawn: "Door Leaf only" hides
                // the frame, "Frame only" hides the leaf panels and the vision glass.
                bool isLeafOnly = (reqType == "Door Leaf only");
                bool isFrameOnly = (reqType == "Frame only");

                bool isTransomActive = (cbTransomType != null && cbTransomType.SelectedIndex > 0);
                bool isVisionActive = (cbVisionType != null && cbVisionType.SelectedIndex > 0);

                if (isTransomActive && txtTransomH != null) { double.TryParse(txtTransomH.Text, out th); }
                if (isVisionActive)
                {
                    if (txtVisW != null) { double.TryParse(txtVisW.Text, out visW); }
                    if (txtVisH != null) { double.TryParse(txtVisH.Text, out visH); }
                }

                // Same numbering scheme as the quotation, using the shop-drawing prefix and
                // counter with their own defaults.
                string sdNo = (companyProfile.ShopDrawingPrefix ?? "SD") + "-" + (companyProfile.ShopDrawingNextNumber ?? "1001");

                StringBuilder html = new StringBuilder();
                html.AppendLine("<!DOCTYPE html><html><head><title>Shop Drawing - " + sdNo + "</title>");
                html.AppendLine(@"<style>
                    body{font-family:'Segoe UI',Arial,sans-serif;background:#0B0F19;color:#e2e8f0;padding:30px;}
                    h2{color:#6366f1;margin-bottom:6px;}
                    .meta{font-size:12px;color:#94a3b8;margin-bottom:20px;}
                    svg{display:block;margin:0 auto;border:1.5px solid #374151;border-radius:8px;}
                    .legend{margin-top:16px;font-size:11px;color:#94a3b8;}
                    .legend span{display:inline-block;width:12px;height:12px;border-radius:2px;margin-right:6px;vertical-align:middle;}
                </style></head><body>");

                html.AppendLine("<h2>SHOP DRAWING SUBMITTAL — " + sdNo + "</h2>");
                html.AppendLine("<div class='meta'>Company: <strong>" + HtmlEncode(companyProfile.CompanyName) + "</strong> &nbsp;|&nbsp; Date: " + DateTime.Now.ToString("dd MMM yyyy") + "</div>");
                // The clearance detail is printed only when a clearance is positive. The header
                // date is always today, while the file name uses the form's date field.
                if (wClr > 0 || hClr > 0)
                {
                    html.AppendLine(string.Format("<div class='meta'>Size: {0}×{1} mm (S/O: {2}×{3} mm, Clr: -{4}W / -{5}H mm) &nbsp;|&nbsp; Leaf Type: {6} &nbsp;|&nbsp; Handing: {7}</div>",
                        leafW, leafH, w, h, wClr, hClr, leafType, handing));
                }
                else
                {
                    html.AppendLine(string.Format("<div class='meta'>Size: {0}×{1} mm &nbsp;|&nbsp; Leaf Type: {2} &nbsp;|&nbsp; Handing: {3}</div>", leafW, leafH, leafType, handing));
                }

                // Build SVG door preview (scaled)
                double scale = Math.Min(280.0 / leafW, 420.0 / leafH);
                // The smaller ratio wins so that both dimensions fit, e.g. 890 × 2090 gives
                // min(0.315, 0.201) = 0.201, a 179 × 420 drawing in a 258 × 500 canvas (the (int)
                // cast truncates). 40 units of margin on each side hold the labels.
                double svgW = leafW * scale + 80;
                double svgH = leafH * scale + 80;
                double ox = 40, oy = 40;

                // The viewBox equals the pixel size, so one SVG unit is one pixel and all the
                // scaled coordinates below are in pixels.
                html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<svg width='{0}' height='{1}' viewBox='0 0 {0} {1}' style='background:#0B0F19;'>", (int)svgW, (int)svgH));

                // Outer door
                html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='none' stroke='#374151' stroke-dasharray='4,4' stroke-width='1'/>",
                    ox, oy, leafW * scale, leafH * scale));

                // Frame (Left + Right + Top)
                double frameW = 50 * scale;
                // The frame is drawn as three 50 mm bands: left jamb, right jamb and head. The
                // bands overlap at the top corners. There is no bottom band.
                if (!isLeafOnly)
                {
                    html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#1e293b' stroke='#6366f1' stroke-width='1.5'/>", ox, oy, frameW, leafH * scale));
                    html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#1e293b' stroke='#6366f1' stroke-width='1.5'/>", ox + leafW * scale - frameW, oy, frameW, leafH * scale));
                    html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#1e293b' stroke='#6366f1' stroke-width='1.5'/>", ox, oy, leafW * scale, frameW));
                }

                // Door leaf panel(s)
                double topYOffset = isTransomActive ? (50 + th + 45) * scale : 55 * scale;
                // With no transom the panels start 55 mm down. With a transom the start moves to
                // 50 + transom height + 45 mm. Panel height is what remains above a 10 mm bottom
                // gap.
                double leafDrawH = leafH * scale - topYOffset - 10 * scale;
                if (!isFrameOnly)
                {
                    if (leafType == "Single")
                    {
                        // A single panel spans the leaf width minus 110 mm and starts at the inner
                        // edge of the left frame band, e.g. 890 gives 780 mm.
                        double panelW = (leafW - 110) * scale;
                        html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#334155' stroke='#94a3b8' stroke-width='1.2' rx='2'/>",
                            ox + frameW, oy + topYOffset, panelW, leafDrawH));
                    }
                    else
                    {
                        // Each of two leaves gets half of the width minus 115 mm, e.g. (890 − 115)
                        // / 2 = 387.5 mm. The second leaf is shifted right by the first leaf plus
                        // a 5 mm gap.
                        double panelW = (leafW - 115) / 2.0 * scale;
                        html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#334155' stroke='#94a3b8' stroke-width='1.2' rx='2'/>",
                            ox + frameW, oy + topYOffset, panelW, leafDrawH));
                        html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='#334155' stroke='#94a3b8' stroke-width='1.2' rx='2'/>",
                            ox + frameW + panelW + 5 * scale, oy + topYOffset, panelW, leafDrawH));
                    }

                    // Vision glass indicator
                    if (isVisionActive)
                    {
                        // The glass is centred on the whole leaf outline, not on an individual
                        // panel, so with two leaves it sits over the centre gap.
                        double vcx = ox + leafW * scale / 2 - visW * scale / 2;
                        double vcy = oy + leafH * scale / 2 - visH * scale / 2;
                        html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<rect x='{0}' y='{1}' width='{2}' height='{3}' fill='rgba(56,189,248,0.25)' stroke='#38bdf8' stroke-width='1'/>",
                            vcx, vcy, visW * scale, visH * scale));
                    }
                }

                // SVG labels
                html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' fill='#94a3b8' font-size='10' text-anchor='middle'>W: {2} mm</text>",
                    ox + leafW * scale / 2, oy - 10, leafW));
                // The height label is rotated −90° about its own anchor point, so it reads
                // vertically alongside the left edge.
                html.AppendLine(string.Format(CultureInfo.InvariantCulture, "<text x='{0}' y='{1}' fill='#94a3b8' font-size='10' text-anchor='middle' transform='rotate(-90,{2},{3})'>H: {4} mm</text>",
                    ox - 10, oy + leafH * scale / 2, ox - 10, oy + leafH * scale / 2, leafH));

                html.AppendLine("</svg>");

                html.AppendLine("<div class='legend'><span style='background:#1e293b;border:1px solid #6366f1;'></span>Frame &nbsp;&nbsp;<span style='background:#334155;border:1px solid #94a3b8;'></span>Door Leaf &nbsp;&nbsp;<span style='background:rgba(56,189,248,0.25);border:1px solid #38bdf8;'></span>Vision Glass</div>");
                html.AppendLine("</body></html>");

                // 1. Determine Party and Output folder
                string clientNameForSd = (txtSdClientName != null) ? txtSdClientName.Text : "Test Client Corp";
                // The shop drawing goes to the client's "Shop Drawing" folder, kept apart from
                // quotations for the same client.
                string outputFolder = GetOutputFolder(clientNameForSd, "Shop Drawing");

                // 2. Assemble exact filename: SDNo_ProjectName_SDDate.html
                string safeNo = SanitizeFileName(sdNo);
                string safeProj = SanitizeFileName((txtSdProjectName != null) ? txtSdProjectName.Text : "PROJ-1001");
                // A blank date box falls back to today's date, so the file name always has a date
                // part.
                string sdDateVal = (txtSdDate != null && !string.IsNullOrEmpty(txtSdDate.Text)) ? txtSdDate.Text : DateTime.Now.ToString("dd MMM yyyy");
                string safeSdDate = SanitizeFileName(sdDateVal);
                string htmlFileName = string.Format("{0}_{1}_{2}.html", safeNo, safeProj, safeSdDate);
                string outputPath = Path.Combine(outputFolder, htmlFileName);

                // The file is written before the number advances. If this write throws, the catch
                // below runs and the counter stays unchanged.
                File.WriteAllText(outputPath, html.ToString());

                // Increment Auto-Number
                int nextSdNum;
                if (int.TryParse(companyProfile.ShopDrawingNextNumber, out nextSdNum))
                {
                    // Same zero-padded increment as the quotation counter, e.g. "1001" becomes
                    // "1002"; the profile is rewritten and a failed save is ignored.
                    companyProfile.ShopDrawingNextNumber = (nextSdNum + 1).ToString(new string('0', companyProfile.ShopDrawingNextNumber.Length));
                    try
                    {
                        string profFile = Path.Combine(dbFolder, "company_profile.json");
                        File.WriteAllText(profFile, JsonConvert.SerializeObject(companyProfile, Formatting.Indented));
                    }
                    catch { }

                    if (txtSdNo != null)
                    {
                        txtSdNo.Text = (companyProfile.ShopDrawingPrefix ?? "SD") + "-" + companyProfile.ShopDrawingNextNumber;
                    }
                }

                // The saved HTML is opened with its default handler, normally a browser, since no
                // PDF is produced for shop drawings.
                System.Diagnostics.Process.Start(outputPath);
                MessageBox.Show("Shop Drawing exported!\n" + outputPath, "Shop Drawing Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure, from parsing through file writing and opening, ends up in this
                // single message.
                MessageBox.Show("Shop Drawing export error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
