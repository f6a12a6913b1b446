/*
 * Validates and converts requested processing orders for an EmulatorTree. AssignerAction accepts a
 * request only when it is a ProcessingOrderValueEventArgs with the same element count as the
 * owning function's initial order and contains every initial element; otherwise it logs an error
 * and sets ignoreAction. CollatePrepareData copies the initial order into the prepare data as the
 * valid elements before the base runs. ConvertToOutput pairs the displayed order with the
 * context's unchecked emulators, and all failures are logged to one shared trace source.
 */
using PRIRORA.UtilsLib;

namespace AudioServer
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using PRIRORA.GenericFunctionLib;
   using PRIRORA.NetworkTypes;
   using PRIRORA.Severity;

   /// <summary>
   /// Generic Assigner function for Processing Order.
   /// </summary>
   internal class ResourceToken : GenericAssignerFunction
   {
      /// <summary>
      /// The owner is typed as EmulatorTree, and the value is displayed as a processing order with
      /// unknown units.
      /// </summary>
      public ResourceToken( string functionToken, AssignerRegularity notifyLevel, int dispatchOrder, int dispatchDepth, string[] requestWithoutControlTokenHandling, EmulatorTree parentFunc ) 
         : base( functionToken, notifyLevel, dispatchOrder, dispatchDepth, DisplayAs.DisplayAsProcessingOrder, requestWithoutControlTokenHandling, parentFunc, DisplayUnits.DisplayUnitsUnknown )
      {
      }
      /// <summary>
      /// Static, so every instance logs through the same trace source.
      /// </summary>
      static readonly SeverityTraceSource _restrictedLog = new SeverityTraceSource( "ProcessingOrderGenericAssignerFunction" );

      /// <summary>
      /// Checks that the requested processing order holds exactly the elements of the initial value;
      /// otherwise the action is ignored.
      /// </summary>
      public override ValueEventArgs AssignerAction( ValueEventArgs currentDisplayValue,
                                                     ValueEventArgs currentUngroupedValue, 
                                                     ValueEventArgs linkedRawInputVal,
                                                     out bool ignoreAction )
      {
         // Defaults to accepting the request; each failed check below sets it to true.
         ignoreAction = false;
         ProcessingOrderValueEventArgs incomingTree = linkedRawInputVal as ProcessingOrderValueEventArgs;
         if ( incomingTree == null )
         {
            _restrictedLog.TraceEvent( TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a ProcessingOrderValueEventArgs" );
            ignoreAction = true;
         }
         else
         {
            ProcessingOrderValueEventArgs masterTree = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
            if ( null == masterTree )
            {
               _restrictedLog.TraceEvent( TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder" );
               ignoreAction = true;
            }
            else if ( masterTree.ProcessingOrder.Count != incomingTree.ProcessingOrder.Count )
            {
               _restrictedLog.TraceEvent( TraceEventType.Error, 0, "Requested Processing Order has wrong number of elements: {0}", incomingTree.ProcessingOrder.Count );
               ignoreAction = true;
            }
            else if ( masterTree.ProcessingOrder.Except( incomingTree.ProcessingOrder ).Count() != 0 )
            {
               _restrictedLog.TraceEvent( TraceEventType.Error, 0, "Requested Processing Order has invalid elements: {0}", incomingTree );
               ignoreAction = true;
            }
         }
         // The incoming value is returned even when ignored, and it is null when the input had
         // another type.
         return incomingTree;
      }

      /// <summary>
      /// Override CollatePrepareData to supply the valid elements taken from the function's initial processing order.
      /// </summary>
      protected override void CollatePrepareData()
      {
         // PrepareData is created on first use and reused afterwards.
         if( null == PrepareData )
         {
            PrepareData = new ProcessingOrderPrepareEventArgs();
         }
         ProcessingOrderPrepareEventArgs prep = PrepareData as ProcessingOrderPrepareEventArgs;
         // An existing PrepareData of another type leaves prep null and trips this assertion.
         PriroraAssert.Assert( null != prep );
         ProcessingOrderValueEventArgs val = GenericFunction.InitValue as ProcessingOrderValueEventArgs;
         if ( null == val )
         {
            _restrictedLog.TraceEvent( TraceEventType.Error, 0, "genericFunc's InitValue isn't a ProcessingOrder" );
         }
         else
         {
            // A new list is built, so later changes to ValidElements do not alter the initial
            // order's list; if InitValue is not a processing order, ValidElements is left as it
            // was.
            prep.ValidElements = new List<ProcessingOrderElement>( val.ProcessingOrder );
         }
         // The base runs last, after ValidElements is set.
         base.CollatePrepareData();
      }

      /// <summary>
      /// Converts the processing order to a display value that also carries the unchecked emulators.
      /// </summary>
      /// <param name="currentDisplayVal">The raw value of the function, converted to the display domain if needed.</param>
      /// <param name="currentUngroupedVal">The raw value of the function, converted to the ungrouped domain if needed.</param>
      /// <param name="currentVal">The current value in the output domain.</param>
      public override ValueEventArgs ConvertToOutput( ValueEventArgs currentDisplayVal,
                                                      ValueEventArgs currentUngroupedVal, 
                                                      ValueEventArgs currentVal )
      {
         ValueEventArgs outVal;
         ProcessingOrderValueEventArgs display = currentDisplayVal as ProcessingOrderValueEventArgs;
         // Values of other types, and owners that are not an EmulatorTree, are logged and returned
         // unchanged as the output.
         if ( null == display )
         {
            _restrictedLog.TraceEvent( TraceEventType.Error, 0, "ConvertToOutput asked to display value of unsupported type {0}.", currentDisplayVal.GetType() );
            outVal = currentDisplayVal;
         }
         else
         {
            EmulatorTree contourAssembly = GenericFunction as EmulatorTree;
            if ( null == contourAssembly )
            {
               _restrictedLog.TraceEvent( TraceEventType.Error, 0, "ConvertToOutput called but GenericFunction isn't ProcessingOrderFunction ({0}).", GenericFunction.GetType() );
               outVal = currentDisplayVal;
            }
            else
            {
               // The HashSet copies the context's unchecked emulators at this moment and collapses
               // duplicates, so later changes to that collection do not affect this output.
               outVal = new ProcessingOrderDisplayValueEventArgs( display, new HashSet<ProcessingOrderElement>( contourAssembly.DisposeContext.UncheckEmulator ) );
            }
         }
         return outVal;
      }        
   }
}
