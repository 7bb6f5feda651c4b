// Stand-in for Mono.Android's small namespaces (no Android workload here): Android.OS bundles, the
// build version (the host's API level) and external storage under the device folder; Android.Net
// file URIs; Android.Provider, Android.Runtime, Android.Util, Android.Text, Android.Locations,
// Android.Media orientations; Android.Manifest permissions and the framework's Android.Resource ids.
using System;
using System.Collections.Generic;
using System.IO;
using AndroidHost;

namespace Android.OS
{
    /// <summary>
    /// Bundles, file URIs, external storage and the build version all work in process. Storage
    /// paths come from the simulated device folder, and the API level comes from the simulated
    /// device.
    /// </summary>
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public void PutString(string key, string value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutParcelable(string key, IParcelable value) => map[key] = value;
        public string GetString(string key) => Get(key) as string;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;
        object Get(string key) => key != null && map.TryGetValue(key, out var v) ? v : null;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29
    }

    public class Build
    {
        public class VERSION
        {
            /// <summary>
            /// Android reads the API level from the system build; this stub takes the simulated
            /// device's level and falls back to 28 when no device is current.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(Device.Current?.ApiLevel ?? 28);
        }
    }

    public class Environment
    {
        public static string DirectoryPictures => "Pictures";
        /// <summary>
        /// External storage is the simulated device's SdCard folder, not a mounted volume.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Require().SdCard);
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Device.Require().SdCard, type ?? ""));
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : text;
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Runtime
{
    // Marks an int parameter that the binding generator turned into an enum.
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    // The XML attributes of one layout element, handed to a view's constructor.
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberVariationPassword = 0x10,
        TextVariationPassword = 0x80,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000
    }

    public interface IInputFilter
    {
        // Returns null to accept the replacement, or the text to use instead.
        string Filter(string source, int start, int end, string dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        public string Filter(string source, int start, int end, string dest, int dstart, int dend)
        {
            // Android's LengthFilter also shortens the kept text so that it never ends in half of
            // a surrogate pair; this stub always cuts at exactly keep characters.
            int keep = Max - (dest.Length - (dend - dstart));
            return keep <= 0 ? "" : keep >= end - start ? null : source.Substring(start, keep);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.Media
{
    // EXIF orientation tag values, as ExifInterface reports them.
    public enum Orientation
    {
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // The framework's own resources (ids below the app's 0x7f package).
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int Text1 = 0x01020014;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
        }
    }
}
