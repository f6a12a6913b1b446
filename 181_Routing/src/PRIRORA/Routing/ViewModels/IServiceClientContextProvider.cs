/*
 * Declares the interface that supplies a service client context for a calling context.
 */
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace PRIRORA.Routing.ViewModels
{
    public interface IServiceClientContextProvider
    {
        ServiceClientContext GetServiceClientContext(string callingContext);
    }
}
