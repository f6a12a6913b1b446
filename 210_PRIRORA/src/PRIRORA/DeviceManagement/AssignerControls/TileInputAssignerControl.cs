using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    /// <summary>
    /// Assigner control that registers itself to receive decoded tile input when a tile input
    /// object is given.
    /// </summary>
    public abstract class TileInputAssignerControl : AssignerControl,IO.IHandlesTileInput
    {
        /// <summary>
        /// A tile input object that this assigner control wants to use and therefore degisters as IHandlesInput
        /// </summary>
        protected readonly IO.TileInput m_tileInput;

        protected TileInputAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IO.TileInput tileInput) : base(name, regularity, regular, index)
        {
            m_tileInput = tileInput;

            // With no tile input there is nothing to register with; HandleEvent then never fires
            // from a tile.
            if (m_tileInput == null)
                return;

            m_tileInput.SetTileInputHandler(this);
        }

        /// <summary>
        /// Does nothing by default; derived controls override it to react to input bit offsets.
        /// </summary>
        public virtual void HandleEvent(int i)
        {
           
        }
    }
}
