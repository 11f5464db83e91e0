/*
 * Exposes the constants of a Java enum class to C#. Each static property fetches its matching
 * static field through JNI on every access and wraps the returned reference. ValueOf and Values
 * forward to the enum's own lookup methods. Every call goes through the shared _members table,
 * which the type initializer creates before any static member runs, so no setup call is needed
 * first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace MiriTia.Core.Camera;

[Register("com/miritia/camera/FlashMode", DoNotGenerateAcw = true)]
public sealed class FlashMode : Java.Lang.Enum
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// TransferLocalRef hands the local reference from the field read to GetObject to manage, so it
    /// is not released here.
    /// </summary>
    [Register("AUTO")]
    public static FlashMode Auto => GetObject<FlashMode>(_members.StaticFields.GetObjectValue("AUTO.Lcom/miritia/camera/FlashMode;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("OFF")]
    public static FlashMode Off => GetObject<FlashMode>(_members.StaticFields.GetObjectValue("OFF.Lcom/miritia/camera/FlashMode;").Handle, JniHandleOwnership.TransferLocalRef);

    [Register("ON")]
    public static FlashMode On => GetObject<FlashMode>(_members.StaticFields.GetObjectValue("ON.Lcom/miritia/camera/FlashMode;").Handle, JniHandleOwnership.TransferLocalRef);

    internal FlashMode(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    [Register("valueOf", "(Ljava/lang/String;)Lcom/miritia/camera/FlashMode;", "")]
    public static unsafe FlashMode ValueOf(string name)
    {
        // The name must be the exact Java constant name: ValueOf("OFF") yields the same constant
        // as Off, while "Off" matches nothing and the Java method throws.
        var native_name = JNIEnv.NewString(name);
        try
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            __args[0] = new JniArgumentValue(native_name);
            var __rm = _members.StaticMethods.InvokeObjectMethod("valueOf.(Ljava/lang/String;)Lcom/miritia/camera/FlashMode;", __args);
            return GetObject<FlashMode>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
        finally
        {
            // Deleting in finally frees the temporary Java string even when valueOf throws, so
            // failed lookups leave no local references behind.
            JNIEnv.DeleteLocalRef(native_name);
        }
    }

    [Register("values", "()[Lcom/miritia/camera/FlashMode;", "")]
    public static unsafe FlashMode[] Values()
    {
        // The Java array is converted into a managed FlashMode array with one wrapper per element,
        // in the order the Java method returns them.
        return (FlashMode[])JNIEnv.GetArray(_members.StaticMethods.InvokeObjectMethod("values.()[Lcom/miritia/camera/FlashMode;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof(FlashMode));
    }

    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/camera/FlashMode", typeof(FlashMode));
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
