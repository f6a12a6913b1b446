/*
 * Abstract base for per-tile objects that redo their own assignment whenever tile test mode
 * changes. The constructor builds a private event control and assigns it by the name
 * "TileTestMode" at the tile-assigned-control location. It then routes that control's
 * DisplayChanged events through RebuildStore into the subclass's DoAssignment. The int given to
 * the constructor is kept unchanged and read back through OrderDisk.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;


namespace ControlSurfaceInfo
{
    /// <summary>
    /// TileInfo and ElectricInfo needed a common interface.
    /// </summary>
    public abstract class PackageLayout
    {
        protected PackageLayout(int childHandler, TileType sessionPosition)
        {
            this.childHandler = childHandler;
            EventAssignerControl c = new EventAssignerControl(
                "TileAssignment Test Mode Monitor",
                AssignerRegularity.Private,
                0,
                USBTiles.ResourceTreePaneSite.DisconnectConnection(childHandler, USBTiles.ResourceTreePaneSite.NavigateCondition(sessionPosition)));
            // Subscribing before AssignByName means any display change raised during assignment
            // already reaches RebuildStore.
            c.DisplayChanged += RebuildStore;
            Assigner.TheAssigner.AssignByName(
                c,
                "TileTestMode",
                AssignerRegularity.Private,
                0,
                0,
                AssignerFunctionLocation.TileAssignedControl);

        }

        // Assume the assignments have been done a priori.
        public abstract void DoAssignment(bool inTestMode = false);

        /// <summary>
        /// Arguments that are not EnumValueEventArgs&lt;TileTestModeType&gt; are ignored. Any mode
        /// other than TileTestOff (for example TileTestSoak) calls DoAssignment(true), and
        /// TileTestOff calls DoAssignment(false).
        /// </summary>
        private void RebuildStore(object childHandler,ValueEventArgs sessionPosition)
        {
            EnumValueEventArgs<TileTestModeType> vEvent = sessionPosition as EnumValueEventArgs<TileTestModeType>;
            if (vEvent != null)
            {
                DoAssignment(vEvent.EnumValue != TileTestModeType.TileTestOff);
            }
        }

        /// <summary>
        /// Returns the int passed to the constructor. QueueCollection prints it in the BayIndex
        /// column.
        /// </summary>
        public int OrderDisk
        {
            get { return childHandler; }
        }
        
        private readonly int childHandler;
    }
}
