/*
 * Calls app helpers directly instead of through screens: TestApi posts an audit, FileUpload sends
 * files to blob storage, NetworkCheck reads the device network, and a few small helpers are tried
 * as well. Most calls run under Task.Run and block on Result, while UploadToBlobProgress is also
 * started straight from the test thread. Results are checked against the service's /state JSON and
 * /log, the storage over HTTP, the device's log lines and screen dumps. One test changes the
 * process-wide AUDIT_STORAGE variable and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AuditApp.Droid.Helpers;
using Droid.Helpers;
using Xunit;
using static AuditApp.Droid.Helpers.AmsModels;
using Store = Droid.Repositories.DatabaseService;

namespace AuditApp.Tests
{
    /// <summary>
    /// The public calls that no screen uses, each once through the app's code.
    /// </summary>
    public class PublicCallTests
    {
        [Fact]
        public void TestApi_PostsTheHeaderEveryAnswerAndTheCompletion()
        {
            var device = TestApp.NewDevice();
            var photo = Path.Combine(device.Folder, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3, 4, 5 });
            // BaseUrl points at the local service on port 5443; the operator number tags this
            // test's header in the service state.
            var audit = new Audit
            {
                BaseUrl = "127.0.0.1:5443",
                AuditVersionID = "371",
                AuditUserID = "101",
                OperatorNumber = "SC-API",
                AuditGroups = new List<AuditGroup>
                {
                    new AuditGroup
                    {
                        // Checkbox answers go out as codes: Yes as 1, no as 0 and N/A as -1, with
                        // lower-case no included; the TEXT answer none goes as it is.
                        AnswerType = "CHECKBOX",
                        AuditGroupQuestions = new List<AuditGroupQuestion>
                        {
                            new AuditGroupQuestion { AITEM = "370101", Answer = "Yes", ImageUrl = photo },
                            new AuditGroupQuestion { AITEM = "370102", Answer = "no" },
                            new AuditGroupQuestion { AITEM = "370103", Answer = "N/A" },
                        },
                    },
                    new AuditGroup { AnswerType = "TEXT", AuditGroupQuestions = new List<AuditGroupQuestion> { new AuditGroupQuestion { AITEM = "370201", Answer = "none" } } },
                },
            };

            Assert.True(Task.Run(() => new TestApi().Test(audit)).Result);

            var header = JsonNode.Parse(TestApp.Service("/state"))["AuditHeaders"].AsArray().Last(h => h.ToJsonString().Contains("SC-API"));
            var items = header["Items"].AsArray();
            Assert.Equal(new[] { "1", "0", "-1", "none" }, items.Select(i => (string)i["QuestionResponse"]));
            // Only 370101, the one with an ImageUrl, is sent with a file.
            Assert.Equal(new[] { true, false, false, false }, items.Select(i => (bool)i["HasFile"]));
            Assert.Contains("\"Completed\":true", header.ToJsonString());

            // An answer the service refuses leaves the audit uncompleted.
            audit.OperatorNumber = "SC-API-REFUSED";
            // A new operator number keeps this header apart from the first; the refused item makes
            // Test return false.
            audit.AuditGroups[1].AuditGroupQuestions[0].AITEM = "379999";
            Assert.False(Task.Run(() => new TestApi().Test(audit)).Result);
            var refused = JsonNode.Parse(TestApp.Service("/state"))["AuditHeaders"].AsArray().Last(h => h.ToJsonString().Contains("SC-API-REFUSED"));
            Assert.Contains("\"Completed\":false", refused.ToJsonString());
        }

        [Fact]
        public void FileUpload_PutsTheFileInTheImagesContainer_OrReportsAFailedUpload()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var path = Path.Combine(device.Folder, "upload.jpg");
            // Each byte is x*7 wrapped to a byte, so the downloads below must match every byte and
            // not only the length.
            var bytes = Enumerable.Range(0, 50000).Select(x => (byte)(x * 7)).ToArray();
            File.WriteAllBytes(path, bytes);

            using (var http = new HttpClient())
            {
                var plain = Task.Run(() => FileUpload.UploadToBlobNoprogress(path)).Result;
                // Started on the UI thread, as the app starts it; its dialog is updated there.
                var progress = FileUpload.UploadToBlobProgress(path, device.CurrentActivity).Result;
                var withDialog = Task.Run(() => FileUpload.UploadToBlob(path, device.CurrentActivity));
                device.Do("show");
                // Each call returns the URL of its blob, and each download must give back the same
                // bytes.
                Assert.Equal(bytes, http.GetByteArrayAsync(plain).Result);
                Assert.Equal(bytes, http.GetByteArrayAsync(progress).Result);
                Assert.Equal(bytes, http.GetByteArrayAsync(withDialog.Result).Result);
            }
            // No txtProgress on the screen means the progress dialog closed once the uploads were
            // done.
            Assert.DoesNotContain("txtProgress", device.Do("show"));

            // A missing file gives null instead of a URL and leaves an "Upload File with progress"
            // line in the device log.
            Assert.Null(Task.Run(() => FileUpload.UploadToBlobProgress(Path.Combine(device.Folder, "missing.jpg"), device.CurrentActivity)).Result);
            Assert.Contains(device.LogLines, x => x.Contains("Upload File with progress"));

            // Blocks the storage refuses give no URL, and the dialog closes.
            var storage = Environment.GetEnvironmentVariable("AUDIT_STORAGE");
            // Swaps the AccountKey in the connection string for one the storage does not accept;
            // finally puts it back, since the variable is shared by the whole process.
            Environment.SetEnvironmentVariable("AUDIT_STORAGE", System.Text.RegularExpressions.Regex.Replace(storage, "AccountKey=[^;]*", "AccountKey=" + Convert.ToBase64String(new byte[64])));
            try
            {
                Assert.Null(FileUpload.UploadToBlobProgress(path, device.CurrentActivity).Result);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AUDIT_STORAGE", storage);
            }
            Assert.DoesNotContain("txtProgress", device.Do("show"));
        }

        [Fact]
        public void NetworkCheck_FollowsTheDeviceNetwork()
        {
            var device = TestApp.NewDevice();
            // Cellular without WiFi: isConnected and isLTE are true, and isWiFi is false.
            device.NetworkConnected = true;
            device.WiFi = false;
            device.Cellular = true;
            Assert.True(NetworkCheck.isConnected());
            Assert.False(NetworkCheck.isWiFi());
            Assert.True(NetworkCheck.isLTE());
            Assert.True(Task.Run(() => new NetworkCheck().isReacheable()).Result);

            // With the network off every check is false, reachability included.
            device.Do("network off");
            Assert.False(NetworkCheck.isConnected());
            Assert.False(NetworkCheck.isLTE());
            Assert.False(Task.Run(() => new NetworkCheck().isReacheable()).Result);
        }

        [Fact]
        public void InsuranceExcessBands_AreFetchedAndStored()
        {
            TestApp.NewDevice();

            // A true isOK is not enough: the three bands must also be in the store, in this order.
            Assert.True(Task.Run(() => new WebApiHelper().GetInsuranceExcessBands()).Result.isOK);

            Assert.Equal(new[] { "Basic", "Standard", "Premium" }, new Store().Get_InsuranceExcessBands().Select(x => x.BandName));
        }

        [Fact]
        public void SampleSize_IsTheLargestPowerOfTwoThatKeepsTheRequestedSize()
        {
            var photo = new Android.Graphics.BitmapFactory.Options { OutWidth = 4000, OutHeight = 3000 };

            // 4000x3000 divided by 4 is exactly 1000x750, while 8 would give 500x375, below the
            // request, so 4 is the largest that keeps the size; asking for full size gives 1.
            Assert.Equal(4, FileUpload.calculateInSampleSize(photo, 1000, 750));
            Assert.Equal(1, FileUpload.calculateInSampleSize(photo, 4000, 3000));
        }

        [Fact]
        public void Serialize_RoundTripsAString()
        {
            var bytes = AuditApp.Droid.Repositories.DatabaseService.Serialize("audit 37");

            Assert.Equal("audit 37", AuditApp.Droid.Repositories.DatabaseService.Deserialize(bytes));
        }

        [Fact]
        public void GMTDateTime_IsLondonTime()
        {
            var london = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Europe/London"));

            // The two clocks are read moments apart, so up to five seconds of difference is
            // allowed; during British Summer Time London is an hour ahead of UTC.
            Assert.True(Math.Abs((DateTimeExt.GetGMTDateTime() - london).TotalSeconds) < 5);
        }
    }
}
