/*
 * Contract with a single parameterless void method and nothing else.
 */
namespace AudioServer;

internal interface ViewTable
{
    void PublishActivator();
}
