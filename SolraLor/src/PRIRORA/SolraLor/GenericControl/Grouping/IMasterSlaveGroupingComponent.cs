namespace PRIRORA.SolraLor.GenericControl.Grouping
{
    /// <summary>
    /// A component of a control section that finds its masters and slaves through the section's
    /// grouping provider, which the section sets once.
    /// </summary>
    public interface IMasterSlaveGroupingComponent
    {
        IProvidesMasterSlaveGrouping MasterSlaveGroupingProvider { get; set; }
    }
}
