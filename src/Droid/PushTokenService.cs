/*
 * Receives new push tokens from Firebase Cloud Messaging and stores each one in the Forms
 * application's properties under "deviceToken", replacing the one before.
 */
using Android.App;
using Firebase.Messaging;

namespace ElveNix.Droid
{
    [Service(Name = "elvenix.droid.PushTokenService", Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushTokenService : FirebaseMessagingService
    {
        public override void OnNewToken(string token)
        {
            Xamarin.Forms.Application.Current.Properties["deviceToken"] = token;
        }
    }
}
