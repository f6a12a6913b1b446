namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Marks prepare arguments whose control also accepts a value typed in as text.
    /// </summary>
    public interface IAcceptsTextValues
    {
    }
}
