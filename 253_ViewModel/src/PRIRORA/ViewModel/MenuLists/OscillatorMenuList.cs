namespace PRIRORA.ViewModel.MenuLists
{
    /// <summary>
    /// The menu lists manager's oscillator menu list: the manager constructs it and holds it, and calls
    /// nothing on it.
    /// </summary>
    internal sealed class OscillatorMenuList
    {
        public OscillatorMenuList()
        {
        }
    }
}
