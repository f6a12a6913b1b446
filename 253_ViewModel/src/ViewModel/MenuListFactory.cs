namespace ViewModel
{
    /// <summary>
    ///     Provides static methods for creating different types of menu lists.
    /// </summary>
    internal abstract class MenuListFactory
    {
        /// <summary>
        /// One shared node instance, so callers may compare against it by reference.
        /// </summary>
        public static readonly PRIRORA.ViewModel.MenuLists.MenuListNode None = new PRIRORA.ViewModel.MenuLists.MenuListNode( "None" );

        public static PRIRORA.ViewModel.MenuLists.MenuListNode Create( string name )
        {
            return new PRIRORA.ViewModel.MenuLists.MenuListNode(name);
        }
    }
}
