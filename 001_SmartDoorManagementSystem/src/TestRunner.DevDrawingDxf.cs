/*
 * Builds one DXF development drawing for every door configuration in the list and writes it to a
 * file named from the drawing number, project and date. A local lambda walks the list once and
 * places each item and its transom panel into a DrawingTarget, which gathers the entity text and
 * tracks the drawing's extents. Those measured extents then fill the header, view and limits, so
 * the header can only be written after all entities exist. The table, layer and entity sections
 * are then added. After the file is written, the stored drawing number goes up by one and is
 * saved. In GUI mode the file and its folder are then opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmartDoorManagementSystem
{
    public partial class TestRunner : Window
    {
        private void GenerateConsolidatedDevDrawings()
        {
            // An empty list returns before any folder, file or profile is touched, so the drawing
            // number does not advance.
            if (devDrawingItems.Count == 0) {
                System.Windows.MessageBox.Show("Please add at least one flat pattern configuration to the list first.", 
                    "No Items", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            try
            {
                string clientName = txtDevClientName.Text;
                string projectName = txtDevProjectName.Text;
                string manualDdNo = txtDevNo.Text;
                
                // The same folder is opened in Explorer at the end of a GUI run.
                string baseOutputFolder = GetOutputFolder(clientName, "Dev drawing");
                
                string fileDdNo = SanitizeFileName(manualDdNo);
                string filePjName = SanitizeFileName(projectName);
                // A missing date box or empty date text falls back to today's date, so the file
                // name always has a date part.
                string manualDateStr = (txtDevDate == null || string.IsNullOrEmpty(txtDevDate.Text)) ? DateTime.Now.ToString("dd MMM yyyy") : txtDevDate.Text;
                string fileDateStr = SanitizeFileName(manualDateStr);
                
                // The drawing number, project name and date are joined by underscores, each
                // sanitized first.
                string fileName = fileDdNo + "_" + filePjName + "_" + fileDateStr + ".dxf";
                string outputPath = System.IO.Path.Combine(baseOutputFolder, fileName);
                
                StringBuilder sb = new StringBuilder();
                // The target writes entity text into sb, which becomes the body of the ENTITIES
                // section below, and records the min and max coordinates of what is drawn.
                DrawingTarget drawingTarget = new DrawingTarget(sb);
                
                // The lambda stacks every item upward from Y = 0 in list order, so the order of
                // devDrawingItems sets the layout.
                Action<DrawingTarget> generateEntities = (DrawingTarget target) => {
                    double currentY = 0;
                    
                    for (int i = 0; i < devDrawingItems.Count; i++)
                    {
                        DevDrawingItem item = devDrawingItems[i];
                        // This is tested on the list's own item before any copy; a Door Leaf only
                        // requirement suppresses the transom panel further down.
                        bool isDoorLeafOnly = string.Equals(item.Requirement, "Door Leaf only", StringComparison.OrdinalIgnoreCase);

                        // Every item is logged to the console in both GUI and CLI mode.
                        Console.WriteLine(string.Format("CLI_DEBUG: Processing item i={0}, ItemNo={1}, HasTransom={2}, TransomType={3}, TransomGlassType={4}, TransomH={5}, Req={6}",
                            i, item.ItemNo, item.HasTransom, item.TransomType, item.TransomGlassType, item.TransomH, item.Requirement));

                        if (item.HasTransom)
                        {
                            // With a transom, the leaf is drawn from a copy whose height excludes
                            // the transom, so 2400 high with a 400 transom gives a 2000 leaf.
                            // Reassigning the local leaves devDrawingItems[i] unchanged.
                            // HasTransom stays true on the copy, and that keeps the transom branch
                            // below reachable.
                            item = new DevDrawingItem {
                                ItemNo = item.ItemNo,
                                Description = item.Description,
                                Width = item.Width,
                                Height = item.Height - item.TransomH,
                                LeafType = item.LeafType,
                                Handing = item.Handing,
                                HardwareList = item.HardwareList,
                                HardwareQtys = item.HardwareQtys,
                                DoorType = item.DoorType,
                                DoorSkinType = item.DoorSkinType,
                                Jamb = item.Jamb,
                                HasTransom = item.HasTransom,
                                TransomH = item.TransomH,
                                TransomType = item.TransomType,
                                TransomGlassType = item.TransomGlassType,
                                HasVision = item.HasVision,
                                VisionW = item.VisionW,
                                VisionH = item.VisionH,
                                VisionType = item.VisionType,
                                VisionQty = item.VisionQty,
                                GlassPanelHeight = item.GlassPanelHeight,
                                ActiveLeafW = item.ActiveLeafW,
                                InactiveLeafW = item.InactiveLeafW,
                                SelectedModelId = item.SelectedModelId,
                                SelectedVisionModelId = item.SelectedVisionModelId,
                                SelectedVisionModelName = item.SelectedVisionModelName,
                                MaterialType = item.MaterialType,
                                Qnty = item.Qnty,
                                Requirement = item.Requirement,
                                SkinType = item.SkinType,
                                CoreInfill = item.CoreInfill,
                                MatType = item.MatType,
                                MatGrade = item.MatGrade,
                                BottomType = item.BottomType,
                                Undercut = item.Undercut,
                                VisionGlassThk = item.VisionGlassThk,
                                VisionPanelType = item.VisionPanelType,
                                LeafThk = item.LeafThk,
                                FrameThk = item.FrameThk
                            };
                        }
                        
                        // An explicit SelectedModelId match takes priority. If designLogic or its
                        // model list is null, no model is found and the item is skipped.
                        DoorModelDesign matchedModel = null;
                        if (designLogic != null && designLogic.DoorModels != null) {
                            if (!string.IsNullOrEmpty(item.SelectedModelId))
                                matchedModel = designLogic.DoorModels.Find(m => m.Id == item.SelectedModelId);
                                
                            // As a fallback, the first spec match wins, using DoorSkinType when it
                            // is set and SkinType otherwise.
                            if (matchedModel == null) {
                                string sSkin = !string.IsNullOrEmpty(item.DoorSkinType) ? item.DoorSkinType : item.SkinType;
                                var matches = GetMatchingDoorModels(item.DoorType, item.LeafType, sSkin, item.MaterialType, item.BottomType, item.CoreInfill);
                                if (matches != null && matches.Count > 0) {
                                    matchedModel = matches[0];
                                }
                            }
                        }
                        
                        // An unmatched item is skipped rather than aborting the run, so the file
                        // can still be produced with the remaining items. GUI mode shows one
                        // dialog per skipped item.
                        if (matchedModel == null) {
                            if (!isCliMode) {
                                System.Windows.MessageBox.Show(string.Format("No trained door model matched the specifications (Leaf: {0}, Skin: {1}, Type: {2}, Core: {3}, Bottom: {4}) for Item {5}.\n\nThis item will be skipped.", 
                                    item.LeafType, item.DoorSkinType ?? item.SkinType, item.DoorType, item.CoreInfill, item.BottomType, item.ItemNo),
                                    "No Matching Model", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            } else {
                                Console.WriteLine(string.Format("CLI WARNING: No trained door model matched (Leaf: {0}, Skin: {1}, Type: {2}, Core: {3}, Bottom: {4}) for Item {5}.", 
                                    item.LeafType, item.DoorSkinType ?? item.SkinType, item.DoorType, item.CoreInfill, item.BottomType, item.ItemNo));
                            }
                            // A skipped item does not advance currentY, so the next item takes its
                            // place in the layout.
                            continue;
                        }
                        
                        // A zero or negative jamb falls back to 150.
                        double globalJambW = item.Jamb > 0 ? item.Jamb : 150.0;
                        // actualH is filled through the ref parameter by DrawModelPartsOnTarget
                        // with the drawn height, and it sets the vertical step.
                        double actualH = 0;
                        
                        // DRAW MODEL-SPECIFIC PARTS
                        DrawModelPartsOnTarget(target, matchedModel, item, globalJambW, currentY, ref actualH, 400.0, i);
                        
                        // The field selection is drawn at the same currentY as the parts, so both
                        // belong to one item's band.
                        DrawDevDrawingFieldsSelection(target, item, currentY);
                        
                        // Each band is the drawn height plus 2400 of spacing. With a drawn height
                        // of 2100 starting at 0, the next item starts at 4500.
                        currentY += actualH + 2400.0;
                        
                        if (item.HasTransom && !isDoorLeafOnly && designLogic != null && designLogic.TransomModels != null)
                        {
                            // Only the Air Block glass type selects a Double Skin transom model;
                            // every other value, null included, selects Single. Both comparisons
                            // ignore case, and Find returns the first model that fits.
                            string transomSkinType = string.Equals(item.TransomGlassType, "Air Block", StringComparison.OrdinalIgnoreCase) ? "Double Skin" : "Single";
                            var transomModel = designLogic.TransomModels.Find(m => 
                                string.Equals(m.DoorLeafType, item.TransomType, StringComparison.OrdinalIgnoreCase) && 
                                string.Equals(m.DoorSkinType, transomSkinType, StringComparison.OrdinalIgnoreCase));

                            if (transomModel != null)
                            {
                                // The transom is drawn as its own item: a single leaf as wide as
                                // the door, as high as TransomH, with no vision panel. Its number
                                // gets a T suffix, so D1 becomes D1T. It uses the jamb width
                                // already resolved for the leaf.
                                var tItem = new DevDrawingItem {
                                    ItemNo = item.ItemNo + "T",
                                    Description = "Transom - " + item.TransomType + " (" + item.TransomH + "mm)",
                                    Width = item.Width,
                                    Height = item.TransomH,
                                    Jamb = globalJambW,
                                    LeafType = "Single",
                                    DoorType = transomModel.DoorType,
                                    DoorSkinType = transomModel.DoorSkinType,
                                    HasVision = false,
                                    HasTransom = true,
                                    TransomType = item.TransomType,
                                    TransomGlassType = item.TransomGlassType,
                                    TransomH = item.TransomH,
                                    Handing = item.Handing,
                                    MaterialType = item.MaterialType,
                                    Qnty = item.Qnty,
                                    Requirement = item.Requirement,
                                    SkinType = item.SkinType,
                                    CoreInfill = item.CoreInfill,
                                    MatType = item.MatType,
                                    MatGrade = item.MatGrade,
                                    BottomType = item.BottomType,
                                    LeafThk = item.LeafThk,
                                    FrameThk = item.FrameThk
                                };
                                double tH = 0;
                                // Passing the same index i as the leaf, the transom gets its own
                                // band above the leaf and shifts later items up by tH + 2400.
                                DrawModelPartsOnTarget(target, transomModel, tItem, globalJambW, currentY, ref tH, 400.0, i);
                                DrawDevDrawingFieldsSelection(target, tItem, currentY);
                                currentY += tH + 2400.0;
                            }
                            else
                            {
                                // A missing transom model only warns; the leaf is already drawn
                                // and the loop continues.
                                if (!isCliMode) {
                                    System.Windows.MessageBox.Show("Matching Transom Model not found. Please train Transom Panel in Design Logic page first.",
                                        "Transom Model Not Found", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                } else {
                                    Console.WriteLine("CLI WARNING: Matching Transom Model not found for " + item.TransomType);
                                }
                            }
                        }
                    }
                };
                
                // 1. First detect the absolute bounding region of the complete drawing generation
                generateEntities(drawingTarget);
                
                // A bound still equal to its starting extreme means nothing extended it, as when
                // every item was skipped, so it is treated as 0.
                double rawMinX = (drawingTarget.MinX == double.MaxValue) ? 0 : drawingTarget.MinX;
                double rawMaxX = (drawingTarget.MaxX == double.MinValue) ? 0 : drawingTarget.MaxX;
                double rawMinY = (drawingTarget.MinY == double.MaxValue) ? 0 : drawingTarget.MinY;
                double rawMaxY = (drawingTarget.MaxY == double.MinValue) ? 0 : drawingTarget.MaxY;
                
                double centerX = (rawMinX + rawMaxX) / 2.0;
                double centerY = (rawMinY + rawMaxY) / 2.0;
                // For a drawing spanning Y 0 to 10000 the view height is 11000. A height under 1
                // (nothing drawn) becomes 1000 so the view size is never zero.
                double viewHeight = (rawMaxY - rawMinY) * 1.10; // 10% margin
                if (viewHeight < 1.0) viewHeight = 1000.0;

                // 3. Assemble final file
                StringBuilder sbFinal = new StringBuilder();
                
                // Header section with ActiveDocument properties
                sbFinal.AppendLine("0\nSECTION\n2\nHEADER");
                sbFinal.AppendLine("9\n$ACADVER\n1\nAC1009");
                sbFinal.AppendLine("9\n$INSBASE\n10\n0.0\n20\n0.0\n30\n0.0");
                // Extents and limits both take the measured bounds, so a viewer zooming to extents
                // frames exactly what was drawn.
                sbFinal.AppendLine("9\n$EXTMIN\n10\n" + rawMinX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + rawMinY.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                sbFinal.AppendLine("9\n$EXTMAX\n10\n" + rawMaxX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + rawMaxY.ToString("F3", CultureInfo.InvariantCulture) + "\n30\n0.0");
                sbFinal.AppendLine("9\n$LIMMIN\n10\n" + rawMinX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + rawMinY.ToString("F3", CultureInfo.InvariantCulture));
                sbFinal.AppendLine("9\n$LIMMAX\n10\n" + rawMaxX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + rawMaxY.ToString("F3", CultureInfo.InvariantCulture));
                // The view is centred on the midpoint of the measured bounds, for example X 0 to
                // 3000 gives a centre X of 1500.
                sbFinal.AppendLine("9\n$VIEWCTR\n10\n" + centerX.ToString("F3", CultureInfo.InvariantCulture) + "\n20\n" + centerY.ToString("F3", CultureInfo.InvariantCulture));
                sbFinal.AppendLine("9\n$VIEWSIZE\n40\n" + viewHeight.ToString("F3", CultureInfo.InvariantCulture));
                sbFinal.AppendLine("0\nENDSEC");
                
                // Tables section
                sbFinal.AppendLine("0\nSECTION\n2\nTABLES");
                // The declared count matches the two linetypes that follow. Layers below refer to
                // these linetypes by name.
                sbFinal.AppendLine("0\nTABLE\n2\nLTYPE\n70\n2");
                sbFinal.AppendLine("0\nLTYPE\n2\nCONTINUOUS\n70\n0\n3\nSolid line\n72\n65\n73\n0\n40\n0.0");
                // The dashed pattern has a total length of 20, made of a 10 dash and a 10 gap; a
                // negative element length is a space.
                sbFinal.AppendLine("0\nLTYPE\n2\nDASHED\n70\n0\n3\nDashed\n72\n65\n73\n2\n40\n20.0\n49\n10.0\n49\n-10.0");
                sbFinal.AppendLine("0\nENDTAB");
                // Three layers are declared: outlines and dimensions are continuous, and bend
                // lines use the dashed linetype with a separate colour.
                sbFinal.AppendLine("0\nTABLE\n2\nLAYER\n70\n3");
                sbFinal.AppendLine("0\nLAYER\n2\nCNC_OUTLINE\n70\n0\n62\n7\n6\nCONTINUOUS");
                sbFinal.AppendLine("0\nLAYER\n2\nCNC_BEND\n70\n0\n62\n2\n6\nDASHED");
                sbFinal.AppendLine("0\nLAYER\n2\nCNC_DIM\n70\n0\n62\n7\n6\nCONTINUOUS");
                sbFinal.AppendLine("0\nENDTAB\n0\nENDSEC");
                
                // Entities section
                sbFinal.AppendLine("0\nSECTION\n2\nENTITIES");
                // The entity text gathered by the first pass goes in unchanged, between the header
                // and the end of file marker.
                sbFinal.Append(sb.ToString());
                sbFinal.AppendLine("0\nENDSEC\n0\nEOF");
                
                // ASCII encoding replaces any non-ASCII character in the text with a question
                // mark. An existing file with the same name is overwritten.
                File.WriteAllText(outputPath, sbFinal.ToString(), System.Text.Encoding.ASCII);
                Console.WriteLine("Consolidated Dev Drawing DXF generated at: " + outputPath);
                
                // Increment DD number in settings and save
                int curDd;
                // The number advances only after the file is written, and only when the stored
                // value parses as an integer; any other value is left as it is.
                if (int.TryParse(companyProfile.DevDrawingNextNumber, out curDd))
                {
                    // A zero-filled format as long as the stored text keeps its width: 007 becomes
                    // 008, and 099 becomes 100. A value that needs more digits grows, so 999
                    // becomes 1000.
                    companyProfile.DevDrawingNextNumber = (curDd + 1).ToString(new string('0', companyProfile.DevDrawingNextNumber.Length));
                    try
                    {
                        string profilePath = System.IO.Path.Combine(dbFolder, "company_profile.json");
                        // The whole profile is written back as indented JSON to
                        // company_profile.json in dbFolder.
                        System.IO.File.WriteAllText(profilePath, Newtonsoft.Json.JsonConvert.SerializeObject(companyProfile, Newtonsoft.Json.Formatting.Indented));
                    }
                    catch { }
                    
                    // Update displayed textbox
                    if (txtDevNo != null)
                    {
                        // The box shows the next number with the profile prefix, or DD when the
                        // prefix is null.
                        txtDevNo.Text = (companyProfile.DevDrawingPrefix ?? "DD") + "-" + companyProfile.DevDrawingNextNumber;
                    }
                }
                
                // CLI runs skip every dialog and launch, leaving only console output.
                if (!isCliMode) {
                    System.Windows.MessageBox.Show(string.Format("Development DXF generated successfully!\nFile: {0}", outputPath), 
                        "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    
                    // Opening the file uses its default application. If that throws, Explorer
                    // opens with the file selected instead.
                    try {
                        Process.Start(outputPath);
                    } catch {
                        Process.Start("explorer.exe", "/select,\"" + outputPath + "\"");
                    }
                    
                    // The output folder is opened in addition to the file.
                    Process.Start("explorer.exe", baseOutputFolder);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the drawing pass, ends the method before or
                // during the write. CLI mode rethrows it to the caller, while GUI mode shows only
                // the message.
                if (isCliMode) {
                    throw;
                }
                System.Windows.MessageBox.Show("Development drawings export error: " + ex.Message, 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
