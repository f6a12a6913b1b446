/*
 * Presents one DAC channel as DacSettings: reading builds settings from the channel's name and
 * gain parameters, applying settings writes only the fields marked set, and changes raised by
 * either parameter are forwarded as single-field settings through UnregisterActivity.
 * DisconnectImage builds a whole card's worth of channels, creating the memory-backed gain
 * providers first and registering them with the card before wrapping each one in an instance.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    internal class GroupInvokerServerLayout : MethodScopeServerLayout<DacSettings>
    {
        #region Fields

        /// <summary>
        /// Keyed by Gain and AchievedGain as supplied by the provider's ToggleOutline; the same
        /// values are handed to the base class.
        /// </summary>
        private readonly Dictionary<FileSiteServerLayout, GroupEventArgsServerLayout>
            parameters;

        private ComponentTreeServerLayout nameParameter;

        #endregion

        #region Constructors

        private GroupInvokerServerLayout(int index,
                                     MenuContextServerLayout context,
                                     ComponentTreeServerLayout name,
                                     Dictionary<FileSiteServerLayout, GroupEventArgsServerLayout>
                                         dacParameters)
            : base(index,
                                          context,
                                          dacParameters.Values.ToArray())
        {
            NameInMemory = name;
            parameters = dacParameters;
            // Runs after both fields are assigned, since the handlers are attached through
            // NameInMemory and SaveTextFile.
            AttachHandlers();
        }

        #endregion

        #region Properties

        public ComponentTreeServerLayout NameInMemory
        {
            get { return nameParameter; }
            private set { nameParameter = value; }
        }

        internal XmlFileServiceServerLayout SaveTextFile
        {
            // Indexing throws KeyNotFoundException if the Gain key is absent; the as cast yields
            // null for a parameter of another type.
            get { return parameters[FileSiteServerLayout.Gain] as XmlFileServiceServerLayout; }
        }

        internal XmlFileServiceServerLayout AttachResource
        {
            get
            {
                return parameters[FileSiteServerLayout.AchievedGain] as XmlFileServiceServerLayout
                    ;
            }
        }

        public override DacSettings OrderToolbar
        {
            get
            {
                // After disposal no settings snapshot is produced.
                if (Disposed) {
                    return null;
                }
                return new DacSettings
                {
                    Name = NameInMemory.SortXmlFile,
                    Gain = SaveTextFile.FormattedValue,
                };
            }
        }

        #endregion

        #region Methods

        private void AttachHandlers()
        {
            NameInMemory.idCache += OnNameUpdated;
            SaveTextFile.ValueUpdated += OnGainUpdated;
        }

        public override bool BuildContext(DacSettings settings)
        {
            if (Disposed) {
                return false;
            }
            if (settings == null) {
                return false;
            }
            // Fields not marked set are left untouched, so a partial DacSettings changes only what
            // it carries.
            if (settings.FieldIsSet(DacSettings.Fields.Name)) {
                NameInMemory.ExitContext(settings.Name);
            }
            if (settings.FieldIsSet(DacSettings.Fields.Gain)) {
                SaveTextFile.RequestSet(settings.Gain);
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The name parameter is disposed and the reference cleared so a repeated
                    // dispose skips it; base disposal runs in finally even if this throws.
                    ComponentTreeServerLayout name = NameInMemory;
                    if (name != null) {
                        ((DialogLoaderServerLayout) name).Dispose();
                        NameInMemory = null;
                    }
                    WindowServiceServerLayout.EnablePane(parameters.Values);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public static GroupInvokerServerLayout[] DisconnectImage
            (TextFileTokenServerLayout card,
             MenuContextServerLayout[] contexts,
             ComponentTreeServerLayout[] names)
        {
            // One provider per context, each given its position as the DAC index, so the index
            // must fit in a ushort.
            XmlFileProviderServerLayout[] dacs =
                contexts.Select(
                    (context, index) =>
                        new XmlFileProviderServerLayout(card, (ushort) index)).ToArray();
            card.ToggleGroup(dacs);
            // names is indexed in step with contexts, so it needs at least as many entries; the
            // providers are registered with the card before any instance is built.
            return contexts.Select((context, index) =>
                new GroupInvokerServerLayout(index,
                                          context,
                                          names[index],
                                          dacs[index].ToggleOutline))
                .ToArray();
        }

        private void OnNameUpdated(object sender,
                                  ParameterValueEventArgs<string> e)
        {
            // Only Name is filled, so the forwarded settings describe just this change.
            UnregisterActivity(new DacSettings
            {
                Name = e.Value,
            });
        }

        private void OnGainUpdated(object sender,
                            ParameterValueEventArgs<double> e)
        {
            UnregisterActivity(new DacSettings
            {
                Gain = e.Value
            });
        }

        #endregion
    }
// ReSharper restore InconsistentNaming
}
