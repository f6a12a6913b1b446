/*
 * Groups a label display and a multi-switch of band filter types into one container view model.
 * The constructor creates both and adds them as children. LoadInScope builds the label's assigner
 * control under "Label" in the given scope, then loads the switch into it.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MainMenu.Data.DetailsWindow.Channel.EQFilters
{
    public class BandFilterTypeViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const int FilterTypeAssignerControlStart = 3;

        // The backing fields that expose the encapsulated view models.
        private LabelDisplayViewModel label;
        private AutoIndexedMultiSwitchViewModel filterTypes;

        public BandFilterTypeViewModel()
        {
            AddChildren(
                Label = new LabelDisplayViewModel(),
                FilterTypes = new AutoIndexedMultiSwitchViewModel {NumSwitches = FilterTypeAssignerControlStart}
            );
        }

        public LabelDisplayViewModel Label { get { return label; } private set { label = value; } }
        public AutoIndexedMultiSwitchViewModel FilterTypes { get { return filterTypes; } private set { filterTypes = value; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope
                .BuildAssignerControl(Label, "Label")
                .Load(FilterTypes);
        }
    }
}
