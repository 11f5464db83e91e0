using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// The questionnaire calls of an account's practice. Each call completes once the server has
    /// answered; a failure gives null (or false) rather than an exception.
    /// </summary>
    public class FormsService
    {
        private Account account;

        public FormsService(Account account)
        {
            this.account = account;
        }

        /// <summary>
        /// GET {L}/external/{practiceId}/questionnaire/forms[?active=1]: the account's forms.
        /// </summary>
        public Task<List<Form>> LoadForms(bool activeOnly)
        {
            var url = FormsUrl() + (activeOnly ? "?active=1" : "");
            return Request<List<Form>>(url, AdvanchedWebClient.HttpMethod.GET, null);
        }

        /// <summary>
        /// GET {L}/external/{practiceId}/questionnaire/forms/{id}: one form with its questions.
        /// </summary>
        public Task<Form> LoadForm(int id)
        {
            return Request<Form>(FormsUrl() + $"/{id}", AdvanchedWebClient.HttpMethod.GET, null);
        }

        /// <summary>
        /// POST {L}/external/{practiceId}/questionnaire/forms/{id}/answers with one parameter per
        /// question ("q{questionId}"); the server answers true when the answers are stored.
        /// </summary>
        public async Task<bool> SendAnswers(int id, Dictionary<string, object> answers)
        {
            var result = await Request<bool?>(FormsUrl() + $"/{id}/answers", AdvanchedWebClient.HttpMethod.POST, answers);
            return result == true;
        }

        private string FormsUrl()
        {
            return String.Format("{0}/external/{1}/questionnaire/forms", Webservice.BaseUrlV1LaravelApp, account.PracticeId);
        }

        private Task<T> Request<T>(string url, AdvanchedWebClient.HttpMethod method, Dictionary<string, object> parameters)
        {
            // Continuations run asynchronously, so an awaiting page resumes on its own thread (the
            // UI thread) rather than inside the web client's handler.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            AdvanchedWebClient.GetJson<T>(account, url, (sender, args) =>
            {
                completion.TrySetResult(args.Object is T ? (T)args.Object : default(T));
            }, (sender, args) =>
            {
                var error = args.Object as JsonError;
                Console.WriteLine("[ERROR] " + url + ": " + error?.Message);
                completion.TrySetResult(default(T));
            }, method, parameters);

            return completion.Task;
        }
    }
}
