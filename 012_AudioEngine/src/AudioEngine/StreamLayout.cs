/*
 * A concrete MenuItemOptions with six tap entries. It fixes the provider id, the base ids and the
 * twelve id pairs, and inherits all behaviour.
 */
namespace AudioEngine
{
    public class StreamLayout : MenuItemOptions
    {
        public StreamLayout(XmlFileFactory queryID, int activeFont) : base(queryID, activeFont, 6, 0x22e0, 0xbb8, new AddinSite(0xbbb, 0xbba), new AddinSite(0xbbd, 0xbbc), new AddinSite(0xbbf, 0xbbe), new AddinSite(0xbc1, 0xbc0), new AddinSite(0xbc3, 0xbc2), new AddinSite(0xbc5, 0xbc4), new AddinSite(0xbc7, 0xbc6), new AddinSite(0xbc9, 0xbc8), new AddinSite(0xbcb, 0xbca), new AddinSite(0xbcd, 0xbcc), new AddinSite(0xbcf, 0xbce), new AddinSite(0xbd1, 0xbd0))
        {
        }
    }
}
