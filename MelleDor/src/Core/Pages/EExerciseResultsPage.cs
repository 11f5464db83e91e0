/*
 * Shows the results of one exercise program. Init starts a load through ResultsService, whose
 * completion events are moved to the main thread and dropped if a later Init has started since.
 * ShowResult then merges the weekly answers and the exercised minutes into one sorted list of
 * weeks, writes a text line per week and fills the two charts. ResultChartPoint is the item type
 * the chart series bind to by property name, and WeekName gives rows and chart axes the same week
 * label.
 */
using LorroTiaLocalization;
using MelleDor.BL.Managers;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// One point of a result chart: the week as its axis label and the value of that week.
    /// </summary>
    public class ResultChartPoint
    {
        public ResultChartPoint(string week, double value)
        {
            Week = week;
            Value = value;
        }

        /// <summary>
        /// Series binds the chart's X values to this property through nameof, so the binding
        /// follows a rename.
        /// </summary>
        public string Week { get; set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// The results of one program: a therapy ("Therapy") or home exercises ("HWO"). Shows the title,
    /// the totals of the frequency, a line per week (minutes exercised and the two answers) and
    /// charts of the answers and, for a therapy, of the minutes per week.
    /// </summary>
    public class EExerciseResultsPage : ContentPage
    {
        readonly StackLayout header;
        readonly Label titleLabel;
        readonly ActivityIndicator busyIndicator;
        readonly Label messageLabel;
        readonly Label frequencyLabel;
        readonly StackLayout weeksLayout;
        readonly Label valuationLabel;
        readonly SfChart valuationChart;
        readonly Label minutesLabel;
        readonly SfChart minutesChart;

        /// <summary>
        /// Counts the loads, so the answer of an earlier Init no longer changes the page.
        /// </summary>
        int loadCount;

        /// <summary>
        /// Builds the whole view tree at once with every result element hidden; ShowResult and
        /// ShowMessage later switch parts on.
        /// </summary>
        public EExerciseResultsPage()
        {
            titleLabel = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap, VerticalOptions = LayoutOptions.Center };
            header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                BackgroundColor = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex()),
                Children = { titleLabel },
            };

            busyIndicator = new ActivityIndicator { Color = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex()), IsVisible = false, HorizontalOptions = LayoutOptions.Center };
            messageLabel = new Label { TextColor = Color.Black, IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
            frequencyLabel = new Label { TextColor = Color.Black, IsVisible = false };
            weeksLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 2 };

            valuationLabel = new Label { FontAttributes = FontAttributes.Bold, IsVisible = false };
            valuationChart = CreateChart();
            minutesLabel = new Label { FontAttributes = FontAttributes.Bold, IsVisible = false, Text = TranslationManager.Translate("Result colomn duration") };
            minutesChart = CreateChart();

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    header,
                    new ScrollView
                    {
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(10),
                            Spacing = 8,
                            Children = { busyIndicator, messageLabel, frequencyLabel, weeksLayout, valuationLabel, valuationChart, minutesLabel, minutesChart },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Each chart starts hidden and empty; the week axis is a CategoryAxis, which places points
        /// in the order of the series items rather than by number, so Series sorts them first.
        /// </summary>
        private static SfChart CreateChart()
        {
            return new SfChart
            {
                HeightRequest = 250,
                IsVisible = false,
                Legend = new ChartLegend(),
                PrimaryAxis = new CategoryAxis { Title = new ChartAxisTitle { Text = TranslationManager.Translate("Week") } },
                SecondaryAxis = new NumericalAxis(),
            };
        }

        public void SetHeaderColor(Color color)
        {
            if (header == null) return;

            header.BackgroundColor = color;
        }

        /// <summary>
        /// Loads and shows the result of the program. A type of "HWO" (any case) loads the home
        /// exercise result, anything else the therapy result.
        /// </summary>
        public void Init(int programId, string type, string title)
        {
            Title = title;
            titleLabel.Text = title;
            // Captures this load's number; the handlers compare it with loadCount when they run,
            // so a slower answer to an earlier Init cannot overwrite the page.
            var load = ++loadCount;

            var account = AccountManager.GetActiveAccount();
            if (account == null)
            {
                ShowMessage(TranslationManager.Translate("No exercise results"));
                return;
            }

            SetBusy(true);
            // A new service for each Init, so the handlers attached here belong to this load only.
            var service = new ResultsService(account);

            // The service answers off the UI thread, once per load.
            service.TherapyResultLoaded += (sender, valid, response) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A result marked invalid is passed on as null, which ShowResult shows as an
                    // error; the therapy response also carries the exercised days per week.
                    if (load == loadCount)
                        ShowResult(valid ? response : null, response?.Actual);
                });
            };
            service.HWOResultLoaded += (sender, valid, response) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Home exercise results have no exercised days, so the minutes chart stays
                    // hidden for them.
                    if (load == loadCount)
                        ShowResult(valid ? response : null, null);
                });
            };

            // For example "hwo" loads the home exercise result, while null or "Therapy" loads the
            // therapy result.
            if (string.Equals(type, "HWO", StringComparison.OrdinalIgnoreCase))
                service.LoadHWOResult(programId);
            else
                service.LoadTherapyResult(programId);
        }

        /// <summary>
        /// Fills the page from a result; actual holds the exercised days per week (therapy only).
        /// </summary>
        private void ShowResult(HWOResult result, List<Week> actual)
        {
            SetBusy(false);
            // The week lines are rebuilt from scratch for each result.
            weeksLayout.Children.Clear();

            if (result == null)
            {
                ShowMessage(TranslationManager.Translate("Unknown error description"));
                return;
            }

            messageLabel.IsVisible = false;

            // The title passed to Init is kept when the result has none.
            if (!string.IsNullOrWhiteSpace(result.Title))
            {
                Title = result.Title;
                titleLabel.Text = result.Title;
            }

            if (result.Frequency != null)
            {
                frequencyLabel.Text = $"{result.Frequency.Completed} / {result.Frequency.Total} {TranslationManager.Translate("Exercise number of results")}";
                frequencyLabel.IsVisible = true;
            }

            var q1 = result.ValuationQ1 ?? new List<Week>();
            var q2 = result.ValuationQ2 ?? new List<Week>();
            // Minutes per week; a week listed twice keeps its last entry.
            var minutes = new Dictionary<int, int>();
            foreach (var week in actual ?? new List<Week>())
            {
                // For example, a week with days of 20, 15 and 0 minutes gives 35; a week without a
                // Days list gives 0 and still appears as a row and a column.
                minutes[week.Nr] = week.Days?.Sum(o => o.Minutes) ?? 0;
            }

            // The union of all weeks that have an answer or minutes, each listed once and in
            // ascending order: q1 weeks 0 and 1, q2 week 2 and minutes for week 1 give 0, 1, 2.
            var weeks = q1.Select(o => o.Nr).Concat(q2.Select(o => o.Nr)).Concat(minutes.Keys).Distinct().OrderBy(o => o).ToList();
            if (weeks.Count == 0)
            {
                // The method carries on after this message, so the charts below are still cleared
                // and hidden.
                ShowMessage(TranslationManager.Translate("No exercise results yet description"));
            }

            foreach (var nr in weeks)
            {
                var parts = new List<string>();
                // Each part is left out when the week has no such value, so a row can hold only
                // minutes or only one answer.
                if (minutes.ContainsKey(nr))
                    parts.Add(minutes[nr].MinutesToTime());
                // When a question lists the same week more than once, the row shows the last
                // entry, while the chart plots every entry.
                var v1 = q1.LastOrDefault(o => o.Nr == nr);
                // The 0.# format prints at most one decimal, e.g. 4.0 as "4" and 3.24 as "3.2".
                if (v1 != null)
                    parts.Add($"{TranslationManager.Translate("Result colomn V1")} {v1.Value:0.#}");
                var v2 = q2.LastOrDefault(o => o.Nr == nr);
                if (v2 != null)
                    parts.Add($"{TranslationManager.Translate("Result colomn V2")} {v2.Value:0.#}");

                weeksLayout.Children.Add(new Label { Text = $"{WeekName(nr)}: {string.Join(", ", parts)}", TextColor = Color.Black });
            }

            // The question texts differ for programs of result version 1.
            var version1 = result.ResultVersion == 1;
            valuationLabel.Text = $"{TranslationManager.Translate("Result colomn V1")}: {TranslationManager.Translate(version1 ? "Exercise result question 1 V1" : "Exercise result question 1")}\n"
                + $"{TranslationManager.Translate("Result colomn V2")}: {TranslationManager.Translate(version1 ? "Exercise result question 2 V1" : "Exercise result question 2")}";
            valuationChart.Series.Clear();
            valuationChart.Series.Add(Series(new LineSeries(), q1.Select(o => (o.Nr, o.Value)), "Result colomn V1"));
            valuationChart.Series.Add(Series(new LineSeries(), q2.Select(o => (o.Nr, o.Value)), "Result colomn V2"));
            // The label and chart are shown together when either question has data; an empty
            // second series is still added.
            valuationLabel.IsVisible = valuationChart.IsVisible = q1.Count > 0 || q2.Count > 0;

            minutesChart.Series.Clear();
            minutesChart.Series.Add(Series(new ColumnSeries(), minutes.Select(o => (o.Key, (double)o.Value)), "Result colomn duration"));
            // Minutes exist only for a therapy result, so for home exercises this chart stays
            // hidden.
            minutesLabel.IsVisible = minutesChart.IsVisible = minutes.Count > 0;
        }

        /// <summary>
        /// A chart series of values per week, in week order, named by the translation of the label key.
        /// </summary>
        private static XyDataSeries Series(XyDataSeries series, IEnumerable<(int Week, double Value)> values, string label)
        {
            // Sorting matters here because the category axis lays out points in list order; the
            // week becomes text, so week 0 appears under the baseline label.
            series.ItemsSource = values.OrderBy(o => o.Week).Select(o => new ResultChartPoint(WeekName(o.Week), o.Value)).ToList();
            series.XBindingPath = nameof(ResultChartPoint.Week);
            series.YBindingPath = nameof(ResultChartPoint.Value);
            series.Label = TranslationManager.Translate(label);
            return series;
        }

        /// <summary>
        /// "Week 3", or the baseline text for week 0.
        /// </summary>
        private static string WeekName(int nr)
        {
            // Week lines and both charts use this, so a week carries the same name everywhere on
            // the page.
            return nr == 0 ? TranslationManager.Translate("Therapy Status baseline") : $"{TranslationManager.Translate("Week")} {nr}";
        }

        private void ShowMessage(string message)
        {
            messageLabel.Text = message;
            messageLabel.IsVisible = true;
        }

        private void SetBusy(bool busy)
        {
            busyIndicator.IsRunning = busy;
            // The indicator is hidden when idle, so no stopped spinner stays in the layout.
            busyIndicator.IsVisible = busy;
        }
    }
}
