using System.Threading.Tasks;

namespace MelleDor.Core.Interfaces
{
    /// <summary>
    /// The document scanner as the scan pages use it; the hosting screen (DocumentScan) implements it
    /// over the scanner SDK.
    /// </summary>
    public interface IScanFlow
    {
        /// <summary>
        /// Prepares the scanner with the licence key. A refused key or a failed set-up gives a
        /// faulted task.
        /// </summary>
        Task Init(string licenseKey);

        /// <summary>
        /// Opens the scanner and completes with the address of the scanned document once the scan
        /// ends, or faults with the scanner's error.
        /// </summary>
        Task<string> StartScanning();
    }
}
