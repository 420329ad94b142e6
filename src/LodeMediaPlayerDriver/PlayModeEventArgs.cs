/*
 * Event data pairing a zone name with its play-mode state string; the empty constructor leaves
 * both fields null.
 */
using System;
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver
{
    public class PlayModeEventArgs : EventArgs
    {
        public string zone;
        public string state;


        public PlayModeEventArgs()
        {
        }
        public PlayModeEventArgs(string zone,string state)
        {
            this.zone = zone;
            this.state = state;
        }
    }
}
