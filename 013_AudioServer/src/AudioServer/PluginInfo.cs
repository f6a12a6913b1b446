/*
 * Boolean switch function, starting false and stored with the showfile, tied to the Lisa mode
 * parameter of the block's group. Local value changes reach the device through UpdateHardware. OSC
 * messages whose first argument is a double set the value with outputEnabled raised, so the change
 * is not echoed back unless the block's QuoteOptions is set. ExitActivity and EditDirectory force
 * the value to true and false.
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
    internal class PluginInfo : BoolGenericFunction, ISendsAndReceivesOscMessages
    {
        public PluginInfo (string name, AssignerRegularity regularity, int index, string[] legends, DockingPaneDesigner audioServer, Action<DeviceParameterId, object> cacheMessage)
        : base (BoolValueEventArgs.False, false)
        {
            m_AudioServer = audioServer;
            m_CacheMessage = cacheMessage;
            // The switch assigner function is built with this instance as its owner, then
            // registered with showfile storage and no grouping.
            var scaf = new SwitchGenericAssignerFunction (new FunctionId (name, regularity, index, 0), legends, this);
            SetFunctions (scaf, new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.PathProcessing),
                new NoGenericGrouping(this));
            m_AudioServer = audioServer;
            DeviceParameterId = LisaChannelConfigurer.GetLisaModeParameterId(PartitionProvider.DisposeGroup(OscDeviceType.Lisa, m_AudioServer.Regularity));
        }

        internal void ExitActivity()
        {
            SetValue(BoolValueEventArgs.True, false, FunctionNewValueOrigin.Unknown);
        }

        internal void EditDirectory()
        {
            SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
        }

        #region ISendsAndReceivesOscMessages Members

        public DeviceParameterId DeviceParameterId { get; set; }


        public void SendValue(DeviceParameterId parameterId, object argument)
        {
            m_AudioServer.UpdateAssembly(parameterId, argument);
        }


        /// <summary>
        /// Reports the current state through the cache callback, not directly to the device.
        /// </summary>
        public void ReSendCurrentValue()
        {
            m_CacheMessage(DeviceParameterId, OptionsManager.MeterMaxOptionVal(CurrentBoolValue.BoolValue));
        }


        public void HandleOscMessage(OscMessage arguments)
        {
            // Empty messages and non-double first arguments are ignored without any assertion.
            if (arguments.Count > 0)
            {
                double inPhaseFlag;
                object argument = arguments[0];
                if (argument is double)
                {
                    inPhaseFlag = (double) argument;
                    bool newValue = OptionsManager.MeterMaxOptionValue(inPhaseFlag);
                    // outputEnabled is true only while this SetValue runs, marking the change as
                    // coming from the device.
                    outputEnabled = true;
                    SetValue(BoolValueEventArgs.GetBoolValueEventArgs(newValue), false, FunctionNewValueOrigin.Unknown);
                    outputEnabled = false;
                }
            }
        }

        #endregion

        protected override void UpdateHardware()
        {
            // Sends when the change did not come from HandleOscMessage, or whenever QuoteOptions
            // is set; with no parameter id nothing is sent.
            if (!outputEnabled || (m_AudioServer.QuoteOptions))
            {
                DeviceParameterId parameterId = DeviceParameterId;
                if (parameterId != null)
                {
                    SendValue(parameterId, OptionsManager.MeterMaxOptionVal(CurrentBoolValue.BoolValue));
                }
            }
        }

        readonly DockingPaneDesigner m_AudioServer;
        readonly Action<DeviceParameterId, object> m_CacheMessage;
        /// <summary>
        /// Raised only around device-driven SetValue calls in HandleOscMessage.
        /// </summary>
        bool outputEnabled;
    }
}
