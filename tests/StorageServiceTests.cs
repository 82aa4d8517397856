/*
 * Runs StorageService against a temporary ApplicationData folder. The first Load creates and seeds
 * inventory.json, Save followed by Load round-trips edits, and InventoryViewModel's add command
 * picks a fresh Id after a delete. AppDataCollection places every test class that repoints that
 * folder into one serial collection.
 */
using System;
using System.IO;
using SmartDoorManagementSystem.Models;
using SmartDoorManagementSystem.Services;
using SmartDoorManagementSystem.ViewModels;
using Xunit;

namespace SmartDoorManagementSystem.Tests
{
    // Tests that move the ApplicationData folder share this collection, so they never run at once.
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    [Collection("AppData")]
    public class StorageServiceTests
    {
        [Fact]
        public void FirstLoadSeedsFileAndSaveThenLoadReturnsWhatWasSaved()
        {
            // Under Mono, ApplicationData follows XDG_CONFIG_HOME, so the store lands in a temp folder.
            string dir = Path.Combine(Path.GetTempPath(), "storage_" + Guid.NewGuid().ToString("N"));
            // The previous value is kept so the finally block can restore it for later tests in
            // the same process.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                // Fails early if the runtime ignores XDG_CONFIG_HOME, before any storage file is
                // written.
                Assert.Equal(dir, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                string file = Path.Combine(dir, "SmartDoorManagement", "inventory.json");
                var storage = new StorageService();

                InventoryDatabase seeded = storage.Load();
                Assert.True(File.Exists(file));
                Assert.Equal(4, seeded.MaterialPrices.Count);
                // A second Load still yields four rows, so loading an existing file does not add
                // another set of seed rows.
                Assert.Equal(4, storage.Load().MaterialPrices.Count);

                seeded.MaterialPrices[0].PerKgRate = 9.5;
                seeded.HardwareItems.Add(new HardwareItem { Id = "HW-1", ModelNumber = "M-200", UnitCost = 42.5 });
                storage.Save(seeded);
                InventoryDatabase loaded = storage.Load();

                Assert.Equal(9.5, loaded.MaterialPrices[0].PerKgRate);
                // The three seeded other-material rows survive a save that changed only materials
                // and hardware.
                Assert.Equal(3, loaded.OtherMaterials.Count);
                HardwareItem hw = Assert.Single(loaded.HardwareItems);
                Assert.Equal("M-200", hw.ModelNumber);
                Assert.Equal(42.5, hw.UnitCost);

                // A row added after a delete takes an Id that no other row holds.
                var inventory = new InventoryViewModel(loaded, storage);
                inventory.SelectedMaterial = inventory.MaterialPrices[1];
                inventory.DeleteMaterialCommand.Execute(null);
                inventory.AddMaterialCommand.Execute(null);
                // Deleting row 1 leaves three rows, so the added row lands at index 3.
                Assert.Equal("MAT-05", inventory.MaterialPrices[3].Id);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
