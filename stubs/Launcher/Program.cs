// The start example: the host's part, as Android does it. It starts the launcher activity on the
// stand-in device (ELVENIX_DEVICE names its storage folder), prints what the screen shows, and
// pauses the activity as the user leaves it.
using System;
using ElveNix;
using ElveNix.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var activity = new MainActivity();
activity.PerformCreate(null);
var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
Console.WriteLine($"{page.GetType().Name}: \"{page.Title}\"");
if (page is MainPage)
{
    var renderer = (HybridWebViewRenderer)Platform.GetRenderer(page.FindByName<HybridWebView>("hybridWebView"));
    Console.WriteLine("web view: " + renderer.Control.Url);
}
activity.PerformPause();
