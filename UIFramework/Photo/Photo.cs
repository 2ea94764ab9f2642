using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace UIFramework.Photo
{
    public class Photo
    {
        public Stream OriginalStream { get; set; }
        public Stream MetaStream { get; set; }
        public WriteableBitmap EditedBitmap { get; set; }
    }

    /// <summary>
    /// Holds the photo in editing; SaveInEditing keeps it in isolated storage, where a new manager
    /// takes it up again, until EndEditPhoto.
    /// </summary>
    public class PhotoManager
    {
        private const string OriginalFile = "EditingPhoto.jpg";
        private const string MetaFile = "EditingPhoto.meta";

        public PhotoManager()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(OriginalFile))
                {
                    ActivePhoto = new Photo() { OriginalStream = Read(store, OriginalFile), MetaStream = Read(store, MetaFile) };
                }
            }
        }

        public Photo ActivePhoto { get; private set; }

        public void BeginEditPhoto(Stream stream)
        {
            ActivePhoto = new Photo() { OriginalStream = stream };
        }

        public void EditPhoto(WriteableBitmap bitmap)
        {
            ActivePhoto.EditedBitmap = bitmap;
        }

        public void SaveInEditing()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Write(store, OriginalFile, ActivePhoto.OriginalStream);
                Write(store, MetaFile, ActivePhoto.MetaStream);
            }
        }

        public void EndEditPhoto()
        {
            ActivePhoto = null;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.DeleteFile(OriginalFile);
                store.DeleteFile(MetaFile);
            }
        }

        private static Stream Read(IsolatedStorageFile store, string name)
        {
            if (!store.FileExists(name))
                return null;
            var memory = new MemoryStream();
            using (var file = store.OpenFile(name, FileMode.Open))
                file.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }

        private static void Write(IsolatedStorageFile store, string name, Stream stream)
        {
            if (stream == null)
                return;
            stream.Position = 0;
            using (var file = store.CreateFile(name))
                stream.CopyTo(file);
        }
    }
}
