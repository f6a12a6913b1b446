/*
 * Wraps a switch assigner so that, before an incoming switch event reaches the base assigner
 * logic, the shared EditorHelper can veto a switch-on. When the helper reports Solo mode,
 * Uncheck() returns 0, and the raw input is an On switch event, the helper is told this assigner's
 * Index and the input is replaced with Off. Any other input passes through unchanged.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal sealed class ActivatorDesigner : SwitchGenericAssignerFunction
    {
        /// <summary>
        /// Shared helper supplied by the owning function; it is queried on every AssignerAction
        /// call.
        /// </summary>
        readonly EditorHelper mNVAudioBroadcast;
        public ActivatorDesigner(
            string cAssigner,
            AssignerRegularity cAssignerType,
            int cEntityType,
            int cAssignerRegularity,
            string[] cInitialCaptions,
            GenericFunction mGenericFunction,
            EditorHelper mNVAudioBroadcast
            ) 
            : base(
            cAssigner,
            cAssignerType,
            cEntityType,
            cAssignerRegularity,
            cInitialCaptions,
            mGenericFunction)
        {
            this.mNVAudioBroadcast = mNVAudioBroadcast;
        }

        /// <summary>
        /// Adjusts the raw input value before passing it to the base assigner action
        /// </summary>
        /// <returns>re-assign value</returns>
        public override ValueEventArgs AssignerAction(
            ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue,
            ValueEventArgs linkedRawInputVal,
            out bool ignoreAction)
        {
            //If monitor solo mode is set and we are trying to switch on, switch us off
            if (mNVAudioBroadcast.CleanServer() == FormatMonitoringMuteSoloMode.Solo
                && mNVAudioBroadcast.Uncheck() == 0
                && linkedRawInputVal is SwitchValueEventArgs
                && (linkedRawInputVal as SwitchValueEventArgs).SwitchValue == SwitchEventType.On)
            {
                // Runs only when all four conditions hold, so the helper is notified before the
                // input is swapped.
                mNVAudioBroadcast.CleanPackage(Index);
                // The base receives Off instead of On, so the switch stays off while Solo mode is
                // active.
                linkedRawInputVal = SwitchValueEventArgs.Off;
            }

            // The base gets the original input or the Off replacement, and it alone sets
            // ignoreAction.
            return base.AssignerAction(currentDisplayValue, 
                                                                    currentUngroupedValue, 
                                                                    linkedRawInputVal,
                                                                    out ignoreAction);
        }

        private void DeployAssistant()
        {
        }
    }
}
