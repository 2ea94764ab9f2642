/*
 * Shows the active photo, finds faces in it and draws a mask over each one, then saves, shares or
 * restores that edit. On a new navigation the photo is decoded into a bitmap and an SDK image.
 * Faces come from saved XML metadata or, when there is none, from a detection pass queued on the
 * dispatcher. Each face becomes a MaskControl whose Tag holds a FaceLayout, and ImageTransform
 * maps face regions from image pixels to view coordinates; LayoutUpdated keeps that transform
 * current and re-fits every mask. Leaving the page writes the bitmap and the face list back
 * through the photo manager, and orientation changes swap named styles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using FaceParty.Common;
using FaceParty.Exception;
using Microsoft.FaceSdk.Alignment;
using Microsoft.FaceSdk.Common.Extension;
using Microsoft.FaceSdk.Image;
using Microsoft.FaceSdk.ImageHelper;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using UIFramework.Common;
using UIFramework.Controls;
using UIFramework.Framework;
using UIFramework.Pages;
using UIFramework.Photo;
using FaceParty.Localization;
using Point = System.Windows.Point;

namespace FaceParty
{
    public partial class EditPage : PhoneApplicationPage
    {
        /// <summary>
        /// Masks are drawn larger than the detected face region: 1.2 times its width and 1.5 times
        /// its height, after mapping to view scale.
        /// </summary>
        const double HorizontalScaleOfFaceRect = 1.2;
        const double VerticalScaleOfFaceRect = 1.5;

        private DateTime lastShake = DateTime.Now;
        private static readonly TimeSpan ShakeInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Loaded on the first call to PlaySuccessSound and reused on later calls.
        /// </summary>
        private Microsoft.Xna.Framework.Audio.SoundEffect successEffect;
        /// <summary>
        /// Maps an element's Name to its base style resource key; ApplyStylesRec appends the
        /// orientation suffix to these keys, and only elements named here are restyled.
        /// </summary>
        private static Dictionary<string, string> RegisteredStyles = new Dictionary<string, string>() 
        {
            { "ButtonPanel", "buttonPanelStyle" },
            { "ButtonStack", "stackpanelStyle" },
            { "PhotoPanel", "photoPanelStyle" },
            { "EditGrid", "EditGridStyle" },
            { "imgGrid", "photoGridStyle" },
            { "EditButton", "EditButtonStyle" },
            { "resetButton", "ResetButtonStyle" },
            { "saveButton", "SaveButtonStyle"},
            { "shareButton", "ShareButtonStyle"},
            { "mmsgbox", "msgboxStyle" }
        };

        Persistence persistence;
        WriteableBitmap shareBitmap;
        /// <summary>
        /// Faces for the active photo, set from saved metadata or from detection; null means none
        /// have been loaded, and OnRemoveMask does nothing in that case.
        /// </summary>
        FaceWrapper[] currentFaces;
        /// <summary>
        /// Shared by CreateMask, UpdateMaskLayout and the LayoutUpdated handler; its scales and
        /// origins only become meaningful once SourceSize and ViewSize have been set.
        /// </summary>
        ImageTransform transform = new ImageTransform();

        // cached image data
        Image<byte> rawImage;
        /// <summary>
        /// rawImage and rawBitmap hold the same unmasked photo, one in SDK form for detection and
        /// one as a bitmap for display, saving and sharing.
        /// </summary>
        WriteableBitmap rawBitmap;


        /// <summary>
        /// Converts rawImage only when rawBitmap is null; after OnNavigatedTo has set both, this is
        /// a plain read.
        /// </summary>
        private WriteableBitmap GetRawBitmap()
        {
            if (rawBitmap == null)
            {
                rawBitmap = ImageConverter.SdkToSystem(rawImage);
            }
            return rawBitmap;
        }

        /// <summary>
        /// Puts the unmasked photo back in the viewer and returns every mask to its stored layout
        /// and visibility. Any face that has no mask on the canvas gets a new one.
        /// </summary>
        private void Reset()
        {
            imgViewer.Source = GetRawBitmap();
            maskCanvas.Visibility = Visibility.Visible;

            // save the rest mask control
            List<FaceWrapper> wrapperList = new List<FaceWrapper>();
            // wrapperList starts with every face; each mask found on the canvas removes its own
            // face below, so only faces without a mask remain.
            if (currentFaces != null)
            {
                foreach (var wrapper in currentFaces)
                {
                    wrapperList.Add(wrapper);
                }
            }

            foreach (var child in maskCanvas.Children)
            {
                var maskControl = child as MaskControl;
                if (maskControl != null)
                {
                    // Clears the mask's content and hides its arrow before the stored layout is
                    // restored.
                    maskControl.DataSource = null;
                    maskControl.ArrowOpacity = 0;
                    var layout = maskControl.Tag as FaceLayout;

                    // Restores the size and centre last written by CreateMask or UpdateMaskLayout,
                    // which drops any offset from that centre.
                    maskControl.MaskWidth = layout.Width;
                    maskControl.MaskHeight = layout.Height;
                    maskControl.Position = new Point(layout.CenterX, layout.CenterY);

                    maskControl.RenderTransformOrigin = new Point(0.5, 0.5);
                    var transform = maskControl.RenderTransform as CompositeTransform;
                    // CreateMask only sets Rotation; scale is reset to 1 here as well, so the mask
                    // shows at the stored size.
                    transform.ScaleX = 1;
                    transform.ScaleY = 1;
                    transform.Rotation = layout.Angle;


                    // reseet mask control visibility.
                    maskControl.Visibility = Visibility.Visible;

                    // remove layout that have mask.
                    wrapperList.Remove(layout.Wrapper);
                }
            }

            // remain layout need add new mask
            foreach (var wrapper in wrapperList)
            {
                // Faces left in the list have no mask on the canvas, so a fresh mask is built for
                // each.
                MaskControl maskControl = CreateMask(wrapper);
                maskCanvas.Children.Add(maskControl);
            }
        }

        /// <summary>
        /// Create one mask. Call only in Image is well display.
        /// </summary>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        private MaskControl CreateMask(FaceWrapper wrapper)
        {
            // show mask
            var layout = new FaceLayout();
            layout.Wrapper = wrapper;
            var face = wrapper.Face;

            // Rotation comes from the eye positions in the face's shape points.
            layout.Angle = GetFaceInplaneRotationAngle(face.Shape);

            // The region centre is mapped from image pixels to view coordinates with the current
            // ImageTransform.
            layout.CenterX = transform.XImageToView(face.Region.Center.X);
            layout.CenterY = transform.YImageToView(face.Region.Center.Y);
            // Example: a 100x120 pixel region at scale 0.5 gives a 60x90 mask (100*0.5*1.2 and
            // 120*0.5*1.5).
            layout.Width = face.Region.Width * transform.ScaleX * HorizontalScaleOfFaceRect;
            layout.Height = face.Region.Height * transform.ScaleY * VerticalScaleOfFaceRect;

            // With Uniform stretch the centre is moved down by half the gap between the grid
            // height and the viewer's rendered height.
            if (transform.Stretch == Stretch.Uniform)
            {
                layout.CenterY += (imgGrid.Height - imgViewer.ActualHeight) / 2;
            }

            var maskControl = new MaskControl();

            maskControl.MaskWidth = layout.Width;
            maskControl.MaskHeight = layout.Height;

            // Masks can't be dragged or selected; the only interaction wired here is the button
            // handled by OnRemoveMask.
            maskControl.IsDragable = false;
            maskControl.IsSelectable = false;
            maskControl.Position = new Point(layout.CenterX, layout.CenterY);

            maskControl.RenderTransformOrigin = new Point(0.5, 0.5);
            var compositeTransform = maskControl.RenderTransform as CompositeTransform;
            compositeTransform.Rotation = layout.Angle;

            maskControl.ButtonClicked += new EventHandler<RoutedEventArgs>(OnRemoveMask);
            // The layout travels in Tag, so Reset and UpdateMaskLayout can read back the face and
            // the stored geometry.
            maskControl.Tag = layout;

            return maskControl;
        }

        /// <summary>
        /// Re-fits every mask to the current ImageTransform. The offset of a mask's present
        /// position from its stored centre is kept, scaled in proportion to the new scale. Runs
        /// from LayoutUpdated whenever the viewer has a nonzero size.
        /// </summary>
        private void UpdateMaskLayout()
        {
            foreach (var child in maskCanvas.Children)
            {
                var maskControl = child as MaskControl;
                if (maskControl != null)
                {
                    var layout = maskControl.Tag as FaceLayout;
                    var wrapper = layout.Wrapper;

                    // compute old layout rectange.
                    double offsetX = maskControl.Position.X - layout.CenterX;
                    double offsetY = maskControl.Position.Y - layout.CenterY;

                    // resize for touch drag
                    double oldScaleX = layout.Width / HorizontalScaleOfFaceRect / wrapper.Face.Region.Width;
                    // The scale used last time is recovered from the stored size: a mask 60 wide
                    // over a 100 pixel region gives 60/1.2/100 = 0.5.
                    double oldScaleY = layout.Height / VerticalScaleOfFaceRect / wrapper.Face.Region.Height;

                    // A zero old scale would divide by zero below, so that mask is left unchanged.
                    if (oldScaleX == 0 || oldScaleY == 0)
                    {
                        continue;
                    }

                    // The offset grows by new scale over old scale: an offset of 10 at scale 0.5
                    // becomes 20 at scale 1.0.
                    offsetX *= transform.ScaleX / oldScaleX;
                    offsetY *= transform.ScaleY / oldScaleY;

                    // Centre and size are rebuilt from the face region, the same way CreateMask
                    // builds them.
                    layout.CenterX = transform.XImageToView(wrapper.Face.Region.Center.X);
                    layout.CenterY = transform.YImageToView(wrapper.Face.Region.Center.Y);

                    layout.Width = wrapper.Face.Region.Width * transform.ScaleX * HorizontalScaleOfFaceRect;
                    layout.Height = wrapper.Face.Region.Height * transform.ScaleY * VerticalScaleOfFaceRect;

                    if (transform.Stretch == Stretch.Uniform)
                    {
                        // For Uniform stretch, the image is centred in PhotoFrameGrid by adding
                        // half of the unused height and half of the unused width.
                        layout.CenterY += (PhotoFrameGrid.ActualHeight 
                            - transform.SourceSize.Height * transform.ScaleY) / 2;
                        layout.CenterX += (PhotoFrameGrid.ActualWidth
                            - transform.SourceSize.Width * transform.ScaleX) / 2;
                    }
                    maskControl.MaskWidth = layout.Width;
                    maskControl.MaskHeight = layout.Height;

                    // The new position is the rebuilt centre plus the rescaled offset.
                    maskControl.Position = new Point(
                        layout.CenterX + offsetX, layout.CenterY + offsetY);
                }
            }
        }

        /// <summary>
        /// Reads the wav from the app package once and keeps the effect for every later call.
        /// </summary>
        private void PlaySuccessSound()
        {
            if (successEffect == null)
            {
                using (Stream stream = TitleContainer.OpenStream("Assets/Sound/WindowsShutdown.wav"))
                {
                    successEffect = SoundEffect.FromStream(stream);
                }
                // XNA audio used from a non-XNA app needs FrameworkDispatcher.Update to be called
                // before sounds play.
                FrameworkDispatcher.Update();
            }
            successEffect.Play();
        }



        /// <summary>
        /// Restyles the page for the new orientation before the base handler runs.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            ApplyStyles(e.Orientation);
            base.OnOrientationChanged(e);
        }

        private void ApplyStyles(PageOrientation pageOrientation)
        {
            string suffix = GetStyleSuffix(pageOrientation);
            ApplyStylesRec(LayoutRoot, suffix);
        }

        /// <summary>
        /// Walks the tree from element downward. An element is restyled only when it already has a
        /// Style, its Name is in RegisteredStyles and a resource named base key plus suffix exists;
        /// EditButton in LandscapeLeft gets EditButtonStyleLL. Only Panel children and a Border's
        /// Child are visited, so elements inside other containers keep their style.
        /// </summary>
        private void ApplyStylesRec(FrameworkElement element, string suffix)
        {
            if (element == null)
                return;

            // modify style
            if (element.Style != null)
            {
                string originalStyle = FindOriginalStyle(element.Name);
                if (!string.IsNullOrEmpty(originalStyle))
                {
                    string resourceName = originalStyle + suffix;
                    if (Resources.Contains(resourceName))
                    {
                        element.Style = (Style)Resources[resourceName];
                    }
                }
            }

            // process each ElementClass
            if (element is Panel)
            {
                var panel = element as Panel;
                foreach (var child in panel.Children)
                {
                    ApplyStylesRec(child as FrameworkElement, suffix);
                }
            }
            else if (element is Border)
            {
                ApplyStylesRec((element as Border).Child as FrameworkElement, suffix);
            }
        }

        /// <summary>
        /// Returns "LL" or "LR" for the two landscape orientations. Any other orientation gives
        /// null, which concatenates as an empty string, so the base key itself is looked up and the
        /// portrait style comes back.
        /// </summary>
        private string GetStyleSuffix(PageOrientation pageOrientation)
        {
            if (pageOrientation == PageOrientation.LandscapeLeft)
                return "LL";
            else if (pageOrientation == PageOrientation.LandscapeRight)
                return "LR";
            else
                return null;
        }

        /// <summary>
        /// Returns the base style key for a registered element name, or null for an empty or
        /// unregistered name.
        /// </summary>
        private string FindOriginalStyle(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
                return null;

            if (RegisteredStyles.ContainsKey(elementName))
                return RegisteredStyles[elementName];

            return null;
        }

        /// <summary>
        /// Load the face which wrapped by serializer from stream.
        /// </summary>
        /// <param name="photo"></param>
        /// <returns></returns>
        private static FaceWrapper[] GetMetaData(Photo photo)
        {
            FaceWrapper[] result = null;
            try
            {
                // The stream is rewound because SaveMetaData leaves it positioned at the end after
                // writing.
                photo.MetaStream.Position = 0;
                XmlSerializer xml = new XmlSerializer(typeof(FaceWrapper[]));
                // Any failure, including a null MetaStream, is swallowed and the method returns
                // null, which OnNavigatedTo treats as no saved faces.
                result = xml.Deserialize(photo.MetaStream) as FaceWrapper[];
            }
            catch { } //No meta data.
            return result;
        }

        /// <summary>
        /// Serilizier face list to bytes, and set in photo.
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="wrappers"></param>
        private static void SaveMetaData(Photo photo, FaceWrapper[] wrappers)
        {
            // A null list leaves the photo's existing metadata untouched; otherwise the metadata
            // is replaced by a new MemoryStream holding the XML.
            if (wrappers != null)
            {
                photo.MetaStream = new MemoryStream();

                //Serialize face objects.
                XmlSerializer xml = new XmlSerializer(typeof(FaceWrapper[]));
                xml.Serialize(photo.MetaStream, wrappers);
            }
        }

        /// <summary>
        /// True while detection is under way or while the detection animation is still playing.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return faceDetectingAnimation.IsFaceDetecting || faceDetectingAnimation.IsAnimationRunning;
            }
        }

        public EditPage()
        {
            // Persistence is taken from the running App instance, so the page expects to be hosted
            // by that App type.
            persistence = (Application.Current as App).Persistence;

            this.transform = new ImageTransform();

            InitializeComponent();
            this.faceDetectingAnimation.MobileBrushResource = new SolidColorBrush(
                    Constant.MobileAnimationColor);
            this.faceDetectingAnimation.DetectingReminder = Localization.Strings.DetectingState;
            this.faceDetectingAnimation.FailedReminder = Localization.Strings.FailedState;
            this.faceDetectingAnimation.ShakePhoneReminder = Localization.Strings.SuccessState;
            this.IsDetectionFailed = false;
            // Bindings under LayoutRoot resolve against the page's own properties.
            this.LayoutRoot.DataContext = this;

            // LayoutUpdated fires after each layout pass; the handler keeps the transform in step
            // with the viewer and then re-fits the masks.
            this.LayoutUpdated += (sender, e) =>
            {
                BitmapImage bitmapImage = imgViewer.Source as BitmapImage;
                if (bitmapImage != null)
                {
                    // Make sure the bitmap actual size is known.
                    bitmapImage.CreateOptions = BitmapCreateOptions.None;
                }

                // The transform setters re-run Measure only when a value actually changes, so
                // passes with unchanged sizes recompute nothing.
                transform.Stretch = imgViewer.Stretch;
                transform.ViewSize = imgViewer.DesiredSize;

                // When the source is not a BitmapImage, such as the WriteableBitmap that Reset
                // sets, SourceSize keeps its previous value.
                if (bitmapImage != null)
                {
                    transform.SourceSize = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);
                }

                // Zero sizes are skipped so that masks are not fitted before the viewer has been
                // measured.
                if ((imgViewer.DesiredSize.Width != 0) && (imgViewer.DesiredSize.Height != 0))
                    this.UpdateMaskLayout();
            };
        }

        /// <summary>
        /// Setup runs only for a new navigation; returning by Back keeps the existing image, faces
        /// and masks.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                // load from module
                BitmapImage bitmapImage = new BitmapImage();
                // With no creation options the image is decoded at once, so PixelWidth and
                // PixelHeight are valid on the next lines.
                bitmapImage.CreateOptions = BitmapCreateOptions.None;
                bitmapImage.SetSource(persistence.PhotoManager.ActivePhoto.OriginalStream);
                imgViewer.Source = bitmapImage;

                transform.SourceSize = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);
                // Both cached copies come from the unmasked original.
                rawBitmap = new WriteableBitmap(bitmapImage);
                rawImage = ImageConverter.SystemToSdk(rawBitmap);
                // Faces saved on an earlier visit are reused; detection runs only when there are
                // none.
                currentFaces = GetMetaData(persistence.PhotoManager.ActivePhoto);
                
                if (currentFaces == null || currentFaces.Length == 0)
                {
                    // Detection is queued on the dispatcher rather than run inside the navigation
                    // handler.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        WorkThread(rawImage);
                    });
                }
                else
                {
                    foreach (var wrapper in currentFaces)
                    {
                        MaskControl maskControl = CreateMask(wrapper);
                        maskCanvas.Children.Add(maskControl);
                    }
                }
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Every departure stores rawBitmap as the edited photo and writes the face list. Going to
        /// MainPage ends the edit, and any other target keeps it in progress.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The share page receives the watermarked bitmap prepared by OnShareButtonClicked.
            if(e.Content is PortraitSharePage){
                var sharePage = e.Content as PortraitSharePage;
                sharePage.ShareImageSource = shareBitmap;
            }

            // save edit
            persistence.PhotoManager.EditPhoto(rawBitmap);

            // save shape
            SaveMetaData(persistence.PhotoManager.ActivePhoto, currentFaces);

            if (e.Content is MainPage)
            {
                persistence.PhotoManager.EndEditPhoto();
            }
            else
            {
                persistence.PhotoManager.SaveInEditing();
            }

            base.OnNavigatedFrom(e);
        }

        void OnResetButtonClicked(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Saves what the viewer currently shows, watermarked, under "faceparty_" plus a 14-digit
        /// UTC timestamp and ".jpg". Success shows the in-page message box and failure a system
        /// dialog.
        /// </summary>
        void OnSaveButtonClicked(object sender, RoutedEventArgs e)
        {
            var wrappedbitmap = new WriteableBitmap(imgViewer.Source as BitmapSource);
            WriteableBitmap watermarkbitmap = ImageHelper.CreateWaterMark(wrappedbitmap);

            string fileName = string.Format(
                CultureInfo.InvariantCulture,
                "{0}_{1}{2}",
                "faceparty",
                DateTime.UtcNow.ToString("yyyyMMddHHmmss"),
                ".jpg");


            if (ImageHelper.SaveImage(watermarkbitmap, fileName))
            {
                mmsgbox.Text = FaceParty.Localization.Strings.success_save_info;
                mmsgbox.Show();
            }
            else
            {
                //Fail to save image
                MessageBox.Show(FaceParty.Localization.Strings.fail_to_save_image_info,
                    FaceParty.Localization.Strings.fail_to_save_image, MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Watermarks the unmasked rawBitmap and keeps it in shareBitmap for OnNavigatedFrom to
        /// hand over. Then navigates to the share page in the UIFramework assembly, with each
        /// sharing service's app settings from Constant appended as query parameters.
        /// </summary>
        void OnShareButtonClicked(object sender, RoutedEventArgs e)
        {
            shareBitmap = ImageHelper.CreateWaterMark(rawBitmap);

            StringBuilder pageArguments = new StringBuilder(@"/UIFramework;component/Pages/PortraitSharePage.xaml");

            //Share arguments
            pageArguments.AppendFormat(@"?FacebookAppId={0}", Constant.FacebookAppId);
            pageArguments.AppendFormat(@"&FacebookAppSecret={0}", Constant.FacebookAppSecret);
            pageArguments.AppendFormat(@"&TwitterAppCallBack={0}", Constant.TwitterAppCallBack);
            pageArguments.AppendFormat(@"&TwitterAppSecret={0}", Constant.TwitterAppSecret);
            pageArguments.AppendFormat(@"&TwitterAppKey={0}", Constant.TwipicAppKey);

            pageArguments.AppendFormat(@"&SinaWeiboAppId={0}", Constant.SinaWeiboAppId);
            pageArguments.AppendFormat(@"&SinaWeiboAppSecret={0}", Constant.SinaWeiboAppSecret);
            pageArguments.AppendFormat(@"&SinaWeiboAppCallBack={0}", Constant.SinaWeiboAppCallBack);

            pageArguments.AppendFormat(@"&WindowsLiveAppId={0}", Constant.WindowsLiveAppId);
            pageArguments.AppendFormat(@"&WinsowsLiveAppSecret={0}", Constant.WinsowsLiveAppSecret);

            this.NavigationService.Navigate(new Uri(pageArguments.ToString(), UriKind.Relative));
        }

        void OnEditButtonClicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the clicked mask instead of removing it, so Reset can show it again; does nothing
        /// while no faces are loaded.
        /// </summary>
        void OnRemoveMask(object sender, RoutedEventArgs e)
        {
            if (currentFaces == null)
                return;
            // Enabling reset lets the user bring hidden masks back.
            resetButton.IsEnabled = true;
            var control = sender as MaskControl;
            control.Visibility = Visibility.Collapsed;

        }

        private bool IsDetectionFailed { set; get; }

        /// <summary>
        /// Despite the name, this runs on the UI thread because OnNavigatedTo queues it on the
        /// dispatcher. It starts the animation and blocks input, then queues a second callback that
        /// detects faces and builds masks.
        /// </summary>
        private void WorkThread(object parameter)
        {
            // Only an Image<byte> is accepted; any other parameter throws.
            var image = parameter as Image<byte>;
            if (image == null)
            {
                throw new InvalidOperationException("Invalid type for work thread parameter");
            }

            faceDetectingAnimation.DetectionBegin();
            this.LayoutRoot.IsHitTestVisible = false;
            // Detection runs in a later dispatcher callback, after this method has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                currentFaces = Detect(image);
                if (currentFaces.Length == 0)
                {
                    faceDetectingAnimation.DetectionFail();
                    // The dialog is shown only while the edit page is still the current navigation
                    // source.
                    if (this.NavigationService.CurrentSource.OriginalString != Localization.Strings.EditPageName)
                    {
                        return;
                    }

                    // Pressing OK flags MainPage and goes back. Any other result falls through,
                    // re-enables input and adds no masks because the list is empty.
                    if (MessageBoxResult.OK == MessageBox.Show(Localization.Strings.noneFaceDetectionState))
                    {
                        MainPage.IsBackFromFaceDetectionFailed = true;
                        this.NavigationService.GoBack();
                        return;
                    }
                }
                else
                {
                    faceDetectingAnimation.DetectionSuccess();
                }
                // Input is re-enabled and a mask is added for each detected face.
                this.LayoutRoot.IsHitTestVisible = true;
                foreach (var wrapper in currentFaces)
                {
                    MaskControl maskControl = CreateMask(wrapper);
                    maskCanvas.Children.Add(maskControl);
                }
            }));
        }

        /// <summary>
        /// Detect the face in image.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private static FaceWrapper[] Detect(Image<byte> image)
        {
            FaceWrapper[] result = null;
            // Access to the shared FaceFinder.Current is serialized through its SyncRoot lock.
            lock (FaceFinder.SyncRoot)
            {
                Face[] faces = FaceFinder.Current.DetectFace(image);
                // Each detected face is wrapped as it is, so no faces gives an empty array.
                result = faces.Select(f => new FaceWrapper()
                {
                    Face = f,
                }).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Derives a mask angle from the vector between the eye centres. The result lies in [-180,
        /// 180). A difference of (-40, 0) gives 0. A difference of (-40, -40) has atan2 -135 degrees
        /// and gives 45.
        /// </summary>
        public static float GetFaceInplaneRotationAngle(IList<Microsoft.FaceSdk.Common.PointF> faceShape)
        {
            // Each lookup gives a start index and a count into the shape points for one eye's
            // contour.
            var leftContour = ASMModelConf.Lookup(Microsoft.FaceSdk.Alignment.ASMFaceComponent.LEye);
            var rightContour = ASMModelConf.Lookup(Microsoft.FaceSdk.Alignment.ASMFaceComponent.REye);

            // compute eye center
            var leftcenter = Enumerable.Range(leftContour.Index, leftContour.Count)
                .Select(i => faceShape[i]).AroundRect().Center;

            // An eye's centre is the centre of the rectangle bounding its contour points, found
            // the same way for both eyes.
            var rightcenter = Enumerable.Range(rightContour.Index, rightContour.Count)
                .Select(i => faceShape[i]).AroundRect().Center;

            // compute angle
            var diff = leftcenter - rightcenter;
            // Atan2 of the left-minus-right vector gives radians in (-pi, pi]; shifting by pi then
            // turns it into the mask rotation.
            var oldangle = Math.Atan2(diff.Y, diff.X);

            // correct angle
            double newangle = oldangle < 0 ? oldangle + Math.PI : oldangle - Math.PI;

            // radian to angle
            newangle = newangle / Math.PI * 180;
            return (float)newangle;
        }

    }

    /// <summary>
    /// Maps between image pixel coordinates and view coordinates as view = image * Scale + Origin.
    /// Measure derives the scales and origins from the source size, the view size and the Stretch
    /// mode.
    /// </summary>
    public class ImageTransform
    {
        private Size sourceSize;
        private Size viewSize;
        private Stretch stretch;

        /// <summary>
        /// The two view-to-image methods invert the image-to-view mapping below: subtract the
        /// origin, then divide by the scale.
        /// </summary>
        public double XViewToImage(double x)
        {
            return (x - OriginX) / ScaleX;
        }

        public double YViewToImage(double y)
        {
            return (y - OriginY) / ScaleY;
        }

        public double XImageToView(double x)
        {
            return x * ScaleX + OriginX;
        }

        public double YImageToView(double y)
        {
            return y * ScaleY + OriginY;
        }

        // These scale values should be recalculated if the
        // image or view sizes change or Stretch changes
        public double ScaleX { get; protected set; }
        public double ScaleY { get; protected set; }

        // This value should be recalculated if the image or
        // view sizes change or Stretch switches to/from
        // UniformToFill
        public double OriginX { get; protected set; }
        public double OriginY { get; protected set; }

        /// <summary>
        /// Each of the three setters re-measures only when the new value differs from the stored
        /// one.
        /// </summary>
        public Size SourceSize
        {
            get { return sourceSize; }
            set
            {
                if (sourceSize != value)
                {
                    sourceSize = value;
                    Measure();
                }
            }
        }

        public Size ViewSize
        {
            get { return viewSize; }
            set
            {
                if (viewSize != value)
                {
                    viewSize = value;
                    Measure();
                }
            }
        }

        public Stretch Stretch
        {
            get { return stretch; }
            set
            {
                if (stretch != value)
                {
                    stretch = value;
                    Measure();
                }
            }
        }

        /// <summary>
        /// Returns early while sourceSize is Size.Empty, and a stretch value outside the four cases
        /// leaves the previous values. The examples below use an 800x600 source in a 480x480 view.
        /// </summary>
        private void Measure()
        {
            if (sourceSize == Size.Empty)
                return;

            switch (Stretch)
            {
                // None: scale 1 and the image centred, giving origin (-160, -60).
                case Stretch.None:
                    ScaleX = 1;
                    ScaleY = 1;

                    OriginX = (ViewSize.Width - SourceSize.Width) / 2;
                    OriginY = (ViewSize.Height - SourceSize.Height) / 2;

                    break;
                // Fill: independent scales 0.6 and 0.8 with origin zero, so the image is distorted
                // to fill the view.
                case Stretch.Fill:
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;

                    OriginX = OriginY = 0;
                    break;
                // Uniform: the smaller scale 0.6 gives a 480x360 image at origin (0, 60), so
                // YImageToView(300) = 300*0.6+60 = 240.
                case Stretch.Uniform:
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;

                    double minScale = Math.Min(ScaleX, ScaleY);

                    double width = minScale * SourceSize.Width;
                    double height = minScale * SourceSize.Height;

                    OriginX = (ViewSize.Width - width) / 2;
                    OriginY = (ViewSize.Height - height) / 2;

                    ScaleX = ScaleY = minScale;
                    break;
                // UniformToFill: the larger scale 0.8 gives a width of 640 and OriginX -80, while
                // OriginY stays 0.
                case Stretch.UniformToFill:
                    ScaleX = ViewSize.Width / SourceSize.Width;
                    ScaleY = ViewSize.Height / SourceSize.Height;

                    double maxScale = Math.Max(ScaleX, ScaleY);
                    double width2 = maxScale * SourceSize.Width;

                    OriginX = (ViewSize.Width - width2) / 2;
                    OriginY = 0;

                    ScaleX = ScaleY = maxScale;
                    break;
                default:
                    break;
            }
        }
    }
}
