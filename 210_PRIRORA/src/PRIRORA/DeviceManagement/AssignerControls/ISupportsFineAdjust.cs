/*
 * Lets a control be switched into or out of a fine adjustment mode.
 */
namespace PRIRORA.DeviceManagement.AssignerControls
{
    public interface ISupportsFineAdjust
    {
        void SetFineMode(bool fineMode);
    }
}
