/*
 * Declares two internal contracts. StubService exposes three events, three read-only
 * ComponentTree.Input properties and an UncheckStore method taking an int. SymbolManager exposes a
 * FormatComponent property and methods that return a nullable int, panner gains and a bool.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal interface StubService
  {
    event ComponentTree.Editor childSyncObjectAndparentLock;

    event ComponentTree.RegistryConverter containerHandle;

    event System.Action logHeader;

    ComponentTree.Input ExtractMenuItem { get; }

    ComponentTree.Input CheckAssembly { get; }

    ComponentTree.Input ClearMemory { get; }

    void UncheckStore(int activeSession);
  }

  internal interface SymbolManager
  {
    int? SortTextFile();

    PRIRORA.AudioServer.Common.AudioUtils.FormatComponent SaveDrive { get; }

    void RemoveToolbox();

    PRIRORA.AudioServer.Common.AudioUtils.IPannerGains Rebuild();

    bool CloneControl(AssignerRegularity activeSession, int parentLock);
  }
}
