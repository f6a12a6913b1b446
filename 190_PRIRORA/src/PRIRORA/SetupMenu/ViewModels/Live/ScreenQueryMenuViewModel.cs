/*
 * Holds five LED switch assigner controls for selecting auxes, stems, masters, channels and VCAs,
 * plus a bus navigation model. The constructor registers the five controls as children one at a
 * time before it builds the navigation, as the existing comment requires. Load first runs the base
 * load. It then loads Navigation in a per-console assigner scope with Regular 1. Finally it builds
 * the five controls in a second per-console scope with Regular 0, index 0 and the name prefix
 * "ScreenQueryControls.". Each using block disposes its scope before the next one opens.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class ScreenQueryMenuViewModel : ContainerViewModel
    {
        private BusNavigationViewModel busNavigationViewModel;
        private LedSwitchAssignerControlViewModel SelectAuxesAssignerControlModel;
        private LedSwitchAssignerControlViewModel SelectStemsAssignerControlModel;
        private LedSwitchAssignerControlViewModel SelectMastersAssignerControlModel;
        private LedSwitchAssignerControlViewModel SelectChannelsAssignerControlModel;
        private LedSwitchAssignerControlViewModel SelectVcasAssignerControlModel;

        public ScreenQueryMenuViewModel()
        {
            // needs to be before BusNavigation
            AddChildren(SelectAuxesAssignerControlModel = new LedSwitchAssignerControlViewModel());
            AddChildren(SelectStemsAssignerControlModel = new LedSwitchAssignerControlViewModel());
            AddChildren(SelectMastersAssignerControlModel = new LedSwitchAssignerControlViewModel());
            AddChildren(SelectChannelsAssignerControlModel = new LedSwitchAssignerControlViewModel());
            AddChildren(SelectVcasAssignerControlModel = new LedSwitchAssignerControlViewModel());

            // Navigation is not passed to AddChildren; it is loaded only through the navigation
            // scope in Load.
            busNavigationViewModel = new BusNavigationViewModel(new[]
            {
                new BusPageSetViewModel(60, 6, false),
                new BusPageSetViewModel(60, 2, true)
            }, 10000);
        }

        public BusNavigationViewModel Navigation
        {
            get => busNavigationViewModel;
            private set => busNavigationViewModel = value;
        }

        /// <summary>
        /// The five Select properties return the fields created in the constructor, and these are
        /// the instances the controls scope builds in Load.
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectAuxes
        {
            get => SelectAuxesAssignerControlModel;
            private set => SelectAuxesAssignerControlModel = value;
        }
        public LedSwitchAssignerControlViewModel SelectStems
        {
            get => SelectStemsAssignerControlModel;
            private set => SelectStemsAssignerControlModel = value;
        }
        public LedSwitchAssignerControlViewModel SelectMasters
        {
            get => SelectMastersAssignerControlModel;
            private set => SelectMastersAssignerControlModel = value;
        }
        public LedSwitchAssignerControlViewModel SelectChannels
        {
            get => SelectChannelsAssignerControlModel;
            private set => SelectChannelsAssignerControlModel = value;
        }
      
        public LedSwitchAssignerControlViewModel SelectVcas
        {
            get => SelectVcasAssignerControlModel;
            private set => SelectVcasAssignerControlModel = value;
        }

        public override void Load()
        {
            base.Load();
            // This scope covers only Navigation, and it is disposed before the controls scope is
            // created.
            using (var navigationScope = new AssignerScope
            {
                Regularity = PRIRORA.NetworkTypes.AssignerRegularity.PerConsole,
                Regular = 1
            })
            {
                // The key is the name Navigation is loaded under within this scope, and the
                // dictionary has a single entry.
                navigationScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"Navigation.", Navigation}
                });
            }
            // Unlike the navigation scope, this scope uses Regular 0 and sets Index and
            // NamePrefix, so all five controls share the same prefix and index.
            using (var controlsScope = new AssignerScope
            {
                Regularity = PRIRORA.NetworkTypes.AssignerRegularity.PerConsole,
                Regular = 0,
                Index = 0,
                NamePrefix = "ScreenQueryControls."
            })
            {
                // Each control is a dictionary key, so the five must be distinct instances; a
                // repeated key would make the collection initializer throw at runtime. The names
                // are singular, unlike the property names.
                controlsScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectAuxes, "SelectAux" },
                    { SelectStems, "SelectStem" },
                    { SelectMasters, "SelectMaster" },
                    { SelectChannels, "SelectChannel" },
                    { SelectVcas, "SelectVca" }
                });
            }
        }
    }
}
