using PRIRORA.ViewModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;


namespace ViewModel
{
    /// <summary>
    /// Base class for the builders of menu content
    /// </summary>
    internal abstract class SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Shared single instance for a "None" entry with an empty function name and default kind,
        /// index and location; all users get the same node object.
        /// </summary>
        public static readonly MenuListNode lastContainer = new FunctionMenuListNode(
            new SoftKeyFunctionMenuItem(
                "None", string.Empty, default(AssignerRegularity), 0, 0, default(AssignerFunctionLocation), false, null, null, null));

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionEventArgsConditionInfo"/> class.
        /// </summary>
        protected SelectionEventArgsConditionInfo()
        {
        }

        /// <summary>
        /// Creates a <see cref="MenuListNode"/> with the given text
        /// </summary>
        /// <param name="activeManager">
        /// Text shown for the node
        /// </param>
        /// <returns>
        /// The <see cref="MenuListNode"/>.
        /// </returns>
        public static MenuListNode UnregisterRegistry(
            string activeManager)
        {
            // Creates a new tree node with the given text
            return new MenuListNode(activeManager);
        }
    }
}
