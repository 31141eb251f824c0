/*
 * Stand-in for Microsoft.Xna.Framework.Media.PhoneExtensions: a media library token (here the
 * path relative to PHONE_ROOT/Pictures, e.g. "Camera Roll/clip.mp4") turned into the file's path.
 */
using System;
using System.IO;
using PhoneStandIn;

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    public static class MediaLibraryExtensions
    {
        public static string GetPathFromToken(this MediaLibrary library, string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("The token is empty.", "token");
            }
            string path = Path.GetFullPath(Path.Combine(Device.Root, "Pictures", token));
            if (!File.Exists(path))
            {
                throw new InvalidOperationException("No media item for token " + token + ".");
            }
            return path;
        }
    }
}
