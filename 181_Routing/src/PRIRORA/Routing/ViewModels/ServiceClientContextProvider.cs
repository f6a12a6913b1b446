/*
 * Holds one context string given at construction and, on each call, builds a new
 * ServiceClientContext that pairs it with the caller's calling context.
 */
namespace PRIRORA.Routing.ViewModels
{
    public class ServiceClientContextProvider : IServiceClientContextProvider
    {
        public ServiceClientContextProvider(string serviceClientContext)
        {
            this._serviceClientContext = serviceClientContext;
        }

        public ServiceClientContext GetServiceClientContext(string callingContext)
        {
            return new ServiceClientContext(this._serviceClientContext, callingContext, null);
        }

        private readonly string _serviceClientContext;
    }
}
