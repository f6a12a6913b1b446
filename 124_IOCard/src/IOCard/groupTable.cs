/*
 * Collects the memory names of every hosted card's ADCs into one array and of its DACs into
 * another. Before that, it hands both enumerators to each card through UpdateSelection and
 * CheckDevice. UncheckAction and ExitXmlFile look up these arrays by a global index and return
 * null when it is out of range. The static delegate fields are filled on first use and shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
  public sealed class GroupTable
  {
    private readonly NodeResolver[] queryID;
    private readonly NodeResolver[] activeFont;

    public GroupTable(QueueDesigner queryID, IEnumerator<VectorDictionary> activeFont, IEnumerator<VectorDictionary> sessionCache)
    {
			foreach (var card in queryID.HostedIOCards)
			{
				card.UpdateSelection(activeFont);
				card.CheckDevice(sessionCache);
			}
			var adcCards = queryID.HostedIOCards;
			if (GroupTable.sessionCache == null)
			{
				GroupTable.sessionCache = SearchComponent;
			}
			// Entries run card by card in HostedIOCards order; with two cards holding two and
			// three ADCs, index 2 is the second card's first ADC.
			this.queryID = Enumerable.ToArray<NodeResolver>(Enumerable.SelectMany<FileType, NodeResolver>(adcCards, GroupTable.sessionCache));
			FileType[] dacCards = queryID.HostedIOCards;
			if (GroupTable.uriHandle == null)
			{
				GroupTable.uriHandle = UncheckRegistry;
			}
			this.activeFont = Enumerable.ToArray<NodeResolver>(Enumerable.SelectMany<FileType, NodeResolver>(dacCards, GroupTable.uriHandle));
    }

    public NodeResolver UncheckAction(uint queryID)
    {
      // Comparing as long keeps a uint above int.MaxValue from turning negative, so such an index
      // returns null instead of throwing.
      if (this.queryID.Length <= (long) queryID)
        return (NodeResolver) null;
      return this.queryID[(int) queryID];
    }

    public NodeResolver ExitXmlFile(uint queryID)
    {
      if (this.activeFont.Length <= (long) queryID)
        return (NodeResolver) null;
      return this.activeFont[(int) queryID];
    }

    private static IEnumerable<NodeResolver> SearchComponent(FileType queryID) {
      var adcs = queryID.Adcs;
      if (pathCache != null)
        return adcs.Select(pathCache);
      pathCache = ShowDevice;
      return adcs.Select(pathCache);
    }

    private static IEnumerable<NodeResolver> UncheckRegistry(FileType queryID) {
      var dacCollection = queryID.Dacs;
      if (uriCache != null)
        return dacCollection.Select(uriCache);
      uriCache = SaveStub;
      return dacCollection.Select(uriCache);
    }

    private static NodeResolver ShowDevice(OutlineAttribute queryID) {
      return queryID.NameInMemory;
    }

		private static System.Func<FileType, IEnumerable<NodeResolver>> sessionCache;

		private static System.Func<FileType, System.Collections.Generic.IEnumerable<NodeResolver>> uriHandle;

		private static System.Func<OutlineAttribute, NodeResolver> pathCache;

    private static NodeResolver SaveStub(PageHelper queryID) {
      return queryID.NameInMemory;
    }

		private static System.Func<PageHelper, NodeResolver> uriCache;
	}
}
