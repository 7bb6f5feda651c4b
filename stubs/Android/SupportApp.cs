// Stand-in for the Android support library v4's Android.Support.V4.App (no Android workload here):
// fragments with their life cycle, the fragment manager, transactions committed through the UI
// queue with a back stack, dialog fragments, fragment activities, runtime permission requests.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidHost;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }
        public FragmentManager FragmentManager { get; internal set; }
        public Android.Views.View View { get; internal set; }
        public Android.Content.Res.Resources Resources => Activity?.Resources ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to Activity");
        public bool IsAdded { get; internal set; }
        public bool IsVisible => IsAdded && !Hidden && View != null && View.AttachedToWindow && View.Visibility == ViewStates.Visible;
        internal bool Hidden { get; set; }
        internal int ContainerId { get; set; }
        internal bool Created { get; set; }
        internal bool Resumed { get; set; }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; private set; }
        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);
        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
        public void Dismiss() => Dialog?.Dismiss();

        // Added without a container, the fragment shows its dialog; dismissing the dialog removes it.
        internal void OpenDialog()
        {
            var dialog = Dialog = OnCreateDialog(null);
            dialog.DismissEvent += (s, e) =>
            {
                if (Dialog == dialog)
                {
                    Dialog = null;
                    FragmentManager?.RemoveFragment(this, false);
                }
            };
            dialog.Show();
        }

        internal void CloseDialog()
        {
            var dialog = Dialog;
            Dialog = null;
            dialog?.Dismiss();
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager support;

        public FragmentManager SupportFragmentManager => support ?? (support = new FragmentManager(this));
        internal override void DispatchStart() => SupportFragmentManager.ExecutePendingTransactions();

        // Back pops the fragment back stack first.
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        internal override void DispatchResume()
        {
            foreach (var f in SupportFragmentManager.Added.Where(f => !f.Resumed).ToList())
            {
                f.Resumed = true;
                f.OnResume();
            }
        }

        internal override void DispatchPause()
        {
            foreach (var f in SupportFragmentManager.Added.Where(f => f.Resumed).ToList())
            {
                f.Resumed = false;
                f.OnPause();
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity host)
        {
            Host = host;
        }

        internal FragmentActivity Host { get; }
        internal List<Fragment> Added { get; } = new List<Fragment>();
        public int BackStackEntryCount => backStack.Count;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        /// <summary>
        /// Only fragments currently added are searched, unlike the support library, which also
        /// searches the fragments held by back stack entries when no added fragment has the tag.
        /// </summary>
        public Fragment FindFragmentByTag(string tag) => Added.FindLast(f => f.Tag == tag);

        internal void Enqueue(FragmentTransaction t)
        {
            lock (pending)
            {
                pending.Add(t);
            }
            Device.Require().Post(() => ExecutePendingTransactions());
        }

        public bool ExecutePendingTransactions()
        {
            FragmentTransaction[] run;
            lock (pending)
            {
                run = Host.IsDestroyed ? new FragmentTransaction[0] : pending.ToArray();
                pending.Clear();
            }
            foreach (var t in run)
            {
                t.Run();
                if (t.AddToStack)
                {
                    backStack.Add(t);
                }
            }
            return run.Length > 0;
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            var t = backStack.LastOrDefault();
            backStack.Remove(t);
            t?.Reverse();
            return t != null;
        }

        internal void AddFragment(Fragment f, int containerId, string tag)
        {
            if (Added.Contains(f))
            {
                throw new InvalidOperationException("Fragment already added: " + f.GetType().Name);
            }
            f.Activity = Host;
            f.FragmentManager = this;
            f.ContainerId = containerId;
            f.Tag = tag ?? f.Tag;
            f.IsAdded = true;
            Added.Add(f);
            if (!f.Created)
            {
                f.Created = true;
                f.OnCreate(null);
            }
            if (containerId != 0)
            {
                var container = Host.FindViewById(containerId) as ViewGroup
                    ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " (" + Device.Require().Res.Name(containerId) + ") for fragment " + f.GetType().Name);
                var view = f.View = f.OnCreateView(Host.LayoutInflater, container, null);
                if (view != null)
                {
                    view.Visibility = f.Hidden ? ViewStates.Gone : view.Visibility;
                    container.AddView(view);
                    f.OnViewCreated(view, null);
                }
            }
            (f as DialogFragment)?.OpenDialog();
            if (Host.Resumed && !f.Resumed)
            {
                f.Resumed = true;
                f.OnResume();
            }
        }

        // Removed to the back stack, a fragment only loses its view; otherwise it is destroyed.
        internal void RemoveFragment(Fragment f, bool keep)
        {
            if (!Added.Remove(f))
            {
                return;
            }
            f.IsAdded = false;
            if (f.Resumed)
            {
                f.Resumed = false;
                f.OnPause();
            }
            (f as DialogFragment)?.CloseDialog();
            f.View?.ParentGroup?.RemoveView(f.View);
            f.View = null;
            if (!keep)
            {
                f.Created = false;
                f.OnDestroy();
                f.Activity = null;
                f.FragmentManager = null;
            }
        }

        internal void SetHidden(Fragment f, bool hidden)
        {
            f.Hidden = hidden;
            if (f.View != null)
            {
                f.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Step> steps = new List<Step>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        enum Kind
        {
            Add,
            Replace,
            Hide,
            Show
        }

        internal bool AddToStack { get; private set; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag = null) => Queue(Kind.Add, fragment, containerViewId, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Queue(Kind.Add, fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag = null) => Queue(Kind.Replace, fragment, containerViewId, tag);
        public FragmentTransaction Hide(Fragment fragment) => Queue(Kind.Hide, fragment, 0, null);
        public FragmentTransaction Show(Fragment fragment) => Queue(Kind.Show, fragment, 0, null);
        /// <summary>
        /// All four animation resources are ignored and nothing animates, unlike the support
        /// library, which plays them on entry, exit and pop.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            // The name is ignored, unlike the support library, which stores it with the back stack
            // entry so that it can be found by name.
            AddToStack = true;
            return this;
        }

        // Runs later from the UI queue, as Android's commit does.
        public int Commit()
        {
            if (committed)
            {
                throw new InvalidOperationException("commit already called");
            }
            committed = true;
            // The commit is accepted at any point, unlike the support library, which throws
            // IllegalStateException for a commit made after the activity has saved its state.
            manager.Enqueue(this);
            return AddToStack ? manager.BackStackEntryCount : -1;
        }

        FragmentTransaction Queue(Kind kind, Fragment fragment, int containerId, string tag)
        {
            steps.Add(new Step { Kind = kind, Fragment = fragment ?? throw new ArgumentNullException(nameof(fragment)), ContainerId = containerId, Tag = tag });
            return this;
        }

        internal void Run()
        {
            foreach (var s in steps)
            {
                if (s.Kind == Kind.Replace)
                {
                    s.Removed = manager.Added.Where(x => x.ContainerId == s.ContainerId && x != s.Fragment).ToList();
                    s.Removed.ForEach(old => manager.RemoveFragment(old, AddToStack));
                }
                if (s.Kind == Kind.Add || (s.Kind == Kind.Replace && !manager.Added.Contains(s.Fragment)))
                {
                    manager.AddFragment(s.Fragment, s.ContainerId, s.Tag);
                }
                if (s.Kind == Kind.Hide || s.Kind == Kind.Show)
                {
                    manager.SetHidden(s.Fragment, s.Kind == Kind.Hide);
                }
            }
        }

        internal void Reverse()
        {
            foreach (var s in Enumerable.Reverse(steps))
            {
                if (s.Kind == Kind.Hide || s.Kind == Kind.Show)
                {
                    manager.SetHidden(s.Fragment, s.Kind == Kind.Show);
                    continue;
                }
                manager.RemoveFragment(s.Fragment, false);
                s.Removed?.ForEach(old => manager.AddFragment(old, s.ContainerId, null));
            }
        }

        sealed class Step
        {
            public Kind Kind;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
            public List<Fragment> Removed;
        }
    }

    public class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // No prompt is shown, unlike Android, which asks the user. Each result is just the
            // permission's current check, so a request never grants anything that was not already
            // granted.
            var grants = permissions.Select(p => Android.Support.V4.Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray();
            Device.Require().Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, grants));
        }
    }
}
