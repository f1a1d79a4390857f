/*
 * Calls the web view's client callbacks directly, as the browser engine would. The effects are
 * checked on the app and on StandInDevice, which records started activities and shown dialogs. The
 * tests cover page start and finish, links that leave the app, HTTP sign-in prompts, new-window
 * requests and file upload.
 */
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Uri = Android.Net.Uri;

namespace ElveNix.Tests
{
    public class WebViewClientTests
    {
        const string Home = "https://tenant-1.example/sites/wizdommobileapp/index.html";
        /// <summary>
        /// Injected when a page finishes, so that page script can reach jsBridge through
        /// invokeCSharpAction.
        /// </summary>
        const string BridgeFunction = "javascript: function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        [Fact]
        public void PageStartAndFinishDriveSpinnerCurrentUrlAndInjectedScripts()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var webView = phone.WebView;
            var hybridWebView = phone.Find<ElveNix.HybridWebView>("hybridWebView");
            // After the first load come the bridge function and then the script that hides the web
            // page's own navigation.
            Assert.Equal(new[] { BridgeFunction, "$('.navigation').css('display', 'none');" }, webView.Scripts);

            const string other = "https://tenant-1.example/sites/wizdommobileapp/default.aspx";
            // Called by hand to see the state between start and finish: the spinner flag is set
            // and CurrentURL already holds the new address.
            webView.WebViewClient.OnPageStarted(webView, other, null);
            Assert.True(hybridWebView.IsLoading);
            Assert.Equal(other, Application.Current.Properties["CurrentURL"]);
            // After two more loads of the same address, only one further bridge function is
            // expected, and the navigation script is not repeated.
            webView.LoadUrl(other);
            webView.LoadUrl(other);
            Assert.False(hybridWebView.IsLoading);
            Assert.Equal(new[] { BridgeFunction }, webView.Scripts.Skip(2));
        }

        [Fact]
        public void ExternalLinksOpenInCustomTab_WhitelistedStay_OtherSchemesNeedAnApp()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var webView = phone.WebView;

            // An outside address leaves the web view at Home and starts one activity carrying the
            // link.
            webView.FollowLink("https://www.example.org/article");
            Assert.Equal(Home, webView.Url);
            Assert.Equal("https://www.example.org/article", StandInDevice.StartedActivities.Single().Intent.Data.ToString());
            // A sign-in host is opened inside the web view instead.
            webView.FollowLink("https://login.microsoftonline.com/common");
            Assert.Equal("https://login.microsoftonline.com/common", webView.Url);

            // With no app for the scheme a dialog is shown; after mailto is installed, the same
            // link starts an activity and no second dialog appears.
            webView.FollowLink("mailto:anna@example.org");
            Assert.Equal("Application not found", StandInDevice.Dialogs.Single().Title);
            StandInDevice.InstalledSchemes.Add("mailto");
            webView.FollowLink("mailto:anna@example.org");
            Assert.Equal("mailto:anna@example.org", StandInDevice.StartedActivities.Last().Intent.Data.ToString());
            Assert.Single(StandInDevice.Dialogs);
        }

        [Fact]
        public void HttpSignIn_PortalHostUsesStoredCredentialsUntilRejected_CancelEndsRequest()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var webView = phone.WebView;
            var first = new HttpAuthHandler();
            // The first request for this host has nothing stored, so a Login dialog asks for a
            // name and a password.
            webView.WebViewClient.OnReceivedHttpAuthRequest(webView, first, "tenant-12.example", "intranet");

            var login = StandInDevice.Dialogs.Single();
            Assert.Equal("Login", login.Title);
            ((EditText)((LinearLayout)login.View).GetChildAt(0)).Text = "anna";
            ((EditText)((LinearLayout)login.View).GetChildAt(1)).Text = "secret";
            // Submit passes the entered pair to the handler, and the password is not written to
            // preferences under NTMLPassword.
            login.Buttons["Submit"](login, new DialogClickEventArgs());
            Assert.Equal(new[] { "anna", "secret" }, first.Credentials);
            Assert.Null(Preferences.Get("NTMLPassword", null));

            var second = new HttpAuthHandler();
            // A second request for the same host reuses the remembered pair without showing a
            // dialog.
            webView.WebViewClient.OnReceivedHttpAuthRequest(webView, second, "tenant-12.example", "intranet");
            Assert.Equal(new[] { "anna", "secret" }, second.Credentials);
            Assert.Single(StandInDevice.Dialogs);

            // retry: true marks a request whose earlier credentials were rejected, so nothing is
            // reused and a new dialog opens.
            var rejected = new HttpAuthHandler(retry: true);
            webView.WebViewClient.OnReceivedHttpAuthRequest(webView, rejected, "tenant-12.example", "intranet");
            Assert.Null(rejected.Credentials);
            // Pressing Cancel on that dialog cancels the request.
            StandInDevice.Dialogs.Last().Buttons["Cancel"](StandInDevice.Dialogs.Last(), new DialogClickEventArgs());
            Assert.True(rejected.Cancelled);

            var other = new HttpAuthHandler();
            // Another host gets its own dialog even though a pair is remembered, making three in
            // all; cancelling the dialog itself also cancels the request.
            webView.WebViewClient.OnReceivedHttpAuthRequest(webView, other, "files.example.org", "files");
            Assert.Equal(3, StandInDevice.Dialogs.Count);
            StandInDevice.Dialogs.Last().Cancel();
            Assert.True(other.Cancelled);
        }

        [Fact]
        public void FileChosenForUploadReachesPage_NewWindowsSuppressed()
        {
            using var phone = new Phone();
            phone.StartSignedIn();
            var webView = phone.WebView;
            // A request for a new window is expected to be claimed with true.
            Assert.True(webView.WebChromeClient.OnCreateWindow(webView, false, true, null));

            var upload = new UploadCallback();
            webView.WebChromeClient.OnShowFileChooser(webView, upload, new WebChromeClient.FileChooserParams());
            // The chooser starts as a GET_CONTENT activity, and its request code ties the result
            // back to this upload.
            var chooser = StandInDevice.StartedActivities.Single();
            Assert.Equal("android.intent.action.GET_CONTENT", chooser.Intent.Action);
            // Delivered with that request code, as the system would after a file is picked; the
            // chosen URI reaches the callback as a one-item array.
            phone.Activity.DispatchActivityResult(chooser.RequestCode, Result.Ok, new Intent(null).SetData(Uri.Parse("content://media/photo.jpg")));
            Assert.Equal("content://media/photo.jpg", ((JavaArray<Java.Lang.Object>)upload.Value).Items.Single().ToString());
        }

        /// <summary>
        /// Records the value the web view hands back for an upload so the test can read it.
        /// </summary>
        class UploadCallback : Java.Lang.Object, IValueCallback
        {
            public Java.Lang.Object Value { get; private set; }

            public void OnReceiveValue(Java.Lang.Object value) => Value = value;
        }
    }
}
