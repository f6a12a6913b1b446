/*
 * Shows the slave paths of the formatter as a path list. CleanAspect, called from
 * GroupStack.UpdateFunctions, converts each entry of the formatter's InsertPath into a PathId of
 * its Regularity and Regular. It then sends the whole list to the private SlavesFunction's
 * displays. That function is display-only, and any input it receives is logged as an error.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal class OutlineManager
   {
      public OutlineManager ( string name, AssignerRegularity regularity, int index,
                              int subIndex, GroupStack functions )
      {
         this.functions = functions;

         slavesFunction = new SlavesFunction(
				 name, regularity, index,
            subIndex);
      }
      #region ControlLogic
      /// <summary>
      /// Builds a new list on each call, so the display always gets the full current set. An empty
      /// InsertPath sends an empty list.
      /// </summary>
      public void CleanAspect()
      {
         var pathIds =
            functions.BatchBuildEmulator.InsertPath.Select(m => new PathListValueEventArgs.PathId(m.Regularity, m.Regular)).ToList();
         slavesFunction.SendToDisplays(new PathListValueEventArgs(pathIds));
      }
      #endregion

      /// <summary>
      /// Starts with an empty PathListValueEventArgs until the first CleanAspect runs.
      /// </summary>
      private class SlavesFunction : AssignerFunction
      {
         public SlavesFunction ( string name, AssignerRegularity regularity, int index,
                                  int subIndex )
            : base(name, regularity, index, subIndex,
                   DisplayAs.DisplayAsPathList, new PathListValueEventArgs())
         {
            AddLegends(legends);
         }
         private static readonly string[] legends = new string[]
                                                                     {
                                                                        "Slaves"
                                                                     };

         /// <summary>
         /// Input is not supported, so it is only traced as an error and never applied.
         /// </summary>
         protected override void Input(ValueEventArgs e)
         {
            GroupStack.nameToken.TraceEvent(TraceEventType.Error, 0, "PathFormatSlavesFunction received Input {0}", new object[] {e});
         }
      }
      private readonly GroupStack functions;
      private readonly SlavesFunction slavesFunction;
   }
}
