namespace AudioServer
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.NetworkTypes;
	using static PRIRORA.AudioServer.PathLib.Path;

	/// <summary>
	/// Written from its callers (no file holds it: AssistantSerializer.cs is another version's copy on that
	/// version's path): the bus feed point function of a path's bus feed (`DeploymentScope`, `XmlFileAttribute`). The feed is
	/// taken from the output of the block of the path's processing order that the feed point names, and its slot is
	/// <see cref="OpenOptions"/>.
	/// </summary>
	internal class PathBusFeedPointFunction : ComponentToken
	{
		private readonly BuilderInvoker path;
		private BusFeedRelativeToFader feedRelativeToFader;

		public PathBusFeedPointFunction(string name, AssignerRegularity regularity, int column, int row, BusFeedPoint feedPoint, IHasConfigurableFeed configurableFeed, BuilderInvoker path)
			: base(name, regularity, column, row, feedPoint, configurableFeed)
		{
			this.path = path;
			feedRelativeToFader = CalculateFeedRelativeToFader();
			// A change of a block on the path can move the feed onto another slot.
			path.lastReason += OnProcessingBlockChanged;
		}

		/// <summary>
		/// The output slot of the feed block, or SILENCE while the path has no such block or no DSP.
		/// </summary>
		public override int OpenOptions
		{
			get
			{
				int slot = FixedRoutes.SILENCE;
				ProcessingBlockType blockType = GetFeedBlockType();
				lock (path.ExitImage())
				{
					if (path.LoadMenuItem && blockType != ProcessingBlockType.InvalidBlock)
					{
						BitmapSettings block = path.GetProcessingBlock(blockType) as BitmapSettings;
						if (block == null || !block.EditContext(out slot, 0))
						{
							Trace.TraceEvent(TraceEventType.Error, 0, "Failed to get feed slot for {0} {1} from block {2}", path.Regularity, path.Regular, blockType);
							slot = FixedRoutes.SILENCE;
						}
					}
				}
				return slot;
			}
		}

		public override BusFeedRelativeToFader GetFeedRelativeToFader()
		{
			return feedRelativeToFader;
		}

		protected override void UpdateHardware()
		{
			m_parentHasConfigurableFeed.UpdateFeedSource();

			BusFeedRelativeToFader previous = feedRelativeToFader;
			feedRelativeToFader = CalculateFeedRelativeToFader();
			if (feedRelativeToFader != previous)
			{
				OnFeedRelativeToFaderChanged();
			}
		}

		private IList<ProcessingBlockType> GetBlockOrder()
		{
			OutlineContext order = path.GetProcessingBlock(ProcessingBlockType.ProcessingOrderBlock) as OutlineContext;
			return order != null ? order.EditPlugin() : new ProcessingBlockType[0];
		}

		/// <summary>
		/// The block before blockType in the processing order, InvalidBlock when it is first or missing.
		/// </summary>
		private ProcessingBlockType GetPrecedingBlock(ProcessingBlockType blockType)
		{
			ProcessingBlockType previous = ProcessingBlockType.InvalidBlock;
			foreach (ProcessingBlockType current in GetBlockOrder())
			{
				if (current == blockType)
				{
					return previous;
				}
				previous = current;
			}
			return ProcessingBlockType.InvalidBlock;
		}

		private ProcessingBlockType GetFeedBlockType()
		{
			switch (CurrentFeedPoint())
			{
				case BusFeedPoint.PostTrim:
					return path.ListNode();
				case BusFeedPoint.PostInsertA:
					return ProcessingBlockType.InsertBlockA;
				case BusFeedPoint.PostInsertB:
					return ProcessingBlockType.InsertBlockB;
				case BusFeedPoint.PreFader:
					return GetPrecedingBlock(ProcessingBlockType.FaderBlock);
				case BusFeedPoint.PostFader:
					return ProcessingBlockType.FaderBlock;
				case BusFeedPoint.PostAll:
					IList<ProcessingBlockType> order = GetBlockOrder();
					return order.Count > 0 ? order[order.Count - 1] : ProcessingBlockType.InvalidBlock;
				case BusFeedPoint.PreEQ:
					return GetPrecedingBlock(ProcessingBlockType.EQBlock);
				case BusFeedPoint.PreDelay:
					return GetPrecedingBlock(ProcessingBlockType.DelayBlock);
				default:
					return ProcessingBlockType.InvalidBlock;
			}
		}

		/// <summary>
		/// After the fader when the feed block is the fader or comes after it in the processing order.
		/// </summary>
		private BusFeedRelativeToFader CalculateFeedRelativeToFader()
		{
			IList<ProcessingBlockType> order = GetBlockOrder();
			int fader = order.IndexOf(ProcessingBlockType.FaderBlock);
			int feed = order.IndexOf(GetFeedBlockType());
			if (fader < 0 || feed < 0)
			{
				return BusFeedRelativeToFader.Unknown;
			}
			return feed >= fader ? BusFeedRelativeToFader.AfterFader : BusFeedRelativeToFader.BeforeFader;
		}

		private void OnProcessingBlockChanged(BuilderInvoker changedPath, ProcessingBlockType changedType, int ioNum)
		{
			if (changedType == GetFeedBlockType())
			{
				UpdateHardware();
			}
		}
	}
}
