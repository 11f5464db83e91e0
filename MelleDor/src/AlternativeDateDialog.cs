/*
 * A dialog for entering a date with three number pickers for day, month and year, prefilled from
 * the date passed in. Any picker change runs ValidateDate, which lowers the day until the three
 * values form a real calendar date. Pressing OK reports the picked values to OnDate as
 * DatePickerDialog arguments and then closes the dialog.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTiaLocalization;
using System;

namespace MelleDor
{
    public class AlternativeDateDialog : Dialog
    {
        /// <summary>
        /// Used only to prefill the pickers in OnCreate; it is not updated as the user changes
        /// them.
        /// </summary>
        DateTime date;

        private Activity activity;
        public event OnDateEventHandler OnDate;
        private NumberPicker pDay;
        private NumberPicker pMonth;
        private NumberPicker pYear;

        public AlternativeDateDialog(Activity activity, DateTime date, OnDateEventHandler onDate = null) : base(activity)
        {
            this.activity = activity;
            this.date = date;
            // The constructor's handler is stored directly; other handlers can still be added
            // through the event.
            this.OnDate = onDate;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.alternative_date);

            this.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            this.Window.DecorView.SetBackgroundResource(Resource.Drawable.rounded_white);
            TextView textViewQuestion = FindViewById<TextView>(Resource.Id.textViewQuestion);
            textViewQuestion.Text = TranslationManager.Translate("Unlock Your Birthdate");
            textViewQuestion.TextSize = 14;
            textViewQuestion.SetTextColor(Core.AppConfig.Current.GetAccentColorRGB());

            pDay = FindViewById<NumberPicker>(Resource.Id.day);
            pMonth = FindViewById<NumberPicker>(Resource.Id.month);
            pYear = FindViewById<NumberPicker>(Resource.Id.year);
            pDay.MinValue = 1;
            pDay.MaxValue = 31;
            pMonth.MinValue = 1;
            pMonth.MaxValue = 12;
            // Years run from 1910 up to the current year, so a future year cannot be picked.
            pYear.MinValue = 1910;
            pYear.MaxValue = DateTime.Now.Year;
            pDay.Value = date.Day;
            pMonth.Value = date.Month;
            pYear.Value = date.Year;
            pDay.ValueChanged += ValidateDate;
            pMonth.ValueChanged += ValidateDate;
            pYear.ValueChanged += ValidateDate;

            Button buttonClose = (Button)FindViewById(Resource.Id.buttonClose);
            BaseActivity.StyleButton(activity, buttonClose);
            buttonClose.Text = TranslationManager.Translate("Ok confirm");
            buttonClose.Click += (e, a) =>
            {
                if (OnDate != null)
                {
                    // The month is passed zero-based, as DatePickerDialog uses it; for example, a
                    // picked month of 3 (March) is passed as 2.
                    OnDate.Invoke(this, new DatePickerDialog.DateSetEventArgs(pYear.Value, pMonth.Value - 1, pDay.Value));
                }
                this.Dismiss();
            };
        }

        /// <summary>
        /// Tries to build a date from the current values, and while that throws it decrements the
        /// day and tries again. For example, 31 April becomes 30 April after one retry, and 31
        /// February 2023 becomes 28 after three. The day picker is written back only when the day
        /// had to change.
        /// </summary>
        void ValidateDate(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            bool change = false;
            int day = pDay.Value;
            while (true)
            {
                try
                {
                    DateTime dateValid = new DateTime(pYear.Value, pMonth.Value, day);
                }
                catch (ArgumentOutOfRangeException)
                {
                    day--;
                    change = true;
                    continue;
                }
                break;
            }

            if (change)
            {
                pDay.Value = day;
            }
        }
        /// <summary>
        /// Has the same signature as DatePickerDialog's date-set callback, so the arguments carry
        /// year, zero-based month and day.
        /// </summary>
        public delegate void OnDateEventHandler(object sender, DatePickerDialog.DateSetEventArgs e);
    }
}
