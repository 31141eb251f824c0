/*
 * Builds month-grouped video lists: the getter waits on DataService.GetVideos, sorts by timestamp
 * and groups by year-month text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Tasks;
using VideoTrimmer.Models;
using VideoTrimmer.Services;
using VideoTrimmer.Helpers;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;

namespace VideoTrimmer.ViewModels
{
    class VideosViewModel
    {
        public List<KeyedList<string, Video>> GroupedVideos
        {
            get
            {
                // Blocks the calling thread until the async fetch finishes, and every read of the
                // property fetches again.
                var videos = Utils.AsyncHelpers.RunSync<List<Video>>(async () => await DataService.GetVideos());
                // Sorting before grouping yields the oldest month first, with videos oldest-first
                // inside each group; the "y" format's month text depends on the current culture.
                IEnumerable<KeyedList<string, Video>> groupedVideos =
                        from video in videos
                       orderby video.TimeStamp
                       group video by video.TimeStamp.ToString("y") into videosByMonth
                       select new KeyedList<string, Video>(videosByMonth.Key, videosByMonth);

                return new List<KeyedList<string, Video>>(groupedVideos);
            }
        }
    }
}
