/*
 * Swaps Source and Destination; None and any other IoStyle value map to None rather than throwing.
 */
using NetworkCommons;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    public static class IoStyleExtensions
    {
        public static IoStyle GetOppositeStyle(this IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.Source:
                    return IoStyle.Destination;

                case IoStyle.Destination:
                    return IoStyle.Source;

                default:
                    return IoStyle.None;
            }
        }
    }
}
