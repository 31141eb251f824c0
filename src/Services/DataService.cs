/*
 * Collects video files asynchronously from the saved pictures folder and then the pictures
 * library, and maps each one to a Video model with its path and creation time. The list keeps read
 * order and is not sorted.
 */
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VideoTrimmer.Models;
using Windows.Storage;

namespace VideoTrimmer.Services
{
    class DataService
    {
        /// <summary>Method <c>GetVideos</c> Returns a list of videos</summary>
        public static async Task<List<Video>> GetVideos()
        {
            var videoList = new List<Video>();
            List<StorageFile> _videos = new List<StorageFile>();
            _videos.AddRange(await Utils.ReadSavedPicturesAsync());
            _videos.AddRange(await Utils.ReadPicturesLibraryAsync());

            var videoTotal = 0;

            foreach (StorageFile video in _videos)
            {
                Video mediaVideo = new Video();
                mediaVideo.VideoSource = video.Path;
                // DateTime drops the offset of DateCreated and keeps its clock time.
                mediaVideo.TimeStamp = video.DateCreated.DateTime;
                
                videoList.Add(mediaVideo);
                ++videoTotal;
            }

            return videoList;
        }
    }
}
