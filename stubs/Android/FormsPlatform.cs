// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init with the
// services that Forms needs, FormsAppCompatActivity, ViewRenderer and ExportRenderer. Work for the
// main thread runs at once; Application.Properties are kept in the device's storage, saved when
// the activity pauses and the application goes to sleep. Whenever the application's MainPage is
// set, the platform creates the registered renderer of each element, enables the platform on each
// and sends the page Appearing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(new[] { activity.GetType().Assembly, typeof(Forms).Assembly });
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        readonly Assembly[] _assemblies;

        public AndroidPlatformServices(Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Xamarin.Forms on Android instead posts the action to the main thread's looper, so a
        /// caller there returns before it runs.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Assembly[] GetAssemblies() => _assemblies;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : size == NamedSize.Medium ? 18 : 14;
        /// <summary>
        /// These services throw NotSupportedException in this stub, so Device.StartTimer,
        /// Device.OpenUri and the named-color, hash and stream services fail here, while the
        /// Android platform provides them.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class Deserializer : IDeserializer
    {
        static string StoreFile => Path.Combine(FileSystem.AppDataDirectory, "properties.json");

        /// <summary>
        /// Values are read back from JSON, so a saved int returns as a long and other objects as
        /// Json.NET tokens; strings, such as the deviceToken, return as they were.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(File.Exists(StoreFile)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(StoreFile))
            : new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected override void Dispose(bool disposing) => SetElement(null);
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => _renderers.Add(element, renderer);
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        readonly List<IVisualElementRenderer> _renderers = new List<IVisualElementRenderer>();
        Application _application;

        protected void LoadApplication(Application application)
        {
            _application = application;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Show(application.MainPage);
                }
            };
            Show(application.MainPage);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }

        void Show(Page page)
        {
            _renderers.ForEach(renderer => renderer.Dispose());
            _renderers.Clear();
            if (page != null)
            {
                Render(page);
                page.SendAppearing();
            }
        }

        void Render(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, this);
                if (renderer != null)
                {
                    renderer.SetElement(visual);
                    Platform.SetRenderer(visual, renderer);
                    _renderers.Add(renderer);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Render(child);
            }
        }
    }
}
