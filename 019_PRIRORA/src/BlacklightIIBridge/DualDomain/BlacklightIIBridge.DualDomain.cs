using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.Assigner;
using PRIRORA.DualDomainRouting;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.XLightBridge.Driver;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.AssignerLib;
using System;

/// <summary>
/// This NameSpace is launched when a Dual Domain Blacklight II Bridge device is connected to a Dante domain.
/// </summary>
namespace BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// This class is required to present the name of the Dual Domain Blacklight II Bridge device as a parameter input.
    /// </summary>
    #region StreamEventArgs
    internal sealed class StreamEventArgs : TextGenericFunction
    {
        /// <summary>
        /// These three labels, from short to long, are passed to the assigner function as its
        /// display names.
        /// </summary>
        private static readonly string[] currentLine = { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        private readonly int firstMessageAndchildWrapper;

        public StreamEventArgs(int outputCollection) : base(new TextValueEventArgs(string.Empty), false)
        {
            firstMessageAndchildWrapper = outputCollection;
            // SetIfValid means an assigned name is applied only while the input validity is Valid;
            // the device index given to the constructor keys the function.
            FunctionId functionId = new FunctionId("BlacklightIIBridgeDeviceName", TextAssignerRegularity.SetIfValid, firstMessageAndchildWrapper,0);
            SetFunctions(new TextGenericAssignerFunction(functionId, currentLine, this), new NoGenericStorage(this), new NoGenericGrouping(this));

            // Under Talberen the name input is marked valid straight away, so the value can be
            // assigned without waiting for validation from the device.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                // set input validity to valid
                GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
            }
        }

        /// <summary>
        /// We need something to cause the assignment so we use the function update.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Raising the event on every hardware update is what triggers the assignment;
            // subscribers get this instance's device index.
            BuildMemory();
        }

        #region outputEnabled

        /// <summary>
        /// This event is raised on a hardware update and carries the device index.
        /// </summary>
        public event EventHandler<IntValueEventArgs> childOutputAndchildWrapper;

        private void BuildMemory()
        {
            // Copy the event to a local first so a handler unsubscribing on another thread between
            // the null check and the call cannot cause a null reference.
            var memForwarder = childOutputAndchildWrapper;
            memForwarder?.Invoke(this, new IntValueEventArgs(firstMessageAndchildWrapper));
        }
        #endregion

    }
    #endregion

    /// <summary>
    /// This class is required to identify the input port of the attached Dual Domain Blacklight II Bridge device on a Dante domain.
    /// </summary>
    #region FunctionToken

    // select host domain streams
    internal sealed class FunctionToken : DeviceTerminalStreamsBuilder
    {
        /// <summary>
        /// Fixed terminal number used on the host network for every device this builder serves.
        /// </summary>
        private const short outputEnabled = 1;


        public FunctionToken(DanteDeviceDriver outputCollection, ISpecifiesDualDomainDevice childWrapper) : base(outputCollection, ShowAssemblyAndPublishLine(outputCollection), childWrapper)
        {
            // Checked here because the base constructor has already received the configuration
            // without any check.
            PriroraAssert.Assert(childWrapper != null);
        }

        private static Terminal ShowAssemblyAndPublishLine(DanteDeviceDriver outputCollection)
        {
            Host host = outputCollection?.NetHost;

            if (host == null)
            {
                // Callers must pass a driver with a host network; a null driver also lands here
                // rather than throwing a null reference.
                throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }
            // The terminal pairs the host's HostID with the fixed number held in outputEnabled, so
            // each host gets exactly one terminal.
            return new Terminal(host.Address.HostID, outputEnabled);
        }
    }
    #endregion

    /// <summary>
    /// This class is the start point of the import/export routing. It uses the custom 'Dante Capability' PackageClassification for the Blacklight II Bridge device to construct the routing class - or device capabilities.
    /// </summary>
    #region EditorService

    // this export provides all creation of streams to set up routing between creators and recipients in both the host and device domains
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class EditorService : StaticStreamsProvider
    {
        /// <summary>
        /// Shared creation policy means MEF builds one instance per container; its arguments come
        /// from the container's exports.
        /// </summary>
        [ImportingConstructor]
        EditorService(SelectionTable outputCollection, IProvidesBlacklightBridgeDualDomainDevices childWrapper) : base(PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance, outputCollection, childWrapper) { }
        /// <summary>
        /// This and ConnectionInfo build the same kind of builder and differ only in the device
        /// classification they pass to the base.
        /// </summary>
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new FunctionToken(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
    #endregion

    #region ConnectionInfo

    // this export provides all creation of streams to set up routing between creators and recipients in both the host and device domains

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesStaticStreams))]
    internal sealed class ConnectionInfo : StaticStreamsProvider
    {
        [ImportingConstructor]
        ConnectionInfo(SelectionTable outputCollection, IProvidesBlacklightBridgeDualDomainDevices childWrapper) : base(PRIRORA.XLightBridge.Driver.DeviceClassification.Instance, outputCollection, childWrapper) { }
        protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
        {
            return new FunctionToken(danteDeviceDriver, dualDomainDeviceConfiguration);
        }
    }
    #endregion

    #region StreamLoader
    /// <summary>
    /// This class is required to limit the number of MADI streams and TDM  channels from the Blacklight II Bridge device on a Dante domain.
    /// </summary>
    internal sealed class StreamLoader : MaxAccessibleTdmChannelCountReporter
    {
        #region Max Accessible Stream and Channel Reporter

        internal StreamLoader(int outputCollection, IProvidesBlacklightBridgeMadiResources childWrapper) : base(outputCollection, childWrapper)
        {
            // Called in the constructor so the limit holds before the first refresh from the base.
            RefreshMaximumAccessibleTdmChannels();
        }
        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            // Fixed cap that ignores the MADI resources passed to the constructor; any later
            // refresh sets it back to 256.
            MaximumAccessibleTdmChannels = 256;
        }

        #endregion
    }
    #endregion
}
