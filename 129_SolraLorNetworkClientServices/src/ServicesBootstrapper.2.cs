/*
 * Opens every exported remote service during composition. MEF calls the private importing
 * constructor with the shared NetManagerComponent and all IDescribesService descriptors, and each
 * descriptor is built and opened in turn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Composition;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class ServicesBootstrapper : IDisposable, IServerBootstrapComponent
  {
    [ImportingConstructor]
    private ServicesBootstrapper(NetManagerComponent netManagerComponent, [ImportMany] IEnumerable<IDescribesService> serviceDescriptors)
    {
      this.TraceConstruction();


      foreach (var d in serviceDescriptors) PRIRORA.RemotingFramework.ServiceDescriptorExtensions.BuildAndOpenManagedService(d);
    }


    public void TraceConstruction() => PRIRORA.UtilsLib.Composition.ServerBootstrapComponentExtensions.TraceConstructionExtension(this);

    public void Dispose() => Dispose(true);
    private void Dispose(bool disposing) { }
  }
}
