namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Data that records whether it changed since it was last saved.
    /// </summary>
    public interface IHasMutableData
    {
        bool DataChanged { get; }

        void ResetDataChanged();
    }
}
