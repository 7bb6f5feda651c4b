// Stand-in for Mono.Android's Android.App (no Android workload here): activities with their life
// cycle, back stack, results and title; the application context; dialogs and alert dialogs with
// buttons; the date picker dialog; framework dialog fragments.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        /// <summary>
        /// With no Device created this gives null, whereas Android always has an application
        /// context.
        /// </summary>
        public static Context Context => Device.Current?.App;
    }

    public class Activity : Context
    {
        string title;
        FragmentManager fragmentManager;

        public Activity()
        {
            Decor = new FrameLayout(this) { Id = Android.Resource.Id.Content, IsDecor = true };
        }

        internal FrameLayout Decor { get; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; }
        internal Intent ResultData { get; private set; }
        internal bool Resumed { get; private set; }
        internal bool IsDestroyed { get; private set; }
        internal MenuImpl OptionsMenu { get; private set; }
        internal ActivityAttribute Info => GetType().GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager => fragmentManager ?? (fragmentManager = new FragmentManager(this));

        public string Title
        {
            get => title ?? Device.Require().Res.Resolve(Info.Label) ?? Device.Require().Res.AppLabel ?? GetType().Name;
            set
            {
                title = value;
                TitleChanged(value);
            }
        }

        public void SetContentView(int layoutResID)
        {
            Decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Decor, true);
        }

        public View FindViewById(int id) => Decor.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Decor.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.Require().RunOnUi(action);
        public void Finish() => Device.Require().Finish(this);
        public override void StartActivity(Intent intent) => Device.Require().Launch(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Require().Launch(intent, this, requestCode);

        public void SetResult(Result resultCode, Intent data = null)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        internal virtual void TitleChanged(string value)
        {
        }

        internal virtual void DispatchStart()
        {
        }

        internal virtual void DispatchResume()
        {
        }

        internal virtual void DispatchPause()
        {
        }

        internal void PerformCreate() => OnCreate(null);
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        // Started (again): fragments committed meanwhile are added, then the activity resumes.
        internal void PerformResume()
        {
            DispatchStart();
            OnResume();
            Resumed = true;
            DispatchResume();
        }

        internal void PerformPause()
        {
            if (Resumed)
            {
                Resumed = false;
                DispatchPause();
                OnPause();
            }
        }

        internal void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
        }

        internal void PerformCreateOptionsMenu()
        {
            if (!IsDestroyed)
            {
                OnCreateOptionsMenu(OptionsMenu = new MenuImpl());
            }
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons = new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();
        bool hidden;

        public Dialog(Context context)
        {
            Context = context;
        }

        public event EventHandler DismissEvent;

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        internal bool Visible => IsShowing && !hidden;
        internal Activity Owner => Context as Activity;
        internal string TitleText { get; set; }
        internal string Message { get; set; }
        internal View Content { get; set; }
        internal bool Cancelable { get; private set; } = true;
        internal virtual string Header => "dialog" + (TitleText != null ? " " + TextView.Quote(TitleText) : "");
        public void SetTitle(string title) => TitleText = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(Context).Inflate(layoutResID, null);
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void Hide() => Device.Require().RunOnUi(() => hidden = true);
        public void Cancel() => Dismiss();
        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) => Buttons[which] = Tuple.Create(text, handler);

        public void Show()
        {
            var d = Device.Require();
            d.RunOnUi(() =>
            {
                hidden = false;
                if (!IsShowing)
                {
                    IsShowing = true;
                    d.Dialogs.Add(this);
                }
            });
        }

        public void Dismiss()
        {
            var d = Device.Require();
            d.RunOnUi(() =>
            {
                if (IsShowing)
                {
                    IsShowing = false;
                    d.Dialogs.Remove(this);
                    DismissEvent?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        // A button press closes the dialog, then runs the button's listener.
        internal void Press(int which)
        {
            var handler = Buttons[which].Item2;
            // Android's AlertDialog runs the listener first and dismisses after it; this stub does
            // the reverse.
            Dismiss();
            handler?.Invoke(this, new DialogClickEventArgs(which));
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            /// <summary>
            /// The theme id is ignored in this stub, while Android styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId = 0) : base(context)
            {
            }

            internal override AlertDialog Make() => new AlertDialog(Context);
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            SetButton(-2, "Cancel", null);
            SetButton(-1, "OK", (s, e) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public DatePicker DatePicker { get; }
        internal override string Header => "date picker" + DatePicker.Detail();
        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public string Tag { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public void Dismiss() => Dialog?.Dismiss();

        // Shown from the queue, as a committed fragment transaction is; gone when its dialog is dismissed.
        public void Show(FragmentManager manager, string tag)
        {
            Device.Require().Post(() =>
            {
                Activity = manager.Owner;
                Tag = tag;
                manager.Added.Add(this);
                // Only OnCreate and OnCreateDialog are called here; Android also runs the
                // fragment's attach and start steps and shows the dialog from its start step.
                OnCreate(null);
                Dialog = OnCreateDialog(null);
                Dialog.DismissEvent += (s, e) => manager.Added.Remove(this);
                Dialog.Show();
            });
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity owner)
        {
            Owner = owner;
        }

        internal Activity Owner { get; }
        internal List<Fragment> Added { get; } = new List<Fragment>();
        public Fragment FindFragmentByTag(string tag) => Added.FindLast(f => f.Tag == tag);
    }
}
