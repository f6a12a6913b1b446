using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner 
{
    /// <summary>
    ///     An invisible function that sits in the SelectSwitchManager function, does send prepare to display functions
    /// </summary>
    internal class DirectoryConverterMemoryResolver : AssignerFunction
    {
        private readonly DeviceSetMemoryResolver block;
        private PrepareEventArgs receivedPrepareData;

        public DirectoryConverterMemoryResolver(FunctionId functionId, DeviceSetMemoryResolver owner)
            : base(
                functionId, DisplayAs.TileId, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Up,
                LedColourType.Off)
        {
            block = owner;
        }

        public void PublishBookmarkAndJoinDirectory(PrepareEventArgs prepareData)
        {
            // A clone is stored so later changes to the caller's object do not alter what this
            // function reports.
            receivedPrepareData = prepareData.Clone() as PrepareEventArgs;
            PrepareAgain();
        }


        /// <summary>
        /// If we have received prepare data before then use that in preference
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (receivedPrepareData == null)
            {
                base.CollatePrepareData();
            }
            else
            {
                // Once set, the received data always wins over the base collation; nothing here
                // clears it back to null.
                PrepareData = receivedPrepareData;
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            // Input goes to the owning block, which passes only switch events on to the manager.
            block.ListConnection(e);
        }
    }
}
