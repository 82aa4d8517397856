/*
 * Builds printable quotation pages as complete HTML strings and shows them in a modal preview
 * window where the user picks one of five layouts. The preview's render step calls
 * GenerateSampleQuotationHtml, which prepares fixed sample rows and embeds the profile's logo,
 * stamp and signature images. It then passes everything to BuildQuotationHtmlDocument, which fills
 * in fallbacks, clamps the template number and writes the markup for that layout. The result goes
 * to an embedded WebBrowser, and the chosen index is reported back through a callback. The
 * remaining helpers create styled GroupBox cards and tab header borders, using the shared
 * isDarkMode field where the colour depends on the theme.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    
    
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Returns one self-contained HTML page: a head with the title and the stylesheet for the
        /// template, then a body laid out by templateId. Template 0 is the default branch, and 1 to
        /// 4 have their own cases. Company fields come from the profile, or from placeholder text
        /// when the profile is null or a field is empty. Client, project, site, quote number and
        /// date go through HtmlEncode. itemsTableHtml, pricingSummaryHtml, logoHtml, stampHtml and
        /// sigHtml are inserted exactly as given, so callers must pass markup that is already well
        /// formed.
        /// </summary>
        private static string BuildQuotationHtmlDocument(int templateId, CompanyProfile profile, string quoteNo, string quoteDate, string clientName, string projName, string siteAddress, string itemsTableHtml, string pricingSummaryHtml, string declarationText, string logoHtml, string stampHtml, string sigHtml, string docTitle = "QUOTATION")
        {
            // Any number outside 0 to 4 becomes 0. For example, 7 or -1 both render the default
            // layout instead of producing a page with no body. The same clamped value also picks
            // the stylesheet further down.
            if (((templateId < 0) 
                        || (templateId > 4)))
            {
                templateId = 0;
            }
            // Each company field is checked on its own, so a profile with a name but no phone
            // shows the real name next to the placeholder phone.
            string compName = ((profile != null) 
                        && (string.IsNullOrEmpty(profile.CompanyName) == false)) 
                        ? profile.CompanyName : "Test Company limited";
            string compAddress = ((profile != null) 
                        && (string.IsNullOrEmpty(profile.Address) == false)) 
                        ? profile.Address : "Unit 12, Sample Industrial Estate, Example City";
            string compPhone = ((profile != null) 
                        && (string.IsNullOrEmpty(profile.Phone) == false)) 
                        ? profile.Phone : "+91 90000 00000";
            string compEmail = ((profile != null) 
                        && (string.IsNullOrEmpty(profile.Email) == false)) 
                        ? profile.Email : "support@doorworks.example";
            string compWebsite = ((profile != null) 
                        && (string.IsNullOrEmpty(profile.Website) == false)) 
                        ? profile.Website : "www.doorworks.example";
            // The user's declaration is encoded first and only then has its newlines turned into
            // <br/>. Doing it the other way round would encode the break tags and show them as
            // literal text. The built-in default is a literal and skips encoding.
            string declText = (string.IsNullOrEmpty(declarationText) == true) 
                        ? "All items are manufactured to standard specification. Delivery time is 4-6 week" +
                "s from order confirmation. Prices are subject to change without" +
                " prior notice. Transportation and installation will be extra." : HtmlEncode(declarationText).Replace("\n", "<br/>");
            // An empty client, project or site value falls back to placeholder text. Only the site
            // address gets line breaks, for example "Plot 7\nBlock B" becomes "Plot 7<br/>Block
            // B".
            string clientStr = (string.IsNullOrEmpty(clientName) == true) 
                        ? "Test Client Corp" : HtmlEncode(clientName);
            string projStr = (string.IsNullOrEmpty(projName) == true) 
                        ? "PROJ-1001" : HtmlEncode(projName);
            string siteStr = (string.IsNullOrEmpty(siteAddress) == true) 
                        ? "Plot 45, Phase II, Sector 5" : HtmlEncode(siteAddress).Replace("\n", "<br/>");
            string adjustedLogo = "";
            if ((string.IsNullOrEmpty(logoHtml) == false))
            {
                // Only this exact style text is rewritten, so any other float or margin in the
                // logo markup is left as it is. The sample images built in
                // GenerateSampleQuotationHtml do not contain this text and pass through unchanged.
                adjustedLogo = logoHtml.Replace("float:right; margin-left:20px;", "float:none; margin:0;");
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("<!DOCTYPE html><html lang=\'en\'><head><meta charset=\'UTF-8\'/>");
            sb.AppendLine("<meta http-equiv=\'X-UA-Compatible\' content=\'IE=edge\'/>");
            sb.AppendLine("<meta name=\'viewport\' content=\'width=device-width, initial-scale=1.0\'/>");
            // docTitle appears only in the browser title, together with the quote number. The
            // visible heading in every layout below is the fixed word QUOTATION.
            sb.AppendLine(((("<title>" + HtmlEncode(docTitle)) 
                            + (" - " + HtmlEncode(quoteNo))) 
                            + "</title>"));
            // The stylesheet is chosen by the same clamped templateId as the switch below, so the
            // CSS classes used in each branch match the rules that were loaded.
            sb.AppendLine((("<style>" + GetQuotationStyles(templateId)) 
                            + "</style></head><body>"));
            // The five branches repeat the same sequence: company header, heading, client and
            // quote details, items table, pricing summary, terms, then signature and stamp. They
            // differ in wrapper classes and extra decoration, so a field added to one branch has
            // to be added to all five to keep the layouts consistent.
            switch (templateId)
            {
                // Minimal layout: client details and quote meta sit side by side in one row, and
                // the terms and signature share a split row at the bottom.
                case 1:
                    sb.AppendLine("<div class=\'page minimal-page\'>");
                    sb.AppendLine("<div class=\'header\'><div class=\'header-left\'>");
                    // With no logo the header shows only the company text. This layout has no
                    // fallback graphic.
                    if ((string.IsNullOrEmpty(adjustedLogo) == false))
                    {
                        sb.AppendLine(adjustedLogo);
                    }
                    sb.AppendLine("<div>");
                    sb.AppendLine((("<div class=\'company-name\'>" + HtmlEncode(compName)) 
                                + "</div>"));
                    sb.AppendLine((((("<div class=\'company-details\'>" + HtmlEncode(compAddress)) 
                                    + ("<br/>📞 " + HtmlEncode(compPhone))) 
                                    + (" &nbsp;|&nbsp; ✉ " + HtmlEncode(compEmail))) 
                                    + (("<br/>🌐 " + HtmlEncode(compWebsite)) 
                                    + "</div>")));
                    sb.AppendLine("</div></div></div>");
                    sb.AppendLine("<div style=\'text-align:center; margin: 15px 0 20px 0;\'>");
                    sb.AppendLine("<div class=\'quote-title\'>QUOTATION</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("<div class=\'minimal-info-row\'>");
                    sb.AppendLine("<div><div class=\'client-title\'>CLIENT &amp; PROJECT INFO</div>");
                    sb.AppendLine((("<strong>Client:</strong> " + clientStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Project Name:</strong> " + projStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Site Address:</strong> " + siteStr) 
                                + "</div>"));
                    sb.AppendLine("<div class=\'minimal-quote-meta\'>");
                    sb.AppendLine((("<strong>Quote No:</strong> " + HtmlEncode(quoteNo)) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Date:</strong> " + HtmlEncode(quoteDate)) 
                                + "</div>"));
                    sb.AppendLine("</div>");
                    // The caller's tables are inserted raw between the info block and the terms,
                    // so their classes must exist in the stylesheet for this template.
                    sb.AppendLine(itemsTableHtml);
                    sb.AppendLine(pricingSummaryHtml);
                    sb.AppendLine("<div class=\'bottom-split-row\'>");
                    // The declaration is already prepared: either encoded with <br/> breaks, or
                    // the default literal. It must not be encoded again here.
                    sb.AppendLine((("<div class=\'terms-box\'><div class=\'terms-title\'>TERMS</div><div>⚠ " + declText) 
                                + "</div></div>"));
                    // The signature image sits above the line and caption, and the stamp, when
                    // present, sits below them. An empty string for either one simply leaves it
                    // out.
                    sb.AppendLine("<div class=\'sig-block\'>");
                    if ((string.IsNullOrEmpty(sigHtml) == false))
                    {
                        sb.AppendLine(sigHtml);
                    }
                    sb.AppendLine("<div class=\'sig-line\'></div><div style=\'margin-top:4px;\'>Authorised Signature</div>");
                    if ((string.IsNullOrEmpty(stampHtml) == false))
                    {
                        sb.AppendLine((("<div style=\'margin-top:10px;\'>" + stampHtml) 
                                        + "</div>"));
                    }
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("</div>");
                    break;
                // Grid layout: client details and quote meta are cells of a two-row table instead
                // of divs.
                case 2:
                    sb.AppendLine("<div class=\'page grid-page\'>");
                    sb.AppendLine("<div class=\'grid-header\'><div class=\'header-left\'>");
                    if ((string.IsNullOrEmpty(adjustedLogo) == false))
                    {
                        sb.AppendLine(adjustedLogo);
                    }
                    else
                    {
                        // This is the only layout that draws a fallback icon when no logo is
                        // supplied.
                        sb.AppendLine("<svg class=\'compass-icon\' width=\'44\' height=\'44\' viewBox=\'0 0 24 24\' fi" +
                                "ll=\'none\' stroke=\'#0f172a\' stroke-width=\'1.5\' stroke-linecap=\'round\' stroke-linejoin=\'roun" +
                                "d\'><circle cx=\'12\' cy=\'12\' r=\'10\'/><path d=\'m16.24 7.76-2.12 6.36-6.36 2.12 2.12-6.36z\'/></svg>");
                    }
                    sb.AppendLine("<div>");
                    sb.AppendLine((("<div class=\'company-name\'>" + HtmlEncode(compName)) 
                                + "</div>"));
                    sb.AppendLine((((("<div class=\'company-details\'>" + HtmlEncode(compAddress)) 
                                    + ("<br/>📞 " + HtmlEncode(compPhone))) 
                                    + (" &nbsp;|&nbsp; ✉ " + HtmlEncode(compEmail))) 
                                    + (("<br/>🌐 " + HtmlEncode(compWebsite)) 
                                    + "</div>")));
                    sb.AppendLine("</div></div></div>");
                    sb.AppendLine("<div style=\'text-align:center; margin: 14px 0 16px 0;\'>");
                    sb.AppendLine("<div class=\'quote-title\'>QUOTATION</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("<table class=\'grid-info-table\'>");
                    sb.AppendLine((((("<tr><td class=\'grid-info-head\'>CLIENT &amp; PROJECT INFO</td><td class=\'gr" +
                        "id-info-meta\'><strong>Quote No:</strong> " + HtmlEncode(quoteNo)) 
                                    + "<br/><strong>Date:</strong> ") 
                                    + (HtmlEncode(quoteDate) + "</td></tr>"))));
                    // The second table row spans both columns so the client, project and site line
                    // can use the full width under the heading and meta cells.
                    sb.AppendLine((((("<tr><td colspan=\'2\'><strong>Client:</strong> " + clientStr) 
                                    + ("&nbsp;&nbsp;|&nbsp;&nbsp;<strong>Project Name:</strong> " + projStr)) 
                                    + "<br/><strong>Site Address:</strong> ") 
                                    + siteStr) + "</td></tr>");
                    sb.AppendLine("</table>");
                    sb.AppendLine(itemsTableHtml);
                    sb.AppendLine(pricingSummaryHtml);
                    sb.AppendLine("<div class=\'bottom-split-row\' style=\'margin-top:20px;\'>");
                    sb.AppendLine((("<div class=\'terms-box\'><div class=\'terms-title\'>TERMS &amp; CONDITIONS</div>" +
                        "<div>⚠ ") 
                                    + (declText + "</div></div>")));
                    sb.AppendLine("<div class=\'sig-block\'>");
                    if ((string.IsNullOrEmpty(sigHtml) == false))
                    {
                        sb.AppendLine(sigHtml);
                    }
                    sb.AppendLine("<div class=\'sig-line\'></div><div style=\'margin-top:4px;\'>Authorised Signature</div>");
                    if ((string.IsNullOrEmpty(stampHtml) == false))
                    {
                        sb.AppendLine((("<div style=\'margin-top:10px;\'>" + stampHtml) 
                                        + "</div>"));
                    }
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("</div>");
                    break;
                // Executive layout: the company details sit inside a header banner with text
                // colours set inline, followed by a decorative SVG, a ribbon heading and a footer
                // bar.
                case 3:
                    sb.AppendLine("<div class=\'page exec-page\'>");
                    sb.AppendLine("<div class=\'exec-header-banner\'>");
                    sb.AppendLine("<div class=\'exec-header-content\'>");
                    if ((string.IsNullOrEmpty(adjustedLogo) == false))
                    {
                        sb.AppendLine(adjustedLogo);
                    }
                    sb.AppendLine("<div>");
                    // The inline colours override the shared company-name and company-details
                    // classes, presumably for contrast against the banner background.
                    sb.AppendLine((("<div class=\'company-name\' style=\'color:#ffffff;\'>" + HtmlEncode(compName)) 
                                + "</div>"));
                    sb.AppendLine((((("<div class=\'company-details\' style=\'color:#cbd5e1;\'>" + HtmlEncode(compAddress)) 
                                    + ("<br/>📞 " + HtmlEncode(compPhone))) 
                                    + (" &nbsp;|&nbsp; ✉ " + HtmlEncode(compEmail))) 
                                    + (("<br/>🌐 " + HtmlEncode(compWebsite)) 
                                    + "</div>")));
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("<div class=\'exec-chevrons\'>");
                    // The SVG shapes are fixed decoration. They do not depend on any input.
                    sb.AppendLine("<svg width=\'95\' height=\'75\' viewBox=\'0 0 95 75\' " +
                        "fill=\'none\' xmlns=\'http://www.w3.org/2000/svg\'>");
                    sb.AppendLine("<path d=\'M10 0 L45 37.5 L10 75 L26 75 L61 37.5 L26 0 Z\' fill=\'#334155\' opacit" +
                        "y=\'0.75\'/>");
                    sb.AppendLine("<path d=\'M38 0 L73 37.5 L38 75 L54 75 L89 37.5 L54 0 Z\' fill=\'#64748b\' opacity" +
                        "=\'0.85\'/>");
                    sb.AppendLine("<path d=\'M66 0 L101 37.5 L66 75 L82 75 L117 37.5 L82 0 Z\' fill=\'#94a3b8\' opac" +
                        "ity=\'0.95\'/>");
                    sb.AppendLine("</svg></div></div>");
                    // Everything below the banner sits in a wrapper. It is closed by the second
                    // tag in the final "</div></div>" of this branch, and the first tag there
                    // closes the page.
                    sb.AppendLine("<div class=\'exec-body-wrapper\'>");
                    sb.AppendLine("<div style=\'text-align:center; margin: 18px 0;\'>");
                    sb.AppendLine("<div class=\'exec-ribbon\'>QUOTATION</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("<div class=\'client-card-row\'>");
                    sb.AppendLine("<div class=\'client-card\'><div class=\'client-title\' style=\'color:#0f172a;\'>CLIE" +
                        "NT &amp; PROJECT INFO</div>");
                    sb.AppendLine((("<strong>Client:</strong> " + clientStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Project Name:</strong> " + projStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Site Address:</strong> " + siteStr) 
                                + "</div>"));
                    sb.AppendLine("<div class=\'quote-card\'>");
                    sb.AppendLine((("<strong>Quote No:</strong> " + HtmlEncode(quoteNo)) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Date:</strong> " + HtmlEncode(quoteDate)) 
                                + "</div>"));
                    sb.AppendLine("</div>");
                    sb.AppendLine(itemsTableHtml);
                    sb.AppendLine(pricingSummaryHtml);
                    sb.AppendLine("<div class=\'bottom-split-row\' style=\'margin-top:20px;\'>");
                    sb.AppendLine((("<div class=\'terms-box\'><div class=\'terms-title\' style=\'color:#0f172a;\'>TERMS</div><div>⚠ " + declText) 
                                + "</div></div>"));
                    sb.AppendLine("<div class=\'sig-block\'>");
                    if ((string.IsNullOrEmpty(sigHtml) == false))
                    {
                        sb.AppendLine(sigHtml);
                    }
                    // Here the signature line gets an inline border colour, unlike the other
                    // layouts, which rely on the sig-line class alone.
                    sb.AppendLine("<div class=\'sig-line\' style=\'border-top:1px solid #0f172a;\'></div><div style=" +
                        "\'margin-top:4px;\'>Authorised Signature</div>");
                    if ((string.IsNullOrEmpty(stampHtml) == false))
                    {
                        sb.AppendLine((("<div style=\'margin-top:10px;\'>" + stampHtml) 
                                        + "</div>"));
                    }
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("<div class=\'exec-footer-bar\'></div>");
                    sb.AppendLine("</div></div>");
                    break;
                // Indigo layout: a divider follows the header, the heading is not wrapped in a
                // centring div, and the terms go in a note box instead of a split row.
                case 4:
                    sb.AppendLine("<div class=\'page indigo-page\'>");
                    sb.AppendLine("<div class=\'header\'><div class=\'header-left\'>");
                    if ((string.IsNullOrEmpty(adjustedLogo) == false))
                    {
                        sb.AppendLine(adjustedLogo);
                    }
                    sb.AppendLine("<div>");
                    sb.AppendLine((("<div class=\'company-name\'>" + HtmlEncode(compName)) 
                                + "</div>"));
                    sb.AppendLine((((("<div class=\'company-details\'>" + HtmlEncode(compAddress)) 
                                    + ("<br/>📞 " + HtmlEncode(compPhone))) 
                                    + (" &nbsp;|&nbsp; ✉ " + HtmlEncode(compEmail))) 
                                    + (("<br/>🌐 " + HtmlEncode(compWebsite)) 
                                    + "</div>")));
                    sb.AppendLine("</div></div></div>");
                    sb.AppendLine("<div class=\'header-divider\'></div>");
                    sb.AppendLine("<div class=\'quote-title\'>QUOTATION</div>");
                    sb.AppendLine("<div class=\'client-info-box\'>");
                    sb.AppendLine("<div class=\'client-info-left\'><div class=\'clien" +
                        "t-title\'>CLIENT &amp; PROJECT INFO</div>");
                    sb.AppendLine((("<strong>Client:</strong> " + clientStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Project Name:</strong> " + projStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Site Address:</strong> " + siteStr) 
                                + "</div>"));
                    sb.AppendLine("<div class=\'client-info-right\'>");
                    sb.AppendLine((("<strong>Quote No:</strong> " + HtmlEncode(quoteNo)) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Date:</strong> " + HtmlEncode(quoteDate)) 
                                + "</div>"));
                    sb.AppendLine("</div>");
                    sb.AppendLine(itemsTableHtml);
                    sb.AppendLine(pricingSummaryHtml);
                    // The note box holds the declaration on its own, and the signature then goes
                    // into a separate footer block below it.
                    sb.AppendLine((("<div class=\'note-box\'>⚠ " + declText) 
                                + "</div>"));
                    sb.AppendLine("<div class=\'footer\'><div class=\'sig-block\'>");
                    if ((string.IsNullOrEmpty(sigHtml) == false))
                    {
                        sb.AppendLine(sigHtml);
                    }
                    sb.AppendLine("<div class=\'sig-line\'></div><div style=\'margin-top:4px;\'>Authorised Signature</" +
                        "div>");
                    if ((string.IsNullOrEmpty(stampHtml) == false))
                    {
                        sb.AppendLine((("<div style=\'margin-top:10px;\'>" + stampHtml) 
                                        + "</div>"));
                    }
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("</div>");
                    break;
                // Geometric layout, used for templateId 0 and for every clamped out-of-range
                // value. Empty sidebar and accent divs come before the header, and the stylesheet
                // for this template is expected to shape them.
                default:
                    sb.AppendLine("<div class=\'page geom-page\'>");
                    sb.AppendLine("<div class=\'geom-sidebar\'><div class=\'geom-poly1\'" +
                        "></div><div class=\'geom-poly2\'></div><div class=\'geom-poly3\'></div></div>");
                    sb.AppendLine("<div class=\'geom-accent-top\'></div>");
                    sb.AppendLine("<div class=\'header\'><div class=\'header-left\'>");
                    if ((string.IsNullOrEmpty(adjustedLogo) == false))
                    {
                        sb.AppendLine(adjustedLogo);
                    }
                    sb.AppendLine("<div>");
                    sb.AppendLine((("<div class=\'company-name\'>" + HtmlEncode(compName)) 
                                + "</div>"));
                    sb.AppendLine((((("<div class=\'company-details\'>" + HtmlEncode(compAddress)) 
                                    + ("<br/>📞 " + HtmlEncode(compPhone))) 
                                    + (" &nbsp;|&nbsp; ✉ " + HtmlEncode(compEmail))) 
                                    + (("<br/>🌐 " + HtmlEncode(compWebsite)) 
                                    + "</div>")));
                    sb.AppendLine("</div></div></div>");
                    sb.AppendLine("<div style=\'text-align:center; margin: 15px 0 20px 0;\'>");
                    sb.AppendLine("<div class=\'quote-title\'>QUOTATION</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("<div class=\'client-card-row\'>");
                    sb.AppendLine("<div class=\'client-card\'><div class=\'client-title\'>CLIENT &amp; PROJECT INFO<" +
                        "/div>");
                    sb.AppendLine((("<strong>Client:</strong> " + clientStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Project Name:</strong> " + projStr) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Site Address:</strong> " + siteStr) 
                                + "</div>"));
                    sb.AppendLine("<div class=\'quote-card\'>");
                    sb.AppendLine((("<strong>Quote No:</strong> " + HtmlEncode(quoteNo)) 
                                + "<br/>"));
                    sb.AppendLine((("<strong>Date:</strong> " + HtmlEncode(quoteDate)) 
                                + "</div>"));
                    sb.AppendLine("</div>");
                    sb.AppendLine(itemsTableHtml);
                    sb.AppendLine(pricingSummaryHtml);
                    sb.AppendLine((("<div class=\'note-box\'>⚠ " + declText) 
                                + "</div>"));
                    // The footer structure matches the indigo branch: a footer wrapping the
                    // signature block, which is closed by the "</div></div>" below.
                    sb.AppendLine("<div class=\'footer\'><div class=\'sig-block\'>");
                    if ((string.IsNullOrEmpty(sigHtml) == false))
                    {
                        sb.AppendLine(sigHtml);
                    }
                    sb.AppendLine("<div class=\'sig-line\'></div><div style=\'margin-top:4px;\'>Authorised Signature</" +
                        "div>");
                    if ((string.IsNullOrEmpty(stampHtml) == false))
                    {
                        sb.AppendLine((("<div style=\'margin-top:10px;\'>" + stampHtml) 
                                        + "</div>"));
                    }
                    sb.AppendLine("</div></div>");
                    sb.AppendLine("</div>");
                    break;
            }
            // Every branch closes its own page div, so only body and html are left to close here.
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }
        
        /// <summary>
        /// Builds a preview page from fixed sample data with the given profile's branding, by
        /// calling BuildQuotationHtmlDocument. The items and pricing figures are hard-coded display
        /// strings, not calculated. Only the quote prefix, the date and the three images depend on
        /// the profile. It reads the image files from disk on every call.
        /// </summary>
        private string GenerateSampleQuotationHtml(CompanyProfile profile, int templateId)
        {
            // A missing profile or empty prefix gives "QT", so the sample number is "QT-1155".
            // With a prefix "DW" it would be "DW-1155".
            string sampleQuoteNo = ((((profile != null) 
                            && (string.IsNullOrEmpty(profile.QuotationPrefix) == false)) 
                            ? profile.QuotationPrefix : "QT") 
                            + "-1155");
            // The date has two digits for the day, the abbreviated month name in the current
            // culture, and a four-digit year. This means the month text follows the machine's
            // culture.
            string sampleDate = DateTime.Now.ToString("dd MMM yyyy");
            string sampleLogoHtml = "";
            // The image is embedded only when a path is set and the file exists at that moment.
            // Otherwise the logo stays empty and the page shows no logo.
            if (((profile != null) 
                        && ((string.IsNullOrEmpty(profile.LogoPath) == false) 
                        && File.Exists(profile.LogoPath))))
            {
                // Any failure while reading or encoding leaves the logo empty instead of stopping
                // the preview.
                try
                {
                    byte[] lb = File.ReadAllBytes(profile.LogoPath);
                    // The file extension, lowercased and without its dot, becomes the MIME
                    // subtype. For example "Logo.PNG" gives image/png.
                    string le = Path.GetExtension(profile.LogoPath).TrimStart(new char[] {
                                '.'}).ToLower();
                    // "jpg" is not a registered image subtype, so it is changed to "jpeg" and the
                    // data URI reads image/jpeg.
                    if ((le == "jpg"))
                    {
                        le = "jpeg";
                    }
                    // The bytes are embedded as a base64 data URI so the HTML string has no file
                    // references. NavigateToString can then render it without a base folder.
                    sampleLogoHtml = string.Format("<img src=\'data:image/{0};base64,{1}\' style=\'height:60px; max-width:180px; objec" +
                            "t-fit:contain;\' />", le, Convert.ToBase64String(lb));
                }
                catch
                {
                }
            }
            // The stamp follows the same steps as the logo with a larger height limit. A read
            // failure only drops the stamp.
            string sampleStampHtml = "";
            if (((profile != null) 
                        && ((string.IsNullOrEmpty(profile.StampPath) == false) 
                        && File.Exists(profile.StampPath))))
            {
                try
                {
                    byte[] sb = File.ReadAllBytes(profile.StampPath);
                    string se = Path.GetExtension(profile.StampPath).TrimStart(new char[] {
                                '.'}).ToLower();
                    if ((se == "jpg"))
                    {
                        se = "jpeg";
                    }
                    sampleStampHtml = string.Format("<img src=\'data:image/{0};base64,{1}\' style=\'height:75px; max-width:160px; object" +
                            "-fit:contain;\' />", se, Convert.ToBase64String(sb));
                }
                catch
                {
                }
            }
            // The signature uses the same embedding steps with the smallest height, and it renders
            // above the signature line.
            string sampleSigHtml = "";
            if (((profile != null) 
                        && ((string.IsNullOrEmpty(profile.SignaturePath) == false) 
                        && File.Exists(profile.SignaturePath))))
            {
                try
                {
                    byte[] db = File.ReadAllBytes(profile.SignaturePath);
                    string de = Path.GetExtension(profile.SignaturePath).TrimStart(new char[] {
                                '.'}).ToLower();
                    if ((de == "jpg"))
                    {
                        de = "jpeg";
                    }
                    sampleSigHtml = string.Format("<img src=\'data:image/{0};base64,{1}\' style=\'height:45px; max-width:160px; objec" +
                            "t-fit:contain;\' />", de, Convert.ToBase64String(db));
                }
                catch
                {
                }
            }
            // The sample items table has a header row and one door row. The spec-table class has
            // to be defined in each template's stylesheet for the rows to be styled.
            System.Text.StringBuilder sampleTableSb = new System.Text.StringBuilder();
            sampleTableSb.AppendLine("<table class=\'spec-table\'>");
            sampleTableSb.AppendLine("<tr><th style=\'width:35px;\'>#</th><th>Item Description</th><th style=\'wi" +
                    "dth:100px;text-align:right;\'>Price</th><th style=\'width:70px;text-align:righ" +
                    "t;\'>Qnty</th><th style=\'width:100px;text-align:right;\'>Total</th></tr>");
            sampleTableSb.AppendLine("<tr><td>1</td><td><strong>Single Door - 1500x2400mm (Jamb: 100mm)</strong>" +
                    " (Leaf Thk: 0.8mm, Frame Thk: 1.2mm)</td><td style=\'text-align:right;\'>₹9,927" +
                    ".21</td><td style=\'text-align:right;\'>1</td><td style=\'text-align:right; font" +
                    "-weight:bold;\'>₹9,927.21</td></tr>");
            sampleTableSb.AppendLine("</table>");
            // These summary rows are fixed text. They are not calculated from the item row, so
            // changing the door price above does not update them.
            System.Text.StringBuilder sampleSummarySb = new System.Text.StringBuilder();
            sampleSummarySb.AppendLine("<div class=\'section-title\'>Pricing Summary</div>");
            sampleSummarySb.AppendLine("<table class=\'price-table\'>");
            sampleSummarySb.AppendLine("<tr class=\'divider\'><td class=\'row-label\'>Total Items Price (excl. Tr" +
                    "ansport & Install)</td><td class=\'row-val\'>₹9,927.21</td></tr>");
            sampleSummarySb.AppendLine("<tr><td class=\'row-label\'>Total Logistics / Transportation</td><td cl" +
                    "ass=\'row-val\'>₹1,500.00</td></tr>");
            sampleSummarySb.AppendLine("<tr><td class=\'row-label\'>Total Site Installation & Prep</td><td clas" +
                    "s=\'row-val\'>₹2,000.00</td></tr>");
            sampleSummarySb.AppendLine("<tr><td class=\'row-label\'>GST (18.0%)</td><td class=\'row-val\'>₹2,416" +
                    ".92</td></tr>");
            sampleSummarySb.AppendLine("<tr class=\'total-row\'><td>GRAND TOTAL SELLING PRICE</td><td style=\'te" +
                    "xt-align:right;\'>₹15,844.13</td></tr>");
            sampleSummarySb.AppendLine("</table>");
            // The sample declaration is non-empty, so BuildQuotationHtmlDocument takes the
            // encode-and-break path instead of its own default text.
            string sampleDeclaration = "All items are manufactured to standard specification. Delivery time is 4-6" +
                " weeks from order confirmation. Prices are subject to change without prior" +
                " notice. Transportation and installation will be extra.";
            // The client, project and site values equal the builder's own fallbacks, so the
            // preview looks the same either way.
            return BuildQuotationHtmlDocument(templateId, profile, sampleQuoteNo, sampleDate, "Test Client Corp", "PROJ-1001", "Plot 45, Phase II, Sector 5", sampleTableSb.ToString(), sampleSummarySb.ToString(), sampleDeclaration, sampleLogoHtml, sampleStampHtml, sampleSigHtml, "QUOTATION");
        }
        
        /// <summary>
        /// Opens a modal window with a template selector, an HTML preview and two buttons. It
        /// returns only after the window closes. onSelect runs only when "Use This Template" is
        /// clicked, and receives the combo index, which is the templateId that
        /// BuildQuotationHtmlDocument expects. Closing in any other way reports nothing.
        /// </summary>
        private void ShowQuotationTemplatePreview(Window owner, CompanyProfile profile, int initialTemplateId, Action<int> onSelect)
        {
            // isLight takes the value of isDarkMode, and every theme-dependent brush below
            // branches on it.
            bool isLight = this.isDarkMode;
            Window previewWin = new Window();
            previewWin.Title = "Quotation Paper Template Preview";
            previewWin.Width = 890;
            previewWin.Height = 720;
            previewWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            previewWin.Owner = owner;
            previewWin.Background = (isLight ? ((Brush)(new SolidColorBrush(Color.FromRgb(15, 23, 42)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(241, 245, 249)))));
            previewWin.ResizeMode = ResizeMode.CanResizeWithGrip;
            // This runs after the Background is set, so whatever ApplyThemeToWindow changes on the
            // window takes effect after that assignment.
            ApplyThemeToWindow(previewWin);
            DockPanel mainLayout = new DockPanel();
            Border topBar = new Border();
            topBar.Background = (isLight ? ((Brush)(new SolidColorBrush(Color.FromRgb(30, 41, 59)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(255, 255, 255)))));
            topBar.BorderBrush = (isLight ? ((Brush)(new SolidColorBrush(Color.FromRgb(51, 65, 85)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(226, 232, 240)))));
            topBar.BorderThickness = new Thickness(0, 0, 0, 1);
            topBar.Padding = new Thickness(16, 10, 16, 10);
            // The top bar is docked first, so the browser added later fills the rest of the
            // window. This relies on DockPanel's default last-child fill.
            DockPanel.SetDock(topBar, Dock.Top);
            // The five columns are label, selector, a star-width spacer that pushes the buttons
            // right, then the two buttons. Column 2 is intentionally left empty.
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = new GridLength(1, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = GridLength.Auto});
            TextBlock selectLabel = new TextBlock();
            selectLabel.Text = "Select Template:";
            selectLabel.FontWeight = FontWeights.SemiBold;
            selectLabel.FontSize = 12;
            selectLabel.Foreground = (isLight ? Brushes.White : Brushes.Black);
            selectLabel.VerticalAlignment = VerticalAlignment.Center;
            selectLabel.Margin = new Thickness(0, 0, 8, 0);
            Grid.SetColumn(selectLabel, 0);
            ComboBox cbSwitch = new ComboBox();
            cbSwitch.Width = 270;
            cbSwitch.Height = 28;
            cbSwitch.FontSize = 11.5;
            cbSwitch.VerticalContentAlignment = VerticalAlignment.Center;
            cbSwitch.Items.Add("1. Modern Geometric Brand");
            cbSwitch.Items.Add("2. Clean Minimal Corporate");
            cbSwitch.Items.Add("3. Architectural Technical Grid");
            cbSwitch.Items.Add("4. Executive Chevron / Industrial Steel");
            cbSwitch.Items.Add("5. Modern Indigo Corporate");
            // Combo index 0 is "1. Modern Geometric Brand", which the builder draws in its default
            // branch. Index 3 is the executive chevron layout. The initial value is limited to 0
            // to 4 so an invalid id starts at the first entry.
            cbSwitch.SelectedIndex = ((initialTemplateId >= 0) 
                        && (initialTemplateId < 5) ? initialTemplateId : 0);
            Grid.SetColumn(cbSwitch, 1);
            Button btnUse = new Button();
            btnUse.Content = "✔ Use This Template";
            btnUse.Height = 28;
            btnUse.Padding = new Thickness(12, 0, 12, 0);
            btnUse.Background = (new SolidColorBrush(Color.FromRgb(16, 185, 129)));
            btnUse.Foreground = Brushes.White;
            btnUse.BorderThickness = new Thickness(0);
            btnUse.FontWeight = FontWeights.Bold;
            btnUse.FontSize = 11;
            btnUse.Cursor = Cursors.Hand;
            btnUse.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(btnUse, 3);
            Button btnCloseBtn = new Button();
            btnCloseBtn.Content = "Close";
            btnCloseBtn.Height = 28;
            btnCloseBtn.Width = 70;
            btnCloseBtn.Background = (isLight ? ((Brush)(new SolidColorBrush(Color.FromRgb(51, 65, 85)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(226, 232, 240)))));
            btnCloseBtn.Foreground = (isLight ? Brushes.White : Brushes.Black);
            btnCloseBtn.BorderThickness = new Thickness(0);
            btnCloseBtn.FontSize = 11;
            btnCloseBtn.Cursor = Cursors.Hand;
            Grid.SetColumn(btnCloseBtn, 4);
            grid.Children.Add(selectLabel);
            grid.Children.Add(cbSwitch);
            grid.Children.Add(btnUse);
            grid.Children.Add(btnCloseBtn);
            topBar.Child = grid;
            mainLayout.Children.Add(topBar);
            // The browser is added to the DockPanel last, so it fills all remaining space under
            // the top bar.
            WebBrowser webBrowserEmbed = new WebBrowser();
            mainLayout.Children.Add(webBrowserEmbed);
            // Rebuilds the whole sample page from the profile each time it runs, which also
            // re-reads the image files, and then loads it into the browser.
            Action renderCurrent = delegate () {
                int selTid = cbSwitch.SelectedIndex;
                // SelectedIndex is -1 when nothing is selected, and that case is treated as the
                // first template.
                if ((selTid < 0))
                {
                    selTid = 0;
                }
                string renderedHtml = this.GenerateSampleQuotationHtml(profile, selTid);
                webBrowserEmbed.NavigateToString(renderedHtml);
            }
            ;
            // SelectedIndex was set before this handler was attached, so the initial selection
            // does not render here. The Loaded handler below does the first render.
            cbSwitch.SelectionChanged += new SelectionChangedEventHandler(delegate (object s, SelectionChangedEventArgs ev) {
                        renderCurrent();
                    });
            // onSelect is called before the window closes, so the caller receives the choice while
            // the preview is still open.
            btnUse.Click += new RoutedEventHandler(delegate (object s, RoutedEventArgs ev) {
                        if ((onSelect != null))
                        {
                            onSelect(cbSwitch.SelectedIndex);
                        }
                        previewWin.Close();
                    });
            btnCloseBtn.Click += new RoutedEventHandler(delegate (object s, RoutedEventArgs ev) {
                        previewWin.Close();
                    });
            previewWin.Content = mainLayout;
            // The first render waits until the window has loaded, so the browser is part of a live
            // window when the HTML is sent to it.
            previewWin.Loaded += new RoutedEventHandler(delegate (object s, RoutedEventArgs ev) {
                        renderCurrent();
                    });
            // ShowDialog blocks the caller until one of the buttons or the title bar closes the
            // window.
            previewWin.ShowDialog();
        }
        
        /// <summary>
        /// Returns a GroupBox with the given header, white text and fixed spacing. The caller adds
        /// the content.
        /// </summary>
        private GroupBox CreateCard(string header)
        {
            GroupBox gb = new GroupBox();
            gb.Header = header;
            gb.Foreground = Brushes.White;
            gb.Margin = new Thickness(0, 5, 0, 10);
            gb.Padding = new Thickness(10);
            return gb;
        }
        
        /// <summary>
        /// Returns an orange-bordered GroupBox with a bold orange header label and a background
        /// chosen by isDarkMode. Tag is set to "TrainingCard", which gives code elsewhere a way to
        /// find these cards among other GroupBoxes.
        /// </summary>
        private GroupBox CreateTrainingCard(string headerText)
        {
            GroupBox gb = new GroupBox();
            gb.Tag = "TrainingCard";
            TextBlock headerLabel = new TextBlock();
            headerLabel.Text = headerText;
            headerLabel.FontSize = 16;
            headerLabel.FontWeight = FontWeights.Bold;
            headerLabel.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22));
            headerLabel.Margin = new Thickness(2, 2, 0, 8);
            gb.Header = headerLabel;
            gb.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22));
            gb.BorderBrush = new SolidColorBrush(Color.FromRgb(249, 115, 22));
            gb.BorderThickness = new Thickness(2);
            gb.Background = (isDarkMode ? ((Brush)(new SolidColorBrush(Color.FromRgb(26, 23, 30)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(255, 251, 245)))));
            gb.Margin = new Thickness(0, 5, 0, 10);
            gb.Padding = new Thickness(12);
            return gb;
        }
        
        /// <summary>
        /// Returns a rounded Border holding bold white text, with its background chosen by
        /// isActive. It sets no click behaviour, so the caller has to attach one and rebuild or
        /// recolour the header when the active tab changes.
        /// </summary>
        private Border CreateTabHeader(string text, bool isActive)
        {
            Border border = new Border();
            border.Background = (isActive ? ((Brush)(new SolidColorBrush(Color.FromRgb(79, 70, 229)))) : ((Brush)(new SolidColorBrush(Color.FromRgb(30, 30, 40)))));
            border.CornerRadius = new CornerRadius(5);
            border.Padding = new Thickness(16, 6, 16, 6);
            border.Margin = new Thickness(2, 2, 2, 2);
            border.BorderThickness = new Thickness(0);
            TextBlock txt = new TextBlock();
            txt.Text = text;
            txt.Foreground = Brushes.White;
            txt.FontSize = 12;
            txt.FontWeight = FontWeights.Bold;
            border.Child = txt;
            return border;
        }
    }
}
