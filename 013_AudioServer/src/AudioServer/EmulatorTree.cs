/*
 * Holds a processing order, a list of ProcessingOrderElement, as a generic function backed by an
 * OutlineContext. The order given at construction is the reference set: RestrictValue repairs
 * requested orders against it, and the ResourceToken assigner validates requests. UpdateHardware
 * hands the current order to the context's NavigateVector. Live and Broadcast families also get
 * legacy load-only showfile storage.
 */
namespace AudioServer
{
   using System.Collections.Generic;
   using System.Linq;
   using PRIRORA.GenericFunctionLib;
   using PRIRORA.NetworkTypes;
   using PRIRORA.NetworkTypes.Enums;
   using Options;

   /// <summary>
   /// Generic function for Emulators
   /// </summary>
   internal class EmulatorTree : GenericFunction
   {
      private readonly OutlineContext _implementOutlineContext;
      private readonly IReadOnlyList<ProcessingOrderElement> _storedTreeData;

      public EmulatorTree( string contextToken, AssignerRegularity notifyLevel, int dispatchOrder, int dispatchDepth, ProcessingOrderValueEventArgs initialValue, OutlineContext implementOutlineContext )
        : base( initialValue, false )
      {
         // The initial order is the fixed reference set that RestrictValue compares every
         // requested order against.
         _storedTreeData = initialValue.ProcessingOrder;
         _implementOutlineContext = implementOutlineContext;

         SetFunctions( new ResourceToken( contextToken, notifyLevel, dispatchOrder, dispatchDepth, _requestWithoutControlTokenHandling, this ),
                       new SnapshotStorageGenericStorage( this, implementOutlineContext.AutoSection ),
                       new LinkToMasterSlaveGenericGrouping(this)
                       );
         if (Options.IsLiveFamily || Options.IsBroadcastFamily)
            new LegacyLoadOnlyShowfileStorageGenericStorage(this);

      }
      /// <summary>
      /// Static fields are initialized before any instance constructor runs, so this array is ready
      /// when the constructor passes it to ResourceToken even though it is declared later.
      /// </summary>
      private static readonly string[] _requestWithoutControlTokenHandling = { "Ordr" };

      /// <summary>
      /// The state of the function. A processing order.
      /// </summary>
      public ProcessingOrderValueEventArgs ChangePage
      {
         get
         {
            return (ProcessingOrderValueEventArgs)CurrentValue;
         }
      }

      public OutlineContext DisposeContext
      {
         get { return _implementOutlineContext; }
      }

      protected override void UpdateHardware()
      {
         _implementOutlineContext.NavigateVector( ChangePage.ProcessingOrder );
      }

      /// <summary>
      /// A requested processing order that differs in length from the reference set or lacks any of
      /// its elements is rebuilt, while other value types and complete orders pass through
      /// unchanged. Intersect keeps the request's order and drops duplicates and unknown elements,
      /// then the missing reference elements are appended in reference order. Example: reference
      /// [A,B,C] and request [C,X,A] have the same count, but the request lacks B, so the result is
      /// [C,A,B].
      /// </summary>
      protected override ValueEventArgs RestrictValue( ValueEventArgs requestedVal )
      {
         ValueEventArgs result = requestedVal;
         var incoming = requestedVal as ProcessingOrderValueEventArgs;
         if( null != incoming )
         {
            var mine = incoming.ProcessingOrder;
            if( mine.Count != _storedTreeData.Count
                || _storedTreeData.Except( mine ).Any() )
            {
               // First move all the valid elements, then move all the missing ones.
               ProcessingOrderElement[] reordered = mine.Intersect( _storedTreeData ).ToArray();
               result = new ProcessingOrderValueEventArgs( reordered.Concat( _storedTreeData.Except( reordered ) ).ToList() );
            }
         }
         return result;
      }
   }
}
