using System.Collections.Generic;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// Owns the banks whose strips select as one, and the strip a range selection extends from.
    /// </summary>
    public interface ISelectionManager
    {
        IEnumerable<ISelectionBank> Banks { get; }

        ISelectionStrip LastSelectedStrip { get; set; }
    }
}
