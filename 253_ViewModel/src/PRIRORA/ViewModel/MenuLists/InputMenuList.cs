namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The menu lists manager's input menu list: the manager constructs it and holds it, and calls
    /// nothing on it.
    /// </summary>
    internal sealed class InputMenuList
    {
        public InputMenuList()
        {
        }
    }
}
