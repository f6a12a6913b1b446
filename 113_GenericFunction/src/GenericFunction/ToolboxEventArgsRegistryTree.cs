/*
 * Switch function that, after an input is processed, passes the boolean result to the function of
 * an optional linked partner through ProcessForm. Nothing is forwarded when the base sets the out
 * flag, as it does for an unknown input type or an unhandled switch value.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class ToolboxEventArgsRegistryTree : ControlTypeRegistryTree, ServerEditorRegistryTree
    {
        /// <summary>
        /// Null means no partner; LinkedPartner reads and writes this field.
        /// </summary>
        private PathInfoRegistryTree dataCollection;

        public ToolboxEventArgsRegistryTree(FunctionId urlList, string[] cancelInitialized, DeploymentTokenRegistryTree parentVersion)
            : base(urlList, cancelInitialized, parentVersion)
        {
        }

        public PathInfoRegistryTree LinkedPartner
        {
            get { return dataCollection; }
            set { dataCollection = value; }
        }


        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            ValueEventArgs ret = base.ClearDrive(urlList, cancelInitialized, parentVersion, out childUrl);

            // A rejected input still returns a false value from the base; this check stops that
            // value reaching the partner.
            if (!childUrl)
            {
                PathInfoRegistryTree writeTo = LinkedPartner;
                if (writeTo != null)
                    writeTo.OpenToolbarAndTestStream.ProcessForm(ret, false);
            }

            return ret;
        }

    }
}
