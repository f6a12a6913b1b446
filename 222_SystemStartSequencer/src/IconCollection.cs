namespace SystemStartSequencer
{
    /// <summary>
    /// The state of one managed application as its process monitor sees it. No file holds it:
    /// written from its callers (ActionDictionary, ControlInfo, EditorResolver); BookmarkManager,
    /// which the sequencer service creates for each app, implements it.
    /// </summary>
    public interface IconCollection
    {
        string Id { get; }

        bool Suspended { get; set; }

        bool Faulted { get; set; }

        bool IncludeInProgress { get; set; }

        PluginAttribute ProcessBitness { get; set; }

        bool Restarted { get; set; }

        bool RestartRequested { get; set; }

        bool GarbageCollectionRequested { get; set; }

        bool FullMemoryDumpRequested { get; set; }

        bool GcDumpRequested { get; set; }

        int PercentClosed { get; set; }

        ConfigStack LoadBuilder { get; }

        void FreeStream(string linePrefix);

        void DisposeAction();
    }
}
