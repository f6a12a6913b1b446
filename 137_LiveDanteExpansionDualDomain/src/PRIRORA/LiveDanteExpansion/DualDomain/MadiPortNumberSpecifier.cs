/*
 * Computes the 1-based port number of the first MADI connector once, at type initialisation. With
 * no connector it is 0. For example, a connector with Index 0 gives port 1.
 */
using System.Linq;
using PRIRORA.BulkIO.GenericControl;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public static class MadiPortNumberSpecifier
    {
        private static readonly int MadiPortNumberInt;

        static MadiPortNumberSpecifier()
        {
            var madiConnector = DanteExpansionMadiResourcesBuilder.Instance().GetMadiConnectors().FirstOrDefault();
            MadiPortNumberInt = madiConnector == null ? 0 : madiConnector.Index + 1;
        }

        public static int MadiPortNumber
        {
            get { return MadiPortNumberInt; }
        }
    }
}
