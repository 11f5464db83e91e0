using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Thin facade over NewsItemRepository using the NewsItem3 model type.
    /// </summary>
    public static class NewsItemManager
    {
        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the NewsItem object corresponding to the id.</returns>
        public static NewsItem3 Get(Account account, int id)
        {
            return NewsItemRepository.Get(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns all NewsItem objects found for the given account.</returns>
        public static IList<NewsItem3> GetAll(Account account)
        {
            // Newest first: sorted by Date in descending order.
            return new List<NewsItem3>(NewsItemRepository.GetAll(account).OrderByDescending(o => o.Date));
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The NewsItem object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, NewsItem3 item)
        {
            return NewsItemRepository.Save(account, item);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id)
        {
            return NewsItemRepository.Delete(account, id);
        }

        /// <summary>
        /// Removes only the listed items for the given account.
        /// </summary>
        public static int DeleteAll(Account account, List<NewsItem3> newsItemsToRemove)
        {
            return NewsItemRepository.DeleteAll(account, newsItemsToRemove);
        }

        /// <summary>
        /// Takes no account and clears news items through the repository without account scoping.
        /// </summary>
        public static void DeleteAll()
        {
            NewsItemRepository.DeleteAll();
        }

	    /// <summary>
	    /// Saves the given list for the account; the repository decides how existing items are
	    /// treated.
	    /// </summary>
	    public static int SaveAll(Account account, List<NewsItem3> news)
	    {
		    return NewsItemRepository.SaveAll(account, news);
	    }
    }
}
