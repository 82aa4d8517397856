/*
 * Trains a hardware model's DXF once per door part on DoorModelTrainingWindow's step engine for
 * "Hardware: " parts: top end, hinge or lock side, ground, then the part and its two bend views.
 * The hardware model becomes a working door model holding one "Hardware: <category> | <door part>"
 * custom part per door part, seeded from the saved PartTrainings; the category in the name makes
 * hinges and closers ask for the hinge side. A picker ties the model to one of the design logic's
 * door models, named as the hardware list names them. Save runs the door window's own save, folds
 * each part's marked lines into its saved indices, and converts every part into a
 * HardwarePartTraining the way the shop-drawing hardware lookup converts a part (top bends become
 * top cutouts, side bends bottom cutouts), keeping the bend views under their own names as well.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static SmartDoorManagementSystem.TestRunner;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        // The door parts a hardware model is trained against, named as the drawing code looks them up.
        private static readonly string[] hardwareDoorParts = { "Cover Skin", "Base Skin", "Active Cover", "Active Base", "Inactive Cover", "Inactive Base", "Frame Left", "Frame Right", "Frame Header", "Frame Bottom" };

        /// <summary>
        /// Builds the hardware trainer: the working door model carries the hardware's id, name and
        /// drawing, and onSave replaces the door save callback.
        /// </summary>
        protected DoorModelTrainingWindow(HardwareModelDesign hw, DesignLogicSettings designLogic, Action<HardwareModelDesign> onSaveHardware, bool isStylingEditMode)
            : this(new DoorModelDesign { Id = hw.Id, ModelName = hw.ModelName, DwgFilePath = hw.DwgFilePath, CustomParts = new List<DoorModelDesign.CustomPartDesign>(Array.ConvertAll(hardwareDoorParts, p => ToHardwarePart(hw, p))) }, null, designLogic, isStylingEditMode)
        {
            var doorModels = designLogic?.DoorModels ?? new List<DoorModelDesign>();
            var cbDoorModel = new ComboBox { Height = 26, Margin = new Thickness(0, 0, 0, 10) };
            foreach (var dm in doorModels)
            {
                // "<name> - <type> (<leaf>)", or the name alone when it already holds that label.
                string mName = (dm.ModelName ?? "").Trim();
                string dType = string.Format("{0} ({1})", dm.DoorType ?? "", dm.DoorLeafType ?? "").Trim();
                cbDoorModel.Items.Add(string.IsNullOrEmpty(mName) ? dType : (mName.IndexOf(dType, StringComparison.OrdinalIgnoreCase) >= 0 ? mName : mName + " - " + dType));
            }
            cbDoorModel.SelectedIndex = doorModels.FindIndex(dm => string.Equals(dm.Id, hw.DoorModelId, StringComparison.OrdinalIgnoreCase));
            var host = (Panel)customPartsPanel.Parent;
            host.Children.Insert(host.Children.IndexOf(customPartsPanel), new StackPanel { Children = { new TextBlock { Text = "Door Model", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0, 6, 0, 3) }, cbDoorModel } });

            onSave = m =>
            {
                hw.ModelName = m.ModelName;
                hw.DwgFilePath = m.DwgFilePath;
                hw.Timestamp = m.Timestamp;
                if (cbDoorModel.SelectedIndex >= 0)
                {
                    hw.DoorModelId = doorModels[cbDoorModel.SelectedIndex].Id;
                    hw.DoorModelName = cbDoorModel.SelectedItem.ToString();
                }
                hw.PartTrainings = m.CustomParts.ConvertAll(cp => new HardwarePartTraining
                {
                    DoorPartName = cp.PartName.Substring(cp.PartName.LastIndexOf("| ") + 2),
                    IsTrained = cp.SelectionInfo.IsSelected,
                    TopDirectionLineIndex = cp.SelectionInfo.TopDirectionLineIndex,
                    HingeOrLockSideLineIndex = cp.SelectionInfo.SideDirectionLineIndex,
                    BottomSideLineIndex = cp.SelectionInfo.BottomSideLineIndex,
                    SideViewLeafFaceLineIndex = cp.SelectionInfo.SideViewLeafFaceLineIndex,
                    PartIndices = cp.SelectionInfo.SelectedIndices,
                    TopCutoutIndices = cp.SelectionInfo.TopBendingIndices,
                    BottomCutoutIndices = cp.SelectionInfo.SideBendingIndices,
                    // The shop drawing's top and side views read the bend views under these names.
                    TopBendingIndices = cp.SelectionInfo.TopBendingIndices,
                    SideBendingIndices = cp.SelectionInfo.SideBendingIndices
                });
                onSaveHardware(hw);
            };
        }

        /// <summary>
        /// The custom part for one door part, carrying that part's saved training back into the
        /// selection fields the step engine reads.
        /// </summary>
        private static DoorModelDesign.CustomPartDesign ToHardwarePart(HardwareModelDesign hw, string doorPart)
        {
            var pt = (hw.PartTrainings != null ? hw.PartTrainings.Find(p => string.Equals(p.DoorPartName, doorPart, StringComparison.OrdinalIgnoreCase)) : null) ?? new HardwarePartTraining();
            return new DoorModelDesign.CustomPartDesign
            {
                PartName = "Hardware: " + hw.Category + " | " + doorPart,
                Relation = "Hardware",
                SelectionInfo = new PartSelectionInfo
                {
                    IsSelected = pt.IsTrained,
                    Details = pt.IsTrained ? "Trained" : "Not Trained",
                    TopDirectionLineIndex = pt.TopDirectionLineIndex,
                    SideDirectionLineIndex = pt.HingeOrLockSideLineIndex,
                    BottomSideLineIndex = pt.BottomSideLineIndex,
                    SideViewLeafFaceLineIndex = pt.SideViewLeafFaceLineIndex,
                    SelectedIndices = pt.PartIndices,
                    TopBendingIndices = pt.TopCutoutIndices,
                    SideBendingIndices = pt.BottomCutoutIndices
                }
            };
        }
    }

    /// <summary>
    /// Hardware model trainer; see the constructor above for how it reuses the door trainer.
    /// </summary>
    public class HardwareModelTrainingWindow : DoorModelTrainingWindow
    {
        public HardwareModelTrainingWindow(HardwareModelDesign model, DesignLogicSettings designLogic, Action<HardwareModelDesign> onSave, bool isStylingEditMode)
            : base(model, designLogic, onSave, isStylingEditMode)
        {
        }
    }
}
