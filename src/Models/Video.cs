/*
 * Holds a video's source string and a timestamp as a plain data object.
 */
using System;
using System.Windows;

namespace VideoTrimmer.Models
{
    class Video
    {
        public string VideoSource { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
