/*
 * Links the imported environments to browsing over the MEF part's lifetime. Once imports are
 * satisfied, each environment gets QuoteSymbol, and then the browser activity processor is
 * started. DetachToolbarAndTestStream reverses this: it stops the processor first, then calls
 * ResolveDockingPane on each environment. The processor is null when the host set a blank NIC
 * configuration, and then only the environment calls happen.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
  [Export(typeof (SymbolContextStubLoader))]
  internal sealed class PartitionTreeStubLoader : IPartImportsSatisfiedNotification, SymbolContextStubLoader
  {
    readonly TempestDanteEnvironment[] environments;
    readonly VectorTypeStubLoader browserActivityProcessor;

    [ImportingConstructor]
    PartitionTreeStubLoader([ImportMany] IEnumerable<TempestDanteEnvironment> environments,
      IProvidesBrowser browserProvider, ViewDesignerStubLoader interfaceConfiguration)
    {
      // Copied to an array, so startup, shutdown and the processor all use the same fixed set.
      this.environments = environments.ToArray();
      browserActivityProcessor =
        VectorTypeStubLoader.RebuildImage(browserProvider.Browser, interfaceConfiguration, this.environments);
    }

    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
      InitializeEnvironments();
      if (browserActivityProcessor != null)
        browserActivityProcessor.ResolveDockingPane();
    }

    public void DetachToolbarAndTestStream()
    {
      if (browserActivityProcessor != null)
        browserActivityProcessor.CheckMenuItem();
      ShutDownEnvironments();
    }

    void InitializeEnvironments()
    {
      foreach (var environment in environments)
        environment.QuoteSymbol();
    }

    void ShutDownEnvironments()
    {
      foreach (var environment in environments)
        environment.ResolveDockingPane();
    }
  }
}
