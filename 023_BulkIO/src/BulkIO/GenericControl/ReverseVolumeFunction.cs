/*
 * Exports port handlers that apply per-port controls to primary MADI ports, builds
 * redundancy-state functions for ports, drives a redundant pair's status LED and applies incoming
 * device settings to one device host. ComponentLayout and IconType import component sets, and when
 * SetControl receives ports they forward each port to every component. ComponentLayout also
 * repeats each call for two device offsets. ServerCollection creates a main or backup function
 * from the parity of the port's host index, and EnableQueue then links each backup to the main
 * function of the controller before it. ActivatorList sends each received DeviceSettings entry to
 * either a clear or a force through the device manager and logs the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using IControlsIndexedDevice = PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice;
using IControlsMadiPorts = PRIRORA.BulkIO.GenericControl.IControlsMadiPorts;

namespace BulkIO.GenericControl
{
    [Export(typeof (BookmarkSite))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ComponentLayout : PRIRORA.UtilsLib.Composition.InitComponentImporter<IControlsIndexedDevice>,
        BookmarkSite
    {
        /// <summary>
        /// Number of device offsets handed to components per port; the inner loop runs offsets 0
        /// and 1.
        /// </summary>
        private const int PortsPerDevice = 2;

        /// <summary>
        /// For each port the hosted device collection is fetched once, then every component is
        /// called for offset 0 and again for offset 1, so a port with three components gives six
        /// calls. The cast requires DevicesHost to be a DevicesHost instance, otherwise an
        /// InvalidCastException is thrown.
        /// </summary>
        void BookmarkSite.SetControl(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver port in ports)
            {
                DeviceCollection devices = ((DevicesHost)port.DevicesHost).HostedDevices;

                for (int offset = 0; offset < PortsPerDevice; ++offset)
                {
                    foreach (IControlsIndexedDevice item in Components)
                        item.ProcessDeviceIndexOnPort(port, devices, offset);
                }
            }
        }
    }

    [Export(typeof (BookmarkSite))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class IconType : PRIRORA.UtilsLib.Composition.InitComponentImporter<IControlsMadiPorts>, BookmarkSite
    {
        /// <summary>
        /// Ports form the outer loop, so every component processes the first port before any
        /// component sees the second.
        /// </summary>
        void BookmarkSite.SetControl(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver port in ports)
                foreach (IControlsMadiPorts item in Components)
                    item.ProcessPort(port);
        }
    }

    /// <summary>
    /// Builds a port's full function name by joining the port's own prefix with a fixed function
    /// name.
    /// </summary>
    internal class DeviceLoader
    {
        private readonly string _functionName;

        public DeviceLoader(string functionName)
        {
            _functionName = functionName;
        }

        /// <summary>
        /// Primary ports get prefix plus name, secondary ports get "Secondary" between the two, and
        /// any other port type throws NotSupportedException.
        /// </summary>
        public string ExtractControl(MadiPortDriver port)
        {
            string prefix = port.BuildFunctionNamePrefix();

            if (port is PrimaryMadiPortDriver)
                return prefix + _functionName;
            if (port is SecondaryMadiPortDriver)
                return prefix + "Secondary" + _functionName;
            throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
        }
    }

    internal static class ServerCollection
    {
        /// <summary>
        /// Single shared name builder for the redundancy-enabled-state function.
        /// </summary>
        private static readonly DeviceLoader Getter =
            new DeviceLoader("PortRedundancyEnabledState");

        /// <summary>
        /// Even IndexOnHost values (0, 2, …) give a main function and odd values (1, 3, …) a backup
        /// one. Both are built from the same name, regularity, id and index.
        /// </summary>
        public static RedundancyEnabledStateFunction ExtractControl(MadiPortDriver port,
            int id, int index)
        {
            var functionId = new FunctionId(
                Getter.ExtractControl(port),
                port.Regularity,
                id,
                index);

            if (port.IndexOnHost%2 == 0)
                return new MainRedundancyEnabledStateFunction(functionId, port);
            return
                new BackupRedundancyEnabledStateFunction(
                    new FunctionId(Getter.ExtractControl(port),
                        port.Regularity,
                        id,
                        index), port);
        }

        /// <summary>
        /// Walks the controllers in steps of two and sets the backup function at offset + 1 to
        /// point at the main function at offset. With four controllers, 1 links to 0 and 3 links to
        /// 2. The array order must match the even/odd parity used when the functions were created.
        /// An odd length reads past the end, and a missing backup function causes a
        /// NullReferenceException.
        /// </summary>
        public static void EnableQueue(MadiPortController[] controllers)
        {
            for (int offset = 0; offset < controllers.Length; offset += 2)
            {
                var mainRedundancyState =
                    controllers[offset].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                var backupRedundancyEnabledStateFunction =
                    controllers[offset + 1].RedundancyEnabledStateFunction as
                        BackupRedundancyEnabledStateFunction;

                backupRedundancyEnabledStateFunction.MainFunction = mainRedundancyState;
            }
        }
    }

    /// <summary>
    /// Output-only LED showing whether the pair's redundancy is active. Its index is pair.Index +
    /// 1, so pair 0 appears as index 1.
    /// </summary>
    internal sealed class BitmapQueue : OutputOnlyAssignerFunction
    {
        private readonly RedundantMadiPortPairDriver _pair;

        public BitmapQueue(AssignerRegularity regularity, int id, RedundantMadiPortPairDriver pair,
            string namePrefix = "")
            : base(
                namePrefix + "CardRedundantPairStatus", regularity, id, pair.Index + 1,
                DisplayAs.BiColourLed,
                LedValueEventArgs.Off)
        {
            _pair = pair;
            // The handler is subscribed before the first CheckCondition, so the LED starts from
            // the current state and then follows every StatusChanged.
            _pair.StatusChanged += AttachMemory;

            CheckCondition();
        }

        private void AttachMemory(object sender, EventArgs e)
        {
            CheckCondition();
        }

        private void CheckCondition()
        {
            SendToDisplays(_pair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }

    /// <summary>
    /// Assigner function that forces or clears devices on one host through the device manager.
    /// </summary>
    internal sealed class ActivatorList : AssignerFunction
    {
        public const int DefaultIndex = 0;

        private readonly IHostsDevices _host;
        private readonly DeviceManager _deviceManager;

        public ActivatorList(AssignerRegularity regularity, int id, int index,
            IHostsDevices host, DeviceManager deviceManager)
            : base(nameof(SetDevice), regularity, id, index, DisplayAs.FunctionButton, null)
        {
            _host = host;
            _deviceManager = deviceManager;
        }

        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);


        /// <summary>
        /// Only DevicesSettingsValueEventArgs is accepted, and any other type throws
        /// ArgumentException. Entries are applied in order, and because SetDevice catches its own
        /// errors, a failing entry does not stop the ones after it.
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var args = valueEventArgs as DevicesSettingsValueEventArgs;
            if (!(valueEventArgs is DevicesSettingsValueEventArgs))
                throw new ArgumentException("Unexpected event args type", nameof(valueEventArgs));

            foreach (DeviceSettings settings in args.DevicesSettings)
                SetDevice(settings);
        }

        /// <summary>
        /// A null index falls back to DefaultIndex, which is 0.
        /// </summary>
        private static int IndexOrDefault(int? index)
        {
            if (index == null)
                return DefaultIndex;

            return index.Value;
        }

        private void SetDevice(DeviceSettings settings)
        {
            try
            {
                // Classification None means clear the slot at the given index; any other
                // classification forces that device.
                if (settings.Classification.Equals(Classification.None))
                {
                    ClearDevice(settings.Index);
                }
                else
                {
                    ForceDevice(settings);
                }
            }
            catch (Exception exception)
            {
                // The exception is logged as an error and swallowed, so the caller sees no
                // failure.
                Logger.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings,
                    exception);
            }
        }

        private void ForceDevice(DeviceSettings settings)
        {
            // The force result only decides which log line is written; nothing is sent to displays
            // in either case.
            if (_deviceManager.ForceDevice(settings, _host.Id))
            {
                int index = IndexOrDefault(settings.Index);

                Logger.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}",
                    settings.Classification,
                    _host, index);
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Information, 0,
                    "Failed to force \"{0}\" at {1}.{2}", settings.Classification, _host,
                    IndexOrDefault(settings.Index));
            }
        }

        private void ClearDevice(int? deviceIndex)
        {
            int index = IndexOrDefault(deviceIndex);
            var localIndex = (ushort) index;
            // Both the host lookup and the clear take the index as a ushort.
            DeviceDriverBase item = _host.GetDeviceAtIndex(localIndex);
            // If the slot is empty there is nothing to clear, and no message or log is produced.
            if (item == null)
                return;

            // The description is built before clearing so the message can still name the removed
            // device.
            string devName = $"{item.Classification} (\"{item.Name}\")";
            string message;

            // On success an information message is sent and logged; on failure a warning is sent
            // and logged at Warning level.
            if (_deviceManager.ClearDevice(_host.Id, localIndex, DeviceCollection.RemovalPolicy.LeaveGaps))
            {
                message = $"Cleared {devName} at {_host}.{localIndex}";
                SendMessage(new MsgEventArgs(message));

                Logger.TraceEvent(TraceEventType.Information, 0, message);
            }
            else
            {
                message = string.Format("Failed to clear \"{0}\"", item);
                SendMessage(new WarningMsgEventArgs(message));

                Logger.TraceEvent(TraceEventType.Warning, 0, message);
            }
        }
    }

    /// <summary>
    /// Implemented by both exported port handlers; SetControl receives the primary ports to
    /// process.
    /// </summary>
    internal interface BookmarkSite
    {
        void SetControl(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
