/*
 * Routes a bus feed through an optional processing block taken from a path, or straight through
 * when none is chosen. The object sits between its feed point function and the outer configurable
 * feed. It hands itself to the function as that function's feed and forwards most interface
 * members outward. When a block is resolved, it answers slot reads and feed source updates from
 * that block. IncreasePackage selects the block, and path block change events trigger refreshes.
 */
namespace AudioServer
{
	using System.Collections.Generic;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;
	using PRIRORA.AudioServer.PathLib;
	using static PRIRORA.AudioServer.PathLib.Path;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.Enums;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Route signal or control between bus feed points and a specific Processing block within the specified Path.
	/// </summary>
	internal class XmlFileAttribute : DeploymentScope, IHasConfigurableFeed, DialogTree
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProcessingSwitchablePathBusFeed");

		private BitmapSettings processingBlock;
		private ProcessingBlockType? blockType;

		private readonly Path path;
		private readonly PathProcessingLocation location;
		private readonly IHasConfigurableFeed configurableFeed;

		public XmlFileAttribute(string name, AssignerRegularity regularity, int column, int row, BusFeedPoint feedPoint, BuilderInvoker path, IHasConfigurableFeed configurableFeed, PathProcessingLocation location)
		{
			PriroraAssert.Assert(configurableFeed != null);

			this.path = path;
			this.location = location;
			this.configurableFeed = configurableFeed;
			// The implicit parameterless base constructor left the function null, so this is its
			// one assignment; passing this as the feed sends the function's feed calls through the
			// members below.
			this.ChangeControl(new PathBusFeedPointFunction(name, regularity, column, row, feedPoint, this, path));

			// Registers this feed at its location with the path's processing order block; any
			// other block type only asserts and skips registration.
			if (path.GetProcessingBlock(ProcessingBlockType.ProcessingOrderBlock) is OutlineContext pathRouting)
			{
				pathRouting.FormatAspect(location, this);
			}
			else
			{
				PriroraAssert.Assert(false);
			}

			// Update the feed source if our processing block changes.
			path.lastReason += this.OnProcessingBlockChanged;
		}

		/// <summary>
		/// Get the feed slot of this feed.
		/// </summary>
		public override int RebuildStream
		{
			get
			{
				int slot;

				if (this.processingBlock is { } pathProcessing)
				{
					// With a block resolved, the slot is the block's output slot at index 0.
					pathProcessing.EditContext(out slot, 0);
				}
				else
				{
					slot = this.PublishVector.OpenOptions;
				}

				return slot;
			}
		}

		/// <summary>
		/// Catch changes to our Processing Blocks and update accordingly.
		/// </summary>
		private void OnProcessingBlockChanged(Path changedPath, ProcessingBlockType changedType, int index)
		{
			var block = this.processingBlock;

			var typeOfBlock = changedType;
			var selectedBlock = this.blockType;

			// Refreshes only for index 0 of the selected block type, and only when that block was
			// resolved; a failed lookup leaves processingBlock null, so such events are ignored.
			if (typeOfBlock == selectedBlock && block is { } && index == 0)
			{
				this.configurableFeed.UpdateFeedSource();
			}
		}

		IReadOnlyList<BusFeedPoint> IHasConfigurableFeed.ValidFeedPoints
		{
			get { return this.configurableFeed.ValidFeedPoints; }
		}

		void IHasConfigurableFeed.UpdateFeedSource()
		{
			if (this.processingBlock is { } pathProcessing)
			{
				var slot = this.PublishVector.OpenOptions;

				// Connects the block to the slot of this feed's own point function instead of
				// updating the outer feed.
				pathProcessing.ToggleConnection(slot);
			}
			else
			{
				this.configurableFeed.UpdateFeedSource();
			}
		}

		AutoSection IHasConfigurableFeed.AutoSection
		{
			get { return this.configurableFeed.AutoSection; }
		}

		FileStorageCategory IHasConfigurableFeed.FileStorageCategory
		{
			get { return this.configurableFeed.FileStorageCategory; }
		}

		/// <summary>
		/// Set the processing block that the feed routes through.
		/// </summary>
		/// <param name="blockType"> Type of the processing block to get signal or control from/to. For passthrough routes, set to null. </param>
		public void IncreasePackage(ProcessingBlockType? blockType)
		{
			this.blockType = blockType;

			if (blockType == null)
			{
				this.processingBlock = null;
			}
			else
			{
				// A block that is missing or not a BitmapSettings gives null while blockType stays
				// set, so slot reads and updates then take the passthrough branches.
				this.processingBlock = this.path.GetProcessingBlock(blockType.Value) as BitmapSettings;

				if (object.ReferenceEquals(this.processingBlock, null))
				{
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find block {0} in Path {1} for feed {2}", blockType, this.path, this.location);
				}
			}

			this.configurableFeed.UpdateFeedSource();
		}

		public string PrintView()
		{
			// -2 marks values left unread when no block is resolved, e.g. blockType set but lookup
			// failed prints BlockNum -2, OutSlot -2.
			var blockNumber = -2;
			var outSlot = -2;
			var bypassed = false;

			if (this.processingBlock is { } pathProcessing)
			{
				pathProcessing.InsertDeployment(out blockNumber);
				pathProcessing.EditContext(out outSlot, 0);
				bypassed = pathProcessing.JoinForm(0);
			}

			var blockNumberStr = this.blockType == null ? "None" : $"\"{this.blockType.ToDescription()}\" BlockNum {blockNumber}, OutSlot {outSlot}{(bypassed ? " (Bypassed)" : string.Empty)}";
			var countStr = this.RebuildStream;
			
			return $"FeedInSlot {this.PublishVector.OpenOptions}, Proc <{blockNumberStr}>, FeedSlot {countStr}";
		}
	}
}
