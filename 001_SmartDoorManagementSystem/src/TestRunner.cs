/*
 * Starts the program and holds the state of the main door-configuration window, a partial class
 * whose many control and flag fields are shared by its other methods. A start without a valid
 * licence session opens only the sign-in window. Otherwise the first command-line
 * argument decides what runs: a console-style test with no WPF application, one of two training
 * windows seeded with fixed sample models, or the normal window. Any exception that escapes is
 * written to a crash log and shown in a message box. The four size helpers read the width, height
 * and clearance text boxes and return the finished door size, giving up the clearance when it
 * would leave too little.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        private string dbFolder;
        private string dbPath;
        private DatabaseContainer db;
        /// <summary>
        /// Static, so one value is shared by every TestRunner instance and can be reached without
        /// an instance, unlike the private db field above.
        /// </summary>
        public static DatabaseContainer CurrentDatabase;
        private CompanyProfile companyProfile;
        private ComboBox cbRequirement;
        /// <summary>
        /// Returns the width clearance typed by the user, or 0 when the box is missing, empty, not
        /// a number, zero or negative. GetFinalWidth subtracts this value, so it can only shrink
        /// the width.
        /// </summary>
        public double GetWidthClearance()
        {
            double val = 0;

            // The text box may not exist yet, for example while the window is still being built.
            // In that case val stays 0 and the method returns 0 instead of throwing.
            if (txtWidthClearance != null)
                double.TryParse(txtWidthClearance.Text, out val);

            // Turns negative values into 0. NaN also fails the comparison and becomes 0. For
            // example, "-5" gives 0 and "12.5" gives 12.5.
            return val > 0 ? val : 0;
        }

        /// <summary>
        /// Same rules as GetWidthClearance, applied to the height clearance box.
        /// </summary>
        public double GetHeightClearance()
        {
            double val = 0;

            if (txtHeightClearance != null)
                double.TryParse(txtHeightClearance.Text, out val);

            return val > 0 ? val : 0;
        }

        /// <summary>
        /// Final width is the typed width minus the width clearance. An unreadable or missing width
        /// counts as 0, and the final width is then 0.
        /// </summary>
        public double GetFinalWidth()
        {
            double W = 0;

            if (txtWidth != null)
                double.TryParse(txtWidth.Text, out W);

            // The clearance is never negative, so final can never be larger than W.
            double c = GetWidthClearance();

            double final = W - c;

            // Uses 100 as the smallest accepted result. If subtracting would go below it, the
            // clearance is dropped and the raw width is returned. For example, 900 - 10 gives 890,
            // but 105 - 10 = 95 is under 100, so 105 is returned.
            return final >= 100 ? final : W;
        }

        /// <summary>
        /// Mirrors GetFinalWidth for height, using the height clearance.
        /// </summary>
        public double GetFinalHeight()
        {
            double H = 0;

            if (txtHeight != null)
                double.TryParse(txtHeight.Text, out H);

            double c = GetHeightClearance();

            double final = H - c;

            // For example, 2100 - 20 returns 2080, while 110 - 20 = 90 is under 100, so 110 is
            // returned unchanged.
            return final >= 100 ? final : H;
        }
        private ComboBox cbDoorType;
        private ComboBox cbLeafType;
        private ComboBox cbSkinType;
        private ComboBox cbCoreInfill;
        ComboBox cbHanding;
        private ComboBox cbTransomType;
        private ComboBox cbTransomGlassType;
        private ComboBox cbVisionType;
        private ComboBox cbVisionGlassType;
        private ComboBox cbVisionQty;
        private ComboBox cbVisionModel;
        private TextBox txtActiveLeafW;
        private ComboBox cbBottomType;
        private StackPanel transomGlassTypeInputPanel;
        private StackPanel visionGlassTypeInputPanel;
        private StackPanel visionQtyInputPanel;
        private StackPanel visionModelInputPanel;
        private StackPanel activeLeafWInputPanel;
        private StackPanel undercutInputPanel;
        private TextBox txtWidth, txtHeight;
        private TextBox txtWidthClearance;
        private TextBox txtHeightClearance;
        private Button btnClearance;
        Popup clearancePopup;
        TextBlock lblClearancePreview;
        Action updateClearanceAction;
        private TextBox txtJamb, txtUndercut, txtQnty, txtTransomH;
        private ComboBox txtTransomGlassThk;
        private TextBox txtVisW, txtVisH;
        private ComboBox txtVisionGlassThk;
        private StackPanel transomHInputPanel;
        private StackPanel transomGlassThkInputPanel;
        private StackPanel visionWInputPanel;
        private StackPanel visionHInputPanel;
        private StackPanel visionGlassThkInputPanel;
        private ComboBox cbMaterialType;
        bool isReloadingDatabaseDropdowns = false;
        bool isDatabaseDirty = false;
        ComboBox cbMaterialGrade, cbLeafMat, cbFrameMat;
        TextBlock lblTotalMaterialCost;
        private GroupBox cardHwSelect;
        private StackPanel panelHardwareRows;
        private TextBlock lblTotalHardwareSelectionCost;

        private RadioButton rbLaborPct, rbLaborRate;
        private TextBlock lblLaborWatermark;
        private TextBox txtLabor;
        private RadioButton rbMarkupPct, rbMarkupRate;
        private TextBlock lblMarkupWatermark;
        private TextBox txtMarkup;
        private TextBox txtPowderArea, txtPowderRate;
        private RadioButton rbInstallPct, rbInstallRate;
        private TextBlock lblInstallWatermark;
        private TextBox txtInstallation;
        private RadioButton rbTransPct, rbTransRate;
        private TextBlock lblTransWatermark;
        private TextBox txtTransportation;
        private RadioButton rbAddPct, rbAddRate;
        private TextBlock lblAddWatermark;
        private TextBox txtAdditional;
        private RadioButton rbWastagePct, rbWastageRate;
        private TextBlock lblWastageWatermark;
        private TextBox txtWastage;
        private CheckBox chkIncludeHw;
        private TextBlock lblLeafCost, lblFrameCost, lblOtherMaterialsCost, lblCoreCost, lblPowderCost, lblGlassCost, lblLaborCost, lblProdCost, lblMarginCost, lblHwCost, lblInstallationCost, lblTransportationCost, lblAdditionalCost, lblWastageCost, lblTotalCost;

        private Canvas doorCanvas;
        private Views.CadDoorViewportControl cadDoorViewport;
        private ScaleTransform scaleTransform;
        private TranslateTransform translateTransform;

        private DataGrid gridMaterials;
        private DataGrid gridHardware;
        private DataGrid gridGlass;
        private DataGrid gridInfill;
        private DataGrid gridOtherMaterials;
        private TabItem tabQuotation;
        private TabItem tabShopDrawing;
        private TabItem tabDevDrawing;

        private TextBlock lblAppHeaderTitle;
        private Button btnProfile;
        private Popup _profilePopup;

        private ComboBox txtQuoteClientName;
        private TextBox txtQuoteProjectName;
        private TextBox txtQuoteNo, txtQuoteDate, txtQuoteAddress, txtQuoteGstPercent;
        private CheckBox chkIncludeGst;
        private CheckBox chkPrintReq, chkPrintDoorType, chkPrintLeafType, chkPrintBottomType, chkPrintSkinType, chkPrintCoreInfill, chkPrintHanding, chkPrintTransomType, chkPrintVisionType, chkPrintVisionPanelType, chkPrintDoorSize, chkPrintVisionSize, chkPrintGlassThk, chkPrintMatType, chkPrintMatGrade, chkPrintLeafThk, chkPrintFrameThk;

        private CheckBox chkDevDrawReq, chkDevDrawDoorType, chkDevDrawLeafType, chkDevDrawBottomType, chkDevDrawSkinType, chkDevDrawCoreInfill, chkDevDrawHanding, chkDevDrawTransomType, chkDevDrawVisionType, chkDevDrawVisionPanelType, chkDevDrawDoorSize, chkDevDrawVisionSize, chkDevDrawGlassThk, chkDevDrawMatType, chkDevDrawMatGrade, chkDevDrawLeafThk, chkDevDrawFrameThk, chkDevDrawQnty;
        private ComboBox cbDevTextColor;
        private TextBox txtDevTextHeight;

        private TextBox txtDeclaration1, txtDeclaration2;
        private CheckBox chkUseDec1, chkUseDec2;
        private DataGrid gridQuoteItems;
        
        private ComboBox cbColorFrame, cbColorLeaf, cbColorHardware, cbColorGlass, cbColorGround, cbColorWall, cbColorDimension, cbColorText;
        private ComboBox cbCanvasColorFrame, cbCanvasColorLeaf, cbCanvasColorHardware, cbCanvasColorGlass, cbCanvasColorGround, cbCanvasColorWall, cbCanvasColorDimension, cbCanvasColorText;
        private bool isSyncingColors = false;
        private CheckBox chkSdDoorProfileDim, chkSdDoorProfileName, chkSdHardwaresDim, chkSdHardwaresName, chkSdVisionPanelDim, chkSdVisionPanelName;
        private bool isUpdatingSdDoorProfile = false;
        private CheckBox chkCanvasDoorProfileDim, chkCanvasDoorProfileName, chkCanvasHardwaresDim, chkCanvasHardwaresName, chkCanvasVisionPanelDim, chkCanvasVisionPanelName;
        private bool isUpdatingCanvasDoorProfile = false;
        private bool isSyncingDimNaming = false;
        
        private bool isToolbarExpanded = false;
        private Border toolsContentBorder;
        private Border dragHandleLine;
        private Border dragHandleBorder;
        private StackPanel toolbarContainer;

        private ComboBox txtSdClientName;
        private TextBox txtSdProjectName;
        private TextBox txtSdNo;
        private TextBox txtSdDate;
        private TextBox txtSdTitle;
        private TextBox txtSdProjectCode;
        private DataGrid gridShopDrawingItems;

        private ComboBox txtDevClientName;
        private TextBox txtDevProjectName;
        private TextBox txtDevNo;
        private TextBox txtDevDate;
        private TextBox txtDevAddress;

        private CheckBox chkEnablePartsMarking;
        private CheckBox chkPartMarkingHanding;
        private ComboBox cbPartMarkingFormat;
        private TextBox txtPartMarkingCustomFormat;
        private ComboBox cbPartMarkingMode;
        private TextBox txtPartMarkingTextHeight;

        private DataGrid gridDevDrawingItems;
        private TabItem tabCalculator;
        private TabItem tabInventory;
        private TabItem tabDesignLogic;

        private TextBlock txtQuoteBadge;
        private TextBlock txtSdBadge;
        private TextBlock txtDevBadge;

        private DesignLogicSettings designLogic;
        private bool isCliMode = false;
        private Button btnThemeToggle;
        private Button btnSettings;
        private TabControl tabControl;
        private ComboBox cbDlCategory;
        private ComboBox cbDlBrand;
        private ComboBox cbDlModel;
        private ComboBox cbDlVerticalAnchor;
        private TextBox txtDlVerticalOffset;
        private TextBox txtDlHorizontalOffset;
        private ComboBox cbDlHwCategory;
        private ComboBox cbDlHwType;
        private ComboBox cbDlHwBrand;
        private ListBox lbHwModels;
        private TextBox txtDlGlassMinTop;
        private TextBox txtDlGlassMinBottom;
        private TextBox txtDlGlassMinSides;
        private TextBox txtDlGlassPanelHeight;
        private TextBox txtDlHingeTop;
        private TextBox txtDlHingeBottom;
        private TextBox txtDlHingeTopSecond;
        private TextBox txtDlTopClearance;
        private TextBox txtDlSideClearance;
        private TextBox txtDlBottomClearance;
        private TextBox txtDlLeafBetweenGap;
        private TextBox txtDlFrameFaceWidth;
        private TextBox txtDlLockDefaultHeight;
        private TextBox txtDlHandleDefaultHeight;
        private StackPanel panelDlHwClearances;

        /// <summary>
        /// WPF windows and the Application object must run on a single-threaded apartment thread.
        /// Main creates both directly, so the attribute is required here.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Every start needs a valid session first. Without one only the sign-in window
                // opens, and a sign-in then opens the main window whatever the arguments were.
                if (!new Services.LicensingService().IsSessionValid(out _))
                {
                    new Application().Run(new Views.AuthWindow());
                }
                // Only args[0] picks the mode, and the checks are tested in order. A null or empty
                // array, or an unknown first argument, falls through to the normal window.
                else if (args != null && args.Length > 0 && args[0] == "--cli")
                {
                    // The static flag is set before the window is constructed, so anything that
                    // reads it during construction already sees CLI mode.
                    staticIsCliMode = true;
                    // No Application is created and Run is never called on this path. The window
                    // is built only so RunCliTest can be called on it.
                    TestRunner runner = new TestRunner();
                    runner.RunCliTest();
                }
                else if (args != null && args.Length > 0 && args[0] == "--train")
                {
                    // Each training path creates its own Application, and app.Run below blocks
                    // until the training window closes.
                    Application app = new Application();
                    // "--hw" as the second argument opens the hardware training window. Any other
                    // second argument, or none, opens the door training window.
                    if (args.Length > 1 && args[1] == "--hw")
                    {
                        // Every run gets a fresh Guid Id, so two saved JSON files never share an
                        // Id.
                        HardwareModelDesign hwModel = new HardwareModelDesign() { 
                            Id = Guid.NewGuid().ToString(), 
                            Category = "Hinges", 
                            Brand = "DORMA", 
                            ModelName = "TEST_HW", 
                            DwgFilePath = @"D:\PELBEDOR\Drawings\STANDARD DRAWING\DOORS\DORMA HARDWARE\DORMA HARDWARE.dxf",
                            DoorModelId = "dummy-door-id" // Simulate door-assigned
                        };
                        // The door's Id matches hwModel.DoorModelId, so the hardware model refers
                        // to a door that really exists in cfg.DoorModels.
                        var doorModels = new List<DoorModelDesign> { new DoorModelDesign { Id = "dummy-door-id", DoorType = "Swinging Door", DoorLeafType = "SINGLE" } };
                        DesignLogicSettings cfg = new DesignLogicSettings { DoorModels = doorModels };
                        // When the window hands back a trained model, it is written as indented
                        // JSON. The relative file name resolves against the current working
                        // directory, and WriteAllText replaces any earlier file.
                        var hwWin = new HardwareModelTrainingWindow(hwModel, cfg, (m) => {
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
                            System.IO.File.WriteAllText("trained_test_hw_model.json", json);
                        }, false);
                        app.Run(hwWin);
                    }
                    else
                    {
                        // Both flags read args[1], so at most one of them can be true.
                        bool isVp = args.Length > 1 && args[1] == "--vp";
                        bool isLnH = args.Length > 1 && args[1] == "--leaf-and-half";
                        // Sample values for each mode. "--vp" gives Frame type, Single leaf,
                        // Single skin, honey comp core. "--leaf-and-half" gives Swinging Door,
                        // LEAF & HALF, Flush, Honeycomb. With no flag the result is Swinging Door,
                        // SINGLE, Flush, Honeycomb. Direction is always LH.
                        DoorModelDesign model = new DoorModelDesign
                        {
                            Id = Guid.NewGuid().ToString(),
                            DoorType = isVp ? "Frame type" : "Swinging Door",
                            DoorLeafType = isLnH ? "LEAF & HALF" : (isVp ? "Single" : "SINGLE"),
                            DoorSkinType = isVp ? "Single" : "Flush",
                            CoreInfill = isVp ? "honey comp" : "Honeycomb",
                            DwgFilePath = @"D:\PELBEDOR\Drawings\STANDARD DRAWING\DOORS\DORMA HARDWARE\DORMA HARDWARE.dxf",
                            Direction = "LH"
                        };
                        // The file name depends only on isVp. The leaf-and-half run and the
                        // default run both write trained_test_model.json, so each overwrites the
                        // other's output.
                        var win = new DoorModelTrainingWindow(model, (m) => {
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(m, Newtonsoft.Json.Formatting.Indented);
                            string filename = isVp ? "trained_test_vp_model.json" : "trained_test_model.json";
                            System.IO.File.WriteAllText(filename, json);
                        }, null, false);
                        app.Run(win);
                    }
                }
                else
                {
                    // Normal start. It also covers a "--train" that is missing, since that falls
                    // here only when args[0] matches neither mode.
                    Application app = new Application();
                    new Services.LicensingService().PerformBackgroundVerificationAsync();
                    ShowMainWindow();
                    app.Run();
                }
            }
            catch (Exception ex)
            {
                // The catch covers everything above, including exceptions that escape app.Run
                // while a window is open. The log goes to the application's base directory, not
                // the working directory used by the training outputs.
                string errLog = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash_log.txt");
                // WriteAllText overwrites, so the log holds only the most recent crash.
                System.IO.File.WriteAllText(errLog, ex.ToString());
                // The box repeats the message and stack trace already written to the log, and
                // names the log path so the user can find it.
                MessageBox.Show("APPLICATION CRASHED:\n\nError: " + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace + "\n\nDetails saved to: " + errLog, "Fatal Startup Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a new main window and makes it the application's MainWindow, which UpdateService
        /// needs for its banner. The update check runs once the window has been shown. Used by the
        /// normal start and by a sign-in.
        /// </summary>
        public static void ShowMainWindow()
        {
            TestRunner runner = new TestRunner();
            Application.Current.MainWindow = runner;
            runner.ContentRendered += (s, e) => new Services.UpdateService().CheckAndApplyUpdatesAsync();
            runner.Show();
        }
    }
}
