/*
 * Checks two rules: the mask angle taken from a face's eye points, and ImageTransform's mapping
 * from image to view for each Stretch.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.FaceSdk.Common;
using Xunit;

namespace FaceParty.Tests
{
    public class RuleTests
    {
        // The eyes' points: LEye first, on the image's left.
        [Theory]
        [InlineData(100, 100, 140, 100, 0)]
        [InlineData(100, 100, 140, 140, 45)]
        [InlineData(100, 140, 140, 100, -45)]
        [InlineData(140, 100, 100, 100, -180)]
        public void MaskAngleIsTheEyeLinesAngle(float leftX, float leftY, float rightX, float rightY, double angle)
        {
            // Image y grows downward, so a right eye lower than the left gives 45 and a higher one
            // -45; swapped eyes give -180, not 180.
            Assert.Equal(angle, EditPage.GetFaceInplaneRotationAngle(new[] { new PointF(leftX, leftY), new PointF(rightX, rightY) }), 3);
        }

        [Theory]
        [InlineData(Stretch.None, 1, 1, -160, 0)]
        [InlineData(Stretch.Uniform, 0.4, 0.4, 0, 240)]
        [InlineData(Stretch.UniformToFill, 1, 1, -360, 0)]
        public void ImageTransformMapsImageToView(Stretch stretch, double scaleX, double scaleY, double originX, double originY)
        {
            // View 480x800: None keeps 800x800 at scale 1, so its origin is (480 - 800) / 2 =
            // -160; Uniform fits 1200x800 at 0.4 into 480x320, centred (800 - 320) / 2 = 240 down;
            // UniformToFill uses scale 1, so its origin is (480 - 1200) / 2 = -360.
            var transform = new ImageTransform() { Stretch = stretch, ViewSize = new Size(480, 800) };
            transform.SourceSize = stretch == Stretch.None ? new Size(800, 800) : new Size(1200, 800);
            Assert.Equal((scaleX, scaleY, originX, originY), (transform.ScaleX, transform.ScaleY, transform.OriginX, transform.OriginY));
            Assert.Equal(originX + 100 * scaleX, transform.XImageToView(100), 6);
        }
    }
}
