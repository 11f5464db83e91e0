using System;
using System.Collections.Generic;
using System.Linq;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Local practitioner storage plus the web calls that update the profile on the server.
    /// </summary>
    public static class PractitionerManager
    {
        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the Practitioner object corresponding to the id.</returns>
        public static Practitioner Get(Account account, int id)
        {
            return PractitionerRepository.Get(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns all Practitioner objects found for the given account.</returns>
        public static IList<Practitioner> GetAll(Account account)
        {
            // Ordered by Name, like the client list.
            return PractitionerRepository.GetAll(account).OrderBy(o => o.Name).ToList();
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The Practitioner object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, Practitioner item)
        {
            return PractitionerRepository.Save(account, item);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id)
        {
            return PractitionerRepository.Delete(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="practitioners">A list of Practitioner object which will be saved, if they exist the old one will first be deleted.</param>
        /// <returns>The number of rows saved.</returns>
        public static int SaveAll(Account account, List<Practitioner> practitioners)
        {
            return PractitionerRepository.SaveAll(account, practitioners);
        }

        public static void DeleteAll()
        {
            PractitionerRepository.DeleteAll();
        }

		/// <summary>
		/// success runs only after the server accepts the update and the refreshed practitioner has
		/// been downloaded and saved; a false reply, an error or a failed download calls failed.
		/// </summary>
		public static void PostPractitionerUpdateToServer(Account account, Dictionary<string, object> parameters, byte[] photo, Action success, Action failed, bool synchrone = false)
		{
			Dictionary<string, byte[]> binaryData = new Dictionary<string, byte[]>();
			if (photo != null)
			{
				// The photo goes as binary form data under the field name "picture".
				binaryData.Add("picture", photo);
			}

            AdvanchedWebClient.GetJson<bool>(
				account,
                Webservice.BaseUrlV1 + "/practitioner",
				(sender, args) => 
				{
					// The direct cast throws if the reply object is not a boolean.
					if ((bool)args.Object) {
						// Get the updated version & save it:
						DownloadUpdatedPractitioner (account, success, failed);
					} else {
						if (failed != null) {
							failed ();
						}
					}
				},
				(sender, args) =>
				{
					if (failed != null) {
						failed ();
					}
				},
                AdvanchedWebClient.HttpMethod.POST,
				parameters,
				synchrone,
                binaryData,
                10000);
		}

        /// <summary>
        /// Fetches /practitioner/{account.Id}, so it relies on the account id also being the
        /// practitioner id.
        /// </summary>
        static void DownloadUpdatedPractitioner(Account account, Action success, Action failed)
        {
            AdvanchedWebClient.GetJson<Practitioner>(account,
                Webservice.BaseUrlV1 + "/practitioner/" + account.Id.ToString(),
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) => 
				{
					var updatedPractitioner = args.Object as Practitioner;
					if (updatedPractitioner != null) {
						Save (account, updatedPractitioner);
						if (success != null) {
							success ();
						}
					} else {
						if (failed != null) {
							failed ();
						}
					}
				},
				(object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
				{
					if (failed != null) {
						failed ();
					}
				},
                AdvanchedWebClient.HttpMethod.GET);
        }

		public static void PostPractitionerUpdateToServer(Account account, bool allowEmail, byte[] newPhotoBytes, bool displayInformalName, Action success, Action failed, bool synchrone = false)
        {
			// The booleans are sent as lower-case text ("true" or "false"), and the three default
			// text fields are always sent empty.
			var parameters = new Dictionary<string, object>()
			{
				{
                    "allow_mail", allowEmail.ToString().ToLower()
				},
				{
					"displayinformalname", displayInformalName.ToString().ToLower()
				},
				{
					"default_question1", string.Empty
				},
				{
					"default_question2", string.Empty
				},
				{
					"default_motivation", string.Empty
				},
			};
            PostPractitionerUpdateToServer (account, parameters, newPhotoBytes, success, failed, synchrone);
        }

        public static void DownloadPractitioner(Account account, int practitionerId, Action success, Action error)
        {
			AdvanchedWebClient.GetJson<Practitioner>(account,
                Webservice.BaseUrlV1 + "/practitioner/" + practitionerId.ToString(),
				(sender, args) => 
				{
					var practitioner = args.Object as Practitioner;
					if (practitioner != null) {
						Save (account, practitioner);
						if (success != null) {
							success ();
						}
					} else {
						if (error != null) {
							error ();
						}
					}
				},
				(sender, args) =>
				{
					if (error != null) {
						error ();
					}
				});
        }
    }
}
