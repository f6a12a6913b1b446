/*
 * Builds a ConnectionQueue from fixed numeric codes and the label "Graphic EQs", then resets its
 * state through QuoteServer.
 */
namespace AudioEngine
{
    public sealed class StubList : ConnectionQueue
    {
        public StubList(XmlFileFactory queryID, int activeFont)
            : base(queryID, activeFont, 32, 6896, 1300, 1303, 1305, 1304, 1307, 1306, 1309, 1308, "Graphic EQs")
        {
            QuoteServer();
        }
    }
}
