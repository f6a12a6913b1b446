/*
 * Declares a two-method interface, both returning nothing; implementers supply all behaviour.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Project;

namespace USBTiles
{
    public interface SelectionInfoPaneSite
    {
        void GeneratePlugin(PrepareEventArgs childHandler);

        /// <summary>
        /// Takes a generator, a RealValueEventArgs and a flag.
        /// </summary>
        void TestDockingPane(ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition, bool idInstance);
    }
}
