/*
 * Bridges a Lode music server to a CRPC media-player object: commands from control clients arrive
 * as CrpcMember calls and are forwarded through lodeClient, and server notifications come back as
 * lodeClient events whose handlers set properties here. Each notifying property setter records its
 * new value in a shared pending-change dictionary under _mediaPlayerDictionarySync, and
 * TriggerStateChangedEvent publishes that dictionary through StateChanged and then empties it.
 * Initialize must run first, because it sets up the CRPC connection, registers this object and the
 * shared browse menu, subscribes every lodeClient handler and only then connects. Browse replies
 * are routed to the DeviceMediaMenu that asked for them through browseRequests, and queue replies
 * are pushed to every menu made by GetMenu that is showing the queue.
 */
namespace LodeMediaPlayerDriver
{
    using System;
    using System.Collections.Generic;
    using Crestron.SimplSharp;
    using Crestron.CRPC;
	using Crestron.CRPC.Common;
	using CRPCConnectionHelper;
    using Crestron.AppHelperClassesv2_0;

    [CrpcObject("E4836A12-1144-49e6-BE45-0F3CE8BA4911")]
    public class LodeMediaPlayer : IMediaPlayer
    {
        /// <summary>
        /// Static, so it is shared by every instance; it guards only _nameGenerator, so two players
        /// built at once never get the same name.
        /// </summary>
        private static readonly XLockObject _sync = new XLockObject();
        /// <summary>
        /// Incremented once per constructed player; with the "00" format the first names are
        /// "MediaPlayer-00", "MediaPlayer-01", and a hundredth player gets "MediaPlayer-100".
        /// </summary>
        private static int _nameGenerator = 0;

        public StringCollection StatusMsgButton;
        /// <summary>
        /// Used as the CRPC object name in Initialize and as the parent name when GetMenu registers
        /// child menus.
        /// </summary>
        public string Name;

        public int CurrentNowPlayingMenu;
        public int CurrentNowPlayingItem;

        private string _serverPort;
        private string _serverIp;
        private StringCollection _textLine;

		/// <summary>
		/// Guards _mediaplayerDictionary, which every notifying setter writes and
		/// TriggerStateChangedEvent reads and clears.
		/// </summary>
		private readonly XLockObject _mediaPlayerDictionarySync = new XLockObject();
		private CRPCConnection Connection = new CRPCConnection();
		/// <summary>
		/// Pending changes keyed by property name; a key already present is replaced, so only the
		/// newest value of each property is sent at the next publish.
		/// </summary>
		private Dictionary<string, object> _mediaplayerDictionary = new Dictionary<string, object>();
		/// <summary>
		/// Menus created by GetMenu; queueEvent walks this list to refresh each menu that is
		/// showing the queue.
		/// </summary>
		private List<DeviceMediaMenu> mediaMenuList = new List<DeviceMediaMenu>();

		/// <summary>
		/// Maps a client uuid to the instance name of the menu made for it, so repeated GetMenu
		/// calls from one client reuse one menu.
		/// </summary>
		public Dictionary<string, string> ClientMenu = new Dictionary<string, string>();
		/// <summary>
		/// Pending browse requests keyed by the browsed id; browseEvent hands a reply to the menu
		/// stored here and removes the entry.
		/// </summary>
		public Dictionary<string, DeviceMediaMenu> browseRequests = new Dictionary<string, DeviceMediaMenu>();

		public string rootMenu = String.Empty;
		public string rootMenuId = "sire:///";
		
		public LodeClient lodeClient = new LodeClient();
		private DeviceMediaMenu browseMenu = new DeviceMediaMenu();
		/// <summary>
		/// Holds the latest queue reply as TextLinesClass items; lodeTrackChanged and
		/// currentQueueItemChanged read it for track matching and counts.
		/// </summary>
		private MenuClass queue = new MenuClass();

		/// <summary>
		/// Last browse reply for rootMenuId, cached whether or not a menu requested it; GetMenu
		/// seeds new menus with it and passes null if no root reply has arrived yet.
		/// </summary>
		public BrowseEventArgs rooteBrowseEvent;

        public LodeMediaPlayer()
        {
            using (XLock l = new XLock(_sync))
            {
                this.Name = string.Format("MediaPlayer-{0:00}", _nameGenerator++);
            }

            // Both sizes must match the number of entries filled in below, or the index
            // assignments throw IndexOutOfRangeException.
            int actionsSupportedSize = 10;
            int propertiesSupportedsize = 18;

            ActionsSupported = new string[actionsSupportedSize];
            ActionsAvailable = new string[actionsSupportedSize];
            PropertiesSupported = new string[propertiesSupportedsize];

            _textLine = new StringCollection(5);
            StatusMsgButton = new StringCollection(5);
            
            StatusMsg = new MediaPlayerStatusMsg();
            StatusMsg.textForItems = new string[5];

            this.Busy = new MediaPlayerBusy();
            TextLines = new string[5];

            ActionsSupported[0] = "Play";
            ActionsSupported[1] = "Pause";
            ActionsSupported[2] = "NextTrack";
            ActionsSupported[3] = "PreviousTrack";
            ActionsSupported[4] = "Shuffle";
            ActionsSupported[5] = "Repeat";
            ActionsSupported[6] = "StatusMsgResponse";
            ActionsSupported[7] = "GetMenu";
            ActionsSupported[8] = "Ffwd";
            ActionsSupported[9] = "Rewind";

            // Starts identical to ActionsSupported, so every supported action is also reported as
            // available.
            ActionsAvailable[0] = "Play";
            ActionsAvailable[1] = "Pause";
            ActionsAvailable[2] = "NextTrack";
            ActionsAvailable[3] = "PreviousTrack";
            ActionsAvailable[4] = "Shuffle";
            ActionsAvailable[5] = "Repeat";
            ActionsAvailable[6] = "StatusMsgResponse";
            ActionsAvailable[7] = "GetMenu";
            ActionsAvailable[8] = "Ffwd";
            ActionsAvailable[9] = "Rewind";

            // No client can be subscribed to StateChanged during construction, so this and
            // updatePropertiesSupported only leave their entries queued in the dictionary; they go
            // out with the first publish after a subscriber attaches.
            updateActionsAvailable();

            PropertiesSupported[0] = "Version";
            PropertiesSupported[1] = "ActionsSupported";
            PropertiesSupported[2] = "ActionsAvailable";
            PropertiesSupported[3] = "PropertiesSupported";
            PropertiesSupported[4] = "ProviderName";
            PropertiesSupported[5] = "PlayerState";
            PropertiesSupported[6] = "Busy";
            PropertiesSupported[7] = "AlbumArtUrl";
            PropertiesSupported[8] = "ElapsedSec";
            PropertiesSupported[9] = "TrackSec";
            PropertiesSupported[10] = "RewindSpeed";
            PropertiesSupported[11] = "FfwdSpeed";
            PropertiesSupported[12] = "NextTitle";
            PropertiesSupported[13] = "TextLines";
            PropertiesSupported[14] = "StatusMsg";
            PropertiesSupported[15] = "PlayerName";
            PropertiesSupported[16] = "TrackNum";
            PropertiesSupported[17] = "TrackCnt";

            updatePropertiesSupported();
        }

		public DelegateFnString MessageOut { get; set; }

		/// <summary>
		/// connectionType 1 selects the callback-only Initialize overload and 0 the overload with
		/// port and adapter ID; any other value skips both calls. The zone name is stored first so
		/// the connect handler can use it.
		/// </summary>
		public void Initialize(ushort port, ushort adapterID, int connectionType, string serverip, string serverport, string zoneName)
		{
            CrestronConsole.PrintLine("In Media Player Driver initialize");
            CrestronConsole.PrintLine("Object ID for LodeMediaPlayer {0}", this.Name);
			// Outgoing CRPC traffic goes to myTransport_Sendback, which forwards it through
			// MessageOut.
			Crestron.CRPC.simplsharpstringcallback tempCallback = new Crestron.CRPC.simplsharpstringcallback(myTransport_Sendback);

			if (connectionType == 1) {
                Connection.Initialize(tempCallback, false);
            } else if (connectionType == 0) {
                Connection.Initialize(tempCallback, port, adapterID, false, false);
            }

			Connection.AddObject<LodeMediaPlayer>(this, this.Name, true);
			// The shared browse menu is registered alongside the player so clients can address it
			// by its own name.
			Connection.AddObject<DeviceMediaMenu>(browseMenu, browseMenu.Name, true);
			
			// All handlers are attached before connectToServer runs, so notifications produced by
			// the connection have a receiver.
			lodeClient.fireConnetionChangedEvent += new LodeClient.ConnectionChangedHandler(lodeConnectionChanged);
			lodeClient.fireTrackChangedEvent += new LodeClient.TrackChangedHandler(lodeTrackChanged);
            lodeClient.fireNextTrackChangedEvent += new LodeClient.NextTrackChangedHandler(nextTrackChanged);
            lodeClient.fireTrackProgressChangedEvent += new LodeClient.TrackProgressChangedHandler(trackProgressChanged);
            lodeClient.fireTransportChangedEvent += new LodeClient.TransportChangedHandler(transportChanged);
            lodeClient.fireCurrentZoneChangedEvent += new LodeClient.CurrentZoneChangedHandler(currentZoneChanged);
            lodeClient.fireBrowseEvent += new LodeClient.BrowseHandler(browseEvent);
            lodeClient.fireQueueEvent += new LodeClient.QueueHandler(queueEvent);
            lodeClient.fireCurrentQueueItemChangedEvent += new LodeClient.CurrentQueueItemChangedHandler(currentQueueItemChanged);
            lodeClient.fireQueueChangedNotificationEvent += new LodeClient.QueueChangedHandler(queueChanged);
            lodeClient.firePlayModeChangedEvent += new LodeClient.PlayModeChangedHandler(playModeChanged);
            lodeClient.fireSearchCriteriaChangedEvent += new LodeClient.SearchCriteriaChangedHandler(handleSearchCriteria);

            _playerName = zoneName;
			_serverIp = serverip;
			_serverPort = serverport;
            // Assigned through the property so a ProgressBar=false entry is queued for the first
            // publish.
            this.ProgressBar = false;
			connectToServer();
		}

		/// <summary>
		/// Disconnects before connecting, so a repeat call is a reconnect to the stored address and
		/// port.
		/// </summary>
		public void connectToServer()
		{
			lodeClient.disconnect();
			lodeClient.connect(_serverIp, _serverPort);
		}
		
		/// <summary>
		/// Any queue-change notification triggers a full re-read of the first 1000 entries from
		/// offset 0; queueEvent then rebuilds the cached queue.
		/// </summary>
		private void queueChanged(object sender, QueueChangedEventArgs e)
		{
			lodeClient.queryQueue(0, 1000);
		}

        private SearchCriteriaItem[] searchCriteriaItems;
        private void handleSearchCriteria(object sender, SearchCriteriaEventArgs e)
        {
            searchCriteriaItems = e.items;
        }

        public string getLodeServerIP()
        {
            return this._serverIp;
        }

        public SearchCriteriaItem[] getSearchCriteriaItems()
        {
            return this.searchCriteriaItems;
        }

        /// <summary>
        /// TrackNum takes the server's current-item value as given, while TrackCnt comes from the
        /// cached queue, so the count reflects the last queueEvent.
        /// </summary>
        private void currentQueueItemChanged(object sender, CurrentQueueItemEventArgs e)
        {
            CurrentNowPlayingItem = e.currentItem;
            TrackNum = e.currentItem;
            TrackCnt = queue.menuItems.Count;
        }

        /// <summary>
        /// On connected == 1 the player is marked ready and Busy is cleared. If a zone name is set,
        /// the zone is chosen and queried, and the resulting current-zone notification leads to
        /// currentZoneChanged and refreshZone.
        /// </summary>
        private void lodeConnectionChanged(object sender, ConnectionEventArgs e)
        {
            CrestronConsole.PrintLine("Connected to lode server...");
            if (e.connected == 1)
            {
                MediaReady = true;
                TriggerBusyEvent(0, 1);

                if (_playerName != "")
                {
                    lodeClient.setZoneName(_playerName);
                    lodeClient.queryZones();
                    lodeClient.queryPlayers();
                }
            }
        }

        /// <summary>
        /// Runs after the zone is confirmed; publishes the zone as PlayerName and then reloads all
        /// zone state.
        /// </summary>
        private void currentZoneChanged(object sender, CurrentZoneEventArgs e)
        {
            PlayerName = e.zone;
            refreshZone();

            CrestronConsole.PrintLine("Finished with initialisation queries...");
        }
		
        /// <summary>
        /// Requests every piece of zone state once: root browse, queue, search criteria, volume,
        /// mute, track, current queue item, transport, play mode, progress and next track. The root
        /// browse is not registered, so its reply is only cached in rooteBrowseEvent.
        /// </summary>
        public void refreshZone()
        {
			lodeClient.browse(rootMenuId, 0, 200);
            lodeClient.queryQueue(0, 1000);
            lodeClient.querySearchCriteria();
            lodeClient.queryVolume();
            lodeClient.queryMute();
            lodeClient.queryTrack();
            lodeClient.queryCurrentQueueItem();
            lodeClient.queryTransport();
            lodeClient.queryPlayMode();
            lodeClient.queryTrackProgress();
            lodeClient.queryNextTrack();
        }
		
		/// <summary>
		/// Registers the given menu before sending the request so the root reply is delivered to it
		/// as well as cached.
		/// </summary>
		public void browseHome(DeviceMediaMenu menu)
		{
			registerBrowseRequest(rootMenuId, menu);
			lodeClient.browse(rootMenuId, 0, 200);
		}

        public void setZoneName(string zoneName)
        {
            lodeClient.setZoneName(zoneName);
        }

        public void sendCommand(string command)
        {
            lodeClient.sendCommand(command);
        }

        public void setVolume(ushort vol)
        {
            lodeClient.setVolume(vol);
        }

        /// <summary>
        /// An empty title clears NextTitle; otherwise it gets a "Next: " prefix, so "Song B"
        /// becomes "Next: Song B".
        /// </summary>
        private void nextTrackChanged(object sender, NextTrackEventArgs e)
        {
            if (e.trackTitle != "")
                NextTitle = "Next: " + e.trackTitle;
            else
                NextTitle = "";
        }

        /// <summary>
        /// Maps the server play-mode string to two properties, with repeat as 2 or 0 and shuffle as
        /// 1 or 0: REPEAT_ALL gives 2/0, NORMAL 0/0, SHUFFLE 2/1 and SHUFFLE_NOREPEAT 0/1. Any
        /// other string is still stored but leaves both properties unchanged.
        /// </summary>
        private void playModeChanged(object sender, PlayModeEventArgs e)
        {
            internalPlayModeState = e.state;
            if (internalPlayModeState == "REPEAT_ALL")
            {
                this.RepeatState = 2;
                this.ShuffleState = 0;
            }
            else if (internalPlayModeState == "NORMAL")
            {
                this.RepeatState = 0;
                this.ShuffleState = 0;
            }
            else if (internalPlayModeState == "SHUFFLE")
            {
                this.RepeatState = 2;
                this.ShuffleState = 1;
            }
            else if (internalPlayModeState == "SHUFFLE_NOREPEAT")
            {
                this.RepeatState = 0;
                this.ShuffleState = 1;
            }
        }

        private string nextTitle;
        private string internalPlayModeState;
        
        private void lodeTrackChanged(object sender, TrackEventArgs e)
        {
            string[] trackData = { e.title, e.album, e.artist, "", "" };
            SetTextLines(trackData);

            ProviderName = e.source;
            AlbumArtUrl = e.albumArt;

            // The order matters because of the ElapsedSec clamp. For duration 240, TrackSec=0 is
            // published, then ElapsedSec=0 meets 0 >= 0 and is clamped silently, then TrackSec=240
            // is published, and the second ElapsedSec=0 is below 240 and is published. With
            // duration 0 the elapsed value is never published.
            TrackSec = 0;
            ElapsedSec = 0;

            if (e.duration == 0)
            {
                this.ProgressBar = false;
            }
            else
            {
                this.ProgressBar = true;
            }
            TrackSec = e.duration;
			ElapsedSec = 0;

            // The track counts as in the queue when its id equals some queue item's res; a track
            // outside the queue resets TrackNum and TrackCnt to 0.
            bool foundTrack = false;
            if (queue.menuItems != null)
            {
                for (int i = 0; i < queue.menuItems.Count; i++)
                {
                    if (e.id == queue.menuItems[i].res)
                    {
                        foundTrack = true;
                    }
                }
            }

            if (!foundTrack)
            {
                TrackNum = 0;
                TrackCnt = 0;
            }
        }

        private bool _progressBar;

        /// <summary>
        /// TrackSec is assigned only when it differs, so unchanged durations add no StateChanged.
        /// It is set before ElapsedSec so the clamp compares against the new duration.
        /// </summary>
        private void trackProgressChanged(object sender, TrackProgressEventArgs e)
        {
            if (TrackSec != e.trackDurationS)
            {
                TrackSec = e.trackDurationS;
            }

            ElapsedSec = e.trackOffsetS;
        }
		
		public void mute(ushort state)
		{
			lodeClient.mute(state);
		}
		
		/// <summary>
		/// Only the first menu registered for an id is kept while that id is pending; a later menu
		/// asking for the same id is not recorded and gets no reply.
		/// </summary>
		public void registerBrowseRequest(string id, DeviceMediaMenu menu)
		{
			DeviceMediaMenu existingMenu;
			
			bool alreadyRequested = browseRequests.TryGetValue(id, out existingMenu);
			
			if(!alreadyRequested)
			{
				browseRequests.Add(id,menu);
			}
		}
		
		/// <summary>
		/// Sets Busy with a 5-second timeout; browseEvent clears it when a registered reply
		/// arrives.
		/// </summary>
		public void browse(DeviceMediaMenu menu,string id, ushort index, ushort count)
		{
			registerBrowseRequest(id,menu);
			lodeClient.browse(id, index, count);
		
			TriggerBusyEvent(1,5);
		}

        /// <summary>
        /// playing takes precedence, so a report with both flags set reads as "playing"; with
        /// neither set the state is "stopped".
        /// </summary>
        private void transportChanged(object sender, TransportEventArgs e)
        {
            if (e.playing == 1)
            {
                this.PlayerState = "playing";
            }
            else if (e.paused == 1)
            {
                this.PlayerState = "paused";
            }
            else
            {
                this.PlayerState = "stopped";
            }
        }
		
		/// <summary>
		/// A reply for rootMenuId is always cached. Any reply is passed to its registered menu, and
		/// replies with no registered menu are dropped after logging.
		/// </summary>
		private void browseEvent(object sender, BrowseEventArgs e)
		{
			if(e.parentId == rootMenuId)
			{
                CrestronConsole.PrintLine("Have root browse to build root menu.");
				rooteBrowseEvent = e;
			}

			CrestronConsole.PrintLine("Received browse for: {0}", e.parentId);
			
			DeviceMediaMenu requestingMenu;
			bool requested = browseRequests.TryGetValue(e.parentId, out requestingMenu);
			if(requested)
			{
				// The entry is removed before processing, so the menu can register a new request
				// for the same id while handling this reply.
				browseRequests.Remove(e.parentId);
				CrestronConsole.PrintLine("Found the requesting menu, will process");
				requestingMenu.processBrowse(e);
				TriggerBusyEvent(0,0);
			}
		}
		
		/// <summary>
		/// Rebuilds the cached queue from scratch on every reply, then pushes it to each menu with
		/// isQueueShowing set. For example, 12 items give TrackCnt 12 and leave TrackNum unchanged,
		/// and 0 items zero both.
		/// </summary>
		private void queueEvent(object sender, QueueEventArgs e)
		{
			queue.menuItems = new List<TextLinesClass>();
			
			for(int i=0; i<e.items.Length; i++)
			{
				queue.menuItems.Add(buildQueueMenuItem(e.items[i]));
			}
                
            for( int i=0; i < mediaMenuList.Count; i++ )
            {
                DeviceMediaMenu m = mediaMenuList[i];
                if( m.isQueueShowing )
                    m.lodeQueue(queue);
            }
            
            if (e.items.Length == 0)
            {
                TrackNum = 0;
                TrackCnt = 0;
            }
            else
			    TrackCnt = e.items.Length;
		}
		
		/// <summary>
		/// res carries the server item id, which lodeTrackChanged compares with the playing track's
		/// id.
		/// </summary>
		public TextLinesClass buildQueueMenuItem(QueueItem queueItem)
		{
			TextLinesClass menuItem = new TextLinesClass();
			
			menuItem.L1 = queueItem.name1;
			menuItem.L2 = queueItem.name2;
			menuItem.icon = queueItem.art;
			menuItem.res = queueItem.id;
			menuItem.isQueueItem = true;
			menuItem.menuType = TextLinesClass.PLAYER_QUEUE;
			
			return menuItem;
		}
		
		public MenuClass getQueue()
		{
			return this.queue;
		}
		
		public DeviceMediaMenu getBrowseMenu()
		{
			return this.browseMenu;
		}
		
		public LodeClient getLodeClient()
		{
			return this.lodeClient;
		}
		
		/// <summary>
		/// Outgoing half of the CRPC transport: data is wrapped in a SimplSharpString and sent
		/// through MessageOut, or dropped if no delegate is set.
		/// </summary>
		public void myTransport_Sendback(string stream)
		{
			if( MessageOut != null )
			{
				MessageOut(new SimplSharpString(stream));
			}
		}
		
		/// <summary>
		/// Incoming half of the transport: raw packets go straight to the CRPC connection for
		/// parsing and dispatch.
		/// </summary>
		public void MessageIn(string pkt)
		{
			Connection.OnJoinData(pkt);
		}
		
		/// <summary>
		/// Setting the TextLines auto-property directly queues nothing; this method is the path
		/// that also records and publishes the lines.
		/// </summary>
		public void SetTextLines( string[] lines )
		{
			TextLines = lines;
			using( XLock lck = new XLock(_mediaPlayerDictionarySync) ) {
				if( _mediaplayerDictionary.ContainsKey("TextLines") ) {
					_mediaplayerDictionary.Remove("TextLines");
				}
				_mediaplayerDictionary.Add("TextLines", TextLines );
			}
			TriggerStateChangedEvent();
		}
		
		private void updateActionsAvailable()
		{
			using( XLock lck = new XLock(_mediaPlayerDictionarySync) ) {
				if( _mediaplayerDictionary.ContainsKey("ActionsAvailable") ) {
					_mediaplayerDictionary.Remove("ActionsAvailable");
				}
				_mediaplayerDictionary.Add("ActionsAvailable", ActionsAvailable );
			}
			TriggerStateChangedEvent();
		}
		
		private void updatePropertiesSupported()
		{
			using( XLock lck = new XLock(_mediaPlayerDictionarySync) ) {
				if( _mediaplayerDictionary.ContainsKey("PropertiesSupported") ) {
					_mediaplayerDictionary.Remove("PropertiesSupported");
				}
				_mediaplayerDictionary.Add("PropertiesSupported", PropertiesSupported );
			}
			TriggerStateChangedEvent();
		}

		/// <summary>
		/// Only state 1 turns Busy on; any other value turns it off. The Busy object is updated
		/// even when no client is subscribed.
		/// </summary>
		public void TriggerBusyEvent(int state, int timeoutval)
		{
			bool busyState;
			
			busyState = state == 1 ? true : false;
			Busy.on = busyState;
			Busy.timeoutSec = timeoutval;
			if( BusyChanged != null )
			{
				BusyChanged(this, new MediaPlayerBusyEventArgs(state == 1 ? true : false,timeoutval));
			}
		}
		
		/// <summary>
		/// Publishes only when a subscriber exists and something is pending, then empties the
		/// dictionary after the handlers return; with no subscriber, changes keep building up until
		/// one attaches.
		/// </summary>
		public void TriggerStateChangedEvent()
		{
			using( XLock lck = new XLock(_mediaPlayerDictionarySync) ) {
				if( StateChanged != null && _mediaplayerDictionary.Count > 0  ) {
					StateChanged(this, new MediaPlayerStateChangedEventArgs(_mediaplayerDictionary));
					_mediaplayerDictionary.Clear();
				}
			}
		}

		
		/// <summary>
		/// Only show == 1 marks the message as shown. The button texts are copied from
		/// StatusMsgButton, and initial input and local exit are reset on each call.
		/// </summary>
		public void TriggerStatusMsgEvent(string text, int timeoutSec, string userInputRequired, int show)
		{
			bool shown;
			
			shown = show == 1 ? true : false;
			StatusMsg.text = text;
			StatusMsg.timeoutSec = timeoutSec;
			StatusMsg.userInputRequired = userInputRequired;
			StatusMsg.show = shown;
			StatusMsg.initialUserInput = "";
			StatusMsg.localExit = false;
			StatusMsg.textForItems = new string[StatusMsgButton.ArraySize];
			for(int i=0;i<StatusMsgButton.ArraySize;i++)
			{
				StatusMsg.textForItems[i] = StatusMsgButton[i];
			}
			
			if( StatusMsgChanged != null)
			{
				StatusMsgChanged(this, new MediaPlayerStatusMsgEventArgs(text, timeoutSec, userInputRequired, "", shown, StatusMsgButton.AllElements, false));
			}

		} 		
		
        #region LODE Properties
        /// <summary>
        /// Follows the shared notifying-setter pattern: store the value, replace its pending entry
        /// under the lock, then publish.
        /// </summary>
        [CrpcMember("ProgressBar")]
        public bool ProgressBar
        {
            get { return this._progressBar; }
            set
            {
                this._progressBar = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("ProgressBar"))
                    {
                        _mediaplayerDictionary.Remove("ProgressBar");
                    }
                    _mediaplayerDictionary.Add("ProgressBar", this._progressBar);
                }
                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Acts as a play/pause toggle based on the last reported PlayerState, so while "playing"
        /// it sends pause.
        /// </summary>
        [CrpcMember("Play")]
        public bool Play()
        {
            if (PlayerState == "playing")
            {
                lodeClient.pause();
            }
            else
            {
                lodeClient.play();
            }
            return true;
        }

        [CrpcMember("PlayAll")]
        public bool PlayAll()
        {
            return true;
        }

        [CrpcMember("Pause")]
        public bool Pause()
        {
            lodeClient.pause();
            return false;
        }

        [CrpcMember("Stop")]
        public bool Stop()
        {
            // Sends pause rather than a stop command, so Stop leaves the position where it is.
            lodeClient.pause();
            return false;
        }

        /// <summary>
        /// Seeks relative to the last reported elapsed time and passes the duration as the second
        /// argument; for example 95 s elapsed of 240 gives seek("85", "240").
        /// </summary>
        [CrpcMember("Rewind")]
        public bool Rewind()
        {
            int newTrackPos = _elapsedSec - 10;
            lodeClient.seek(newTrackPos.ToString(), _trackSec.ToString());
            return false;
        }

        [CrpcMember("Ffwd")]
        public bool Ffwd()
        {
            // Same as Rewind but forward: 95 s elapsed gives seek("105", "240").
            int newTrackPos = _elapsedSec + 10;
            lodeClient.seek(newTrackPos.ToString(), _trackSec.ToString());
            return false;
        }

        [CrpcMember("NextTrack")]
        public bool NextTrack()
        {
            lodeClient.nextTrack();
            return false;
        }

        [CrpcMember("PreviousTrack")]
        public bool PreviousTrack()
        {
            lodeClient.previousTrack();
            return false;
        }

        /// <summary>
        /// Reports success without sending anything to the server.
        /// </summary>
        [CrpcMember("NextPreset")]
        public bool NextPreset()
        {
            return true;
        }

        [CrpcMember("PreviousPreset")]
        public bool PreviousPreset()
        {
            return true;
        }

        [CrpcMember("TuneUp")]
        public bool TuneUp()
        {
            return true;
        }

        [CrpcMember("TuneDown")]
        public bool TuneDown()
        {
            return true;
        }

        [CrpcMember("ScanUp")]
        public bool ScanUp()
        {
            return true;
        }

        [CrpcMember("ScanDown")]
        public bool ScanDown()
        {
            return true;
        }

        [CrpcMember("NextCategory")]
        public bool NextCategory()
        {
            return true;
        }

        [CrpcMember("PreviousCategory")]
        public bool PreviousCategory()
        {
            return true;
        }

        [CrpcMember("BandSelect")]
        public bool BandSelect(string band)
        {
            // Sends nothing to the server but flushes any pending state changes to subscribers.
            TriggerStateChangedEvent();
            return true;
        }

        /// <summary>
        /// Toggles only the shuffle part and keeps repeat as it is: NORMAL and SHUFFLE_NOREPEAT
        /// swap, and so do REPEAT_ALL and SHUFFLE. An unknown or null state requests NORMAL. The
        /// local state changes only when the server reports it back through playModeChanged.
        /// </summary>
        [CrpcMember("Shuffle")]
        public bool Shuffle()
        {
            string state = "NORMAL";
            if (internalPlayModeState == "NORMAL")
            {
                state = "SHUFFLE_NOREPEAT";
            }
            else if (internalPlayModeState == "REPEAT_ALL")
            {
                state = "SHUFFLE";
            }
            else if (internalPlayModeState == "SHUFFLE")
            {
                state = "REPEAT_ALL";
            }
            else if (internalPlayModeState == "SHUFFLE_NOREPEAT")
            {
                state = "NORMAL";
            }
            lodeClient.updatePlayMode(state);
            return true;
        }

        /// <summary>
        /// Toggles only the repeat part and keeps shuffle as it is: NORMAL and REPEAT_ALL swap, and
        /// so do SHUFFLE and SHUFFLE_NOREPEAT; an unknown state requests NORMAL.
        /// </summary>
        [CrpcMember("Repeat")]
        public bool Repeat()
        {
            string state = "NORMAL";
            if (internalPlayModeState == "NORMAL")
            {
                state = "REPEAT_ALL";
            }
            else if (internalPlayModeState == "REPEAT_ALL")
            {
                state = "NORMAL";
            }
            else if (internalPlayModeState == "SHUFFLE")
            {
                state = "SHUFFLE_NOREPEAT";
            }
            else if (internalPlayModeState == "SHUFFLE_NOREPEAT")
            {
                state = "SHUFFLE";
            }
            lodeClient.updatePlayMode(state);
            return true;
        }

        [CrpcMember("ThumbsUp")]
        public bool ThumbsUp()
        {
            return true;
        }

        [CrpcMember("ThumbsDown")]
        public bool ThumbsDown()
        {
            return true;
        }

        [CrpcMember("BookmarkArtist")]
        public bool BookmarkArtist()
        {
            return true;
        }

        [CrpcMember("BookmarkTrack")]
        public bool BookmarkTrack()
        {
            return true;
        }

        [CrpcMember("Star")]
        public bool Star(int id)
        {
            return true;
        }

        [CrpcMember("QuickList")]
        public bool QuickList()
        {
            return true;
        }

        [CrpcMember("UserInput")]
        public bool UserInput(string input)
        {
            return true;
        }

        [CrpcMember("StatusMsgResponse")]
        public bool StatusMsgResponse(int id, string userInput, int state, Boolean localExit)
        {
            return true;
        }

        [CrpcMember("DirectTune")]
        public bool DirectTune(string band, string frequency)
        {
            return true;
        }

        /// <summary>
        /// Gives each client uuid its own menu instance and returns its name under "instanceName".
        /// A known uuid gets its existing name back. A new one gets a menu seeded with the cached
        /// root browse, added to mediaMenuList for queue updates and registered as a CRPC child of
        /// this player.
        /// </summary>
        [CrpcMember("GetMenu")]
        public Dictionary<string, string> GetMenu(string uuid)
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();

            DeviceMediaMenu newMenu;

            // The try only covers the log line, so a failure while formatting it is logged instead
            // of aborting the call.
            try
            {
                ErrorLog.Notice("Getting new menu: {0} and {1}", uuid, ClientMenu.ContainsKey(uuid));
            }
            catch
            {
                ErrorLog.Notice("Error in GetMenu()");
            }

            if (ClientMenu.ContainsKey(uuid))
            {
                ErrorLog.Notice("Found key: {0}", uuid);
                retDict.Add("instanceName", ClientMenu[uuid]);
                ErrorLog.Notice("instanceName: {0}", ClientMenu[uuid]);
            }
            else
            {
                newMenu = new DeviceMediaMenu();

                newMenu.InitializeMenu(this, rooteBrowseEvent);

                retDict.Add("instanceName", newMenu.Name);

                ClientMenu.Add(uuid, newMenu.Name);

                mediaMenuList.Add(newMenu);

                Connection.AddChildObject<DeviceMediaMenu>(newMenu, newMenu.Name, this.Name, true);
            }
           
               
            return retDict;
        }
        #endregion
        #region Interface implementation
        [CrpcMember("Version")]
        public int Version { get; set; }

        [CrpcMember("Instance")]
        public int Instance { get; set; }

        [CrpcMember("Language")]
        public string Language { get; set; }

        [CrpcMember("ActionsSupported")]
        public string[] ActionsSupported { get; set; }

        [CrpcMember("ActionsAvailable")]
        public string[] ActionsAvailable { get; set; }

        [CrpcMember("PropertiesSupported")]
        public string[] PropertiesSupported { get; set; }

        [CrpcMember("RewindSpeed")]
        public int RewindSpeed { get; set; }

        [CrpcMember("FfwdSpeed")]
        public int FfwdSpeed { get; set; }

        string _providerName;
        [CrpcMember("ProviderName")]
        public string ProviderName
        {
            get { return this._providerName; }
            set
            {
                this._providerName = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("ProviderName"))
                    {
                        _mediaplayerDictionary.Remove("ProviderName");
                    }
                    _mediaplayerDictionary.Add("ProviderName", this._providerName);
                }
                TriggerStateChangedEvent();
            }
        }

 		string _playerState;
        [CrpcMember("PlayerState")]
        public string PlayerState
        {
            get { return this._playerState; }
            set
            {
				this._playerState = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("PlayerState"))
                    {
                        _mediaplayerDictionary.Remove("PlayerState");
                    }
                    _mediaplayerDictionary.Add("PlayerState", this._playerState);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("PlayerIcon")]
        public int PlayerIcon { get; set; }

        [CrpcMember("PlayerIconURL")]
        public string PlayerIconURL { get; set; }

        string _playerName;
        [CrpcMember("PlayerName")]
        public string PlayerName
        {
            get { return this._playerName; }
            set
            {
                this._playerName = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("PlayerName"))
                    {
                        _mediaplayerDictionary.Remove("PlayerName");
                    }
                    _mediaplayerDictionary.Add("PlayerName", value);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("StreamState")]
        public string StreamState { get; set; }

        [CrpcMember("MediaType")]
        public string MediaType { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public string Composer { get; set; }

        string _albumarturl;
        [CrpcMember("AlbumArtUrl")]
        public string AlbumArtUrl
        {
            get { return this._albumarturl; }
            set
            {
                this._albumarturl = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("AlbumArtUrl"))
                    {
                        _mediaplayerDictionary.Remove("AlbumArtUrl");
                    }
                    _mediaplayerDictionary.Add("AlbumArtUrl", value);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("StationName")]
        public string StationName { get; set; }

        /// <summary>
        /// Backing value that Rewind and Ffwd read, so seeks start from the last reported position.
        /// </summary>
        private int _elapsedSec;
        [CrpcMember("ElapsedSec")]
        public int ElapsedSec
        {
            get { return this._elapsedSec; }
            set
            {
                // A value at or past TrackSec is clamped to TrackSec and returns early, so nothing
                // is queued or published. For example, with TrackSec 240 a value of 250 stores 240
                // silently, and with TrackSec 0 every value is clamped.
                if (value >= TrackSec)
                {
                    _elapsedSec = TrackSec;
                    return;
                }

                this._elapsedSec = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("ElapsedSec"))
                    {
                        _mediaplayerDictionary.Remove("ElapsedSec");
                    }
                    _mediaplayerDictionary.Add("ElapsedSec", value);
                }
                TriggerStateChangedEvent();
            }
        }

        private int _trackSec;
        [CrpcMember("TrackSec")]
        public int TrackSec
        {
            get { return this._trackSec; }
            set
            {
                this._trackSec = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("TrackSec"))
                    {
                        _mediaplayerDictionary.Remove("TrackSec");
                    }
                    _mediaplayerDictionary.Add("TrackSec", this._trackSec);
                }
                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Set from the server's current queue item, and zeroed when the playing track is not in
        /// the queue or the queue is empty.
        /// </summary>
        private int _trackNum;
        [CrpcMember("TrackNum")]
        public int TrackNum
        {
            get { return this._trackNum; }
            set
            {
                this._trackNum = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("TrackNum"))
                    {
                        _mediaplayerDictionary.Remove("TrackNum");
                    }
                    _mediaplayerDictionary.Add("TrackNum", this._trackNum);
                }
                TriggerStateChangedEvent();
            }
        }

		private int _trackCount;
		[CrpcMember("TrackCnt")]
		public int TrackCnt
		{
            get { return this._trackCount; }
            set
            {
                this._trackCount = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("TrackCnt"))
                    {
                        _mediaplayerDictionary.Remove("TrackCnt");
                    }
                    _mediaplayerDictionary.Add("TrackCnt", this._trackCount);
                }
                TriggerStateChangedEvent();
            }
		}
		
        [CrpcMember("NextTitle")]
        public string NextTitle
        {
            get { return this.nextTitle; }
            set
            {
                this.nextTitle = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("NextTitle"))
                    {
                        _mediaplayerDictionary.Remove("NextTitle");
                    }
                    _mediaplayerDictionary.Add("NextTitle", value);
                }
                TriggerStateChangedEvent();
            }
        }

        private bool _mediaReady;
        [CrpcMember("MediaReady")]
        public bool MediaReady
        {
            get { return this._mediaReady; }
            set
            {
                // Set true on connect; nothing sets it back to false on disconnect.
                this._mediaReady = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("MediaReady"))
                    {
                        _mediaplayerDictionary.Remove("MediaReady");
                    }
                    _mediaplayerDictionary.Add("MediaReady", value);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("MaxPresets")]
        public int MaxPresets { get; set; }

        [CrpcMember("PresetNames")]
        public string[] PresetNames { get; set; }

		private int _shuffleState=0;
        [CrpcMember("ShuffleState")]
        public int ShuffleState
        {
            get { return this._shuffleState; }
            set
            {
                this._shuffleState = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("ShuffleState"))
                    {
                        _mediaplayerDictionary.Remove("ShuffleState");
                    }
                    _mediaplayerDictionary.Add("ShuffleState", this._shuffleState);
                }
                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Holds 2 for repeat-all and 0 for no repeat, as mapped in playModeChanged.
        /// </summary>
        private int _repeatState=0;
        [CrpcMember("RepeatState")]
        public int RepeatState
        {
            get { return this._repeatState; }
            set
            {
                this._repeatState = value;
                using (XLock lck = new XLock(_mediaPlayerDictionarySync))
                {
                    if (_mediaplayerDictionary.ContainsKey("RepeatState"))
                    {
                        _mediaplayerDictionary.Remove("RepeatState");
                    }
                    _mediaplayerDictionary.Add("RepeatState", this._repeatState);
                }
                TriggerStateChangedEvent();
            }
        }

        /// <summary>
        /// Plain auto-property; only changes made through SetTextLines reach subscribers.
        /// </summary>
        [CrpcMember("TextLines")]
        public string[] TextLines { get; set; }

        [CrpcMember("Band")]
        public string[] Band { get; set; }

        [CrpcMember("StatusMsg")]
        public MediaPlayerStatusMsg StatusMsg { get; set; }

        [CrpcMember("Busy")]
        public MediaPlayerBusy Busy { get; set; }

        [CrpcMember("Rating")]
        public MediaPlayerRating Rating { get; set; }

        /// <summary>
        /// Carries the batch of pending property changes collected since the last publish.
        /// </summary>
        [CrpcMember("StateChanged")]
        public event CrpcEventHandler<MediaPlayerStateChangedEventArgs> StateChanged;

        [CrpcMember("StatusMsgChanged")]
        public event CrpcEventHandler<MediaPlayerStatusMsgEventArgs> StatusMsgChanged;

        [CrpcMember("BusyChanged")]
        public event CrpcEventHandler<MediaPlayerBusyEventArgs> BusyChanged;

        [CrpcMember("StateChangedByBrowseContext")]
        public event CrpcEventHandler<MediaPlayerStateChangedByBrowseContextEventArgs> StateChangedByBrowseContext;
        #endregion
    }
}
