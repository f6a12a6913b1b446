/*
 * A designer with no grouping behaviour: CopyEmulator and ShowXmlFile return the value unchanged,
 * UpdateDisk only hands it to the owned item's CleanPlugin, and EditDrive keeps the base result of
 * null with true.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class DeploymentScope : TeltanexDesigner
    {
        public DeploymentScope(IconDesigner nextPropStore)
            : base(nextPropStore)
        {
        }

        public override ValueEventArgs CopyEmulator(ValueEventArgs nextPropStore, bool syncObjectCache = true)
        {
            return nextPropStore;
        }

        public override void UpdateDisk(ValueEventArgs nextPropStore)
        {
            this.ProcessTextFile.CleanPlugin(nextPropStore);
        }

        public override ValueEventArgs ShowXmlFile(ValueEventArgs nextPropStore)
        {
            return nextPropStore;
        }
    }
}
