/*
 * Wraps FileStream so that file transfers can report progress through a callback; the enclosing
 * activity does nothing beyond calling the base OnCreate.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AuditApp.Droid.Helpers
{
    [Activity(Label = "ActivityHelper")]
    public class ActivityHelper : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public class ObservableFileStream : System.IO.FileStream
        {
            private Action<long> _callback;

            public ObservableFileStream(string fileName, System.IO.FileMode mode, Action<long> callback) : base(
                fileName, mode)
            {
                _callback = callback;
            }

            public override void Write(byte[] array, int offset, int count)
            {
                // Reports Length before the write, so the callback sees the size without this
                // chunk; a null callback is skipped.
                _callback?.Invoke(Length);
                base.Write(array, offset, count);
            }

            public override int Read(byte[] array, int offset, int count)
            {
                // Likewise reports Position before reading, which is the byte offset already
                // consumed.
                _callback?.Invoke(Position);
                return base.Read(array, offset, count);
            }
        }
    }
}
