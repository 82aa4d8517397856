/*
 * Writes the current door configuration and cost result to files in a per-project folder. The
 * output root is editable, and ResolvedFolder combines it with a folder name made from the
 * calculator's ProjectId; the preview is refreshed whenever either changes. Each export command
 * creates that folder if needed, builds a file name from ProjectId, hands CalculatorViewModel's
 * Config and Result to one export service, and reports success or the caught error in a message
 * box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.ViewModels
{
    public class ExportViewModel : ViewModelBase
    {
        private readonly CalculatorViewModel _calculatorVM;

        private string _outputPath;
        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                // Changing the root also changes the combined path, so the preview's notice is
                // raised with it.
                if (SetProperty(ref _outputPath, value))
                {
                    OnPropertyChanged(nameof(ResolvedFolder));
                }
            }
        }

        // Computed preview of ProjectId subfolder under OutputPath root
        public string ResolvedFolder
        {
            get
            {
                // A blank or whitespace ProjectId maps to TEMP_PROJ, and each character not
                // allowed in a file name becomes an underscore: ProjectId "P/12:A" gives folder
                // P_12_A under OutputPath.
                string dir = string.IsNullOrWhiteSpace(_calculatorVM.ProjectId) ? "TEMP_PROJ" : _calculatorVM.ProjectId;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    dir = dir.Replace(c, '_');
                }
                return Path.Combine(OutputPath, dir);
            }
        }

        public ICommand ExportQuoteCommand { get; private set; }
        public ICommand ExportShopDrawingCommand { get; private set; }
        public ICommand ExportDwgCommand { get; private set; }

        public ExportViewModel(CalculatorViewModel calculatorVM)
        {
            _calculatorVM = calculatorVM ?? throw new ArgumentNullException(nameof(calculatorVM));

            // Default settings
            _outputPath = @"C:\Manufacturing_Outputs";

            // Bind commands
            ExportQuoteCommand = new RelayCommand(ExportQuote);
            ExportShopDrawingCommand = new RelayCommand(ExportShopDrawing);
            ExportDwgCommand = new RelayCommand(ExportDwg);

            // Update resolved folder preview when ProjectId changes
            _calculatorVM.PropertyChanged += (s, e) =>
            {
                // The string matches the name CalculatorViewModel raises for ProjectId;
                // ResolvedFolder holds no copy of the value, so forwarding the notice is all that
                // is needed.
                if (e.PropertyName == "ProjectId")
                {
                    OnPropertyChanged(nameof(ResolvedFolder));
                }
            };
        }

        private void ExportQuote()
        {
            try
            {
                // The folder is resolved at click time from the current ProjectId, and
                // CreateDirectory also creates any missing parent folders under the root.
                string dir = ResolvedFolder;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // The file name uses the same cleaned name as the folder; with a blank ProjectId the
                // file is Quotation_TEMP_PROJ.pdf inside TEMP_PROJ.
                string filePath = Path.Combine(dir, string.Format("Quotation_{0}.pdf", Path.GetFileName(dir)));
                PdfExportService.GenerateQuotation(filePath, _calculatorVM.Config, _calculatorVM.Result);

                MessageBox.Show(
                    string.Format("Quotation PDF successfully written to:\n{0}", filePath),
                    "Quotation Exported",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (Exception ex)
            {
                // Any exception from folder creation or the exporter ends here and is shown to the
                // user, not rethrown.
                MessageBox.Show(string.Format("Failed to generate Quotation PDF:\n{0}", ex.Message), "Quotation Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportShopDrawing()
        {
            try
            {
                string dir = ResolvedFolder;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Same steps as the quotation; only the exporter and the .dxf file name differ.
                string filePath = Path.Combine(dir, string.Format("ShopDrawing_{0}.dxf", Path.GetFileName(dir)));
                DxfExportService.GenerateShopDrawing(filePath, _calculatorVM.Config, _calculatorVM.Result);

                MessageBox.Show(
                    string.Format("Submittal Shop Drawing DXF successfully written to:\n{0}", filePath),
                    "Shop Drawing Exported",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failed to generate Shop Drawing DXF:\n{0}", ex.Message), "Shop Drawing Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportDwg()
        {
            try
            {
                string dir = ResolvedFolder;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string filePath = Path.Combine(dir, string.Format("Fabrication_FlatPattern_{0}.dwg", Path.GetFileName(dir)));
                AutoCadExportService.GenerateFlatPatternDwg(filePath, _calculatorVM.Config, _calculatorVM.Result);

                MessageBox.Show(
                    string.Format("Flat Pattern DWG successfully created at:\n{0}\n\nLayer CNC_OUTLINE handles perimeter paths.\nLayer CNC_BEND handles press brake lines.\nLayer CNC_DIM handles annotations.", filePath),
                    "DWG Export Complete",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
            catch (Exception ex)
            {
                // A failure here is shown as a warning rather than an error, with the exception
                // message first.
                MessageBox.Show(string.Format("AutoCAD drawing export returned:\n{0}\n\nNote: If not running directly inside the AutoCAD process, AutoCAD API DLLs cannot execute in-process transactions. We write a fallback standard DXF/DWG skeleton file.", ex.Message), "AutoCAD API Command Status", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
