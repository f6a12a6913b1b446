using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   /// <summary>
   /// Connects the format-id assigner function to the owning GroupStack. Incoming input is parsed
   /// by the private FormatFunction, resolved with Format.FindById and passed through ChangeFormat
   /// to GroupStack.InsertEmulator. CleanAspect sends the current format id back to the displays,
   /// and SortVector sets the function's input validity.
   /// </summary>
   internal class TreeNodeEditor
   {
      public TreeNodeEditor ( string name, AssignerRegularity regularity, int index,
                              int subIndex, GroupStack functions )
      {
         this.functions = functions;

         formatFunction = new FormatFunction(
				 name, regularity, index,
            subIndex, this);
      }
      #region ControlLogic
      private void ChangeFormat(AudioUtils.Format format, bool attemptToAllocateDsp)
      {
         functions.InsertEmulator(format, attemptToAllocateDsp);
      }
      /// <summary>
      /// DeployCommand may be null, and in that case the id comes from whatever Format.GetFormatId
      /// returns for null.
      /// </summary>
      public void CleanAspect()
      {
         formatFunction.SendToDisplays(new FormatIdValueEventArgs(AudioUtils.Format.GetFormatId(functions.DeployCommand)));
      }
      public void SortVector(InputValidity validity)
      {
         formatFunction.SetInputValidity(validity, true);
      }
      #endregion

      /// <summary>
      /// Starts showing NoFormatId and marked InputValid.
      /// </summary>
      private class FormatFunction : AssignerFunction
      {
         public FormatFunction ( string name, AssignerRegularity regularity, int index,
                                  int subIndex, TreeNodeEditor owner )
            : base(name, regularity, index, subIndex,
                   DisplayAs.DisplayAsFormat, new FormatIdValueEventArgs(FormatId.NoFormatId),
                   InputValidity.InputValid)
         {
            AddLegends(legends);
            this.owner = owner;
         }
         private static readonly string[] legends = new string[]
                                                                     {
                                                                        "Fmt", "Format"
                                                                     };

         /// <summary>
         /// SetFormatValueEventArgs is tested first, so its AttemptToAllocateDsp flag is used when
         /// present. A plain FormatIdValueEventArgs allocates by default. Any other input, or
         /// either kind of argument carrying a null id, reaches the error trace instead of changing
         /// the format.
         /// </summary>
         protected override void Input(ValueEventArgs e)
         {
            FormatId formatId = null;
            var attemptToAllocateDsp = true;
            var setFormatArgs = e as SetFormatValueEventArgs;
            if (setFormatArgs != null)
            {
               formatId = setFormatArgs.FormatIdValue;
               attemptToAllocateDsp = setFormatArgs.AttemptToAllocateDsp;
            }
            else
            {
               var formatIdArgs = e as FormatIdValueEventArgs;
               if (formatIdArgs != null)
               {
                  formatId = formatIdArgs.FormatIdValue;
               }
            }
            if (formatId != null)
            {
               owner.ChangeFormat(AudioUtils.Format.FindById(formatId), attemptToAllocateDsp);
               return;
            }
            GroupStack.nameToken.TraceEvent(TraceEventType.Error, 0, "Received invalid input of type {0}.", new object[] {e.GetType()});
         }
         private readonly TreeNodeEditor owner;
      }
      private readonly GroupStack functions;
      private readonly FormatFunction formatFunction;
   }
}
