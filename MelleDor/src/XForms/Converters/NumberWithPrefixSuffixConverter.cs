/*
 * Formats a bound value as text with an optional label before or after it. It serves as a XAML
 * value converter, and because it derives from BindableObject, its Prefix and Suffix can
 * themselves be bound.
 */
using LorroTiaLocalization;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelleDor.XForms.Converters
{
    public class NumberWithPrefixSuffixConverter : BindableObject, IValueConverter
    {
        public static readonly BindableProperty PrefixProperty = BindableProperty.Create("Prefix", typeof(string), typeof(WeekConverter), default(string), BindingMode.OneWay);
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        public static readonly BindableProperty SuffixProperty = BindableProperty.Create("Suffix", typeof(string), typeof(WeekConverter), default(string), BindingMode.OneWay);
        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Prefix wins over Suffix: with Prefix "Week" and value 3 the result is "Week 3", and
            // any Suffix is ignored. Whitespace-only labels count as unset, and a null value still
            // yields the label plus a space.
            if (!string.IsNullOrWhiteSpace(Prefix))
            {
                return $"{Prefix} {value}";
            }
            else if (!string.IsNullOrWhiteSpace(Suffix))
            {
                return $"{value} {Suffix}";
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
