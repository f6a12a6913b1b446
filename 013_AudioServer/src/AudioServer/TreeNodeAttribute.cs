/*
 * Declares two parameterless calls returning a PaneInfo and a ControlInfo.
 */
namespace AudioServer
{
    interface TreeNodeAttribute
    {
        PaneInfo IncreaseAssistant();

        ControlInfo ShowToolbox();
    }
}
