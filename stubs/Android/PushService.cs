// Stand-in for the push service (Firebase Cloud Messaging, whose package is Android only): it hands
// the device's token to each messaging service of the app.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public static void HandOutToken(Assembly app, string token)
        {
            foreach (var service in app.GetTypes().Where(type => type.IsSubclassOf(typeof(FirebaseMessagingService))))
            {
                ((FirebaseMessagingService)Activator.CreateInstance(service)).OnNewToken(token);
            }
        }
    }
}
