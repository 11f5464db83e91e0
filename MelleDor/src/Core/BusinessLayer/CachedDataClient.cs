using System;
using System.Threading.Tasks;
using MelleDor.BL.Managers;
using MelleDor.Core.Utils.Web;
using MonkeyCache.FileStore;

namespace MelleDor.Core.BusinessLayer
{
    /// <summary>
    /// Reads data of the active account from the server, keeping each reply in the file cache (under the
    /// account and the address) for a number of minutes, during which it is served from there.
    /// </summary>
    public class CachedDataClient
    {
        /// <param name="url">The address of the data; with the account's id, its cache key.</param>
        /// <param name="minutes">How long a reply is served from the cache.</param>
        /// <returns>The data, or null when it is not cached and the server gave none.</returns>
        public Task<T> Fetch<T>(string url, int minutes) where T : class
        {
            var account = AccountManager.GetActiveAccount();
            var key = account?.Id + ":" + url;
            if (!Barrel.Current.IsExpired(key))
            {
                return Task.FromResult(Barrel.Current.Get<T>(key));
            }

            var result = new TaskCompletionSource<T>();
            AdvanchedWebClient.GetJson<T>(account, url,
                (sender, args) =>
                {
                    var data = args.Object as T;
                    if (data != null)
                    {
                        Barrel.Current.Add(key, data, TimeSpan.FromMinutes(minutes));
                    }
                    result.TrySetResult(data);
                },
                (sender, args) => result.TrySetResult(null));
            return result.Task;
        }
    }
}
