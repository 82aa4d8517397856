/*
 * Turns the door configured on screen into a quotation line, with cost split into selling price,
 * transport and installation, and keeps every line's printable description in step with the
 * print-option checkboxes. AddCurrentDoorToQuote reads the form, builds a QuoteItem, calls
 * BuildQuotationDescription and appends to the shared quoteItems list;
 * UpdateQuoteItemsDescriptions reruns the same builder after options change.
 * FormatDescriptionToHtml parses that builder's plain text back into labelled HTML, so both must
 * keep the same detail labels and bracket layout. The remaining helpers save the company profile
 * as JSON, make per-client output folders and print HTML to PDF with a headless Edge or Chrome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Collects every door field from the form, builds the quote item and adds it to
        /// quoteItems. Any exception is shown in a message box and no item is added.
        /// </summary>
        private void AddCurrentDoorToQuote()
        {
            // Each failed TryParse below leaves its variable at 0, so blank or non-numeric boxes
            // give zero sizes instead of stopping the add.
            try
            {
                // ---------- Gather all parameter values ----------
                double so_w = 0, so_h = 0;
                double.TryParse(txtWidth.Text, out so_w);
                double.TryParse(txtHeight.Text, out so_h);

                // Both clearances are subtracted from the structural opening to get the leaf size
                // stored as Width and Height.
                double wClr = GetWidthClearance();
                double hClr = GetHeightClearance();
                // The clearance is applied only if at least 100 remains, otherwise the raw opening
                // is kept. Example: opening 1000 with clearance 50 gives width 950; opening 120
                // with clearance 50 leaves 70, so width stays 120.
                double width = so_w - wClr >= 100 ? so_w - wClr : so_w;
                double height = so_h - hClr >= 100 ? so_h - hClr : so_h;

                double jamb = 0;
                double.TryParse(txtJamb.Text, out jamb);
                double undercut = 0;
                double.TryParse(txtUndercut.Text, out undercut);
                // With no bottom-type selection the item is treated as an undercut door.
                string bottomType = cbBottomType != null && cbBottomType.SelectedItem != null ? cbBottomType.SelectedItem.ToString() : "Under cut";
                // A bottom frame takes the place of an undercut, so any typed undercut is dropped
                // to 0 for that choice.
                if (bottomType == "Bottom Frame") undercut = 0;

                // Each combo with no selection falls back to the default shown, so the item never
                // holds null text for these fields.
                string requirement = cbRequirement.SelectedItem != null ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
                string doorType = cbDoorType.SelectedItem != null ? cbDoorType.SelectedItem.ToString() : "";
                string leafType = cbLeafType.SelectedItem != null ? cbLeafType.SelectedItem.ToString() : "Single";
                string skinType = cbSkinType.SelectedItem != null ? cbSkinType.SelectedItem.ToString() : "";
                string infill = cbCoreInfill.SelectedItem != null ? cbCoreInfill.SelectedItem.ToString() : "None";
                string handing = cbHanding.SelectedItem != null ? cbHanding.SelectedItem.ToString() : "";

                string transomType = cbTransomType.SelectedItem != null ? cbTransomType.SelectedItem.ToString() : "None";
                double transomH = 0;
                // Index 0 of the transom combo counts as no transom; only a later index makes the
                // height box count.
                bool hasTransom = cbTransomType.SelectedIndex > 0;
                if (hasTransom && txtTransomH != null) double.TryParse(txtTransomH.Text, out transomH);

                // The 200 x 300 defaults apply only while no vision panel is chosen. Once one is,
                // TryParse overwrites them, and unreadable text becomes 0.
                double visW = 200, visH = 300;
                // As with the transom, index 0 of the vision combo means no vision panel.
                bool hasVision = cbVisionType.SelectedIndex > 0;
                if (hasVision)
                {
                    if (txtVisW != null) double.TryParse(txtVisW.Text, out visW);
                    if (txtVisH != null) double.TryParse(txtVisH.Text, out visH);
                }

                string matType = cbMaterialType.SelectedItem != null ? cbMaterialType.SelectedItem.ToString() : "";
                string matGrade = cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : "";

                // Displayed calculated cost
                double cost = ParsePrice(lblTotalCost != null ? lblTotalCost.Text : "₹0.00");
                // Cost, transport and installation come from the displayed price labels, not from
                // a fresh calculation, so they match what the user sees.
                double transport = ParsePrice(lblTransportationCost != null ? lblTransportationCost.Text : "₹0.00");
                double installation = ParsePrice(lblInstallationCost != null ? lblInstallationCost.Text : "₹0.00");

                // Collect Hardware (Schedule of Ironmongery)
                List<string> hardwareList = new List<string>();
                List<int> hardwareQtys = new List<int>();

                // Each Grid in panelHardwareRows is one ironmongery row. The columns are fixed: 3
                // holds the marking combo, 4 the model combo, 5 the quantity box.
                if (panelHardwareRows != null)
                {
                    foreach (var child in panelHardwareRows.Children)
                    {
                        if (child is Grid grid)
                        {
                            string marking = "";
                            string modelName = "";
                            string qtyStr = "1";
                            // The row's controls are found by grid column rather than by name, so
                            // moving a control to another column changes what is read.
                            foreach (var gridChild in grid.Children)
                            {
                                if (gridChild is ComboBox cb)
                                {
                                    int col = Grid.GetColumn(cb);
                                    if (col == 3 && cb.SelectedItem != null) marking = cb.SelectedItem.ToString();
                                    if (col == 4 && cb.SelectedItem != null) modelName = GetSelectedModelName(cb.SelectedItem);
                                }
                                else if (gridChild is TextBox tb)
                                {
                                    int col = Grid.GetColumn(tb);
                                    if (col == 5) qtyStr = tb.Text;
                                }
                            }
                            // Rows with no model chosen are skipped, so hardwareList and
                            // hardwareQtys stay the same length and line up index for index.
                            if (!string.IsNullOrEmpty(modelName))
                            {
                                // The display string keeps the quantity text exactly as typed,
                                // even when it is not a number.
                                hardwareList.Add($"{marking} - {modelName} (Qty: {qtyStr})");
                                int q = 1;
                                // An unreadable quantity makes TryParse set q to 0, so the
                                // starting value of 1 does not survive it.
                                int.TryParse(qtyStr, out q);
                                hardwareQtys.Add(q);
                            }
                        }
                    }
                }

                int qty = 1;
                // The item quantity is forced to at least 1. Text that fails to parse becomes 0
                // and then 1.
                if (txtQnty != null) int.TryParse(txtQnty.Text, out qty);
                if (qty < 1) qty = 1;

                double vgThk = 6.0;
                // Glass thickness comes from the combo's selected text. 6.0 holds only while
                // nothing is selected, and a selection that fails to parse gives 0.
                if (txtVisionGlassThk != null && txtVisionGlassThk.SelectedItem != null) double.TryParse(txtVisionGlassThk.SelectedItem.ToString(), out vgThk);

                // The item number is one more than the current count, so numbers follow list
                // order. Selling price is the displayed cost less transport and installation, and
                // total is that times quantity. Example: cost 10000, transport 500, installation
                // 1000 and qty 2 give selling 8500 and total 17000.
                QuoteItem newItem = new QuoteItem
                {
                    ItemNo = (quoteItems.Count + 1).ToString(),
                    Qnty = qty,
                    Description = "",
                    SellingPrice = cost - transport - installation,
                    Transportation = transport,
                    Installation = installation,
                    TotalPrice = (cost - transport - installation) * qty,
                    
                    Requirement = requirement,
                    Width = width,
                    Height = height,
                    SoWidth = so_w,
                    SoHeight = so_h,
                    WidthClearance = wClr,
                    HeightClearance = hClr,
                    Jamb = jamb,
                    Undercut = undercut,
                    DoorType = doorType,
                    LeafType = leafType,
                    SkinType = skinType,
                    Handing = handing,
                    CoreInfill = infill,
                    MatType = matType,
                    MatGrade = matGrade,

                    HasTransom = hasTransom,
                    TransomType = transomType,
                    TransomH = transomH,
                    HasVision = hasVision,
                    VisionType = cbVisionGlassType != null && cbVisionGlassType.SelectedItem != null ? cbVisionGlassType.SelectedItem.ToString() : "None",
                    VisionPanelType = cbVisionType != null && cbVisionType.SelectedItem != null ? cbVisionType.SelectedItem.ToString() : "None",
                    VisionGlassThk = vgThk,
                    BottomType = bottomType,
                    LeafMatThickness = GetThicknessOnly(cbLeafMat != null ? cbLeafMat.SelectedItem : null),
                    FrameMatThickness = GetThicknessOnly(cbFrameMat != null ? cbFrameMat.SelectedItem : null),
                    VisW = visW,
                    VisH = visH,
                    HardwareList = hardwareList,
                    HardwareQtys = hardwareQtys
                };

                // The vision model name is stored whenever one is chosen. The Id is added only
                // when a case-insensitive name match exists in designLogic.VisionPanelModels.
                if (hasVision && cbVisionModel != null && cbVisionModel.SelectedItem != null)
                {
                    string visionModelName = cbVisionModel.SelectedItem.ToString();
                    newItem.SelectedVisionModelName = visionModelName;
                    if (designLogic != null && designLogic.VisionPanelModels != null)
                    {
                        var visionModel = designLogic.VisionPanelModels.Find(m => string.Equals(m.ModelName, visionModelName, StringComparison.OrdinalIgnoreCase));
                        if (visionModel != null) newItem.SelectedVisionModelId = visionModel.Id;
                    }
                }

                // The description is built last because it reads the fields filled in above as
                // well as the current print checkboxes.
                newItem.Description = BuildQuotationDescription(newItem);

                quoteItems.Add(newItem);
                // Nav badges are refreshed after the add so they show the new quote count.
                UpdateNavBadges();
                MessageBox.Show("Door specification added to Quotations page successfully!", "Added to Quote", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding to quote: " + ex.Message);
            }
        }

        /// <summary>
        /// Reduces a material selection to its thickness text. A KeyValuePair of string and
        /// MaterialRow gives its key, any other object its ToString. Null or empty gives an empty
        /// string.
        /// </summary>
        private string GetThicknessOnly(object selectedItem)
        {
            if (selectedItem == null) return "";
            string val = "";
            if (selectedItem is KeyValuePair<string, MaterialRow> kvp)
            {
                val = kvp.Key;
            }
            else
            {
                val = selectedItem.ToString();
            }

            if (string.IsNullOrEmpty(val)) return "";
            // Takes the first number followed by "mm", with optional decimals and spaces, in any
            // case. "18 MM Plywood" gives "18mm", since the match is lower-cased and its spaces
            // removed.
            var match = System.Text.RegularExpressions.Regex.Match(val, @"\d+(\.\d+)?\s*mm", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // Because the result is already in the "18mm" form, running it through again
                // returns it unchanged. BuildQuotationDescription relies on this when it calls
                // this method on stored thicknesses.
                return match.Value.ToLower().Replace(" ", "");
            }
            // Return original trimmed text if no match
            return val.Trim();
        }

        /// <summary>
        /// Builds the plain-text description: a heading, an optional size part, then the chosen
        /// details in brackets. Example: Single, Door Complete Set, 950x2050 leaf from a 1000x2100
        /// opening, Type and Core ticked gives "Single Door, Door Complete Set - 950x2050mm (S/O:
        /// 1000x2100mm) (Type: ..., Core: ...)".
        /// </summary>
        private string BuildQuotationDescription(QuoteItem item)
        {
            // Prefix: Acoustic or Fire Rated
            string prefixStr = "";
            // The prefix depends only on the infill and ignores the print checkboxes. Both
            // spellings of polyurethane are matched, case-insensitively.
            if (!string.IsNullOrEmpty(item.CoreInfill))
            {
                if (item.CoreInfill.Equals("Honeycomb", StringComparison.OrdinalIgnoreCase) || 
                    item.CoreInfill.Equals("polyurethane", StringComparison.OrdinalIgnoreCase) ||
                    item.CoreInfill.Equals("polyurathene", StringComparison.OrdinalIgnoreCase))
                {
                    prefixStr = "Fire Rated ";
                }
                else if (item.CoreInfill.Equals("Rockwool", StringComparison.OrdinalIgnoreCase))
                {
                    prefixStr = "Acoustic ";
                }
            }

            // Type: [Leaf Type] Door
            string leafTypeStr = (chkPrintLeafType != null && chkPrintLeafType.IsChecked == true && !string.IsNullOrEmpty(item.LeafType) && !item.LeafType.Equals("None", StringComparison.OrdinalIgnoreCase)) ? item.LeafType + " " : "";

            // Requirement: , [Requirement]
            string reqStr = (chkPrintReq != null && chkPrintReq.IsChecked == true && !string.IsNullOrEmpty(item.Requirement) && !item.Requirement.Equals("None", StringComparison.OrdinalIgnoreCase)) ? ", " + item.Requirement : "";

            // Trim removes the trailing space left when a prefix or leaf type is present.
            string fullType = $"{prefixStr}{leafTypeStr}Door{reqStr}".Trim();
            // Spacing around commas is made exactly ", " and runs of whitespace are collapsed, so
            // the text splits cleanly later.
            fullType = System.Text.RegularExpressions.Regex.Replace(fullType, @"\s*,\s*", ", ");
            fullType = System.Text.RegularExpressions.Regex.Replace(fullType, @"\s+", " ");

            // Size: - width x height
            string sizeStr = "";
            // The size part is printed only when Door Size is ticked. Width and Height are leaf
            // sizes rounded to whole millimetres.
            if (chkPrintDoorSize != null && chkPrintDoorSize.IsChecked == true)
            {
                sizeStr = " - " + item.Width.ToString("F0") + "x" + item.Height.ToString("F0") + "mm";
                // The structural-opening note appears only when a clearance was applied. It
                // prefers the stored opening and rebuilds it from leaf plus clearance only when
                // that opening is 0.
                if (item.WidthClearance > 0 || item.HeightClearance > 0)
                {
                    double frameWidth = item.SoWidth > 0 ? item.SoWidth : item.Width + item.WidthClearance;
                    double frameHeight = item.SoHeight > 0 ? item.SoHeight : item.Height + item.HeightClearance;
                    sizeStr += $" (S/O: {frameWidth:F0}x{frameHeight:F0}mm)";
                }
                if (item.Jamb > 0)
                {
                    sizeStr += " (Jamb: " + item.Jamb.ToString("F0") + "mm)";
                }
            }

            string mainDescPart = fullType + sizeStr;

            // The details are added in a fixed order. Each label must match an entry in
            // FormatDescriptionToHtml's detailHeaders for the HTML to split out the details.
            List<string> qItemDetails = new List<string>();
            // A detail is printed only when its checkbox is ticked and the value is neither empty
            // nor "None" (any case).
            if (chkPrintDoorType != null && chkPrintDoorType.IsChecked == true && !string.IsNullOrEmpty(item.DoorType) && !item.DoorType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Type: " + item.DoorType);
            if (chkPrintBottomType != null && chkPrintBottomType.IsChecked == true && !string.IsNullOrEmpty(item.BottomType) && !item.BottomType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Bottom: " + item.BottomType);
            if (chkPrintSkinType != null && chkPrintSkinType.IsChecked == true && !string.IsNullOrEmpty(item.SkinType) && !item.SkinType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Skin: " + item.SkinType);
            if (chkPrintCoreInfill != null && chkPrintCoreInfill.IsChecked == true && !string.IsNullOrEmpty(item.CoreInfill) && !item.CoreInfill.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Core: " + item.CoreInfill);
            if (chkPrintHanding != null && chkPrintHanding.IsChecked == true && !string.IsNullOrEmpty(item.Handing) && !item.Handing.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Swing: " + item.Handing);
            // The transom entry holds its own "(H: ...)" bracket. The HTML formatter tracks
            // bracket depth so the comma split does not break it.
            if (chkPrintTransomType != null && chkPrintTransomType.IsChecked == true && item.HasTransom && !string.IsNullOrEmpty(item.TransomType) && !item.TransomType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Transom: " + item.TransomType + " (H: " + item.TransomH.ToString("F0") + "mm)");
            if (chkPrintVisionType != null && chkPrintVisionType.IsChecked == true && item.HasVision && !string.IsNullOrEmpty(item.VisionType) && !item.VisionType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Vision Glass: " + item.VisionType);
            if (chkPrintVisionPanelType != null && chkPrintVisionPanelType.IsChecked == true && item.HasVision && !string.IsNullOrEmpty(item.VisionPanelType) && !item.VisionPanelType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Vision Panel: " + item.VisionPanelType);
            // Vision size and glass thickness need only HasVision, with no "None" check, so the
            // defaults or 0 appear when nothing useful was typed.
            if (chkPrintVisionSize != null && chkPrintVisionSize.IsChecked == true && item.HasVision) qItemDetails.Add("Vision Size: " + item.VisW.ToString("F0") + "x" + item.VisH.ToString("F0") + "mm");
            if (chkPrintGlassThk != null && chkPrintGlassThk.IsChecked == true && item.HasVision) qItemDetails.Add("Glass Thk: " + item.VisionGlassThk.ToString("F1") + "mm");
            if (chkPrintMatType != null && chkPrintMatType.IsChecked == true && !string.IsNullOrEmpty(item.MatType) && !item.MatType.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Mat Type: " + item.MatType);
            if (chkPrintMatGrade != null && chkPrintMatGrade.IsChecked == true && !string.IsNullOrEmpty(item.MatGrade) && !item.MatGrade.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Mat Grade: " + item.MatGrade);
            // The stored thicknesses are reduced again to the "18mm" form. Values that are already
            // reduced come back unchanged.
            if (chkPrintLeafThk != null && chkPrintLeafThk.IsChecked == true && !string.IsNullOrEmpty(item.LeafMatThickness) && !item.LeafMatThickness.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Leaf Thk: " + GetThicknessOnly(item.LeafMatThickness));
            if (chkPrintFrameThk != null && chkPrintFrameThk.IsChecked == true && !string.IsNullOrEmpty(item.FrameMatThickness) && !item.FrameMatThickness.Equals("None", StringComparison.OrdinalIgnoreCase)) qItemDetails.Add("Frame Thk: " + GetThicknessOnly(item.FrameMatThickness));

            // With nothing ticked, no empty bracket is added and the heading plus size is returned
            // alone.
            if (qItemDetails.Count > 0)
            {
                return $"{mainDescPart} ({string.Join(", ", qItemDetails)})";
            }
            return mainDescPart;
        }

        /// <summary>
        /// Turns a description from BuildQuotationDescription into HTML: the heading in bold and
        /// the detail bracket in a grey span with each label bolded. Every piece of text is
        /// HTML-encoded.
        /// </summary>
        private string FormatDescriptionToHtml(string description)
        {
            if (string.IsNullOrEmpty(description)) return "";

            // Each header is " (" plus a detail label, so a match finds where the detail bracket
            // starts. The "(S/O:" and "(Jamb:" brackets are not listed and stay in the heading.
            string[] detailHeaders = new string[] {
                " (Type: ", " (Bottom: ", " (Skin: ", " (Core: ", " (Swing: ",
                " (Transom: ", " (Vision Glass: ", " (Vision Panel: ", " (Vision Size: ",
                " (Glass Thk: ", " (Mat Type: ", " (Mat Grade: ", " (Leaf Thk: ", " (Frame Thk: "
            };

            int firstBracket = -1;
            // The earliest header found marks the split. Any detail can be first, since each one
            // depends on its checkbox.
            foreach (string header in detailHeaders)
            {
                int idx = description.IndexOf(header);
                if (idx >= 0)
                {
                    if (firstBracket == -1 || idx < firstBracket)
                    {
                        firstBracket = idx;
                    }
                }
            }

            // With no known detail bracket, or no closing bracket at the end, the whole text is
            // returned bold as one piece.
            if (firstBracket < 0 || !description.EndsWith(")"))
            {
                return "<strong>" + HtmlEncode(description) + "</strong>";
            }

            string mainPart = description.Substring(0, firstBracket);
            // Leaves out the two characters " (" at the start and the closing ")" at the end.
            // Example: "Door (Type: Flush)" splits at 4, so insidePart is "Type: Flush".
            string insidePart = description.Substring(firstBracket + 2, description.Length - firstBracket - 3);

            System.Text.StringBuilder html = new System.Text.StringBuilder();
            html.Append("<strong>" + HtmlEncode(mainPart) + "</strong> <span style='font-weight:normal; color:#444;'>(");

            List<string> items = new List<string>();
            int parenDepth = 0;
            int startIndex = 0;
            // Splits on ", " only at bracket depth 0, so "Transom: Fixed (H: 300mm)" stays one
            // item. The i++ skips the space after the comma.
            for (int i = 0; i < insidePart.Length; i++)
            {
                char c = insidePart[i];
                if (c == '(') parenDepth++;
                else if (c == ')') parenDepth--;
                else if (c == ',' && parenDepth == 0 && i < insidePart.Length - 1 && insidePart[i + 1] == ' ')
                {
                    items.Add(insidePart.Substring(startIndex, i - startIndex));
                    startIndex = i + 2;
                    i++;
                }
            }
            // Adds the last item, which is not followed by a comma.
            if (startIndex < insidePart.Length)
            {
                items.Add(insidePart.Substring(startIndex));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) html.Append(", ");
                string item = items[i].Trim();
                // Only a ": " after the first character counts as a label. Items without one are
                // encoded as plain text.
                int colonIdx = item.IndexOf(": ");
                if (colonIdx > 0)
                {
                    string prop = item.Substring(0, colonIdx);
                    string val = item.Substring(colonIdx + 2);
                    html.Append("<strong>" + HtmlEncode(prop) + ":</strong> " + HtmlEncode(val));
                }
                else
                {
                    html.Append(HtmlEncode(item));
                }
            }

            html.Append(")</span>");
            return html.ToString();
        }

        /// <summary>
        /// Rebuilds every quote line's description from its stored fields with the current checkbox
        /// states, so changing print options updates lines that are already in the quote.
        /// </summary>
        private void UpdateQuoteItemsDescriptions()
        {
            if (quoteItems == null) return;
            foreach (var item in quoteItems)
            {
                item.Description = BuildQuotationDescription(item);
            }

            if (gridQuoteItems != null)
            {
                // The grid's rows are refreshed so the rewritten descriptions show up.
                gridQuoteItems.Items.Refresh();
            }
        }

        /// <summary>
        /// Writes the company profile to company_profile.json in dbFolder as indented JSON,
        /// replacing any earlier file. A null profile writes nothing, and write errors are
        /// swallowed, so a failure gives no message.
        /// </summary>
        private void SaveCompanyProfileSettings()
        {
            if (companyProfile == null) return;
            try
            {
                string profilePath = Path.Combine(dbFolder, "company_profile.json");
                File.WriteAllText(profilePath, JsonConvert.SerializeObject(companyProfile, Formatting.Indented));
            }
            catch { }
        }

        /// <summary>
        /// Returns Desktop\DoorCad\client\genType and creates any missing folders on that path. An
        /// empty client name becomes "Unknown Client", and invalid file-name characters in the name
        /// become underscores.
        /// </summary>
        private string GetOutputFolder(string clientName, string genType)
        {
            string safeClientName = string.IsNullOrEmpty(clientName) ? "Unknown Client" : clientName.Trim();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                safeClientName = safeClientName.Replace(c, '_');
            }
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string rootFolder = Path.Combine(docs, "DoorCad");
            string clientFolder = Path.Combine(rootFolder, safeClientName);
            string fullPath = Path.Combine(clientFolder, genType);
            // Directory.CreateDirectory also creates the DoorCad and client folders when they are
            // missing.
            if (!Directory.Exists(fullPath)) Directory.CreateDirectory(fullPath);
            return fullPath;
        }

        /// <summary>
        /// Replaces each invalid file-name character with an underscore. Null or empty input gives
        /// "Unknown".
        /// </summary>
        private string SanitizeFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return "Unknown";
            string sanitized = fileName;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                sanitized = sanitized.Replace(c, '_');
            }
            return sanitized;
        }

        /// <summary>
        /// Looks for a Chromium browser for headless printing. The fixed install paths come first,
        /// Edge before Chrome, then the App Paths registry entries, machine-wide before per-user.
        /// </summary>
        private static string FindBrowserExecutablePath()
        {
            string[] knownPaths = {
                @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe",
                @"C:\Program Files\Microsoft\Edge\Application\msedge.exe",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Edge\Application\msedge.exe"),
                @"C:\Program Files\Google\Chrome\Application\chrome.exe",
                @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\Application\chrome.exe")
            };

            foreach (string p in knownPaths)
            {
                // The first path that exists on disk is used, so an installed Edge is chosen over
                // Chrome.
                if (!string.IsNullOrEmpty(p) && File.Exists(p))
                    return p;
            }

            string[] regKeys = {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe"
            };

            foreach (string regKey in regKeys)
            {
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey))
                    {
                        if (key != null)
                        {
                            // GetValue(null) reads the key's default value, which holds the full
                            // path to the executable.
                            string regPath = key.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(regPath) && File.Exists(regPath))
                                return regPath;
                        }
                    }

                    using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey))
                    {
                        if (key != null)
                        {
                            string regPath = key.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(regPath) && File.Exists(regPath))
                                return regPath;
                        }
                    }
                }
                catch { }
            }

            // With nothing found, the bare file name is left for process start to resolve from the
            // search path.
            return "msedge.exe";
        }

        /// <summary>
        /// Prints an HTML file to PDF with a headless browser and returns whether the PDF file
        /// exists afterwards. A trace is built in memory and written to a debug log in the finally
        /// block, so every call replaces the previous log.
        /// </summary>
        private static bool ConvertHtmlToPdf(string htmlPath, string pdfPath)
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDoorManagement", "PdfGeneration_Debug.log");
            StringBuilder log = new StringBuilder();
            log.AppendLine("=== PDF Generation Start ===");
            log.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            log.AppendLine("HTML Path: " + htmlPath);
            log.AppendLine("PDF Path: " + pdfPath);

            try {
                // The browser does not create missing folders for --print-to-pdf, so the target
                // folder is made first.
                string targetDir = Path.GetDirectoryName(pdfPath);
                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir)) {
                    Directory.CreateDirectory(targetDir);
                    log.AppendLine("Created Target Directory: " + targetDir);
                }

                string exe = FindBrowserExecutablePath();
                log.AppendLine("Browser Executable: " + exe);

                string htmlUrl = htmlPath;
                if (!htmlUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                    htmlUrl = new Uri(htmlPath).AbsoluteUri;
                }
                log.AppendLine("HTML URI: " + htmlUrl);

                // The old headless mode is tried first, then the new one. The loop stops at the
                // first mode that leaves a PDF on disk.
                string[] modes = { "--headless", "--headless=new" };
                foreach (var mode in modes)
                {
                    // Output is redirected so it can go into the log. The PDF path and URL are
                    // quoted because they may contain spaces.
                    var psi = new ProcessStartInfo
                    {
                        FileName = exe,
                        Arguments = $"{mode} --disable-gpu --no-sandbox --no-pdf-header-footer --print-to-pdf=\"{pdfPath}\" \"{htmlUrl}\"",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    };
                    
                    using (var p = Process.Start(psi))
                    {
                        // Both streams are read in the background while the 60-second wait runs, so
                        // neither pipe can fill up and block the browser. A browser still running
                        // after the wait is stopped.
                        var stdoutTask = p.StandardOutput.ReadToEndAsync();
                        var stderrTask = p.StandardError.ReadToEndAsync();
                        bool exited = p.WaitForExit(60000);
                        if (!exited) { try { p.Kill(); } catch { } }
                        else { stdoutTask.Wait(60000); stderrTask.Wait(60000); }
                        var stdout = stdoutTask.IsCompleted ? stdoutTask.Result : "";
                        var stderr = stderrTask.IsCompleted ? stderrTask.Result : "";
                        
                        log.AppendLine($"Mode {mode} Finished: {exited}");
                        log.AppendLine("Exit Code: " + (exited ? p.ExitCode.ToString() : "Timed Out"));
                        log.AppendLine("Stdout: " + stdout);
                        log.AppendLine("Stderr: " + stderr);
                    }
                    
                    // Success is judged by the PDF file being present, not by the browser's exit
                    // code.
                    if (File.Exists(pdfPath)) {
                        log.AppendLine("PDF Exists: True (Mode: " + mode + ")");
                        return true;
                    }
                }

                bool exists = File.Exists(pdfPath);
                log.AppendLine("PDF Exists: " + exists);
                return exists;
            } catch (Exception ex) {
                log.AppendLine("Exception: " + ex.ToString());
                return false;
            } finally {
                // Writing the log is best-effort, so a failed log write never changes the result.
                try { File.WriteAllText(logPath, log.ToString()); } catch { }
            }
        }
    }
}
