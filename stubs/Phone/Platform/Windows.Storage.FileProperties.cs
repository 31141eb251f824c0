/*
 * Stand-in for Windows.Storage.FileProperties (WinRT): the thumbnail modes and the thumbnail
 * stream, here a memory stream holding PNG bytes.
 */
using System.IO;

namespace Windows.Storage.FileProperties
{
    public enum ThumbnailMode
    {
        PicturesView,
        VideosView,
        MusicView,
        DocumentsView,
        ListView,
        SingleItem
    }

    public sealed class StorageItemThumbnail : MemoryStream
    {
        internal StorageItemThumbnail(byte[] png)
            : base(png, 0, png.Length, false, true)
        {
            Position = 0;
        }
    }
}
