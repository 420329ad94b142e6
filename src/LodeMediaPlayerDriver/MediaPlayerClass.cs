/*
 * Holds menus keyed by integer ID and names the root and quick menus.
 */
using System.Collections.Generic;

namespace LodeMediaPlayerDriver
{
    public class MediaPlayerClass
    {
        public Dictionary<int,MenuClass> myMenu;

        public int IDofRootMenu;
        public int IDofQuickMenu;
    }
}
