// Stand-in for the Windows Phone's Silverlight runtime (System.Windows and its namespaces), not Silverlight itself:
// only the types and members that Network Dashboard, its agent and their XAML use, and what the stand-in
// phone (WindowsPhone.Phone) needs to run them. No drawing, no layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        internal bool IsTappable
        {
            get { return Tap != null; }
        }

        internal void RaiseTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        // the x:Name scope of a component (a page) that XAML was loaded into
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object Tag { get; set; }

        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name)
        {
            object element;
            return Names.TryGetValue(name, out element) ? element : null;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        // the element's children, and those of them that show
        internal virtual IEnumerable<object> Parts
        {
            get { return Enumerable.Empty<object>(); }
        }

        internal virtual IEnumerable<object> ShownParts
        {
            get { return Parts; }
        }

        // a child element written inside this one in XAML
        internal virtual void Add(object child)
        {
        }
    }

    public class DataTemplate : DependencyObject
    {
        private readonly XElement content;
        private readonly object component;

        internal DataTemplate(XElement content, object component)
        {
            this.content = content;
            this.component = component;
        }

        // the template's elements made for one item, its {Binding X} read from the item
        internal object LoadContent(object item)
        {
            return Xaml.Create(content, component, item);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; internal set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public UIElement RootVisual { get; set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        // "/Assembly;component/File.xaml": the XAML embedded in the component's assembly under File.xaml
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string file = resourceLocator.OriginalString.Split(new[] { ";component/" }, StringSplitOptions.None)[1];
            Xaml.Load(component, Xaml.Read(component.GetType().Assembly, file));
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public static class MessageBox
    {
        // shown on the phone's screen and answered OK
        public static void Show(string messageBoxText)
        {
            Phone.Current.Message = messageBoxText;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        // runs on the phone's UI thread once the running handler has returned
        public void BeginInvoke(Action a)
        {
            Phone.Current.Dispatched.Enqueue(a);
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationService
    {
        // completes after the running handler returns
        public bool Navigate(Uri source)
        {
            Phone.Current.Pending = source;
            return true;
        }
    }

    public class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            string[] parts = uri.OriginalString.Split(new[] { '?' }, 2);
            QueryString = parts.Length < 2 ? new Dictionary<string, string>() : parts[1].Split('&')
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : string.Empty));
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}

// namespaces that the app's using lines name and nothing of theirs is used
namespace System.Windows.Documents
{
    public class Run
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

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
