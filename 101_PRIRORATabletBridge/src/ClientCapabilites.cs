/*
 * Plain data holder of four public integers, with no behavior.
 */
namespace PRIRORA.TabletBridge
{
    public class ClientCapabilites
    {
        public int m_resolutionX;
        public int m_resolutionY;

        public int m_maxNumFaders;
        public int m_maxNumAuxs;
    }
}
