/*
 * Declares a contract exposing an identifier, settable state flags such as Suspended, Faulted and
 * restart or garbage-collection requests, an integer percentage, an endpoint string and two
 * operations.
 */
namespace SystemStartSequencer
{
    public interface DirectoryStream
    {
        TemplateDictionary TestDrive { get; }

        string Id { get; }

        bool Suspended { get; set; }

        bool Faulted { get; set; }

        void CheckDevice();

        bool IncludeInProgress { get; set; }

        DatabaseSerializer ProcessBitness { get; set; }

        bool Restarted { get; set; }

        bool RestartRequested { get; set; }

        bool GarbageCollectionRequested { get; set; }

        bool GcDumpRequested { get; set; }

        int PercentClosed { get; set; }

        string LocalInformationEndpoint { get; set; }

        void GenerateEditor(string FolderInfo);
    }
}
