/*
 * Wraps the Java scan configuration and its two nested types, Source and OcrConfiguration, so
 * managed code can fill a configuration for ScanFlow.ScanWithConfiguration. Each property getter
 * and setter is a JNI call on the Java object; nothing is stored on the managed side, so a value
 * read back is whatever the Java object holds at that moment. The public constructors create new
 * Java objects, while the internal ones wrap Java objects the runtime already has, such as those
 * the getters return. Each of the three types keeps its own member table keyed by its Java class
 * name.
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
/// What a scan uses: its source (the camera) and the OCR settings.
/// </summary>
[Register("com/miritia/scanflow/ScanConfiguration", DoNotGenerateAcw = true)]
public sealed class ScanConfiguration : Java.Lang.Object
{
    /// <summary>
    /// The JNI class reference, read from the cached peer type.
    /// </summary>
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// Serves only ScanConfiguration's own methods; Source and OcrConfiguration keep their own
    /// tables.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration", typeof(ScanConfiguration));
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
    /// Used by GetObject when a Java ScanConfiguration is wrapped rather than created.
    /// </summary>
    internal ScanConfiguration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    /// <summary>
    /// Creates the Java object through its no-argument constructor.
    /// </summary>
    [Register(".ctor", "()V", "")]
    public unsafe ScanConfiguration() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        // A handle already set means the Java object exists and this wrapper is being attached to
        // it, so no second Java object is created.
        if (Handle != IntPtr.Zero)
            return;

        const string __id = "()V";
        // StartCreateInstance makes the Java object for the "()V" constructor, SetHandle binds
        // this wrapper to it, and FinishCreateInstance completes the construction; the three calls
        // must stay in this order.
        var __rm = _members.InstanceMethods.StartCreateInstance(__id, GetType(), null);
        SetHandle(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        _members.InstanceMethods.FinishCreateInstance(__id, this, null);
    }

    public unsafe Source ScanSource
    {
        [Register("getScanSource", "()Lcom/miritia/scanflow/ScanConfiguration$Source;", "")]
        get
        {
            // Each read is a new JNI call returning a new local reference, which GetObject takes
            // over; a Java null gives null.
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod("getScanSource.()Lcom/miritia/scanflow/ScanConfiguration$Source;", this, null);
            return GetObject<Source>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
        [Register("setScanSource", "(Lcom/miritia/scanflow/ScanConfiguration$Source;)V", "")]
        set
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            // Assigning null passes Java null to the setter.
            __args[0] = new JniArgumentValue((value == null) ? IntPtr.Zero : value.Handle);
            // The signature names the nested Source type with "$"; it must match the Java method,
            // or the call fails.
            _members.InstanceMethods.InvokeVirtualVoidMethod("setScanSource.(Lcom/miritia/scanflow/ScanConfiguration$Source;)V", this, __args);
        }
    }

    public unsafe OcrConfiguration ScanOcrConfiguration
    {
        [Register("getScanOcrConfiguration", "()Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;", "")]
        get
        {
            // Wraps the Java OcrConfiguration through its internal constructor.
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod("getScanOcrConfiguration.()Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;", this, null);
            return GetObject<OcrConfiguration>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
        [Register("setScanOcrConfiguration", "(Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;)V", "")]
        set
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            __args[0] = new JniArgumentValue((value == null) ? IntPtr.Zero : value.Handle);
            _members.InstanceMethods.InvokeVirtualVoidMethod("setScanOcrConfiguration.(Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;)V", this, __args);
        }
    }

    /// <summary>
    /// Binds the Java enum of scan sources; no Java wrapper class is generated.
    /// </summary>
    [Register("com/miritia/scanflow/ScanConfiguration$Source", DoNotGenerateAcw = true)]
    public sealed class Source : Java.Lang.Enum
    {
        /// <summary>
        /// Reads the Java enum's static CAMERA field on every access and wraps the reference it
        /// returns.
        /// </summary>
        [Register("CAMERA")]
        public static Source Camera => GetObject<Source>(_members.StaticFields.GetObjectValue("CAMERA.Lcom/miritia/scanflow/ScanConfiguration$Source;").Handle, JniHandleOwnership.TransferLocalRef);

        internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

        /// <summary>
        /// Keyed by the nested class's binary name with "$", the form JNI uses for inner classes.
        /// </summary>
        private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration$Source", typeof(Source));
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
        /// Managed code has no public constructor here; it gets Source values through static
        /// members such as Camera.
        /// </summary>
        internal Source(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>
    /// The OCR settings: the languages to read and the folder of their trained data.
    /// </summary>
    [Register("com/miritia/scanflow/ScanConfiguration$OcrConfiguration", DoNotGenerateAcw = true)]
    public sealed class OcrConfiguration : Java.Lang.Object
    {
        internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

        private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration$OcrConfiguration", typeof(OcrConfiguration));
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
        /// Used by GetObject, e.g. when ScanConfiguration.ScanOcrConfiguration returns the Java
        /// object.
        /// </summary>
        internal OcrConfiguration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Creates the Java object through its no-argument constructor.
        /// </summary>
        [Register(".ctor", "()V", "")]
        public unsafe OcrConfiguration() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Same guard as ScanConfiguration's constructor: with a handle present, the Java
            // object already exists.
            if (Handle != IntPtr.Zero)
                return;

            const string __id = "()V";
            // Same three steps as ScanConfiguration: create, bind the handle, then finish the
            // "()V" constructor.
            var __rm = _members.InstanceMethods.StartCreateInstance(__id, GetType(), null);
            SetHandle(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance(__id, this, null);
        }

        public unsafe IList<Java.Lang.String> Languages
        {
            [Register("getLanguages", "()Ljava/util/List;", "")]
            get
            {
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod("getLanguages.()Ljava/util/List;", this, null);
                return (Java.Lang.String[])JNIEnv.GetArray(__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof(Java.Lang.String));
            }
            [Register("setLanguages", "(Ljava/util/List;)V", "")]
            set
            {
                // The list is copied to a Java list for the call and released afterwards.
                IntPtr native_value = JNIEnv.ToLocalJniHandle(value);
                // The try holds only the Java call, so the list reference is freed even when that
                // call throws.
                try
                {
                    JniArgumentValue* __args = stackalloc JniArgumentValue[1];
                    __args[0] = new JniArgumentValue(native_value);
                    _members.InstanceMethods.InvokeVirtualVoidMethod("setLanguages.(Ljava/util/List;)V", this, __args);
                }
                finally
                {
                    JNIEnv.DeleteLocalRef(native_value);
                }
            }
        }

        public unsafe Java.IO.File LanguagesDirectory
        {
            [Register("getLanguagesDirectory", "()Ljava/io/File;", "")]
            get
            {
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod("getLanguagesDirectory.()Ljava/io/File;", this, null);
                return GetObject<Java.IO.File>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setLanguagesDirectory", "(Ljava/io/File;)V", "")]
            set
            {
                JniArgumentValue* __args = stackalloc JniArgumentValue[1];
                // Assigning null passes Java null for the folder.
                __args[0] = new JniArgumentValue((value == null) ? IntPtr.Zero : value.Handle);
                _members.InstanceMethods.InvokeVirtualVoidMethod("setLanguagesDirectory.(Ljava/io/File;)V", this, __args);
            }
        }
    }
}
