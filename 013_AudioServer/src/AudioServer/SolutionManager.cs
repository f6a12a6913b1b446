/*
 * Boolean switch function, starting true and stored with the showfile, that drives a Lisa
 * stereo-link bitfield chosen from the layout of the block's Lisa group. Local changes are sent
 * through UpdateAssembly, followed by SelectEmulator on the block. OSC messages with a double
 * first argument set the value and also call SelectEmulator, with outputEnabled keeping the change
 * from being echoed unless QuoteOptions is set. Any other message fails an assertion.
 */
#region Using Directives

using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;

using Action = System.Action;
using GenericAssignerFunction = PRIRORA.GenericFunctionLib.GenericAssignerFunction;

#endregion

namespace AudioServer
{
    internal class SolutionManager : BoolGenericFunction, ISendsAndReceivesOscMessages
    {
        public SolutionManager(string name, AssignerRegularity regularity, int index, string[] legends, DockingPaneDesigner audioServer, Action<DeviceParameterId, object> cacheMessage)
        : base (BoolValueEventArgs.True, false)
        {
            m_AudioServer = audioServer;
            m_CacheMessage = cacheMessage;
            var scaf = new SwitchGenericAssignerFunction (new FunctionId (name, regularity, index, 0), legends, this);
            SetFunctions (scaf, new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.PathProcessing),
                new NoGenericGrouping(this));
            // Find reads m_AudioServer, so it must run after that field is assigned.
            DeviceParameterId = Find();
        }


        public DeviceParameterId DeviceParameterId {
            get { return m_deviceParameterId; }
            set { m_deviceParameterId = value; }
        }


        /// <summary>
        /// syncObjectLength and activeKeywords each map to a bitfield parameter; any other layout
        /// yields null, which makes UpdateHardware and ReSendCurrentValue do nothing.
        /// </summary>
        DeviceParameterId Find ()
        {
            WindowLayout oscDeviceType = PartitionProvider.DisposeGroup(OscDeviceType.Lisa, m_AudioServer.Regularity);
            DeviceParameterId query = null;
            if (oscDeviceType.Equals (WindowLayout.syncObjectLength)) {
                query = PRIRORA.OscControl.Assigner.LisaOscProtocol.IsChanStereoLinkActiveBitfield;
            } 
            if (oscDeviceType.Equals (WindowLayout.activeKeywords)) {
                query = PRIRORA.OscControl.Assigner.LisaOscProtocol.IsMixStereoLinkActiveBitfield;
            } 
            return query;
        }

        protected override void UpdateHardware()
        {
            // Skips sending while a device-driven change is being applied, unless QuoteOptions is
            // set.
            if (!outputEnabled || (m_AudioServer.QuoteOptions))
            {
                DeviceParameterId parameterId = DeviceParameterId;
                if (parameterId != null)
                {
                    SendValue(parameterId, OptionsManager.MeterMaxOptionVal (CurrentBoolValue.BoolValue));
                    // The block's selection is refreshed only after an actual send.
                    m_AudioServer.SelectEmulator();
                }
            }
        }

        public void SendValue(DeviceParameterId parameterId, object argument)
        {
            m_AudioServer.UpdateAssembly(parameterId, argument);
        }


        public void ReSendCurrentValue()
        {
            // With no bitfield for this layout, nothing is cached.
            if (DeviceParameterId == null) {
                return;
            }
            m_CacheMessage(DeviceParameterId, OptionsManager.MeterMaxOptionVal(CurrentBoolValue.BoolValue));
        }


        public void HandleOscMessage(OscMessage arguments)
        {
            if (arguments.Count > 0)
            {
                double inPhaseFlag;
                object argument = arguments[0];
                if (argument is double)
                {
                    inPhaseFlag = (double) argument;
                    // outputEnabled is raised only around the device-driven update, so
                    // UpdateHardware can tell it apart from local changes.
                    outputEnabled = true;
                    StatuslizeValue(inPhaseFlag);
                    outputEnabled = false;
                    // Returning here keeps valid messages away from the assertion below.
                    return;
                }
            }
            // For an empty message the argument type is reported as null.
            Type argType = arguments.Count > 0 ? arguments[0].GetType() : null;
            PriroraAssert.Fail(string.Format ("{0}.{1} received invalid argument. OscAddress: {2}; argument count: {3}; arg type: {4}",
                    "LisaLinkModeFunction", "HandleOscMessage", arguments.Address, arguments.Count, argType != null ? argType.ToString() : "null"));
        }

        void StatuslizeValue(double intMode)
        {
            // SelectEmulator runs here for every device-driven value, whether or not anything is
            // sent.
            SetValue(BoolValueEventArgs.GetBoolValueEventArgs(OptionsManager.MeterMaxOptionValue(intMode)), false, FunctionNewValueOrigin.Unknown);
            m_AudioServer.SelectEmulator();
        }

        readonly DockingPaneDesigner m_AudioServer;
        readonly Action<DeviceParameterId, object> m_CacheMessage;
        bool outputEnabled;
        DeviceParameterId m_deviceParameterId;

    }
}
