/*
 * Passes a tile delete request on to the attached event control by wrapping the container in
 * TileDeleteContainerValueEventArgs.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    public class TileDeleteContainerAssignerControlViewModel : AssignerControlViewModel
    {
        public TileDeleteContainerAssignerControlViewModel()
        {
        }

        public void RequestDelete(TileDeleteContainer container)
        {
            // Without an attached control the request is dropped silently rather than failing.
            if (EventAssignerControl == null)
                return;

            EventAssignerControl.Send(new TileDeleteContainerValueEventArgs(container));
        }
    }
}
