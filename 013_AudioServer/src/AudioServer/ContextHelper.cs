/*
 * Exposes a PathProcessingLocation enum value as a generic function tied to one processing order
 * element of an OutlineContext. The constructor passes the initial value and severity table to the
 * base. It then installs an enum assigner built from the dispatch parameters, snapshot storage in
 * the context's AutoSection and master/slave grouping. When the base asks for a hardware update,
 * the call goes to the context with that fixed element.
 */
namespace AudioServer
{
   using System.Collections.Generic;
   using PRIRORA.GenericFunctionLib;
   using PRIRORA.NetworkTypes;
   using PRIRORA.NetworkTypes.Enums;
   using PRIRORA.Severity;
   using PRIRORA.RalneRen;
   using PRIRORA.UtilsLib;

    internal class ContextHelper : EnumGenericFunction<PathProcessingLocation>
    {
       private readonly OutlineContext _addContextHelper;
       private readonly ProcessingOrderElement _contextIdOrdElem;

       public ContextHelper( string contextToken, 
                             AssignerRegularity notifyLevel,
                             int dispatchOrder,
                             int dispatchDepth,
                             string[] requestedDispatchState,
                             EnumValueEventArgs<PathProcessingLocation> initialValue,
                             OutlineContext addContextHelper,
                             ProcessingOrderElement contextIdOrdElem,
                             IEnumerable<PathProcessingLocation> initialSeverityTable )
             : base( initialValue, initialSeverityTable, false )
       {
          // Both fields are fixed at construction, so every hardware update of this instance
          // targets the same context and element.
          _contextIdOrdElem = contextIdOrdElem;
          _addContextHelper = addContextHelper;
          // The assigner gets this object as its owner and shows the value as an enum;
          // addContextHelper is dereferenced here for AutoSection, so it must not be null.
          SetFunctions( new EnumGenericAssignerFunction<PathProcessingLocation>( contextToken,
                                                                                 notifyLevel,
                                                                                 dispatchOrder,
                                                                                 dispatchDepth,
                                                                                 requestedDispatchState,
                                                                                 this,
                                                                                 DisplayAs.DisplayAsEnum ),
                        new SnapshotStorageGenericStorage( this, addContextHelper.AutoSection ),
                        new LinkToMasterSlaveGenericGrouping( this ) );
       }

       protected override void UpdateHardware()
       {
          // Only the stored element is passed; this call does not hand the current enum value to
          // FindImage.
          _addContextHelper.FindImage( _contextIdOrdElem );
       }
    }
}
