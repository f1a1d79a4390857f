/*
 * Drives the main page as a user and the hosted web app would, on a device signed in to the tenant
 * whose home is Home. Each test builds a Phone and starts MainActivity, then works the page in
 * three ways. It uses named views, it calls Send, which invokes the same jsBridge method the page
 * script calls, and it answers the settings action sheet through ChooseSetting. Assertions read
 * the WebView's URL, the scripts it was asked to run, preferences, Application properties and view
 * state.
 */
using System.Linq;
using System.Threading;
using Android.Webkit;
using ElveNix.Droid;
using Firebase.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ElveNix.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// The home URL the app is expected to open for the tenant name that StartSignedIn stores.
        /// </summary>
        const string Home = "https://tenant-1.example/sites/wizdommobileapp/index.html";

        [Fact]
        public void WebViewOpensStoredTenantsHome()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            Assert.Equal(Home, phone.WebView.Url);
        }

        [Fact]
        public void NewVersionLabelShowsOnlyWhenPortalHasNewerVersion()
        {
            using var phone = new Phone();
            Preferences.Set("tenantName", "prinovex");
            phone.Start();
            // No portal is running here, so the pause only gives any version check time to finish
            // before the label is read.
            Thread.Sleep(500);
            Assert.False(phone.Find<Label>("newVersionLabel").IsVisible);

            // Taken before the restart so that AfterPortalAnswers waits for a request made after
            // this point.
            var answered = LicensePortal.Answered;
            phone.StartPortal(App.version.ToString());
            phone.Start();
            Phone.AfterPortalAnswers(answered);
            Assert.False(phone.Find<Label>("newVersionLabel").IsVisible);

            phone.StartPortal("1.10.0.0");
            phone.Start();
            // The label changes only after the portal's answer arrives, so this polls for up to
            // ten seconds instead of reading once.
            Phone.Eventually(() => phone.Find<Label>("newVersionLabel").IsVisible);
        }

        [Fact]
        public void SettingsRefreshAndNotificationSettingsRunTheirScripts()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            ChooseSetting(phone, "Refresh");
            ChooseSetting(phone, "Notification settings");
            // Only the last two scripts are compared because every page load injects scripts of
            // its own first.
            Assert.Equal(new[] { "location.reload();", "window.location.assign('#!/push')" }, phone.WebView.Scripts.TakeLast(2));
        }

        [Fact]
        public void SignOutUnregistersTokenClearsEverythingAndAsksForCompanyIdAgain()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            // Kept before signing out, because afterwards Page is the company-ID form and
            // phone.WebView would no longer find the hybrid view.
            var webView = phone.WebView;
            // Changes the bar colour so the last assertion shows that sign-out resets it to
            // 333333.
            phone.Send("setPrimaryColor:#12AB34");
            // A token and a cookie are planted so that sign-out has something to unregister and
            // clear.
            Application.Current.Properties["deviceToken"] = "token-1";
            CookieManager.Instance.SetCookie(Home, "session=1");

            ChooseSetting(phone, "Sign out");

            // The unregister script goes to the old web view and carries the token that was stored
            // under deviceToken.
            Assert.Equal("window.pushService.unregisterDevice(\"token-1\");", webView.Scripts.Last());
            Assert.Equal("", Preferences.Get("tenantName", null));
            Assert.Equal("", Preferences.Get("mobileAppUrl", null));
            Assert.False(Application.Current.Properties.ContainsKey("deviceToken"));
            Assert.False(CookieManager.Instance.HasCookies());
            Assert.IsType<TenantInputPage>(phone.Page);
            Assert.Equal(Color.FromHex("333333"), ((NavigationPage)Application.Current.MainPage).BarBackgroundColor);
        }

        [Fact]
        public void WebAppSetsTitleColourAndSpinner()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var navigation = (NavigationPage)Application.Current.MainPage;
            var spinner = phone.Find<ActivityIndicator>("bxLoadingSpinner");

            phone.Send("setTitle:News");
            Assert.Equal("News", phone.Page.Title);
            phone.Send("setPrimaryColor:#12AB34");
            Assert.Equal(Color.FromHex("#12AB34"), navigation.BarBackgroundColor);
            // Both the hex form and the rgb() form of a colour are accepted.
            phone.Send("setPrimaryColor:rgb(12, 34, 56)");
            Assert.Equal(Color.FromRgb(12, 34, 56), navigation.BarBackgroundColor);
            phone.Send("showSpinner:");
            Assert.True(spinner.IsVisible && spinner.IsRunning);
            phone.Send("hideSpinner:");
            Assert.False(spinner.IsVisible || spinner.IsRunning);
        }

        [Fact]
        public void WebAppSetsBottomBarUrlsOrderAndButtons_OrderAndButtonsKeptForNextStart()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            phone.Send("setHomeUrl:#!/news");
            phone.Find<ImageButton>("homeimage").SendClicked();
            Assert.Equal(Home + "#!/news", phone.WebView.Url);

            // Going by the expected order below, each digit picks one button: 1 then 0 put news
            // before home, and 2, 3 and 4 keep the rest in place.
            phone.Send("setBottomSortOrder:10234");
            // The zero in third place hides noticeboard, while people stays visible.
            phone.Send("setEnabledBottomButtons:11011");
            // The second pass runs after a pause and a new MainActivity, so it shows that order
            // and visibility were stored and not only applied to the live views.
            for (var start = 0; start < 2; start++)
            {
                Assert.Equal(new[] { "newsimage", "homeimage", "noticeboardimage", "peopleimage", "menuimage" }.Select(phone.Find<ImageButton>),
                    phone.Find<StackLayout>("bottomButtonsStack").Children.Cast<ImageButton>());
                Assert.False(phone.Find<ImageButton>("noticeboardimage").IsVisible);
                Assert.True(phone.Find<ImageButton>("peopleimage").IsVisible);
                phone.Activity.PerformPause();
                phone.Start();
            }
        }

        [Fact]
        public void BottomBarHighlightsAndLoadsRoute_NothingDuringSignIn()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var news = phone.Find<ImageButton>("newsimage");
            news.SendClicked();
            Assert.Equal(Home + "#!/news/latest", phone.WebView.Url);
            // The tapped button is drawn at full opacity and the others are dimmed to half.
            Assert.Equal(1, news.Opacity);
            Assert.Equal(0.5, phone.Find<ImageButton>("homeimage").Opacity);

            phone.Send("setPeopleUrl:https://people.example/directory");
            phone.Find<ImageButton>("peopleimage").SendClicked();
            Assert.Equal("https://people.example/directory", phone.WebView.Url);

            // While the web view is on a sign-in host, bottom buttons are expected to leave the
            // URL alone.
            phone.WebView.LoadUrl("https://logon.microsoft.com/signin");
            phone.Find<ImageButton>("menuimage").SendClicked();
            Assert.Equal("https://logon.microsoft.com/signin", phone.WebView.Url);
        }

        [Fact]
        public void BackGoesBackInWebHistoryThenToSystem_IgnoredWhileDisabled()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            phone.Find<ImageButton>("newsimage").SendClicked();

            // While back is disabled, pressing it keeps the current page. Once enabled, back first
            // steps through web history, and only at Home does it let the activity finish.
            phone.Send("disableBackBtn");
            phone.Activity.OnBackPressed();
            Assert.Equal(Home + "#!/news/latest", phone.WebView.Url);
            phone.Send("enableBackBtn");
            phone.Activity.OnBackPressed();
            Assert.Equal(Home, phone.WebView.Url);
            Assert.False(phone.Activity.IsFinishing);
            phone.Activity.OnBackPressed();
            Assert.True(phone.Activity.IsFinishing);

            // The page's own back button goes back in page history through a script rather than
            // through the activity.
            phone.MainPage.InvokeBackButton();
            Assert.Equal("window.history.back();", phone.WebView.Scripts.Last());
        }

        [Fact]
        public void PushTokenReachesWebAppWhenItIsReady()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            // The token is handed out before the page reports appReady, so the app must hold it
            // until then; the embedded quote checks that it is escaped inside the script.
            FirebaseMessagingService.HandOutToken(typeof(MainActivity).Assembly, "token\"2");
            phone.Send("appReady");
            Assert.Equal("window.pushService.registerDevice(\"token\\\"2\");", phone.WebView.Scripts.Last());
        }

        static void ChooseSetting(Phone phone, string choice)
        {
            // Catches the sheet request that activating the page's single toolbar item sends, and
            // answers it with choice as if the user had tapped it.
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (page, sheet) => sheet.SetResult(choice));
            ((IMenuItemController)phone.Page.ToolbarItems.Single()).Activate();
            // Unsubscribed so a later call in the same test is not also answered with an earlier
            // choice.
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName);
        }
    }
}
