/*
 * Wraps the Java result of a scan and reads its three getters through JNI when asked. Nothing is
 * kept on the managed side, so each property read is a new Java call on the same Java object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace MiriTia.Scanflow;

/// <summary>
/// The outcome of a scan: an error message, or the result map (e.g. "multiPageDocumentUrl").
/// </summary>
[Register("com/miritia/scanflow/PromiseResult", DoNotGenerateAcw = true)]
public sealed class PromiseResult : Java.Lang.Object
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// Caches the Java class and the getter lookups shared by all instances.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/PromiseResult", typeof(PromiseResult));
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override JniPeerMembers JniPeerMembers => _members;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override Type ThresholdType => _members.ManagedPeerType;
    /// <summary>
    /// GetObject&lt;PromiseResult&gt; in PluginBridge.GetPromiseResultFromActivityResult builds
    /// instances through this constructor when it wraps the Java result.
    /// </summary>
    internal PromiseResult(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public unsafe bool IsError
    {
        [Register("isError", "()Z", "")]
        get
        {
            // No arguments are passed (null), matching the "()Z" signature.
            return _members.InstanceMethods.InvokeAbstractBooleanMethod("isError.()Z", this, null);
        }
    }

    public unsafe string ErrorMessage
    {
        [Register("getErrorMessage", "()Ljava/lang/String;", "")]
        get
        {
            var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod("getErrorMessage.()Ljava/lang/String;", this, null);
            // The Java string is copied into a managed string, and GetString releases its local
            // reference.
            return JNIEnv.GetString(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    public unsafe IDictionary<string, Java.Lang.Object> Result
    {
        [Register("getResult", "()Ljava/util/Map;", "")]
        get
        {
            // A copy of the Java map; changing it does not change the result.
            var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod("getResult.()Ljava/util/Map;", this, null);
            return JavaDictionary<string, Java.Lang.Object>.FromJniHandle(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }
}
