/*
 * Models a zone in a grouping tree: its name, the master it names, a coordinator flag and an array
 * of child zones. size reports how many children it has.
 */
using Crestron.SimplSharp;



namespace LodeMediaPlayerDriver
{
    public class Zone
    {

        public string name;
        public string master;
        public ushort isCoordinator;
        public Zone[] children;

        public Zone()
        {
        }

        public Zone(string name)
        {
            this.name = name;
        }

        public Zone(string name, string master, ushort isCoordinator, Zone[] children)
        {
            this.name = name;
            this.master = master;
            this.isCoordinator = isCoordinator;
            this.children = children;
        }


        public ushort size()
        {
            // Throws NullReferenceException when children was never set, as after the empty or
            // single-name constructor.
            return (ushort)children.Length;
        }


    }
}
