/*
 * One ADC channel of the card, built by GenerateAssistant and exposing its options as typed
 * properties over a single PluginContext-keyed table. GenerateAssistant creates a ContextAttribute
 * word per channel and registers these words with the shared ones on the loader. It then fills
 * each channel's table from IconSet.LoadMenuItem over the shared options, the word's three options
 * and new gain-offset nodes. After construction OpenResource subscribes to each option's change
 * event and forwards changes as partial AdcSettings through ViewRegistry, while AllocateStub
 * applies incoming AdcSettings field by field and ExitPackage reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.NodeEditor;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    public sealed class ServerList : ContextLoader<AdcSettings>
    {
        /// <summary>
        /// Every typed property below indexes this table, so a missing key throws
        /// KeyNotFoundException and an entry of another type comes back as null from the as cast.
        /// </summary>
        private readonly Dictionary<PluginContext, DeploymentManager> parentHandler;

        private IconContext queryCache;
        public IconContext NameInMemory
        {
            get { return queryCache; }
            private set { queryCache = value; }
        }

        public MenuStack PrintClient
        {
            get { return parentHandler[PluginContext.Gain] as MenuStack; }
        }

        public SelectionService UnregisterResource
        {
            get { return parentHandler[PluginContext.AchievedGain] as SelectionService; }
        }

        public TreeNodeType RebuildView
        {
            get { return parentHandler[PluginContext.GainOffset] as TreeNodeType; }
        }

        /// <summary>
        /// Looked up as DiskService but exposed as TreeNodeType, matching the DiskService that
        /// GenerateAssistant stores under this key.
        /// </summary>
        public TreeNodeType CheckRegistry
        {
            get { return parentHandler[PluginContext.AchievedGainOffset] as DiskService; }
        }

        public SelectionStack<bool> BatchBuildClient
        {
            get { return parentHandler[PluginContext.HighSensitivity] as SelectionStack<bool>; }
        }

        public SelectionStack<bool> DeployCommand
        {
            get { return parentHandler[PluginContext.PhantomPower] as SelectionStack<bool>; }
        }

        public SelectionStack<bool> NavigateNetwork
        {
            get { return parentHandler[PluginContext.Attention] as SelectionStack<bool>; }
        }

        
        public SelectionStack<bool> SearchAspect
        {
            get { return parentHandler[PluginContext.Pad] as SelectionStack<bool>; }
        }

        public SelectionStack<bool> UncheckConfig
        {
            get { return parentHandler[PluginContext.HpfIn] as SelectionStack<bool>; }
        }

        public SelectionStack<bool> PublishDeployment
        {
            get { return parentHandler[PluginContext.Limiter] as SelectionStack<bool>; }
        }

        public override AdcSettings ExitPackage
        {
            get
            {
                // Returns null after disposal; otherwise it builds a new snapshot on each read,
                // and the snapshot leaves out achieved gain.
                if (Disposed)
                    return null;

                AdcSettings result = new AdcSettings();
                result.Name = NameInMemory.ViewDevice;
                result.PhantomPower = DeployCommand.FormattedValue;
                result.Attention = NavigateNetwork.FormattedValue;
                result.Pad = SearchAspect.FormattedValue;
                result.Filter = UncheckConfig.FormattedValue;
                result.Limiter = PublishDeployment.FormattedValue;
                result.HighSensitivity = BatchBuildClient.FormattedValue;
                result.Gain = PrintClient.FormattedValue;
                return result;
            }
        }


        private ServerList(int partition, FileTable session, IconContext idInstance, Dictionary<PluginContext, DeploymentManager> userDataAvailable) :
            base(partition, session, userDataAvailable.Values.ToArray())
        {
            NameInMemory = idInstance;
            parentHandler = userDataAvailable;
            // The table must be assigned before OpenResource, which reads every option through it.
            OpenResource();
        }

        private void OpenResource()
        {
            // Name changes arrive through cancelHandle on the name memory; all other changes
            // arrive through the options' ValueUpdated events.
            NameInMemory.cancelHandle += LoadDomain;
            PrintClient.ValueUpdated += ProcessResource;
            BatchBuildClient.ValueUpdated += SortActivity;
            DeployCommand.ValueUpdated += FormatAssembly;
            NavigateNetwork.PropagationPolicy = TemplateType.Cousins;
            NavigateNetwork.ValueUpdated += AddDevice;
            SearchAspect.ValueUpdated += JoinSolution;
            UncheckConfig.ValueUpdated += ExtractStore;
            PublishDeployment.ValueUpdated += PublishClient;
            ViewAddin();
        }

        private void ViewAddin()
        {
            // This one map instance, pairing the high-sensitivity option with -15.1 and the pad
            // option with -20.0, is shared by both gain-offset nodes.
            Dictionary<SelectionStack<bool>, double> maskMap = new Dictionary<SelectionStack<bool>, double>
            {
                {BatchBuildClient, -15.1},
                {SearchAspect, -20.0},
            };
            RebuildView.UnregisterStore(maskMap);
            CheckRegistry.UnregisterStore(maskMap);
            UnregisterResource.AttachControl(CheckRegistry);
        }

        private void PublishDevice()
        {
            // The change handlers for gain, high sensitivity and pad all come here, so these three
            // fields are always sent together; every other option sends only its own field.
            AdcSettings status = new AdcSettings
            {
                Gain = PrintClient.FormattedValue,
                HighSensitivity = BatchBuildClient.FormattedValue,
                Pad = SearchAspect.FormattedValue,
            };
            ViewRegistry(status);
        }

        public override bool AllocateStub(AdcSettings settings)
        {
            // Nothing is applied once disposed or for null settings, and both cases return false.
            if (Disposed)
                return false;
            if (settings == null)
                return false;

            // Fields are applied in a fixed order, with gain after pad and high sensitivity last.
            // RequestSet results are ignored, so true means only that the settings object was
            // accepted.
            if (settings.FieldIsSet(AdcSettings.Fields.NAME))
            {
                NameInMemory.UpdatePartition(settings.Name);
            }
            if (settings.FieldIsSet(AdcSettings.Fields.PHANTOM_POWER))
            {
                DeployCommand.RequestSet(settings.PhantomPower);
            }
            if (settings.FieldIsSet(AdcSettings.Fields.ATTENTION))
            {
                NavigateNetwork.RequestSet(settings.Attention);
            }
            
            if (settings.FieldIsSet(AdcSettings.Fields.PAD))
            {
                SearchAspect.RequestSet(settings.Pad);
            }
            
            if (settings.FieldIsSet(AdcSettings.Fields.FILTER))
            {
                UncheckConfig.RequestSet(settings.Filter);
            }
            
            if (settings.FieldIsSet(AdcSettings.Fields.LIMITER))
            {
                PublishDeployment.RequestSet(settings.Limiter);
            }
            if (settings.FieldIsSet(AdcSettings.Fields.GAIN))
            {
                PrintClient.RequestSet(settings.Gain);
            }
            
            if (settings.FieldIsSet(AdcSettings.Fields.HIGH_SENSITIVITY))
            {
                BatchBuildClient.RequestSet(settings.HighSensitivity);
            }

            return true;
        }
        /// <summary>
        /// Destroy this Adc Control
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The name memory is disposed and cleared before the options are handed to
                    // ActionConverterPaneSite, and base disposal runs in finally even if either
                    // step throws.
                    IconContext memory = NameInMemory;
                    if (memory != null)
                    {
                        memory.Dispose();
                        NameInMemory = null;
                    }
                    Utils.ActionConverterPaneSite.LoadMenuItem(parentHandler.Values);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// memories needs at least one entry per session, or memories[ii] throws
        /// IndexOutOfRangeException while the channels are built.
        /// </summary>
        internal static ServerList[] GenerateAssistant(DeploymentLoader writer, FileTable[] sessions, IconContext[] memories)
        {
            // Channel words are numbered by their position in sessions, which sets each word's
            // address through ContextAttribute.
            ContextAttribute[] collidingWords = sessions.Select((session, ii) => new ContextAttribute(writer, (ushort)ii)).ToArray();
            Dictionary<PluginContext, MenuSerializer> range = PartitionInvoker.AttachContext(writer);
            // The channel words and the shared ones from AttachContext are registered with the
            // loader together, before any channel is built.
            writer.ListAddin(Utils.ActivatorLayoutPaneSite.LoadMenuItem<MenuSerializer>(new IEnumerable<MenuSerializer>[] { collidingWords, range.Values }));
            // A single DeploymentInvoker serves the gain-offset nodes of every channel.
            DeploymentInvoker state = new DeploymentInvoker(writer);
            Func<int, Dictionary<PluginContext, DeploymentManager>> starter = ii =>
            {
                Dictionary<PluginContext, DeploymentManager> replacement = IconSet.LoadMenuItem<PluginContext>(range, ii);

                // Dictionary.Add throws ArgumentException on a duplicate key, so the table from
                // IconSet must not already hold Gain, AchievedGain, HighSensitivity, GainOffset or
                // AchievedGainOffset.
                foreach (var kvp in collidingWords[ii].UpdateTeltanex)
                    replacement.Add(kvp.Key, kvp.Value);

                replacement.Add(PluginContext.GainOffset, new ActionInvoker(state));
                replacement.Add(PluginContext.AchievedGainOffset, new DiskService(state));
                return replacement;
            };
            // ToArray runs the starter once per channel here, so each ServerList gets its own
            // table and its own offset nodes.
            return sessions.Select((session, ii) => new ServerList(ii, session, memories[ii], starter(ii))).ToArray();
        }

        /// <summary>
        /// NameParameter has been changed, update memory
        /// </summary>
        private void LoadDomain(object sender, ParameterValueEventArgs<string> cache)
        {
            AdcSettings settings = new AdcSettings
            {
                Name = cache.Value,
            };
            ViewRegistry(settings);
        }

        /// <summary>
        /// GainParameter has been changed, update deviceManager options
        /// </summary>
        private void ProcessResource(object sender, ParameterValueEventArgs<double> cache)
        {
            PublishDevice();
        }

        /// <summary>
        /// HighSensitivityParameter deviceManager options have been changed, update memory
        /// </summary>
        private void SortActivity(object sender, ParameterValueEventArgs<bool> cache)
        {
            PublishDevice();
        }

        /// <summary>
        /// PhantomPowerParameter deviceManager options have been changed, update memory.
        /// </summary>
        private void FormatAssembly(object sender, ParameterValueEventArgs<bool> cache)
        {
            AdcSettings settings = new AdcSettings
            {
                PhantomPower = cache.Value,
            };
            ViewRegistry(settings);
        }

        /// <summary>
        /// Attention options have been changed, update memory.
        /// </summary>
        private void AddDevice(object sender, ParameterValueEventArgs<bool> cache)
        {
            AdcSettings settings = new AdcSettings
            {
                Attention = cache.Value,
            };
            ViewRegistry(settings);
        }

        
        /// <summary>
        /// Pad options have been changed, update memory
        /// </summary>
        private void JoinSolution(object sender, ParameterValueEventArgs<bool> cache)
        {
            PublishDevice();
        }

        /// <summary>
        /// Filter options have been changed, update memory
        /// </summary>
        private void ExtractStore(object sender, ParameterValueEventArgs<bool> cache)
        {
            AdcSettings settings = new AdcSettings
            {
                Filter = cache.Value,
            };
            ViewRegistry(settings);
        }

        /// <summary>
        /// Limiter options have been changed, update memory
        /// </summary>
        private void PublishClient(object sender, ParameterValueEventArgs<bool> cache)
        {
            AdcSettings settings = new AdcSettings
            {
                Limiter = cache.Value,
            };
            ViewRegistry(settings);
        }
    }
}
