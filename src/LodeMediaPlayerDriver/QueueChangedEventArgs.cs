/*
 * Carries only a zone name, with no queue contents, for queue-change notification handlers.
 */
using System;

namespace LodeMediaPlayerDriver
{
    public class QueueChangedEventArgs : EventArgs
    {
        public string zone;
        public QueueChangedEventArgs()
        {

        }

        public QueueChangedEventArgs(string zone)
        {
            this.zone = zone;
        }
    }
}
