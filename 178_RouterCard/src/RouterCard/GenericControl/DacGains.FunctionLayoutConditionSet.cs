/*
 * Exposes the DAC gain of one device on a MADI port as an assigner function, with one instance per
 * device index built by the exported nested factory from the port's assigner arguments. Each
 * instance listens to the device collection. A collection change re-reads the settings whose index
 * matches. A settings change for its own index refreshes validity and, unless the device has the
 * Rx flag, takes the reported gain as the current value. While the Rx flag is set, value changes
 * are written to every DAC of the device, and when no matching settings carry a DAC list the
 * function is invalidated and reset.
 */
using System;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using System.ComponentModel.Composition;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace RouterCard.GenericControl
{
    sealed internal class FunctionLayoutConditionSet
        : MultiDacGainFunction
    {

        [Export(typeof(IControlsIndexedDevice))]
        private class WindowInvokerConditionSet
            : IControlsIndexedDevice
        {
            /// <summary>
            /// The created instance is not stored here; it stays reachable through the handlers it
            /// attaches to the device collection in its constructor.
            /// </summary>
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver wrapperLength, DeviceCollection wrapperAvailable,
                int nextHandler)
            {
                AssignerRegularity wrapperPriority;
                int wrapperAvailable4Bit, wrapperIsHead;
                wrapperLength.GetAssignerFunctionArguments(out wrapperPriority, out wrapperAvailable4Bit, out wrapperIsHead);

                new FunctionLayoutConditionSet(wrapperPriority, wrapperAvailable4Bit, wrapperIsHead, wrapperAvailable, nextHandler);
            }
        }

        readonly DeviceCollection childSyncObjectAndwrapperAvailable;
        readonly int logInstanceAndwrapperAvailable;
        bool parentOutputAndwrapperAvailable;
        /// <summary>
        /// The device index is zero-based but the function name is one-based, so index 0 gives the
        /// name PortDacGain1.
        /// </summary>
        public FunctionLayoutConditionSet(
            AssignerRegularity wrapperLength, int wrapperAvailable, int nextHandler, DeviceCollection nextMessage, int activeOutput
        ) : base("PortDacGain" + (activeOutput + 1), wrapperLength, wrapperAvailable, nextHandler)
        {
            this.childSyncObjectAndwrapperAvailable = nextMessage;
            this.logInstanceAndwrapperAvailable = activeOutput;

            childSyncObjectAndwrapperAvailable.CollectionChanged += ReplaceDatabase;
            childSyncObjectAndwrapperAvailable.SettingsChanged += CloneNetwork;

            // Initial sync so validity and the DAC list match the collection's current contents
            // before any event arrives.
            InsertLine();
        }

        private DeviceDriverBase DeployOutline
        {
            get { return childSyncObjectAndwrapperAvailable.GetDevice(logInstanceAndwrapperAvailable); }
        }

        private bool HostIsMasterOfManagedDevice
        {
            get { return parentOutputAndwrapperAvailable; }
            set { parentOutputAndwrapperAvailable = value; }
        }

        private void ReplaceDatabase(object wrapperLength, EventArgs wrapperAvailable)
        {
            InsertLine();
        }

        private void CloneNetwork(object wrapperLength, SettingsEventArgs wrapperAvailable)
        {
            // Settings events for other device indices are ignored.
            if (wrapperAvailable.DeviceIndex != logInstanceAndwrapperAvailable) return;

            DeviceSettings deviceSettings = wrapperAvailable.Settings as DeviceSettings;
            if (deviceSettings != null)
            {
                // A change to either host direction flag can change the device's Rx or Tx support,
                // so validity is recomputed first, and the master check below then sees the
                // updated flag.
                if (deviceSettings.HostHasRx != null || deviceSettings.HostHasTx != null)
                {
                    DisposeEmulator();
                }
            }
            // While the device has the Rx flag, gains reported by topology are not adopted, so the
            // function's own value stays the one written to hardware.
            if (HostIsMasterOfManagedDevice) return;
            DacSettings dacSettings = wrapperAvailable.Settings as DacSettings;
            // A single DacSettings is checked before the collection form, and either way the value
            // is marked as coming from topology.
            if (dacSettings != null) 
            {
                SetValue(new RealValueEventArgs(dacSettings.Gain), false, FunctionNewValueOrigin.FromTopology);
                return;
            }

            IHasDacSettings dacSettingsCollection = wrapperAvailable.Settings as IHasDacSettings;
            if (dacSettingsCollection != null)
            {
                DacSettings[] dacSettingsCollectionGains = dacSettingsCollection.Dacs;
                // Only the first DAC's gain is used; a null or empty array leaves the value
                // unchanged.
                if ((dacSettingsCollectionGains != null) && (dacSettingsCollectionGains.Length >= 1))
                {
                    double gain = dacSettingsCollectionGains[0].Gain;
                    SetValue(new RealValueEventArgs(gain), false, FunctionNewValueOrigin.FromTopology);
                }
            }
        }

        private void InsertLine()
        {
            // Picks the first settings whose Index equals this function's device index.
            DeviceSettings deviceSettings = childSyncObjectAndwrapperAvailable.Settings().FirstOrDefault(SortAssembly);
            if (deviceSettings != null)
            {
                IHasDacSettings has = deviceSettings as IHasDacSettings;
                if (has != null)
                {
                    DacsSettings = has.Dacs;

                    // Validity is recomputed before UpdateHardware because UpdateHardware returns
                    // early unless the master flag that this sets is true.
                    DisposeEmulator();

                    UpdateHardware();
                    return;
                }
            }
            // Reached when no settings match the index or the matching settings carry no DAC list.
            PrintAddin();
        }

        private void DisposeEmulator()
        {
            InsertGroup();
            HideControl();
        }

        private void InsertGroup()
        {
            DeviceDriverBase device = DeployOutline;
            // A missing device counts as not master, which leaves input validity Undefined.
            HostIsMasterOfManagedDevice = device != null && device.SignalFlows.HasFlag(SignalFlows.Rx);
            InputValidity inputValidity = HostIsMasterOfManagedDevice ? InputValidity.Valid : InputValidity.Undefined;
            GenericAssignerFunction.SetInputValidity(inputValidity, true);
        }

        private void HideControl()
        {
            DeviceDriverBase device = DeployOutline;
            // A missing device or one without the Tx flag gives InvalidThisIteration.
            OutputValidity outputValidity = (device != null && device.SignalFlows.HasFlag(SignalFlows.Tx))
                                            ? OutputValidity.Valid
                                            : OutputValidity.InvalidThisIteration;
            GenericAssignerFunction.SetOutputValidity(outputValidity, true);
        }

        private void PrintAddin()
        {
            // With the DAC list and master flag cleared, UpdateHardware does nothing until
            // matching settings with a DAC list appear again.
            DacsSettings = null;
            HostIsMasterOfManagedDevice = false;
            GenericAssignerFunction.SetValidity(false);
            Reset();
        }
        protected override void UpdateHardware()
        {
            if (!HostIsMasterOfManagedDevice) return;
            if (DacsSettings == null)
                return;
            DeviceDriverBase device = DeployOutline;
            if (device == null) return;
            // One gain is sent to every DAC: with four entries in DacsSettings, ApplySettings is
            // called for indices 0 to 3 with the same value, and only the array's length is read.
            DacSettings dacSettings = new DacSettings() { Gain = CurrentRealValue.RealValue };
            for (int index = 0; index < DacsSettings.Length; index++)
            {
                device.ApplySettings(index, dacSettings);
            }
        }

        private bool SortAssembly(DeviceSettings wrapperLength)
        {
            return (wrapperLength.Index == logInstanceAndwrapperAvailable);
        }
    }
}
