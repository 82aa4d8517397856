/*
 * Builds a flat sheet-metal development drawing in DXF from the size, leaf, requirement and
 * transom inputs on this window, and exports it next to the quotation and shop drawing.
 * ExportDevelopmentDrawing reads the controls, derives the leaf or frame sizes, and writes each
 * outline and bend as a separate line entity into an in-memory DXF text. It then saves the file in
 * a per-client folder, reports the sizes and highlights the file in Explorer. ExportFiles runs the
 * three exports in a fixed order. The static helpers escape text for HTML and pick CSS and an
 * accent colour per quotation template id; any unknown id falls back to the default template.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : System.Windows.Window
    {
        // ========================================================
        // INTEGRATED DEVELOPMENT DRAWING SYSTEM
        // ========================================================

        private void ExportDevelopmentDrawing()
        {
            // Every step, including the file write and opening Explorer, sits inside this block,
            // so any exception ends the export with an error box. Because the DXF text is only
            // written at the end, a failure during the build leaves no partial file.
            try
            {
                // double.TryParse sets the value to 0 when the text is not a number, and the
                // method carries on with that 0 instead of stopping.
                double netW = 0, netH = 0;
                double.TryParse(txtWidth.Text, out netW);
                double.TryParse(txtHeight.Text, out netH);

                // The clearances come from the two getters; the method only subtracts them and
                // does not check their sign.
                double widthClearance = GetWidthClearance();
                double heightClearance = GetHeightClearance();
                // A clearance is deducted only when the result stays at least 100 mm. For example,
                // width 900 with clearance 10 gives 890, while width 105 with clearance 10 would
                // give 95, so the raw 105 is kept. Height follows the same rule.
                double activeLeafW = (netW - widthClearance >= 100.0) ? (netW - widthClearance) : netW;
                double activeLeafH = (netH - heightClearance >= 100.0) ? (netH - heightClearance) : netH;

                // When the combo box is missing or has no selection, the door is treated as
                // "Single". Any other selected text is drawn as a double leaf.
                string doorNature = cbLeafType != null && cbLeafType.SelectedItem != null ? cbLeafType.SelectedItem.ToString() : "Single";

                // AUTO SET FOLDER + FILENAME PER CLIENT & DATE
                string clientField = txtDevClientName != null ? txtDevClientName.Text : "Test Client Corp";
                // The client name and the "Dev drawing" label are passed to the folder helper, and
                // the file is saved in the folder it returns.
                string outputDir = GetOutputFolder((clientField), "Dev drawing");

                // File naming pattern: <Dev No>_<Project>_<Date>.dxf
                string safeDevNo = SanitizeFileName(txtDevNo != null ? txtDevNo.Text : "DEV-1001");
                // Each file-name part goes through SanitizeFileName before it is joined, so the
                // typed text is never used in the name directly.
                string safeProjName = SanitizeFileName(txtDevProjectName != null ? txtDevProjectName.Text : "PROJ-1001");
                // An empty date field falls back to today's date in "dd MMM yyyy" form. That text
                // is then sanitised like the other parts.
                string safeDate = (txtDevDate != null && !string.IsNullOrEmpty(txtDevDate.Text)) ? txtDevDate.Text : DateTime.Now.ToString("dd MMM yyyy");
                string safeSessionDate = SanitizeFileName(safeDate);
                
                // With the fallback values the name has the form DEV-1001_PROJ-1001_<date>.dxf. A
                // second export with the same number, project and date writes to the same path.
                string dxfFileName = string.Format("{0}_{1}_{2}.dxf", safeDevNo, safeProjName, safeSessionDate);
                // File.WriteAllText later replaces any existing file at this path without asking.
                string dxfPath = System.IO.Path.Combine(outputDir, dxfFileName);


                // Only an exact, case-sensitive match with "Frame only" switches to frame strips.
                // Every other requirement draws the leaf sheets.
                string requirement = cbRequirement != null && cbRequirement.SelectedItem != null ? cbRequirement.SelectedItem.ToString() : "Door Complete Set";
                // The leaf width deducts 110 mm for one leaf, or 115 mm split over two leaves. For
                // example, 890 gives 780 for a single leaf, and (890 − 115) / 2 = 387.5 for each
                // of two leaves.
                bool frameOnly = (requirement == "Frame only");
                // Width of each leaf after the frame allowance
                double leafW = (doorNature == "Single") ? activeLeafW - 110.0 : (activeLeafW - 115.0) / 2.0;

                // Transom info
                bool hasTransom = (cbTransomType != null && cbTransomType.SelectedIndex > 0);
                // The transom height stays 0 unless a transom type past the first item is chosen
                // and its text parses.
                double transomHeight = 0;
                if (hasTransom && txtTransomH != null)
                {
                    // When the text does not parse, TryParse sets the height to 0, so the full
                    // height is used as the opening.
                    double.TryParse(txtTransomH.Text, out transomHeight);
                }
                // The transom is taken off the height first, then the leaf is 65 mm shorter than
                // the opening. For example, 2100 with a 300 transom gives an opening of 1800 and a
                // leaf of 1735.
                double openingH = hasTransom ? (activeLeafH - transomHeight) : activeLeafH;
                double leafH = openingH - 65.0;

                // Flat leaf sheet size: leaf size plus 80 mm of returns, less 3.6 mm bend allowance
                double flatW = leafW + 80.0 - 3.6;
                // Both flat sizes add 80 − 3.6 = 76.4 mm to the leaf. For example, a 780 × 1735
                // leaf becomes an 856.4 × 1811.4 sheet.
                double flatH = leafH + 80.0 - 3.6;

                // Stop before any DXF is written when the entered sizes give no usable part.
                bool sizesValid = frameOnly ? (activeLeafW > 0 && activeLeafH > 0) : (leafW > 0 && leafH > 0);
                if (!sizesValid)
                {
                    MessageBox.Show("Please enter a valid numeric width and height large enough for the selected door.", "Development Drawing", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The whole DXF is built as text in memory and written with a single call after
                // ENDSEC/EOF is appended.
                System.Text.StringBuilder dxf = new System.Text.StringBuilder();
                // DXF Header
                dxf.AppendLine("0\nSECTION\n2\nHEADER");
                // DXF is a sequence of group-code/value line pairs. This pair sets the $ACADVER
                // header variable, which declares the drawing version readers should expect.
                dxf.AppendLine("9\n$ACADVER\n1\nAC1009");
                dxf.AppendLine("0\nENDSEC");
                // The ENTITIES section opened here stays open until the closing append near the
                // end. Every WriteDxfLine call must fall between the two.
                dxf.AppendLine("0\nSECTION\n2\nENTITIES");

                // The frame branch draws three strips in a row with 50 mm gaps. The leaf branch
                // draws one sheet, or two for a double door.
                if (frameOnly)
                {
                    // FRAME ONLY: two jambs and the header as 229 mm wide flat strips, side by side
                    double stripW = 229.0;
                    // Jambs use the full active height. The transom deduction applies only to the
                    // leaf branch, so frame strips ignore it.
                    double jambH = activeLeafH;

                    // 1. First jamb
                    WriteDxfLine(dxf, "CNC_OUTLINE", 0, 0, stripW, 0);
                    // Each rectangle is drawn as four separate LINE entities in the order bottom,
                    // right, top, left on the CNC_OUTLINE layer, rather than as one closed
                    // polyline.
                    WriteDxfLine(dxf, "CNC_OUTLINE", stripW, 0, stripW, jambH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", stripW, jambH, 0, jambH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", 0, jambH, 0, 0);

                    // The four bend lines run the full strip length at x = 15, 71, 171 and 220.
                    // This splits the 229 mm width into flanges of 15, 56, 100, 49 and 9 mm.
                    WriteDxfLine(dxf, "CNC_BEND", 15.0, 0, 15.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", 71.0, 0, 71.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", 171.0, 0, 171.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", 220.0, 0, 220.0, jambH);

                    // 2. Second jamb, 50 mm to the right
                    double secondX = stripW + 50.0;

                    // The second jamb starts at 229 + 50 = 279 mm and repeats the first jamb's
                    // outline and bend offsets exactly.
                    WriteDxfLine(dxf, "CNC_OUTLINE", secondX, 0, secondX + stripW, 0);
                    WriteDxfLine(dxf, "CNC_OUTLINE", secondX + stripW, 0, secondX + stripW, jambH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", secondX + stripW, jambH, secondX, jambH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", secondX, jambH, secondX, 0);

                    // These bend offsets must stay in step with the first jamb and the header,
                    // because all three strips share one profile.
                    WriteDxfLine(dxf, "CNC_BEND", secondX + 15.0, 0, secondX + 15.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", secondX + 71.0, 0, secondX + 71.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", secondX + 171.0, 0, secondX + 171.0, jambH);
                    WriteDxfLine(dxf, "CNC_BEND", secondX + 220.0, 0, secondX + 220.0, jambH);

                    // 3. Header, 50 mm to the right of the second jamb
                    double headerX = secondX + stripW + 50.0;
                    // The header is also laid out as a vertical strip, with its length equal to
                    // the active width. For example, width 890 gives a rectangle from x 558 to 787
                    // and y 0 to 890, since headerX = 279 + 229 + 50.
                    double headerL = activeLeafW;

                    WriteDxfLine(dxf, "CNC_OUTLINE", headerX, 0, headerX + stripW, 0);
                    WriteDxfLine(dxf, "CNC_OUTLINE", headerX + stripW, 0, headerX + stripW, headerL);
                    WriteDxfLine(dxf, "CNC_OUTLINE", headerX + stripW, headerL, headerX, headerL);
                    WriteDxfLine(dxf, "CNC_OUTLINE", headerX, headerL, headerX, 0);

                    // The header uses the same four bend offsets as the jambs, so all three parts
                    // fold to the same section.
                    WriteDxfLine(dxf, "CNC_BEND", headerX + 15.0, 0, headerX + 15.0, headerL);
                    WriteDxfLine(dxf, "CNC_BEND", headerX + 71.0, 0, headerX + 71.0, headerL);
                    WriteDxfLine(dxf, "CNC_BEND", headerX + 171.0, 0, headerX + 171.0, headerL);
                    WriteDxfLine(dxf, "CNC_BEND", headerX + 220.0, 0, headerX + 220.0, headerL);
                }
                else
                {
                    // 1. Draw the Flat Door Leaf Sheet outer boundary
                    WriteDxfLine(dxf, "CNC_OUTLINE", 0, 0, flatW, 0);
                    // The sheet's lower-left corner is at the origin, and the second leaf, when
                    // drawn, is placed to the right of it.
                    WriteDxfLine(dxf, "CNC_OUTLINE", flatW, 0, flatW, flatH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", flatW, flatH, 0, flatH);
                    WriteDxfLine(dxf, "CNC_OUTLINE", 0, flatH, 0, 0);

                    // 2. Bend lines 38.2 mm in from each edge
                    WriteDxfLine(dxf, "CNC_BEND", 38.2, 0, 38.2, flatH);
                    // Two vertical and two horizontal bends cross 38.2 mm in from each edge,
                    // leaving 38.2 mm corner squares. Because 2 × 38.2 = 76.4, the centre panel
                    // equals the leaf size. For example, 856.4 − 76.4 = 780.
                    WriteDxfLine(dxf, "CNC_BEND", flatW - 38.2, 0, flatW - 38.2, flatH);
                    WriteDxfLine(dxf, "CNC_BEND", 0, 38.2, flatW, 38.2);
                    WriteDxfLine(dxf, "CNC_BEND", 0, flatH - 38.2, flatW, flatH - 38.2);

                    // 3. Double Leaf Second Sheet (if DOUBLE)
                    if (doorNature != "Single")
                    {
                        // The second sheet is a copy of the first shifted by its width plus a 50
                        // mm gap. Both leaves share one width because leafW is already half of the
                        // double-leaf width.
                        double offsetX = flatW + 50.0;

                        WriteDxfLine(dxf, "CNC_OUTLINE", offsetX, 0, offsetX + flatW, 0);
                        WriteDxfLine(dxf, "CNC_OUTLINE", offsetX + flatW, 0, offsetX + flatW, flatH);
                        WriteDxfLine(dxf, "CNC_OUTLINE", offsetX + flatW, flatH, offsetX, flatH);
                        WriteDxfLine(dxf, "CNC_OUTLINE", offsetX, flatH, offsetX, 0);

                        // Every bend coordinate here is the first sheet's coordinate plus offsetX,
                        // so any change to the 38.2 mm inset has to be made in both blocks.
                        WriteDxfLine(dxf, "CNC_BEND", offsetX + 38.2, 0, offsetX + 38.2, flatH);
                        WriteDxfLine(dxf, "CNC_BEND", offsetX + flatW - 38.2, 0, offsetX + flatW - 38.2, flatH);
                        WriteDxfLine(dxf, "CNC_BEND", offsetX, 38.2, offsetX + flatW, 38.2);
                        WriteDxfLine(dxf, "CNC_BEND", offsetX, flatH - 38.2, offsetX + flatW, flatH - 38.2);
                    }
                }

                // This closes the ENTITIES section and writes the EOF marker that ends the DXF
                // file.
                dxf.AppendLine("0\nENDSEC\n0\nEOF");
                // The file is written only after every entity has been appended.
                System.IO.File.WriteAllText(dxfPath, dxf.ToString());

                string successMsg;
                if (frameOnly)
                {
                    // For frames the message reports jamb and header lengths, which are the active
                    // height and width. For leaves it reports the flat sheet size instead.
                    successMsg = string.Format("Development Drawing (DXF) exported!\nFrame Parts: Jambs {0:F1}mm, Header {1:F1}mm\nFile: {2}", activeLeafH, activeLeafW, dxfPath);
                }
                else
                {
                    successMsg = string.Format("Development Drawing (DXF) exported!\nLeaf Flat Size: {0:F1} × {1:F1} mm\nFile: {2}", flatW, flatH, dxfPath);
                }
                // The modal box blocks until it is closed, and only then does Explorer open.
                MessageBox.Show(successMsg, "Development Drawing Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                // The /select switch opens the folder with the new file highlighted. The path is
                // quoted so spaces in folder or file names stay part of one argument.
                Process.Start("explorer.exe", "/select,\"" + dxfPath + "\"");
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user. No file is reported, and Explorer
                // is not opened.
                MessageBox.Show("Development Drawing export error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The three exports run one after another on the calling thread.
        /// </summary>
        private void ExportFiles()
        {
            GenerateQuotationHtml();
            ExportShopDrawing();
            // The development drawing runs last. Because it catches all of its own exceptions, it
            // never throws back into this method.
            ExportDevelopmentDrawing();
        }

        private static string HtmlEncode(string s)
        {
            // A null input becomes an empty string, so callers can insert the result into markup
            // without checking.
            if (s == null) return "";
            // The ampersand is replaced first so the entities added by the later replacements are
            // not escaped again. For example, A&B <x> becomes A&amp;B &lt;x&gt;.
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }


        public static string GetQuotationAccentColor(int templateId)
        {
            // Ids 1 to 4 have their own colour. Zero, negative and any larger id fall to the
            // default, and ids 2 and 3 return the same value.
            switch (templateId)
            {
                case 1: return "#111827"; // Minimalist Black/Gray
                case 2: return "#0f172a"; // Enhanced Grid Blueprint
                case 3: return "#0f172a"; // Executive Premium Navy
                case 4: return "#4338ca"; // Corporate Indigo Banner
                default: return "#2563eb"; // Geometric Blue
            }
        }

        public static string GetQuotationStyles(int templateId)
        {
            // Each case returns a complete CSS block for an A4 page 794 px wide and 1123 px tall.
            // Any id other than 1 to 4 gets the default block, matching the accent colour helper.
            switch (templateId)
            {
                // Template 1 uses only greys and near-black, with a grey table header. The total
                // row is marked by heavy rules above and below rather than a fill.
                case 1:
                    return @"
                    @page { margin:0; size:A4; }
                    * { margin:0; padding:0; box-sizing:border-box; }
                    body { font-family: 'Segoe UI', Arial, sans-serif; background:#f3f4f6; color:#111827; }
                    .page { width:794px; min-height:1123px; margin:0 auto; background:#fff; padding:28px 50px; box-shadow:0 2px 10px rgba(0,0,0,0.06); }
                    .header { display:flex; justify-content:space-between; align-items:flex-start; margin-bottom:14px; }
                    .header-left { display:flex; gap:16px; align-items:flex-start; }
                    .company-name { font-size:22px; font-weight:800; color:#111827; margin-bottom:4px; }
                    .company-details { font-size:11px; color:#4b5563; line-height:1.6; }
                    .quote-title { font-size:26px; font-weight:900; color:#111827; letter-spacing:4px; }
                    .minimal-info-row { display:flex; justify-content:space-between; align-items:flex-start; padding:12px 0 16px 0; border-top:2px solid #111827; margin-top:10px; font-size:11.5px; line-height:1.6; }
                    .client-title { font-weight:800; color:#111827; font-size:11px; text-transform:uppercase; letter-spacing:1px; margin-bottom:5px; }
                    .minimal-quote-meta { text-align:right; font-size:11.5px; line-height:1.7; min-width:180px; }
                    .section-title { font-size:11.5px; font-weight:800; color:#111827; text-transform:uppercase; letter-spacing:1px; margin:16px 0 8px; }
                    .spec-table { width:100%; border-collapse:collapse; font-size:11px; margin-bottom:14px; }
                    .spec-table th { background:#d1d5db; color:#111827; padding:8px 10px; text-align:left; font-weight:700; border-top:1px solid #9ca3af; border-bottom:1px solid #9ca3af; }
                    .spec-table td { padding:7px 10px; border-bottom:1px solid #e5e7eb; vertical-align:top; }
                    .spec-table .label { color:#4b5563; width:220px; font-weight:600; }
                    .price-table { width:100%; border-collapse:collapse; font-size:12px; margin-top:4px; }
                    .price-table td { padding:7px 12px; }
                    .price-table .row-label { color:#374151; }
                    .price-table .row-val { text-align:right; font-weight:600; color:#111827; }
                    .price-table .total-row td { background:#f3f4f6; color:#111827; font-size:13.5px; font-weight:900; border-top:2px solid #111827; border-bottom:2px solid #111827; }
                    .price-table .divider td { border-top:1px solid #e5e7eb; }
                    .bottom-split-row { display:flex; justify-content:space-between; align-items:flex-start; margin-top:22px; }
                    .terms-box { border:1.5px solid #9ca3af; border-radius:4px; padding:10px 14px; max-width:380px; font-size:10px; line-height:1.5; color:#374151; background:#fff; }
                    .terms-title { font-weight:800; color:#111827; font-size:10.5px; margin-bottom:4px; }
                    .sig-block { text-align:center; display:flex; flex-direction:column; align-items:center; min-width:180px; }
                    .sig-line { border-top:1px solid #111827; width:160px; margin:6px auto 0; }
                    @media print { body { background:#fff; } .page { box-shadow:none; padding:15px 35px; } }"
                    ;
                        
                // Template 2 borders every table cell and styles the client and quote details as a
                // bordered grid-info-table instead of a flex row.
                case 2:
                    return @"
                    @page { margin:0; size:A4; }
                    * { margin:0; padding:0; box-sizing:border-box; }
                    body { font-family: 'Segoe UI', Arial, sans-serif; background:#f1f5f9; color:#0f172a; }
                    .page { width:794px; min-height:1123px; margin:0 auto; background:#fff; padding:26px 46px; box-shadow:0 2px 10px rgba(0,0,0,0.06); }
                    .grid-header { display:flex; justify-content:space-between; align-items:flex-start; margin-bottom:12px; }
                    .header-left { display:flex; gap:16px; align-items:flex-start; }
                    .company-name { font-size:22px; font-weight:800; color:#0f172a; margin-bottom:4px; letter-spacing:0.5px; }
                    .company-details { font-size:11px; color:#475569; line-height:1.6; }
                    .quote-title { font-size:26px; font-weight:900; color:#0f172a; letter-spacing:4px; }
                    .grid-info-table { width:100%; border-collapse:collapse; border:1.5px solid #0f172a; margin:14px 0 14px 0; font-size:11.5px; }
                    .grid-info-table td { border:1px solid #334155; padding:6px 12px; vertical-align:top; }
                    .grid-info-head { background:#f1f5f9; font-weight:800; color:#0f172a; font-size:11px; text-transform:uppercase; letter-spacing:1px; }
                    .grid-info-meta { text-align:right; width:200px; line-height:1.6; }
                    .section-title { font-size:11.5px; font-weight:800; color:#0f172a; text-transform:uppercase; letter-spacing:1px; margin:14px 0 6px; }
                    .spec-table { width:100%; border-collapse:collapse; font-size:11px; border:1.5px solid #0f172a; margin-bottom:12px; }
                    .spec-table th { background:#f1f5f9; color:#0f172a; padding:7px 10px; text-align:left; font-weight:700; border:1px solid #334155; text-transform:uppercase; letter-spacing:0.5px; }
                    .spec-table td { padding:6px 10px; border:1px solid #cbd5e1; vertical-align:top; }
                    .spec-table .label { color:#334155; width:220px; font-weight:600; }
                    .price-table { width:100%; border-collapse:collapse; font-size:11.5px; border:1.5px solid #0f172a; margin-top:8px; }
                    .price-table td { padding:6px 12px; border:1px solid #cbd5e1; }
                    .price-table .row-label { color:#334155; }
                    .price-table .row-val { text-align:right; font-weight:700; color:#0f172a; }
                    .price-table .total-row td { background:#f8fafc; color:#0f172a; font-size:13.5px; font-weight:900; border:1.5px solid #0f172a; }
                    .bottom-split-row { display:flex; justify-content:space-between; align-items:flex-start; margin-top:18px; }
                    .terms-box { border:1px solid #334155; padding:8px 12px; max-width:380px; font-size:10px; line-height:1.5; color:#334155; background:#fafafa; }
                    .terms-title { font-weight:800; color:#0f172a; font-size:10.5px; margin-bottom:3px; }
                    .sig-block { text-align:center; display:flex; flex-direction:column; align-items:center; min-width:180px; }
                    .sig-line { border-top:1px solid #0f172a; width:160px; margin:6px auto 0; }
                    @media print { body { background:#fff; } .page { box-shadow:none; padding:15px 35px; } }"
                    ;
                    
                // Template 3 sets the page padding to zero so the gradient banner and footer bar
                // span the full width. Body content gets its own padding through
                // exec-body-wrapper, and overflow is hidden so the banner is clipped to the page.
                case 3:
                    return @"
                    @page { margin:0; size:A4; }
                    * { margin:0; padding:0; box-sizing:border-box; }
                    body { font-family: 'Segoe UI', Arial, sans-serif; background:#f1f5f9; color:#0f172a; }
                    .page { width:794px; min-height:1123px; margin:0 auto; background:#fff; padding:0 0 20px 0; box-shadow:0 4px 20px rgba(15,23,42,0.12); position:relative; overflow:hidden; }
                    .exec-header-banner { background:linear-gradient(135deg, #0f172a 0%, #1e293b 65%, #334155 100%); color:#ffffff; padding:18px 40px; display:flex; justify-content:space-between; align-items:center; }
                    .exec-header-content { display:flex; gap:16px; align-items:center; }
                    .exec-chevrons { display:flex; align-items:center; }
                    .exec-body-wrapper { padding:14px 40px; }
                    .exec-ribbon { background:linear-gradient(180deg, #38bdf8 0%, #0284c7 45%, #0369a1 100%); color:#ffffff; font-weight:900; font-size:18px; letter-spacing:4px; padding:5px 36px; border-radius:18px; box-shadow:0 4px 10px rgba(2,132,199,0.3); text-transform:uppercase; display:inline-block; }
                    .client-card-row { display:flex; justify-content:space-between; align-items:flex-start; margin:14px 0 14px 0; font-size:11.5px; line-height:1.6; }
                    .client-card { flex:1; }
                    .client-title { font-weight:800; color:#0f172a; font-size:11.5px; text-transform:uppercase; letter-spacing:1px; margin-bottom:4px; }
                    .quote-card { text-align:right; min-width:180px; font-size:11.5px; line-height:1.7; }
                    .section-title { font-size:11.5px; font-weight:800; color:#0f172a; text-transform:uppercase; letter-spacing:1px; margin:14px 0 6px; }
                    .spec-table { width:100%; border-collapse:collapse; font-size:11px; margin-bottom:12px; }
                    .spec-table th { background:#0f172a; color:#fff; padding:8px 10px; text-align:left; font-weight:700; text-transform:uppercase; letter-spacing:0.5px; }
                    .spec-table td { padding:7px 10px; border-bottom:1px solid #e2e8f0; vertical-align:top; }
                    .spec-table tr:nth-child(even) td { background:#f8fafc; }
                    .spec-table .label { color:#475569; width:220px; font-weight:600; }
                    .price-table { width:100%; border-collapse:collapse; font-size:12px; margin-top:4px; }
                    .price-table td { padding:6px 12px; }
                    .price-table .row-label { color:#334155; }
                    .price-table .row-val { text-align:right; font-weight:700; color:#0f172a; }
                    .price-table .total-row td { background:#0f172a; color:#38bdf8; font-size:13.5px; font-weight:900; letter-spacing:0.5px; }
                    .price-table .divider td { border-top:1px solid #e2e8f0; }
                    .bottom-split-row { display:flex; justify-content:space-between; align-items:flex-start; margin-top:18px; }
                    .terms-box { border:1.5px solid #0f172a; border-radius:4px; padding:8px 12px; max-width:380px; font-size:10px; line-height:1.5; color:#334155; background:#fff; }
                    .terms-title { font-weight:800; color:#0f172a; font-size:10.5px; margin-bottom:3px; }
                    .sig-block { text-align:center; display:flex; flex-direction:column; align-items:center; min-width:180px; }
                    .sig-line { border-top:1px solid #0f172a; width:160px; margin:6px auto 0; }
                    .exec-footer-bar { margin-top:20px; height:8px; background:linear-gradient(90deg, #0f172a 0%, #1e293b 50%, #334155 100%); }
                    @media print { body { background:#fff; } .page { box-shadow:none; padding:0 0 10px 0; } }"
                    ;
                    
                // Template 4 defines a coloured divider bar, a centred title, a boxed client
                // section and a note-box and footer. It has no terms-box or bottom-split-row
                // classes, unlike templates 1 to 3.
                case 4:
                    return @"
                    @page { margin:0; size:A4; }
                    * { margin:0; padding:0; box-sizing:border-box; }
                    body { font-family: 'Segoe UI', Arial, sans-serif; background:#f1f5f9; color:#0f172a; }
                    .page { width:794px; min-height:1123px; margin:0 auto; background:#fff; padding:28px 46px; box-shadow:0 2px 10px rgba(0,0,0,0.06); }
                    .header { display:flex; justify-content:space-between; align-items:flex-start; margin-bottom:12px; }
                    .header-left { display:flex; gap:16px; align-items:flex-start; }
                    .company-name { font-size:22px; font-weight:800; color:#4338ca; margin-bottom:4px; letter-spacing:0.5px; }
                    .company-details { font-size:11px; color:#475569; line-height:1.6; }
                    .header-divider { height:3px; background:#4338ca; margin:14px 0 18px 0; border-radius:2px; }
                    .quote-title { font-size:26px; font-weight:900; color:#4338ca; letter-spacing:4px; text-align:center; margin:10px 0 16px 0; }
                    .client-info-box { border:1.5px solid #e0e7ff; background:#f8fafc; border-radius:8px; padding:12px 18px; margin-bottom:16px; display:flex; justify-content:space-between; font-size:11.5px; line-height:1.6; }
                    .client-info-left { flex:1; }
                    .client-title { font-weight:800; color:#312e81; font-size:11px; text-transform:uppercase; letter-spacing:1px; margin-bottom:4px; }
                    .client-info-right { text-align:right; min-width:180px; font-size:11.5px; line-height:1.7; }
                    .section-title { font-size:11.5px; font-weight:800; color:#4338ca; text-transform:uppercase; letter-spacing:1px; margin:16px 0 8px; }
                    .spec-table { width:100%; border-collapse:collapse; font-size:11px; margin-bottom:14px; }
                    .spec-table th { background:#4338ca; color:#ffffff; padding:8px 10px; text-align:left; font-weight:700; text-transform:uppercase; letter-spacing:0.5px; }
                    .spec-table td { padding:7px 10px; border-bottom:1px solid #e2e8f0; vertical-align:top; }
                    .spec-table tr:nth-child(even) td { background:#f8fafc; }
                    .spec-table .label { color:#475569; width:220px; font-weight:600; }
                    .price-table { width:100%; border-collapse:collapse; font-size:12px; margin-top:4px; }
                    .price-table td { padding:6px 12px; }
                    .price-table .row-label { color:#334155; }
                    .price-table .row-val { text-align:right; font-weight:700; color:#0f172a; }
                    .price-table .total-row td { background:#4338ca; color:#ffffff; font-size:13.5px; font-weight:900; letter-spacing:0.5px; border-radius:4px; }
                    .price-table .divider td { border-top:1px solid #e2e8f0; }
                    .note-box { background:#eef2ff; border-left:4px solid #4338ca; border-radius:4px; padding:10px 14px; font-size:10.5px; color:#312e81; margin-top:16px; line-height:1.6; }
                    .footer { display:flex; justify-content:flex-end; align-items:flex-end; margin-top:24px; padding-top:12px; border-top:1px solid #e2e8f0; font-size:11px; color:#64748b; }
                    .sig-block { text-align:center; display:flex; flex-direction:column; align-items:center; min-width:180px; }
                    .sig-line { border-top:1px solid #0f172a; width:160px; margin:6px auto 0; }
                    @media print { body { background:#fff; } .page { box-shadow:none; padding:15px 35px; } }"
                    ;

                // The default page has a 68 px left padding, which keeps content clear of the 44
                // px absolutely positioned sidebar and its clip-path shapes. The print rule keeps
                // a 55 px left padding for the same reason.
                default: // ID = 0 (Standard Geometric)
                    return @"
                    @page { margin:0; size:A4; }
                    * { margin:0; padding:0; box-sizing:border-box; }
                    body { font-family: 'Segoe UI', Arial, sans-serif; background:#f1f5f9; color:#1e293b; }
                    .page { width:794px; min-height:1123px; margin:0 auto; background:#fff; padding:24px 44px 24px 68px; box-shadow:0 4px 20px rgba(0,0,0,0.08); position:relative; overflow:hidden; }
                    .geom-sidebar { position:absolute; left:0; top:0; bottom:0; width:44px; background:linear-gradient(180deg, #1d4ed8 0%, #2563eb 25%, #3b82f6 50%, #1e40af 80%, #1d4ed8 100%); }
                    .geom-poly1 { position:absolute; top:80px; left:0; width:44px; height:90px; background:#1e3a8a; clip-path:polygon(0 0, 100% 20%, 100% 80%, 0 100%); opacity:0.85; }
                    .geom-poly2 { position:absolute; top:280px; left:0; width:44px; height:120px; background:#4338ca; clip-path:polygon(0 15%, 100% 0, 100% 100%, 0 85%); opacity:0.85; }
                    .geom-poly3 { position:absolute; bottom:140px; left:0; width:44px; height:110px; background:#0284c7; clip-path:polygon(0 0, 100% 25%, 100% 75%, 0 100%); opacity:0.85; }
                    .geom-accent-top { position:absolute; right:0; top:0; width:150px; height:18px; background:linear-gradient(90deg, #3b82f6, #1d4ed8); }
                    .header { display:flex; justify-content:space-between; align-items:flex-start; border-bottom:2px solid #e2e8f0; padding-bottom:14px; margin-bottom:16px; }
                    .header-left { display:flex; gap:16px; align-items:flex-start; }
                    .company-name { font-size:22px; font-weight:800; color:#1d4ed8; margin-bottom:4px; letter-spacing:0.5px; }
                    .company-details { font-size:11px; color:#475569; line-height:1.6; }
                    .quote-title { font-size:26px; font-weight:900; color:#2563eb; letter-spacing:3px; }
                    .client-card-row { display:flex; gap:16px; margin-bottom:16px; }
                    .client-card { background:#f8fafc; border:1px solid #e2e8f0; border-radius:8px; padding:12px 16px; flex:1; font-size:11.5px; line-height:1.6; }
                    .client-title { font-weight:800; color:#1d4ed8; font-size:11px; text-transform:uppercase; letter-spacing:1px; margin-bottom:6px; }
                    .quote-card { background:#f8fafc; border:1px solid #e2e8f0; border-radius:8px; padding:12px 16px; min-width:180px; text-align:right; font-size:11.5px; line-height:1.7; }
                    .section-title { font-size:11.5px; font-weight:800; color:#1d4ed8; text-transform:uppercase; letter-spacing:1px; margin:16px 0 8px; }
                    .spec-table { width:100%; border-collapse:collapse; font-size:11px; margin-bottom:12px; }
                    .spec-table th { background:#2563eb; color:#fff; padding:8px 10px; text-align:left; font-weight:700; }
                    .spec-table td { padding:7px 10px; border-bottom:1px solid #e2e8f0; vertical-align:top; }
                    .spec-table tr:nth-child(even) td { background:#f8fafc; }
                    .spec-table .label { color:#475569; width:220px; font-weight:600; }
                    .price-table { width:100%; border-collapse:collapse; font-size:12px; margin-top:6px; }
                    .price-table td { padding:7px 12px; }
                    .price-table .row-label { color:#334155; }
                    .price-table .row-val { text-align:right; font-weight:600; color:#0f172a; }
                    .price-table .total-row td { background:#2563eb; color:#fff; font-size:14px; font-weight:800; letter-spacing:0.5px; }
                    .price-table .divider td { border-top:1px solid #e2e8f0; }
                    .note-box { background:#eff6ff; border-left:4px solid #2563eb; border-radius:4px; padding:10px 14px; font-size:10.5px; color:#1e40af; margin-top:14px; line-height:1.6; }
                    .footer { display:flex; justify-content:flex-end; align-items:flex-end; margin-top:24px; padding-top:12px; border-top:1px solid #e2e8f0; font-size:11px; color:#64748b; }
                    .sig-block { text-align:center; display:flex; flex-direction:column; align-items:center; min-width:180px; }
                    .sig-line { border-top:1px solid #2563eb; width:160px; margin:6px auto 0; }
                    @media print { body { background:#fff; } .page { box-shadow:none; padding:15px 30px 15px 55px; } }"
                    ;
            }
        }
    }
}
