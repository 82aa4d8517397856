/*
 * Holds the three price lists that StorageService saves to and loads from disk as one JSON object.
 */
using System.Collections.Generic;
using SmartDoorManagementSystem.Models;

namespace SmartDoorManagementSystem.Services
{
    public class InventoryDatabase
    {
        public List<MaterialPrice> MaterialPrices { get; set; }
        public List<HardwareItem> HardwareItems { get; set; }
        public List<OtherMaterial> OtherMaterials { get; set; }

        /// <summary>
        /// Every list starts empty, so a new instance never has a null list.
        /// </summary>
        public InventoryDatabase()
        {
            MaterialPrices = new List<MaterialPrice>();
            HardwareItems = new List<HardwareItem>();
            OtherMaterials = new List<OtherMaterial>();
        }
    }
}
