/*
 * Holds the monitoring mute/solo mode as an enum-valued generic function built on
 * FormatMonitoringMuteSoloMode. The constructor wires three parts: a ServerHelper assigner with
 * fixed captions, snapshot storage keyed to the helper's AutoSection, and master/slave grouping.
 * JoinQueue acts as a callback and asks the shared helper to ReduceVector only when the incoming
 * mode differs from the current one.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  class MemoryService: EnumGenericFunction<FormatMonitoringMuteSoloMode>
    {
        /// <summary>
        /// Passed to the base as the on-value, so Mute is the mode this function treats as on.
        /// </summary>
        static readonly EnumValueEventArgs<FormatMonitoringMuteSoloMode> onValueWhenMultiFormatFormatMonitorMuteModeOn =
            EnumValueEventArgs<FormatMonitoringMuteSoloMode>.GetEnumValueEventArgs(FormatMonitoringMuteSoloMode.Mute);
        
        readonly EditorHelper mNVAudioBroadcast;
        /// <summary>
        /// Short and long captions handed to the ServerHelper assigner.
        /// </summary>
        static readonly string[] cInitialComponentCaptions = { "MtSl", "Mute/Solo" };
        public MemoryService(string cAssigner, 
                                      AssignerRegularity cAssignerType, 
                                      int cEntityType, 
                                      int cAssignerRegularity, 
                                      EditorHelper mNVAudioBroadcast)
            : base(onValueWhenMultiFormatFormatMonitorMuteModeOn, null, false)
        {
            this.mNVAudioBroadcast = mNVAudioBroadcast;
            // The storage shares the helper's AutoSection, and every part receives this function
            // as its owner.
            SetFunctions(new ServerHelper(cAssigner, cAssignerType, cEntityType, cAssignerRegularity, cInitialComponentCaptions, this),
                             new SnapshotStorageGenericStorage(this, mNVAudioBroadcast.AutoSection),
                             new LinkToMasterSlaveGenericGrouping(this));
        }


        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Call back for MNVAudioBroadcast monitor mute
        /// </summary>
        /// <param name="currentUngroupedValue"></param>
        public void JoinQueue(ValueEventArgs currentUngroupedValue)
        {
            // Values of any other type, and null, fail the pattern and are ignored without action.
            if (!(currentUngroupedValue is EnumValueEventArgs<FormatMonitoringMuteSoloMode> value))
                return;
          
            // Compared against the value held before any change. For example, if the current mode
            // is Mute, an incoming Solo triggers ReduceVector, while an incoming Mute does
            // nothing.
            if (value.EnumValue != CurrentEnumValue.EnumValue)
                mNVAudioBroadcast.ReduceVector();
        }

        /// <summary>
        /// Sets the hardware to the given current value
        /// </summary>
        protected override void UpdateHardware()
        { }
    }
}
