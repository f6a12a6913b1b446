/*
 * Gathers health data for one remote Dante I/O device and packages it as a
 * SysHealthNetworkIoDevice snapshot. Construction first fills the fields with the empty device's
 * values. It then maps the device's index on host to an assigner regular value and subscribes
 * assigner controls by name for the device name, up to two PSU statuses and the IP address list.
 * Their DisplayChanged handlers overwrite the cached fields as values arrive. GetHealthData builds
 * a snapshot from the fields as they are at call time, and ResetData returns them to the empty
 * values. A publishing-selection function for the same assigner index tracks whether the device is
 * chosen for SNMP publishing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.GenericControl.Snmp
{
    public class DanteDeviceHealthInfo
    {
        private const AssignerRegularity AssignerRegular = AssignerRegularity.PerRemoteIODevice;
        private const AssignerFunctionLocation AssignerLocation = AssignerFunctionLocation.Here;
        private const int DeviceFunctionIndex = 0;
        private const int IndexOnHostOfFirstPsu = 1;
        private const int IndexOnHostOfSecondPsu = 2;
        static readonly SeverityTraceSource Logger = new SeverityTraceSource("DanteDeviceHealthInfo", SourceLevels.Information);

        public SolraLor.HostID HostId { get; private set; }
        /// <summary>
        /// False when the selection, its current value or its bool value is missing, not only when
        /// the value is false.
        /// </summary>
        public bool IsSelectedForPublishing => _publishingSelection?.CurrentBoolValue?.BoolValue == true;
        public void SetIsDevicePublishingSnmpValue(bool isDevicePublishingSnmp)
        {
            _publishingSelection.SetIsDevicePublishingSnmpValue(isDevicePublishingSnmp);
        }


        public void UpdateHostId(SolraLor.HostID hostId)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, $"HostID of device with IndexOnHost {IndexOnHost} changed from {HostId} to {hostId}");
            HostId = hostId;
        }
        /// <summary>
        /// Set once in the constructor and used only for trace messages and ToString.
        /// </summary>
        private readonly int IndexOnHost;

        // Data
        private string _deviceName;
        private SysHealthStatus _psuStatus1;
        private SysHealthStatus _psuStatus2;
        private SysHealthStatus _netStatus1;
        private SysHealthStatus _netStatus2;
        private readonly global::TempestDante.IODevice.GenericControl.IsDevicePublishingSnmpFunction _publishingSelection;



        public DanteDeviceHealthInfo(SolraLor.HostID hostId, int indexOnHost, int psuCount)
        {
            // psuCount must be 0 or no greater than the number of PSU index entries, which is 2.
            PriroraAssert.Assert((psuCount==0) || (psuCount<=InstrumentationIds.Count));
            // ResetData runs before _publishingSelection is assigned, so its null-conditional call
            // skips the reset here and only initialises the status fields.
            ResetData();
            HostId = hostId;
            IndexOnHost = indexOnHost;
            // Both the subscriptions and the publishing selection use this converted regular
            // value, not the raw index on host.
            var assignerIndex = AssignerRegularityHelper.ToRegular(AssignerRegular, indexOnHost);
            CreateAssignerControls(assignerIndex, psuCount);

            _publishingSelection = new global::TempestDante.IODevice.GenericControl.IsDevicePublishingSnmpFunction(assignerIndex);

        }

        /// <summary>
        /// A static field, so it is initialised before the first instance is built even though it
        /// is declared after the constructor.
        /// </summary>
        private static readonly HashSet<int> InstrumentationIds = new HashSet<int> { IndexOnHostOfFirstPsu, IndexOnHostOfSecondPsu, };

        public void ResetData()
        {
            _deviceName = SysHealthNetworkIoDevice.Empty.DeviceName;
            _psuStatus1 = SysHealthNetworkIoDevice.Empty.PsuStatusA;
            _psuStatus2 = SysHealthNetworkIoDevice.Empty.PsuStatusB;
            _netStatus1 = SysHealthNetworkIoDevice.Empty.NetworkStatusA;
            _netStatus2 = SysHealthNetworkIoDevice.Empty.NetworkStatusB;

            _publishingSelection?.Reset();
        }
        
        public SysHealthNetworkIoDevice GetHealthData()
        {
            // The snapshot takes HostId.Value cast to int together with the cached name and
            // statuses as they are at this moment.
            return new SysHealthNetworkIoDevice((int) HostId.Value, _deviceName, _psuStatus1, _psuStatus2, _netStatus1, _netStatus2);
        }

        private void CreateAssignerControls(int regularValue, int psuCount)
        {
            // The regular value must be valid for the per-remote-device regularity before any
            // control is assigned.
            PriroraAssert.Assert(AssignerRegularityHelper.IsRegularValid(AssignerRegular, regularValue));
            AutoEventAssignerControl deviceNameControl = new AutoEventAssignerControl("DeviceNameMonitor", AssignerRegular, regularValue, DeviceFunctionIndex);
            deviceNameControl.DisplayChanged += DeviceNameChangedEventHandler;
            Assigner.TheAssigner.AssignByName(deviceNameControl, "DeviceName", AssignerRegular, regularValue, DeviceFunctionIndex, AssignerLocation);
            Logger.TraceEvent(TraceEventType.Verbose, 0, $"Subscribing to 'DeviceName' Regular {regularValue}");

            // psuIndex counts loop passes starting at 1, so a PSU entry is subscribed only while
            // the pass number does not exceed psuCount. For example, psuCount 1 subscribes only
            // the first entry in enumeration order, psuCount 2 subscribes both, and psuCount 0
            // subscribes none.
            int psuIndex = IndexOnHostOfFirstPsu;
            foreach (var indexOnHost in InstrumentationIds)
            {
                if (psuIndex <= psuCount)
                {
                    AutoEventAssignerControl psuControl = new AutoEventAssignerControl("PsuStatusMonitor", AssignerRegular, regularValue, indexOnHost);
                    psuControl.DisplayChanged += PsuStatusChangedEventHandler;
                    Assigner.TheAssigner.AssignByName(psuControl, "Tempest.Psu.Status", AssignerRegular, regularValue, indexOnHost, AssignerLocation);
                }
                psuIndex++;
                Logger.TraceEvent(TraceEventType.Verbose, 0, $"Subscribing to 'Tempest.Psu.Status' Regular {regularValue}, Index {indexOnHost}");
            }

            AutoEventAssignerControl ipAddressesControl = new AutoEventAssignerControl("DeviceIpAddressesMonitor", AssignerRegular, regularValue, DeviceFunctionIndex);
            ipAddressesControl.DisplayChanged += IpAddressesChangedEventHandler;
            Assigner.TheAssigner.AssignByName(ipAddressesControl, "DeviceIpAddresses", AssignerRegular, regularValue, DeviceFunctionIndex, AssignerLocation);
            Logger.TraceEvent(TraceEventType.Verbose, 0, $"Subscribing to 'DeviceIpAddresses' Regular {regularValue}");
            
        }

        private void DeviceNameChangedEventHandler(object arg1, ValueEventArgs arg2)
        {
            TextValueEventArgs valueText = arg2 as TextValueEventArgs;
            if (valueText != null)
            {
                // A null text value is stored as an empty string, so the snapshot never carries a
                // null name from this path.
                _deviceName = valueText.TxtValue ?? String.Empty;
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"Expected args of type {typeof(TextValueEventArgs)} for DeviceName from Device with HostID {HostId}, received {arg2.GetType()} instead.");
            }
        }

        private void PsuStatusChangedEventHandler(object sender, ValueEventArgs valueArgs)
        {
            int indexOnHost;
            // The sending control's Index identifies which PSU changed, because both PSU controls
            // share this handler.
            AutoEventAssignerControl autoEventAssignerControl = sender as AutoEventAssignerControl;
            if (autoEventAssignerControl != null)
            {
                indexOnHost = autoEventAssignerControl.Index;
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, "PsuStatusChangedEventHandler received from unknown sender " + sender.ToString());
                return;
            }

            LedValueEventArgs valueLed = valueArgs as LedValueEventArgs;
            if (valueLed != null)
            {
                SysHealthStatus psuStatus = SysHealthStatus.Unknown;
                if (valueLed.LedStatus == LedStatus.On)
                    psuStatus = SysHealthStatus.Good;
                else if (valueLed.LedStatus == LedStatus.On)
                    psuStatus = SysHealthStatus.Bad;
                else
                {
                    Logger.TraceEvent(TraceEventType.Warning, 0, $"PsuStatusChangedEventHandler: Unexpected LedStatus for Psu Status LedValueEventArgs: {valueLed.LedStatus}, reporting as {psuStatus}");
                }

                // Any index other than 1 or 2 discards the computed status.
                if(indexOnHost == IndexOnHostOfFirstPsu)
                    _psuStatus1 = psuStatus;
                else if(indexOnHost == IndexOnHostOfSecondPsu)
                    _psuStatus2 = psuStatus;
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"Expected args of type {typeof(LedValueEventArgs)} for Tempest.Psu.Status from Device with HostID {HostId}, received {valueArgs.GetType()} instead.");
            }
        }

        private void IpAddressesChangedEventHandler(object sender, ValueEventArgs args)
        {
            // Both network statuses start as Unknown on every update, so a wrong argument type, a
            // null list or an empty list leaves them Unknown, and a single-entry list leaves the
            // second one Unknown.
            _netStatus1 = SysHealthStatus.Unknown;
            _netStatus2 = SysHealthStatus.Unknown;

            StringListValueEventArgs strLst = args as StringListValueEventArgs;
            if (strLst != null)
            {
                if (strLst.StringListValue != null)
                {
                    int index = 0;
                    // Each entry maps to Good when non-empty and Bad when null or empty. For
                    // example, a list holding an address and then an empty string gives NET1 Good
                    // and NET2 Bad.
                    foreach (string ip in strLst.StringListValue)
                    {
                        if (index == 0)
                        {
                            _netStatus1 = string.IsNullOrEmpty(ip) ? SysHealthStatus.Bad : SysHealthStatus.Good;
                        }
                        else if (index == 1)
                        {
                            _netStatus2 = string.IsNullOrEmpty(ip) ? SysHealthStatus.Bad : SysHealthStatus.Good;
                        }
                        else
                        {
                            Logger.TraceEvent(TraceEventType.Warning, 0, $"Found more than two ip addresses for dante device with HostID {HostId}.");
                            // A third entry ends the handler with the first two results already
                            // stored.
                            return;
                        }
                        index++;
                    }
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"Expected args of type {typeof(StringListValueEventArgs)} for DeviceIpAddresses from Device with HostID {HostId}, received {args.GetType()} instead.");
            }
        }

        public override string ToString()
        {
            return $"DanteDeviceHealthInfo IndexOnHost {IndexOnHost}, HostID {HostId}, Name {_deviceName}, " +
                   $"NET1 {_netStatus1}, NET2 {_netStatus2}, " +
                   $"PSU1 {_psuStatus1}, PSU2 {_psuStatus2}";
        }
    }
}
