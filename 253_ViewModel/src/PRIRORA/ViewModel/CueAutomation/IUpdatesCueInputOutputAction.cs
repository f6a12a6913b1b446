namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Sends whether the selected cue's input action at an index is armed and fires once.
    /// </summary>
    public interface IUpdatesCueInputOutputAction
    {
        void SetInputActionEnable(bool enable, int inputActionIndex);

        void SetInputActionOneShot(bool oneShot, int inputActionIndex);
    }
}
