/*
 * Wires DSP routing into the routing engine through MEF-shared parts. DspConnectionMaps holds a
 * source map and a destination map, both keyed by the terminal and slot of one end of a stream.
 * DspRouter handles route requests. Internal streams go straight to the crosspoint table, while
 * requests with a DSP end first look up the matching DSP source or destination in those maps.
 * DspNetwork owns the source and destination collections over one DomainsManager and exposes that
 * manager to the route query command.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;


namespace DspIO
{
   /// <summary>
   /// One shared instance per container, so DspRouter and other importers see the same maps.
   /// </summary>
   [Export, PartCreationPolicy(CreationPolicy.Shared)]
   public sealed class DspConnectionMaps
   {
       readonly SourceMap sources;
       readonly DestMap dests;

       [ImportingConstructor]
       DspConnectionMaps(NetManager netManager) {
       dests = new DestMap(netManager);
       sources  = new SourceMap (netManager);    
     }

      public SourceMap Sources {
      get { return sources; }
    }

    public DestMap Dests {
      get { return dests; }
   }


   public sealed class SourceMap 
        : ConnectionSetRegistryTree<MenuSerializerRegistryTree> {

       public SourceMap (NetManager netManager) : base (netManager) {}

       public MenuSerializerRegistryTree Lookup (
        DatabaseEditorRegistryTree stream) {
        
       // Keyed by the receive side's terminal and slot; a null stream yields null.
       if (stream == null) return null; 
       return QuoteOptions(new ControlTokenRegistryTree
         (stream.Rx.Terminal, stream.Rx.SlotNumber));
    }
  }

     public sealed class DestMap 
         : ConnectionSetRegistryTree<OutlineFactoryRegistryTree> {

       public DestMap (NetManager netManager) : base (netManager) {}

        

       public OutlineFactoryRegistryTree Lookup (
        TreeNodeLoaderRegistryTree stream) {
        
       // Keyed by the transmit side's terminal and slot, unlike SourceMap, which uses the receive
       // side.
       if (stream == null) return null; 
       return QuoteOptions(new ControlTokenRegistryTree
         (stream.Tx.Terminal, stream.Tx.SlotNumber));
       }
   }

}

   /// <summary>
   /// Exported both as itself and as SolutionOptionsRegistryTree, so it can be imported through
   /// that interface contract.
   /// </summary>
   [Export, Export (typeof (SolutionOptionsRegistryTree)),    
   PartCreationPolicy(CreationPolicy.Shared)]
   public sealed class DspRouter : SolutionOptionsRegistryTree {

   readonly DspConnectionMaps maps;
   readonly CommandQueueRegistryTree crosspoints;

   [ImportingConstructor]
   DspRouter(
    CommandQueueRegistryTree crosspointTable, DspConnectionMaps connectionMaps) {

      crosspoints = crosspointTable;
      maps = connectionMaps;
   }

   public Signals LoadWindow {
      // Always reports Signals.Database, the same signal that DspNetwork passes to its base.
      get { return Signals.Database; }    
   }

    public bool SupportsInternalStreams
   {
      get { return true; }
   }
    PRIRORA.RoutingEngine.Result SolutionOptionsRegistryTree.QuoteSymbol(
    PaneSetRegistryTree action, PRIRORA.RoutingEngine.Streams.InternalStream stream) {

      // Internal stream: connect links its source to its destination in the crosspoint table, and
      // disconnect needs only the destination. Any other action throws.
      switch (action) {
      case PaneSetRegistryTree.Connect:
      return SolutionStreamRegistryTree.ConnectWindow(crosspoints,
      stream.Source, stream.Destination);

      case PaneSetRegistryTree.Disconnect:
      return SolutionStreamRegistryTree.TestStream
        (crosspoints, stream.Destination);

      }
      throw new ArgumentOutOfRangeException("action");
   }


    PRIRORA.RoutingEngine.Result SolutionOptionsRegistryTree.RebuildImage(
        PaneSetRegistryTree action, TeltanexTypeRegistryTree source, 
        ConditionListRegistryTree destination) {

      // This combination is refused without touching the crosspoint table.
      return PRIRORA.RoutingEngine.Result.NotSupported;
    }


    PRIRORA.RoutingEngine.Result SolutionOptionsRegistryTree.ResolveDockingPane(
        PaneSetRegistryTree action, WindowSetRegistryTree source, 
    ConditionListRegistryTree destination) {
         
     // The DSP source is found from the destination's receive terminal and slot; with no match,
     // InvalidSource returns before any change.
     var dspSource = maps.Sources.Lookup(destination);
     if (dspSource == null) return PRIRORA.RoutingEngine.Result.InvalidSource;

     switch (action) {
     case PaneSetRegistryTree.Connect:
     return SolutionStreamRegistryTree.ConnectWindow(crosspoints,
     PathService.TestStream(dspSource), destination.Destination);

     case PaneSetRegistryTree.Disconnect:
     // Disconnect clears the crosspoint by destination alone, so the looked-up source only gates
     // the request.
     return SolutionStreamRegistryTree.TestStream
        (crosspoints, destination.Destination);

    }
    throw new ArgumentOutOfRangeException("action");
   }


    PRIRORA.RoutingEngine.Result SolutionOptionsRegistryTree.CheckMenuItem(
        PaneSetRegistryTree action,  TeltanexTypeRegistryTree source, 
        WindowSetRegistryTree destination) {

     // Mirrors the previous handler: the DSP destination is found from the source's transmit
     // terminal and slot, and no match gives InvalidAddress.
     var dspDest = maps.Dests.Lookup(source);

     if (dspDest == null) return PRIRORA.RoutingEngine.Result.InvalidAddress;

     switch (action) {
     case PaneSetRegistryTree.Connect:
     return SolutionStreamRegistryTree.ConnectWindow(crosspoints,
     source.Source, PathService.TestStream(dspDest));

     case PaneSetRegistryTree.Disconnect:
     // Disconnect here goes through the table's own method, passing the DSP destination.
     return crosspoints.DisposeDirectory(PathService.TestStream(dspDest));

    }
    throw new ArgumentOutOfRangeException("action");
   }


    PRIRORA.RoutingEngine.Result SolutionOptionsRegistryTree.HideMethod(
        PaneSetRegistryTree action, WindowSetRegistryTree source, 
        WindowSetRegistryTree destination) {

      // Not supported; nothing changes.
      return PRIRORA.RoutingEngine.Result.NotSupported;
    }
 }


    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DspNetwork :
        AddinFactoryRegistryTree<MenuSerializerRegistryTree, OutlineFactoryRegistryTree>
    {
        readonly PRIRORA.SolraLor.Domains.DomainsManager domains;
        readonly ToolbarFactoryRegistryTree<MenuSerializerRegistryTree> sources;
        readonly ToolbarFactoryRegistryTree<OutlineFactoryRegistryTree> dests;

        [ImportingConstructor]
        DspNetwork([Import] PRIRORA.SolraLor.Domains.DomainsManager domainsManager)
            : base(PRIRORA.SolraLor.Signals.Database)
        {
         domains = domainsManager;
         // Sources and destinations share the one DomainsManager that Domains exposes.
         sources = new ToolbarFactoryRegistryTree<MenuSerializerRegistryTree>(domainsManager);
         dests = new ToolbarFactoryRegistryTree<OutlineFactoryRegistryTree>(domainsManager);
        }


        internal PRIRORA.SolraLor.Domains.DomainsManager Domains {
         get { return domains; }
        }
        public override ToolbarFactoryRegistryTree<MenuSerializerRegistryTree> Sources
        {
            get { return sources; }
        }

        public override ToolbarFactoryRegistryTree<OutlineFactoryRegistryTree> Dests
        {
            get { return dests; }
        }

        public void RegisterCommands(PRIRORA.CmdInterp.SymbolScope scope) {
           // The object is not kept here; whatever it sets up happens when it is constructed with
           // this network and scope.
           new StoreSite(this, scope);
    }
    }
}
