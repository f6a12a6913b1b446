using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    ///     Maintains a collection of proxy clients
    /// </summary>
    public class ClientCollection: AssignerFunction
    {
        /// <summary>
        /// Creates the proxy client information function.
        /// </summary>
        /// <param name="name">user visible name for this instance, eg. 'Client 8'</param>
        /// <param name="rregularity">Type of (AssignerRegularity) assignment made and how this instance was created</param>
        /// <param name="cchannelAssignment">channel number (only for NetObj regularity)</param>
        /// <param name="eexecLocation">AssignerExecLocation (eg DSP, file)</param>
        /// <param name="vvalue">previous state</param>
        public ClientCollection(string name, AssignerRegularity rregularity, int cchannelAssignment,
            int eexecLocation, ValueEventArgs vvalue)
            : base(name, rregularity, cchannelAssignment, eexecLocation, DisplayAs.ProxyClientInfo, vvalue,
                InputValidity.NotUsed, OutputValidity.Valid)
        {
            
        }

        /// <summary>
        /// Override of the Input() function.
        /// There is nothing to do here, so no further processing occurs
        /// </summary>
        /// <param name="valEvArg">The ValueEventArgs for this value</param>
        protected override void Input(ValueEventArgs valEvArg)
        {
            // No Input funtionality, so just exit
        }
    }
}
