using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A strip's LED for its routes to one kind of bus (VCA, master, stem, aux, wet or dry): lit,
    /// in the colour given, while the strip routes to any bus of that kind.
    /// </summary>
    public class BusRoutesIndicatorViewModel : StringListAsLedAssignerControlViewModel
    {
        public BusRoutesIndicatorViewModel(AssignerRegularity busRegularity, LedColourType ledColour)
            : base(ledColour)
        {
            BusRegularity = busRegularity;
        }

        public AssignerRegularity BusRegularity { get; private set; }
    }
}
