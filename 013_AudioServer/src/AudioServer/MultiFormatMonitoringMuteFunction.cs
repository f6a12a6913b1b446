/*
 * Represents a boolean multi-format monitoring mute for one numbered output, identified by
 * cAssignerRegularity. The constructor builds numbered legends and wires in an ActivatorDesigner
 * assigner, which can force switch-on inputs to Off in Solo mode before they reach this function.
 * It also adds snapshot storage in the helper's AutoSection and master/slave grouping. Whenever
 * the base asks for a hardware update, the function logs the current value and passes its number
 * to the helper's ReduceAction.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  class MultiFormatMonitoringMuteFunction : BoolGenericFunction
    {

        /// <summary>Holds the default legends for this function
        /// </summary>
        public string[] DefaultLegends { get; private set; }
        /// <summary>
        /// The number that identifies this output, used both to build the legends and in every
        /// ReduceAction call.
        /// </summary>
        readonly int cAssignerRegularity;
        /// <summary>
        /// False is given to the base as the on-value.
        /// </summary>
        private static readonly BoolValueEventArgs onValueWhenMultiFormatMultiFormatMonitoringIsOn = BoolValueEventArgs.False;
        public static readonly string[] cInitialComponentCaptions = new string[]
        {
            ""
        };
        readonly EditorHelper mNVAudioBroadcast;
        
         /// <summary>
        /// Makes the new Generic Function for the given Output
        /// </summary>
        public MultiFormatMonitoringMuteFunction(string cAssigner, 
                                            AssignerRegularity cAssignerType, 
                                            int cEntityType, 
                                            int cAssignerRegularity, 
                                            EditorHelper mNVAudioBroadcast)
            : base(onValueWhenMultiFormatMultiFormatMonitoringIsOn, false)
        {
            
            this.cAssignerRegularity = cAssignerRegularity;
            this.mNVAudioBroadcast = mNVAudioBroadcast;

           // Legends with and without a space. For example, regularity 3 yields "Leg3" and "Leg
           // 3". They are reused as the assigner's initial captions.
           DefaultLegends = new string[]
            {
              "Leg" + cAssignerRegularity,
              "Leg " + cAssignerRegularity,
            };
            // The assigner gets this function and the same helper, so its Solo check reads the
            // same state that UpdateHardware updates.
            SetFunctions(new ActivatorDesigner(cAssigner, 
                                                            cAssignerType, 
                                                            cEntityType, 
                                                            cAssignerRegularity, 
                                                            DefaultLegends, 
                                                            this,
                                                            mNVAudioBroadcast),
                              new SnapshotStorageGenericStorage(this, mNVAudioBroadcast.AutoSection),
                              new LinkToMasterSlaveGenericGrouping(this));
        }


        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Sets the hardware to the given current value
        /// </summary>
        protected override void UpdateHardware()
        {
            
            // Logs at Verbose level through the helper's static trace source before the hardware
            // call.
            EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
                "MultiFormatMonitoringMuteFunction: Update Hardware called with value {0}", CurrentBoolValue);
            // Only the output number is passed to the helper; CurrentBoolValue appears in the log
            // but is not sent with this call.
            mNVAudioBroadcast.ReduceAction(cAssignerRegularity);
            
        }
    }
}
