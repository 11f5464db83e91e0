using System;

namespace MelleDor.Core.Interfaces
{
    /// <summary>
    /// A short message of the practice with an optional link.
    /// </summary>
    public interface ITweetItem
    {
        string Title { get; set; }

        string Text { get; set; }

        DateTime Date { get; set; }

        Uri GetUrl();
    }
}
