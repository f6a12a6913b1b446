/*
 * Provides the distance setting as a real value starting from a shared 2.0, passing 0.5 and 3.0,
 * then NaN twice and false, to the base. It is shown as a knob popup labelled Dist or Distance,
 * stored with offset snapshots and linkable in master/slave groups.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class Pane : RealGenericFunction
    {
        private static readonly string[] urlDisposed = new[] { "Dist", "Distance" };

        private static readonly RealValueEventArgs versionCollection = new RealValueEventArgs(2.0);
        private readonly PaneFactory urlToken;

        public Pane(string captionID, AssignerRegularity firstAddress, int rootLog, int namesMap, PaneFactory lastTimer)
            : base(versionCollection, 0.5, 3.0, double.NaN, double.NaN, false)
        {
            urlToken = lastTimer;
            SetFunctions(
                new KnobGenericAssignerFunction(captionID, firstAddress, rootLog, namesMap, DisplayAs.PopupValue, urlDisposed, this), 
                new OffsetRealSnapshotStorageGenericStorage(this, urlToken.ResolveDeployment), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Changes reach hardware only through the owning PaneFactory's EnableNode.
        /// </summary>
        protected override void UpdateHardware()
        {
            urlToken.EnableNode();
        }
    }
}
