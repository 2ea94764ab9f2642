// Stands in for Windows Phone's Silverlight runtime (System.Windows): elements, resources, styles,
// application resources and MessageBox; only what the project calls. Nothing is rendered.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK }
    public enum MessageBoxResult { None, OK }

    public record struct Point(double X, double Y);

    public record struct Size(double Width, double Height)
    {
        public static Size Empty => new Size(double.NegativeInfinity, double.NegativeInfinity);
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        internal double CanvasLeft, CanvasTop;
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Size DesiredSize { get; internal set; }
        public Dispatcher Dispatcher => Dispatcher.Current;
    }

    public class FrameworkElement : UIElement
    {
        private Style style;
        internal Dictionary<string, object> NameScope;
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public object DataContext { get; set; }
        public object Tag { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event EventHandler LayoutUpdated;

        public Style Style
        {
            get { return style; }
            set
            {
                style = value;
                // Each setter is written straight onto the property and overwrites any value set
                // locally, unlike Silverlight, where a local value takes precedence over a
                // style's.
                foreach (var setter in value.Setters)
                {
                    XamlLoader.SetProperty(this, setter.Property, setter.Value);
                }
            }
        }

        public object FindName(string name) => NameScope != null && NameScope.TryGetValue(name, out var found) ? found : null;

        internal virtual IEnumerable<FrameworkElement> LogicalChildren => new FrameworkElement[0];

        internal void RaiseLayoutUpdated() => LayoutUpdated?.Invoke(this, EventArgs.Empty);
    }

    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class Style
    {
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key) => ContainsKey(key);
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load((FrameworkElement)component, XDocument.Load(Open(resourceLocator, out _)).Root);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = Open(uriResource, out _);
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        // "/Assembly;component/Path" is in that assembly, any other path in the application's.
        internal static Stream Open(Uri uri, out Assembly assembly)
        {
            var path = uri.OriginalString.Split('?')[0].TrimStart('/');
            assembly = Current.GetType().Assembly;
            int component = path.IndexOf(";component/");
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + 11);
            }
            return assembly.GetManifestResourceStream(path);
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Nothing is shown and no one answers: the caption and text go to the console and OK
            // comes back at once, unlike the phone's modal box, which waits for a tap.
            Console.WriteLine("MessageBox: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}
