/*
 * A pause button. Pressing it, or switching it on, sends the TogglePause trigger to the stub. Each
 * press flips the meter's pause state rather than setting it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

namespace AudioServer;

/// <summary>
/// A button that toggles the pause state of the meter
/// </summary>
class SolutionContext : DisableableAssignerFunction
{
    private static readonly string[] lastColor = { "Paus", "Pause" };

    private readonly StubEventArgs dataInitialized;

    public SolutionContext(string activeSession, AssignerRegularity parentLock,
                          int optionsCache, int managerCollection, StubEventArgs valuesPosition)
        : base(activeSession, parentLock, optionsCache, managerCollection, validInput: InputValidity.Toggle,
             validOutput: OutputValidity.Toggle)
    {
        AddLegends(lastColor);

        dataInitialized = valuesPosition;
    }

    protected override void Input(ValueEventArgs e)
    {
        if (e is SwitchValueEventArgs firstWorker)
        {
            // Only PRESSED and ON act. Unlike the reset button, no ProcessNode call follows the
            // trigger.
            if (firstWorker.SwitchValue == SwitchEventType.PRESSED ||
                firstWorker.SwitchValue == SwitchEventType.ON)
            {
                dataInitialized.FormatDatabase(LoudnessMeterProcess.DspTrigger.TogglePause);
            }
        }
    }
}
