namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The menu lists manager's layer menu list: the manager constructs it and holds it, and calls
    /// nothing on it.
    /// </summary>
    internal sealed class LayerMenuList
    {
        public LayerMenuList()
        {
        }
    }
}
