/*
 * Progress sink for the backup: obtain a handle, report fractions against it, release it, and post
 * separate status messages.
 */
namespace PRIRORA.RalneRen.Platform.Backup
{
    public interface IReportsDataTransferProgress
    {
        object ObtainProgressReporter(string message);
        void ReportProgress(object progressReporterHandle, float progressFraction, string message);
        void ReleaseProgressReporter(object progressReporterHandle);
        void ReportStatus(string message);
    }
}
