/*
 * A concrete MenuItemOptions with two tap entries and its own provider id, base ids and twelve id
 * pairs. All behaviour is inherited.
 */
namespace AudioEngine
{
    public class TreeNodeTable : MenuItemOptions
    {
        public TreeNodeTable(XmlFileFactory queryID, int activeFont) : base(queryID, activeFont, 2, 0x2d80, 0x157c, new AddinSite(0x157f, 0x157e), new AddinSite(0x1581, 0x1580), new AddinSite(0x1583, 0x1582), new AddinSite(0x1585, 0x1584), new AddinSite(0x1587, 0x1586), new AddinSite(0x1589, 0x1588), new AddinSite(0x158b, 0x158a), new AddinSite(0x158d, 0x158c), new AddinSite(0x158f, 0x158e), new AddinSite(0x1591, 0x1590), new AddinSite(0x1593, 0x1592), new AddinSite(0x1595, 0x1594))
        {
        }
    }
}
