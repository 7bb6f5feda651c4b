using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using AndroidHost;
using Droid.Activities;
using Xunit;

// One device at a time: the host is the process's UI thread and HOME.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuditApp.Tests
{
    /// <summary>
    /// A fresh device with the app for each test, and the service stand-in's data and log.
    /// </summary>
    static class TestApp
    {
        public const string Company = "8000";
        public const string Email = "auditor@example.com";
        public const string Password = "Passw0rd";

        public static Device NewDevice(int apiLevel = 28)
        {
            var folder = Path.Combine(Path.GetTempPath(), "audit-tests", Guid.NewGuid().ToString("N"));
            var device = new Device(folder, typeof(LoginActivity).Assembly, apiLevel);
            // 001's store keeps its file name from the first use in the process.
            AuditApp.Droid.Repositories.DatabaseService.path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AmsDatabase.db");
            return device;
        }

        /// <summary>
        /// Logs in through the login screen and returns the main screen.
        /// </summary>
        public static string LogIn(Device device)
        {
            device.Start();
            device.Do("type editText1 " + Company);
            device.Do("type editText2 " + Email);
            device.Do("type editText3 " + Password);
            return device.Do("click button1");
        }

        /// <summary>
        /// Runs the commands in order and returns the last screen.
        /// </summary>
        public static string Run(Device device, params string[] commands)
        {
            string screen = device.Screen;
            foreach (var command in commands)
            {
                screen = device.Do(command);
                Assert.DoesNotContain("error:", screen);
            }
            return screen;
        }

        /// <summary>
        /// A stored sub-contractor for the screens that start from the list.
        /// </summary>
        public static global::Droid.Models.SubContractors AddSubContractor(string code)
        {
            var db = new global::Droid.Repositories.DatabaseService();
            db.Add_SubContractor(new global::Droid.Models.SubContractors { SubbyCode = code, OperatorName = "Jo Bloggs" });
            return db.Get_SubContractors().Single(x => x.SubbyCode == code);
        }

        public static string Service(string path)
        {
            using (var http = new HttpClient())
            {
                return http.GetStringAsync(new Uri(new Uri(Environment.GetEnvironmentVariable("AUDIT_API_URL")), path)).Result;
            }
        }
    }
}
