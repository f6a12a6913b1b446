using System.Collections.Generic;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The backfeed block of a path: its bus selection (ConditionSettings, "BFd") picks the backfeed bus
    /// the path owns, and its auto cue switch (MenuItem, "ACue") asks the owned bus to cue its input.
    /// The bus side is the backfeed bus block (ReferenceContext), which holds at most one owner and asks
    /// the old owner to let go when another takes it.
    /// </summary>
    internal class BookmarkContext : ProcessingBlock
    {
        private readonly ConditionSettings busSelect;

        private readonly MenuItem autoCue;

        private ReferenceContext ownedBus;

        public BookmarkContext(AssignerRegularity regularity, int regular, Path parentPath, AutoSection autoSection, AssignerRegularity[] busRegularities, LedColourType ledColour)
            : base(regularity, regular, autoSection, ledColour)
        {
            StoreFunction(busSelect = new ConditionSettings("BackfeedBus", regularity, regular, 0, new HashSet<AssignerRegularity>(busRegularities), this));
            StoreFunction(autoCue = new MenuItem("BackfeedAutoCue", regularity, regular, 0, this));
        }

        /// <summary>
        /// The bus selection changed: release the bus owned so far and take the one selected (none when
        /// the selection is NotSet or names no backfeed bus).
        /// </summary>
        public void ExtractPackage(bool notLoading)
        {
            RegularityRegularValueEventArgs selected = busSelect.CurrentRegularityRegularValue;
            ReferenceContext bus = null;
            if (selected != null && selected.Regularity != AssignerRegularity.NotSet)
            {
                Path path = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(selected.Regularity, selected.Regular);
                bus = path?.GetProcessingBlock(Path.ProcessingBlockType.BackfeedBusBlock) as ReferenceContext;
            }

            if (bus == ownedBus)
            {
                return;
            }

            ReferenceContext previous = ownedBus;
            ownedBus = bus;
            previous?.AddPlugin(null);
            bus?.AddPlugin(this);
        }

        /// <summary>
        /// The bus asks this block to give up its ownership (another path took it, or the bus left use):
        /// the selection goes back to NotSet.
        /// </summary>
        public void ExtractStore(ReferenceContext bus)
        {
            if (bus != ownedBus)
            {
                return;
            }

            ownedBus = null;
            busSelect.SetValue(RegularityRegularValueEventArgs.NotSet);
        }

        /// <summary>
        /// Whether the owned bus should cue its input: the auto cue switch.
        /// </summary>
        public bool FreeDeployment()
        {
            return autoCue.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// The auto cue switch changed: the owned bus passes the new state on to its input.
        /// </summary>
        public void CloneComponent()
        {
            ownedBus?.CloseTextFile();
        }
    }
}
