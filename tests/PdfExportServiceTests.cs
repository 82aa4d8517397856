/*
 * Checks that quotation export writes an HTML preview beside the PDF and that the PDF stays well
 * formed under a comma-decimal culture. The test switches the thread to de-DE and calls
 * GenerateQuotation once. It then reads back the HTML text and the PDF bytes and checks the
 * header, page size, operator numbers and font encoding. Finally it walks the cross-reference
 * table, and the finally block restores the culture and deletes the temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    public class PdfExportServiceTests
    {
        [Fact]
        public void QuotationWritesHtmlAndPdfWithMatchingCrossReference()
        {
            // A fresh GUID-named folder keeps concurrent runs from sharing output files.
            string dir = Path.Combine(Path.GetTempPath(), "pdfexport_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture must not reach the PDF operators.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string pdfPath = Path.Combine(dir, "quote.pdf");
                var config = new DoorConfiguration { ProjectId = "P-77", ClientName = "Acme (Gulf)", SoWidth = 1010, SoHeight = 2105 };
                var result = new CalculationResult { ManufacturingCost = 1000, MarkupAmount = 150, TotalSellingPrice = 1150 };

                PdfExportService.GenerateQuotation(pdfPath, config, result);

                // The HTML preview sits beside the PDF, under the same name.
                string html = File.ReadAllText(Path.Combine(dir, "quote.html"));
                Assert.Contains("QT-P-77", html);
                Assert.Contains("1150", html);

                // Code page 1252 is single-byte, so each string index equals a byte offset, which
                // the xref checks below depend on.
                string pdf = Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(pdfPath));
                Assert.StartsWith("%PDF-1.4", pdf);
                Assert.Contains("/MediaBox [0 0 595.28 841.89]", pdf);
                // Lines containing "(" are skipped so commas inside text strings don't count; a
                // match means an operator's number was formatted with the current culture.
                Assert.DoesNotMatch(@"(?m)^[^(\n]*\d,\d[^(\n]* (re|m|l|Td|w|RG|rg|Tf)$", pdf);
                // The area's superscript two is kept, in the fonts' WinAnsiEncoding.
                Assert.Contains("m²) Tj", pdf);
                Assert.Contains("/Encoding /WinAnsiEncoding", pdf);
                // The number after startxref is the byte offset where the xref keyword must begin.
                int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)").Groups[1].Value);
                Assert.Equal("xref", pdf.Substring(xref, 4));
                MatchCollection entries = Regex.Matches(pdf.Substring(xref), @"(\d{10}) 00000 n \n");
                Assert.Equal(6, entries.Count);
                for (int i = 0; i < entries.Count; i++)
                {
                    // Entry i holds the offset of object i + 1, which must land exactly on that
                    // object's header.
                    int offset = int.Parse(entries[i].Groups[1].Value);
                    Assert.StartsWith((i + 1) + " 0 obj", pdf.Substring(offset));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
                Directory.Delete(dir, true);
            }
        }
    }
}
