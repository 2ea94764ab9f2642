/*
 * Drives the whole app end to end through a Host. Each test launches it, gives it the commands a
 * user would, then finds elements by name in the page's tree and checks their state. Run settles
 * the dispatcher after each command, while Execute and Step let a test stop between dispatcher
 * rounds to see states that Run would pass over. Parallel runs are turned off because the tests
 * share isolated storage, Console.Out, the PHONE_PICTURES variable and the static
 * Dispatcher.Current that each Host.Start replaces.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FaceParty.Localization;
using PhoneHost;
using StbImageSharp;
using UIFramework.Controls;
using UIFramework.Pages;
using UIFramework.Photo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaceParty.Tests
{
    public class AppTests
    {
        // Skin-coloured ovals with two dark eyes on a blue ground, 640x400: one upright with its box 121x161 at
        // (100, 120), one turned by 20 degrees. The photo shows at 0.75, 170 below imgGrid's top.
        const string TwoFaces = "data/two-faces.png";

        /// <summary>
        /// Removing the user store keeps a photo left by an earlier test from being restored at
        /// launch; passing false plays a relaunch of the app after quit.
        /// </summary>
        static Host Start(bool clearStorage = true)
        {
            if (clearStorage)
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
            var host = new Host();
            host.Start();
            return host;
        }

        /// <summary>
        /// The photo command only queues the path for the chooser, and the tap opens it; Run
        /// settles the dispatcher, so detection has finished by the time this returns.
        /// </summary>
        static Host Open(string photo)
        {
            var host = Start();
            host.Run("photo " + photo);
            host.Run("tap chooseButton");
            return host;
        }

        static MaskControl[] Masks(Host host) => ((Canvas)host.Find("maskCanvas")).Children.OfType<MaskControl>().ToArray();

        static double Rotation(UIElement mask) => ((CompositeTransform)mask.RenderTransform).Rotation;

        static string Reminder(Host host) => ((FaceDetectingAnimation)host.Find("faceDetectingAnimation")).Text;

        /// <summary>
        /// Captures what the action prints, which is where MessageBox.Show and the chooser report
        /// what they show; dropping \r lets expected text use \n alone.
        /// </summary>
        static string Output(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            action();
            Console.SetOut(console);
            return output.ToString().Replace("\r", "");
        }

        [Fact]
        public void ChosenPhotoOpensInEditPageAndCancelStaysOnMainPage()
        {
            var host = Open(TwoFaces);
            Assert.IsType<EditPage>(host.Page);
            // The 640x400 photo at the view's 0.75 scale is 480x300.
            Assert.Equal((480, 300), (host.Find("imgViewer").ActualWidth, host.Find("imgViewer").ActualHeight));
            Assert.IsType<MainPage>(Open("missing.png").Page);
        }

        [Fact]
        public void EachFaceGetsAMaskOnItsBoxTurnedByItsEyes()
        {
            var masks = Masks(Open(TwoFaces));
            // A mask sits at its face box's centre in view coordinates: x = (100 + 121/2) * 0.75 =
            // 120.375 and y = (120 + 161/2) * 0.75 + 170 = 320.375.
            Assert.Equal((160.5 * 0.75, 200.5 * 0.75 + 170), (masks[0].Position.X, masks[0].Position.Y));
            // It is 1.2 times the scaled box wide and 1.5 times it high, 108.9 by 181.125.
            Assert.Equal((121 * 0.75 * 1.2, 161 * 0.75 * 1.5), (masks[0].MaskWidth, masks[0].MaskHeight));
            Assert.Equal((2, 0, 20), (masks.Length, Rotation(masks[0]), Math.Round(Rotation(masks[1]))));
        }

        [Fact]
        public void NoFaceGoesBackToMainPageAndOpensTheChooserAgain()
        {
            var host = Start();
            host.Execute("photo data/no-face.png");
            host.Execute("tap chooseButton");
            // Only one dispatcher round, so the animation is caught on the page that runs
            // detection and can still be read after Settle has left that page.
            host.Step();
            var animation = (FaceDetectingAnimation)host.Find("faceDetectingAnimation");
            var output = Output(host.Settle);
            Assert.IsType<MainPage>(host.Page);
            Assert.Equal((false, Strings.FailedState), (MainPage.IsBackFromFaceDetectionFailed, animation.Text));
            Assert.EndsWith(Strings.noneFaceDetectionState + "\nPhotoChooserTask: shown\n", output);
        }

        [Fact]
        public void IsProcessingWhileDetectionAndItsAnimationRun()
        {
            var host = Start();
            host.Execute("photo " + TwoFaces);
            host.Execute("tap chooseButton");
            // Each Step is one dispatcher round plus layout: after the first the page is up but
            // idle, after the second detection runs, and after the third the masks are placed
            // while the page stays busy until the animation ends.
            host.Step();
            var page = (EditPage)host.Page;
            Assert.False(page.IsProcessing);
            host.Step();
            Assert.True(page.IsProcessing);
            host.Step();
            Assert.Equal((2, true), (Masks(host).Length, page.IsProcessing));
            host.Settle();
            Assert.Equal((false, Strings.SuccessState), (page.IsProcessing, Reminder(host)));
        }

        [Fact]
        public void RemoveCollapsesOnlyThatMaskAndEnablesReset()
        {
            var host = Open(TwoFaces);
            // The second removeButton in depth-first order; only the second mask collapses.
            host.Run("tap removeButton 2");
            Assert.Equal(new[] { Visibility.Visible, Visibility.Collapsed }, Masks(host).Select(mask => mask.Visibility));
            Assert.True(((Control)host.Find("resetButton")).IsEnabled);
        }

        [Fact]
        public void ResetPutsEveryMaskBack()
        {
            var host = Open(TwoFaces);
            var mask = Masks(host)[1];
            // Records the second mask, removes it, then changes its position, width and rotation
            // directly, so reset must restore all of these and not only its visibility.
            var first = (mask.Position, mask.MaskWidth, Rotation(mask));
            host.Run("tap removeButton 2");
            mask.Position = new Point(1, 1);
            mask.MaskWidth = 5;
            ((CompositeTransform)mask.RenderTransform).Rotation = 90;
            host.Run("tap resetButton");
            Assert.Equal((Visibility.Visible, first), (mask.Visibility, (mask.Position, mask.MaskWidth, Rotation(mask))));
        }

        [Fact]
        public void SaveWritesAWatermarkedJpegOrSaysItCannot()
        {
            // A fresh folder, so exactly one file can be found; SavePicture reads PHONE_PICTURES
            // at each save.
            var folder = Path.Combine(Path.GetTempPath(), "faceparty-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("PHONE_PICTURES", folder);
            var host = Open(TwoFaces);
            host.Run("tap saveButton");
            var saved = Directory.GetFiles(folder).Single();
            Assert.Matches(@"faceparty_\d{14}\.jpg$", saved);
            Assert.Equal(Strings.success_save_info, ((MovingMessageBox)host.Find("mmsgbox")).Text);
            // Decoded at 3 bytes a pixel, so (row * 640 + column) * 3 + 2 is a pixel's blue byte,
            // and row 399 is the bottom one.
            var image = ImageResult.FromMemory(File.ReadAllBytes(saved), ColorComponents.RedGreenBlue);
            Assert.Equal((640, 400), (image.Width, image.Height));
            // Blue 200 on the photo, 228 under the watermark's half-white corner.
            Assert.InRange(image.Data[(399 * 640 + 639) * 3 + 2], 215, 240);
            Assert.InRange(image.Data[(399 * 640 + 500) * 3 + 2], 185, 210);

            // A folder under the saved file cannot be created, since a file stands where a
            // directory would go, so this save fails.
            Environment.SetEnvironmentVariable("PHONE_PICTURES", Path.Combine(saved, "cannot"));
            var output = Output(() => host.Run("tap saveButton"));
            Environment.SetEnvironmentVariable("PHONE_PICTURES", null);
            // MessageBox.Show prints the caption, a colon and the text, so this matches the
            // failure box.
            Assert.Contains(Strings.fail_to_save_image + ": " + Strings.fail_to_save_image_info, output);
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void ShareShowsTheWatermarkedPhotoAndBackKeepsTheEdit()
        {
            var host = Open(TwoFaces);
            var editPage = host.Page;
            host.Run("tap shareButton");
            var share = Assert.IsType<PortraitSharePage>(host.Page);
            Assert.Equal("FacebookAppId FacebookAppSecret TwitterAppCallBack TwitterAppSecret TwitterAppKey SinaWeiboAppId SinaWeiboAppSecret "
                + "SinaWeiboAppCallBack WindowsLiveAppId WinsowsLiveAppSecret", string.Join(" ", share.NavigationContext.QueryString.Keys));
            var shared = (WriteableBitmap)share.ShareImageSource;
            Assert.Equal((640, 400), (shared.PixelWidth, shared.PixelHeight));
            // The top-left pixel is plain photo and the bottom-right lies under the watermark, so
            // they differ.
            Assert.NotEqual(shared.Pixels[0], shared.Pixels.Last());
            host.Run("back");
            Assert.Same(editPage, host.Page);
            Assert.Equal(2, Masks(host).Count(mask => mask.Visibility == Visibility.Visible));
            Assert.NotNull(new PhotoManager().ActivePhoto);
        }

        [Fact]
        public void TurningThePhoneTakesEachOrientationsStyles()
        {
            var host = Open(TwoFaces);
            foreach (var (orientation, suffix) in new[] { ("LandscapeLeft", "LL"), ("LandscapeRight", "LR"), ("PortraitUp", "e") })
            {
                host.Run("rotate " + orientation);
                Assert.All("ButtonPanel ButtonStack PhotoPanel EditGrid imgGrid EditButton resetButton saveButton shareButton mmsgbox".Split(' '),
                    name => Assert.EndsWith(suffix, (string)host.Page.Resources.Single(pair => pair.Value == host.Find(name).Style).Key));
            }
        }

        [Fact]
        public void MasksFollowThePhotosScaleAfterATurn()
        {
            var host = Open(TwoFaces);
            host.Run("rotate LandscapeLeft");
            var mask = Masks(host)[0];
            // In LandscapeLeft the photo shows at scale 1, 40 below imgGrid's top, so the first
            // mask sits at 160.5, 240.5 and is 145.2 by 241.5.
            Assert.Equal((160.5, 200.5 + 40, 121 * 1.2, 161 * 1.5), (mask.Position.X, mask.Position.Y, mask.MaskWidth, mask.MaskHeight));
        }

        [Fact]
        public void QuitKeepsThePhotoAndBackToMainPageEndsTheEdit()
        {
            Open(TwoFaces).Run("quit");
            var host = Start(clearStorage: false);
            // Quit keeps the photo being edited, so the relaunch opens EditPage.
            Assert.IsType<EditPage>(host.Page);
            host.Run("back");
            Assert.IsType<MainPage>(host.Page);
            // Going back to MainPage ended the edit, so a further launch starts on MainPage.
            Assert.IsType<MainPage>(Start(clearStorage: false).Page);
        }

        [Fact]
        public void KeptPhotoComesBackWithItsSavedFacesWithoutDetection()
        {
            var host = Open(TwoFaces);
            var places = Masks(host).Select(mask => mask.Position).ToArray();
            host.Run("quit");
            host = Start(clearStorage: false);
            // Masks come back at the same places and the reminder stays unset, as no detection
            // ran.
            Assert.Equal(places, Masks(host).Select(mask => mask.Position));
            Assert.Null(Reminder(host));
        }

        [Theory]
        [InlineData("garbled")]
        [InlineData("<ArrayOfFaceWrapper />")]
        public void UnreadableOrEmptySavedFacesAreDetectedAgain(string meta)
        {
            Open(TwoFaces).Run("quit");
            var manager = new PhotoManager();
            // Replaces the kept faces with unreadable text or an empty list and stores that back.
            manager.ActivePhoto.MetaStream = new MemoryStream(Encoding.UTF8.GetBytes(meta));
            manager.SaveInEditing();
            var host = Start(clearStorage: false);
            // Either way the next launch detects again and finds both faces.
            Assert.Equal((Strings.SuccessState, 2), (Reminder(host), Masks(host).Length));
        }
    }
}
