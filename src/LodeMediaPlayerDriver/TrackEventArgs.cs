/*
 * Holds one track's metadata for a zone: its id, title, album, artist, album art, length and
 * source. Unlike the other event data classes here, it does not derive from EventArgs.
 */
using Crestron.SimplSharp;


namespace LodeMediaPlayerDriver
{
    public class TrackEventArgs 
    {
        public string zone { get; set; }
        public string id { get; set; }
        public string title { get; set; }
        public string album { get; set; }
        public string artist { get; set; }
        public string albumArt { get; set; }
        /// <summary>
        /// As a ushort, duration ranges from 0 to 65535 and cannot be negative.
        /// </summary>
        public ushort duration { get; set; }

        public string source { get; set; }

        public TrackEventArgs()
        {
        }

        public TrackEventArgs(string zone,string id, string title, string album, string artist, string albumArt, ushort duration, string source)
        {
            this.zone = zone;
            this.id = id;
            this.title = title;
            this.album = album;
            this.artist = artist;
            this.albumArt = albumArt;
            this.duration = duration;
            this.source = source;
        }
    }
}
