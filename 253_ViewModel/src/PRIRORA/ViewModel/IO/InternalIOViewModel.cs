/*
 * Presents one internal I/O unit, numbered by a 1-based index (1 or 2 wherever the letter form is
 * read), as a device element whose children are assigner controls and per-channel I/O view models.
 * The constructor builds the fixed controls and sixteen ADC gain controls, then waits for
 * settings. The first non-empty settings build the ADC, DAC and RENSAVIA collections and later
 * settings update those same collections in place. Load binds every control under a PerInternalIO
 * assigner scope keyed by Index, and changes to the current hardware model rename the unit and
 * reapply the I/O name prefixes. IncreaseTextFileAndAddCommand sends a single channel's settings
 * value to the matching child by its type and position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO.Device;
using PRIRORA.ViewModel.SystemCapabilities;
using RouteNamesAssignerSet = global::ViewModel.RouteNamesAssignerSet;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    ///   Corresponds to either InternalIO_A or InternalIO_B.
    /// </summary>
    public sealed class InternalIOViewModel : DeviceElementViewModel, IHasParameterValueDisplayString
    {
        #region Fields

        private readonly int index;
        /// <summary>
        /// False until the first settings have built the I/O collections; OnSettingsChanged uses it
        /// to choose between CreateIo and UpdateIo, and CreateIo uses it to refuse a second build.
        /// </summary>
        private bool ioCreated;
        private LedAssignerControlViewModel isFitted;
        private SettingsViewModel settingsViewModel;
        private ChangeSettingsViewModel changeSettings;
        private VersionListAssignerControlViewModel firmware;
        private SelectableRealAssignerControlData[] adcGains;
        private SelectableRealAssignerControlData dacGain;
        private LedSwitchAssignerControlViewModel clearAttentionLeds;
        private ValueDisplayStringViewModel selectedValueDisplayString;
        private ReadOnlyCollection<AdcViewModel> adcs;
        private ReadOnlyCollection<DacViewModel> dacs;
        private ReadOnlyCollection<RensaviaInputPairViewModel> rensaviaInputPairs;
        private ReadOnlyCollection<RensaviaOutputPairViewModel> rensaviaOutputPairs;
        private RouteNamesAssignerSet routeNames;

        #endregion

        #region Constructor

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name="index">
        ///   The index of this internal I/O.
        /// </param>
        public InternalIOViewModel(int index)
            : base(null)
        {
            // Subscribes to the shared model singleton so the name and the I/O name prefixes
            // follow the connected hardware model. Dispose below unsubscribes, so the
            // singleton releases this instance.
            this.index = index;
            ModelViewModel.Instance.CurrentChanged += OnCurrentModelChanged;
            InitializeChildren();
        }

        private void InitializeChildren()
        {
            // Sets the name for the model that is current now, because OnCurrentModelChanged only
            // runs on later model changes.
            UpdateName();

            // Each property is assigned inside the argument list, so every control is stored in
            // its field and registered as a child in the same statement.
            AddChildren(IsFitted = new LedAssignerControlViewModel(),
                Settings = new SettingsViewModel(),
                ChangeSettings = new ChangeSettingsViewModel(),
                Firmware = new VersionListAssignerControlViewModel(),
                DacGain = new SelectableRealAssignerControlData(),
                ClearAttentionLeds = new LedSwitchAssignerControlViewModel(),
                SelectedValueDisplayString = new ValueDisplayStringViewModel());

            // The range values are unused; only the count matters, giving one gain control per ADC
            // channel. The same array is handed to the ADC range specification in CreateAdcs and
            // bound in Load with scope indexes 1 to 16.
            AddChildren(AdcGains = Enumerable.Range(1, 16)
                                     .Select(number => new SelectableRealAssignerControlData())
                                     .ToArray());

            // Must be created before any settings arrive, because CreateIo reads the route-name
            // lists from it when building the ADC, DAC and RENSAVIA view models.
            RouteNames = new RouteNamesAssignerSet();

            Settings.SettingsChanged += OnSettingsChanged;
            // Change requests raised through this element are forwarded to the ChangeSettings
            // control by Handle_ChangeSettings.
            RequestChangeSettings += Handle_ChangeSettings;
        }

        #endregion

        #region Properties

        public override int Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// Zero-based form of Index used as the multiplier for channel start offsets, so index 1
        /// gives 0 and index 2 gives 1.
        /// </summary>
        private int IndexInRange
        {
            get
            {
                return Index - 1;
            }
        }

        public LedAssignerControlViewModel IsFitted
        {
            get
            {
                return isFitted;
            }
            private set
            {
                isFitted = value;
            }
        }

        public SettingsViewModel Settings
        {
            get
            {
                return settingsViewModel;
            }
            private set
            {
                settingsViewModel = value;
            }
        }

        public ChangeSettingsViewModel ChangeSettings
        {
            get
            {
                return changeSettings;
            }
            private set
            {
                changeSettings = value;
            }
        }

        public VersionListAssignerControlViewModel Firmware
        {
            get
            {
                return firmware;
            }
            private set
            {
                firmware = value;
            }
        }

        /// <summary>
        /// Private because the gain controls are reached only through the ADC view models and
        /// through Load, not by bindings on this unit.
        /// </summary>
        private SelectableRealAssignerControlData[] AdcGains
        {
            get
            {
                return adcGains;
            }
            set
            {
                adcGains = value;
            }
        }

        public SelectableRealAssignerControlData DacGain
        {
            get
            {
                return dacGain;
            }
            private set
            {
                dacGain = value;
            }
        }

        public LedSwitchAssignerControlViewModel ClearAttentionLeds
        {
            get
            {
                return clearAttentionLeds;
            }
            private set
            {
                clearAttentionLeds = value;
            }
        }

        public ValueDisplayStringViewModel SelectedValueDisplayString
        {
            get
            {
                return selectedValueDisplayString;
            }
            private set
            {
                selectedValueDisplayString = value;
            }
        }

        public ReadOnlyCollection<AdcViewModel> Adcs
        {
            get
            {
                return adcs;
            }
            private set
            {
                adcs = value;
            }
        }

        public ReadOnlyCollection<DacViewModel> Dacs
        {
            get
            {
                return dacs;
            }
            private set
            {
                dacs = value;
            }
        }

        public ReadOnlyCollection<RensaviaInputPairViewModel> RensaviaInputPairs
        {
            get
            {
                return rensaviaInputPairs;
            }
            private set
            {
                rensaviaInputPairs = value;
            }
        }

        public ReadOnlyCollection<RensaviaOutputPairViewModel> RensaviaOutputPairs
        {
            get
            {
                return rensaviaOutputPairs;
            }
            private set
            {
                rensaviaOutputPairs = value;
            }
        }

        private RouteNamesAssignerSet RouteNames
        {
            get
            {
                return routeNames;
            }
            set
            {
                routeNames = value;
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// The name and the default I/O prefixes both depend on the current model, so both are
        /// refreshed whenever it changes.
        /// </summary>
        private void OnCurrentModelChanged(object sender, EventArgs e)
        {
            UpdateName();
            ApplyDefaultNamePrefixes();
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            // An empty settings array is ignored, and only the first entry is read, as
            // InternalIOSettings.
            DeviceSettings[] settings = Settings.All;

            if (settings.Length == 0)
                return;

            var iOSettings = settings[0] as InternalIOSettings;

            // After the first build, later settings go to the existing view models, so those child
            // objects are kept and only their values change.
            if (!ioCreated)
                CreateIo(iOSettings);
            else
                UpdateIo(iOSettings);
        }

        #endregion

        #region Methods

        private void UpdateName()
        {
            // Example: for L500, L500Plus, L550 or L550Plus with index 2 the name becomes
            // "Internal B"; for every other model it is just "Internal" and IndexAsAlpha is not
            // read.
            const string InternalIOLabel = "Internal";

            string name = InternalIOLabel;
            if (ModelViewModel.Instance.Current == Model.L500 || ModelViewModel.Instance.Current == Model.L500Plus
                || ModelViewModel.Instance.Current == Model.L550 || ModelViewModel.Instance.Current == Model.L550Plus)
            {
                name = String.Concat(InternalIOLabel, " ", IndexAsAlpha);
            }
            Name.Display(name);
        }

        private void ApplyDefaultNamePrefixes()
        {
            // Only children that implement IIo receive the prefix; other children such as the
            // assigner controls are skipped.
            foreach (IIo io in Children.OfType<IIo>())
            {
                io.ApplyDefaultNamePrefix(DefaultIONamePrefix);
            }
        }

        private string IndexAsAlpha
        {
            get
            {
                // Maps index 1 to "A" and 2 to "B"; any other index throws, so callers reach this
                // only where the index is known to be 1 or 2.
                switch (Index)
                {
                    case 1:     return "A";
                    case 2:     return "B";
                }
                throw new InvalidOperationException("Unsupported internal I/O index " + Index);
            }
        }

        private string DefaultIONamePrefix
        {
            get
            {
                Model model = ModelViewModel.Instance.Current;

                // Only L500 and L500Plus prefix I/O names, with "A " or "B "; L550 models carry
                // the letter in the unit name but give the I/O an empty prefix.
                if (model == Model.L500 || model == Model.L500Plus)
                    return String.Concat(IndexAsAlpha, " ");
                
                return String.Empty;
            }
        }

        private void CreateIo(InternalIOSettings settings)
        {
            // Guards against a second build, which would add a duplicate set of device I/O
            // children.
            if (ioCreated)
                return;

            // The properties are assigned inside the argument list, so Adcs, Dacs and both RENSAVIA
            // pair collections are set before any child is added. For index 2 the ADC and DAC
            // channels start at 16 and the RENSAVIA pairs at 4.
            foreach (DeviceIOViewModel dviVm in Enumerables.Flatten<DeviceIOViewModel>
            (
                Adcs = CreateAdcs(settings),
                Dacs = CreateDacs(settings),
                RensaviaInputPairs = CreateRensaviaInputPairs(settings),
                RensaviaOutputPairs = CreateRensaviaOutputPairs(settings)
            ))
            {
                // Children are added in the order ADCs, DACs, RENSAVIA input pairs, then RENSAVIA
                // output pairs, as Flatten receives them.
                AddChildDeviceIO(dviVm);
            }

            // Prefixes are applied after the children exist so that they get the current model's
            // prefix, and ioCreated is set only once the whole build has finished.
            ApplyDefaultNamePrefixes();
            ioCreated = true;
        }

        private ReadOnlyCollection<AdcViewModel> CreateAdcs(IHasAdcSettings settings)
        {
            // ToArray takes the ADC route names present at this point; the shared AdcGains array
            // ties each ADC view model to the gain controls that Load binds.
            return new ReadOnlyCollection<AdcViewModel>(AdcViewModel.Build(
                new AdcViewModel.AdcRangeSpecification(settings, AdcGains)
                {
                    StartIndex = IndexInRange * 16,
                    RouteNames = RouteNames.AdcRouteNames.ToArray()
                }));
        }

        private ReadOnlyCollection<DacViewModel> CreateDacs(IHasDacSettings settings)
        {
            // DAC channels use the same start offset as the ADCs, 0 for index 1 and 16 for index
            // 2, with the DAC route names taken at this point.
            return new ReadOnlyCollection<DacViewModel>(DacViewModel.Build(
                new DacViewModel.DacRangeSpecification(settings)
                {
                    StartIndex = IndexInRange * 16,
                    RouteNames = RouteNames.DacRouteNames.ToArray()
                }));
        }

        private ReadOnlyCollection<RensaviaInputPairViewModel> CreateRensaviaInputPairs(IHasRensaviaInputPairSettings settings)
        {
            // RENSAVIA input pairs are counted in steps of four per unit, so index 1 starts at 0
            // and index 2 at 4.
            return new ReadOnlyCollection<RensaviaInputPairViewModel>(RensaviaInputPairViewModel.Build(
                new DeviceIOViewModel<RensaviaInputPairSettings>.RangeSpecification(settings.RensaviaInputs)
                {
                    StartIndex = IndexInRange * 4,
                    RouteNames = RouteNames.RensaviaInputRouteNames.ToArray()
                }));
        }

        private ReadOnlyCollection<RensaviaOutputPairViewModel> CreateRensaviaOutputPairs(IHasRensaviaOutputPairSettings settings)
        {
            // Output pairs use the same four-per-unit offset as the input pairs, with the output
            // route names taken at this point.
            return new ReadOnlyCollection<RensaviaOutputPairViewModel>(RensaviaOutputPairViewModel.Build(
                new DeviceIOViewModel<RensaviaOutputPairSettings>.RangeSpecification(settings.RensaviaOutputs)
                {
                    StartIndex = IndexInRange * 4,
                    RouteNames = RouteNames.RensaviaOutputRouteNames.ToArray()
                }));
        }

        /// <summary>
        /// Runs only after CreateIo, so all four collections exist here; each collection hands its
        /// part of the new settings to the view models it already holds.
        /// </summary>
        private void UpdateIo(InternalIOSettings settings)
        {
            Adcs.ProcessSettings(settings.Adcs);
            Dacs.ProcessSettings(settings.Dacs);
            RensaviaInputPairs.ProcessSettings(settings.RensaviaInputs);
            RensaviaOutputPairs.ProcessSettings(settings.RensaviaOutputs);
        }

        public override void Load()
        {
            base.Load();
            // Every control of this unit is built inside a scope that identifies the unit by
            // Index, so the controls of units 1 and 2 stay separate.
            using (AssignerScope scope = new AssignerScope { Regularity = AssignerRegularity.PerInternalIO, Regular = Index })
            {
                for (var gainIndex = 0; gainIndex < AdcGains.Length; gainIndex++)
                {
                    // Example: AdcGains[0] is bound with scope index 1 and AdcGains[15] with scope
                    // index 16, each nested inside the unit scope.
                    using (AssignerScope adcGainScope = new AssignerScope(scope) { Index = gainIndex + 1 /* Index is zero-based */ })
                    {
                        AdcGains[gainIndex].BuildAssignerControl(adcGainScope, "AdcGain");
                    }
                }

                // The strings are the keys under which each control is built within the unit
                // scope; renaming one changes which control it binds to.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { IsFitted,                     "IsFitted"              },
                    { Settings,                     "IOSettings"            },
                    { ChangeSettings,               "IOSettingsChange"      },
                    { Firmware,                     "Firmware"              },
                    { ClearAttentionLeds,           "ClearAttentionLeds"    },
                    { SelectedValueDisplayString,   "ParamDisplay"          },
                    { DacGain,                      "DacGain"               },
                });

                // Route names are built inside the same unit scope, after the fixed controls.
                RouteNames.BuildAssignerControls(scope);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Detaching from the singleton is what lets it release this instance. After the
                // references are cleared, IncreaseTextFileAndAddCommand finds null collections and
                // returns false.
                if (disposing)
                {
                    ModelViewModel.Instance.CurrentChanged -= OnCurrentModelChanged;
                    IsFitted = null;
                    Settings = null;
                    ChangeSettings = null;
                    Firmware = null;
                    DacGain = null;
                    ClearAttentionLeds = null;
                    Adcs = null;
                    Dacs = null;
                    RensaviaInputPairs = null;
                    RensaviaOutputPairs = null;
                    RouteNames = null;
                }
            }
            finally
            {
                // Runs in finally so base disposal happens even if the cleanup above throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Chooses the target collection by the runtime type of args.Settings. It returns false
        /// when that collection does not exist yet or has been cleared, or when the type is none of
        /// the four, and it throws ArgumentException when the index is past the end of the
        /// collection.
        /// </summary>
        internal override bool IncreaseTextFileAndAddCommand(DeviceIOSettingsValueEventArgs args)
        {
            object settings = args.Settings;
            int settingsIndex = args.SettingsIndex;

            if (settings is AdcSettings)
            {
                ReadOnlyCollection<AdcViewModel> adcs = Adcs;
                if (adcs == null)
                    return false;

                // settingsIndex is a position in this unit's own collection, not the global
                // channel number offset by StartIndex.
                if (adcs.Count <= settingsIndex)
                    throw new ArgumentException("Invalid ADC index", "args");

                return adcs[settingsIndex].UpdateViews(settings as AdcSettings);
            }

            if (settings is DacSettings)
            {
                ReadOnlyCollection<DacViewModel> dacs = Dacs;
                if (dacs == null)
                    return false;

                if (dacs.Count <= settingsIndex)
                    throw new ArgumentException("Invalid DAC index", "args");

                return dacs[settingsIndex].UpdateViews(settings as DacSettings);
            }

            if (settings is RensaviaInputPairSettings)
            {
                ReadOnlyCollection<RensaviaInputPairViewModel> rensaviaInputPairs = RensaviaInputPairs;
                if (rensaviaInputPairs == null)
                    return false;

                if (rensaviaInputPairs.Count <= settingsIndex)
                    throw new ArgumentException("Invalid RENSAVIA input pair index", "args");

                return rensaviaInputPairs[settingsIndex].UpdateViews(settings as RensaviaInputPairSettings);
            }

            if (settings is RensaviaOutputPairSettings)
            {
                ReadOnlyCollection<RensaviaOutputPairViewModel> rensaviaOutputPairs = RensaviaOutputPairs;
                if (rensaviaOutputPairs == null)
                    return false;

                if (rensaviaOutputPairs.Count <= settingsIndex)
                    throw new ArgumentException("Invalid RENSAVIA output pair index", "args");

                return rensaviaOutputPairs[settingsIndex].UpdateViews(settings as RensaviaOutputPairSettings);
            }

            return false;
        }

        /// <summary>
        /// Adapts the event signature to ChangeSettings, which performs the actual change request.
        /// </summary>
        private void Handle_ChangeSettings(DeviceIOSettingsValueEventArgs args)
        {
            ChangeSettings.RequestChange(args);
        }
        #endregion
    }
}
