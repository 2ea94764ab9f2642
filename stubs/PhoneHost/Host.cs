// Stands in for the phone: starts the app at the page its manifest names, runs the dispatcher and
// plays the user from commands: photo FILE, tap NAME [N], rotate ORIENTATION, back, show, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using FaceParty;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PhoneHost
{
    public class Host
    {
        public App App { get; private set; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)App.RootFrame.Content;
        public bool Closed { get; private set; }

        public static void Main()
        {
            var host = new Host();
            host.Start();
            for (string line; !host.Closed && (line = Console.ReadLine()) != null;)
                host.Run(line);
        }

        public void Start()
        {
            Dispatcher.Current = new Dispatcher();
            App = new App();
            var manifest = XDocument.Load(Application.GetResourceStream(new Uri("Properties/WMAppManifest.xml", UriKind.Relative)).Stream);
            App.RootFrame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            Settle();
        }

        public void Run(string command)
        {
            Execute(command);
            Settle();
        }

        // Carries out one command without running the dispatcher.
        public void Execute(string command)
        {
            var words = command.Trim().Split(' ', 2);
            var argument = words.Last();
            switch (words[0])
            {
                case "photo":
                    PhotoChooserTask.NextPhoto = argument;
                    break;
                case "tap":
                    var name = argument.Split(' ');
                    var button = Find(name[0], name.Length > 1 ? int.Parse(name[1]) : 1) as Button;
                    // A tap reaches the button by its name alone and checks only IsEnabled, so a
                    // collapsed, covered or not hit-test-visible button is still clicked, unlike a
                    // finger on the phone's screen.
                    if (button?.IsEnabled == true)
                        button.OnClick();
                    break;
                case "rotate":
                    App.RootFrame.Rotate(Enum.Parse<PageOrientation>(argument));
                    break;
                case "back" when App.RootFrame.CanGoBack:
                    App.RootFrame.GoBack();
                    break;
                case "show":
                    foreach (var (element, depth) in Walk(Page, 0))
                        Console.WriteLine(new string(' ', 2 * depth) + Describe(element));
                    break;
                case "back":
                case "quit":
                    App.RootFrame.Leave();
                    Closed = true;
                    break;
            }
        }

        // One dispatcher round, then the layout pass; false when nothing ran.
        public bool Step()
        {
            if (!Dispatcher.Current.Run())
                return false;
            App.RootFrame.Layout();
            return true;
        }

        // Runs the dispatcher until nothing is queued or timed.
        public void Settle()
        {
            while (!Closed)
            {
                if (Step())
                    continue;
                if (!(Dispatcher.Current.NextDue is DateTime due))
                    return;
                Thread.Sleep(due > DateTime.Now ? due - DateTime.Now : TimeSpan.Zero);
            }
        }

        // The Nth element so named on the page, depth first.
        public FrameworkElement Find(string name, int n = 1)
        {
            return Walk(Page, 0).Select(pair => pair.Element).Where(element => element.Name == name).ElementAtOrDefault(n - 1);
        }

        private static IEnumerable<(FrameworkElement Element, int Depth)> Walk(FrameworkElement element, int depth)
        {
            return new[] { (element, depth) }.Concat(element.LogicalChildren.SelectMany(child => Walk(child, depth + 1)));
        }

        private static string Describe(FrameworkElement element)
        {
            FormattableString text = $"{element.GetType().Name} {element.Name ?? "-"} {element.Visibility} {element.ActualWidth:0.#}x{element.ActualHeight:0.#}";
            if (element is Control control && !control.IsEnabled)
                text = $"{text} disabled";
            if (element.CanvasLeft != 0 || element.CanvasTop != 0)
                text = $"{text} at {element.CanvasLeft:0.#},{element.CanvasTop:0.#}";
            if (element.RenderTransform is CompositeTransform transform)
                text = $"{text} rotation {transform.Rotation:0.#}";
            if (element.GetType().GetProperty("Text")?.GetValue(element) is string content)
                text = $"{text} \"{content}\"";
            return FormattableString.Invariant(text);
        }
    }
}
