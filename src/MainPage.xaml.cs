using System;
using System.Windows;
using System.Windows.Navigation;
using FaceParty.Localization;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using UIFramework.Framework;

namespace FaceParty
{
    public partial class MainPage : PhoneApplicationPage
    {
        Persistence persistence;
        PhotoChooserTask photoChooserTask = new PhotoChooserTask();

        /// <summary>
        /// Set by EditPage when it found no face; MainPage then clears it and opens the chooser again.
        /// </summary>
        public static bool IsBackFromFaceDetectionFailed { get; set; }

        public MainPage()
        {
            persistence = (Application.Current as App).Persistence;
            InitializeComponent();
            photoChooserTask.Completed += OnPhotoChosen;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (IsBackFromFaceDetectionFailed)
            {
                IsBackFromFaceDetectionFailed = false;
                photoChooserTask.Show();
            }
            else if (e.NavigationMode == NavigationMode.New && persistence.PhotoManager.ActivePhoto != null)
            {
                // A photo kept in editing opens EditPage again.
                Dispatcher.BeginInvoke(OpenEditPage);
            }
            base.OnNavigatedTo(e);
        }

        void OnChooseButtonClicked(object sender, RoutedEventArgs e)
        {
            photoChooserTask.Show();
        }

        void OnPhotoChosen(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                persistence.PhotoManager.BeginEditPhoto(e.ChosenPhoto);
                OpenEditPage();
            }
        }

        void OpenEditPage()
        {
            NavigationService.Navigate(new Uri(Strings.EditPageName, UriKind.Relative));
        }
    }
}
