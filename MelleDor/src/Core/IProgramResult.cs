namespace MelleDor.Core
{
    /// <summary>
    /// An entry of the results overview: a therapy or a home-exercise (HWO) program.
    /// </summary>
    public interface IProgramResult
    {
        int GetId();

        string GetTitle();

        /// <summary>"Therapy" or "HWO".</summary>
        string GetResultType();
    }
}
