using System;
using System.Collections.Generic;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
	/// <summary>
	/// Stores exercise results not yet sent and posts them to the web service.
	/// </summary>
	public static class UnsynchronisedProgramResultManager
	{
		/// <param name="account">An Account object containing the account properties to use for authentication.</param>
		/// <param name="id">The id of the property to retrieve.</param>
		/// <returns>Returns the UnsynchronisedProgramResult object corresponding to the id.</returns>
		public static UnsynchronisedProgramResult Get (Account account, int id)
		{
			return UnsynchronisedProgramResultRepository.Get (account, id);
		}

		/// <param name="account">An Account object containing the account properties to use for authentication.</param>
		/// <returns>Returns all UnsynchronisedProgramResult objects found for the given account.</returns>
		public static IList<UnsynchronisedProgramResult> GetAll (Account account)
		{
			return new List<UnsynchronisedProgramResult> (UnsynchronisedProgramResultRepository.GetAll (account));
		}

		/// <param name="account">An Account object containing the account properties to use for authentication.</param>
		/// <param name="item">The UnsynchronisedProgramResult object to save.</param>
		/// <returns>The number of rows the saved object took up.</returns>
		public static int Save (Account account, UnsynchronisedProgramResult item)
		{
			return UnsynchronisedProgramResultRepository.Save (account, item);
		}

		/// <param name="account">An Account object containing the account properties to use for authentication.</param>
		/// <param name="id">The id of the object to delete.</param>
		/// <returns>The number of rows the deleted object took up.</returns>
		public static int Delete (Account account, int id)
		{

			return UnsynchronisedProgramResultRepository.Delete (account, id);
		}


		/// <summary>
		/// Synchronous by default, unlike the practitioner update; the request times out after
		/// 10000.
		/// </summary>
		public static void PostUnsynchronisedProgramResultToServer(Account account, 
			UnsynchronisedProgramResult exerciseResult, 
			EventHandler success,
			EventHandler error,
			bool synchrone = true)
		{
			var parameters = exerciseResult.GetAsParameters ();
            AdvanchedWebClient.GetJson<int>(account, Webservice.BaseUrlV1 + "/programresult", (sender, args) => 
				{
					// Any integer reply counts as success; a reply that is not an int is treated
					// as an error.
					int? retValue = args.Object as int?;
					if (retValue != null) {
						// The flag is set and the result saved before success runs, so a result
						// that was sent is not reported as unsent again.
						exerciseResult.IsSynchronised = true;
						Save (account, exerciseResult);
						if (success != null) {
							success (sender, new EventArgs ());
						}
					} else {
						if (error != null) {
							error (sender, new EventArgs ());
						}
					}
				}, (sender, args) => 
				{
					if (error != null) {
						error (sender, new EventArgs ());
					}
				}, AdvanchedWebClient.HttpMethod.POST, parameters, synchrone, null, 10000);
		}
	}
}
