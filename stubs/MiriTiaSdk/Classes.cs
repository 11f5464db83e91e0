// Stand-in of the MiriTia SDK's Java side: PDFSize, FlashMode, FilterType and the scan flow, registered in the JNI stand-in.
using System;
using System.Collections.Generic;
using Java.Interop;

[assembly: JavaLibrary(typeof(MiriTia.Sdk.Classes))]

namespace MiriTia.Sdk
{
	/// <summary>Defines the SDK's Java classes; the JNI stand-in calls Register when one is first looked up.</summary>
	public static class Classes
	{
		public static void Register()
		{
			JavaVM.Define(new JavaClass("com/miritia/pdf/PDFSize")
				.Constructor("(DD)V", args => new PdfSize((double)args[0], (double)args[1]))
				.Method("getWidth.()D", (self, args) => ((PdfSize)self).Width)
				.Method("getHeight.()D", (self, args) => ((PdfSize)self).Height));

			JavaEnum.Define("com/miritia/camera/FlashMode", new JavaEnum("AUTO", 0), new JavaEnum("OFF", 1), new JavaEnum("ON", 2));

			JavaEnum.Define("com/miritia/core/FilterType", FilterType.All)
				.Method("getCode.()I", (self, args) => ((FilterType)self).Code);

			ScanFlow.Register();
		}

		sealed record PdfSize(double Width, double Height);

		sealed class FilterType : JavaEnum
		{
			public static readonly FilterType[] All =
			{
				new FilterType("NONE", 0), new FilterType("COLOR", 1), new FilterType("BLACK_WHITE", 2), new FilterType("MONOCHROME", 3), new FilterType("PHOTO", 4)
			};

			FilterType(string name, int ordinal) : base(name, ordinal) { }

			/// <summary>The filter's code in the SDK's settings: its position in the list.</summary>
			public int Code => Ordinal;
		}
	}
}
