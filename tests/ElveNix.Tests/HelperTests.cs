/*
 * Checks the app's helper methods on their own: which URLs count as external, how CallURLAsync
 * turns portal replies into a body or null, how embedded images are found, and the order in which
 * getUrl looks for the company's home URL. Tests that touch the portal or stored preferences first
 * create a Phone. That gives them an empty device folder and a portal address where nothing
 * listens yet.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace ElveNix.Tests
{
    public class HelperTests
    {
        [Fact]
        public void IsExternalUrlKeepsWhitelistedAddressesInApp()
        {
            // Case is expected not to matter in scheme or host, so an upper-case whitelisted
            // address still stays in the app.
            Assert.False(Utilities.IsExternalUrl("HTTPS://Customer.SharePoint.com/sites/news"));
            Assert.True(Utilities.IsExternalUrl("https://www.example.org/"));
        }

        [Fact]
        public async Task CallUrlGivesBodyOfSuccess_NullForRefusedOrUnreachable()
        {
            using var phone = new Phone();
            // Read before StartPortal, when nothing listens on this port, so a call to it gets a
            // refused connection.
            var unreachable = TenantUtil.LicensePortalUrl;
            phone.StartPortal("2.0.1.0");
            var portal = TenantUtil.LicensePortalUrl;
            Assert.Equal("\"2.0.1.0\"", await Utilities.CallURLAsync(portal + "/api/functions/getmobileappversion", Utilities.httpMethod.GET));
            // The portal answers 404 to every path except getmobileappversion, so this checks that
            // a refused request gives null rather than an error body.
            Assert.Null(await Utilities.CallURLAsync(portal + "/api/functions/getmobileappurl/prinovex", Utilities.httpMethod.GET));
            Assert.Null(await Utilities.CallURLAsync(unreachable, Utilities.httpMethod.GET));
        }

        [Fact]
        public void ReturnResourcePathFindsEmbeddedSuccessImage()
        {
            var path = new Utilities().ReturnResourcePath("success.png");
            Assert.NotNull(typeof(TenantInputPage).Assembly.GetManifestResourceStream(path));
            // An unknown resource name gives an empty string, not null.
            Assert.Equal("", new Utilities().ReturnResourcePath("missing.png"));
        }

        [Fact]
        public void GetUrlTakesStoredUrlThenBuiltInTenantThenPortal()
        {
            using var phone = new Phone();
            // A fresh device has no stored URL or tenant name and no portal running, so the result
            // is empty.
            Assert.Equal("", TenantUtil.getUrl());

            Preferences.Set("tenantName", "JalValix");
            // A tenant name the app knows resolves without the portal, and the result is written
            // back to mobileAppUrl, as the next line checks.
            Assert.Equal("https://tenant-3.example/sites/wizdommobileapp/index.html", TenantUtil.getUrl());
            Assert.Equal("https://tenant-3.example/sites/wizdommobileapp/index.html", Preferences.Get("mobileAppUrl", ""));

            // A stored mobileAppUrl takes priority over the tenant name.
            Preferences.Set("mobileAppUrl", "https://intranet.example/mobile/index.html");
            Assert.Equal("https://intranet.example/mobile/index.html", TenantUtil.getUrl());

            // With the URL cleared and an unknown tenant, the lookup falls to the portal, whose
            // 404 gives an empty result.
            phone.StartPortal("1.2.0.0");
            Preferences.Set("mobileAppUrl", "");
            Preferences.Set("tenantName", "nosuchcompany");
            Assert.Equal("", TenantUtil.getUrl());
        }
    }
}
