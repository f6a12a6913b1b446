/*
 * A plain mutable holder that pairs an Address with a PackageSetAspectToken result through
 * unchecked get/set properties.
 */
using PRIRORA.SolraLor;
using Utils.Extensions;


namespace PRIRORA.RoutingEngine
{
    class MenuHelperAspectToken
    {
        private Address queryID;
        private PackageSetAspectToken activeFont;

        public MenuHelperAspectToken()
        {
        }

        public Address Address
        {
            get { return queryID; }
            set { queryID = value; }
        }

        public PackageSetAspectToken Result
        {
            get { return activeFont; }
            set { activeFont = value; }
        }
    }
}
