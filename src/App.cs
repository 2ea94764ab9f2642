using System.Windows;
using Microsoft.Phone.Controls;
using UIFramework.Framework;

namespace FaceParty
{
    public class App : Application
    {
        public App()
        {
            Persistence = new Persistence();
            RootFrame = new PhoneApplicationFrame();
        }

        public Persistence Persistence { get; private set; }

        public PhoneApplicationFrame RootFrame { get; private set; }
    }
}
