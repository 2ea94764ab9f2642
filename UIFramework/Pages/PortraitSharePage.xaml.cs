using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace UIFramework.Pages
{
    public partial class PortraitSharePage : PhoneApplicationPage
    {
        public PortraitSharePage()
        {
            InitializeComponent();
        }

        public ImageSource ShareImageSource
        {
            get { return shareImage.Source; }
            set { shareImage.Source = value; }
        }
    }
}
