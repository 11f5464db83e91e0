using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace MiriTia.Scanflow
{
	[Register("com/miritia/scanflow/ScanFlow", DoNotGenerateAcw = true)]
	public sealed class ScanFlow : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanFlow", typeof(ScanFlow));
		public static unsafe void Init(Android.App.Activity activity, string licenseKey)
		{
			var native_key = JNIEnv.NewString(licenseKey);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue[2];
				__args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : ((Java.Lang.Object)activity).Handle);
				__args[1] = new JniArgumentValue(native_key);
				_members.StaticMethods.InvokeVoidMethod("init.(Landroid/app/Activity;Ljava/lang/String;)V", __args);
			} finally { JNIEnv.DeleteLocalRef(native_key); }
		}
		public static unsafe void ScanWithConfiguration(Android.App.Activity activity, ScanConfiguration configuration)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue[2];
			__args[0] = new JniArgumentValue((activity == null) ? IntPtr.Zero : ((Java.Lang.Object)activity).Handle);
			__args[1] = new JniArgumentValue((configuration == null) ? IntPtr.Zero : configuration.Handle);
			_members.StaticMethods.InvokeVoidMethod("scanWithConfiguration.(Landroid/app/Activity;Lcom/miritia/scanflow/ScanConfiguration;)V", __args);
		}
	}
	[Register("com/miritia/scanflow/ScanConfiguration", DoNotGenerateAcw = true)]
	public sealed class ScanConfiguration : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration", typeof(ScanConfiguration));
		internal ScanConfiguration(IntPtr r, JniHandleOwnership t) : base(r, t) {}
		public unsafe ScanConfiguration() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero) return;
			var rm = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
			SetHandle(rm.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance("()V", this, null);
		}
		public unsafe Source ScanSource {
			get => GetObject<Source>(_members.InstanceMethods.InvokeVirtualObjectMethod("getScanSource.()Lcom/miritia/scanflow/ScanConfiguration$Source;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			set { JniArgumentValue* a = stackalloc JniArgumentValue[1]; a[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle); _members.InstanceMethods.InvokeVirtualVoidMethod("setScanSource.(Lcom/miritia/scanflow/ScanConfiguration$Source;)V", this, a); }
		}
		public unsafe OcrConfiguration ScanOcrConfiguration {
			get => GetObject<OcrConfiguration>(_members.InstanceMethods.InvokeVirtualObjectMethod("getScanOcrConfiguration.()Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			set { JniArgumentValue* a = stackalloc JniArgumentValue[1]; a[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle); _members.InstanceMethods.InvokeVirtualVoidMethod("setScanOcrConfiguration.(Lcom/miritia/scanflow/ScanConfiguration$OcrConfiguration;)V", this, a); }
		}
		[Register("com/miritia/scanflow/ScanConfiguration$Source", DoNotGenerateAcw = true)]
		public sealed class Source : Java.Lang.Enum
		{
			static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration$Source", typeof(Source));
			internal Source(IntPtr r, JniHandleOwnership t) : base(r, t) {}
			public static Source Camera => GetObject<Source>(_members.StaticFields.GetObjectValue("CAMERA.Lcom/miritia/scanflow/ScanConfiguration$Source;").Handle, JniHandleOwnership.TransferLocalRef);
		}
		[Register("com/miritia/scanflow/ScanConfiguration$OcrConfiguration", DoNotGenerateAcw = true)]
		public sealed class OcrConfiguration : Java.Lang.Object
		{
			static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/ScanConfiguration$OcrConfiguration", typeof(OcrConfiguration));
			internal OcrConfiguration(IntPtr r, JniHandleOwnership t) : base(r, t) {}
			public unsafe OcrConfiguration() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (Handle != IntPtr.Zero) return;
				var rm = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
				SetHandle(rm.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance("()V", this, null);
			}
			public unsafe IList<Java.Lang.String> Languages {
				get => (Java.Lang.String[])JNIEnv.GetArray(_members.InstanceMethods.InvokeVirtualObjectMethod("getLanguages.()Ljava/util/List;", this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof(Java.Lang.String));
				set { var h = JNIEnv.ToLocalJniHandle(value); try { JniArgumentValue* a = stackalloc JniArgumentValue[1]; a[0] = new JniArgumentValue(h); _members.InstanceMethods.InvokeVirtualVoidMethod("setLanguages.(Ljava/util/List;)V", this, a);} finally { JNIEnv.DeleteLocalRef(h);} }
			}
			public unsafe Java.IO.File LanguagesDirectory {
				get => GetObject<Java.IO.File>(_members.InstanceMethods.InvokeVirtualObjectMethod("getLanguagesDirectory.()Ljava/io/File;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
				set { JniArgumentValue* a = stackalloc JniArgumentValue[1]; a[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle); _members.InstanceMethods.InvokeVirtualVoidMethod("setLanguagesDirectory.(Ljava/io/File;)V", this, a); }
			}
		}
	}
	[Register("com/miritia/scanflow/PluginBridge", DoNotGenerateAcw = true)]
	public sealed class PluginBridge : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/PluginBridge", typeof(PluginBridge));
		public static unsafe void ScanWithConfiguration(Android.App.Activity activity, IDictionary<string, Java.Lang.Object> configuration)
		{
			var h = JavaDictionary<string, Java.Lang.Object>.ToLocalJniHandle(configuration);
			try {
				JniArgumentValue* a = stackalloc JniArgumentValue[2];
				a[0] = new JniArgumentValue(activity?.Handle ?? IntPtr.Zero); a[1] = new JniArgumentValue(h);
				_members.StaticMethods.InvokeVoidMethod("scanWithConfiguration.(Landroid/app/Activity;Ljava/util/Map;)V", a);
			} finally { JNIEnv.DeleteLocalRef(h); }
		}
		public static unsafe PromiseResult GetPromiseResultFromActivityResult(Android.App.Activity activity, int requestCode, int resultCode, Android.Content.Intent data)
		{
			JniArgumentValue* a = stackalloc JniArgumentValue[4];
			a[0] = new JniArgumentValue(activity?.Handle ?? IntPtr.Zero); a[1] = new JniArgumentValue(requestCode); a[2] = new JniArgumentValue(resultCode); a[3] = new JniArgumentValue(data?.Handle ?? IntPtr.Zero);
			return GetObject<PromiseResult>(_members.StaticMethods.InvokeObjectMethod("getPromiseResultFromActivityResult.(Landroid/app/Activity;IILandroid/content/Intent;)Lcom/miritia/scanflow/PromiseResult;", a).Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
	[Register("com/miritia/scanflow/PromiseResult", DoNotGenerateAcw = true)]
	public sealed class PromiseResult : Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("com/miritia/scanflow/PromiseResult", typeof(PromiseResult));
		internal PromiseResult(IntPtr r, JniHandleOwnership t) : base(r, t) {}
		public unsafe bool IsError => _members.InstanceMethods.InvokeVirtualBooleanMethod("isError.()Z", this, null);
		public unsafe string ErrorMessage => JNIEnv.GetString(_members.InstanceMethods.InvokeVirtualObjectMethod("getErrorMessage.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		public unsafe IDictionary<string, Java.Lang.Object> Result => JavaDictionary<string, Java.Lang.Object>.FromJniHandle(_members.InstanceMethods.InvokeVirtualObjectMethod("getResult.()Ljava/util/Map;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
	}
}
