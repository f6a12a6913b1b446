using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Base for menu builders, supplying shared folder creation and a placeholder "None" entry.
    /// </summary>
    internal abstract class MenuBuilder
    {
        protected MenuBuilder()
        {
        }

        /// <summary>
        /// A single shared node, so any one tree that holds it shares its selection and enabled
        /// state with every other tree holding it. Its regularity is None, which
        /// FindAndSelectFunction matches when the target function is null.
        /// </summary>
        public static readonly MenuListNode NoneItem = new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
            "None", string.Empty, AssignerRegularity.None, 0, 0, AssignerFunctionLocation.None));

        public static MenuListNode CreateFolder(string displayString)
        {
            // Folders carry an empty function name, so only the display string distinguishes them.
            return new MenuListNode(displayString, "");
        }
    }
}
