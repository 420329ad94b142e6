/*
 * Names eleven menu types with explicit values 0 through 10, so each name keeps its number even if
 * the members are reordered.
 */
using Crestron.SimplSharp;                          	// For Basic SIMPL#Pro classes

namespace LodeMediaPlayerDriver
{
    internal enum MenuType 
    {
        Blank = 0, 
        QueueItem = 1,
        Playable = 2,
        Playlist = 3,
        PlayableQueueable = 4,
        PlayableFavouriteable= 5,
        PlayableQueueableFavouriteable = 6,
        PlayableFavourite = 7,
        PlayableQueueableFavourite = 8,
        PlayableQueueableFavouriteablePlaylist = 9,
        QueueOptions = 10
    }
}
