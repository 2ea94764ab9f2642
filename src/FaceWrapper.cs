using Microsoft.FaceSdk.Alignment;

namespace FaceParty
{
    /// <summary>
    /// A detected face, serialized with the photo's metadata.
    /// </summary>
    public class FaceWrapper
    {
        public Face Face { get; set; }
    }

    /// <summary>
    /// Where a face's mask stands on the canvas: its centre, size and angle.
    /// </summary>
    public class FaceLayout
    {
        public FaceWrapper Wrapper { get; set; }
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
