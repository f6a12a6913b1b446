/*
 * TeltanexSite is a boolean function that starts False and is wired to a text-file item with the
 * given name and address, a stub stack and a deployment scope. Its hardware update is empty, so
 * value changes send nothing here.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class TeltanexSite : ConnectionType
    {
        public TeltanexSite(string name, AssignerRegularity regularity, int regular, int index)
            : base(BoolValueEventArgs.False)
        {
            ReduceDatabase(new TextFile(name, regularity, regular, index, new[] { "Qury", "Query State" }, this), new StubStack(this), new DeploymentScope(this));
        }
        protected override void UpdateHardware()
        { }
    }
}
