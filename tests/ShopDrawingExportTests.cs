/*
 * Exercises the shop drawing exports against a temporary user-folder root. The constructor points
 * the XDG variables at a fresh folder, and Dispose restores them and deletes that folder. DXF
 * output is read back with Records, which groups code/value line pairs into entities, and is
 * queried with Value and Sections. The tests cover the consolidated multi-sheet DXF built from the
 * template shipped beside the assembly, the HTML preview written beside a PDF, and the calculator
 * DXF that looks up a closer from saved inventory. A last test checks the JSON names under which
 * bend-view indices deserialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    // The export reads and writes the user folders (%APPDATA% inventory, %LOCALAPPDATA% template
    // folder). Under Mono these come from XDG_CONFIG_HOME and XDG_DATA_HOME, which the tests point at
    // a temporary folder and restore afterwards; the shared "AppData" collection keeps them from
    // running alongside other tests that move the same variables.
    [Collection("AppData")]
    public class ShopDrawingExportTests : IDisposable
    {
        private const string TemplateName = "SHOP DRAWING Master - Calibrated.dxf";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sdm-shopdrawing-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These are captured in field initialisers, before the constructor overwrites the
        /// variables, so Dispose can put the prior values back; a null value removes the variable
        /// again.
        /// </summary>
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ShopDrawingExportTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            // A failed delete is ignored so that leftover files cannot fail a test that already
            // passed.
            try { Directory.Delete(_dir, true); } catch { }
        }

        // Group code / value pairs of a DXF file, split into records at each code 0.
        private static List<List<KeyValuePair<string, string>>> Records(string path)
        {
            // Lines are taken in pairs, and an odd trailing line is dropped. The first code must
            // be 0, or there is no record to add to and the indexer throws. Codes are trimmed but
            // values keep their spacing.
            string[] lines = File.ReadAllLines(path);
            var records = new List<List<KeyValuePair<string, string>>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (lines[i].Trim() == "0") records.Add(new List<KeyValuePair<string, string>>());
                records[records.Count - 1].Add(new KeyValuePair<string, string>(lines[i].Trim(), lines[i + 1]));
            }
            return records;
        }

        private static string Value(List<KeyValuePair<string, string>> record, string code)
        {
            // Returns the first matching value, trimmed, or null when the record has no such code.
            return record.Where(p => p.Key == code).Select(p => p.Value.Trim()).FirstOrDefault();
        }

        private static List<string> Sections(List<List<KeyValuePair<string, string>>> records)
        {
            // Relies on r[0] being the record's code 0 pair; yields each SECTION's code 2 name in
            // file order, so comparing two lists checks both content and order.
            return records.Where(r => r[0].Value == "SECTION").Select(r => Value(r, "2")).ToList();
        }

        [Fact]
        public void ConsolidatedShopDrawingWritesOneFilledSheetPerItemFromTheShippedTemplate()
        {
            // The template is read from a Templates folder under the test assembly's base
            // directory.
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", TemplateName);
            Assert.True(File.Exists(template), "the build copies the template beside the test assembly");
            var items = new List<ShopDrawingItem>
            {
                new ShopDrawingItem { ItemNo = "1", LeafType = "Single", Width = 900, Height = 2100, JambWidth = 120, Handing = "LH",
                    Hardware = new List<ShopDrawingHardware>
                    {
                        new ShopDrawingHardware { Category = "Hinges", Brand = "BrandA", Model = "M1", Quantity = 4 },
                        new ShopDrawingHardware { Category = "Door Closer", Brand = "BrandB", Model = "C2", Quantity = 1 }
                    } },
                new ShopDrawingItem { ItemNo = "2", LeafType = "Double", Width = 1800, Height = 2400, JambWidth = 150, Handing = "RH", Qnty = 2,
                    Hardware = new List<ShopDrawingHardware> { new ShopDrawingHardware { Category = "Hinges", Brand = "BrandC", Model = "H9", Quantity = 8 } } }
            };
            string output = Path.Combine(_dir, "SD-07.dxf");

            DxfExportService.GenerateConsolidatedShopDrawing(output, items, "Client Co", "Project X", "SD-07", "15-12-2026", "");

            string text = File.ReadAllText(output);
            // Template placeholders and "##" markers must all be replaced in the written text.
            Assert.DoesNotContain("##", text);
            Assert.DoesNotContain("[ADDRESS]", text);
            var records = Records(output);
            // The output must keep the template's section sequence.
            Assert.Equal(Sections(Records(template)), Sections(records));
            Assert.Equal("EOF", records.Last()[0].Value);

            // One layout per item; the second sheet's paper space is its own block record.
            var layoutNames = records.Where(r => r[0].Value == "LAYOUT").Select(r => r.Where(p => p.Key == "1").Select(p => p.Value).Last()).ToList();
            Assert.Equal(new[] { "Model", "Shop_Drawing_1", "Shop_Drawing_2" }, layoutNames);
            // Code 5 is the entity handle, so this finds the second sheet's new paper-space record
            // by name and handle.
            Assert.Contains(records, r => r[0].Value == "BLOCK_RECORD" && Value(r, "2") == "*Paper_Space0" && Value(r, "5") == "8000010");

            // Sheet 1 stays in the template's paper space, sheet 2 is owned by the new record.
            Func<string, List<string>> textsOf = owner => records.Where(r => r[0].Value == "TEXT" && Value(r, "330") == owner).Select(r => Value(r, "1")).ToList();
            var sheet1 = textsOf("5055637");
            var sheet2 = textsOf("8000010");
            Assert.Contains("CLIENT: Client Co", sheet1);
            Assert.Contains("DRAWING NO: SD-07-1", sheet1);
            Assert.Contains("SINGLE LEAF STAINLESS STEEL DOOR AND FRAME", sheet1);
            Assert.Contains("S/O SIZE: 900 x 2100", sheet1);
            Assert.Contains("Door Closer - C2", sheet1);
            Assert.Contains("BrandA", sheet1);
            // These are list checks for a whole TEXT value of "3.", a row number that a third
            // hardware line would add; item 1 has two hardware lines.
            Assert.DoesNotContain("3.", sheet1);
            Assert.Contains("DRAWING NO: SD-07-2", sheet2);
            Assert.Contains("DOUBLE LEAF STAINLESS STEEL DOOR AND FRAME", sheet2);
            Assert.Contains("S/O SIZE: 1800 x 2400", sheet2);
            Assert.Contains("HANDING: RH", sheet2);
            Assert.Contains("Hinges - H9", sheet2);
            // Item 2 has one hardware line, so no second row number may appear.
            Assert.DoesNotContain("2.", sheet2);

            // Each sheet's elevation viewport looks at its own door: 10000 further along X per
            // sheet, and further right for a two-leaf door.
            Func<string, string> mainViewX = owner => records.Where(r => r[0].Value == "VIEWPORT" && Value(r, "330") == owner && Value(r, "8") == "VP_MAIN").Select(r => Value(r, "12")).Single();
            Assert.Equal("61972.139", mainViewX("5055637"));
            // 74919.180 - 61972.139 = 12947.041, which is 10000 for the second sheet plus 2947.041
            // from the wider two-leaf door.
            Assert.Equal("74919.180", mainViewX("8000010"));
        }

        [Fact]
        public void ShopDrawingPreviewKeepsItsTablesInsideForeignObjects()
        {
            string pdf = Path.Combine(_dir, "sheet.pdf");

            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // Under a comma-decimal culture, and with no door type set, both files are still written.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // DoorType is null to check the fallback path; the HTML preview is written next to
                // the PDF under the same base name.
                PdfExportService.GenerateShopDrawing(pdf, new DoorConfiguration { DoorType = null, SoWidth = 1000, SoHeight = 2100, Handing = "LH", HingeCount = 4 }, new CalculationResult());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }

            string svg = File.ReadAllText(Path.Combine(_dir, "sheet.html"));
            // An HTML parser leaves the SVG at a bare <table>, so each table must sit in a foreignObject.
            Assert.Equal(2, Regex.Matches(svg, "<table").Count);
            Assert.Equal(2, Regex.Matches(svg, "<foreignObject[^>]*><table").Count);
            Assert.Equal(2, Regex.Matches(svg, "</table></foreignObject>").Count);
            // This coordinate must be written with a dot decimal even under de-DE.
            Assert.Contains("x='88.33", svg);
            // No coordinate or size attribute may begin with a comma-decimal number.
            Assert.DoesNotMatch(" (x|y|x1|y1|x2|y2|width|height)='-?[0-9]+,", svg);
            // With no door type, the heading falls back to the single-leaf text, written as a PDF
            // string shown by Tj.
            Assert.Contains("(SINGLE LEAF STAINLESS STEEL DOOR AND FRAME) Tj", File.ReadAllText(pdf));
        }

        [Fact]
        public void CalculatorShopDrawingGivesTwoLeafDoorsACloserPerLeaf()
        {
            // StorageService reads and writes under the redirected XDG folders, so the closer is
            // saved only in this test's temporary inventory.
            var storage = new StorageService();
            InventoryDatabase db = storage.Load();
            db.HardwareItems.Add(new HardwareItem { Id = "HW-09", Category = "Door Closer", Brand = "BrandD", Model = "DC-4" });
            storage.Save(db);
            string output = Path.Combine(_dir, "calc.dxf");

            // CloserId must equal the saved item's Id for the export to find its category, brand
            // and model.
            DxfExportService.GenerateShopDrawing(output, new DoorConfiguration { DoorType = "Double", SoWidth = 1800, SoHeight = 2100, CloserId = "HW-09" }, new CalculationResult());

            var texts = Records(output).Where(r => r[0].Value == "TEXT").Select(r => Value(r, "1")).ToList();
            // The hardware row reads description, finish, quantity, make.
            int row = texts.IndexOf("Door Closer - DC-4");
            // The quantity is 2 because a Double door gets one closer per leaf.
            Assert.Equal(new[] { "SS", "2", "BrandD" }, texts.Skip(row + 1).Take(3));
        }

        [Fact]
        public void TrainedHardwareBendViewsAreReadUnderTheNamesTheDesignLogicSaves()
        {
            // design_logic.json as TestRunner.HardwarePartTraining writes it.
            string json = "{\"HardwareModels\":[{\"PartTrainings\":[{\"DoorPartName\":\"Cover Skin\",\"TopBendingIndices\":[4,5],\"SideBendingIndices\":[7]}]}]}";

            // The JSON keys differ from the property names read below, so this fails if the saved
            // names no longer map onto TopViewIndices and SideViewIndices.
            var part = Newtonsoft.Json.JsonConvert.DeserializeObject<DxfExportService.SdDesignLogicSettings>(json).HardwareModels[0].PartTrainings[0];

            Assert.Equal(new[] { 4, 5 }, part.TopViewIndices);
            Assert.Equal(new[] { 7 }, part.SideViewIndices);
        }
    }
}
