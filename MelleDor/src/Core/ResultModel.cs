/*
 * Describes result data read from JSON. All results share an id, title, frequency and two
 * valuation lists; one kind adds a version, and therapy results add planned and actual weeks. A
 * week carries either a valuation value or, for actual data, per-day minutes. Each day turns its
 * numeric id into a localized weekday abbreviation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelleDor.Core
{
    public abstract class BaseResult
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public Frequency Frequency { get; set; }
        public List<Week> ValuationQ1 { get; set; }
        public List<Week> ValuationQ2 { get; set; }
    }

    public class HWOResult : BaseResult
    {
        public int ResultVersion { get; set; }
    }

    public class TherapyResult : HWOResult
    {
        public int Week { get; set; }
        public List<Week> Planned { get; set; }
        public List<Week> Actual { get; set; }

        /// <summary>
        /// Keys are week numbers as text, and a repeated week number overwrites the earlier total
        /// instead of adding to it. For example, week 3 with days of 30 and 45 minutes yields "3"
        /// mapped to 75.
        /// </summary>
        public Dictionary<string, int> ActualPerWeek
        {
            get
            {
                Dictionary<string, int> dict = new Dictionary<string, int>();

                foreach (Week week in Actual)
                {
                    dict[week.Nr.ToString()] = week.Days.Sum(x => x.Minutes);
                }

                return dict;
            }
        }
    }

    /// <summary>
    /// One shape serves both kinds of list: valuation lists use Value, and actual lists use Days.
    /// </summary>
    public class Week // ValuationWeek / ActualDay
    {
        [Newtonsoft.Json.JsonProperty("wk")]
        public int Nr { get; set; }
        [Newtonsoft.Json.JsonProperty("value")]
        public double Value { get; set; }
        [Newtonsoft.Json.JsonProperty("days")]
        public ObservableCollection<Day> Days { get; set; } // only for actual
    }

    public class Day
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// Computed only; JSON serialization skips it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [Newtonsoft.Json.JsonProperty("id")]
        public string DayName
        {
            get
            {
                // Ids 1 through 7 map to Monday through Sunday. Any other id, including the
                // default 0, yields "?".
                switch (Id)
                {
                    case 1:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Monday");
                    case 2:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Tueday");
                    case 3:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Wednesday");
                    case 4:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Thursday");
                    case 5:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Friday");
                    case 6:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Saturday");
                    case 7:
                        return LorroTiaLocalization.TranslationManager.Translate("Results Day Abbr Sunday");
                }

                return "?";
            }
        }
        [Newtonsoft.Json.JsonProperty("min")]
        public int Minutes { get; set; }
    }
}
