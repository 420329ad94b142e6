/*
 * Turns a MessageParser holding one reply into typed event args. API calls command() on the parser
 * first, and each create method then reads the remaining fields in a fixed order with
 * nextAsString, nextAsInt, nextAsArray and nextAsStringArray, so the field order here must match
 * the reply layout. Any exception during reading or conversion is caught, logged to the controller
 * console, and turned into a null return. The factory keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace LodeMediaPlayerDriver.Message_Parser
{
    public class MessageFactory
    {
        public MessageFactory()
        {
        }

        public NextTrackEventArgs createNextTrackEvent(MessageParser parser)
        {
            try
            {
                // Reads zone then title; a reply with fewer fields throws and yields null.
                string zone = parser.nextAsString();
                string title = parser.nextAsString();

                return new NextTrackEventArgs(zone, title);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating next track event.", e);
            }
            return null;
        }

        public SystemMessageEventArgs createSystemMessageEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                string message = parser.nextAsString();

                return new SystemMessageEventArgs(zone, message);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating system messagek event.", e);
            }
            return null;
        }

        public SearchCriteriaEventArgs createSearchCriteriaEvent(MessageParser parser)
        {
            try
            {

                // Reads repeating triples of name, display text and an options array until the
                // parser runs out; a reply with no fields gives an empty array, and this reply
                // carries no zone.
                List<SearchCriteriaItem> list = new List<SearchCriteriaItem>();
                while (parser.hasNext())
                {
                    string name = parser.nextAsString();
                    string display = parser.nextAsString();
                    string[] options = parser.nextAsStringArray();

                    list.Add(new SearchCriteriaItem(name, display, options));
                }

                return new SearchCriteriaEventArgs(list.ToArray());
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating search criterea event.", e);
            }
            return null;
        }

        public QueueChangedEventArgs createQueueChangedEvent(MessageParser parser)
        {
            try
            {
                // Only the zone is read; any further fields are ignored.
                string zone = parser.nextAsString();
                return new QueueChangedEventArgs(zone);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating queue changed event.", e);
            }
            return null;
        }

        public QueueEventArgs createQueueEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                // total is kept as sent and can differ from the number of items in this reply.
                int total = parser.nextAsInt();
                

                List<QueueItem> list = new List<QueueItem>();
                while (parser.hasNext())
                {
                    // Each item is a nested array: id, title, artist, art, then a string array
                    // that is read only to step past it.
                    MessageParser item = parser.nextAsArray();
                    String id = item.nextAsString();
                    String title = item.nextAsString();
                    String artist = item.nextAsString();
                    String art = item.nextAsString();
                    item.nextAsStringArray();
                    
                    list.Add(new QueueItem(id, title, artist, art));
                }

                // The cast to ushort keeps the low 16 bits, so a total of 70000 becomes 70000 −
                // 65536 = 4464.
                return new QueueEventArgs(zone, (ushort)total, list.ToArray());
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating queue event.", e);
            }
            return null;
        }

        public CurrentQueueItemEventArgs createCurrentQueueItemEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                int currentItem = parser.nextAsInt();
                // The position is cast to ushort the same way, so values above 65535 wrap.
                return new CurrentQueueItemEventArgs(zone, (ushort)currentItem);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating currentQueueItem event.", e);
            }
            return null;
        }

        public TransportEventArgs createTransportEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                string transport = parser.nextAsString();

                return new TransportEventArgs(zone, transport);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating transport event.", e);
            }
            return null;
        }

        public PlayModeEventArgs createPlayModeEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                string playmode = parser.nextAsString();

                return new PlayModeEventArgs(zone, playmode);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating playmode event.", e);
            }
            return null;
        }

        public ZonesEventArgs createZones(MessageParser parser)
        {
            try
            {
                // Each nested array is one group: its first name becomes a coordinator with an
                // empty master, and every following name becomes a child whose master is that
                // first name. For example [Kitchen, Lounge, Patio] gives zone Kitchen with
                // children Lounge and Patio, both with master "Kitchen".
                List<Zone> zones = new List<Zone>();
                while (parser.hasNext())
                {
                    MessageParser item = parser.nextAsArray();
                    String name = item.nextAsString();

                    Zone z = new Zone(name);
                    z.isCoordinator = 1;
                    z.master = "";

                    List<Zone> children = new List<Zone>();
                    while (item.hasNext())
                    {
                        String child = item.nextAsString();
                        Zone c = new Zone(child);
                        c.master = z.name;
                        c.isCoordinator = 0;
                        children.Add(c);
                    }

                    z.children = children.ToArray();

                    zones.Add(z);
                }

                return new ZonesEventArgs(zones.ToArray());
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating zones event.", e);
            }
            return null;
        }

        public MuteEventArgs createMuteEvent(MessageParser parser)
        {
            try
            {
                String zone = parser.nextAsString();
                // The mute flag is cast to ushort as received, with no range check.
                ushort mute = (ushort) parser.nextAsInt();
                return new MuteEventArgs(zone, mute);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating mute event.", e);
            }
            return null;
        }

        public TrackProgressEventArgs createTrackProgressEvent(MessageParser parser)
        {
            try
            {
                String zone = parser.nextAsString();
                int total = parser.nextAsInt();
                int offset = parser.nextAsInt();
                // The fourth field is read only to step past it; the next three are the offset,
                // duration and remaining-time texts.
                parser.nextAsString();
                string trackOffset = parser.nextAsString();
                string trackDuration = parser.nextAsString();
                string trackToGo = parser.nextAsString();

                // Progress is scaled to 0–65535 by integer division: offset 90 of total 180 gives
                // 65535 * 90 / 180 = 32767. A total of 0 or less leaves 0 and avoids dividing by
                // zero; the int product stays in range for offsets up to 32768.
                int progress = 0;
                if (total > 0)
                {
                    progress = 65535 * offset / total;
                }

                // The numeric offset goes into trackOffsetS and total into trackDurationS, both
                // cast to ushort.
                return new TrackProgressEventArgs(zone, trackOffset, trackDuration, trackToGo, (ushort)progress, (ushort)offset, (ushort)total);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating track progess event.", e);
            }
            return null;
        }

        public VolumeEventArgs createVolumeEvent(MessageParser parser)
        {
            try
            {
                string zone = parser.nextAsString();
                // Volume is kept as the received text, not converted to a number.
                String volume = parser.nextAsString();

                return new VolumeEventArgs(zone, volume);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating volume event.", e);
            }
            return null;
        }

        public TrackEventArgs createTrackEvent(MessageParser parser)
        {
            try
            {
                int duration = 0;
                string zone = parser.nextAsString();
                string album = parser.nextAsString();
                string artist = parser.nextAsString();
                string title = parser.nextAsString();
                string albumArt = parser.nextAsString();
                // The sixth and seventh fields are read only to step past them.
                parser.nextAsString();
                parser.nextAsString();
                string durationText = parser.nextAsString();
                string source = parser.nextAsString();
                string id = parser.nextAsString();

                // An empty duration gives 0; any other text that is not a number throws, and then the
                // method returns null.
                if (durationText != "")
                {
                    duration = int.Parse(durationText);
                }
                // Arguments go in a different order than they were read: id before title, and
                // album and artist after it.
                return new TrackEventArgs(zone, id, title, album, artist, albumArt, (ushort)duration, source);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating track event.", e);
            }
            return null;
        }

        public BrowseEventArgs createBrowseEvent(MessageParser parser)
        {
            try
            {
                String parentId = parser.nextAsString();
                // total and count are cast to ushort and stored as sent, independent of how many
                // items follow.
                ushort total = (ushort) parser.nextAsInt();
                ushort count = (ushort) parser.nextAsInt();

                List<BrowseItem> list = new List<BrowseItem>();
                while (parser.hasNext())
                {
                    // Each item is a nested array of id, title, details, image and an options
                    // string array.
                    MessageParser item = parser.nextAsArray();
                    String id = item.nextAsString();
                    String title = item.nextAsString();
                    String details = item.nextAsString();
                    String image = item.nextAsString();

                    String[] options = item.nextAsStringArray();

                    list.Add(new BrowseItem(id, title, details, image, options));
                }

                return new BrowseEventArgs(parentId, total, count, list.ToArray());
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("{0} Exception caught creating browse event.", e);
            }
            return null;
        }
    }
}
