/*
 * A reset button. Pressing it, or switching it on, sends the DSP Reset trigger to the stub and
 * then asks the stub to process it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

namespace AudioServer;

/// <summary>
/// A button that resets the meter
/// </summary>
class MethodInfo : DisableableAssignerFunction
{
    private static readonly string[] lastColor = { "Res", "Reset", "Reset Meters" };

    private readonly StubEventArgs dataMap;

    public MethodInfo(string activeSession, AssignerRegularity parentLock,
                      int optionsCache, int managerCollection, StubEventArgs valuesPosition)
        : base(activeSession, parentLock, optionsCache, managerCollection, validInput: InputValidity.Toggle,
             validOutput: OutputValidity.Toggle)
    {
        AddLegends(lastColor);

        dataMap = valuesPosition;
    }

    protected override void Input(ValueEventArgs e)
    {
        if (e is SwitchValueEventArgs switchValue)
        {
            // Only PRESSED and ON act. Other switch states, and values that are not switch values,
            // are ignored.
            if (switchValue.SwitchValue == SwitchEventType.PRESSED ||
                switchValue.SwitchValue == SwitchEventType.ON)
            {
                dataMap.FormatDatabase(LoudnessMeterProcess.DspTrigger.Reset);
                dataMap.ProcessNode();
            }
        }
    }
}
