using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// The texts of the app that come from the server ("about", "terms").
    /// </summary>
    public static class AppTextManager
    {
        /// <param name="code">The text's identifier.</param>
        /// <returns>Returns the newest text with that code, or null.</returns>
        public static AppText Get(string code)
        {
            return AppTextRepository.GetAll().Where(o => o.Code == code).OrderByDescending(o => o.Timestamp).FirstOrDefault();
        }

        /// <param name="texts">The server's texts, which replace the stored ones.</param>
        public static void SaveAll(List<AppText> texts)
        {
            AppTextRepository.DeleteAll();
            AppTextRepository.SaveAll(texts);
        }
    }
}
