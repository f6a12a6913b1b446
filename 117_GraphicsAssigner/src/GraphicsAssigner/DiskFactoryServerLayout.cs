/*
 * Declares callbacks for effects rack slot content with its slave number, and for index pairs such
 * as the ISlotTable RowsMoved event.
 */
namespace GraphicsAssigner
{
    public delegate void RackSlotContentHandler(PRIRORA.NetworkTypes.EffectsRackSlotContentValueEventArgs content, int slave);
    public delegate void IndexPairHandler(int index1, int index2);
}
