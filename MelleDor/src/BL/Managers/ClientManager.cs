using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Static facade over ClientRepository; every per-account call passes the account through
    /// unchanged, and only GetAll adds ordering.
    /// </summary>
    public static class ClientManager
    {
        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the Client object corresponding to the id.</returns>
        public static Client Get(Account account, int id)
        {
            return ClientRepository.Get(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns all Client objects found for the given account.</returns>
        public static IList<Client> GetAll(Account account)
        {
            // Sorted by Name in memory after loading, so callers get alphabetical order whatever
            // order the repository returns.
            return new List<Client>(ClientRepository.GetAll(account)).OrderBy(o => o.Name).ToList();
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The Client object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, Client item)
        {
            return ClientRepository.Save(account, item);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id)
        {

            return ClientRepository.Delete(account, id);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="clients">A list of Client object which will be saved, if they exist the old one will first be deleted.</param>
        /// <returns>The number of rows saved.</returns>
        public static int SaveAll(Account account, List<Client> clients)
        {
            // Replacement of existing clients is left to the repository; the count returned is
            // whatever it reports.
            return ClientRepository.SaveAll(account, clients);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="clientsToRemove">A list of Client objects which will be deleted, if they don't exist no error will be given and the 'deletion' will be ignored.</param>
        /// <returns>The number of Client objects deleted.</returns>
        public static int DeleteAll(Account account, List<Client> clientsToRemove)
        {
            return ClientRepository.DeleteAll(account, clientsToRemove);
        }

        /// <summary>
        /// Takes no account, so it clears client records through the repository without any
        /// per-account scoping.
        /// </summary>
        public static void DeleteAll()
        {
            ClientRepository.DeleteAll();
        }
    }
}
