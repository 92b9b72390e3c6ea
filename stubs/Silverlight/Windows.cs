// Stand-in for the Silverlight runtime (System.Windows) and its browser plug-in: only what the player calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        private FrameworkElement rootVisual;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Loaded is raised from the dispatcher once the page is set.</summary>
        public FrameworkElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                // The stub allows setting this again and raises Loaded each time, while
                // Silverlight allows RootVisual to be set only once.
                rootVisual = value;
                Deployment.Current.Dispatcher.BeginInvoke(value.OnLoaded);
            }
        }

        internal void OnStartup(IDictionary<string, string> initParams) => Startup?.Invoke(this, new StartupEventArgs { InitParams = initParams });
        internal void OnExit() => Exit?.Invoke(this, EventArgs.Empty);
        internal void OnUnhandledException(Exception e) => UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e });

        /// <summary>
        /// Builds the view embedded in the component's assembly: element names are control types,
        /// x:Name registers the element, an event attribute binds the component's method, any other
        /// attribute sets the property; children go into the panel or the UserControl's Content.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using var stream = component.GetType().Assembly.GetManifestResourceStream(parts[0] + "." + parts[1].Replace('/', '.'));
            Build(component, XElement.Load(stream), component);
        }

        private static void Build(object component, XElement xaml, object element)
        {
            foreach (XAttribute attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName != "")
                {
                    if (name == "Name")
                        ((FrameworkElement)component).names.Add(attribute.Value, (FrameworkElement)element);
                    continue;
                }
                EventInfo handler = element.GetType().GetEvent(name);
                if (handler != null)
                {
                    handler.AddEventHandler(element, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
                    continue;
                }
                PropertyInfo property = element.GetType().GetProperty(name);
                property.SetValue(element, property.PropertyType == typeof(object) ? attribute.Value : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (XElement child in xaml.Elements())
            {
                var built = (FrameworkElement)Activator.CreateInstance(typeof(FrameworkElement).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName));
                if (element is StackPanel panel)
                    panel.Children.Add(built);
                else
                    ((UserControl)element).Content = built;
                Build(component, child, built);
            }
        }
    }

    /// <summary>The plug-in part: starts an application for a page and runs its dispatcher.</summary>
    public static class Plugin
    {
        /// <summary>Set by the browser: loads the page that HtmlPage.Window.Navigate names.</summary>
        public static Action<Uri> Navigated;

        /// <summary>
        /// Starts the application on a new dispatcher, so the work of the page before is dropped;
        /// initParams holds key=value pairs split at commas.
        /// </summary>
        public static void Start(Func<Application> create, Uri page, string initParams)
        {
            var parameters = initParams.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            HtmlPage.Document.DocumentUri = page;
            Deployment.Current = new Deployment();
            Deployment.Current.Dispatcher.BeginInvoke(() => create().OnStartup(parameters));
            Dispatcher.Begin();
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key) => ContainsKey(key);
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class FrameworkElement
    {
        internal readonly Dictionary<string, FrameworkElement> names = new Dictionary<string, FrameworkElement>();
        internal readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Finds only names registered on this element, and LoadComponent registers them only on
        /// the component, so any other element gives null. Silverlight searches the whole XAML
        /// namescope.
        /// </summary>
        public object FindName(string name) => names.GetValueOrDefault(name);

        internal void OnLoaded()
        {
            // Loaded reaches only the root and its named elements, while Silverlight raises Loaded
            // on every element in the tree.
            foreach (FrameworkElement element in names.Values.Prepend(this))
                element.Loaded?.Invoke(element, new RoutedEventArgs());
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public static class MessageBox
    {
        /// <summary>
        /// Writes the text to the console and returns nothing, while Silverlight shows a modal
        /// dialog and returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText) => Console.WriteLine("MessageBox: " + messageBoxText);
    }

    /// <summary>
    /// Holds only a TimeSpan, while Silverlight's Duration also has Automatic and Forever and a
    /// HasTimeSpan check.
    /// </summary>
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) => TimeSpan = timeSpan;
        public TimeSpan TimeSpan { get; }
    }
}

namespace System.Windows.Documents
{
    public class Inline
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
