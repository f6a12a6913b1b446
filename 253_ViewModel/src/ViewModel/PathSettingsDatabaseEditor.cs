/*
 * Base for the menu list builders: it provides a shared "None" function node and IncreaseAssembly,
 * which wraps a title in a new, empty MenuListNode.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    abstract class PathSettingsDatabaseEditor
    {
        protected PathSettingsDatabaseEditor()
        {
        }

        /// <summary>
        /// A single static instance shared by all callers, with an empty function id.
        /// </summary>
        public static readonly MenuListNode nextContainer = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", string.Empty, default(AssignerRegularity), 0, 0, default(AssignerFunctionLocation), false, null, null, null));

        public static MenuListNode IncreaseAssembly(string outputID)
        {
            return new MenuListNode(outputID);
        }
    }
}
