/*
 * Wraps a received ConMon control message in event args whose text form puts a "Control message:"
 * line before it.
 */
namespace PRIRORA.DanteDotNet.ConMon
{
    using SolteRen.ConMon;

    public class ControlMessageEventArgs : MessageEventArgs
    {
        public ControlMessageEventArgs(RxMessage message)
            : base(message)
        {
        }

        public override string ToString()
        {
            return string.Format("Control message:\n{0}", this.Message);
        }
    }
}
