/*
 * Defines editable price-list rows, one class per material family, plus a container that holds one
 * observable collection of each row type. Each row keeps its values in private fields and raises
 * PropertyChanged from every setter, so bound grids refresh on each edit. Most rows set starting
 * values in the constructor. HardwareRow derives UnitCost from two other prices and announces it
 * whenever either one changes. DatabaseContainer is the root object that Newtonsoft.Json handles,
 * so public property names are what appear in the JSON.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SmartDoorManagementSystem
{
    public class MaterialRow : INotifyPropertyChanged
    {
        private string id;

        public String Id
        {
            get { return id; }
            // Every setter raises the event even when the new value equals the old one.
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string name;

        public String Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        private string materialType;

        public String MaterialType
        {
            get { return materialType; }
            set { materialType = value; OnPropertyChanged("MaterialType"); }
        }
        private string materialGrade;

        public String MaterialGrade
        {
            get { return materialGrade; }
            set { materialGrade = value; OnPropertyChanged("MaterialGrade"); }
        }
        private double thickness;

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; OnPropertyChanged("Thickness"); }
        }
        private double sheetLength;

        public double SheetLength
        {
            get { return sheetLength; }
            set { sheetLength = value; OnPropertyChanged("SheetLength"); }
        }
        private double sheetWidth;

        public double SheetWidth
        {
            get { return sheetWidth; }
            set { sheetWidth = value; OnPropertyChanged("SheetWidth"); }
        }
        private double perKgRate;

        public double PerKgRate
        {
            get { return perKgRate; }
            set { perKgRate = value; OnPropertyChanged("PerKgRate"); }
        }
        private double perSqMRate;

        public double PerSqMRate
        {
            get { return perSqMRate; }
            set { perSqMRate = value; OnPropertyChanged("PerSqMRate"); }
        }
        private double density;

        public double Density
        {
            get { return density; }
            set { density = value; OnPropertyChanged("Density"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These starting values are assigned through the setters. No handler can be attached yet,
        /// so the events they raise go nowhere.
        /// </summary>
        public MaterialRow()
        {
            Id = "";
            Name = "";
            MaterialType = "GI";
            MaterialGrade = "DX51D";
            Thickness = 1.2;
            SheetLength = 2440;
            SheetWidth = 1220;
            PerKgRate = 2.5;
            PerSqMRate = 0;
            Density = 7850;
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// This row has no constructor, so its strings start as null and Rate starts as 0.
    /// </summary>
    public class OtherMaterialRow : INotifyPropertyChanged
    {
        private string id;

        public String Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string name;

        public String Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        private string category;

        public String Category
        {
            get { return category; }
            set { category = value; OnPropertyChanged("Category"); }
        }
        private string type;

        public String Type
        {
            get { return type; }
            set { type = value; OnPropertyChanged("Type"); }
        }

        // Alias of Category for code that still refers to MaterialType; not serialized
        [Newtonsoft.Json.JsonIgnore]
        public string MaterialType
        {
            get { return category; }
            // A change made here is announced under the name Category, so bindings on Category
            // refresh.
            set { category = value; OnPropertyChanged("Category"); }
        }
        private double rate;

        public double Rate
        {
            get { return rate; }
            set { rate = value; OnPropertyChanged("Rate"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class HardwareRow : INotifyPropertyChanged
    {
        private string id;

        public String Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string category;

        public String Category
        {
            get { return category; }
            set { category = value; OnPropertyChanged("Category"); }
        }
        private string type;

        public String Type
        {
            get { return type; }
            set { type = value; OnPropertyChanged("Type"); }
        }
        private string brand;

        public String Brand
        {
            get { return brand; }
            set { brand = value; OnPropertyChanged("Brand"); }
        }
        private string model;

        public String Model
        {
            get { return model; }
            set { model = value; OnPropertyChanged("Model"); }
        }
        private string finish;

        public String Finish
        {
            get { return finish; }
            set { finish = value; OnPropertyChanged("Finish"); }
        }
        private double storeCharge;

        public double StoreCharge
        {
            get { return storeCharge; }
            // UnitCost is derived from this value, so its change is announced as well.
            set { storeCharge = value; OnPropertyChanged("StoreCharge"); OnPropertyChanged("UnitCost"); }
        }

        private double purchasePrice;

        public double PurchasePrice
        {
            get { return purchasePrice; }
            set { purchasePrice = value; OnPropertyChanged("PurchasePrice"); OnPropertyChanged("UnitCost"); }
        }

        /// <summary>
        /// The value is always StoreCharge plus PurchasePrice, and anything assigned to it is
        /// discarded. With the defaults this is 3.5 + 15.0 = 18.5.
        /// </summary>
        public double UnitCost
        {
            get { return StoreCharge + PurchasePrice; }
            set { }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HardwareRow()
        {
            Id = "";
            Category = "Hinges";
            Type = "Butt Hinges";
            Brand = "DORMA";
            Model = "";
            Finish = "SS";
            StoreCharge = 3.5;
            PurchasePrice = 15.0;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class GlassRow : INotifyPropertyChanged
    {
        private string id;

        public String Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string glassType;

        public String GlassType
        {
            get { return glassType; }
            set { glassType = value; OnPropertyChanged("GlassType"); }
        }
        private double thickness;

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; OnPropertyChanged("Thickness"); }
        }
        private double ratePerSqM;

        public double RatePerSqM
        {
            get { return ratePerSqM; }
            set { ratePerSqM = value; OnPropertyChanged("RatePerSqM"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GlassRow()
        {
            Id = "";
            GlassType = "Single";
            Thickness = 6;
            RatePerSqM = 85;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class InfillRow : INotifyPropertyChanged
    {
        private string id;

        public String Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string infillType;

        public String InfillType
        {
            get { return infillType; }
            set { infillType = value; OnPropertyChanged("InfillType"); }
        }
        private double thickness;

        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; OnPropertyChanged("Thickness"); }
        }
        private double ratePerSqM;

        public double RatePerSqM
        {
            get { return ratePerSqM; }
            set { ratePerSqM = value; OnPropertyChanged("RatePerSqM"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InfillRow()
        {
            Id = "";
            InfillType = "Honeycomb";
            Thickness = 45;
            RatePerSqM = 8.5;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// This is the root object for the price lists, with one collection per row type.
    /// </summary>
    public class DatabaseContainer
    {
        public ObservableCollection<MaterialRow> MaterialPrices { get; set; }
        public ObservableCollection<HardwareRow> HardwareItems { get; set; }
        public ObservableCollection<GlassRow> GlassItems { get; set; }
        public ObservableCollection<InfillRow> InfillItems { get; set; }
        public ObservableCollection<OtherMaterialRow> OtherMaterials { get; set; }

        /// <summary>
        /// Every collection starts empty and non-null. The public setters can replace a collection,
        /// and nothing here checks a null assignment.
        /// </summary>
        public DatabaseContainer()
        {
            MaterialPrices = new ObservableCollection<MaterialRow>();
            HardwareItems = new ObservableCollection<HardwareRow>();
            GlassItems = new ObservableCollection<GlassRow>();
            InfillItems = new ObservableCollection<InfillRow>();
            OtherMaterials = new ObservableCollection<OtherMaterialRow>();
        }
    }
}
