/*
 * Describes one talkback input section: in/out, trim, trim solo and polarity switches, a family
 * choice, an analogue input section and network mic amp controls. Loading builds an indexed scope
 * from the parent and binds the named controls in it. It then loads the network mic amp controls
 * under a further extended scope, and finally hands the indexed scope to the scoped children.
 */
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.DanteStageBoxGUI.ViewModels;

namespace PRIRORA.ViewModel.Channel
{
    public sealed class TalkbackInputSectionDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TalkbackInputSectionDetailsViewModel()
        {
            AddChildren(
                InOut = new LedSwitchAssignerControlViewModel(),
                Trim = new SelectableRealAssignerControlData(),
                TrimSolo = new LedSwitchAssignerControlViewModel(),
                Polarity = new LedSwitchAssignerControlViewModel(),
                AnalogueInputControl = new AnalogueInputControlSectionViewModel(null),
                Family = new EnumAssignerControlViewModel<Families>(),
                NetIoInput = new NetIOMicAmpControlsViewModel());
        }

        public EnumAssignerControlViewModel<Families> Family { get; private set; }
        public NetIOMicAmpControlsViewModel NetIoInput { get; private set; }

        public int Number { get; set; }

        public LedSwitchAssignerControlViewModel InOut { get; private set; }

        public SelectableRealAssignerControlData Trim { get; private set; }

        public LedSwitchAssignerControlViewModel TrimSolo { get; private set; }

        public LedSwitchAssignerControlViewModel Polarity { get; private set; }

        public AnalogueInputControlSectionViewModel AnalogueInputControl { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Index is set on a new scope built from the parent rather than on the parent itself,
            // and the using block disposes that scope when loading ends.
            using (var scope = new AssignerScope(assignerScope))
            {
                scope.Index = Number;

                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { InOut, "InOut" },
                    { Trim, "Trim" },
                    { TrimSolo, "TrimSolo" },
                    { Polarity, "Polarity" },
                    { Family, "Family" },
                });

                // The network mic amp controls are loaded through Load in a scope extended with
                // "NetIoInputParams.". That scope is disposed before the remaining children are
                // loaded with the indexed scope.
                using (var inputScope = scope.Extend("NetIoInputParams."))
                {
                    inputScope.Load(NetIoInput);
                }

                LoadAllScopedChildren(scope);
            }
        }
    }
}
