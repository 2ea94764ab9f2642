// Stands in for the phone's picture library (Windows Phone 8's MediaLibrary.SavePicture): pictures are
// written into the folder PHONE_PICTURES names, SavedPictures/ under the current folder by default.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    public static class MediaLibraryExtensions
    {
        public static void SavePicture(this MediaLibrary library, string name, Stream source)
        {
            var folder = Environment.GetEnvironmentVariable("PHONE_PICTURES") ?? "SavedPictures";
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, name)))
            {
                source.CopyTo(file);
            }
        }
    }
}
