/*
 * Builds the export screen entirely in code, with no markup, and binds it to an ExportViewModel
 * that holds the state and the three export actions. The constructor stores the view model, makes
 * it the DataContext, and then calls InitializeUI. InitializeUI stacks a header, a folder card and
 * a scrolling list of action cards in a three-row grid. The folder card edits OutputPath and shows
 * ResolvedFolder through bindings. CreateExportCard builds each action card and wires its button
 * directly to one of the view model's commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartDoorManagementSystem.ViewModels;

namespace SmartDoorManagementSystem.Views
{
    /// <summary>
    /// A view with no logic of its own: every value shown or edited comes from the view model, and
    /// every action goes through its commands.
    /// </summary>
    public class ExportPage : UserControl
    {
        private ExportViewModel _viewModel;

        /// <summary>
        /// The view model is supplied by the caller, and the same instance serves as both the
        /// binding source and the supplier of the commands read in InitializeUI.
        /// </summary>
        public ExportPage(ExportViewModel viewModel)
        {
            _viewModel = viewModel;
            // The bindings created in InitializeUI use paths such as "OutputPath" and
            // "ResolvedFolder", which resolve against this DataContext and so against the view
            // model.
            this.DataContext = _viewModel;
            InitializeUI();
        }

        private void InitializeUI()
        {
            Grid page = new Grid
            {
                Margin = new Thickness(10)
            };
            
            // The two Auto rows size to the header and the folder card, and the Star row in
            // position 2 takes the remaining height. As a result, only the export cards scroll,
            // while the header and the folder settings stay in place.
            page.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            page.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Header
            StackPanel headerContainer = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };
            headerContainer.Children.Add(new TextBlock
            {
                Text = "DOCUMENT & ENGINEERING EXPORT ENGINE",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(129, 140, 248)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            headerContainer.Children.Add(new TextBlock
            {
                Text = "Generate Production & Submittal Packages",
                FontSize = 24,
                FontWeight = FontWeights.Black,
                Foreground = Brushes.White
            });
            headerContainer.Children.Add(new TextBlock
            {
                Text = "Configure directory mapping and silently generate quotations, shop-drawings, and flat pattern DWG geometries.",
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(142, 142, 159))
            });
            // Row indices must match the definitions above: 0 for the header, 1 for the folder
            // card and 2 for the scroll area. If two children share a row they would overlap.
            Grid.SetRow(headerContainer, 0);
            page.Children.Add(headerContainer);

            // Directory Mapping UI
            Border directoryCard = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(21, 21, 32)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(49, 46, 129)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16)
            };
            StackPanel directoryStack = new StackPanel();
            directoryStack.Children.Add(new TextBlock
            {
                Text = "📁 Manufacturing Outputs Target Directory",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 10)
            });

            // Two Auto rows stack the editable base folder above the read-only resolved folder.
            // The 8-unit bottom margin on the first row and the 8-unit top margin on the second
            // give a 16-unit gap between them.
            Grid folderGrid = new Grid();
            folderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            folderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            StackPanel baseFolderRow = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            baseFolderRow.Children.Add(new TextBlock
            {
                Text = "Base Output Directory",
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 4)
            });
            TextBox baseFolderTb = new TextBox
            {
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(26, 26, 34)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                Padding = new Thickness(10, 6, 10, 6),
                FontSize = 13
            };
            // TwoWay with PropertyChanged pushes every keystroke into OutputPath immediately,
            // rather than waiting until the box loses focus. For example, typing "C:\Out" writes
            // six successive values to the view model.
            baseFolderTb.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("OutputPath") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            baseFolderRow.Children.Add(baseFolderTb);
            Grid.SetRow(baseFolderRow, 0);
            folderGrid.Children.Add(baseFolderRow);

            StackPanel resolvedFolderRow = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            resolvedFolderRow.Children.Add(new TextBlock
            {
                Text = "Resolved Path for Current Project ID",
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 4)
            });
            Border resolvedBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(28, 28, 40)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 8, 12, 8)
            };
            // A TextBlock, so the user cannot edit the resolved folder; it only mirrors what the
            // view model produces.
            TextBlock resolvedTb = new TextBlock
            {
                Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                FontWeight = FontWeights.Bold,
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            // This binding uses the default one-way mode of TextBlock.Text. The text changes only
            // when the view model signals a change to ResolvedFolder, for example after OutputPath
            // is edited.
            resolvedTb.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("ResolvedFolder"));
            resolvedBorder.Child = resolvedTb;
            resolvedFolderRow.Children.Add(resolvedBorder);
            Grid.SetRow(resolvedFolderRow, 1);
            folderGrid.Children.Add(resolvedFolderRow);

            directoryStack.Children.Add(folderGrid);
            directoryCard.Child = directoryStack;
            Grid.SetRow(directoryCard, 1);
            page.Children.Add(directoryCard);

            // Export actions cards
            ScrollViewer scrollContent = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // The cards are added in order and appear top to bottom: quote, shop drawing, then DWG
            // layout. Only the last card passes a custom button colour.
            StackPanel exportStack = new StackPanel();

            // 1. Quotation Export
            exportStack.Children.Add(CreateExportCard(
                "📄",
                "Quick Quotation (Client PDF)",
                "Generates a clean sales contract document with resolved material thicknesses, door configurations, active accessory parts, and complete pricing/tax calculations formatted for commercial printing.",
                "Generate Quote",
                _viewModel.ExportQuoteCommand
            ));

            // 2. Shop Drawing DXF Combo Blueprint Export
            exportStack.Children.Add(CreateExportCard(
                "📐",
                "Submittal Shop Drawing (Technical DXF)",
                "Compiles layout drawings containing structural wall clearances, exact hinge distributions, fire ratings (2HR standard), frame wrap profiles (Jamb Width), and a complete structured Hardware Set matrix.",
                "Generate Shop Drawing",
                _viewModel.ExportShopDrawingCommand
            ));

            // 3. CNC DWG Flat Pattern
            exportStack.Children.Add(CreateExportCard(
                "🛠\uFE0F",
                "CNC Flat Pattern Fabrication (AutoCAD DWG)",
                "Uses the native in-process AutoCAD Managed .NET API to start active transactions. Computes unbent steel plate sizing using gauge-specific bend deductions, marks press-brake paths on layer 'CNC_BEND', and draws lock/hinge routing cutouts on 'CNC_OUTLINE'.",
                "Export DWG Layout",
                _viewModel.ExportDwgCommand,
                new SolidColorBrush(Color.FromRgb(15, 118, 110))
            ));

            // The StackPanel sits inside the ScrollViewer, so its content can grow past the Star
            // row's height. The scroll bar appears only when it does, because visibility is Auto.
            scrollContent.Content = exportStack;
            Grid.SetRow(scrollContent, 2);
            page.Children.Add(scrollContent);

            // Replacing Content with the finished grid is what makes the whole tree visible. Until
            // this line runs, the control shows nothing.
            this.Content = page;
        }

        /// <summary>
        /// Returns one self-contained card: a wrapping title and description on the left and a
        /// fixed-size button on the right. The command is assigned directly rather than bound, so
        /// the button keeps whatever ICommand instance it received at construction time. When btnBg
        /// is null, the button falls back to the indigo 79,70,229.
        /// </summary>
        private Border CreateExportCard(string emoji, string title, string desc, string btnText, System.Windows.Input.ICommand command, Brush btnBg = null)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 15, 22)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(37, 37, 48)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16)
            };

            // The Star column lets the description wrap within whatever width remains, while the
            // Auto column holds the button at its 200-unit width. On a narrow window, the text
            // therefore grows taller instead of pushing the button off the card.
            Grid cardGrid = new Grid();
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The 20-unit right margin keeps a gap between the wrapped text and the button.
            // Centering vertically aligns short descriptions with the 40-unit-high button.
            StackPanel textCol = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 20, 0) };
            StackPanel titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            titleRow.Children.Add(new TextBlock { Text = emoji, FontSize = 18, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center });
            titleRow.Children.Add(new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
            textCol.Children.Add(titleRow);
            textCol.Children.Add(new TextBlock { Text = desc, Foreground = new SolidColorBrush(Color.FromRgb(142, 142, 159)), FontSize = 12, TextWrapping = TextWrapping.Wrap });
            Grid.SetColumn(textCol, 0);
            cardGrid.Children.Add(textCol);

            // The button's enabled state and click action both follow the ICommand: WPF disables
            // the button whenever the command's CanExecute returns false.
            Button actionBtn = new Button
            {
                Content = btnText,
                Command = command,
                Width = 200,
                Height = 40,
                Background = btnBg ?? new SolidColorBrush(Color.FromRgb(79, 70, 229)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                BorderThickness = new Thickness(0)
            };
            // The button is placed in column 1, the Auto column. If it were placed in column 0 it
            // would overlap the text column.
            Grid.SetColumn(actionBtn, 1);
            cardGrid.Children.Add(actionBtn);

            card.Child = cardGrid;
            return card;
        }
    }
}
