// Stand-in of the Android host: the Java.Lang, Java.Util and Java.IO types the app uses, as plain .NET objects.
using System;
using System.IO;

namespace Java.Lang
{
	public abstract class Enum : Object
	{
		protected Enum(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>The constant's name, as its Java class's name() gives it.</summary>
		public string Name() => (string)JniPeerMembers.Class.Method("name.()Ljava/lang/String;")(Java.Interop.JavaVM.Target(Handle), System.Array.Empty<object>());
	}

	public interface ICharSequence { }

	public interface IRunnable : IDisposable
	{
		void Run();
	}

	/// <summary>Base of every Android object; holds a boxed .NET value when made from a string or number.</summary>
	public class Object : IDisposable, Android.Runtime.IJavaObject, Java.Interop.IJavaPeerable
	{
		internal object Value;
		IntPtr handle;
		bool bound;

		public Object() { }

		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { SetHandle(handle, transfer); }

		/// <summary>The object's handle in the JNI stand-in's handle table.</summary>
		public IntPtr Handle => handle != IntPtr.Zero || bound ? handle : (handle = Java.Interop.JavaVM.Register(this));

		public Java.Interop.JniObjectReference PeerReference => new Java.Interop.JniObjectReference(Handle);

		public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;

		protected virtual IntPtr ThresholdClass => IntPtr.Zero;

		protected virtual Type ThresholdType => GetType();

		protected void SetHandle(IntPtr value, Android.Runtime.JniHandleOwnership transfer)
		{
			bound = true;
			handle = Java.Interop.JavaVM.Bind(this, value, transfer);
		}

		public static T GetObject<T>(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class, Android.Runtime.IJavaObject =>
			(T)Java.Interop.JavaVM.GetObject(handle, transfer, typeof(T));

		internal Object(object value) { Value = value; }

		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Integer(value);
		public static implicit operator Object(long value) => new Object(value);
		public static implicit operator Object(bool value) => new Object(value);
		public static implicit operator Object(double value) => new Object(value);
		public static implicit operator Object(Object[] value) => new Object(value);
		public static explicit operator string(Object value) => value?.ToString();
		public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
		public static explicit operator long(Object value) => Convert.ToInt64(value.Value);
		public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);
		public static explicit operator Object[](Object value) => (Object[])value.Value;

		/// <summary>A peer's Java object outlives the managed wrapper, so disposing keeps the state.</summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Nothing is released here, unlike Xamarin.Android, where disposing frees the object's JNI
		/// reference.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }

		public override string ToString() => Value != null ? Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) : base.ToString();

		public override bool Equals(object obj) => Value != null && obj is Object o ? Equals(Value, o.Value) : base.Equals(obj);

		public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();
	}

	public sealed class String : Object, ICharSequence
	{
		public String(string value) : base(value ?? "") { }
	}

	public sealed class Integer : Object
	{
		public Integer(int value) : base(value) { }
		public int IntValue() => (int)Value;
	}

	public class Thread : Object
	{
		[ThreadStatic] static Thread current;

		public string Name { get; private set; }

		/// <summary>The host's UI thread is named "main", as on Android.</summary>
		public static Thread CurrentThread() => current ??= new Thread { Name = System.Threading.Thread.CurrentThread.Name ?? "Thread-" + Environment.CurrentManagedThreadId };
	}

	public class Runtime : Object
	{
		public static Runtime GetRuntime() => new Runtime();
		/// <summary>
		/// A fixed 512 MiB, unlike Java, which reports the VM's own heap limit.
		/// </summary>
		public long MaxMemory() => 512L * 1024 * 1024;
	}

	public class Exception : System.Exception
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }
		public IllegalStateException(string message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}

	public class NullPointerException : RuntimeException { }

	public class OutOfMemoryError : System.Exception { }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class DeprecatedAttribute : Attribute { }
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		public Locale(string language, string country = "")
		{
			Language = language ?? "";
			Country = country ?? "";
		}

		public string Language { get; }
		public string Country { get; }

		/// <summary>The phone's locale, from the host settings (nl/NL unless told otherwise).</summary>
		public static Locale Default => new Locale(Android.StandIn.Host.Language, Android.StandIn.Host.Country);
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

		public string AbsolutePath { get; }
		public string Path => AbsolutePath;

		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

		public bool Mkdirs()
		{
			if (Exists()) return false;
			Directory.CreateDirectory(AbsolutePath);
			return true;
		}

		/// <summary>A folder under the host's data folder, made when missing.</summary>
		internal static File Folder(string name)
		{
			var path = System.IO.Path.Combine(Android.StandIn.Host.DataFolder, name);
			Directory.CreateDirectory(path);
			return new File(path);
		}

		public override string ToString() => AbsolutePath;
	}

	public sealed class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(string path) { Path = path; }
		internal string Path { get; }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException() { }
		public FileNotFoundException(string message) : base(message) { }
	}
}
