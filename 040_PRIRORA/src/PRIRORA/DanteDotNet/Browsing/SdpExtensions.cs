/*
 * Returns the second media entry's connection address, or IPAddress.None unless there are exactly
 * two media entries.
 */
using System.Net;
using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Browsing
{
    public static class SdpExtensions
    {
        public static IPAddress GetSecondaryConnectionAddress(this Sdp sdp)
        {
            return sdp.Medias.Count == 2 ? sdp.Medias[1].ConnectionAddress : IPAddress.None;
        }
    }
}
