using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using AudioServer;

namespace PRIRORA.AudioServer {
	/// <summary>
	/// Supplies the X/Y axis labels and the meter range for the Lissajous graph display.
	/// </summary>
	internal class LissajousGraphAssignerFunction : DisableableAssignerFunction
	{
		private readonly GroupSerializer parentBlock;
		private readonly ProcessingBlockGroupingAwareFunction parentGroup;
		private readonly int meterIndex; // meterindex to get from id list (index 0 means first meter entry in first id item etc - will most likely be 0 but also 2 of set of 4 for back2back scopes)

		private MeterEntry firstGraphMeterEntry;
		private string xLabel = string.Empty;
		private string yLabel = string.Empty;
		private int numGraphPoints;
		private readonly object preparePropertySettingsLock = new object();

		public LissajousGraphAssignerFunction(string SSName, AssignerRegularity Superctrl, int Ctrl, int Unit, GroupSerializer Parent, ProcessingBlockGroupingAwareFunction attachedGroupingAwareFunction, int meterIdx = 0, DisplayAs Hdisplay=DisplayAs.DisplayAsGraph) 
			: base(SSName, Superctrl,Ctrl,Unit, Hdisplay) 
		{
			parentBlock = Parent;
			parentGroup = attachedGroupingAwareFunction;
			meterIndex = meterIdx;

			if (AssignerRegularityHelper.IsMasterRegularity(Superctrl)) {
				parentBlock.CallWhenFormatInfoReady(ProcessMasterFormatChange);
			}

			SetInputValidity(InputValidity.InputValid, true); // accepts nothing, but this prevents assignment of graphs straight from inputs
		}

		private void ProcessMasterFormatChange() {
			ProcessFormatInfo(FormatChangeType.SetFormat);
			if (parentBlock.FormatInfo != null) {
				parentBlock.FormatInfo.FormatChangedEvent += ProcessFormatInfo;
			}
		}

		private void ProcessFormatInfo(FormatChangeType changeFlags) {
			lock (preparePropertySettingsLock) {
				// Reset before rebuilding, so an early exit leaves empty labels and no points
				// drawn.
				xLabel             = string.Empty;
				yLabel             = string.Empty;
				numGraphPoints =  0;		// important that this is initialised to 0 so if other meter entry graph finds no components we don't draw anything

				List<GroupSerializer> masterOfSlaveFunctions = parentGroup.GetSlaveBlocks().OfType<GroupSerializer>().ToList();
				// Data is built only when exactly one Lissajous block is a slave.
				if (masterOfSlaveFunctions.Count == 1) {
					LissajousPhaseScopeProcess proc = masterOfSlaveFunctions[0].EditDrive;
					if (proc != null) {
						List<FormatComponent> componentList = null;
						if (parentBlock.FormatInfo != null && parentBlock.FormatInfo.GetFormat() != null) {
							componentList = parentBlock.FormatInfo.GetFormat().FormatComponents.ToList();
						}
						if (componentList != null && componentList.Count >= 1) {
							//X and Y labels must be independent of which graph this is; if a surround meter is trying to contribute label names, it will use default if there is no surround.
							yLabel = componentList[0].Label;
							if (componentList.Count >= 2) {
								xLabel = componentList[1].Label;
							}
						}

						// An out-of-range meterIndex logs an error and leaves numGraphPoints at 0.
						if (proc.MeterGraphIDList != null && meterIndex < proc.MeterGraphIDList.Count) {
							MeterGraphID id = proc.MeterGraphIDList[meterIndex];
							firstGraphMeterEntry	= id.GetFirstMeterEntry();
							// For example, 8 meters give 4 X/Y points.
							numGraphPoints			= id.NumMeters / 2; // this is because there are interleaved X/Y pairs in each component of a vector
						} else {
							VectorAttribute.TraceSource.TraceEvent(TraceEventType.Error, 0, "LissajousGraphAssignerFunction.ProcessMasterFormatChange(): Unable to add graph source data.");
						}
					}
				}
			}
			PrepareAgain();
		}
		
		protected override void CollatePrepareData() {
			if( PrepareData == null) { PrepareData = new LissajousGraphPrepareEventArgs(); }
			LissajousGraphPrepareEventArgs pd = PrepareData as LissajousGraphPrepareEventArgs;
			// All four values are copied under one lock so the display never mixes two rebuilds.
			lock (preparePropertySettingsLock) {
				pd.XLabel = xLabel;
				pd.YLabel = yLabel;
				pd.FirstGraphMeterEntry = firstGraphMeterEntry;
				pd.NumGraphPoints = numGraphPoints;
			}
			base.CollatePrepareData();
		}

		protected override void Input(ValueEventArgs e) {
			VectorAttribute.TraceSource.TraceEvent(TraceEventType.Error, 0, "LissajousPhaseScopeAssignerFunction.Input() called, but doesn't expect input");
		}
	}
}
