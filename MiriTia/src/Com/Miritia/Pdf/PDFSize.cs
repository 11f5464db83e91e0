/*
 * Wraps a Java object that holds a width and a height as doubles, reached through JNI. The public
 * constructor creates a new Java instance and attaches it to this wrapper, while the internal
 * constructor wraps a Java reference that already exists. Width and height are read back from the
 * Java object on each access, so the managed side keeps no copy of either value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Com.Miritia.Pdf;

[Register("com/miritia/pdf/PDFSize", DoNotGenerateAcw = true)]
public sealed class PDFSize : Java.Lang.Object
{
    internal static IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

    /// <summary>
    /// Ties the Java class name to this managed type. Every constructor and getter call looks up
    /// its JNI signature through this table, so those signature strings must match the Java
    /// declarations exactly.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/pdf/PDFSize", typeof(PDFSize));
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override JniPeerMembers JniPeerMembers => _members;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override Type ThresholdType => _members.ManagedPeerType;
    internal PDFSize(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    [Register(".ctor", "(DD)V", "")]
    public unsafe PDFSize(double width, double height) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        // A nonzero handle means a Java object is already attached, so no second Java instance is
        // created for this wrapper.
        if (Handle != IntPtr.Zero)
            return;

        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue(width);
        __args[1] = new JniArgumentValue(height);
        const string __id = "(DD)V";
        var __rm = _members.InstanceMethods.StartCreateInstance(__id, GetType(), __args);
        // The handle must be set before FinishCreateInstance, which runs the Java constructor
        // against this wrapper. TransferLocalRef hands the new local reference to the wrapper to
        // manage.
        SetHandle(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        _members.InstanceMethods.FinishCreateInstance(__id, this, __args);
    }

    public unsafe double Height
    {
        [Register("getHeight", "()D", "")]
        get
        {
            // Each read is a separate JNI call on the Java object.
            return _members.InstanceMethods.InvokeAbstractDoubleMethod("getHeight.()D", this, null);
        }
    }

    public unsafe double Width
    {
        [Register("getWidth", "()D", "")]
        get
        {
            return _members.InstanceMethods.InvokeAbstractDoubleMethod("getWidth.()D", this, null);
        }
    }
}
