/*
 * Checks the storage classes directly, without the UI. It covers DatabaseService's single login
 * pair with its downloaded logo, the cached data cleared on logout and the single pending sign-up
 * row, as well as the DbAudits and DbSignups tables. It then checks the WebApiHelper login that
 * fills the login, logo and cache stores. Each test first calls TestApp.NewDevice, which sets the
 * store's database path for the new device; the service address comes from the AUDIT_API_URL
 * environment variable.
 */
using System.Linq;
using System.Threading.Tasks;
using AuditApp.Droid.Repositories;
using Droid.Helpers;
using Xunit;
using static AuditApp.Droid.Helpers.AmsModels;
using static AuditApp.Droid.Repositories.DbModels;
using Store = Droid.Repositories.DatabaseService;

namespace AuditApp.Tests
{
    /// <summary>
    /// The stores that login and sign-up rest on, and the login call that fills them.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Company data whose logo URL Add_LoginData downloads and stores as bytes.
        /// </summary>
        static CountryCodeResponseData Company(string logo)
        {
            return new CountryCodeResponseData { Country = "United Kingdom", logo = logo };
        }

        static string Logo()
        {
            // Turns the service's JSON endpoint address into the logo address for the same company
            // code as TestApp.Company; the Replace only changes anything if AUDIT_API_URL contains
            // that endpoint path.
            return System.Environment.GetEnvironmentVariable("AUDIT_API_URL").Replace("json/jsondata.asmx/", "logos/logo-8000.png");
        }

        [Fact]
        public void LoginData_KeepsOnePairWithItsLogo()
        {
            TestApp.NewDevice();
            var db = new Store();

            // A second Add_LoginData replaces the first, so only the latest user is read back, and
            // the logo is stored as PNG bytes.
            Assert.True(db.Add_LoginData(Company(Logo()), new UserLoginResponseData { AuditUserName = "First" }).Status);
            Assert.True(db.Add_LoginData(Company(Logo()), new UserLoginResponseData { AuditUserName = "Second" }).Status);

            Assert.Equal("Second", db.Get_UserData().AuditUserName);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, db.Get_LoginCode().LogoBytes.Take(4));
        }

        [Fact]
        public void LoginData_WithAnUnreachableLogo_FailsAndKeepsTheEarlierLogin()
        {
            TestApp.NewDevice();
            var db = new Store();
            db.Add_LoginData(Company(Logo()), new UserLoginResponseData { AuditUserName = "First" });

            // A logo that cannot be downloaded fails the whole call with a message, and the
            // earlier user stays stored.
            var response = db.Add_LoginData(Company("http://127.0.0.1:1/logo.png"), new UserLoginResponseData { AuditUserName = "Second" });

            Assert.False(response.Status);
            Assert.NotEmpty(response.Message);
            Assert.Equal("First", db.Get_UserData().AuditUserName);
        }

        [Fact]
        public void CachData_RoundTripsUntilLogout()
        {
            TestApp.NewDevice();
            var db = new Store();
            // No cache exists on a new device, so Get_CachData returns null.
            Assert.Null(db.Get_CachData());

            db.Add_CachData(new DataForCaching { Countries = new System.Collections.Generic.List<Country> { new Country { CountryName = "France", DisplayOrder = 2 } } });
            Assert.Equal("France", db.Get_CachData().Countries.Single().CountryName);

            // GetLogout reports success and removes the cached data.
            Assert.True(db.GetLogout());
            Assert.Null(db.Get_CachData());
        }

        [Fact]
        public void PendingSignup_IsOneRowUntilCleared()
        {
            TestApp.NewDevice();
            var db = new Store();
            // Check_Signup is false until a pending row exists.
            Assert.False(db.Check_Signup().Status);

            db.Add_Signup(new UploadSubContractorModel { OperatorName = "First" });
            var signup = db.Get_Signup();
            signup.Town = "Exampleton";
            // Update_Signup changes the existing row in place.
            Assert.True(db.Update_Signup(signup).Status);
            Assert.True(db.Check_Signup().Status);
            Assert.Equal("Exampleton", db.Get_Signup().Town);

            // Adding again replaces the pending row instead of merging into it, so the Town set
            // earlier is gone.
            db.Add_Signup(new UploadSubContractorModel { OperatorName = "Second" });
            Assert.Equal("Second", db.Get_Signup().OperatorName);
            Assert.Null(db.Get_Signup().Town);

            // Clearing leaves no row: Check_Signup is false and Get_Signup returns null.
            Assert.True(db.Clear_Signup().Status);
            Assert.False(db.Check_Signup().Status);
            Assert.Null(db.Get_Signup());
        }

        [Fact]
        public void Audits_AreStoredUnsyncedAndUpdated()
        {
            TestApp.NewDevice();
            var audits = new DbAudits();
            // The creation time needs the logged-in user's time difference.
            Assert.False(audits.Add_Audit(new Audit { AuditName = "DVLA" }).Status);

            // Once login data carries a time difference, adding succeeds and the audit is stored
            // as unsynced with its serialized object.
            new Store().Add_LoginData(Company(Logo()), new UserLoginResponseData { AuditUserName = "Alex", TimeDifference = 1 });
            var added = audits.Add_Audit(new Audit { AuditID = "37", AuditName = "DVLA" });
            var stored = audits.Get_Audit_By_Id(added.Id);
            Assert.False(stored.IsSynced);
            Assert.Equal("37", audits.DeSerializeAudit(stored.AuditObj).AuditID);

            stored.IsSynced = true;
            stored.HeaderId = 1001;
            stored.Name = "Renamed";
            // Update_Audit writes the sync flag and header id, but the stored Name stays as it was
            // added, and no second row is created.
            Assert.True(audits.Update_Audit(stored).Status);
            var updated = audits.Get_Audit_By_HeaderId(1001);
            Assert.True(updated.IsSynced);
            Assert.Equal("DVLA", updated.Name);
            Assert.Single(audits.Get_AuditList());
        }

        [Fact]
        public void Signups_AreStoredWithTheirFlags()
        {
            TestApp.NewDevice();
            var signups = new DbSignups();
            // The stored row takes its Name from OperatorName and keeps the whole model
            // serialized.
            var added = signups.Add_Signup(new UploadSubContractorModel { OperatorName = "Sam Smith", Town = "Exampleton" });

            var stored = signups.Get_Signup_By_Id(added.Id);
            Assert.Equal("Sam Smith", stored.Name);
            Assert.Equal("Exampleton", signups.DeSerializeSignup(stored.SignupObj).Town);

            stored.IsBankDetails = true;
            stored.OperatorCode = "SC0001";
            // Updating the flags and code of an existing id succeeds.
            Assert.True(signups.Update_Signup(stored).Status);
            Assert.True(signups.Get_SignupList().Single().IsBankDetails);

            // Updating an unknown id fails and does not create a row.
            Assert.False(signups.Update_Signup(new SignupHelper { Id = 99 }).Status);
            Assert.Null(signups.Get_Signup_By_Id(99));
        }

        [Fact]
        public void Login_StoresTheUserTheCompanyLogoAndTheCachedData()
        {
            TestApp.NewDevice();

            // The async login runs on a pool thread while the test blocks on its result.
            var result = Task.Run(() => new WebApiHelper().Login(TestApp.Email, TestApp.Password, TestApp.Company)).Result;

            var db = new Store();
            Assert.True(result.isOK);
            Assert.Equal("Alex Auditor", db.Get_UserData().AuditUserName);
            Assert.NotEmpty(db.Get_LoginCode().LogoBytes);
            // A successful login stores the user, a non-empty logo and the cached audits, whose
            // ids are sorted so the comparison ignores their stored order.
            Assert.Equal(new[] { "33", "37" }, db.Get_CachData().Audits.Select(x => x.AuditID).OrderBy(x => x));
        }

        [Theory]
        [InlineData(TestApp.Email, "wrong", TestApp.Company)]
        [InlineData(TestApp.Email, TestApp.Password, "9999")]
        public void Login_WithAWrongPasswordOrCompany_StoresNothing(string email, string password, string company)
        {
            TestApp.NewDevice();

            // A wrong password or an unknown company code both fail the login and leave no user
            // data stored.
            var result = Task.Run(() => new WebApiHelper().Login(email, password, company)).Result;

            Assert.False(result.isOK);
            Assert.Null(new Store().Get_UserData());
        }
    }
}
