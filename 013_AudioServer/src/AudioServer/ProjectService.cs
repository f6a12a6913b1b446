/*
 * Front/rear pan visualisation for the Fx Pan block; the constructor only forwards fixed legends,
 * the FxPan display type, the FrontRear and Depth parameters and a PathTable to the base.
 */
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Meter;

namespace AudioServer
{
    /// <summary> The 2x2 pan spread visualisation for the Fx Pan block.</summary>
    internal class ProjectService : FormToken
    {
        /// <summary>
        /// One instance holding 0 is passed as the value argument to every ProjectService created.
        /// </summary>
        private static readonly RealValueEventArgs activePropStore = new RealValueEventArgs(0);

        public ProjectService(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, MethodEventArgs pathCache)
            : base(
                queryID, 
                activeFont, 
                sessionCache, 
                uriHandle, 
                StandardLegends.PanFrontRearLegends, 
                pathCache, 
                activePropStore, 
                0, 
                1, 
                DisplayAs.FxPan, 
                PanParameter.FrontRear, 
                PanParameter.Depth, 
                new PathTable(DialogSite.UncheckEmulator))
        {
            
        }
    }
}
