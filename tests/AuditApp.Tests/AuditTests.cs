/*
 * Drives the app's audit and employment-history screens through TestApp's scripted device
 * commands. It then checks the screen dump that Run returns, the records in the local store and
 * the lines the service writes to /log. Each test starts a fresh device, logs in and adds a
 * sub-contractor with its own code, such as SC-DVLA, so the test can pick its own calls out of the
 * log.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static AuditApp.Droid.Helpers.AmsModels;
using Store = Droid.Repositories.DatabaseService;

namespace AuditApp.Tests
{
    /// <summary>
    /// A sub-contractor's DVLA and health and safety audits and employment history.
    /// </summary>
    public class AuditTests
    {
        /// <summary>
        /// Repeats the given commands plus a btnNext click once per question: Answers(2, "select
        /// spAnswer N/A") gives select, next, select, next, and Answers(3) with no commands gives
        /// three bare btnNext clicks.
        /// </summary>
        static string[] Answers(int count, params string[] each)
        {
            return Enumerable.Repeat(each.Concat(new[] { "click btnNext" }), count).SelectMany(x => x).ToArray();
        }

        [Fact]
        public void DvlaAudit_IsAnsweredByGroup_ThenCompletePostsEveryAnswer()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var subby = TestApp.AddSubContractor("SC-DVLA");

            var screen = TestApp.Run(device, "start DvlaAuditActivity SubbyId=" + subby.SubContractorsId);
            Assert.Contains("\"DVLA Licence Check\"", screen);
            // button2 is the Complete button, which stays off the screen until every group has
            // been answered.
            Assert.DoesNotContain("button2", screen);

            // Group 0 opens at its first question, which gets No, a note and a photo; the two
            // Answers below take the rest, so this group has three questions.
            TestApp.Run(device, "row audit_listView 0", "select spAnswer No", "type txtNotes scratched", "click btnPhoto", "shoot", "click btnNext");
            screen = TestApp.Run(device, Answers(2, "select spAnswer N/A"));
            // A tick marks a finished group and a cross marks one still open.
            Assert.Contains("#0 \"Driving licence\" checkcircleic", screen);
            Assert.Contains("#1 \"Endorsements\" closecircleic", screen);
            Assert.DoesNotContain("button2", screen);

            screen = TestApp.Run(device, new[] { "row audit_listView 1" }.Concat(Answers(2, "type txtAnswer none")).ToArray());
            Assert.Contains("button2 Button \"Complete\"", screen);
            // The completed flag is stored as soon as the last group is finished, before Complete
            // is pressed.
            Assert.True(new Store().Get_SubContractor(subby.SubContractorsId.ToString()).isDVLACpl);
            Assert.Contains("toast \"This audit is completed\"", TestApp.Run(device, "row audit_listView 0"));

            Assert.Contains("DVLA: done", TestApp.Run(device, "click button2"));
            var log = TestApp.Service("/log");
            // The header's ID comes from the service's reply on the same log line, and items are
            // counted only under that ID, so answers from other runs are left out.
            var header = Regex.Match(log, "CreateAuditResponseHeader AuditVersionID=\"371\".*CustomerCode=\"8000\" VehicleReg=\"\" OperatorCode=\"SC-DVLA\".*\"AuditResponseHeaderID\":\"(\\d+)\"").Groups[1].Value;
            var items = log.Split('\n').Where(x => x.Contains("CreateAuditReponseItem") && x.Contains("HeaderID=\"" + header + "\"")).ToList();
            // Five answers: three in group 0 and two in group 1.
            Assert.Equal(5, items.Count);
            Assert.Contains(items, x => x.Contains("ItemID=\"370101\" QuestionResponse=\"No\" Notes=\"scratched\" file="));
            Assert.Single(items, x => x.Contains("file="));

            // An answer the service refuses keeps the screen open to try again.
            var temp = new Store().Get_AuditTemp("SC-DVLA");
            // The saved answers for SC-DVLA are edited in the store, so reopening the screen
            // resumes them with 379999 in place of 370102.
            temp.SavedAuditQuestionsStr = temp.SavedAuditQuestionsStr.Replace("370102", "379999");
            new Store().Update_AuditTemp(temp);
            screen = TestApp.Run(device, "start DvlaAuditActivity SubbyId=" + subby.SubContractorsId, "click button2");
            Assert.Contains("toast \"The audit could not be uploaded. Please try again.\"", screen);
            Assert.StartsWith("== DvlaAuditActivity", screen);
        }

        [Fact]
        public void HandSAudit_CompletesOnItsOwnGroups()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var subby = TestApp.AddSubContractor("SC-HS");

            TestApp.Run(device, "start HandSAuditActivity SubbyId=" + subby.SubContractorsId);
            // Three groups here: three questions and then two stepped through without an answer,
            // then two text questions answered ok.
            TestApp.Run(device, new[] { "row audit_listView 0" }.Concat(Answers(3)).Concat(new[] { "row audit_listView 1" }).Concat(Answers(2)).ToArray());
            var screen = TestApp.Run(device, new[] { "row audit_listView 2" }.Concat(Answers(2, "type txtAnswer ok")).ToArray());
            Assert.Contains("button2 Button \"Complete\"", screen);

            screen = TestApp.Run(device, "click button2");
            Assert.Contains("H&S: done", screen);
            // Each audit keeps its own status, so DVLA is still to do for this sub-contractor.
            Assert.Contains("DVLA: to do", screen);
            Assert.Matches("CreateAuditResponseHeader AuditVersionID=\"331\".*CustomerCode=\"8000\" VehicleReg=\"\" OperatorCode=\"SC-HS\"", TestApp.Service("/log"));
        }

        [Fact]
        public void EmploymentHistory_IsUploaded_AndCompleteClearsThePendingSignup()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var subby = TestApp.AddSubContractor("SC-EMP");
            // A pending sign-up is stored first, so the test can see Complete clear it.
            new Store().Add_Signup(new UploadSubContractorModel { OperatorName = "Jo Bloggs" });

            var screen = TestApp.Run(device, "start EmploymentHistoryActivity SubbyId=" + subby.SubContractorsId, "type txtEmployerName Acme Ltd",
                "click btnFrom", "date 2015-01-31", "click btnTo", "date 2019-06-30", "click btnSubmit");
            Assert.Contains("Employment history saved for SC-EMP", screen);
            // Dates are expected in ToShortDateString form, so the check follows the current
            // culture; no address was typed, so EmployerAddress is empty.
            Assert.Contains("UploadSubContractorEmploymentHistory SubbyCode=\"SC-EMP\" EmployerName=\"Acme Ltd\" EmployerAddress=\"\" DateFrom=\"" + new DateTime(2015, 1, 31).ToShortDateString()
                + "\" DateTo=\"" + new DateTime(2019, 6, 30).ToShortDateString() + "\"", TestApp.Service("/log"));

            screen = TestApp.Run(device, "button Complete");
            Assert.Contains("Employment: done", screen);
            Assert.False(new Store().Check_Signup().Status);
        }

        [Fact]
        public void EmploymentHistory_WithoutAnEmployer_GoesBackToTheList()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            var subby = TestApp.AddSubContractor("SC-NONE");

            var screen = TestApp.Run(device, "start EmploymentHistoryActivity SubbyId=" + subby.SubContractorsId, "click btnSubmit");
            Assert.Contains("Employment: to do", screen);
            Assert.DoesNotContain("SubbyCode=\"SC-NONE\"", TestApp.Service("/log"));
        }
    }
}
