/*
 * The constructor fills the object from the JSON text and then lets the environment variable
 * replace the server address, so every later read sees the final ServerUrl. Urls and colours are
 * not kept in resolved form. Each read of a url property joins a server-relative path to
 * ServerUrl, and each colour getter looks its name up in Colors and parses the hex text. A colour
 * name missing from Colors makes its getter throw KeyNotFoundException rather than return a
 * default.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelleDor.Core
{
    /// <summary>
    /// The app's configuration, read from its config asset (AppConfig-store.json): names, server, urls,
    /// colours (as "#RRGGBB") and flags. MELLEDOR_SERVER_URL, when set, replaces the server address.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// The shared instance; for example, login sends Current.AppID. This class never assigns
        /// it, so it stays null until it is assigned.
        /// </summary>
        public static AppConfig Current { get; set; }

        public AppConfig(string json)
        {
            // Values absent from the JSON keep their defaults, so Colors stays an empty dictionary
            // when the text has no Colors object. The private url fields are filled here too,
            // through their JsonProperty names.
            JsonConvert.PopulateObject(json, this);
            // This runs after PopulateObject so the environment wins. When the variable is unset,
            // GetEnvironmentVariable gives null and the JSON value stays.
            ServerUrl = Environment.GetEnvironmentVariable("MELLEDOR_SERVER_URL") ?? ServerUrl;
        }

        public string AppID { get; set; }
        public string AppTitle { get; set; }
        public bool ShowAppTitle { get; set; }
        public string ServerUrl { get; set; }
        public string BaseUrlV1 { get; set; }
        public string BaseUrlV1LaravelApp { get; set; }
        public string GoogleAnalyticsTrackerID { get; set; }
        public bool ExpirimentalMode { get; set; }
        public bool MelteNia { get; set; }
        public bool Join2Move { get; set; }

        /// <summary>Set when the app runs in the store's pre-launch test.</summary>
        [JsonIgnore]
        public bool RunningInPreLaunchTest { get; set; }

        /// <summary>The colours by name (e.g. "HeaderBg"), as "#RRGGBB".</summary>
        public Dictionary<string, string> Colors { get; set; } = new Dictionary<string, string>();

        /// <summary>The colour names used in drawable names (e.g. ic_afspraken_white).</summary>
        public string Brand2ColorName { get; set; }
        public string ListIconFgColorName { get; set; }

        /// <summary>
        /// The JSON url values land in these private fields. The public properties of the same
        /// names are JsonIgnore, so the two do not compete for one JSON name, and callers only ever
        /// see the resolved form.
        /// </summary>
        [JsonProperty("FAQPublicUrl")]
        string faqPublicUrl;
        [JsonProperty("FAQPrivateUrl")]
        string faqPrivateUrl;
        [JsonProperty("HWOUrl")]
        string hwoUrl;
        [JsonProperty("EExerciseUrl")]
        string eexerciseUrl;

        /// <summary>The urls; a path that starts with "/" is on the app's server.</summary>
        [JsonIgnore]
        public string FAQPublicUrl => OnServer(faqPublicUrl);
        [JsonIgnore]
        public string FAQPrivateUrl => OnServer(faqPrivateUrl);
        [JsonIgnore]
        public string HWOUrl => OnServer(hwoUrl);
        [JsonIgnore]
        public string EExerciseUrl => OnServer(eexerciseUrl);

        string OnServer(string url) => url != null && url.StartsWith("/") ? ServerUrl + url : url;

        public bool GetMelteNia() => MelteNia;
        public bool GetJoin2Move() => Join2Move;
        public string GetBrand2ColorName() => Brand2ColorName;
        public string GetListIconFgColorName() => ListIconFgColorName;

        public Xamarin.Forms.Color HeaderBgColor => Forms("HeaderBg");
        public Xamarin.Forms.Color AccentColor => Forms("Accent");
        public Xamarin.Forms.Color ListDetailFgColor => Forms("ListDetailFg");
        public Xamarin.Forms.Color ContrastFgColor => Forms("ContrastFg");
        public Xamarin.Forms.Color ButtonFgColor => Forms("ButtonFg");
        public Xamarin.Forms.Color ButtonBgColor => Forms("ButtonBg");

        /// <summary>
        /// These give the stored text as is, without parsing, for callers that need the hex string
        /// itself.
        /// </summary>
        public string GetHeaderBgColorHex() => Colors["HeaderBg"];
        public string GetContentBgColorHex() => Colors["ContentBg"];
        public string GetQuestion1ColorHex() => Colors["Question1"];
        public string GetQuestion2ColorHex() => Colors["Question2"];

        public Android.Graphics.Color GetAccentColorRGB() => Rgb("Accent");
        public Android.Graphics.Color GetBlackColorRGB() => Rgb("Black");
        public Android.Graphics.Color GetBrandColor1RGB() => Rgb("Brand1");
        public Android.Graphics.Color GetBrandColor2RGB() => Rgb("Brand2");
        public Android.Graphics.Color GetButtonBgColorRGB() => Rgb("ButtonBg");
        public Android.Graphics.Color GetButtonFgColorRGB() => Rgb("ButtonFg");
        public Android.Graphics.Color GetContentBgColorRGB() => Rgb("ContentBg");
        public Android.Graphics.Color GetContentFgColorRGB() => Rgb("ContentFg");
        public Android.Graphics.Color GetContrastFgColorRGB() => Rgb("ContrastFg");
        public Android.Graphics.Color GetHeaderBgColorRGB() => Rgb("HeaderBg");
        public Android.Graphics.Color GetHeaderFgColorRGB() => Rgb("HeaderFg");
        public Android.Graphics.Color GetListBgColorRGB() => Rgb("ListBg");
        public Android.Graphics.Color GetListIconBgColorRGB() => Rgb("ListIconBg");
        public Android.Graphics.Color GetListIconFgColorRGB() => Rgb("ListIconFg");
        public Android.Graphics.Color GetMenuBgColorRGB() => Rgb("MenuBg");
        public Android.Graphics.Color GetPincodeBgColorRGB() => Rgb("PincodeBg");
        public Android.Graphics.Color GetPincodeFgColorRGB() => Rgb("PincodeFg");
        public Android.Graphics.Color GetWhiteColorRGB() => Rgb("White");

        /// <summary>
        /// Parsed on every call. Android's ParseColor reads forms such as "#RRGGBB" and throws for
        /// text it cannot read.
        /// </summary>
        Android.Graphics.Color Rgb(string name) => Android.Graphics.Color.ParseColor(Colors[name]);

        Xamarin.Forms.Color Forms(string name) => Xamarin.Forms.Color.FromHex(Colors[name]);
    }
}
