using System;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.ComponentModel;

using System.Diagnostics.CodeAnalysis;

namespace LorroTiaLocalization
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public class AppResources {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if ((resourceMan == null)) {
					resourceMan = new global::System.Resources.ResourceManager("LorroTiaLocalization.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
				}
				return resourceMan;
			}
		}
	}

	public class LocalizationResourceManager: INotifyPropertyChanged
	{
		
		/// <summary>
		/// This returns the culture currently set in the translation manager.
		/// </summary>
		/// <returns>Culture info that can be used to look up the localized text.</returns>
		public CultureInfo GetCulture()
		{
			// Reads the shared static culture, so every instance sees the same value, which stays
			// null until SetCulture runs.
			return TranslationManager.CurrentCulture;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public LocalizationResourceManager()
		{
		}

		public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();
	}

	/// <summary>
	/// A static class that helps with translation of text.
	/// </summary>
	public static class TranslationManager
	{
		/// <summary>
		/// The culture information which should define which language to use in looking up the text.
		/// </summary>
		internal static CultureInfo CurrentCulture;

		/// <summary>
		/// Gets the culture to use in resx lookups when the translation manager has been asked to translate text.
		/// </summary>
		/// <returns>Culture info.</returns>
		public static CultureInfo GetCulture()
		{
			return CurrentCulture;
		}

		/// <summary>
		/// Sets the culture to use in resx lookups when the translation manager has been asked to translating text.
		/// </summary>
		/// <param name="lang">Language to use for lookups.</param>
		public static void SetCulture(string lang)
		{

			try{
				// Only an unknown culture name falls back to English; a null lang still throws.
				CurrentCulture = new CultureInfo(lang);
			} catch (CultureNotFoundException) {
				CurrentCulture = new CultureInfo("en");
			}
		}

		/// <summary>
		/// This function takes a potential key and looks up the value in the .resx file.
		/// </summary>
		/// <param name="key">Key to use when looking up text.</param>
		/// <returns>Localized string based on the current culture.</returns>
		public static string Translate(string key)
		{
			// Outer spaces are trimmed before the inner ones become underscores: "Add item" and
			// " Add item " look up "Add_item". A null CurrentCulture makes GetString use the
			// current UI culture.
			string localizedString = AppResources.ResourceManager.GetString(key.Trim().Replace(" ", "_"), CurrentCulture);

			//if key not found, return the key instead
			if (localizedString == null)
			{
				// Gives back the key as passed, with its spaces, not the underscored lookup name.
				return key;
			}

			return localizedString;
		}

	}
}
