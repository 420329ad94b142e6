/*
 * Builds the status menu shown for a selected browse or queue entry and carries out the option the
 * user picks. getMenu reads the entry's menuType and fills a MenuStatusMsg with the entry's two
 * text lines, a fixed ten-second confirmation setup and a list of option labels. doActionForItem
 * later receives the chosen action number and sends the matching LodeClient command for the same
 * menuType, using res as the target id, or the row number for queue entries. The two switches must
 * stay in step: action n means the n-th label getMenu added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crestron.CRPC.Common;
using Crestron.CRPC;
using LodeMediaPlayerDriver;

namespace LodeMediaPlayerDriver
{
    /// <summary>
    /// Has no state; both methods are static and share nothing except the label order they both
    /// rely on.
    /// </summary>
    public class MenuStatusMsgFactory
    {
        /// <summary>
        /// Returns a new message on every call; an unknown menuType sets only textForItems, to an
        /// empty array, and leaves the other fields at MenuStatusMsg's defaults.
        /// </summary>
        public static MenuStatusMsg getMenu(TextLinesClass t)
        {
            MenuStatusMsg m = new MenuStatusMsg();

            List<string> items = new List<string>();
            // Each case sets the same display settings and differs only in its labels; a new menu
            // type needs a case here and a matching case in doActionForItem.
            switch(t.menuType)
            {
                case TextLinesClass.PLAYER_QUEUE:
                    // The entry's two text lines are joined with a newline into one message body.
                    m.text = t.L1 + "\n" + t.L2;

                    // Shown at once, closed after 10 seconds, waiting for a confirmation choice,
                    // with no preset input and localExit off.
                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // These labels map to actions 1 to 4 in doActionForItem: play, delete, move up
                    // and move down of the queue row.
                    items.Add("Play Now");
                    items.Add("Delete");
                    items.Add("Move Up");
                    items.Add("Move Down");
                    break;

                    
                case TextLinesClass.TRACK:
                    m.text = t.L1 + "\n" + t.L2;
                   
                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // Single option; doActionForItem plays this entry whatever action number
                    // arrives.
                    items.Add("Play Now");
                    break;

                case TextLinesClass.ALBUM:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // This order gives action 1 Play Now, 2 Play Next, 3 Add to Queue and 4
                    // Replace Queue.
                    items.Add("Play Now");
                    items.Add("Play Next");
                    items.Add("Add to Queue");
                    items.Add("Replace Queue");
                    break;

                case TextLinesClass.ALBUM_FAVS:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // The same four as ALBUM, plus Add to Favourites as action 5.
                    items.Add("Play Now");
                    items.Add("Play Next");
                    items.Add("Add to Queue");
                    items.Add("Replace Queue");
                    items.Add("Add to Favourites");
                    break;
                case TextLinesClass.ARTIST:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // Here action 2 is Add to Favourites, not Play Next, because only two labels
                    // are listed.
                    items.Add("Play Now");
                    items.Add("Add to Favourites");
                    break;
                case TextLinesClass.DROP:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // Two options; action 2 deletes this entry from favourites.
                    items.Add("Play Now");
                    items.Add("Delete Favourite");
                    break;
                case TextLinesClass.DROP_FAVS:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // Like ALBUM_FAVS, but action 5 deletes the favourite instead of adding one.
                    items.Add("Play Now");
                    items.Add("Play Next");
                    items.Add("Add to Queue");
                    items.Add("Replace Queue");
                    items.Add("Delete Favourite");
                    break;
                case TextLinesClass.PLAYLIST_FAVS:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // The longest menu here: six options, with Delete Playlist as action 6.
                    items.Add("Play Now");
                    items.Add("Play Next");
                    items.Add("Add to Queue");
                    items.Add("Replace Queue");
                    items.Add("Add to Favourites");
                    items.Add("Delete Playlist");
                    break;
                case TextLinesClass.PLAYLIST:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // Action 2 deletes the playlist and then reloads the playlist browse list.
                    items.Add("Play Now");
                    items.Add("Delete Playlist");
                    break;


                case TextLinesClass.QUEUE_OPTIONS:
                    m.text = t.L1 + "\n" + t.L2;

                    m.timeoutSec = 10;
                    m.userInputRequired = "confirmation";
                    m.initialUserInput = "";
                    m.show = true;
                    m.localExit = false;

                    // The only option, which clears the whole queue as action 1.
                    items.Add("Clear Queue");
                    break;

            }
            // Labels are stored in the order they were added, and the action numbers follow that
            // order.
            m.textForItems = items.ToArray();
            return m;
        }


        /// <summary>
        /// Sends one command for the chosen action, then clears the browse menu's StatusMsgMenu, so
        /// the status menu closes even when the action number or menu type matches nothing.
        /// </summary>
        public static void doActionForItem(TextLinesClass t, int action, int item, DeviceMediaMenu menu, LodeMediaPlayer MP)
        {
            switch (t.menuType)
            {
                // For queue rows, the row number item identifies the entry instead of res; it is
                // cast from int to ushort.
                case TextLinesClass.PLAYER_QUEUE:
                    if (action == 1)
                    {
                        MP.getLodeClient().playQueueItem((ushort)item);
                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().deleteQueueItem((ushort)item);

                    }
                    else if (action == 3 && item > 0)
                    {
                        // The destination is item - 1; the first entry has nowhere to move up to,
                        // so nothing is sent for it.
                        MP.getLodeClient().moveQueueItem((ushort)item, (ushort)(item - 1));
                    }
                    else if (action == 4)
                    {
                        // The destination is the next row, e.g. item 3 is sent as a move from 3 to
                        // 4.
                        MP.getLodeClient().moveQueueItem((ushort)item, (ushort)(item + 1));
                    }
                    break;
                // For all other menu types, the entry's res string is the id sent to the client.
                case TextLinesClass.PLAYLIST:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);
                    }
                    else if (action == 2)
                    {
                        // The delete is sent before the refresh request, which starts again at
                        // index 0 and asks for the menu's MaxReqItems entries.
                        MP.getLodeClient().deletePlaylist(t.res);
                        //we need to refresh the browse menu to not show the playlist we just deleted
                        MP.browse(menu, "sire://playlists/", 0, (ushort)menu.MaxReqItems );

                    }
                    break;
                // No action check: any action number plays the track.
                case TextLinesClass.TRACK:
                    MP.getLodeClient().playNow(t.res);
                    break;
                case TextLinesClass.ALBUM:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);
                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().playNext(t.res);
                    }
                    else if (action == 3)
                    {
                        MP.getLodeClient().addToQueue(t.res);
                    }
                    else if (action == 4)
                    {
                        MP.getLodeClient().replaceQueue(t.res);
                    }
                    break;

                case TextLinesClass.ALBUM_FAVS:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);
                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().playNext(t.res);
                    }
                    else if (action == 3)
                    {
                        MP.getLodeClient().addToQueue(t.res);
                    }
                    else if (action == 4)
                    {
                        MP.getLodeClient().replaceQueue(t.res);
                    }
                    else if (action == 5)
                    {
                        MP.getLodeClient().addToFavourites(t.res);
                    }
                    break;
                // Action 1 plays the favourite and action 2 removes it from favourites.
                case TextLinesClass.DROP:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);

                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().deleteFavourite(t.res);
                    }
                    break;
                    // Action 2 adds the artist to favourites, matching the second ARTIST label.
                    case TextLinesClass.ARTIST:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);
                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().addToFavourites(t.res);
                    }
                    break;
                case TextLinesClass.DROP_FAVS:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);

                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().playNext(t.res);
                    }
                    else if (action == 3)
                    {
                        MP.getLodeClient().addToQueue(t.res);
                    }
                    else if (action == 4)
                    {
                        MP.getLodeClient().replaceQueue(t.res);
                    }
                    else if (action == 5)
                    {
                        MP.getLodeClient().deleteFavourite(t.res);
                    }
                    break;
                // Actions 1 to 6 follow the six PLAYLIST_FAVS labels in order.
                case TextLinesClass.PLAYLIST_FAVS:
                    if (action == 1)
                    {
                        MP.getLodeClient().playNow(t.res);
                    }
                    else if (action == 2)
                    {
                        MP.getLodeClient().playNext(t.res);
                    }
                    else if (action == 3)
                    {
                        MP.getLodeClient().addToQueue(t.res);
                    }
                    else if (action == 4)
                    {
                        MP.getLodeClient().replaceQueue(t.res);
                    }
                    else if (action == 5)
                    {
                        MP.getLodeClient().addToFavourites(t.res);
                    }
                    else if (action == 6)
                    {
                        MP.getLodeClient().deletePlaylist(t.res);

                    }
                    break;
                // Any action other than 1 sends nothing, but the status menu is still cleared
                // below.
                case TextLinesClass.QUEUE_OPTIONS:
                    if (action == 1)
                    {
                        MP.getLodeClient().clearQueue();
                    }
                    break;
                
            }
            //remove message
            MP.getBrowseMenu().StatusMsgMenu = null;
        }
    }
}
