/*
 * The price-list rows of inventory.json under the names the calculator and its services use. They
 * are the rows of Database.cs, so both sides read and write the same JSON names.
 */
namespace SmartDoorManagementSystem.Models
{
    public class MaterialPrice : MaterialRow
    {
    }

    public class OtherMaterial : OtherMaterialRow
    {
    }

    public class HardwareItem : HardwareRow
    {
        private string modelNumber;
        private double unitCost;

        public string ModelNumber
        {
            get { return modelNumber; }
            set { modelNumber = value; OnPropertyChanged("ModelNumber"); }
        }

        // Keeps the price its callers set, where HardwareRow derives it from two other prices.
        public new double UnitCost
        {
            get { return unitCost; }
            set { unitCost = value; OnPropertyChanged("UnitCost"); }
        }
    }
}
