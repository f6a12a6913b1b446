using System.Runtime.Serialization;

namespace EvneRix
{
    /// <summary>
    /// The sign-in server's JSON reply: a status word and a message to show the user.
    /// </summary>
    [DataContract]
    internal class ServerReply
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
