/*
 * Supplies small driver-side building blocks: a bootstrap component exported through MEF that
 * traces itself when built, two tables that map parameter ids to factory types, a builder that
 * turns an event id and slot into a DiagnosticEvent, and a generic base for driver factories. The
 * types do not call one another here; each plugs into a framework base class or interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolraLor = PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;

namespace BlacklightIIBridge.Driver {
    /// <summary>
    /// The export lets a MEF container find this class under the IServerBootstrapComponent
    /// contract.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DriveInvoker:InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent {
        internal DriveInvoker() {
            TraceConstruction();
        }

        public void TraceConstruction() {
            ServerBootstrapComponentExtensions.TraceConstructionExtension( this );
        }
    }
}
namespace BlacklightIIBridge.Driver {
    class PartitionDictionary:ParameterFactoryLookup<DeviceParameterId> {
        /// <summary>
        /// Left empty, so this table maps no device parameter id to a factory type.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> captionID =
            new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => captionID;
    }
}
namespace BlacklightIIBridge.Driver {
    sealed class ClientCollection:ParameterFactoryLookup<DiagnosticEventParameterId> {
        /// <summary>
        /// Only EventCount has a factory type here; other diagnostic parameter ids have no entry.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> captionID = new Dictionary
            <DiagnosticEventParameterId, Type> {
                {
                    DiagnosticEventParameterId.EventCount,
                    typeof( EventCountDeviceParameter.Factory ) }
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => captionID;
    }
}
namespace BlacklightIIBridge.Driver {
    sealed class ImageType:DiagnosticEventsBuilder<DiagnosticEvent> {
        protected override DiagnosticEvent BuildOne( EventId eventId, SolraLor.Domains.Slot slot ) =>
            new DiagnosticEvent( eventId, slot );
    }
}
namespace BlacklightIIBridge.Driver {
    /// <summary>
    /// T is reported as the device type, and the classification is fixed when a subclass calls the
    /// constructor.
    /// </summary>
    abstract class DirectorySerializer<T> : DeviceDriverFactory {
        readonly DanteDeviceClassification captionID;

        protected DirectorySerializer( DanteDeviceClassification captionID ) {
            this.captionID = captionID;
        }

        #region DeviceDriverFactory Members

        public override DanteDeviceClassification DeviceClassification => captionID;

        public override Type DeviceType => typeof( T );

        #endregion
    }
}
