/*
 * Defines front-panel assigner functions: two fixed placeholders and a pair of buttons built
 * around the shared "SelectedSSFavoriteView" text function. SetSSFavouriteViewFunction writes its
 * configured name into that function when pressed, and lights its LED only while the stored text
 * equals that name. GotoSSFavouriteViewFunction watches the same text, re-points a send-only
 * helper at the function it names, and forwards switch input to that function. Both reach the
 * shared function through helper controls assigned by id, so a function with that id and a
 * matching regularity, regular and index must exist in the assigner.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

/// <summary>
/// Placeholder with a fixed integer display of 0; the empty Input override means input never
/// changes it.
/// </summary>
public class ZeroFunction : AssignerFunction
{
    public ZeroFunction()
        : base("Zero", AssignerRegularity.PerConsole, 0, 0,
            DisplayAs.DisplayAsInt, new IntValueEventArgs(0),
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet, true)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
    }
}

/// <summary>
/// Same as ZeroFunction, but its fixed display value is an empty integer list.
/// </summary>
public class ZeroIntListFunction : AssignerFunction
{
    public ZeroIntListFunction() : base("ZeroIntList", AssignerRegularity.PerConsole, 0, 0,
        DisplayAs.DisplayAsIntList, new IntListValueEventArgs(new List<int>()),
        InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
        LedColourType.NotSet, true)
    {
    }

    protected override void Input(ValueEventArgs e)
    {
    }
}

public class SetSSFavouriteViewFunction : AssignerFunction
{
    /// <summary>
    /// Text written into the shared selection on press, and compared against it to decide the LED
    /// state.
    /// </summary>
    private readonly string m_selectionFunctionName;
    private readonly EventAssignerControl m_valueReceiver;
    public SetSSFavouriteViewFunction(string name,
        AssignerRegularity regularity,
        int regular,
        int index,
        string selectionFunctionName)
        : base(name, regularity, regular, index,
            DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
    {
        m_selectionFunctionName = selectionFunctionName;
        // The helper control is the only link to the shared selection: DisplayChanged delivers
        // each new selection to ExtractMemory, and Send writes one, so it must be assigned by id
        // before either works.
        m_valueReceiver = new EventAssignerControl(name + "_HelperCtrl", regularity, regular, index);
        m_valueReceiver.DisplayChanged += ExtractMemory;
        Assigner.TheAssigner.AssignById(m_valueReceiver,
        new NetworkFunctionId("SelectedSSFavoriteView", regularity, regular, index,
        AssignerFunctionLocation.Here));
    }
    private void ExtractMemory(object sender, ValueEventArgs e)
    {
        var textEvent = e as TextValueEventArgs;
        if (textEvent != null)
        {
            // Example: a button configured with "B" lights its LED when the selection is "B" and
            // turns it off for "A", so among buttons with different names at most one is lit.
            var ledEvent = textEvent.TxtValue == m_selectionFunctionName
                ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(ledEvent);
        }
        else
        {
            PriroraAssert.Assert(false, "SetSSFavouriteViewFunction received unsupported value from Selected Favourite function: " + e);
        }
    }
    protected override void Input(ValueEventArgs e)
    {
        var switchEvent = (e as SwitchValueEventArgs);
        if (switchEvent != null)
        {
            // Either PrePress or Press writes the selection; Release and other switch values do
            // nothing here.
            if (switchEvent.SwitchValue == SwitchEventType.Press ||
                switchEvent.SwitchValue == SwitchEventType.PrePress)
            {
                m_valueReceiver.Send(new TextValueEventArgs(m_selectionFunctionName));
            }
        }
        else
        {
            PriroraAssert.Assert(false, "SetSSFavouriteViewFunction received unsupported input " + e);
        }
    }
}

public class GotoSSFavouriteViewFunction : AssignerFunction
{
    private readonly SendOnlyAssignerControl m_outputHelper;
    /// <summary>
    /// Kept because ExtractMemory must rebuild the target id with the same regularity, regular and
    /// index each time the selection changes.
    /// </summary>
    private readonly AssignerRegularity m_regularity;
    private readonly int m_regular;
    private readonly int m_index;

    public GotoSSFavouriteViewFunction(string name,
        AssignerRegularity regularity,
        int regular,
        int index)
        : base(name, regularity, regular, index,
            DisplayAs.DisplayAsString, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
    {
        m_regularity = regularity;
        m_regular = regular;
        m_index = index;

        var inputHelper =
            new EventAssignerControl(name + "_HelperCtrl",
                regularity, regular, index);
        // Send-only helper that is re-assigned to whichever function the selection names; switch
        // input is routed through it.
        m_outputHelper =
            new SendOnlyAssignerControl(name + "_HelperSelectControl",
                regularity, regular, index);
        // Each selection change re-runs ExtractMemory, and the selection text is taken as the name
        // of the function to reach.
        inputHelper.DisplayChanged += ExtractMemory;
        Assigner.TheAssigner.AssignById(inputHelper,
            new NetworkFunctionId("SelectedSSFavoriteView", m_regularity, m_regular, m_index,
                AssignerFunctionLocation.Here));
    }

    private void ExtractMemory(object sender, ValueEventArgs e)
    {
        var textEvent = e as TextValueEventArgs;
        if (textEvent != null)
        {
            // Example: a selection of "ViewA" assigns the output helper to function id ViewA at
            // this button's regularity, regular and index, so later switch input goes to ViewA.
            Assigner.TheAssigner.AssignById(m_outputHelper,
                new NetworkFunctionId(textEvent.TxtValue, m_regularity, m_regular, m_index,
                    AssignerFunctionLocation.Here));
        }
        else
        {
            PriroraAssert.Assert(false, "GotoSSFavouriteViewFunction.SelectedFavouriteDisplayChanged received unsupported value type for new Favourite: " + e);
        }
    }

    protected override void Input(ValueEventArgs e)
    {
        var switchEvent = (e as SwitchValueEventArgs);
        if (switchEvent != null)
        {
            // Switch input is forwarded only while the helper reports InputValid.
            if (m_outputHelper.InputValid)
            {
                m_outputHelper.Send(e);
            }
            // The LED follows the switch itself, on at Press and off at Release, whether or not
            // the input was forwarded; non-switch input is ignored without an assert.
            if (switchEvent.SwitchValue == SwitchEventType.Press)
            {
                SendToDisplays(LedValueEventArgs.On);
            }
            else if (switchEvent.SwitchValue == SwitchEventType.Release)
            {
                SendToDisplays(LedValueEventArgs.Off);
            }
        }
    }
}
