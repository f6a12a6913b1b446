/*
 * Supplies the functions behind a Dante device's control view, plus helpers and a monitor for
 * virtual index limits. The functions are an LED that shows whether the device driver has been
 * browsed, and two text boxes that show the manufacturer and the model. Each function has a nested
 * builder exported through MEF that names it and passes on the assigner id and index. The
 * manufacturer and model functions share a base class. That base follows the driver's routing
 * device host, moves its subscription to whichever routing device is current, and refreshes
 * whenever that device's manufacturer-versions status changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.GenericControl
{

    internal static class DanteDeviceDriverExtensions 
    {
        #region External

        public static List<string> GetNetworkIpAddresses(this DanteDeviceDriver deviceDriver)
        {
            // When the driver is offline, every connection maps to an empty string, so the list
            // still has one entry per network connection.
            var selectAddress = deviceDriver.IsOnline
                                    ? (Func<DeviceConnection, string>)(connection =>
                                    {
                                        // A null connection or a remote interface that is down
                                        // gives an empty string instead of being skipped, which
                                        // keeps each entry at the same position as its connection.
                                        if (connection == null)
                                            return string.Empty;
                                        var interfaceStatus = connection.RemoteInterfaceStatus;
                                        if (!interfaceStatus.IsUp)
                                            return string.Empty;
                                        return interfaceStatus.IpAddress.ToString();
                                    })
                                    : (Func<DeviceConnection, string>)(connection => string.Empty);
            // Entries follow the enumeration order of the NetworkConnections values.
            return deviceDriver.NetworkConnections.Select(pair => pair.Value).Select(selectAddress).ToList();
        }

        #endregion
    }

    /// <summary>
    /// Shows an LED that is On only when a driver is assigned and reports that it has been browsed,
    /// and Off otherwise.
    /// </summary>
    internal sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {
        #region Constructors

        public DeviceHasBeenBrowsedFunction(FunctionId functionId) : base(functionId, DisplayAs.LedLabeledButton, LedValueEventArgs.Off) { }

        #endregion

        #region Methods

        /// <summary>
        /// After the base handling, the handler is moved from the old driver to the current one.
        /// Without this, a previously assigned driver would keep triggering refreshes of this
        /// function.
        /// </summary>
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            base.HandleDeviceChanged(oldDeviceDriver);
            if (oldDeviceDriver != null)
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            var deviceDriver = DanteDeviceDriver;
            if (deviceDriver != null)
                deviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
        }

        private void HandleHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            // The event carries no value, and the LED state is read again from the driver in
            // GetLedValue.
            Refresh();
        }

        protected override void RefreshDisplays()
        {
            SendToDisplays(GetLedValue());
        }

        private LedValueEventArgs GetLedValue()
        {
            var deviceDriver = DanteDeviceDriver;
            if (deviceDriver == null)
                return LedValueEventArgs.Off;
            if (!deviceDriver.HasBeenBrowsed)
                return LedValueEventArgs.Off;
            return LedValueEventArgs.On;
        }

        #endregion

        #region Nested Types

        [Export(typeof(IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            #region External

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity assignerId,
                                                                        int index)
            {
                // The name string, the assigner id and the index together form the identity of
                // this function instance.
                return new DeviceHasBeenBrowsedFunction(new FunctionId("DeviceHasBeenBrowsed", assignerId, index));
            }

            #endregion
        }

        #endregion
    }

    internal sealed class DeviceManufacturerFunction : ManufacturerVersionsFunction
    {
        #region Fields

        /// <summary>
        /// Empty text used as the initial value given to the base before any status has arrived.
        /// </summary>
        static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);

        #endregion

        #region Constructors

        public DeviceManufacturerFunction(FunctionId functionId) : base(functionId, DisplayAs.IpLabeledTextBox, EmptyText) { }

        #endregion

        #region Methods

        protected override void RefreshDisplays()
        {
            // The name is null when there is no routing device or no status yet. In that case
            // nothing is sent, and the displays keep whatever they last received.
            var manufacturerName = GetManufacturerName();
            if (manufacturerName != null)
                SendToDisplays(new TextValueEventArgs(manufacturerName));
        }

        private string GetManufacturerName()
        {
            return GetFromLatestStatus(status => status.ManufacturerName);
        }

        #endregion

        #region Nested Types

        [Export(typeof(IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            #region External

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity assignerId,
                                                                        int index)
            {
                return new DeviceManufacturerFunction(new FunctionId("DeviceManufacturer", assignerId, index));
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Base for functions that read the routing device's latest manufacturer-versions status. It
    /// holds the current routing device so that it can unsubscribe from that device later.
    /// </summary>
    internal abstract class ManufacturerVersionsFunction : DeviceStatusAssignerFunction
    {
        #region Internal

        /// <summary>
        /// The device whose LatestStatusChanged event this instance is currently subscribed to, or
        /// null.
        /// </summary>
        private RoutingDevice routingDevice;

        protected ManufacturerVersionsFunction(FunctionId functionId,
                                               DisplayAs displayAs,
                                               ValueEventArgs defaultValue = null) : base(functionId,
                                                                                          displayAs,
                                                                                          defaultValue) { }

        protected override bool CanGenerateOutput
        {
            get
            {
                // GetFromLatestStatus returns false (the default of bool) when there is no routing
                // device or no status, so output also needs an existing status.
                if (!base.CanGenerateOutput)
                    return false;
                return GetFromLatestStatus(status => status != null);
            }
        }

        /// <summary>
        /// Both subscriptions are updated before the base handling runs. This way, anything the
        /// base does already sees the new driver's routing device and not the old one.
        /// </summary>
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            UpdateRoutingDeviceHostSubscription(oldDeviceDriver);
            UpdateRoutingDeviceSubscription();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void UpdateRoutingDeviceHostSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            // Detaching from the old driver's host stops its routing device swaps from reaching
            // this function.
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= HandleRoutingDeviceChanged;
            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += HandleRoutingDeviceChanged;
        }

        private void UpdateRoutingDeviceSubscription()
        {
            // The cached field is the only record of the current subscription, so the handler must
            // be removed before the field is overwritten.
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged -= HandleLatestStatusChanged;
            // With no driver, the null-conditional sets routingDevice to null, and no new
            // subscription is made.
            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged += HandleLatestStatusChanged;
        }

        /// <summary>
        /// Returns default(T) until both a routing device and a status exist. For example, a
        /// selector of status =&gt; status.ModelName gives null before the first status arrives.
        /// </summary>
        protected T GetFromLatestStatus<T>(Func<DeviceManufacturerVersionsStatus, T> selector)
        {
            if (routingDevice == null)
                return default(T);
            var status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (status == null)
                return default(T);
            return selector(status);
        }

        private void HandleRoutingDeviceChanged(object sender, EventArgs e)
        {
            // The subscription moves to the host's new routing device before the refresh, so the
            // refresh reads that device's status.
            UpdateRoutingDeviceSubscription();
            Refresh();
        }

        private void HandleLatestStatusChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        #endregion
    }

    internal sealed class DeviceModelFunction : ManufacturerVersionsFunction
    {
        #region Fields

        /// <summary>
        /// Empty text used as the initial value given to the base before any status has arrived.
        /// </summary>
        static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);

        #endregion

        #region Constructors

        public DeviceModelFunction(FunctionId functionId) : base(functionId, DisplayAs.IpLabeledTextBox, EmptyText) { }

        #endregion

        #region Methods

        protected override void RefreshDisplays()
        {
            // As with the manufacturer, a null name skips the update, so the displays keep their
            // previous text.
            var modelName = GetModelName();
            if (modelName != null)
                SendToDisplays(new TextValueEventArgs(modelName));
        }

        private string GetModelName()
        {
            return GetFromLatestStatus(status => status.ModelName);
        }

        #endregion

        #region Nested Types

        [Export(typeof(IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            #region External

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity assignerId,
                                                                        int index)
            {
                return new DeviceModelFunction(new FunctionId("DeviceModel", assignerId, index));
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Maps each ownership state to a pair of button labels. In each pair, the first entry is four
    /// characters long and the second is the full word.
    /// </summary>
    internal static class OwnershipStateExtensions
    {

        #region Internal
                
        private static readonly string[] OwnLabels = { "Own ", "Own" };
        private static readonly string[] TakeLabels = { "Take", "Take" }; 
        private static readonly string[] ReleaseLabels = { "Rel ", "Release" };
        /// <summary>
        /// A free device offers the same labels as one that is already owned.
        /// </summary>
        private static readonly string[] FreeLabels = OwnLabels;

        #endregion

        #region External

        /// <summary>
        /// Free and Mine map to the Own labels, Theirs to Take, and TheirsTry to Release. Any other
        /// value throws ArgumentOutOfRangeException. The arrays returned are shared static
        /// instances, so a caller that changes one changes it for every caller.
        /// </summary>
        public static string[] GetLabels(this OwnershipState ownershipState)
        {
            switch (ownershipState)
            {
                case OwnershipState.Free:
                    return FreeLabels;
                case OwnershipState.Mine:
                    return OwnLabels;
                case OwnershipState.Theirs:
                    return TakeLabels;
                case OwnershipState.TheirsTry:
                    return ReleaseLabels;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
        
    }

    /// <summary>
    /// Exported as a server bootstrap component. It watches devices under the
    /// AllVirtualInputOutputIndexLimits regularity and reports the indices it controls as the
    /// allocated indices.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class VirtualIndexLimitsMonitor : DevicesMonitor, IReportsAllocatedIndices, IServerBootstrapComponent
    {
        #region Constants

        public const AssignerRegularity Regularity = AssignerRegularity.AllVirtualInputOutputIndexLimits;

        #endregion

        #region Fields

        public event EventHandler AllocatedIndicesChanged;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public VirtualIndexLimitsMonitor(DeviceControlResources resources,
                                         DevicesHost devicesHost) : base(resources,
                                                                         devicesHost,
                                                                         Regularity)
        {
            // Creates a DeviceRangeIndicesMonitor with the same regularity and with this monitor
            // as an argument.
            new DeviceRangeIndicesMonitor(Regularity, this);
        }

        #endregion

        #region Methods

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            // The base handling runs before the event is raised. Listeners that read
            // AllocatedIndices then see the state the base left after the connection.
            base.HandleControllerConnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            // Same order as on connection: base handling first, then the notification.
            base.HandleControllerDisconnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        #endregion

        #region IReportsAllocatedIndices Members

        /// <summary>
        /// ToArray builds a new array on every read, so a caller gets a snapshot and cannot change
        /// ControlledIndices through it.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

        void RaiseAllocatedIndicesChanged()
        {
            // The null-conditional makes raising the event a no-op when there are no subscribers.
            AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
