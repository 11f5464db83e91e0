using MelleDor.BL.Managers;
using MelleDor.Core.Model;

namespace MelleDor.Core
{
    public static class TermsManager
    {
        /// <summary>
        /// Whether the server has terms newer than the ones the account accepted; if so, their text and date.
        /// </summary>
        public static bool TermsChanged(Account account, out string termsText, out int termsTimestamp)
        {
            var terms = AppTextManager.Get("terms");
            termsText = terms?.Text;
            termsTimestamp = terms?.Timestamp ?? 0;
            return terms != null && terms.Timestamp > account.TermsAcceptedTimestamp;
        }
    }
}
