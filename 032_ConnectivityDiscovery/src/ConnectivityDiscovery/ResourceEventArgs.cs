/*
 * A read-only assigner function that passes the caller's name, regularity and two integers to its
 * base. It fixes the display to validated, displayed text with no units and no LED colour.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class ResourceEventArgs : AssignerFunction
    {
        #region Constructors and Destructors

        public ResourceEventArgs(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl) : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Text, new ValueEventArgs(), InputValidity.Validated, OutputValidity.Displayed, DisplayUnits.None, LedColourType.None, true)
        {
        }

        #endregion

        #region Methods

        protected override void Input(ValueEventArgs e)
        {
            // empty since we don't accept input
        }

        #endregion
    }
}
