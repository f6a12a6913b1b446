/*
 * Contract of two parameterless void methods; it is an interface, not an EventArgs subclass.
 */
namespace AudioServer;

internal interface RegistryEventArgs
{
    void TestToolbar();
    void SelectIcon();
}
