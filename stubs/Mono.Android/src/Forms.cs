// Stand-in of the Android host (Xamarin.Forms platform part): Forms.Init, pages hosted as support fragments, alerts as the phone's dialogs, and the page elements for show/tap/type/check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AContext = Android.Content.Context;

namespace Xamarin.Forms
{
	/// <summary>Xamarin.Forms' Android start-up: gives Device its platform services on the stand-in phone.</summary>
	public static class Forms
	{
		static readonly object subscriber = new object();

		public static bool IsInitialized { get; private set; }

		/// <summary>Safe to call from every activity: the first call sets Forms up, later ones do nothing.</summary>
		public static void Init(AContext activity, Android.OS.Bundle bundle)
		{
			if (IsInitialized) return;
			IsInitialized = true;
			Device.PlatformServices = new Android.StandIn.FormsServices();
			Device.Info = new Android.StandIn.FormsDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, Android.StandIn.FormsResources>();
			MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, Android.StandIn.FormsHost.ShowAlert);
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public static class PageExtensions
	{
		/// <summary>The page as a fragment; a transaction that places it puts the page on the screen (appearing, show, tap).</summary>
		public static global::AndroidX.Fragment.App.Fragment CreateSupportFragment(this ContentPage view, AContext context)
		{
			if (!Forms.IsInitialized) throw new InvalidOperationException("call Forms.Init() before this");
			if (!(view.RealParent is Application)) view.Parent = Application.Current ?? new Application();
			view.IsPlatformEnabled = true;
			return new global::Android.StandIn.PageFragment(view, context);
		}
	}

	public static class ContextExtensions
	{
		public static global::AndroidX.Fragment.App.FragmentManager GetFragmentManager(this AContext context) =>
			(context as global::AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager
			?? throw new InvalidOperationException("The context is not a FragmentActivity: " + context);
	}

	public static class ColorExtensions
	{
		public static Color ToColor(this global::Android.Graphics.Color color) => Color.FromRgba(color.R, color.G, color.B, color.A);
	}

	/// <summary>Registered by the app for CheckBox; the stand-in draws nothing.</summary>
	public class CheckBoxRenderer { }

	/// <summary>Registered by the app for RadioButton; the stand-in draws nothing.</summary>
	public class RadioButtonRenderer { }
}

namespace Android.StandIn
{
	/// <summary>Device.PlatformServices: the main thread is the phone's UI thread and queue.</summary>
	sealed class FormsServices : IPlatformServices
	{
		public bool IsInvokeRequired => !Phone.IsUiThread;
		public string RuntimePlatform => Device.Android;
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

		/// <summary>Each tick lands on the UI queue when due; the callback runs again while it returns true.</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback) =>
			Task.Delay(interval).ContinueWith(_ => Phone.Post(() =>
			{
				if (callback()) StartTimer(interval, callback);
			}), TaskScheduler.Default);

		public Ticker CreateTicker() => new FormsTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		/// <summary>Android's text sizes in sp.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
			NamedSize.Caption => 12, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14
		};

		public Color GetNamedColor(string name) => Color.Default;
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
		public IIsolatedStorageFile GetUserStoreForApplication() => new FormsStore();

		/// <summary>Opens the link outside the app, as an ACTION_VIEW intent (the phone notes it).</summary>
		public void OpenUriAction(Uri uri) => Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

		public void QuitApplication()
		{
			foreach (var a in Phone.Activities) a.Finish();
		}
	}

	/// <summary>The app's isolated storage (UriImageSource's cache): a folder in the host's data folder.</summary>
	sealed class FormsStore : IIsolatedStorageFile
	{
		static string Full(string path) => Path.Combine(Host.DataFolder, "forms-store", path);

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
	}

	/// <summary>Animation frames every 16 ms on the UI queue while an animation runs.</summary>
	sealed class FormsTicker : Ticker
	{
		Timer timer;

		protected override void EnableTimer() => timer = new Timer(_ => Phone.Post(() => SendSignals()), null, 16, 16);

		protected override void DisableTimer()
		{
			timer?.Dispose();
			timer = null;
		}
	}

	sealed class FormsDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);
		public override Size ScaledScreenSize => PixelScreenSize;
		public override double ScalingFactor => 1;
	}

	/// <summary>What `new Application()` asks DependencyService for.</summary>
	sealed class FormsResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>The fragment a page becomes: its view holds the page, which appears once placed and disappears when removed.</summary>
	sealed class PageFragment : AndroidX.Fragment.App.Fragment
	{
		readonly AContext context;

		internal PageFragment(Page page, AContext context)
		{
			Page = page;
			this.context = context;
		}

		internal Page Page { get; }

		public override AView OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState) => new PageView(context, Page);
		public override void OnViewCreated(AView view, Android.OS.Bundle savedInstanceState) => Page.SendAppearing();
		public override void OnDestroyView() => Page.SendDisappearing();
	}

	/// <summary>The Android view of a hosted page; show prints the page's elements in its place.</summary>
	sealed class PageView : AView
	{
		internal PageView(AContext context, Page page) : base(context) { Page = page; }

		internal Page Page { get; }
	}

	/// <summary>The hosted pages as the terminal sees them: named elements, their texts and state, and the user's actions on them.</summary>
	static class FormsHost
	{
		sealed class Item
		{
			public string Name;
			public Element Element;
			public int Depth;
		}

		/// <summary>Page.DisplayAlert: an alert dialog over the activity that hosts the page (or the top one); back answers false.</summary>
		internal static void ShowAlert(Page page, AlertArguments args)
		{
			void Show()
			{
				var root = page;
				while (root.Parent is Page parent) root = parent;
				var activity = Phone.Activities.LastOrDefault(a => Screen.Visible(a.Window.DecorView).OfType<PageView>().Any(v => v.Page == root)) ?? Phone.Top;
				var builder = new Android.App.AlertDialog.Builder(activity).SetTitle(args.Title).SetMessage(args.Message);
				if (args.Accept != null) builder.SetPositiveButton(args.Accept, (s, e) => args.SetResult(true));
				if (args.Cancel != null) builder.SetNegativeButton(args.Cancel, (s, e) => args.SetResult(false));
				var dialog = builder.Create();
				dialog.CancelEvent += (s, e) => args.SetResult(false);
				dialog.Show();
			}
			if (Phone.IsUiThread) Show(); else Phone.Post(Show);
		}

		/// <summary>
		/// The visible elements of a page, depth first. Each is named by its x:Name (StyleId) or the field that holds it, else
		/// "Type#k" (k counts that type's unnamed elements in the whole page, seen or not); layouts show only when named or tappable.
		/// </summary>
		static List<Item> Elements(Page page)
		{
			var fields = new Dictionary<Element, string>();
			var all = new List<Element>();
			Collect(page, all);
			foreach (var e in all)
			{
				for (var t = e.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
				{
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(e) is Element held && held != e && !fields.ContainsKey(held)) fields[held] = f.Name;
					}
				}
			}
			var counts = new Dictionary<string, int>();
			var items = new List<Item>();
			void Walk(Element e, int depth, bool visible)
			{
				string name = null;
				bool named = false;
				if (e is not Page)
				{
					name = e.StyleId ?? (fields.TryGetValue(e, out var f) ? f : null);
					named = name != null;
					if (!named)
					{
						var type = e.GetType().Name;
						counts[type] = counts.TryGetValue(type, out var k) ? k + 1 : 0;
						name = type + "#" + counts[type];
					}
				}
				visible &= e is not VisualElement v || v.IsVisible;
				bool shown = e is not Page && (e is not Layout || named || Tappable(e));
				if (visible && shown) items.Add(new Item { Name = name, Element = e, Depth = depth });
				if (e is ListView || e is ItemsView) return;
				foreach (var child in ((IElementController)e).LogicalChildren) Walk(child, shown ? depth + 1 : depth, visible);
			}
			Walk(page, 0, true);
			return items;
		}

		static void Collect(Element e, List<Element> all)
		{
			all.Add(e);
			if (e is ListView || e is ItemsView) return;
			foreach (var child in ((IElementController)e).LogicalChildren) Collect(child, all);
		}

		static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		/// <summary>Prints a hosted page: its type and title, then its elements, list items by position.</summary>
		internal static void Render(Screen s, PageView view)
		{
			var page = view.Page;
			s.Line("  page " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : "  " + Quote(page.Title)) + (page.IsBusy ? "  (busy)" : ""));
			var seen = new Dictionary<string, int>();
			foreach (var item in Elements(page))
			{
				seen[item.Name] = seen.TryGetValue(item.Name, out var n) ? n + 1 : 0;
				var indent = new string(' ', 4 + 2 * item.Depth);
				var e = item.Element;
				var state = Describe(e);
				s.Line(indent + (seen[item.Name] == 0 ? item.Name : item.Name + " " + seen[item.Name]) + "  " + e.GetType().Name
					+ (state.Length > 0 ? "  " + state : "") + (e is Layout && Tappable(e) ? "  (tap)" : "")
					+ (e is VisualElement { IsEnabled: false } ? "  (disabled)" : ""));
				var rows = Rows(e);
				for (int i = 0; i < rows.Count; i++) s.Line(indent + "  [" + i + "] " + (rows[i].header ? "(header) " : "") + string.Join(" | ", rows[i].texts));
			}
		}

		static string Quote(string s) => Android.Widget.TextView.Quote(s ?? "");

		static string Describe(Element e) => e switch
		{
			Label l => Quote(LabelText(l)),
			Button b => Quote(b.Text),
			InputView i => Quote(i.Text) + (string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? " placeholder " + Quote(i.Placeholder) : ""),
			Switch w => w.IsToggled ? "[x]" : "[ ]",
			CheckBox c => c.IsChecked ? "[x]" : "[ ]",
			RadioButton r => Quote(r.Content?.ToString()) + (r.IsChecked ? " [x]" : " [ ]"),
			ActivityIndicator a => a.IsRunning ? "(busy)" : "(idle)",
			ProgressBar p => p.Progress.ToString("0.##", CultureInfo.InvariantCulture),
			WebView w => w.Source switch
			{
				UrlWebViewSource u => "url " + u.Url,
				HtmlWebViewSource h => "html " + Quote(HtmlText(h.Html)),
				_ => ""
			},
			Image i => "source " + Source(i.Source),
			ImageButton i => "source " + Source(i.Source),
			_ => ""
		};

		/// <summary>The text a web view shows for some HTML: block ends become spaces, other tags go, entities are decoded.</summary>
		internal static string HtmlText(string html)
		{
			var text = Regex.Replace(html ?? "", @"<(br|/p|/div|/li|/h\d|/tr|/td)\b[^>]*>", " ", RegexOptions.IgnoreCase);
			return Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")), @"\s+", " ").Trim();
		}

		static string LabelText(Label l) => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

		static string Source(ImageSource source) => source switch
		{
			FileImageSource f => f.File,
			UriImageSource u => u.Uri?.ToString(),
			null => "(none)",
			_ => "(" + source.GetType().Name + ")"
		};

		/// <summary>The texts of an item's visible labels, buttons and fields.</summary>
		static IEnumerable<string> Texts(Element root)
		{
			if (root is VisualElement { IsVisible: false }) yield break;
			var text = root switch { Label l => LabelText(l), Button b => b.Text, InputView i => i.Text, _ => null };
			if (!string.IsNullOrWhiteSpace(text)) yield return text;
			if (root is ListView || root is ItemsView) yield break;
			foreach (var child in ((IElementController)root).LogicalChildren)
			{
				foreach (var t in Texts(child)) yield return t;
			}
		}

		static IEnumerable<string> CellTexts(Cell cell) => (cell switch
		{
			TextCell t => new[] { t.Text, t.Detail },
			SwitchCell w => new[] { w.Text, w.On ? "[x]" : "[ ]" },
			EntryCell c => new[] { c.Label, c.Text },
			ViewCell v when v.View != null => Texts(v.View),
			_ => Enumerable.Empty<string>()
		}).Where(t => !string.IsNullOrWhiteSpace(t));

		/// <summary>A ListView's rows as Android's list shows them (group headers take a position), or a CollectionView's items.</summary>
		static List<(bool header, IEnumerable<string> texts, Cell cell, object item, View view)> Rows(Element e)
		{
			var rows = new List<(bool, IEnumerable<string>, Cell, object, View)>();
			if (e is ListView list)
			{
				var items = list.TemplatedItems;
				for (int g = 0; g < items.Count; g++)
				{
					if (!list.IsGroupingEnabled)
					{
						rows.Add((false, CellTexts(items[g]), items[g], null, null));
						continue;
					}
					var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
					rows.Add((true, CellTexts(group.HeaderContent), group.HeaderContent, null, null));
					foreach (var cell in group) rows.Add((false, CellTexts(cell), cell, null, null));
				}
			}
			else if (e is ItemsView view)
			{
				var made = madeItems.GetOrCreateValue(view);
				foreach (var item in view.ItemsSource ?? Array.Empty<object>())
				{
					if (item == null) continue;
					if (!made.TryGetValue(item, out var content))
					{
						var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
						content = template?.CreateContent() as View;
						if (content != null)
						{
							content.BindingContext = item;
							content.Parent = view;
						}
						made[item] = content;
					}
					rows.Add((false, content != null ? Texts(content).ToList() : new List<string> { item.ToString() }, null, item, content));
				}
			}
			return rows;
		}

		/// <summary>The views a CollectionView's template made per item, kept so their state lasts between commands.</summary>
		static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> madeItems = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

		/// <summary>
		/// tap/type/check on a hosted page's element (the Android views had no match). False when no visible element has the name.
		/// </summary>
		internal static bool TryCommand(string verb, string name, int index, string text, Android.App.Activity activity, out string reply)
		{
			reply = null;
			var matches = Screen.Visible(activity.Window.DecorView).OfType<PageView>().SelectMany(v => Elements(v.Page)).Where(i => i.Name == name).ToList();
			if (matches.Count == 0) return false;
			var e = matches[0].Element;
			if (verb == "tap" && index >= 0)
			{
				if (e is ListView || e is ItemsView)
				{
					reply = TapRow(e, index, name);
					return true;
				}
				if (index >= matches.Count)
				{
					reply = "there are " + matches.Count + " elements " + name;
					return true;
				}
				e = matches[index].Element;
			}
			if (e is VisualElement { IsEnabled: false })
			{
				reply = name + " is disabled";
				return true;
			}
			switch (verb)
			{
				case "type":
					if (e is not InputView input) reply = name + " is not a text field";
					else if (input.IsReadOnly) reply = name + " is read-only";
					else input.Text = text ?? "";
					break;
				case "check":
					if (!Check(e)) reply = name + " cannot be checked";
					break;
				default:
					if (!Check(e) && !Tap(e)) reply = "nothing happens";
					break;
			}
			return true;
		}

		static bool Check(Element e)
		{
			switch (e)
			{
				case Switch w: w.IsToggled = !w.IsToggled; return true;
				case CheckBox c: c.IsChecked = !c.IsChecked; return true;
				case RadioButton r: r.IsChecked = true; return true;
				default: return false;
			}
		}

		/// <summary>A button is clicked; anything else passes the touch up to the first view with a tap gesture.</summary>
		static bool Tap(Element e)
		{
			if (e is Button b)
			{
				b.SendClicked();
				return true;
			}
			if (e is ImageButton ib)
			{
				ib.SendClicked();
				return true;
			}
			for (var x = e; x is View v; x = x.Parent)
			{
				var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (taps.Count == 0) continue;
				foreach (var t in taps) t.SendTapped(v);
				return true;
			}
			return false;
		}

		/// <summary>Tapping ListView row n raises ItemTapped and ItemSelected; a CollectionView item runs its tap gestures and is selected.</summary>
		static string TapRow(Element e, int index, string name)
		{
			if (e is VisualElement { IsEnabled: false }) return name + " is disabled";
			var rows = Rows(e);
			if (index >= rows.Count) return name + " has " + rows.Count + " items";
			var row = rows[index];
			if (row.header) return "item " + index + " of " + name + " is a group header";
			if (e is ListView list)
			{
				list.NotifyRowTapped(index, row.cell);
				return null;
			}
			if (row.view != null && Tappable(row.view)) Tap(row.view);
			if (e is SelectableItemsView selectable && selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = row.item;
			return null;
		}
	}
}
