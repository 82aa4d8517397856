/*
 * Rebuilds the leaf and frame material combo boxes from db.MaterialPrices, keeping only rows whose
 * type and grade match the current type and grade selections, ignoring case. Each match goes into
 * both lists as a pair of display text and row, so a given row has the same index in both lists.
 * Previous selections are matched by Id and restored; otherwise defaults are chosen. Nothing
 * happens while isReloadingDatabaseDropdowns is set or while any of the four combo boxes is null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem {
    public partial class TestRunner : Window {
        private void ReloadMaterialPricesList() {
            if (isReloadingDatabaseDropdowns)
                return;

            if (cbLeafMat == null || cbFrameMat == null || cbMaterialType == null || cbMaterialGrade == null)
                return;

            string selType = cbMaterialType.SelectedItem != null ? cbMaterialType.SelectedItem.ToString() : "";
            string selGrade = cbMaterialGrade.SelectedItem != null ? cbMaterialGrade.SelectedItem.ToString() : "";
            
            // Get current selected IDs to restore selection
            string currentLeafId = null;
            if (cbLeafMat.SelectedItem != null) {
                try {
                    // If the item is not a KeyValuePair of this shape, the cast throws, the empty
                    // catch leaves the Id null, and the list falls back to its default.
                    var sel = (KeyValuePair<string, MaterialRow>)cbLeafMat.SelectedItem;
                    currentLeafId = sel.Value.Id;
                } catch {}
            }
            
            string currentFrameId = null;
            if (cbFrameMat.SelectedItem != null) {
                try {
                    var sel = (KeyValuePair<string, MaterialRow>)cbFrameMat.SelectedItem;
                    currentFrameId = sel.Value.Id;
                } catch {}
            }

            cbLeafMat.Items.Clear();
            cbFrameMat.Items.Clear();

            int newLeafIdx = -1;
            int newFrameIdx = -1;
            // Counts only matching rows, so it equals the index each row gets in both lists.
            int idx = 0;
            
            foreach (var mat in db.MaterialPrices) {
                if (mat.MaterialType.Trim().Equals(selType, StringComparison.OrdinalIgnoreCase) &&
                    mat.MaterialGrade.Trim().Equals(selGrade, StringComparison.OrdinalIgnoreCase)) {
                    
                    string displayName = $"{mat.Name} ({mat.Thickness}mm Thk)";
                    var kv = new KeyValuePair<string, MaterialRow>(displayName, mat);
                    
                    cbLeafMat.Items.Add(kv);
                    cbFrameMat.Items.Add(kv);

                    // If the old leaf row is the third match, newLeafIdx becomes 2; with duplicate
                    // Ids the last match wins.
                    if (currentLeafId != null && mat.Id == currentLeafId) newLeafIdx = idx;
                    if (currentFrameId != null && mat.Id == currentFrameId) newFrameIdx = idx;
                    
                    idx++;
                }
            }
            
            // Re-bind views
            cbLeafMat.DisplayMemberPath = "Key";
            cbFrameMat.DisplayMemberPath = "Key";

            if (newLeafIdx >= 0) {
                cbLeafMat.SelectedIndex = newLeafIdx;
            } else if (cbLeafMat.Items.Count > 0) {
                // Pick the first match as default
                cbLeafMat.SelectedIndex = 0; 
            }

            if (newFrameIdx >= 0) {
                cbFrameMat.SelectedIndex = newFrameIdx;
            } else if (cbFrameMat.Items.Count > 0) {
                // With three matches the leaf defaults to index 0 and the frame to 1; with a
                // single match both use 0.
                cbFrameMat.SelectedIndex = cbFrameMat.Items.Count > 1 ? 1 : 0;
            }
        }
    }
}
