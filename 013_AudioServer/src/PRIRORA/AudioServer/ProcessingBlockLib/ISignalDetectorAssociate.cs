namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// What a signal detector block tells of signal found or lost (written from its callers: the
    /// detector's association tables name an associate by these, and the signal switcher's auto
    /// switch takes the changes).
    /// </summary>
    public interface ISignalDetectorAssociate
    {
        string Name { get; }

        AssignerRegularity Regularity { get; }

        int Regular { get; }

        void SignalIsPresentChanged(bool signalIsPresent);
    }
}
