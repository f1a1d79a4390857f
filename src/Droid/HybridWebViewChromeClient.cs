/*
 * Lets pages in an Android WebView open a file picker. OnShowFileChooser keeps the page's
 * callback, builds the picker intent from the WebView's parameters and starts it through
 * MainActivity with a request code and OnActivityResult. When the picker returns, OnActivityResult
 * turns the outcome into file URIs, hands them to the stored callback and clears it. Both methods
 * share mUploadMessage, so only one pending request is held at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using ElveNix;
using ElveNix.Droid;
using Android.Graphics;
using Java.Security;
using Javax.Net.Ssl;
using Android.Net.Http;
using Microsoft.AppCenter.Crashes;
using Android.Annotation;
using Xamarin.Essentials;
using WebView = Android.Webkit.WebView;

namespace ElveNix.Droid
{
    class HybridWebViewChromeClient : WebChromeClient
    {
        /// <summary>
        /// Request code attached to the picker launch; OnActivityResult ignores results that carry
        /// any other code.
        /// </summary>
        static int FILECHOOSER_RESULTCODE = 1;
        IValueCallback mUploadMessage;

        public override bool OnJsAlert(WebView view, String url, String message, JsResult result)
        {
            return base.OnJsAlert(view, url, message, result);
        }

        public override void OnReceivedTitle(WebView view, string title)
        {
            base.OnReceivedTitle(view, title);
        }

        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            return true;
        }


        void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == FILECHOOSER_RESULTCODE)
            {
                if (null == mUploadMessage)
                    return;
                // ParseResult maps the result code and returned intent to an array of URIs, or
                // null when the picker was cancelled, which the page reads as no file chosen.
                var result = WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data);
                mUploadMessage.OnReceiveValue(result);
                // Cleared so a later result cannot be delivered to a callback that has already
                // received its value.
                mUploadMessage = null;
            }
        }


        [Android.Runtime.Register("onShowFileChooser", "(Landroid/webkit/WebView;Landroid/webkit/ValueCallback;Landroid/webkit/WebChromeClient$FileChooserParams;)Z", "GetOnShowFileChooser_Landroid_webkit_WebView_Landroid_webkit_ValueCallback_Landroid_webkit_WebChromeClient_FileChooserParams_Handler")]
        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            MainActivity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as MainActivity;
            mUploadMessage = filePathCallback;
            Intent i = fileChooserParams.CreateIntent();
            activity.StartActivity(i, FILECHOOSER_RESULTCODE, OnActivityResult);
            // Returning true tells the WebView that this client will deliver the choice through
            // the stored callback.
            return true;
        }
    }
}
