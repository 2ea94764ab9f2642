// Stands in for the phone's pages, frame, navigation, tasks and dispatcher (Microsoft.Phone.Controls,
// .Tasks, System.Windows.Navigation, .Threading), with the frame's layout pass; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        public object Content { get; internal set; }
        public Uri Uri { get; internal set; }
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public class NavigationService
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame Frame;

        public Uri CurrentSource => Frame.CurrentSource;

        public void Navigate(Uri source) => Frame.Navigate(source);

        public void GoBack() => Frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { Portrait = 1, PortraitUp = 5, LandscapeLeft = 18, LandscapeRight = 34 }

    public enum SupportedPageOrientation { Portrait = 1, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public PageOrientation Orientation { get; internal set; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        public NavigationService NavigationService { get; } = new NavigationService();
        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<(PhoneApplicationPage Page, Uri Uri)> backStack = new Stack<(PhoneApplicationPage, Uri)>();

        public Uri CurrentSource { get; private set; }
        public bool CanGoBack => backStack.Count > 0;
        private PhoneApplicationPage Page => (PhoneApplicationPage)Content;

        // "/Page.xaml" or "/Assembly;component/Path.xaml?key=value&...": the XAML's x:Class is the page.
        public void Navigate(Uri source)
        {
            var root = XDocument.Load(Application.Open(source, out var assembly)).Root;
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType((string)root.Attribute(XamlLoader.X + "Class"), true));
            page.NavigationContext.QueryString = source.OriginalString.Split('?').Skip(1).SelectMany(query => query.Split('&'))
                .Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair.Last()));
            if (Content != null)
                backStack.Push((Page, CurrentSource));
            Show(page, source, NavigationMode.New);
        }

        public void GoBack()
        {
            var (page, uri) = backStack.Pop();
            Show(page, uri, NavigationMode.Back);
        }

        private void Show(PhoneApplicationPage page, Uri uri, NavigationMode mode)
        {
            var args = new NavigationEventArgs { Content = page, Uri = uri, NavigationMode = mode };
            Page?.OnNavigatedFrom(args);
            Content = page;
            CurrentSource = uri;
            page.NavigationService.Frame = this;
            page.OnNavigatedTo(args);
            Layout();
        }

        // The user leaves the app: the page is navigated from with no content.
        internal void Leave() => Page.OnNavigatedFrom(new NavigationEventArgs { Uri = new Uri("app://external/") });

        internal void Rotate(PageOrientation orientation)
        {
            if (((int)Page.SupportedOrientations & (int)orientation & 3) != 0)
            {
                Page.Orientation = orientation;
                Page.OnOrientationChanged(new OrientationChangedEventArgs { Orientation = orientation });
                Layout();
            }
        }

        // Lays out the page on a 480x800 screen, 800x480 turned, raises LayoutUpdated, and lays out what that changed.
        internal void Layout()
        {
            bool landscape = ((int)Page.Orientation & 2) != 0;
            Measure(Page, landscape ? 800 : 480, landscape ? 480 : 800);
            Page.RaiseLayoutUpdated();
            Measure(Page, landscape ? 800 : 480, landscape ? 480 : 800);
        }

        // An element takes its own Width and Height where set, else its parent's; an image its source fitted by its Stretch.
        private static void Measure(FrameworkElement element, double width, double height)
        {
            width = double.IsNaN(element.Width) ? width : element.Width;
            height = double.IsNaN(element.Height) ? height : element.Height;
            if (element is Image image)
            {
                var source = image.Source as BitmapSource;
                double scaleX = width / source?.PixelWidth ?? 0, scaleY = height / source?.PixelHeight ?? 0;
                if (image.Stretch == Stretch.None)
                    scaleX = scaleY = 1;
                else if (image.Stretch != Stretch.Fill)
                    scaleX = scaleY = image.Stretch == Stretch.Uniform ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
                width = Math.Min(width, (source?.PixelWidth ?? 0) * scaleX);
                height = Math.Min(height, (source?.PixelHeight ?? 0) * scaleY);
                image.DesiredSize = new Size(width, height);
            }
            element.ActualWidth = width;
            element.ActualHeight = height;
            foreach (var child in element.LogicalChildren)
                Measure(child, width, height);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class PhotoResult : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
        public System.IO.Stream ChosenPhoto { get; internal set; }
    }

    // Completes through the dispatcher with the photo the host set, or Cancel when none.
    public class PhotoChooserTask
    {
        internal static string NextPhoto;

        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            Console.WriteLine("PhotoChooserTask: shown");
            var file = NextPhoto;
            NextPhoto = null;
            Dispatcher.Current.BeginInvoke(() => Completed?.Invoke(this, System.IO.File.Exists(file)
                ? new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = System.IO.File.OpenRead(file) }
                : new PhotoResult { TaskResult = TaskResult.Cancel }));
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        internal static Dispatcher Current { get; set; } = new Dispatcher();

        internal DateTime? NextDue => Timers.Count == 0 ? null : Timers.Min(timer => timer.Due);

        public void BeginInvoke(Action a) => queue.Enqueue(a);

        // One round: what was queued, then the timers that are due; false when nothing ran.
        internal bool Run()
        {
            var due = Timers.Where(timer => timer.Due <= DateTime.Now).ToList();
            bool ran = queue.Count + due.Count > 0;
            for (int count = queue.Count; count > 0; count--)
                queue.Dequeue()();
            foreach (var timer in due)
            {
                timer.Due = DateTime.Now + timer.Interval;
                timer.OnTick();
            }
            return ran;
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.Now + Interval;
            Stop();
            Dispatcher.Current.Timers.Add(this);
        }

        public void Stop() => Dispatcher.Current.Timers.Remove(this);

        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);
    }
}
