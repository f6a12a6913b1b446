using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Sends the selected cue's trigger time, and whether it is armed and fires once, to the cue list.
    /// </summary>
    public interface IUpdatesCueTriggerTime
    {
        void SetTriggerTime(TimecodeInputActionEventArgs triggerTime);

        void SetTriggerTimeOneShot(bool oneShot);

        void SetTriggerTimeEnable(bool enable);
    }
}
