/*
 * Launcher activity that starts the Forms app, keeps callbacks for activities started for a
 * result, and can block the back button. OnCreate hands itself to CrossCurrentActivity and
 * initializes Forms before LoadApplication builds App. A "SetBackButtonState" message from the
 * Application with "Disabled" turns back presses off, and any other string turns them on again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ElveNix.Droid
{
    [Activity(Name = "elvenix.droid.MainActivity", Theme = "@style/MainTheme", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        readonly Dictionary<int, Action<int, Result, Intent>> _resultCallbacks = new Dictionary<int, Action<int, Result, Intent>>();
        bool _backButtonDisabled;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            MessagingCenter.Subscribe<Xamarin.Forms.Application, string>(this, "SetBackButtonState", (sender, state) =>
            {
                _backButtonDisabled = state == "Disabled";
            });
            LoadApplication(new App());
        }

        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            // A second start with the same request code replaces the earlier callback, which then
            // never runs.
            _resultCallbacks[requestCode] = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (_resultCallbacks.TryGetValue(requestCode, out var resultCallback))
            {
                // Removed before the call, so each callback runs at most once and may register the
                // same request code again.
                _resultCallbacks.Remove(requestCode);
                resultCallback(requestCode, resultCode, data);
            }
        }

        public override void OnBackPressed()
        {
            if (!_backButtonDisabled)
            {
                base.OnBackPressed();
            }
        }
    }
}
