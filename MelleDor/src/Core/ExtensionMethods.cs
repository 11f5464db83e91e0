using System;
using System.Globalization;

namespace MelleDor
{
    /// <summary>
    /// Date and string helpers used by the screens and models; dates are written in the app's culture.
    /// </summary>
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// The culture dates are written in; set from the translation culture at start.
        /// </summary>
        public static CultureInfo Culture { get; set; } = new CultureInfo("nl-NL");

        /// <summary>
        /// The date as day-month-year, e.g. "05-03-1980": the form a birth date is sent and stored in.
        /// </summary>
        public static string ToMyDate(this DateTime date)
        {
            return date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time as hours and minutes, e.g. "14:30".
        /// </summary>
        public static string ToMyShortTime(this DateTime date)
        {
            return date.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date written out with its day name, e.g. "dinsdag 5 maart 2024".
        /// </summary>
        public static string ToMyLongDate(this DateTime date)
        {
            return date.ToString("dddd d MMMM yyyy", Culture);
        }

        /// <summary>
        /// The date written out with its day name, without the year, e.g. "dinsdag 5 maart".
        /// </summary>
        public static string ToMyLongDateWithoutYear(this DateTime date)
        {
            return date.ToString("dddd d MMMM", Culture);
        }

        /// <summary>
        /// The name of the day, e.g. "dinsdag".
        /// </summary>
        public static string ToMyDay(this DateTime date)
        {
            return date.ToString("dddd", Culture);
        }

        /// <summary>
        /// The date as day and month in numbers, e.g. "5-3".
        /// </summary>
        public static string ToMyNumericDayMonth(this DateTime date)
        {
            return date.ToString("d-M", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date as day and month name, e.g. "5 maart".
        /// </summary>
        public static string ToDayMonth(this DateTime date)
        {
            return date.ToString("d MMMM", Culture);
        }

        /// <summary>
        /// The date with its short day name and no zero padding, e.g. "di 5-3-2024".
        /// </summary>
        public static string ToMyDateNoZeroPaddingWithDayPrefix(this DateTime date)
        {
            return date.ToString("ddd d-M-yyyy", Culture);
        }

        /// <summary>
        /// The date for a list: "today" or "tomorrow" in the app's language where it applies, else the long date without the year.
        /// </summary>
        public static string ReadableDate(this DateTime date)
        {
            var days = (date.Date - DateTime.Today).Days;
            if (days == 0 || days == 1)
            {
                var today = Culture.TwoLetterISOLanguageName switch { "nl" => new[] { "vandaag", "morgen" }, "de" => new[] { "heute", "morgen" }, _ => new[] { "today", "tomorrow" } };
                return today[days];
            }
            return date.ToMyLongDateWithoutYear();
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime date)
        {
            return new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date).ToUnixTimeSeconds();
        }

        /// <summary>
        /// A part of the string that never throws: a length of -1 (or past the end) takes the rest.
        /// </summary>
        public static string SafeSubString(this string text, int start, int length)
        {
            if (string.IsNullOrEmpty(text) || start >= text.Length)
            {
                return string.Empty;
            }
            start = Math.Max(0, start);
            if (length < 0 || start + length > text.Length)
            {
                length = text.Length - start;
            }
            return text.Substring(start, length);
        }

        /// <summary>
        /// Minutes as a duration text, e.g. 90 gives "1:30 uur" and 45 gives "45 min", followed by the suffix.
        /// </summary>
        public static string MinutesToTime(this int minutes, string suffix = "")
        {
            var text = minutes >= 60 ? string.Format("{0}:{1:00} uur", minutes / 60, minutes % 60) : minutes + " min";
            return string.IsNullOrEmpty(suffix) ? text : text + " " + suffix;
        }

        /// <summary>
        /// The string with its first character in upper case.
        /// </summary>
        public static string ToUpperFirstChar(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0], Culture) + text.Substring(1);
        }
    }
}
