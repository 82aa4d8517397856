/*
 * Loads the estimating database and company profile for a WPF window that can also run without a
 * UI, and drives a console self-test of the drawing and quotation code. The constructor copies the
 * static CLI flag, creates a default profile, then calls InitializeDatabase. That method reads
 * inventory.json, patches missing or outdated data, overlays company_profile.json on the default
 * profile, publishes the database through the static CurrentDatabase and loads design settings.
 * Only outside CLI mode does the constructor build the UI, make sure one client name exists and
 * redraw. RunCliTest relies on that setup having run: it seeds a transom model, checks the handing
 * symmetry rules, fills the drawing and quote collections and writes a DXF file to the desktop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Runs the whole self-test in one pass and prints its results to the console. It uses the
        /// database loaded by the constructor and the design settings, and fills the shared
        /// devDrawingItems and quoteItems collections.
        /// </summary>
        public void RunCliTest()
        {
            // The flag is raised first so that every later step in this run sees CLI mode.
            isCliMode = true;

            // The design settings and their transom list may both be missing, so each is created
            // empty before use. This keeps the Count check below from hitting a null.
            if (designLogic == null)
            {
                designLogic = new DesignLogicSettings();
            }

            if (designLogic.TransomModels == null)
            {
                designLogic.TransomModels = new List<DoorModelDesign>();
            }

            // A transom model is seeded only when none exists and at least one door model is there
            // to copy. For example, with no transoms and three door models, DoorModels[0] becomes
            // the template.
            if (designLogic.TransomModels.Count == 0 && designLogic.DoorModels != null && designLogic.DoorModels.Count > 0)
            {
                // Sending the model through JSON and back gives an independent deep copy, so
                // changing the clone's sizes and parts leaves the source door model unchanged.
                string jsonModel = Newtonsoft.Json.JsonConvert.SerializeObject(designLogic.DoorModels[0]);
                var clonedModel = Newtonsoft.Json.JsonConvert.DeserializeObject<DoorModelDesign>(jsonModel);
                // A fresh Id keeps the clone from sharing an identity with the door model it was
                // copied from.
                clonedModel.Id = Guid.NewGuid().ToString();
                clonedModel.DoorType = "Transom Panel";
                clonedModel.DoorLeafType = "Fixed Glass";
                clonedModel.DoorSkinType = "Single";
                clonedModel.SOWidth = 980;
                clonedModel.SOHeight = 400;
                clonedModel.JambDepth = 100;
                // CustomParts can be null on a loaded model. In that case the relation relabelling
                // is skipped and the clone is added with no parts.
                if (clonedModel.CustomParts != null)
                {
                    foreach (var part in clonedModel.CustomParts) part.Relation = "Transom";
                }
                designLogic.TransomModels.Add(clonedModel);
            }

            // ==========================================
            // INDEPENDENT MATHEMATICAL VERIFICATION OF SHOP DRAWING HANDING MIRRORING LOGIC
            // ==========================================
            Console.WriteLine("=== HANDING MIRRORING VERIFICATION ===");
            // Each row gives the model's drawn handing, the handing wanted for the item, and
            // whether the drawing must be flipped to turn one into the other. The four single rows
            // and four double rows cover both symmetry classes.
            var testPermutations = new[]
            {
                new { LeafType = "Single", ModelDir = "LH", ItemHand = "RHR", ExpectedMirror = false },
                new { LeafType = "Single", ModelDir = "LH", ItemHand = "LHR", ExpectedMirror = true },
                new { LeafType = "Single", ModelDir = "LH", ItemHand = "LH",  ExpectedMirror = false },
                new { LeafType = "Single", ModelDir = "LH", ItemHand = "RH",  ExpectedMirror = true },
                new { LeafType = "Double", ModelDir = "LHA", ItemHand = "RHRA", ExpectedMirror = false },
                new { LeafType = "Double", ModelDir = "LHA", ItemHand = "LHRA", ExpectedMirror = true },
                new { LeafType = "Double", ModelDir = "LHA", ItemHand = "LHA",  ExpectedMirror = false },
                new { LeafType = "Double", ModelDir = "LHA", ItemHand = "RHA",  ExpectedMirror = true }
            };

            foreach (var test in testPermutations)
            {
                bool actualMirror = false;
                // Both codes are trimmed and upper-cased, so input such as " lhr " matches the
                // upper-case tables below.
                string ld = test.ModelDir.Trim().ToUpper();
                string ih = test.ItemHand.Trim().ToUpper();
                string sym1 = "";
                string sym2 = "";

                // Double and leaf-and-half doors use the A-suffixed handing codes and single doors
                // use the plain ones. The leaf type is compared without regard to case.
                if (string.Equals(test.LeafType, "DOUBLE", StringComparison.OrdinalIgnoreCase) || string.Equals(test.LeafType, "LEAF & HALF", StringComparison.OrdinalIgnoreCase))
                {
                    // Handings that are mirror-free views of each other share a class: LH and RHR
                    // are class A, RH and LHR are class B. The double-door table follows the same
                    // pattern with an added A.
                    if (ld == "LHA" || ld == "RHRA") sym1 = "A";
                    else if (ld == "RHA" || ld == "LHRA") sym1 = "B";

                    if (ih == "LHA" || ih == "RHRA") sym2 = "A";
                    else if (ih == "RHA" || ih == "LHRA") sym2 = "B";
                }
                else
                {
                    if (ld == "LH" || ld == "RHR") sym1 = "A";
                    else if (ld == "RH" || ld == "LHR") sym1 = "B";

                    if (ih == "LH" || ih == "RHR") sym2 = "A";
                    else if (ih == "RH" || ih == "LHR") sym2 = "B";
                }

                // When either code is outside the tables, the test falls back to comparing first
                // letters. The ! binds to the first StartsWith alone, so the result is true only
                // when one code starts with L and the other does not. For example, LX against RX
                // gives false == false, which means mirror.
                if (string.IsNullOrEmpty(sym1) || string.IsNullOrEmpty(sym2))
                {
                    actualMirror = !ld.StartsWith("L") == ih.StartsWith("L");
                }
                else
                {
                    // A flip is needed only when the classes differ. Model LH (A) against item LHR
                    // (B) gives true, and model LH against item RHR (both A) gives false, matching
                    // the expected column.
                    actualMirror = sym1 != sym2;
                }

                Console.WriteLine($"LeafType: {test.LeafType}, Model: {test.ModelDir}, Item: {test.ItemHand} -> Mirror? {actualMirror} (Expected: {test.ExpectedMirror}) - {(actualMirror == test.ExpectedMirror ? "PASS" : "FAIL")}");
            }
            Console.WriteLine("=======================================");

            // Setup simulated headers
            txtDevClientName = new ComboBox { Text = "TEST CLIENT" };
            // Each header field is given a new control with fixed text. None of these controls is
            // added to a visual tree here.
            txtDevProjectName = new TextBox { Text = "TEST PROJECT" };
            txtDevNo = new TextBox { Text = "TEST-001" };

            // Item 1: Single Door
            var item1 = new DevDrawingItem
            {
                ItemNo = "1",
                Width = 1080,
                Height = 2150,
                LeafType = "Single",
                DoorType = "Swinging Door",
                DoorSkinType = "Double Skin",
                SelectedModelId = "88b6e1ff-efcc-4894-8abb-e520775cef9d",
                CoreInfill = "Honeycomb",
                BottomType = "Under cut",
                Jamb = 100,
                Handing = "LH",
                HardwareList = new List<string>(),

                HasVision = true,
                VisionW = 200,
                VisionH = 600,
                VisionType = "Frame type",
                VisionQty = "Single",

                HasTransom = true,
                TransomH = 500,
                TransomType = "Fixed Glass",
                TransomGlassType = "Single"
            };

            // Item 2: Double Door (Normal / Equal)
            var item2 = new DevDrawingItem
            {
                ItemNo = "2",
                Width = 2355,
                Height = 1490,
                LeafType = "Double",
                Handing = "RH",
                HardwareList = new List<string>(),

                HasVision = true,
                VisionW = 200,
                VisionH = 600,
                VisionType = "Frame type",
                VisionQty = "Single"
            };

            // Configure auto-copy hardware from db.HardwareItems
            string hingeId = "";
            // Only the first hinge and the first item outside both "Hinges" and "Closer" are
            // taken. Both category tests are exact and case-sensitive.
            string otherId = "";
            // If the database or its hardware list is missing, both ids stay empty and the items
            // keep empty hardware lists.
            if (db != null && db.HardwareItems != null)
            {
                foreach (var h in db.HardwareItems)
                {
                    if (h.Category == "Hinges" && string.IsNullOrEmpty(hingeId)) hingeId = h.Id;
                    if (h.Category != "Hinges" && h.Category != "Closer" && string.IsNullOrEmpty(otherId)) otherId = h.Id;
                }
            }
            // Each id is added only when it was found, so an item can end up with a hinge, another
            // fitting, both or neither. The same ids go to every item.
            if (!string.IsNullOrEmpty(hingeId))
            {
                item1.HardwareList.Add(hingeId);
                item2.HardwareList.Add(hingeId);
            }
            if (!string.IsNullOrEmpty(otherId))
            {
                item1.HardwareList.Add(otherId);
                item2.HardwareList.Add(otherId);
            }

            // Item 3: Leaf & Half Door (1002 / 358 split)
            txtActiveLeafW = new TextBox { Text = "1002" };
            var item3 = new DevDrawingItem
            {
                ItemNo = "3",
                Width = 1450,
                Height = 2150,
                LeafType = "Leaf & Half",
                Handing = "LHA",
                DoorType = "Swinging Door",
                DoorSkinType = "Double Skin",
                Jamb = 120,
                ActiveLeafW = 1002,
                InactiveLeafW = 358,
                HardwareList = new List<string>(),

                HasVision = false,
                VisionW = 200,
                VisionH = 600,
                VisionType = "None",
                VisionQty = "Single"
            };
            // Item 3 is given the same hardware ids as items 1 and 2, under the same found-only
            // rule.
            if (!string.IsNullOrEmpty(hingeId)) item3.HardwareList.Add(hingeId);
            if (!string.IsNullOrEmpty(otherId)) item3.HardwareList.Add(otherId);

            // The collection is cleared first so that running the test again does not pile up
            // items from earlier runs. After this it holds exactly the three items, in order.
            devDrawingItems.Clear();
            devDrawingItems.Add(item1);
            devDrawingItems.Add(item2);
            devDrawingItems.Add(item3);

            // Drawings are generated only after all three items are in the collection.
            GenerateConsolidatedDevDrawings();

            // Setup simulated Quote headers
            txtQuoteClientName = new ComboBox { Text = "Test Client Corp" };
            txtQuoteProjectName = new TextBox { Text = "PROJ-1001" };
            txtQuoteNo = new TextBox { Text = "QT-1051" };
            txtQuoteDate = new TextBox { Text = "04 Aug 2026" };
            txtQuoteAddress = new TextBox { Text = "Plot 45, Phase III, Sector 5" };
            txtQuoteGstPercent = new TextBox { Text = "18" };
            chkIncludeGst = new CheckBox { IsChecked = true };

            // Every print option is switched on, so the quote line is built with every field
            // enabled.
            chkPrintDoorSize = new CheckBox { IsChecked = true };
            chkPrintDoorType = new CheckBox { IsChecked = true };
            chkPrintBottomType = new CheckBox { IsChecked = true };
            chkPrintSkinType = new CheckBox { IsChecked = true };
            chkPrintCoreInfill = new CheckBox { IsChecked = true };
            chkPrintHanding = new CheckBox { IsChecked = true };
            chkPrintTransomType = new CheckBox { IsChecked = true };
            chkPrintVisionType = new CheckBox { IsChecked = true };
            chkPrintVisionPanelType = new CheckBox { IsChecked = true };
            chkPrintVisionSize = new CheckBox { IsChecked = true };
            chkPrintGlassThk = new CheckBox { IsChecked = true };
            chkPrintMatType = new CheckBox { IsChecked = true };
            chkPrintMatGrade = new CheckBox { IsChecked = true };
            chkPrintLeafThk = new CheckBox { IsChecked = true };
            chkPrintFrameThk = new CheckBox { IsChecked = true };

            // The total equals the quantity times the unit price: 3 × 18414.42 = 55243.26.
            var q1 = new QuoteItem
            {
                ItemNo = "1",
                Qnty = 3,
                Requirement = "Fire Rated Single Door, Door Complete Set",
                Width = 1500,
                Height = 2800,
                Jamb = 100,
                DoorType = "Swinging Door",
                LeafType = "Single",
                SkinType = "Double",
                CoreInfill = "Honeycomb",
                Handing = "LH",
                TransomType = "Fixed Glass",
                TransomH = 400,
                HasTransom = true,
                HasVision = false,
                MatType = "GI",
                MatGrade = "JSW",
                LeafMatThickness = "0.8mm",
                FrameMatThickness = "1.2mm",
                SellingPrice = 18414.42,
                TotalPrice = 55243.26
            };
            // The description is built after every field of q1 has been set, and before the item
            // is added to quoteItems.
            q1.Description = BuildQuotationDescription(q1);
            quoteItems.Add(q1);

            // Execute programmatically
            Console.WriteLine("=== RUNNING CONSOLIDATED SHOP DRAWING CLI TEST ===");

            // Create sample drawing items
            List<SmartDoorManagementSystem.Models.ShopDrawingItem> shopItems = new List<SmartDoorManagementSystem.Models.ShopDrawingItem>
            {
                new SmartDoorManagementSystem.Models.ShopDrawingItem
                {
                    // These rows use the ShopDrawingItem type from the Models namespace, which
                    // differs from the development-drawing items above. They pass straight to the
                    // DXF exporter without going through shopDrawingItems.
                    ItemNo = "1",
                    Width = 1000,
                    Height = 2400,
                    JambWidth = 100,
                    DoorType = "Swinging Door",
                    LeafType = "Single",
                    SkinType = "Double Skin",
                    CoreInfill = "Honeycomb",
                    Handing = "LH",
                    HasVision = true,
                    VisionType = "Frame type",
                    VisW = 200,
                    VisH = 600,
                    VisionQty = "Single"
                },
                new SmartDoorManagementSystem.Models.ShopDrawingItem
                {
                    ItemNo = "2",
                    Width = 1800,
                    Height = 2400,
                    JambWidth = 100,
                    DoorType = "Swinging Door",
                    LeafType = "Double",
                    SkinType = "Double Skin",
                    CoreInfill = "Honeycomb",
                    Handing = "RH",
                    HasVision = true,
                    VisionType = "Frame type",
                    VisW = 200,
                    VisH = 600,
                    VisionQty = "Double"
                }
            };

            // Output directory on Desktop
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The folder path is fixed under the desktop. Directory.CreateDirectory also creates
            // any missing parent folders such as DoorCad.
            string cliFolder = System.IO.Path.Combine(desktopPath, "DoorCad", "CLI CLIENT", "Shop Drawing");
            if (!System.IO.Directory.Exists(cliFolder))
            {
                System.IO.Directory.CreateDirectory(cliFolder);
            }

            // Running the test again writes to the same file name each time. After the header
            // strings, the exporter takes eight integers and six booleans by position, so their
            // order must match the exporter's parameter list.
            string filePath = System.IO.Path.Combine(cliFolder, "ShopDrawings_Consolidated_CliTest.dxf");

            // Call DXF generator
            SmartDoorManagementSystem.Services.DxfExportService.GenerateConsolidatedShopDrawing(
                filePath,
                shopItems,
                "CLI CLIENT",
                "CLI PROJECT",
                "CLI-001",
                "20 Aug 2026",
                "CLI ADDRESS",
                "",
                "",
                7, 7, 7, 7, 7, 2, 7, 3,
                true, false, true, true, true, true
            );

            // A line is printed only when the export call returns. Any exception from it ends
            // RunCliTest before this point.
            Console.WriteLine("Consolidated DXF generated at: " + filePath);
        }


        /// <summary>
        /// Appends text to a file and ignores every error. Paths containing "DEVUSER", "Desktop" or
        /// "dxf_debug" are sent to dxf_debug.txt on the desktop instead, and nothing is written if
        /// the desktop path comes back empty.
        /// </summary>
        private static void AppendAllTextSafe(string path, string contents)
        {
            try
            {
                string targetPath = path;
                if (path != null && (path.Contains("DEVUSER") || path.Contains("Desktop") || path.Contains("dxf_debug")))
                {
                    string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    if (string.IsNullOrEmpty(desktop)) return;
                    targetPath = System.IO.Path.Combine(desktop, "dxf_debug.txt");
                }
                // StreamWriter opened with append set to true adds to an existing file or creates
                // a new one. A null path makes the constructor throw, and the empty catch absorbs
                // that.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(targetPath, true))
                {
                    sw.Write(contents);
                }
            }
            catch { }
        }

        /// <summary>
        /// The window owns the quote lines and drawing items, and RunCliTest fills them directly.
        /// </summary>
        private ObservableCollection<QuoteItem> quoteItems = new ObservableCollection<QuoteItem>();

        private ObservableCollection<ShopDrawingItem> shopDrawingItems = new ObservableCollection<ShopDrawingItem>();
        private ObservableCollection<DevDrawingItem> devDrawingItems = new ObservableCollection<DevDrawingItem>();

        private bool isDarkMode = true;
        private List<Button> navButtons = new List<Button>();
        private bool profileLoadFailed = false;

        /// <summary>
        /// In CLI mode only the window properties and the data loading run, and no UI is built. The
        /// icon is set only when app_logo.png sits beside the executable, and a missing logo leaves
        /// the default icon.
        /// </summary>
        public TestRunner()
        {
            string logoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_logo.png");
            if (System.IO.File.Exists(logoPath))
            {
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(logoPath));
            }

            this.Title = "DoorCAD";
            this.Width = 1380;
            this.Height = 880;
            // The window opens maximized, so Width and Height take effect only once it is
            // restored.
            this.WindowState = WindowState.Maximized;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Background = new SolidColorBrush(Color.FromRgb(14, 14, 18));
            this.Foreground = new SolidColorBrush(Color.FromRgb(245, 245, 250));

            // The static flag is copied before InitializeDatabase so that the mode is fixed before
            // any loading starts.
            isCliMode = staticIsCliMode;
            // A default profile exists before loading starts, so it stays in place if
            // company_profile.json is absent, unreadable or deserializes to null.
            companyProfile = new CompanyProfile();
            InitializeDatabase();
            if (!isCliMode)
            {
                InitializeUI();
                
                // Safety: Add a default client if none exist
                if (companyProfile.ClientNames == null) companyProfile.ClientNames = new List<string>();
                // After this step the list has at least one entry, so ClientNames[0] below cannot
                // be out of range. The added name is saved to the profile right away, unless the
                // profile file exists but could not be loaded.
                if (companyProfile.ClientNames.Count == 0)
                {
                    companyProfile.ClientNames.Add("Test Client Corp");
                    if (!profileLoadFailed) SaveCompanyProfileSettings();
                }
                UpdateClientNameComboBoxes(companyProfile.ClientNames[0]);

                // Recalculate and redraw
                RecalculateAndRedraw();
            }
        }

        /// <summary>
        /// Sets dbFolder and dbPath, then loads and repairs inventory.json, falling back to
        /// defaults. It loads the company profile after that, and last it publishes the database
        /// and loads design settings. The database is always non-null by the time CurrentDatabase
        /// is set.
        /// </summary>
        private void InitializeDatabase()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Both data files sit in a SmartDoorManagement folder under the user's roaming
            // application data. The folder is created on first run.
            dbFolder = System.IO.Path.Combine(appData, "SmartDoorManagement");
            if (!System.IO.Directory.Exists(dbFolder)) System.IO.Directory.CreateDirectory(dbFolder);
            dbPath = System.IO.Path.Combine(dbFolder, "inventory.json");

            if (System.IO.File.Exists(dbPath))
            {
                try
                {
                    string json = System.IO.File.ReadAllText(dbPath);
                    // The inventory is read with JavaScriptSerializer, while the profile below is
                    // read with Newtonsoft.Json.
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    db = serializer.Deserialize<DatabaseContainer>(json);
                    if (db != null && db.HardwareItems != null)
                    {
                        // When the list has exactly six entries and the first two carry these two
                        // model names, the whole hardware list is emptied and saved before the
                        // category pass runs.
                        if (db.HardwareItems.Count == 6 && db.HardwareItems[0].Model == "DH-45-SS Hinge" && db.HardwareItems[1].Model == "GH-100 Hinge")
                        {
                            db.HardwareItems.Clear();
                            SaveDatabase();
                        }
                        // Older category names are renamed, and each item with no Type is given
                        // one based on its category. Unknown categories get an empty Type. These
                        // repairs stay in memory and are not saved here.
                        foreach (var h in db.HardwareItems)
                        {
                            if (string.Equals(h.Category, "Closing Device", System.StringComparison.OrdinalIgnoreCase))
                            {
                                h.Category = "Door Closer";
                            }
                            if (string.IsNullOrEmpty(h.Type))
                            {
                                if (string.Equals(h.Category, "Hinges", System.StringComparison.OrdinalIgnoreCase)) h.Type = "Ball Bearing Hinges";
                                else if (string.Equals(h.Category, "Lock", System.StringComparison.OrdinalIgnoreCase)) h.Type = "Mortise lock";
                                else if (string.Equals(h.Category, "Handle", System.StringComparison.OrdinalIgnoreCase)) h.Type = "D-Type Handle";
                                else if (string.Equals(h.Category, "Bolt Hardware", System.StringComparison.OrdinalIgnoreCase)) h.Type = "Flush Bolt";
                                else if (string.Equals(h.Category, "Door Closer", System.StringComparison.OrdinalIgnoreCase)) h.Type = "Surface Mounted";
                                else if (string.Equals(h.Category, "Protection Hardware", System.StringComparison.OrdinalIgnoreCase)) h.Type = "Threshold";
                                else h.Type = "";
                            }
                        }
                    }
                    // Empty or missing glass, infill and other-material lists are filled with
                    // fixed rows held in memory. If deserialization returned null, db.GlassItems
                    // throws here and the catch replaces db with the defaults.
                    if (db.GlassItems == null || db.GlassItems.Count == 0)
                    {
                        db.GlassItems = new ObservableCollection<GlassRow>();
                        db.GlassItems.Add(new GlassRow { Id = "GL-01", GlassType = "Single", Thickness = 6, RatePerSqM = 1200 });
                        db.GlassItems.Add(new GlassRow { Id = "GL-02", GlassType = "Air Block", Thickness = 12, RatePerSqM = 2500 });
                    }
                    if (db.InfillItems == null || db.InfillItems.Count == 0)
                    {
                        db.InfillItems = new ObservableCollection<InfillRow>();
                        db.InfillItems.Add(new InfillRow { Id = "INF-01", InfillType = "Honeycomb", Thickness = 45, RatePerSqM = 250 });
                        db.InfillItems.Add(new InfillRow { Id = "INF-02", InfillType = "Rockwool", Thickness = 45, RatePerSqM = 450 });
                        db.InfillItems.Add(new InfillRow { Id = "INF-03", InfillType = "Polyurethane", Thickness = 45, RatePerSqM = 600 });
                    }
                    if (db.OtherMaterials == null || db.OtherMaterials.Count == 0)
                    {
                        db.OtherMaterials = new ObservableCollection<OtherMaterialRow>();
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-01", Name = "Vision Frame Plate", Category = "Vision Panel", Type = "Frame Type", Rate = 150 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-02", Name = "Vision Flush Plate", Category = "Vision Panel", Type = "Flush Type", Rate = 180 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-03", Name = "Transom Glass Reinforcement", Category = "Transom Panel", Type = "Fixed Glass", Rate = 200 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-04", Name = "Hinge Reinforce Plate", Category = "Hinges", Type = "Ball Bearing Hinges", Rate = 80 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-05", Name = "Butt Hinge Reinforce", Category = "Hinges", Type = "Butt Hinges", Rate = 70 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-06", Name = "Lock Reinforce Plate", Category = "Lock", Type = "Lever Handle lock", Rate = 120 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-07", Name = "Mortise Lock Reinforce", Category = "Lock", Type = "Mortise lock", Rate = 140 });
                        db.OtherMaterials.Add(new OtherMaterialRow { Id = "OM-08", Name = "Flush Bolt Plate", Category = "Bolt Hardware", Type = "Flush Bolt", Rate = 60 });
                    }
                    // A first material price whose per-kilogram rate is below 10 throws away
                    // everything loaded, including the repairs above, and replaces it with the
                    // default database, which is saved.
                    if (db.MaterialPrices != null && db.MaterialPrices.Count > 0 && db.MaterialPrices[0].PerKgRate < 10)
                    {
                        db = CreateDefaultDatabase();
                        SaveDatabase();
                    }
                }
                catch
                {
                    // Defaults made after a read or parse failure are not saved, because db is no
                    // longer null at the check below, so the broken file stays on disk.
                    db = CreateDefaultDatabase();
                }
            }
            // This case is reached when no inventory file exists. The defaults are created and
            // written out at once.
            if (db == null)
            {
                db = CreateDefaultDatabase();
                SaveDatabase();
            }

            string profilePath = System.IO.Path.Combine(dbFolder, "company_profile.json");
            if (System.IO.File.Exists(profilePath))
            {
                try
                {
                    string profileJson = System.IO.File.ReadAllText(profilePath);
                    // A profile is read with Newtonsoft.Json and replaces the default only when it
                    // deserializes to a non-null object. Errors fall to the catch, which keeps
                    // the default and records that the file could not be loaded.
                    CompanyProfile loadedProfile = JsonConvert.DeserializeObject<CompanyProfile>(profileJson);
                    if (loadedProfile != null)
                    {
                        // Keys missing from the raw JSON leave their properties at their type
                        // defaults, so key groups that are absent are switched on or given values
                        // here. The check is a plain substring search, so text containing
                        // "DevShowReq" also counts as containing "ShowReq".
                        if (!profileJson.Contains("ShowReq"))
                        {
                            loadedProfile.ShowReq = true;
                            loadedProfile.ShowDoorType = true;
                            loadedProfile.ShowLeafType = true;
                            loadedProfile.ShowBottomType = true;
                            loadedProfile.ShowSkinType = true;
                            loadedProfile.ShowCoreInfill = true;
                            loadedProfile.ShowHanding = true;
                            loadedProfile.ShowTransomType = true;
                            loadedProfile.ShowVisionType = true;
                            loadedProfile.ShowVisionPanelType = true;
                            loadedProfile.ShowDoorSize = true;
                            loadedProfile.ShowVisionSize = true;
                            loadedProfile.ShowGlassThk = true;
                            loadedProfile.ShowMatType = true;
                            loadedProfile.ShowMatGrade = true;
                            loadedProfile.ShowLeafThk = true;
                            loadedProfile.ShowFrameThk = true;
                        }

                        if (!profileJson.Contains("DevShowReq"))
                        {
                            loadedProfile.DevShowReq = true;
                            loadedProfile.DevShowDoorType = true;
                            loadedProfile.DevShowLeafType = true;
                            loadedProfile.DevShowBottomType = true;
                            loadedProfile.DevShowSkinType = true;
                            loadedProfile.DevShowCoreInfill = true;
                            loadedProfile.DevShowHanding = true;
                            loadedProfile.DevShowTransomType = true;
                            loadedProfile.DevShowVisionType = true;
                            loadedProfile.DevShowVisionPanelType = true;
                            loadedProfile.DevShowDoorSize = true;
                            loadedProfile.DevShowVisionSize = true;
                            loadedProfile.DevShowGlassThk = true;
                            loadedProfile.DevShowMatType = true;
                            loadedProfile.DevShowMatGrade = true;
                            loadedProfile.DevShowLeafThk = true;
                            loadedProfile.DevShowFrameThk = true;

                            loadedProfile.DevTextColorIndex = 2; // Default Yellow
                            loadedProfile.DevTextHeight = 50; // Default 50
                        }

                        // The quantity flag is tested on its own key, so profiles that already
                        // carry the other Dev flags still get it.
                        if (!profileJson.Contains("DevShowQnty"))
                        {
                            loadedProfile.DevShowQnty = true;
                        }

                        if (!profileJson.Contains("ShopDrawingColorFrame"))
                        {
                            loadedProfile.ShopDrawingColorFrame = 4;
                            loadedProfile.ShopDrawingColorLeaf = 7;
                            loadedProfile.ShopDrawingColorHardware = 1;
                            loadedProfile.ShopDrawingColorGlass = 4;
                            loadedProfile.ShopDrawingColorGround = 3;
                            loadedProfile.ShopDrawingColorWall = 3;
                            loadedProfile.ShopDrawingColorDimension = 2;
                            loadedProfile.ShopDrawingColorText = 7;
                        }

                        // This covers profiles that have the other shop-drawing colours but no
                        // wall colour. When the block above has just run, it sets the same value
                        // again.
                        if (!profileJson.Contains("ShopDrawingColorWall"))
                        {
                            loadedProfile.ShopDrawingColorWall = 3;
                        }

                        // Canvas colours are given the same default set as the shop-drawing
                        // colours whenever the frame key is missing.
                        if (!profileJson.Contains("CanvasColorFrame"))
                        {
                            loadedProfile.CanvasColorFrame = 4;
                            loadedProfile.CanvasColorLeaf = 7;
                            loadedProfile.CanvasColorHardware = 1;
                            loadedProfile.CanvasColorGlass = 4;
                            loadedProfile.CanvasColorGround = 3;
                            loadedProfile.CanvasColorWall = 3;
                            loadedProfile.CanvasColorDimension = 2;
                            loadedProfile.CanvasColorText = 7;
                        }


                        // An empty prefix or next number falls back to "DD" and "1001", so drawing
                        // numbering always has a value to start from.
                        if (string.IsNullOrEmpty(loadedProfile.DevDrawingPrefix)) loadedProfile.DevDrawingPrefix = "DD";
                        if (string.IsNullOrEmpty(loadedProfile.DevDrawingNextNumber)) loadedProfile.DevDrawingNextNumber = "1001";

                        companyProfile = loadedProfile;
                    }
                }
                catch { profileLoadFailed = true; }
            }
            // The static reference is set only after db has been loaded or defaulted. Design
            // settings load last, after both the database and the profile are in place.
            TestRunner.CurrentDatabase = db;
            LoadDesignLogicSettings();
        }


    }
}
