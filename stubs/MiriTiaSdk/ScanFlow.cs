// Stand-in of the MiriTia SDK's Java side: the scan flow (com.miritia.scanflow), whose licence check refuses every key.
using System;
using System.Collections.Generic;
using Java.Interop;

namespace MiriTia.Sdk
{
	/// <summary>
	/// ScanFlow.init checks the licence key for the app and refuses it (no key is valid for the stand-in), so the flow stays
	/// uninitialised and every scan request is refused too. ScanConfiguration and its OCR configuration hold what is set.
	/// </summary>
	public static class ScanFlow
	{
		const string Package = "com/miritia/scanflow/";

		/// <summary>Licence checks made, and refused, so far.</summary>
		public static int RefusedLicences { get; private set; }

		/// <summary>Whether init accepted a licence; it never does.</summary>
		public static bool Initialised { get; private set; }

		internal static void Register()
		{
			JavaVM.Define(new JavaClass(Package + "ScanFlow")
				.StaticMethod("init.(Landroid/app/Activity;Ljava/lang/String;)V", args => Init((string)args[1]))
				.StaticMethod("scanWithConfiguration.(Landroid/app/Activity;L" + Package + "ScanConfiguration;)V", args => RequireLicence()));

			JavaVM.Define(new JavaClass(Package + "ScanConfiguration")
				.Constructor("()V", args => new Settings())
				.Method("getScanSource.()L" + Package + "ScanConfiguration$Source;", (self, args) => ((Settings)self).Get("source"))
				.Method("setScanSource.(L" + Package + "ScanConfiguration$Source;)V", (self, args) => ((Settings)self).Set("source", args[0]))
				.Method("getScanOcrConfiguration.()L" + Package + "ScanConfiguration$OcrConfiguration;", (self, args) => ((Settings)self).Get("ocr"))
				.Method("setScanOcrConfiguration.(L" + Package + "ScanConfiguration$OcrConfiguration;)V", (self, args) => ((Settings)self).Set("ocr", args[0])));

			JavaEnum.Define(Package + "ScanConfiguration$Source", new JavaEnum("CAMERA", 0));

			JavaVM.Define(new JavaClass(Package + "ScanConfiguration$OcrConfiguration")
				.Constructor("()V", args => new Settings())
				.Method("getLanguages.()Ljava/util/List;", (self, args) => ((Settings)self).Get("languages"))
				.Method("setLanguages.(Ljava/util/List;)V", (self, args) => ((Settings)self).Set("languages", args[0]))
				.Method("getLanguagesDirectory.()Ljava/io/File;", (self, args) => ((Settings)self).Get("languagesDirectory"))
				.Method("setLanguagesDirectory.(Ljava/io/File;)V", (self, args) => ((Settings)self).Set("languagesDirectory", args[0])));

			JavaVM.Define(new JavaClass(Package + "PluginBridge")
				.StaticMethod("scanWithConfiguration.(Landroid/app/Activity;Ljava/util/Map;)V", args => RequireLicence())
				.StaticMethod("getPromiseResultFromActivityResult.(Landroid/app/Activity;IILandroid/content/Intent;)L" + Package + "PromiseResult;",
					args => new PromiseResult(null, "No scan was started: ScanFlow is not initialised")));

			JavaVM.Define(new JavaClass(Package + "PromiseResult")
				.Method("isError.()Z", (self, args) => ((PromiseResult)self).ErrorMessage != null)
				.Method("getErrorMessage.()Ljava/lang/String;", (self, args) => ((PromiseResult)self).ErrorMessage)
				.Method("getResult.()Ljava/util/Map;", (self, args) => ((PromiseResult)self).Result));
		}

		static object Init(string licenseKey)
		{
			RefusedLicences++;
			Initialised = false;
			throw new Java.Lang.IllegalStateException(string.IsNullOrEmpty(licenseKey)
				? "MiriTia ScanFlow: no licence key given"
				: "MiriTia ScanFlow: the licence key is not valid for " + Android.StandIn.Host.PackageName);
		}

		static object RequireLicence() =>
			Initialised ? (object)null : throw new Java.Lang.IllegalStateException("MiriTia ScanFlow: call ScanFlow.init with a valid licence key first");

		/// <summary>A configuration object: the values set on it by name.</summary>
		sealed class Settings
		{
			readonly Dictionary<string, object> values = new Dictionary<string, object>();

			public object Get(string name) => values.TryGetValue(name, out var value) ? value : null;

			public object Set(string name, object value)
			{
				values[name] = value;
				return null;
			}
		}

		sealed record PromiseResult(IDictionary<object, object> Result, string ErrorMessage);
	}
}
