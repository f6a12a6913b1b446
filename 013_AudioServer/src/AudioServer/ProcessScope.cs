/*
 * Represents one block on a path as a DSP routing destination. OpenToolbox registers it with the
 * path's TemplateOptions, fader-toolbar and offline-status blocks where they exist. MakeInputRoute
 * connects an input slot to the leg's block, and ClearInputRoute does the same with SILENCE. The
 * static methods turn inherited DSP collections into NamedRoutePoint arrays.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleRouting;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal class ProcessScope : QueueContext,
                                  IDspDest
   {
      public ProcessScope(int index, QueueContext.MethodProvider provider, SelectionResolver resolver)
         : base(index, provider, resolver)
      {
         
      }


      /// <summary>
      /// TemplateOptions registration only happens when namesList is reasonCount, using the
      /// rootNames block and activeReason. Fader and offline-status registration are attempted in
      /// every case. Offline-status registration also requires HasOfflineIoIndication, and each
      /// step is skipped when its block is absent or has a different type.
      /// </summary>
      public void OpenToolbox()
      {
         if (namesList == QueueContext.StubScope.reasonCount)
         {
            var options = versionInitialized.GetProcessingBlock(rootNames) as TemplateOptions;
            if (options != null)
            {
               options.InsertTextFile(activeReason, this);
            }
         }
         var toolbar = versionInitialized.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock)
                       as PageStack;
         if (toolbar != null)
         {
            toolbar.BatchBuildToolbar. RegisterRoutingDest(this, 0);
         }
         var ioControl = versionInitialized.GetProcessingBlock(Path.ProcessingBlockType.RoutedOfflineStatusBlock) as
                         Condition;
         if (ioControl != null && Options.Options.HasOfflineIoIndication)
         {
           ioControl.ToggleSymbol.RegisterRoutingDest(this, 0);
         }
      }
      /// <summary>
      /// Returns false and logs an error when the leg has no block. Otherwise the block's
      /// ToggleConnection result for activeReason is returned. Overrides change ClearInputRoute
      /// too, because it calls this method.
      /// </summary>
      public virtual bool MakeInputRoute(int inputSlot, int leg = 0)
      {
         var routed = false;
         var block  = SelectBookmark(leg);
         if (block == null)
         {
                 QueueContext.sessionPosition.TraceEvent(TraceEventType.Error, 0, "MakeInputRoute: Failed to find block {0} for leg {1} of master path {2}", new object[] {rootNames, leg, versionInitialized});
         }
         else
         {
            routed = block.ToggleConnection(inputSlot, activeReason);
         }
         return routed;
      }

      /// <summary>
      /// Routing SILENCE is how a leg's input is cleared.
      /// </summary>
      public bool ClearInputRoute(int leg = 0)
      {
         return ( MakeInputRoute(PRIRORA.AudioEngineLib.FixedRoutes.SILENCE, leg) );
      }

      /// <summary>
      /// Like the source-side CloneMethod, the regularity is first reduced to its master, and here
      /// IncreasePage supplies the DSPs.
      /// </summary>
      public static NamedRoutePoint[] CloneMethod( AssignerRegularity regularity)
      {
         // Generate a list of all the DSPs that are using the specified path.
         return ( IncreasePage(
                                                        ( AssignerRegularityHelper.
                                                            IsMasterRegularity(regularity)
                                                             ? regularity
                                                             : AssignerRegularityHelper.
                                                                  GetMasterRegularity(regularity) )).Select(
                                                                                                           dsp =>
                                                                                                           new NamedRoutePoint
                                                                                                              (dsp.nameToken, dsp.syncObjectLength, 0)).ToArray() );
      }
      /// <summary>
      /// Same NamedRoutePoint mapping, applied to the inherited previousNode collection.
      /// </summary>
      public static NamedRoutePoint[] OrderStub()
      {
         return ( previousNode.Select(dsp => new NamedRoutePoint(dsp.nameToken, dsp.syncObjectLength, 0)).ToArray() );
      }
      /// <summary>
      /// Same mapping, applied to urlID.
      /// </summary>
      public static NamedRoutePoint[] CleanTemplate()
      {
         return ( urlID.Select(dsp => new NamedRoutePoint(dsp.nameToken, dsp.syncObjectLength, 0)).ToArray() );
      }
   }
}
