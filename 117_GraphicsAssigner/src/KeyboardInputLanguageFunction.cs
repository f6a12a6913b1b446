/*
 * Text function for the keyboard input language, starting at "en-GB" and exposed as
 * KeyboardInputLanguage with short name KIL, console storage and no grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

public class KeyboardInputLanguageFunction : TextGenericFunction
{
    private static readonly SeverityTraceSource Severity = new SeverityTraceSource("KeyboardInputLanguageFunction");

    public KeyboardInputLanguageFunction(AssignerRegularity regularity, int regular, int index)
        : base(new TextValueEventArgs("en-GB"), false)
    {
        SetFunctions(
            new TextGenericAssignerFunction("KeyboardInputLanguage", regularity, regular, index, new string[] { "KIL" }, this),
            new ConsoleStorageGenericStorage(this),
            new NoGenericGrouping(this)
        );
    }

    /// <summary>
    /// The hardware update only traces the current value at Information level; nothing else here
    /// applies it.
    /// </summary>
    protected override void UpdateHardware()
    {
        Severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Current Input Language is {0}", CurrentTextValue.ToDisplayString());
    }
}
