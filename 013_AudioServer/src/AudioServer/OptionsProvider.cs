/*
 * Contract with one void method that takes a boolean flag.
 */
namespace AudioServer;

internal interface OptionsProvider
{
    void AllocateOptions(bool enabled);
}
