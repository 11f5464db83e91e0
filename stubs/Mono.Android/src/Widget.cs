// Stand-in of the Android host: the widgets, adapters, toasts and the WebView the app uses, holding their state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Text
{
	public interface IEditable : Java.Lang.ICharSequence { }

	sealed class Editable : Java.Lang.Object, IEditable
	{
		public Editable(string text) : base(text ?? "") { }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }

		/// <summary>The new text; its ToString() is the text, as with Android's CharSequence.</summary>
		public IEnumerable<char> Text { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
		public IEditable Editable { get; }
	}
}

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum ToastLength { Short = 0, Long = 1 }

	public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

	public enum LayoutRules { CenterVertical = 15, AlignParentRight = 11 }

	public class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context) { }

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is not LayoutAttributes a) return;
			text = a.Text("text") ?? "";
			Hint = a.Text("hint");
		}

		/// <summary>Setting the text raises TextChanged and AfterTextChanged, as typing does.</summary>
		public string Text
		{
			get => text;
			set
			{
				text = value ?? "";
				TextChanged?.Invoke(this, new Text.TextChangedEventArgs(text));
				AfterTextChanged?.Invoke(this, new Text.AfterTextChangedEventArgs(new Text.Editable(text)));
			}
		}

		public string Hint { get; set; }
		public float TextSize { get; set; } = 14;
		public Color TextColor { get; private set; }
		public GravityFlags Gravity { get; set; }
		public Text.Method.IMovementMethod MovementMethod { get; set; }
		public string Error { get; set; }

		public event EventHandler<Text.TextChangedEventArgs> TextChanged;
		public event EventHandler<Text.AfterTextChangedEventArgs> AfterTextChanged;

		public void SetText(string text, BufferType type) => Text = text;
		public void SetTextColor(Color color) => TextColor = color;
		/// <summary>
		/// The unit is ignored and the size is kept as given, unlike Android, where SetTextSize
		/// converts the size to pixels by its unit and TextSize then reads back pixels.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
		/// <summary>
		/// These setters have empty bodies in this stub, so highlight, line limits, sizes, caps and
		/// compound drawables have no effect, unlike Android, which applies each of them to the
		/// view.
		/// </summary>
		public void SetHighlightColor(Color color) { }
		public void SetSingleLine(bool singleLine) { }
		public void SetMaxLines(int maxLines) { }
		public void SetMaxWidth(int maxPixels) { }
		public void SetHeight(int pixels) { }
		public void SetWidth(int pixels) { }
		public void SetAllCaps(bool allCaps) { }
		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }

		internal override string Describe() => Quote(text) + (text.Length == 0 && !string.IsNullOrEmpty(Hint) ? " hint " + Quote(Hint) : "") + (Error != null ? " error " + Quote(Error) : "");

		internal static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

		public sealed class BufferType : Java.Lang.Object
		{
			public static BufferType Normal { get; } = new BufferType();
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context) { }

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			isChecked = (attrs as LayoutAttributes)?.Get("checked") == "true";
		}

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				(Parent as RadioGroup)?.ChildChecked(this, value);
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>A tap toggles the button (a radio button only checks), then raises Click.</summary>
		internal override bool PerformClick()
		{
			Checked = this is RadioButton || !Checked;
			base.PerformClick();
			// This returns true even when no Click handler is attached, unlike Android, where
			// CompoundButton.PerformClick returns whether a click listener ran.
			return true;
		}

		internal override string Describe() => base.Describe() + (Checked ? " [x]" : " [ ]");

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Drawable Drawable { get; private set; }
		public Bitmap Bitmap { get; private set; }
		public int MaxWidth { get; private set; }

		public void SetImageResource(int resId) => Drawable = new Drawable { ResourceId = resId };
		/// <summary>As on a phone, only the UI thread may change a view's image.</summary>
		public void SetImageDrawable(Drawable drawable) => Drawable = Phone.IsUiThread ? drawable : throw new Java.Lang.RuntimeException("Only the original thread that created a view hierarchy can touch its views.");
		public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
		public void SetMaxWidth(int maxWidth) => MaxWidth = maxWidth;
		/// <summary>
		/// SetMaxHeight and SetScaleType do nothing here, unlike Android, which uses them to size
		/// and scale the image.
		/// </summary>
		public void SetMaxHeight(int maxHeight) { }
		public void SetScaleType(ScaleType scaleType) { }

		public sealed class ScaleType : Java.Lang.Object
		{
			public static ScaleType FitXy { get; } = new ScaleType();
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool Indeterminate { get; set; }
		public int Max { get; set; } = 100;
		public virtual int Progress { get; set; }

		internal override string Describe() => Indeterminate ? "(busy)" : Progress + "/" + Max;
	}

	public class SeekBar : ProgressBar
	{
		int progress;

		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override int Progress
		{
			get => progress;
			set
			{
				// ProgressChanged is raised on every set, even when the clamped value equals the
				// old one, unlike Android, which notifies only when the progress actually changes.
				progress = Math.Max(0, Math.Min(Max, value));
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress));
			}
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress)
			{
				SeekBar = seekBar;
				Progress = progress;
			}

			public SeekBar SeekBar { get; }
			public int Progress { get; }
		}
	}

	public class NumberPicker : LinearLayout
	{
		int value;

		public NumberPicker(Context context) : base(context) { }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int MinValue { get; set; }
		public int MaxValue { get; set; }

		/// <summary>Clamped to MinValue..MaxValue; raises ValueChanged when it changes.</summary>
		public int Value
		{
			get => value;
			set
			{
				var old = this.value;
				this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
				// ValueChanged is raised when a set from code changes the value, unlike Android,
				// where setting Value from code does not call the value-change listener.
				if (old != this.value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(this));
			}
		}

		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		internal override string Describe() => Value + " (" + MinValue + ".." + MaxValue + ")";

		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker) { Picker = picker; }
			public NumberPicker Picker { get; }
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }

		/// <summary>
		/// Year, Month and DayOfMonth stay 0 until UpdateDate is called, unlike Android, where a
		/// new DatePicker starts at the current date.
		/// </summary>
		public int Year { get; private set; }
		/// <summary>Zero-based month.</summary>
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }
		public long MinDate { get; set; }
		public bool SpinnersShown { get; set; }
		public bool CalendarViewShown { get; set; }

		internal void UpdateDate(int year, int month, int dayOfMonth)
		{
			Year = year;
			Month = month;
			DayOfMonth = dayOfMonth;
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if ((attrs as LayoutAttributes)?.Get("orientation") == "vertical") Orientation = Orientation.Vertical;
		}

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public void AddRule(LayoutRules verb) { }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context) { }
		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void SetGravity(GravityFlags gravity) { }

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			/// <summary>
			/// The weight is dropped in this stub, unlike Android, which stores it as the weight of
			/// the child in the row.
			/// </summary>
			public LayoutParams(int width, int height, float initWeight) : base(width, height) { }
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void ClearCheck()
		{
			foreach (var b in Children.OfType<RadioButton>()) b.Checked = false;
		}

		/// <summary>Checking one button of the group unchecks the others.</summary>
		internal void ChildChecked(CompoundButton button, bool isChecked)
		{
			if (!isChecked) return;
			foreach (var b in Children.OfType<RadioButton>().Where(b => b != button && b.Checked)) b.Checked = false;
		}
	}

	/// <summary>Shows one child at a time.</summary>
	public class ViewFlipper : FrameLayout
	{
		int displayed;

		public ViewFlipper(Context context) : base(context) { }
		public ViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int DisplayedChild
		{
			get => displayed;
			set => displayed = ChildCount == 0 ? 0 : (value % ChildCount + ChildCount) % ChildCount;
		}

		public void ShowNext() => DisplayedChild = displayed + 1;
		public void ShowPrevious() => DisplayedChild = displayed - 1;
		public void SetInAnimation(Context context, int resourceID) { }
		public void SetOutAnimation(Context context, int resourceID) { }

		internal override IEnumerable<View> VisibleChildren => Children.Skip(displayed).Take(1);
	}

	public interface IAdapter : Runtime.IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }

	/// <summary>An adapter; NotifyDataSetChanged makes the lists that show it render their rows again.</summary>
	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual int GetItemViewType(int position) => 0;
		public virtual int ViewTypeCount => 1;

		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
	}

	/// <summary>A view whose rows come from an adapter; the host taps a row by position.</summary>
	public abstract class AdapterView : ViewGroup
	{
		IListAdapter adapter;
		List<View> rows;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<NothingSelectedEventArgs> NothingSelected;

		public int SelectedItemPosition { get; private set; } = -1;

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter is BaseAdapter old) old.Changed -= Invalidated;
				adapter = value;
				if (adapter is BaseAdapter now) now.Changed += Invalidated;
				Invalidated();
			}
		}

		internal void Invalidated() => rows = null;

		/// <summary>The row views, made by the adapter's GetView (again after NotifyDataSetChanged).</summary>
		internal IReadOnlyList<View> Rows
		{
			get
			{
				if (rows != null || adapter == null) return rows ?? (IReadOnlyList<View>)Array.Empty<View>();
				var made = new List<View>(Headers);
				for (int i = 0; i < adapter.Count; i++)
				{
					var row = adapter.GetView(i, null, this);
					if (row?.Parent is ViewGroup p) p.RemoveView(row);
					if (row != null) row.Parent = this;
					made.Add(row);
				}
				return rows = made;
			}
		}

		/// <summary>Rows above the adapter's items; they take the first positions.</summary>
		internal List<View> Headers { get; } = new List<View>();

		internal void TapRow(int position)
		{
			var row = Rows[position];
			// A row that handles its own clicks takes the touch; the list's ItemClick does not fire.
			if (row.HasClickHandler)
			{
				row.PerformClick();
				return;
			}
			var id = position < Headers.Count ? -1 : adapter.GetItemId(position - Headers.Count);
			SelectedItemPosition = position;
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, id));
			// ItemSelected is raised on every tap as well, unlike Android, where tapping a
			// ListView row calls only the item-click listener.
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, row, position, id));
		}

		internal override View FindViewTraversal(int id)
		{
			return base.FindViewTraversal(id) ?? rows?.Select(r => r?.FindViewTraversal(id)).FirstOrDefault(v => v != null);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
		}

		public class NothingSelectedEventArgs : EventArgs
		{
			public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
			public AdapterView Parent { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ChoiceMode ChoiceMode { get; set; }
		public bool HorizontalFadingEdgeEnabled { get; set; }
		public bool VerticalFadingEdgeEnabled { get; set; }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }

		public void AddHeaderView(View view)
		{
			Headers.Add(view);
			Invalidated();
		}
	}

	public interface IFilterable : Runtime.IJavaObject
	{
		Filter Filter { get; }
	}

	/// <summary>Filters off the UI thread and publishes on it, as Android does.</summary>
	public abstract class Filter : Java.Lang.Object
	{
		protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
		protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

		public void InvokeFilter(string constraint)
		{
			var text = constraint == null ? null : new Java.Lang.String(constraint);
			Phone.TrackBackground(System.Threading.Tasks.Task.Run(() =>
			{
				var results = PerformFiltering(text);
				Phone.Post(() => PublishResults(text, results));
			}));
		}

		public class FilterResults : Java.Lang.Object
		{
			public int Count { get; set; }
			public Java.Lang.Object Values { get; set; }
		}
	}

	/// <summary>A short message; the host shows each as a "toast:" line.</summary>
	public class Toast : Java.Lang.Object
	{
		string text;

		public Toast(Context context) { }

		public ToastLength Duration { get; set; }
		public View View { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };

		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

		public void Show() => Phone.Notice("toast: " + (text ?? string.Join(" ", Screen.Texts(View))));
	}
}

namespace Android.Webkit
{
	public enum CacheModes { Default = -1, NoCache = 2 }

	public interface IWebResourceRequest : Runtime.IJavaObject
	{
		Android.Net.Uri Url { get; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute { }

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool DatabaseEnabled { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool AllowContentAccess { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10) MelleDor stand-in";
		public CacheModes CacheMode { get; set; }
		public void SetRenderPriority(RenderPriority priority) { }

		public enum RenderPriority { Normal = 0, High = 1 }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
	}

	public class WebChromeClient : Java.Lang.Object { }

	/// <summary>Records what the app loads and runs in it (a script run is printed); no page is rendered.</summary>
	public class WebView : Views.ViewGroup
	{
		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Data { get; private set; }
		internal WebChromeClient WebChromeClient { get; private set; }
		public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();
		internal List<string> Scripts { get; } = new List<string>();
		public bool HorizontalScrollBarEnabled { get; set; }
		public bool VerticalScrollBarEnabled { get; set; }

		public void LoadUrl(string url)
		{
			if (!url.StartsWith("javascript:"))
			{
				Url = url;
				return;
			}
			Scripts.Add(url.Substring(11));
			Phone.Notice("script: " + url.Substring(11));
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			Url = null;
			Data = data;
		}

		public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
		public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

		/// <summary>The url, or the page text of the data (percent-decoded as the WebView does, tags dropped, shortened).</summary>
		internal override string Describe()
		{
			if (Url != null || Data == null) return Url != null ? "url " + Url : "";
			var text = FormsHost.HtmlText(global::System.Uri.UnescapeDataString(Data));
			return "html " + Widget.TextView.Quote(text.Length > 240 ? text.Substring(0, 240) + "..." : text);
		}
	}

}
