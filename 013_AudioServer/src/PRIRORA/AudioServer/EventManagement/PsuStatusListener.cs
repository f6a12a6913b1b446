/*
 * When DSP PSU status messages are supported, Init builds one status chain for each pairing of a
 * configured redundancy rank with a PSU redundancy rank. Each chain is a read-only LED output
 * function plus a private control that is assigned to the network function named for that pairing.
 * The control turns whatever that function displays into a plain On or Off on the output function.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;


namespace PRIRORA.AudioServer.EventManagement
{
   public class PsuStatusListener : Singleton<PsuStatusListener>
   {
      #region Constructor

      public PsuStatusListener()
      {
      }

      #endregion

      #region Public Methods

      public void Init()
      {
         if (Options.Options.SupportsDspPsuStatusMessages)
         {
            RedundancyRank[] ranks = global::AudioServer.OutlineLayout.containerDisposed;
            RedundancyRank[] psuRanks = DspPsuStatusMessageHandler.PsuRedundancyRanks;
            // The nested loops make one chain for each pairing, so 2 ranks and 2 PSU ranks give 4
            // chains.
            foreach (RedundancyRank rank in ranks)
            {
               foreach (RedundancyRank psuRedundancyRank in psuRanks)
               {
                  string functionName = DspPsuStatusMonitor.GetFunctionName(rank, psuRedundancyRank);
                  // The output function, the control id and the assigned network function all
                  // derive from the same pairing name, distinguished by the "Output" and "Control"
                  // suffixes.
                  ReadonlyLedAssignerFunction outFunction = new ReadonlyLedAssignerFunction(functionName + "Output", AssignerRegularity.PerConsole, 0, 0, LedStatus.Off);
                  PsuStatusControl inputControl = new PsuStatusControl(new ControlId(functionName + "Control", AssignerRegularity.PerConsole, 0, 0), outFunction);
                  Assigner.TheAssigner.AssignById(inputControl, new NetworkFunctionId(functionName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
               }
            }
         }
      }

      #endregion

      #region Private Members

      private class PsuStatusControl : AssignerControl
      {
         private readonly AssignerFunction statusAssignerFunction;

         public PsuStatusControl(ControlId controlId, AssignerFunction statusAssignerFunction)
            : base(controlId)
         {
            this.statusAssignerFunction = statusAssignerFunction;
         }

         public override void Display(ValueEventArgs e)
         {
            LedValueEventArgs ledArgs = e as LedValueEventArgs;
            // Only an LED that is On and red counts as set. An LED that is off, a different
            // colour, or a value that is not an LED value all produce Off.
            bool changed = ledArgs != null && ledArgs.LedStatus == LedStatus.On && ledArgs.MainColour == LedColourType.Red;
            statusAssignerFunction.SendToDisplays(changed ? LedValueEventArgs.On : LedValueEventArgs.Off);
         }

         /// <summary>
         /// Prepare drives the output Off regardless of its arguments.
         /// </summary>
         public override void Prepare(PrepareEventArgs e)
         {
            statusAssignerFunction.SendToDisplays(LedValueEventArgs.Off);
         }
      }

      #endregion
   }
}
