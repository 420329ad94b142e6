/*
 * Pairs a zone with a track title for next-track handlers; both fields are public and may stay
 * null.
 */
using System;

namespace LodeMediaPlayerDriver
{
    public class NextTrackEventArgs : EventArgs
    {
        public string zone;
        public string trackTitle;

        public NextTrackEventArgs()
        {
        }

        public NextTrackEventArgs(string zone, string trackTitle)
        {
            this.zone = zone;
            this.trackTitle = trackTitle;
        }
    }
}
