using System.Runtime.Serialization;

namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>A command line argument and what to do with it.</summary>
    [DataContract(Namespace = "http://software.example/PRIRORA/SystemStartSequencerService")]
    public class CommandLineArgAndActionPair
    {
        [DataMember]
        public string Arg { get; set; }

        [DataMember]
        public CommandLineArgAction Action { get; set; }
    }
}
