using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace NationalInstruments.HelpViewer.Controls.Converters
{
    /// <summary>
    /// Base class for converting a bool to type T.
    /// </summary>
    /// <typeparam name="T">Type parameter.</typeparam>
    public abstract class BooleanConverter<T> : IValueConverter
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
        /// Converts source to target. True/False gets converted to True/False as defined 
        /// in both inherited classes.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value, including null, throws an InvalidCastException.
            return (bool)value ? True : False;
        }

        /// <summary>
        /// Converts target to source.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value other than True, including False, maps back to false. A null value throws
            // when T is a value type.
            return EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }
}
