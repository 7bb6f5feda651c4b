// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Interop types (no Android workload here):
// the Java object base (wrapping adapter items), java.io.File on the device folder, and [Export].
using System;
using System.IO;

namespace Java.Lang
{
    /// <summary>
    /// Mono.Android's Java.Lang.Object is backed by a Java peer; this one can wrap any .NET value
    /// and then gives that value's text from ToString. Dispose releases nothing.
    /// </summary>
    public class Object : IDisposable
    {
        readonly object value;

        public Object()
        {
        }

        internal Object(object value)
        {
            this.value = value;
        }

        internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Object(value);
        public override string ToString() => value != null ? value.ToString() : GetType().FullName + "@" + GetHashCode().ToString("x");

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname.Length > 1 ? pathname.TrimEnd('/') : pathname;
        }

        public File(File parent, string child) : this(parent.Path.TrimEnd('/') + "/" + child.TrimStart('/'))
        {
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public override string ToString() => Path;

        public bool Mkdirs()
        {
            try
            {
                return !Exists() && Directory.CreateDirectory(Path).Exists;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

namespace Java.Interop
{
    // Names a method that layout XML reaches through android:onClick.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
