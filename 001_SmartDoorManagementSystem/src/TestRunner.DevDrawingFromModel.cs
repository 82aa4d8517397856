/*
 * Lets the user pick one of the trained door models and enter opening height, width and jamb size,
 * then writes a DXF drawing of that door into the client's output folder.
 * GenerateDevDrawingFromModel builds a modal dialog and passes the chosen model and the parsed
 * numbers to GenerateDevDxfFromTrainedModel. That method collects the hardware linked to the
 * model, has the door parts drawn into an entity buffer, wraps that buffer in DXF header, table
 * and entity sections, and saves the file. It then advances the company's next drawing number,
 * stores it in company_profile.json and opens the result. Both methods rely on the window's
 * designLogic, db, companyProfile and dev-drawing text boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        private void GenerateDevDrawingFromModel()
        {
            // An empty model list stops here, so the code below can always read DoorModels[0] and
            // start with a selection.
            if (designLogic == null || designLogic.DoorModels == null || designLogic.DoorModels.Count == 0)
            {
                MessageBox.Show("No trained door models found. Please train at least one door model in the Design Logic tab first.", "No Models", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            Window dlg = new Window { Title = "Generate Dev Drawing from Trained Model", Width = 420, Height = 420, WindowStartupLocation = WindowStartupLocation.CenterScreen, Background = new SolidColorBrush(Color.FromRgb(18, 18, 28)), ResizeMode = ResizeMode.NoResize };
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };

            panel.Children.Add(new TextBlock { Text = "Select Trained Door Model", Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 14, Margin = new Thickness(0, 0, 0, 10) });

            ComboBox cbModels = new ComboBox { Height = 28, Margin = new Thickness(0, 0, 0, 15) };
            // Items are added in DoorModels order, so a combo index is also an index into
            // DoorModels; the selection handler and the Generate button both rely on this.
            foreach (var m in designLogic.DoorModels)
            {
                string label = $"{m.DoorType} | {m.DoorLeafType} | {m.DoorSkinType}";
                if (!string.IsNullOrEmpty(m.Timestamp)) label += " (" + m.Timestamp + ")";
                cbModels.Items.Add(label);
            }
            // The combo is always non-empty here because of the guard above, so the first model
            // starts selected.
            if (cbModels.Items.Count > 0) cbModels.SelectedIndex = 0;
            panel.Children.Add(cbModels);

            panel.Children.Add(new TextBlock { Text = "Actual Door Dimensions (mm)", Foreground = Brushes.LightGray, FontSize = 11, Margin = new Thickness(0, 0, 0, 5) });
            
            Grid actualDimsGrid = new Grid();
            actualDimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actualDimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            actualDimsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actualDimsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            actualDimsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The boxes are filled from the first model because that is the starting selection; a
            // later selection change refills them through the handler below.
            var firstModel = designLogic.DoorModels[0];
            // Any dimension of zero or less on the model falls back to a fixed default (2100
            // height, 900 width, 150 jamb), so the boxes never start empty.
            TextBox txtActualHeight = new TextBox { Text = firstModel.SOHeight > 0 ? firstModel.SOHeight.ToString("0.0") : "2100", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            TextBox txtActualWidth = new TextBox { Text = firstModel.SOWidth > 0 ? firstModel.SOWidth.ToString("0.0") : "900", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };
            TextBox txtActualJamb = new TextBox { Text = firstModel.JambDepth > 0 ? firstModel.JambDepth.ToString("0.0") : "150", Height = 26, Background = new SolidColorBrush(Color.FromRgb(30, 30, 40)), Foreground = Brushes.White, BorderBrush = Brushes.DimGray };

            var heightBlock = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            heightBlock.Children.Add(new TextBlock { Text = "S/O Height", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0,0,0,3) });
            heightBlock.Children.Add(txtActualHeight);
            Grid.SetRow(heightBlock, 0); Grid.SetColumn(heightBlock, 0);
            actualDimsGrid.Children.Add(heightBlock);

            var widthBlock = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            widthBlock.Children.Add(new TextBlock { Text = "S/O Width", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0,0,0,3) });
            widthBlock.Children.Add(txtActualWidth);
            Grid.SetRow(widthBlock, 0); Grid.SetColumn(widthBlock, 2);
            actualDimsGrid.Children.Add(widthBlock);

            var jambBlock = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            jambBlock.Children.Add(new TextBlock { Text = "Jamb Width", Foreground = Brushes.LightGray, FontSize = 10, Margin = new Thickness(0,0,0,3) });
            jambBlock.Children.Add(txtActualJamb);
            Grid.SetRow(jambBlock, 1); Grid.SetColumn(jambBlock, 0);
            actualDimsGrid.Children.Add(jambBlock);

            panel.Children.Add(actualDimsGrid);

            // link with selection change
            cbModels.SelectionChanged += (s, e) => {
                // The bounds check skips the -1 index a combo can report when nothing is selected.
                if (cbModels.SelectedIndex >= 0 && cbModels.SelectedIndex < designLogic.DoorModels.Count)
                {
                    var m = designLogic.DoorModels[cbModels.SelectedIndex];
                    txtActualHeight.Text = m.SOHeight > 0 ? m.SOHeight.ToString("0.0") : "2100";
                    txtActualWidth.Text = m.SOWidth > 0 ? m.SOWidth.ToString("0.0") : "900";
                    txtActualJamb.Text = m.JambDepth > 0 ? m.JambDepth.ToString("0.0") : "150";
                }
            };

            Button btnGenerate = new Button { Content = "Generate DXF", Height = 36, Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)), Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 13, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, Margin = new Thickness(0, 15, 0, 0) };
            btnGenerate.Click += (s, e) => {
                if (cbModels.SelectedIndex >= 0)
                {
                    var m = designLogic.DoorModels[cbModels.SelectedIndex];
                    double h = 0, w = 0, j = 0;
                    // A failed parse leaves the value at 0, so text such as "abc" is caught by the
                    // positive-value check below.
                    double.TryParse(txtActualHeight.Text, out h);
                    double.TryParse(txtActualWidth.Text, out w);
                    double.TryParse(txtActualJamb.Text, out j);
                    // All three values must be above zero; a rejected entry keeps the dialog open
                    // so the user can correct it.
                    if (h <= 0 || w <= 0 || j <= 0)
                    {
                        MessageBox.Show("Please enter valid S/O Height, S/O Width, and Jamb Width values.", "Invalid Dimensions", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // Only valid input closes the dialog before the drawing is generated.
                    dlg.Close();
                    GenerateDevDxfFromTrainedModel(m, h, w, j);
                }
            };
            panel.Children.Add(btnGenerate);

            dlg.Content = panel;
            // ShowDialog blocks until the dialog closes, either through Generate or by the user
            // closing it.
            dlg.ShowDialog();
        }

        private void GenerateDevDxfFromTrainedModel(DoorModelDesign model, double actualHeight, double actualWidth, double actualJamb)
        {
            // Every step below runs inside this try, so a failure at any point ends in one error
            // message and not in a crash.
            try
            {
                StringBuilder sb = new StringBuilder();
                var target = new DrawingTarget(sb);

                // The title line is added to the entity buffer before any door geometry and shows
                // the opening as width x height rounded to whole millimetres.
                target.DrawText("CNC_DIM", $"DEV DRAWING - {model.DoorType} | {model.DoorLeafType} | S/O: {actualWidth:F0}x{actualHeight:F0}mm", 0, 80, 30);

                List<string> hardwareList = new List<string>();
                List<int> hardwareQtys = new List<int>();
                // If any hardware source is missing, the lists stay empty and the drawing is made
                // with no hardware.
                if (designLogic != null && designLogic.HardwareModels != null && db != null && db.HardwareItems != null)
                {
                    foreach (var hm in designLogic.HardwareModels)
                    {
                        if (IsHardwareModelTiedToDoorModel(hm, model))
                        {
                            // Matching ignores case on category, brand and model name and takes
                            // the first catalog item that matches; a linked hardware model with no
                            // catalog match is skipped.
                            var match = db.HardwareItems.FirstOrDefault(h => 
                                string.Equals(h.Category, hm.Category, StringComparison.OrdinalIgnoreCase) && 
                                string.Equals(h.Brand, hm.Brand, StringComparison.OrdinalIgnoreCase) && 
                                string.Equals(h.Model, hm.ModelName, StringComparison.OrdinalIgnoreCase));
                            if (match != null)
                            {
                                hardwareList.Add(match.Id);
                                // Every matched item gets a quantity of 3, and hardwareQtys stays
                                // index-aligned with hardwareList.
                                hardwareQtys.Add(3);
                            }
                        }
                    }
                }

                // The item takes the actual entered sizes and the model's type and leaf widths;
                // vision and transom are always set on.
                var item = new DevDrawingItem
                {
                    Width = actualWidth,
                    Height = actualHeight,
                    Jamb = actualJamb,
                    LeafType = model.DoorLeafType,
                    DoorType = model.DoorType,
                    DoorSkinType = model.DoorSkinType,
                    HasVision = true,
                    HasTransom = true,
                    HardwareList = hardwareList,
                    HardwareQtys = hardwareQtys,
                    ActiveLeafW = model.ActiveLeafW,
                    InactiveLeafW = model.InactiveLeafW
                };

                double curX = 0;
                double dummyY = 0;
                // The parts draw into the same target as the title; dummyY gets a value back by
                // ref that is not used afterward.
                DrawModelPartsOnTarget(target, model, item, actualJamb, curX, ref dummyY, 400, 0);

                // An extent still at double.MaxValue or double.MinValue counts as unset and
                // becomes 0, so the header never contains those extreme values.
                double minX = target.MinX == double.MaxValue ? 0 : target.MinX;
                double maxX = target.MaxX == double.MinValue ? 0 : target.MaxX;
                double minY = target.MinY == double.MaxValue ? 0 : target.MinY;
                double maxY = target.MaxY == double.MinValue ? 0 : target.MaxY;

                double cx = (minX + maxX) / 2.0;
                double cy = (minY + maxY) / 2.0;
                // The view height is the drawing height plus 10%, for example Y from 0 to 2200
                // gives 2420; anything under 1 becomes 1000 so the view is never near zero.
                double viewSize = (maxY - minY) * 1.1;
                if (viewSize < 1.0) viewSize = 1000;

                StringBuilder full = new StringBuilder();
                // DXF is written as pairs of lines, a group code followed by its value: 0 starts
                // an item, 2 names it, 9 names a header variable, and 10/20/30 give X/Y/Z.
                full.AppendLine("0\nSECTION\n2\nHEADER");
                full.AppendLine("9\n$ACADVER\n1\nAC1009");
                full.AppendLine("9\n$INSBASE\n10\n0.0\n20\n0.0\n30\n0.0");
                // The extents and limits use the same box that was measured from the target,
                // written with three decimals.
                full.AppendLine("9\n$EXTMIN\n10\n" + minX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + minY.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                full.AppendLine("9\n$EXTMAX\n10\n" + maxX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + maxY.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                full.AppendLine("9\n$LIMMIN\n10\n" + minX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + minY.ToString("F3", CultureInfo.InvariantCulture));
                full.AppendLine("9\n$LIMMAX\n10\n" + maxX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + maxY.ToString("F3", CultureInfo.InvariantCulture));
                full.AppendLine("9\n$VIEWCTR\n10\n" + cx.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + cy.ToString("F3", CultureInfo.InvariantCulture));
                full.AppendLine("9\n$VIEWSIZE\n40\n" + viewSize.ToString("F3", CultureInfo.InvariantCulture));
                full.AppendLine("0\nENDSEC");
                full.AppendLine("0\nSECTION\n2\nTABLES");
                // The 70 value is the entry count of the table (two linetypes here); DASHED
                // defines a 20-unit pattern of 10 drawn and 10 gap.
                full.AppendLine("0\nTABLE\n2\nLTYPE\n70\n2");
                full.AppendLine("0\nLTYPE\n2\nCONTINUOUS\n70\n0\n3\nSolid line\n72\n65\n73\n0\n40\n0.0");
                full.AppendLine("0\nLTYPE\n2\nDASHED\n70\n0\n3\nDashed\n72\n65\n73\n2\n40\n20.0\n49\n10.0\n49\n-10.0");
                full.AppendLine("0\nENDTAB");
                // These three layers must include every layer name the drawing code writes to,
                // such as CNC_DIM used by the title; group 62 is the colour number and 6 is the
                // linetype.
                full.AppendLine("0\nTABLE\n2\nLAYER\n70\n3");
                full.AppendLine("0\nLAYER\n2\nCNC_OUTLINE\n70\n0\n62\n7\n6\nCONTINUOUS");
                full.AppendLine("0\nLAYER\n2\nCNC_BEND\n70\n0\n62\n2\n6\nDASHED");
                full.AppendLine("0\nLAYER\n2\nCNC_DIM\n70\n0\n62\n7\n6\nCONTINUOUS");
                full.AppendLine("0\nENDTAB\n0\nENDSEC");
                full.AppendLine("0\nSECTION\n2\nENTITIES");
                // sb, which was handed to the DrawingTarget at construction, becomes the entity
                // content between the ENTITIES header and ENDSEC.
                full.Append(sb.ToString());
                full.AppendLine("0\nENDSEC\n0\nEOF");

                // Each text-box value has a fixed fallback used when that control is null.
                string clientName = txtDevClientName != null ? txtDevClientName.Text : "Test Client Corp";
                string outFolder = GetOutputFolder(clientName, "Dev drawing");

                // The file name uses the drawing number shown before this run; the number is
                // advanced only after the file is written.
                string drawnBy = SanitizeFileName(txtDevNo != null ? txtDevNo.Text : "DEV-1001");
                string projName = SanitizeFileName(txtDevProjectName != null ? txtDevProjectName.Text : "PROJ-1001");
                // An empty date box is replaced by today's date as day, short month name and
                // four-digit year.
                string date = (txtDevDate != null && !string.IsNullOrEmpty(txtDevDate.Text)) ? txtDevDate.Text : DateTime.Now.ToString("dd MMM yyyy");
                string dateSafe = SanitizeFileName(date);

                string fileName = $"{drawnBy}_{projName}_{dateSafe}.dxf";
                string fullPath = System.IO.Path.Combine(outFolder, fileName);

                // ASCII encoding turns any non-ASCII character, for example in model names inside
                // the title text, into '?'.
                System.IO.File.WriteAllText(fullPath, full.ToString(), Encoding.ASCII);

                int currentNum;
                // A number that does not parse leaves the profile and the box unchanged.
                if (int.TryParse(companyProfile.DevDrawingNextNumber, out currentNum))
                {
                    // The zero-padding keeps the old width, so "0042" becomes "0043"; if the
                    // number outgrows that width it just gets longer, so "99" becomes "100".
                    companyProfile.DevDrawingNextNumber = (currentNum + 1).ToString(new string('0', companyProfile.DevDrawingNextNumber.Length));
                    try
                    {
                        string profilePath = System.IO.Path.Combine(dbFolder, "company_profile.json");
                        // The number has already advanced in memory, so if this save fails (the
                        // empty catch ignores it) the box still shows the new number for this
                        // session.
                        System.IO.File.WriteAllText(profilePath, Newtonsoft.Json.JsonConvert.SerializeObject(companyProfile, Newtonsoft.Json.Formatting.Indented));
                    }
                    catch { }
                    if (txtDevNo != null)
                    {
                        // A null prefix is shown as "DD", so the box reads, for example,
                        // "DD-0043".
                        txtDevNo.Text = (companyProfile.DevDrawingPrefix ?? "DD") + "-" + companyProfile.DevDrawingNextNumber;
                    }
                }

                MessageBox.Show($"Dev Drawing DXF generated successfully!\n\nFile: {fullPath}", "Dev Drawing Generated", MessageBoxButton.OK, MessageBoxImage.Information);
                // The file is opened with its associated program; if that throws, Explorer opens
                // with the file selected instead.
                try { System.Diagnostics.Process.Start(fullPath); }
                catch { System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fullPath + "\""); }
                // The output folder is always opened as well, after either branch above.
                System.Diagnostics.Process.Start("explorer.exe", outFolder);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error generating dev drawing from model: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
