// Stand-in of the Android host: Java.Interop and the JNI part of Android.Runtime — a small JNI whose handles refer to C# objects playing the Java side, over a registry of Java classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Android.Runtime;

namespace Java.Interop
{
	/// <summary>Names the Java method a C# method answers (e.g. a JavaScript interface's "fireEvent").</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[Flags]
	public enum JniManagedPeerStates { None = 0, Activatable = 1, Replaceable = 2 }

	/// <summary>A JNI reference: a handle into the stand-in JVM's table.</summary>
	public readonly struct JniObjectReference
	{
		public JniObjectReference(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; }
		public bool IsValid => Handle != IntPtr.Zero;
	}

	/// <summary>One argument of a JNI call: a primitive's bits or an object handle; the signature tells which.</summary>
	public readonly struct JniArgumentValue
	{
		internal readonly long Bits;

		public JniArgumentValue(bool value) { Bits = value ? 1 : 0; }
		public JniArgumentValue(sbyte value) { Bits = value; }
		public JniArgumentValue(char value) { Bits = value; }
		public JniArgumentValue(short value) { Bits = value; }
		public JniArgumentValue(int value) { Bits = value; }
		public JniArgumentValue(long value) { Bits = value; }
		public JniArgumentValue(float value) { Bits = BitConverter.SingleToInt32Bits(value); }
		public JniArgumentValue(double value) { Bits = BitConverter.DoubleToInt64Bits(value); }
		public JniArgumentValue(IntPtr handle) { Bits = (long)handle; }
		public JniArgumentValue(JniObjectReference reference) { Bits = (long)reference.Handle; }
		public JniArgumentValue(IJavaPeerable value) { Bits = (long)(value?.PeerReference.Handle ?? IntPtr.Zero); }
	}

	public static class JavaObjectExtensions
	{
		/// <summary>The object as another Java type it implements (a checked cast on the stand-in).</summary>
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => Android.Runtime.Extensions.JavaCast<TResult>(instance);
	}

	/// <summary>A managed object with a Java side (Java.Lang.Object).</summary>
	public interface IJavaPeerable : IDisposable
	{
		JniObjectReference PeerReference { get; }
		JniPeerMembers JniPeerMembers { get; }
	}

	public sealed class JniType
	{
		JniObjectReference reference;

		internal JniType(string name) { Name = name; }

		public string Name { get; }

		/// <summary>A reference to the class; the class is loaded on first use.</summary>
		public JniObjectReference PeerReference => reference.IsValid ? reference : reference = new JniObjectReference(JavaVM.NewRef(JavaVM.FindClass(Name)));
	}

	/// <summary>How a binding reaches its Java class: constructors, instance methods, static fields and static methods.</summary>
	public class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			JniPeerTypeName = jniPeerTypeName;
			ManagedPeerType = managedPeerType;
			JniPeerType = new JniType(jniPeerTypeName);
			StaticFields = new JniStaticFields(this);
		}

		public string JniPeerTypeName { get; }
		public Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniStaticFields StaticFields { get; }
#if ALLOW_UNSAFE
		JniInstanceMethods instanceMethods;
		JniStaticMethods staticMethods;

		public JniInstanceMethods InstanceMethods => instanceMethods ??= new JniInstanceMethods(this);
		public JniStaticMethods StaticMethods => staticMethods ??= new JniStaticMethods(this);
#endif

		internal JavaClass Class => JavaVM.FindClass(JniPeerTypeName);
	}

#if ALLOW_UNSAFE
	// The calls take JniArgumentValue* as the bindings pass them: compiled when Mono.Android.csproj allows unsafe code and defines ALLOW_UNSAFE.
	/// <summary>Instance calls, keyed "name.signature" (e.g. "getWidth.()D"); abstract, virtual and non-virtual calls all run the class's method.</summary>
	public sealed unsafe class JniInstanceMethods
	{
		readonly JniPeerMembers members;

		internal JniInstanceMethods(JniPeerMembers members) { this.members = members; }

		/// <summary>Makes the Java object with the class's constructor of that signature ("(DD)V").</summary>
		public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) =>
			new JniObjectReference(JavaVM.NewRef(members.Class.Construct(constructorSignature, JavaVM.Arguments(constructorSignature, parameters))));

		/// <summary>The constructor already ran in StartCreateInstance; checks that the peer was bound to the new object.</summary>
		public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
		{
			if (!self.PeerReference.IsValid) throw new Java.Lang.IllegalStateException("FinishCreateInstance: " + self.GetType().Name + " has no handle");
		}

		public void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);
		public bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToBoolean(Invoke(encodedMember, self, parameters));
		public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToInt32(Invoke(encodedMember, self, parameters));
		public double InvokeAbstractDoubleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToDouble(Invoke(encodedMember, self, parameters));
		public JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => JavaVM.Reference(Invoke(encodedMember, self, parameters));

		public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);
		public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToBoolean(Invoke(encodedMember, self, parameters));
		public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToInt32(Invoke(encodedMember, self, parameters));
		public double InvokeVirtualDoubleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToDouble(Invoke(encodedMember, self, parameters));
		public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => JavaVM.Reference(Invoke(encodedMember, self, parameters));

		public void InvokeNonvirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Invoke(encodedMember, self, parameters);
		public bool InvokeNonvirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToBoolean(Invoke(encodedMember, self, parameters));
		public int InvokeNonvirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToInt32(Invoke(encodedMember, self, parameters));
		public double InvokeNonvirtualDoubleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Convert.ToDouble(Invoke(encodedMember, self, parameters));
		public JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => JavaVM.Reference(Invoke(encodedMember, self, parameters));

		object Invoke(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
		{
			var target = JavaVM.Target(self?.PeerReference.Handle ?? IntPtr.Zero) ?? throw new Java.Lang.NullPointerException();
			return members.Class.Method(encodedMember)(target, JavaVM.Arguments(encodedMember, parameters));
		}
	}

#endif

	/// <summary>Static fields, keyed "NAME.type" (e.g. "AUTO.Lcom/miritia/camera/FlashMode;").</summary>
	public sealed class JniStaticFields
	{
		readonly JniPeerMembers members;

		internal JniStaticFields(JniPeerMembers members) { this.members = members; }

		public JniObjectReference GetObjectValue(string encodedMember) => JavaVM.Reference(members.Class.StaticField(encodedMember)());
		public int GetInt32Value(string encodedMember) => Convert.ToInt32(members.Class.StaticField(encodedMember)());
	}

#if ALLOW_UNSAFE
	/// <summary>Static calls, keyed "name.signature" (e.g. "values.()[Lcom/miritia/camera/FlashMode;").</summary>
	public sealed unsafe class JniStaticMethods
	{
		readonly JniPeerMembers members;

		internal JniStaticMethods(JniPeerMembers members) { this.members = members; }

		public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) => Invoke(encodedMember, parameters);
		public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => Convert.ToBoolean(Invoke(encodedMember, parameters));
		public int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters) => Convert.ToInt32(Invoke(encodedMember, parameters));
		public double InvokeDoubleMethod(string encodedMember, JniArgumentValue* parameters) => Convert.ToDouble(Invoke(encodedMember, parameters));
		public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => JavaVM.Reference(Invoke(encodedMember, parameters));

		object Invoke(string encodedMember, JniArgumentValue* parameters) =>
			members.Class.StaticMethod(encodedMember)(JavaVM.Arguments(encodedMember, parameters));
	}

#endif

	/// <summary>
	/// A Java class of the stand-in JVM, its members written as C# delegates and keyed as bindings name them: constructors by
	/// signature ("(DD)V"), methods and static methods by "name.signature" ("getWidth.()D"), static fields by "NAME.type".
	/// Java objects are plain C# objects: what a constructor returns, strings, boxed primitives, object[] for arrays, IList for
	/// java.util.List, IDictionary for java.util.Map, and the app's own Java.Lang.Object instances (an Activity) as themselves.
	/// Methods get the Java object and the arguments so converted.
	/// </summary>
	public sealed class JavaClass
	{
		readonly Dictionary<string, Func<object[], object>> constructors = new Dictionary<string, Func<object[], object>>();
		readonly Dictionary<string, Func<object, object[], object>> methods = new Dictionary<string, Func<object, object[], object>>();
		readonly Dictionary<string, Func<object>> staticFields = new Dictionary<string, Func<object>>();
		readonly Dictionary<string, Func<object[], object>> staticMethods = new Dictionary<string, Func<object[], object>>();

		public JavaClass(string name, string superName = null)
		{
			Name = name;
			SuperName = superName;
		}

		/// <summary>The JNI name, e.g. "com/miritia/pdf/PDFSize".</summary>
		public string Name { get; }
		public string SuperName { get; }

		public JavaClass Constructor(string signature, Func<object[], object> body) { constructors[signature] = body; return this; }
		public JavaClass Method(string nameAndSignature, Func<object, object[], object> body) { methods[nameAndSignature] = body; return this; }
		public JavaClass StaticField(string nameAndType, Func<object> get) { staticFields[nameAndType] = get; return this; }
		public JavaClass StaticMethod(string nameAndSignature, Func<object[], object> body) { staticMethods[nameAndSignature] = body; return this; }

		JavaClass Super => SuperName == null ? null : JavaVM.FindClass(SuperName);

		internal object Construct(string signature, object[] args) =>
			constructors.TryGetValue(signature, out var body) ? body(args) : throw Missing("NoSuchMethodError", "<init>" + signature);

		internal Func<object, object[], object> Method(string key) =>
			methods.TryGetValue(key, out var body) ? body : Super?.Method(key) ?? throw Missing("NoSuchMethodError", key);

		internal Func<object> StaticField(string key) =>
			staticFields.TryGetValue(key, out var get) ? get : Super?.StaticField(key) ?? throw Missing("NoSuchFieldError", key);

		internal Func<object[], object> StaticMethod(string key) =>
			staticMethods.TryGetValue(key, out var body) ? body : Super?.StaticMethod(key) ?? throw Missing("NoSuchMethodError", key);

		Java.Lang.RuntimeException Missing(string error, string member) => new Java.Lang.RuntimeException("java.lang." + error + ": " + Name + "." + member);

		public override string ToString() => "class " + Name.Replace('/', '.');
	}

	/// <summary>
	/// Marks an assembly that holds Java classes (the stand-in of a jar): the registrar type's public static Register() defines
	/// them with <see cref="JavaVM.Define"/>. When a class is missing, the JVM registers the loaded assemblies so marked, then
	/// looks once through the app folder for more.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class JavaLibraryAttribute : Attribute
	{
		public JavaLibraryAttribute(Type registrar) { Registrar = registrar; }
		public Type Registrar { get; }
	}

	/// <summary>The stand-in JVM: the class registry, the reference table (handle → Java object) and the managed peers of Java objects.</summary>
	public static class JavaVM
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass>();
		static readonly HashSet<Assembly> libraries = new HashSet<Assembly>();
		static readonly Dictionary<IntPtr, object> references = new Dictionary<IntPtr, object>();
		static readonly Dictionary<object, WeakReference> peers = new Dictionary<object, WeakReference>(ReferenceEqualityComparer.Instance);
		static long lastHandle = 0x1000;
		static bool folderSearched;

		public static void Define(JavaClass javaClass)
		{
			lock (gate) classes[javaClass.Name] = javaClass;
		}

		public static JavaClass FindClass(string name)
		{
			lock (gate)
			{
				if (classes.TryGetValue(name, out var found)) return found;
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) LoadLibrary(assembly);
				if (!classes.ContainsKey(name) && !folderSearched)
				{
					folderSearched = true;
					foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll").Where(DeclaresLibrary))
						LoadLibrary(Assembly.Load(AssemblyName.GetAssemblyName(file)));
				}
				return classes.TryGetValue(name, out found) ? found : throw new Java.Lang.RuntimeException("java.lang.NoClassDefFoundError: " + name);
			}
		}

		static void LoadLibrary(Assembly assembly)
		{
			if (assembly.IsDynamic || !libraries.Add(assembly)) return;
			foreach (var library in assembly.GetCustomAttributes<JavaLibraryAttribute>())
				library.Registrar.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
		}

		/// <summary>Whether a file is an assembly carrying [assembly: JavaLibrary(...)], read without loading it.</summary>
		static bool DeclaresLibrary(string file)
		{
			try
			{
				using var pe = new PEReader(File.OpenRead(file));
				if (!pe.HasMetadata) return false;
				var md = pe.GetMetadataReader();
				if (!md.IsAssembly) return false;
				foreach (var handle in md.GetAssemblyDefinition().GetCustomAttributes())
				{
					var constructor = md.GetCustomAttribute(handle).Constructor;
					if (constructor.Kind != HandleKind.MemberReference) continue;
					var type = md.GetMemberReference((MemberReferenceHandle)constructor).Parent;
					if (type.Kind == HandleKind.TypeReference && md.GetString(md.GetTypeReference((TypeReferenceHandle)type).Name) == nameof(JavaLibraryAttribute)) return true;
				}
			}
			catch (BadImageFormatException) { }
			catch (IOException) { }
			return false;
		}

		#region references and peers

		internal static IntPtr NewRef(object target)
		{
			if (target == null) return IntPtr.Zero;
			lock (gate)
			{
				var handle = (IntPtr)(lastHandle += 8);
				references[handle] = target;
				return handle;
			}
		}

		internal static void DeleteRef(IntPtr handle)
		{
			lock (gate) references.Remove(handle);
		}

		internal static object Target(IntPtr handle)
		{
			if (handle == IntPtr.Zero) return null;
			lock (gate) return references.TryGetValue(handle, out var target) ? target : throw new Java.Lang.RuntimeException("JNI ERROR: invalid reference 0x" + handle.ToString("x"));
		}

		static void Release(IntPtr handle, JniHandleOwnership transfer)
		{
			if (transfer != JniHandleOwnership.DoNotTransfer) DeleteRef(handle);
		}

		/// <summary>A new reference to a value handed to Java (converted by <see cref="ToJava"/>).</summary>
		internal static JniObjectReference Reference(object value) => new JniObjectReference(NewRef(ToJava(value)));

		/// <summary>A Java.Lang.Object made in C# plays its own Java side: its handle refers to itself.</summary>
		internal static IntPtr Register(object self) => NewRef(self);

		/// <summary>Binds a managed peer to the Java object of a handle (taking the handle over as told); returns the peer's own handle.</summary>
		internal static IntPtr Bind(object peer, IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle == IntPtr.Zero) return IntPtr.Zero;
			var target = Target(handle);
			var own = NewRef(target);
			Release(handle, transfer);
			lock (gate) peers[target] = new WeakReference(peer);
			return own;
		}

		/// <summary>The managed peer of a handle's Java object: the one already bound to it, else a new one of the given type.</summary>
		internal static object GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
		{
			if (handle == IntPtr.Zero) return null;
			var target = Target(handle);
			object peer = null;
			lock (gate)
			{
				if (type.IsInstanceOfType(target)) peer = target;
				else if (peers.TryGetValue(target, out var weak) && type.IsInstanceOfType(weak.Target)) peer = weak.Target;
			}
			if (peer != null)
			{
				Release(handle, transfer);
				return peer;
			}
			if (type.IsAbstract || type.IsInterface) type = typeof(Java.Lang.Object);
			return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, transfer }, null);
		}

		/// <summary>A managed value as Java sees it.</summary>
		internal static object ToJava(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case Java.Lang.Object o when o.Value != null:
					return o.Value is Java.Lang.Object[] items ? items.Select(ToJava).ToArray() : o.Value;
				case IJavaPeerable peer:
					return Target(peer.PeerReference.Handle);
				case string or ValueType or Java.Lang.Object:
					return value;
				case IDictionary map:
					var javaMap = new Dictionary<object, object>();
					foreach (DictionaryEntry e in map) javaMap[ToJava(e.Key)] = ToJava(e.Value);
					return javaMap;
				case Array array:
					return array.Cast<object>().Select(ToJava).ToArray();
				case IEnumerable list:
					return list.Cast<object>().Select(ToJava).ToList();
				default:
					return value;
			}
		}

		/// <summary>A Java value as a managed value of the given type (a peer for a Java object).</summary>
		internal static object ToManaged(object java, Type type)
		{
			if (java == null || type.IsInstanceOfType(java)) return java;
			if (java is string s && type.IsAssignableFrom(typeof(Java.Lang.String))) return new Java.Lang.String(s);
			if (java is int i && type.IsAssignableFrom(typeof(Java.Lang.Integer))) return new Java.Lang.Integer(i);
			if (java is ValueType && type.IsAssignableFrom(typeof(Java.Lang.Object))) return new Java.Lang.Object(java);
			if (type == typeof(string)) return java.ToString();
			if (type.IsValueType) return Convert.ChangeType(java, type);
			return GetObject(NewRef(java), JniHandleOwnership.TransferLocalRef, type);
		}

#if ALLOW_UNSAFE
		/// <summary>Reads the arguments of a call as Java values, by the parameter types of its signature.</summary>
		internal static unsafe object[] Arguments(string signature, JniArgumentValue* parameters)
		{
			var args = new List<object>();
			int i = signature.IndexOf('(') + 1;
			while (i > 0 && i < signature.Length && signature[i] != ')')
			{
				char kind = signature[i];
				while (signature[i] == '[') i++;
				if (signature[i] == 'L') i = signature.IndexOf(';', i);
				i++;
				long bits = parameters[args.Count].Bits;
				args.Add(kind switch
				{
					'Z' => bits != 0,
					'B' => (sbyte)bits,
					'C' => (char)bits,
					'S' => (short)bits,
					'I' => (int)bits,
					'J' => bits,
					'F' => BitConverter.Int32BitsToSingle((int)bits),
					'D' => BitConverter.Int64BitsToDouble(bits),
					_ => Target((IntPtr)bits)
				});
			}
			return args.ToArray();
		}
#endif

		#endregion
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	/// <summary>The Java name (and signature) a binding type or member stands for.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }

		public RegisterAttribute(string name, string signature, string connector) : this(name)
		{
			Signature = signature;
			Connector = connector;
		}

		public string Name { get; }
		public string Signature { get; set; }
		public string Connector { get; set; }
		public bool DoNotGenerateAcw { get; set; }
	}

	public class XAPeerMembers : Java.Interop.JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	/// <summary>JNI helpers of the stand-in JVM.</summary>
	public static class JNIEnv
	{
		public static IntPtr NewString(string text) => Java.Interop.JavaVM.NewRef(text);

		public static void DeleteLocalRef(IntPtr handle) => Java.Interop.JavaVM.DeleteRef(handle);

		public static void DeleteGlobalRef(IntPtr handle) => Java.Interop.JavaVM.DeleteRef(handle);

		public static string GetString(IntPtr handle, JniHandleOwnership transfer)
		{
			var text = Java.Interop.JavaVM.Target(handle)?.ToString();
			if (transfer != JniHandleOwnership.DoNotTransfer) DeleteLocalRef(handle);
			return text;
		}

		/// <summary>A Java array (or list) as a managed array of the element type.</summary>
		public static Array GetArray(IntPtr arrayHandle, JniHandleOwnership transfer, Type elementType)
		{
			if (arrayHandle == IntPtr.Zero) return null;
			var items = (IList)Java.Interop.JavaVM.Target(arrayHandle);
			var array = Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; i++) array.SetValue(Java.Interop.JavaVM.ToManaged(items[i], elementType), i);
			if (transfer != JniHandleOwnership.DoNotTransfer) DeleteLocalRef(arrayHandle);
			return array;
		}

		/// <summary>A new reference to a managed value as Java sees it: a peer's Java object, a string, a list, a map.</summary>
		public static IntPtr ToLocalJniHandle(object value) => Java.Interop.JavaVM.Reference(value).Handle;
	}

	/// <summary>A java.util.Map seen from C#.</summary>
	public class JavaDictionary<K, V> : Dictionary<K, V>
	{
		public static IDictionary<K, V> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
		{
			if (handle == IntPtr.Zero) return null;
			var map = new JavaDictionary<K, V>();
			foreach (DictionaryEntry e in (IDictionary)Java.Interop.JavaVM.Target(handle))
				map[(K)Java.Interop.JavaVM.ToManaged(e.Key, typeof(K))] = (V)Java.Interop.JavaVM.ToManaged(e.Value, typeof(V));
			if (transfer != JniHandleOwnership.DoNotTransfer) JNIEnv.DeleteLocalRef(handle);
			return map;
		}

		public static IntPtr ToLocalJniHandle(IDictionary<K, V> dictionary) => JNIEnv.ToLocalJniHandle(dictionary);
	}
}
