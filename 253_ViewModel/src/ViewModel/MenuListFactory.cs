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
        public static readonly PRIRORA.UIFramework.MenuListNode None = new PRIRORA.UIFramework.MenuListNode( "None" );

        public static PRIRORA.UIFramework.MenuListNode Create( string name )
        {
            return new PRIRORA.UIFramework.MenuListNode(name);
        }
    }
}
