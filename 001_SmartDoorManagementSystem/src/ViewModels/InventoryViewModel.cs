/*
 * Keeps the editable price list for sheet materials, hardware and other materials. The constructor
 * copies the lists held by the shared InventoryDatabase into observable collections that the grids
 * edit. Nothing reaches the database until Save copies every collection back into those same
 * lists, hands the database to StorageService and raises InventorySaved. CalculatorViewModel reads
 * these collections directly and rebuilds its dropdowns when InventorySaved fires, so Save is the
 * point where edits reach its choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;

namespace SmartDoorManagementSystem.ViewModels
{
    public class InventoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with the caller: Save clears and refills this instance's existing lists rather
        /// than replacing them, so any other holder of the same database sees the saved rows.
        /// </summary>
        private readonly InventoryDatabase _database;
        private readonly StorageService _storageService;

        // Observable collections for binding DataGrids
        public ObservableCollection<MaterialPrice> MaterialPrices { get; private set; }
        public ObservableCollection<HardwareItem> HardwareItems { get; private set; }
        public ObservableCollection<OtherMaterial> OtherMaterials { get; private set; }

        // Commands
        public ICommand AddMaterialCommand { get; private set; }
        public ICommand DeleteMaterialCommand { get; private set; }
        public ICommand AddHardwareCommand { get; private set; }
        public ICommand DeleteHardwareCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        // Selected items
        private MaterialPrice _selectedMaterial;
        public MaterialPrice SelectedMaterial
        {
            get { return _selectedMaterial; }
            set { SetProperty(ref _selectedMaterial, value); }
        }

        private HardwareItem _selectedHardware;
        public HardwareItem SelectedHardware
        {
            get { return _selectedHardware; }
            set { SetProperty(ref _selectedHardware, value); }
        }

        /// <summary>
        /// Raised only near the end of Save, after StorageService.Save returns; if that call
        /// throws, an error message is shown and no handler runs.
        /// </summary>
        public event EventHandler InventorySaved;

        public InventoryViewModel(InventoryDatabase database, StorageService storageService)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));

            // Load default collections
            MaterialPrices = new ObservableCollection<MaterialPrice>(_database.MaterialPrices);
            HardwareItems = new ObservableCollection<HardwareItem>(_database.HardwareItems);

            // A null list is replaced before seeding, so the Count check and the copy into
            // OtherMaterials below never see null.
            if (_database.OtherMaterials == null)
            {
                _database.OtherMaterials = new List<OtherMaterial>();
            }

            // Seed default Other Materials if empty
            if (_database.OtherMaterials.Count == 0)
            {
                // Seeding writes into the database list itself, so these three defaults are stored
                // on the next Save even if the user never edits them.
                _database.OtherMaterials.Add(new OtherMaterial { Id = "OM-01", MaterialType = "Vision Frame", Rate = 150.0 });
                _database.OtherMaterials.Add(new OtherMaterial { Id = "OM-02", MaterialType = "Hinge Plate", Rate = 80.0 });
                _database.OtherMaterials.Add(new OtherMaterial { Id = "OM-03", MaterialType = "Lock Plate", Rate = 120.0 });
            }

            OtherMaterials = new ObservableCollection<OtherMaterial>(_database.OtherMaterials);

            // Initialize commands
            AddMaterialCommand = new RelayCommand(AddMaterial);
            // The delete commands are enabled only while a row is selected, and the delete methods
            // repeat the null check before removing.
            DeleteMaterialCommand = new RelayCommand(DeleteMaterial, () => SelectedMaterial != null);
            AddHardwareCommand = new RelayCommand(AddHardware);
            DeleteHardwareCommand = new RelayCommand(DeleteHardware, () => SelectedHardware != null);
            SaveCommand = new RelayCommand(Save);
        }

        private void AddMaterial()
        {
            // The ID starts at the row count plus one, padded to two digits, and moves up past any
            // ID already in use: with 3 rows the new one is MAT-04 unless taken, and past 99 the
            // D2 format simply widens, e.g. MAT-100.
            int n = MaterialPrices.Count + 1;
            while (MaterialPrices.Any(m => m.Id == string.Format("MAT-{0:D2}", n)))
            {
                n++;
            }
            string nextId = string.Format("MAT-{0:D2}", n);
            var newMat = new MaterialPrice
            {
                Id = nextId,
                Name = "New Metal Skin",
                MaterialType = "GI",
                Thickness = 1.2,
                PerKgRate = 3.0,
                Density = 7850.0
            };
            MaterialPrices.Add(newMat);
            // Selecting the new row makes it the target of DeleteMaterialCommand straight away.
            SelectedMaterial = newMat;
        }

        private void DeleteMaterial()
        {
            if (SelectedMaterial != null)
            {
                MaterialPrices.Remove(SelectedMaterial);
            }
        }

        private void AddHardware()
        {
            // Same numbering as materials: with 5 items the next ID is HW-06 unless already taken.
            int n = HardwareItems.Count + 1;
            while (HardwareItems.Any(h => h.Id == string.Format("HW-{0:D2}", n)))
            {
                n++;
            }
            string nextId = string.Format("HW-{0:D2}", n);
            var newHw = new HardwareItem
            {
                Id = nextId,
                Category = "Hinges",
                Brand = "DORMA",
                ModelNumber = "H-SS-01",
                Finish = "SS",
                UnitCost = 15.0
            };
            HardwareItems.Add(newHw);
            SelectedHardware = newHw;
        }

        private void DeleteHardware()
        {
            if (SelectedHardware != null)
            {
                HardwareItems.Remove(SelectedHardware);
            }
        }

        public void Save()
        {
            // Each list is cleared and refilled rather than reassigned, keeping the list objects
            // the database already holds.
            _database.MaterialPrices.Clear();
            foreach (var mp in MaterialPrices)
            {
                _database.MaterialPrices.Add(mp);
            }

            _database.HardwareItems.Clear();
            foreach (var hw in HardwareItems)
            {
                _database.HardwareItems.Add(hw);
            }

            // Checked again here so Save does not rely on the constructor's earlier guard.
            if (_database.OtherMaterials == null)
            {
                _database.OtherMaterials = new List<OtherMaterial>();
            }
            _database.OtherMaterials.Clear();
            foreach (var om in OtherMaterials)
            {
                _database.OtherMaterials.Add(om);
            }

            try
            {
                _storageService.Save(_database);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save inventory: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var handler = InventorySaved;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            MessageBox.Show("Inventory successfully saved locally!", "Database Synced", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
