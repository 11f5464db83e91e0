/*
 * Brings the device's data for one account up to date with the server on a thread-pool thread,
 * choosing each section of Run by a flag and raising Completed once it ends. The settings,
 * programs and program-results sections send the device's own changes before downloading, and each
 * download replaces the stored rows only when the server answered. Get waits for each answer
 * before Run moves on, so the sections run one after another in the order written. The static
 * lastSync table is shared by every instance, so repeated Sync calls with the same flags are
 * throttled across screens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Json;
using System.Linq;
using System.Threading.Tasks;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using MelleDor.DAL;

namespace MelleDor.Core
{
    /// <summary>The practices near a place, as the server found them.</summary>
    public class PracticesNearbyEventArgs : EventArgs
    {
        /// <summary>How many practices were found.</summary>
        public int Number { get; set; }

        /// <summary>
        /// Never null when raised by GetPracticesNearby: a missing or mistyped answer becomes an
        /// empty list, and Number is then 0.
        /// </summary>
        public List<PracticeWithDistance> Practices { get; set; }
    }

    /// <summary>
    /// Brings the account's data on the device up to date with the server, in the background: what
    /// the flags name is downloaded into the managers, after the device's own changes (settings,
    /// programs and results made here) are sent. Completed always fires, also after a failure.
    /// </summary>
    public class SyncDataManager
    {
        public const SyncFlags SYNC_APPTEXTS = SyncFlags.AppTexts;

        /// <summary>
        /// Last start time per database file, account and exact flag combination; it is static and
        /// guarded by a lock, so every SyncDataManager instance shares it.
        /// </summary>
        static readonly Dictionary<string, DateTime> lastSync = new Dictionary<string, DateTime>();

        readonly Account account;

        /// <summary>
        /// Raised on a thread-pool thread, not on the caller's thread; Cancelled is true only when
        /// a sync was skipped by the interval check.
        /// </summary>
        public event RunWorkerCompletedEventHandler Completed;

        /// <summary>
        /// Raised only from the success callback; no error callback is given, so nothing is raised
        /// when the request fails.
        /// </summary>
        public event EventHandler<PracticesNearbyEventArgs> PracticesNearbyReturned;

        public SyncDataManager(Account account)
        {
            this.account = account;
        }

        /// <summary>Syncs unless the same flags were synced into this device's data for this account less than <paramref name="minInterval"/> ago.</summary>
        public void Sync(SyncFlags flags, TimeSpan minInterval)
        {
            // For example, account 12 syncing AppTexts|Settings (4 + 8) gives the file path
            // followed by ":12:12". SYNC_REQUIRED is a different combination, so it does not
            // throttle Settings alone, or the reverse. A null account uses 0.
            var key = Database.FilePath + ":" + (account?.Id ?? 0) + ":" + (int)flags;
            lock (lastSync)
            {
                // The time is stored before the sync runs, so a second call arriving during a run,
                // or after a failed run, is skipped until minInterval has passed.
                if (lastSync.TryGetValue(key, out var last) && DateTime.Now - last < minInterval)
                {
                    // A skipped sync still raises Completed, with no error and Cancelled true, on
                    // a pool thread, so listeners see the same threading as after a real run.
                    Task.Run(() => Completed?.Invoke(this, new RunWorkerCompletedEventArgs(null, null, true)));
                    return;
                }
                lastSync[key] = DateTime.Now;
            }
            Sync(flags);
        }

        public void Sync(SyncFlags flags)
        {
            // Any exception from Run is caught and handed to Completed as its Error, so one
            // failing request stops the remaining sections but still ends the sync.
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Run(flags);
                }
                catch (Exception e)
                {
                    error = e;
                    Trace.Error(e);
                }
                Completed?.Invoke(this, new RunWorkerCompletedEventArgs(null, error, false));
            });
        }

        void Run(SyncFlags flags)
        {
            var v1 = Webservice.BaseUrlV1;
            if (flags.HasFlag(SyncFlags.AppTexts))
            {
                // App texts do not depend on the account and run even without one; a failed
                // request saves an empty list.
                AppTextManager.SaveAll(Get<List<AppText>>(v1 + "/apptexts") ?? new List<AppText>());
            }
            if (account == null)
            {
                return;
            }
            if (flags.HasFlag(SyncFlags.FirstAppointmentAndInformation))
            {
                var practice = Get<Practice>(v1 + "/practice");
                if (practice != null)
                {
                    PracticeManager.Save(practice);
                }
            }
            if (flags.HasFlag(SyncFlags.Settings))
            {
                var settings = SettingsManager.Get(account);
                // The server's PUT answer must be true before IsDirty is cleared; otherwise the
                // change stays marked and is sent again on the next Settings sync.
                if (settings != null && settings.IsDirty && Get<bool>(v1 + "/settings", AdvanchedWebClient.HttpMethod.PUT, settings.GetAsParameters()))
                {
                    settings.IsDirty = false;
                    SettingsManager.Save(account, settings);
                }
            }
            if (flags.HasFlag(SyncFlags.Settings) || flags.HasFlag(SyncFlags.GetSettingsFromServer))
            {
                var settings = SettingsManager.Get(account);
                // The download is skipped while settings are still dirty, so a failed upload does
                // not let the server's copy overwrite the unsent local change.
                if (settings == null || !settings.IsDirty)
                {
                    Replace(Get<SettingsContainer>(v1 + "/settings"), o => SettingsManager.Save(account, o));
                }
            }
            // All three flags fetch the same full list of appointments.
            if (flags.HasFlag(SyncFlags.Appointments) || flags.HasFlag(SyncFlags.SingleAppointment) || flags.HasFlag(SyncFlags.FirstAppointmentAndInformation))
            {
                ReplaceAll(Get<List<Appointment3>>(v1 + "/appointments"));
            }
            if (flags.HasFlag(SyncFlags.NewsItems))
            {
                ReplaceAll(Get<List<NewsItem3>>(v1 + "/news"));
            }
            if (flags.HasFlag(SyncFlags.Clients))
            {
                ReplaceAll(Get<List<Client>>(v1 + "/clients"));
            }
            if (flags.HasFlag(SyncFlags.Employees))
            {
                ReplaceAll(Get<List<Practitioner>>(v1 + "/practitioners"));
            }
            if (flags.HasFlag(SyncFlags.GetPractitionerForAccount))
            {
                Replace(Get<Practitioner>(v1 + "/practitioner/" + account.Id), o => PractitionerManager.Save(account, o));
            }
            if (flags.HasFlag(SyncFlags.Programs))
            {
                foreach (var program in UnsynchronisedProgramManager.GetAll(account))
                {
                    // The callbacks are null, so the outcome of each upload is not checked here.
                    UnsynchronisedProgramManager.PostUnsynchronisedProgramToServer(account, program, null, null);
                }
                var programs = Get<List<Program>>(v1 + "/programs");
                // A failed download leaves the stored programs untouched; otherwise all of the
                // account's programs are deleted and the server's list is saved.
                if (programs != null)
                {
                    ProgramManager.DeleteAll(account, ProgramManager.GetAll(account).ToList());
                    ProgramManager.SaveAll(account, programs);
                }
            }
            if (flags.HasFlag(SyncFlags.ProgramResults))
            {
                // Only results not yet marked as synchronised are posted again.
                foreach (var result in UnsynchronisedProgramResultManager.GetAll(account).Where(o => !o.IsSynchronised))
                {
                    UnsynchronisedProgramResultManager.PostUnsynchronisedProgramResultToServer(account, result, null, null);
                }
                var results = Get<List<Model.ProgramResult>>(v1 + "/programresults");
                if (results != null)
                {
                    ProgramResultManager.DeleteAll(account, ProgramResultManager.GetAll(account).ToList());
                    ProgramResultManager.SaveAll(account, results);
                }
            }
            if (flags.HasFlag(SyncFlags.Exercises))
            {
                var programs = Get<List<EExerciseProgram>>(v1 + "/e-exercise-programs");
                if (programs != null)
                {
                    EExerciseManager.DeleteAll(account, EExerciseManager.GetAll(account).ToList());
                    EExerciseManager.SaveAll(account, programs);
                }
            }
        }

        /// <summary>Asks the server for the practices within <paramref name="radius"/> metres of a place.</summary>
        public void GetPracticesNearby(double latitude, double longitude, int radius)
        {
            // No synchrone argument is given here, and the answer arrives through
            // PracticesNearbyReturned rather than as a return value.
            AdvanchedWebClient.GetJson<List<PracticeWithDistance>>(account, Webservice.BaseUrlV1 + "/practices/nearby",
                (sender, args) =>
                {
                    var practices = args.Object as List<PracticeWithDistance> ?? new List<PracticeWithDistance>();
                    PracticesNearbyReturned?.Invoke(this, new PracticesNearbyEventArgs { Number = practices.Count, Practices = practices });
                },
                null, AdvanchedWebClient.HttpMethod.GET,
                new Dictionary<string, object> { { "lat", latitude }, { "lon", longitude }, { "radius", radius } });
        }

        /// <summary>
        /// Removes the account's data from the device (appointments, news, programs, results, clients,
        /// practitioners, settings, refresh times) and, with <paramref name="includeCache"/>, the file cache.
        /// </summary>
        public static void ClearOfflineData(Account account, bool includeCache)
        {
            // Each kind of row is deleted only for this account. Practitioners are read through
            // PractitionerManager but deleted through the repository.
            AccountScopedRepository<Appointment3>.DeleteAll(account, AccountScopedRepository<Appointment3>.GetAll(account).ToList());
            NewsItemManager.DeleteAll(account, NewsItemManager.GetAll(account).ToList());
            ProgramManager.DeleteAll(account, ProgramManager.GetAll(account).ToList());
            EExerciseManager.DeleteAll(account, EExerciseManager.GetAll(account).ToList());
            ProgramResultManager.DeleteAll(account, ProgramResultManager.GetAll(account).ToList());
            ClientManager.DeleteAll(account, ClientManager.GetAll(account).ToList());
            AccountScopedRepository<Practitioner>.DeleteAll(account, PractitionerManager.GetAll(account).ToList());
            SettingsManager.Delete(account, account.Id);
            LastRefreshManager.DeleteAllForAccount(account);
            if (includeCache)
            {
                // EmptyAll clears the whole file cache, not only this account's entries.
                MonkeyCache.FileStore.Barrel.Current.EmptyAll();
            }
        }

        T Get<T>(string url, AdvanchedWebClient.HttpMethod method = AdvanchedWebClient.HttpMethod.GET, Dictionary<string, object> parameters = null)
        {
            T result = default(T);
            // The trailing true is GetJson's synchrone argument, as AppointmentSyncer passes it.
            // The result is read right after the call, so the success callback must have run by
            // then; an error, or an object of another type, leaves default(T) (null, or false for
            // Get<bool>).
            AdvanchedWebClient.GetJson<T>(account, url, (sender, args) => result = args.Object is T o ? o : default(T), null, method, parameters, true);
            return result;
        }

        static void Replace<T>(T item, Action<T> save) where T : class
        {
            if (item != null)
            {
                save(item);
            }
        }

        /// <summary>Replaces the account's rows by the server's list (when the server gave one).</summary>
        void ReplaceAll<T>(List<T> items) where T : new()
        {
            if (items != null)
            {
                // Deleting before saving drops rows that the server no longer lists, such as a
                // cancelled appointment.
                AccountScopedRepository<T>.DeleteAll(account, AccountScopedRepository<T>.GetAll(account).ToList());
                AccountScopedRepository<T>.SaveAll(account, items);
            }
        }
    }
}
