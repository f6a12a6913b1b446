/*
 * Contract with two index-based boolean methods and two integer properties; ToggleConnection's
 * value defaults to 0.
 */
namespace AudioServer;

internal interface ControlInvoker
{
    bool ViewEditor(int index, double value);
    bool ToggleConnection(int index, int value = 0);

    int NumInputs { get; }
    int AttachFile { get; }
}
