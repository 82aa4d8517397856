/*
 * Rebuilds the whole specification panel of the training window from the current model's three
 * template lists: frame, vision and door. Each list becomes a bordered section with a title, an
 * optional header row, one editable row per template and an add button. All controls are built in
 * code rather than bound, so every change that must show up is followed by another full rebuild.
 * The row buttons write the shared fields activeSpecificationProfileType and the matching active
 * frame, vision or door template, then call the canvas-side selection and drawing methods. Each
 * section ties its templates to one fixed part key, which that section's Select, Add and Reset
 * handlers all use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Media;

namespace SmartDoorManagementSystem
{
    public partial class DoorModelTrainingWindow : Window
    {
        /// <summary>
        /// Serves both as the first render and as the refresh step, because the click handlers it
        /// wires call it again after each change. Every call makes new controls, so nothing from an
        /// earlier rebuild survives, and what is shown always comes straight from currentModel and
        /// the active-template fields.
        /// </summary>
        private void RefreshSpecificationPanel()
        {
            // Returns without doing anything when called before the container exists or before a
            // model is loaded, so whatever the container held stays as it was.
            if (specificationProfilesContainer == null || currentModel == null) return;

            // 1. COMPLETE CLEARANCE: Clear the container entirely on every change
            specificationProfilesContainer.Children.Clear();

            // Ensure collections exist
            if (currentModel.FrameTemplates == null)
                currentModel.FrameTemplates = new System.Collections.Generic.List<TestRunner.DoorModelDesign.FrameTemplateDesign>();
            // With the frame check above, these checks replace null lists with empty ones. The
            // Count tests, the foreach loops and the Add handlers below then never meet a null
            // list, which means the model is changed just by being displayed.
            if (currentModel.VisionTemplates == null)
                currentModel.VisionTemplates = new System.Collections.Generic.List<TestRunner.DoorModelDesign.VisionTemplateDesign>();
            if (currentModel.DoorTemplates == null)
                currentModel.DoorTemplates = new System.Collections.Generic.List<TestRunner.DoorModelDesign.DoorTemplateDesign>();

            // Ensure model name is updated
            UpdateSpecificationModelName();

            // --- 1. FRAME PROFILE SECTION ---
            var frameSection = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 29, 41)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 60, 80)),
                BorderThickness = new System.Windows.Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(5),
                Padding = new System.Windows.Thickness(8),
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            // Each section's vertical stack holds, in this order, the title, the header row (only
            // when there are templates), the template rows and the add button.
            var frameStack = new System.Windows.Controls.StackPanel();
            // The section title is added before any check on the template count, so it shows even
            // for an empty list.
            frameStack.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Frame Profile",
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Margin = new System.Windows.Thickness(0, 0, 0, 6)
            });

            // With no frame templates, the header row and the loop are skipped, and the section
            // shows only its title and the add button.
            if (currentModel.FrameTemplates.Count > 0)
            {
                // Header row for inputs
                var framePropHeader = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 4) };
                // Header widths match the row controls beneath them so the columns line up. Door
                // Type 100 and Core Infill 80 match the combo widths, Face W and Jamb W 45 match
                // the text boxes, Template 65 is the 61-wide select button plus its 4 right
                // margin, and Status 55 is the status text width. Changing a row control's width
                // means changing its header here too.
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Door Type", Width = 100, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Core Infill", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Face W", Width = 45, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Jamb W", Width = 45, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Template", Width = 65, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                framePropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Status", Width = 55, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                frameStack.Children.Add(framePropHeader);

                // Each pass builds one horizontal row. Its inputs get setter lambdas that assign
                // straight into this template object, so edits go into the model's own instance
                // and not into a copy.
                foreach (var template in currentModel.FrameTemplates)
                {
                    // Null properties are shown with fallback values, for example "Swinging Door"
                    // for door type or "50" for face width. The fallback is only the value handed
                    // to the control; these lines do not write it into the template. The widths
                    // are kept as strings, and this method does no parsing or range check on them.
                    var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 6) };

                    // Door Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Swinging Door", "Sliding Door" }, template.DoorType ?? "Swinging Door", (string val) => template.DoorType = val, 100));

                    // Core Infill ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Honey Comb", "Rockwool", "Polyurethane" }, template.CoreInfill ?? "Honey Comb", (string val) => template.CoreInfill = val, 80));

                    // Face Width TextBox
                    row.Children.Add(CreateCompactTextBox(template.FrameFaceWidth ?? "50", (string val) => template.FrameFaceWidth = val, 45));

                    // Jamb Width TextBox
                    row.Children.Add(CreateCompactTextBox(template.FrameJambWidth ?? "100", (string val) => template.FrameJambWidth = val, 45));

                    // Select/Selected Button
                    var isSelected = (activeSpecificationProfileType == "Frame" && activeFrameTemplate == template);
                    // The button text and background both depend on isSelected, which needs the
                    // profile type and the exact template instance to match. For example, with
                    // "Vision" active, no frame row reads Selected even if activeFrameTemplate
                    // still points at one of them.
                    var selectButton = new System.Windows.Controls.Button
                    {
                        Content = isSelected ? "Selected" : "Select",
                        Width = 61,
                        Height = 22,
                        Background = isSelected
                            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11))
                            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)),
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0),
                        FontSize = 10
                    };
                    // The loop variable is copied into a local declared inside the loop body, so
                    // each row's button handlers keep their own template. Clicking the third row
                    // always acts on the third template, whatever the foreach capture rules of the
                    // compiler in use.
                    var tCapture = template;
                    // The active template and profile type are set first, so the calls that follow
                    // run against the new selection. The panel is rebuilt after that, so this row
                    // is drawn as Selected and the previously selected row goes back to Select.
                    selectButton.Click += (_, __) =>
                    {
                        activeFrameTemplate = tCapture;
                        activeSpecificationProfileType = "Frame";
                        // "Layout_FrameProfile" is the part key for every frame template. The Add
                        // handler and the reset branch in this section use the same key, so
                        // renaming it means changing all three places.
                        SyncSelectedEntitiesFromTemplate("Layout_FrameProfile", tCapture.Selection);
                        OnSelectFrameProfileClicked();
                        // This rebuild discards the very button being clicked. The handler goes on
                        // afterwards using only captured fields, not the removed controls.
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(selectButton);

                    // Status display
                    bool isTrained = (template.Selection != null && template.Selection.IsSelected);
                    // Training status comes only from Selection: a null Selection and one with
                    // IsSelected false both show "Not Trained". The other fields of the template
                    // play no part.
                    var statusDisplay = new System.Windows.Controls.TextBlock
                    {
                        Text = isTrained ? "Trained" : "Not Trained",
                        Foreground = isTrained ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightGray,
                        FontSize = 9.5,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Width = 55,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0)
                    };
                    // The status text sits between the select button and the reset button,
                    // matching the order of the Template and Status headers.
                    row.Children.Add(statusDisplay);

                    // Circle Reset Button
                    var resetButton = TestRunner.CreateResetCircleButton("Reset trained data for this template", () =>
                    {
                        // Resetting a template with no Selection, or one not yet trained, returns
                        // at once with no prompt. The confirmation therefore appears only when
                        // there is trained data to lose.
                        if (tCapture.Selection == null || !tCapture.Selection.IsSelected) return;
                        var msgResult = MessageBox.Show("Are you sure you want to reset trained data for this template?", "Reset Template", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        // Any answer other than Yes, including closing the box, leaves the
                        // template as it was.
                        if (msgResult != MessageBoxResult.Yes) return;

                        // The stored training is cleared in place on the same Selection object
                        // rather than by replacing it, so anything else holding that reference
                        // sees the cleared values. SelectedIndices is emptied only when the list
                        // exists.
                        tCapture.Selection.IsSelected = false;
                        tCapture.Selection.Width = 0;
                        tCapture.Selection.Height = 0;
                        tCapture.Selection.EntityCount = 0;
                        tCapture.Selection.Details = "Not Trained";
                        if (tCapture.Selection.SelectedIndices != null) tCapture.Selection.SelectedIndices.Clear();

                        // The part's entity list is cleared only when this template is the active
                        // frame template. Resetting some other row therefore keeps the canvas
                        // selection of whichever template is currently selected. The ContainsKey
                        // test avoids an indexer failure when the part has no entry yet.
                        if (activeSpecificationProfileType == "Frame" && activeFrameTemplate == tCapture)
                        {
                            if (selectedEntitiesByPart.ContainsKey("Layout_FrameProfile"))
                                selectedEntitiesByPart["Layout_FrameProfile"].Clear();
                        }
                        // The panel is rebuilt first, so the row turns to "Not Trained". The part
                        // map and entity colours are then rebuilt from the cleared data, and
                        // stroke thicknesses are updated last, as in every other handler here.
                        RefreshSpecificationPanel();
                        RebuildEntityPartMap();
                        RefreshAllEntityColors();
                        UpdateShapeStrokeThicknesses();
                    });
                    // The reset button comes from a shared factory, so its spacing is set here
                    // after creation to fit between the status text and the delete button.
                    resetButton.Margin = new System.Windows.Thickness(2, 0, 2, 0);
                    row.Children.Add(resetButton);

                    // Delete button
                    var deleteButton = new System.Windows.Controls.Button
                    {
                        Content = "X",
                        Width = 20,
                        Height = 22,
                        Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
                        Foreground = System.Windows.Media.Brushes.White,
                        BorderThickness = new System.Windows.Thickness(0),
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        FontSize = 10,
                        Padding = new System.Windows.Thickness(0),
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new System.Windows.Thickness(4, 0, 0, 0)
                    };
                    // Deleting removes the template at once, with no prompt. The handler runs on a
                    // later click and not inside the foreach, so removing from the list here does
                    // not disturb the loop that built the rows.
                    deleteButton.Click += (_, __) =>
                    {
                        currentModel.FrameTemplates.Remove(tCapture);
                        // Only the active template reference is cleared, and
                        // activeSpecificationProfileType keeps "Frame". After the rebuild no frame
                        // row shows Selected, because isSelected also needs the instance to match.
                        if (activeFrameTemplate == tCapture) activeFrameTemplate = null;
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(deleteButton);

                    // A row is added to the section only after all its controls are in place.
                    frameStack.Children.Add(row);
                }
            }

            // Add template row
            var addFrameBtn = new System.Windows.Controls.Button
            {
                Content = "+ Add Template",
                Height = 24,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 197, 94)),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new System.Windows.Thickness(0, 4, 0, 0)
            };
            // A new template gets the same values the rows fall back to for null properties. A
            // freshly added row and a loaded row with missing values therefore look the same.
            addFrameBtn.Click += (_, __) =>
            {
                var newTemplate = new TestRunner.DoorModelDesign.FrameTemplateDesign
                {
                    DoorType = "Swinging Door",
                    CoreInfill = "Honey Comb",
                    FrameFaceWidth = "50",
                    FrameJambWidth = "100"
                };
                // The new template is added at the end of the list and made active. It then goes
                // through the same sync, select, rebuild and stroke steps as a Select click, so it
                // appears at the bottom already marked Selected and ready to be taught from the
                // drawing.
                currentModel.FrameTemplates.Add(newTemplate);
                activeFrameTemplate = newTemplate;
                activeSpecificationProfileType = "Frame";
                SyncSelectedEntitiesFromTemplate("Layout_FrameProfile", newTemplate.Selection);
                OnSelectFrameProfileClicked();
                RefreshSpecificationPanel();
                UpdateShapeStrokeThicknesses();
            };
            frameStack.Children.Add(addFrameBtn);

            // Sections are added in a fixed order, frame then vision then door, which is their
            // order from top to bottom in the panel.
            frameSection.Child = frameStack;
            specificationProfilesContainer.Children.Add(frameSection);

            // --- 2. VISION PROFILE SECTION ---
            var visionSection = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 29, 41)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 60, 80)),
                BorderThickness = new System.Windows.Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(5),
                Padding = new System.Windows.Thickness(8),
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            var visionStack = new System.Windows.Controls.StackPanel();
            visionStack.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Vision Profile",
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Margin = new System.Windows.Thickness(0, 0, 0, 6)
            });

            // Vision rows have no door type or width fields. They edit core infill, skin type,
            // panel type and glass type instead.
            if (currentModel.VisionTemplates.Count > 0)
            {
                // Column widths follow the controls in each vision row: three 80-wide combos, a
                // 70-wide glass combo, then 65 for the select button plus its margin and 55 for
                // the status text.
                var visionPropHeader = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 4) };
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Core Infill", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Skin Type", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Panel Type", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Glass Type", Width = 70, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Template", Width = 65, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Status", Width = 55, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                visionStack.Children.Add(visionPropHeader);

                foreach (var template in currentModel.VisionTemplates)
                {
                    // Null vision fields are shown with the same kind of fallbacks as frame rows,
                    // such as "Double Skin" or "Single", and are not written back by these lines.
                    var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 6) };

                    // Core Infill ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Honey Comb", "Rockwool", "Polyurethane" }, template.CoreInfill ?? "Honey Comb", (string val) => template.CoreInfill = val, 80));

                    // Skin Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Double Skin", "Single Plate" }, template.DoorSkinType ?? "Double Skin", (string val) => template.DoorSkinType = val, 80));

                    // Panel Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Frame type", "Flush Type" }, template.GlassPanelType ?? "Frame type", (string val) => template.GlassPanelType = val, 80));

                    // Glass Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Single", "Air Block" }, template.VisionGlassType ?? "Single", (string val) => template.VisionGlassType = val, 70));

                    // Select/Selected Button
                    var isSelected = (activeSpecificationProfileType == "Vision" && activeVisionTemplate == template);
                    // Selected needs the "Vision" profile type and this exact instance, just as in
                    // the frame section.
                    var selectButton = new System.Windows.Controls.Button
                    {
                        Content = isSelected ? "Selected" : "Select",
                        Width = 61,
                        Height = 22,
                        Background = isSelected
                            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11))
                            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)),
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0),
                        FontSize = 10
                    };
                    // Same per-row copy as in the frame section, so each vision row's handlers
                    // keep their own template.
                    var tCapture = template;
                    selectButton.Click += (_, __) =>
                    {
                        activeVisionTemplate = tCapture;
                        activeSpecificationProfileType = "Vision";
                        // Vision templates are trained against the "Layout_GlassDetails" part, the
                        // same key used by this section's add handler and reset branch.
                        SyncSelectedEntitiesFromTemplate("Layout_GlassDetails", tCapture.Selection);
                        OnSelectVisionProfileClicked();
                        // The rebuild must follow the field assignments, because isSelected is
                        // worked out from them while the rows are rebuilt.
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(selectButton);

                    // Status display
                    bool isTrained = (template.Selection != null && template.Selection.IsSelected);
                    // As for frames, a null or unselected Selection reads "Not Trained".
                    var statusDisplay = new System.Windows.Controls.TextBlock
                    {
                        Text = isTrained ? "Trained" : "Not Trained",
                        Foreground = isTrained ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightGray,
                        FontSize = 9.5,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Width = 55,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0)
                    };
                    row.Children.Add(statusDisplay);

                    // Circle Reset Button
                    var resetButton = TestRunner.CreateResetCircleButton("Reset trained data for this template", () =>
                    {
                        // Same reset rules as the frame rows: no prompt unless the template is
                        // trained, no change without Yes, and the "Layout_GlassDetails" list is
                        // cleared only when this template is the active vision template.
                        if (tCapture.Selection == null || !tCapture.Selection.IsSelected) return;
                        var msgResult = MessageBox.Show("Are you sure you want to reset trained data for this template?", "Reset Template", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (msgResult != MessageBoxResult.Yes) return;

                        tCapture.Selection.IsSelected = false;
                        tCapture.Selection.Width = 0;
                        tCapture.Selection.Height = 0;
                        tCapture.Selection.EntityCount = 0;
                        tCapture.Selection.Details = "Not Trained";
                        if (tCapture.Selection.SelectedIndices != null) tCapture.Selection.SelectedIndices.Clear();

                        if (activeSpecificationProfileType == "Vision" && activeVisionTemplate == tCapture)
                        {
                            if (selectedEntitiesByPart.ContainsKey("Layout_GlassDetails"))
                                selectedEntitiesByPart["Layout_GlassDetails"].Clear();
                        }
                        // The same four refresh calls, in the same order as the frame reset, keep
                        // the panel, part map, colours and strokes in step.
                        RefreshSpecificationPanel();
                        RebuildEntityPartMap();
                        RefreshAllEntityColors();
                        UpdateShapeStrokeThicknesses();
                    });
                    resetButton.Margin = new System.Windows.Thickness(2, 0, 2, 0);
                    row.Children.Add(resetButton);

                    // Delete button
                    var deleteButton = new System.Windows.Controls.Button
                    {
                        Content = "X",
                        Width = 20,
                        Height = 22,
                        Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
                        Foreground = System.Windows.Media.Brushes.White,
                        BorderThickness = new System.Windows.Thickness(0),
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        FontSize = 10,
                        Padding = new System.Windows.Thickness(0),
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new System.Windows.Thickness(4, 0, 0, 0)
                    };
                    deleteButton.Click += (_, __) =>
                    {
                        // Removing a vision template clears activeVisionTemplate only if it was
                        // that template. The active frame and door templates stay as they were.
                        currentModel.VisionTemplates.Remove(tCapture);
                        if (activeVisionTemplate == tCapture) activeVisionTemplate = null;
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(deleteButton);

                    visionStack.Children.Add(row);
                }
            }

            var addVisionBtn = new System.Windows.Controls.Button
            {
                Content = "+ Add Template",
                Height = 24,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 197, 94)),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new System.Windows.Thickness(0, 4, 0, 0)
            };
            addVisionBtn.Click += (_, __) =>
            {
                // These defaults match the fallbacks used when showing a vision row whose fields
                // are null.
                var newTemplate = new TestRunner.DoorModelDesign.VisionTemplateDesign
                {
                    CoreInfill = "Honey Comb",
                    DoorSkinType = "Double Skin",
                    GlassPanelType = "Frame type",
                    VisionGlassType = "Single"
                };
                // Adding a template makes it the active vision template straight away, by the same
                // steps as clicking Select on it.
                currentModel.VisionTemplates.Add(newTemplate);
                activeVisionTemplate = newTemplate;
                activeSpecificationProfileType = "Vision";
                SyncSelectedEntitiesFromTemplate("Layout_GlassDetails", newTemplate.Selection);
                OnSelectVisionProfileClicked();
                RefreshSpecificationPanel();
                UpdateShapeStrokeThicknesses();
            };
            visionStack.Children.Add(addVisionBtn);

            visionSection.Child = visionStack;
            specificationProfilesContainer.Children.Add(visionSection);

            // --- 3. DOOR PROFILE SECTION ---
            var doorSection = new System.Windows.Controls.Border
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(25, 29, 41)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(55, 60, 80)),
                BorderThickness = new System.Windows.Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(5),
                Padding = new System.Windows.Thickness(8),
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            };
            var doorStack = new System.Windows.Controls.StackPanel();
            doorStack.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Door Profile",
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                FontSize = 12,
                Margin = new System.Windows.Thickness(0, 0, 0, 6)
            });

            // Door rows reuse the door type and core infill choices of frame rows and the skin
            // choice of vision rows, but have no width fields.
            if (currentModel.DoorTemplates.Count > 0)
            {
                // Widths match the door row controls: 100 for door type, 80 each for core infill
                // and skin, 65 for the select button plus margin and 55 for status.
                var doorPropHeader = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 4) };
                doorPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Door Type", Width = 100, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                doorPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Core Infill", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                doorPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Skin Type", Width = 80, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                doorPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Template", Width = 65, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                doorPropHeader.Children.Add(new System.Windows.Controls.TextBlock { Text = "Status", Width = 55, FontSize = 9, Foreground = System.Windows.Media.Brushes.DarkGray });
                doorStack.Children.Add(doorPropHeader);

                foreach (var template in currentModel.DoorTemplates)
                {
                    // Null door fields are shown as "Swinging Door", "Honey Comb" or "Double
                    // Skin", matching the defaults of the add handler below.
                    var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 6) };

                    // Door Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Swinging Door", "Sliding Door" }, template.DoorType ?? "Swinging Door", (string val) => template.DoorType = val, 100));

                    // Core Infill ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Honey Comb", "Rockwool", "Polyurethane" }, template.CoreInfill ?? "Honey Comb", (string val) => template.CoreInfill = val, 80));

                    // Skin Type ComboBox
                    row.Children.Add(CreateCompactComboBox(new string[] { "Double Skin", "Single Plate" }, template.DoorSkinType ?? "Double Skin", (string val) => template.DoorSkinType = val, 80));

                    // Select/Selected Button
                    var isSelected = (activeSpecificationProfileType == "Door" && activeDoorTemplate == template);
                    var selectButton = new System.Windows.Controls.Button
                    {
                        Content = isSelected ? "Selected" : "Select",
                        Width = 61,
                        Height = 22,
                        Background = isSelected
                            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11))
                            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)),
                        Foreground = System.Windows.Media.Brushes.White,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0),
                        FontSize = 10
                    };
                    // Same per-row copy as in the other sections, so each door row's handlers act
                    // on their own template.
                    var tCapture = template;
                    selectButton.Click += (_, __) =>
                    {
                        activeDoorTemplate = tCapture;
                        activeSpecificationProfileType = "Door";
                        // Door templates are trained against the "Layout_DoorElevation" part, the
                        // same key used by this section's add handler and reset branch.
                        SyncSelectedEntitiesFromTemplate("Layout_DoorElevation", tCapture.Selection);
                        OnSelectDoorProfileClicked();
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(selectButton);

                    // Status display
                    bool isTrained = (template.Selection != null && template.Selection.IsSelected);
                    // Training status for door rows depends only on Selection, as in the other
                    // sections.
                    var statusDisplay = new System.Windows.Controls.TextBlock
                    {
                        Text = isTrained ? "Trained" : "Not Trained",
                        Foreground = isTrained ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightGray,
                        FontSize = 9.5,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Width = 55,
                        Margin = new System.Windows.Thickness(0, 0, 4, 0)
                    };
                    row.Children.Add(statusDisplay);

                    // Circle Reset Button
                    var resetButton = TestRunner.CreateResetCircleButton("Reset trained data for this template", () =>
                    {
                        // Same reset rules as the other sections, with "Layout_DoorElevation"
                        // cleared only when this template is the active door template.
                        if (tCapture.Selection == null || !tCapture.Selection.IsSelected) return;
                        var msgResult = MessageBox.Show("Are you sure you want to reset trained data for this template?", "Reset Template", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (msgResult != MessageBoxResult.Yes) return;

                        tCapture.Selection.IsSelected = false;
                        tCapture.Selection.Width = 0;
                        tCapture.Selection.Height = 0;
                        tCapture.Selection.EntityCount = 0;
                        tCapture.Selection.Details = "Not Trained";
                        if (tCapture.Selection.SelectedIndices != null) tCapture.Selection.SelectedIndices.Clear();

                        if (activeSpecificationProfileType == "Door" && activeDoorTemplate == tCapture)
                        {
                            if (selectedEntitiesByPart.ContainsKey("Layout_DoorElevation"))
                                selectedEntitiesByPart["Layout_DoorElevation"].Clear();
                        }
                        RefreshSpecificationPanel();
                        RebuildEntityPartMap();
                        RefreshAllEntityColors();
                        UpdateShapeStrokeThicknesses();
                    });
                    resetButton.Margin = new System.Windows.Thickness(2, 0, 2, 0);
                    row.Children.Add(resetButton);

                    // Delete button
                    var deleteButton = new System.Windows.Controls.Button
                    {
                        Content = "X",
                        Width = 20,
                        Height = 22,
                        Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)),
                        Foreground = System.Windows.Media.Brushes.White,
                        BorderThickness = new System.Windows.Thickness(0),
                        FontWeight = System.Windows.FontWeights.Bold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        FontSize = 10,
                        Padding = new System.Windows.Thickness(0),
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new System.Windows.Thickness(4, 0, 0, 0)
                    };
                    deleteButton.Click += (_, __) =>
                    {
                        // Only activeDoorTemplate is cleared, and only when it was this template.
                        // The profile type string is left as it is, so no door row reads Selected
                        // after the rebuild.
                        currentModel.DoorTemplates.Remove(tCapture);
                        if (activeDoorTemplate == tCapture) activeDoorTemplate = null;
                        RefreshSpecificationPanel();
                        UpdateShapeStrokeThicknesses();
                    };
                    row.Children.Add(deleteButton);

                    doorStack.Children.Add(row);
                }
            }

            var addDoorBtn = new System.Windows.Controls.Button
            {
                Content = "+ Add Template",
                Height = 24,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 197, 94)),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new System.Windows.Thickness(0, 4, 0, 0)
            };
            addDoorBtn.Click += (_, __) =>
            {
                // These door defaults match the fallbacks the door rows show for null fields.
                var newTemplate = new TestRunner.DoorModelDesign.DoorTemplateDesign
                {
                    DoorType = "Swinging Door",
                    CoreInfill = "Honey Comb",
                    DoorSkinType = "Double Skin"
                };
                // The new door template becomes active at once, by the same sync, select, rebuild
                // and stroke steps as a Select click.
                currentModel.DoorTemplates.Add(newTemplate);
                activeDoorTemplate = newTemplate;
                activeSpecificationProfileType = "Door";
                SyncSelectedEntitiesFromTemplate("Layout_DoorElevation", newTemplate.Selection);
                OnSelectDoorProfileClicked();
                RefreshSpecificationPanel();
                UpdateShapeStrokeThicknesses();
            };
            doorStack.Children.Add(addDoorBtn);

            doorSection.Child = doorStack;
            // The door section is added last, so it always sits below the frame and vision
            // sections.
            specificationProfilesContainer.Children.Add(doorSection);
        }
    }
}
