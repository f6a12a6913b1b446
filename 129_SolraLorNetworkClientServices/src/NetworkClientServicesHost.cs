using PRIRORA.RemotingFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>Imports all exported service instances and initializes them (opens the wrappers).</summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class NetworkClientServicesHost : IDisposable, IServerBootstrapComponent
	{
		/// <summary>The composition constructor. Will initialize all service wrappers.</summary>
		/// <param name="nothing">Ignored - part of the plug-in dependency order.</param>
		/// <param name="wrappers">The service provider instances.</param>
		[ImportingConstructor]
		private NetworkClientServicesHost(NetworkClientServicesPlugin nothing, [ImportMany] IEnumerable<IDescribesService> wrappers)
		{
			// Each wrapper exported as IDescribesService is built and opened as the host is
			// created, so every service starts listening when the plug-in loads.
			TraceConstruction();
			// iterate over all service provider wrappers
			foreach (IDescribesService wrapper in wrappers)
			{
				// If one wrapper throws here, construction fails and the wrappers after it are
				// never opened.
				wrapper.BuildAndOpenManagedService();
			}
		}

		/// <summary>Traces the creation of the class instance.</summary>
		public void TraceConstruction()
		{
			((IServerBootstrapComponent) this).TraceConstructionExtension();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
		}
	}
}
