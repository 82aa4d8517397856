/*
 * Resets the part-selection buttons to a neutral colour scheme, fills blank fields of a door model
 * design with default values, builds a model name from the current model's first templates, and
 * sets up the shop-drawing specification area. SetupShopDrawingSpecificationSection stores the
 * parent panel, applies defaults to currentModel, creates the profiles container once, and then
 * calls RefreshSpecificationPanel. The fields currentModel, specificationParentPanel and
 * specificationProfilesContainer are shared with the rest of the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Gives every fixed selection button the same slate background and white text. The null
        /// checks let this run even when a button has not been created.
        /// </summary>
        private void ResetButtonStyles()
        {
            SolidColorBrush normalBg = new SolidColorBrush(Color.FromRgb(55, 65, 81));
            SolidColorBrush normalFg = Brushes.White;

            if (btnSelectCover != null) { btnSelectCover.Background = normalBg; btnSelectCover.Foreground = normalFg; }
            if (btnSelectBase != null) { btnSelectBase.Background = normalBg; btnSelectBase.Foreground = normalFg; }
            if (btnSelectActiveCover != null) { btnSelectActiveCover.Background = normalBg; btnSelectActiveCover.Foreground = normalFg; }
            if (btnSelectActiveBase != null) { btnSelectActiveBase.Background = normalBg; btnSelectActiveBase.Foreground = normalFg; }
            if (btnSelectInactiveCover != null) { btnSelectInactiveCover.Background = normalBg; btnSelectInactiveCover.Foreground = normalFg; }
            if (btnSelectInactiveBase != null) { btnSelectInactiveBase.Background = normalBg; btnSelectInactiveBase.Foreground = normalFg; }
            if (btnSelectFrameLeft != null) { btnSelectFrameLeft.Background = normalBg; btnSelectFrameLeft.Foreground = normalFg; }
            if (btnSelectFrameRight != null) { btnSelectFrameRight.Background = normalBg; btnSelectFrameRight.Foreground = normalFg; }
            if (btnSelectFrameHeader != null) { btnSelectFrameHeader.Background = normalBg; btnSelectFrameHeader.Foreground = normalFg; }
            if (btnSelectVPTop != null) { btnSelectVPTop.Background = normalBg; btnSelectVPTop.Foreground = normalFg; }
            if (btnSelectVPSide != null) { btnSelectVPSide.Background = normalBg; btnSelectVPSide.Foreground = normalFg; }
            if (btnSelectVPCutout != null) { btnSelectVPCutout.Background = normalBg; btnSelectVPCutout.Foreground = normalFg; }
            if (btnSelectVPCoverCutout != null) { btnSelectVPCoverCutout.Background = normalBg; btnSelectVPCoverCutout.Foreground = normalFg; }
            if (btnSelectVPBaseCutout != null) { btnSelectVPBaseCutout.Background = normalBg; btnSelectVPBaseCutout.Foreground = normalFg; }

            // Custom buttons whose key starts with "Hardware: " get an indigo background instead
            // of the neutral one, so hardware entries look different from other parts. All custom
            // buttons get white text.
            if (customPartButtons != null)
            {
                foreach (var kvp in customPartButtons)
                {
                    if (kvp.Key.StartsWith("Hardware: "))
                    {
                        kvp.Value.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229)); // Indigo
                    }
                    else
                    {
                        kvp.Value.Background = normalBg;
                    }
                    kvp.Value.Foreground = normalFg;
                }
            }

            // Runs after every button has been reset, so whatever it sets is not overwritten by
            // the reset above.
            UpdateShopDrawingButtonsStyle();
        }

        // ==========================================
        // SPECIFICATION METHODS
        // ==========================================
        private void InitializeSpecificationProperties(TestRunner.DoorModelDesign m)
        {
            // Only null or empty fields are replaced and existing values are kept, so calling this
            // again on the same design changes nothing more. The widths are stored as strings,
            // such as "50" and "100".
            if (m == null) return;

            // Frame defaults
            if (string.IsNullOrEmpty(m.FrameProfile_DoorType)) m.FrameProfile_DoorType = "SINGLE";
            if (string.IsNullOrEmpty(m.FrameProfile_CoreInfill)) m.FrameProfile_CoreInfill = "Honey Comb";
            if (string.IsNullOrEmpty(m.FrameProfile_FrameFaceWidth)) m.FrameProfile_FrameFaceWidth = "50";
            if (string.IsNullOrEmpty(m.FrameProfile_FrameJambWidth)) m.FrameProfile_FrameJambWidth = "100";

            // Vision defaults
            if (string.IsNullOrEmpty(m.VisionProfile_CoreInfill)) m.VisionProfile_CoreInfill = "Honey Comb";
            if (string.IsNullOrEmpty(m.VisionProfile_DoorSkinType)) m.VisionProfile_DoorSkinType = "Double Skin";
            if (string.IsNullOrEmpty(m.VisionProfile_GlassPanelType)) m.VisionProfile_GlassPanelType = "Frame type";
            if (string.IsNullOrEmpty(m.VisionProfile_VisionGlassType)) m.VisionProfile_VisionGlassType = "Single";

            // Door defaults
            if (string.IsNullOrEmpty(m.DoorProfile_DoorType)) m.DoorProfile_DoorType = "SINGLE";
            if (string.IsNullOrEmpty(m.DoorProfile_CoreInfill)) m.DoorProfile_CoreInfill = "Honey Comb";
            if (string.IsNullOrEmpty(m.DoorProfile_DoorSkinType)) m.DoorProfile_DoorSkinType = "Double Skin";
        }

        /// <summary>
        /// Uses only the first entry of each template list, and a null or empty list gives "None".
        /// For example, one frame template with DoorType "SINGLE", no vision templates and a door
        /// template with DoorType "DOUBLE" give "Spec (Frame: SINGLE, Vision: None, Door: DOUBLE)".
        /// Any existing model name is overwritten.
        /// </summary>
        private void UpdateSpecificationModelName()
        {
            if (currentModel == null) return;

            string frameType = (currentModel.FrameTemplates != null && currentModel.FrameTemplates.Count > 0) ? currentModel.FrameTemplates[0].DoorType : "None";
            string visionType = (currentModel.VisionTemplates != null && currentModel.VisionTemplates.Count > 0) ? currentModel.VisionTemplates[0].GlassPanelType : "None";
            string doorType = (currentModel.DoorTemplates != null && currentModel.DoorTemplates.Count > 0) ? currentModel.DoorTemplates[0].DoorType : "None";

            currentModel.ModelName = $"Spec (Frame: {frameType}, Vision: {visionType}, Door: {doorType})";
        }

        private void SetupShopDrawingSpecificationSection(StackPanel parent)
        {
            // Keeps the parent panel in a field so other methods can reach it later.
            specificationParentPanel = parent;
            // Defaults are applied before the refresh, so the panel shows filled-in values instead
            // of blanks.
            InitializeSpecificationProperties(currentModel);

            // The container is created and added only on the first call. Later calls reuse it,
            // even if they pass a different parent, so it stays in the first panel and is not
            // added twice.
            if (specificationProfilesContainer == null)
            {
                specificationProfilesContainer = new StackPanel();
                parent.Children.Add(specificationProfilesContainer);
            }

            RefreshSpecificationPanel();
        }
    }
}
