/*
 * Calls two static Java methods of the scanning SDK's plugin bridge through JNI: one starts a scan
 * from an activity with a map of settings, the other turns the activity result the scanner sends
 * back into a PromiseResult. Each call packs its arguments into a stack array, invokes the method
 * by its JNI name and signature through the shared member table, and releases any local reference
 * it created itself.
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
/// The SDK's bridge for plugins: a scan configured by a map, and the scanner's activity result
/// read back as a <see cref="PromiseResult"/>.
/// </summary>
[Register("com/miritia/scanflow/PluginBridge", DoNotGenerateAcw = true)]
public sealed class PluginBridge : Java.Lang.Object
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// Looks up the Java class by this name and caches its method lookups for every call made
    /// through this class; the name must match the Java class.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/PluginBridge", typeof(PluginBridge));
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
    /// Used when the runtime wraps a Java object it already has.
    /// </summary>
    internal PluginBridge(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    [Register("scanWithConfiguration", "(Landroid/app/Activity;Ljava/util/Map;)V", "")]
    public static unsafe void ScanWithConfiguration(Android.App.Activity activity, IDictionary<string, Java.Lang.Object> configuration)
    {
        // The map is copied to a Java map for the call and released afterwards.
        IntPtr native_configuration = JavaDictionary<string, Java.Lang.Object>.ToLocalJniHandle(configuration);
        try
        {
            // A null activity is passed to Java as null.
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            __args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : activity.Handle);
            __args[1] = new JniArgumentValue(native_configuration);
            // The name and signature must match the Java method exactly, or the lookup fails when
            // the call is made.
            _members.StaticMethods.InvokeVoidMethod("scanWithConfiguration.(Landroid/app/Activity;Ljava/util/Map;)V", __args);
        }
        finally
        {
            // Runs even when the Java call throws, so the local reference to the map is not left
            // behind.
            JNIEnv.DeleteLocalRef(native_configuration);
        }
    }

    [Register("getPromiseResultFromActivityResult", "(Landroid/app/Activity;IILandroid/content/Intent;)Lcom/miritia/scanflow/PromiseResult;", "")]
    public static unsafe PromiseResult GetPromiseResultFromActivityResult(Android.App.Activity activity, int requestCode, int resultCode, Android.Content.Intent data)
    {
        JniArgumentValue* __args = stackalloc JniArgumentValue[4];
        __args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : activity.Handle);
        __args[1] = new JniArgumentValue(requestCode);
        __args[2] = new JniArgumentValue(resultCode);
        __args[3] = new JniArgumentValue((data == null) ? IntPtr.Zero : data.Handle);
        var __rm = _members.StaticMethods.InvokeObjectMethod("getPromiseResultFromActivityResult.(Landroid/app/Activity;IILandroid/content/Intent;)Lcom/miritia/scanflow/PromiseResult;", __args);
        // The wrapper takes over the returned local reference, so nothing is deleted here.
        return GetObject<PromiseResult>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
    }
}
