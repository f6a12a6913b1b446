/*
 * Holds the MADI port net domains of one Blacklight port in an array that ToArray fills from the
 * input at construction, so a null input throws. The property returns that same array each time,
 * so callers share it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;

namespace PRIRORA.Blacklight
{
    public sealed class BlacklightPortNetDomains
    {

        #region Fields

        private readonly  MadiPortNetDomains[] madiPortsnetDomains;

        #endregion

        #region Constructors and Destructors

        public BlacklightPortNetDomains(IEnumerable<MadiPortNetDomains> allMadiPortNetDomains)
        {
            madiPortsnetDomains = allMadiPortNetDomains.ToArray();
        }

        #endregion

        #region Properties

        public  MadiPortNetDomains[] MadiPortsNetDomains
        {
            get
            {
                return madiPortsnetDomains;
            }
        }

        #endregion

    }
}
