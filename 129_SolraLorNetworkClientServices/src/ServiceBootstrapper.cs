/*
 * Opens every exported service at startup: MEF supplies all IDescribesService exports, and the
 * constructor builds and opens each one. Requiring NetManagerProvider as a parameter makes sure
 * its static Instance is set before any service reads it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.RemotingFramework;
namespace PRIRORA.SolraLor.NetworkClientServices
{
#pragma warning disable 1591
	[Export( typeof( IServerBootstrapComponent ) )]

#pragma warning restore 1591
	internal sealed class ServiceBootstrapper : DisposableObject, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private ServiceBootstrapper( NetManagerProvider netManagerProvider,
		                                [ImportMany] IEnumerable< IDescribesService > serviceDescriptors )
		{
			foreach ( var service in serviceDescriptors )
				service.BuildAndOpenManagedService();
		}
	}
}
