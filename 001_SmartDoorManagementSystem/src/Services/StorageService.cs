/*
 * Stores the inventory price lists as one JSON file in the user's roaming AppData folder and
 * supplies a seeded default set. Load is the entry point. On first run it writes the defaults, and
 * afterwards it reads and deserializes the file. When the file cannot be read it falls back to
 * defaults held only in memory. Save overwrites the whole file and passes any error to the caller.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;

namespace SmartDoorManagementSystem.Services
{
    public class StorageService
    {
        private readonly string _filePath;

        /// <summary>
        /// The folder is created here, so Load and Save can assume it exists. The file path is
        /// fixed for the lifetime of the instance.
        /// </summary>
        public StorageService()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folder = Path.Combine(appData, "SmartDoorManagement");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            _filePath = Path.Combine(folder, "inventory.json");
        }

        public InventoryDatabase Load()
        {
            // On first run only, the defaults are saved so that later loads read them from disk.
            if (!File.Exists(_filePath))
            {
                InventoryDatabase defaultDb = CreateDefaults();
                Save(defaultDb);
                return defaultDb;
            }

            // A corrupt or unreadable file yields fresh defaults without overwriting it, so the
            // bad file stays until the next Save replaces it. A null result is treated the same
            // way.
            try
            {
                string json = File.ReadAllText(_filePath);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                InventoryDatabase db = serializer.Deserialize<InventoryDatabase>(json);
                return db ?? CreateDefaults();
            }
            catch
            {
                return CreateDefaults();
            }
        }

        /// <summary>
        /// Writes the entire database in one call. Any I/O or serialization error is passed on to
        /// the caller.
        /// </summary>
        public void Save(InventoryDatabase db)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(db);
            File.WriteAllText(_filePath, json);
        }

        /// <summary>
        /// Seeds four sheet materials and three other materials. HardwareItems is not set, so it
        /// keeps the empty list from the InventoryDatabase constructor.
        /// </summary>
        private InventoryDatabase CreateDefaults()
        {
            return new InventoryDatabase
            {
                MaterialPrices = new System.Collections.Generic.List<Models.MaterialPrice>
                {
                    new Models.MaterialPrice { Id = "MAT-01", Name = "0.8mm GI Sheet", MaterialType = "GI", Thickness = 0.8, PerKgRate = 2.8, Density = 7850.0 },
                    new Models.MaterialPrice { Id = "MAT-02", Name = "1.2mm Frame Plate", MaterialType = "GI", Thickness = 1.2, PerKgRate = 2.6, Density = 7850.0 },
                    new Models.MaterialPrice { Id = "MAT-03", Name = "1.6mm Plate", MaterialType = "GI", Thickness = 1.6, PerKgRate = 2.4, Density = 7850.0 },
                    new Models.MaterialPrice { Id = "MAT-04", Name = "1.2mm Stainless", MaterialType = "Stainless Steel", Thickness = 1.2, PerKgRate = 6.5, Density = 8000.0 }
                },
                OtherMaterials = new System.Collections.Generic.List<Models.OtherMaterial>
                {
                    new Models.OtherMaterial { Id = "OM-01", MaterialType = "Vision Frame", Rate = 150.0 },
                    new Models.OtherMaterial { Id = "OM-02", MaterialType = "Hinge Plate", Rate = 80.0 },
                    new Models.OtherMaterial { Id = "OM-03", MaterialType = "Lock Plate", Rate = 120.0 }
                }
            };
        }
    }
}
