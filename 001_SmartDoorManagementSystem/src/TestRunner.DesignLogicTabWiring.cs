/*
 * Joins the Design Logic tab that CreateDesignLogicTabContent builds in code with the handlers of
 * its earlier controller (SetupDesignLogicTrainingUI and the named handlers of TestRunner.UI.cs):
 * the controls they share as fields, the lock state that is saved with the design logic, and the
 * two helpers those handlers call. Controls of the earlier XAML layout that the built tab lacks
 * stay null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        private ListBox lbDoorModels, lbVPModels, lbTransomModels, lbSdModels;
        private ComboBox cbDlDoorType, cbDlLeafType, cbDlSkinType, cbDlCoreInfill, cbDlBottomType;
        private ComboBox cbDlVPType, cbDlVPGlassType, cbDlVPCoreInfill, cbDlTransomType, cbDlTransomInfill;
        private ComboBox cbDlSdCategory, cbDlSdDoorType, cbDlSdSelection, cbDlSdCoreInfill, cbDlSdSkinType, cbDlSdBottomType;
        private StackPanel stackPanelSdDoorType, stackPanelSdSel, stackPanelSdCoreInfill, stackPanelSdSkinType, stackPanelSdBottomType;
        private ComboBox cbFilterHwCategory, cbFilterHwType, cbFilterHwModel, cbFilterHwDoorModel;
        private System.Windows.Controls.Primitives.Popup hwFilterPopup;
        private TextBlock lblHwFilterCount;
        private Button btnHwFilter, btnResetHwFilter, btnLockUnlock, btnEditModel;
        private Button btnSaveVPModel, btnEditVP, btnDeleteVP, btnSaveTransomModel, btnEditTransom, btnDeleteTransom, btnSaveHwModel, btnEditHw, btnDeleteHw;

        /// <summary>
        /// The hardware models shown in lbHwModels, in the same order, so a row index picks its
        /// model. isUpdatingHwFilters is set while the filter combos are rebuilt.
        /// </summary>
        private List<HardwareModelDesign> filteredHardwareModels = new List<HardwareModelDesign>();
        private bool isUpdatingHwFilters;

        // Parts of the earlier XAML layout that the built tab does not have.
        private UIElement gridDlDoorForm, panelDlButtons, gridDynamicEngineParams;
        private MenuItem MenuItemLockDesignLogicDoor;
        private Action<object, RoutedEventArgs, string> rbDlFilterCategory_Checked;
        private RoutedEventHandler rbDlFilterCategory_Unchecked;
        private Action updateDesignLogicLivePreview;

        /// <summary>
        /// Stores the lock of the Design Logic page in designLogic and saves design_logic.json.
        /// </summary>
        private void SaveLockedState(bool isLocked)
        {
            designLogic.IsLocked = isLocked;
            SaveDesignLogicSettings();
        }

        /// <summary>
        /// Enables or disables a control, and with it everything inside; a part the layout does
        /// not have (null) is skipped.
        /// </summary>
        private void SetControlsEnabled(UIElement element, bool isEnabled)
        {
            if (element != null) element.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Adds val under category cat to the design-logic list of the given kind ("Brand",
        /// "Type" or otherwise model names) and saves. A value already there in any letter case is
        /// reported and gives false, so the asking dialog stays open.
        /// </summary>
        private bool TryAddDlHardwareListItem(string kind, string cat, string val)
        {
            var lists = kind == "Brand" ? designLogic.HardwareBrandNames : kind == "Type" ? designLogic.HardwareTypeNames : designLogic.HardwareModelNames;
            if (!lists.ContainsKey(cat)) lists[cat] = new List<string>();
            if (lists[cat].Exists(v => string.Equals(v, val, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show($"{kind} '{val}' already exists for {cat}.", "Duplicate", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            lists[cat].Add(val);
            SaveDesignLogicSettings();
            return true;
        }
    }
}
