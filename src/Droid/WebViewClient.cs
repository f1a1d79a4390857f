/*
 * Drives a HybridWebView on Android by keeping its loading flag current, injecting a JavaScript
 * bridge function when a new page URL finishes loading, and hiding page navigation on index pages.
 * OnPageStarted saves each URL into the Xamarin.Forms application properties, and OnPageFinished
 * reads it back from there. HTTP auth challenges are answered with stored credentials for portal
 * hosts; otherwise a login dialog collects them, and it saves them when the host is a portal host.
 * Links whose URL does not start with "http" go to an Android intent, external http links open in
 * a Custom Tab, and the rest load in the WebView.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using System;
using System.Linq;
using Android.App;
using AndroidX.Browser.CustomTabs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElveNix.Droid
{
    public class WebViewClient : Android.Webkit.WebViewClient
    {
        HybridWebView _element;
        Context _context;
        /// <summary>
        /// Starts empty, so the first finished page with a non-empty URL gets the bridge injected;
        /// a later finish for the same URL skips it.
        /// </summary>
        string currentURL = "";
        public WebViewClient(HybridWebView element, Context context)
        {
            _context = context;
            _element = element;
        }

        //
        // Summary:
        //     Called when a page has completed loading.
        //
        // Parameters:
        //   view:
        //     The WebView that finished loading the page.
        //
        //   url:
        //     The url of the page that was finished loading.
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            _element.IsLoading = false;
            if (view.Url != currentURL)
            { 
                // Defines invokeCSharpAction in the page so page scripts can pass data to C#
                // through the jsBridge object, which must exist on the page when the function is
                // called.
                view.LoadUrl("javascript: " + "function invokeCSharpAction(data){jsBridge.invokeAction(data);}");
                currentURL = view.Url;
            }
            



            // The key and null checks come before ToString, so a missing or null entry skips the
            // navigation change instead of throwing.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("CurrentURL")
                && Xamarin.Forms.Application.Current.Properties["CurrentURL"] != null
                && Xamarin.Forms.Application.Current.Properties["CurrentURL"].ToString().Contains("index.html"))
            {
                // The script uses $, so it only works on pages that load jQuery.
                _element.CallDeviceWithJS("$('.navigation').css('display', 'none');");
            }



        }

        //
        // Summary:
        //     Called when a new page is being loaded.
        //
        // Parameters:
        //   view:
        //     The WebView that is loading the page.
        //
        //   url:
        //     The url of the page that was started.
        //
        //   favicon:
        //     The favicon of the page that was started.
        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            _element.IsLoading = true;
            Xamarin.Forms.Application.Current.MainPage.IsBusy = false;
            // OnPageFinished reads this URL back to decide whether to hide the navigation.
            Xamarin.Forms.Application.Current.Properties["CurrentURL"] = url;
        }

        public override async void OnReceivedHttpAuthRequest(global::Android.Webkit.WebView view, Android.Webkit.HttpAuthHandler handler, string host, string realm)
        {
            var user = Preferences.Get("NTMLUsername", "");
            // The null fallback turns a missing password into an empty string, so the check below
            // sends the request to the dialog.
            var pass = await SecureStorage.GetAsync("NTMLPassword") ?? "";
            bool portalHost = IsPortalHost(host);
            // Saved credentials are sent without asking only to portal hosts, and only when the
            // handler allows stored credentials to be reused.
            if (portalHost && handler.UseHttpAuthUsernamePassword() && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
            {
                handler.Proceed(user, pass);
                return;
            }
            EditText etLogin = new EditText(_context);
            etLogin.Hint = "Username";
            EditText etPassword = new EditText(_context);
            etPassword.Hint = "Password";
            etPassword.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
            LinearLayout layout = new LinearLayout(_context);
            layout.Orientation = Android.Widget.Orientation.Vertical;
            layout.AddView(etLogin);
            layout.AddView(etPassword);
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(_context);
            builder.SetTitle("Login");
            builder.SetView(layout);
            builder.SetPositiveButton("Submit", async (c, e) =>
            {
                // Typed credentials are kept only for portal hosts, so the next challenge from
                // that host proceeds without the dialog.
                if (portalHost)
                {
                    Preferences.Set("NTMLUsername", etLogin.Text);
                    await SecureStorage.SetAsync("NTMLPassword", etPassword.Text);
                }
                handler.Proceed(etLogin.Text, etPassword.Text);
            });
            builder.SetNegativeButton("Cancel", (c, e) =>
            {
                handler.Cancel();
                builder.Dispose();
            });
            // Closing the dialog without a button also cancels the request, so the request does
            // not stay unanswered.
            builder.Show().CancelEvent += (c, e) => handler.Cancel();
        }

        private static bool IsPortalHost(string host)
        {
            return !string.IsNullOrEmpty(host) && !Utilities.IsExternalUrl("https://" + host + "/");
        }

        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();
            // The match ignores case and also covers https; a link like "tel:123" fails it and
            // goes to an intent, and returning true keeps the WebView from loading it.
            if (!url.ToLower().StartsWith("http"))
            {

                try
                {
                    Intent intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(url));
                    _context.StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(_context);
                    alert.SetTitle("Application not found");
                    alert.SetMessage("Application not installed for url: " + url);
                    alert.SetNeutralButton("OK", delegate
                    {
                    });
                    alert.Create().Show();
                }

                return true;
            }

                if (Utilities.IsExternalUrl(url))
                {
                    view.StopLoading();


                    var mgr = new CustomTabsActivityManager(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
                    mgr.CustomTabsServiceConnected += (c, e) =>
                    {
                        // The URL is launched only after the Custom Tabs service connects, and the
                        // service is then unbound.
                        mgr.LaunchUrl(url, null);
                        mgr.UnbindService();
                    };
                    mgr.BindService();
                    return true;
                }
            // Returning false lets the WebView load non-external http URLs itself.
            return false;
        }
    }
}
