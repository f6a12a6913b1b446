namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The menu lists manager's stagebox menu list: the manager constructs it and holds it, and calls
    /// nothing on it.
    /// </summary>
    internal sealed class StageBoxMenuList
    {
        public StageBoxMenuList()
        {
        }
    }
}
