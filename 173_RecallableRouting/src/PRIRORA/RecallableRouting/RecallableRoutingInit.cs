using RecallableRouting;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RecallableRouting
{
    /// <summary>
    /// Initializes and sets up DLL functionality of the RecallableRouting.dll
    /// </summary>
    public class RecallableRoutingInit
    {
        /// <summary>
        /// Constructing the function registers the file browser; the instance itself is not kept.
        /// </summary>
        public RecallableRoutingInit()
        {
            new FileBrowserFunction( "RecallableRoutingFileBrowserFunction", AssignerRegularity.PerConsole, 0, 0 );
        }
    }
}
