namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The menu lists manager's output menu list: the manager constructs it and holds it, and calls
    /// nothing on it.
    /// </summary>
    internal sealed class OutputMenuList
    {
        public OutputMenuList()
        {
        }
    }
}
