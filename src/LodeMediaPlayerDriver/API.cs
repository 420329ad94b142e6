/*
 * Connects to a server through a Socket and translates, for one zone, between the text protocol
 * and typed events. Outgoing calls build comma-separated lines, with '?' for queries and '#' for
 * commands, most carrying the zone set by setZone, and pass them through sendMessage to
 * Socket.send. Socket calls parseMessage for each received line and connectionCallBack on each
 * status change; parseMessage reads the '~' reply keyword, has the MessageFactory build event args
 * and forwards them to the LodeClient. setZone with a non-null zone and setLodeClient must both
 * have run before the first reply or status change arrives, because parseMessage and
 * connectionCallBack use the factory and client they supply.
 */
using System;
using Crestron.SimplSharp;
using LodeMediaPlayerDriver.Message_Parser;

namespace LodeMediaPlayerDriver
{
	public delegate void DelegateFnString (SimplSharpString myString);

    public class API
    {
        /// <summary>
        /// Created in the constructor with this API, so received lines and connection changes come
        /// back through parseMessage and connectionCallBack.
        /// </summary>
        private Socket socket;
        /// <summary>
        /// Zone name added to most outgoing lines and compared with each reply's zone; while it is
        /// null it concatenates as an empty string, so queryVolume sends "?VOLUME,".
        /// </summary>
        private string zone;
        /// <summary>
        /// Created only by setZone with a non-null zone; parseMessage uses it for every recognised
        /// command.
        /// </summary>
        private MessageFactory messageFactory;
        /// <summary>
        /// Receiver of every forwarded event and connection change.
        /// </summary>
        private LodeClient lodeClient;

        /// <summary>
        /// Building the Socket also subscribes it to controller Ethernet link events; nothing
        /// connects until connect is called.
        /// </summary>
        public API()
        {
            this.socket = new Socket(this);
        }

        public void setLodeClient(LodeClient lc)
        {
            this.lodeClient = lc;
        }

        public void setZone(string zone)
        {
            // A null zone is ignored and keeps the previous zone and factory; each non-null call
            // replaces the factory with a new one.
            if (zone != null)
            {
                this.zone = zone;
                this.messageFactory = new MessageFactory();
            }
        }

        /// <summary>
        /// Neither query carries a zone, but their ~ZONES and ~SEARCHCRITERIA replies still need
        /// the factory that setZone creates.
        /// </summary>
        public void doInitialisationQueries()
        {
            queryZones();
            querySearchCriteria();
        }

        public void parseMessage(String message)
        {
            // Socket passes each line without its trailing CRLF; command() gives the reply
            // keyword, and the factory reads the remaining fields from the same parser.
            MessageParser p = new MessageParser(message);
            // Unlisted commands are ignored. For zone-bound replies, a null result from the
            // factory (a parse failure) or a reply for another zone is dropped, so the client
            // hears only about this API's zone.
            switch (p.command())
            {
                case "~BROWSE":
                    {
                        // Browse, search-criteria and zones replies are forwarded without a zone
                        // or null check.
                        BrowseEventArgs e = messageFactory.createBrowseEvent(p);
                        lodeClient.browseChanged(e);

                        break;
                    }
                case "~MUTE":
                    {
                        MuteEventArgs e = messageFactory.createMuteEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.muteChanged(e);
                        }
                        break;
                    }
                case "~CURRENTQUEUEITEM":
                    {
                        CurrentQueueItemEventArgs e = messageFactory.createCurrentQueueItemEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.currentQueueItemChanged(e);
                        }
                        break;
                    }
                case "~QUEUE":
                    {
                        QueueEventArgs e = messageFactory.createQueueEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.queueChanged(e);
                        }
                        break;
                    }
                case "~QUEUECHANGED":
                    {
                        QueueChangedEventArgs e = messageFactory.createQueueChangedEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.queueChangedNotification(e);
                        }
                        break;
                    }
                case "~TRACKPROGRESS":
                    {
                        TrackProgressEventArgs e = messageFactory.createTrackProgressEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.trackProgressChanged(e);
                        }
                        break;
                    }
                case "~TRANSPORT":
                    {
                        TransportEventArgs e = messageFactory.createTransportEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.transportChanged(e);
                        }
                        break;
                    }
                case "~PLAYMODE":
                    {
                        PlayModeEventArgs e = messageFactory.createPlayModeEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.playModeChanged(e);
                        }
                        break;
                    }
                case "~VOLUME":
                    {
                        VolumeEventArgs e = messageFactory.createVolumeEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.volumeChanged(e);
                        }
                        break;
                    }
                case "~MESSAGE":
                    {
                        SystemMessageEventArgs e = messageFactory.createSystemMessageEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.systemMessageChanged(e);
                        }
                        break;
                    }
                case "~NEXTTRACK":
                    {
                        NextTrackEventArgs e = messageFactory.createNextTrackEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.nextTrackChanged(e);
                        }
                        break;
                    }
                case "~SEARCHCRITERIA":
                    {
                        SearchCriteriaEventArgs e = messageFactory.createSearchCriteriaEvent(p);
                        lodeClient.searchCriteriaChanged(e);
                        break;
                    }
                case "~TRACK":
                    {
                        TrackEventArgs e = messageFactory.createTrackEvent(p);
                        if (e != null && this.zone == e.zone)
                        {
                            lodeClient.trackChanged(e);
                        }
                        break;
                    }
                case "~ZONES":
                    // Named e2 because this section has no braces of its own, so its variable sits
                    // in the switch block's scope, where another e would clash with those declared
                    // in the nested blocks.
                    ZonesEventArgs e2 = messageFactory.createZones(p);
                    lodeClient.zonesChanged(e2);
                    break;
            }
        }

        public void queryZones()
        {
            sendMessage("?ZONES");
        }

        public void queryPlayers()
        {
            sendMessage("?PLAYERS");
        }

        public void querySearchCriteria()
        {
            sendMessage("?SEARCHCRITERIA");
        }

        public void queryVolume()
        {
            sendMessage("?VOLUME,"+zone);
        }

        public void queryMute()
        {
            sendMessage("?MUTE,"+zone);
        }

        public void queryTrackProgress()
        {
            sendMessage("?TRACKPROGRESS," + this.zone);
        }

        /// <summary>
        /// With zone "Kitchen", index 0 and count 20 this sends "?QUEUE,Kitchen,0,20".
        /// </summary>
        public void queryQueue(ushort index, ushort count)
        {
            sendMessage("?QUEUE," +
                this.zone + "," +
                index + "," +
                count);
        }

        public void queryTrack()
        {
            sendMessage("?TRACK," + zone);
        }

        public void queryNextTrack()
        {
            sendMessage("?NEXTTRACK," + zone);
        }

        public void queryCurrentQueueItem()
        {
            sendMessage("?CURRENTQUEUEITEM," + zone);
        }

        public void queryTransport()
        {
            sendMessage("?TRANSPORT,"+zone);
        }

        public void queryPlayMode()
        {
            sendMessage("?PLAYMODE,"+zone);
        }

        public void search(String text, String id, String criteria, ushort index, ushort count)
        {
            // The text goes inside doubled quotes while id and criteria go bare: search("abc",
            // "id1", "artist", 0, 10) with zone "Kitchen" sends
            // "#SEARCH,Kitchen,id1,artist,""abc"",0,10".
            sendMessage("#SEARCH," +
                this.zone + "," +  
                id + "," +
                criteria + ",\"\"" +
                text + "\"\"," +
                index + "," +
                count);
        }

        public void nextTrack()
        {
            sendMessage("#NEXT,"+this.zone);
        }

        public void previousTrack()
        {
            sendMessage("#PREVIOUS,"+this.zone);
        }

        public void play()
        {
            sendMessage("#PLAY,"+this.zone);
        }

        public void pause()
        {
            sendMessage("#PAUSE,"+this.zone);
        }

        public void mute(ushort state)
        {
            // state is sent as its number, so mute(1) with zone "Kitchen" sends "#MUTE,Kitchen,1".
            sendMessage("#MUTE,"+this.zone+","+state);
        }

        public void setVolume(ushort volume)
        {
            sendMessage("#VOLUME,"+this.zone+","+volume);
        }

        public void updatePlayMode(String playMode)
        {
            sendMessage("#PLAYMODE,"+this.zone+","+playMode);
        }

        public void browseHome(ushort index, ushort count)
        {
            doBrowse("sire:///", index, count);
        }

        public void doBrowse(String id, Int32 index, Int32 count)
        {
            // The id is wrapped in doubled quotes: doBrowse("x", 0, 20) with zone "Kitchen" sends
            // "#BROWSE,Kitchen,""x"",0,20".
            sendMessage("#BROWSE,"+this.zone+",\"\""+id+"\"\","+index+","+count);
        }

        public void playNow(String id)
        {
            // Unlike doBrowse, the id is inserted as given, without quotes; the same holds for the
            // other queue and favourite commands below.
            sendMessage("#PLAYNOW,"+this.zone+","+id);
        }

        public void playNext(String id)
        {
            sendMessage("#PLAYNEXT,"+this.zone+","+id);
        }

        public void addToQueue(String id)
        {
            sendMessage("#ADDTOQUEUE,"+this.zone+","+id);
        }

        public void replaceQueue(String id)
        {
            sendMessage("#REPLACEQUEUE,"+this.zone+","+id);
        }

        public void clearQueue()
        {
            sendMessage("#CLEARQUEUE,"+this.zone);
        }

        public void playQueueItem(ushort item)
        {
            sendMessage("#PLAYQUEUE,"+this.zone+","+item);
        }

        public void deleteQueueItem(ushort item)
        {
            sendMessage("#REMOVEFROMQUEUE,"+this.zone+","+item);
        }

        public void moveQueueItem(ushort item, ushort pos)
        {
            // Sends the item first and the target position second, both as numbers.
            sendMessage("#REORDERTRACKINQUEUE,"+this.zone+","+item+","+pos);
        }

        public void addToFavourites(String item)
        {
            sendMessage("#ADDTOFAV,"+this.zone+","+item);
        }

        public void deleteFavourite(String item)
        {
            sendMessage("#DELETEFAV,"+this.zone+","+item);
        }

        public void deletePlaylist(String item)
        {
            sendMessage("#DELETEPLAYLIST,"+this.zone+","+item);
        }

        public void renamePlaylist(string id, string name)
        {
            // Only the name gets doubled quotes; the id is sent bare.
            sendMessage("#RENAMEPLAYLIST," + this.zone + "," + id + ",\"\"" + name + "\"\"");
        }

        public void saveQueue(string name)
        {
            sendMessage("#SAVEQUEUE," + this.zone + "," + name);
        }

        public void addZone(String zone)
        {
            // Sends this API's zone first and the zone to add second.
            sendMessage("#ADDMEMBER," + this.zone + "," + zone);
        }

        public void removeZone(string zone)
        {

            // Uses only the argument; this.zone is not sent.
            sendMessage("#REMOVEMEMBER," + zone);
        }

        public void groupAll(string zone)
        {
            // Like removeZone, sends only the argument zone.
            sendMessage("#PARTYMODE," + zone);
        }

        public void seek(string relative, String numerator)
        {
            // Both values are inserted as text exactly as given.
            sendMessage("#SEEK," + this.zone + "," + relative + "," + numerator);
        }

        public void sendCommand(string command)
        {
            // Sends the text verbatim with no zone added; the socket still appends CRLF.
            sendMessage(command);
        }

        public void sendMessage(String message)
        {
            // Socket.send appends CRLF, converts each character with Convert.ToByte, which throws
            // for characters above 255, and drops the line unless the client is connected.
            socket.send(message);
        }

        public void connectionCallBack(ConnectionEventArgs cea)
        {
            // Logs the new state to the controller console before forwarding it to the client.
            CrestronConsole.PrintLine("TCP connection state changed: {0}", cea.connected);
            lodeClient.connectionChanged(cea);
        }

        public void connect(string address, string connectionPort)
        {
            // Socket converts connectionPort with Convert.ToUInt16, so non-numeric or out-of-range
            // text throws; a live connection is dropped first and a new TCPClient is built.
            socket.connect(address, connectionPort);
        }

        public void disconnect()
        {
            // Socket catches and logs any failure from the disconnect.
            socket.disconnect();
        }
    }
}
