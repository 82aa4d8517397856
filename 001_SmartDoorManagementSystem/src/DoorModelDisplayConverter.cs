/*
 * Turns a DoorModelDesign into display text for WPF bindings in the form "DoorType
 * (DoorLeafType)". Any other value, including null, passes through unchanged, and converting back
 * is not supported.
 */
#pragma warning disable SA1402, SA1649
namespace SmartDoorManagementSystem
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using static SmartDoorManagementSystem.TestRunner;

    /// <summary>
    /// Class DoorModelDisplayConverter.
    /// Implements the <see cref="System.Windows.Data.IValueConverter" />.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class DoorModelDisplayConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.Object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DoorModelDesign design)
            {
                // A door type "Single" with leaf type "Layout" gives "Single (Layout)"; a null
                // property becomes empty text, giving " (Layout)".
                return $"{design.DoorType} ({design.DoorLeafType})";
            }

            return value;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>System.Object.</returns>
        /// <exception cref="System.NotSupportedException">Always; the conversion is one-way.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Suitable only for one-way bindings; every call here throws.
            throw new NotSupportedException();
        }
    }
}
