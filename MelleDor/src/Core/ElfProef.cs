using System.Linq;

namespace MelleDor.Core
{
    /// <summary>
    /// The eleven-test of a Dutch citizen service number (BSN).
    /// </summary>
    public static class ElfProef
    {
        /// <summary>
        /// Whether the text is a BSN: 9 digits (8 with a leading zero left out) whose weighted sum
        /// 9·d1 + 8·d2 + … + 2·d8 − 1·d9 is a multiple of 11 and not 0.
        /// </summary>
        public static bool IsValid(string bsn)
        {
            bsn = bsn?.Trim();
            if (string.IsNullOrEmpty(bsn) || !bsn.All(char.IsDigit) || bsn.Length < 8 || bsn.Length > 9)
            {
                return false;
            }
            bsn = bsn.PadLeft(9, '0');
            var sum = 0;
            for (var i = 0; i < 8; i++)
            {
                sum += (9 - i) * (bsn[i] - '0');
            }
            sum -= bsn[8] - '0';
            return sum != 0 && sum % 11 == 0;
        }
    }
}
