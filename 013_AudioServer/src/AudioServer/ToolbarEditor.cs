using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleRouting;
using PRIRORA.Diagnostics.Platform;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Diagnostics;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.PathLib.Config;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.RoutingEngine.IO;

namespace AudioServer
{
	/// <summary>
	/// Represents a Dual Domain mix path that performs dual Domain mixing of two given Mix Wrappers - one mix wrapper for legacy Format and one mix wrapper for Immersive Format
	/// </summary>
	class ToolbarEditor : PathQueue, IDspSource
	{      
		internal ToolbarEditor(int uniqueId, SelectionFactory mixWrapper, Package parent) : base(uniqueId, mixWrapper, parent)
		{
			// Subscribing here means the parent's filter-change notifications reach this subpath
			// from the moment it is built, so a deleted leg can raise its slot change.
			parent.parentFilter += UncheckDeployment; 
		}

		private void ExtractDisk()
		{

		}

		/// <summary>
		/// Called by the parent Mix Filter when it is about to delete this Subpath
		/// </summary>
		public void DeleteReference()
		{
			// Get the dual Domain processing block from the parent path
			SolutionType solutionType = wrapperCollection.GetProcessingBlock(Path.ProcessingBlockType.BatchBuildSolution) as SolutionType;
			if (solutionType != null)
			{
				// Registering the subpath as the routing source at index 0 rehooks the dual Domain
				// block before the parent deletes this subpath.
				solutionType.BatchBuildSolution.RegisterRoutingSource(this, 0);
			}
			
		}

		/// <summary>
		/// Receives notifications about changes in the dual Domain filter on the Composite Path
		/// </summary>
		public void UncheckDeployment(EditorStream compositePath, Path.ProcessingBlockType? blockType, int blockIndex, int leg)
		{
			bool match = false;
			// A null block type takes the second branch, which matches on firstUserData and the
			// block index alone, not on the block type.
			if (blockType.HasValue)
			{
				// This is a Subpath - figure out if this change is what we are interested in
				if (categoryCollection == TreeNodeLayout.currentKeywords && blockType.Value == rootPropStore && blockIndex == managerCount)
				{
					// Match
					match = true;
				}
			}
			else if (categoryCollection == TreeNodeLayout.firstUserData && blockIndex == managerCount)
			{
				// Match
				match = true;
			}
				
			if (match)
			{
				// A leg at or past NumLegs() is ignored, so notices for legs this path never had
				// raise no event.
				if (leg < NumLegs())
				{
					// This path has a leg that is getting deleted
					DeleteAssistant(leg);
				}
			}
		}


		/// <summary>
		/// <see cref="IDspSource.GetDspOutputSlot"/>
		/// </summary>
		public bool GetDspOutputSlot(out int outputSlot, int leg = 0)
		{
			bool result = false;
			// The out value starts as silence so callers get a harmless slot when the block lookup
			// fails and false is returned.
			outputSlot = FixedRoutes.SILENCE;
			ControlInfo memoryMix = DeleteEditor(leg);
			if (memoryMix == null)
			{
				rootFont.TraceEvent(TraceEventType.Error, 0, "GetOutputSlot: Failed to find block {0} for leg {1} of master path {2}",
					rootPropStore, leg, wrapperCollection);
			}
			else
			{
				result = memoryMix.ChangeNetwork(out outputSlot, managerCount);
			}
			return result;

		}

		/// <summary>
		/// <see cref="IDspSource.OutputSlotChanged"/>
		/// </summary>
		public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

		/// <summary>
		/// Raises the <see cref="OutputSlotChanged"/> event.
		/// </summary>
		private void DeleteAssistant(int leg)
		{
			// Copying the delegate first keeps the null check and the call on the same handler
			// list if a subscriber detaches in between.
			EventHandler<DspSlotEventArgs> evt = OutputSlotChanged;
			if (evt != null)
			{
				int outputSlot;
				// The result of the lookup is ignored; on failure the event still fires with the
				// silence slot.
				GetDspOutputSlot(out outputSlot, leg);
				evt(this, new DspSlotEventArgs(leg, outputSlot));
			}
		}

		/// <inheritdoc />
		protected override void DeletePackage()
		{
			// Event signifying the Output Slot of each Leg is changing.
			for (int leg = 0; leg < NumLegs(); leg++)
				DeleteAssistant(leg);
		}

		public static NamedRoutePoint[] RebuildClient(AssignerRegularity regularity)
		{
			// A non-master regularity is mapped to its master first, so every regularity in a
			// family yields the same route points, each at index 0.
			return ClearWindow(AssignerRegularityHelper.IsMasterRegularity(regularity) ? regularity : AssignerRegularityHelper.GetMasterRegularity(regularity))
				.Select(selection => new NamedRoutePoint(selection.queryHeader, selection.firstUserData, 0))
				.ToArray();
		}

	}
}
