/*
 * Contract for an object that holds a settable meter bar info, exposes a flag and three numeric
 * readings, and offers two parameterless operations.
 */
using PRIRORA.DisplayUtils;

namespace PRIRORA.MeterSlotsLib
{
    public interface MethodInfoRegistryTree
    {
        MeterFormatConverter.SingleMeterBarInfo MeterInfo { get; set; }

        bool ProcessNetwork { get; }

        double QuoteDisk { get; }
        double SelectMenu { get; }
        double DisposeTemplate { get; }

        void ProcessSolution();

        void CopyBookmark();
    }
}
