namespace PRIRORA.SolraLor.Groups
{
    /// <summary>
    /// Something listed in a group of the network, such as a host.
    /// </summary>
    public interface IGroupable
    {
        GroupingID GroupingID { get; }
    }
}
