/*
 * Turns a week number into display text: week 0 becomes a translated baseline label, other whole
 * numbers get the optional Prefix, and anything else passes through unchanged.
 */
using LorroTiaLocalization;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelleDor.XForms.Converters
{
    public class WeekConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty PrefixProperty = BindableProperty.Create("Prefix", typeof(string), typeof(WeekConverter), default(string), BindingMode.OneWay);
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int qualifies; a long, a string or null is returned as is, without the
            // baseline check.
            if (!(value is int))
            {
                return value;
            }
            if ((int)value == 0)
            {
                return TranslationManager.Translate("Therapy Status baseline");
            }
            // With Prefix "Week" and value 5 this gives "Week 5"; without a prefix the int itself
            // is returned.
            if (!string.IsNullOrWhiteSpace(Prefix))
            {
                return $"{Prefix} {value}";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
