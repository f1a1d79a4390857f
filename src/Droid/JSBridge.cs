/*
 * Exposes invokeAction to page script and passes its string on to the renderer's current
 * HybridWebView. The renderer is held weakly, so a call after the renderer is collected, or while
 * it has no element, does nothing.
 */
using System;
using Android.Webkit;
using Java.Interop;

namespace ElveNix.Droid
{
    public class JSBridge : Java.Lang.Object
    {
        readonly WeakReference<HybridWebViewRenderer> _hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            _hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (_hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                hybridRenderer.Element?.InvokeAction(data);
            }
        }
    }
}
