/*
 * Contract for one application's tracked state: its ID, fault and suspension flags, bitness,
 * progress inclusion, and pending restart or GC-dump requests.
 */
namespace SystemStartSequencer
{
  public interface Deployment
  {
    ActivityAttribute DeployAddin { get; }
    string Id { get; }
    bool Suspended { get; set; }
    bool Faulted { get; set; }

    void JoinNode();

    bool IncludeInProgress { get; set; }
    ProjectSettings ProcessBitness { get; set; }

    bool Restarted { get; set; }

    bool RestartRequested { get; set; }

    bool GcDumpRequested { get; set; }
  }
}
