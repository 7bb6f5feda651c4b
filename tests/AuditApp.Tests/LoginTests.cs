using Xunit;

namespace AuditApp.Tests
{
    /// <summary>
    /// Login, the main screen's drawer and logout, as a user drives them.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void Login_ShowsVersionAndNetwork_RefusesAWrongPassword_ThenOpensTheMainScreen()
        {
            var device = TestApp.NewDevice();
            var screen = device.Start();
            Assert.Contains("textView2 TextView \"v1.0\"", screen);
            Assert.Contains("imageView4 ImageView yes_indicator", screen);
            Assert.Contains("imageView6 ImageView yes_indicator", screen);
            Assert.Contains("imageView8 ImageView no_indicator", screen);

            screen = TestApp.Run(device, "type editText1 8000", "type editText2 auditor@example.com", "type editText3 wrong", "click button1");
            Assert.Contains("toast \"Invalid username or password\"", screen);
            Assert.DoesNotContain("Please wait...", screen);
            Assert.StartsWith("== LoginActivity", screen);

            // With no connection the call fails: the wait dialog closes with a message.
            screen = TestApp.Run(device, "network off", "click button1");
            Assert.Contains("toast \"Unable to log in. Please check your connection and try again.\"", screen);
            Assert.DoesNotContain("Please wait...", screen);
            TestApp.Run(device, "network on");

            screen = TestApp.LogIn(device);
            Assert.StartsWith("== MainActivity", screen);
            Assert.Contains("txtHeaderUsername TextView \"Alex Auditor\"", screen);
            // The password goes in a POST body, never in a URL.
            Assert.DoesNotContain("GET AuditUserLogin", TestApp.Service("/log"));

            // Started again while logged in, the app goes straight to the main screen.
            Assert.StartsWith("== MainActivity", device.Start());
        }

        [Fact]
        public void Drawer_GoesHome_OpensTheList_AndLogsOut()
        {
            var device = TestApp.NewDevice();
            TestApp.LogIn(device);

            Assert.Contains("toolbar Toolbar \"Audit App\"", TestApp.Run(device, "menu nav_new_signup", "menu nav_Home"));
            Assert.StartsWith("== SubContractorsActivity", TestApp.Run(device, "menu nav_sync_data"));
            Assert.StartsWith("== MainActivity", TestApp.Run(device, "click button3"));

            Assert.StartsWith("== LoginActivity", TestApp.Run(device, "menu nav_logout"));
            Assert.StartsWith("== LoginActivity", device.Start());
        }
    }
}
