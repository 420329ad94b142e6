/*
 * Event data for per-zone transport, volume and mute changes. TransportEventArgs turns a state
 * string into two 0/1 flags, volume stays a string, and mute state is a ushort.
 */
using System;
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver
{
    public class TransportEventArgs : EventArgs
    {
        public string zone;
        public ushort playing;
        public ushort paused;

        public TransportEventArgs()
        {
        }

        public TransportEventArgs(string zone,string state)
        {
            this.zone = zone;
            // Both checks are exact, case-sensitive matches. "PLAYING" gives playing 1 and paused
            // 0, "PAUSED_PLAYBACK" gives 0 and 1, and any other value, null included, gives 0 and
            // 0.
            playing = (ushort)(state == "PLAYING" ? 1 : 0);
            paused = (ushort)(state == "PAUSED_PLAYBACK" ? 1 : 0);
        }
    }

    public class VolumeEventArgs : EventArgs
    {
        public string zone { get; set; }
        public string volume { get; set; }

        public VolumeEventArgs()
        {
        }
        public VolumeEventArgs(string zone, string volume)
        {
            this.zone = zone;
            this.volume = volume;
        }
    }

    /// <summary>
    /// Unlike its neighbours, this class does not derive from EventArgs.
    /// </summary>
    public class MuteEventArgs 
    {
        public ushort state;
        public string zone;

        public MuteEventArgs()
        {
        }
        public MuteEventArgs(string zone, ushort state)
        {
            this.zone = zone;
            this.state = state;
        }
    }
}
