// Stand-in of the Android host: the phone itself — one UI thread with a queue, the activity stack and its life cycle, dialogs, and the terminal commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
	/// <summary>
	/// Plays the Android system: runs the UI thread ("main") and its queue, starts and finishes activities in the order
	/// Android calls their life-cycle methods, keeps their dialogs, and lets a host program or a test use the screens.
	/// </summary>
	public static class Phone
	{
		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly List<Record> stack = new List<Record>();
		static readonly List<Record> dying = new List<Record>();
		static readonly List<string> notices = new List<string>();
		static readonly HashSet<string> granted = new HashSet<string>();
		static readonly HashSet<string> denied = new HashSet<string>();
		static Thread ui;
		static volatile Activity top;
		static bool running;
		static int background;
		static DateTime lastChange = DateTime.UtcNow;

		/// <summary>How long nothing may happen before the phone counts as idle (lets work from plain Task.Run land).</summary>
		public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(300);

		/// <summary>The longest RunUntilIdle (and so each command) waits.</summary>
		public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

		/// <summary>Also wait until no thread-pool work is queued or running.</summary>
		public static bool WaitForThreadPool { get; set; } = true;

		/// <summary>Exceptions thrown by work on the UI thread (the app would have crashed).</summary>
		public static List<Exception> Crashes { get; } = new List<Exception>();

		/// <summary>Every toast, notification, outside intent and crash line so far.</summary>
		public static List<string> Events { get; } = new List<string>();

		public static bool IsUiThread => Thread.CurrentThread == ui;

		/// <summary>The activity on top, or null when the app is closed.</summary>
		public static Activity Top => top;

		public static IReadOnlyList<Activity> Activities => Invoke(() => stack.Select(r => r.Activity).ToList());

		#region UI thread and queue

		static void EnsureStarted()
		{
			lock (gate)
			{
				if (ui != null) return;
				ui = new Thread(Loop) { Name = "main", IsBackground = true };
				ui.Start();
			}
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			while (true)
			{
				Action action;
				lock (gate)
				{
					while (queue.Count == 0) Monitor.Wait(gate);
					action = queue.Dequeue();
					running = true;
				}
				try
				{
					action();
				}
				catch (Exception e)
				{
					Crash(e);
				}
				finally
				{
					lock (gate)
					{
						running = false;
						lastChange = DateTime.UtcNow;
						Monitor.PulseAll(gate);
					}
				}
			}
		}

		sealed class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		/// <summary>Queues work for the UI thread (Handler.post, runOnUiThread from a worker, await continuations).</summary>
		public static void Post(Action action)
		{
			EnsureStarted();
			lock (gate)
			{
				queue.Enqueue(action);
				lastChange = DateTime.UtcNow;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Runs work on the UI thread and waits for it; exceptions come back to the caller.</summary>
		public static T Invoke<T>(Func<T> func)
		{
			if (IsUiThread) return func();
			T result = default;
			Exception error = null;
			using var done = new ManualResetEventSlim();
			Post(() =>
			{
				try { result = func(); }
				catch (Exception e) { error = e; }
				finally { done.Set(); }
			});
			done.Wait();
			if (error != null) throw new InvalidOperationException(error.Message, error);
			return result;
		}

		public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

		/// <summary>Counts a background job (a web call) until it ends, so RunUntilIdle waits for it.</summary>
		public static void TrackBackground(Task task)
		{
			BeginBackground();
			task.ContinueWith(_ => EndBackground(), TaskScheduler.Default);
		}

		public static void BeginBackground()
		{
			lock (gate)
			{
				background++;
				lastChange = DateTime.UtcNow;
			}
		}

		public static void EndBackground()
		{
			lock (gate)
			{
				background--;
				lastChange = DateTime.UtcNow;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>
		/// Waits until the UI queue is empty, no tracked background work is pending, the thread pool is idle and nothing
		/// happened for <see cref="QuietPeriod"/>. False when <see cref="Timeout"/> (or the given timeout) passed first.
		/// </summary>
		/// <summary>Work of the app's own that the phone also waits for (e.g. its web requests in flight).</summary>
		public static Func<bool> Busy { get; set; }

		public static bool RunUntilIdle(TimeSpan? timeout = null)
		{
			if (IsUiThread) throw new InvalidOperationException("RunUntilIdle cannot run on the UI thread.");
			EnsureStarted();
			var deadline = DateTime.UtcNow + (timeout ?? Timeout);
			lock (gate)
			{
				while (true)
				{
					var now = DateTime.UtcNow;
					bool quiet = queue.Count == 0 && !running && background == 0 && now - lastChange >= QuietPeriod;
					if (Busy?.Invoke() == true) lastChange = now;
					else if (quiet && ThreadPoolIdle()) return true;
					if (now >= deadline) return false;
					Monitor.Wait(gate, 10);
				}
			}
		}

		static int poolBaseline = int.MaxValue;

		/// <summary>
		/// No pool work is queued and no more pool threads are busy than the fewest ever seen busy (threads of the test
		/// runner or the host that block for good), so work started with Task.Run is waited for.
		/// </summary>
		static bool ThreadPoolIdle()
		{
			if (!WaitForThreadPool) return true;
			ThreadPool.GetAvailableThreads(out int available, out _);
			ThreadPool.GetMaxThreads(out int max, out _);
			int busy = max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
			poolBaseline = Math.Min(poolBaseline, busy);
			if (ThreadPool.PendingWorkItemCount == 0 && busy <= poolBaseline) return true;
			lastChange = DateTime.UtcNow;
			return false;
		}

		static void Crash(Exception e)
		{
			lock (Crashes) Crashes.Add(e);
			var frame = e.StackTrace?.Split('\n').FirstOrDefault(l => l.Contains("MelleDor"))?.Trim();
			Notice("crash: " + e.GetType().Name + ": " + e.Message + (frame != null ? " (" + frame + ")" : ""));
		}

		/// <summary>A line for the terminal: a toast, a notification, an outside intent, a crash.</summary>
		public static void Notice(string line)
		{
			lock (notices)
			{
				notices.Add(line);
				Events.Add(line);
			}
		}

		static string TakeNotices()
		{
			lock (notices)
			{
				var text = string.Concat(notices.Select(n => n + "\n"));
				notices.Clear();
				return text;
			}
		}

		#endregion

		#region Activities

		/// <summary>What the system keeps about one activity.</summary>
		internal sealed class Record
		{
			public Activity Activity;
			public Record Caller;
			public int RequestCode = -1;
			public Result ResultCode = Result.Canceled;
			public Intent ResultData;
			public bool NoHistory;
			public State State;
			public readonly List<(int code, Result result, Intent data)> Results = new List<(int, Result, Intent)>();
			public readonly List<Dialog> Dialogs = new List<Dialog>();
		}

		internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

		/// <summary>Starts the app: the activity marked [Activity(MainLauncher = true)] in the given assembly.</summary>
		public static void StartLauncher(Assembly app)
		{
			var launcher = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
				&& t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true)
				?? throw new InvalidOperationException("No activity with [Activity(MainLauncher = true)] in " + app.GetName().Name);
			Start(new Intent(Application.Context, launcher).SetAction("android.intent.action.MAIN").SetFlags(ActivityFlags.NewTask));
		}

		/// <summary>Starts an activity as the launcher or a notification would, then waits until the phone is idle.</summary>
		public static void Start(Intent intent)
		{
			Application.Context.StartActivity(intent);
			RunUntilIdle();
		}

		/// <summary>Called by Context.StartActivity and Activity.StartActivityForResult: the launch runs on the UI queue.</summary>
		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			var type = intent.Component;
			if (type != null && (!typeof(Activity).IsAssignableFrom(type) || type.IsAbstract))
				throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
			Post(() => Launch(from as Activity, intent, requestCode));
		}

		static Record RecordOf(Activity activity) => activity == null ? null : stack.FirstOrDefault(r => r.Activity == activity);

		static void Launch(Activity from, Intent intent, int requestCode)
		{
			var caller = requestCode >= 0 ? RecordOf(from) : null;
			if (intent.Component == null)
			{
				Notice("intent: " + intent);
				var picked = (intent.Extras?.Get("android.intent.extra.INTENT") as Intent ?? intent).Action == Intent.ActionGetContent && Host.GalleryPicture != null
					? new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Host.GalleryPicture))) : null;
				if (caller != null) DeliverLater(caller, requestCode, picked != null ? Result.Ok : Result.Canceled, picked);
				return;
			}
			var type = intent.Component;
			var attribute = type.GetCustomAttribute<ActivityAttribute>(true);
			var flags = intent.Flags;
			var mode = attribute?.LaunchMode ?? Content.PM.LaunchMode.Multiple;
			bool singleTop = flags.HasFlag(ActivityFlags.SingleTop) || mode == Content.PM.LaunchMode.SingleTop;

			if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
			{
				foreach (var r in stack.ToList()) Remove(r, false);
			}
			var existing = stack.LastOrDefault(r => r.Activity.GetType() == type && !r.Activity.IsFinishing);
			if (existing != null)
			{
				if (flags.HasFlag(ActivityFlags.ClearTop) || mode == Content.PM.LaunchMode.SingleTask)
				{
					foreach (var r in stack.Skip(stack.IndexOf(existing) + 1).ToList()) Remove(r, true);
					if (singleTop || mode == Content.PM.LaunchMode.SingleTask)
					{
						Settle(true);
						return;
					}
					Remove(existing, true);
				}
				else if (flags.HasFlag(ActivityFlags.ReorderToFront) || mode == Content.PM.LaunchMode.SingleInstance || (singleTop && existing == stack.Last()))
				{
					stack.Remove(existing);
					stack.Add(existing);
					Settle(true);
					return;
				}
			}

			var previous = stack.LastOrDefault();
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			activity.Title = ResourceTable.Text(attribute?.Label) ?? type.Name;
			var record = new Record
			{
				Activity = activity,
				Caller = caller,
				RequestCode = caller != null ? requestCode : -1,
				NoHistory = attribute?.NoHistory == true || flags.HasFlag(ActivityFlags.NoHistory)
			};
			activity.Record = record;
			stack.Add(record);
			if (previous != null && previous.NoHistory) Remove(previous, true);
			Settle();
		}

		/// <summary>Called by Activity.Finish: the activity is marked finishing now and leaves the stack on the UI queue.</summary>
		internal static void Finish(Activity activity)
		{
			if (activity.IsFinishing) return;
			activity.IsFinishing = true;
			Post(() =>
			{
				var record = RecordOf(activity);
				if (record == null) return;
				Remove(record, true);
				Settle();
			});
		}

		/// <summary>Takes a record off the stack; it is paused, stopped and destroyed by the next Settle.</summary>
		static void Remove(Record record, bool sendResult)
		{
			record.Activity.IsFinishing = true;
			stack.Remove(record);
			dying.Add(record);
			if (sendResult && record.Caller != null && stack.Contains(record.Caller))
				record.Caller.Results.Add((record.RequestCode, record.ResultCode, record.ResultData));
			foreach (var d in record.Dialogs.ToList()) d.Dismiss();
		}

		/// <summary>A result from outside the app (or an intent nobody handles) reaches the caller: pause, result, resume.</summary>
		static void DeliverLater(Record caller, int requestCode, Result result, Intent data)
		{
			Post(() =>
			{
				if (!stack.Contains(caller)) return;
				caller.Results.Add((requestCode, result, data));
				if (caller.State == State.Resumed)
				{
					caller.Activity.OnPause();
					caller.State = State.Paused;
				}
				Settle();
			});
		}

		/// <summary>
		/// Brings every activity to the state Android would: the others are paused first, then the top one is created,
		/// started, given its results and resumed, then the covered ones are stopped and the finished ones destroyed.
		/// </summary>
		static void Settle(bool pauseTop = false)
		{
			var top = stack.LastOrDefault();
			Phone.top = top?.Activity;
			foreach (var r in stack.Where(r => r != top).Concat(dying).ToList())
			{
				if (r.State == State.Resumed)
				{
					r.State = State.Paused;
					r.Activity.OnPause();
				}
			}
			if (top != null)
			{
				var a = top.Activity;
				if (top.State == State.Resumed && pauseTop)
				{
					top.State = State.Paused;
					a.OnPause();
				}
				if (top.State == State.New)
				{
					top.State = State.Created;
					a.OnCreate(null);
				}
				if (!a.IsFinishing && (top.State == State.Created || top.State == State.Stopped))
				{
					top.State = State.Started;
					a.OnStart();
				}
				if (!a.IsFinishing && (top.State == State.Started || top.State == State.Paused))
				{
					foreach (var (code, result, data) in top.Results.ToList())
					{
						top.Results.RemoveAt(0);
						a.OnActivityResult(code, result, data);
					}
					top.State = State.Resumed;
					a.OnResume();
				}
			}
			foreach (var r in stack.Where(r => r != top && (r.State == State.Started || r.State == State.Paused)).ToList())
			{
				r.State = State.Stopped;
				r.Activity.OnStop();
			}
			foreach (var r in dying.ToList())
			{
				dying.Remove(r);
				if (r.State == State.Started || r.State == State.Paused) r.Activity.OnStop();
				r.State = State.Destroyed;
				r.Activity.IsDestroyed = true;
				r.Activity.OnDestroy();
			}
		}

		/// <summary>Closes the app and forgets everything the phone held (for a fresh test).</summary>
		public static void Reset()
		{
			Invoke(() =>
			{
				foreach (var r in stack.ToList()) Remove(r, false);
				Settle();
			});
			RunUntilIdle();
			lock (notices) notices.Clear();
			lock (Crashes) Crashes.Clear();
			lock (granted) { granted.Clear(); denied.Clear(); }
			var shade = NotificationManager.FromContext(Application.Context);
			lock (shade.Posted) shade.Posted.Clear();
			var alarms = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
			lock (alarms.Alarms) alarms.Alarms.Clear();
			Events.Clear();
		}

		internal static bool IsGranted(string permission)
		{
			lock (granted) return granted.Contains(permission);
		}

		/// <summary>Whether the user denied a request for the permission and it is not granted (Android then wants a rationale).</summary>
		internal static bool WasDenied(string permission)
		{
			lock (granted) return denied.Contains(permission) && !granted.Contains(permission);
		}

		internal static bool RequestPermission(string permission)
		{
			lock (granted)
			{
				if (Host.GrantPermissions) granted.Add(permission); else denied.Add(permission);
				return granted.Contains(permission);
			}
		}

		/// <summary>Calls the receivers of alarms that are due (all set alarms when <paramref name="all"/>); returns how many fired. Off the UI thread it then waits until the phone is idle.</summary>
		public static int FireAlarms(bool all = false)
		{
			var alarms = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
			List<AlarmManager.Alarm> due;
			lock (alarms.Alarms)
			{
				long elapsed = OS.SystemClock.ElapsedRealtime();
				due = alarms.Alarms.Where(a => all || a.TriggerAtMillis <= elapsed).ToList();
				alarms.Alarms.RemoveAll(due.Contains);
			}
			foreach (var a in due) a.Operation.Send();
			if (!IsUiThread) RunUntilIdle();
			return due.Count;
		}

		/// <summary>The user taps a notification on the shade: its content intent is sent. Off the UI thread it then waits until the phone is idle.</summary>
		public static void OpenNotification(int id)
		{
			var manager = NotificationManager.FromContext(Application.Context);
			Notification notification;
			lock (manager.Posted)
			{
				if (!manager.Posted.Remove(id, out notification)) throw new InvalidOperationException("No notification " + id);
			}
			notification.ContentIntent?.Send();
			if (!IsUiThread) RunUntilIdle();
		}

		#endregion

		#region Dialogs

		internal static void ShowDialog(Dialog dialog)
		{
			var owner = RecordOf(dialog.Context as Activity) ?? stack.LastOrDefault();
			if (owner != null && !owner.Dialogs.Contains(dialog)) owner.Dialogs.Add(dialog);
		}

		internal static bool DismissDialog(Dialog dialog)
		{
			bool removed = false;
			foreach (var r in stack.Concat(dying)) removed |= r.Dialogs.Remove(dialog);
			return removed;
		}

		static Dialog OpenDialog => stack.LastOrDefault()?.Dialogs.LastOrDefault(d => d.IsShowing);

		#endregion

		#region Commands

		public const string Help = "commands: show | tap ID [N] | type ID TEXT | check ID | date YYYY-MM-DD | button positive|negative|N | back | menu | home | resume"
			+ " | alarms [all] | notification ID | web EVENT JSON | quit";

		/// <summary>Raises an event from the web app in a web view to the app (JsBridge.RaiseEvent), for the "web" command; set by the host.</summary>
		public static Func<Webkit.WebView, string, string, Task> WebEvent { get; set; }

		/// <summary>The top screen as text (see <see cref="Screen"/>).</summary>
		public static string Show() => Invoke(() => Screen.Render(stack.LastOrDefault()?.Activity, OpenDialog));

		/// <summary>
		/// Runs one terminal command once the phone is idle, waits until it is idle again, and returns what appeared meanwhile
		/// (toasts, notifications, outside intents, crashes) — for "show", followed by the screen.
		/// </summary>
		public static string Execute(string command)
		{
			RunUntilIdle();
			var words = (command ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string reply;
			try
			{
				reply = words.Length == 0 ? "" : Invoke(() => Run(words));
			}
			catch (InvalidOperationException e) when (e.InnerException != null)
			{
				Crash(e.InnerException);
				reply = null;
			}
			if (!RunUntilIdle()) reply += (reply == null ? "" : "\n") + "(still busy after " + Timeout.TotalSeconds + " s)";
			var text = TakeNotices() + (string.IsNullOrEmpty(reply) ? "" : reply.TrimEnd('\n') + "\n");
			return text;
		}

		static string Run(string[] w)
		{
			var top = stack.LastOrDefault();
			var dialog = OpenDialog;
			switch (w[0].ToLowerInvariant())
			{
				case "show":
					return Screen.Render(top?.Activity, dialog);
				case "quit":
					foreach (var r in stack.ToList()) Remove(r, false);
					Settle();
					return "bye";
				case "back":
					return Back(top, dialog);
				case "menu":
					if (top == null) return "the app is closed";
					top.Activity.OnKeyDown(Keycode.Menu, new KeyEvent(KeyEventActions.Down, Keycode.Menu));
					return null;
				case "home":
					if (top == null) return "the app is closed";
					if (top.State == State.Resumed)
					{
						top.State = State.Paused;
						top.Activity.OnPause();
					}
					if (top.State == State.Paused)
					{
						top.State = State.Stopped;
						top.Activity.OnStop();
					}
					return null;
				case "resume":
					if (top == null) return "the app is closed";
					Settle();
					return null;
				case "alarms":
					return FireAlarms(w.Length > 1 && w[1] == "all") + " alarm(s) fired";
				case "notification":
					if (w.Length < 2 || !int.TryParse(w[1], out var id)) return "usage: notification ID";
					try
					{
						OpenNotification(id);
					}
					catch (InvalidOperationException e)
					{
						return e.Message;
					}
					return null;
				case "web":
					var web = top == null ? null : Screen.Visible(top.Activity.Window.DecorView).OfType<Webkit.WebView>().FirstOrDefault(v => v.JavascriptInterfaces.Count > 0);
					if (web == null) return "no web view with a bridge";
					if (w.Length < 2) return "usage: web EVENT JSON";
					WebEvent(web, w[1], w.Length > 2 ? w[2] : "{}");
					return null;
				case "date":
					if (dialog is not DatePickerDialog picker) return "no date picker is open";
					if (w.Length < 2 || !DateTime.TryParseExact(w[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return "usage: date YYYY-MM-DD";
					picker.Pick(date);
					return null;
				case "button":
					if (dialog is not AlertDialog alert) return "no dialog with buttons is open";
					if (w.Length < 2) return "usage: button positive|negative|N";
					int which = w[1] switch { "positive" => -1, "negative" => -2, _ => int.TryParse(w[1], out var n) ? n : int.MinValue };
					if (which == int.MinValue || (which < 0 && alert.Buttons[-which - 1] == null) || (which >= 0 && (alert.Items == null || which >= alert.Items.Length)))
						return "the dialog has no " + w[1];
					alert.Press(which);
					return null;
				case "tap":
				case "type":
				case "check":
					if (top == null) return "the app is closed";
					if (w.Length < 2) return "usage: " + w[0] + " ID";
					return ViewCommand(w[0].ToLowerInvariant(), w[1], w.Length > 2 ? w[2] : null, top.Activity, dialog);
				default:
					return Help;
			}
		}

		static string Back(Record top, Dialog dialog)
		{
			if (top == null) return "the app is closed";
			if (dialog != null)
			{
				if (dialog.Cancelable) dialog.Cancel();
				return dialog.Cancelable ? null : "the dialog cannot be cancelled";
			}
			var drawer = Screen.Visible(top.Activity.Window.DecorView).OfType<AndroidX.DrawerLayout.Widget.DrawerLayout>().FirstOrDefault(d => d.IsOpen);
			if (drawer != null)
			{
				drawer.Close();
				return null;
			}
			var activity = top.Activity;
			activity.BackTracking = false;
			activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			if (activity.BackTracking)
			{
				activity.BackTracking = false;
				activity.OnBackPressed();
			}
			return null;
		}

		static string ViewCommand(string verb, string idName, string arg, Activity activity, Dialog dialog)
		{
			int index = -1;
			if (verb == "tap" && arg != null && !int.TryParse(arg, out index)) return "usage: tap ID [N]";
			var root = dialog != null ? dialog.Window.DecorView : activity.Window.DecorView;
			var matches = Screen.Visible(root).Where(v => Screen.Name(v) == idName).ToList();
			if (matches.Count == 0 && dialog == null && FormsHost.TryCommand(verb, idName, index, arg, activity, out var reply)) return reply;
			if (matches.Count == 0) return "no visible view " + idName + (dialog != null ? " in the dialog" : "");
			var view = matches[0];
			if (verb == "tap" && index >= 0)
			{
				if (view is AdapterView list)
				{
					if (index >= list.Rows.Count) return idName + " has " + list.Rows.Count + " items";
					list.TapRow(index);
					return null;
				}
				if (index >= matches.Count) return "there are " + matches.Count + " views " + idName;
				view = matches[index];
			}
			if (!view.Enabled) return idName + " is disabled";
			switch (verb)
			{
				case "type":
					if (view is NumberPicker picker && int.TryParse(arg, out var number))
					{
						picker.Value = number;
						return null;
					}
					if (view is not TextView text) return idName + " is not a text field";
					text.RequestFocus();
					text.Text = arg ?? "";
					return null;
				case "check":
					if (view is not CompoundButton button) return idName + " cannot be checked";
					button.PerformClick();
					return null;
				default:
					return Tap(view) ? null : "nothing happens";
			}
		}

		/// <summary>A touch goes to the view, or up to the first parent that handles clicks; a tap in a list row taps the row.</summary>
		static bool Tap(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
			{
				if (v is CompoundButton || v.HasClickHandler)
				{
					v.RequestFocus();
					v.PerformClick();
					return true;
				}
				if (v.Parent is AdapterView list)
				{
					list.TapRow(list.Rows.ToList().IndexOf(v));
					return true;
				}
			}
			return false;
		}

		#endregion
	}

	/// <summary>The text rendering of a screen for the terminal.</summary>
	internal sealed class Screen
	{
		readonly StringBuilder text = new StringBuilder();

		public void Line(string line) => text.AppendLine(line);

		public static string Render(Activity activity, Dialog dialog)
		{
			if (activity == null) return "(the app is closed)";
			var s = new Screen();
			s.Line("== " + activity.GetType().Name + (string.IsNullOrEmpty(activity.Title) ? "" : "  \"" + activity.Title + "\""));
			s.Views(activity.Window.DecorView);
			if (dialog != null)
			{
				s.Line("-- " + dialog.GetType().Name + (dialog.Title != null ? "  \"" + dialog.Title + "\"" : ""));
				dialog.Describe(s);
				s.Views(dialog.Window.DecorView);
			}
			return s.text.ToString();
		}

		void Views(View root)
		{
			var seen = new Dictionary<string, int>();
			foreach (var view in Visible(root))
			{
				if (view is PageView page)
				{
					FormsHost.Render(this, page);
					continue;
				}
				var name = Name(view);
				// A table row made in code (no ids in it) shows as a list row does: its position and texts.
				if (name == null && view is TableRow row && !Visible(row).Skip(1).Any(v => Name(v) != null))
					Line("    [" + ((ViewGroup)row.Parent).IndexOfChild(row) + "] " + string.Join(" | ", Texts(row)));
				if (name == null || view.Id == Android.Resource.Id.Content && view is AndroidX.AppCompat.Widget.ContentFrameLayout) continue;
				seen[name] = seen.TryGetValue(name, out var n) ? n + 1 : 0;
				var label = seen[name] == 0 ? name : name + " " + seen[name];
				var state = view.Describe();
				Line("  " + label + "  " + view.GetType().Name + (state.Length > 0 ? "  " + state : "") + (view.Enabled ? "" : "  (disabled)"));
				if (view is AdapterView list)
				{
					for (int i = 0; i < list.Rows.Count; i++) Line("    [" + i + "] " + string.Join(" | ", Texts(list.Rows[i])));
				}
				foreach (var line in (view as ViewGroup)?.Fragment?.Describe() ?? Enumerable.Empty<string>()) Line("    " + line);
			}
		}

		/// <summary>A view's id name; a list or a tappable view made in code without an id goes by its class name (e.g. ListView).</summary>
		public static string Name(View view) => view.Id != -1 ? ResourceTable.IdName(view.Id) : view is AdapterView || view.HasClickHandler ? view.GetType().Name : null;

		/// <summary>The visible views of a tree, depth first (list rows excluded).</summary>
		public static IEnumerable<View> Visible(View root)
		{
			if (root == null || root.Visibility != ViewStates.Visible) yield break;
			yield return root;
			if (root is not ViewGroup group || root is AdapterView) yield break;
			foreach (var child in group.VisibleChildren.ToList())
			{
				foreach (var v in Visible(child)) yield return v;
			}
		}

		/// <summary>The non-empty texts of the visible text views in a tree.</summary>
		public static IEnumerable<string> Texts(View root) =>
			Visible(root).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrWhiteSpace(t));
	}
}
