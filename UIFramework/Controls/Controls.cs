using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UIFramework.Controls
{
    public class StateImageButton : Button
    {
    }

    /// <summary>
    /// Shows its text on Show and hides it again after a moment.
    /// </summary>
    public class MovingMessageBox : Control
    {
        private readonly DispatcherTimer hideTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        public MovingMessageBox()
        {
            Visibility = Visibility.Collapsed;
            hideTimer.Tick += (sender, e) =>
            {
                hideTimer.Stop();
                Visibility = Visibility.Collapsed;
            };
        }

        public string Text { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
            hideTimer.Start();
        }
    }

    /// <summary>
    /// Shows a reminder while faces are detected; the animation ends a moment after detection does.
    /// </summary>
    public class FaceDetectingAnimation : MovingMessageBox
    {
        public Brush MobileBrushResource { get; set; }
        public string DetectingReminder { get; set; }
        public string FailedReminder { get; set; }
        public string ShakePhoneReminder { get; set; }
        public bool IsFaceDetecting { get; private set; }
        public bool IsAnimationRunning => Visibility == Visibility.Visible;

        public void DetectionBegin()
        {
            IsFaceDetecting = true;
            Visibility = Visibility.Visible;
            Text = DetectingReminder;
        }

        public void DetectionSuccess() => EndDetection(ShakePhoneReminder);

        public void DetectionFail() => EndDetection(FailedReminder);

        private void EndDetection(string reminder)
        {
            IsFaceDetecting = false;
            Text = reminder;
            Show();
        }
    }

    /// <summary>
    /// A party mask centred on Position, the default one while DataSource is null, with a remove button
    /// that raises ButtonClicked.
    /// </summary>
    public class MaskControl : Grid
    {
        private readonly Image maskImage = new Image() { Stretch = Stretch.Fill };
        private Point position;
        private object dataSource;

        public event EventHandler<RoutedEventArgs> ButtonClicked;

        public MaskControl()
        {
            var removeButton = new Button() { Name = "removeButton" };
            removeButton.Click += (sender, e) => ButtonClicked?.Invoke(this, e);
            Children.Add(maskImage);
            Children.Add(removeButton);
            RenderTransform = new CompositeTransform();
            DataSource = null;
        }

        public double MaskWidth { get { return Width; } set { Width = value; } }
        public double MaskHeight { get { return Height; } set { Height = value; } }
        public bool IsDragable { get; set; }
        public bool IsSelectable { get; set; }
        public double ArrowOpacity { get; set; }

        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                Canvas.SetLeft(this, value.X - Width / 2);
                Canvas.SetTop(this, value.Y - Height / 2);
            }
        }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                maskImage.Source = value as ImageSource ?? new BitmapImage(new Uri("/UIFramework;component/Images/mask.png", UriKind.Relative));
            }
        }
    }
}
