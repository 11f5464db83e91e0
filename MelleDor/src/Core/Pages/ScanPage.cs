using LorroTiaLocalization;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// Document scanning for a practitioner.
    /// </summary>
    public class ScanPage : ScanPageBase
    {
        public ScanPage()
            : base(TranslationManager.Translate("Scan explanation"))
        {
        }
    }
}
