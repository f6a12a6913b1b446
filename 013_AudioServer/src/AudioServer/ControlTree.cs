/*
 * Contract of two parameterless methods, one returning a boolean.
 */
namespace AudioServer;

internal interface ControlTree
{
    bool SortMenu();
    void ProcessControl();
}
