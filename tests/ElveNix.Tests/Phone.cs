/*
 * Builds a fresh device for each test and starts the app on it. The constructor does four things:
 * it points ELVENIX_DEVICE at a new temporary folder, so preferences and secure storage start
 * empty; it clears what StandInDevice recorded; it resets the app's colour; and it aims the portal
 * URL at a port nothing listens on. StartPortal later starts a portal and repoints the URL there.
 * Start creates MainActivity as the launcher would, and Page, WebView and Find read whatever that
 * start produced. Dispose closes the portals this Phone started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android;
using Android.Webkit;
using ElveNix.Droid;
using Java.Interop;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using WebView = Android.Webkit.WebView;

// The app keeps its state in statics, Forms' and its own, as one process on one device does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElveNix.Tests
{
    // A fresh stand-in device on which the app starts as the launcher starts it.
    public sealed class Phone : IDisposable
    {
        readonly List<HttpListener> _portals = new List<HttpListener>();

        public Phone()
        {
            Environment.SetEnvironmentVariable("ELVENIX_DEVICE", Directory.CreateTempSubdirectory("elvenix-").FullName);
            StandInDevice.StartedActivities.Clear();
            StandInDevice.Dialogs.Clear();
            // Only schemes not beginning with http are removed, so web links keep their handler
            // while a mailto added by an earlier test is dropped.
            StandInDevice.InstalledSchemes.RemoveWhere(scheme => !scheme.StartsWith("http"));
            App.PrimaryColor = App.DefaultMeldeviaColor;
            // The port is free when it is picked and is then released, so portal calls are refused
            // until StartPortal runs.
            TenantUtil.LicensePortalUrl = "http://127.0.0.1:" + FreePort();
        }

        public MainActivity Activity { get; private set; }
        public Page Page => ((NavigationPage)Application.Current.MainPage).CurrentPage;
        public MainPage MainPage => (MainPage)Page;
        /// <summary>
        /// Null when the current page has no hybridWebView or no renderer for it yet, which is why
        /// polling callers use ?.Url.
        /// </summary>
        public WebView WebView => Page.FindByName<HybridWebView>("hybridWebView") is HybridWebView view
            ? (Platform.GetRenderer(view) as HybridWebViewRenderer)?.Control
            : null;

        public MainActivity Start()
        {
            Activity = new MainActivity();
            // Null saved state makes this a first launch rather than a restore.
            Activity.PerformCreate(null);
            return Activity;
        }

        public MainActivity StartSignedIn()
        {
            Preferences.Set("tenantName", "prinovex");
            return Start();
        }

        public T Find<T>(string name) where T : Element => Page.FindByName<T>(name);

        // The page's own call: jsBridge.invokeAction(data).
        public void Send(string data)
        {
            var bridge = WebView.JavascriptInterfaces["jsBridge"];
            // Looked up by its Export name, the one page script calls, not by its C# name; Single
            // fails the test unless exactly one method carries it.
            bridge.GetType().GetMethods().Single(m => m.GetCustomAttribute<ExportAttribute>()?.Name == "invokeAction").Invoke(bridge, new object[] { data });
        }

        public void StartPortal(string latestVersion)
        {
            var address = "http://127.0.0.1:" + FreePort();
            // The listener prefix needs the trailing slash, while the stored URL leaves it off
            // because callers append paths that start with a slash.
            _portals.Add(LicensePortal.Start(address + "/", latestVersion));
            TenantUtil.LicensePortalUrl = address;
        }

        // Waits until the portal has answered once more than before, and for the app to take it in.
        public static void AfterPortalAnswers(int answeredBefore)
        {
            Eventually(() => LicensePortal.Answered > answeredBefore);
            // The count rises when the response is closed, which can be before the app has handled
            // the reply, hence the extra pause.
            Thread.Sleep(300);
        }

        public static void Eventually(Func<bool> condition)
        {
            // Polls every 20 ms; once ten seconds have passed, the Assert ends the test with
            // "timed out".
            var until = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(20);
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _portals.ForEach(portal => portal.Close());
    }
}
