/*
 * A MADI Bridge device driver and the builders, factories and parameter lookups it is assembled
 * from. The driver's attributes declare its classification and specification. When its IO is built
 * and registered, it delegates GPI channel creation to MethodTreeDatabaseEditor and diagnostic
 * events to EmulatorTokenDatabaseEditor. DriveDictionaryDatabaseEditor creates driver instances
 * for a given classification. The ParameterFactoryLookup subclasses map parameter ids to factory
 * types for diagnostic events, GPI inputs, GPI outputs and the device.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace MadiBridge.Driver
{
    [DeviceClassification("MADI Bridge", false)]
    [DeviceSpecification(0x40, 0x40, 4, 4, 0x0, 0x0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [MadiBridgeDeviceContracts]
    internal sealed partial class ServerManagerDatabaseEditor : DanteDeviceDriver<DeviceParameterId>
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Static trace source shared by all driver instances for general logging.
        /// </summary>
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource(
                "MadiBridge.Driver.MadiBridgeDeviceDriver");

        /// <summary>
        /// A separate source fixed at Information level, so informational messages are kept apart
        /// from the general trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace
            = new SeverityTraceSource(
                "MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information);

        #endregion

        #region Overrides

        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        /// <summary>
        /// Base registration runs first, then AllocateStoreAndExtractControl, so the latter runs
        /// after the base has built and registered the IO for netHost.
        /// </summary>
        protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            AllocateStoreAndExtractControl();
        }

        /// <summary>
        /// Each call returns a new builder, which creates four input or four output GPI channels
        /// per IO family profile.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new MethodTreeDatabaseEditor();
        }

        /// <summary>
        /// Each call returns a new builder that turns an event id and slot into a DiagnosticEvent.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new EmulatorTokenDatabaseEditor();
        }

        #endregion

        #region Ctor

        /// <summary>
        /// FinishInit is the last constructor step, after the base has taken host and indexOnHost.
        /// </summary>
        public ServerManagerDatabaseEditor(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            FinishInit();
        }

        #endregion
    }

    /// <summary>
    /// Builds one DiagnosticEvent per call directly from the event id and slot it is given, with no
    /// other state.
    /// </summary>
    internal sealed class EmulatorTokenDatabaseEditor
        : DiagnosticEventsBuilder<PRIRORA.MadiBridge.Driver.DiagnosticEvent>
    {
        #region Overrides

        protected override PRIRORA.MadiBridge.Driver.DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
        {
            return new PRIRORA.MadiBridge.Driver.DiagnosticEvent(eventId, slot);
        }

        #endregion
    }

    /// <summary>
    /// Diagnostic events expose one parameter, EventCount; any other id has no factory in this
    /// table.
    /// </summary>
    internal sealed class BookmarkInfoDatabaseEditor
        : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Static and built once, so every lookup instance shares the same table.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> factories
            = new Dictionary<DiagnosticEventParameterId, Type>
                  {
                      { DiagnosticEventParameterId.EventCount, typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory) }
                  };

        #endregion

        #region Overrides

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;

        #endregion
    }

    /// <summary>
    /// Creates MADI Bridge drivers for the classification passed in; DeviceType reports the driver
    /// type it produces.
    /// </summary>
    internal class DriveDictionaryDatabaseEditor : DeviceDriverFactory
    {
        #region Readonly & Static Fields

        private readonly PRIRORA.MadiBridge.Driver.MadiBridgeDeviceClassification classification;

        #endregion

        #region Ctor

        internal DriveDictionaryDatabaseEditor(PRIRORA.MadiBridge.Driver.MadiBridgeDeviceClassification classification)
        {
            this.classification = classification;
        }

        #endregion

        #region Overrides

        public override DanteDeviceClassification DeviceClassification => classification;
        public override Type DeviceType => typeof(ServerManagerDatabaseEditor);

        /// <summary>
        /// Each call constructs a fresh driver for the given host and index, which then runs its
        /// own FinishInit.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            return new ServerManagerDatabaseEditor(host, indexOnHost);
        }

        #endregion
    }

    internal sealed class MethodTreeDatabaseEditor
        : DeviceIOBuilder
    {
        #region Overrides

        /// <summary>
        /// Chooses the channel type from the profile's IO style; for example, an Input profile
        /// yields AddinSiteDatabaseEditor instances with indexes 1, 2, 3 and 4 on the profile's
        /// slot.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Bidirectional:
                    // GPI channels here are either input or output, so a bidirectional profile is
                    // rejected.
                    throw new ArgumentException();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // Enumerable.Range(1, 4) yields 1 through 4, so channel indexes are one-based.
                    return Enumerable.Range(1, 4)
                                     .Select(
                                         index => new AddinSiteDatabaseEditor(
                                                         ioFamilyProfile.Slot, index))
                                     .ToArray<DeviceIO>();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    // Same one-based indexes 1 to 4 as the inputs, but each channel is an ownable
                    // output.
                    return Enumerable.Range(1, 4)
                                     .Select(
                                         index => new DatabaseOptionsDatabaseEditor(
                                                         ioFamilyProfile.Slot, index))
                                     .ToArray<DeviceIO>();

                default:
                    // Any IO style not listed above is reported as out of range.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }

    /// <summary>
    /// GPI inputs have only a State parameter, built by SwitchParameterFactory.
    /// </summary>
    internal sealed class StoreTableDatabaseEditor
        : ParameterFactoryLookup<GpiInputParameterId>
    {
        #region Readonly & Static Fields

        private static readonly Dictionary<GpiInputParameterId, Type> factories
            = new Dictionary<GpiInputParameterId, Type>
                  {
                      { GpiInputParameterId.State, typeof(SwitchParameterFactory) }
                  };

        #endregion

        #region Overrides

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => factories;

        #endregion
    }

    internal sealed class SolutionContextDatabaseEditor
        : ParameterFactoryLookup<GpiOutputParameterId>
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Outputs share the State switch with inputs and add Owner and OwnershipState, matching
        /// the IOwnable output channel.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> factories
            = new Dictionary<GpiOutputParameterId, Type>
                  {
                      { GpiOutputParameterId.State, typeof(SwitchParameterFactory) },
                      {
                          GpiOutputParameterId.Owner,
                          typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                      },
                      {
                          GpiOutputParameterId.OwnershipState,
                          typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                      }
                  };

        #endregion

        #region Overrides

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => factories;

        #endregion
    }

    internal class ControlInvokerDatabaseEditor
        : ParameterFactoryLookup<DeviceParameterId>
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Six device-level parameters: owner name, ownership state, three bulk ownership actions
        /// (own unowned, own or take all, release all owned) and the reset macro.
        /// </summary>
        private static readonly
            Dictionary<DeviceParameterId, Type> factories
                = new Dictionary<DeviceParameterId, Type>
                      {
                          {
                              DeviceParameterId.Owner,
                              typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                          },
                          {
                              DeviceParameterId.OwnershipState,
                              typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                          },
                          {
                              DeviceParameterId.AttemptOwnUnowned,
                              typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory)
                          },
                          {
                              DeviceParameterId.AttemptOwnTakeAll,
                              typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.
                                     Factory)
                          },
                          {
                              DeviceParameterId.AttemptReleaseAllOwned,
                              typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.
                                     Factory)
                          },
                          {
                              DeviceParameterId.ResetDevice,
                              typeof(PRIRORA.TempestDante.IODevice.Control.ResetDeviceMacroDeviceParameter.Factory)
                          }
                      };

        #endregion

        #region Overrides

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;

        #endregion
    }
}
