/*
 * Presents a browsable music library, its play queue and search results to a Crestron panel
 * through the CRPC IMenu interface. Browse responses from LodeMediaPlayer arrive in processBrowse
 * (search pages go on to processSearch) and become MenuClass pages. Each page is stored in
 * menuData.myMenu under its level number, and that number is pushed onto menuStack, so the top of
 * the stack is the page on screen. Panel calls such as Select, Back and Find move through that
 * stack or request more data from the player. Property setters queue named changes in
 * menuDictionary, and TriggerStateChangedEvent sends them all at once. The panel then pulls rows
 * with GetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.CRPC.Common;                        // For IMenu, etc...
using Crestron.CRPC;        // For CrestronFramework...

namespace LodeMediaPlayerDriver
{
    using System.Runtime.CompilerServices;
    using System.Collections;

    /// <summary>
    /// Two structures share the navigation state: menuData.myMenu maps a level number to its page,
    /// and menuStack holds the level numbers from the root up to the visible page. Level, ItemCnt,
    /// Title and Subtitle mirror the top page for the panel. Any call that reads menuStack.Peek()
    /// (Select, GetData, PressAndHold, StatusMsgResponseMenu) needs at least one page pushed, and
    /// BackToTop needs the root page stored under key 1.
    /// </summary>
    [CrpcObject("1ABE64BE-2BD0-4d81-BCC5-882DC80F79B3")]
    public class DeviceMediaMenu : IMenu
    {
        /// <summary>
        /// Unique per instance; the constructor builds it from the shared static counter.
        /// </summary>
        public readonly string Name;

        #region Member Variables
        /// <summary>
        /// Pending state changes keyed by property name, each holding the latest value. The Title,
        /// Subtitle, ItemCnt, Level, IsMenuAvailable and EditMode setters and
        /// SetListSpecificFunctions write here. TriggerStateChangedEvent sends the entries and then
        /// empties the dictionary.
        /// </summary>
        Dictionary<string, object> menuDictionary = new Dictionary<string, object>();
        readonly XLockObject sync = new XLockObject();
        readonly XLockObject menuDictionarySync = new XLockObject();
        readonly XLockObject listSync = new XLockObject();
        static int _nameGenerator;
        /// <summary>
        /// Level numbers of the pages from the root upward; the top entry selects the page that
        /// GetData, Select and Back work on.
        /// </summary>
        public Stack<int> menuStack = new Stack<int>();

        LodeMediaPlayer MP;
        MediaPlayerClass menuData = new MediaPlayerClass();
        MenuClass currentMenu;
        /// <summary>
        /// The only non-root browse id whose responses processBrowse accepts. Select sets it to the
        /// opened container and Back restores it, so late pages for a page already left are
        /// dropped.
        /// </summary>
        string currentBrowseId;
        string title;
        string subtitle;
        private int itemCount;
        int level;
        /// <summary>
        /// Page size for browse requests; the constructor sets it to 200 through MaxReqItems.
        /// </summary>
        int maxReqItems;
        bool editMode;

        /// <summary>
        /// Set while the queue is the visible list, so QuickList does not push it twice and
        /// lodeQueue only refreshes its rows.
        /// </summary>
        public bool isQueueShowing = false;
        bool isQueueOptionsShowing = false;
        bool isSavePlaylistShowing = false;
        /// <summary>
        /// Public field written only from outside this class.
        /// </summary>
        public int currentSelectedMenuType;

        /// <summary>
        /// Zero-based index of the row last chosen by Select or PressAndHold; StatusMsgResponseMenu
        /// uses it to find the item the prompt was about.
        /// </summary>
        public int currentItem;
        private bool isMenuAvailable;
        /// <summary>
        /// Set by BackToTop so that browse and search pages still in flight are ignored. Select,
        /// Back and Find clear it.
        /// </summary>
        private bool isBrowseInterrupted = false;
        #endregion

        #region Constructors
        public DeviceMediaMenu()
        {
            using (new XLock(sync))
            {
                // The "000" format pads the counter to three digits, so the first instance is
                // "MediaMenu-000" and the eighth is "MediaMenu-007".
                Name = string.Format("MediaMenu-{0:000}", _nameGenerator++);
            }

            // Sets both the page size for every MP.browse call and the stride of the paging loop
            // in processBrowse.
            MaxReqItems = 200;
            FindSupported = new string[0];
            FindAvailable = true;
               
           
            // The menu starts not busy; TriggerBusyEvent updates this object before raising
            // BusyChanged.
            Busy = new MenuBusy();
            Busy.on = false;
            Busy.timeoutSec = 0;
        }
        #endregion

        /// <summary>
        /// MP must be assigned before processBrowse runs, because processBrowse compares against
        /// MP.rootMenuId and may call MP.browse for further pages.
        /// </summary>
        public void InitializeMenu(LodeMediaPlayer player, BrowseEventArgs browse)
        {
            MP = player;
            StatusMsgMenu = null;
            processBrowse(browse);
        }


        /// <summary>
        /// Turns the player's queue into a list page. The first time, it becomes a new level on the
        /// stack, with Advanced and Create offered alongside Find and BackToTop.
        /// SetListSpecificFunctions then flushes the pending Level and ItemCnt changes, along with
        /// the Title set by QuickList. If the queue is already showing, only the row count is
        /// refreshed, or the list is cleared when the queue is empty.
        /// </summary>
        public void lodeQueue(MenuClass m)
        {
            if(!isQueueShowing)
            {
                Level += 1;
                // The page id equals its level key, matching how processBrowse and processSearch
                // number their pages.
                m.MenuID = Level;
                ItemCnt = m.menuItems.Count;
                // A page left by Back or BackToTop can still occupy this level, so it is replaced
                // rather than added twice.
                if (menuData.myMenu.ContainsKey(Level))
                {
                    menuData.myMenu.Remove(Level);
                }
                menuData.myMenu.Add(Level, m);
                menuStack.Push(Level);

                SetListSpecificFunctions(new string[] { "Find", "Advanced", "BackToTop", "Create" });
            }
            else
            {
                if (m.menuItems.Count > 0)
                {
                    ItemCnt = m.menuItems.Count;
                    // Tells the panel to re-read rows 1 through the queue length through GetData.
                    TriggerUpdateEvent(1, m.menuItems.Count);
                    TriggerStateChangedEvent();
                }
                else
                {
                    TriggerClearEvent();
                }
                
            }
        }

        /// <summary>
        /// Collects the results of one Find query into a single "Search Results" page. Each
        /// response carries one search term; the first to arrive creates and pushes the page and
        /// the later ones append to it. Each response adds a header row that links to the full
        /// result set, followed by the returned items.
        /// </summary>
        public void processSearch(BrowseEventArgs browse)
        {
            // Search pages are dropped when they found nothing, when their first item has an empty
            // id or when BackToTop has interrupted browsing. The header below indexes items[0], so
            // a response with a total above zero must carry at least one item.
            if ((browse.total == 0 || browse.items[0].id == "") || isBrowseInterrupted)
            {
                return;
            }

            string[] ids = browse.parentId.Split('/');
            string ident = "search-" + ids[4];

            string searchType = firstLetterToUpper(ids[3]);


            // The page is keyed by the query alone, so responses for each term of the same Find
            // share one page instead of pushing a level apiece.
            if (currentMenu.BrowseId != ident)
            {
                currentMenu = new MenuClass();
                Level += 1;
                currentMenu.MenuID = Level;
                currentMenu.menuItems = new List<TextLinesClass>();
                currentMenu.MenuTitle = "Search Results";
                currentMenu.BrowseId = ident;

                if (menuData.myMenu.ContainsKey(Level))
                {
                    menuData.myMenu.Remove(Level);
                }
                menuData.myMenu.Add(Level, currentMenu);
                menuStack.Push(Level);
                // A new results page replaces the queue as the visible list.
                isQueueShowing = false;
            }

            string type = firstLetterToUpper(browse.items[0].id.Split('/')[2]);

            TextLinesClass menuHdr = new TextLinesClass {  L1 = type + " found " + browse.total + " " + searchType, L2 = "Click here for all results...", icon = "http://" + MP.getLodeServerIP() + ":1080/" + browse.items[0].id.Split('/')[2] + ".png", res = "sire://" + type.ToLower()  + "/dosearch/" + ids[3] + "/" + ids[4] + "/" };
            currentMenu.menuItems.Add(menuHdr);

            for (int i = 0; i < browse.items.Length; i++)
            {
                currentMenu.menuItems.Add(buildBrowseMenuItem(browse.items[i]));
            }
            
            // Unlike processBrowse, the count here is the number of rows held, including one
            // header per response, not a server total.
            ItemCnt = currentMenu.menuItems.Count;
            
            SetListSpecificFunctions(new string[3] { "Find", "QuickList", "BackToTop" });
            // Reassigning Level puts it back into menuDictionary. SetListSpecificFunctions has
            // just flushed that dictionary, so without this the next state event would not carry
            // the level.
            Level = Level;

            TriggerStateChangedEvent();
            TriggerUpdateEvent(1, currentMenu.menuItems.Count);

        }

        /// <summary>
        /// Applies one page of a browse response to the menu stack. Search responses go to
        /// processSearch. Other responses are dropped while interrupted, when they belong to
        /// neither the root nor the browse last opened, or when they are empty placeholders. A root
        /// response or a new browse id starts a fresh page on a new level; a repeat of the top
        /// page's id appends to it. Missing items are then requested in further pages.
        /// </summary>
        public void processBrowse(BrowseEventArgs browse)
        {
            CrestronConsole.PrintLine("In menu update for browse with id: {0}", browse.parentId);
            if (browse.parentId.Contains("searchresults"))
            {
                processSearch(browse);
                return;
            }
            


            else
            {
                if(isBrowseInterrupted)
                {
                    return;
                }

                // Root responses always pass this check, even when the user has navigated
                // elsewhere.
                if (currentBrowseId != browse.parentId && browse.parentId != MP.rootMenuId)
                {
                    return;
                }

                //ignore 0 responses - a subscribe was triggered with a possible change in data on the Lode - wait for subscribe to 
                //fire and update the UI
                if (browse.total > 1 && browse.size() == 0)
                {
                    return;
                } 

                // The root id is checked first, so the initial root response never calls Peek on
                // an empty stack. Otherwise a new page is made only when the top page holds a
                // different browse id.
                if (browse.parentId == MP.rootMenuId || menuData.myMenu[menuStack.Peek()].BrowseId != browse.parentId)
                {
                    
                    
                    
                    
                    
                    // Clears the panel's list so rows from the previous page are not shown under
                    // the new one.
                    TriggerClearEvent();
                    currentMenu = new MenuClass();
                    // Taken before Level changes, so this id is the previous level; the page is
                    // stored under the new Level key below.
                    currentMenu.MenuID = Level;
                    // The full server total, not the rows received so far, so the panel can size
                    // its list before the remaining pages arrive.
                    ItemCnt = browse.total;
                    currentMenu.menuItems = new List<TextLinesClass>();
                    currentMenu.BrowseId = browse.parentId;
                    
                    currentMenu.total = browse.total;

                    if (browse.parentId == MP.rootMenuId)
                    {
                        Title = "Music Library";
                        currentMenu.MenuTitle = "Music Library";
                        // A root response starts the numbering again at 1 and replaces the whole
                        // page dictionary. BackToTop relies on the root page being at key 1.
                        Level = 1;
                        menuData.IDofRootMenu = 1;
                        menuData.myMenu = new Dictionary<int, MenuClass>();
                    }
                    else
                    {
                        Level += 1;
                    }
                    if (menuData.myMenu.ContainsKey(Level))
                    {
                        menuData.myMenu.Remove(Level);
                    }
                    menuData.myMenu.Add(Level, currentMenu);
                    menuStack.Push(Level);

                    // An empty page is still pushed and reported, but no list update or further
                    // browse request follows.
                    if (browse.size() == 0)
                    {
                        // Writes Level into the pending state again before the early return.
                        Level = Level;
                        ItemCnt = browse.total;
                        TriggerStateChangedEvent();
                        return;
                    }


                }
                else
                {
                    //to account for possible cached menu data use the menuman current menu
                    currentMenu = menuData.myMenu[menuStack.Peek()];
                    // The menu on top of the stack may have been cached from an earlier visit. If
                    // the server total has changed, its items are discarded so the new pages are
                    // not appended to stale ones, and it takes the new total.
                    if (currentMenu.total != browse.total)
                    {
                        //we are using cached menu data and no longer have all items need to reinitialize
                        TriggerClearEvent();
                        
                        // Pages arriving after this point then refill the list from the first row.
                        currentMenu.menuItems = new List<TextLinesClass>();
                        currentMenu.total = browse.total;
                        ItemCnt = browse.total;
                    }
                }

                /*
                    For each of the items in the browse response... let's build themed cue menu items.
                */
                for (int i = 0; i < browse.items.Length; i++)
                {
                    // Appends in arrival order; the paging request below asks for the next offset,
                    // so rows stay in server order.
                    currentMenu.menuItems.Add(buildBrowseMenuItem(browse.items[i]));
                }

                SetListSpecificFunctions(new string[3] { "Find", "QuickList", "BackToTop" });	        
                // The IsMenuAvailable setter only queues the change; TriggerStateChangedEvent
                // below sends it.
                this.IsMenuAvailable = true;

                CrestronConsole.PrintLine("Processed browse, sending to panel");
                TriggerStateChangedEvent();
                // Uses ItemCnt, the server total, so the panel can ask for rows that later pages
                // will fill.
                TriggerUpdateEvent(1, ItemCnt);
                // Requests the next page starting at the number of rows held. With a total of 450
                // and a page size of 200, the requests start at 200 and then 400, and the third
                // page of 50 brings the count to 450, ending the loop.
                if (currentMenu.menuItems.Count < browse.total)
                {
                    
                    // The offset and page size are cast to ushort, so both must stay within
                    // 0–65535.
                    MP.browse(this, browse.parentId, (ushort)currentMenu.menuItems.Count, (ushort)maxReqItems);
                }
            }
           
        }

        /// <summary>
        /// Null returns null. A string of two or more characters gets its first character
        /// upper-cased ("album" becomes "Album"). A string of zero or one character is upper-cased
        /// whole, so "" stays "" and "a" becomes "A".
        /// </summary>
        public string firstLetterToUpper(string str)
        {

            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }

        /// <summary>
        /// Copies a browse item's text, art and id into a list row and turns each of its 0/1 flags
        /// into a bool, where only the value 1 counts as true. The playable, queueable,
        /// favouriteable, favourite and playlist flags then pick the row's menuType, which
        /// MenuStatusMsgFactory uses to choose its actions.
        /// </summary>
        public TextLinesClass buildBrowseMenuItem(BrowseItem b)
        {
            TextLinesClass newCueItem = new TextLinesClass();
            newCueItem.L1 = b.name1;
            newCueItem.L2 = b.name2;
            newCueItem.icon = b.art;
            newCueItem.res = b.id;
            newCueItem.isPlayable = b.isPlayable == 1;
            newCueItem.isContainer = b.isContainer == 1;
            newCueItem.isQueueable = b.isQueueable == 1;
            newCueItem.isFavourite = b.isFavourite == 1;
            newCueItem.isFavouriteable = b.isFavouriteable == 1;
            newCueItem.isPlaylist = b.isPlaylist == 1;

            // The branches are tested in order. A playable item with only queueable set is ALBUM,
            // with only favouriteable set is ARTIST, and with only favourite set is DROP. An item
            // with all four set matches none of the first five branches and falls to DROP_FAVS.
            // Any playlist item is PLAYLIST. isContainer plays no part, and an item that is
            // neither playable nor a playlist keeps the default menuType.
            if (newCueItem.isPlayable && !newCueItem.isQueueable  && !newCueItem.isFavouriteable && !newCueItem.isFavourite && !newCueItem.isPlaylist)
            {
                newCueItem.menuType = TextLinesClass.TRACK;
            }
            else if (newCueItem.isPlayable && newCueItem.isQueueable && !newCueItem.isFavouriteable && !newCueItem.isFavourite && !newCueItem.isPlaylist) 
            {
                newCueItem.menuType = TextLinesClass.ALBUM;
            }
            else if (newCueItem.isPlayable && !newCueItem.isQueueable && newCueItem.isFavouriteable && !newCueItem.isFavourite && !newCueItem.isPlaylist) 
            {
                newCueItem.menuType = TextLinesClass.ARTIST;
            }
            else if (newCueItem.isPlayable && !newCueItem.isQueueable && !newCueItem.isFavouriteable && newCueItem.isFavourite && !newCueItem.isPlaylist) 
            {
                newCueItem.menuType = TextLinesClass.DROP;
            }
            else if (newCueItem.isPlayable && newCueItem.isQueueable && newCueItem.isFavouriteable && !newCueItem.isFavourite && !newCueItem.isPlaylist) 
            {
                newCueItem.menuType = TextLinesClass.ALBUM_FAVS;
            }
            else if (newCueItem.isPlayable && newCueItem.isQueueable && newCueItem.isFavourite && !newCueItem.isPlaylist)
            {
                newCueItem.menuType = TextLinesClass.DROP_FAVS;
            }
            else if (newCueItem.isPlaylist)
            {
                newCueItem.menuType = TextLinesClass.PLAYLIST;
            }
           
            return newCueItem;
        }

        #region ProcessMenuEvents
        /// <summary>
        /// Queues the function list and then sends every pending change at once. Callers that set
        /// Level or ItemCnt beforehand have those changes sent in the same event.
        /// </summary>
        public void SetListSpecificFunctions(string[] functions)
        {
            ListSpecificFunctions = functions;
            using (new XLock(menuDictionarySync))
            {
                if (menuDictionary.ContainsKey("ListSpecificFunctions"))
                    menuDictionary.Remove("ListSpecificFunctions");
                menuDictionary.Add("ListSpecificFunctions", ListSpecificFunctions);
            }

            TriggerStateChangedEvent();
            
        }

        /// <summary>
        /// Holding the lock through the handler call and the Clear keeps a setter from adding a key
        /// between the send and the clear, where it would be lost. With no subscriber, nothing is
        /// cleared and changes keep accumulating until one attaches.
        /// </summary>
        public void TriggerStateChangedEvent()
        {
            
            using (new XLock(menuDictionarySync))
            {
                if (stateChanged != null)
                {
                    stateChanged(this, new MenuStateChangedEventArgs(menuDictionary));
                    menuDictionary.Clear();
                }
            }
            
        }

        /// <summary>
        /// Any state other than 1 means not busy. The Busy property is only updated when a
        /// BusyChanged handler is attached.
        /// </summary>
        public void TriggerBusyEvent(int state, int timeoutval)
        {
            if (busyChanged != null)
            {
                bool busyState = state == 1 ? true : false;
                MenuBusyEventArgs busyEvent = new MenuBusyEventArgs(busyState, timeoutval);

                Busy.on = busyState;
                Busy.timeoutSec = timeoutval;

                busyChanged(this, busyEvent);

            }
        }

        /// <summary>
        /// item is the 1-based first row and count the number of rows the panel should refresh.
        /// </summary>
        public void TriggerUpdateEvent(int item, int count)
        {
            if (listChanged != null)
            {
                listChanged(this, new MenuUpdateEventArgs(item, count));
            }
        }

        public void TriggerClearEvent()
        {
            if (clearChanged != null)
            {

                
                clearChanged(this, new MenuClearEventArgs());
            }
        }

        public void TriggerStatusMsgMenuChangedEvent(MenuStatusMsg menuStatusMsg)
        {
            if (statusMsgMenuChanged != null)
            {
                // A null message (the prompt was answered) goes out as an empty, hidden one.
                menuStatusMsg = menuStatusMsg ?? new MenuStatusMsg();
                statusMsgMenuChanged(this, new MenuStatusMsgEventArgs(menuStatusMsg.text, menuStatusMsg.timeoutSec, menuStatusMsg.userInputRequired, menuStatusMsg.initialUserInput, menuStatusMsg.show, menuStatusMsg.textForItems, menuStatusMsg.localExit));
            }
        }
        #endregion


        #region IMenu Members and WebXML
        [CrpcMember("TransactionId")]
        public int TransactionId { get; set; }

        [CrpcMember("IsMenuAvailable")]
        public bool IsMenuAvailable
        {
            get
            {
                return isMenuAvailable;
            }
            set
            {
                isMenuAvailable = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("IsMenuAvailable"))
                        menuDictionary.Remove("IsMenuAvailable");
                    menuDictionary.Add("IsMenuAvailable", value);
                }
            }
        }
        

        #region Member Functions
        /// <summary>
        /// Turns the busy indicator off with a timeout of 10 and sends any pending state changes.
        /// </summary>
        [CrpcMember("Reset")]
        public bool Reset()
        {
            TriggerBusyEvent(0, 10);
            TriggerStateChangedEvent();
            return true;
        }

        /// <summary>
        /// Returns to the stored root page without browsing again, using the rows already held
        /// under key 1. The interruption flag makes processBrowse and processSearch drop any pages
        /// still arriving for the pages left behind.
        /// </summary>
        [CrpcMember("BackToTop")]
        public bool BackToTop()
        {
            isBrowseInterrupted = true;
            menuStack.Clear();
            
            // The root page is always level 1, so the stack restarts with that single entry.
            menuStack.Push(1);
            Title = menuData.myMenu[1].MenuTitle;
            Subtitle = menuData.myMenu[1].MenuSubtitle;
            ItemCnt = menuData.myMenu[1].menuItems.Count;
            isQueueShowing = false;
            isQueueOptionsShowing = false;

            SetListSpecificFunctions(new string[3] { "Find", "QuickList", "BackToTop" });
            Level = 1;
            TriggerStateChangedEvent();
            return true;
        }

        /// <summary>
        /// item is 1-based from the panel, so item 3 selects row index 2, and item 0 would index -1
        /// and throw. A playable non-container row opens an action prompt. A queue row is played by
        /// its index. Any other row is opened by browsing its id. Every path returns false.
        /// </summary>
        [CrpcMember("Select")]
        public bool Select(int item)
        {
            isQueueOptionsShowing = false;
            int currentMenuid = menuStack.Peek();
            currentItem = item - 1;
            string res = menuData.myMenu[currentMenuid].menuItems[currentItem].res;
            TextLinesClass selectedItem = menuData.myMenu[currentMenuid].menuItems[currentItem];
            /*
             * 
             * 
             * Here we have the options to PLAY or SHOW THE UI for item Param
             * 
            */
            //if this is a playable item
            if (selectedItem.isPlayable && !selectedItem.isContainer)
            {
                MenuStatusMsg newStatusMenu = MenuStatusMsgFactory.getMenu(selectedItem);
                StatusMsgMenu = newStatusMenu;
                TriggerStatusMsgMenuChangedEvent(newStatusMenu);
                return false;
                
            }
            //else the action is playing an item of the queue
            else if (menuData.myMenu[currentMenuid].menuItems[currentItem].isQueueItem)
            {
                MP.getLodeClient().playQueueItem((ushort)currentItem);
                return false;
            }

            else
            {
                // Saves the titles shown for the page being left, so Back can restore them. The
                // root page is skipped because its title was set when it was created.
                if (currentMenuid > 1)
                {
                    menuData.myMenu[currentMenuid].MenuTitle = Title;
                    menuData.myMenu[currentMenuid].MenuSubtitle = Subtitle;
                }
                Title = menuData.myMenu[currentMenuid].menuItems[currentItem].L1;
                Subtitle = menuData.myMenu[currentMenuid].menuItems[currentItem].L2;

                // currentBrowseId must match res before the request goes out, or processBrowse
                // would discard the response.
                isBrowseInterrupted = false;
                isQueueShowing = false;
                currentBrowseId = res;
            }

            MP.browse(this, res, 0, (ushort)maxReqItems);


            return false;
        }

        /// <summary>
        /// Opens the action prompt for any row, whatever its type, and records the row for
        /// StatusMsgResponseMenu.
        /// </summary>
        [CrpcMember("PressAndHold")]
        public bool PressAndHold(int item)
        {
            isQueueOptionsShowing = false;
            int currentMenuid = menuStack.Peek();
            currentItem = item - 1;
            string res = menuData.myMenu[currentMenuid].menuItems[currentItem].res;

            TextLinesClass selectedItem = menuData.myMenu[currentMenuid].menuItems[currentItem];
            MenuStatusMsg newStatusMenu = MenuStatusMsgFactory.getMenu(selectedItem);
            StatusMsgMenu = newStatusMenu;
            TriggerStatusMsgMenuChangedEvent(newStatusMenu);
            return true;
        }

        /// <summary>
        /// At the root (one page on the stack) nothing changes and false is returned. Otherwise the
        /// previous page is shown again from its cached rows, without a new browse.
        /// </summary>
        [CrpcMember("Back")]
        public bool Back()
        {
            isBrowseInterrupted = false;
            if (menuStack.Count > 1)
            {
                menuStack.Pop();
                Title = menuData.myMenu[menuStack.Peek()].MenuTitle;
                Subtitle = menuData.myMenu[menuStack.Peek()].MenuSubtitle;
                ItemCnt = menuData.myMenu[menuStack.Peek()].menuItems.Count;
                // Restoring the browse id lets pages still due for the revealed page be accepted,
                // while pages for the page just popped are dropped.
                currentBrowseId = menuData.myMenu[menuStack.Peek()].BrowseId;
                isQueueShowing = false;
                isQueueOptionsShowing = false;

                SetListSpecificFunctions(new string[3] { "Find", "QuickList","BackToTop" });
                // Level moves back in step with the pop. The popped page stays in menuData.myMenu
                // until a later push at that level replaces it.
                Level -= 1;
                TriggerStateChangedEvent();
                return true;
            }
            return false;
        }

        /// <summary>
        /// item is the 1-based first row and count the number wanted. The end is clamped to the
        /// rows held. For count 10 and item 195 with 200 rows, the range is index 194 to 204,
        /// clamped to 200, so six rows are returned. Rows not yet delivered by paging are simply
        /// left out.
        /// </summary>
        [CrpcMember("GetData")]
        public MenuItem[] GetData(int count, int item)
        {
            int currentMenuid = menuStack.Peek();
            int start_idx = (item - 1);
            int end_idx = start_idx + count;
            if (end_idx > menuData.myMenu[currentMenuid].menuItems.Count)
            {
                end_idx = menuData.myMenu[currentMenuid].menuItems.Count;
            }

            List<MenuItem> toReturn = new List<MenuItem>();
            for (int i = start_idx; i < end_idx; i++)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.L1 = menuData.myMenu[currentMenuid].menuItems[i].L1;
                menuItem.L2 = menuData.myMenu[currentMenuid].menuItems[i].L2;
                menuItem.URL = menuData.myMenu[currentMenuid].menuItems[i].icon;
                toReturn.Add(menuItem);
            }

            // For multi-row requests, CrpcService is given TriggerBusyEvent(0, 0) as
            // post-processing for this call, turning the busy indicator off.
            if (count > 1)
            {
                CrpcService.AddPostProcessing(new System.Action<int, int>(TriggerBusyEvent), 0, 0);
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Starts one search per term and registers the matching result id for each, so the
        /// responses come back through processBrowse and on to processSearch. The terms are taken
        /// from each search criteria item at every second index, starting at 0. The returned
        /// dictionary always holds item 1.
        /// </summary>
        [CrpcMember("Find")]
        public Dictionary<string, int> Find(string query)
        {
            isBrowseInterrupted = false;
            Dictionary<string, int> toReturn = new Dictionary<string, int>();
            toReturn.Add("item", 1);

            for (int i = 0; i < MP.getSearchCriteriaItems().Length; i++)
            {
                for (int j = 0; j < MP.getSearchCriteriaItems()[i].searchTerms.Length; j = j + 2)
                {
                    // Each search is sent with the arguments 0 and 5.
                    MP.getLodeClient().search(query, MP.getSearchCriteriaItems()[i].id, MP.getSearchCriteriaItems()[i].searchTerms[j], 0, 5);
                    MP.registerBrowseRequest("sire://searchresults/" + MP.getSearchCriteriaItems()[i].searchTerms[j] + "/" + query, this);
                }
            }





            return toReturn;
        }

        /// <summary>
        /// Opens an alphanumeric input prompt with Next and Cancel buttons. The flag routes the
        /// answer to StatusMsgResponseMenu, which saves the queue as a playlist under the typed
        /// name.
        /// </summary>
        [CrpcMember("Create")]
        public bool Create()
        {
            int currentMenuId = menuStack.Peek();
            

            MenuStatusMsg msg = new MenuStatusMsg 
            { 
                text = "Enter a name for the playlist" 
                , timeoutSec = 0 
                , userInputRequired = "alphanumeric" 
                , initialUserInput = ""
                , show = true
                , textForItems = new string[] { "Next", "Cancel" }
                , localExit = false

            };
            StatusMsgMenu = msg;
            TriggerStatusMsgMenuChangedEvent(msg);

            isSavePlaylistShowing = true;

            return true;
        }

        [CrpcMember("Search")]
        public bool Search()
        {
            return true;
        }

        /// <summary>
        /// A row with only the QUEUE_OPTIONS type is built so the factory returns the queue-options
        /// prompt. The flag makes StatusMsgResponseMenu apply the chosen option to the queue
        /// instead of to a list row.
        /// </summary>
        [CrpcMember("Advanced")]
        public bool Advanced()
        {
           
            TextLinesClass queueOptions =  new TextLinesClass();
            queueOptions.L1 = "Queue Options";
            queueOptions.menuType = TextLinesClass.QUEUE_OPTIONS; 
            
            
            MenuStatusMsg newStatusMenu = MenuStatusMsgFactory.getMenu(queueOptions);
            StatusMsgMenu = newStatusMenu;
            TriggerStatusMsgMenuChangedEvent(newStatusMenu);
            isQueueOptionsShowing = true;
            
            return true;
        }

        [CrpcMember("PlayAll")]
        public bool PlayAll()
        {
            int currentMenuId = menuStack.Peek();
            return true;
        }   

        
        [CrpcMember("Edit")]
        public bool Edit()
        {
            return true;
        }

        /// <summary>
        /// Routes a prompt answer by the flag left set when the prompt opened: queue options first,
        /// then the save-playlist name, and otherwise the row chosen by Select or PressAndHold. The
        /// prompt is then closed by sending a null message. isQueueOptionsShowing is cleared only
        /// by Select, PressAndHold, Back or BackToTop.
        /// </summary>
        [CrpcMember("StatusMsgResponseMenu")]
        public bool StatusMsgResponseMenu(int id, string userInput)
        {
            //this should be a status menu response
            if (isQueueOptionsShowing)
            {
                TextLinesClass queueOptions = new TextLinesClass();
                queueOptions.menuType = TextLinesClass.QUEUE_OPTIONS;
                MenuStatusMsgFactory.doActionForItem(queueOptions, id, currentItem, this, MP);
            }
            else if (isSavePlaylistShowing)
            {
                // Only id 1 saves the queue under the typed name; any other id just closes the
                // prompt.
                if(id == 1)
                    MP.getLodeClient().saveQueue(userInput);
                isSavePlaylistShowing = false;
            }
            else
            {
                int currentMenuId = menuStack.Peek();
                TextLinesClass selectedItem = menuData.myMenu[currentMenuId].menuItems[currentItem];
                MenuStatusMsgFactory.doActionForItem(selectedItem, id, currentItem, this, MP);
            }
            StatusMsgMenu = null;
            TriggerStatusMsgMenuChangedEvent(StatusMsgMenu);

            return true;
        }

        [CrpcMember("StatusMsgResponse")]
        public bool StatusMsgResponse(int id, string userInput, bool localexit)
        {
            
            return true;
        }

        /// <summary>
        /// Sets the title before lodeQueue so the flush inside it sends "Queue" together with the
        /// new level. The flag is set afterwards, because lodeQueue's first branch needs it still
        /// false to push the queue page.
        /// </summary>
        [CrpcMember("QuickList")]
        public bool QuickList()
        {
            if (!isQueueShowing)
            {
                Title = "Queue";
                lodeQueue(MP.getQueue());
                isQueueShowing = true; 
            }
            return true;
        }
        #endregion

        [CrpcMember("Version")]
        public int Version { get; set; }

        [CrpcMember("Language")]
        public string Language { get; set; }

        [CrpcMember("Instance")]
        public int Instance { get; set; }

        [CrpcMember("Title")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Title"))
                        menuDictionary.Remove("Title");
                    menuDictionary.Add("Title", title);
                }
            }
        }

        [CrpcMember("Subtitle")]
        public string Subtitle
        {
            get
            {
                return subtitle;
            }
            set
            {
                subtitle = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Subtitle"))
                        menuDictionary.Remove("Subtitle");
                    menuDictionary.Add("Subtitle", subtitle);
                }
            }
        }

        [CrpcMember("ItemCnt")]
        public int ItemCnt 
        {
            get
            {
                return itemCount;
            }
            set
            {
                itemCount = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("ItemCnt"))
                        menuDictionary.Remove("ItemCnt");
                    menuDictionary.Add("ItemCnt", itemCount);
                }
            }
        }

        [CrpcMember("FindDesired")]
        public string FindDesired
        {
            get; set;
        }

        [CrpcMember("FindSupported")]
        public string[] FindSupported
        {
            get; set;
        }

        [CrpcMember("FindAvailable")]
        public bool FindAvailable
        {
            get; set;
        }

        [CrpcMember("Level")]
        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                // Assigning the same value again still queues the key; processBrowse and
                // processSearch rely on this with Level = Level.
                level = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("Level"))
                        menuDictionary.Remove("Level");
                    menuDictionary.Add("Level", level);
                }
            }
        }

        [CrpcMember("Sorted")]
        public string Sorted
        {
            get;
            set;
        }
         
        [CrpcMember("MaxReqItems")]
        public int MaxReqItems
        {
            get
            {
                return maxReqItems;
            }
            // Not queued in menuDictionary, so a change is not announced and only affects later
            // browse requests.
            set
            {
                maxReqItems = value;
            }
        }

        [CrpcMember("ListSpecificFunctions")]
        public string[] ListSpecificFunctions
        {
            get; set;
        }

        [CrpcMember("ActionsAvailable")]
        public string[] ActionsAvailable
        {
            get; set;
        }

        [CrpcMember("ActionsSupported")]
        public string[] ActionsSupported
        {
            get;
            set;
        }

        [CrpcMember("Busy")]
        public MenuBusy Busy
        {
            get;
            set;
        }

        [CrpcMember("StatusMsgMenu")]
        public MenuStatusMsg StatusMsgMenu
        {
            get;
            set;
        }

        [CrpcMember("EditMode")]
        public bool EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                // Unlike the other queued properties, this setter sends the state change at once.
                editMode = value;
                using (new XLock(menuDictionarySync))
                {
                    if (menuDictionary.Keys.Contains("EditMode"))
                        menuDictionary.Remove("EditMode");
                    menuDictionary.Add("EditMode", value);
                }
                TriggerStateChangedEvent();
            }
        }

        [CrpcMember("ListItemIcons")]
        public bool ListItemIcons { get { return true; } }

        private CrpcEventHandler<MenuUpdateEventArgs> listChanged;
        [CrpcMember("ListChanged")]
        public event CrpcEventHandler<MenuUpdateEventArgs> ListChanged
        {
            // Synchronized accessors lock on the instance, so subscribers added or removed from
            // different threads do not lose each other's Delegate.Combine or Delegate.Remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                listChanged = (CrpcEventHandler<MenuUpdateEventArgs>)Delegate.Combine(listChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                    listChanged = (CrpcEventHandler<MenuUpdateEventArgs>)Delegate.Remove(listChanged, value);
            }
        }

        CrpcEventHandler<MenuClearEventArgs> clearChanged;
        [CrpcMember("ClearChanged")]
        public event CrpcEventHandler<MenuClearEventArgs> ClearChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                clearChanged = (CrpcEventHandler<MenuClearEventArgs>)Delegate.Combine(clearChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                clearChanged = (CrpcEventHandler<MenuClearEventArgs>)Delegate.Remove(clearChanged, value);
            }
        }

        CrpcEventHandler<MenuBusyEventArgs> busyChanged;
        [CrpcMember("BusyChanged")]
        public event CrpcEventHandler<MenuBusyEventArgs> BusyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                busyChanged = (CrpcEventHandler<MenuBusyEventArgs>)Delegate.Combine(busyChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                busyChanged = (CrpcEventHandler<MenuBusyEventArgs>)Delegate.Remove(busyChanged, value);
            }
        }

        /// <summary>
        /// TriggerStateChangedEvent only sends and clears the pending changes when this delegate is
        /// non-null.
        /// </summary>
        CrpcEventHandler<MenuStateChangedEventArgs> stateChanged;
        [CrpcMember("StateChanged")]
        public event CrpcEventHandler<MenuStateChangedEventArgs> StateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                stateChanged = (CrpcEventHandler<MenuStateChangedEventArgs>)Delegate.Combine(stateChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                stateChanged = (CrpcEventHandler<MenuStateChangedEventArgs>)Delegate.Remove(stateChanged, value);
            }
        }

        /// <summary>
        /// Receives every prompt shown or closed through TriggerStatusMsgMenuChangedEvent.
        /// </summary>
        CrpcEventHandler<MenuStatusMsgEventArgs> statusMsgMenuChanged;
        [CrpcMember("StatusMsgMenuChanged")]
        public event CrpcEventHandler<MenuStatusMsgEventArgs> StatusMsgMenuChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                statusMsgMenuChanged = (CrpcEventHandler<MenuStatusMsgEventArgs>)Delegate.Combine(statusMsgMenuChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                statusMsgMenuChanged = (CrpcEventHandler<MenuStatusMsgEventArgs>)Delegate.Remove(statusMsgMenuChanged, value);
            }
        }
        #endregion

    }


}
