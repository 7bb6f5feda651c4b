// Stand-in for the Microsoft.AppCenter.Crashes package (Android-only, no registry serves it):
// TrackError writes the error and its properties to the host log (stderr with no device).
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var lines = new List<string>();
            lines.Add("TrackError: " + (exception == null ? "(null)" : exception.GetType().FullName + ": " + exception.Message));
            if (properties != null)
            {
                foreach (var pair in properties)
                {
                    lines.Add("  " + pair.Key + " = " + (pair.Value ?? "(null)"));
                }
            }

            var device = AndroidHost.Device.Current;
            foreach (var line in lines)
            {
                if (device != null)
                {
                    device.Log(line);
                }
                else
                {
                    Console.Error.WriteLine(line);
                }
            }
        }
    }
}
