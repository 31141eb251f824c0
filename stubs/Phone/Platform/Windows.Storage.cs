/*
 * Stand-in for Windows.Storage (WinRT storage on the phone): the known picture folders under
 * PHONE_ROOT, the files in them, and video thumbnails made by ffmpeg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IOPath = System.IO.Path;
using System.Linq;
using System.Threading.Tasks;
using PhoneStandIn;
using Windows.Storage.FileProperties;

namespace Windows.Storage
{
    public static class KnownFolders
    {
        /// <summary>PHONE_ROOT/Pictures/Camera Roll.</summary>
        public static StorageFolder CameraRoll
        {
            get { return new StorageFolder(Device.Folder("Pictures", "Camera Roll")); }
        }

        /// <summary>PHONE_ROOT/Pictures/Saved Pictures.</summary>
        public static StorageFolder SavedPictures
        {
            get { return new StorageFolder(Device.Folder("Pictures", "Saved Pictures")); }
        }
    }

    public sealed class StorageFolder
    {
        private readonly string _path;

        internal StorageFolder(string path)
        {
            _path = IOPath.GetFullPath(path);
        }

        /// <summary>The files directly in the folder, by name.</summary>
        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(_path)
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => new StorageFile(file))
                .ToList();
            return Task.FromResult(files);
        }
    }

    public sealed class StorageFile
    {
        private readonly string _path;

        internal StorageFile(string path)
        {
            _path = IOPath.GetFullPath(path);
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>The extension with its dot, e.g. ".mp4".</summary>
        public string FileType
        {
            get { return IOPath.GetExtension(_path); }
        }

        /// <summary>The file's last-write time.</summary>
        public DateTimeOffset DateCreated
        {
            get { return new DateTimeOffset(File.GetLastWriteTime(_path)); }
        }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (path == null)
            {
                return Task.FromException<StorageFile>(new ArgumentNullException("path"));
            }
            if (!File.Exists(path))
            {
                return Task.FromException<StorageFile>(new FileNotFoundException("The file was not found.", path));
            }
            return Task.FromResult(new StorageFile(path));
        }

        /// <summary>
        /// A frame from the start of the video as PNG, scaled to fit the mode's size. It is made before
        /// the call returns, as the phone's own store hands a picture's thumbnail at once, so it is in
        /// place before a MediaElement, which opens on a later turn of the UI queue, opens its media.
        /// </summary>
        public Task<StorageItemThumbnail> GetThumbnailAsync(ThumbnailMode mode)
        {
            try
            {
                return Task.FromResult(new StorageItemThumbnail(FirstFrame(_path, ThumbnailSize(mode))));
            }
            catch (Exception e)
            {
                return Task.FromException<StorageItemThumbnail>(e);
            }
        }

        private static int ThumbnailSize(ThumbnailMode mode)
        {
            switch (mode)
            {
                case ThumbnailMode.SingleItem:
                    return 800;
                case ThumbnailMode.VideosView:
                case ThumbnailMode.PicturesView:
                    return 400;
                default:
                    return 200;
            }
        }

        /// <summary>
        /// The first frame, its longer side brought down to at most size (never up), the aspect ratio
        /// kept, as PNG; a blank square, as the phone shows, when the file holds no video ffmpeg can read.
        /// </summary>
        private static byte[] FirstFrame(string path, int size)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The file was not found.", path);
            }
            string scale = "scale='if(gte(iw,ih),min(iw," + size + "),-1)':'if(gte(iw,ih),-1,min(ih," + size + "))'";
            return Png("-i", path, "-an", "-vf", scale) ?? Png("-f", "lavfi", "-i", "color=c=gray:s=" + size + "x" + size);
        }

        /// <summary>One frame of ffmpeg's input as PNG bytes, or null when ffmpeg fails.</summary>
        private static byte[] Png(params string[] input)
        {
            return Programs.Run("ffmpeg", new[] { "-v", "error", "-nostdin" }.Concat(input).Concat(new[] { "-frames:v", "1", "-f", "image2pipe", "-c:v", "png", "pipe:1" }));
        }
    }
}
