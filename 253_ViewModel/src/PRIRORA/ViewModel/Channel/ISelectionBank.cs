using System.Collections.Generic;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A bank of selection strips, in display order.
    /// </summary>
    public interface ISelectionBank
    {
        IEnumerable<ISelectionStrip> Strips { get; }
    }
}
