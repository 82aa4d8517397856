/*
 * Holds one door configuration and keeps its cost result current. Each bound property writes
 * straight into the private DoorConfiguration and, when the value actually changes, raises its
 * change notice and calls Recalculate. Recalculate passes the configuration and snapshots of the
 * InventoryViewModel collections to CostingEngine and publishes the new CalculationResult.
 * Material and hardware choices are held as objects for the ComboBoxes but stored in the
 * configuration only by Id, so ReloadDropdowns can rebuild the lists after an inventory save and
 * find the same choices again. The constructor must create the configuration before the first
 * reload, because every selection setter writes into it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.ViewModels
{
    public class CalculatorViewModel : ViewModelBase
    {
        private readonly InventoryDatabase _database;
        private readonly InventoryViewModel _inventoryVM;
        private readonly DoorConfiguration _config;

        /// <summary>
        /// Exposed without a setter; ExportViewModel passes this same instance to the exporters, so
        /// it carries every value written through the bound properties.
        /// </summary>
        public DoorConfiguration Config
        {
            get { return _config; }
        }

        // Collections for ComboBoxes
        public ObservableCollection<MaterialPrice> LeafMaterials { get; private set; }
        /// <summary>
        /// Leaf and frame lists hold the same MaterialPrice objects from the inventory, so any
        /// material can be picked for either.
        /// </summary>
        public ObservableCollection<MaterialPrice> FrameMaterials { get; private set; }
        public ObservableCollection<HardwareItem> Hinges { get; private set; }
        public ObservableCollection<HardwareItem> Locksets { get; private set; }
        public ObservableCollection<HardwareItem> PanicBars { get; private set; }
        public ObservableCollection<HardwareItem> Closers { get; private set; }

        /// <summary>
        /// Fixed option lists for the ComboBoxes; the chosen string is stored in the configuration
        /// as is, and nothing here checks that a bound value is one of them.
        /// </summary>
        public string[] DoorTypes { get; private set; }
        public string[] CoreInfills { get; private set; }
        public string[] HandingDirections { get; private set; }
        public string[] VisionPanelTypes { get; private set; }

        // Bindable Result Properties
        private CalculationResult _result;
        /// <summary>
        /// Replaced as a whole object on each Recalculate, so bindings pick up new figures through
        /// this property's change notice.
        /// </summary>
        public CalculationResult Result
        {
            get { return _result; }
            private set { SetProperty(ref _result, value); }
        }

        // Binding-friendly properties mapping directly to DoorConfiguration fields with OnPropertyChanged triggers
        public double SoWidth
        {
            get { return _config.SoWidth; }
            set
            {
                // The equality test stops a binding that writes back the same value, e.g. 900.0
                // over 900.0, from raising a notice or recalculating; every cost input below
                // follows the same pattern.
                if (_config.SoWidth != value)
                {
                    _config.SoWidth = value;
                    OnPropertyChanged(nameof(SoWidth));
                    Recalculate();
                }
            }
        }

        public double SoHeight
        {
            get { return _config.SoHeight; }
            set
            {
                if (_config.SoHeight != value)
                {
                    _config.SoHeight = value;
                    OnPropertyChanged(nameof(SoHeight));
                    Recalculate();
                }
            }
        }

        public double JambWidth
        {
            get { return _config.JambWidth; }
            set
            {
                if (_config.JambWidth != value)
                {
                    _config.JambWidth = value;
                    OnPropertyChanged(nameof(JambWidth));
                    Recalculate();
                }
            }
        }

        public string DoorType
        {
            get { return _config.DoorType; }
            set
            {
                if (_config.DoorType != value)
                {
                    _config.DoorType = value;
                    OnPropertyChanged(nameof(DoorType));
                    Recalculate();
                }
            }
        }

        public double Undercut
        {
            get { return _config.Undercut; }
            set
            {
                if (_config.Undercut != value)
                {
                    _config.Undercut = value;
                    OnPropertyChanged(nameof(Undercut));
                    Recalculate();
                }
            }
        }

        public string CoreInfill
        {
            get { return _config.CoreInfill; }
            set
            {
                if (_config.CoreInfill != value)
                {
                    _config.CoreInfill = value;
                    OnPropertyChanged(nameof(CoreInfill));
                    Recalculate();
                }
            }
        }

        // Vision Panel Cutout
        public bool HasVisionPanel
        {
            // Turning the vision panel off changes only this flag; VisionWidth, VisionHeight and
            // VisionPanelType keep their values in the configuration.
            get { return _config.HasVisionPanel; }
            set
            {
                if (_config.HasVisionPanel != value)
                {
                    _config.HasVisionPanel = value;
                    OnPropertyChanged(nameof(HasVisionPanel));
                    Recalculate();
                }
            }
        }

        public double VisionWidth
        {
            get { return _config.VisionWidth; }
            set
            {
                if (_config.VisionWidth != value)
                {
                    _config.VisionWidth = value;
                    OnPropertyChanged(nameof(VisionWidth));
                    Recalculate();
                }
            }
        }

        public double VisionHeight
        {
            get { return _config.VisionHeight; }
            set
            {
                if (_config.VisionHeight != value)
                {
                    _config.VisionHeight = value;
                    OnPropertyChanged(nameof(VisionHeight));
                    Recalculate();
                }
            }
        }

        public string VisionPanelType
        {
            get { return _config.VisionPanelType; }
            set
            {
                if (_config.VisionPanelType != value)
                {
                    _config.VisionPanelType = value;
                    OnPropertyChanged(nameof(VisionPanelType));
                    Recalculate();
                }
            }
        }

        public string Handing
        {
            get { return _config.Handing; }
            set
            {
                if (_config.Handing != value)
                {
                    _config.Handing = value;
                    OnPropertyChanged(nameof(Handing));
                    Recalculate();
                }
            }
        }

        // Selected items mapping to matching IDs in config
        private MaterialPrice _selectedLeafMaterial;
        public MaterialPrice SelectedLeafMaterial
        {
            get { return _selectedLeafMaterial; }
            set
            {
                // SetProperty's result gates the rest, so picking the item already selected leaves
                // the configuration and result untouched. A null choice is stored as string.Empty,
                // the same Id the None placeholder carries.
                if (SetProperty(ref _selectedLeafMaterial, value))
                {
                    _config.LeafMaterialId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        private MaterialPrice _selectedFrameMaterial;
        public MaterialPrice SelectedFrameMaterial
        {
            get { return _selectedFrameMaterial; }
            set
            {
                if (SetProperty(ref _selectedFrameMaterial, value))
                {
                    _config.FrameMaterialId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        private HardwareItem _selectedHinge;
        public HardwareItem SelectedHinge
        {
            get { return _selectedHinge; }
            set
            {
                if (SetProperty(ref _selectedHinge, value))
                {
                    _config.HingeId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        /// <summary>
        /// Starts at 4 in the view model; the value reaches the configuration only through this
        /// setter, and only when it changes.
        /// </summary>
        private int _hingeCount = 4;
        public int HingeCount
        {
            get { return _hingeCount; }
            set
            {
                if (SetProperty(ref _hingeCount, value))
                {
                    _config.HingeCount = value;
                    Recalculate();
                }
            }
        }

        private HardwareItem _selectedLockset;
        public HardwareItem SelectedLockset
        {
            get { return _selectedLockset; }
            set
            {
                if (SetProperty(ref _selectedLockset, value))
                {
                    _config.LocksetId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        private HardwareItem _selectedPanicBar;
        public HardwareItem SelectedPanicBar
        {
            get { return _selectedPanicBar; }
            set
            {
                if (SetProperty(ref _selectedPanicBar, value))
                {
                    _config.PanicBarId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        private HardwareItem _selectedCloser;
        public HardwareItem SelectedCloser
        {
            get { return _selectedCloser; }
            set
            {
                if (SetProperty(ref _selectedCloser, value))
                {
                    _config.CloserId = value != null ? value.Id : string.Empty;
                    Recalculate();
                }
            }
        }

        /// <summary>
        /// Labor cost and markup go through the same change test and recalculation as the
        /// dimensions, so pricing inputs refresh the result immediately.
        /// </summary>
        public double LaborCost
        {
            get { return _config.LaborCost; }
            set
            {
                if (_config.LaborCost != value)
                {
                    _config.LaborCost = value;
                    OnPropertyChanged(nameof(LaborCost));
                    Recalculate();
                }
            }
        }

        public double MarkupPercentage
        {
            get { return _config.MarkupPercentage; }
            set
            {
                if (_config.MarkupPercentage != value)
                {
                    _config.MarkupPercentage = value;
                    OnPropertyChanged(nameof(MarkupPercentage));
                    Recalculate();
                }
            }
        }

        // Customer and Project Tracking
        public string ProjectId
        {
            get { return _config.ProjectId; }
            set
            {
                // Unlike the cost inputs, ProjectId and ClientName do not call Recalculate.
                // ExportViewModel listens for the ProjectId notice raised here to refresh its
                // folder preview.
                if (_config.ProjectId != value)
                {
                    _config.ProjectId = value;
                    OnPropertyChanged(nameof(ProjectId));
                }
            }
        }

        public string ClientName
        {
            get { return _config.ClientName; }
            set
            {
                if (_config.ClientName != value)
                {
                    _config.ClientName = value;
                    OnPropertyChanged(nameof(ClientName));
                }
            }
        }

        /// <summary>
        /// Order matters: the collections and _config exist before ReloadDropdowns because its
        /// selection setters write Ids and call Recalculate. InitializeSelections then fills any Id
        /// still empty, and the final Recalculate covers the case where no setter fired, e.g. an
        /// empty inventory.
        /// </summary>
        public CalculatorViewModel(InventoryDatabase database, InventoryViewModel inventoryVM)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _inventoryVM = inventoryVM ?? throw new ArgumentNullException(nameof(inventoryVM));

            LeafMaterials = new ObservableCollection<MaterialPrice>();
            FrameMaterials = new ObservableCollection<MaterialPrice>();
            Hinges = new ObservableCollection<HardwareItem>();
            Locksets = new ObservableCollection<HardwareItem>();
            PanicBars = new ObservableCollection<HardwareItem>();
            Closers = new ObservableCollection<HardwareItem>();

            DoorTypes = new string[] { "Single", "Double", "Leaf-and-Half" };
            CoreInfills = new string[] { "Honeycomb", "Rockwool", "Polyurethane" };
            HandingDirections = new string[] { "LH", "RH", "LHR", "RHR" };
            VisionPanelTypes = new string[] { "Frame Type", "Flush Type" };

            _config = new DoorConfiguration();
            _result = new CalculationResult();

            // Subscribe to inventory changes to refresh dropdown items dynamically
            _inventoryVM.InventorySaved += (s, e) => ReloadDropdowns();

            // Initialize dropdown items
            ReloadDropdowns();

            // Auto-select initial defaults if there's no matching cached config selections
            InitializeSelections();

            // Initial calculation run
            Recalculate();
        }

        /// <summary>
        /// Rebuilds every dropdown from InventoryViewModel's current collections and reselects by
        /// stored Id. It runs at construction and after each inventory save, so rows added in the
        /// inventory grid appear here only once saved.
        /// </summary>
        public void ReloadDropdowns()
        {
            LeafMaterials.Clear();
            FrameMaterials.Clear();
            foreach (var mat in _inventoryVM.MaterialPrices)
            {
                LeafMaterials.Add(mat);
                FrameMaterials.Add(mat);
            }

            Hinges.Clear();
            Locksets.Clear();
            PanicBars.Clear();
            Closers.Clear();

            // One placeholder object with an empty Id and zero cost is shared by the lockset,
            // panic bar and closer lists, so those fittings can be left out. Hinges get no
            // placeholder and take a real item whenever any exist. A new placeholder is made on
            // each reload.
            HardwareItem dummyNone = new HardwareItem { Id = string.Empty, ModelNumber = "None (Unselected)", UnitCost = 0.0 };
            Locksets.Add(dummyNone);
            PanicBars.Add(dummyNone);
            Closers.Add(dummyNone);

            foreach (var hw in _inventoryVM.HardwareItems)
            {
                // Category is matched case-insensitively, with null treated as blank. For example,
                // "lockset" and "Lever Handle" both land in Locksets, while an item in any
                // category not named here joins no list.
                string cat = hw.Category ?? string.Empty;
                if (cat.Equals("Hinges", StringComparison.OrdinalIgnoreCase))
                {
                    Hinges.Add(hw);
                }
                else if (cat.Equals("Lever Handle", StringComparison.OrdinalIgnoreCase) || cat.Equals("Lockset", StringComparison.OrdinalIgnoreCase))
                {
                    Locksets.Add(hw);
                }
                else if (cat.Equals("Panic Push Bar", StringComparison.OrdinalIgnoreCase) || cat.Equals("Panic Bar", StringComparison.OrdinalIgnoreCase))
                {
                    PanicBars.Add(hw);
                }
                else if (cat.Equals("Closers", StringComparison.OrdinalIgnoreCase) || cat.Equals("Closer", StringComparison.OrdinalIgnoreCase))
                {
                    Closers.Add(hw);
                }
            }

            // Restore persisted selections
            SelectedLeafMaterial = LeafMaterials.FirstOrDefault(m => m.Id == _config.LeafMaterialId) ?? LeafMaterials.FirstOrDefault();
            // Like the leaf material just above, each selection looks up the Id kept in the
            // configuration and falls back to the first entry, which is the None placeholder for
            // the three optional lists. If a saved item was deleted, the choice moves to that
            // first entry. Each assignment that changes the selection also rewrites the Id and
            // recalculates.
            SelectedFrameMaterial = FrameMaterials.FirstOrDefault(m => m.Id == _config.FrameMaterialId) ?? FrameMaterials.FirstOrDefault();
            SelectedHinge = Hinges.FirstOrDefault(h => h.Id == _config.HingeId) ?? Hinges.FirstOrDefault();
            SelectedLockset = Locksets.FirstOrDefault(h => h.Id == _config.LocksetId) ?? Locksets.FirstOrDefault();
            SelectedPanicBar = PanicBars.FirstOrDefault(h => h.Id == _config.PanicBarId) ?? PanicBars.FirstOrDefault();
            SelectedCloser = Closers.FirstOrDefault(h => h.Id == _config.CloserId) ?? Closers.FirstOrDefault();
        }

        /// <summary>
        /// Runs after ReloadDropdowns, so a branch acts only when its Id is still null or empty,
        /// e.g. when the list had no item to pick. The frame prefers the material with Id MAT-02
        /// before falling back to the first one.
        /// </summary>
        private void InitializeSelections()
        {
            if (string.IsNullOrEmpty(_config.LeafMaterialId))
            {
                SelectedLeafMaterial = LeafMaterials.FirstOrDefault();
            }
            if (string.IsNullOrEmpty(_config.FrameMaterialId))
            {
                SelectedFrameMaterial = FrameMaterials.FirstOrDefault(m => m.Id == "MAT-02") ?? FrameMaterials.FirstOrDefault();
            }
            if (string.IsNullOrEmpty(_config.HingeId))
            {
                SelectedHinge = Hinges.FirstOrDefault();
            }
        }

        /// <summary>
        /// Reads InventoryViewModel's live collections rather than the saved database, so an
        /// unsaved price edit changes costs at the next recalculation even though the dropdowns are
        /// not rebuilt until save. ToList hands CostingEngine plain list copies rather than the
        /// observable collections.
        /// </summary>
        public void Recalculate()
        {
            Result = CostingEngine.Calculate(
                _config,
                _inventoryVM.MaterialPrices.ToList(),
                _inventoryVM.HardwareItems.ToList(),
                _inventoryVM.OtherMaterials.ToList()
            );
        }
    }
}
