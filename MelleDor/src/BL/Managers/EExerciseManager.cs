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
    /// Manages e-exercise programs.
    /// </summary>
    public static class EExerciseManager
    {
        /// <summary>
        /// Separate lock and cache from ProgramManager; the two never block each other.
        /// </summary>
        private static readonly object locker = new Object();

        private static readonly Dictionary<int, List<EExerciseProgram>> cache = new Dictionary<int, List<EExerciseProgram>>();

        public delegate void EventHandler(object sender, EventArgs args);

        public static EExerciseProgram Get(Core.Model.Account account, int id)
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

            return EExerciseRepository.Get(account, id);
        }

        /// <summary>
        /// Loads all e-exercise program models
        /// </summary>
        /// <returns>Loaded e-exercise program models.</returns>
        public static IList<EExerciseProgram> GetAll(Core.Model.Account account)
        {
            lock (locker)
            {
                // Cache rules are the same as in ProgramManager: practitioner accounts bypass it,
                // and an empty list counts as a miss.
                if (!account.IsPractitioner && cache.ContainsKey(account.Id) && cache[account.Id].Count > 0)
                {
                    return cache[account.Id];
                }

                var response = new List<EExerciseProgram>(EExerciseRepository.GetAll(account));

                if (!account.IsPractitioner)
                {
                    cache[account.Id] = response;
                }

                return response;
            }
        }

        /// <summary>
        /// Load most recently synchronised active e-exercise models.
        /// </summary>
        /// <returns>
        /// List of recent e-exercise program models or empty list if none.
        /// </returns>
        static public List<EExerciseProgram> GetRecent(Core.Model.Account account)
        {
            // Orders by StartDate, latest first, rather than by Id as programs do.
            var exercises = GetAll(account).OrderByDescending(o => o.StartDate).ToList();
            var responses = new List<EExerciseProgram>(exercises.Count);

            //  Check if array is empty,
            if (exercises.Count() == 0)
            {
                return responses;
            }

            if (exercises.Count() == 1)
            {
                responses = exercises;
            }
            else
            {
                responses = exercises;
            }

            return responses;
        }

        /// <summary>
        /// Load a list of all e-exercise programs ordered for client view
        /// </summary>
        /// <returns>
        /// List of active e-exercise program models or empty list if none.
        /// </returns>
        [Android.Runtime.PreserveAttribute]
        public static List<EExerciseProgram> GetUpcoming(Core.Model.Account account)
        {
            var exercises = GetAll(account).ToList();
            var responses = new List<EExerciseProgram>(exercises.Count);
            // Maps each sort order to its program. A program can have several sort orders, so it
            // can appear more than once in the result.
            var dictionary = new Dictionary<double, EExerciseProgram>();

            //  Check if array is empty,
            if (!exercises.Any())
            {
                return responses;
            }

            // A single program skips the sort and is returned as it is.
            if (exercises.Count() == 1)
            {
                responses = exercises;
            }
            else
            {
                // Get all sorting orders for the exercise.
                responses = exercises;

                //loop through e-exercise
                foreach (var exercise in exercises)
                {
                    foreach (var sortorder in exercise.GetSortOrders())
                    {
                        var key = sortorder;

                        // Colliding sort orders are nudged up by 0.0001 until unique, e.g. two
                        // programs at 2.0 become 2.0 and 2.0001, keeping the first one seen ahead.
                        while (dictionary.ContainsKey(key))
                        {
                            key += 0.0001;
                        }

                        if (!dictionary.ContainsKey(key))
                        {
                            dictionary.Add(key, exercise);
                        }
                    }
                }

                // If no program reported any sort order, the unsorted GetAll order is returned.
                if (dictionary.Count > 0)
                {
                    responses.Clear();
                    var keys = dictionary.Keys.ToList();
                    keys.Sort();

                    foreach (var key in keys)
                    {
                        responses.Add(dictionary[key]);
                    }

                    return responses;
                }
            }

            return responses;
        }

        /// <summary>
        /// Keeps only programs whose status is active, baseline or setup, in upcoming order. The
        /// comparison is case-sensitive.
        /// </summary>
        public static List<EExerciseProgram> GetUpcomingActive(Core.Model.Account account)
        {
            var exercises = GetUpcoming(account);

            // GetUpcoming never returns null in the code shown, so this branch is not reached.
            if (exercises == null)
            {
                return null;
            }

            return exercises.Where(o => o.Status == "active" || o.Status == "baseline" || o.Status == "setup").ToList();
        }

        /// <summary>
        /// Save e-exercise program model.
        /// </summary>
        /// <param name="item">E-exercise program model.</param>
        public static int Save(Core.Model.Account account, EExerciseProgram item)
        {
            var response = EExerciseRepository.Save(account, item);
            InvalidateCache(account);
            return response;
        }

        /// <summary>
        /// Delete e-exercise model with specified identifier.
        /// </summary>
        /// <param name="id">E-exercise model identifier.</param>
        public static int Delete(Core.Model.Account account, int id, bool invalidateCache = true)
        {
            var program = Get(account, id);
            var response = 0;

            if (program != null)
            {
                response = EExerciseRepository.Delete(account, id);
            }

            if (invalidateCache)
            {
                InvalidateCache(account);
            }

            return response;
        }

        /// <summary>
        /// Download e-exercise program from server and save it.
        /// </summary>
        /// <param name="success">An action that is called on success.</param>
        /// <param name="error">An action that is called on failure.</param>
        public static void Download(Core.Model.Account account, int iid, Action success, Action error)
        {
            var method = AdvanchedWebClient.HttpMethod.GET;
            string url = Webservice.BaseUrlV1 + "/e-exercise-program/" + iid.ToString();

            AdvanchedWebClient.GetJson<EExerciseProgram>(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    var model = args.Object as EExerciseProgram;

                    // save to database
                    EExerciseManager.Save(account, model);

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

        public static void RemoveFromServer(Core.Model.Account account, EExerciseProgram program, EventHandler Success, EventHandler Error)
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
            string url = Webservice.BaseUrlV1 + "/e-exercise-program";
            var parameters = new Dictionary<string, object>
            {
                { "id", program.Id }
            };

            // The local row is deleted only in the success callback, after the server accepts the
            // DELETE.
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
        /// Save all e-exercise program models to the database.
        /// </summary>
        /// <param name="programs">E-exercise program models to save.</param>
        /// <returns>Number of models saved or zero if none.</returns>
        public static int SaveAll(Core.Model.Account account, List<EExerciseProgram> programs)
        {
            var response = EExerciseRepository.SaveAll(account, programs);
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
        /// Delete all e-exercise program models from the database for all accounts.
        /// </summary>
        /// <remarks>This method will also invalidate the cache.</remarks>
        public static void DeleteAll()
        {
            lock (locker)
            {
                EExerciseRepository.DeleteAll();
                cache.Clear();
            }
        }

        /// <summary>
        /// Delete all e-exercise program models from the database that are for a specific account.
        /// </summary>
        /// <param name="programsToRemove">Program models to delete.</param>
        /// <param name="account">Account model.</param>
        /// <returns>Number of models deleted or zero if none.</returns>
        public static int DeleteAll(Account account, List<EExerciseProgram> programsToRemove, bool invalidateCache = true)
        {
            var response = EExerciseRepository.DeleteAll(account, programsToRemove);

            if (invalidateCache)
            {
                InvalidateCache(account);
            }

            return response;
        }

        public static void UpdateOnServer(Core.Model.Account account, EExerciseProgram program, Action success, Action error)
        {
            var parameters = program.GetAsParameters();

            string url = Webservice.BaseUrlV1 + "/e-exercise-program/" + program.Id.ToString();

            AdvanchedWebClient.GetJson<bool>(account, url,
                (object sender, AdvanchedWebClient.WebResponseEventArgs args) =>
                {
                    // A non-bool response body throws on this cast.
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
