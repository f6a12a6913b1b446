/*
 * Constructing TestControls creates one per-rack TestControl named STC, keeping no reference.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer
{
    public class TestControls
    {
        public TestControls()
        {
            new TestControl("STC", AssignerRegularity.PerRack, 0, 0);
        }
    }

}
