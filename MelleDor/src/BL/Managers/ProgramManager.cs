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
    /// Static per-account cache of programs; every read and write of the dictionary goes through
    /// locker so callers on different threads see one consistent map.
    /// </summary>
    public static class ProgramManager
    {
        private static readonly object locker = new Object();

        /// <summary>
        /// Keyed by account Id; practitioner accounts are never stored here, so their reads always
        /// go to the repository.
        /// </summary>
        private static readonly Dictionary<int, List<Core.Model.Program>> cache = new Dictionary<int, List<Core.Model.Program>>();

        public delegate void EventHandler(object sender, EventArgs args);

        /// <summary>
        /// Looks in the cached list first and falls back to the repository when the account has no
        /// cached list, the list is empty, or the id is not in it.
        /// </summary>
        public static Core.Model.Program Get(Core.Model.Account account, int id)
        {
            lock (locker)
            {
                if (cache.ContainsKey(account.Id) && cache[account.Id].Count > 0)
                {
                    var item = cache[account.Id].Where(o => o.Id == id).FirstOrDefault();

                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            // Runs outside the lock, so a database read does not block other cache users.
            return ProgramRepository.Get(account, id);
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, for client accounts; callers that modify it
        /// change the cache until the next InvalidateCache.
        /// </summary>
        public static IList<Core.Model.Program> GetAll(Core.Model.Account account)
        {
            lock (locker)
            {
                // An empty cached list counts as a miss, so an account with no programs reloads
                // from the repository on every call.
                if (!account.IsPractitioner && cache.ContainsKey(account.Id) && cache[account.Id].Count > 0)
                {
                    return cache[account.Id];
                }

                var response = new List<Core.Model.Program>(ProgramRepository.GetAll(account));

                // Practitioner results are returned uncached, so each call reflects the current
                // database.
                if (!account.IsPractitioner)
                {
                    cache[account.Id] = response;
                }

                return response;
            }
        }

        /// <summary>
        /// Get a list of most active programs that is in the given week.
        /// </summary>
        /// <param name="week">Week to pass to Program.InWeek() </param>
        /// <returns>Active Programs</returns>
        /// <seealso cref="Program.InWeek(int)"/>
        public static List<Core.Model.Program> GetActive(Core.Model.Account account, int week)
        {
            // A week of -1 means no week filter: all programs, newest Id first.
            if (week == -1)
            {
                return GetRecent(account);
            }

            // Newest first by Id, e.g. programs 3, 9 and 5 in the week come back as 9, 5, 3.
            var responses = GetAll(account).Where(p => { return p.InWeek(week); }).ToList().OrderByDescending(o => o.Id).ToList();

            if (responses.Any() == false)
            {
                // An empty result yields a new empty list, never null.
                return new List<Core.Model.Program>(responses.Count);
            }

            return responses;
        }

        /// <summary>
        /// Load most recently synchronised programs.
        /// </summary>
        /// <returns>
        /// List of recent program models or empty list if none.
        /// </returns>
        public static List<Core.Model.Program> GetRecent(Core.Model.Account account)
        {
            // Orders by Id descending; with ids 2, 7, 4 the result is 7, 4, 2.
            var programs = GetAll(account).ToList().OrderByDescending(o => o.Id).ToList();
            var responses = new List<Core.Model.Program>(programs.Count);

            //  Check if array is empty,
            if (!programs.Any())
            {
                return responses;
            }

            if (programs.Count() == 1)
            {
                responses = programs;
            }
            else
            {
                responses = programs;
            }

            return responses;
        }

        /// <summary>
        /// Save program model.
        /// </summary>
        /// <param name="item">Program model.</param>
        public static int Save(Core.Model.Account account, Core.Model.Program item)
        {
            // The cache is dropped after the write so the next GetAll reloads the saved row.
            var response = ProgramRepository.Save(account, item);
            InvalidateCache(account);
            return response;
        }

        /// <summary>
        /// Delete program model with specified identifier.
        /// </summary>
        /// <param name="id">Program model identifier.</param>
        public static int Delete(Core.Model.Account account, int id, bool invalidateCache = true)
        {
            // Get may answer from the cache; the repository delete runs only when the program is
            // found there or in the database.
            var program = Get(account, id);
            var response = 0;

            if (program != null)
            {
                response = ProgramRepository.Delete(account, id);
            }

            // Callers deleting many programs in a row can pass false and invalidate once at the
            // end.
            if (invalidateCache)
            {
                InvalidateCache(account);
            }

            return response;
        }

        /// <summary>
        /// Download program from server and save it.
        /// </summary>
        /// <param name="success">An action that is called on success.</param>
        /// <param name="error">An action that is called on failure.</param>
        public static void Download(Core.Model.Account account, int iid, Action success, Action error)
        {
            var method = AdvanchedWebClient.HttpMethod.GET;
            string url = Webservice.BaseUrlV1 + "/program/" + iid.ToString();

            // The success callback also fires for a body that did not map to a Program; model is
            // then null and error is reported.
            AdvanchedWebClient.GetJson<Core.Model.Program>(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    var model = args.Object as Core.Model.Program;

                    // save to database
                    ProgramManager.Save(account, model);

                    if (model != null)
                    {
                        success?.Invoke();
                    }
                    else
                    {
                        error?.Invoke();
                    }
                },
                (object a, AdvanchedWebClient.WebResponseEventArgs b) => { error?.Invoke(); },
                method,
                null,
                true);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null account or program before any request is sent.
        /// </summary>
        public static void RemoveFromServer(Core.Model.Account account, Core.Model.Program program, EventHandler Success, EventHandler Error) 
        {
            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }

            if (program == null)
            {
                throw new ArgumentNullException(nameof(program));
            }

            var method = AdvanchedWebClient.HttpMethod.DELETE;
            string url = Webservice.BaseUrlV1 + "/program";
            var parameters = new Dictionary<string, object>
            {
                { "id", program.Id }
            };

            // The local copy is deleted only after the server confirms, so a failed request leaves
            // it in place.
            AdvanchedWebClient.GetJson<int>(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    Delete(account, program.Id);
                    Success?.Invoke(sender, new EventArgs());
                },
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    Error?.Invoke(sender, new EventArgs());
                },
                method,
                parameters,
                false);
        }

        /// <summary>
        /// Save all program models to the database.
        /// </summary>
        /// <param name="programs">Program models to save.</param>
        /// <returns>Number of models saved or zero if none.</returns>
        public static int SaveAll(Core.Model.Account account, List<Core.Model.Program> programs)
        {
            // One cache invalidation covers the whole batch.
            var response = ProgramRepository.SaveAll(account, programs);
            InvalidateCache(account);
            return response;
        }

        /// <summary>
        /// Forces reload of data from database before being requested.
        /// </summary>
        public static void InvalidateCache(Core.Model.Account account)
        {
            lock (locker)
            {
                cache.Remove(account.Id);
            }
        }

        /// <summary>
        /// Delete all program models from the database for all accounts.
        /// </summary>
        /// <remarks>This method will also invalidate the cache.</remarks>
        public static void DeleteAll()
        {
            // The database wipe and the cache clear happen under one lock, so no reader can refill
            // the cache from rows that are about to be removed.
            lock (locker)
            {
                ProgramRepository.DeleteAll();
                cache.Clear();
            }
        }

        /// <summary>
        /// Delete all program models from the database that are for a specific account.
        /// </summary>
        /// <param name="programsToRemove">Program models to delete.</param>
        /// <param name="account">Account model.</param>
        /// <returns>Number of models deleted or zero if none.</returns>
        public static int DeleteAll(Core.Model.Account account, List<Core.Model.Program> programsToRemove, bool invalidateCache = true)
        {
            // When invalidateCache is false the caller must call InvalidateCache itself, or GetAll
            // keeps returning the deleted programs.
            var response = ProgramRepository.DeleteAll(account, programsToRemove);

            if (invalidateCache)
            {
                InvalidateCache(account);
            }

            return response;
        }

        public static void UpdateOnServer(Core.Model.Account account, Core.Model.Program program, Action success, Action error)
        {
            var parameters = program.GetAsParameters();

            string url = Webservice.BaseUrlV1 + "/program/" + program.Id.ToString();

            // The server answers with a bool; only true counts as success, and false is reported
            // through error.
            AdvanchedWebClient.GetJson<bool>(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    // Unboxes directly, so a body that is not a bool throws here instead of
                    // reaching error.
                    if ((bool)args.Object == true)
                    {
                        success?.Invoke();
                    }
                    else
                    {
                        error?.Invoke();
                    }
                },
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {

                    // Logs the underlying exception when the failure carries a JsonError; error is
                    // invoked either way.
                    if (args.Object is JsonError jsonError)
                    {
                        Console.WriteLine(jsonError.Exception);
                    }

                    error?.Invoke();
                },
                AdvanchedWebClient.HttpMethod.PUT,
                parameters,
                false);
        }
    }
}
