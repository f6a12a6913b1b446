/*
 * Shared helpers for soft key menus: a single back node, and nodeMap, which builds a branch node
 * from a label alone.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    abstract class SoftKeyMenuBase
    {
        public static readonly SoftKeyFunctionMenuNode BackNode =
            new SoftKeyFunctionMenuNode(new SoftKeyFunctionMenuItem(
                "None", "No Function", AssignerRegularity.NotSet,
                0, 0, AssignerFunctionLocation.StaticSoftKey));

        public static SoftKeyFunctionMenuNode nodeMap
            (string label)
        {
            // Branch items get an empty identifier, the default regularity, two zeros and the
            // Unknown location.
            SoftKeyFunctionMenuItem node = new
                SoftKeyFunctionMenuItem(label, "", default(AssignerRegularity),
                0, 0, AssignerFunctionLocation.Unknown);

            return new SoftKeyFunctionMenuNode(node);
        }
    }
}
