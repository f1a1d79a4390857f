// Stand-in for AndroidX CustomTabs (Xamarin.AndroidX.Browser, not served here): a custom tab opens
// as an activity started on the stand-in device.
using System;
using Android.App;
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsIntent
    {
    }

    public class CustomTabsActivityManager
    {
        readonly Activity _activity;

        public CustomTabsActivityManager(Activity activity)
        {
            _activity = activity;
        }

        public event EventHandler CustomTabsServiceConnected;

        public bool BindService()
        {
            CustomTabsServiceConnected?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void UnbindService()
        {
        }

        public void LaunchUrl(string url, CustomTabsIntent customTabsIntent) =>
            _activity.StartActivity(new Intent(Intent.ActionView).SetData(global::Android.Net.Uri.Parse(url)));
    }
}
