/*
 * Sets up a fader strip on the per-layer regularity at its strip index, with "StripControls."
 * appended to the prefix.
 */
namespace PRIRORA.LiveTabletBridge
{
    public class StripViewModel : PathFader
    {
        public StripViewModel(int stripIdx, string instPrefix) : base(instPrefix)
        {
            m_regularity = NetworkTypes.AssignerRegularity.PerLayer;
            m_faderRegular = stripIdx;
            m_instancePrefix = instPrefix + "StripControls.";
        }
    }
}
