/*
 * Keeps the window's collapsible tools panel and its drag handle tooltip in step with an expanded
 * flag, mirrors six dimension and name visibility checkboxes between the toolbar set and the
 * canvas set, and writes the company profile out as JSON. The two sync methods copy in opposite
 * directions and share one reentrancy flag, so a checkbox change that triggers the other sync
 * while a copy is running is ignored. Only the canvas-side sync falls back to values stored on the
 * company profile when its toolbar partner is missing. All work here swallows exceptions, so
 * failures leave controls or the file unchanged without any signal to the caller.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using CompanyProfile = SmartDoorManagementSystem.CompanyProfile;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {

        /// <summary>
        /// Each border is checked separately, and the flag is set even when both are null, so
        /// isToolbarExpanded records the requested state rather than what is on screen.
        /// </summary>
        private void ExpandToolbar()
        {
            if (toolsContentBorder != null)
            {
                toolsContentBorder.Visibility = Visibility.Visible;
            }
            if (dragHandleBorder != null)
            {
                dragHandleBorder.ToolTip = "Click to close chart";
            }
            isToolbarExpanded = true;
        }

        /// <summary>
        /// Mirror of ExpandToolbar with the same null handling; the flag becomes false even if no
        /// border exists to hide.
        /// </summary>
        private void CollapseToolbar()
        {
            if (toolsContentBorder != null)
            {
                toolsContentBorder.Visibility = Visibility.Collapsed;
            }
            if (dragHandleBorder != null)
            {
                dragHandleBorder.ToolTip = "Click to expand chart";
            }
            isToolbarExpanded = false;
        }


        /// <summary>
        /// One-way copy from each canvas checkbox to its toolbar twin; a pair is skipped when
        /// either box is null, and because IsChecked is a nullable bool an indeterminate state is
        /// copied as well.
        /// </summary>
        private void SyncShopDrawingCheckboxes()
        {
            // Setting IsChecked raises Checked or Unchecked, whose handlers may call back into a
            // sync method; returning here stops that echo from bouncing values back and forth.
            if (isSyncingDimNaming) return;
            isSyncingDimNaming = true;
            try
            {
                // Door Profile
                try
                {
                    if (chkSdDoorProfileDim != null && chkCanvasDoorProfileDim != null)
                    {
                        chkSdDoorProfileDim.IsChecked = chkCanvasDoorProfileDim.IsChecked;
                    }
                    if (chkSdDoorProfileName != null && chkCanvasDoorProfileName != null)
                    {
                        chkSdDoorProfileName.IsChecked = chkCanvasDoorProfileName.IsChecked;
                    }

                    // Hardwares
                    if (chkSdHardwaresDim != null && chkCanvasHardwaresDim != null)
                    {
                        chkSdHardwaresDim.IsChecked = chkCanvasHardwaresDim.IsChecked;
                    }
                    if (chkSdHardwaresName != null && chkCanvasHardwaresName != null)
                    {
                        chkSdHardwaresName.IsChecked = chkCanvasHardwaresName.IsChecked;
                    }

                    // Vision Panel
                    if (chkSdVisionPanelDim != null && chkCanvasVisionPanelDim != null)
                    {
                        chkSdVisionPanelDim.IsChecked = chkCanvasVisionPanelDim.IsChecked;
                    }
                    if (chkSdVisionPanelName != null && chkCanvasVisionPanelName != null)
                    {
                        chkSdVisionPanelName.IsChecked = chkCanvasVisionPanelName.IsChecked;
                    }
                }
                catch { }
            }
            finally
            {
                // Clearing the flag in finally guarantees later user clicks are handled again even
                // if an exception escapes the try.
                isSyncingDimNaming = false;
            }
        }

        /// <summary>
        /// Reverse direction of SyncShopDrawingCheckboxes: each canvas box takes its toolbar twin's
        /// value, or, when that twin is null, the matching stored profile value. For example, with
        /// chkSdHardwaresDim null, chkCanvasHardwaresDim present and companyProfile.SdHardwaresDim
        /// true, the canvas box becomes checked; with no twin and no profile it is left as it was.
        /// </summary>
        private void SyncCanvasCheckboxesFromShopDrawing()
        {
            // Shares the guard with the other sync, so neither direction can run while the other
            // is still copying.
            if (isSyncingDimNaming) return;
            isSyncingDimNaming = true;
            try
            {
                // Door Profile
                try
                {
                    if (chkCanvasDoorProfileDim != null && chkSdDoorProfileDim != null)
                    {
                        chkCanvasDoorProfileDim.IsChecked = chkSdDoorProfileDim.IsChecked;
                    }
                    else if (chkCanvasDoorProfileDim != null && companyProfile != null)
                    {
                        chkCanvasDoorProfileDim.IsChecked = companyProfile.SdDoorProfileDim;
                    }

                    if (chkCanvasDoorProfileName != null && chkSdDoorProfileName != null)
                    {
                        chkCanvasDoorProfileName.IsChecked = chkSdDoorProfileName.IsChecked;
                    }
                    else if (chkCanvasDoorProfileName != null && companyProfile != null)
                    {
                        chkCanvasDoorProfileName.IsChecked = companyProfile.SdDoorProfileName;
                    }

                    // Hardwares
                    if (chkCanvasHardwaresDim != null && chkSdHardwaresDim != null)
                    {
                        chkCanvasHardwaresDim.IsChecked = chkSdHardwaresDim.IsChecked;
                    }
                    else if (chkCanvasHardwaresDim != null && companyProfile != null)
                    {
                        chkCanvasHardwaresDim.IsChecked = companyProfile.SdHardwaresDim;
                    }

                    if (chkCanvasHardwaresName != null && chkSdHardwaresName != null)
                    {
                        chkCanvasHardwaresName.IsChecked = chkSdHardwaresName.IsChecked;
                    }
                    else if (chkCanvasHardwaresName != null && companyProfile != null)
                    {
                        chkCanvasHardwaresName.IsChecked = companyProfile.SdHardwaresName;
                    }

                    // Vision Panel
                    if (chkCanvasVisionPanelDim != null && chkSdVisionPanelDim != null)
                    {
                        chkCanvasVisionPanelDim.IsChecked = chkSdVisionPanelDim.IsChecked;
                    }
                    else if (chkCanvasVisionPanelDim != null && companyProfile != null)
                    {
                        chkCanvasVisionPanelDim.IsChecked = companyProfile.SdVisionPanelDim;
                    }

                    if (chkCanvasVisionPanelName != null && chkSdVisionPanelName != null)
                    {
                        chkCanvasVisionPanelName.IsChecked = chkSdVisionPanelName.IsChecked;
                    }
                    else if (chkCanvasVisionPanelName != null && companyProfile != null)
                    {
                        chkCanvasVisionPanelName.IsChecked = companyProfile.SdVisionPanelName;
                    }
                }
                catch { }
            }
            finally
            {
                isSyncingDimNaming = false;
            }
        }

        /// <summary>
        /// Returns before touching the disk when there is no profile; otherwise writes it as
        /// indented JSON, and any path, serialization or I/O error is swallowed so callers cannot
        /// tell whether it was saved.
        /// </summary>
        private void SaveCompanyProfile()
        {
            if (companyProfile == null) return;
            try
            {
                string profilePath = System.IO.Path.Combine(dbFolder, "company_profile.json");
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(companyProfile, Newtonsoft.Json.Formatting.Indented);
                // WriteAllText creates the file or replaces its whole contents, so the previous
                // profile is overwritten rather than merged.
                System.IO.File.WriteAllText(profilePath, json);
            }
            catch { }
        }
    }
}
