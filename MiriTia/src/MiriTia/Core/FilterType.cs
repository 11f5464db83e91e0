/*
 * Mirrors a Java enum class in C#: five static properties each read one named constant through JNI
 * on every access. Code asks the Java instance for its integer value, and ValueOf and Values
 * forward to the enum's lookup methods. Nothing is cached, so each repeated read crosses into Java
 * again. The shared _members table holds the JNI lookups that every member uses.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace MiriTia.Core;

[Register("com/miritia/core/FilterType", DoNotGenerateAcw = true)]
public sealed class FilterType : Java.Lang.Enum
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// C# names differ from the Java names: BlackWhite maps to the Java field BLACK_WHITE, and
    /// ValueOf expects that Java spelling.
    /// </summary>
    [Register("BLACK_WHITE")]
    public static FilterType BlackWhite => GetObject<FilterType>(_members.StaticFields.GetObjectValue("BLACK_WHITE.Lcom/miritia/core/FilterType;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("COLOR")]
    public static FilterType Color => GetObject<FilterType>(_members.StaticFields.GetObjectValue("COLOR.Lcom/miritia/core/FilterType;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("MONOCHROME")]
    public static FilterType Monochrome => GetObject<FilterType>(_members.StaticFields.GetObjectValue("MONOCHROME.Lcom/miritia/core/FilterType;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("NONE")]
    public static FilterType None => GetObject<FilterType>(_members.StaticFields.GetObjectValue("NONE.Lcom/miritia/core/FilterType;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("PHOTO")]
    public static FilterType Photo => GetObject<FilterType>(_members.StaticFields.GetObjectValue("PHOTO.Lcom/miritia/core/FilterType;").Handle, JniHandleOwnership.TransferLocalRef);

    /// <summary>
    /// Wraps an existing Java reference, such as one returned by a field read. The transfer
    /// argument says whether the wrapper takes ownership of that reference.
    /// </summary>
    internal FilterType(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public unsafe int Code
    {
        [Register("getCode", "()I", "")]
        get
        {
            // The value comes from the Java getCode method, so what each constant returns is set
            // on the Java side.
            return _members.InstanceMethods.InvokeAbstractInt32Method("getCode.()I", this, null);
        }
    }
    [Register("valueOf", "(Ljava/lang/String;)Lcom/miritia/core/FilterType;", "")]
    public static unsafe FilterType ValueOf(string name)
    {
        // Names are matched exactly: ValueOf("MONOCHROME") returns the constant behind Monochrome,
        // while the Java method rejects "Monochrome" with an exception.
        var native_name = JNIEnv.NewString(name);
        try
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            __args[0] = new JniArgumentValue(native_name);
            var __rm = _members.StaticMethods.InvokeObjectMethod("valueOf.(Ljava/lang/String;)Lcom/miritia/core/FilterType;", __args);
            return GetObject<FilterType>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
        finally
        {
            // Released in finally, so the temporary string's local reference is freed whether or
            // not the lookup succeeds.
            JNIEnv.DeleteLocalRef(native_name);
        }
    }

    [Register("values", "()[Lcom/miritia/core/FilterType;", "")]
    public static unsafe FilterType[] Values()
    {
        // Returns wrappers for whatever constants the Java class declares, in the order its values
        // method returns them, not only the five exposed as properties.
        return (FilterType[])JNIEnv.GetArray(_members.StaticMethods.InvokeObjectMethod("values.()[Lcom/miritia/core/FilterType;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof(FilterType));
    }

    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/core/FilterType", typeof(FilterType));
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override JniPeerMembers JniPeerMembers => _members;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override Type ThresholdType => _members.ManagedPeerType;
}
