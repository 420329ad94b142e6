/*
 * Plain data holders for menus: a menu with title, subtitle, IDs and its list of item lines, and
 * each item line with display text, now-playing text, flags and an integer type.
 */
using System.Collections.Generic;

namespace LodeMediaPlayerDriver
{
    public class MenuClass
    {
        /// <summary>
        /// The menu's item lines, each carrying its own text, flags and type.
        /// </summary>
        public List<TextLinesClass> menuItems;
        public string MenuTitle;
        public string MenuSubtitle;
        public int MenuID;
        public string BrowseId;
        public int total;
    }

    public class TextLinesClass
    {
        // The menuType values that MenuStatusMsgFactory builds an option menu for.
        public const int PLAYER_QUEUE = (int)MenuType.QueueItem;
        /// <summary>
        /// Each constant is a MenuType value cast to int, so it can be compared directly with the
        /// integer menuType field.
        /// </summary>
        public const int TRACK = (int)MenuType.Playable;
        public const int PLAYLIST = (int)MenuType.Playlist;
        public const int ALBUM = (int)MenuType.PlayableQueueable;
        public const int ARTIST = (int)MenuType.PlayableFavouriteable;
        public const int ALBUM_FAVS = (int)MenuType.PlayableQueueableFavouriteable;
        public const int DROP = (int)MenuType.PlayableFavourite;
        public const int DROP_FAVS = (int)MenuType.PlayableQueueableFavourite;
        public const int PLAYLIST_FAVS = (int)MenuType.PlayableQueueableFavouriteablePlaylist;
        public const int QUEUE_OPTIONS = (int)MenuType.QueueOptions;

        /// <summary>
        /// Five now-playing text lines, kept separate from the two item text lines L1 and L2.
        /// </summary>
        public string NowPlayingL1;
        public string NowPlayingL2;
        public string NowPlayingL3;
        public string NowPlayingL4;
        public string NowPlayingL5;
        public int TrackLength;
        public string L1;
        public string L2;
        public string icon;
        public string res;
        public bool isPlayable;
        public bool isQueueable;
        public bool isContainer;
        public bool isQueueItem;
        public bool isFavouriteable;
        public bool isFavourite;
        public bool isPlaylist;
        /// <summary>
        /// A MenuType value stored as an int, matched against the constants above.
        /// </summary>
        public int menuType;
    }
}
