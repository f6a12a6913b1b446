/*
 * Groups the assigner functions that show and change one path's format: format id, slave paths,
 * name, short name, slave labels and DSP deallocation. The constructor builds every function with
 * the formatter's DeleteDevice and IncreaseServer and index 0. It then hooks UpdateFunctions to
 * formatter.valuesSet and calls it once, so displays start in step with the formatter. A format
 * chosen through TreeNodeEditor comes back through InsertEmulator to formatter.CopyAssembly, and
 * the next valuesSet refreshes every display.
 */
using PRIRORA.AudioServer.Common;
using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal class GroupStack
   {
      public GroupStack(PathFormatter formatter)
      {
         // This must be assigned first, because the PluginLayout constructor below already reads
         // DeployCommand, which goes through formatter.
         this.formatter = formatter;

         formatFunction = new TreeNodeEditor(
				 "Format", formatter.DeleteDevice,
            formatter.IncreaseServer, 0,
            this);
         slavesFunction = new OutlineManager(
				 "FormatSlaves", formatter.DeleteDevice,
            formatter.IncreaseServer, 0,
            this);
         nameFunction = new VectorLayout(
				 "FormatName", formatter.DeleteDevice,
                                                                                           formatter.IncreaseServer, 0,
                                                                                           VectorLayout.PluginFactory.reasonCount, this);
         shortNameFunction = new VectorLayout(
				 "FormatShortName", formatter.DeleteDevice,
                                                                                           formatter.IncreaseServer, 0,
                                                                                           VectorLayout.PluginFactory.nameToken, this);
         slaveLabelsFunction = new PluginLayout(
				 "FormatSlaveLabels", formatter.DeleteDevice,
            formatter.IncreaseServer, 0,
            this);
         dspDeallocatedFunction = new SelectionScope(
				 "DSPDeallocated", formatter.DeleteDevice,
            formatter.IncreaseServer, 0, formatter);
         // All six functions must exist before this subscription and the initial call, because
         // UpdateFunctions touches each one of them.
         formatter.valuesSet += UpdateFunctions;
         UpdateFunctions(this.formatter);
      }
      #region Variables
      /// <summary>
      /// Shared trace source, which OutlineManager and TreeNodeEditor also use to log unexpected
      /// input.
      /// </summary>
      public static readonly SeverityTraceSource nameToken = 
         new SeverityTraceSource("PathFormatFunctions");
      private readonly PathFormatter formatter;
      private readonly TreeNodeEditor formatFunction;
      private readonly OutlineManager slavesFunction;
      private readonly VectorLayout nameFunction;
      private readonly VectorLayout shortNameFunction;
      private readonly PluginLayout slaveLabelsFunction;
      private readonly SelectionScope dspDeallocatedFunction;
      #endregion
      #region Properties

      public PathFormatter BatchBuildEmulator
      {
         get
         {
            return ( formatter );
         }
      }
      
      public AudioUtils.Format DeployCommand
      {
         get
         {
            return formatter.SearchDatabase();
         }
      }
      #endregion
      #region ControlLogic
      /// <summary>
      /// Pushes the formatter's current state to each display. The argument is unused, because each
      /// function reads back through this GroupStack or through the formatter it holds.
      /// </summary>
      private void UpdateFunctions(PathFormatter changedFormatter)
      {
         formatFunction.CleanAspect();
         slavesFunction.CleanAspect();
         nameFunction.CleanAspect();
         shortNameFunction.CleanAspect();
         slaveLabelsFunction.BatchBuildResource();
         dspDeallocatedFunction.PublishMethod();
      }
      /// <summary>
      /// Does nothing when the requested format compares equal (!=) to the current one.
      /// resetToDefault is true only when one side is null, as when setting a first format or
      /// clearing to none. The flag is passed for three parameters of CopyAssembly, and the other
      /// two optional arguments stay null.
      /// </summary>
      public void InsertEmulator(AudioUtils.Format format, 
                               bool  attemptToAllocateDsp)
      {
         var currentSelectedFormat = formatter.SearchDatabase();
         if (currentSelectedFormat != format)
         {
            var resetToDefault =  currentSelectedFormat == null || format == null  ;
            formatter.CopyAssembly(format, 
                                resetToDefault, 
                                resetToDefault,
                                resetToDefault, 
                                null,
                                attemptToAllocateDsp,
                                null);
         }
      }
      /// <summary>
      /// Maps the boolean onto the two InputValidity values and applies it only to the format
      /// function.
      /// </summary>
      public void CopyCondition(bool isValid)
      {
         var inputValidity = isValid
                                ? InputValidity.InputValid
                                : InputValidity.InputInvalid;
         formatFunction.SortVector(inputValidity);
      }
      #endregion
   }
}
