/*
 * Turns the quotation list and the shop-drawing list into finished documents for a client and
 * project. The quotation path embeds the profile images, builds an item table and a pricing
 * summary, renders an HTML document, converts it to PDF, and falls back to opening the HTML in a
 * browser when conversion fails. The shop-drawing path turns each list entry into a drawing model
 * with resolved hardware, writes an HTML preview with one SVG page per item, and exports a DXF
 * with the chosen colours. Both paths then advance their document counter in the shared company
 * profile, save the profile to JSON and put the next number back into the form.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.ComponentModel;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Reads the form fields and the shared quoteItems list, then writes one PDF for all items
        /// into the client's Quotation folder. In CLI mode it reports to the console and rethrows
        /// errors. Otherwise it shows message boxes and opens the result.
        /// </summary>
        private void GenerateConsolidatedQuotation()
        {
            // An empty list stops here, before any file is written or the counter advances.
            if (quoteItems.Count == 0)
            {
                MessageBox.Show("Please add at least one door configuration to the quotation first.", "No Items", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                string clientName = txtQuoteClientName.Text;
                string projectName = txtQuoteProjectName.Text;
                string quoteNo = txtQuoteNo.Text;
                string quoteDate = txtQuoteDate.Text;
                string address = txtQuoteAddress.Text;

                // Each image is inlined as a base64 data URI, so the temporary HTML file needs no
                // other files beside it. A missing path or a missing file leaves the matching
                // fragment empty, and the template gets an empty string.
                string logoHtml = "";
                if (!string.IsNullOrEmpty(companyProfile.LogoPath) && File.Exists(companyProfile.LogoPath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.LogoPath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    string ext = Path.GetExtension(companyProfile.LogoPath).TrimStart('.').ToLower();
                    // The extension becomes the MIME subtype, and JPEG's registered subtype is
                    // "jpeg", not "jpg".
                    if (ext == "jpg") ext = "jpeg";
                    logoHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:70px; float:right; margin-left:20px;' />", ext, base64);
                }

                string stampHtml = "";
                if (!string.IsNullOrEmpty(companyProfile.StampPath) && File.Exists(companyProfile.StampPath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.StampPath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    string ext = Path.GetExtension(companyProfile.StampPath).TrimStart('.').ToLower();
                    if (ext == "jpg") ext = "jpeg";
                    stampHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:80px;' />", ext, base64);
                }

                string sigHtml = "";
                if (!string.IsNullOrEmpty(companyProfile.SignaturePath) && File.Exists(companyProfile.SignaturePath))
                {
                    byte[] imgBytes = File.ReadAllBytes(companyProfile.SignaturePath);
                    string base64 = Convert.ToBase64String(imgBytes);
                    string ext = Path.GetExtension(companyProfile.SignaturePath).TrimStart('.').ToLower();
                    if (ext == "jpg") ext = "jpeg";
                    sigHtml = string.Format("<img src='data:image/{0};base64,{1}' style='height:60px;' />", ext, base64);
                }

                StringBuilder itemsHtml = new StringBuilder();
                itemsHtml.AppendLine("<table class='spec-table'>");
                itemsHtml.AppendLine("<tr><th style='width:35px;'>#</th><th>Item Description</th><th style='width:100px;text-align:right;'>Price</th><th style='width:70px;text-align:right;'>Qnty</th><th style='width:100px;text-align:right;'>Total</th></tr>");

                // These running totals are separate from each row's displayed total, which comes
                // from qi.TotalPrice rather than from these sums.
                double totalSellingPrice = 0;
                double totalTransport = 0;
                double totalInstall = 0;
                double finalTotalPrice = 0;

                foreach (var qi in quoteItems)
                {
                    // Per-unit amounts are multiplied by quantity. For example, selling 1000,
                    // transport 100, install 50 and quantity 2 add 2000, 200 and 100, and add 2300
                    // to finalTotalPrice.
                    totalSellingPrice += qi.SellingPrice * qi.Qnty;
                    totalTransport += qi.Transportation * qi.Qnty;
                    totalInstall += qi.Installation * qi.Qnty;
                    finalTotalPrice += (qi.SellingPrice + qi.Transportation + qi.Installation) * qi.Qnty;

                    // A null or empty hardware list adds no accessories line. Otherwise the
                    // entries are joined with commas under the description.
                    string accessoryDetails = qi.HardwareList != null && qi.HardwareList.Count > 0 ? 
                        "<br/><small style='color:#555;'><strong>Accessories:</strong> " + string.Join(", ", qi.HardwareList) + "</small>" : "";

                    itemsHtml.AppendLine(string.Format("<tr><td>{0}</td><td>{1}{2}</td><td style='text-align:right;'>₹{3:F2}</td><td style='text-align:right;'>{4}</td><td style='text-align:right; font-weight:bold;'>₹{5:F2}</td></tr>", 
                        qi.ItemNo, FormatDescriptionToHtml(qi.Description), accessoryDetails, qi.SellingPrice, qi.Qnty, qi.TotalPrice));
                }

                itemsHtml.AppendLine("</table>");

                StringBuilder summaryHtml = new StringBuilder();
                summaryHtml.AppendLine("<div class='section-title'>Pricing Summary</div>");
                summaryHtml.AppendLine("<table class='price-table'>");

                summaryHtml.AppendLine("<tr class='divider'><td class='row-label'>Total Items Price (excl. Transport & Install)</td><td class='row-val'>₹" + totalSellingPrice.ToString("F2") + "</td></tr>");
                summaryHtml.AppendLine("<tr><td class='row-label'>Total Logistics / Transportation</td><td class='row-val'>₹" + totalTransport.ToString("F2") + "</td></tr>");
                summaryHtml.AppendLine("<tr><td class='row-label'>Total Site Installation & Prep</td><td class='row-val'>₹" + totalInstall.ToString("F2") + "</td></tr>");

                // The rate starts at 18. If the text does not parse, TryParse sets it to 0, so a
                // non-numeric entry with GST ticked adds nothing.
                double gstRate = 18;
                if (txtQuoteGstPercent != null) { double.TryParse(txtQuoteGstPercent.Text, out gstRate); }
                bool includeGst = false;
                if (chkIncludeGst != null) { includeGst = chkIncludeGst.IsChecked ?? false; }
                double finalPrice = finalTotalPrice;
                
                // GST is charged on items plus transport plus installation. For example, 2300 at
                // 18% adds 414, for a grand total of 2714. With the box unticked, the grand total
                // equals finalTotalPrice and no GST row is written.
                if (includeGst)
                {
                    double gstAmount = finalTotalPrice * (gstRate / 100.0);
                    finalPrice = finalTotalPrice + gstAmount;
                    summaryHtml.AppendLine("<tr><td class='row-label'>GST (" + gstRate.ToString("F1") + "%)</td><td class='row-val'>₹" + gstAmount.ToString("F2") + "</td></tr>");
                }

                summaryHtml.AppendLine("<tr class='total-row'><td>GRAND TOTAL SELLING PRICE</td><td style='text-align:right;'>₹" + finalPrice.ToString("F2") + "</td></tr>");
                summaryHtml.AppendLine("</table>");

                // The declaration is chosen in order: first ticked box, then second ticked box,
                // then the profile's SelectedDeclaration of 1 or 2. Any other value leaves the
                // declaration empty.
                string declaration = "";
                if (chkUseDec1 != null && chkUseDec1.IsChecked == true)
                {
                    declaration = txtDeclaration1.Text;
                }
                else if (chkUseDec2 != null && chkUseDec2.IsChecked == true)
                {
                    declaration = txtDeclaration2.Text;
                }
                else if (companyProfile != null)
                {
                    if (companyProfile.SelectedDeclaration == 1) declaration = companyProfile.Declaration1;
                    else if (companyProfile.SelectedDeclaration == 2) declaration = companyProfile.Declaration2;
                }

                // Template 0 is used when there is no profile. The title argument "QUOTATION" is
                // passed to the shared document builder.
                int tplId = companyProfile != null ? companyProfile.QuotationTemplateId : 0;
                string quoteHtml = BuildQuotationHtmlDocument(tplId, companyProfile, quoteNo, quoteDate, clientName, projectName, address,
                    itemsHtml.ToString(), summaryHtml.ToString(), declaration, logoHtml, stampHtml, sigHtml, "QUOTATION");

                string folder = GetOutputFolder(clientName, "Quotation");
                string safeQuoteNo = SanitizeFileName(quoteNo);
                string safeProject = SanitizeFileName(projectName);
                string safeDate = SanitizeFileName(quoteDate);
                // The name follows the pattern number_project_date.pdf, with each part sanitised.
                // A second run with the same three values targets the same path.
                string pdfFileName = string.Format("{0}_{1}_{2}.pdf", safeQuoteNo, safeProject, safeDate);
                string pdfPath = Path.Combine(folder, pdfFileName);

                // A GUID makes the temporary HTML name unique, so runs never collide in the temp
                // folder.
                string tempQuoteHtml = Path.Combine(Path.GetTempPath(), string.Format("temp_quote_cons_{0}.html", Guid.NewGuid().ToString("N")));
                File.WriteAllText(tempQuoteHtml, quoteHtml);

                bool success = ConvertHtmlToPdf(tempQuoteHtml, pdfPath);
                // The temporary HTML is deleted only after a confirmed PDF. Otherwise it is kept,
                // because the fallback below opens it in the browser.
                if (success && File.Exists(pdfPath))
                {
                    try { if (File.Exists(tempQuoteHtml)) File.Delete(tempQuoteHtml); } catch { }
                }

                // The counter advances whether or not the PDF conversion succeeded. A counter that
                // is not an integer is left unchanged, and the profile is not saved.
                int quoteNum;
                if (int.TryParse(companyProfile.QuotationNextNumber, out quoteNum))
                {
                    // Zero-padding keeps at least the old width: "007" becomes "008", while "999"
                    // becomes "1000", because a custom "000" format sets only a minimum number of
                    // digits.
                    companyProfile.QuotationNextNumber = (quoteNum + 1).ToString(new string('0', companyProfile.QuotationNextNumber.Length));
                    try
                    {
                        string jsonPath = Path.Combine(dbFolder, "company_profile.json");
                        // A failed write is swallowed, so the in-memory counter has still advanced
                        // even when the JSON on disk has not.
                        File.WriteAllText(jsonPath, JsonConvert.SerializeObject(companyProfile, Formatting.Indented));
                    }
                    catch { }
                    
                    if (txtQuoteNo != null)
                    {
                        // The prefix defaults to "QT" when unset, giving for example "QT-008".
                        txtQuoteNo.Text = (companyProfile.QuotationPrefix ?? "QT") + "-" + companyProfile.QuotationNextNumber;
                    }
                }

                // In CLI mode no dialogs or viewers are shown, so the method can run unattended.
                if (!isCliMode)
                {
                    if (success && File.Exists(pdfPath))
                    {
                        Process.Start(pdfPath);
                        MessageBox.Show("Consolidated Quotation PDF generated successfully!\n" + pdfPath, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // This branch covers both a failed conversion and a reported success with
                        // no PDF file present.
                        try { if (File.Exists(tempQuoteHtml)) Process.Start(tempQuoteHtml); } catch { }
                        MessageBox.Show("PDF converter could not complete automatically. Quotation opened in web browser for printing/saving as PDF.\n" + tempQuoteHtml, "Quotation Package", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    Console.WriteLine("CLI: Consolidated Quotation generated successfully! File: " + pdfPath);
                }
            }
            catch (Exception ex)
            {
                // CLI mode passes the exception on to its caller. The UI shows only the message
                // text.
                if (isCliMode) throw;
                MessageBox.Show("Error generating quotation: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds an HTML preview and a DXF for every entry in shopDrawingItems, saves both in the
        /// client's Shop Drawing folder, then advances the drawing counter and opens the DXF.
        /// </summary>
        private void GenerateConsolidatedShopDrawings()
        {
            if (shopDrawingItems.Count == 0)
            {
                MessageBox.Show("Please add at least one drawing specification to the shop drawings list first.", "No Items", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                string clientName = txtSdClientName.Text;
                string projectName = txtSdProjectName.Text;
                string drawingNo = txtSdNo.Text;
                string drawingDate = txtSdDate.Text;
                string drawingTitle = txtSdTitle.Text;
                string projectCode = txtSdProjectCode.Text;
                // A fixed fallback name is used when the profile or its company name is missing.
                string companyName = (companyProfile != null && !string.IsNullOrEmpty(companyProfile.CompanyName)) ? companyProfile.CompanyName : "DRAVIRA";

                // This list of Models.ShopDrawingItem feeds only the DXF export. The HTML preview
                // below reads the original shopDrawingItems entries directly.
                List<SmartDoorManagementSystem.Models.ShopDrawingItem> drawingItems = new List<SmartDoorManagementSystem.Models.ShopDrawingItem>();
                foreach (var sdi in shopDrawingItems)
                {
                    // A structural opening size of 0 or less falls back to the door size, and a
                    // glass thickness of 0 or less becomes 6. The frame size is always copied from
                    // Width and Height.
                    var item = new SmartDoorManagementSystem.Models.ShopDrawingItem
                    {
                        ItemNo = sdi.ItemNo,
                        Qnty = sdi.Qnty,
                        Description = sdi.Description,
                        Width = sdi.Width,
                        Height = sdi.Height,
                        SoWidth = sdi.SoWidth > 0 ? sdi.SoWidth : sdi.Width,
                        SoHeight = sdi.SoHeight > 0 ? sdi.SoHeight : sdi.Height,
                        WidthClearance = sdi.WidthClearance,
                        HeightClearance = sdi.HeightClearance,
                        FrameWidth = sdi.Width,
                        FrameHeight = sdi.Height,
                        JambWidth = sdi.Jamb,
                        Undercut = sdi.Undercut,
                        DoorType = sdi.DoorType,
                        LeafType = sdi.LeafType,
                        SkinType = sdi.SkinType,
                        CoreInfill = sdi.CoreInfill,
                        Handing = sdi.Handing,
                        HasTransom = sdi.HasTransom,
                        TransomType = sdi.TransomType,
                        TransomH = sdi.TransomH,
                        HasVision = sdi.HasVision,
                        VisionType = sdi.VisionType,
                        VisW = sdi.VisW,
                        VisH = sdi.VisH,
                        ActiveLeafW = sdi.ActiveLeafW,
                        InactiveLeafW = sdi.InactiveLeafW,
                        VisionQty = sdi.VisionQty,
                        VisionGlassThk = sdi.VisionGlassThk > 0 ? sdi.VisionGlassThk : 6,
                        LeafMatThickness = sdi.LeafMatThickness,
                        FrameMatThickness = sdi.FrameMatThickness,
                        BottomType = sdi.BottomType,
                        Requirement = sdi.Requirement
                    };

                    // A null hardware list skips the loop, because the null test is part of the
                    // loop condition. HardwareQtys is read as a parallel list by the same index.
                    for (int h = 0; sdi.HardwareList != null && h < sdi.HardwareList.Count; h++)
                    {
                        string hwIdStr = sdi.HardwareList[h];
                        // Entries starting with "ALL|", in any case, are split on '|' and need at
                        // least three parts. For example, "ALL|Hinges|x" gives the category
                        // "Hinges" with brand and model "All". Shorter entries are dropped.
                        if (!string.IsNullOrEmpty(hwIdStr) && hwIdStr.StartsWith("ALL|", StringComparison.OrdinalIgnoreCase))
                        {
                            string[] parts = hwIdStr.Split('|');
                            if (parts.Length >= 3)
                            {
                                item.Hardware.Add(new SmartDoorManagementSystem.Models.ShopDrawingHardware
                                {
                                    Category = parts[1],
                                    Brand = "All",
                                    Model = "All",
                                    Quantity = (sdi.HardwareQtys != null && h < sdi.HardwareQtys.Count) ? sdi.HardwareQtys[h] : 1
                                });
                            }
                        }
                        else
                        {
                            // Any other entry is treated as a hardware Id and looked up in
                            // db.HardwareItems. Ids with no matching row add nothing to the
                            // drawing.
                            var hwRow = db.HardwareItems.FirstOrDefault(row => row.Id == hwIdStr);
                            if (hwRow != null)
                            {
                                // Any category containing "closer", in any case, counts as a
                                // closer, as do the two exact names "Closing Device" and "Door
                                // Closer".
                                bool isCloser = string.Equals(hwRow.Category, "Door Closer", StringComparison.OrdinalIgnoreCase) || 
                                                string.Equals(hwRow.Category, "Closing Device", StringComparison.OrdinalIgnoreCase) ||
                                                string.Equals(hwRow.Category, "Closers", StringComparison.OrdinalIgnoreCase) ||
                                                (hwRow.Category != null && hwRow.Category.IndexOf("closer", StringComparison.OrdinalIgnoreCase) >= 0);
                                bool isLeafHalf = string.Equals(sdi.LeafType, "Double", StringComparison.OrdinalIgnoreCase) || 
                                                  string.Equals(sdi.LeafType, "Leaf & Half", StringComparison.OrdinalIgnoreCase);
                                
                                item.Hardware.Add(new SmartDoorManagementSystem.Models.ShopDrawingHardware
                                {
                                    Category = hwRow.Category,
                                    Brand = hwRow.Brand,
                                    Model = hwRow.Model,
                                    Quantity = (isCloser && isLeafHalf) ? 2 : ((sdi.HardwareQtys != null && h < sdi.HardwareQtys.Count) ? sdi.HardwareQtys[h] : 1)
                                });
                            }
                        }
                    }

                    drawingItems.Add(item);
                }

                StringBuilder drawHtml = new StringBuilder();
                drawHtml.AppendLine("<!DOCTYPE html><html><head><title>Shop Drawings - " + drawingNo + "</title>");
                // Each page is 1190 × 842 px, the size of A3 landscape in points, so one SVG page
                // fills one printed sheet. The page-break rule prints each drawing on its own
                // sheet.
                drawHtml.AppendLine(@"<style>
                    @page { size: A3 landscape; margin: 0; }
                    body { font-family: Arial, sans-serif; background: #333333; margin: 0; padding: 20px; color: #000000; }
                    .page { width: 1190px; height: 842px; background: #ffffff; margin: 0 auto 30px auto; padding: 0; position: relative; box-shadow: 0 5px 15px rgba(0,0,0,0.5); page-break-after: always; }
                    svg { width: 1190px; height: 842px; display: block; }
                </style></head><body>");

                // Each display flag is taken from its checkbox when the checkbox exists, and an
                // indeterminate state counts as false. Without the checkbox it falls back to the
                // profile setting, and without a profile it uses the literal default. The same six
                // flags are applied to both the HTML and the DXF.
                bool showDoorDimAll = chkSdDoorProfileDim != null ? (chkSdDoorProfileDim.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdDoorProfileDim : true);
                bool showDoorNameAll = chkSdDoorProfileName != null ? (chkSdDoorProfileName.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdDoorProfileName : false);
                bool showHwDimAll = chkSdHardwaresDim != null ? (chkSdHardwaresDim.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdHardwaresDim : true);
                bool showHwNameAll = chkSdHardwaresName != null ? (chkSdHardwaresName.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdHardwaresName : true);
                bool showVisDimAll = chkSdVisionPanelDim != null ? (chkSdVisionPanelDim.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdVisionPanelDim : true);
                bool showVisNameAll = chkSdVisionPanelName != null ? (chkSdVisionPanelName.IsChecked ?? false) : (companyProfile != null ? companyProfile.SdVisionPanelName : true);

                // One page div is written per item, in list order, each holding the SVG built for
                // that item.
                foreach (var sdi in shopDrawingItems)
                {
                    drawHtml.AppendLine("<div class='page'>");
                    drawHtml.AppendLine(BuildCadShopDrawingSvg(sdi, clientName, projectName, drawingNo, drawingDate, drawingTitle, showDoorDimAll, showDoorNameAll, showHwDimAll, showHwNameAll, showVisDimAll, showVisNameAll));
                    drawHtml.AppendLine("</div>");
                }
                drawHtml.AppendLine("</body></html>");

                string folder = GetOutputFolder(clientName, "Shop Drawing");
                string safeDwNo = SanitizeFileName(drawingNo);
                string safeProject = SanitizeFileName(projectName);
                string safeDate = SanitizeFileName(drawingDate);
                // The preview name follows number_project_date.html, and the DXF below reuses this
                // path with a different extension.
                string altFileName = string.Format("{0}_{1}_{2}.html", safeDwNo, safeProject, safeDate);
                string altPath = Path.Combine(folder, altFileName);
                // The preview is written before the DXF, so it remains on disk if the DXF export
                // throws.
                File.WriteAllText(altPath, drawHtml.ToString());

                string dxfPath = Path.ChangeExtension(altPath, ".dxf");

                // Each colour is read from its combo box's SelectedValue cast to int. When the box
                // is missing or nothing is selected, the literal fallback beside it is used. A
                // selected value that is not a boxed int makes the cast throw, which the catch
                // below reports.
                int cFrame = (cbColorFrame != null && cbColorFrame.SelectedValue != null) ? (int)cbColorFrame.SelectedValue : 4;
                int cLeaf = (cbColorLeaf != null && cbColorLeaf.SelectedValue != null) ? (int)cbColorLeaf.SelectedValue : 7;
                int cHw = (cbColorHardware != null && cbColorHardware.SelectedValue != null) ? (int)cbColorHardware.SelectedValue : 1;
                int cGlass = (cbColorGlass != null && cbColorGlass.SelectedValue != null) ? (int)cbColorGlass.SelectedValue : 4;
                int cGround = (cbColorGround != null && cbColorGround.SelectedValue != null) ? (int)cbColorGround.SelectedValue : 3;
                int cDim = (cbColorDimension != null && cbColorDimension.SelectedValue != null) ? (int)cbColorDimension.SelectedValue : 2;
                int cText = (cbColorText != null && cbColorText.SelectedValue != null) ? (int)cbColorText.SelectedValue : 7;
                int cWall = (cbColorWall != null && cbColorWall.SelectedValue != null) ? (int)cbColorWall.SelectedValue : 3;

                // The DXF gets the converted drawingItems, the project code and company name, the
                // eight colours and the six display flags.
                SmartDoorManagementSystem.Services.DxfExportService.GenerateConsolidatedShopDrawing(
                    dxfPath, drawingItems, clientName, projectName, drawingNo, drawingDate, 
                    drawingTitle, projectCode, companyName, 
                    cFrame, cLeaf, cHw, cGlass, cGround, cDim, cText, cWall,
                    showDoorDimAll, showDoorNameAll, showHwDimAll, showHwNameAll, showVisDimAll, showVisNameAll);

                int sdNum;
                // The numbering rule matches the quotation counter: zero-padding keeps at least
                // the old width, a non-integer value is left unchanged, and a failed save is
                // ignored.
                if (int.TryParse(companyProfile.ShopDrawingNextNumber, out sdNum))
                {
                    companyProfile.ShopDrawingNextNumber = (sdNum + 1).ToString(new string('0', companyProfile.ShopDrawingNextNumber.Length));
                    try
                    {
                        string jsonPath = Path.Combine(dbFolder, "company_profile.json");
                        File.WriteAllText(jsonPath, JsonConvert.SerializeObject(companyProfile, Formatting.Indented));
                    }
                    catch { }
                    
                    if (txtSdNo != null)
                    {
                        // The prefix defaults to "SD", so for example a counter of "0042" gives
                        // "SD-0042".
                        txtSdNo.Text = (companyProfile.ShopDrawingPrefix ?? "SD") + "-" + companyProfile.ShopDrawingNextNumber;
                    }
                }

                // The DXF is opened with whatever program the system associates with the file
                // type. There is no CLI branch here, so this runs in every mode.
                Process.Start(dxfPath);
                MessageBox.Show("Consolidated CAD Shop Drawing DXF generated successfully!\n\nDXF: " + dxfPath + "\nPreview: " + altPath, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure, including one in the preview write, the DXF export or opening the
                // file, ends in this dialog. The counter is not advanced if the failure comes
                // before the numbering step.
                MessageBox.Show("Error generating drawings: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
