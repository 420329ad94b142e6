/*
 * Holds one zone's track progress: the offset, duration and remaining-time texts, the numeric
 * offset and total, and a 0–65535 progress value computed by MessageFactory.
 */
using System;
namespace LodeMediaPlayerDriver
{
	public class TrackProgressEventArgs : EventArgs
	{
		public string zone;
        /// <summary>
        /// Receives the total from the progress reply, cast to ushort.
        /// </summary>
        public ushort trackDurationS;
        public ushort trackOffsetS;
		public string trackOffset;
		public string trackDuration;
		public string trackToGo;
		/// <summary>
		/// 0 at the start of the track and 65535 when offset equals the total.
		/// </summary>
		public ushort trackProgress;
		public string trackProgressData;
		
		public TrackProgressEventArgs() : base()
		{

		}

        public TrackProgressEventArgs(String zone, String theTrackOffset, String theTrackDuration, String theTrackToGo, ushort theTrackProgress, ushort theTrackOffsetS, ushort theTrackDurationS)
        {
			this.zone = zone;
            this.trackDurationS = theTrackDurationS;
            this.trackOffsetS = theTrackOffsetS;
            this.trackOffset = theTrackOffset;
            this.trackDuration = theTrackDuration;
            this.trackToGo = theTrackToGo;
            this.trackProgress = theTrackProgress;
            // Joins the three texts with a trailing bar, so offset "a", duration "b" and to-go "c"
            // give "a|b|c|".
            this.trackProgressData = this.trackOffset+"|"+this.trackDuration+"|"+this.trackToGo+"|";
        }
	}
}
