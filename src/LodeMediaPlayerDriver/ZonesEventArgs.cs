/*
 * Wraps the zones array for zone-change handlers; size() reads zones.Length, so zones must be set
 * first.
 */
using LodeMediaPlayerDriver;
namespace LodeMediaPlayerDriver
{
 
    public class ZonesEventArgs
    {
        public Zone[] zones;

        public ZonesEventArgs()
        {
        }

        public ZonesEventArgs(Zone[] zones)
        {
            this.zones = zones;
        }

        public int size()
        {
            return zones.Length;
        }
    }
}
