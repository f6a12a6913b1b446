using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Options.ViewModel;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    /// Base class for MenuItemAttribute view model menu construction
    /// membership pattern
    /// </summary>
    internal abstract class MenuItemAttributeMemoryResolver
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected MenuItemAttributeMemoryResolver() { }

        /// <summary>
        /// Special safe value to cache in the view model for every domain
        /// </summary>
        public static readonly PRIRORA.UIFramework.MenuListNode syncObjectCache = new PRIRORA.UIFramework.FunctionMenuListNode(
            new SoftKeyFunctionMenuItem("None", string.Empty,
                0, 0, 0, AssignerFunctionLocation.NoLocation,
                false));

        /// <summary>
        /// Common encapsulating data structure to use in the view model
        /// creation.
        /// </summary>
        /// <param name="previousKeywords">Name of menu</param>
        /// <returns>The top level node for view model</returns>
        public static PRIRORA.UIFramework.MenuListNode DisposeBitmap(string previousKeywords)
        {
            // Each call returns a new node, so callers can add children without changing any other
            // menu built from the same title.
            return new PRIRORA.UIFramework.MenuListNode(previousKeywords);
        }
    }
}
