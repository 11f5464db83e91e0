// Stand-in of the MiriTia SDK's Java side: a Java enum constant and the class members every Java enum has (values, valueOf, static fields).
using System;
using System.Linq;
using Java.Interop;

namespace MiriTia.Sdk
{
	/// <summary>One constant of a Java enum.</summary>
	public class JavaEnum
	{
		public JavaEnum(string name, int ordinal)
		{
			Name = name;
			Ordinal = ordinal;
		}

		public string Name { get; }
		public int Ordinal { get; }

		public override string ToString() => Name;

		/// <summary>A Java enum class: one static field per constant, values() in declaration order and valueOf(name).</summary>
		public static JavaClass Define<T>(string className, params T[] constants) where T : JavaEnum
		{
			var type = "L" + className + ";";
			var javaClass = new JavaClass(className)
				.StaticMethod("values.()[" + type, args => constants.Cast<object>().ToArray())
				.StaticMethod("valueOf.(Ljava/lang/String;)" + type, args =>
					constants.FirstOrDefault(c => c.Name == (string)args[0])
					?? throw new Java.Lang.RuntimeException("java.lang.IllegalArgumentException: No enum constant " + className.Replace('/', '.') + "." + args[0]))
				.Method("name.()Ljava/lang/String;", (self, args) => ((JavaEnum)self).Name)
				.Method("ordinal.()I", (self, args) => ((JavaEnum)self).Ordinal);
			foreach (var c in constants) javaClass.StaticField(c.Name + "." + type, () => c);
			JavaVM.Define(javaClass);
			return javaClass;
		}
	}
}
