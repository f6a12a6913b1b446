/*
 * Runs at server bootstrap and, in its constructor, traces itself and then builds and opens the
 * service of every exported IDescribesService in turn. Importing NetManagerComponent makes MEF
 * create that shared part first, so its static Instance is set before any descriptor is processed.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
		[Export(typeof(IServerBootstrapComponent))]
internal sealed class ServicesBootstrapper: IDisposable, IServerBootstrapComponent
{
	[ImportingConstructor]
	private ServicesBootstrapper(NetManagerComponent netManagerComponent, [ImportMany]IEnumerable<IDescribesService> serviceDescriptors) {
		TraceConstruction();
		foreach (IDescribesService serviceDescriptor in serviceDescriptors) {
			serviceDescriptor.BuildAndOpenManagedService();
		}
	}
	public void TraceConstruction() {
		ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
	}
	public void Dispose() {
		Dispose(true);
	}
	private void Dispose(bool disposing) {
	}
}
}
