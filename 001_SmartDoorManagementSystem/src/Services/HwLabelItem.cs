/*
 * Holds one hardware label record: the hardware item plus two vertical positions, CenterY and
 * LabelY, and a horizontal PhysicalCenterX.
 */
using System.Windows;
using System.Windows.Media.Media3D; // For Matrix3D
using SmartDoorManagementSystem.Models;
using System.Windows.Controls;

namespace SmartDoorManagementSystem.Services
{
    public class HwLabelItem
    {
        public ShopDrawingHardware Hardware;
        public double CenterY;
        public double LabelY;
        public double PhysicalCenterX;
    }
}
