/*
 * Drives the sign-up flow end to end on an emulated device: each test logs in, sends text commands
 * through TestApp.Run and checks the returned screen text. Separate DatabaseService instances seed
 * and read the pending sign-up that the app itself uses. The tests cover the network and
 * pending-entry checks before the contract, and validation and saving across the five pages. They
 * also cover bank-detail refusals, the two signatures saved as PNG files, and the upload to the
 * service, whose request log is read back.
 */
using System.IO;
using System.Linq;
using Xunit;
using static AuditApp.Droid.Helpers.AmsModels;
using Store = Droid.Repositories.DatabaseService;

namespace AuditApp.Tests
{
    /// <summary>
    /// The sign-up: contract, the five pages, the two signatures and the upload.
    /// </summary>
    public class SignupTests
    {
        /// <summary>
        /// Builds a pending sign-up with only the name, excess band and communication preference
        /// set; the completion test relies on these two labels reaching the upload as "1".
        /// </summary>
        static UploadSubContractorModel Pending(string name)
        {
            return new UploadSubContractorModel { OperatorName = name, InsuranceExcessBand = "1 - Basic", PreferredCommunication = "Post" };
        }

        [Fact]
        public void NewSignup_NeedsTheNetwork_OffersAPendingOne_AndNeedsTheContractAccepted()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);

            // With the network off, the new sign-up menu stops at a connection message.
            var screen = TestApp.Run(device, "network off", "menu nav_new_signup");
            Assert.Contains("Internet connection is required to continue.", screen);

            // Seeding a pending row through the store makes the next menu visit offer it; "button
            // OK" first dismisses the connection message.
            new Store().Add_Signup(Pending("Sam Smith"));
            screen = TestApp.Run(device, "button OK", "network on", "menu nav_new_signup");
            Assert.Contains("Found pending entry for: Sam Smith.", screen);
            // Continue reopens page one filled in from the pending row.
            Assert.Contains("txtOperatorName EditText \"Sam Smith\"", TestApp.Run(device, "button Continue"));

            // Start New discards the pending row, so Check_Signup reports none, and opens the
            // contract screen.
            screen = TestApp.Run(device, "menu nav_new_signup", "button Start New");
            Assert.False(new Store().Check_Signup().Status);
            Assert.Contains("pages: 2", screen);
            Assert.Contains("Unlicensed", screen);
            // The accept button stays disabled with its warning text until switchTerms is on, and
            // turning the switch off disables it again.
            Assert.Contains("btnAcceptContract Button \"You must accept contract\" disabled", screen);
            Assert.Contains("btnAcceptContract Button \"Next\"", TestApp.Run(device, "check switchTerms on"));
            Assert.Contains("btnAcceptContract Button \"You must accept contract\" disabled", TestApp.Run(device, "check switchTerms off"));

            // A contract the service cannot give closes the wait dialog with a message.
            var store = new Store();
            // Pointing the cached contract file name at a file the service lacks forces the
            // contract load to fail; leaving to Home and returning reloads it from the changed
            // cache.
            var cache = store.Get_CachData();
            cache.SubbyContractDetails.ContractVersionFileName = "missing.pdf";
            store.Add_CachData(cache);
            screen = TestApp.Run(device, "menu nav_Home", "menu nav_new_signup");
            Assert.Contains("toast \"The contract could not be loaded. Please check your connection and try again.\"", screen);
            Assert.DoesNotContain("Please wait...", screen);
        }

        [Fact]
        public void Pages_AreSavedThroughToTheSignatures()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            // Submitting page one empty shows the name validation dialog, which "button Close"
            // dismisses in the next run.
            var screen = TestApp.Run(device, "menu nav_new_signup", "check switchTerms on", "click btnAcceptContract", "click btnSubmitOperatorPageOne");
            Assert.Contains("Operator name is required", screen);

            // Looking up the postcode and picking an address row fills in street and town.
            screen = TestApp.Run(device, "button Close", "type txtOperatorName Jo Bloggs", "type txtPostCode AB1 2CD", "click btnFindAddress", "row lvAddresses 1");
            Assert.Contains("txtStreet EditText \"2 High Street\"", screen);
            Assert.Contains("txtTown EditText \"Exampleton\"", screen);

            // Page one is saved on submit, so the store already holds the street once page two is
            // shown.
            screen = TestApp.Run(device, "type txtTelephone 0123456789", "type txtEmail jo@example.com", "click btnDOB", "date 1990-05-17", "select spPreferredCommunication Post", "click btnSubmitOperatorPageOne");
            Assert.Contains("\"Bank Details (2/5)\"", screen);
            Assert.Equal("2 High Street", new Store().Get_Signup().Street);

            screen = TestApp.Run(device, "select spBankPaymentType Bank account", "type txtBankAccountName Jo Bloggs", "type txtBankName Bank", "type txtBankAccountNumber 87654321", "type txtBankSortCode 123456");
            // The sort code is shown with dashes while typing but stored as the six digits, as
            // checked further down.
            Assert.Contains("txtBankSortCode EditText \"12-34-56\"", screen);
            screen = TestApp.Run(device, "click btnSubmitOperatorPageTwo", "select spInsuranceExcessBand 2 - Standard", "click btnSubmitOperatorPageThree", "type txtVatNumber GB123", "click btnSubmitOperatorPageFour");
            Assert.Contains("\"Next Of Kin Details (5/5)\"", screen);
            var signup = new Store().Get_Signup();
            Assert.Equal("123456", signup.BankSortCode);
            Assert.Equal("2 - Standard", signup.InsuranceExcessBand);
            Assert.Equal("GB123", signup.VatNumber);
            // Going back two pages shows page three again with its saved excess band selected; the
            // next run steps forward to page five.
            Assert.Contains("spInsuranceExcessBand Spinner [2 - Standard]", TestApp.Run(device, "back", "back"));
            TestApp.Run(device, "click btnSubmitOperatorPageThree", "click btnSubmitOperatorPageFour");

            // Page five checks the name first and then the contact number, one dialog at a time.
            Assert.Contains("Name is required", TestApp.Run(device, "click btnSubmitOperatorPageFive"));
            Assert.Contains("Contact number is required", TestApp.Run(device, "button Close", "type txtNextOfKinName Ann Bloggs", "click btnSubmitOperatorPageFive"));
            screen = TestApp.Run(device, "button Close", "type txtNextOfKinContactNumber 0987654321", "click btnSubmitOperatorPageFive");
            // A valid page five saves the next of kin and moves on to the signature screen.
            Assert.StartsWith("== SignatureActivity", screen);
            Assert.Equal("Ann Bloggs", new Store().Get_Signup().NextOfKinName);
        }

        [Fact]
        public void BankDetails_WarnAboutCheques_AndRefuseDetailsInUse()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            new Store().Add_Signup(Pending("Sam Smith"));
            // Continuing the pending row and completing page one reaches the bank page.
            TestApp.Run(device, "menu nav_new_signup", "button Continue", "type txtTelephone 1", "type txtEmail s@example.com", "type txtStreet 1 Road", "type txtTown Town", "type txtPostCode AB1 2CD", "click btnDOB", "date 1980-01-01", "click btnSubmitOperatorPageOne");

            // Choosing Cheque shows the warning at once, before any submit.
            Assert.Contains("You only get 2 payments by cheque then you must update us with bank account.", TestApp.Run(device, "select spBankPaymentType Cheque"));

            var screen = TestApp.Run(device, "button OK", "select spBankPaymentType Bank account", "click btnSubmitOperatorPageTwo");
            // A validation failure must not leave a wait dialog open.
            Assert.Contains("Bank name is required", screen);
            Assert.DoesNotContain("Please wait...", screen);

            // These bank details are reported as in use, and the refused account number is not
            // saved to the pending row.
            screen = TestApp.Run(device, "button Close", "type txtBankName Bank", "type txtBankAccountNumber 12345678", "type txtBankSortCode 112233", "click btnSubmitOperatorPageTwo");
            Assert.Contains("Bank details already in use.", screen);
            Assert.Null(new Store().Get_Signup().BankAccountNumber);
        }

        [Fact]
        public void Signatures_AreSavedAsPictures_AndCompletionAddsTheSubContractor()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            new Store().Add_Signup(Pending("Pat Signer"));

            // The first signature is saved with button1 and the screen stays for the second;
            // saving the second completes the sign-up.
            TestApp.Run(device, "start SignatureActivity", "sign signatureView 10,10 60,40 120,20", "click button1");
            var screen = TestApp.Run(device, "sign signatureView 5,5 50,50", "click button1");
            Assert.Contains("Sign-up complete", screen);

            var signup = new Store().Get_Signup();
            // Both signature files must be written under the device's Pictures folder as PNG,
            // recognised by the first four bytes of the PNG signature.
            foreach (var path in new[] { signup.SignaturePath, signup.SignatureMPath })
            {
                Assert.StartsWith(Path.Combine(device.Folder, "sdcard", "Pictures"), path);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(path).Take(4));
            }

            // Dismissing the completion message opens the list, which shows the new sub-contractor
            // with the code it was given and both images.
            screen = TestApp.Run(device, "button OK");
            Assert.StartsWith("== SubContractorsActivity", screen);
            var subby = new Store().Get_SubContractors().Single();
            Assert.Contains("\"Pat Signer (" + subby.SubbyCode + ")\"", screen);
            Assert.Contains("Images: 2", screen);
            // The service's log is split into lines, and exactly one must name this operator; in
            // it, both stored labels have been sent as "1".
            var upload = TestApp.Service("/log").Split('\n').Single(x => x.Contains("OperatorName=\"Pat Signer\""));
            Assert.Contains("PreferredCommunication=\"1\"", upload);
            Assert.Contains("InsuranceExcessBand=\"1\"", upload);
        }

        [Fact]
        public void Completion_ShowsTheServiceRefusal_AndLetsTheUserTryAgain()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);
            // An empty operator name makes the service refuse the completion, which then shows an
            // error dialog.
            new Store().Add_Signup(Pending(""));

            var screen = TestApp.Run(device, "start CompleteSignupActivity");
            Assert.Contains("dialog \"Error\"", screen);
            // Try again repeats the attempt and, when refused again, still offers Try again; no
            // sub-contractor is stored, so Get_SubContractors returns null.
            Assert.Contains("[Try again]", TestApp.Run(device, "button Try again"));
            Assert.Null(new Store().Get_SubContractors());
        }
    }
}
