/*
 * Filters a hardware catalog grid through four linked drop-downs (category, type, brand, model),
 * fills per-row choice lists, and runs the lock state and category-to-type cascade of a
 * design-rules page. Each drop-down lists the sorted distinct trimmed values from
 * ark.db.HardwareItems that match every level above it, headed by an "All …" entry that means no
 * constraint. While code rebuilds the lists it raises the shared isUpdatingHwCatalogFilters flag,
 * and the SelectionChanged handlers return early while it is set. The filter is a predicate on the
 * grid's default collection view, and each apply restyles the filter button and count label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        /// <summary>
        /// Compares two positions in list3 by the centres of the entities stored there, so a list
        /// of indexes can be sorted along X (awl) or Y (awm) while list3 itself stays in place.
        /// </summary>
        private sealed class fa
        {
            /// <summary>
            /// Must be set before either comparison is used; both index straight into it, so an
            /// index out of range throws.
            /// </summary>
            public List<DxfEntity> list3;

            /// <summary>
            /// Returns the result of CompareTo on the X centres: if list3[2].CenterX is below
            /// list3[5].CenterX, awl(2, 5) is negative and index 2 sorts first; equal centres give
            /// zero.
            /// </summary>
            public int awl(int left, int right)
            {
                return list3[left].CenterX.CompareTo(list3[right].CenterX);
            }

            /// <summary>
            /// Same as awl but on CenterY, for ordering along the other axis.
            /// </summary>
            public int awm(int left, int right)
            {
                return list3[left].CenterY.CompareTo(list3[right].CenterY);
            }
        }
        private sealed partial class dm
        {
            /// <summary>
            /// Rebuilds all four filter lists from the top down, each narrowed by the selections
            /// already settled above it, and keeps each earlier choice if it still exists, else
            /// falls back to the All entry. Example: with rows (Lock, Mortise), (Lock, Rim) and
            /// (Hinge, Butt), and Lock and Butt chosen before, categories become All, Hinge, Lock
            /// with Lock kept; types become All, Mortise, Rim; Butt is gone, so the type resets to
            /// All Types.
            /// </summary>
            public void aro()
            {
                // With no catalog loaded nothing is touched: the lists keep their old contents and
                // the guard flag is never raised.
                if (ark.db == null || ark.db.HardwareItems == null)
                {
                    return;
                }
                // Raised for the whole rebuild because clearing Items and setting SelectedIndex
                // raise SelectionChanged; the cascade handlers return early while it is set
                // instead of rebuilding and filtering partway through.
                isUpdatingHwCatalogFilters = true;
                // Captured before any Clear, since clearing a list drops its selection; a null
                // here, as with an empty list on first use, just leads to the All entry.
                string prevCategory = cbCatFilter.SelectedItem as string;
                string prevType = cbTypeFilter.SelectedItem as string;
                string prevBrand = cbBrandFilter.SelectedItem as string;
                string prevModel = cbModelFilter.SelectedItem as string;
                cbCatFilter.Items.Clear();
                cbCatFilter.Items.Add("All Categories");
                // Rows with a null or empty category are skipped, and values are kept distinct by
                // exact match after Trim, so two spellings that differ only in case both appear.
                List<string> categories = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Category))
                    {
                        string value = row.Category.Trim();
                        if (!categories.Contains(value))
                        {
                            categories.Add(value);
                        }
                    }
                }
                categories.Sort();
                foreach (string category in categories)
                {
                    cbCatFilter.Items.Add(category);
                }
                // Restoring by value keeps a choice across reloads of the catalog; the Contains
                // check keeps a value that has vanished from being selected.
                if (!string.IsNullOrEmpty(prevCategory) && cbCatFilter.Items.Contains(prevCategory))
                {
                    cbCatFilter.SelectedItem = prevCategory;
                }
                else
                {
                    cbCatFilter.SelectedIndex = 0;
                }
                // Read back after the restore so the lower levels use the value the list really
                // shows; the null fallback lets the comparisons below skip null checks.
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                cbTypeFilter.Items.Clear();
                cbTypeFilter.Items.Add("All Types");
                List<string> types = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    // A type is listed only if some row of the chosen category has it; the
                    // category match ignores case, and the All entry lets every row through.
                    if (row != null && !string.IsNullOrEmpty(row.Type) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Type.Trim();
                        if (!types.Contains(value))
                        {
                            types.Add(value);
                        }
                    }
                }
                types.Sort();
                foreach (string type in types)
                {
                    cbTypeFilter.Items.Add(type);
                }
                if (!string.IsNullOrEmpty(prevType) && cbTypeFilter.Items.Contains(prevType))
                {
                    cbTypeFilter.SelectedItem = prevType;
                }
                else
                {
                    cbTypeFilter.SelectedIndex = 0;
                }
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                cbBrandFilter.Items.Clear();
                cbBrandFilter.Items.Add("All Brands");
                List<string> brands = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    // Brands are narrowed by both the category and the type chosen above, so a
                    // brand with no row under that pair is not offered.
                    if (row != null && !string.IsNullOrEmpty(row.Brand) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)) && (selType == "All Types" || string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Brand.Trim();
                        if (!brands.Contains(value))
                        {
                            brands.Add(value);
                        }
                    }
                }
                brands.Sort();
                foreach (string brand in brands)
                {
                    cbBrandFilter.Items.Add(brand);
                }
                if (!string.IsNullOrEmpty(prevBrand) && cbBrandFilter.Items.Contains(prevBrand))
                {
                    cbBrandFilter.SelectedItem = prevBrand;
                }
                else
                {
                    cbBrandFilter.SelectedIndex = 0;
                }
                string selBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                cbModelFilter.Items.Clear();
                cbModelFilter.Items.Add("All Models");
                List<string> models = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    // Models need a match on all three upper levels.
                    if (row != null && !string.IsNullOrEmpty(row.Model) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)) && (selType == "All Types" || string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase)) && (selBrand == "All Brands" || string.Equals(row.Brand, selBrand, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Model.Trim();
                        if (!models.Contains(value))
                        {
                            models.Add(value);
                        }
                    }
                }
                models.Sort();
                foreach (string model in models)
                {
                    cbModelFilter.Items.Add(model);
                }
                if (!string.IsNullOrEmpty(prevModel) && cbModelFilter.Items.Contains(prevModel))
                {
                    cbModelFilter.SelectedItem = prevModel;
                }
                else
                {
                    cbModelFilter.SelectedIndex = 0;
                }
                // Lowered only after every level is set, so later selections by the user go
                // through the normal handlers.
                isUpdatingHwCatalogFilters = false;
            }

            /// <summary>
            /// Turns the four selections into a predicate on the grid's default collection view and
            /// restyles the filter button and count label to match. It does nothing while a rebuild
            /// is in progress, so it only works from a settled set of selections.
            /// </summary>
            public void arp()
            {
                if (isUpdatingHwCatalogFilters)
                {
                    return;
                }
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                string selBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                string selModel = cbModelFilter.SelectedItem as string ?? "All Models";
                // Any level off its All entry counts as filtering; when all four are on All, the
                // view filter is removed rather than set to a predicate that passes everything.
                bool isFiltered = selCat != "All Categories" || selType != "All Types" || selBrand != "All Brands" || selModel != "All Models";
                // The default view is the one the grid displays, so setting its Filter hides rows
                // in the grid without changing ark.db.HardwareItems.
                ICollectionView view = CollectionViewSource.GetDefaultView(ark.gridHardware.ItemsSource);
                if (view != null)
                {
                    if (!isFiltered)
                    {
                        view.Filter = null;
                    }
                    else
                    {
                        // The lambda captures the four strings as they are now, so a later change
                        // of selection needs another call here to take effect. Each level is
                        // checked in turn, the first mismatch rejects the row, and any item that
                        // is not a HardwareRow is rejected too.
                        view.Filter = (object obj) => {
                            HardwareRow row = obj as HardwareRow;
                            if (row == null)
                            {
                                return false;
                            }
                            if (selCat != "All Categories" && !string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                            if (selType != "All Types" && !string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                            if (selBrand != "All Brands" && !string.Equals(row.Brand, selBrand, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                            if (selModel != "All Models" && !string.Equals(row.Model, selModel, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                            return true;
                        };
                    }
                    // WPF collection views throw if Refresh is called during an AddNew or EditItem
                    // transaction, so the refresh is skipped while a grid row is being edited or
                    // added; the Filter set above still takes effect at the next refresh.
                    try
                    {
                        IEditableCollectionView editableCollectionView = view as IEditableCollectionView;
                        if (editableCollectionView == null || (!editableCollectionView.IsEditingItem && !editableCollectionView.IsAddingNew))
                        {
                            view.Refresh();
                        }
                    }
                    catch
                    {
                    }
                }
                // Read first so the arrow in the button text matches the popup: ▴ while open and ▾
                // while closed, the same mapping that art and aru use.
                bool isOpen = hwFilterPopup.IsOpen;
                // num is the full catalog size and num2 the number of rows the grid shows after
                // filtering; if grid Items is null, the shown count falls back to the total, e.g.
                // 40 of 40.
                int num = ((ark.db.HardwareItems != null) ? ark.db.HardwareItems.Count : 0);
                int num2 = ((ark.gridHardware.Items != null) ? ark.gridHardware.Items.Count : num);
                // An active filter widens the button to fit the longer (Active) text and switches
                // the label to a shown-of-total count in a highlight colour; otherwise the neutral
                // look and a plain total are restored.
                if (isFiltered)
                {
                    btnHwCatalogFilter.Background = new SolidColorBrush(Color.FromRgb(79, 70, 229));
                    btnHwCatalogFilter.BorderBrush = new SolidColorBrush(Color.FromRgb(129, 140, 248));
                    btnHwCatalogFilter.Content = (isOpen ? "🔍 Filter (Active) ▴" : "🔍 Filter (Active) ▾");
                    btnHwCatalogFilter.Width = 120.0;
                    lblHwCatalogFilterCount.Text = string.Format("Showing {0} of {1} items matching filter", num2, num);
                    lblHwCatalogFilterCount.Foreground = new SolidColorBrush(Color.FromRgb(249, 115, 22));
                }
                else
                {
                    btnHwCatalogFilter.Background = new SolidColorBrush(Color.FromRgb(40, 40, 50));
                    btnHwCatalogFilter.BorderBrush = new SolidColorBrush(Color.FromRgb(70, 70, 85));
                    btnHwCatalogFilter.Content = (isOpen ? "🔍 Filter ▴" : "🔍 Filter ▾");
                    btnHwCatalogFilter.Width = 90.0;
                    lblHwCatalogFilterCount.Text = string.Format("Total {0} items", num);
                    lblHwCatalogFilterCount.Foreground = Brushes.LightGray;
                }
            }

            /// <summary>
            /// Rebuilds the options before applying the filter, so the filter step runs on lists
            /// that have just been refilled.
            /// </summary>
            public void arq()
            {
                updateHwCatalogFilterOptions();
                applyHwCatalogFilter();
            }

            /// <summary>
            /// This and ars both only close the popup, leaving every selection and the current
            /// filter as they are.
            /// </summary>
            public void arr(object sender, RoutedEventArgs args)
            {
                hwFilterPopup.IsOpen = false;
            }

            public void ars(object sender, RoutedEventArgs args)
            {
                hwFilterPopup.IsOpen = false;
            }

            /// <summary>
            /// Rewrites only the button text, to its open-popup (▴) form, adding (Active) when any
            /// level is off its All entry; colours, width and the count are left for arp to set.
            /// </summary>
            public void art(object sender, EventArgs args)
            {
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                string selBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                string selModel = cbModelFilter.SelectedItem as string ?? "All Models";
                bool isFiltered = selCat != "All Categories" || selType != "All Types" || selBrand != "All Brands" || selModel != "All Models";
                btnHwCatalogFilter.Content = (isFiltered ? "🔍 Filter (Active) ▴" : "🔍 Filter ▴");
            }

            /// <summary>
            /// Counterpart of art that gives the closed-popup (▾) text, so the arrow stays correct
            /// without rerunning the whole filter.
            /// </summary>
            public void aru(object sender, EventArgs args)
            {
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                string selBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                string selModel = cbModelFilter.SelectedItem as string ?? "All Models";
                bool isFiltered = selCat != "All Categories" || selType != "All Types" || selBrand != "All Brands" || selModel != "All Models";
                btnHwCatalogFilter.Content = (isFiltered ? "🔍 Filter (Active) ▾" : "🔍 Filter ▾");
            }

            /// <summary>
            /// Refreshes the lists only when the popup is about to open, so it shows values from
            /// the current catalog, then toggles it; closing leaves the lists untouched.
            /// </summary>
            public void arv(object sender, RoutedEventArgs args)
            {
                if (!hwFilterPopup.IsOpen)
                {
                    updateHwCatalogFilterOptions();
                }
                hwFilterPopup.IsOpen = !hwFilterPopup.IsOpen;
            }

            /// <summary>
            /// On a category change, the type, brand and model lists are all rebuilt from rows of
            /// the new category and reset to their All entries, since an old lower choice may not
            /// exist under it. Brands and models are narrowed by category alone because the type
            /// has just been reset to All Types.
            /// </summary>
            public void arw(object sender, SelectionChangedEventArgs args)
            {
                if (isUpdatingHwCatalogFilters)
                {
                    return;
                }
                // Raised so the SelectedIndex resets below do not re-enter arx, ary or arz.
                isUpdatingHwCatalogFilters = true;
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                cbTypeFilter.Items.Clear();
                cbTypeFilter.Items.Add("All Types");
                List<string> types = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Type) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Type.Trim();
                        if (!types.Contains(value))
                        {
                            types.Add(value);
                        }
                    }
                }
                types.Sort();
                foreach (string item in types)
                {
                    cbTypeFilter.Items.Add(item);
                }
                cbTypeFilter.SelectedIndex = 0;
                cbBrandFilter.Items.Clear();
                cbBrandFilter.Items.Add("All Brands");
                List<string> brands = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Brand) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Brand.Trim();
                        if (!brands.Contains(value))
                        {
                            brands.Add(value);
                        }
                    }
                }
                brands.Sort();
                foreach (string item2 in brands)
                {
                    cbBrandFilter.Items.Add(item2);
                }
                cbBrandFilter.SelectedIndex = 0;
                cbModelFilter.Items.Clear();
                cbModelFilter.Items.Add("All Models");
                List<string> models = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Model) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Model.Trim();
                        if (!models.Contains(value))
                        {
                            models.Add(value);
                        }
                    }
                }
                models.Sort();
                foreach (string item3 in models)
                {
                    cbModelFilter.Items.Add(item3);
                }
                cbModelFilter.SelectedIndex = 0;
                // Cleared before the filter is applied, so a guard on the flag, like the ones in
                // arp and arz, does not skip that step.
                isUpdatingHwCatalogFilters = false;
                applyHwCatalogFilter();
            }

            /// <summary>
            /// On a type change, brands and models are rebuilt from rows that match both category
            /// and type, each is reset to All, and then the filter is applied; the category list
            /// stays as it is.
            /// </summary>
            public void arx(object sender, SelectionChangedEventArgs args)
            {
                if (isUpdatingHwCatalogFilters)
                {
                    return;
                }
                isUpdatingHwCatalogFilters = true;
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                cbBrandFilter.Items.Clear();
                cbBrandFilter.Items.Add("All Brands");
                List<string> brands = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Brand) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)) && (selType == "All Types" || string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Brand.Trim();
                        if (!brands.Contains(value))
                        {
                            brands.Add(value);
                        }
                    }
                }
                brands.Sort();
                foreach (string item in brands)
                {
                    cbBrandFilter.Items.Add(item);
                }
                cbBrandFilter.SelectedIndex = 0;
                cbModelFilter.Items.Clear();
                cbModelFilter.Items.Add("All Models");
                List<string> models = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Model) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)) && (selType == "All Types" || string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Model.Trim();
                        if (!models.Contains(value))
                        {
                            models.Add(value);
                        }
                    }
                }
                models.Sort();
                foreach (string item2 in models)
                {
                    cbModelFilter.Items.Add(item2);
                }
                cbModelFilter.SelectedIndex = 0;
                isUpdatingHwCatalogFilters = false;
                applyHwCatalogFilter();
            }

            /// <summary>
            /// On a brand change, only the model list depends on the brand, so it alone is rebuilt
            /// under all three upper selections and reset to All Models before filtering.
            /// </summary>
            public void ary(object sender, SelectionChangedEventArgs args)
            {
                if (isUpdatingHwCatalogFilters)
                {
                    return;
                }
                isUpdatingHwCatalogFilters = true;
                string selCat = cbCatFilter.SelectedItem as string ?? "All Categories";
                string selType = cbTypeFilter.SelectedItem as string ?? "All Types";
                string selBrand = cbBrandFilter.SelectedItem as string ?? "All Brands";
                cbModelFilter.Items.Clear();
                cbModelFilter.Items.Add("All Models");
                List<string> models = new List<string>();
                foreach (HardwareRow row in ark.db.HardwareItems)
                {
                    if (row != null && !string.IsNullOrEmpty(row.Model) && (selCat == "All Categories" || string.Equals(row.Category, selCat, StringComparison.OrdinalIgnoreCase)) && (selType == "All Types" || string.Equals(row.Type, selType, StringComparison.OrdinalIgnoreCase)) && (selBrand == "All Brands" || string.Equals(row.Brand, selBrand, StringComparison.OrdinalIgnoreCase)))
                    {
                        string value = row.Model.Trim();
                        if (!models.Contains(value))
                        {
                            models.Add(value);
                        }
                    }
                }
                models.Sort();
                foreach (string item in models)
                {
                    cbModelFilter.Items.Add(item);
                }
                cbModelFilter.SelectedIndex = 0;
                isUpdatingHwCatalogFilters = false;
                applyHwCatalogFilter();
            }

            /// <summary>
            /// Model is the last level, so nothing below it needs rebuilding; the flag check skips
            /// the apply when the change came from a rebuild.
            /// </summary>
            public void arz(object sender, SelectionChangedEventArgs args)
            {
                if (!isUpdatingHwCatalogFilters)
                {
                    applyHwCatalogFilter();
                }
            }

            /// <summary>
            /// Clears every filter: the category goes to its All entry, and the type, brand and
            /// model lists are refilled from the whole catalog with no narrowing. Then the filter
            /// is applied with every level on All, and the popup closes.
            /// </summary>
            public void asa(object sender, RoutedEventArgs args)
            {
                // Raised before the category reset so that change does not run arw and rebuild the
                // same lists a second time.
                isUpdatingHwCatalogFilters = true;
                // Only the selection moves here; the category list keeps its existing entries.
                cbCatFilter.SelectedIndex = 0;
                cbTypeFilter.Items.Clear();
                cbTypeFilter.Items.Add("All Types");
                List<string> list = new List<string>();
                foreach (HardwareRow hwItem in ark.db.HardwareItems)
                {
                    if (hwItem != null && !string.IsNullOrEmpty(hwItem.Type))
                    {
                        string item = hwItem.Type.Trim();
                        if (!list.Contains(item))
                        {
                            list.Add(item);
                        }
                    }
                }
                list.Sort();
                foreach (string item2 in list)
                {
                    cbTypeFilter.Items.Add(item2);
                }
                cbTypeFilter.SelectedIndex = 0;
                cbBrandFilter.Items.Clear();
                cbBrandFilter.Items.Add("All Brands");
                List<string> list2 = new List<string>();
                foreach (HardwareRow hwItem2 in ark.db.HardwareItems)
                {
                    if (hwItem2 != null && !string.IsNullOrEmpty(hwItem2.Brand))
                    {
                        string item3 = hwItem2.Brand.Trim();
                        if (!list2.Contains(item3))
                        {
                            list2.Add(item3);
                        }
                    }
                }
                list2.Sort();
                foreach (string item4 in list2)
                {
                    cbBrandFilter.Items.Add(item4);
                }
                cbBrandFilter.SelectedIndex = 0;
                cbModelFilter.Items.Clear();
                cbModelFilter.Items.Add("All Models");
                List<string> list3 = new List<string>();
                foreach (HardwareRow hwItem3 in ark.db.HardwareItems)
                {
                    if (hwItem3 != null && !string.IsNullOrEmpty(hwItem3.Model))
                    {
                        string item5 = hwItem3.Model.Trim();
                        if (!list3.Contains(item5))
                        {
                            list3.Add(item5);
                        }
                    }
                }
                list3.Sort();
                foreach (string item6 in list3)
                {
                    cbModelFilter.Items.Add(item6);
                }
                cbModelFilter.SelectedIndex = 0;
                isUpdatingHwCatalogFilters = false;
                applyHwCatalogFilter();
                hwFilterPopup.IsOpen = false;
            }
            /// <summary>
            /// Holds the one row that the handler objects below share, so they read its Category
            /// and Brand when an event fires rather than at setup.
            /// </summary>
            internal sealed class dn
            {
                public HardwareRow hardwareRow;
            }

            /// <summary>
            /// Refills its ComboBox with the types for the row's category; the category is read
            /// when the event fires, so edits made to the row since setup are picked up.
            /// </summary>
            internal sealed class dp
            {
                public dn asb;
                public dm asc;
                public ComboBox comboBox;

                public void asd(object sender, EventArgs args)
                {
                    // A null category is passed to GetTypesForCategory as an empty string.
                    comboBox.ItemsSource = asc.ark.GetTypesForCategory(asb.hardwareRow.Category ?? "");
                }
            }

            /// <summary>
            /// Refills its ComboBox with the brand names stored for the row's category.
            /// </summary>
            internal sealed class dq
            {
                public dn ase;
                public dm asf;
                public ComboBox comboBox;

                public void asg(object sender, EventArgs args)
                {
                    string category = ase.hardwareRow.Category ?? "";
                    List<string> list = new List<string>();
                    // Every link is checked, so with no category, no design logic, no brand map or
                    // no entry for this category, the combo gets an empty list instead of an
                    // error.
                    if (!string.IsNullOrEmpty(category) && asf.ark.designLogic != null && asf.ark.designLogic.HardwareBrandNames != null && asf.ark.designLogic.HardwareBrandNames.ContainsKey(category))
                    {
                        // The names are copied into a new list, so the combo is not bound to the
                        // stored list itself.
                        list.AddRange(asf.ark.designLogic.HardwareBrandNames[category]);
                    }
                    comboBox.ItemsSource = list;
                }
            }

            /// <summary>
            /// Refills its ComboBox with the model names stored for the row's category and brand
            /// pair.
            /// </summary>
            internal sealed class dr
            {
                public dn ash;
                public dm asi;
                public ComboBox comboBox;

                public void asj(object sender, EventArgs args)
                {
                    string category = ash.hardwareRow.Category ?? "";
                    string brand = ash.hardwareRow.Brand ?? "";
                    List<string> list = new List<string>();
                    // The key is the category and brand joined by a bar: category Hinge with brand
                    // B1 gives Hinge|B1, and a null category gives |B1, which matches only an
                    // entry stored under that exact key.
                    string key = $"{category}|{brand}";
                    if (asi.ark.designLogic != null && asi.ark.designLogic.HardwareModelNames != null && asi.ark.designLogic.HardwareModelNames.ContainsKey(key))
                    {
                        list.AddRange(asi.ark.designLogic.HardwareModelNames[key]);
                    }
                    // An unmatched key still assigns a fresh empty list, which clears any models
                    // shown for an earlier brand.
                    comboBox.ItemsSource = list;
                }
            }
        }
        private sealed partial class gl
        {
            public Button btnLockUnlock;
            public Button button;
            public Grid grid3;
            /// <summary>
            /// Delegate that bbd calls to apply the locked state; bbc has the matching bool
            /// signature.
            /// </summary>
            public Action<bool> applyLockState;
            public ComboBox cbDlDoorType;
            public ComboBox cbDlLeafType;
            public ComboBox cbDlSkinType;
            public ComboBox cbDlCoreInfill;
            public ComboBox cbDlBottomType;
            public ListBox lbDoorModels;
            public ComboBox cbDlVPType;
            public ComboBox cbDlVPGlassType;
            public ComboBox cbDlVPCoreInfill;
            public ListBox lbVPModels;
            public ComboBox cbDlTransomType;
            public ComboBox cbDlTransomInfill;
            public ListBox lbTransomModels;
            public Action refreshBrandList;
            public Button btnHwFilter;
            public Popup hwFilterPopup;
            public ComboBox cbFilterHwCategory;
            public ComboBox cbFilterHwType;
            public ComboBox cbFilterHwModel;
            public ComboBox cbFilterHwDoorModel;
            public TextBlock lblHwFilterCount;
            public ComboBox cbDlSdCategory;
            public StackPanel stackPanelSdDoorType;
            public ComboBox cbDlSdDoorType;
            public StackPanel stackPanelSdSel;
            public ComboBox cbDlSdSelection;
            public StackPanel stackPanelSdCoreInfill;
            public ComboBox cbDlSdCoreInfill;
            public StackPanel stackPanelSdSkinType;
            public ComboBox cbDlSdSkinType;
            public StackPanel stackPanelSdBottomType;
            public ComboBox cbDlSdBottomType;
            public ListBox lbSdModels;
            public Action refreshTrainedSdModels;
            public Action refreshTrainedModels;
            public Action populateInfillDropdown;
            public Action refreshTrainedVPModels;
            public Action refreshTrainedTransomModels;
            public List<HardwareModelDesign> filteredHardwareModels;
            public bool isUpdatingHwFilters;
            public Action updateHwFilterOptions;
            public Action applyHwFilter;
            public Action refreshTrainedHardwareModels;
            /// <summary>
            /// The owning window, through which designLogic, db, the save and unlock calls and the
            /// hardware combos are reached.
            /// </summary>
            public TestRunner bbb;
            public TabControl tabControl;

            /// <summary>
            /// Stores the lock in designLogic.IsLocked and mirrors it in the UI. Locked disables
            /// and dims button and grid3 and turns the toggle into an Unlock button; unlocked
            /// re-enables both at full opacity. In WPF, disabling grid3 also disables every control
            /// inside it.
            /// </summary>
            public void bbc(bool locked)
            {
                bbb.designLogic.IsLocked = locked;
                if (locked)
                {
                    btnLockUnlock.Content = "🔒  Unlock";
                    btnLockUnlock.Background = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                    btnLockUnlock.Foreground = Brushes.White;
                    btnLockUnlock.ToolTip = "Design Logic page is locked. Click to authenticate and unlock.";
                    button.IsEnabled = false;
                    button.Opacity = 0.5;
                    grid3.IsEnabled = false;
                    grid3.Opacity = 0.55;
                }
                else
                {
                    btnLockUnlock.Content = "🔓  Lock Page";
                    btnLockUnlock.Background = new SolidColorBrush(Color.FromRgb(59, 130, 246));
                    btnLockUnlock.Foreground = Brushes.White;
                    btnLockUnlock.ToolTip = "Lock the Design Logic page to prevent unauthorized changes.";
                    button.IsEnabled = true;
                    button.Opacity = 1.0;
                    grid3.IsEnabled = true;
                    grid3.Opacity = 1.0;
                }
            }

            /// <summary>
            /// Toggles the lock. When locked, nothing changes here: unlocking goes through
            /// ShowDesignLogicUnlockDialog with bcp as the callback. When unlocked, the user must
            /// answer Yes before the lock is applied.
            /// </summary>
            public void bbd(object sender, RoutedEventArgs args)
            {
                Action action = null;
                if (bbb.designLogic.IsLocked)
                {
                    TestRunner testRunner = bbb;
                    // The local action starts as null, so the callback passed is always bcp.
                    testRunner.ShowDesignLogicUnlockDialog(action ?? (action = bcp));
                }
                else
                {
                    MessageBoxResult num = MessageBox.Show("Are you sure you want to lock the Design Logic page?\n\nOnce locked, your registered account Email and Password will be required to unlock and make changes.", "Lock Design Logic", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (num == MessageBoxResult.Yes)
                    {
                        // The lock state is applied before SaveDesignLogicSettings runs, so the
                        // save comes after the change; answering No leaves everything as it was.
                        applyLockState(obj: true);
                        bbb.SaveDesignLogicSettings();
                        MessageBox.Show("Design Logic page has been locked.", "Page Locked", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            /// <summary>
            /// On a category change on the design page, the type combo is refilled from
            /// GetTypesForCategory for the chosen category, its first entry is selected, and then
            /// the brand list is refreshed.
            /// </summary>
            public void bbe(object sender, SelectionChangedEventArgs args)
            {
                // No selection becomes an empty category string rather than null.
                string text = ((bbb.cbDlHwCategory.SelectedItem != null) ? bbb.cbDlHwCategory.SelectedItem.ToString() : "");
                bbb.cbDlHwType.Items.Clear();
                List<string> typesForCategory = GetTypesForCategory(text, bbb.designLogic, bbb.db);
                foreach (string item in typesForCategory)
                {
                    bbb.cbDlHwType.Items.Add(item);
                }
                // If the category has no types, the type combo stays empty with no selection.
                if (bbb.cbDlHwType.Items.Count > 0)
                {
                    bbb.cbDlHwType.SelectedIndex = 0;
                }
                // Called last so the brand refresh runs after the type list and its selection are
                // in place.
                refreshBrandList();
            }
        }
    }
}
