/*
 * Maps device classifications to stage box driver types and builds driver instances for a host
 * device, through a shared MEF-exported factory. The classification lookup is built once from the
 * DeviceClassification attribute on each registered driver type. The three drivers differ in their
 * default configuration, bulk channel counts and the converter arrays their settings report. After
 * the base registration, each driver's BuildAndRegisterIO creates a bulk audio IO block and passes
 * its two enumerators to DisableTemplate.BuildAnalogueIO.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard;
using IOCard;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using DeviceClassificationAttribute = PRIRORA.NetworkTypes.IODevice.DeviceClassificationAttribute;

namespace LiveStageBox
{
    [Export]
    [Export(typeof(OptionsDictionaryServerLayout))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class StageBoxDriverFactory : OptionsDictionaryServerLayout
    {
        /// <summary>
        /// The keys are the only driver types the factory accepts. Each delegate receives the host
        /// device and the id already narrowed to ushort. Every type added here must carry a
        /// DeviceClassification attribute, because typesByClassification reads it for each key.
        /// </summary>
        private static readonly Dictionary<Type, Func<RegistryScopeServerLayout, ushort, ContextServiceServerLayout>>
            driverFactories = new Dictionary<Type, Func<RegistryScopeServerLayout, ushort, ContextServiceServerLayout>>
            {
                { typeof(AspectFactoryServerLayout), (device, id) => new AspectFactoryServerLayout(device, id) },
                { typeof(Ml3232Driver), (device, id) => new Ml3232Driver(device, id) },
                { typeof(MlI32Driver), (device, id) => new MlI32Driver(device, id) },
                { typeof(MlO32Driver), (device, id) => new MlO32Driver(device, id) }
            };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below driverFactories or it
        /// would read a null field. Two driver types with the same classification would make
        /// ToDictionary throw during type initialization.
        /// </summary>
        private static readonly Dictionary<Classification, Type> typesByClassification =
            driverFactories.Keys.ToDictionary(t => t.EnablePane<DeviceClassificationAttribute>(false).Classification, t => t);

        Dictionary<Classification, Type> OptionsDictionaryServerLayout.QuoteReference
        {
            get
            {
                return typesByClassification;
            }
        }

        public StageBoxDriverFactory() { }

        /// <summary>
        /// An unregistered type throws NotSupportedException. An exception during construction is
        /// only traced and turned into a null return, so callers must check the result for null.
        /// </summary>
        DeviceOptionsServerLayout OptionsDictionaryServerLayout.UncheckMethod(Type driverType, RegistryScopeServerLayout hostDevice, int deviceId)
        {
            ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(TraceEventType.Verbose, 0, "Factory.CreateDeviceDriver \"{0}\" on {1}.", driverType, hostDevice.Id);
            if (!driverFactories.ContainsKey(driverType))
                throw new NotSupportedException(String.Format("Stage box driver factory does not support {0}", driverType));

            DeviceOptionsServerLayout driver;
            try
            {
                // In the default unchecked context the cast wraps ids outside 0 to 65535; for
                // example 65536 becomes 0.
                driver = driverFactories[driverType](hostDevice, (ushort)deviceId);
            }
            catch (Exception ex)
            {
                ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(TraceEventType.Error, 0, "Factory.CreateDeviceDriver \"{0}\" on {1} failed: {2}", driverType, hostDevice.Id, ex);
                driver = null;
            }
            return driver;
        }

        public override string ToString()
        {
            return "StageBox driver factory";
        }
    }

    [DeviceClassification("Live I/O ML 32.32", true)]
    internal sealed class Ml3232Driver : ContextServiceServerLayout
    {
        PluginTypeServerLayout bulkIO;

        /// <summary>
        /// Passed to the base constructor; both entries use the same value.
        /// </summary>
        public static readonly Configuration DefaultConfiguration = new Configuration(new[] 
                                    { OptionsLoaderServerLayout.firstName, OptionsLoaderServerLayout.firstName });

        internal Ml3232Driver(RegistryScopeServerLayout device, ushort id)
            :base(device, id, DefaultConfiguration)
        {
            EditMemory();
        }

        public override DeviceSettings Settings
        {
            get
            {
                // A new settings object is built on every read. Shared fields are filled by
                // EnableAssistant, then ToArray copies the ADC and DAC sequences into new arrays.
                Ml3232Settings result = new Ml3232Settings();
                EnableAssistant(result);
                result.Adcs = DisableTemplate.EditDrive().ToArray();
                result.Dacs = DisableTemplate.AttachContext().ToArray();
                return result;
            }
        }

        /// <summary>
        /// Null until BuildAndRegisterIO has run.
        /// </summary>
        protected override PluginTypeServerLayout BulkDeviceIO
        {
            get 
            { 
                return bulkIO; 
            }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base registration runs first, then SelectStore, and only then is the bulk block
            // created on the base's BulkIOSubHost.
            base.BuildAndRegisterIO(netHost);
            SelectStore(netHost);

            // The first count matches the ADC side and the second the DAC side. MlI32Driver passes
            // 32 and 0 and reports only Adcs, while MlO32Driver passes 0 and 32 and reports only
            // Dacs.
            bulkIO = new PluginTypeServerLayout(base.BulkIOSubHost, (ushort)32, (ushort)32, Signals.Audio, 1);
            BatchBuildActivity(bulkIO, true);
            // Both enumerators are passed even when one side has zero channels.
            DisableTemplate.BuildAnalogueIO(bulkIO.NavigateDialog.GetEnumerator(),
                                 bulkIO.CopyEmulator.GetEnumerator());
        }
    }

    [DeviceClassification("Live I/O ML I.32", true)]
    internal sealed class MlI32Driver : ContextServiceServerLayout
    {
        PluginTypeServerLayout bulkIO;

        public static readonly Configuration DefaultConfiguration = new Configuration(new[] 
                                    { OptionsLoaderServerLayout.filterInitialized, OptionsLoaderServerLayout.filterInitialized });

        internal MlI32Driver(RegistryScopeServerLayout device, ushort id)
            : base(device, id, DefaultConfiguration)
        {
            EditMemory();
        }

        public override DeviceSettings Settings
        {
            get
            {
                // Only ADC state is reported, matching the zero second count in
                // BuildAndRegisterIO.
                MlI32Settings result = new MlI32Settings();
                EnableAssistant(result);
                result.Adcs = DisableTemplate.EditDrive().ToArray();
                return result;
            }
        }

        protected override PluginTypeServerLayout BulkDeviceIO
        {
            get 
            { 
                return bulkIO; 
            }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            SelectStore(netHost);
            // 32 on the first side and none on the second.
            bulkIO = new PluginTypeServerLayout(base.BulkIOSubHost, (ushort)32, (ushort)0, Signals.Audio, 1);
            BatchBuildActivity(bulkIO, true);
            DisableTemplate.BuildAnalogueIO(bulkIO.NavigateDialog.GetEnumerator(),
                                 bulkIO.CopyEmulator.GetEnumerator());
        }
    }

    [DeviceClassification("Live I/O ML O.32", true)]
    internal sealed class MlO32Driver : ContextServiceServerLayout
    {
        PluginTypeServerLayout bulkIO;

        public static readonly Configuration DefaultConfiguration = new Configuration(new[] 
                                    { OptionsLoaderServerLayout.timerInstance, OptionsLoaderServerLayout.timerInstance });

        internal MlO32Driver(RegistryScopeServerLayout device, ushort id)
            : base(device, id, DefaultConfiguration)
        {
            EditMemory();
        }

        public override DeviceSettings Settings
        {
            get
            {
                // Only DAC state is reported, matching the zero first count in BuildAndRegisterIO.
                MlO32Settings result = new MlO32Settings();
                EnableAssistant(result);
                result.Dacs = DisableTemplate.AttachContext().ToArray();
                return result;
            }
        }

        protected override PluginTypeServerLayout BulkDeviceIO
        {
            get
            {
                return bulkIO;
            }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            SelectStore(netHost);
            // None on the first side and 32 on the second, the mirror of MlI32Driver.
            bulkIO = new PluginTypeServerLayout(base.BulkIOSubHost, 0, (ushort)32, Signals.Audio, 1);
            BatchBuildActivity(bulkIO, true);
            DisableTemplate.BuildAnalogueIO(bulkIO.NavigateDialog.GetEnumerator(),
                                 bulkIO.CopyEmulator.GetEnumerator());
        }
    }
}
