/*
 * Builds the node list for a phase-scope graph display. When the format is ready on a master
 * instance, it maps each input of the attached block to a meter entry, takes each node's label and
 * component type from the format, and spaces the nodes at even angles. ProcessMasterFormatChange
 * runs this build once and then subscribes it to later format changes, and each build ends in
 * PrepareAgain. CollatePrepareData copies the finished list into the prepare data under the same
 * lock. Input is not expected here and only logs an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AudioServer;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer {
	class JellyfishGraphAssignerFunction: DisableableAssignerFunction {
		private readonly JellyfishPhaseScopeProcessingBlock parentBlock;
		private readonly ProcessingBlockGroupingAwareFunction parentGroup;
		private readonly int meterIndex;
		/// <summary>
		/// Cleared and rebuilt on each format change and read by CollatePrepareData; both touch it
		/// only while holding nodeListLock.
		/// </summary>
		private List<JellyfishGraphPrepareEventArgs.NodeInfo> nodeList = new List<JellyfishGraphPrepareEventArgs.NodeInfo>();
		private readonly object nodeListLock = new object();

		public JellyfishGraphAssignerFunction( string SSName, AssignerRegularity Superctrl, int Ctrl, int Unit, JellyfishPhaseScopeProcessingBlock Parent, ProcessingBlockGroupingAwareFunction attachedGroupingAwareFunction, int meterIdx = 0, DisplayAs Hdisplay=DisplayAs.DisplayAsGraph)
			: base(SSName, Superctrl, Ctrl, Unit, Hdisplay)
		{
			parentBlock = Parent;
			parentGroup = attachedGroupingAwareFunction;
			meterIndex = meterIdx;

			// Only a master-regularity instance ever builds the list; any other instance keeps it
			// empty.
			if (AssignerRegularityHelper.IsMasterRegularity(Superctrl)) {
				parentBlock.CallWhenFormatInfoReady(ProcessMasterFormatChange);
			}

			SetInputValidity(InputValidity.InputValid, true); // accepts nothing, but this prevents assignment of graphs straight from inputs
		}

		/// <summary>
		/// Builds at once for the current format, then rebuilds on each FormatChangedEvent; if
		/// FormatInfo is still null at this point, no subscription is made.
		/// </summary>
		private void ProcessMasterFormatChange() {
			ProcessFormatInfo(FormatChangeType.SetFormat);
			if (parentBlock.FormatInfo != null) {
				parentBlock.FormatInfo.FormatChangedEvent += ProcessFormatInfo;
			}
		}

		private void ProcessFormatInfo(FormatChangeType changeFlags) {
			lock (nodeListLock) {
				nodeList.Clear();

				List<JellyfishPhaseScopeProcessingBlock> masterOfSlaveFunctions = parentGroup.GetSlaveBlocks().OfType<JellyfishPhaseScopeProcessingBlock>().ToList();
				// The graph is built only when exactly one phase-scope slave block is found. With
				// none or several the list stays empty, but PrepareAgain still runs.
				if (masterOfSlaveFunctions.Count == 1) {
					JellyfishPhaseScopeProcess proc = masterOfSlaveFunctions[0].JellyfishPhaseScopeProcessSlot;
					if (proc != null) {
						if (proc.MeterGraphIDList != null && meterIndex < proc.MeterGraphIDList.Count) {
							MeterGraphID id = proc.MeterGraphIDList[meterIndex];
							// Meter index for leg 0, with the other legs following one by one. For
							// example, BlockNum 2, NumMetersPerBlock 8 and MeterOffset 1 give 17,
							// so the three inputs use meters 17, 18 and 19.
							int first = id.BlockNum * id.NumMetersPerBlock + id.MeterOffset;

							for (int c = 0; c < parentBlock.NumInputs; c++) {
								nodeList.Add(new JellyfishGraphPrepareEventArgs.NodeInfo {
									LegNum		 = c,
									Label        = String.Empty,
									DisplayAngle = 0,
									ComponentType= FormatComponentType.Xyz,
									MeterEntry   = new MeterEntry((Int16)id.MeterType, first + c)
								});
							}
						} else { 
							VectorAttribute.TraceSource.TraceEvent(TraceEventType.Error, 0, "JellyfishGraphAssignerFunction.ProcessMasterFormatChange(): Unable to add graph source data.");
						}
						// now do most bits of CollatePrepareData()
						List<FormatComponent> comps = null;
						if (parentBlock.FormatInfo != null && parentBlock.FormatInfo.GetFormat() != null) {
							comps = parentBlock.FormatInfo.GetFormat().FormatComponents.ToList();
						}
						if (comps != null) {
							for (int c = 0; c < comps.Count; c++) {
								// Only the first min(component count, node count) nodes get format
								// data, and any extra components are ignored.
								if (c < nodeList.Count) {
									nodeList[c].Label = comps[c].Label;
									nodeList[c].ComponentType = comps[c].ComponentType;
									// Angle of the point measured from (0, 0.5) with X negated,
									// then folded into 0..360 degrees. X=0,Y=0 gives 0;
									// X=-0.5,Y=0.5 gives 90; X=0.5,Y=0.5 gives -90, which becomes
									// 270.
									double atan = Math.Atan2(-comps[c].XPos, 0.5 - comps[c].YPos);
									atan = (atan < 0) ? ((2*Math.PI) + atan) : atan;
									nodeList[c].DisplayAngle = (atan * 180 / Math.PI);
								}
							}
						}

						// Sorting by the format-derived angle fixes the order around the graph
						// before the angles themselves are replaced below.
						nodeList = nodeList.OrderBy(nli => nli.DisplayAngle).ToList();

						// calculate (meaningful) angles
						int numNormals = comps == null ? parentBlock.NumInputs : nodeList.Count(nli => nli.ComponentType == FormatComponentType.Xyz);
						// Xyz nodes are respaced evenly in sorted order and other types are pinned
						// to 0, so three Xyz nodes get 0, 120 and 240. With no Xyz node, the
						// format-derived angles are kept.
						if (numNormals != 0) {
							double currAngle = 0;
							double angleStep = 360.0 / numNormals;
							foreach (JellyfishGraphPrepareEventArgs.NodeInfo nli in nodeList) {
								if (nli.ComponentType != FormatComponentType.Xyz) {
									nli.DisplayAngle = 0;
								} else {
									nli.DisplayAngle = currAngle;
									currAngle += angleStep;
								}
							}
						}
					}
				}
			}
			// Runs after every rebuild, including the cases where the list was left empty.
			PrepareAgain();
		}

		protected override void CollatePrepareData() {
			// Creates the prepare data on first use. The node list is then copied whole under the
			// lock, so a rebuild in progress is never seen half-done.
			if( PrepareData == null) { PrepareData = new JellyfishGraphPrepareEventArgs(); }
			JellyfishGraphPrepareEventArgs pd = PrepareData as JellyfishGraphPrepareEventArgs;
			lock (nodeListLock) {
				pd.NodeInfoList.Clear();
				pd.NodeInfoList.AddRange (nodeList);
			}
			base.CollatePrepareData();
		}

		protected override void Input(ValueEventArgs e) {
			VectorAttribute.TraceSource.TraceEvent(TraceEventType.Error, 0, "JellyfishGraphAssignerFunction.Input() called, but doesn't expect input");
		}
	}
}
