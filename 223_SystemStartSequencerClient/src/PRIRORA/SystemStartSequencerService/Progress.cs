using System.Runtime.Serialization;

namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>The state of one application and its start or close percentage.</summary>
    [DataContract(Namespace = "http://software.example/PRIRORA/SystemStartSequencerService")]
    public class Progress
    {
        public Progress(ProgressStatus status, int percent)
        {
            Status = status;
            Percent = percent;
        }

        [DataMember]
        public ProgressStatus Status { get; private set; }

        [DataMember]
        public int Percent { get; private set; }
    }
}
