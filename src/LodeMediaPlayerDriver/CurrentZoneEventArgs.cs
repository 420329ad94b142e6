/*
 * Carries the zone name that LodeClient.setZoneName sends to current-zone handlers after selecting
 * a zone.
 */
using System;

namespace LodeMediaPlayerDriver
{
    public class CurrentZoneEventArgs : EventArgs
    {
        public string zone;
        public CurrentZoneEventArgs()
        {

        }

        public CurrentZoneEventArgs(string zone)
        {
            this.zone = zone;
        }
    }
}
