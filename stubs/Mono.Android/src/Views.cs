// Stand-in of the Android host: View, ViewGroup, Window, LayoutInflater, key and touch events, input methods.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum Keycode { Back = 4, Menu = 82, Escape = 111 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum MotionEventActions { Down = 0, Up = 1 }

	public enum LayerType { Hardware = 2 }

	public enum WindowFeatures { NoTitle = 1 }

	[Flags]
	public enum GravityFlags { Center = 17, CenterVertical = 16 }

	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 0x80, DismissKeyguard = 0x400000 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { }
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEvent(MotionEventActions action) { Action = action; }
		public MotionEventActions Action { get; }
	}

	public interface IViewParent : Runtime.IJavaObject { }

	public interface IBinder : Runtime.IJavaObject { }

	sealed class WindowToken : Java.Lang.Object, IBinder { }

	/// <summary>A view with the state the app sets and the events a user raises.</summary>
	public class View : Java.Lang.Object
	{
		ViewStates visibility;
		ViewTreeObserver observer;
		ViewPropertyAnimator animator;
		static readonly Dictionary<View, bool> focus = new Dictionary<View, bool>();

		public View(Context context) { Context = context; }

		/// <summary>Made by the inflater: reads the common android: attributes of the layout element.</summary>
		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs is not LayoutAttributes a) return;
			Id = a.Id;
			if (a.Get("visibility") is string v) visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (a.Get("enabled") == "false") Enabled = false;
			if (a.Get("tag") is string tag) Tag = tag;
			if (a.Get("contentDescription") is string cd) ContentDescription = cd;
		}

		public Context Context { get; }
		public int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Focusable { get; set; }
		public float Alpha { get; set; } = 1f;
		public string ContentDescription { get; set; }
		public int Width => 0;
		public int Height => 0;
		public Drawable Background { get; set; }
		public Color BackgroundColor { get; private set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		public IBinder WindowToken { get; } = new WindowToken();
		public ViewTreeObserver ViewTreeObserver => observer ??= new ViewTreeObserver();
		internal bool IsFocused => focus.ContainsKey(this);

		public ViewStates Visibility
		{
			get => visibility;
			set => visibility = value;
		}

		/// <summary>The top of the tree this view hangs in.</summary>
		public View RootView
		{
			get
			{
				var view = this;
				while (view.Parent is View parent) view = parent;
				return view;
			}
		}

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<TouchEventArgs> Touch;

		internal bool HasClickHandler => Click != null || Clickable;

		/// <summary>A tap: raises Click.</summary>
		internal virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public bool CallOnClick() => PerformClick();

		/// <summary>Gives this view the focus of its window; the view that had it loses it.</summary>
		public bool RequestFocus()
		{
			if (!Focusable || IsFocused) return IsFocused;
			var root = RootView;
			var old = focus.Keys.FirstOrDefault(v => v.RootView == root);
			old?.ClearFocus();
			focus[this] = true;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public void ClearFocus()
		{
			if (!focus.Remove(this)) return;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		internal View FindFocus() => focus.Keys.FirstOrDefault(v => v.RootView == RootView);

		public View FindViewById(int id) => FindViewTraversal(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

		internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

		public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;
		public void SetBackgroundResource(int resid) => Background = new Drawable { ResourceId = resid };
		public void SetBackgroundDrawable(Drawable background) => Background = background;
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetMinimumHeight(int minHeight) { }
		public void SetMinimumWidth(int minWidth) { }
		public void SetLayerType(LayerType layerType, Paint paint) { }
		public void Invalidate() { }
		protected virtual void OnDetachedFromWindow() { }
		public void RequestLayout() { }
		public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);

		/// <summary>What the terminal shows for this view (text, state); empty when nothing.</summary>
		internal virtual string Describe() => "";

		public class LongClickEventArgs : EventArgs { }

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(MotionEvent e) { Event = e; }
			public MotionEvent Event { get; }
		}
	}

	/// <summary>A view that holds child views.</summary>
	public class ViewGroup : View, IViewParent
	{
		internal readonly List<View> Children = new List<View>();

		/// <summary>The fragment added to this view, if any.</summary>
		internal App.Fragment Fragment;

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int ChildCount => Children.Count;
		public int IndexOfChild(View child) => Children.IndexOf(child);

		public void AddView(View child) => AddView(child, -1);
		public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

		public void AddView(View child, int index, LayoutParams @params)
		{
			child.LayoutParameters = @params;
			AddView(child, index);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
		}

		public void RemoveView(View view)
		{
			if (Children.Remove(view)) view.Parent = null;
		}

		public void RemoveViews(int start, int count)
		{
			foreach (var view in Children.Skip(start).Take(count).ToList()) RemoveView(view);
		}

		public void RemoveAllViews() => RemoveViews(0, Children.Count);

		internal override View FindViewTraversal(int id)
		{
			if (id == Id) return this;
			foreach (var child in Children)
			{
				var found = child.FindViewTraversal(id);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>The children the user can see now (a closed drawer or a flipper's other pages are hidden).</summary>
		internal virtual IEnumerable<View> VisibleChildren => Children;

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public void SetMargins(int left, int top, int right, int bottom) { }
		}
	}

	/// <summary>Builds views from the app's layout XML (see <see cref="Inflater"/>).</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		public LayoutInflater(Context context) { this.context = context; }

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		/// <summary>Returns root when the layout was attached to it, else the layout's top view.</summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(context, resource, root, attachToRoot);
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public interface IOnGlobalLayoutListener : Runtime.IJavaObject
		{
			void OnGlobalLayout();
		}

		/// <summary>The stand-in does no layout passes, so a listener is told once, on the UI queue.</summary>
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => Phone.Post(listener.OnGlobalLayout);

		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { }

	}

	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;
		float? alpha;

		internal ViewPropertyAnimator(View view) { this.view = view; }

		public ViewPropertyAnimator Alpha(float value) { alpha = value; return this; }
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public ViewPropertyAnimator SetStartDelay(long delay) => this;

		/// <summary>Animations end at once: the start action runs, the values are set, the end action is queued.</summary>
		public ViewPropertyAnimator WithStartAction(Java.Lang.IRunnable runnable) { runnable.Run(); return this; }

		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
		{
			if (alpha.HasValue) view.Alpha = alpha.Value;
			Phone.Post(runnable.Run);
			return this;
		}
	}

	/// <summary>A window: the decor view whose content frame holds the activity's or dialog's layout.</summary>
	public class Window : Java.Lang.Object
	{
		internal Window(Context context)
		{
			DecorView = new Widget.FrameLayout(context);
			Content = new AndroidX.AppCompat.Widget.ContentFrameLayout(context) { Id = Android.Resource.Id.Content };
			((ViewGroup)DecorView).AddView(Content);
		}

		public View DecorView { get; }
		internal ViewGroup Content { get; }
		internal WindowManagerFlags Flags { get; private set; }

		/// <summary>The layout is inflated into the content frame (so a &lt;merge&gt; layout works, as on Android).</summary>
		internal void SetContentView(LayoutInflater inflater, int layoutResID)
		{
			Content.RemoveAllViews();
			inflater.Inflate(layoutResID, Content, true);
		}

		internal void SetContentView(View view)
		{
			Content.RemoveAllViews();
			if (view.Parent is ViewGroup parent) parent.RemoveView(view);
			Content.AddView(view);
		}

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
		public void SetLayout(int width, int height) { }
	}

	public class WindowManagerBadTokenException : Java.Lang.RuntimeException { }

	public interface IWindowManager : Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	/// <summary>A 1080x1920 phone screen at density 1.</summary>
	public class Display : Java.Lang.Object
	{
		public int Width => 1080;
		public int Height => 1920;

		public void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}

		public void GetMetrics(DisplayMetrics outMetrics) { }
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags { Implicit = 1 }

	public enum HideSoftInputFlags { None = 0 }

	/// <summary>The soft keyboard: only whether it is up.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		internal bool KeyboardShown { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags) => KeyboardShown = true;

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			KeyboardShown = false;
			return true;
		}
	}
}
