/*
 * Opens every exported service when MEF builds this component. The NetManagerProvider argument is
 * never used, but importing it makes MEF build the provider, and so set Instance, before any
 * service is opened.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class ServiceBootstrapper : PRIRORA.UtilsLib.DisposableObject, IServerBootstrapComponent
	{
		[ImportingConstructor]
		ServiceBootstrapper( NetManagerProvider netManagerProvider, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors )
		{
			// Each descriptor is opened in the order MEF gives, and an exception from one stops
			// the rest from being opened.
			foreach( IDescribesService serviceDescriptor in serviceDescriptors )
				serviceDescriptor.BuildAndOpenManagedService();
		}
	}
}
