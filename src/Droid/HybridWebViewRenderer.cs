/*
 * Shows each HybridWebView element in an Android WebView with JavaScript and DOM storage on. The
 * native view is made once, when the first element arrives. On each element change the old element
 * loses the jsBridge interface and is cleaned up. The new element gets a fresh JSBridge, so page
 * script can call it back, and actions it can call to run script in the page, load a URL, pass a
 * device token to window.pushService.registerDevice and go back in history. Its Uri is then loaded
 * with %AppHome% replaced.
 */
using Android.Content;
using ElveNix;
using ElveNix.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace ElveNix.Droid
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, WebView>
    {
        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                var webView = new WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.SetWebViewClient(new WebViewClient(e.NewElement, Context));
                webView.SetWebChromeClient(new HybridWebViewChromeClient());
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                e.OldElement.Cleanup();
            }
            if (e.NewElement != null)
            {
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                e.NewElement.RegisterCallDeviceWithJSAction(script => Control.EvaluateJavascript(script, null));
                e.NewElement.RegisterLoadUrlAction(url => Control.LoadUrl(url));
                e.NewElement.RegisterSendDeviceTokenAction(deviceToken =>
                    Control.EvaluateJavascript("window.pushService.registerDevice(" + MainPage.ToJsString(deviceToken) + ");", null));
                e.NewElement.RegisterGoBackAction(notUsed =>
                {
                    // False means there is no earlier page and nothing was done.
                    if (!Control.CanGoBack())
                    {
                        return false;
                    }
                    Control.GoBack();
                    return true;
                });
                Control.LoadUrl(e.NewElement.Uri.Replace("%AppHome%", TenantUtil.getUrl()));
            }
        }
    }
}
