using UIFramework.Photo;

namespace UIFramework.Framework
{
    public class Persistence
    {
        public PhotoManager PhotoManager { get; } = new PhotoManager();
    }
}
