using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>The progress of each application, keyed by app id.</summary>
    [DataContract(Namespace = "http://software.example/PRIRORA/SystemStartSequencerService")]
    public class DetailedProgressEventArgs : EventArgs
    {
        public DetailedProgressEventArgs(Dictionary<string, Progress> progresses)
        {
            Progresses = progresses;
        }

        [DataMember]
        public Dictionary<string, Progress> Progresses { get; private set; }
    }
}
