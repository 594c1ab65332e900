using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace NationalInstruments.HelpViewer.Controls.Converters
{
    /// <summary>
    /// Base class for converting type T to a bool.
    /// </summary>
    /// <typeparam name="T">Type parameter.</typeparam>
    public abstract class ToBooleanConverter<T> : IValueConverter
    {
        /// <summary>
        /// Get the true value of T
        /// </summary>
        /// <value>True value of T</value>
        public abstract T True { get; }

        /// <summary>
        /// Get the false value of T
        /// </summary>
        /// <value>False value of T</value>
        public abstract T False { get; }

        /// <summary>
        /// Converts source to target. When given T, determine whether or not it equals the True value of T.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equality uses the default comparer for T, so reference types compare with their
            // Equals override. Only the exact True value gives true; anything else, including
            // False, gives false. A null value throws if T is a value type.
            return EqualityComparer<T>.Default.Equals((T)value, True);
        }

        /// <summary>
        /// Converts target to source. True/False gets converted to the True/False value of T.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Optional parameters.</param>
        /// <param name="culture">Culture info.</param>
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value throws, so bindings must supply a bool.
            return (bool)value ? True : False;
        }
    }
}
