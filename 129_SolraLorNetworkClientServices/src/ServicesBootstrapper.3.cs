/*
 * Opens every service whose descriptor is exported as IDescribesService, during its own
 * composition.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.UtilsLib.Composition;

    using PRIRORA.RemotingFramework;

    [Export(
        typeof(IServerBootstrapComponent))]
    internal sealed class ServicesBootstrapper :
        EphemeralObject,
        IServerBootstrapComponent
    {
        /// <summary>
        /// NetManagerAccessor is imported but unused in the body; requiring it makes composition
        /// build the accessor, setting Instance, before any service opens.
        /// </summary>
        [ImportingConstructor]
        private ServicesBootstrapper(
            NetManagerAccessor netManagerAccessor,
            [ImportMany] IEnumerable<IDescribesService> descriptors)
        {
            foreach (IDescribesService descriptor in descriptors)
            {
                ServiceDescriptorExtensions.BuildAndOpenManagedService(descriptor);
            }
        }
    }
}
