/*
 * Binds the scanning SDK's entry class, whose two static Java methods are called through JNI. Init
 * passes an activity and the licence key as a new Java string; ScanWithConfiguration passes an
 * activity and a ScanConfiguration's own Java object to open the scanner.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace MiriTia.Scanflow;

/// <summary>
/// The SDK's entry point: Init checks the licence key, ScanWithConfiguration opens the scanner.
/// </summary>
[Register("com/miritia/scanflow/ScanFlow", DoNotGenerateAcw = true)]
public sealed class ScanFlow : Java.Lang.Object
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// Caches the Java class and the static method lookups for both calls.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanFlow", typeof(ScanFlow));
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
    /// Used only if the runtime wraps a Java ScanFlow object; both methods here are static and need
    /// no instance.
    /// </summary>
    internal ScanFlow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    [Register("init", "(Landroid/app/Activity;Ljava/lang/String;)V", "")]
    public static unsafe void Init(Android.App.Activity activity, string licenseKey)
    {
        // A refused key comes back as the Java exception the SDK throws.
        var native_licenseKey = JNIEnv.NewString(licenseKey);
        // The Java string is freed in the finally block, so it is released even when init throws.
        try
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            // A null activity reaches Java as null.
            __args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : activity.Handle);
            __args[1] = new JniArgumentValue(native_licenseKey);
            _members.StaticMethods.InvokeVoidMethod("init.(Landroid/app/Activity;Ljava/lang/String;)V", __args);
        }
        finally
        {
            JNIEnv.DeleteLocalRef(native_licenseKey);
        }
    }

    [Register("scanWithConfiguration", "(Landroid/app/Activity;Lcom/miritia/scanflow/ScanConfiguration;)V", "")]
    public static unsafe void ScanWithConfiguration(Android.App.Activity activity, ScanConfiguration configuration)
    {
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : activity.Handle);
        // Unlike the map overload in PluginBridge, no new reference is made here: the
        // configuration's own handle is passed, so there is nothing to delete afterwards.
        __args[1] = new JniArgumentValue((configuration == null) ? IntPtr.Zero : configuration.Handle);
        _members.StaticMethods.InvokeVoidMethod("scanWithConfiguration.(Landroid/app/Activity;Lcom/miritia/scanflow/ScanConfiguration;)V", __args);
    }
}
