/*
 * Tests the first screen: with no stored tenant the app opens the company-ID form, and with a
 * stored one it opens the main page. The form is used as a person would use it, by typing into its
 * entry and pressing OK or Enter. A portal runs during these tests so that names the app does not
 * know are looked up there and refused.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ElveNix.Tests
{
    public class StartAndCompanyIdTests
    {
        [Fact]
        public void FreshDeviceAsksForCompanyId_StoredOneOpensMainPageInStoredColour()
        {
            using var phone = new Phone();
            phone.Start();
            Assert.IsType<TenantInputPage>(phone.Page);
            Assert.Equal("Lets get started", phone.Page.Title);

            Preferences.Set("tenantName", "prinovex");
            // Written straight into Application properties so the restart shows that a stored
            // colour is applied to the bar.
            Application.Current.Properties["PrimaryColor"] = "12AB34";
            // A pause followed by a new activity stands for closing and reopening the app.
            phone.Activity.PerformPause();
            phone.Start();

            Assert.IsType<MainPage>(phone.Page);
            Assert.Equal(Color.FromHex("12AB34"), ((NavigationPage)Application.Current.MainPage).BarBackgroundColor);
        }

        [Fact]
        public void BuiltInIdInAnyCaseIsAccepted_EmptyAndUnknownAreRefusedByPortal()
        {
            using var phone = new Phone();
            phone.StartPortal("1.2.0.0");
            phone.Start();
            var (entry, ok, success) = Form(phone.Page);

            // Upper case shows that the built-in name matches regardless of case, and the form
            // turns green without waiting for the portal.
            entry.Text = "PRINOVEX";
            Assert.Equal(Color.Green, entry.TextColor);
            Assert.True(success.IsVisible);
            Assert.True(ok.IsEnabled);

            foreach (var refused in new[] { "", "nosuchcompany" })
            {
                // Empty and unknown names go to the portal, which answers 404, and waiting for
                // that answer lets the form settle on red before it is checked.
                var answered = LicensePortal.Answered;
                entry.Text = refused;
                Phone.AfterPortalAnswers(answered);
                Assert.Equal(Color.Red, entry.TextColor);
                Assert.False(success.IsVisible);
                Assert.False(ok.IsEnabled);
            }

            ((IEntryController)entry).SendCompleted();
            // Pressing Enter with a refused name leaves the form open and stores nothing.
            Assert.IsType<TenantInputPage>(phone.Page);
            Assert.Equal("", Preferences.Get("tenantName", ""));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OkOrEnterStoresCompanyAndOpensItsHome(bool pressEnter)
        {
            using var phone = new Phone();
            phone.StartPortal("1.2.0.0");
            phone.Start();
            var (entry, ok, _) = Form(phone.Page);

            entry.Text = "prinovex";
            if (pressEnter)
            {
                ((IEntryController)entry).SendCompleted();
            }
            else
            {
                ok.SendClicked();
            }

            const string home = "https://tenant-1.example/sites/wizdommobileapp/index.html";
            // Opening the home page takes a moment, and WebView is null until the main page shows,
            // hence ?. and polling.
            Phone.Eventually(() => phone.WebView?.Url == home);
            Assert.Equal("prinovex", Preferences.Get("tenantName", ""));
            Assert.Equal(home, Preferences.Get("mobileAppUrl", ""));
        }

        static (Entry, Button, Image) Form(Page page)
        {
            // The form is a ContentPage holding a ScrollView holding a StackLayout, and it is
            // expected to contain exactly one entry, one button and one image.
            var children = ((StackLayout)((ScrollView)((ContentPage)page).Content).Content).Children;
            return (children.OfType<Entry>().Single(), children.OfType<Button>().Single(), children.OfType<Image>().Single());
        }
    }
}
