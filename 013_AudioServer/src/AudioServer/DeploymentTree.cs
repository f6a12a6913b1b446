/*
 * Exposes one block on a path as a routable DSP output source. The constructor hooks
 * FormatActivity to the resolver's previousLine event. When a notification names this object's
 * block, FormatActivity calls RaiseOutputSlotChanged for that leg. That method reads the current
 * slot through GetDspOutputSlot and passes it to OutputSlotChanged subscribers. DetachLine replays
 * the notification for every leg, and the event accessors update the shared handler field without
 * locks.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleRouting;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal class DeploymentTree : QueueContext,
                                    IDspSource
   {
      #region Constructors 
      internal DeploymentTree(int index, QueueContext.MethodProvider provider,
                         SelectionResolver resolver)
         : base(index, provider, resolver)
      {
         // Subscribing here means every previousLine notification from the resolver reaches
         // FormatActivity, which then filters for this object's own block.
         resolver.previousLine += 
				 FormatActivity;
      }
      #endregion
      /// <summary>
      /// Registers this object as routing source 0 on the fader block's toolbar. Nothing happens
      /// when the path has no fader block, or when that block is not a PageStack.
      /// </summary>
      public void OpenToolbox()
      {
         var toolbar = versionInitialized.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock)
                       as PageStack;
         if (toolbar != null)
         {
            toolbar.BatchBuildToolbar. RegisterRoutingSource(this, 0);
         }
      }
      /// <summary>
      /// A notification matches in one of two ways. With a block type, it matches only when
      /// namesList is reasonCount, the type equals rootNames and blockIndex equals activeReason.
      /// Without a type, it matches when namesList is syncObjectLength and the index matches. A
      /// matching notification whose leg is at or beyond NumLegs() is dropped, so subscribers only
      /// hear about legs this source has.
      /// </summary>
      public void FormatActivity(MenuItemEventArgs path, Path.ProcessingBlockType? blockType,
                                               int blockIndex, int leg)
      {
         var match = false;
         if (blockType.HasValue)
         {
            if (  namesList == QueueContext.StubScope.reasonCount
                && blockType.Value == rootNames &&
                blockIndex == activeReason)
            {
               match = true;
            }
         }
         else
         {
            if (  namesList == QueueContext.StubScope.syncObjectLength
               && blockIndex == activeReason )
            {
               match = true;
            }
         }
         if (match && leg < NumLegs())
         {
            RaiseOutputSlotChanged(leg);
         }
      }
      /// <summary>
      /// outputSlot is preset to SILENCE, so a caller that ignores the false result still gets
      /// silence when no block exists for the leg. Otherwise the block's EditContext supplies both
      /// the slot and the result for activeReason.
      /// </summary>
      public bool GetDspOutputSlot(out int outputSlot, int leg = 0)
      {
         var matches = false;
         outputSlot = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
         var block  = SelectBookmark(leg);
         if (block == null)
         {
                       QueueContext.sessionPosition.TraceEvent(TraceEventType.Error, 0, "GetOutputSlot: Failed to find block {0} for leg {1} of master path {2}", new object[] {rootNames, leg, versionInitialized});
         }
         else
         {
            matches = block.EditContext(out outputSlot, activeReason);
         }
         return matches;
      }
      public event EventHandler<DspSlotEventArgs>
         OutputSlotChanged
      {
         // Lock-free add: take a snapshot of the handler field, combine the new handler with it,
         // and store the result only if the field still holds that snapshot. If another thread
         // changed the field in between, CompareExchange returns the newer value and the loop
         // retries from it, so no concurrent subscription is lost.
         add
         {
            EventHandler<DspSlotEventArgs> originalHandler;
            EventHandler<DspSlotEventArgs> currentHandler =
               outputSlotChanged;
            do
            {
               originalHandler = currentHandler;
               var toVarIfNotNull = (EventHandler<DspSlotEventArgs>) Delegate.Combine(originalHandler, 
                                                                                      value);
               currentHandler =
                  System.Threading.Interlocked.CompareExchange(
                                                               ref outputSlotChanged, toVarIfNotNull,
                                                               originalHandler);
            }
            while ((object) currentHandler != (object) originalHandler);
         }
         // Same compare-and-retry loop as add, using Delegate.Remove so a concurrent add or remove
         // is not overwritten.
         remove
         {
            EventHandler<DspSlotEventArgs> originalHandler;
            EventHandler<DspSlotEventArgs> currentHandler =
               outputSlotChanged;
            do
            {
               originalHandler = currentHandler;
               var toVarIfNotNull = (EventHandler<DspSlotEventArgs>) Delegate.Remove(originalHandler, 
                                                                                     value);
               currentHandler =
                  System.Threading.Interlocked.CompareExchange(
                                                               ref outputSlotChanged, toVarIfNotNull,
                                                               originalHandler);
            }
            while ((object) currentHandler != (object) originalHandler);
         }
      }
      /// <summary>
      /// The field is copied to a local first, so an unsubscribe between the null check and the
      /// call cannot cause a null invocation. The slot is only queried when someone is listening,
      /// and subscribers receive SILENCE if the leg's block is missing.
      /// </summary>
      private void RaiseOutputSlotChanged(int leg)
      {
         // ReSharper disable ExplicitCallerInfoArgument
         EventHandler<DspSlotEventArgs> outputObserversChanged = 
            outputSlotChanged;
         if (outputObserversChanged != null)
         {
            GetDspOutputSlot(out var output, 
                              leg);
            outputObserversChanged(
                                        this,
                                        new DspSlotEventArgs(leg, output));
         }
      }
      /// <summary>
      /// Sends one notification per leg, for example legs 0 and 1 when NumLegs() is 2, so listeners
      /// can re-read each slot.
      /// </summary>
      protected override void DetachLine()
      {
         for (var leg = 0; leg < NumLegs(); leg++)
         {
            RaiseOutputSlotChanged(leg);
         }
      }
      /// <summary>
      /// The regularity is first reduced to its master regularity, and the result of
      /// DeleteConnection is built from that. Each returned DSP becomes a NamedRoutePoint of its
      /// nameToken and syncObjectLength, with 0 as the third argument.
      /// </summary>
      public static NamedRoutePoint[] CloneMethod(AssignerRegularity regularity)
      {
         // Generate a list of all the DSPs that are using the specified path.
         return (
                DeleteConnection((AssignerRegularityHelper.IsMasterRegularity(regularity)
                                               ? regularity
                                               : AssignerRegularityHelper.GetMasterRegularity(regularity )))
                    
                    .Select(dsp => new NamedRoutePoint (dsp.nameToken, dsp.syncObjectLength, 0)).ToArray());
      }
      /// <summary>
      /// Backing field for OutputSlotChanged, written only through the compare-exchange accessors.
      /// </summary>
      private EventHandler<DspSlotEventArgs>
         outputSlotChanged;
   }
}
