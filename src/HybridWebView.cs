/*
 * Describes a web view control as a bindable Xamarin.Forms View. Its Uri is a bindable property,
 * and its loading state raises change notifications for data binding. Platform code registers
 * delegates through the Register methods. Shared code then calls InvokeAction, CallDeviceWithJS,
 * SendDeviceToken, GoBack and LoadUrl, which forward to whichever delegate is currently stored.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ElveNix
{
    public class HybridWebView : View, INotifyPropertyChanged
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(HybridWebView), default(string));

        private bool _isLoading;
        public bool IsNotLoading => !IsLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Only a real change notifies, and both properties are announced because
                // IsNotLoading is computed from the same field; e.g. setting true while false
                // raises IsLoading, then IsNotLoading.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsNotLoading)));
                    }
                }
            }
        }

        public bool IsAppActive { get; set; }


        Action<string> action;

        Action<string> CallDeviceWithJSAction;

        Action<string> LoadUrlAction;

        Action<string> sendDeviceTokenAction;

        Func<string, bool> goBackAction;

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void RegisterCallDeviceWithJSAction(Action<string> callback)
        {
            CallDeviceWithJSAction = callback;
        }

        public void RegisterLoadUrlAction(Action<string> callback)

        {
            LoadUrlAction = callback;
        }

        public void RegisterSendDeviceTokenAction(Action<string> callback)

        {
            sendDeviceTokenAction = callback;
        }

        public void RegisterGoBackAction(Func<string, bool> callback)

        {
            goBackAction = callback;
        }

        /// <summary>
        /// Clears only the delegate used by InvokeAction; the other registered delegates stay set.
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // A missing delegate or a null payload is dropped silently instead of throwing.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        public void CallDeviceWithJS(string data)
        {
            if (CallDeviceWithJSAction == null || data == null)
            {
                return;
            }
            CallDeviceWithJSAction.Invoke(data);
        }

        public void SendDeviceToken(string deviceToken)
        {
            if (sendDeviceTokenAction == null || deviceToken == null)
            {
                return;
            }
            sendDeviceTokenAction.Invoke(deviceToken);
        }

        /// <summary>
        /// Returns false when nothing is registered; otherwise it passes a fixed string to the
        /// registered delegate and returns whatever that delegate reports.
        /// </summary>
        public bool GoBack()
        {
            if (goBackAction == null)
            {
                return false;
            }
            return goBackAction("not used");
        }


        public void LoadUrl(string url)
        {
            LoadUrlAction(url);
        }

            /// <summary>
            /// This class's own event, which the IsLoading setter raises with the two property
            /// names.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
    }
}
