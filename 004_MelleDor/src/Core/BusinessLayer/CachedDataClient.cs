using System;
using System.Threading.Tasks;
using MelleDor.BL.Managers;
using MelleDor.Core.Utils.Web;
using MonkeyCache.FileStore;

namespace MelleDor.Core.BusinessLayer
{
    /// <summary>
    /// Reads data of the active account from the server, keeping each reply in the file cache for a
    /// number of minutes, during which it is served from there.
    /// </summary>
    public class CachedDataClient
    {
        /// <param name="url">The address of the data; also its cache key.</param>
        /// <param name="minutes">How long a reply is served from the cache.</param>
        /// <returns>The data, or null when it is not cached and the server gave none.</returns>
        public Task<T> Fetch<T>(string url, int minutes) where T : class
        {
            if (!Barrel.Current.IsExpired(url))
            {
                return Task.FromResult(Barrel.Current.Get<T>(url));
            }

            var result = new TaskCompletionSource<T>();
            AdvanchedWebClient.GetJson<T>(AccountManager.GetActiveAccount(), url,
                (sender, args) =>
                {
                    var data = args.Object as T;
                    if (data != null)
                    {
                        Barrel.Current.Add(url, data, TimeSpan.FromMinutes(minutes));
                    }
                    result.TrySetResult(data);
                },
                (sender, args) => result.TrySetResult(null));
            return result.Task;
        }
    }
}
