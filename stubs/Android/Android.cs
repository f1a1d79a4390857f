// Stand-in for the Android device and the Mono.Android types that the app uses. The web view is a
// renderer and is not rebuilt: it runs no script but keeps each one, in order, with its history and
// its JavaScript interfaces; the page's calls and link taps are played by whoever plays the page.
// Dialogs shown and activities started are kept on StandInDevice for a test to read and answer.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android
{
    public static class StandInDevice
    {
        // The URI schemes that an installed app handles; a test can install one.
        public static readonly HashSet<string> InstalledSchemes = new HashSet<string> { "http", "https" };
        public static readonly List<(Intent Intent, int RequestCode)> StartedActivities = new List<(Intent, int)>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        // What the system does to the activity, as a launcher or a test plays it.
        public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformPause() => OnPause();

        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => IsFinishing = true;

        /// <summary>
        /// No result is ever delivered here; Android later calls OnActivityResult, which a test
        /// plays through DispatchActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Start(intent, requestCode);
    }

    public class AlertDialog : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public Views.View View { get; private set; }
        public Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons { get; } = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

        // Back pressed or a tap outside the dialog.
        public event EventHandler CancelEvent;

        public void Show() => StandInDevice.Dialogs.Add(this);

        /// <summary>
        /// Only raises CancelEvent and the dialog stays in StandInDevice.Dialogs, whereas Android's
        /// Cancel also dismisses the dialog.
        /// </summary>
        public void Cancel() => CancelEvent?.Invoke(this, EventArgs.Empty);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetView(Views.View view) { _dialog.View = view; return this; }
            /// <summary>
            /// The three button kinds share one dictionary keyed by text, so a second button with
            /// the same text replaces the first, where Android keeps positive, negative and neutral
            /// buttons apart.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[text] = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[text] = handler; return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons[text] = handler; return this; }
            public AlertDialog Create() => _dialog;
            public AlertDialog Show() { _dialog.Show(); return _dialog; }
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual void StartActivity(Intent intent) => Start(intent, -1);

        internal void Start(Intent intent, int requestCode)
        {
            // The intent is matched only by its data's scheme against InstalledSchemes, while
            // Android matches the whole intent against the intent filters of installed apps.
            if (intent.Data != null && !StandInDevice.InstalledSchemes.Contains(intent.Data.Scheme))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Data);
            }
            StandInDevice.StartedActivities.Add((intent, requestCode));
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Net.Uri Data { get; private set; }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _uri.IndexOf(':') > 0 ? _uri.Substring(0, _uri.IndexOf(':')) : null;

        public override string ToString() => _uri;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public class Message : Java.Lang.Object
    {
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Annotation
{
    public sealed class TargetApiAttribute : Attribute
    {
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector)
        {
        }
    }

    public class JavaArray<T> : Java.Lang.Object
    {
        public JavaArray(T[] items)
        {
            Items = items;
        }

        public T[] Items { get; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class EditText : Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public string Hint { get; set; }
        public string Text { get; set; }
        public global::Android.Text.InputTypes InputType { get; set; }
    }

    public class LinearLayout : Views.View
    {
        readonly List<Views.View> _children = new List<Views.View>();

        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public void AddView(Views.View child) => _children.Add(child);

        public Views.View GetChildAt(int index) => _children[index];
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url)
        {
            Url = Net.Uri.Parse(url);
        }

        public Net.Uri Url { get; }
    }

    public class JsResult : Java.Lang.Object
    {
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        readonly bool _retry;

        // A retry is the server's challenge to credentials that it has rejected for this request.
        public HttpAuthHandler(bool retry = false)
        {
            _retry = retry;
        }

        // The credentials that the request went on with, or null while it waits or once it is cancelled.
        public string[] Credentials { get; private set; }
        public bool Cancelled { get; private set; }

        public void Proceed(string username, string password) => Credentials = new[] { username, password };

        public void Cancel() => Cancelled = true;

        public bool UseHttpAuthUsernamePassword() => !_retry;
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebStorage
    {
        public static WebStorage Instance { get; } = new WebStorage();

        /// <summary>
        /// Deletes nothing in this stub, unlike Android, which clears all data of the Web Storage
        /// APIs.
        /// </summary>
        public void DeleteAllData()
        {
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value) => _cookies[url] = value;

        public bool HasCookies() => _cookies.Count > 0;

        /// <summary>
        /// The callback is ignored here; Android calls a non-null callback with whether any cookie
        /// was removed.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback) => _cookies.Clear();
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;

        public virtual void OnReceivedTitle(WebView view, string title)
        {
        }

        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, OS.Message resultMsg) => false;

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams : Java.Lang.Object
        {
            public static Net.Uri[] ParseResult(int resultCode, Intent data) =>
                resultCode == (int)Result.Ok && data?.Data != null ? new[] { data.Data } : null;

            public Intent CreateIntent() => new Intent("android.intent.action.GET_CONTENT");
        }
    }

    public class WebView : Views.View
    {
        readonly List<string> _history = new List<string>();
        int _index = -1;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();
        public WebChromeClient WebChromeClient { get; private set; }
        public string Url { get; private set; }
        // The scripts evaluated and the javascript: URLs loaded, in order.
        public List<string> Scripts { get; } = new List<string>();
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => JavascriptInterfaces.Remove(name);

        /// <summary>
        /// The script is only recorded and the callback never runs, whereas Android runs the script
        /// in the page and passes its result to a non-null callback.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Scripts.Add(script);

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                Scripts.Add(url);
                return;
            }
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            _index++;
            Open(url);
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (CanGoBack())
            {
                Open(_history[--_index]);
            }
        }

        public void StopLoading()
        {
        }

        /// <summary>
        /// Clears nothing here, unlike Android, which empties the web view's resource cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles)
        {
        }

        // A tap on a link of the page: the client may take the navigation over.
        public void FollowLink(string url)
        {
            if (!WebViewClient.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                LoadUrl(url);
            }
        }

        /// <summary>
        /// Page start and finish are reported at once and in order during LoadUrl, GoBack or
        /// FollowLink, while Android reports them asynchronously as the page loads.
        /// </summary>
        void Open(string url)
        {
            Url = url;
            WebViewClient.OnPageStarted(this, url, null);
            WebViewClient.OnPageFinished(this, url);
        }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(Object[] value) => new Android.Runtime.JavaArray<Object>(value);
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.Security
{
    public class KeyStore : Lang.Object
    {
    }
}

namespace Javax.Net.Ssl
{
    public class SSLContext : Java.Lang.Object
    {
    }
}
