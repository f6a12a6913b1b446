using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Passes messages meant for the user on (the audio server's reporter puts them on the status bar).
    /// </summary>
    public interface IReportsUserMessages
    {
        void SendMessage(MsgEventArgs msg);
    }
}
