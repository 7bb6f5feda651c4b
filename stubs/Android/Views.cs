// Stand-in for Mono.Android's Android.Views (no Android workload here): the view tree with ids,
// visibility, enabled state, click listeners, focus and touch events; the layout inflater; menus.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using AndroidHost;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public static class ViewRootImpl
    {
        public class CalledFromWrongThreadException : Exception
        {
            public CalledFromWrongThreadException(string message) : base(message)
            {
            }
        }
    }

    public class View : Java.Lang.Object
    {
        IOnClickListener clickListener;

        /// <summary>
        /// The attributes passed here are not read; the inflater applies them afterwards through
        /// Apply. Android's View constructor reads them itself.
        /// </summary>
        public View(Context context, IAttributeSet attrs = null)
        {
            Context = context;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public Context Context { get; }
        public int Id { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        internal bool IsFocused => Device.Current?.Focus == this;
        internal ViewGroup ParentGroup { get; set; }
        internal string TypeLabel { get; set; }
        internal bool IsDecor { get; set; }
        internal virtual bool FocusableInTouchMode => false;
        public void SetOnClickListener(IOnClickListener l) => clickListener = l;
        public View FindViewById(int id) => FindIn(id);
        public T FindViewById<T>(int id) where T : View => (T)FindIn(id);
        internal virtual View FindIn(int id) => Id == id && id != 0 ? this : null;
        /// <summary>
        /// The base view always returns false and never clicks, unlike Android's View, which
        /// consumes touches on a clickable view and performs its click on release.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        // What the text screen shows for a custom view.
        public virtual string Describe() => null;
        internal virtual string Detail() => "";
        internal virtual bool LayoutPass() => false;

        /// <summary>
        /// This does nothing, unlike Android, which schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        // Views in a window (an activity's or a showing dialog's) belong to the UI thread, as on Android.
        internal void CheckThread()
        {
            var device = Device.Current;
            if (device == null || device.IsUiThread)
            {
                return;
            }
            var root = this;
            while (root.ParentGroup != null)
            {
                root = root.ParentGroup;
            }
            if (root.IsDecor || device.Dialogs.ToArray().Any(d => d.IsShowing && d.Content == root))
            {
                throw new ViewRootImpl.CalledFromWrongThreadException("Only the original thread that created a view hierarchy can touch its views.");
            }
        }

        internal bool AttachedToWindow
        {
            get
            {
                var v = this;
                while (v.ParentGroup != null)
                {
                    v = v.ParentGroup;
                }
                return v.IsDecor;
            }
        }

        // Xamarin's Click event is one listener object, so it and SetOnClickListener replace each other.
        public event EventHandler Click
        {
            add
            {
                if (!(clickListener is ClickHandlers h))
                {
                    clickListener = h = new ClickHandlers();
                }
                h.Handler += value;
            }
            remove
            {
                if (clickListener is ClickHandlers h)
                {
                    h.Handler -= value;
                }
            }
        }

        public virtual bool PerformClick()
        {
            clickListener?.OnClick(this);
            return clickListener != null;
        }

        internal string Tap()
        {
            RequestFocus();
            PerformClick();
            return null;
        }

        public bool RequestFocus()
        {
            for (var v = this; v != null; v = v.ParentGroup)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }
            if (FocusableInTouchMode && Enabled && Device.Current != null)
            {
                Device.Current.Focus = this;
                return true;
            }
            return false;
        }

        internal virtual void Apply(AttrSet a)
        {
            Id = a.Get("id") is string id ? a.Ref(id) : Id;
            Visibility = a.Get("visibility") == "gone" ? ViewStates.Gone : a.Get("visibility") == "invisible" ? ViewStates.Invisible : Visibility;
            Enabled = a.Get("enabled") != "false";
            if (a.Get("onClick") is string method)
            {
                Click += (s, e) => a.InvokeOnClick(Context, method, this);
            }
        }

        sealed class ClickHandlers : Java.Lang.Object, IOnClickListener
        {
            public EventHandler Handler;

            public void OnClick(View v) => Handler?.Invoke(v, EventArgs.Empty);
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.ParentGroup != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.ParentGroup = this;
            Children.Insert(index < 0 || index > Children.Count ? Children.Count : index, child);
        }

        public void RemoveView(View view)
        {
            if (view != null && Children.Remove(view))
            {
                view.ParentGroup = null;
            }
        }

        public void RemoveAllViews()
        {
            Children.ForEach(c => c.ParentGroup = null);
            Children.Clear();
        }

        internal override View FindIn(int id)
        {
            var found = base.FindIn(id);
            for (int i = 0; found == null && i < Children.Count; i++)
            {
                found = Children[i].FindIn(id);
            }
            return found;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Device.Require().Res.Inflate(context, resource, root, attachToRoot);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public MotionEventActions Action { get; private set; }
        public float GetX() => x;
        public float GetY() => y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // Only the action and coordinates are kept. The down time, event time and meta state
            // are dropped, unlike Android's MotionEvent, which records them.
            return new MotionEvent { Action = action, x = x, y = y };
        }
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsChecked { get; }
        IMenuItem SetChecked(bool isChecked);
    }

    internal sealed class MenuImpl : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.Find(i => i.ItemId == id);
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal MenuImpl Menu;
        internal object Group;
        internal bool SingleChoice, Visible = true;
        internal int Depth;

        public int ItemId { get; internal set; }
        public string Title { get; internal set; }
        public bool IsChecked { get; private set; }

        // An item of a checkableBehavior="single" group unchecks the others of its group.
        public IMenuItem SetChecked(bool value)
        {
            if (value && SingleChoice)
            {
                Menu.Items.FindAll(other => other.Group == Group).ForEach(other => other.IsChecked = false);
            }
            IsChecked = value;
            return this;
        }
    }
}
