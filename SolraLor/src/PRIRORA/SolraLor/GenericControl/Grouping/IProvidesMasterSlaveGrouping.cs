using System;
using System.Collections.Generic;

namespace PRIRORA.SolraLor.GenericControl.Grouping
{
    /// <summary>
    /// Gives the grouping components of the masters and slaves of a control section.
    /// </summary>
    public interface IProvidesMasterSlaveGrouping
    {
        IEnumerable<T> GetMasters<T>() where T : IMasterSlaveGroupingComponent;

        IEnumerable<T> GetSlaves<T>() where T : IMasterSlaveGroupingComponent;

        event EventHandler MastersChanged;

        event EventHandler SlavesChanged;
    }
}
