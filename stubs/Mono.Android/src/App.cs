// Stand-in of the Android host: Activity, Application, dialogs, notifications, alarms and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	/// <summary>
	/// Imitates the Android app classes the app uses. Activities, dialogs, fragments, pending
	/// intents, alarms and notifications are plain objects whose life cycle and delivery the Phone
	/// host drives, and alarms and posted notifications are kept in memory for it.
	/// </summary>
	public enum Result { Canceled = 0, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public bool HardwareAccelerated { get; set; }
		public Content.PM.LaunchMode LaunchMode { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : ContextWrapper
	{
		static Context context;

		public Application() : base(null) { }

		/// <summary>The app's process-wide context.</summary>
		public static Context Context
		{
			get { return context ?? (context = new Application()); }
			set { context = value; }
		}
	}

	/// <summary>A screen. Its life cycle is driven by <see cref="Phone"/>, as the Android system would.</summary>
	public class Activity : ContextWrapper
	{
		internal Phone.Record Record;
		internal bool BackTracking;
		Window window;
		LayoutInflater inflater;
		FragmentManager fragments;

		public Activity() : base(null) { }

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public Window Window => window ??= new Window(this);
		public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get; internal set; }
		/// <summary>
		/// Always false here; on Android it is true while the activity is being destroyed to be
		/// recreated for a configuration change.
		/// </summary>
		public bool IsChangingConfigurations => false;
		public Content.PM.ScreenOrientation RequestedOrientation { get; set; }
		public View CurrentFocus => Window.DecorView.FindFocus();
		public FragmentManager FragmentManager => fragments ??= new FragmentManager(this);

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnLowMemory() { }
		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

		[Obsolete]
		protected virtual Dialog OnCreateDialog(int id) => null;

		/// <summary>Back starts tracking here; the host calls OnBackPressed when the key goes up.</summary>
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back) return false;
			BackTracking = true;
			return true;
		}

		public virtual void OnBackPressed() => Finish();

		public virtual void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater, layoutResID);
		public virtual void SetContentView(View view) => Window.SetContentView(view);

		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

		public virtual void Finish() => Phone.Finish(this);

		public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);
		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			// A result set on an activity the host did not start (no Record) is dropped here;
			// Android keeps the result on any activity.
			if (Record == null) return;
			Record.ResultCode = resultCode;
			Record.ResultData = data;
		}

		/// <summary>
		/// Both do nothing here; on Android the first sets the transition animations and the second
		/// opens a context menu on long press.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }
		public void RegisterForContextMenu(View view) { }

		/// <summary>Runs at once on the UI thread, else queues the action there.</summary>
		public void RunOnUiThread(Action action)
		{
			if (Phone.IsUiThread) action(); else Phone.Post(action);
		}

		public override string ToString() => GetType().Name;
	}

	/// <summary>A floating window with its own view tree, shown over the activity that owns it.</summary>
	public class Dialog : Java.Lang.Object
	{
		Window window;
		bool created;

		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public Window Window => window ??= new Window(Context);
		internal bool IsShowing { get; private set; }
		internal bool Cancelable { get; private set; } = true;
		internal string Title { get; private set; }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }

		/// <summary>
		/// Always reports success here and changes nothing; Android returns whether the feature is
		/// supported.
		/// </summary>
		public bool RequestWindowFeature(int featureId) => true;
		public void SetContentView(int layoutResID) => Window.SetContentView(new LayoutInflater(Context), layoutResID);
		public void SetContentView(View view) => Window.SetContentView(view);
		public void SetTitle(string title) => Title = title;
		public void SetCancelable(bool flag) => Cancelable = flag;
		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

		/// <summary>Creates the dialog on first show and puts it over its activity.</summary>
		public void Show()
		{
			if (!created)
			{
				created = true;
				OnCreate(null);
			}
			IsShowing = true;
			Phone.ShowDialog(this);
		}

		public void Hide()
		{
			IsShowing = false;
		}

		public void Dismiss()
		{
			if (Phone.DismissDialog(this)) IsShowing = false;
		}

		/// <summary>Raised when the user cancels the dialog (back), before it is dismissed.</summary>
		public event EventHandler CancelEvent;

		internal void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		internal virtual void Describe(Screen screen) { }
	}

	public class AlertDialog : Dialog
	{
		internal string Message;
		internal readonly string[] Buttons = new string[2];
		internal readonly EventHandler<DialogClickEventArgs>[] Handlers = new EventHandler<DialogClickEventArgs>[2];
		internal string[] Items;
		internal int CheckedItem = -1;
		internal bool SingleChoice;
		internal EventHandler<DialogClickEventArgs> ItemHandler;

		protected AlertDialog(Context context) : base(context) { }

		public void SetMessage(string message) => Message = message;

		/// <summary>Presses a button (-1 positive, -2 negative) or picks item n (0..).</summary>
		internal void Press(int which)
		{
			if (which >= 0)
			{
				if (SingleChoice) CheckedItem = which;
				ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
				if (!SingleChoice) Dismiss();
				return;
			}
			Handlers[-which - 1]?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		internal override void Describe(Screen screen)
		{
			if (Message != null) screen.Line("  message: " + Message);
			for (int i = 0; Items != null && i < Items.Length; i++) screen.Line("  [" + i + "] " + Items[i] + (SingleChoice && i == CheckedItem ? " (checked)" : ""));
			var names = new[] { "positive", "negative" };
			for (int i = 0; i < 2; i++)
			{
				if (Buttons[i] != null) screen.Line("  button " + names[i] + ": " + Buttons[i]);
			}
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context) { dialog = new AlertDialog(context); }

			public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
			public Builder SetView(int layoutResId) { dialog.SetContentView(layoutResId); return this; }
			public Builder SetView(View view) { dialog.SetContentView(view); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.Items = items;
				dialog.ItemHandler = handler;
				dialog.SingleChoice = true;
				dialog.CheckedItem = checkedItem;
				return this;
			}

			Builder Button(int index, string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.Buttons[index] = text;
				dialog.Handlers[index] = handler;
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call here; Android's Builder makes a new dialog
			/// each time create is called.
			/// </summary>
			public AlertDialog Create() => dialog;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this(context, 0, callBack, year, monthOfYear, dayOfMonth) { }

		public DatePickerDialog(Context context, int theme, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
			dateSet = callBack;
			Buttons[0] = "OK";
			Buttons[1] = "Cancel";
		}

		readonly EventHandler<DateSetEventArgs> dateSet;

		public DatePicker DatePicker { get; }

		/// <summary>The user picks a date and confirms it.</summary>
		internal void Pick(DateTime date)
		{
			DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
			dateSet?.Invoke(this, new DateSetEventArgs(date.Year, date.Month - 1, date.Day));
			Dismiss();
		}

		internal override void Describe(Screen screen)
		{
			screen.Line("  date picker: " + new DateTime(DatePicker.Year, DatePicker.Month + 1, DatePicker.DayOfMonth).ToString("yyyy-MM-dd") + "  (date YYYY-MM-DD)");
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				Month = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; }
			/// <summary>Zero-based month, as Android gives it.</summary>
			public int Month { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, Month + 1, DayOfMonth);
		}
	}

	/// <summary>A fragment; the terminal shows it under the view it was added to.</summary>
	public class Fragment : Java.Lang.Object
	{
		/// <summary>What the terminal shows of the fragment, line by line.</summary>
		protected internal virtual IEnumerable<string> Describe() => Enumerable.Empty<string>();
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;

		internal FragmentManager(Activity activity) { this.activity = activity; }

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity);
	}

	/// <summary>Fragments to add to views of the activity; a commit puts each into its view.</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		readonly Activity activity;
		readonly List<(int id, Fragment fragment)> added = new List<(int, Fragment)>();

		internal FragmentTransaction(Activity activity) { this.activity = activity; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment)
		{
			added.Add((containerViewId, fragment));
			return this;
		}

		public int Commit()
		{
			// Every add is applied at once here; Android runs a committed transaction later on the
			// main thread.
			foreach (var (id, fragment) in added) activity.FindViewById<ViewGroup>(id).Fragment = fragment;
			return 0;
		}
	}

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, Immutable = 0x4000000 }

	/// <summary>An intent handed to the system for later: an activity to open or a receiver to call.</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		PendingIntent(bool broadcast, int requestCode, Intent intent)
		{
			IsBroadcast = broadcast;
			RequestCode = requestCode;
			Intent = intent;
		}

		internal bool IsBroadcast { get; }
		internal int RequestCode { get; }
		internal Intent Intent { get; }

		/// <summary>
		/// The flags are ignored here, so UpdateCurrent, CancelCurrent and Immutable change
		/// nothing, unlike Android.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, requestCode, intent);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, requestCode, intent);

		/// <summary>Same request code and same target (Android's filterEquals ignores extras).</summary>
		internal bool Matches(PendingIntent other) => other != null && other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode
			&& other.Intent.Component == Intent.Component && other.Intent.Action == Intent.Action;

		/// <summary>Delivers the intent: starts the activity or calls the receiver on the UI thread.</summary>
		internal void Send()
		{
			if (!IsBroadcast)
			{
				Application.Context.StartActivity(Intent);
				return;
			}
			var receiver = (BroadcastReceiver)Activator.CreateInstance(Intent.Component);
			Phone.Post(() => receiver.OnReceive(Application.Context, Intent));
		}
	}

	public enum AlarmType { ElapsedRealtime = 3 }

	/// <summary>Holds the alarms the app set; the host fires due ones.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		internal sealed class Alarm
		{
			public long TriggerAtMillis;
			public PendingIntent Operation;
		}

		internal List<Alarm> Alarms { get; } = new List<Alarm>();

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (Alarms)
			{
				Alarms.RemoveAll(a => a.Operation.Matches(operation));
				Alarms.Add(new Alarm { TriggerAtMillis = triggerAtMillis, Operation = operation });
			}
		}

		public void Cancel(PendingIntent operation)
		{
			lock (Alarms) Alarms.RemoveAll(a => a.Operation.Matches(operation));
		}
	}

	public enum NotificationImportance { Default = 3 }

	[Flags]
	public enum NotificationDefaults { All = -1 }

	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// Only the id is kept; name and importance are ignored here, and the light, vibration and
		/// sound methods do nothing, unlike Android.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

		internal string Id { get; }
		public string Description { get; set; }
		public int LightColor { get; set; }

		public void EnableLights(bool lights) { }
		public void EnableVibration(bool vibration) { }
		public void SetVibrationPattern(long[] pattern) { }
		public void SetSound(Android.Net.Uri sound, Media.AudioAttributes audioAttributes) { }
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title { get; private set; }
		internal string Text { get; private set; }
		internal PendingIntent ContentIntent { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			public Builder(Context context) { }
			/// <summary>
			/// The channel id is ignored here, so a notification shows whether or not its channel
			/// exists; Android does not show one whose channel is missing.
			/// </summary>
			public Builder(Context context, string channelId) { }

			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			/// <summary>
			/// The icon is ignored here; Android refuses to post a notification without a valid
			/// small icon.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetDefaults(NotificationDefaults defaults) => this;
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Notification Build() => n;
		}
	}

	/// <summary>Keeps channels and the notifications on the phone's shade (by id).</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

		internal Dictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();

		public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

		public NotificationChannel GetNotificationChannel(string channelId) => channels.TryGetValue(channelId, out var c) ? c : null;
		public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

		public void Notify(int id, Notification notification)
		{
			lock (Posted) Posted[id] = notification;
			Phone.Notice("notification " + id + ": " + notification.Title + " - " + notification.Text);
		}
	}
}
