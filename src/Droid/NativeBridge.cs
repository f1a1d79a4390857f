/*
 * Android implementation of INativeBridge, registered with DependencyService: ClearCache clears
 * the web view cache, disk files included, and all web storage; LogOut removes all cookies.
 */
using Android.Webkit;
using ElveNix.Droid;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using WebView = Android.Webkit.WebView;

[assembly: Dependency(typeof(NativeBridge))]
namespace ElveNix.Droid
{
    public class NativeBridge : INativeBridge
    {
        public void ClearCache()
        {
            new WebView(CrossCurrentActivity.Current.Activity).ClearCache(true);
            WebStorage.Instance.DeleteAllData();
        }

        public void LogOut()
        {
            CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}
