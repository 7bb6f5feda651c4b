// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res (no Android
// workload here): contexts, intents with extras, shared preferences kept as files in the device
// folder, package info and permissions from the app's manifest, string resources.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using AndroidHost;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName => Device.Require().Res.Package;
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual Resources Resources => Device.Require().Resources;
        public string GetString(int resId) => Resources.GetString(resId);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Require().Preferences(name);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivity(Intent intent) => Device.Require().Launch(intent, null, -1);
    }

    public class Intent : Java.Lang.Object
    {
        readonly Bundle extras = new Bundle();

        public Intent(string action = null)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // The context is ignored and only the class is kept, while Android also takes the
            // package name for the component from the context.
            Component = type;
        }

        internal Type Component { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Intent PutExtra(string name, string value) => Put(() => extras.PutString(name, value));
        public Intent PutExtra(string name, bool value) => Put(() => extras.PutBoolean(name, value));
        public Intent PutExtra(string name, int value) => Put(() => extras.PutInt(name, value));
        public Intent PutExtra(string name, IParcelable value) => Put(() => extras.PutParcelable(name, value));
        public string GetStringExtra(string name) => extras.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => extras.GetParcelable(name);
        public override string ToString() => "Intent { " + (Action != null ? "act=" + Action : "cmp=" + Component?.Name) + " }";

        Intent Put(Action put)
        {
            put();
            return this;
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var res = Device.Require().Res;
            // Only the app's own package gets an answer here; any other name throws
            // NameNotFoundException, even where Android would find that package installed.
            return packageName == res.Package ? new PackageInfo { PackageName = res.Package, VersionName = res.VersionName, VersionCode = res.VersionCode }
                : throw new NameNotFoundException(packageName);
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public string GetString(int id) => Device.Require().Res.GetString(id);
        public string[] GetStringArray(int id) => Device.Require().Res.GetStringArray(id);

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
