/*
 * Holds one company's editable profile and drawing preferences as plain read-write properties, and
 * gives each of them a starting value in the constructor. Code that reads this class gets the
 * contact text, image paths, document numbering, per-field display switches for two kinds of
 * drawing, colour indices and quotation declaration texts from one object. No property is
 * validated or computed here. Every value is stored exactly as it is set, and the only logic is
 * the assignment of defaults when a new instance is built.
 */
using System;
using System.Xml.Serialization;

namespace SmartDoorManagementSystem
{
    /// <summary>
    /// The class has a public parameterless constructor and only public get/set properties, which
    /// is the shape XmlSerializer needs to rebuild an instance from XML.
    /// </summary>
    public class CompanyProfile
    {
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        /// <summary>
        /// The three image paths are plain strings and are not checked here, so a missing or bad
        /// file shows up only where the path is used.
        /// </summary>
        public string LogoPath { get; set; }
        public string StampPath { get; set; }
        public string SignaturePath { get; set; }
        public string QuotationPrefix { get; set; }
        /// <summary>
        /// The next numbers are strings, not ints, so text such as "0042" keeps its leading zeros.
        /// Nothing in this class increments them or checks that they are numeric.
        /// </summary>
        public string QuotationNextNumber { get; set; }
        /// <summary>
        /// The constructor never sets this property, so a new profile starts with template id 0.
        /// </summary>
        public int QuotationTemplateId { get; set; }
        public string ShopDrawingPrefix { get; set; }
        public string ShopDrawingNextNumber { get; set; }
        public string DevDrawingPrefix { get; set; }
        public string DevDrawingNextNumber { get; set; }

        // Shop Drawing Config Checkboxes
        public bool ShowReq { get; set; }
        public bool ShowDoorType { get; set; }
        public bool ShowLeafType { get; set; }
        public bool ShowBottomType { get; set; }
        public bool ShowSkinType { get; set; }
        public bool ShowCoreInfill { get; set; }
        public bool ShowHanding { get; set; }
        public bool ShowTransomType { get; set; }
        public bool ShowVisionType { get; set; }
        public bool ShowVisionPanelType { get; set; }
        public bool ShowDoorSize { get; set; }
        public bool ShowVisionSize { get; set; }
        public bool ShowGlassThk { get; set; }
        public bool ShowMatType { get; set; }
        public bool ShowMatGrade { get; set; }
        public bool ShowLeafThk { get; set; }
        public bool ShowFrameThk { get; set; }

        // Development Drawing Config Checkboxes
        public bool DevShowReq { get; set; }
        public bool DevShowDoorType { get; set; }
        public bool DevShowLeafType { get; set; }
        public bool DevShowBottomType { get; set; }
        public bool DevShowSkinType { get; set; }
        public bool DevShowCoreInfill { get; set; }
        public bool DevShowHanding { get; set; }
        public bool DevShowTransomType { get; set; }
        public bool DevShowVisionType { get; set; }
        public bool DevShowVisionPanelType { get; set; }
        public bool DevShowDoorSize { get; set; }
        public bool DevShowVisionSize { get; set; }
        public bool DevShowGlassThk { get; set; }
        public bool DevShowMatType { get; set; }
        public bool DevShowMatGrade { get; set; }
        public bool DevShowLeafThk { get; set; }
        public bool DevShowFrameThk { get; set; }
        public bool DevShowQnty { get; set; }
        /// <summary>
        /// Nothing here enforces the 0 to 4 range, so any other integer is stored unchanged.
        /// </summary>
        public int DevTextColorIndex { get; set; }  // 0=Black, 1=White, 2=Red, 3=Blue, 4=Green
        public double DevTextHeight { get; set; }    // mm units

        /// <summary>
        /// The class itself does not tie this number to Declaration1 or Declaration2. It defaults
        /// to 1, and the mapping belongs to whatever code reads it.
        /// </summary>
        public int SelectedDeclaration { get; set; }
        public string Declaration1 { get; set; }
        public string Declaration2 { get; set; }


        
        // Common Client Name Suggestions
        public System.Collections.Generic.List<string> ClientNames { get; set; }

        // Shop Drawing Color Settings (AutoCAD Color Index)
        public int ShopDrawingColorFrame { get; set; }
        public int ShopDrawingColorLeaf { get; set; }
        public int ShopDrawingColorHardware { get; set; }
        public int ShopDrawingColorGlass { get; set; }
        public int ShopDrawingColorGround { get; set; }
        public int ShopDrawingColorWall { get; set; }
        public int ShopDrawingColorDimension { get; set; }
        public int ShopDrawingColorText { get; set; }

        // Canvas Color Settings
        public int CanvasColorFrame { get; set; }
        public int CanvasColorLeaf { get; set; }
        public int CanvasColorHardware { get; set; }
        public int CanvasColorGlass { get; set; }
        public int CanvasColorGround { get; set; }
        public int CanvasColorWall { get; set; }
        public int CanvasColorDimension { get; set; }
        public int CanvasColorText { get; set; }
        
        /// <summary>
        /// For each of three element groups there is one flag for dimensions and one for names, so
        /// each can be shown or hidden on its own.
        /// </summary>
        public bool SdDoorProfileDim { get; set; }
        public bool SdDoorProfileName { get; set; }
        public bool SdHardwaresDim { get; set; }
        public bool SdHardwaresName { get; set; }
        public bool SdVisionPanelDim { get; set; }
        public bool SdVisionPanelName { get; set; }

        /// <summary>
        /// Every property except QuotationTemplateId gets an explicit value here, so a new instance
        /// is complete before any stored settings are applied.
        /// </summary>
        public CompanyProfile()
        {
            // Default Values
            CompanyName = "Your Company Name";
            Address = "123 Industrial Area, City, State - 000000";
            Phone = "+91 00000 00000";
            Email = "info@yourcompany.com";
            Website = "www.yourcompany.com";
            // Empty strings, not null, so string operations on these paths work before any image
            // has been chosen.
            LogoPath = "";
            StampPath = "";
            SignaturePath = "";
            QuotationPrefix = "QT";
            QuotationNextNumber = "1001";
            ShopDrawingPrefix = "SD";
            ShopDrawingNextNumber = "1001";
            DevDrawingPrefix = "DD";
            DevDrawingNextNumber = "1001";

            // Default Shop Drawing colors (AutoCAD Colors)
            ShopDrawingColorFrame = 4;
            ShopDrawingColorLeaf = 7;
            ShopDrawingColorHardware = 1;
            ShopDrawingColorGlass = 4;
            ShopDrawingColorGround = 3;
            ShopDrawingColorWall = 3;
            ShopDrawingColorDimension = 2;
            ShopDrawingColorText = 7;

            // Default Canvas colors
            CanvasColorFrame = 4;
            CanvasColorLeaf = 7;
            CanvasColorHardware = 1;
            CanvasColorGlass = 4;
            CanvasColorGround = 3;
            CanvasColorWall = 3;
            CanvasColorDimension = 2;
            CanvasColorText = 7;

            // Creating the list here is what lets callers add names without checking for null
            // first.
            ClientNames = new System.Collections.Generic.List<string>();

            // Default Shop Drawing Configs
            ShowReq = true;
            ShowDoorType = true;
            ShowLeafType = true;
            ShowBottomType = true;
            ShowSkinType = true;
            ShowCoreInfill = true;
            ShowHanding = true;
            ShowTransomType = true;
            ShowVisionType = true;
            ShowVisionPanelType = true;
            ShowDoorSize = true;
            ShowVisionSize = true;
            ShowGlassThk = true;
            ShowMatType = true;
            ShowMatGrade = true;
            ShowLeafThk = true;
            ShowFrameThk = true;

            // Default Development Drawing Configs
            DevShowReq = true;
            DevShowDoorType = true;
            DevShowLeafType = true;
            DevShowBottomType = true;
            DevShowSkinType = true;
            DevShowCoreInfill = true;
            DevShowHanding = true;
            DevShowTransomType = true;
            DevShowVisionType = true;
            DevShowVisionPanelType = true;
            DevShowDoorSize = true;
            DevShowVisionSize = true;
            DevShowGlassThk = true;
            DevShowMatType = true;
            DevShowMatGrade = true;
            DevShowLeafThk = true;
            DevShowFrameThk = true;
            DevShowQnty = true;
            // The existing comments map index 2 to Red, which matches the trailing note.
            DevTextColorIndex = 2;                              // Red
            DevTextHeight = 50;                                 // 50mm default
            SelectedDeclaration = 1;
            // Both declarations are ordinary editable strings, so the wording can be changed per
            // company without any code change.
            Declaration1 = "This quotation is valid for 30 days from the date of issue. Prices are subject to change without prior notice. GST / taxes as applicable will be charged extra. Please confirm the order in writing.";
            Declaration2 = "All items are manufactured to standard specification. Delivery time is 4-6 weeks from order confirmation.";

            // Defaults for Shop Drawing CAD blocks
            SdDoorProfileDim = true;
            // This is the only CAD block switch that starts off: door profile names are hidden by
            // default while their dimensions are shown.
            SdDoorProfileName = false;
            SdHardwaresDim = true;
            SdHardwaresName = true;
            SdVisionPanelDim = true;
            SdVisionPanelName = true;
        }
    }
}
