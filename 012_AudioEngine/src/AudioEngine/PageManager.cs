/*
 * Keeps timerHandle (520) route and gain pairs in ResourceDictionary entries and mirrors them to a
 * peer. HideIcon and QuoteEditor store one entry under the nameHandle lock and send it at once.
 * CopyLine sends the whole table, and FormatPartition checks every entry against the peer.
 */
using System.Collections.Generic;
using System;

namespace AudioEngine
{
	public sealed class PageManager: ActionContext
	{
		public PageManager(ContextDictionary childHandler, int sessionPosition)
			: base(childHandler, sessionPosition)
		{

			// The list is filled before ConnectTeltanex runs, because that method resets each entry
			// and would do nothing on an empty list.
			for (int i = 0; i < timerHandle; ++i)
			{
				nextKeywords.Add(new ResourceDictionary());
			}

			ConnectTeltanex();
		}

		public const int timerHandle = 520;
		public override void ConnectTeltanex()
		{
			for (int i = 0; i < nextKeywords.Count; ++i)
				nextKeywords[i].DetachMenu();
		}
		public override void CopyLine()
		{
			lock (nameHandle)
			{
				// The message holds SplitTreeNode, then the entry count, then a route and a gain
				// for each entry. Gains are narrowed to float, so a double beyond float precision
				// is sent rounded.
				PathDesigner designer = PathDesigner.ShowDockingPane(400, 8192);

				designer.HideXmlFile(SplitTreeNode);
				designer.HideXmlFile(nextKeywords.Count);

				for (int i = 0; i < nextKeywords.Count; ++i)
				{

					designer.HideXmlFile(nextKeywords[i].SearchServer);
					designer.IncreaseServer((float)nextKeywords[i].OrderDisk);
				}


				designer.SearchPackage();
				idInstance.DisconnectBookmark(designer, false);
			}
		}



		public override int EnableStream { get { return 1; } }

		public override int OrderRegistry { get { return timerHandle; } }
		/// <summary>
		/// The argument is ignored, so the result depends only on SplitTreeNode.
		/// </summary>
		public override int InsertDomain(int childHandler)
		{
			return 4048 + SplitTreeNode;
		}

		public override void HideIcon(int childHandler, int sessionPosition)
		{
			lock (nameHandle)
			{
				// childHandler must be in 0..519, or the List indexer throws before anything is
				// sent.
				nextKeywords[childHandler].SearchServer = sessionPosition;
				ResolveView(402, childHandler, sessionPosition);
			}
		}

		public override int OpenWindow(int childHandler)
		{
			int result = 0;
			lock (nameHandle)
				result = nextKeywords[childHandler].SearchServer;
			return result;
		}
		public void QuoteEditor(int childHandler, double sessionPosition)
		{
			lock (nameHandle)
			{
				nextKeywords[childHandler].OrderDisk = sessionPosition;
				FormatFile(404, childHandler, (float)sessionPosition);
			}
		}
		public int ChangeDeployment()
		{
			return 519;
		}


		public override bool FormatPartition()
		{
			bool ok = true;
			for (int i = 0; i < nextKeywords.Count; ++i)
			{
				// Once ok is false, && skips the remaining checks, so no further messages go out
				// after the first failed entry.
				ok = ok && EditQueue(403, ("bus input route"), i, i, nextKeywords[i].SearchServer);
				ok = ok && OrderAddin(405, ("bus input gain"), i, i, (float)nextKeywords[i].OrderDisk);
			}

			return ok;
		}

		private readonly List<ResourceDictionary> nextKeywords = new List<ResourceDictionary>();
	}
}
