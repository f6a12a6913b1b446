namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Gives the name of the machine this program runs on, from which the local host is built.
    /// </summary>
    public interface IProvidesLocalHostName
    {
        string LocalHostName { get; }
    }
}
