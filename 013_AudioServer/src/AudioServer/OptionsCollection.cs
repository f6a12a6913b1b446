using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer;

/// <summary>
/// Input button to reset the loudness meter
/// </summary>
class OptionsCollection : TriggerSwitchAssignerFunction
{
    private readonly ConnectionContext handlerID;

    /// <summary>
    /// Each trigger calls ProcessVector on the context.
    /// </summary>
    protected override void TriggerInput()
    {
        handlerID.ProcessVector();
    }
}
