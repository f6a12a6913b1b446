/*
 * Reacts to configured device type changes on one primary port while that port is configured in
 * bridge mode. In that case it clears the devices on the port's block of remote MADI connectors.
 * It then switches redundancy off on every MADI port controller of the given controller whose
 * redundancy is currently on. NetworkSite creates it only when bridge devices are supported and
 * keeps no reference to it; the driver's event subscription keeps it alive.
 */
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.DeviceCollection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using AudioEngine = PRIRORA.AudioEngineLib.AudioEngine;
#region PRIRORA Usings

using System;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.CmdInterp;
using PRIRORA.BulkIO.Functions;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;

#endregion

namespace Blacklight.GenericControl
{
    internal class DialogHelper
    {
        /// <summary>
        /// Each port owns a consecutive block of this many entries in ConnectorIndices.
        /// </summary>
        private const int ConnectorsPerPort = 8;

        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;
        private readonly DeviceManager _deviceManager;
        private readonly MadiOnBlacklightController _control;
        /// <summary>
        /// Static, so the connector list is read once per process, when the type is initialised.
        /// </summary>
        private static readonly int[] ConnectorIndices = AudioEngine.RemoteMadiConnectorIndices.ToArray();

        public DialogHelper(
            PrimaryBlacklightPortDriver blacklightPortDriver,
            DeviceManager deviceManager,
            MadiOnBlacklightController control)
        {
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");
            PriroraAssert.Assert(deviceManager != null, "deviceManager != null");

            _blacklightPortDriver = blacklightPortDriver;
            _deviceManager = deviceManager;
            // This subscription is the only work the object does after construction.
            _blacklightPortDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
            _control = control;
        }

        /// <summary>
        /// Ports that are not in bridge mode are left untouched, so neither devices nor redundancy
        /// change for them.
        /// </summary>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs eventArgs)
        {
            if (!_blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                return;
            }

            // ReSharper disable once ArrangeStaticMemberQualifier
            ClearDevicesForBlacklightPortPort(_blacklightPortDriver.IndexInRange);
            // bridge mode requires redundancy off, turn this off if it is on.
            foreach (var blacklightPort in  _control.AllMadiPortControllers)
            {
                // Only functions that currently report true are set, so redundancy that is already
                // off gets no redundant write; the new value is marked as an external set.
                if (blacklightPort.RedundancyEnabledStateFunction.CurrentBoolValue.BoolValue)
                {
                    blacklightPort.RedundancyEnabledStateFunction.SetValue(
                        new BoolValueEventArgs(false),false, FunctionNewValueOrigin.ExtSet);
                }
            }
        }

        /// <summary>
        /// Example: port index 2 skips 16 entries and takes the next 8, entries 16 to 23. If fewer
        /// entries remain, Take yields only those, or none.
        /// </summary>
        private void ClearDevicesForBlacklightPortPort(int blacklightPortIndex)
        {
            // ReSharper disable once PossibleNullReferenceException
            foreach (int connectorIndex in
                        ConnectorIndices.
                        Skip(blacklightPortIndex * ConnectorsPerPort).
                        Take(ConnectorsPerPort))
            {
                // Clears sub-index 0 of each connector, using the MakeGenericIfAppropriate removal
                // policy.
                _deviceManager.ClearDevice(
                    connectorIndex,
                    0,
                    RemovalPolicy.MakeGenericIfAppropriate);
            }
        }
    }
}
