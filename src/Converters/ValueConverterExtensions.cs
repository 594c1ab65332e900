using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Effects;

namespace NationalInstruments.HelpViewer.Controls.Converters
{
    /// <summary>
    /// Convert a boolean value to visibility, with true being Visible, and false collapsed.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public override Visibility True
        {
            get { return Visibility.Visible; }
        }

        public override Visibility False
        {
            get { return Visibility.Collapsed; }
        }
    }

    /// <summary>
    /// Convert a boolean value to a blur or no effect type.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Effect))]
    public sealed class BooleanToBlurEffectConverter : BooleanConverter<Effect>
    {
        public override Effect True
        {
            // A new blur is created on each read, so every binding gets its own effect instance.
            get { return new BlurEffect() { Radius = 5 }; }
        }

        public override Effect False
        {
            // Null means no effect is applied.
            get { return null; }
        }

        /// <summary>
        /// True is a new blur on each read, so any blur converts back to true.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is BlurEffect;
        }
    }

    /// <summary>
    /// Invert a boolean value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class InvertBooleanConverter : BooleanConverter<bool>
    {
        /// <summary>
        /// Swapped so that true converts to false and false to true; ConvertBack therefore inverts
        /// as well.
        /// </summary>
        public override bool True
        {
            get { return false; }
        }

        public override bool False
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Convert a boolean value to visibility, with true being collapsed, and false being visible.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class InverseBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public override Visibility True
        {
            get { return Visibility.Collapsed; }
        }

        public override Visibility False
        {
            get { return Visibility.Visible; }
        }
    }

    /// <summary>
    /// Convert a boolean value to a blur or no effect type, opposite of BooleanToBlurEffectConverter
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Effect))]
    public sealed class InverseBooleanToBlurEffectConverter : BooleanConverter<Effect>
    {
        /// <summary>
        /// Mirror of BooleanToBlurEffectConverter: false blurs, true shows no effect.
        /// </summary>
        public override Effect False
        {
            get { return new BlurEffect() { Radius = 5 }; }
        }

        public override Effect True
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Determines whether or not to show the disabled overlay on a CoherentGridSwitcher, 
    /// which occurs when something is maximized, or when the coherent grid is neither visible nor active.
    /// </summary>
    public class CoherentGridEffectConverter : IMultiValueConverter
    {
        /// <summary>
        /// The effect to apply when the control is disabled
        /// </summary>
        Effect Blur
        {
            get { return new BlurEffect() { Radius = 5 }; }
        }

        /// Implementation of optional multi value converter
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects exactly three bools in this order: visible, maximized, active. Fewer values
            // or other types throw.
            bool coherentGridVisible = (bool)values[0];
            bool somethingMaximized = (bool)values[1];
            bool coherentGridActive = (bool)values[2];

            // Maximized wins over everything else, so it is checked first.
            if (somethingMaximized)
             {
                return Blur;
            }
            
            if (!coherentGridVisible && !coherentGridActive)
            {
                return Blur;
            }

            return null;
        }
        // Not properly supported currently
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns UnsetValue for every source, so no source is updated by a two-way binding.
            object[] ret = new object[targetTypes.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = DependencyProperty.UnsetValue;
            }
            return ret;
        }
    }

    /// <summary>
    /// Determines whether or not to enable a CoherentGridSwithcher, 
    /// which occurs when nothing is maximized and the coherent grid is visible or active.
    /// </summary>
    public class CoherentGridEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same inputs and order as CoherentGridEffectConverter, and the opposite result:
            // enabled exactly when that converter gives no blur.
            bool coherentGridVisible = (bool)values[0];
            bool somethingMaximized = (bool)values[1];
            bool coherentGridActive = (bool)values[2];

            if (somethingMaximized)
            {
                return false;
            }
            
            if (!coherentGridVisible && !coherentGridActive)
            {
                return false;
            }

            return true;
        }

        // Not properly supported currently
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] ret = new object[targetTypes.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = DependencyProperty.UnsetValue;
            }
            return ret;
        }
    }

    /// <summary>
    /// Convert a count to visibility, with two or more being visible, and less being collapsed.
    /// </summary>
    public class TwoOrMoreToVisibilityConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects a boxed int; other types throw. A count of 0 or 1 hides the element.
            int tabCount = (int)value;
            if (tabCount >= 2)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            return DependencyProperty.UnsetValue;
        }
    }
}
