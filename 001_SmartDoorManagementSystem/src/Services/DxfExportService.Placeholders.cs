/*
 * Prepares door shop-drawing DXF content by stripping application-defined 102 groups from entity
 * code/value line pairs and rewriting placeholder text with project, sizing, glass and hardware
 * data. ReplacePlaceholders works on one text value at a time. It fills up to seven hardware rows
 * from the item's hardware list, takes finishes from the stored inventory, and erases the text and
 * serial numbers of unused rows. The two hardware-center finders read the front-view entity
 * wrappers and pick X positions of hardware near a target height, for placing hardware callouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartDoorManagementSystem.Models;
using System.Windows;

namespace SmartDoorManagementSystem.Services
{
    public static partial class DxfExportService
    {
        /// <summary>
        /// Expects lines to alternate group code then value, starting at index 0, and returns the
        /// kept pairs in their original order. A 102 code whose value starts with "{" opens a group
        /// that runs to its matching 102 "}" pair, and the whole group is dropped. Example: 102/{X,
        /// 330/1F, 102/} leaves nothing, because depth goes from 1 to 0 only on the closing pair.
        /// </summary>
        private static List<string> CleanEntityLines(List<string> lines)
        {
            // Remove persistent nested and standalone appdata blocks (102{...}102})
            List<string> cleaned = new List<string>();
            int i = 0;
            while (i < lines.Count)
            {
                if (lines[i].Trim() == "102")
                {
                    // The value is trimmed before the check, so indented values are still
                    // recognised as a group start.
                    string val = lines[i + 1].Trim();
                    if (val.StartsWith("{"))
                    {
                        // Nested groups are counted so that an inner closing brace does not end
                        // the outer group early.
                        int depth = 1;
                        i += 2; // Skip '102' and '{'
                        while (i < lines.Count && depth > 0)
                        {
                            if (lines[i].Trim() == "102")
                            {
                                string nextVal = lines[i + 1].Trim();
                                if (nextVal.StartsWith("{"))
                                {
                                    depth++;
                                }
                                else if (nextVal == "}")
                                {
                                    depth--;
                                }
                            }
                            // The pair that brings depth to zero is also skipped here, so the
                            // closing 102 "}" is never copied.
                            i += 2; // Skip code and value
                        }
                        // i already points past the group, so this skips the copy-and-advance step
                        // below.
                        continue; // Skip the entire appdata block
                    }
                }
                cleaned.Add(lines[i]);
                cleaned.Add(lines[i + 1]);
                i += 2; // Move to next code/value pair
            }
            return cleaned;
        }

        /// <summary>
        /// Runs a fixed chain of string replacements on one text value and returns the result. A
        /// null or empty value is returned unchanged. Every hardware row lookup loads the inventory
        /// again, so a value with several rows costs one storage load per call.
        /// </summary>
        private static string ReplacePlaceholders(string val, ShopDrawingItem item, string clientName, string projectName, string sdDate, string sdNo, string address, string projectCode = "", string companyName = "")
        {
            if (string.IsNullOrEmpty(val)) return val;
            string res = val;

            // Global User-Specified Placeholders
            res = res.Replace("##CLIENT##", clientName);
            res = res.Replace("##PROJECT##", projectName);
            // If no project code is given, the project name is used in its place.
            res = res.Replace("##PROJECT_CODE##", string.IsNullOrEmpty(projectCode) ? projectName : projectCode);
            res = res.Replace("##DATE##", sdDate);
            res = res.Replace("##DRAWING_NO##", sdNo);
            // The drawn-by and checked-by fields are always fixed labels, and a missing company
            // name falls back to a fixed default.
            res = res.Replace("##COMPANY_NAME##", string.IsNullOrEmpty(companyName) ? "CONTOSO" : companyName);
            res = res.Replace("##DRAWN_BY##", "DESIGNER");
            res = res.Replace("##CHECKED_BY##", "MANAGER");

            // Dynamic title base formatting
            string baseTitle = item.HasVision
                ? string.Format("{0} LEAF STAINLESS STEEL DOOR AND FRAME WITH GLASS PANEL", string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpperInvariant())
                : string.Format("{0} LEAF STAINLESS STEEL DOOR AND FRAME", string.IsNullOrEmpty(item.LeafType) ? "SINGLE" : item.LeafType.ToUpperInvariant());
            // A non-empty address replaces the generated title, in upper case. Otherwise the title
            // is built from the leaf type, with SINGLE when none is set, plus a glass-panel suffix
            // when the item has vision glass.
            res = res.Replace("##TITLE##", string.IsNullOrEmpty(address) ? baseTitle : address.ToUpperInvariant());

            // Fallbacks
            double soW = item.SoWidth > 0 ? item.SoWidth : (item.WidthClearance > 0 ? item.Width + item.WidthClearance : item.Width);
            // A set opening size wins. Otherwise the clearance is added to the door size, so Width
            // 900 with WidthClearance 20 gives 920. With no clearance the bare door size is used.
            double soH = item.SoHeight > 0 ? item.SoHeight : (item.HeightClearance > 0 ? item.Height + item.HeightClearance : item.Height);
            double frW = item.FrameWidth > 0 ? item.FrameWidth : item.Width;
            double frH = item.FrameHeight > 0 ? item.FrameHeight : item.Height;

            // Sizes use no decimals and invariant culture, so 919.6 prints as 920 in any locale.
            res = res.Replace("##DS_SO_W##", soW.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            res = res.Replace("##DS_SO_H##", soH.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            res = res.Replace("##DS_FRAME_W##", frW.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            res = res.Replace("##DS_FRAME_H##", frH.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            // The short FR tokens and the FRAME tokens get the same frame values.
            res = res.Replace("##DS_FR_W##", frW.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            res = res.Replace("##DS_FR_H##", frH.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            res = res.Replace("##DS_HAND##", string.IsNullOrEmpty(item.Handing) ? "LH" : item.Handing);
            res = res.Replace("##DS_QTY##", item.Qnty.ToString());
            res = res.Replace("##DS_MARK##", "1");
            // A jamb width of zero or less prints 150.
            res = res.Replace("##DS_JAMB##", (item.JambWidth > 0 ? item.JambWidth : 150).ToString("F0", System.Globalization.CultureInfo.InvariantCulture));

            if (item.HasVision)
            {
                // Glass thickness defaults to 6 when it is not set. The 0.# format prints 6 as "6"
                // and 6.38 as "6.4".
                double thk = item.VisionGlassThk > 0 ? item.VisionGlassThk : 6;
                if (item.VisW > 0 && item.VisH > 0)
                {
                    // Replaces an existing "(W X H X T mm)" size in the text, such as "(800 X 400
                    // X 6mm)", with the item's vision size. This only happens when both vision
                    // dimensions are positive.
                    res = System.Text.RegularExpressions.Regex.Replace(
                        res,
                        @"\(\s*\d+\s*[Xx]\s*\d+\s*[Xx]\s*\d+(?:\.\d+)?\s*mm\s*\)",
                        string.Format("({0:F0} X {1:F0} X {2:0.#}mm)", item.VisW, item.VisH, thk),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                // Any "N mm toughened glass" phrase gets the item's thickness, even when no vision
                // size is set.
                res = System.Text.RegularExpressions.Regex.Replace(
                    res,
                    @"\b\d+(?:\.\d+)?\s*mm\s+toughened\s+glass\b",
                    string.Format("{0:0.#}mm toughened glass", thk),
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            // Dynamic hardware table text mapping
            List<HardwareItem> invItems = null;
            // A failed or empty inventory load leaves invItems null, and every row then keeps the
            // SS finish.
            try
            {
                StorageService ss = new StorageService();
                var db = ss.Load();
                if (db != null) invItems = db.HardwareItems;
            }
            catch { }

            List<ShopDrawingHardware> shopHw = item.Hardware ?? new List<ShopDrawingHardware>();
            for (int i = 1; i <= 7; i++)
            {
                string descPlaceholder = string.Format("##HW_{0}_DESC##", i);
                string finPlaceholder = string.Format("##HW_{0}_FIN##", i);
                string qtyPlaceholder = string.Format("##HW_{0}_QTY##", i);
                string makePlaceholder = string.Format("##HW_{0}_MAKE##", i);

                // Row i uses hardware entry i-1. Entries past the seventh are never written.
                if (i - 1 < shopHw.Count)
                {
                    ShopDrawingHardware hw = shopHw[i - 1];
                    string descValue = string.Format("{0} - {1}", hw.Category, hw.Model);
                    string finishValue = "SS"; // Default fallback
                    if (invItems != null)
                    {
                        // Matches first on brand and model, ignoring case. If that fails, it tries
                        // the hardware model against the inventory model number.
                        HardwareItem found = invItems.Find(hitem => string.Equals(hitem.Brand, hw.Brand, StringComparison.OrdinalIgnoreCase) && string.Equals(hitem.Model, hw.Model, StringComparison.OrdinalIgnoreCase));
                        if (found == null)
                        {
                            found = invItems.Find(hitem => string.Equals(hitem.ModelNumber, hw.Model, StringComparison.OrdinalIgnoreCase));
                        }
                        if (found != null && !string.IsNullOrEmpty(found.Finish))
                        {
                            finishValue = found.Finish;
                        }
                    }

                    string qtyValue = hw.Quantity.ToString();
                    // A null brand leaves the make cell blank.
                    string makeValue = hw.Brand ?? "";

                    res = res.Replace(descPlaceholder, descValue);
                    res = res.Replace(finPlaceholder, finishValue);
                    res = res.Replace(qtyPlaceholder, qtyValue);
                    res = res.Replace(makePlaceholder, makeValue);
                }
                else
                {
                    // Empty row placeholders - replace with blank
                    res = res.Replace(string.Format("{{\\fTimes New Roman|b1|i0|c0|p18;\\C7;{0}}}", descPlaceholder), "");
                    // Removes the whole formatted run that wraps an unused placeholder, so no
                    // empty formatting group is left in the text.
                    res = res.Replace(string.Format("{{\\fTimes New Roman|b1|i0|c0|p18;\\C7;{0}}}", finPlaceholder), "");
                    res = res.Replace(string.Format("{{\\fTimes New Roman|b1|i0|c0|p18;\\C7;{0}}}", qtyPlaceholder), "");
                    res = res.Replace(string.Format("{{\\fTimes New Roman|b1|i0|c0|p18;\\C7;{0}}}", makePlaceholder), "");

                    // If the description placeholder is still present, strip it together with its dangling serial number
                    if (res.Contains(descPlaceholder))
                    {
                        // Removes a description left after its row number, such as "3.
                        // ##HW_3_DESC##", so the number does not remain on its own.
                        string regexPattern = string.Format(@"{0}\.\s*{1}", i, System.Text.RegularExpressions.Regex.Escape(descPlaceholder));
                        res = System.Text.RegularExpressions.Regex.Replace(res, regexPattern, "");
                        res = res.Replace(descPlaceholder, "");
                    }
                    // Any bare tokens that were not wrapped in a known format are removed next.
                    res = res.Replace(finPlaceholder, "");
                    res = res.Replace(qtyPlaceholder, "");
                    res = res.Replace(makePlaceholder, "");

                    // Also cleanup dangling serial numbers (e.g., {\fArial|b0|i0|c0|p34;5.})
                    res = res.Replace(string.Format("{{\\fArial|b0|i0|c0|p34;{0}.}}", i), "");
                    // Removes any single-level brace group that ends in ";3." for row 3, whatever
                    // its font codes. This covers serial-number runs that the exact font string
                    // above does not match.
                    res = System.Text.RegularExpressions.Regex.Replace(res, string.Format(@"\{{[^{{}}\r\n]*;\s*{0}\.\}}", i), "");
                    
                    // A value holding only the row number, such as "3.", becomes empty.
                    if (res.Trim() == string.Format("{0}.", i))
                    {
                        res = "";
                    }
                }
            }

            // Additional user-defined legacy patterns
            res = res
                .Replace("[PROJECT NAME]", projectName)
                .Replace("[PROJECT]", projectName)
                .Replace("[CLIENT NAME]", clientName)
                .Replace("[CLIENT]", clientName)
                .Replace("[DATE]", sdDate)
                .Replace("[DRAWING NO]", sdNo)
                .Replace("[SD NO]", sdNo)
                .Replace("[LOCATION]", address)
                .Replace("[ADDRESS]", address);

            // The bracketed tokens are replaced last, so they are filled even in text that also
            // held ## tokens.
            return res;
        }

        /// <summary>
        /// Returns the X center of the hardware entity whose bounding-box center Y is closest to
        /// targetCenterY, among those less than 150 away. Example: with target 1000, centers at Y
        /// 1100 (X 50) and Y 960 (X 820) give 820. If none is near enough, or no hardware is found,
        /// it returns defaultX. Ties keep the first entity met.
        /// </summary>
        private static double FindHardwarePhysicalCenterX(List<SdEntityWrapper> frontEnts, double targetCenterY, double defaultX, string leafSubPart = null)
        {
            if (frontEnts == null) return defaultX;
            var hwEnts = new List<DxfEntity>();
            foreach (var wrap in frontEnts)
            {
                // An entity counts as hardware when its part type contains H-Ware, HARDWARE or HW,
                // ignoring case.
                if (wrap.PartType != null && (wrap.PartType.IndexOf("H-Ware", StringComparison.OrdinalIgnoreCase) >= 0 || wrap.PartType.IndexOf("HARDWARE", StringComparison.OrdinalIgnoreCase) >= 0 || wrap.PartType.IndexOf("HW", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    if (string.IsNullOrEmpty(leafSubPart) || string.Equals(wrap.SubPartType, leafSubPart, StringComparison.OrdinalIgnoreCase))
                    {
                        hwEnts.Add(wrap.Entity);
                    }
                }
            }

            // If no hardware is tagged for the requested leaf, the search is repeated over all
            // leaves. It is not repeated when there is hardware on the leaf but none near the
            // target height.
            if (hwEnts.Count == 0 && !string.IsNullOrEmpty(leafSubPart))
            {
                return FindHardwarePhysicalCenterX(frontEnts, targetCenterY, defaultX, null);
            }

            if (hwEnts.Count == 0) return defaultX;

            double px = defaultX;
            double closestDist = double.MaxValue;
            foreach (var ent in hwEnts)
            {
                double minX, maxX, minY, maxY;
                GetBoundingBox(new List<DxfEntity> { ent }, out minX, out maxX, out minY, out maxY);
                double entCenterY = (minY + maxY) / 2;
                if (Math.Abs(entCenterY - targetCenterY) < 150)
                {
                    double entCenterX = (minX + maxX) / 2;
                    double dist = Math.Abs(entCenterY - targetCenterY);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        px = entCenterX;
                    }
                }
            }
            return px;
        }

        /// <summary>
        /// Returns the X center of every hardware entity within 150 of targetCenterY, with no leaf
        /// filter. A center within 200 of one already kept is dropped. Example: 100, 250, 420 gives
        /// 100 and 420. Null input gives an empty list. Otherwise, when nothing qualifies, the list
        /// holds only defaultX.
        /// </summary>
        private static List<double> FindAllHardwarePhysicalCenterX(List<SdEntityWrapper> frontEnts, double targetCenterY, double defaultX)
        {
            var list = new List<double>();
            if (frontEnts == null) return list;
            var hwEnts = new List<DxfEntity>();
            foreach (var wrap in frontEnts)
            {
                if (wrap.PartType != null && (wrap.PartType.IndexOf("H-Ware", StringComparison.OrdinalIgnoreCase) >= 0 || wrap.PartType.IndexOf("HARDWARE", StringComparison.OrdinalIgnoreCase) >= 0 || wrap.PartType.IndexOf("HW", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    hwEnts.Add(wrap.Entity);
                }
            }
            if (hwEnts.Count == 0)
            {
                list.Add(defaultX);
                return list;
            }
            foreach (var ent in hwEnts)
            {
                double minX, maxX, minY, maxY;
                GetBoundingBox(new List<DxfEntity> { ent }, out minX, out maxX, out minY, out maxY);
                double entCenterY = (minY + maxY) / 2;
                if (Math.Abs(entCenterY - targetCenterY) < 150)
                {
                    double entCenterX = (minX + maxX) / 2;
                    // avoid duplicate centers
                    if (!list.Any(x => Math.Abs(x - entCenterX) < 200))
                    {
                        list.Add(entCenterX);
                    }
                }
            }
            if (list.Count == 0)
            {
                list.Add(defaultX);
            }
            return list;
        }
    }
}
