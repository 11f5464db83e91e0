using LorroTiaLocalization;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// Document scanning for a patient: either documents for the intake (fromIntake) or any
    /// document for the practice.
    /// </summary>
    public class ScanPageClient : ScanPageBase
    {
        public ScanPageClient(bool fromIntake)
            : base(TranslationManager.Translate(fromIntake ? "Scan explanation intake" : "Scan explanation client"))
        {
            FromIntake = fromIntake;
        }

        public bool FromIntake { get; private set; }
    }
}
