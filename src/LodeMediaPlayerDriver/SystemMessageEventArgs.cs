/*
 * Event data pairing a zone name with a message string; fields are public, so they can also be
 * filled after the empty constructor.
 */
using System;
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver
{
    public class SystemMessageEventArgs : EventArgs
    {
        public string zone;

        public string message;

        public SystemMessageEventArgs()
        {
        }
        public SystemMessageEventArgs(string zone, string message)
        {
            this.zone = zone;
            this.message = message;
        }
    }
}
