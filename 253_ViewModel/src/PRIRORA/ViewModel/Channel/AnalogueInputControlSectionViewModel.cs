using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// The analogue input section of a channel's (or talkback's) input details: it holds the mic amp's
    /// gain compensation point it is made with (none for talkback) and loads its scoped children in the
    /// input's scope. Written from its callers (InputDetailsViewModel, TalkbackInputSectionDetailsViewModel):
    /// no file declares it.
    /// </summary>
    public sealed class AnalogueInputControlSectionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AnalogueInputControlSectionViewModel(RealAssignerControlViewModel gainCompensationPoint)
        {
            GainCompensationPoint = gainCompensationPoint;
        }

        public RealAssignerControlViewModel GainCompensationPoint { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
