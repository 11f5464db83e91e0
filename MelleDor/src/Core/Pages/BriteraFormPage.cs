using LorroTiaLocalization;
using MelleDor.BL.Managers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// One questionnaire to fill in: the form's title, its questions as the server gives them (a
    /// group of radio buttons for a choice, an Entry for anything else) and a button that sends the
    /// answers. The inputs are named after their question ("q3", and "q3_0", "q3_1"... for the
    /// options).
    /// </summary>
    public class BriteraFormPage : ContentPage
    {
        readonly Form form;
        readonly Label titleLabel;
        readonly Label headerLabel;
        readonly StackLayout questionsLayout;
        readonly ActivityIndicator busyIndicator;
        readonly Button sendButton;
        readonly Label messageLabel;

        /// <summary>
        /// The inputs of each question (one Entry, or one RadioButton per option), in question
        /// order; filled once the questions are loaded.
        /// </summary>
        readonly List<KeyValuePair<FormQuestion, List<View>>> inputs = new List<KeyValuePair<FormQuestion, List<View>>>();
        bool loaded;

        public BriteraFormPage(Form form)
        {
            this.form = form;
            Title = form?.Title;

            var headerColor = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex());

            titleLabel = new Label
            {
                Text = form?.Title,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = headerColor,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            headerLabel = new Label
            {
                Text = form?.Header,
                TextColor = Color.Gray,
                LineBreakMode = LineBreakMode.WordWrap,
                IsVisible = !string.IsNullOrWhiteSpace(form?.Header),
            };

            busyIndicator = new ActivityIndicator { Color = headerColor, IsVisible = false, HorizontalOptions = LayoutOptions.Center };
            messageLabel = new Label { TextColor = Color.Black, IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
            questionsLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 4 };

            sendButton = new Button
            {
                Text = TranslationManager.Translate("Send Message"),
                TextColor = Color.FromHex(AppConfig.Current.ButtonFgColor.ToHex()),
                BackgroundColor = Color.FromHex(AppConfig.Current.ButtonBgColor.ToHex()),
                CornerRadius = 5,
                IsVisible = false,
            };
            sendButton.Clicked += SendClicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10),
                    Spacing = 10,
                    Children = { titleLabel, headerLabel, busyIndicator, messageLabel, questionsLayout, sendButton },
                },
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The questions are loaded once; coming back to the page keeps the answers typed.
            if (loaded || form == null)
                return;

            var account = AccountManager.GetActiveAccount();
            if (account == null)
                return;

            SetBusy(true);
            var details = await new FormsService(account).LoadForm(form.Id);
            SetBusy(false);

            if (details == null)
            {
                ShowMessage(TranslationManager.Translate("Unknown error description"));
                return;
            }

            loaded = true;
            ShowQuestions(details.Questions ?? new List<FormQuestion>());
        }

        private void ShowQuestions(List<FormQuestion> questions)
        {
            questionsLayout.Children.Clear();
            inputs.Clear();

            foreach (var question in questions)
            {
                questionsLayout.Children.Add(new Label { Text = question.Text, LineBreakMode = LineBreakMode.WordWrap, Margin = new Thickness(0, 6, 0, 0) });

                var views = new List<View>();
                if (question.IsChoice)
                {
                    // One group per question, so picking an option clears the others of that
                    // question only.
                    for (int i = 0; i < question.Choices.Count; i++)
                    {
                        views.Add(new RadioButton { Content = question.Choices[i], Value = question.Choices[i], GroupName = question.ParameterName, StyleId = question.ParameterName + "_" + i });
                    }
                }
                else
                {
                    views.Add(new Entry { StyleId = question.ParameterName });
                }

                foreach (var view in views)
                    questionsLayout.Children.Add(view);
                inputs.Add(new KeyValuePair<FormQuestion, List<View>>(question, views));
            }

            sendButton.IsVisible = inputs.Count > 0;
        }

        /// <summary>
        /// The answers as the server takes them: "q{questionId}" with the typed text or the chosen
        /// option, empty when unanswered.
        /// </summary>
        private Dictionary<string, object> GetAnswers()
        {
            var answers = new Dictionary<string, object>();

            foreach (var input in inputs)
            {
                string answer = null;
                foreach (var view in input.Value)
                {
                    if (view is RadioButton option && option.IsChecked)
                        answer = option.Value as string;
                    else if (view is Entry entry)
                        answer = entry.Text;
                }

                answers[input.Key.ParameterName] = answer ?? "";
            }

            return answers;
        }

        private async void SendClicked(object sender, EventArgs e)
        {
            var account = AccountManager.GetActiveAccount();
            if (account == null || form == null)
                return;

            SetBusy(true);
            var sent = await new FormsService(account).SendAnswers(form.Id, GetAnswers());
            SetBusy(false);

            if (sent)
            {
                // A sent form is not sent a second time from this page.
                sendButton.IsVisible = false;
                questionsLayout.IsEnabled = false;
                await DisplayAlert(TranslationManager.Translate("Menu BriteraForms"), TranslationManager.Translate("Message is sent"), TranslationManager.Translate("Ok confirm"));
            }
            else
            {
                await DisplayAlert(TranslationManager.Translate("Error"), TranslationManager.Translate("Message not sent"), TranslationManager.Translate("Ok confirm"));
            }
        }

        private void SetBusy(bool busy)
        {
            busyIndicator.IsRunning = busy;
            busyIndicator.IsVisible = busy;
            sendButton.IsEnabled = !busy;
        }

        private void ShowMessage(string message)
        {
            messageLabel.Text = message;
            messageLabel.IsVisible = true;
        }
    }
}
