/*
 * Seeds the device's local audit and sign-up stores directly, then drives the local-audits and
 * local-signups screens and checks the stored records, the picture files and the storage service.
 * StoredAudit and AssertUploaded work as a pair. The first writes three 40000-byte pictures and
 * one audit whose two photos and signature point at them. The second reads that audit back and
 * requires every path to have become a URL in the images container of the local Azure Storage
 * emulator, with the files gone. Uploads run on a default device and on one at API 25, and a
 * failed attempt must not leave the loading overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using AndroidHost;
using AuditApp.Droid.Repositories;
using Xunit;
using static AuditApp.Droid.Helpers.AmsModels;
using static AuditApp.Droid.Repositories.DbModels;

namespace AuditApp.Tests
{
    /// <summary>
    /// The 001 screens: stored audits and their upload, stored sign-ups and their documents.
    /// </summary>
    public class LocalTests
    {
        /// <summary>
        /// The bytes count 0 to 255 over and over; only the length, 40000, is checked after the
        /// download.
        /// </summary>
        static string Picture(Device device, string name)
        {
            var path = Path.Combine(device.Folder, "sdcard", "Pictures", name);
            File.WriteAllBytes(path, Enumerable.Range(0, 40000).Select(x => (byte)x).ToArray());
            return path;
        }

        static List<string> StoredAudit(Device device)
        {
            // Order matters to AssertUploaded: paths[0] is the photo for 370101, paths[1] the one
            // for 370103 and paths[2] the signature.
            var paths = new List<string> { Picture(device, "q1.jpg"), Picture(device, "q2.jpg"), Picture(device, "sign.png") };
            // 370102 has no photo and the third group sets no questions, so the upload has to pass
            // over both.
            new DbAudits().Add_Audit(new Audit
            {
                AuditID = "37",
                AuditName = "DVLA Licence Check",
                SignatureUrl = paths[2],
                AuditGroups = new List<AuditGroup>
                {
                    new AuditGroup { AuditGroupQuestions = new List<AuditGroupQuestion> { new AuditGroupQuestion { AITEM = "370101", ImageUrl = paths[0] }, new AuditGroupQuestion { AITEM = "370102" } } },
                    new AuditGroup { AuditGroupQuestions = new List<AuditGroupQuestion> { new AuditGroupQuestion { AITEM = "370103", ImageUrl = paths[1] } } },
                    new AuditGroup(),
                },
            });
            return paths;
        }

        static void AssertUploaded(List<string> paths)
        {
            // Single fails unless exactly one audit is stored, so this check only holds before a
            // test adds a second one.
            var audit = new DbAudits().DeSerializeAudit(new DbAudits().Get_AuditList().Single().AuditObj);
            // Null question lists and questions without an ImageUrl are skipped, which leaves q1,
            // q2 and then the signature: urls[0] is the upload of q1 and urls[2] the signature's.
            var urls = audit.AuditGroups.Where(g => g.AuditGroupQuestions != null).SelectMany(g => g.AuditGroupQuestions).Select(q => q.ImageUrl).Where(u => u != null).Append(audit.SignatureUrl).ToList();
            Assert.All(urls, u => Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/images/", u));
            Assert.All(paths, p => Assert.False(File.Exists(p)));
            using (var http = new HttpClient())
            {
                // Downloading the blob proves it holds the whole picture, not only that a URL was
                // written.
                Assert.Equal(40000, http.GetByteArrayAsync(urls[0]).Result.Length);
            }
            // The signature's URL, not its local path, must appear in what the service logged.
            Assert.Contains(urls[2], TestApp.Service("/log"));
        }

        [Fact]
        public void LocalAudit_UploadsPhotosAndSignatureWithProgress_ThenShowsSynced()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var paths = StoredAudit(device);

            var screen = TestApp.Run(device, "menu nav_local_audits");
            Assert.Contains("\"DVLA Licence Check\"", screen);
            // The cross marks an audit not yet synced; after the upload a tick takes its place.
            Assert.Contains("closecircleic", screen);

            screen = TestApp.Run(device, "row lvAudits 0", "button Upload Now");
            // Three images: the two question photos and the signature.
            Assert.Contains("toast \"Audit successfully synced with 3 images.\"", screen);
            Assert.Contains("checkcircleic", screen);
            AssertUploaded(paths);

            // A synced audit is not uploaded again; tapping it only shows a toast.
            Assert.Contains("toast \"Audit already synced with the server\"", TestApp.Run(device, "row lvAudits 0"));

            // Offline, the post fails and the attempt ends without leaving the overlay up.
            new DbAudits().Add_Audit(new Audit { AuditID = "33", AuditName = "Health and Safety Audit", AuditGroups = new List<AuditGroup>() });
            // The audit with no groups becomes row 1; going back and reopening the list picks it
            // up, and the network is switched off before its upload.
            screen = TestApp.Run(device, "back", "menu nav_local_audits", "network off", "row lvAudits 1", "button Upload Now");
            Assert.Contains("toast \"An error has occured\"", screen);
            Assert.DoesNotContain("loading", screen);
        }

        [Fact]
        public void LocalAudits_AreAnEmptyListAfterAnAuditScreenWasOpened()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var subby = TestApp.AddSubContractor("SC-LIST");

            // Opening an audit screen and leaving it stores nothing in the local audit list.
            var screen = TestApp.Run(device, "start DvlaAuditActivity SubbyId=" + subby.SubContractorsId, "back", "menu nav_local_audits");

            Assert.Contains("lvAudits ListView 0 rows", screen);
        }

        [Fact]
        public void LocalAudit_BelowApi26_UploadsUnderTheLoadingOverlay()
        {
            var device = TestApp.NewDevice(25);
            TestApp.LogIn(device);
            var paths = StoredAudit(device);

            // A photo that cannot be read ends the attempt without leaving the overlay up.
            File.Delete(paths[0]);
            var screen = TestApp.Run(device, "start AuditLocal", "row lvAudits 0", "button Upload Now");
            Assert.Contains("toast \"An error has occured\"", screen);
            Assert.DoesNotContain("loading", screen);

            // Writing q1.jpg again recreates the same path, so paths still matches what
            // AssertUploaded expects when the retry succeeds.
            Picture(device, "q1.jpg");
            screen = TestApp.Run(device, "row lvAudits 0", "button Upload Now");
            Assert.Contains("checkcircleic", screen);
            Assert.DoesNotContain("loading", screen);
            AssertUploaded(paths);
        }

        [Fact]
        public void LocalSignups_ShowTheirStatus_AndOpenAsTheirStatusSays()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var signups = new DbSignups();
            // Each flag string sets the matching columns: "synced audit signature" sets all three,
            // "synced" only IsSynced, and "" none, which also leaves the name "Op " that is
            // checked at the end.
            foreach (var flags in new[] { "synced audit signature", "synced", "" })
            {
                var row = signups.Get_Signup_By_Id(signups.Add_Signup(new UploadSubContractorModel { OperatorName = "Op " + flags }).Id);
                row.IsSynced = flags.Contains("synced");
                row.IsAudit = flags.Contains("audit");
                row.IsSignature = flags.Contains("signature");
                // In a fresh store the ids are 1, 2 and 3, which gives SC01 and SC02 for the rows
                // checked below.
                row.OperatorCode = "SC0" + row.Id;
                signups.Update_Signup(row);
            }

            var screen = TestApp.Run(device, "menu nav_local_signups");
            Assert.Contains("#0 \"Op synced audit signature\"", screen);
            // The icon follows the status: call for the fully done row, edit for the synced one,
            // send for the unsynced one.
            Assert.Matches("#0 .*ic_call_white_48dp", screen);
            Assert.Matches("#1 .*ic_edit_white_48dp", screen);
            Assert.Matches("#2 .*ic_edit_send_48dp", screen);

            // The fully done row opens a dialog with the operator number, closed with Close; the
            // synced one opens SignupEditSynced and the unsynced one SignupEdit.
            Assert.Contains("Operator's number: SC01", TestApp.Run(device, "row lvSignups 0"));
            screen = TestApp.Run(device, "button Close", "row lvSignups 1");
            Assert.StartsWith("== SignupEditSynced", screen);
            Assert.Contains("Operator code: SC02", screen);
            screen = TestApp.Run(device, "back", "menu nav_local_signups", "row lvSignups 2");
            Assert.StartsWith("== SignupEdit ", screen);
            Assert.Contains("txtSignupName TextView \"Op \"", screen);
        }

        [Fact]
        public void SignupDocuments_AreTakenViewedRetakenAndDeleted()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var signups = new DbSignups();
            var id = signups.Add_Signup(new UploadSubContractorModel { OperatorName = "Jo Bloggs" }).Id;

            var screen = TestApp.Run(device, "start SignupEdit id=" + id, "click btnDocuments");
            Assert.Contains("\"(*) Driving licence\"", screen);
            Assert.Contains("\"Passport\"", screen);

            screen = TestApp.Run(device, "row gvDocs 0", "shoot");
            Assert.Matches("#0 .*bitmap", screen);
            // The photo's path is read from the serialized sign-up and lies under
            // Pictures/AuditImages.
            var first = signups.DeSerializeSignup(signups.Get_Signup_By_Id(id).SignupObj).Documents[0].ImagePath;
            Assert.StartsWith(Path.Combine(device.Folder, "sdcard", "Pictures", "AuditImages"), first);
            // One document does not set IsDocuments; it turns true once rows 0 and 1 both have a
            // photo.
            Assert.False(signups.Get_Signup_By_Id(id).IsDocuments);

            screen = TestApp.Run(device, "row gvDocs 0");
            Assert.Contains("photo ImageView bitmap", screen);
            // Recapture stores a new path and deletes the old file.
            TestApp.Run(device, "click btnRecapture", "shoot");
            var second = signups.DeSerializeSignup(signups.Get_Signup_By_Id(id).SignupObj).Documents[0].ImagePath;
            Assert.NotEqual(first, second);
            Assert.False(File.Exists(first));

            TestApp.Run(device, "row gvDocs 1", "shoot");
            Assert.True(signups.Get_Signup_By_Id(id).IsDocuments);

            // Deleting clears the cell, the file and IsDocuments.
            screen = TestApp.Run(device, "row gvDocs 0", "click btnDelete");
            Assert.Contains("toast \"Image has been deleted\"", screen);
            Assert.Matches("#0 .*emptyImg", screen);
            Assert.False(File.Exists(second));
            Assert.False(signups.Get_Signup_By_Id(id).IsDocuments);
        }
    }
}
