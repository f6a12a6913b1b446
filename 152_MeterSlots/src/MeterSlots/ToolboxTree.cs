/*
 * Wraps one real-valued network function as a StoreProvider. The base class gets the initial value
 * and the min and max range. The constructor then registers a descriptor shown as a linear number
 * in seconds, together with DiskTree and XmlFileSet helpers bound to this instance. UpdateHardware
 * is overridden as empty, so a value change triggers no hardware action here.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    public class ToolboxTree : StoreProvider
    {
        public ToolboxTree(string address, int centroid, AssignerRegularity clusterCount, int maxIterations,
            double initialValue, double min, double max, string[] valueString)
            : base(new RealValueEventArgs(initialValue), min, max, double.NaN, double.NaN)
        {
            // The descriptor takes clusterCount before centroid, which is the reverse of the order
            // in this constructor's parameters.
            UnregisterTextFile(new TreeNodeQueue(address, clusterCount, centroid, maxIterations, DisplayAs.Number, valueString,
                this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Seconds),
                new DiskTree(this),
                new XmlFileSet(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
