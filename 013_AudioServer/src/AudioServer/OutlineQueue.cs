/*
 * Contract with one void method that takes an integer index.
 */
namespace AudioServer;

internal interface OutlineQueue
{
    void ExitPlugin(int index);
}
