// Stand-in for the Android support libraries v4, v7 AppCompat and Design (no Android workload here):
// permission checks against the manifest, the drawer layout, toolbar and AppCompat activity with
// its support action bar, drawer toggle, AppCompat alert dialog, navigation view, bottom sheet.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.Support.V4.Content
{
    /// <summary>
    /// A permission declared in the manifest counts as granted. Drawers open and close at once,
    /// with no animation. Titles flow from the activity to the toolbar given to
    /// SetSupportActionBar.
    /// </summary>
    public class ContextCompat
    {
        // Granted when the manifest declares the permission.
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            // From API 23, Android also needs a runtime grant for dangerous permissions such as
            // the camera. Here declaring the permission is enough, and no request dialog ever
            // appears.
            return Device.Require().Res.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Android.Support.V4.View
{
    public class GravityCompat
    {
        public const int Start = 0x00800003;
    }
}

namespace Android.Support.V4.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        Java.IO.File file;

        public static DocumentFile FromFile(Java.IO.File file) => new DocumentFile { file = file };
        public string Name => file.Name;
        public bool Exists() => file.Exists();
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        IDrawerListener listener;
        bool open;

        public DrawerLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public interface IDrawerListener
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        internal Android.Views.View Drawer => Children.Count > 1 ? Children[Children.Count - 1] : null;
        public void SetDrawerListener(IDrawerListener value) => listener = value;
        /// <summary>
        /// The gravity is ignored, while Android checks the drawer on that edge. One flag covers
        /// the last child, which is the only drawer.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => open;
        public void OpenDrawer(int gravity) => SetOpen(true);
        public void CloseDrawers() => SetOpen(false);

        void SetOpen(bool value)
        {
            if (open != value)
            {
                open = value;
                // Android reports many slide offsets and every state change as the drawer moves.
                // Here only one slide, to 0 or 1, is reported, and OnDrawerStateChanged is never
                // called.
                listener?.OnDrawerSlide(Drawer, value ? 1f : 0f);
                if (value)
                {
                    listener?.OnDrawerOpened(Drawer);
                }
                else
                {
                    listener?.OnDrawerClosed(Drawer);
                }
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public string Title { get; set; }
        internal override string Detail() => Title != null ? " " + TextView.Quote(Title) : "";

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            Title = a.Text("title") ?? Title;
        }
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V7.Widget;

    public class ActionBar : Java.Lang.Object
    {
        readonly Android.App.Activity activity;

        internal ActionBar(Android.App.Activity activity, Toolbar toolbar)
        {
            this.activity = activity;
            Toolbar = toolbar;
        }

        internal Toolbar Toolbar { get; }
        public void SetTitle(int resId) => Title = activity.GetString(resId);

        public string Title
        {
            get => activity.Title;
            set => activity.Title = value;
        }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar bar;

        public ActionBar SupportActionBar => bar ?? (bar = new ActionBar(this, null));

        public void SetSupportActionBar(Toolbar toolbar)
        {
            bar = new ActionBar(this, toolbar);
            toolbar.Title = Title;
        }

        internal override void TitleChanged(string value)
        {
            if (bar?.Toolbar != null)
            {
                bar.Toolbar.Title = value;
            }
        }
    }

    // Follows the drawer; its state is the hamburger/arrow position.
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        readonly DrawerLayout drawer;

        /// <summary>
        /// The activity, the toolbar and the description ids are ignored; unlike the support
        /// library, no drawer icon or toolbar click handler is installed.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            drawer = drawerLayout;
        }

        internal float Position { get; private set; }
        public void SyncState() => Position = drawer.IsDrawerOpen(Android.Support.V4.View.GravityCompat.Start) ? 1f : 0f;
        public virtual void OnDrawerOpened(View drawerView) => Position = 1f;
        public virtual void OnDrawerClosed(View drawerView) => Position = 0f;
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) => Position = slideOffset;

        public virtual void OnDrawerStateChanged(int newState)
        {
        }
    }

    public class AlertDialog : Android.App.Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context, int themeResId = 0) : base(context)
            {
            }

            internal override AlertDialog Make() => new AlertDialog(Context);
        }
    }
}

namespace Android.Support.Design.Internal
{
    public class ScrimInsetsFrameLayout : FrameLayout
    {
        public ScrimInsetsFrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : Android.Support.Design.Internal.ScrimInsetsFrameLayout
    {
        readonly List<View> headers = new List<View>();

        public NavigationView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IMenu Menu => Items;
        internal MenuImpl Items { get; } = new MenuImpl();
        public void InflateMenu(int resId) => Device.Require().Res.InflateMenu(resId, Items);
        public View GetHeaderView(int index) => index >= 0 && index < headers.Count ? headers[index] : null;
        internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));

        public View InflateHeaderView(int res)
        {
            var view = LayoutInflater.From(Context).Inflate(res, this, false);
            AddView(view, headers.Count);
            headers.Add(view);
            return view;
        }

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            if (a.Get("headerLayout") is string header)
            {
                InflateHeaderView(a.Ref(header));
            }
            if (a.Get("menu") is string menu)
            {
                InflateMenu(a.Ref(menu));
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }

    public class BottomSheetDialog : Android.App.Dialog
    {
        public BottomSheetDialog(Context context) : base(context)
        {
        }

        internal override string Header => "bottom sheet";
    }
}
