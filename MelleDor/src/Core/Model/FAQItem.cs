using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// One question of the FAQ lists: read from JSON as "Id", "Label", "Title" and "HtmlContent".
    /// Label is a fixed name that screens use to open an item directly (e.g. "videobellen").
    /// </summary>
    public class FAQItem
    {
        HtmlWebViewSource htmlContent;
        string html;

        public string Id { get; set; }

        public string Label { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The answer as HTML, as the server sends it under "HtmlContent".
        /// </summary>
        [JsonProperty("HtmlContent")]
        public string Html
        {
            get => html;
            set
            {
                html = value;
                htmlContent = null;
            }
        }

        /// <summary>
        /// The answer as a web view source, so a WebView bound to it shows the HTML itself
        /// instead of treating the text as an address.
        /// </summary>
        [JsonIgnore]
        public HtmlWebViewSource HtmlContent
        {
            get
            {
                if (htmlContent == null)
                {
                    htmlContent = new HtmlWebViewSource { Html = html ?? string.Empty };
                }
                return htmlContent;
            }
        }
    }
}
