/*
 * Gives callers one object for controlling a Lode player and hearing back from it. Every command
 * method is void and forwards its arguments unchanged to a private API instance, so any reply can
 * only come back through the events. The constructor hands this client to that API object, and the
 * public firing methods raise each event, with this client as sender, when at least one handler is
 * attached. Handlers run synchronously on whichever thread calls a firing method.
 */
using System;
using LodeMediaPlayerDriver.Message_Parser;

namespace LodeMediaPlayerDriver
{
    public class LodeClient
    {
        /// <summary>
        /// Created with the client and never replaced, so all commands share one API object and
        /// whatever connection and zone state it keeps.
        /// </summary>
        private API api = new API();

        #region Delegates and events

        public delegate void ConnectionChangedHandler(object sender, ConnectionEventArgs e);
        public delegate void CurrentZoneChangedHandler(object sender, CurrentZoneEventArgs e);
        public delegate void TrackChangedHandler(object sender, TrackEventArgs e);
        public delegate void TransportChangedHandler(object sender, TransportEventArgs e);
        public delegate void TrackProgressChangedHandler(object sender, TrackProgressEventArgs e);
        public delegate void VolumeChangedHandler(object sender, VolumeEventArgs e);
        public delegate void MuteChangedHandler(object sender, MuteEventArgs e);
        public delegate void BrowseHandler(object sender, BrowseEventArgs e);
        public delegate void PlayModeChangedHandler(object sender, PlayModeEventArgs e);
        public delegate void NextTrackChangedHandler(object sender, NextTrackEventArgs e);

        public delegate void CurrentQueueItemChangedHandler(object sender, CurrentQueueItemEventArgs e);
        public delegate void QueueHandler(object sender, QueueEventArgs e);
        public delegate void QueueChangedHandler(object sender, QueueChangedEventArgs e);
        public delegate void ZonesChangedHandler(object sender, ZonesEventArgs e);
        public delegate void SearchCriteriaChangedHandler(object sender, SearchCriteriaEventArgs e);
        public delegate void SystemMessageChangedHandler(object sender, SystemMessageEventArgs e);

        /// <summary>
        /// Each event is raised only by its firing method near the end of the class; the command
        /// methods never raise one directly.
        /// </summary>
        public event ConnectionChangedHandler fireConnetionChangedEvent;
        public event TrackChangedHandler fireTrackChangedEvent;
        public event TransportChangedHandler fireTransportChangedEvent;
        public event TrackProgressChangedHandler fireTrackProgressChangedEvent;
        public event VolumeChangedHandler fireVolumeChangedEvent;
        public event MuteChangedHandler fireMuteChangedEvent;
        public event BrowseHandler fireBrowseEvent;
        public event PlayModeChangedHandler firePlayModeChangedEvent;
        public event CurrentQueueItemChangedHandler fireCurrentQueueItemChangedEvent;
        /// <summary>
        /// fireQueueEvent and fireQueueChangedNotificationEvent are separate: queueChanged raises
        /// the first with QueueEventArgs, and queueChangedNotification raises the second with only
        /// a zone.
        /// </summary>
        public event QueueHandler fireQueueEvent;
        public event QueueChangedHandler fireQueueChangedNotificationEvent;
        public event ZonesChangedHandler fireZonesChangedEvent;
        public event CurrentZoneChangedHandler fireCurrentZoneChangedEvent;
        public event SearchCriteriaChangedHandler fireSearchCriteriaChangedEvent;
        public event SystemMessageChangedHandler fireSystemMessageChangedEvent;
        public event NextTrackChangedHandler fireNextTrackChangedEvent;

        #endregion


        /// <summary>
        /// Registers this client with the API before any command can be sent, so the API object
        /// holds a reference back to it from the start.
        /// </summary>
        public LodeClient()
        {
            api.setLodeClient(this);
        }

        /// <summary>
        /// A null zone is ignored entirely; otherwise the zone goes to the API first, and
        /// current-zone handlers are then told synchronously, before this method returns.
        /// </summary>
        public void setZoneName(string zone)
        {
            if (zone != null)
            {
                api.setZone(zone);
                this.currentZoneChanged(new CurrentZoneEventArgs(zone));
            }
        }

        #region Public interface

        /// <summary>
        /// Host and port are both strings and are passed on unparsed, with no validation of either
        /// here.
        /// </summary>
        public void connect(string host, string port)
        {
            api.connect(host, port);
        }

        public void disconnect()
        {
            api.disconnect();
        }

        public void initialise()
        {
            api.doInitialisationQueries();
        }

        /// <summary>
        /// The index and count select a window of the children of id; they are forwarded as given,
        /// with no range check here.
        /// </summary>
        public void browse(string id, ushort index, ushort count)
        {
            api.doBrowse(id, index, count);
        }

        public void nextTrack()
        {
            api.nextTrack();
        }

        public void previousTrack()
        {
            api.previousTrack();
        }

        public void play()
        {
            api.play();
        }

        public void pause()
        {
            api.pause();
        }

        /// <summary>
        /// The ushort state is forwarded as is; this class applies no mapping or range check to it.
        /// </summary>
        public void mute(ushort state)
        {
            api.mute(state);
        }

        /// <summary>
        /// The volume value is forwarded unclamped.
        /// </summary>
        public void setVolume(ushort volume)
        {
            api.setVolume(volume);
        }

        public void updatePlayMode(string playMode)
        {
            api.updatePlayMode(playMode);
        }

        public void playNow(string id)
        {
            api.playNow(id);
        }

        public void playNext(string id)
        {
            api.playNext(id);
        }

        public void addToQueue(string id)
        {
            api.addToQueue(id);
        }

        public void replaceQueue(string id)
        {
            api.replaceQueue(id);
        }

        public void clearQueue()
        {
            api.clearQueue();
        }

        /// <summary>
        /// Queue positions are ushort indexes; MenuStatusMsgFactory passes the selected row, cast
        /// from int, to this method and to deleteQueueItem and moveQueueItem.
        /// </summary>
        public void playQueueItem(ushort item)
        {
            api.playQueueItem(item);
        }

        public void deleteQueueItem(ushort item)
        {
            api.deleteQueueItem(item);
        }

        /// <summary>
        /// Moves the entry at item to pos; the menu factory uses item - 1 for up and item + 1 for
        /// down.
        /// </summary>
        public void moveQueueItem(ushort item, ushort pos)
        {
            api.moveQueueItem(item, pos);
        }

        public void addToFavourites(string item)
        {
            api.addToFavourites(item);
        }

        public void deleteFavourite(String item)
        {
            api.deleteFavourite(item);
        }

        /// <summary>
        /// Like browse, selects a window of the queue by start index and count.
        /// </summary>
        public void queryQueue(ushort index, ushort count)
        {
            api.queryQueue(index, count);
        }

        public void deletePlaylist(String item)
        {
            api.deletePlaylist(item);
        }

        /// <summary>
        /// Zone grouping calls take the zone name as a string; of the zone methods, only
        /// setZoneName also raises an event.
        /// </summary>
        public void addZone(string zone)
        {
            api.addZone(zone);
        }

        public void removeZone(string zone)
        {
            api.removeZone(zone);
        }

        public void groupAll(string zone)
        {
            api.groupAll(zone);
        }

        /// <summary>
        /// Query methods return nothing, so a caller waiting for an answer must subscribe to the
        /// events before calling them.
        /// </summary>
        public void queryZones()
        {
            api.queryZones();
        }

        public void queryPlayers()
        {
            api.queryPlayers();
        }

        public void queryVolume()
        {
            api.queryVolume();
        }

        public void queryMute()
        {
            api.queryMute();
        }

        public void queryTrack()
        {
            api.queryTrack();
        }

        public void queryCurrentQueueItem()
        {
            api.queryCurrentQueueItem();
        }

        public void queryTransport()
        {
            api.queryTransport();
        }
        public void queryPlayMode()
        {
            api.queryPlayMode();
        }

        public void querySearchCriteria()
        {
            api.querySearchCriteria();
        }

        public void queryTrackProgress()
        {
            api.queryTrackProgress();
        }

        public void queryNextTrack()
        {
            api.queryNextTrack();
        }

        /// <summary>
        /// The search text, target id and criterion are forwarded as strings, together with the
        /// index and count window.
        /// </summary>
        public void search(string text, string id, string criteria, ushort index, ushort count)
        {
            api.search(text, id, criteria, index, count);
        }

        /// <summary>
        /// Passes a raw command string to the API, outside the typed methods above.
        /// </summary>
        public void sendCommand(string command)
        {
            api.sendCommand(command);
        }

        public void saveQueue(string name)
        {
            api.saveQueue(name);
        }

        public void renamePlaylist(string id, string name)
        {
            api.renamePlaylist(id, name);
        }
        /// <summary>
        /// Both seek arguments are strings and reach the API untouched; no parsing happens here.
        /// </summary>
        public void seek(string relative, string numerator)
        {
            api.seek(relative, numerator);
        }

        #endregion

        #region Event Firing Methods

        /// <summary>
        /// Every firing method has this shape: with no handlers attached the event field is null
        /// and nothing happens; otherwise each handler is invoked in turn, with this client as
        /// sender.
        /// </summary>
        public void zonesChanged(ZonesEventArgs ea)
        {
            if (fireZonesChangedEvent != null)
            {
                fireZonesChangedEvent(this, ea);
            }
        }

        /// <summary>
        /// Also called by setZoneName, right after a non-null zone is handed to the API.
        /// </summary>
        public void currentZoneChanged(CurrentZoneEventArgs ea)
        {
            if (fireCurrentZoneChangedEvent != null)
            {
                fireCurrentZoneChangedEvent(this, ea);
            }
        }

        public void connectionChanged(ConnectionEventArgs ea)
        {
            if (fireConnetionChangedEvent != null)
            {
                fireConnetionChangedEvent(this, ea);
            }
        }

        public void searchCriteriaChanged(SearchCriteriaEventArgs ea)
        {
            if (fireSearchCriteriaChangedEvent != null)
            {
                fireSearchCriteriaChangedEvent(this, ea);
            }
        }

        public void browseChanged(BrowseEventArgs ea)
        {
            if (fireBrowseEvent != null)
            {
                fireBrowseEvent(this, ea);
            }
        }

        public void systemMessageChanged(SystemMessageEventArgs ea)
        {
            if (fireSystemMessageChangedEvent != null)
            {
                fireSystemMessageChangedEvent(this, ea);
            }
        }

        public void nextTrackChanged(NextTrackEventArgs ea)
        {
            if (fireNextTrackChangedEvent != null)
            {
                fireNextTrackChangedEvent(this, ea);
            }
        }

        public void trackProgressChanged(TrackProgressEventArgs ea)
        {
            if (fireTrackProgressChangedEvent != null)
            {
                fireTrackProgressChangedEvent(this, ea);
            }
        }

        public void volumeChanged(VolumeEventArgs ea)
        {
            if (fireVolumeChangedEvent != null)
            {
                fireVolumeChangedEvent(this, ea);
            }
        }

        public void playModeChanged(PlayModeEventArgs ea)
        {
            if (firePlayModeChangedEvent != null)
            {
                firePlayModeChangedEvent(this, ea);
            }
        }

        public void muteChanged(MuteEventArgs ea)
        {
            if (fireMuteChangedEvent != null)
            {
                fireMuteChangedEvent(this, ea);
            }
        }

        public void trackChanged(TrackEventArgs ea)
        {
            if (fireTrackChangedEvent != null)
            {
                fireTrackChangedEvent(this, ea);
            }
        }

        public void currentQueueItemChanged(CurrentQueueItemEventArgs ea)
        {
            if (fireCurrentQueueItemChangedEvent != null)
            {
                fireCurrentQueueItemChangedEvent(this, ea);
            }
        }

        public void transportChanged(TransportEventArgs ea)
        {
            if (fireTransportChangedEvent != null)
            {
                fireTransportChangedEvent(this, ea);
            }
        }

        public void queueChanged(QueueEventArgs ea)
        {
            if (fireQueueEvent != null)
            {
                fireQueueEvent(this, ea);
            }
        }

        public void queueChangedNotification(QueueChangedEventArgs ea)
        {
            if (fireQueueChangedNotificationEvent != null)
            {
                fireQueueChangedNotificationEvent(this, ea);
            }
        }

        #endregion

    }
}
